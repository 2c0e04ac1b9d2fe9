/*
 * Builds raw reply buffers by hand and reads them through RotimaticResponse with a parse map from
 * RotimaticCmdParseMaps. The map decides which offset and type each NKey reads. The typed getters
 * return values by key and throw when the key's type differs. Floats are written with
 * Bytes.PutFloat and integers most significant byte first, matching the FwUtility converters.
 */
using System;
using System.Text;
using Xunit;

namespace iTor11QALibrary.Tests
{
    public class ReplyParsingTests
    {
        [Fact]
        public void TemperatureReplyGivesTypedValuesThroughItsParseMap()
        {
            byte[] data = new byte[64];
            data[0] = (byte)TItorMessageOpCode.EGetTempInfo;
            // The press-top fields use bytes 1 to 9: two 4-byte floats and one flag byte. The next
            // float therefore starts at 10, and the on-board temperature sits at 37.
            Bytes.PutFloat(data, 1, 180.5f);   // press top
            Bytes.PutFloat(data, 5, 200f);     // its set point
            data[9] = 1;                       // press top heater on
            Bytes.PutFloat(data, 10, 150.25f); // press bottom
            Bytes.PutFloat(data, 37, 35f);     // on board

            RotimaticResponse response = new RotimaticResponse(data, RotimaticCmdParseMaps.pmTempInfo);

            Assert.Equal(TItorMessageOpCode.EGetTempInfo, response.Command);
            Assert.Equal(180.5f, response.getFloatValue(NKey.ETempPressTop));
            Assert.Equal(200f, response.getFloatValue(NKey.ESetTempPressTop));
            Assert.True(response.getBoolValue(NKey.EIsPressTopHeaterOn));
            Assert.Equal(150.25f, response.getFloatValue(NKey.ETempPressBtm));
            Assert.Equal(35f, response.getFloatValue(NKey.ETempOnBoard));
        }

        [Fact]
        public void GetterOfTheWrongTypeThrows()
        {
            RotimaticResponse response = new RotimaticResponse(new byte[64], RotimaticCmdParseMaps.pmTempInfo);

            // Reading a float key with getIntValue throws a plain Exception whose message contains
            // "Type Mismatch".
            Exception e = Assert.Throws<Exception>(() => response.getIntValue(NKey.ETempPressTop));
            Assert.Contains("Type Mismatch", e.Message);
        }

        [Fact]
        public void InitReplyLaysOutItsFieldsInMapOrder()
        {
            byte[] data = new byte[64];
            data[0] = (byte)TItorMessageOpCode.ESystemInitPacketWithVersionAndSerial;
            data[1] = 1;                                 // validation status
            Bytes.PutFloat(data, 4, 9.5f);               // version
            // 0x3039 = 48 * 256 + 57 = 12345, stored most significant byte first in bytes 8 to 11.
            data[8] = 0; data[9] = 0; data[10] = 0x30; data[11] = 0x39;  // serial 12345
            // The name field is 16 bytes, and getString returns all of them, including the three
            // trailing zeros.
            Encoding.ASCII.GetBytes("ZM21234US00X1\0\0\0").CopyTo(data, 40);

            RotimaticResponse response = new RotimaticResponse(data, RotimaticCmdParseMaps.pmInitCmd);

            Assert.True(response.getBoolValue(NKey.EValidationStatus));
            Assert.Equal(9.5f, response.getFloatValue(NKey.EVersionNum));
            Assert.Equal(12345, response.getIntValue(NKey.ESerialNum));
            Assert.Equal("ZM21234US00X1\0\0\0", response.getString(NKey.EMachineName));
        }

        [Fact]
        public void PositionsSitAfterTheirUnkeyedFlagBytes()
        {
            byte[] data = new byte[64];
            data[0] = (byte)TItorMessageOpCode.EDcMotorEncoderRead;
            // Bytes 1 and 4 are flag bytes without keys, so the press position starts at 2 and the
            // kicker position at 5. FF FE reads as -2 and 01 00 as 256.
            data[2] = 0xFF; data[3] = 0xFE;   // press -2
            data[5] = 0x01; data[6] = 0x00;   // kicker 256

            RotimaticResponse response = new RotimaticResponse(data, RotimaticCmdParseMaps.pmPositionInfo);

            Assert.Equal(-2, response.getInt16Value(NKey.EPressPosition));
            Assert.Equal(256, response.getInt16Value(NKey.EKickerPosition));
        }

        [Fact]
        public void RawByteOutOfRangeReadsAsFF()
        {
            // In a two-byte buffer, index 1 reads back 3. Index 2 lies past the end, so
            // getRawDataByte gives 0xFF instead of throwing.
            RotimaticResponse response = new RotimaticResponse(new byte[] { 6, 3 }, RotimaticCmdParseMaps.motorMove);

            Assert.Equal(3, response.getRawDataByte(1));
            Assert.Equal(0xFF, response.getRawDataByte(2));
        }

        [Fact]
        public void RmsMacAndServerAreShownAsHex()
        {
            // After the opcode 92 and a 4, the six remaining bytes form the MAC. The server IP is
            // read from the same offset and shows the first four of them.
            byte[] data = { 92, 4, 0x00, 0x1A, 0x2B, 0x3C, 0x4D, 0x5E };
            RotimaticResponse response = new RotimaticResponse(data, RotimaticCmdParseMaps.mac);

            Assert.Equal("00-1A-2B-3C-4D-5E", response.getMac(NKey.rmsmac));
            Assert.Equal("00-1A-2B-3C", response.getServerIp(NKey.serverip));
        }
    }
}
