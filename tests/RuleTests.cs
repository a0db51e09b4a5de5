/*
 * Unit tests that run logger replies through the response parsers, build setting commands, compare
 * software versions and count remote messages. Every reply goes through the shared Parse helper:
 * it wraps the bytes in a raw TextLoggerResponseEventArgs, builds the typed args from it by
 * reflection, then calls ParseResponse. Binary reports come either from the Stubs WmrDevice or
 * from byte arrays built by hand. Configs come from Rig.NewConfig, and each test first checks that
 * an unchanged config gives empty commands or zero messages before changing any fields.
 */
using System;
using System.Text;
using Stubs;
using Valmebex.Logger;
using Valmebex.Logger.Text;
using Valmebex.Logger.XiLog.Wmr;
using Valmebex.Logger.XiLog.Wmr.DB;
using DalleRex.CommonData;
using Xunit;

namespace WmrTests
{
    /// <summary>The rules the parsers, the command builder and the remote message count rest on.</summary>
    public class RuleTests
    {
        /// <summary>
        /// T needs a constructor that takes a TextLoggerResponseEventArgs, since
        /// Activator.CreateInstance passes objRaw to it. Parsing then runs through the
        /// ILoggerResponseEventArgs interface with null as the second argument.
        /// </summary>
        private static T Parse<T>(byte[] a_arReply) where T : TextLoggerResponseEventArgs
        {
            TextLoggerResponseEventArgs objRaw = new TextLoggerResponseEventArgs(a_arReply, "&", "Site");
            T objArgs = (T)Activator.CreateInstance(typeof(T), objRaw);
            ((ILoggerResponseEventArgs)objArgs).ParseResponse(objRaw, null);
            return objArgs;
        }

        /// <summary>
        /// Encoding.ASCII turns each character into one byte, so these text replies reach the same
        /// path as binary reports.
        /// </summary>
        private static T Parse<T>(string a_strReply) where T : TextLoggerResponseEventArgs
        {
            return Parse<T>(Encoding.ASCII.GetBytes(a_strReply));
        }

        [Fact]
        public void AnAlarmWithTheWrongNumberOfQuotesIsRefused()
        {
            // The first reply opens a quote it never closes. The second has balanced quotes, but
            // "Unknown" is not an alarm name, and it must still be refused.
            Assert.Throws<TextLoggerException>(() => Parse<AlarmResponseEventArgs>("&ALARM \"Site High Flow A at 2026-01-02 10:30 25 Limit=20 l/s"));
            Assert.Throws<TextLoggerException>(() => Parse<AlarmResponseEventArgs>("&ALARM \"Site\" Unknown at 2026-01-02 10:30 25 Limit=20 l/s"));
        }

        [Fact]
        public void AnAlarmReadsItsDateTimeAndAMinimumValue()
        {
            // The Min= form has no separate reading, so Value comes from Min, and "Ml/d" maps to
            // MegalitresPerDay.
            AlarmResponseEventArgs objAlarm = Parse<AlarmResponseEventArgs>("&ALARM \"Site\" Low Flow B at 2026-01-02 10:30 Min=1.5 Ml/d");
            Assert.Equal(WmrAlarmType.WmrAlarmEnum.LowFlowB, objAlarm.AlarmType);
            Assert.Equal(new DateTime(2026, 1, 2, 10, 30, 0), objAlarm.AlarmDateTime);
            Assert.Equal(1.5f, objAlarm.Value);
            Assert.Equal(DataUnitsEnum.MegalitresPerDay, objAlarm.AlarmUnits);

            System.Globalization.CultureInfo objCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // The decimal separator in de-DE is a comma, so "25.5" only parses as 25.5 if the
            // parser ignores the thread culture.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                objAlarm = Parse<AlarmResponseEventArgs>("&ALARM \"Site\" High Flow A at 2026-01-02 10:30 25.5 Limit=20.5 l/s");
            }
            finally
            {
                // The culture is restored in finally, so a throwing parse cannot leave de-DE set
                // for later tests.
                System.Threading.Thread.CurrentThread.CurrentCulture = objCulture;
            }
            // In the High Flow A form the reading comes before Limit=, so 25.5 goes to Value and
            // 20.5 goes to Limit.
            Assert.Equal(25.5f, objAlarm.Value);
            Assert.Equal(20.5f, objAlarm.Limit);
        }

        [Fact]
        public void AFifteenMinuteReportReadsItsHeaderAndFlows()
        {
            WmrDevice objDevice = new WmrDevice();
            // 96 quarter-hour slots cover one day, with the first flow set to 7 and the last
            // marked missing.
            double[] arFlows = new double[96];
            arFlows[0] = 7;
            arFlows[95] = LoggingFunction.NO_VALUE;
            objDevice.Log("B", new DateTime(2026, 3, 4), arFlows, 12345.67);
            byte[] arReport = objDevice.Report("B", new DateTime(2026, 3, 5));
            // Setting bit 0x40 of byte 1 is what the SIMCardChanged assertion below checks.
            arReport[1] |= 0x40;

            _10BitWMRMessageResponseEventArgs objReport = Parse<_10BitWMRMessageResponseEventArgs>(arReport);
            Assert.Equal(MessageFormat.MessageFormatEnum.FR100ByChannel, objReport.enMessageType);
            // Channel "B" maps to index 1, the same as in the FIB reply further down.
            Assert.Equal(1, objReport.Channel);
            Assert.True(objReport.SIMCardChanged);
            Assert.Equal(DataUnitsEnum.LitresPerSecond, objReport.Units);
            Assert.Equal(DataUnitsEnum.CubicMetres, objReport.FlowTotalUnits);
            Assert.Equal(12345.67f, objReport.MeterNumber);
            Assert.Equal(new DateTime(2026, 3, 5), objReport.EndDateTime);
            // The start is the time of the first value. With an end of 2026-03-05 00:00, 95 steps
            // of 15 minutes back give 2026-03-04 00:15.
            Assert.Equal(new DateTime(2026, 3, 4, 0, 15, 0), objReport.StartDateTime);
            Assert.Equal(7, objReport.DataValues[0]);
            Assert.Equal(LoggingFunction.NO_VALUE, objReport.DataValues[95]);
        }

        [Fact]
        public void ADailyReportMarksAMissingDayAndTypeFiveDecodesShiftedValues()
        {
            // The buffer is 140 zero bytes. The check below shows that a 139-byte buffer is not
            // taken as a report.
            byte[] arDaily = new byte[140];
            arDaily[0] = (byte)MessageFormat.MessageFormatEnum.WMRLOGGER_8CHAN_DAILY;
            // The first daily value is stored as a float at offset 12, and the next value slot
            // starts at offset 16.
            BitConverter.GetBytes(2.5f).CopyTo(arDaily, 12);
            // The int -1 (all bits set) in the second slot comes back as NO_VALUE, not as a
            // number.
            BitConverter.GetBytes(-1).CopyTo(arDaily, 16);
            _10BitWMRMessageResponseEventArgs objDaily = Parse<_10BitWMRMessageResponseEventArgs>(arDaily);
            Assert.Equal(2.5, objDaily.DataValues[0]);
            Assert.Equal(LoggingFunction.NO_VALUE, objDaily.DataValues[1]);
            // The start of a daily report is 32 days before its end.
            Assert.Equal(objDaily.EndDateTime.AddDays(-32), objDaily.StartDateTime);

            byte[] arTotals = (byte[])arDaily.Clone();
            arTotals[0] = (byte)MessageFormat.MessageFormatEnum.D92Total;
            // In D92Total the top bits hold a decimal shift. 12345 with 2 in the top bits is read
            // as 123.45.
            BitConverter.GetBytes(12345 | (2 << 28)).CopyTo(arTotals, 12);
            // With no shift bits set, 7 stays 7.
            BitConverter.GetBytes(7).CopyTo(arTotals, 16);
            double[] arValues = Parse<_10BitWMRMessageResponseEventArgs>(arTotals).DataValues;
            // The comparison is to 6 decimal places, which allows for float rounding of 123.45.
            Assert.Equal(123.45, arValues[0], 6);
            Assert.Equal(7, arValues[1]);

            // 100 bytes is too short for an R91ByChannel report, so parsing throws.
            byte[] arShort = new byte[100];
            arShort[0] = (byte)MessageFormat.MessageFormatEnum.R91ByChannel;
            Assert.Throws<TextLoggerException>(() => Parse<_10BitWMRMessageResponseEventArgs>(arShort));
            Assert.False(WmrBinaryReportResponse.Is10BitWMRReportMessage(new byte[139]));
        }

        [Fact]
        public void FlowIndexRepliesNameTheirChannelAndNeedAValue()
        {
            Assert.Equal(0, Parse<FlowIndexResponseEventArgs>("&FIA 900").Channel);
            FlowIndexResponseEventArgs objB = Parse<FlowIndexResponseEventArgs>("&FIB 9000000000");
            Assert.Equal(1, objB.Channel);
            // 9000000000 is beyond the int range, so TotalVolume has to keep a 64-bit value.
            Assert.Equal(9000000000, objB.TotalVolume);
            // A reply with a channel but no value is refused.
            Assert.Throws<TextLoggerException>(() => Parse<FlowIndexResponseEventArgs>("&FIB"));
        }

        [Fact]
        public void GsmTimeSyncNeedsBothValues()
        {
            // "1" sets GSMSync, and the offset keeps its minus sign.
            GSMTimeSyncResponseEventArgs objSync = Parse<GSMTimeSyncResponseEventArgs>("&TSYNC 1,-8");
            Assert.True(objSync.GSMSync);
            Assert.Equal(-8, objSync.Offset);
            Assert.Throws<TextLoggerException>(() => Parse<GSMTimeSyncResponseEventArgs>("&TSYNC 1"));
        }

        [Fact]
        public void AShortTestMessageFillsItsLeadingFields()
        {
            WmrMessageResponseEventArgs objTest = Parse<WmrMessageResponseEventArgs>("&TEST 1,2,3,4,5");
            // Fields after the fifth come back as empty strings, not null.
            Assert.Equal(new[] { "1", "2", "3", "4", "5", "", "" }, new[] { objTest.PulseCountA, objTest.PulseCountB, objTest.FlowIndexA,
                objTest.FlowIndexB, objTest.FlowRateA, objTest.FlowRateB, objTest.SiteName });
            Assert.Throws<TextLoggerException>(() => Parse<WmrMessageResponseEventArgs>("&TEST"));
        }

        [Fact]
        public void ACheckedSettingCommandCarriesOnlyModifiedProperties()
        {
            // The as cast gives null if the logger builds a different builder type.
            WmrLoggerCommandBuilder objBuilder = new WmrLogger(CommsType.Remote, false).CreateCommandBuilder() as WmrLoggerCommandBuilder;
            XiLogWMRLoggerConfig objConfig = Rig.NewConfig();
            // With the check flag set and nothing modified, no command is produced at all.
            Assert.Equal("", objBuilder.SetReadBasicOperatingParams(objConfig, true));
            Assert.Equal("", objBuilder.SetChannelConfigurationDigital(objConfig, true));

            objConfig.HostNumber = "+4412";
            ((XiLogWMRChannelConfig)objConfig.Channels[1]).FRM = 10;
            // Only the changed HostNumber is filled in, as the fifth field, and every other
            // position is left empty between its commas.
            Assert.Equal("SETUP ,,,,+4412,", objBuilder.SetReadBasicOperatingParams(objConfig, true));
            // FRM on channel index 1 lands in the twelfth field, after eleven commas.
            Assert.Equal("CCD ,,,,,,,,,,,10", objBuilder.SetChannelConfigurationDigital(objConfig, true));
            // Without the check flag every field is written, and FRM is still 10 at the end.
            Assert.Equal("CCD 0,1,6,1,0,00:00,1,0,1,1,0,10", objBuilder.SetChannelConfigurationDigital(objConfig, false));
        }

        [Fact]
        public void AlarmDetailsNeedVersion211OrLater()
        {
            XiLogWMRLoggerConfig objConfig = Rig.NewConfig();
            objConfig.SoftwareVersion = "2.10";
            // "2.10" counts as below 2.11, so alarm details are not available for it.
            Assert.False(objConfig.IsVersion2_11orGreater());
            objConfig.SoftwareVersion = "2.11";
            Assert.True(objConfig.IsVersion2_11orGreater());
        }

        [Fact]
        public void RemoteMessagesAreCountedOncePerChangedGroup()
        {
            // Null arguments are enough here because only the config is read for counting.
            WmrDataManager objManager = new WmrDataManager(null, null, null);
            XiLogWMRLoggerConfig objConfig = Rig.NewConfig();
            Assert.Equal(0, objManager.CheckRemoteMessagesToSend(objConfig));

            objConfig.SiteName = "A";
            objConfig.MeterNumberB = "B";
            objConfig.EnableSMSReceipt = true;
            ((XiLogWMRChannelConfig)objConfig.Channels[0]).PIR = 2;
            ((XiLogWMRChannelConfig)objConfig.Channels[1]).MeterFlowIndex = 3;
            // Five changes give four messages, so at least two of them fall in the same message
            // group.
            Assert.Equal(4, objManager.CheckRemoteMessagesToSend(objConfig));
        }
    }
}
