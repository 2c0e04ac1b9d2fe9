/*
 * Keeps the program's string settings and maps each BVT test case to an ADAM device address and
 * channel. The constructor first fills built-in defaults and then overlays any key=value lines
 * from settings.ini, so file entries win. The BVT mapping lives only in adamMap and is built in
 * code; it is neither read from nor written to the file. Save writes every SettingsDictionary
 * entry, defaults included. Callers look values up with the static key names at the end of the
 * class.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using System.IO;

namespace iTor11QALibrary
{
    public enum FrontPanelBtn
    {
        EBtnPower           = 0
        , EBtnRotiRecipe    = 1
        , EBtnThickness     = 2
        , EBtnRoastLevel    = 3
        , EBtnOil           = 4
        , EBtnRotiNumbDecrease   = 5
        , EBtnRotiNumbIncrease   = 6
        , EBtnStartStop     = 7
        , EBtnCount         = 8
        , EBtnCountPlus     = 9
        , EBtnCountPPLus    = 10
    };

    public class SettingsHelper
    {
        /// <summary>
        /// The static strings COMM_PORT, ADAM_ADDR and SERIAL_NO are keys into this dictionary.
        /// SERIAL_NO has no default, so it exists only once the file or SetValue supplies it.
        /// </summary>
        public Dictionary<string, string> SettingsDictionary = new Dictionary<string,string>();
        // Each bvt case is mapped to a pair of values (adamDevAddr, adamDevChn).
        public Dictionary<string, string> adamMap = new Dictionary<string, string>();

        public SettingsHelper()
        {
            // Defaults must be set before the file is read, so that file values overwrite them and
            // not the reverse.
            InitDictionaryWithDefaultValues();
            readSettingsFromFile();
        }

        void InitDictionaryWithDefaultValues()
        {
            SettingsDictionary[COMM_PORT] = "COM7";
            SettingsDictionary[ADAM_ADDR] = "1";
            // Several cases share one address and channel, such as the End and Home cases of the
            // water, kicker, oil, VT, sweeper and press motors. The map therefore cannot be
            // reversed one-to-one.
            AddiTorPinToAdamPinMap(TBVTTestCases.EBVT_EFanOne          , 0x1, 0);
            AddiTorPinToAdamPinMap(TBVTTestCases.EBVT_FanTwo           , 0x1, 1);
            AddiTorPinToAdamPinMap(TBVTTestCases.EBVT_EKneaderMotor    , 0x1, 2);
            AddiTorPinToAdamPinMap(TBVTTestCases.EBVT_WaterMotorEnd    , 0x1, 3);
            AddiTorPinToAdamPinMap(TBVTTestCases.EBVT_WaterMotorHome   , 0x1, 3);
            AddiTorPinToAdamPinMap(TBVTTestCases.EBVT_KickerMotorEnd   , 0x1, 4);   
            AddiTorPinToAdamPinMap(TBVTTestCases.EBVT_KickerMotorHome  , 0x1, 4);
            AddiTorPinToAdamPinMap(TBVTTestCases.EBVT_OilMotorEnd      , 0x1, 5);
            AddiTorPinToAdamPinMap(TBVTTestCases.EBVT_OilMotorHome     , 0x1, 5);
            AddiTorPinToAdamPinMap(TBVTTestCases.EBVT_FlourMotor       , 0x1, 6);
            AddiTorPinToAdamPinMap(TBVTTestCases.EBVT_VTMotorEnd       , 0x2, 0);
            AddiTorPinToAdamPinMap(TBVTTestCases.EBVT_VTMotorHome      , 0x2, 0);
            AddiTorPinToAdamPinMap(TBVTTestCases.EBVT_SweeperMotorEnd  , 0x2, 1);
            AddiTorPinToAdamPinMap(TBVTTestCases.EBVT_SweeperMotorHome , 0x2, 1);
            AddiTorPinToAdamPinMap(TBVTTestCases.EBVT_PressEnd         , 0x2, 2);
            AddiTorPinToAdamPinMap(TBVTTestCases.EBVT_PressHome        , 0x2, 2);
            AddiTorPinToAdamPinMap(TBVTTestCases.EBVT_PressTop         , 0x2, 3);
            AddiTorPinToAdamPinMap(TBVTTestCases.EBVT_PressBottom      , 0x2, 4);
            AddiTorPinToAdamPinMap(TBVTTestCases.EBVT_RoastTop         , 0x2, 5);
            AddiTorPinToAdamPinMap(TBVTTestCases.EBVT_RoastBottom      , 0x2, 6); 
            AddiTorPinToAdamPinMap(TBVTTestCases.EBVT_RollerMotor      , 0x3, 0);
            AddiTorPinToAdamPinMap(TBVTTestCases.EBVT_FlourEnc         , 0x4, 0);
            AddiTorPinToAdamPinMap(TBVTTestCases.EBVT_KneaderEnc       , 0x4, 1);
            AddiTorPinToAdamPinMap(TBVTTestCases.EBVT_SweeperEnc       , 0x4, 2);
            AddiTorPinToAdamPinMap(TBVTTestCases.EBVT_VTEnc            , 0x4, 3);
            AddiTorPinToAdamPinMap(TBVTTestCases.EBVT_VTLS             , 0x4, 4);
            AddiTorPinToAdamPinMap(TBVTTestCases.EBVT_KickerEnc        , 0x4, 5);
            AddiTorPinToAdamPinMap(TBVTTestCases.EBVT_KickerLS         , 0x4, 6);
            AddiTorPinToAdamPinMap(TBVTTestCases.EBVT_PressEnc         , 0x4, 7);
            AddiTorPinToAdamPinMap(TBVTTestCases.EBVT_PressLS          , 0x4, 8);
            AddiTorPinToAdamPinMap(TBVTTestCases.EBVT_WaterLevelSen    , 0x4, 9);
            AddiTorPinToAdamPinMap(TBVTTestCases.EBVT_RotiDoorSen      , 0x4, 10);
            AddiTorPinToAdamPinMap(TBVTTestCases.EBVT_KneaderDoorSen   , 0x4, 11);
        }

        /// <summary>
        /// A key is the prefix itorBVTCase followed by the case's integer value. GetAllAdamMappings
        /// relies on that prefix to turn a key back into a case.
        /// </summary>
        string makeKeyRecord(TBVTTestCases bvtCase)
        {
            return "itorBVTCase" + (int)bvtCase;
        }

        /// <summary>
        /// Example: address 0x2 and channel 3 become the text 2,3, which GetAdamDevAddrAndChn later
        /// splits on the comma.
        /// </summary>
        string makeValueRecord(int adamDeviceAddr, int adamDeviceChn)
        {
            return adamDeviceAddr + "," + adamDeviceChn;
        }

        void AddiTorPinToAdamPinMap(TBVTTestCases bvtCase, int adamDeviceAddr, int adamDeviceChn)
        {
            string val = makeValueRecord(adamDeviceAddr, adamDeviceChn);
            string key = makeKeyRecord(bvtCase);
            adamMap[key] = val;
        }

        public bool ContainsKey(string key)
        {
            return SettingsDictionary.ContainsKey(key);
        }
        /// <summary>
        /// The indexer throws KeyNotFoundException for an absent key, so callers check ContainsKey
        /// first.
        /// </summary>
        public string Value(string key)
        {
            return SettingsDictionary[key];
        }

        /// <summary>
        /// A case with no mapping throws KeyNotFoundException from the dictionary indexer. Both
        /// outputs are reset to -1 first and stay -1 unless the stored text splits into exactly two
        /// parts. A part that is not an integer makes Convert.ToInt32 throw.
        /// </summary>
        public void GetAdamDevAddrAndChn(TBVTTestCases bvtCase, ref int adamDeviceAddr, ref int adamDeviceChn)
        {
            string key = makeKeyRecord(bvtCase);
            string val = adamMap[key];
            adamDeviceAddr = adamDeviceChn = -1;
            var parts = val.Split(new char[]{','});
            if (parts.Count() == 2)
            {
                adamDeviceAddr = Convert.ToInt32(parts[0].Trim());
                adamDeviceChn = Convert.ToInt32(parts[1].Trim());
            }
        }

        void readSettingsFromFile()
        {
            try
            {
                // The relative path resolves against the current working directory. A missing or
                // unreadable file is swallowed by the catch below, which leaves the defaults in
                // place.
                var lines = File.ReadAllLines("settings.ini");
                foreach (var line in lines)
                {
                    // Only lines with exactly one equals sign are taken, so a value that itself
                    // contains one is skipped. Keys and values are kept untrimmed.
                    var parts = line.Split(new char[] { '=' });
                    if (parts.Count() == 2)
                    {
                        SettingsDictionary[parts[0]] = parts[1];
                    }
                }
            }
            catch (Exception)
            { }
        }

        bool saveSettingsToFile()
        {
            try
            {
                // Each entry is written back as key=value, the shape readSettingsFromFile parses.
                // Any I/O exception is reported as false.
                var array = SettingsDictionary.Select(kvp => kvp.Key + "=" + kvp.Value).ToArray();
                File.WriteAllLines("settings.ini", array);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Lists each BVT case's mapping in adamMap, the one GetAdamDevAddrAndChn reads.
        /// </summary>
        public List<string> GetAllAdamMappings()
        {
            List<string> items = new List<string>();
            foreach (var kvp in adamMap)
            {
                string val = "";
                // Every key made by makeKeyRecord carries this prefix. Each entry is listed as the
                // case name, then spaces and a tab, then the address,channel text.
                if (kvp.Key.Contains("itorBVTCase"))
                {
                    int caseInt = Convert.ToInt32(kvp.Key.Substring("itorBVTCase".Length));
                    var bvtCase = (TBVTTestCases)caseInt;
                    val = bvtCase.ToString();
                    val = val + "  \t " + kvp.Value;
                    items.Add(val);
                }
            }
            return items;
        }

        public bool Save()
        {
            return saveSettingsToFile();
        }

        public void SetValue(string key, string val)
        {
            SettingsDictionary[key] = val;
        }
        public static string COMM_PORT = "comm";
        public static string ADAM_ADDR = "adamAdr";
        public static string SERIAL_NO = "serialNo";
    };
}
