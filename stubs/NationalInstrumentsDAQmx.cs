// Stand-in for NationalInstruments.DAQmx and NationalInstruments.AnalogWaveform (an NI DAQ
// device's driver), which no registry serves here. It holds only the members src/ calls, plus a
// device side: DaqSystem.Local names the attached devices, sets each input's value by physical
// channel ("Dev1/ai0") and reads back what a digital write left on its lines. A waveform read
// finishes on another thread after samplesPerChannel / rate seconds of the task's sample clock,
// and takes the inputs' values when it finishes; SampleClockSpeedUp runs that clock faster.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace NationalInstruments
{
    public struct AnalogWaveformSample<T>
    {
        public AnalogWaveformSample(T value)
        {
            Value = value;
        }

        public T Value { get; private set; }
    }

    public class AnalogWaveformSampleCollection<T>
    {
        internal T[] values;

        public int Count { get { return values.Length; } }

        public AnalogWaveformSample<T> this[int index]
        {
            get { return new AnalogWaveformSample<T>(values[index]); }
        }
    }

    public class AnalogWaveform<T>
    {
        public AnalogWaveform(int sampleCount)
        {
            Samples = new AnalogWaveformSampleCollection<T> { values = new T[sampleCount] };
        }

        public int SampleCount { get { return Samples.Count; } }

        public AnalogWaveformSampleCollection<T> Samples { get; private set; }
    }
}

namespace NationalInstruments.DAQmx
{
    using NationalInstruments;

    public enum TaskAction { Verify }
    public enum AITerminalConfiguration { Rse, Differential }
    public enum AIVoltageUnits { Volts }
    public enum ChannelLineGrouping { OneChannelForAllLines }
    public enum AIBridgeConfiguration { FullBridge }
    public enum AIExcitationSource { Internal }
    public enum AIForceUnits { KilogramForce }
    public enum AIBridgeElectricalUnits { MillivoltsPerVolt }
    public enum AIBridgePhysicalUnits { KilogramForce }
    public enum AIAdcTimingMode { Best50HzRejection }
    public enum SampleClockActiveEdge { Rising }
    public enum SampleQuantityMode { ContinuousSamples }

    public class DaqException : Exception
    {
        public DaqException(string message) : base(message)
        {
        }
    }

    public class DaqSystem
    {
        private static readonly DaqSystem local = new DaqSystem();
        private readonly List<string> devices = new List<string>();
        private readonly Dictionary<string, double> inputs = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, uint> outputs = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);

        public static DaqSystem Local { get { return local; } }

        /// <summary>Device side: how many times faster than real time sample clocks run (1 by default).</summary>
        public double SampleClockSpeedUp { get; set; } = 1;

        public string[] Devices
        {
            get { lock (this) { return devices.ToArray(); } }
        }

        /// <summary>Device side: plugs in a device by name, such as "Dev1".</summary>
        public void AttachDevice(string name)
        {
            lock (this) { if (!devices.Contains(name)) devices.Add(name); }
        }

        /// <summary>Device side: unplugs a device.</summary>
        public void DetachDevice(string name)
        {
            lock (this) { devices.Remove(name); }
        }

        /// <summary>Device side: the value an analog input reads, such as "Dev1/ai0".</summary>
        public void SetInputValue(string physicalChannel, double value)
        {
            lock (this) { inputs[physicalChannel] = value; }
        }

        /// <summary>Device side: the value last written to a digital channel's lines.</summary>
        public uint GetOutputValue(string lines)
        {
            lock (this) { uint value; return outputs.TryGetValue(lines, out value) ? value : 0; }
        }

        internal double ReadInput(string physicalChannel)
        {
            lock (this) { double value; return inputs.TryGetValue(physicalChannel, out value) ? value : 0; }
        }

        internal void WriteOutput(string lines, uint value)
        {
            lock (this) { outputs[lines] = value; }
        }

        internal void CheckAttached(string physicalChannel)
        {
            string device = physicalChannel.Split('/')[0];
            lock (this)
            {
                if (!devices.Contains(device, StringComparer.OrdinalIgnoreCase))
                {
                    throw new DaqException("Device identifier is invalid: " + device);
                }
            }
        }
    }

    public class AIChannel
    {
        internal AIChannel(string physicalChannel)
        {
            PhysicalName = physicalChannel;
        }

        public string PhysicalName { get; private set; }
        public AIAdcTimingMode AdcTimingMode { get; set; }

        public void PerformBridgeOffsetNullingCalibration()
        {
            // This stub only checks that the device is attached. DAQmx runs the bridge offset
            // nulling calibration.
            DaqSystem.Local.CheckAttached(PhysicalName);
        }
    }

    public class DOChannel
    {
        internal DOChannel(string lines)
        {
            PhysicalName = lines;
        }

        public string PhysicalName { get; private set; }
    }

    public class AIChannelCollection
    {
        internal readonly List<AIChannel> channels = new List<AIChannel>();

        public AIChannel CreateVoltageChannel(string physicalChannelName, string nameToAssignChannel,
            AITerminalConfiguration terminalConfiguration, double minimumValue, double maximumValue, AIVoltageUnits units)
        {
            // Range, terminal configuration and units are ignored here. DAQmx applies them to the
            // new channel.
            return Add(physicalChannelName);
        }

        public AIChannel CreateForceBridgeTwoPointLinearChannel(string physicalChannelName, string nameToAssignChannel,
            double minimumValue, double maximumValue, AIForceUnits units, AIBridgeConfiguration bridgeConfiguration,
            AIExcitationSource excitationSource, double excitationValue, double nominalBridgeResistance,
            double firstElectricalValue, double secondElectricalValue, AIBridgeElectricalUnits electricalUnits,
            double firstPhysicalValue, double secondPhysicalValue, AIBridgePhysicalUnits physicalUnits)
        {
            // The bridge, excitation and two-point scaling arguments are ignored here, whereas
            // DAQmx scales readings with them.
            return Add(physicalChannelName);
        }

        private AIChannel Add(string physicalChannelName)
        {
            DaqSystem.Local.CheckAttached(physicalChannelName);
            AIChannel channel = new AIChannel(physicalChannelName);
            channels.Add(channel);
            return channel;
        }
    }

    public class DOChannelCollection
    {
        internal readonly List<DOChannel> channels = new List<DOChannel>();

        public DOChannel CreateChannel(string lines, string nameToAssignChannel, ChannelLineGrouping lineGrouping)
        {
            DaqSystem.Local.CheckAttached(lines);
            DOChannel channel = new DOChannel(lines);
            channels.Add(channel);
            return channel;
        }
    }

    public class Timing
    {
        internal double rate;

        public void ConfigureSampleClock(string signalSource, double rate, SampleClockActiveEdge activeEdge, SampleQuantityMode sampleMode)
        {
            // Only the rate is kept. The signal source, active edge and sample mode are ignored
            // here, though DAQmx configures the clock with them.
            this.rate = rate;
        }
    }

    public class DaqStream
    {
        internal DaqStream(Task task)
        {
            Task = task;
        }

        internal Task Task { get; private set; }
    }

    public class Task : IDisposable
    {
        // Callbacks are posted to the creating thread's context when SynchronizeCallbacks is set.
        internal readonly SynchronizationContext context = SynchronizationContext.Current;

        public Task()
        {
            AIChannels = new AIChannelCollection();
            DOChannels = new DOChannelCollection();
            Timing = new Timing();
            Stream = new DaqStream(this);
        }

        public AIChannelCollection AIChannels { get; private set; }
        public DOChannelCollection DOChannels { get; private set; }
        public Timing Timing { get; private set; }
        public DaqStream Stream { get; private set; }
        public bool SynchronizeCallbacks { get; set; }

        public void Control(TaskAction action)
        {
            foreach (AIChannel channel in AIChannels.channels)
            {
                DaqSystem.Local.CheckAttached(channel.PhysicalName);
            }
        }

        public void Start()
        {
            Control(TaskAction.Verify);
        }

        /// <summary>
        /// Stop does nothing here, unlike DAQmx, which stops the running task.
        /// </summary>
        public void Stop()
        {
        }

        /// <summary>
        /// Dispose releases nothing here, whereas DAQmx frees the task's resources.
        /// </summary>
        public void Dispose()
        {
        }
    }

    internal class WaveformReadResult : IAsyncResult
    {
        private readonly ManualResetEvent done = new ManualResetEvent(false);

        public object AsyncState { get; internal set; }
        public WaitHandle AsyncWaitHandle { get { return done; } }
        public bool CompletedSynchronously { get { return false; } }
        public bool IsCompleted { get; private set; }
        internal AnalogWaveform<double>[] Data { get; set; }

        internal void Complete()
        {
            IsCompleted = true;
            done.Set();
        }
    }

    public class AnalogMultiChannelReader
    {
        private readonly Task task;

        public AnalogMultiChannelReader(DaqStream stream)
        {
            task = stream.Task;
        }

        /// <summary>One value a channel, read now.</summary>
        public double[] ReadSingleSample()
        {
            return task.AIChannels.channels.Select(c => DaqSystem.Local.ReadInput(c.PhysicalName)).ToArray();
        }

        public IAsyncResult BeginReadWaveform(int samplesPerChannel, AsyncCallback callback, object state)
        {
            return BeginMemoryOptimizedReadWaveform(samplesPerChannel, callback, state, null);
        }

        public IAsyncResult BeginMemoryOptimizedReadWaveform(int samplesPerChannel, AsyncCallback callback, object state, AnalogWaveform<double>[] data)
        {
            WaveformReadResult result = new WaveformReadResult { AsyncState = state };
            double seconds = task.Timing.rate > 0 ? samplesPerChannel / task.Timing.rate / DaqSystem.Local.SampleClockSpeedUp : 0;
            ThreadPool.QueueUserWorkItem(_ =>
            {
                Thread.Sleep(TimeSpan.FromSeconds(seconds));
                double[] values = ReadSingleSample();
                AnalogWaveform<double>[] waveforms = (data != null && data.Length == values.Length) ? data : new AnalogWaveform<double>[values.Length];
                for (int i = 0; i < values.Length; i++)
                {
                    if (waveforms[i] == null || waveforms[i].SampleCount != samplesPerChannel)
                    {
                        waveforms[i] = new AnalogWaveform<double>(samplesPerChannel);
                    }
                    for (int s = 0; s < samplesPerChannel; s++)
                    {
                        // Every sample of a channel gets the one value read when the wait ends. In
                        // DAQmx, each sample is acquired at its own clock tick.
                        waveforms[i].Samples.values[s] = values[i];
                    }
                }
                result.Data = waveforms;
                result.Complete();
                if (callback == null)
                {
                    return;
                }
                if (task.SynchronizeCallbacks && task.context != null)
                {
                    task.context.Post(s => callback(result), null);
                }
                else
                {
                    callback(result);
                }
            });
            return result;
        }

        public AnalogWaveform<double>[] EndReadWaveform(IAsyncResult asyncResult)
        {
            WaveformReadResult result = (WaveformReadResult)asyncResult;
            result.AsyncWaitHandle.WaitOne();
            return result.Data;
        }
    }

    public class DigitalSingleChannelWriter
    {
        private readonly Task task;

        public DigitalSingleChannelWriter(DaqStream stream)
        {
            task = stream.Task;
        }

        /// <summary>
        /// The autoStart argument is ignored. The value is recorded for each digital channel
        /// whether or not the task was started.
        /// </summary>
        public void WriteSingleSamplePort(bool autoStart, uint data)
        {
            foreach (DOChannel channel in task.DOChannels.channels)
            {
                DaqSystem.Local.WriteOutput(channel.PhysicalName, data);
            }
        }
    }
}
