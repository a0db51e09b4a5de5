/*
 * Runs the WmrDataManager jobs end to end against a simulated device that Rig sets up fresh for
 * each test. A test usually programs the device with Rig.FullConfig through ProgramWmr and logs
 * days of 96 flows with Rig.LogDay. It then checks the device's settings, the progress events the
 * manager raised, the config read back, or the logging functions handed to the host or database.
 * Remote tests build their own WmrLogger with CommsType.Remote, and the assertions show it
 * reaching the rig's device. The last test calls the static save helpers directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using DalleRex.CommonData;
using PrimeWorks.DataBaseLibrary;
using Stubs;
using Valmebex.Logger;
using Valmebex.Logger.Text;
using Valmebex.Logger.XiLog.Wmr;
using Valmebex.Logger.XiLog.Wmr.DB;
using Xunit;

namespace WmrTests
{
    /// <summary>One test a job, through WmrDataManager and WmrLogger as the example joins them.</summary>
    public class JobTests
    {
        /// <summary>
        /// NewConfig passes a null config by ref, so CreatWMRLoggerConfig builds the default. The
        /// second call with true works on a config that already has channels, and the list still
        /// holds just A and B afterwards rather than four entries.
        /// </summary>
        [Fact]
        public void DefaultConfigHasChannelsAAndBAndTheUpdateOverloadReplacesThem()
        {
            XiLogWMRLoggerConfig objConfig = Rig.NewConfig();
            Assert.Equal("XiLog.WMR", objConfig.LoggerFamily);
            Assert.Equal(new[] { "A", "B" }, objConfig.Channels.Cast<XiLogWMRChannelConfig>().Select(c => c.ID));
            Assert.Equal("Digital 1A", ((XiLogWMRChannelConfig)objConfig.Channels[0]).Description);

            WmrDataManager.CreatWMRLoggerConfig(ref objConfig, true);
            Assert.Equal(new[] { "A", "B" }, objConfig.Channels.Cast<XiLogWMRChannelConfig>().Select(c => c.ID));
        }

        [Fact]
        public void ProgramWmrLocalSetsTheDeviceAndStepsProgressToFifteen()
        {
            Rig objRig = new Rig();
            // This day is logged before programming so that the CLD command, which the test
            // expects programming to send, has data to clear.
            objRig.LogDay("A", DateTime.Today.AddDays(-1), 10);
            objRig.Program(Rig.FullConfig());

            // Setting(name, index) returns one field of the last command of that name the device
            // received. FIA and FIB carry the meter flow indexes 4321 and 765 that FullConfig put
            // on channels 0 and 1.
            Assert.Equal("Hill Road", objRig.Device.Setting("SETUP", 0));
            Assert.Equal("14:30", objRig.Device.Setting("MTT", 0));
            Assert.Equal("15:45", objRig.Device.Setting("MRT", 0));
            Assert.Equal("4321", objRig.Device.Setting("FIA", 0));
            Assert.Equal("765", objRig.Device.Setting("FIB", 0));
            Assert.Equal("12", objRig.Device.Setting("CCD", 0));
            Assert.Contains("CLD", objRig.Device.Received);
            // The first SETMAX progress event carries the step count of the whole run, fifteen for
            // a local run with this config.
            Assert.Equal("15", objRig.Progress.First(p => p.ProgressType == enProgressType.PROGRESS_SETMAX).ProgressValue);
            // ProgramWmr leaves the serial port closed, which is why LoggerTests reconnects after
            // programming.
            Assert.False(objRig.Logger.SerialPort.IsOpen);
        }

        [Fact]
        public void ProgramWmrSendsAlarmDetailsFromVersion211AndReadWmrConfigReadsThemBack()
        {
            Rig objRig = new Rig();
            XiLogWMRLoggerConfig objConfig = Rig.FullConfig();
            objConfig.SoftwareVersion = "2.11";
            objConfig.ChangeAlarmValue = true;
            objConfig.CableCutAlarmTrigger = 3;
            objConfig.DoorAlarmText = "Door is open";
            objConfig.CommisionModeAlarmText = "Commissioning";
            objRig.Program(objConfig);
            // Rig builds its device with ResetSeconds of 1, which keeps the reset this run
            // triggers short.
            Assert.Contains("RST", objRig.Device.Received);

            // Reading the config back from the same device proves the alarm fields were stored
            // there, not just held in the config object.
            XiLogWMRLoggerConfig objRead = objRig.Manager.ReadWMRConfig(null, objRig.Logger, true);
            Assert.Equal(3, objRead.CableCutAlarmTrigger);
            Assert.Equal("Door is open", objRead.DoorAlarmText);
            Assert.Equal("Commissioning", objRead.CommisionModeAlarmText);
        }

        [Fact]
        public void ProgramWmrWithSyncGsmEnablesTheTimeSyncWithTheOffsetInQuarterHours()
        {
            Rig objRig = new Rig();
            XiLogWMRLoggerConfig objConfig = Rig.FullConfig();
            objConfig.SyncGSM = true;
            objRig.Program(objConfig);

            // The TSYNC offset is given in quarter hours, so 8 means two hours.
            Assert.Equal("1", objRig.Device.Setting("TSYNC", 0));
            Assert.Equal("8", objRig.Device.Setting("TSYNC", 1));
            Assert.Equal("0", objRig.Device.Setting("COMM", 0));
            Assert.Contains(objRig.Progress, p => p.ProgressValue == "GSM time synchronisation complete.");
        }

        [Fact]
        public void ProgramWmrRemoteSendsOnlyTheChangedTransmitTime()
        {
            Rig objRig = new Rig();
            // A remote logger sends only what differs from the device's state. In a default config
            // with just MessageTransmitTime changed, CheckRemoteMessagesToSend counts one message.
            WmrLogger objRemote = new WmrLogger(CommsType.Remote);
            XiLogWMRLoggerConfig objConfig = Rig.NewConfig();
            objConfig.MessageTransmitTime = new DateTime(3000, 1, 1, 7, 45, 0);
            Assert.Equal(1, objRig.Manager.CheckRemoteMessagesToSend(objConfig));

            // The last argument is 0 here, where Rig.Program passes 2.
            Assert.True(objRig.Manager.ProgramWmr(null, objRemote, ref objConfig, 0));
            Assert.Equal("07:45", objRig.Device.Setting("MTT", 0));
            Assert.DoesNotContain(objRig.Device.Received, s => s.StartsWith("SETUP") || s.StartsWith("CCD") || s.StartsWith("ETD") || s.StartsWith("FI"));
        }

        [Fact]
        public void ProgramWmrRemoteSendsAChangedReceiveTimeInTwentyFourHourForm()
        {
            Rig objRig = new Rig();
            WmrLogger objRemote = new WmrLogger(CommsType.Remote);
            XiLogWMRLoggerConfig objConfig = Rig.NewConfig();
            objConfig.MessageReceiveTime = new DateTime(3000, 1, 1, 14, 30, 0);
            objRig.Manager.ProgramWmr(null, objRemote, ref objConfig, 0);

            // The hour 14 must go out as 14, not 02. MTT, which the config left at its default, is
            // checked to read 00:00.
            Assert.Equal("14:30", objRig.Device.Setting("MRT", 0));
            Assert.Equal("00:00", objRig.Device.Setting("MTT", 0));
        }

        [Fact]
        public void ReadWmrConfigReturnsWhatTheDeviceHolds()
        {
            Rig objRig = new Rig();
            objRig.Program(Rig.FullConfig());

            XiLogWMRLoggerConfig objRead = objRig.Manager.ReadWMRConfig(null, objRig.Logger, true);
            Assert.Equal("Hill Road", objRead.SiteName);
            Assert.Equal("Hill Road B", objRead.VirtualSiteName);
            Assert.True(objRead.HasVirtualSite);
            Assert.Equal("+441234", objRead.HostNumber);
            Assert.Equal("+445678", objRead.AlarmNumber);
            // The times come back on the year 3000 date that FullConfig used, so they compare
            // equal as whole DateTime values.
            Assert.Equal(new DateTime(3000, 1, 1, 14, 30, 0), objRead.MessageTransmitTime);
            Assert.Equal(1, objRead.Period);
            Assert.Equal(new DateTime(3000, 1, 1, 15, 45, 0), objRead.MessageReceiveTime);
            Assert.True(objRead.EnableSMSReceipt);
            Assert.Equal(20, objRead.HighAlarmA);
            Assert.True(objRead.EnableHighAlarmA);
            Assert.Equal("WMR10001", objRead.SerialNumber);
            // Channel B's logging functions come back in a fixed order: average flow, minimum
            // flow, then the daily meter index. FlowRateUnits 2 from FullConfig reads back as
            // CubicMetresPerHour.
            XiLogWMRLoggingFunctionConfig[] arFunctions = ((XiLogWMRChannelConfig)objRead.Channels[1]).LoggingFunctions.Cast<XiLogWMRLoggingFunctionConfig>().ToArray();
            Assert.Equal(new[] { ReadingsTypeEnum.AverageFlow, ReadingsTypeEnum.MinimumFlow, ReadingsTypeEnum.DayTotalCharacter }, arFunctions.Select(f => f.ReadingsType.Type).ToArray());
            Assert.Equal(DataUnitsEnum.CubicMetresPerHour, (DataUnitsEnum)arFunctions[0].DataUnits);
        }

        [Fact]
        public void ReadBackAllDaysSavesFlowsMeterIndexAndMinimumOfBothChannels()
        {
            Rig objRig = new Rig();
            objRig.Program(Rig.FullConfig());
            DateTime dtDay = DateTime.Today.AddDays(-1);
            objRig.LogDay("A", dtDay, 100.5);
            objRig.LogDay("A", dtDay.AddDays(-1), 90);
            objRig.LogDay("B", dtDay, 7);
            // Clearing drops the events from programming, so only the readback's SETMAX values are
            // compared.
            objRig.Progress.Clear();

            // With true, every logged day is read back even though the range is only today.
            Assert.True(objRig.Manager.ReadBackWMRLocal(null, objRig.Logger, true, DateTime.Today, DateTime.Today));
            Assert.Equal(new[] { "21", "30", "2" }, objRig.Progress.Where(p => p.ProgressType == enProgressType.PROGRESS_SETMAX).Select(p => p.ProgressValue));

            // The config is stored in the database under the site name.
            Assert.IsType<XiLogWMRLoggerConfig>(objRig.DataBase.Configs["Hill Road"]);
            List<LoggingFunction> lstSaved = objRig.Host.Saved("Hill Road");
            LoggingFunction[] arFlows = lstSaved.Where(f => f.ReadingsType.Type == ReadingsTypeEnum.AverageFlow && f.SiteName == "Hill Road").ToArray();
            // Channel A was logged on two days, so there are two average-flow functions for the
            // main site.
            Assert.Equal(2, arFlows.Length);
            Assert.Equal(96, arFlows[0].Readings.Count);
            // Readings are stamped at the end of each quarter hour. The first is at 00:15 with
            // flow 10, and the 96th lands on the next midnight (96 × 15 min = 24 h).
            Assert.Equal(dtDay.AddMinutes(15), arFlows[0].Readings.Keys.First());
            Assert.Equal(10, arFlows[0].Readings.Values.First());
            Assert.Equal(dtDay.AddDays(1), arFlows[0].Readings.Keys.Last());
            LoggingFunction objIndex = lstSaved.First(f => f.ReadingsType.Type == ReadingsTypeEnum.DayTotalCharacter);
            // The day's meter index is stamped at that closing midnight, dtDay + 1.
            Assert.Equal(100.5, objIndex.Readings[dtDay.AddDays(1)]);
            LoggingFunction objMinimum = lstSaved.First(f => f.ReadingsType.Type == ReadingsTypeEnum.MinimumFlow);
            // The daily minimum is 10, the lowest of the flows 10 to 105 that LogDay writes.
            Assert.Equal(10, objMinimum.Readings[dtDay.AddDays(1)]);
            // Channel B is saved under the virtual site name, not the main one.
            Assert.Contains(lstSaved, f => f.SiteName == "Hill Road B" && f.Name == "Flow B" && f.Readings.Count == 96);
        }

        [Fact]
        public void ReadBackOfADateRangeSavesOnlyTheDaysAskedForToTheRemoteDatabase()
        {
            RemoteDatabaseStandIn objRemote = new RemoteDatabaseStandIn();
            // Passing a database object makes the manager save to it instead of the rig's
            // DataBase.
            Rig objRig = new Rig(objRemote);
            objRig.Program(Rig.FullConfig());
            DateTime dtDay = DateTime.Today.AddDays(-3);
            for (int i = 0; i < 3; i++)
            {
                objRig.LogDay("A", dtDay.AddDays(i), i);
                objRig.LogDay("B", dtDay.AddDays(i), i);
            }

            // With false, only the range applies. Of the three logged days, the one at dtDay is
            // left out and the one at dtDay + 2 is kept.
            objRig.Manager.ReadBackWMRLocal(null, objRig.Logger, false, dtDay.AddDays(1), dtDay.AddDays(2));

            Assert.Equal("Hill Road", objRemote.Sites.Single().SelectSingleNode("/XiLogWMRLoggerConfig/SiteName").InnerText);
            List<LoggingFunction> lstFlows = objRemote.LogData["Hill Road"];
            // Four functions are saved for the two days asked for. The Flow A ones start at 00:15
            // of each of those days.
            Assert.Equal(4, lstFlows.Count);
            Assert.Equal(new[] { dtDay.AddDays(1).AddMinutes(15), dtDay.AddDays(2).AddMinutes(15) },
                lstFlows.Where(f => f.Name == "Flow A").Select(f => f.Readings.Keys.First()));
        }

        [Fact]
        public void ReadBackOfADateRangeWithNoLoggedDataSavesNothing()
        {
            Rig objRig = new Rig();
            objRig.Program(Rig.FullConfig());
            objRig.LogDay("A", DateTime.Today.AddDays(-1), 1);

            objRig.Manager.ReadBackWMRLocal(null, objRig.Logger, false, DateTime.Today.AddDays(-5), DateTime.Today.AddDays(-4));
            // Host.Saved returns an empty list, not null, when nothing was saved for the site.
            Assert.Empty(objRig.Host.Saved("Hill Road"));
        }

        [Fact]
        public void ImmediateAndRemoteReadbackBringTenBitReportsBySms()
        {
            Rig objRig = new Rig();
            objRig.Program(Rig.FullConfig());
            objRig.LogDay("A", DateTime.Today.AddDays(-2), 50);
            objRig.LogDay("A", DateTime.Today.AddDays(-1), 60);
            objRig.LogDay("B", DateTime.Today.AddDays(-1), 6);
            WmrLogger objRemote = new WmrLogger(CommsType.Remote);
            List<_10BitWMRMessageResponseEventArgs> lstReports = new List<_10BitWMRMessageResponseEventArgs>();
            // Reports arrive only through this event. The call's return value just says whether
            // the readback succeeded.
            objRemote._10BitWMRMessageResponseReceived += (s, e) => lstReports.Add(e);

            // The range Today-1 to Today yields the days logged on Today-2 and Today-1, in that
            // order. Their readings end at the midnights of Today-1 and Today.
            Assert.True(objRig.Manager.ReabackWmrRemote(objRemote, "A", DateTime.Today.AddDays(-1), DateTime.Today));
            Assert.Equal(new[] { 50f, 60f }, lstReports.Select(r => r.MeterNumber));
            Assert.Equal(DateTime.Today.AddDays(-2).AddMinutes(15), lstReports[0].StartDateTime);

            lstReports.Clear();
            Assert.True(objRig.Manager.ReabackWmrImmediate(objRemote));
            // An immediate readback brings one report per channel: A as 0, then B as 1.
            Assert.Equal(new[] { 0, 1 }, lstReports.Select(r => r.Channel));
        }

        [Fact]
        public void ATenBitReportIsSavedThroughTheHost()
        {
            Rig objRig = new Rig();
            objRig.LogDay("B", DateTime.Today.AddDays(-1), 321.25);
            _10BitWMRMessageResponseEventArgs objReport = null;
            WmrLogger objRemote = new WmrLogger(CommsType.Remote);
            objRemote._10BitWMRMessageResponseReceived += (s, e) => objReport = e;
            // The event handler sets objReport during SendReport, so the report is ready on the
            // next line.
            objRig.Device.SendReport("B", DateTime.Today);

            WmrDataManager.SaveSMSLoggedData(objReport.Channel, "Site B", "Main", objReport.StartDateTime, objReport.Units, objReport.FlowTotalUnits,
                objReport.enMessageType, objReport.DataValues, new PlugInStandIn(), objRig.Host, objReport.MeterNumber);

            // The saves are looked up under "Main", the third argument given to SaveSMSLoggedData.
            List<LoggingFunction> lstSaved = objRig.Host.Saved("Main");
            Assert.Equal(new[] { "Flow B", "Flow B" }, lstSaved.Select(f => f.Name));
            // The first saved function holds the meter number, 321.25. The second holds the last
            // flow of the logged day, 105, in the report's LitresPerSecond.
            Assert.Equal(321.25, lstSaved[0].Readings[DateTime.Today]);
            Assert.Equal(105, lstSaved[1].Readings[DateTime.Today]);
            Assert.Equal(DataUnitsEnum.LitresPerSecond, (DataUnitsEnum)lstSaved[1].DataUnits);

            System.Collections.ArrayList arBlocks = new System.Collections.ArrayList {
                new WMR_DataBlock { EndDate = DateTime.Today.AddDays(-1), MeterIndex = "5", MinimumFlow = 2.5 },
                new WMR_DataBlock { EndDate = DateTime.Today, MeterIndex = "7", MinimumFlow = 3.5 } };
            // GetMeterLogData parses each block's MeterIndex string into a double keyed by the
            // block's EndDate.
            LoggingFunction objIndex = WmrDataManager.GetMeterLogData(1, arBlocks, "Site B", DataUnitsEnum.CubicMetres);
            Assert.Equal(new[] { 5.0, 7.0 }, objIndex.Readings.Values);
            Assert.Equal(new[] { DateTime.Today.AddDays(-1), DateTime.Today }, objIndex.Readings.Keys);
            Assert.True(WmrDataManager.SaveDailyMinimumValues("A", arBlocks, DataUnitsEnum.LitresPerSecond, "Site A", "Main",
                new PlugInStandIn(), objRig.Host));
            // lstSaved is not fetched again, yet it now has a third entry. The host's list grows
            // in place, and the daily minimums land at index 2.
            Assert.Equal(new[] { 2.5, 3.5 }, lstSaved[2].Readings.Values);
            // A failing host save comes out of SaveDailyMinimumValues as the exception itself, not
            // as a false return.
            Assert.Throws<InvalidOperationException>(() => WmrDataManager.SaveDailyMinimumValues("A", arBlocks, DataUnitsEnum.LitresPerSecond,
                "Site A", "Main", new PlugInStandIn(), new FailingHost()));
        }

        /// <summary>A host whose save fails.</summary>
        private class FailingHost : PrimeWorks.PlugIn.IHostBI
        {
            /// <summary>
            /// Every command fails, so any call that reaches the host throws.
            /// </summary>
            public object Execute(PrimeWorks.PlugIn.PlugCmd a_objCommand)
            {
                throw new InvalidOperationException("The host could not save.");
            }
        }
    }
}
