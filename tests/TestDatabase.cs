using System.Data;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Welririx.MetaData.Tests
{
    /// <summary>
    /// The database App.config names, with the product schema created once per run (test.sh starts it empty).
    /// </summary>
    public static class TestDatabase
    {
        private static CDBProvider m_oProvider;

        public static CDBProvider Provider
        {
            get
            {
                if (m_oProvider == null)
                {
                    m_oProvider = new CDBProvider("HITS");
                    Result oResult = Program.CreateSchema(m_oProvider);
                    Assert.True(oResult.IsSuccess, oResult.Description);
                }
                return m_oProvider;
            }
        }

        public static DataTable Query(string sSql)
        {
            DataSet oDataSet;
            Result oResult = DataServices.ExecSQL(Provider, sSql, null, out oDataSet);
            Assert.True(oResult.IsSuccess, oResult.Description);
            return oDataSet.Tables[0];
        }
    }
}
