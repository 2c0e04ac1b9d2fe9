// Stand-in for the HidLibrary package (USB HID over Windows-only APIs), which no registry serves
// here. It holds only the members src/ calls, plus a device side for tests and the example: a
// device is made with its vendor and product id, attached and detached, sees each report as it is
// written and sends input reports back.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace HidLibrary
{
    public delegate void InsertedEventHandler();
    public delegate void RemovedEventHandler();
    public delegate void ReadReportCallback(HidReport report);

    public class HidReport
    {
        public HidReport(byte[] data)
        {
            Data = data;
        }

        public byte[] Data { get; private set; }
    }

    public static class HidDevices
    {
        internal static readonly List<HidDevice> Attached = new List<HidDevice>();

        /// <summary>
        /// The attached devices with this vendor id and one of the product ids (any, if none given).
        /// </summary>
        public static IEnumerable<HidDevice> Enumerate(int vendorId, params int[] productIds)
        {
            lock (Attached)
            {
                return Attached.Where(d => d.VendorId == vendorId
                    && (productIds.Length == 0 || productIds.Contains(d.ProductId))).ToList();
            }
        }
    }

    public class HidDevice
    {
        private readonly object sync = new object();
        private readonly Queue<byte[]> inputReports = new Queue<byte[]>();
        private ReadReportCallback pendingRead;
        private int reportsInHand;
        private bool isOpen;

        public event InsertedEventHandler Inserted;
        public event RemovedEventHandler Removed;

        /// <summary>
        /// Device side: called inside Write with each report written (report id at byte 0).
        /// </summary>
        public event Action<byte[]> ReportWritten;

        public HidDevice(int vendorId, int productId)
        {
            VendorId = vendorId;
            ProductId = productId;
        }

        public int VendorId { get; private set; }
        public int ProductId { get; private set; }
        public bool IsConnected { get; private set; }
        public bool IsOpen { get { return isOpen; } }
        public bool MonitorDeviceEvents { get; set; }

        public void OpenDevice()
        {
            isOpen = IsConnected;
        }

        public void CloseDevice()
        {
            lock (sync)
            {
                isOpen = false;
                pendingRead = null;
            }
        }

        /// <summary>
        /// One-shot: the callback gets the next input report on a background thread.
        /// </summary>
        public void ReadReport(ReadReportCallback callback)
        {
            lock (sync)
            {
                if (inputReports.Count > 0)
                {
                    Deliver(callback, inputReports.Dequeue());
                }
                else
                {
                    pendingRead = callback;
                }
            }
        }

        public bool Write(byte[] data)
        {
            if (!IsConnected || !isOpen)
            {
                return false;
            }
            var handler = ReportWritten;
            if (handler != null)
            {
                handler((byte[])data.Clone());
            }
            return true;
        }

        /// <summary>
        /// Device side: plugs the device in, so that HidDevices.Enumerate finds it.
        /// </summary>
        public void Attach()
        {
            lock (HidDevices.Attached)
            {
                if (!HidDevices.Attached.Contains(this))
                {
                    HidDevices.Attached.Add(this);
                }
            }
            IsConnected = true;
            if (MonitorDeviceEvents && Inserted != null)
            {
                Inserted();
            }
        }

        /// <summary>
        /// Device side: unplugs the device once the report in hand is handled; a pending read is
        /// dropped.
        /// </summary>
        public void Detach()
        {
            SpinWait.SpinUntil(() => reportsInHand == 0, 2000);
            lock (HidDevices.Attached)
            {
                HidDevices.Attached.Remove(this);
            }
            lock (sync)
            {
                IsConnected = false;
                isOpen = false;
                pendingRead = null;
                inputReports.Clear();
            }
            if (MonitorDeviceEvents && Removed != null)
            {
                Removed();
            }
        }

        /// <summary>
        /// Device side: sends a 64-byte input report (opcode at byte 0), held until a read is pending.
        /// </summary>
        public void SendInputReport(byte[] data)
        {
            byte[] report = new byte[64];
            Array.Copy(data, report, Math.Min(data.Length, report.Length));
            lock (sync)
            {
                if (pendingRead != null)
                {
                    ReadReportCallback callback = pendingRead;
                    pendingRead = null;
                    Deliver(callback, report);
                }
                else
                {
                    inputReports.Enqueue(report);
                }
            }
        }

        private void Deliver(ReadReportCallback callback, byte[] report)
        {
            Interlocked.Increment(ref reportsInHand);
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    callback(new HidReport(report));
                }
                finally
                {
                    Interlocked.Decrement(ref reportsInHand);
                }
            });
        }
    }
}
