// Stand-in for SQL Server running on PostgreSQL: a command that rewrites its T-SQL and runs it through Npgsql.
using System;
using System.Data;
using System.Data.Common;
using Npgsql;

namespace SqlServerStandIn
{
    /// <summary>
    /// Runs CommandText through TSqlRewriter on Npgsql. Inside a transaction each run is guarded
    /// by a savepoint, so a failed statement undoes only itself and the transaction goes on, as
    /// on SQL Server. A text starting "Rollback;" rolls back the open transaction and runs the
    /// rest without one.
    /// </summary>
    public class SqlServerStandInCommand : DbCommand
    {
        internal const string Savepoint = "sqlserver_standin";

        private readonly SqlServerStandInParameterCollection m_oParameters = new SqlServerStandInParameterCollection();
        private SqlServerStandInConnection m_oConnection;

        public SqlServerStandInCommand()
        {
            CommandTimeout = 30;
            CommandType = CommandType.Text;
            UpdatedRowSource = UpdateRowSource.Both;
        }

        public SqlServerStandInCommand(string sCommandText, SqlServerStandInConnection oConnection)
            : this()
        {
            CommandText = sCommandText;
            m_oConnection = oConnection;
        }

        public override string CommandText { get; set; }

        /// <summary>
        /// A negative timeout is accepted here, unlike SqlCommand, which throws ArgumentException.
        /// </summary>
        public override int CommandTimeout { get; set; }

        public override CommandType CommandType { get; set; }

        public override bool DesignTimeVisible { get; set; }

        public override UpdateRowSource UpdatedRowSource { get; set; }

        protected override DbConnection DbConnection
        {
            get { return m_oConnection; }
            set { m_oConnection = (SqlServerStandInConnection)value; }
        }

        protected override DbParameterCollection DbParameterCollection { get { return m_oParameters; } }

        protected override DbTransaction DbTransaction { get; set; }

        /// <summary>
        /// Does nothing in this stub, unlike SqlCommand, which tries to cancel the running command
        /// on the server.
        /// </summary>
        public override void Cancel()
        {
        }

        public override void Prepare()
        {
        }

        protected override DbParameter CreateDbParameter()
        {
            return new SqlServerStandInParameter();
        }

        public override int ExecuteNonQuery()
        {
            SqlServerStandInTransaction oTransaction;
            using (NpgsqlCommand oCommand = MakeCommand(out oTransaction))
            {
                try
                {
                    int iRows = oCommand.ExecuteNonQuery();
                    ReleaseSavepoint(oTransaction);
                    return iRows;
                }
                catch (PostgresException oError)
                {
                    throw Failed(oError, oTransaction);
                }
            }
        }

        public override object ExecuteScalar()
        {
            using (DbDataReader oReader = ExecuteDbDataReader(CommandBehavior.Default))
            {
                object oValue = null;
                if (oReader.Read() && oReader.FieldCount > 0)
                {
                    oValue = oReader.GetValue(0);
                }
                return oValue;
            }
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior eBehavior)
        {
            SqlServerStandInTransaction oTransaction;
            NpgsqlCommand oCommand = MakeCommand(out oTransaction);
            try
            {
                return new SqlServerStandInDataReader(oCommand.ExecuteReader(eBehavior), oCommand, oTransaction);
            }
            catch (PostgresException oError)
            {
                oCommand.Dispose();
                throw Failed(oError, oTransaction);
            }
        }

        /// <summary>
        /// The Npgsql command for one run: rewritten text, current parameter values, and a
        /// savepoint when a transaction is open (oTransaction, else null).
        /// </summary>
        private NpgsqlCommand MakeCommand(out SqlServerStandInTransaction oTransaction)
        {
            if (m_oConnection == null)
            {
                throw new InvalidOperationException("The command has no connection.");
            }
            string sSql = CommandText ?? "";
            string sRest;
            if (TSqlRewriter.StartsWithRollback(sSql, out sRest))
            {
                if (m_oConnection.OpenTransaction != null)
                {
                    m_oConnection.OpenTransaction.Rollback();
                }
                sSql = sRest;
            }

            // CommandType is ignored, so a StoredProcedure name is run as rewritten SQL text,
            // unlike SqlCommand, which calls the named procedure.
            NpgsqlCommand oCommand = new NpgsqlCommand(TSqlRewriter.Rewrite(sSql), m_oConnection.Inner);
            oCommand.CommandTimeout = CommandTimeout;
            foreach (DbParameter oParameter in m_oParameters)
            {
                oCommand.Parameters.Add(SqlServerStandInParameter.ToNpgsql(oParameter));
            }
            // The transaction is taken from the connection and the DbTransaction property is
            // ignored, unlike SqlCommand, which throws when the connection has a transaction open
            // that is not set on the command.
            oTransaction = m_oConnection.OpenTransaction;
            if (oTransaction != null)
            {
                oCommand.Transaction = oTransaction.Inner;
                oTransaction.Inner.Save(Savepoint);
            }
            return oCommand;
        }

        internal static void ReleaseSavepoint(SqlServerStandInTransaction oTransaction)
        {
            if (oTransaction != null && oTransaction.Inner != null)
            {
                oTransaction.Inner.Release(Savepoint);
            }
        }

        /// <summary>
        /// Undoes the failed statement only and returns the exception to throw.
        /// </summary>
        internal static Exception Failed(PostgresException oError, SqlServerStandInTransaction oTransaction)
        {
            if (oTransaction != null && oTransaction.Inner != null)
            {
                oTransaction.Inner.Rollback(Savepoint);
            }
            return SqlServerStandInException.From(oError);
        }
    }
}
