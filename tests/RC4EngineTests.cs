/*
 * Checks RC4Engine's XML round trip. A two-row DataSet from MakeDataSet is written both plain and
 * encrypted into a temporary folder and then read back. The read is also tried with a locale
 * prefix and against a missing file. The assertions show three things: the encrypted write
 * produces a ".md" file whose bytes lack the row text, a read keeps the int column type, and a
 * missing file reports no data found.
 */
using System.Data;
using System.IO;
using Welririx.Core;
using Xunit;

namespace Welririx.MetaData.Tests
{
    public class RC4EngineTests
    {
        /// <summary>
        /// Each call returns a new DataSet holding table DBTABLE with two rows. WORKORDER in the
        /// first row is the value the reads look for.
        /// </summary>
        private static DataSet MakeDataSet()
        {
            DataSet oDataSet = new DataSet();
            DataTable oTable = oDataSet.Tables.Add("DBTABLE");
            oTable.Columns.Add("TABLEKEY", typeof(int));
            oTable.Columns.Add("NAME", typeof(string));
            oTable.Rows.Add(5001, "WORKORDER");
            oTable.Rows.Add(5002, "ASSET");
            return oDataSet;
        }

        [Fact]
        public void WritesPlainAndEncryptedFilesAndReadsThePlainOneBack()
        {
            // The folder is deleted and recreated so that files from an earlier run cannot satisfy
            // the reads.
            string sFolder = Path.Combine(Path.GetTempPath(), "rc4test") + "\\";
            if (Directory.Exists(sFolder)) { Directory.Delete(sFolder, true); }
            Directory.CreateDirectory(sFolder);
            RC4Engine oEngine = new RC4Engine();

            Assert.True(oEngine.WriteXML_FromDataSet(MakeDataSet(), sFolder + "DBTABLE", false).IsSuccess);
            Assert.True(oEngine.WriteXML_FromDataSet(MakeDataSet(), sFolder + "DBTABLE", true).IsSuccess);
            // The path passed to the writer has no extension; the encrypted output is found as
            // "DBTABLE.md".
            byte[] aEncrypted = File.ReadAllBytes(sFolder + "DBTABLE.md");
            Assert.NotEmpty(aEncrypted);
            Assert.DoesNotContain("WORKORDER", System.Text.Encoding.ASCII.GetString(aEncrypted));

            DataSet oRead;
            Result oResult = oEngine.ReadXml_ToDataSet(sFolder + "DBTABLE", out oRead);
            Assert.True(oResult.IsSuccess && !oResult.IsNoDataFound);
            Assert.Equal("WORKORDER", oRead.Tables[0].Rows[0]["NAME"]);
            Assert.Equal(typeof(int), oRead.Tables[0].Columns["TABLEKEY"].DataType);

            // A locale prefix is tried first and falls back to the plain file.
            Assert.True(oEngine.ReadXml_ToDataSet("fr", sFolder + "DBTABLE", out oRead).IsSuccess);
            Assert.Equal(2, oRead.Tables[0].Rows.Count);
            DataSet oLocal = MakeDataSet();
            oLocal.Tables[0].Rows[0]["NAME"] = "ORDRE";
            // The file "frDBTABLE" is what the "fr" lookup finds first, so the next read returns
            // ORDRE instead of WORKORDER.
            oEngine.WriteXML_FromDataSet(oLocal, sFolder + "frDBTABLE", false);
            Assert.True(oEngine.ReadXml_ToDataSet("fr", sFolder + "DBTABLE", out oRead).IsSuccess);
            Assert.Equal("ORDRE", oRead.Tables[0].Rows[0]["NAME"]);

            Assert.True(oEngine.ReadXml_ToDataSet(sFolder + "MISSING", out oRead).IsNoDataFound);
        }
    }
}
