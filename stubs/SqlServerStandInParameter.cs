// Stand-in for SQL Server running on PostgreSQL: a command parameter, handed to Npgsql as @Name.
using System;
using System.Data;
using System.Data.Common;
using Npgsql;

namespace SqlServerStandIn
{
    /// <summary>
    /// A parameter such as @SqlStmt. Its value is read when the command runs, so a data adapter
    /// can set it row by row. Without a DbType set, Npgsql picks the type from the value.
    /// </summary>
    public class SqlServerStandInParameter : DbParameter
    {
        private DbType m_eDbType = DbType.String;
        private bool m_bDbTypeSet;

        public SqlServerStandInParameter()
        {
            Direction = ParameterDirection.Input;
            SourceVersion = DataRowVersion.Current;
        }

        public SqlServerStandInParameter(string sName, object oValue)
            : this()
        {
            ParameterName = sName;
            Value = oValue;
        }

        public override DbType DbType
        {
            get { return m_eDbType; }
            set { m_eDbType = value; m_bDbTypeSet = true; }
        }

        public override ParameterDirection Direction { get; set; }

        public override bool IsNullable { get; set; }

        public override string ParameterName { get; set; }

        public override int Size { get; set; }

        public override string SourceColumn { get; set; }

        public override bool SourceColumnNullMapping { get; set; }

        public override DataRowVersion SourceVersion { get; set; }

        public override object Value { get; set; }

        public override void ResetDbType()
        {
            m_eDbType = DbType.String;
            m_bDbTypeSet = false;
        }

        /// <summary>
        /// The Npgsql parameter for one run of a command; a null value is sent as NULL.
        /// </summary>
        internal static NpgsqlParameter ToNpgsql(DbParameter oParameter)
        {
            NpgsqlParameter oNpgsql = new NpgsqlParameter();
            oNpgsql.ParameterName = oParameter.ParameterName;
            SqlServerStandInParameter oOurs = oParameter as SqlServerStandInParameter;
            if (oOurs == null || oOurs.m_bDbTypeSet)
            {
                oNpgsql.DbType = oParameter.DbType;
            }
            oNpgsql.Direction = oParameter.Direction;
            if (oParameter.Size > 0)
            {
                oNpgsql.Size = oParameter.Size;
            }
            oNpgsql.Value = oParameter.Value ?? DBNull.Value;
            return oNpgsql;
        }
    }
}
