/*
 * Moves configuration and logged flow data between a two-channel WMR logger and the application's
 * store, and reports progress through one event. ProgramWmr sends a configuration to the logger,
 * over a serial link or as queued remote messages. ReadWMRConfig builds a configuration from a
 * connected logger, and ReadBackWMRLocal reuses it to save that configuration and then download
 * day blocks for channel A and, when both sensors are fitted, channel B. Each downloaded day is
 * saved as three records: 15-minute average flows, the meter index total and the daily minimum.
 * Those records go either straight to a remote database or through a host command that takes the
 * record plus the main site name. The static helpers build the same kinds of records from SMS
 * message values and need no instance.
 */
namespace Valmebex.Logger.XiLog.Wmr
{
	using System;
	using System.Collections;
    using System.Reflection;
	using System.Resources;
    using System.Windows.Forms;
	using PrimeWorks.CommonData;
	using DalleRex.CommonData;
	using PrimeWorks.CommonLib;
	using PrimeWorks.PlugIn;
	using System.Xml;
    using PrimeWorks.DataBaseLibrary;
	using Valmebex.Logger.Text;
    using Valmebex.Logger.XiLog.Wmr.DB;

    /// <summary>
    /// Each instance is tied to one plug-in, one host and at most one database handle chosen at
    /// construction, and the long operations report through ProgressBarUpdate while the
    /// ProgressFinished flag is down.
    /// </summary>
    public class WmrDataManager
	{
        /// <summary>
        /// Lets callers poll whether a long operation has ended; ProgramWmr and ReadWMRConfig lower
        /// the flag, and the finally blocks of ProgramWmr, ReadBackWMRLocal and ReadWMRConfig (only
        /// when it is called with a_blnOnlyReadConfig true) raise it again.
        /// </summary>
        public bool ProgressFinished
        {
            get { return m_blnFinished; }
            set { m_blnFinished = value; }
        }
		/// <summary>
		/// Starts as true so that a manager on which nothing has run yet reads as finished.
		/// </summary>
		private bool m_blnFinished = true;
		
		/// <summary>
		/// Public static fields rather than constants, so any code can reassign them, and
		/// CreatWMRLoggerConfig copies whatever they hold at that moment into each new default
		/// configuration; both hold the same text.
		/// </summary>
		public static string WMR_ID = "XiLog.WMR";		
		public static string WMR_NAME = "XiLog.WMR";

        /// <summary>
        /// Every user-facing string in this class is looked up by key in the "WmrLogger.Language"
        /// resources embedded in the executing assembly, using the current UI culture.
        /// </summary>
        private static ResourceManager resourceManager = new ResourceManager("WmrLogger.Language",Assembly.GetExecutingAssembly());
		
		private IPlugBI m_objSourcePlugIn;
		private IHostBI m_objHost;

        /// <summary>
        /// The constructor sets at most one of these two handles; when both stay null, SaveConfig
        /// returns false and SaveLoggingFunction falls back to the host command.
        /// </summary>
        private DataBase m_xmlDatabase; //if we are a local db
        private IRemoteDatabaseServer m_IRemoteDatabase; //if we are a remote comms db

        public delegate void ProgressBarUpdateEventHandler(object sender, ProgressBarUpdateEventArgs e);
        /// <summary>
        /// Each progress helper below raises this event only when it has at least one subscriber,
        /// and every value is passed as a string in the event arguments, so handlers must parse
        /// numbers back.
        /// </summary>
        public event ProgressBarUpdateEventHandler ProgressBarUpdate;

        /// <summary>
        /// The database argument is tested by runtime type, and the local DataBase check comes
        /// first; an object of neither type leaves both handles null and is not an error here.
        /// </summary>
        public WmrDataManager(IPlugBI a_objSourcePlugIn, IHostBI a_objHostBI, object a_objDatabase)
        {
            m_objSourcePlugIn = a_objSourcePlugIn;
            m_objHost = a_objHostBI;

            //first try a local db
            if (a_objDatabase is DataBase)
            {
                m_xmlDatabase = (DataBase)a_objDatabase;
            }
            //otherwise try a remote
            else if (a_objDatabase is IRemoteDatabaseServer)
            {
                m_IRemoteDatabase = ((IRemoteDatabaseServer)a_objDatabase);
            }
        }

        /// <summary>
        /// Asks subscribers to advance the bar by one step; the step size itself is left to the
        /// handler, and the "1" is only passed along as the text.
        /// </summary>
        private void IncrementBar()
        {
            if (ProgressBarUpdate != null)
            {
                ProgressBarUpdate(this, new ProgressBarUpdateEventArgs(enProgressType.PROGRESS_PERFORMSTEP, "1"));
            }
        }
        /// <summary>
        /// The value is sent as its decimal string, so SetValue(30) arrives as "30" with the
        /// set-value progress type.
        /// </summary>
        private void SetValue(int a_intValue)
        {
            if (ProgressBarUpdate != null)
            {
                ProgressBarUpdate(this, new ProgressBarUpdateEventArgs(enProgressType.PROGRESS_SETVALUE, a_intValue.ToString()));
            }
        }
        /// <summary>
        /// Sets the step count the bar should reach; ProgramWmr uses 15, ReadWMRConfig 21, and
        /// ReadBackWMRLocal resets it per channel.
        /// </summary>
        private void SetMaximum(int a_intMax)
        {
            if (ProgressBarUpdate != null)
            {
                ProgressBarUpdate(this, new ProgressBarUpdateEventArgs(enProgressType.PROGRESS_SETMAX, a_intMax.ToString()));
            }
        }

        /// <summary>
        /// Passes already localised text or an empty string, which the read and program methods use
        /// to blank the label when they finish.
        /// </summary>
        private void SetText(string a_strText)
        {
            if (ProgressBarUpdate != null)
            {
                ProgressBarUpdate(this, new ProgressBarUpdateEventArgs(enProgressType.PROGRESS_SETTEXT, a_strText));
            }
        }

        /// <summary>
        /// Sends the clear progress type with empty text; ProgramWmr and ReadWMRConfig call it in
        /// their finally blocks.
        /// </summary>
        private void Clear()
        {
            if (ProgressBarUpdate != null)
            {
                ProgressBarUpdate(this, new ProgressBarUpdateEventArgs(enProgressType.PROGRESS_CLEAR, ""));
            }
        }

        /// <summary>
        /// Copies the identity of the connected logger (serial number, software and hardware
        /// versions, description and family) onto the configuration so the setup sent afterwards
        /// carries the values the device reported.
        /// </summary>
        private void SetConfigLoggerInformation(ref XiLogWMRLoggerConfig a_objWmrLoggerConfig, string a_strSerialNumber, string a_strSoftVer, string a_HardVer, string a_strLoggerDesc, string a_strFamilyName)
        {
            a_objWmrLoggerConfig.SerialNumber = a_strSerialNumber;
            a_objWmrLoggerConfig.SoftwareVersion = a_strSoftVer;
            a_objWmrLoggerConfig.HardwareVersion = a_HardVer;
            a_objWmrLoggerConfig.LoggerDescription = a_strLoggerDesc;
            a_objWmrLoggerConfig.LoggerFamily = a_strFamilyName;
        }

        /// <summary>
        /// Works through the same seven setup items as the local path, in the same order, passing
        /// true as the remote flag to each setter; return values are not inspected, so every call
        /// is made regardless of earlier results.
        /// </summary>
        private void ProgramWmrRemote(WmrLogger a_objWmrLogger, XiLogWMRLoggerConfig a_objWmrLoggerConfig)
        {
            IncrementBar();
            SetText(resourceManager.GetString("srSendingSetup"));
            a_objWmrLogger.SetBasicOperatingParameters(a_objWmrLoggerConfig, true);
            IncrementBar();
            SetText(resourceManager.GetString("srSendingCCD"));
            a_objWmrLogger.SetChannelConfigurationDigital(a_objWmrLoggerConfig, true);
            IncrementBar();
            IncrementBar();
            SetText(resourceManager.GetString("srSendingMTT"));
            a_objWmrLogger.SetMessageTransmitTime(a_objWmrLoggerConfig);
            IncrementBar();
            SetText(resourceManager.GetString("srSendingMRT"));
            // The flag is true only for the Remote comms type, although ProgramWmr sends every
            // non-Local comms type down this path.
            a_objWmrLogger.SetMessageReceiveTime(a_objWmrLoggerConfig, a_objWmrLogger.CommsType == CommsType.Remote);

            IncrementBar();
            SetText(resourceManager.GetString("srSendingETD"));
            a_objWmrLogger.SetDigitalEventTriggers(a_objWmrLoggerConfig, true);
            IncrementBar();
            SetText(resourceManager.GetString("srSendingFlowIndex"));
            a_objWmrLogger.SetFlowIndex("A", a_objWmrLoggerConfig, true);
            IncrementBar();
            a_objWmrLogger.SetFlowIndex("B", a_objWmrLoggerConfig, true);
            IncrementBar();
            IncrementBar();
            IncrementBar();
        }
        /// <summary>
        /// Runs with the logger already connected by ProgramWmr, sends each setup item and throws
        /// the localised failure text as soon as any checked setter returns false, so later items
        /// are not sent after a failure.
        /// </summary>
        private void ProgramWmrLocal(WmrLogger a_objWmrLogger, XiLogWMRLoggerConfig a_objWmrLoggerConfig, int a_intGMToffset)
        {
            IncrementBar();

            //do we need to disable alarms first?
            if (a_objWmrLoggerConfig.IsVersion2_11orGreater() && a_objWmrLoggerConfig.ChangeAlarmValue)
            {
                SetText(resourceManager.GetString("srSendingAlarmDetails"));
                SetText(resourceManager.GetString("srWaitingForResetLogger"));

                int intPeriod;
                // On success the logger returns, in seconds, how long its reset takes, and that
                // figure sets the earliest time for the first probe.
                if (!a_objWmrLogger.SetAlarmDetailsParameters(a_objWmrLoggerConfig, out intPeriod))
                {
                    throw new Exception(resourceManager.GetString("srFailedToSend"));
                }

                //wait for the required amount of time before attempting connection
                DateTime dtResetPeriod = DateTime.Now.AddSeconds(intPeriod);
                
                //wait whilst alarms are cleared
                bool blnAvailable = false;
                int iCount = 0;
                // Before the deadline the loop keeps checking the clock; after it, each probe that
                // yields no information counts as one attempt, and ten such attempts end the loop,
                // after which the code below throws.
                while (!blnAvailable && iCount < 10)
                {
                    if (DateTime.Now > dtResetPeriod)
                    {
                        //try talking to the logger to see if it responds
                        LoggerInformationResponseEventArgs objInfo;
                        a_objWmrLogger.GetLoggerInformation(out objInfo);
                        if (objInfo != null)
                        {
                            blnAvailable = true;
                        }
                        //some exceptions can be ignored whilst it performs the reset
                        else
                        {
                            iCount++;
                        }
                    }
                }

                if (!blnAvailable)
                {
                    throw new Exception(resourceManager.GetString("srFailedToSend"));
                }
            }

            // Done after any reset so that the identity copied into the configuration is the one
            // the logger reports now.
            SetConfigLoggerInformation(ref a_objWmrLoggerConfig, a_objWmrLogger.SerialNumber, a_objWmrLogger.SoftwareVersion, a_objWmrLogger.HardwareVersion, a_objWmrLogger.LoggerDescription, a_objWmrLogger.LoggerFamilyName);
            IncrementBar();
            SetText(resourceManager.GetString("srSendingSetup"));
            // False is the remote flag here, so this setter sends directly to the connected
            // logger.
            if (!a_objWmrLogger.SetBasicOperatingParameters(a_objWmrLoggerConfig, false))
            {
                throw new Exception(resourceManager.GetString("srFailedToSend"));
            }
            IncrementBar();
            SetText(resourceManager.GetString("srSendingCCD"));

            if (!a_objWmrLogger.SetChannelConfigurationDigital(a_objWmrLoggerConfig, false))
            {
                throw new Exception(resourceManager.GetString("srFailedToSend"));
            }
            IncrementBar();
            // Every local programming erases the data held in the logger at this point, so data
            // not yet read back is lost once this call has run.
            a_objWmrLogger.ClearLoggedData();
            IncrementBar();
            SetText(resourceManager.GetString("srSendingMTT"));

            // The transmit period stored as an int in the configuration is cast to the transmit
            // period enum, so stored values must match that enum's numbering.
            if (!a_objWmrLogger.SetMessageTransmitTime(a_objWmrLoggerConfig.MessageTransmitTime,
                (TransmitPeriod.MessageTransmitTimePeriod)a_objWmrLoggerConfig.Period, a_objWmrLoggerConfig.Day))
            {
                throw new Exception(resourceManager.GetString("srFailedToSend"));
            }
            IncrementBar();
            SetText(resourceManager.GetString("srSendingMRT"));
            // Only the hour and minute of the stored receive time are used; ReadWMRConfig stores
            // them on a fixed date, and this builds a time of day from them (for example 14:30
            // becomes a TimeSpan of 14 hours 30 minutes).
            TimeSpan tsPeriod = new TimeSpan(0, a_objWmrLoggerConfig.MessageReceiveTime.Hour, a_objWmrLoggerConfig.MessageReceiveTime.Minute, 0, 0);
            if (!a_objWmrLogger.SetMessageReceiveTime(tsPeriod, a_objWmrLoggerConfig.EnableSMSReceipt))
            {
                throw new Exception(resourceManager.GetString("srFailedToSend"));
            }
            IncrementBar();
            SetText(resourceManager.GetString("srSendingETD"));
            if (!a_objWmrLogger.SetDigitalEventTriggers(a_objWmrLoggerConfig, false))
            {
                throw new Exception(resourceManager.GetString("srFailedToSend"));
            }
            IncrementBar();
            SetText(resourceManager.GetString("srSendingFlowIndex"));
            if (!a_objWmrLogger.SetFlowIndex("A", a_objWmrLoggerConfig, false))
            {
                throw new Exception(resourceManager.GetString("srFailedToSend"));
            }
            IncrementBar();
            if (!a_objWmrLogger.SetFlowIndex("B", a_objWmrLoggerConfig, false))
            {
                throw new Exception(resourceManager.GetString("srFailedToSend"));
            }
            IncrementBar();

            //for the server only - start commissioning mode if requested
            SetText(resourceManager.GetString("srSendingLoggerTime"));
            // Applies the commissioning mode requested in the configuration; this and the
            // time-setting calls below are not checked for failure.
            a_objWmrLogger.SetCommissioningMode(a_objWmrLoggerConfig.CommissioningModeOn);

            IncrementBar();

            //for the server only - set logger time and date
            if (a_objWmrLoggerConfig.SyncGSM)
            {
                //start commissioning mode if required
                if (!a_objWmrLoggerConfig.CommissioningModeOn)
                {
                    a_objWmrLogger.SetCommissioningMode(true);
                }

                //make sure the logger time is set before enabling Auto time date
                a_objWmrLogger.SetLoggerDateTime(DateTime.Now);

                //pause between commands
                for (int i = 0; i < 100; i++)
                {
                    System.Threading.Thread.Sleep(100);
                }

                // When this returns false, neither the success nor the failure text is shown, and
                // the logger keeps the PC time set above.
                if (a_objWmrLogger.SetAutoTimeDateSynchronisation(a_objWmrLoggerConfig.SyncGSM, true, a_intGMToffset))
                {
                    SetText(resourceManager.GetString("srWaitingForDT"));
                    if (a_objWmrLogger.WaitForDateTime())
                    {
                        SetText(resourceManager.GetString("srGSMSyncComplete"));
                    }
                    else
                    {
                        SetText(resourceManager.GetString("srGSMSyncFailed"));

                        //ensure we disable the automatice timedate sync as it can cause errors
                        a_objWmrLogger.SetAutoTimeDateSynchronisation(false, false, a_intGMToffset);
                        a_objWmrLogger.SetLoggerDateTime(DateTime.Now);
                    }
                }
                //Stop commissioning mode if required
                if (!a_objWmrLoggerConfig.CommissioningModeOn)
                {
                    a_objWmrLogger.SetCommissioningMode(false);
                }
            }
            else
            {
                a_objWmrLogger.SetLoggerDateTime(DateTime.Now);
            }
            IncrementBar();
        }

        /// <summary>
        /// Reads the configuration first, which connects and disconnects, then reconnects to
        /// download data. a_blnReadAll walks backwards day by day from today until the logger stops
        /// returning data, while otherwise the chosen date range is walked forwards. The result is
        /// the outcome of saving the configuration, not of the download; download failures arrive
        /// as exceptions instead.
        /// </summary>
        public bool ReadBackWMRLocal(System.Windows.Forms.Form a_this, WmrLogger a_objWmrLogger, bool a_blnReadAll,
            DateTime a_dtStartDate, DateTime a_dtEndDate)
        {
            bool blnReturn = false;

            try
            {
                ArrayList arLoggingData;
                //Read Operating Configuration from Logger get the Logger from the Handle
                XiLogWMRLoggerConfig objWmrLoggerConfig = ReadWMRConfig(a_this, a_objWmrLogger, false);

                // ReadWMRConfig returns null for any logger that is not local, so for remote
                // loggers nothing is saved or downloaded and the method returns false after the
                // finally block disconnects.
                if (objWmrLoggerConfig != null)
                {
                    // save last configration with virtual site
                    blnReturn = SaveConfig(objWmrLoggerConfig, true);

                    // ReadWMRConfig disconnected in its own finally block, so a new connection is
                    // needed, made here without a parent form.
                    if (a_objWmrLogger.Connect(null, a_objWmrLogger.SerialPort.Settings.Port))
                    {
                        int intCount = 0;
                        DateTime dtStart = System.DateTime.Now;
                        DateTime dtEnd = System.DateTime.Now;

                        // The sensor type from the channel configuration decides the channels
                        // read: none skips all downloads, both adds channel B, and any other value
                        // reads channel A only.
                        WmrSensorType.SensorEnum eSensorType = (WmrSensorType.SensorEnum)objWmrLoggerConfig.SensorType;
                        
                        // This loop has no end date, and it stops only when an exception leaves
                        // it, either because a download returned false or because the logger
                        // reported an error.
                        if (a_blnReadAll)
                        {
                            DateTime dtCurrent = DateTime.Now;
                            DateTime dtMinimumStart = dtCurrent;       

                            if (eSensorType != WmrSensorType.SensorEnum.WMR_NONE)
                            {
                                // read all data from channel A
                                try
                                {
                                    SetValue(1);
                                    // 30 is a fixed scale for the open-ended read; the real number
                                    // of days is only known when the loop ends, and SetValue then
                                    // moves the bar to the count read.
                                    SetMaximum(30);
                                    SetText(resourceManager.GetString("srReadingChannelA"));
                                    IncrementBar();

                                    bool blnAgain = true;
                                    // Each successful day is saved as average flows, meter total
                                    // and daily minimum for the site, and then the date steps one
                                    // day back, so today is read first.
                                    while (blnAgain)
                                    {
                                        blnAgain = a_objWmrLogger.DownloadFloatingPointData("A", dtCurrent, dtCurrent, out arLoggingData);

                                        if (blnAgain)
                                        {
                                            IncrementBar();
                                            System.Threading.Thread.Sleep(100);
                                            intCount++;
                                            SaveLoggedData("A", arLoggingData, (DataUnitsEnum)objWmrLoggerConfig.FlowRateUnits,
                                                objWmrLoggerConfig.SiteName,
                                                objWmrLoggerConfig.SiteName);
                                            SaveMeterIndexTotal("A", arLoggingData,
                                                (DataUnitsEnum)objWmrLoggerConfig.FlowTotalUnits,
                                                objWmrLoggerConfig.SiteName,
                                                objWmrLoggerConfig.SiteName,
                                                m_objSourcePlugIn, m_objHost);
                                            SaveDailyMinimumValues("A", arLoggingData,
                                                (DataUnitsEnum)objWmrLoggerConfig.FlowRateUnits,
                                                objWmrLoggerConfig.SiteName,
                                                objWmrLoggerConfig.SiteName,
                                                m_objSourcePlugIn, m_objHost);

                                            dtCurrent = dtCurrent.AddDays(-1);
                                        }
                                        else
                                        {
                                            throw new TextLoggerException(string.Format("{0} {1}", "Download failed for ", dtCurrent.ToString("dd/MM/yy")));
                                        }
                                    }
                                }
                                catch (Exception z)
                                {
                                    // need to exit the loop since we have no more data to download
                                    if (z.Message.IndexOf("ERR:20") >= 0)
                                    {
                                        SetValue(intCount);
                                        if (intCount == 0)
                                        {
                                            ModelessMessageBox.Show(resourceManager.GetString("srNoLoggedData"));
                                        }
                                    }
                                    else
                                    {
                                        //pass on the exception for message handler
                                        throw new TextLoggerResponseException(z.Message, z);
                                    }
                                }

                                // read all data from channel B
                                if (eSensorType == WmrSensorType.SensorEnum.WMR_BOTH)
                                {
                                    try
                                    {
                                        // Channel B restarts from the same day channel A began
                                        // with, and its maximum is the number of days channel A read.
                                        dtCurrent = dtMinimumStart;
                                        SetValue(1);
                                        // If channel A read no days, channel B starts with a
                                        // maximum of zero.
                                        SetMaximum(intCount);
                                        intCount = 0;
                                        SetText(resourceManager.GetString("srReadingChannelB"));
                                        bool blnAgain = true;
                                        while (blnAgain)
                                        {
                                            blnAgain = a_objWmrLogger.DownloadFloatingPointData("B", dtCurrent, dtCurrent, out arLoggingData);

                                            if (blnAgain)
                                            {
                                                IncrementBar();
                                                System.Threading.Thread.Sleep(100);
                                                intCount++;
                                                // Channel B records are stored under the virtual
                                                // site name but sent with the main site name, so the
                                                // host files them under the same main site as
                                                // channel A.
                                                SaveLoggedData("B", arLoggingData,
                                                    (DataUnitsEnum)objWmrLoggerConfig.FlowRateUnits,
                                                    objWmrLoggerConfig.VirtualSiteName,
                                                    objWmrLoggerConfig.SiteName);
                                                SaveMeterIndexTotal("B", arLoggingData,
                                                    (DataUnitsEnum)objWmrLoggerConfig.FlowTotalUnits,
                                                    objWmrLoggerConfig.VirtualSiteName,
                                                    objWmrLoggerConfig.SiteName,
                                                    m_objSourcePlugIn, m_objHost);
                                                SaveDailyMinimumValues("B", arLoggingData,
                                                    (DataUnitsEnum)objWmrLoggerConfig.FlowRateUnits,
                                                    objWmrLoggerConfig.VirtualSiteName,
                                                    objWmrLoggerConfig.SiteName,
                                                    m_objSourcePlugIn, m_objHost);

                                                dtCurrent = dtCurrent.AddDays(-1);
                                            }
                                            else
                                            {
                                                throw new TextLoggerException(string.Format("{0} {1}", "Download failed for ", dtCurrent.ToString("dd/MM/yy")));
                                            }
                                        }

                                    }
                                    catch (Exception z)
                                    {
                                        // need to exit the loop since we have no more data to download
                                        if (z.Message.IndexOf("ERR:20") >= 0)
                                        {
                                            SetValue(intCount);
                                            if (intCount == 0)
                                            {
                                                ModelessMessageBox.Show(z.Message);
                                            }
                                        }
                                        else
                                        {
                                            //pass on the exception for message handler
                                            throw new TextLoggerResponseException(z.Message, z);
                                        }
                                    }
                                }
                                //must be at 100%
                                SetValue(intCount);
                                SetText("");
                            }
                        }
                        // user has selected dates
                        else
                        {
                            //start count from 0
                            intCount = 0;

                            // Both ends move one day later before reading, so selecting the 1st to
                            // the 3rd downloads the days stamped the 2nd to the 4th.
                            dtStart = a_dtStartDate.AddDays(1);
                            dtEnd = a_dtEndDate.AddDays(1);

                            DateTime dtCurrent = dtStart;
                            // Counts the days in the range plus one step for the increment before
                            // the loop: for the 1st to the 3rd, the difference is 2 and the
                            // maximum is 4. An end before the start is clamped to -1, giving a
                            // maximum of 1 and a loop that never runs.
                            int iDays = Math.Max((dtEnd.Date - dtStart.Date).Days, -1) + 2;

                            if (eSensorType != WmrSensorType.SensorEnum.WMR_NONE)
                            {
                                // read all selected from channel A
                                try
                                {
                                    SetValue(0);
                                    SetMaximum(iDays);
                                    IncrementBar();
                                    SetText(resourceManager.GetString("srReadingChannelA"));
                                    // Dates are compared without their time part, so both ends of
                                    // the range are read inclusively.
                                    while (dtCurrent.Date <= dtEnd.Date)
                                    {
                                        if (a_objWmrLogger.DownloadFloatingPointData("A", dtCurrent, dtCurrent, out arLoggingData))
                                        {
                                            IncrementBar();
                                            SaveLoggedData("A", arLoggingData, (DataUnitsEnum)objWmrLoggerConfig.FlowRateUnits,
                                                objWmrLoggerConfig.SiteName,
                                                objWmrLoggerConfig.SiteName);
                                            SaveMeterIndexTotal("A", arLoggingData,
                                                (DataUnitsEnum)objWmrLoggerConfig.FlowTotalUnits,
                                                objWmrLoggerConfig.SiteName,
                                                objWmrLoggerConfig.SiteName,
                                                m_objSourcePlugIn, m_objHost);
                                            SaveDailyMinimumValues("A", arLoggingData,
                                                (DataUnitsEnum)objWmrLoggerConfig.FlowRateUnits,
                                                objWmrLoggerConfig.SiteName,
                                                objWmrLoggerConfig.SiteName,
                                                m_objSourcePlugIn, m_objHost);
                                            intCount++;
                                        }
                                        else
                                        {
                                            throw new TextLoggerException(string.Format("{0} {1}", "Download failed for ", dtCurrent.ToString("dd/MM/yy")));
                                        }
                                        dtCurrent = dtCurrent.AddDays(1);
                                    }
                                    IncrementBar();
                                    System.Threading.Thread.Sleep(100);
                                }
                                catch (Exception z)
                                {
                                    // need to exit the loop since we have no more data to download
                                    if (z.Message.IndexOf(TextLoggerResponseException.GetLoggerErrorDescription(LoggerResponseError.NoLoggedData)) >= 0)
                                    {
                                        SetValue(intCount);
                                        if (intCount == 0)
                                        {
                                            ModelessMessageBox.Show(z.Message);
                                        }
                                    }
                                    else
                                    {
                                        //pass on the exception for message handler
                                        throw new TextLoggerResponseException(z.Message, z);
                                    }
                                }

                                // read all selected from channel B
                                if (eSensorType == WmrSensorType.SensorEnum.WMR_BOTH)
                                {
                                    try
                                    {
                                        intCount = 0;
                                        dtCurrent = dtStart;
                                        SetValue(0);
                                        SetMaximum(iDays);
                                        IncrementBar();
                                        SetText(resourceManager.GetString("srReadingChannelB"));
                                        while (dtCurrent.Date <= dtEnd.Date)
                                        {
                                            if (a_objWmrLogger.DownloadFloatingPointData("B", dtCurrent, dtCurrent, out arLoggingData))
                                            {
                                                IncrementBar();
                                                SaveLoggedData("B", arLoggingData,
                                                    (DataUnitsEnum)objWmrLoggerConfig.FlowRateUnits,
                                                    objWmrLoggerConfig.VirtualSiteName,
                                                    objWmrLoggerConfig.SiteName);
                                                SaveMeterIndexTotal("B", arLoggingData,
                                                    (DataUnitsEnum)objWmrLoggerConfig.FlowTotalUnits,
                                                    objWmrLoggerConfig.VirtualSiteName,
                                                    objWmrLoggerConfig.SiteName,
                                                    m_objSourcePlugIn, m_objHost);
                                                SaveDailyMinimumValues("B", arLoggingData,
                                                    (DataUnitsEnum)objWmrLoggerConfig.FlowRateUnits,
                                                    objWmrLoggerConfig.VirtualSiteName,
                                                    objWmrLoggerConfig.SiteName,
                                                    m_objSourcePlugIn, m_objHost);
                                                intCount++;
                                            }
                                            else
                                            {
                                                throw new TextLoggerException(string.Format("{0} {1}", "Download failed for ", dtCurrent.ToString("dd/MM/yy")));
                                            }

                                            dtCurrent = dtCurrent.AddDays(1);
                                        }
                                        IncrementBar();
                                        System.Threading.Thread.Sleep(100);

                                    }
                                    catch (Exception z)
                                    {
                                        // need to exit the loop since we have no more data to download
                                        if (z.Message.IndexOf(TextLoggerResponseException.GetLoggerErrorDescription(LoggerResponseError.NoLoggedData)) >= 0)
                                        {
                                            SetValue(intCount);
                                            if (intCount == 0)
                                            {
                                                ModelessMessageBox.Show(z.Message);
                                            }
                                        }
                                        else
                                        {
                                            //pass on the exception for message handler
                                            throw new TextLoggerResponseException(z.Message, z);
                                        }
                                    }
                                }
                            }
                        }
                        // Reached after both download branches finish without an exception and
                        // resets the bar before the finally block does the same.
                        SetValue(0);
                    }
                }
            }
            catch (Exception x)
            {
                blnReturn = false;
                throw x;
            }
            finally
            {
                // Runs on every exit, including the case where the reconnect was never made.
                a_objWmrLogger.Disconnect();

                System.Threading.Thread.Sleep(100);

                m_blnFinished = true;
                SetValue(0);
            }
            return blnReturn;
        }

        /// <summary>
        /// With a local database, the phone number kept for this site overwrites the one in the new
        /// configuration, because the logger cannot report it (ReadWMRConfig blanks it). The
        /// virtualSite flag is passed on to the local store only; the remote path sends the whole
        /// configuration as XML instead.
        /// </summary>
        private bool SaveConfig(XiLogWMRLoggerConfig WmrLoggerConfig, bool virtualSite)
        {            
            if (m_xmlDatabase != null)
            {
                // save Logger Serial Number with Wmr Logger Site Name
                PWObject objLogger = m_xmlDatabase.Manager.FindObject(WmrLoggerConfig.SiteName, ObjectType.WMRLOGGER, null, false);
                if (objLogger != null)
                {
                    // get exist Configration
                    XiLogWMRLoggerConfig objConfig = (XiLogWMRLoggerConfig)m_xmlDatabase.GetConfigData(objLogger, typeof(XiLogWMRLoggerConfig));
                    if (objConfig != null)
                    {
                        //save for ComLog
                        WmrLoggerConfig.PhoneNumber = objConfig.PhoneNumber;
                    }
                }
                // new (first time read), configration
                return m_xmlDatabase.SetConfigData(WmrLoggerConfig, virtualSite);
            }
            else if (m_IRemoteDatabase != null)
            {
                // The remote path skips the phone number merge and saves whatever the
                // configuration holds.
                XmlDocument xmlConfig = WmrLoggerConfig.CreateXmlDoc();
                return m_IRemoteDatabase.SaveSite(xmlConfig);
            }
            // Reached only when the constructor received neither database type.
            return false;
        }
        /// <summary>
        /// Asks the logger for an immediate transmission with no channel or date and returns its
        /// answer unchanged.
        /// </summary>
        public bool ReabackWmrImmediate(WmrLogger a_objWmrLogger)
        {
            return a_objWmrLogger.RequestImmediateTransmission();
        }
        /// <summary>
        /// Requests one transmission per day from a_dtStart to a_dtEnd inclusive, stopping at the
        /// first refusal. It returns true if at least one request was accepted, so reading the 1st
        /// to the 3rd makes three requests, and a start after the end makes none and returns false.
        /// </summary>
        public bool ReabackWmrRemote(WmrLogger a_objWmrLogger, string a_strChannel, DateTime a_dtStart,
            DateTime a_dtEnd)
        {
            bool blnReturn = false;

            DateTime dtCurrent = a_dtStart;
            DateTime dtEnd = a_dtEnd;
            while (dtCurrent.Date <= dtEnd.Date)
            {
                LanguageConversion objConversion = new LanguageConversion();
                // Each date is sent as "dd/MM/yy" using the date format from LanguageConversion,
                // so the separator follows that format, not the current thread culture.
                if (!a_objWmrLogger.RequestImmediateTransmission(a_strChannel, dtCurrent.ToString("dd/MM/yy", objConversion.DateTimeFormat)))
                {
                    break;
                }
                dtCurrent = dtCurrent.AddDays(1);
                blnReturn = true;
            }

            return blnReturn;
        }

        /// <summary>
        /// Raises the busy flag and connects only for local loggers, then sends the whole
        /// configuration and closes the link again. Failure is reported by exception: a failed
        /// connection throws the localised connection-failed text, and any send failure from the
        /// helper methods is thrown on. A normal return is therefore always true.
        /// </summary>
        public bool ProgramWmr(System.Windows.Forms.Form a_this, WmrLogger a_objWmrLogger, ref XiLogWMRLoggerConfig a_objWmrLoggerConfig, int a_intGMToffset)
        {
            m_blnFinished = false;
            bool blnReturn = false;
            try
            {
                SetMaximum(15);
                SetValue(0);
                SetText(resourceManager.GetString("srConnecting"));

                // Only local loggers need a serial connection; the port comes from the logger's
                // own serial settings and the form is passed to Connect.
                if (a_objWmrLogger.CommsType == CommsType.Local)
                {
                    blnReturn = a_objWmrLogger.Connect(a_this, a_objWmrLogger.SerialPort.Settings.Port);
                }
                else
                {
                    // Remote loggers are not contacted here, so the send path is entered without
                    // checking that the logger can be reached.
                    blnReturn = true;
                }
                if (blnReturn)
                {
                    IncrementBar();
                    SetText(resourceManager.GetString("srCalcCommandsToSend"));

                    //Program the WMR. Just send all setup items 
                    if (a_objWmrLogger.CommsType == CommsType.Local)
                    {
                        ProgramWmrLocal(a_objWmrLogger, a_objWmrLoggerConfig, a_intGMToffset);
                    }
                    else
                    {
                        ProgramWmrRemote(a_objWmrLogger, a_objWmrLoggerConfig);
                    }
                }
                else
                {
                    throw new Exception(resourceManager.GetString("srConnectionFailed"));
                }
            }
            catch (Exception x)
            {
                throw x;
            }
            finally
            {
                //close communications
                if (a_objWmrLogger.CommsType == CommsType.Local)
                {
                    a_objWmrLogger.Disconnect();
                }

                //clear the progress bar
                Clear();
                SetText("");

                System.Threading.Thread.Sleep(100);

                m_blnFinished = true;
                SetValue(0);
            }

            return blnReturn;
        }

        /// <summary>
        /// Builds a fresh default configuration and fills it from a local logger item by item,
        /// returning it with two channels and three logging functions on each. For any non-local
        /// logger it returns null without contacting the device, leaving the finished flag lowered.
        /// When a_blnOnlyReadConfig is false the flag is left down and the bar is not cleared, so
        /// ReadBackWMRLocal can continue on the same progress display.
        /// </summary>
        public XiLogWMRLoggerConfig ReadWMRConfig(System.Windows.Forms.Form a_this, WmrLogger a_objWmrLogger, bool a_blnOnlyReadConfig)
        {
            m_blnFinished = false;
            TimeSpan tsTime;
            bool blnFlag;
            int intPeriod, intDay;
            string strSiteNameMainChannel = "";
            string strMeterNumberA = "", strHostNumber = "", strMeterNumberB = "", strAlarmNumber = "";
            string strSiteNameVirtual = "";
            int intCredit = 0;

            //can only read full config when it is local
            if (a_objWmrLogger.CommsType == CommsType.Local)
            {
                try
                {
                    // 21 is the bar maximum; the reads below make 19 increments, or 20 when the
                    // version branch at the end runs.
                    SetMaximum(21);
                    SetValue(0);
                    SetText("Connecting...");

                    XiLogWMRLoggerConfig objWmrLoggerConfig = null;
                    // Starts from the default two-channel configuration, so Channels[0] is channel
                    // A and Channels[1] is channel B in all the casts below.
                    CreatWMRLoggerConfig(ref objWmrLoggerConfig);
                    IncrementBar();

                    // The identity values below are read from properties of the logger object once
                    // the connection has been made.
                    if (a_objWmrLogger.Connect(a_this, a_objWmrLogger.SerialPort.Settings.Port))
                    {
                        SetText(resourceManager.GetString("srReadConfig"));

                        IncrementBar();
                        //get the HW, Serial and Soft Version then create the Logger and add HW v, Soft v, Channel A and B
                        objWmrLoggerConfig.HardwareVersion = a_objWmrLogger.HardwareVersion;
                        objWmrLoggerConfig.SoftwareVersion = a_objWmrLogger.SoftwareVersion;
                        objWmrLoggerConfig.SerialNumber = a_objWmrLogger.SerialNumber;
                        objWmrLoggerConfig.LoggerDescription = a_objWmrLogger.LoggerDescription;
                        objWmrLoggerConfig.LoggerFamily = a_objWmrLogger.LoggerFamilyName;
                        IncrementBar();
                        //OperatingConfiguration
                        a_objWmrLogger.GetBasicOperatingParameters(
                            out strSiteNameMainChannel,
                            out strMeterNumberA,
                            out strSiteNameVirtual,
                            out strMeterNumberB,
                            out strHostNumber,
                            out strAlarmNumber,
                            out intCredit);
                        IncrementBar();
                        objWmrLoggerConfig.HostNumber = strHostNumber;
                        objWmrLoggerConfig.AlarmNumber = strAlarmNumber;
                        objWmrLoggerConfig.PhoneNumber = ""; // PhoneNumber can not get from logger
                        IncrementBar();
                        //ChannelConfigDigital
                        ChannelConfigurationDigitalResponseEventArgs objChannelConfigurationDigital;
                        a_objWmrLogger.GetChannelConfigurationDigital(out objChannelConfigurationDigital);
                        IncrementBar();
                        objWmrLoggerConfig.FlowTotalUnits = objChannelConfigurationDigital.FlowTotalUnits;
                        objWmrLoggerConfig.SMSReportFlag = objChannelConfigurationDigital.SMSReportFlag;
                        // The window arrives in a form that Convert.ToDateTime parses, so a value
                        // it cannot parse ends the read with a FormatException, which is rewrapped
                        // by the catch below.
                        objWmrLoggerConfig.MinFlowRateWindow = Convert.ToDateTime(objChannelConfigurationDigital.MinFlowRateWindow);
                        objWmrLoggerConfig.ReportType = objChannelConfigurationDigital.ReportType;
                        objWmrLoggerConfig.FlowRateUnits = objChannelConfigurationDigital.FlowRateUnits;
                        objWmrLoggerConfig.SensorType = objChannelConfigurationDigital.SensorType;
                        IncrementBar();
                        //Logger Configuration
                        objWmrLoggerConfig.SiteName = strSiteNameMainChannel;
                        objWmrLoggerConfig.MeterNumberA = strMeterNumberA;

                        objWmrLoggerConfig.VirtualSiteName = strSiteNameVirtual;

                        // The virtual site flag is set only when the sensor type is both channels.
                        objWmrLoggerConfig.HasVirtualSite = (objChannelConfigurationDigital.SensorType == (int)WmrSensorType.SensorEnum.WMR_BOTH);
                        objWmrLoggerConfig.MeterNumberB = strMeterNumberB;

                        IncrementBar();
                        IncrementBar();
                        //Channel Configuration
                        ((XiLogWMRChannelConfig)objWmrLoggerConfig.Channels[0]).PIR = objChannelConfigurationDigital.PIR_A;
                        ((XiLogWMRChannelConfig)objWmrLoggerConfig.Channels[1]).PIR = objChannelConfigurationDigital.PIR_B;
                        ((XiLogWMRChannelConfig)objWmrLoggerConfig.Channels[0]).FlashFire = objChannelConfigurationDigital.FlashFire_A;
                        ((XiLogWMRChannelConfig)objWmrLoggerConfig.Channels[1]).FlashFire = objChannelConfigurationDigital.FlashFire_B;
                        ((XiLogWMRChannelConfig)objWmrLoggerConfig.Channels[0]).FRM = objChannelConfigurationDigital.FRM_A;
                        ((XiLogWMRChannelConfig)objWmrLoggerConfig.Channels[1]).FRM = objChannelConfigurationDigital.FRM_B;

                        ((XiLogWMRChannelConfig)objWmrLoggerConfig.Channels[0]).MeterFlowIndex = a_objWmrLogger.GetFlowIndex("A");
                        ((XiLogWMRChannelConfig)objWmrLoggerConfig.Channels[1]).MeterFlowIndex = a_objWmrLogger.GetFlowIndex("B");
                        IncrementBar();
                        //times
                        a_objWmrLogger.GetMessageReceiveTime(out tsTime, out blnFlag);
                        IncrementBar();
                        // Only the hour and minute carry information; the date is fixed at 1
                        // January 3000 so that ProgramWmrLocal can rebuild a time of day from Hour
                        // and Minute.
                        objWmrLoggerConfig.MessageReceiveTime = new DateTime(3000, 1, 1, tsTime.Hours, tsTime.Minutes, 0, 0);
                        objWmrLoggerConfig.EnableSMSReceipt = blnFlag;

                        IncrementBar();
                        a_objWmrLogger.GetMessageTransmitTime(out tsTime, out intPeriod, out intDay);
                        IncrementBar();
                        objWmrLoggerConfig.MessageTransmitTime = new DateTime(3000, 1, 1, tsTime.Hours, tsTime.Minutes, 0, 0);
                        objWmrLoggerConfig.Period = intPeriod;
                        objWmrLoggerConfig.Day = intDay;
                        IncrementBar();
                        //Alarms
                        DigitalEventTriggerResponseEventArgs objWMRDigital;
                        a_objWmrLogger.GetDigitalEventTriggers(out objWMRDigital);
                        IncrementBar();

                        objWmrLoggerConfig.HighAlarmA = objWMRDigital.HighThresholdA;
                        objWmrLoggerConfig.LowAlarmA = objWMRDigital.LowThresholdA;
                        objWmrLoggerConfig.HighAlarmB = objWMRDigital.HighThresholdB;
                        objWmrLoggerConfig.LowAlarmB = objWMRDigital.LowThresholdB;

                        objWmrLoggerConfig.EnableHighAlarmA = objWMRDigital.HighAEnabled;
                        objWmrLoggerConfig.EnableLowAlarmA = objWMRDigital.LowAEnabled;
                        objWmrLoggerConfig.EnableHighAlarmB = objWMRDigital.HighBEnabled;
                        objWmrLoggerConfig.EnableLowAlarmB = objWMRDigital.LowBEnabled;
                        IncrementBar();
                        //commissioning mode
                        objWmrLoggerConfig.CommissioningModeOn = a_objWmrLogger.GetCommissioningMode();
                        IncrementBar();

                        //autogsm and GMT offset
                        GSMTimeSyncResponseEventArgs objTimeSync;
                        // Unlike the other reads, this returns its result directly, and the GMT
                        // offset stored here is what the configuration carries for later
                        // programming.
                        objTimeSync = a_objWmrLogger.GetAutoTimeSync();
                        objWmrLoggerConfig.SyncGSM = objTimeSync.GSMSync;
                        objWmrLoggerConfig.GMTOffset = objTimeSync.Offset;

                        // read Main channel MLC
                        XiLogWMRLoggingFunctionConfig[] arMainLoggingFunction = new XiLogWMRLoggingFunctionConfig[3];
                        PopulateLoggingFunctionConfiguration(arMainLoggingFunction, (XiLogWMRChannelConfig)objWmrLoggerConfig.Channels[0], objWmrLoggerConfig);
                        IncrementBar();
                        // read Virtual Site MLCs
                        XiLogWMRLoggingFunctionConfig[] arVirtualLoggingFunction = new XiLogWMRLoggingFunctionConfig[3];
                        PopulateLoggingFunctionConfiguration(arVirtualLoggingFunction, (XiLogWMRChannelConfig)objWmrLoggerConfig.Channels[1], objWmrLoggerConfig);
                        IncrementBar();

                        // The version check uses the software version copied from the logger
                        // above, so it must come after those assignments.
                        if (objWmrLoggerConfig.IsVersion2_11orGreater())
                        {
                            //get the new alarm details
                            a_objWmrLogger.GetAlarmDetails(ref objWmrLoggerConfig);
                            IncrementBar();
                        }
                        
                        return objWmrLoggerConfig;
                    }
                    else
                    {
                        throw new LoggerException(resourceManager.GetString("srConnectionFailed"));
                    }
                }
                catch (Exception x)
                {
                    // A thread abort is rethrown as a plain exception whose message is the abort
                    // state, when that state is a string; other exceptions are rethrown with the
                    // original message and the original's own inner exception, not the original
                    // itself.
                    System.Threading.ThreadAbortException thr = x as System.Threading.ThreadAbortException;
                    if (thr != null)
                    {
                        throw new Exception(thr.ExceptionState as String, x);
                    }
                    throw new Exception(x.Message, x.InnerException);
                }

                finally
                {
                    //close communications
                    a_objWmrLogger.Disconnect();

                    // Only a stand-alone config read marks the work finished and clears the bar; a
                    // read made for a download leaves both to the caller's finally block.
                    if (a_blnOnlyReadConfig)
                    {
                        m_blnFinished = true;
                        Clear();
                    }
                }
            }
            // Reached only for loggers that are not local.
            return null;
        }

        /// <summary>
        /// Fills each array slot with a new logging function bound to the channel and also adds it
        /// to the channel's LoggingFunctions on every call, so calling twice for one channel adds
        /// the functions again. Slots beyond index 2 get a logging function with no readings type,
        /// units or interval set.
        /// </summary>
        public void PopulateLoggingFunctionConfiguration(XiLogWMRLoggingFunctionConfig[] a_objWMRLoggingFunctionConfig,
            XiLogWMRChannelConfig a_objWMRChannelConfig, XiLogWMRLoggerConfig a_objWMRConfig)
        {
            for (int i = 0; i < a_objWMRLoggingFunctionConfig.Length; i++)
            {
                a_objWMRLoggingFunctionConfig[i] = new XiLogWMRLoggingFunctionConfig(a_objWMRChannelConfig);
                a_objWMRChannelConfig.LoggingFunctions.Add(a_objWMRLoggingFunctionConfig[i]);
                // Slot 0 holds 15-minute average flow and slot 1 daily minimum flow, both in flow
                // rate units, while slot 2 holds daily totals in flow total units.
                switch (i)
                {
                    case 0:
                        a_objWMRLoggingFunctionConfig[i].ReadingsType = new ReadingsType(ReadingsTypeEnum.AverageFlow);
                        a_objWMRLoggingFunctionConfig[i].DataUnits = new DataUnitsType((DataUnitsEnum)a_objWMRConfig.FlowRateUnits);
                        a_objWMRLoggingFunctionConfig[i].DataInterval = new TimeSpan(0, 15, 0);
                        break;
                    case 1:
                        a_objWMRLoggingFunctionConfig[i].ReadingsType = new ReadingsType(ReadingsTypeEnum.MinimumFlow);
                        a_objWMRLoggingFunctionConfig[i].DataUnits = new DataUnitsType((DataUnitsEnum)a_objWMRConfig.FlowRateUnits);
                        a_objWMRLoggingFunctionConfig[i].DataInterval = new TimeSpan(1, 0, 0, 0);
                        break;
                    case 2:
                        a_objWMRLoggingFunctionConfig[i].ReadingsType = new ReadingsType(ReadingsTypeEnum.DayTotalCharacter);
                        a_objWMRLoggingFunctionConfig[i].DataUnits = new DataUnitsType((DataUnitsEnum)a_objWMRConfig.FlowTotalUnits);
                        a_objWMRLoggingFunctionConfig[i].DataInterval = new TimeSpan(1, 0, 0, 0);
                        break;
                }
            }
        }

        /// <summary>
        /// Counts the remote messages that a change to the configuration would need, up to seven,
        /// one for each item ProgramWmrRemote sends. It returns zero when neither the configuration
        /// nor either of its first two channels is marked dirty. It requires at least two channels,
        /// main then virtual, as CreatWMRLoggerConfig builds them.
        /// </summary>
        public int CheckRemoteMessagesToSend(XiLogWMRLoggerConfig a_objWmrLoggerConfig)
        {
            int intRetVal = 0;
            if (a_objWmrLoggerConfig.IsDirty
                || ((XiLogWMRChannelConfig)a_objWmrLoggerConfig.Channels[0]).IsDirty
                || ((XiLogWMRChannelConfig)a_objWmrLoggerConfig.Channels[1]).IsDirty)
            {
                string[] strConfigProperties = a_objWmrLoggerConfig.GetModifiedProperties();
                string[] strMainChannelProperties = ((XiLogWMRChannelConfig)a_objWmrLoggerConfig.Channels[0]).GetModifiedProperties();
                string[] strVirtualChannelProperties = ((XiLogWMRChannelConfig)a_objWmrLoggerConfig.Channels[1]).GetModifiedProperties();

                // Each checker decides from the names of modified properties whether its message
                // is needed, and the channel configuration check is the only one that looks at
                // both channels together.
                if (XiLogWmrPropertyChecker.SendBasicOperatingParameters(strConfigProperties))
                {
                    intRetVal++;
                }
                if (XiLogWmrPropertyChecker.SendChannelConfigurationDigital(strConfigProperties, strMainChannelProperties, strVirtualChannelProperties))
                {
                    intRetVal++;
                }
                if (XiLogWmrPropertyChecker.SendMessageTransmitTime(strConfigProperties))
                {
                    intRetVal++;
                }
                if (XiLogWmrPropertyChecker.SendMessageReceiveTime(strConfigProperties))
                {
                    intRetVal++;
                }
                if (XiLogWmrPropertyChecker.SendEventTriggerDigital(strConfigProperties))
                {
                    intRetVal++;
                }
                // A flow index change on each channel counts as its own message, so changing both
                // adds two.
                if (XiLogWmrPropertyChecker.SendFlowIndex(strMainChannelProperties))
                {
                    intRetVal++;
                }
                if (XiLogWmrPropertyChecker.SendFlowIndex(strVirtualChannelProperties))
                {
                    intRetVal++;
                }
            }
            return intRetVal;
        }
        /// <summary>
        /// Builds one average flow record for the channel from all downloaded blocks and hands it
        /// to SaveLoggingFunction. The list must hold at least one block, because the first block
        /// sets the time span for every block.
        /// </summary>
        private bool SaveLoggedData(string a_strChannel, ArrayList a_objLoggedData, DataUnitsEnum eDataUnits,
            string strSiteName, string strMainSite)
        {
            LoggingFunction objLoggingFunction = new LoggingFunction();
            objLoggingFunction.ReadingsType = new ReadingsType(ReadingsTypeEnum.AverageFlow);
            // With 96 readings in the first block, the span is 95 × 15 = 1425 minutes, so each
            // block's first reading is stamped 23 hours 45 minutes before its end date.
            TimeSpan span = new TimeSpan(0, 0, (((WMR_DataBlock)a_objLoggedData[0]).AverageFlows.Count - 1) * 15, 0, 0);
            objLoggingFunction.DataInterval = new TimeSpan(0, 0, 15, 0, 0);


            objLoggingFunction.DataUnits = new DataUnitsType(eDataUnits);
            objLoggingFunction.Type = new LoggingFunctionType(LoggingFunctionEnum.Virtual);
            objLoggingFunction.SiteName = strSiteName;

            if (a_strChannel == "A")
            {
                objLoggingFunction.Name = resourceManager.GetString("srFlowA");
            }
            else
            {
                objLoggingFunction.Name = resourceManager.GetString("srFlowB");
            }

            // Every block is placed by subtracting the same span from its own end date, so blocks
            // of differing length all get the first block's offset.
            foreach (WMR_DataBlock item in a_objLoggedData)
            {
                ArrayList list = item.AverageFlows;
                DateTime time = item.EndDate.Subtract(span);
                objLoggingFunction.AddLoggedDataBlock(time, list, (DataUnitsEnum)objLoggingFunction.DataUnits);
            }
            SaveLoggingFunction(strMainSite, objLoggingFunction);
            return true;
        }

        /// <summary>
        /// With a remote database the record is written directly under the main site name;
        /// otherwise it goes to the host as the "savevirtualloggeddata" command with the record and
        /// the main site name as its two arguments, in that order.
        /// </summary>
        private void SaveLoggingFunction(string strMainSite, LoggingFunction objLoggingFunction)
        {
            //update the database directly
            if (m_IRemoteDatabase != null)
            {
                m_IRemoteDatabase.SaveLogData(strMainSite, objLoggingFunction);
            }
            else
            {
                ArrayList arData = new ArrayList();
                arData.Add(objLoggingFunction);
                arData.Add(strMainSite);
                PlugCmd plugCmd = new PlugCmd(m_objSourcePlugIn, "", "savevirtualloggeddata", arData);
                m_objHost.Execute(plugCmd);
            }
        }

        /// <summary>
        /// Stores the values from one SMS message for channel 0 (A) or any other number (B): the
        /// meter total first, then the readings themselves. Both are sent through the host command
        /// with the given plug-in and host, never to a database handle, and the method always
        /// returns true when no exception occurs.
        /// </summary>
        public static bool SaveSMSLoggedData(int a_intChannel, string a_strSiteName, string strMainSite,
            DateTime StartTime, DataUnitsEnum enFlowUnits, DataUnitsEnum enTotalUnits, Valmebex.Logger.XiLog.Wmr.DB.MessageFormat.MessageFormatEnum enMessageFormat,
            double[] ardValues, IPlugBI a_objIPlugBI, IHostBI a_objIHostBI, float a_fltFlowTotal)
        {
            ArrayList arTotalFlows = new ArrayList();
            // arTotalFlows comes back holding the single block with the message's flow total,
            // which is then saved as the meter index record.
            LoggingFunction objLoggingFunction = CreateLogData(a_intChannel, a_strSiteName, strMainSite, StartTime, enFlowUnits, enTotalUnits, enMessageFormat, ardValues, a_fltFlowTotal, ref arTotalFlows);

            if (a_intChannel == 0)
            {
                SaveMeterIndexTotal("A", arTotalFlows, enTotalUnits,
                    a_strSiteName,
                    strMainSite,
                    a_objIPlugBI, a_objIHostBI);
            }
            else
            {
                SaveMeterIndexTotal("B", arTotalFlows, enTotalUnits,
                    a_strSiteName,
                    strMainSite,
                    a_objIPlugBI, a_objIHostBI);
            }

            ArrayList objData = new ArrayList();
            objData.Add(objLoggingFunction);
            objData.Add(strMainSite);
            PlugCmd plugCmd = new PlugCmd(a_objIPlugBI, "", "savevirtualloggeddata", objData);
            a_objIHostBI.Execute(plugCmd);

            return true;
        }

        /// <summary>
        /// Maps channel 0 to A and any other number to B, then builds the meter total record
        /// without saving it.
        /// </summary>
        public static LoggingFunction GetMeterLogData(int a_intChannel, ArrayList arTotalFlows, string a_strSiteName,
            DataUnitsEnum enTotalUnits)
        {
            if (a_intChannel == 0)
            {
                return GetMeterIndexTotal("A", arTotalFlows, enTotalUnits, a_strSiteName);
            }
            else
            {
                return GetMeterIndexTotal("B", arTotalFlows, enTotalUnits, a_strSiteName);
            }
        }

        /// <summary>
        /// Builds, without saving, the readings record for one SMS message and adds a block with
        /// the flow total to arTotalFlows. The message format decides readings type, interval,
        /// units and the end date stored with the total. A format not listed in the switch leaves
        /// all four unset.
        /// </summary>
        public static LoggingFunction CreateLogData(int a_intChannel, string a_strSiteName, string strMainSite,
            DateTime StartTime, DataUnitsEnum enFlowUnits, DataUnitsEnum enTotalUnits, Valmebex.Logger.XiLog.Wmr.DB.MessageFormat.MessageFormatEnum enMessageFormat,
            double[] ardValues, float a_fltFlowTotal, ref ArrayList arTotalFlows)
        {
            LoggingFunction objLoggingFunction = new LoggingFunction();

            WMR_DataBlock objDataBlock = new WMR_DataBlock();
            objDataBlock.MeterIndex = a_fltFlowTotal.ToString("G8");
            arTotalFlows.Add(objDataBlock);

            // For FR100 formats a start of the 1st gives an end date of the 2nd, while the R91 and
            // D92 formats give the 2nd of the next month, 32 days on.
            switch (enMessageFormat)
            {
                case Valmebex.Logger.XiLog.Wmr.DB.MessageFormat.MessageFormatEnum.FR100ByChannel:
                case Valmebex.Logger.XiLog.Wmr.DB.MessageFormat.MessageFormatEnum.FR100BothChannels:
                    {
                        //average flow and day total
                        objLoggingFunction.ReadingsType = new ReadingsType(ReadingsTypeEnum.AverageFlow);
                        objLoggingFunction.DataInterval = new TimeSpan(0, 0, 15, 0, 0);
                        objLoggingFunction.DataUnits = new DataUnitsType(enFlowUnits);
                        //end date is the day after as a day of readings are added to day, and day+1 first time stamp is at mid night
                        objDataBlock.EndDate = StartTime.AddDays(1);

                        break;
                    }
                case Valmebex.Logger.XiLog.Wmr.DB.MessageFormat.MessageFormatEnum.R91ByChannel:
                case Valmebex.Logger.XiLog.Wmr.DB.MessageFormat.MessageFormatEnum.R91BothChannels:
                    {
                        //minimum flow (we don't have total data for these formats
                        objLoggingFunction.ReadingsType = new ReadingsType(ReadingsTypeEnum.MinimumFlow);
                        objLoggingFunction.DataInterval = new TimeSpan(1, 0, 0, 0, 0);
                        objLoggingFunction.DataUnits = new DataUnitsType(enFlowUnits);
                        //end date is the day after as a day of readings are added to day, and day+1 first time stamp is at mid night
                        objDataBlock.EndDate = StartTime.AddDays(32); //add 32 as a day of data is stored but not displayed

                        break;
                    }
                case Valmebex.Logger.XiLog.Wmr.DB.MessageFormat.MessageFormatEnum.D92Total:
                    {
                        //day totals
                        objLoggingFunction.ReadingsType = new ReadingsType(ReadingsTypeEnum.DayTotal);
                        objLoggingFunction.DataInterval = new TimeSpan(1, 0, 0, 0, 0);
                        //end date is the day after as a day of readings are added to day, and day+1 first time stamp is at mid night
                        objDataBlock.EndDate = StartTime.AddDays(32); //add 32 as a day of data is stored but not displayed
                        objLoggingFunction.DataUnits = new DataUnitsType(enTotalUnits);

                        break;
                    }
            }

            // The readings are stored from StartTime onwards at the interval chosen above, with
            // the site name as given rather than the main site.
            objLoggingFunction.Type = new LoggingFunctionType(LoggingFunctionEnum.Virtual);
            objLoggingFunction.SiteName = a_strSiteName;

            objLoggingFunction.AddLoggedDataBlock(StartTime, ardValues, (DataUnitsEnum)objLoggingFunction.DataUnits);

            if (a_intChannel == 0)
            {
                objLoggingFunction.Name = resourceManager.GetString("srFlowA");
            }
            else
            {
                objLoggingFunction.Name = resourceManager.GetString("srFlowB");
            }

            return objLoggingFunction;
        }
        /// <summary>
        /// Builds the meter total record from the blocks and sends it to the host as
        /// "savevirtualloggeddata", with the main site name as the second argument; it returns true
        /// unless an exception is thrown.
        /// </summary>
        public static bool SaveMeterIndexTotal(string a_strChannel, ArrayList a_objLoggedData, DataUnitsEnum eDataUnits,
            string a_strSiteName, string strMainSite, IPlugBI a_objIPlugBI, IHostBI a_objIHostBI)
        {
            //get the mter flow logging function
            LoggingFunction objLoggingFunction = GetMeterIndexTotal(a_strChannel, a_objLoggedData, eDataUnits, a_strSiteName);

            //save it to the database
            ArrayList objXMLData = new ArrayList();
            objXMLData.Add(objLoggingFunction);
            objXMLData.Add(strMainSite);
            PlugCmd plugCmd = new PlugCmd(a_objIPlugBI, "", "savevirtualloggeddata", objXMLData);
            a_objIHostBI.Execute(plugCmd);

            return true;
        }

        /// <summary>
        /// Produces one daily total record per block, each holding the block's meter index parsed
        /// as a number, so MeterIndex must be numeric text.
        /// </summary>
        private static LoggingFunction GetMeterIndexTotal(string a_strChannel, ArrayList a_objLoggedData, DataUnitsEnum eDataUnits,
            string a_strSiteName)
        {
            LoggingFunction objLoggingFunction = new LoggingFunction();

            objLoggingFunction.ReadingsType = new ReadingsType(ReadingsTypeEnum.DayTotalCharacter);
            //THE interval is required for getting the correct timestmp
            objLoggingFunction.DataInterval = new TimeSpan(1, 0, 0, 0, 0);
            objLoggingFunction.DataUnits = new DataUnitsType(eDataUnits);
            objLoggingFunction.SiteName = a_strSiteName;

            objLoggingFunction.Type = new LoggingFunctionType(LoggingFunctionEnum.Virtual);
            if (a_strChannel == "A")
            {
                objLoggingFunction.Name = string.Format("{0}", resourceManager.GetString("srFlowA"));
            }
            else
            {
                objLoggingFunction.Name = string.Format("{0}", resourceManager.GetString("srFlowB"));
            }

            foreach (WMR_DataBlock item in a_objLoggedData)
            {
                ArrayList data = new ArrayList();
                // The end date is cut to midnight, so a block ending at 14:30 on the 5th is stored
                // at 00:00 on the 5th.
                DateTime time = new DateTime(item.EndDate.Year, item.EndDate.Month, item.EndDate.Day, 0, 0, 0); //hour, min and milis have to be 0 to ensure

                // stamp shows day starts at midnight -1 day!=midnight
                // but the meterindex need to store as the same as LoggingFunction which show in List (without -1 day)
                // save LoggingFunction and meterindex (in virtual site) without minus a day  -->0.3.7.4-2
                time.AddDays(-1);
                data.Add(Convert.ToDouble(item.MeterIndex));
                objLoggingFunction.AddLoggedDataBlock(time, data, (DataUnitsEnum)objLoggingFunction.DataUnits);
            }
            return objLoggingFunction;
        }

        /// <summary>
        /// Builds one daily minimum record from each block's MinimumFlow and sends it through the
        /// host the same way as the meter total, returning true once the command has run.
        /// </summary>
        public static bool SaveDailyMinimumValues(string a_strChannel, ArrayList a_objLoggedData, DataUnitsEnum eDataUnits,
            string a_strSiteName, string strMainSite, IPlugBI a_objIPlugBI, IHostBI a_objIHostBI)
        {
            // A failure to build or save is passed on to the caller, as the other saves do.
            bool blnRetVal = false;
            try
            {
                LoggingFunction objLoggingFunction = new LoggingFunction();

                objLoggingFunction.ReadingsType = new ReadingsType(ReadingsTypeEnum.MinimumFlow);
                //THE interval is required for getting the correct timestmp
                objLoggingFunction.DataInterval = new TimeSpan(1, 0, 0, 0, 0);
                objLoggingFunction.DataUnits = new DataUnitsType(eDataUnits);
                objLoggingFunction.SiteName = a_strSiteName;

                objLoggingFunction.Type = new LoggingFunctionType(LoggingFunctionEnum.Virtual);
                if (a_strChannel == "A")
                {
                    objLoggingFunction.Name = string.Format("{0}", resourceManager.GetString("srFlowA"));
                }
                else
                {
                    objLoggingFunction.Name = string.Format("{0}", resourceManager.GetString("srFlowB"));
                }

                foreach (WMR_DataBlock item in a_objLoggedData)
                {
                    ArrayList data = new ArrayList();
                    // As with the meter total, the end date is cut to midnight, so each minimum is
                    // stamped on the day its block ends.
                    DateTime time = new DateTime(item.EndDate.Year, item.EndDate.Month, item.EndDate.Day, 0, 0, 0); //hour, min and milis have to be 0 to ensure

                    // stamp shows day starts at midnight -1 day!=midnight
                    // but the meterindex need to store as the same as LoggingFunction which show in List (without -1 day)
                    // save LoggingFunction (in main site) without minus a day  -->0.3.7.4-2
                    time.AddDays(-1);

                    data.Add(Convert.ToDouble(item.MinimumFlow));
                    objLoggingFunction.AddLoggedDataBlock(time, data, (DataUnitsEnum)objLoggingFunction.DataUnits);
                }

                //save it to the database
                ArrayList objXMLData = new ArrayList();
                objXMLData.Add(objLoggingFunction);
                objXMLData.Add(strMainSite);
                PlugCmd plugCmd = new PlugCmd(a_objIPlugBI, "", "savevirtualloggeddata", objXMLData);
                a_objIHostBI.Execute(plugCmd);
                blnRetVal = true;
            }
            catch
            {
                throw;
            }
            return blnRetVal;
        }

        #region Create Default WMR Config
        /// <summary>
        /// Builds a new default configuration, replacing whatever the reference held.
        /// </summary>
        public static void CreatWMRLoggerConfig(ref XiLogWMRLoggerConfig a_objWmrConfig)
        {
            CreatWMRLoggerConfig(ref a_objWmrConfig, false);
        }

        /// <summary>
        /// When only channels are updated, the two channels replace those of the existing config.
        /// </summary>
        public static void CreatWMRLoggerConfig(ref XiLogWMRLoggerConfig a_objWmrConfig, bool a_blnUpdateChannelsOnly)
        {
            // Only a full create makes a new object and sets family and description; updating
            // channels alone needs a_objWmrConfig to be an existing configuration and leaves its
            // other settings as they were.
            if (!a_blnUpdateChannelsOnly)
            {
                a_objWmrConfig = new XiLogWMRLoggerConfig();
                a_objWmrConfig.LoggerFamily = WMR_NAME;
                a_objWmrConfig.LoggerDescription = WMR_ID;
            }
            // Existing channels and their logging functions are removed before the two new ones
            // are added, so the channel list ends with exactly these two.
            a_objWmrConfig.Channels.Clear();

            //create channels
            XiLogWMRChannelConfig objChannel0 = new XiLogWMRChannelConfig(a_objWmrConfig);
            XiLogWMRChannelConfig objChannel1 = new XiLogWMRChannelConfig(a_objWmrConfig);

            objChannel0.Description = resourceManager.GetString("srDigital1a");
            objChannel1.Description = resourceManager.GetString("srDigital1b");
            objChannel0.LoggingFunction = LoggingFunctionEnum.Log1;
            objChannel1.LoggingFunction = LoggingFunctionEnum.Log1;

            // Channel IDs come from indexes 0 and 1, and this order makes Channels[0] channel A
            // and Channels[1] channel B, which the casts in ReadWMRConfig and
            // CheckRemoteMessagesToSend depend on.
            objChannel0.ID = ChannelConfig.IndexToID(0); // PIR A
            objChannel1.ID = ChannelConfig.IndexToID(1); // PIR B

            a_objWmrConfig.Channels.Add(objChannel0); //PIR A
            a_objWmrConfig.Channels.Add(objChannel1); //PIR B
        }
        #endregion
    }
}
