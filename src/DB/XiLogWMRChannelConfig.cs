using System;
using System.Collections;
using DalleRex.CommonData;
using PrimeWorks.CommonData;

namespace Valmebex.Logger.XiLog.Wmr.DB
{
    /// <summary>
    /// A channel of a WMR logger config: its pulse input and meter index, and its logging
    /// functions. It remembers which properties were set since it was made.
    /// </summary>
    public class XiLogWMRChannelConfig : ChannelConfig
    {
        #region Member Variables
        private XiLogWMRLoggerConfig m_objLoggerConfig;
        private ConfigValues m_objValues = new ConfigValues();
        private ArrayList m_arLoggingFunctions = new ArrayList();
        #endregion

        #region Constructors
        public XiLogWMRChannelConfig(XiLogWMRLoggerConfig a_objLoggerConfig)
        {
            m_objLoggerConfig = a_objLoggerConfig;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// The channel's ID: "A" or "B".
        /// </summary>
        public string ID
        {
            get { return m_objValues.Get(""); }
            set { m_objValues.Set(value); }
        }

        public string Description
        {
            get { return m_objValues.Get(""); }
            set { m_objValues.Set(value); }
        }

        public LoggingFunctionEnum LoggingFunction
        {
            get { return m_objValues.Get(LoggingFunctionEnum.Log1); }
            set { m_objValues.Set(value); }
        }

        /// <summary>
        /// The pulse input rate: units per pulse.
        /// </summary>
        public double PIR
        {
            get { return m_objValues.Get(1.0); }
            set { m_objValues.Set(value); }
        }

        public bool FlashFire
        {
            get { return m_objValues.Get(false); }
            set { m_objValues.Set(value); }
        }

        /// <summary>
        /// The flow rate multiplier.
        /// </summary>
        public int FRM
        {
            get { return m_objValues.Get(1); }
            set { m_objValues.Set(value); }
        }

        /// <summary>
        /// The meter index (flow index) of the channel.
        /// </summary>
        public long MeterFlowIndex
        {
            get { return m_objValues.Get(0L); }
            set { m_objValues.Set(value); }
        }

        /// <summary>
        /// The channel's logging functions (XiLogWMRLoggingFunctionConfig).
        /// </summary>
        public ArrayList LoggingFunctions
        {
            get { return m_arLoggingFunctions; }
        }

        public bool IsDirty
        {
            get { return m_objValues.IsDirty; }
        }
        #endregion

        #region Public Methods
        public string[] GetModifiedProperties()
        {
            return m_objValues.GetModifiedProperties();
        }
        #endregion
    }

    /// <summary>
    /// A logging function of a WMR channel: what it logs, in which units, how often.
    /// </summary>
    public class XiLogWMRLoggingFunctionConfig
    {
        #region Member Variables
        private XiLogWMRChannelConfig m_objChannel;
        #endregion

        public ReadingsType ReadingsType;
        public DataUnitsType DataUnits;
        public TimeSpan DataInterval;

        public XiLogWMRLoggingFunctionConfig(XiLogWMRChannelConfig a_objChannel)
        {
            m_objChannel = a_objChannel;
        }
    }

    /// <summary>
    /// The message formats of the 10-bit SMS reports. Each report type has two names: the one the
    /// report parser reads and the one the data saving switches on.
    /// </summary>
    public class MessageFormat
    {
        public enum MessageFormatEnum
        {
            /// <summary>15-minute flows of a day, one channel.</summary>
            WMRLOGGER_8CHAN_15MIN = 1,
            FR100ByChannel = 1,
            /// <summary>15-minute flows of a day, both channels.</summary>
            WMRLOGGER_24CHAN_15MIN = 2,
            FR100BothChannels = 2,
            /// <summary>Daily minimum flows of 32 days, one channel.</summary>
            WMRLOGGER_8CHAN_DAILY = 3,
            R91ByChannel = 3,
            /// <summary>Daily minimum flows of 32 days, both channels.</summary>
            WMRLOGGER_24CHAN_DAILY = 4,
            R91BothChannels = 4,
            /// <summary>Daily totals of 32 days.</summary>
            WMRLOGGER_24CHAN_DAILYDIFF = 5,
            D92Total = 5,
        }
    }

    /// <summary>
    /// A day of logged data of a channel, as a download returns it.
    /// </summary>
    public class WMR_DataBlock
    {
        /// <summary>
        /// The end of the day's readings: midnight after the day.
        /// </summary>
        public DateTime EndDate;
        /// <summary>
        /// The meter index at EndDate, as the logger sent it.
        /// </summary>
        public string MeterIndex = "";
        /// <summary>
        /// The day's 96 quarter-hour flows.
        /// </summary>
        public ArrayList AverageFlows = new ArrayList();
        public double MinimumFlow;
    }
}
