/*
 * Wraps one raw response frame and reads typed fields out of it by key, using a parse map whose
 * entries give each key's type, start offset and size. Each typed getter looks up its entry with
 * findMapAndAssert, which throws when the stored type differs from the requested one, then
 * converts the bytes at that offset through FwUtility. ToString walks the whole map and prints
 * each field's decoded value next to its raw bytes.
 */
using System;
using System.Linq;
using System.Text;
using System.Timers;
using System.Windows.Forms;
using Keithley.Keithley2200.Interop;

using NationalInstruments;
using NationalInstruments.DAQmx;

namespace iTor11QALibrary
{
    public class RotimaticResponse
    {
        /// <summary>
        /// Holds the array reference as given, not a copy; the first byte is read as the opcode.
        /// </summary>
        public byte[] rawData;
        NDataType responseDataType;
        public RotimaticResponse(byte[] rawData, NDataType responseParseMap)
        {
            this.rawData = rawData;
            this.responseDataType = responseParseMap;
        }

        public TItorMessageOpCode Command
        {
            get { return (TItorMessageOpCode)rawData[0]; }
        }
        /// <summary>
        /// An index past the end returns 0xFF, so a real 0xFF byte and a missing one look the same.
        /// </summary>
        public byte getRawDataByte(byte idx)
        {
            if (idx < rawData.Length)
            {
                return rawData[idx];
            }
            else
            {
                return 0xFF;
            }
        }

        /// <summary>
        /// Any nonzero byte reads as true.
        /// </summary>
        public bool getBoolValue(NKey key)
        {
            NDataType pmi = findMapAndAssert(key, NType.EBOOL);
            return Convert.ToBoolean(rawData[pmi.StartIndex]);
        }
        public byte getByteValue(NKey key)
        {
            NDataType pmi = findMapAndAssert(key, NType.EBYTE);
            return Convert.ToByte(rawData[pmi.StartIndex]);
        }
        public int getIntValue(NKey key)
        {
            NDataType pmi = findMapAndAssert(key, NType.EINT);
            int val = FwUtility.ConvertToInt(rawData, pmi.StartIndex);
            return val;
        }
        /// <summary>
        /// Checks the same EINT type as getIntValue; only the FwUtility conversion differs.
        /// </summary>
        public int getIntBEValue(NKey key)
        {
            NDataType pmi = findMapAndAssert(key, NType.EINT);
            int val = FwUtility.ConvertToIntBE(rawData, pmi.StartIndex);
            return val;
        }
        public Int16 getInt16Value(NKey key)
        {
            NDataType pmi = findMapAndAssert(key, NType.EINT16);
            Int16 val = FwUtility.ConvertToInt16(rawData, pmi.StartIndex);
            return val;
        }
        public UInt16 getUInt16Value(NKey key)
        {
            NDataType pmi = findMapAndAssert(key, NType.EUINT16);
            UInt16 val = FwUtility.ConvertToUInt16(rawData, pmi.StartIndex);
            return val;
        }
        public UInt16 getUInt16BEValue(NKey key)
        {
            NDataType pmi = findMapAndAssert(key, NType.EUINT16);
            UInt16 val = FwUtility.ConvertToUInt16BE(rawData, pmi.StartIndex);
            return val;
        }
        public UInt32 getUIntValue(NKey key)
        {
            NDataType pmi = findMapAndAssert(key, NType.EUINT);
            uint val = FwUtility.ConvertToUInt(rawData, pmi.StartIndex);
            return val;
        }
        public UInt32 getUIntBEValue(NKey key)
        {
            NDataType pmi = findMapAndAssert(key, NType.EUINT);
            uint val = FwUtility.ConvertToUIntBE(rawData, pmi.StartIndex);
            return val;
        }
        public float getFloatValue(NKey key)
        {
            NDataType pmi = findMapAndAssert(key, NType.EFLOAT);
            float val = FwUtility.ConvertToFloat(rawData, pmi.StartIndex);
            return val;
        }
        public float getFloatValueBE(NKey key)
        {
            NDataType pmi = findMapAndAssert(key, NType.EFLOAT);
            float val = FwUtility.ConvertToFloatBE(rawData, pmi.StartIndex);
            return val;
        }
        /// <summary>
        /// Decodes exactly Size bytes as ASCII, so any trailing padding bytes stay in the string.
        /// </summary>
        public string getString(NKey key)
        {
            NDataType pmi = findMapAndAssert(key, NType.ECHRARR);
            byte[] tmp = FwUtility.getSubArray(rawData, pmi.StartIndex, pmi.Size);
            string val = System.Text.Encoding.ASCII.GetString(tmp);
            return val;
        }

        /// <summary>
        /// The key is not used: the result is always bytes 2 to 7, printed as six hyphen-separated
        /// hex pairs.
        /// </summary>
        public string getMac(NKey key)
        {
            string val = BitConverter.ToString(rawData, 2, 6);
            return val;
        }

        /// <summary>
        /// Also ignores the key; bytes 2 to 5 come out as hyphen-separated hex pairs, not dotted
        /// decimal.
        /// </summary>
        public string getServerIp(NKey key)
        {
            string val = BitConverter.ToString(rawData, 2, 4);
            return val;
        }

        /// <summary>
        /// One line per map entry: padded entry text, decoded value, then the raw bytes in hex.
        /// </summary>
        public override string ToString()
        {
            string str = "";
            str = str + "Response from Rotimatic" + System.Environment.NewLine;
            for (int keyIdx = 0; keyIdx < responseDataType.Count; keyIdx++)
            {
                NDataType pmi = responseDataType[keyIdx];
                str = str + pmi.ToString().PadRight(10) + ": ";
                str = str + "{ " + convertValueToString(pmi) + ", ";
                string arrayStr = BitConverter.ToString(rawData, pmi.StartIndex, pmi.Size) + " }";
                str = str + arrayStr + System.Environment.NewLine;
            }
            return str;
        }

        /// <summary>
        /// Bytes are printed directly; other scalar types go back through the typed getters by key,
        /// so a duplicated key resolves to its first entry.
        /// </summary>
        private string convertValueToString(NDataType pmi)
        {
            switch (pmi.Type)
            {
                case NType.EBOOL:
                    return getBoolValue(pmi.Key).ToString();
                case NType.EBYTE:
                    return (rawData[pmi.StartIndex]).ToString();
                case NType.EFLOAT:
                    return getFloatValue(pmi.Key).ToString();
                case NType.EINT:
                    return getIntValue(pmi.Key).ToString();
                case NType.EINT16:
                    return getInt16Value(pmi.Key).ToString();
                case NType.EUINT:
                    return getUIntValue(pmi.Key).ToString();
                case NType.EUINT16:
                    return getUInt16Value(pmi.Key).ToString();
                case NType.ECHRARR:
                    return getString(pmi.Key);
                default:
                    if (pmi.ComplexType == true)
                    {
                        return pmi.ToString();
                    }
                    else
                    {
                        return "undef";
                    }
            }
        }

        /// <summary>
        /// Linear search that returns the first entry with the key. A type mismatch throws; an
        /// absent key returns null, which makes the typed getters throw NullReferenceException when
        /// they read StartIndex.
        /// </summary>
        private NDataType findMapAndAssert(NKey key, NType type)
        {
            for (int keyIdx = 0; keyIdx < responseDataType.Count; keyIdx++)
            {
                if (responseDataType[keyIdx].Key == key)
                {
                    if (responseDataType[keyIdx].Type != type)
                    {
                        throw new Exception("Type Mismatch! " + type + " type expected for key " + key);
                    }
                    else
                    {
                        return responseDataType[keyIdx];
                    }
                }
            }
            return null;
        }
    }
}
