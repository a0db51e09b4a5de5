using System;
using System.Collections;
using System.Globalization;

using Valmebex.Logger.XiLog.Wmr.DB;

namespace Valmebex.Logger.XiLog.Wmr
{
    /// <summary>
    /// Builds the command text of the WMR logger. The command words are the keywords of
    /// WmrLogger.LoggerResponses, so each reply names its command. "WORD?" asks for a setting;
    /// "WORD v1,v2,..." sets it, and an empty value leaves that part of the setting as it is.
    /// </summary>
    public class WmrLoggerCommandBuilder : LoggerCommandBuilder
    {
        #region Constructors
        public WmrLoggerCommandBuilder(WmrLogger a_objLogger) : base(a_objLogger)
        {
        }
        #endregion

        #region Queries
        public string QueryBasicOperatingParametersCommand()
        {
            return QueryCommand("SETUP");
        }

        public string QueryTestMessageCommand()
        {
            return QueryCommand("TEST");
        }

        public string QueryChannelConfigurationDigital()
        {
            return QueryCommand("CCD");
        }

        public string QueryMessageTransmitTimeCommand()
        {
            return QueryCommand("MTT");
        }

        public string QueryDigitalEventTriggerCommand()
        {
            return QueryCommand("ETD");
        }

        public string QueryFlowIndexACommand()
        {
            return QueryCommand("FIA");
        }

        public string QueryFlowIndexBCommand()
        {
            return QueryCommand("FIB");
        }

        public string GetAutoTimeDateSynch()
        {
            return QueryCommand("TSYNC");
        }
        #endregion

        #region Settings from a config
        /// <summary>
        /// With a_blnCheckValues, the commands built from a config carry only the properties the
        /// config reports as modified and are empty when none of theirs is.
        /// </summary>
        public string SetReadBasicOperatingParams(XiLogWMRLoggerConfig a_objConfig, bool a_blnCheckValues)
        {
            ArrayList arValues = new ArrayList();
            bool blnModified = AppendValues(arValues, a_objConfig, a_objConfig.GetModifiedProperties(), XiLogWmrPropertyChecker.BasicOperatingParameters, a_blnCheckValues);
            return ConfigCommand("SETUP", arValues, blnModified, a_blnCheckValues);
        }

        public string SetChannelConfigurationDigital(XiLogWMRLoggerConfig a_objConfig, bool a_blnCheckValues)
        {
            ArrayList arValues = new ArrayList();
            bool blnModified = AppendValues(arValues, a_objConfig, a_objConfig.GetModifiedProperties(), XiLogWmrPropertyChecker.ChannelConfigurationDigital, a_blnCheckValues);
            for (int i = 0; i < 2; i++)
            {
                XiLogWMRChannelConfig objChannel = (XiLogWMRChannelConfig)a_objConfig.Channels[i];
                blnModified |= AppendValues(arValues, objChannel, objChannel.GetModifiedProperties(), XiLogWmrPropertyChecker.ChannelProperties, a_blnCheckValues);
            }
            return ConfigCommand("CCD", arValues, blnModified, a_blnCheckValues);
        }

        public string SetDigitalEventTriggerCommand(XiLogWMRLoggerConfig a_objConfig, bool a_blnCheckValues)
        {
            ArrayList arValues = new ArrayList();
            bool blnModified = AppendValues(arValues, a_objConfig, a_objConfig.GetModifiedProperties(), XiLogWmrPropertyChecker.EventTriggerDigital, a_blnCheckValues);
            return ConfigCommand("ETD", arValues, blnModified, a_blnCheckValues);
        }

        public string SetReadFlowIndexA(XiLogWMRLoggerConfig a_objConfig, bool a_blnCheckValues)
        {
            return FlowIndexCommand("FIA", (XiLogWMRChannelConfig)a_objConfig.Channels[0], a_blnCheckValues);
        }

        public string SetReadFlowIndexB(XiLogWMRLoggerConfig a_objConfig, bool a_blnCheckValues)
        {
            return FlowIndexCommand("FIB", (XiLogWMRChannelConfig)a_objConfig.Channels[1], a_blnCheckValues);
        }

        private string FlowIndexCommand(string a_strKeyword, XiLogWMRChannelConfig a_objChannel, bool a_blnCheckValues)
        {
            ArrayList arValues = new ArrayList();
            bool blnModified = AppendValues(arValues, a_objChannel, a_objChannel.GetModifiedProperties(), XiLogWmrPropertyChecker.FlowIndex, a_blnCheckValues);
            return ConfigCommand(a_strKeyword, arValues, blnModified, a_blnCheckValues);
        }

        /// <summary>
        /// Adds the value of each property, or an empty value for one that is checked and not
        /// modified; true when one of them is modified.
        /// </summary>
        private bool AppendValues(ArrayList a_arValues, object a_objSource, string[] a_arModified, string[] a_arProperties, bool a_blnCheckValues)
        {
            bool blnModified = false;
            foreach (string strProperty in a_arProperties)
            {
                bool blnIsModified = XiLogWmrPropertyChecker.IsModified(a_arModified, strProperty);
                blnModified |= blnIsModified;
                object objValue = a_objSource.GetType().GetProperty(strProperty).GetValue(a_objSource, null);
                a_arValues.Add(a_blnCheckValues && !blnIsModified ? "" : ConvertToString(objValue));
            }
            return blnModified;
        }

        private string ConfigCommand(string a_strKeyword, ArrayList a_arValues, bool a_blnModified, bool a_blnCheckValues)
        {
            if (a_blnCheckValues && !a_blnModified)
            {
                return "";
            }
            return SetCommand(a_strKeyword, (string[])a_arValues.ToArray(typeof(string)));
        }
        #endregion

        #region Other settings
        public string SetMessageTransmitTimeCommand(TimeSpan a_tsTime, TransmitPeriod.MessageTransmitTimePeriod a_enPeriod, int a_intStartDate)
        {
            return SetMessageTransmitTimeCommand(ConvertToString(a_tsTime, "HH:mm"), ConvertToString((int)a_enPeriod), ConvertToString(a_intStartDate));
        }

        public string SetMessageTransmitTimeCommand(string a_strTime, string a_strPeriod, string a_strDay)
        {
            return SetCommand("MTT", a_strTime, a_strPeriod, a_strDay);
        }

        public string SetMessageReceiveTimeCommand(string a_strTime, string a_strEnabled)
        {
            return SetCommand("MRT", a_strTime, a_strEnabled);
        }

        public string SetAutoTimeDateSynch(bool a_blnSynchEnable, string a_strGSMOffset, bool a_blnSyncNow)
        {
            return SetCommand("TSYNC", ConvertToString(a_blnSynchEnable), a_strGSMOffset, ConvertToString(a_blnSyncNow));
        }

        public string SetHardwareLineToggle(string a_strHardwarePort, int a_intBit)
        {
            return SetCommand("TOGGLE", a_strHardwarePort, ConvertToString(a_intBit));
        }

        public string SetDirectModemCommand(string a_strCommand)
        {
            return SetCommand("MODEM", a_strCommand);
        }

        public string SetClearLoggedData()
        {
            return SetCommand("CLD");
        }

        /// <summary>
        /// Asks for the logged days of a channel whose data ends between the two dates.
        /// </summary>
        public string SetDownloadData(string a_strChannelIndex, DateTime a_dtStartDate, DateTime a_dtEndDate)
        {
            return SetCommand("DDF", a_strChannelIndex, a_dtStartDate.ToString("dd/MM/yy", CultureInfo.InvariantCulture),
                a_dtEndDate.ToString("dd/MM/yy", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Asks the logger to send its report by SMS now.
        /// </summary>
        public string SetRequestImmediateTransmission()
        {
            return SetCommand("RIT");
        }

        /// <summary>
        /// Asks the logger to send by SMS now the report of a channel whose data ends on the date
        /// (dd/MM/yy).
        /// </summary>
        public string SetRequestImmediateTransmission(string a_strChannel, string a_strRequestDate)
        {
            return SetCommand("RIT", a_strChannel, a_strRequestDate);
        }
        #endregion

        #region Conversions
        /// <summary>
        /// A time as a time of day in the DateTime format given, e.g. "HH:mm".
        /// </summary>
        public string ConvertToString(TimeSpan a_tsTime, string a_strFormat)
        {
            return DateTime.MinValue.Add(a_tsTime).ToString(a_strFormat, CultureInfo.InvariantCulture);
        }

        public string ConvertToString(bool a_blnValue)
        {
            return a_blnValue ? "1" : "0";
        }

        public string ConvertToString(int a_intValue)
        {
            return a_intValue.ToString(CultureInfo.InvariantCulture);
        }

        private string ConvertToString(object a_objValue)
        {
            if (a_objValue is bool)
            {
                return ConvertToString((bool)a_objValue);
            }
            if (a_objValue is DateTime)
            {
                return ((DateTime)a_objValue).ToString("HH:mm", CultureInfo.InvariantCulture);
            }
            return Convert.ToString(a_objValue, CultureInfo.InvariantCulture);
        }
        #endregion
    }
}
