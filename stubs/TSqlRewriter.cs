// Stand-in for SQL Server running on PostgreSQL: rewrites the T-SQL forms the library sends that PostgreSQL cannot run.
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    /// <summary>
    /// Rewrites one command text just before it runs. String literals and comments are set aside
    /// first, so the regexes only see code; the batch is cut at ';' and each statement rewritten.
    /// Only the forms listed in jobs.md are handled; everything else goes through unchanged.
    /// </summary>
    public static class TSqlRewriter
    {
        private const RegexOptions Opts = RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant;
        // A literal set aside: \u0001<index>\u0001.
        private const string Lit = "\u0001\\d+\u0001";
        // The start of a statement: white space and comments.
        private const string Lead = "^((?:\\s|\u0001\\d+\u0001)*)";

        private static readonly Regex m_oRollback = new Regex(@"^\s*ROLLBACK(\s+TRAN(SACTION)?)?\s*;", Opts);
        private static readonly Regex m_oExecString = new Regex(Lead + @"EXEC(UTE)?\s*\(\s*\u0001(\d+)\u0001\s*\)\s*$", Opts);
        private static readonly Regex m_oExecProc = new Regex(Lead + @"(?:EXEC(?:UTE)?\s+([\w.]+)|((?:sp|usp)_\w+))(?:\s+(.*?))?\s*$", Opts);
        private static readonly Regex m_oNamedArg = new Regex(@"^@(\w+)\s*=\s*(.*)$", Opts);
        private static readonly Regex m_oIdentityInsert = new Regex(Lead + @"SET\s+IDENTITY_INSERT\s+([\w.]+)\s+(ON|OFF)\s*$", Opts);
        private static readonly Regex m_oDelete = new Regex(Lead + @"DELETE\s+(?!FROM\b)", Opts);
        private static readonly Regex m_oDropIndex = new Regex(Lead + @"(DROP\s+INDEX\s+)(\w+)\.\w+\.(\w+)\s*$", Opts);
        private static readonly Regex m_oCreateSchema = new Regex(Lead + @"(CREATE\s+SCHEMA\s+\w+)\s+AUTHORIZATION\s+\w+", Opts);
        private static readonly Regex m_oDropDefault = new Regex(Lead + @"(ALTER\s+TABLE\s+(?:\w+\.)*(\w+)\s+)DROP\s+CONSTRAINT\s+(\w+)\s*$", Opts);
        private static readonly Regex m_oAddDefault = new Regex(Lead + @"(ALTER\s+TABLE\s+[\w.]+\s+)ADD\s+CONSTRAINT\s+\w+\s+DEFAULT\s*(.*?)\s+FOR\s+(\w+)\s*$", Opts);
        private static readonly Regex m_oAlterColumn = new Regex(Lead + @"(ALTER\s+TABLE\s+[\w.]+\s+)ALTER\s+COLUMN\s+(\w+)\s+(.*?)\s*(NOT\s+NULL|NULL)?\s*$", Opts);
        private static readonly Regex m_oDdl = new Regex(Lead + @"(CREATE\s+TABLE|ALTER\s+TABLE)\b", Opts);
        private static readonly Regex m_oIdentity = new Regex(@"\bIDENTITY\s*\(\s*(-?\d+)\s*,\s*(-?\d+)\s*\)", Opts);
        private static readonly Regex m_oNVarCharMax = new Regex(@"(?<=\w\s+)NVARCHAR\s*\(\s*MAX\s*\)", Opts);
        private static readonly Regex m_oNVarChar = new Regex(@"(?<=\w\s+)NVARCHAR\b", Opts);
        private static readonly Regex m_oImage = new Regex(@"(?<=\w\s+)IMAGE\b", Opts);
        private static readonly Regex m_oDateTime = new Regex(@"(?<=\w\s+)DATETIME\b", Opts);
        private static readonly Regex m_oBrackets = new Regex(@"\[([^\[\]]+)\]", Opts);
        private static readonly Regex m_oNoLock = new Regex(@"\s+WITH\s*\(\s*NOLOCK\s*\)", Opts);
        private static readonly Regex m_oPlusBefore = new Regex(@"\s*\+\s*(?=" + Lit + ")", Opts);
        private static readonly Regex m_oPlusAfter = new Regex(@"(?<=" + Lit + @")\s*\+\s*", Opts);
        private static readonly Regex m_oNumberAnd = new Regex(@"\b(\d+)(AND|OR)\b", Opts);
        private static readonly Regex m_oLike = new Regex(@"\bLIKE\b", Opts);

        /// <summary>
        /// True when the text starts with "Rollback;": the caller rolls back its open transaction
        /// and runs the rest outside a transaction. sRest is the text after the separator.
        /// </summary>
        public static bool StartsWithRollback(string sSql, out string sRest)
        {
            Match oMatch = m_oRollback.Match(sSql);
            sRest = oMatch.Success ? sSql.Substring(oMatch.Length) : sSql;
            return oMatch.Success;
        }

        public static string Rewrite(string sSql)
        {
            List<string> aLiterals = new List<string>();
            string sCode = SetLiteralsAside(sSql, aLiterals);
            // Statements are told apart only by ';', and the Lead-anchored patterns match only at
            // the start of each piece, so a statement that follows another without a semicolon,
            // which SQL Server accepts, is not rewritten here.
            string[] aStatements = sCode.Split(';');
            for (int i = 0; i < aStatements.Length; i++)
            {
                aStatements[i] = RewriteStatement(aStatements[i], aLiterals);
            }
            return string.Join(";", aStatements);
        }

        private static string RewriteStatement(string sStmt, List<string> aLiterals)
        {
            // EXEC ('CREATE SCHEMA [X] AUTHORIZATION db_owner'): run the string itself.
            Match oMatch = m_oExecString.Match(sStmt);
            if (oMatch.Success)
            {
                string sInner = aLiterals[int.Parse(oMatch.Groups[3].Value)];
                return Rewrite(sInner.Substring(1, sInner.Length - 2).Replace("''", "'"));
            }

            // EXEC proc args and bare sp_helpindex '...': the procedures are set-returning functions.
            oMatch = m_oExecProc.Match(sStmt);
            if (oMatch.Success)
            {
                string sProc = oMatch.Groups[2].Success ? oMatch.Groups[2].Value : oMatch.Groups[3].Value;
                sStmt = oMatch.Groups[1].Value + "SELECT * FROM " + sProc + "(" + ProcArguments(oMatch.Groups[4].Value) + ")";
                return PutLiteralsBack(sStmt, aLiterals);
            }

            oMatch = m_oIdentityInsert.Match(sStmt);
            if (oMatch.Success)
            {
                // ON and OFF both become the same call, with only the table name passed, whereas
                // SQL Server accepts explicit identity values only while the setting is ON.
                return PutLiteralsBack(oMatch.Groups[1].Value, aLiterals) + "CALL sqlserver_identity_sync('" + oMatch.Groups[2].Value + "')";
            }

            sStmt = m_oBrackets.Replace(sStmt, "$1");
            sStmt = m_oNoLock.Replace(sStmt, "");
            sStmt = m_oPlusBefore.Replace(sStmt, " || ");
            sStmt = m_oPlusAfter.Replace(sStmt, " || ");
            sStmt = m_oNumberAnd.Replace(sStmt, "$1 $2");
            // LIKE always becomes ILIKE, so matching here ignores case for every column, whereas
            // on SQL Server that depends on the column's collation.
            sStmt = m_oLike.Replace(sStmt, "ILIKE");
            sStmt = m_oDelete.Replace(sStmt, "$1DELETE FROM ");
            sStmt = m_oDropIndex.Replace(sStmt, "$1$2$3.$4");
            sStmt = m_oCreateSchema.Replace(sStmt, "$1$2");

            if (m_oDdl.IsMatch(sStmt))
            {
                sStmt = m_oIdentity.Replace(sStmt, "GENERATED BY DEFAULT AS IDENTITY (START WITH $1 INCREMENT BY $2)");
                sStmt = m_oNVarCharMax.Replace(sStmt, "TEXT");
                sStmt = m_oNVarChar.Replace(sStmt, "VARCHAR");
                sStmt = m_oImage.Replace(sStmt, "BYTEA");
                // DATETIME becomes TIMESTAMP(3), which keeps whole milliseconds, whereas SQL
                // Server's DATETIME rounds to steps of .000, .003 and .007 seconds.
                sStmt = m_oDateTime.Replace(sStmt, "TIMESTAMP(3)");
                sStmt = m_oAlterColumn.Replace(sStmt, AlterColumn);
                sStmt = m_oDropDefault.Replace(sStmt, DropDefault);
                // The constraint's name is thrown away and PostgreSQL gets only a column default,
                // whereas SQL Server keeps a named default constraint that a later DROP CONSTRAINT
                // removes by that name.
                sStmt = m_oAddDefault.Replace(sStmt, "$1$2ALTER COLUMN $4 SET DEFAULT $3");
            }
            return PutLiteralsBack(sStmt, aLiterals);
        }

        /// <summary>
        /// 'T','O' stay positional; @name = 'v' becomes name => 'v'; a bare word becomes a literal.
        /// </summary>
        private static string ProcArguments(string sArgs)
        {
            if (sArgs.Trim().Length == 0)
            {
                return "";
            }
            string[] aArgs = sArgs.Split(',');
            for (int i = 0; i < aArgs.Length; i++)
            {
                string sArg = aArgs[i].Trim();
                string sName = null;
                Match oMatch = m_oNamedArg.Match(sArg);
                if (oMatch.Success)
                {
                    sName = oMatch.Groups[1].Value.ToLowerInvariant();
                    sArg = oMatch.Groups[2].Value.Trim();
                }
                if (Regex.IsMatch(sArg, @"^[A-Za-z_][\w.]*$") && !sArg.Equals("NULL", System.StringComparison.OrdinalIgnoreCase))
                {
                    sArg = "'" + sArg + "'";
                }
                aArgs[i] = sName == null ? sArg : sName + " => " + sArg;
            }
            return string.Join(", ", aArgs);
        }

        // The default names sys.default_constraints shows are DF_<TABLE>_<COLUMN>.
        private static string DropDefault(Match oMatch)
        {
            string sPrefix = "DF_" + oMatch.Groups[3].Value + "_";
            string sName = oMatch.Groups[4].Value;
            // Only a name of the form DF_<table>_<column> becomes DROP DEFAULT; SQL Server drops a
            // default constraint whatever its name, but here any other name passes through
            // unchanged as DROP CONSTRAINT.
            if (!sName.StartsWith(sPrefix, System.StringComparison.OrdinalIgnoreCase) || sName.Length == sPrefix.Length)
            {
                return oMatch.Value;
            }
            return oMatch.Groups[1].Value + oMatch.Groups[2].Value + "ALTER COLUMN " + sName.Substring(sPrefix.Length) + " DROP DEFAULT";
        }

        // ALTER COLUMN c type [NOT] NULL; without NULL or NOT NULL the column allows NULL, as on SQL Server.
        private static string AlterColumn(Match oMatch)
        {
            string sColumn = oMatch.Groups[3].Value;
            string sType = oMatch.Groups[4].Value;
            bool bNotNull = oMatch.Groups[5].Value.ToUpperInvariant().StartsWith("NOT");
            return oMatch.Groups[1].Value + oMatch.Groups[2].Value + "ALTER COLUMN " + sColumn + " TYPE " + sType + " USING " + sColumn + "::" + sType +
                ", ALTER COLUMN " + sColumn + (bNotNull ? " SET NOT NULL" : " DROP NOT NULL");
        }

        /// <summary>
        /// Replaces each '...' literal and each comment by \u0001index\u0001 and keeps it in aLiterals.
        /// </summary>
        private static string SetLiteralsAside(string sSql, List<string> aLiterals)
        {
            StringBuilder oCode = new StringBuilder(sSql.Length);
            int i = 0;
            while (i < sSql.Length)
            {
                int iEnd = -1;
                if (sSql[i] == '\'')
                {
                    iEnd = i + 1;
                    while (iEnd < sSql.Length && (sSql[iEnd] != '\'' || (iEnd + 1 < sSql.Length && sSql[iEnd + 1] == '\'')))
                    {
                        iEnd += sSql[iEnd] == '\'' ? 2 : 1;
                    }
                    iEnd = System.Math.Min(iEnd + 1, sSql.Length);
                }
                else if (sSql[i] == '-' && i + 1 < sSql.Length && sSql[i + 1] == '-')
                {
                    iEnd = sSql.IndexOf('\n', i);
                    iEnd = iEnd < 0 ? sSql.Length : iEnd;
                }
                else if (sSql[i] == '/' && i + 1 < sSql.Length && sSql[i + 1] == '*')
                {
                    iEnd = sSql.IndexOf("*/", i + 2);
                    iEnd = iEnd < 0 ? sSql.Length : iEnd + 2;
                }
                if (iEnd < 0)
                {
                    oCode.Append(sSql[i]);
                    i++;
                }
                else
                {
                    oCode.Append('\u0001').Append(aLiterals.Count).Append('\u0001');
                    aLiterals.Add(sSql.Substring(i, iEnd - i));
                    i = iEnd;
                }
            }
            return oCode.ToString();
        }

        private static string PutLiteralsBack(string sCode, List<string> aLiterals)
        {
            return Regex.Replace(sCode, Lit, m => aLiterals[int.Parse(m.Value.Trim('\u0001'))]);
        }
    }
}
