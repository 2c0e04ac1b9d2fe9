/*
 * Drives FwInterfaceSync against a simulated Board whose Answer function maps each outgoing frame
 * to zero or more reply frames. Everything runs inside a WorkingDirectory that holds a
 * version.txt. The tests cover the connect handshake and matching replies to requests, including
 * running-then-finished motor replies. They also cover timeouts when no reply comes, log delivery
 * after reconnecting, motor-data files written once logging is on, and the permissions check
 * before a hardware ID is sent. Board and WorkingDirectory are disposed after every test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace iTor11QALibrary.Tests
{
    public class FwInterfaceSyncTests : IDisposable
    {
        readonly WorkingDirectory directory = new WorkingDirectory();
        readonly Board board = new Board();
        readonly FwInterfaceSync sync = new FwInterfaceSync();

        public FwInterfaceSyncTests()
        {
            // The connect test expects the handshake frame to carry 17, the last part of this
            // version, as a 32-bit value sent low byte first.
            File.WriteAllText("version.txt", "2.3.17");
            // In the frames Board passes to Answer, index 1 holds the opcode and index 2 the first
            // argument. Each returned array is one reply frame.
            board.Answer = frame =>
            {
                switch ((TItorMessageOpCode)frame[1])
                {
                    // Connecting gets two replies: the handshake completion, then an init packet
                    // whose first data byte 1 is read as a true validation status.
                    case TItorMessageOpCode.EConnectHandshakeInit:
                        return new[] { Board.Reply(TItorMessageOpCode.EConnectHandshakeComplete),
                            Board.Reply(TItorMessageOpCode.ESystemInitPacketWithVersionAndSerial, 1) };
                    case TItorMessageOpCode.EmotorMove:
                        // The roller motor finishes with 0x01, the others run (0x02) then finish with 0x05.
                        return frame[2] == (byte)ItorMotor.EKickerMotor ? new byte[0][]
                            : frame[2] == (byte)ItorMotor.ERollerMotor ? new[] { Board.Reply(TItorMessageOpCode.EmotorMove, frame[2], 0x01) }
                            : new[] { Board.Reply(TItorMessageOpCode.EmotorMove, frame[2], 0x02), Board.Reply(TItorMessageOpCode.EmotorMove, frame[2], 0x05) };
                    // The logging reply echoes the requested value from frame[2] as its third data
                    // byte.
                    case TItorMessageOpCode.ELoggingEnDisCom:
                        return new[] { Board.Reply(TItorMessageOpCode.ELoggingEnDisCom, 0, frame[2]) };
                    case TItorMessageOpCode.EGetTempInfo:
                        return new[] { Board.Reply(TItorMessageOpCode.EGetTempInfo) };
                    case TItorMessageOpCode.EGlobalSettingRead:
                        // Only the VT count limit is answered.
                        return frame[2] == (byte)TGlobalSettingKey.EGSK_VTUppercountLimit
                            ? new[] { Board.Reply(TItorMessageOpCode.EGlobalSettingRead, frame[2]) } : new byte[0][];
                }
                // Any other opcode gets no reply, so a request that waits for one times out.
                return new byte[0][];
            };
        }

        public void Dispose()
        {
            board.Dispose();
            directory.Dispose();
        }

        [Fact]
        public void ConnectHandshakesWithTheConsoleVersionAndReturnsTheInitReply()
        {
            RotimaticResponse init = sync.ConnectToRotimatic();

            Assert.Equal(TItorMessageOpCode.ESystemInitPacketWithVersionAndSerial, init.Command);
            Assert.True(init.getBoolValue(NKey.EValidationStatus));
            // Skip(1) drops the leading byte, leaving the opcode, 17 low byte first, and a final
            // 1.
            Assert.Equal(new byte[] { (byte)TItorMessageOpCode.EConnectHandshakeInit, 17, 0, 0, 0, 1 },
                board.LastFrame(TItorMessageOpCode.EConnectHandshakeInit).Skip(1).Take(6).ToArray());
        }

        [Fact]
        public void MoveMotorWaitsForItsMotorToFinish()
        {
            sync.ConnectToRotimatic();

            // The VT motor replies 0x02 and then 0x05. The response holds 0x05, so MoveMotor waits
            // past the running reply for the finishing one, while the roller finishes with 0x01 at
            // once.
            RotimaticResponse vt = sync.MoveMotor(ItorMotor.EVTMotor, TMotorDirection.ETowardsEnd);
            RotimaticResponse roller = sync.MoveMotor(ItorMotor.ERollerMotor, TMotorDirection.ETowardsEnd);

            Assert.Equal(new byte[] { (byte)ItorMotor.EVTMotor, 0x05 }, new[] { vt.getRawDataByte(1), vt.getRawDataByte(2) });
            Assert.Equal(new byte[] { (byte)ItorMotor.ERollerMotor, 0x01 }, new[] { roller.getRawDataByte(1), roller.getRawDataByte(2) });
        }

        [Fact]
        public void RequestWithNoReplyReturnsNullAfterItsTimeout()
        {
            sync.ConnectToRotimatic();
            DateTime start = DateTime.Now;

            // The kicker gets no reply, so MoveMotor returns null only after its 300 ms timeout
            // argument, which the elapsed-time check confirms.
            Assert.Null(sync.MoveMotor(ItorMotor.EKickerMotor, TMotorDirection.ETowardsHome, 300));
            Assert.True((DateTime.Now - start).TotalMilliseconds >= 300);
            // The calibration flag read times out; the count limit is still read.
            Assert.Equal((byte)TGlobalSettingKey.EGSK_VTUppercountLimit, sync.GetCalVal(ItorMotor.EVTMotor).getRawDataByte(1));
            // A repeated request waits for a reply of its own.
            Assert.NotNull(sync.RequestMotorLogs(1));
            // With all replies turned off, the request that just succeeded returns null, so an
            // earlier reply is not handed to a later request.
            board.Answer = frame => new byte[0][];
            Assert.Null(sync.RequestMotorLogs(1));
        }

        [Fact]
        public void AfterReconnectingEachLogMessageIsHandedOnOnce()
        {
            List<string> logs = new List<string>();
            // The handler locks the list so that adding from whatever thread raises LogReceived
            // cannot race the assertion.
            sync.LogReceived += (level, text) => { lock (logs) logs.Add(text); };
            sync.ConnectToRotimatic();
            // Connecting, disconnecting and connecting again must leave a single delivery path:
            // the one log frame below has to arrive exactly once.
            sync.DisconnectFromRotimatic();
            sync.ConnectToRotimatic();

            // A string-type log frame holding 'h', 'i' and a terminating zero, expected to arrive
            // as the text "hi".
            board.Device.SendInputReport(Board.Reply(TItorMessageOpCode.ELogCommand, 0, (byte)TLogDataType.ELogDataTypeStr, (byte)'h', (byte)'i', 0));
            sync.RequestTempInfo();   // replies come in order: the log is handled

            Assert.Equal(new[] { "hi" }, logs);
        }

        /// <summary>
        /// Builds a 64-byte packet whose bytes count up from marker, wrapping at 256. For marker
        /// 100, byte 10 holds 110. It then sets the opcode at index 0 and motor ids at 1 and 24, so
        /// bytes found in a file can be traced to their packet and offset.
        /// </summary>
        static byte[] MotorDataPacket(TItorMessageOpCode opCode, byte marker)
        {
            byte[] packet = new byte[64];
            for (int i = 0; i < packet.Length; i++)
            {
                packet[i] = (byte)(i + marker);
            }
            packet[0] = (byte)opCode;
            packet[1] = 2;   // motor id of a control packet
            packet[24] = 3;  // motor id of a rate-control packet
            return packet;
        }

        static byte[] ReadShared(string path)
        {
            // FileShare.ReadWrite lets the file be read even while another handle has it open for
            // writing.
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (MemoryStream copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return copy.ToArray();
            }
        }

        [Fact]
        public void MotorDataIsAppendedOnceLoggingIsOn()
        {
            sync.ConnectToRotimatic();
            sync.setDataOnRecev("ZM21234US00X1");
            // The packet built from marker 100 is sent before logging is enabled. MotorData.bin is
            // expected to begin with the later rate packet's bytes, so this one must not be
            // written.
            byte[] before = MotorDataPacket(TItorMessageOpCode.ERateControlData, 100);
            byte[] rate = MotorDataPacket(TItorMessageOpCode.ERateControlData, 0);
            byte[] control = MotorDataPacket(TItorMessageOpCode.EMotorCtrlData, 0);

            board.Device.SendInputReport(before);
            // RequestMotorLogs(1) enables logging, and the board answers it through the
            // ELoggingEnDisCom case.
            Assert.NotNull(sync.RequestMotorLogs(1));
            board.Device.SendInputReport(rate);
            board.Device.SendInputReport(control);
            // Switching back to rate-control data closes, and so flushes, the control file.
            board.Device.SendInputReport(rate);
            sync.RequestTempInfo();   // replies come in order: the packets above are handled

            string motorData = sync.GetMotorDataFileName();
            Assert.EndsWith("MotorData.bin", motorData);
            // MotorData.bin begins with the rate packet from byte 4 on. MotorControl.bin holds
            // exactly bytes 1 to 60 of the control packet.
            Assert.Equal(rate.Skip(4).Take(32), ReadShared(motorData).Take(32));
            Assert.Equal(control.Skip(1).Take(60), ReadShared(Path.Combine(Path.GetDirectoryName(motorData), "MotorControl.bin")));
        }

        [Fact]
        public void HardwareIdNeedsAPermissionsFileWithAValidHash()
        {
            // The permissions file goes next to the executable and is deleted in finally, so it
            // does not remain for other tests.
            string permissions = Path.GetDirectoryName(Application.ExecutablePath) + "\\permissions.json";
            string configuration = "{\"objects\":[{\"name\":\"PCBA\",\"id\":\"0\",\"min\":\"0\",\"max\":\"5\"}],\"countryCodes\":[{\"name\":\"US\",\"value\":\"2\"}],"
                + "\"hardwareConfigurations\":[{\"value\":\"2\",\"defaults\":[{\"name\":\"PCBA\",\"value\":\"3\"}]}]}";
            string content = "{\"configuration\":" + configuration + "}";
            // The hash is a SaltedHash of the exact content text. That content defines a PCBA
            // range of 0 to 5, country code US as 2, and hardware configuration 2 whose PCBA
            // default is 3.
            SaltedHash hash = new SaltedHash(content);
            File.WriteAllText(permissions, "{\"content\":" + content + ",\"hash\":\"" + hash.Hash + "\"}");
            try
            {
                FwInterfaceAsync fw = board.Connect(new FwInterfaceAsync());

                // assignMachineHwID returns ESetRevInfo, yet LastFrame shows no ESetRevInfo frame
                // reached the board.
                Assert.Equal(TItorMessageOpCode.ESetRevInfo, fw.assignMachineHwID("ZM21234US00X1"));
                Assert.Null(board.LastFrame(TItorMessageOpCode.ESetRevInfo));
            }
            finally
            {
                File.Delete(permissions);
            }
        }
    }
}
