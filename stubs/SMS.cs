// Stand-in for the outside library Valmebex.Logger.SMS (its reply flags) and for the SMS link: a
// message sent by a remote or internet logger reaches the attached device stand-in, and what the
// device sends by SMS reaches every listening logger.
using System;
using System.Collections.Generic;

namespace Valmebex.Logger.SMS
{
    public class SMSLogger
    {
        /// <summary>Flags of SMS-borne reports; Wmr10BitMessage has the bit of _10BitWMRBinaryMessage.</summary>
        [Flags]
        public enum SMSLoggerCommandFlags : ulong
        {
            Wmr10BitMessage = 0x0000000040000000,
        }
    }
}

namespace Stubs
{
    public static class SmsLink
    {
        private static WmrDevice s_objDevice;
        private static List<Action<byte[]>> s_lstListeners = new List<Action<byte[]>>();

        /// <summary>The device that messages sent through the link reach.</summary>
        public static void Attach(WmrDevice a_objDevice)
        {
            s_objDevice = a_objDevice;
        }

        public static void Listen(string a_strDescription, Action<byte[]> a_objListener)
        {
            lock (s_lstListeners)
            {
                s_lstListeners.Add(a_objListener);
            }
        }

        /// <summary>Sends a message to the device; false when no device is reachable.</summary>
        public static bool Send(byte[] a_arMessage)
        {
            WmrDevice objDevice = s_objDevice;
            if (objDevice == null)
            {
                return false;
            }
            objDevice.ReceiveSms(a_arMessage);
            return true;
        }

        /// <summary>Called by the device: hands its message to every listener.</summary>
        public static void Deliver(byte[] a_arMessage)
        {
            Action<byte[]>[] arListeners;
            lock (s_lstListeners)
            {
                arListeners = s_lstListeners.ToArray();
            }
            foreach (Action<byte[]> objListener in arListeners)
            {
                objListener(a_arMessage);
            }
        }
    }
}
