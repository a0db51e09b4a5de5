using System;

namespace Valmebex.Logger.XiLog.Wmr
{
    /// <summary>
    /// Which config properties each message to the logger carries, in the order the message carries
    /// them, and whether a message has to be sent because one of its properties was modified.
    /// Property names are compared case aside.
    /// </summary>
    public class XiLogWmrPropertyChecker
    {
        #region Properties by message
        /// <summary>SETUP, from the logger config.</summary>
        public static readonly string[] BasicOperatingParameters =
            { "SiteName", "MeterNumberA", "VirtualSiteName", "MeterNumberB", "HostNumber", "AlarmNumber" };
        /// <summary>CCD, from the logger config; then ChannelProperties of channel A and of channel B.</summary>
        public static readonly string[] ChannelConfigurationDigital =
            { "SensorType", "FlowRateUnits", "FlowTotalUnits", "ReportType", "SMSReportFlag", "MinFlowRateWindow" };
        public static readonly string[] ChannelProperties = { "PIR", "FlashFire", "FRM" };
        /// <summary>MTT, from the logger config.</summary>
        public static readonly string[] MessageTransmitTime = { "MessageTransmitTime", "Period", "Day" };
        /// <summary>MRT, from the logger config.</summary>
        public static readonly string[] MessageReceiveTime = { "MessageReceiveTime", "EnableSMSReceipt" };
        /// <summary>ETD, from the logger config.</summary>
        public static readonly string[] EventTriggerDigital =
            { "HighAlarmA", "EnableHighAlarmA", "LowAlarmA", "EnableLowAlarmA", "HighAlarmB", "EnableHighAlarmB", "LowAlarmB", "EnableLowAlarmB" };
        /// <summary>FIA and FIB, from the channel config.</summary>
        public static readonly string[] FlowIndex = { "MeterFlowIndex" };
        #endregion

        #region Methods
        /// <summary>
        /// True when a_strProperty is among the modified properties.
        /// </summary>
        public static bool IsModified(string[] a_arModifiedProperties, string a_strProperty)
        {
            foreach (string strModified in a_arModifiedProperties)
            {
                if (string.Compare(strModified, a_strProperty, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        private static bool AnyModified(string[] a_arModifiedProperties, string[] a_arMessageProperties)
        {
            foreach (string strProperty in a_arMessageProperties)
            {
                if (IsModified(a_arModifiedProperties, strProperty))
                {
                    return true;
                }
            }
            return false;
        }

        public static bool SendBasicOperatingParameters(string[] a_arConfigProperties)
        {
            return AnyModified(a_arConfigProperties, BasicOperatingParameters);
        }

        public static bool SendChannelConfigurationDigital(string[] a_arConfigProperties, string[] a_arMainChannelProperties, string[] a_arVirtualChannelProperties)
        {
            return AnyModified(a_arConfigProperties, ChannelConfigurationDigital)
                || AnyModified(a_arMainChannelProperties, ChannelProperties)
                || AnyModified(a_arVirtualChannelProperties, ChannelProperties);
        }

        public static bool SendMessageTransmitTime(string[] a_arConfigProperties)
        {
            return AnyModified(a_arConfigProperties, MessageTransmitTime);
        }

        public static bool SendMessageReceiveTime(string[] a_arConfigProperties)
        {
            return AnyModified(a_arConfigProperties, MessageReceiveTime);
        }

        public static bool SendEventTriggerDigital(string[] a_arConfigProperties)
        {
            return AnyModified(a_arConfigProperties, EventTriggerDigital);
        }

        public static bool SendFlowIndex(string[] a_arChannelProperties)
        {
            return AnyModified(a_arChannelProperties, FlowIndex);
        }
        #endregion
    }
}
