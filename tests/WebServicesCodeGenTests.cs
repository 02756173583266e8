/*
 * Tests WebServicesCodeGen and the web-service compile of WelririxCompiler on generated product
 * families. One test builds Inventory and checks its generated code-behind and .asmx files before
 * compiling them. Three tests share a Depot family that Depot() builds once, with hand-added Bin
 * and BinCollection methods and an XML doc file, and inspect the texts and results it captured.
 * The last test shows that a family with no compiled assembly gets no web services. Metadata rows
 * a test adds are deleted in finally blocks, and web-service files are removed after use.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Welririx.Core;
using Welririx.Core.AgencyUtils;
using Xunit;

namespace Welririx.MetaData.Tests
{
    public class WebServicesCodeGenTests
    {
        /// <summary>What building the Welririx family Depot, then its web services, gave.</summary>
        private class DepotBuild
        {
            /// <summary>
            /// These hold the full texts of the generated BinBase and Bin code-behind files and of
            /// the BinCollection .asmx page. They stay available to the assertions after Depot's
            /// metadata has been deleted.
            /// </summary>
            public string BinBase, Bin, BinCollectionAsmx;
            /// <summary>
            /// The errors from the web-service compile. The tests expect null here, meaning the
            /// compiler reported none.
            /// </summary>
            public StringCollection Errors;
            /// <summary>
            /// True when the web-service compile changed the write time of DepotBase.dll.
            /// </summary>
            public bool InterfaceDllRewritten;
        }

        /// <summary>
        /// Set only when Depot finishes without throwing; every later call returns it without
        /// rebuilding.
        /// </summary>
        private static DepotBuild m_oDepot;

        private static string Folder(string sFamily)
        {
            return AgencyConfig.PhysicalGeneratedFilesPath + sFamily + "\\";
        }

        /// <summary>The family's folder is compiled whole: web-service files left there would break a plain compile.</summary>
        internal static void RemoveWebServiceFiles(string sFamily)
        {
            // The pattern matches both the .asmx pages and their .asmx.cs code-behind files.
            foreach (string sFile in Directory.GetFiles(Folder(sFamily), "*.asmx*"))
            {
                File.Delete(sFile);
            }
        }

        /// <summary>Generates the family's web services into the agency's generated-files folder (the constructor without a folder).</summary>
        internal static Result GenerateWebServices(string sFamily, out int nToGenerate, out int nProcessed, out WebServicesCodeGen oCodeGen)
        {
            int nFiles;
            string sOwner;
            ArrayList aObjects;
            // The file count, owner and object list that the generator returns are not passed back
            // to callers.
            oCodeGen = new WebServicesCodeGen(TestDatabase.Provider, DBCodeGen.CodingType.CSharp);
            return oCodeGen.GenerateCodeByProductFamily(sFamily, out nToGenerate, out nProcessed, out nFiles, out sOwner, out aObjects);
        }

        /// <summary>
        /// Once per run: the Welririx family Depot (table BIN) whose Bin gains Move(ref int, out string), described in
        /// the XML doc file beside its DLL, and whose BinCollection gains Restock(int); generated, compiled, its web
        /// services generated and compiled. Its metadata is removed again.
        /// </summary>
        private static DepotBuild Depot()
        {
            if (m_oDepot != null) { return m_oDepot; }
            // These rows give family Depot (owner WELRIRIX) one table BIN, with a non-nullable
            // integer column BINKEY linked to primary key PK_BIN.
            TestDatabase.Execute("INSERT INTO METADATA.PRODUCTFAMILY (PRODFAMILYKEY, NAME, OWNER) VALUES (1000401, 'Depot', 'WELRIRIX')");
            TestDatabase.Execute("INSERT INTO METADATA.DBTABLE (TABLEKEY, PRODFAMILYKEY, NAME, COMMONID, TABLEDESC, TABLETYPE, STATUS, NULLRECFLAG) VALUES (1000411, 1000401, 'BIN', 'Bin', 'Bins', 'T', 1, 'N')");
            TestDatabase.Execute("INSERT INTO METADATA.DBCOLUMN (COLUMNKEY, TABLEKEY, NAME, COMMONID, DESCRIPTION, SQLTYPE, NULLABLEFLAG, READYFORDEPLOYMENT, LOCALE) VALUES (10004111, 1000411, 'BINKEY', 'BinKey', 'Key', 'I', 'N', 'Y', ' ')");
            TestDatabase.Execute("INSERT INTO METADATA.DBCONSTRAINT (CONSTRAINTKEY, TABLEKEY, TYPE, NAME, COMMONID) VALUES (100041101, 1000411, 'P', 'PK_BIN', 'BinPK')");
            TestDatabase.Execute("INSERT INTO METADATA.DBCOLUMNCONSTRAINTLINK (CONSTRAINTKEY, COLUMNKEY, COLORDER) VALUES (100041101, 10004111, 1)");
            DepotBuild oBuild = new DepotBuild();
            try
            {
                ArrayList aReferenced;
                // Generates the family's business-object code. The owner and the referenced
                // objects it returns feed both compiles below.
                string sOwner = WelririxCompilerTests.Generate("Depot", out aReferenced);
                string sBin = Folder("Depot") + "Bin.cs";
                // The pattern matches the class header line and its opening brace, and "$0" writes
                // the match back, so Move becomes the first member of the class body. Move
                // increments iCount and fills sShelf, which gives the generator a ref parameter
                // and an out parameter to handle.
                string sCode = Regex.Replace(File.ReadAllText(sBin), @"public class Bin : .*\n\t\{",
                    "$0\n\t\tpublic Result Move(ref int iCount, out string sShelf) { sShelf = \"shelf \" + iCount; iCount++; return Result.Success; }\n");
                // The same insertion is made in BinCollection, adding Restock with a plain int
                // parameter.
                File.WriteAllText(sBin, Regex.Replace(sCode, @"public class BinCollection : .*\n\t\{",
                    "$0\n\t\tpublic Result Restock(int iCount) { return Result.Success; }\n"));
                Assert.Null(WelririxCompilerTests.Compile("Depot", sOwner, aReferenced));
                // The doc file takes the registered DLL's name with .xml in place of .dll. The
                // member ID follows the XML documentation ID format, where @ marks Move's
                // by-reference parameters.
                File.WriteAllText((AgencyConfig.PhysicalAssemblyPath + WelririxCompilerTests.RegisteredDll("Depot")).Replace(".dll", ".xml"),
                    "<?xml version=\"1.0\"?><doc><assembly><name>Depot</name></assembly><members>"
                    + "<member name=\"M:WELRIRIX.Depot.Bin.Move(System.Int32@,System.String@)\"><summary>Moves the bin.</summary></member></members></doc>");
                // The interface DLL's write time is recorded before any web-service step, so that
                // InterfaceDllRewritten can tell whether those steps rebuilt it.
                DateTime dInterfaceDll = File.GetLastWriteTimeUtc(AgencyConfig.PhysicalAssemblyPath + "DepotBase.dll");

                int nToGenerate, nProcessed;
                WebServicesCodeGen oCodeGen;
                Result oResult = GenerateWebServices("Depot", out nToGenerate, out nProcessed, out oCodeGen);
                Assert.True(oResult.IsSuccess && nProcessed == 1, oResult.Description);
                // Each file is named after the full type name (owner, family, class). Code-behind
                // files end in .asmx.cs and pages end in .asmx.
                oBuild.BinBase = File.ReadAllText(Folder("Depot") + "WELRIRIX.Depot.BinBase.asmx.cs");
                oBuild.Bin = File.ReadAllText(Folder("Depot") + "WELRIRIX.Depot.Bin.asmx.cs");
                oBuild.BinCollectionAsmx = File.ReadAllText(Folder("Depot") + "WELRIRIX.Depot.BinCollection.asmx");
                oResult = new WelririxCompiler().CompileWebServicesProductFamily("Depot", sOwner, DBCodeGen.CodingType.CSharp, aReferenced, out oBuild.Errors);
                Assert.True(oResult.IsSuccess, oResult.Description);
                // Comparing write times stands in for checking which interface DLL the web
                // services were compiled against.
                oBuild.InterfaceDllRewritten = File.GetLastWriteTimeUtc(AgencyConfig.PhysicalAssemblyPath + "DepotBase.dll") != dInterfaceDll;
            }
            finally
            {
                // Rows are deleted in the reverse order of their insertion, even when an assertion
                // above failed.
                TestDatabase.Execute("DELETE FROM METADATA.DBCOLUMNCONSTRAINTLINK WHERE CONSTRAINTKEY = 100041101");
                TestDatabase.Execute("DELETE FROM METADATA.DBCONSTRAINT WHERE CONSTRAINTKEY = 100041101");
                TestDatabase.Execute("DELETE FROM METADATA.DBCOLUMN WHERE COLUMNKEY = 10004111");
                TestDatabase.Execute("DELETE FROM METADATA.DBTABLE WHERE TABLEKEY = 1000411");
                TestDatabase.Execute("DELETE FROM METADATA.PRODUCTFAMILY WHERE PRODFAMILYKEY = 1000401");
            }
            // This is reached only when the try block completed, so a build that threw is
            // attempted again by the next test that calls Depot.
            return m_oDepot = oBuild;
        }

        [Fact]
        public void GeneratesTheWebServicesOfACompiledFamilyWhichCompileWithIt()
        {
            ArrayList aReferenced;
            // Inventory is compiled first because web services are generated from the family's
            // compiled types, as the Annex test shows.
            string sOwner = WelririxCompilerTests.Generate("Inventory", out aReferenced);
            Assert.Null(WelririxCompilerTests.Compile("Inventory", sOwner, aReferenced));
            try
            {
                int nToGenerate, nProcessed;
                WebServicesCodeGen oCodeGen;
                Result oResult = GenerateWebServices("Inventory", out nToGenerate, out nProcessed, out oCodeGen);
                Assert.True(oResult.IsSuccess && nProcessed == 2, oResult.Description);
                string sItem = File.ReadAllText(Folder("Inventory") + "ACME.Inventory.ItemBase.asmx.cs");
                Assert.Contains("public class ItemBase : WebServiceBase", sItem);
                // Each standard operation becomes a virtual method that takes the caller's ticket
                // and the business object by ref.
                foreach (string sMethod in new[] { "Add", "Delete", "Update", "LoadByID", "LoadByKey" })
                {
                    Assert.Contains("public virtual WebServiceResult " + sMethod + "(string ticket, ref ACME.Inventory.Item oBusinessObject", sItem);
                }
                // The .asmx page points at the class in the WebServices namespace, not at the
                // generated base class.
                Assert.Contains("Class='ACME.Inventory.WebServices.Item'", File.ReadAllText(Folder("Inventory") + "ACME.Inventory.Item.asmx"));

                StringCollection oErrors;
                oResult = new WelririxCompiler().CompileWebServicesProductFamily("Inventory", sOwner, DBCodeGen.CodingType.CSharp, aReferenced, out oErrors);
                // On failure, the message lists the compiler errors when there are any, and
                // otherwise gives the result's description.
                Assert.True(oResult.IsSuccess && oErrors == null, oErrors == null ? oResult.Description : string.Join("\n", oErrors.Cast<string>()));
                Type oService = Assembly.LoadFrom(AgencyConfig.PhysicalAssemblyPath + WelririxCompilerTests.RegisteredDll("Inventory")).GetType("ACME.Inventory.WebServices.Item");
                // Two BaseType steps are needed because the WebServices.Item class derives from a
                // generated base class, which in turn derives from WebServiceBase.
                Assert.Equal("Welririx.Core.WebServiceUtilities.WebServiceBase", oService.BaseType.BaseType.FullName);
            }
            finally
            {
                // Removing the web-service files lets later tests compile Inventory's folder as a
                // plain business-object family again.
                RemoveWebServiceFiles("Inventory");
            }
        }

        [Fact]
        public void PassesRefArgumentsInInitialisesOutOnesAndTakesTheDescriptionFromTheXmlDocFile()
        {
            DepotBuild oDepot = Depot();
            // The method is found by its Description attribute, which holds the summary text
            // copied from the XML doc file written in Depot.
            string sMove = oDepot.BinBase.Substring(oDepot.BinBase.IndexOf("[WebMethod(Description=\"<summary>Moves the bin.</summary>\""));
            // MessageName starts with the full class name, an underscore and the method name; the
            // suffix after that is not checked.
            Assert.StartsWith("[WebMethod(Description=\"<summary>Moves the bin.</summary>\", MessageName=\"WELRIRIX.Depot.Bin_Move_", sMove);
            Assert.Contains("public virtual WebServiceResult Move(string ticket, ref WELRIRIX.Depot.Bin oBusinessObject, ref int iCount, out string sShelf)", sMove);
            // Only the wrapper code ahead of the call into the business object is examined.
            string sBeforeCall = sMove.Substring(0, sMove.IndexOf("res = oBusinessObject.Move(ref iCount, out sShelf);"));
            // The out parameter sShelf is assigned null before the call. The ref parameter iCount
            // keeps the value the caller sent.
            Assert.Contains("sShelf = null;", sBeforeCall);
            Assert.DoesNotContain("iCount =", sBeforeCall);
            Assert.Null(oDepot.Errors);
        }

        [Fact]
        public void GivesACollectionItsOwnMethodsAndTheCollectionLoads()
        {
            DepotBuild oDepot = Depot();
            // The search starts at BinCollectionBase, so members that come before it in the file,
            // such as BinBase's LoadByID, fall outside it.
            string sCollection = oDepot.BinBase.Substring(oDepot.BinBase.IndexOf("public class BinCollectionBase : WebServiceBase"));
            Assert.Contains("public virtual WebServiceResult Restock(string ticket, ref WELRIRIX.Depot.BinCollection oBusinessObject, int iCount)", sCollection);
            // Each standard load and update method of the collection gets a MessageName made of
            // the full collection name, an underscore, and the method and overload name.
            foreach (string sMessageName in new[] { "Load_All", "Update", "Load_SearchOptions", "Load_OrderByOptions", "Load_MaxRecords", "LoadSlim_LoadSlim", "LoadSlim_LoadSlimMaxRecords", "LoadSlim_LoadSlimOrderyBy" })
            {
                Assert.Contains("MessageName=\"WELRIRIX.Depot.BinCollection_" + sMessageName + "\"", sCollection);
            }
            // LoadByID, which the single-object services carry, must not appear on the collection.
            Assert.DoesNotContain("LoadByID", sCollection);
            // The Bin code-behind file also holds the BinCollection service, derived from its
            // generated base.
            Assert.Contains("public class BinCollection : BinCollectionBase", oDepot.Bin);
            Assert.Contains("Class='WELRIRIX.Depot.WebServices.BinCollection'", oDepot.BinCollectionAsmx);
        }

        [Fact]
        public void CompilesAWelririxFamilysWebServicesAgainstTheInterfaceDllItsFamilyWasBuiltWith()
        {
            DepotBuild oDepot = Depot();
            // No errors and an unchanged DepotBase.dll write time together show that the web
            // services compiled against the interface DLL built with the family.
            Assert.Null(oDepot.Errors);
            Assert.False(oDepot.InterfaceDllRewritten);
        }

        [Fact]
        public void ReportsEachObjectOfAFamilyWithNoCompiledAssemblyAsNotGenerated()
        {
            // Annex gets metadata but is never generated or compiled, so no assembly holds
            // ACME.Annex.Room.
            TestDatabase.Execute("INSERT INTO METADATA.PRODUCTFAMILY (PRODFAMILYKEY, NAME, OWNER) VALUES (1000402, 'Annex', 'ACME')");
            TestDatabase.Execute("INSERT INTO METADATA.DBTABLE (TABLEKEY, PRODFAMILYKEY, NAME, COMMONID, TABLEDESC, TABLETYPE, STATUS, NULLRECFLAG) VALUES (1000421, 1000402, 'ROOM', 'Room', 'Rooms', 'T', 1, 'N')");
            try
            {
                int nToGenerate, nProcessed;
                WebServicesCodeGen oCodeGen;
                Result oResult = GenerateWebServices("Annex", out nToGenerate, out nProcessed, out oCodeGen);
                // The call still succeeds; only the count in the description and the log show that
                // nothing was generated.
                Assert.True(oResult.IsSuccess);
                Assert.Equal("Successfully generated 0 out of 1 objects", oResult.Description);
                Assert.Contains("!! Web Service not generated !! ", File.ReadAllText(oCodeGen.LogFilePath));
                Assert.Contains("Could not find type 'ACME.Annex.Room'", File.ReadAllText(oCodeGen.LogFilePath));
                // No folder is created for the family when no object is generated.
                Assert.False(Directory.Exists(Folder("Annex")));
            }
            finally
            {
                TestDatabase.Execute("DELETE FROM METADATA.DBTABLE WHERE TABLEKEY = 1000421");
                TestDatabase.Execute("DELETE FROM METADATA.PRODUCTFAMILY WHERE PRODFAMILYKEY = 1000402");
            }
        }
    }
}
