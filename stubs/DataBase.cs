// Stand-in for the outside library PrimeWorks.DataBaseLibrary: the local database (DataBase, which
// keeps configs in memory by site name) and the remote database server's interface, with its
// in-memory stand-in. No database server is rebuilt.
using System;
using System.Collections.Generic;
using System.Xml;
using DalleRex.CommonData;
using PrimeWorks.DataBaseLibrary;

namespace PrimeWorks.DataBaseLibrary
{
    public enum ObjectType
    {
        WMRLOGGER,
    }

    /// <summary>An object of the database: a logger site.</summary>
    public class PWObject
    {
        public readonly string Name;
        public readonly ObjectType Type;

        public PWObject(string a_strName, ObjectType a_enType)
        {
            Name = a_strName;
            Type = a_enType;
        }
    }

    public class ObjectManager
    {
        private DataBase m_objDataBase;

        public ObjectManager(DataBase a_objDataBase)
        {
            m_objDataBase = a_objDataBase;
        }

        /// <summary>The site of that name and type, or null.</summary>
        public PWObject FindObject(string a_strName, ObjectType a_enType, PWObject a_objParent, bool a_blnRecursive)
        {
            return m_objDataBase.Configs.ContainsKey(a_strName) ? new PWObject(a_strName, a_enType) : null;
        }
    }

    /// <summary>The local database, in memory: one config per site name.</summary>
    public class DataBase
    {
        private ObjectManager m_objManager;
        private Dictionary<string, object> m_dicConfigs = new Dictionary<string, object>();

        public DataBase()
        {
            m_objManager = new ObjectManager(this);
        }

        public ObjectManager Manager
        {
            get { return m_objManager; }
        }

        /// <summary>The configs by site name.</summary>
        public Dictionary<string, object> Configs
        {
            get { return m_dicConfigs; }
        }

        public object GetConfigData(PWObject a_objObject, Type a_objType)
        {
            object objConfig;
            return m_dicConfigs.TryGetValue(a_objObject.Name, out objConfig) && a_objType.IsInstanceOfType(objConfig) ? objConfig : null;
        }

        /// <summary>Keeps the config under the value of its SiteName property.</summary>
        public bool SetConfigData(object a_objConfig, bool a_blnVirtualSite)
        {
            string strSiteName = (string)a_objConfig.GetType().GetProperty("SiteName").GetValue(a_objConfig, null);
            m_dicConfigs[strSiteName] = a_objConfig;
            return true;
        }
    }

    /// <summary>The remote database server of a comms installation.</summary>
    public interface IRemoteDatabaseServer
    {
        bool SaveSite(XmlDocument a_xmlConfig);
        void SaveLogData(string a_strMainSite, LoggingFunction a_objLoggingFunction);
    }
}

namespace Stubs
{
    /// <summary>Stand-in for the remote database server, in memory.</summary>
    public class RemoteDatabaseStandIn : IRemoteDatabaseServer
    {
        public readonly List<XmlDocument> Sites = new List<XmlDocument>();
        public readonly Dictionary<string, List<LoggingFunction>> LogData = new Dictionary<string, List<LoggingFunction>>();

        public bool SaveSite(XmlDocument a_xmlConfig)
        {
            Sites.Add(a_xmlConfig);
            return true;
        }

        public void SaveLogData(string a_strMainSite, LoggingFunction a_objLoggingFunction)
        {
            if (!LogData.ContainsKey(a_strMainSite))
            {
                LogData[a_strMainSite] = new List<LoggingFunction>();
            }
            LogData[a_strMainSite].Add(a_objLoggingFunction);
        }
    }
}
