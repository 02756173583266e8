/*
 * Runs DBCodeGen over the shared test metadata and checks the C# it writes: file names per family
 * folder, chosen snippets of the generated classes, enums and error constants, and the owner and
 * referenced business objects it reports. Each test writes into its own temporary root made by
 * NewRoot, which also holds the HandledByCore.config that decides which tables are left out. Tests
 * that add metadata rows remove them again in a finally block, deleting dependent rows before the
 * rows they point to. The generator must be initialised with NewGenerator before any generation
 * call.
 */
using System;
using System.Collections;
using System.IO;
using Welririx.Core;
using Xunit;

namespace Welririx.MetaData.Tests
{
    public class DBCodeGenTests
    {
        /// <summary>
        /// A new empty generated-files root (ending with a backslash) holding the given HandledByCore.config
        /// text, or the one that ships beside the library.
        /// </summary>
        private static string NewRoot(string sHandledByCore)
        {
            // A "N"-formatted Guid gives 32 hex digits without hyphens, so every call gets a
            // folder of its own; the trailing backslash lets callers append names directly, as in
            // sRoot + "Inventory\\ItemBase.cs".
            string sRoot = Path.Combine(Path.GetTempPath(), "codegen-" + Guid.NewGuid().ToString("N")) + "\\";
            Directory.CreateDirectory(sRoot);
            if (sHandledByCore == null)
            {
                // With null, the config that sits in the test's base directory is copied, so the
                // default exclusions apply.
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HandledByCore.config"), sRoot + "HandledByCore.config");
            }
            else
            {
                File.WriteAllText(sRoot + "HandledByCore.config", sHandledByCore);
            }
            return sRoot;
        }

        private static DBCodeGen NewGenerator(string sRoot)
        {
            DBCodeGen oCodeGen = new DBCodeGen();
            // The root is where the generator creates one folder per family, named after the
            // family, such as Inventory.
            Assert.True(oCodeGen.Init(TestDatabase.Provider, DBCodeGen.CodingType.CSharp, sRoot).IsSuccess);
            return oCodeGen;
        }

        /// <summary>
        /// Returns the number of tables processed and asserts success, using the result's
        /// Description as the failure message; the final file name is not used by the tests.
        /// </summary>
        private static int Generate(DBCodeGen oCodeGen, string sFamily, out string sOwner, out ArrayList aReferencedBusObjs)
        {
            int nProcessed;
            string sFinalFileName;
            Result oResult = oCodeGen.GenerateCodeByProductFamily(sFamily, out nProcessed, out sFinalFileName, out sOwner, out aReferencedBusObjs);
            Assert.True(oResult.IsSuccess, oResult.Description);
            return nProcessed;
        }

        private static string[] FileNames(string sFolder)
        {
            string[] aNames = Directory.GetFiles(sFolder);
            for (int i = 0; i < aNames.Length; i++)
            {
                // Replacing backslashes first makes GetFileName cut at a backslash as well as at
                // the platform's own separator.
                aNames[i] = Path.GetFileName(aNames[i].Replace('\\', '/'));
            }
            // Ordinal order is independent of culture: "Inventory_BusObjs.cs" sorts before
            // "Item.cs" because 'n' (110) comes before 't' (116), and "Item.cs" before
            // "ItemBase.cs" because '.' (46) comes before 'B' (66).
            Array.Sort(aNames, StringComparer.Ordinal);
            return aNames;
        }

        [Fact]
        public void GeneratesTheClassesOfAFamilyIntoItsFolder()
        {
            string sRoot = NewRoot(null);
            string sOwner;
            ArrayList aReferenced;
            // Both Inventory tables are processed; ItemType is reported as referenced, named with
            // owner and family as its namespace, because ITEM's foreign key points at it.
            Assert.Equal(2, Generate(NewGenerator(sRoot), "Inventory", out sOwner, out aReferenced));
            Assert.Equal("ACME", sOwner);
            Assert.Equal(new object[] { "ACME.Inventory.ItemType" }, aReferenced.ToArray());

            // Every table gives a <Class>.cs and a <Class>Base.cs, and the family adds three files
            // named after itself.
            Assert.Equal(new[] { "Inventory_BusObjs.cs", "Inventory_BusObjsDerived.cs", "Inventory_ErrorDefns.cs", "Item.cs", "ItemBase.cs", "ItemType.cs", "ItemTypeBase.cs" },
                FileNames(sRoot + "Inventory"));
            string sItemBase = File.ReadAllText(sRoot + "Inventory\\ItemBase.cs");
            Assert.StartsWith("namespace ACME.Inventory", sItemBase);
            Assert.Contains("public abstract class ItemBase : EnhancedComponent", sItemBase);
            Assert.Contains("public class ItemCollectionBase : EnhancedComponentCollection", sItemBase);
            // The foreign key column is typed as the referenced class, with its full namespace.
            Assert.Contains("public virtual ACME.Inventory.ItemType ItemTypeKey", sItemBase);
            Assert.Contains("public virtual decimal Price", sItemBase);
            // STATUS, which carries a check constraint, is typed as an enum named after the table
            // and column, declared in the family's BusObjs file.
            Assert.Contains("public virtual ItemStatus Status", sItemBase);
            Assert.DoesNotContain("ACME.Orders", sItemBase);
            // NAME, the column of ITEM's unique constraint, is registered as an ID column.
            Assert.Contains("IDColumns.Add(new DBRef(m_sTableName, \"NAME\"));", sItemBase);
            Assert.Contains("oPRICE.HasCheckConstraint = true;", sItemBase);
            string sItem = File.ReadAllText(sRoot + "Inventory\\Item.cs");
            Assert.Contains("public class Item : ItemBase", sItem);
            Assert.Contains("public class ItemCollection : ItemCollectionBase", sItem);
            string sBusObjs = File.ReadAllText(sRoot + "Inventory\\Inventory_BusObjs.cs");
            Assert.Contains("public enum ItemStatus", sBusObjs);
            Assert.Contains("Active = 'A',", sBusObjs);
            Assert.Contains("None = ' ',", sBusObjs);
            string sErrors = File.ReadAllText(sRoot + "Inventory\\Inventory_ErrorDefns.cs");
            Assert.Contains("public struct ItemErrors", sErrors);
            // The asserted constant begins with ITEM's TABLEKEY, 1000012.
            Assert.Contains("public const long INVALIDItemTypeKey = 1000012001;", sErrors);
            Directory.Delete(sRoot, true);
        }

        [Fact]
        public void EscapesAPathDefaultWritesATableWithNoColumnsYetAndRefusesAnUnknownTableType()
        {
            TestDatabase.Execute("INSERT INTO METADATA.PRODUCTFAMILY (PRODFAMILYKEY, NAME, OWNER) VALUES (1000102, 'Notes', 'ACME')");
            // NOTE and DRAFT belong to a new family; DRAFT gets no DBCOLUMN row, so it is a table
            // with no columns yet.
            TestDatabase.Execute("INSERT INTO METADATA.DBTABLE (TABLEKEY, PRODFAMILYKEY, NAME, COMMONID, TABLEDESC, TABLETYPE, STATUS, NULLRECFLAG) VALUES (1000121, 1000102, 'NOTE', 'Note', 'Notes', 'T', 1, 'N'), (1000122, 1000102, 'DRAFT', 'Draft', 'Drafts', 'T', 1, 'N')");
            // In C# this literal is C:\Notes\, so the database holds single backslashes that the
            // generated code must escape.
            TestDatabase.Execute("INSERT INTO METADATA.DBCOLUMN (COLUMNKEY, TABLEKEY, NAME, COMMONID, DESCRIPTION, SQLTYPE, LENGTH, NULLABLEFLAG, DEFAULTVALUE, READYFORDEPLOYMENT, LOCALE) VALUES (10001211, 1000121, 'FOLDER', 'Folder', 'Folder', 'V', 100, 'Y', 'C:\\Notes\\', 'Y', ' ')");
            try
            {
                string sRoot = NewRoot(null);
                string sOwner;
                ArrayList aReferenced;
                // Both tables count as processed, including DRAFT, which has no columns.
                Assert.Equal(2, Generate(NewGenerator(sRoot), "Notes", out sOwner, out aReferenced));
                // The verbatim string asserts the escaped form C:\\Notes\\ inside a C# string
                // literal in the generated code.
                Assert.Contains(@"oFOLDER.DefaultValue = ""C:\\Notes\\"";", File.ReadAllText(sRoot + "Notes\\NoteBase.cs"));
                Assert.Contains("public abstract class DraftBase : EnhancedComponent", File.ReadAllText(sRoot + "Notes\\DraftBase.cs"));
                Directory.Delete(sRoot, true);

                // A table type outside the known letters fails with 28002 instead of throwing.
                TestDatabase.Execute("UPDATE METADATA.DBTABLE SET TABLETYPE = 'X' WHERE TABLEKEY = 1000122");
                sRoot = NewRoot(null);
                int nProcessed;
                string sFinalFileName;
                // Only the result's Code is checked; the finally block still removes both tables
                // whether or not this call fails.
                Assert.Equal(28002, NewGenerator(sRoot).GenerateCodeByProductFamily("Notes", out nProcessed, out sFinalFileName, out sOwner, out aReferenced).Code);
                Directory.Delete(sRoot, true);
            }
            finally
            {
                TestDatabase.Execute("DELETE FROM METADATA.DBCOLUMN WHERE COLUMNKEY = 10001211");
                TestDatabase.Execute("DELETE FROM METADATA.DBTABLE WHERE TABLEKEY IN (1000121, 1000122)");
                TestDatabase.Execute("DELETE FROM METADATA.PRODUCTFAMILY WHERE PRODFAMILYKEY = 1000102");
            }
        }

        [Fact]
        public void LeavesOutTablesHandledByCoreButWritesTheGenericAddress()
        {
            TestDatabase.Execute("INSERT INTO METADATA.PRODUCTFAMILY (PRODFAMILYKEY, NAME, OWNER) VALUES (1000101, 'Places', 'ACME')");
            TestDatabase.Execute("INSERT INTO METADATA.DBTABLE (TABLEKEY, PRODFAMILYKEY, NAME, COMMONID, TABLEDESC, TABLETYPE, STATUS, NULLRECFLAG) VALUES (1000111, 1000101, 'ADDRESS', 'Address', 'Addresses', 'T', 1, 'N')");
            TestDatabase.Execute("INSERT INTO METADATA.DBCOLUMN (COLUMNKEY, TABLEKEY, NAME, COMMONID, DESCRIPTION, SQLTYPE, NULLABLEFLAG, READYFORDEPLOYMENT, LOCALE) VALUES (10001111, 1000111, 'ADDRESSKEY', 'AddressKey', 'Key', 'I', 'N', 'Y', ' ')");
            TestDatabase.Execute("INSERT INTO METADATA.DBCONSTRAINT (CONSTRAINTKEY, TABLEKEY, TYPE, NAME, COMMONID) VALUES (100011101, 1000111, 'P', 'PK_ADDRESS', 'AddressPK')");
            TestDatabase.Execute("INSERT INTO METADATA.DBCOLUMNCONSTRAINTLINK (CONSTRAINTKEY, COLUMNKEY, COLORDER) VALUES (100011101, 10001111, 1)");
            try
            {
                // Names match without regard to case; an entry naming no table is ignored.
                string sRoot = NewRoot("<HandledByCore><tableExclusion productFamily=\"inventory\" table=\"ITEMTYPE\" />"
                    + "<tableExclusion productFamily=\"Places\" table=\"Address\" /><tableExclusion productFamily=\"Inventory\" table=\"Nothing\" /></HandledByCore>");
                DBCodeGen oCodeGen = NewGenerator(sRoot);
                string sOwner;
                ArrayList aReferenced;
                // With ITEMTYPE excluded, only ITEM is processed and no ItemType files or
                // ItemTypeErrors are written.
                Assert.Equal(1, Generate(oCodeGen, "Inventory", out sOwner, out aReferenced));
                Assert.Equal(new[] { "Inventory_BusObjs.cs", "Inventory_BusObjsDerived.cs", "Inventory_ErrorDefns.cs", "Item.cs", "ItemBase.cs" },
                    FileNames(sRoot + "Inventory"));
                Assert.DoesNotContain("ItemTypeErrors", File.ReadAllText(sRoot + "Inventory\\Inventory_ErrorDefns.cs"));

                // ADDRESS is excluded, yet one table is still counted and GenericAddress files are
                // written in place of Address ones.
                Assert.Equal(1, Generate(oCodeGen, "Places", out sOwner, out aReferenced));
                Assert.Equal(new[] { "GenericAddress.cs", "GenericAddressBase.cs", "Places_BusObjs.cs", "Places_BusObjsDerived.cs", "Places_ErrorDefns.cs" },
                    FileNames(sRoot + "Places"));
                Directory.Delete(sRoot, true);
            }
            finally
            {
                // Deletes run in the reverse order of the inserts: link, constraint, column,
                // table, family.
                TestDatabase.Execute("DELETE FROM METADATA.DBCOLUMNCONSTRAINTLINK WHERE CONSTRAINTKEY = 100011101");
                TestDatabase.Execute("DELETE FROM METADATA.DBCONSTRAINT WHERE CONSTRAINTKEY = 100011101");
                TestDatabase.Execute("DELETE FROM METADATA.DBCOLUMN WHERE COLUMNKEY = 10001111");
                TestDatabase.Execute("DELETE FROM METADATA.DBTABLE WHERE TABLEKEY = 1000111");
                TestDatabase.Execute("DELETE FROM METADATA.PRODUCTFAMILY WHERE PRODFAMILYKEY = 1000101");
            }
        }

        [Fact]
        public void WritesCodeLinkAndViewTablesAndBigintColumns()
        {
            // A BIGINT (G) column on ORDERS.
            TestDatabase.Execute("INSERT INTO METADATA.DBCOLUMN (COLUMNKEY, TABLEKEY, NAME, COMMONID, DESCRIPTION, SQLTYPE, NULLABLEFLAG, READYFORDEPLOYMENT, LOCALE) VALUES (10001201, 1000021, 'ORDERNUMBER', 'OrderNumber', 'Number', 'G', 'Y', 'Y', ' ')");
            try
            {
                string sRoot = NewRoot(null);
                DBCodeGen oCodeGen = NewGenerator(sRoot);
                string sOwner;
                ArrayList aReferenced;
                Generate(oCodeGen, "Inventory", out sOwner, out aReferenced);
                string sItemTypeBase = File.ReadAllText(sRoot + "Inventory\\ItemTypeBase.cs");
                Assert.Contains("public abstract class ItemTypeBase : EnhancedComponentCode", sItemTypeBase);
                // ITEMTYPE is generated as a code table: Init gets the table name, the class name
                // and the columns CODE, DESCRIPT, EFFDATE and EXPDATE.
                Assert.Contains("Init(\"ITEMTYPE\", \"ItemType\", \"CODE\", \"DESCRIPT\", \"EFFDATE\", \"EXPDATE\");", sItemTypeBase);
                Assert.Contains("public class ItemTypeBaseData : ComponentCodeData", sItemTypeBase);
                Assert.DoesNotContain("SystemLicense", sItemTypeBase);

                // Orders has three tables; Item is referenced from Inventory by ORDERITEM and
                // Order from within the family.
                Assert.Equal(3, Generate(oCodeGen, "Orders", out sOwner, out aReferenced));
                Assert.Equal(new object[] { "ACME.Inventory.Item", "ACME.Orders.Order" }, aReferenced.ToArray());
                string sOrderItemBase = File.ReadAllText(sRoot + "Orders\\OrderItemBase.cs");
                Assert.Contains("public abstract class OrderItemBase : EnhancedLinkComponent", sOrderItemBase);
                Assert.Contains("public class OrderItemCollectionBase : EnhancedLinkComponentCollection", sOrderItemBase);
                // After CR/LF is normalised, the two key columns sit on consecutive lines indented
                // by three tabs, ORDERKEY before ITEMKEY.
                Assert.Contains("KeyColumns.Add(new DBRef(m_sTableName, \"ORDERKEY\"));\n\t\t\tKeyColumns.Add(new DBRef(m_sTableName, \"ITEMKEY\"));", sOrderItemBase.Replace("\r\n", "\n"));
                Assert.Contains("public virtual ACME.Inventory.Item ItemKey", sOrderItemBase);
                Assert.Contains("public virtual ACME.Orders.Order OrderKey", sOrderItemBase);
                string sOrderBase = File.ReadAllText(sRoot + "Orders\\OrderBase.cs");
                Assert.Contains("public virtual long OrderNumber", sOrderBase);
                Assert.Contains("public long ORDERNUMBER;", sOrderBase);
                // ORDERS gets a collection property for the ORDERITEM rows that reference it.
                Assert.Contains("public virtual ACME.Orders.OrderItemCollection OrderItems", sOrderBase);
                string sOrderSummaryBase = File.ReadAllText(sRoot + "Orders\\OrderSummaryBase.cs");
                Assert.Contains("public abstract class OrderSummaryBase : EnhancedComponent", sOrderSummaryBase);
                // ORDERSUMMARY, a view, gets a plain int OrderKey rather than an Order reference
                // and derives from EnhancedComponent.
                Assert.Contains("public virtual int OrderKey", sOrderSummaryBase);
                Directory.Delete(sRoot, true);
            }
            finally
            {
                TestDatabase.Execute("DELETE FROM METADATA.DBCOLUMN WHERE COLUMNKEY = 10001201");
            }
        }

        [Fact]
        public void GivesEachFamilyOnOneInstanceItsOwnEnumerations()
        {
            // ORDERS takes Inventory's ItemStatus enumeration too.
            TestDatabase.Execute("INSERT INTO METADATA.DBCOLUMN (COLUMNKEY, TABLEKEY, NAME, COMMONID, DESCRIPTION, SQLTYPE, LENGTH, NULLABLEFLAG, READYFORDEPLOYMENT, LOCALE) VALUES (10001202, 1000021, 'STATUS', 'Status', 'Status', 'V', 1, 'Y', 'Y', ' ')");
            TestDatabase.Execute("INSERT INTO METADATA.DBCHECKCONSTRAINT (CHECKCONSTRAINTKEY, TABLEKEY, COLUMNKEY, ENUMCOLLKEY, NAME) VALUES (1000100001, 1000021, 10001202, 1000001, 'CK_ORDERS_STATUS')");
            try
            {
                string sRoot = NewRoot(null);
                DBCodeGen oCodeGen = NewGenerator(sRoot);
                string sOwner;
                ArrayList aReferenced;
                // Inventory is generated first on the same generator, so the Orders run shows that
                // a family still gets its own copy of an enum that an earlier family already
                // declared.
                Generate(oCodeGen, "Inventory", out sOwner, out aReferenced);
                Generate(oCodeGen, "Orders", out sOwner, out aReferenced);
                Assert.Contains("public virtual ItemStatus Status", File.ReadAllText(sRoot + "Orders\\OrderBase.cs"));
                Assert.Contains("public enum ItemStatus", File.ReadAllText(sRoot + "Orders\\Orders_BusObjs.cs"));
                Assert.Contains("public enum ItemStatus", File.ReadAllText(sRoot + "Inventory\\Inventory_BusObjs.cs"));
                Directory.Delete(sRoot, true);
            }
            finally
            {
                TestDatabase.Execute("DELETE FROM METADATA.DBCHECKCONSTRAINT WHERE CHECKCONSTRAINTKEY = 1000100001");
                TestDatabase.Execute("DELETE FROM METADATA.DBCOLUMN WHERE COLUMNKEY = 10001202");
            }
        }

        [Fact]
        public void GeneratesOnlyTheFamiliesThatHaveNoFolderYet()
        {
            string sRoot = NewRoot(null);
            // A family whose folder already exists is skipped, so the empty Inventory folder stays
            // empty while Orders is written.
            Directory.CreateDirectory(sRoot + "Inventory");
            int nProcessed;
            string sFinalFileName;
            Result oResult = NewGenerator(sRoot).GenerateMissingProductFamilies(out nProcessed, out sFinalFileName);
            Assert.True(oResult.IsSuccess, oResult.Description);
            Assert.Empty(Directory.GetFiles(sRoot + "Inventory"));
            Assert.Contains("OrderBase.cs", FileNames(sRoot + "Orders"));
            Directory.Delete(sRoot, true);
        }

        [Fact]
        public void WritesNothingForAFamilyThatDoesNotExist()
        {
            string sRoot = NewRoot(null);
            string sOwner;
            ArrayList aReferenced;
            // An unknown family succeeds with zero tables, a null owner and no folder created.
            Assert.Equal(0, Generate(NewGenerator(sRoot), "NoSuchFamily", out sOwner, out aReferenced));
            Assert.Null(sOwner);
            Assert.Empty(Directory.GetDirectories(sRoot));
            Directory.Delete(sRoot, true);
        }

        [Fact]
        public void FindsTheAgencyFamiliesThatReferenceAFamily()
        {
            ArrayList aFamilies = new ArrayList();
            // Orders is returned because ORDERITEM references ITEM; the searched family itself is
            // not in the list.
            Result oResult = new DBCodeGen().GetAllPossibleRelatedProductFamilies("Inventory", ref aFamilies, TestDatabase.Provider, null);
            Assert.True(oResult.IsSuccess, oResult.Description);
            Assert.Equal(new object[] { "Orders" }, aFamilies.ToArray());

            aFamilies.Clear();
            Assert.True(new DBCodeGen().GetAllPossibleRelatedProductFamilies("Orders", ref aFamilies, TestDatabase.Provider, null).IsSuccess);
            // No family references Orders, so the list stays empty.
            Assert.Empty(aFamilies);
        }
    }
}
