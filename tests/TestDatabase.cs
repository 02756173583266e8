/*
 * Gives every test one shared CDBProvider, set up on first use by running three scripts in order.
 * Execute and Query fail the calling test on any unsuccessful result. Parallel test execution is
 * switched off for the assembly, so tests that share this database and the agency folders run one
 * at a time.
 */
using System.Data;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Welririx.MetaData.Tests
{
    /// <summary>
    /// The database App.config names, with the product schema, its own family MetaData and the example's sample
    /// metadata created once per run (test.sh starts it empty).
    /// </summary>
    public static class TestDatabase
    {
        /// <summary>
        /// This field stays null until Provider is first read and is never reset, so the scripts
        /// run once per process.
        /// </summary>
        private static CDBProvider m_oProvider;

        public static CDBProvider Provider
        {
            get
            {
                if (m_oProvider == null)
                {
                    m_oProvider = new CDBProvider("HITS");
                    // The results of the three scripts are chained. A failure in any of them fails
                    // the first test that touches the database, with the combined description as
                    // its message.
                    Result oResult = Program.RunScript(m_oProvider, "Schema.sql");
                    oResult += Program.RunScript(m_oProvider, "MetaDataFamily.sql");
                    oResult += Program.RunScript(m_oProvider, "SampleMetadata.sql");
                    Assert.True(oResult.IsSuccess, oResult.Description);
                }
                return m_oProvider;
            }
        }

        public static void Execute(string sSql, CDBProvider oProvider = null)
        {
            Result oResult = DataServices.ExecSQLNonSelect(oProvider ?? Provider, sSql, null);
            Assert.True(oResult.IsSuccess, oResult.Description);
        }

        public static DataTable Query(string sSql, CDBProvider oProvider = null)
        {
            DataSet oDataSet;
            Result oResult = DataServices.ExecSQL(oProvider ?? Provider, sSql, null, out oDataSet);
            Assert.True(oResult.IsSuccess, oResult.Description);
            // Only the first table of the query's DataSet is returned.
            return oDataSet.Tables[0];
        }
    }
}
