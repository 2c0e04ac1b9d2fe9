/*
 * Builds a simulated board on a HID device with vendor 0x04D8 and product 0x003F. Its
 * ReportWritten handler answers the handshake init with a handshake-complete reply and a
 * system-init packet, and answers a temperature request with a 64-byte reply. With the device
 * attached, FwInterfaceSync connects, requests the temperatures and prints the four values, and
 * then the device is detached.
 */
using System;
using HidLibrary;
using iTor11QALibrary;

namespace Example
{
    /// <summary>
    /// Connects to a stand-in board that answers the handshake and a temperature request, and
    /// prints the temperatures it reports.
    /// </summary>
    class Program
    {
        /// <summary>
        /// The reply puts the opcode at byte 0 and four 4-byte floats at offsets 9 apart. For
        /// example, the roast-top value 300f fills bytes 19 to 22.
        /// </summary>
        static byte[] TemperatureReply()
        {
            byte[] reply = new byte[64];
            reply[0] = (byte)TItorMessageOpCode.EGetTempInfo;
            float[] temperatures = { 180.5f, 150.25f, 300f, 310.75f };
            int[] offsets = { 1, 10, 19, 28 };   // press top, press bottom, roast top, roast bottom
            for (int i = 0; i < temperatures.Length; i++)
            {
                byte[] bytes = BitConverter.GetBytes(temperatures[i]);
                // The reversal gives the most significant byte first only on a little-endian host,
                // where BitConverter.IsLittleEndian is true.
                Array.Reverse(bytes);   // the board sends the most significant byte first
                bytes.CopyTo(reply, offsets[i]);
            }
            return reply;
        }

        static void Main()
        {
            HidDevice board = new HidDevice(0x04D8, 0x003F);
            board.ReportWritten += frame =>
            {
                // The opcode is read from byte 1 because byte 0 of a written frame holds the
                // report id.
                switch ((TItorMessageOpCode)frame[1])
                {
                    case TItorMessageOpCode.EConnectHandshakeInit:
                        // These two replies reach the reader in this order, because
                        // SendInputReport queues each one until a read is pending.
                        board.SendInputReport(new[] { (byte)TItorMessageOpCode.EConnectHandshakeComplete });
                        board.SendInputReport(new[] { (byte)TItorMessageOpCode.ESystemInitPacketWithVersionAndSerial, (byte)1 });
                        break;
                    case TItorMessageOpCode.EGetTempInfo:
                        board.SendInputReport(TemperatureReply());
                        break;
                }
            };
            // Attach adds the device to the list that HidDevices.Enumerate searches and marks it
            // connected. Until then, Write returns false.
            board.Attach();

            FwInterfaceSync fw = new FwInterfaceSync();
            if (fw.ConnectToRotimatic() == null)
            {
                Console.WriteLine("No reply to the handshake");
                return;
            }
            RotimaticResponse temperatures = fw.RequestTempInfo();
            Console.WriteLine("Press top:    " + temperatures.getFloatValue(NKey.ETempPressTop));
            Console.WriteLine("Press bottom: " + temperatures.getFloatValue(NKey.ETempPressBtm));
            Console.WriteLine("Roast top:    " + temperatures.getFloatValue(NKey.ETempRoastTop));
            Console.WriteLine("Roast bottom: " + temperatures.getFloatValue(NKey.ETempRoastBtm));
            // Detach waits up to 2 s for a report in hand to be handled, then drops any pending
            // read and queued reports.
            board.Detach();
        }
    }
}
