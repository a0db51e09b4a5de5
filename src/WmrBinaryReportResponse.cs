using System;

using Valmebex.Logger.XiLog.Wmr.DB;

namespace Valmebex.Logger.XiLog.Wmr
{
    /// <summary>
    /// The 10-bit WMR report: a binary message of a 12-byte header, whose first byte is the message
    /// type, and the values that type carries.
    /// </summary>
    public class WmrBinaryReportResponse : BinaryReportResponse
    {
        #region Constructors
        public WmrBinaryReportResponse(MessageTypeEnum a_enMessageType, Enum a_enFlag, string a_strDescription, Type a_objEventArgsType)
            : base(a_enMessageType, a_enFlag, a_strDescription, a_objEventArgsType)
        {
        }
        #endregion

        #region Static Methods
        /// <summary>
        /// A format string that takes the reply prefix and gives the pattern of a text reply:
        /// the prefix, a command word in capitals and its parameters.
        /// </summary>
        public static string GetWmrPrefixExpression()
        {
            return "^{0}[A-Z]+( .*)?$";
        }

        /// <summary>
        /// The pattern of a 10-bit report read as text: a message type from 1 to 5, and at least
        /// the rest of the shortest report.
        /// </summary>
        public static string GetWmrBinaryExpression()
        {
            return @"^[\x01-\x05][\s\S]{131,}$";
        }

        /// <summary>
        /// True when the message is a 10-bit report: a known message type and the length it needs,
        /// 12 + 120 bytes for the 15-minute types and 12 + 128 for the daily ones.
        /// </summary>
        public static bool Is10BitWMRReportMessage(byte[] a_arMessage)
        {
            if (a_arMessage == null || a_arMessage.Length < 12)
            {
                return false;
            }
            switch ((MessageFormat.MessageFormatEnum)a_arMessage[0])
            {
                case MessageFormat.MessageFormatEnum.WMRLOGGER_8CHAN_15MIN:
                case MessageFormat.MessageFormatEnum.WMRLOGGER_24CHAN_15MIN:
                    return a_arMessage.Length >= 12 + 120;
                case MessageFormat.MessageFormatEnum.WMRLOGGER_8CHAN_DAILY:
                case MessageFormat.MessageFormatEnum.WMRLOGGER_24CHAN_DAILY:
                case MessageFormat.MessageFormatEnum.WMRLOGGER_24CHAN_DAILYDIFF:
                    return a_arMessage.Length >= 12 + (4 * 32);
            }
            return false;
        }
        #endregion
    }
}
