// Stand-in for the outside library Valmebex.Logger.Text (loggers that talk in text lines): a small
// working replacement holding only the members WmrLogger's sources call.
using System;
using System.Globalization;
using System.Text;

namespace Valmebex.Logger.Text
{
    /// <summary>
    /// Reply flags of text loggers. Each Wmr flag has the bit of the WmrCommandFlags member of the
    /// same name; GetInformation uses a bit that WmrCommandFlags leaves free.
    /// </summary>
    [Flags]
    public enum TextLoggerCommandFlags : ulong
    {
        GetInformation = 0x0000000000000001,
        WmrHardwareLineToggle = 0x0000000000010000,
        WmrGSMTimeSync = 0x0000000000040000,
        WmrForceTestMessage = 0x0000000000080000,
        WmrReadOperatingParams = 0x0000000000100000,
        WmrDownloadData = 0x0000000000200000,
        WmrReadFlowIndexA = 0x0000000000400000,
        WmrReadFlowIndexB = 0x0000000000800000,
        WmrClearLoggedData = 0x0000000001000000,
        WmrBatteryFailVolts = 0x0000000002000000,
        WmrMessageTransmitTime = 0x0000000004000000,
        WmrChannelConfigurationDigital = 0x0000000008000000,
        WmrDigitalEventTrigger = 0x0000000020000000,
        WmrAlarm = 0x0000000080000000,
    }

    /// <summary>EE memory locations by word address: a 16-byte text takes eight words.</summary>
    public enum LoggerEEMemoryLocations
    {
        WMREE123_AlarmTrigger = 123,
        WMREE179_CableCutAlarmText = 179,
        WMREE187_DoorAlarmText = 187,
        WMREE211_CommAlarmText = 211,
    }

    public interface ITextLogger
    {
        string GetEEDesc(LoggerEEMemoryLocations eEEMemoryLocation);
    }

    public class TextLogger
    {
        /// <summary>Reads a number written with a decimal point, whatever the machine's culture.</summary>
        public static double EnglishDoubleParse(string a_strValue, bool a_blnThrowOnError)
        {
            double dblValue;
            if (double.TryParse(a_strValue.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out dblValue))
            {
                return dblValue;
            }
            if (a_blnThrowOnError)
            {
                throw new FormatException(a_strValue);
            }
            return 0;
        }
    }

    /// <summary>A text reply, recognised by its keyword (response prefix and command word).</summary>
    public class TextLoggerResponse : LoggerResponse
    {
        private string m_strKeyword;

        public TextLoggerResponse(string a_strKeyword, Enum a_enFlag, string a_strDescription, Type a_objEventArgsType)
            : base(a_enFlag, a_strDescription, a_objEventArgsType)
        {
            m_strKeyword = a_strKeyword;
        }

        public string Keyword
        {
            get { return m_strKeyword; }
        }

        public new TextLoggerResponseEventArgs LastResponseEventArgs
        {
            get { return base.LastResponseEventArgs as TextLoggerResponseEventArgs; }
        }
    }

    /// <summary>
    /// A reply read as text: "&amp;CMD p1,p2,..." gives the command word CMD and the comma-separated
    /// parameters. Replies that need no parsing of their own are kept as this type.
    /// </summary>
    public class TextLoggerResponseEventArgs : LoggerResponseEventArgs, ILoggerResponseEventArgs
    {
        private string m_strTextResponse;
        private string m_strCommand = "";
        private string[] m_arParameters = new string[0];
        private string m_strSiteDesc;

        public TextLoggerResponseEventArgs(byte[] a_arResponse, string a_strResponsePrefix, string a_strSiteDesc)
            : base(a_arResponse)
        {
            m_strTextResponse = Encoding.GetEncoding(28591).GetString(a_arResponse).Trim('\r', '\n');
            m_strSiteDesc = a_strSiteDesc;
            if (m_strTextResponse.StartsWith(a_strResponsePrefix))
            {
                string strBody = m_strTextResponse.Substring(a_strResponsePrefix.Length);
                int intSpace = strBody.IndexOf(' ');
                m_strCommand = intSpace < 0 ? strBody : strBody.Substring(0, intSpace);
                if (intSpace >= 0)
                {
                    m_arParameters = strBody.Substring(intSpace + 1).Split(',');
                }
            }
        }

        public TextLoggerResponseEventArgs(TextLoggerResponseEventArgs a_objOther)
            : base(a_objOther.Response)
        {
            m_strTextResponse = a_objOther.m_strTextResponse;
            m_strCommand = a_objOther.m_strCommand;
            m_arParameters = a_objOther.m_arParameters;
            m_strSiteDesc = a_objOther.m_strSiteDesc;
        }

        public string TextResponse
        {
            get { return m_strTextResponse; }
        }

        public string Command
        {
            get { return m_strCommand; }
        }

        public string[] Parameters
        {
            get { return m_arParameters; }
        }

        public string SiteDesc
        {
            get { return m_strSiteDesc; }
            protected set { m_strSiteDesc = value; }
        }

        bool ILoggerResponseEventArgs.ParseResponse(LoggerResponseEventArgs objLoggerResponseEventArgs, Logger objLogger)
        {
            return true;
        }

        void ILoggerResponseEventArgs.Clear()
        {
        }
    }

    /// <summary>The logger's identity: "&amp;INFO serial,software version,hardware version".</summary>
    public class LoggerInformationResponseEventArgs : TextLoggerResponseEventArgs, ILoggerResponseEventArgs
    {
        private string m_strSerialNumber = "";
        private double m_dblSoftwareVersion;
        private double m_dblHardwareVersion;

        public LoggerInformationResponseEventArgs(TextLoggerResponseEventArgs a_objResponse) : base(a_objResponse) { }

        public string SerialNumber
        {
            get { return m_strSerialNumber; }
        }

        public double SoftwareVersion
        {
            get { return m_dblSoftwareVersion; }
        }

        public double HardwareVersion
        {
            get { return m_dblHardwareVersion; }
        }

        bool ILoggerResponseEventArgs.ParseResponse(LoggerResponseEventArgs objLoggerResponseEventArgs, Logger objLogger)
        {
            if (Parameters.Length < 3)
            {
                throw new TextLoggerException(SiteDesc, "Incorrect command format", TextResponse);
            }
            m_strSerialNumber = Parameters[0];
            m_dblSoftwareVersion = TextLogger.EnglishDoubleParse(Parameters[1], true);
            m_dblHardwareVersion = TextLogger.EnglishDoubleParse(Parameters[2], true);
            return true;
        }

        void ILoggerResponseEventArgs.Clear()
        {
            m_strSerialNumber = "";
            m_dblSoftwareVersion = m_dblHardwareVersion = 0;
        }
    }

    public class TextLoggerException : LoggerException
    {
        public TextLoggerException(string a_strMessage) : base(a_strMessage) { }

        public TextLoggerException(string a_strSiteDesc, string a_strMessage, string a_strResponse)
            : base(string.Format("{0}: {1} ({2})", a_strSiteDesc, a_strMessage, a_strResponse))
        {
        }
    }

    /// <summary>An error the logger answered with, or a failure rethrown around one.</summary>
    public class TextLoggerResponseException : LoggerException
    {
        public TextLoggerResponseException(string a_strMessage, Exception a_objInner) : base(a_strMessage, a_objInner) { }

        public static string GetLoggerErrorDescription(LoggerResponseError a_enError)
        {
            return a_enError == LoggerResponseError.NoLoggedData ? "No logged data" : "Logger error " + (int)a_enError;
        }
    }

    /// <summary>Thrown when an identity value is read before the logger has been asked for it.</summary>
    public class LoggerDataNotYetRetrievedException : LoggerException
    {
        public LoggerDataNotYetRetrievedException() : base("The logger information has not been read yet") { }
    }
}
