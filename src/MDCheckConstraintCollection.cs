/*
 * Compares the check constraints written in a CREATE TABLE statement with those a SQL Server or
 * Oracle catalog holds for the same table, and produces ALTER TABLE statements that bring the
 * database in line. Init must run first. It parses the statement's constraint rows into nested
 * MDCheckConstraint objects, queries the catalog, and lets each matching object compare its text.
 * It also records catalog constraints that have no counterpart in the statement. GetAlterStmts
 * then reads that shared state, and ClearAllCheckConstraint chains both steps to queue drops.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.Text;
using Welririx.Core;
using Welririx.Core.Data;

namespace Welririx.MetaData
{
	#region Class MDCheckConstraintCollection
	public class MDCheckConstraintCollection
	{
		/// <summary>
		/// Constraints parsed from the CREATE TABLE statement; null until Init runs, so
		/// GetAlterStmts needs Init first.
		/// </summary>
		ArrayList m_aCCDefs;
		/// <summary>
		/// Upper-cased catalog constraint names with no same-named entry in m_aCCDefs; Init only
		/// appends to it.
		/// </summary>
		StringCollection m_oCCsNotInTheMetadata; 
		public MDCheckConstraintCollection()
		{
			m_aCCDefs = null;
			m_oCCsNotInTheMetadata = new StringCollection();
		}

		public Result Init(CDBProvider oProvider, string sOwner, string sTableName, String sCreateTableStmt)
		{
			Result oRes = Result.Success;

			DataSet oDataDB;//	Check Constraints in Database

			string[] aCreateRows = null;
			if (sCreateTableStmt != null)
			{
				// Collapses "));" to ")" before splitting on newlines, so the last row, which also
				// closes the CREATE TABLE, ends like the other rows.
				sCreateTableStmt = sCreateTableStmt.Replace("));",")");
				aCreateRows = sCreateTableStmt.Split('\n');
			}

			m_aCCDefs = new ArrayList(0);
			if (aCreateRows != null)
			{
				for (int i = 0; i < aCreateRows.Length; i++)
				{
					string sRow = aCreateRows[i];
					if (sRow.Trim().Length > 0)
					{
						// The row is not trimmed here, so a constraint row with leading whitespace
						// is not picked up.
						if (sRow.ToUpper().StartsWith("CONSTRAINT "))
						{
							string sName, sText;
							oRes = StaticHelpers.GetCheckConstraintDefinition(sRow, out sName, out sText);
							if (oProvider.PlatformVendor == PlatformVendor.Oracle) // Ugly Hack
							{
								StaticHelpers.ConvertToNValues(ref sText);
							}
							// A parse failure stops the loop, and the failed Result also skips the
							// catalog query and is returned.
							if (!oRes.IsSuccess)
							{
								break;
							}
							else if (!oRes.IsNoDataFound)//this removes check constraints that only deal with Null.
							{
								// A success flagged as no-data-found adds nothing, so those
								// constraints never reach m_aCCDefs.
								MDCheckConstraint oCC = new MDCheckConstraint(sName, sText);
								m_aCCDefs.Add(oCC);
							}
						}
					}
				}
			}

			if (oRes.IsSuccess)
			{
				// Both queries double single quotes in owner and table. SQL Server maps dots in
				// the owner to underscores; Oracle upper-cases the names and skips SYS_-prefixed
				// constraint names.
				if (oProvider.PlatformVendor == PlatformVendor.Microsoft)// if Microsoft
				{
					// Obtain the database Check constraint definitions
					oRes = StaticHelpers.ExecuteAQuery(@"
						Select 
							cc.definition As CCTEXT,
							cc.[NAME] As CCNAME
						From sys.check_constraints cc With (NoLock)
						Inner Join sys.tables tbl With (NoLock) On tbl.object_id = cc.parent_object_id And tbl.type = 'U'
						Inner Join sys.schemas u With (NoLock) On u.schema_id = tbl.schema_id
						Where u.[name] = '" + sOwner.Replace(".", "_").Replace("'", "''") + @"' And tbl.[name] = '" + sTableName.Replace("'", "''") + "'",
						oProvider, out oDataDB);
				}
				else
				{
					// Obtain the database Check constraint definitions
					oRes = StaticHelpers.ExecuteAQuery(
						"SELECT SEARCH_CONDITION CCTEXT, CONSTRAINT_NAME CCNAME "
						+ "FROM ALL_CONSTRAINTS "
						+ "WHERE CONSTRAINT_TYPE LIKE 'C' "
						+ "AND CONSTRAINT_NAME NOT LIKE 'SYS_%' "
						+ "AND TABLE_NAME LIKE '" + sTableName.ToUpper().Replace("'", "''") + "' "
						+ "AND OWNER LIKE '" + sOwner.ToUpper().Replace("'", "''") + "'",
						oProvider, out oDataDB, false);
				}

				// A no-data-found result leaves oDataDB unread, and Init returns that result.
				if (oRes.IsSuccess && !oRes.IsNoDataFound)
				{
					foreach (DataRow oRow in oDataDB.Tables[0].Rows)
					{
						// Names are upper-cased here and in the MDCheckConstraint constructor, so
						// the equality test below ignores case.
						string sName = oRow["CCNAME"].ToString().ToUpper();
						string sText = oRow["CCTEXT"].ToString();

						bool bFound = false;
						if (m_aCCDefs != null)
						{
							foreach (MDCheckConstraint oCC in m_aCCDefs)
							{
								if (sName.CompareTo(oCC.m_sCheckConstraintName) == 0)
								{
									bFound = true;
									// Only the first same-named definition is compared, and the
									// Result it returns is not checked.
									oCC.CompareWithDatabase(sText);
									break;
								}
							}
						}

						if (!bFound)
						{
							m_oCCsNotInTheMetadata.Add(sName);
						}
					}
				}
			}

			return oRes;
		}

		/// <summary>
		/// Because Init gets a null statement, m_aCCDefs stays empty and every catalog constraint
		/// becomes a DROP. Each DROP is queued as a "D" command in the DropCC order, stopping at
		/// the first failure.
		/// </summary>
		public static Result ClearAllCheckConstraint(CDBProvider oProvider, String sOwner, string sTable)
		{
			Result oRes = Result.Success;

			StringCollection oAlterStmts = null;
			
			//	Initialise a new CC object
			MDCheckConstraintCollection oCC = new MDCheckConstraintCollection();

			oRes = oCC.Init(oProvider, sOwner, sTable, null);

			if (oRes.IsSuccess)
			{
				oRes = oCC.GetAlterStmts(sOwner, sTable, out oAlterStmts);
			}

			if (oRes.IsSuccess)
			{
				foreach (string sAlterStmt in oAlterStmts)
				{
					oRes = StaticHelpers.AddCommand(sOwner, sTable, "D", sAlterStmt, PendingModOrder.DropCC, oProvider);
					if (oRes.HasFailed)
					{
						break;
					}
				}
			}

			return oRes;
		} // static Result ClearAllCheckConstraint(Welririx.Core.Data.CDBProvider oProvider, String sOwner, string sTable)
		
		/// <summary>
		/// Emits the drops for catalog-only constraints first, then each parsed constraint's
		/// statements in parse order. oAlterStatements is non-null even on failure.
		/// </summary>
		public Result GetAlterStmts(string sDBOwner, string sDBTableName, out StringCollection oAlterStatements)
		{
			Result oRes = Result.Success;

			oAlterStatements = new StringCollection();

			// Build CIs that need to be dropped
			foreach (string sCIName in m_oCCsNotInTheMetadata)
			{
				string sAlterStmt = "ALTER TABLE " + sDBOwner.Replace(".", "_") + "." + sDBTableName + " DROP CONSTRAINT " + sCIName;
				oAlterStatements.Add(sAlterStmt);
			}

			// Now find each CI in the metaData
			foreach (object oCCAsObj in m_aCCDefs)
			{
				MDCheckConstraint oCC = (MDCheckConstraint)oCCAsObj;
				oRes = oCC.GetAlterStmt(sDBOwner, sDBTableName, ref oAlterStatements);
				
				if (oRes.HasFailed)
				{
					break;
				}
			}

			return oRes;
		}

		#region Class MDCheckConstraint
		/// <summary>
		/// One constraint from the statement. CompareWithDatabase sets its two flags, and
		/// GetAlterStmt uses them to choose add, drop then add, or nothing.
		/// </summary>
		public class MDCheckConstraint
		{
			#region Protected Declarations
			protected MDCheckConstraint()
			{			
			}
			#endregion // Protected Declarations

			#region Public Declarations
			public string m_sCheckConstraintName;
			#endregion // Public Declarations

			#region Private Declarations
			string m_sCheckConstraintText;
			/// <summary>
			/// Set only when CompareWithDatabase runs, meaning the catalog has a constraint of this
			/// name.
			/// </summary>
			bool m_bDefinedInTheDatabase;
			bool m_bMatchesDatabaseDefintion;
			#endregion Private Declarations

			#region Public Members
			public MDCheckConstraint(string sCheckConstraintName, string sCheckConstraintText)
			{
				m_sCheckConstraintName = sCheckConstraintName.ToUpper();
				m_sCheckConstraintText = sCheckConstraintText;
				m_bDefinedInTheDatabase = false;
				m_bMatchesDatabaseDefintion = false;
			} // public MDCheckConstraint (string sCheckConstraintName, string sCheckConstraintText)

			/// <summary>
			/// Normalises both texts and first tries an exact match. Otherwise it treats the
			/// metadata text as an IN list and checks it against a chain of ORed equalities.
			/// Example: "STATUSIN('A','B')" against catalog "STATUS='B'ORSTATUS='A'". Removing
			/// "STATUS='A'" then "STATUS='B'" leaves "OR", and stripping OR and the parentheses
			/// leaves "", which counts as a match.
			/// </summary>
			public Result CompareWithDatabase(string sDBText)
			{
				Result oRes = Result.Success;

				m_bDefinedInTheDatabase = true;
				string sMDText = null;
				string sComparableDBText = GetComparableTextFromDBString(sDBText);

				// Blank text is skipped here because UpperCaseAndRemoveSpace would read oSB[0] on
				// an empty result.
				if (m_sCheckConstraintText.Trim().Length > 0)
				{
					sMDText = GetComparableTextFromMDString(m_sCheckConstraintText);
				}
				else
				{
					sMDText = "";
				}

				if (sMDText.CompareTo(sComparableDBText) == 0)
				{
					m_bMatchesDatabaseDefintion = true;
				}
				else
				{
					int iLocOfIn = sMDText.IndexOf("IN(");
					if (iLocOfIn > -1
						&& sMDText.Length > iLocOfIn + 3)
					{
						string sComparableDBTextCpy = sComparableDBText;
						string sMDTextLeftOfIN = sMDText.Substring(0, iLocOfIn);
						// Takes the text between "IN(" and the final character, assumed to be ")",
						// and splits it on commas into options.
						string[] aListOptions = sMDText.Substring(iLocOfIn + 3, sMDText.Length - iLocOfIn - 4).Split(',');
						
						bool bFoundAMismatch = false;
						foreach (string sOption in aListOptions)
						{
							int iSizeBefore = sComparableDBTextCpy.Length;
							sComparableDBTextCpy = sComparableDBTextCpy.Replace(sMDTextLeftOfIN + "=" + sOption, "");
							int iSizeAfter = sComparableDBTextCpy.Length;

							// An option whose equality is absent from the catalog text leaves its
							// length unchanged and ends the check as a mismatch.
							if (iSizeBefore == iSizeAfter)
							{
								bFoundAMismatch = true;
								break;
							}
						}

						if (!bFoundAMismatch)
						{
							// When only OR and parentheses remain, every catalog equality was
							// covered by an option.
							sComparableDBTextCpy = sComparableDBTextCpy.Replace("OR", "").Replace("(", "").Replace(")", "");
							if (sComparableDBTextCpy.Length == 0)
							{
								m_bMatchesDatabaseDefintion = true;
							}
						}
					}
				}

				return oRes;
			} // public Result CompareWithDatabase(string sDBText)

			
			#region GetAlterStmt
			/// <summary>
			/// A constraint missing from the catalog gets ADD. A differing one gets DROP followed
			/// by ADD. A matching one adds nothing. The method always returns Success.
			/// </summary>
			public Result GetAlterStmt(string sDBOwner, string sDBTableName, ref StringCollection oAlterStatements)
			{
				Result oRes = Result.Success;

				string sAlterStmt = "ALTER TABLE " + sDBOwner.Replace(".", "_") + "." + sDBTableName + " ADD CONSTRAINT " + m_sCheckConstraintName + " CHECK(" + m_sCheckConstraintText + ")";
				string sDropStmt = "ALTER TABLE " + sDBOwner.Replace(".", "_") + "." + sDBTableName + " DROP CONSTRAINT " + m_sCheckConstraintName;
				
				if (m_bDefinedInTheDatabase)
				{
					if (!m_bMatchesDatabaseDefintion)
					{
						oAlterStatements.Add(sDropStmt);
						oAlterStatements.Add(sAlterStmt);
					}
				}
				else
				{
					oAlterStatements.Add(sAlterStmt);
				}

				return oRes;
			} // public Result GetAlterStmt(...)
			#endregion GetAlterStmt

			/// <summary>
			/// Upper-cases the text and removes spaces outside single-quoted literals, keeping
			/// literals exactly. A doubled quote toggles twice, so tracking stays aligned. It then
			/// strips one enclosing parenthesis pair, so "(a = 'x y')" becomes "A='x y'".
			/// </summary>
			private string UpperCaseAndRemoveSpace(string sInText)
			{
				StringBuilder oSB = new StringBuilder(sInText.Length);

				bool bIsInLiteral = false;
				for (int i = 0; i < sInText.Length; i++)
				{
					if (sInText[i] == '\'')
					{
						bIsInLiteral = !bIsInLiteral;
						oSB.Append(sInText[i]);
					}
					else if (bIsInLiteral)
					{
						oSB.Append(sInText[i]);
					}
					else
					{
						if (sInText[i] != ' ')
						{
							oSB.Append(sInText.ToUpper()[i]);
						}
					}
				}

				// remove '() around the parameter
				if (oSB[0] == '(' && oSB[oSB.Length - 1] == ')') // remove ( & )
				{
					oSB.Remove(0, 1);
					oSB.Remove(oSB.Length - 1, 1);
				}

				return oSB.ToString();
			} // private string UpperCaseAndRemoveSpace (string sInText)

			#region GetComparableTextFromDBString
			/// <summary>
			/// Catalog text also loses the square brackets SQL Server puts round identifiers, for
			/// example "[STATUS]" becomes "STATUS".
			/// </summary>
			private string GetComparableTextFromDBString(string sInText)
			{
				string sDBText = UpperCaseAndRemoveSpace (sInText);
				
				// replace bracket characters
				sDBText = sDBText.Replace("[", "").Replace("]", "");

				return sDBText;
			} // private string GetComparableTextFromDBString(string sInText)
			#endregion GetComparableTextFromDBString

			#region GetComparableTextFromMDString

			/// <summary>
			/// Metadata text only gets the shared normalisation; brackets are kept.
			/// </summary>
			private string GetComparableTextFromMDString(string sInText)
			{
				string sMDText = UpperCaseAndRemoveSpace(sInText);
				
				return sMDText;
			} // private string GetComparableTextFromMDString(string sInText)
			#endregion GetComparableTextFromMDString
			#endregion Public Members			
		} // public class MDCheckConstraint
		#endregion // Class MDCheckConstraint

		#endregion // MDCheckConstraintCollection
	}
}
