/*
 * Runs one named job of the library from the command line and reports how it went. Main picks the
 * job from args[0] and hands it a CDBProvider built from appSetting "Database". Each job returns a
 * Result, which Main prints with Converter.ResultToString and turns into the exit code. The ddl,
 * lock and import jobs take the installer lock before they change anything and release it
 * afterwards. The webservices job runs the whole compile job first and then builds on that job's
 * owner and referenced business objects.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Configuration;
using System.Data;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Welririx.Core;
using Welririx.Core.AgencyUtils;
using Welririx.Core.Data;
using Welririx.MetaData;

namespace Welririx.Example
{
    /// <summary>
    /// Runs the library's jobs by name against the database that App.config names.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // With no arguments, only the usage text is printed and the exit code is 2, the same
            // code an unknown command gets.
            if (args.Length == 0)
            {
                Console.WriteLine("usage: Example.exe schema | sample [<script>] | sql <statement> | tables <family> | login checking|roles|plain [old] [cm] | lock <user> | codegen <family> <folder> | compile <family> | webservices <family> | ddl <family> | validate | export <folder> [encrypt] | licensing <folder> [encrypt] | import <folder> <database> <family>...");
                return 2;
            }
            // This provider is the source database for every job; import also builds a second
            // provider from args[2] and uses it as the target.
            CDBProvider oProvider = new CDBProvider(ConfigurationManager.AppSettings["Database"]);
            Result oResult;
            switch (args[0])
            {
                case "schema":
                    oResult = RunScript(oProvider, "Schema.sql");
                    break;
                case "sample":
                    // sample runs SampleMetadata.sql unless a script name follows the command.
                    oResult = RunScript(oProvider, args.Length > 1 ? args[1] : "SampleMetadata.sql");
                    break;
                case "tables":
                    oResult = PrintTables(oProvider, args[1]);
                    break;
                case "ddl":
                    oResult = MatchDatabase(oProvider, args[1]);
                    break;
                case "codegen":
                    oResult = GenerateFamily(oProvider, args[1], args[2]);
                    break;
                case "compile":
                    oResult = CompileFamily(oProvider, args[1]);
                    break;
                case "webservices":
                    oResult = CompileWebServices(oProvider, args[1]);
                    break;
                case "login":
                    // args[1] picks the installer call, and the words "old" and "cm" can appear
                    // anywhere after it. The test is IndexOf > 0, so args[0] never counts; for
                    // example, "login checking cm" gives bOldInsert false and bContentManager
                    // true.
                    oResult = CreateLogin(oProvider, args[1], Array.IndexOf(args, "old") > 0, Array.IndexOf(args, "cm") > 0);
                    break;
                case "lock":
                    oResult = LockInTurn(oProvider, args[1]);
                    break;
                case "validate":
                    oResult = StaticHelpers.PreCodeGenAndExportValidation(oProvider, null, 0);
                    break;
                case "export":
                    // The folder is made absolute: Mono maps the code's \ separators only in rooted paths.
                    string sMessage;
                    // Encryption is on only when the third argument is exactly "encrypt". The
                    // exporter's message uses <br> separators, which are printed as line breaks.
                    oResult = new MetaDataExporter().CreateDeploymentFiles(Path.GetFullPath(args[1]), oProvider, args.Length > 2 && args[2] == "encrypt", out sMessage, false, null);
                    Console.WriteLine(sMessage.Replace("<br>", "\n"));
                    break;
                case "licensing":
                    oResult = new MetaDataExporter().WriteOutLicensingFiles(Path.GetFullPath(args[1]), oProvider, args.Length > 2 && args[2] == "encrypt");
                    break;
                case "import":
                    // Every argument from index 3 on is a family name; for example, "import out
                    // db2 A B" gives GetRange(3, 2), which is [A, B].
                    oResult = ImportInTurn(oProvider, Path.GetFullPath(args[1]), new CDBProvider(args[2]), new ArrayList(args).GetRange(3, args.Length - 3));
                    break;
                case "sql":
                    oResult = StaticHelpers.ExecuteANonQuery(args[1], oProvider);
                    DataSet oLog;
                    // The DBLOG row with the highest LOGKEY is read back, so the statement's
                    // logged outcome is printed even when the call failed.
                    DataServices.ExecSQL(oProvider, "SELECT LOGKEY, SQLSTMT, ERROR FROM METADATA.DBLOG WHERE LOGKEY = (SELECT MAX(LOGKEY) FROM METADATA.DBLOG)", null, out oLog);
                    foreach (DataRow oRow in oLog.Tables[0].Rows)
                    {
                        Console.WriteLine("DBLOG " + oRow["LOGKEY"] + ": " + oRow["SQLSTMT"] + " -> " + oRow["ERROR"]);
                    }
                    break;
                default:
                    Console.WriteLine("unknown command " + args[0]);
                    return 2;
            }
            Console.WriteLine(Converter.ResultToString(oResult));
            // Exit code 0 on success, 1 on failure; 2 is kept for usage errors.
            return oResult.IsSuccess ? 0 : 1;
        }

        /// <summary>
        /// Prints a family's tables in dependency order, each with its SQL Server CREATE TABLE and index text.
        /// </summary>
        public static Result PrintTables(CDBProvider oProvider, string sFamily)
        {
            CDBStmtGen oStmtGen = new CDBStmtGen();
            // Init's result starts the total, and every later call adds its result with +=.
            Result oResult = oStmtGen.Init(oProvider);
            ArrayList aTableKeys, aCircularTableKeys;
            oResult += oStmtGen.GetTablesInOrderByProdFamilyName(new StringCollection { sFamily }, oProvider, out aTableKeys, out aCircularTableKeys, true, false, false);
            // The loop checks oResult.IsSuccess before each table, so the listing stops at the
            // first table whose statements fail. Each key in aTableKeys is unboxed to int.
            for (int i = 0; oResult.IsSuccess && i < aTableKeys.Count; i++)
            {
                string sCreate, sInsertNullRec, sUpdateNullRec, sIndexes;
                oResult += oStmtGen.MakeCreateTableStmt((int)aTableKeys[i], PlatformVendor.SQLServer, out sCreate, out sInsertNullRec, out sUpdateNullRec);
                oResult += oStmtGen.MakeIndexStmts((int)aTableKeys[i], PlatformVendor.SQLServer, out sIndexes);
                // Each table prints its CREATE TABLE text, then its index statements, then its
                // null-record insert.
                Console.WriteLine(sCreate + "\r\n" + sIndexes + "\r\n" + sInsertNullRec + "\r\n");
            }
            return oResult;
        }

        /// <summary>
        /// Writes a family's business-object source (C#) into a folder, with the HandledByCore.config that
        /// ships beside the library, lists the files and the agency families that reference the family.
        /// </summary>
        public static Result GenerateFamily(CDBProvider oProvider, string sFamily, string sFolder)
        {
            // A backslash is appended because file and folder names are concatenated straight onto
            // sRoot below.
            string sRoot = Path.GetFullPath(sFolder) + "\\";
            Directory.CreateDirectory(sRoot);
            // The config that ships beside the program is copied only when the folder has none, so
            // an existing copy is never overwritten.
            if (!File.Exists(sRoot + "HandledByCore.config"))
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HandledByCore.config"), sRoot + "HandledByCore.config");
            }
            DBCodeGen oCodeGen = new DBCodeGen();
            Result oResult = oCodeGen.Init(oProvider, DBCodeGen.CodingType.CSharp, sRoot);
            int nProcessed;
            string sFinalFileName, sOwner;
            ArrayList aReferencedBusObjs;
            if (oResult.IsSuccess)
            {
                oResult = oCodeGen.GenerateCodeByProductFamily(sFamily, out nProcessed, out sFinalFileName, out sOwner, out aReferencedBusObjs);
                // Each dot of the family name becomes a folder level; for example, "Sales.Orders"
                // is listed from sRoot + "Sales\Orders".
                string sFamilyFolder = sRoot + sFamily.Replace(".", "\\");
                // A family folder that was not created gives an empty listing rather than an
                // exception.
                foreach (string sFile in Directory.Exists(sFamilyFolder) ? Directory.GetFiles(sFamilyFolder) : new string[0])
                {
                    Console.WriteLine(sFamilyFolder + "\\" + Path.GetFileName(sFile) + " (" + new FileInfo(sFile).Length + " bytes)");
                }
                Console.WriteLine(nProcessed + " tables of " + sOwner + "." + sFamily + "; references " + string.Join(", ", aReferencedBusObjs.ToArray()));
                ArrayList aRelatedFamilies = new ArrayList();
                // The related families are gathered into aRelatedFamilies, and the call's result
                // is added to the generation result.
                oResult += oCodeGen.GetAllPossibleRelatedProductFamilies(sFamily, ref aRelatedFamilies, oProvider, null);
                Console.WriteLine("agency families referencing it: " + string.Join(", ", aRelatedFamilies.ToArray()));
            }
            return oResult;
        }

        /// <summary>
        /// Generates a family's business-object source into the agency's generated-files folder and compiles it
        /// into the agency's assembly folder (AgencyConfig's settings), then prints the compiler errors or the
        /// types of the family's DLL, and the agency configuration document.
        /// </summary>
        public static Result CompileFamily(CDBProvider oProvider, string sFamily)
        {
            string sOwner;
            ArrayList aReferencedBusObjs;
            return CompileFamily(oProvider, sFamily, out sOwner, out aReferencedBusObjs);
        }

        /// <summary>As CompileFamily; also gives the family's owner and the business objects it references.</summary>
        public static Result CompileFamily(CDBProvider oProvider, string sFamily, out string sOwner, out ArrayList aReferencedBusObjs)
        {
            // The generated source goes to AgencyConfig's generated-files folder, and
            // HandledByCore.config is concatenated onto that folder directly.
            string sRoot = AgencyConfig.PhysicalGeneratedFilesPath;
            Directory.CreateDirectory(sRoot);
            Directory.CreateDirectory(AgencyConfig.PhysicalAssemblyPath);
            if (!File.Exists(sRoot + "HandledByCore.config"))
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HandledByCore.config"), sRoot + "HandledByCore.config");
            }
            DBCodeGen oCodeGen = new DBCodeGen();
            // Init takes no folder here, unlike in GenerateFamily, so output goes to the
            // generator's own location.
            Result oResult = oCodeGen.Init(oProvider, DBCodeGen.CodingType.CSharp);
            int nProcessed;
            string sFinalFileName, sDll = null;
            // The out values are set before any branch, so callers get null for both when Init or
            // generation fails.
            sOwner = null;
            aReferencedBusObjs = null;
            StringCollection oErrors = null;
            if (oResult.IsSuccess)
            {
                oResult = oCodeGen.GenerateCodeByProductFamily(sFamily, out nProcessed, out sFinalFileName, out sOwner, out aReferencedBusObjs);
            }
            // The compiler runs only when generation succeeded and reported an owner.
            if (oResult.IsSuccess && sOwner != null)
            {
                // The family's folder is compiled whole: web-service files of an earlier webservices run need its references.
                foreach (string sFile in Directory.GetFiles(sRoot + sFamily.Replace(".", "\\"), "*.asmx*"))
                {
                    // The pattern "*.asmx*" matches both the .asmx files and any file whose name
                    // goes on after ".asmx", so the files of an earlier webservices run are all
                    // removed.
                    File.Delete(sFile);
                }
                oResult = new WelririxCompiler().CompileProductFamily(sFamily, sOwner, DBCodeGen.CodingType.CSharp, aReferencedBusObjs, out oErrors);
            }
            // oErrors stays null when the compiler never ran, so ?? loops over an empty collection
            // instead.
            foreach (string sError in oErrors ?? new StringCollection())
            {
                Console.WriteLine(sError);
            }
            // The DLL's types are listed only when the compile succeeded, gave no error
            // collection, and AgencyConfig returns a file name for this owner and family.
            // Assembly.LoadFrom loads that DLL into this process.
            if (oResult.IsSuccess && oErrors == null && AgencyConfig.GetCompFamilyFileName(sOwner, sFamily, ref sDll).IsSuccess && sDll != null)
            {
                foreach (Type oType in Assembly.LoadFrom(AgencyConfig.PhysicalAssemblyPath + sDll).GetTypes())
                {
                    Console.WriteLine(sDll + ": " + oType.FullName);
                }
            }
            // The agency configuration is printed whatever the outcome.
            Console.WriteLine(AgencyConfig.OpenDocToWrite().OuterXml);
            return oResult;
        }

        /// <summary>
        /// Generates and compiles a family (as compile), then its web services (WebServicesCodeGen) into the
        /// generated-files folder beside its business objects, and compiles both into the family's next DLL;
        /// prints the files, the generator's errors, and the compiler's errors or the DLL's web-service types.
        /// </summary>
        public static Result CompileWebServices(CDBProvider oProvider, string sFamily)
        {
            string sOwner, sDll = null;
            ArrayList aReferencedBusObjs, aWebServiceObjs;
            StringCollection oErrors = null;
            // The family is generated and compiled first; its owner and referenced business
            // objects feed the web-service compile below.
            Result oResult = CompileFamily(oProvider, sFamily, out sOwner, out aReferencedBusObjs);
            if (oResult.IsSuccess)
            {
                WebServicesCodeGen oCodeGen = new WebServicesCodeGen(oProvider, DBCodeGen.CodingType.CSharp);
                int nToGenerate, nProcessed, nFiles;
                // The web-service generator sets sOwner again through its own out parameter.
                oResult = oCodeGen.GenerateCodeByProductFamily(sFamily, out nToGenerate, out nProcessed, out nFiles, out sOwner, out aWebServiceObjs);
                // The web-service files sit in the same family folder of the generated-files path
                // as the business-object source.
                foreach (string sFile in Directory.GetFiles(AgencyConfig.PhysicalGeneratedFilesPath + sFamily.Replace(".", "\\"), "*.asmx*"))
                {
                    Console.WriteLine(Path.GetFileName(sFile) + " (" + new FileInfo(sFile).Length + " bytes)");
                }
                Console.WriteLine(nProcessed + " of " + nToGenerate + " objects, " + nFiles + " files; errors: " + oCodeGen.GetErrors());
            }
            if (oResult.IsSuccess)
            {
                // The compile gets aReferencedBusObjs from the family compile; aWebServiceObjs is
                // filled by the generator but not passed on.
                oResult = new WelririxCompiler().CompileWebServicesProductFamily(sFamily, sOwner, DBCodeGen.CodingType.CSharp, aReferencedBusObjs, out oErrors);
            }
            foreach (string sError in oErrors ?? new StringCollection())
            {
                Console.WriteLine(sError);
            }
            if (oResult.IsSuccess && oErrors == null && AgencyConfig.GetCompFamilyFileName(sOwner, sFamily, ref sDll).IsSuccess && sDll != null)
            {
                foreach (Type oType in Assembly.LoadFrom(AgencyConfig.PhysicalAssemblyPath + sDll).GetTypes())
                {
                    // Only types whose namespace ends in ".WebServices" are listed from the new
                    // DLL.
                    if (oType.Namespace.EndsWith(".WebServices")) { Console.WriteLine(sDll + ": " + oType.FullName); }
                }
            }
            return oResult;
        }

        /// <summary>
        /// Creates the default login by one of the three calls (cm: the ContentManager of an install older
        /// than 806), then prints the CORE_ACCESSCONTROL rows.
        /// </summary>
        public static Result CreateLogin(CDBProvider oProvider, string sCall, bool bOldInsert, bool bContentManager)
        {
            MDInstaller oInstaller = new MDInstaller();
            // "roles" and "plain" each pick their own call; any other word, "checking" included,
            // runs the checked default login, with bContentManager passed for two of its
            // parameters.
            Result oResult = sCall == "roles" ? oInstaller.CreateRolesAndPermissions(oProvider)
                : sCall == "plain" ? oInstaller.CreateDefaultLogin(oProvider)
                : oInstaller.CreateDefaultLoginAfterChecking(oProvider, bContentManager, bOldInsert, bContentManager);
            // The five access-control tables are dumped after whichever call ran, whether it
            // succeeded or not.
            foreach (string sTable in new[] { "ZACCUSR", "ACCESSROLES", "SUBROLES", "ROLEUSERS", "ROLERIGHTS" })
            {
                DataSet oRows;
                DataServices.ExecSQL(oProvider, "SELECT * FROM CORE_ACCESSCONTROL." + sTable, null, out oRows);
                foreach (DataRow oRow in oRows.Tables[0].Rows)
                {
                    Console.WriteLine(sTable + ": " + string.Join(", ", oRow.ItemArray));
                }
            }
            return oResult;
        }

        /// <summary>
        /// One installer takes the lock as sUser; a second is refused, steals it, and a third is then
        /// refused naming the thief, who releases it.
        /// </summary>
        public static Result LockInTurn(CDBProvider oProvider, string sUser)
        {
            MDInstaller oFirst = new MDInstaller(), oSecond = new MDInstaller();
            int iLogKey;
            // The first installer takes the lock as sUser; then its starting log key is set and
            // read back for the printout.
            Result oResult = oFirst.Lock(sUser, oProvider);
            oFirst.SetStartingLogKey(oProvider);
            oFirst.GetStartingLogKey(out iLogKey);
            Console.WriteLine("lock " + sUser + ": " + Converter.ResultToString(oResult) + ", starting log key " + iLogKey);
            // The second installer asks for the lock as "other" while the first still holds it;
            // that outcome is only printed and is not added to oResult.
            Console.WriteLine("lock other: " + Converter.ResultToString(oSecond.Lock("other", oProvider)));
            // The steal's result is added, so a failed steal fails the job.
            oResult += oSecond.StealLock("other", oProvider);
            // A fresh, third installer asks for the lock as sUser after the steal; that outcome is
            // printed only.
            Console.WriteLine("steal other, then lock " + sUser + ": " + Converter.ResultToString(new MDInstaller().Lock(sUser, oProvider)));
            // oFirst makes no UnLock call; the lock is released through oSecond, which stole it.
            oResult += oSecond.UnLock(oProvider);
            return oResult;
        }

        /// <summary>
        /// Under the installer lock, queues the statements that make a family's tables match its metadata,
        /// prints the queue, processes it and prints what failed.
        /// </summary>
        public static Result MatchDatabase(CDBProvider oProvider, string sFamily)
        {
            MDInstaller oInstaller = new MDInstaller();
            // All work happens under the lock taken as user "Example"; if the lock is refused,
            // nothing else runs.
            Result oResult = oInstaller.Lock("Example", oProvider);
            if (oResult.IsSuccess)
            {
                int iStartingLogKey;
                // The log key is recorded before any alteration, so the failure query below reads
                // only DBLOG rows with a larger LOGKEY, that is, rows of this run.
                oInstaller.SetStartingLogKey(oProvider);
                oInstaller.GetStartingLogKey(out iStartingLogKey);
                // The alteration statements are queued for this one family.
                oResult = oInstaller.CreateDBAlterationForProductFamilies(new ArrayList { sFamily }, false, oProvider, new WebStatusInformer(), false, false, null);
                DataSet oDataSet;
                // The queue is printed before processing, in ORDERING order, with MODIFICATIONKEY
                // breaking ties.
                DataServices.ExecSQL(oProvider, "SELECT ORDERING, TYPE, SQLSTMT FROM METADATA.DBPENDINGMODIFICATIONS ORDER BY ORDERING, MODIFICATIONKEY", null, out oDataSet);
                foreach (DataRow oRow in oDataSet.Tables[0].Rows)
                {
                    Console.WriteLine(oRow["ORDERING"] + " " + oRow["TYPE"] + " " + oRow["SQLSTMT"]);
                }
                if (oResult.IsSuccess)
                {
                    // The queue is processed only when queuing succeeded.
                    oResult = oInstaller.ProcessAllPendingModifications(oProvider, false, false, new WebStatusInformer());
                }
                // Only log rows whose ERROR is not 'Success' are printed, oldest first.
                DataServices.ExecSQL(oProvider, "SELECT SQLSTMT, ERROR FROM METADATA.DBLOG WHERE ERROR <> 'Success' AND LOGKEY > " + iStartingLogKey + " ORDER BY LOGKEY", null, out oDataSet);
                foreach (DataRow oRow in oDataSet.Tables[0].Rows)
                {
                    Console.WriteLine("failed: " + oRow["SQLSTMT"] + " -> " + oRow["ERROR"]);
                }
                // Once the lock was taken it is always released, and the unlock result is added to
                // the job's result.
                oResult += oInstaller.UnLock(oProvider);
            }
            return oResult;
        }

        /// <summary>
        /// Under the installer lock on the target database, imports the deployment files in sFolder for the
        /// purchased families (no licensed tables): their metadata, the tables it describes, and their data
        /// files; then prints each metadata table's row count in the source and in the target.
        /// </summary>
        public static Result ImportInTurn(CDBProvider oSource, string sFolder, CDBProvider oTarget, ArrayList aFamilies)
        {
            // This installer reads its deployment files from sFolder, and the lock is taken on the
            // target database.
            MDInstaller oInstaller = new MDInstaller(sFolder, null);
            Result oResult = oInstaller.Lock("Example", oTarget);
            if (oResult.IsSuccess)
            {
                DataSet oLicensedTables = new DataSet();
                // The licensed-tables set has the ProductFamily and TableKey columns but no rows,
                // so no table is treated as licensed.
                oLicensedTables.Tables.Add().Columns.AddRange(new[] { new DataColumn("ProductFamily"), new DataColumn("TableKey") });
                oResult = oInstaller.ImportMetaData("", oTarget, aFamilies, new WebStatusInformer(), false, false, oLicensedTables);
                Console.WriteLine("import metadata: " + Converter.ResultToString(oResult));
                if (oResult.IsSuccess)
                {
                    // The cached metadata definitions are cleared between the metadata import and
                    // the alteration step that reads them.
                    oInstaller.ClearCacheOfMetaDataDefinitions();
                    // After the metadata import succeeds, the alteration, the processing and the
                    // data import all run in turn, each adding its result, even when an earlier
                    // one failed.
                    oResult = oInstaller.CreateDBAlterationForProductFamilies(aFamilies, false, oTarget, new WebStatusInformer(), false, false, oLicensedTables);
                    oResult += oInstaller.ProcessAllPendingModifications(oTarget, false, false, new WebStatusInformer());
                    oResult += oInstaller.ImportData(oTarget, aFamilies, new WebStatusInformer(), false);
                }
                // Once the lock was taken, the unlock always runs.
                oResult += oInstaller.UnLock(oTarget);
            }
            // The row counts are printed even when the lock or the import failed, so the two
            // databases can be compared either way.
            foreach (string sTable in new[] { "PRODUCTFAMILY", "DBTABLE", "DBCOLUMN", "DBCONSTRAINT", "DBCOLUMNCONSTRAINTLINK", "DBINDEX", "DBCOLUMNINDEXLINK", "DBCHECKCONSTRAINT", "DBENUMCOLL", "DBENUM", "SYSTEMLICENSE" })
            {
                string sCount = "SELECT COUNT(*) FROM METADATA." + sTable;
                // The same COUNT(*) query runs against both providers; each count is labelled with
                // its provider's Name.
                Console.WriteLine(sTable + ": " + oSource.ExecuteScalarAsInt(sCount) + " rows in " + oSource.Name + ", " + oTarget.ExecuteScalarAsInt(sCount) + " in " + oTarget.Name);
            }
            return oResult;
        }

        /// <summary>
        /// Runs a T-SQL script that lies beside the program (batches separated by GO lines).
        /// </summary>
        public static Result RunScript(CDBProvider oProvider, string sFileName)
        {
            // The script is read from the program's base folder, not the current directory.
            string sScript = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, sFileName));
            Result oResult = Result.Success;
            // With Multiline, ^ and $ match at each line, so a line holding only GO (surrounding
            // whitespace allowed) splits the script and is itself dropped. For example, "CREATE
            // ...\nGO\nINSERT ..." gives two batches. The match is case-sensitive, so a lowercase
            // "go" line does not split.
            foreach (string sBatch in Regex.Split(sScript, @"^\s*GO\s*$", RegexOptions.Multiline))
            {
                // Blank batches are skipped, and after the first failing batch every later batch
                // is skipped too.
                if (sBatch.Trim().Length > 0 && oResult.IsSuccess)
                {
                    oResult += DataServices.ExecSQLNonSelect(oProvider, sBatch, null);
                }
            }
            return oResult;
        }
    }
}
