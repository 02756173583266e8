// Stand-in for SQL Server running on PostgreSQL: the ADO.NET provider factory, registered under the invariant name "SqlServerStandIn".
using System.Data.Common;

namespace SqlServerStandIn
{
    /// <summary>
    /// Creates the stand-in's connections, commands, parameters and data adapters. Register it in
    /// app.config under system.data/DbProviderFactories with type
    /// "SqlServerStandIn.SqlServerStandInFactory, SqlServerStandIn".
    /// </summary>
    public sealed class SqlServerStandInFactory : DbProviderFactory
    {
        public static readonly SqlServerStandInFactory Instance = new SqlServerStandInFactory();

        private SqlServerStandInFactory()
        {
        }

        public override DbConnection CreateConnection()
        {
            return new SqlServerStandInConnection();
        }

        public override DbCommand CreateCommand()
        {
            return new SqlServerStandInCommand();
        }

        public override DbParameter CreateParameter()
        {
            return new SqlServerStandInParameter();
        }

        public override DbDataAdapter CreateDataAdapter()
        {
            return new SqlServerStandInDataAdapter();
        }

        public override DbConnectionStringBuilder CreateConnectionStringBuilder()
        {
            return new DbConnectionStringBuilder();
        }
    }
}
