/*
 * Runs SQL for a metadata-driven schema tool and parses the CREATE statements it generates. Each
 * Execute helper builds a new DataSource on the caller's CDBProvider, runs the statement inside a
 * provider transaction, commits or rolls back, and can record the statement and its outcome
 * through LogIt in METADATA.DBLOG. Schema changes that are not run at once are stored as rows in
 * METADATA.DBPENDINGMODIFICATIONS through AddCommand, which the owner-creation and
 * foreign-key-drop helpers use instead of executing. Vendor differences are chosen at run time
 * from oProvider.PlatformVendor, and anything other than SQL Server takes the Oracle path. Shared
 * state is a static cache of tablespace names per user and type, filled by GetTablespace and
 * updated by SetTablespace.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using System.Data;
using Welririx.Core;
using Welririx.Core.Data;

namespace Welririx.MetaData
{
    /// <summary>
    /// Static helper methods..  They can be publicly accessed.
    /// </summary>
    public class StaticHelpers
    {
        /// <summary>
        /// Format for the SQL Server log row: {0} is the statement and {1} the error text, both
        /// already quote-doubled by LogIt; no LOGKEY is supplied, so that column gets whatever
        /// value the table itself provides.
        /// </summary>
        private static string m_sInsertFormat_SqlServer = "INSERT INTO METADATA.DBLOG (SQLSTMT, ERROR) VALUES( '{0}', '{1}' )";
        /// <summary>
        /// Oracle form of the log insert: {0} is a key read from the METADATA.ZEQ_DBLOG sequence by
        /// GetNextLogKey, left unquoted because it is numeric text, followed by the statement and
        /// the error text.
        /// </summary>
        private static string m_sInsertFormat_Oracle = "INSERT INTO METADATA.DBLOG (LOGKEY, SQLSTMT, ERROR) VALUES( {0}, '{1}', '{2}' )";

        /// <summary>
        /// Formatted into the TYPE column by name, so rows read 'Table' or 'Index' rather than 0 or
        /// 1; the cache key in GetTablespace uses the same name.
        /// </summary>
        public enum TableSpaceType : int { Table = 0, Index = 1 }
        #region Tablespaces stuff
        public const string m_sFolderName_ProductFamilies = "ProductFamilies";
        public const string m_sFolderName_ExportData = "ExportData";
        public const string m_sFolderName_GeneralFiles = "GeneralFiles";


        /// <summary>
        /// {0} is the tablespace, {1} the TableSpaceType name and {2} the normalized user name;
        /// callers pass {0} and {2} through QuoteLiteral because the values land inside quoted
        /// literals, and the update format below uses the same argument order.
        /// </summary>
        private const string _insertTablespace = "INSERT INTO METADATA.TABLESPACES(TABLESPACE, TYPE, USERNAME) VALUES('{0}','{1}','{2}')";
        private const string _updateTablespace = "UPDATE METADATA.TABLESPACES SET TABLESPACE='{0}' WHERE TYPE='{1}' AND USERNAME='{2}'";
        /// <summary>
        /// Oracle DDL with 30-character VARCHAR2 columns, run by SetTablespace when its first
        /// lookup against the table fails.
        /// </summary>
        private const string _createTablespaceTable = "CREATE TABLE METADATA.TABLESPACES (TYPE VARCHAR2(30), USERNAME VARCHAR2(30),TABLESPACE VARCHAR2(30))";
        private const string _selectTablespace = "SELECT TABLESPACE FROM METADATA.TABLESPACES WHERE TYPE = '{0}' AND USERNAME = '{1}'";
        /// <summary>
        /// Reads the Oracle dictionary view SYS.DBA_TABLESPACES, so the connected account needs
        /// access to it; a returned row means the named tablespace exists.
        /// </summary>
        private const string _verifyTablespace = "SELECT TABLESPACE_NAME FROM SYS.DBA_TABLESPACES WHERE TABLESPACE_NAME = '{0}'";
        /// <summary>
        /// Cache shared by all callers, keyed by "USERNAME:Type" such as "APP_USER:Index", holding
        /// the resolved tablespace name including fallback values; it is not cleared in this class
        /// and only GetTablespace and a successful SetTablespace write to it.
        /// </summary>
        private static Hashtable m_tablespaces = new Hashtable();

        /// <summary>
        /// Resolves the tablespace for a user and object type from the cache or from
        /// METADATA.TABLESPACES, falling back first to the METADATA user's setting and then to the
        /// literal USERS. Example: (Index, "app.user") looks up TYPE='Index' AND
        /// USERNAME='APP_USER'; with no row it recurses as (Index, "METADATA"), which with no row
        /// returns "USERS", and both APP_USER:Index and METADATA:Index are then cached as USERS.
        /// </summary>
        public static string GetTablespace(TableSpaceType type, string username, CDBProvider oProvider)
        {
            // Dots become underscores and letters are upper-cased, so "app.user" and "APP_USER"
            // share one row and one cache entry; a null username throws here.
            username = username.ToUpper().Replace(".", "_");
            string sReturn = null;
            string key = username + ":" + type;
            if (m_tablespaces.ContainsKey(key))
            {
                sReturn = m_tablespaces[key].ToString();
            }
            if (sReturn == null)
            {
                // The enum is formatted by name ("Table" or "Index"), so only the user name needs
                // QuoteLiteral.
                string sSqlStmtQuery = string.Format(_selectTablespace, type, QuoteLiteral(username));
                DataSet oDataSet;
                // Run unlogged, so lookups, which happen on every cache miss, add nothing to
                // METADATA.DBLOG; a failed query, such as when the table is missing, takes the
                // fallback branch just like an empty result.
                Result oResult = StaticHelpers.ExecuteAQuery(sSqlStmtQuery,
                    oProvider, out oDataSet, false);
                if (oResult.IsSuccess && !oResult.IsNoDataFound)
                {
                    sReturn = oDataSet.Tables[0].Rows[0][0].ToString();
                }
                else
                {
                    // The recursion goes only one level deep because the nested call uses
                    // METADATA, which either finds its own row or returns USERS.
                    if (username != "METADATA")
                    {
                        sReturn = GetTablespace(type, "METADATA", oProvider);
                    }
                    else
                    {
                        sReturn = "USERS";
                    }
                }
                // Fallback answers are cached under the original key as well, so a later
                // SetTablespace for METADATA does not change tablespaces already resolved for
                // other users.
                m_tablespaces[key] = sReturn;
            }
            return sReturn;
        }

        /// <summary>
        /// Stores the tablespace for a user and type, creating METADATA.TABLESPACES on first use,
        /// but only after confirming the tablespace exists in the Oracle dictionary; on success the
        /// cache entry is replaced. If the table still cannot be read after the create attempt, the
        /// failed lookup Result is returned and nothing is written.
        /// </summary>
        public static Result SetTablespace(TableSpaceType type, string username, string tablespace,
            CDBProvider oProvider)
        {
            // Both values are normalized as in GetTablespace, so the row and cache key match later
            // lookups.
            tablespace = tablespace.ToUpper();
            username = username.ToUpper().Replace(".", "_");
            string key = username + ":" + type;

            string sSqlStmtQuery = string.Format(_selectTablespace, type, QuoteLiteral(username));

            DataSet oDataSet;
            Result oResult = StaticHelpers.ExecuteAQuery(sSqlStmtQuery,
                oProvider, out oDataSet, false);
            // A failed lookup is taken to mean the table does not exist; the create runs unlogged
            // and its Result is overwritten by the next assignment, so the re-query below decides
            // the outcome.
            if (!oResult.IsSuccess)
            {
                oResult = StaticHelpers.ExecuteANonQuery(_createTablespaceTable,
                    oProvider, false);
            }

            oResult = StaticHelpers.ExecuteAQuery(sSqlStmtQuery,
                    oProvider, out oDataSet, false);

            if (oResult.IsSuccess)
            {
                string sSqlStmtUpdate;
                // No row for this user and type means insert, otherwise the existing row is
                // updated; the statement is built now but runs only after the tablespace is
                // verified.
                if (oResult.IsNoDataFound)
                {
                    sSqlStmtUpdate = string.Format(_insertTablespace, QuoteLiteral(tablespace), type, QuoteLiteral(username));
                }
                else
                {
                    sSqlStmtUpdate = string.Format(_updateTablespace, QuoteLiteral(tablespace), type, QuoteLiteral(username));
                }

                string sSqlStmtVerify = string.Format(_verifyTablespace, QuoteLiteral(tablespace));
                // The verify query replaces oDataSet, whose earlier rows are no longer needed once
                // insert or update has been chosen.
                oResult = StaticHelpers.ExecuteAQuery(sSqlStmtVerify,
                    oProvider, out oDataSet, false);
                if (oResult.IsSuccess && !oResult.IsNoDataFound)
                {
                    // This write goes through the logging overload, so the change is recorded in
                    // METADATA.DBLOG, unlike the lookups above.
                    oResult = StaticHelpers.ExecuteANonQuery(sSqlStmtUpdate, oProvider);
                    if (oResult.IsSuccess)
                    {
                        // The cache is updated only after the write succeeds, keeping it in step
                        // with the table.
                        m_tablespaces[key] = tablespace;
                    }
                }
                else
                {
                    // Nothing has been written at this point; the caller gets a Fatal result with
                    // code -1 naming the missing tablespace.
                    oResult = new Result(-1, ResultSeverity.Fatal, "Tablespace " + tablespace + " does not exist.");
                }
            }
            return oResult;
        }
        #endregion

        /// <summary>
        /// Doubles single quotes so a value can sit inside a '...' SQL literal: a'b becomes a''b;
        /// null is returned as null.
        /// </summary>
        private static string QuoteLiteral(string sValue)
        {
            return sValue == null ? sValue : sValue.Replace("'", "''");
        }

        /// <summary>
        /// Upper-cases the name, drops any double quotes and wraps it in double quotes, so my"user
        /// becomes "MYUSER"; a null name throws.
        /// </summary>
        private static string QuoteOracleIdentifier(string sName)
        {
            return "\"" + sName.ToUpper().Replace("\"", "") + "\"";
        }

        /// <summary>
        /// Wraps the name in square brackets and doubles any closing bracket inside it, so a]b
        /// becomes [a]]b].
        /// </summary>
        private static string QuoteSqlServerIdentifier(string sName)
        {
            return "[" + sName.Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Updates out database log success or failure.
        /// </summary>
        /// <param name="sSqlStmt">Logs the sql statement that ran.</param>
        /// <param name="sError">Logs the result Description.</param>
        /// <param name="oProvider">The database.</param>
        /// <returns><see cref="Result">Result</see></returns>
        public static Result LogIt(string sError, string sSqlStmt, CDBProvider oProvider)
        {
            // Returns Success without writing when the statement is filtered out below or when no
            // Oracle log key can be obtained; otherwise it returns the Result of the insert.
            Result oResult = Result.Success;
            string sInsert = null;

            if (sError != null)
            {
                // Each value is cut to 1475 characters before its quotes are doubled, so the
                // literal in the SQL can be longer than 1475 characters while the stored text is
                // not; a 2000-character error keeps its first 1475 characters.
                if (sError.Length > 1475)
                {
                    sError = sError.Substring(0, 1475);
                }
                sError = sError.Replace("'", "''");
            }
            if (sSqlStmt != null)
            {
                if (sSqlStmt.Length > 1475)
                {
                    sSqlStmt = sSqlStmt.Substring(0, 1475);
                }
                sSqlStmt = sSqlStmt.Replace("'", "''");
            }
            // Statements carrying this marker text are not logged at all; the check runs on the
            // quote-doubled text, which leaves the marker unchanged because it has no quotes.
            if (sSqlStmt == null || sSqlStmt.IndexOf("THE FOLLOWING STATEMENT IS NOT DEFINED BY METADATA") == -1)
            {
                if (oProvider.PlatformVendor == PlatformVendor.Microsoft_SQLServer)
                {
                    // A null or empty statement is written as an empty literal ''.
                    if (sSqlStmt == null || sSqlStmt.Length == 0)
                    {
                        sInsert = string.Format(m_sInsertFormat_SqlServer, "", sError);
                    }
                    else
                    {
                        sInsert = string.Format(m_sInsertFormat_SqlServer, sSqlStmt, sError);
                    }
                    // Passing false stops the insert from calling LogIt for itself, which would
                    // otherwise recurse without end.
                    oResult = StaticHelpers.ExecuteANonQuery(sInsert, oProvider, false);
                }
                else
                {
                    // On the Oracle path an error text containing ORA-01442 is not logged; sError
                    // is read here without a null test, so callers on this path must pass a
                    // non-null error.
                    if (sError.IndexOf("ORA-01442") == -1)
                    {
                        // Each attempt consumes one sequence value, even when the insert then
                        // fails.
                        string sKey = GetNextLogKey(oProvider);
                        if (sKey != null)
                        {
                            if (sSqlStmt == null || sSqlStmt.Length == 0)
                            {
                                sInsert = string.Format(m_sInsertFormat_Oracle, sKey, "", 
                                    sError);
                            }
                            else
                            {
                                sInsert = string.Format(m_sInsertFormat_Oracle, sKey, sSqlStmt,
                                    sError);
                            }
                            // Also unlogged, for the same reason as the SQL Server insert.
                            oResult = StaticHelpers.ExecuteANonQuery(sInsert, oProvider, false);
                        }
                    }
                }
            }
            return oResult;
        }

        /// <summary>
        /// Gets the next value in the DBLogSeq for the database stll logging.
        /// </summary>
        /// <param name="oProvider">The database.</param>
        /// <returns><see cref="string">string</see></returns>
        private static string GetNextLogKey(CDBProvider oProvider)
        {
            Result oResult = Result.Success;
            DataSet oDataSet = null;
            string sReturn = null;

            // Oracle-only query on DUAL; the key comes back as text, or as null when the query
            // fails, which makes LogIt skip the insert.
            oResult = StaticHelpers.ExecuteAQuery("SELECT METADATA.ZEQ_DBLOG.NEXTVAL LOGKEY FROM DUAL", 
                oProvider, out oDataSet, false);
            if (oResult.IsSuccess)
            {
                sReturn = oDataSet.Tables[0].Rows[0]["LOGKEY"].ToString();
            }
            return sReturn;
        }

        /// <summary>
        /// Runs an sql statements and logs results to database.
        /// </summary>
        /// <param name="sSqlStmt">Sql statement to run.</param>
        /// <param name="oProvider">The database.</param>
        /// <returns><see cref="Result">Result</see></returns>
        public static Result ExecuteANonQuery(string sSqlStmt, CDBProvider oProvider)
        {
            // Logs by default and treats failures as errors rather than warnings.
            return ExecuteANonQuery(sSqlStmt, oProvider, true, false);
        }

        /// <summary>
        /// Runs an sql statement and logs to the database based on the logIt.
        /// </summary>
        /// <param name="sSqlStmt"></param>
        /// <param name="oProvider"></param>
        /// <param name="bLogIt"></param>
        /// <returns></returns>
        public static Result ExecuteANonQuery(string sSqlStmt, CDBProvider oProvider, bool bLogIt)
        {
            // bWarnOnly defaults to false.
            return ExecuteANonQuery(sSqlStmt, oProvider, bLogIt, false);
        }
        /// <summary>
        /// Runs one non-query in a provider transaction and returns one Result that combines begin,
        /// execute and commit or rollback.
        /// </summary>
        public static Result ExecuteANonQuery(string sSqlStmt, CDBProvider oProvider, bool bLogIt, bool bWarnOnly)
        {
            Result oResult = Result.Success;
            // A new DataSource is bound to the provider for each call, while the transaction is
            // begun, committed and rolled back on the provider itself.
            DataSource oDataSource = new DataSource();

            oResult = oDataSource.Init(null, oProvider);
            if (oResult.IsSuccess)
            {
                oResult = oProvider.BeginTransaction();
            }

            if (oResult.IsSuccess)
            {
                // One trailing semicolon is removed before execution, so "DELETE FROM X;" runs as
                // "DELETE FROM X"; the logged text below keeps the original statement.
                if (sSqlStmt.EndsWith(";"))
                {
                    // += folds the execution result into the BeginTransaction result, and Commit
                    // or Rollback below is folded in the same way, so the caller sees all of them
                    // in one Result.
                    oResult += oDataSource.ExecSQL(sSqlStmt.Substring(0, sSqlStmt.Length - 1));
                }
                else
                {
                    oResult += oDataSource.ExecSQL(sSqlStmt);
                }

                // Commit only when begin and execute both succeeded; otherwise roll back.
                if (oResult.IsSuccess)
                {
                    oResult += oProvider.Commit();
                }
                else
                {
                    oResult += oProvider.Rollback();
                }
            }

            // Logging also runs when Init or BeginTransaction failed; oResult[0].Description
            // supplies the first message for a failure.
            if (bLogIt)
            {
                if (oResult.IsSuccess)
                {
                    LogIt("Success", sSqlStmt, oProvider);
                }
                else if (bWarnOnly)
                {
                    // bWarnOnly only adds a Warning prefix to the logged text; the returned Result
                    // is the same.
                    LogIt("Warning: " + oResult[0].Description, sSqlStmt, oProvider);
                }
                else
                {
                    LogIt(oResult[0].Description, sSqlStmt, oProvider);
                }
            }
            return oResult;
        }

        /// <summary>
        /// Runs an sql statement with no transaction.  Useful for ddl.
        /// </summary>
        /// <param name="sSqlStmt"></param>
        /// <param name="oProvider"></param>
        /// <param name="bLogIt"></param>
        /// <param name="bWarnOnly"></param>
        /// <returns></returns>
        public static Result ExecuteANonQueryWithNoTransaction(string sSqlStmt, CDBProvider oProvider,
            bool bLogIt, bool bWarnOnly)
        {
            // Same flow as ExecuteANonQuery, but the statement is sent after a Rollback command in
            // the same batch, and the execution result replaces rather than joins the
            // BeginTransaction result.
            Result oResult = Result.Success;
            DataSource oDataSource = new DataSource();

            oResult = oDataSource.Init(null, oProvider);

            if (oResult.IsSuccess)
            {
                oResult = oProvider.BeginTransaction();
            }

            if (oResult.IsSuccess)
            {
                if (sSqlStmt.EndsWith(";"))
                {
                    // The trailing semicolon is dropped here too, so "DROP TABLE A.B;" is sent as
                    // "Rollback;DROP TABLE A.B".
                    oResult = oDataSource.ExecSQL("Rollback;" + sSqlStmt.Substring(0, sSqlStmt.Length - 1));
                }
                else
                {
                    oResult = oDataSource.ExecSQL("Rollback;" + sSqlStmt);
                }
            }

            if (oResult.IsSuccess)
            {
                // The Commit and Rollback results are discarded, so only Init, BeginTransaction
                // and execution decide the return value; Rollback also runs when Init failed.
                oProvider.Commit();
            }
            else
            {
                oProvider.Rollback();
            }
            if (bLogIt)
            {
                if (oResult.IsSuccess)
                {
                    LogIt("Success", sSqlStmt, oProvider);
                }
                else if (bWarnOnly)
                {
                    LogIt("Warning: " + oResult[0].Description, sSqlStmt, oProvider);
                }
                else
                {
                    LogIt(oResult[0].Description, sSqlStmt, oProvider);
                }
            }
            return oResult;
        }

        /// <summary>
        /// Returns a scalar from an sql statement.
        /// </summary>
        /// <param name="oProvider">the database.</param>
        /// <param name="sSqlStmt">the sql statement.</param>
        /// <returns>the scalar.</returns>
        public static object ExecuteScalar(CDBProvider oProvider, string sSqlStmt)
        {
            // Returns the first column of the first row, or null when the query fails or yields no
            // table, row or column.
            object result = null;
            DataSet oDS = new DataSet();

            // This overload logs the query to METADATA.DBLOG, and the DataSet created above is
            // replaced by the out argument.
            Result oResult = ExecuteAQuery(sSqlStmt, oProvider, out oDS);

            if (oResult.IsSuccess && oDS != null && oDS.Tables.Count > 0
                && oDS.Tables[0].Rows.Count > 0 && oDS.Tables[0].Columns.Count > 0)
            {
                // A database NULL comes back as DBNull.Value rather than null, so callers must
                // test for both.
                result = oDS.Tables[0].Rows[0][0];
            }

            return result;
        }

        /// <summary>
        /// Executes an sql statement and logs the execution to the database.
        /// </summary>
        /// <param name="sSqlStmt">the sql statement.</param>
        /// <param name="oProvider">the database to use.</param>
        /// <param name="oDataSet">returns the result of the execute.</param>
        /// <returns><see cref="Result">Result</see></returns>
        public static Result ExecuteAQuery(string sSqlStmt, CDBProvider oProvider, out DataSet oDataSet)
        {
            // Logs by default.
            return ExecuteAQuery(sSqlStmt, oProvider, out oDataSet, true);
        }

        /// <summary>
        /// Executes an sql statement and logs the execution to the database based on the logIt.
        /// </summary>
        /// <param name="sSqlStmt"></param>
        /// <param name="oProvider"></param>
        /// <param name="oDataSet"></param>
        /// <param name="bLogIt"></param>
        /// <returns></returns>
        public static Result ExecuteAQuery(string sSqlStmt, CDBProvider oProvider, out DataSet oDataSet, bool bLogIt)
        {
            Result oResult = Result.Success;
            // The out value stays null when Init fails, so callers must check the Result before
            // reading it.
            oDataSet = null;

            DataSource oDataSource = new DataSource();

            oResult = oDataSource.Init(null, oProvider);

            if (oResult.IsSuccess)
            {
                // Reads also run inside a provider transaction, committed on success and rolled
                // back otherwise; the Commit and Rollback results are not folded into the return
                // value.
                oResult = oProvider.BeginTransaction();
                if (oResult.IsSuccess)
                {
                    oResult = oDataSource.ExecSQL(sSqlStmt, ref oDataSet);
                }

                if (oResult.IsSuccess)
                {
                    oProvider.Commit();
                }
                else
                {
                    oProvider.Rollback();
                }
                // A no-data outcome is neither logged nor treated as failure; callers in this
                // class test IsSuccess and then IsNoDataFound before reading rows. Nothing is
                // logged when Init fails, unlike ExecuteANonQuery.
                if (!oResult.IsNoDataFound)
                {
                    if (bLogIt)
                    {
                        if (oResult.IsSuccess)
                        {
                            LogIt("Success", sSqlStmt, oProvider);
                        }
                        else
                        {
                            LogIt(oResult[0].Description, sSqlStmt, oProvider);
                        }
                    }
                }
            }
            return oResult;
        }

        /// <summary>
        /// Stores an a sql statemetn and a command type in the DBPendingModifications table.
        /// </summary>
        /// <param name="sDrivingProdFamily">the DrivingProdFamily field of the record to add.</param>
        /// <param name="sDrivingTableName">the DrivingTableName field of the record to add.</param>
        /// <param name="sType">the Type field of the record to add.</param>
        /// <param name="sSqlStmt">the SqlStmt field of the record to add.</param>
        /// <param name="eOrdering">the Ordering field of the record to add.</param>
        /// <param name="oProvider">the database to use.</param>
        /// <returns><see cref="Result">Result</see></returns>
        public static Result AddCommand(string sDrivingProdFamily, string sDrivingTableName, string sType,
            string sSqlStmt, PendingModOrder eOrdering, CDBProvider oProvider)
        {
            // The driving product family and table are also recorded as the affected ones.
            return AddCommand(sDrivingProdFamily, 
                sDrivingTableName, 
                sDrivingProdFamily,
                sDrivingTableName,
                sType,
                sSqlStmt,
                eOrdering,
                oProvider);
        }

        //add entries into the pendingmods table so this table can be referenced later.  the param values map to columns
        //in the pendingmods table
        public static Result AddCommand(string sDrivingProdFamily, string sDrivingTableName, string sAffectedProdFamily,
            string sAffectedTableName, string sType, string sSqlStmt, PendingModOrder eOrdering, CDBProvider oProvider)
        {
            Result oResult = Result.Success;
            string sInsertStmt = null;

            // On Oracle, MODIFICATIONKEY comes from the METADATA.ZEQ_DBPENDINGMODIFICATIONS
            // sequence; ORDERING is written into the SQL as the enum's integer value, not as a
            // parameter.
            if (oProvider.PlatformVendor == PlatformVendor.Oracle)
            {
                sInsertStmt = "INSERT INTO METADATA.DBPENDINGMODIFICATIONS " +
                    "(MODIFICATIONKEY, DRIVINGPRODFAMILY, DRIVINGTABLENAME, AFFECTEDPRODFAMILY, AFFECTEDTABLENAME, " +
                    "TYPE, SQLSTMT, ORDERING) VALUES(METADATA.ZEQ_DBPENDINGMODIFICATIONS.NEXTVAL, @DrivingProdFamily,@DrivingTableName,@AffectedProdFamily," +
                    "@AffectedTableName,@Type,@SqlStmt," + (int)eOrdering + ")";
            }
            else //Microsoft SQL Server
            {
                // The SQL Server insert leaves out MODIFICATIONKEY, so that value comes from the
                // table; otherwise it matches the Oracle statement.
                sInsertStmt = "INSERT INTO METADATA.DBPENDINGMODIFICATIONS " +
                    "(DRIVINGPRODFAMILY, DRIVINGTABLENAME, AFFECTEDPRODFAMILY, AFFECTEDTABLENAME, " +
                    "TYPE, SQLSTMT, ORDERING) VALUES(@DrivingProdFamily,@DrivingTableName,@AffectedProdFamily," +
                    "@AffectedTableName,@Type,@SqlStmt," + (int)eOrdering + ")";
            }

            DBParameterCollection oParams = new DBParameterCollection();
            // Null text fields are stored as empty strings.
            oParams.Add(new DBParameter("@DrivingProdFamily", sDrivingProdFamily ?? "", DbType.String));
            oParams.Add(new DBParameter("@DrivingTableName", sDrivingTableName ?? "", DbType.String));
            oParams.Add(new DBParameter("@AffectedProdFamily", sAffectedProdFamily ?? "", DbType.String));
            oParams.Add(new DBParameter("@AffectedTableName", sAffectedTableName ?? "", DbType.String));
            oParams.Add(new DBParameter("@Type", sType ?? "", DbType.String));
            // sSqlStmt is trimmed and has no null substitute, so it must not be null.
            oParams.Add(new DBParameter("@SqlStmt", sSqlStmt.Trim(), DbType.String));
            // Runs through DataServices with no DataSource, explicit transaction or DBLOG entry.
            oResult = DataServices.ExecSQLNonSelect(oProvider, sInsertStmt, oParams);

            return oResult;
        }

        /// <summary>
        /// Executes an sql statement.
        /// </summary>
        /// <param name="oProvider">the database to use.</param>
        /// <param name="sInsertStmt">the sql statement.</param>
        /// <returns><see cref="Result">Result</see></returns>
        private static Result AddCommand(string sInsertStmt, DBParameterCollection oParams, CDBProvider oProvider)
        {
            // Runs one statement in a provider transaction, passing parameters only when a
            // collection is given; it discards the Commit and Rollback results and writes no log.
            Result oResult = Result.Success;

            DataSource oDataSource = new DataSource();

            oResult = oDataSource.Init(null, oProvider);

            if (oResult.IsSuccess)
            {
                oResult = oProvider.BeginTransaction();
            }
            if (oResult.IsSuccess)
            {
                if (oParams == null)
                {
                    oResult = oDataSource.ExecSQL(sInsertStmt);
                }
                else
                {
                    oResult = oDataSource.ExecSQL(sInsertStmt, oParams);
                }
            }

            if (oResult.IsSuccess)
            {
                oProvider.Commit();
            }
            else
            {
                oProvider.Rollback();
            }

            return oResult;
        }

        /// <summary>
        /// Returns the Owner and table name from a create table statement.
        /// </summary>
        /// <param name="sCreateStmt">The create table statement.</param>
        /// <param name="sOwner">returns the owner of the table.</param>
        /// <param name="sTableName">returns the name of the table.</param>
        /// <returns><see cref="Result">Result</see></returns>
        public static Result GetNameAndOwnerFromGeneralizedSqlStmt (string sCreateStmt, out string sOwner, out string sTableName)
        {
            Result oResult = Result.Success;
            sOwner = "";
            sTableName = "";

            // Takes the first owner.name pair after the keyword, so "CREATE TABLE Own.Tab (ID
            // INT)" gives OWN and TAB.
            Regex oRegEx = new Regex(@"(\w+)[.](\w+)", RegexOptions.Multiline);
            // The first 12 characters are skipped without checking that they are "CREATE TABLE",
            // so the statement must start with that text and be at least that long.
            Match oMatch = oRegEx.Match(sCreateStmt.Substring("CREATE TABLE".Length));
            if (oMatch.Success)
            {
                sOwner = oMatch.Groups[1].ToString().ToUpper();
                sTableName = oMatch.Groups[2].ToString().ToUpper();
            }
            else
            {
                oResult = new Result((long)ResultStatus.COULD_NOT_PARSE_SQL, ResultSeverity.Error,
                    "Create statement does not contain owner or table name: " + sCreateStmt);
            }
            return oResult;
        }

        public static Result GetNameAndOwnerFromGeneralizedSequenceStmt(string sSeqCreateStmt, out string sOwner,
            out string sSeqName)
        {
            Result oResult = Result.Success;
            sOwner = "";
            sSeqName = "";

            Regex oRegEx = new Regex(@"(\w+)[.](\w+)", RegexOptions.Multiline);
            // Same parse after skipping the length of "CREATE SEQUENCE": "CREATE SEQUENCE Own.Seq
            // START WITH 1" gives OWN and SEQ.
            Match oMatch = oRegEx.Match(sSeqCreateStmt.Substring("CREATE SEQUENCE".Length));
            if (oMatch.Success)
            {
                sOwner = oMatch.Groups[1].ToString().ToUpper();
                sSeqName = oMatch.Groups[2].ToString().ToUpper();
            }
            else
            {
                oResult = new Result((long)ResultStatus.COULD_NOT_PARSE_SQL, ResultSeverity.Error,
                    "Create statement does not contain owner or sequence name: " + sSeqCreateStmt);
            }
            return oResult;
        }

        /// <summary>
        /// Returns the Owner, table name and index name from a create index statement.
        /// </summary>
        /// <param name="sCreateStmt">The create index statement.</param>
        /// <param name="sOwner">returns the owner of the table.</param>
        /// <param name="sTableName">returns the name of the table.</param>
        /// <param name="sIndexName">returns the name of the index.</param>
        /// <returns><see cref="Result">Result</see></returns>
        public static Result GetNameOwnerAndTableFromCreateIndexStmt(CDBProvider oInstallProvider, string sCreateStmt,
            out string sOwner, out string sTableName, out string sIndexName, out string sCommaDelimitedColumns)
        {
            Result oResult = Result.Success;
            sOwner = "";
            sTableName = "";
            sIndexName = "";
            sCommaDelimitedColumns = "";

            Regex oRegEx = null;

            // SQL Server index names are bare: "CREATE INDEX IX1 ON Own.Tab(A, B)" gives group 1
            // IX1, group 2 Own, group 3 Tab and group 4 "A, B".
            if (oInstallProvider.PlatformVendor == PlatformVendor.Microsoft_SQLServer)
            {
                oRegEx = new Regex(@"INDEX (\w+) ON (\w+)[.](\w+)[(](.+)[)]", RegexOptions.Multiline);
            }
            else
            {
                // Oracle index names carry an owner, which is matched but not captured, so "CREATE
                // INDEX Own.IX1 ON Own.Tab(A)" fills the same four groups.
                oRegEx = new Regex(@"INDEX \w+[.](\w+) ON (\w+)[.](\w+)[(](.+)[)]", RegexOptions.Multiline);
            }
            Match oMatch = oRegEx.Match(sCreateStmt);
            if (oMatch.Success)
            {
                // The owner is group 2 and the index name group 1; the greedy column group runs to
                // the last ')' on the line and keeps its commas and spaces.
                sOwner = oMatch.Groups[2].ToString().ToUpper();
                sTableName = oMatch.Groups[3].ToString().ToUpper();
                sIndexName = oMatch.Groups[1].ToString().ToUpper();
                sCommaDelimitedColumns = oMatch.Groups[4].ToString().ToUpper();
            }
            else
            {
                oResult = new Result((long)ResultStatus.COULD_NOT_PARSE_SQL, ResultSeverity.Error,
                        "Create statement does not contain owner, table or index name: " + sCreateStmt);
            }
            return oResult;
        }

        public static Result GetPrimaryKeysFromCreateTableStmt(string sCreateStmt,
            out string sTableName, out ArrayList oPKs, out ArrayList oPKTypes)
        {
            Result oResult = Result.Success;
            string sOwner = null;
            sTableName = null;
            oPKTypes = new ArrayList(1);
            oPKs = new ArrayList(1);

            // Matches "PRIMARY KEY(" with no space before the parenthesis; the list may hold only
            // letters, digits, underscores, commas and spaces.
            Regex oRegEx = new Regex(@"PRIMARY KEY\(([_a-zA-Z0-9\,\ ]+)\)", RegexOptions.Multiline);
            Match oMatch = oRegEx.Match(sCreateStmt);
            // Without a match Groups[1] is empty, so no keys or types are returned and the Result
            // depends only on the owner and table parse below.
            string sCommaDelim = oMatch.Groups[1].ToString();
            string[] sSplitPKsArray = sCommaDelim.Split(",".ToCharArray());
            foreach (string sPK in sSplitPKsArray)
            {
                if (sPK != null && sPK.Length > 0)
                {
                    oPKs.Add(sPK.Trim());
                }
            }

            string sFound;
            int iStartIndex, iIndex3, iIndex4, iEndIndex;
            foreach (string sPK in oPKs)
            {
                sFound = null;

                // Finds the first occurrence of the key name anywhere in the statement, which is
                // expected to be its column definition.
                iStartIndex = sCreateStmt.IndexOf(sPK);
                if (iStartIndex != -1)
                {
                    // The type starts after the first space that follows that name.
                    iStartIndex = sCreateStmt.IndexOf(" ", iStartIndex);
                    iStartIndex++;
                    iIndex3 = sCreateStmt.IndexOf(",", iStartIndex);
                    iIndex4 = sCreateStmt.IndexOf(")", iStartIndex);
                    // The type ends at the nearer of the next comma or the next ')'; if either is
                    // missing its -1 is chosen and the type stays null.
                    iEndIndex = iIndex3 < iIndex4 ? iIndex3 : iIndex4;
                    if (iStartIndex < iEndIndex)
                    {
                        // The delimiter is kept: for "CREATE TABLE O.T(ID INT NOT NULL, NAME
                        // VARCHAR(10), PRIMARY KEY(ID))" key ID yields "INT NOT NULL,". oPKTypes
                        // gets one entry per key, null when nothing was found, so the two lists
                        // line up by index.
                        sFound = sCreateStmt.Substring(iStartIndex, (iEndIndex + 1) - iStartIndex);
                    }
                }
                oPKTypes.Add(sFound);
            }
            if (oResult.IsSuccess)
            {
                // The returned Result comes only from this parse; the key and type extraction
                // above does not set it.
                oResult = GetNameAndOwnerFromGeneralizedSqlStmt(sCreateStmt, out sOwner, out sTableName);
            }

            return oResult;
        }

        public static Result GetUniqueColumns(string sCreateStmt,
            out string sTableName, out ArrayList oColumns, out ArrayList oTypes)
        {
            Result oResult = Result.Success;
            string sOwner = null;
            sTableName = null;
            oColumns = new ArrayList(1);
            oTypes = new ArrayList(1);

            // Same extraction as GetPrimaryKeysFromCreateTableStmt, but for the first "UNIQUE ("
            // clause, written with a space before the parenthesis.
            Regex oRegEx = new Regex(@"UNIQUE \(([_a-zA-Z0-9\,\ ]+)\)", RegexOptions.Multiline);
            Match oMatch = oRegEx.Match(sCreateStmt);
            string sCommaDelim = oMatch.Groups[1].ToString();
            string[] sSplitPKsArray = sCommaDelim.Split(",".ToCharArray());
            foreach (string sPK in sSplitPKsArray)
            {
                if (sPK != null && sPK.Length > 0)
                {
                    oColumns.Add(sPK.Trim());
                }
            }

            string sFound;
            int iStartIndex, iIndex3, iIndex4, iEndIndex;
            foreach (string sPK in oColumns)
            {
                sFound = null;

                iStartIndex = sCreateStmt.IndexOf(sPK);
                if (iStartIndex != -1)
                {
                    iStartIndex = sCreateStmt.IndexOf(" ", iStartIndex);
                    iStartIndex++;
                    iIndex3 = sCreateStmt.IndexOf(",", iStartIndex);
                    iIndex4 = sCreateStmt.IndexOf(")", iStartIndex);
                    iEndIndex = iIndex3 < iIndex4 ? iIndex3 : iIndex4;
                    if (iStartIndex < iEndIndex)
                    {
                        sFound = sCreateStmt.Substring(iStartIndex, (iEndIndex + 1) - iStartIndex);
                    }
                }
                oTypes.Add(sFound);
            }
            if (oResult.IsSuccess)
            {
                oResult = GetNameAndOwnerFromGeneralizedSqlStmt(sCreateStmt, out sOwner, out sTableName);
            }
            return oResult;
        }


        public static Result GetForeignKeysDefsFromFKLine(string sFKLine,
            out StringCollection oFKColumns,
            out string sPKOwner, out string sPKTableName, out StringCollection oPKColumns,
            out bool bOnDeleteCascade)
        {
            Result oResult = Result.Success;
            oFKColumns = new StringCollection();
            sPKOwner = null;
            sPKTableName = null;
            oPKColumns = new StringCollection();
            bOnDeleteCascade = false;

            // Example: "FOREIGN KEY(A, B) REFERENCES Own.Tab(X, Y) ON DELETE CASCADE" gives
            // foreign-key columns A and B, owner Own, table Tab, key columns X and Y, and cascade
            // true.
            Regex oRegEx = new Regex(
                @"FOREIGN KEY\(([_a-zA-Z0-9\,\ ]+)\)[ ]*REFERENCES[ ]*([_a-zA-Z0-9]+)\.([_a-zA-Z0-9]+)\(([_a-zA-Z0-9\,\ ]+)\)",
                RegexOptions.Multiline);
            Match oMatch = oRegEx.Match(sFKLine);

            // When the pattern does not match, every group is empty, so the collections stay
            // empty, owner and table become empty strings and the Result is still Success.
            string sCommaDelim = oMatch.Groups[1].ToString();
            string[] sSplitPKsArray = sCommaDelim.Split(",".ToCharArray());
            foreach (string sPK in sSplitPKsArray)
            {
                if (sPK != null && sPK.Length > 0)
                {
                    oFKColumns.Add(sPK.Trim());
                }
            }

            // Owner and table keep their original case, unlike the other parsers in this class.
            sPKOwner = oMatch.Groups[2].ToString();
            sPKTableName = oMatch.Groups[3].ToString();

            sCommaDelim = oMatch.Groups[4].ToString();
            sSplitPKsArray = sCommaDelim.Split(",".ToCharArray());
            foreach (string sPK in sSplitPKsArray)
            {
                if (sPK != null && sPK.Length > 0)
                {
                    oPKColumns.Add(sPK.Trim());
                }
            }

            // Cascade is found by a case-sensitive search of the whole line, separate from the
            // regex match.
            if (sFKLine.IndexOf("ON DELETE CASCADE") > -1)
            {
                bOnDeleteCascade = true;
            }

            return oResult;
        }

        public static Result GetCheckConstraintDefinition(string sCCLine,
            out string sCCName, out string sCCText)
        {
            // Starts as NoDataFound and becomes Success only when a constraint is parsed.
            Result oResult = Result.NoDataFound;
            sCCName = null;
            sCCText = null;

            // The greedy group runs to the last ')' on the line: "CONSTRAINT CK1 CHECK(A>0))"
            // captures "A>0)", which StripUnmatchedEndingParen then trims to "A>0".
            Regex oRegEx = new Regex(@"CONSTRAINT (\w+) CHECK[\(](.+)[\)]",
                RegexOptions.Multiline);
            Match oMatch = oRegEx.Match(sCCLine);
            if (oMatch.Success)
            {
                sCCName = oMatch.Groups[1].ToString().ToUpper();
                sCCText = oMatch.Groups[2].ToString().ToUpper();
                oResult = Result.Success;
                sCCText = StripUnmatchedEndingParen(sCCText);
            }

            return oResult;
        }

        /// <summary>
        /// Only returns the create table statement, no indexes.
        /// </summary>
        /// <param name="sCreateTableAndIndexStmt"></param>
        /// <returns></returns>
        public static string ExtractJustCreateTableTopSection(string sCreateTableAndIndexStmt)
        {
            string sReturn = null;
            // Cuts at the first ");", keeping the ")" but not the semicolon: "CREATE TABLE A.B(X
            // INT);CREATE INDEX ..." gives "CREATE TABLE A.B(X INT)". Without that pair the whole
            // input is returned.
            int iEndIndex = sCreateTableAndIndexStmt.IndexOf(");");
            if (iEndIndex > -1)
            {
                sReturn = sCreateTableAndIndexStmt.Substring(0, iEndIndex + 1);
            }
            else
            {
                sReturn = sCreateTableAndIndexStmt;
            }
            return sReturn;
        }

        /// <summary>
        /// Only returns the create sequence statement, no tables or indexes
        /// </summary>
        /// <param name="sCreateTableAndIndexStmt"></param>
        /// <returns></returns>
        public static string ExtractJustCreateSequenceSection(string sCreateTableAndIndexStmt)
        {
            string sReturn = null;
            // Returns from "CREATE SEQUENCE " through the next semicolon, including it, or null
            // when either is missing.
            int iStartIndex = sCreateTableAndIndexStmt.IndexOf("CREATE SEQUENCE ");
            if (iStartIndex > -1)
            {
                int iEndIndex = sCreateTableAndIndexStmt.IndexOf(";", iStartIndex);
                if (iEndIndex > -1)
                {
                    sReturn = sCreateTableAndIndexStmt.Substring(iStartIndex, iEndIndex - iStartIndex + 1);
                }
            }
            return sReturn;
        }

        /// <summary>
        /// Return only the create index statements.
        /// </summary>
        /// <param name="sCreateTableAndIndexStmt"></param>
        /// <returns></returns>
        public static string ExtractIndexStmts(string sCreateTableAndIndexStmt)
        {
            string sReturn = null;
            // Everything from the first "CREATE INDEX " to the end is returned, so several index
            // statements come back together; null when there is none.
            int iIndex = sCreateTableAndIndexStmt.IndexOf("CREATE INDEX ");
            if (iIndex > -1)
            {
                sReturn = sCreateTableAndIndexStmt.Substring(iIndex);
            }
            return sReturn;
        }

        public static Result CreateTableOwner(CDBProvider oInstallProvider, string sOwner)
        {
            Result oResult = Result.Success;
            // Every vendor other than SQL Server takes the Oracle path.
            if (oInstallProvider.PlatformVendor == PlatformVendor.Microsoft_SQLServer)
            {
                oResult = CreateTableOwner_SQLServer(oInstallProvider, sOwner);
            }
            else
            {
                oResult = CreateTableOwner_Oracle(oInstallProvider, sOwner);
            }
            return oResult;
        }

        public static Result CreateTableOwnerCommand(string sOwner, string sTableName, CDBProvider oProvider)
        {
            Result oResult = Result.Success;
            // Queues the owner setup as pending modifications instead of running it, with the same
            // vendor split as CreateTableOwner.
            if (oProvider.PlatformVendor == PlatformVendor.Microsoft_SQLServer)
            {
                oResult = CreateTableOwnerCommand_SQLServer(sOwner, sTableName, oProvider);
            }
            else
            {
                oResult = CreateTableOwnerCommand_Oracle(sOwner, sTableName, oProvider);
            }
            return oResult;
        }

        /// <summary>
        /// Creates the Oracle user for a table owner directly. If the owner already holds some
        /// role, nothing is done; otherwise the table-owner role is created and granted its CREATE
        /// privileges when missing, then the user is created with the table tablespace from
        /// GetTablespace and granted the role and unlimited tablespace.
        /// </summary>
        private static Result CreateTableOwner_Oracle(CDBProvider oInstallProvider, string sOwner)
        {
            Result oResult = Result.Success;
            DataSet oDataSet = null;

            oResult = ExecuteAQuery("SELECT GRANTEE FROM DBA_ROLE_PRIVS WHERE GRANTEE LIKE '" +
                QuoteLiteral(sOwner.ToUpper()) + "'", oInstallProvider, out oDataSet, false);

            if (oResult.IsNoDataFound)
            {
                oResult = ExecuteAQuery("SELECT ROLE FROM DBA_ROLES WHERE ROLE LIKE 'HANSENTABLEOWNER'",
                    oInstallProvider, out oDataSet, false);
                if (oResult.IsNoDataFound)
                {
                    // These statements go through the logging overload; a failed create skips the
                    // grant.
                    oResult = ExecuteANonQuery("CREATE ROLE HANSENTABLEOWNER", oInstallProvider);

                    if (oResult.IsSuccess)
                    {
                        oResult = ExecuteANonQuery(
                            "GRANT CREATE TABLE, CREATE SEQUENCE, CREATE VIEW TO HANSENTABLEOWNER",
                            oInstallProvider);
                    }
                }

                // If the role query failed rather than returning no rows, user creation is
                // skipped.
                if (oResult.IsSuccess)
                {
                    // The user lookup is folded into the same Result with +=; only when that
                    // Result reports no data is the user created.
                    oResult += ExecuteAQuery("SELECT USERNAME FROM DBA_USERS WHERE USERNAME LIKE '" +
                        QuoteLiteral(sOwner.ToUpper()) + "'", oInstallProvider, out oDataSet, false);
                    if (oResult.IsNoDataFound)
                    {
                        // A new password is built from a fresh GUID on each call and is not
                        // returned to the caller.
                        string sPass = "INF_" + System.Guid.NewGuid().ToString("N").Substring(6);
                        // Run with logging off, which keeps the statement holding the password out
                        // of METADATA.DBLOG; the two grants below are logged.
                        oResult = ExecuteANonQuery("CREATE USER " + QuoteOracleIdentifier(sOwner) +
                            " IDENTIFIED BY " + sPass + " DEFAULT TABLESPACE " + QuoteOracleIdentifier(GetTablespace(TableSpaceType.Table, sOwner, oInstallProvider)),
                            oInstallProvider, false);
                        oResult += ExecuteANonQuery("GRANT HANSENTABLEOWNER TO " + QuoteOracleIdentifier(sOwner), oInstallProvider);
                        oResult += ExecuteANonQuery("GRANT UNLIMITED TABLESPACE TO " + QuoteOracleIdentifier(sOwner), oInstallProvider);
                    }
                }
            }
            return oResult;
        }

        /// <summary>
        /// Same steps as CreateTableOwner_Oracle, but the user's default tablespace is the one
        /// passed in, and the tablespace cache is neither read nor changed.
        /// </summary>
        public static Result CreateTableOwner_Oracle_ForceTablespace(CDBProvider oInstallProvider, string sOwner,
            string tablespace)
        {
            Result oResult = Result.Success;
            DataSet oDataSet = null;

            oResult = ExecuteAQuery("SELECT GRANTEE FROM DBA_ROLE_PRIVS WHERE GRANTEE LIKE '" +
                QuoteLiteral(sOwner.ToUpper()) + "'", oInstallProvider, out oDataSet, false);

            if (oResult.IsNoDataFound)
            {
                oResult = ExecuteAQuery("SELECT ROLE FROM DBA_ROLES WHERE ROLE LIKE 'HANSENTABLEOWNER'",
                    oInstallProvider, out oDataSet, false);
                if (oResult.IsNoDataFound)
                {
                    oResult = ExecuteANonQuery("CREATE ROLE HANSENTABLEOWNER", oInstallProvider);

                    if (oResult.IsSuccess)
                    {
                        oResult = ExecuteANonQuery(
                            "GRANT CREATE TABLE, CREATE SEQUENCE, CREATE VIEW TO HANSENTABLEOWNER",
                            oInstallProvider);
                    }
                }

                if (oResult.IsSuccess)
                {
                    oResult += ExecuteAQuery("SELECT USERNAME FROM DBA_USERS WHERE USERNAME LIKE '" +
                        QuoteLiteral(sOwner.ToUpper()) + "'", oInstallProvider, out oDataSet, false);
                    if (oResult.IsNoDataFound)
                    {
                        string sPass = "INF_" + System.Guid.NewGuid().ToString("N").Substring(6);
                        oResult = ExecuteANonQuery("CREATE USER " + QuoteOracleIdentifier(sOwner) +
                            " IDENTIFIED BY " + sPass + " DEFAULT TABLESPACE " + QuoteOracleIdentifier(tablespace),
                            oInstallProvider, false);
                        oResult += ExecuteANonQuery("GRANT HANSENTABLEOWNER TO " + QuoteOracleIdentifier(sOwner), oInstallProvider);
                        oResult += ExecuteANonQuery("GRANT UNLIMITED TABLESPACE TO " + QuoteOracleIdentifier(sOwner), oInstallProvider);
                    }
                }
            }
            return oResult;
        }

        private static Result CreateTableOwner_SQLServer(CDBProvider oProvider, string sOwner)
        {
            Result oResult = Result.Success;
            // Counts rows in sys.schemas for the exact owner name, which goes through QuoteLiteral
            // because it sits in a string literal.
            bool bExists = oProvider.ExecuteScalarAsBool(string.Format("Select Count(*) as cnt From sys.schemas WHERE name = '{0}'", QuoteLiteral(sOwner)));
            if (!bExists)
            {
                // The schema name is bracket-quoted and then quote-doubled because it sits inside
                // the string passed to EXEC: owner a'b becomes EXEC ('CREATE SCHEMA [a''b]
                // AUTHORIZATION db_owner'). It runs through DataServices without a DBLOG entry.
                oResult = DataServices.ExecSQLNonSelect(oProvider,
                    string.Format("EXEC ('CREATE SCHEMA {0} AUTHORIZATION db_owner');", QuoteLiteral(QuoteSqlServerIdentifier(sOwner))),
                    null);
            }
            return oResult;
        }

        /// <summary>
        /// Mirrors CreateTableOwner_Oracle, but while the checks run now, each DDL statement is
        /// stored with AddCommand under the given owner and table, type S and ordering
        /// AddPrivileges_Oracle, to run later from METADATA.DBPENDINGMODIFICATIONS.
        /// </summary>
        private static Result CreateTableOwnerCommand_Oracle(string sOwner, string sTableName, CDBProvider oProvider)
        {
            Result oResult = Result.Success;
            DataSet oDataSet = null;

            oResult = ExecuteAQuery("SELECT GRANTEE FROM DBA_ROLE_PRIVS WHERE GRANTEE LIKE '" +
                   QuoteLiteral(sOwner.ToUpper()) + "'", oProvider, out oDataSet, false);

            if (oResult.IsNoDataFound)
            {
                oResult = ExecuteAQuery("SELECT ROLE FROM DBA_ROLES WHERE ROLE LIKE 'HANSENTABLEOWNER'",
                    oProvider, out oDataSet, false);
                if (oResult.IsNoDataFound)
                {
                    // Both role statements are queued together; the grant is queued even if
                    // queuing the create failed, and the two results are folded with +=.
                    oResult = StaticHelpers.AddCommand(sOwner, sTableName, "S",
                        "CREATE ROLE HANSENTABLEOWNER", PendingModOrder.AddPrivileges_Oracle, oProvider);

                    oResult += StaticHelpers.AddCommand(sOwner, sTableName, "S",
                        "GRANT CREATE TABLE, CREATE SEQUENCE, CREATE VIEW TO HANSENTABLEOWNER",
                        PendingModOrder.AddPrivileges_Oracle, oProvider);
                }

                if (oResult.IsSuccess)
                {
                    oResult += ExecuteAQuery("SELECT USERNAME FROM DBA_USERS WHERE USERNAME LIKE '" +
                        QuoteLiteral(sOwner.ToUpper()) + "'", oProvider, out oDataSet, false);
                    if (oResult.IsNoDataFound)
                    {
                        // The queued CREATE USER text holds the generated password and the
                        // tablespace resolved now through GetTablespace, which also fills the
                        // cache.
                        string sPass = "INF_" + System.Guid.NewGuid().ToString("N").Substring(6);
                        oResult += StaticHelpers.AddCommand(sOwner, sTableName, "S",
                            "CREATE USER " + QuoteOracleIdentifier(sOwner) + " IDENTIFIED BY "
                            + sPass + " DEFAULT TABLESPACE " + QuoteOracleIdentifier(StaticHelpers.GetTablespace(TableSpaceType.Table, sOwner,
                            oProvider)),
                            PendingModOrder.AddPrivileges_Oracle, oProvider);
                        oResult += StaticHelpers.AddCommand(sOwner, sTableName, "S",
                            "GRANT HANSENTABLEOWNER TO " + QuoteOracleIdentifier(sOwner),
                            PendingModOrder.AddPrivileges_Oracle, oProvider);
                        oResult += StaticHelpers.AddCommand(sOwner, sTableName, "S",
                            "GRANT UNLIMITED TABLESPACE TO " + QuoteOracleIdentifier(sOwner),
                            PendingModOrder.AddPrivileges_Oracle, oProvider);
                    }
                }
            }
            return oResult;
        }
        /// <summary>
        /// Queues schema creation under ordering AddPrivileges_SqlServer when sys.schemas has no
        /// such name, with the same nested quoting as CreateTableOwner_SQLServer.
        /// </summary>
        private static Result CreateTableOwnerCommand_SQLServer(string sOwner, string sTableName, CDBProvider oProvider)
        {
            Result oResult = Result.Success;
            bool bExists = oProvider.ExecuteScalarAsBool(string.Format("Select Count(*) as cnt From sys.schemas WHERE name = '{0}'", QuoteLiteral(sOwner)));
            if (!bExists)
            {
                oResult = StaticHelpers.AddCommand(sOwner, sTableName, "S", 
                    string.Format("EXEC ('CREATE SCHEMA {0} AUTHORIZATION db_owner');", QuoteLiteral(QuoteSqlServerIdentifier(sOwner))),
                    PendingModOrder.AddPrivileges_SqlServer, oProvider);
            }
            return oResult;
        }

        /// <summary>
        /// Makes sure that the number of '(' matches the number of ')'.
        /// Some Check Constraints improperly contain too many ')'.
        /// Creation of tables fails when this occurs.  As a matter of fact,
        /// it returns no error in SqlServer, but successadds the table.  You
        /// must go into SqlServer and remove the table that gets created.
        /// Then you get a Parser error that really isn't legit.  Therefore,
        /// take this problem away.
        /// </summary>
        /// <param name="sCCText"></param>
        /// <returns></returns>
        public static string StripUnmatchedEndingParen(string sCCText)
        {
            string sReturn = null;
            int iOpen = 0, iClose = 0;

            // Counts every parenthesis, including any inside quoted text; null input throws.
            foreach (char c in sCCText)
            {
                if (c == '(') { iOpen++; }
                if (c == ')') { iClose++; }
            }
            // Only one excess is removed, by cutting at the last ')' and dropping it and anything
            // after it: "A IN (1,2))" has one '(' and two ')' and becomes "A IN (1,2)"; with two
            // excess ')' one remains.
            if (iClose > iOpen)
            {
                int index = sCCText.LastIndexOf(")");
                sReturn = sCCText.Substring(0, index);
            }
            else
            {
                sReturn = sCCText;
            }
            return sReturn;
        }


        /// <summary>
        /// Strips out the sSearchString and everything up to the matching right paren.  Reason for this is
        /// that this method handles the case of sub-selects inside the parens.
        /// </summary>
        /// <param name="sOriginalString">The total string to search.</param>
        /// <param name="sSearchString">The search string</param>
        /// <param name="sParenthesisBlock">(returns the string that was cut out)</param>
        /// <returns></returns>
        public static string StripOutParenthesisSection(string sOriginalString, string sSearchString,
            out string sParenthesisBlock)
        {
            string sReturn = null;
            sParenthesisBlock = null;
            // Only the original string is upper-cased, so sSearchString must be upper case to
            // match mixed-case text; the position found in the copy is used on the original.
            int iStartIndex = sOriginalString.ToUpper().IndexOf(sSearchString);
            int iCloseIndex = 0;

            if (iStartIndex > -1)
            {
                // Scanning starts at the last character of the search string and the loop steps
                // forward before testing, so parentheses inside the search string are not counted.
                iCloseIndex = iStartIndex + sSearchString.Length - 1;
                int iOpenCount = 0;
                int iCloseCount = 0;
                while (sOriginalString.Length > iCloseIndex + 1)
                {
                    iCloseIndex++;
                    if (sOriginalString[iCloseIndex] == '(')
                    {
                        iOpenCount++;
                    }
                    else if (sOriginalString[iCloseIndex] == ')')
                    {
                        iCloseCount++;
                    }
                    // Stops at the ')' that balances the first '(' after the search string, so
                    // nested sub-selects stay in the block. Example: "A CHECK(x(y)) B" with
                    // "CHECK" gives block "CHECK(x(y))" and returns "A  B".
                    if (iOpenCount > 0 && iOpenCount == iCloseCount)
                    {
                        break;
                    }
                }
                // If the scan reached the last character, because the balancing ')' is last or
                // none was found, everything from the match on is dropped and the block runs to
                // the end.
                if (sOriginalString.Length == iCloseIndex + 1)
                {
                    sReturn = sOriginalString.Substring(0, iStartIndex);
                }
                else
                {
                    sReturn = sOriginalString.Substring(0, iStartIndex) +
                        sOriginalString.Substring(iCloseIndex + 1); // + 1 removes the ")"
                }
                sParenthesisBlock = sOriginalString.Substring(iStartIndex, (iCloseIndex - iStartIndex) + 1);
            }
            else
            {
                // With no match the input comes back unchanged and the block is an empty string,
                // not null.
                sReturn = sOriginalString;
                sParenthesisBlock = "";
            }
            return sReturn;
        }

        /// <summary>
        /// Makes sure that only CORE.% product families reference CORE.% product families.
        /// </summary>
        /// <param name="oProvider"></param>
        /// <param name="aTableKeys"></param>
        /// <param name="iProdFamilyKey"></param>
        /// <returns></returns>
        public static Result PreCodeGenAndExportValidation(CDBProvider oProvider, ArrayList aTableKeys, int iProdFamilyKey)
        {
            Result oResult = Result.Success;

            // The cleanup update runs first; if it fails, no validation runs.
            oResult = CleanPKsAndUs(oProvider);

            if (oResult.IsSuccess)
            {
                ArrayList oTableKeys = new ArrayList(0);

                if (aTableKeys != null)
                {

                    // Keys are checked in batches of 500 to bound each IN list: 1200 keys run as
                    // 500, 500 and 200. An empty list runs no check and returns the cleanup
                    // result.
                    for (int i = 0; i < aTableKeys.Count; i++)
                    {
                        oTableKeys.Add(aTableKeys[i]);

                        if (oTableKeys.Count % 500 == 0 || i == aTableKeys.Count - 1)
                        {
                            // Each batch starts from this check's Result and adds the other four,
                            // so a failing batch reports the problems of all five checks together;
                            // the first failing batch stops the loop and later batches go
                            // unchecked.
                            oResult = Validate_CoreReferencing(oProvider, oTableKeys, iProdFamilyKey);

                            oResult += Validate_HasAtLeastOnePrimaryKey(oProvider, oTableKeys, iProdFamilyKey);
                            oResult += Validate_HasNoMoreThanOnePrimaryKey(oProvider, oTableKeys, iProdFamilyKey);
                            oResult += Validate_FKsDoNotLinkToForeignKeysAndUniqConstraints(oProvider, oTableKeys,
                                iProdFamilyKey);

                            oResult += Validate_NoIdentitySettingForMultiColPrimaryKey(oProvider, oTableKeys, iProdFamilyKey);

                            if (oResult.HasFailed)
                            {
                                break;
                            }

                            oTableKeys = new ArrayList(0);
                        }
                    }
                }
                else
                {
                    // With no list, the checks cover the given product family, or all tables when
                    // the key is not positive.
                    oResult = Validate_CoreReferencing(oProvider, null, iProdFamilyKey);

                    oResult += Validate_HasAtLeastOnePrimaryKey(oProvider, null, iProdFamilyKey);
                    oResult += Validate_HasNoMoreThanOnePrimaryKey(oProvider, null, iProdFamilyKey);
                    oResult += Validate_FKsDoNotLinkToForeignKeysAndUniqConstraints(oProvider, null, iProdFamilyKey);
                    oResult += Validate_NoIdentitySettingForMultiColPrimaryKey(oProvider, oTableKeys, iProdFamilyKey);
                }
            }
            return oResult;
        }

        /// <summary>
        /// Reports tables in the core families (names starting Core or Resources., or MetaData,
        /// Property, Resources) that have a deploy-ready column linked to a column in a table
        /// outside them; only tables in NORMAL or CHANGING status count.
        /// </summary>
        private static Result Validate_CoreReferencing(CDBProvider oProvider,
            ArrayList aTableKeys, int iProdFamilyKey)
        {
            Result oResult = Result.Success;

            // DISTINCT lists each offending table once, as "Family.Table", however many such links
            // it has.
            string sQuery = "SELECT DISTINCT(PF.NAME + '.' + TBL.NAME) WHOLENAME " +
                "FROM METADATA.PRODUCTFAMILY PF, " +
                "METADATA.DBTABLE TBL, " +
                "METADATA.DBCOLUMN COL, " +
                "METADATA.DBCOLUMNCONSTRAINTLINK LINK, " +
                "METADATA.DBCONSTRAINT CON, " +
                "METADATA.DBCOLUMN REFCOL, " +
                "METADATA.DBTABLE REFTBL, " +
                "METADATA.PRODUCTFAMILY REFPF " +
                "WHERE " +
                "PF.PRODFAMILYKEY = TBL.PRODFAMILYKEY " +
                "AND COL.TABLEKEY = TBL.TABLEKEY " +
                "AND LINK.COLUMNKEY = COL.COLUMNKEY " +
                "AND LINK.REFCOLUMNKEY = REFCOL.COLUMNKEY " +
                "AND REFTBL.TABLEKEY = REFCOL.TABLEKEY " +
                "AND REFPF.PRODFAMILYKEY = REFTBL.PRODFAMILYKEY " +
                "AND COL.READYFORDEPLOYMENT = 'Y' " +
                "AND REFCOL.READYFORDEPLOYMENT = 'Y' " +
                "AND (PF.NAME LIKE 'Core%' OR PF.NAME LIKE 'Resources.%' OR PF.NAME IN ('MetaData','Property','Resources')) " +
                "AND not(REFPF.NAME LIKE 'Core%' OR REFPF.NAME LIKE 'Resources.%' OR REFPF.NAME IN ('MetaData','Property','Resources'))" +
                "AND (TBL.STATUS = " + (int)StatusTypes.NORMAL + " OR TBL.STATUS = " +
                (int)StatusTypes.CHANGING + ") " +
                "AND CON.TYPE LIKE 'F' ";

            // Table keys are joined into an IN list, so 3, 7, 9 gives TBL.TABLEKEY IN (3,7,9);
            // with no keys a positive product family key filters instead, and otherwise all
            // families are checked.
            if (aTableKeys != null && aTableKeys.Count > 0)
            {
                string sTableKeys = aTableKeys[0].ToString();
                for (int i = 1; i < aTableKeys.Count; i++)
                {
                    sTableKeys += "," + aTableKeys[i];
                }

                sQuery += " AND TBL.TABLEKEY IN (" + sTableKeys + ")";
            }
            else if (iProdFamilyKey > 0)
            {
                sQuery += " AND TBL.PRODFAMILYKEY = " + iProdFamilyKey + " ";
            }

            sQuery += "ORDER BY WHOLENAME";

            DataSet oDataSetFail = null;
            if (oResult.IsSuccess)
            {
                oResult = StaticHelpers.ExecuteAQuery(sQuery, oProvider, out oDataSetFail, false);
            }
            // Each returned row becomes an Error result: the first replaces the success Result and
            // the rest are added to it.
            if (oResult.IsSuccess && !oResult.IsNoDataFound)
            {
                for (int k = 0; k < oDataSetFail.Tables[0].Rows.Count; k++)
                {
                    if (k == 0)
                    {
                        oResult = new Result((long)DBGenStatus.PF_CORE_CAN_NOT_REFERENCE_OTHER_PFS, ResultSeverity.Error,
                            oDataSetFail.Tables[0].Rows[0][0].ToString()
                            + " references a table outside the CORE set of product families (i.e. Core%, MetaData, Property, Resources). This is not allowed.\n"
                            );
                    }
                    else
                    {
                        oResult += new Result((long)DBGenStatus.PF_CORE_CAN_NOT_REFERENCE_OTHER_PFS, ResultSeverity.Error,
                            oDataSetFail.Tables[0].Rows[k][0].ToString()
                            + " references a table outside the CORE set of product families (i.e. Core%, MetaData, Property, Resources). This is not allowed.\n"
                            );
                    }
                }
            }
            // When the check failed, including when the query itself failed, a last entry carries
            // the full query text.
            if (oResult.HasFailed)
            {
                oResult += new Result(oResult.Code, oResult.Severity, "See preceding error. Failed on " + sQuery);
            }
            return oResult;
        }
        
        

        /// <summary>
        /// Lists tables in NORMAL or CHANGING status that have no 'P' row in METADATA.DBCONSTRAINT.
        /// </summary>
        private static Result Validate_HasAtLeastOnePrimaryKey(CDBProvider oProvider,
            ArrayList aTableKeys, int iProdFamilyKey)
        {
            Result oResult = Result.Success;

            DataSource oDataSource = new DataSource();
            DataSet oDataSetFail = null;

            string sQuery = "SELECT PF.NAME + '.' + TBL.NAME FROM METADATA.DBTABLE TBL, METADATA.PRODUCTFAMILY PF " +
                "WHERE PF.PRODFAMILYKEY = TBL.PRODFAMILYKEY AND TABLEKEY " +
                "NOT IN (SELECT TABLEKEY FROM METADATA.DBCONSTRAINT WHERE TYPE LIKE 'P') " +
                "AND( STATUS = " + (int)StatusTypes.NORMAL + " OR STATUS = "
                + (int)StatusTypes.CHANGING + ") ";
            string sTableKeys = null;

            if (aTableKeys != null && aTableKeys.Count > 0)
            {
                sTableKeys = aTableKeys[0].ToString();
                for (int i = 1; i < aTableKeys.Count; i++)
                {
                    sTableKeys += "," + aTableKeys[i];
                }
                sQuery += "AND TBL.TABLEKEY IN (" + sTableKeys + ") ";
            }
            else if (iProdFamilyKey > 0)
            {
                sQuery += " AND TBL.PRODFAMILYKEY = " + iProdFamilyKey + " ";
            }

            sQuery += "ORDER BY PF.NAME, TBL.NAME";

            // Unlike the core check, this query runs on a bare DataSource with no transaction and
            // no DBLOG entry, as do the other checks below.
            oResult = oDataSource.Init(null, oProvider);
            if (oResult.IsSuccess)
            {
                oResult = oDataSource.ExecSQL(sQuery, ref oDataSetFail);
            }
            if (oResult.IsSuccess && !oResult.IsNoDataFound)
            {
                for (int k = 0; k < oDataSetFail.Tables[0].Rows.Count; k++)
                {
                    if (k == 0)
                    {
                        oResult = new Result((long)DBGenStatus.TABLE_NEEDS_A_PRIMARY_KEY,
                            ResultSeverity.Error, oDataSetFail.Tables[0].Rows[0][0].ToString()
                            + " does not contain a primary key definition. Define a primary key.\n"
                            );
                    }
                    else
                    {
                        oResult += new Result((long)DBGenStatus.TABLE_NEEDS_A_PRIMARY_KEY,
                            ResultSeverity.Error, oDataSetFail.Tables[0].Rows[k][0].ToString()
                            + " does not contain a primary key definition. Define a primary key.\n"
                            );
                    }
                }
            }
            return oResult;
        }
        

        private static Result Validate_HasNoMoreThanOnePrimaryKey(CDBProvider oProvider,
            ArrayList aTableKeys, int iProdFamilyKey)
        {
            Result oResult = Result.Success;

            DataSource oDataSource = new DataSource();
            DataSet oDataSetFail = null;

            // Self-joins DBCONSTRAINT on table key with distinct constraint keys, so a table with
            // two primary keys returns two rows, one per ordered pair, and gets two messages;
            // table status is not filtered here.
            string sQuery = "SELECT PF1.NAME + '.' + TBL1.NAME FROM " +
                "METADATA.DBCONSTRAINT CON1, METADATA.DBCONSTRAINT CON2, " +
                "METADATA.DBTABLE TBL1, METADATA.PRODUCTFAMILY PF1 " +
                "WHERE " +
                "CON1.CONSTRAINTKEY <> CON2.CONSTRAINTKEY " +
                "AND CON1.TABLEKEY = CON2.TABLEKEY " +
                "AND CON1.TYPE LIKE 'P' " +
                "AND CON2.TYPE LIKE 'P' " +
                "AND TBL1.TABLEKEY = CON1.TABLEKEY " +
                "AND PF1.PRODFAMILYKEY = TBL1.PRODFAMILYKEY ";

            string sTableKeys = null;
            if (aTableKeys != null && aTableKeys.Count > 0)
            {
                sTableKeys = aTableKeys[0].ToString();
                for (int i = 1; i < aTableKeys.Count; i++)
                {
                    sTableKeys += "," + aTableKeys[i];
                }

                sQuery += " AND TBL1.TABLEKEY IN (" + sTableKeys + ")";
            }
            else if (iProdFamilyKey > 0)
            {
                sQuery += " AND TBL1.PRODFAMILYKEY = " + iProdFamilyKey + " ";
            }

            sQuery += "ORDER BY PF1.NAME, TBL1.NAME";

            oResult = oDataSource.Init(null, oProvider);
            if (oResult.IsSuccess)
            {
                oResult = oDataSource.ExecSQL(sQuery, ref oDataSetFail);
            }
            if (oResult.IsSuccess && !oResult.IsNoDataFound)
            {
                for (int k = 0; k < oDataSetFail.Tables[0].Rows.Count; k++)
                {
                    if (k == 0)
                    {
                        oResult = new Result((long)DBGenStatus.TABLE_CAN_NOT_HAVE_MULTIPLE_PRIMARY_KEYS,
                            ResultSeverity.Error, oDataSetFail.Tables[0].Rows[0][0].ToString()
                            + " cannot contain more than one primary key definition. "
                            );
                    }
                    else
                    {
                        oResult += new Result((long)DBGenStatus.TABLE_CAN_NOT_HAVE_MULTIPLE_PRIMARY_KEYS,
                            ResultSeverity.Error, oDataSetFail.Tables[0].Rows[k][0].ToString()
                            + " cannot contain more than one primary key definition."
                            );
                    }
                }
            }

            return oResult;
        }

        private static Result Validate_FKsDoNotLinkToForeignKeysAndUniqConstraints(CDBProvider oProvider,
            ArrayList aTableKeys, int iProdFamilyKey)
        {
            Result oResult = Result.Success;

            DataSource oDataSource = new DataSource();
            DataSet oDataSetFail = null;

            // Finds foreign keys whose first column references a column that is not the first
            // column of a primary key, skipping references to columns in tables whose status is
            // delete-requested, rebuild-requested or null.
            string sQuery = "SELECT FKPF.NAME + '.' + FKTBL.NAME THEFKTABLE, FKCON.NAME THECONSTRAINTNAME FROM " +
                "METADATA.DBCONSTRAINT FKCON, METADATA.DBCOLUMNCONSTRAINTLINK FKLINK, METADATA.DBTABLE FKTBL, " +
                "METADATA.PRODUCTFAMILY FKPF WHERE FKCON.CONSTRAINTKEY = FKLINK.CONSTRAINTKEY " +
                "AND FKLINK.COLORDER = 1 AND FKCON.TYPE LIKE 'F' AND FKTBL.TABLEKEY = FKCON.TABLEKEY " +
                "AND (FKTBL.STATUS = " + (int)StatusTypes.NORMAL + " OR FKTBL.STATUS = " +
                (int)StatusTypes.CHANGING + ") " +
                "AND FKPF.PRODFAMILYKEY = FKTBL.PRODFAMILYKEY AND FKLINK.REFCOLUMNKEY NOT IN ( SELECT PKLINK.COLUMNKEY " +
                "FROM METADATA.DBCONSTRAINT PKCON, METADATA.DBCOLUMNCONSTRAINTLINK PKLINK, METADATA.DBTABLE PKTBL, " +
                "METADATA.PRODUCTFAMILY PKPF WHERE PKCON.CONSTRAINTKEY = PKLINK.CONSTRAINTKEY " +
                "AND PKLINK.COLORDER = 1 AND PKCON.TYPE LIKE 'P' AND PKTBL.TABLEKEY = PKCON.TABLEKEY " +
                "AND PKPF.PRODFAMILYKEY = PKTBL.PRODFAMILYKEY ) " +
                "AND FKLINK.REFCOLUMNKEY NOT IN ( SELECT COL.COLUMNKEY FROM METADATA.DBTABLE TB, METADATA.DBCOLUMN COL " +
                "WHERE COL.TABLEKEY = TB.TABLEKEY AND (TB.STATUS = " + (int)StatusTypes.TABLE_DELETE_REQUESTED + " OR TB.STATUS = " +
                (int)StatusTypes.TABLE_REBUILD_REQUESTED + " OR TB.STATUS IS NULL) ) ";

            if (aTableKeys != null && aTableKeys.Count > 0)
            {
                string sTableKeys = aTableKeys[0].ToString();
                for (int i = 1; i < aTableKeys.Count; i++)
                {
                    sTableKeys += "," + aTableKeys[i];
                }

                sQuery += " AND FKTBL.TABLEKEY IN (" + sTableKeys + ")";
            }
            else if (iProdFamilyKey > 0)
            {
                sQuery += " AND FKTBL.PRODFAMILYKEY = " + iProdFamilyKey;
            }

            sQuery += " ORDER BY FKPF.NAME, FKTBL.NAME";

            oResult = oDataSource.Init(null, oProvider);
            if (oResult.IsSuccess)
            {
                oResult = oDataSource.ExecSQL(sQuery, ref oDataSetFail);
            }
            if (oResult.IsSuccess && !oResult.IsNoDataFound)
            {
                for (int k = 0; k < oDataSetFail.Tables[0].Rows.Count; k++)
                {
                    if (k == 0)
                    {
                        oResult = new Result((long)DBGenStatus.FK_LINKS_PK_ONLY,
                            ResultSeverity.Error, oDataSetFail.Tables[0].Rows[0][0].ToString()
                            + " has Foreign Key constraint " + oDataSetFail.Tables[0].Rows[0][1].ToString()
                            + " that does not reference a Primary Key. Change to reference the primary key.\n"
                            );
                    }
                    else
                    {
                        oResult += new Result((long)DBGenStatus.FK_LINKS_PK_ONLY,
                            ResultSeverity.Error, oDataSetFail.Tables[0].Rows[k][0].ToString()
                            + " has Foreign Key constraint " + oDataSetFail.Tables[0].Rows[k][1].ToString()
                            + " that does not reference a Primary Key. Change to reference the primary key.\n"
                            );
                    }
                }
            }
            return oResult;
        }

        /// <summary>
        /// Finds foreign keys whose first column matches the first column of a unique ('U')
        /// constraint, with both tables in NORMAL or CHANGING status, and reports both table names.
        /// </summary>
        private static Result Validate_FKsDoNotLinkToUniqConstraints(CDBProvider oProvider,
            ArrayList aTableKeys, int iProdFamilyKey)
        {
            Result oResult = Result.Success;

            DataSource oDataSource = new DataSource();
            DataSet oDataSetFail = null;

            string sQuery =
                "SELECT FKPF.NAME + '.' + FKTBL.NAME THEFKTABLE, PKPF.NAME + '.' + PKTBL.NAME THEPKTABLE FROM " +
                "METADATA.DBCONSTRAINT FKCON, METADATA.DBCONSTRAINT PKCON, METADATA.DBCOLUMNCONSTRAINTLINK FKLINK, " +
                "METADATA.DBCOLUMNCONSTRAINTLINK PKLINK, METADATA.DBTABLE FKTBL, METADATA.DBTABLE PKTBL, " +
                "METADATA.PRODUCTFAMILY FKPF, METADATA.PRODUCTFAMILY PKPF WHERE FKCON.CONSTRAINTKEY = " +
                "FKLINK.CONSTRAINTKEY AND PKCON.CONSTRAINTKEY = PKLINK.CONSTRAINTKEY AND FKLINK.REFCOLUMNKEY = " +
                "PKLINK.COLUMNKEY AND FKLINK.COLORDER = PKLINK.COLORDER AND FKLINK.COLORDER = 1 AND PKCON.TYPE " +
                "LIKE 'U' AND FKCON.TYPE LIKE 'F' AND FKTBL.TABLEKEY = FKCON.TABLEKEY AND PKTBL.TABLEKEY = " +
                "PKCON.TABLEKEY AND (FKTBL.STATUS = " + (int)StatusTypes.NORMAL + " OR FKTBL.STATUS = " +
                (int)StatusTypes.CHANGING + ") AND " +
                "(PKTBL.STATUS = " + (int)StatusTypes.NORMAL + " OR PKTBL.STATUS = " + (int)StatusTypes.CHANGING
                + ") " +
                "AND FKPF.PRODFAMILYKEY = FKTBL.PRODFAMILYKEY AND PKPF.PRODFAMILYKEY = PKTBL.PRODFAMILYKEY ";

            if (aTableKeys != null && aTableKeys.Count > 0)
            {
                string sTableKeys = aTableKeys[0].ToString();
                for (int i = 1; i < aTableKeys.Count; i++)
                {
                    sTableKeys += "," + aTableKeys[i];
                }
                sQuery += " AND FKTBL.TABLEKEY IN (" + sTableKeys + ")";
            }
            else if (iProdFamilyKey > 0)
            {
                sQuery += " AND FKTBL.PRODFAMILYKEY = " + iProdFamilyKey;
            }

            sQuery += " ORDER BY FKPF.NAME, FKTBL.NAME";

            oResult = oDataSource.Init(null, oProvider);
            if (oResult.IsSuccess)
            {
                oResult = oDataSource.ExecSQL(sQuery, ref oDataSetFail);
            }
            if (oResult.IsSuccess && !oResult.IsNoDataFound)
            {
                for (int k = 0; k < oDataSetFail.Tables[0].Rows.Count; k++)
                {
                    if (k == 0)
                    {
                        oResult = new Result((long)DBGenStatus.FK_LINKS_PK_ONLY,
                            ResultSeverity.Error, oDataSetFail.Tables[0].Rows[0][0].ToString()
                            + " references the unique constraint of " + oDataSetFail.Tables[0].Rows[0][1].ToString()
                            + ". Change to reference the primary key.\n"
                            );
                    }
                    else
                    {
                        oResult += new Result((long)DBGenStatus.FK_LINKS_PK_ONLY,
                            ResultSeverity.Error, oDataSetFail.Tables[0].Rows[k][0].ToString()
                            + " references the unique constraint of " + oDataSetFail.Tables[0].Rows[k][1].ToString()
                            + ". Change to reference the primary key.\n"
                            );
                    }
                }
            }
            return oResult;
        }

        private static Result Validate_NoIdentitySettingForMultiColPrimaryKey(CDBProvider oProvider,
            ArrayList aTableKeys, int iProdFamilyKey)
        {
            Result oResult = Result.Success;

            DataSource oDataSource = new DataSource();
            DataSet oDataSetFail = null;

            // Returns one row per primary key that has a second column and a non-zero
            // IDENTITYSEED, the COLORDER = 2 filter keeping wider keys from repeating; tables must
            // be NORMAL or CHANGING.
            string sQuery = "SELECT PF.NAME + '.' + TB.NAME " +
                "FROM METADATA.DBCOLUMNCONSTRAINTLINK LINK " +
                "JOIN METADATA.DBCONSTRAINT CON ON CON.CONSTRAINTKEY = LINK.CONSTRAINTKEY " +
                "JOIN METADATA.DBCOLUMN COL ON COL.COLUMNKEY = LINK.COLUMNKEY " +
                "JOIN METADATA.DBTABLE TB ON TB.TABLEKEY = COL.TABLEKEY " +
                "JOIN METADATA.PRODUCTFAMILY PF ON PF.PRODFAMILYKEY = TB.PRODFAMILYKEY " +
                "WHERE LINK.COLORDER = 2 and (TB.STATUS = " + (int)StatusTypes.NORMAL + " OR TB.STATUS = " +
                (int)StatusTypes.CHANGING + ") " +
                "AND LINK.CONSTRAINTKEY IN ( SELECT LINK.CONSTRAINTKEY " +
                "FROM METADATA.DBCOLUMNCONSTRAINTLINK LINK " +
                "JOIN METADATA.DBCONSTRAINT CON ON CON.CONSTRAINTKEY = LINK.CONSTRAINTKEY " +
                "WHERE CON.TYPE LIKE 'P' AND LINK.COLORDER > 1 AND CON.IDENTITYSEED != 0 ) ";

            if (aTableKeys != null && aTableKeys.Count > 0)
            {
                string sTableKeys = aTableKeys[0].ToString();
                for (int i = 1; i < aTableKeys.Count; i++)
                {
                    sTableKeys += "," + aTableKeys[i];
                }
                sQuery += " AND TB.TABLEKEY IN (" + sTableKeys + ")";
            }
            else if (iProdFamilyKey > 0)
            {
                sQuery += " AND TB.PRODFAMILYKEY = " + iProdFamilyKey;
            }

            sQuery += " ORDER BY LINK.CONSTRAINTKEY, LINK.COLORDER";

            oResult = oDataSource.Init(null, oProvider);
            if (oResult.IsSuccess)
            {
                oResult = oDataSource.ExecSQL(sQuery, ref oDataSetFail);
            }
            if (oResult.IsSuccess && !oResult.IsNoDataFound)
            {
                for (int k = 0; k < oDataSetFail.Tables[0].Rows.Count; k++)
                {
                    if (k == 0)
                    {
                        oResult = new Result((long)DBGenStatus.FK_LINKS_PK_ONLY,
                            ResultSeverity.Error, oDataSetFail.Tables[0].Rows[0][0].ToString()
                            + " has an identity that references multiple columns "
                            );
                    }
                    else
                    {
                        oResult += new Result((long)DBGenStatus.FK_LINKS_PK_ONLY,
                            ResultSeverity.Error, oDataSetFail.Tables[0].Rows[k][0].ToString()
                            + " has an identity that references multiple columns "
                            );
                    }
                }
            }

            return oResult;
        }

        private static Result CleanPKsAndUs(CDBProvider oProvider)
        {
            Result oResult = Result.Success;

            //~takes care of any PK or UQ constraints where the refcolumnkey was not properly nulled out~
            string sClean =
                "UPDATE METADATA.DBCOLUMNCONSTRAINTLINK SET REFCOLUMNKEY = NULL WHERE CONSTRAINTKEY IN (SELECT CONSTRAINTKEY FROM METADATA.DBCONSTRAINT WHERE TYPE LIKE 'P' OR TYPE LIKE 'U')";
            // Runs unlogged, in its own transaction.
            oResult = ExecuteANonQuery(sClean, oProvider, false);

            return oResult;
        }

        /// <summary>
        /// Looks up a product family key by name regardless of case; returns 0 with a no-data
        /// Result when nothing matches, and the query is logged.
        /// </summary>
        public static Result GetProductFamilyKey(string sProdFamilyName, CDBProvider oProvider,
            out int iProdFamilyKey)
        {
            Result oResult = Result.Success;

            DataSet oDataSet = null;

            iProdFamilyKey = 0;
            // The name is compared with LIKE, so % or _ in it act as wildcards, and when several
            // rows match the first one is used.
            string sQuery = "SELECT PRODFAMILYKEY FROM METADATA.PRODUCTFAMILY WHERE UPPER(NAME) LIKE '" +
                sProdFamilyName.ToUpper().Replace("'", "''") + "'";

            oResult = ExecuteAQuery(sQuery, oProvider, out oDataSet);

            if (oResult.IsSuccess && !oResult.IsNoDataFound)
            {
                // int.Parse throws if the stored key is not an integer string.
                iProdFamilyKey = int.Parse(oDataSet.Tables[0].Rows[0][0].ToString());
            }

            return oResult;
        }

        /// <summary>
        /// Queues, rather than runs, an ALTER TABLE ... DROP CONSTRAINT for each foreign key the
        /// lookup returns as referencing a primary or unique key of the given table, under the
        /// given owner with type D and ordering DropFK.
        /// </summary>
        public static Result DropForeignKeysToThisTable(string sTableOwner,
            string sDBTableName, CDBProvider oProvider)
        {
            Result oResult = Result.Success;

            DataSet oDataSetLinks = new DataSet();
            if (oProvider.PlatformVendor == PlatformVendor.Microsoft_SQLServer)
            {
                // On SQL Server the keys come from the stored procedure usp_welririx_fkeys, which
                // must return the FK_NAME, FKTABLE_OWNER and FKTABLE_NAME columns.
                oResult = StaticHelpers.ExecuteAQuery("EXEC usp_welririx_fkeys '" + QuoteLiteral(sDBTableName) + "', '" + QuoteLiteral(sTableOwner) + "'",
                    oProvider, out oDataSetLinks, false);
            }
            else
            {
                // On Oracle the owner is upper-cased with dots turned into underscores, matching
                // the user names built in GetTablespace; the table name is used as given.
                oResult = StaticHelpers.ExecuteAQuery("SELECT FKCON.CONSTRAINT_NAME FK_NAME, FKCON.OWNER FKTABLE_OWNER, FKCON.TABLE_NAME FKTABLE_NAME FROM ALL_CONSTRAINTS FKCON WHERE R_CONSTRAINT_NAME IN (SELECT PKCON.CONSTRAINT_NAME FROM ALL_CONSTRAINTS PKCON WHERE (PKCON.CONSTRAINT_TYPE = 'P' OR PKCON.CONSTRAINT_TYPE = 'U') AND PKCON.OWNER LIKE '" +
                    QuoteLiteral(sTableOwner.ToUpper().Replace(".", "_")) + "' AND PKCON.TABLE_NAME LIKE '" + QuoteLiteral(sDBTableName) + "' AND PKCON.OWNER = FKCON.R_OWNER)",
                    oProvider, out oDataSetLinks, false);
            }

            if (oResult.IsSuccess)
            {
                foreach (DataRow row in oDataSetLinks.Tables[0].Rows)
                {
                    string sFKTable = row["FKTABLE_NAME"].ToString();
                    string sFKTableOwner = row["FKTABLE_OWNER"].ToString();
                    string sFKName = row["FK_NAME"].ToString();

                    // The referencing table's owner and name go into the command unquoted, e.g.
                    // ALTER TABLE APP.ORDERS DROP CONSTRAINT FK_ORDERS_CUST.
                    string sPendDropCommand = "ALTER TABLE " + sFKTableOwner + "." + sFKTable + " DROP CONSTRAINT " + sFKName;

                    //TestLiveDBLoginWindow.EnsureUsefulConnectionUsingLogIn will call 
                    //this method with an 'install' providier (meaning that the user has to be a db_owner)
                    oResult = StaticHelpers.AddCommand(sTableOwner, " ", "D", sPendDropCommand, 
                        PendingModOrder.DropFK, oProvider);
                    // The first failed queue insert stops the loop; commands queued before it stay
                    // in the table.
                    if (oResult.HasFailed)
                    {
                        break;
                    }
                }
            }

            return oResult;
        }

        /// <summary>
        /// Overload without progress reporting.
        /// </summary>
        public static Result ProcessNonQueryInStmt(CDBProvider oProvider, string sSqlStmt,
            Hashtable htItem, bool bLogIt)
        {
            return ProcessNonQueryInStmt(oProvider, sSqlStmt,
                htItem, bLogIt, null);
        }
        /// <summary>
        /// Replaces param with values from ht and executes the statement..
        /// </summary>
        /// <param name="oProvider"></param>
        /// <param name="sSqlStmt"></param>
        /// <param name="htItem"></param>
        /// <param name="bLogIt"></param>
        /// <param name="statusInformer"></param>
        /// <returns></returns>
        public static Result ProcessNonQueryInStmt(CDBProvider oProvider, string sSqlStmt,
            Hashtable htItem, bool bLogIt, IStatusInformer statusInformer)
        {
            Result oResult = Result.Success;
            string sValueList = "";

            // More than 250 entries are split into groups of 250, each run as its own statement by
            // a recursive call: 600 entries run as 250, 250 and 100. Exactly 250 takes the
            // single-statement branch.
            if (htItem.Count > 250)
            {
                if(statusInformer!=null)
                    statusInformer.SetStatusInformation("Breaking statement into smaller pieces.");

                Hashtable ht = new Hashtable(0);

                int i = 0;
                IDictionaryEnumerator id = htItem.GetEnumerator();
                while (id.MoveNext())
                {
                    i++;
                    ht.Add(id.Key, id.Value);
                    // The last group is flushed when i reaches the total, whatever its size.
                    if (ht.Count % 250 == 0 || i == htItem.Count)
                    {
                        oResult = ProcessNonQueryInStmt(oProvider, sSqlStmt, ht, bLogIt, statusInformer);
                        ht = new Hashtable(0);
                    }

                    // A failed group stops the loop; groups already run were committed by
                    // ExecuteANonQuery and stay in effect.
                    if (oResult.HasFailed)
                    {
                        break;
                    }
                }
            }
            else
            {
                // Values are joined in Hashtable enumeration order, which is not insertion order;
                // the keys are not used.
                IDictionaryEnumerator id = htItem.GetEnumerator();
                while (id.MoveNext())
                {
                    if (sValueList.Length > 0)
                    {
                        sValueList += ",";
                    }
                    // Values are written as their ToString text with no quoting, so string values
                    // must already carry their own quotes.
                    sValueList += id.Value.ToString();
                }

                // An empty table sends no statement and returns Success.
                if (sValueList.Length > 0)
                {
                    if (statusInformer != null)
                        statusInformer.SetStatusInformation(sSqlStmt);

                    // sSqlStmt is a format string whose {0} receives the list, so "DELETE FROM A.T
                    // WHERE ID IN ({0})" with values 1 and 2 becomes "DELETE FROM A.T WHERE ID IN
                    // (1,2)".
                    oResult = StaticHelpers.ExecuteANonQuery(string.Format(sSqlStmt, sValueList), oProvider, bLogIt);
                }
            }

            return oResult;
        }

        #region Methods to delete constraints from a create statement.
        /// <summary>
        /// Removes each "FOREIGN KEY(" clause along with the comma before it, up to the next comma
        /// after its referenced columns.
        /// For the last clause it removes up to just before the final ")", so the closing
        /// parenthesis of the table stays.
        /// </summary>
        public static Result RemoveForeignKeyConstraints(string sCreateTableStmt,
            out string sNewCreateTableStmt)
        {
            Result oResult = Result.Success;
            int iIndex = 0;
            int iIndex2 = 0;

            sNewCreateTableStmt = sCreateTableStmt;

            iIndex = sCreateTableStmt.IndexOf("FOREIGN KEY(");
            while (iIndex > -1)
            {
                string sTemp = sNewCreateTableStmt;

                iIndex = sTemp.Substring(0, iIndex).LastIndexOf(",");
                // The clause ends at the next comma after its second ")", the one that closes its
                // referenced columns, so the commas inside a multi-column key stay within it.
                iIndex2 = sTemp.IndexOf(",", sTemp.IndexOf(")", sTemp.IndexOf(")", iIndex) + 1)) - 1;
                // IndexOf returns -1 when no comma follows, and subtracting 1 gives -2, which
                // marks the last-clause case.
                if (iIndex2 == -2)
                {
                    iIndex2 = sTemp.Substring(iIndex).LastIndexOf(")") - 1 + iIndex;
                }
                // Example: "CREATE TABLE A.T(ID INT, P INT, FOREIGN KEY(P) REFERENCES A.X(ID), Q
                // INT)" becomes "CREATE TABLE A.T(ID INT, P INT, Q INT)", the kept comma being the
                // one after the clause.
                sNewCreateTableStmt = sTemp.Substring(0, iIndex) +
                    sTemp.Substring(iIndex2 + 1);

                // The search restarts on the shortened text, so clauses are removed one at a time
                // from the left until none is left; the Result is always Success.
                iIndex = sNewCreateTableStmt.IndexOf("FOREIGN KEY(");
            }

            return oResult;
        }

        public static Result RemoveUniqConstraint(string sCreateTableStmt, out string sNewCreateTableStmt)
        {
            Result oResult = Result.Success;
            int iIndex = 0;
            int iIndex2 = 0;

            // Only the first "UNIQUE (" clause is removed, from the comma before it through its
            // first ')': "A.T(ID INT, UNIQUE (ID))" becomes "A.T(ID INT)".
            iIndex = sCreateTableStmt.IndexOf("UNIQUE (");
            if (iIndex > -1)
            {
                iIndex2 = sCreateTableStmt.IndexOf(")", iIndex);
                iIndex = sCreateTableStmt.Substring(0, iIndex).LastIndexOf(",");

                sNewCreateTableStmt = sCreateTableStmt.Substring(0, iIndex) +
                    sCreateTableStmt.Substring(iIndex2 + 1);
            }
            else
            {
                sNewCreateTableStmt = sCreateTableStmt;
            }

            return oResult;
        }

        public static Result RemovePKConstraint(string sCreateTableStmt, out string sNewCreateTableStmt)
        {
            Result oResult = Result.Success;
            int iIndex = 0;
            int iIndex2 = 0;

            // Same cut for the first "PRIMARY KEY(" clause, which must have a comma somewhere
            // before it.
            iIndex = sCreateTableStmt.IndexOf("PRIMARY KEY(");
            if (iIndex > -1)
            {
                iIndex2 = sCreateTableStmt.IndexOf(")", iIndex);
                iIndex = sCreateTableStmt.Substring(0, iIndex).LastIndexOf(",");

                sNewCreateTableStmt = sCreateTableStmt.Substring(0, iIndex) +
                    sCreateTableStmt.Substring(iIndex2 + 1);
            }
            else
            {
                sNewCreateTableStmt = sCreateTableStmt;
            }
            return oResult;
        }
        #endregion

        /// <summary>
        /// Prefixes string literals inside each IN( list with N, the SQL Server Unicode literal
        /// form: "X IN('a','b')" becomes "X IN(N'a',N'b')". A list ends at the first ')' after its
        /// IN(, literals already preceded by N are left alone, and null or empty text is not
        /// changed.
        /// </summary>
        public static void ConvertToNValues(ref string stmt)
        {
            if (stmt != null && stmt.Length > 0)
            {
                int i = stmt.IndexOf("IN(");
                while (i != -1)
                {
                    int iEnd, iIndex;

                    iIndex = stmt.IndexOf("'", i);
                    iEnd = stmt.IndexOf(")", i);

                    while (iIndex > -1 && iIndex < iEnd)
                    {
                        // Quotes are taken to alternate opening and closing; after inserting N the
                        // opening quote sits one place further right, so the search from iIndex +
                        // 2 reaches the closing quote.
                        if (stmt[iIndex - 1] != 'N')
                        {
                            stmt = stmt.Insert(iIndex, "N");
                            iIndex = stmt.IndexOf("'", iIndex + 2);
                        }
                        else
                        {
                            // Already-prefixed literal: step to its closing quote.
                            iIndex = stmt.IndexOf("'", iIndex + 1);
                        }
                        //only update every other string, skip the next one.
                        iIndex = stmt.IndexOf("'", iIndex + 1);
                        // The list's ')' is looked up again because each inserted N shifts it one
                        // place right.
                        iEnd = stmt.IndexOf(")", i);
                    }

                    // The next IN( is searched from the end of this list; the changes reach the
                    // caller through ref.
                    i = stmt.IndexOf("IN(", iEnd);
                }
            }
        }
    }
}
