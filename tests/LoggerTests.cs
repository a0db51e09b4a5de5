/*
 * Drives a WmrLogger that talks over the rig's serial port to the simulated device. Most tests use
 * Connected, which programs the device with FullConfig and then reconnects on the same port.
 * Unsolicited device messages such as alarms, test messages and battery reports must surface as
 * logger events. Queries must return what programming set, direct commands must reach the device,
 * and a device error must come out as a TextLoggerResponseException. Identity fields are only
 * available after Connect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DalleRex.CommonData;
using Stubs;
using Valmebex.Logger;
using Valmebex.Logger.Text;
using Valmebex.Logger.XiLog.Wmr;
using Valmebex.Logger.XiLog.Wmr.DB;
using Xunit;

namespace WmrTests
{
    /// <summary>The logger's messages, direct commands and identity, through WmrLogger and the device.</summary>
    public class LoggerTests
    {
        private static Rig Connected()
        {
            Rig objRig = new Rig();
            objRig.Program(Rig.FullConfig());
            // Programming leaves the port closed, so the logger reconnects on the rig's own port
            // name.
            Assert.True(objRig.Logger.Connect(null, objRig.Logger.SerialPort.Settings.Port));
            return objRig;
        }

        [Fact]
        public void AnAlarmAndItsClearingRaiseAlarmResponseReceived()
        {
            Rig objRig = Connected();
            List<AlarmResponseEventArgs> lstAlarms = new List<AlarmResponseEventArgs>();
            objRig.Logger.AlarmResponseReceived += (s, e) => lstAlarms.Add(e);

            // Flow 25.5 is above the high limit of 20 enabled for channel A, which raises an
            // alarm. Dropping to 12 raises the clearing. Both events fire during SetFlow, so they
            // are counted right afterwards.
            objRig.Device.SetFlow("A", 25.5);
            objRig.Device.SetFlow("A", 12);

            Assert.Equal(2, lstAlarms.Count);
            Assert.Equal("Hill Road", lstAlarms[0].SiteName);
            Assert.Equal(WmrAlarmType.WmrAlarmEnum.HighFlowA, lstAlarms[0].AlarmType);
            Assert.Equal(25.5f, lstAlarms[0].Value);
            Assert.Equal(20f, lstAlarms[0].Limit);
            // The units follow the FlowRateUnits that FullConfig programmed.
            Assert.Equal(DataUnitsEnum.CubicMetresPerHour, lstAlarms[0].AlarmUnits);
            Assert.Equal(WmrAlarmType.WmrAlarmEnum.AlarmCleared, lstAlarms[1].AlarmType);
            Assert.StartsWith("High Flow A", lstAlarms[1].AlarmClearedDescription);
        }

        [Fact]
        public void TestMessageBatteryFailAndFlowIndexRepliesRaiseTheirEvents()
        {
            Rig objRig = Connected();
            WmrMessageResponseEventArgs objTest = null;
            BatteryFailVoltsResponseEventArgs objBattery = null;
            FlowIndexResponseEventArgs objIndex = null;
            objRig.Logger.TestMessageResponseReceived += (s, e) => objTest = e;
            objRig.Logger.BatteryFailVoltsResponseReceived += (s, e) => objBattery = e;
            objRig.Logger.FlowIndexResponseReceived += (s, e) => objIndex = e;

            objRig.Device.SendTestMessage();
            objRig.Device.ReportBatteryFail(3.05);
            // GetFlowIndex both returns the index and raises FlowIndexResponseReceived with the
            // same value.
            Assert.Equal(4321, objRig.Logger.GetFlowIndex("A"));

            Assert.Equal("4321", objTest.FlowIndexA);
            Assert.Equal("Hill Road", objTest.SiteName);
            Assert.Equal(3.05, objBattery.Voltage);
            Assert.Equal(4321, objIndex.TotalVolume);
            // Resetting shows that the query for B raises the event again, with B as channel 1.
            objIndex = null;
            Assert.Equal(765, objRig.Logger.GetFlowIndex("B"));
            Assert.Equal(1, objIndex.Channel);
            Assert.Equal(765, objIndex.TotalVolume);
        }

        [Fact]
        public void QueriesReturnWhatProgrammingSet()
        {
            Rig objRig = Connected();
            Assert.Equal(765, objRig.Logger.GetFlowIndex("B"));
            Assert.Equal("4321", objRig.Logger.GetTestMessageDetails().FlowIndexA);

            string strSiteA, strMeterA, strSiteB, strMeterB, strHost, strMobile;
            int intCredit;
            objRig.Logger.GetBasicOperatingParameters(out strSiteA, out strMeterA, out strSiteB, out strMeterB, out strHost, out strMobile, out intCredit);
            // Meter B is not compared, since FullConfig sets only meter A.
            Assert.Equal(new[] { "Hill Road", "M1", "Hill Road B", "+441234", "+445678" }, new[] { strSiteA, strMeterA, strSiteB, strHost, strMobile });
            Assert.Equal(100, intCredit);
            Assert.Equal("+441234", objRig.Logger.HostNumber);
            Assert.Equal("+445678", objRig.Logger.AlarmNumber);

            TimeSpan tsTime;
            int intPeriod, intDay;
            objRig.Logger.GetMessageTransmitTime(out tsTime, out intPeriod, out intDay);
            Assert.Equal(new TimeSpan(14, 30, 0), tsTime);
            Assert.Equal(1, intPeriod);

            DigitalEventTriggerResponseEventArgs objTriggers;
            objRig.Logger.GetDigitalEventTriggers(out objTriggers);
            Assert.Equal(20, objTriggers.HighThresholdA);
            Assert.True(objTriggers.HighAEnabled);
            // Only the high alarm on channel A was enabled, so the low trigger reads disabled.
            Assert.False(objTriggers.LowAEnabled);
        }

        [Fact]
        public void DirectCommandsReachTheDevice()
        {
            Rig objRig = Connected();
            HardwareLineResponseEventArgs objLine = null;
            objRig.Logger.HardwareLineResponseReceived += (s, e) => objLine = e;

            Assert.True(objRig.Logger.SetToggleHardwareLine(HardwarePortEnum.PORTB, 3));
            Assert.Equal("PORTB", objLine.Port);
            // The toggled line's new state comes back through the event, not the return value.
            Assert.Equal(1, objLine.State);
            Assert.True(objRig.Logger.SetDirectModem("AT+CSQ"));
            Assert.Contains("MODEM AT+CSQ", objRig.Device.Received);
            Assert.True(objRig.Logger.SetAutoTimeDateSynchronisation(true, 1));
            Assert.True(objRig.Logger.WaitForDateTime());
            Assert.Equal(4, objRig.Logger.GetAutoTimeSync().Offset);
        }

        [Fact]
        public void ADownloadStopsAtErr20AndClearLoggedDataEmptiesTheLog()
        {
            Rig objRig = Connected();
            DateTime dtDay = DateTime.Today.AddDays(-1);
            objRig.LogDay("A", dtDay, 5);
            ArrayList arBlocks;
            Assert.True(objRig.Logger.DownloadFloatingPointData("A", DateTime.Today, DateTime.Today, out arBlocks));
            // A downloaded day holds 96 quarter-hour flows.
            Assert.Equal(96, ((WMR_DataBlock)arBlocks[0]).AverageFlows.Count);

            Assert.True(objRig.Logger.ClearLoggedData());
            // Once the log is cleared, the device answers ERR:20. The logger throws rather than
            // returning false, and the message holds both the raw code and the NoLoggedData
            // description.
            TextLoggerResponseException objError = Assert.Throws<TextLoggerResponseException>(
                () => objRig.Logger.DownloadFloatingPointData("A", DateTime.Today, DateTime.Today, out arBlocks));
            Assert.Contains("ERR:20", objError.Message);
            Assert.Contains(TextLoggerResponseException.GetLoggerErrorDescription(LoggerResponseError.NoLoggedData), objError.Message);
        }

        [Fact]
        public void AnUnknownFlowIndexChannelSendsNothing()
        {
            Rig objRig = Connected();
            int intReceived = objRig.Device.Received.Count;
            // Channel C is refused before anything is sent. A lower-case "c" query also returns 0
            // without sending, so the device's received count stays the same.
            Assert.False(objRig.Logger.SetFlowIndex("C", Rig.FullConfig(), false));
            Assert.Equal(0, objRig.Logger.GetFlowIndex("c"));
            Assert.Equal(intReceived, objRig.Device.Received.Count);
        }

        [Fact]
        public void IdentityIsReadOnConnectAndNotBefore()
        {
            Rig objRig = new Rig();
            // Identity is only read on Connect, so asking before then throws.
            Assert.Throws<LoggerDataNotYetRetrievedException>(() => objRig.Logger.SerialNumber);
            objRig.Program(Rig.FullConfig());
            Assert.True(objRig.Logger.Connect(null, objRig.Logger.SerialPort.Settings.Port));

            Assert.Equal("WMR10001", objRig.Logger.SerialNumber);
            Assert.Equal("2.11", objRig.Logger.SoftwareVersion);
            Assert.Equal("1.00", objRig.Logger.HardwareVersion);
            Assert.Equal("Hill Road", ((ILogger)objRig.Logger).SiteDesc);
            objRig.Logger.SetCommsType(CommsType.Remote);
            Assert.Equal("#", objRig.Logger.LoggerTransmitPrefix);
            objRig.Logger.SetCommsType(CommsType.Local);
            // A logger built for Local comms keeps the prefix "#" whichever comms type is then
            // set.
            Assert.Equal("#", objRig.Logger.LoggerTransmitPrefix);
        }

        [Fact]
        public void ALoggerMadeWithTheParameterlessConstructorAnswersAQuery()
        {
            Rig objRig = new Rig();
            // The parameterless logger borrows the rig's port. The device was never programmed, so
            // flow index A reads 0, and the prefix is "\n#" rather than "#".
            WmrLogger objLogger = new WmrLogger();
            Assert.True(objLogger.Connect(null, objRig.Logger.SerialPort.Settings.Port));
            Assert.Equal(0, objLogger.GetFlowIndex("A"));
            Assert.Equal("\n#", objLogger.LoggerTransmitPrefix);
        }
    }
}
