using System.Collections;
using System.Runtime.CompilerServices;

namespace Valmebex.Logger.XiLog.Wmr.DB
{
    /// <summary>
    /// The property values of a config by property name, and the names of the properties set since
    /// the config was made.
    /// </summary>
    internal class ConfigValues
    {
        #region Member Variables
        private Hashtable m_objValues = new Hashtable();
        private ArrayList m_arModified = new ArrayList();
        #endregion

        #region Methods
        /// <summary>
        /// The value of the calling property, or a_objDefault while it has not been set.
        /// </summary>
        public T Get<T>(T a_objDefault, [CallerMemberName] string a_strName = "")
        {
            return m_objValues.ContainsKey(a_strName) ? (T)m_objValues[a_strName] : a_objDefault;
        }

        /// <summary>
        /// Sets the value of the calling property and marks the property modified.
        /// </summary>
        public void Set(object a_objValue, [CallerMemberName] string a_strName = "")
        {
            m_objValues[a_strName] = a_objValue;
            if (!m_arModified.Contains(a_strName))
            {
                m_arModified.Add(a_strName);
            }
        }

        public bool IsDirty
        {
            get { return m_arModified.Count > 0; }
        }

        public string[] GetModifiedProperties()
        {
            return (string[])m_arModified.ToArray(typeof(string));
        }
        #endregion
    }
}
