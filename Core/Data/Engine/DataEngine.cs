using System;
using System.Data;
using System.Data.Common;

namespace Welririx.Core.Data.Engine
{
    /// <summary>
    /// One SQL text handed to a data engine.
    /// </summary>
    public class DBStmtAndAll
    {
        public DBStmtAndAll(string sSql)
        {
            Sql = sSql;
        }

        public string Sql { get; private set; }
    }

    /// <summary>
    /// Loads rows into a DataSet and writes its added and changed rows back through the insert and update commands.
    /// </summary>
    public interface IDataEngine
    {
        CDBProvider Provider { get; }
        IDbCommand InsertCommand { get; set; }
        IDbCommand UpdateCommand { get; set; }
        IDbCommand SelectCommand { get; }
        Result SetSelectCommand(DBStmtAndAll oStatement);
        Result Fill(ref DataSet oDataSet, string sTableName);
        Result ExecuteScalar(DBStmtAndAll oStatement, ref object oValue);
        Result ADONETUpdate(ref DataSet oDataSet, string sTableName, int iBatchSize);
    }

    public class DataFactory
    {
        private static readonly DataFactory m_oInstance = new DataFactory();

        public static DataFactory GetInstance()
        {
            return m_oInstance;
        }

        public Result GetEngine(CDBProvider oProvider, ref IDataEngine oEngine)
        {
            // Never fails; every call gives a new engine with no commands set.
            oEngine = new DataEngine(oProvider);
            return Result.Success;
        }

        private class DataEngine : IDataEngine
        {
            private readonly CDBProvider m_oProvider;
            private IDbCommand m_oSelectCommand;

            public DataEngine(CDBProvider oProvider)
            {
                m_oProvider = oProvider;
            }

            public CDBProvider Provider { get { return m_oProvider; } }

            public IDbCommand InsertCommand { get; set; }

            public IDbCommand UpdateCommand { get; set; }

            public IDbCommand SelectCommand { get { return m_oSelectCommand; } }

            public Result SetSelectCommand(DBStmtAndAll oStatement)
            {
                m_oSelectCommand = m_oProvider.CreateCommand(oStatement.Sql);
                return Result.Success;
            }

            public Result Fill(ref DataSet oDataSet, string sTableName)
            {
                try
                {
                    using (DbDataAdapter oAdapter = m_oProvider.CreateDataAdapter())
                    {
                        // Enlisted again at each Fill, as a transaction may have begun or ended
                        // since SetSelectCommand built the command.
                        m_oProvider.Enlist(m_oSelectCommand);
                        oAdapter.SelectCommand = (DbCommand)m_oSelectCommand;
                        // Fill returns the rows added or refreshed; zero gives NoDataFound.
                        return oAdapter.Fill(oDataSet, sTableName) == 0 ? Result.NoDataFound : Result.Success;
                    }
                }
                catch (Exception ex)
                {
                    return CDBProvider.ToResult(ex);
                }
            }

            public Result ExecuteScalar(DBStmtAndAll oStatement, ref object oValue)
            {
                try
                {
                    using (DbCommand oCommand = m_oProvider.CreateCommand(oStatement.Sql))
                    {
                        // Null when the statement returns no row, which still counts as Success.
                        oValue = oCommand.ExecuteScalar();
                    }
                    return Result.Success;
                }
                catch (Exception ex)
                {
                    return CDBProvider.ToResult(ex);
                }
            }

            public Result ADONETUpdate(ref DataSet oDataSet, string sTableName, int iBatchSize)
            {
                try
                {
                    using (DbDataAdapter oAdapter = m_oProvider.CreateDataAdapter())
                    {
                        // Re-enlisted on every call, so commands built earlier join the
                        // transaction open now. A null command is skipped.
                        m_oProvider.Enlist(InsertCommand);
                        m_oProvider.Enlist(UpdateCommand);
                        oAdapter.InsertCommand = (DbCommand)InsertCommand;
                        oAdapter.UpdateCommand = (DbCommand)UpdateCommand;
                        // Only added and changed rows can be written. A deleted row finds no
                        // DeleteCommand, so Update throws and the error comes back as a Result.
                        // Rows written before a failure keep their accepted state.
                        oAdapter.Update(oDataSet, sTableName);
                    }
                    return Result.Success;
                }
                catch (Exception ex)
                {
                    return CDBProvider.ToResult(ex);
                }
            }
        }
    }
}
