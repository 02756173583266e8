using System;
using System.Data;
using System.Collections;
using System.Collections.Specialized;
using Welririx.Core.Data;
using Welririx.Core;

namespace Welririx.MetaData
{
    /// <summary>
    /// Holds the unique constraints, and on Oracle the unique indexes, found in the database,
    /// together with the unique columns from the create-table statement, and builds the statements
    /// to drop the former and add the latter.
    /// </summary>
    public class MDUniqueConstraintDef
    {
        #region Private Member Fields
        private ArrayList m_oDBUniqueConstraintColumnNames;
        private ArrayList m_oDBUniqueConstraintNames;
        private ArrayList m_oDBUniqueIndexNames;
        private ArrayList m_oDBUniqueIndexColumnNames;
        private ArrayList m_oMDColumnNames;
        private ArrayList m_oMDColumnTypes;
        /// <summary>
        /// Oracle identifier length limit that index names are cut to.
        /// </summary>
        private const int MaxOracleNameLength = 30;
        #endregion // Private Member Fields

        #region Public Properties

        public ArrayList UniqueIndexNames
        {
            get
            {
                return m_oDBUniqueIndexNames;
            }
        }

        #endregion Public Properties

		public MDUniqueConstraintDef()
        {
            m_oDBUniqueConstraintNames = new ArrayList(0);
            m_oDBUniqueConstraintColumnNames = new ArrayList(0);
            m_oDBUniqueIndexNames = new ArrayList(0);
            m_oDBUniqueIndexColumnNames = new ArrayList(0);
            m_oMDColumnNames = new ArrayList(0);
            m_oMDColumnTypes = new ArrayList(0);
		}

        #region Private Methods

        private static string EscapeLiteral(string sValue)
        {
            return sValue == null ? null : sValue.Replace("'", "''");
        }

		/// <summary>
		/// Reads SQL Server unique constraints with their columns, from the metadata cache when
		/// there is one, otherwise from the catalog views. sColumnName gets the first column found,
		/// or an empty string when none.
		/// </summary>
		private Result GetInfoFromSQL(CDBProvider provider, string sTableOwner, string sTableName, out string sColumnName)
		{
			Result oRet = Result.Success;
			DataSet dssetResults = new DataSet();

		    if(MetadataCacheService.IsMetadataCacheAvailable)
		    {
		        // if cache is available use that instead of hitting the database
		        dssetResults = MetadataCacheService.Current.DatabaseConstraintInfo.
                    GetConstraintData(string.Format("TABLE_OWNER='{0}' AND TABLE_NAME='{1}' AND CONSTRAINT_TYPE='U'",
		                                               EscapeLiteral(sTableOwner.ToUpper()), EscapeLiteral(sTableName.ToUpper())),
                                      delegate(DataSet x)
                                          {
                                              // The cache names the column CONSTRAINT_NAME;
                                              // renaming it to UNIQ_NAME lets the code below read
                                              // both sources alike.
                                              x.Tables[0].Columns["CONSTRAINT_NAME"].ColumnName = "UNIQ_NAME";
                                              x.AcceptChanges();
                                          });
		    }
		    else
		    {
                // Joins through unique_index_id so that the columns listed belong to the index
                // that backs each UQ constraint.
                string stmt = @"
				Select
					con.[NAME] As UNIQ_NAME,
					c.[NAME] As COLUMN_NAME
				From sys.key_constraints con With (NoLock)
				Inner Join sys.index_columns ik With (NoLock) On ik.object_id = con.parent_object_id And ik.index_id = con.unique_index_id
				Inner Join sys.columns c With (NoLock) On c.object_id = con.parent_object_id And c.column_id = ik.column_id
				Inner Join sys.tables tbl With (NoLock) On tbl.object_id = con.parent_object_id And tbl.type = 'U'
				Inner Join sys.schemas u With (NoLock) On u.schema_id = tbl.schema_id
				Where con.type = 'UQ' And u.name = '{0}' And tbl.name = '{1}'";
				oRet = StaticHelpers.ExecuteAQuery(String.Format(stmt, EscapeLiteral(sTableOwner), EscapeLiteral(sTableName)), provider, out dssetResults, false);
		    }

			if (dssetResults.Tables[0].Rows.Count > 0)
			{
				// With a multi-column constraint, or more than one constraint, only the first
				// row's column is returned.
				sColumnName = dssetResults.Tables[0].Rows[0]["COLUMN_NAME"].ToString();
			}
			else
			{
				sColumnName = "";
			}
		
			foreach (DataRow oRow in dssetResults.Tables[0].Rows)
			{
				// One row per constraint column, but each name is listed once, so a constraint
				// spanning two columns is dropped once.
				if (!m_oDBUniqueConstraintNames.Contains(oRow["UNIQ_NAME"].ToString()))
				{
					m_oDBUniqueConstraintNames.Add(oRow["UNIQ_NAME"].ToString());
				}
			}
			foreach (DataRow oRow in dssetResults.Tables[0].Rows)
			{
				m_oDBUniqueConstraintColumnNames.Add(oRow["COLUMN_NAME"].ToString());
			}

			return oRet;
		}

		/// <summary>
		/// Reads Oracle unique constraints like the SQL Server version, and then also reads unique
		/// indexes whose names don't start with SYS, along with their columns.
		/// </summary>
		private Result GetInfoFromOracle(CDBProvider provider, string sTableOwner, string sTableName, out string sColumnName)
		{
            Result oRet = Result.Success;
			DataSet dssetResults = new DataSet();
			sColumnName = "";

            if (MetadataCacheService.IsMetadataCacheAvailable)
            {
                // if cache is available use that instead of hitting the database
                dssetResults = MetadataCacheService.Current.DatabaseConstraintInfo.
                    GetConstraintData(string.Format("TABLE_OWNER='{0}' AND TABLE_NAME='{1}' AND CONSTRAINT_TYPE='U'",
                                                       EscapeLiteral(sTableOwner.ToUpper()), EscapeLiteral(sTableName.ToUpper())),
                                      delegate(DataSet x)
                                          {
                                              x.Tables[0].Columns["CONSTRAINT_NAME"].ColumnName = "UNIQ_NAME";
                                              x.AcceptChanges();
                                          });
            }
            else
            {
                // Rows are ordered by column position, so each constraint's columns keep their
                // defined order.
                oRet = StaticHelpers.ExecuteAQuery("SELECT CON.CONSTRAINT_NAME UNIQ_NAME, CONCOL.COLUMN_NAME COLUMN_NAME FROM ALL_CONSTRAINTS CON, ALL_CONS_COLUMNS CONCOL WHERE CON.OWNER = CONCOL.OWNER AND CON.CONSTRAINT_NAME = CONCOL.CONSTRAINT_NAME AND CON.OWNER LIKE '" + EscapeLiteral(sTableOwner) + "' AND CON.TABLE_NAME LIKE '" + EscapeLiteral(sTableName) + "' AND CON.CONSTRAINT_TYPE LIKE 'U' ORDER BY CONCOL.POSITION", provider, out dssetResults, false);
            }

			foreach (DataRow oRow in dssetResults.Tables[0].Rows)
			{
				if (!m_oDBUniqueConstraintNames.Contains(oRow["UNIQ_NAME"].ToString()))
				{
					m_oDBUniqueConstraintNames.Add(oRow["UNIQ_NAME"].ToString());
				}
			}
			foreach (DataRow oRow in dssetResults.Tables[0].Rows)
			{
				m_oDBUniqueConstraintColumnNames.Add(oRow["COLUMN_NAME"].ToString());
			}

			if (dssetResults.Tables[0].Rows.Count > 0)
			{
				sColumnName = dssetResults.Tables[0].Rows[0]["COLUMN_NAME"].ToString();
			}
			else
			{
				sColumnName = "";
			}

			// Now look at the indexes if DB is Oracle
            string stmt = @"SELECT IND.INDEX_NAME NAME FROM ALL_INDEXES IND WHERE UPPER(IND.OWNER) LIKE '" + EscapeLiteral(sTableOwner.ToUpper())
                            + @"' AND UPPER(IND.TABLE_NAME) LIKE '" + EscapeLiteral(sTableName.ToUpper())
                            + @"' AND IND.UNIQUENESS LIKE 'UNIQUE' AND IND.INDEX_NAME NOT LIKE 'SYS%' ";
            // Added onto the result of the constraint query, so a failure of either one is carried
            // back.
            oRet += StaticHelpers.ExecuteAQuery(stmt, provider, out dssetResults, false);

            // We must account for a special case showing up in Oracle. Our indexes are made on the DB
            // side to handle uppercase for string columns, however when querying the columns of an
            // index back out the index that looks like:
            // CREATE UNIQUE INDEX WELRIRIX.ORANGE ON WELRIRIX.ORANGE("home","color");
            // when wueried back out from all_ind_columns looks like:
            // "home" and "color"
            // we must remove the UPPER and the quotes if they exist. This is essentially because
            // oracle is providing us a set of case sensetive string type columns for the index
            // (you can have parialy the same name indexes with only having different case in them).
            //
            // Additionally when building the index, Oracle does not include sys type indexes
            // when generating an index. However when querying it back from the database 
            // Oracle folks it can sometimes create these indexes when the primary key is
            // really an upper() index. If we get an unexpected expression back from the database
            // we must avoid it here. 

            foreach (DataRow oRow in dssetResults.Tables[0].Rows)
            {
                m_oDBUniqueIndexNames.Add(oRow["NAME"].ToString());
            }

            foreach (string indexName in m_oDBUniqueIndexNames)
            {
                StringCollection oColumnName = new StringCollection();
                StringCollection oColumnExpr = new StringCollection();

                // Query out the columns of this index using the column expressions.
                // This is used when we have indexes on the columns that are made upper
                // to gain guranteed case insenstiveness for the primary key
                stmt = "SELECT COLUMN_EXPRESSION FROM ALL_IND_EXPRESSIONS WHERE TABLE_NAME LIKE '" + EscapeLiteral(sTableName) 
                    + "' AND INDEX_OWNER LIKE '" + EscapeLiteral(sTableOwner) 
                    + "' AND INDEX_NAME LIKE '" + EscapeLiteral(indexName) 
                    + "' ORDER BY COLUMN_POSITION";

                Result result = StaticHelpers.ExecuteAQuery(stmt, provider, out dssetResults);
                if (result.IsSuccess && !result.IsNoDataFound)
                {
                    foreach (DataRow row in dssetResults.Tables[0].Rows)
                    {
                        string exp = row[0] as String;
                        // Only UPPER() expressions are kept; the quotes and the UPPER word are
                        // taken out and the parentheses stay, e.g. UPPER("CODE") becomes (CODE).
                        if (exp.IndexOf("UPPER") > -1)
                        {
                            // This is an expression that upper cases. Strip the
                            // expression to get the column name and not remove the 
                            // upper case
                            exp = exp.Replace("UPPER", "");
                            exp = exp.Replace("\"","");
                            oColumnExpr.Add(exp);
                        }
                    }
                }

                // Query out the columns of this index using the column names. This is used
                // when no upper expression index is needed.
                stmt = "SELECT COLUMN_NAME FROM ALL_IND_COLUMNS WHERE TABLE_NAME LIKE '" + EscapeLiteral(sTableName)
                    + "' AND INDEX_OWNER LIKE '" + EscapeLiteral(sTableOwner)
                    + "' AND INDEX_NAME LIKE '" + EscapeLiteral(indexName)
                    + "' ORDER BY COLUMN_POSITION";

                result = StaticHelpers.ExecuteAQuery(stmt, provider, out dssetResults);
                if (result.IsSuccess && !result.IsNoDataFound)
                {
                    foreach (DataRow row in dssetResults.Tables[0].Rows)
                    {
                        string col = row[0] as string;
                        // dont include sys type indexes as discussed above
                        if (!col.StartsWith("SYS"))
                        {
                            oColumnName.Add(col);
                        }
                    }
                }

                // Plain columns come before expressions, so this list does not follow index column
                // order.
                foreach (String col in oColumnName)
                {
                    m_oDBUniqueIndexColumnNames.Add(col);
                }
                foreach (String col in oColumnExpr)
                {
                    m_oDBUniqueIndexColumnNames.Add(col);
                }
            }

			return oRet;
		}

        /// <summary>
        /// Any vendor other than Microsoft is read with the Oracle queries.
        /// </summary>
        private Result GetInformationFromDB(CDBProvider provider, string sTableOwner, string sTableName,
                                            out string sColumnName)
        {
			Result oRet = Result.Success;
			if (provider.PlatformVendor == PlatformVendor.Microsoft)
			{
				oRet += GetInfoFromSQL(provider, sTableOwner, sTableName, out sColumnName);
			}
			else
			{
				oRet += GetInfoFromOracle(provider, sTableOwner, sTableName, out sColumnName);
			}
			return oRet;
		}

        #endregion // Private Methods

        #region Public Methods

		/// <summary>
		/// The create-table statement is only parsed if the database read succeeds; otherwise the
		/// metadata column lists stay empty and nothing will be added.
		/// </summary>
		public Result Init(CDBProvider provider, string sCreateTableStmt, string sTableOwner, string sTableName, out string sColumnName)
		{
			Result oRet = Result.Success;
			string sTablename = null;
            oRet = GetInformationFromDB(provider, sTableOwner, sTableName, out sColumnName);

			if (oRet.IsSuccess)
			{
				oRet = StaticHelpers.GetUniqueColumns(sCreateTableStmt, out sTablename, out m_oMDColumnNames, out m_oMDColumnTypes);
			}

			return oRet;
		}

		#region AlterNeededCheck
		/// <summary>
		/// bForceDrop is not used: an add and a drop are always asked for unless the database has
		/// no unique constraint and no unique index, in which case only an add.
		/// </summary>
		private void AlterNeededCheckOracle(bool bForceDrop, out bool bAddIt, out bool bDropIt)
		{
			bAddIt = true;
			bDropIt = true;
			if (m_oDBUniqueConstraintNames.Count == 0 && m_oDBUniqueIndexNames.Count == 0)
			{
				bAddIt = true;
				bDropIt = false;
			}
		}
		/// <summary>
		/// Same as the Oracle check but it looks only at constraint columns, since unique indexes
		/// are read only on Oracle.
		/// </summary>
		private void AlterNeededCheckSQL(bool bForceDrop, out bool bAddIt, out bool bDropIt)
		{
			bAddIt = true;
			bDropIt = true;
			if (m_oDBUniqueConstraintColumnNames.Count == 0)
			{
			    bAddIt = true;
			    bDropIt = false;
			}
		}

		#endregion AlterNeededCheck

		/// <summary>
		/// The drop statement lists every unique constraint and index found, so it has to run
		/// before the add, or the new constraint or index could clash with an old one.
		/// </summary>
		public Result GetAlterStmts(string sDBOwner, string sDBTableName, out string sAlterStmt, out string sDropStmt, bool bForceDrop, ProviderType eProviderType)
		{
			Result oRet = Result.Success;
			sAlterStmt = null;
			sDropStmt = null;
			bool bAddIt;
			bool bDropIt;
			
			if (eProviderType == ProviderType.MSSQL)
			{
				AlterNeededCheckSQL(bForceDrop, out bAddIt, out bDropIt);
			}
			else
			{
				AlterNeededCheckOracle(bForceDrop, out bAddIt, out bDropIt);
			}

			if (bAddIt)
			{
				oRet = GetAddAlterStmt(sDBOwner, sDBTableName, eProviderType, out sAlterStmt);
			}

			if (oRet.IsSuccess)
			{
				if (bDropIt)
				{
					oRet = GetDropAlterStmts(sDBOwner, sDBTableName, out sDropStmt, eProviderType);
				}
			}
			return oRet;
		}

        private Result GetAddAlterStmt(string sDBOwner, string sDBTableName, ProviderType eProviderType, out string sAlterStmt)
        {
            Result oRet = Result.Success;
            string sUniqueColumns = null;
            sAlterStmt = null;
            if (m_oMDColumnNames.Count > 0)
            {
                if (eProviderType == ProviderType.MSSQL)
                {
                    sUniqueColumns = m_oMDColumnNames[0].ToString();
                    for (int i = 1; i < m_oMDColumnNames.Count; i++)
                    {
                        sUniqueColumns += "," + m_oMDColumnNames[i];
                    }

                    // Lets SQL Server name the constraint; it is found again later by reading the
                    // catalog.
                    sAlterStmt = "ALTER TABLE " + sDBOwner + "." + sDBTableName + " ADD UNIQUE(" + sUniqueColumns + ")";
                }
                else
                {
                    // Oracle gets a unique index rather than a constraint so that string columns
                    // can be wrapped in UPPER() and compared without regard to case.
                    sUniqueColumns = "";
                    for (int i = 0; i < m_oMDColumnNames.Count; i++)
                    {
                        String oColName = m_oMDColumnNames[i] as String;
                        String oColType = m_oMDColumnTypes[i] as String;

                        if (i > 0)
                        {
                            sUniqueColumns += ",";
                        }

                        // if it is a NUMBER we do not need an upper
                        if (oColType == null || oColType.ToUpper().StartsWith("NUMBER") || oColType.ToUpper().StartsWith("FLOAT"))
                        {
                            sUniqueColumns += oColName;
                        }
                        // if it is a CHAR we will need an upper
                        else
                        {
                            sUniqueColumns += "UPPER(" + oColName + ")";
                        }
                    }

                    // Generate any meaningful constant "UDX_" for index name

                    // Get the index name
                    string indexKeyword = "UDX_";
                    const int indexNameLengthOffset = 3;

                    int index = indexKeyword.Length;
                    // Leaves room beyond "UDX_" plus three characters, so "UDX_" plus the table
                    // name is cut to 30 - 7 = 23 characters, e.g. a 40-character table name keeps
                    // 19 of its own characters.
                    int offset = index + indexNameLengthOffset;

                    string originalIdxName = string.Format("{0}.{1}", sDBOwner,
                        GetMaxOracleLengthName(indexKeyword + sDBTableName, offset));

                    // The cut name can be the same for tables that share a long prefix, so the
                    // cache is asked for the name actually used.
                    string retrievedIdxName = UniqueNameCache.Instance.Get(originalIdxName);
                    sAlterStmt = "CREATE UNIQUE INDEX " + retrievedIdxName + " ON " + sDBOwner + "." + sDBTableName + "(" + sUniqueColumns + ")";
                }
            }
            return oRet;
        }

        /// <summary>
        /// Truncates the index name so that it fits the Oracle name length limit
        /// </summary>
        /// <param name="name">Original index name without sdbOwner</param>
        /// <param name="additionalOffset">Any offset that is added</param>
        /// <returns></returns>
        private string GetMaxOracleLengthName(string name, int additionalOffset)
        {
            string result = name;

            int lengthAllowed = MaxOracleNameLength - additionalOffset;
            if (name.Length > lengthAllowed)
                result = name.Substring(0, lengthAllowed);

            return result;
        }

		/// <summary>
		/// Joins every drop with ";" into one string, constraints first and then indexes. It is
		/// null when there is nothing to drop.
		/// </summary>
		private Result GetDropAlterStmts(string sDBOwner, string sDBTableName, out string sAlterStmt, ProviderType eProviderType)
		{
			Result oRet = Result.Success;
			sAlterStmt = null;
          
			// drop DB constraints
			foreach (String sName in m_oDBUniqueConstraintNames)
			{
				if (sAlterStmt != null)
				{
					sAlterStmt += ";";
				}
				if (eProviderType == ProviderType.MSSQL)
				{
					sAlterStmt += "ALTER TABLE " + sDBOwner + "." + sDBTableName + " DROP CONSTRAINT " + sName;
				}
				else
				{
					sAlterStmt += "ALTER TABLE " + sDBOwner + "." + sDBTableName + " DROP CONSTRAINT " + sName;
				}
			}
			// drop DB indexes
			foreach (String sName in m_oDBUniqueIndexNames)
			{
				if (sAlterStmt != null)
				{
					sAlterStmt += ";";
				}
				if (eProviderType == ProviderType.MSSQL)
				{
           			// SQL Server takes the index name with the table in front of it; Oracle index
           			// names belong to the owner.
           			sAlterStmt += "DROP INDEX " + sDBOwner + "." + sDBTableName + "." + sName;
				}
				else
				{
					sAlterStmt += "DROP INDEX " + sDBOwner + "." + sName;
				}
			}
			return oRet;
		}
        #endregion // Public Methods
	}
}
