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

    public static class ModelessMessageBox
    {
        /// <summary>Shows the text in a window of its own and returns at once.</summary>
        public static void Show(string a_strText)
        {
            Thread objThread = new Thread(delegate() { MessageBox.Show(a_strText); });
            objThread.IsBackground = true;
            objThread.Start();
        }

        /// <summary>Asks the user and returns the choice.</summary>
        public static DialogResult Show(string a_strText, string a_strCaption, MessageBoxButtons a_enButtons, MessageBoxIcon a_enIcon)
        {
            return MessageBox.Show(a_strText, a_strCaption, a_enButtons, a_enIcon);
        }
    }
}
