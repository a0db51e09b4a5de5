// The short example: it does the host program's part and no more. It makes the device stand-in
// with the readings of example/readings.csv (or the file given as argument), attaches it to a
// serial port name and the SMS link, and drives the library through WmrDataManager and WmrLogger.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using DalleRex.CommonData;
using PrimeWorks.DataBaseLibrary;
using Stubs;
using Valmebex.Logger;
using Valmebex.Logger.XiLog.Wmr;
using Valmebex.Logger.XiLog.Wmr.DB;
using Valmebex.SerialComms;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// Runs a fixed sequence and prints each result. It programs the logger over the local
        /// link, logs the file's days into the device and reads the config and data back. It then
        /// programs the logger remotely and reads it back by SMS report.
        /// </summary>
        public static void Main(string[] a_arArgs)
        {
            // The first argument, when given, is the readings path. Otherwise readings.csv is
            // looked for in the executable's directory.
            string strFile = a_arArgs.Length > 0 ? a_arArgs[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "readings.csv");
            WmrDevice objDevice = new WmrDevice();
            // The local logger is later given the same port name, COM1, as the device is attached
            // to here.
            SerialPort.Attach("COM1", objDevice);
            SmsLink.Attach(objDevice);

            // The host and database are passed to the manager. PrintHost later lists what the host
            // saved, and the database's Configs keys are printed.
            HostStandIn objHost = new HostStandIn();
            DataBase objDataBase = new DataBase();
            WmrLogger objLogger = new WmrLogger(CommsType.Local);
            objLogger.SerialPort.Settings.Port = "COM1";
            WmrDataManager objManager = new WmrDataManager(new PlugInStandIn(), objHost, objDataBase);
            objManager.ProgressBarUpdate += delegate(object sender, ProgressBarUpdateEventArgs e)
            {
                // Substring(9) drops the first nine characters of the progress type's name before
                // printing it with its value.
                Console.WriteLine("  progress {0}: {1}", e.ProgressType.ToString().Substring(9), e.ProgressValue);
            };

            XiLogWMRLoggerConfig objConfig = null;
            // The config starts as null and is filled through ref. Each property set after this
            // call is recorded as modified in the config.
            WmrDataManager.CreatWMRLoggerConfig(ref objConfig);
            objConfig.SiteName = "Reservoir";
            objConfig.VirtualSiteName = "Reservoir outlet";
            objConfig.SensorType = (int)WmrSensorType.SensorEnum.WMR_BOTH;
            objConfig.MessageTransmitTime = new DateTime(3000, 1, 1, 6, 30, 0);
            ((XiLogWMRChannelConfig)objConfig.Channels[0]).MeterFlowIndex = 1301;
            // Programming happens before the readings are logged. The result of ProgramWmr is
            // printed as returned.
            Console.WriteLine("ProgramWmr (local): " + objManager.ProgramWmr(null, objLogger, ref objConfig, 0));

            // Programming clears the logged data, so the days are logged afterwards.
            foreach (string strLine in File.ReadAllLines(strFile).Where(s => s.Length > 0 && !s.StartsWith("#")))
            {
                // Each line needs at least 99 comma-separated fields. Field 0 is a day offset from
                // today, so -2 means two days ago. Field 1 is passed to Log as given.
                string[] arFields = strLine.Split(',');
                // Fields 2 to 97 are the 96 flows of the day. The invariant culture reads "0.5" as
                // one half on any locale.
                double[] arFlows = arFields.Skip(2).Take(96).Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                objDevice.Log(arFields[1], DateTime.Today.AddDays(int.Parse(arFields[0])), arFlows, double.Parse(arFields[98], CultureInfo.InvariantCulture));
            }

            // The config read back shows whether the local programming took effect, for example
            // whether channel A's flow index is 1301.
            XiLogWMRLoggerConfig objRead = objManager.ReadWMRConfig(null, objLogger, true);
            Console.WriteLine("ReadWMRConfig: site {0}, virtual site {1}, transmit time {2:HH:mm}, flow index A {3}, serial {4}, version {5}",
                objRead.SiteName, objRead.VirtualSiteName, objRead.MessageTransmitTime, ((XiLogWMRChannelConfig)objRead.Channels[0]).MeterFlowIndex,
                objRead.SerialNumber, objRead.SoftwareVersion);

            Console.WriteLine("ReadBackWMRLocal (all days): " + objManager.ReadBackWMRLocal(null, objLogger, true, DateTime.Today, DateTime.Today));
            Console.WriteLine("Local database holds the config of: " + string.Join(", ", objDataBase.Configs.Keys.ToArray()));
            PrintHost(objHost, objConfig.SiteName);

            // This new config sets only MessageTransmitTime, so that property alone is listed as
            // modified and is the only one meant to be sent remotely.
            WmrLogger objRemote = new WmrLogger(CommsType.Remote);
            XiLogWMRLoggerConfig objChange = null;
            WmrDataManager.CreatWMRLoggerConfig(ref objChange);
            objChange.MessageTransmitTime = new DateTime(3000, 1, 1, 7, 45, 0);
            Console.WriteLine("CheckRemoteMessagesToSend: " + objManager.CheckRemoteMessagesToSend(objChange));
            // The device's MTT setting is printed next to the result to show whether the remote
            // change reached it.
            Console.WriteLine("ProgramWmr (remote): {0}; the device's transmit time is now {1}", objManager.ProgramWmr(null, objRemote, ref objChange, 0),
                objDevice.Setting("MTT", 0));

            // A separate host keeps what the SMS report saves apart from what the local readback
            // saved.
            HostStandIn objSmsHost = new HostStandIn();
            // The handler is attached before the readback call, so reports raised during that call
            // reach it.
            objRemote._10BitWMRMessageResponseReceived += delegate(object sender, _10BitWMRMessageResponseEventArgs e)
            {
                Console.WriteLine("  10-bit report: channel {0}, {1:yyyy-MM-dd HH:mm} to {2:yyyy-MM-dd HH:mm}, meter index {3}",
                    e.Channel, e.StartDateTime, e.EndDateTime, e.MeterNumber);
                // The main site is passed for both site arguments, with the message type, values
                // and meter number taken from the report.
                WmrDataManager.SaveSMSLoggedData(e.Channel, objConfig.SiteName, objConfig.SiteName, e.StartDateTime, e.Units, e.FlowTotalUnits,
                    e.enMessageType, e.DataValues, new PlugInStandIn(), objSmsHost, e.MeterNumber);
            };
            Console.WriteLine("ReabackWmrRemote: " + objManager.ReabackWmrRemote(objRemote, "A", DateTime.Today, DateTime.Today));
            Console.WriteLine("Saved from the SMS report:");
            PrintHost(objSmsHost, objConfig.SiteName);
        }

        private static void PrintHost(HostStandIn a_objHost, string a_strMainSite)
        {
            // Enumerable.First throws on a logging function with no readings. Each listed function
            // is therefore expected to hold at least one reading.
            foreach (LoggingFunction objFunction in a_objHost.Saved(a_strMainSite))
            {
                Console.WriteLine("  host: {0} / {1} {2}: {3} readings, {4:yyyy-MM-dd HH:mm} = {5}, ..., {6:yyyy-MM-dd HH:mm} = {7}",
                    objFunction.SiteName, objFunction.Name, objFunction.ReadingsType.Type, objFunction.Readings.Count,
                    objFunction.Readings.Keys.First(), objFunction.Readings.Values.First(), objFunction.Readings.Keys.Last(), objFunction.Readings.Values.Last());
            }
        }
    }
}
