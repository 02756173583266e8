using System;
using System.Data;
using System.Data.Common;

namespace Welririx.Core.Data
{
    /// <summary>
    /// Runs statements on a provider, inside the provider's open transaction if it has one.
    /// </summary>
    public class DataSource
    {
        private CDBProvider m_oProvider;

        public DataSource()
        {
        }

        public Result Init(object oContext, CDBProvider oProvider)
        {
            m_oProvider = oProvider;
            // Gives 6001 for a null provider.
            return oProvider == null ? new Result(6001, ResultSeverity.Error, "No database provider given") : Result.Success;
        }

        public Result ExecSQL(string sSql)
        {
            return ExecSQL(sSql, (DBParameterCollection)null);
        }

        public Result ExecSQL(string sSql, DBParameterCollection oParams)
        {
            try
            {
                using (DbCommand oCommand = CreateCommand(sSql, oParams))
                {
                    // Success whatever the number of rows affected, zero included.
                    oCommand.ExecuteNonQuery();
                }
                return Result.Success;
            }
            catch (Exception ex)
            {
                return CDBProvider.ToResult(ex);
            }
        }

        /// <summary>
        /// Fills the DataSet's first table with what the statement selects; NoDataFound when it selects no row.
        /// </summary>
        public Result ExecSQL(string sSql, ref DataSet oDataSet)
        {
            return ExecSQL(sSql, null, ref oDataSet);
        }

        internal Result ExecSQL(string sSql, DBParameterCollection oParams, ref DataSet oDataSet)
        {
            try
            {
                if (oDataSet == null)
                {
                    // A DataSet passed in is filled in place, its rows added to the default table
                    // beside any already there. Pass null for a fresh set.
                    oDataSet = new DataSet();
                }
                using (DbCommand oCommand = CreateCommand(sSql, oParams))
                using (DbDataAdapter oAdapter = m_oProvider.CreateDataAdapter())
                {
                    oAdapter.SelectCommand = oCommand;
                    oAdapter.Fill(oDataSet);
                }
                // Only the first table is checked. A statement returning several result sets is
                // NoDataFound when the first one is empty.
                return oDataSet.Tables.Count == 0 || oDataSet.Tables[0].Rows.Count == 0 ? Result.NoDataFound : Result.Success;
            }
            catch (Exception ex)
            {
                return CDBProvider.ToResult(ex);
            }
        }

        private DbCommand CreateCommand(string sSql, DBParameterCollection oParams)
        {
            DbCommand oCommand = m_oProvider.CreateCommand(sSql);
            if (oParams != null)
            {
                foreach (DBParameter oParam in oParams)
                {
                    DbParameter oParameter = m_oProvider.CreateParameter(oParam.Name, oParam.Type, null, DataRowVersion.Current);
                    // A null Value becomes DBNull.Value, since a parameter left at null counts as
                    // not supplied.
                    oParameter.Value = oParam.Value ?? DBNull.Value;
                    oCommand.Parameters.Add(oParameter);
                }
            }
            return oCommand;
        }
    }

    /// <summary>
    /// One-call forms of DataSource.
    /// </summary>
    public static class DataServices
    {
        public static Result ExecSQL(CDBProvider oProvider, string sSql, DBParameterCollection oParams, out DataSet oDataSet)
        {
            // A fresh DataSet on every call; it stays null when Init fails.
            oDataSet = null;
            DataSource oDataSource = new DataSource();
            Result oResult = oDataSource.Init(null, oProvider);
            return oResult.IsSuccess ? oDataSource.ExecSQL(sSql, oParams, ref oDataSet) : oResult;
        }

        public static Result ExecSQLNonSelect(CDBProvider oProvider, string sSql, DBParameterCollection oParams)
        {
            DataSource oDataSource = new DataSource();
            Result oResult = oDataSource.Init(null, oProvider);
            return oResult.IsSuccess ? oDataSource.ExecSQL(sSql, oParams) : oResult;
        }
    }
}
