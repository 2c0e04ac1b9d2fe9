/*
 * Drives FwInterface.assignMachineHwID over the MQTT interface, with the handshake marked done and
 * each sent frame captured through MqttSendData. A valid machine name with a valid configuration
 * yields exactly one ESetRevInfo frame carrying the object values. Each malformed name or
 * configuration returns its error code and sends nothing.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace iTor11QALibrary.Tests
{
    public class AssignMachineHwIdTests
    {
        /// <summary>
        /// This JSON has three objects with ranges, two country codes and hardware configurations 1
        /// and 2. As written, configuration 2's PRESS_ASSY default "PRESS" is not a number, so
        /// tests replace it with "7" (inside 1 to 9) or "10" (outside) as needed.
        /// </summary>
        const string Configuration = @"{
            ""objects"": [
                { ""name"": ""PCBA"", ""id"": ""0"", ""min"": ""0"", ""max"": ""5"" },
                { ""name"": ""COUNTRY_CODE"", ""id"": ""1"", ""min"": ""0"", ""max"": ""15"" },
                { ""name"": ""PRESS_ASSY"", ""id"": ""2"", ""min"": ""1"", ""max"": ""9"" } ],
            ""countryCodes"": [ { ""name"": ""SG"", ""value"": ""1"" }, { ""name"": ""US"", ""value"": ""2"" } ],
            ""hardwareConfigurations"": [
                { ""value"": ""1"", ""defaults"": [ { ""name"": ""PCBA"", ""value"": ""1"" } ] },
                { ""value"": ""2"", ""defaults"": [
                    { ""name"": ""PCBA"", ""value"": ""3"" },
                    { ""name"": ""COUNTRY_CODE"", ""value"": ""0"" },
                    { ""name"": ""PRESS_ASSY"", ""value"": ""PRESS"" } ] } ] }";

        readonly FwInterface fw = new FwInterface();
        readonly List<byte[]> sent = new List<byte[]>();

        public AssignMachineHwIdTests()
        {
            fw.DoClearQAConsole += () => { };
            fw.SetCommInterface(FwInterface.CommInterfaceFamily.RMSMQTT);
            // The handshake is marked done directly, so no board is needed before sending.
            fw.SetHandShakeDone(true);
            // Only the first length bytes of each buffer are kept, so each entry is exactly one
            // frame.
            fw.MqttSendData += (data, length) => sent.Add(data.Take(length).ToArray());
        }

        FwInterface.ERROR_assignHwID Assign(string machineName, string configuration)
        {
            // The ParseJsonFile callback always returns false. The configuration itself is passed
            // as text.
            ParseJsonFile unused = delegate { return false; };
            return fw.assignMachineHwID(machineName, configuration, "/opt/qa", unused);
        }

        [Fact]
        public void ConfigurationOfTheMachineIsSentAsRevInfo()
        {
            // The digit after "ZM" picks hardware configuration 2 and "US" picks country code 2.
            // In the expected frame the region's 2 appears where that configuration's COUNTRY_CODE
            // default is 0.
            Assert.Equal(FwInterface.ERROR_assignHwID.NO_ERROR, Assign("ZM21234US00X1", Configuration.Replace("\"PRESS\"", "\"7\"")));

            // The first four bytes of the frame are skipped, and the next six are compared.
            byte[] frame = Assert.Single(sent);
            // Opcode, start object 0, three objects, then PCBA 3, the region's code for US, press 7.
            Assert.Equal(new byte[] { (byte)TItorMessageOpCode.ESetRevInfo, 0, 3, 3, 2, 7 }, frame.Skip(4).Take(6).ToArray());
        }

        [Fact]
        public void BadConfigurationsAreRejectedAndNothingIsSent()
        {
            // The unreplaced "PRESS" default is not a number, so the configuration file is
            // rejected.
            Assert.Equal(FwInterface.ERROR_assignHwID.INVALID_HWCONFIGFILE, Assign("ZM21234US00X1", Configuration));
            // A press value of 10 is above the object's max of 9.
            Assert.Equal(FwInterface.ERROR_assignHwID.INVALID_HWCONFIGFILE, Assign("ZM21234US00X1", Configuration.Replace("\"PRESS\"", "\"10\"")));
            Assert.Equal(FwInterface.ERROR_assignHwID.INVALID_HWCONFIGFILE, Assign("ZM11234US00X1", Configuration));   // too few defaults
            Assert.Equal(FwInterface.ERROR_assignHwID.INVALID_HWCONFIGFILE, Assign("ZM41234US00X1", Configuration));   // no such configuration
            Assert.Equal(FwInterface.ERROR_assignHwID.INVALID_HWCONFIGFILE, Assign("ZM21234US00X1", "{ not json"));
            // 'A' in place of the configuration digit gives a different code than a missing
            // configuration.
            Assert.Equal(FwInterface.ERROR_assignHwID.INVALID_MACHINECFGID, Assign("ZMA1234US00X1", Configuration));
            // "DE" is not among the countryCodes. The region is rejected even though the
            // configuration is valid.
            Assert.Equal(FwInterface.ERROR_assignHwID.INVALID_REGIONCODE, Assign("ZM21234DE00X1", Configuration.Replace("\"PRESS\"", "\"7\"")));
            // The sent list accumulates across all seven calls, so this asserts that none of them
            // sent a frame.
            Assert.Empty(sent);
        }
    }
}
