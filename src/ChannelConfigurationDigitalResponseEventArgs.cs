/*
 * Turns the parameter list of a CCD text response into the logger's digital channel settings.
 * These are the sensor type, the units codes, the report type, the SMS report flag and the minimum
 * flow window, then each channel's pulse input rate, flash fire flag and FRM. The framework calls
 * ParseResponse through ILoggerResponseEventArgs on a copy of the received response. It reads the
 * twelve positional fields, or throws TextLoggerException when fewer arrive. Clear puts each
 * property back to the value it starts with.
 */
using System;
using System.Resources;

using Valmebex.Logger;
using Valmebex.Logger.Text;

namespace Valmebex.Logger.XiLog.Wmr
{
    /// <summary>
    /// Parsed digital channel configuration (CCD): sensor type, units, report settings, and the pulse input of each channel.
    /// </summary>
    public class ChannelConfigurationDigitalResponseEventArgs :
        TextLoggerResponseEventArgs,
        ILoggerResponseEventArgs
    {
        /// <summary>
        /// The codes are stored exactly as the logger sends them. No range check is made, so an
        /// unknown sensor type or units code passes through unchanged.
        /// </summary>
        private int m_intSensorType;

        public int SensorType
        {
            get { return m_intSensorType; }
            set { m_intSensorType = value; }
        }

        private int m_intFlowRateUnits;

        public int FlowRateUnits
        {
            get { return m_intFlowRateUnits; }
            set { m_intFlowRateUnits = value; }
        }

        private int m_intFlowTotalUnits;

        public int FlowTotalUnits
        {
            get { return m_intFlowTotalUnits; }
            set { m_intFlowTotalUnits = value; }
        }

        private int m_intReportType;

        public int ReportType
        {
            get { return m_intReportType; }
            set { m_intReportType = value; }
        }

        private bool m_blnSMSReportFlag;

        public bool SMSReportFlag
        {
            get { return m_blnSMSReportFlag; }
            set { m_blnSMSReportFlag = value; }
        }

        /// <summary>
        /// The window stays as text here, while XiLogWMRLoggerConfig.MinFlowRateWindow is a
        /// DateTime. Whoever copies it across must convert it.
        /// </summary>
        private string m_strMinFlowRateWindow = "";

        public string MinFlowRateWindow
        {
            get { return m_strMinFlowRateWindow; }
            set { m_strMinFlowRateWindow = value; }
        }

        /// <summary>
        /// This is channel A's pulse input rate, the units per pulse, and it is parsed as a decimal
        /// number.
        /// </summary>
        private double m_dblPIR_A;

        public double PIR_A
        {
            get { return m_dblPIR_A; }
            set { m_dblPIR_A = value; }
        }

        private bool m_blnFlashFire_A;

        public bool FlashFire_A
        {
            get { return m_blnFlashFire_A; }
            set { m_blnFlashFire_A = value; }
        }

        private int m_intFRM_A;

        public int FRM_A
        {
            get { return m_intFRM_A; }
            set { m_intFRM_A = value; }
        }

        private double m_dblPIR_B;

        public double PIR_B
        {
            get { return m_dblPIR_B; }
            set { m_dblPIR_B = value; }
        }

        private bool m_blnFlashFire_B;

        public bool FlashFire_B
        {
            get { return m_blnFlashFire_B; }
            set { m_blnFlashFire_B = value; }
        }

        private int m_intFRM_B;

        public int FRM_B
        {
            get { return m_intFRM_B; }
            set { m_intFRM_B = value; }
        }

        public ChannelConfigurationDigitalResponseEventArgs( TextLoggerResponseEventArgs objLoggerResponseEventArgs ) :
            base( objLoggerResponseEventArgs )
        {
        }

        /// <summary>
        /// Fields 0 to 5 are shared settings, 6 to 8 belong to channel A and 9 to 11 to channel B.
        /// A list of 12 or more items is parsed and any extra items are ignored. A list of 11
        /// throws before any property is set.
        /// </summary>
        bool ILoggerResponseEventArgs.ParseResponse( LoggerResponseEventArgs objLoggerResponseEventArgs,
            Logger objLogger )
        {
            bool blnResult = true;
            // Any response that is not a TextLoggerResponseEventArgs becomes null here, and the
            // next line then throws.
            TextLoggerResponseEventArgs objTextLoggerResponseEventArgs = objLoggerResponseEventArgs as
                TextLoggerResponseEventArgs;
            string[] arParameters = objTextLoggerResponseEventArgs.Parameters;

            // Parameters are positional: sensor type, flow rate units, flow total units, report type, SMS report flag, minimum flow window, then PIR, flash fire and FRM of channel A and of channel B.
            if ( arParameters.Length >= 12 )
            {
                // Each integer field goes through Convert.ToInt32. Text such as "1.5" throws a
                // FormatException and leaves the earlier properties already assigned.
                SensorType = Convert.ToInt32( arParameters[0] );
                FlowRateUnits = Convert.ToInt32( arParameters[1] );
                FlowTotalUnits = Convert.ToInt32( arParameters[2] );
                ReportType = Convert.ToInt32( arParameters[3] );
                // Only the exact text "1" gives true. "0", "true", " 1" and "" all give false, so
                // a flag never makes parsing fail.
                SMSReportFlag = arParameters[4] == "1";
                MinFlowRateWindow = arParameters[5];
                // Decimal fields go through TextLogger.EnglishDoubleParse instead of Convert, so
                // the two channels' rates are read the same way whatever the integer fields do.
                PIR_A = TextLogger.EnglishDoubleParse( arParameters[6], true );
                FlashFire_A = arParameters[7] == "1";
                FRM_A = Convert.ToInt32( arParameters[8] );
                PIR_B = TextLogger.EnglishDoubleParse( arParameters[9], true );
                FlashFire_B = arParameters[10] == "1";
                FRM_B = Convert.ToInt32( arParameters[11] );
            }
            else
            {
                // The message comes from the WMR logger's resource table, and the raw response
                // text is kept with it for diagnosis.
                throw new TextLoggerException( objTextLoggerResponseEventArgs.SiteDesc,
                    WmrLogger.resourceManager.GetString( "srIncorrectCommandFormat" ),
                    objTextLoggerResponseEventArgs.TextResponse );
            }

            // Every path that returns gives true. A response that cannot be parsed ends in an
            // exception, never in false.
            return blnResult;
        }

        /// <summary>
        /// Returns each field to its starting value: zero, false or an empty string. A cleared
        /// object then reads like one that was just made.
        /// </summary>
        void ILoggerResponseEventArgs.Clear()
        {
            SensorType = 0;
            FlowRateUnits = 0;
            FlowTotalUnits = 0;
            ReportType = 0;
            SMSReportFlag = false;
            MinFlowRateWindow = "";
            PIR_A = 0;
            FlashFire_A = false;
            FRM_A = 0;
            PIR_B = 0;
            FlashFire_B = false;
            FRM_B = 0;
        }
    }
}
