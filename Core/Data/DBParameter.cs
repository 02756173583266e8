using System.Collections.Generic;
using System.Data;

namespace Welririx.Core.Data
{
    /// <summary>
    /// A named statement parameter (@Name) with its value and type.
    /// </summary>
    public class DBParameter
    {
        /// <summary>
        /// Value may be null, and DataSource then sends DBNull.Value. Name goes to the command
        /// unchanged, so it includes the @.
        /// </summary>
        public DBParameter(string sName, object oValue, DbType eType)
        {
            Name = sName;
            Value = oValue;
            Type = eType;
        }

        public string Name { get; private set; }

        public object Value { get; private set; }

        public DbType Type { get; private set; }
    }

    public class DBParameterCollection : List<DBParameter>
    {
        public DBParameterCollection()
        {
        }
    }
}
