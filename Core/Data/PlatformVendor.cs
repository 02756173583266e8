namespace Welririx.Core.Data
{
    /// <summary>
    /// The database platform a provider talks to. Every SQL Server name is one value; anything else is Oracle.
    /// </summary>
    public enum PlatformVendor
    {
        SQLServer = 0,
        MsSQL = SQLServer,
        SqlServer = SQLServer,
        SQL_Server = SQLServer,
        Sql = SQLServer,
        Microsoft = SQLServer,
        Microsoft_SQLServer = SQLServer,
        Oracle = 1
    }

    /// <summary>
    /// The ADO.NET provider family behind a CDBProvider.
    /// </summary>
    public enum ProviderType
    {
        SqlServer = 0,
        MSSQL = SqlServer,
        Oracle = 1,
        OracleODBC = 2,
        OracleODPManaged = 3
    }
}
