/*
 * Tests WelririxCompiler's product-family compile on code that DBCodeGen generates from the shared
 * test database, then loads the resulting DLLs by reflection. Generate, Compile, Build and
 * RegisteredDll are shared with the web-service tests. Generate empties the agency's folders and
 * configuration on its first call of the run. Compile returns the compiler's error list, and
 * RegisteredDll reads the DLL name the configuration records for a family. The tests cover
 * referencing another family's DLL, the interface assembly built first for WELRIRIX-owned
 * families, the MetaData family and its web services, the error text format, and how a rebuild
 * repoints and locks DLLs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Welririx.Core;
using Welririx.Core.AgencyUtils;
using Welririx.Core.Business;
using Xunit;

namespace Welririx.MetaData.Tests
{
    public class WelririxCompilerTests
    {
        /// <summary>
        /// This flag is static, so the emptying happens once per test process. Every later test
        /// sees the DLLs and configuration entries the earlier tests left behind.
        /// </summary>
        private static bool m_bAgencyEmptied;

        /// <summary>
        /// Generates the family into the agency's generated-files folder (App.config's AgencyConfig settings);
        /// the first call of a run empties the agency's folders and configuration.
        /// </summary>
        internal static string Generate(string sFamily, out ArrayList aReferencedBusObjs)
        {
            if (!m_bAgencyEmptied)
            {
                // Both folders are deleted and recreated, so no generated file or DLL from an
                // earlier run remains.
                foreach (string sFolder in new[] { AgencyConfig.PhysicalGeneratedFilesPath, AgencyConfig.PhysicalAssemblyPath })
                {
                    if (Directory.Exists(sFolder)) { Directory.Delete(sFolder, true); }
                    Directory.CreateDirectory(sFolder);
                }
                XmlDocument oDoc = new XmlDocument();
                // The configuration is reset along with the folders, so its entries from an
                // earlier run cannot refer to DLLs that were just deleted.
                oDoc.LoadXml("<AgencyConfig />");
                AgencyConfig.SaveDocument(oDoc);
                m_bAgencyEmptied = true;
            }
            DBCodeGen oCodeGen = new DBCodeGen();
            // Init must succeed before any generation; every test here uses C#.
            Assert.True(oCodeGen.Init(TestDatabase.Provider, DBCodeGen.CodingType.CSharp).IsSuccess);
            int nProcessed;
            string sFinalFileName, sOwner;
            // The owner and the referenced business objects returned here are what the compile
            // calls need.
            Result oResult = oCodeGen.GenerateCodeByProductFamily(sFamily, out nProcessed, out sFinalFileName, out sOwner, out aReferencedBusObjs);
            Assert.True(oResult.IsSuccess, oResult.Description);
            return sOwner;
        }

        /// <summary>Compiles the family into the agency's assembly folder; the compiler's errors, null when none.</summary>
        internal static StringCollection Compile(string sFamily, string sOwner, ArrayList aReferencedBusObjs)
        {
            StringCollection oErrors;
            // A successful result and compiler errors are independent: the call can succeed while
            // oErrors lists errors, which is why callers check the list.
            Result oResult = new WelririxCompiler().CompileProductFamily(sFamily, sOwner, DBCodeGen.CodingType.CSharp, aReferencedBusObjs, out oErrors);
            Assert.True(oResult.IsSuccess, oResult.Description);
            return oErrors;
        }

        /// <summary>Generates and compiles the family, which must compile cleanly; its registered DLL.</summary>
        internal static string Build(string sFamily)
        {
            ArrayList aReferenced;
            StringCollection oErrors = Compile(sFamily, Generate(sFamily, out aReferenced), aReferenced);
            // On failure, the message joins the compiler errors one per line.
            Assert.True(oErrors == null, oErrors == null ? null : string.Join("\n", oErrors.Cast<string>()));
            return RegisteredDll(sFamily);
        }

        internal static string RegisteredDll(string sFamily)
        {
            string sDll = null;
            // The family's registered DLL name comes back through the ref argument.
            AgencyConfig.GetCompFamilyFileName(null, sFamily, ref sDll);
            return sDll;
        }

        [Fact]
        public void CompilesAGeneratedFamilyIntoADllWhoseTypesLoad()
        {
            string sDll = Build("Inventory");
            Assembly oAssembly = Assembly.LoadFrom(AgencyConfig.PhysicalAssemblyPath + sDll);
            Assert.True(oAssembly.GetType("ACME.Inventory.Item").IsSubclassOf(typeof(EnhancedComponent)));
            // Activator.CreateInstance needs a public parameterless constructor, so this also
            // shows that ItemType has one.
            Assert.IsAssignableFrom<ComponentCode>(Activator.CreateInstance(oAssembly.GetType("ACME.Inventory.ItemType")));
        }

        [Fact]
        public void CompilesAFamilyAgainstTheRegisteredDllOfTheFamilyItReferences()
        {
            string sInventoryDll = Build("Inventory");
            // Orders is built after Inventory so that it can reference Inventory's registered DLL.
            string sOrdersDll = Build("Orders");
            AssemblyName[] aReferences = Assembly.LoadFrom(AgencyConfig.PhysicalAssemblyPath + sOrdersDll).GetReferencedAssemblies();
            // The reference is matched by the DLL's file name without its extension, so the
            // assembly name must equal that file name.
            Assert.Contains(Path.GetFileNameWithoutExtension(sInventoryDll), aReferences.Select(oName => oName.Name));

            // A referenced family with no registered DLL stops the compile with the moniker's failure.
            ArrayList aReferenced;
            string sOwner = Generate("Orders", out aReferenced);
            // Adding a reference whose family has no registered DLL makes the compile fail and
            // name that reference. Orders stays registered to the DLL built above.
            aReferenced.Add("ACME.Nowhere.Thing");
            StringCollection oErrors;
            Result oResult = new WelririxCompiler().CompileProductFamily("Orders", sOwner, DBCodeGen.CodingType.CSharp, aReferenced, out oErrors);
            Assert.True(oResult.HasFailed);
            Assert.Contains("ACME.Nowhere.Thing", oResult.Description);
            Assert.Equal(sOrdersDll, RegisteredDll("Orders"));
        }

        [Fact]
        public void BuildsTheInterfaceAssemblyFirstForTheWelririxOwner()
        {
            // SHELF, and BOOK with a foreign key to it (child cardinality 2): BookBase calls IComponent's members on IShelf.
            TestDatabase.Execute("INSERT INTO METADATA.PRODUCTFAMILY (PRODFAMILYKEY, NAME, OWNER) VALUES (1000301, 'Catalog', 'WELRIRIX')");
            // Keys start at 1000301. BOOK's SHELFKEY column points at SHELF's key through
            // FK_BOOK_SHELF, which is flagged as used by the application.
            TestDatabase.Execute("INSERT INTO METADATA.DBTABLE (TABLEKEY, PRODFAMILYKEY, NAME, COMMONID, TABLEDESC, TABLETYPE, STATUS, NULLRECFLAG) VALUES (1000311, 1000301, 'SHELF', 'Shelf', 'Shelves', 'T', 1, 'N'), (1000312, 1000301, 'BOOK', 'Book', 'Books', 'T', 1, 'N')");
            TestDatabase.Execute("INSERT INTO METADATA.DBCOLUMN (COLUMNKEY, TABLEKEY, NAME, COMMONID, DESCRIPTION, SQLTYPE, NULLABLEFLAG, READYFORDEPLOYMENT, LOCALE) VALUES (10003111, 1000311, 'SHELFKEY', 'ShelfKey', 'Key', 'I', 'N', 'Y', ' '), (10003121, 1000312, 'BOOKKEY', 'BookKey', 'Key', 'I', 'N', 'Y', ' '), (10003122, 1000312, 'SHELFKEY', 'ShelfKey', 'Shelf', 'I', 'N', 'Y', ' ')");
            TestDatabase.Execute("INSERT INTO METADATA.DBCONSTRAINT (CONSTRAINTKEY, TABLEKEY, TYPE, NAME, COMMONID, CARDINALITYCHILD, CARDINALITYPARENT, CARDINALITYUSEDBYAPP) VALUES (100031101, 1000311, 'P', 'PK_SHELF', 'ShelfPK', NULL, NULL, 'N'), (100031201, 1000312, 'P', 'PK_BOOK', 'BookPK', NULL, NULL, 'N'), (100031202, 1000312, 'F', 'FK_BOOK_SHELF', 'Books', '2', '1', 'Y')");
            TestDatabase.Execute("INSERT INTO METADATA.DBCOLUMNCONSTRAINTLINK (CONSTRAINTKEY, COLUMNKEY, REFCOLUMNKEY, COLORDER) VALUES (100031101, 10003111, NULL, 1), (100031201, 10003121, NULL, 1), (100031202, 10003122, 10003111, 1)");
            try
            {
                string sDll = Build("Catalog");
                Type oShelf = Assembly.LoadFrom(AgencyConfig.PhysicalAssemblyPath + sDll).GetType("WELRIRIX.Catalog.Shelf");
                // IShelf lives in CatalogBase and not in the class DLL, so the interfaces were
                // compiled into their own assembly.
                Assert.Equal("CatalogBase", oShelf.GetInterface("IShelf").Assembly.GetName().Name);
                Assert.True(File.Exists(AgencyConfig.PhysicalAssemblyPath + "CatalogBase.dll"));

                // Errors in the interface files are reported and the class assembly is not built.
                ArrayList aReferenced;
                string sOwner = Generate("Catalog", out aReferenced);
                // Text that is not C#, appended to the interface file, makes that file fail to
                // compile.
                File.AppendAllText(AgencyConfig.PhysicalGeneratedFilesPath + "Catalog\\Catalog_BusObjs.cs", "\nnot C#\n");
                StringCollection oErrors = Compile("Catalog", sOwner, aReferenced);
                Assert.NotEmpty(oErrors);
                // Every error names Catalog_BusObjs.cs, so the compile stopped at the interface
                // step, and the registration still points at the earlier DLL.
                Assert.All(oErrors.Cast<string>(), sError => Assert.Contains("Catalog_BusObjs.csError #- CS", sError));
                Assert.Equal(sDll, RegisteredDll("Catalog"));

                // With neither interface file there is nothing to compile: a failed result, not an exception.
                File.Delete(AgencyConfig.PhysicalGeneratedFilesPath + "Catalog\\Catalog_BusObjs.cs");
                File.Delete(AgencyConfig.PhysicalGeneratedFilesPath + "Catalog\\Catalog_BusObjsDerived.cs");
                // The compiler is called directly because Compile asserts a successful result, and
                // this call is expected to fail.
                Result oResult = new WelririxCompiler().CompileProductFamily("Catalog", sOwner, DBCodeGen.CodingType.CSharp, aReferenced, out oErrors);
                Assert.True(oResult.HasFailed);
                Assert.Equal(sDll, RegisteredDll("Catalog"));
            }
            finally
            {
                // Rows are deleted in the reverse order of their insertion, even when an assertion
                // above failed.
                TestDatabase.Execute("DELETE FROM METADATA.DBCOLUMNCONSTRAINTLINK WHERE CONSTRAINTKEY IN (100031101, 100031201, 100031202)");
                TestDatabase.Execute("DELETE FROM METADATA.DBCONSTRAINT WHERE TABLEKEY IN (1000311, 1000312)");
                TestDatabase.Execute("DELETE FROM METADATA.DBCOLUMN WHERE TABLEKEY IN (1000311, 1000312)");
                TestDatabase.Execute("DELETE FROM METADATA.DBTABLE WHERE TABLEKEY IN (1000311, 1000312)");
                TestDatabase.Execute("DELETE FROM METADATA.PRODUCTFAMILY WHERE PRODFAMILYKEY = 1000301");
            }
        }

        [Fact]
        public void CompilesTheProductsOwnMetaDataFamilyFromTheShippedMetadata()
        {
            ArrayList aReferenced;
            // The MetaData family's metadata comes from MetaDataFamily.sql, which TestDatabase
            // runs on first use.
            string sOwner = Generate("MetaData", out aReferenced);
            Assert.Null(Compile("MetaData", sOwner, aReferenced));
            Assert.NotNull(Assembly.LoadFrom(AgencyConfig.PhysicalAssemblyPath + RegisteredDll("MetaData")).GetType("WELRIRIX.MetaData.Table"));

            // Its web services: PRODUCTFAMILY's CommonID keeps the generator from taking the library's ProductFamily.
            int nToGenerate, nProcessed;
            WebServicesCodeGen oCodeGen;
            StringCollection oErrors;
            try
            {
                Result oResult = WebServicesCodeGenTests.GenerateWebServices("MetaData", out nToGenerate, out nProcessed, out oCodeGen);
                // Every object the generator found must also have been processed.
                Assert.True(oResult.IsSuccess && nProcessed == nToGenerate, oResult.Description);
                oResult = new WelririxCompiler().CompileWebServicesProductFamily("MetaData", sOwner, DBCodeGen.CodingType.CSharp, aReferenced, out oErrors);
                Assert.True(oResult.IsSuccess && oErrors == null, oErrors == null ? oResult.Description : string.Join("\n", oErrors.Cast<string>()));
            }
            finally
            {
                // The files are removed even when generation or the compile fails, leaving the
                // folder as a plain business-object family.
                WebServicesCodeGenTests.RemoveWebServiceFiles("MetaData");
            }
            // This check runs after the files are removed: the compiled DLL keeps the web-service
            // type.
            Assert.NotNull(Assembly.LoadFrom(AgencyConfig.PhysicalAssemblyPath + RegisteredDll("MetaData")).GetType("WELRIRIX.MetaData.WebServices.ProdFamily"));
        }

        [Fact]
        public void ReportsCompilerErrorsInTheirFormat()
        {
            ArrayList aReferenced;
            string sOwner = Generate("Inventory", out aReferenced);
            string sItem = AgencyConfig.PhysicalGeneratedFilesPath + "Inventory\\Item.cs";
            // Assigning a string to an int field gives exactly one error, CS0029.
            File.AppendAllText(sItem, "\npublic class Broken { public int m_iCount = \"many\"; }\n");
            StringCollection oErrors = Compile("Inventory", sOwner, aReferenced);
            string sError = Assert.Single(oErrors.Cast<string>());
            // The format is "File: " and the path, then "Error #- " and the code, then "Line-" and
            // "Column-" with numbers, then the message.
            Assert.Matches(@"^File: .*Item\.csError #- CS0029 Line-\d+ Column-\d+ .*int", sError);
        }

        [Fact]
        public void ASecondBuildRepointsTheFamilyAndLocksTheDllItReplaces()
        {
            string sFirst = Build("Inventory");
            // Each build registers a new DLL name, so the second build does not overwrite the
            // first DLL, and both files remain.
            string sSecond = Build("Inventory");
            Assert.NotEqual(sFirst, sSecond);
            Assert.True(File.Exists(AgencyConfig.PhysicalAssemblyPath + sFirst) && File.Exists(AgencyConfig.PhysicalAssemblyPath + sSecond));
            // Lock entries name their DLLs in a name attribute; only the DLL that was replaced is
            // locked.
            List<string> aLocked = AgencyConfig.GetLocksNode(AgencyConfig.OpenDocToWrite(), true).ChildNodes.Cast<XmlElement>()
                .Select(oFile => oFile.GetAttribute("name")).ToList();
            Assert.Contains(sFirst, aLocked);
            Assert.DoesNotContain(sSecond, aLocked);
            // The family stays registered exactly once, and Build returned the second DLL as its
            // registered name.
            Assert.Single(AgencyConfig.GetCompFilesNode(AgencyConfig.OpenDocToWrite(), false).ChildNodes.Cast<XmlElement>(),
                oFamily => oFamily.GetAttribute("name") == "Inventory");
        }
    }
}
