using System;
using System.Collections.Generic;
using System.Linq;
using PrimeWorks.DataBaseLibrary;
using Stubs;
using Valmebex.Logger;
using Valmebex.Logger.XiLog.Wmr;
using Valmebex.Logger.XiLog.Wmr.DB;
using Valmebex.SerialComms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WmrTests
{
    /// <summary>
    /// Joins the library as the example does: a device stand-in on a port of its own and on the SMS
    /// link, a local logger on that port, and a data manager with the host and a database.
    /// </summary>
    public class Rig
    {
        public readonly WmrDevice Device = new WmrDevice { ResetSeconds = 1 };
        public readonly HostStandIn Host = new HostStandIn();
        public readonly DataBase DataBase = new DataBase();
        public readonly WmrLogger Logger;
        public readonly WmrDataManager Manager;
        public readonly List<ProgressBarUpdateEventArgs> Progress = new List<ProgressBarUpdateEventArgs>();

        public Rig(object a_objDatabase = null)
        {
            string strPort = "COM-" + Guid.NewGuid();
            SerialPort.Attach(strPort, Device);
            SmsLink.Attach(Device);
            Logger = new WmrLogger(CommsType.Local);
            Logger.SerialPort.Settings.Port = strPort;
            Manager = new WmrDataManager(new PlugInStandIn(), Host, a_objDatabase ?? DataBase);
            Manager.ProgressBarUpdate += (s, e) => Progress.Add(e);
        }

        public static XiLogWMRLoggerConfig NewConfig()
        {
            XiLogWMRLoggerConfig objConfig = null;
            WmrDataManager.CreatWMRLoggerConfig(ref objConfig);
            return objConfig;
        }

        /// <summary>A config for a logger of both channels, with names, times and limits set.</summary>
        public static XiLogWMRLoggerConfig FullConfig()
        {
            XiLogWMRLoggerConfig objConfig = NewConfig();
            objConfig.SiteName = "Hill Road";
            objConfig.VirtualSiteName = "Hill Road B";
            objConfig.MeterNumberA = "M1";
            objConfig.HostNumber = "+441234";
            objConfig.AlarmNumber = "+445678";
            objConfig.SensorType = (int)WmrSensorType.SensorEnum.WMR_BOTH;
            objConfig.FlowRateUnits = 2;
            objConfig.MessageTransmitTime = new DateTime(3000, 1, 1, 14, 30, 0);
            objConfig.Period = 1;
            objConfig.MessageReceiveTime = new DateTime(3000, 1, 1, 15, 45, 0);
            objConfig.EnableSMSReceipt = true;
            objConfig.HighAlarmA = 20;
            objConfig.EnableHighAlarmA = true;
            ((XiLogWMRChannelConfig)objConfig.Channels[0]).MeterFlowIndex = 4321;
            ((XiLogWMRChannelConfig)objConfig.Channels[1]).MeterFlowIndex = 765;
            return objConfig;
        }

        public void Program(XiLogWMRLoggerConfig a_objConfig)
        {
            Assert.True(Manager.ProgramWmr(null, Logger, ref a_objConfig, 2));
        }

        /// <summary>Logs a day of a channel: flows 10, 11, ... 105 and the given meter index.</summary>
        public void LogDay(string a_strChannel, DateTime a_dtDay, double a_dblMeterIndex)
        {
            Device.Log(a_strChannel, a_dtDay, Enumerable.Range(10, 96).Select(i => (double)i).ToArray(), a_dblMeterIndex);
        }
    }
}
