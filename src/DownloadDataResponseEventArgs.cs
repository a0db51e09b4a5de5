/*
 * Splits a logged-data download reply into fixed blocks of 99 parameters, one per day, and turns
 * each block into a WMR_DataBlock kept in DataBlock. ParseResponse rebuilds the list from each
 * reply. Clear empties it by assigning a new list.
 */
using System;
using System.Collections;
using System.Globalization;

using Valmebex.Logger;
using Valmebex.Logger.Text;
using Valmebex.Logger.XiLog.Wmr.DB;

namespace Valmebex.Logger.XiLog.Wmr
{
    /// <summary>
    /// Parsed download of logged data (DDF): a block per day, each its end date (dd/MM/yy), meter
    /// index, minimum flow and the day's 96 quarter-hour flows.
    /// </summary>
    public class DownloadDataResponseEventArgs :
        TextLoggerResponseEventArgs,
        ILoggerResponseEventArgs
    {
        /// <summary>
        /// Three header values (end date, meter index, minimum flow) are followed by 96
        /// quarter-hour flows, so each day takes 99 parameters.
        /// </summary>
        private const int BLOCK_LENGTH = 3 + 96;

        /// <summary>
        /// Replaced rather than emptied on parse and clear, so a list that a caller took earlier
        /// keeps the days it held.
        /// </summary>
        private ArrayList m_arDataBlock = new ArrayList();

        /// <summary>
        /// The days downloaded, as WMR_DataBlock.
        /// </summary>
        public ArrayList DataBlock
        {
            get { return m_arDataBlock; }
        }

        public DownloadDataResponseEventArgs( TextLoggerResponseEventArgs objLoggerResponseEventArgs ) :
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

            // Only whole blocks are accepted; a reply with no block or a partial one is rejected.
            if ( arParameters.Length > 0 && arParameters.Length % BLOCK_LENGTH == 0 )
            {
                // The list is replaced before any block is read, so if a date or number fails
                // partway through, DataBlock holds only the days parsed before the failing one.
                m_arDataBlock = new ArrayList();
                // intStart steps by 99: for example, 198 parameters give blocks starting at 0 and
                // 99, while 100 parameters leave 1 over and are rejected above.
                for ( int intStart = 0; intStart < arParameters.Length; intStart += BLOCK_LENGTH )
                {
                    WMR_DataBlock objBlock = new WMR_DataBlock();
                    // ParseExact with the invariant culture needs a two-digit day, month and year
                    // separated by slashes, and throws FormatException on any other text.
                    objBlock.EndDate = DateTime.ParseExact( arParameters[intStart], "dd/MM/yy", CultureInfo.InvariantCulture );
                    objBlock.MeterIndex = arParameters[intStart + 1];
                    objBlock.MinimumFlow = TextLogger.EnglishDoubleParse( arParameters[intStart + 2], true );
                    // Runs from intStart + 3 to intStart + 98, adding the day's 96 flows in the
                    // order received.
                    for ( int i = intStart + 3; i < intStart + BLOCK_LENGTH; i++ )
                    {
                        objBlock.AverageFlows.Add( TextLogger.EnglishDoubleParse( arParameters[i], true ) );
                    }
                    m_arDataBlock.Add( objBlock );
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
            m_arDataBlock = new ArrayList();
        }
    }
}
