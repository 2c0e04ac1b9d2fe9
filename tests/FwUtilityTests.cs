/*
 * Pins down FwUtility's byte conversions, build-class version ranges, SHA-256 helper and enum
 * lookup by name. The plain converters read the most significant byte first from the given offset.
 * The BE variants read bytes in the order BitConverter produces on this machine.
 */
using System;
using Xunit;

namespace iTor11QALibrary.Tests
{
    public class FwUtilityTests
    {
        [Fact]
        public void PlainConversionsReadMostSignificantByteFirst()
        {
            // 0, 0, 1, 2 reads as 1 * 256 + 2 = 258.
            Assert.Equal(258u, FwUtility.ConvertToUInt(new byte[] { 0, 0, 1, 2 }, 0));
            // Offset 1 skips the leading 9, and FF FF FF FE is -2 in two's complement.
            Assert.Equal(-2, FwUtility.ConvertToInt(new byte[] { 9, 0xFF, 0xFF, 0xFF, 0xFE }, 1));
            Assert.Equal((short)-2, FwUtility.ConvertToInt16(new byte[] { 0xFF, 0xFE }, 0));
            Assert.Equal((ushort)0x0102, FwUtility.ConvertToUInt16(new byte[] { 1, 2 }, 0));
            byte[] f = new byte[4];
            // Bytes.PutFloat writes the layout ConvertToFloat reads, so 1.5 round-trips exactly.
            Bytes.PutFloat(f, 0, 1.5f);
            Assert.Equal(1.5f, FwUtility.ConvertToFloat(f, 0));
        }

        [Fact]
        public void BEConversionsReadHostOrder()
        {
            // Read low byte first: 2 + 1 * 256 = 258.
            Assert.Equal(258u, FwUtility.ConvertToUIntBE(new byte[] { 2, 1, 0, 0 }, 0));
            Assert.Equal((short)1, FwUtility.ConvertToInt16BE(new byte[] { 1, 0 }, 0));
            Assert.Equal(1.5f, FwUtility.ConvertToFloatBE(BitConverter.GetBytes(1.5f), 0));
        }

        [Fact]
        public void ShortSourceThrows()
        {
            // A 3-byte source for a 4-byte read throws instead of returning a partial value.
            Assert.Throws<IndexOutOfRangeException>(() => FwUtility.ConvertToUInt(new byte[] { 1, 2, 3 }, 0));
        }

        [Fact]
        public void BuildClassesFollowTheVersionRanges()
        {
            // Version 9 counts as a self-test build, 8.5 as QA and 7 as BVT, while 8 is not BVT.
            // 0.5 is a dev build, 1 is not, and 3 falls in none of the classes.
            Assert.True(FwUtility.IsSelfTestBuild(9f));
            Assert.False(FwUtility.IsQABuild(9f));
            Assert.True(FwUtility.IsQABuild(8.5f));
            Assert.True(FwUtility.IsBVTBuild(7f));
            Assert.False(FwUtility.IsBVTBuild(8f));
            Assert.True(FwUtility.IsDevBuild(0.5f));
            Assert.False(FwUtility.IsDevBuild(1f));
            Assert.False(FwUtility.IsSelfTestBuild(3f) || FwUtility.IsQABuild(3f) || FwUtility.IsBVTBuild(3f) || FwUtility.IsDevBuild(3f));
        }

        [Fact]
        public void HashIsOfTheUtf16Bytes()
        {
            // getHashSha256 returns the digest as 64 lowercase hex characters.
            Assert.Equal("13e228567e8249fce53337f25d7970de3bd68ab2653424c7b8f9fd05e33caedf", FwUtility.getHashSha256("abc"));
        }

        [Fact]
        public void EnumValueByNameThrowsForUnknownName()
        {
            // GetValueFromEnum gives the member's integer value, 11 here, and throws
            // ArgumentException for a name the enum does not have.
            Assert.Equal(11, FwUtility.GetValueFromEnum(typeof(TTestCase), "EVTMotorReliTest"));
            Assert.Throws<ArgumentException>(() => FwUtility.GetValueFromEnum(typeof(TTestCase), "ENoSuchTest"));
        }
    }
}
