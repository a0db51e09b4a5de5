// Stand-in for the outside library Valmebex.SerialComms: a serial port that, instead of a COM port,
// joins a port name to a device stand-in in the same process (SerialPort.Attach).
using System;
using System.Collections.Generic;
using System.Threading;

namespace Valmebex.SerialComms
{
    public enum BaudRate
    {
        SR_9600bps = 9600,
        SR_19200bps = 19200,
        SR_38400bps = 38400,
    }

    public enum Parity
    {
        NONE,
        ODD,
        EVEN,
    }

    public enum StopBits
    {
        ONE_STOP_BIT,
        TWO_STOP_BITS,
    }

    public enum FlowControl
    {
        NONE,
        HARDWARE,
    }

    /// <summary>What sits at the other end of a port.</summary>
    public interface ISerialDevice
    {
        void Receive(SerialPort a_objPort, byte[] a_arData);
    }

    public class SerialPortSettings
    {
        public string Port = "";
        public BaudRate BaudRate;
        public Parity Parity;
        public int DataBits;
        public StopBits StopBits;
        public FlowControl FlowControl;
    }

    public class SerialPort
    {
        private static Dictionary<string, ISerialDevice> s_dicDevices = new Dictionary<string, ISerialDevice>();

        private SerialPortSettings m_objSettings = new SerialPortSettings();
        private bool m_blnSetUp;
        private ISerialDevice m_objDevice;

        public int SendDelay;
        public int ReceiveDelay;
        public string IncomingStringTerminator = "\n";

        /// <summary>Raised with the bytes the device sends.</summary>
        public event Action<byte[]> DataReceived;

        /// <summary>Puts a device at the end of the port with this name.</summary>
        public static void Attach(string a_strPort, ISerialDevice a_objDevice)
        {
            lock (s_dicDevices)
            {
                s_dicDevices[a_strPort] = a_objDevice;
            }
        }

        public SerialPortSettings Settings
        {
            get { return m_objSettings; }
        }

        public bool IsOpen
        {
            get { return m_objDevice != null; }
        }

        public void SetUpConnection(BaudRate a_enBaudRate, Parity a_enParity, int a_intDataBits, StopBits a_enStopBits, FlowControl a_enFlowControl)
        {
            m_objSettings.BaudRate = a_enBaudRate;
            m_objSettings.Parity = a_enParity;
            m_objSettings.DataBits = a_intDataBits;
            m_objSettings.StopBits = a_enStopBits;
            m_objSettings.FlowControl = a_enFlowControl;
            m_blnSetUp = true;
        }

        /// <summary>Opens the port named in Settings; a port with no line settings does not open.</summary>
        public bool Open()
        {
            lock (s_dicDevices)
            {
                s_dicDevices.TryGetValue(m_objSettings.Port ?? "", out m_objDevice);
            }
            if (!m_blnSetUp)
            {
                m_objDevice = null;
            }
            return IsOpen;
        }

        public void Close()
        {
            m_objDevice = null;
        }

        public bool Write(byte[] a_arData)
        {
            ISerialDevice objDevice = m_objDevice;
            if (objDevice == null)
            {
                return false;
            }
            Thread.Sleep(SendDelay);
            objDevice.Receive(this, a_arData);
            return true;
        }

        /// <summary>Called by the device: hands its bytes to the reader of an open port.</summary>
        public void Deliver(byte[] a_arData)
        {
            if (IsOpen && DataReceived != null)
            {
                Thread.Sleep(ReceiveDelay);
                DataReceived(a_arData);
            }
        }
    }
}
