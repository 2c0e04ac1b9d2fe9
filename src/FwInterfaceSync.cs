/*
 * Turns an asynchronous device link into blocking request and reply calls, and logs motor
 * telemetry to binary files. Each public request asks fwInfA to send a command and gets back the
 * opcode of the expected reply. It then passes that opcode to a runCmdSync overload, which polls
 * the fields written by fwInfA_DataReceived until a matching reply arrives or the timeout passes.
 * The receive handler also tracks logging enable and disable replies. While saving is on, it
 * decodes rate and motor-control reports into per-motor arrays and appends their raw bytes to a
 * file named by GetMotorDataFileName. Event handlers are attached only after a connection
 * succeeds, so connecting must come first; disconnecting closes the open log writer.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Linq;
using System.Threading;
using HidLibrary;

namespace iTor11QALibrary
{
    public class FwInterfaceSync
    {
        /// <summary>
        /// Does the actual sending. Every request method here calls it and then waits on what its
        /// DataReceived event stores.
        /// </summary>
        FwInterfaceAsync fwInfA;
        /// <summary>
        /// When set, log events are marshalled onto this form's thread; when null, they are raised
        /// directly.
        /// </summary>
        Form uiForm;

        /// <summary>
        /// Number of bytes appended to the log file for each motor-control report: bytes 1 through
        /// 60 of the raw data.
        /// </summary>
        const int size_MotorCtrlData = 60;
        const int MAX_NUMBER_OF_MOTORS = 10;
        /// <summary>
        /// One slot per motor id. A report whose id byte is 10 or more throws
        /// IndexOutOfRangeException when it is stored, before anything is written.
        /// </summary>
        StMotorData[] stMotorData = new StMotorData[MAX_NUMBER_OF_MOTORS];
        
        /// <summary>
        /// receivedCmd and receivedRes hold the most recent response, whatever its opcode. The
        /// runCmdSync waits compare against these, so any response that arrives changes what a
        /// pending wait sees. A wait that matches clears receivedCmd (no opcode is 0).
        /// </summary>
        TItorMessageOpCode receivedCmd;
        RotimaticResponse receivedRes;

        /// <summary>
        /// Name of the subfolder under the Logs folder. If it is never set, the null is
        /// concatenated as empty and the files land directly in Logs.
        /// </summary>
        string rotimaticName;

        public delegate void LogReceivedHandler(TLogLevel logLevel, string logMessage);

        public event LogReceivedHandler LogReceived;

        /// <summary>
        /// Path the writer is currently open on. It is compared with a freshly built path to decide
        /// whether the file must be reopened.
        /// </summary>
        string MotorDataFileName;
        FileStream fileStreamWrite;
        BinaryWriter bw;
        string motorDataDrivePath;
        /// <summary>
        /// Set just before each InitMotorData call, so it decides which of the two log files the
        /// next path names.
        /// </summary>
        string binFileName;
        /// <summary>
        /// Starts false and changes only when a logging enable or disable reply is handled.
        /// </summary>
        bool enableMotorDataSave ;

        /// <summary>
        /// Only stores the name. A writer already open on an older path is replaced at the next
        /// saved report, because the path comparison then fails.
        /// </summary>
        public void setDataOnRecev(String name)
        {
            rotimaticName = name;
        }

        /// <summary>
        /// Passing a form makes log messages arrive on its UI thread.
        /// </summary>
        public FwInterfaceSync(Form uiform)
        {
            uiForm = uiform;
            fwInfA = new FwInterfaceAsync(uiform);
        }

        /// <summary>
        /// Without a form, log handlers run on whatever thread fwInfA raises its event on.
        /// </summary>
        public FwInterfaceSync()
        {
            uiForm = null;
            fwInfA = new FwInterfaceAsync();
        }

        /// <summary>
        /// Called on every successful ConnectToRotimatic. Each handler is removed first, so that
        /// connecting again on the same instance still runs it once.
        /// </summary>
        private void attachListners()
        {
            fwInfA.DataReceived -= new FwInterfaceAsync.DataReceivedHandler(fwInfA_DataReceived);
            fwInfA.DeviceAttached -= new FwInterfaceAsync.DeviceAttachedHandler(fwInfA_DeviceAttached);
            fwInfA.DeviceRemoved -= new FwInterfaceAsync.DeviceRemovedHandler(fwInfA_DeviceRemoved);
            fwInfA.LogReceived -= new FwInterfaceAsync.LogReceivedHandler(fwInfA_LogReceived);
            fwInfA.DataReceived += new FwInterfaceAsync.DataReceivedHandler(fwInfA_DataReceived);
            fwInfA.DeviceAttached += new FwInterfaceAsync.DeviceAttachedHandler(fwInfA_DeviceAttached);
            fwInfA.DeviceRemoved += new FwInterfaceAsync.DeviceRemovedHandler(fwInfA_DeviceRemoved);
            fwInfA.LogReceived += new FwInterfaceAsync.LogReceivedHandler(fwInfA_LogReceived);

        }

        /// <summary>
        /// With no form, the event is raised on the calling thread. With a form, it is marshalled
        /// to the UI thread through BeginInvoke. With no subscribers the message is dropped.
        /// </summary>
        private void fwInfA_LogReceived(TLogLevel logLevel, String logMessage)
        {
            if (LogReceived == null)
            {
                return;
            }
            if (uiForm == null)
            {
                if (LogReceived != null)
                    LogReceived(logLevel, logMessage);
            }
            else if (uiForm.IsHandleCreated)
            {
                uiForm.BeginInvoke(this.LogReceived, logLevel, logMessage);
            }
            else
            {
                // A form without a window handle can't accept BeginInvoke, so the message box is
                // shown instead of the log event and the message itself is lost.
                MessageBox.Show("Handle was not created");
            }
        }

        void fwInfA_DeviceAttached()
        {
        }

        void fwInfA_DeviceRemoved()
        {
        }

        /// <summary>
        /// A null response keeps the previous opcode and response, so the switch and the save below
        /// act on the last stored message again, unless a wait has taken it.
        /// </summary>
        void fwInfA_DataReceived(RotimaticResponse fwResponse)
        {
            if (fwResponse != null)
            {
                receivedCmd = fwResponse.Command;
                receivedRes = fwResponse;
            }

            
            // Runs on every DataReceived event. Opcodes that are not listed pass through both
            // switches untouched.
            switch (receivedCmd)
            {
                
                case TItorMessageOpCode.ELoggingEnDisCom:

                    // Any non-zero value in this field enables saving of later rate and
                    // motor-control reports; zero disables it.
                    if (receivedRes.getUInt16Value(NKey.motorlogctrl) != 0)
                    {
                        enableMotorDataSave = true;
                    }
                    else
                    {
                        enableMotorDataSave = false;
                    }

                    break;

                case TItorMessageOpCode.ELogAdaptiveKneadingData:
                    if (receivedRes.getByteValue(NKey.knadaptiveakey) == 11)
                    {
                        UInt32 KnadptiveRPM = receivedRes.getUIntBEValue(NKey.knadaptiverpm);
                        Int32 KnadptiveloadCell = receivedRes.getIntBEValue(NKey.knadaptiveloadcell);
                        Int32 KnadptiveloadCellMa = receivedRes.getIntValue(NKey.knadaptiveloadcellma);
                    }
                    break;

                case TItorMessageOpCode.ESystemInitPacketWithVersionAndSerial:
                    break;

                case TItorMessageOpCode.ESetRevInfo:
                    break;
            }


            // Reports that arrive before a logging enable reply are neither decoded nor written,
            // because both happen only inside this gate.
            if(enableMotorDataSave)
            {
                switch (receivedCmd)
                {
                    case TItorMessageOpCode.ERateControlData:
                        SaveMotorDataToBinaryFile(receivedRes.rawData, MotorDataType.MotorData);
                        break;

                    case TItorMessageOpCode.EMotorCtrlData:
                        SaveMotorDataToBinaryFile(receivedRes.rawData, MotorDataType.MotorCtrlData);
                        break;
                }
            }
        }


        /// <summary>
        /// Selects both the byte layout to decode and the target file in SaveMotorDataToBinaryFile.
        /// </summary>
        public enum MotorDataType
        {
            MotorData,
            MotorCtrlData
        }

        /// <summary>
        /// One motor's decoded rate-control report, filled from report bytes 4 to 35. The field
        /// order here differs from the byte order in the report, so check the offsets in
        /// SaveMotorDataToBinaryFile.
        /// </summary>
        public struct StMotorData
        {
            public UInt32 timeStatmp;
            public Int16 position;
            public Int16 requiredPos;
            public UInt16 timeElasped;
            public UInt16 timeRequired;
            public UInt16 avgRate;
            public UInt16 requiredRate;
            public UInt16 offTime;
            public Int16 onTime;
            public byte motorID;
            public byte motorState;
            public byte motionState;
            public byte direction;
            public byte stopReason;
            public float current;
        }

        /// <summary>
        /// One motor's decoded motor-control report, filled from bytes 1 to 60 of the raw data.
        /// </summary>
        public struct TMotorCtrlData
        {
            public byte motorID;
            public Int16 positionActual;
            public UInt32 timeStamp;
            public float positionCtrlCmd;
            public float positionGain;
            public float speedActual;
            public float speedRequired;
            public float speedErr_1;
            public float speedErr_2;
            public float speedCtrlCmd;
            public float speedCtrlCmd_1;       // Save the last speed control command
            public float speedCoeffA;          // Exponential speeding coefficient A
            public float speedCoeffB;          // Exponential speeding coefficient B
            public float speedCoeffC;
            public float current;
            public Int16 positionRequired;
            public byte motionState;
            public byte speedCtrlEn;
            public byte positionCtrlEn;

        }

        /// <summary>
        /// One slot per motor id, indexed by byte 1 of a motor-control report.
        /// </summary>
        TMotorCtrlData[] MotorCtrlData = new TMotorCtrlData[MAX_NUMBER_OF_MOTORS];

        /// <summary>
        /// Decodes a raw report into its motor's array slot, then appends a fixed slice of the same
        /// bytes to the matching log file. The decoded arrays stay in memory only; the file
        /// receives the raw bytes.
        /// </summary>
        public void SaveMotorDataToBinaryFile(byte[] areportData, MotorDataType motorDataType)
        {
            switch (motorDataType)
            {
                case MotorDataType.MotorData:
                    // Byte 24 is the motor id and indexes stMotorData. Values of 10 and up throw
                    // on the next line, before the file is touched.
                    int i = (int)areportData[24];
                    // The multi-byte fields use the BE converters, which pass the bytes to
                    // BitConverter in host order without reversing them.
                    stMotorData[i].timeStatmp = FwUtility.ConvertToUIntBE(areportData, 4);
                    stMotorData[i].position = FwUtility.ConvertToInt16BE(areportData, 8);
                    stMotorData[i].requiredPos = FwUtility.ConvertToInt16BE(areportData, 10);
                    stMotorData[i].timeElasped = FwUtility.ConvertToUInt16BE(areportData, 12);
                    stMotorData[i].timeRequired = FwUtility.ConvertToUInt16BE(areportData, 14);
                    stMotorData[i].avgRate = FwUtility.ConvertToUInt16BE(areportData, 16);
                    stMotorData[i].requiredRate = FwUtility.ConvertToUInt16BE(areportData, 18);
                    stMotorData[i].offTime = FwUtility.ConvertToUInt16BE(areportData, 20);
                    stMotorData[i].onTime = FwUtility.ConvertToInt16BE(areportData, 22);
                    stMotorData[i].motorID = areportData[24];
                    stMotorData[i].motionState = areportData[25];
                    stMotorData[i].motorState = areportData[26];
                    stMotorData[i].direction = areportData[27];
                    stMotorData[i].stopReason = areportData[28];
                    stMotorData[i].current = FwUtility.ConvertToFloatBE(areportData, 32);

                    // Setting the name before InitMotorData is what switches the writer. When the
                    // two report types interleave, each switch closes one file and reopens the
                    // other.
                    binFileName = "MotorData.bin";
                    InitMotorData();

                    try
                    {
                        // Writes 32 bytes from index 4, that is bytes 4 to 35, which cover exactly
                        // the fields decoded above; the float at 32 ends at 35. Any write error is
                        // swallowed, so the receive handler carries on.
                        bw.Write(areportData, 4, 32);
                    }

                    catch
                    {
                    }
                    break;

                case MotorDataType.MotorCtrlData:
                    // In motor-control reports the motor id is byte 1, not byte 24 as in rate
                    // reports.
                    byte motorId = areportData[1];
                    MotorCtrlData[motorId].motorID = (byte)motorId;
                    MotorCtrlData[motorId].positionActual = FwUtility.ConvertToInt16BE(areportData, 2);
                    // Only the timestamp uses ConvertToUInt, which reverses the bytes on a
                    // little-endian host; the other multi-byte fields are not reversed.
                    MotorCtrlData[motorId].timeStamp = FwUtility.ConvertToUInt(areportData, 4);
                    MotorCtrlData[motorId].positionCtrlCmd = FwUtility.ConvertToFloatBE(areportData, 8);
                    MotorCtrlData[motorId].positionGain = FwUtility.ConvertToFloatBE(areportData, 12);
                    MotorCtrlData[motorId].speedActual = FwUtility.ConvertToFloatBE(areportData, 16);
                    MotorCtrlData[motorId].speedRequired = FwUtility.ConvertToFloatBE(areportData, 20);
                    MotorCtrlData[motorId].speedErr_1 = FwUtility.ConvertToFloatBE(areportData, 24);
                    MotorCtrlData[motorId].speedErr_2 = FwUtility.ConvertToFloatBE(areportData, 28);
                    MotorCtrlData[motorId].speedCtrlCmd = FwUtility.ConvertToFloatBE(areportData, 32);
                    MotorCtrlData[motorId].speedCtrlCmd_1 = FwUtility.ConvertToFloatBE(areportData, 36);
                    MotorCtrlData[motorId].speedCoeffA = FwUtility.ConvertToFloatBE(areportData, 40);
                    MotorCtrlData[motorId].speedCoeffB = FwUtility.ConvertToFloatBE(areportData, 44);
                    MotorCtrlData[motorId].speedCoeffC = FwUtility.ConvertToFloatBE(areportData, 48);
                    MotorCtrlData[motorId].current = FwUtility.ConvertToFloatBE(areportData, 52);
                    MotorCtrlData[motorId].positionRequired = FwUtility.ConvertToInt16BE(areportData, 56);
                    MotorCtrlData[motorId].motionState = areportData[58];
                    MotorCtrlData[motorId].speedCtrlEn = areportData[59];
                    MotorCtrlData[motorId].positionCtrlEn = areportData[60];
                    Console.WriteLine(motorId);
                    binFileName = "MotorControl.bin";
                    InitMotorData();
                    try
                    {
                        // Writes size_MotorCtrlData (60) bytes from index 1, so bytes 1 to 60,
                        // ending at the positionCtrlEn byte. The report must be at least 61 bytes
                        // long, or the decode above already throws at index 60.
                        bw.Write(areportData, 1, size_MotorCtrlData);
                    }

                    catch
                    {
                    }

                    break;
            }
        }

        /// <summary>
        /// Keeps a single open writer and reopens only when the computed path differs from
        /// MotorDataFileName. Files open in Append mode, so reopening continues an existing file
        /// instead of overwriting it, and FileShare.Read lets other programs read the file while it
        /// is open.
        /// </summary>
        void InitMotorData()
        {
            string fileName = GetMotorDataFileName();
            if ((MotorDataFileName == null) || (String.Compare(MotorDataFileName, fileName) != 0))
            {
                MotorDataFileName = fileName;
                // Both old handles are released before the new path is opened, so at most one log
                // file is open at a time.
                if (bw != null)
                {
                    bw.Close();
                    bw = null;
                }

                if (fileStreamWrite != null)
                {
                    fileStreamWrite.Close();
                    fileStreamWrite = null;
                }

                fileStreamWrite = new FileStream(MotorDataFileName, FileMode.Append, FileAccess.Write, FileShare.Read);
                bw = new BinaryWriter(fileStreamWrite);

            }

        }

        /// <summary>
        /// Builds the path on every call and creates the folder if it is missing, so the first
        /// saved report also creates the directory tree. The result is a Logs folder under the
        /// user's Documents folder on drive C, then the subfolder name, then binFileName.
        /// </summary>
        public string GetMotorDataFileName()
        {
            // If the variable is unset, userName is null and the concatenation treats it as empty.
            string userName = Environment.GetEnvironmentVariable("username");
            motorDataDrivePath = Path.GetFullPath(@"C:\Users\"+ userName + @"\Documents");

            string projectFolder = motorDataDrivePath + @"\Rotimatic\Logs\"+ rotimaticName;
            if (!Directory.Exists(projectFolder))
            {
                Directory.CreateDirectory(projectFolder);

            }

            return Path.Combine(projectFolder, binFileName);
        }

        /// <summary>
        /// Convenience overloads with a 3000 ms timeout, matching on opcode only.
        /// </summary>
        RotimaticResponse runCmdSync(TItorMessageOpCode cmdToWaitFor)
        {
            return runCmdSync(cmdToWaitFor, 3000);
        }

        /// <summary>
        /// Matches on opcode plus raw byte 1, with the same 3000 ms default.
        /// </summary>
        RotimaticResponse runCmdSync(TItorMessageOpCode cmdToWaitFor, byte firstByteToCompare)
        {
            return runCmdSync(cmdToWaitFor, firstByteToCompare, 3000);
        }

        RotimaticResponse runCmdSync(TItorMessageOpCode cmdToWaitFor,byte firstByteToCompare, byte secondByteToCompare)
        {
            return runCmdSync(cmdToWaitFor, firstByteToCompare, secondByteToCompare, 3000);
        }

        /// <summary>
        /// Polls every 1 ms and returns null on timeout, so callers must check for null. A
        /// matching response is taken: receivedCmd is cleared, so that the next wait needs a new
        /// response.
        /// </summary>
        RotimaticResponse runCmdSync(TItorMessageOpCode cmdToWaitFor, int timeOutInMS)
        {
            DateTime startTime = DateTime.Now;
            while (receivedCmd != cmdToWaitFor)
            {
                Thread.Sleep(1);
                // DoEvents keeps the form's message loop running during the wait, so UI input and
                // marshalled messages are still processed while the caller blocks.
                Application.DoEvents();
                TimeSpan span = DateTime.Now.Subtract(startTime);
                if (span.TotalMilliseconds > timeOutInMS)
                {
                    Console.WriteLine("Response Timeout");
                    return null;
                }
            }
            receivedCmd = 0;
            return receivedRes;
        }

        /// <summary>
        /// Blocks a little longer than timeOutInMS while still pumping UI messages. The do-while
        /// runs at least one 1 ms sleep, even for zero or negative values.
        /// </summary>
        public void waitForTime(int timeOutInMS)
        {
            DateTime startTime = DateTime.Now;
            TimeSpan span;
            do
            {
                Thread.Sleep(1);
                Application.DoEvents();
                span = DateTime.Now.Subtract(startTime);
            } while (!(span.TotalMilliseconds > timeOutInMS));
        }

        /// <summary>
        /// Waits for the opcode and raw byte 1 together. Because || short-circuits, receivedRes is
        /// read only after the opcode matches, so its initial null value is never dereferenced
        /// here. A reply with the right opcode but a different byte is not cleared, and a later
        /// reply can overwrite it.
        /// </summary>
        RotimaticResponse runCmdSync(TItorMessageOpCode cmdToWaitFor, byte firstByteToCompare, int timeOutInMS)
        {
            DateTime startTime = DateTime.Now;
            while ((receivedCmd != cmdToWaitFor) || (receivedRes.getRawDataByte(1) != firstByteToCompare))
            {
                Thread.Sleep(1);
                Application.DoEvents();
                TimeSpan span = DateTime.Now.Subtract(startTime);
                if (span.TotalMilliseconds > timeOutInMS)
                {
                    Console.WriteLine("Response Timeout");
                    return null;
                }
            }
            receivedCmd = 0;
            return receivedRes;
        }

        /// <summary>
        /// Works like the byte overload, but compares a 16-bit field looked up by key instead of a
        /// raw byte.
        /// </summary>
        RotimaticResponse runCmdSync(TItorMessageOpCode cmdToWaitFor, NKey key, UInt16 firstUint16ToCompare, int timeOutInMS)
        {
            DateTime startTime = DateTime.Now;
            while ((receivedCmd != cmdToWaitFor) || (receivedRes.getUInt16Value(key) != firstUint16ToCompare))
            {
                Thread.Sleep(1);
                Application.DoEvents();
                TimeSpan span = DateTime.Now.Subtract(startTime);
                if (span.TotalMilliseconds > timeOutInMS)
                {
                    Console.WriteLine("Response Timeout");
                    return null;
                }
            }
            receivedCmd = 0;
            return receivedRes;
        }


        /// <summary>
        /// Requires the opcode, raw byte 1 and raw byte 2 all to match. For a motor whose id is 3,
        /// for example, a move waits for byte 1 = 3 and byte 2 = 0x05.
        /// </summary>
        RotimaticResponse runCmdSync(TItorMessageOpCode cmdToWaitFor, byte firstByteToCompare, byte secondBytToCompare, int timeOutInMS)
        {
            DateTime startTime = DateTime.Now;
            while ((receivedCmd != cmdToWaitFor) || (receivedRes.getRawDataByte(1) != firstByteToCompare) || (receivedRes.getRawDataByte(2) != secondBytToCompare))
            {
                Thread.Sleep(1);
                Application.DoEvents();
                TimeSpan span = DateTime.Now.Subtract(startTime);
                if (span.TotalMilliseconds > timeOutInMS)
                {
                    Console.WriteLine("Response Timeout");
                    return null;
                }
            }
            receivedCmd = 0;
            return receivedRes;
        }

        /// <summary>
        /// Reads version.txt from the working directory and returns only the text after the last
        /// dot, as an integer; for text with three dot-separated parts, the third part is returned.
        /// Without the file the handshake is sent 0, and non-numeric parts make the Convert calls
        /// throw FormatException.
        /// </summary>
        uint getConsoleVersionNum()
        {
            if (File.Exists(@"version.txt"))
            {
                string versionString = File.ReadAllText(@"version.txt");
                var lList1 = versionString.Split('.').ToList();
                float r = Convert.ToSingle(lList1[0] + "." + lList1[lList1.Count - 1]);
                uint y = Convert.ToUInt32(lList1[lList1.Count - 1]);

                return y;
            }
            return 0;
        }

        /// <summary>
        /// Connects to the first device UsbHelper lists, then attaches handlers and sends the
        /// handshake. Handlers are attached before the handshake so that its reply reaches
        /// fwInfA_DataReceived. Returns null if no connection is made or if the handshake reply
        /// doesn't arrive within 3000 ms.
        /// </summary>
        public RotimaticResponse ConnectToRotimatic()
        {
            fwInfA.ConnectToRotimatic(UsbHelper.GetListOfConnectedRotimatics().FirstOrDefault());

            if (fwInfA.IsConnected())
            {

                attachListners();

                uint cons_ver = getConsoleVersionNum(); // Get from version.Txt
                TItorMessageOpCode moc = fwInfA.InitiateHandshake(cons_ver);

                return runCmdSync(moc);

            }
            return null;
        }

        public RotimaticResponse RequestFlourLevel()
        {

            TItorMessageOpCode moc;
            moc = fwInfA.RequestFlourLevel();
            
            
            return runCmdSync(moc);
        }

        /// <summary>
        /// Reads the calibrated flag first and only prints its state; the response returned is the
        /// second read, of the count-limit key. Both waits match raw byte 1 against the setting key
        /// cast to byte.
        /// </summary>
        public RotimaticResponse GetCalVal(ItorMotor motorId)
        {
            // Starts at the sweeper keys, so a motor not listed below falls back to them.
            TGlobalSettingKey calLimitKey = TGlobalSettingKey.EGSK_SweeperUppercountLimit;
            TGlobalSettingKey sysCalKey = TGlobalSettingKey.EGSK_SysSweeperCalibrate;

            switch (motorId)
            {
                case ItorMotor.ESweeperMotor:
                    calLimitKey = TGlobalSettingKey.EGSK_SweeperUppercountLimit;
                    sysCalKey = TGlobalSettingKey.EGSK_SysSweeperCalibrate;
                    break;
                case ItorMotor.EVTMotor:
                    calLimitKey = TGlobalSettingKey.EGSK_VTUppercountLimit;
                    sysCalKey = TGlobalSettingKey.EGSK_SysVTCalibrate;
                    break;
                case ItorMotor.EKickerMotor:
                    calLimitKey = TGlobalSettingKey.EGSK_KickerUppercountLimit;
                    sysCalKey = TGlobalSettingKey.EGSK_SysKickerCalibrate;
                    break;
                case ItorMotor.EPressMotorHVDC:
                    // The press motor reads a lower-count limit, where the other motors read
                    // upper-count limits.
                    calLimitKey = TGlobalSettingKey.EGSK_PressLowerCountLimit;
                    sysCalKey = TGlobalSettingKey.EGSK_SysPressCalibrate;
                    break;
                default:
                    Console.WriteLine("Invalid motor name");
                    break;
            }

            // An unanswered first read counts as not calibrated.
            RotimaticResponse sysCal = runCmdSync(fwInfA.ReadGlobalSetting(sysCalKey), (byte)sysCalKey);
            if (sysCal != null && sysCal.getIntValue(NKey.gblSettingVal)!=0)
            {
                Console.WriteLine("True");
            }
            else
            {
                Console.WriteLine("False");
            }

            return runCmdSync(fwInfA.ReadGlobalSetting(calLimitKey), (byte)calLimitKey);
        }

        public RotimaticResponse togglePower()
        {

            TItorMessageOpCode moc;
            moc = fwInfA.TogglePower();

            return runCmdSync(moc);
        }

        public RotimaticResponse getsettings(TGlobalSettingKey akey)
        {

            TItorMessageOpCode moc;
            moc = fwInfA.ReadGlobalSetting(akey);


            return runCmdSync(moc);
        }
        
        
        public RotimaticResponse GetSensorStatus()
        {
            
            TItorMessageOpCode moc;
            moc = fwInfA.RequestSensorStatus();
            return runCmdSync(moc);
        }

        public RotimaticResponse GetButtonStatus()
        {

            TItorMessageOpCode moc;
            moc = fwInfA.RequestButtonStatus();
            return runCmdSync(moc);
        }

        public RotimaticResponse GetRmsMac()
        {
            TItorMessageOpCode moc;

            moc = fwInfA.RequestRmsInfo(TRmsParam.ERmsParamMAC);
            return runCmdSync(moc);
        }

        public RotimaticResponse GetRmsRssi()
        {
            TItorMessageOpCode moc;

            moc = fwInfA.RequestRmsInfo(TRmsParam.ERmsParamRssi);
            return runCmdSync(moc);
        }

        public RotimaticResponse GetrmsFwVersion()
        {
            TItorMessageOpCode moc;
            moc = fwInfA.RequestRmsInfo(TRmsParam.ERmsParamFWVersion);
            return runCmdSync(moc);
        }

        public RotimaticResponse GetrmsAWSConnect()
        {
            TItorMessageOpCode moc;

            moc = fwInfA.RequestRmsInfo(TRmsParam.ERmsParamAWSConnect);
            return runCmdSync(moc);
        }

        public RotimaticResponse GetSystemState()
        {

            TItorMessageOpCode moc;
            moc = fwInfA.RequestSystemState();
            return runCmdSync(moc);
        }

        public RotimaticResponse GetServerIpPort()
        {
            TItorMessageOpCode moc;

            moc = fwInfA.RequestRmsInfo(TRmsParam.ERmsParamServer);
            return runCmdSync(moc);
        }

        public RotimaticResponse GetRmsFlag()
        {
            TItorMessageOpCode moc;

            moc = fwInfA.RequestRmsInfo(TRmsParam.ERmsParamCflags);
            return runCmdSync(moc);
        }

        public RotimaticResponse GetCheckSum(TCheckSum checksum)
        {
            TItorMessageOpCode moc;
            moc = fwInfA.RequestCheckSum(checksum);
            return runCmdSync(moc);
        }

        public RotimaticResponse MoveMotorToPosition(ItorMotor motor, UInt32 aPosition, int timeout)
        {
            TItorMessageOpCode moc = fwInfA.MoveMotorToPosition(motor, aPosition);

            // Uses the caller's timeout. The wait needs raw byte 1 to equal the motor id and byte
            // 2 to equal 0x05.
            return runCmdSync(moc, (byte)motor, 0x05, timeout);
        }

        public RotimaticResponse MoveMotor(ItorMotor motor, TMotorDirection dir, int timeout)
        {
            TItorMessageOpCode moc = fwInfA.MoveMotor(motor, dir);


            // The roller's reply is matched on a second byte of 0x01 instead of 0x05. The overload
            // below makes the same split with the 3000 ms default.
            if (motor == ItorMotor.ERollerMotor)
            {
                return runCmdSync(moc, (byte)motor, 0x01, timeout);
            }
            else
            {
                return runCmdSync(moc, (byte)motor, 0x05, timeout);
            }
        }

        public RotimaticResponse MoveMotor(ItorMotor motor, TMotorDirection dir)
        {
            TItorMessageOpCode moc = fwInfA.MoveMotor(motor, dir);


            if (motor == ItorMotor.ERollerMotor)
            {
                return runCmdSync(moc, (byte)motor, (byte)0x01);
            }
            else
            {
                return runCmdSync(moc, (byte)motor, (byte)0x05);
            }
        }

        public RotimaticResponse MoveMotor(ItorMotor motor, TKneaderSpeed knSpeed, int knRunTime)
        {
            TItorMessageOpCode moc = fwInfA.MoveMotor(motor, knSpeed, knRunTime);

            // Kneader runs are matched on opcode only, so any reply with that opcode ends the
            // wait.
            return runCmdSync(moc);
        }

        public RotimaticResponse StopMotorKneader()
        {
            TItorMessageOpCode moc = fwInfA.StopMotorKneadder();

            return runCmdSync(moc);
        }

        /// <summary>
        /// Only sends the command and returns without waiting for any reply.
        /// </summary>
        public void KneaderStop()
        {
             fwInfA.StopKneader();
        }

        /// <summary>
        /// Also returns without waiting, so nothing confirms that the speed was applied.
        /// </summary>
        public void KneaderMove(TKneaderSpeed knSpeed)
        {
            fwInfA.MoveKneader(knSpeed);
        }

        public RotimaticResponse StopMotor(ItorMotor motor)
        {
            TItorMessageOpCode moc = fwInfA.StopMotor(motor);

            // Uses the 3000 ms three-value wait, with 0x05 as the second byte for every motor, the
            // roller included.
            return runCmdSync(moc, (byte)motor, (byte)0x05);
        }

        public RotimaticResponse RequestTempInfo()
        {
            TItorMessageOpCode moc = fwInfA.RequestTemperature();
            return runCmdSync(moc);
        }

        public RotimaticResponse RequestPositionInfo()
        {
            TItorMessageOpCode moc = fwInfA.RequestPosition();
            return runCmdSync(moc);
        }

        public RotimaticResponse RequestMotorLogs(UInt32 log)
        {
            TItorMessageOpCode moc = fwInfA.RequestMotorLogs(log);
            // Only 100 ms is allowed here, so a slower reply makes this return null.
            return runCmdSync(moc, 100);
        }

        public RotimaticResponse RequestRpmInfo()
        {
            TItorMessageOpCode moc = fwInfA.RequestRpm();
            return runCmdSync(moc);
        }

        public RotimaticResponse RequestDirInfo()
        {
            TItorMessageOpCode moc = fwInfA.RequestRpm();
            return runCmdSync(moc);
        }

        public RotimaticResponse SetTempHeater(float PrTop, float PrBtm, float RsTop, float RsBtm, byte PrTopOn, byte PrBtmOn, byte RsTopOn, byte RsBtmOn)
        {
            TItorMessageOpCode moc = fwInfA.SetTempHeater(PrTop, PrBtm, RsTop, RsBtm, PrTopOn, PrBtmOn, RsTopOn, RsBtmOn);
            return runCmdSync(moc);
        }

        public RotimaticResponse SetHeater(TTemperatureSensor heater, Boolean onOff)
        {
            return runCmdSync(fwInfA.TemperatureControlEnabled(heater, onOff));
        }

        public RotimaticResponse GetWarmingUpStatus()
        {

            TItorMessageOpCode moc;
            moc = fwInfA.GetWarmingUpStatus();
            return runCmdSync(moc);
        }

        public RotimaticResponse ResetPressCalibration()
        {
            TItorMessageOpCode moc = fwInfA.ResetPressCalibration();
            return runCmdSync(moc);
        }

        public RotimaticResponse ResetVtCalibration()
        {
            TItorMessageOpCode moc = fwInfA.ResetVtCalibration();
            return runCmdSync(moc);
        }

        public RotimaticResponse PressMotorReliTest(int aNumberOfFlMotorcycles, Boolean startStop)
        {
            // The timeout grows with the cycle count at 16 000 ms per cycle, so 5 cycles allow 80
            // 000 ms. Above 134 217 cycles the int product wraps negative in an unchecked context,
            // and the wait then returns null at its first check.
            return runCmdSync(fwInfA.DoPressMotorTest(aNumberOfFlMotorcycles, startStop), aNumberOfFlMotorcycles * 16 * 1000);

        }

        public RotimaticResponse SetFan(bool state)
        {
            TItorMessageOpCode moc = fwInfA.FanBackControl(state);

            return runCmdSync(moc);
        }

        public RotimaticResponse ApplyGlobalSetting(TGlobalSettingKey aKey, int val, bool writeToEEPROM)
        {
            return runCmdSync(fwInfA.ApplyGlobalSetting(aKey, val, writeToEEPROM));
        }
        public RotimaticResponse SetSerialAndName(int aSerial, string aString)
        {
            return runCmdSync(fwInfA.WriteSerialNumber(aSerial,aString));
        }

        public RotimaticResponse AssignHWID(string aString )
        {
            // Hardware id assignment gets 5000 ms instead of the 3000 ms default.
            return runCmdSync(fwInfA.assignMachineHwID(aString),5000);
        }

        public RotimaticResponse SetLoadCellFactor(float calFactor)
        {
            return runCmdSync(fwInfA.AdptiveSendLoadCellSensitivity(calFactor));
        }

        public RotimaticResponse SetCalFactor(float calFactor)
        {
            return runCmdSync(fwInfA.SetAdptiveCalFactor(calFactor));
        }

        public RotimaticResponse RunCalFactorTest()
        {
            // The cal factor test is allowed 150 000 ms, that is 150 s.
            return runCmdSync(fwInfA.RunCalFactorTest(), 150000);
        }

        public RotimaticResponse SetFlourLevelLimits(int full, int empty)
        {
            return runCmdSync(fwInfA.SetFlourLevelLimits(full, empty));
        }

        public RotimaticResponse CalibrateMotor(ItorMotor aMotor)
        {
            // Calibration waits up to 50 000 ms for a reply whose raw byte 1 is the motor id.
            return runCmdSync(fwInfA.CalibrateMotor(aMotor), (byte)aMotor, 50000);
        }

        public RotimaticResponse ResetEeprom()
        {
            return runCmdSync(fwInfA.ResetEEPROMToDefault());
        }

        public RotimaticResponse DispenseWater(int waterDispenseTimeMs)
        {
            // Each dispense cycle gets a fixed 30 000 ms wait, whatever amount or time is
            // requested.
            return runCmdSync(fwInfA.BeginWaterDispenseCycle(waterDispenseTimeMs), 30000);
        }

        public RotimaticResponse DispenseFlour(int flourDispenseCompartment)
        {
            return runCmdSync(fwInfA.BeginFlourDispenseCycle(flourDispenseCompartment),  30000);
        }

        public RotimaticResponse DispenseOil(int oilDispenseTime)
        {
            return runCmdSync(fwInfA.BeginOilDispenseCycle(oilDispenseTime),  30000);
        }

        public RotimaticResponse CleanTube(TLiquidTube tubeId, byte cmd, UInt16 onTime, UInt16 offTime)
        {
            // The wait ends only on a reply that carries the tube id in byte 1 and the sent cmd
            // byte in byte 2.
            return runCmdSync(fwInfA.CleanTube(tubeId, cmd, onTime, offTime), (byte)tubeId, cmd, 30000);
        }

        public RotimaticResponse SetGlobalSetting(TGlobalSettingKey aKey, int val, bool writeToEEPROM)
        {
            return runCmdSync(fwInfA.ChangeGlobalSetting(aKey,val,writeToEEPROM));
        }

        public RotimaticResponse SetRecipeSetting(TGlobalSettingKey aKey, int val, bool writeToEEPROM)
        {
            // Recipe settings go through the same global-setting call; there is no separate recipe
            // request.
            return SetGlobalSetting(aKey, val, writeToEEPROM);
        }

        /// <summary>
        /// Closing the writer also closes its stream. Clearing MotorDataFileName makes
        /// InitMotorData reopen the file on the next saved report. enableMotorDataSave is not
        /// reset, so saving stays on if it was on.
        /// </summary>
        public void DisconnectFromRotimatic()
        {
            fwInfA.Disconnect();
            if (bw != null)
            {
                bw.Close();
                bw = null;
                fileStreamWrite = null;
                MotorDataFileName = null;
            }
        }

    }
}
