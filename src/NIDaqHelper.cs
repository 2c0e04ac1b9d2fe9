using NationalInstruments.DAQmx;
using System;
using System.Threading;

namespace iTor11QALibrary
{
    /// <summary>
    /// This class helps in invoking some of the methods available in
    /// National Instruments NIDAQmx.dll
    /// NIDAQmx.dll is a required ingredient for using the USB-6008/9 NI device.
    /// </summary>
    public class NIDaqHelper
    {
        public static string[] GetListOfInstalledDaqDevices()
        {
            return DaqSystem.Local.Devices;
        }

        // Write High Support 
        public static bool SetPinHigh(string niPinAddr)
        {
            return doSetPinOnNIDevice(niPinAddr, true);
        }

        // Write Low
        public static bool SetPinLow(string niPinAddr)
        {
            return doSetPinOnNIDevice(niPinAddr, false);
        }

        // Read Analog 
        public static double ReadVoltageSampleOnPin_RefSingleEnded(string niPinAddr)
        {
            return doReadVoltage(niPinAddr, AITerminalConfiguration.Rse);
        }

        public static double ReadVoltageSampleOnPin_Differential(string niPinAddr)
        {
            return doReadVoltage(niPinAddr, AITerminalConfiguration.Differential);
        }

        private static double doReadVoltage(string niPinAddr, AITerminalConfiguration acqType)
        {
            double value=0;
            // The result is the mean of three single samples taken 100 ms apart, so each call
            // blocks for about 300 ms.
            int cnt=3;
            try
            {              
                using (Task analogInTask = new NationalInstruments.DAQmx.Task())
                {
                    // Use one of the analog input channels to measure voltages
                    analogInTask.AIChannels.CreateVoltageChannel(niPinAddr,
                          "", acqType, -5, 5, AIVoltageUnits.Volts);

                    // Prepare the table for Data representation
                    // Reading 3 samples from each channel
                   
                    AnalogMultiChannelReader reader = new AnalogMultiChannelReader(analogInTask.Stream);

                    analogInTask.Control(TaskAction.Verify);
                    for(int i =0; i < cnt; i++)
                    {
                        double[] data = reader.ReadSingleSample();

                        // A read returning other than one value adds nothing but is still counted
                        // in the divisor. That pulls the mean toward zero.
                        if(data.Length == 1)
                            value += data[0];

                        Thread.Sleep(100);

                    }
                }
            }
            catch
            {
                // Any DAQmx failure returns NaN, which no real reading gives.
                return double.NaN;
            }

            return value/cnt;

        }

        private static bool doSetPinOnNIDevice(string lineAddr, bool onOrOff)
        {
            try
            {
                using (NationalInstruments.DAQmx.Task rtsTask = new NationalInstruments.DAQmx.Task())
                {
                    //'Create output Task
                    rtsTask.DOChannels.CreateChannel(lineAddr, "port0", ChannelLineGrouping.OneChannelForAllLines);
                    DigitalSingleChannelWriter writer = new DigitalSingleChannelWriter(rtsTask.Stream);
                    // The boolean becomes 1 or 0 and is written to the whole channel at once, with
                    // autostart on.
                    writer.WriteSingleSamplePort(true, System.Convert.ToUInt32(onOrOff));                
                }
            }
            catch
            {
                // Errors return false instead of throwing.
                return false;
            }

            return true;

        }

    } // End of Class
}
