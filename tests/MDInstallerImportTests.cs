/*
 * Checks that a deployment set exported from the shared test database imports correctly into the
 * empty HITS2 database. DeploymentSet seeds one product family with its table, columns, key
 * constraint and link, a vendor enumeration collection, and a real PARTS.PART table with two rows.
 * It exports all of these to one temp folder and deletes the rows again in Dispose. xUnit creates
 * the fixture once for the class and passes it to every test, while the test-class constructor
 * runs before each test and drops every table and the METADATA and PARTS schemas in HITS2. Each
 * test then imports through Program.ImportInTurn, the locked Import helper or ImportData, and
 * compares the target against the exported files or fixed keys.
 */
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Example;
using Xunit;

namespace Welririx.MetaData.Tests
{
    /// <summary>
    /// A deployment set exported once from HITS: family Parts (table PART, identity key, two data rows exported
    /// as data) and the vendor enumeration collection Colors (500, member 5001). Removed from HITS afterwards.
    /// </summary>
    public class DeploymentSet : IDisposable
    {
        /// <summary>
        /// Fixed path under the temp folder, shared by every test of the class; Dispose removes
        /// only database rows, so the exported files stay on disk after the run.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "importtest");

        public DeploymentSet()
        {
            // Parents go in before children: family, table, columns, constraint, link; collection
            // before enumeration; schema before table. PARTKEY is an identity, so the two rows get
            // keys 1 and 2. The tripled quotes store the enumeration value with its quotes, as
            // 'R', which is what the enumeration test reads back. The TABLEDATA row with an empty
            // where clause marks PARTS.PART for data export, so both rows travel with the
            // deployment set.
            foreach (string sSql in new[] {
                "INSERT INTO METADATA.PRODUCTFAMILY (PRODFAMILYKEY, NAME, OWNER) VALUES (1000131, 'Parts', 'ACME')",
                "INSERT INTO METADATA.DBTABLE (TABLEKEY, PRODFAMILYKEY, NAME, COMMONID, TABLETYPE, STATUS, READYFORRELEASE, NULLRECFLAG) VALUES (1001311, 1000131, 'PART', 'Part', 'T', 1, 'Y', 'N')",
                "INSERT INTO METADATA.DBCOLUMN (COLUMNKEY, TABLEKEY, NAME, SQLTYPE, LENGTH, NULLABLEFLAG, READYFORDEPLOYMENT, LOCALE) VALUES (10013111, 1001311, 'PARTKEY', 'I', NULL, 'N', 'Y', ' '), (10013112, 1001311, 'NAME', 'V', 50, 'Y', 'Y', ' ')",
                "INSERT INTO METADATA.DBCONSTRAINT (CONSTRAINTKEY, TABLEKEY, TYPE, NAME, IDENTITYSEED, IDENTITYSTEP) VALUES (100131101, 1001311, 'P', 'PK_PART', 1, 1)",
                "INSERT INTO METADATA.DBCOLUMNCONSTRAINTLINK (CONSTRAINTKEY, COLUMNKEY, COLORDER) VALUES (100131101, 10013111, 1)",
                "INSERT INTO METADATA.DBENUMCOLL (ENUMCOLLKEY, NAME) VALUES (500, 'Colors')",
                "INSERT INTO METADATA.DBENUM (ENUMKEY, ENUMCOLLKEY, VALUE) VALUES (5001, 500, '''R''')",
                "CREATE SCHEMA PARTS",
                "CREATE TABLE PARTS.PART (PARTKEY INTEGER IDENTITY(1,1), NAME NVARCHAR(50), PRIMARY KEY(PARTKEY))",
                "INSERT INTO PARTS.PART (NAME) VALUES ('Bolt')",
                "INSERT INTO PARTS.PART (NAME) VALUES ('Nut')",
                "INSERT INTO METADATA_EXPORTDATA.TABLEDATA (TABLEKEY, WHERECLAUSE) VALUES (1001311, '')" })
            {
                TestDatabase.Execute(sSql);
            }
            string sMessage;
            // Exports only the Parts family; the fifth argument is the ready-for-release-only
            // flag, as in MetaDataExporterTests.Export, left false so table readiness plays no
            // part.
            Result oResult = new MetaDataExporter().CreateDeploymentFiles(Folder, TestDatabase.Provider, false, out sMessage, false, "Parts");
            Assert.True(oResult.IsSuccess, oResult.Description);
            // Writes ExportData (enumerations, licence codes, PARTS.PART), then is refused: no licence component.
            new MetaDataExporter().WriteOutLicensingFiles(Folder, TestDatabase.Provider, false);
        }

        public void Dispose()
        {
            // Deletion runs in the reverse order of the inserts: the data-export row and the real
            // table first, then each metadata child before its parent, so no row goes while
            // another still points at it.
            foreach (string sSql in new[] {
                "DELETE FROM METADATA_EXPORTDATA.TABLEDATA WHERE TABLEKEY = 1001311", "DROP TABLE PARTS.PART", "DROP SCHEMA PARTS",
                "DELETE FROM METADATA.DBENUM WHERE ENUMKEY = 5001", "DELETE FROM METADATA.DBENUMCOLL WHERE ENUMCOLLKEY = 500",
                "DELETE FROM METADATA.DBCOLUMNCONSTRAINTLINK WHERE CONSTRAINTKEY = 100131101", "DELETE FROM METADATA.DBCONSTRAINT WHERE CONSTRAINTKEY = 100131101",
                "DELETE FROM METADATA.DBCOLUMN WHERE TABLEKEY = 1001311", "DELETE FROM METADATA.DBTABLE WHERE TABLEKEY = 1001311",
                "DELETE FROM METADATA.PRODUCTFAMILY WHERE PRODFAMILYKEY = 1000131" })
            {
                TestDatabase.Execute(sSql);
            }
        }
    }

    /// <summary>
    /// Jobs 4 and 5: the deployment set imported into HITS2, emptied of every table before each test.
    /// </summary>
    public class MDInstallerImportTests : IClassFixture<DeploymentSet>
    {
        /// <summary>
        /// Every read and write against the import target passes this provider explicitly;
        /// TestDatabase.Provider is the export source.
        /// </summary>
        private static readonly CDBProvider m_oTarget = new CDBProvider("HITS2");
        /// <summary>
        /// Family list in the ArrayList form that ImportInTurn and ImportMetaData take.
        /// </summary>
        private static readonly ArrayList m_aParts = new ArrayList { "Parts" };
        private readonly DeploymentSet m_oSet;

        public MDInstallerImportTests(DeploymentSet oSet)
        {
            m_oSet = oSet;
            // Runs before every test, since xUnit builds a new instance per test. sp_tables lists
            // each table with its owner, and each is dropped as owner.name, which also empties
            // DBLOG, so log assertions only see rows written by the current test.
            foreach (DataRow oRow in TestDatabase.Query("EXEC sp_tables", m_oTarget).Rows)
            {
                TestDatabase.Execute("DROP TABLE " + oRow["TABLE_OWNER"] + "." + oRow["TABLE_NAME"], m_oTarget);
            }
            // Schemas go only after their tables, since a schema that still holds objects cannot
            // be dropped, and each is looked up in sys.schemas first because dropping a missing
            // schema raises an error.
            foreach (string sSchema in new[] { "METADATA", "PARTS" })
            {
                if (TestDatabase.Query("SELECT name FROM sys.schemas WHERE name = '" + sSchema + "'", m_oTarget).Rows.Count > 0)
                {
                    TestDatabase.Execute("DROP SCHEMA " + sSchema, m_oTarget);
                }
            }
        }

        /// <summary>
        /// Imports the metadata of the families under the installer lock, no licensed tables.
        /// </summary>
        private Result Import(ArrayList aFamilies, bool bAllLicensesSelected, bool bForceFullColumnCheck)
        {
            // A table with the ProductFamily and TableKey columns but no rows means no licensed
            // tables are passed to the import.
            DataSet oLicensedTables = new DataSet();
            oLicensedTables.Tables.Add().Columns.AddRange(new[] { new DataColumn("ProductFamily"), new DataColumn("TableKey") });
            MDInstaller oInstaller = new MDInstaller(m_oSet.Folder, null);
            // ImportMetaData refuses an instance that holds no lock (code 31011 in
            // MDInstallerLockTests), so the lock is taken first and the assertion stops the test
            // if someone else holds it.
            Assert.True(oInstaller.Lock("importtest", m_oTarget).IsSuccess);
            try
            {
                // The two flags go in the callee's order, force-full-column-check before
                // all-licences-selected, which is the reverse of this helper's own parameters.
                return oInstaller.ImportMetaData("", m_oTarget, aFamilies, new WebStatusInformer(), bForceFullColumnCheck, bAllLicensesSelected, oLicensedTables);
            }
            finally
            {
                // Released in finally, even when the import throws, so the next Import call or
                // test can lock again.
                oInstaller.UnLock(m_oTarget);
            }
        }

        /// <summary>
        /// Each row as text over the exported file's columns, less those the import sets itself; sorted.
        /// </summary>
        private static string[] Rows(DataTable oTable, DataTable oExported)
        {
            // Column names come from the exported table for both sides, so extra target columns
            // are ignored, and the four columns the import fills in itself are left out of the
            // comparison.
            string[] aColumns = oExported.Columns.Cast<DataColumn>().Select(c => c.ColumnName)
                .Except(new[] { "ADDBY", "LATESTCHANGEDTTM", "SYNCHRONIZEDDTTM", "SYSTEMLICENSE" }).ToArray();
            return oTable.Rows.Cast<DataRow>().Select(r => string.Join("|", aColumns.Select(c => Convert.ToString(r[c], CultureInfo.InvariantCulture))))
                .OrderBy(s => s).ToArray();
        }

        private static string[] Parts()
        {
            // Each row becomes its key and name joined by a space, in key order, for example "1
            // Bolt".
            return TestDatabase.Query("SELECT PARTKEY, NAME FROM PARTS.PART ORDER BY PARTKEY", m_oTarget).Rows.Cast<DataRow>().Select(r => r["PARTKEY"] + " " + r["NAME"]).ToArray();
        }

        [Fact]
        public void AFamilyExportedFromOneDatabaseImportsIntoAFreshOne()
        {
            // Runs the whole import from the source provider and the exported folder into the
            // empty target.
            Result oResult = Program.ImportInTurn(TestDatabase.Provider, m_oSet.Folder, m_oTarget, m_aParts);

            Assert.True(oResult.IsSuccess, oResult.Description);
            foreach (string sTable in new[] { "PRODUCTFAMILY", "DBTABLE", "DBCOLUMN", "DBCONSTRAINT", "DBCOLUMNCONSTRAINTLINK" })
            {
                DataSet oFile;
                Assert.True(new RC4Engine().ReadXml_ToDataSet(m_oSet.Folder + "\\ProductFamilies\\Parts\\" + sTable, out oFile).IsSuccess);
                // Each of the five metadata files must hold rows, so an empty file cannot pass the
                // comparison that follows.
                Assert.NotEmpty(oFile.Tables[0].Rows);
                // The file's own table supplies the column list for both calls, so file rows and
                // target rows are compared over the same columns.
                Assert.Equal(Rows(oFile.Tables[0], oFile.Tables[0]), Rows(TestDatabase.Query("SELECT * FROM METADATA." + sTable, m_oTarget), oFile.Tables[0]));
            }
            // ImportData: the rows keep their keys, and the identity goes on after them.
            Assert.Equal(new[] { "1 Bolt", "2 Nut" }, Parts());
            // Inserting without a key shows that the identity continues past the imported keys:
            // the new row gets 3 rather than clashing with 1 or 2.
            TestDatabase.Execute("INSERT INTO PARTS.PART (NAME) VALUES ('Washer')", m_oTarget);
            Assert.Equal("3 Washer", Parts()[2]);
        }

        [Fact]
        public void AFolderWithoutTheCreateStatementFileIsRefusedWith31004AndUnlocked()
        {
            // CreateDirectory returns the existing folder if one is left over; the folder holds no
            // export files.
            string sEmpty = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "importempty")).FullName;
            // A first locked import succeeds, so the target holds metadata and the lock is free
            // before the failing run.
            Assert.True(Import(m_aParts, false, false).IsSuccess);

            Result oResult = Program.ImportInTurn(TestDatabase.Provider, sEmpty, m_oTarget, m_aParts);

            Assert.Equal(31004, oResult.Code);
            // This second locked import succeeds only if the failed ImportInTurn released its
            // lock.
            Assert.True(Import(m_aParts, false, false).IsSuccess);
        }

        [Fact]
        public void ImportDataRestoresAChangedRowAndReportsARowItCannotWrite()
        {
            Assert.True(Program.ImportInTurn(TestDatabase.Provider, m_oSet.Folder, m_oTarget, m_aParts).IsSuccess);
            // Row 2 is changed in the target so that ImportData has something to restore.
            TestDatabase.Execute("UPDATE PARTS.PART SET NAME = 'Washer' WHERE PARTKEY = 2", m_oTarget);

            // ImportData is called directly on a fresh instance, without taking the lock first.
            Result oResult = new MDInstaller(m_oSet.Folder, null).ImportData(m_oTarget, m_aParts, new WebStatusInformer(), false);

            Assert.True(oResult.IsSuccess, oResult.Description);
            Assert.Equal(new[] { "1 Bolt", "2 Nut" }, Parts());

            // The table refuses the first row; the second is still restored, and the failure is reported.
            TestDatabase.Execute("UPDATE PARTS.PART SET NAME = 'Washer'", m_oTarget);
            // The check rejects the value Bolt, so writing row 1 back fails, while row 2 can still
            // go from Washer to Nut.
            TestDatabase.Execute("ALTER TABLE PARTS.PART ADD CONSTRAINT CK_PART_NAME CHECK (NAME <> 'Bolt')", m_oTarget);

            // The refused row is reported through HasFailed rather than an exception, and row 1
            // keeps the changed name.
            Assert.True(new MDInstaller(m_oSet.Folder, null).ImportData(m_oTarget, m_aParts, new WebStatusInformer(), false).HasFailed);
            Assert.Equal(new[] { "1 Washer", "2 Nut" }, Parts());
        }

        [Fact]
        public void EnumerationsBelow1000000AreReplacedAndThoseAboveKept()
        {
            // The first import fills DBENUMCOLL and DBENUM from the export.
            Assert.True(Import(m_aParts, false, false).IsSuccess);
            // Enumeration 5001 from the files is changed in the target and given a newer MODDTTM.
            TestDatabase.Execute("UPDATE METADATA.DBENUM SET VALUE = '''X''', MODDTTM = GETDATE() WHERE ENUMKEY = 5001", m_oTarget);
            // Collections 501 and 1000501 and enumerations 5002 and 10005011 exist only in the
            // target; 501 and 5002 fall below 1000000, the other two above.
            TestDatabase.Execute("INSERT INTO METADATA.DBENUMCOLL (ENUMCOLLKEY, NAME) VALUES (501, 'Shapes'), (1000501, 'Sizes')", m_oTarget);
            TestDatabase.Execute("INSERT INTO METADATA.DBENUM (ENUMKEY, ENUMCOLLKEY, VALUE) VALUES (5002, 500, '''G'''), (10005011, 1000501, '''S''')", m_oTarget);

            Result oResult = Import(m_aParts, false, false);

            Assert.True(oResult.IsSuccess, oResult.Description);
            // The reimport writes the exported 'R' back over 5001, even though the target's
            // MODDTTM is newer.
            Assert.Equal("'R'", TestDatabase.Query("SELECT VALUE FROM METADATA.DBENUM WHERE ENUMKEY = 5001", m_oTarget).Rows[0]["VALUE"]);
            // 5002 and collection 501 are gone, while 10005011 and 1000501 remain. 10000101,
            // 10000102 and collection 1000001 arrive with the import.
            Assert.Equal(new[] { 5001, 10000101, 10000102, 10005011 }, TestDatabase.Query("SELECT ENUMKEY FROM METADATA.DBENUM ORDER BY ENUMKEY", m_oTarget).Rows.Cast<DataRow>().Select(r => (int)r["ENUMKEY"]).ToArray());
            Assert.Equal(new[] { 500, 1000001, 1000501 }, TestDatabase.Query("SELECT ENUMCOLLKEY FROM METADATA.DBENUMCOLL ORDER BY ENUMCOLLKEY", m_oTarget).Rows.Cast<DataRow>().Select(r => (int)r["ENUMCOLLKEY"]).ToArray());
        }

        [Fact]
        public void AVendorFamilyNoLongerInTheFilesIsDeletedWhenAllLicencesAreSelected()
        {
            // Family 900 and its table, column, constraint and link are inserted in the target
            // only, so the deployment files do not contain them.
            Assert.True(Import(m_aParts, false, false).IsSuccess);
            TestDatabase.Execute("INSERT INTO METADATA.PRODUCTFAMILY (PRODFAMILYKEY, NAME, OWNER) VALUES (900, 'Retired', 'WELRIRIX')", m_oTarget);
            TestDatabase.Execute("INSERT INTO METADATA.DBTABLE (TABLEKEY, PRODFAMILYKEY, NAME, TABLETYPE, STATUS) VALUES (9001, 900, 'OLD', 'T', 1)", m_oTarget);
            TestDatabase.Execute("INSERT INTO METADATA.DBCOLUMN (COLUMNKEY, TABLEKEY, NAME, SQLTYPE, NULLABLEFLAG, READYFORDEPLOYMENT, LOCALE) VALUES (90011, 9001, 'OLDKEY', 'I', 'N', 'Y', ' ')", m_oTarget);
            TestDatabase.Execute("INSERT INTO METADATA.DBCONSTRAINT (CONSTRAINTKEY, TABLEKEY, TYPE, NAME) VALUES (90011, 9001, 'P', 'PK_OLD')", m_oTarget);
            TestDatabase.Execute("INSERT INTO METADATA.DBCOLUMNCONSTRAINTLINK (CONSTRAINTKEY, COLUMNKEY, COLORDER) VALUES (90011, 90011, 1)", m_oTarget);

            // Both flags are true: all licences selected, with a full column check.
            Result oResult = Import(m_aParts, true, true);

            Assert.True(oResult.IsSuccess, oResult.Description);
            // Only the exported family and table remain, and the next three queries check that
            // every child of table 9001 went with it.
            Assert.Equal(new[] { 1000131 }, TestDatabase.Query("SELECT PRODFAMILYKEY FROM METADATA.PRODUCTFAMILY", m_oTarget).Rows.Cast<DataRow>().Select(r => (int)r["PRODFAMILYKEY"]).ToArray());
            Assert.Equal(new[] { 1001311 }, TestDatabase.Query("SELECT TABLEKEY FROM METADATA.DBTABLE", m_oTarget).Rows.Cast<DataRow>().Select(r => (int)r["TABLEKEY"]).ToArray());
            Assert.Empty(TestDatabase.Query("SELECT COLUMNKEY FROM METADATA.DBCOLUMN WHERE TABLEKEY = 9001", m_oTarget).Rows);
            Assert.Empty(TestDatabase.Query("SELECT CONSTRAINTKEY FROM METADATA.DBCONSTRAINT WHERE TABLEKEY = 9001", m_oTarget).Rows);
            Assert.Empty(TestDatabase.Query("SELECT CONSTRAINTKEY FROM METADATA.DBCOLUMNCONSTRAINTLINK WHERE CONSTRAINTKEY = 90011", m_oTarget).Rows);
        }

        [Fact]
        public void AMalformedFileIsLoggedAndTheFamilysOtherFilesStillImport()
        {
            Assert.True(Import(m_aParts, false, false).IsSuccess);
            // The path uses forward slashes and the .xml extension; the original text is kept so
            // it can be restored.
            string sFile = m_oSet.Folder + "/ProductFamilies/Parts/DBCONSTRAINT.xml", sText = File.ReadAllText(sFile);
            // Keeping only the first half leaves the XML unclosed, so reading the file fails.
            File.WriteAllText(sFile, sText.Substring(0, sText.Length / 2));
            Result oResult;
            try
            {
                oResult = Import(m_aParts, false, false);
            }
            finally
            {
                // Restored in finally because every test reads the same fixture folder.
                File.WriteAllText(sFile, sText);
            }

            // The file is read after DBCOLUMNCONSTRAINTLINK and before DBCOLUMN, DBTABLE and PRODUCTFAMILY.
            Assert.True(oResult.IsSuccess, oResult.Description);
            // Across both imports of this test, exactly one such warning is logged.
            Assert.Single(TestDatabase.Query("SELECT ERROR FROM METADATA.DBLOG WHERE ERROR LIKE 'WARNING: Failed to get file(s).%'", m_oTarget).Rows);
            // The table, its two columns and the family still arrive despite the unreadable
            // constraint file.
            Assert.Single(TestDatabase.Query("SELECT TABLEKEY FROM METADATA.DBTABLE WHERE TABLEKEY = 1001311", m_oTarget).Rows);
            Assert.Equal(2, TestDatabase.Query("SELECT COLUMNKEY FROM METADATA.DBCOLUMN WHERE TABLEKEY = 1001311", m_oTarget).Rows.Count);
            Assert.Single(TestDatabase.Query("SELECT PRODFAMILYKEY FROM METADATA.PRODUCTFAMILY WHERE PRODFAMILYKEY = 1000131", m_oTarget).Rows);
        }
    }
}
