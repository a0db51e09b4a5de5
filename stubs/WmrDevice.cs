// Stand-in for the WMR water meter reader logger device. It holds what a real logger holds (the
// settings each command sets, EE memory, identity, clock, logged days) and answers the commands of
// the driver over the serial stand-in or the SMS link with replies made from that state. It can be
// told to send alarms, test messages, battery fail reports and 10-bit binary reports by SMS.
//
// Commands: "#KEY?" asks, "#KEY v1,v2,..." sets (an empty value keeps the setting), each ended by
// "\r"; replies are "&KEY v1,v2,...\r" or "ERR:nn\r".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using DalleRex.CommonData;
using Valmebex.SerialComms;

namespace Stubs
{
    public class WmrDevice : ISerialDevice
    {
        private static readonly CultureInfo s_objInvariant = CultureInfo.InvariantCulture;
        private static readonly Encoding s_objEncoding = Encoding.GetEncoding(28591);

        public string SerialNumber = "WMR10001";
        public double SoftwareVersion = 2.11;
        public double HardwareVersion = 1.0;
        public int ResetSeconds = 2;
        public int Credit = 100;
        public double BatteryVolts = 3.6;
        public int SignalStrength = 21;

        /// <summary>Every command line received, without its prefix.</summary>
        public readonly List<string> Received = new List<string>();

        // Settings by command word, in the order the command carries them.
        private readonly Dictionary<string, string[]> m_dicSettings = new Dictionary<string, string[]>
        {
            { "SETUP", new[] { "", "", "", "", "", "" } },
            { "CCD", new[] { "0", "1", "6", "1", "0", "00:00", "1", "0", "1", "1", "0", "1" } },
            { "MTT", new[] { "00:00", "0", "0" } },
            { "ETD", new[] { "0", "0", "0", "0", "0", "0", "0", "0" } },
            { "FIA", new[] { "0" } },
            { "FIB", new[] { "0" } },
            { "TSYNC", new[] { "0", "0" } },
            { "MRT", new[] { "00:00", "0" } },
            { "COMM", new[] { "0" } },
        };
        private readonly byte[] m_arEEMemory = new byte[1024];
        private readonly Dictionary<string, int> m_dicHardwareLines = new Dictionary<string, int>();
        private readonly Dictionary<string, double[]> m_dicFlows = new Dictionary<string, double[]>();
        private readonly Dictionary<string, double> m_dicMeterIndexes = new Dictionary<string, double>();
        private readonly Dictionary<string, double> m_dicFlowRates = new Dictionary<string, double> { { "A", 0 }, { "B", 0 } };
        private readonly Dictionary<string, string> m_dicActiveAlarms = new Dictionary<string, string> { { "A", null }, { "B", null } };
        private TimeSpan m_tsClockOffset;
        private DateTime m_dtSilentUntil = DateTime.MinValue;
        private string m_strSerialBuffer = "";

        #region State
        /// <summary>The setting a command set, by command word and position.</summary>
        public string Setting(string a_strCommand, int a_intIndex)
        {
            lock (this)
            {
                return m_dicSettings[a_strCommand][a_intIndex];
            }
        }

        public DateTime Clock
        {
            get { return DateTime.Now + m_tsClockOffset; }
        }

        /// <summary>Logs a day of a channel: its 96 quarter-hour flows and the meter index at its end.</summary>
        public void Log(string a_strChannel, DateTime a_dtDay, double[] a_arFlows, double a_dblMeterIndex)
        {
            lock (this)
            {
                m_dicFlows[DayKey(a_strChannel, a_dtDay)] = a_arFlows;
                m_dicMeterIndexes[DayKey(a_strChannel, a_dtDay)] = a_dblMeterIndex;
            }
        }

        private static string DayKey(string a_strChannel, DateTime a_dtDay)
        {
            return a_strChannel + a_dtDay.ToString("yyyy-MM-dd", s_objInvariant);
        }

        private static string Number(double a_dblValue)
        {
            return a_dblValue.ToString("0.###", s_objInvariant);
        }

        private double SettingNumber(string a_strCommand, int a_intIndex)
        {
            return double.Parse(m_dicSettings[a_strCommand][a_intIndex], s_objInvariant);
        }
        #endregion

        #region Links
        public void Receive(SerialPort a_objPort, byte[] a_arData)
        {
            if (a_objPort.Settings.BaudRate != BaudRate.SR_38400bps || a_objPort.Settings.DataBits != 8)
            {
                return;
            }
            m_strSerialBuffer += s_objEncoding.GetString(a_arData);
            int intEnd;
            while ((intEnd = m_strSerialBuffer.IndexOf('\r')) >= 0)
            {
                string strLine = m_strSerialBuffer.Substring(0, intEnd);
                m_strSerialBuffer = m_strSerialBuffer.Substring(intEnd + 1);
                Process(strLine, delegate(string a_strReply) { a_objPort.Deliver(s_objEncoding.GetBytes(a_strReply + "\r")); });
            }
        }

        public void ReceiveSms(byte[] a_arMessage)
        {
            foreach (string strLine in s_objEncoding.GetString(a_arMessage).Split('\r'))
            {
                Process(strLine, SendSms);
            }
        }

        private void SendSms(string a_strText)
        {
            SmsLink.Deliver(s_objEncoding.GetBytes(a_strText + "\r"));
        }
        #endregion

        #region Commands
        private void Process(string a_strLine, Action<string> a_objReply)
        {
            string strLine = a_strLine.TrimStart('\n');
            if (!strLine.StartsWith("#") || DateTime.Now < m_dtSilentUntil)
            {
                return;
            }
            strLine = strLine.Substring(1);
            string strReply;
            lock (this)
            {
                Received.Add(strLine);
                int intSpace = strLine.IndexOf(' ');
                string strKeyword = (intSpace < 0 ? strLine : strLine.Substring(0, intSpace)).TrimEnd('?');
                string[] arValues = intSpace < 0 ? new string[0] : strLine.Substring(intSpace + 1).Split(',');
                strReply = Answer(strKeyword, arValues);
            }
            if (strReply != null)
            {
                a_objReply(strReply);
            }
        }

        /// <summary>Carries out a command; returns its reply, or null for a command with none.</summary>
        private string Answer(string a_strKeyword, string[] a_arValues)
        {
            string[] arSettings;
            if (m_dicSettings.TryGetValue(a_strKeyword, out arSettings))
            {
                if (a_arValues.Length > arSettings.Length + (a_strKeyword == "TSYNC" ? 1 : 0))
                {
                    return "ERR:02";
                }
                for (int i = 0; i < Math.Min(a_arValues.Length, arSettings.Length); i++)
                {
                    if (a_arValues[i].Length > 0)
                    {
                        arSettings[i] = a_arValues[i];
                    }
                }
                if (a_strKeyword == "TSYNC" && a_arValues.Length > 2 && a_arValues[2] == "1")
                {
                    m_tsClockOffset = TimeSpan.Zero;
                }
                return "&" + a_strKeyword + " " + string.Join(",", arSettings) + (a_strKeyword == "SETUP" ? "," + Credit : "");
            }
            switch (a_strKeyword)
            {
                case "INFO":
                    return string.Format(s_objInvariant, "&INFO {0},{1:F2},{2:F2}", SerialNumber, SoftwareVersion, HardwareVersion);
                case "SITE":
                    return "&SITE " + m_dicSettings["SETUP"][0];
                case "DT":
                    if (a_arValues.Length > 0)
                    {
                        m_tsClockOffset = DateTime.ParseExact(a_arValues[0], "yyyy-MM-dd HH:mm:ss", s_objInvariant) - DateTime.Now;
                    }
                    return "&DT " + Clock.ToString("yyyy-MM-dd HH:mm:ss", s_objInvariant);
                case "RST":
                    m_dtSilentUntil = DateTime.Now.AddSeconds(ResetSeconds);
                    return "&RST " + ResetSeconds;
                case "EE":
                    return AnswerEE(a_arValues);
                case "TEST":
                    return TestMessage();
                case "TOGGLE":
                    int intLines;
                    m_dicHardwareLines.TryGetValue(a_arValues[0], out intLines);
                    m_dicHardwareLines[a_arValues[0]] = intLines ^ (1 << int.Parse(a_arValues[1]));
                    return string.Format("&TOGGLE {0},{1},{2}", a_arValues[0], a_arValues[1], (m_dicHardwareLines[a_arValues[0]] >> int.Parse(a_arValues[1])) & 1);
                case "MODEM":
                    return null;
                case "CLD":
                    m_dicFlows.Clear();
                    m_dicMeterIndexes.Clear();
                    return "&CLD OK";
                case "DDF":
                    return Download(a_arValues[0], ParseDate(a_arValues[1]), ParseDate(a_arValues[2]));
                case "RIT":
                    Transmit(a_arValues);
                    return null;
            }
            return "ERR:01";
        }

        private string AnswerEE(string[] a_arValues)
        {
            int intAddress = int.Parse(a_arValues[0]);
            int intLength = int.Parse(a_arValues[1]);
            for (int i = 0; a_arValues.Length > 2 && i < intLength; i++)
            {
                m_arEEMemory[intAddress * 2 + i] = byte.Parse(a_arValues[2].Substring(i * 2, 2), NumberStyles.HexNumber);
            }
            byte[] arData = new byte[intLength];
            Array.Copy(m_arEEMemory, intAddress * 2, arData, 0, intLength);
            return string.Format("&EE {0},{1}", intAddress, BitConverter.ToString(arData).Replace("-", ""));
        }

        private string TestMessage()
        {
            return string.Join(",", new[]
            {
                "&TEST " + Number(SettingNumber("FIA", 0) / SettingNumber("CCD", 8)),
                Number(SettingNumber("FIB", 0) / SettingNumber("CCD", 11)),
                m_dicSettings["FIA"][0], m_dicSettings["FIB"][0],
                Number(m_dicFlowRates["A"]), Number(m_dicFlowRates["B"]),
                Number(BatteryVolts), SignalStrength.ToString(), m_dicSettings["SETUP"][0],
            });
        }

        private static DateTime ParseDate(string a_strDate)
        {
            return DateTime.ParseExact(a_strDate, "dd/MM/yy", s_objInvariant);
        }

        /// <summary>
        /// The days of a channel whose data ends between the two dates: per day its end date, meter
        /// index, minimum flow and 96 flows. ERR:20 when there are none.
        /// </summary>
        private string Download(string a_strChannel, DateTime a_dtFirstEnd, DateTime a_dtLastEnd)
        {
            StringBuilder objReply = new StringBuilder();
            for (DateTime dtEnd = a_dtFirstEnd.Date; dtEnd <= a_dtLastEnd.Date; dtEnd = dtEnd.AddDays(1))
            {
                double[] arFlows;
                if (m_dicFlows.TryGetValue(DayKey(a_strChannel, dtEnd.AddDays(-1)), out arFlows))
                {
                    objReply.Append(objReply.Length == 0 ? "&DDF " : ",");
                    objReply.Append(dtEnd.ToString("dd/MM/yy", s_objInvariant) + "," + Number(m_dicMeterIndexes[DayKey(a_strChannel, dtEnd.AddDays(-1))]) + "," +
                        Number(arFlows.Min()) + "," + string.Join(",", arFlows.Select(Number).ToArray()));
                }
            }
            return objReply.Length > 0 ? objReply.ToString() : "ERR:20";
        }
        #endregion

        #region Reports
        /// <summary>
        /// "RIT channel,date" sends the report of the data ending on that date; a bare "RIT" sends the
        /// last logged day of channel A, and of B when the sensor type is 12 (both channels).
        /// </summary>
        private void Transmit(string[] a_arValues)
        {
            List<byte[]> lstReports = new List<byte[]>();
            if (a_arValues.Length > 1)
            {
                lstReports.Add(Report(a_arValues[0], ParseDate(a_arValues[1])));
            }
            else
            {
                foreach (string strChannel in m_dicSettings["CCD"][0] == "12" ? new[] { "A", "B" } : new[] { "A" })
                {
                    string[] arDays = m_dicFlows.Keys.Where(s => s.StartsWith(strChannel)).OrderBy(s => s).ToArray();
                    if (arDays.Length > 0)
                    {
                        lstReports.Add(Report(strChannel, DateTime.ParseExact(arDays.Last().Substring(1), "yyyy-MM-dd", s_objInvariant).AddDays(1)));
                    }
                }
            }
            foreach (byte[] arReport in lstReports.Where(r => r != null))
            {
                SmsLink.Deliver(arReport);
            }
        }

        /// <summary>
        /// A 10-bit report of the type set as report type (CCD): a 12-byte header (type, channel,
        /// flow units, total units, end time in seconds from 2000, meter index with two decimals),
        /// then 96 ten-bit flows (types 1, 2), 32 daily minimum flows as floats (types 3, 4) or 32
        /// daily totals with two decimals (type 5). Null when the day was not logged.
        /// </summary>
        public byte[] Report(string a_strChannel, DateTime a_dtEnd)
        {
            lock (this)
            {
                DateTime dtDay = a_dtEnd.Date.AddDays(-1);
                double[] arFlows;
                if (!m_dicFlows.TryGetValue(DayKey(a_strChannel, dtDay), out arFlows))
                {
                    return null;
                }
                int intType = int.Parse(m_dicSettings["CCD"][3]);
                byte[] arReport = new byte[intType <= 2 ? 132 : 140];
                arReport[0] = (byte)intType;
                arReport[1] = (byte)(a_strChannel == "A" ? 0 : 1);
                arReport[2] = byte.Parse(m_dicSettings["CCD"][1]);
                arReport[3] = byte.Parse(m_dicSettings["CCD"][2]);
                BitConverter.GetBytes((uint)(a_dtEnd.Date - new DateTime(2000, 1, 1)).TotalSeconds).CopyTo(arReport, 4);
                TwoDecimals(m_dicMeterIndexes[DayKey(a_strChannel, dtDay)]).CopyTo(arReport, 8);
                for (int i = 0; i < 96 && intType <= 2; i++)
                {
                    int intRaw = arFlows[i] == LoggingFunction.NO_VALUE ? 1023 : (int)Math.Min(1022, Math.Max(0, Math.Round(arFlows[i])));
                    for (int b = 0; b < 10; b++)
                    {
                        arReport[12 + (i * 10 + b) / 8] |= (byte)(((intRaw >> b) & 1) << ((i * 10 + b) % 8));
                    }
                }
                for (int i = 0; i < 32 && intType > 2; i++)
                {
                    DateTime dtValueDay = dtDay.AddDays(i - 31);
                    double[] arDayFlows;
                    double dblPrevious = 0;
                    if (intType == 5)
                    {
                        bool blnBoth = m_dicMeterIndexes.ContainsKey(DayKey(a_strChannel, dtValueDay))
                            && m_dicMeterIndexes.TryGetValue(DayKey(a_strChannel, dtValueDay.AddDays(-1)), out dblPrevious);
                        TwoDecimals(blnBoth ? m_dicMeterIndexes[DayKey(a_strChannel, dtValueDay)] - dblPrevious : 0).CopyTo(arReport, 12 + i * 4);
                    }
                    else if (m_dicFlows.TryGetValue(DayKey(a_strChannel, dtValueDay), out arDayFlows))
                    {
                        BitConverter.GetBytes((float)arDayFlows.Min()).CopyTo(arReport, 12 + i * 4);
                    }
                    else
                    {
                        BitConverter.GetBytes(-1).CopyTo(arReport, 12 + i * 4);
                    }
                }
                return arReport;
            }
        }

        /// <summary>A value in hundredths in the low 28 bits, and the decimal shift 2 in bits 28-30.</summary>
        private static byte[] TwoDecimals(double a_dblValue)
        {
            return BitConverter.GetBytes(((int)Math.Round(a_dblValue * 100) & 0x0FFFFFFF) | (2 << 28));
        }

        public void SendReport(string a_strChannel, DateTime a_dtEnd)
        {
            SmsLink.Deliver(Report(a_strChannel, a_dtEnd));
        }

        public void SendTestMessage()
        {
            lock (this)
            {
                SendSms(TestMessage());
            }
        }

        public void ReportBatteryFail(double a_dblVolts)
        {
            BatteryVolts = a_dblVolts;
            SendSms("&BFV " + Number(a_dblVolts));
        }

        /// <summary>
        /// Sets a channel's flow rate. Past an enabled event trigger (ETD) the logger sends an alarm
        /// with the site, the time, the flow, the limit and the flow units; back within the limits
        /// it sends that the alarm cleared.
        /// </summary>
        public void SetFlow(string a_strChannel, double a_dblFlow)
        {
            string strMessage = null;
            lock (this)
            {
                m_dicFlowRates[a_strChannel] = a_dblFlow;
                int intFirst = a_strChannel == "A" ? 0 : 4;
                string strAlarm = null;
                double dblLimit = 0;
                if (m_dicSettings["ETD"][intFirst + 1] == "1" && a_dblFlow > SettingNumber("ETD", intFirst))
                {
                    strAlarm = "High Flow " + a_strChannel;
                    dblLimit = SettingNumber("ETD", intFirst);
                }
                else if (m_dicSettings["ETD"][intFirst + 3] == "1" && a_dblFlow < SettingNumber("ETD", intFirst + 2))
                {
                    strAlarm = "Low Flow " + a_strChannel;
                    dblLimit = SettingNumber("ETD", intFirst + 2);
                }
                string strActive = m_dicActiveAlarms[a_strChannel];
                if (strAlarm != strActive)
                {
                    string strText = strAlarm ?? strActive;
                    if (strAlarm == null)
                    {
                        dblLimit = SettingNumber("ETD", intFirst + (strActive.StartsWith("High") ? 0 : 2));
                    }
                    strMessage = string.Format("&ALARM {0}\"{1}\" {2} at {3} {4} Limit={5} {6}", strAlarm == null ? "Alarm Cleared " : "",
                        m_dicSettings["SETUP"][a_strChannel == "A" ? 0 : 2], strText, Clock.ToString("yyyy-MM-dd HH:mm", s_objInvariant),
                        Number(a_dblFlow), Number(dblLimit), DataUnitsType.GetDescription((DataUnitsEnum)int.Parse(m_dicSettings["CCD"][1]), true));
                    m_dicActiveAlarms[a_strChannel] = strAlarm;
                }
            }
            if (strMessage != null)
            {
                SendSms(strMessage);
            }
        }
        #endregion
    }
}
