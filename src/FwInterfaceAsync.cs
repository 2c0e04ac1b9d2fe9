using System;
using System.IO;
using System.Security;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Script.Serialization;
using Microsoft.Win32;

using System.Windows.Forms;
using System.Timers;
using System.Data;

using Keithley.Keithley2200.Interop;
using HidLibrary;


namespace iTor11QALibrary
{
    /// <summary>
    /// Instances keep their own handshake flag, event subscriptions and pending dataset request,
    /// but all of them read and write through the one static _device, so a Disconnect or a device
    /// removal seen by one instance also leaves the others without a device.
    /// </summary>
    public class FwInterfaceAsync
    {
        #region Delegates
        /// <summary>
        /// Receives the report bytes as HidLibrary delivers them, with the opcode at index 0.
        /// </summary>
        public delegate void RawDataReceivedHandler(byte[] reportData);
        /// <summary>
        /// The response may be null: parseResponseAndNotify passes null for the handshake-complete
        /// opcode, for RMS parameters it does not list and for opcodes it treats as log messages.
        /// </summary>
        public delegate void DataReceivedHandler(RotimaticResponse fwResponse);
        /// <summary>
        /// Receives the 64 bytes that followed the leading report-id byte of the written buffer, so
        /// index 0 holds the opcode, as in received reports.
        /// </summary>
        public delegate void DataSentHandler(byte[] reportData);
        public delegate void DeviceAttachedHandler();
        public delegate void DeviceRemovedHandler();
        /// <summary>
        /// logLevel is the report's second byte cast to TLogLevel; logMessage is the text built by
        /// parseLogMessageAndNotify.
        /// </summary>
        public delegate void LogReceivedHandler(TLogLevel logLevel, string logMessage);
        #endregion

        /// <summary>
        /// Passed as the salt to SaltedHash.Verify when ParseJsonFile checks the hash stored in
        /// permissions.json, so the file's hash must have been produced with this same value.
        /// </summary>
        private const string SaltInEncryption = "SALT_PLACEHOLDER";
        #region Event Declaration
        /// <summary>
        /// When uiForm is set, this event is posted with BeginInvoke; otherwise its handlers run on
        /// the thread that delivered the report. _device_Removed sets it to null.
        /// </summary>
        public event RawDataReceivedHandler DataReceivedRaw;
        /// <summary>
        /// Raised only by parseResponseAndNotify, which OnReport calls only when neither a raw
        /// handler nor a pending dataset request claims the report.
        /// </summary>
        public event DataReceivedHandler DataReceived;
        /// <summary>
        /// Raised for ELogCommand reports and for any opcode that parseResponseAndNotify does not
        /// recognise, even when the resulting message text is empty.
        /// </summary>
        public event LogReceivedHandler LogReceived;
        /// <summary>
        /// Raised after each write to the device; commands dropped before the handshake do not
        /// raise it.
        /// </summary>
        public event DataSentHandler DataSent;
        /// <summary>
        /// DeviceAttached and DeviceRemoved are raised synchronously with Invoke when uiForm is
        /// set, so the notifying thread waits until the UI handler returns.
        /// </summary>
        public event DeviceAttachedHandler DeviceAttached;
        public event DeviceRemovedHandler DeviceRemoved;
        #endregion

        #region Class members
        /// <summary>
        /// Static, so every instance shares it; null means disconnected and stops OnReport from
        /// queuing further reads.
        /// </summary>
        private static HidDevice _device = null;
        /// <summary>
        /// When non-null, events are marshaled onto this form's thread, and BeginInvoke and Invoke
        /// need the form's window handle to exist.
        /// </summary>
        private Form uiForm = null;
        /// <summary>
        /// Set by OnReport when an EConnectHandshakeComplete report arrives, and cleared by
        /// Disconnect and by device removal; while it is false, SendDataToDevice discards most
        /// commands.
        /// </summary>
        private bool isHandshakeDone = false;
        /// <summary>
        /// Number of 16-bit values doProcessExpectedResultData reads from each report, one per
        /// min/max column after "Measurement Type"; DoRotiMaking also uses it as the largest roti
        /// count it accepts.
        /// </summary>
        public const int EXPECTED_MEASUREMENT_DATAITEMS = 20;
        /// <summary>
        /// Matches the ten value columns that follow "Measurement Type" in ActualValuesColNames.
        /// </summary>
        public const int ACTUAL_MEASUREMENT_DATAITEMS = 10;
        public const int N_SETTING_HIST_ENTRY = 18;
        // Values expected test results
        public static string[] ExpectedValuesColNames = {
                                                    "Measurement Type", 					// 0
                                                    "subAssemblyTime(min)",                 // 1
                                                    "subAssemblyTime(max)",	                // 2
                                                    "peakCurr(min)",         				// 3
                                                    "peakCurr(max)",             			// 4
                                                    "avgCurr(min)",	                        // 5
                                                    "avgCurr(max)",				            // 6
                                                    "cycleTime(min)",                       // 7
                                                    "cycleTime(max)",                       // 8
                                                    "avgRpm(min)",				            // 9
                                                    "avgRpm(max)",				            // 10
                                                    "encCount(min)",                        // 11
                                                    "encCount(max)",                        // 12
                                                    "maxTemp(min)",				// 13
                                                    "maxTemp(max)",                     // 14
                                                    "minTemp(min)",               //15
                                                    "minTemp(max)",              //16
                                                    "data1(min)",            //17
                                                    "data1(max)",            //18
                                                    "data2(min)",            //19
                                                    "data2(max)"
                                                };

        // Values measurement test results
        public static string[] ActualValuesColNames = {
                                                    "Measurement Type", 					// 0
                                                    "subAssemblyTime",                 // 1
                                                    "peakCurr",
                                                    "avgCurr",
                                                    "cycleTime",
                                                    "avgRpm",
                                                    "encCount",
                                                    "maxTemp",
                                                    "minTemp",
                                                    "data1",
                                                    "data2",
                                                };

        // Expected result dataset private variables
        private DataTable expectedResults;
        /// <summary>
        /// Test case from the latest RequestExpectedMeasurementDataset call, handed back unchanged
        /// to the dataset callback.
        /// </summary>
        private TTestCase currentTestCase;
        /// <summary>
        /// Non-null only between a RequestExpectedMeasurementDataset call that passes a callback
        /// and the report that completes the dataset. While it is set, OnReport sends
        /// EReadExpectedMeasurementDataset reports to doProcessExpectedResultData instead of to the
        /// event listeners.
        /// </summary>
        private MeasurementDatasetAvailableCallback dataReportReadyCallback = null;
        /// <summary>
        /// expectedResults holds one row per received report, in string-typed columns named by
        /// ExpectedValuesColNames.
        /// </summary>
        public delegate void MeasurementDatasetAvailableCallback(TTestCase aCase, DataTable expectedResults);
        #endregion

        #region Public methods
        /// <summary>
        /// Use this constructor so that every event and the dataset callback run on the form's
        /// thread.
        /// </summary>
        public FwInterfaceAsync(Form uiForm)
        {
            this.uiForm = uiForm;
        }
        /// <summary>
        /// Without a form, events and the dataset callback run directly on the thread that
        /// delivered the report or the removal notice.
        /// </summary>
        public FwInterfaceAsync()
        {
            isHandshakeDone = false;
        }

        /// <summary>
        /// Closing and nulling the shared device makes the next OnReport return early without
        /// queuing a read, which ends the read loop. The handshake must be repeated after
        /// reconnecting.
        /// </summary>
        public void Disconnect()
        {
            if (_device != null)
            {
                _device.CloseDevice();
                _device = null;
            }
            isHandshakeDone = false;
        }

        /// <summary>
        /// The order matters: the device is opened before the first ReadReport is queued, and that
        /// read starts the loop that OnReport keeps alive by queuing the next one. isHandshakeDone
        /// is not reset here, so InitiateHandshake should be the next call. A null argument only
        /// clears the shared reference.
        /// </summary>
        public void ConnectToRotimatic(HidDevice aDevice)
        {
            _device = aDevice;
            if (_device != null)
            {
                _device.OpenDevice();
                _device.ReadReport(OnReport);
                _device.Inserted += _device_Inserted;
                _device.Removed += _device_Removed;
                _device.MonitorDeviceEvents = true;
            }
        }
        #endregion

        /// <summary>
        /// Both checks are needed: the shared reference is null after Disconnect or removal, and
        /// HidLibrary's IsConnected can turn false while the reference still exists.
        /// </summary>
        public bool IsConnected()
        {
            return _device != null && _device.IsConnected;
        }

        public Boolean IsHandshakeDone()
        {
            return isHandshakeDone;
        }

        #region Private methods

        /// <summary>
        /// Called by HidLibrary's device monitoring. The shared device and the handshake flag are
        /// reset only after the DeviceRemoved handlers return, because both branches call them
        /// synchronously. After that, OnReport stops queuing reads because _device is null.
        /// </summary>
        private void _device_Removed()
        {
            if (DeviceRemoved != null)
            {
                if (uiForm != null)
                {
                    uiForm.Invoke(DeviceRemoved);
                }
                else
                {
                    DeviceRemoved();
                }
                // These handlers are cleared only when a DeviceRemoved handler is subscribed.
                // DataReceived and LogReceived subscriptions are kept.
                DeviceAttached = null;
                DataReceivedRaw = null;
                DataSent = null;
            }
            _device = null;
            isHandshakeDone = false;
        }
        /// <summary>
        /// Only forwards the notification. It does not reopen the device or queue a read, so a
        /// reconnection still needs ConnectToRotimatic and a new handshake.
        /// </summary>
        private void _device_Inserted()
        {
            if (DeviceAttached != null)
            {
                if (uiForm != null)
                {
                    uiForm.Invoke(DeviceAttached);
                }
                else
                {
                    DeviceAttached();
                }
            }
        }

        /// <summary>
        /// data must hold a report-id byte at index 0, followed by at least 64 payload bytes with
        /// the opcode at index 1, as the opcode check and the copy loop assume; _device must be
        /// set.
        /// </summary>
        private void SendDataToDevice(byte[] data)
        {
            // Commands dropped here raise no DataSent event and no error, so callers cannot tell
            // that nothing was written.
            if ((isHandshakeDone == false) && (data[1] != (byte)TItorMessageOpCode.EConnectHandshakeInit)
                && (data[1] != (byte)TItorMessageOpCode.ELogCommand))
            {
                /*Don't send any other command except Handshake init command. MCU dump is happening in Idle sate.*/
                return;
            }
            _device.Write(data);
            // Copying bytes 1 to 64 removes the report-id byte and gives DataSent listeners the
            // same layout as received reports. A buffer shorter than 65 bytes throws
            // IndexOutOfRangeException here, after the write has already happened.
            byte[] sentData = new byte[64];
            for (int i = 0; i < 64; i++)
            {
                sentData[i] = data[i + 1];
            }
            invokeDataSentListners(sentData);
        }

        /// <summary>
        /// BeginInvoke posts the call and returns, so the send path never waits for the UI; without
        /// a form, the handlers run synchronously on the sender's thread.
        /// </summary>
        private void invokeDataSentListners(byte[] data)
        {

            if (DataSent != null)
            {
                /*To call the receive packet handler back in the main UI thread, call BeginInvoke.*/
                if (uiForm != null)
                {
                    uiForm.BeginInvoke(DataSent, new object[] { data });
                }
                else
                {
                    DataSent(data);
                }
            }
        }
       
        /// <summary>
        /// Callback for each HidLibrary read. It handles one report and then queues the next read,
        /// which keeps the read loop going for as long as the device stays connected.
        /// </summary>
        private void OnReport(HidReport report)
        {
            // Received reports carry no report id: the opcode is Data[0]. Reports that arrive
            // after disconnection return here before the next read is queued.
            if (!IsConnected())
            {
                return;
            }
            
            // The flag is set before the report is routed, so by the time any handler sees this
            // report, commands are no longer dropped.
            if ((byte)TItorMessageOpCode.EConnectHandshakeComplete == report.Data[0])
            {
                isHandshakeDone = true;
            }
            // Only one consumer gets each report. A pending expected-dataset request takes
            // priority, then the raw listener, then the parsed listener. Subscribing to
            // DataReceivedRaw therefore stops DataReceived and LogReceived from firing. A report
            // whose first byte is 0x00 goes to none of them.
            if (report.Data[0] == 0x00)
            {
            }
            else if (dataReportReadyCallback != null && (byte)TItorMessageOpCode.EReadExpectedMeasurementDataset == report.Data[0])
            {
                // Process data read from target for expected measurement dataset request command
                doProcessExpectedResultData(report.Data);
            }
            else if (DataReceivedRaw != null)
            {
                /*To call the receive packet handler back in the main UI thread, call BeginInvoke.*/
                if (uiForm != null)
                {
                    // BeginInvoke needs the form's window handle. Before the handle exists, the
                    // report is not delivered and a message box is shown instead, while reading
                    // continues.
                    if (uiForm.IsHandleCreated)
                        uiForm.BeginInvoke(DataReceivedRaw, new object[] { report.Data });
                    else
                        MessageBox.Show("Handle was not created");
                }
                else
                {
                    DataReceivedRaw(report.Data);
                }
            }
            else if (DataReceived != null)
            {
                parseResponseAndNotify(report.Data);
            }

            // The static field is read once into a local, so a Disconnect on another thread
            // between the check and ReadReport cannot make this call dereference null.
            HidDevice device = _device;
            if ((device != null) && (device.IsConnected))
            {
                // Without this call to queue the next read, no further reports would be received.
                device.ReadReport(OnReport);
            }
        }
        
        /// <summary>
        /// Chooses a parse map from the opcode in data[0] and wraps the report in a
        /// RotimaticResponse. ELogCommand goes only to the log path and returns. Any unlisted
        /// opcode goes to the log path and is then also raised as DataReceived with a null
        /// response, as is EConnectHandshakeComplete. Several opcodes share a map: ESetTemp and
        /// ETemperatureControl both use tempCtrlStatus, and the dispense, reset and stop
        /// acknowledgements use dummy.
        /// </summary>
        private void parseResponseAndNotify(Byte[] data)
        {
            RotimaticResponse response = null;
            switch ((TItorMessageOpCode)data[0])
            {
                case TItorMessageOpCode.ESystemInitPacketWithVersionAndSerial:
                    response = new RotimaticResponse(data, RotimaticCmdParseMaps.pmInitCmd);
                    break;
                case TItorMessageOpCode.ESensorStatus:
                    response = new RotimaticResponse(data, RotimaticCmdParseMaps.pmFSensorStatus);
                    break;
                case TItorMessageOpCode.ETouchButtonsStatus:
                    response = new RotimaticResponse(data, RotimaticCmdParseMaps.touchButtonStatus);
                    break;
                case TItorMessageOpCode.ELogCommand:
                    parseLogMessageAndNotify(data);
                    return;
                case TItorMessageOpCode.EGetTempInfo:
                    response = new RotimaticResponse(data, RotimaticCmdParseMaps.pmTempInfo);
                    break;
                case TItorMessageOpCode.EDcMotorEncoderRead:
                    response = new RotimaticResponse(data, RotimaticCmdParseMaps.pmPositionInfo);
                    break;
                case TItorMessageOpCode.EDcMotorRpmRead:
                    response = new RotimaticResponse(data, RotimaticCmdParseMaps.pmRpmInfo);
                    break;
                case TItorMessageOpCode.EGlobalSettingRead:
                    response = new RotimaticResponse(data, RotimaticCmdParseMaps.gblSettingRead);
                    break;
                case TItorMessageOpCode.ESetTemp:
                    response = new RotimaticResponse(data, RotimaticCmdParseMaps.tempCtrlStatus);
                    break;
                case TItorMessageOpCode.EWriteSerialNumber:
                    response = new RotimaticResponse(data, RotimaticCmdParseMaps.setSerAndName);
                    break;
                case TItorMessageOpCode.ESetRevInfo:
                    response = new RotimaticResponse(data, RotimaticCmdParseMaps.assignHwID);
                    break;
                case TItorMessageOpCode.ESaveLoadCellSensitivity:
                    response = new RotimaticResponse(data, RotimaticCmdParseMaps.setLoadCellFactor);
                    break;
                case TItorMessageOpCode.ESaveAdaptiveCalFactor:
                    response = new RotimaticResponse(data, RotimaticCmdParseMaps.setCalFactor);
                    break;
                case TItorMessageOpCode.ETemperatureControl:
                    response = new RotimaticResponse(data, RotimaticCmdParseMaps.tempCtrlStatus);
                    break;
                case TItorMessageOpCode.EFanControl:
                    response = new RotimaticResponse(data, RotimaticCmdParseMaps.fanCtrl);
                    break;
                case TItorMessageOpCode.EMotorMoveToPosition:
                    response = new RotimaticResponse(data, RotimaticCmdParseMaps.motorPosMov);
                    break;
                case TItorMessageOpCode.EmotorMove:
                    response = new RotimaticResponse(data, RotimaticCmdParseMaps.motorMove);
                    break;
                case TItorMessageOpCode.EKneaderMove:
                    response = new RotimaticResponse(data, RotimaticCmdParseMaps.motorMoveKneader);
                    break;
                case TItorMessageOpCode.EKneaderStop:
                    response = new RotimaticResponse(data, RotimaticCmdParseMaps.dummy);
                    break;
                case TItorMessageOpCode.ECycleWaterDispense:
                    response = new RotimaticResponse(data, RotimaticCmdParseMaps.dummy);
                    break;
                case TItorMessageOpCode.ECycleOilDispense:
                    response = new RotimaticResponse(data, RotimaticCmdParseMaps.dummy);
                    break;
                case TItorMessageOpCode.ECycleFlourDispense:
                    response = new RotimaticResponse(data, RotimaticCmdParseMaps.dummy);
                    break;
                case TItorMessageOpCode.EMotorStop:
                    response = new RotimaticResponse(data, RotimaticCmdParseMaps.motorStop);
                    break;
                case TItorMessageOpCode.EDcMotorCaibrate:
                    response = new RotimaticResponse(data, RotimaticCmdParseMaps.calibrateMotor);
                    break;
                case TItorMessageOpCode.EGlobalSettingUpdate:
                    response = new RotimaticResponse(data, RotimaticCmdParseMaps.gblSettingUpdate);
                    break;
                case TItorMessageOpCode.ESettingsResetToDefault:
                    response = new RotimaticResponse(data, RotimaticCmdParseMaps.dummy);
                    break;
                case TItorMessageOpCode.EFirmwareSystemInfo:
                    response = new RotimaticResponse(data, RotimaticCmdParseMaps.systemStatus);
                    break;
                case TItorMessageOpCode.ELoggingEnDisCom:
                    response = new RotimaticResponse(data, RotimaticCmdParseMaps.motorlogctrl);
                    break;
                case TItorMessageOpCode.ELogAdaptiveKneadingData:
                    response = new RotimaticResponse(data, RotimaticCmdParseMaps.kneaderadaptivedata);
                    break;
                case TItorMessageOpCode.ECleanTube:
                    response = new RotimaticResponse(data, RotimaticCmdParseMaps.cleanTubeStatus);
                    break;
                case TItorMessageOpCode.ERmsGetParam:
                    // RMS replies carry the parameter id in data[1], the same byte that
                    // RequestRmsInfo sends; an id not listed here leaves response null.
                    switch ((TRmsParam)data[1])
                    {
                        case TRmsParam.ERmsParamServer:
                            response = new RotimaticResponse(data, RotimaticCmdParseMaps.server);
                            break;
                        case TRmsParam.ERmsParamCflags:
                            response = new RotimaticResponse(data, RotimaticCmdParseMaps.flag);
                            break;
                        case TRmsParam.ERmsParamMAC:
                            response = new RotimaticResponse(data, RotimaticCmdParseMaps.mac);
                            break;
                        case TRmsParam.ERmsParamRssi:
                            response = new RotimaticResponse(data, RotimaticCmdParseMaps.rssi);
                            break;
                        case TRmsParam.ERmsParamFWVersion:
                            response = new RotimaticResponse(data, RotimaticCmdParseMaps.rmsfwversion);
                            break;
                        case TRmsParam.ERmsParamAWSConnect:
                            response = new RotimaticResponse(data, RotimaticCmdParseMaps.rmsawsconnect);
                            break;

                    }
                    break;
                case TItorMessageOpCode.ECheckSum:
                    response = new RotimaticResponse(data, RotimaticCmdParseMaps.checksum);
                    break;
                case TItorMessageOpCode.EItorSystemStates:
                    response = new RotimaticResponse(data, RotimaticCmdParseMaps.itorsystemstate);
                    break;
                case TItorMessageOpCode.ERateControlData:
                    response = new RotimaticResponse(data, RotimaticCmdParseMaps.motordata);
                    break;
                case TItorMessageOpCode.EMotorCtrlData:
                    response = new RotimaticResponse(data, RotimaticCmdParseMaps.motorctrldata);
                    break;
                case TItorMessageOpCode.ESaveFlourLevelLimits:
                    response = new RotimaticResponse(data, RotimaticCmdParseMaps.flourcalibrationlevellimits);
                    break;
                case TItorMessageOpCode.EWarmingUpStatus:
                    response = new RotimaticResponse(data, RotimaticCmdParseMaps.warmingupstatus);
                    break;
                case TItorMessageOpCode.EResetPressCalibration:
                case TItorMessageOpCode.EResetVtCalibration:
                    response = new RotimaticResponse(data, RotimaticCmdParseMaps.dummy);
                    break;
                case TItorMessageOpCode.EStopSelfTest:
                    response = new RotimaticResponse(data, RotimaticCmdParseMaps.dummy);
                    break;
                case TItorMessageOpCode.ESystemImmediateStop:
                    response = new RotimaticResponse(data, RotimaticCmdParseMaps.EPowerToggle);
                    break;
                case TItorMessageOpCode.EConnectHandshakeComplete:
                    break;
                default:
                    parseLogMessageAndNotify(data);
                    break;
            }

            // DataReceived is non-null here because OnReport calls this method only after checking
            // it. The response is posted as built, including null.
            if (uiForm != null)
            {
                if (uiForm.IsHandleCreated)
                    uiForm.BeginInvoke(DataReceived, new object[] { response });
                else
                    MessageBox.Show("Handle was not created");
            }
            else
            {
                DataReceived(response);
            }
        }


        /// <summary>
        /// Reads the level from reportData[1] and the payload type from reportData[2]; the payload
        /// starts at index 3. Int and float messages become the level byte in decimal, a comma and
        /// the value, so level 2 with integer 150 gives "2, 150". String payloads are the ASCII
        /// bytes from index 3 up to the first zero, stopping after index 63, so they hold at most
        /// 61 characters. An unknown type yields an empty message that is still raised.
        /// </summary>
        private void parseLogMessageAndNotify(Byte[] reportData)
        {
            string logString = "";
            TLogLevel logLevel = (TLogLevel)reportData[1];
            TLogDataType dataType = (TLogDataType)reportData[2];
            if (dataType == TLogDataType.ELogDataTypeInt)
            {
                int value = FwUtility.ConvertToInt(reportData, 3);
                logString = reportData[1] + ", " + value; ;
            }
            else if (dataType == TLogDataType.ELogDataTypeFloat)
            {
                float value = FwUtility.ConvertToFloat(reportData, 3);
                logString = reportData[1] + ", " + value; ;
            }
            else if (dataType == TLogDataType.ELogDataTypeStr)
            {
                int length = 0;
                for (int i = 3; i < 64; i++)
                {
                    if (reportData[i] == 0)
                    {
                        break;
                    }
                    length++;
                }
                logString = Encoding.ASCII.GetString(reportData, 3, length);
            }
          
            else if (dataType == TLogDataType.ELogDataTypeFormattedStr)
            {
                // Formatted strings are copied the same way as plain strings, and no arguments are
                // substituted into them.
                int length = 0;
               
                //Search for 0 to determine string length
                int i = 3;
                for (i = 3; i < 64; i++)
                {
                    if (reportData[i] == 0)
                    {
                        break;
                    }
                    length++;
                }
                String formatString = Encoding.ASCII.GetString(reportData, 3, length);
                logString += formatString;
            }

            // The text is built even when LogReceived has no subscriber, and is then discarded
            // here.
            if (LogReceived == null)
            {
                return;
            }
            if (uiForm != null)
            {
                if (uiForm.IsHandleCreated)
                    uiForm.BeginInvoke(LogReceived, new object[] { logLevel, logString });
                else
                    MessageBox.Show("Handle was not created");
            }
            else
            {
                LogReceived(logLevel, logString);
            }
        }
        #endregion

        #region Fw Functions
        #region Init
        /// <summary>
        /// Builds five argument bytes: the four bytes of consoleVersionInfo in BitConverter order,
        /// then a byte fixed at 1. On a little-endian host, 0x00010203 becomes 03 02 01 00 01. The
        /// method returns the opcode of the reply to wait for, not the opcode it sends.
        /// </summary>
        public TItorMessageOpCode InitiateHandshake(uint consoleVersionInfo)
        {
            byte[] cmdArgs = new byte[1 + System.BitConverter.GetBytes(consoleVersionInfo).Length];
            System.BitConverter.GetBytes(consoleVersionInfo).CopyTo(cmdArgs, 0);
            cmdArgs[4] = 1;
            // ESystemInitCommandPacket
            ProtocolPacket initCmd = new ProtocolPacket(TItorMessageOpCode.EConnectHandshakeInit, cmdArgs);
            // This is one of the two opcodes that SendDataToDevice lets through before the
            // handshake completes.
            SendDataToDevice(initCmd.getPacketBinary());
            return TItorMessageOpCode.ESystemInitPacketWithVersionAndSerial;
        }
        #endregion

        #region Motors
        /// <summary>
        /// Sends the motor and the direction as one byte each. Like the other Move and Request
        /// methods, it returns the opcode whose reply parseResponseAndNotify will parse.
        /// </summary>
        public TItorMessageOpCode MoveMotor(ItorMotor aMotor, TMotorDirection aMotorDirection)
        {
            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.EmotorMove, (byte)aMotor, (byte)aMotorDirection);
            SendDataToDevice(cmd.getPacketBinary());
            return TItorMessageOpCode.EmotorMove;
        }

        /// <summary>
        /// Starts the kneader at knSpeed, blocks the calling thread for knRunTime milliseconds,
        /// then sends the stop command; aMotor does not affect either packet. When called on the UI
        /// thread, the form freezes for the whole run, and events posted with BeginInvoke wait
        /// until it returns.
        /// </summary>
        public TItorMessageOpCode MoveMotor(ItorMotor aMotor, TKneaderSpeed knSpeed, int knRunTime)
        {
            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.EKneaderMove, (byte)knSpeed);
            SendDataToDevice(cmd.getPacketBinary());
            Thread.Sleep(knRunTime);
            // Stop kneaderMotor after given time delay
            cmd = new ProtocolPacket(TItorMessageOpCode.EKneaderStop);
            SendDataToDevice(cmd.getPacketBinary());
            return TItorMessageOpCode.EKneaderStop;
        }

        /// <summary>
        /// Sends the four bytes of adaptiveEnables, in BitConverter order, as the argument.
        /// </summary>
        public void AdaptiveEnableDisable(uint adaptiveEnables)
        {
            byte[] args = BitConverter.GetBytes(adaptiveEnables);
            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.EEnableAdaptive, args);
            SendDataToDevice(cmd.getPacketBinary());
        }
        /// <summary>
        /// Sends only when the factor lies strictly between 0 and 2. A value of 1.5 is sent, while
        /// 0 and 2.0 are refused with a message box. NaN fails both comparisons and is refused too.
        /// </summary>
        public void SaveAdptiveCalFactor(float adaptiveCalibrationCoeff)
        {
            if ((adaptiveCalibrationCoeff > 0) && (adaptiveCalibrationCoeff < 2.0f))
            {
                byte[] args = BitConverter.GetBytes(adaptiveCalibrationCoeff);
                ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.ESaveAdaptiveCalFactor, args);
                SendDataToDevice(cmd.getPacketBinary());
            }
            else
            {

                MessageBox.Show("Adaptive Calibration Factor must be between 2.0 and 0.0");

            }
        }

        /// <summary>
        /// Sends a bare opcode with no arguments; like the other commands, it is dropped until the
        /// handshake completes.
        /// </summary>
        public void SimulateSystemHang()
        {
            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.ESimulateSystemHang);
            SendDataToDevice(cmd.getPacketBinary());
        }
        /// <summary>
        /// Same packet as RequestPosition, without returning the reply opcode.
        /// </summary>
        public void GetAllMotorsPositions()
        {
            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.EDcMotorEncoderRead);
            SendDataToDevice(cmd.getPacketBinary());
        }
        public void SimulateException()
        {
            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.ESimulateExepction);
            SendDataToDevice(cmd.getPacketBinary());
        }
        /// <summary>
        /// Sends the same packet as SaveAdptiveCalFactor, but without its 0-to-2 range check or
        /// message box.
        /// </summary>
        public TItorMessageOpCode SetAdptiveCalFactor(float adaptiveCalibrationCoeff)
        {
            byte[] args = BitConverter.GetBytes(adaptiveCalibrationCoeff);
            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.ESaveAdaptiveCalFactor, args);
            SendDataToDevice(cmd.getPacketBinary());
            return TItorMessageOpCode.ESaveAdaptiveCalFactor;
        }
        public TItorMessageOpCode RunCalFactorTest()
        {
            return TItorMessageOpCode.EKneaderStop;
        }
        /// <summary>
        /// The argument is eight bytes: fullLevel at offset 0 and emptyLevel at offset 4, each in
        /// BitConverter order. A fullLevel of 1000 gives E8 03 00 00 on a little-endian host.
        /// </summary>
        public TItorMessageOpCode SetFlourLevelLimits(int fullLevel, int emptyLevel)
        {
            // Fill data in data buffer
            byte[] cmdArgs = new byte[2 * 4];
            BitConverter.GetBytes(fullLevel).CopyTo(cmdArgs, 0);
            BitConverter.GetBytes(emptyLevel).CopyTo(cmdArgs, 4);
            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.ESaveFlourLevelLimits, cmdArgs);
            SendDataToDevice(cmd.getPacketBinary());
            return TItorMessageOpCode.ESaveFlourLevelLimits;
        }
        /// <summary>
        /// The float's four bytes are copied unchanged into a four-byte argument buffer.
        /// </summary>
        public TItorMessageOpCode AdptiveSendLoadCellSensitivity(float akFactor)
        {
            // Get raw data
            byte[] pValBytes = BitConverter.GetBytes(akFactor);
            byte[] cmdArgs = new byte[4];
            // Fill data in data buffer   
            pValBytes.CopyTo(cmdArgs, 0);

            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.ESaveLoadCellSensitivity, cmdArgs);
            SendDataToDevice(cmd.getPacketBinary());
            return TItorMessageOpCode.ESaveLoadCellSensitivity;
        }
        public void GetSettingsHistory(ushort type, ushort key)
        {
            // Layout: type, then key, each as two little-endian bytes.
            byte[] cmdArgs = new byte[2 + 2];
            BitConverter.GetBytes(type).CopyTo(cmdArgs, 0);
            BitConverter.GetBytes(key).CopyTo(cmdArgs, 2);
            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.EGetSettingsHistory, cmdArgs);
            SendDataToDevice(cmd.getPacketBinary());
        }

        /// <summary>
        /// The argument is three bytes: a zero at index 0, then Idx at indexes 1 and 2, so an Idx
        /// of 5 gives 00 05 00 on a little-endian host.
        /// </summary>
        public void GetAdaptiveHistory(ushort Idx)
        {
            byte[] cmdArgs = BitConverter.GetBytes(Idx);
            byte[] paketToSend = new byte[(1) + cmdArgs.Length];
            cmdArgs.CopyTo(paketToSend, 1);

            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.EGetAdaptiveHistory, paketToSend);
            SendDataToDevice(cmd.getPacketBinary());
        }

        public void GetRotiStats()
        {
            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.EGetRotiStats);
            SendDataToDevice(cmd.getPacketBinary());
        }

        /// <summary>
        /// Same layout as GetAdaptiveHistory: a zero byte, then batchNo in two bytes.
        /// </summary>
        public void GetBatchInfo(ushort batchNo)
        {
            byte[] cmdArgs = BitConverter.GetBytes(batchNo);
            byte[] paketToSend = new byte[(1+ cmdArgs.Length)]; 
            cmdArgs.CopyTo(paketToSend, 1);
            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.EGetBatchInfo, paketToSend);
            SendDataToDevice(cmd.getPacketBinary());
        }

        /// <summary>
        /// batchInfo is copied byte for byte into the argument, with no length or content checks
        /// here.
        /// </summary>
        public void UpdateBatchInfo(byte[] batchInfo)
        {
            byte[] paketToSend = new byte[(batchInfo.Length)];
            batchInfo.CopyTo(paketToSend, 0);
            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.EUpdateBatchInfo, paketToSend);
            SendDataToDevice(cmd.getPacketBinary());
        }
        /// <summary>
        /// data is passed to ProtocolPacket as the argument without any checks.
        /// </summary>
        public void SendPIDGains(byte[] data)
        {
            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.EPIDGainsCom, data); 
            SendDataToDevice(cmd.getPacketBinary());
        }

        /// <summary>
        /// The argument is the motor byte followed by the four bytes of aPosition, so motor m and
        /// position 1000 give m E8 03 00 00 on a little-endian host.
        /// </summary>
        public TItorMessageOpCode MoveMotorToPosition(ItorMotor aMotor, uint aPosition)
        {
            byte[] aPosBytes = BitConverter.GetBytes(aPosition);
            byte[] cmdArgs = new byte[(1 + aPosBytes.Length)];
            cmdArgs[0] = (byte)aMotor;
            aPosBytes.CopyTo(cmdArgs, 1);
            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.EMotorMoveToPosition, cmdArgs);
            SendDataToDevice(cmd.getPacketBinary());
            return TItorMessageOpCode.EMotorMoveToPosition;
        }

        public TItorMessageOpCode CalibrateMotor(ItorMotor aMotor)
        {
            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.EDcMotorCaibrate, (byte)aMotor);
            SendDataToDevice(cmd.getPacketBinary());
            return TItorMessageOpCode.EDcMotorCaibrate;
        }

        public TItorMessageOpCode ResetPressCalibration()
        {
            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.EResetPressCalibration);
            SendDataToDevice(cmd.getPacketBinary());
            return TItorMessageOpCode.EResetPressCalibration;
        }

        public TItorMessageOpCode ResetVtCalibration()
        {
            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.EResetVtCalibration);
            SendDataToDevice(cmd.getPacketBinary());
            return TItorMessageOpCode.EResetVtCalibration;
        }

        /// <summary>
        /// The kneader motor uses a separate stop opcode with no arguments, while every other motor
        /// gets EMotorStop with its id byte. The return value tells the caller which
        /// acknowledgement opcode to expect.
        /// </summary>
        public TItorMessageOpCode StopMotor(ItorMotor aMotor)
        {
            ProtocolPacket cmd;

            if (aMotor == ItorMotor.EKneaderUniversalMotor)
            {
                cmd = new ProtocolPacket(TItorMessageOpCode.EKneaderStop);
                SendDataToDevice(cmd.getPacketBinary());
                return TItorMessageOpCode.EKneaderStop;
            }

            cmd = new ProtocolPacket(TItorMessageOpCode.EMotorStop, (byte)aMotor);
            SendDataToDevice(cmd.getPacketBinary());
            return TItorMessageOpCode.EMotorStop;
        }

        /// <summary>
        /// Same packet as StopMotor sends for the kneader, and the same as StopKneader.
        /// </summary>
        public TItorMessageOpCode StopMotorKneadder()
        {
            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.EKneaderStop);
            SendDataToDevice(cmd.getPacketBinary());
            return TItorMessageOpCode.EKneaderStop;
        }

        /// <summary>
        /// The single argument byte is the speed value.
        /// </summary>
        public void MoveKneader(TKneaderSpeed aSpeed)
        {
            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.EKneaderMove, (byte)aSpeed);
            SendDataToDevice(cmd.getPacketBinary());
        }
        public void StopKneader()
        {
            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.EKneaderStop);
            SendDataToDevice(cmd.getPacketBinary());
        }
        #endregion

        #region Machine Auto Cycles
        /// <summary>
        /// This method and the Begin cycle methods that follow it send a bare opcode with no
        /// arguments.
        /// </summary>
        public void BeginPressCycle()
        {
            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.ECyclePress);
            SendDataToDevice(cmd.getPacketBinary());
        }
        public void BeginPressAndRoastCompleteCycle()
        {
            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.ECyclePressAndRoastComplete);
            SendDataToDevice(cmd.getPacketBinary());
        }
        public void BeginRoastCycle()
        {
            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.ECycleRoast);
            SendDataToDevice(cmd.getPacketBinary());
        }
        public void BeginTrasnferRotiToRoastCycle()
        {
            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.ECycleRotiRoastTransfer);
            SendDataToDevice(cmd.getPacketBinary());
        }
        public void BeginTrasnferRotiOutCycle()
        {
            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.ECycleRotiTransferOut);
            SendDataToDevice(cmd.getPacketBinary());
        }
        /// <summary>
        /// The argument is five bytes: the compartment in four bytes, then 0 when the compartment
        /// is zero and 0xFF otherwise. Compartment 2 gives 02 00 00 00 FF on a little-endian host.
        /// The method returns EMotorStop as the opcode to wait for.
        /// </summary>
        public TItorMessageOpCode BeginFlourDispenseCycle(int flourDispenseCompartment)
        {
            byte[] cmdArgs = new byte[(1 + 4)];

            BitConverter.GetBytes(flourDispenseCompartment).CopyTo(cmdArgs, 0);

            if (flourDispenseCompartment == 0)
            {
                cmdArgs[4] = 0; //sizeOut;
            }
            else
            {
                cmdArgs[4] = 0xff; //sizeOut;
            }

            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.ECycleFlourDispense, cmdArgs);

            SendDataToDevice(cmd.getPacketBinary());
            return TItorMessageOpCode.EMotorStop;
        }

        /// <summary>
        /// Same five-byte layout as BeginFlourDispenseCycle: 500 ms gives F4 01 00 00 FF, and 0
        /// gives five zero bytes. The return value is EMotorStop.
        /// </summary>
        public TItorMessageOpCode BeginWaterDispenseCycle(int waterDispenseTimeMs)
        {
            byte[] cmdArgs = new byte[(1 + 4)];

            BitConverter.GetBytes(waterDispenseTimeMs).CopyTo(cmdArgs, 0);

            if (waterDispenseTimeMs == 0)
            {
                cmdArgs[4] = 0; //sizeOut;
            }
            else
            {
                cmdArgs[4] = 0xff; //sizeOut;
            }
           
            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.ECycleWaterDispense, cmdArgs);

            SendDataToDevice(cmd.getPacketBinary());
            return TItorMessageOpCode.EMotorStop;
        }

        /// <summary>
        /// Same layout and return value as the water and flour dispense methods, with
        /// oilDispenseTime as the four-byte value.
        /// </summary>
        public TItorMessageOpCode BeginOilDispenseCycle(int oilDispenseTime)
        {
            byte[] cmdArgs = new byte[(1 + 4)];

            BitConverter.GetBytes(oilDispenseTime).CopyTo(cmdArgs, 0);

            if (oilDispenseTime == 0)
            {
                cmdArgs[4] = 0; //sizeOut;
            }
            else
            {
                cmdArgs[4] = 0xff; //sizeOut;
            }

            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.ECycleOilDispense, cmdArgs);

            SendDataToDevice(cmd.getPacketBinary());
            return TItorMessageOpCode.EMotorStop;
        }

        /// <summary>
        /// Change global settings.
        /// </summary>
        public TItorMessageOpCode ChangeGlobalSetting(TGlobalSettingKey aKey, int val, bool writeToEEPROM)
        {
            // Get raw data
            byte[] valBytes = BitConverter.GetBytes(val);
            // The argument is six bytes: the key, 1 or 0 for writeToEEPROM, then val in four
            // bytes. Key k, true and 300 give k 01 2C 01 00 00 on a little-endian host.
            byte[] cmdArgs = new byte[1 + 1 + valBytes.Length];

            cmdArgs[0] = (byte)aKey;
            cmdArgs[1] = Convert.ToByte(writeToEEPROM);
            // Fill data in data buffer
            valBytes.CopyTo(cmdArgs, 2);

            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.EGlobalSettingUpdate, cmdArgs);
            SendDataToDevice(cmd.getPacketBinary());
            return TItorMessageOpCode.EGlobalSettingUpdate;
        }

        /// <summary>
        /// Recipe settings use the same key type and the same packet as global settings.
        /// </summary>
        public TItorMessageOpCode ChangeRecipeSetting(TGlobalSettingKey aKey, int val, bool writeToEEPROM)
        {
            return ChangeGlobalSetting(aKey, val, writeToEEPROM);
        }

        /// <summary>
        /// The argument is six bytes: tube id, cmd, then onTime and offTime as two bytes each.
        /// onTime 100 and offTime 50 give t c 64 00 32 00 on a little-endian host.
        /// </summary>
        public TItorMessageOpCode CleanTube(TLiquidTube tubeId, byte cmd, ushort onTime, ushort offTime)
        {
            byte[] cmdArgs = new byte[1 + 1 + 2 + 2];

            cmdArgs[0] = (byte)tubeId;
            cmdArgs[1] = cmd;
            BitConverter.GetBytes(onTime).CopyTo(cmdArgs, 2);
            BitConverter.GetBytes(offTime).CopyTo(cmdArgs, 4);

            ProtocolPacket cmdPkt = new ProtocolPacket(TItorMessageOpCode.ECleanTube, cmdArgs);
            SendDataToDevice(cmdPkt.getPacketBinary());
            return TItorMessageOpCode.ECleanTube;
        }

        public void BeginSweeperCycle()
        {

            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.ECycleTransferDough);
            SendDataToDevice(cmd.getPacketBinary());
        }
        public void DoughTransferCycle()
        {
            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.ECompleteCycleTransferDough);
            SendDataToDevice(cmd.getPacketBinary());
        }
        public void BeginKneaderCycle()
        {
            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.ECycleKneading);
            SendDataToDevice(cmd.getPacketBinary());
        }
        public void BeginSizeEstimation()
        {
            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.EEstimateSize);
            SendDataToDevice(cmd.getPacketBinary());
        }
        #endregion
        #region  Pressor motor
        /// <summary>
        /// The single argument byte is the direction value.
        /// </summary>
        public void PressMotorMove(TMotorDirection aMotorDirection)
        {
            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.EPressMove, (byte)aMotorDirection);
            SendDataToDevice(cmd.getPacketBinary());
        }
        public void PressMotorStop()
        {
            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.EPressStop);
            SendDataToDevice(cmd.getPacketBinary());
        }
        /// <summary>
        /// The reply is parsed with the pmTempInfo map.
        /// </summary>
        public TItorMessageOpCode RequestTemperature()
        {
            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.EGetTempInfo);
            SendDataToDevice(cmd.getPacketBinary());
            return TItorMessageOpCode.EGetTempInfo;
        }
        /// <summary>
        /// The reply is parsed with the pmPositionInfo map.
        /// </summary>
        public TItorMessageOpCode RequestPosition()
        {
            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.EDcMotorEncoderRead);
            SendDataToDevice(cmd.getPacketBinary());
            return TItorMessageOpCode.EDcMotorEncoderRead;
        }

        /// <summary>
        /// The four bytes of log are copied into a buffer of the same size, so the argument equals
        /// BitConverter.GetBytes(log).
        /// </summary>
        public TItorMessageOpCode RequestMotorLogs(uint log)
        {
            byte[] cmdArgs = BitConverter.GetBytes(log);
            byte[] ds = new byte[4];
            cmdArgs.CopyTo(ds, 0);
            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.ELoggingEnDisCom, ds);
            SendDataToDevice(cmd.getPacketBinary());
            return TItorMessageOpCode.ELoggingEnDisCom;
        }
        /// <summary>
        /// The reply is parsed with the pmRpmInfo map.
        /// </summary>
        public TItorMessageOpCode RequestRpm()
        {
            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.EDcMotorRpmRead);
            SendDataToDevice(cmd.getPacketBinary());
            return TItorMessageOpCode.EDcMotorRpmRead;
        }
        #endregion

        #region Heater
        /// <summary>
        /// Builds the 65-byte buffer directly instead of using ProtocolPacket. Index 0 stays zero
        /// as the report id, index 1 holds the opcode, and four five-byte groups follow at offsets
        /// 2, 7, 12 and 17, each holding a float and then its on/off byte. The remaining bytes stay
        /// zero.
        /// </summary>
        public TItorMessageOpCode SetTempHeater(float PrTop, float PrBtm, float RsTop, float RsBtm, byte PrTopOn, byte PrBtmOn, byte RsTopOn, byte RsBtmOn)
        {   
            byte[] MsgOut = new byte[1 + 64];
            byte[] byteVals = new byte[4];

            MsgOut[1] = Convert.ToByte(TItorMessageOpCode.ESetTemp);

            // Each float's bytes are written in the reverse of BitConverter order. On a
            // little-endian host, 200.0f, whose bytes are 00 00 48 43, is written as 43 48 00 00.
            byteVals = BitConverter.GetBytes(PrTop);
            MsgOut[2] = byteVals[3];
            MsgOut[3] = byteVals[2];
            MsgOut[4] = byteVals[1];
            MsgOut[5] = byteVals[0];
            MsgOut[6] = PrTopOn;

            byteVals = BitConverter.GetBytes(PrBtm);
            MsgOut[7] = byteVals[3];
            MsgOut[8] = byteVals[2];
            MsgOut[9] = byteVals[1];
            MsgOut[10] = byteVals[0];
            MsgOut[11] = PrBtmOn;

            byteVals = BitConverter.GetBytes(RsTop);
            MsgOut[12] = byteVals[3];
            MsgOut[13] = byteVals[2];
            MsgOut[14] = byteVals[1];
            MsgOut[15] = byteVals[0];
            MsgOut[16] = RsTopOn;

            byteVals = BitConverter.GetBytes(RsBtm);
            MsgOut[17] = byteVals[3];
            MsgOut[18] = byteVals[2];
            MsgOut[19] = byteVals[1];
            MsgOut[20] = byteVals[0];
            MsgOut[21] = RsBtmOn;

            // Send command packet
            SendDataToDevice(MsgOut);
            return TItorMessageOpCode.ESetTemp;
        }

      

        /// <summary>
        /// The argument is the sensor byte, then 1 or 0. The reply is parsed with the same
        /// tempCtrlStatus map as ESetTemp.
        /// </summary>
        public TItorMessageOpCode TemperatureControlEnabled(TTemperatureSensor aHeater, bool isEnabled)
        {
            ProtocolPacket tempCtrlEnable = new ProtocolPacket(TItorMessageOpCode.ETemperatureControl, (byte)aHeater, Convert.ToByte(isEnabled));
            SendDataToDevice(tempCtrlEnable.getPacketBinary());
            return TItorMessageOpCode.ETemperatureControl;
        }
        public TItorMessageOpCode GetWarmingUpStatus()
        {
            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.EWarmingUpStatus);
            SendDataToDevice(cmd.getPacketBinary());
            return TItorMessageOpCode.EWarmingUpStatus;
        }

        #endregion

        #region Auto tests
        /// <summary>
        /// With startStop false, sends EStopSelfTest for the press test. With startStop true, sends
        /// EExecuteSelfTest with the test id and the cycle count as two bytes. Convert.ToUInt16
        /// throws OverflowException for counts below 0 or above 65535. Both branches return
        /// EStopSelfTest.
        /// </summary>
        public TItorMessageOpCode DoPressMotorTest(int aNumberOfFlMotorcycles, Boolean startStop)
        {
            ProtocolPacket cmd;
            if (startStop == false)
            {
                byte[] cmdArgs = new byte[(1)];

                cmdArgs[0] = (byte)TTestCase.EPressSelfTest;
                cmd = new ProtocolPacket(TItorMessageOpCode.EStopSelfTest, cmdArgs);
                SendDataToDevice(cmd.getPacketBinary());
            }
            else
            {
                byte[] cmdArgs = BitConverter.GetBytes(Convert.ToUInt16(aNumberOfFlMotorcycles));
                byte[] paketToSend = new byte[(1) + cmdArgs.Length];

                paketToSend[0] = (byte)TTestCase.EPressSelfTest;
                cmdArgs.CopyTo(paketToSend, 1);

                cmd = new ProtocolPacket(TItorMessageOpCode.EExecuteSelfTest, paketToSend);
                SendDataToDevice(cmd.getPacketBinary());
            }

            return TItorMessageOpCode.EStopSelfTest;
        }

        public TItorMessageOpCode RequestFlourLevel()
        {
            return TItorMessageOpCode.EFirmwareSystemInfo;
        }
        public TItorMessageOpCode RequestSensorStatus()
        {
            return TItorMessageOpCode.ESensorStatus;
        }
        /// <summary>
        /// The reply is parsed with the touchButtonStatus map.
        /// </summary>
        public TItorMessageOpCode RequestButtonStatus()
        {
            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.ETouchButtonsStatus);
            SendDataToDevice(cmd.getPacketBinary());
            return TItorMessageOpCode.ETouchButtonsStatus;
        }

        /// <summary>
        /// The single argument byte is the parameter id, which the reply repeats in data[1] to
        /// select its parse map.
        /// </summary>
        public TItorMessageOpCode RequestRmsInfo(TRmsParam paramId)
        {
            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.ERmsGetParam, (byte)paramId);
            SendDataToDevice(cmd.getPacketBinary());
            return TItorMessageOpCode.ERmsGetParam;
        }

        /// <summary>
        /// The single argument byte is the checksum selector.
        /// </summary>
        public TItorMessageOpCode RequestCheckSum(TCheckSum checksum)
        {
            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.ECheckSum, (byte)checksum);
            SendDataToDevice(cmd.getPacketBinary());
            return TItorMessageOpCode.ECheckSum;
        }
        public TItorMessageOpCode RequestSystemState()
        {
            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.EItorSystemStates);
            SendDataToDevice(cmd.getPacketBinary());
            return TItorMessageOpCode.EItorSystemStates;
        }
        /// <summary>
        /// Sends the same opcode as ResetItor; the reply is parsed with the EPowerToggle map.
        /// </summary>
        public TItorMessageOpCode TogglePower()
        {
            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.ESystemImmediateStop);
            SendDataToDevice(cmd.getPacketBinary());
            return TItorMessageOpCode.ESystemImmediateStop;
        }
        /// <summary>
        /// Dropped by SendDataToDevice unless the handshake has completed.
        /// </summary>
        public void RequestVersionAndSerial()
        {
            // Prepare and send command packet
            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.ESystemInitPacketWithVersionAndSerial);
            SendDataToDevice(cmd.getPacketBinary());
        }
        public TItorMessageOpCode ResetEEPROMToDefault()
        {
            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.ESettingsResetToDefault);
            SendDataToDevice(cmd.getPacketBinary());
            return TItorMessageOpCode.ESettingsResetToDefault;
        }

        /// <summary>
        /// Same packet as RequestSystemState, without returning the reply opcode.
        /// </summary>
        public void GetItorSystemStates()
        {
            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.EItorSystemStates);
            SendDataToDevice(cmd.getPacketBinary());
        }
        /// <summary>
        /// Builds the same six-byte argument as ChangeGlobalSetting.
        /// </summary>
        public TItorMessageOpCode ApplyGlobalSetting(TGlobalSettingKey aKey, int val, bool writeToEEPROM)
        {
            // Get raw data
            byte[] valBytes = BitConverter.GetBytes(val);
            byte[] cmdArgs = new byte[1 + 1 + valBytes.Length];
            cmdArgs[0] = (byte)aKey;
            cmdArgs[1] = Convert.ToByte(writeToEEPROM);

            // Fill data in data buffer
            valBytes.CopyTo(cmdArgs, 2);

            // Prepare command packet adn send request to target
            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.EGlobalSettingUpdate, cmdArgs);

            SendDataToDevice(cmd.getPacketBinary());
            return TItorMessageOpCode.EGlobalSettingUpdate;
        }

        /// <summary>
        /// The console line is written after the send call, even when SendDataToDevice dropped the
        /// command.
        /// </summary>
        public void ApplyRecipeSetting(TGlobalSettingKey aKey, int val, bool writeToEEPROM)
        {
            ApplyGlobalSetting(aKey, val, writeToEEPROM);
            Console.WriteLine("Tramsmitting..." + aKey.ToString() + " , " + val.ToString());
        }
        /// <summary>
        /// The single argument byte is the key; the reply is parsed with the gblSettingRead map.
        /// </summary>
        public TItorMessageOpCode ReadGlobalSetting(TGlobalSettingKey akey)
        {
            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.EGlobalSettingRead, (byte)akey);
            SendDataToDevice(cmd.getPacketBinary());
            return TItorMessageOpCode.EGlobalSettingRead;
        }

        /// <summary>
        /// Same packet as TogglePower.
        /// </summary>
        public void ResetItor()
        {
            // Global restart target
            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.ESystemImmediateStop);
            SendDataToDevice(cmd.getPacketBinary());
        }
        public TItorMessageOpCode ReadRecipeSetting(TGlobalSettingKey aRecipeKey)
        {
            return ReadGlobalSetting(aRecipeKey);
        }
        /// <summary>
        /// Negative port or bit values send nothing. Larger values are cast to byte, which in the
        /// default unchecked context keeps the low eight bits, so 257 becomes 1.
        /// </summary>
        public void PinStateQuery(int portid, int bit)
        {
            if ((portid >= 0) && (bit >= 0))
            {
                ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.EAdvancedPINStatus, (byte)portid, (byte)bit);
                SendDataToDevice(cmd.getPacketBinary());
            }

        }

        /// <summary>
        /// The argument is port, bit, and 1 or 0, with no range checks; the byte casts keep the low
        /// eight bits.
        /// </summary>
        public void PinSetState(int portid, int bit, Boolean setOn)
        {
            byte[] cmdArgs = new byte[3];
            cmdArgs[0] = (byte)portid;
            cmdArgs[1] = (byte)bit;
            cmdArgs[2] = Convert.ToByte(setOn);
            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.EAdvancedPINSet, cmdArgs);
            SendDataToDevice(cmd.getPacketBinary());
        }

        /// <summary>
        /// Fan id 1 is used here and fan id 2 in FanSideControl; the second byte is 1 to switch the
        /// fan on and 0 to switch it off.
        /// </summary>
        public TItorMessageOpCode FanBackControl(Boolean isOn)
        {
            ProtocolPacket fanControl = new ProtocolPacket(TItorMessageOpCode.EFanControl, (byte)1, Convert.ToByte(isOn));
            SendDataToDevice(fanControl.getPacketBinary());
            return TItorMessageOpCode.EFanControl;
        }
        public TItorMessageOpCode FanSideControl(Boolean isOn)
        {
            ProtocolPacket fanControl = new ProtocolPacket(TItorMessageOpCode.EFanControl, (byte)2, Convert.ToByte(isOn));
            SendDataToDevice(fanControl.getPacketBinary());
            return TItorMessageOpCode.EFanControl;
        }
        /// <summary>
        /// The argument is the motor byte, then aOnOff unchanged.
        /// </summary>
        public void RunWaterOilPWM(ItorMotor aMotor, byte aOnOff)
        {
            byte[] cmdArgs = new byte[2];
            cmdArgs[0] = (byte)aMotor;
            cmdArgs[1] = aOnOff;
            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.EWaterOilPWMRun, cmdArgs);
            SendDataToDevice(cmd.getPacketBinary());
        }
        /// <summary>
        /// Sends the test case as the only argument byte; Convert.ToByte throws OverflowException
        /// if its value does not fit in a byte.
        /// </summary>
        public void RunTest(TTestCase aCase)
        {
            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.EExecuteSelfTest, Convert.ToByte(aCase));
            SendDataToDevice(cmd.getPacketBinary());
        }
        /// <summary>
        /// The argument is the test case byte followed by the sensor byte.
        /// </summary>
        public void RunTest(TTestCase aCase, TTemperatureSensor aSensor)
        {
            byte[] cmdArgs = new byte[2];
            cmdArgs[0] = (byte)aCase;
            cmdArgs[1] = (byte)aSensor;
            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.EExecuteSelfTest, cmdArgs);
            SendDataToDevice(cmd.getPacketBinary());
        }
        /// <summary>
        /// Stops the given self test; the argument is its id byte.
        /// </summary>
        public void StopTest(TTestCase aCase)
        {
            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.EStopSelfTest, Convert.ToByte(aCase));
            SendDataToDevice(cmd.getPacketBinary());
        }

        /// <summary>
        /// Accepts 1 to EXPECTED_MEASUREMENT_DATAITEMS rotis and sends the count minus one; any
        /// other count shows a message box. Convert.ToUInt16 runs before the check, so a negative
        /// count throws OverflowException instead.
        /// </summary>
        public void DoRotiMaking(int aNumberOfRotis)
        {
            ushort numRotis = Convert.ToUInt16(aNumberOfRotis);
            if ((numRotis > 0) && (numRotis <= EXPECTED_MEASUREMENT_DATAITEMS)) {
                numRotis--;
                
                byte[] cmdArgs = BitConverter.GetBytes(numRotis);
                byte[] paketToSend = new byte[(1) + cmdArgs.Length];

                // The argument repeats the opcode at index 0, then holds the decremented count in
                // two bytes, so 5 rotis give EOneClickRoti, 04 00 on a little-endian host.
                paketToSend[0] = (byte)TItorMessageOpCode.EOneClickRoti;
                cmdArgs.CopyTo(paketToSend, 1);

                ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.EOneClickRoti, paketToSend);
                SendDataToDevice(cmd.getPacketBinary());


            }
            else
            {
                MessageBox.Show("Please Enter roites between 1-20");
            }
        }
        /// <summary>
        /// The argument is the test id, then the count in two bytes, so a count of 10 gives id 0A
        /// 00 on a little-endian host. Counts outside 0 to 65535 throw OverflowException in
        /// Convert.ToUInt16. The Do...Test methods that follow use the same layout with their own
        /// test id.
        /// </summary>
        public void DoDryRunTest(int aNumberOfRotis)
        {
            byte[] cmdArgs = BitConverter.GetBytes(Convert.ToUInt16(aNumberOfRotis));
            byte[] paketToSend = new byte[(1) + cmdArgs.Length];

            paketToSend[0] = (byte)TTestCase.EDryRunTest;
            cmdArgs.CopyTo(paketToSend, 1);

            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.EExecuteSelfTest, paketToSend);
            SendDataToDevice(cmd.getPacketBinary());
        }
        /// <summary>
        /// Same layout as DoDryRunTest, with the wet run test id.
        /// </summary>
        public void DoWetRunTest(int aNumberOfRotis)
        {
            byte[] cmdArgs = BitConverter.GetBytes(Convert.ToUInt16(aNumberOfRotis));
            byte[] paketToSend = new byte[(1) + cmdArgs.Length];

            paketToSend[0] = (byte)TTestCase.EWetRunTest;
            cmdArgs.CopyTo(paketToSend, 1);

            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.EExecuteSelfTest, paketToSend);
            SendDataToDevice(cmd.getPacketBinary());
        }

        public void DoFlMotorTest(int aNumberOfFlMotorcycles)
        {
            byte[] cmdArgs = BitConverter.GetBytes(Convert.ToUInt16(aNumberOfFlMotorcycles));
            byte[] paketToSend = new byte[(1) + cmdArgs.Length];

            paketToSend[0] = (byte)TTestCase.EFlourMotorReliTest;
            cmdArgs.CopyTo(paketToSend, 1);

            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.EExecuteSelfTest, paketToSend);
            SendDataToDevice(cmd.getPacketBinary());
        }
        public void DoKneadingCycleTest(int aNumberOfFlMotorcycles)
        {
            byte[] cmdArgs = BitConverter.GetBytes(Convert.ToUInt16(aNumberOfFlMotorcycles));
            byte[] paketToSend = new byte[(1) + cmdArgs.Length];

            paketToSend[0] = (byte)TTestCase.EKneadingCycleReliTest;
            cmdArgs.CopyTo(paketToSend, 1);

            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.EExecuteSelfTest, paketToSend);
            SendDataToDevice(cmd.getPacketBinary());
        }
        public void DoKickerMotorTest(int aNumberOfFlMotorcycles)
        {
            byte[] cmdArgs = BitConverter.GetBytes(Convert.ToUInt16(aNumberOfFlMotorcycles));
            byte[] paketToSend = new byte[(1) + cmdArgs.Length];

            paketToSend[0] = (byte)TTestCase.EKickerSelfTest;
            cmdArgs.CopyTo(paketToSend, 1);

            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.EExecuteSelfTest, paketToSend);
            SendDataToDevice(cmd.getPacketBinary());
        }

        public void DoKrVtRLTest(int aNumberOfFlMotorcycles)
        {
            byte[] cmdArgs = BitConverter.GetBytes(Convert.ToUInt16(aNumberOfFlMotorcycles));
            byte[] paketToSend = new byte[(1) + cmdArgs.Length];

            paketToSend[0] = (byte)TTestCase.EKrVtReliTest;
            cmdArgs.CopyTo(paketToSend, 1);

            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.EExecuteSelfTest, paketToSend);
            SendDataToDevice(cmd.getPacketBinary());
        }

        public void DoVTMotorTest(int aNumberOfFlMotorcycles)
        {
            byte[] cmdArgs = BitConverter.GetBytes(Convert.ToUInt16(aNumberOfFlMotorcycles));
            byte[] paketToSend = new byte[(1) + cmdArgs.Length];


            paketToSend[0] = (byte)TTestCase.EVTMotorReliTest;
            cmdArgs.CopyTo(paketToSend, 1);

            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.EExecuteSelfTest, paketToSend);
            SendDataToDevice(cmd.getPacketBinary());
        }
        public void DoKneaderMotorTest(int aNumberOfFlMotorcycles)
        {
            byte[] cmdArgs = BitConverter.GetBytes(Convert.ToUInt16(aNumberOfFlMotorcycles));
            byte[] paketToSend = new byte[(1) + cmdArgs.Length];

            paketToSend[0] = (byte)TTestCase.EKneaderReliTest;
            cmdArgs.CopyTo(paketToSend, 1);

            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.EExecuteSelfTest, paketToSend);
            SendDataToDevice(cmd.getPacketBinary());
        }
        /// <summary>
        /// Same three bytes as the other motor tests, plus a fourth byte at index 3 that is 1 or 0
        /// from RollerSelect.
        /// </summary>
        public void DoSweeperMotorTest(int aNumberOfFlMotorcycles, Boolean RollerSelect)
        {
            byte[] cmdArgs = BitConverter.GetBytes(Convert.ToUInt16(aNumberOfFlMotorcycles));
            byte[] paketToSend = new byte[(1) + cmdArgs.Length + 1];

            paketToSend[0] = (byte)TTestCase.ESweeperSelfTest;
            cmdArgs.CopyTo(paketToSend, 1);
            paketToSend[3] = Convert.ToByte(RollerSelect);

            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.EExecuteSelfTest, paketToSend);
            SendDataToDevice(cmd.getPacketBinary());
        }

        /// <summary>
        /// Process target's ack with expected measurement dataset. Arrange received target data in user friendly table.
        /// </summary>
        /// <param name="reportData">data read from target for expected measurement dataset request command</param>
        private void doProcessExpectedResultData(byte[] reportData)
        {
            // Appends one row per report and then fills it. reportData[4] is the measurement type,
            // and twenty Int16 values follow at offsets 5, 7 and so on up to 43, one per min/max
            // column. The columns are string-typed, so the values are stored as text.
            DataRow rowToUpdate = expectedResults.NewRow();
            expectedResults.Rows.Add(rowToUpdate);

            int j = 0;
            int i = 5;
            rowToUpdate["Measurement Type"] = reportData[4];
            for (j = 1; j <= EXPECTED_MEASUREMENT_DATAITEMS; j++)
            {
                rowToUpdate[j] = FwUtility.ConvertToInt16(reportData, i);
                i = i + 2;
            }


            // reportData[3] holds the report count and reportData[2] this report's zero-based
            // index, so with a count of 3 the callback fires on index 2. A report with any other
            // index only adds its row.
            if (reportData[3] - 1 == reportData[2])
            {

                /*To call the receive packet handler back in the main UI thread, call BeginInvoke.*/
                if (uiForm != null)
                {
                    // The callback receives the shared table itself, which is replaced only by the
                    // next RequestExpectedMeasurementDataset call.
                    uiForm.BeginInvoke(dataReportReadyCallback, new object[] { currentTestCase, expectedResults });
                }
                else
                {
                    dataReportReadyCallback(currentTestCase, expectedResults);
                }
                // Clearing the callback ends the request, so later reports with this opcode go to
                // the event listeners again.
                dataReportReadyCallback = null;
            }
        }

       
        /// <summary>
        /// The callback, the test case and a fresh table are stored before the send, so a reply
        /// arriving on the read thread finds them. If the command is dropped before the handshake,
        /// the callback stays pending until a later request replaces it.
        /// </summary>
        public void RequestExpectedMeasurementDataset(TTestCase aTestCase, MeasurementDatasetAvailableCallback aCallback)
        {
            // Prepare command packet with expected command opcode
            dataReportReadyCallback = aCallback;
            currentTestCase = aTestCase;
            // Instantiate data table to store expected results from this test
            expectedResults = new DataTable();
            // Columns.Add with only a name creates a string column, one for each entry of
            // ExpectedValuesColNames.
            foreach (string colName in ExpectedValuesColNames)
                expectedResults.Columns.Add(colName);
            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.EReadExpectedMeasurementDataset, (byte)currentTestCase);

            SendDataToDevice(cmd.getPacketBinary());
        }


        /// <summary>
        /// With a null callback, OnReport never routes replies to doProcessExpectedResultData, so
        /// they go to the raw or parsed listeners and the new table stays empty.
        /// </summary>
        public void RequestExpectedMeasurementDataset(TTestCase aTestCase)
        {
            RequestExpectedMeasurementDataset(aTestCase, null);
        }
        #endregion
        /// <summary>
        /// The argument is the action byte, the serial in four bytes, then the name as ASCII with a
        /// terminating zero. Serial 1234 and name "AB" give the action byte, D2 04 00 00, 41 42 00
        /// on a little-endian host. Characters outside ASCII become '?'.
        /// </summary>
        public TItorMessageOpCode WriteSerialNumber(int aSerial, String aString)
        {
            byte[] serialArray = BitConverter.GetBytes(aSerial);
            byte[] stringArray = Encoding.ASCII.GetBytes(aString + "\0");
            byte[] temp = new byte[1 + serialArray.Length + stringArray.Length];
            temp[0] = (byte)TSerialNumberActionType.EWriteSerialNumAndMfgName;
            serialArray.CopyTo(temp, 1);
            stringArray.CopyTo(temp, 1 + serialArray.Length);
            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.EWriteSerialNumber, temp);
            SendDataToDevice(cmd.getPacketBinary());
            return TItorMessageOpCode.EWriteSerialNumber;
        }
        /// <summary>
        /// Same layout as WriteSerialNumber, with the rename action in the first byte.
        /// </summary>
        public TItorMessageOpCode RenameSerialNumber(int aSerial, String aString)
        {
            byte[] serialArray = BitConverter.GetBytes(aSerial);
            byte[] stringArray = Encoding.ASCII.GetBytes(aString + "\0");
            byte[] temp = new byte[1 + serialArray.Length + stringArray.Length];
            temp[0] = (byte)TSerialNumberActionType.ERenameSelectedEntrySerialNum;
            serialArray.CopyTo(temp, 1);
            stringArray.CopyTo(temp, 1 + serialArray.Length);
            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.EWriteSerialNumber, temp);
            SendDataToDevice(cmd.getPacketBinary());
            return TItorMessageOpCode.EWriteSerialNumber;
        }
        
        /// <summary>
        /// Returns true only when the file exists, parses, has a "content" object whose hash
        /// verifies, and has a content.configuration that can be serialized; hardwareRevision then
        /// holds that configuration as JSON text. Any exception yields false.
        /// </summary>
        private Boolean ParseJsonFile(String permissionFile, ref String hardwareRevision)
        {
            // Check whether ini file is present
            if (File.Exists(permissionFile))
            {
                try
                {
                    var seriaobj = new JavaScriptSerializer();
                    var jsonContent = File.ReadAllText(permissionFile, Encoding.UTF8);
                    var obj = seriaobj.Deserialize<dynamic>(jsonContent);
                    var content = obj["content"];

                    // The hash is checked over content as re-serialized by JavaScriptSerializer
                    // with every whitespace character removed, including whitespace inside string
                    // values, so the stored hash must be computed over that same form.
                    var normalizedContent = Regex.Replace(seriaobj.Serialize(content), @"\s+", "");

                    // check also hashcode
                    if (SaltedHash.Verify(SaltInEncryption, obj["hash"].ToString(), normalizedContent))
                    {
                        try
                        {
                            // Serialized back to JSON text so that assignMachineHwID can
                            // deserialize it again.
                            hardwareRevision = seriaobj.Serialize(obj["content"]["configuration"]);
                         
                            return true;
                        }
                        catch
                        {
                            hardwareRevision = string.Empty;
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                catch 
                {
                    return false;
                }
            }
            else
            {
                // file is not present
                return false;
            }
        }

        /// <summary>
        /// Accepts exactly thirteen characters: "ZM", one uppercase letter or digit, four digits,
        /// two uppercase letters, then four uppercase letters or digits. assignMachineHwID relies
        /// on this shape when it reads the character at index 2 and the two letters at index 7.
        /// </summary>
        public bool checkRotimaticName(string rotimaticName)
        {
            var regexForName = @"^ZM[A-Z0-9]{1}\d{4}[A-Z]{2}[A-Z0-9]{4}$";
            var regexMatch = new Regex(regexForName);
            return regexMatch.Match(rotimaticName).Success;
        }
        /// <summary>
        /// Checks the name, loads the configuration from permissions.json in the executable's
        /// folder, and sends one byte per hardware object through SetRevInfo. Each stage runs only
        /// while error is still NO_ERROR, and any exception in the JSON stage sets
        /// INVALID_HWCONFIGFILE. The method returns ESetRevInfo in every case; the packet is sent
        /// only when every check passes.
        /// </summary>
        public TItorMessageOpCode assignMachineHwID(string machineName)
        {
            Int32 machineCfgID = -1;
            ERROR_assignHwID error = ERROR_assignHwID.NO_ERROR;
            String HardwareRevision = String.Empty;
            //Init permission file path
            // Get the current directory.
            String currentDirectory = System.IO.Path.GetDirectoryName(Application.ExecutablePath);
            //Init variable
            int HwNumberOfObjects = -1;
            String region = String.Empty;
            int locale = -1;

            // Check whether machine name string is of expected format
            if (!checkRotimaticName(machineName))
            {
                error = ERROR_assignHwID.INVALID_ARGUMENTS;
            }
            // Parse Hardware json config file present in the windows folder
            if (error == ERROR_assignHwID.NO_ERROR)
            {
                try
                {
                    // A failed parse and an empty configuration both count as no valid file.
                    if(!ParseJsonFile(currentDirectory + "\\permissions.json", ref HardwareRevision))
                    {// file parsing error
                        error = ERROR_assignHwID.NO_VALID_HWCONFIGFILE_FOUND;
                    }
                    if(HardwareRevision == String.Empty)
                    {
                        error = ERROR_assignHwID.NO_VALID_HWCONFIGFILE_FOUND;
                    }
                }
                catch
                {// file is not present
                    error = ERROR_assignHwID.NO_VALID_HWCONFIGFILE_FOUND;
                }
            }
            // get spm code
            if (error == ERROR_assignHwID.NO_ERROR)
            {
                // For a valid name, characters 7 and 8 are the region letters, and character 2
                // must be a digit, which selects the hardware configuration; a letter there makes
                // TryParse fail.
                region = machineName.Substring(7, 2);
                //retrieve ccm code from machine name
                if (!Int32.TryParse(machineName.Substring(2, 1), out machineCfgID))
                {
                    error = ERROR_assignHwID.INVALID_MACHINECFGID;
                }

            }

            if (error == ERROR_assignHwID.NO_ERROR)
            {
                try
                {
                    var seriaobj = new JavaScriptSerializer();
                    var jsonContent = HardwareRevision;
                    // fill result
                    var obj1 = seriaobj.Deserialize<dynamic>(jsonContent);
                    // The number of objects sets both the expected dictionary size and the length
                    // of the byte array that is sent.
                    HwNumberOfObjects = ((System.Collections.ICollection)obj1["objects"]).Count;
                    // check validity of json data
                    if (error == ERROR_assignHwID.NO_ERROR)
                    {
                        // If no country code matches the region, locale stays -1 and the
                        // region is rejected.
                        foreach (var item in obj1["countryCodes"])
                        { //COUNTRY_CODE

                            // The region is looked up in countryCodes by name, and each matching
                            // entry overwrites locale. Because locale starts at -1, a value still
                            // at -1 afterwards means no entry matched.
                            if (item["name"] == region)
                            {

                                if (Int32.TryParse((item["value"]), out locale) == false)
                                {
                                    error = ERROR_assignHwID.INVALID_REGIONCODE;
                                }
                            }

                        }
                        if (locale == -1)
                        {
                            error = ERROR_assignHwID.INVALID_REGIONCODE;
                        }
                    }

                    int hwConfigurationId = -1;
                    Dictionary<String, HWObject> dictHwConfig = new Dictionary<String, HWObject>();

                    // Build HW dictionary
                    if (error == ERROR_assignHwID.NO_ERROR)
                    {
                        // Maps each object name to its id and allowed range. A duplicate name or a
                        // non-numeric id, min or max rejects the file, and the count check also
                        // catches a loop that stopped early.
                        int HwNumberOfObjectsInNmbrIrder = 0;
                        foreach (var item in obj1["objects"])
                        {
                            HWObject obj = new HWObject();
                            obj.name = item["name"];

                            if ((int.TryParse((item["id"]), out obj.id) == false)
                                || (int.TryParse((item["min"]), out obj.minValue) == false)
                                || (int.TryParse((item["max"]), out obj.maxValue) == false))
                            {
                                error = ERROR_assignHwID.INVALID_HWCONFIGFILE;
                                break;
                            }

                            if (dictHwConfig.ContainsKey(item["name"]) == false)
                            {
                                dictHwConfig.Add((item["name"]), obj);
                                HwNumberOfObjectsInNmbrIrder++;
                            }
                            else
                            {
                                error = ERROR_assignHwID.INVALID_HWCONFIGFILE;
                                break;
                            }
                        }
                        if (HwNumberOfObjectsInNmbrIrder != HwNumberOfObjects)
                        {
                            error = ERROR_assignHwID.INVALID_HWCONFIGFILE;
                        }
                    }
                    // Check that the machine config ID is present in the HW object
                    byte[] valueArray = new byte[HwNumberOfObjects];
                    if (error == ERROR_assignHwID.NO_ERROR)
                    {
                        // error is preset to invalid and cleared only when a configuration with a
                        // matching value is found, so a machine id absent from
                        // hardwareConfigurations is rejected. A non-numeric value ends the search
                        // at that entry.
                        error = ERROR_assignHwID.INVALID_HWCONFIGFILE;
                        foreach (var hwSetting in obj1["hardwareConfigurations"])
                        {
                            if (int.TryParse((hwSetting["value"]), out hwConfigurationId) == false)
                            {
                                break;
                            }
                            if (machineCfgID == hwConfigurationId)
                            {
                                int numberOfSettings = 0;
                                error = ERROR_assignHwID.NO_ERROR;
                                // COUNTRY_CODE takes the locale found from the region instead of
                                // its listed value, and every other default must parse and lie
                                // within its object's min and max. A name missing from objects
                                // throws KeyNotFoundException, which is caught as an invalid file.
                                // With three objects of ids 0 to 2 and defaults 1, COUNTRY_CODE
                                // and 4 in that id order, valueArray becomes 1, locale, 4.
                                foreach (var setting in hwSetting["defaults"])
                                {
                                    // Find the country code setting
                                    if (setting["name"] == "COUNTRY_CODE")
                                    {
                                        valueArray[dictHwConfig["COUNTRY_CODE"].id] = (byte)locale;
                                        numberOfSettings++;
                                    }
                                    else
                                    {
                                        int tmpVal = 0;
                                        if (int.TryParse((setting["value"]), out tmpVal) == false)
                                        {
                                            error = ERROR_assignHwID.INVALID_HWCONFIGFILE;
                                            break;
                                        }
                                        if ((tmpVal <= dictHwConfig[setting["name"]].maxValue)
                                                && (tmpVal >= dictHwConfig[setting["name"]].minValue))
                                        {
                                            valueArray[dictHwConfig[setting["name"]].id] = (byte)tmpVal;
                                            numberOfSettings++;
                                        }
                                        else
                                        {
                                            error = ERROR_assignHwID.INVALID_HWCONFIGFILE;
                                            break;
                                        }
                                    }
                                }
                                // Every object must receive a value from the defaults; fewer or
                                // more settings than objects reject the file.
                                if (numberOfSettings != HwNumberOfObjects)
                                {
                                    error = ERROR_assignHwID.INVALID_HWCONFIGFILE;
                                }
                                break;
                            }
                        }
                    }

                    // Send packet to the machine
                    if (error == ERROR_assignHwID.NO_ERROR)
                    {
                        // Starts at object 0 and sends all values. Convert.ToByte throws above 255
                        // objects, and the catch below reports that as an invalid file.
                        SetRevInfo(0, Convert.ToByte(valueArray.Length), valueArray);
                    }
                }
                catch
                {
                    error = ERROR_assignHwID.INVALID_HWCONFIGFILE;
                }
            }
      
            return TItorMessageOpCode.ESetRevInfo;
           
        }

        /// <summary>
        /// The argument is the start object, the count, then objectData unchanged. numOfObjects is
        /// sent as given and is not compared with objectData's length.
        /// </summary>
        public void SetRevInfo(byte startObject, byte numOfObjects, byte[] objectData)
        {
            byte[] cmdArgs = new byte[2 + objectData.Length];
            cmdArgs[0] = startObject;
            cmdArgs[1] = numOfObjects;
            objectData.CopyTo(cmdArgs, 2);
            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.ESetRevInfo, cmdArgs);
            SendDataToDevice(cmd.getPacketBinary());
           
        }

        public void GetHistory()
        {

        }

        /// <summary>
        /// Status codes that assignMachineHwID uses internally to decide whether to go on to the
        /// next stage.
        /// </summary>
        public enum ERROR_assignHwID
        {
            NO_ERROR = 0,
            INVALID_MACHINECFGID,
            NO_VALID_HWCONFIGFILE_FOUND,
            INVALID_REGIONCODE,
            INVALID_HWCONFIGFILE,
            INVALID_ARGUMENTS
        }

        /// <summary>
        /// One entry from the configuration's objects list: id is the index of the byte sent to the
        /// device, and min and max bound the default value.
        /// </summary>
        struct HWObject
        {
            public String name;
            public int id;
            public int maxValue;
            public int minValue;
        }

        /// <summary>
        /// Same packet as SetFlourLevelLimits, without returning the opcode.
        /// </summary>
        public void SaveFlourLevelLimits(int fullLevel, int emptyLevel)
        {
            // Fill data in data buffer
            byte[] cmdArgs = new byte[2 * 4];
            BitConverter.GetBytes(fullLevel).CopyTo(cmdArgs, 0);
            BitConverter.GetBytes(emptyLevel).CopyTo(cmdArgs, 4);
            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.ESaveFlourLevelLimits, cmdArgs);
            SendDataToDevice(cmd.getPacketBinary());
        }

        /// <summary>
        /// The argument is the address in two bytes, then the byte count, so address 0x0100 and 16
        /// bytes give 00 01 10 on a little-endian host.
        /// </summary>
        public void ReadEeprom(ushort address, byte nBytes)
        {
            byte[] cmdArgs = new byte[3];
            BitConverter.GetBytes(address).CopyTo(cmdArgs, 0);
            cmdArgs[2] = nBytes;
            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.EEepromRead, cmdArgs);
            SendDataToDevice(cmd.getPacketBinary());
        }

        /// <summary>
        /// The argument is the address, nBytes, then payload. A payload longer than nBytes makes
        /// CopyTo throw ArgumentException, and a shorter one leaves trailing zeros.
        /// </summary>
        public void WriteEeprom(ushort address, byte[] payload, byte nBytes)
        {
            byte[] cmdArgs = new byte[3 + nBytes];
            BitConverter.GetBytes(address).CopyTo(cmdArgs, 0);
            cmdArgs[2] = nBytes;
            payload.CopyTo(cmdArgs, 3);
            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.EEepromWrite, cmdArgs);
            SendDataToDevice(cmd.getPacketBinary());
        }

        /// <summary>
        /// The argument is seven bytes: the server parameter id, ip in four bytes in BitConverter
        /// order, then port in two bytes. Port 8080 gives 90 1F on a little-endian host.
        /// </summary>
        public void RmsSetServerInfo(uint ip, ushort port)
        {
            byte[] cmdArgs = new byte[1 + 4 + 2];

            cmdArgs[0] = (byte)TRmsParam.ERmsParamServer;
            BitConverter.GetBytes(ip).CopyTo(cmdArgs, 1);
            BitConverter.GetBytes(port).CopyTo(cmdArgs, 5);

            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.ERmsSetParam, cmdArgs);
            SendDataToDevice(cmd.getPacketBinary());
        }

        /// <summary>
        /// The argument is the SSID parameter id, the first length bytes of ssid, then a
        /// terminating zero; BlockCopy throws if ssid holds fewer than length bytes.
        /// </summary>
        public void RmsSetApSsid(byte[] ssid, int length)
        {
            byte[] cmdArgs = new byte[1 + length + 1];

            cmdArgs[0] = (byte)TRmsParam.ERmsParamSSID;
            Buffer.BlockCopy(ssid, 0, cmdArgs, 1, length);
            cmdArgs[length + 1] = 0;

            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.ERmsSetParam, cmdArgs);
            SendDataToDevice(cmd.getPacketBinary());
        }

        /// <summary>
        /// Same layout as RmsSetApSsid, with the password parameter id.
        /// </summary>
        public void RmsSetApPassword(byte[] password, int length)
        {
            byte[] cmdArgs = new byte[1 + length + 1];

            cmdArgs[0] = (byte)TRmsParam.ERmsParamPassword;
            Buffer.BlockCopy(password, 0, cmdArgs, 1, length);
            cmdArgs[length + 1] = 0;

            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.ERmsSetParam, cmdArgs);
            SendDataToDevice(cmd.getPacketBinary());
        }

        /// <summary>
        /// The argument is the flags parameter id, then the four bytes of controlFlags.
        /// </summary>
        public void RmsSetControlFlags(uint controlFlags)
        {
            byte[] cmdArgs = new byte[1 + 4];
            cmdArgs[0] = (byte)TRmsParam.ERmsParamCflags;
            BitConverter.GetBytes(controlFlags).CopyTo(cmdArgs, 1);
            ProtocolPacket cmd = new ProtocolPacket(TItorMessageOpCode.ERmsSetParam, cmdArgs);
            SendDataToDevice(cmd.getPacketBinary());
        }      
        #endregion
    }

}
