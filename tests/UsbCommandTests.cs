/*
 * Checks the byte layout of the reports that FwInterfaceAsync and FwInterface write for single
 * commands. Each test connects one interface to a Board, sends a command and compares the start of
 * the last written report with the expected opcode and argument bytes. In every case shown,
 * multi-byte integers go out low byte first.
 */
using System.Linq;
using Xunit;

namespace iTor11QALibrary.Tests
{
    public class UsbCommandTests
    {
        /// <summary>
        /// Every report is 65 bytes, a report id of 0 followed by the payload; only as many leading
        /// payload bytes as start holds are compared.
        /// </summary>
        static void AssertFrame(byte[] frame, params byte[] start)
        {
            Assert.Equal(65, frame.Length);
            Assert.Equal(0, frame[0]);  // report id
            Assert.Equal(start, frame.Skip(1).Take(start.Length).ToArray());
        }

        [Fact]
        public void EachCommandLaysOutItsArguments()
        {
            using (Board board = new Board())
            {
                FwInterfaceAsync fw = board.Connect(new FwInterfaceAsync());

                fw.MoveMotor(ItorMotor.EVTMotor, TMotorDirection.ETowardsEnd);
                AssertFrame(board.Written.Last(), (byte)TItorMessageOpCode.EmotorMove, 4, 1, 0);
                fw.ChangeGlobalSetting(TGlobalSettingKey.EGSK_KneaderRate, 300, true);
                // After the key comes 1, then 300 = 0x012C as four bytes low first: 0x2C, 0x01, 0,
                // 0.
                AssertFrame(board.Written.Last(), (byte)TItorMessageOpCode.EGlobalSettingUpdate, (byte)TGlobalSettingKey.EGSK_KneaderRate, 1, 0x2C, 0x01, 0, 0);
                fw.RmsSetServerInfo(0x0100007F, 8080);
                // The 32-bit address goes out as 0x7F, 0, 0, 0x01, and port 8080 = 0x1F90 goes out
                // as 0x90, 0x1F.
                AssertFrame(board.Written.Last(), (byte)TItorMessageOpCode.ERmsSetParam, (byte)TRmsParam.ERmsParamServer, 0x7F, 0, 0, 1, 0x90, 0x1F);
                fw.GetSettingsHistory(0x0102, 0x0304);
                // Each 16-bit value goes low byte first: 0x0102 becomes 2, 1 and 0x0304 becomes 4,
                // 3.
                AssertFrame(board.Written.Last(), (byte)TItorMessageOpCode.EGetSettingsHistory, 2, 1, 4, 3, 0);
            }
        }

        [Fact]
        public void DispenseFlagIsZeroOnlyForZero()
        {
            using (Board board = new Board())
            {
                FwInterfaceAsync fw = board.Connect(new FwInterfaceAsync());

                fw.BeginWaterDispenseCycle(1500);
                // 1500 = 0x05DC gives 0xDC, 0x05, 0, 0, followed by a flag byte of 0xFF; with an
                // amount of 0 the flag is 0 as well.
                AssertFrame(board.Written.Last(), (byte)TItorMessageOpCode.ECycleWaterDispense, 0xDC, 0x05, 0, 0, 0xFF);
                fw.BeginFlourDispenseCycle(0);
                AssertFrame(board.Written.Last(), (byte)TItorMessageOpCode.ECycleFlourDispense, 0, 0, 0, 0, 0);
            }
        }

        [Fact]
        public void SerialNumberWritesCarryTheirOperationByte()
        {
            using (Board board = new Board())
            {
                FwInterfaceAsync fw = board.Connect(new FwInterfaceAsync());

                fw.WriteSerialNumber(12345, "ZM1");
                // 12345 = 0x3039 is written as four bytes low first, then the name as ASCII with a
                // zero after it.
                AssertFrame(board.Written.Last(), (byte)TItorMessageOpCode.EWriteSerialNumber,
                    (byte)TSerialNumberActionType.EWriteSerialNumAndMfgName, 0x39, 0x30, 0, 0, (byte)'Z', (byte)'M', (byte)'1', 0);
                fw.RenameSerialNumber(12345, "ZM1");
                // Same opcode as the write above; the action byte after it is what differs.
                AssertFrame(board.Written.Last(), (byte)TItorMessageOpCode.EWriteSerialNumber,
                    (byte)TSerialNumberActionType.ERenameSelectedEntrySerialNum, 0x39, 0x30);
            }
        }

        [Fact]
        public void SelfTestStartsCarryTheirTestCase()
        {
            using (Board board = new Board())
            {
                FwInterfaceAsync fw = board.Connect(new FwInterfaceAsync());

                fw.DoFlMotorTest(5);
                AssertFrame(board.Written.Last(), (byte)TItorMessageOpCode.EExecuteSelfTest, (byte)TTestCase.EFlourMotorReliTest, 5, 0);
                fw.DoKneadingCycleTest(2);
                AssertFrame(board.Written.Last(), (byte)TItorMessageOpCode.EExecuteSelfTest, (byte)TTestCase.EKneadingCycleReliTest, 2, 0);
                fw.DoRotiMaking(5);
                AssertFrame(board.Written.Last(), (byte)TItorMessageOpCode.EOneClickRoti, 53, 4, 0);
            }
        }

        [Fact]
        public void FwInterfaceButtonPressGoesToTheFrontPanel()
        {
            using (Board board = new Board())
            {
                FwInterface fw = board.Connect(new FwInterface());

                fw.SendButtonPress((int)FrontPanelBtn.EBtnStartStop);
                AssertFrame(board.Written.Last(), (byte)TItorMessageOpCode.EFrontPanelCtrl, (byte)FrontPanelBtn.EBtnStartStop);
                fw.GetSettingsHistory(0x0102, 0x0304);
                AssertFrame(board.Written.Last(), (byte)TItorMessageOpCode.EGetSettingsHistory, 2, 1, 4, 3);
            }
        }
    }
}
