/*
 * Runs StaticHelpers against the shared test database and reads the newest METADATA.DBLOG row to
 * see what was logged. One test commits an insert and reads it back; one makes a duplicate-key
 * insert fail and hits a missing table; one parses CREATE statements and cuts foreign keys out of
 * a table definition.
 */
using System.Data;
using Welririx.Core;
using Xunit;

namespace Welririx.MetaData.Tests
{
    public class StaticHelpersTests
    {
        /// <summary>
        /// The newest entry is taken to be the one with the highest LOGKEY, so these assertions
        /// depend on keys growing with each logged statement.
        /// </summary>
        private static DataRow LastLogRow()
        {
            return TestDatabase.Query("SELECT SQLSTMT, ERROR FROM METADATA.DBLOG WHERE LOGKEY = (SELECT MAX(LOGKEY) FROM METADATA.DBLOG)").Rows[0];
        }

        [Fact]
        public void StatementsRunCommittedAndLandInTheLog()
        {
            Result oResult = StaticHelpers.ExecuteANonQuery("INSERT INTO METADATA.PRODUCTFAMILY (PRODFAMILYKEY, NAME, OWNER) VALUES (7001, 'LogFamily', 'WELRIRIX');", TestDatabase.Provider);
            Assert.True(oResult.IsSuccess);
            // The statement is logged exactly as passed, trailing semicolon included. A successful
            // run stores the text Success in ERROR.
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
            // Key 7002 already exists from the insert just above, so this second insert hits a
            // duplicate key.
            Result oResult = StaticHelpers.ExecuteANonQuery("INSERT INTO METADATA.PRODUCTFAMILY (PRODFAMILYKEY, NAME) VALUES (7002, 'Twice')", TestDatabase.Provider);

            Assert.True(oResult.HasFailed);
            // The description of the chain's first entry is the text stored in the log's ERROR
            // column.
            Assert.Equal(oResult[0].Description, LastLogRow()["ERROR"]);
            // Only the first row remains, so the failed statement left nothing behind.
            Assert.Equal(1, TestDatabase.Query("SELECT NAME FROM METADATA.PRODUCTFAMILY WHERE PRODFAMILYKEY = 7002").Rows.Count);

            oResult = StaticHelpers.ExecuteANonQuery("UPDATE METADATA.NOTATABLE SET NAME = 'X'", TestDatabase.Provider);
            Assert.Equal(6006, oResult.Code);
        }

        [Fact]
        public void CreateStatementsAreParsedAndCut()
        {
            string sOwner, sName, sIndex, sColumns;
            Assert.True(StaticHelpers.GetNameAndOwnerFromGeneralizedSqlStmt("CREATE TABLE INVENTORY.ITEM (ITEMKEY INTEGER)", out sOwner, out sName).IsSuccess);
            Assert.Equal("INVENTORY.ITEM", sOwner + "." + sName);
            // Statements without the owner-qualified name they need fail to parse.
            Assert.True(StaticHelpers.GetNameAndOwnerFromGeneralizedSqlStmt("CREATE TABLE ITEM (ITEMKEY INTEGER)", out sOwner, out sName).HasFailed);
            // Both this sequence name and the table name in the index statement below lack an
            // owner prefix, so they fail like the unqualified table above.
            Assert.True(StaticHelpers.GetNameAndOwnerFromGeneralizedSequenceStmt("CREATE SEQUENCE ZEQ_ITEM", out sOwner, out sName).HasFailed);
            Assert.True(StaticHelpers.GetNameOwnerAndTableFromCreateIndexStmt(TestDatabase.Provider, "CREATE INDEX NDX_ITEM_TYPE ON ITEM(ITEMTYPEKEY)", out sOwner, out sName, out sIndex, out sColumns).HasFailed);
            // A constraint line without a check is no check constraint.
            Assert.True(StaticHelpers.GetCheckConstraintDefinition("CONSTRAINT CK_ITEM_PRICE CHECK(PRICE >= 0),", out sName, out sColumns).IsSuccess);
            // Only the condition inside CHECK(...) comes back, without the surrounding parentheses
            // or the trailing comma.
            Assert.Equal("PRICE >= 0", sColumns);
            Assert.True(StaticHelpers.GetCheckConstraintDefinition("CONSTRAINT PK_ITEM PRIMARY KEY(ITEMKEY),", out sName, out sColumns).IsNoDataFound);

            // A multi-column foreign key is cut out whole.
            string sCut;
            StaticHelpers.RemoveForeignKeyConstraints("CREATE TABLE ORDERS.SHIPMENT\r\n(ORDERKEY INTEGER,\r\nITEMKEY INTEGER, \r\nPRIMARY KEY(ORDERKEY, ITEMKEY),\r\n"
                + "FOREIGN KEY(ORDERKEY, ITEMKEY) REFERENCES ORDERS.ORDERITEM(ORDERKEY, ITEMKEY),\r\nFOREIGN KEY(ITEMKEY) REFERENCES INVENTORY.ITEM(ITEMKEY))", out sCut);
            // Both FOREIGN KEY lines are dropped, along with the comma and line break after the
            // PRIMARY KEY line. The statement then ends with the table's own closing parenthesis.
            Assert.Equal("CREATE TABLE ORDERS.SHIPMENT\r\n(ORDERKEY INTEGER,\r\nITEMKEY INTEGER, \r\nPRIMARY KEY(ORDERKEY, ITEMKEY))", sCut);
        }
    }
}
