using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Data.Common;

namespace Welririx.Core.Data
{
    /// <summary>
    /// The provider's own values, such as the value it writes for NULL.
    /// </summary>
    public class CDBType
    {
        /// <summary>
        /// Always DBNull.Value, for every provider.
        /// </summary>
        public object _DBNull { get { return DBNull.Value; } }
    }

    /// <summary>
    /// One database: the connection string of that name in the configuration, and the ADO.NET provider
    /// factory its providerName names (System.Data.SqlClient when none is given). It keeps one open
    /// connection and one transaction at a time; nested BeginTransaction calls join the open one.
    /// </summary>
    public class CDBProvider
    {
        private readonly string m_sName;
        private readonly string m_sConnectionString;
        private readonly DbProviderFactory m_oFactory;
        private readonly PlatformVendor m_ePlatformVendor;
        private readonly ProviderType m_eProviderType;
        private readonly CDBType m_oDBType = new CDBType();
        private DbConnection m_oConnection;
        private DbTransaction m_oTransaction;
        private int m_iTransactionDepth;

        public CDBProvider(string sName)
        {
            ConnectionStringSettings oSettings = ConfigurationManager.ConnectionStrings[sName];
            if (oSettings == null)
            {
                throw new ConfigurationErrorsException("No connection string named " + sName);
            }
            // An empty or missing providerName falls back to System.Data.SqlClient.
            string sProviderName = string.IsNullOrEmpty(oSettings.ProviderName) ? "System.Data.SqlClient" : oSettings.ProviderName;
            m_sName = sName;
            m_sConnectionString = oSettings.ConnectionString;
            m_oFactory = DbProviderFactories.GetFactory(sProviderName);
            // Any provider name containing Oracle, in any case, counts as Oracle. Every other
            // name, an ODBC one included, counts as SQL Server.
            m_ePlatformVendor = sProviderName.IndexOf("Oracle", StringComparison.OrdinalIgnoreCase) >= 0 ? PlatformVendor.Oracle : PlatformVendor.SQLServer;
            m_eProviderType = ProviderType.SqlServer;
            if (m_ePlatformVendor == PlatformVendor.Oracle)
            {
                // Odbc is tested before ManagedDataAccess. Any other Oracle name gives plain
                // Oracle.
                m_eProviderType = sProviderName.IndexOf("Odbc", StringComparison.OrdinalIgnoreCase) >= 0 ? ProviderType.OracleODBC
                    : sProviderName.IndexOf("ManagedDataAccess", StringComparison.OrdinalIgnoreCase) >= 0 ? ProviderType.OracleODPManaged
                    : ProviderType.Oracle;
            }
        }

        public string Name { get { return m_sName; } }

        public string ConnectionString { get { return m_sConnectionString; } }

        public PlatformVendor PlatformVendor { get { return m_ePlatformVendor; } }

        public ProviderType DBProviderType { get { return m_eProviderType; } }

        public CDBType DBType { get { return m_oDBType; } }

        public int GetInt(object oValue)
        {
            return ServerApplication.GetInt(oValue);
        }

        public int ExecuteScalarAsInt(string sSql)
        {
            DataSet oDataSet;
            // This runs through DataServices, so the statement joins the open transaction.
            Result oResult = DataServices.ExecSQL(this, sSql, null, out oDataSet);
            if (!oResult.IsSuccess || oResult.IsNoDataFound)
            {
                // Gives -1 when the statement fails or selects no row; a stored -1 reads the same.
                return -1;
            }
            return GetInt(oDataSet.Tables[0].Rows[0][0]);
        }

        public bool ExecuteScalarAsBool(string sSql)
        {
            // False also on failure or no row, since -1 is not above 0.
            return ExecuteScalarAsInt(sSql) > 0;
        }

        public Result BeginTransaction()
        {
            try
            {
                // Only the outermost call opens a database transaction. If that throws, the depth
                // stays as it was and the error comes back as a Result.
                if (m_iTransactionDepth == 0)
                {
                    m_oTransaction = Connection.BeginTransaction();
                }
                m_iTransactionDepth++;
                return Result.Success;
            }
            catch (Exception ex)
            {
                return ToResult(ex);
            }
        }

        public Result BeginTransaction(string sTransactionName)
        {
            return BeginTransaction();
        }

        public Result Commit()
        {
            // Only the outermost Commit ends the transaction; inner ones just count down. Begin,
            // Begin, Commit leaves depth 1 with nothing committed, and the next Commit commits.
            if (m_iTransactionDepth > 1)
            {
                m_iTransactionDepth--;
                return Result.Success;
            }
            return EndTransaction(true);
        }

        public Result Commit(string sTransactionName)
        {
            return Commit();
        }

        public Result Rollback()
        {
            // Rolls back the whole transaction at any depth and resets the depth to 0. The outer
            // Commit calls that follow find no transaction and return Success.
            return EndTransaction(false);
        }

        public Result Rollback(string sTransactionName)
        {
            return Rollback();
        }

        /// <summary>
        /// Builds the INSERT and UPDATE commands of owner.table from its columns, the UPDATE keyed on the
        /// listed columns' original values. Without bResetRecord the columns the database numbers itself are
        /// left to it; with it the INSERT writes them under SET IDENTITY_INSERT. The UPDATE never sets them.
        /// </summary>
        public Result ConstructUpdateAndInsertCommands(string sOwner, string sTableName, ArrayList aPrimaryKeys, bool bResetRecord,
            ref IDbCommand oInsert, ref IDbCommand oUpdate)
        {
            string sTable = sOwner + "." + sTableName;
            try
            {
                DataTable oSchema;
                // WHERE 1 = 0 selects no row, but SchemaOnly with KeyInfo still reports each
                // column's type and IsAutoIncrement.
                using (DbCommand oSelect = CreateCommand("SELECT * FROM " + sTable + " WHERE 1 = 0"))
                using (DbDataReader oReader = oSelect.ExecuteReader(CommandBehavior.SchemaOnly | CommandBehavior.KeyInfo))
                {
                    oSchema = oReader.GetSchemaTable();
                }
                DbCommand oInsertCommand = CreateCommand(null);
                DbCommand oUpdateCommand = CreateCommand(null);
                string sColumns = "", sValues = "", sSet = "", sWhere = "";
                bool bIdentity = false;
                foreach (DataRow oColumn in oSchema.Rows)
                {
                    string sColumn = (string)oColumn["ColumnName"];
                    // IsAutoIncrement can be DBNull, which counts as false.
                    bool bAutoIncrement = oColumn["IsAutoIncrement"] is bool && (bool)oColumn["IsAutoIncrement"];
                    if (!bResetRecord && bAutoIncrement)
                    {
                        continue;
                    }
                    // Set only with bResetRecord, as identity columns are skipped otherwise.
                    bIdentity |= bAutoIncrement;
                    DbType eType = ToDbType((Type)oColumn["DataType"]);
                    sColumns += (sColumns.Length > 0 ? ", " : "") + sColumn;
                    sValues += (sValues.Length > 0 ? ", " : "") + "@" + sColumn;
                    oInsertCommand.Parameters.Add(CreateParameter("@" + sColumn, eType, sColumn, DataRowVersion.Current));
                    if (!bAutoIncrement)
                    {
                        sSet += (sSet.Length > 0 ? ", " : "") + sColumn + " = @" + sColumn;
                        // Each command gets its own parameter object, since a provider parameter
                        // belongs to one collection.
                        oUpdateCommand.Parameters.Add(CreateParameter("@" + sColumn, eType, sColumn, DataRowVersion.Current));
                    }
                }
                foreach (string sKey in aPrimaryKeys)
                {
                    // Quotes are doubled for the DataTable.Select filter. A key not found in the
                    // schema still goes into the WHERE, typed as String.
                    DataRow[] aKeyColumn = oSchema.Select("ColumnName = '" + sKey.Replace("'", "''") + "'");
                    DbType eType = aKeyColumn.Length > 0 ? ToDbType((Type)aKeyColumn[0]["DataType"]) : DbType.String;
                    sWhere += (sWhere.Length > 0 ? " AND " : "") + sKey + " = @Original_" + sKey;
                    // The key is matched on the row's original value, so an UPDATE that changes a
                    // key column still finds its row.
                    oUpdateCommand.Parameters.Add(CreateParameter("@Original_" + sKey, eType, sKey, DataRowVersion.Original));
                }
                oInsertCommand.CommandText = "INSERT INTO " + sTable + " (" + sColumns + ") VALUES (" + sValues + ")";
                if (bIdentity)
                {
                    // With bResetRecord on dbo.T(ID identity, Name) the text is "SET
                    // IDENTITY_INSERT dbo.T ON; INSERT INTO dbo.T (ID, Name) VALUES (@ID, @Name);
                    // SET IDENTITY_INSERT dbo.T OFF".
                    oInsertCommand.CommandText = "SET IDENTITY_INSERT " + sTable + " ON; " + oInsertCommand.CommandText + "; SET IDENTITY_INSERT " + sTable + " OFF";
                }
                oUpdateCommand.CommandText = "UPDATE " + sTable + " SET " + sSet + " WHERE " + sWhere;
                // The refs are set only on success; on failure the caller's commands are left as
                // they were.
                oInsert = oInsertCommand;
                oUpdate = oUpdateCommand;
                return Result.Success;
            }
            catch (Exception ex)
            {
                return ToResult(ex);
            }
        }

        /// <summary>
        /// A command on this provider's connection, in its open transaction if there is one.
        /// </summary>
        internal DbCommand CreateCommand(string sSql)
        {
            DbCommand oCommand = Connection.CreateCommand();
            oCommand.CommandText = sSql;
            // The transaction is taken when the command is built. A command made before
            // BeginTransaction stays outside it until Enlist sets it again.
            oCommand.Transaction = m_oTransaction;
            return oCommand;
        }

        internal void Enlist(IDbCommand oCommand)
        {
            // A null command is skipped, so callers can enlist an insert or update command that
            // was never set.
            if (oCommand != null)
            {
                oCommand.Connection = Connection;
                oCommand.Transaction = m_oTransaction;
            }
        }

        internal DbDataAdapter CreateDataAdapter()
        {
            return m_oFactory.CreateDataAdapter();
        }

        internal DbParameter CreateParameter(string sName, DbType eType, string sSourceColumn, DataRowVersion eVersion)
        {
            DbParameter oParameter = m_oFactory.CreateParameter();
            oParameter.ParameterName = sName;
            oParameter.DbType = eType;
            oParameter.SourceColumn = sSourceColumn;
            oParameter.SourceVersion = eVersion;
            return oParameter;
        }

        /// <summary>
        /// A failed call as a Result: a missing table or view gives code 6006.
        /// </summary>
        internal static Result ToResult(Exception ex)
        {
            // Decided by the message text, not the exception type; any other failure gives 6000.
            long lCode = ex.Message.IndexOf("Invalid object name", StringComparison.OrdinalIgnoreCase) >= 0 ? 6006 : 6000;
            return new Result(lCode, ResultSeverity.Error, ex.Message, ex);
        }

        private static DbType ToDbType(Type oType)
        {
            switch (Type.GetTypeCode(oType))
            {
                case TypeCode.Int16: return DbType.Int16;
                case TypeCode.Int32: return DbType.Int32;
                case TypeCode.Int64: return DbType.Int64;
                case TypeCode.Decimal: return DbType.Decimal;
                case TypeCode.Double: return DbType.Double;
                case TypeCode.Boolean: return DbType.Boolean;
                case TypeCode.DateTime: return DbType.DateTime;
                case TypeCode.String: return DbType.String;
            }
            // Types not listed, such as Guid, Byte or Single, map to Object. byte[] is checked
            // after the switch because its TypeCode is Object.
            return oType == typeof(byte[]) ? DbType.Binary : DbType.Object;
        }

        private DbConnection Connection
        {
            get
            {
                if (m_oConnection == null)
                {
                    m_oConnection = m_oFactory.CreateConnection();
                    m_oConnection.ConnectionString = m_sConnectionString;
                }
                // Every access reopens a connection found not Open. The same connection object
                // serves all commands of this provider.
                if (m_oConnection.State != ConnectionState.Open)
                {
                    m_oConnection.Open();
                }
                return m_oConnection;
            }
        }

        private Result EndTransaction(bool bCommit)
        {
            Result oResult = Result.Success;
            DbTransaction oTransaction = m_oTransaction;
            m_oTransaction = null;
            // The state is cleared before Commit or Rollback runs. Even when that call fails the
            // provider holds no transaction, and the next BeginTransaction opens a new one.
            m_iTransactionDepth = 0;
            if (oTransaction == null)
            {
                return oResult;
            }
            try
            {
                if (bCommit)
                {
                    oTransaction.Commit();
                }
                else
                {
                    oTransaction.Rollback();
                }
            }
            catch (Exception ex)
            {
                oResult = ToResult(ex);
            }
            finally
            {
                // Disposed whether Commit or Rollback succeeded or not.
                oTransaction.Dispose();
            }
            return oResult;
        }
    }
}
