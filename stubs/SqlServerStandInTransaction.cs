// Stand-in for SQL Server running on PostgreSQL: a transaction over Npgsql.
using System.Data;
using System.Data.Common;
using Npgsql;

namespace SqlServerStandIn
{
    /// <summary>
    /// Wraps an NpgsqlTransaction. Once it is committed or rolled back (also by a "Rollback;"
    /// batch), further Commit and Rollback calls do nothing.
    /// </summary>
    public class SqlServerStandInTransaction : DbTransaction
    {
        private readonly SqlServerStandInConnection m_oConnection;
        private readonly IsolationLevel m_eIsolationLevel;
        private NpgsqlTransaction m_oTransaction;

        internal SqlServerStandInTransaction(SqlServerStandInConnection oConnection, NpgsqlTransaction oTransaction, IsolationLevel eIsolationLevel)
        {
            m_oConnection = oConnection;
            m_oTransaction = oTransaction;
            m_eIsolationLevel = eIsolationLevel;
        }

        internal NpgsqlTransaction Inner { get { return m_oTransaction; } }

        public override IsolationLevel IsolationLevel { get { return m_eIsolationLevel; } }

        protected override DbConnection DbConnection { get { return m_oConnection; } }

        public override void Commit()
        {
            // After Commit or Rollback the inner transaction is null, so a repeated call returns
            // quietly here, whereas SqlTransaction throws InvalidOperationException once it has
            // completed.
            if (m_oTransaction != null)
            {
                try
                {
                    m_oTransaction.Commit();
                }
                finally
                {
                    Finish();
                }
            }
        }

        public override void Rollback()
        {
            if (m_oTransaction != null)
            {
                try
                {
                    m_oTransaction.Rollback();
                }
                finally
                {
                    Finish();
                }
            }
        }

        protected override void Dispose(bool bDisposing)
        {
            if (bDisposing && m_oTransaction != null)
            {
                m_oTransaction.Dispose();
                Finish();
            }
            base.Dispose(bDisposing);
        }

        private void Finish()
        {
            m_oTransaction = null;
            if (m_oConnection.OpenTransaction == this)
            {
                m_oConnection.OpenTransaction = null;
            }
        }
    }
}
