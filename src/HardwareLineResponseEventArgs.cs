/*
 * Reads the reply to a hardware line toggle into the port name, the bit number and the line state.
 * ParseResponse takes the first three parameters in order or throws. Clear returns the port to an
 * empty name and the bit and state to zero.
 */
using System;
using System.Resources;

using Valmebex.Logger;
using Valmebex.Logger.Text;

namespace Valmebex.Logger.XiLog.Wmr
{
    /// <summary>
    /// Parsed reply to a hardware line toggle: the port, the bit and the state the line is left in.
    /// </summary>
    public class HardwareLineResponseEventArgs :
        TextLoggerResponseEventArgs,
        ILoggerResponseEventArgs
    {
        private string m_strPort = "";

        public string Port
        {
            get { return m_strPort; }
            set { m_strPort = value; }
        }

        private int m_intBit;

        public int Bit
        {
            get { return m_intBit; }
            set { m_intBit = value; }
        }

        private int m_intState;

        public int State
        {
            get { return m_intState; }
            set { m_intState = value; }
        }

        public HardwareLineResponseEventArgs( TextLoggerResponseEventArgs objLoggerResponseEventArgs ) :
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

            // Parameters are positional: port, bit, state.
            if ( arParameters.Length >= 3 )
            {
                // The port is stored exactly as received, and any parameters after the third are
                // ignored.
                Port = arParameters[0];
                // Convert.ToInt32 throws FormatException on non-numeric text and OverflowException
                // outside the int range, so a malformed bit or state ends the parse with that
                // exception and not with the format error below.
                Bit = Convert.ToInt32( arParameters[1] );
                State = Convert.ToInt32( arParameters[2] );
            }
            else
            {
                // Reached only when fewer than three parameters arrive; the reply text goes into
                // the exception unchanged.
                throw new TextLoggerException( objTextLoggerResponseEventArgs.SiteDesc,
                    WmrLogger.resourceManager.GetString( "srIncorrectCommandFormat" ),
                    objTextLoggerResponseEventArgs.TextResponse );
            }

            return blnResult;
        }

        void ILoggerResponseEventArgs.Clear()
        {
            Port = "";
            Bit = 0;
            State = 0;
        }
    }
}
