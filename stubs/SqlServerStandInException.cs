// Stand-in for SQL Server running on PostgreSQL: a PostgreSQL error carrying the texts SQL Server's messages hold.
using System;
using System.Data.Common;
using Npgsql;

namespace SqlServerStandIn
{
    /// <summary>
    /// Thrown for every error PostgreSQL reports. A missing table reads as SQL Server's
    /// "Invalid object name 'X'."; key and foreign key violations carry the words the library
    /// looks for; every other message is PostgreSQL's own. SqlState keeps PostgreSQL's code.
    /// </summary>
    public class SqlServerStandInException : DbException
    {
        public string SqlState { get; private set; }

        public SqlServerStandInException(string sMessage, int iNumber, string sSqlState, Exception oInner)
            : base(sMessage, oInner)
        {
            HResult = iNumber;
            SqlState = sSqlState;
        }

        /// <summary>
        /// The exception to throw for a PostgreSQL error, with SQL Server's error number as ErrorCode.
        /// </summary>
        public static SqlServerStandInException From(PostgresException oError)
        {
            string sText = oError.MessageText;
            switch (oError.SqlState)
            {
                case PostgresErrorCodes.UndefinedTable:
                    int iStart = sText.IndexOf('"');
                    int iEnd = sText.LastIndexOf('"');
                    string sName = iEnd > iStart ? sText.Substring(iStart + 1, iEnd - iStart - 1) : sText;
                    return new SqlServerStandInException("Invalid object name '" + sName.ToUpperInvariant() + "'.", 208, oError.SqlState, oError);
                case PostgresErrorCodes.UniqueViolation:
                    return new SqlServerStandInException("Primary or unique key violation: " + sText, 2627, oError.SqlState, oError);
                case PostgresErrorCodes.ForeignKeyViolation:
                    return new SqlServerStandInException("The statement conflicted with COLUMN FOREIGN KEY constraint: " + sText, 547, oError.SqlState, oError);
                case PostgresErrorCodes.DuplicateTable:
                case PostgresErrorCodes.DuplicateSchema:
                case PostgresErrorCodes.DuplicateObject:
                    return new SqlServerStandInException(sText, 2714, oError.SqlState, oError);
                default:
                    return new SqlServerStandInException(sText, 50000, oError.SqlState, oError);
            }
        }
    }
}
