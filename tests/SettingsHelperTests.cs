/*
 * Tests SettingsHelper inside a WorkingDirectory that each test disposes. Without settings.ini,
 * the defaults apply. Lines of the form key=value override those defaults, and malformed lines are
 * skipped. Save writes every key=value pair back so that a new instance reads the same values.
 */
using System;
using System.IO;
using Xunit;

namespace iTor11QALibrary.Tests
{
    public class SettingsHelperTests : IDisposable
    {
        readonly WorkingDirectory directory = new WorkingDirectory();

        public void Dispose()
        {
            directory.Dispose();
        }

        [Fact]
        public void DefaultsStandWithoutSettingsFile()
        {
            SettingsHelper settings = new SettingsHelper();

            Assert.Equal("COM7", settings.Value(SettingsHelper.COMM_PORT));
            Assert.Equal("1", settings.Value(SettingsHelper.ADAM_ADDR));
            Assert.False(settings.ContainsKey(SettingsHelper.SERIAL_NO));
            int addr = 0, chn = 0;
            // The roller motor maps by default to ADAM address 3, channel 0, returned through the
            // ref arguments.
            settings.GetAdamDevAddrAndChn(TBVTTestCases.EBVT_RollerMotor, ref addr, ref chn);
            Assert.Equal(3, addr);
            Assert.Equal(0, chn);
            Assert.Contains("EBVT_RollerMotor  \t 3,0", settings.GetAllAdamMappings());
        }

        [Fact]
        public void SettingsFileOverridesDefaultsAndSkipsBadLines()
        {
            // "no separator" has no '=' and "a=b=c" has two, and neither adds a key. Keys absent
            // from the file keep their defaults.
            File.WriteAllLines("settings.ini", new[] { "comm=COM3", "serialNo=42", "no separator", "a=b=c" });

            SettingsHelper settings = new SettingsHelper();

            Assert.Equal("COM3", settings.Value(SettingsHelper.COMM_PORT));
            Assert.Equal("42", settings.Value(SettingsHelper.SERIAL_NO));
            Assert.Equal("1", settings.Value(SettingsHelper.ADAM_ADDR));
            Assert.False(settings.ContainsKey("a"));
        }

        [Fact]
        public void SaveWritesEveryKeyValuePair()
        {
            SettingsHelper settings = new SettingsHelper();
            settings.SetValue(SettingsHelper.SERIAL_NO, "77");

            Assert.True(settings.Save());

            // The saved lines keep the default keys' order with serialNo last, and a fresh
            // SettingsHelper reads 77 back from the file.
            Assert.Equal(new[] { "comm=COM7", "adamAdr=1", "serialNo=77" }, File.ReadAllLines("settings.ini"));
            Assert.Equal("77", new SettingsHelper().Value(SettingsHelper.SERIAL_NO));
        }
    }
}
