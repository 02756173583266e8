using System;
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
                Console.WriteLine("usage: Example.exe schema | sql <statement>");
                return 2;
            }
            CDBProvider oProvider = new CDBProvider(ConfigurationManager.AppSettings["Database"]);
            Result oResult;
            switch (args[0])
            {
                case "schema":
                    oResult = CreateSchema(oProvider);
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
        /// Runs the product schema (Schema.sql beside the library, batches separated by GO lines).
        /// </summary>
        public static Result CreateSchema(CDBProvider oProvider)
        {
            string sScript = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schema.sql"));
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
