using System;
using System.Collections;
using System.Collections.Specialized;
using System.Configuration;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using Welririx.Core;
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
            if (args.Length == 0)
            {
                Console.WriteLine("usage: Example.exe schema | sample | sql <statement> | tables <family> | validate | export <folder> [encrypt] | licensing <folder> [encrypt]");
                return 2;
            }
            CDBProvider oProvider = new CDBProvider(ConfigurationManager.AppSettings["Database"]);
            Result oResult;
            switch (args[0])
            {
                case "schema":
                    oResult = RunScript(oProvider, "Schema.sql");
                    break;
                case "sample":
                    oResult = RunScript(oProvider, "SampleMetadata.sql");
                    break;
                case "tables":
                    oResult = PrintTables(oProvider, args[1]);
                    break;
                case "validate":
                    oResult = StaticHelpers.PreCodeGenAndExportValidation(oProvider, null, 0);
                    break;
                case "export":
                    // The folder is made absolute: Mono maps the code's \ separators only in rooted paths.
                    string sMessage;
                    oResult = new MetaDataExporter().CreateDeploymentFiles(Path.GetFullPath(args[1]), oProvider, args.Length > 2 && args[2] == "encrypt", out sMessage, false, null);
                    Console.WriteLine(sMessage.Replace("<br>", "\n"));
                    break;
                case "licensing":
                    oResult = new MetaDataExporter().WriteOutLicensingFiles(Path.GetFullPath(args[1]), oProvider, args.Length > 2 && args[2] == "encrypt");
                    break;
                case "sql":
                    oResult = StaticHelpers.ExecuteANonQuery(args[1], oProvider);
                    DataSet oLog;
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
            return oResult.IsSuccess ? 0 : 1;
        }

        /// <summary>
        /// Prints a family's tables in dependency order, each with its SQL Server CREATE TABLE and index text.
        /// </summary>
        public static Result PrintTables(CDBProvider oProvider, string sFamily)
        {
            CDBStmtGen oStmtGen = new CDBStmtGen();
            Result oResult = oStmtGen.Init(oProvider);
            ArrayList aTableKeys, aCircularTableKeys;
            oResult += oStmtGen.GetTablesInOrderByProdFamilyName(new StringCollection { sFamily }, oProvider, out aTableKeys, out aCircularTableKeys, true, false, false);
            for (int i = 0; oResult.IsSuccess && i < aTableKeys.Count; i++)
            {
                string sCreate, sInsertNullRec, sUpdateNullRec, sIndexes;
                oResult += oStmtGen.MakeCreateTableStmt((int)aTableKeys[i], PlatformVendor.SQLServer, out sCreate, out sInsertNullRec, out sUpdateNullRec);
                oResult += oStmtGen.MakeIndexStmts((int)aTableKeys[i], PlatformVendor.SQLServer, out sIndexes);
                Console.WriteLine(sCreate + "\r\n" + sIndexes + "\r\n" + sInsertNullRec + "\r\n");
            }
            return oResult;
        }

        /// <summary>
        /// Runs a T-SQL script that lies beside the program (batches separated by GO lines).
        /// </summary>
        public static Result RunScript(CDBProvider oProvider, string sFileName)
        {
            string sScript = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, sFileName));
            Result oResult = Result.Success;
            foreach (string sBatch in Regex.Split(sScript, @"^\s*GO\s*$", RegexOptions.Multiline))
            {
                if (sBatch.Trim().Length > 0 && oResult.IsSuccess)
                {
                    oResult += DataServices.ExecSQLNonSelect(oProvider, sBatch, null);
                }
            }
            return oResult;
        }
    }
}
