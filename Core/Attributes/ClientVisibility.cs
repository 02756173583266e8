using System;

namespace Welririx.Core.Attributes
{
    /// <summary>
    /// Where a member is visible to clients: marks members that distribution or the generated web
    /// services leave out.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class ClientVisibility : Attribute
    {
        /// <summary>
        /// The options, combinable.
        /// </summary>
        [Flags]
        public enum VisibilityLevel
        {
            Distribution = 1,
            WebServiceIgnore = 2
        }

        private readonly VisibilityLevel m_eLevel;

        public ClientVisibility(VisibilityLevel eLevel)
        {
            m_eLevel = eLevel;
        }

        /// <summary>True when every option of eLevel is set on this attribute.</summary>
        public bool IsOptionSet(VisibilityLevel eLevel)
        {
            return eLevel != 0 && (m_eLevel & eLevel) == eLevel;
        }
    }
}
