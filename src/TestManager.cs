/*
 * Runs reliability and self tests on the device through FwInterface and writes each cycle's
 * results to an XML log. A run starts with RunReliabilityTest or RunSelfTest, which reset the
 * counters, record the header values, clear the log file name and dispatch the firmware call. Each
 * LogCycleTestData call then counts a cycle, judges it against expected ranges and temperature
 * limits, and appends it to the file. The header is added only when the log file is first created
 * from the RATSStyleSheet.xml template. A temperature reading above its abort limit ends the run,
 * sends an SMS and resets the device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Data;
using System.Xml;
using System.Reflection;
using System.Collections;
using System.Windows.Forms;
using iTor11QALibrary.Reliability;

namespace iTor11QALibrary
{
    public class TestManager
    {
        /// <summary>
        /// Each of the 16 rows begins with its own index, 0 to 15, followed by two values where the
        /// third is never below the second.
        /// </summary>
        public static readonly int[,] ExternalThermocoupleChannelConfig = 
        {
            {0      , 50          , 80 },
            {1      , 75          , 100 },
            {2      , 100         , 200 },
            {3      , 150         , 200 },
            {4      , 50          , 80 },
            {5      , 50          , 80 },
            {6      , 40          , 50 },
            {7      , 300         , 300 },
            {8      , 300         , 350 },
            {9      , 50          , 80 },
            {10     , 100         , 120 },
            {11     , 310         , 350 },
            {12     , 50          , 80 },
            {13     , 150         , 200 },
            {14     , 50          , 80 },
            {15     , 55          , 65 }
        };

        /// <summary>
        /// Specifies the channel configurations for the temperature sensors within iTor.
        /// </summary>
        public static readonly int[,] iTorTempChannelConfig =
        {
            {3  , 150 , 200 },
            {13 , 150 , 200 },
            {8  , 300 , 350 },
            {11 , 310 , 350 }
            ,{15 , 50 , 65 }
        };


        public static readonly int WAIT_BETWEEN_CYCLES_MINS = 5;
        TTestCase selectedTestCase;
        int totalCycles;
        int completedCycles = 0;
        string serialNumber;
        DateTime testStartTime;
        DateTime lastLogTime;
        /// <summary>
        /// Holds the header values that getXmlHeaderInfo writes as one element per key. Keys are
        /// overwritten on each run. Hashtable enumeration order is unspecified, so the order of
        /// elements in the header is not fixed.
        /// </summary>
        Hashtable keyValue = new Hashtable();
        int passCount = 0, failCount = 0;

        /// <summary>
        /// Cleared by MarkTestCaseCompleted, which StopReliabilityTest and a temperature abort both
        /// call. GetLogfileName reads it to choose the file name suffix.
        /// </summary>
        bool isTestRunning = false;
        FwInterface fwInf;
        public TestManager(FwInterface fwInf)
        {
            this.fwInf = fwInf;
            lastLogTime = DateTime.Now;
        }

        public int PassCount
        {
            get { return passCount; }
        }

        public int FailCount
        {
            get { return failCount; }
        }


        public int CompletedCycles
        {
            get
            {
                return completedCycles;
            }
        }

        public int TotalCycles
        {
            get
            {
                return totalCycles;
            }
        }

        public DateTime TimeStarted
        {
            get
            {
                return testStartTime;
            }
        }

        public DateTime LastLogTime
        {
            get
            {
                return lastLogTime;
            }
            set
            {
                lastLogTime = value;
            }
        }


        public TTestCase SelectedTestCase
        {
            get
            {
                return selectedTestCase;
            }
        }

        public bool IsTestRunning()
        {
            return isTestRunning;
        }

        public bool IsReliabilityTest()
        {
            // TTestCase values below 7 are self tests, from 7 onwards they are reliability tests.
            if ((int)SelectedTestCase < 7)
                return false;
            else
                return true;

        }

        public bool IsSelfTest()
        {
            return !IsReliabilityTest();
        }

        /// <summary>
        /// Resets the counters and clears the cached file name, so the next logged cycle opens a
        /// new file. The firmware call is made only when initiedFromConsole is true; otherwise the
        /// run is only recorded. RollerSelect reaches only the sweeper test and aSensor only the
        /// heaters self test. The method returns false on every path.
        /// </summary>
        public bool RunReliabilityTest(bool initiedFromConsole, TTestCase testCase, string fwVer, string qaConsoleVer, string iTorSerialNumber, int totalCycles, string testDescription, TTemperatureSensor aSensor, bool RollerSelect)
        {
            passCount = 0;
            failCount = 0;
            completedCycles = 0;
            this.fileName = null;
            isTestRunning = true;
            selectedTestCase = testCase;
            this.totalCycles = totalCycles;
            testStartTime = DateTime.Now;
            serialNumber = iTorSerialNumber.ToString();
            keyValue["FwVersion"] = fwVer;
            keyValue["QAConsoleVersion"] = qaConsoleVer;
            keyValue["iTorSerialNumber"] = iTorSerialNumber;
            keyValue["TestStartTime"] = testStartTime.ToString("d MMM yy, HH:mm");
            keyValue["TestNote"] = testDescription;
            keyValue["TotalCycles"] = totalCycles;
            keyValue["TestCase"] = selectedTestCase;

            if (initiedFromConsole)
            {
                if (selectedTestCase == TTestCase.EFlourMotorReliTest)
                    this.fwInf.DoFlMotorTest(totalCycles);
                else if (selectedTestCase == TTestCase.EKickerMotorReliTest)
                    this.fwInf.DoKickerMotorTest(totalCycles);
                else if (selectedTestCase == TTestCase.ESweeperMotorReliTest)
                    this.fwInf.DoSweeperMotorTest(totalCycles, RollerSelect);
                else if (selectedTestCase == TTestCase.EVTMotorReliTest)
                    this.fwInf.DoVTMotorTest(totalCycles);
                else if (selectedTestCase == TTestCase.EPressReliTest)
                    this.fwInf.DoPressMotorTest(totalCycles);
                else if (selectedTestCase == TTestCase.EKneaderReliTest)
                    this.fwInf.DoKneaderMotorTest(totalCycles);
                else if (selectedTestCase == TTestCase.EWetRunTest)
                    this.fwInf.DoWetRunTest(totalCycles);
                else if (selectedTestCase == TTestCase.EDryRunTest)
                    this.fwInf.DoDryRunTest(totalCycles);
                else if (selectedTestCase == TTestCase.EHeatersSelfTest)
                    this.fwInf.RunTest(selectedTestCase, aSensor);
                else if (selectedTestCase == TTestCase.EKrVtReliTest)
                    this.fwInf.DoKrVtRLTest(totalCycles);
                else if (selectedTestCase == TTestCase.EKneadingCycleReliTest)
                    this.fwInf.DoKneadingCycleTest(totalCycles);
                else
                    this.fwInf.RunTest(selectedTestCase);
            }

            return false;
        }

        /// <summary>
        /// Passes one cycle, a fixed note and RollerSelect true. It always dispatches, since it is
        /// treated as started from the console.
        /// </summary>
        public bool RunSelfTest(TTestCase testCase, string fwVer, string qaConsoleVer, string iTorSerialNumber, TTemperatureSensor aSensor)
        {
            // Self tests can be run only one cycle at a time at the moment.
            return RunReliabilityTest(true, testCase, fwVer, qaConsoleVer, iTorSerialNumber, 1, "Self Test", aSensor, true);
        }
        
        /// <summary>
        /// The stop is sent for the currently selected case before the running flag is cleared. The
        /// cached file name is kept, so any cycles logged afterwards go to the same file.
        /// </summary>
        public void StopReliabilityTest()
        {
            this.fwInf.StopTest(selectedTestCase);
            MarkTestCaseCompleted();
        }

        string fileName=null;


        /// <summary>
        /// The name is built once and cached in fileName until RunReliabilityTest clears it, so
        /// aSerialNumber matters only on the first call. The file goes in a folder beside the
        /// executable named by today's date, created if absent. The file name holds the date and
        /// minute, the serial, and the selected case, or ProfileData when no test is running.
        /// </summary>
        public string GetLogfileName(string aSerialNumber)
        {
            if (fileName == null)
            {
                string dirName = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), DateTime.Now.ToString("d MMM yy"));
                if (!Directory.Exists(dirName))
                {
                    Directory.CreateDirectory(dirName);
                }
                string testCaseDesc = IsTestRunning() ? selectedTestCase.ToString() : "ProfileData";
                fileName = Path.Combine(dirName, DateTime.Now.ToString("d MMM yy HH.mm") + "_On_Machine_Number_" + aSerialNumber + "_" + testCaseDesc + ".xml");
            }

            return fileName;
        }

        /// <summary>
        /// Serialises the cycle's data tables to XML and appends them to the log file.
        /// </summary>
        /// <param name="aSerialNumber"></param>
        /// <param name="iTorExpectedValues"></param>
        /// <param name="iTorActualValues"></param>
        /// <param name="externalThermocoupleData"></param>
        /// <param name="iTorTempMeasurements"></param>
        public void LogCycleTestData(
                        string aSerialNumber
                        , DataTable iTorExpectedValues
                        , DataTable iTorActualValues
                        , DataTable externalThermocoupleData
                        , DataTable iTorTempMeasurements)
        {
            // The count goes up before anything is logged, so the first cycle is written with
            // completed='1'. It stays incremented even if a later step throws.
            completedCycles++;
            lastLogTime = DateTime.Now;

            string clientFileName = GetLogfileName(aSerialNumber);
            bool bNewLog = true;

            XmlDocument existingDoc = new XmlDocument();

            // A new log loads the template by relative path from the working directory and later
            // gets the header. An existing log is loaded instead and gets no header.
            if (!File.Exists(clientFileName))
            {
                // Load stylesheet, this has the header for the report.
                existingDoc.Load("RATSStyleSheet.xml");
            }
            else
            {
                existingDoc.Load(clientFileName);
                bNewLog = false;
            }

            StringBuilder headerBuilder = null;
            if (bNewLog)
            {
                // Subsequent measurements dont require the header.
                headerBuilder = new StringBuilder();
                headerBuilder.Append(getXmlHeaderInfo());
            }

            StringBuilder measurementXmlLine = new StringBuilder();

            bool casePass = false;
            int notificationFlag = 0;  // 0 - no notification, 1 - notify by email. 2 - notify by both email and SMS.

            // Only the measurement table decides the pass and fail counts. The temperature calls
            // below overwrite casePass after it has been counted.
            string itorMeasurements = getXmlDataFromDataTable(iTorActualValues, iTorExpectedValues, out casePass);
            string xmlData;

            xmlData = !casePass ? "fail" : "pass";
            if (casePass)
            {
                passCount++;
            }
            else
            {
                failCount++;
            }

            // <CycleData result='pass' completed='35' total='100' timeStamp='Apr 19 2012, 09:09' >
            measurementXmlLine.AppendLine("<CycleData result='" + xmlData + "' completed='" + completedCycles +  "'  total='" + totalCycles + "' timeStamp='" + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() + "' >");

            measurementXmlLine.AppendLine("<iTorMeasurements>");
            measurementXmlLine.Append(itorMeasurements);
            measurementXmlLine.AppendLine("</iTorMeasurements>");

            if (iTorTempMeasurements != null)
            {
                measurementXmlLine.AppendLine("<TemperatureMeasurements type='Internal measurements'>");
                measurementXmlLine.Append(getXmlDataFromTemperatureDataTable(iTorTempMeasurements, out casePass, out notificationFlag));
                measurementXmlLine.AppendLine("</TemperatureMeasurements>");
            }

            if (externalThermocoupleData != null)
            {
                measurementXmlLine.AppendLine("<TemperatureMeasurements type='External Thermocouple measurements'>");
                // When both tables are present, the higher of their notification flags stands.
                int externalNotificationFlag;
                measurementXmlLine.Append(getXmlDataFromTemperatureDataTable(externalThermocoupleData, out casePass, out externalNotificationFlag));
                notificationFlag = Math.Max(notificationFlag, externalNotificationFlag);
                measurementXmlLine.AppendLine("</TemperatureMeasurements>");
            }

            measurementXmlLine.AppendLine("</CycleData>");

            XmlNode origRootNode;
            XmlNode dupRootNode;

            // The header element is appended before the cycle element, so in a new file it comes
            // ahead of every CycleData entry.
            if (bNewLog)
            {
                XmlDocument tempHeader = new XmlDocument();
                tempHeader.LoadXml(headerBuilder.ToString());
                XmlNode headerLine = tempHeader.DocumentElement;
                XmlNode appendHeaderNode = existingDoc.ImportNode(headerLine, true);
                existingDoc.DocumentElement.AppendChild(appendHeaderNode);
            }

            XmlDocument tempMeasurementInfo = new XmlDocument();
            // Element names come from data table column names and temperature row names. LoadXml
            // throws here if any of them is not a valid XML name.
            tempMeasurementInfo.LoadXml(measurementXmlLine.ToString());
            origRootNode = tempMeasurementInfo.DocumentElement;
            dupRootNode = existingDoc.ImportNode(origRootNode, true);
            existingDoc.DocumentElement.AppendChild(dupRootNode);

            // Save rewrites the whole file from the loaded document plus the new cycle. A throw
            // earlier in this method therefore leaves the file unchanged, although the cycle was
            // already counted.
            existingDoc.Save(clientFileName);

            // Abort the test when a temperature limit is breached.
            if (notificationFlag == 2)
            {
                // A flag of 1 is not acted on here. Only 2 stops the run, marks the case
                // completed, sends the SMS and resets the device.
                MarkTestCaseCompleted();
                NotificationHelper.NotifyUsersOfFailureViaSMS("RATS Aborted on " + serialNumber + " after " + completedCycles + " cycles because of temp limit breach!");
                fwInf.ResetItor();
            }
        }

        /// <summary>
        /// Values are escaped with SecurityElement.Escape, while key names are written unescaped as
        /// element names.
        /// </summary>
        private string getXmlHeaderInfo()
        {
            StringBuilder sbHeader = new StringBuilder();
            sbHeader.AppendLine("<RATSTestRun>");
            foreach (string k in keyValue.Keys)
            {
                sbHeader.Append("<" + k + ">");
                sbHeader.Append(System.Security.SecurityElement.Escape(Convert.ToString(keyValue[k])));
                sbHeader.AppendLine("</" + k + ">");
            }
            sbHeader.AppendLine("</RATSTestRun>");

            return sbHeader.ToString();
        }

        /// <summary>
        /// Columns 0, 2, 3, 4 and 5 hold the row name, measured minimum, measured maximum, notify
        /// limit and abort limit; column 1 is not read. Example: min 320, max 360, notify 300 and
        /// abort 350 give flag 1, then flag 2, and a fail. Min 320 with max 340 stops at flag 1 and
        /// still fails. A cell that does not parse makes ParseTemp throw out of this method.
        /// </summary>
        private string getXmlDataFromTemperatureDataTable(DataTable externalTemperatureTable, out bool caseResult, out int notificationFlag)
        {
            caseResult = true;   // We assume the defaut case to be true and change it if external temperatures are invalid.
            notificationFlag = 0;  // 0 - no notification, 1 - notify by email. 2 - notify by both email and SMS.

            StringBuilder externalMeasurementXml = new StringBuilder();

            for (int i = 0; i < externalTemperatureTable.Rows.Count; i++)
            {
                double actMin = ParseTemp(externalTemperatureTable.Rows[i][2].ToString());
                double actMax = ParseTemp(externalTemperatureTable.Rows[i][3].ToString());
                bool thisCaseResult = true;
                double notifyTemp = ParseTemp(externalTemperatureTable.Rows[i][4].ToString());
                double abortTemp = ParseTemp(externalTemperatureTable.Rows[i][5].ToString());
                     
                // Readings above 600 become -1, which stays below any non-negative limit, so such
                // a reading alone cannot fail the row.
                if (actMin > 600)
                    actMin = -1;

                if (actMax > 600)
                    actMax = -1;

                // A row only above its notify limit leaves an earlier abort flag of 2 standing.
                if ((actMin > notifyTemp) || (actMax > notifyTemp))
                {
                    notificationFlag = Math.Max(notificationFlag, 1);  // notify by email
                    thisCaseResult = false;
                }

                if ((actMin > abortTemp) || (actMax > abortTemp))
                {
                    thisCaseResult = false;
                    notificationFlag = 2;   // abort the test and notify.
                }

                string xmlData;
                xmlData = thisCaseResult == true ? "pass" : "fail";

                caseResult = caseResult && thisCaseResult;  // even if one of the cases fail, mark the entire test as fail.

                externalMeasurementXml.AppendLine("<" + externalTemperatureTable.Rows[i][0].ToString() + " result='" + xmlData + "' min='" + actMin + "' max='" + actMax + "'/>");
            }

            return externalMeasurementXml.ToString();
        }

        /// <summary>
        /// The expected table has two columns (min and max) for each actual column after column 0,
        /// matched row for row. Any exception, such as a cell that is not a number or a missing
        /// expected row, fails the case and returns the measurements completed before it.
        /// </summary>
        private string getXmlDataFromDataTable(DataTable actualValues, DataTable expectedValues, out bool caseResult)
        {
            bool curVal;
            curVal = false;
            caseResult = true;   // We assume the defaut case to be true and change it if a measurement is out of range.

            StringBuilder sbCycleMeasurements = new StringBuilder();
            int completedLength = 0;

            try
            {
                for (int rIndex = 0; rIndex < actualValues.Rows.Count; rIndex++)
                {
                    DataRow actualRow = actualValues.Rows[rIndex];
                    // Row rIndex of the expected table must line up with row rIndex of the actual
                    // table. With no expected table, values are written without ranges or results.
                    DataRow expectedRow = expectedValues != null ? expectedValues.Rows[rIndex] : null;

                    ItorMesurementType measurementType = (ItorMesurementType)Convert.ToInt32(actualRow[0]);

                    sbCycleMeasurements.AppendLine("<Measurement name='" + measurementType.ToString() + "'>");
                    int ecolumnCount = 1;

                    for (int cIndex = 1; cIndex < actualValues.Columns.Count; cIndex++)
                    {
                        if (expectedValues != null)
                        {
                            int actVal = Convert.ToInt32(actualRow[cIndex]);
                            // Example: actual columns Type, A and B pair with expected columns
                            // Type, Amin, Amax, Bmin and Bmax. A at 120 against 100 and 150 passes
                            // with no result attribute, while B at 90 against the same range is
                            // marked result='fail'.
                            int minExpVal = Convert.ToInt32(expectedRow[ecolumnCount + 0]);
                            int maxExpVal = Convert.ToInt32(expectedRow[ecolumnCount + 1]);
                            ecolumnCount += 2;  // skip the max column also.

                            string caseResultStr = "";
  
                            if ((minExpVal != -1)  && (maxExpVal != -1)) // -1 means tA 'DONT CARE' handling.
                            {
                                // curVal is always false here, so any out-of-range value forces
                                // caseResult to false. A -1 in either bound skips the check, but
                                // the range is still written.
                                if ((actVal < minExpVal) || (actVal > maxExpVal))
                                {
                                    caseResultStr = " result='fail' ";
                                    caseResult = caseResult && curVal;
                                }
                                else
                                {
                                    caseResult = caseResult;
                                }
                            }

                            sbCycleMeasurements.Append("<" + actualValues.Columns[cIndex].ColumnName + " expectedVal='" + minExpVal + "," + maxExpVal + "'"  
                                + caseResultStr + ">");
                        }
                        else
                        {
                            sbCycleMeasurements.Append("<" + actualValues.Columns[cIndex].ColumnName + ">");
                        }

                        sbCycleMeasurements.Append(actualRow[cIndex].ToString());

                        sbCycleMeasurements.Append("</" + actualValues.Columns[cIndex].ColumnName + ">");
                        sbCycleMeasurements.Append(Environment.NewLine);
                    }
                    sbCycleMeasurements.AppendLine("</Measurement>");
                    // Recording the length after each finished Measurement lets the catch cut off
                    // a half-written element, which keeps the returned text well formed.
                    completedLength = sbCycleMeasurements.Length;
                }
            }
            catch
            {
                caseResult = false;
                sbCycleMeasurements.Length = completedLength;
            }
            return sbCycleMeasurements.ToString();
        }

        private double ParseTemp(string temp)
        {
            int csidx = temp.IndexOf(" 'C");    // Trim of the degree Celcius formatting
            if (csidx >= 0)
                return Convert.ToDouble(temp.Substring(0, csidx));
            return Convert.ToDouble(temp);
        }

        /// <summary>
        /// Enum.Parse is case-sensitive here and throws ArgumentException for a name not in
        /// TTestCase.
        /// </summary>
        public TTestCase GetTestCaseFromTestCaseName(string name)
        {
            return (TTestCase)GetValueOf(typeof(TTestCase), name);
        }

        /// <summary>
        /// GetMembers with Static and Public returns the enum's constants. Only values strictly
        /// between 7 and 20, that is 8 to 19, are listed.
        /// </summary>
        public static List<string> GetAvailableReliabilityTestNames()
        {
            List<string> strMembers = new List<string>();
            Type type = typeof(TTestCase);
            MemberInfo[] members = type.GetMembers(BindingFlags.Static | BindingFlags.Public);
            int test_case_start = 7;
            int test_case_end = 20;
            foreach (MemberInfo member in members)
            {
                int value = GetValueOf(typeof(TTestCase), member.Name);
                if (value > test_case_start && value < test_case_end)
                {
                    strMembers.Add(member.Name);
                }
            }
            return strMembers;
        }

        /// <summary>
        /// Lists the constants whose value is below 7, including any negative ones.
        /// </summary>
        public static List<string> GetAvailableSelfTestNames()
        {
            List<string> strMembers = new List<string>();
            Type type = typeof(TTestCase);
            MemberInfo[] members = type.GetMembers(BindingFlags.Static | BindingFlags.Public);
            int test_case_end = 7;
            foreach (MemberInfo member in members)
            {
                int value = GetValueOf(typeof(TTestCase), member.Name);
                if (value < test_case_end)
                {
                    strMembers.Add(member.Name);
                }
            }
            return strMembers;
        }

        /// <summary>
        /// Lists the sensors whose value is below 4.
        /// </summary>
        public static List<string> GetAvailableHeatersNames()
        {
            List<string> strMembers = new List<string>();
            Type type = typeof(TTemperatureSensor);
            MemberInfo[] members = type.GetMembers(BindingFlags.Static | BindingFlags.Public);
            int eEndHeaterSelfTestEnum = 4;
            foreach (MemberInfo member in members)
            {
                int value = GetValueOf(typeof(TTemperatureSensor), member.Name);
                if (value < eEndHeaterSelfTestEnum)
                {
                    strMembers.Add(member.Name);
                }
            }
            return strMembers;
        }

        /// <summary>
        /// Parses the name back to its enum value and converts that to int. An unknown name throws.
        /// </summary>
        static int GetValueOf(Type enumType, string enumConst)
        {
            return Convert.ToInt32(Enum.Parse(enumType, enumConst));
        }

        public void MarkTestCaseCompleted()
        {
            isTestRunning = false;
        }

    };

}
