/*
 * Reads a time-sync status response: a flag and an integer offset taken from the first two
 * parameters. Both values are exposed read-only, so only ParseResponse and Clear can change them.
 */
using System;
using System.Resources;

using Valmebex.Logger;
using Valmebex.Logger.Text;
using Valmebex.Utilities;
using DalleRex.Utilities;

namespace Valmebex.Logger.XiLog.Wmr
{
    public class GSMTimeSyncResponseEventArgs :
        TextLoggerResponseEventArgs,
        ILoggerResponseEventArgs
    {
        private bool m_blnGSMSync;
        private int m_intOffset;

        public bool GSMSync
        {
            get { return m_blnGSMSync; }
        }

        public int Offset
        {
            get { return m_intOffset; }
        }

        public GSMTimeSyncResponseEventArgs( TextLoggerResponseEventArgs objLoggerResponseEventArgs ) :
            base( objLoggerResponseEventArgs )
        {
        }

        bool ILoggerResponseEventArgs.ParseResponse( LoggerResponseEventArgs objLoggerResponseEventArgs,
            Logger objLogger )
        {
            bool blnResult = true;
            TextLoggerResponseEventArgs objTextLoggerResponseEventArgs = objLoggerResponseEventArgs as
                TextLoggerResponseEventArgs;

            // Two parameters are needed; with fewer, TextLoggerException is thrown, and any extra
            // ones are ignored.
            if ( objTextLoggerResponseEventArgs.Parameters.Length > 1 )
            {
                // The flag text is first read as an integer, and any nonzero number counts as
                // true: "0" gives false, while "1" or "2" give true. Non-numeric text throws
                // FormatException.
                m_blnGSMSync = Convert.ToBoolean( Convert.ToInt32( Parameters[0] ) );
                m_intOffset = Convert.ToInt32( Parameters[1] );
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
            // Resets both fields to the values they hold before any parse.
            m_blnGSMSync = false;
            m_intOffset = 0;
        }
    }
}
