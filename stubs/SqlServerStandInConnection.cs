// Stand-in for SQL Server running on PostgreSQL: a connection over Npgsql that takes a SQL Server-style connection string.
using System;
using System.Data;
using System.Data.Common;
using Npgsql;

namespace SqlServerStandIn
{
    /// <summary>
    /// Wraps an NpgsqlConnection. The connection string is handed to Npgsql as written
    /// (Server, Port, Database, User ID, Password are keywords it knows). It remembers its open
    /// transaction, because PostgreSQL transactions belong to the connection.
    /// </summary>
    public class SqlServerStandInConnection : DbConnection
    {
        private readonly NpgsqlConnection m_oConnection = new NpgsqlConnection();

        static SqlServerStandInConnection()
        {
            // DateTime values go to and come from timestamp columns as they are, whatever their Kind.
            AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
        }

        public SqlServerStandInConnection()
        {
        }

        public SqlServerStandInConnection(string sConnectionString)
        {
            ConnectionString = sConnectionString;
        }

        internal NpgsqlConnection Inner { get { return m_oConnection; } }

        internal SqlServerStandInTransaction OpenTransaction { get; set; }

        public override string ConnectionString
        {
            get { return m_oConnection.ConnectionString; }
            set { m_oConnection.ConnectionString = value; }
        }

        public override string Database { get { return m_oConnection.Database; } }

        public override string DataSource { get { return m_oConnection.DataSource; } }

        public override string ServerVersion { get { return m_oConnection.ServerVersion; } }

        public override ConnectionState State { get { return m_oConnection.State; } }

        protected override DbProviderFactory DbProviderFactory { get { return SqlServerStandInFactory.Instance; } }

        public override void Open()
        {
            m_oConnection.Open();
        }

        public override void Close()
        {
            OpenTransaction = null;
            m_oConnection.Close();
        }

        public override void ChangeDatabase(string sDatabaseName)
        {
            m_oConnection.ChangeDatabase(sDatabaseName);
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel eIsolationLevel)
        {
            OpenTransaction = new SqlServerStandInTransaction(this, m_oConnection.BeginTransaction(eIsolationLevel), eIsolationLevel);
            return OpenTransaction;
        }

        protected override DbCommand CreateDbCommand()
        {
            return new SqlServerStandInCommand(null, this);
        }

        protected override void Dispose(bool bDisposing)
        {
            if (bDisposing)
            {
                OpenTransaction = null;
                m_oConnection.Dispose();
            }
            base.Dispose(bDisposing);
        }
    }
}
