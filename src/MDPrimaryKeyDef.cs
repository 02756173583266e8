using System;
using System.Data;
using System.Collections;
using System.Collections.Specialized;
using Welririx.Core.Data;
using Welririx.Core;

namespace Welririx.MetaData
{
	/// <summary>
	/// Holds the primary key as the database reports it and as the create-table statement defines
	/// it, and builds the statements that bring the first in line with the second.
	/// </summary>
	public class MDPrimaryKeyDef
	{
		// parameters for DB data object
		private string m_sDBPrimaryKeyConstraintName;
		public ArrayList m_oDBPKColumnNames;

		// parameters for MD data object
		private ArrayList m_oMDPKColumnNames;
		private ArrayList m_oMDPKColumnTypes;
		public MDPrimaryKeyDef()
		{
			m_sDBPrimaryKeyConstraintName = null;
			m_oMDPKColumnNames = new ArrayList(0);
			m_oMDPKColumnTypes = new ArrayList(0);
			m_oDBPKColumnNames = new ArrayList(0);
		}

		private static string EscapeLiteral(string sValue)
		{
			return sValue == null ? null : sValue.Replace("'", "''");
		}

		/// <summary>
		/// Metadata columns and types come from the create statement; the database side comes from
		/// the rows, each expected to carry PK_NAME and COLUMN_NAME. With no rows the constraint
		/// name stays null and the database key counts as absent.
		/// </summary>
		public Result Init(string sCreateTableStmt, DataRowCollection oRows)
		{
			Result oRet = Result.Success;
			string sTablename = null; // unused
			oRet = StaticHelpers.GetPrimaryKeysFromCreateTableStmt(sCreateTableStmt, out sTablename, out m_oMDPKColumnNames, out m_oMDPKColumnTypes);
			if (oRows.Count > 0)
			{
				// All rows of one key share the constraint name, so the first row is enough.
				m_sDBPrimaryKeyConstraintName = oRows[0]["PK_NAME"].ToString();
			}
			foreach (DataRow oRow in oRows)
			{
				m_oDBPKColumnNames.Add(oRow["COLUMN_NAME"].ToString());
			}
			return oRet;
		}

		/// <summary>
		/// Builds an Oracle unique index over UPPER() of each string key column so the key is
		/// enforced without regard to case. indexNeeded and dropNeeded report whether the index
		/// must be created and whether an existing one must go first.
		/// </summary>
		public Result GetOracleUpperIndex(CDBProvider provider, string sTableOwner, string sTableName, out string sIndexName, out string sCreateStmt, out string sDropStmt, out bool indexNeeded, out bool dropNeeded)
		{
			Result oRet = Result.Success;
			indexNeeded = false;
			dropNeeded = false;
			sIndexName = null;
			sCreateStmt = null;
			sDropStmt = null;

			if (m_oMDPKColumnNames.Count > 0)
			{
				// The name is "PUNDX_" plus the table name; for a 26-character table name that is
				// 32 characters, so vowels are removed.
				sIndexName = "PUNDX_" + sTableName;
				// special conditional processing if the length of the name is > 30 in which case we start stripping vowels to get it below 30 chars
				if (sIndexName.Length > 30)
				{
					sIndexName = sIndexName.Replace("A", "");
					sIndexName = sIndexName.Replace("E", "");
					sIndexName = sIndexName.Replace("I", "");
					sIndexName = sIndexName.Replace("O", "");
					sIndexName = sIndexName.Replace("U", "");
				}

				sCreateStmt = "CREATE UNIQUE INDEX " + sTableOwner + "." + sIndexName 
					+ " ON "  + sTableOwner + "."+ sTableName + "(";

				sDropStmt = "DROP INDEX " + sTableOwner + "." + sIndexName;
						
				// Set on every column, so a comma goes before each column after the first.
				bool bPrevWasUpper = false;
				// Build the column list for this index
				for (int index=0; index < m_oMDPKColumnNames.Count; index++)
				{
					if (bPrevWasUpper)
					{
						sCreateStmt += ",";
					}

					String oType = m_oMDPKColumnTypes[index] as String;
					String oName = m_oMDPKColumnNames[index] as String;

					// if it is a NUMBER we do not need an upper
					if (oType == null || oType.ToUpper().StartsWith("NUMBER") || oType.ToUpper().StartsWith("FLOAT"))
					{
						bPrevWasUpper = true;
						sCreateStmt += oName;
					}
					// if it is a CHAR we will need an upper
					else
					{
						bPrevWasUpper = true;
						// An index is only needed when at least one column is a string; an
						// all-numeric key already has the same meaning as the primary key.
						indexNeeded = true;
						sCreateStmt += "UPPER(" + oName + ")";
					}

				}

				sCreateStmt += "); ";

				// Now if an upper is needed, we check to see if the upper index already exists.
				if (indexNeeded)
				{
					Result result;
					DataSet dssetResults;
					string stmt = "SELECT IND.INDEX_NAME FROM ALL_INDEXES IND WHERE IND.OWNER LIKE '"	
						+ EscapeLiteral(sTableOwner) + "' and IND.INDEX_NAME LIKE '" + EscapeLiteral(sIndexName) + "'";

					// The specific upper index does not exist so I do not need to execute a drop
					result = StaticHelpers.ExecuteAQuery(stmt, provider, out dssetResults);
					// The index already exists under this name, so its columns and expressions are
					// compared with the metadata to decide whether it must be recreated.
					if (result.IsSuccess && !result.IsNoDataFound)
					{
						// But the index exists. Query it out and check to see that it is the most 
						//recent version of the index (coumn name and type could have changed)
						
						StringCollection oColumnName = new StringCollection();
						StringCollection oColumnExpr = new StringCollection();

						stmt = "SELECT COLUMN_EXPRESSION FROM SYS.ALL_IND_EXPRESSIONS WHERE INDEX_NAME LIKE '"
							+ EscapeLiteral(sIndexName) + "' AND INDEX_OWNER LIKE '" 
							+ EscapeLiteral(sTableOwner) + "'";

						result = StaticHelpers.ExecuteAQuery(stmt, provider, out dssetResults);
						if (result.IsSuccess && !result.IsNoDataFound)
						{
							foreach (DataRow row in dssetResults.Tables[0].Rows)
							{
								oColumnExpr.Add(row[0] as String);
							}
						}

						stmt = "SELECT COLUMN_NAME FROM SYS.ALL_IND_COLUMNS WHERE INDEX_NAME LIKE '"
							+ EscapeLiteral(sIndexName) + "' AND INDEX_OWNER LIKE '" 
							+ EscapeLiteral(sTableOwner) + "'";

						result = StaticHelpers.ExecuteAQuery(stmt, provider, out dssetResults);
						if (result.IsSuccess && !result.IsNoDataFound)
						{
							foreach (DataRow row in dssetResults.Tables[0].Rows)
							{
								oColumnName.Add((row[0] as String).ToUpper());
							}
						}
						// the PK column list or the PK type list changed between syncs for this table. 
						if (oColumnName.Count != m_oMDPKColumnNames.Count)
						{
							dropNeeded = true;
						}
						// via columns adds or drops check to see if they are the same
						else
						{
							for (int ii=0; ii < m_oMDPKColumnNames.Count; ii++)
							{
								String oType = m_oMDPKColumnTypes[ii] as String;
								String oName = m_oMDPKColumnNames[ii] as String;
								
								// if number it should only exist in the column names. If it is found
								// in the column name space, move to next one
								if (oType == null || oType.ToUpper().StartsWith("NUMBER") || oType.ToUpper().StartsWith("FLOAT"))
								{
									if(oColumnName.Contains(oName.ToUpper()))
									{
										continue;
									}
									// else the number has been changed to upper() 
									else
									{
										dropNeeded = true;
										break;
									}
								}
								// the current pk's type is a string and the expression must 
								// exist in the expression space
								else
								{
									// Oracle reports the expression with the column in double
									// quotes, e.g. a column "code" gives UPPER("CODE") after
									// upper-casing.
									String oTemp = "UPPER(\""+oName+"\")";
									oTemp = oTemp.ToUpper();
									if(!oColumnExpr.Contains(oTemp))
									{
										dropNeeded = true;
										break;
									}
								}
							}
						}

						// A drop is needed because the types or names of the columns
						// in the new pk have changed. Recreate the index.
						indexNeeded = dropNeeded;
					}
				}
			}
			
			return oRet;
		}

		/// <summary>
		/// bForceDrop makes both statements be produced when the column lists match. With no key in
		/// the database only an add is produced; a different count or order gives both an add and a
		/// drop. The comparison is ordinal and case-sensitive.
		/// </summary>
		public Result GetAlterStmt(string sDBOwner, string sDBTableName, out string sAlterStmt, out string sDropStmt, bool bForceDrop)
		{
			Result oRet = Result.Success;

			sAlterStmt = null;
			sDropStmt = null;
			// Both start from bForceDrop; the checks below can only set them further, except when
			// the database has no key, which turns the drop off.
			bool bAddIt = bForceDrop;
			bool bDropIt = bForceDrop;
			if (m_oDBPKColumnNames.Count == 0)
			{
				bAddIt = true;
				bDropIt = false;
			}
			else if (m_oDBPKColumnNames.Count != m_oMDPKColumnNames.Count)
			{
				bAddIt = true;
				bDropIt = true;
			}
			else
			{
				for (int i=0; i < m_oDBPKColumnNames.Count; i++)
				{
					if (m_oDBPKColumnNames[i].ToString().CompareTo(m_oMDPKColumnNames[i].ToString()) != 0)
					{
						bAddIt = true;
						bDropIt = true;
						break;
					}
				}
			}

			if (bAddIt)
			{
				// A metadata definition with no key columns leaves sAlterStmt null.
				oRet = GetAddAlterStmt(sDBOwner, sDBTableName, out sAlterStmt);
			}

			if (oRet.IsSuccess)
			{
				if (bDropIt)
				{
					oRet = GetDropAlterStmt(sDBOwner, sDBTableName, out sDropStmt);
				}
			}
			return oRet;
		}

		/// <summary>
		/// Produces ALTER TABLE owner.table ADD PRIMARY KEY(a,b) with the columns in metadata
		/// order.
		/// </summary>
		private Result GetAddAlterStmt(string sDBOwner, string sDBTableName, out string sAlterStmt)
		{
			Result oRet = Result.Success;
			string sPKColumns = null;
			sAlterStmt = null;
			if (m_oMDPKColumnNames.Count > 0)
			{
				sPKColumns = m_oMDPKColumnNames[0].ToString();
				for (int i=1; i < m_oMDPKColumnNames.Count; i++)
				{
					sPKColumns += "," + m_oMDPKColumnNames[i];
				}

				sAlterStmt = "ALTER TABLE " + sDBOwner + "." + sDBTableName + " ADD PRIMARY KEY(" + sPKColumns + ")";
			}
			return oRet;
		}
		private Result GetDropAlterStmt(string sDBOwner, string sDBTableName, out string sAlterStmt)
		{
			Result oRet = Result.Success;
			sAlterStmt = null;
			// Uses the constraint name read in Init; the drop must run before the add, since a
			// table can hold only one primary key.
			sAlterStmt += "ALTER TABLE " + sDBOwner + "." + sDBTableName + " DROP CONSTRAINT " + m_sDBPrimaryKeyConstraintName;
			return oRet;
		}
	}
}
