/*
 * Turns a flow index response into a channel number and a 64-bit total volume. ParseResponse picks
 * the channel from the command name, so one class serves both channels, and it reads the total
 * from the first parameter. Clear zeroes the total only.
 */
using System;
using System.Resources;

using Valmebex.Logger;
using Valmebex.Logger.Text;
using Valmebex.Utilities;
using DalleRex.Utilities;

namespace Valmebex.Logger.XiLog.Wmr
{
    public class FlowIndexResponseEventArgs :
        TextLoggerResponseEventArgs,
        ILoggerResponseEventArgs
    {
        public FlowIndexResponseEventArgs( TextLoggerResponseEventArgs objLoggerResponseEventArgs ) :
            base( objLoggerResponseEventArgs )
        {
        }

        /// <summary>
        /// Held as Int64, so totals up to 9,223,372,036,854,775,807 fit.
        /// </summary>
        private Int64 m_intTotalVolume;

        public Int64 TotalVolume
        {
            get { return m_intTotalVolume; }
            set { m_intTotalVolume = value; }
        }

        private int m_intChannel;

        public int Channel
        {
            get { return m_intChannel; }
            set { m_intChannel = value; }
        }

        bool ILoggerResponseEventArgs.ParseResponse( LoggerResponseEventArgs objLoggerResponseEventArgs,
            Logger objLogger )
        {
            bool blnResult = true;
            // The argument must be a TextLoggerResponseEventArgs: any other type makes the as-cast
            // return null, and the next member access throws NullReferenceException.
            TextLoggerResponseEventArgs objTextLoggerResponseEventArgs = objLoggerResponseEventArgs as
                TextLoggerResponseEventArgs;

            // The match on the command text is exact and case-sensitive. Any command other than
            // FIA or FIB falls to default, leaves Channel and TotalVolume as they were and still
            // returns true.
            switch ( objTextLoggerResponseEventArgs.Command )
            {
                case "FIA":
                    if ( objTextLoggerResponseEventArgs.Parameters.Length > 0 )
                    {
                        // FIA maps to channel 0 and FIB below maps to channel 1. Convert.ToInt64
                        // on the first parameter turns "1500" into 1500, throws FormatException
                        // for non-numeric text and throws OverflowException beyond the Int64
                        // range.
                        Channel = 0;
                        TotalVolume = Convert.ToInt64( objTextLoggerResponseEventArgs.Parameters[0] );
                    }
                    else
                    {
                        throw new TextLoggerException( objTextLoggerResponseEventArgs.SiteDesc,
                            WmrLogger.resourceManager.GetString( "srIncorrectCommandFormat" ),
                            objTextLoggerResponseEventArgs.TextResponse );
                    }
                    break;
                case "FIB":
                    if ( objTextLoggerResponseEventArgs.Parameters.Length > 0 )
                    {
                        Channel = 1;
                        TotalVolume = Convert.ToInt64( objTextLoggerResponseEventArgs.Parameters[0] );
                    }
                    else
                    {
                        throw new TextLoggerException( objTextLoggerResponseEventArgs.SiteDesc,
                            WmrLogger.resourceManager.GetString( "srIncorrectCommandFormat" ),
                            objTextLoggerResponseEventArgs.TextResponse );
                    }
                    break;
                default:
                    break;
            }

            return blnResult;
        }

        void ILoggerResponseEventArgs.Clear()
        {
            // Channel is not reset here, so it keeps the last parsed value.
            TotalVolume = 0;
        }
    }
}
