/*
 * Runs LoadCellCalibrator against a simulated Keithley2200 supply and a simulated DAQ module whose
 * force input the test sets. QueueContext is installed as the current synchronization context, so
 * it captures each DAQ read callback. The test therefore decides when a read ends and which force
 * is present, while strain values are pushed directly with addNewStrainValue. Dispose restores the
 * previous context and the normal sample clock, and detaches both instruments.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using Keithley.Keithley2200.Interop;
using NationalInstruments.DAQmx;
using Xunit;

namespace iTor11QALibrary.Tests
{
    public class LoadCellCalibratorTests : IDisposable
    {
        const string Supply = "USB::0x05E6::0x2200::9050002::INSTR";
        const string ForceInput = "cDAQ1Mod1/ai0";

        /// <summary>
        /// Holds the NI read callbacks, which the DAQ task posts to its creating thread's context,
        /// until the test runs them one at a time.
        /// </summary>
        class QueueContext : SynchronizationContext
        {
            /// <summary>
            /// Callbacks are queued in the order Post receives them and taken one per Next call.
            /// </summary>
            readonly BlockingCollection<Action> posted = new BlockingCollection<Action>();

            public override void Post(SendOrPostCallback d, object state)
            {
                posted.Add(() => d(state));
            }

            /// <summary>Waits for the next read to end and gives its callback, to be run.</summary>
            public Action Next()
            {
                Action next;
                // Waits up to 5 s, so a calibration that stops reading fails with TimeoutException
                // instead of hanging the test.
                if (!posted.TryTake(out next, 5000))
                {
                    throw new TimeoutException();
                }
                return next;
            }
        }

        /// <summary>
        /// Captured at construction so Dispose can restore the context the test runner had.
        /// </summary>
        readonly SynchronizationContext oldContext = SynchronizationContext.Current;
        readonly QueueContext context = new QueueContext();

        public LoadCellCalibratorTests()
        {
            SynchronizationContext.SetSynchronizationContext(context);
            DaqSystem.Local.SampleClockSpeedUp = 400;   // a 4 s read takes 10 ms
        }

        public void Dispose()
        {
            SynchronizationContext.SetSynchronizationContext(oldContext);
            DaqSystem.Local.SampleClockSpeedUp = 1;
            Keithley2200Class.DetachInstrument(Supply);
            DaqSystem.Local.DetachDevice("cDAQ1Mod1");
        }

        /// <summary>
        /// Read n sees force 0.25 * (n + 1): read 0 gives 0.25 and read 2 gives 0.75.
        /// </summary>
        static float Force(int read)
        {
            return 0.25f * (read + 1);
        }

        [Fact]
        public void CalibrationRampsTheSupplyThroughTwelvePointsAndReportsTheSensitivity()
        {
            Keithley2200Output output = Keithley2200Class.AttachInstrument(Supply);
            DaqSystem.Local.AttachDevice("cDAQ1Mod1");
            DaqSystem.Local.SetInputValue(ForceInput, Force(0));
            float[,] data = null, forces = null;
            float sensitivity = 0;
            bool kneaderRunning = false;
            LoadCellCalibrator calibrator = new LoadCellCalibrator(
                (calibrationData, averageForce, averageStrain, value) => { data = calibrationData; forces = averageForce; sensitivity = value; },
                error => { throw new Exception("calibration error " + error); },
                speed => kneaderRunning = true,
                () => kneaderRunning = false);
            // The 1200 RPM set here is expected back in column 1 of every calibration point.
            calibrator.updateRPM(1200);

            // Starting the check runs the kneader through the speed callback and begins the first
            // DAQ read.
            Assert.Equal(LoadCellCalibrator.TCalibrationErrors.eNoError, calibrator.startCalibrationIntegrityCheck());
            Assert.True(kneaderRunning);
            // Point 0 takes one read, the other eleven two each. The strain read in each window is
            // twice the force of that window's read. A read takes the force when it ends, and the
            // next read begins in the callback.
            for (int read = 0; read < 23; read++)
            {
                // Each window gets 10 + read strain values, so the count differs from read to
                // read. All values in a window are equal, so the average does not depend on the
                // count.
                for (int i = 0; i < 10 + read; i++)
                {
                    calibrator.addNewStrainValue(2 * Force(read));
                }
                // Next blocks until the current read has ended. Only then is the input advanced
                // and the read's callback run.
                Action callback = context.Next();
                DaqSystem.Local.SetInputValue(ForceInput, Force(read + 1));
                callback();
            }

            Assert.NotNull(data);
            // Expected supply currents: 0 for point 0, then up from 0.15 to 0.4 in steps of 0.05
            // and back down to 0.15.
            float[] expectedCurrent = { 0, 0.15f, 0.2f, 0.25f, 0.3f, 0.35f, 0.4f, 0.35f, 0.3f, 0.25f, 0.2f, 0.15f };
            for (int point = 0; point < 12; point++)
            {
                // Point p keeps the values of read 2p, the second read of its pair. Point 0 keeps
                // read 0.
                int lastRead = point == 0 ? 0 : 2 * point;
                Assert.Equal(2 * Force(lastRead), data[point, 0]);
                Assert.Equal(1200, data[point, 1]);
                Assert.Equal(expectedCurrent[point], data[point, 2], 4);
                Assert.Equal(Force(lastRead), data[point, 3]);
                // Column 4 is the force times 9.80665 times 0.0528. For point 1 (read 2) that is
                // 0.75 * 9.80665 * 0.0528, about 0.3883.
                Assert.Equal(Force(lastRead) * 9.80665f * 0.0528f, data[point, 4], 4);
            }
            // forces[1, 0] holds the first read of point 1, which is read 1, so Force(1) = 0.5.
            Assert.Equal(Force(1), forces[1, 0]);
            Assert.Equal(2f / -783f, sensitivity, 6);
            // After the last point the kneader stop callback has run and the supply output is off.
            Assert.False(kneaderRunning);
            Assert.False(output.Enabled);
        }

        [Fact]
        public void StrainAverageCountsEveryReadingOfAFullBuffer()
        {
            Keithley2200Class.AttachInstrument(Supply);
            DaqSystem.Local.AttachDevice("cDAQ1Mod1");
            float[,] strains = null;
            LoadCellCalibrator calibrator = new LoadCellCalibrator(
                (calibrationData, averageForce, averageStrain, value) => strains = averageStrain,
                error => { }, speed => { }, () => { });

            calibrator.startCalibrationIntegrityCheck();
            // Each round pushes 100 readings of 0.5 and ends one read, until the completion
            // callback delivers averageStrain. An average of exactly 0.5 at the first and last
            // points shows every reading was counted.
            while (strains == null)
            {
                for (int i = 0; i < 100; i++)
                {
                    calibrator.addNewStrainValue(0.5f);
                }
                context.Next()();
            }

            Assert.Equal(0.5f, strains[0, 0]);
            Assert.Equal(0.5f, strains[11, 1]);
        }

        [Fact]
        public void MissingSupplyIsReportedThroughTheErrorCallback()
        {
            // No supply is attached here, so the check reports ePPSNotDetected through the error
            // callback and the kneader speed callback is not called.
            LoadCellCalibrator.TCalibrationErrors reported = LoadCellCalibrator.TCalibrationErrors.eNoError;
            bool started = false;
            LoadCellCalibrator calibrator = new LoadCellCalibrator(
                (calibrationData, averageForce, averageStrain, value) => { },
                error => reported = error, speed => started = true, () => { });

            calibrator.startCalibrationIntegrityCheck();

            Assert.Equal(LoadCellCalibrator.TCalibrationErrors.ePPSNotDetected, reported);
            Assert.False(started);
        }

        [Fact]
        public void ConstantForceSetsTheLimitWithinItsRange()
        {
            LoadCellCalibrator calibrator = new LoadCellCalibrator();
            Assert.False(calibrator.ApplyConstantForce(3000));   // no supply
            Keithley2200Output output = Keithley2200Class.AttachInstrument(Supply);

            // Currents of 999 and 7001 are refused without enabling the output. 3000 sets a 3 A
            // limit at 20 V and enables it.
            Assert.False(calibrator.ApplyConstantForce(999));
            Assert.False(calibrator.ApplyConstantForce(7001));
            Assert.False(output.Enabled);
            Assert.True(calibrator.ApplyConstantForce(3000));
            Assert.Equal(3, output.CurrentLimit, 6);   // 3000 mA
            Assert.Equal(20, output.VoltageLevel);
            Assert.True(output.Enabled);
        }

        [Fact]
        public void UpdatesKeepTheirRanges()
        {
            LoadCellCalibrator calibrator = new LoadCellCalibrator();

            // Slope accepts 0 and 10 but not 10.01 or -0.01. Strain mA accepts -1000 but not ±3e9.
            // RPM accepts -32000 but not 32767 or -32768.
            Assert.True(calibrator.updateSlope(0) && calibrator.updateSlope(10));
            Assert.False(calibrator.updateSlope(10.01f) || calibrator.updateSlope(-0.01f));
            Assert.True(calibrator.updateStrainMA(-1000));
            Assert.False(calibrator.updateStrainMA(3e9f) || calibrator.updateStrainMA(-3e9f));
            Assert.True(calibrator.updateRPM(-32000));
            Assert.False(calibrator.updateRPM(32767) || calibrator.updateRPM(-32768));
        }
    }
}
