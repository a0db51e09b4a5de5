using System;

namespace Valmebex.Logger.XiLog.Wmr
{
    #region Delegates
    public delegate void AlarmResponseReceivedHandler(object sender, AlarmResponseEventArgs e);
    public delegate void HardwareLineResponseReceivedHandler(object sender, HardwareLineResponseEventArgs e);
    public delegate void WmrMessageResponseReceivedEventHandler(object sender, WmrMessageResponseEventArgs e);
    public delegate void BasicOperatingParametersResponseReceivedHandler(object sender, BasicOperatingParametersResponseEventArgs e);
    public delegate void DownloadDataResponseReceivedHandler(object sender, DownloadDataResponseEventArgs e);
    public delegate void FlowIndexResponseReceivedHandler(object sender, FlowIndexResponseEventArgs e);
    public delegate void BatteryFailVoltsResponseReceivedHandler(object sender, BatteryFailVoltsResponseEventArgs e);
    public delegate void MessageTransmitTimeResponseReceivedHandler(object sender, MessageTransmitTimeResponseEventArgs e);
    public delegate void ChannelConfigurationDigitalResponseReceivedHandler(object sender, ChannelConfigurationDigitalResponseEventArgs e);
    public delegate void DigitalEventTriggerResponseReceivedHandler(object sender, DigitalEventTriggerResponseEventArgs e);
    public delegate void _10BitWMRMessageResponseReceivedHandler(object sender, _10BitWMRMessageResponseEventArgs e);
    #endregion

    /// <summary>
    /// What a ProgressBarUpdate event asks of the progress bar.
    /// </summary>
    public enum enProgressType
    {
        PROGRESS_PERFORMSTEP,
        PROGRESS_SETVALUE,
        PROGRESS_SETMAX,
        PROGRESS_SETTEXT,
        PROGRESS_CLEAR,
    }

    /// <summary>
    /// The logger's hardware ports whose lines can be toggled.
    /// </summary>
    public enum HardwarePortEnum
    {
        PORTA,
        PORTB,
    }

    /// <summary>
    /// The sensor types of a WMR logger.
    /// </summary>
    public class WmrSensorType
    {
        public enum SensorEnum
        {
            WMR_NONE = 0,
            /// <summary>Both channels: channel B has a virtual site of its own.</summary>
            WMR_BOTH = 12,
        }
    }

    /// <summary>
    /// How often the logger transmits its report.
    /// </summary>
    public class TransmitPeriod
    {
        public enum MessageTransmitTimePeriod
        {
            Daily = 0,
            Weekly = 1,
            Monthly = 2,
        }
    }

    /// <summary>
    /// The alarms a WMR logger sends, by the description that names them in an alarm message.
    /// </summary>
    public class WmrAlarmType
    {
        public enum WmrAlarmEnum
        {
            None,
            AlarmCleared,
            HighFlowA,
            LowFlowA,
            HighFlowB,
            LowFlowB,
            CableCut,
            Door,
            CommissioningMode,
        }

        private static readonly string[] s_arDescriptions =
        {
            "", "Alarm Cleared", "High Flow A", "Low Flow A", "High Flow B", "Low Flow B", "Cable Cut", "Door Open", "Commissioning Mode",
        };

        public static string GetDescription(WmrAlarmEnum a_enAlarm)
        {
            return s_arDescriptions[(int)a_enAlarm];
        }

        /// <summary>
        /// The alarms that can be raised: all but None and AlarmCleared.
        /// </summary>
        public static WmrAlarmEnum[] GetAllAlarms()
        {
            WmrAlarmEnum[] arAlarms = new WmrAlarmEnum[s_arDescriptions.Length - 2];
            for (int i = 0; i < arAlarms.Length; i++)
            {
                arAlarms[i] = (WmrAlarmEnum)(i + 2);
            }
            return arAlarms;
        }

        /// <summary>
        /// The alarm with this description, or None.
        /// </summary>
        public static WmrAlarmEnum Parse(string a_strDescription)
        {
            int intIndex = Array.IndexOf(s_arDescriptions, a_strDescription);
            return intIndex > 0 ? (WmrAlarmEnum)intIndex : WmrAlarmEnum.None;
        }
    }
}
