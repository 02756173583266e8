using System;
using System.Runtime.Serialization;

namespace Welririx.Core.Business
{
    /// <summary>
    /// Base of the code-table business objects: a code, its description and the dates it is in effect.
    /// </summary>
    public class ComponentCode : Component
    {
        protected ComponentCodeData _componentCodeData;
        private string m_sEffectiveDateColumn;
        private string m_sExpiryDateColumn;

        public ComponentCode()
        {
        }

        protected ComponentCode(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Names the table and its code columns; the code and description are the table's own
        /// properties, the two date columns decide IsEffective where the table has them.
        /// </summary>
        protected void Init(string sTableName, string sCommonID, string sCodeColumn, string sDescriptionColumn, string sEffectiveDateColumn, string sExpiryDateColumn)
        {
            m_sTableName = sTableName;
            m_sEffectiveDateColumn = sEffectiveDateColumn;
            m_sExpiryDateColumn = sExpiryDateColumn;
        }

        /// <summary>In effect from the effective date (if set) until before the expiry date (if set).</summary>
        public override bool IsEffective
        {
            get
            {
                DateTime dtNow = ServerApplication.GetDateNow();
                return (IsNull(m_sEffectiveDateColumn) || (DateTime)UnderlyingDataStore.GetValue(m_sEffectiveDateColumn) <= dtNow)
                    && (IsNull(m_sExpiryDateColumn) || (DateTime)UnderlyingDataStore.GetValue(m_sExpiryDateColumn) > dtNow);
            }
        }
    }
}
