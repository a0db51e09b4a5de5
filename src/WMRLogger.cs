/*
 * Drives an XiLog.WMR logger over a local serial link, SMS or the internet, turning method calls
 * into command strings and reading back the parsed replies. Each command method asks a
 * WmrLoggerCommandBuilder for the command text, sends it through SendCommand, and then reads
 * LastResponseEventArgs from the response object held for the command's flag. SendCommand retries
 * and prompts on a local link, throws when an SMS send fails, and ignores the result over the
 * internet. The response objects live in the inherited m_objResponses table keyed by flag, and the
 * public events store their handlers on those same objects. The comms type chosen at construction
 * sets the serial settings, the transmit prefix and the send strategy. On a local link, cached
 * getters such as SerialNumber throw until the matching query has been answered.
 */
using System;
using System.Text;
using System.Resources;
using System.Reflection;
using System.Collections;
using System.Threading;
using System.Windows.Forms;

using PrimeWorks.CommonLib;

using Valmebex.Utilities;
using Valmebex.Logger.SMS;
using Valmebex.Logger.XiLog.Wmr.DB;
using Valmebex.Logger.XiLog;

namespace Valmebex.Logger.XiLog.Wmr
{
    /// <summary>
    /// XiLog.WMR Logger
    /// </summary>
    /// <include file='uldoc.xml' path='doc/members/member[@name="T:WmrLogger.WmrLogger"]/*'/> 
    public class WmrLogger : XiLogBaseLogger, ILogger, Text.ITextLogger
    {
	    #region WmrCommandFlags Enum
	    /// <summary>
	    /// Gets/sets command flags to use in responses
	    /// </summary>
	    /// <include file='uldoc.xml' path='doc/members/member[@name="T:WmrLogger.WmrCommandFlags"]/*'/> 
	    [Flags]
	    public enum WmrCommandFlags : ulong
	    {
		    /// <include file='uldoc.xml' path='doc/members/member[@name="F:WmrLogger.WmrCommandFlags.HardwareLineToggle"]/*'/> 
		    HardwareLineToggle		= 0x0000000000010000,
		    /// <include file='uldoc.xml' path='doc/members/member[@name="F:WmrLogger.WmrCommandFlags.DirectModem"]/*'/> 
		    DirectModem				= 0x0000000000020000,
		    /// <include file='uldoc.xml' path='doc/members/member[@name="F:WmrLogger.WmrCommandFlags.GSMTimeSync"]/*'/> 
		    GSMTimeSync				= 0x0000000000040000,
		    /// <include file='uldoc.xml' path='doc/members/member[@name="F:WmrLogger.WmrCommandFlags.ForceTestMessage"]/*'/> 
		    ForceTestMessage		= 0x0000000000080000,
		    /// <include file='uldoc.xml' path='doc/members/member[@name="F:WmrLogger.WmrCommandFlags.ReadOperatingParams"]/*'/> 
		    ReadOperatingParams		= 0x0000000000100000,
		    /// <include file='uldoc.xml' path='doc/members/member[@name="F:WmrLogger.WmrCommandFlags.DownloadData"]/*'/> 
		    DownloadData			= 0x0000000000200000,
		    /// <include file='uldoc.xml' path='doc/members/member[@name="F:WmrLogger.WmrCommandFlags.ReadFlowIndexA"]/*'/> 
		    ReadFlowIndexA			= 0x0000000000400000,
		    /// <include file='uldoc.xml' path='doc/members/member[@name="F:WmrLogger.WmrCommandFlags.ReadFlowIndexB"]/*'/> 
		    ReadFlowIndexB			= 0x0000000000800000,
		    /// <include file='uldoc.xml' path='doc/members/member[@name="F:WmrLogger.WmrCommandFlags.ClearLoggedData"]/*'/> 
		    ClearLoggedData			= 0x0000000001000000,
		    /// <include file='uldoc.xml' path='doc/members/member[@name="F:WmrLogger.WmrCommandFlags.BatteryFailVolts"]/*'/> 
		    BatteryFailVolts		= 0x0000000002000000,
		    /// <include file='uldoc.xml' path='doc/members/member[@name="F:WmrLogger.WmrCommandFlags.MessageTransmitTime"]/*'/> 
		    MessageTransmitTime		= 0x0000000004000000,
		    /// <include file='uldoc.xml' path='doc/members/member[@name="F:WmrLogger.WmrCommandFlags.ChannelConfigurationDigital"]/*'/> 
		    ChannelConfigurationDigital = 0x0000000008000000,
		    /// <include file='uldoc.xml' path='doc/members/member[@name="F:WmrLogger.WmrCommandFlags.RequestImmediateTransmission"]/*'/> 
		    RequestImmediateTransmission = 0x0000000010000000,
            /// <include file='uldoc.xml' path='doc/members/member[@name="F:WmrLogger.WmrCommandFlags.DigitalEventTrigger"]/*'/> 
		    DigitalEventTrigger		= 0x0000000020000000,
            /// <summary>
            /// Used to get, sets and reports messages in the 10 bit WMR format
            /// </summary>
		    _10BitWMRBinaryMessage	= 0x0000000040000000, 
            /// <summary>
            /// Used to get, sets and reports audible alarm messages 
            /// </summary>
            Alarm	= 0x0000000080000000, 
	    }
	    #endregion

        /// <summary>
        /// The resource manager for this Type
        /// </summary>
        public static ResourceManager resourceManager = new ResourceManagerEx("WmrLogger.Language", System.Reflection.Assembly.GetExecutingAssembly());

        /// <summary>
        /// Comms type that this class branches on. It is set by the constructor and changed only by
        /// SetCommsType. SendCommand and LoggerTransmitPrefix read it, while the property getters
        /// further down test the inherited CommsType instead.
        /// </summary>
        CommsType m_enCommsType;

        #region Events
        /// <include file='uldoc.xml' path='doc/members/member[@name="E:PrimeWorks.Logger.WmrLogger.AlarmResponseReceived"]/*'/> 
        public event AlarmResponseReceivedHandler AlarmResponseReceived
        {
            // Each event stores its handlers on the response object for its flag, not in a field
            // of this class. Adding a handler when no response is registered for the flag throws
            // at the member access.
            add    { GetWmrResponse(WmrCommandFlags.Alarm).OnLoggerResponseReceivedHandler = Delegate.Combine(GetWmrResponse(WmrCommandFlags.Alarm).OnLoggerResponseReceivedHandler, value); }
            remove { GetWmrResponse(WmrCommandFlags.Alarm).OnLoggerResponseReceivedHandler = Delegate.Remove(GetWmrResponse(WmrCommandFlags.Alarm).OnLoggerResponseReceivedHandler, value); }
        }
        /// <include file='uldoc.xml' path='doc/members/member[@name="E:PrimeWorks.Logger.WmrLogger.HardwareLineResponseReceived"]/*'/> 
        public event HardwareLineResponseReceivedHandler HardwareLineResponseReceived
        {
            // Same pattern as AlarmResponseReceived. Delegate.Combine with a null existing list
            // yields just the new handler. Delegate.Remove of a handler that was never added
            // leaves the list unchanged.
            add    { GetWmrResponse(WmrCommandFlags.HardwareLineToggle).OnLoggerResponseReceivedHandler = Delegate.Combine(GetWmrResponse(WmrCommandFlags.HardwareLineToggle).OnLoggerResponseReceivedHandler, value); }
            remove { GetWmrResponse(WmrCommandFlags.HardwareLineToggle).OnLoggerResponseReceivedHandler = Delegate.Remove(GetWmrResponse(WmrCommandFlags.HardwareLineToggle).OnLoggerResponseReceivedHandler, value); }
        }

        /// <include file='uldoc.xml' path='doc/members/member[@name="E:PrimeWorks.Logger.WmrLogger.TestMessageResponseReceived"]/*'/> 
        public event WmrMessageResponseReceivedEventHandler TestMessageResponseReceived
        {
            // Test message replies are raised from the ForceTestMessage response entry, the same
            // entry GetTestMessageDetails reads after sending its query.
            add    { GetWmrResponse(WmrCommandFlags.ForceTestMessage).OnLoggerResponseReceivedHandler = Delegate.Combine(GetWmrResponse(WmrCommandFlags.ForceTestMessage).OnLoggerResponseReceivedHandler, value); }
            remove { GetWmrResponse(WmrCommandFlags.ForceTestMessage).OnLoggerResponseReceivedHandler = Delegate.Remove(GetWmrResponse(WmrCommandFlags.ForceTestMessage).OnLoggerResponseReceivedHandler, value); }
        }

        /// <include file='uldoc.xml' path='doc/members/member[@name="E:PrimeWorks.Logger.WmrLogger.BasicOperatingParametersResponseReceived"]/*'/> 
        public event BasicOperatingParametersResponseReceivedHandler BasicOperatingParametersResponseReceived
        {
            // Subscribers hear both replies to QueryBasicOperatingParametersCommand and replies to
            // SetBasicOperatingParameters, because both wait on the ReadOperatingParams flag.
            add    { GetWmrResponse(WmrCommandFlags.ReadOperatingParams).OnLoggerResponseReceivedHandler = Delegate.Combine(GetWmrResponse(WmrCommandFlags.ReadOperatingParams).OnLoggerResponseReceivedHandler, value); }
            remove { GetWmrResponse(WmrCommandFlags.ReadOperatingParams).OnLoggerResponseReceivedHandler = Delegate.Remove(GetWmrResponse(WmrCommandFlags.ReadOperatingParams).OnLoggerResponseReceivedHandler, value); }
        }

        /// <include file='uldoc.xml' path='doc/members/member[@name="E:PrimeWorks.Logger.WmrLogger.DownloadDataResponseReceived"]/*'/> 
        public event DownloadDataResponseReceivedHandler DownloadDataResponseReceived
        {
            // Handlers fire for the DownloadData entry, which DownloadFloatingPointData reads for
            // its DataBlock after a successful send.
            add    { GetWmrResponse(WmrCommandFlags.DownloadData).OnLoggerResponseReceivedHandler = Delegate.Combine(GetWmrResponse(WmrCommandFlags.DownloadData).OnLoggerResponseReceivedHandler, value); }
            remove { GetWmrResponse(WmrCommandFlags.DownloadData).OnLoggerResponseReceivedHandler = Delegate.Remove(GetWmrResponse(WmrCommandFlags.DownloadData).OnLoggerResponseReceivedHandler, value); }
        }

        /// <include file='uldoc.xml' path='doc/members/member[@name="E:PrimeWorks.Logger.WmrLogger.FlowIndexResponseReceived"]/*'/> 
        public event FlowIndexResponseReceivedHandler FlowIndexResponseReceived
        {
            // One subscription covers both channels: the handler is combined into the A entry and
            // the B entry, so it is called for either flow index reply.
            add    { GetWmrResponse(WmrCommandFlags.ReadFlowIndexA).OnLoggerResponseReceivedHandler = Delegate.Combine(GetWmrResponse(WmrCommandFlags.ReadFlowIndexA).OnLoggerResponseReceivedHandler, value);
                     GetWmrResponse(WmrCommandFlags.ReadFlowIndexB).OnLoggerResponseReceivedHandler = Delegate.Combine(GetWmrResponse(WmrCommandFlags.ReadFlowIndexB).OnLoggerResponseReceivedHandler, value); }
            // Removal mirrors the add and takes the handler out of both the A and B entries, so a
            // handler added once is fully detached.
            remove { GetWmrResponse(WmrCommandFlags.ReadFlowIndexA).OnLoggerResponseReceivedHandler = Delegate.Remove(GetWmrResponse(WmrCommandFlags.ReadFlowIndexA).OnLoggerResponseReceivedHandler, value);
                     GetWmrResponse(WmrCommandFlags.ReadFlowIndexB).OnLoggerResponseReceivedHandler = Delegate.Remove(GetWmrResponse(WmrCommandFlags.ReadFlowIndexB).OnLoggerResponseReceivedHandler, value); }
        }

        /// <include file='uldoc.xml' path='doc/members/member[@name="E:PrimeWorks.Logger.WmrLogger.BatteryFailVoltsResponseReceived"]/*'/> 
        public event BatteryFailVoltsResponseReceivedHandler BatteryFailVoltsResponseReceived
        {
            // Handlers attach to the BatteryFailVolts entry. No command method in this class sends
            // with that flag, so replies reach it only through whatever else routes that response.
            add    { GetWmrResponse(WmrCommandFlags.BatteryFailVolts).OnLoggerResponseReceivedHandler = Delegate.Combine(GetWmrResponse(WmrCommandFlags.BatteryFailVolts).OnLoggerResponseReceivedHandler, value); }
            remove { GetWmrResponse(WmrCommandFlags.BatteryFailVolts).OnLoggerResponseReceivedHandler = Delegate.Remove(GetWmrResponse(WmrCommandFlags.BatteryFailVolts).OnLoggerResponseReceivedHandler, value); }
        }

        /// <include file='uldoc.xml' path='doc/members/member[@name="E:PrimeWorks.Logger.WmrLogger.MessageTransmitTimeResponseReceived"]/*'/> 
        public event MessageTransmitTimeResponseReceivedHandler MessageTransmitTimeResponseReceived
        {
            // Handlers fire for MessageTransmitTime replies, produced both by the two
            // SetMessageTransmitTime overloads and by GetMessageTransmitTime.
            add    { GetWmrResponse(WmrCommandFlags.MessageTransmitTime).OnLoggerResponseReceivedHandler = Delegate.Combine(GetWmrResponse(WmrCommandFlags.MessageTransmitTime).OnLoggerResponseReceivedHandler, value); }
            remove { GetWmrResponse(WmrCommandFlags.MessageTransmitTime).OnLoggerResponseReceivedHandler = Delegate.Remove(GetWmrResponse(WmrCommandFlags.MessageTransmitTime).OnLoggerResponseReceivedHandler, value); }
        }

        /// <include file='uldoc.xml' path='doc/members/member[@name="E:PrimeWorks.Logger.WmrLogger.ChannelConfigurationDigitalResponseReceived"]/*'/> 
        public event ChannelConfigurationDigitalResponseReceivedHandler ChannelConfigurationDigitalResponseReceived
        {
            // Set and query of the digital channel configuration both wait on this flag, so
            // handlers see replies to either.
            add    { GetWmrResponse(WmrCommandFlags.ChannelConfigurationDigital).OnLoggerResponseReceivedHandler = Delegate.Combine(GetWmrResponse(WmrCommandFlags.ChannelConfigurationDigital).OnLoggerResponseReceivedHandler, value); }
            remove { GetWmrResponse(WmrCommandFlags.ChannelConfigurationDigital).OnLoggerResponseReceivedHandler = Delegate.Remove(GetWmrResponse(WmrCommandFlags.ChannelConfigurationDigital).OnLoggerResponseReceivedHandler, value); }
        }

        /// <include file='uldoc.xml' path='doc/members/member[@name="E:PrimeWorks.Logger.WmrLogger.DigitalEventTriggerResponseReceived"]/*'/> 
        public event DigitalEventTriggerResponseReceivedHandler DigitalEventTriggerResponseReceived
        {
            // Handlers fire for replies to both SetDigitalEventTriggers and
            // GetDigitalEventTriggers, which share the DigitalEventTrigger flag.
            add    { GetWmrResponse(WmrCommandFlags.DigitalEventTrigger).OnLoggerResponseReceivedHandler = Delegate.Combine(GetWmrResponse(WmrCommandFlags.DigitalEventTrigger).OnLoggerResponseReceivedHandler, value); }
            remove { GetWmrResponse(WmrCommandFlags.DigitalEventTrigger).OnLoggerResponseReceivedHandler = Delegate.Remove(GetWmrResponse(WmrCommandFlags.DigitalEventTrigger).OnLoggerResponseReceivedHandler, value); }
        }

        /// <include file='uldoc.xml' path='doc/members/member[@name="E:PrimeWorks.Logger.WmrLogger._10BitWMRMessageResponseReceived"]/*'/>
        public event _10BitWMRMessageResponseReceivedHandler _10BitWMRMessageResponseReceived
        {
            // Unlike the other events, this one goes straight to m_objResponses and keeps the
            // entry as a plain LoggerResponse. GetWmrResponse would apply an as-cast to
            // TextLoggerResponse, while the matching LoggerResponses entry is built as a
            // WmrBinaryReportResponse.
            add
            {
                // The WMR flag is cast to the shared LoggerCommandFlags key type, because the
                // response table is keyed by that type rather than by WmrCommandFlags.
                LoggerResponse objResponse = m_objResponses[(LoggerCommandFlags)WmrCommandFlags._10BitWMRBinaryMessage];
                objResponse.OnLoggerResponseReceivedHandler = Delegate.Combine(objResponse.OnLoggerResponseReceivedHandler, value);
            }
            remove
            {
                // The entry is looked up once and held in a local, so the remove reads and writes
                // the same object instead of indexing the table twice.
                LoggerResponse objResponse = m_objResponses[(LoggerCommandFlags)WmrCommandFlags._10BitWMRBinaryMessage];
                objResponse.OnLoggerResponseReceivedHandler = Delegate.Remove(objResponse.OnLoggerResponseReceivedHandler, value);
            }
        }
        #endregion

        #region Constructors
        /// <include file='uldoc.xml' path='doc/members/member[@name="M:WmrLogger.WmrLogger.#ctor(Valmebex.Logger.CommsType)"]/*'/> 
        public WmrLogger(CommsType a_enCommsType) : this(a_enCommsType, true) { }

        /// <include file='uldoc.xml' path='doc/members/member[@name="M:WmrLogger.WmrLogger.#ctor(Valmebex.Logger.CommsType,System.Boolean)"]/*'/>
		public WmrLogger(CommsType a_enCommsType, bool a_blnConnectSMS) :
            base(a_enCommsType, a_blnConnectSMS)
		{
			// The type is stored before the switch so that LoggerTransmitPrefix and SendCommand
			// see it from the first command on.
			m_enCommsType = a_enCommsType;
            // The builder is created here so it exists for every comms type.
            // GetLoggerCommandBuilder relies on it being a WmrLoggerCommandBuilder.
            m_objLoggerCommandBuilder = new WmrLoggerCommandBuilder(this);

            // Only a local link needs set-up here. The Remote and Internet cases change nothing
            // beyond what the base constructor did.
            switch(m_enCommsType)
            {
                case CommsType.Local:
                    // The inactivity timeout is raised to 25 seconds, and only for the serial
                    // connection.
                    HardwareInactivityTimeout = TimeSpan.FromSeconds(25.0);

                    // Send and receive delays are set before the connection is opened, so the port
                    // starts out with these values.
                    SerialPort.SendDelay = 0;
                    SerialPort.ReceiveDelay = 15;
                    // Incoming lines are split on carriage return (character 13). A reply is taken
                    // as complete only once that character arrives.
                    SerialPort.IncomingStringTerminator = string.Format("{0}",(char)13);
                    // Opens the serial settings as 38400 baud, no parity, 8 data bits, one stop
                    // bit and no flow control. A logger configured differently would not be
                    // understood.
                    SerialPort.SetUpConnection(Valmebex.SerialComms.BaudRate.SR_38400bps, Valmebex.SerialComms.Parity.NONE, 8,
                        Valmebex.SerialComms.StopBits.ONE_STOP_BIT, Valmebex.SerialComms.FlowControl.NONE);
                    break;

                // Remote and Internet leave the serial port untouched.
                case CommsType.Remote:
                    break;

                case CommsType.Internet:
                    break;
            }
		}

        /// <include file='uldoc.xml' path='doc/members/member[@name="M:WmrLogger.WmrLogger.#ctor"]/*'/> 
        public WmrLogger() : this(CommsType.Local) { }
        #endregion

        #region Public Properties
        /// <summary>
        /// Explicit ILogger implementation, reachable only through an ILogger reference. It reads
        /// the cached SiteDescription reply and gives an empty string when that reply has not
        /// arrived or has no args yet.
        /// </summary>
        string ILogger.SiteDesc
        {
            get
            {
                Text.TextLoggerResponse objResponse = GetXiLogBaseResponse(XiLogBaseCommandFlags.SiteDescription);

                // Both the missing response entry and the not-yet-received reply are treated
                // alike, by falling through to the empty string.
                if(objResponse != null && objResponse.LastResponseEventArgs != null)
                {
                    return objResponse.LastResponseEventArgs.SiteDesc;
                }
                return "";
            }
        }

        /// <summary>
        /// Gets all the LoggerResponse objects. This list includes all generic responses, 
        /// and all logger specific Responses as well
        /// </summary>
        /// <include file='uldoc.xml' path='doc/members/member[@name="P:WmrLogger.WmrLogger.LoggerResponses"]/*'/> 
        public LoggerResponse[] LoggerResponses {
			// Builds a fresh array with new response objects on every read. Handlers attached to
			// these objects are therefore not kept between reads, and callers must not expect the
			// same instances twice.
			get
			{
				// Thirteen text responses, each matched by the "&" response prefix plus a keyword
				// (for example "&SETUP" for the operating parameters), followed by one binary
				// response for the 10 bit WMR report. Each entry pairs a command flag with the
				// event args type its reply is parsed into.
				LoggerResponse[] arObjs = new LoggerResponse[]
				                              {
				                                  new Text.TextLoggerResponse
				                                      (
				                                      LoggerResponsePrefix + "TOGGLE",
				                                      Text.TextLoggerCommandFlags.WmrHardwareLineToggle,
				                                      "Toggle Hardware Line",
				                                      typeof (HardwareLineResponseEventArgs)),
				                                  new Text.TextLoggerResponse
				                                      (
				                                      LoggerResponsePrefix + "TEST",
				                                      Text.TextLoggerCommandFlags.WmrForceTestMessage,
				                                      "Force Test Message",
				                                      typeof (WmrMessageResponseEventArgs)),
				                                  new Text.TextLoggerResponse
				                                      (
				                                      LoggerResponsePrefix + "SETUP",
				                                      Text.TextLoggerCommandFlags.WmrReadOperatingParams,
				                                      "Read Operating Params",
				                                      typeof (BasicOperatingParametersResponseEventArgs)),
				                                  new Text.TextLoggerResponse
				                                      (
				                                      LoggerResponsePrefix + "DDF",
				                                      Text.TextLoggerCommandFlags.WmrDownloadData,
				                                      "Download Floating-point data",
				                                      typeof (DownloadDataResponseEventArgs)),
				                                  new Text.TextLoggerResponse
				                                      (
				                                      LoggerResponsePrefix + "FIA",
				                                      Text.TextLoggerCommandFlags.WmrReadFlowIndexA,
				                                      "Flow Index A",
				                                      typeof (FlowIndexResponseEventArgs)),
				                                  new Text.TextLoggerResponse
				                                      (
				                                      LoggerResponsePrefix + "FIB",
				                                      Text.TextLoggerCommandFlags.WmrReadFlowIndexB,
				                                      "Flow Index B",
				                                      typeof (FlowIndexResponseEventArgs)),
				                                  new Text.TextLoggerResponse
				                                      (
				                                      LoggerResponsePrefix + "BFV",
				                                      Text.TextLoggerCommandFlags.WmrBatteryFailVolts,
				                                      "Battery Fail Voltage",
				                                      typeof (BatteryFailVoltsResponseEventArgs)),
				                                  new Text.TextLoggerResponse
				                                      (
				                                      LoggerResponsePrefix + "MTT",
				                                      Text.TextLoggerCommandFlags.WmrMessageTransmitTime,
				                                      "Message Transmit Time",
				                                      typeof (MessageTransmitTimeResponseEventArgs)),
				                                  new Text.TextLoggerResponse
				                                      (
				                                      LoggerResponsePrefix + "CCD",
				                                      Text.TextLoggerCommandFlags.WmrChannelConfigurationDigital,
				                                      "Channel Configuration Digital",
				                                      typeof (ChannelConfigurationDigitalResponseEventArgs)),
				                                  new Text.TextLoggerResponse
				                                      (
				                                      LoggerResponsePrefix + "ETD",
				                                      Text.TextLoggerCommandFlags.WmrDigitalEventTrigger,
				                                      "Digital Event Trigger",
				                                      typeof (DigitalEventTriggerResponseEventArgs)),
				                                  new Text.TextLoggerResponse
				                                      (
				                                      LoggerResponsePrefix + "TSYNC",
				                                      Text.TextLoggerCommandFlags.WmrGSMTimeSync,
				                                      "GSM Time Sync",
				                                      typeof (GSMTimeSyncResponseEventArgs)),
				                                  new Text.TextLoggerResponse
				                                      (
				                                      LoggerResponsePrefix + "CLD",
				                                      Text.TextLoggerCommandFlags.WmrClearLoggedData,
				                                      "Clear Logged Data",
				                                      typeof (ClearLoggedDataResponseEventArgs)),
				                                  new Text.TextLoggerResponse
				                                      (
				                                      LoggerResponsePrefix + "ALARM",
				                                      Text.TextLoggerCommandFlags.WmrAlarm,
				                                      "Alarm Received",
				                                      typeof (AlarmResponseEventArgs)),
				                                  new WmrBinaryReportResponse
				                                      (BinaryReportResponse.MessageTypeEnum.Undefined,
				                                       SMS.SMSLogger.SMSLoggerCommandFlags.Wmr10BitMessage,
				                                       "10 bit WMR report message",
				                                       typeof (_10BitWMRMessageResponseEventArgs)),
				                              };
				// The binary entry comes last. It carries an Undefined message type and the SMS
				// logger's Wmr10BitMessage flag rather than a text keyword.
				return arObjs;
			}
        }

        /// <include file='uldoc.xml' path='doc/members/member[@name="M:WmrLogger.WmrLogger.Create"]/*'/> 
        public LoggerCommandBuilder CreateCommandBuilder()
        {
            // Returns a new builder bound to this logger each time. The instance kept in
            // m_objLoggerCommandBuilder is not shared with callers.
            return new WmrLoggerCommandBuilder(this);
        }

        /// <include file='uldoc.xml' path='doc/members/member[@name="P:WmrLogger.WmrLogger.LoggerDescription"]/*'/> 
        public string LoggerDescription
        {
            // Fixed description of this logger type, independent of connection or replies.
            get { return "WaterMeterReader"; }
        }

        /// <include file='uldoc.xml' path='doc/members/member[@name="P:WmrLogger.WmrLogger.LoggerFamilyName"]/*'/> 
        public string LoggerFamilyName
        {
            // Same text as SMSListenerDescription.
            get { return "XiLog.WMR";}
        }

        /// <include file='uldoc.xml' path='doc/members/member[@name="P:WmrLogger.WmrLogger.LoggerTransmitPrefix"]/*'/> 
        public string LoggerTransmitPrefix
        {
            // Commands start with "#". On a local link a newline is put in front, giving "\n#".
            // Remote and Internet commands get "#" alone.
            get
            {
                string prefix = "#";
                // Reads the field, not the CommsType property, so it follows any change made
                // through SetCommsType.
                if (m_enCommsType == CommsType.Local)
                {
                    prefix = "\n" + prefix;
                }
                return prefix;
            }
        }

        /// <include file='uldoc.xml' path='doc/members/member[@name="P:WmrLogger.WmrLogger.LoggerResponsePrefix"]/*'/> 
        public string LoggerResponsePrefix
        {
            // Every text reply keyword in LoggerResponses is built on this prefix, and the WMR
            // prefix expression in GetReglularExpressionFromLogger is formatted with it.
            get { return "&"; }
        }

        /// <include file='uldoc.xml' path='doc/members/member[@name="P:WmrLogger.WmrLogger.LoggerResponseErrorPrefix"]/*'/> 
        public string LoggerResponseErrorPrefix
        {
            // Logger error replies begin with this text. DownloadFloatingPointData looks for it
            // followed by 20 in exception messages.
            get { return "ERR:"; }
        }
        #endregion

        #region Public functions

        /// <include file='uldoc.xml' path='doc/members/member[@name="M:WmrLogger.WmrLogger.GetEEDesc(LoggerEEMemoryLocations)"]/*'/> 
        public string GetEEDesc(Text.LoggerEEMemoryLocations eEEMemoryLocation)
        {
            // Returns an empty description for every memory location, whatever is passed in.
            return "";
        }

        /// <include file='uldoc.xml' path='doc/members/member[@name="P:WmrLogger.WmrLogger.SMSListenerDescription"]/*'/> 
        public override string SMSListenerDescription
        {
            // Name reported for SMS listening, the same text as LoggerFamilyName.
            get { return "XiLog.WMR"; }
        }

        /// <include file='uldoc.xml' path='doc/members/member[@name="P:WmrLogger.WmrLogger.SerialNumber"]/*'/> 
        public string SerialNumber
        {
            // Reads the serial number from the last GetInformation reply without contacting the
            // logger.
            get
            {
                string strSerialNumber = "";

                // The response lookup is repeated for the cast. Both calls read the same cached
                // LastResponseEventArgs.
                if(GetTextResponse(Text.TextLoggerCommandFlags.GetInformation).LastResponseEventArgs != null)
                {
                    strSerialNumber = ((Text.LoggerInformationResponseEventArgs)(GetTextResponse(Text.TextLoggerCommandFlags.GetInformation).LastResponseEventArgs)).SerialNumber;
                }
                else if(CommsType == CommsType.Local)
                {
                    // With no reply yet on a local link this throws, so callers must query the
                    // logger's information first. On other comms types the empty string is
                    // returned instead.
                    throw new Text.LoggerDataNotYetRetrievedException();
                }

                return strSerialNumber;
            }
        }

        /// <include file='uldoc.xml' path='doc/members/member[@name="P:WmrLogger.WmrLogger.SoftwareVersion"]/*'/> 
        public string SoftwareVersion
        {
            // Same cache rule as SerialNumber. The number is formatted with two decimals, so 1.5
            // gives "1.50".
            get
            {
                string strSoftwareVersion = "";

                if(GetTextResponse(Text.TextLoggerCommandFlags.GetInformation).LastResponseEventArgs != null)
                {
					strSoftwareVersion = ((Text.LoggerInformationResponseEventArgs)(GetTextResponse(Text.TextLoggerCommandFlags.GetInformation).LastResponseEventArgs)).SoftwareVersion.ToString("F2");
                }
                else if(CommsType == CommsType.Local)
                {
                    throw new Text.LoggerDataNotYetRetrievedException();
                }

                return strSoftwareVersion;
            }
        }

        /// <include file='uldoc.xml' path='doc/members/member[@name="P:WmrLogger.WmrLogger.HardwareVersion"]/*'/> 
        public string HardwareVersion
        {
            get
            {
                string strHardwareVersion = "";

                if(GetTextResponse(Text.TextLoggerCommandFlags.GetInformation).LastResponseEventArgs != null)
                {
                    // Same two-decimal format as SoftwareVersion, so 2 gives "2.00".
                    strHardwareVersion = ((Text.LoggerInformationResponseEventArgs)(GetTextResponse(Text.TextLoggerCommandFlags.GetInformation).LastResponseEventArgs)).HardwareVersion.ToString("F2");
                }
                else if(CommsType == CommsType.Local)
                {
                    throw new Text.LoggerDataNotYetRetrievedException();
                }

                return strHardwareVersion;
            }
        }

        /// <include file='uldoc.xml' path='doc/members/member[@name="P:WmrLogger.WmrLogger.HostNumber"]/*'/> 
        public string HostNumber
        {
            get
            {
                string strHostNumber = "";

                // Comes from the last ReadOperatingParams reply, which both
                // GetBasicOperatingParameters and SetBasicOperatingParameters wait on. Local links
                // throw if none has arrived, and other types give "".
                if(GetTextResponse(Text.TextLoggerCommandFlags.WmrReadOperatingParams).LastResponseEventArgs != null)
                {
                    strHostNumber = ((BasicOperatingParametersResponseEventArgs)(GetTextResponse(Text.TextLoggerCommandFlags.WmrReadOperatingParams).LastResponseEventArgs)).HostNumber;
                }
                else if(CommsType == CommsType.Local)
                {
                    throw new Text.LoggerDataNotYetRetrievedException();
                }

                return strHostNumber;
            }
        }

        /// <include file='uldoc.xml' path='doc/members/member[@name="P:WmrLogger.WmrLogger.AlarmNumber"]/*'/> 
        public string AlarmNumber
        {
            get
            {
                string strAlarmNumber = "";

                if(GetTextResponse(Text.TextLoggerCommandFlags.WmrReadOperatingParams).LastResponseEventArgs != null)
                {
                    // The alarm number is the MobileNumber field of the operating parameters
                    // reply. There is no separate alarm field.
                    strAlarmNumber = ((BasicOperatingParametersResponseEventArgs)(GetTextResponse(Text.TextLoggerCommandFlags.WmrReadOperatingParams).LastResponseEventArgs)).MobileNumber;
                }
                else if(CommsType == CommsType.Local)
                {
                    throw new Text.LoggerDataNotYetRetrievedException();
                }

                return strAlarmNumber;
            }
        }

        /// <include file='uldoc.xml' path='doc/members/member[@name="M:WmrLogger.WmrLogger.SetCommsType(Valmebex.Logger.CommsType)"]/*'/> 
        public void SetCommsType(CommsType a_enCommsType)
        {
            // A request for Local is ignored and the current type stays. The serial settings are
            // applied only in the constructor, so a logger built for Remote or Internet keeps its
            // non-serial set-up.
            if (a_enCommsType != CommsType.Local)
            {
                this.m_enCommsType = a_enCommsType;
            }
        }

        #endregion
        #region Protected Functions

        /// <summary>
        /// Builds the pattern that recognises incoming WMR messages. It is an alternation of the
        /// text form, whose prefix expression is filled in with "&amp;", and the binary report
        /// form.
        /// </summary>
        protected override string GetReglularExpressionFromLogger()
        {
            string strWmrLoggerResponse = string.Format(WmrBinaryReportResponse.GetWmrPrefixExpression(), LoggerResponsePrefix);

            // The two expressions are joined with "|", so a message matching either one is
            // accepted.
            return string.Format("{0}|{1}", strWmrLoggerResponse, WmrBinaryReportResponse.GetWmrBinaryExpression());
        }

        /// <summary>
        /// A message is treated as binary only when it passes the 10 bit WMR report check.
        /// </summary>
        protected override bool IsBinaryMessage(byte[] arMessage)
        {
            return WmrBinaryReportResponse.Is10BitWMRReportMessage(arMessage);
        }

        /// <summary>
        /// The as-cast gives null if m_objLoggerCommandBuilder holds some other builder type, and
        /// every command method would then fail on the call that follows.
        /// </summary>
        WmrLoggerCommandBuilder GetLoggerCommandBuilder()
        {
            return m_objLoggerCommandBuilder as WmrLoggerCommandBuilder;
        }

        /// <include file='uldoc.xml' path='doc/members/member[@name="M:WmrLogger.WmrLogger.GetWmrResponse(WmrLogger.WmrCommandFlags)"]/*'/> 
        protected Text.TextLoggerResponse GetWmrResponse(WmrCommandFlags eFlag)
        {
            // Looks up the response by flag and casts it with as. An entry that is not a
            // TextLoggerResponse comes back as null rather than throwing.
            return m_objResponses[(LoggerCommandFlags)eFlag] as Text.TextLoggerResponse;
        }

        /// <include file='uldoc.xml' path='doc/members/member[@name="M:WmrLogger.WmrLogger.WaitForCommand(WmrLogger.WmrCommandFlags)"]/*'/> 
        protected bool WaitForCommand(WmrCommandFlags a_enCommandFlag)
        {
            // Passes false for the base method's second argument on every WMR wait.
            return base.WaitForCommand(a_enCommandFlag, false);
        }

        /// <include file='uldoc.xml' path='doc/members/member[@name="M:WmrLogger.WmrLogger.SendCommand(System.String,System.String,WmrLogger.WmrCommandFlags)"]/*'/> 
        protected bool SendCommand(string a_strCommand, string a_strDescription, WmrCommandFlags a_enCommandToWaitFor)
        {
            // Sends a command and waits for the reply flagged by a_enCommandToWaitFor, with a
            // strategy set by the comms type. Local and Remote either return true or throw, and
            // Internet always returns true. false is returned only for a CommsType value outside
            // these three cases.
            bool success = false;

            switch(m_enCommsType)
            {
                // On a local link a command is sent up to three times until one succeeds. After
                // the third failure the user chooses between another round of three and
                // cancelling.
                case CommsType.Local:
                    // try three times for a result
                    int numberOfTries = 3;
                    for(int ii = 0;ii < numberOfTries &&
                        success == false;ii++)
                    {
                        // DownloadData passes false as the base call's last argument, and every
                        // other flag passes true.
                        if(a_enCommandToWaitFor == WmrCommandFlags.DownloadData)
                        {
                            if(base.SendCommand(a_strCommand, a_strDescription, a_enCommandToWaitFor, false))
                                success = true;
                        }
                        else
                            if(base.SendCommand(a_strCommand, a_strDescription, a_enCommandToWaitFor, true))
                                success = true;

                        // The prompt appears only when the last of the three tries has failed.
                        if(success == false && ii == numberOfTries - 1)
						{
							// Retry sets ii to -1, so the loop's increment brings it back to 0 and
							// three more tries follow. Cancel throws with the srOperationCancelled
							// text, so the local case never ends by returning false.
							if(ModelessMessageBox.Show(resourceManager.GetString("srNoReplyMessage"),
								resourceManager.GetString("srRetry"), 
								MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning) == DialogResult.Retry)
								ii = -1;
							else
								throw new Exception(resourceManager.GetString("srOperationCancelled"));
						}
                    }
                    break;

                // An SMS is sent once with no retry. A failed send throws with
                // srErrorSendingRemoteMessage instead of returning false.
                case CommsType.Remote:
                    // do not recall the command for a sms.
                    if(base.SendCommand(a_strCommand, a_strDescription, a_enCommandToWaitFor, true))
                        success = true;
                    else
                        throw new Exception(resourceManager.GetString("srErrorSendingRemoteMessage"));
                    break;

                case CommsType.Internet:
                    // The base result is discarded and success is forced to true. Callers that
                    // then read LastResponseEventArgs may get null or a value left from an earlier
                    // reply.
                    base.SendCommand(a_strCommand, a_strDescription, a_enCommandToWaitFor, true);
                    success = true;
                    break;
            }

            // The value returned is success as set by whichever case ran, and it stays false only
            // when no case matched.
            return success;
        }
        #endregion

        #region Public Command Methods

        /// <include file='uldoc.xml' path='doc/members/member[@name="M:WmrLogger.WmrLogger.ClearLoggedData"]/*'/> 
        public bool ClearLoggedData()
        {
            // Sends the clear command and waits for the ClearLoggedData reply. On a local link
            // this retries and prompts like every SendCommand call.
            return SendCommand(GetLoggerCommandBuilder().SetClearLoggedData(), "TX: Clearing logged data from device", WmrCommandFlags.ClearLoggedData);
        }

        /// <include file='uldoc.xml' path='doc/members/member[@name="M:WmrLogger.WmrLogger.RequestImmediateTransmission(System.String,System.String)"]/*'/> 
        public bool RequestImmediateTransmission(string a_strChannel, string a_strRequestDate)
        {
            // Channel and date strings go to the builder unchanged, and the command waits on the
            // RequestImmediateTransmission flag.
            return SendCommand(GetLoggerCommandBuilder().SetRequestImmediateTransmission(a_strChannel, a_strRequestDate), "TX: Requesting Immediate Transmission of Message", WmrCommandFlags.RequestImmediateTransmission);
        }

        /// <include file='uldoc.xml' path='doc/members/member[@name="M:WmrLogger.WmrLogger.RequestImmediateTransmission"]/*'/> 
        public bool RequestImmediateTransmission()
        {
            // Overload without channel or date. The builder forms the command and the same flag is
            // waited on.
            return SendCommand(GetLoggerCommandBuilder().SetRequestImmediateTransmission(), "TX: Requesting Immediate Transmission of Message", WmrCommandFlags.RequestImmediateTransmission);
        }

        /// <include file='uldoc.xml' path='doc/members/member[@name="M:WmrLogger.WmrLogger.SetAutoTimeDateSynchronisation(System.Boolean)"]/*'/> 
        public bool SetAutoTimeDateSynchronisation(bool a_blnSyncNow)
        {
            // Sync-now form. It asks for an immediate sync, disables automatic sync, and passes an
            // offset of -1 hours, which the three-argument overload turns into "-4".
            return SetAutoTimeDateSynchronisation(a_blnSyncNow, false, -1);
        }

        /// <include file='uldoc.xml' path='doc/members/member[@name="M:WmrLogger.WmrLogger.SetAutoTimeDateSynchronisation(System.Boolean,System.Boolean,System.Int32)"]/*'/> 
        public bool SetAutoTimeDateSynchronisation(bool a_blnSynchEnable, int a_intGSMOffset)
        {
            // Enable-and-offset form. It always requests an immediate sync as well, by passing
            // true for a_blnSyncNow.
            return SetAutoTimeDateSynchronisation(true, a_blnSynchEnable, a_intGSMOffset);
        }

        /// <include file='uldoc.xml' path='doc/members/member[@name="M:WmrLogger.WmrLogger.SetAutoTimeDateSynchronisation(System.Boolean,System.Boolean,System.Int32)"]/*'/> 
        public bool SetAutoTimeDateSynchronisation(bool a_blnSyncNow, bool a_blnSynchEnable, int a_intGSMOffsetHours)
        {
            // The hour offset is multiplied by four before it is sent, so 2 hours becomes "8" and
            // -1 becomes "-4".
            a_intGSMOffsetHours *= 4;
            // The enable flag, the scaled offset as a string and the sync-now flag go to the
            // builder, and the reply is awaited on GSMTimeSync.
            return SendCommand(GetLoggerCommandBuilder().SetAutoTimeDateSynch(a_blnSynchEnable, a_intGSMOffsetHours.ToString(), a_blnSyncNow), "TX: Setting Auto Time and Date Synchronisation", WmrCommandFlags.GSMTimeSync);
        }

        /// <include file='uldoc.xml' path='doc/members/member[@name="M:WmrLogger.WmrLogger.SetBasicOperatingParameters(Valmebex.Logger.XiLog.Wmr.DB.XiLogWMRLoggerConfig,System.Boolean)"]/*'/> 
        public bool SetBasicOperatingParameters(Valmebex.Logger.XiLog.Wmr.DB.XiLogWMRLoggerConfig a_objWmrLoggerConfig, bool a_blnCheckValues)
		{
			// The builder is given the config and the check flag. The command comes back as a
			// string that may be empty.
			string strCommand = GetLoggerCommandBuilder().SetReadBasicOperatingParams(a_objWmrLoggerConfig, a_blnCheckValues);
			// An empty command means the builder produced nothing to send. The && then skips
			// SendCommand and the method returns false with no traffic.
			return (strCommand.Length > 0 && SendCommand(strCommand, "TX: Setting Basic Operating Parameters", WmrCommandFlags.ReadOperatingParams));
        }

        /// <include file='uldoc.xml' path='doc/members/member[@name="M:WmrLogger.WmrLogger.SetChannelConfigurationDigital(Valmebex.Logger.XiLog.Wmr.DB.XiLogWMRLoggerConfig,System.Boolean)"]/*'/> 
        public bool SetChannelConfigurationDigital(Valmebex.Logger.XiLog.Wmr.DB.XiLogWMRLoggerConfig a_objWmrLoggerConfig, bool a_blnCheckValues)
		{
			string strCommand = GetLoggerCommandBuilder().SetChannelConfigurationDigital(a_objWmrLoggerConfig, a_blnCheckValues);
			// Same empty-command rule. The reply is awaited on the ChannelConfigurationDigital
			// flag, which GetChannelConfigurationDigital also reads.
			return (strCommand.Length > 0 && SendCommand(strCommand, "TX: Channel Config Digital", WmrCommandFlags.ChannelConfigurationDigital));
        }

        /// <include file='uldoc.xml' path='doc/members/member[@name="M:WmrLogger.WmrLogger.SetDigitalEventTriggers(Valmebex.Logger.XiLog.Wmr.DB.XiLogWMRLoggerConfig,System.Boolean)"]/*'/> 
        public bool SetDigitalEventTriggers(Valmebex.Logger.XiLog.Wmr.DB.XiLogWMRLoggerConfig a_objWmrLoggerConfig, bool a_blnCheckValues)
		{
			// Same empty-command rule.
			string strCommand = GetLoggerCommandBuilder().SetDigitalEventTriggerCommand(a_objWmrLoggerConfig, a_blnCheckValues);
			return(strCommand.Length > 0 && SendCommand(strCommand, "TX: Digital Event Trigger", WmrCommandFlags.DigitalEventTrigger));
        }

        /// <include file='uldoc.xml' path='doc/members/member[@name="M:WmrLogger.WmrLogger.SetDirectModem(System.String)"]/*'/> 
        public bool SetDirectModem(string a_strCommand)
        {
            // The caller's modem command string goes to the builder, and the reply is awaited on
            // the DirectModem flag.
            return SendCommand(GetLoggerCommandBuilder().SetDirectModemCommand(a_strCommand), "TX: Sending direct modem command", WmrCommandFlags.DirectModem);
        }

        /// <include file='uldoc.xml' path='doc/members/member[@name="M:WmrLogger.WmrLogger.SetFlowIndex(System.String,Valmebex.Logger.XiLog.Wmr.DB.XiLogWMRLoggerConfig,System.Boolean)"]/*'/> 
        public bool SetFlowIndex(string a_strChannelIndex, Valmebex.Logger.XiLog.Wmr.DB.XiLogWMRLoggerConfig a_objWmrLoggerConfig, bool a_blnCheckValues)
        {
            bool Success = false;
            string strCommandToTransmit = ""; 
            // The channel is upper-cased first, so "a" and "A" both select channel A. A null
            // channel throws on ToUpper.
            switch(a_strChannelIndex.ToUpper())
            {
                case "A":
                    strCommandToTransmit = GetLoggerCommandBuilder().SetReadFlowIndexA(a_objWmrLoggerConfig, a_blnCheckValues);
                    // An empty command from the builder skips the send, and Success stays false.
                    if (strCommandToTransmit.Length > 0)
                    {
                        if(SendCommand(strCommandToTransmit, "TX: Setting Flow Index A", WmrCommandFlags.ReadFlowIndexA))
                            Success = true;
                    }
                    break;
                // Channel B follows the same path with its own builder method and flag,
                // ReadFlowIndexB.
                case "B":
                    strCommandToTransmit = GetLoggerCommandBuilder().SetReadFlowIndexB(a_objWmrLoggerConfig, a_blnCheckValues);
                    if (strCommandToTransmit.Length > 0)
                    {
                        if(SendCommand(strCommandToTransmit, "TX: Setting Flow Index B", WmrCommandFlags.ReadFlowIndexB))
                            Success = true;
                    }
                    break;
                // Any channel other than A or B returns false without building or sending a
                // command.
                default:
                    Success = false;
                    break;
            }
            return Success;
        }

        /// <include file='uldoc.xml' path='doc/members/member[@name="M:WmrLogger.WmrLogger.SetMessageReceiveTime(System.TimeSpan,System.Boolean)"]/*'/> 
        public override bool SetMessageReceiveTime(TimeSpan tsReceiveTime, bool bEnabled)
        {
            // Passes straight to the base implementation with no WMR-specific handling.
            return base.SetMessageReceiveTime(tsReceiveTime, bEnabled);
        }

        /// <include file='uldoc.xml' path='doc/members/member[@name="M:WmrLogger.WmrLogger.SetMessageReceiveTime(Valmebex.Logger.XiLog.Wmr.DB.XiLogWMRLoggerConfig,System.Boolean)"]/*'/> 
        public bool SetMessageReceiveTime(XiLogWMRLoggerConfig a_objWmrLoggerConfig, bool a_boolInternetSMS)
        {
            // Config form. Only modified properties are sent: fields that were not changed go to
            // the builder as empty strings, and when nothing relevant changed no command is sent.
            bool bModif = false;
            string strMRT = "";
            string strESR = "";
            // Only the hour and minute of the configured time are kept, so 07:30:45 becomes a
            // TimeSpan of 07:30:00.
            TimeSpan tsMRT = new TimeSpan(0, a_objWmrLoggerConfig.MessageReceiveTime.Hour, a_objWmrLoggerConfig.MessageReceiveTime.Minute, 0, 0); 
            // Property names are compared in lower case, so their casing in the modified list does
            // not matter. Names other than the two below are ignored.
            string[] modifiedProps = a_objWmrLoggerConfig.GetModifiedProperties();

            foreach(string modifiedProp in modifiedProps)
            {
                switch(modifiedProp.ToLower())
                {
                    case "messagereceivetime":
                        // The time is converted with the "HH:mm" format string, which produces the
                        // hour and minute text for the command.
                        strMRT = GetLoggerCommandBuilder().ConvertToString(tsMRT, "HH:mm");
                        bModif = true;
                        break;
                    case "enablesmsreceipt":
                        strESR = GetLoggerCommandBuilder().ConvertToString(a_objWmrLoggerConfig.EnableSMSReceipt);
                        bModif = true;
                        break;
                }
            }

            // If neither field was modified the method returns false. Callers cannot tell "nothing
            // to send" from a failed send.
            if(bModif)
            {
                // Sends through the base SendCommand with the XiLog base flag MessageReceiveTime.
                // This skips this class's retry and prompt loop.
                string strCommandToTransmit = GetLoggerCommandBuilder().SetMessageReceiveTimeCommand(strMRT, strESR);
                // When a_boolInternetSMS is false the base result is returned as it is.
                if(!a_boolInternetSMS)
                    return base.SendCommand(strCommandToTransmit, "TX: Set Message Receive Time", XiLogBaseCommandFlags.MessageReceiveTime);
                else
                {
                    // For internet or SMS sends the base result is ignored and true is returned,
                    // matching how SendCommand treats the Internet case.
                    base.SendCommand(strCommandToTransmit, "TX: Set Message Receive Time", XiLogBaseCommandFlags.MessageReceiveTime);
                    return true;
                }
            }
            return false;
        }

        /// <include file='uldoc.xml' path='doc/members/member[@name="M:WmrLogger.WmrLogger.SetMessageTransmitTime(Valmebex.Logger.XiLog.Wmr.DB.XiLogWMRLoggerConfig)"]/*'/> 
        public bool SetMessageTransmitTime(Valmebex.Logger.XiLog.Wmr.DB.XiLogWMRLoggerConfig a_objWmrLoggerConfig)
        {
            // Config form of the transmit time. As in SetMessageReceiveTime, only modified fields
            // are filled, unmodified ones go as empty strings, and false means nothing was sent.
            bool bModif = false;
            string strMTT = ""; string strPeriod = ""; string strDay = "";
            // Seconds and smaller parts of the configured transmit time are dropped, so only hour
            // and minute reach the command.
            TimeSpan tsMTT = new TimeSpan(0, a_objWmrLoggerConfig.MessageTransmitTime.Hour, a_objWmrLoggerConfig.MessageTransmitTime.Minute, 0, 0); 
            // Three property names are recognised, compared in lower case: messagetransmittime,
            // period and day.
            string[] modifiedProps = a_objWmrLoggerConfig.GetModifiedProperties();
            foreach(string modifiedProp in modifiedProps)
            {
                switch(modifiedProp.ToLower())
                {
                    case "messagetransmittime":
                        strMTT = GetLoggerCommandBuilder().ConvertToString(tsMTT, "HH:mm");
                        bModif = true;
                        break;
                    case "period":
                        strPeriod = GetLoggerCommandBuilder().ConvertToString(a_objWmrLoggerConfig.Period);
                        bModif = true;
                        break;
                    case "day":
                        strDay = GetLoggerCommandBuilder().ConvertToString(a_objWmrLoggerConfig.Day);
                        bModif = true;
                        break;
                }
            }

            if(bModif)
            {
                string strCommandToTransmit = GetLoggerCommandBuilder().SetMessageTransmitTimeCommand(strMTT, strPeriod, strDay);
                // Unlike the receive-time method, this one uses this class's SendCommand, so a
                // local link gets the retry and prompt behaviour.
                return SendCommand(strCommandToTransmit, "TX: Set Message Transmit Time", WmrCommandFlags.MessageTransmitTime);
            }
            return false;
        }

        /// <include file='uldoc.xml' path='doc/members/member[@name="M:WmrLogger.WmrLogger.SetMessageTransmitTime(System.DateTime,PrimeWorks.WmrLogger.TransmitPeriod.MessageTransmitTimePeriod,System.Int32)"]/*'/> 
        public bool SetMessageTransmitTime(DateTime a_dtTime, TransmitPeriod.MessageTransmitTimePeriod a_enPeriod, int a_intStartDate)
        {
            // Direct form. Only the hour and minute of a_dtTime are used, and the period enum and
            // start date go to the builder as given.
            TimeSpan tsMTT = new TimeSpan(0, a_dtTime.Hour, a_dtTime.Minute, 0, 0);
            return SendCommand(GetLoggerCommandBuilder().SetMessageTransmitTimeCommand(tsMTT, a_enPeriod, a_intStartDate), "TX: Set Message Transmit Time", WmrCommandFlags.MessageTransmitTime);
        }

        /// <include file='uldoc.xml' path='doc/members/member[@name="M:WmrLogger.WmrLogger.SetToggleHardwareLine(HardwarePortEnum,System.Int32)"]/*'/> 
        public bool SetToggleHardwareLine(HardwarePortEnum a_enHardwarePort, int a_intBit)
        {
            // The port is passed to the builder by its enum member name, together with the bit
            // number.
            return SendCommand(GetLoggerCommandBuilder().SetHardwareLineToggle(a_enHardwarePort.ToString(), a_intBit), "TX: Toggling Hardware Line", WmrCommandFlags.HardwareLineToggle);
        }

        /// <include file='uldoc.xml' path='doc/members/member[@name="M:WmrLogger.WmrLogger.WaitForDateTime"]/*'/> 
        public bool WaitForDateTime()
        {
            // Waits up to 30 seconds of wall-clock time for GSMTimeSync args to appear. It returns
            // true once they are present, and false if the deadline passes first.
            bool blnDateTimeReceived = false;
            DateTime dtTimeout = DateTime.Now.AddSeconds(30);
            // The check runs again at once on each pass, with no pause between checks.
            while(!blnDateTimeReceived && DateTime.Now < dtTimeout)
            {
                // The args are never cleared here, so args left from an earlier GSMTimeSync reply
                // satisfy the check straight away.
                GSMTimeSyncResponseEventArgs args = GetWmrResponse(WmrCommandFlags.GSMTimeSync).LastResponseEventArgs as GSMTimeSyncResponseEventArgs;
                if(args != null)
                {
                    blnDateTimeReceived = true;
                    // After the args are found there is a 200 ms pause before returning.
                    Thread.Sleep(200);
                    break;
                }
            }

            return blnDateTimeReceived;
        }
        #endregion

        #region Public Download Methods

        /// <include file='uldoc.xml' path='doc/members/member[@name="M:WmrLogger.WmrLogger.GetFlowIndex(System.String)"]/*'/> 
        public long GetFlowIndex(string a_strChannelIndex)
        {
            // Queries the logger for a channel's total volume. It returns 0 when the channel is
            // not recognised.
            long lngFlowIndex = 0;
            
            // Channel names are matched case-sensitively here, unlike SetFlowIndex, so "a" matches
            // no case and 0 is returned.
            switch(a_strChannelIndex)
            {
                case "A":
                    // The cached args are cast directly. Args of another type throw
                    // InvalidCastException, and missing args throw NullReferenceException when
                    // TotalVolume is read.
                    if(SendCommand(GetLoggerCommandBuilder().QueryFlowIndexACommand(), "TX: Requesting Flow Index A", WmrCommandFlags.ReadFlowIndexA))
                        lngFlowIndex = ((FlowIndexResponseEventArgs)GetWmrResponse(WmrCommandFlags.ReadFlowIndexA).LastResponseEventArgs).TotalVolume;
                    break;
                case "B":
                    if(SendCommand(GetLoggerCommandBuilder().QueryFlowIndexBCommand(), "TX: Requesting Flow Index B", WmrCommandFlags.ReadFlowIndexB))
                            lngFlowIndex = ((FlowIndexResponseEventArgs)GetWmrResponse(WmrCommandFlags.ReadFlowIndexB).LastResponseEventArgs).TotalVolume;
                    break;
            }
            return lngFlowIndex;
        }

        /// <include file='uldoc.xml' path='doc/members/member[@name="M:WmrLogger.WmrLogger.DownloadFloatingPointData(System.String,System.DateTime,System.DateTime,System.Collections.ArrayList@)"]/*'/> 
        public bool DownloadFloatingPointData(string a_strChannelIndex, DateTime a_objStartDate, DateTime a_objEndDate, out ArrayList a_DataBlock)
	    {
		    // The out list is set to an empty ArrayList before anything else, so a false return
		    // hands the caller an empty list rather than null.
		    a_DataBlock = new ArrayList();
		    try
		    {
			    // The builder forms the download command from the channel and the date range. The
			    // wait uses the DownloadData flag, which SendCommand sends with false as the base
			    // call's last argument.
			    if(SendCommand(GetLoggerCommandBuilder().SetDownloadData(a_strChannelIndex,a_objStartDate,a_objEndDate), "TX: Downloading floating point data", WmrCommandFlags.DownloadData))
			    {
                    // On success the caller gets the DataBlock list from the last DownloadData
                    // reply, replacing the empty list.
                    a_DataBlock = ((DownloadDataResponseEventArgs)GetWmrResponse(WmrCommandFlags.DownloadData).LastResponseEventArgs).DataBlock;
                    return true;
			    }
			    else
				    return false;
		    }
		    catch (Exception err)
		    {
			    // Exceptions whose message contains "ERR:20" are rewrapped as
			    // TextLoggerResponseException, keeping the original as the inner exception. All
			    // others are rethrown unchanged with their stack trace.
			    if (err.Message.IndexOf("ERR:20") >= 0)
			    {
				    throw new Text.TextLoggerResponseException(err.Message, err);
			    }
			    else
				    throw;
		    }
	    }

        /// <include file='uldoc.xml' path='doc/members/member[@name="M:WmrLogger.WmrLogger.GetBasicOperatingParameters(Valmebex.Logger.XiLog.Wmr.BasicOperatingParametersResponseEventArgs@)"]/*'/> 
        public void GetBasicOperatingParameters(out BasicOperatingParametersResponseEventArgs a_objOperatingParametersEventArgs)
        {
            // Sends the query and returns the cached args, or null when the send reports failure.
            // The as-cast also gives null if the cached args are of another type.
            if(SendCommand(GetLoggerCommandBuilder().QueryBasicOperatingParametersCommand(), "TX: Requesting Basic Operating Parameters", WmrCommandFlags.ReadOperatingParams))
                a_objOperatingParametersEventArgs = GetWmrResponse(WmrCommandFlags.ReadOperatingParams).LastResponseEventArgs as BasicOperatingParametersResponseEventArgs;
            else
                a_objOperatingParametersEventArgs = null;
        }

        /// <include file='uldoc.xml' path='doc/members/member[@name="M:WmrLogger.WmrLogger.GetBasicOperatingParameters(System.String@,System.String@,System.String@,System.String@,System.String@,System.String@,System.Int32@)"]/*'/> 
        public void GetBasicOperatingParameters(out string a_strSiteNameA, out string a_strMeterNoA, out string a_strSiteNameB, out string a_strMeterNoB,
                                                out string a_strHostNumber, out string a_strMobileNumber, out int a_intCredit)
        {
            // Flattens the operating parameters into separate out values, using the args-returning
            // overload above.
            BasicOperatingParametersResponseEventArgs objOperatingParameters = null;
            GetBasicOperatingParameters(out objOperatingParameters);
            // A null result, from a failed send or a missing reply, takes the else branch.
            if(objOperatingParameters != null)
            {
                a_strSiteNameA = objOperatingParameters.SiteNameA;
                a_strMeterNoA = objOperatingParameters.MeterNumberA;
                a_strSiteNameB = objOperatingParameters.SiteNameB;
                a_strMeterNoB = objOperatingParameters.MeterNumberB;
                a_strHostNumber = objOperatingParameters.HostNumber;
                a_strMobileNumber = objOperatingParameters.MobileNumber;
                a_intCredit = objOperatingParameters.Credit;
            }
            else
            {
                // Every out value falls back to an empty string, and the credit falls back to 0.
                a_strSiteNameA = "";
                a_strMeterNoA = "";
                a_strSiteNameB = "";
                a_strMeterNoB = "";
                a_strHostNumber = "";
                a_strMobileNumber = "";
                a_intCredit = 0;
            }
        }

        /// <include file='uldoc.xml' path='doc/members/member[@name="M:WmrLogger.WmrLogger.GetTestMessageDetails"]/*'/> 
        public WmrMessageResponseEventArgs GetTestMessageDetails()
        {
            // Returns null when the send reports failure. Otherwise it returns the as-cast of the
            // cached ForceTestMessage args, which can also be null.
            WmrMessageResponseEventArgs objEventArgs = null;
            if(SendCommand(GetLoggerCommandBuilder().QueryTestMessageCommand(), "TX: Requesting Test Message", WmrCommandFlags.ForceTestMessage))
            {
                objEventArgs = GetWmrResponse(WmrCommandFlags.ForceTestMessage).LastResponseEventArgs as WmrMessageResponseEventArgs;
            }
            return objEventArgs;
        }

        /// <include file='uldoc.xml' path='doc/members/member[@name="M:WmrLogger.WmrLogger.GetChannelConfigurationDigital(Valmebex.Logger.XiLog.Wmr.ChannelConfigurationDigitalResponseEventArgs@)"]/*'/> 
        public void GetChannelConfigurationDigital(out ChannelConfigurationDigitalResponseEventArgs a_objChannelConfigurationDigitalResponseEventArgs)
        {
            // Same pattern for the digital channel configuration: the out value is null on a
            // failed send or when the cached args are of another type.
            if(SendCommand(GetLoggerCommandBuilder().QueryChannelConfigurationDigital(), "TX: Requesting Channel Confuration Digital Message", WmrCommandFlags.ChannelConfigurationDigital))
            {
                a_objChannelConfigurationDigitalResponseEventArgs = GetWmrResponse(WmrCommandFlags.ChannelConfigurationDigital).LastResponseEventArgs as ChannelConfigurationDigitalResponseEventArgs;
            }
            else
            {
                a_objChannelConfigurationDigitalResponseEventArgs = null;
            }
        }

        /// <include file='uldoc.xml' path='doc/members/member[@name="M:WmrLogger.WmrLogger.GetAutoTimeSync"]/*'/> 
        public GSMTimeSyncResponseEventArgs GetAutoTimeSync()
        {
            // Queries the auto time sync setting. The result is null unless the send succeeds and
            // the cached GSMTimeSync args are of the expected type.
            GSMTimeSyncResponseEventArgs objEventArgs = null;
            if(SendCommand(GetLoggerCommandBuilder().GetAutoTimeDateSynch(), "TX: Getting Auto Time and Date Synchronisation", WmrCommandFlags.GSMTimeSync))
                objEventArgs = GetWmrResponse(WmrCommandFlags.GSMTimeSync).LastResponseEventArgs as GSMTimeSyncResponseEventArgs;
            return objEventArgs;
        }

        /// <include file='uldoc.xml' path='doc/members/member[@name="M:WmrLogger.WmrLogger.GetMessageTransmitTime(System.TimeSpan@,System.Int32@,System.Int32@)"]/*'/> 
        public void GetMessageTransmitTime(out TimeSpan tsTransmitTime, out int intPeriod, out int intDay)
        {
            // Uses the two-argument SendCommand that takes a Text.TextLoggerCommandFlags, not this
            // class's retrying three-argument overload, so no retry or prompt happens here.
            if(SendCommand(GetLoggerCommandBuilder().QueryMessageTransmitTimeCommand(), Text.TextLoggerCommandFlags.WmrMessageTransmitTime))
            {
                MessageTransmitTimeResponseEventArgs objEventArgs = GetWmrResponse(WmrCommandFlags.MessageTransmitTime).LastResponseEventArgs as MessageTransmitTimeResponseEventArgs;
                // The reply time is expected as hours and minutes separated by a colon. "06:45"
                // gives a TimeSpan of 6 hours 45 minutes, while text without a colon or with
                // non-numbers throws.
                string[] timestr = objEventArgs.Time.Split(':');
                tsTransmitTime = new TimeSpan(Convert.ToInt32(timestr[0]), Convert.ToInt32(timestr[1]), 0);
                intPeriod = Convert.ToInt32(objEventArgs.Period);
                intDay = Convert.ToInt32(objEventArgs.Day);
            }
            else
            {
                // TimeSpan.MaxValue is returned in place of a time when the send fails, with
                // period and day set to 0.
                tsTransmitTime = TimeSpan.MaxValue;
                intPeriod = 0;
                intDay = 0;
            }
        }

        /// <include file='uldoc.xml' path='doc/members/member[@name="M:WmrLogger.WmrLogger.GetDigitalEventTriggers(Valmebex.Logger.XiLog.Wmr.DigitalEventTriggerResponseEventArgs@)"]/*'/> 
        public void GetDigitalEventTriggers(out DigitalEventTriggerResponseEventArgs a_objEventTriggers)
        {
            // Same two-argument SendCommand as GetMessageTransmitTime. The out value is null on
            // failure or when the cached args are of another type.
            if(SendCommand(GetLoggerCommandBuilder().QueryDigitalEventTriggerCommand(), Text.TextLoggerCommandFlags.WmrDigitalEventTrigger))
            {
                a_objEventTriggers = GetWmrResponse(WmrCommandFlags.DigitalEventTrigger).LastResponseEventArgs as DigitalEventTriggerResponseEventArgs;
            }
            else
            {
                a_objEventTriggers = null;
            }
        }

        /// <summary>
        /// Writes the alarm trigger and three 16-character alarm texts to the logger's EE memory,
        /// then resets the logger if every write succeeded. secondsLeft comes from ResetLogger, or
        /// is 0 when a write failed and no reset was done.
        /// </summary>
        internal bool SetAlarmDetailsParameters(Valmebex.Logger.XiLog.Wmr.DB.XiLogWMRLoggerConfig a_objWmrLoggerConfig, out int secondsLeft)
        {
            bool success = true;

            // The non-short-circuit &= runs all four writes even after one fails, so later fields
            // are still written and success only records that something failed.
            success &= WriteEEByte(Text.LoggerEEMemoryLocations.WMREE123_AlarmTrigger, a_objWmrLoggerConfig.CableCutAlarmTrigger);
            // Each text field is written with a length of 16, the same length GetAlarmDetails
            // reads back.
            success &= WriteEEString(Text.LoggerEEMemoryLocations.WMREE179_CableCutAlarmText, 16, a_objWmrLoggerConfig.CableCutAlarmText);
            success &= WriteEEString(Text.LoggerEEMemoryLocations.WMREE187_DoorAlarmText, 16, a_objWmrLoggerConfig.DoorAlarmText);
            success &= WriteEEString(Text.LoggerEEMemoryLocations.WMREE211_CommAlarmText, 16, a_objWmrLoggerConfig.CommisionModeAlarmText);

            // The reset happens only after all four writes succeed, so a failed write never
            // triggers it.
            if (success)
                this.ResetLogger(out secondsLeft);
            else
                secondsLeft = 0;

            return success;
        }

        /// <summary>
        /// Reads back the same four EE locations that SetAlarmDetailsParameters writes, and stores
        /// the values on the passed config.
        /// </summary>
        internal void GetAlarmDetails(ref Valmebex.Logger.XiLog.Wmr.DB.XiLogWMRLoggerConfig objWMRConfig)
        {
            // The trigger is read as a single byte, and each text is read with a length of 16 to
            // match the writes.
            objWMRConfig.CableCutAlarmTrigger = base.ReadEEByte(Text.LoggerEEMemoryLocations.WMREE123_AlarmTrigger);
            objWMRConfig.CableCutAlarmText = base.ReadEEString(Text.LoggerEEMemoryLocations.WMREE179_CableCutAlarmText, 16);
            objWMRConfig.DoorAlarmText = base.ReadEEString(Text.LoggerEEMemoryLocations.WMREE187_DoorAlarmText, 16);
            objWMRConfig.CommisionModeAlarmText = base.ReadEEString(Text.LoggerEEMemoryLocations.WMREE211_CommAlarmText, 16);
        }

        #endregion
    }
}
