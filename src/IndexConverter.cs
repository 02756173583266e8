using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using Welririx.Core.Data;
using Welririx.Core;

namespace Welririx.MetaData
{
    /// <summary>
    /// This class is designed to compare metadata and the actual structure of indices
    /// on the database.
    /// </summary>
    public class IndexConverter
	{
		#region 'Properties and Data Members'

		#region 'Data Members'

		private CDBProvider m_oProvider;
        private DBIndexProperties m_oDBDefinedIndexes;

		#endregion 'Data Members'

		#region 'Constructors and Destructors'
		/// <summary>
		/// Creates a converter that works against the given database provider.
		/// </summary>
		/// <param name="oProvider">The database provider.</param>
		public IndexConverter(CDBProvider oProvider)
		{
			m_oProvider = oProvider;
        }
		#endregion 'Constructors and Destructors'

		#endregion 'Properties and Data Members'


		#region 'Methodss'
		/// <summary>
		/// This method creates commands for all of the indexes
		/// </summary>
		/// <param name="sCreateIndexStmts"></param>
		/// <returns></returns>
		public Result AddIndexCommands(
			string sCreateIndexStmts,
            StringCollection oColumnsChanging,
			bool bNewTable, List<string> forceDroppedIndexes)
		{
			Result mBestResult = Result.Success;
			string sDatabaseOwner = null;
			string sObjectName = null;
            string sIndexName = null;
            string asColumnsCommaSeparated = null;

            bool bAreColumnsUpdating = false;

            StringCollection oIndexesCreated = new StringCollection();
 
            m_oDBDefinedIndexes = null;
			// Statements are split on ';'. Blank pieces, including the one after a trailing ';',
			// are skipped.
			string[] asIndexCreates = sCreateIndexStmts.Split(new char[]{';'});

			foreach (string sCreateIndex in asIndexCreates)
			{
				if (sCreateIndex.Trim().Length > 0)
				{
					// Owner and object name are overwritten by each statement. After the loop they
					// hold the values from the last parsed statement.
					mBestResult = StaticHelpers.GetNameOwnerAndTableFromCreateIndexStmt(
						m_oProvider, sCreateIndex, out sDatabaseOwner, out sObjectName, out sIndexName, out asColumnsCommaSeparated);
                    if (mBestResult.IsSuccess)
                    {
                        oIndexesCreated.Add(sIndexName);
                    }
                    bAreColumnsUpdating = false;
                    if ( mBestResult.IsSuccess && !bNewTable && oColumnsChanging != null)
                    {
                        string [] asColumnsInIndex = asColumnsCommaSeparated.Split(new char[] {','});
                        foreach( string sColumnName in asColumnsInIndex)
                        {
                            if (oColumnsChanging.Contains(sColumnName))
                            {
                                bAreColumnsUpdating = true;
                                break;
                            }
                        }
                    }

                    bool forceDrop = false;

                    // The database index list is loaded for the first statement. On Oracle it is
                    // loaded again for each statement, so the forceDrop check sees every index name.
                    if (mBestResult.IsSuccess && !bNewTable && (m_oDBDefinedIndexes == null || m_oProvider.PlatformVendor == PlatformVendor.Oracle))
                    {
                        mBestResult = PopulateDBIndexList(sDatabaseOwner, sObjectName, sIndexName, out forceDrop);
                    }
                    if ( mBestResult.IsSuccess )
                    {
                        // This is the optimal situation...
                        // if the index exists AND
                        // if the columns are the same (or the columns are not changing AND the index exists)...
                        if ( !forceDrop && !bNewTable && !bAreColumnsUpdating && 
                            m_oDBDefinedIndexes.IndexIsCorrectOnDB(sIndexName, asColumnsCommaSeparated))
                        {
                            // If we decided to force a drop... then go ahead.
                            if(forceDroppedIndexes != null && forceDroppedIndexes.Contains(sIndexName))
                            {
                                mBestResult = StaticHelpers.AddCommand(sDatabaseOwner, sObjectName, "A", sCreateIndex, PendingModOrder.CreateIndex, m_oProvider);
                                if (mBestResult.HasFailed)
                                {
                                    break;
                                }
                            }
                            //Otherwise skip adding this
                            continue;
                        }
                        // Index is on the database, but not correctly.  We need to drop the index...
                        else if ( forceDrop || (!bNewTable && m_oDBDefinedIndexes.IndexIsOnTheDatabase(sIndexName)) )
                        {
                            // Oracle takes DROP INDEX owner.index, while SQL Server takes DROP
                            // INDEX owner.table.index.
                            if (m_oProvider.PlatformVendor == PlatformVendor.Oracle)
                            {
                                mBestResult = StaticHelpers.AddCommand(sDatabaseOwner, sObjectName, "D",
                                    "DROP INDEX " + sDatabaseOwner + "." + sIndexName, PendingModOrder.DropIndex, m_oProvider);
                            }
                            else
                            {
                                mBestResult = StaticHelpers.AddCommand(sDatabaseOwner, sObjectName, "D",
                                    "DROP INDEX " + sDatabaseOwner + "." + sObjectName + "." + sIndexName, PendingModOrder.DropIndex, m_oProvider);
                            }
                        }
                        // The create is queued after any drop. The drop and create orders also
                        // keep drops first when the commands run.
                        if (mBestResult.IsSuccess)
                        {
                            mBestResult = StaticHelpers.AddCommand(sDatabaseOwner, sObjectName, "A", sCreateIndex, PendingModOrder.CreateIndex, m_oProvider);
                        }
					}
				}
				if (mBestResult.HasFailed)
				{
					break;
				}
            }
            // Now loop through the rest of the shit.
            if (mBestResult.IsSuccess && m_oDBDefinedIndexes != null)
            {
                // Only indexes that are missing from metadata and touch a changing column are
                // dropped. Each drop is preceded by a "W" warning command.
                StringCollection oIndexNames = m_oDBDefinedIndexes.GetIndexes(oIndexesCreated, oColumnsChanging);
                foreach (string sExtraIndex in oIndexNames)
                {
                    mBestResult = StaticHelpers.AddCommand(sDatabaseOwner, sObjectName, "W",
                        "WARNING: THE FOLLOWING STATEMENT IS NOT DEFINED BY METADATA AND CANNOT BE RECREATED.", PendingModOrder.CreateIndex, m_oProvider);

                    if (mBestResult.HasFailed)
                    {
                        break;
                    }
                    if (m_oProvider.PlatformVendor == PlatformVendor.Oracle)
                    {
                        mBestResult = StaticHelpers.AddCommand(sDatabaseOwner, sObjectName, "D",
                            "DROP INDEX " + sDatabaseOwner + "." + sExtraIndex, PendingModOrder.DropIndex, m_oProvider);
                    }
                    else
                    {
                        mBestResult = StaticHelpers.AddCommand(sDatabaseOwner, sObjectName, "D",
                            "DROP INDEX " + sDatabaseOwner + "." + sObjectName + "." + sExtraIndex, PendingModOrder.DropIndex, m_oProvider);
                    }
                    if (mBestResult.HasFailed)
                    {
                        break;
                    }
                }
            }
			return mBestResult;
		}

        private Result PopulateDBIndexList(string sOwner, string sTableName, string sSpecificIndex, out bool forceDrop)
        {
            Result result = Result.Success;
            forceDrop = false;

            DataSet oSet = null;
            m_oDBDefinedIndexes = new DBIndexProperties();

            if (m_oProvider.PlatformVendor == PlatformVendor.SqlServer)
            {
                // Single quotes are doubled so owner or table names containing quotes stay inside
                // the literal.
                result = StaticHelpers.ExecuteAQuery(
                    "sp_helpindex '" + EscapeLiteral(sOwner + "." + sTableName) + "'",
                    m_oProvider, out oSet, false);

                if (result.IsSuccess)
                {
                    // With no rows, the list stays empty and every metadata index is treated as
                    // new.
                    if (!result.IsNoDataFound)
                    {
                        foreach (DataRow row in oSet.Tables[0].Rows)
                        {
                            m_oDBDefinedIndexes.AddIndexFromSqlServer(
                                row["index_name"].ToString(),
                                row["index_description"].ToString(),
                                row["index_keys"].ToString());
                        }
                    }
                }
                else
                {
                    oSet = null;
                }
            }
            else
            {
                // Find out if the index is on a different table so we know if to drop it.
                result = StaticHelpers.ExecuteAQuery(
                    "SELECT TABLE_NAME FROM ALL_INDEXES WHERE " +
                    "INDEX_NAME = '" + EscapeLiteral(sSpecificIndex) + "' AND " +
                    "TABLE_OWNER = '" + EscapeLiteral(sOwner) + "'",
                    m_oProvider, out oSet, false);
                // If an index with this name belongs to a different table of the same owner,
                // forceDrop is set so the create does not clash with it.
                if (result.IsSuccess && !result.IsNoDataFound)
                {
                    foreach (DataRow row in oSet.Tables[0].Rows)
                    {
                        if (row["TABLE_NAME"].ToString() != sTableName)
                        {
                            forceDrop = true;
                        }
                    }
                }
                // The ordering by index name and then position lets rows be grouped into one index
                // each, with columns in key order.
                result = StaticHelpers.ExecuteAQuery(
                    "SELECT INDEX_NAME, COLUMN_NAME, COLUMN_POSITION, TABLE_NAME FROM ALL_IND_COLUMNS WHERE " +
                    "TABLE_NAME = '" + EscapeLiteral(sTableName) + "' AND " +
                    "TABLE_OWNER = '" + EscapeLiteral(sOwner) + "' ORDER BY INDEX_NAME, COLUMN_POSITION",
                    m_oProvider, out oSet, false);
                if (result.IsSuccess)
                {
                    if (!result.IsNoDataFound)
                    {
                        string sIndexName = "";
                        ArrayList aCols = new ArrayList(0);
                        foreach (DataRow row in oSet.Tables[0].Rows)
                        {
                            string sNewIndexName = row["INDEX_NAME"].ToString();
                            if (sIndexName.CompareTo(sNewIndexName) != 0)
                            {
                                // This is to avoid the first bullshit.
                                if (sIndexName.Length > 0)
                                {
                                    m_oDBDefinedIndexes.AddIndexFromOracle(sIndexName, aCols);

                                }
                                sIndexName = sNewIndexName;
                                aCols.Clear();
                            }
                            aCols.Add(row["COLUMN_NAME"].ToString());
                        }
                        // The last group has no following name change to flush it, so it is added
                        // here.
                        if (sIndexName.Length > 0)
                        {
                            m_oDBDefinedIndexes.AddIndexFromOracle(sIndexName, aCols);
                        }
                    }
                }
                else
                {
                    oSet = null;
                }
            }
            return result;
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a SQL string literal.
        /// </summary>
        private static string EscapeLiteral(string sValue)
        {
            return sValue == null ? null : sValue.Replace("'", "''");
        }

		#endregion 'Methodss'


        #region DBIndexProperties

        /// <summary>
        /// This is an in-memory representation of the indices on a database table.
        /// </summary>
        public class DBIndexProperties
        {
            private ArrayList m_oIndexes;

            /// <summary>
            /// Create the baby...
            /// </summary>
            public DBIndexProperties()
            {
                m_oIndexes = new ArrayList(0);
            }
            /// <summary>
            /// Adds an index to the DB Properties from SQL Server.
            /// </summary>
            /// <param name="sIndexName"></param>
            /// <param name="sSqlServerDesc"></param>
            /// <param name="sColumnsCommaSeparated"></param>
            public void AddIndexFromSqlServer(string sIndexName, string sSqlServerDesc, string sColumnsCommaSeparated)
            {
                // Ignore primary keys and unique keys; their indexes go with their constraints...
                if (sSqlServerDesc.IndexOf("primary key") == -1 && sSqlServerDesc.IndexOf("unique key") == -1)
                {
                    DBIndexProperty props = new DBIndexProperty(sIndexName, sColumnsCommaSeparated);
                    this.m_oIndexes.Add(props);
                }
            }
            /// <summary>
            /// Adds an index to the DBProperties from Oracle.
            /// </summary>
            /// <param name="sIndexName"></param>
            /// <param name="aColumns"></param>
            public void AddIndexFromOracle(string sIndexName, ArrayList aColumns)
            {
                // Ignore all the system indexes

                if (!sIndexName.StartsWith("SYS_"))
                {
                    DBIndexProperty props = new DBIndexProperty(sIndexName, aColumns);
                    this.m_oIndexes.Add(props);
                }
            }
            /// <summary>
            /// Checks to see if the index name (sIndexName) is on the database.
            /// </summary>
            /// <param name="sIndexName"></param>
            /// <returns></returns>
            public bool IndexIsOnTheDatabase(string sIndexName)
            {
                bool bIsThere = false;
                foreach (DBIndexProperty oProps in this.m_oIndexes)
                {
                    if (oProps.NameMatches(sIndexName))
                    {
                        bIsThere = true;
                        break;
                    }
                }
                return bIsThere;
            }
            /// <summary>
            /// Checks to make sure that the SQL server/oracle index SHOULD get dropped.
            /// 
            /// We do this by cross referencing it against meta data indices.  If it is in 
            /// a product family, we don't want to drop it.
            /// </summary>
            /// <param name="sIndexName"></param>
            /// <returns></returns>
            public bool IndexIsCorrectOnDB(string sIndexName, string sColumnsCommaSeparated)
            {
                // The first index with a matching name decides the answer. An unknown name yields
                // false.
                bool bIsCorrect = false;
                foreach (DBIndexProperty oProps in this.m_oIndexes)
                {
                    if (oProps.NameMatches(sIndexName))
                    {
                        if (oProps.ColumnsMatch(sColumnsCommaSeparated))
                        {
                            bIsCorrect = true;
                            break;
                        }
                        else
                        {
                            bIsCorrect = false;
                            break;
                        }
                    }
                }
                return bIsCorrect;
            }

            /// <summary>
            /// This class returns a list of index names that we should fucking drop based on stupid bullshit.
            /// </summary>
            /// <param name="oColumnsReferenced">Columns that were referenced on the table, used to filter</param>
            /// <returns></returns>
            public StringCollection GetIndexes(StringCollection oMDIndexNames, StringCollection oColumnsReferenced)
            {
                StringCollection sIndexesToDrop = new StringCollection();
                foreach (DBIndexProperty props in this.m_oIndexes)
                {
                    // A null column list means nothing is returned, because
                    // ContainsOneOrMoreColumns is false for null.
                    if (!oMDIndexNames.Contains(props.Name) && props.ContainsOneOrMoreColumns(oColumnsReferenced))
						sIndexesToDrop.Add(props.Name);
                }
                return sIndexesToDrop;
            }

            /// <summary>
            /// This represents an in-memory piece of metadata that represents a database index.
            /// </summary>
            private class DBIndexProperty
            {
                private string m_sName;
                private string m_sColumns;
                /// <summary>
                /// The Name of the Property
                /// </summary>
                public string Name
                {
                    get
                    {
                        return this.m_sName;
                    }
                }
                /// <summary>
                /// Indicates that the index is cool with what is on the database, and does not need to be removed.
                /// </summary>
                /// <param name="sColumnsToCompareInCommaSeparatedList"></param>
                /// <returns></returns>
                public bool ColumnsMatch(string sColumnsToCompareInCommaSeparatedList)
                {
                    // Spaces are removed and case is ignored, but column order matters. For
                    // example, "A, b" matches "a,B" but not "B,A".
                    if (m_sColumns.Replace(" ","").ToUpper().CompareTo(
                        sColumnsToCompareInCommaSeparatedList.Replace(" ", "").ToUpper()) == 0)
                    {
                        return true;
                    }
                    return false;
                }
                /// <summary>
                /// Indicates if the name of this index matches the SQL server/Oracle index.
                /// </summary>
                /// <param name="sIndexName"></param>
                /// <returns></returns>
                public bool NameMatches(string sIndexName)
                {
                    // Only the stored name is upper-cased, so sIndexName must already be upper
                    // case to match. For example, "ix_a" stored matches "IX_A" but not "ix_a".
                    if (this.m_sName.ToUpper().CompareTo(sIndexName) == 0)
                        return true;
                    return false;
                }
                /// <summary>
                /// The constructor.
                /// </summary>
                /// <param name="sName">The name of the index</param>
                /// <param name="sColumnsCommaSeparated">the index's properties</param>
                public DBIndexProperty(string sName, string sColumnsCommaSeparated)
                {
                    this.m_sName = sName;
                    // Spaces are stripped on storage, so "A, B" is kept as "A,B".
                    this.m_sColumns = sColumnsCommaSeparated.Replace(" ","");

                }
                /// <summary>
                /// The constructor with an array list of columns... for flabbing
                /// </summary>
                /// <param name="sName"></param>
                /// <param name="aArrayListOfColumns"></param>
                public DBIndexProperty(string sName, ArrayList aArrayListOfColumns)
                {
                    this.m_sName = sName;
                    // Columns are joined in list order, so ["A","B"] becomes "A,B", the same form
                    // SQL Server produces.
                    foreach (string sColumn in aArrayListOfColumns)
                    {
                        if (m_sColumns == null)
                        {
                            m_sColumns = sColumn;
                        }
                        else
                        {
                            m_sColumns = m_sColumns + "," + sColumn;
                        }
                    }
                }

                public bool ContainsOneOrMoreColumns(StringCollection oColumnNames)
                {
                    if (oColumnNames == null)
                        return false;
                    // Names are compared exactly and case-sensitively against the changing-column
                    // list.
                    string[] oColumns = m_sColumns.Split(new char[]{','});
                    foreach( string s in oColumns )
                    {
                        if (oColumnNames.Contains(s))
                            return true;
                    }
                    return false;
                }
            }
        }
        #endregion DBIndexProperties
    }
}
