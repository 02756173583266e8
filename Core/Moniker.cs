using System.Reflection;

namespace Welririx.Core
{
    /// <summary>
    /// Where a business-object family lives: its DLL as registered in the agency configuration, and
    /// the assembly once it is loaded.
    /// </summary>
    public class Moniker
    {
        private readonly string m_sAssemblyPath;
        private readonly string m_sAssemblyName;
        private Assembly m_oAssembly;

        internal Moniker(string sAssemblyPath, string sAssemblyName, Assembly oAssembly)
        {
            m_sAssemblyPath = sAssemblyPath;
            m_sAssemblyName = sAssemblyName;
            m_oAssembly = oAssembly;
        }

        /// <summary>The family's assembly; null until it is loaded.</summary>
        public Assembly Assembly
        {
            get { return m_oAssembly; }
            set { m_oAssembly = value; }
        }

        /// <summary>Full path of the family DLL.</summary>
        public string AssemblyPath { get { return m_sAssemblyPath; } }

        /// <summary>The DLL's file name without its extension.</summary>
        public string AssemblyName { get { return m_sAssemblyName; } }
    }
}
