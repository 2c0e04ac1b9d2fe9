/*
 * Runs a load-cell calibration that pairs strain readings with force readings from an NI bridge
 * input while a Keithley 2200 supply steps its current limit up and then down.
 * startCalibrationIntegrityCheck runs the setup states synchronously. It connects and configures
 * the supply, opens the NI task with its first asynchronous read, starts the kneader motor through
 * the injected delegate, and returns with the state at eCalibrating. niCalibrationCallback then
 * drives the sweep. Each completed read averages the force samples and the strain values pushed in
 * through addNewStrainValue; once enough reads build up for a data point, it records a row, moves
 * the current and re-arms the read. After 12 rows it stops the motor, turns off the supply, fits
 * strain against force and reports through the completion callback, while failures go to the error
 * callback; CalibrationState is shared by both paths and must be eStart for a new run.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Timers;
using System.Windows.Forms;
using Keithley.Keithley2200.Interop;

using NationalInstruments;
using NationalInstruments.DAQmx;

namespace iTor11QALibrary
{
    public class LoadCellCalibrator
    {
        /// <summary>
        /// Result codes carried by the error callback and by the start method's return value;
        /// eNoError is zero, so a newly constructed calibrator reports no error.
        /// </summary>
        public enum TCalibrationErrors
        {
            eNoError = 0,
            eInitialSlopeNotAssigned,
            eNoCOMDetected,
            ePPSNotDetected,
            eNIError,
            eVoltageOverRange,
            eCurrentOverRange,
            eCalibrationNotMatched
        };
        /// <summary>
        /// States of the calibration sequence; each case sets its successor by name, so the member
        /// order documents the run but does not itself drive the transitions.
        /// </summary>
        public enum TCalibrationState
        {
            eStart = 0,
            eCheckCurrentSlope,     // BEGIN calibration sequence
            eConnectingToPPS,
            eInitializingPPS,
            eConnectingToNI,
            eStartingKneaderMotor,
            eCalibrating,           // In the middle of sequential calibration.
            eReadStrainMA,          // Calibration data point
            eTurnOnPPS,             // Enable PPS output
            eIncreaseCurrentFromPPS,
            eStopKneaderMotor,      // Remaining actions WHEN calibration completed
            eTurnOffPPS,
            eCalculateSlope,
            eCalibrationCompleted,
            eSaveSlope,
            eCalibrationError
        };

        /// <summary>
        /// Receives the 12×5 result table, the per-point force and strain averaging slots, and one
        /// slope figure; the callback path passes the load-cell sensitivity as that figure.
        /// </summary>
        public delegate void CalibrationCompleteCallBack(float[,] calibrationData, float[,] averageForce, float[,] averageStrain, float slopeValue);
        public delegate void CalibrationErrorCallBack(TCalibrationErrors calibrationError);

        /// <summary>
        /// Motor control is injected: the start delegate is called with EKnSpeed1 during setup, and
        /// the stop delegate is called at the end of the sweep or when an NI read fails.
        /// </summary>
        public delegate void StartKneaderMotorMethod(TKneaderSpeed speed);
        public delegate void StopKneaderMotorMethod();

        private LoadCellCalibrator.CalibrationCompleteCallBack completionCallback;
        private LoadCellCalibrator.CalibrationErrorCallBack errorCallback;

        private LoadCellCalibrator.StartKneaderMotorMethod kneaderStartMethod;
        private LoadCellCalibrator.StopKneaderMotorMethod kneaderStopMethod;

        /// <summary>
        /// Shared by startCalibrationIntegrityCheck and niCalibrationCallback; a new run starts
        /// only while it is eStart, and each terminal branch sets it back to eStart.
        /// </summary>
        private TCalibrationState CalibrationState;
        private TCalibrationErrors CalibrationErrors;
        /// <summary>
        /// Created once with the object; connectToPPS initializes it again on every call, and
        /// disconnectFromPPS closes it when it is initialized.
        /// </summary>
        private Keithley.Keithley2200.Interop.IKeithley2200 myDriver = new Keithley.Keithley2200.Interop.Keithley2200Class();

        float[,] calibrationData;    // J levels x 5 (0: strain value, 1:RPM, 2:Current setting, 3: Force sensor values, 4: Total torque)
        /// <summary>
        /// Indexed [data point, averaging slot]; with timeToWait at most 8 and timeForAveraging 4,
        /// each point has 2 slots, filled one per completed NI read (averageStrain has the same
        /// shape).
        /// </summary>
        float[,] averageForce;
        float[,] averageStrain;

        float currentSlopeValue;
        float newSlopeValue;
        float currentStrainMAValue;
        /// <summary>
        /// Last value accepted by updateRPM; copied into column 1 of the row being recorded.
        /// </summary>
        float currentRPMValue;
        /// <summary>
        /// Fitted slope divided by loadCellSensitivityCoefficient; the callback path hands this,
        /// not newSlopeValue, to the completion callback.
        /// </summary>
        float loadCellSensitivity;

        /// <summary>
        /// Row of calibrationData being filled, 0 to 11; it is incremented after each row is
        /// recorded, and reaching nrCalibrationDataPoints ends the sweep.
        /// </summary>
        int calibrationDataPoint;

        // Constants for PPS
        private const double maxVoltage = 20;
        /// <summary>
        /// Current limit written during setup and again as the first value of the ramp.
        /// </summary>
        private const float initCurrent = 0.15f;               // Amps
        /// <summary>
        /// Step between consecutive data points; the limit climbs by this amount through point 5
        /// and falls by it from point 6 on.
        /// </summary>
        private const float currentToIncrease = 0.05f;        // Amps
        /// <summary>
        /// Next current limit to write; each ramp step writes it first and then moves it, so the
        /// value applied at a point is the one held before the step.
        /// </summary>
        private float currentCurrentSetting = initCurrent;
       
        // Constants related to PRS
        private const int nrCalibrationDataPoints = 12;

        /// <summary>
        /// False while ramping up; set at data point 6, stays set for the rest of the run, and is
        /// cleared by startCalibrationIntegrityCheck.
        /// </summary>
        bool rampUpDown;
        /// <summary>
        /// Per-point threshold for waitTimer: 4 for point 0, so one read, and 8 for every later
        /// point, so two reads.
        /// </summary>
        int[] timeToWait;
        /// <summary>
        /// Grows by timeForAveraging per completed NI read and is cleared when a point is recorded;
        /// divided by timeForAveraging it selects the averaging slot, 0 or 1.
        /// </summary>
        int waitTimer;

        // Constants related to NI USB 9237 
        private const string selectedAIChannel = "cDAQ1Mod1/ai0";
        /// <summary>
        /// Expected force range in kilogram-force, the unit configured for the channel in
        /// connectToNI.
        /// </summary>
        private const double minimumForceValue = -5;
        private const double maximumForceValue = 5;
        /// <summary>
        /// Internal bridge excitation in volts, used together with the nominal gage resistance on
        /// the next line.
        /// </summary>
        private const double excitationValue = 2.5;
        private const double nominalGageResistance = 350;
        /// <summary>
        /// Two-point linear scale: the first electrical/physical pair fixes the zero and the second
        /// fixes the gain, mapping mV/V readings to kilogram-force.
        /// </summary>
        private const double firstElectricalValue = 0;
        private const double secondElectricalValue = 1.8450000286102295;
        private const double firstPhysicalValue = 0;
        private const double secondPhysicalValue = 5;
        /// <summary>
        /// Sample clock rate in Hz, also reused as the per-read sample factor and as
        /// timeForAveraging.
        /// </summary>
        private const double conversionRate = 4;
        /// <summary>
        /// Multiplied by conversionRate it sizes the strain buffer: 4 × 20 = 80 values.
        /// </summary>
        private const double ads1148rate = 20;
        /// <summary>
        /// Column 4 torque is kgf × 9.80665 × 0.0528; for 1 kgf that gives about 0.518 N·m.
        /// </summary>
        private const float gravityConstant = 9.80665f;
        private const float momentArm = 0.0528f;
        /// <summary>
        /// Divisor that turns the fitted strain-per-force slope into loadCellSensitivity; a slope
        /// of 7.83 gives -0.01.
        /// </summary>
        private const float loadCellSensitivityCoefficient = -783;

        /// <summary>
        /// Assigned inside connectToNI through its ref parameter, so niHandleExceptions and
        /// disconnectFromNI see the task while it is being created.
        /// </summary>
        private NationalInstruments.DAQmx.Task niTask;
        private NationalInstruments.DAQmx.AnalogMultiChannelReader niReader;
        private AsyncCallback niCallback;   // Method that's run upon NI USB 9237 completing delayed action
        /// <summary>
        /// 4 × 4 = 16 samples requested per read, so a read completes only after 16 samples at the
        /// 4 Hz clock.
        /// </summary>
        private int samplesPerChannel = ((int)conversionRate * Convert.ToInt32(conversionRate));
        /// <summary>
        /// Filled by EndReadWaveform and then handed back to BeginMemoryOptimizedReadWaveform to be
        /// reused for the next read.
        /// </summary>
        private AnalogWaveform<double>[] niWaveform; // Force measurements

        // Storing Micro Strain values to report the average after a 4Hz reading is taken.
        private float[] strainValues;
        /// <summary>
        /// Next write slot in strainValues; wraps to 0 after slot 79.
        /// </summary>
        private int strainValueIndex;
        /// <summary>
        /// Number of valid values, capped at 80; the averaging in niCalibrationCallback reads slots
        /// 0 to count-1, which are all filled because the index wraps only after slot 79.
        /// </summary>
        private int strainValueCount;
        /// <summary>
        /// Gate for addNewStrainValue: opened by startStrainCapture and closed at the top of each
        /// read callback, so strain values stay fixed while they are averaged.
        /// </summary>
        private bool allowStrainValueUpdate;

        // Constants related to timing
        private const int timeForAveraging = ((int)conversionRate);
        
        /// <summary>
        /// Builds the timing table and buffers but leaves the four delegates null, so setCallbacks
        /// must run before a start or the start guard will not proceed.
        /// </summary>
        public LoadCellCalibrator()
        {
            currentSlopeValue = 0f;

            // The timing is as follows 4Hz, 2secs x 12 (nrCalibrationDataPoints)
            timeToWait = new int[nrCalibrationDataPoints];
            timeToWait[0] = ((int)conversionRate); // 4Hz
            for (int i = 1; i < nrCalibrationDataPoints; i++) // remaining are updated at 2 secs.
            {
                timeToWait[i] = ((int)conversionRate) * 2; // 8 sample after 2 seconds.
            }

            // 12 rows by 5 columns; the averaging arrays are 12 × (8 / 4) = 12 × 2, and the strain
            // buffer holds 4 × 20 = 80 floats.
            calibrationData = new float[nrCalibrationDataPoints, 5];
            averageForce = new float[nrCalibrationDataPoints, timeToWait.Max()/timeForAveraging];
            averageStrain = new float[nrCalibrationDataPoints, timeToWait.Max()/timeForAveraging];
            strainValues = new float[(int)conversionRate * Convert.ToInt32(ads1148rate)];
            strainValueIndex = 0;
            strainValueCount = 0;
            allowStrainValueUpdate = false;
		}

        /// <summary>
        /// Chains to the parameterless constructor first, so the buffers exist before the delegates
        /// are stored.
        /// </summary>
        public LoadCellCalibrator(LoadCellCalibrator.CalibrationCompleteCallBack completionCallback,
            LoadCellCalibrator.CalibrationErrorCallBack errorCallback,
            LoadCellCalibrator.StartKneaderMotorMethod kneaderStartMethod,
            LoadCellCalibrator.StopKneaderMotorMethod kneaderStopMethod) : this()
        {
            this.completionCallback = completionCallback;
            this.errorCallback = errorCallback;
            this.kneaderStartMethod = kneaderStartMethod;
            this.kneaderStopMethod = kneaderStopMethod;
        }

        /// <summary>
        /// Replaces all four delegates at once; a call during a run affects the next delegate call
        /// made by the callback.
        /// </summary>
        public void setCallbacks(LoadCellCalibrator.CalibrationCompleteCallBack completionCallback,
            LoadCellCalibrator.CalibrationErrorCallBack errorCallback,
            LoadCellCalibrator.StartKneaderMotorMethod kneaderStartMethod,
            LoadCellCalibrator.StopKneaderMotorMethod kneaderStopMethod)
        {
            this.completionCallback = completionCallback;
            this.errorCallback = errorCallback;
            this.kneaderStartMethod = kneaderStartMethod;
            this.kneaderStopMethod = kneaderStopMethod;
        }

        /// <summary>
        /// Called from outside with each strain sample and ignored unless capture is open. Example:
        /// after 80 accepted values the index wraps to 0, the 81st overwrites slot 0 and the count
        /// stays at 80.
        /// </summary>
        public void addNewStrainValue(float strainValue)
        {
            if (allowStrainValueUpdate == true)
            {
                // Gathering strain values for averaging later.
                strainValues[strainValueIndex] = strainValue;
                strainValueIndex++;
                if (strainValueIndex >= ((int)conversionRate * Convert.ToInt32(ads1148rate)))
                {
                    strainValueIndex = 0;
                }

                // The count stops at 80, the number of readings the buffer holds.
                if (strainValueCount < ((int)conversionRate * Convert.ToInt32(ads1148rate)))
                {
                    strainValueCount++;
                }
            }
        }

        /// <summary>
        /// Accepts 0 to 10 inclusive: 10 is stored, while 10.5 or -0.1 returns false and leaves the
        /// stored slope unchanged.
        /// </summary>
        public bool updateSlope(float slope)
        {
            const float maxSlope = 10;
            const float minSlope = 0;
            if (slope > maxSlope || slope <minSlope)
            {
                return false;
            }
            currentSlopeValue = slope;
            return true;
        }

        /// <summary>
        /// Bounds are the Int32 limits taken as floats; an accepted value is stored divided by 200,
        /// so 1000 becomes 5. NaN fails both comparisons and is rejected.
        /// </summary>
        public bool updateStrainMA(float strainMA)
        {
            const float maxStrain = Int32.MaxValue;
            const float minStrain = Int32.MinValue;
            
            if (strainMA < maxStrain && strainMA > minStrain)
            {
                currentStrainMAValue = strainMA/200;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Accepts values strictly inside the Int16 limits, so 32767 itself is rejected; NaN fails
        /// both comparisons and is rejected too.
        /// </summary>
        public bool updateRPM(float RPMvalue)
        {
            const float maxRPM = Int16.MaxValue;
            const float minRPM = Int16.MinValue;

            if (RPMvalue < maxRPM && RPMvalue > minRPM)
            {
                currentRPMValue = RPMvalue;
                return true;
            }
            return false;
        }

        private TCalibrationErrors GetCalibrationError()
        {
            return this.CalibrationErrors;
        }

        private TCalibrationState GetCalibrationState()
        {
            return this.CalibrationState;
        }

        /// <summary>
        /// Any exception thrown while opening or configuring the supply becomes ePPSNotDetected;
        /// the driver arrives by ref, but only its members are changed.
        /// </summary>
        private TCalibrationErrors connectToPPS(ref IKeithley2200 usbdriver)
        {
            TCalibrationErrors tCalibrationError = TCalibrationErrors.eNoError;
            try
            {
                // The two false flags skip the IVI identity query and the reset at open; the reset
                // is done explicitly below.
                usbdriver.Initialize("USB::0x05E6::0x2200::9050002::INSTR", false, false, "");
                if (usbdriver.Initialized)
                {
                    // The reset comes before the control mode, so it does not undo it, and the
                    // output is disabled before any levels are applied.
                    usbdriver.Utility.Reset();
                    usbdriver.System.ControlMode = Keithley2200ControlModeEnum.Keithley2200CtrlModeConstantVoltageConstantCurrentPriority;
                    usbdriver.Outputs["OutputChannel1"].Enabled = false;
                }
            }
            catch
            {
                tCalibrationError = TCalibrationErrors.ePPSNotDetected;
            }
            return tCalibrationError;
        }

        /// <summary>
        /// Creates and starts a continuous 4 Hz force-bridge task and issues the first asynchronous
        /// read. The callback argument receives the completion, and the task is passed as the async
        /// state, which niCalibrationCallback compares against niTask.
        /// </summary>
        private TCalibrationErrors connectToNI(ref NationalInstruments.DAQmx.Task myTask, AsyncCallback callback)
        {
            TCalibrationErrors tCalibrationError = TCalibrationErrors.eNoError;
            try
            {
                AIBridgeConfiguration bridgeConfig = AIBridgeConfiguration.FullBridge;
                AIExcitationSource excitationSource = AIExcitationSource.Internal;
                AIForceUnits forceUnit = AIForceUnits.KilogramForce;
                AIBridgeElectricalUnits electricalUnits = AIBridgeElectricalUnits.MillivoltsPerVolt;
                AIBridgePhysicalUnits physicalUnits = AIBridgePhysicalUnits.KilogramForce;

                myTask = new NationalInstruments.DAQmx.Task();
                AIChannel myAIChannel = myTask.AIChannels.CreateForceBridgeTwoPointLinearChannel(selectedAIChannel, "", minimumForceValue, maximumForceValue, forceUnit, bridgeConfig, excitationSource, excitationValue, LoadCellCalibrator.nominalGageResistance, firstElectricalValue, secondElectricalValue, electricalUnits, firstPhysicalValue, secondPhysicalValue, physicalUnits);
                myAIChannel.AdcTimingMode = AIAdcTimingMode.Best50HzRejection;
                // Continuous sampling keeps the task acquiring between reads, so each read takes
                // the next 16 buffered samples.
                myTask.Timing.ConfigureSampleClock("", conversionRate, SampleClockActiveEdge.Rising, SampleQuantityMode.ContinuousSamples);
                // Verifying before offset nulling makes configuration problems surface here as a
                // DaqException, which is mapped to eNIError.
                myTask.Control(TaskAction.Verify);
                // Nulls the bridge offset at the load present now, so later readings are relative
                // to it.
                myAIChannel.PerformBridgeOffsetNullingCalibration();

                this.niReader = new AnalogMultiChannelReader(myTask.Stream);
                // Stored for the reads re-armed in niCalibrationCallback; the first read uses the
                // callback argument instead.
                this.niCallback = new AsyncCallback(niCalibrationCallback);

                myTask.Start();
                myTask.SynchronizeCallbacks = true;
                this.niReader.BeginReadWaveform(this.samplesPerChannel, callback, myTask);
            }
            catch (DaqException exception)
            {
                this.niHandleExceptions(exception);
                tCalibrationError = TCalibrationErrors.eNIError;
            }
            return tCalibrationError;
        }

        /// <summary>
        /// Shows the DAQ message in a modal box and disposes niTask if it is set; the field itself
        /// is left pointing at the disposed task.
        /// </summary>
        private void niHandleExceptions(DaqException exception)
        {
            // Display Errors  
            MessageBox.Show(exception.Message);
            // Dispose Task            
            if (niTask != null)
            {
                niTask.Dispose();
            }
        }

        /// <summary>
        /// Opens the supply on every call; the argument is in milliamps, so 2500 sets a 2.5 A limit
        /// at 20 V and enables the output. Out-of-range input or a failed connection returns false
        /// before any level is written.
        /// </summary>
        public bool ApplyConstantForce(float forceValue)
        {
            // Accepts only values from 1000 to 7000 mA, and sets the current limit in amps.
            if (forceValue > 7000 || forceValue < 1000)
            {
                return false;
            }
            if (connectToPPS(ref myDriver) != TCalibrationErrors.eNoError)
            {
                return false;
            }
            myDriver.Outputs["OutputChannel1"].VoltageLevel = maxVoltage;
            float mA = forceValue;
            myDriver.Outputs["OutputChannel1"].CurrentLimit = mA / 1000;
            myDriver.Outputs["OutputChannel1"].Enabled = true;
            return true;
        }

        /// <summary>
        /// Disables the output before closing; returns true whether or not the supply was open.
        /// </summary>
        public bool disconnectFromPPS()
        {
            if (myDriver.Initialized)
            {
                myDriver.Outputs["OutputChannel1"].Enabled = false;

                // Release Resources
                myDriver.Close();
            }
            return true;
        }

        /// <summary>
        /// Stops and disposes the task when one exists; returns true in every case.
        /// </summary>
        public bool disconnectFromNI()
        {
            if (niTask != null)
            {
                niTask.Stop();
                niTask.Dispose();
            }
            return true;
        }

        /// <summary>
        /// Clears the buffer bookkeeping before opening the gate, so values from the previous read
        /// are not mixed into the next average.
        /// </summary>
        private void startStrainCapture()
        {
            strainValueCount = 0;
            strainValueIndex = 0;
            allowStrainValueUpdate = true;
        }


        /// <summary>
        /// Runs the setup states synchronously and returns once the loop stops at eCalibrating,
        /// with the sweep now running under the NI callback, or at eStart, after a failure has gone
        /// through the error callback. If a run is active or any delegate is null, nothing happens
        /// and the stored error code is returned.
        /// </summary>
        public TCalibrationErrors startCalibrationIntegrityCheck()
        {
            // Need to be sure that there is no calibration in progress
            if ((CalibrationState == TCalibrationState.eStart) &&
                (this.completionCallback != null) &&
                (this.errorCallback != null) &&
                (this.kneaderStartMethod != null) &&
                (this.kneaderStopMethod != null))
            {
                // Resetting values at the start of a calibration pass.
                calibrationDataPoint = 0;
                currentCurrentSetting = initCurrent;
                newSlopeValue = 0f;
                loadCellSensitivity = 0f;
                CalibrationErrors = TCalibrationErrors.eNoError;
                CalibrationState = TCalibrationState.eCheckCurrentSlope;

                rampUpDown = false;

                // Every case sets the next state: CheckCurrentSlope, ConnectingToPPS,
                // InitializingPPS, ConnectingToNI, StartingKneaderMotor, then a stop at
                // eCalibrating, or a branch to eCalibrationError and a stop at eStart.
                while ((CalibrationState != TCalibrationState.eStart) && (CalibrationState != TCalibrationState.eCalibrating))
                {
                    switch (CalibrationState)
                    {
                        case TCalibrationState.eCheckCurrentSlope:
                            {
                                CalibrationErrors = TCalibrationErrors.eNoError;
                                CalibrationState = TCalibrationState.eConnectingToPPS;
                                break;
                            }
                        case TCalibrationState.eConnectingToPPS:
                            {
                                CalibrationErrors = connectToPPS(ref myDriver);
                                if (CalibrationErrors != TCalibrationErrors.eNoError)
                                {
                                    CalibrationState = TCalibrationState.eCalibrationError;
                                }
                                else
                                {
                                    CalibrationState = TCalibrationState.eInitializingPPS;
                                }
                                break;
                            }

                        case TCalibrationState.eInitializingPPS:
                            {
                                // Levels are written while connectToPPS has left the output
                                // disabled, so data point 0 is read with no current; the output is
                                // turned on only after that row is recorded.
                                myDriver.Outputs["OutputChannel1"].VoltageLevel = maxVoltage;

                                myDriver.Outputs["OutputChannel1"].CurrentLimit = initCurrent;

                                CalibrationErrors = TCalibrationErrors.eNoError;
                                CalibrationState = TCalibrationState.eConnectingToNI;
                                break;
                            }

                        case TCalibrationState.eConnectingToNI:
                            {
                                // The first read is already pending when capture opens, so strain
                                // values gathered from here on belong to data point 0.
                                CalibrationErrors = connectToNI(ref niTask, new AsyncCallback(niCalibrationCallback));
                                startStrainCapture();
                                waitTimer = 0; // Make sure that the NI USB is started at a known state.
                                if (CalibrationErrors != TCalibrationErrors.eNoError)
                                {
                                    CalibrationState = TCalibrationState.eCalibrationError;
                                }
                                else
                                {
                                    CalibrationState = TCalibrationState.eStartingKneaderMotor;
                                }
                                break;
                            }
                        case TCalibrationState.eStartingKneaderMotor:
                        {
                            kneaderStartMethod(TKneaderSpeed.EKnSpeed1);
                            CalibrationErrors = TCalibrationErrors.eNoError;
                            CalibrationState = TCalibrationState.eCalibrating;
                            break;
                        }
                        case TCalibrationState.eCalibrationCompleted:
                        {
                            this.completionCallback(calibrationData, averageForce, averageStrain, newSlopeValue);
                            CalibrationErrors = TCalibrationErrors.eNoError;
                            CalibrationState = TCalibrationState.eStart;
                            break;
                        }
                        case TCalibrationState.eCalibrationError:
                            {
                                // The supply is released here; a failed NI task was already
                                // disposed by niHandleExceptions.
                                disconnectFromPPS();
                                // The failure code reaches the application through errorCallback;
                                // it is cleared right afterwards, before this method returns.
                                this.errorCallback(CalibrationErrors);
                                CalibrationErrors = TCalibrationErrors.eNoError;
                                CalibrationState = TCalibrationState.eStart;
                                break;
                            }

                        default:
                            break;
                    } // End of Switch
                } // End of While Loop
            } // End of Condition Check

            Console.WriteLine(this.CalibrationErrors);
            return this.CalibrationErrors;
        }

        /// <summary>
        /// Runs once per completed 16-sample read, averaging force and strain into slot waitTimer /
        /// 4 and recording a point once waitTimer reaches that point's threshold. Example: point 0
        /// is recorded on its first read (slot 0, waitTimer 4 ≥ 4); later points need two reads,
        /// slot 0 and then slot 1 with waitTimer 8 ≥ 8.
        /// </summary>
        void niCalibrationCallback(IAsyncResult ar)
        {
            int index = waitTimer / timeForAveraging;
            // Closing the gate first keeps addNewStrainValue from changing strainValues while they
            // are summed below.
            allowStrainValueUpdate = false;

            try
            {
                // A completion for a task other than the current niTask is ignored, and no further
                // read is issued from it.
                if (niTask != null && niTask == ar.AsyncState)
                {
                    niWaveform = niReader.EndReadWaveform(ar);
                    averageForce[calibrationDataPoint, index] = 0;
                    for (int i = 0; i < niWaveform[0].SampleCount; i++)
                    {
                        averageForce[calibrationDataPoint, index] += (float) niWaveform[0].Samples[i].Value;
                    }
                    // Mean of this read's force samples, in kilogram-force.
                    averageForce[calibrationDataPoint, index] = averageForce[calibrationDataPoint, index] / (float) niWaveform[0].SampleCount;
                                            
                    // Calculating the average strain that was captured between two 4Hz acquisitions.
                    averageStrain[calibrationDataPoint, index] = 0f;
                    for (int i = 0; i < strainValueCount; i++)
                    {
                        averageStrain[calibrationDataPoint, index] += strainValues[i];
                    }
                    // Mean of the strain values captured since the previous read; capture restarts
                    // from an empty buffer when the next read is issued.
                    averageStrain[calibrationDataPoint, index] = averageStrain[calibrationDataPoint, index] / strainValueCount;

                    // Increasing the counter by the amount of 4Hz readings already taken
                    waitTimer += timeForAveraging;
                    
                    // Validate if 2 seconds has elapsed since the last acquisition.
                    if (waitTimer >= timeToWait[calibrationDataPoint])
                    {
                        waitTimer = 0;

                        // The state machine runs only while the sweep is active; otherwise the
                        // averages are stored and, because the state is not eCalibrating, no new
                        // read is started.
                        if (CalibrationState == TCalibrationState.eCalibrating)
                        {
                            CalibrationErrors = TCalibrationErrors.eNoError;
                            CalibrationState = TCalibrationState.eReadStrainMA;

                            // Same pattern as the setup loop: record the row, enable the output
                            // and step the current, then either return to eCalibrating for the
                            // next read or run stop, off, fit and completion in this single pass.
                            while ((CalibrationState != TCalibrationState.eStart) && (CalibrationState != TCalibrationState.eCalibrating))
                            {
                                switch (CalibrationState)
                                {
                                    case TCalibrationState.eReadStrainMA:
                                        {
                                            float strainValueAverage = 0;
                                            float forceValueAverage = 0;

                                            for (int i = 1; i < index; i++)
                                            {
                                                strainValueAverage += averageStrain[calibrationDataPoint, index];
                                                forceValueAverage += averageForce[calibrationDataPoint, index];
                                            }
                                            strainValueAverage /= (index - 1);
                                            forceValueAverage /= (index - 1);
                                            
                                            // The row takes the slot just filled: slot 0 for point
                                            // 0 and slot 1 for later points.
                                            calibrationData[calibrationDataPoint, 0] = averageStrain[calibrationDataPoint, index];
                                            calibrationData[calibrationDataPoint, 1] = currentRPMValue;
                                            // Column 2 holds the current measured at the supply
                                            // output, not the limit that was requested.
                                            calibrationData[calibrationDataPoint, 2] = (float)myDriver.Outputs["OutputChannel1"].Measure(Keithley2200MeasurementTypeEnum.Keithley2200MeasureCurrent);
                                            calibrationData[calibrationDataPoint, 3] = averageForce[calibrationDataPoint, index];                                           
                                            // Column 4 is torque, computed as kgf × g × moment
                                            // arm.
                                            calibrationData[calibrationDataPoint, 4] = averageForce[calibrationDataPoint, index] * gravityConstant * momentArm;
                                            
                                            CalibrationErrors = TCalibrationErrors.eNoError;
                                            CalibrationState = TCalibrationState.eTurnOnPPS;
                                            break;
                                        }
                                    case TCalibrationState.eTurnOnPPS:
                                        // Rewritten at every point; the output then stays on until
                                        // eTurnOffPPS.
                                        myDriver.Outputs["OutputChannel1"].Enabled = true;
                                        CalibrationErrors = TCalibrationErrors.eNoError;
                                        CalibrationState = TCalibrationState.eIncreaseCurrentFromPPS;
                                        break;
                                    case TCalibrationState.eIncreaseCurrentFromPPS:
                                        {
                                            // Worked ramp: the limits written at points 1 to 11
                                            // are 0.15, 0.20, 0.25, 0.30, 0.35, 0.40, 0.35, 0.30,
                                            // 0.25, 0.20 and 0.15 A, within float rounding; point
                                            // 12 equals nrCalibrationDataPoints and ends the
                                            // sweep.
                                            calibrationDataPoint++;
                                            if (calibrationDataPoint != nrCalibrationDataPoints)
                                            {
                                                if (calibrationDataPoint == 6) // for starting the ramping down
                                                {
                                                    rampUpDown = true;
                                                }

                                                if (rampUpDown) // when you want to ramp down
                                                {
                                                    myDriver.Outputs["OutputChannel1"].CurrentLimit = currentCurrentSetting;
                                                    currentCurrentSetting = currentCurrentSetting - currentToIncrease;
                                                    CalibrationErrors = TCalibrationErrors.eNoError;
                                                    CalibrationState = TCalibrationState.eCalibrating;
                                                }
                                                else // when you want to ramp up
                                                {
                                                    myDriver.Outputs["OutputChannel1"].CurrentLimit = currentCurrentSetting;
                                                    currentCurrentSetting = currentCurrentSetting + currentToIncrease;
                                                    CalibrationErrors = TCalibrationErrors.eNoError;
                                                    CalibrationState = TCalibrationState.eCalibrating;
                                                }
                                            }
                                            else
                                            {
                                                CalibrationErrors = TCalibrationErrors.eNoError;
                                                CalibrationState = TCalibrationState.eStopKneaderMotor;
                                            }
                                            break;
                                        }
                                    // From here the loop runs on to eStart in this same callback,
                                    // so no further read is issued.
                                    case TCalibrationState.eStopKneaderMotor:
                                        kneaderStopMethod();
                                        CalibrationErrors = TCalibrationErrors.eNoError;
                                        CalibrationState = TCalibrationState.eTurnOffPPS;
                                        break;
                                    case TCalibrationState.eTurnOffPPS:
                                        myDriver.Outputs["OutputChannel1"].Enabled = false;
                                        CalibrationErrors = TCalibrationErrors.eNoError;
                                        CalibrationState = TCalibrationState.eCalculateSlope;
                                        break;
                                    case TCalibrationState.eCalculateSlope:
                                        {
                                            // Methodology: X = force values and y = strain values we are calculating the slope using the best-fit regression
                                            float xdiff = 0;
                                            float ydiff = 0;
                                            float xAvg = 0;
                                            float yAvg = 0;
                                            for (int i = 1; i < nrCalibrationDataPoints; i++)
                                            {
                                                yAvg += calibrationData[i, 0];
                                                xAvg += calibrationData[i, 3];
                                            }
                                            yAvg /= (nrCalibrationDataPoints - 1);
                                            xAvg /= (nrCalibrationDataPoints - 1);

                                            for (int i = 1; i < nrCalibrationDataPoints; i++)
                                            {
                                                xdiff += ((calibrationData[i, 0] - yAvg) * (calibrationData[i, 3] - xAvg));
                                                ydiff += ((calibrationData[i, 3] - xAvg) * (calibrationData[i, 3] - xAvg));
                                            }
                                            // Covariance over variance for points 1 to 11.
                                            // Example: strains 2, 4, 6 at forces 1, 2, 3 give 4 /
                                            // 2 = 2. If every force is equal the denominator is 0,
                                            // and float division yields infinity or NaN rather
                                            // than throwing.
                                            newSlopeValue = xdiff / ydiff;
                                            loadCellSensitivity = (float)newSlopeValue / (float)loadCellSensitivityCoefficient;
                                            CalibrationErrors = TCalibrationErrors.eNoError;
                                            CalibrationState = TCalibrationState.eCalibrationCompleted;
                                            break;
                                        }
                                    // Closes both instruments before reporting, and passes
                                    // loadCellSensitivity as the slope argument.
                                    case TCalibrationState.eCalibrationCompleted:
                                        {

                                            disconnectFromPPS();
                                            disconnectFromNI();
                                            this.completionCallback(calibrationData, averageForce, averageStrain, loadCellSensitivity);
                                            CalibrationErrors = TCalibrationErrors.eNoError;
                                            CalibrationState = TCalibrationState.eStart;
                                            break;
                                        }
                                    case TCalibrationState.eCalibrationError:
                                        {
                                            // here we need to abort everything without going further, as one of the step above fail we need to clear the state 
                                            // and inform the application.
                                            disconnectFromPPS();
                                            disconnectFromNI();
                                            this.errorCallback(CalibrationErrors);
                                            CalibrationErrors = TCalibrationErrors.eNoError;
                                            CalibrationState = TCalibrationState.eStart;
                                            break;
                                        }
                                    default:
                                        break;
                                }
                            } // end of while loop
                        } // end of if condition check
                    }
                    
                    // Continue calibration by reading the next status from NI device
                    if (CalibrationState == TCalibrationState.eCalibrating)
                    {
                        // The next read reuses niWaveform as its buffer, and strain capture
                        // restarts only while the sweep continues.
                        niReader.BeginMemoryOptimizedReadWaveform(samplesPerChannel, niCallback, niTask, niWaveform);
                        startStrainCapture();
                    }
                }
            }
            catch (DaqException exception)
            {
                // A failed read ends the calibration: the motor and supply are turned off, the
                // error is reported and the calibrator is idle again.
                kneaderStopMethod();
                disconnectFromPPS();
                this.niHandleExceptions(exception);
                // Unlike the other terminal branches, this one leaves CalibrationErrors holding
                // eNIError after reporting it.
                CalibrationErrors = TCalibrationErrors.eNIError;
                this.errorCallback(CalibrationErrors);
                CalibrationState = TCalibrationState.eStart;
            }
        }
    }
}
