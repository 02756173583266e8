/*
 * Drives CDBStmtGen against the shared test database, whose metadata tables describe the Inventory
 * and Orders families. The tests check that tables come back ordered by their foreign keys, that
 * cycles and families without tables are reported, and that the SQL Server text for ITEM is exact
 * and actually runs. Each test gets a fresh generator from NewGenerator, because Init must succeed
 * before any ordering or statement call. Most metadata changes are undone in a finally block so
 * the rows the other tests read stay as they expect.
 */
using System.Collections;
using System.Collections.Specialized;
using Welririx.Core;
using Welririx.Core.Data;
using Xunit;

namespace Welririx.MetaData.Tests
{
    public class CDBStmtGenTests
    {
        /// <summary>
        /// TABLEKEY values of rows already in METADATA.DBTABLE; the tests below filter and join the
        /// metadata by them.
        /// </summary>
        private const int ITEMTYPE = 1000011, ITEM = 1000012, ORDERS = 1000021, ORDERITEM = 1000022;

        private static CDBStmtGen NewGenerator()
        {
            CDBStmtGen oStmtGen = new CDBStmtGen();
            // Init binds the generator to the test provider; a failure here stops the test before
            // any Make or Get call can run on an uninitialised generator.
            Assert.True(oStmtGen.Init(TestDatabase.Provider).IsSuccess);
            return oStmtGen;
        }

        /// <summary>
        /// Orders one family's tables and asserts success; aCircular receives the tables caught in
        /// a cycle, or null when there is none, as the tests below check.
        /// </summary>
        private static ArrayList TablesInOrder(string sFamily, out ArrayList aCircular)
        {
            ArrayList aKeys;
            Result oResult = NewGenerator().GetTablesInOrderByProdFamilyName(new StringCollection { sFamily }, TestDatabase.Provider, out aKeys, out aCircular, true, false, false);
            Assert.True(oResult.IsSuccess);
            return aKeys;
        }

        [Fact]
        public void MakesCreateTableAndIndexTextInDependencyOrderThatRuns()
        {
            ArrayList aCircular;
            // ITEMTYPE comes first because ITEM's foreign key references it, as the expected
            // CREATE TABLE text further down shows.
            Assert.Equal(new object[] { ITEMTYPE, ITEM }, TablesInOrder("Inventory", out aCircular).ToArray());
            Assert.Null(aCircular);
            Assert.Equal(new object[] { ORDERS, ORDERITEM }, TablesInOrder("Orders", out aCircular).ToArray());
            // Ordering every table leaves out views such as ORDERSUMMARY.
            ArrayList aAll;
            // Null for the first two arguments orders the tables of every family at once, which is
            // why ORDERITEM appears in the result.
            Assert.True(NewGenerator().GetTablesInOrder(null, null, TestDatabase.Provider, out aAll, out aCircular, true, false, false).IsSuccess);
            Assert.Contains(ORDERITEM, aAll.ToArray());
            Assert.DoesNotContain(1000023, aAll.ToArray());

            CDBStmtGen oStmtGen = NewGenerator();
            string sCreate, sInsertNullRec, sUpdateNullRec, sIndexes, sDeleteNullRec;
            Assert.True(oStmtGen.MakeCreateTableStmt(ITEM, PlatformVendor.SQLServer, out sCreate, out sInsertNullRec, out sUpdateNullRec).IsSuccess);
            // The identity splice ends its lines with the platform's newline, the rest with CR/LF.
            Assert.Equal("CREATE TABLE INVENTORY.ITEM\n(\nITEMKEY INTEGER IDENTITY(1,1) ,\nNAME NVARCHAR(50) NOT NULL,\nITEMTYPEKEY INTEGER,\n"
                + "STATUS NVARCHAR(1) DEFAULT('A') NOT NULL,\nPRICE DECIMAL(10, 2),\nADDDTTM DATETIME DEFAULT(GETDATE()), \nPRIMARY KEY(ITEMKEY),\n"
                + "FOREIGN KEY(ITEMTYPEKEY) REFERENCES INVENTORY.ITEMTYPE(ITEMTYPEKEY),\nUNIQUE (NAME),\nCONSTRAINT CK_ITEM_PRICE CHECK(PRICE >= 0),\n"
                + "CONSTRAINT CK_ITEM_STATUS CHECK(STATUS IN('A','I')));", sCreate.Replace("\r\n", "\n"));
            // SET IDENTITY_INSERT lets the null record be written with an explicit key into the
            // identity column; the delete text below removes it again by ITEMKEY = 1.
            Assert.StartsWith("SET IDENTITY_INSERT INVENTORY.ITEM", sInsertNullRec);
            Assert.Contains("INSERT INTO INVENTORY.ITEM(", sInsertNullRec);
            Assert.True(oStmtGen.MakeIndexStmts(ITEM, PlatformVendor.SQLServer, out sIndexes).IsSuccess);
            // Index text comes separately from the table text, ending with "; " after each CREATE
            // INDEX.
            Assert.Equal("CREATE INDEX NDX_ITEM_TYPE ON INVENTORY.ITEM(ITEMTYPEKEY); ", sIndexes);
            Assert.True(oStmtGen.MakeDeleteNullRecStmt(ITEM, PlatformVendor.SQLServer, out sDeleteNullRec).IsSuccess);
            Assert.Equal("DELETE FROM Inventory.ITEM WHERE ITEMKEY = 1", sDeleteNullRec);

            // The SQL Server text creates the tables.
            string sItemTypeCreate;
            // Both null-record outputs go into sUpdateNullRec because only ITEMTYPE's create text
            // is needed, and ITEM's table needs ITEMTYPE to exist before its foreign key can be
            // created.
            oStmtGen.MakeCreateTableStmt(ITEMTYPE, PlatformVendor.SQLServer, out sItemTypeCreate, out sUpdateNullRec, out sUpdateNullRec);
            // Order matters: the schema first, then the referenced table, then ITEM, then its
            // index, which needs the table, and last the null record, which needs the table and
            // its identity setting.
            foreach (string sSql in new[] { "CREATE SCHEMA INVENTORY", sItemTypeCreate, sCreate, sIndexes, sInsertNullRec })
            {
                // Passing sSql as the message names the statement that failed.
                Assert.True(StaticHelpers.ExecuteANonQuery(sSql, TestDatabase.Provider).IsSuccess, sSql);
            }
            // The null record stores a single space in NAME, which is declared NOT NULL, so the
            // row can exist with no real name.
            Assert.Equal(" ", TestDatabase.Query("SELECT NAME FROM INVENTORY.ITEM WHERE ITEMKEY = 1").Rows[0]["NAME"]);
            Assert.True(StaticHelpers.ExecuteANonQuery(sDeleteNullRec, TestDatabase.Provider).IsSuccess);
            // ITEM is dropped before ITEMTYPE because its foreign key would otherwise block the
            // drop.
            TestDatabase.Execute("DROP TABLE INVENTORY.ITEM");
            TestDatabase.Execute("DROP TABLE INVENTORY.ITEMTYPE");

            // Oracle takes a sequence for the identity and its own types.
            string sOracle;
            // The same generator serves a second vendor; the Oracle text gets a NUMBER(9) key
            // column and a sequence in place of IDENTITY(1,1).
            oStmtGen.MakeCreateTableStmt(ITEM, PlatformVendor.Oracle, out sOracle, out sInsertNullRec, out sUpdateNullRec);
            Assert.Contains("ITEMKEY NUMBER(9) NOT NULL", sOracle);
            Assert.Contains("CREATE SEQUENCE INVENTORY.ZEQ_ITEM", sOracle);
        }

        [Fact]
        public void LeavesOutForeignKeysToTablesThatAreNotDeployable()
        {
            // STATUS 2 makes ITEMTYPE not deployable for this test; the finally block puts back 1
            // so the other tests still see ITEM's foreign key.
            TestDatabase.Execute("UPDATE METADATA.DBTABLE SET STATUS = 2 WHERE TABLEKEY = " + ITEMTYPE);
            try
            {
                string sCreate, sInsertNullRec, sUpdateNullRec;
                NewGenerator().MakeCreateTableStmt(ITEM, PlatformVendor.SQLServer, out sCreate, out sInsertNullRec, out sUpdateNullRec);
                // Only the foreign key to the non-deployable table is left out; the rest of the
                // table text, such as the unique constraint, stays.
                Assert.DoesNotContain("FOREIGN KEY", sCreate);
                Assert.Contains("UNIQUE (NAME)", sCreate);
            }
            finally
            {
                TestDatabase.Execute("UPDATE METADATA.DBTABLE SET STATUS = 1 WHERE TABLEKEY = " + ITEMTYPE);
            }
        }

        [Fact]
        public void WritesEachUniqueConstraintAsItsOwnClause()
        {
            // A second unique constraint over two of ITEM's columns; its COLORDER values 1 and 2
            // fix the order in which the columns appear in the clause.
            TestDatabase.Execute("INSERT INTO METADATA.DBCONSTRAINT (CONSTRAINTKEY, TABLEKEY, TYPE, NAME) VALUES (100001204, " + ITEM + ", 'U', 'UQ_ITEM_TYPEPRICE')");
            TestDatabase.Execute("INSERT INTO METADATA.DBCOLUMNCONSTRAINTLINK (CONSTRAINTKEY, COLUMNKEY, COLORDER) VALUES (100001204, 10000123, 1)");
            TestDatabase.Execute("INSERT INTO METADATA.DBCOLUMNCONSTRAINTLINK (CONSTRAINTKEY, COLUMNKEY, COLORDER) VALUES (100001204, 10000125, 2)");
            try
            {
                string sCreate, sInsertNullRec, sUpdateNullRec;
                NewGenerator().MakeCreateTableStmt(ITEM, PlatformVendor.SQLServer, out sCreate, out sInsertNullRec, out sUpdateNullRec);
                // The text is not normalised here, so the CR/LF between the two clauses is
                // asserted as it is written: the existing UNIQUE (NAME) first, then the new one on
                // its own line.
                Assert.Contains("UNIQUE (NAME),\r\nUNIQUE (ITEMTYPEKEY, PRICE),", sCreate);
            }
            finally
            {
                TestDatabase.Execute("DELETE FROM METADATA.DBCOLUMNCONSTRAINTLINK WHERE CONSTRAINTKEY = 100001204");
                TestDatabase.Execute("DELETE FROM METADATA.DBCONSTRAINT WHERE CONSTRAINTKEY = 100001204");
            }
        }

        [Fact]
        public void ReportsCircularReferencesAndFamiliesWithoutTables()
        {
            // A foreign key back from ITEMTYPE to ITEM closes a cycle.
            TestDatabase.Execute("INSERT INTO METADATA.DBCONSTRAINT (CONSTRAINTKEY, TABLEKEY, TYPE, NAME) VALUES (100001102, " + ITEMTYPE + ", 'F', 'FK_BACK')");
            // The new link column points back at a column of ITEM, so ITEM and ITEMTYPE each need
            // the other first.
            TestDatabase.Execute("INSERT INTO METADATA.DBCOLUMNCONSTRAINTLINK (CONSTRAINTKEY, COLUMNKEY, REFCOLUMNKEY, COLORDER) VALUES (100001102, 10000111, 10000121, 1)");
            try
            {
                ArrayList aCircular;
                ArrayList aKeys = TablesInOrder("Inventory", out aCircular);
                Assert.NotNull(aCircular);
                // Which of the two tables lands in which list is not fixed, so only their total is
                // checked.
                Assert.Equal(2, aKeys.Count + aCircular.Count);
                // ORDERITEM, which takes a key to ITEM, is no part of the cycle and is ordered, as is
                // whichever of ITEM and ITEMTYPE is left once the other breaks the cycle.
                Assert.True(NewGenerator().GetTablesInOrderByProdFamilyName(new StringCollection { "Inventory", "Orders" }, TestDatabase.Provider, out aKeys, out aCircular, true, false, false).IsSuccess);
                Assert.Single(aCircular);
                Assert.Equal(ORDERITEM, aKeys[aKeys.Count - 1]);
            }
            finally
            {
                // The link row goes before its constraint row, the reverse of the order in which
                // they were inserted.
                TestDatabase.Execute("DELETE FROM METADATA.DBCOLUMNCONSTRAINTLINK WHERE CONSTRAINTKEY = 100001102");
                TestDatabase.Execute("DELETE FROM METADATA.DBCONSTRAINT WHERE CONSTRAINTKEY = 100001102");
            }

            // A family with no DBTABLE rows yields an empty list and a null circular list rather
            // than a failure.
            TestDatabase.Execute("INSERT INTO METADATA.PRODUCTFAMILY (PRODFAMILYKEY, NAME, OWNER) VALUES (1000009, 'Empty', 'ACME')");
            ArrayList aNone;
            Assert.Empty(TablesInOrder("Empty", out aNone));
            Assert.Null(aNone);
        }
    }
}
