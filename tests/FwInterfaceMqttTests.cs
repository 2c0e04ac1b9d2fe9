/*
 * Exercises FwInterface over its RMSMQTT transport. Outgoing commands reach the MqttSendData event
 * as framed byte arrays. Frames queued through a form keep their call order and their own bytes.
 * Before the handshake completes, only the handshake frame is sent. Incoming MQTT payloads are
 * handed on either as 64-byte data packets or as a whole JSON message. xUnit builds a fresh
 * instance for each test, so every test starts with a new FwInterface and an empty sent list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace iTor11QALibrary.Tests
{
    public class FwInterfaceMqttTests
    {
        readonly FwInterface fw = new FwInterface();
        readonly List<byte[]> sent = new List<byte[]>();

        public FwInterfaceMqttTests()
        {
            fw.SetCommInterface(FwInterface.CommInterfaceFamily.RMSMQTT);
            // The handler keeps only the first length bytes, so each entry in sent is exactly the
            // frame that was passed on.
            fw.MqttSendData += (data, length) => sent.Add(data.Take(length).ToArray());
        }

        [Fact]
        public void OutgoingFrameIsPackedForMqttSendData()
        {
            // Commands other than the handshake go out only after this flag is set, as
            // BeforeHandshakeOnlyTheHandshakeGoesOut shows.
            fw.SetHandShakeDone(true);

            fw.ApplyGlobalSetting(TGlobalSettingKey.EGSK_KneaderRate, 300, true);

            byte[] frame = Assert.Single(sent);
            // The frame is a 4-byte header (0x02, 0x01, 64, 0x00) followed by a 64-byte payload.
            // The payload starts with the opcode, the setting key and a 1. Then comes 300 low byte
            // first as 0x2C, 0x01, since 300 = 0x012C.
            Assert.Equal(68, frame.Length);
            Assert.Equal(new byte[] { 0x02, 0x01, 64, 0x00, (byte)TItorMessageOpCode.EGlobalSettingUpdate,
                (byte)TGlobalSettingKey.EGSK_KneaderRate, 1, 0x2C, 0x01, 0, 0 }, frame.Take(11).ToArray());
        }

        [Fact]
        public void FramesQueuedToTheFormKeepTheirOwnContent()
        {
            using (Form form = new Form())
            {
                IntPtr handle = form.Handle;   // creates the window that BeginInvoke posts to
                FwInterface formFw = new FwInterface(form);
                formFw.SetCommInterface(FwInterface.CommInterfaceFamily.RMSMQTT);
                formFw.SetHandShakeDone(true);
                formFw.MqttSendData += (data, length) => sent.Add(data.Take(length).ToArray());

                // Each command is posted to the form and runs only when Application.DoEvents pumps
                // messages. Reading the opcode at offset 4 of each frame shows two distinct
                // frames, in call order.
                formFw.StopKneader();
                formFw.MoveMotor(ItorMotor.EVTMotor, TMotorDirection.ETowardsEnd);
                Application.DoEvents();

                Assert.Equal(new[] { (byte)TItorMessageOpCode.EKneaderStop, (byte)TItorMessageOpCode.EmotorMove }, sent.Select(f => f[4]));
            }
        }

        [Fact]
        public void BeforeHandshakeOnlyTheHandshakeGoesOut()
        {
            // This MoveMotor comes before any handshake and must send nothing. The handshake frame
            // then carries its opcode, 0x01020304 low byte first as 4, 3, 2, 1, and a trailing 2.
            fw.MoveMotor(ItorMotor.EVTMotor, TMotorDirection.ETowardsEnd);
            fw.InitiateHandshake(0x01020304);

            byte[] frame = Assert.Single(sent);
            Assert.Equal(new byte[] { (byte)TItorMessageOpCode.EConnectHandshakeInit, 4, 3, 2, 1, 2 }, frame.Skip(4).Take(6).ToArray());
        }

        [Fact]
        public void IncomingDataMessageIsSplitInto64BytePackets()
        {
            List<byte[]> packets = new List<byte[]>();
            // The message is four header bytes followed by 128 payload bytes. Byte 0 is the DATA
            // type, and bytes 1 and 2 hold 2 and 128. The markers at payload offsets 0, 63 and 64
            // show where the split into packets falls.
            byte[] message = new byte[4 + 128];
            message[0] = (byte)FwInterface.ProtocalDataType.DATA;
            message[1] = 2;
            message[2] = 128;
            message[4] = 0xAA;
            message[4 + 63] = 0xAB;
            message[4 + 64] = 0xBB;

            fw.OnMqttDataReceived(message, message.Length);   // no handler yet: dropped
            fw.PacketDataRecieved = p => packets.Add(p);
            fw.OnMqttDataReceived(message, message.Length);

            Assert.Equal(2, packets.Count);
            Assert.Equal(64, packets[0].Length);
            Assert.Equal(0xAA, packets[0][0]);
            Assert.Equal(0xAB, packets[0][63]);
            Assert.Equal(0xBB, packets[1][0]);
            // Receiving a DATA message also marks the handshake done. The JSON message in the next
            // test leaves it unset.
            Assert.True(fw.IsHandshakeDone());
        }

        [Fact]
        public void IncomingJsonMessageIsHandedOnWhole()
        {
            byte[] received = null;
            fw.PacketJsonReceived = p => received = p;
            // This JSON payload must reach PacketJsonReceived unchanged and must not mark the
            // handshake done.
            byte[] message = System.Text.Encoding.ASCII.GetBytes("{\"a\":1}");

            fw.OnMqttDataReceived(message, message.Length);

            Assert.Equal(message, received);
            Assert.False(fw.IsHandshakeDone());
        }
    }
}
