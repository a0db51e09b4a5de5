/*
 * Carries a progress update as a progress type plus its value as text; both are fixed at
 * construction and exposed read-only.
 */
using System;

namespace Valmebex.Logger.XiLog.Wmr
{
    public class ProgressBarUpdateEventArgs : EventArgs
    {
        private enProgressType m_enProgressType;
        /// <summary>
        /// Starts empty, but the constructor overwrites it with whatever is passed, including null.
        /// </summary>
        private string m_strProgString = "";

        public enProgressType ProgressType
        {
            get { return m_enProgressType; }
        }

        public string ProgressValue
        {
            get { return m_strProgString; }
        }

        public ProgressBarUpdateEventArgs( enProgressType a_enProgressType, string a_strProgString )
        {
            m_enProgressType = a_enProgressType;
            m_strProgString = a_strProgString;
        }
    }
}
