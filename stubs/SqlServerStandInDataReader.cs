// Stand-in for SQL Server running on PostgreSQL: a data reader over Npgsql that gives column names upper-case.
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using Npgsql;

namespace SqlServerStandIn
{
    /// <summary>
    /// Wraps an NpgsqlDataReader. PostgreSQL folds unquoted names to lower case; SQL Server gives
    /// them as the code wrote them, which is upper case, so GetName and the schema table answer
    /// upper-case. Closing it releases the command's savepoint.
    /// </summary>
    public class SqlServerStandInDataReader : DbDataReader
    {
        private readonly NpgsqlDataReader m_oReader;
        private readonly NpgsqlCommand m_oCommand;
        private readonly SqlServerStandInTransaction m_oTransaction;
        private bool m_bClosed;

        internal SqlServerStandInDataReader(NpgsqlDataReader oReader, NpgsqlCommand oCommand, SqlServerStandInTransaction oTransaction)
        {
            m_oReader = oReader;
            m_oCommand = oCommand;
            m_oTransaction = oTransaction;
        }

        public override string GetName(int iOrdinal)
        {
            return m_oReader.GetName(iOrdinal).ToUpperInvariant();
        }

        public override DataTable GetSchemaTable()
        {
            DataTable oTable = m_oReader.GetSchemaTable();
            if (oTable != null)
            {
                foreach (DataRow oRow in oTable.Rows)
                {
                    oRow["ColumnName"] = oRow["ColumnName"].ToString().ToUpperInvariant();
                }
            }
            return oTable;
        }

        /// <summary>
        /// A PostgreSQL error here is rethrown as whatever SqlServerStandInCommand.Failed returns,
        /// not as the SqlException that SqlDataReader raises.
        /// </summary>
        public override bool Read()
        {
            try
            {
                return m_oReader.Read();
            }
            catch (PostgresException oError)
            {
                throw SqlServerStandInCommand.Failed(oError, m_oTransaction);
            }
        }

        public override bool NextResult()
        {
            try
            {
                return m_oReader.NextResult();
            }
            catch (PostgresException oError)
            {
                throw SqlServerStandInCommand.Failed(oError, m_oTransaction);
            }
        }

        /// <summary>
        /// Unlike SqlDataReader.Close, this also disposes the Npgsql command. m_bClosed is set
        /// before the inner close, so a second call does nothing, even when the first one threw.
        /// </summary>
        public override void Close()
        {
            if (m_bClosed)
            {
                return;
            }
            m_bClosed = true;
            NpgsqlConnection oConnection = m_oCommand.Connection;
            try
            {
                m_oReader.Close();
            }
            catch (PostgresException oError)
            {
                throw SqlServerStandInCommand.Failed(oError, m_oTransaction);
            }
            finally
            {
                m_oCommand.Dispose();
            }
            if (oConnection != null && oConnection.State == ConnectionState.Open)
            {
                SqlServerStandInCommand.ReleaseSavepoint(m_oTransaction);
            }
        }

        protected override void Dispose(bool bDisposing)
        {
            if (bDisposing)
            {
                Close();
            }
            base.Dispose(bDisposing);
        }

        public override int GetOrdinal(string sName) { return m_oReader.GetOrdinal(sName); }
        public override object this[int iOrdinal] { get { return m_oReader[iOrdinal]; } }
        public override object this[string sName] { get { return m_oReader[sName]; } }
        public override int Depth { get { return m_oReader.Depth; } }
        public override int FieldCount { get { return m_oReader.FieldCount; } }
        public override bool HasRows { get { return m_oReader.HasRows; } }
        public override bool IsClosed { get { return m_oReader.IsClosed; } }
        public override int RecordsAffected { get { return m_oReader.RecordsAffected; } }
        public override bool GetBoolean(int iOrdinal) { return m_oReader.GetBoolean(iOrdinal); }
        public override byte GetByte(int iOrdinal) { return m_oReader.GetByte(iOrdinal); }
        public override long GetBytes(int iOrdinal, long lOffset, byte[] aBuffer, int iBufferOffset, int iLength) { return m_oReader.GetBytes(iOrdinal, lOffset, aBuffer, iBufferOffset, iLength); }
        public override char GetChar(int iOrdinal) { return m_oReader.GetChar(iOrdinal); }
        public override long GetChars(int iOrdinal, long lOffset, char[] aBuffer, int iBufferOffset, int iLength) { return m_oReader.GetChars(iOrdinal, lOffset, aBuffer, iBufferOffset, iLength); }
        /// <summary>
        /// This gives PostgreSQL's type names, such as integer or text, not SQL Server's int or
        /// nvarchar.
        /// </summary>
        public override string GetDataTypeName(int iOrdinal) { return m_oReader.GetDataTypeName(iOrdinal); }
        public override DateTime GetDateTime(int iOrdinal) { return m_oReader.GetDateTime(iOrdinal); }
        public override decimal GetDecimal(int iOrdinal) { return m_oReader.GetDecimal(iOrdinal); }
        public override double GetDouble(int iOrdinal) { return m_oReader.GetDouble(iOrdinal); }
        public override Type GetFieldType(int iOrdinal) { return m_oReader.GetFieldType(iOrdinal); }
        public override float GetFloat(int iOrdinal) { return m_oReader.GetFloat(iOrdinal); }
        public override Guid GetGuid(int iOrdinal) { return m_oReader.GetGuid(iOrdinal); }
        public override short GetInt16(int iOrdinal) { return m_oReader.GetInt16(iOrdinal); }
        public override int GetInt32(int iOrdinal) { return m_oReader.GetInt32(iOrdinal); }
        public override long GetInt64(int iOrdinal) { return m_oReader.GetInt64(iOrdinal); }
        public override string GetString(int iOrdinal) { return m_oReader.GetString(iOrdinal); }
        public override object GetValue(int iOrdinal) { return m_oReader.GetValue(iOrdinal); }
        public override int GetValues(object[] aValues) { return m_oReader.GetValues(aValues); }
        public override bool IsDBNull(int iOrdinal) { return m_oReader.IsDBNull(iOrdinal); }
        public override IEnumerator GetEnumerator() { return new DbEnumerator(this); }
    }
}
