/*
 * Drives TestManager through an FwInterface connected to a Board and checks four things: the
 * command frames it writes, its name lists, the XML cycle log it builds and the SMS alerts it
 * sends when a run aborts. The constructor gives each test a fresh Board, interface and manager,
 * with the working directory set to the library's folder. Dispose undoes this and deletes the log
 * file. Outgoing SMS requests are caught by one static SmsService, whose message list every test
 * shares and the constructor clears.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using StandIns;
using Xunit;

namespace iTor11QALibrary.Tests
{
    public class TestManagerTests : IDisposable
    {
        /// <summary>
        /// Static, so the prefix is registered once per process and the same service and message
        /// list serve every test instance.
        /// </summary>
        static readonly SmsService sms = RegisterSmsService();

        static SmsService RegisterSmsService()
        {
            SmsService service = new SmsService();
            // From here on, WebRequest.Create for addresses under this prefix hands the request to
            // the service, so sent messages can be read from Messages.
            WebRequest.RegisterPrefix("https://api.twilio.com/", service);
            return service;
        }

        // The log starts from the style sheet shipped beside the library.
        readonly WorkingDirectory directory = new WorkingDirectory(Path.GetDirectoryName(new Uri(typeof(TestManager).Assembly.CodeBase).LocalPath));
        readonly Board board = new Board();
        readonly FwInterface fw = new FwInterface();
        readonly TestManager manager;

        public TestManagerTests()
        {
            board.Connect(fw);
            manager = new TestManager(fw);
            // Cleared under the list's lock so each test counts its messages from zero.
            lock (sms.Messages) sms.Messages.Clear();
        }

        public void Dispose()
        {
            board.Dispose();
            // The log is deleted while the working directory is still the test's own;
            // directory.Dispose runs last and switches it back.
            string log = manager.GetLogfileName("ZM21234US00X1");
            if (File.Exists(log))
            {
                File.Delete(log);
            }
            directory.Dispose();
        }

        byte[] LastTestFrame()
        {
            // Skips the report id at index 0 and keeps the opcode plus the next three bytes of the
            // latest frame.
            return board.Written.Last().Skip(1).Take(4).ToArray();
        }

        void Run(TTestCase testCase, int cycles)
        {
            manager.RunReliabilityTest(true, testCase, "9.1", "1.0.2", "ZM21234US00X1", cycles, "nightly", TTemperatureSensor.ERoastTop, false);
        }

        [Fact]
        public void SelectedTestIsSentThroughFwInterface()
        {
            byte start = (byte)TItorMessageOpCode.EExecuteSelfTest;

            // Here the frame carries the test case byte and the cycle count, so five cycles give a
            // third byte of 5.
            Run(TTestCase.EFlourMotorReliTest, 5);
            Assert.Equal(new byte[] { start, 8, 5, 0 }, LastTestFrame());
            Assert.True(manager.IsTestRunning() && manager.IsReliabilityTest());
            manager.RunSelfTest(TTestCase.EHeatersSelfTest, "9.1", "1.0.2", "ZM21234US00X1", TTemperatureSensor.ERoastTop);
            Assert.Equal(new byte[] { start, 4, 2, 0 }, LastTestFrame());
            Assert.True(manager.IsSelfTest());
            Run(TTestCase.EDoughTranferReli, 3);
            // For this test case the cycle count is not carried, so the last two bytes stay 0 even
            // with three cycles.
            Assert.Equal(new byte[] { start, (byte)TTestCase.EDoughTranferReli, 0, 0 }, LastTestFrame());
            int written = board.Written.Length;
            // With false as the first argument no frame reaches the board, so the written count
            // must not change.
            manager.RunReliabilityTest(false, TTestCase.EPressReliTest, "9.1", "1.0.2", "ZM21234US00X1", 3, "", TTemperatureSensor.EPressTop, false);
            Assert.Equal(written, board.Written.Length);
        }

        [Fact]
        public void StopStopsTheSelectedTestAndEndsTheRun()
        {
            Run(TTestCase.EKneaderReliTest, 4);

            manager.StopReliabilityTest();

            // The stop frame names the test case started by the earlier Run, and the running flag
            // is cleared.
            Assert.Equal(new byte[] { (byte)TItorMessageOpCode.EStopSelfTest, (byte)TTestCase.EKneaderReliTest }, LastTestFrame().Take(2));
            Assert.False(manager.IsTestRunning());
        }

        [Fact]
        public void NameListsSplitTheTestCasesAndSensors()
        {
            Assert.Equal(new[] { "EVTSelfTest", "ESweeperSelfTest", "EKickerSelfTest", "EPressSelfTest", "EHeatersSelfTest", "EFlourMotorSelfTest", "EKneaderSelfTest" },
                TestManager.GetAvailableSelfTestNames());
            Assert.Equal(12, TestManager.GetAvailableReliabilityTestNames().Count);
            Assert.Equal("EFlourMotorReliTest", TestManager.GetAvailableReliabilityTestNames().First());
            Assert.DoesNotContain("ETotalNumOfSelfTests", TestManager.GetAvailableReliabilityTestNames());
            Assert.Equal(new[] { "EPressTop", "EPressBottom", "ERoastTop", "ERoastBottom" }, TestManager.GetAvailableHeatersNames());
            Assert.Equal(TTestCase.EPOST, manager.GetTestCaseFromTestCaseName("EPOST"));
        }

        /// <summary>
        /// Columns are added untyped and rows by position, so a row must not hold more values than
        /// there are columns.
        /// </summary>
        static DataTable Table(string[] columns, params object[][] rows)
        {
            DataTable table = new DataTable();
            foreach (string column in columns)
            {
                table.Columns.Add(column);
            }
            foreach (object[] row in rows)
            {
                table.Rows.Add(row);
            }
            return table;
        }

        static DataTable Expected(int min, int max)
        {
            object[] row = new object[21];
            row[0] = (int)ItorMesurementType.ItorVTrayHome;
            // Index 0 is the measurement type; the ten min/max pairs after it start at -1, and
            // only the pair at 3 and 4 gets real bounds.
            for (int i = 1; i < 21; i += 2)
            {
                row[i] = -1;
                row[i + 1] = -1;
            }
            row[3] = min;   // peakCurr
            row[4] = max;
            return Table(FwInterface.ExpectedValuesColNames, row);
        }

        static DataTable Actual(int peakCurrent)
        {
            return Table(FwInterface.ActualValuesColNames,
                new object[] { (int)ItorMesurementType.ItorVTrayHome, 5000, peakCurrent, 1, 2, 3, 4, 5, 6, 7, 8 });
        }

        static DataTable Temperatures(params object[][] rows)
        {
            return Table(new[] { "Name", "Channel", "Min", "Max", "Notify", "Abort" }, rows);
        }

        [Fact]
        public void EachCycleIsAppendedWithItsResult()
        {
            Run(TTestCase.EVTMotorReliTest, 10);

            manager.LogCycleTestData("ZM21234US00X1", Expected(100, 200), Actual(150), null, null);
            // Cycle 2: 201 exceeds the maximum of 200, and the press-top row is marked fail too;
            // its Max of 160 stays under the Abort of 200, so the run goes on and no SMS is sent.
            manager.LogCycleTestData("ZM21234US00X1", Expected(100, 200), Actual(201),
                Temperatures(new object[] { "Press_Top", 13, "120 'C", "160 'C", "150", "200" }), null);
            DataTable unread = Actual(150);
            // Cycle 3 keeps peak current in range but blanks the value at index 3, and it is still
            // counted as failed.
            unread.Rows[0][3] = "";
            manager.LogCycleTestData("ZM21234US00X1", Expected(100, 200), unread, null, null);

            XmlDocument log = new XmlDocument();
            log.Load(manager.GetLogfileName("ZM21234US00X1"));
            Assert.Equal("RATSReport", log.DocumentElement.Name);
            Assert.Equal("EVTMotorReliTest", log.SelectSingleNode("/RATSReport/RATSTestRun/TestCase").InnerText);
            XmlNodeList cycles = log.SelectNodes("/RATSReport/CycleData");
            Assert.Equal(new[] { "pass", "fail", "fail" }, cycles.Cast<XmlNode>().Select(c => c.Attributes["result"].Value));
            Assert.Equal("2", cycles[1].Attributes["completed"].Value);
            Assert.Equal("fail", cycles[1].SelectSingleNode("iTorMeasurements/Measurement/peakCurr").Attributes["result"].Value);
            // A measurement whose bounds stay -1 gets no result attribute at all.
            Assert.Null(cycles[1].SelectSingleNode("iTorMeasurements/Measurement/avgCurr").Attributes["result"]);
            Assert.Equal("fail", cycles[1].SelectSingleNode("TemperatureMeasurements/Press_Top").Attributes["result"].Value);
            Assert.Equal(1, manager.PassCount);
            Assert.Equal(2, manager.FailCount);
            Assert.True(manager.IsTestRunning());
            Assert.Empty(sms.Messages);
        }

        [Fact]
        public void AbortLimitEndsTheRunWithAnSmsAndAnImmediateStop()
        {
            Run(TTestCase.EVTMotorReliTest, 10);

            // No expected table is given; in the second temperature table the press top's Max of
            // 250 passes its Abort of 200, while the roast top's 320 stays below 350.
            manager.LogCycleTestData("ZM21234US00X1", null, Actual(150),
                Temperatures(new object[] { "Base_Plate", 2, "50", "60", "100", "200" }),
                Temperatures(new object[] { "Press_Top", 13, "120 'C", "250 'C", "150", "200" },
                             new object[] { "Roast_Top", 11, "300 'C", "320 'C", "310", "350" }));

            Assert.False(manager.IsTestRunning());
            Assert.Equal((byte)TItorMessageOpCode.ESystemImmediateStop, board.Written.Last()[1]);
            // One message goes to each configured number; the text names the serial number and the
            // single logged cycle.
            Assert.Equal(3, sms.Messages.Count);
            Assert.Equal(new[] { "+6500000001", "+6500000002", "+6500000003" }, sms.Messages.Select(m => m.To));
            Assert.Equal("RATS Aborted on ZM21234US00X1 after 1 cycles because of temp limit breach!", sms.Messages[0].Body);
            Assert.StartsWith("Basic ", sms.Messages[0].Authorization);
        }

        [Fact]
        public void RefusedNumberFailsTheSmsButTheOthersAreSent()
        {
            // The service rejects messages to this number; the set is static, so finally empties
            // it for later tests.
            sms.Refused.Add("+6500000002");
            try
            {
                Assert.False(NotificationHelper.NotifyUsersOfFailureViaSMS("RATS Aborted"));
            }
            finally
            {
                sms.Refused.Clear();
            }
            // The refused number still shows up in Messages and the number after it is still
            // tried, so one refusal does not stop the rest.
            Assert.Equal(new[] { "+6500000001", "+6500000002", "+6500000003" }, sms.Messages.Select(m => m.To));
        }
    }
}
