/*
 * Turns the parameter list of a SETUP text response into the site names and meter numbers of
 * channels A and B, the host and mobile numbers, and the SIM credit. The logger framework calls
 * ParseResponse through the ILoggerResponseEventArgs interface on a copy of the received response,
 * made by the constructor. The positional fields are read into the properties, or a
 * TextLoggerException is raised when fewer than seven arrive. Clear returns every property to the
 * value it starts with.
 */
using System;
using System.Resources;

using Valmebex.Logger;
using Valmebex.Logger.Text;

namespace Valmebex.Logger.XiLog.Wmr
{
    /// <summary>
    /// Parsed operating parameters (SETUP): the sites and meters of both channels, the host and alarm numbers and the SIM credit.
    /// </summary>
    public class BasicOperatingParametersResponseEventArgs :
        TextLoggerResponseEventArgs,
        ILoggerResponseEventArgs
    {
        private string m_strSiteNameA = "";

        public string SiteNameA
        {
            get { return m_strSiteNameA; }
            set { m_strSiteNameA = value; }
        }

        private string m_strMeterNumberA = "";

        public string MeterNumberA
        {
            get { return m_strMeterNumberA; }
            set { m_strMeterNumberA = value; }
        }

        private string m_strSiteNameB = "";

        public string SiteNameB
        {
            get { return m_strSiteNameB; }
            set { m_strSiteNameB = value; }
        }

        private string m_strMeterNumberB = "";

        public string MeterNumberB
        {
            get { return m_strMeterNumberB; }
            set { m_strMeterNumberB = value; }
        }

        private string m_strHostNumber = "";

        public string HostNumber
        {
            get { return m_strHostNumber; }
            set { m_strHostNumber = value; }
        }

        private string m_strMobileNumber = "";

        public string MobileNumber
        {
            get { return m_strMobileNumber; }
            set { m_strMobileNumber = value; }
        }

        /// <summary>
        /// Credit is the only numeric field, so it is the only one a malformed value can make fail
        /// with a conversion exception.
        /// </summary>
        private int m_intCredit;

        public int Credit
        {
            get { return m_intCredit; }
            set { m_intCredit = value; }
        }

        /// <summary>
        /// The base takes the received text response, so the parsed object also carries its site
        /// description, text and parameters.
        /// </summary>
        public BasicOperatingParametersResponseEventArgs( TextLoggerResponseEventArgs objLoggerResponseEventArgs ) :
            base( objLoggerResponseEventArgs )
        {
        }

        /// <summary>
        /// Reads positions 0 to 6 of Parameters in a fixed order. A list of 9 items fills the seven
        /// properties and ignores the last two. A list of 6 throws before any property is changed.
        /// </summary>
        bool ILoggerResponseEventArgs.ParseResponse( LoggerResponseEventArgs objLoggerResponseEventArgs,
            Logger objLogger )
        {
            bool blnResult = true;
            // The cast with as gives null for any other response type, and reading Parameters on
            // it then throws a NullReferenceException.
            TextLoggerResponseEventArgs objTextLoggerResponseEventArgs = objLoggerResponseEventArgs as
                TextLoggerResponseEventArgs;
            string[] arParameters = objTextLoggerResponseEventArgs.Parameters;

            // Parameters are positional: site A, meter A, site B, meter B, host number, mobile number, credit.
            if ( arParameters.Length >= 7 )
            {
                SiteNameA = arParameters[0];
                MeterNumberA = arParameters[1];
                SiteNameB = arParameters[2];
                MeterNumberB = arParameters[3];
                HostNumber = arParameters[4];
                MobileNumber = arParameters[5];
                // Convert.ToInt32 throws a FormatException for text that is not a whole number,
                // such as "12.5" or "", and an OverflowException past the range of int. In both
                // cases the six string properties are already set.
                Credit = Convert.ToInt32( arParameters[6] );
            }
            else
            {
                // The message comes from the WMR logger's resource table, and the raw response
                // text is kept with it for diagnosis.
                throw new TextLoggerException( objTextLoggerResponseEventArgs.SiteDesc,
                    WmrLogger.resourceManager.GetString( "srIncorrectCommandFormat" ),
                    objTextLoggerResponseEventArgs.TextResponse );
            }

            // Reaching this line means every field was read, so the result is true whenever the
            // method returns.
            return blnResult;
        }

        /// <summary>
        /// Resets to empty strings and zero, the same values the fields start with, so a cleared
        /// object reads like a new one.
        /// </summary>
        void ILoggerResponseEventArgs.Clear()
        {
            SiteNameA = "";
            MeterNumberA = "";
            SiteNameB = "";
            MeterNumberB = "";
            HostNumber = "";
            MobileNumber = "";
            Credit = 0;
        }
    }
}
