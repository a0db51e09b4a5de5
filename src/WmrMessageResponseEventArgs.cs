/*
 * Unpacks a status message whose parameters arrive in a fixed order: pulse counts for A and B,
 * flow indexes for A and B, flow rates for A and B, battery voltage, signal strength and site
 * name. All values stay as the received strings, with no numeric parsing. ParseResponse fills them
 * from left to right and stops at the first missing position. Clear sets each one back to an empty
 * string.
 */
using System;
using System.Resources;

using Valmebex.Logger;
using Valmebex.Logger.Text;
using Valmebex.Utilities;
using DalleRex.Utilities;

namespace Valmebex.Logger.XiLog.Wmr
{
    public class WmrMessageResponseEventArgs :
        TextLoggerResponseEventArgs,
        ILoggerResponseEventArgs
    {
        /// <summary>
        /// Every field starts as an empty string, which is also what Clear writes back, so a value
        /// that no message has supplied reads as "" rather than null.
        /// </summary>
        private String m_strPulseCountA = "";
        private String m_strPulseCountB = "";
        private String m_strFlowIndexA = "";
        private String m_strFlowIndexB = "";
        private String m_strFlowRateA = "";
        private String m_strFlowRateB = "";
        private String m_strBatteryVoltage = "";
        private String m_strSignalStrength = "";
        private String m_strSiteName = "";

        public String PulseCountA
        {
            get { return m_strPulseCountA; }
            set { m_strPulseCountA = value; }
        }

        public String PulseCountB
        {
            get { return m_strPulseCountB; }
            set { m_strPulseCountB = value; }
        }

        public String FlowIndexA
        {
            get { return m_strFlowIndexA; }
            set { m_strFlowIndexA = value; }
        }

        public String FlowIndexB
        {
            get { return m_strFlowIndexB; }
            set { m_strFlowIndexB = value; }
        }

        public String FlowRateA
        {
            get { return m_strFlowRateA; }
            set { m_strFlowRateA = value; }
        }

        public String FlowRateB
        {
            get { return m_strFlowRateB; }
            set { m_strFlowRateB = value; }
        }

        public String BatteryVoltage
        {
            get { return m_strBatteryVoltage; }
            set { m_strBatteryVoltage = value; }
        }

        public String SignalStrength
        {
            get { return m_strSignalStrength; }
            set { m_strSignalStrength = value; }
        }

        public String SiteName
        {
            get { return m_strSiteName; }
            set { m_strSiteName = value; }
        }

        public WmrMessageResponseEventArgs( TextLoggerResponseEventArgs objLoggerResponseEventArgs ) :
            base( objLoggerResponseEventArgs )
        {
        }

        bool ILoggerResponseEventArgs.ParseResponse( LoggerResponseEventArgs objLoggerResponseEventArgs,
            Logger objLogger )
        {
            bool blnResult = true;

            // intOffset is the index of the next parameter. Each assignment takes
            // Parameters[intOffset] and then increments it, so each nested test checks that the
            // next position exists before it is read.
            int intOffset = 0;
            TextLoggerResponseEventArgs objTextLoggerResponseEventArgs = objLoggerResponseEventArgs as
                TextLoggerResponseEventArgs;

            // Only the first parameter is required: an empty list throws TextLoggerException,
            // while a short list sets the leading properties and leaves the rest with their
            // earlier values. For example, three parameters set PulseCountA, PulseCountB and
            // FlowIndexA and leave FlowIndexB through SiteName untouched.
            if ( objTextLoggerResponseEventArgs.Parameters.Length > intOffset )
            {
                PulseCountA = objTextLoggerResponseEventArgs.Parameters[intOffset++];
                if ( objTextLoggerResponseEventArgs.Parameters.Length > intOffset )
                {
                    PulseCountB = objTextLoggerResponseEventArgs.Parameters[intOffset++];
                    if ( objTextLoggerResponseEventArgs.Parameters.Length > intOffset )
                    {
                        FlowIndexA = objTextLoggerResponseEventArgs.Parameters[intOffset++];
                        if ( objTextLoggerResponseEventArgs.Parameters.Length > intOffset )
                        {
                            FlowIndexB = objTextLoggerResponseEventArgs.Parameters[intOffset++];
                            if ( objTextLoggerResponseEventArgs.Parameters.Length > intOffset )
                            {
                                FlowRateA = objTextLoggerResponseEventArgs.Parameters[intOffset++];
                                if ( objTextLoggerResponseEventArgs.Parameters.Length > intOffset )
                                {
                                    FlowRateB = objTextLoggerResponseEventArgs.Parameters[intOffset++];
                                    if ( objTextLoggerResponseEventArgs.Parameters.Length > intOffset )
                                    {
                                        BatteryVoltage = objTextLoggerResponseEventArgs.Parameters[intOffset++];
                                        if ( objTextLoggerResponseEventArgs.Parameters.Length > intOffset )
                                        {
                                            SignalStrength = objTextLoggerResponseEventArgs.Parameters[intOffset++];
                                            if ( objTextLoggerResponseEventArgs.Parameters.Length > intOffset )
                                            {
                                                // The ninth and last position is read without
                                                // incrementing, and any parameters after it are
                                                // ignored.
                                                SiteName = objTextLoggerResponseEventArgs.Parameters[intOffset];
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                throw new TextLoggerException( objTextLoggerResponseEventArgs.SiteDesc,
                    WmrLogger.resourceManager.GetString( "srIncorrectCommandFormat" ),
                    objTextLoggerResponseEventArgs.TextResponse );
            }

            return blnResult;
        }

        void ILoggerResponseEventArgs.Clear()
        {
            // Chained assignment writes the empty string through every setter, matching the field
            // initialisers.
            PulseCountA = PulseCountB = FlowIndexA = FlowIndexB = FlowRateA = FlowRateB = "";
            BatteryVoltage = SignalStrength = SiteName = "";
        }
    }
}
