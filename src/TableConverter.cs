/*
 * Compares a table's generalized create, sequence, index and null-record statements with the live
 * database and queues the differences as pending-modification commands through
 * StaticHelpers.AddCommand instead of running them. AddCreateOrAlterCommands queues a full create
 * when FindMatchingTable finds no table. Otherwise AddAlterationCommands runs the column,
 * constraint, index, null-record and sequence checks in a fixed order. Those checks pass state
 * through fields: column results and force-drop flags feed the key checks, the primary key
 * definition feeds CheckNullRec, and dropped unique indexes collect in a list given to each
 * IndexConverter.
 */
using System;
using Welririx.Core;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

using Welririx.Core.Data;


namespace Welririx.MetaData
{
    /// <summary>
    /// One instance works through one provider. The MD fields are rebuilt for each table by the
    /// check methods. forceDroppedIndexes is only ever added to in this class, so names gathered
    /// for one table stay in the list that is passed to index conversion of later tables handled by
    /// the same instance.
    /// </summary>
    public class TableConverter
    {
        /// <summary>
        /// Names of unique-constraint indexes whose constraint is being dropped.
        /// CheckDropUniqueConstraint fills it, and both the new-table path and CheckIndexes hand it
        /// to IndexConverter.AddIndexCommands.
        /// </summary>
        List<string> forceDroppedIndexes = new List<string>();
        //Variables
        /////////////////////////////
        //Private variables
        /////////////////////////////
        private CDBProvider m_oProvider = null;

        /// <summary>
        /// Set by CheckColumns from the column comparison and read by CheckPrimaryKeyConstraint, so
        /// the primary key check has to run after the column check for the flag to mean anything.
        /// </summary>
        private bool m_bForcePrimaryKeyDrop = false;
        /// <summary>
        /// Set by CheckColumns and read by both unique-constraint checks when they ask for alter
        /// statements, so both must run after CheckColumns.
        /// </summary>
        private bool m_bForceUniqueConstraintDrop = false;
        /// <summary>
        /// Built by CheckColumns from the create statement and the database column rows.
        /// CheckPrimaryKeyConstraint later asks it for NOT NULL statements before a key is added.
        /// </summary>
        private MDColumnDefCollection m_oMDColumns = null;
        /// <summary>
        /// Built by CheckPrimaryKeyConstraint. CheckNullRec reads its database key column names, so
        /// CheckNullRec depends on having run after the primary key check.
        /// </summary>
        private MDPrimaryKeyDef m_oMDPrimaryKeyDef = null;
        /// <summary>
        /// Rebuilt by each CheckForeignKeyConstraint call from the create statement and the live
        /// foreign-key rows.
        /// </summary>
        private MDFKDefCollection m_oMDForeignKeys = null;
        /// <summary>
        /// Replaced by each of the two unique-constraint checks; the drop check and the add check
        /// each build their own definition from the same create statement.
        /// </summary>
        private MDUniqueConstraintDef m_oMDUniqDef = null;
        /// <summary>
        /// Rebuilt by each CheckCheckConstraint call; Init there reads the database side itself.
        /// </summary>
        private MDCheckConstraintCollection m_oMDCheckConstraints = null;
        /// <summary>
        /// When false, ordinary column drops found by the column comparison are held back. Drops
        /// that the comparison reports as forced are queued anyway.
        /// </summary>
        private bool m_bAllowDroppingColumns = false;

        //Constructors

        public TableConverter(bool bAllowDroppingColumns, CDBProvider oSqlProvider)
        {




            // The provider sets both the connection used by every query and, through
            // PlatformVendor, which SQL dialect each check builds.
            m_oProvider = oSqlProvider;

            //Set all MD objects to null;
            m_oMDColumns = null;
            m_oMDPrimaryKeyDef = null;
            m_oMDForeignKeys = null;
            m_oMDCheckConstraints = null;
            m_oMDUniqDef = null;

            m_bAllowDroppingColumns = bAllowDroppingColumns;

        } //TableConverter

        /// <summary>
        /// Entry point for one table. It returns the result of the first failing step. NoDataFound
        /// from FindMatchingTable is taken as the signal to create, not returned, so a successful
        /// create returns the result of the last queued step. The owner parsed from the create
        /// statement serves both as schema and as product-family name in the grant and foreign-key
        /// helpers.
        /// </summary>
        public Result AddCreateOrAlterCommands(string sCreateTableStmt,
                                               string sSequenceStmt,
                                               string sCreateIndexStmt,
                                               string sNullRecInsertStmt,
                                               string sNullRecUpdateStmt,
                                               bool bRemoveAllDBLinkage)
        {
            Result ret = Result.Success;

            string sTableOwner = null;
            string sMDTableName = null;
            // A parse failure here skips every later step except the cache load below, whose
            // result is folded into ret with +=.
            ret = StaticHelpers.GetNameAndOwnerFromGeneralizedSqlStmt(sCreateTableStmt, out sTableOwner, out sMDTableName);

            // Populate the cache
            if (MetadataCacheService.IsMetadataCacheAvailable)
            {
                // Loading all constraints of the owner at once lets CheckPrimaryKeyConstraint and
                // CheckForeignKeyConstraint filter the cached data instead of querying the
                // catalogue for each table.
                ret += MetadataCacheService.Current.DatabaseConstraintInfo.LoadConstraintsForOwner(sTableOwner);
            }

            // Stripping keys never applies to the three bookkeeping tables named below; their
            // create statements are used unchanged. It runs only when the steps above succeeded.
            if (true == ret.IsSuccess && true == bRemoveAllDBLinkage)
            {
                // The name is compared upper-cased, so the exemption holds whatever case the
                // parsed name has; "dbLog" still matches "DBLOG".
                if (sMDTableName.ToUpper().CompareTo("DBLOG") != 0 &&
                    sMDTableName.ToUpper().CompareTo("DBINPROCESSSTATE") != 0 &&
                    sMDTableName.ToUpper().CompareTo("DBPENDINGMODIFICATIONS") != 0)
                {
                    string sTemp;
                    // Each Remove helper takes the text left by the previous step through sTemp.
                    // Foreign keys, then the primary key, then the unique clauses are stripped in
                    // turn from one working copy, and a failed step stops the chain.
                    ret = StaticHelpers.RemoveForeignKeyConstraints(sCreateTableStmt, out sTemp);
                    if (true == ret.IsSuccess)
                        ret = StaticHelpers.RemovePKConstraint(sTemp, out sTemp);

                    // RemoveUniqConstraint takes one UNIQUE clause a call, so it runs once for each.
                    while (true == ret.IsSuccess && sTemp.IndexOf("UNIQUE (") > -1)
                        ret = StaticHelpers.RemoveUniqConstraint(sTemp, out sTemp);

                    // The stripped text replaces the caller's statement for both the create path
                    // and the alteration path.
                    sCreateTableStmt = sTemp;
                }
            }


            // The out-of-date marker is queued before the table is looked up, so it is there for
            // both the create and the alteration paths.
            if (true == ret.IsSuccess)
                ret = AddGeneralOutOfDateCommand(sTableOwner, sMDTableName);

            // The test below compares ret with NoDataFound by equality. Any other non-success
            // result falls through both branches and is returned unchanged.
            if (true == ret.IsSuccess)
                ret = FindMatchingTable(sTableOwner, sMDTableName);

            //If it doesn't exist, then just ADD ADD ADD!!!
            if (ret == Result.NoDataFound)
            {
                // Queued first so that the owner exists before the create statement that depends
                // on it.
                ret = StaticHelpers.CreateTableOwnerCommand(sTableOwner, sMDTableName, m_oProvider);

                if (true == ret.IsSuccess)
                {
                    string sAddStmt = sCreateTableStmt;

                    // The grant query uses Oracle concatenation syntax, so it runs only for Oracle
                    // here; its grants are queued with AddTable ordering.
                    if (m_oProvider.PlatformVendor == PlatformVendor.Oracle)
                        ret =  GrantPrivileges(sTableOwner, sMDTableName, m_oProvider, PendingModOrder.AddTable);

                    // "A" marks an add command. The create goes in under AddTable ordering with
                    // the possibly stripped statement.
                    if (true == ret.IsSuccess)
                        ret = StaticHelpers.AddCommand(sTableOwner,
                                           sMDTableName,
                                           "A",
                                           sAddStmt,
                                           PendingModOrder.AddTable,
                                           m_oProvider);
                
                    // Stops before the sequence, index and null-record steps when the owner, grant
                    // or create command could not be queued.
                    if (false == ret.IsSuccess)
                    {
                        return ret;
                    }

                    // A sequence statement is optional, and both null and empty skip it.
                    // AddSequenceCommand checks the catalogue first and queues only a sequence
                    // that is missing.
                    if (null != sSequenceStmt)
                    {
                        if (0 < sSequenceStmt.Length)
                        {
                            ret = AddSequenceCommand(sMDTableName, sSequenceStmt, m_oProvider);
                           
                        }
                    }

                    // The ret test means a failed sequence step skips index work. Index text that
                    // is only whitespace counts as none.
                    if (ret.IsSuccess && null != sCreateIndexStmt &&
                        0 < sCreateIndexStmt.Trim().Length)
                    {
                        IndexConverter oIdxConverter = new IndexConverter(m_oProvider);
                        // For a new table no columns are changing, so null is passed with true.
                        // CheckIndexes passes the changed columns with false.
                        ret = oIdxConverter.AddIndexCommands(sCreateIndexStmt,
                                                             null,
                                                             true,
                                                             forceDroppedIndexes);
                    }

                    // A null or empty null-record statement means the table has no null record.
                    if (ret.IsSuccess && null != sNullRecInsertStmt && 0 < sNullRecInsertStmt.Trim().Length)
                    {
                        // The insert is queued under InsertNullRec ordering as a separate command
                        // from the table create.
                        ret = StaticHelpers.AddCommand(sTableOwner,
                                           sMDTableName,
                                           "A",
                                           sNullRecInsertStmt,
                                           PendingModOrder.InsertNullRec,
                                           m_oProvider);
                    }
                }
            }

                //Now let's find out if we need to Add or Alter things
                //That combination is going to be a bear!!!
            else if (ret.IsSuccess)
            {
                // The table exists, so each part is compared with the database instead of created
                // outright. bRemoveAllDBLinkage reaches the foreign-key check as bRemoveAllFKs.
                ret = AddAlterationCommands(sTableOwner,
                                            sMDTableName,
                                            sCreateTableStmt,
                                            sSequenceStmt,
                                            sCreateIndexStmt,
                                            sNullRecInsertStmt,
                                            sNullRecUpdateStmt,
                                            bRemoveAllDBLinkage);
            }

            return ret;

        } //AddCreateOrAlterCommands

        /// <summary>
        /// On SQL Server, sp_tables with name and owner returns one row per match, and an empty
        /// result is turned into NoDataFound here. On Oracle the owner and name are upper-cased to
        /// match how ALL_TABLES stores unquoted names, and the method returns whatever
        /// ExecuteAQuery reports, which the caller compares with NoDataFound.
        /// </summary>
        public Result FindMatchingTable(string sMDOwner, string sMDTableName)
        {
            Result ret = Result.Success;
            // This instance is replaced by the query's out parameter.
            DataSet oResults = new DataSet();
            DataRowCollection oTableRows = null;

            if (m_oProvider.PlatformVendor == PlatformVendor.Sql)
            {
                ret = StaticHelpers.ExecuteAQuery("EXEC sp_tables '" +
                                    EscapeSqlLiteral(sMDTableName) + "', '" + EscapeSqlLiteral(sMDOwner) + "'",
                                    m_oProvider,
                                    out oResults,
                                    false);

                if (ret.IsSuccess)
                {
                    oTableRows = oResults.Tables[0].Rows;
                }

                // Rows are counted only after success, because oTableRows is still null when the
                // query failed.
                if (ret.IsSuccess && oTableRows.Count == 0)
                {
                    ret = Result.NoDataFound;
                }

            }
            else
            { 			
                ret = StaticHelpers.ExecuteAQuery("SELECT OWNER, TABLE_NAME FROM ALL_TABLES " +
                                                    "WHERE OWNER LIKE '" + EscapeSqlLiteral(sMDOwner.ToUpper()) + "' " +
                                                    "AND TABLE_NAME LIKE '" + EscapeSqlLiteral(sMDTableName.ToUpper()) + "'",
                                                     m_oProvider,
                                                     out oResults,
                                                     false);

            }

            return ret;

        } //FindMatchingTable

        /// <summary>
        /// Each check is guarded by the previous result, so the first failure ends the run and is
        /// returned. Column commands are held in a TemporaryAddCommands list so that
        /// unique-constraint drops are queued ahead of them. sColumnsChanging flows from
        /// CheckColumns through the key checks, which may extend it through ref, into CheckIndexes.
        /// </summary>
        private Result AddAlterationCommands(string sTableOwner,
                                             string sMDTableName,
                                             string sCreateTableStmt,
                                             string sSequenceStmt,
                                             string sCreateIndexStmt,
                                             string sNullRecInsertStmt,
                                             string sNullRecUpdateStmt,
                                             bool bRemoveAllFKs)
        {

            Result ret = Result.Success;

            StringCollection sColumnsChanging = null;
            // Set by CheckCheckConstraint when it produced any add or drop, then handed to
            // CheckNullRec.
            bool bCheckConstraintsPending = false;
            
            // CheckColumns assigns a new list through its out parameter, so this instance is
            // replaced before it is used.
            TemporaryAddCommands oTemporaryAddCommands = new TemporaryAddCommands();

			/**********************
			 Columns
			**********************/
            ret = CheckColumns(sTableOwner,
                               sMDTableName,
                               sCreateTableStmt,
                               out sColumnsChanging,
                               out oTemporaryAddCommands);

			/**********************
			 Constraints
			**********************/
            // first check unique constraints since IF A PK CHANGED THEN WE MAY HAVE TO DROP UNIQUE CONSTRAINTS
            // ALWAYS CHECK THIS ONE FIRST 
            if (ret.IsSuccess)
                ret = CheckDropUniqueConstraint(sTableOwner, sMDTableName, sCreateTableStmt);

            //Need to process this prior to checking to see if PK and FK are changed...because of nullability
            if (ret.IsSuccess)
                ret = ProcessTemporaryAddCommands(oTemporaryAddCommands);

            // Runs after the unique drop half and after the held column commands are queued. It
            // may add nullable key columns to sColumnsChanging for the checks that follow.
            if (ret.IsSuccess)
                ret = CheckPrimaryKeyConstraint(sTableOwner, sMDTableName, sCreateTableStmt, ref sColumnsChanging);

            // The add half of the unique check comes after the primary key check, so a unique add
            // is queued after any new primary key command.
            if (ret.IsSuccess)
                ret = CheckAddUniqueConstraint(sTableOwner, sMDTableName, sCreateTableStmt);

            // bRemoveAllFKs carries the entry point's bRemoveAllDBLinkage.
            if (ret.IsSuccess)
                ret = CheckForeignKeyConstraint(sTableOwner, sMDTableName, sCreateTableStmt, 
                                                bRemoveAllFKs, ref sColumnsChanging);			

            // The pending flag set here is passed on to the null-record check below.
            if (ret.IsSuccess)
                ret = CheckCheckConstraint(sTableOwner, sMDTableName, sCreateTableStmt, out bCheckConstraintsPending);

            //Need to check to see if ANY Indexes are changed...
            if (ret.IsSuccess)
                ret = CheckIndexes(sTableOwner, sMDTableName, sCreateIndexStmt, sColumnsChanging);

            // The null-record check runs only when an insert statement was given, and it reads
            // m_oMDPrimaryKeyDef set by the primary key check above.
            if (ret.IsSuccess && null != sNullRecInsertStmt &&
                0 < sNullRecInsertStmt.Length)
            {
                ret = CheckNullRec(sTableOwner, sMDTableName, sNullRecInsertStmt, 
                                        sNullRecUpdateStmt, bCheckConstraintsPending);
            }

            // On this path the sequence comes last. On the create path it follows the table create
            // instead.
            if (ret.IsSuccess && null != sSequenceStmt && 0 < sSequenceStmt.Length)
                ret = AddSequenceCommand(sMDTableName, sSequenceStmt, m_oProvider);

            return ret;

        } //AddAlterationCommands

        /// <summary>
        /// Runs the create statement at once when no sequence with that owner and name exists,
        /// rather than queuing it. Owner and name are upper-cased, as the catalogue stores them.
        /// </summary>
        public Result AddSequence(string sSequenceCreate, 
                                  CDBProvider oProvider)
        {

            // The create runs only when the result is both a success and NoDataFound, that is, the
            // lookup ran and matched no sequence. When a sequence is found, the lookup result is
            // returned and nothing is run. The lookup uses Oracle's ALL_SEQUENCES view whatever
            // the vendor.
            Result ret = Result.Success;
            string sSequenceOwner = null;
            string sSequenceName = null;
            DataSet poResultSet = null;

            ret = StaticHelpers.GetNameAndOwnerFromGeneralizedSequenceStmt(sSequenceCreate, 
                                                                         out sSequenceOwner,
                                                                         out sSequenceName);

            if (ret.IsSuccess)
                ret = StaticHelpers.ExecuteAQuery("SELECT SEQUENCE_NAME FROM ALL_SEQUENCES " +
                                "WHERE SEQUENCE_OWNER LIKE '" + EscapeSqlLiteral(sSequenceOwner.ToUpper()) +
                                "' AND SEQUENCE_NAME LIKE '" + EscapeSqlLiteral(sSequenceName.ToUpper()) + "'",
                                oProvider, out poResultSet, false);

            if (ret.IsSuccess && ret.IsNoDataFound)
            {
                ret = StaticHelpers.ExecuteANonQuery(sSequenceCreate, oProvider, false);
            }

            return ret;

        } //AddSequence

        /// <summary>
        /// Does the same catalogue check as AddSequence but queues the create under AddZequence
        /// instead of running it. The command is filed under the sequence's own owner with the
        /// given table name, so it is grouped with that table's pending work.
        /// </summary>
        private Result AddSequenceCommand(string sTableName,
                                          string sSequenceCreate, 
                                          CDBProvider oProvider)
        
        {

            Result	ret = Result.Success;
            string sSequenceOwner = null;
            string sSequenceName = null;
            DataSet poResultSet = null;

            ret = StaticHelpers.GetNameAndOwnerFromGeneralizedSequenceStmt(sSequenceCreate, 
                                                                         out sSequenceOwner,
                                                                         out sSequenceName);

            if (ret.IsSuccess)
                ret = StaticHelpers.ExecuteAQuery("SELECT SEQUENCE_NAME FROM ALL_SEQUENCES " +
                                "WHERE SEQUENCE_OWNER LIKE '" + EscapeSqlLiteral(sSequenceOwner.ToUpper()) +
                                                 "' AND SEQUENCE_NAME LIKE '" + EscapeSqlLiteral(sSequenceName.ToUpper()) + "'",
                                                 oProvider, out poResultSet, false);

            if (ret.IsSuccess && ret.IsNoDataFound)
            {
                ret = StaticHelpers.AddCommand(sSequenceOwner,
                                   sTableName,
                                   "A",
                                   sSequenceCreate,
                                   PendingModOrder.AddZequence,
                                   oProvider);
            }

            return ret;

        } //AddSequenceCommand

        /// <summary>
        /// Hands the index statements to a new IndexConverter with the changed columns and the
        /// accumulated force-dropped index names. Empty or whitespace-only text queues nothing and
        /// returns Success; the ret test on the fresh Success value always holds.
        /// </summary>
        private Result CheckIndexes(string sOwner, string sTableName,
                                    string sCreateIndexStmts,
                                    StringCollection oColumnsChanging)
        {
            Result	ret = Result.Success;

            if (ret.IsSuccess && null != sCreateIndexStmts &&
                0 < sCreateIndexStmts.Trim().Length)
            {
                IndexConverter oIdxConverter = new IndexConverter(m_oProvider);
                ret = oIdxConverter.AddIndexCommands(sCreateIndexStmts,
                                                     oColumnsChanging, false, forceDroppedIndexes);
            }

            return ret;

        } //CheckIndexes

        /// <summary>
        /// Decides whether the null record must be inserted or its update queued. With a WHERE in
        /// the update and a single-column key, it probes for the row; finding none queues the
        /// insert, and finding one queues the update, after rewriting its WHERE when it differs.
        /// With no WHERE, or a composite key, ret stays plain Success, so only an update with WHERE
        /// past the start is queued.
        /// </summary>
        private Result CheckNullRec(string sTableOwner, string sMDTableName,
                                    string sNullRecInsertStmt, string sNullRecUpdateStmt,
                                    bool bForceNullRecUpdate)
        {

            Result ret = Result.Success;
            string sPKColName = null;
            string sPKVal= null;
            int iIndexWhere = 0;

            // A statement beginning with " WHERE " gets index 0, which later skips the update path
            // that needs 0 < iIndexWhere. With no " WHERE ", IndexOf gives -1 and the lookups are
            // skipped.
            if (sNullRecUpdateStmt.StartsWith(" WHERE "))
            {
                iIndexWhere = 0;
            }
            else
            {
                iIndexWhere = sNullRecUpdateStmt.IndexOf(" WHERE ");
            }

            if (-1 < iIndexWhere && 1 == m_oMDPrimaryKeyDef.m_oDBPKColumnNames.Count)
            {
                DataSet oNullRecExistenceDS = new DataSet();
                String selStmt;
                // Two probes: first a key equal to a single space, then a key equal to 1. The
                // second runs only when the first found nothing.
                string sDefPKValueIsSpace = " like ' '";
                string sDefPKValueForLookupTable = " = 1";

                // Always true inside this block, since the block requires exactly one key column.
                if (0 < m_oMDPrimaryKeyDef.m_oDBPKColumnNames.Count)
                    sPKColName = m_oMDPrimaryKeyDef.m_oDBPKColumnNames[0].ToString();

                selStmt = "SELECT * FROM " + sTableOwner + "." + sMDTableName +
                                     " WHERE " + sPKColName + sDefPKValueIsSpace;

                ret = StaticHelpers.ExecuteAQuery(selStmt, m_oProvider, out oNullRecExistenceDS,
                                       false);

                if (true == ret.IsNoDataFound)
                {
                    selStmt = "SELECT * FROM " + sTableOwner + "." + sMDTableName +
                               " WHERE " + sPKColName + sDefPKValueForLookupTable;


                    ret = StaticHelpers.ExecuteAQuery(selStmt, m_oProvider, out oNullRecExistenceDS,
                                       false);

                }

                // A failed lookup is treated like an absent row, so the insert is queued instead
                // of the failure being returned.
                if (true == ret.HasFailed)
                    ret = Result.NoDataFound;
            }//if -1

            if (true == ret.IsSuccess)
            {

                // Reached when the result is both a success and NoDataFound, meaning both probes
                // found no row.
                if (true == ret.IsNoDataFound)
                {
                    ret = StaticHelpers.AddCommand(sTableOwner,
                                       sMDTableName,
                                       "A",
                                       sNullRecInsertStmt,
                                       PendingModOrder.InsertNullRec,
                                       m_oProvider);
                }
                else if (0 < iIndexWhere)
                {	// There is a null rec, but check the update stmt to see if it matches the where stmt
                    // if it doesn't the you need to put the PKCol in the set (because they may have changed it)
                    if (sPKColName != null)
                    {
                        //Find the substring pkcolname=anyTwoWhiteSpacesOrNot=
                        sPKVal = sNullRecUpdateStmt.Substring(sNullRecUpdateStmt.LastIndexOf("="));
                        // sPKVal is everything from the last "=" in the update; for "... WHERE
                        // CODE = ' '" with key column ID, that is "= ' '", so the target clause is
                        // " WHERE ID= ' '". The comparison is exact text, so a difference in
                        // spacing alone also leads to a rewrite.
                        if (sNullRecUpdateStmt.Substring(iIndexWhere).CompareTo(" WHERE " + sPKColName + sPKVal) != 0)
                        {
                            // FixNullRec moves the old WHERE conditions into the SET list and puts
                            // the key condition in their place, so the old column values are
                            // written by the update as well.
                            FixNullRec(sNullRecUpdateStmt.Substring(iIndexWhere), " WHERE " + sPKColName + sPKVal,
                                        ref sNullRecUpdateStmt);
                        }
                    }

                    // The update is queued whether or not it was rewritten.
                    ret = StaticHelpers.AddCommand(sTableOwner,
                                       sMDTableName,
                                       "A",
                                       sNullRecUpdateStmt,
                                       PendingModOrder.UpdateNullRec,
                                       m_oProvider);
                }
            }

            return ret;

        } //CheckNullRec

        /// <summary>
        /// Worked example: old " WHERE CODE = ' '" and new " WHERE ID= ' '" applied to "UPDATE X.T
        /// SET NAME = 'n' WHERE CODE = ' '" give "UPDATE X.T SET  CODE = ' ',NAME = 'n' WHERE ID= '
        /// '". Conditions joined by " AND" become comma-separated assignments.
        /// </summary>
        private void FixNullRec(string sOldWhereStmt, string sNewWhereStmt, ref string sNewStmt)
        {
            string sNewColStmt = sOldWhereStmt.Replace("WHERE ", "");
            // The SET position is taken before the WHERE replacement. Because WHERE follows SET,
            // the replacement does not shift it, and adding 5 lands just past " SET ".
            int iIndexWhere = sNewStmt.IndexOf(" SET ");

            sNewColStmt = sNewColStmt.Replace(" AND", ",");

            sNewStmt = sNewStmt.Replace(sOldWhereStmt, sNewWhereStmt);
            sNewStmt = sNewStmt.Insert(iIndexWhere + 5, sNewColStmt + ",");

        }

        /// <summary>
        /// Reads the table's database columns, builds m_oMDColumns from the create statement, and
        /// lets it produce the alter statements, the force-drop flags for the key checks and the
        /// changing-column names. Nothing is queued here: each statement becomes a
        /// TemporaryAddCommand for ProcessTemporaryAddCommands to queue later. Drops get type "D"
        /// with DropColumn ordering, and everything else gets "A" with AddColumn.
        /// </summary>
        private Result CheckColumns(string sTableOwner,
                                    string sMDTableName,
                                    string sCreateTableStmt,
                                    out StringCollection oColumnsChanging,
                                    out TemporaryAddCommands TemporaryAddCommands)
        {
            TemporaryAddCommands = new TemporaryAddCommands();
            Result ret = Result.Success;
            ArrayList oDBAlterStmt = new ArrayList(0);

            DataSet oDBColumnsDS = new DataSet();

            oColumnsChanging = new StringCollection();

            IList<string> forceDroppedColumns = new List<string>();

            if (m_oProvider.PlatformVendor == PlatformVendor.Sql)
            {
                // sp_columns with table name and owner returns one row per column.
                ret = StaticHelpers.ExecuteAQuery("EXEC sp_columns '" + EscapeSqlLiteral(sMDTableName) +
                                "', '" + EscapeSqlLiteral(sTableOwner) + "'", m_oProvider, out oDBColumnsDS, false);
            }
            else
            {
                // The aliases give the Oracle rows the column names that sp_columns returns, so
                // Init reads one row shape for both vendors.
                ret = StaticHelpers.ExecuteAQuery("Select COLUMN_NAME, NULLABLE, " +
                                        "DATA_PRECISION PRECISION, " +
                                        "DATA_SCALE SCALE, " +
                                        "DATA_LENGTH LENGTH, " +
                                        "DATA_TYPE TYPE_NAME " +
                                        "FROM ALL_TAB_COLUMNS WHERE OWNER LIKE '" + EscapeSqlLiteral(sTableOwner.ToUpper()) + "'" +
                                        " AND TABLE_NAME LIKE '" + EscapeSqlLiteral(sMDTableName.ToUpper()) + "'",
                                        m_oProvider, out oDBColumnsDS, false);
            }

            // A table that exists but reports no columns is treated as an error.
            if (ret.IsSuccess && 0 == oDBColumnsDS.Tables[0].Rows.Count)
            {
                ret = new Result(666, ResultSeverity.Error,
                            "There are no columns defined in the database for " +
                            sTableOwner + "." + sMDTableName);
            }

            if (ret.IsSuccess)
            {
                // The collection is rebuilt on each call, overwriting the field left from any
                // earlier table.
                m_oMDColumns = new MDColumnDefCollection(sCreateTableStmt);
                ret = m_oMDColumns.Init(m_oProvider,
                                        oDBColumnsDS.Tables[0].Rows);
            }

            if (ret.IsSuccess)
                ret = m_oMDColumns.GetAlterStmts(m_oProvider,
                                                 out oDBAlterStmt,
                                                 out m_bForcePrimaryKeyDrop,
                                                 out m_bForceUniqueConstraintDrop,
                                                 out oColumnsChanging,
                                                 ref forceDroppedColumns);

            if (ret.IsSuccess)
            {
                foreach (string sStmt in oDBAlterStmt)
                {
                    //Write pending modification command
                    if (sStmt.IndexOf("DROP COLUMN") > -1)
                    {
                        if (m_bAllowDroppingColumns)
                        {
                            TemporaryAddCommands.Add(new TemporaryAddCommand(sTableOwner,
                                    sMDTableName, "D", sStmt,
                                    PendingModOrder.DropColumn));
                        }
                    }
                    else
                        TemporaryAddCommands.Add(new TemporaryAddCommand(sTableOwner,
                                sMDTableName, "A", sStmt,
                                PendingModOrder.AddColumn));

                    if (true == ret.HasFailed)
                        break;
                } //foreach
            } //if ret == 0

            // Forced drops skip the m_bAllowDroppingColumns test above and are always held for
            // queuing.
            if (ret.IsSuccess && null != forceDroppedColumns)
            {
                foreach (String sqlStmt in forceDroppedColumns)
                {
                    TemporaryAddCommands.Add(new TemporaryAddCommand(sTableOwner,
                        sMDTableName, "D", sqlStmt,
                        PendingModOrder.DropColumn));
                }
            }

            return ret;

        } //CheckColumns

        /// <summary>
        /// Queues the held column commands in list order, with drops and adds interleaved as
        /// CheckColumns produced them. It stops at the first failure and returns it; an empty list
        /// returns Success.
        /// </summary>
        private Result ProcessTemporaryAddCommands(TemporaryAddCommands TemporaryAddCommands)
        {
            Result ret = Result.Success;

            foreach ( TemporaryAddCommand oTemporaryAddCommand in TemporaryAddCommands)
            {
                ret = StaticHelpers.AddCommand(oTemporaryAddCommand.sTableOwner,
                                                oTemporaryAddCommand.sMDTableName,
                                                oTemporaryAddCommand.sType,
                                                oTemporaryAddCommand.sAlterStmt,
                                                 oTemporaryAddCommand.PendingModOrder,
                                                 m_oProvider);

                if (ret.HasFailed)
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Compares the declared primary key with the database's. When a key is added, it queues
        /// NOT NULL changes for key columns, the key add and any identity warning. On Oracle it
        /// then handles the key index. When a key is dropped, it queues foreign-key drops for
        /// referencing tables and then the key drop.
        /// </summary>
        private Result CheckPrimaryKeyConstraint(string sTableOwner,
                                                 string sMDTableName,
                                                 string sCreateTableStmt,
                                                 ref StringCollection oColumnsChanging)
        {
            Result ret = Result.Success;
            string sPKAdd = null, sPKDrop = null;
            string sErrTxt1 = "The MetaData has an identity set that does not match the DataBases. ****";
            string sErrTxt2 = "The DataBase has an identity set that does not match the MetaData. ****";
            DataSet pPKConstraintDataSet = new DataSet();

            if (MetadataCacheService.IsMetadataCacheAvailable)
            {
                // On the cached path no query runs, so ret stays Success and the filter alone
                // decides which rows reach Init.
                pPKConstraintDataSet = MetadataCacheService.Current.DatabaseConstraintInfo.GetConstraintData(String.Format("TABLE_OWNER='{0}' AND TABLE_NAME='{1}' AND CONSTRAINT_TYPE='P'",
                                                            sTableOwner.ToUpper(), sMDTableName.ToUpper()),
                                                            x => {
                                                               // GetConstraintData() generates constraint columns but names them too generically
                                                               // so we need to specify that we are going to create "PK_NAME" when we use them
                                                               x.Tables[0].Columns["CONSTRAINT_NAME"].ColumnName = "PK_NAME";
                                                               x.AcceptChanges();
                                                           });

            }
            else
            {
                if (m_oProvider.PlatformVendor == PlatformVendor.Sql)
                {
                    ret = StaticHelpers.ExecuteAQuery("EXEC sp_pkeys '" + EscapeSqlLiteral(sMDTableName) +
                        "', '" + EscapeSqlLiteral(sTableOwner) + "'", m_oProvider, out pPKConstraintDataSet, false);
                }
                else
                {
                    // ORDER BY POSITION keeps key columns in key order, so Rows[0] used further
                    // down is the first key column.
                    ret = StaticHelpers.ExecuteAQuery("SELECT CON.CONSTRAINT_NAME PK_NAME, " +
                                                      "CONCOL.COLUMN_NAME COLUMN_NAME " +
                                                      "FROM ALL_CONSTRAINTS CON, ALL_CONS_COLUMNS CONCOL " +
                                                      "WHERE CON.OWNER = CONCOL.OWNER" +
                                                      " AND CON.CONSTRAINT_NAME = CONCOL.CONSTRAINT_NAME " +
                                                      "AND CON.OWNER LIKE '" + EscapeSqlLiteral(sTableOwner.ToUpper()) + "'" +
                                                      " AND CON.TABLE_NAME LIKE '" + EscapeSqlLiteral(sMDTableName.ToUpper()) + "'" +
                                                      " AND CON.CONSTRAINT_TYPE LIKE 'P' ORDER BY CONCOL.POSITION", m_oProvider, out pPKConstraintDataSet, false);
                }
            }

            if (ret.IsSuccess)
            {
                m_oMDPrimaryKeyDef = new MDPrimaryKeyDef();

                // Init compares the create statement with the database rows. GetAlterStmt then
                // leaves an add or drop null when it isn't needed, and m_bForcePrimaryKeyDrop from
                // CheckColumns can force a drop.
                ret = m_oMDPrimaryKeyDef.Init(sCreateTableStmt,
                                              pPKConstraintDataSet.Tables[0].Rows);
            }

            if (ret.IsSuccess)
                ret = m_oMDPrimaryKeyDef.GetAlterStmt(sTableOwner,
                                                      sMDTableName,
                                                      out sPKAdd,
                                                      out sPKDrop,
                                                      m_bForcePrimaryKeyDrop);

            if (true == ret.IsSuccess && null != sPKAdd)
            {
                ArrayList pNotNullPKStmts = null;

                // Before a new key is added, any key column that is still nullable gets a NOT NULL
                // statement. These are queued under the same AddPKorU ordering, and
                // oColumnsChanging is passed by ref so the call can extend it.
                ret = m_oMDColumns.AddCommandIfPrimaryKeyColumnIsCurrentlyNullable(
                                                              m_oProvider,
                                                              out pNotNullPKStmts,
                                                              ref oColumnsChanging);

                if (true == ret.IsSuccess && null != pNotNullPKStmts)
                {
                    foreach (String sqlStr in pNotNullPKStmts)
                    {
                        ret = StaticHelpers.AddCommand(sTableOwner,
                                                       sMDTableName,
                                                       "A",
                                                       sqlStr,
                                                       PendingModOrder.AddPKorU,
                                                       m_oProvider);

                        if (true == ret.HasFailed)
                            break;
                    }
                }

                if (true == ret.IsSuccess)
                    ret = StaticHelpers.AddCommand(sTableOwner,
                                                   sMDTableName,
                                                   "A",
                                                   sPKAdd,
                                                   PendingModOrder.AddPKorU,
                                                   m_oProvider);

                // Now we add a PendingModification to warn the user that
                // they need to reset the identity.
                if (true == ret.IsSuccess && IdentityMissing.DBDifferent)
                {
                    ret = StaticHelpers.AddCommand(sTableOwner,
                                                   sMDTableName,
                                                   "P",
                                                   "**** " + sMDTableName + ": " + sErrTxt1,
                                                   PendingModOrder.AddPKWarning,
                                                   m_oProvider);
                }
                else if (true == ret.IsSuccess && IdentityMissing.MDDifferent)
                {
                    ret = StaticHelpers.AddCommand(sTableOwner,
                                                   sMDTableName,
                                                   "P",
                                                   "**** " + sMDTableName + ": " + sErrTxt2,
                                                   PendingModOrder.AddPKWarning,
                                                   m_oProvider);
                }
            }

            // A failure from GetOracleUpperIndex queues nothing and is returned. The drop, when
            // there is one, is queued before the re-create.
            if (true == ret.IsSuccess && m_oProvider.PlatformVendor == PlatformVendor.Oracle)
            { //Okay, this is for Oracle as you cannot Enable a disabled index
                //without running the DBI for the database.  It won't work
                string sPKAlterIdxName;
                string sPKAlterIdxCreate;
                string sPKAlterIdxDrop;
                bool bActivePKIdx;
                bool bDropPKIdx;

                // bActivePKIdx tells whether the key index must be queued for creation, and
                // bDropPKIdx whether an existing one is dropped first.
                ret += m_oMDPrimaryKeyDef.GetOracleUpperIndex(m_oProvider,
                                           sTableOwner,
                                           sMDTableName,
                                           out sPKAlterIdxName,
                                           out sPKAlterIdxCreate,
                                           out sPKAlterIdxDrop,
                                           out bActivePKIdx,
                                           out bDropPKIdx);

                if (true == ret.IsSuccess && bActivePKIdx)
                {
                    if (true == bDropPKIdx)
                    {
                        ret = StaticHelpers.AddCommand(sTableOwner,
                                                         sMDTableName,
                                                         "D",
                                                         sPKAlterIdxDrop,
                                                       PendingModOrder.DropIndex,
                                                         m_oProvider);
                    }


                    // Because of +=, the create is queued even when queuing the drop failed, and
                    // both results are combined.
                    ret += StaticHelpers.AddCommand(sTableOwner,
                                        sMDTableName,
                                        "A",
                                        sPKAlterIdxCreate,
                                        PendingModOrder.CreateIndex,
                                        m_oProvider);

                }
            }// Endif Primary Key is changing with an existing index

            if (true == ret.IsSuccess && null != sPKDrop)
            {
                // Only the first returned key column is used to find referencing foreign keys, so
                // for a composite key the other columns are not searched.
                string sPKColName = pPKConstraintDataSet.Tables[0].Rows[0]["COLUMN_NAME"].ToString();

                // Referencing foreign keys are dropped, and re-added from metadata where possible,
                // before the key drop itself is queued.
                ret = AddDropForeignKeyCommands(sTableOwner, sMDTableName, sPKColName);

                if (true == ret.IsSuccess)
                    ret = StaticHelpers.AddCommand(sTableOwner,
                                                    sMDTableName,
                                                    "D",
                                                    sPKDrop,
                                                    PendingModOrder.DropPKorU,
                                                    m_oProvider);
            }


            return ret;
        } //CheckPrimaryKeyConstraint

        /// <summary>
        /// Uses only the drop half of the unique-constraint comparison; the add half is left to
        /// CheckAddUniqueConstraint, which runs after the primary key check.
        /// m_bForceUniqueConstraintDrop from CheckColumns can force the drop. ret is still Success
        /// at the guard below, so Init always runs.
        /// </summary>
        private Result CheckDropUniqueConstraint(string sTableOwner,
                                                 string sMDTableName,
                                                 string sCreateTableStmt)
        {
            Result ret = Result.Success;
            string sUniqAdd = null, sUniqDrop = null;
            string sUniqColumnName = null;

            if (true == ret.IsSuccess)
            {
                m_oMDUniqDef = new MDUniqueConstraintDef();
                ret = m_oMDUniqDef.Init(
                          m_oProvider,
                          sCreateTableStmt,
                          sTableOwner,
                          sMDTableName,
                          out sUniqColumnName);
            }

            if (ret.IsSuccess)
                ret = m_oMDUniqDef.GetAlterStmts(sTableOwner,
                                                    sMDTableName,
                                                    out sUniqAdd,
                                                    out sUniqDrop,
                                                    m_bForceUniqueConstraintDrop,
                                                    m_oProvider.DBProviderType);

            if (true == ret.IsSuccess && null != sUniqDrop)
            {
                if (m_oMDUniqDef.UniqueIndexNames.Count > 0)
                {
                    foreach (object oNameObject in m_oMDUniqDef.UniqueIndexNames)
                    {
                        // Each name goes into the instance-wide list that CheckIndexes and the
                        // create path pass to IndexConverter.
                        forceDroppedIndexes.Add(oNameObject.ToString());
                    }
                }
                // We can't recreate the FK because we don't know if the UC drop was forced by some column
                // change in the FK meaning we don't know exactly what the FK should look like
                // IndexConverter.cs will recreate the FK IF the columns changed MATCH the FK
                string[] sDrops = sUniqDrop.Split(';');

                foreach (String sDropStmt in sDrops)
                {
                    ret = StaticHelpers.AddCommand(sTableOwner,
                                        sMDTableName,
                                        "D",
                                        sDropStmt,
                                        PendingModOrder.DropPKorU,
                                        m_oProvider);

                    if (ret.HasFailed)
                        break;
                } //foreach

                // sUniqColumnName comes from Init. An empty name skips the foreign-key drops for
                // referencing tables.
                if (true == ret.IsSuccess && 0 < sUniqColumnName.Length)
                {
                    ret = AddDropForeignKeyCommands(sTableOwner, sMDTableName, sUniqColumnName);
                }
            }

            return ret;

        } //CheckDropUniqueConstraint


        /// <summary>
        /// Builds the unique definition again from scratch and queues only its add statement, as
        /// "A" under AddPKorU. The drop output is ignored here because CheckDropUniqueConstraint
        /// already queued it.
        /// </summary>
        private Result CheckAddUniqueConstraint(string sTableOwner,
                                                string sMDTableName,
                                                string sCreateTableStmt)
        {
            Result ret = Result.Success;
            string sUniqAdd = null, sUniqDrop = null;
            string sUniqColumnName = null;

            if (true == ret.IsSuccess)
            {
                m_oMDUniqDef = new MDUniqueConstraintDef();
                ret = m_oMDUniqDef.Init(
                            m_oProvider,
                            sCreateTableStmt,
                            sTableOwner,
                            sMDTableName,
                            out sUniqColumnName);
            }

            if (ret.IsSuccess)
                ret = m_oMDUniqDef.GetAlterStmts(sTableOwner,
                                                    sMDTableName,
                                                    out sUniqAdd,
                                                    out sUniqDrop,
                                                    m_bForceUniqueConstraintDrop,
                                                    m_oProvider.DBProviderType);

            if (true == ret.IsSuccess && null != sUniqAdd)
            {
                ret = StaticHelpers.AddCommand(sTableOwner,
                                                    sMDTableName,
                                                    "A",
                                                    sUniqAdd,
                                                    PendingModOrder.AddPKorU,
                                                    m_oProvider);
            }

            return ret;

        } //CheckAddUniqueConstraint

        /// <summary>
        /// Compares the declared foreign keys with the database's and queues each statement
        /// GetAlterStmts returns. Statements containing "DROP CONSTRAINT" in any case go in as "D"
        /// under DropFK; all others go in as "A" under AddFK, with Oracle grants queued first.
        /// bRemoveAllFKs is passed to Init, and oColumnsChanging lets GetAlterStmts take changed
        /// columns into account.
        /// </summary>
        private Result CheckForeignKeyConstraint(string sTableOwner,
                                                 string sMDTableName,
                                                 string sCreateTableStmt,
                                                 bool bRemoveAllFKs,
                                                 ref StringCollection oColumnsChanging)
        {
            Result ret = Result.Success;
            StringCollection sFKAlter = null;
            DataSet oDSFKProperties = new DataSet();

            if (MetadataCacheService.IsMetadataCacheAvailable)
            {
                oDSFKProperties = MetadataCacheService.Current.DatabaseConstraintInfo.GetConstraintData(String.Format("TABLE_OWNER='{0}' AND TABLE_NAME='{1}' AND CONSTRAINT_TYPE='R'",
                                                            sTableOwner.ToUpper(), sMDTableName.ToUpper()),
                                                            x =>
                                                            {
                                                                // The renames give cached rows the same column names
                                                                // that the stored procedure and the Oracle query
                                                                // return, so Init reads one shape.
                                                                x.Tables[0].Columns["CONSTRAINT_NAME"].ColumnName = "FK_NAME";
                                                                x.Tables[0].Columns["COLUMN_NAME"].ColumnName = "FKCOLUMN_NAME";
                                                                x.Tables[0].Columns["TABLE_NAME"].ColumnName = "FKTABLE_NAME";
                                                                x.AcceptChanges();
                                                            });

            }
            else
            {
                if (m_oProvider.PlatformVendor == PlatformVendor.Sql)
                    ret = StaticHelpers.ExecuteAQuery("EXEC usp_welririx_fkeys " +
                            "@fktable_name='" + EscapeSqlLiteral(sMDTableName) + "', " +
                            "@fktable_owner='" + EscapeSqlLiteral(sTableOwner) + "'",
                                                        m_oProvider, out oDSFKProperties, false);
                else
                    ret = StaticHelpers.ExecuteAQuery("SELECT CON.CONSTRAINT_NAME FK_NAME, " +
                                                    "CONCOL.COLUMN_NAME FKCOLUMN_NAME, " +
                                                    "PKCONCOL.COLUMN_NAME PKCOLUMN_NAME, " +
                                                    "PKCONCOL.OWNER PKTABLE_OWNER, " +
                                                    "PKCONCOL.TABLE_NAME PKTABLE_NAME, " +
                                                    "CON.DELETE_RULE DELETE_RULE " +
                                                    "FROM ALL_CONSTRAINTS CON, ALL_CONS_COLUMNS CONCOL, " +
                                                    "ALL_CONS_COLUMNS PKCONCOL " +
                                                    "WHERE CON.OWNER LIKE '" + EscapeSqlLiteral(sTableOwner.ToUpper()) + "' " +
                                                    "AND CON.TABLE_NAME LIKE '" + EscapeSqlLiteral(sMDTableName.ToUpper()) +
                                                    "' AND CON.CONSTRAINT_TYPE LIKE 'R' " +
                                                    "AND CONCOL.OWNER = CON.OWNER " +
                                                    "AND CONCOL.CONSTRAINT_NAME = CON.CONSTRAINT_NAME " +
                                                    "AND PKCONCOL.OWNER = CON.R_OWNER " +
                                                    "AND PKCONCOL.CONSTRAINT_NAME = CON.R_CONSTRAINT_NAME " +
                                                    "AND CONCOL.POSITION = PKCONCOL.POSITION " +
                                                    "ORDER BY CONCOL.POSITION ",
                                                    m_oProvider, out oDSFKProperties, false);
            }

            if (ret.IsSuccess)
            {
                m_oMDForeignKeys = new MDFKDefCollection();
                ret = m_oMDForeignKeys.Init(sCreateTableStmt,
                                            oDSFKProperties.Tables[0].Rows,
                                            bRemoveAllFKs);
            }

            if (ret.IsSuccess)
                ret = m_oMDForeignKeys.GetAlterStmts(sTableOwner,
                                                     sMDTableName,
                                                     oColumnsChanging,
                                                     out sFKAlter);

            if (true == ret.IsSuccess && null != sFKAlter && 0 < sFKAlter.Count)
            {
                foreach (string sStmt in sFKAlter)
                {
                    if (-1 < sStmt.ToUpper().IndexOf("DROP CONSTRAINT"))
                        ret = StaticHelpers.AddCommand(sTableOwner,
                                            sMDTableName,
                                            "D",
                                            sStmt,
                                            PendingModOrder.DropFK,
                                            m_oProvider);
                    else
                    {
                        // On Oracle, GRANT statements for tables in other families that this table
                        // references are queued before the add, also under AddFK ordering.
                        if (m_oProvider.PlatformVendor == PlatformVendor.Oracle)
                                ret = GrantPrivileges(sTableOwner, sMDTableName, m_oProvider, PendingModOrder.AddFK);
                        if (ret.IsSuccess)
                            ret = StaticHelpers.AddCommand(sTableOwner,
                                            sMDTableName,
                                            "A",
                                            sStmt,
                                            PendingModOrder.AddFK,
                                            m_oProvider);
                    }

                    if (true == ret.HasFailed)
                        break;
                }
            }

            return ret;

        } //CheckForeignKeyConstraint

        /// <summary>
        /// Init reads the database's check constraints itself through the provider. Any returned
        /// statement sets bCheckConstraintsPending. Statements containing "DROP" (case-sensitive)
        /// go under DropCC and the rest under AddCC, all with type "A".
        /// </summary>
        private Result CheckCheckConstraint(string sTableOwner,
                                          string sMDTableName,
                                          string sCreateTableStmt,
                                          out bool bCheckConstraintsPending)
        {
            Result ret = Result.Success;
            bCheckConstraintsPending = false;
            StringCollection oCCAlter = null;

            m_oMDCheckConstraints = new MDCheckConstraintCollection();
            ret = m_oMDCheckConstraints.Init(m_oProvider, sTableOwner, sMDTableName,
                                     sCreateTableStmt);

            if (true == ret.IsSuccess)
                ret = m_oMDCheckConstraints.GetAlterStmts(sTableOwner, sMDTableName,
                                     out oCCAlter);
            if (true == ret.IsSuccess && null != oCCAlter)
            {
                foreach (string sStmt in oCCAlter)
                {
                    bCheckConstraintsPending = true;
                    if (-1 != sStmt.IndexOf("DROP"))
                    {
                        ret = StaticHelpers.AddCommand(sTableOwner,
                                           sMDTableName,
                                           "A",
                                           sStmt,
                                           PendingModOrder.DropCC,
                                           m_oProvider);
                    }
                    else
                    {
                        ret = StaticHelpers.AddCommand(sTableOwner,
                                           sMDTableName,
                                           "A",
                                           sStmt,
                                           PendingModOrder.AddCC,
                                           m_oProvider);
                    }

                    if (true == ret.HasFailed)
                        break;

                } //foreach

            }// if ret == 0

            return ret;

        } //CheckCheckConstraint

        /// <summary>
        /// Reports from metadata whether the table with this key changed after its last
        /// synchronization, along with its family and table name, e.g. "HR.EMP". The key is an
        /// Int32, so formatting it into the statement needs no quoting. The private overload's
        /// result is ignored, so this always returns Success.
        /// </summary>
        public Result GetOutOfDateStatus(Int32 iTableKey,
                                         out bool bTableOutOfDate,
                                         out string sTableOwnerAndName)
        {
            bTableOutOfDate = false;

            string sQry = "SELECT T.LATESTCHANGEDTTM, T.SYNCHRONIZEDDTTM, " +
                            "PF.NAME PFNAME, T.NAME TBLNAME FROM " +
                            "METADATA.DBTABLE T, METADATA.PRODUCTFAMILY PF " +
                            "WHERE T.PRODFAMILYKEY = PF.PRODFAMILYKEY " +
                            "AND T.TABLEKEY = " + iTableKey.ToString();

            // Exec query and return the results and flag
            GetOutOfDateStatus(sQry, out bTableOutOfDate, out sTableOwnerAndName);

            return Result.Success;
        }


        /// <summary>
        /// Only the first row is read. The table is out of date when either timestamp is null or
        /// the sync time is earlier than the change time; synchronized at 10:00 and changed at
        /// 10:05 gives true, while equal times give false. A failed query or no row also gives
        /// true, and the failure is replaced by Success.
        /// </summary>
        private Result GetOutOfDateStatus(string sSelect, out bool bTableOutOfDate,
                                                out string sTableOwnerAndName)
        {
            Result	ret = Result.Success;
            DataSet	oDS = null;
            bTableOutOfDate = false;
            sTableOwnerAndName = "";

            ret = StaticHelpers.ExecuteAQuery(sSelect, m_oProvider, out oDS, false);
            if (ret.IsSuccess && false == ret.IsNoDataFound)
            {
                Object changedDate = oDS.Tables[0].Rows[0]["LATESTCHANGEDTTM"];
                Object synchDDate = oDS.Tables[0].Rows[0]["SYNCHRONIZEDDTTM"];
                sTableOwnerAndName = oDS.Tables[0].Rows[0]["PFNAME"].ToString() + "." +
                                        oDS.Tables[0].Rows[0]["TBLNAME"].ToString();

                if (changedDate == System.DBNull.Value ||
                    synchDDate == System.DBNull.Value)
                    bTableOutOfDate = true;
                else if ((DateTime)synchDDate < (DateTime)changedDate)
                    bTableOutOfDate = true;    

            }
            else
            {
                bTableOutOfDate = true;
                ret = Result.Success;
            }
			
            return ret;
        }

        /// <summary>
        /// Finds foreign keys in other tables that reference this table's primary or unique key on
        /// the given column. For each one it queues a drop plus re-add statements built from
        /// metadata, or a warning first when metadata has none. Commands are filed under the
        /// referenced table, with the referencing owner and table passed as extra arguments. It
        /// stops at the first failure.
        /// </summary>
        private Result AddDropForeignKeyCommands(string sOwnerIn, string sTableIn,
                                                 string sColumnIn)
        {
            Result ret = Result.Success;
            DataSet oDataSet = new DataSet();


            /*
             This function is called when the user drops a Primary Key (from a PK Change).
             Therefore, I need to find the ForeignKey table that uses this primary key, so
             that I can drop the contraint from it.
            */

            if (m_oProvider.PlatformVendor == PlatformVendor.Sql)
            {
                // The stored procedure takes positional arguments, table then owner; its rows are
                // filtered below in the same way as the Oracle rows.
                ret = StaticHelpers.ExecuteAQuery("EXEC usp_welririx_fkeys '" + EscapeSqlLiteral(sTableIn) +
                                "', '" + EscapeSqlLiteral(sOwnerIn) + "'", m_oProvider, out oDataSet, false);
            }
            else
            {
                // Selects foreign keys whose referenced constraint is a primary or unique key of
                // the owner's table, one row per referenced column.
                ret = StaticHelpers.ExecuteAQuery("SELECT FKCON.CONSTRAINT_NAME FK_NAME, " +
                                              "FKCON.OWNER FKTABLE_OWNER, " +
                                              "FKCON.TABLE_NAME FKTABLE_NAME, " +
                                              "PKCON.OWNER PKTABLE_OWNER, " +
                                              "PKCON.TABLE_NAME PKTABLE_NAME, " +
                                              "PKCOLS.COLUMN_NAME PKCOLUMN_NAME " +
                                              "FROM ALL_CONSTRAINTS FKCON, ALL_CONSTRAINTS PKCON, " +
                                              "ALL_CONS_COLUMNS PKCOLS " +
                                              "WHERE FKCON.R_CONSTRAINT_NAME = PKCON.CONSTRAINT_NAME " +
                                              "AND (PKCON.CONSTRAINT_TYPE = 'P' OR " +
                                              "PKCON.CONSTRAINT_TYPE = 'U') " +
                                              "AND PKCON.OWNER LIKE '" + EscapeSqlLiteral(sOwnerIn.ToUpper()) + "' " +
                                              "AND PKCOLS.CONSTRAINT_NAME = PKCON.CONSTRAINT_NAME " +
                                              "AND PKCOLS.OWNER = PKCON.OWNER " +
                                              "AND PKCON.TABLE_NAME LIKE '" + EscapeSqlLiteral(sTableIn.ToUpper()) + "'",
                                              m_oProvider, out oDataSet, false);
            }

            if (true == ret.IsSuccess && false == ret.IsNoDataFound)
            {
                string sOwnerFK;
                string sTableFK;
                string sOwnerPK;
                string sTablePK;
                string sNameFK;
                string sColumnPK;
                string sForeignKeyStmt;
                ArrayList oFKReAddStmt;

                foreach (DataRow poRow in oDataSet.Tables[0].Rows)
                {
                    sOwnerPK = poRow["PKTABLE_OWNER"].ToString();
                    sTablePK = poRow["PKTABLE_NAME"].ToString();

                    sOwnerFK = poRow["FKTABLE_OWNER"].ToString();
                    sTableFK = poRow["FKTABLE_NAME"].ToString();
                    sNameFK = poRow["FK_NAME"].ToString();

                    // Rows must match owner, table and column case-insensitively, so for key
                    // column ID only foreign keys on ID are handled.
                    sColumnPK = poRow["PKCOLUMN_NAME"].ToString();
                    // check to see if this is the correct matching table
                    if (sOwnerPK.ToUpper().CompareTo(sOwnerIn.ToUpper()) == 0 &&
                        sTablePK.ToUpper().CompareTo(sTableIn.ToUpper()) == 0 &&
                        sColumnPK.ToUpper().CompareTo(sColumnIn.ToUpper()) == 0)
                    {
                        sForeignKeyStmt = "ALTER TABLE " + sOwnerFK + "." + 
                                sTableFK + " DROP CONSTRAINT " + sNameFK;

                        oFKReAddStmt = null;
                        if (true == ret.IsSuccess)
                            ret = Get_ReAddDroppedForeignKey(sOwnerIn,
                                                             sTableIn,
                                                             sOwnerFK,
                                                             sTableFK,
                                                             out oFKReAddStmt);

                        // When metadata cannot rebuild the foreign key, a "W" warning under
                        // NotToProcess is queued ahead of the drop.
                        if (true == ret.IsSuccess && 0 == oFKReAddStmt.Count)
                        {
                            ret = StaticHelpers.AddCommand(sOwnerIn,
                                               sTableIn,
                                                "W",
                                "WARNING: THE FOLLOWING STATEMENT IS NOT DEFINED BY METADATA AND CANNOT BE RECREATED.",
                                PendingModOrder.NotToProcess,
                                                m_oProvider);
                        }

                        // This AddCommand overload also records the referencing owner and table
                        // alongside the referenced table.
                        if (true == ret.IsSuccess)
                            ret = StaticHelpers.AddCommand(sOwnerIn,
                                            sTableIn,
                                            sOwnerFK,
                                            sTableFK,
                                            "D",
                                            sForeignKeyStmt,
                                            PendingModOrder.DropFK,
                                            m_oProvider);

                        // Get all the definitions that use this pk
                        if (ret.IsSuccess && 0 < oFKReAddStmt.Count)
                        {
                            // Re-adds are queued under AddFK after the drop, one per column pair
                            // that metadata links between the two tables.
                            foreach (string sPKAffectedStmt in oFKReAddStmt)
                            {
                                ret = StaticHelpers.AddCommand(sOwnerIn,
                                                   sTableIn,
                                                   sOwnerFK,
                                                   sTableFK,
                                                   "A",
                                                   sPKAffectedStmt,
                                                   PendingModOrder.AddFK,
                                                   m_oProvider);

                                if (ret.HasFailed)
                                    break;
                            }
                        }
                        if (ret.HasFailed)
                            break;
                    }
                }
            }

            return ret;

        } //AddDropForeignKeyCommands

        /// <summary>
        /// Builds single-column ADD FOREIGN KEY statements from the metadata links between the two
        /// tables, one per linked column pair. Only delete rule "C" becomes ON DELETE CASCADE.
        /// Each table is matched within the family whose schema name is given for it.
        /// </summary>
        public Result Get_ReAddDroppedForeignKey(string sDrivingProdFamily,
                                                 string sDrivingTable,
                                                 string sAffectedProdFamily,
                                                 string sAffectedTable,
                                                 out ArrayList RecreateStmt)
        {
            // Worked example: a row with FKCOLNAME CUSTID, PKCOLNAME ID and DELETERULE "C", for
            // families S and P and tables ORDERS and CUST, gives "ALTER TABLE S.ORDERS ADD FOREIGN
            // KEY (CUSTID) REFERENCES P.CUST(ID) ON DELETE CASCADE". A null rule adds no clause.
            // The statements use the names as passed in. On failure or no rows, the out list stays
            // empty, and callers test its Count.
            Result ret = Result.Success;

            DataSet oDataSet = new DataSet();
            RecreateStmt = new ArrayList();
            string sSQLStmt;

            sSQLStmt = "SELECT " +
                "COL.NAME FKCOLNAME, " +
                "REFCOL.NAME PKCOLNAME, " +
                "CON.DELETERULE " +
                "FROM METADATA.DBCOLUMN COL, METADATA.DBCOLUMNCONSTRAINTLINK LINK, " +
                "METADATA.DBCONSTRAINT CON, METADATA.DBCOLUMN REFCOL, " +
                "METADATA.DBTABLE TBL, METADATA.DBTABLE REFTBL, " +
                "METADATA.PRODUCTFAMILY PF, METADATA.PRODUCTFAMILY REFPF " +
                "WHERE LINK.CONSTRAINTKEY = CON.CONSTRAINTKEY " +
                "AND COL.COLUMNKEY = LINK.COLUMNKEY " +
                "AND REFCOL.COLUMNKEY = LINK.REFCOLUMNKEY " +
                "AND COL.TABLEKEY = TBL.TABLEKEY " +
                "AND REFCOL.TABLEKEY = REFTBL.TABLEKEY " +
                "AND TBL.NAME LIKE '" + EscapeSqlLiteral(sAffectedTable) + "' " +
                "AND REFTBL.NAME LIKE '" + EscapeSqlLiteral(sDrivingTable) + "' " +
                "AND PF.PRODFAMILYKEY = TBL.PRODFAMILYKEY " +
                "AND REFPF.PRODFAMILYKEY = REFTBL.PRODFAMILYKEY " +
                "AND REPLACE(UPPER(PF.NAME), '.', '_') LIKE '" + EscapeSqlLiteral(sAffectedProdFamily.ToUpper()) + "' " +
                "AND REPLACE(UPPER(REFPF.NAME), '.', '_') LIKE '" + EscapeSqlLiteral(sDrivingProdFamily.ToUpper()) + "' ";

            ret = StaticHelpers.ExecuteAQuery(sSQLStmt, m_oProvider, out oDataSet, false);

            List<string> myStatements = new List<string>();

            if (ret.IsSuccess && false == ret.IsNoDataFound)
            {
                string sDeleteRule;
                string sDeleteRuleStmt;
                string FKColumnName;
                string PKColumnName;
                string ReAddStmt;

                foreach (DataRow oRow in oDataSet.Tables[0].Rows)
                {
                    sDeleteRule = Convert.IsDBNull(oRow["DELETERULE"]) ? "" : oRow["DELETERULE"].ToString();

                    sDeleteRuleStmt = sDeleteRule == "C" ? " ON DELETE CASCADE" : "";
    
                    FKColumnName = oRow["FKCOLNAME"].ToString();
                    PKColumnName = oRow["PKCOLNAME"].ToString();

                    ReAddStmt = "ALTER TABLE " + sAffectedProdFamily + "." + sAffectedTable +
                                " ADD FOREIGN KEY (" + FKColumnName + ") REFERENCES " +
                                sDrivingProdFamily + "." + sDrivingTable + 
                                "(" + PKColumnName + ")" + sDeleteRuleStmt;

                    myStatements.Add(ReAddStmt);
						
                } //foreach

                // ret is unchanged inside the loop, so this test always holds here.
                if (true == ret.IsSuccess)
                    RecreateStmt = new ArrayList(myStatements.ToArray());
            }//if	

            return ret;

        } //Get_ReAddDroppedForeignKey


        /// <summary>
        /// For a family other than METADATA, queues one GRANT ALL statement per table that this
        /// table's columns reference in another family, with type "S" and the caller's ordering.
        /// For example, a referenced table PAY in family "HR.CORE", seen from family "FIN", yields
        /// "GRANT ALL ON HR_CORE.PAY TO FIN". DISTINCT keeps one grant per table pair when several
        /// columns link them.
        /// </summary>
        private Result GrantPrivileges(string sProdFamily, string sTableName,
                                        CDBProvider oProvider,
                                        PendingModOrder eOrdering)
        {
            Result ret = Result.Success;
            DataSet oDataSet = null;

            // The METADATA family is compared case-insensitively and gets no grants.
            if (0 == sProdFamily.ToUpper().CompareTo("METADATA"))
            {
                ret = Result.Success;
            }
            else
            {
                string sSqlStr = "SELECT DISTINCT " +
                "'GRANT ALL ON ' || REPLACE(PFPK.NAME, '.', '_') || '.' || TABPK.NAME || " +
                "' TO ' || REPLACE(PFFK.NAME, '.', '_') MYSTMT " +
                "FROM METADATA.PRODUCTFAMILY PFFK, METADATA.DBTABLE TABFK, " +
                "METADATA.DBCOLUMN COLFK, METADATA.DBCOLUMNCONSTRAINTLINK LINK, " +
                "METADATA.DBCOLUMN COLPK, METADATA.DBTABLE TABPK, " +
                "METADATA.PRODUCTFAMILY PFPK " +
                "WHERE PFFK.PRODFAMILYKEY = TABFK.PRODFAMILYKEY " +
                "AND COLFK.TABLEKEY = TABFK.TABLEKEY " +
                "AND LINK.COLUMNKEY = COLFK.COLUMNKEY " +
                "AND COLPK.COLUMNKEY = LINK.REFCOLUMNKEY " +
                "AND TABPK.TABLEKEY = COLPK.TABLEKEY " +
                "AND (TABPK.STATUS = 1 OR TABPK.STATUS = 3) " +
                "AND PFPK.PRODFAMILYKEY = TABPK.PRODFAMILYKEY " +
                "AND PFPK.PRODFAMILYKEY <> PFFK.PRODFAMILYKEY " +
                "AND REPLACE(UPPER(PFFK.NAME), '.', '_') LIKE '" + 
                EscapeSqlLiteral(sProdFamily.ToUpper()) + "' " +
                "AND UPPER(TABFK.NAME) LIKE '" + EscapeSqlLiteral(sTableName.ToUpper()) + "'";

                ret = StaticHelpers.ExecuteAQuery(sSqlStr, oProvider, out oDataSet, false);

                if (true == ret.IsSuccess && false == ret.IsNoDataFound)
                {
                    foreach (DataRow oRow in oDataSet.Tables[0].Rows)
                    {
                        // The generated statement is upper-cased before queuing, and the loop
                        // stops at the first failed AddCommand.
                        ret = StaticHelpers.AddCommand(sProdFamily, sTableName,
                                            "S", oRow["MYSTMT"].ToString().ToUpper(),
                                            eOrdering, oProvider);

                        if (true == ret.HasFailed)
                            break;

                    }//foreach
                }
            }

            return ret;

        } //GrantPrivileges

        /// <summary>
        /// Queues a type "F" marker whose text is "owner.table ..." under NotToProcess ordering.
        /// The entry point queues one for every table that gets past parsing and key stripping.
        /// </summary>
        private Result AddGeneralOutOfDateCommand(string sMDOwner, string sMDTableName)
        {
            Result ret = Result.Success;

            ret = StaticHelpers.AddCommand(sMDOwner, sMDTableName,
                      "F", sMDOwner + "." + sMDTableName + " ...",
                              PendingModOrder.NotToProcess, m_oProvider);
            return ret;

        } //AddGeneralOutOfDateCommand

        /// <summary>
        /// Doubles single quotes so a value stays inside its quoted literal; O'NEIL becomes
        /// O''NEIL. Null stays null, which string concatenation renders as empty.
        /// </summary>
        private static string EscapeSqlLiteral(string sValue)
        {
            return sValue == null ? null : sValue.Replace("'", "''");
        }

        /// <summary>
        /// Holds column commands that CheckColumns fills and ProcessTemporaryAddCommands drains in
        /// order.
        /// </summary>
        public class TemporaryAddCommands : List<TemporaryAddCommand> 
        {
        }

        /// <summary>
        /// Holds the arguments for one StaticHelpers.AddCommand call until it is queued. From
        /// CheckColumns, sType is "A" or "D".
        /// </summary>
        public class TemporaryAddCommand
        {
            public string sTableOwner = "";
            public string sMDTableName = "";
            public string sType = "";
            public string sAlterStmt = "";
            public PendingModOrder PendingModOrder;

            public TemporaryAddCommand(string psTableOwner,
    string psMDTableName, string psType, string psAlterStmt, PendingModOrder pPendingModOrder)
            {
                sTableOwner = psTableOwner;
                sMDTableName = psMDTableName;
                sType = psType;
                sAlterStmt = psAlterStmt;
                PendingModOrder = pPendingModOrder;
            }


        }

    } //End of class
}
