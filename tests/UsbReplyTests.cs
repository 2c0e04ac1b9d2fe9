/*
 * Feeds input reports from a Board into FwInterfaceAsync and FwInterface and checks where they
 * come out. Parsed responses arrive on DataReceived, log text on LogReceived, raw bytes on
 * DataReceivedRaw, and a DataTable from an expected-dataset request. Handlers append to lists, and
 * each test waits with Board.WaitForCount for the expected number of entries before asserting. The
 * handshake done during Connect yields a null first entry in responses, so counts include it.
 */
using System.Collections.Generic;
using System.Data;
using Xunit;

namespace iTor11QALibrary.Tests
{
    public class UsbReplyTests
    {
        readonly List<RotimaticResponse> responses = new List<RotimaticResponse>();
        readonly List<string> logs = new List<string>();

        FwInterfaceAsync Connect(Board board)
        {
            FwInterfaceAsync fw = new FwInterfaceAsync();
            // Subscribed before connecting, so the handshake reply is captured too.
            fw.DataReceived += r => { lock (responses) responses.Add(r); };
            fw.LogReceived += (level, text) => { lock (logs) logs.Add(level + ": " + text); };
            return board.Connect(fw);
        }

        [Fact]
        public void RepliesAreParsedWithTheirMaps()
        {
            using (Board board = new Board())
            {
                Connect(board);
                byte[] temperatures = Board.Reply(TItorMessageOpCode.EGetTempInfo, new byte[40]);
                Bytes.PutFloat(temperatures, 1, 181.5f);
                // Offset 1 maps to the press-top key and offset 28 to the roast-bottom key.
                Bytes.PutFloat(temperatures, 28, 301f);

                board.Device.SendInputReport(temperatures);
                board.Device.SendInputReport(Board.Reply(TItorMessageOpCode.EmotorMove, 4, 5, 2));
                // Three responses: the handshake reply plus the two reports sent above.
                Board.WaitForCount(responses, 3);

                Assert.Null(responses[0]);  // the handshake reply
                Assert.Equal(181.5f, responses[1].getFloatValue(NKey.ETempPressTop));
                Assert.Equal(301f, responses[1].getFloatValue(NKey.ETempRoastBtm));
                Assert.Equal(TItorMessageOpCode.EmotorMove, responses[2].Command);
                // The motor reply's bytes 4, 5, 2 map in order to motor id, motion state and stop
                // reason.
                Assert.Equal(4, responses[2].getByteValue(NKey.MotorID));
                Assert.Equal(5, responses[2].getByteValue(NKey.MotorMotionState));
                Assert.Equal(2, responses[2].getByteValue(NKey.StopReason));
            }
        }

        [Fact]
        public void LogPacketsReachLogReceivedAsText()
        {
            using (Board board = new Board())
            {
                Connect(board);
                byte[] floatLog = Board.Reply(TItorMessageOpCode.ELogCommand, 1, (byte)TLogDataType.ELogDataTypeFloat, 0, 0, 0, 0);
                Bytes.PutFloat(floatLog, 3, 2.5f);

                // Level 2 with an int whose bytes 0, 0, 0, 15 read most-significant first as 15.
                board.Device.SendInputReport(Board.Reply(TItorMessageOpCode.ELogCommand, 2, (byte)TLogDataType.ELogDataTypeInt, 0, 0, 0, 15));
                board.Device.SendInputReport(floatLog);
                // String data ends at the first zero byte, so the trailing x is not part of the
                // text.
                board.Device.SendInputReport(Board.Reply(TItorMessageOpCode.ELogCommand, 0, (byte)TLogDataType.ELogDataTypeStr, (byte)'h', (byte)'i', 0, (byte)'x'));
                Board.WaitForCount(logs, 3);

                // Each text is the level number, a comma and the value; levels 0, 1 and 2 come out
                // as Info, Debug and Warning.
                Assert.Equal(new[] { "ELogLevelWarning: 2, 15", "ELogLevelDebug: 1, 2.5", "ELogLevelInfo: hi" }, logs);
                Assert.Single(responses);  // only the handshake reply
            }
        }

        [Fact]
        public void WithoutALogSubscriberLogPacketsAreDropped()
        {
            using (Board board = new Board())
            {
                FwInterfaceAsync fw = new FwInterfaceAsync();
                fw.DataReceived += r => { lock (responses) responses.Add(r); };
                board.Connect(fw);

                // With no LogReceived handler the log packet produces nothing, so the motor reply
                // is the second response, right after the handshake.
                board.Device.SendInputReport(Board.Reply(TItorMessageOpCode.ELogCommand, 0, (byte)TLogDataType.ELogDataTypeStr, (byte)'h', 0));
                board.Device.SendInputReport(Board.Reply(TItorMessageOpCode.EmotorMove, 4, 5, 2));
                Board.WaitForCount(responses, 2);

                Assert.Equal(TItorMessageOpCode.EmotorMove, responses[1].Command);
            }
        }

        [Fact]
        public void RawSubscriberTakesTheReportsInstead()
        {
            using (Board board = new Board())
            {
                FwInterfaceAsync fw = Connect(board);
                List<byte[]> raw = new List<byte[]>();
                // Subscribed after connecting, so the handshake reply already sits in responses.
                fw.DataReceivedRaw += d => { lock (raw) raw.Add(d); };

                board.Device.SendInputReport(Board.Reply(TItorMessageOpCode.EmotorMove, 4, 5, 2));
                Board.WaitForCount(raw, 1);

                Assert.Equal(new byte[] { (byte)TItorMessageOpCode.EmotorMove, 4, 5, 2 }, new[] { raw[0][0], raw[0][1], raw[0][2], raw[0][3] });
                Assert.Single(responses);
            }
        }

        static byte[] DatasetPacket(byte index, byte count, byte type, short firstValue)
        {
            // firstValue goes high byte first: -5 becomes 0xFF, 0xFB and 300 becomes 0x01, 0x2C.
            byte[] packet = Board.Reply(TItorMessageOpCode.EReadExpectedMeasurementDataset, 0, index, count, type, (byte)(firstValue >> 8), (byte)firstValue);
            return packet;
        }

        static void AssertDataset(DataTable table)
        {
            Assert.Equal(2, table.Rows.Count);
            // Values are stored as text, and a field the packet did not fill reads 0.
            Assert.Equal("1", table.Rows[0]["Measurement Type"]);
            Assert.Equal("-5", table.Rows[0]["subAssemblyTime(min)"]);
            Assert.Equal("0", table.Rows[0]["data2(max)"]);
            Assert.Equal("9", table.Rows[1]["Measurement Type"]);
            Assert.Equal("300", table.Rows[1][1]);
        }

        System.Func<byte[], IEnumerable<byte[]>> AnswerDataset(System.Func<byte[], IEnumerable<byte[]>> handshake)
        {
            // Answers a dataset request with an empty report and two packets, indices 0 and 1 of a
            // count of 2, and passes every other frame to the previous handler so the handshake
            // still works.
            return frame => frame[1] == (byte)TItorMessageOpCode.EReadExpectedMeasurementDataset
                ? new[] { new byte[1], DatasetPacket(0, 2, 1, -5), DatasetPacket(1, 2, 9, 300) }   // an empty report first
                : handshake(frame);
        }

        [Fact]
        public void ExpectedDatasetIsHandedOverAfterItsLastPacket()
        {
            using (Board board = new Board())
            {
                board.Answer = AnswerDataset(board.Answer);
                FwInterfaceAsync fw = Connect(board);
                List<DataTable> tables = new List<DataTable>();

                // The callback fires once, after the packet whose index completes the count.
                fw.RequestExpectedMeasurementDataset(TTestCase.EVTMotorReliTest, (testCase, table) => { lock (tables) tables.Add(table); });
                Board.WaitForCount(tables, 1);

                AssertDataset(tables[0]);
                // Dataset packets do not reach DataReceived; only the handshake reply does.
                Assert.Single(responses);
            }
        }

        [Fact]
        public void FwInterfaceHandsOverTheExpectedDatasetToo()
        {
            using (Board board = new Board())
            {
                board.Answer = AnswerDataset(board.Answer);
                FwInterface fw = board.Connect(new FwInterface());
                List<DataTable> tables = new List<DataTable>();

                fw.RequestExpectedMeasurementDataset(TTestCase.EVTMotorReliTest, (testCase, table) => { lock (tables) tables.Add(table); });
                Board.WaitForCount(tables, 1);

                AssertDataset(tables[0]);
            }
        }
    }
}
