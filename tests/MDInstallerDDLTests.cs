/*
 * Exercises the installer's two-stage DDL path. Metadata rows describing a product family are
 * queued as pending SQL statements, then processed against the database. The tests compare the
 * resulting catalog, or the DBLOG rows, with what the metadata asks for. Helpers write the family
 * into the METADATA tables under fixed keys, and DropFamily removes that metadata, the whole
 * pending queue and any created tables. Queueing needs the installer's lock, and after a metadata
 * change the cached definitions must be cleared and the tables marked changed before requeueing.
 * Other tests queue statements directly to check processing order, retry and warning behavior, and
 * what TableConverter generates.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Welririx.Core;
using Welririx.Core.Data;
using Xunit;

namespace Welririx.MetaData.Tests
{
    /// <summary>
    /// Job 6 and 7: the pending modifications queued from the metadata and their processing. The family
    /// DdlTest (schema DDLTEST) has PARENT (identity key, unique CODE, check, NVARCHAR(MAX) NOTES) and CHILD (identity key, foreign
    /// key to PARENT, two indexes).
    /// </summary>
    public class MDInstallerDDLTests
    {
        /// <summary>
        /// Child keys are these values with digits appended: PARENT's columns are 1000811 followed
        /// by 1 to 5, its constraints 1000811 followed by 01 and 02, CHILD's indexes 1000812
        /// followed by 001 and 002. DropFamily's key ranges rely on this scheme.
        /// </summary>
        private const int FAMILY = 1000081, PARENT = 1000811, CHILD = 1000812;

        private static CDBProvider Provider { get { return TestDatabase.Provider; } }

        /// <summary>
        /// COMMONID is set to the column name. sLength is pasted into the SQL as written, so a type
        /// without a length passes the text NULL. Precision and scale stay unset; a test that needs
        /// them updates the row afterwards.
        /// </summary>
        private static void Column(int iKey, int iTable, string sName, string sType, string sLength, string sNullable)
        {
            TestDatabase.Execute("INSERT INTO METADATA.DBCOLUMN (COLUMNKEY, TABLEKEY, NAME, COMMONID, SQLTYPE, LENGTH, NULLABLEFLAG, READYFORDEPLOYMENT, LOCALE) VALUES ("
                + iKey + ", " + iTable + ", '" + sName + "', '" + sName + "', '" + sType + "', " + sLength + ", '" + sNullable + "', 'Y', ' ')");
        }

        /// <summary>
        /// The column becomes the constraint's first column, at COLORDER 1. Only type P gets
        /// identity seed 1 and step 1; every other type gets 0 and 0. sRefColumn is also pasted as
        /// SQL text: the referenced column key for a foreign key, otherwise NULL. A test adds more
        /// key columns by inserting further link rows with a higher COLORDER.
        /// </summary>
        private static void Constraint(int iKey, int iTable, string sType, string sName, int iColumn, string sRefColumn)
        {
            TestDatabase.Execute("INSERT INTO METADATA.DBCONSTRAINT (CONSTRAINTKEY, TABLEKEY, TYPE, NAME, COMMONID, IDENTITYSEED, IDENTITYSTEP) VALUES ("
                + iKey + ", " + iTable + ", '" + sType + "', '" + sName + "', '" + sName + "', " + (sType == "P" ? "1, 1)" : "0, 0)"));
            TestDatabase.Execute("INSERT INTO METADATA.DBCOLUMNCONSTRAINTLINK (CONSTRAINTKEY, COLUMNKEY, REFCOLUMNKEY, COLORDER) VALUES (" + iKey + ", " + iColumn + ", " + sRefColumn + ", 1)");
        }

        /// <summary>
        /// Always a single-column index with UNIQUEFLAG 'N'.
        /// </summary>
        private static void Index(int iKey, int iTable, string sName, int iColumn)
        {
            TestDatabase.Execute("INSERT INTO METADATA.DBINDEX (INDEXKEY, TABLEKEY, NAME, UNIQUEFLAG) VALUES (" + iKey + ", " + iTable + ", '" + sName + "', 'N')");
            TestDatabase.Execute("INSERT INTO METADATA.DBCOLUMNINDEXLINK (INDEXKEY, COLUMNKEY, COLORDER) VALUES (" + iKey + ", " + iColumn + ", 1)");
        }

        /// <summary>
        /// The check statement is wrapped in single quotes as given, so it must not contain a quote
        /// of its own.
        /// </summary>
        private static void Check(int iKey, int iTable, int iColumn, string sName, string sStatement)
        {
            TestDatabase.Execute("INSERT INTO METADATA.DBCHECKCONSTRAINT (CHECKCONSTRAINTKEY, TABLEKEY, COLUMNKEY, ENUMCOLLKEY, NAME, CHECKSTATEMENT) VALUES ("
                + iKey + ", " + iTable + ", " + iColumn + ", 1, '" + sName + "', '" + sStatement + "')");
        }

        /// <summary>
        /// Writes metadata only. Nothing exists in the database until a test queues and processes
        /// the family.
        /// </summary>
        private static void CreateFamilyMetadata()
        {
            TestDatabase.Execute("INSERT INTO METADATA.PRODUCTFAMILY (PRODFAMILYKEY, NAME, OWNER) VALUES (" + FAMILY + ", 'DdlTest', 'ACME')");
            TestDatabase.Execute("INSERT INTO METADATA.DBTABLE (TABLEKEY, PRODFAMILYKEY, NAME, COMMONID, TABLETYPE, STATUS, READYFORRELEASE, NULLRECFLAG) VALUES (" + PARENT + ", " + FAMILY + ", 'PARENT', 'Parent', 'C', 1, 'Y', 'N')");
            TestDatabase.Execute("INSERT INTO METADATA.DBTABLE (TABLEKEY, PRODFAMILYKEY, NAME, COMMONID, TABLETYPE, STATUS, READYFORRELEASE, NULLRECFLAG) VALUES (" + CHILD + ", " + FAMILY + ", 'CHILD', 'Child', 'T', 1, 'Y', 'N')");
            Column(10008111, PARENT, "PARENTKEY", "I", "NULL", "N");
            Column(10008112, PARENT, "CODE", "V", "10", "N");
            Column(10008113, PARENT, "NAME", "V", "20", "Y");
            Column(10008114, PARENT, "NOTES", "N", "NULL", "Y");
            Column(10008121, CHILD, "CHILDKEY", "I", "NULL", "N");
            Column(10008122, CHILD, "PARENTKEY", "I", "NULL", "Y");
            Column(10008123, CHILD, "LABEL", "V", "20", "Y");
            Constraint(100081101, PARENT, "P", "PK_PARENT", 10008111, "NULL");
            Constraint(100081102, PARENT, "U", "UQ_PARENT_CODE", 10008112, "NULL");
            Constraint(100081201, CHILD, "P", "PK_CHILD", 10008121, "NULL");
            Constraint(100081202, CHILD, "F", "FK_CHILD_PARENT", 10008122, "10008111");
            Index(1000812001, CHILD, "NDX_CHILD_PARENT", 10008122);
            Index(1000812002, CHILD, "NDX_CHILD_LABEL", 10008123);
            Check(1000811001, PARENT, 10008113, "CK_PARENT_NAME", "NAME <> CODE");
        }

        /// <summary>
        /// Deletes the family's metadata and the queue, and drops whatever of its tables and schema exists.
        /// </summary>
        private static void DropFamily()
        {
            // Shared filter for the metadata rows that carry a TABLEKEY. Link rows have none, so
            // they are matched by the key ranges of the numbering scheme instead.
            string sTables = " WHERE TABLEKEY IN (" + PARENT + ", " + CHILD + ")";
            // Link rows are deleted before the rows they point at, and the entire pending queue is
            // emptied, not only this family's statements. The ranges cover index keys 1000811000
            // to 1000812999 and constraint keys 100081100 to 100081299. A constraint keyed outside
            // them, such as the second family's 100082201, must be deleted by its own test.
            foreach (string sDelete in new[] { "DBCOLUMNINDEXLINK WHERE INDEXKEY BETWEEN 1000811000 AND 1000812999", "DBINDEX" + sTables, "DBCHECKCONSTRAINT" + sTables,
                "DBCOLUMNCONSTRAINTLINK WHERE CONSTRAINTKEY BETWEEN 100081100 AND 100081299", "DBCONSTRAINT" + sTables, "DBCOLUMN" + sTables, "DBTABLE" + sTables,
                "PRODUCTFAMILY WHERE PRODFAMILYKEY = " + FAMILY, "DBPENDINGMODIFICATIONS" })
            {
                TestDatabase.Execute("DELETE FROM METADATA." + sDelete);
            }
            // CHILD goes first because its foreign key references PARENT, and SQL Server will not
            // drop a table that another table's foreign key still references. A table that was
            // never created is skipped.
            foreach (string sTable in new[] { "CHILD", "PARENT" })
            {
                if (TestDatabase.Query("EXEC sp_tables '" + sTable + "', 'DDLTEST'").Rows.Count > 0)
                {
                    TestDatabase.Execute("DROP TABLE DDLTEST." + sTable);
                }
            }
            // Runs after the tables are gone, because a schema can only be dropped once it is
            // empty.
            if (TestDatabase.Query("SELECT name FROM sys.schemas WHERE name = 'DDLTEST'").Rows.Count > 0)
            {
                TestDatabase.Execute("DROP SCHEMA DDLTEST");
            }
        }

        private static int LastLogKey()
        {
            // COALESCE makes an empty log give 0, so a later LOGKEY > 0 selects every row written
            // after this call.
            return System.Convert.ToInt32(TestDatabase.Query("SELECT COALESCE(MAX(LOGKEY), 0) AS LOGKEY FROM METADATA.DBLOG").Rows[0]["LOGKEY"]);
        }

        /// <summary>
        /// The log rows written after iLogKey, each as "statement -> error".
        /// </summary>
        private static string[] LogSince(int iLogKey)
        {
            List<string> aRows = new List<string>();
            // Ordering by LOGKEY returns the rows in the order they were written.
            foreach (DataRow oRow in TestDatabase.Query("SELECT SQLSTMT, ERROR FROM METADATA.DBLOG WHERE LOGKEY > " + iLogKey + " ORDER BY LOGKEY").Rows)
            {
                aRows.Add(oRow["SQLSTMT"] + " -> " + oRow["ERROR"]);
            }
            return aRows.ToArray();
        }

        /// <summary>
        /// A table in the schema DDLQUEUE, queued against its order: its schema, CREATE TABLE, index and
        /// first row, a marker, a second row that can run only after the table exists and a statement that
        /// always fails.
        /// </summary>
        private static void QueueAgainstTheOrder()
        {
            // Starts from an empty queue, so the seven rows below are the only ones. Each array
            // holds the row's type letter, its statement and its PendingModOrder.
            Assert.True(new MDInstaller().ClearPendingModificationsTable(Provider).IsSuccess);
            // The warn-only test's log shows the run order these values produce: AddColumn,
            // AddPKorU, AddPrivileges_SqlServer, AddTable, CreateIndex, then InsertNullRec. The
            // NotToProcess row is run in neither test.
            foreach (object[] aRow in new[] {
                new object[] { "A", "INSERT INTO DDLQUEUE.T (ID) VALUES (1)", PendingModOrder.InsertNullRec },
                new object[] { "A", "CREATE INDEX NDX_T ON DDLQUEUE.T(ID)", PendingModOrder.CreateIndex },
                new object[] { "A", "CREATE TABLE DDLQUEUE.T (ID INTEGER)", PendingModOrder.AddTable },
                new object[] { "S", "EXEC ('CREATE SCHEMA [DDLQUEUE] AUTHORIZATION db_owner');", PendingModOrder.AddPrivileges_SqlServer },
                new object[] { "F", "DDLQUEUE.T ...", PendingModOrder.NotToProcess },
                new object[] { "A", "INSERT INTO DDLQUEUE.T (ID) VALUES (2)", PendingModOrder.AddColumn },
                new object[] { "A", "ALTER TABLE METADATA.MISSING ADD X INTEGER", PendingModOrder.AddPKorU } })
            {
                // Every statement is filed under schema DDLQUEUE and table T, and each add must
                // succeed.
                Assert.True(StaticHelpers.AddCommand("DDLQUEUE", "T", (string)aRow[0], (string)aRow[1], (PendingModOrder)aRow[2], Provider).IsSuccess);
            }
        }

        private static string[] Unprocessed()
        {
            List<string> aRows = new List<string>();
            // Rows still waiting, with PROCESSED null, in the order they were queued. A statement
            // that runs successfully drops out of this list.
            foreach (DataRow oRow in TestDatabase.Query("SELECT SQLSTMT FROM METADATA.DBPENDINGMODIFICATIONS WHERE PROCESSED IS NULL ORDER BY MODIFICATIONKEY").Rows)
            {
                aRows.Add((string)oRow["SQLSTMT"]);
            }
            return aRows.ToArray();
        }

        private static void DropQueueTable()
        {
            // The queue is emptied first, then the table and schema the processing created.
            TestDatabase.Execute("DELETE FROM METADATA.DBPENDINGMODIFICATIONS");
            TestDatabase.Execute("DROP TABLE DDLQUEUE.T");
            TestDatabase.Execute("DROP SCHEMA DDLQUEUE");
        }

        /// <summary>
        /// A table as the catalog shows it: columns, keys, foreign keys, indexes and check constraints.
        /// </summary>
        private static string Catalog(string sTable)
        {
            // Each column is written as name, TYPE_NAME and the sp_columns LENGTH. That length is
            // in bytes for nvarchar, so a 10-character column shows (20); DECIMAL(10, 0) shows
            // (12), its precision plus two; NVARCHAR(MAX) shows (0).
            List<string> aParts = new List<string>();
            foreach (DataRow oRow in TestDatabase.Query("EXEC sp_columns '" + sTable + "', 'DDLTEST'").Rows)
            {
                aParts.Add(oRow["COLUMN_NAME"] + " " + oRow["TYPE_NAME"] + "(" + oRow["LENGTH"] + ")" + (oRow["NULLABLE"].ToString() == "0" ? " NOT NULL" : ""));
            }
            List<string> aIndexes = new List<string>();
            foreach (DataRow oRow in TestDatabase.Query("sp_helpindex 'DDLTEST." + sTable + "'").Rows)
            {
                string sDescription = oRow["index_description"].ToString();
                // Primary and unique keys are labeled by kind rather than by name, and plain
                // indexes keep their names. The ordinal sort gives a fixed order: NDX_ names, then
                // PK, then UNIQUE.
                aIndexes.Add((sDescription.Contains("primary key") ? "PK" : sDescription.Contains("unique key") ? "UNIQUE" : oRow["index_name"].ToString()) + "(" + oRow["index_keys"] + ")");
            }
            aIndexes.Sort(System.StringComparer.Ordinal);
            aParts.AddRange(aIndexes);
            // Foreign keys come from usp_welririx_fkeys with this table as the referencing side.
            // Each is written as FK(column) followed by the referenced table and column.
            foreach (DataRow oRow in TestDatabase.Query("EXEC usp_welririx_fkeys @fktable_name = '" + sTable + "', @fktable_owner = 'DDLTEST'").Rows)
            {
                aParts.Add("FK(" + oRow["FKCOLUMN_NAME"] + ") " + oRow["PKTABLE_NAME"] + "(" + oRow["PKCOLUMN_NAME"] + ")");
            }
            // Check constraints appear by name only, sorted, so their check text is never
            // compared.
            foreach (DataRow oRow in TestDatabase.Query("SELECT cc.name AS CCNAME FROM sys.check_constraints cc INNER JOIN sys.tables t ON t.object_id = cc.parent_object_id "
                + "INNER JOIN sys.schemas s ON s.schema_id = t.schema_id WHERE s.name = 'DDLTEST' AND t.name = '" + sTable + "' ORDER BY cc.name").Rows)
            {
                aParts.Add("CHECK " + oRow["CCNAME"]);
            }
            return string.Join(", ", aParts);
        }

        /// <summary>
        /// Queues the family's statements under the lock, as the example does, and processes them.
        /// </summary>
        private static Result QueueAndProcess(MDInstaller oInstaller)
        {
            // The queueing result is asserted here, with its description as the failure message.
            // The processing result is returned for the caller to assert. The caller must already
            // hold the lock.
            Result oResult = oInstaller.CreateDBAlterationForProductFamilies(new ArrayList { "DdlTest" }, false, Provider, new WebStatusInformer(), false, false, null);
            Assert.True(oResult.IsSuccess, oResult.Description);
            return oInstaller.ProcessAllPendingModifications(Provider, false, false, new WebStatusInformer());
        }

        [Fact]
        public void CreatesAFamilyAndThenAltersItToMatchItsChangedMetadata()
        {
            CreateFamilyMetadata();
            // QUANTITY is added before the first pass, so it is created with the table rather than
            // altered in.
            Column(10008115, PARENT, "QUANTITY", "D", "NULL", "Y");
            // Column cannot set precision and scale, so QUANTITY's DECIMAL(10, 0) is set by this
            // update.
            TestDatabase.Execute("UPDATE METADATA.DBCOLUMN SET DATAPRECISION = 10, DATASCALE = 0 WHERE COLUMNKEY = 10008115");
            // Taken before both passes, so the final log checks cover both the create and the
            // alter.
            int iLastLogKey = LastLogKey();
            MDInstaller oInstaller = new MDInstaller();
            // Queueing without this lock is refused, as a later test shows. UnLock in finally
            // releases it.
            Assert.True(oInstaller.Lock("MDInstallerDDLTests", Provider).IsSuccess);
            try
            {
                Assert.True(QueueAndProcess(oInstaller).IsSuccess);
                Assert.Equal("PARENTKEY int identity(4) NOT NULL, CODE nvarchar(20) NOT NULL, NAME nvarchar(40), NOTES nvarchar(0), QUANTITY decimal(12), PK(PARENTKEY), UNIQUE(CODE), CHECK CK_PARENT_NAME", Catalog("PARENT"));
                Assert.Equal("CHILDKEY int identity(4) NOT NULL, PARENTKEY int(4), LABEL nvarchar(40), NDX_CHILD_LABEL(LABEL), NDX_CHILD_PARENT(PARENTKEY), PK(CHILDKEY), FK(PARENTKEY) PARENT(PARENTKEY)", Catalog("CHILD"));
                // Every table of the family must carry a synchronized time once processed.
                Assert.Empty(TestDatabase.Query("SELECT TABLEKEY FROM METADATA.DBTABLE WHERE PRODFAMILYKEY = " + FAMILY + " AND SYNCHRONIZEDDTTM IS NULL").Rows);
                // The identity seed of 1 makes P1 key 1, which the child row then references. NAME
                // 'First' differs from CODE, so the check holds.
                TestDatabase.Execute("INSERT INTO DDLTEST.PARENT (CODE, NAME) VALUES ('P1', 'First')");
                // The NULL LABEL is there so the later NOT NULL change has a row to fill.
                TestDatabase.Execute("INSERT INTO DDLTEST.CHILD (PARENTKEY, LABEL) VALUES (1, NULL)");

                // A new column with a foreign key and a check, NAME widened, LABEL made NOT NULL and its index dropped.
                Column(10008124, CHILD, "OTHERKEY", "I", "NULL", "Y");
                // The new foreign key references PARENT's key column, just like FK_CHILD_PARENT.
                Constraint(100081203, CHILD, "F", "FK_CHILD_OTHER", 10008124, "10008111");
                // The check key has the same number as an index key but lives in another table.
                // DropFamily still removes it through its TABLEKEY.
                Check(1000812001, CHILD, 10008124, "CK_CHILD_OTHER", "OTHERKEY > 0");
                // NAME goes from 20 to 40 characters, which the catalog shows as 80 bytes.
                TestDatabase.Execute("UPDATE METADATA.DBCOLUMN SET LENGTH = 40 WHERE COLUMNKEY = 10008113");
                TestDatabase.Execute("UPDATE METADATA.DBCOLUMN SET NULLABLEFLAG = 'N' WHERE COLUMNKEY = 10008123");
                TestDatabase.Execute("DELETE FROM METADATA.DBCOLUMNINDEXLINK WHERE INDEXKEY = 1000812002");
                TestDatabase.Execute("DELETE FROM METADATA.DBINDEX WHERE INDEXKEY = 1000812002");
                // A newer change time marks every family table out of sync, and only that makes
                // them queue again.
                TestDatabase.Execute("UPDATE METADATA.DBTABLE SET LATESTCHANGEDTTM = GETDATE() WHERE PRODFAMILYKEY = " + FAMILY);

                // The instance keeps the metadata it read until told to drop it.
                oInstaller.ClearCacheOfMetaDataDefinitions();
                Assert.True(QueueAndProcess(oInstaller).IsSuccess);
                Assert.Equal("PARENTKEY int identity(4) NOT NULL, CODE nvarchar(20) NOT NULL, NAME nvarchar(80), NOTES nvarchar(0), QUANTITY decimal(12), PK(PARENTKEY), UNIQUE(CODE), CHECK CK_PARENT_NAME", Catalog("PARENT"));
                Assert.Equal("CHILDKEY int identity(4) NOT NULL, PARENTKEY int(4), LABEL nvarchar(40) NOT NULL, OTHERKEY int(4), NDX_CHILD_PARENT(PARENTKEY), PK(CHILDKEY), "
                    + "FK(OTHERKEY) PARENT(PARENTKEY), FK(PARENTKEY) PARENT(PARENTKEY), CHECK CK_CHILD_OTHER", Catalog("CHILD"));
                // The row's NULL label is filled with a blank.
                Assert.Equal(" ", TestDatabase.Query("SELECT LABEL FROM DDLTEST.CHILD").Rows[0]["LABEL"]);
                // No statement in either pass may log anything but Success.
                Assert.Empty(TestDatabase.Query("SELECT SQLSTMT FROM METADATA.DBLOG WHERE ERROR <> 'Success' AND LOGKEY > " + iLastLogKey).Rows);
                // NVARCHAR(MAX), which the catalog reports with length 0, is not altered again.
                Assert.Empty(TestDatabase.Query("SELECT SQLSTMT FROM METADATA.DBLOG WHERE SQLSTMT LIKE '%ALTER COLUMN NOTES%' AND LOGKEY > " + iLastLogKey).Rows);
                // Nor is DECIMAL(10, 0), which the metadata writes with its zero decimal places.
                Assert.Empty(TestDatabase.Query("SELECT SQLSTMT FROM METADATA.DBLOG WHERE SQLSTMT LIKE '%ALTER COLUMN QUANTITY%' AND LOGKEY > " + iLastLogKey).Rows);
            }
            finally
            {
                oInstaller.UnLock(Provider);
                DropFamily();
            }
        }

        [Fact]
        public void AlteringAColumnRecreatesOnlyItsIndexesAndDropsEachUniqueKeyOnce()
        {
            CreateFamilyMetadata();
            // UQ_PARENT_CODE spans CODE and NAME; CHILD's PARENTKEY is unique too.
            TestDatabase.Execute("INSERT INTO METADATA.DBCOLUMNCONSTRAINTLINK (CONSTRAINTKEY, COLUMNKEY, REFCOLUMNKEY, COLORDER) VALUES (100081102, 10008113, NULL, 2)");
            Constraint(100081204, CHILD, "U", "UQ_CHILD_PARENT", 10008122, "NULL");
            MDInstaller oInstaller = new MDInstaller();
            Assert.True(oInstaller.Lock("MDInstallerDDLTests", Provider).IsSuccess);
            try
            {
                Assert.True(QueueAndProcess(oInstaller).IsSuccess);
                // Taken after the first pass, so the checks below see only the alteration's
                // statements.
                int iLastLogKey = LastLogKey();

                // PARENTKEY made NOT NULL: its index NDX_CHILD_PARENT, queued before NDX_CHILD_LABEL, is recreated, and
                // its unique key is dropped as a constraint, not as an index.
                TestDatabase.Execute("UPDATE METADATA.DBCOLUMN SET NULLABLEFLAG = 'N' WHERE COLUMNKEY = 10008122");
                // Both tables are marked changed, so PARENT is requeued even though none of its
                // own columns changed.
                TestDatabase.Execute("UPDATE METADATA.DBTABLE SET LATESTCHANGEDTTM = GETDATE() WHERE PRODFAMILYKEY = " + FAMILY);
                oInstaller.ClearCacheOfMetaDataDefinitions();
                Assert.True(QueueAndProcess(oInstaller).IsSuccess);
                // PARENT still ends with its two-column unique key, so any key dropped during the
                // pass must be rebuilt.
                Assert.Equal("PARENTKEY int identity(4) NOT NULL, CODE nvarchar(20) NOT NULL, NAME nvarchar(40), NOTES nvarchar(0), PK(PARENTKEY), UNIQUE(CODE, NAME), CHECK CK_PARENT_NAME", Catalog("PARENT"));
                Assert.Equal("CHILDKEY int identity(4) NOT NULL, PARENTKEY int(4) NOT NULL, LABEL nvarchar(40), NDX_CHILD_LABEL(LABEL), NDX_CHILD_PARENT(PARENTKEY), PK(CHILDKEY), UNIQUE(PARENTKEY), FK(PARENTKEY) PARENT(PARENTKEY)", Catalog("CHILD"));
                Assert.Empty(TestDatabase.Query("SELECT SQLSTMT FROM METADATA.DBLOG WHERE ERROR <> 'Success' AND LOGKEY > " + iLastLogKey).Rows);
                // No statement of the second pass may name NDX_CHILD_LABEL, whose column LABEL was
                // left alone.
                Assert.Empty(TestDatabase.Query("SELECT SQLSTMT FROM METADATA.DBLOG WHERE SQLSTMT LIKE '%INDEX%NDX_CHILD_LABEL%' AND LOGKEY > " + iLastLogKey).Rows);
                // The unique key is dropped once, not once for each of its columns.
                Assert.Single(TestDatabase.Query("SELECT SQLSTMT FROM METADATA.DBLOG WHERE SQLSTMT LIKE '%PARENT DROP CONSTRAINT PARENT_CODE_NAME_KEY' AND LOGKEY > " + iLastLogKey).Rows);
            }
            finally
            {
                oInstaller.UnLock(Provider);
                DropFamily();
            }
        }

        [Fact]
        public void AddsANewNullableKeyColumnOnceWhenThePrimaryKeyTakesIt()
        {
            CreateFamilyMetadata();
            // Seed 0 on CHILD's primary key leaves CHILDKEY a plain int; the expected catalog
            // shows no identity.
            TestDatabase.Execute("UPDATE METADATA.DBCONSTRAINT SET IDENTITYSEED = 0 WHERE CONSTRAINTKEY = 100081201");
            int iLastLogKey = LastLogKey();
            MDInstaller oInstaller = new MDInstaller();
            Assert.True(oInstaller.Lock("MDInstallerDDLTests", Provider).IsSuccess);
            try
            {
                Assert.True(QueueAndProcess(oInstaller).IsSuccess);

                // CHILD's key takes a new column that the metadata leaves nullable.
                Column(10008125, CHILD, "NEWKEY", "I", "NULL", "Y");
                // NEWKEY becomes PK_CHILD's second column. CHILD holds no rows in this test.
                TestDatabase.Execute("INSERT INTO METADATA.DBCOLUMNCONSTRAINTLINK (CONSTRAINTKEY, COLUMNKEY, REFCOLUMNKEY, COLORDER) VALUES (100081201, 10008125, NULL, 2)");
                TestDatabase.Execute("UPDATE METADATA.DBTABLE SET LATESTCHANGEDTTM = GETDATE() WHERE PRODFAMILYKEY = " + FAMILY);

                oInstaller.ClearCacheOfMetaDataDefinitions();
                Assert.True(QueueAndProcess(oInstaller).IsSuccess);
                // NEWKEY comes out NOT NULL even though its metadata row says nullable.
                Assert.Equal("CHILDKEY int(4) NOT NULL, PARENTKEY int(4), LABEL nvarchar(40), NEWKEY int(4) NOT NULL, NDX_CHILD_LABEL(LABEL), NDX_CHILD_PARENT(PARENTKEY), PK(CHILDKEY, NEWKEY), "
                    + "FK(PARENTKEY) PARENT(PARENTKEY)", Catalog("CHILD"));
                // Adding NEWKEY a second time would fail and be logged, so an empty failure list
                // shows it was added once.
                Assert.Empty(TestDatabase.Query("SELECT SQLSTMT FROM METADATA.DBLOG WHERE ERROR <> 'Success' AND LOGKEY > " + iLastLogKey).Rows);
            }
            finally
            {
                oInstaller.UnLock(Provider);
                DropFamily();
            }
        }

        [Fact]
        public void TableConverterReAddsOnlyItsOwnFamilysForeignKeysAndCreatesTablesWithoutANullRecordOrLinkage()
        {
            CreateFamilyMetadata();
            // A second family with tables of the same names, linked through other columns.
            TestDatabase.Execute("INSERT INTO METADATA.PRODUCTFAMILY (PRODFAMILYKEY, NAME, OWNER) VALUES (1000082, 'DdlOther', 'ACME')");
            // The second family reuses the table names PARENT and CHILD but links OTHERREF to
            // OTHERKEY. Its keys lie outside DropFamily's ranges, so this test's finally removes
            // them.
            TestDatabase.Execute("INSERT INTO METADATA.DBTABLE (TABLEKEY, PRODFAMILYKEY, NAME, COMMONID, TABLETYPE, STATUS, READYFORRELEASE, NULLRECFLAG) VALUES (1000821, 1000082, 'PARENT', 'Parent', 'C', 1, 'Y', 'N')");
            TestDatabase.Execute("INSERT INTO METADATA.DBTABLE (TABLEKEY, PRODFAMILYKEY, NAME, COMMONID, TABLETYPE, STATUS, READYFORRELEASE, NULLRECFLAG) VALUES (1000822, 1000082, 'CHILD', 'Child', 'T', 1, 'Y', 'N')");
            Column(10008211, 1000821, "OTHERKEY", "I", "NULL", "N");
            Column(10008221, 1000822, "OTHERREF", "I", "NULL", "Y");
            Constraint(100082201, 1000822, "F", "FK_OTHER", 10008221, "10008211");
            TableConverter oConverter = new TableConverter(false, Provider);
            try
            {
                ArrayList aReAdds;
                // Only DdlTest's link from CHILD.PARENTKEY may come back, not DdlOther's link
                // between tables of the same names. The statement is built from metadata alone;
                // neither table exists here.
                Assert.True(oConverter.Get_ReAddDroppedForeignKey("DDLTEST", "PARENT", "DDLTEST", "CHILD", out aReAdds).IsSuccess);
                Assert.Equal(new object[] { "ALTER TABLE DDLTEST.CHILD ADD FOREIGN KEY (PARENTKEY) REFERENCES DDLTEST.PARENT(PARENTKEY)" }, aReAdds.ToArray());

                // No null-record statements at all for a new table.
                Assert.True(oConverter.AddCreateOrAlterCommands("CREATE TABLE DDLTEST.PLAIN\r\n(\r\nID INTEGER)", "", "", null, null, false).IsSuccess);
                Assert.Contains("CREATE TABLE DDLTEST.PLAIN\r\n(\r\nID INTEGER)", Unprocessed());

                // Without its linkage a new table loses each of its unique keys.
                Assert.True(oConverter.AddCreateOrAlterCommands("CREATE TABLE DDLTEST.PAIRS\r\n(\r\nA INTEGER,\r\nB INTEGER,\r\nUNIQUE (A),\r\nUNIQUE (B))", "", "", null, null, true).IsSuccess);
                Assert.Contains("CREATE TABLE DDLTEST.PAIRS\r\n(\r\nA INTEGER,\r\nB INTEGER)", Unprocessed());
            }
            finally
            {
                // The second family's rows are removed first because DropFamily's filters do not
                // reach them. DropFamily then also empties the queue this test filled.
                TestDatabase.Execute("DELETE FROM METADATA.DBCOLUMNCONSTRAINTLINK WHERE CONSTRAINTKEY = 100082201");
                TestDatabase.Execute("DELETE FROM METADATA.DBCONSTRAINT WHERE CONSTRAINTKEY = 100082201");
                TestDatabase.Execute("DELETE FROM METADATA.DBCOLUMN WHERE TABLEKEY IN (1000821, 1000822)");
                TestDatabase.Execute("DELETE FROM METADATA.DBTABLE WHERE TABLEKEY IN (1000821, 1000822)");
                TestDatabase.Execute("DELETE FROM METADATA.PRODUCTFAMILY WHERE PRODFAMILYKEY = 1000082");
                DropFamily();
            }
        }

        [Fact]
        public void RunsTheQueueInItsOrderRetriesAFailureOnceAndLogsWhatStillFails()
        {
            QueueAgainstTheOrder();
            int iLastLogKey = LastLogKey();
            try
            {
                // None of the rows is checked, so asking for checked rows only runs nothing.
                Assert.True(new MDInstaller().ProcessAllPendingModifications(Provider, false, true, new WebStatusInformer()).IsSuccess);
                // All seven rows, the NotToProcess one included, are still waiting.
                Assert.Equal(7, Unprocessed().Length);

                // The full run takes the rows in their PendingModOrder, retries a failed row once
                // after the rest, and logs only a row that fails again. That is why the failing
                // ALTER appears after the successes.
                Assert.True(new MDInstaller().ProcessAllPendingModifications(Provider, false, false, new WebStatusInformer()).IsSuccess);
                // The second row failed before the table existed and passed on its retry; neither is logged.
                Assert.Equal(new[] {
                    "EXEC ('CREATE SCHEMA [DDLQUEUE] AUTHORIZATION db_owner'); -> Success",
                    "CREATE TABLE DDLQUEUE.T (ID INTEGER) -> Success",
                    "CREATE INDEX NDX_T ON DDLQUEUE.T(ID) -> Success",
                    "INSERT INTO DDLQUEUE.T (ID) VALUES (1) -> Success",
                    "ALTER TABLE METADATA.MISSING ADD X INTEGER -> Invalid object name 'METADATA.MISSING'." }, LogSince(iLastLogKey));
                // The failing ALTER and the NotToProcess row are left, in queue order.
                Assert.Equal(new[] { "DDLQUEUE.T ...", "ALTER TABLE METADATA.MISSING ADD X INTEGER" }, Unprocessed());
                // Both INSERTs ran: the first in its turn, the second on its retry.
                Assert.Equal(2, TestDatabase.Query("SELECT ID FROM DDLQUEUE.T").Rows.Count);
            }
            finally
            {
                DropQueueTable();
            }
        }

        [Fact]
        public void WarnOnlyLogsFailuresAsWarningsAndDoesNotRetryThem()
        {
            QueueAgainstTheOrder();
            int iLastLogKey = LastLogKey();
            try
            {
                // With the second argument true, each failure is logged at once with a Warning
                // prefix and never retried. The log therefore shows the plain run order, with both
                // early failures first.
                Assert.True(new MDInstaller().ProcessAllPendingModifications(Provider, true, false, new WebStatusInformer()).IsSuccess);
                Assert.Equal(new[] {
                    "INSERT INTO DDLQUEUE.T (ID) VALUES (2) -> Warning: Invalid object name 'DDLQUEUE.T'.",
                    "ALTER TABLE METADATA.MISSING ADD X INTEGER -> Warning: Invalid object name 'METADATA.MISSING'.",
                    "EXEC ('CREATE SCHEMA [DDLQUEUE] AUTHORIZATION db_owner'); -> Success",
                    "CREATE TABLE DDLQUEUE.T (ID INTEGER) -> Success",
                    "CREATE INDEX NDX_T ON DDLQUEUE.T(ID) -> Success",
                    "INSERT INTO DDLQUEUE.T (ID) VALUES (1) -> Success" }, LogSince(iLastLogKey));
                // The warned INSERT stays unprocessed alongside the other two.
                Assert.Equal(new[] { "DDLQUEUE.T ...", "INSERT INTO DDLQUEUE.T (ID) VALUES (2)", "ALTER TABLE METADATA.MISSING ADD X INTEGER" }, Unprocessed());
                // Only the INSERT of 1 ran, because the INSERT of 2 came before the table existed.
                Assert.Equal(1, TestDatabase.Query("SELECT ID FROM DDLQUEUE.T").Rows.Count);
            }
            finally
            {
                DropQueueTable();
            }
        }

        [Fact]
        public void QueuesNothingForATableInSynchAndNothingAtAllWithoutTheLock()
        {
            CreateFamilyMetadata();
            // PARENT's synchronized time will be later than the change time and CHILD's earlier,
            // so only CHILD is out of sync.
            TestDatabase.Execute("UPDATE METADATA.DBTABLE SET LATESTCHANGEDTTM = '2026-03-01 10:00:00' WHERE PRODFAMILYKEY = " + FAMILY);
            TestDatabase.Execute("UPDATE METADATA.DBTABLE SET SYNCHRONIZEDDTTM = '2026-03-01 11:00:00' WHERE TABLEKEY = " + PARENT);
            TestDatabase.Execute("UPDATE METADATA.DBTABLE SET SYNCHRONIZEDDTTM = '2026-03-01 09:00:00' WHERE TABLEKEY = " + CHILD);
            MDInstaller oInstaller = new MDInstaller();
            try
            {
                // Without the lock the call returns code 31011 instead of success.
                Assert.Equal(31011, oInstaller.CreateDBAlterationForProductFamilies(new ArrayList { "DdlTest" }, false, Provider, new WebStatusInformer(), false, false, null).Code);
                Assert.True(oInstaller.Lock("MDInstallerDDLTests", Provider).IsSuccess);

                Assert.True(oInstaller.CreateDBAlterationForProductFamilies(new ArrayList { "DdlTest" }, false, Provider, new WebStatusInformer(), false, false, null).IsSuccess);
                DataTable oTables = TestDatabase.Query("SELECT DISTINCT DRIVINGTABLENAME FROM METADATA.DBPENDINGMODIFICATIONS");
                // Only CHILD appears as a driving table in the queue.
                Assert.Equal("CHILD", ((DataRow)Assert.Single(oTables.Rows))["DRIVINGTABLENAME"]);

                // Flagging the tables out of date brings PARENT back.
                Assert.True(oInstaller.CreateDBAlterationForProductFamilies(new ArrayList { "DdlTest" }, true, Provider, new WebStatusInformer(), false, false, null).IsSuccess);
                Assert.Equal(2, TestDatabase.Query("SELECT SQLSTMT FROM METADATA.DBPENDINGMODIFICATIONS WHERE TYPE = 'F'").Rows.Count);
            }
            finally
            {
                oInstaller.UnLock(Provider);
                DropFamily();
            }
        }

        [Fact]
        public void DropsTheLinksToAVendorTableTheMetadataDoesNotKnow()
        {
            // The family has no DBTABLE rows, so its metadata describes neither table in
            // DDLVENDOR.
            TestDatabase.Execute("INSERT INTO METADATA.PRODUCTFAMILY (PRODFAMILYKEY, NAME, OWNER) VALUES (8001, 'DdlVendor', 'WELRIRIX')");
            TestDatabase.Execute("CREATE SCHEMA DDLVENDOR");
            // OLDT has a primary key and a named check, and REF's foreign key references OLDT.
            TestDatabase.Execute("CREATE TABLE DDLVENDOR.OLDT (K INTEGER PRIMARY KEY, V INTEGER CONSTRAINT CK_OLDT_V CHECK (V > 0))");
            TestDatabase.Execute("CREATE TABLE DDLVENDOR.REF (R INTEGER REFERENCES DDLVENDOR.OLDT(K))");
            MDInstaller oInstaller = new MDInstaller();
            try
            {
                Assert.True(oInstaller.Lock("MDInstallerDDLTests", Provider).IsSuccess);
                // Queueing and processing this family is expected to remove the foreign key to
                // OLDT and OLDT's check.
                Assert.True(oInstaller.CreateDBAlterationForProductFamilies(new ArrayList { "DdlVendor" }, false, Provider, new WebStatusInformer(), false, false, null).IsSuccess);
                Assert.True(oInstaller.ProcessAllPendingModifications(Provider, false, false, new WebStatusInformer()).IsSuccess);
                // The procedure is called positionally with OLDT and DDLVENDOR and must return
                // nothing. The check query matches any table named OLDT.
                Assert.Empty(TestDatabase.Query("EXEC usp_welririx_fkeys 'OLDT', 'DDLVENDOR'").Rows);
                Assert.Empty(TestDatabase.Query("SELECT cc.name FROM sys.check_constraints cc INNER JOIN sys.tables t ON t.object_id = cc.parent_object_id WHERE t.name = 'OLDT'").Rows);
            }
            finally
            {
                oInstaller.UnLock(Provider);
                // The queue, tables, schema and family are removed here by hand, since DropFamily
                // covers only DdlTest.
                TestDatabase.Execute("DELETE FROM METADATA.DBPENDINGMODIFICATIONS");
                TestDatabase.Execute("DROP TABLE DDLVENDOR.REF");
                TestDatabase.Execute("DROP TABLE DDLVENDOR.OLDT");
                TestDatabase.Execute("DROP SCHEMA DDLVENDOR");
                TestDatabase.Execute("DELETE FROM METADATA.PRODUCTFAMILY WHERE PRODFAMILYKEY = 8001");
            }
        }
    }
}
