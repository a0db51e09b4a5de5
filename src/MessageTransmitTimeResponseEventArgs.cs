/*
 * Holds a message transmit time reply as three text values: the time, the period and the start
 * day. ParseResponse copies the first three parameters without converting or checking them. Clear
 * sets each value back to an empty string.
 */
using System;
using System.Resources;

using Valmebex.Logger;
using Valmebex.Logger.Text;

namespace Valmebex.Logger.XiLog.Wmr
{
    /// <summary>
    /// Parsed message transmit time (MTT): the time as "H:M" text, the period and its start day, as the logger sent them.
    /// </summary>
    public class MessageTransmitTimeResponseEventArgs :
        TextLoggerResponseEventArgs,
        ILoggerResponseEventArgs
    {
        private string m_strTime = "";

        public string Time
        {
            get { return m_strTime; }
            set { m_strTime = value; }
        }

        private string m_strPeriod = "";

        public string Period
        {
            get { return m_strPeriod; }
            set { m_strPeriod = value; }
        }

        private string m_strDay = "";

        public string Day
        {
            get { return m_strDay; }
            set { m_strDay = value; }
        }

        public MessageTransmitTimeResponseEventArgs( TextLoggerResponseEventArgs objLoggerResponseEventArgs ) :
            base( objLoggerResponseEventArgs )
        {
        }

        bool ILoggerResponseEventArgs.ParseResponse( LoggerResponseEventArgs objLoggerResponseEventArgs,
            Logger objLogger )
        {
            bool blnResult = true;
            TextLoggerResponseEventArgs objTextLoggerResponseEventArgs = objLoggerResponseEventArgs as
                TextLoggerResponseEventArgs;
            string[] arParameters = objTextLoggerResponseEventArgs.Parameters;

            // Parameters are positional: time, period, day.
            if ( arParameters.Length >= 3 )
            {
                // No conversion is made, so malformed values are stored as they are: for example,
                // parameters "8:30", "1", "5" leave Time "8:30", Period "1" and Day "5".
                Time = arParameters[0];
                Period = arParameters[1];
                Day = arParameters[2];
            }
            else
            {
                // Thrown only for fewer than three parameters; parameters after the third are
                // ignored, and the exception carries the raw reply text.
                throw new TextLoggerException( objTextLoggerResponseEventArgs.SiteDesc,
                    WmrLogger.resourceManager.GetString( "srIncorrectCommandFormat" ),
                    objTextLoggerResponseEventArgs.TextResponse );
            }

            // Always true when it returns; a short reply ends in the exception above.
            return blnResult;
        }

        void ILoggerResponseEventArgs.Clear()
        {
            // Empty strings rather than null, matching the field initializers, so readers can use
            // the values without a null check.
            Time = "";
            Period = "";
            Day = "";
        }
    }
}
