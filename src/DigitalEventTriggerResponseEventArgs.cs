/*
 * Turns the positional parameters of a digital event trigger reply into eight properties: two
 * thresholds with their enable flags for each of channels A and B. ParseResponse fills every
 * property from one reply or throws. Clear puts each property back to zero or false, so the same
 * object can take the next reply.
 */
using System;
using System.Resources;

using Valmebex.Logger;
using Valmebex.Logger.Text;

namespace Valmebex.Logger.XiLog.Wmr
{
    /// <summary>
    /// Parsed digital event triggers (ETD): the high and low flow thresholds of each channel and whether each is enabled.
    /// </summary>
    public class DigitalEventTriggerResponseEventArgs :
        TextLoggerResponseEventArgs,
        ILoggerResponseEventArgs
    {
        private double m_dblHighThresholdA;

        public double HighThresholdA
        {
            get { return m_dblHighThresholdA; }
            set { m_dblHighThresholdA = value; }
        }

        private bool m_blnHighAEnabled;

        public bool HighAEnabled
        {
            get { return m_blnHighAEnabled; }
            set { m_blnHighAEnabled = value; }
        }

        private double m_dblLowThresholdA;

        public double LowThresholdA
        {
            get { return m_dblLowThresholdA; }
            set { m_dblLowThresholdA = value; }
        }

        private bool m_blnLowAEnabled;

        public bool LowAEnabled
        {
            get { return m_blnLowAEnabled; }
            set { m_blnLowAEnabled = value; }
        }

        private double m_dblHighThresholdB;

        public double HighThresholdB
        {
            get { return m_dblHighThresholdB; }
            set { m_dblHighThresholdB = value; }
        }

        private bool m_blnHighBEnabled;

        public bool HighBEnabled
        {
            get { return m_blnHighBEnabled; }
            set { m_blnHighBEnabled = value; }
        }

        private double m_dblLowThresholdB;

        public double LowThresholdB
        {
            get { return m_dblLowThresholdB; }
            set { m_dblLowThresholdB = value; }
        }

        private bool m_blnLowBEnabled;

        public bool LowBEnabled
        {
            get { return m_blnLowBEnabled; }
            set { m_blnLowBEnabled = value; }
        }

        /// <summary>
        /// Only hands the received reply to the base class; every threshold stays 0 and every flag
        /// false until ParseResponse runs.
        /// </summary>
        public DigitalEventTriggerResponseEventArgs( TextLoggerResponseEventArgs objLoggerResponseEventArgs ) :
            base( objLoggerResponseEventArgs )
        {
        }

        bool ILoggerResponseEventArgs.ParseResponse( LoggerResponseEventArgs objLoggerResponseEventArgs,
            Logger objLogger )
        {
            bool blnResult = true;
            // The argument must be a TextLoggerResponseEventArgs, because the as cast gives null
            // for any other type and reading Parameters from null throws.
            TextLoggerResponseEventArgs objTextLoggerResponseEventArgs = objLoggerResponseEventArgs as
                TextLoggerResponseEventArgs;
            string[] arParameters = objTextLoggerResponseEventArgs.Parameters;

            // Parameters are positional: high A, its enable, low A, its enable, then the same for B.
            if ( arParameters.Length >= 8 )
            {
                // A reply with more than eight parameters is accepted and the extra ones are
                // ignored; with fewer than eight, nothing is set and the exception below is
                // thrown.
                HighThresholdA = TextLogger.EnglishDoubleParse( arParameters[0], true );
                // A flag is true only for the exact text "1", so "0", "true", " 1" or an empty
                // value all give false.
                HighAEnabled = arParameters[1] == "1";
                LowThresholdA = TextLogger.EnglishDoubleParse( arParameters[2], true );
                LowAEnabled = arParameters[3] == "1";
                HighThresholdB = TextLogger.EnglishDoubleParse( arParameters[4], true );
                HighBEnabled = arParameters[5] == "1";
                LowThresholdB = TextLogger.EnglishDoubleParse( arParameters[6], true );
                LowBEnabled = arParameters[7] == "1";
            }
            else
            {
                // The exception carries the site, the format error text looked up in the resource
                // manager and the raw reply, so the rejected text can be reported as it arrived.
                throw new TextLoggerException( objTextLoggerResponseEventArgs.SiteDesc,
                    WmrLogger.resourceManager.GetString( "srIncorrectCommandFormat" ),
                    objTextLoggerResponseEventArgs.TextResponse );
            }

            // Always true when it returns at all; a bad reply ends in an exception, never in
            // false.
            return blnResult;
        }

        void ILoggerResponseEventArgs.Clear()
        {
            // Resets only this reply's eight values and leaves the base reply data as it is.
            HighThresholdA = 0;
            HighAEnabled = false;
            LowThresholdA = 0;
            LowAEnabled = false;
            HighThresholdB = 0;
            HighBEnabled = false;
            LowThresholdB = 0;
            LowBEnabled = false;
        }
    }
}
