// Stand-in for the outside library PrimeWorks.CommonLib: message boxes and the date formats of the
// host's language, holding only the members WmrLogger's sources call.
using System.Globalization;
using System.Threading;
using System.Windows.Forms;

namespace PrimeWorks.CommonLib
{
    public class LanguageConversion
    {
        /// <summary>The date format the logger reads.</summary>
        public DateTimeFormatInfo DateTimeFormat
        {
            get { return CultureInfo.InvariantCulture.DateTimeFormat; }
        }
    }

    /// <summary>Message boxes, all shown by one window thread of their own.</summary>
    public static class ModelessMessageBox
    {
        private static Control s_objWindowThread;

        private static Control WindowThread()
        {
            lock (typeof(ModelessMessageBox))
            {
                if (s_objWindowThread == null)
                {
                    ManualResetEvent objReady = new ManualResetEvent(false);
                    Thread objThread = new Thread(delegate()
                    {
                        s_objWindowThread = new Control();
                        s_objWindowThread.CreateControl();
                        objReady.Set();
                        Application.Run();
                    });
                    objThread.IsBackground = true;
                    objThread.Start();
                    objReady.WaitOne();
                }
                return s_objWindowThread;
            }
        }

        /// <summary>Shows the text in a window and returns at once.</summary>
        public static void Show(string a_strText)
        {
            WindowThread().BeginInvoke(new MethodInvoker(delegate() { MessageBox.Show(a_strText); }));
        }

        /// <summary>Asks the user and returns the choice.</summary>
        public static DialogResult Show(string a_strText, string a_strCaption, MessageBoxButtons a_enButtons, MessageBoxIcon a_enIcon)
        {
            return (DialogResult)WindowThread().Invoke(new System.Func<DialogResult>(delegate() { return MessageBox.Show(a_strText, a_strCaption, a_enButtons, a_enIcon); }));
        }
    }
}
