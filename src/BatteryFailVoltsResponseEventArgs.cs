/*
 * Wraps a logger text response whose first parameter is a voltage reading and turns that text into
 * a double. The explicit ILoggerResponseEventArgs.ParseResponse fills Voltage from the parameter,
 * and Clear sets it back to zero.
 */
using System.Resources;

using Valmebex.Logger;
using Valmebex.Logger.Text;
using Valmebex.Utilities;
using DalleRex.Utilities;

namespace Valmebex.Logger.XiLog.Wmr
{
    public class BatteryFailVoltsResponseEventArgs :
        TextLoggerResponseEventArgs,
        ILoggerResponseEventArgs
    {
        public BatteryFailVoltsResponseEventArgs( TextLoggerResponseEventArgs objLoggerResponseEventArgs ) :
            base( objLoggerResponseEventArgs )
        {
        }

        /// <summary>
        /// Backing store for Voltage; ParseResponse and Clear both go through the property, so both
        /// change this field.
        /// </summary>
        public double m_dblVoltage;

        public double Voltage
        {
            get { return m_dblVoltage; }
            set { m_dblVoltage = value; }
        }

        bool ILoggerResponseEventArgs.ParseResponse( LoggerResponseEventArgs objLoggerResponseEventArgs,
            Logger objLogger )
        {
            bool blnResult = true;
            TextLoggerResponseEventArgs objTextLoggerResponseEventArgs = objLoggerResponseEventArgs as
                TextLoggerResponseEventArgs;

            // At least one parameter is needed; only the first is read and any extra ones are
            // ignored. With none, a TextLoggerException is thrown, carrying the site description
            // and the raw text response, so this method never returns false.
            if ( objTextLoggerResponseEventArgs.Parameters.Length > 0 )
            {
                Voltage = TextLogger.EnglishDoubleParse( objTextLoggerResponseEventArgs.Parameters[0], false );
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
            Voltage = 0;
        }
    }
}
