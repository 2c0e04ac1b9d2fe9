/*
 * Static helpers that read numbers out of byte arrays, turn enum keys into strings, classify
 * firmware version numbers and hash text, plus an instance that holds baseline setting tables for
 * comparison. Every converter first copies the bytes it needs with getSubArray. The variants
 * without BE reverse those bytes on a little-endian host, while the BE variants hand them to
 * BitConverter unchanged.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using System.Collections;
using System.Security.Cryptography;


namespace iTor11QALibrary
{
    public class UserInfo
    {
        public String email { set; get; }
    }

    public class UserPermissionInfo
    {
        public string email { set; get; }
        public string role { set; get; }
        public string pagesPermission { set; get; }
    }

    public class FwUtility
    {
        /// <summary>
        /// Copies count bytes starting at startIndex. A range past the end throws
        /// IndexOutOfRangeException, and a count of 0 returns an empty array.
        /// </summary>
        public static byte[] getSubArray(byte[] array, int startIndex, int count)
        {
            Byte[] toReturn = new Byte[count];
            for (int i = 0; i < count; i++)
            {
                toReturn[i] = array[i + startIndex];
            }
            return toReturn;
        }

        /// <summary>
        /// Reversing on a little-endian host makes the first byte the most significant: bytes 00 00
        /// 01 02 give 0x00000102 = 258.
        /// </summary>
        public static UInt32 ConvertToUInt(byte[] array, int startIndex)
        {
            Byte[] temp = getSubArray(array, startIndex, 4);

            if (BitConverter.IsLittleEndian)
                Array.Reverse(temp);
            return (UInt32)BitConverter.ToUInt32(temp, 0);
        }

        /// <summary>
        /// No reversal, so on a little-endian host the same bytes 00 00 01 02 give 0x02010000 = 33
        /// 619 968.
        /// </summary>
        public static UInt32 ConvertToUIntBE(byte[] array, int startIndex)
        {
            Byte[] temp = getSubArray(array, startIndex, 4);

            return (UInt32)BitConverter.ToUInt32(temp, 0);
        }

        public static Int32 ConvertToIntBE(byte[] array, int startIndex)
        {
            Byte[] temp = getSubArray(array, startIndex, 4);
            return BitConverter.ToInt32(temp, 0);
        }

        public static Int16 ConvertToInt16(byte[] array, int startIndex)
        {
            Byte[] temp = getSubArray(array, startIndex, 2);

            if (BitConverter.IsLittleEndian)
                Array.Reverse(temp);
            return BitConverter.ToInt16(temp, 0);
        }

        public static Int16 ConvertToInt16BE(byte[] array, int startIndex)
        {
            Byte[] temp = getSubArray(array, startIndex, 2);

            return BitConverter.ToInt16(temp, 0);
        }

        public static UInt16 ConvertToUInt16(byte[] array, int startIndex)
        {
            Byte[] temp = getSubArray(array, startIndex, 2);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(temp);
            return BitConverter.ToUInt16(temp, 0);
        }

        public static UInt16 ConvertToUInt16BE(byte[] array, int startIndex)
        {
            Byte[] temp = getSubArray(array, startIndex, 2);

            return BitConverter.ToUInt16(temp, 0);
        }

        public static Int32 ConvertToInt(byte[] array, int startIndex)
        {
            Byte[] temp = getSubArray(array, startIndex, 4);

            if (BitConverter.IsLittleEndian)
                Array.Reverse(temp);
            return BitConverter.ToInt32(temp, 0);
        }

        public static float ConvertToFloat(byte[] array, int startIndex)
        {
            Byte[] temp = getSubArray(array, startIndex, 4);

            if (BitConverter.IsLittleEndian)
                Array.Reverse(temp);
            return BitConverter.ToSingle(temp, 0);
        }

        public static float ConvertToFloatBE(byte[] array, int startIndex)
        {
            Byte[] temp = getSubArray(array, startIndex, 4);
            return BitConverter.ToSingle(temp, 0);
        }

        public static string DecodeItorMesurementTypeEnum(ItorMesurementType aEnum)
        {
            return aEnum.ToString();
        }

        /// <summary>
        /// Both key-to-string helpers return the enum member name, or the number for a value with
        /// no named member. These strings are the keys of the baseline tables.
        /// </summary>
        public static string GlobalSettingsKeyToStr(TGlobalSettingKey aKey)
        {
            return "" + aKey;
        }

        public static string RecipeSettingsKeyToStr(TGlobalSettingKey aRecipeSettingKey)
        {
            return "" + aRecipeSettingKey;
        }

        /// <summary>
        /// Keyed by setting name with int values. setupSettingsBaseline adds nothing, so both
        /// tables start empty.
        /// </summary>
        private Hashtable globalSettingsBaseline = new Hashtable();
        private Hashtable recipeSettingsBaseline = new Hashtable();

        public FwUtility()
        {
            setupSettingsBaseline();
        }

        public Hashtable GlobalSettingsBaseline
        {
            get { return globalSettingsBaseline; }
        }

        public Hashtable RecipeSettingsBaseline
        {
            get { return recipeSettingsBaseline; }
        }

        /// <summary>
        /// Hashtable.Add throws ArgumentException if the key is already present, so each setting
        /// can be added only once.
        /// </summary>
        private void addGlobalSettingBaseline(TGlobalSettingKey key, int val)
        {
            globalSettingsBaseline.Add(GlobalSettingsKeyToStr(key), val);
        }

        private void addRecipeSettingBaseline(TGlobalSettingKey key, int val)
        {
            recipeSettingsBaseline.Add(RecipeSettingsKeyToStr(key), val);
        }

        /// <summary>
        /// Returns true at the first baseline key that is present in globalSettings with a
        /// different integer value; keys missing from globalSettings are skipped. With an empty
        /// baseline the loop doesn't run and the result is false.
        /// </summary>
        public bool IsSettingMismatch(Hashtable globalSettings)
        {
            // Check if the FW is talking the right settings.
            foreach (String key in globalSettingsBaseline.Keys)
            {
                if (globalSettings.Contains(key) && Convert.ToInt32(globalSettings[key]) != Convert.ToInt32(globalSettingsBaseline[key]))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Enum.Parse as called here is case-sensitive and throws ArgumentException for a name the
        /// enum doesn't define.
        /// </summary>
        public static int GetValueFromEnum(Type enumType, String enumConst)
        {
            return Convert.ToInt32(Enum.Parse(enumType, enumConst));
        }

        /// <summary>
        /// The four ranges don't overlap: 9 and up is self-test, 8 to below 9 is QA, 7 to below 8
        /// is BVT, and 0 to below 1 is dev. For example, 8.5 is QA only, while values from 1 to
        /// below 7, and negative values, match none of them.
        /// </summary>
        public static Boolean IsSelfTestBuild(float fwVersion)
        {
            if ((fwVersion >= 9))
            {
                return true;
            }
            return false;
        }

        public static Boolean IsQABuild(float fwVersion)
        {
            if ((fwVersion >= 8) && (fwVersion < 9))
            {
                return true;
            }
            return false;
        }

        public static Boolean IsBVTBuild(float fwVersion)
        {
            if ((fwVersion >= 7) && (fwVersion < 8))
            {
                return true;
            }
            return false;
        }

        public static Boolean IsDevBuild(float fwVersion)
        {
            if ((fwVersion >= 0) && (fwVersion < 1))
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Hashes the UTF-16 little-endian bytes of the text (Encoding.Unicode), so the same text
        /// gives a different digest than hashing its UTF-8 bytes would. The result is 64 lowercase
        /// hex characters, and null text makes GetBytes throw ArgumentNullException.
        /// </summary>
        public static string getHashSha256(string text)
        {
            byte[] bytes = Encoding.Unicode.GetBytes(text);
            SHA256Managed hashstring = new SHA256Managed();
            byte[] hash = hashstring.ComputeHash(bytes);
            string hashString = string.Empty;
            foreach (byte x in hash)
            {
                hashString += String.Format("{0:x2}", x);
            }
            return hashString;
        }

        private void setupSettingsBaseline()
        {
        }

    }
}
