using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using HidLibrary;

namespace iTor11QALibrary.Tests
{
    /// <summary>
    /// The board's side of a stand-in HID device: records each frame written and answers it.
    /// </summary>
    class Board : IDisposable
    {
        public readonly HidDevice Device = new HidDevice(0x04D8, 0x003F);
        readonly List<byte[]> written = new List<byte[]>();

        /// <summary>The replies to a written frame (report id at byte 0, opcode at byte 1).</summary>
        public Func<byte[], IEnumerable<byte[]>> Answer = frame =>
            frame[1] == (byte)TItorMessageOpCode.EConnectHandshakeInit
                ? new[] { Reply(TItorMessageOpCode.EConnectHandshakeComplete) }
                : new byte[0][];

        public Board()
        {
            Device.ReportWritten += frame =>
            {
                lock (written)
                {
                    written.Add(frame);
                }
                foreach (byte[] reply in Answer(frame))
                {
                    Device.SendInputReport(reply);
                }
            };
            Device.Attach();
        }

        public static byte[] Reply(TItorMessageOpCode opCode, params byte[] rest)
        {
            return new[] { (byte)opCode }.Concat(rest).ToArray();
        }

        public byte[][] Written
        {
            get { lock (written) { return written.ToArray(); } }
        }

        public byte[] LastFrame(TItorMessageOpCode opCode)
        {
            return Written.LastOrDefault(f => f[1] == (byte)opCode);
        }

        public static void WaitFor(Func<bool> condition)
        {
            if (!SpinWait.SpinUntil(condition, 5000))
            {
                throw new TimeoutException();
            }
        }

        /// <summary>Connects the interface to this board and waits for the handshake.</summary>
        public FwInterfaceAsync Connect(FwInterfaceAsync fw)
        {
            fw.ConnectToRotimatic(Device);
            fw.InitiateHandshake(7);
            WaitFor(fw.IsHandshakeDone);
            return fw;
        }

        public FwInterface Connect(FwInterface fw)
        {
            fw.ConnectToRotimatic(Device);
            fw.InitiateHandshake(7);
            WaitFor(fw.IsHandshakeDone);
            return fw;
        }

        /// <summary>Waits until a list that other threads add to under its lock holds count items.</summary>
        public static void WaitForCount(ICollection list, int count)
        {
            WaitFor(() => { lock (list) return list.Count == count; });
        }

        public void Dispose()
        {
            if (Device.IsConnected)
            {
                Device.Detach();
            }
        }
    }
}
