// Stand-in for the host program (PrimeWorks.PlugIn): the host's command interface and the plug-in
// handle, and the in-memory host that keeps what the plug-in asks it to save. The host program
// itself is not rebuilt.
using System.Collections;
using System.Collections.Generic;
using DalleRex.CommonData;
using PrimeWorks.PlugIn;

namespace PrimeWorks.PlugIn
{
    /// <summary>The handle of a plug-in loaded by the host.</summary>
    public interface IPlugBI
    {
    }

    /// <summary>What the host offers its plug-ins.</summary>
    public interface IHostBI
    {
        object Execute(PlugCmd a_objCommand);
    }

    /// <summary>A command from a plug-in to the host, with its data.</summary>
    public class PlugCmd
    {
        public readonly IPlugBI Source;
        public readonly string Target;
        public readonly string Command;
        public readonly ArrayList Data;

        public PlugCmd(IPlugBI a_objSource, string a_strTarget, string a_strCommand, ArrayList a_arData)
        {
            Source = a_objSource;
            Target = a_strTarget;
            Command = a_strCommand;
            Data = a_arData;
        }
    }
}

namespace Stubs
{
    /// <summary>Stand-in for the plug-in handle the host gives the plug-in.</summary>
    public class PlugInStandIn : IPlugBI
    {
    }

    /// <summary>
    /// Stand-in for the host program: "savevirtualloggeddata" keeps the command's logging function
    /// (Data[0]) under its main site (Data[1]); other commands are refused.
    /// </summary>
    public class HostStandIn : IHostBI
    {
        private Dictionary<string, List<LoggingFunction>> m_dicSaved = new Dictionary<string, List<LoggingFunction>>();

        public object Execute(PlugCmd a_objCommand)
        {
            if (a_objCommand.Command != "savevirtualloggeddata")
            {
                return false;
            }
            string strMainSite = (string)a_objCommand.Data[1];
            if (!m_dicSaved.ContainsKey(strMainSite))
            {
                m_dicSaved[strMainSite] = new List<LoggingFunction>();
            }
            m_dicSaved[strMainSite].Add((LoggingFunction)a_objCommand.Data[0]);
            return true;
        }

        /// <summary>The logging functions saved under a main site, in the order they came.</summary>
        public List<LoggingFunction> Saved(string a_strMainSite)
        {
            List<LoggingFunction> lstSaved;
            return m_dicSaved.TryGetValue(a_strMainSite, out lstSaved) ? lstSaved : new List<LoggingFunction>();
        }
    }
}
