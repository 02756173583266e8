/*
 * Exercises MetaDataExporter against the shared test database. It covers CreateDeploymentFiles for
 * one family, for ready-for-release tables only and for all families, as well as the validation
 * that stops an export, and WriteOutLicensingFiles. Each test exports into its own freshly deleted
 * folder under the temp path. It then reads the written files back through RC4Engine or
 * XmlDocument to check keys, row counts and messages. Tests that add metadata or export rows
 * remove them in finally, so the seeded Inventory and Orders families stay as the other tests
 * expect.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using Welririx.Core;
using Welririx.Core.Data;
using Xunit;

namespace Welririx.MetaData.Tests
{
    public class MetaDataExporterTests
    {
        /// <summary>An empty output folder, named without a trailing separator as the exporter expects.</summary>
        private static string OutputFolder(string sName)
        {
            // Deleted recursively but not recreated, so leftovers cannot satisfy a check and a
            // test can assert that no folder was written at all.
            string sFolder = Path.Combine(Path.GetTempPath(), "exporttest", sName);
            if (Directory.Exists(sFolder)) { Directory.Delete(sFolder, true); }
            return sFolder;
        }

        private static DataTable ReadBack(string sFolder, string sFamily, string sFile)
        {
            DataSet oDataSet;
            // Files are addressed as folder\ProductFamilies\family\name without an extension; the
            // rows are in the first table of the read DataSet.
            Assert.True(new RC4Engine().ReadXml_ToDataSet(sFolder + "\\ProductFamilies\\" + sFamily + "\\" + sFile, out oDataSet).IsSuccess);
            return oDataSet.Tables[0];
        }

        private static int[] Keys(DataTable oTable, string sColumn)
        {
            // Keys are sorted, so the order of rows in the file does not matter; the cast needs
            // the column to read back as an int.
            return oTable.Rows.Cast<DataRow>().Select(r => (int)r[sColumn]).OrderBy(k => k).ToArray();
        }

        private static Result Export(string sFolder, bool bReadyForReleaseOnly, string sFamily, out string sMessage)
        {
            return new MetaDataExporter().CreateDeploymentFiles(sFolder, TestDatabase.Provider, false, out sMessage, bReadyForReleaseOnly, sFamily);
        }

        [Fact]
        public void ExportsAFamilysFilesThatReadBackToItsRows()
        {
            string sFolder = OutputFolder("inventory"), sMessage;
            Result oResult = Export(sFolder, false, "Inventory", out sMessage);

            Assert.True(oResult.IsSuccess, oResult.Description);
            // The message is built from HTML line breaks around each family's status line.
            Assert.Equal("<br>Inventory - Files output.<br>", sMessage);
            // Only the requested family gets a folder.
            Assert.Equal(new[] { "Inventory" }, Directory.GetDirectories(sFolder + "/ProductFamilies").Select(Path.GetFileName).ToArray());

            DataTable oTables = ReadBack(sFolder, "Inventory", "DBTABLE");
            Assert.Equal(new[] { 1000011, 1000012 }, Keys(oTables, "TABLEKEY"));
            Assert.Equal("Item", oTables.Select("TABLEKEY = 1000012")[0]["COMMONID"]);
            Assert.Equal(new[] { 1000001 }, Keys(ReadBack(sFolder, "Inventory", "PRODUCTFAMILY"), "PRODFAMILYKEY"));
            Assert.Equal(new[] { 10000111, 10000112, 10000113, 10000121, 10000122, 10000123, 10000124, 10000125, 10000126 },
                Keys(ReadBack(sFolder, "Inventory", "DBCOLUMN"), "COLUMNKEY"));
            // The en-US column file holds one row for each of the nine columns above.
            Assert.Equal(9, ReadBack(sFolder, "Inventory", "en-USDBCOLUMN").Rows.Count);
            Assert.Equal(new[] { 100001101, 100001201, 100001202, 100001203 }, Keys(ReadBack(sFolder, "Inventory", "DBCONSTRAINT"), "CONSTRAINTKEY"));
            Assert.Equal(4, ReadBack(sFolder, "Inventory", "DBCOLUMNCONSTRAINTLINK").Rows.Count);
            Assert.Equal(new[] { 1000012001, 1000012002 }, Keys(ReadBack(sFolder, "Inventory", "DBCHECKCONSTRAINT"), "CHECKCONSTRAINTKEY"));
            Assert.Equal("NDX_ITEM_TYPE", ReadBack(sFolder, "Inventory", "DBINDEX").Rows[0]["NAME"]);
            Assert.Equal(10000123, ReadBack(sFolder, "Inventory", "DBCOLUMNINDEXLINK").Rows[0]["COLUMNKEY"]);

            // The create-statement files hold family METADATA's tables, table 3795 first.
            Assert.StartsWith("CREATE TABLE METADATA.DBPENDINGMODIFICATIONS\n(", File.ReadAllText(sFolder + "/GeneralFiles/MetaDataCreateStmtsSqlS.txt").Replace("\r\n", "\n"));
            Assert.Contains("/**/", File.ReadAllText(sFolder + "/GeneralFiles/MetaDataCreateStmtsOracle.txt"));
        }

        [Fact]
        public void ReadyForReleaseOnlyLeavesOutTablesNotReadyForRelease()
        {
            string sFolder = OutputFolder("release"), sMessage;
            Assert.True(Export(sFolder, true, "Orders", out sMessage).IsSuccess);

            // ORDERS is not ready for release; ORDERITEM is, and brings the Inventory tables it references.
            Assert.Equal(new[] { 1000011, 1000012, 1000022 }, Keys(ReadBack(sFolder, "Orders", "DBTABLE"), "TABLEKEY"));
            // No column of table 1000021, ORDERS, reaches the column file either.
            Assert.DoesNotContain(1000021, Keys(ReadBack(sFolder, "Orders", "DBCOLUMN"), "TABLEKEY"));
        }

        [Fact]
        public void AFamilyWithoutDeployableTablesGetsItsMessageAndNoFiles()
        {
            TestDatabase.Execute("INSERT INTO METADATA.PRODUCTFAMILY (PRODFAMILYKEY, NAME, OWNER) VALUES (1000041, 'Drafts', 'ACME')");
            // The family's only table has STATUS 2, and the export treats the family as having
            // nothing to deploy.
            TestDatabase.Execute("INSERT INTO METADATA.DBTABLE (TABLEKEY, PRODFAMILYKEY, NAME, TABLETYPE, STATUS) VALUES (1000411, 1000041, 'DRAFT', 'T', 2)");
            try
            {
                string sFolder = OutputFolder("all"), sMessage;
                // A null family name exports every family, so the message lists each one.
                Assert.True(Export(sFolder, false, null, out sMessage).IsSuccess);

                Assert.Contains("<b>Drafts - No relevant data found.</b><br>", sMessage);
                Assert.Contains("Orders - Files output.<br>", sMessage);
                // Drafts gets no folder, while Orders still gets its files.
                Assert.False(Directory.Exists(sFolder + "/ProductFamilies/Drafts"));
                Assert.True(File.Exists(sFolder + "/ProductFamilies/Orders/DBTABLE.xml"));
            }
            finally
            {
                TestDatabase.Execute("DELETE FROM METADATA.DBTABLE WHERE TABLEKEY = 1000411");
                TestDatabase.Execute("DELETE FROM METADATA.PRODUCTFAMILY WHERE PRODFAMILYKEY = 1000041");
            }
        }

        [Fact]
        public void AValidationFindingStopsTheExportBeforeAnyFileIsWritten()
        {
            TestDatabase.Execute("INSERT INTO METADATA.PRODUCTFAMILY (PRODFAMILYKEY, NAME, OWNER) VALUES (1000042, 'Keyless', 'ACME')");
            // NOKEY gets no constraint rows at all, so it has no primary key.
            TestDatabase.Execute("INSERT INTO METADATA.DBTABLE (TABLEKEY, PRODFAMILYKEY, NAME, TABLETYPE, STATUS) VALUES (1000421, 1000042, 'NOKEY', 'T', 1)");
            try
            {
                string sFolder = OutputFolder("keyless"), sMessage;
                // Only Inventory is requested, yet the validation still reaches the Keyless
                // family's table and fails the export.
                Result oResult = Export(sFolder, false, "Inventory", out sMessage);

                Assert.True(oResult.HasFailed);
                // The first check (core references) finds nothing; the second names the table.
                Assert.Equal((long)DBGenStatus.TABLE_NEEDS_A_PRIMARY_KEY, oResult[1].Code);
                Assert.StartsWith("Keyless.NOKEY does not contain a primary key definition.", oResult[1].Description);
                // The output folder, deleted by OutputFolder beforehand, is never created.
                Assert.False(Directory.Exists(sFolder));
            }
            finally
            {
                TestDatabase.Execute("DELETE FROM METADATA.DBTABLE WHERE TABLEKEY = 1000421");
                TestDatabase.Execute("DELETE FROM METADATA.PRODUCTFAMILY WHERE PRODFAMILYKEY = 1000042");
            }
        }

        [Fact]
        public void LicensingFilesAreRefusedWithoutALicenceComponent()
        {
            // Export data (METADATA_EXPORTDATA.TABLEDATA; MetaDataFamily.sql names the enumerations and licence
            // codes) is written before the agencies' licences.
            TestDatabase.Execute("INSERT INTO METADATA.DBPENDINGMODIFICATIONS (AFFECTEDTABLENAME, TYPE, ORDERING) VALUES ('EXPORTTEST', 'F', 1)");
            // The where clause selects only this test's pending-modification row; the quotes are
            // doubled inside the SQL literal.
            TestDatabase.Execute("INSERT INTO METADATA_EXPORTDATA.TABLEDATA (TABLEKEY, WHERECLAUSE) VALUES (3795, 'WHERE AFFECTEDTABLENAME = ''EXPORTTEST''')");
            try
            {
                string sFolder = OutputFolder("licensing");
                // Takes no family argument and writes the ExportData folder before the licence
                // files.
                Result oResult = new MetaDataExporter().WriteOutLicensingFiles(sFolder, TestDatabase.Provider, false);

                // Agency ACME holds licence Orders; its content needs Welririx.Core.License.PurchasedLicense.
                Assert.True(oResult.HasFailed);
                Assert.Contains("Welririx.Core.License.PurchasedLicense", oResult.Description);
                // Exactly four export-data files are written before the refusal, sorted by name
                // for the comparison.
                Assert.Equal(new[] { "MetaData.DBENUM.xml", "MetaData.DBENUMCOLL.xml", "MetaData.DBPENDINGMODIFICATIONS.xml", "MetaData.SYSTEMLICENSE.xml" },
                    Directory.GetFiles(sFolder + "/ExportData", "*", SearchOption.AllDirectories).Select(Path.GetFileName).OrderBy(s => s).ToArray());
                XmlDocument oExportData = new XmlDocument();
                oExportData.Load(sFolder + "/ExportData/MetaData.DBPENDINGMODIFICATIONS.xml");
                Assert.Equal("EXPORTTEST", oExportData.SelectSingleNode("/NewDataSet/Table/AFFECTEDTABLENAME").InnerText);
                // The DEPLOYMENT element carries today's date in MM/dd/yyyy form, formatted with
                // the invariant culture.
                Assert.Equal(DateTime.Today.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture), oExportData.SelectSingleNode("/NewDataSet/DEPLOYMENT/@date").Value);
            }
            finally
            {
                // Cleanup removes both inserted rows even when an assertion above has failed.
                TestDatabase.Execute("DELETE FROM METADATA_EXPORTDATA.TABLEDATA WHERE TABLEKEY = 3795");
                TestDatabase.Execute("DELETE FROM METADATA.DBPENDINGMODIFICATIONS WHERE AFFECTEDTABLENAME = 'EXPORTTEST'");
            }
        }
    }
}
