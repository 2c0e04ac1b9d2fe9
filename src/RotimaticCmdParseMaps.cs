/*
 * Declares static layouts for the fields of response and status payloads: each SimpleType names
 * one field by key and value type, and each ComplexType lists its fields in order. Building a
 * ComplexType walks its list and gives every entry a start index. Placement begins at 1 and
 * advances by each entry's size, and any layout running past index 64 is rejected. The layouts are
 * built when RotimaticCmdParseMaps is first used. NDataType supplies the shared key, type, size
 * and start-index model that the parsing code reads.
 */
using System.Collections.Generic;
using System.Text;
using System;

namespace iTor11QALibrary
{
    public class RotimaticCmdParseMaps
    {
        public RotimaticCmdParseMaps()
        {

        }

        /* Based on IBR configuration of sensor status stored at beginning of buffer */
        
        /********** 2.1 System statuses ***********/
        static public SimpleType pmFlrLevelStatus = new SimpleType(NKey.EFlrLevelStatus, NType.EBOOL);
        /// <summary>
        /// Top-level SimpleType fields are never placed by a ComplexType, so their StartIndex stays
        /// at the default 1 and each one describes a single value at the start of the payload.
        /// </summary>
        static public SimpleType pmWtrLevelStatus = new SimpleType(NKey.EWtrLevelStatus, NType.EBOOL);
        static public SimpleType doorStatus = new SimpleType(NKey.EDoorStatus, NType.EBOOL);
        /// <summary>
        /// EBYTE and EBOOL both size to one byte, so they differ only in the type tag they carry.
        /// </summary>
        static public SimpleType switchStatus = new SimpleType(NKey.ESwitchStatus, NType.EBYTE);
        static public SimpleType touchButtonStatus = new SimpleType(NKey.ETouchButtonStatus, NType.EBYTE);
        static public SimpleType tempCtrlStatus = new SimpleType(NKey.ETemperatureControlStatus, NType.EBOOL);
        static public SimpleType fanCtrl = new SimpleType(NKey.EFanCtrl, NType.EBOOL);

        /********** 2.2 Common status ***********/
        static public SimpleType gblSettingUpdate = new SimpleType(NKey.gblSettingUpdate, NType.EBOOL);
        static public SimpleType recipeSettingUpdate = new SimpleType(NKey.recipeSettingUpdate, NType.EBOOL);

        /********** 2.5 Common command failures ***********/
        static public SimpleType setSerAndName = new SimpleType(NKey.ESetSerialAndNameSts, NType.EBOOL);

        /********** 3.X initialization Command Response ***********/
        static public SimpleType assignHwID = new SimpleType(NKey.assignHwId,NType.EBOOL);
        /// <summary>
        /// EFLOAT sizes to four bytes, so this field covers payload indexes 1 to 4.
        /// </summary>
        static public SimpleType setLoadCellFactor = new SimpleType(NKey.ELoadCellSensitivty,NType.EFLOAT);
        static public SimpleType setCalFactor = new SimpleType(NKey.EAdaptiveCalCoff,NType.EFLOAT);
        /// <summary>
        /// dummy carries NKey.NullKey, the same key that the keyless SimpleType constructors
        /// assign.
        /// </summary>
        static public SimpleType dummy = new SimpleType(NKey.NullKey, NType.EBOOL);

        /********** 4.X Motion Command Response ***********/
        static public SimpleType motorlogctrl = new SimpleType(NKey.motorlogctrl, NType.EUINT16);
        static public SimpleType motordata = new SimpleType(NKey.motordata,NType.EBYTE);
        static public SimpleType motorctrldata = new SimpleType(NKey.motorctrldata, NType.EBYTE);

        /********** 5.X Special Command ***********/
        static public SimpleType checksum = new SimpleType(NKey.checksum, NType.EUINT);
        static public SimpleType heater = new SimpleType(NKey.heater, NType.EBYTE);
        static public SimpleType warmingupstatus = new SimpleType(NKey.warmingupstatus, NType.EBOOL);
        static public SimpleType EPowerToggle = new SimpleType(NKey.EPowerToggle, NType.EBYTE);

        /**********6.x event to pm ***********/
        static public ComplexType itorsystemstate = new ComplexType(NKey.itorsystemstate, NType.ECHAR12, new List<NDataType>
        { new SimpleType(NType.EBYTE), new SimpleType(NType.EBYTE), new SimpleType(NType.EBYTE), new SimpleType(NType.EBYTE),
          new SimpleType(NType.EBYTE), new SimpleType(NType.EBYTE), new SimpleType(NType.EBYTE), new SimpleType(NType.EBYTE),
          new SimpleType(NType.EBYTE), new SimpleType(NType.EBYTE), new SimpleType(NKey.machinestate, NType.EBYTE)});
        
        
       /********** 8.x sensor status *****************/
        static public ComplexType pmFSensorStatus = new ComplexType(NKey.ESensorStatus, NType.sensorStatus, new List<NDataType>{
            new SimpleType(NKey.flourempty, NType.EBOOL), new SimpleType(NKey.waterempty, NType.EBOOL),
            new SimpleType(NKey.frontdooropen, NType.EBOOL), new SimpleType(NKey.sidedooropen, NType.EBOOL),
            new SimpleType(NKey.limitswitchstatus, NType.EBYTE)//Limit switch status
        });
        /*********** 9.x rms server *******************/
        

        static public ComplexType server = new ComplexType(NKey.server, NType.serverinfo,
            new List<NDataType>{new SimpleType(NType.EBYTE),new SimpleType(NKey.serverip,NType.ipaddr), 
                                new SimpleType(NKey.serverport,NType.EUINT16)});

        /// <summary>
        /// A leading byte at index 1 and the six-byte macaddr at 2, so the layout ends just before
        /// 8.
        /// </summary>
        static public ComplexType mac = new ComplexType(NKey.mac, NType.macinfo,
           new List<NDataType>{new SimpleType(NType.EBYTE), new SimpleType(NKey.rmsmac, NType.macaddr)});

        /// <summary>
        /// EUINT takes four bytes, so rmsflag sits at index 2 and the layout spans indexes 1 to 5.
        /// </summary>
        static public ComplexType flag = new ComplexType(NKey.flag, NType.flaginfo,
          new List<NDataType>{new SimpleType(NType.EBYTE), new SimpleType(NKey.rmsflag, NType.EUINT)});

        /// <summary>
        /// Two one-byte entries at indexes 1 and 2; only the second carries a key.
        /// </summary>
        static public ComplexType rssi = new ComplexType(NKey.rssi, NType.rssiinfo,
          new List<NDataType>{new SimpleType(NType.EBYTE), new SimpleType(NKey.rmsrssi, NType.EBYTE)});

        /// <summary>
        /// The version field reuses the four-byte ipaddr type, so it spans indexes 2 to 5.
        /// </summary>
        static public ComplexType rmsfwversion = new ComplexType(NKey.rmsfwversion, NType.rmsfwinfo,
          new List<NDataType>{new SimpleType(NType.EBYTE), new SimpleType(NKey.rmsfwversion1, NType.ipaddr)});

        /// <summary>
        /// Tagged with NType.MachineInfo, the same outer type as pmInitCmd. A ComplexType's own
        /// size comes from its list, so this tag never affects the layout.
        /// </summary>
        static public ComplexType rmsawsconnect = new ComplexType(NKey.rmsawsconnect, NType.MachineInfo,
          new List<NDataType>{new SimpleType(NType.EBYTE), new SimpleType(NKey.rmsawsconnected, NType.EBOOL)});



        /********** 10.X Status ***********/
        static public ComplexType pmInitCmd = new ComplexType(NKey.MachineInfoKey,NType.MachineInfo,
            new List<NDataType> { 
                new SimpleType(NKey.EValidationStatus, NType.EBOOL), new SimpleType(NKey.EAdaptiveStatus, NType.EBOOL),
                new SimpleType(NKey.EPowerOnStatus, NType.EBOOL), new SimpleType(NKey.EVersionNum, NType.EFLOAT), 
                new SimpleType(NKey.ESerialNum, NType.EINT), new SimpleType(NKey.ERotiMeter, NType.EUINT), 
                new SimpleType(NKey.ELoadCellSensitivty, NType.EFLOAT), new SimpleType(NKey.EAdaptiveCalCoff, NType.EFLOAT),
                new SimpleType(NKey.EAdaptiveEnables, NType.EUINT), new SimpleType(NKey.ESizeOffset, NType.EFLOAT),
                new SimpleType(NKey.EIdealSetting, NType.EFLOAT), new SimpleType(NType.EFLOAT), 
                new SimpleType(NKey.EMachineName, 16, NType.ECHRARR)});



        /// <summary>
        /// Thirteen entries, with four-byte floats and one-byte flags. Start indexes run 1, 5, 9,
        /// 10, 14, 18, 19, 23, 27, 28, 32, 36 and 37, and the last float ends before 41.
        /// </summary>
        static public ComplexType pmTempInfo = new ComplexType(NKey.TemperatureInfoKey, NType.TempInfo,
            new List<NDataType> {     
                new SimpleType(NKey.ETempPressTop, NType.EFLOAT), new SimpleType(NKey.ESetTempPressTop, NType.EFLOAT),
                new SimpleType(NKey.EIsPressTopHeaterOn, NType.EBOOL), new SimpleType(NKey.ETempPressBtm, NType.EFLOAT), 
                new SimpleType(NKey.ESetTempPressBtm, NType.EFLOAT), new SimpleType(NKey.EIsPressBtmHeaterOn, NType.EBOOL), 
                new SimpleType(NKey.ETempRoastTop, NType.EFLOAT),
                new SimpleType(NKey.ESetTempRoastTop, NType.EFLOAT), new SimpleType(NKey.EIsRoastTopHeaterOn, NType.EBOOL),
                new SimpleType(NKey.ETempRoastBtm, NType.EFLOAT), new SimpleType(NKey.ESetTempRoastBtm, NType.EFLOAT),
                new SimpleType(NKey.EIsRoastBtmHeaterOn, NType.EBOOL), new SimpleType(NKey.ETempOnBoard, NType.EFLOAT)});

        
        /// <summary>
        /// Each position is a keyless flag byte followed by a two-byte EINT16. The keyed entries
        /// land at 2, 5, 8 and 11, for 12 bytes in all.
        /// </summary>
        static public ComplexType pmPositionInfo = new ComplexType(NKey.PositionInfoKey, NType.PositionInfo,
            new List<NDataType> { 
                new SimpleType(NType.EBOOL), new SimpleType(NKey.EPressPosition, NType.EINT16),
                new SimpleType(NType.EBOOL), new SimpleType(NKey.EKickerPosition, NType.EINT16), 
                new SimpleType(NType.EBOOL), new SimpleType(NKey.EVtPosition, NType.EINT16),
                new SimpleType(NType.EBOOL), new SimpleType(NKey.ESweeperPosition, NType.EINT16)});


        /// <summary>
        /// Same flag-plus-EINT16 pattern for five values: the RPM fields start at 2, 5, 8, 11 and
        /// 14, giving a total Size of 15.
        /// </summary>
        static public ComplexType pmRpmInfo = new ComplexType(NKey.RpmInfoKey, NType.RpmInfo,
            new List<NDataType> {     
                new SimpleType(NType.EBOOL), new SimpleType(NKey.EKneaderRpm, NType.EINT16), 
                new SimpleType(NType.EBOOL),new SimpleType(NKey.EVtRpm,NType.EINT16),
                new SimpleType(NType.EBOOL), new SimpleType(NKey.EKickerRpm, NType.EINT16), 
                new SimpleType(NType.EBOOL),new SimpleType(NKey.ESweeperRpm,NType.EINT16),
                new SimpleType(NType.EBOOL), new SimpleType(NKey.EPressRpm, NType.EINT16)});


        /// <summary>
        /// FlourLevelMv starts at index 4, after three one-byte entries, so the layout spans
        /// indexes 1 to 7.
        /// </summary>
        static public ComplexType systemStatus = new ComplexType(NKey.sysStatusKey, NType.sysStatusInfo,
            new List<NDataType> { 
                new SimpleType(NKey.AcPowerStatus, NType.EBYTE), 
                new SimpleType(NType.EBOOL),
                new SimpleType(NKey.UsbQueCount, NType.EBYTE), 
                new SimpleType(NKey.FlourLevelMv, NType.EFLOAT)});

        /// <summary>
        /// Three one-byte fields placed at indexes 1, 2 and 3.
        /// </summary>
        static public ComplexType motorPosMov = new ComplexType(NKey.motPosMov, NType.motPosMovInfo, 
           new List<NDataType> {new SimpleType(NKey.MotorID, NType.EBYTE), new SimpleType(NKey.MotorMotionState, NType.EBYTE),
                                new SimpleType(NKey.StopReason, NType.EBYTE)});

        /// <summary>
        /// Same entry layout as motorPosMov, under a different key and outer type.
        /// </summary>
        static public ComplexType motorMove = new ComplexType(NKey.motorMoveKey, NType.motorMoveInfo,
           new List<NDataType> {new SimpleType(NKey.MotorID, NType.EBYTE), new SimpleType(NKey.MotorMotionState, NType.EBYTE),
                                new SimpleType(NKey.StopReason, NType.EBYTE)});

        /// <summary>
        /// Shares motorMoveKey and motorMoveInfo with motorMove, so key and type alone do not tell
        /// the two apart; only the two-entry list, with MotorKnSpeed at 2, differs.
        /// </summary>
        static public ComplexType motorMoveKneader = new ComplexType(NKey.motorMoveKey, NType.motorMoveInfo,
           new List<NDataType> {new SimpleType(NKey.MotorID, NType.EBYTE), new SimpleType(NKey.MotorKnSpeed, NType.EBYTE)});

        /// <summary>
        /// Same three one-byte entries as motorMove, under the stop key and type.
        /// </summary>
        static public ComplexType motorStop = new ComplexType(NKey.motorStopKey, NType.motorStopInfo,
           new List<NDataType> {new SimpleType(NKey.MotorID, NType.EBYTE), new SimpleType(NKey.MotorMotionState, NType.EBYTE),
                                new SimpleType(NKey.StopReason, NType.EBYTE)});

        /// <summary>
        /// MotorID at index 1 and the one-byte result flag at 2.
        /// </summary>
        static public ComplexType calibrateMotor = new ComplexType(NKey.calibrateMotorKey, NType.calibrateMotorInfo,
           new List<NDataType> {new SimpleType(NKey.MotorID, NType.EBYTE), 
                                new SimpleType(NKey.CalibrateMotorResult, NType.EBOOL)});
 
        /// <summary>
        /// The setting value is a four-byte EINT at index 2, after the one-byte setting key at 1.
        /// </summary>
        static public ComplexType gblSettingRead = new ComplexType(NKey.gblSettingReadKey, NType.gblSettingReadInfo,
           new List<NDataType> {new SimpleType(NKey.gblSettingKey, NType.EBYTE), 
                                new SimpleType(NKey.gblSettingVal, NType.EINT)});

        /// <summary>
        /// Reuses gblSettingReadKey and gblSettingReadInfo, so it differs from gblSettingRead only
        /// in its list: group at 1, setting key at 2, value at 3 to 6.
        /// </summary>
        static public ComplexType recipeSettingRead = new ComplexType(NKey.gblSettingReadKey, NType.gblSettingReadInfo,
           new List<NDataType> {new SimpleType(NKey.recipeGroup, NType.EBYTE),
                                new SimpleType(NKey.recipeSettingKey, NType.EBYTE), 
                                new SimpleType(NKey.recipeSettingVal, NType.EINT)});

        /// <summary>
        /// Two keyless bytes at 1 and 2 fill the space before the status flag at index 3.
        /// </summary>
        static public ComplexType cleanTubeStatus = new ComplexType(NKey.cleanTubeStatusKey, NType.cleanTubeStatusInfo,
           new List<NDataType> {new SimpleType(NType.EBYTE), new SimpleType(NType.EBYTE),
                                new SimpleType(NKey.cleanTubeStatus, NType.EBOOL)});

        /// <summary>
        /// The skip entries get their widths from the fixed character types. The key byte is at 1,
        /// ECHAR14 at 2, rpm at 16, ECHAR12 at 20, load cell at 32, the second load-cell value at
        /// 36 and ECHAR12 at 40. The layout ends at 52, within the 64 limit.
        /// </summary>
        static public ComplexType kneaderadaptivedata = new ComplexType(NKey.kneaderadaptivekey, NType.kneaderadaptiveinfo,
           new List<NDataType> {new SimpleType(NKey.knadaptiveakey, NType.EBYTE), 
                                new SimpleType(NKey.knadaptiveskip1, NType.ECHAR14),
                                new SimpleType(NKey.knadaptiverpm, NType.EUINT), 
                                new SimpleType(NKey.knadaptiveskip2, NType.ECHAR12),
                                new SimpleType(NKey.knadaptiveloadcell, NType.EINT),
                                new SimpleType(NKey.knadaptiveloadcellma, NType.EINT),
                                new SimpleType(NKey.knadaptiveskip3, NType.ECHAR12)});

        /// <summary>
        /// Two four-byte EINT values at indexes 1 and 5. The flourempty key also names a one-byte
        /// EBOOL in pmFSensorStatus, so a key describes a field only within its own layout.
        /// </summary>
        static public ComplexType flourcalibrationlevellimits = new ComplexType(NKey.flourcalibrationlevellimits, NType.flourcalibrationlevellimitsInfo,
           new List<NDataType> { new SimpleType(NKey.flourfull, NType.EINT),
                                 new SimpleType(NKey.flourempty, NType.EINT)});
    }

    /// <summary>
    /// Holds a key, a value type, an optional explicit size and the start index that a ComplexType
    /// assigns. Subclasses define Count, indexing and how a type is sized.
    /// </summary>
    public abstract class NDataType
    {
        /// <summary>
        /// The default start index for every entry and the first index a ComplexType places at; no
        /// layout here assigns payload index 0 to a field.
        /// </summary>
        protected static int dataStartIndex = 1; // Payload starts with UI AP from location 1
        // Size     to be used when the size is different than size of the NIType
        // valStartIndex       index to be used while parsing the buffer
        private NKey key;
        private NType valueType;
        // Protected members
        protected bool isComplexType;
        // Public API
        public abstract int Count { get; } // Total number of items in this data entry
        public abstract NDataType this[int i] { get; set; }


        //Size and StartIndex calucation are special as they depend on the type
        protected abstract int sizeOfType(NType type);
        /// <summary>
        /// Size returns this value when a constructor set it, and otherwise asks the subclass's
        /// sizeOfType. Character arrays such as EMachineName depend on it, because
        /// SimpleType.sizeOfType has no case for ECHRARR.
        /// </summary>
        private int size = -1; // -1 means not set - type size is used if property is not set
                               // New members: used when parsing
        private int valueStIndex = dataStartIndex;

        public NDataType(NKey key, NType valueType)
        {
            this.key = key;
            this.valueType = valueType;

        }

        public NDataType(NKey key, int size, NType valueType)
        {
            this.key = key;
            this.size = size;
            this.valueType = valueType;

        }

        /// <summary>
        /// Called by the ComplexType constructor for each list entry. The index is stored on the
        /// entry object itself, so one object shared by two lists would keep the index from
        /// whichever list was built last.
        /// </summary>
        public void setIndexForParsing(int valueStIndex)
        {
            this.valueStIndex = valueStIndex;
        }

        // Properties
        public bool ComplexType
        {
            // True only for ComplexType, whose constructor sets the flag; SimpleType leaves it
            // false.
            get { return this.isComplexType; }

        }

        public NKey Key
        {
            get { return this.key; }
        }

        public NType Type
        {
            get { return this.valueType; }
        }

        public int StartIndex
        {
            get { return this.valueStIndex; }
        }

        public int Size
        {
            // -1 marks no explicit size. For a ComplexType, sizeOfType sums its entries, so
            // pmFSensorStatus, with five one-byte entries, reports 5.
            get { if (size != -1) return size; else return sizeOfType(this.valueType); }
        }
    }

    /********************** Complex Data Enytry ***********************/
    public class ComplexType : NDataType, System.Collections.IEnumerable
    {
        private List<NDataType> map;

        static public int MaxIndex
        {
            // Upper bound for the index just past a layout's last byte.
            get { return 64; }
        }


        public ComplexType(NKey key, NType valueType, List<NDataType> map)
            : base(key, valueType)
        {
            this.map = map;
            this.isComplexType = true;
            // For server, the keyless byte goes to 1, serverip (ipaddr) to 2 and serverport
            // (EUINT16) to 6, and stIndex finishes at 8.
            int stIndex = dataStartIndex;
            foreach (NDataType dataEntry in map)
            {
                // Set index for conducting the parsing
                dataEntry.setIndexForParsing(stIndex); // Set index for conducting the parsing
                stIndex = stIndex + dataEntry.Size;
                // The check runs after each size is added, so a layout may end exactly at 64,
                // while 65 throws. When this happens, or sizeOfType throws, inside a static field
                // initializer, the caller sees a TypeInitializationException on first use of the
                // class.
                if (stIndex > MaxIndex)
                {
                    throw new IndexOutOfRangeException();
                }
            }
        }

        // Indexer
        public override NDataType this[int i]
        {
            get
            {
                return (map[i]);
            }
            set
            {
                // Replacing an entry does not recompute start indexes; the new entry keeps
                // whatever StartIndex it already had.
                map[i] = value;
            }
        }

        // Properties
        public override string ToString()
        {
            StringBuilder par = new StringBuilder();

            par.AppendLine("-- Parsing map -- ");

            foreach (NDataType d in map)
            {
                // Each entry formats itself, giving one line per entry under the header.
                par.AppendLine(d.ToString());
            }
            return par.ToString();

        }

        public override int Count
        {
            get
            {
                // Counts top-level entries, not bytes; Size gives the byte total.
                return map.Count;
            }
        }

        //----- Methods

        public System.Collections.IEnumerator GetEnumerator()
        {
            // Enumerates entries in list order, the same order the constructor used to place them.
            return map.GetEnumerator();
        }

        // Private Methods

        protected override int sizeOfType(NType type)
        {
            // Sums the entries' sizes and ignores the type argument, so a ComplexType's outer
            // NType never changes its size.
            int len = 0;
            foreach (NDataType d in map)
            {
                len += d.Size;
            }
            return len;
        }




    }

    /*************************** Simple Data entry *************************/
    public class SimpleType : NDataType
    {
        // Inherited constructors
        public SimpleType(NType valueType)   // key = null
            : base(NKey.NullKey, valueType) // Inherited constructor
        {


        }

        /// <summary>
        /// Keyless, with an explicit size that overrides the size of the value type.
        /// </summary>
        public SimpleType(NType valueType, int size)   // key = null
            : base(NKey.NullKey, size, valueType) // Inherited constructor
        {


        }

        public SimpleType(NKey key, NType valueType) // Size set to valueType in Base class
            : base(key, valueType) // Inherited constructor
        {


        }

        /// <summary>
        /// Used for fields whose type has no built-in size, such as the 16-byte EMachineName.
        /// </summary>
        public SimpleType(NKey key, int size, NType valueType)
            : base(key, size, valueType) // Inherited constructor
        {


        }
        // Overriden members

        public override string ToString()
        {
            // For the EPressPosition entry of pmPositionInfo this yields "EPressPosition, EINT16
            // (2,2) ", with the size first and then the start index.
            return this.Key.ToString() + ", " + this.Type.ToString() + " (" +
                Size.ToString() + "," + this.StartIndex + ") ";
        }

        public override int Count
        {
            get
            {
                // A SimpleType is one field, and its indexer returns the field itself for any
                // index, so callers can walk either kind in the same way.
                return 1;
            }
        }

        public override NDataType this[int i]
        {
            get
            {
                return this;
            }
            set
            {
                // Entries of a SimpleType cannot be replaced.
                throw new NotImplementedException();
            }
        }

        protected override int sizeOfType(NType valueType)
        {
            switch (valueType)
            {
                case NType.EINT:
                case NType.EUINT:
                case NType.EFLOAT:
                case NType.ipaddr:
                    {
                        // ipaddr is sized as a single four-byte value, the same as the 32-bit
                        // numeric types.
                        return sizeof(System.Int32);
                    }
                case NType.macaddr:
                    {
                        return 6;
                    }

                case NType.EBYTE:
                case NType.EBOOL:
                    {
                        return sizeof(System.Byte);
                    }
                case NType.EINT16:
                    {
                        return sizeof(System.Int16);
                    }
                case NType.EUINT16:
                    {
                        return sizeof(System.UInt16);
                    }
                case NType.ECHAR12:
                    {
                        // The fixed character types set the widths of skip and text regions: 12,
                        // 14 or 13 bytes.
                        return 12;
                    }
                case NType.ECHAR14:
                    {
                        return 14;
                    }
                case NType.ECHAR13:
                    {
                        return 13;
                    }
                default:
                    {
                        // Any other type, such as ECHRARR, needs an explicit size; without one,
                        // reading Size throws here.
                        throw new Exception(valueType.ToString() + " does not have a size defined in sizeOfType method");
                    }
            }
        }
    }

}
