// Stand-in for the outside library Valmebex.Logger (the logger core): a small working replacement
// holding only the members WmrLogger's sources call.
using System;
using System.Collections.Generic;

namespace Valmebex.Logger
{
    /// <summary>How the logger is reached.</summary>
    public enum CommsType
    {
        Local,
        Remote,
        Internet,
    }

    /// <summary>Keys of the stored replies; every logger family casts its own flags into it.</summary>
    [Flags]
    public enum LoggerCommandFlags : ulong
    {
        None = 0,
    }

    /// <summary>Error numbers a logger answers with after its error prefix.</summary>
    public enum LoggerResponseError
    {
        NoLoggedData = 20,
    }

    /// <summary>Base of every logger driver.</summary>
    public abstract class Logger
    {
    }

    /// <summary>What a logger base class reads from the logger it drives.</summary>
    public interface ILogger
    {
        LoggerResponse[] LoggerResponses { get; }
        string LoggerTransmitPrefix { get; }
        string LoggerResponsePrefix { get; }
        string LoggerResponseErrorPrefix { get; }
        string SiteDesc { get; }
        LoggerCommandBuilder CreateCommandBuilder();
    }

    /// <summary>Parses a reply into the event args that carry it.</summary>
    public interface ILoggerResponseEventArgs
    {
        bool ParseResponse(LoggerResponseEventArgs objLoggerResponseEventArgs, Logger objLogger);
        void Clear();
    }

    /// <summary>A reply as it arrived: the raw bytes.</summary>
    public class LoggerResponseEventArgs : EventArgs
    {
        private byte[] m_arResponse;

        public LoggerResponseEventArgs(byte[] a_arResponse)
        {
            m_arResponse = a_arResponse;
        }

        public byte[] Response
        {
            get { return m_arResponse; }
        }
    }

    /// <summary>
    /// A reply the logger can send: the flag it is stored under, the event args type that parses it,
    /// the last parsed reply and the handlers to call with it.
    /// </summary>
    public class LoggerResponse
    {
        private LoggerCommandFlags m_enFlag;
        private Type m_objEventArgsType;

        public Delegate OnLoggerResponseReceivedHandler;
        public LoggerResponseEventArgs LastResponseEventArgs;

        public LoggerResponse(Enum a_enFlag, string a_strDescription, Type a_objEventArgsType)
        {
            m_enFlag = (LoggerCommandFlags)Convert.ToUInt64(a_enFlag);
            m_objEventArgsType = a_objEventArgsType;
        }

        public LoggerCommandFlags Flag
        {
            get { return m_enFlag; }
        }

        public Type EventArgsType
        {
            get { return m_objEventArgsType; }
        }
    }

    /// <summary>The registered replies by flag; an unknown flag gives null.</summary>
    public class LoggerResponseTable
    {
        private Dictionary<LoggerCommandFlags, LoggerResponse> m_dicResponses = new Dictionary<LoggerCommandFlags, LoggerResponse>();

        public LoggerResponse this[LoggerCommandFlags a_enFlag]
        {
            get
            {
                LoggerResponse objResponse;
                m_dicResponses.TryGetValue(a_enFlag, out objResponse);
                return objResponse;
            }
        }

        public void Add(LoggerResponse a_objResponse)
        {
            m_dicResponses[a_objResponse.Flag] = a_objResponse;
        }

        public IEnumerable<LoggerResponse> Values
        {
            get { return m_dicResponses.Values; }
        }
    }

    /// <summary>Builds command text: "KEYWORD?" asks, "KEYWORD a,b,c" sets.</summary>
    public class LoggerCommandBuilder
    {
        protected ILogger m_objLogger;

        public LoggerCommandBuilder(ILogger a_objLogger)
        {
            m_objLogger = a_objLogger;
        }

        public string QueryCommand(string a_strKeyword)
        {
            return a_strKeyword + "?";
        }

        public string SetCommand(string a_strKeyword, params string[] a_arValues)
        {
            return a_arValues.Length == 0 ? a_strKeyword : a_strKeyword + " " + string.Join(",", a_arValues);
        }
    }

    public class LoggerException : Exception
    {
        public LoggerException(string a_strMessage) : base(a_strMessage) { }
        public LoggerException(string a_strMessage, Exception a_objInner) : base(a_strMessage, a_objInner) { }
    }
}
