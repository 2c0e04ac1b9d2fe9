/*
 * Builds command packets for a device, sends them over a USB HID link or hands them to an MQTT
 * sender, and routes the device's replies back to subscribers. Each public command method packs
 * its arguments into a small byte payload, wraps it in a ProtocolPacket with an opcode, and passes
 * the packet binary to SendDataToDevice. SendDataToDevice holds back everything except handshake
 * and QAFT requests until isHandshakeDone is set, then writes to the HID device or frames the
 * bytes for MQTT, depending on commInterface. USB replies arrive in OnReport, which re-arms the
 * read and passes the data to byteDataReceived; MQTT frames arrive in OnMqttDataReceived. The
 * class also checks and decodes device names, and turns a JSON hardware configuration into the
 * byte array that SetRevInfo sends.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

using System.Data;
using System.IO.Ports;
using System.Windows.Forms; //MessageBox.Show

using HidLibrary;

namespace iTor11QALibrary
{
    /// <summary>
    /// Each instance keeps its own handshake state, interface choice and subscribers. The HID
    /// handle is static, so all instances share it.
    /// </summary>
    public class FwInterface
    {
        #region MQTT connection variables
        /// <summary>
        /// Because this field is static, opening, closing or losing the device through any instance
        /// changes it for every instance. It is null whenever no USB device is open, and each USB
        /// path checks for null before using it.
        /// </summary>
        static private HidLibrary.HidDevice _device;

        /// <summary>
        /// Outside code sets this flag, and IsConnected returns it while the interface is RMSMQTT.
        /// Nothing in this class sets it.
        /// </summary>
        public bool mqttConnected = false;

        /// <summary>
        /// Outside code sets this flag, and IsConnected returns it while the interface is REPLAY.
        /// </summary>
        public bool simulationConnected = false;
        #endregion MQTT connection variable ends

        /// <summary>
        /// This is the size of _txBuffer. MqttPackagingData fills only the first 68 bytes of it: a
        /// 4-byte header and one 64-byte packet.
        /// </summary>
        public const int BUFFSIZE = 16384;

        #region Protocol constants
        /// <summary>
        /// Outgoing packets are checked against the request opcodes at byte 1, and incoming data
        /// against the response opcodes at byte 0. Only the two request opcodes can pass
        /// SendDataToDevice before the handshake. A handshake response sets isHandshakeDone, and a
        /// QAFT response is diverted into the measurement table while a callback is waiting.
        /// </summary>
        private const byte OPCODE_HANDSHAKE_REQUEST = 0x01;
        private const byte OPCODE_HANDSHAKE_RESPONSE = 0x02;
        private const byte OPCODE_QAFT_REQUEST = 0x04;
        private const byte OPCODE_QAFT_RESPONSE = 0x31;
        private const byte VALUE_FOR_CIRCUT_BOARD_VERSION = 0x02;

        /// <summary>
        /// These test-procedure IDs go into payload byte 0 of the self-test commands sent by the
        /// Do...Test methods. TPID_ROTIMAKING goes into payload byte 0 of the one-click command in
        /// DoRotiMaking.
        /// </summary>
        private const byte TPID_FLOURMOTORTEST = 8;
        private const byte TPID_KICKERMOTORTEST = 9;
        private const byte TPID_SWEEPERMOTORTEST = 10;
        private const byte TPID_VTMOTORTEST = 11;
        private const byte TPID_PRESSMOTORTEST = 12;
        private const byte TPID_KNEADERMOTORTEST = 13;
        private const byte TPID_KNEADINGCYCLETEST = 14;
        private const byte TPID_DRYRUNTEST = 15;
        private const byte TPID_WETRUNTEST = 16;
        private const byte TPID_RLTEST = 17;
        private const byte TPID_ROTIMAKING = 53;
        #endregion Protocol constants

        #region Variables used for delegates
        /// <summary>
        /// DataReceived receives each USB report whose first byte is non-zero, unless that report
        /// is a QAFT response collected by a pending measurement request. DataSent receives the 64
        /// packet bytes after byte 0 of every packet that passes the handshake gate.
        /// </summary>
        public delegate void DataReceivedHandler(byte[] reportData);
        public event DataReceivedHandler DataReceived;
        public delegate void DataSentHandler(byte[] reportData);
        public event DataSentHandler DataSent;
        /// <summary>
        /// These are plain delegate fields rather than events, and callers assign them directly.
        /// OnMqttDataReceived calls PacketDataRecieved once for each 64-byte packet of a DATA frame
        /// and PacketJsonReceived once for a JSON frame.
        /// </summary>
        public MqttPacketEventHandler PacketDataRecieved = null;
        public MqttPacketEventHandler PacketJsonReceived = null;
        public MqttPacketEventHandler ReplayPacketJsonReceived = null;

        public delegate void DeviceAttachedHandler();
        public event DeviceAttachedHandler DeviceAttached;

        public delegate void DeviceRemovedHandler();
        public event DeviceRemovedHandler DeviceRemoved;

        /// <summary>
        /// When this form is set, handlers run on its thread through Invoke (blocking) or
        /// BeginInvoke (queued). When it is null, they run on the calling thread, which for USB
        /// data is the HID library's read callback.
        /// </summary>
        private Form uiForm;
        #endregion Variables used for delegates ends

        /// <summary>
        /// Set true by a handshake response over USB, by any MQTT DATA frame, or by
        /// SetHandShakeDone. Cleared by Disconnect and by device removal. While false,
        /// SendDataToDevice drops every packet except handshake and QAFT requests.
        /// </summary>
        private bool isHandshakeDone = false;

        #region Structures and varianles for Measuremnet Values Logging and Status Query

        /// <summary>
        /// 20 is the number of min/max columns after "Measurement Type" in ExpectedValuesColNames.
        /// doProcessExpectedResultData reads exactly that many 16-bit values from each report. 10
        /// likewise matches the ten value names after the type column in ActualValuesColNames.
        /// </summary>
        public const int EXPECTED_MEASUREMENT_DATAITEMS = 20;
        public const int ACTUAL_MEASUREMENT_DATAITEMS = 10;

        /// <summary>
        /// RequestExpectedMeasurementDataset sets these three fields together. A non-null callback
        /// means a dataset is still being collected. The callback is cleared after the last packet
        /// arrives, so later QAFT responses go to DataReceived again.
        /// </summary>
        private DataTable expectedResults;
        private TTestCase currentTestCase;
        private MeasurementDatasetAvailableCallback dataReportReadyCallback = null;
        public delegate void MeasurementDatasetAvailableCallback(TTestCase aCase, DataTable expectedResults);

        /// <summary>
        /// There are 21 names. Their order fixes the column positions written by
        /// doProcessExpectedResultData: column 0 holds the test case byte, and columns 1 to 20 hold
        /// the values in min, max pairs.
        /// </summary>
        public static string[] ExpectedValuesColNames = { "Measurement Type",
        "subAssemblyTime(min)", "subAssemblyTime(max)", "peakCurr(min)", "peakCurr(max)",
        "avgCurr(min)", "avgCurr(max)", "cycleTime(min)", "cycleTime(max)",
        "avgRpm(min)", "avgRpm(max)", "encCount(min)", "encCount(max)",
        "maxTemp(min)", "maxTemp(max)", "minTemp(min)", "minTemp(max)",
        "data1(min)", "data1(max)", "data2(min)", "data2(max)" };

        public static string[] ActualValuesColNames = {"Measurement Type",
        "subAssemblyTime", "peakCurr", "avgCurr", "cycleTime",
        "avgRpm", "encCount", "maxTemp", "minTemp", "data1", "data2"};

        #endregion Structures and varianles for Measuremnet Values Logging and Status Query

        public const int N_SETTING_HIST_ENTRY = 20;

        #region Communication variables for connection, transmit and receive
        /// <summary>
        /// MqttPackagingData reuses this buffer for every MQTT send. It therefore passes a clone
        /// onward, so that a queued send is not overwritten by the next packet.
        /// </summary>
        private byte[] _txBuffer = new byte[BUFFSIZE];

        #endregion Communication variables for connection, transmit and receive

        /// <summary>
        /// USB is the first member and therefore the enum's default value. A new instance routes
        /// through USB until SetCommInterface chooses another family. NONECONNECTED makes
        /// IsConnected return false and SendDataToDevice send nothing.
        /// </summary>
        public enum CommInterfaceFamily
        {
            USB,
            RMSMQTT,
            REPLAY,
            NONECONNECTED
        }

        /// <summary>
        /// SG starts at 1 and each following code counts up, so EU is 7. newNamingProtocol maps the
        /// two region letters of a name to these values and packs them into bits 16 to 19.
        /// </summary>
        public enum CountryCode
        {
            SG = 1,
            US,
            CA,
            UK,
            AU,
            ME,
            EU
        };

        /// <summary>
        /// These are the results of assignMachineHwID. Each step runs only while the result is
        /// still NO_ERROR, so the first error found is the one returned.
        /// </summary>
        public enum ERROR_assignHwID
        {
            NO_ERROR,
            INVALID_MACHINECFGID,
            NO_VALID_HWCONFIGFILE_FOUND,
            INVALID_REGIONCODE,
            INVALID_HWCONFIGFILE,
            INVALID_ARGUMENTS
        };

        /// <summary>
        /// This is the first byte of every MQTT frame. 0x7B is the ASCII code for '{', so a frame
        /// of JSON text is recognized by its opening brace. Frames starting with LOG or any other
        /// value fall through OnMqttDataReceived unhandled.
        /// </summary>
        public enum ProtocalDataType : byte
        {
            DATA = 0x02,
            LOG = 0x04,
            JSON = 0x7B,
        }

        /// <summary>
        /// Holds one entry of the "objects" array in the hardware configuration: its name, its slot
        /// in the encoding array, and the inclusive range that a default value must fall within.
        /// </summary>
        private struct hwObject
        {
            public string name;
            public int id;		        // also works as the index in an array of 'ref encodings'
            public int maxValue;
            public int minValue;
        };

        private CommInterfaceFamily commInterface;

        /// <summary>
        /// Events raised by this instance are marshalled onto uiForm's thread. This constructor
        /// does not touch isHandshakeDone, which starts false as a field default anyway.
        /// </summary>
        public FwInterface(Form uiForm)
        {
            this.uiForm = uiForm;
        }

        /// <summary>
        /// Leaves uiForm null, so every event and callback runs directly on the thread that raises
        /// it.
        /// </summary>
        public FwInterface()
        {
            isHandshakeDone = false;
        }

        /// <summary>
        /// Closes the shared HID device if one is open and forces the handshake to be repeated.
        /// Event subscriptions and commInterface are left unchanged.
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
        /// Acts only when commInterface is USB; in the other modes the given device is ignored. The
        /// device is opened, a first asynchronous read is started with OnReport as its callback,
        /// and insertion and removal handlers are attached. Any exception is logged and Disconnect
        /// closes the device again.
        /// </summary>
        public void ConnectToRotimatic(HidLibrary.HidDevice aDevice)
        {
            try
            {
                if (commInterface == CommInterfaceFamily.USB)
                { 

                    _device = aDevice;
                    if (_device != null)
                    {
                        _device.OpenDevice();

                        // This starts the read chain. OnReport starts the next read each time, so
                        // this one call keeps reports flowing until the device is no longer
                        // connected.
                        _device.ReadReport(OnReport);
                        _device.Inserted += _device_Inserted;
                        _device.Removed += _device_Removed;
                        // Switches on the library's device monitoring, which is what raises the
                        // Inserted and Removed events attached just above.
                        _device.MonitorDeviceEvents = true;
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("FwInterface::ConnectToRotimatic() " + e.Message);
                Disconnect();
            }
        }

        /// <summary>
        /// Each family has its own source of truth: the simulation flag for REPLAY, the open HID
        /// handle for USB, and the MQTT flag for RMSMQTT. NONECONNECTED always gives false.
        /// </summary>
        public bool IsConnected()
        {
            if (commInterface == CommInterfaceFamily.REPLAY)
            {
                return simulationConnected;
            }
            else if (commInterface == CommInterfaceFamily.USB)
            {
                return (_device != null) && _device.IsConnected;
            } else if (commInterface == CommInterfaceFamily.RMSMQTT)
            {
                return mqttConnected;
            }

            return false;
        }

        public bool IsHandshakeDone()
        {
            return isHandshakeDone;
        }

        /// <summary>
        /// Runs when the library reports that the device was removed. DeviceRemoved is invoked
        /// synchronously on the UI thread when there is a form. After that, the attached, received
        /// and sent subscriptions are dropped, but only if DeviceRemoved had a subscriber, so
        /// subscribers must attach again after reconnecting.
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
                //For every monitored device event, the event handles will need to be recritten as shown in the example below:
                DeviceAttached = null;
                DataReceived = null;
                DataSent = null;
            }
            // The handle is dropped without CloseDevice. The next connection must go through
            // ConnectToRotimatic again and then repeat the handshake.
            _device = null;
            isHandshakeDone = false;
        }

        /// <summary>
        /// Forwards the library's insertion event to DeviceAttached, synchronously on the UI thread
        /// when a form is present. It does not reopen the device or restart reads.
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
        /// Public entry for sending a packet that is already built. It goes through the same
        /// handshake gate and routing as the command methods.
        /// </summary>
        public void CallSendData(byte[] data)
        {
            SendDataToDevice(data);
        }
        /// <summary>
        /// Null input is ignored. Byte 1 of the packet is read as the opcode for the handshake
        /// gate. After sending, bytes 1 to 64 are copied out for DataSent, so a packet must be at
        /// least 65 bytes long. The same 64 bytes are what MqttPackagingData frames.
        /// </summary>
        private void SendDataToDevice(byte[] data)
        {
            if (data == null)
                return;
            // Before the handshake, only the handshake request and QAFT request opcodes get
            // through. Any other command is logged and dropped without being sent or reported to
            // DataSent.
            if (isHandshakeDone == false && (OPCODE_HANDSHAKE_REQUEST != data[1] && OPCODE_QAFT_REQUEST != data[1]))
            {
                Console.WriteLine("SendDataToDevice(): return point 1");
                return;
            }

            // USB writes the whole packet to the open device and does nothing if none is open.
            // RMSMQTT frames the packet for the MQTT sender. REPLAY and NONECONNECTED send
            // nothing, but the packet is still reported to DataSent.
            if (commInterface == CommInterfaceFamily.USB)
            {
                if (_device != null)
                {
                    _device.Write(data);
                }
            } else if (commInterface == CommInterfaceFamily.RMSMQTT)
            {
                MqttPackagingData(data);
            }
            
            // A new array is made for each send because logSentData may queue it with BeginInvoke;
            // a shared buffer could change before the handler ran.
            byte[] reportData = new byte[64];
            for (int i = 0; i < 64; i++)
            {
                reportData[i] = data[i + 1];
            }

            logSentData(reportData);
        }

        /// <summary>
        /// Reports sent packets. With a form, BeginInvoke queues the handler and returns at once;
        /// without one, the handler runs on the sending thread.
        /// </summary>
        private void logSentData(byte[] data)
        {
            if (DataSent != null)
            {
                if (uiForm != null)
                {
                    uiForm.BeginInvoke(DataSent, data);
                }
                else
                {
                    DataSent(data);
                }
            }
        }

        /// <summary>
        /// Handles reports only in USB mode and stops the read chain once the device is gone. If
        /// commInterface changes away from USB, no new read is started, so the chain also ends.
        /// </summary>
        private void OnReport(HidReport report)
        {
            if (this.commInterface == CommInterfaceFamily.USB)
            {
                if (!IsConnected())
                {
                    return;
                }

                // A first byte of zero is treated as an empty report and is not forwarded, but the
                // next read is still started.
                if (report.Data[0] != 0x00)
                {
                    byteDataReceived(report.Data);
                }

                // The read is re-armed only while a device is still open and connected; otherwise
                // the chain of reads ends here.
                if (_device != null && IsConnected())
                {
                    _device.ReadReport(OnReport);
                }
            }
        }

        /// <summary>
        /// Byte 0 of incoming data is the opcode. A handshake response marks the handshake done and
        /// is still passed on to DataReceived. A QAFT response is consumed by the measurement
        /// collector only while a callback is pending; otherwise it also reaches DataReceived.
        /// </summary>
        private void byteDataReceived(byte[] data)
        {
            if (OPCODE_HANDSHAKE_RESPONSE == data[0])
            {
                isHandshakeDone = true;
            }

            if (dataReportReadyCallback != null && OPCODE_QAFT_RESPONSE == data[0])
            {
                doProcessExpectedResultData(data);
                return;
            }

            if (DataReceived != null)
            {
                if (uiForm != null)
                {
                    // BeginInvoke needs the form's window handle. Before the handle exists the
                    // report is dropped and a message box is shown instead.
                    if (uiForm.IsHandleCreated)
                    {
                        uiForm.BeginInvoke(DataReceived, data);
                    }
                    else
                    {
                        MessageBox.Show("Handle was not created");
                    }
                }
                else
                {
                    DataReceived(data);
                }
            }
        }

        /// <summary>
        /// Sends the 5-byte handshake payload: the console version as four BitConverter bytes, then
        /// the board-version constant. Completion is not awaited here; isHandshakeDone becomes true
        /// only when a response arrives. Exceptions are logged and not rethrown.
        /// </summary>
        public void InitiateHandshake(uint consoleVersionInfo)
        {
            try
            {
                byte[] data = new byte[5];
                Console.WriteLine("InitiateHandshake()");
                // 1) pack console fw version to the data stream
                BitConverter.GetBytes(consoleVersionInfo).CopyTo(data, 0);
                // 2) pack Circut Board version to the data stream
                data[4] = VALUE_FOR_CIRCUT_BOARD_VERSION;
                // 3) send to device
                ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.EConnectHandshakeInit, data);
                SendDataToDevice(p.getPacketBinary());
            }
            catch (Exception e)
            {
                Console.WriteLine("Form1::Connect() " + e.Message);
            }
        }

        /// <summary>
        /// Same layout as the other overload, except that byte 4 carries the given mode instead of
        /// the board-version constant.
        /// </summary>
        public void InitiateHandshake(uint consoleVersionInfo, tMode mode)
        {
            try
            {
                byte[] data = new byte[5];
                Console.WriteLine("InitiateHandshake()");
                // 1) pack console fw version to the data stream
                BitConverter.GetBytes(consoleVersionInfo).CopyTo(data, 0);
                // 2) pack Circut Board version to the data stream
                data[4] = (byte)mode;
                // 3) send to device
                ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.EConnectHandshakeInit, data);
                SendDataToDevice(p.getPacketBinary());
            }
            catch (Exception e)
            {
                Console.WriteLine("Form1::Connect() " + e.Message);
            }
        }
        public void SettingsDumping()
        {
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.ESettingsDump);
            SendDataToDevice(p.getPacketBinary());
        }

        /// <summary>
        /// The payload is two bytes: the motor ID, then the direction.
        /// </summary>
        public void MoveMotor(ItorMotor aMotor, TMotorDirection aMotorDirection)
        {
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.EmotorMove, (byte)aMotor, (byte)aMotorDirection);
            SendDataToDevice(p.getPacketBinary());
        }
        public void ResetPressCalibration()
        {
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.EResetPressCalibration);
            SendDataToDevice(p.getPacketBinary());
        }
        public void ResetVtCalibration()
        {
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.EResetVtCalibration);
            SendDataToDevice(p.getPacketBinary());
        }

        /// <summary>
        /// The single payload byte is the motor ID.
        /// </summary>
        public void ResetStableCurrent(ItorMotor motorId)
        {
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.EResetStableCurrent, (Byte)motorId);
            SendDataToDevice(p.getPacketBinary());
        }

        /// <summary>
        /// The 32-bit mask is sent as its four BitConverter bytes.
        /// </summary>
        public void AdaptiveEnableDisable(uint adaptiveEnables)
        {
            byte[] l_data = BitConverter.GetBytes(adaptiveEnables);
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.EEnableAdaptive, l_data);
            SendDataToDevice(p.getPacketBinary());
        }

        /// <summary>
        /// Only values strictly between 0 and 2 are sent, so both 0 and 2 are rejected.
        /// Out-of-range values show a message box and send nothing.
        /// </summary>
        public void SaveAdptiveCalFactor(float adaptiveCalibrationCoeff)
        {
            if ((adaptiveCalibrationCoeff > 0) && (adaptiveCalibrationCoeff < 2))
            {
                byte[] data = BitConverter.GetBytes(adaptiveCalibrationCoeff);
                ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.ESaveAdaptiveCalFactor, data);
                SendDataToDevice(p.getPacketBinary());
            }
            else
            {
                MessageBox.Show("Adaptive Calibration Factor must be between 2.0 and 0.0");
            }
        }

        /// <summary>
        /// The offset must lie strictly inside -7 to +7; the endpoints themselves are rejected. The
        /// float is sent as four bytes.
        /// </summary>
        public void SaveAdptiveHardnessOffset(float adaptiveHardnessOffset)
        {
            if ((adaptiveHardnessOffset < 7.0f) && (adaptiveHardnessOffset > -7.0f))
            {
                byte[] data = BitConverter.GetBytes(adaptiveHardnessOffset);
                ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.ESaveHardnessOffset, data);
                SendDataToDevice(p.getPacketBinary());
            }
            else
            {
                MessageBox.Show("Adaptive Hardness Offset must be between +7.0 and -7.0");
            }
        }

        /// <summary>
        /// The action byte is passed through as the only payload byte.
        /// </summary>
        public void GetDispensingCalibrationData(byte action)
        {
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.EGetDispensingSlopes, action);
            SendDataToDevice(p.getPacketBinary());
        }

        /// <summary>
        /// The caller's bytes become the payload unchanged. This method does not check their length
        /// or layout.
        /// </summary>
        public void SetDispensingCalibrationData(byte[] calibrationData)
        {
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.ESetDispensingSlopes, calibrationData);
            SendDataToDevice(p.getPacketBinary());
        }

        /// <summary>
        /// Same open range and four-byte float encoding as the hardness offset, under a different
        /// opcode.
        /// </summary>
        public void SaveAdptiveSizeOffset(float adaptiveSizeOffset)
        {
            if ((adaptiveSizeOffset < 7.0f) && (adaptiveSizeOffset > -7.0f))
            {
                byte[] data = BitConverter.GetBytes(adaptiveSizeOffset);
                ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.ESaveSizeOffset, data);
                SendDataToDevice(p.getPacketBinary());
            }
            else
            {
                MessageBox.Show("Adaptive Size Offset must be between +7.0 and -7.0");
            }
        }

        public void SimulateSystemHang()
        {
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.ESimulateSystemHang);
            SendDataToDevice(p.getPacketBinary());
        }

        public void GetAllMotorsPositions()
        {
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.EDcMotorEncoderRead);
            SendDataToDevice(p.getPacketBinary());
        }

        public void SimulateException()
        {
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.ESimulateExepction);
            SendDataToDevice(p.getPacketBinary());
        }

        /// <summary>
        /// The four-byte float is copied into a separate 4-byte array before being packed.
        /// </summary>
        public void AdptiveSendLoadCellSensitivity(float akFactor)
        {
            byte[] l_akBytes = BitConverter.GetBytes(akFactor);
            byte[] l_data = new byte[4];
            l_akBytes.CopyTo(l_data, 0);

            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.ESaveLoadCellSensitivity, l_data);
            SendDataToDevice(p.getPacketBinary());
        }

        /// <summary>
        /// The payload is four bytes: type in bytes 0 to 1 and key in bytes 2 to 3, each in
        /// BitConverter order.
        /// </summary>
        public void GetSettingsHistory(UInt16 type, UInt16 key)
        {
            byte[] data = new byte[4];
            BitConverter.GetBytes(type).CopyTo(data, 0);
            BitConverter.GetBytes(key).CopyTo(data, 2);
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.EGetSettingsHistory, data);
            SendDataToDevice(p.getPacketBinary());
        }

        public void GetAdaptiveHistory(byte Idx)
        {
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.EGetAdaptiveHistory, Idx);
            SendDataToDevice(p.getPacketBinary());
        }

        public void GetRevInfo(byte ObjectID)
        {
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.EGetRevInfo, ObjectID);
            SendDataToDevice(p.getPacketBinary());
        }

        /// <summary>
        /// The payload is the start object, then the object count, then the object bytes.
        /// numOfObjects is sent as given and is not compared with objectData.Length.
        /// assignMachineHwID calls this method with start 0 and the full encoding array.
        /// </summary>
        public void SetRevInfo(byte startObject, byte numOfObjects, byte[] objectData)
        {
            byte[] data = new byte[2 + objectData.Length];
            data[0] = startObject;
            data[1] = numOfObjects;
            objectData.CopyTo(data, 2);

            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.ESetRevInfo, data);
            SendDataToDevice(p.getPacketBinary());
        }

        public void GetRotiStats()
        {
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.EGetRotiStats);
            SendDataToDevice(p.getPacketBinary());
        }

        /// <summary>
        /// The payload is three bytes: a leading zero, then the 16-bit batch number. For example,
        /// batch 258 gives 00 02 01 on a little-endian host.
        /// </summary>
        public void GetBatchInfo(UInt16 batchNo)
        {

            byte[] batchNoBytes = BitConverter.GetBytes(batchNo);

            byte[] aBatchInfo = new byte[1 + batchNoBytes.Length];

            batchNoBytes.CopyTo(aBatchInfo, 1);

            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.EGetBatchInfo, aBatchInfo);
            SendDataToDevice(p.getPacketBinary());
        }
        /// <summary>
        /// A private copy of the caller's array is packed, so later changes to batchInfo do not
        /// affect this packet.
        /// </summary>
        public void UpdateBatchInfo(byte[] batchInfo)
        {

            byte[] data = new byte[batchInfo.Length];
            batchInfo.CopyTo(data, 0);
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.EUpdateBatchInfo, data);
            SendDataToDevice(p.getPacketBinary());
        }
        /// <summary>
        /// The 32-bit enable mask is copied into a 4-byte payload.
        /// </summary>
        public void SendEnableDisableLog(uint aEnableDisableData)
        {
            byte[] aLoggingEnDisBytes = BitConverter.GetBytes(aEnableDisableData);
            byte[] aLogDataReq = new byte[4];


            aLoggingEnDisBytes.CopyTo(aLogDataReq, 0);
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.ELoggingEnDisCom, aLogDataReq);
            SendDataToDevice(p.getPacketBinary());
        }

        public void SendPIDGains(byte[] data)
        {
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.EPIDGainsCom, data);
            SendDataToDevice(p.getPacketBinary());
        }

        /// <summary>
        /// The payload is five bytes: the motor ID, then the 32-bit target position. For example,
        /// position 1000 gives motor, E8, 03, 00, 00 on a little-endian host.
        /// </summary>
        public void MoveMotorToPosition(ItorMotor aMotor, UInt32 aPosition)
        {
            byte[] positionBytes = BitConverter.GetBytes(aPosition);

            byte[] aMotorDataReq = new byte[5];

            aMotorDataReq[0] = (byte)aMotor;

            positionBytes.CopyTo(aMotorDataReq, 1);

            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.EMotorMoveToPosition, aMotorDataReq);
            SendDataToDevice(p.getPacketBinary());
        }
        public void CalibrateMotor(ItorMotor aMotor)
        {
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.EDcMotorCaibrate, (byte)aMotor);
            SendDataToDevice(p.getPacketBinary());
        }
        public void StopMotor(ItorMotor aMotor)
        {
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.EMotorStop, (byte)aMotor);
            SendDataToDevice(p.getPacketBinary());
        }
        public void MoveKneader(TKneaderSpeed aSpeed)
        {
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.EKneaderMove, (byte)aSpeed);
            SendDataToDevice(p.getPacketBinary());
        }
        public void StopKneader()
        {
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.EKneaderStop);
            SendDataToDevice(p.getPacketBinary());
        }
        public void BeginPressCycle()
        {
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.ECyclePress);
            SendDataToDevice(p.getPacketBinary());
        }
        public void BeginPressAndRoastCompleteCycle()
        {
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.ECyclePressAndRoastComplete);
            SendDataToDevice(p.getPacketBinary());
        }

        public void BeginRoastCycle()
        {
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.ECycleRoast);
            SendDataToDevice(p.getPacketBinary());
        }
        public void BeginTrasnferRotiToRoastCycle()
        {
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.ECycleRotiRoastTransfer);
            SendDataToDevice(p.getPacketBinary());
        }
        public void BeginTrasnferRotiOutCycle()
        {
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.ECycleRotiTransferOut);
            SendDataToDevice(p.getPacketBinary());
        }
        public void BeginFlourDispenseCycle()
        {
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.ECycleFlourDispense);
            SendDataToDevice(p.getPacketBinary());
        }

        /// <summary>
        /// Byte 4 is a flag: 0x00 when the compartment value is zero, 0xFF otherwise. For example,
        /// compartment 3 gives 03 00 00 00 FF. The overload without an argument sends no payload at
        /// all.
        /// </summary>
        public void BeginFlourDispenseCycle(int flourDispenseCompartment)
        {
            byte[] aFlourDispensingQueryData = new byte[5];

            BitConverter.GetBytes(flourDispenseCompartment).CopyTo(aFlourDispensingQueryData, 0);

            if (flourDispenseCompartment == 0)
            {
                aFlourDispensingQueryData[4] = 0x00;

            }
            else
            {
                aFlourDispensingQueryData[4] = 0xFF;
            }

            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.ECycleFlourDispense, aFlourDispensingQueryData);
            SendDataToDevice(p.getPacketBinary());
        }
        public void BeginWaterDispenseCycle()
        {
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.ECycleWaterDispense);
            SendDataToDevice(p.getPacketBinary());
        }
        /// <summary>
        /// Same layout as the flour version: a 4-byte duration followed by 0x00 for zero or 0xFF
        /// for any other value. So 500 ms becomes F4 01 00 00 FF.
        /// </summary>
        public void BeginWaterDispenseCycle(int waterDispenseTimeMs)
        {
            byte[] aWaterDispenseQueryData = new byte[5];

            BitConverter.GetBytes(waterDispenseTimeMs).CopyTo(aWaterDispenseQueryData, 0);

            if (waterDispenseTimeMs == 0)
            {
                aWaterDispenseQueryData[4] = 0x00;

            }
            else
            {
                aWaterDispenseQueryData[4] = 0xFF;
            }

            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.ECycleWaterDispense, aWaterDispenseQueryData);
            SendDataToDevice(p.getPacketBinary());
        }
        public void BeginOilDispenseCycle()
        {
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.ECycleOilDispense);
            SendDataToDevice(p.getPacketBinary());
        }
        /// <summary>
        /// Uses the same five-byte form as the water and flour commands: the time, then a non-zero
        /// flag.
        /// </summary>
        public void BeginOilDispenseCycle(int oilDispenseTime)
        {
            byte[] oilDispenseQueryData = new byte[5];

            BitConverter.GetBytes(oilDispenseTime).CopyTo(oilDispenseQueryData, 0);

            if (oilDispenseTime == 0)
            {
                oilDispenseQueryData[4] = 0x00;

            }
            else
            {
                oilDispenseQueryData[4] = 0xFF;
            }

            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.ECycleOilDispense, oilDispenseQueryData);
            SendDataToDevice(p.getPacketBinary());
        }
        public void BeginSweeperCycle()
        {
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.ECycleTransferDough);
            SendDataToDevice(p.getPacketBinary());
        }
        public void DoughTransferCycle()
        {
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.ECompleteCycleTransferDough);
            SendDataToDevice(p.getPacketBinary());
        }
        public void BeginKneaderCycle()
        {
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.ECycleKneading);
            SendDataToDevice(p.getPacketBinary());
        }

        public void BeginSizeEstimation()
        {
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.EEstimateSize);
            SendDataToDevice(p.getPacketBinary());
        }

        public void PressMotorMove(TMotorDirection aMotorDirection)
        {
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.EPressMove, (byte)aMotorDirection);
            SendDataToDevice(p.getPacketBinary());
        }
        public void PressMotorStop()
        {
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.EPressStop);
            SendDataToDevice(p.getPacketBinary());
        }


        public void RequestTemperature()
        {
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.ETemperatureStatus);
            SendDataToDevice(p.getPacketBinary());
        }
        /// <summary>
        /// The payload is the heater ID and 1 or 0 for enabled, since Convert.ToByte maps true to
        /// 1.
        /// </summary>
        public void TemperatureControlEnabled(TTemperatureSensor aHeater, bool isEnabled)
        {
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.ETemperatureControl, (byte)aHeater, Convert.ToByte(isEnabled));
            SendDataToDevice(p.getPacketBinary());
        }


        public void RequestFlourLevel()
        {
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.ESensorStatus);
            SendDataToDevice(p.getPacketBinary());
        }

        public void RequestVersionAndSerial()
        {
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.ESystemInitPacketWithVersionAndSerial);
            SendDataToDevice(p.getPacketBinary());
        }
        public void ResetEEPROMToDefault()
        {
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.ESettingsResetToDefault);
            SendDataToDevice(p.getPacketBinary());
        }
        public void GetItorSystemStates()
        {
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.EItorSystemStates);
            SendDataToDevice(p.getPacketBinary());
        }
        public void FrontPanelCtrl(FrontPanelBtn frontPanelBtn)
        {
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.EFrontPanelCtrl, (byte)frontPanelBtn);
            SendDataToDevice(p.getPacketBinary());
        }
        /// <summary>
        /// The payload is six bytes: the key, the write-to-EEPROM flag (1 or 0), then the 4-byte
        /// value. For example, a key with value 1000 and write true gives key, 01, E8, 03, 00, 00.
        /// </summary>
        public void ApplyGlobalSetting(TGlobalSettingKey aKey, int val, bool writeToEEPROM)
        {
            byte[] aSerializedByteArr = BitConverter.GetBytes(val);
            byte[] aKeyVal = new byte[6];

            aKeyVal[0] = (byte)aKey;
            aKeyVal[1] = Convert.ToByte(writeToEEPROM);
            aSerializedByteArr.CopyTo(aKeyVal, 2);

            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.EGlobalSettingUpdate, aKeyVal);
            SendDataToDevice(p.getPacketBinary());
        }

        /// <summary>
        /// Recipe settings share the global key space and opcode, so this method simply forwards.
        /// </summary>
        public void ApplyRecipeSetting(TGlobalSettingKey aKey, int val, bool writeToEEPROM)
        {
            ApplyGlobalSetting(aKey, val, writeToEEPROM);
        }

        /// <summary>
        /// The payload is three bytes: subsystem ID, write flag, then the minimum severity level.
        /// </summary>
        public void ApplyLogSevLevSetting(TSubSystemID subSysId, byte val, bool writeToEEPROM)
        {
            byte[] aKeyVal = new byte[3];

            aKeyVal[0] = (byte)subSysId;
            aKeyVal[1] = Convert.ToByte(writeToEEPROM);
            aKeyVal[2] = val;

            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.ESubSysMinLogSevLevUpdate, aKeyVal);
            SendDataToDevice(p.getPacketBinary());
        }

        public void OverrideRotimaticMode(tMode mode)
        {
            byte[] data = new byte[1];
            data[0] = (byte)mode;
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.EModeUpdate, data);
            SendDataToDevice(p.getPacketBinary());
        }

        /// <summary>
        /// Byte 0 is always sent as zero; recipe and flour IDs follow in bytes 1 and 2.
        /// </summary>
        public void SelectRecipeFlour(eGlobalRecipeID recipeID, eGlobalFlourID flourID)
        {
            byte[] data = new byte[3];

            data[0] = (byte)0x00;
            data[1] = (byte)recipeID;
            data[2] = (byte)flourID;

            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.ERecipeFlourSelect, data);
            SendDataToDevice(p.getPacketBinary());
        }

        /// <summary>
        /// The 16-bit passcode is sent as two bytes and is not checked here.
        /// </summary>
        public void RestartAdaptive(UInt16 passcode)
        {
            byte[] data = new byte[2];

            BitConverter.GetBytes(passcode).CopyTo(data, 0);

            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.ERestartAdaptive, data);
            SendDataToDevice(p.getPacketBinary());
        }

        public void ReadGlobalSetting(TGlobalSettingKey akey)
        {
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.EGlobalSettingRead, (byte)akey);
            SendDataToDevice(p.getPacketBinary());
        }
        public void ResetItor()
        {
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.ESystemImmediateStop);
            SendDataToDevice(p.getPacketBinary());
        }
        public void ReadRecipeSetting(TGlobalSettingKey aRecipeKey)
        {
            ReadGlobalSetting(aRecipeKey);
        }


        private void updateMotorRecord()
        {
        }

        /// <summary>
        /// Nothing is sent if either argument is negative. Values above 255 are cut to their low
        /// byte by the cast, so port 256 goes out as 0.
        /// </summary>
        public void PinStateQuery(Int32 portid, Int32 bit)
        {
            if ((portid >= 0) && (bit >= 0))
            {

                ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.EAdvancedPINStatus, (byte)portid, (byte)bit);
                SendDataToDevice(p.getPacketBinary());
            }
        }

        /// <summary>
        /// Unlike PinStateQuery, this method has no sign check; both numbers are cast straight to
        /// bytes, followed by 1 or 0 for on.
        /// </summary>
        public void PinSetState(Int32 portid, Int32 bit, bool setOn)
        {
            byte[] aPinSetStateData = new byte[3];

            aPinSetStateData[0] = (byte)portid;
            aPinSetStateData[1] = (byte)bit;
            aPinSetStateData[2] = Convert.ToByte(setOn);
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.EAdvancedPINSet, aPinSetStateData);

            SendDataToDevice(p.getPacketBinary());
        }

        /// <summary>
        /// Uses the same fan opcode as FanSideControl; the selector byte 0x01 here and 0x02 there
        /// picks the fan.
        /// </summary>
        public void FanBackControl(bool isOn)
        {
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.EFanControl, (byte)0x01, Convert.ToByte(isOn));
            SendDataToDevice(p.getPacketBinary());
        }
        public void FanSideControl(bool isOn)
        {
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.EFanControl, (byte)0x02, Convert.ToByte(isOn));
            SendDataToDevice(p.getPacketBinary());
        }
        /// <summary>
        /// The index is cast to FrontPanelBtn without checking whether it names a defined button.
        /// </summary>
        public void SendButtonPress(int index)
        {
            FrontPanelCtrl((FrontPanelBtn)index);
        }

        public void RunWaterOilPWM(ItorMotor aMotor, byte aOnOff)
        {
            byte[] aRunPWMData = new byte[2];

            aRunPWMData[0] = (byte)aMotor;
            aRunPWMData[1] = aOnOff;

            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.EWaterOilPWMRun, aRunPWMData);

            SendDataToDevice(p.getPacketBinary());
        }
        /// <summary>
        /// The one-byte form comes from Convert.ToByte on the enum. The two-byte overload adds the
        /// sensor ID as byte 1.
        /// </summary>
        public void RunTest(TTestCase aCase)
        {
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.EExecuteSelfTest, Convert.ToByte(aCase));
            SendDataToDevice(p.getPacketBinary());
        }
        public void RunTest(TTestCase aCase, TTemperatureSensor aSensor)
        {
            byte[] data = new byte[2];
            data[0] = (byte)aCase;
            data[1] = (byte)aSensor;
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.EExecuteSelfTest, data);
            SendDataToDevice(p.getPacketBinary());
        }
        public void StopTest(TTestCase aCase)
        {
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.EStopSelfTest, Convert.ToByte(aCase));
            SendDataToDevice(p.getPacketBinary());
        }
        /// <summary>
        /// Only counts 1 to 20 are sent; anything else shows a message box. Convert.ToUInt16 throws
        /// an OverflowException for a negative count or one above 65535 before the range check, and
        /// that exception is not caught here. The device counts from 0, so the value is reduced by
        /// one: 5 rotis go out as TPID_ROTIMAKING, 04, 00.
        /// </summary>
        public void DoRotiMaking(int aNumberOfRotis)
        {

            UInt16 uData = Convert.ToUInt16(aNumberOfRotis);

            if ((uData > 0) && (uData <= 20))
            {
                uData = (UInt16)(uData - 1);

                // Based on the documentation:
                // The count starts uisng 0 for 1 roti. When the last roti is complete we get the event message.
                // So add here a -1  
                byte[] aRotiMakingData = BitConverter.GetBytes(uData);
                byte[] aData = new byte[3];

                aData[0] = TPID_ROTIMAKING;

                aRotiMakingData.CopyTo(aData, 1);

                ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.EOneClickRoti, aData);
                SendDataToDevice(p.getPacketBinary());
            }
            else
            {
                MessageBox.Show("Please Enter roites between 1-20");
            }
        }

        /// <summary>
        /// The count byte is sent as given, with no range check and no minus-one adjustment.
        /// </summary>
        public void QaftControlRotiMake(byte aNumberOfRotis)
        {
            byte[] data = new byte[1];
            data[0] = aNumberOfRotis;
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.EDoughAndRotiMakeControl, data);
            SendDataToDevice(p.getPacketBinary());
        }

        /// <summary>
        /// The payload is three bytes: test ID, then the count as a 16-bit value with no
        /// adjustment. 3 runs gives TPID_DRYRUNTEST, 03, 00. The other Do...Test methods use the
        /// same layout with their own test IDs.
        /// </summary>
        public void DoDryRunTest(int aNumberOfRotis)
        {
            byte[] aRotiMakingData = BitConverter.GetBytes(Convert.ToUInt16(aNumberOfRotis));
            byte[] aData = new byte[3];
            aData[0] = TPID_DRYRUNTEST;
            aRotiMakingData.CopyTo(aData, 1);
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.EExecuteSelfTest, aData);

            SendDataToDevice(p.getPacketBinary());
        }

        public void DoWetRunTest(int aNumberOfRotis)
        {
            byte[] aRotiMakingData = BitConverter.GetBytes(Convert.ToUInt16(aNumberOfRotis));
            byte[] aData = new byte[3];
            aData[0] = TPID_WETRUNTEST;
            aRotiMakingData.CopyTo(aData, 1);
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.EExecuteSelfTest, aData);

            SendDataToDevice(p.getPacketBinary());
        }

        public void DoFlMotorTest(int aNumberOfFlMotorcycles)
        {
            byte[] aFlMotorRunData = BitConverter.GetBytes(Convert.ToUInt16(aNumberOfFlMotorcycles));
            byte[] aData = new byte[3];

            aData[0] = TPID_FLOURMOTORTEST; // TestCaseID
            aFlMotorRunData.CopyTo(aData, 1);

            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.EExecuteSelfTest, aData);

            SendDataToDevice(p.getPacketBinary());
        }
        
        public void DoKneadingCycleTest(int aNumberOfFlMotorcycles)
        {
            byte[] aFlMotorRunData = BitConverter.GetBytes(Convert.ToUInt16(aNumberOfFlMotorcycles));
            byte[] aData = new byte[3];

            aData[0] = TPID_KNEADINGCYCLETEST; // TestCaseID
            aFlMotorRunData.CopyTo(aData, 1);

            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.EExecuteSelfTest, aData);

            SendDataToDevice(p.getPacketBinary());
        }
 
        public void DoKickerMotorTest(int aNumberOfFlMotorcycles)
        {
            byte[] aFlMotorRunData = BitConverter.GetBytes(Convert.ToUInt16(aNumberOfFlMotorcycles));
            byte[] aData = new byte[3];

            aData[0] = TPID_KICKERMOTORTEST; // TestCaseID
            aFlMotorRunData.CopyTo(aData, 1);

            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.EExecuteSelfTest, aData);

            SendDataToDevice(p.getPacketBinary());
        }

        public void DoKrVtRLTest(int aNumberOfFlMotorcycles)
        {
            byte[] aFlMotorRunData = BitConverter.GetBytes(Convert.ToUInt16(aNumberOfFlMotorcycles));
            byte[] aData = new byte[3];

            aData[0] = TPID_RLTEST; // TestCaseID
            aFlMotorRunData.CopyTo(aData, 1);

            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.EExecuteSelfTest, aData);

            SendDataToDevice(p.getPacketBinary());
        }
        public void DoVTMotorTest(int aNumberOfFlMotorcycles)
        {
            byte[] aFlMotorRunData = BitConverter.GetBytes(Convert.ToUInt16(aNumberOfFlMotorcycles));
            byte[] aData = new byte[3];

            aData[0] = TPID_VTMOTORTEST; // TestCaseID
            aFlMotorRunData.CopyTo(aData, 1);

            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.EExecuteSelfTest, aData);

            SendDataToDevice(p.getPacketBinary());
        }
        public void DoKneaderMotorTest(int aNumberOfFlMotorcycles)
        {
            byte[] aFlMotorRunData = BitConverter.GetBytes(Convert.ToUInt16(aNumberOfFlMotorcycles));
            byte[] aData = new byte[3];

            aData[0] = TPID_KNEADERMOTORTEST; // TestCaseID
            aFlMotorRunData.CopyTo(aData, 1);

            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.EExecuteSelfTest, aData);

            SendDataToDevice(p.getPacketBinary());
        }

        public void DoPressMotorTest(int aNumberOfFlMotorcycles)
        {
            byte[] aFlMotorRunData = BitConverter.GetBytes(Convert.ToUInt16(aNumberOfFlMotorcycles));
            byte[] aData = new byte[3];

            aData[0] = TPID_PRESSMOTORTEST; // TestCaseID
            aFlMotorRunData.CopyTo(aData, 1);

            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.EExecuteSelfTest, aData);

            SendDataToDevice(p.getPacketBinary());
        }
        /// <summary>
        /// This method adds a fourth byte, the roller choice as 1 or 0, after the usual test ID and
        /// 16-bit count.
        /// </summary>
        public void DoSweeperMotorTest(int aNumberOfFlMotorcycles, bool RollerSelect)
        {
            byte[] aFlMotorRunData = BitConverter.GetBytes(Convert.ToUInt16(aNumberOfFlMotorcycles));
            byte[] aData = new byte[4];

            aData[0] = TPID_SWEEPERMOTORTEST; // TestCaseID
            aFlMotorRunData.CopyTo(aData, 1);
            aData[3] = Convert.ToByte(RollerSelect);
            

            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.EExecuteSelfTest, aData);

            SendDataToDevice(p.getPacketBinary());
        }

        /// <summary>
        /// Appends one row per QAFT report. Column 0 takes the test case byte at TESTCASEID, and
        /// the next 20 columns take 16-bit values from the following 40 bytes, two bytes apart.
        /// Columns were added without a type, so they are string columns and the numbers are stored
        /// as text.
        /// </summary>
        private void doProcessExpectedResultData(byte[] reportData)
        {
            DataRow aMeasurementRow = expectedResults.NewRow();
            expectedResults.Rows.Add(aMeasurementRow);

            int column = 0;
            int startPos = (int)TItorProtocolPacketIndexes.TESTCASEID;

            aMeasurementRow[column++] = reportData[startPos];
            startPos++;

            // Add the 20 integers
            for (int i = 0; i < EXPECTED_MEASUREMENT_DATAITEMS; i++)
            {
                aMeasurementRow[column++] = FwUtility.ConvertToInt16(reportData, startPos);
                startPos += 2;
            }

            // The report is the last one when its index equals the count minus one; for example,
            // with a count of 3 the callback fires on index 2. The callback then gets the whole
            // table, and clearing it sends later QAFT responses back to DataReceived.
            if ((reportData[(int)TItorProtocolPacketIndexes.PACKETCOUNT] - 1) == reportData[(int)TItorProtocolPacketIndexes.PACKETINDEX])
            {
                if (uiForm != null)
                {
                    uiForm.BeginInvoke(dataReportReadyCallback, new object[] { currentTestCase, expectedResults });
                }
                else
                {
                    dataReportReadyCallback(currentTestCase, expectedResults);
                }

                dataReportReadyCallback = null;
            }
        }
        /// <summary>
        /// Resets the collector: it stores the callback and case and builds a new 21-column table
        /// before sending the request. Any rows from a previous request are discarded. A new
        /// request made before the last packet arrives replaces the old callback.
        /// </summary>
        public void RequestExpectedMeasurementDataset(TTestCase aTestCase, MeasurementDatasetAvailableCallback aCallback)
        {

            dataReportReadyCallback = aCallback;
            currentTestCase = aTestCase;
            expectedResults = new DataTable();

            foreach (String str in ExpectedValuesColNames)
            {
                expectedResults.Columns.Add(str);
            }

            // Ok now generate Query for Expected Results          
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.EReadExpectedMeasurementDataset, (byte)currentTestCase);
            SendDataToDevice(p.getPacketBinary());
        }

        /// <summary>
        /// With a null callback, byteDataReceived does not divert the replies, so they reach
        /// DataReceived as ordinary reports.
        /// </summary>
        public void RequestExpectedMeasurementDataset(TTestCase aTestCase)
        {
            RequestExpectedMeasurementDataset(aTestCase, null);
        }

        /// <summary>
        /// The payload is the action byte, the 4-byte serial, then the ASCII text plus a
        /// terminating zero. For example, serial 1 with "AB" makes 1 + 4 + 3 = 8 bytes. Characters
        /// outside ASCII are encoded as '?'.
        /// </summary>
        public void WriteSerialNumber(int aSerial, string aString)
        {
            byte[] aSerialBytes = BitConverter.GetBytes(aSerial);
            byte[] aStringBytes = Encoding.ASCII.GetBytes(aString + "\0"); // !! add make sure to add String Terminator

            byte[] aData = new byte[1 + aSerialBytes.Length + aStringBytes.Length];

            aData[0] = (byte)TSerialNumberActionType.EWriteSerialNumAndMfgName;
            aSerialBytes.CopyTo(aData, 1);
            aStringBytes.CopyTo(aData, 1 + aSerialBytes.Length);


            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.EWriteSerialNumber, aData);
            SendDataToDevice(p.getPacketBinary());
        }

        /// <summary>
        /// Identical layout to WriteSerialNumber; only the action byte differs, selecting a rename
        /// of the chosen entry.
        /// </summary>
        public void RenameSerialNumber(int aSerial, string aString)
        {

            byte[] aSerialBytes = BitConverter.GetBytes(aSerial);

            byte[] aStringBytes = Encoding.ASCII.GetBytes(aString + "\0"); // !! add make sure to add String Terminator

            byte[] aData = new byte[1 + aSerialBytes.Length + aStringBytes.Length];

            aData[0] = (byte)TSerialNumberActionType.ERenameSelectedEntrySerialNum;

            aSerialBytes.CopyTo(aData, 1);
            aStringBytes.CopyTo(aData, 1 + aSerialBytes.Length);

            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.EWriteSerialNumber, aData);
            SendDataToDevice(p.getPacketBinary());
        }


        /// <summary>
        /// Decodes a 13-character name into a packed 32-bit value, or returns 0 on any failure.
        /// Char 2 is the board digit, chars 3 to 4 minus 15 give major, chars 5 to 6 give minor,
        /// chars 7 to 8 give region, and chars 9 to 12 are a hex serial. For example,
        /// "ZM21805US00FF" gives board 2, major 3, minor 5, region 2 and serial 0xFF, which packs
        /// to 0x235200FF.
        /// </summary>
        public int newNamingProtocol(string name)
        {
            int lconsoleVersion = 0;
            if (name.Length != 13)
            {
                return 0;
            }
            // Non-numeric fields make Convert throw, and the catch turns that into a return of 0.
            try
            {
                byte lCircutBoardVer = Convert.ToByte(name.Substring(2, 1));
                int lFirmwareMajorVer = Convert.ToInt16(name.Substring(3, 2)) - 15;
                int lFirmwareMinorVer = Convert.ToInt16(name.Substring(5, 2));
                byte lRegionCode;
                switch (name.Substring(7, 2))
                {
                    case "SG": lRegionCode = (byte)CountryCode.SG; break;
                    case "US": lRegionCode = (byte)CountryCode.US; break;
                    case "CA": lRegionCode = (byte)CountryCode.CA; break;
                    case "UK": lRegionCode = (byte)CountryCode.UK; break;
                    case "AU": lRegionCode = (byte)CountryCode.AU; break;
                    case "ME": lRegionCode = (byte)CountryCode.ME; break;
                    case "EU": lRegionCode = (byte)CountryCode.EU; break;
                    default: return 0;
                }
                UInt16 lserialNumber = Convert.ToUInt16(name.Substring(9, 4), 16);
                // Each field must fit its bit slot before shifting: board in bits 28 to 31, major
                // in 24 to 27, minor in 20 to 23, region in 16 to 19, and the serial in the low 16
                // bits.
                if (lCircutBoardVer > 8 || lFirmwareMajorVer > 15 || lFirmwareMinorVer > 12 || lRegionCode > 0x0F)
                {
                    return 0;
                }
                lconsoleVersion = (lCircutBoardVer << 28) + (lFirmwareMajorVer << 24) + (lFirmwareMinorVer << 20) + (lRegionCode << 16) + lserialNumber;
            }
            catch
            {
                return 0;
            }
            return lconsoleVersion;
        }

        public void GetHistory()
        {
        }

        /// <summary>
        /// Fills a 63-byte payload. Bytes 0 to 2 are the header, and bytes 3 to 6 hold the timeout.
        /// The notification type is written as a 2-byte value at NOTIFY_TYPE, and the ASCII text
        /// starts at NOTIFY_TEXT_START. Unused bytes stay zero, so shorter text ends in a zero.
        /// Text too long for the buffer makes CopyTo throw.
        /// </summary>
        public void showOnUI(eUIViewID uiView, UInt32 timeout, eNotificationType aType, string aText)
        {
            byte[] data = new byte[63];
        
            data[0] = (byte) eViewAttributes.eVA_Notify;
            data[1] = (byte)uiView;
            data[2] = 0x00;			// Extending Possibilities - Not Used

            BitConverter.GetBytes(timeout).CopyTo(data, 3);
            BitConverter.GetBytes((Int16) (byte) aType).CopyTo(data, (int) eUIViewDataByteIndex.NOTIFY_TYPE);

            Encoding.ASCII.GetBytes(aText).CopyTo(data, (int)eUIViewDataByteIndex.NOTIFY_TEXT_START);


            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.EChangeDisplay, data);
            SendDataToDevice(p.getPacketBinary());
        }

        /// <summary>
        /// This form sends a predefined text item number in byte 3 instead of free text and a
        /// timeout.
        /// </summary>
        public void showOnUI(eUIViewID uiView, eNotifyTextItems aTextItem)
        {
            byte[] data = new byte[4];

            data[0] = (byte) eViewAttributes.eVA_Notify;
            data[1] = (byte)uiView;
            data[2] = 0x00;         // Extending Possibilities - Not Used
            data[3] = (byte)aTextItem;

            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.EChangeDisplay, data);
            SendDataToDevice(p.getPacketBinary());
        }

        public void showOnUI(eUIViewID uiView)
        {
            byte[] data = new byte[2];

            data[0] = (byte)eViewAttributes.eVA_Notify;
            data[1] = (byte)uiView;

            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.EChangeDisplay, data);
            SendDataToDevice(p.getPacketBinary());
        }

        /// <summary>
        /// A single hide attribute byte, with no view ID, closes whatever notification is shown.
        /// </summary>
        public void hideOnUI()
        {
            byte[] data = new byte[1];

            data[0] = (byte)eViewAttributes.eVA_Hide;

            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.EChangeDisplay, data);
            SendDataToDevice(p.getPacketBinary());
        }


        /// <summary>
        /// The payload is eight bytes: the full level in bytes 0 to 3, then the empty level in
        /// bytes 4 to 7.
        /// </summary>
        public void SaveFlourLevelLimits(int fullLevel, int emptyLevel)
        {
            byte[] data = new byte[8];
            BitConverter.GetBytes(fullLevel).CopyTo(data, 0);
            BitConverter.GetBytes(emptyLevel).CopyTo(data, 4);

            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.ESaveFlourLevelLimits, data);
            SendDataToDevice(p.getPacketBinary());
        }

        /// <summary>
        /// The payload is the 32-bit address followed by the number of bytes to read, five bytes in
        /// all.
        /// </summary>
        public void ReadFlash(UInt32 address, byte nBytes)
        {
            byte[] data = new byte[5];
            BitConverter.GetBytes(address).CopyTo(data, 0);
            data[4] = nBytes;
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.EFlashRead, data);
            SendDataToDevice(p.getPacketBinary());
        }

        public void ReadEeprom(UInt16 address, byte nBytes)
        {
            byte[] data = new byte[3];
            BitConverter.GetBytes(address).CopyTo(data, 0);
            data[2] = nBytes;
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.EEepromRead, data);
            SendDataToDevice(p.getPacketBinary());
        }

        /// <summary>
        /// The payload is the 16-bit address, the length byte, then the data. payload must not be
        /// longer than nBytes, or CopyTo throws; a shorter payload leaves zero bytes at the end.
        /// </summary>
        public void WriteEeprom(UInt16 address, byte[] payload, byte nBytes)
        {
            byte[] data = new byte[3 + nBytes];
            BitConverter.GetBytes(address).CopyTo(data, 0);
            data[2] = nBytes;
            payload.CopyTo(data, 3);
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.EEepromWrite, data);
            SendDataToDevice(p.getPacketBinary());
        }

        public void InvalidateImgHdr(TImageHeader id)
        {
            byte[] data = new byte[1];
            data[0] = Convert.ToByte(id);
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.EBootLoaderTestCmd, data);
            SendDataToDevice(p.getPacketBinary());
        }

        public void RmsGetParam(TRmsParam paramId)
        {
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.ERmsGetParam, (byte)paramId);
            SendDataToDevice(p.getPacketBinary());
        }

        /// <summary>
        /// The payload is seven bytes: the server parameter ID, the IP as the four BitConverter
        /// bytes of the UInt32, then the 16-bit port.
        /// </summary>
        public void RmsSetServerInfo(UInt32 ip, UInt16 port)
        {
            byte[] data = new byte[7];
            data[0] = (byte)TRmsParam.ERmsParamServer;
            BitConverter.GetBytes(ip).CopyTo(data, 1);
            BitConverter.GetBytes(port).CopyTo(data, 5);
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.ERmsSetParam, data);
            SendDataToDevice(p.getPacketBinary());
        }

        /// <summary>
        /// The payload is the parameter ID, the first length bytes of ssid, and a zero terminator.
        /// length must not exceed ssid.Length, or BlockCopy throws.
        /// </summary>
        public void RmsSetApSsid(byte[] ssid, int length)
        {
            byte[] data = new byte[length + 2];
            data[0] = (byte)TRmsParam.ERmsParamSSID;
            Buffer.BlockCopy(ssid, 0, data, 1, length);
            data[length + 1] = 0;
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.ERmsSetParam, data);
            SendDataToDevice(p.getPacketBinary());
        }

        /// <summary>
        /// Built like the SSID payload: the parameter ID, length bytes of the password, then a
        /// terminating zero.
        /// </summary>
        public void RmsSetApPassword(byte[] password, int length)
        {
            byte[] data = new byte[length + 2];
            data[0] = (byte)TRmsParam.ERmsParamPassword;
            Buffer.BlockCopy(password, 0, data, 1, length);
            data[length + 1] = 0;
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.ERmsSetParam, data);
            SendDataToDevice(p.getPacketBinary());
        }

        /// <summary>
        /// The payload is five bytes: the control-flags parameter ID, then the 32-bit flags.
        /// </summary>
        public void RmsSetControlFlags(UInt32 controlFlags)
        {
            byte[] data = new byte[1 + 4];
            data[0] = (byte)TRmsParam.ERmsParamCflags;
            BitConverter.GetBytes(controlFlags).CopyTo(data, 1);
            ProtocolPacket p = new ProtocolPacket(TItorMessageOpCode.ERmsSetParam, data);
            SendDataToDevice(p.getPacketBinary());
        }

        #region Interface Connection
        public CommInterfaceFamily CommInterface
        {
            get { return commInterface; }
        }

        public delegate void ClearQAConsole();
        public event ClearQAConsole DoClearQAConsole = null;

        /// <summary>
        /// Tells listeners to clear the console before switching. The open USB handle and the
        /// handshake flag are not touched, so any needed disconnect must be done separately.
        /// </summary>
        public void SetCommInterface(CommInterfaceFamily commInterface)
        {
            if (DoClearQAConsole != null)
            {
                DoClearQAConsole();
            }
            this.commInterface = commInterface;
            Console.WriteLine("SetCommInterface(): " + commInterface.ToString());
        }
        public delegate void MqttDataReceivedHandler(byte[] data, int length);
        public delegate void MqttDataSentHandler(byte[] data, int length);
        public event MqttDataSentHandler MqttSendData = null;
        public delegate void MqttPacketEventHandler(byte[] param);

        /// <summary>
        /// Byte 0 selects the frame type. A DATA frame marks the handshake done, byte 1 gives the
        /// packet count, and the packets follow in 64-byte blocks from offset 4; two packets occupy
        /// bytes 4 to 67 and 68 to 131. Errors, such as a frame shorter than the count implies, are
        /// logged with a hex dump of the first length bytes.
        /// </summary>
        public void OnMqttDataReceived(byte[] data, int length)
        {
            int payloadStartPosition = 4;
            byte protocalDataType = data[0];
            switch (protocalDataType)
            {
                case (byte)ProtocalDataType.DATA:
                    isHandshakeDone = true;
                    //Variables needed for multiple packet in one data
                    try
                    {
                        byte packets = data[1];
                        UInt16 totalByteLength = BitConverter.ToUInt16(data, 2);
                        byte[] packet;
                        for (int i = 0; i < packets; i++)
                        {
                            packet = new byte[64];
                            Buffer.BlockCopy(data, payloadStartPosition + (i * 64), packet, 0, 64);
                            PacketDataRecieved(packet);
                        }
                    } catch  (Exception err){
                        Console.WriteLine("FwInterface::OnMqttDataReceived() " + err.Message);
                        Console.WriteLine("FwInterface::OnMqttDataReceived() error data: " + BitConverter.ToString(data, 0, length));
                    }
                    break;
                // The whole received array is copied into a new array of the given length and
                // passed on, including the leading '{'.
                case (byte)ProtocalDataType.JSON:
                    byte[] jsonBytes = new byte[length];
                    data.CopyTo(jsonBytes, 0);
                    PacketJsonReceived(jsonBytes);
                    break;
            }
        }

        /// <summary>
        /// With a form, the send is queued with BeginInvoke and needs a created window handle;
        /// without a handle nothing is sent and a message box appears. This method always returns
        /// 0.
        /// </summary>
        public int MqttStartSending(byte[] data, int length)
        {
            if (MqttSendData != null)
            {
                if (uiForm != null)
                {
                    if (uiForm.IsHandleCreated)
                    {
                        uiForm.BeginInvoke(MqttSendData, data, length);
                    }
                    else
                    {
                        MessageBox.Show("Handle is not created!");
                    }
                }
                else
                {
                    MqttSendData(data, length);
                }
            }
            return 0;
        }

        /// <summary>
        /// Builds a one-packet DATA frame: the type byte, a count of 1, then a 16-bit length of 64
        /// in bytes 2 to 3, which matches what OnMqttDataReceived reads. Packet bytes 1 to 64
        /// follow, so the frame is 68 bytes in total.
        /// </summary>
        public int MqttPackagingData(byte[] data)
        {
            _txBuffer[0] = (byte)ProtocalDataType.DATA;
            _txBuffer[1] = 0x01;
            _txBuffer[2] = 64; // this data length(64)
            _txBuffer[3] = 0x00;
            Buffer.BlockCopy(data, 1, _txBuffer, 4, 64);
            // A copy goes out, because a form sends it later and the next packet reuses _txBuffer.
            MqttStartSending((byte[])_txBuffer.Clone(), 4 + 64);

            return 0;
        }

        /// <summary>
        /// Lets outside code open or close the send gate without a handshake exchange, for example
        /// in modes with no device reply.
        /// </summary>
        public void SetHandShakeDone(bool done)
        {
            isHandshakeDone = done;
        }
        #endregion Interface Connection


        /// <summary>
        /// Requires exactly 13 characters: "ZM", one uppercase letter or digit, four digits, two
        /// uppercase letters, then four uppercase letters or digits. "ZM21805US00FF" matches;
        /// lowercase letters do not.
        /// </summary>
        public bool checkRotimaticName(string rotimaticName)
        {
            Regex reg = new Regex(@"^ZM[A-Z0-9]{1}\d{4}[A-Z]{2}[A-Z0-9]{4}$");
            return reg.Match(rotimaticName).Success;
        }

        /// <summary>
        /// Compares two names while ignoring char 2 and the region letters in chars 7 to 8.
        /// "ZM21805US00FF" and "ZM31805SG00FF" both become "ZM-1805--00FF" and count as similar.
        /// Names shorter than 13 characters make Substring throw.
        /// </summary>
        public bool areRotimaticNameSimilar(string rotimaticName1, string rotimaticName2)
        {
            rotimaticName1 = rotimaticName1.Substring(0, 2) + "-" + rotimaticName1.Substring(3, 4) + "--" + rotimaticName1.Substring(9, 4);
            rotimaticName2 = rotimaticName2.Substring(0, 2) + "-" + rotimaticName2.Substring(3, 4) + "--" + rotimaticName2.Substring(9, 4);

            return (rotimaticName2.Equals(rotimaticName1));
        }

        /// <summary>
        /// Loads the hardware configuration text through the given parser from permissions.json
        /// next to the executable. A fixed e-mail value is put on the permission record first. A
        /// parse failure, an empty result or an exception gives NO_VALID_HWCONFIGFILE_FOUND;
        /// otherwise the work passes to the overload below.
        /// </summary>
        public ERROR_assignHwID assignMachineHwID(string machineName, ParseJsonFile _parseJsonFile)
        {
            ERROR_assignHwID result = ERROR_assignHwID.NO_ERROR;
            string hwConfiguration = string.Empty;

            string _appPath = System.IO.Path.GetDirectoryName(Application.ExecutablePath);
            if (result == ERROR_assignHwID.NO_ERROR)
            {
                if ((_appPath == string.Empty) || (_parseJsonFile == null))
                {
                    result = ERROR_assignHwID.INVALID_ARGUMENTS;
                }
            }
            if (result == ERROR_assignHwID.NO_ERROR)
            {
                try
                {
                    UserPermissionInfo loginInfo = new UserPermissionInfo();
                    loginInfo.email = "manufacturing@factory.example";
                    if (!_parseJsonFile(_appPath + "\\permissions.json", ref loginInfo, _appPath + "\\permissions.json", false, ref hwConfiguration))
                    {
                        result = ERROR_assignHwID.NO_VALID_HWCONFIGFILE_FOUND;
                    }
                    if (hwConfiguration == string.Empty)
                    {
                        result = ERROR_assignHwID.NO_VALID_HWCONFIGFILE_FOUND;
                    }
                }
                catch
                {
                    result = ERROR_assignHwID.NO_VALID_HWCONFIGFILE_FOUND;
                }
            }

            if (result == ERROR_assignHwID.NO_ERROR)
            {
                result = assignMachineHwID(machineName, hwConfiguration, _appPath, _parseJsonFile);
            }

            return result;
        }

        /// <summary>
        /// Takes the configuration ID from char 2 of the name and the region letters from chars 7
        /// to 8. It resolves the region through "countryCodes" and indexes "objects" by name. It
        /// then finds the "hardwareConfigurations" entry whose value equals the configuration ID
        /// and fills one byte per object from its defaults. Any exception inside the parsing block
        /// gives INVALID_HWCONFIGFILE.
        /// </summary>
        public ERROR_assignHwID assignMachineHwID(string machineName, string hwConfiguration, string _appPath, ParseJsonFile _parseJsonFile)
        {
            ERROR_assignHwID result = ERROR_assignHwID.NO_ERROR;
            int machineCfgId = -1; int count = -1; string regionCodeString = string.Empty; int region_id = -1;
            if (result == ERROR_assignHwID.NO_ERROR)
            {
                regionCodeString = machineName.Substring(7, 2);
                if (int.TryParse(machineName.Substring(2, 1), out machineCfgId) == false)
                {
                    result = ERROR_assignHwID.INVALID_MACHINECFGID;
                }
            }

            if (result == ERROR_assignHwID.NO_ERROR)
            {
                if ((hwConfiguration == string.Empty) || (_appPath == string.Empty) || (_parseJsonFile == null))
                {
                    result = ERROR_assignHwID.INVALID_ARGUMENTS;
                }
            }
            if (result == ERROR_assignHwID.NO_ERROR)
            {
                try
                {
                    System.Web.Script.Serialization.JavaScriptSerializer _serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                    dynamic machineJson = _serializer.Deserialize<object>(hwConfiguration);
                    count = ((System.Collections.ICollection)machineJson["objects"]).Count;
                    if (result == ERROR_assignHwID.NO_ERROR)
                    {
                        // Every entry with the matching name is parsed, so a later duplicate
                        // overrides an earlier one. If no entry matches, region_id stays -1 and
                        // the region is reported invalid.
                        foreach (var regionCodeObj in machineJson["countryCodes"])
                        {
                            if (regionCodeObj["name"] == regionCodeString)
                            {
                                if (int.TryParse(regionCodeObj["value"], out region_id) == false)
                                {
                                    result = ERROR_assignHwID.INVALID_REGIONCODE;
                                }
                            }
                        }
                        if (region_id == -1)
                        {
                            result = ERROR_assignHwID.INVALID_REGIONCODE;
                        }
                    } 
               
                    int detectedCount = -1;
                    Dictionary<string, hwObject> hwInfoMap = new Dictionary<string, hwObject>();
                    if (result == ERROR_assignHwID.NO_ERROR)
                    {
                        int validObjectCount = 0;
                        // Each object needs a unique name and integer id, min and max. A duplicate
                        // name or a bad number stops the loop, and the count check afterwards
                        // confirms that every listed object was accepted.
                        foreach (var obj in machineJson["objects"])
                        {
                            hwObject hwInfo = new hwObject();
                            hwInfo.name = (string)(obj["name"]);
                            int hwId;
                            if (int.TryParse(obj["id"], out hwId) == false)
                            {
                                result = ERROR_assignHwID.INVALID_HWCONFIGFILE;
                                break;
                            }
                            hwInfo.id = hwId;
                            int minValue;
                            if (int.TryParse(obj["min"], out minValue) == false)
                            {
                                result = ERROR_assignHwID.INVALID_HWCONFIGFILE;
                                break;
                            }
                            hwInfo.minValue = minValue;
                            int maxValue;
                            if (int.TryParse(obj["max"], out maxValue) == false)
                            {
                                result = ERROR_assignHwID.INVALID_HWCONFIGFILE;
                                break;
                            }
                            hwInfo.maxValue = maxValue;
                            if (hwInfoMap.ContainsKey(hwInfo.name) == false)
                            {
                                hwInfoMap.Add(hwInfo.name, hwInfo);
                                validObjectCount++;
                            }
                            else
                            {
                                result = ERROR_assignHwID.INVALID_HWCONFIGFILE;
                                break;
                            }
                        }
                        if (validObjectCount != count)
                        {
                            result = ERROR_assignHwID.INVALID_HWCONFIGFILE;
                        }
                    }

                    int hwConfigCount = count;
                    // There is one slot per object, and each object's id is its slot index. An id
                    // outside 0 to count-1 makes an assignment throw, which ends in
                    // INVALID_HWCONFIGFILE.
                    byte[] hwRefEncoding = new byte[count];

                    if (result == ERROR_assignHwID.NO_ERROR)
                    {
                        // The result is set to failure first, so it only returns to NO_ERROR when
                        // a matching configuration is found. An entry whose value does not parse
                        // stops the search while still marked invalid.
                        result = ERROR_assignHwID.INVALID_HWCONFIGFILE;
                        foreach (var obj in machineJson["hardwareConfigurations"])
                        {
                            if (int.TryParse(obj["value"], out detectedCount) == false)
                            {
                                break;
                            }
                            if (machineCfgId == detectedCount)
                            {
                                result = ERROR_assignHwID.NO_ERROR;
                                foreach (var def in obj["defaults"])
                                {
                                    if (def["name"] == "COUNTRY_CODE")
                                    {
                                        // COUNTRY_CODE takes the region resolved from the name
                                        // instead of a value from the file, and its range is not
                                        // checked.
                                        hwRefEncoding[hwInfoMap["COUNTRY_CODE"].id] = (byte)region_id;
                                        hwConfigCount--;
                                    }
                                    else
                                    {
                                        int value1;
                                        if (int.TryParse(def["value"], out value1) == false)
                                        {
                                            result = ERROR_assignHwID.INVALID_HWCONFIGFILE;
                                            break;
                                        }
                                        // Every other default must lie within its object's
                                        // inclusive min and max; an unknown name throws and
                                        // becomes INVALID_HWCONFIGFILE.
                                        if (value1 > hwInfoMap[def["name"]].maxValue || value1 < hwInfoMap[def["name"]].minValue)
                                        {
                                            result = ERROR_assignHwID.INVALID_HWCONFIGFILE;
                                            break;
                                        }
                                        hwRefEncoding[hwInfoMap[def["name"]].id] = (byte)value1;
                                        hwConfigCount--;
                                        
                                    }
                                }
                                // Success requires exactly one default per object. For example, 3
                                // objects and 3 defaults bring the counter to 0; a missing or
                                // extra default leaves it non-zero and the result invalid.
                                if (hwConfigCount == 0)
                                {
                                    break;
                                }
                                else
                                {
                                    result = ERROR_assignHwID.INVALID_HWCONFIGFILE;
                                    break;
                                }
                            }
                        }
                    }
                    if (result == ERROR_assignHwID.NO_ERROR)
                    {
                        // The full encoding array is sent starting at object 0, with its length as
                        // the object count. Like any command, it is only sent once the handshake
                        // gate allows it.
                        SetRevInfo(0x00, Convert.ToByte(hwRefEncoding.Length), hwRefEncoding);
                    }
                }
                catch
                {
                    result = ERROR_assignHwID.INVALID_HWCONFIGFILE;
                }
            }

            return result;
        }
    }
}
