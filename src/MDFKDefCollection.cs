using System;
using System.Data;
using System.Collections;
using System.Collections.Specialized;

using Welririx.Core;

namespace Welririx.MetaData
{
	/// <summary>
	/// Foreign Key defintions from the Metadata.
	/// </summary>
	public class MDFKDefCollection
	{
		/// <summary>
		/// One foreign key parsed from the metadata, together with what matching against the
		/// database found about it.
		/// </summary>
		private class MDForeignKeyDef
		{
			public StringCollection m_oFKColumns; //FK columns.
			public StringCollection m_oPKColumns; //matching PK columns, offset from 1st PK column. 
			                                      //It is possible that an FK may match a PK only on some columns.
			public string			m_sPKOwner;
			public string			m_sPKTable;
			public bool				m_bCascade;
			public string			m_sFKNameInTheDatabase = "";

			public bool				m_bAlreadyInTheDatabase; //profiler detected the foreign key.

			protected MDForeignKeyDef()
			{
			}

			public MDForeignKeyDef(StringCollection oFKColumns, string sPKOwner, string sPKTable,
				StringCollection oPKColumns, bool bCascade)
			{
				m_oFKColumns					= oFKColumns;
				m_oPKColumns					= oPKColumns;
				m_sPKOwner						= sPKOwner;
				m_sPKTable						= sPKTable;
				m_bCascade						= bCascade;

				m_bAlreadyInTheDatabase			= false;
			}
		}

		private ArrayList			  m_aFKDefs;             //an array of MDForeignKeyDef
		private StringCollection	  m_oFKsNotInTheMetadata;//names of DB foreign keys which don't have anything matching from the metadata.
			
		public MDFKDefCollection()
		{
			// Init must run before GetAlterStmts, since the definitions list is created there.
			m_aFKDefs = null;
			m_oFKsNotInTheMetadata = new StringCollection();
		}

		/// <summary>
		/// Initialize the class.
		/// </summary>
		/// <param name="sCreateTableAndIndexStmt">the create table statement from the metadata.</param>
		/// <param name="oDB_FKInfo">the Foreign Key data stored in the database.
		/// This will come from the v_FKInfoForObject view.
		/// </param>
		/// <param name="bRemoveAllDBFKs">true = remove all foreign keys in the database; ie. ignore the Metadata.
		/// This is handy if you are dropping a column from a database table.</param>
		/// <returns>Success or Failure.</returns>
		public Result Init(string sCreateTableAndIndexStmt, DataRowCollection oDB_FKInfo,
			bool bRemoveAllDBFKs)
		{
			Result ret = Result.Success;
			string sFkText;
			string[] asLines;

			m_aFKDefs = new ArrayList();
			// With bRemoveAllDBFKs, m_aFKDefs stays empty. Every database key then lands in
			// m_oFKsNotInTheMetadata, and GetAlterStmts adds none back.
			if (!bRemoveAllDBFKs)
			{
				// extract the FK defintions from the metadata.

				sFkText = StaticHelpers.ExtractJustCreateTableTopSection(sCreateTableAndIndexStmt);

				asLines = sFkText.Split('\n');

				if (asLines != null)
				{
					for (int i = 0; i < asLines.Length; i++)
					{
						string sLine;

						sLine = asLines[i];

						if (sLine.Trim().Length > 0)
						{
							// The test is on the untrimmed line, so only a line that starts with
							// FOREIGN KEY in its first column is read as a key.
							if (sLine.ToUpper().StartsWith("FOREIGN KEY"))
							{
								StringCollection asFKCols = null;
								StringCollection asPKCols = null;
								string sPKOwner = null;
								string sPKTable = null;
								bool bCascade = false;

								ret = StaticHelpers.GetForeignKeysDefsFromFKLine(sLine, out asFKCols, 
									out sPKOwner, out sPKTable, out asPKCols, out bCascade);
								// A parse failure stops the scan, and the database rows are then
								// not examined at all.
								if (!ret.IsSuccess)
									break;

								MDForeignKeyDef oFK = 
									new MDForeignKeyDef(asFKCols, sPKOwner, sPKTable, asPKCols, bCascade);
								m_aFKDefs.Add(oFK);
							}
						}
					}
				}
			}

			string sDB_FKName = "";
			StringCollection asDBFKColumns = null;
			StringCollection asDBPKColumns = null;
			string sDBPKOwner = null;
			string sDBPKTable = null;
			bool bDBCascade = false;

			if (ret.IsSuccess)
			{
				foreach(DataRow oRow in oDB_FKInfo)
				{
					// Rows for one key must arrive next to each other, because only a change of
					// FK_NAME starts a new key. If rows of one key were split up, it would be
					// matched as two keys. The first row always starts a key, because sDB_FKName
					// is empty.
					if (sDB_FKName.CompareTo(oRow["FK_NAME"].ToString()) == 0)
					{
						asDBFKColumns.Add(oRow["FKCOLUMN_NAME"].ToString()); //same foreign key, so accumulate columns.
						asDBPKColumns.Add(oRow["PKCOLUMN_NAME"].ToString());
					}
					else
					{
						if (sDB_FKName.Length > 0)
						{
							//make sure this DB foreign key matches one defined in the metadata.
							ret = MatchThisDBForeignKeyDefinition(sDB_FKName, asDBFKColumns, asDBPKColumns, 
								sDBPKOwner, sDBPKTable, bDBCascade);
							if (ret.HasFailed)
								break;
						}

						//start new DB foreign key.
						sDB_FKName = oRow["FK_NAME"].ToString();
						asDBFKColumns = new StringCollection();
						asDBFKColumns.Add(oRow["FKCOLUMN_NAME"].ToString());
						asDBPKColumns = new StringCollection();
						asDBPKColumns.Add(oRow["PKCOLUMN_NAME"].ToString());
						sDBPKOwner = oRow["PKTABLE_OWNER"].ToString();
						sDBPKTable = oRow["PKTABLE_NAME"].ToString();
						string sDeleteRule = oRow["DELETE_RULE"].ToString();
						// Both the numeric code "0" and the text "CASCADE" count as a cascading
						// delete rule. Any other value means no cascade.
						if (sDeleteRule.CompareTo("0") == 0 ||
							sDeleteRule.CompareTo("CASCADE") == 0)
							bDBCascade = true;
						else
							bDBCascade = false;
					}
				}

				// The loop only checks a key when the next one starts, so the last key is checked
				// here. An empty row set checks nothing.
				if (ret.IsSuccess && sDB_FKName.Length > 0)
				{
					ret = MatchThisDBForeignKeyDefinition(sDB_FKName, asDBFKColumns, asDBPKColumns, 
						sDBPKOwner, sDBPKTable, bDBCascade);
				}
			}
			return ret;
		}

		/// <summary>
		/// check if the foreign key defintions in the database matches the metadata.
		/// </summary>
		/// <param name="sFKConstraintName">name of the foreign key in the database.</param>
		/// <param name="oFKColumns">foreign key columns.</param>
		/// <param name="oPKColumns">referenced columns.</param>
		/// <param name="sPKOwner">owner of the referenced table.</param>
		/// <param name="sPKTable">referenced table.</param>
		/// <param name="bCascade">true = delete cascades.</param>
		/// <returns>Success or Failure.</returns>
		private Result MatchThisDBForeignKeyDefinition(string sFKConstraintName, StringCollection oFKColumns, StringCollection oPKColumns,
			string sPKOwner, string sPKTable, bool bCascade)
		{
			Result ret = Result.Success;
			bool bFound = false;

			foreach(object oDef in m_aFKDefs)
			{
				MDForeignKeyDef oFKDef;
				oFKDef = (MDForeignKeyDef)oDef;
				// Owner, table, FK column order and cascade must all agree, and names are compared
				// case-insensitively. The referenced PK columns are not compared.
				if (sPKOwner.ToUpper().CompareTo(oFKDef.m_sPKOwner.ToUpper()) == 0 &&
					sPKTable.ToUpper().CompareTo(oFKDef.m_sPKTable.ToUpper()) == 0 &&
					oFKColumns.Count == oFKDef.m_oFKColumns.Count)
				{
					bool bMatch = true;
					for(int i=0; i<oFKColumns.Count; i++)
					{
						if (oFKColumns[i].ToUpper().CompareTo(oFKDef.m_oFKColumns[i].ToUpper()) != 0)
						{
							bMatch = false;
							break;
						}
					}
					// A key that differs only in cascade counts as not in the metadata. It is
					// dropped, and the metadata version is added again.
					if (bMatch && bCascade == oFKDef.m_bCascade && !oFKDef.m_bAlreadyInTheDatabase)
					{	
						// we have match
						bFound = true;
						// A definition that has already been matched is no candidate for later
						// database keys, so a duplicate key counts as not in the metadata.
						oFKDef.m_bAlreadyInTheDatabase = true;
						oFKDef.m_sFKNameInTheDatabase = sFKConstraintName;
						break;
					}
				}
			}

			if (!bFound)
				m_oFKsNotInTheMetadata.Add(sFKConstraintName);

			return ret;
		}

		/// <summary>
		/// Get the SQL required to alter a database table's foreign keys, so that they match the metadata.
		/// </summary>
		/// <param name="sDBOwner">i.e. DBOWNER.</param>
		/// <param name="sDBTableName">The table name.</param>
		/// <param name="oColumnsChanging">Foreign keys in the database which contain any of these columns are dropped and added again.</param>
		/// <param name="oAlterStatements">the resulting statements.</param>
		/// <returns>Success or Failure.</returns>
		public Result GetAlterStmts(string sDBOwner, string sDBTableName, StringCollection oColumnsChanging, out StringCollection oAlterStatements)
		{
			Result	ret = Result.Success;
			
			oAlterStatements = new StringCollection();

			//remove foreign keys not matching the metadata.
			foreach(string sName in m_oFKsNotInTheMetadata)
			{
				string sAlterStmt = 
					"ALTER TABLE " + sDBOwner + "." + sDBTableName + " DROP CONSTRAINT " + sName;
				oAlterStatements.Add(sAlterStmt);
			}

			//remove foreign keys which contain changing columns.
			foreach(object oDefObject in m_aFKDefs)
			{
				MDForeignKeyDef oFKDef;

				oFKDef = (MDForeignKeyDef)oDefObject;
				foreach(string sCName in oColumnsChanging)
				{
					// StringCollection.Contains is case-sensitive, so a column name must match the
					// metadata's spelling exactly. Only keys matched to a database key have a name
					// to drop.
					if (oFKDef.m_oFKColumns.Contains(sCName) && oFKDef.m_sFKNameInTheDatabase.Length > 0)
					{
						string sAlterStmt = 
							"ALTER TABLE " + sDBOwner + "." + sDBTableName + " DROP CONSTRAINT " + oFKDef.m_sFKNameInTheDatabase;
						oAlterStatements.Add(sAlterStmt);
						// Clearing the flag makes the add loop below create the key again after
						// the column change.
						oFKDef.m_bAlreadyInTheDatabase = false;
						// One drop per key is enough, even when several of its columns are
						// changing.
						break;
					}
				}
			}
			
			//allow new foreign keys to be added.
			foreach(object oDefObject in m_aFKDefs)
			{			
				MDForeignKeyDef oFKDef;

				oFKDef = (MDForeignKeyDef)oDefObject;
				if (!oFKDef.m_bAlreadyInTheDatabase)
				{
					// The PK columns go after REFERENCES, and the FK columns go in the ADD FOREIGN
					// KEY list. Both collections need at least one entry. For example, FK columns
					// A and B referencing X and Y give "ADD FOREIGN KEY (A,B) REFERENCES
					// owner.T(X,Y)".
					string sReferencedColumns = oFKDef.m_oPKColumns[0];
					for(int i=1; i<oFKDef.m_oPKColumns.Count; i++)
						sReferencedColumns = sReferencedColumns + "," + oFKDef.m_oPKColumns[i];
					string sReferencingColumns = oFKDef.m_oFKColumns[0];
					for(int i=1; i<oFKDef.m_oFKColumns.Count; i++)
						sReferencingColumns = sReferencingColumns + "," + oFKDef.m_oFKColumns[i];
					String sCascade = "";
					if (oFKDef.m_bCascade)
						sCascade = "ON DELETE CASCADE";					
					// The constraint is unnamed, so the database picks its name. The next Init
					// learns that name from the database rows.
					string sAlterStmt = 
						"ALTER TABLE " + sDBOwner + "." + sDBTableName + 
						" ADD FOREIGN KEY (" + sReferencingColumns + ") REFERENCES " + oFKDef.m_sPKOwner + "." +
						oFKDef.m_sPKTable + "(" + sReferencedColumns + ") " + sCascade;

					oAlterStatements.Add(sAlterStmt);
				}
			}
			return ret;
		}
	}
}
