/*
 * Imports metadata and export data files into the METADATA tables and turns that metadata into
 * database DDL; ImportMetaData and most alteration entry points refuse to run unless Lock or
 * StealLock set m_bAlreadyLocked. Import rebuilds the tables from a statement file, reloads
 * enumerations, flags rows 'TODELETE', copies each family's files in, stamps changed tables,
 * deletes leftovers and relinks. Alteration feeds generated statements to TableConverter, and
 * ProcessAllPendingModifications then runs unprocessed DBPENDINGMODIFICATIONS rows by ORDERING and
 * marks tables in synch. Instance fields keep the CDBStmtGen cache, the lock flag, the log key,
 * the export file list and the modified-key sets.
 */
using System;
using System.IO;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Collections.Specialized;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Core.Data.Engine;
using Welririx.Core.Security;

namespace Welririx.MetaData
{
    #region Summary
    /**
     * 
     * MDInstaller maintains and queries the MetaData tables during installation.
     * A combination of deployment files and SQL files determines the proper order in which the MetaData schema is changed.
     *
     * The general flow:
     * Populate Metadata (the real work happens in the UpdateMDTablesAndImportMDData methods)
     *   1.  Verify that we hold the lock on the Installation process
     *   2.  Get the starting "log" key to make sure we don't remove previous "logged" errors.
     *   3.  Update the Metadata tables to match the latest structure (database linkages are removed first)
     *   4.  Import "Enumerations" data.
     *   5.  Flag previous entries of the imported product families for deletion
     *   6.  Import selected products
     *   7.  Date stamp records to verify which entries were altered
     *   8.  Delete flagged records and clean up orphaned entries
     *   9.  Update the Metadata tables again, re-adding the database linkages
     *
     * Update Database from Metadata tables (the real work happens in the CreateDBAlterationAndProcess methods)
     *   1.  Verify that we hold the lock on the Installation process
     *   2.  Delete "statements" waiting to be processed in the DBPENDINGMODIFICATIONS table.
     *   3.  Flag the tables as being out of date where requested
     *   4.  Create all of the statements & store them in the DBPENDINGMODIFICATIONS table.
     *   5.  Process the pending modifications in order and mark the tables as in synch.
     *
     * **/
    #endregion

    public class MDInstaller
    {
        #region Private variables
        /// <summary>
        /// Format arguments, in order: schema, table, the vendor's alter verb (ALTER COLUMN or
        /// MODIFY), column name, and SQL type with its length part. With CORE_X, T, ALTER COLUMN,
        /// NOTE and VARCHAR(20) it yields 'ALTER TABLE CORE_X.T ALTER COLUMN NOTE VARCHAR(20)
        /// NULL'. SetDeletedColumnsToAllowNull fills it in.
        /// </summary>
        private const string _alterColumnNull = "ALTER TABLE {0}.{1} {2} {3} {4} NULL";
        /// <summary>
        /// Looks up one column by its key, {0}. SetDeletedColumnsToAllowNull reads the result by
        /// position: 0 family name, 1 table, 2 column, 3 SQLTYPE, 4 LENGTH, 5 DATAPRECISION, 6
        /// DATASCALE. Reordering this select list would shift every one of those reads.
        /// </summary>
        private const string _selectColumnInfo = "SELECT PROD.NAME, TAB.NAME, COL.NAME, COL.SQLTYPE, COL.LENGTH, COL.DATAPRECISION, COL.DATASCALE " +
                           "FROM METADATA.PRODUCTFAMILY PROD, METADATA.DBTABLE TAB, METADATA.DBCOLUMN COL " +
                           "WHERE COL.COLUMNKEY = {0} AND COL.TABLEKEY = TAB.TABLEKEY AND PROD.PRODFAMILYKEY = TAB.PRODFAMILYKEY";
        /// <summary>
        /// SQL Server nullability probe over sys.columns, sys.tables and sys.schemas, with {0}
        /// schema, {1} table and {2} column. is_nullable comes back as 1 for a column that already
        /// allows NULL, and in that case no ALTER is issued.
        /// </summary>
        private const string _checkNullSQL = "Select col.is_nullable As ISNULLABLE from sys.columns col " +
                               "Inner Join sys.tables tbl On tbl.object_id = col.object_id " +
                               "Inner Join sys.schemas sch on sch.schema_id = tbl.schema_id " +
                               "Where sch.name = '{0}' And tbl.name = '{1}' And col.name = '{2}'";
        /// <summary>
        /// Oracle counterpart that reads ALL_TAB_COLUMNS. It takes the same three arguments in the
        /// same order as the SQL Server probe, even though the text places {2} first. NULLABLE is
        /// 'Y' when NULL is already allowed.
        /// </summary>
        private const string _checkNullOracle = "SELECT NULLABLE FROM SYS.ALL_TAB_COLUMNS WHERE " +
                                "COLUMN_NAME LIKE '{2}' AND TABLE_NAME LIKE '{1}' AND OWNER LIKE '{0}'";
        /// <summary>
        /// Insert templates for a user row in CORE_ACCESSCONTROL.ZACCUSR. {0} is the user name and
        /// ROLEADMIN is set to 'Y'. The Old forms also write EXPDAYS 0 and UNIQUEPWD 'N', and
        /// callers choose them with their useOldInsert flag. The Oracle forms draw USRKEY from the
        /// ZEQ_ZACCUSR sequence. The SQL Server forms leave USRKEY out of the column list.
        /// </summary>
        private const string _insertAccOldSql = "INSERT INTO CORE_ACCESSCONTROL.ZACCUSR (EMPID,EXPDAYS,UNIQUEPWD,USRNAME, ROLEADMIN) VALUES('',0,'N','{0}','Y')";
        private const string _insertAccNewSql = "INSERT INTO CORE_ACCESSCONTROL.ZACCUSR (EMPID,USRNAME, ROLEADMIN) VALUES('','{0}','Y')";
        private const string _insertAccOldOracle = "INSERT INTO CORE_ACCESSCONTROL.ZACCUSR (USRKEY,EMPID,EXPDAYS,UNIQUEPWD,USRNAME, ROLEADMIN) VALUES(core_accesscontrol.ZEQ_ZACCUSR.nextval,'',0,'N','{0}','Y')";
        private const string _insertAccNewOracle = "INSERT INTO CORE_ACCESSCONTROL.ZACCUSR (USRKEY,EMPID,USRNAME, ROLEADMIN) VALUES(core_accesscontrol.ZEQ_ZACCUSR.nextval,'','{0}','Y')";

        /// <summary>
        /// Root of the deployment files. Both constructors end it with '/'. The sub-folder paths
        /// built from it end with a backslash, so every later concatenation can append a file or
        /// folder name directly.
        /// </summary>
        private string m_sMDDataFilePath = null;
        private string m_sPath_ProductFamilies = null;
        private string m_sPath_ExportData = null;
        /// <summary>
        /// Second place to look for export data files. Only the two-argument constructor sets it.
        /// The default constructor leaves it null, and AvailableFiles and
        /// GrabDataFromExportDataFile both test for that and skip the folder. File names are
        /// appended to it without adding a separator.
        /// </summary>
        private string m_sPath_ExportData_AgencySpecific = null;
        private string m_sPath_GeneralFiles = null;
        /// <summary>
        /// Statement generator shared by the import and alteration paths. Each user creates it on
        /// first need and calls Init with the provider it was handed at that moment. Later calls
        /// with another provider therefore reuse the first one's instance until
        /// ClearCacheOfMetaDataDefinitions drops it.
        /// </summary>
        private CDBStmtGen m_oDBStmts = null;
        /// <summary>
        /// Highest DBLOG key read by SetStartingLogKey, exposed through GetStartingLogKey.
        /// UpdateMDTablesAndImportMDData sets it back at the end. This is needed because the
        /// pending-modification processing it triggers also calls SetStartingLogKey and would
        /// otherwise leave a later value here.
        /// </summary>
        private int m_iStartingLogKey = 0;
        /// <summary>
        /// Set when this instance takes the lock through GetLockOnInstallProcessing or
        /// StealLockAway. A successful ReleaseLockOnInstallProcessing clears it. The flag is only
        /// an in-memory record; CanWeAttemptALock reads the DBINPROCESSSTATE row, not this flag.
        /// </summary>
        private bool m_bAlreadyLocked = false;
        /// <summary>
        /// Raised only for the duration of the single-table CreateDBAlterationAndProcess overload.
        /// While it is set, the private overload that call reaches skips its lock check.
        /// </summary>
        private bool m_bIgnoringLocking = false;
        /// <summary>
        /// Reader for the per-family metadata files. It is created on the first
        /// GrabMetaDataDataFromFile call and reused after that. GrabDataFromExportDataFile creates
        /// its own reader instead.
        /// </summary>
        private RC4Engine m_oRC4Engine = null;
        /// <summary>
        /// Cache behind AvailableFiles. It maps each lowercase file name, without its last
        /// extension, to the file's directory. It is built on first access and kept for the
        /// instance's life, so files added to the folders afterwards are not seen.
        /// </summary>
        private Hashtable _fileList = null;
        #endregion


        #region public properties

        /// <summary>
        /// Deployment root as the constructor set it, with its trailing '/'. It is read-only
        /// because the sub-folder paths derived from it are fixed at construction.
        /// </summary>
        public string DeploymentFilesPath
        {
            get { return m_sMDDataFilePath; }
        }
        public string ProductFamiliesPath
        {
            get { return m_sPath_ProductFamilies; }
            // Normalises the assigned path to backslashes and a trailing backslash, so
            // GrabMetaDataDataFromFile can append the family name directly. For example,
            // 'D:/Deploy/PF' becomes 'D:\Deploy\PF\'. A null value throws on Replace.
            set
            {
                m_sPath_ProductFamilies = value;
                m_sPath_ProductFamilies = m_sPath_ProductFamilies.Replace("/", "\\");
                if (!m_sPath_ProductFamilies.EndsWith("\\"))
                {
                    m_sPath_ProductFamilies += "\\";
                }
            }
        }
        #endregion

        #region private data switches
        /// <summary>
        /// CreateMetaDataInfoCollection fills this table. PopulateMDTablesWithData reads it when
        /// called with a null key list, which is how ProcessMDXmlFiles calls it. The collection
        /// therefore has to be built before any family file is imported.
        /// </summary>
        private Hashtable m_htMetaDataTableInfo = new System.Collections.Hashtable(10);   //key is the metadata table whose value is a list of the primary key(s) columns of that table.
        /// <summary>
        /// Kept in the order the create statements appear in the file. ProcessMDXmlFiles walks it
        /// as is, so reordering the statements in the create file changes the order in which a
        /// family's tables are imported.
        /// </summary>
        private ArrayList m_aMetaDataTableNames = new System.Collections.ArrayList(10);   //the metadata tables
        /// <summary>
        /// Each of the four key sets below uses a key as both its key and its value.
        /// PopulateMDTablesWithData adds to them through the references
        /// SetReferencesForLatestChangeInfo hands out, whenever it inserts or changes a METADATA
        /// row. UpdateLatestChangeDttm then turns each set into an IN list to stamp
        /// LATESTCHANGEDTTM on DBTABLE rows.
        /// </summary>
        private Hashtable m_htTableKeys = new System.Collections.Hashtable(100);          //holds the tablekeys that were modified
        private Hashtable m_htColumnKeys = new System.Collections.Hashtable(100);         //holds the columnkeys that were modified
        private Hashtable m_htEnumCollKeys = new System.Collections.Hashtable(100);       //holds the enumcollkeys that were modified
        private Hashtable m_htDomainKeys = new System.Collections.Hashtable(100);         //holds the domainkeys that were modified

        /// <summary>
        /// Statement files read from the GeneralFiles folder. UpdateMDTablesAndImportMDData picks
        /// the SQL Server file for that vendor and the Oracle file for any other vendor.
        /// </summary>
        private string m_sMDCreateFileNameSqlServer = "MetaDataCreateStmtsSqlS.txt";
        private string m_sMDCreateFileNameOracle = "MetaDataCreateStmtsOracle.txt";
        #endregion


        #region Constructor
        public MDInstaller()
        {
            // Uses '/' after the application path and backslashes for the sub-folders; Windows
            // accepts both separators in one path. The agency export folder stays null with this
            // constructor.
            m_sMDDataFilePath = ServerApplication.Path + "/Deployment Files/";
            m_sPath_ProductFamilies = m_sMDDataFilePath + "ProductFamilies\\";
            m_sPath_ExportData = m_sMDDataFilePath + "ExportData\\";
            m_sPath_GeneralFiles = m_sMDDataFilePath + "GeneralFiles\\";
        }
        public MDInstaller(string sDeploymentFilesPathAndName, string sAgencyLicensingPath)
        {
            // sAgencyLicensingPath is stored as given, with no separator added. It is later
            // prefixed directly to 'owner.table' file names, so it needs its own trailing
            // separator.
            m_sMDDataFilePath = sDeploymentFilesPathAndName + "/";
            m_sPath_ProductFamilies = m_sMDDataFilePath + "ProductFamilies\\";
            m_sPath_ExportData = m_sMDDataFilePath + "ExportData\\";
            m_sPath_GeneralFiles = m_sMDDataFilePath + "GeneralFiles\\";
            m_sPath_ExportData_AgencySpecific = sAgencyLicensingPath;
        }
        #endregion



        #region Public methods


        /// <summary>
        /// Takes the lock for sUser. GetLockOnInstallProcessing succeeds without touching the
        /// database when this instance already holds the lock.
        /// </summary>
        public Result Lock(string sUser, CDBProvider oProvider)
        {
            Result oResult = Result.Success;

            oResult = GetLockOnInstallProcessing(sUser, oProvider);
           
            return oResult;
        }
        /// <summary>
        /// Overwrites the lock row with sUser, whatever holder it currently records. When that
        /// update succeeds, the instance is marked as holding the lock.
        /// </summary>
        public Result StealLock(string sUser, CDBProvider oProvider)
        {
            Result oResult = Result.Success;

            oResult = StealLockAway(sUser, oProvider);

            return oResult;
        }
        /// <summary>
        /// Clears the lock row only if this instance holds the lock. Otherwise it returns success
        /// without touching the database.
        /// </summary>
        public Result UnLock(CDBProvider oProvider)
        {
            Result oResult = Result.Success;

            oResult = ReleaseLockOnInstallProcessing(oProvider);

            return oResult;
        }

        /// <summary>
        /// Reads MAX(LOGKEY) from METADATA.DBLOG into m_iStartingLogKey. On failure or no data the
        /// field keeps its previous value and the result is passed back, so each caller decides
        /// whether that matters. ProcessAllPendingModifications, for example, sets the key to 0 on
        /// failure and carries on.
        /// </summary>
        public Result SetStartingLogKey(CDBProvider oProvider)
        {
            Result oResult = Result.Success;
            DataSet oDataSet=null;

            oResult = StaticHelpers.ExecuteAQuery("SELECT MAX(LOGKEY) FROM METADATA.DBLOG", oProvider, out oDataSet, false);
            
            if (oResult.IsSuccess && !oResult.IsNoDataFound)
            {
                m_iStartingLogKey = oProvider.GetInt(oDataSet.Tables[0].Rows[0][0]);
            }

            return oResult;
        }
        /// <summary>
        /// Out-parameter getter for the value SetStartingLogKey last stored.
        /// </summary>
        public void GetStartingLogKey(out int iStartingLogKey)
        {
            iStartingLogKey = m_iStartingLogKey;
        }

        /// <summary>
        /// Public import entry point. It refuses one fixed provider name, or one name prefix, when
        /// paired with a fixed token in the connection string. It then requires the lock and runs
        /// UpdateMDTablesAndImportMDData. LicensedTables is passed through to
        /// AppendLicensedTableInformation, which reads the ProductFamily column of its first table.
        /// </summary>
        public Result ImportMetaData(string sLocal, CDBProvider oProvider, ArrayList oAgencyPFPurchases, IStatusInformer oStatusInformer, bool bForceFullColumnCheck, bool bAllLicensesSelected, DataSet LicensedTables)
        {
            Result oResult = Result.Success;
            // && binds tighter than ||, so the test reads (name matches AND token present) OR
            // (prefix matches AND token present). Neither half fires without the token.
            if (oProvider.Name.ToUpper().CompareTo("HITS") == 0 && oProvider.ConnectionString.ToUpper().IndexOf("ZEUS") > -1 ||
             oProvider.Name.ToUpper().StartsWith("METADATA_") && oProvider.ConnectionString.ToUpper().IndexOf("ZEUS") > -1)
            {
                oResult = new Result(31013, ResultSeverity.Error, "You may not import into this database.");
            }
            // A null purchase list is replaced with an empty one so UpdateMDTablesAndImportMDData
            // can clone it. The families to import then come only from LicensedTables.
            if (oAgencyPFPurchases == null)
            {
                oAgencyPFPurchases = new ArrayList(0);
            }

            // The lock is checked only when the database guard passed, so the guard's error is the
            // one returned.
            if (oResult.IsSuccess && !m_bAlreadyLocked)
            {
                oResult = new Result(31011, ResultSeverity.Error, "You do not have a lock on the installation process.");
            }

            if (oResult.IsSuccess)
            {
                oResult = UpdateMDTablesAndImportMDData(sLocal, oAgencyPFPurchases, oProvider, oStatusInformer, bForceFullColumnCheck, bAllLicensesSelected, LicensedTables);
            }

            return oResult;
        }
        /// <summary>
        /// Reloads three METADATA tables from export files using keys 10, 3 and 3583.
        /// LoadXmlTableDataAndImportData maps these keys to DBENUMCOLL, DBENUM and SYSTEMLICENSE
        /// when the metadata holds no primary-key rows for them. Rows of the first two tables with
        /// keys below 1000000 are flagged 'TODELETE' first. A successful table import leaves ADDBY
        /// 'IMPORTED' on each row found in the file, so the closing deletes remove only rows the
        /// files no longer contain. Any failure skips the later steps and leaves the flags in
        /// place.
        /// </summary>
        private Result ImportEnumerations(CDBProvider oProvider, IStatusInformer oStatusInformer, bool bForceFullColumnCheck)
        {
            Result oResult = Result.Success;
                    

            if (m_oDBStmts == null)
            {
                m_oDBStmts = new CDBStmtGen();
                m_oDBStmts.Init(oProvider);
            }
            if (oResult.IsSuccess)
            {
                oResult = StaticHelpers.ExecuteANonQuery("UPDATE METADATA.DBENUM SET ADDBY = 'TODELETE' WHERE ENUMKEY < 1000000", oProvider, false);
            }
            if (oResult.IsSuccess)
            {
                oResult = StaticHelpers.ExecuteANonQuery("UPDATE METADATA.DBENUMCOLL SET ADDBY = 'TODELETE' WHERE ENUMCOLLKEY < 1000000", oProvider, false);
            }
            if (oResult.IsSuccess)
            {
                // Collections are loaded before enumeration values and the license codes. A
                // no-data result can reach this point only when the metadata held no key rows for
                // the table and no export file was found. It is turned into a hard error instead
                // of an empty import.
                oResult = LoadXmlTableDataAndImportData(10, oProvider, oStatusInformer, bForceFullColumnCheck, null); //Enumeration Collection
                if (oResult.IsNoDataFound)
                {
                    oResult = new Result(31015, ResultSeverity.Error, "The Enumeration Collection install data is missing.");
                }
            }
            if (oResult.IsSuccess)
            {
                oResult = LoadXmlTableDataAndImportData(3, oProvider, oStatusInformer, bForceFullColumnCheck, null);             //Enumeration Column
                if (oResult.IsNoDataFound)
                {
                    oResult = new Result(31014, ResultSeverity.Error, "The Enumeration install data is missing.");
                }
            }
            if (oResult.IsSuccess)
            {
                // Same missing-data rule for the license code table, which has its own fixed
                // fallback in LoadXmlTableDataAndImportData.
                oResult = LoadXmlTableDataAndImportData( 3583, oProvider,oStatusInformer, bForceFullColumnCheck, null);             
                if (oResult.IsNoDataFound)
                {
                    oResult = new Result(31017, ResultSeverity.Error, "The SystemLicense code data is missing.");
                }
            }
            if (oResult.IsSuccess)
            {
                // Deletes the rows the imports did not re-mark. The key bound below 1000000
                // matches the flagging step, so rows with larger keys are neither flagged nor
                // removed.
                oResult = StaticHelpers.ExecuteANonQuery("DELETE METADATA.DBENUM WHERE ADDBY LIKE 'TODELETE' AND ENUMKEY < 1000000", oProvider, false);
            }
            if (oResult.IsSuccess)
            {
                oResult = StaticHelpers.ExecuteANonQuery("DELETE METADATA.DBENUMCOLL WHERE ADDBY LIKE 'TODELETE' AND ENUMCOLLKEY < 1000000", oProvider, false);
            }
            return oResult;
        }
        /// <summary>
        /// Imports export data for the purchased families other than METADATA, table by table, in
        /// the order CDBStmtGen returns. No lock is checked here. An empty list, or one holding
        /// only METADATA, does nothing and returns success. The same informer is passed in both
        /// informer slots, and LoadXmlTableDataAndImportData reports through the first.
        /// </summary>
        public Result ImportData(CDBProvider oProvider, ArrayList oAgencyPFPurchases, IStatusInformer oStatusInformer, bool bForceFullColumnCheck)
        {
            Result oResult = Result.Success;
            ArrayList oTablesInProperOrder = null;
            ArrayList oCircularRefs = null; 
            StringCollection oPFNames = new StringCollection();

            if (m_oDBStmts == null)
            {
                m_oDBStmts = new CDBStmtGen();
                m_oDBStmts.Init(oProvider);
            }


            foreach (string sPFName in oAgencyPFPurchases)
            {
                // The METADATA family is matched case-insensitively and left out, because its
                // tables are handled by the metadata import path.
                if (sPFName.ToUpper().CompareTo("METADATA") != 0)
                {
                    oPFNames.Add(sPFName);
                }
            }

            if (oPFNames.Count > 0)
            {
                oResult = m_oDBStmts.GetTablesInOrderByProdFamilyName(oPFNames, oProvider, out oTablesInProperOrder, out oCircularRefs, true, true, false);
                if (oResult.IsSuccess)
                {
                    if (oStatusInformer != null)
                    {
                        oStatusInformer.SetStatusInformation("Importing data");
                    }
                    foreach (int iTableKey in oTablesInProperOrder)
                    {
                        // Results are combined with +=, so one table's failure is recorded but the
                        // remaining tables are still attempted.
                        oResult += LoadXmlTableDataAndImportData(iTableKey, oProvider, oStatusInformer, bForceFullColumnCheck,oStatusInformer);
                    }

                }
            }
            return oResult;

        }

        /// <summary>
        /// Runs the family's alteration inside a metadata cache context. When MetadataCacheService
        /// reports no cache available, a MetaDataCache is built for this provider, the constraints
        /// owned by iPFKey are loaded into it, and the work runs inside RunInContext. Otherwise the
        /// work runs directly against the cache already in place. In both branches the outcome is
        /// added to oResult.
        /// </summary>
        public Result CreateDBAlterationAndProcessForAProductFamily(int iPFKey, bool bFlagTablesToOutOfDate, CDBProvider oProvider, IStatusInformer oStatusReporter)
        {
            Result oResult = Result.Success;
            if (!MetadataCacheService.IsMetadataCacheAvailable)
            {
                MetaDataCache oCache = new MetaDataCache();
                oCache.Init(oProvider);
                oCache.DatabaseConstraintInfo.LoadConstraintsForOwner(iPFKey);
                MetadataCacheService.RunInContext(oCache,
                delegate
                {
                    // The delegate writes to the captured local oResult, which is why that
                    // variable holds the outcome when RunInContext returns.
                    oResult += ProcessDBAlterationAndProcessForAProductFamily(iPFKey, bFlagTablesToOutOfDate, oProvider, oStatusReporter);

                });
            }
            else
            {
                oResult += ProcessDBAlterationAndProcessForAProductFamily(iPFKey, bFlagTablesToOutOfDate, oProvider, oStatusReporter);
            }

                return oResult;
        }
        /// <summary>
        /// Requires the lock. A family key of 1000000 or more makes the run agency-only. When
        /// flagging is requested, SetTablesToNeedingUpdating then skips tables of families whose
        /// OWNER matches the fixed owner name. For example, key 12 flags all its tables, while key
        /// 1000003 applies the owner filter. Tables come in dependency order, the pending table is
        /// cleared, and CreateDBAlterationAndProcess generates and runs the statements; it clears
        /// the pending table again first.
        /// </summary>
        private Result ProcessDBAlterationAndProcessForAProductFamily(int iPFKey, bool bFlagTablesToOutOfDate, CDBProvider oProvider, IStatusInformer oStatusReporter)
        {
            Result oResult = Result.Success;
            ArrayList oTablesInProperOrder = null;
            ArrayList oCircularRefs = null;
            bool bAgencyOnly = false;
            if (iPFKey >= 1000000)
            {
                bAgencyOnly = true;
            }
            if (!m_bAlreadyLocked)
            {
                oResult = new Result(31011, ResultSeverity.Error, "You do not have a lock on the installation process.");
            }

            if (oResult.IsSuccess)
            {
                if (m_oDBStmts == null)
                {
                    m_oDBStmts = new CDBStmtGen();
                    oResult = m_oDBStmts.Init(oProvider);
                }
                if (oResult.IsSuccess)
                {
                    // Filter text handed to CDBStmtGen; for key 12 it is 'TBL.PRODFAMILYKEY = 12'.
                    oResult = m_oDBStmts.GetTablesInOrder("TBL.PRODFAMILYKEY = " + iPFKey.ToString(), null, oProvider, out oTablesInProperOrder, out oCircularRefs, true, true, false);
                }
            }
            if (oResult.IsSuccess)
            {
                oResult = ClearPendingModificationsTable(oProvider);
            }

            if (oResult.IsSuccess)
            {
                oResult = CreateDBAlterationAndProcess(oTablesInProperOrder, bFlagTablesToOutOfDate, oProvider, oStatusReporter, bAgencyOnly);
            }

            return oResult;
        }
        /// <summary>
        /// Generates statements for the named families but executes none of them; nothing here
        /// calls ProcessAllPendingModifications. Before generating, it clears the pending rows and
        /// runs AddTableDeletions. That step drops foreign keys and check constraints on tables
        /// that exist in the database under a family's owner but are absent from its metadata.
        /// bAllowColumnDropping goes to TableConverter, and LicensedTables goes to CDBStmtGen's
        /// table lookup.
        /// </summary>
        public Result CreateDBAlterationForProductFamilies(ArrayList aPFNames, bool bFlagTablesToOutOfDate, CDBProvider oProvider, IStatusInformer oStatusReporter, bool bAgencyOnly, bool bAllowColumnDropping, DataSet LicensedTables)
        {
            Result oResult = Result.Success;
            ArrayList oTablesInProperOrder = null;
            ArrayList oCircularRefs = null;

            if (!m_bAlreadyLocked)
            {
                oResult = new Result(31011, ResultSeverity.Error, "You do not have a lock on the installation process.");
            }

            if (oResult.IsSuccess)
            {
                oResult = ClearPendingModificationsTable(oProvider);
            }
            if (oResult.IsSuccess)
            {
                oResult = AddTableDeletions(oProvider);
            }

            if (oResult.IsSuccess)
            {
                if (m_oDBStmts == null)
                {
                    m_oDBStmts = new CDBStmtGen();
                    oResult = m_oDBStmts.Init(oProvider);
                }
                if (oResult.IsSuccess)
                {
                    StringCollection oPFNames = new StringCollection();
                    // Copied into a StringCollection because GetTablesInOrderByProdFamilyName
                    // takes that type. An element that is not a string throws InvalidCastException
                    // in this loop.
                    foreach (string sPFName in aPFNames)
                    {
                        oPFNames.Add(sPFName);
                    }
                    oResult = m_oDBStmts.GetTablesInOrderByProdFamilyName(oPFNames, oProvider, out oTablesInProperOrder, out oCircularRefs, true, true, false, LicensedTables);
                }
            }
            if (oResult.IsSuccess)
            {
                oResult = CreateDatabaseAlterationStatements(oTablesInProperOrder, bFlagTablesToOutOfDate, oProvider, oStatusReporter, bAgencyOnly, bAllowColumnDropping);
            }
            return oResult;
        }
        /// <summary>
        /// Single-table alteration that does not need this instance to hold the lock;
        /// m_bIgnoringLocking is raised around the call. A key below 1000000 turns agency-only off.
        /// With flagging requested, key 42 therefore flags its table unconditionally, while key
        /// 1000007 keeps the owner filter in SetTablesToNeedingUpdating.
        /// </summary>
        public Result CreateDBAlterationAndProcess(int iTableKey, bool bFlagTableOutOfDate, CDBProvider oProvider, IStatusInformer oStatusReporter)
        {
            Result oResult = Result.Success;
            m_bIgnoringLocking = true;
            bool bAgencyOnly = true;
            if (iTableKey < 1000000)
            {
                bAgencyOnly = false;
            }
            ArrayList oTablesInProperOrder = new ArrayList(0);
            oTablesInProperOrder.Add(iTableKey);            
            
            oResult = CreateDBAlterationAndProcess(oTablesInProperOrder, bFlagTableOutOfDate, oProvider, oStatusReporter, bAgencyOnly);
            m_bIgnoringLocking = false;
            return oResult;
        }
        /// <summary>
        /// Always runs as agency-only, so SetTablesToNeedingUpdating skips tables owned by WELRIRIX
        /// families.
        /// </summary>
        public Result CreateDBAlterationAndProcess(ArrayList aTableKeys, bool bFlagTablesToOutOfDate, CDBProvider oProvider, IStatusInformer oStatusReporter)
        {
            return CreateDBAlterationAndProcess(aTableKeys, bFlagTablesToOutOfDate, oProvider, oStatusReporter, true);
        }
        /// <summary>
        /// Shared body of the alteration overloads. The lock check is waived while
        /// m_bIgnoringLocking is set. It then clears the pending table, generates statements with
        /// column dropping off, and runs the unprocessed pending rows with the caller's warnings
        /// flag off. Each step runs only if the previous one succeeded.
        /// </summary>
        private Result CreateDBAlterationAndProcess(ArrayList aTableKeys, bool bFlagTablesToOutOfDate, CDBProvider oProvider, IStatusInformer oStatusReporter, bool bAgencyOnly)
        {
            Result oResult = Result.Success;

            if (!m_bAlreadyLocked && !m_bIgnoringLocking)
            {
                oResult = new Result(31011, ResultSeverity.Error, "You do not have a lock on the installation process.");
            }

            if (oResult.IsSuccess)
            {
                oResult = ClearPendingModificationsTable(oProvider);
            }

            if (oResult.IsSuccess)
            {
                oResult = CreateDatabaseAlterationStatements(aTableKeys, bFlagTablesToOutOfDate, oProvider, oStatusReporter, bAgencyOnly, false);
            }
            if (oResult.IsSuccess)
            {
                oResult = ProcessAllPendingModifications(oProvider, false, false, null);
            }
            return oResult;
        }

        /// <summary>
        /// For each table key, asks TableConverter whether the table is out of date. If it is, the
        /// method builds the table's CREATE TABLE, sequence and index statements with CDBStmtGen
        /// and hands them to AddCreateOrAlterCommands. When bFlagTablesToOutOfDate is set,
        /// SetTablesToNeedingUpdating first clears SYNCHRONIZEDDTTM for the keys, before any status
        /// is read. The first failure ends the loop.
        /// </summary>
        private Result CreateDatabaseAlterationStatements(ArrayList aTableKeys, bool bFlagTablesToOutOfDate, CDBProvider oProvider, IStatusInformer oStatusReporter, bool bAgencyOnly, bool bAllowColumnDropping)
        {
            Result oResult = Result.Success;
            string sCreateTable = "";
            string sCreateIndex = "";
            string sInsertNullRec = "";
            string sUpdateNullRec = "";
            string sCreateSequence="";
            // One converter serves the whole list, so bAllowColumnDropping is the same for every
            // table in it.
            TableConverter oTable = new TableConverter(bAllowColumnDropping, oProvider);
            if (oResult.IsSuccess && m_oDBStmts == null)
            {
                m_oDBStmts = new CDBStmtGen();
                oResult = m_oDBStmts.Init(oProvider);
            }

            if (oResult.IsSuccess)
            {
                if (bFlagTablesToOutOfDate)
                {
                    oResult = SetTablesToNeedingUpdating(aTableKeys, oProvider, bAgencyOnly);
                }
            }

            if (oResult.IsSuccess)
            {
                int iTableKey;
                bool bNeedsUpdating;
                string sTableName;

                foreach (Object oTableKeyObject in aTableKeys)
                {
                    iTableKey = ServerApplication.GetInt(oTableKeyObject);
                    // Table key 1 is passed over.
                    if (iTableKey != 1)
                    {
                        bNeedsUpdating = true;
                        sTableName = null;
                        // Both out values replace the defaults set just above. sTableName is used
                        // here only for the progress message.
                        oTable.GetOutOfDateStatus(iTableKey, out bNeedsUpdating, out sTableName);
                        if (oStatusReporter != null)
                        {
                            oStatusReporter.SetStatusInformation("Creating statements for " + sTableName);
                        }
                        if (bNeedsUpdating)
                        {
                            if (oResult.IsSuccess)
                            {
                                oResult = m_oDBStmts.MakeCreateTableStmt(iTableKey, oProvider.PlatformVendor, out sCreateTable, out sInsertNullRec, out sUpdateNullRec);
                            }
                            if (oResult.IsSuccess)
                            {
                                // The sequence section has to be taken from the full statement
                                // first, because the next step replaces sCreateTable with only its
                                // top section.
                                sCreateSequence = StaticHelpers.ExtractJustCreateSequenceSection(sCreateTable);
                            }
                            if (oResult.IsSuccess)
                            {
                                sCreateTable = StaticHelpers.ExtractJustCreateTableTopSection(sCreateTable);
                            }
                            if (oResult.IsSuccess)
                            {
                                oResult = m_oDBStmts.MakeIndexStmts(iTableKey, oProvider.PlatformVendor, out sCreateIndex);
                            }
                            if (oResult.IsSuccess)
                            {
                                // The trailing false is the remove-linkage switch that
                                // CreateOrUpdateMDTables sets to true in its unlinked pass.
                                oResult = oTable.AddCreateOrAlterCommands(sCreateTable, sCreateSequence, sCreateIndex, sInsertNullRec, sUpdateNullRec, false);
                            }
                            // A failure in any step for this table stops the whole loop. Commands
                            // already handed to the converter for earlier tables stay with it.
                            if (oResult.HasFailed)
                            {
                                break;
                            }
                        }
                    }
                }
            }

            return oResult;
        }

        /// <summary>
        /// Runs a pending statement unless the same text has already run in this pass. The
        /// Hashtable is keyed by statement text, so a repeat skips execution, keeps oResult as
        /// Success and is then flagged processed. With oProcessOnceOnly null, every call executes.
        /// Example: rows 7 and 9 carry identical text. Row 7 executes and, if it fails without a
        /// tolerated message, stays unprocessed; row 9 is skipped but flagged.
        /// </summary>
        public Result ProcessThisCommandOnceOnly(int iModificationKey, string sSqlStmt, CDBProvider oProvider, ref Hashtable oProcessOnceOnly, bool bWarnOnly)
        {
            Result oResult = Result.Success;
            if ((oProcessOnceOnly == null) || ((!oProcessOnceOnly.Contains(sSqlStmt))))
            {
                oResult = StaticHelpers.ExecuteANonQuery(sSqlStmt, oProvider, false, bWarnOnly);
                if(oProcessOnceOnly !=null)
                {
                    oProcessOnceOnly.Add(sSqlStmt, 1);
                }
            }
            // When a failure is tolerated, the returned result becomes FlagAsProcessed's result,
            // so the original error text is not passed to the caller.
            if (oResult.IsSuccess || (oResult.Description.ToUpper().IndexOf("ALREADY EXISTS") > -1) || (oResult.Description.ToUpper().IndexOf("ORA-01920") > -1)) //Exception: We know that Oracle sometimes removes the constraint with the constraint is created, and there is no way to change it; we also know that ALREADY EXISTS is a thrown exception on SQL.
            {
                oResult = FlagAsProcessed(iModificationKey, oProvider);
            }
            return oResult;
        }
        /// <summary>
        /// Same once-only rule and tolerated messages as ProcessThisCommandOnceOnly, but the
        /// statement runs through ExecuteANonQueryWithNoTransaction. ProcessAllPendingModifications
        /// chooses this path for AddPrivileges_SqlServer rows.
        /// </summary>
        public Result ProcessThisCommandOnceOnlyWithoutATransaction(int iModificationKey, string sSqlStmt, CDBProvider oProvider, ref Hashtable oProcessOnceOnly, bool bWarnOnly)
        {
            Result oResult = Result.Success;
            if ((oProcessOnceOnly == null) || ((!oProcessOnceOnly.Contains(sSqlStmt))))
            {
                oResult = StaticHelpers.ExecuteANonQueryWithNoTransaction(sSqlStmt, oProvider, false, bWarnOnly);
                if (oProcessOnceOnly != null)
                {
                    oProcessOnceOnly.Add(sSqlStmt, 1);
                }
            }
            if (oResult.IsSuccess || (oResult.Description.ToUpper().IndexOf("ALREADY EXISTS") > -1) || (oResult.Description.ToUpper().IndexOf("ORA-01920") > -1)) //Exception: We know that Oracle sometimes removes the constraint with the constraint is created, and there is no way to change it; we also know that ALREADY EXISTS is a thrown exception on SQL.
            {
                oResult = FlagAsProcessed(iModificationKey, oProvider);
            }
            return oResult;
        }
        /// <summary>
        /// Runs the statement and flags the row processed only on success. A failed row stays
        /// unprocessed and is selected again by the next ProcessAllPendingModifications pass.
        /// </summary>
        public Result ProcessThisCommand(int iModificationKey, string sSqlStmt, CDBProvider oProvider, bool bWarnOnly)
        {
            Result oResult = Result.Success;

            oResult = StaticHelpers.ExecuteANonQuery(sSqlStmt, oProvider, false, bWarnOnly);
            if (oResult.IsSuccess)
            {
                oResult = FlagAsProcessed(iModificationKey, oProvider);
            }
            return oResult;
        }        
        /// <summary>
        /// Executes the statement and flags the row processed whatever either call returns, and
        /// reports Success in every case.
        /// </summary>
        public Result ProcessThisCommandAndIgnoreAnyError(int iModificationKey, string sSqlStmt, CDBProvider oProvider)
        {
            Result oResult = Result.Success;

            StaticHelpers.ExecuteANonQuery(sSqlStmt, oProvider, false);
            FlagAsProcessed(iModificationKey, oProvider);
            return oResult;
        }
        /// <summary>
        /// Marks one DBPENDINGMODIFICATIONS row with PROCESSED 'Y'. Rows count as unprocessed when
        /// PROCESSED is NULL or 'N', which is what both ProcessAllPendingModifications and
        /// MarkTablesInSynch test for.
        /// </summary>
        public Result FlagAsProcessed(int iModificationKey, CDBProvider oProvider)
        {
            Result oResult = Result.Success;
            
            oResult = StaticHelpers.ExecuteANonQuery("UPDATE METADATA.DBPENDINGMODIFICATIONS SET PROCESSED = 'Y' WHERE MODIFICATIONKEY = " + iModificationKey.ToString(), oProvider, false);
            return oResult;
        }

        public Result MarkTablesInSynch(CDBProvider oProvider)
        {
            Result oResult = Result.Success;
            string sUpdate;
            string sDateNow = "GetDate()";
            if ((oProvider.DBProviderType == ProviderType.Oracle) || (oProvider.DBProviderType == ProviderType.OracleODBC))
            {
                sDateNow = "SYSDATE";
            }

            sUpdate = "UPDATE METADATA.DBTABLE SET SYNCHRONIZEDDTTM = " + sDateNow + " WHERE TABLEKEY IN ( "+
                        "SELECT twoTableSelect.TABLEKEY "+
                        "FROM METADATA.DBTABLE twoTableSelect, METADATA.PRODUCTFAMILY PF2, METADATA.DBPENDINGMODIFICATIONS PM2 " +
                        "WHERE twoTableSelect.PRODFAMILYKEY = PF2.PRODFAMILYKEY AND REPLACE(UPPER(PF2.NAME),'.','_') = UPPER(PM2.DRIVINGPRODFAMILY) AND UPPER(twoTableSelect.NAME) = UPPER(PM2.DRIVINGTABLENAME) AND PM2.TYPE LIKE 'F' AND twoTableSelect.TABLEKEY IS NOT NULL AND " +
                        "NOT EXISTS ( "+
                                        "SELECT TBL.TABLEKEY "+
                                        "FROM METADATA.DBTABLE TBL, METADATA.PRODUCTFAMILY PF, METADATA.DBPENDINGMODIFICATIONS PM "+
                                        "WHERE TBL.PRODFAMILYKEY = PF.PRODFAMILYKEY AND REPLACE(UPPER(PF.NAME),'.','_') = UPPER(PM.DRIVINGPRODFAMILY) AND UPPER(TBL.NAME) = UPPER(PM.DRIVINGTABLENAME) AND PM.TYPE IN ('A','D','S','I') AND (PM.PROCESSED IS NULL OR PM.PROCESSED LIKE 'N') AND twoTableSelect.TABLEKEY=tbl.tablekey "+
                        ") "+
                     ") "; //We don't want to update ALL tables referenced in the pending modifications table, only the tables that are truly in synch; therefore, we check that no unprocessed modification remains on the given tablekey.

            oResult = StaticHelpers.ExecuteANonQuery(sUpdate, oProvider, false);
            return oResult;
        }
        /// <summary>
        /// Deletes every pending row, processed or not. A failure keeps its code, severity and
        /// exception, but its message is replaced with one about the table being missing.
        /// </summary>
        public Result ClearPendingModificationsTable(CDBProvider oProvider)
        {
            Result oResult = Result.Success;
            string sDelete = "DELETE METADATA.DBPENDINGMODIFICATIONS";

            oResult = StaticHelpers.ExecuteANonQuery(sDelete, oProvider, false);
            if (!oResult.IsSuccess)
            {
                oResult = new Result(oResult.Code, oResult.Severity, "Unable to delete records from 'METADATA.DBPENDINGMODIFICATIONS', table is missing from database.  This may occur because the Import Metadata option was unchecked.", oResult.Exception);
            }
            return oResult;
        }
        /// <summary>
        /// Drops the cached CDBStmtGen so the next caller creates a fresh one and calls Init with
        /// its own provider.
        /// </summary>
        public Result ClearCacheOfMetaDataDefinitions()
        {
            Result oResult = Result.Success;

            m_oDBStmts = null;

            return oResult;
        }
        #endregion

        #region private methods (shouldn't be needed by outside entities - but may need to change when functionality is upgraded)

        /// <summary>
        /// Imports one table's export file. The table's owner, name and primary-key columns come
        /// from metadata. Keys 3, 10 and 3583 have fixed fallbacks when that lookup finds nothing;
        /// any other key without key rows returns at once. If AvailableFiles holds no matching
        /// file, the lookup's result is returned unchanged. Rows go to the metadata path for owner
        /// METADATA and through CopyXmlRecordsIntoDatabase for any other owner.
        /// </summary>
        private Result LoadXmlTableDataAndImportData(int iTableKey, CDBProvider oProvider, IStatusInformer oStatusInformer, bool bForceFullColumnCheck, IStatusInformer oStatusReporter)
        {
            Result oResult = Result.Success;
            DataSet oDBXMLDataSet = null;
            DataSet oXmlDataSet = null;
            string sTableOwner;
            string sTableName;
            ArrayList aPKs = new ArrayList();
            // Returns only columns marked READYFORDEPLOYMENT 'Y' that belong to the table's 'P'
            // constraint. There is one row per key column, and each row repeats the family and
            // table name.
            string sSQLColumnOrDBColumnPKStatement = "SELECT PF.NAME PFNAME, TBL.NAME TBLNAME, COL.NAME COLNAME "+
                                "FROM METADATA.DBTABLE TBL, METADATA.PRODUCTFAMILY PF, METADATA.DBCOLUMN COL, METADATA.DBCONSTRAINT CON, METADATA.DBCOLUMNCONSTRAINTLINK LINK " +
                                "WHERE PF.PRODFAMILYKEY = TBL.PRODFAMILYKEY AND TBL.TABLEKEY = " + iTableKey.ToString() + " AND COL.TABLEKEY = TBL.TABLEKEY AND COL.READYFORDEPLOYMENT = 'Y' " +
                                "AND LINK.COLUMNKEY = COL.COLUMNKEY AND CON.CONSTRAINTKEY = LINK.CONSTRAINTKEY AND CON.TYPE LIKE 'P'";
            
            oResult = DataServices.ExecSQL(oProvider, sSQLColumnOrDBColumnPKStatement, null, out oDBXMLDataSet);

            if (oResult.IsSuccess)
            {
                if (!oResult.IsNoDataFound)
                {
                    // The owner is the family name with dots replaced by underscores, so
                    // 'Core.Data' gives 'Core_Data'. That is the same form used for schemas and
                    // export file names elsewhere in this class.
                    sTableOwner = oDBXMLDataSet.Tables[0].Rows[0]["PFNAME"].ToString().Replace(".", "_");
                    sTableName = oDBXMLDataSet.Tables[0].Rows[0]["TBLNAME"].ToString();
                    foreach (DataRow oDataRow in oDBXMLDataSet.Tables[0].Rows)
                    {
                        aPKs.Add(oDataRow["COLNAME"].ToString());
                    }
                }
                else     //Exceptions - Tables that do not have a PK defined - but HAVE a known primary key exist
                {
                    if (iTableKey == 3)
                    {
                        sTableOwner = "MetaData";
                        sTableName = "DBENUM";
                        aPKs.Add("ENUMKEY");
                    }
                    else if (iTableKey == 10)
                    {
                        sTableOwner = "MetaData";
                        sTableName = "DBENUMCOLL";
                        aPKs.Add("ENUMCOLLKEY");
                    }
                    else if (iTableKey == 3583)
                    {
                        sTableOwner = "MetaData";
                        sTableName = "SYSTEMLICENSE";
                        aPKs.Add("CODE");
                    }
                    else
                    {
                        // The result returned here is the key query's no-data result. A caller
                        // that tests IsNoDataFound therefore sees the table as missing, while
                        // ImportData only adds it to its running result.
                        return oResult;
                    }
                }
                if (oStatusInformer != null)
                {
                    oStatusInformer.SetStatusInformation("Checking data for " + sTableOwner + "." + sTableName);
                }

                // The lookup key is the lowercase 'owner.table'. Owner 'MetaData' and table
                // 'DBENUM' therefore look for a file named MetaData.DBENUM with one extension, in
                // either folder. Without that file oXmlDataSet stays null and nothing is imported.
                // oResult is then still the key query's result, which is how a missing enumeration
                // file surfaces as no data.
                if(AvailableFiles.ContainsKey((sTableOwner + "." + sTableName).ToLower()))
                {
                    oResult = GrabDataFromExportDataFile(sTableOwner, sTableName, out oXmlDataSet);
                }
                if (oResult.IsSuccess && oXmlDataSet != null && oXmlDataSet.Tables.Count > 0)
                {
                    if (oStatusInformer != null)
                        oStatusInformer.SetStatusInformation("Importing data for " + sTableOwner + "." + sTableName);
                    // Owner METADATA takes the metadata path, with its timestamp shortcut and
                    // parent tracking. Every other owner goes through the self-foreign-key
                    // handling in CopyXmlRecordsIntoDatabase.
                    if (sTableOwner.ToUpper().CompareTo("METADATA") == 0)
                    {
                        oResult = CopyMDXmlRecordsIntoDatabase(sTableOwner, sTableName, aPKs, oXmlDataSet, oProvider, bForceFullColumnCheck);
                    }
                    else
                    {
                        oResult = CopyXmlRecordsIntoDatabase(sTableOwner, sTableName, aPKs, oXmlDataSet, oProvider);
                    }
                }
            }

            return oResult;
        }


        /// <summary>
        /// Lists both export folders once per instance. Entries from the main ExportData folder are
        /// added first, so on a name clash the main folder's directory wins over the agency folder.
        /// Names are lowercased and cut at the last dot: 'Core_Data.Orders.xml' becomes
        /// 'core_data.orders'. DirectoryInfo.GetFiles throws when a folder does not exist, so the
        /// main export folder has to be present.
        /// </summary>
        Hashtable AvailableFiles
        {
            get
            {
                if (_fileList == null)
                {
                    _fileList = new Hashtable();
                    DirectoryInfo oMetaDataPathFileInfo = new DirectoryInfo(m_sPath_ExportData);
                    FileInfo[] oFiles = oMetaDataPathFileInfo.GetFiles();
                    string sFileName;
                    foreach (FileInfo oMetaDataFileInfo in oFiles)
                    {
                        sFileName = oMetaDataFileInfo.Name.Substring(0, oMetaDataFileInfo.Name.LastIndexOf("."));
                        if (!_fileList.ContainsKey(sFileName.ToLower()))
                        {
                            _fileList.Add(sFileName.ToLower(), oMetaDataFileInfo.DirectoryName);
                        }
                    }
                    if (!string.IsNullOrEmpty(m_sPath_ExportData_AgencySpecific))
                    {
                        oMetaDataPathFileInfo = new DirectoryInfo(m_sPath_ExportData_AgencySpecific);
                        oFiles = oMetaDataPathFileInfo.GetFiles();
                        string sFileName2;
                        foreach (FileInfo oMetaDataFileInfo2 in oFiles)
                        {
                            sFileName2 = oMetaDataFileInfo2.Name.Substring(0, oMetaDataFileInfo2.Name.LastIndexOf("."));
                            if (!_fileList.ContainsKey(sFileName2.ToLower()))
                            {
                                _fileList.Add(sFileName2.ToLower(), oMetaDataFileInfo2.DirectoryName);
                            }
                        }
                    }
                }
                return _fileList;
            }
        }

        
        /// <summary>
        /// Import path for non-METADATA tables. It drops foreign keys that point from the table to
        /// itself, loads the rows, then recreates the self foreign keys from metadata. The recreate
        /// step runs even when the earlier steps failed, so a table whose self keys were dropped
        /// gets them back. Its outcome is added to the result.
        /// </summary>
        private Result CopyXmlRecordsIntoDatabase(string sProductFamilyName, string sTableName, ArrayList oPKs, DataSet oXmlDataSet, CDBProvider oProvider)
        {
            Result oResult = Result.Success;
            bool bIsMetaData = sProductFamilyName.ToUpper().CompareTo("METADATA") == 0;
            
            if (oResult.IsSuccess && !bIsMetaData)
            {
                oResult = RemoveForeignKeysToSelf(sProductFamilyName, sTableName, oProvider);
            }
            if (oResult.IsSuccess)
            {
                oResult += PopulateTablesWithData(oXmlDataSet, sProductFamilyName, sTableName, oPKs, oProvider);
            }
            oResult += ReapplyDefinedForeignKeysToSelf(sProductFamilyName, sTableName, oProvider);
            
            return oResult;
        }
        /// <summary>
        /// Thin forward that keeps the METADATA path symmetrical with CopyXmlRecordsIntoDatabase.
        /// No foreign keys are touched on this path.
        /// </summary>
        private Result CopyMDXmlRecordsIntoDatabase(string sProductFamilyName, string sTableName, ArrayList oPKs, DataSet oXmlDataSet, CDBProvider oProvider, bool bForceFullColumnCheck)
        {
            Result oResult = PopulateMDTablesWithData(oXmlDataSet, sProductFamilyName, sTableName, oPKs, oProvider, bForceFullColumnCheck);

            return oResult;
        }

        /// <summary>
        /// Reads ProductFamilies\&lt;family&gt;\&lt;table&gt; through the cached RC4Engine, passing
        /// sLocal through. Exceptions become error 31005 carrying only the exception message.
        /// ProcessMDXmlFiles then recasts any failure here as the skippable code 8.
        /// </summary>
        private Result GrabMetaDataDataFromFile(string sLocal, string sMetaDataTableName, string sProductFamily,  out DataSet oXmlDataSet)
        {
            Result oResult = Result.Success;
            oXmlDataSet = new DataSet();

            try
            {
                if (m_oRC4Engine == null)
                {
                    m_oRC4Engine = new RC4Engine();
                }
                oResult = m_oRC4Engine.ReadXml_ToDataSet(sLocal, m_sPath_ProductFamilies + sProductFamily + "\\" + sMetaDataTableName, out oXmlDataSet);
            }
            catch (Exception ex)
            {
                oResult = new Result(31005, ResultSeverity.Error, ex.Message);
            }
            return oResult;
        }
        /// <summary>
        /// Looks in ExportData first and, only when that read reports no data, in the agency
        /// folder. In both places the file name is 'owner.table' with no extension. A no-data
        /// result after both attempts leaves oXmlDataSet null, which LoadXmlTableDataAndImportData
        /// treats as nothing to import.
        /// </summary>
        private Result GrabDataFromExportDataFile(string sTableOwner, string sTableName, out DataSet oXmlDataSet)
        {
            Result oResult = Result.Success;
            oXmlDataSet = new DataSet();

            string strFilePath = m_sPath_ExportData + sTableOwner + "." + sTableName;

            RC4Engine oRC4Engine = new RC4Engine();
            oResult = oRC4Engine.ReadXml_ToDataSet(strFilePath, out oXmlDataSet);

            if (oResult.IsNoDataFound && m_sPath_ExportData_AgencySpecific != null && m_sPath_ExportData_AgencySpecific.Length > 0)
            {
                strFilePath = m_sPath_ExportData_AgencySpecific + sTableOwner + "." + sTableName;
                oResult = oRC4Engine.ReadXml_ToDataSet(strFilePath, out oXmlDataSet);
            }
                        
            if (oResult.IsNoDataFound)
            {
                oXmlDataSet = null;
            }

            return oResult;
        }
        
        private Result GetArrayofStmts(string sPath, string sFile, string sInStmts, string sReplaceWhat, string sReplaceWith, 
                                       string sParsingChars, out string[] oSqlStmts)
        {
            Result oResult = Result.Success;
            oSqlStmts = null;
            string sReadStmts = null;

            if (sInStmts == null)
            {
                oResult = ReadEntireFile(sPath, sFile, out sReadStmts);
            }
            else
            {
                sReadStmts = sInStmts;
            }
            if (oResult.IsSuccess)
            {
                if (sReadStmts.IndexOf("~") > -1)
                {
                    oResult = new Result(31003, ResultSeverity.Error, "File contains a reserved character ('~') used for parsing.");
                }
            }
            if (oResult.IsSuccess)
            {
                sReadStmts = sReadStmts.Replace(sParsingChars, "~");
                if (sReplaceWhat != null)
                {
                    sReadStmts = sReadStmts.Replace(sReplaceWhat, sReplaceWith);
                }
                oSqlStmts = sReadStmts.Split('~');
                for (int iTrim = 0; iTrim < oSqlStmts.Length; iTrim++)
                {
                    oSqlStmts[iTrim] = oSqlStmts[iTrim].Trim();
                }
            }

            return oResult;
        }
        /// <summary>
        /// Reads the whole file at sPath + sFile. Any exception becomes 31004 with the file, the
        /// path and the exception message in its text, and sContents stays null.
        /// </summary>
        private Result ReadEntireFile(string sPath, string sFile, out string sContents)
        {
            Result oResult = Result.Success;
            sContents = null;
            try
            {
                //Open the file, and read it's contents.
                TextReader oReader = new StreamReader(sPath + sFile);
                sContents = oReader.ReadToEnd();
                oReader.Close();
            }
            catch (Exception ex)
            {
                oResult = new Result(31004, ResultSeverity.Error, "File missing: " + sFile + sPath + "; " + ex.Message);
            }
            return oResult;
        }

        
        /// <summary>
        /// Parses the METADATA create statements file into table names and key lists. sDataPath is
        /// not read; the file always comes from m_sPath_GeneralFiles. Both collections are cleared
        /// before the failure check, so a failed read leaves them empty. Each table name may appear
        /// only once, because Hashtable.Add throws on a repeated key.
        /// </summary>
        private Result CreateMetaDataInfoCollection(string sDataPath, string sCreateFile)
        {
            Result oResult = Result.Success;
            string[] sMetaDataCreateStmts = null;

            oResult = GetArrayofStmts(m_sPath_GeneralFiles, sCreateFile, null, null, null, "/**/", out sMetaDataCreateStmts);

            m_htMetaDataTableInfo.Clear();
            m_aMetaDataTableNames.Clear();

            if (oResult.HasFailed)
            {
                return oResult;
            }
            foreach (string sCreateStmt in sMetaDataCreateStmts)
            {
                if (sCreateStmt.Trim().Length > 0) //Insure that we DO have an assumed create statement (as the split(~) may return an empty value).
                {
                    ArrayList aColDefs; ArrayList aPKCols; string sTableName;
                    // StaticHelpers parses the table name and key columns out of the CREATE text.
                    // The column definitions it also returns are discarded here.
                    oResult = StaticHelpers.GetPrimaryKeysFromCreateTableStmt(sCreateStmt, out sTableName, out aPKCols, out aColDefs);
                    if (oResult.HasFailed)
                    {
                        break;
                    }
                    m_htMetaDataTableInfo.Add(sTableName, aPKCols);
                    m_aMetaDataTableNames.Add(sTableName);
                }
            }
            return oResult;
        }
        /// <summary>
        /// Imports one family's metadata files, one table at a time. Failing to read a file becomes
        /// code 8, which is logged and skipped, so the family's other files are still imported. Any
        /// other failure stops the family.
        /// </summary>
        private Result ProcessMDXmlFiles(string sLocal, string sDataPath, string sProdFamily, CDBProvider oProvider, IStatusInformer oStatusReporter, bool bForceFullColumnCheck)
        {
            Result oResult = Result.Success;
            if (oResult.IsSuccess)
            {
                StaticHelpers.LogIt("Success: Attempting updating of METADATA for ProdFamily " + sProdFamily, "", oProvider);
            }
            if (oResult.IsSuccess)
            {
                string sDescription;
                DataSet oMDDataSet;

                foreach (string sMetaDataTableName in m_aMetaDataTableNames)
                {
                    // Six tables are left out of the per-family import: the log table, the
                    // pending-modifications table, the lock-state table DBINPROCESSSTATE, and
                    // DBENUMCOLL, DBENUM and SYSTEMLICENSE. ImportEnumerations loads the last
                    // three once from the export folder.
                    if (!(sMetaDataTableName.CompareTo("DBLOG") == 0 || sMetaDataTableName.CompareTo("DBPENDINGMODIFICATIONS") == 0 || sMetaDataTableName.CompareTo("DBINPROCESSSTATE") == 0 || sMetaDataTableName.CompareTo("DBENUMCOLL") == 0 || sMetaDataTableName.CompareTo("DBENUM") == 0 || sMetaDataTableName.CompareTo("SYSTEMLICENSE") == 0))
                    {
                        sDescription = sMetaDataTableName;
                      
                        // Only the status text depends on the table. Listed tables get a ':'
                        // label. Any other table keeps its raw name, so the family and table names
                        // run together in the message.
                        switch (sMetaDataTableName)
                        {
                            case "DBTABLE":
                                sDescription = ":Tables";
                                break;
                            case "DBCOLUMN":
                                sDescription = ":Columns";
                                break;
                            case "DBCONSTRAINT":
                                sDescription = ":Constraints";
                                break;
                            case "DBINDEX":
                                sDescription = ":Indexes";
                                break;
                            case "DBCOLUMNCONSTRAINTLINK":
                                sDescription = ":ConstraintLinkage";
                                break;
                            case "DBCOLUMNINDEXLINK":
                                sDescription = ":IndexLinkage";
                                break;
                            case "DBCHECKCONSTRAINT":
                                sDescription = ":CheckConstraints";
                                break;
                            case "PRODUCTFAMILY":
                                sDescription = ":ProductFamily";
                                break;
                            default:
                                break;
                        }
                        // oStatusReporter is used here without a null check, so callers of this
                        // path must supply a real informer.
                        oStatusReporter.SetStatusInformation("Importing " + sProdFamily + sDescription);
                        oMDDataSet = null;
                        oResult = GrabMetaDataDataFromFile(sLocal,sMetaDataTableName, sProdFamily, out oMDDataSet);
                        if (oResult.HasFailed)
                        {
                            // Any read failure is recast as code 8 with a WARNING text. The check
                            // after the table then turns it into a logged skip instead of a stop.
                            oResult = new Result(8, ResultSeverity.Error, "WARNING: Failed to get file(s). "+oResult[0].Description);
                        }

                        if (oResult.IsSuccess && oMDDataSet != null && oMDDataSet.Tables.Count > 0)
                        {
                            // Keys are passed as null, so PopulateMDTablesWithData takes them from
                            // m_htMetaDataTableInfo for this table name.
                            oResult = CopyMDXmlRecordsIntoDatabase("MetaData", sMetaDataTableName, null, oMDDataSet, oProvider, bForceFullColumnCheck);
                        }

                    }
                    // Code 8 is logged and reset here for each table, so only other failures reach
                    // the break and end the family's import.
                    if (oResult.Code == 8)
                    {
                        StaticHelpers.LogIt(oResult[0].Description, "", oProvider);
                        oResult = Result.Success;
                    }
                    if (oResult.HasFailed)
                    {
                        break;
                    }
                }

            }
            if (oResult.IsSuccess)
            {
                StaticHelpers.LogIt("Success: Updating METADATA for ProdFamily " + sProdFamily, "", oProvider);
            }
            else
            {
                // Second catch for code 8, for a result that reaches the end of the method. Any
                // other failure is logged with the family name and returned, which makes
                // UpdateMDTablesAndImportMDData stop its family loop.
                if (oResult.Code == 8)
                {
                    StaticHelpers.LogIt(oResult[0].Description, "", oProvider);
                    oResult = Result.Success;
                }
                else
                {
                    StaticHelpers.LogIt(oResult[0].Description + ": during updating of METADATA for ProdFamily " + sProdFamily, "", oProvider);
                }
            }

            return oResult;
        }
        /// <summary>
        /// Each step marks rows still referenced as IMPORTED_VALIDATED and deletes the rest. Order
        /// matters: constraints go before their links, and indexes before theirs. A REFCOLUMNKEY of
        /// 1 counts as valid, and so does none (the links of primary and unique keys).
        /// </summary>
        private Result RemoveOrphanedRecords(CDBProvider oProvider) 
        {
            Result oResult = Result.Success;

            //Constraints
            string sValidate = "UPDATE METADATA.DBCONSTRAINT SET ADDBY = 'IMPORTED_VALIDATED' WHERE CONSTRAINTKEY IN (SELECT CONSTRAINTKEY FROM METADATA.DBCOLUMNCONSTRAINTLINK)";
            // Rows validated in an earlier run already carry IMPORTED_VALIDATED and match again. A
            // row whose ADDBY is NULL satisfies neither LIKE nor NOT LIKE in SQL, so this purge
            // keeps it.
            string sPurge = "DELETE METADATA.DBCONSTRAINT WHERE ADDBY NOT LIKE 'IMPORTED_VALIDATED'";
            if (oResult.IsSuccess)
            {
                // Every step in this method passes true as the third argument to ExecuteANonQuery,
                // and a failed step stops all later ones.
                oResult = StaticHelpers.ExecuteANonQuery(sValidate, oProvider, true);
            }
            if (oResult.IsSuccess)
            {
                oResult = StaticHelpers.ExecuteANonQuery(sPurge, oProvider, true);
            }

            //Constraint Columns linkage (REMOVE ORPHANED RECORDS)
            sValidate = "UPDATE METADATA.DBCOLUMNCONSTRAINTLINK SET ADDBY = 'IMPORTED_VALIDATED' WHERE CONSTRAINTKEY IN (SELECT CONSTRAINTKEY FROM METADATA.DBCONSTRAINT) AND COLUMNKEY IN (SELECT COLUMNKEY FROM METADATA.DBCOLUMN) AND (REFCOLUMNKEY IN (SELECT COLUMNKEY FROM METADATA.DBCOLUMN) OR REFCOLUMNKEY = 1 OR REFCOLUMNKEY IS NULL)";
            // This runs after the constraint purge, so links whose constraint was just deleted
            // fail validation here and are removed in the same pass.
            sPurge = "DELETE METADATA.DBCOLUMNCONSTRAINTLINK WHERE ADDBY NOT LIKE 'IMPORTED_VALIDATED'";
            if (oResult.IsSuccess)
            {
                oResult = StaticHelpers.ExecuteANonQuery(sValidate, oProvider, true);
            }
            if (oResult.IsSuccess)
            {
                oResult = StaticHelpers.ExecuteANonQuery(sPurge, oProvider, true);
            }
            //Indexes
            sValidate = "UPDATE METADATA.DBINDEX SET ADDBY = 'IMPORTED_VALIDATED' WHERE INDEXKEY IN (SELECT INDEXKEY FROM METADATA.DBCOLUMNINDEXLINK)";
            // An index is kept if any index link names it. A link whose column is gone is removed
            // only in the next step, so its index survives this pass.
            sPurge = "DELETE METADATA.DBINDEX WHERE ADDBY NOT LIKE 'IMPORTED_VALIDATED'";
            if (oResult.IsSuccess)
            {
                oResult = StaticHelpers.ExecuteANonQuery(sValidate, oProvider, true);
            }
            if (oResult.IsSuccess)
            {
                oResult = StaticHelpers.ExecuteANonQuery(sPurge, oProvider, true);
            }

            //Index Columns Linkage (REMOVE ORPHANED RECORDS)
            sValidate = "UPDATE METADATA.DBCOLUMNINDEXLINK SET ADDBY = 'IMPORTED_VALIDATED' WHERE INDEXKEY IN (SELECT INDEXKEY FROM METADATA.DBINDEX) AND COLUMNKEY IN (SELECT COLUMNKEY FROM METADATA.DBCOLUMN)";
            // This runs after the index purge, so links to indexes removed above are dropped now.
            sPurge = "DELETE METADATA.DBCOLUMNINDEXLINK WHERE ADDBY NOT LIKE 'IMPORTED_VALIDATED'";
            if (oResult.IsSuccess)
            {
                oResult = StaticHelpers.ExecuteANonQuery(sValidate, oProvider, true);
            }
            if (oResult.IsSuccess)
            {
                oResult = StaticHelpers.ExecuteANonQuery(sPurge, oProvider, true);
            }
            //Check Constraints
            sValidate = "UPDATE METADATA.DBCHECKCONSTRAINT SET ADDBY = 'IMPORTED_VALIDATED' WHERE COLUMNKEY IN (SELECT COLUMNKEY FROM METADATA.DBCOLUMN) OR TABLEKEY IN (SELECT TABLEKEY FROM METADATA.DBTABLE) ";
            // Unlike the steps above, a check constraint is kept when either its column or its
            // table still exists.
            sPurge = "DELETE METADATA.DBCHECKCONSTRAINT WHERE ADDBY NOT LIKE 'IMPORTED_VALIDATED'";
            if (oResult.IsSuccess)
            {
                oResult = StaticHelpers.ExecuteANonQuery(sValidate, oProvider, true);
            }
            if (oResult.IsSuccess)
            {
                oResult = StaticHelpers.ExecuteANonQuery(sPurge, oProvider, true);
            }


            //Product families flagged for deletion that no longer own any tables
            sPurge = "DELETE METADATA.PRODUCTFAMILY WHERE METADATA.PRODUCTFAMILY.PRODFAMILYKEY < 1000000 AND METADATA.PRODUCTFAMILY.PRODFAMILYKEY <> 1 AND METADATA.PRODUCTFAMILY.ADDBY LIKE 'TODELETE' AND NOT EXISTS(SELECT 1 PRODFAMILYKEY FROM METADATA.DBTABLE tab WHERE METADATA.PRODUCTFAMILY.prodfamilykey=tab.prodfamilykey)";
            // The purge is limited to keys below 1000000 and excludes key 1. A flagged family that
            // still owns any DBTABLE row stays.
            if (oResult.IsSuccess)
            {
                oResult = StaticHelpers.ExecuteANonQuery(sPurge, oProvider, true);
            }
            return oResult;
        }


        /// <summary>
        /// Variant of PopulateTablesWithData that reads all existing target rows in one query,
        /// joined to METADATA.TEMP_KEYS built from the incoming keys. It matches rows in memory
        /// with DataTable.Select instead of running one query per row. New and changed rows are
        /// collected in oResetDataSet, a schema clone of the fetched data. Row errors are logged,
        /// and more than 99 caught row exceptions end the import with a fatal result.
        /// </summary>
        private Result PopulateTablesWithDataUnTested(DataSet oInDataSet, string sOwner, string sTableName, ArrayList oPKs, CDBProvider oInstallProvider)
        {
            Result oResult = Result.Success;

            try
            {
                int iErrorCountForReporting = 0;
                string sWhere = "";
                int iCounter = 0;

                bool bResetRecord = true;
                bool bModifyingAccessControl = false;
                // CORE_LICENSE.LICENSE is matched on LICENSENAME plus LICENSETYPE instead of the
                // metadata keys, and bResetRecord false is passed to
                // ConstructUpdateAndInsertCommands. bModifyingAccessControl then governs the
                // LICENSEKEY handling below.
                if ((sOwner.ToUpper().CompareTo("CORE_LICENSE") == 0) && (sTableName.ToUpper().CompareTo("LICENSE") == 0))
                {
                    bModifyingAccessControl = true;
                    oPKs = new ArrayList(1);
                    oPKs.Add("LICENSENAME");
                    oPKs.Add("LICENSETYPE");
                    bResetRecord = false;
                }

                // Builds a filter template with numbered slots and quotes string keys. With
                // TABLEKEY (integer) and NAME (string) the template is "TABLEKEY={0} AND
                // NAME='{1}'". A key column missing from the incoming table throws here.
                foreach (string sKey in oPKs)
                {
                    bool bIsString = oInDataSet.Tables[0].Columns[sKey].DataType.ToString().StartsWith("System.String");

                    if (iCounter == 0)
                    {
                        if (bIsString)
                        {
                            sWhere = sKey + "='{" + iCounter.ToString() + "}'";
                        }
                        else
                        {
                            sWhere = sKey + "={" + iCounter.ToString() + "}";
                        }
                    }
                    else
                    {
                        if (bIsString)
                        {
                            sWhere = sWhere + " AND " + sKey + "='{" + iCounter.ToString() + "}'";
                        }
                        else
                        {
                            sWhere = sWhere + " AND " + sKey + "={" + iCounter.ToString() + "}";
                        }
                    }
                    iCounter++;

                }

                // Creates and fills METADATA.TEMP_KEYS and returns an inner join clause on it. If
                // it returns an empty string, the select below reads the whole target table.
                string sWhereClause = GetWhereCriteria(oInstallProvider, oInDataSet, sOwner.Replace(".", "_") + "." + sTableName, oPKs);
                
                IDataEngine oDataEngine = null;
                oResult = DataFactory.GetInstance().GetEngine(oInstallProvider, ref oDataEngine);

                IDbCommand oInsert = null; IDbCommand oUpdate = null; //This is just to make the BuildUpdateInsert method smaller - we would still have to assign to the oDataEngine (per below).
                // Insert and update commands are built for the target table and key list and
                // attached to the engine, which uses them when the collected rows are written.
                oResult += oInstallProvider.ConstructUpdateAndInsertCommands(sOwner.Replace(".", "_"), sTableName, oPKs, bResetRecord, ref oInsert, ref oUpdate);
                oDataEngine.InsertCommand = oInsert;
                oDataEngine.UpdateCommand = oUpdate;

                if (oResult.IsSuccess)
                {
                    // The incoming SYSTEMLICENSE column is removed before any comparison or copy,
                    // so it is neither compared nor written.
                    RemoveInternalColumns(oInDataSet, "SYSTEMLICENSE");

                    DataSet oCoreDataSet = new DataSet();
                    oResult = oDataEngine.SetSelectCommand(new DBStmtAndAll("Select * from " + sOwner.Replace(".", "_") + "." + sTableName + sWhereClause));
                    oResult = oDataEngine.Fill(ref oCoreDataSet, sTableName);

                    // Clone copies only the schema, so the reset set starts empty and receives
                    // only the rows that need writing.
                    DataSet oResetDataSet = oCoreDataSet.Clone();

                    foreach (DataRow oMetaDataRow in oInDataSet.Tables[0].Rows)
                    {
                        string sFindPrimaryKeys = "";
                        bool bNeedsToBeReset = false;
                        bool bNewRecord = false;
                        iCounter = 0;
                        foreach (string sPrime in oPKs)
                        {
                            // An empty key value is replaced by a single space, both in the filter
                            // and in the incoming row itself, so an insert stores the same space
                            // the filter searches for. Slots are filled by String.Replace per
                            // index: {0} gets the first key's value and {1} the second.
                            string sValue = oMetaDataRow[sPrime].ToString();
                            if (sValue.Length == 0)
                            {
                                sValue = " ";
                                oMetaDataRow[sPrime] = " ";
                            }

                            if (iCounter == 0)
                            {
                                sFindPrimaryKeys = sWhere.Replace("{" + iCounter + "}", sValue);
                            }
                            else
                            {
                                sFindPrimaryKeys = sFindPrimaryKeys.Replace("{" + iCounter + "}", sValue);
                            }
                            iCounter++;
                        }

                        DataRow[] oFoundRecords = new DataRow[0];
                        if(oCoreDataSet.Tables.Count > 0)
                        { 
                            oFoundRecords = oCoreDataSet.Tables[0].Select(sFindPrimaryKeys); //"TABLEKEY=1 AND CONTROLTYPE=1;
                        }
                        DataRow oDataRow = null;

                        try
                        {
                            if (oFoundRecords.Length == 0)
                            {
                                // No stored row matched, so a new row is built column by column
                                // from the incoming row, with ADDBY forced to 'IMPORTED'. Every
                                // incoming column has to exist in the target table, because
                                // assigning an unknown column throws and lands in the row's catch.
                                oDataRow = oResetDataSet.Tables[0].NewRow();
                                foreach (DataColumn oDBXMLColumn in oInDataSet.Tables[0].Columns)
                                {
                                    object oValue = null;
                                    if (oDBXMLColumn.ColumnName.ToUpper().CompareTo("ADDBY") == 0)
                                    {
                                        oDataRow["ADDBY"] = "IMPORTED";
                                    }
                                    else
                                    {
                                        oValue = oMetaDataRow[oDBXMLColumn.ColumnName];
                                        if (oInstallProvider.PlatformVendor == PlatformVendor.Oracle)
                                        {
                                            if (bModifyingAccessControl && (oDBXMLColumn.ColumnName.ToUpper().CompareTo("LICENSEKEY") == 0))
                                            {
                                                // Oracle only: LICENSEKEY is not copied. The code
                                                // reads the highest stored key, advances
                                                // CORE_LICENSE.ZEQ_LICENSE until its value is no
                                                // longer below that maximum, then takes one more
                                                // value. With a maximum of 40 and the sequence about
                                                // to yield 37, it draws 37, 38, 39 and 40, stops,
                                                // and assigns 41.
                                                DBStmtAndAll oSQL = new DBStmtAndAll("select max(licensekey) from core_license.license");
                                                object oMaxKey = null;
                                                object oSequenceNext = oInstallProvider.DBType._DBNull;
                                                object oSequenceNext2 = 0;
                                                //pull the largest value from here.
                                                oDataEngine.ExecuteScalar(oSQL, ref oMaxKey);

                                                //pull the next value in the sequence
                                                oSQL = new DBStmtAndAll("SELECT CORE_LICENSE.ZEQ_LICENSE.NEXTVAl FROM DUAL");
                                                oDataEngine.ExecuteScalar(oSQL, ref oSequenceNext);

                                                while (oInstallProvider.GetInt(oSequenceNext) < oInstallProvider.GetInt(oMaxKey))
                                                {
                                                    oDataEngine.ExecuteScalar(oSQL, ref oSequenceNext);
                                                }
                                                oDataEngine.ExecuteScalar(oSQL, ref oSequenceNext2);

                                                //assuming that LicenseKey needs to match AC licensekey
                                                oDataRow[oDBXMLColumn.ColumnName] = oSequenceNext2;

                                            }
                                            //Empties (Char fields) don't come out of the database as " "  they come out as NULL or EMPTY, neither of which are what they went in as.  comparing what is in the database to what is in the DataSet will always fail before this point.
                                            else if ((oValue != DBNull.Value) && ((oDBXMLColumn.DataType.IsAnsiClass)) && (oValue.ToString().Length == 0))
                                            {
                                                // Writes the single space that the update path later
                                                // treats as equal to an incoming empty value, so the
                                                // row is not rewritten on the next import.
                                                oDataRow[oDBXMLColumn.ColumnName] = " ";
                                            }
                                            else
                                            {
                                                oDataRow[oDBXMLColumn.ColumnName] = oValue;
                                            }
                                        }
                                        else
                                        {
                                            oDataRow[oDBXMLColumn.ColumnName] = oValue;
                                        }
                                    }
                                }
                                oResetDataSet.Tables[0].Rows.Add(oDataRow);
                                bNewRecord=true;
                            }
                            else
                            {
                                // Existing row: each incoming column is compared by its text form.
                                // ADDBY and MODBY are set to 'IMPORTED' without comparison, and
                                // LICENSEKEY keeps its stored value for the license table.
                                oDataRow = oFoundRecords[0];

                                foreach (DataColumn oDBXMLColumn in oInDataSet.Tables[0].Columns)
                                {
                                    try
                                    {
                                        if (oDBXMLColumn.ColumnName.ToUpper().CompareTo("ADDBY") == 0)
                                        {
                                            oDataRow["ADDBY"] = "IMPORTED";
                                        }
                                        else if (oDBXMLColumn.ColumnName.ToUpper().CompareTo("MODBY") == 0)
                                        {
                                            oDataRow["MODBY"] = "IMPORTED";
                                        }
                                        else if (bModifyingAccessControl && (oDBXMLColumn.ColumnName.ToUpper().CompareTo("LICENSEKEY") == 0))
                                        {
                                            //skip it
                                        }
                                        else
                                        {
                                            object oValue = oDataRow[oDBXMLColumn.ColumnName];
                                            object oValueNew = oMetaDataRow[oDBXMLColumn.ColumnName];
                                            // Comparing text makes DBNull equal to an empty string
                                            // and 5 equal to '5'. Only differences that show in
                                            // ToString mark the row for update.
                                            if (oValueNew.ToString().CompareTo(oValue.ToString()) != 0) //If null then ToString returns "" which won't compare to null. && oValue != null
                                            {
                                                // On Oracle, incoming empty text and a stored single
                                                // space count as the same value and do not mark the
                                                // row.
                                                if ((oInstallProvider.PlatformVendor == PlatformVendor.Oracle) && ((oDBXMLColumn.DataType.IsAnsiClass)) && 
                                                    (oValueNew != DBNull.Value) && (oValueNew.ToString().Length == 0) && 
                                                    (oDataRow[oDBXMLColumn.ColumnName] != DBNull.Value) && (oDataRow[oDBXMLColumn.ColumnName].ToString().CompareTo(" ") == 0))
                                                {
                                                    //this is already the correct value in the database, no need to change it.
                                                }
                                                else
                                                {
                                                    // Any other difference marks the row. On Oracle an
                                                    // incoming empty value is stored as a space, the
                                                    // same rule used for new rows.
                                                    bNeedsToBeReset = true;
                                                    if (oInstallProvider.PlatformVendor == PlatformVendor.Oracle)
                                                    {
                                                        if ((oValueNew != DBNull.Value) && ((oDBXMLColumn.DataType.IsAnsiClass)) && (oValueNew.ToString().Length == 0))
                                                        {
                                                            oDataRow[oDBXMLColumn.ColumnName] = " ";
                                                        }
                                                        else
                                                        {
                                                            oDataRow[oDBXMLColumn.ColumnName] = oValueNew;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        oDataRow[oDBXMLColumn.ColumnName] = oValueNew;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        oResult += new Result(1, ResultSeverity.Error, ex);
                                    }
                                }
                                // The found row's values are copied into the reset set and
                                // accepted, so they count as the row's original values. The row is
                                // then flagged Modified so the engine applies the update command,
                                // not an insert. Setting ADDBY and MODBY alone does not set
                                // bNeedsToBeReset.
                                oDataRow = oResetDataSet.Tables[0].Rows.Add(oDataRow.ItemArray);
                                oDataRow.AcceptChanges();
                                oDataRow.SetModified();
                            }

                            // The set is written when a value changed or the row is new.
                            // oResetDataSet keeps accumulating rows, and one more write follows
                            // after the loop.
                            if (bNeedsToBeReset || bNewRecord)
                            {
                                oResult += WriteInATransaction(oDataEngine, ref oResetDataSet, sTableName);
                            }
                            else if(!sTableName.EndsWith("LINK")) //In the case of the linkage tables, there will probably be an error "ORA-02291: integrity constraint" because (for instance) in the DBCOLUMNINDEXLINK, the referenced change constraint may not exist in the import table, BUT, it MIGHT exist, BECAUSE there is no delete mechanism for removing items from the table.
                            {
                                // An unchanged row in a table whose name does not end in LINK adds
                                // result 31021 to the outcome instead of a write.
                                oResult += new Result(31021, ResultSeverity.Error, "An erroneous SPACE was supplied for a CHAR VALUE where a NULL value may have been more appropriate, statement generation was skipped.", string.Empty, true);
                            }
                        }
                        catch (Exception ex)
                        {
                            oResult += new Result(1, ResultSeverity.Error, ex);

                            iErrorCountForReporting++;
                            // The hundredth caught row exception (a count above 99) ends the
                            // import. A fatal result is added, LogIt is retried until it stops
                            // throwing, and the method returns at once without the final write.
                            if (iErrorCountForReporting > 99)
                            {
                                oResult += new Result(this, 1, ResultSeverity.FatalError, "Over 100 errors trying to import data. Check log in database for details.", ex);
                                bool bLogged = false;
                                while (!bLogged) 
                                {
                                    try
                                    {
                                        StaticHelpers.LogIt("Over 150 errors trying to import data from product family: " + sOwner + "; on table: " + sTableName + ".", "", oInstallProvider);
                                        bLogged = true;
                                    }
                                    catch 
                                    {
                                    }
                                }

                                return oResult;
                            }
                            if (ex.Message.ToUpper().IndexOf("KEY VIOLATION") > -1)
                            {
                                //If we are trying to add a key that is already there - just skip that add statement. (we can't insert a key that already exists, right?)
                            }
                            else
                            {
                                // For the log, the command matching the row's state is chosen:
                                // insert for a new row, update for a changed one, select
                                // otherwise. Its text is listed with its non-null parameters as
                                // 'p1=value, p2=value, '. Null parameters are skipped but still
                                // counted, so the numbers follow parameter position.
                                IDbCommand oSQLCommand = null;
                                string sSQLParameters = null;
                                if (bNewRecord)
                                {
                                    oSQLCommand = oDataEngine.InsertCommand;
                                }
                                else if (bNeedsToBeReset)
                                {
                                    oSQLCommand = oDataEngine.UpdateCommand;
                                }
                                else
                                {
                                    oSQLCommand = oDataEngine.SelectCommand;
                                }
                                if (oSQLCommand != null)
                                {
                                    sSQLParameters = oSQLCommand.CommandText + "; ";
                                    int iIndex = 0;
                                    foreach (IDataParameter oParm in oSQLCommand.Parameters)
                                    {
                                        iIndex++;
                                        if (oParm.Value != null && oParm.Value != DBNull.Value)
                                        {
                                            sSQLParameters += "p" + iIndex.ToString() + "=" + oParm.Value.ToString() + ", ";
                                        }
                                    }
                                }
                                else
                                {
                                    sSQLParameters = "Unable to retreive the details of the SQL command.";
                                }

                                //Handle specific table exceptions
                                if(sTableName.CompareTo("DBCOLUMNCONSTRAINTLINK") == 0)
                                {
                                    // For DBCOLUMNCONSTRAINTLINK, a foreign-key failure reported
                                    // in the Oracle or SQL Server wording is logged as a warning.
                                    // continue then moves on to the next incoming row.
                                    if(ex.Message.ToUpper().IndexOf("ORA-02291")>-1 || ex.Message.ToUpper().IndexOf("STATEMENT CONFLICTED WITH COLUMN FOREIGN KEY CONSTRAINT")>-1)
                                    {
                                        string sMessage = "";
                                        if (bNeedsToBeReset)
                                        {
                                           sMessage = "Warning: Failed to update on "+sTableName+" Where "+sWhere+"; Likely referenced table is not ready for deployment.";
                                        }
                                        else
                                        {
                                           sMessage = "Warning: Failed to insert on "+sTableName+" Where "+sWhere+"; Likely referenced table is not ready for deployment.";
                                        }
                                        StaticHelpers.LogIt(sMessage, " ", oInstallProvider);
                                        continue; //Just continue with the next record.
                                    }
                                }
                                // Any other error is logged with the command text and parameter
                                // values, and the loop continues.
                                StaticHelpers.LogIt(ex.Message, sSQLParameters, oInstallProvider);
                            }
                        }
                    }
                    // One more write after the loop, on the whole collected set.
                    if (oResetDataSet.Tables.Count > 0)
                    {
                        oResult += WriteInATransaction(oDataEngine, ref oResetDataSet, sTableName);
                    }
                }

                // On success one line is logged. Otherwise the description of the first contained
                // result is logged.
                if (oResult.IsSuccess)
                {
                    StaticHelpers.LogIt("Success: Updating " + sOwner + "." + sTableName, "", oInstallProvider);
                }
                else
                {
                    StaticHelpers.LogIt(oResult[0].Description, "", oInstallProvider);
                }
            }
            catch (Exception ex)
            {
                // Any exception that escapes the per-row handling, such as a missing key column in
                // the template loop, is logged in full and returned as a -1 error.
                string sDescription = "An unhandled exception has occurred while attempting to import " + sOwner + "." + sTableName + ".";
                oResult = LogUnhandledException(ex, oInstallProvider, sDescription);
            }
            return oResult;
        }
        /// <summary>
        /// Builds a -1 error result that carries ex. It logs a multi-line text with the exception's
        /// type, message, stack trace, source and target method name.
        /// </summary>
        private Result LogUnhandledException(Exception ex, CDBProvider Provider, string Description)
        {
            Result oOverallResult = new Result(-1L, ResultSeverity.Error, Description, ex);
            string strMessage = Description + "\r\n"
                          + "Exception Type: " + ex.GetType().Name + "\r\n"
                          + "Exception Message: " + ex.Message + "\r\n"
                          + "Exception Stack Trace: " + ex.StackTrace + "\r\n"
                          + "Exception Source: " + ex.Source + "\r\n"
                          + "Exception Method: " + ex.TargetSite.Name;

            StaticHelpers.LogIt(strMessage, "", Provider);

            return oOverallResult;
        }

        /// <summary>
        /// Import path used for non-METADATA tables. It builds the key filter template; then, for
        /// each incoming row, it selects the stored row by key, inserts it if none exists or
        /// updates the changed columns, and writes that row in its own transaction. Row failures
        /// are logged and counted, and above 99 caught exceptions the method stops with a fatal
        /// result.
        /// </summary>
        private Result PopulateTablesWithData(DataSet oInDataSet, string sOwner, string sTableName, ArrayList oPKs, CDBProvider oInstallProvider)
        {
            Result oResult = Result.Success;

            int iErrorCountForReporting = 0;
            string sWhere = "";
            int iCounter = 0;

            bool bResetRecord = true;
            bool bModifyingAccessControl = false;
            // CORE_LICENSE.LICENSE is matched on LICENSENAME and LICENSETYPE. bResetRecord false
            // goes to ConstructUpdateAndInsertCommands, and the stored LICENSEKEY is kept on
            // updates.
            if ((sOwner.ToUpper().CompareTo("CORE_LICENSE") == 0) && (sTableName.ToUpper().CompareTo("LICENSE") == 0))
            {
                bModifyingAccessControl = true;
                oPKs = new ArrayList(1);
                oPKs.Add("LICENSENAME");
                oPKs.Add("LICENSETYPE");
                bResetRecord = false;
            }
            // Template example: keys ENUMCOLLKEY (number) and CODE (string) give "ENUMCOLLKEY={0}
            // AND CODE='{1}'". Key names are used as SQL column names, so they must match the
            // target table's columns.
            foreach (string sKey in oPKs)
            {
                bool bIsString = oInDataSet.Tables[0].Columns[sKey].DataType.ToString().StartsWith("System.String");

                if (iCounter == 0)
                {
                    if (bIsString)
                    {
                        sWhere = sKey + "='{" + iCounter.ToString() + "}'";
                    }
                    else
                    {
                        sWhere = sKey + "={" + iCounter.ToString() + "}";
                    }
                }
                else
                {
                    if (bIsString)
                    {
                        sWhere = sWhere + " AND " + sKey + "='{" + iCounter.ToString() + "}'";
                    }
                    else
                    {
                        sWhere = sWhere + " AND " + sKey + "={" + iCounter.ToString() + "}";
                    }
                }
                iCounter++;

            }

            IDataEngine oDataEngine = null;
            oResult = DataFactory.GetInstance().GetEngine(oInstallProvider, ref oDataEngine);

            IDbCommand oInsert = null; IDbCommand oUpdate = null; //This is just to make the BuildUpdateInsert method smaller - we would still have to assign to the oDataEngine (per below).
            oResult += oInstallProvider.ConstructUpdateAndInsertCommands(sOwner.Replace(".", "_"), sTableName, oPKs, bResetRecord, ref oInsert, ref oUpdate);
            oDataEngine.InsertCommand = oInsert;
            oDataEngine.UpdateCommand = oUpdate;

            // If the engine or the commands could not be prepared, nothing is imported or logged,
            // and that failure is returned.
            if (oResult.IsSuccess)
            {
                RemoveInternalColumns(oInDataSet, "SYSTEMLICENSE");

                foreach (DataRow oMetaDataRow in oInDataSet.Tables[0].Rows)
                {
                    string sFindPrimaryKeys = "";
                    bool bNeedsToBeReset = false;
                    bool bNewRecord = false;
                    iCounter = 0;
                    foreach (string sPrime in oPKs)
                    {
                        // Same empty-key rule as the other import methods: '' becomes ' ' in both
                        // the filter and the incoming row.
                        string sValue = oMetaDataRow[sPrime].ToString();
                        if (sValue.Length == 0)
                        {
                            sValue = " ";
                            oMetaDataRow[sPrime] = " ";
                        }

                        if (iCounter == 0)
                        {
                            sFindPrimaryKeys = sWhere.Replace("{" + iCounter + "}", sValue);
                        }
                        else
                        {
                            sFindPrimaryKeys = sFindPrimaryKeys.Replace("{" + iCounter + "}", sValue);
                        }
                        iCounter++;
                    }

                    DataSet oCoreDataSet = new DataSet();
                    // Each incoming row costs one SELECT by key, for example 'Select * from
                    // CORE_X.T Where TABLEKEY=12'. Zero rows back means the row is new.
                    oDataEngine.SetSelectCommand(new DBStmtAndAll("Select * from " + sOwner.Replace(".", "_") + "." + sTableName + " Where " + sFindPrimaryKeys));
                    oDataEngine.Fill(ref oCoreDataSet, sTableName);
                    
                    DataRow oDataRow = null;

                    try
                    {
                        if (oCoreDataSet.Tables[0].Rows.Count == 0)
                        {
                            // New rows are built on the fetched table itself, so that table's
                            // schema decides which incoming columns can be assigned.
                            oDataRow = oCoreDataSet.Tables[0].NewRow();
                            foreach (DataColumn oDBXMLColumn in oInDataSet.Tables[0].Columns)
                            {
                                object oValue = null;
                                if (oDBXMLColumn.ColumnName.ToUpper().CompareTo("ADDBY") == 0)
                                {
                                    oDataRow["ADDBY"] = "IMPORTED";
                                }
                                else
                                {
                                    oValue = oMetaDataRow[oDBXMLColumn.ColumnName];
                                    if (oInstallProvider.PlatformVendor == PlatformVendor.Oracle)
                                    {
                                        if (bModifyingAccessControl && (oDBXMLColumn.ColumnName.ToUpper().CompareTo("LICENSEKEY") == 0))
                                        {
                                            DBStmtAndAll oSQL = new DBStmtAndAll("select max(licensekey) from core_license.license");
                                            object oMaxKey = null;
                                            object oSequenceNext = oInstallProvider.DBType._DBNull;
                                            object oSequenceNext2 = 0;
                                            //pull the largest value from here.
                                            oDataEngine.ExecuteScalar(oSQL, ref oMaxKey);

                                            //pull the next value in the sequence
                                            oSQL = new DBStmtAndAll("SELECT CORE_LICENSE.ZEQ_LICENSE.NEXTVAl FROM DUAL");
                                            oDataEngine.ExecuteScalar(oSQL, ref oSequenceNext);

                                            while (oInstallProvider.GetInt(oSequenceNext) < oInstallProvider.GetInt(oMaxKey))
                                            {
                                                oDataEngine.ExecuteScalar(oSQL, ref oSequenceNext);
                                            }
                                            oDataEngine.ExecuteScalar(oSQL, ref oSequenceNext2);

                                            //assuming that LicenseKey needs to match AC licensekey
                                            oDataRow[oDBXMLColumn.ColumnName] = oSequenceNext2;

                                        }
                                        //Empties (Char fields) don't come out of the database as " "  they come out as NULL or EMPTY, neither of which are what they went in as.  comparing what is in the database to what is in the DataSet will always fail before this point.
                                        else if ((oValue != DBNull.Value) && ((oDBXMLColumn.DataType.IsAnsiClass)) && (oValue.ToString().Length == 0))
                                        {
                                            oDataRow[oDBXMLColumn.ColumnName] = " ";
                                        }
                                        else
                                        {
                                            oDataRow[oDBXMLColumn.ColumnName] = oValue;
                                        }
                                    }
                                    else
                                    {
                                        oDataRow[oDBXMLColumn.ColumnName] = oValue;
                                    }
                                }
                            }
                            // Rows added here are in Added state, which the engine writes with the
                            // insert command.
                            oCoreDataSet.Tables[0].Rows.Add(oDataRow);
                            bNewRecord = true;
                        }
                        else
                        {
                            // Only the first matching row is used.
                            oDataRow = oCoreDataSet.Tables[0].Rows[0];

                            foreach (DataColumn oDBXMLColumn in oInDataSet.Tables[0].Columns)
                            {
                                try
                                {
                                    if (oDBXMLColumn.ColumnName.ToUpper().CompareTo("ADDBY") == 0)
                                    {
                                        oDataRow["ADDBY"] = "IMPORTED";
                                    }
                                    else if (oDBXMLColumn.ColumnName.ToUpper().CompareTo("MODBY") == 0)
                                    {
                                        oDataRow["MODBY"] = "IMPORTED";
                                    }
                                    else if (bModifyingAccessControl && (oDBXMLColumn.ColumnName.ToUpper().CompareTo("LICENSEKEY") == 0))
                                    {
                                        //skip it
                                    }
                                    else
                                    {
                                        object oValue = oDataRow[oDBXMLColumn.ColumnName];
                                        object oValueNew = oMetaDataRow[oDBXMLColumn.ColumnName];
                                        if (oValueNew.ToString().CompareTo(oValue.ToString()) != 0) //If null then ToString returns "" which won't compare to null. && oValue != null
                                        {
                                            if ((oInstallProvider.PlatformVendor == PlatformVendor.Oracle) && ((oDBXMLColumn.DataType.IsAnsiClass)) && 
                                                (oValueNew != DBNull.Value) && (oValueNew.ToString().Length == 0) && 
                                                (oDataRow[oDBXMLColumn.ColumnName] != DBNull.Value) && (oDataRow[oDBXMLColumn.ColumnName].ToString().CompareTo(" ") == 0))
                                            {
                                                //this is already the correct value in the database, no need to change it.
                                            }
                                            else
                                            {
                                                bNeedsToBeReset = true;
                                                if (oInstallProvider.PlatformVendor == PlatformVendor.Oracle)
                                                {
                                                    if ((oValueNew != DBNull.Value) && ((oDBXMLColumn.DataType.IsAnsiClass)) && (oValueNew.ToString().Length == 0))
                                                    {
                                                        oDataRow[oDBXMLColumn.ColumnName] = " ";
                                                    }
                                                    else
                                                    {
                                                        oDataRow[oDBXMLColumn.ColumnName] = oValueNew;
                                                    }
                                                }
                                                else
                                                {
                                                    oDataRow[oDBXMLColumn.ColumnName] = oValueNew;
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    oResult += new Result(1, ResultSeverity.Error, ex);
                                }
                            }
                        }
                        // Each new or changed row is written at once in its own transaction, so
                        // earlier rows stay written if a later one fails.
                        if (bNeedsToBeReset || bNewRecord)
                        {
                            oResult += WriteInATransaction(oDataEngine, ref oCoreDataSet, sTableName);
                        }
                    }
                    catch (Exception ex)
                    {
                        oResult += new Result(1, ResultSeverity.Error, ex);

                        iErrorCountForReporting++;
                        // Same stop rule as the batched variant: after the hundredth exception the
                        // fatal result is returned and later rows are not attempted.
                        if (iErrorCountForReporting > 99)
                        {
                            oResult += new Result(this, 1, ResultSeverity.FatalError, "Over 100 errors trying to import data. Check log in database for details.", ex);
                            bool bLogged = false;
                            while (!bLogged) 
                            {
                                try
                                {
                                    StaticHelpers.LogIt("Over 150 errors trying to import data from product family: " + sOwner + "; on table: " + sTableName + ".", "", oInstallProvider);
                                    bLogged = true;
                                }
                                catch 
                                {
                                }
                            }

                            return oResult;
                        }
                        if (ex.Message.ToUpper().IndexOf("KEY VIOLATION") > -1)
                        {
                            //If we are trying to add a key that is already there - just skip that add statement. (we can't insert a key that already exists, right?)
                        }
                        else
                        {
                            IDbCommand oSQLCommand = null;
                            string sSQLParameters = null;
                            if (bNewRecord)
                            {
                                oSQLCommand = oDataEngine.InsertCommand;
                            }
                            else if (bNeedsToBeReset)
                            {
                                oSQLCommand = oDataEngine.UpdateCommand;
                            }
                            else
                            {
                                oSQLCommand = oDataEngine.SelectCommand;
                            }
                            if (oSQLCommand != null)
                            {
                                sSQLParameters = oSQLCommand.CommandText + "; ";
                                int iIndex = 0;
                                foreach (IDataParameter oParm in oSQLCommand.Parameters)
                                {
                                    iIndex++;
                                    if (oParm.Value != null && oParm.Value != DBNull.Value)
                                    {
                                        sSQLParameters += "p" + iIndex.ToString() + "=" + oParm.Value.ToString() + ", ";
                                    }
                                }
                            }
                            else
                            {
                                sSQLParameters = "Unable to retreive the details of the SQL command.";
                            }
                            // The full exception message is logged with the command text and
                            // parameter values, and the loop continues with the next row.
                            StaticHelpers.LogIt(ex.Message, sSQLParameters, oInstallProvider);
                        }
                    }
                }

                if (oResult.IsSuccess)
                {
                    StaticHelpers.LogIt("Success: Updating " + sOwner + "." + sTableName, "", oInstallProvider);
                }
                else
                {
                    StaticHelpers.LogIt(oResult[0].Description, "", oInstallProvider);
                }
            }

            return oResult;
        }

        /// <summary>
        /// Drops a named column from the first table when it is present. A null or table-less data
        /// set is left alone.
        /// </summary>
        private void RemoveInternalColumns(DataSet DataSet, string ColumnToRemove)
        {
            if (DataSet != null && DataSet.Tables.Count > 0)
            {
                if (DataSet.Tables[0].Columns.Contains(ColumnToRemove))
                {
                    DataSet.Tables[0].Columns.Remove(ColumnToRemove);
                }
            }
        }
        /**
        * Constructs an inner join on a temporary keys table, based on the primary keys of our data table.
        **/
        private string GetWhereCriteria(CDBProvider oInstallProvider, DataSet DataSet, string SourceOwnerAndTableName, ArrayList PrimaryKeys)
        {
            string strFinalCustomInnerJoinSourceOwnerAndTableName = "";

            if (DataSet.Tables.Count > 0) 
            {
                Result oResult = Result.Success;
                string sDataOwner = "METADATA";
                string sDataTable = "TEMP_KEYS";
                DataTable oTable = DataSet.Tables[0];

                // TEMP_KEYS is dropped and recreated with one column per key, so it holds only
                // this import's keys.
                CreateTempKeysTable(oInstallProvider, DataSet, PrimaryKeys);

                IDataEngine oDataEngine = null;
                oResult = DataFactory.GetInstance().GetEngine(oInstallProvider, ref oDataEngine);

                IDbCommand oInsert = null; IDbCommand oUpdate = null; //This is just to make the process more readable - we would still have to assign to the oDataEngine (per below).
                // Commands are built against METADATA.TEMP_KEYS so the engine can insert the key
                // rows below.
                oResult += oInstallProvider.ConstructUpdateAndInsertCommands(sDataOwner, sDataTable, PrimaryKeys, true, ref oInsert, ref oUpdate);
                oDataEngine.InsertCommand = oInsert;
                oDataEngine.UpdateCommand = oUpdate;

                DataSet oCoreDataSet = new DataSet();
                oDataEngine.SetSelectCommand(new DBStmtAndAll("Select * from " + sDataOwner + "." + sDataTable));
                oResult = oDataEngine.Fill(ref oCoreDataSet, sDataTable);

                // The newly created table is empty, so the branch depends on whether Fill reports
                // no data. When it does, no join is built and an empty string is returned, and the
                // caller then reads the whole target table.
                if (!oResult.IsNoDataFound)
                {
                    // Every incoming row contributes its key values. Duplicates are inserted as
                    // they come, because TEMP_KEYS has indexes but no key constraint.
                    foreach (DataRow oDataRow in oTable.Rows)
                    {
                        DataRow oCoreDataRow = oCoreDataSet.Tables[0].NewRow();
                        foreach (string sPKCol in PrimaryKeys)
                        {
                            oCoreDataRow[sPKCol] = oDataRow[sPKCol];
                        }
                        oCoreDataSet.Tables[0].Rows.Add(oCoreDataRow.ItemArray);
                    }

                    // Key rows are written in one named transaction that is committed on success
                    // and rolled back otherwise. The join clause is built either way.
                    oResult = oDataEngine.Provider.BeginTransaction("POPULATEDATA");
                    if (oResult.IsSuccess)
                    {
                        oResult = oDataEngine.ADONETUpdate(ref oCoreDataSet, sDataTable, 100);
                        if (oResult.IsSuccess)
                        {
                            oDataEngine.Provider.Commit("POPULATEDATA");
                        }
                        else
                        {
                            oDataEngine.Provider.Rollback("POPULATEDATA");
                        }
                    }
                    else
                    {
                        oDataEngine.Provider.Rollback("POPULATEDATA");
                    }
                    
                    
                    // For target CORE_X.T with keys A and B the result is " Inner Join
                    // METADATA.TEMP_KEYS On CORE_X.T.A = METADATA.TEMP_KEYS.A And CORE_X.T.B =
                    // METADATA.TEMP_KEYS.B".
                    strFinalCustomInnerJoinSourceOwnerAndTableName = " Inner Join METADATA.TEMP_KEYS On ";
                    foreach (string PK in PrimaryKeys)
                    {
                        // Each key adds 'X = Y And '. The trailing part is then cut with TrimEnd,
                        // which removes any trailing run of the characters space, 'A', 'n' and
                        // 'd', not the word as a unit.
                        strFinalCustomInnerJoinSourceOwnerAndTableName += SourceOwnerAndTableName + "." + PK + " = METADATA.TEMP_KEYS." + PK + " " + "And ";
                    }
                    //remove the last "and"
                    strFinalCustomInnerJoinSourceOwnerAndTableName = strFinalCustomInnerJoinSourceOwnerAndTableName.TrimEnd(" And ".ToCharArray());
                }
            }
            return strFinalCustomInnerJoinSourceOwnerAndTableName;
        }

        /// <summary>
        /// Drops METADATA.TEMP_KEYS if it exists. On Oracle it first counts the table in
        /// all_tables; otherwise the statement itself carries an OBJECT_ID guard. Results are not
        /// checked.
        /// </summary>
        private void DropTempKeysTable(CDBProvider oInstallProvider)
        {
            if (oInstallProvider.PlatformVendor == PlatformVendor.Oracle)
            {
                object oInt = StaticHelpers.ExecuteScalar(oInstallProvider, "Select Count(*) From all_tables Where Table_name = 'TEMP_KEYS' And Owner = 'METADATA'");
                if (Convert.ToInt32(oInt) == 1)
                {
                    StaticHelpers.ExecuteANonQuery("DROP TABLE METADATA.TEMP_KEYS", oInstallProvider);
                }
            }
            else
            {
                StaticHelpers.ExecuteANonQuery("IF OBJECT_ID('METADATA.TEMP_KEYS', 'U') IS NOT NULL DROP TABLE METADATA.TEMP_KEYS", oInstallProvider);
            }
        }
        /// <summary>
        /// Creates METADATA.TEMP_KEYS with one column per key. String keys become nvarchar2 or
        /// nvarchar of the DataColumn's MaxLength, or of 500 when MaxLength is -1; every other type
        /// becomes int. For ENUMKEY (Int32) and CODE (String, -1) on SQL Server this gives 'CREATE
        /// TABLE METADATA.TEMP_KEYS (ENUMKEY int,CODE nvarchar(500))', followed by indexes
        /// I_ENUMKEY and I_CODE.
        /// </summary>
        private void CreateTempKeysTable(CDBProvider oInstallProvider, DataSet DataSet, ArrayList PrimaryKeys)
        {
            DropTempKeysTable(oInstallProvider);

            string strFinalCreatetableStatement = "CREATE TABLE METADATA.TEMP_KEYS (";
            StringBuilder strCreateColStatement = new StringBuilder();
            DataTable oTable = DataSet.Tables[0];
            int iLength = 0;
            DataColumn oDataColumn = null;
            foreach (string PK in PrimaryKeys)
            {
                oDataColumn = oTable.Columns[PK];
                string strRawPKType = oDataColumn.DataType.ToString();
                string strPKType = "";
                
                iLength = oDataColumn.MaxLength == -1 ? 500 : oDataColumn.MaxLength;

                if (oInstallProvider.PlatformVendor == PlatformVendor.Oracle)
                {
                    strPKType = strRawPKType == "System.String" ? "nvarchar2(" + iLength + ")" : "int";
                }
                else
                {
                    strPKType = strRawPKType == "System.String" ? "nvarchar(" + iLength + ")" : "int";
                }

                strCreateColStatement.Append(PK.ToUpper() + " " + strPKType + ",");
            }
            if (strCreateColStatement.Length > 0)
            {
                // Removes the trailing comma left by the last column.
                strCreateColStatement.Length -= 1;
            }
            strFinalCreatetableStatement += strCreateColStatement.ToString() + ")";

            StaticHelpers.ExecuteANonQuery(strFinalCreatetableStatement, oInstallProvider);

            //create an index per key column
            foreach (string PK in PrimaryKeys)
            {
                StaticHelpers.ExecuteANonQuery("CREATE INDEX I_" + PK.ToUpper() + " ON METADATA.TEMP_KEYS(" + PK.ToUpper() + ")", oInstallProvider);
            }

        }
        /// <summary>
        /// Batched counterpart of PopulateMDTablesWithData. Existing rows are fetched once through
        /// the TEMP_KEYS join and matched in memory, with the same timestamp shortcut, protected
        /// columns and parent-key tracking. Unlike the per-row version, it writes all collected
        /// rows in one call after the loop, and it tracks parent keys for every METADATA table.
        /// </summary>
        private Result PopulateMDTablesWithDataUnTested(DataSet oInDataSet, string sOwner, string sTableName, ArrayList oPKs, CDBProvider oInstallProvider, bool bForceFullColumnCheck)
        {
            Result oResult = Result.Success;
            try
            {
                string sWhere = "";
                int iCounter = 0;

                string sCustomInnerJoin = null;
                Hashtable oModifiedParentHashtable = null;
                Hashtable oModifiedParentHashtable2 = null;
                string sModifiedParentColumnName = ""; //this is set in a later method; is is better to just instanstiate it as empty right now.
                string sModifiedParentColumnName2 = ""; //this is set in a later method; is is better to just instanstiate it as empty right now.
                Object oModifiedParentColumnKey = null;
                Object oModifiedParentColumnKey2 = null;
                Hashtable oPrimaryKeysNeededForAuditing = null;
                ArrayList oPrimaryKeysNeededForAuditing_ALL = new ArrayList(0);


                if (oPKs == null)
                {
                    // A null key list is looked up in m_htMetaDataTableInfo by table name.
                    oPKs = (ArrayList)m_htMetaDataTableInfo[sTableName];
                }
                
                foreach (string sKey in oPKs)
                {
                    bool bIsString = oInDataSet.Tables[0].Columns[sKey].DataType.ToString().StartsWith("System.String");
                    
                    if (iCounter == 0)
                    {
                        if (bIsString)
                        {
                            sWhere = sKey + "='{" + iCounter.ToString() + "}'";
                        }
                        else
                        {
                            sWhere = sKey + "={" + iCounter.ToString() + "}";
                        }
                    }
                    else
                    {
                        if (bIsString)
                        {
                            sWhere = sWhere + " AND " + sKey + "='{" + iCounter.ToString() + "}'";
                        }
                        else
                        {
                            sWhere = sWhere + " AND " + sKey + "={" + iCounter.ToString() + "}";
                        }
                    }
                    iCounter++;
            
                }

                string sWhereClause = GetWhereCriteria(oInstallProvider, oInDataSet, sOwner.Replace(".", "_") + "." + sTableName, oPKs);
                IDataEngine oDataEngine = null;
                oResult = DataFactory.GetInstance().GetEngine(oInstallProvider, ref oDataEngine);

                IDbCommand oInsert = null; IDbCommand oUpdate = null; //This is just to make the BuildUpdateInsert method smaller - we would still have to assign to the oDataEngine (per below).
                oResult += oInstallProvider.ConstructUpdateAndInsertCommands(sOwner.Replace(".", "_"), sTableName, oPKs, true, ref oInsert, ref oUpdate);
                oDataEngine.InsertCommand = oInsert;
                oDataEngine.UpdateCommand = oUpdate;
                // Picks the parent column names and key sets for this table. The call is made
                // whatever the owner, and its result is not kept.
                SetReferencesForLatestChangeInfo(sTableName, out sModifiedParentColumnName, out oModifiedParentHashtable, out sModifiedParentColumnName2, out oModifiedParentHashtable2);

                if (oResult.IsSuccess)
                {
                    if (sOwner.ToUpper().CompareTo("METADATA") == 0)
                    {
                        oPrimaryKeysNeededForAuditing = new Hashtable(0);
                    }                        
                }

                if (oResult.IsSuccess)
                {
                    RemoveInternalColumns(oInDataSet, "SYSTEMLICENSE");

                    DataSet oCoreDataSet = new DataSet();
                    // Reads every target row joined to TEMP_KEYS, or the whole table when the join
                    // text is empty.
                    oResult = oDataEngine.SetSelectCommand(new DBStmtAndAll("Select * from " + sOwner.Replace(".", "_") + "." + sTableName + sWhereClause));
                    oResult = oDataEngine.Fill(ref oCoreDataSet, sTableName);

                    DataSet oResetDataSet = oCoreDataSet.Clone();

                    foreach (DataRow oMetaDataRow in oInDataSet.Tables[0].Rows)
                    {
                        string sFindPrimaryKeys = "";
                        bool bNeedsToBeReset = false;
                        bool bNewRecord = false;
                        // The key map is rebuilt for each row, so each audit entry holds one row's
                        // key values by column name.
                        oPrimaryKeysNeededForAuditing = new Hashtable(0);
                        iCounter = 0;
                        foreach (string sPrime in oPKs)
                        {
                            string sValue = oMetaDataRow[sPrime].ToString();
                            if (sValue.Length == 0)
                            {
                                sValue = " ";
                                oMetaDataRow[sPrime] = " ";
                            }

                            oPrimaryKeysNeededForAuditing.Add(sPrime, sValue);

                            if (iCounter == 0)
                            {
                                sFindPrimaryKeys = sWhere.Replace("{" + iCounter + "}", sValue);
                            }
                            else
                            {
                                sFindPrimaryKeys = sFindPrimaryKeys.Replace("{" + iCounter + "}", sValue);
                            }
                            iCounter++;
                        }
                        DataRow[] oFoundRecords = new DataRow[0];
                        if(oCoreDataSet.Tables.Count > 0)
                        { 
                            oFoundRecords = oCoreDataSet.Tables[0].Select(sFindPrimaryKeys); //"TABLEKEY=1 AND CONTROLTYPE=1;
                        }

                        DataRow oDataRow = null;
                        try
                        {
                            if (oFoundRecords.Length == 0)
                            {
                                oDataRow = oResetDataSet.Tables[0].NewRow();
                                foreach (DataColumn oDBXMLColumn in oInDataSet.Tables[0].Columns)
                                {
                                    object oValue = null;
                                    if (oDBXMLColumn.ColumnName.ToUpper().CompareTo("ADDBY") == 0)
                                    {
                                        oDataRow["ADDBY"] = "IMPORTED";
                                    }
                                    else
                                    {
                                        oValue = oMetaDataRow[oDBXMLColumn.ColumnName];
                                        if (oInstallProvider.PlatformVendor == PlatformVendor.Oracle)
                                        {
                                            //Empties (Char fields) don't come out of the database as " "  they come out as NULL or EMPTY, neither of which are what they went in as.  comparing what is in the database to what is in the DataSet will always fail before this point.
                                            if ((oValue != DBNull.Value) && ((oDBXMLColumn.DataType.IsAnsiClass)) && (oValue.ToString().Length == 0))
                                            {
                                                oDataRow[oDBXMLColumn.ColumnName] = " ";
                                            }
                                            else
                                            {
                                                oDataRow[oDBXMLColumn.ColumnName] = oValue;
                                            }
                                        }
                                        else
                                        {
                                            oDataRow[oDBXMLColumn.ColumnName] = oValue;
                                        }

                                        if (sOwner.ToUpper().CompareTo("METADATA") == 0)
                                        {
                                            if (oDBXMLColumn.ColumnName.ToUpper().CompareTo(sModifiedParentColumnName) == 0)
                                            {
                                                oModifiedParentColumnKey = oValue;
                                            }
                                            else if (sModifiedParentColumnName2 != null && oDBXMLColumn.ColumnName.ToUpper().CompareTo(sModifiedParentColumnName2) == 0)
                                            {
                                                oModifiedParentColumnKey2 = oValue;
                                            }
                                        }
                                    }
                                }
                                oResetDataSet.Tables[0].Rows.Add(oDataRow);
                                bNewRecord = true;
                            }
                            else
                            {
                                oDataRow = oFoundRecords[0];

                                // Same second-level timestamp shortcut as
                                // PopulateMDTablesWithData: matching ADDDTTM and MODDTTM skip the
                                // column comparison.
                                bool bTimeUpdateCheck = true;
                                if (!bForceFullColumnCheck)
                                {
                                    object oDBModDttm = oDataRow["MODDTTM"];
                                    object oDBMetaModDttm = oMetaDataRow["MODDTTM"];
                                    object oDBAddDttm = oDataRow["ADDDTTM"];
                                    object oDBMetaAddDttm = oMetaDataRow["ADDDTTM"];
                                    bool bAddMatches = false;
                                    bool bModMatches = false;

                                    if (oDBAddDttm == DBNull.Value)
                                    {
                                        if (oDBMetaAddDttm == DBNull.Value)
                                        {
                                            bAddMatches = true;
                                        }
                                    }
                                    else if (oDBMetaAddDttm != DBNull.Value)
                                    {
                                        if (((DateTime)oDBMetaAddDttm).Year == ((DateTime)oDBAddDttm).Year)
                                        {
                                            if (((DateTime)oDBMetaAddDttm).Month == ((DateTime)oDBAddDttm).Month)
                                            {
                                                if (((DateTime)oDBMetaAddDttm).Day == ((DateTime)oDBAddDttm).Day)
                                                {
                                                    if (((DateTime)oDBMetaAddDttm).Hour == ((DateTime)oDBAddDttm).Hour)
                                                    {
                                                        if (((DateTime)oDBMetaAddDttm).Minute == ((DateTime)oDBAddDttm).Minute)
                                                        {
                                                            if (((DateTime)oDBMetaAddDttm).Second == ((DateTime)oDBAddDttm).Second)
                                                            {
                                                                bAddMatches = true;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    if (bAddMatches)
                                    {
                                        if (oDBModDttm == DBNull.Value)
                                        {
                                            if (oDBMetaModDttm == DBNull.Value)
                                            {
                                                bModMatches = true;
                                            }
                                        }
                                        else if (oDBMetaModDttm != DBNull.Value)
                                        {
                                            if (((DateTime)oDBMetaModDttm).Year == ((DateTime)oDBModDttm).Year)
                                            {
                                                if (((DateTime)oDBMetaModDttm).Month == ((DateTime)oDBModDttm).Month)
                                                {
                                                    if (((DateTime)oDBMetaModDttm).Day == ((DateTime)oDBModDttm).Day)
                                                    {
                                                        if (((DateTime)oDBMetaModDttm).Hour == ((DateTime)oDBModDttm).Hour)
                                                        {
                                                            if (((DateTime)oDBMetaModDttm).Minute == ((DateTime)oDBModDttm).Minute)
                                                            {
                                                                if (((DateTime)oDBMetaModDttm).Second == ((DateTime)oDBModDttm).Second)
                                                                {
                                                                    bModMatches = true;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        if (bModMatches)
                                        {
                                            if (bAddMatches)
                                            {
                                                bTimeUpdateCheck = false;
                                            }
                                        }
                                    }
                                }

                                if (bTimeUpdateCheck)
                                {
                                    foreach (DataColumn oDBXMLColumn in oInDataSet.Tables[0].Columns)
                                    {
                                        if (oDBXMLColumn.ColumnName.ToUpper().CompareTo("ADDBY") == 0)
                                        {
                                            oDataRow["ADDBY"] = "IMPORTED";
                                        }
                                        else if (sOwner.ToUpper().CompareTo("METADATA") == 0 && (oDBXMLColumn.ColumnName.ToUpper().CompareTo("MODBY") == 0 || oDBXMLColumn.ColumnName.ToUpper().CompareTo("SYNCHRONIZEDDTTM") == 0 || oDBXMLColumn.ColumnName.ToUpper().CompareTo("LATESTCHANGEDTTM") == 0))
                                        {
                                            //Don't allow this column to be changed by the import process.
                                        }
                                        else
                                        {
                                            object oValue = oDataRow[oDBXMLColumn.ColumnName];
                                            object oValueNew = oMetaDataRow[oDBXMLColumn.ColumnName];
                                            if (oValueNew.ToString().CompareTo(oValue.ToString()) != 0) //If null then ToString returns "" which won't compare to null. && oValue != null
                                            {
                                                if ((oInstallProvider.PlatformVendor == PlatformVendor.Oracle) && ((oDBXMLColumn.DataType.IsAnsiClass)) &&
                                                    (oValueNew != DBNull.Value) && (oValueNew.ToString().Length == 0) &&
                                                    (oDataRow[oDBXMLColumn.ColumnName] != DBNull.Value) && (oDataRow[oDBXMLColumn.ColumnName].ToString().CompareTo(" ") == 0))
                                                {
                                                    //this is already the correct value in the database, no need to change it.
                                                }
                                                else
                                                {
                                                    bNeedsToBeReset = true;
                                                    if (oInstallProvider.PlatformVendor == PlatformVendor.Oracle)
                                                    {
                                                        if ((oValueNew != DBNull.Value) && ((oDBXMLColumn.DataType.IsAnsiClass)) && (oValueNew.ToString().Length == 0))
                                                        {
                                                            oDataRow[oDBXMLColumn.ColumnName] = " ";
                                                        }
                                                        else
                                                        {
                                                            oDataRow[oDBXMLColumn.ColumnName] = oValueNew;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        oDataRow[oDBXMLColumn.ColumnName] = oValueNew;
                                                    }
                                                }
                                            }
                                            if (sOwner.ToUpper().CompareTo("METADATA") == 0)
                                            {
                                                if (oDBXMLColumn.ColumnName.ToUpper().CompareTo(sModifiedParentColumnName) == 0)
                                                {
                                                    oModifiedParentColumnKey = oValueNew;
                                                }
                                                else if (sModifiedParentColumnName2 != null && oDBXMLColumn.ColumnName.ToUpper().CompareTo(sModifiedParentColumnName2) == 0)
                                                {
                                                    oModifiedParentColumnKey2 = oValueNew;
                                                }
                                            }
                                        }
                                    }
                                }
                                // The row is copied into the reset set, accepted, then marked
                                // Modified, so the final write sends an update.
                                oDataRow = oResetDataSet.Tables[0].Rows.Add(oDataRow.ItemArray);
                                oDataRow.AcceptChanges();
                                oDataRow.SetModified();
                                
                            }
                            // Parent tracking happens only for new or changed rows. A NULL first
                            // parent key sends the second key to the second set.
                            if (bNeedsToBeReset || bNewRecord)
                            {
                                //Get parent for flagging as out of synch.....
                                if(sOwner.ToUpper().CompareTo("METADATA") == 0)
                                { 
                                    if (oModifiedParentColumnKey != null && oModifiedParentColumnKey != DBNull.Value)
                                    {
                                        if (!oModifiedParentHashtable.Contains(oModifiedParentColumnKey))
                                        {
                                            oModifiedParentHashtable.Add(oModifiedParentColumnKey, oModifiedParentColumnKey);
                                        }
                                    }
                                    else
                                    {
                                        if (!oModifiedParentHashtable2.Contains(oModifiedParentColumnKey2))
                                        {
                                            oModifiedParentHashtable2.Add(oModifiedParentColumnKey2, oModifiedParentColumnKey2);
                                        }
                                    }
                                }
                            }
                            else if (!sTableName.EndsWith("LINK")) //In the case of the linkage tables, there will probably be an error "ORA-02291: integrity constraint" because (for instance) in the DBCOLUMNINDEXLINK, the referenced change constraint may not exist in the import table, BUT, it MIGHT exist, BECAUSE there is no delete mechanism for removing items from the table.
                            {
                                // Unchanged rows of tables whose name does not end in LINK are
                                // queued for the bulk ADDBY update after the loop.
                                oPrimaryKeysNeededForAuditing_ALL.Add(oPrimaryKeysNeededForAuditing);      
                            }
                            //Regardless; update last changed on what hasn't been reset - because possibly the modby/ moddttm etc has changed & we need to mark the table as being out of synch.
                            else
                            {
                                // Unchanged LINK rows get ADDBY 'IMPORTED' one at a time.
                                // sCustomInnerJoin is null here, and string concatenation treats
                                // null as empty, so both vendor forms produce the same statement.
                                string sUpdate = null;
                                if (oInstallProvider.PlatformVendor == PlatformVendor.SQLServer)
                                {
                                    sUpdate = "UPDATE " + sOwner.Replace(".", "_") + "." + sTableName + " SET ADDBY = 'IMPORTED' " + sCustomInnerJoin + " WHERE " + sFindPrimaryKeys;
                                }
                                else
                                {
                                    sUpdate = "UPDATE " + sOwner.Replace(".", "_") + "." + sTableName + " SET ADDBY = 'IMPORTED' WHERE " + sFindPrimaryKeys;
                                }
                                StaticHelpers.ExecuteANonQuery(sUpdate, oInstallProvider, false);
                            }
                        }
                        catch (Exception ex)//Below line is a band-aid; if we unable to insert a record - we should handle the constraint issue; but we STILL need to report the rest of the failures
                        {
                            if (ex.Message.ToUpper().IndexOf("KEY VIOLATION") > -1)
                            {
                                //If we are trying to add a key that is already there - just skip that add statement. (we can't insert a key that already exists, right?)
                            }
                            else
                            {
                                if(sTableName.CompareTo("DBCOLUMNCONSTRAINTLINK") == 0)
                                {
                                    if(ex.Message.ToUpper().IndexOf("ORA-02291")>-1 || ex.Message.ToUpper().IndexOf("STATEMENT CONFLICTED WITH COLUMN FOREIGN KEY CONSTRAINT")>-1)
                                    {
                                        string sMessage = "";
                                        if (bNewRecord)
                                        {
                                            sMessage = "Warning: Failed to insert on "+sTableName+" Where "+sFindPrimaryKeys+"; Likely referenced table is not ready for deployment.";
                                        }
                                        else
                                        {
                                            sMessage = "Warning: Failed to update on "+sTableName+" Where "+sFindPrimaryKeys+"; Likely referenced table is not ready for deployment.";
                                        }
                                        StaticHelpers.LogIt(sMessage, " ", oInstallProvider);
                                        continue; //Just continue with the next record.
                                    }
                                }

                                IDbCommand oSQLCommand = null;
                                string sSQLParameters = null;
                                if (bNewRecord)
                                {
                                    oSQLCommand = oDataEngine.InsertCommand;
                                }
                                else if (bNeedsToBeReset)
                                {
                                    oSQLCommand = oDataEngine.UpdateCommand;
                                }
                                else
                                {
                                    oSQLCommand = oDataEngine.SelectCommand;
                                }
                                if (oSQLCommand != null)
                                {
                                    sSQLParameters = oSQLCommand.CommandText + "; ";
                                    int iIndex = 0;
                                    foreach (IDataParameter oParm in oSQLCommand.Parameters)
                                    {
                                        iIndex++;
                                        if (oParm.Value != null && oParm.Value != DBNull.Value)
                                        {
                                            sSQLParameters += "p" + iIndex.ToString() + "=" + oParm.Value.ToString() + ", ";
                                        }
                                    }
                                }
                                else
                                {
                                    sSQLParameters = "Unable to retreive the details of the SQL command.";
                                }
                                StaticHelpers.LogIt(ex.Message, sSQLParameters, oInstallProvider);
                            }
                        }
                    }
                    // One write for all collected rows. An exception is logged with its stack
                    // trace and is not added to the result.
                    try
                    {
                        oResult += WriteInATransaction(oDataEngine, ref oResetDataSet, sTableName);

                    }
                    catch (Exception ex)
                    {
                        StaticHelpers.LogIt(ex.Message, ex.StackTrace, oInstallProvider);
                    }
                    
                }

                // Same closing audit as PopulateMDTablesWithData: a bulk ADDBY update for
                // unchanged rows of the listed tables.
                if (oResult.IsSuccess && sOwner.ToUpper().CompareTo("METADATA") == 0)
                {
                    string sExceptionStmt = null;
                    Hashtable oCoreNeedsReset = new Hashtable();

                    if (sTableName.ToUpper().CompareTo("PRODUCTFAMILY") == 0 ||
                        sTableName.ToUpper().CompareTo("DBTABLE") == 0 ||
                        sTableName.ToUpper().CompareTo("DBCOLUMN") == 0 ||
                        sTableName.ToUpper().CompareTo("DBINDEX") == 0 ||
                        sTableName.ToUpper().CompareTo("DBCHECKCONSTRAINT") == 0 ||
                        sTableName.ToUpper().CompareTo("DBCONSTRAINT") == 0 ||
                        sTableName.ToUpper().CompareTo("DBENUM") == 0 ||
                        sTableName.ToUpper().CompareTo("DBENUMCOLL") == 0)
                    {
                        sExceptionStmt = "UPDATE METADATA." + sTableName + " SET ADDBY='IMPORTED' WHERE " + oPKs[0].ToString() + " IN({0})";

                        foreach (string sPK in oPKs) 
                        {
                            foreach (Hashtable oRowPrimaryKeys in oPrimaryKeysNeededForAuditing_ALL)
                            {
                                //newPK may have value...."9" but mayNOT be a STRING of "9".
                                oCoreNeedsReset.Add(oRowPrimaryKeys[sPK].ToString(), oRowPrimaryKeys[sPK].ToString());
                            }
                        }
                    }
                    if (sExceptionStmt != null)
                    {
                        oResult = StaticHelpers.ProcessNonQueryInStmt(oInstallProvider, sExceptionStmt, oCoreNeedsReset, false);
                    }
                }
                if (oResult.IsSuccess)
                {
                    StaticHelpers.LogIt("Success: Updating " + sOwner + "." + sTableName, "", oInstallProvider);
                }
                else
                {
                    StaticHelpers.LogIt(oResult[0].Description, "", oInstallProvider);
                }
            }
            catch (Exception ex)
            {
                string sDescription = "An unhandled exception has occurred while attempting to import " + sOwner + "." + sTableName + ".";
                oResult = LogUnhandledException(ex, oInstallProvider, sDescription);
            }
            return oResult;
        }
        /// <summary>
        /// Main METADATA import, reached from CopyMDXmlRecordsIntoDatabase. For each incoming row
        /// it selects the stored row by key. A missing row is inserted; an existing one is compared
        /// unless its ADDDTTM and MODDTTM match the file's to the second. Written rows add their
        /// parent key to the sets UpdateLatestChangeDttm uses. Unchanged rows still get ADDBY
        /// 'IMPORTED', in bulk for the eight tables listed at the end or one by one for LINK
        /// tables.
        /// </summary>
        private Result PopulateMDTablesWithData(DataSet oInDataSet, string sOwner, string sTableName, ArrayList oPKs, CDBProvider oInstallProvider, bool bForceFullColumnCheck)
        {
            Result oResult = Result.Success;
            string sWhere = "";
            int iCounter = 0;

            string sCustomInnerJoin = null;
            Hashtable oModifiedParentHashtable = null;
            Hashtable oModifiedParentHashtable2 = null;
            string sModifiedParentColumnName = null;
            string sModifiedParentColumnName2 = null;
            Object oModifiedParentColumnKey = null;
            Object oModifiedParentColumnKey2 = null;
            Hashtable oPrimaryKeysNeededForAuditing = null;
            ArrayList oPrimaryKeysNeededForAuditing_ALL = new ArrayList(0);

            // ProcessMDXmlFiles passes null keys, so m_htMetaDataTableInfo must already hold this
            // table. An absent entry leaves oPKs null, and the foreach below throws
            // NullReferenceException.
            if (oPKs == null)
            {
                oPKs = (ArrayList)m_htMetaDataTableInfo[sTableName];
            }

            // Template example for DBCOLUMN keyed on COLUMNKEY (number): "COLUMNKEY={0}". A string
            // key CODE would give "CODE='{0}'". The type test reads the incoming column's DataType
            // name.
            foreach (string sKey in oPKs)
            {
                bool bIsString = oInDataSet.Tables[0].Columns[sKey].DataType.ToString().StartsWith("System.String");

                if (iCounter == 0)
                {
                    if (bIsString)
                    {
                        sWhere = sKey + "='{" + iCounter.ToString() + "}'";
                    }
                    else
                    {
                        sWhere = sKey + "={" + iCounter.ToString() + "}";
                    }
                }
                else
                {
                    if (bIsString)
                    {
                        sWhere = sWhere + " AND " + sKey + "='{" + iCounter.ToString() + "}'";
                    }
                    else
                    {
                        sWhere = sWhere + " AND " + sKey + "={" + iCounter.ToString() + "}";
                    }
                }
                iCounter++;
            }

            IDataEngine oDataEngine = null;
            oResult = DataFactory.GetInstance().GetEngine(oInstallProvider, ref oDataEngine);

            IDbCommand oInsert = null; IDbCommand oUpdate = null; //This is just to make the BuildUpdateInsert method smaller - we would still have to assign to the oDataEngine (per below).
            // Commands use bResetRecord true for every metadata table. This method has no
            // license-table special case.
            oResult += oInstallProvider.ConstructUpdateAndInsertCommands(sOwner.Replace(".", "_"), sTableName, oPKs, true, ref oInsert, ref oUpdate);
            oDataEngine.InsertCommand = oInsert;
            oDataEngine.UpdateCommand = oUpdate;
            if (oResult.IsSuccess && sOwner.ToUpper().CompareTo("METADATA") == 0)
            {
                // Only METADATA imports track parents. For DBCOLUMN, TABLEKEY values go to
                // m_htTableKeys and COLUMNKEY values go to the second set. For PRODUCTFAMILY and
                // SYSTEMLICENSE all four outputs stay null, which is why the tracking step below
                // excludes those two tables.
                oResult = SetReferencesForLatestChangeInfo(sTableName, out sModifiedParentColumnName, out oModifiedParentHashtable, out sModifiedParentColumnName2, out oModifiedParentHashtable2);

                oPrimaryKeysNeededForAuditing = new Hashtable(0);
            }

            if (oResult.IsSuccess)
            {
                // The SYSTEMLICENSE column is removed from the incoming table before rows are
                // read, so it takes no part in comparison or writing.
                RemoveInternalColumns(oInDataSet, "SYSTEMLICENSE");

                foreach (DataRow oMetaDataRow in oInDataSet.Tables[0].Rows)
                {
                    string sFindPrimaryKeys = "";
                    bool bNeedsToBeReset = false;
                    bool bNewRecord = false;
                    // A fresh key map is made for each row. Unchanged rows keep it for the bulk
                    // ADDBY update.
                    oPrimaryKeysNeededForAuditing = new Hashtable(0);
                    iCounter = 0;
                    foreach (string sPrime in oPKs)
                    {
                        // Empty key text becomes a single space in both the filter and the row, so
                        // a blank key is stored, and later found, as ' '.
                        string sValue = oMetaDataRow[sPrime].ToString();
                        if (sValue.Length == 0)
                        {
                            sValue = " ";
                            oMetaDataRow[sPrime] = " ";
                        }
                        
                        // Keys are recorded as text, and the bulk IN list is later built from
                        // these texts.
                        oPrimaryKeysNeededForAuditing.Add(sPrime, sValue);

                        if (iCounter == 0)
                        {
                            sFindPrimaryKeys = sWhere.Replace("{" + iCounter + "}", sValue);
                        }
                        else
                        {
                            sFindPrimaryKeys = sFindPrimaryKeys.Replace("{" + iCounter + "}", sValue);
                        }
                        iCounter++;
                    }

                    DataSet oCoreDataSet = new DataSet();
                    // Per-row lookup. The filter is the template filled with this row's values,
                    // for example 'COLUMNKEY=501'.
                    oDataEngine.SetSelectCommand(new DBStmtAndAll("Select * from " + sOwner.Replace(".", "_") + "." + sTableName + " Where " + sFindPrimaryKeys));
                    oDataEngine.Fill(ref oCoreDataSet, sTableName);
                    DataRow oDataRow = null;
                    try
                    {
                        if (oCoreDataSet.Tables[0].Rows.Count == 0)
                        {
                            // No stored row, so the insert path runs. The new row is built on the
                            // fetched table's schema. ADDBY is set to 'IMPORTED' instead of being
                            // copied, and on Oracle an empty non-null value becomes a single
                            // space.
                            oDataRow = oCoreDataSet.Tables[0].NewRow();
                            foreach (DataColumn oDBXMLColumn in oInDataSet.Tables[0].Columns)
                            {
                                object oValue = null;
                                if (oDBXMLColumn.ColumnName.ToUpper().CompareTo("ADDBY") == 0)
                                {
                                    oDataRow["ADDBY"] = "IMPORTED";
                                }
                                else
                                {
                                    oValue = oMetaDataRow[oDBXMLColumn.ColumnName];
                                    if (oInstallProvider.PlatformVendor == PlatformVendor.Oracle)
                                    {
                                        //Empties (Char fields) don't come out of the database as " "  they come out as NULL or EMPTY, neither of which are what they went in as.  comparing what is in the database to what is in the DataSet will always fail before this point.
                                        if ((oValue != DBNull.Value) && ((oDBXMLColumn.DataType.IsAnsiClass)) && (oValue.ToString().Length == 0))
                                        {
                                            oDataRow[oDBXMLColumn.ColumnName] = " ";
                                        }
                                        else
                                        {
                                            oDataRow[oDBXMLColumn.ColumnName] = oValue;
                                        }
                                    }
                                    else
                                    {
                                        oDataRow[oDBXMLColumn.ColumnName] = oValue;
                                    }

                                    if (sOwner.ToUpper().CompareTo("METADATA") == 0)
                                    {
                                        // For inserts the parent keys are taken from the incoming
                                        // values, for example TABLEKEY 12 for a new DBCOLUMN row.
                                        // For tables outside the mapping switch
                                        // sModifiedParentColumnName is null, and
                                        // String.CompareTo(null) returns 1, so nothing is
                                        // captured.
                                        if (oDBXMLColumn.ColumnName.ToUpper().CompareTo(sModifiedParentColumnName) == 0)
                                        {
                                            oModifiedParentColumnKey = oValue;
                                        }
                                        else if (sModifiedParentColumnName2 != null && oDBXMLColumn.ColumnName.ToUpper().CompareTo(sModifiedParentColumnName2) == 0)
                                        {
                                            oModifiedParentColumnKey2 = oValue;
                                        }
                                    }
                                }
                            }
                            oCoreDataSet.Tables[0].Rows.Add(oDataRow);
                            bNewRecord = true;
                        }
                        else
                        {
                            // Existing row: only the first match is used.
                            oDataRow = oCoreDataSet.Tables[0].Rows[0];

                            bool bTimeUpdateCheck = true;
                            // With bForceFullColumnCheck off, a row is skipped when its ADDDTTM
                            // and MODDTTM agree with the file down to the second. Milliseconds are
                            // ignored, both values NULL counts as a match, and a single NULL does
                            // not. For example, 10:15:30.200 stored and 10:15:30.900 in the file
                            // match. A skipped row gets no column-by-column comparison.
                            if (!bForceFullColumnCheck)
                            {
                                // Both the stored and incoming rows must carry MODDTTM and ADDDTTM
                                // columns. A missing column throws and ends up in the row's catch.
                                object oDBModDttm = oDataRow["MODDTTM"];
                                object oDBMetaModDttm = oMetaDataRow["MODDTTM"];
                                object oDBAddDttm = oDataRow["ADDDTTM"];
                                object oDBMetaAddDttm = oMetaDataRow["ADDDTTM"];
                                bool bAddMatches = false;
                                bool bModMatches = false;

                                if (oDBAddDttm == DBNull.Value)
                                {
                                    if (oDBMetaAddDttm == DBNull.Value)
                                    {
                                        bAddMatches = true;
                                    }
                                }
                                else if (oDBMetaAddDttm != DBNull.Value)
                                {
                                    if (((DateTime)oDBMetaAddDttm).Year == ((DateTime)oDBAddDttm).Year)
                                    {
                                        if (((DateTime)oDBMetaAddDttm).Month == ((DateTime)oDBAddDttm).Month)
                                        {
                                            if (((DateTime)oDBMetaAddDttm).Day == ((DateTime)oDBAddDttm).Day)
                                            {
                                                if (((DateTime)oDBMetaAddDttm).Hour == ((DateTime)oDBAddDttm).Hour)
                                                {
                                                    if (((DateTime)oDBMetaAddDttm).Minute == ((DateTime)oDBAddDttm).Minute)
                                                    {
                                                        if (((DateTime)oDBMetaAddDttm).Second == ((DateTime)oDBAddDttm).Second)
                                                        {
                                                            bAddMatches = true;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                if (bAddMatches)
                                {
                                    if (oDBModDttm == DBNull.Value)
                                    {
                                        if (oDBMetaModDttm == DBNull.Value)
                                        {
                                            bModMatches = true;
                                        }
                                    }
                                    else if (oDBMetaModDttm != DBNull.Value)
                                    {
                                        if (((DateTime)oDBMetaModDttm).Year == ((DateTime)oDBModDttm).Year)
                                        {
                                            if (((DateTime)oDBMetaModDttm).Month == ((DateTime)oDBModDttm).Month)
                                            {
                                                if (((DateTime)oDBMetaModDttm).Day == ((DateTime)oDBModDttm).Day)
                                                {
                                                    if (((DateTime)oDBMetaModDttm).Hour == ((DateTime)oDBModDttm).Hour)
                                                    {
                                                        if (((DateTime)oDBMetaModDttm).Minute == ((DateTime)oDBModDttm).Minute)
                                                        {
                                                            if (((DateTime)oDBMetaModDttm).Second == ((DateTime)oDBModDttm).Second)
                                                            {
                                                                bModMatches = true;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // The row is skipped only when both the ADD and MOD stamps
                                    // match.
                                    if (bModMatches)
                                    {
                                        if (bAddMatches)
                                        {
                                            bTimeUpdateCheck = false;
                                        }
                                    }
                                }
                            }

                            if (bTimeUpdateCheck)
                            {
                                foreach (DataColumn oDBXMLColumn in oInDataSet.Tables[0].Columns)
                                {
                                    // ADDBY is set in memory on every compared row, but it reaches
                                    // the database only if another column also changed and the row
                                    // is written. Otherwise the audit step after the loop sets it.
                                    if (oDBXMLColumn.ColumnName.ToUpper().CompareTo("ADDBY") == 0)
                                    {
                                        oDataRow["ADDBY"] = "IMPORTED";
                                    }
                                    else if (sOwner.ToUpper().CompareTo("METADATA") == 0 && (oDBXMLColumn.ColumnName.ToUpper().CompareTo("MODBY") == 0 || oDBXMLColumn.ColumnName.ToUpper().CompareTo("SYNCHRONIZEDDTTM") == 0 || oDBXMLColumn.ColumnName.ToUpper().CompareTo("LATESTCHANGEDTTM") == 0))
                                    {
                                        //Don't allow this column to be changed by the import process.
                                    }
                                    else
                                    {
                                        object oValue = oDataRow[oDBXMLColumn.ColumnName];
                                        object oValueNew = oMetaDataRow[oDBXMLColumn.ColumnName];
                                        // Any difference in text marks the row. For example, a
                                        // stored DATAPRECISION of 10 against an incoming 12 sets
                                        // bNeedsToBeReset and copies 12.
                                        if (oValueNew.ToString().CompareTo(oValue.ToString()) != 0) //If null then ToString returns "" which won't compare to null. && oValue != null
                                        {
                                            if ((oInstallProvider.PlatformVendor == PlatformVendor.Oracle) && ((oDBXMLColumn.DataType.IsAnsiClass)) &&
                                                (oValueNew != DBNull.Value) && (oValueNew.ToString().Length == 0) &&
                                                (oDataRow[oDBXMLColumn.ColumnName] != DBNull.Value) && (oDataRow[oDBXMLColumn.ColumnName].ToString().CompareTo(" ") == 0))
                                            {
                                                //this is already the correct value in the database, no need to change it.
                                            }
                                            else
                                            {
                                                bNeedsToBeReset = true;
                                                if (oInstallProvider.PlatformVendor == PlatformVendor.Oracle)
                                                {
                                                    if ((oValueNew != DBNull.Value) && ((oDBXMLColumn.DataType.IsAnsiClass)) && (oValueNew.ToString().Length == 0))
                                                    {
                                                        oDataRow[oDBXMLColumn.ColumnName] = " ";
                                                    }
                                                    else
                                                    {
                                                        oDataRow[oDBXMLColumn.ColumnName] = oValueNew;
                                                    }
                                                }
                                                else
                                                {
                                                    oDataRow[oDBXMLColumn.ColumnName] = oValueNew;
                                                }
                                            }
                                        }
                                        // For updated rows the parent key is taken from the
                                        // incoming value, even when that column did not change.
                                        if (sOwner.ToUpper().CompareTo("METADATA") == 0)
                                        {
                                            if (oDBXMLColumn.ColumnName.ToUpper().CompareTo(sModifiedParentColumnName) == 0)
                                            {
                                                oModifiedParentColumnKey = oValueNew;
                                            }
                                            else if (sModifiedParentColumnName2 != null && oDBXMLColumn.ColumnName.ToUpper().CompareTo(sModifiedParentColumnName2) == 0)
                                            {
                                                oModifiedParentColumnKey2 = oValueNew;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Write, then track. Only rows actually written feed the modified-key
                        // sets, so UpdateLatestChangeDttm stamps only the tables whose metadata
                        // changed.
                        if (bNeedsToBeReset || bNewRecord)
                        {
                            oResult += WriteInATransaction(oDataEngine, ref oCoreDataSet, sTableName);

                            //Get parent for flagging as out of synch.....
                            if (sOwner.ToUpper().CompareTo("METADATA") == 0 && sTableName.ToUpper().CompareTo("PRODUCTFAMILY") != 0 && sTableName.ToUpper().CompareTo("SYSTEMLICENSE") != 0)
                            {
                                // A null or DBNull first parent key sends the second parent key to
                                // the second set. For example, a DBCHECKCONSTRAINT row with no
                                // COLUMNKEY records its TABLEKEY in m_htTableKeys.
                                if (oModifiedParentColumnKey != null && oModifiedParentColumnKey != DBNull.Value)
                                {
                                    if (!oModifiedParentHashtable.Contains(oModifiedParentColumnKey))
                                    {
                                        oModifiedParentHashtable.Add(oModifiedParentColumnKey, oModifiedParentColumnKey);
                                    }
                                }
                                else
                                {
                                    if (!oModifiedParentHashtable2.Contains(oModifiedParentColumnKey2))
                                    {
                                        oModifiedParentHashtable2.Add(oModifiedParentColumnKey2, oModifiedParentColumnKey2);
                                    }
                                }
                            }
                            
                        }
                        else if (!sTableName.EndsWith("LINK")) //In the case of the linkage tables, there will probably be an error "ORA-02291: integrity constraint" because (for instance) in the DBCOLUMNINDEXLINK, the referenced change constraint may not exist in the import table, BUT, it MIGHT exist, BECAUSE there is no delete mechanism for removing items from the table.
                        {
                            // Queued for one bulk ADDBY='IMPORTED' update after the loop instead
                            // of a statement per row.
                            oPrimaryKeysNeededForAuditing_ALL.Add(oPrimaryKeysNeededForAuditing);                            
                        }
                        //Regardless; update last changed on what hasn't been reset - because possibly the modby/ moddttm etc has changed & we need to mark the table as being out of synch.
                        else
                        {
                            // Unchanged LINK rows are stamped one statement at a time.
                            // sCustomInnerJoin is null in this method, and concatenating null adds
                            // nothing, so the SQL Server and Oracle forms are the same text. The
                            // statement's result is not kept.
                            string sUpdate = null;
                            if (oInstallProvider.PlatformVendor == PlatformVendor.SQLServer)
                            {
                                sUpdate = "UPDATE " + sOwner.Replace(".", "_") + "." + sTableName + " SET ADDBY = 'IMPORTED' " + sCustomInnerJoin + " WHERE " + sFindPrimaryKeys;
                            }
                            else
                            {
                                sUpdate = "UPDATE " + sOwner.Replace(".", "_") + "." + sTableName + " SET ADDBY = 'IMPORTED' WHERE " + sFindPrimaryKeys;
                            }
                            StaticHelpers.ExecuteANonQuery(sUpdate, oInstallProvider, false);
                        }
                    }
                    catch (Exception ex)//Below line is a band-aid; if we unable to insert a record - we should handle the constraint issue; but we STILL need to report the rest of the failures
                    {
                        // Key violations are ignored, and constraint-link foreign-key failures
                        // become warnings. Anything else is logged with the command and its
                        // parameter values. The loop moves on without counting errors.
                        if (ex.Message.ToUpper().IndexOf("KEY VIOLATION") > -1)
                        {
                            //If we are trying to add a key that is already there - just skip that add statement. (we can't insert a key that already exists, right?)
                        }
                        else
                        {
                            if(sTableName.CompareTo("DBCOLUMNCONSTRAINTLINK") == 0)
                            {
                                if(ex.Message.ToUpper().IndexOf("ORA-02291")>-1 || ex.Message.ToUpper().IndexOf("STATEMENT CONFLICTED WITH COLUMN FOREIGN KEY CONSTRAINT")>-1)
                                {
                                    string sMessage = "";
                                    if (bNewRecord)
                                    {
                                        sMessage = "Warning: Failed to insert on "+sTableName+" Where "+sFindPrimaryKeys+"; Likely referenced table is not ready for deployment.";
                                    }
                                    else
                                    {
                                        sMessage = "Warning: Failed to update on "+sTableName+" Where "+sFindPrimaryKeys+"; Likely referenced table is not ready for deployment.";
                                    }
                                    StaticHelpers.LogIt(sMessage, " ", oInstallProvider);
                                    continue; //Just continue with the next record.
                                }
                            }

                            IDbCommand oSQLCommand = null;
                            string sSQLParameters = null;
                            if (bNewRecord)
                            {
                                oSQLCommand = oDataEngine.InsertCommand;
                            }
                            else if (bNeedsToBeReset)
                            {
                                oSQLCommand = oDataEngine.UpdateCommand;
                            }
                            else
                            {
                                oSQLCommand = oDataEngine.SelectCommand;
                            }
                            if (oSQLCommand != null)
                            {
                                sSQLParameters = oSQLCommand.CommandText + "; ";
                                int iIndex = 0;
                                foreach (IDataParameter oParm in oSQLCommand.Parameters)
                                {
                                    iIndex++;
                                    if (oParm.Value != null && oParm.Value != DBNull.Value)
                                    {
                                        sSQLParameters += "p" + iIndex.ToString() + "=" + oParm.Value.ToString() + ", ";
                                    }
                                }
                            }
                            else
                            {
                                sSQLParameters = "Unable to retreive the details of the SQL command.";
                            }
                            StaticHelpers.LogIt(ex.Message, sSQLParameters, oInstallProvider);
                        }
                    }
                }
            }
            // Closing audit for METADATA, run only if nothing failed. Unchanged rows of the eight
            // listed tables get ADDBY 'IMPORTED' through one IN statement on the first key column,
            // which ProcessNonQueryInStmt fills in. For example, unchanged DBENUM rows with
            // ENUMKEY 5 and 9 give an IN list of those two values. Tables not listed, such as
            // SYSTEMLICENSE, do not take this step.
            if (oResult.IsSuccess && sOwner.ToUpper().CompareTo("METADATA") == 0)
            {
                string sExceptionStmt = null;
                Hashtable oCoreNeedsReset = new Hashtable();

                if (sTableName.ToUpper().CompareTo("PRODUCTFAMILY") == 0 || 
                    sTableName.ToUpper().CompareTo("DBTABLE") == 0 || 
                    sTableName.ToUpper().CompareTo("DBCOLUMN") == 0 || 
                    sTableName.ToUpper().CompareTo("DBINDEX") == 0 || 
                    sTableName.ToUpper().CompareTo("DBCHECKCONSTRAINT") == 0 || 
                    sTableName.ToUpper().CompareTo("DBCONSTRAINT") == 0 || 
                    sTableName.ToUpper().CompareTo("DBENUM") == 0 || 
                    sTableName.ToUpper().CompareTo("DBENUMCOLL") == 0)
                {
                    sExceptionStmt = "UPDATE METADATA." + sTableName + " SET ADDBY='IMPORTED' WHERE " + oPKs[0].ToString() + " IN({0})";

                    foreach (string sPK in oPKs)
                    {
                        foreach(Hashtable oRowPrimaryKeys in oPrimaryKeysNeededForAuditing_ALL)
                        { 
                            //newPK may have value...."9" but mayNOT be a STRING of "9".
                            oCoreNeedsReset.Add(oRowPrimaryKeys[sPK].ToString(), oRowPrimaryKeys[sPK].ToString());
                        }
                    }
                }
                if (sExceptionStmt != null)
                {
                    oResult = StaticHelpers.ProcessNonQueryInStmt(oInstallProvider, sExceptionStmt, oCoreNeedsReset, false);
                }
            }
            if (oResult.IsSuccess)
            {
                StaticHelpers.LogIt("Success: Updating " + sOwner + "." + sTableName, "", oInstallProvider);
            }
            else
            {
                StaticHelpers.LogIt(oResult[0].Description, "", oInstallProvider);
            }

            return oResult;
        }

        private Result CreateOrUpdateMDTables(string sPath, string sFile, bool bRemoveAllDBLinkage, CDBProvider oInstallProvider, bool bWarnOnly)
        {
            Result oResult = Result.Success;
            string[] sMetaDataCreateStmts = null;
            string sCompleteFile = null;
            TableConverter oTable = new TableConverter(true, oInstallProvider);
            bool bDBPendingModifcationExist = false;

            oResult = ReadEntireFile(sPath, sFile, out sCompleteFile);
            if (oResult.IsSuccess)
            {
                oResult = GetArrayofStmts(null, null, sCompleteFile, null, null, "/**/", out sMetaDataCreateStmts);
            }

            // Checked once, before the loop. An existing table is emptied so this run starts with
            // no leftover rows. A missing table, including an old one that the check dropped, is
            // created in the loop below.
            bDBPendingModifcationExist = DoesDBPendingModifcationExist(oInstallProvider);
            if (oResult.IsSuccess && bDBPendingModifcationExist)
            {
                oResult = ClearPendingModificationsTable(oInstallProvider);
            }
            if (oResult.IsSuccess)
            {
                // The loop condition also tests oResult, so the first failing statement ends the
                // loop.
                for (int iStmtCount = sMetaDataCreateStmts.Length,iStmt=0; oResult.IsSuccess && iStmt < iStmtCount; iStmt++)
                {
                    string sCommand = sMetaDataCreateStmts[iStmt];
                    if (oResult.IsSuccess && sCommand.Trim().Length > 0)
                    { //Insure that we DO have an assumed create statement (as the split(~) may return an empty value).
                        string sCreateTable = StaticHelpers.ExtractJustCreateTableTopSection(sCommand);
                        string sCreateSequence = StaticHelpers.ExtractJustCreateSequenceSection(sCommand);
                        string sCreateIndex = StaticHelpers.ExtractIndexStmts(sCommand);

                        // The pending table is created with plain statements, bypassing
                        // TableConverter, when it did not exist before this run.
                        if (!bDBPendingModifcationExist && (sCommand.IndexOf("CREATE TABLE METADATA.DBPENDINGMODIFICATIONS") > -1))
                        {
                            oResult = StaticHelpers.ExecuteANonQuery(sCreateTable, oInstallProvider, false);
                            if (oResult.IsSuccess && sCreateSequence != null)
                            {
                                oResult = StaticHelpers.ExecuteANonQuery(sCreateSequence, oInstallProvider, false);
                            }
                        }
                        else
                        {
                            oResult = oTable.AddCreateOrAlterCommands(sCreateTable, sCreateSequence, sCreateIndex, "", "", bRemoveAllDBLinkage);
                            // Sequence text longer than 15 characters is also passed to
                            // TableConverter.AddSequence. Shorter text is treated as no sequence.
                            if (oResult.IsSuccess && sCreateSequence != null && sCreateSequence.Length > 15)
                            {
                                oResult = oTable.AddSequence(sCreateSequence, oInstallProvider);
                            }
                        }
                    }
                }
                if (oResult.IsSuccess)
                {
                    oResult = ProcessAllPendingModifications(oInstallProvider, bWarnOnly, false, null);                    
                }

                if (oResult.IsSuccess)
                {
                    if (bRemoveAllDBLinkage)
                    {
                        // Created only in the unlinked pass. Failures, such as an index that
                        // already exists on a repeated run, are not checked.
                        StaticHelpers.ExecuteANonQuery("CREATE INDEX NDX_DBCOLUMN_TEMP ON METADATA.DBCOLUMN(COLUMNKEY)", oInstallProvider, false);
                        StaticHelpers.ExecuteANonQuery("CREATE INDEX NDX_DBCOLUMN_TEMP2 ON METADATA.DBCOLUMN(TABLEKEY)", oInstallProvider, false);
                        StaticHelpers.ExecuteANonQuery("CREATE INDEX NDX_PRODUCTFAMILY_TEMP ON METADATA.PRODUCTFAMILY(PRODFAMILYKEY)", oInstallProvider, false);
                        StaticHelpers.ExecuteANonQuery("CREATE INDEX NDX_DBTABLE_TEMP ON METADATA.DBTABLE(TABLEKEY)", oInstallProvider, false);
                        StaticHelpers.ExecuteANonQuery("CREATE INDEX NDX_DBCONSTRAINT_TEMP ON METADATA.DBCONSTRAINT(CONSTRAINTKEY)", oInstallProvider, false);
                        StaticHelpers.ExecuteANonQuery("CREATE INDEX NDX_DBINDEX_TEMP ON METADATA.DBINDEX(INDEXKEY)", oInstallProvider, false);
                        StaticHelpers.ExecuteANonQuery("CREATE INDEX NDX_DBCHECKCONSTRAINT_TEMP ON METADATA.DBCHECKCONSTRAINT(CHECKCONSTRAINTKEY)", oInstallProvider, false);
                    }
                }
            }
            return oResult;
        }

        private Result UpdateLatestChangeDttm(CDBProvider oProvider)
        {
            return UpdateLatestChangeDttm(oProvider, null);
        }
        /// <summary>
        /// Stamps LATESTCHANGEDTTM with the server clock on DBTABLE rows reached from each
        /// modified-key set. Table keys match directly; column keys go through DBCOLUMN;
        /// enumeration collection keys go through DBCHECKCONSTRAINT and DBCOLUMN; the domain set is
        /// matched against DOMAINKEY. For m_htColumnKeys holding 101 and 102, the tables owning
        /// those columns are stamped. Each step runs only after the previous one succeeded.
        /// </summary>
        private Result UpdateLatestChangeDttm(CDBProvider oProvider, IStatusInformer statusInformer)
        {
            Result oResult = Result.Success;
            string sUpdate = null;
            string sDateNow = "GETDATE()";
            if ((oProvider.DBProviderType == ProviderType.Oracle)||(oProvider.DBProviderType == ProviderType.OracleODBC))
            {
                sDateNow = "SYSDATE";
            }

            string sUpdateFragment = " SET LATESTCHANGEDTTM=" + sDateNow + " ";

            if (oResult.IsSuccess)
            {
                sUpdate = "UPDATE METADATA.DBTABLE "+sUpdateFragment+"WHERE TABLEKEY IN ({0})";
                oResult = UpdateLatestChangeDttm(oProvider, sUpdate, m_htTableKeys, statusInformer);
            }
            if (oResult.IsSuccess)
            {
                sUpdate = "UPDATE METADATA.DBTABLE"+sUpdateFragment+"WHERE TABLEKEY IN ( SELECT TABLEKEY FROM METADATA.DBCOLUMN WHERE COLUMNKEY IN ({0}))";
                oResult = UpdateLatestChangeDttm(oProvider, sUpdate, m_htColumnKeys, statusInformer);
            }
            if (oResult.IsSuccess)
            {
                sUpdate = "UPDATE METADATA.DBTABLE"+sUpdateFragment+"WHERE TABLEKEY IN ( SELECT TABLEKEY FROM METADATA.DBCOLUMN WHERE COLUMNKEY IN (SELECT COLUMNKEY FROM METADATA.DBCHECKCONSTRAINT WHERE ENUMCOLLKEY IN ({0})))";
                oResult = UpdateLatestChangeDttm(oProvider, sUpdate, m_htEnumCollKeys, statusInformer);
            }
            if (oResult.IsSuccess)
            {
                sUpdate = "UPDATE METADATA.DBTABLE"+sUpdateFragment+"WHERE TABLEKEY IN ( SELECT TABLEKEY FROM METADATA.DBCOLUMN WHERE DOMAINKEY IN ({0}))";
                oResult = UpdateLatestChangeDttm(oProvider, sUpdate, m_htDomainKeys, statusInformer);
            }
            // On failure the last attempted statement is appended to the result to show where the
            // update stopped.
            if (oResult.HasFailed)
            {
                oResult += new Result(oResult.Code, oResult.Severity, "See preceding error. Failed on " + sUpdate);
            }
            return oResult;
        }
        private Result UpdateLatestChangeDttm(CDBProvider oProvider, string sSqlStmt, Hashtable htItem)
        {
            return UpdateLatestChangeDttm(oProvider, sSqlStmt, htItem, null);
        }
        /// <summary>
        /// ProcessNonQueryInStmt fills the {0} placeholder from the key set's entries and passes
        /// the informer on for progress.
        /// </summary>
        private Result UpdateLatestChangeDttm(CDBProvider oProvider, string sSqlStmt, Hashtable htItem, IStatusInformer statusInformer)
        {
            return StaticHelpers.ProcessNonQueryInStmt(oProvider, sSqlStmt, htItem, false, statusInformer);
        }

        /// <summary>
        /// Maps a METADATA table to the column that names its parent and the modified-key set that
        /// column feeds, with an optional second pair. Tables outside the switch, such as
        /// PRODUCTFAMILY and SYSTEMLICENSE, get null for all four outputs. The sets handed out are
        /// the instance fields themselves, so callers add to them directly.
        /// </summary>
        private Result SetReferencesForLatestChangeInfo(string sTableName, out string sModifiedParentColumnName, out Hashtable htModifiedParentHashtable, out string sModifiedParentColumnName2, out Hashtable htModifiedParentHashtable2)
        {
            Result oResult = Result.Success;

            sModifiedParentColumnName = null;
            sModifiedParentColumnName2 = null;
            htModifiedParentHashtable = null;
            htModifiedParentHashtable2 = null;
                            
            //Get parent for flagging as out of synch.....
            switch (sTableName)
            {
                case "DBTABLE":
                case "DBCONSTRAINT":
                case "DBINDEX":
                    sModifiedParentColumnName = "TABLEKEY";
                    htModifiedParentHashtable = m_htTableKeys;
                    break;
                case "DBCOLUMN":
                    sModifiedParentColumnName = "TABLEKEY";
                    htModifiedParentHashtable = m_htTableKeys;
                    sModifiedParentColumnName2 = "COLUMNKEY";
                    htModifiedParentHashtable2 = m_htDomainKeys;
                    break;
                case "DBCOLUMNCONSTRAINTLINK":
                case "DBCOLUMNINDEXLINK":
                    sModifiedParentColumnName = "COLUMNKEY";
                    htModifiedParentHashtable = m_htColumnKeys;
                    break;
                case "DBCHECKCONSTRAINT":
                    sModifiedParentColumnName = "COLUMNKEY";
                    htModifiedParentHashtable = m_htColumnKeys;
                    sModifiedParentColumnName2 = "TABLEKEY";
                    htModifiedParentHashtable2 = m_htTableKeys;
                    break;
                case "DBENUM":
                case "DBENUMCOLL":
                    sModifiedParentColumnName = "ENUMCOLLKEY";
                    htModifiedParentHashtable = m_htEnumCollKeys;
                    break;
            }

            return oResult;
        }

        /// <summary>
        /// Logs a warning naming each table in oCircularRefs, looking each name up in DBTABLE by
        /// key. A null collection returns success at once. The last query's result is returned.
        /// </summary>
        private Result ReportCircularRefs(StringCollection oCircularRefs, CDBProvider oProvider)
        {
            Result oResult = Result.Success;
            DataSet oTableNameSet = null;

            if (oCircularRefs == null)
            {
                return oResult;
            }

            foreach (string sTableKey in oCircularRefs)
            {
                string sSQL = "Select Name from Metadata.DBTABLE where tablekey = " + sTableKey;
                oResult = StaticHelpers.ExecuteAQuery(sSQL, oProvider, out oTableNameSet, false);
                if (oResult.IsSuccess)
                {
                    string sTableName = oTableNameSet.Tables[0].Rows[0]["NAME"].ToString();
                    StaticHelpers.LogIt("Warning: Table " + sTableName + " will not be created due to possible circular reference.", "", oProvider);
                }
            }
            return oResult;
        }
        
        /// <summary>
        /// Removes index definitions of the given tables. It first deletes index links with
        /// INDEXKEY below 1000000 on columns of those tables, then every index, from any table,
        /// that has no link left. Keys are joined as '3, 8, 12' into the IN list.
        /// </summary>
        private Result RemoveIndexDefinitions(ArrayList aIndexTableKeys, CDBProvider oInstallProvider)
        {
            Result oResult = Result.Success;
            string sTableKeys = null;
            foreach (object oKey in aIndexTableKeys)
            {
                if (sTableKeys == null)
                {
                    sTableKeys = oKey.ToString();
                }
                else
                {
                    sTableKeys = sTableKeys + ", " + oKey.ToString();
                }
            }
            string sDeleteIndexLinks = "DELETE METADATA.DBCOLUMNINDEXLINK WHERE COLUMNKEY IN (SELECT COLUMNKEY FROM METADATA.DBCOLUMN WHERE TABLEKEY IN (" + sTableKeys + ")) AND INDEXKEY < 1000000 ";
            string sDeleteIndexes = "DELETE METADATA.DBINDEX WHERE INDEXKEY NOT IN (SELECT INDEXKEY FROM METADATA.DBCOLUMNINDEXLINK)";
            
            oResult = StaticHelpers.ExecuteANonQuery(sDeleteIndexLinks, oInstallProvider, false);
            if (oResult.IsSuccess)
            {
                oResult = StaticHelpers.ExecuteANonQuery(sDeleteIndexes, oInstallProvider, false);
            }
            return oResult;
        }
        
        /// <summary>
        /// Reports a new install unless the lookup for the default user returns the very
        /// Result.Success instance. Any other result object counts as new. SQL Server matches the
        /// name as stored; other vendors compare it uppercased.
        /// </summary>
        private bool IsANewInstall(CDBProvider oInstallProvider) 
        {
            Result oResult = Result.Success;
            DataSet oDataSet = null;
            bool bResult = true;

            if (oInstallProvider.PlatformVendor == PlatformVendor.SQLServer)
            {
                oResult = StaticHelpers.ExecuteAQuery("SELECT USRNAME FROM CORE_ACCESSCONTROL.ZACCUSR WHERE USRNAME LIKE 'WELRIRIX8'", oInstallProvider, out oDataSet);
            }
            else
            {
                oResult = StaticHelpers.ExecuteAQuery("SELECT USRNAME FROM CORE_ACCESSCONTROL.ZACCUSR WHERE UPPER(USRNAME) LIKE 'WELRIRIX8'", oInstallProvider, out oDataSet);
            }
            if (object.ReferenceEquals(oResult, Result.Success))
            {
                bResult = false;
            }

            return bResult;
        }
        
        /// <summary>
        /// Agency-only runs never reset tables owned by WELRIRIX families.
        /// </summary>
        private Result SetTablesToNeedingUpdating(ArrayList aTableKeys, CDBProvider oProvider, bool bAgencyOnly)
        {
            Result oResult = Result.Success;
            string sSQL = null;
            if (bAgencyOnly)
            {
                sSQL = "UPDATE METADATA.DBTABLE SET SYNCHRONIZEDDTTM = NULL WHERE TABLEKEY IN ({0}) AND PRODFAMILYKEY NOT IN (SELECT PRODFAMILYKEY FROM METADATA.PRODUCTFAMILY WHERE UPPER(OWNER) LIKE 'WELRIRIX')";
            }
            else
            {
                sSQL = "UPDATE METADATA.DBTABLE SET SYNCHRONIZEDDTTM = NULL WHERE TABLEKEY IN ({0})";
            }

            // Keys are stored in the Hashtable under 0, 1, 2 and so on, so duplicate table keys in
            // the list are all kept. ProcessNonQueryInStmt builds the IN list from the values.
            int iCounter = 0;
            Hashtable oTableKeys = new Hashtable();
            foreach (Object oTableKey in aTableKeys)
            {
                oTableKeys.Add(iCounter++, oTableKey);
            }
            oResult = StaticHelpers.ProcessNonQueryInStmt(oProvider, sSQL, oTableKeys, true);

            return oResult;
        }

        /// <summary>
        /// Iterates the input "LicensedTables" and adds missing ProductFamiles to the end of the "ProductFamilies" collection.
        /// </summary>
        /// <param name="LicensedTables"></param>
        /// <param name="ProductFamilies"></param>
        private void AppendLicensedTableInformation(DataSet LicensedTables, ArrayList ProductFamilies)
        {
            foreach (DataRow oRow in LicensedTables.Tables[0].Rows)
            {
                // Names are uppercased before the Contains test, and Contains is case-sensitive. A
                // purchase 'Core.Data' and a licensed row 'core.data' therefore leave both
                // 'Core.Data' and 'CORE.DATA' in the list. A null LicensedTables throws here.
                string sProdFamily = oRow["ProductFamily"].ToString().ToUpper();
                if (!ProductFamilies.Contains(sProdFamily))
                {
                    ProductFamilies.Add(sProdFamily);
                }
            }
        }

        #region Code moved to the MDInstaller from the IMDInstaller (just to breathe some life into the class).
        /// <summary>
        /// The import sequence behind ImportMetaData. It records the log key, rebuilds the METADATA
        /// tables with linkages removed, records the log key again, reloads enumerations, flags
        /// families for deletion, imports each licensed family's files, stamps changed tables,
        /// purges leftovers, and finally rebuilds the tables with linkages. The early steps and the
        /// family loop stop at the first failure. The purge steps' results are not kept, and the
        /// relinking rebuild runs regardless, its result added to the others.
        /// </summary>
        private Result UpdateMDTablesAndImportMDData(string sLocal, ArrayList oAgencyPFPurchases, CDBProvider oInstallProvider, IStatusInformer oStatusReporter, bool bForceFullColumnCheck, bool bAllLicensesSelected, DataSet LicensedTables)
        {
            Result oResult = Result.Success;
            string sSqlStmts = null;
            int iCurrentStartingLogKey = 0; //Used to set the DBLog key - so that we can clean out Foreign Key stmts that may have failed for portions of the deployment which created the perfect scenario for the Foreign Key to work.
            oResult = SetStartingLogKey(oInstallProvider);
            if (oResult.IsSuccess)
            {
                GetStartingLogKey(out iCurrentStartingLogKey);
            }

            if (oInstallProvider.PlatformVendor == PlatformVendor.SQLServer)
            {
                sSqlStmts = m_sMDCreateFileNameSqlServer;
            }
            else
            {
                sSqlStmts = m_sMDCreateFileNameOracle;
            }

            // Must run before any family import, because it fills the table names and key lists
            // that ProcessMDXmlFiles and PopulateMDTablesWithData rely on.
            oResult = CreateMetaDataInfoCollection(m_sPath_GeneralFiles, sSqlStmts);
            if (oResult.IsSuccess)
            {
                // Makes sure a 'MetaData' owner exists before its tables are created.
                oResult = StaticHelpers.CreateTableOwner(oInstallProvider, "MetaData");
            }
            if (oResult.IsSuccess)
            {
                oStatusReporter.SetStatusInformation("Updating MetaData table structures. (Removing database linkages.)");
                oResult = CreateOrUpdateMDTables(m_sPath_GeneralFiles, sSqlStmts, true, oInstallProvider, true);
            }
            if (oResult.IsSuccess)
            {
                // The log key is read again after the rebuild, because that rebuild processes
                // pending modifications and may have logged entries.
                oResult = SetStartingLogKey(oInstallProvider);
                if (oResult.IsSuccess)
                {
                    GetStartingLogKey(out iCurrentStartingLogKey);
                }
            }
            
                        
            if (oResult.IsSuccess)
            {
                oResult = ImportEnumerations(oInstallProvider, oStatusReporter, bForceFullColumnCheck);
            }
            if (oResult.IsSuccess)
            {
                // A full wipe happens only when every license is selected and a full column check
                // is forced; then all families below key 1000000 are flagged together. In every
                // other case each family is flagged inside the loop, just before its own import.
                if (bAllLicensesSelected)
                {
                    if (bForceFullColumnCheck)
                    {
                        oResult = FlagAllForDeletion(oInstallProvider);
                    }
                }
            }
            if (oResult.IsSuccess)
            {
                // Cloned so that AppendLicensedTableInformation does not extend the caller's list.
                // Families named only in LicensedTables are appended after the purchased ones.
                ArrayList LicensedProducts = (ArrayList)oAgencyPFPurchases.Clone();
                AppendLicensedTableInformation(LicensedTables, LicensedProducts);

                foreach (string sProdFamily in LicensedProducts)
                {
                    oStatusReporter.SetStatusInformation("Importing " + sProdFamily);
                    if (!bAllLicensesSelected || !bForceFullColumnCheck)
                    {
                        oResult = FlagForDeletion(sProdFamily, oInstallProvider);
                    }
                    if (oResult.IsSuccess)
                    {
                        oResult = ProcessMDXmlFiles(sLocal, m_sPath_ProductFamilies, sProdFamily, oInstallProvider, oStatusReporter, bForceFullColumnCheck);
                    }
                    // A failed family ends the loop. ProcessMDXmlFiles already turns file-read
                    // failures into success, so only flagging or copy failures get here.
                    if (oResult.HasFailed)
                    {
                        break;
                    }
                }
            }

            if (oResult.IsSuccess)
            {
                oStatusReporter.SetStatusInformation("Date stamping records imported.");
                // Stamps the tables whose metadata changed during this import, using the
                // modified-key sets the copies filled.
                oResult = UpdateLatestChangeDttm(oInstallProvider, oStatusReporter);
            }
            if (oResult.IsSuccess)
            {
                oStatusReporter.SetStatusInformation("Cleaning imported metadata.");
                // Deletes rows still flagged 'TODELETE' and rows whose parents are gone. Its
                // result is not assigned, so the following steps run regardless.
                DeleteFlaggedRecords(oInstallProvider);
            }
            if (oResult.IsSuccess)
            {
                RemoveOrphanedRecords(oInstallProvider);
            }
            if (oResult.IsSuccess)
            {
                // Resets DBCOLUMN.DEFAULTVALUE values of a single space to NULL. A single space is
                // the form the import writes for empty text on Oracle.
                FixXMLImportInconsitecies(oInstallProvider);
            }
            oStatusReporter.SetStatusInformation("Updating MetaData table structures. (Adding database linkages.)");
            // Second rebuild, with linkages restored. It runs even when earlier steps failed, and
            // its result is added to theirs.
            oResult += CreateOrUpdateMDTables(m_sPath_GeneralFiles, sSqlStmts, false, oInstallProvider, false);

            // Restores the log key read after the first rebuild, because the rebuild just above
            // changed it through ProcessAllPendingModifications.
            m_iStartingLogKey = iCurrentStartingLogKey;
            return oResult;
        }
        #endregion

        /// <summary>
        /// Returns whether METADATA.DBPENDINGMODIFICATIONS exists in its current form. If COUNT(*)
        /// fails, the table is treated as absent. If COUNT(ORDERING) fails, the table exists
        /// without that column, so it is dropped and reported absent. CreateOrUpdateMDTables then
        /// creates it afresh.
        /// </summary>
        private bool DoesDBPendingModifcationExist(CDBProvider oInstallProvider)
        {
            Result oResult = Result.Success;
            bool bDBPendingModifcationExist = true;
            DataSet oDBPendingModSet = null;
            oResult = StaticHelpers.ExecuteAQuery("SELECT COUNT(*) FROM METADATA.DBPENDINGMODIFICATIONS", oInstallProvider, out oDBPendingModSet, false);
            if (oResult.HasFailed)
            {
                bDBPendingModifcationExist = false;
            }
            else
            {
                oResult = StaticHelpers.ExecuteAQuery("SELECT COUNT(ORDERING) FROM METADATA.DBPENDINGMODIFICATIONS", oInstallProvider, out oDBPendingModSet, false);
                if (oResult.HasFailed)
                {
                    StaticHelpers.ExecuteANonQuery("DROP TABLE METADATA.DBPENDINGMODIFICATIONS", oInstallProvider, false); //We are in a multi-version state; the table already exists, but BEFORE the data fix.
                    bDBPendingModifcationExist = false; //we took that step.
                }
            }
            return bDBPendingModifcationExist;
        }

        #region Lock methods
        /// <summary>
        /// Takes the lock unless this instance already holds it. CanWeAttemptALock refuses with
        /// 31010 when the lock row already has a start time; otherwise LockProcessState writes this
        /// user and the time. The flag is set only on success.
        /// </summary>
        private Result GetLockOnInstallProcessing(string sUser, CDBProvider oProvider)
        {
            Result oResult = Result.Success;
            bool bOKToAttemptALock = false;
            if (!m_bAlreadyLocked)
            {
                oResult = CanWeAttemptALock(oProvider, out bOKToAttemptALock);
                if (oResult.IsSuccess)
                {
                    if (bOKToAttemptALock)
                    {
                        // A failed update, other than on a missing lock table, leaves
                        // m_bAlreadyLocked unset.
                        oResult = LockProcessState(sUser, oProvider);
                    }
                }
                if (oResult.IsSuccess)
                {
                    m_bAlreadyLocked = true;
                }
            }
            return oResult;
        }
        /// <summary>
        /// Clears STARTDTTM on every DBINPROCESSSTATE row, which CanWeAttemptALock reads as free.
        /// The in-memory flag is dropped only when that update succeeded.
        /// </summary>
        private Result ReleaseLockOnInstallProcessing(CDBProvider oProvider)
        {
            Result oResult = Result.Success;

            if (m_bAlreadyLocked)
            {
                string sUpdateStmt = "UPDATE METADATA.DBINPROCESSSTATE SET STARTDTTM = NULL ";
                oResult = StaticHelpers.ExecuteANonQuery(sUpdateStmt, oProvider, false);
                if (oResult.IsSuccess)
                {
                    m_bAlreadyLocked = false;
                }
            }
            return oResult;
        }
        /// <summary>
        /// Decides whether the lock is free. After making sure a lock row exists, any row with a
        /// start time means someone holds the lock, and the result is error 31010 naming that row's
        /// MODBY. SQL Server also treats a zero STARTDTTM as free. Code 6006 from the row check
        /// counts as free as well, matching LockProcessState.
        /// </summary>
        private Result CanWeAttemptALock(CDBProvider oProvider, out bool bOKToAttempt)
        {
            Result oResult = Result.Success;
            bOKToAttempt = false;

            oResult = InsureWeHaveOurLockUnlockRecord(oProvider);
            if (oResult.IsSuccess)
            {
                DataSet oDataSet = null;
                string sSelectStmt = null;
                if (oProvider.PlatformVendor == PlatformVendor.SQLServer)
                {
                    sSelectStmt = "SELECT MODBY FROM METADATA.DBINPROCESSSTATE WHERE STARTDTTM IS NOT NULL AND STARTDTTM <> 0";
                }
                else
                {
                    sSelectStmt = "SELECT MODBY FROM METADATA.DBINPROCESSSTATE WHERE STARTDTTM IS NOT NULL";
                }
                oResult = StaticHelpers.ExecuteAQuery(sSelectStmt, oProvider, out oDataSet, false);
                if (oResult.IsSuccess && !oResult.IsNoDataFound)
                {
                    oResult = new Result(31010, ResultSeverity.Error, "The database is being processed on by " + oDataSet.Tables[0].Rows[0]["MODBY"].ToString());
                }
                else if (oResult.IsSuccess)
                {
                    bOKToAttempt = true;
                    oResult = Result.Success;
                }
            }
            else if (oResult.Code == 6006)
            {
                bOKToAttempt = true;
                oResult = Result.Success;
            }

            return oResult;
        }
        /// <summary>
        /// Makes sure a lock row exists by looking for INPROCESSKEY 1000 and inserting a row with
        /// NULL STARTDTTM when none is found. The inserted key is generated, by the database on SQL
        /// Server and from ZEQ_DBINPROCESSSTATE on Oracle; it is not set to 1000.
        /// </summary>
        private Result InsureWeHaveOurLockUnlockRecord(CDBProvider oProvider)
        {
            Result oResult = Result.Success;
            DataSet oDataSet = new DataSet();
            string sSelectStmt = "SELECT * FROM METADATA.DBINPROCESSSTATE WHERE " +
                       "INPROCESSKEY = 1000";
            oResult = StaticHelpers.ExecuteAQuery(sSelectStmt, oProvider, out oDataSet, false);
            if (oResult.IsSuccess && oResult.IsNoDataFound)
            {
                if (oProvider.PlatformVendor == PlatformVendor.SQLServer)
                {
                    oResult = StaticHelpers.ExecuteANonQuery("INSERT INTO METADATA.DBINPROCESSSTATE (STARTDTTM) VALUES(NULL)", oProvider, false);
                }
                else
                {
                    oResult = StaticHelpers.ExecuteANonQuery("INSERT INTO METADATA.DBINPROCESSSTATE (INPROCESSKEY, STARTDTTM) VALUES(METADATA.ZEQ_DBINPROCESSSTATE.NEXTVAL, NULL)", oProvider, false);
                }
            }
            return oResult;
        }
        /// <summary>
        /// Writes the current time and the user into every DBINPROCESSSTATE row. The installer's
        /// fixed caller name is replaced by the machine name from SystemInformation. Quotes are
        /// doubled so a name containing an apostrophe stays one SQL literal.
        /// </summary>
        private Result LockProcessState(string sUser, CDBProvider oProvider)
        {
            Result oResult = Result.Success;
            if (sUser == "Windows Installer Application")
            {
                sUser = System.Windows.Forms.SystemInformation.ComputerName;
            }

            string sNow = "GetDate()";
            if ((oProvider.DBProviderType == ProviderType.Oracle) || (oProvider.DBProviderType == ProviderType.OracleODBC))
            {
                sNow = "SYSDATE";
            }

            string sSQL = "UPDATE METADATA.DBINPROCESSSTATE SET STARTDTTM = " + sNow + ", " +
                          "MODBY = '" + (sUser ?? "").Replace("'", "''") + "'";
            oResult = StaticHelpers.ExecuteANonQuery(sSQL, oProvider, false);
            // A missing lock table counts as free, as in CanWeAttemptALock.
            if (oResult.Code == 6006)
            {
                oResult = Result.Success;
            }

            return oResult;
        }
        /// <summary>
        /// Same update as LockProcessState, without the free-lock check or the machine-name
        /// substitution. The flag is set when the update succeeds.
        /// </summary>
        private Result StealLockAway(string sUser, CDBProvider oProvider)
        {
            Result oResult = Result.Success;
            string sNow = "GetDate()";
            if ((oProvider.DBProviderType == ProviderType.Oracle) || (oProvider.DBProviderType == ProviderType.OracleODBC))
            {
                sNow = "SYSDATE";
            }

            string sSQL = "UPDATE METADATA.DBINPROCESSSTATE SET STARTDTTM = " + sNow + ", " +
                          "MODBY = '" + (sUser ?? "").Replace("'", "''") + "'";
            oResult = StaticHelpers.ExecuteANonQuery(sSQL, oProvider, false);
            if (oResult.IsSuccess)
            {
                m_bAlreadyLocked = true;
            }
            return oResult;
        }
        #endregion
        
        /// <summary>
        /// Drops foreign keys that reference this table from the table itself. Candidates come from
        /// a stored procedure on SQL Server, and on Oracle from ALL_CONSTRAINTS entries referencing
        /// the table's primary or unique key. Only rows whose FK table is this table, and whose
        /// owner equals the family name with dots as underscores, are dropped, so family
        /// 'Core.Data' matches owner 'CORE_DATA'. The first failed drop ends the loop.
        /// </summary>
        private Result RemoveForeignKeysToSelf(string sPFName, string sTblName, CDBProvider oProvider)
        {
            Result oResult = Result.Success;

            DataSet oDataSet = new DataSet();
            if (oProvider.PlatformVendor == PlatformVendor.SQLServer)
            {
                oResult = StaticHelpers.ExecuteAQuery("EXEC usp_welririx_fkeys " + sTblName + ", " + sPFName, oProvider, out oDataSet, false);
            }
            else
            {
                oResult = StaticHelpers.ExecuteAQuery("SELECT FKCON.CONSTRAINT_NAME FK_NAME, FKCON.OWNER FKTABLE_OWNER, FKCON.TABLE_NAME FKTABLE_NAME FROM ALL_CONSTRAINTS FKCON WHERE R_CONSTRAINT_NAME IN (SELECT PKCON.CONSTRAINT_NAME FROM ALL_CONSTRAINTS PKCON WHERE (PKCON.CONSTRAINT_TYPE = 'P' OR PKCON.CONSTRAINT_TYPE = 'U') AND PKCON.OWNER LIKE '" + sPFName.ToUpper() + "' AND PKCON.TABLE_NAME LIKE '" + sTblName.ToUpper() + "')", oProvider, out oDataSet, false);   
            }

            if (oResult.IsSuccess)
            {
                foreach (DataRow oDataRow in oDataSet.Tables[0].Rows)
                {
                    string sFKTblName = oDataRow["FKTABLE_NAME"].ToString();
                    string sFKOwnerName = oDataRow["FKTABLE_OWNER"].ToString();
                    string sFK_Name = oDataRow["FK_NAME"].ToString();

                    if (sFKTblName.ToUpper().CompareTo(sTblName.ToUpper()) == 0 && sFKOwnerName.ToUpper().CompareTo(sPFName.Replace(".", "_").ToUpper()) == 0)
                    {
                        string sDeleteFK = "ALTER TABLE " + sFKOwnerName + "." + sFKTblName + " DROP CONSTRAINT " + sFK_Name;
                        oResult = StaticHelpers.ExecuteANonQuery(sDeleteFK, oProvider);
                    }
                    if (oResult.HasFailed)
                    {
                        break;
                    }
                }
            }
            return oResult;
        }
        /// <summary>
        /// Recreates self-referencing foreign keys from metadata. Every column pair found for the
        /// table, with deployable columns on both sides, is folded into one ADD FOREIGN KEY. ON
        /// DELETE CASCADE is added when the first row's DELETERULE is 'C'. For example, FK column
        /// PARENTID pointing to ID gives 'ALTER TABLE Fam.T ADD FOREIGN KEY (PARENTID) REFERENCES
        /// Fam.T(ID)'. No matching rows means no statement and success.
        /// </summary>
        private Result ReapplyDefinedForeignKeysToSelf(string sPFName, string sTblName, CDBProvider oProvider)
        {
            Result oResult = Result.Success;
            string sCreateStmt = null;
            string sCreateFKColumnList = null;
            string sCreatePKColumnList = null;
            string sOptionalOnDeleteStatementPulledFromDB = null;
            DataSet oDataSet = new DataSet();

            string sFKSql = "SELECT COL.NAME FKCOLNAME, REFCOL.NAME PKCOLNAME, CON.DELETERULE FROM METADATA.DBCOLUMN COL, METADATA.DBCOLUMNCONSTRAINTLINK LINK, METADATA.DBCONSTRAINT CON, METADATA.DBCOLUMN REFCOL, METADATA.DBTABLE TBL, METADATA.DBTABLE REFTBL WHERE LINK.CONSTRAINTKEY = CON.CONSTRAINTKEY AND COL.COLUMNKEY = LINK.COLUMNKEY AND REFCOL.COLUMNKEY = LINK.REFCOLUMNKEY AND COL.TABLEKEY = TBL.TABLEKEY AND REFCOL.TABLEKEY = REFTBL.TABLEKEY AND COL.READYFORDEPLOYMENT = 'Y' AND REFCOL.READYFORDEPLOYMENT = 'Y' AND TBL.NAME LIKE '" + sTblName + "' AND REFTBL.NAME LIKE '" + sTblName + "' ";
            oResult = StaticHelpers.ExecuteAQuery(sFKSql, oProvider, out oDataSet, false);
            if(oResult.IsSuccess && !oResult.IsNoDataFound)
            {
                foreach(DataRow oDataRow in oDataSet.Tables[0].Rows)
                {
                    if(sCreatePKColumnList == null)
                    {
                        sCreatePKColumnList = "(" + oDataRow["PKCOLNAME"].ToString();
                        sCreateFKColumnList = "(" + oDataRow["FKCOLNAME"].ToString();
                    }
                    else
                    {
                        sCreatePKColumnList = sCreatePKColumnList + "," + oDataRow["PKCOLNAME"].ToString();
                        sCreateFKColumnList = sCreateFKColumnList + "," + oDataRow["FKCOLNAME"].ToString();
                    }
                }
                sCreatePKColumnList += ")";
                sCreateFKColumnList += ")";
                sOptionalOnDeleteStatementPulledFromDB = "";
                if (oDataSet.Tables[0].Rows[0]["DELETERULE"].ToString().CompareTo("C") == 0)
                {
                    sOptionalOnDeleteStatementPulledFromDB = " ON DELETE CASCADE ";
                }
                sCreateStmt = "ALTER TABLE " + sPFName + "." + sTblName + " ADD FOREIGN KEY " + sCreateFKColumnList + " REFERENCES " + sPFName + "." + sTblName + sCreatePKColumnList + sOptionalOnDeleteStatementPulledFromDB;
                if (oResult.IsSuccess && sCreateStmt != null)
                {
                    oResult = StaticHelpers.ExecuteANonQuery(sCreateStmt, oProvider);
                }
            }
            return oResult;
        }
        #region Flagging for Deletion
        /// <summary>
        /// Flags every family below key 1000000 through FlagDeletes, stopping at the first failure.
        /// </summary>
        private Result FlagAllForDeletion(CDBProvider oProvider)
        {
            Result oResult = Result.Success;
            DataSet oProdDataSet = null;
            oResult = StaticHelpers.ExecuteAQuery("SELECT PRODFAMILYKEY FROM METADATA.PRODUCTFAMILY WHERE PRODFAMILYKEY < 1000000 ", oProvider, out oProdDataSet, false);
            if (oResult.IsSuccess && !oResult.IsNoDataFound)
            {
                foreach (DataRow oRow in oProdDataSet.Tables[0].Rows)
                {
                    oResult = FlagDeletes(ServerApplication.GetInt(oRow["PRODFAMILYKEY"]), oProvider);
                    if (oResult.HasFailed)
                    {
                        break;
                    }
                }
            }
            return oResult;
        }
        /// <summary>
        /// Flags one family by name. An unknown name finds no key, flags nothing and returns the
        /// lookup's result.
        /// </summary>
        private Result FlagForDeletion(string sProductFamily, CDBProvider oProvider)
        {
            Result oResult = Result.Success;

            int iPFKey = 0;
            oResult = StaticHelpers.GetProductFamilyKey(sProductFamily, oProvider, out iPFKey);
            if (oResult.IsSuccess && !oResult.IsNoDataFound)
            {
                oResult = FlagDeletes(iPFKey, oProvider);
            }
            return oResult;
        }
        private Result FixXMLImportInconsitecies(CDBProvider oProvider)
        {
            Result oResult = Result.Success;

            oResult = StaticHelpers.ExecuteANonQuery("UPDATE METADATA.DBCOLUMN SET DEFAULTVALUE = NULL WHERE DEFAULTVALUE = ' '", oProvider, false);
            
            return oResult;
        }
        /// <summary>
        /// Runs pending database modifications one at a time, in ORDERING then MODIFICATIONKEY
        /// order, skipping processed rows and rows with ORDERING 1. With bIfChecked set, only rows
        /// whose ADDBY is 'checked' are taken. Failures do not stop the pass: up to 50 are retried
        /// once afterwards, and the rest are logged. The final result is reset to success, and
        /// MarkTablesInSynch then stamps the tables with nothing left pending; its result is
        /// returned.
        /// </summary>
        public Result ProcessAllPendingModifications(CDBProvider oProvider, bool bWarnOnly, bool bIfChecked, IStatusInformer oInformer)
        {
            if (oInformer != null)
            {
                oInformer.SetStatusInformation("Processing pending database modifications.");
            }

            //we have to loop through all of this & process it one at a time. as errors are encountered, some stmts may only need to be executed once on an error occuring
            Result oResult = Result.Success;
            DataSet oDataSet = null;
            Hashtable oProcessOnceOnly = new Hashtable(0);
            // The log key is refreshed for this pass. If DBLOG cannot be read, the key is set to 0
            // and the pass continues.
            oResult = SetStartingLogKey(oProvider);
            if (oResult.HasFailed)
            {
                m_iStartingLogKey = 0;
                oResult = Result.Success;
            }
            if (bIfChecked)
            {
                oResult = StaticHelpers.ExecuteAQuery("SELECT * FROM METADATA.DBPENDINGMODIFICATIONS WHERE (PROCESSED IS NULL OR PROCESSED LIKE 'N') AND ORDERING <> 1 AND ADDBY LIKE 'checked' ORDER BY ORDERING, MODIFICATIONKEY", oProvider, out oDataSet, false);
            }
            else
            {
                oResult = StaticHelpers.ExecuteAQuery("SELECT * FROM METADATA.DBPENDINGMODIFICATIONS WHERE (PROCESSED IS NULL OR PROCESSED LIKE 'N') AND ORDERING <> 1 ORDER BY ORDERING, MODIFICATIONKEY", oProvider, out oDataSet, false);
            }
            
            if (oResult.IsSuccess && !oResult.IsNoDataFound)
            {
                var exceptionlist = new List<SqlError>();
                foreach (DataRow oDataRow in oDataSet.Tables[0].Rows)
                {
                    PendingModOrder eOrdering = (PendingModOrder)ServerApplication.GetInt(oDataRow["ORDERING"]);
                    bool bTransactionalStatement = false;
                    bool bWarnOnlyStatement = false;
                    bool bNonTransactionalStatement = false;
                    int iKey = int.Parse(oDataRow["MODIFICATIONKEY"].ToString());
                    string sSql = oDataRow["SQLSTMT"].ToString();
                    // The cast needs a non-null AFFECTEDTABLENAME; a DBNull value throws
                    // InvalidCastException.
                    string sTableName = (string)oDataRow["AFFECTEDTABLENAME"];
                    //for the oracle, it is required that we now define the indexes as being in the proper tablespaces.
                    if (oProvider.PlatformVendor == PlatformVendor.Oracle)
                    {
                        // Oracle index statements get a tablespace clause. The owner is the word
                        // before the first '.', so 'CREATE INDEX CORE_X.I_A ON CORE_X.T(A);'
                        // yields CORE_X. A trailing ';' is dropped, and ' TABLESPACE ' followed by
                        // GetTablespace's index tablespace for CORE_X is appended.
                        if (sSql.StartsWith("CREATE") && sSql.IndexOf(" INDEX ") > -1)
                        {
                            int iIndexOwner = sSql.IndexOf(".");
                            if (iIndexOwner > -1)
                            {
                                string sIndexOwner = sSql.Substring(0, iIndexOwner);
                                sIndexOwner = sIndexOwner.Substring(sIndexOwner.LastIndexOf(" ") + 1);
                                if (sSql.EndsWith(";"))
                                {
                                    sSql = sSql.Substring(0, sSql.Length - 1);
                                }
                                sSql = sSql + " TABLESPACE " + StaticHelpers.GetTablespace(StaticHelpers.TableSpaceType.Index, sIndexOwner, oProvider);
                            }
                        }
                    }
                    // AddPrivileges_Oracle statements run through the once-only path, so an identical
                    // statement text queued more than once goes to the database a single time.
                    // Later copies are still flagged as processed.
                    if (eOrdering == PendingModOrder.AddPrivileges_Oracle) //Handles Foreign Keys created multiple times even when they have failed prior
                    {
                        bTransactionalStatement = true;
                    }
                    else if (eOrdering == PendingModOrder.DropCC || eOrdering == PendingModOrder.DropColumn || eOrdering == PendingModOrder.DropFK || eOrdering == PendingModOrder.DropIndex || eOrdering == PendingModOrder.DropNullRec || eOrdering == PendingModOrder.DropPKorU) //Basic ddl statements (DBI, DBD, DBA)
                    {
                        // Drop statements run with warnings only, whatever bWarnOnly says, and go
                        // through the once-only path.
                        bWarnOnlyStatement = true;
                    }else if(eOrdering == PendingModOrder.AddPrivileges_SqlServer) //Unsure of when this would hit, but we know that it can't be done within a transaction
                    {
                        bNonTransactionalStatement = true;
                    }
                    if (oInformer != null)
                    {
                        oInformer.SetStatusInformation("Processing: " + sSql);
                    }
                    // Dispatch: Oracle privilege rows run once-only with the caller's warn flag,
                    // drops run once-only as warnings, SQL Server privilege rows run once-only
                    // without a transaction, and everything else runs plainly and is flagged only
                    // on success.
                    if (bTransactionalStatement)
                    {
                        oResult = ProcessThisCommandOnceOnly(iKey, sSql, oProvider, ref oProcessOnceOnly, bWarnOnly);
                    }
                    else if (bWarnOnlyStatement)
                    {
                        oResult = ProcessThisCommandOnceOnly(iKey, sSql, oProvider, ref oProcessOnceOnly, true);
                    }
                    else if (bNonTransactionalStatement)
                    {
                        oResult = ProcessThisCommandOnceOnlyWithoutATransaction(iKey, sSql, oProvider, ref oProcessOnceOnly, bWarnOnly);
                    }
                    else
                    {
                        oResult = ProcessThisCommand(iKey, sSql, oProvider, bWarnOnly);
                    }
                    // Per-statement logging. Successes and failures under bWarnOnly are logged at
                    // once. Other failures are held for a retry, up to 50 of them, and any beyond
                    // that are logged directly.
                    if (oResult.IsSuccess)
                    {
                        StaticHelpers.LogIt("Success", sSql, oProvider);
                    }
                    else if (bWarnOnly)
                    {
                        StaticHelpers.LogIt("Warning: " + oResult[0].Description, sSql, oProvider);
                    }
                    else if(exceptionlist.Count < 50)
                    {
                        exceptionlist.Add(new SqlError(iKey, oResult, sSql));
                    }
                    else
                    {
                        StaticHelpers.LogIt(oResult[0].Description, sSql, oProvider);
                    }
                }
                // Held failures are retried once, after all other statements in the pass have run.
                AttemptToReProcessErroredStatements(oProvider, exceptionlist);
                // oResult holds only the last statement's outcome. It is reset here, so the sync
                // marking follows every pass that gets this far.
                if (oResult.HasFailed)
                {
                    oResult = Result.Success;
                }
                if (oResult.IsSuccess)
                {
                    if (oInformer != null)
                    {
                        oInformer.SetStatusInformation("Mark tables as being \"in-synch\" with the Metadata.");
                    }
                    oResult = MarkTablesInSynch(oProvider);
                }
            }
            return oResult;
        }

        /// <summary>
        /// Retries each held statement through ProcessThisCommand with warnings off. A success
        /// flags the row processed; a failure is logged with its statement. Nothing is returned, so
        /// retry failures do not reach the caller's result.
        /// </summary>
        private void AttemptToReProcessErroredStatements(CDBProvider provider, List<SqlError> errors)
        {
            Result oInnerResult = null;
            foreach (SqlError error in errors)
            {
                oInnerResult = ProcessThisCommand(error.ModificationKey, error.SqlStatement, provider, false);
                if (!oInnerResult.IsSuccess)
                {
                    StaticHelpers.LogIt(oInnerResult[0].Description, error.SqlStatement, provider);
                }
            }
        }

        /// <summary>
        /// Flags the XML as being out of synch (Flags welririx tables as "To Delete")
        /// </summary>
        /// <param name="iProdFamilyKey"></param>
        /// <param name="oProvider"></param>
        private Result FlagDeletes(int iProdFamilyKey, CDBProvider oProvider)
        {
            Result oResult = Result.Success;

            if (oResult.IsSuccess)
            {
                // Flags cascade from the family downward, and each UPDATE selects rows by the
                // 'TODELETE' marks the earlier ones set, so the order of these statements matters.
                // The link, index and index-link steps match any row flagged 'TODELETE', including
                // rows flagged for other families earlier in the same run.
                oResult = StaticHelpers.ExecuteANonQuery("UPDATE METADATA.PRODUCTFAMILY SET ADDBY = 'TODELETE' WHERE PRODFAMILYKEY = " + iProdFamilyKey.ToString(), oProvider, true);
            }
            if (oResult.IsSuccess)
            {
                oResult = StaticHelpers.ExecuteANonQuery("UPDATE METADATA.DBTABLE SET ADDBY = 'TODELETE' WHERE PRODFAMILYKEY = " + iProdFamilyKey.ToString(), oProvider, true);
            }
            if (oResult.IsSuccess)
            {
                oResult = StaticHelpers.ExecuteANonQuery("UPDATE METADATA.DBCOLUMN SET ADDBY = 'TODELETE' WHERE TABLEKEY IN (SELECT TABLEKEY FROM METADATA.DBTABLE WHERE PRODFAMILYKEY = " + iProdFamilyKey.ToString() + ")", oProvider, true);
            }
            if (oResult.IsSuccess)
            {
                oResult = StaticHelpers.ExecuteANonQuery("UPDATE METADATA.DBCOLUMNCONSTRAINTLINK SET ADDBY = 'TODELETE' WHERE COLUMNKEY IN " +
                                   " (SELECT COLUMNKEY FROM METADATA.DBCOLUMN WHERE ADDBY LIKE 'TODELETE')", oProvider, true);
            }
            if (oResult.IsSuccess)
            {
                oResult = StaticHelpers.ExecuteANonQuery("UPDATE METADATA.DBCONSTRAINT SET ADDBY = 'TODELETE' WHERE CONSTRAINTKEY IN " +
                                   "(SELECT CONSTRAINTKEY FROM METADATA.DBCOLUMNCONSTRAINTLINK WHERE ADDBY LIKE 'TODELETE')", oProvider, true);
            }
            //Removing CheckConstraints when a column is removed
            if (oResult.IsSuccess)
            {
                // Check constraints are flagged both through the tables of this family and through
                // any flagged column.
                oResult = StaticHelpers.ExecuteANonQuery("UPDATE METADATA.DBCHECKCONSTRAINT SET ADDBY = 'TODELETE' WHERE TABLEKEY IN " +
                                   "(SELECT TABLEKEY FROM METADATA.DBTABLE WHERE PRODFAMILYKEY = " + iProdFamilyKey.ToString() + ") OR COLUMNKEY IN " +
                                   "(SELECT COLUMNKEY FROM METADATA.DBCOLUMN WHERE ADDBY LIKE 'TODELETE')", oProvider, true);
            }
            if (oResult.IsSuccess)
            {
                oResult = StaticHelpers.ExecuteANonQuery("UPDATE METADATA.DBINDEX SET ADDBY = 'TODELETE' WHERE TABLEKEY IN " +
                                   "(SELECT TABLEKEY FROM METADATA.DBTABLE WHERE ADDBY LIKE 'TODELETE')", oProvider, true);
            }
            if (oResult.IsSuccess)
            {
                oResult = StaticHelpers.ExecuteANonQuery("UPDATE METADATA.DBCOLUMNINDEXLINK SET ADDBY = 'TODELETE' WHERE INDEXKEY IN " +
                                   " (SELECT INDEXKEY FROM METADATA.DBINDEX WHERE ADDBY LIKE 'TODELETE')", oProvider, true);
            }

            return oResult;
        }

        /**
       * Tables marked for delete process, need columns (which are referenced to preserve the integrity of the constraints) set to allow null.
       * 
       * */
        private void SetDeletedColumnsToAllowNull(CDBProvider oProvider)
        {
            Result oResult = Result.Success;

            // Candidates are columns below key 1000000 whose table no longer exists in DBTABLE,
            // plus any column flagged 'TODELETE'. For each one, the database column is altered to
            // allow NULL only when the catalog says it is currently NOT NULL.
            string sSqlForDeletedColumns = "SELECT COL.COLUMNKEY FROM METADATA.DBCOLUMN COL " +
               "WHERE ( COL.TABLEKEY is not null " +
                       "AND COL.COLUMNKEY < 1000000 " +
                       "AND NOT EXISTS(SELECT 1 FROM METADATA.DBTABLE tab where COL.TABLEKEY=tab.tablekey) " + //object exists in package, but no longer exists in database
                       ") " +
               "OR COL.ADDBY LIKE 'TODELETE'";

            DataSet oDataSet;
            oResult = StaticHelpers.ExecuteAQuery(sSqlForDeletedColumns, oProvider, out oDataSet);
            if (oResult.IsSuccess && !oResult.IsNoDataFound)
            {
                foreach (DataRow colRow in oDataSet.Tables[0].Rows)
                {
                    if (colRow[0] != null)
                    {
                        DataSet oColInfoDataSet;
                        string sSqlSelectColInfo = string.Format(_selectColumnInfo, colRow[0].ToString());
                        oResult = StaticHelpers.ExecuteAQuery(sSqlSelectColInfo, oProvider, out oColInfoDataSet);

                        if (oResult.IsSuccess && !oResult.IsNoDataFound)
                        {
                            DataRow colInfoRow0 = oColInfoDataSet.Tables[0].Rows[0];
                            if (colInfoRow0[0] != null && colInfoRow0[1] != null && colInfoRow0[2] != null && colInfoRow0[3] != null)
                            {
                                // SQL Server alters with ALTER COLUMN and Oracle with MODIFY. The
                                // schema is the family name with dots as underscores.
                                string sAlterCmd = (oProvider.PlatformVendor == PlatformVendor.SQLServer) ? "ALTER COLUMN" : "MODIFY";
                                string sSchemaName = colInfoRow0[0].ToString().Replace(".", "_");
                                string sTableName = colInfoRow0[1].ToString();
                                string sColumnName = colInfoRow0[2].ToString();
                                bool DBIsRaw;
                                // The stored SQLTYPE is converted for the vendor. DBIsRaw is not
                                // read afterwards.
                                string sSqlType = CDBStmtGen.ConvertToSqlType(colInfoRow0[3].ToString(), oProvider.PlatformVendor, out DBIsRaw);
                                string sLenPrec = "";
                                if (sSqlType.IndexOf("VARCHAR") > -1 || sSqlType == "V")
                                {
                                    // Variable character types get the stored LENGTH, for example
                                    // VARCHAR(20).
                                    sLenPrec = (colInfoRow0[4] != null && !(colInfoRow0[4] is DBNull)) ? "(" + colInfoRow0[4].ToString() + ")" : "NO WAY TO HANDLE THIS";
                                }
                                else if (sSqlType == "DECIMAL" || sSqlType == "D")
                                {
                                    // The decimal suffix puts column 5, DATAPRECISION, first and
                                    // column 6, DATASCALE, second, whatever the local names
                                    // suggest: precision 10 and scale 2 give DECIMAL(10, 2).
                                    // Missing values become 0.
                                    string sPrecision = null, sScale = null;
                                    if (colInfoRow0[6] != null && !(colInfoRow0[6] is DBNull))
                                        sPrecision = colInfoRow0[6].ToString();
                                    if (sPrecision == null || sPrecision.Length == 0)
                                        sPrecision = "0";
                                    if (colInfoRow0[5] != null && !(colInfoRow0[5] is DBNull))
                                        sScale = colInfoRow0[5].ToString();
                                    if (sScale == null || sScale.Length == 0)
                                        sScale = "0";
                                    sLenPrec = "(" + sScale + ", " + sPrecision + ")";
                                }
                                else
                                {
                                    sLenPrec = ""; // no length attribute
                                }
                                sSqlType += sLenPrec;

                                string sAlterColumnNull = string.Format(_alterColumnNull, sSchemaName, sTableName, sAlterCmd, sColumnName, sSqlType);
                                bool bIsNull = false;
                                bool bHaveCheckedIsNulleable = false;

                                // The ALTER runs only if the catalog lookup succeeded and found
                                // the column not nullable; with no catalog row nothing is altered.
                                // Its result is ignored, and the method reports nothing.
                                if (oProvider.PlatformVendor == PlatformVendor.SQLServer)
                                {
                                    string sSqlCheckNull = string.Format(_checkNullSQL, sSchemaName, sTableName, sColumnName);
                                    oResult = StaticHelpers.ExecuteAQuery(sSqlCheckNull, oProvider, out oColInfoDataSet);
                                    if (oResult.IsSuccess && !oResult.IsNoDataFound)
                                    {
                                        bHaveCheckedIsNulleable = true;
                                        if (Convert.ToInt32(oColInfoDataSet.Tables[0].Rows[0][0]) == 1)
                                        {
                                            bIsNull = true;
                                        }
                                    }
                                }
                                else if (oProvider.PlatformVendor == PlatformVendor.Oracle)
                                {
                                    string sSqlCheckNull = string.Format(_checkNullOracle, sSchemaName, sTableName, sColumnName);
                                    oResult = StaticHelpers.ExecuteAQuery(sSqlCheckNull, oProvider, out oColInfoDataSet);
                                    if (oResult.IsSuccess && !oResult.IsNoDataFound)
                                    {
                                        bHaveCheckedIsNulleable = true;
                                        if (oColInfoDataSet.Tables[0].Rows[0][0].ToString() == "Y")
                                        {
                                            bIsNull = true;
                                        }
                                    }

                                }

                                if (bHaveCheckedIsNulleable && !bIsNull)
                                {
                                    StaticHelpers.ExecuteANonQuery(sAlterColumnNull, oProvider, true);
                                }
                            }
                        }
                    }
                }
            }
        }

       
        /// <summary>
        /// Deletes flagged and orphaned metadata after first relaxing NOT NULL on the affected
        /// database columns. The order is: tables that are flagged or (for keys below 1000000) have
        /// a STATUS other than 1 and 3; columns whose table is gone or that are flagged;
        /// constraints; indexes; constraint links by column and by referenced column; index links;
        /// and check constraints. Each step runs only if the previous one succeeded, and later
        /// steps rely on rows the earlier ones removed.
        /// </summary>
        private Result DeleteFlaggedRecords(CDBProvider oProvider)
        {
            Result oResult = Result.Success;

            if (oResult.IsSuccess)
            {
                SetDeletedColumnsToAllowNull(oProvider);

                string sDelete = "DELETE METADATA.DBTABLE WHERE ADDBY LIKE 'TODELETE' OR " +
                                 "(STATUS <> 3 AND STATUS <> 1 AND TABLEKEY < 1000000)";
                oResult = StaticHelpers.ExecuteANonQuery(sDelete, oProvider, true);
            }
            if (oResult.IsSuccess)
            {
                // Columns with a TABLEKEY of 1 or less are not treated as orphans, even when no
                // table matches.
                string sDelete = "DELETE METADATA.DBCOLUMN WHERE " +
                   "( METADATA.DBCOLUMN.TABLEKEY > 1 " +
                           "AND METADATA.DBCOLUMN.COLUMNKEY < 1000000 " +
                           "AND NOT EXISTS(SELECT 1 FROM METADATA.DBTABLE tab where METADATA.DBCOLUMN.TABLEKEY=tab.tablekey) " + //object exists in package, but no longer exists in database
                           ") " +
                   "OR METADATA.DBCOLUMN.ADDBY LIKE 'TODELETE'";
                oResult = StaticHelpers.ExecuteANonQuery(sDelete, oProvider, true);
            }
            if (oResult.IsSuccess)
            {
                string sDelete = "DELETE METADATA.DBCONSTRAINT WHERE ADDBY LIKE 'TODELETE' ";
                oResult = StaticHelpers.ExecuteANonQuery(sDelete, oProvider, true);
            }
            if (oResult.IsSuccess)
            {
                string sDelete = "DELETE METADATA.DBINDEX WHERE METADATA.DBINDEX.ADDBY LIKE 'TODELETE' OR " +
                     "( METADATA.DBINDEX.tablekey > 1 and METADATA.DBINDEX.indexkey<1000000 and " +
                        "NOT EXISTS(SELECT 1 FROM METADATA.DBTABLE tab where tab.tablekey=METADATA.DBINDEX.tablekey) ) ";
                oResult = StaticHelpers.ExecuteANonQuery(sDelete, oProvider, true);
            }
            if (oResult.IsSuccess)
            {
                string sDelete = "DELETE METADATA.DBCOLUMNCONSTRAINTLINK WHERE " +
                              "( METADATA.DBCOLUMNCONSTRAINTLINK.columnkey<1000000 and " +
                              "NOT EXISTS (SELECT 1 FROM METADATA.DBCOLUMN col where METADATA.DBCOLUMNCONSTRAINTLINK.columnkey=col.columnkey) ) " +
                              "OR METADATA.DBCOLUMNCONSTRAINTLINK.ADDBY = 'TODELETE' ";
                oResult = StaticHelpers.ExecuteANonQuery(sDelete, oProvider, true);
            }
            if (oResult.IsSuccess)
            {
                string sDelete = "DELETE METADATA.DBCOLUMNCONSTRAINTLINK WHERE " +
                                " ( METADATA.DBCOLUMNCONSTRAINTLINK.REFCOLUMNKEY<1000000 and "+
                                 " NOT EXISTS (SELECT 1 FROM METADATA.DBCOLUMN col where METADATA.DBCOLUMNCONSTRAINTLINK.REFCOLUMNKEY=col.columnkey) ) " +
                                 "OR METADATA.DBCOLUMNCONSTRAINTLINK.ADDBY = 'TODELETE'";
                oResult = StaticHelpers.ExecuteANonQuery(sDelete, oProvider, true);
            }
            if (oResult.IsSuccess)
            {
                string sDelete = "DELETE METADATA.DBCOLUMNINDEXLINK WHERE " +
                                " ( METADATA.DBCOLUMNINDEXLINK.COLUMNKEY < 1000000 AND " +
                                "  NOT EXISTS(SELECT 1 FROM METADATA.DBCOLUMN col where METADATA.DBCOLUMNINDEXLINK.Columnkey=col.columnkey) ) " +
                                "OR METADATA.DBCOLUMNINDEXLINK.ADDBY='TODELETE'";
                oResult = StaticHelpers.ExecuteANonQuery(sDelete, oProvider, true);
            }
            if (oResult.IsSuccess)
            {
                string sDelete = "DELETE METADATA.DBCHECKCONSTRAINT WHERE " +
                                " ( METADATA.DBCHECKCONSTRAINT.tablekey > 1 and " +
                                "  METADATA.DBCHECKCONSTRAINT.CHECKCONSTRAINTKEY<1000000 AND NOT EXISTS(SELECT 1 FROM METADATA.DBTABLE tab where tab.tablekey=METADATA.DBCHECKCONSTRAINT.tablekey) ) " +
                                "OR METADATA.DBCHECKCONSTRAINT.ADDBY LIKE 'TODELETE'";
                oResult = StaticHelpers.ExecuteANonQuery(sDelete, oProvider, true);
            }

            return oResult;
        }

        /// <summary>
        /// This step compares the existing installed tables against the base tables that Welririx has on their xml metadata file (if we don't recognize any
        /// installed tables - mark the tables for "world-system-deletoin", otherwise mark the tables for customer-level deletion.
        /// </summary>
        /// <param name="oProvider"></param>
        /// <returns></returns>
        private Result AddTableDeletions(CDBProvider oProvider)
        {
            Result oResult = Result.Success;
            DataSet oDataSet = null;

            // Families are chosen by OWNER matching a fixed name, compared case-insensitively.
            // Each family goes to the per-family overload, and the first failure stops the loop.
            // The single '&' evaluates both operands, which for these booleans gives the same
            // answer as '&&'.
            string sSQLStmt = "SELECT NAME FROM METADATA.PRODUCTFAMILY WHERE UPPER(OWNER) LIKE 'WELRIRIX'";
            oResult = StaticHelpers.ExecuteAQuery(sSQLStmt, oProvider, out oDataSet);
            if (oResult.IsSuccess & !oResult.IsNoDataFound)
            {
                foreach (DataRow oDataRow in oDataSet.Tables[0].Rows)
                {
                    oResult = AddTableDeletions(oDataRow["NAME"].ToString(), oProvider);
                    if (oResult.HasFailed)
                    {
                        break;
                    }
                }
            }
            return oResult;
        }
        /// <summary>
        /// Finds tables that exist in the database under the family's owner (dots turned into
        /// underscores) but have no DBTABLE row for the family. For each, it drops the foreign keys
        /// pointing at it and clears its check constraints; the tables themselves are not dropped.
        /// Oracle does the comparison in one query. SQL Server lists tables with sp_tables and
        /// compares the names uppercased through a Hashtable.
        /// </summary>
        private Result AddTableDeletions(string sProdFamilyName, CDBProvider oProvider)
        {
            Result oResult = Result.Success;

            StringCollection oTableNamesInSetToDelete = new StringCollection();
            DataSet oDatabaseTables = null;
            string sSQLStmt = null;

            //Get List of tables THAT are installed in SQL. (Handle Oracle driver type changes as well as we don't recall if we brought ODBC down with us)
            if (oProvider.DBProviderType == ProviderType.Oracle || oProvider.DBProviderType == ProviderType.OracleODBC)
            {
                sSQLStmt = "SELECT TABLE_NAME FROM ALL_TABLES WHERE OWNER LIKE '" + sProdFamilyName.ToUpper().Replace(".", "_") + "' AND TABLE_NAME NOT IN (SELECT TBL.NAME FROM METADATA.DBTABLE TBL, METADATA.PRODUCTFAMILY PF WHERE TBL.PRODFAMILYKEY = PF.PRODFAMILYKEY AND UPPER(PF.NAME) LIKE '" + sProdFamilyName.ToUpper() + "')";
                oResult = StaticHelpers.ExecuteAQuery(sSQLStmt, oProvider, out oDatabaseTables);
                if (oResult.IsSuccess && !oResult.IsNoDataFound)
                {
                    foreach (DataRow oDataRow in oDatabaseTables.Tables[0].Rows)
                    {
                        oTableNamesInSetToDelete.Add(oDataRow["TABLE_NAME"].ToString());
                    }
                }
            }
            else
            {
                DataSet oInstalledTables = null;
                sSQLStmt = "EXEC sp_tables @table_owner = '" + sProdFamilyName.ToUpper().Replace(".", "_") + "'";
                oResult = StaticHelpers.ExecuteAQuery(sSQLStmt, oProvider, out oDatabaseTables);
                // Entered on failure or when tables were listed, but the inner test needs both
                // success and data. A failed listing therefore keeps its error and skips the
                // drops, while an empty listing leaves success and nothing to do.
                if (!oResult.IsSuccess || !oResult.IsNoDataFound)
                {
                    if (oResult.IsSuccess && !oResult.IsNoDataFound)
                    {
                        oResult = StaticHelpers.ExecuteAQuery("SELECT TBL.NAME FROM METADATA.DBTABLE TBL, METADATA.PRODUCTFAMILY PF WHERE TBL.PRODFAMILYKEY = PF.PRODFAMILYKEY AND UPPER(PF.NAME) LIKE '" + sProdFamilyName.ToUpper() + "'", oProvider, out oInstalledTables);
                        if (oResult.IsSuccess)
                        {
                            //Store in list for o(n^2) where? query instead of o(n^3) per table...
                            Hashtable oHashTableTablesInstalled = new Hashtable(0);
                            foreach (DataRow oDataRow in oInstalledTables.Tables[0].Rows)
                            {
                                string sInstalledTableName = oDataRow["NAME"].ToString().ToUpper();
                                // Hashtable.Add throws if two of the family's metadata tables
                                // share a name after uppercasing.
                                oHashTableTablesInstalled.Add(sInstalledTableName, sInstalledTableName);
                            }

                            //Compare found tables against installed tables - and pull only for the NON-comparison list.
                            foreach (DataRow oDataRow in oDatabaseTables.Tables[0].Rows)
                            {
                                string sTableName = oDataRow["TABLE_NAME"].ToString().ToUpper();
                                if (!oHashTableTablesInstalled.Contains(oDataRow["TABLE_NAME"].ToString().ToUpper()))
                                {
                                    oTableNamesInSetToDelete.Add(sTableName);
                                }
                            }
                        }
                    }
                }
            }

            if (oResult.IsSuccess)
            {
                foreach (string sTableName in oTableNamesInSetToDelete)
                {
                    oResult = StaticHelpers.DropForeignKeysToThisTable(sProdFamilyName.Replace(".", "_"), sTableName, oProvider);
                    if (oResult.IsSuccess)
                    {
                        oResult = MDCheckConstraintCollection.ClearAllCheckConstraint(oProvider, sProdFamilyName.ToUpper(), sTableName);
                    }
                    if (oResult.HasFailed)
                    {
                        break;
                    }
                }
            }
            return oResult;
        }
        #endregion


        /// <summary>
        /// Creates the default user only when no user of that name exists, comparing uppercased
        /// names, then always runs CreateRolesAndPermissions. The second user is inserted only when
        /// createContentManager and IsOlderThan806 are both set, and without an existence check.
        /// useOldInsert picks the template with EXPDAYS and UNIQUEPWD.
        /// </summary>
        public Result CreateDefaultLoginAfterChecking(CDBProvider oProvider, bool createContentManager, bool useOldInsert,bool IsOlderThan806)
        {
            Result oResult = Result.Success;

            DataSet oDataSet = null;
            oResult = StaticHelpers.ExecuteAQuery("SELECT USRKEY FROM CORE_ACCESSCONTROL.ZACCUSR WHERE UPPER(USRNAME) LIKE 'WELRIRIX8'", oProvider, out oDataSet);

            if (oResult.IsSuccess && oResult.IsNoDataFound)
            {
                string sSQLString = null;
                if (oProvider.PlatformVendor == PlatformVendor.SQLServer)
                {
                    if (useOldInsert)
                    {
                        sSQLString = String.Format(_insertAccOldSql, "WELRIRIX8");
                    }
                    else
                    {
                        sSQLString = String.Format(_insertAccNewSql, "WELRIRIX8");
                    }
                }
                else
                {
                    if (useOldInsert)
                    {
                        sSQLString = String.Format(_insertAccOldOracle, "WELRIRIX8");
                    }
                    else
                    {
                        sSQLString = String.Format(_insertAccNewOracle, "WELRIRIX8");
                    }
                }
                oResult += StaticHelpers.ExecuteANonQuery(sSQLString, oProvider);
            }


            oResult += CreateRolesAndPermissions(oProvider);
            if (createContentManager)
            {
                if (IsOlderThan806)
                {
                    string sSQLString = null;

                    if (oProvider.PlatformVendor == PlatformVendor.SQLServer)
                    {
                         if (useOldInsert)
                        {
                            sSQLString = String.Format(_insertAccOldSql, "ContentManager");
                        }
                        else
                        {
                            sSQLString = String.Format(_insertAccNewSql, "ContentManager");
                        }
                    }
                    else
                    {
                        if (useOldInsert)
                        {
                            sSQLString = String.Format(_insertAccOldOracle, "ContentManager");
                        }
                        else
                        {
                            sSQLString = String.Format(_insertAccNewOracle, "ContentManager");
                        }
                     }
                    oResult += StaticHelpers.ExecuteANonQuery(sSQLString, oProvider);
                }
            }
            return oResult;
        }
        /**
       * Creates the Admin role if it is missing and
       * gives Core System Admin rights to the default user
       *
       * @param oProvider provider of the database being installed
       **/

        public Result CreateRolesAndPermissions(CDBProvider oProvider)
        {
            Result result = Result.Success;
            int roleKey = 0;
            int userKey = 0;

            DataSet ds = null;
            // Nothing happens unless the default user is found. This lookup matches the name
            // without UPPER, unlike the check in CreateDefaultLoginAfterChecking.
            result = StaticHelpers.ExecuteAQuery("SELECT USRKEY FROM CORE_ACCESSCONTROL.ZACCUSR WHERE USRNAME LIKE 'WELRIRIX8'", oProvider, out ds);
            if (result.IsSuccess && !result.IsNoDataFound)
            {
                userKey = oProvider.GetInt(ds.Tables[0].Rows[0][0]);

                string IfRoleExistSql = "SELECT ROLENAME FROM CORE_ACCESSCONTROL.ACCESSROLES where ROLENAME like 'Admin'";

                result = StaticHelpers.ExecuteAQuery(IfRoleExistSql, oProvider, out ds);
                // The Admin role is inserted only when missing, and that insert's result is not
                // kept. The ROLEKEY query that follows decides whether sub-roles and rights are
                // added.
                if (result.IsSuccess && result.IsNoDataFound)
                {
                    if (oProvider.PlatformVendor == PlatformVendor.SQLServer)
                    {
                        StaticHelpers.ExecuteANonQuery("INSERT INTO CORE_ACCESSCONTROL.ACCESSROLES(ROLENAME,ROLEDESC) VALUES('Admin','Admin')", oProvider);
                    }
                    else
                    {
                        StaticHelpers.ExecuteANonQuery("INSERT INTO CORE_ACCESSCONTROL.ACCESSROLES(ROLEKEY,ROLENAME,ROLEDESC) VALUES(CORE_ACCESSCONTROL.ZEQ_ACCESSROLES.NEXTVAL,'Admin','Admin')", oProvider);
                    }


                }

                if (result.IsSuccess)
                {
                    result = StaticHelpers.ExecuteAQuery("SELECT ROLEKEY FROM CORE_ACCESSCONTROL.ACCESSROLES WHERE ROLENAME LIKE 'Admin'", oProvider, out ds);

                    if (result.IsSuccess && !result.IsNoDataFound)
                    {
                        roleKey = oProvider.GetInt(ds.Tables[0].Rows[0][0]);
                    }
                }
                if (result.IsSuccess && !result.IsNoDataFound)
                {
                    result += CreateSubRoles(oProvider, roleKey, userKey);
                }

            }


            return result;
        }

        private Result InsertRoleUsers(CDBProvider Provider, int RoleKey, int UserKey)
        {
            // CreateSubRoles passes the user key first and the role key second. Those values are
            // forwarded unchanged as USRKEY then ROLEKEY, so the row gets USRKEY = user and
            // ROLEKEY = role, whatever the parameter names say.
            return InsertTwoItemPair(Provider, "CORE_ACCESSCONTROL.ROLEUSERS", "USRKEY", "ROLEKEY", RoleKey, UserKey);

        }

        private Result InsertSubRoles(CDBProvider Provider, int RoleKey, int AccessID)
        {

            // Writes ROLEKEY and PARENT. CreateSubRoles passes the Admin role key and a fixed
            // value.
            return InsertTwoItemPair(Provider, "CORE_ACCESSCONTROL.SUBROLES", "ROLEKEY", "PARENT", RoleKey, AccessID);
        }
        private Result InsertRoleRights(CDBProvider Provider, int RoleKey, int AccessID)
        {
            // Adds one ROLERIGHTS row per role and access id, only if that pair is missing.
            return InsertTwoItemPair(Provider, "CORE_ACCESSCONTROL.ROLERIGHTS", "ROLEKEY", "ACCESSID", RoleKey, AccessID);
        }
        /// <summary>
        /// Inserts the pair only when a COUNT shows it missing, so repeated runs add no duplicates.
        /// </summary>
        /// <summary>
        /// Writes the data set's changes to the table in one transaction: committed when the update
        /// succeeds, rolled back when it or the transaction's start fails. Returns that result.
        /// </summary>
        private static Result WriteInATransaction(IDataEngine oDataEngine, ref DataSet oDataSet, string sTableName)
        {
            // A failed BeginTransaction is still followed by Rollback, and the failed result is
            // returned.
            Result oResult = oDataEngine.Provider.BeginTransaction("POPULATEWITHDATA");
            if (oResult.IsSuccess)
            {
                oResult = oDataEngine.ADONETUpdate(ref oDataSet, sTableName, 100);
                if (oResult.IsSuccess)
                {
                    oDataEngine.Provider.Commit("POPULATEWITHDATA");
                }
                else
                {
                    oDataEngine.Provider.Rollback("POPULATEWITHDATA");
                }
            }
            else
            {
                oDataEngine.Provider.Rollback("POPULATEWITHDATA");
            }
            return oResult;
        }

        /// <summary>
        /// Counts the existing pairs and inserts only when the count is zero. For ROLERIGHTS with
        /// role 4 and right 1502, it first counts 'ROLEKEY = 4 And ACCESSID = 1502', then inserts
        /// '(4,1502)'.
        /// </summary>
        private Result InsertTwoItemPair(CDBProvider Provider, string OwnerAndTable, string Item1Name, string Item2Name, int Item1Value, int Item2Value)
        {
            Result oResult = Result.Success;
            string sCountStmt = "Select Count(*) As Count From " + OwnerAndTable + " Where " + Item1Name + " = " + Item1Value + " And " + Item2Name + " = " + Item2Value;
            string sInsertStmt = "INSERT INTO " + OwnerAndTable + " (" + Item1Name + "," + Item2Name + ") VALUES (" + Item1Value.ToString() + "," + Item2Value.ToString() + ")";

            bool bRecordsExist = RecordsExist(Provider, sCountStmt);
            if (!bRecordsExist)
            {
                oResult = StaticHelpers.ExecuteANonQuery(sInsertStmt, Provider);
            }
            return oResult;
        }

        /// <summary>
        /// Parses the scalar's text as an int, after mapping DBNull to null. A non-numeric text
        /// parses as 0, which means no records.
        /// </summary>
        private bool RecordsExist(CDBProvider Provider, string SQLQuery)
        {
            object o = StaticHelpers.ExecuteScalar(Provider, SQLQuery);
            o = Convert.IsDBNull(o) ? null : o;
            int i = 0;
            int.TryParse(o.ToString(), out i);
            return (i > 0);
        }


        /// <summary>
        /// Unconditional setup. It inserts the default and second users and the Admin role without
        /// existence checks, ignoring those inserts' results. It then looks up the user and role
        /// keys and adds sub-roles and rights. If a lookup finds nothing, that key stays 0 and
        /// CreateSubRoles still runs with it.
        /// </summary>
        public Result CreateDefaultLogin(CDBProvider oProvider) 
        {
            Result oResult = Result.Success;
            //Create User
            int iUserKey = 0;
            int iRoleKey = 0;

            DataSet oDataSet = null;

            if (oProvider.PlatformVendor == PlatformVendor.SQLServer)
            {
                StaticHelpers.ExecuteANonQuery("INSERT INTO CORE_ACCESSCONTROL.ZACCUSR (EMPID,EXPDAYS,UNIQUEPWD, USRNAME, ROLEADMIN) VALUES(' ',0,'N','WELRIRIX8','Y')", oProvider);
                StaticHelpers.ExecuteANonQuery("INSERT INTO CORE_ACCESSCONTROL.ZACCUSR (EMPID,EXPDAYS,UNIQUEPWD, USRNAME, ROLEADMIN) VALUES(' ',0,'N','ContentManager','N')", oProvider);
            }
            else
            {
                StaticHelpers.ExecuteANonQuery("INSERT INTO CORE_ACCESSCONTROL.ZACCUSR (USRKEY,EMPID,EXPDAYS,UNIQUEPWD,USRNAME,ROLEADMIN) VALUES(core_accesscontrol.ZEQ_ZACCUSR.nextval, ' ', 0, 'N', 'WELRIRIX8','Y')", oProvider);
                StaticHelpers.ExecuteANonQuery("INSERT INTO CORE_ACCESSCONTROL.ZACCUSR (USRKEY,EMPID,EXPDAYS,UNIQUEPWD,USRNAME,ROLEADMIN) VALUES(core_accesscontrol.ZEQ_ZACCUSR.nextval, ' ', 0, 'N', 'ContentManager','N')", oProvider);
            }
            

            oResult = StaticHelpers.ExecuteAQuery("SELECT USRKEY FROM CORE_ACCESSCONTROL.ZACCUSR WHERE USRNAME LIKE 'WELRIRIX8'", oProvider, out oDataSet);

            if (oResult.IsSuccess && !oResult.IsNoDataFound)
            {
                iUserKey = oProvider.GetInt(oDataSet.Tables[0].Rows[0][0]);
            }
            if (oResult.IsSuccess)
            {
                //Create Roles
                if (oProvider.PlatformVendor == PlatformVendor.SQLServer)
                {
                    StaticHelpers.ExecuteANonQuery("INSERT INTO CORE_ACCESSCONTROL.ACCESSROLES(ROLENAME,ROLEDESC) VALUES('Admin','Admin')", oProvider);
                }
                else
                {
                    StaticHelpers.ExecuteANonQuery("INSERT INTO CORE_ACCESSCONTROL.ACCESSROLES(ROLEKEY,ROLENAME,ROLEDESC) VALUES(CORE_ACCESSCONTROL.ZEQ_ACCESSROLES.NEXTVAL,'Admin','Admin')", oProvider);
                }


            }

            if (oResult.IsSuccess)
            {
                oResult = StaticHelpers.ExecuteAQuery("SELECT ROLEKEY FROM CORE_ACCESSCONTROL.ACCESSROLES WHERE ROLENAME LIKE 'Admin'", oProvider, out oDataSet);

                if (oResult.IsSuccess && !oResult.IsNoDataFound)
                {
                    iRoleKey = oProvider.GetInt(oDataSet.Tables[0].Rows[0][0]);
                }
            }
            if (oResult.IsSuccess)
            {
                oResult += CreateSubRoles(oProvider, iRoleKey, iUserKey);
            }
            

            return oResult;
        }

        /// <summary>
        /// Adds the Admin role's sub-role, links the user to the role, then adds twelve rights
        /// through InsertRoleRights. The sub-role and user-link results are not kept; the rights'
        /// results are combined. Every insert checks for an existing pair first, so a repeated run
        /// adds nothing new.
        /// </summary>
        private Result CreateSubRoles(CDBProvider oProvider, int iRoleKey, int iUserKey)
        {
            Result oResult = Result.Success;

            //SubRoles
            InsertSubRoles(oProvider, iRoleKey, 999);
            //Role Users
            InsertRoleUsers(oProvider, iUserKey, iRoleKey);
            //Rights
            oResult += InsertRoleRights(oProvider, iRoleKey, 3159);
            oResult += InsertRoleRights(oProvider, iRoleKey, 1502);
            oResult += InsertRoleRights(oProvider, iRoleKey, 1504);
            oResult += InsertRoleRights(oProvider, iRoleKey, 1506);
            oResult += InsertRoleRights(oProvider, iRoleKey, 1503);
            oResult += InsertRoleRights(oProvider, iRoleKey, 1505);
            oResult += InsertRoleRights(oProvider, iRoleKey, 1479);
            oResult += InsertRoleRights(oProvider, iRoleKey, 1481);
            oResult += InsertRoleRights(oProvider, iRoleKey, 1501);
            oResult += InsertRoleRights(oProvider, iRoleKey, 1499);
            oResult += InsertRoleRights(oProvider, iRoleKey, 1478);
            oResult += InsertRoleRights(oProvider, iRoleKey, 11322);
            return oResult;
        }

        #endregion
    }
}
