/*
 * Checks a response that acknowledges clearing logged data: ParseResponse only confirms that the
 * response carries at least one parameter and stores nothing, so Clear has nothing to reset.
 */
using System.Resources;

using Valmebex.Logger.Text;

namespace Valmebex.Logger.XiLog.Wmr
{
    public class ClearLoggedDataResponseEventArgs :
        TextLoggerResponseEventArgs,
        ILoggerResponseEventArgs
    {
        public ClearLoggedDataResponseEventArgs( TextLoggerResponseEventArgs objLoggerResponseEventArgs ) :
            base( objLoggerResponseEventArgs )
        {
        }

        bool ILoggerResponseEventArgs.ParseResponse( LoggerResponseEventArgs objLoggerResponseEventArgs,
            Logger objLogger )
        {
            bool blnResult = true;
            TextLoggerResponseEventArgs objTextLoggerResponseEventArgs = objLoggerResponseEventArgs as
                TextLoggerResponseEventArgs;

            // The parameters' contents are never inspected; an empty list throws
            // TextLoggerException with the site description and raw response, and any other list
            // gives true.
            if ( objTextLoggerResponseEventArgs.Parameters.Length <= 0 )
            {
                throw new TextLoggerException( objTextLoggerResponseEventArgs.SiteDesc,
                    WmrLogger.resourceManager.GetString( "srIncorrectCommandFormat" ),
                    objTextLoggerResponseEventArgs.TextResponse );
            }

            return blnResult;
        }

        void ILoggerResponseEventArgs.Clear()
        {
        }
    }
}
