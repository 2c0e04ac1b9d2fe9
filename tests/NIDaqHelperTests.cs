/*
 * Tests NIDaqHelper against the simulated DaqSystem. On an attached device, it lists the device,
 * drives a digital line high and then low, and reads the voltage set on an analog input both
 * single-ended and differentially. On a device that was never attached, pin writes return false
 * and reads return NaN.
 */
using NationalInstruments.DAQmx;
using Xunit;

namespace iTor11QALibrary.Tests
{
    public class NIDaqHelperTests
    {
        [Fact]
        public void PinsAreWrittenAndVoltagesReadOnAnAttachedDevice()
        {
            DaqSystem.Local.AttachDevice("Dev1");
            DaqSystem.Local.SetInputValue("Dev1/ai0", 1.25);
            try
            {
                Assert.Contains("Dev1", NIDaqHelper.GetListOfInstalledDaqDevices());
                Assert.True(NIDaqHelper.SetPinHigh("Dev1/port0/line1"));
                Assert.Equal(1u, DaqSystem.Local.GetOutputValue("Dev1/port0/line1"));
                Assert.True(NIDaqHelper.SetPinLow("Dev1/port0/line1"));
                Assert.Equal(0u, DaqSystem.Local.GetOutputValue("Dev1/port0/line1"));
                Assert.Equal(1.25, NIDaqHelper.ReadVoltageSampleOnPin_RefSingleEnded("Dev1/ai0"), 6);
                Assert.Equal(1.25, NIDaqHelper.ReadVoltageSampleOnPin_Differential("Dev1/ai0"), 6);
            }
            finally
            {
                // Detaching in finally keeps Dev1 from staying attached for other tests when an
                // assertion fails.
                DaqSystem.Local.DetachDevice("Dev1");
            }
        }

        [Fact]
        public void MissingDeviceGivesFalseAndNoReading()
        {
            // A value is set on Dev9's input, but Dev9 is never attached, so the read must not
            // return it.
            DaqSystem.Local.SetInputValue("Dev9/ai0", 2.0);

            Assert.DoesNotContain("Dev9", NIDaqHelper.GetListOfInstalledDaqDevices());
            Assert.False(NIDaqHelper.SetPinHigh("Dev9/port0/line1"));
            Assert.Equal(double.NaN, NIDaqHelper.ReadVoltageSampleOnPin_RefSingleEnded("Dev9/ai0"));
        }
    }
}
