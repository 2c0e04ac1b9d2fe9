/*
 * Checks the machine-name helpers on FwInterface and FwInterfaceAsync. checkRotimaticName tests a
 * name against the expected pattern. areRotimaticNameSimilar compares two names. newNamingProtocol
 * packs a valid name into one integer and returns 0 for any name it rejects.
 */
using Xunit;

namespace iTor11QALibrary.Tests
{
    public class MachineNameTests
    {
        [Fact]
        public void NamePatternIsChecked()
        {
            FwInterface fw = new FwInterface();
            FwInterfaceAsync fwAsync = new FwInterfaceAsync();

            Assert.True(fw.checkRotimaticName("ZM21234US00X1"));
            Assert.True(fwAsync.checkRotimaticName("ZMA1234SG0A1F"));
            // Each rejected name differs from an accepted one in a single place: a missing digit,
            // lower-case region letters, or the first letter.
            Assert.False(fw.checkRotimaticName("ZM2123US00X1"));    // one digit short
            Assert.False(fw.checkRotimaticName("ZM21234us00X1"));   // lower-case region
            Assert.False(fwAsync.checkRotimaticName("XM21234US00X1"));
        }

        [Fact]
        public void SimilarNamesDifferOnlyInConfigurationAndRegion()
        {
            FwInterface fw = new FwInterface();

            // These names differ only at the third character and in the region letters and count
            // as similar. Names differing in the final character do not.
            Assert.True(fw.areRotimaticNameSimilar("ZM21234US00X1", "ZM31234SG00X1"));
            Assert.False(fw.areRotimaticNameSimilar("ZM21234US00X1", "ZM21234US00X2"));
        }

        [Fact]
        public void NamingProtocolPacksBoardFirmwareRegionAndSerial()
        {
            FwInterface fw = new FwInterface();

            Assert.Equal(0x21520A1F, fw.newNamingProtocol("ZM21605US0A1F"));
        }

        [Fact]
        public void NamingProtocolRejectsOutOfRangeParts()
        {
            FwInterface fw = new FwInterface();

            // Each rejected name changes one part of the valid name above: its length, the region,
            // the two digits after the board digit, the board digit, or a serial character.
            Assert.Equal(0, fw.newNamingProtocol("ZM21605US0A1"));   // length
            Assert.Equal(0, fw.newNamingProtocol("ZM21605XX0A1F"));  // region
            Assert.Equal(0, fw.newNamingProtocol("ZM21613US0A1F"));  // minor above 12
            Assert.Equal(0, fw.newNamingProtocol("ZM91605US0A1F"));  // board above 8
            Assert.Equal(0, fw.newNamingProtocol("ZM21605US0G1F"));  // serial not hex
        }
    }
}
