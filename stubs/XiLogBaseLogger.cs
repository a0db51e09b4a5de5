// Stand-in for the outside library Valmebex.Logger.XiLog (the XiLog base logger) and
// Valmebex.Logger.XiLog.Events (the base's own reply types): a small working replacement holding
// only the members WmrLogger's sources call. It sends commands over the serial stand-in or the SMS
// stand-in, frames and parses what comes back, and raises the reply events.
using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using DalleRex.CommonData;
using DalleRex.Utilities;
using Stubs;
using Valmebex.Logger.Text;
using Valmebex.Logger.XiLog.Events;
using Valmebex.SerialComms;

namespace Valmebex.Logger.XiLog
{
    /// <summary>Replies of the base logger, on bits that WmrCommandFlags leaves free.</summary>
    [Flags]
    public enum XiLogBaseCommandFlags : ulong
    {
        SiteDescription = 0x0000000000000002,
        MessageReceiveTime = 0x0000000000000004,
        CommissioningMode = 0x0000000000000008,
        LoggerDateTime = 0x0000000000000010,
        ResetLogger = 0x0000000000000020,
        EEMemory = 0x0000000000000040,
    }

    /// <summary>A binary report a logger sends; recognised by the logger's IsBinaryMessage.</summary>
    public class BinaryReportResponse : LoggerResponse
    {
        public enum MessageTypeEnum
        {
            Undefined,
        }

        public BinaryReportResponse(MessageTypeEnum a_enMessageType, Enum a_enFlag, string a_strDescription, Type a_objEventArgsType)
            : base(a_enFlag, a_strDescription, a_objEventArgsType)
        {
        }
    }

    /// <summary>The XiLog base logger.</summary>
    public abstract class XiLogBaseLogger : Logger
    {
        private const string TERMINATOR = "\r";

        protected LoggerResponseTable m_objResponses = new LoggerResponseTable();
        protected LoggerCommandBuilder m_objLoggerCommandBuilder;

        private CommsType m_enCommsType;
        private SerialPort m_objSerialPort = new SerialPort();
        private TimeSpan m_tsHardwareInactivityTimeout = TimeSpan.FromSeconds(5);
        private string m_strBuffer = "";

        // The reply being waited for, whether it came, and the error that came instead.
        private readonly object m_objLock = new object();
        private LoggerResponse m_objAwaited;
        private bool m_blnReplied;
        private Exception m_objError;

        protected XiLogBaseLogger(CommsType a_enCommsType) : this(a_enCommsType, true) { }

        protected XiLogBaseLogger(CommsType a_enCommsType, bool a_blnConnectSMS)
        {
            m_enCommsType = a_enCommsType;
            ILogger objLogger = (ILogger)this;
            string strPrefix = objLogger.LoggerResponsePrefix;
            m_objResponses.Add(new TextLoggerResponse(strPrefix + "INFO", TextLoggerCommandFlags.GetInformation, "Logger information", typeof(LoggerInformationResponseEventArgs)));
            m_objResponses.Add(new TextLoggerResponse(strPrefix + "SITE", XiLogBaseCommandFlags.SiteDescription, "Site description", typeof(SiteDescriptionResponseEventArgs)));
            m_objResponses.Add(new TextLoggerResponse(strPrefix + "MRT", XiLogBaseCommandFlags.MessageReceiveTime, "Message receive time", typeof(TextLoggerResponseEventArgs)));
            m_objResponses.Add(new TextLoggerResponse(strPrefix + "COMM", XiLogBaseCommandFlags.CommissioningMode, "Commissioning mode", typeof(TextLoggerResponseEventArgs)));
            m_objResponses.Add(new TextLoggerResponse(strPrefix + "DT", XiLogBaseCommandFlags.LoggerDateTime, "Logger date and time", typeof(TextLoggerResponseEventArgs)));
            m_objResponses.Add(new TextLoggerResponse(strPrefix + "RST", XiLogBaseCommandFlags.ResetLogger, "Reset", typeof(TextLoggerResponseEventArgs)));
            m_objResponses.Add(new TextLoggerResponse(strPrefix + "EE", XiLogBaseCommandFlags.EEMemory, "EE memory", typeof(TextLoggerResponseEventArgs)));
            foreach (LoggerResponse objResponse in objLogger.LoggerResponses)
            {
                m_objResponses.Add(objResponse);
            }

            m_objSerialPort.DataReceived += ReceiveSerial;
            if (a_blnConnectSMS)
            {
                SmsLink.Listen(SMSListenerDescription, ReceiveMessage);
            }
        }

        #region Properties
        public CommsType CommsType
        {
            get { return m_enCommsType; }
        }

        public SerialPort SerialPort
        {
            get { return m_objSerialPort; }
        }

        /// <summary>How long a command waits for its reply.</summary>
        public TimeSpan HardwareInactivityTimeout
        {
            get { return m_tsHardwareInactivityTimeout; }
            set { m_tsHardwareInactivityTimeout = value; }
        }

        public virtual string SMSListenerDescription
        {
            get { return "XiLog"; }
        }
        #endregion

        #region Replies
        protected TextLoggerResponse GetTextResponse(TextLoggerCommandFlags a_enFlag)
        {
            return m_objResponses[(LoggerCommandFlags)a_enFlag] as TextLoggerResponse;
        }

        protected TextLoggerResponse GetXiLogBaseResponse(XiLogBaseCommandFlags a_enFlag)
        {
            return m_objResponses[(LoggerCommandFlags)a_enFlag] as TextLoggerResponse;
        }

        protected abstract string GetReglularExpressionFromLogger();

        protected abstract bool IsBinaryMessage(byte[] arMessage);

        /// <summary>The 96 ten-bit quarter-hour readings after the 12-byte header; 1023 is no value.</summary>
        public static double[] DecodeData(byte[] a_arMessage)
        {
            double[] arValues = new double[96];
            for (int i = 0; i < arValues.Length; i++)
            {
                int intBit = i * 10;
                int intRaw = BitConverterEx.GetBitField(a_arMessage, intBit % 8, 10, false, 12 + intBit / 8);
                arValues[i] = intRaw == 1023 ? LoggingFunction.NO_VALUE : intRaw;
            }
            return arValues;
        }

        private void ReceiveSerial(byte[] a_arData)
        {
            m_strBuffer += Encoding.GetEncoding(28591).GetString(a_arData);
            string strTerminator = m_objSerialPort.IncomingStringTerminator;
            int intEnd;
            while ((intEnd = m_strBuffer.IndexOf(strTerminator)) >= 0)
            {
                string strLine = m_strBuffer.Substring(0, intEnd);
                m_strBuffer = m_strBuffer.Substring(intEnd + strTerminator.Length);
                ReceiveLine(strLine.Trim('\r', '\n'));
            }
        }

        /// <summary>A whole message, as an SMS brings it: a binary report or text lines.</summary>
        private void ReceiveMessage(byte[] a_arMessage)
        {
            if (IsBinaryMessage(a_arMessage))
            {
                foreach (LoggerResponse objResponse in m_objResponses.Values)
                {
                    if (objResponse is BinaryReportResponse)
                    {
                        Dispatch(objResponse, new TextLoggerResponseEventArgs(a_arMessage, ((ILogger)this).LoggerResponsePrefix, SiteDescription()));
                    }
                }
                return;
            }
            foreach (string strLine in Encoding.GetEncoding(28591).GetString(a_arMessage).Split('\r', '\n'))
            {
                ReceiveLine(strLine);
            }
        }

        private void ReceiveLine(string a_strLine)
        {
            ILogger objLogger = (ILogger)this;
            if (a_strLine.StartsWith(objLogger.LoggerResponseErrorPrefix))
            {
                int intError;
                int.TryParse(a_strLine.Substring(objLogger.LoggerResponseErrorPrefix.Length), out intError);
                Complete(m_objAwaited, new TextLoggerResponseException(string.Format("{0} {1}", a_strLine,
                    TextLoggerResponseException.GetLoggerErrorDescription((LoggerResponseError)intError)), null));
                return;
            }
            if (a_strLine.Length == 0 || !Regex.IsMatch(a_strLine, GetReglularExpressionFromLogger()))
            {
                return;
            }
            TextLoggerResponseEventArgs objRaw = new TextLoggerResponseEventArgs(Encoding.GetEncoding(28591).GetBytes(a_strLine),
                objLogger.LoggerResponsePrefix, SiteDescription());
            foreach (LoggerResponse objResponse in m_objResponses.Values)
            {
                TextLoggerResponse objText = objResponse as TextLoggerResponse;
                if (objText != null && objText.Keyword == objLogger.LoggerResponsePrefix + objRaw.Command)
                {
                    Dispatch(objResponse, objRaw);
                    return;
                }
            }
        }

        private string SiteDescription()
        {
            TextLoggerResponse objSite = GetXiLogBaseResponse(XiLogBaseCommandFlags.SiteDescription);
            return objSite.LastResponseEventArgs != null ? objSite.LastResponseEventArgs.SiteDesc : "";
        }

        /// <summary>Parses a reply into its event args, stores it and calls the handlers.</summary>
        private void Dispatch(LoggerResponse a_objResponse, TextLoggerResponseEventArgs a_objRaw)
        {
            LoggerResponseEventArgs objArgs;
            try
            {
                objArgs = (LoggerResponseEventArgs)Activator.CreateInstance(a_objResponse.EventArgsType, a_objRaw);
                ((ILoggerResponseEventArgs)objArgs).ParseResponse(a_objRaw, this);
            }
            catch (Exception objError)
            {
                System.Diagnostics.Trace.WriteLine(objError.Message);
                Complete(a_objResponse, objError.InnerException ?? objError);
                return;
            }
            a_objResponse.LastResponseEventArgs = objArgs;
            Complete(a_objResponse, null);
            if (a_objResponse.OnLoggerResponseReceivedHandler != null)
            {
                a_objResponse.OnLoggerResponseReceivedHandler.DynamicInvoke(this, objArgs);
            }
        }

        private void Complete(LoggerResponse a_objResponse, Exception a_objError)
        {
            lock (m_objLock)
            {
                if (m_objAwaited != null && m_objAwaited == a_objResponse)
                {
                    m_blnReplied = a_objError == null;
                    m_objError = a_objError;
                    Monitor.PulseAll(m_objLock);
                }
            }
        }
        #endregion

        #region Sending
        /// <summary>
        /// Sends a command with the logger's transmit prefix and the terminator. Over the serial link
        /// it then waits for the reply registered under the flag (none registered: no wait) and throws
        /// the logger's error reply; by SMS or the internet it succeeds once sent.
        /// </summary>
        protected bool SendCommand(string a_strCommand, string a_strDescription, Enum a_enFlag, bool a_blnTrace)
        {
            LoggerCommandFlags enKey = (LoggerCommandFlags)Convert.ToUInt64(a_enFlag);
            byte[] arMessage = Encoding.GetEncoding(28591).GetBytes(((ILogger)this).LoggerTransmitPrefix + a_strCommand + TERMINATOR);
            if (a_blnTrace)
            {
                System.Diagnostics.Trace.WriteLine(a_strDescription);
            }
            if (m_enCommsType != CommsType.Local)
            {
                return SmsLink.Send(arMessage);
            }
            lock (m_objLock)
            {
                m_objAwaited = m_objResponses[enKey];
                m_blnReplied = false;
                m_objError = null;
            }
            if (!m_objSerialPort.Write(arMessage))
            {
                return false;
            }
            return WaitForCommand(a_enFlag, false);
        }

        protected bool SendCommand(string a_strCommand, string a_strDescription, Enum a_enFlag)
        {
            return SendCommand(a_strCommand, a_strDescription, a_enFlag, true);
        }

        protected bool SendCommand(string a_strCommand, Enum a_enFlag)
        {
            return SendCommand(a_strCommand, "", a_enFlag, true);
        }

        /// <summary>
        /// Waits up to HardwareInactivityTimeout for the reply registered under the flag. False when
        /// none came, unless a_blnThrowOnTimeout; the logger's error reply is thrown.
        /// </summary>
        protected bool WaitForCommand(Enum a_enFlag, bool a_blnThrowOnTimeout)
        {
            LoggerResponse objResponse = m_objResponses[(LoggerCommandFlags)Convert.ToUInt64(a_enFlag)];
            lock (m_objLock)
            {
                if (objResponse == null)
                {
                    m_objAwaited = null;
                    return true;
                }
                if (m_objAwaited != objResponse)
                {
                    m_objAwaited = objResponse;
                    m_blnReplied = false;
                    m_objError = null;
                }
                DateTime dtTimeout = DateTime.Now + m_tsHardwareInactivityTimeout;
                while (!m_blnReplied && m_objError == null && DateTime.Now < dtTimeout)
                {
                    Monitor.Wait(m_objLock, dtTimeout - DateTime.Now);
                }
                m_objAwaited = null;
                if (m_objError != null)
                {
                    throw m_objError;
                }
                if (!m_blnReplied && a_blnThrowOnTimeout)
                {
                    throw new LoggerException("No reply from the logger");
                }
                return m_blnReplied;
            }
        }

        private string[] Query(string a_strKeyword, Enum a_enFlag)
        {
            if (SendCommand(m_objLoggerCommandBuilder.QueryCommand(a_strKeyword), a_strKeyword, a_enFlag))
            {
                return ((TextLoggerResponseEventArgs)m_objResponses[(LoggerCommandFlags)Convert.ToUInt64(a_enFlag)].LastResponseEventArgs).Parameters;
            }
            return null;
        }
        #endregion

        #region Connection and base commands
        /// <summary>Opens the serial link to the port and reads the logger's identity and site.</summary>
        public bool Connect(Form a_objOwner, string a_strPort)
        {
            if (m_enCommsType != CommsType.Local)
            {
                return true;
            }
            m_objSerialPort.Settings.Port = a_strPort;
            if (!m_objSerialPort.Open())
            {
                return false;
            }
            LoggerInformationResponseEventArgs objInfo;
            GetLoggerInformation(out objInfo);
            if (objInfo == null || Query("SITE", XiLogBaseCommandFlags.SiteDescription) == null)
            {
                m_objSerialPort.Close();
                return false;
            }
            return true;
        }

        public void Disconnect()
        {
            m_objSerialPort.Close();
        }

        public void GetLoggerInformation(out LoggerInformationResponseEventArgs a_objInfo)
        {
            a_objInfo = null;
            try
            {
                if (Query("INFO", TextLoggerCommandFlags.GetInformation) != null)
                {
                    a_objInfo = GetTextResponse(TextLoggerCommandFlags.GetInformation).LastResponseEventArgs as LoggerInformationResponseEventArgs;
                }
            }
            catch (LoggerException)
            {
            }
        }

        /// <summary>Restarts the logger, which reports how many seconds it stays silent.</summary>
        public bool ResetLogger(out int a_intSecondsLeft)
        {
            a_intSecondsLeft = 0;
            if (SendCommand(m_objLoggerCommandBuilder.SetCommand("RST"), "Reset", XiLogBaseCommandFlags.ResetLogger))
            {
                a_intSecondsLeft = Convert.ToInt32(GetXiLogBaseResponse(XiLogBaseCommandFlags.ResetLogger).LastResponseEventArgs.Parameters[0]);
                return true;
            }
            return false;
        }

        public byte ReadEEByte(LoggerEEMemoryLocations a_enLocation)
        {
            byte[] arData = ReadEE(a_enLocation, 1);
            return arData.Length > 0 ? arData[0] : (byte)0;
        }

        public string ReadEEString(LoggerEEMemoryLocations a_enLocation, int a_intLength)
        {
            return Encoding.GetEncoding(28591).GetString(ReadEE(a_enLocation, a_intLength)).TrimEnd('\0');
        }

        public bool WriteEEByte(LoggerEEMemoryLocations a_enLocation, byte a_bytValue)
        {
            return WriteEE(a_enLocation, new byte[] { a_bytValue });
        }

        public bool WriteEEString(LoggerEEMemoryLocations a_enLocation, int a_intLength, string a_strValue)
        {
            byte[] arData = new byte[a_intLength];
            byte[] arText = Encoding.GetEncoding(28591).GetBytes(a_strValue ?? "");
            Array.Copy(arText, arData, Math.Min(arText.Length, a_intLength));
            return WriteEE(a_enLocation, arData);
        }

        private byte[] ReadEE(LoggerEEMemoryLocations a_enLocation, int a_intLength)
        {
            if (SendCommand(m_objLoggerCommandBuilder.SetCommand("EE", ((int)a_enLocation).ToString(), a_intLength.ToString()), "EE read", XiLogBaseCommandFlags.EEMemory))
            {
                string strHex = GetXiLogBaseResponse(XiLogBaseCommandFlags.EEMemory).LastResponseEventArgs.Parameters[1];
                byte[] arData = new byte[strHex.Length / 2];
                for (int i = 0; i < arData.Length; i++)
                {
                    arData[i] = byte.Parse(strHex.Substring(i * 2, 2), NumberStyles.HexNumber);
                }
                return arData;
            }
            return new byte[0];
        }

        private bool WriteEE(LoggerEEMemoryLocations a_enLocation, byte[] a_arData)
        {
            return SendCommand(m_objLoggerCommandBuilder.SetCommand("EE", ((int)a_enLocation).ToString(), a_arData.Length.ToString(),
                BitConverter.ToString(a_arData).Replace("-", "")), "EE write", XiLogBaseCommandFlags.EEMemory);
        }

        public void GetMessageReceiveTime(out TimeSpan a_tsTime, out bool a_blnEnabled)
        {
            string[] arValues = Query("MRT", XiLogBaseCommandFlags.MessageReceiveTime);
            a_tsTime = arValues != null ? TimeSpan.Parse(arValues[0], CultureInfo.InvariantCulture) : TimeSpan.Zero;
            a_blnEnabled = arValues != null && arValues[1] == "1";
        }

        public virtual bool SetMessageReceiveTime(TimeSpan a_tsTime, bool a_blnEnabled)
        {
            return SendCommand(m_objLoggerCommandBuilder.SetCommand("MRT", a_tsTime.ToString(@"hh\:mm"), a_blnEnabled ? "1" : "0"),
                "Set message receive time", XiLogBaseCommandFlags.MessageReceiveTime);
        }

        public bool GetCommissioningMode()
        {
            string[] arValues = Query("COMM", XiLogBaseCommandFlags.CommissioningMode);
            return arValues != null && arValues[0] == "1";
        }

        public bool SetCommissioningMode(bool a_blnOn)
        {
            return SendCommand(m_objLoggerCommandBuilder.SetCommand("COMM", a_blnOn ? "1" : "0"), "Set commissioning mode", XiLogBaseCommandFlags.CommissioningMode);
        }

        public bool SetLoggerDateTime(DateTime a_dtNow)
        {
            return SendCommand(m_objLoggerCommandBuilder.SetCommand("DT", a_dtNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)),
                "Set logger date and time", XiLogBaseCommandFlags.LoggerDateTime);
        }
        #endregion
    }
}

namespace Valmebex.Logger.XiLog.Events
{
    /// <summary>"&amp;SITE name": the logger's site description.</summary>
    public class SiteDescriptionResponseEventArgs : TextLoggerResponseEventArgs, ILoggerResponseEventArgs
    {
        public SiteDescriptionResponseEventArgs(TextLoggerResponseEventArgs a_objResponse) : base(a_objResponse) { }

        bool ILoggerResponseEventArgs.ParseResponse(LoggerResponseEventArgs objLoggerResponseEventArgs, Logger objLogger)
        {
            SiteDesc = string.Join(",", Parameters);
            return true;
        }

        void ILoggerResponseEventArgs.Clear()
        {
            SiteDesc = "";
        }
    }
}
