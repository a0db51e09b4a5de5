using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Xml;

namespace Valmebex.Logger.XiLog.Wmr.DB
{
    /// <summary>
    /// The configuration of a WMR logger: what programming sends and a config read returns. It
    /// remembers which properties were set since it was made, so that a remote logger is sent only
    /// those.
    /// </summary>
    public class XiLogWMRLoggerConfig
    {
        #region Member Variables
        private ConfigValues m_objValues = new ConfigValues();
        private ArrayList m_arChannels = new ArrayList();
        #endregion

        #region Public Properties
        /// <summary>
        /// The logger's serial number.
        /// </summary>
        public string SerialNumber
        {
            get { return m_objValues.Get(""); }
            set { m_objValues.Set(value); }
        }

        /// <summary>
        /// The logger's software version, e.g. "2.11".
        /// </summary>
        public string SoftwareVersion
        {
            get { return m_objValues.Get(""); }
            set { m_objValues.Set(value); }
        }

        /// <summary>
        /// The logger's hardware version.
        /// </summary>
        public string HardwareVersion
        {
            get { return m_objValues.Get(""); }
            set { m_objValues.Set(value); }
        }

        /// <summary>
        /// The logger description.
        /// </summary>
        public string LoggerDescription
        {
            get { return m_objValues.Get(""); }
            set { m_objValues.Set(value); }
        }

        /// <summary>
        /// The logger family name.
        /// </summary>
        public string LoggerFamily
        {
            get { return m_objValues.Get(""); }
            set { m_objValues.Set(value); }
        }

        /// <summary>
        /// The phone number of the logger's SIM; the logger cannot report it.
        /// </summary>
        public string PhoneNumber
        {
            get { return m_objValues.Get(""); }
            set { m_objValues.Set(value); }
        }

        /// <summary>
        /// The number the logger sends its reports to.
        /// </summary>
        public string HostNumber
        {
            get { return m_objValues.Get(""); }
            set { m_objValues.Set(value); }
        }

        /// <summary>
        /// The number the logger sends its alarms to.
        /// </summary>
        public string AlarmNumber
        {
            get { return m_objValues.Get(""); }
            set { m_objValues.Set(value); }
        }

        /// <summary>
        /// The main site: the site of channel A.
        /// </summary>
        public string SiteName
        {
            get { return m_objValues.Get(""); }
            set { m_objValues.Set(value); }
        }

        /// <summary>
        /// The meter number of channel A.
        /// </summary>
        public string MeterNumberA
        {
            get { return m_objValues.Get(""); }
            set { m_objValues.Set(value); }
        }

        /// <summary>
        /// The virtual site: the site of channel B.
        /// </summary>
        public string VirtualSiteName
        {
            get { return m_objValues.Get(""); }
            set { m_objValues.Set(value); }
        }

        /// <summary>
        /// The meter number of channel B.
        /// </summary>
        public string MeterNumberB
        {
            get { return m_objValues.Get(""); }
            set { m_objValues.Set(value); }
        }

        /// <summary>
        /// True when channel B has a site of its own (sensor type 12).
        /// </summary>
        public bool HasVirtualSite
        {
            get { return m_objValues.Get(false); }
            set { m_objValues.Set(value); }
        }

        /// <summary>
        /// The sensor type code; 12 is both channels.
        /// </summary>
        public int SensorType
        {
            get { return m_objValues.Get(0); }
            set { m_objValues.Set(value); }
        }

        /// <summary>
        /// The units code of the flows.
        /// </summary>
        public int FlowRateUnits
        {
            get { return m_objValues.Get(1); }
            set { m_objValues.Set(value); }
        }

        /// <summary>
        /// The units code of the meter index and totals.
        /// </summary>
        public int FlowTotalUnits
        {
            get { return m_objValues.Get(6); }
            set { m_objValues.Set(value); }
        }

        /// <summary>
        /// The message format of the SMS reports.
        /// </summary>
        public int ReportType
        {
            get { return m_objValues.Get(1); }
            set { m_objValues.Set(value); }
        }

        /// <summary>
        /// True when the logger sends SMS reports.
        /// </summary>
        public bool SMSReportFlag
        {
            get { return m_objValues.Get(false); }
            set { m_objValues.Set(value); }
        }

        /// <summary>
        /// The start of the window the minimum flow is taken in.
        /// </summary>
        public DateTime MinFlowRateWindow
        {
            get { return m_objValues.Get(DateTime.MinValue); }
            set { m_objValues.Set(value); }
        }

        /// <summary>
        /// The time of day the logger transmits its report.
        /// </summary>
        public DateTime MessageTransmitTime
        {
            get { return m_objValues.Get(DateTime.MinValue); }
            set { m_objValues.Set(value); }
        }

        /// <summary>
        /// The transmit period (TransmitPeriod.MessageTransmitTimePeriod).
        /// </summary>
        public int Period
        {
            get { return m_objValues.Get(0); }
            set { m_objValues.Set(value); }
        }

        /// <summary>
        /// The start day of the transmit period.
        /// </summary>
        public int Day
        {
            get { return m_objValues.Get(0); }
            set { m_objValues.Set(value); }
        }

        /// <summary>
        /// The time of day the logger listens for SMS messages.
        /// </summary>
        public DateTime MessageReceiveTime
        {
            get { return m_objValues.Get(DateTime.MinValue); }
            set { m_objValues.Set(value); }
        }

        /// <summary>
        /// True when the logger listens for SMS messages.
        /// </summary>
        public bool EnableSMSReceipt
        {
            get { return m_objValues.Get(false); }
            set { m_objValues.Set(value); }
        }

        /// <summary>
        /// The high flow limit of channel A.
        /// </summary>
        public double HighAlarmA
        {
            get { return m_objValues.Get(0.0); }
            set { m_objValues.Set(value); }
        }

        /// <summary>
        /// True when channel A raises its high flow alarm.
        /// </summary>
        public bool EnableHighAlarmA
        {
            get { return m_objValues.Get(false); }
            set { m_objValues.Set(value); }
        }

        /// <summary>
        /// The low flow limit of channel A.
        /// </summary>
        public double LowAlarmA
        {
            get { return m_objValues.Get(0.0); }
            set { m_objValues.Set(value); }
        }

        /// <summary>
        /// True when channel A raises its low flow alarm.
        /// </summary>
        public bool EnableLowAlarmA
        {
            get { return m_objValues.Get(false); }
            set { m_objValues.Set(value); }
        }

        /// <summary>
        /// The high flow limit of channel B.
        /// </summary>
        public double HighAlarmB
        {
            get { return m_objValues.Get(0.0); }
            set { m_objValues.Set(value); }
        }

        /// <summary>
        /// True when channel B raises its high flow alarm.
        /// </summary>
        public bool EnableHighAlarmB
        {
            get { return m_objValues.Get(false); }
            set { m_objValues.Set(value); }
        }

        /// <summary>
        /// The low flow limit of channel B.
        /// </summary>
        public double LowAlarmB
        {
            get { return m_objValues.Get(0.0); }
            set { m_objValues.Set(value); }
        }

        /// <summary>
        /// True when channel B raises its low flow alarm.
        /// </summary>
        public bool EnableLowAlarmB
        {
            get { return m_objValues.Get(false); }
            set { m_objValues.Set(value); }
        }

        /// <summary>
        /// True when the logger is left in commissioning mode.
        /// </summary>
        public bool CommissioningModeOn
        {
            get { return m_objValues.Get(false); }
            set { m_objValues.Set(value); }
        }

        /// <summary>
        /// True when the logger takes its time from the GSM network.
        /// </summary>
        public bool SyncGSM
        {
            get { return m_objValues.Get(false); }
            set { m_objValues.Set(value); }
        }

        /// <summary>
        /// The offset from GMT the logger reports, in quarter hours.
        /// </summary>
        public int GMTOffset
        {
            get { return m_objValues.Get(0); }
            set { m_objValues.Set(value); }
        }

        /// <summary>
        /// True when programming sends the alarm details (version 2.11 and later).
        /// </summary>
        public bool ChangeAlarmValue
        {
            get { return m_objValues.Get(false); }
            set { m_objValues.Set(value); }
        }

        /// <summary>
        /// The alarm trigger byte of the cable cut alarm.
        /// </summary>
        public byte CableCutAlarmTrigger
        {
            get { return m_objValues.Get((byte)0); }
            set { m_objValues.Set(value); }
        }

        /// <summary>
        /// The text of the cable cut alarm (16 characters).
        /// </summary>
        public string CableCutAlarmText
        {
            get { return m_objValues.Get(""); }
            set { m_objValues.Set(value); }
        }

        /// <summary>
        /// The text of the door alarm (16 characters).
        /// </summary>
        public string DoorAlarmText
        {
            get { return m_objValues.Get(""); }
            set { m_objValues.Set(value); }
        }

        /// <summary>
        /// The text of the commissioning mode alarm (16 characters).
        /// </summary>
        public string CommisionModeAlarmText
        {
            get { return m_objValues.Get(""); }
            set { m_objValues.Set(value); }
        }

        /// <summary>
        /// The channels: 0 is channel A, 1 is channel B.
        /// </summary>
        public ArrayList Channels
        {
            get { return m_arChannels; }
        }

        /// <summary>
        /// True when a property was set since the config was made.
        /// </summary>
        public bool IsDirty
        {
            get { return m_objValues.IsDirty; }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// The names of the properties set since the config was made.
        /// </summary>
        public string[] GetModifiedProperties()
        {
            return m_objValues.GetModifiedProperties();
        }

        /// <summary>
        /// True when the software version, text like "2.11", is 2.11 or later.
        /// </summary>
        public bool IsVersion2_11orGreater()
        {
            double dblVersion;
            return double.TryParse(SoftwareVersion, NumberStyles.Float, CultureInfo.InvariantCulture, out dblVersion) && dblVersion >= 2.11;
        }

        /// <summary>
        /// The config as XML: an element per property, and the channels with theirs.
        /// </summary>
        public XmlDocument CreateXmlDoc()
        {
            XmlDocument xmlDoc = new XmlDocument();
            XmlElement xmlConfig = xmlDoc.CreateElement("XiLogWMRLoggerConfig");
            xmlDoc.AppendChild(xmlConfig);
            AppendProperties(xmlConfig, this);
            XmlElement xmlChannels = xmlDoc.CreateElement("Channels");
            xmlConfig.AppendChild(xmlChannels);
            foreach (object objChannel in m_arChannels)
            {
                XmlElement xmlChannel = xmlDoc.CreateElement("Channel");
                xmlChannels.AppendChild(xmlChannel);
                AppendProperties(xmlChannel, objChannel);
            }
            return xmlDoc;
        }

        private static void AppendProperties(XmlElement a_xmlParent, object a_objSource)
        {
            foreach (PropertyInfo objProperty in a_objSource.GetType().GetProperties())
            {
                object objValue = objProperty.GetValue(a_objSource, null);
                if (objProperty.CanWrite && (objValue is IConvertible))
                {
                    XmlElement xmlValue = a_xmlParent.OwnerDocument.CreateElement(objProperty.Name);
                    xmlValue.InnerText = Convert.ToString(objValue, CultureInfo.InvariantCulture);
                    a_xmlParent.AppendChild(xmlValue);
                }
            }
        }
        #endregion
    }
}
