using System.Data;
using Welririx.Core;
using Xunit;

namespace Welririx.MetaData.Tests
{
    public class StaticHelpersTests
    {
        private static DataRow LastLogRow()
        {
            return TestDatabase.Query("SELECT SQLSTMT, ERROR FROM METADATA.DBLOG WHERE LOGKEY = (SELECT MAX(LOGKEY) FROM METADATA.DBLOG)").Rows[0];
        }

        [Fact]
        public void StatementsRunCommittedAndLandInTheLog()
        {
            Result oResult = StaticHelpers.ExecuteANonQuery("INSERT INTO METADATA.PRODUCTFAMILY (PRODFAMILYKEY, NAME, OWNER) VALUES (7001, 'LogFamily', 'WELRIRIX');", TestDatabase.Provider);
            Assert.True(oResult.IsSuccess);
            Assert.Equal("INSERT INTO METADATA.PRODUCTFAMILY (PRODFAMILYKEY, NAME, OWNER) VALUES (7001, 'LogFamily', 'WELRIRIX');", LastLogRow()["SQLSTMT"]);
            Assert.Equal("Success", LastLogRow()["ERROR"]);

            DataSet oDataSet;
            Assert.True(StaticHelpers.ExecuteAQuery("SELECT NAME FROM METADATA.PRODUCTFAMILY WHERE PRODFAMILYKEY = 7001", TestDatabase.Provider, out oDataSet).IsSuccess);
            Assert.Equal("LogFamily", oDataSet.Tables[0].Rows[0]["NAME"]);
            Assert.Equal("LogFamily", StaticHelpers.ExecuteScalar(TestDatabase.Provider, "SELECT NAME FROM METADATA.PRODUCTFAMILY WHERE PRODFAMILYKEY = 7001"));

            // A query that finds nothing is not logged.
            string sLastLogged = (string)LastLogRow()["SQLSTMT"];
            Assert.True(StaticHelpers.ExecuteAQuery("SELECT NAME FROM METADATA.PRODUCTFAMILY WHERE PRODFAMILYKEY = -1", TestDatabase.Provider, out oDataSet).IsNoDataFound);
            Assert.Equal(sLastLogged, LastLogRow()["SQLSTMT"]);
        }

        [Fact]
        public void AFailingStatementIsRolledBackLoggedWithItsErrorAndFails()
        {
            StaticHelpers.ExecuteANonQuery("INSERT INTO METADATA.PRODUCTFAMILY (PRODFAMILYKEY, NAME) VALUES (7002, 'Once')", TestDatabase.Provider);
            Result oResult = StaticHelpers.ExecuteANonQuery("INSERT INTO METADATA.PRODUCTFAMILY (PRODFAMILYKEY, NAME) VALUES (7002, 'Twice')", TestDatabase.Provider);

            Assert.True(oResult.HasFailed);
            Assert.Equal(oResult[0].Description, LastLogRow()["ERROR"]);
            Assert.Equal(1, TestDatabase.Query("SELECT NAME FROM METADATA.PRODUCTFAMILY WHERE PRODFAMILYKEY = 7002").Rows.Count);

            oResult = StaticHelpers.ExecuteANonQuery("UPDATE METADATA.NOTATABLE SET NAME = 'X'", TestDatabase.Provider);
            Assert.Equal(6006, oResult.Code);
        }
    }
}
