/*
 * Builds a fixed 65-byte command buffer for one message. Byte 1 holds the opcode, and payload
 * bytes follow from byte 2, either copied from an array or set from up to four single parameters.
 * Byte 0 is left zero by every constructor.
 */
using System;

namespace iTor11QALibrary
{
    
    
    class ProtocolPacket
    {
        private const int i2CTransferMaxSize = 65;
        private const int RMS_OPCODE_FIELD = 1;
        private const int RMS_DATA_START_FIELD = 2;

        /// <summary>
        /// Each instance owns a fresh zero-filled array, so payload bytes that are not set read as
        /// 0.
        /// </summary>
        private byte[] iData = new byte[i2CTransferMaxSize];
             

        public ProtocolPacket(TItorMessageOpCode messageOpCode, byte[] data)
        {
            // Convert.ToByte throws OverflowException if the opcode's value is outside 0 to 255.
            iData[RMS_OPCODE_FIELD] = Convert.ToByte(messageOpCode);
            // The payload must fit in the 63 bytes from index 2 to 64; a longer array makes CopyTo
            // throw, and so does a null one.
            data.CopyTo(iData,RMS_DATA_START_FIELD);
        }

        public ProtocolPacket(TItorMessageOpCode messageOpCode)
        {
            iData[RMS_OPCODE_FIELD] = Convert.ToByte(messageOpCode);
        }
        public ProtocolPacket(TItorMessageOpCode messageOpCode, byte param1)
        {
            iData[RMS_OPCODE_FIELD] = Convert.ToByte(messageOpCode);
            iData[RMS_DATA_START_FIELD] = param1;
        }

        public ProtocolPacket(TItorMessageOpCode messageOpCode, byte param1, byte param2)
        {
            iData[RMS_OPCODE_FIELD] = Convert.ToByte(messageOpCode);
            iData[RMS_DATA_START_FIELD] = param1;
            iData[(RMS_DATA_START_FIELD + 1)] = param2;
        }

        public ProtocolPacket(TItorMessageOpCode messageOpCode, byte param1, byte param2, byte param3)
        {
            iData[RMS_OPCODE_FIELD] = Convert.ToByte(messageOpCode);
            iData[RMS_DATA_START_FIELD] = param1;
            iData[(RMS_DATA_START_FIELD + 1)] = param2;
            iData[(RMS_DATA_START_FIELD + 2)] = param3;
        }

        public ProtocolPacket(TItorMessageOpCode messageOpCode, byte param1, byte param2, byte param3, byte param4)
        {
            iData[RMS_OPCODE_FIELD] = Convert.ToByte(messageOpCode);
            iData[RMS_DATA_START_FIELD] = param1;
            iData[(RMS_DATA_START_FIELD + 1)] = param2;
            iData[(RMS_DATA_START_FIELD + 2)] = param3;
            iData[(RMS_DATA_START_FIELD + 3)] = param4;
        }

        public byte[] getPacketBinary()
        {
            // Returns the live array, not a copy, so changes the caller makes alter this packet.
            return iData;
        }
    }
}
