// Stand-in for Keithley.Keithley2200.Interop (a bench power supply's driver), which no registry
// serves here. It holds only the members src/ calls, plus a device side: AttachInstrument names an
// attached instrument resource and gives its state, which the driver session then drives.
using System;
using System.Collections.Generic;

namespace Keithley.Keithley2200.Interop
{
    public enum Keithley2200ControlModeEnum
    {
        Keithley2200CtrlModeConstantVoltageConstantCurrentPriority
    }

    public enum Keithley2200MeasurementTypeEnum
    {
        Keithley2200MeasureCurrent
    }

    public class Keithley2200Output
    {
        public double VoltageLevel { get; set; }
        public double CurrentLimit { get; set; }
        public bool Enabled { get; set; }

        /// <summary>
        /// The current drawn: the limit while the output is on, 0 while it is off.
        /// </summary>
        public double Measure(Keithley2200MeasurementTypeEnum measurementType)
        {
            return Enabled ? CurrentLimit : 0;
        }
    }

    public class Keithley2200System
    {
        public Keithley2200ControlModeEnum ControlMode { get; set; }
    }

    public class Keithley2200Utility
    {
        private readonly Keithley2200Output output;

        internal Keithley2200Utility(Keithley2200Output output)
        {
            this.output = output;
        }

        public void Reset()
        {
            output.Enabled = false;
        }
    }

    public class Keithley2200Outputs
    {
        private readonly Keithley2200Output output;

        internal Keithley2200Outputs(Keithley2200Output output)
        {
            this.output = output;
        }

        public Keithley2200Output this[string name]
        {
            get
            {
                if (name != "OutputChannel1")
                {
                    throw new ArgumentException("Unknown output " + name);
                }
                return output;
            }
        }
    }

    public interface IKeithley2200
    {
        bool Initialized { get; }
        Keithley2200System System { get; }
        Keithley2200Utility Utility { get; }
        Keithley2200Outputs Outputs { get; }
        void Initialize(string ResourceName, bool IdQuery, bool Reset, string OptionString);
        void Close();
    }

    public class Keithley2200Class : IKeithley2200
    {
        private static readonly Dictionary<string, Keithley2200Output> attached = new Dictionary<string, Keithley2200Output>();

        /// <summary>
        /// Device side: plugs in an instrument and returns its output, whose state the tests read.
        /// </summary>
        public static Keithley2200Output AttachInstrument(string resourceName)
        {
            lock (attached)
            {
                Keithley2200Output output = new Keithley2200Output();
                attached[resourceName] = output;
                return output;
            }
        }

        /// <summary>Device side: unplugs an instrument.</summary>
        public static void DetachInstrument(string resourceName)
        {
            lock (attached) { attached.Remove(resourceName); }
        }

        public bool Initialized { get; private set; }
        public Keithley2200System System { get; private set; }
        public Keithley2200Utility Utility { get; private set; }
        public Keithley2200Outputs Outputs { get; private set; }

        public void Initialize(string ResourceName, bool IdQuery, bool Reset, string OptionString)
        {
            Keithley2200Output output;
            lock (attached)
            {
                if (!attached.TryGetValue(ResourceName, out output))
                {
                    throw new InvalidOperationException("Instrument not found: " + ResourceName);
                }
            }
            System = new Keithley2200System();
            Utility = new Keithley2200Utility(output);
            Outputs = new Keithley2200Outputs(output);
            Initialized = true;
        }

        public void Close()
        {
            Initialized = false;
        }
    }
}
