/*
 * Builds SQL Server or Oracle DDL text from table metadata held in loaded datasets, and orders
 * tables so that referenced tables come before the tables that reference them. Init or
 * LoadForSingleTable must run first to fill the metadata objects that MakeCreateTableStmt,
 * MakeIndexStmts and MakeDeleteNullRecStmt read by table key. Each Make method stores the target
 * vendor in m_PlatformVendor, and the private column and check-constraint helpers read it from
 * there, so they depend on that call order. The create statement is built as marked-up text:
 * column lines sit between ^^ markers and clauses carry #...# placeholders, which later steps
 * rewrite and finally strip. GetTablesInOrder queries foreign-key edges, extends them transitively
 * in batches, then writes a dependency order and sets aside tables caught in cycles.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

using System.Collections.Specialized;
using System.Collections;
using System.Data;

using Welririx.Core;
using Welririx.Core.Data;

namespace Welririx.MetaData {

	/// <summary>
	/// Generates create table statements with inline new lines based off of a oracle or 
	/// ms sql sqlserver database metadata.
	/// Determines circular references between tables.
	/// </summary>
	public class CDBStmtGen {
		// Constants
		private const int M_IFILEREADBLOCKSIZE = 2500;
		/// <summary>
		/// Prefixes for the three statements MakeCreateTableStmt builds; the schema-qualified table
		/// name is appended after each.
		/// </summary>
		private const string m_sCREATETABLEPARSE = "CREATE TABLE ";
		private const string m_sINSERTNULLREC = "INSERT INTO ";
		private const string m_sUPDATENULLREC = "UPDATE ";
		private const string m_sENDOFSTMT = "/**/";
		private const string m_sENDOFSTMT_REGEX = @"/\*\*/";

		// Member variables
		private MDUtil_Column m_oColumnInfo;
		private MDUtil_Constraint m_oConstraintInfo;
		private MDUtil_ChkConstraint m_oCheckCstInfo;
		private MDUtil_ChkConstraint_Domain m_oCheckCst_DomainInfo;
		private MDUtil_Index m_oIndexInfo;

		// The platform vendor the statements are generated for
		private PlatformVendor m_PlatformVendor = PlatformVendor.MsSQL;


        /// <summary>
        /// Built on the first read of CoreProductFamilies and then shared by every instance, since
        /// the field is static.
        /// </summary>
        private static StringCollection m_aCoreProductFamilies;
        /// <summary>
        /// Copy of CoreProductFamilyKeys taken by the constructor. GetTablesInOrder and the batched
        /// AddReferencedTables put it inside NOT IN (...) to leave out referenced tables of those
        /// families when bExcludeCoreProductFamilies is set.
        /// </summary>
        private string m_sCoreProductFamilies_SQLInArgument;
        public static string CoreProductFamilyKeys
        {
            get
            {
                // The keys are comma separated and unquoted, so the text can go straight inside a
                // SQL IN list of numeric keys.
                return "1019,1018,1077,1063,1056,1072,1054,1031"; // 8 Products 
            }
        }

        /// <summary>
        /// Returns eight product family names. The collection is created lazily and the same object
        /// is returned on every later call, so any change a caller makes to it persists.
        /// </summary>
        public static StringCollection CoreProductFamilies
        {
            get
            {
                if ( m_aCoreProductFamilies == null ) 
                {
                    m_aCoreProductFamilies = new StringCollection();
                    m_aCoreProductFamilies.Add( "Core" );
                    m_aCoreProductFamilies.Add( "Core.AccessControl" );
                    m_aCoreProductFamilies.Add( "Core.AgencyVariables" );
                    m_aCoreProductFamilies.Add( "Core.Attachments" );
                    m_aCoreProductFamilies.Add( "Core.License" );
                    m_aCoreProductFamilies.Add( "MetaData" );
                    m_aCoreProductFamilies.Add( "Property" );
                    m_aCoreProductFamilies.Add( "Resources" );
                }

                return m_aCoreProductFamilies;
            }
        }

		/// <summary>
		/// Table metadata, set by Init or LoadForSingleTable. The Make methods read it to find each
		/// table's name, product family and null-record flag.
		/// </summary>
		public MDUtil_Table m_oTableInfo;
        /// <summary>
        /// Carriage return plus line feed. It is the line break inside generated statements, and
        /// split into its two characters it breaks the create statement into lines for the identity
        /// rewrite.
        /// </summary>
        private string m_sCR = (((char)(13)).ToString() + ((char)(10)).ToString());

		//=========================================================
		// CDBStmtGen
		//---------------------------------------------------------
		public CDBStmtGen() {
            m_sCoreProductFamilies_SQLInArgument = CoreProductFamilyKeys;
            UniqueNameCache.Instance.Clear();
		}
		/// <summary>
		/// Must run before the Make methods. The provider-backed metadata objects are created
		/// first. When the metadata cache service reports a cache, they are replaced by its shared
		/// objects and nothing is loaded here; otherwise each object loads all rows. Results are
		/// combined with +=, so the returned Result reflects every load that ran.
		/// </summary>
		public Result Init(CDBProvider oProvider) {
			Result eReturn = Result.Success;
			m_oTableInfo = new MDUtil_Table(oProvider);
			m_oColumnInfo = new MDUtil_Column(oProvider);
			m_oConstraintInfo = new MDUtil_Constraint(oProvider);
			m_oCheckCstInfo = new MDUtil_ChkConstraint(oProvider);
			m_oCheckCst_DomainInfo = new MDUtil_ChkConstraint_Domain(oProvider);
			m_oIndexInfo = new MDUtil_Index(oProvider);

            if ( MetadataCacheService.IsMetadataCacheAvailable )
            {
                // Get Metadata Cache
                m_oTableInfo = MetadataCacheService.Current.TableInfo;
                m_oColumnInfo = MetadataCacheService.Current.ColumnInfo;
                m_oConstraintInfo = MetadataCacheService.Current.ConstraintInfo;
                m_oCheckCstInfo = MetadataCacheService.Current.CheckCstInfo;
                m_oCheckCst_DomainInfo = MetadataCacheService.Current.CheckCst_DomainInfo;
                m_oIndexInfo = MetadataCacheService.Current.IndexInfo;

            }
            else
            {
                // Each load runs only while all earlier ones succeeded, so a failure leaves the
                // later objects created but not loaded.
                if (eReturn.IsSuccess) { eReturn += m_oTableInfo.LoadAll(); }
                if (eReturn.IsSuccess) { eReturn += m_oColumnInfo.LoadAll(); }
                if (eReturn.IsSuccess) { eReturn += m_oConstraintInfo.LoadAll(); }
                if (eReturn.IsSuccess) { eReturn += m_oCheckCstInfo.LoadAll(); }
                if (eReturn.IsSuccess) { eReturn += m_oCheckCst_DomainInfo.LoadAll(); }
                if (eReturn.IsSuccess) { eReturn += m_oIndexInfo.LoadAll(); }
            }
			return eReturn;
		}

		//=========================================================
		// ConvertToSqlType
		//---------------------------------------------------------
		public static string ConvertToSqlType(string sSqlType, PlatformVendor type, out bool bRequiresSearchColumn) {
            // Maps a metadata type, given as its full name or its one-letter code, to the vendor's
            // column type; the caller adds any size suffix. An unknown code, or a vendor other
            // than MsSQL and Oracle, returns an empty string. Only LVARCHARSRCH (L) sets
            // bRequiresSearchColumn, which makes AddColumnToCreateTblStmt add a companion _SEARCH
            // column. Example: V becomes NVARCHAR on MsSQL and NVARCHAR2 on Oracle.
            bRequiresSearchColumn = false;
			string sConvertedType = "";

            if (type == PlatformVendor.MsSQL)
            {
                // The first four tests stand alone, and the rest form one else-if chain attached
                // to the SHORT test. Each code matches at most one test, so the result equals that
                // of a single chain; for example, LONG sets BIGINT and nothing later matches.
                if (sSqlType == "LONG" || sSqlType == "G") { sConvertedType = "BIGINT"; }
                if (sSqlType == "CURRENCY" || sSqlType == "C") { sConvertedType = "MONEY"; }
                if (sSqlType == "DECIMAL" || sSqlType == "D") { sConvertedType = "DECIMAL"; }
                if (sSqlType == "SHORT" || sSqlType == "S") { sConvertedType = "SMALLINT"; }
                else if (sSqlType == "TIMESTAMP" || sSqlType == "T") { sConvertedType = "DATETIME"; }
                else if (sSqlType == "LVARCHAR" || sSqlType == "N") { sConvertedType = "NVARCHAR(MAX)"; }
                else if (sSqlType == "LVARCHARSRCH" || sSqlType == "L") { sConvertedType = "NVARCHAR(MAX)"; bRequiresSearchColumn = true; }
                else if (sSqlType == "LVARBINARY" || sSqlType == "Y") { sConvertedType = "IMAGE"; }
                else if (sSqlType == "FLOAT8" || sSqlType == "F") { sConvertedType = "FLOAT"; }
                else if (sSqlType == "VARCHAR" || sSqlType == "V") { sConvertedType = "NVARCHAR"; }
                else if (sSqlType == "INTEGER" || sSqlType == "I") { sConvertedType = "INTEGER"; }
            }
            else if (type == PlatformVendor.Oracle)
            {
                // Integer types map to NUMBER with a digit count: 19 for LONG, 9 for INTEGER and 5
                // for SHORT. Timestamps map to DATE, and long text maps to CLOB.
                if (sSqlType == "LONG" || sSqlType == "G") { sConvertedType = "NUMBER(19)"; }
                if (sSqlType == "CURRENCY" || sSqlType == "C") { sConvertedType = "DECIMAL(19, 4)"; }
                if (sSqlType == "DECIMAL" || sSqlType == "D") { sConvertedType = "DECIMAL"; }
                if (sSqlType == "SHORT" || sSqlType == "S") { sConvertedType = "NUMBER(5)"; }
                else if (sSqlType == "TIMESTAMP" || sSqlType == "T") { sConvertedType = "DATE"; }
                else if (sSqlType == "LVARCHAR" || sSqlType == "N") { sConvertedType = "CLOB"; }
                else if (sSqlType == "LVARCHARSRCH" || sSqlType == "L") { sConvertedType = "CLOB"; bRequiresSearchColumn = true; }
                else if (sSqlType == "LVARBINARY" || sSqlType == "Y") { sConvertedType = "BLOB"; }
                else if (sSqlType == "FLOAT8" || sSqlType == "F") { sConvertedType = "FLOAT"; }
                else if (sSqlType == "VARCHAR" || sSqlType == "V") { sConvertedType = "NVARCHAR2"; }
                else if (sSqlType == "INTEGER" || sSqlType == "I") { sConvertedType = "NUMBER(9)"; }
            }			
			return sConvertedType;
		}

		//=========================================================
		// LoadForSingleTable
		//---------------------------------------------------------
		public Result LoadForSingleTable(int iTableKey, CDBProvider oProvider) {
			// An alternative to Init that reads metadata for one table only, always from the
			// provider and never from the metadata cache. Domain check constraints are loaded in
			// full, because AddColumnToCreateTblStmt looks them up by domain key rather than by
			// table key. Each Result replaces the previous one, so the value returned is that of
			// the last load attempted.
			Result eReturn = Result.Success;
			m_oTableInfo = new MDUtil_Table(oProvider);
			m_oColumnInfo = new MDUtil_Column(oProvider);
			m_oConstraintInfo = new MDUtil_Constraint(oProvider);
			m_oCheckCstInfo = new MDUtil_ChkConstraint(oProvider);
			m_oCheckCst_DomainInfo = new MDUtil_ChkConstraint_Domain(oProvider);
			m_oIndexInfo = new MDUtil_Index(oProvider);
			if (eReturn.IsSuccess) { eReturn = m_oTableInfo.LoadData(iTableKey); }
			if (eReturn.IsSuccess) { eReturn = m_oColumnInfo.LoadData(iTableKey); }
			if (eReturn.IsSuccess) { eReturn = m_oConstraintInfo.LoadData(iTableKey); }
			if (eReturn.IsSuccess) { eReturn = m_oCheckCstInfo.LoadData(iTableKey); }
			if (eReturn.IsSuccess) { eReturn = m_oCheckCst_DomainInfo.LoadAll(); }
			if (eReturn.IsSuccess) { eReturn = m_oIndexInfo.LoadData(iTableKey); }
			
			return eReturn;
		}

		//=========================================================
		// MakeCreateTableStmt
		//---------------------------------------------------------
		public Result MakeCreateTableStmt(int iTableKey, PlatformVendor ePlatformVendor, out string sRtrnCreateTblStmt, 
										  out string sRtrnInsertNullRec, out string sRtrnUpdateNullRec) {
			// Builds the CREATE TABLE text for one table and, when the table has a null record, an
			// INSERT and an UPDATE for that record. Columns are added first as ^^-marked lines.
			// Key, unique and check clauses are then built from templates whose #...# placeholders
			// collect columns until a final regex strips them. All three outs are always assigned.
			// Requires a loaded table row for iTableKey; otherwise the [0] index below throws.
			Result eReturn = Result.Success;
			sRtrnInsertNullRec = "";
			sRtrnUpdateNullRec = "";

			bool bHasNullRec = false;
			string sCreateTable = "";
			string sInsertNullRec = "";
			string sUpdateNullRec = "";
			string sSetIDOnOff = "";
			string sProdFamilyName = "";
			string sTableName = "";
			string sCheckConstraintTotal = "";
			string sCheckConstraintTotalEnum = "";
			
			// Stored for GetCheckConstraints and AddColumnToCreateTblStmt, which read the vendor
			// from this field rather than from a parameter.
			m_PlatformVendor = ePlatformVendor;
			
			// Keep track of the column name associated with the values that may go into the null record
			Hashtable htNullRecColumnData = new Hashtable();

			DataRow[] oRows;
			DataRow oRowTable;

			string sPKTemplate;
			string sPKreplace;
			string sFKreplace;
			string sFKTemplate;
			string sAKTemplate;
			string sAKreplace;
			bool bFoundPK;
			bool bFoundPKColumn;
			bool bFoundAK;
			bool bIdentityInsertSet;
			string sConstraintKeyPrevious;

			string sConstraintType;
			string sRefColumn;
			string sRefTableName;
			string sColOrder;
			string sRefProd;
			string sColumn;
			string sDeleteRule;
			
			// Identity field changes
			string sIDSeed;
			string sIDStep;
			bool bRefTableDeployable = false;
			bool bFoundIdentity;
			string sIDAlter = "";

			if (eReturn.IsSuccess) {
				// Get the table name
				oRowTable = m_oTableInfo.m_oDataSet.Tables[0].Select("TABLEKEY = " + iTableKey.ToString())[0];
				// Product family names become schema names: upper-cased, with dots turned into
				// underscores, so Core.License becomes CORE_LICENSE.
				sProdFamilyName = oRowTable["PFNAME"].ToString().ToUpper().Replace(".", "_");
				// The line break after the name puts the opening parenthesis on a new line. The
				// identity rewrite relies on this to isolate the first column, and the null-record
				// statements trim it off.
				sTableName = oRowTable["NAME"].ToString() + this.m_sCR;

				// Get the table, constraint, and index info.
				// Build the create table table_name (blah, blah)
				MDUtil_Table.HasNullRec(oRowTable, ref bHasNullRec);
				sCreateTable = m_sCREATETABLEPARSE + sProdFamilyName + "." + sTableName + "(";
				if (bHasNullRec) {
					sInsertNullRec = m_sINSERTNULLREC + sProdFamilyName.Trim() + "." + sTableName.Trim() + "(";
					sUpdateNullRec = m_sUPDATENULLREC + sProdFamilyName.Trim() + "." + sTableName.Trim() + " SET ";
				}

				int iColumnCount = 0;
				// Columns follow the row order returned by Select. Each call appends one column
				// line, or two for a search column, and records the column in htNullRecColumnData
				// when the table has a null record; iColumnCount tells the helper whether a
				// separator is needed.
				oRows = m_oColumnInfo.m_oDataSet.Tables[0].Select("TABLEKEY = " + iTableKey.ToString());
				foreach (DataRow oRowCol in oRows) {
					
					eReturn =  AddColumnToCreateTblStmt(bHasNullRec, oRowCol, ref iColumnCount, ePlatformVendor, 
												ref sCheckConstraintTotal, ref sCheckConstraintTotalEnum, false, 
												ref sCreateTable, ref htNullRecColumnData);
					// No more columns are added after the first failure, but the constraint steps
					// below still run.
					if (eReturn.HasFailed) {
						break;
					}
				}
							
				// Add Constraints
				sPKTemplate = "PRIMARY KEY(#COLNAME#)";
				// Each template keeps a placeholder after its last column so the next row can
				// insert before it. Example: primary key columns A then B give PRIMARY
				// KEY(A#COLNAME#), then PRIMARY KEY(A, B#COLNAME#), and the cleanup regex leaves
				// PRIMARY KEY(A, B).
				sPKreplace = "";
				sFKTemplate = "FOREIGN KEY(#COLNAME#) REFERENCES #REFTBLNAME#";
				sFKreplace = "";
				sAKTemplate = "UNIQUE (#COLNAME#)";
				sAKreplace = "";
				oRows = m_oConstraintInfo.m_oDataSet.Tables[0].Select("TABLEKEY = " + iTableKey.ToString());
				bFoundPK = false;
				bFoundPKColumn = false;
				// Shared by the foreign key and unique branches, which use it to notice when
				// consecutive rows start a new constraint.
				sConstraintKeyPrevious = "";
				bFoundAK = false;
				bIdentityInsertSet = false;
				foreach (DataRow oRowConstr in oRows) {
					
					// Reset for every row. A foreign key is written only when REFTBLSTATUS is 1 or
					// 3; a null status leaves the flag false.
					bRefTableDeployable = false;
					
					sColOrder = oRowConstr["COLORDER"].ToString();
					sColumn = null;
					MDUtil_Constraint.GetColumnName(oRowConstr, ref sColumn);
					sConstraintType = oRowConstr["TYPE"].ToString();
					string sConstrKey = oRowConstr["CONSTRAINTKEY"].ToString();
					sIDSeed = oRowConstr["IDSEED"].ToString();
					sIDStep = oRowConstr["IDSTEP"].ToString();
					
					sDeleteRule = oRowConstr["DELETERULE"].ToString();
					
					sRefColumn = null;
					// Reset for every row, so only the row whose column was rewritten can set up
					// the IDENTITY_INSERT wrapper below.
					bFoundIdentity = false;
					MDUtil_Constraint.GetRefColumnName(oRowConstr, ref sRefColumn);
					sRefTableName = oRowConstr["REFTBLNAME"].ToString();
					sRefProd = oRowConstr["REFPRODFAMILY"].ToString().ToUpper().Replace(".", "_");
					object oRefTblStatus = oRowConstr["REFTBLSTATUS"];
					if (oRefTblStatus != DBNull.Value) {
						if (oRefTblStatus.ToString().CompareTo("1")==0 || oRefTblStatus.ToString().CompareTo("3")==0) {
							bRefTableDeployable = true;
						}
					}
										
					// Add the constraint
					if (sConstraintType == "P") {
						// Only MSSQL can create in statement
						if (m_PlatformVendor == PlatformVendor.MsSQL) {
							// Only the first primary key row with a nonzero seed is considered.
							// bFoundPK is then set even if no column line matches, so later key
							// columns never get IDENTITY.
							if (sIDSeed!=null && sIDSeed!="" && sIDSeed != "0" && !bFoundPK) {
								StringBuilder oNewStmt = new StringBuilder();
								// The replace first moves the first column, which is joined to the
								// opening parenthesis, onto a line of its own so it can be matched
								// like the others. Splitting on both the CR and LF characters
								// leaves an empty string between them, which the s != "" test
								// skips.
								string[] sLines = sCreateTable.Replace("(^^", "(\r\n^^").Split(m_sCR.ToCharArray());
								foreach (string s in sLines) {
									if (s!="") {
										if (s.StartsWith("^^")) {
											string sTemp = s.Replace("^^", "");
											// The column name is the text before the first space,
											// compared case-insensitively with the key column.
											// Example: the line ^^ID INTEGER NOT NULL^^, with seed
											// 1 and step 1 becomes ^^ID INTEGER IDENTITY(1,1) ^^,
											// which drops NOT NULL and keeps a trailing comma as
											// the separator.
											string sLineColumnName = sTemp.Substring(0, sTemp.IndexOf(" ")).TrimEnd();
											string sSub = "";
											if (sLineColumnName.ToUpper() == sColumn.ToUpper()) {
												sSub = sTemp.Replace(" NOT NULL", "");
												sSub = sSub.TrimEnd(',');
												sSub = "^^" + sSub + " IDENTITY(" + sIDSeed + "," + sIDStep + ") ^^,";
												bFoundIdentity = true;
											}
											else {
												sSub = s;
											}
											oNewStmt.AppendLine(sSub);
										}
										else {
											oNewStmt.AppendLine(s);
										}
									}
								}
								// Rejoins the lines and puts the first column back after the
								// parenthesis. It then trims trailing line breaks, spaces and a
								// comma, which the rewritten line adds when it is the last column.
								// AppendLine ends each line with Environment.NewLine.
								sCreateTable = oNewStmt.ToString().Replace("(\r\n^^", "(^^").TrimEnd(m_sCR.ToCharArray()).Trim().TrimEnd(',');

								bFoundPK = true;
							}
						}
						else if (m_PlatformVendor == PlatformVendor.Oracle) {
							if (sIDSeed!=null && sIDSeed!="" && sIDSeed != "0" && !bFoundPK) {
								// No column is changed for Oracle. Instead, a CREATE SEQUENCE
								// named ZEQ_ plus the table name, with its own leading semicolon,
								// is appended after the create statement. sTableName still carries
								// the line break added above, so the 26-character test and cut
								// count those two characters as well.
								if (sTableName.Length>26) {
									sIDAlter = ";" + m_sCR + "CREATE SEQUENCE " + sProdFamilyName + ".ZEQ_" + sTableName.Substring(0,26) + 
										" INCREMENT BY " + sIDStep + 
										" START WITH " + sIDSeed;
								}
								else {
									sIDAlter = ";" + m_sCR + "CREATE SEQUENCE " + sProdFamilyName + ".ZEQ_" + sTableName + 
										" INCREMENT BY " + sIDStep + 
										" START WITH " + sIDSeed;
								}
								bFoundPK = true;
							}
						}
						// Each primary key row adds its column to a single PRIMARY KEY clause; the
						// first column goes in without a comma.
						if (!bFoundPKColumn) { 
							sPKreplace = sPKTemplate;
							sPKreplace = sPKreplace.Replace("#COLNAME#", (sColumn + "#COLNAME#")); 
							bFoundPKColumn = true; 
						}
						else { 
							sPKreplace = sPKreplace.Replace("#COLNAME#", (", " + sColumn + "#COLNAME#")); 
						}

						if (bHasNullRec) {
							// IDENTITY_INSERT is prepared only on MsSQL, and only for the column
							// that received IDENTITY, so the null record can set that column's
							// value explicitly.
							if (bFoundIdentity && ePlatformVendor == PlatformVendor.MsSQL && sIDSeed!=null && sIDSeed!="" && sIDSeed != "0" && !bIdentityInsertSet) {
								sSetIDOnOff = "SET IDENTITY_INSERT " + sProdFamilyName + "." + sTableName;
								bIdentityInsertSet = true;
							}
							// Primary key columns get the value 1 and are marked as keys, so the
							// INSERT includes them and the UPDATE uses them in its WHERE clause.
							// ColumnInNullRec is a struct, so the entry is copied out, changed and
							// stored back. The column must already be in the table;
							// AddColumnToCreateTblStmt adds every non-search column.
							ColumnInNullRec oInfoIDInsert = (ColumnInNullRec)htNullRecColumnData[sColumn];
							oInfoIDInsert.bRequired = true; 
								oInfoIDInsert.iValueAsInt = 1; 
								oInfoIDInsert.isKey = true;
							htNullRecColumnData.Remove(sColumn); 
							htNullRecColumnData.Add(sColumn, oInfoIDInsert);
						}						
						
					}
					else if (sConstraintType == "F") {

						if (bRefTableDeployable) {
							// Rows of one foreign key share CONSTRAINTKEY and are expected to be
							// consecutive. A new key closes the previous clause and starts another
							// with #key# and #keyFKs# markers, while a repeated key adds a column
							// on each side. Example: key 42 with columns A, B referencing X, Y of
							// T gives FOREIGN KEY(A, B#42#) REFERENCES F.T(X, Y#42FKs#) before
							// cleanup.
							if (sConstrKey.CompareTo(sConstraintKeyPrevious) != 0) {
								if (sFKreplace.Length != 0) {
									sFKreplace = sFKreplace.Replace("#COLNAME#", "");
									sFKreplace += "," + m_sCR;
								}
								sFKreplace += sFKTemplate;
								// ON DELETE CASCADE is appended before the placeholders are
								// filled, so it ends up after the REFERENCES part of this clause.
								if (sDeleteRule.CompareTo("C") == 0) {
									sFKreplace += " ON DELETE CASCADE";
								}
								sFKreplace = sFKreplace.Replace("#COLNAME#", sColumn + "#" + sConstrKey + "#");
								sFKreplace = sFKreplace.Replace("#REFTBLNAME#", sRefProd + "." + sRefTableName + "(" + sRefColumn + "#" + sConstrKey + "FKs#)");
								sConstraintKeyPrevious = sConstrKey;
							}
							else {
								sFKreplace = sFKreplace.Replace("#" + sConstrKey + "#", ", " + sColumn + "#" + sConstrKey + "#");
								sFKreplace = sFKreplace.Replace("#" + sConstrKey + "FKs#", ", " + sRefColumn + "#" + sConstrKey + "FKs#");
							}
						}

						if (bHasNullRec && bRefTableDeployable) {
							// A foreign key column's null-record value becomes 1. It enters the
							// INSERT only if it is NOT NULL or has a default, because bRequired
							// keeps the value set for the column.
							ColumnInNullRec oInfoFKInsert = (ColumnInNullRec)htNullRecColumnData[sColumn];
							oInfoFKInsert.iValueAsInt = 1;
							htNullRecColumnData.Remove(sColumn); 
							htNullRecColumnData.Add(sColumn, oInfoFKInsert);
						}
					}
					else if (sConstraintType == "U") {
						// The first row of each unique constraint starts a UNIQUE clause. Rows of
						// one constraint share a CONSTRAINTKEY and arrive together, so a repeat of
						// the same key adds the column to that clause.
						if (!bFoundAK || sConstrKey.CompareTo(sConstraintKeyPrevious) != 0) {
							if (sAKreplace.Length != 0) {
								sAKreplace = sAKreplace.Replace("#COLNAME#", "");
								sAKreplace += "," + m_sCR;
							}
							sAKreplace += sAKTemplate;
							sAKreplace = sAKreplace.Replace("#COLNAME#", sColumn + "#" + sConstrKey + "#");
							sConstraintKeyPrevious = sConstrKey;
							bFoundAK = true;
						}
						else {
							// On a continuing row, a column order above 16 clears all UNIQUE text
							// built so far, earlier constraints included. Otherwise the column
							// joins the current clause through its #key# marker. Int32.Parse
							// throws if COLORDER is not a number.
							if (Int32.Parse(sColOrder) > 16) { sAKreplace = ""; }
							else { sAKreplace = sAKreplace.Replace("#" + sConstrKey + "#", ", " + sColumn + "#" + sConstrKey + "#"); }
						}
						if (bHasNullRec) {
							// Unique columns are made required with the value 1 but are not marked
							// as keys, so they appear in the INSERT and in the UPDATE SET list,
							// not in the WHERE clause.
							ColumnInNullRec oInfoAKInsert = (ColumnInNullRec)htNullRecColumnData[sColumn];
							oInfoAKInsert.bRequired = true;
								oInfoAKInsert.iValueAsInt = 1;
							htNullRecColumnData.Remove(sColumn); 
							htNullRecColumnData.Add(sColumn, oInfoAKInsert);
						}

						
					}
				}
			
				// Check constraints whose TABLEKEY or TABLEKEY2 is this table are added to the
				// totals. The totals may already hold domain constraints added during the column
				// step.
				DataRow[] oCCRows = m_oCheckCstInfo.m_oDataSet.Tables[0].Select("TABLEKEY = " + iTableKey.ToString() + " OR TABLEKEY2 = " + iTableKey.ToString());
				GetCheckConstraints(oCCRows, ref sCheckConstraintTotal, ref sCheckConstraintTotalEnum);

				// Remove any extra keys
				Regex regexClean = new Regex(@"#\w+#", RegexOptions.Compiled | RegexOptions.Multiline);
				// Removes any #word# token from all five clause lists, which clears every leftover
				// column and key marker.
				sPKreplace = regexClean.Replace(sPKreplace, "");
				sFKreplace = regexClean.Replace(sFKreplace, "");
				sAKreplace = regexClean.Replace(sAKreplace, "");
				sCheckConstraintTotalEnum = regexClean.Replace(sCheckConstraintTotalEnum, "");
				sCheckConstraintTotal = regexClean.Replace(sCheckConstraintTotal, "");
				
				// Append constraints to create statement
				if (sPKreplace.Length != 0) {
					// Clauses follow the columns in a fixed order: primary key, foreign keys,
					// unique, static checks, then enum checks.
					sCreateTable = sCreateTable + ", " + m_sCR + sPKreplace;
				}
				if (sFKreplace.Length != 0) {
					sCreateTable = sCreateTable + "," + m_sCR + sFKreplace;
				}
				if (sAKreplace.Length != 0) {
					sCreateTable = sCreateTable + "," + m_sCR + sAKreplace;
				}
				if (sCheckConstraintTotal.Length != 0) {
					sCreateTable = sCreateTable + "," + m_sCR + sCheckConstraintTotal;
				}
				if (sCheckConstraintTotalEnum.Length != 0) {
					sCreateTable = sCreateTable + "," + m_sCR + sCheckConstraintTotalEnum;
				}
				
				sCreateTable = sCreateTable + ")";
				// The ^^ markers are removed only after the identity rewrite has used them. The
				// Oracle sequence goes after the closing parenthesis.
				sCreateTable = sCreateTable.Replace("^^", "");
				sCreateTable = sCreateTable + sIDAlter;
			}
			if (eReturn.IsSuccess) {
				if (bHasNullRec) {
					string sInsertColumns = "";
					string sInsertValues = "";
					string sUpdateWhere = "";
					string sSeparator = "";
					string sWhere;
					string sDateConvert;
					bool bUpdateRecord = false;
					// Hashtable enumeration does not follow insertion order, so null-record
					// columns can come in any order. Each column and its value are appended in the
					// same pass, so they stay aligned.
					IDictionaryEnumerator oNullRecColumn = htNullRecColumnData.GetEnumerator();
					while (oNullRecColumn.MoveNext()) {
						sDateConvert = "GetDate()";
						if (m_PlatformVendor == PlatformVendor.Oracle)
						{
							sDateConvert = "SYSDATE";
						}
						ColumnInNullRec oInfo = (ColumnInNullRec)oNullRecColumn.Value;
						// Only required columns and columns with a default are written. The value
						// is the default if there is one; otherwise a space for strings; otherwise
						// 1 for key date columns or the current date for other date columns;
						// otherwise iValueAsInt, which is 0 unless a key step set it to 1.
						if (oInfo.bRequired || oInfo.sDefaultValue.Length > 0) {
							// Add all keys
							if (sInsertColumns.Length > 0) {		// keys
								sInsertColumns += ",";
								sInsertValues += ",";
							}
							sInsertColumns += (string)oNullRecColumn.Key;
							if (oInfo.sDefaultValue.Length > 0) {
								sInsertValues += oInfo.sDefaultValue;
							}
							else if (oInfo.bIsString) {
								sInsertValues += "' '";
							}
							else if (oInfo.bIsDttm) {
								if (oInfo.isKey) {
									sInsertValues += 1;
								}
								else {
									sInsertValues += sDateConvert;
								}
							}
							else {
								sInsertValues += oInfo.iValueAsInt;
							}
							// Append to update statement
							if (!oInfo.isKey) {
								if (oInfo.sDefaultValue.Length > 0) {
									sUpdateNullRec += sSeparator + (string)oNullRecColumn.Key + "=" + oInfo.sDefaultValue;
									
								}
								else if (oInfo.bIsString) {
									sUpdateNullRec += sSeparator + (string)oNullRecColumn.Key + "=' '";
								}
								else if (oInfo.bIsDttm) {
									sUpdateNullRec += sSeparator + (string)oNullRecColumn.Key + "=" + sDateConvert;
								}
								else {
									sUpdateNullRec += sSeparator + (string)oNullRecColumn.Key + "=" + oInfo.iValueAsInt;
								}
								if (sSeparator.Length == 0) { sSeparator = ","; }
								bUpdateRecord = true;
							}
							else {
								sWhere = " WHERE ";
								if (sUpdateWhere.Length > 0) { sWhere = " AND "; }
								if (oInfo.bIsString) {
									sUpdateWhere += sWhere + (string)oNullRecColumn.Key + "=' '";
								}
								else if (oInfo.bIsDttm) {
									sUpdateWhere += sWhere + (string)oNullRecColumn.Key + "=1";
								}
								else {
									sUpdateWhere += sWhere + (string)oNullRecColumn.Key + "=" + oInfo.iValueAsInt;
								}
							}
						}
					}
					
					// Set up the appropriate statements
					sInsertNullRec += sInsertColumns + ") VALUES(" + sInsertValues + ");";
					// On MsSQL with an identity key, the insert is wrapped between SET
					// IDENTITY_INSERT ... ON and OFF so the key value 1 can be inserted.
					if (sSetIDOnOff.Length > 0) {
						sRtrnInsertNullRec = sSetIDOnOff + " ON;" + sInsertNullRec + sSetIDOnOff + " OFF;";
					}
					else {
						sRtrnInsertNullRec = sInsertNullRec;
					}
					// With no non-key columns, the update output is the WHERE text alone, without
					// UPDATE or SET. If there is no key either, it is empty.
					if (bUpdateRecord) {
						sRtrnUpdateNullRec += sUpdateNullRec + sUpdateWhere;
					}
					else {
						sRtrnUpdateNullRec = sUpdateWhere;
					}
				}
			}
			
			// Output the string
			sRtrnCreateTblStmt = sCreateTable + ";";
			return eReturn;
		}

		//=========================================================
		// MakeIndexStmts
		//---------------------------------------------------------
		public Result MakeIndexStmts(int iTableKey, PlatformVendor ePlatformVendor, out string sRtrnIndexStmt) {
			// Builds CREATE INDEX statements for one table from index rows, one row per indexed
			// column. Rows of one index must be consecutive: a change of NAME closes the previous
			// statement with ); and starts another. On Oracle the index name is schema-qualified.
			// Example on MsSQL: index IX1 on A and B gives CREATE INDEX IX1 ON PF.T(A,B); and no
			// rows give an empty string.
			Result eReturn = Result.Success;
			string sCreateIndex = "";
			DataRow[] oRows;
			string sColumn = "";
			string sColOrder;
			string sTableName;
			string sUniqueFlag;
			string sIndexName;
			string sProdFamily;
			
			m_PlatformVendor = ePlatformVendor;


			if (eReturn.IsSuccess) {
				int iCount = 0;
				// Starting value for the name comparison, so the first row counts as a new index
				// unless its name equals this value.
				string sIndexNameCompare = "Blank";
				// Get the indexes per table
				oRows = m_oIndexInfo.m_oDataSet.Tables[0].Select("TABLEKEY = " + iTableKey.ToString());
				foreach (DataRow oRowIndex in oRows) {
					sTableName = oRowIndex["TABLENAME"].ToString();
					sUniqueFlag = oRowIndex["UNIQUEFLAG"].ToString();
					sIndexName = oRowIndex["NAME"].ToString();
					sColOrder = oRowIndex["COLORDER"].ToString();
					sColumn = null;
					MDUtil_Index.GetColumnName(oRowIndex, ref sColumn);
					sProdFamily = oRowIndex["PRODFAMILY"].ToString().ToUpper().Replace(".", "_");
					
					bool bNewName = true;
					if (sIndexName.CompareTo(sIndexNameCompare) == 0) { bNewName = false; }
					sIndexNameCompare = sIndexName;
					
					string sType = null;
					if (oRowIndex["TYPE"]!=null) {
						sType = oRowIndex["TYPE"].ToString();
					}
					
					if (bNewName) { 
						iCount++;
						// Each statement after the first closes the one before it; the last one is
						// closed after the loop.
						if (iCount > 1) {
							sCreateIndex += ");" + m_sCR;
						}
						if (sUniqueFlag == "Y") { sCreateIndex += "CREATE UNIQUE INDEX "; }
						else { sCreateIndex += "CREATE INDEX "; }

						if (ePlatformVendor == PlatformVendor.MsSQL) {
							sCreateIndex += sIndexName + " ON " + sProdFamily + "." + sTableName + "(" + sColumn;
						}
						else {
							// On Oracle, a column of type N, V or L is indexed as UPPER(column);
							// later columns of the same index follow the same rule below.
							if (sType != null && (sType == "N" || sType == "V" || sType == "L") ) {
								sCreateIndex += sProdFamily + "." + sIndexName + " ON " + sProdFamily + "." + sTableName + "( UPPER(" + sColumn + ") ";
							}
							else {
								sCreateIndex += sProdFamily + "." + sIndexName + " ON " + sProdFamily + "." + sTableName + "(" + sColumn;
							}
						}
					}
					else {
						if (ePlatformVendor == PlatformVendor.MsSQL) {
							sCreateIndex = sCreateIndex + "," + sColumn;
						}
						else {
							if (sType != null && (sType == "N" || sType == "V" || sType == "L") ) {
								sCreateIndex = sCreateIndex + ", UPPER(" + sColumn + ") ";
							}
							else {
								sCreateIndex = sCreateIndex + "," + sColumn;
							}
						}
					}
				}
				if (sCreateIndex.Length != 0) {
					sCreateIndex += "); ";
				}
			}
			sRtrnIndexStmt = sCreateIndex;
			return eReturn;
		}
		
		//=========================================================
		// MakeDeleteNullRecStmt
		//---------------------------------------------------------
		public Result MakeDeleteNullRecStmt(int iTableKey, PlatformVendor ePlatformVendor, out string sDeleteNullRecStmt) {
			// Builds a DELETE for the null record by matching each primary key column to the value
			// MakeCreateTableStmt inserts for it: a single space for string types (L, V, N) and 1
			// for the rest. Example: keys ID (V) and N (I) give DELETE FROM PF.T WHERE ID = ' '
			// AND N = 1. Without primary key rows the result is an empty string.
			Result eReturn = Result.Success;
			m_PlatformVendor = ePlatformVendor;
			string sTableName = null;
			string sProdFamilyName = null;

			// Get the table Name from the table Key
			DataRow oRowTable = m_oTableInfo.m_oDataSet.Tables[0].Select("TABLEKEY = " + iTableKey.ToString())[0];
			sTableName = oRowTable["NAME"].ToString();
			sProdFamilyName = oRowTable["PFNAME"].ToString();
			sProdFamilyName = sProdFamilyName.Replace(".", "_");
				
			sDeleteNullRecStmt = "";
			DataRow[] oRows = m_oConstraintInfo.m_oDataSet.Tables[0].Select("TABLEKEY = " + iTableKey.ToString() + " AND TYPE = 'P'");
			if (oRows.Length > 0) {
				sDeleteNullRecStmt = "DELETE FROM " + sProdFamilyName + "." + sTableName + " WHERE ";
			}

			string sColumn = "";
			for (int x = 0; x < oRows.Length; x++) {
				string sColumnType = oRows[x]["COLSQLTYPE"].ToString();
				string sKeyValue = null;
				if (sColumnType == "L" || sColumnType == "V" || sColumnType == "N") { 
					sKeyValue = "' '"; 
				}
				else {
					sKeyValue = "1";
				}
				sColumn = sColumn + oRows[x]["COLNAME"] + " = " + sKeyValue;
				if (x < oRows.Length - 1) {
					sColumn = sColumn + " AND ";
				}
			}
			sDeleteNullRecStmt = sDeleteNullRecStmt + sColumn;
			return eReturn;
		}
		
		//=========================================================
		// GetTablesInOrderByProdFamilyName
		//---------------------------------------------------------
        public Result GetTablesInOrderByProdFamilyName(StringCollection oProdFamilies, CDBProvider oProvider, out ArrayList aTableKeysInOrder, out ArrayList aCircularRefTablKeys, bool bReadyForDeploymentOnly, bool bIncludeReferencedTables, bool bExcludeCoreProductFamilies)
        {
            // The shorter overloads pass false for bReadyForReleaseOnly and null for
            // LicensedTables.
            return GetTablesInOrderByProdFamilyName(oProdFamilies, oProvider, out aTableKeysInOrder, out aCircularRefTablKeys, bReadyForDeploymentOnly, bIncludeReferencedTables, bExcludeCoreProductFamilies, false, null);
        }
        public Result GetTablesInOrderByProdFamilyName(StringCollection oProdFamilies, CDBProvider oProvider, out ArrayList aTableKeysInOrder, out ArrayList aCircularRefTablKeys, bool bReadyForDeploymentOnly, bool bIncludeReferencedTables, bool bExcludeCoreProductFamilies, DataSet LicensedTables)
        {
            return GetTablesInOrderByProdFamilyName(oProdFamilies, oProvider, out aTableKeysInOrder, out aCircularRefTablKeys, bReadyForDeploymentOnly, bIncludeReferencedTables, bExcludeCoreProductFamilies, false, LicensedTables);
        }
        public Result GetTablesInOrderByProdFamilyName(StringCollection oProdFamilies, CDBProvider oProvider, out ArrayList aTableKeysInOrder, out ArrayList aCircularRefTablKeys, bool bReadyForDeploymentOnly, bool bIncludeReferencedTables, bool bExcludeCoreProductFamilies, bool bReadyForReleaseOnly)
        {
            return GetTablesInOrderByProdFamilyName(oProdFamilies, oProvider, out aTableKeysInOrder, out aCircularRefTablKeys, bReadyForDeploymentOnly, bIncludeReferencedTables, bExcludeCoreProductFamilies, bReadyForReleaseOnly, null);
        }
        public Result GetTablesInOrderByProdFamilyName(StringCollection oProdFamilies, CDBProvider oProvider, out ArrayList aTableKeysInOrder, out ArrayList aCircularRefTablKeys, bool bReadyForDeploymentOnly, bool bIncludeReferencedTables, bool bExcludeCoreProductFamilies, bool bReadyForReleaseOnly, DataSet LicensedTables)
        {
			// Turns product family names into a TBL.PRODFAMILYKEY IN (...) filter by looking up
			// their keys, optionally widens it with licensed table keys, and passes it to
			// GetTablesInOrder. If the lookup fails, GetTablesInOrder is not called and both outs
			// stay null.
			Result eReturn = Result.Success;
			DataSet oKeysSet = null;
            StringBuilder KeyList = new StringBuilder();
			string sIn = "";

            aTableKeysInOrder = null;
            aCircularRefTablKeys = null;
			

            if (oProdFamilies != null)
            {
                foreach (string sProdFam in oProdFamilies)
                {
                    if (KeyList.Length > 0)
                    {
                        KeyList.Append(",'" + sProdFam.ToUpper().Replace("'", "''") + "'");
                    }
                    else
                    {
                        KeyList.Append("'" + sProdFam.ToUpper().Replace("'", "''") + "'");
                    }
                }

                // Names are upper-cased, and single quotes are doubled before quoting. Example:
                // core and MetaData give UPPER(NAME) IN ('CORE','METADATA').
                sIn = "UPPER(NAME) IN (" + KeyList.ToString() + ") ";
                eReturn = StaticHelpers.ExecuteAQuery("Select prodfamilykey from metadata.productfamily where " + sIn, oProvider, out oKeysSet);

                // If no family matches, sIn becomes a key list that matches no table.
                if (eReturn.IsSuccess && eReturn.IsNoDataFound != true)
                {
                    // KeyList is reused: it is emptied here and then refilled with the keys found,
                    // giving for example TBL.PRODFAMILYKEY IN (5,7).
                    KeyList.Length = 0;
                    foreach (DataRow dr in oKeysSet.Tables[0].Rows)
                    {
                        if (KeyList.Length > 0)
                        {
                            KeyList.Append("," + dr["PRODFAMILYKEY"].ToString());
                        }
                        else
                        {
                            KeyList.Append(dr["PRODFAMILYKEY"].ToString());
                        }
                    }
                    sIn = "TBL.PRODFAMILYKEY IN (" + KeyList.ToString() + ")";
                }
                else if (eReturn.IsSuccess)
                {
                    sIn = "TBL.PRODFAMILYKEY IN (NULL)";
                }
            }
            if (LicensedTables != null && LicensedTables.Tables.Count > 0)
            {
                KeyList.Length = 0;
                foreach (DataRow row in LicensedTables.Tables[0].Rows)
                {
                    // The cast requires TableKey to hold strings. Each key is followed by a comma,
                    // and the last comma is cut after the loop.
                    KeyList.Append((string)row["TableKey"] + ",");
                }
                if (KeyList.Length > 0)
                {
                    KeyList.Length -= 1; //strim off the last ','
                    // Licensed tables are OR-ed with the family filter, so a table passes if it
                    // matches either. Example: filter F and keys 10, 11 give (F OR  TBL.TABLEKEY
                    // IN (10,11)).
                    sIn = "(" + sIn + " OR  TBL.TABLEKEY IN (" + KeyList.ToString() + "))";
                }
            }

            if (eReturn.IsSuccess)
            {
                eReturn = GetTablesInOrder(sIn, null, oProvider, out aTableKeysInOrder, out aCircularRefTablKeys, bReadyForDeploymentOnly, bIncludeReferencedTables, bExcludeCoreProductFamilies, bReadyForReleaseOnly);
            }
            return eReturn;
        }

        private string[] GetLicenseTableLicenses(System.Data.DataRow Row)
        {
            string licData;
            string[] licValues;

            // Spaces are removed and commas and semicolons become bars before the split, so A, B;C
            // gives A, B and C. A DBNull value fails the string cast.
            licData = (string)Row["SystemLicense"];
            licData = licData.Replace(" ", "").Replace(",", "|").Replace(";", "|");
            licValues = licData.Split(new Char[] { '|' });
            return licValues;
        }

		//=========================================================
		// GetCheckConstraints
		//---------------------------------------------------------
        private void GetCheckConstraints(DataRow[] oCCRows, ref string sCheckConstraintTotal, ref string sCheckConstraintTotalEnum)
        {
            /*
             * CONSTRAINT #CCNAME# CHECK(COL IN(V, A, R))
             * 
             * CONSTRAINT #CCNAME# CHECK(#CCST#)
             * 
             * CONSTRAINT #CCNAME# CHECK(CODE IN ('NA', 'RDBMS', 'ARCHIVE', 'IMPORTEXPORT'))
             */

            string sCheckConstraintStatic = @"CONSTRAINT #CCNAME# CHECK(#CCST#)";
            // Static and enum clauses use the same template; they differ only in how #CCST# is
            // filled.
            string sCheckConstraintEnum = @"CONSTRAINT #CCNAME# CHECK(#CCST#)";
            // Local to each call, so an enum constraint is continued only by adjacent rows within
            // the same call.
            string sCheckConstraintKeyPrevious = "";

            foreach (DataRow oCC in oCCRows)
            {
                string sKey = null;
                string sCCName = null;
                string sCol = null;
                string sValue = null;
                string sEnumListKey = null;
                string sEnumValues = null;
                object oSQLType = null;

                sKey = oCC["CHECKCONSTRAINTKEY"].ToString();
                sCCName = oCC["CCNAME"].ToString();
                sCol = oCC["COLNAME"].ToString();
                sValue = oCC["CHECKSTATEMENT"].ToString();
                oSQLType = oCC["SQLTYPE"];

                if (m_PlatformVendor == PlatformVendor.Oracle)
                {
                    string sOracle = "";
                    // On Oracle, the Oracle-specific check statement replaces the general one when
                    // it is present.
                    sOracle = oCC["CHECKSTMT_ORACLE"].ToString();
                    if ((sOracle != null) && (sOracle.Length > 0))
                        sValue = sOracle;
                }

                sEnumListKey = oCC["ENUMCOLLKEY"].ToString();
                sEnumValues = oCC["ENUMVAL"].ToString();

                // An empty ENUMCOLLKEY, or the value 1, makes a static constraint: each row
                // becomes its own CONSTRAINT name CHECK(statement) clause. Only the newest clause
                // still holds #CCNAME# and #CCST#, so replacing across the whole string fills just
                // that clause.
                if (sEnumListKey.CompareTo("") == 0 || sEnumListKey.CompareTo("1") == 0)
                {		// static
                    if (sCheckConstraintTotal.Length != 0)
                    {
                        sCheckConstraintTotal += ("," + m_sCR);
                    }

                    sCheckConstraintTotal += sCheckConstraintStatic;
                    sCheckConstraintTotal = sCheckConstraintTotal.Replace("#CCNAME#", sCCName);
                    sCheckConstraintTotal = sCheckConstraintTotal.Replace("#CCST#", sValue);
                }
                else
                {						// enum
                    // For V columns, each enum value is wrapped in single quotes if not already,
                    // so abc becomes 'abc'.
                    if ((oSQLType != null) && (oSQLType != System.DBNull.Value) && (oSQLType.ToString().ToUpper() == "V"))
                    {
                        if (!sEnumValues.StartsWith("'"))
                            sEnumValues = "'" + sEnumValues;

                        if (!sEnumValues.EndsWith("'"))
                            sEnumValues += "'";
                    }
                    // Enum rows with one key build a single IN list through the #key# marker.
                    // Example: key 7 on CODE with values 'NA' then 'RDBMS' gives CHECK(CODE
                    // IN('NA'#7#)) and then CHECK(CODE IN('NA','RDBMS'#7#)); MakeCreateTableStmt
                    // strips the marker later.
                    if (sCheckConstraintTotalEnum.Length == 0)
                    {
                        sCheckConstraintTotalEnum = sCheckConstraintEnum;
                        sCheckConstraintTotalEnum = sCheckConstraintTotalEnum.Replace("#CCNAME#", sCCName);
                        sCheckConstraintTotalEnum = sCheckConstraintTotalEnum.Replace("#CCST#", sCol + " IN(" + sEnumValues + "#" + sKey + "#)");
                    }
                    else if (sCheckConstraintKeyPrevious.CompareTo(sKey) != 0) // new, stop adding to the constaint
                    {
                        sCheckConstraintTotalEnum += ("," + m_sCR);
                        sCheckConstraintTotalEnum += sCheckConstraintEnum;
                        sCheckConstraintTotalEnum = sCheckConstraintTotalEnum.Replace("#CCNAME#", sCCName);
                        sCheckConstraintTotalEnum = sCheckConstraintTotalEnum.Replace("#CCST#", sCol + " IN(" + sEnumValues + "#" + sKey + "#)");
                    }
                    else
                    {										// old, continue adding to constraint
                        sCheckConstraintTotalEnum = sCheckConstraintTotalEnum.Replace("#" + sKey + "#", ("," + sEnumValues + "#" + sKey + "#"));
                    }
                }

                sCheckConstraintKeyPrevious = sKey;
            }

            if (m_PlatformVendor == PlatformVendor.Oracle)
            {
                // The conversion runs on the whole accumulated text, including clauses added by
                // earlier calls for the same table.
                StaticHelpers.ConvertToNValues(ref sCheckConstraintTotal);
                StaticHelpers.ConvertToNValues(ref sCheckConstraintTotalEnum);
            }
        }

		//=========================================================
		// GetTablesInOrder
		//* Returns the dependencies in order from least dependent to most dependant
		//---------------------------------------------------------
        public Result GetTablesInOrder(string sIn, string sTableKey, CDBProvider oProvider, out ArrayList aTableKeysInOrder, out ArrayList aCircularRefTableKeys, bool bReadyForDeploymentOnly, bool bIncludeReferencedTables, bool bExcludeCoreProductFamilies)
        {
            // The shorter overload passes false for bReadyForReleaseOnly.
            return GetTablesInOrder(sIn, sTableKey, oProvider, out aTableKeysInOrder, out aCircularRefTableKeys, bReadyForDeploymentOnly, bIncludeReferencedTables, bExcludeCoreProductFamilies, false);
        }
        public Result GetTablesInOrder(string sIn, string sTableKey, CDBProvider oProvider, out ArrayList aTableKeysInOrder, out ArrayList aCircularRefTableKeys, bool bReadyForDeploymentOnly, bool bIncludeReferencedTables, bool bExcludeCoreProductFamilies, bool bReadyForReleaseOnly)
        {
			// Orders table keys so each table follows the tables its foreign keys reference where
			// possible. Tables left in cycles go to aCircularRefTableKeys, which stays null if
			// there are none. The filter is sIn if given, else the single sTableKey, else all
			// tables; views (TABLETYPE V) are excluded in every mode.
			Result eReturn = Result.Success;
			DataSet oDataSet = null;
			Hashtable htTables = new Hashtable(50);
			Hashtable addTables = new Hashtable(50);
			IDictionaryEnumerator enumerator = null;
			aTableKeysInOrder = new ArrayList();
            aCircularRefTableKeys = null;

			string sAdditionalTablesToCheck = "";

			string sSQL = null;

			if (sIn!=null && sIn.Length>0) {
				// The first SELECT lists each table with a NULL reference, so tables without
				// foreign keys still appear. The UNION adds one row per foreign-key column link to
				// another table, provided both columns are ready for deployment.
				sSQL = "SELECT TBL.TABLEKEY TBLKEY, NULL REFTBLKEY FROM METADATA.DBTABLE TBL WHERE TBL.TABLETYPE <> 'V' AND " + sIn;
                if (bReadyForDeploymentOnly) {
                    sSQL = sSQL + "AND ( TBL.STATUS = 1 OR TBL.STATUS = 3 ) ";
                }
                if (bReadyForReleaseOnly) {
                    sSQL = sSQL + "AND ( TBL.READYFORRELEASE LIKE 'Y' ) ";
                }
				sSQL = sSQL + "UNION SELECT TBL.TABLEKEY TBLKEY, REFTBL.TABLEKEY REFTBLKEY FROM METADATA.DBTABLE TBL, METADATA.DBCOLUMN COL, METADATA.DBCOLUMNCONSTRAINTLINK LINK, METADATA.DBCONSTRAINT CON, METADATA.DBTABLE REFTBL, METADATA.DBCOLUMN REFCOL ";

				string sTempNonCoreProduct = ""; 
				// When sIn contains PRODFAMILYKEY and an equals sign, the text after the first =
				// is parsed as a number. A value of 1000000 or more restricts referenced tables to
				// keys of 1000000 or more. An IN filter has no = and skips this step.
				if (sIn.IndexOf("PRODFAMILYKEY")>-1 && sIn.IndexOf("=")>-1) {
					int iTemp = 0;
					Int32.TryParse(sIn.Substring(sIn.IndexOf("=") + 1).Trim(), out iTemp);
					if (iTemp >= 1000000) {
						sTempNonCoreProduct = " AND REFTBL.TABLEKEY >= 1000000 ";
					}
				}

				sSQL = sSQL + "WHERE " + sIn + sTempNonCoreProduct + 
					"AND COL.TABLEKEY = TBL.TABLEKEY AND LINK.COLUMNKEY = COL.COLUMNKEY AND CON.CONSTRAINTKEY = LINK.CONSTRAINTKEY AND COL.READYFORDEPLOYMENT = 'Y' AND REFCOL.READYFORDEPLOYMENT = 'Y' AND CON.TYPE LIKE 'F' AND TBL.TABLETYPE <> 'V' AND REFCOL.COLUMNKEY = LINK.REFCOLUMNKEY AND REFTBL.TABLEKEY = REFCOL.TABLEKEY AND TBL.TABLEKEY <> REFTBL.TABLEKEY ";
				
				// Without referenced tables, the referenced side must meet the same filter, so
				// TBL.PRODFAMILYKEY IN (5) is repeated as REFTBL.PRODFAMILYKEY IN (5). Otherwise
				// core families can be excluded from the referenced side.
				if (!bIncludeReferencedTables) {
                    sSQL = sSQL + "AND " + sIn.Replace("TBL.PRODFAMILYKEY", "REFTBL.PRODFAMILYKEY");
                }
				else if (bExcludeCoreProductFamilies) {
					sSQL = sSQL + "AND REFTBL.PRODFAMILYKEY NOT IN (" + m_sCoreProductFamilies_SQLInArgument + ") ";
				}

                if (bReadyForDeploymentOnly)
                {
                    sSQL = sSQL + "AND ( TBL.STATUS = 1 OR TBL.STATUS = 3 ) AND ( REFTBL.STATUS = 1 OR REFTBL.STATUS = 3 )";
                }
                if (bReadyForReleaseOnly)
                {
                    sSQL = sSQL + "AND ( TBL.READYFORRELEASE LIKE 'Y' ) AND ( REFTBL.READYFORRELEASE LIKE 'Y' )";
                }
			}
			else if (sTableKey!=null && sTableKey.Length>0) {
				// In single-table mode, edges are queried only when bIncludeReferencedTables is
				// set; otherwise the table comes back alone.
				sSQL = "SELECT TBL.TABLEKEY TBLKEY, NULL REFTBLKEY FROM METADATA.DBTABLE TBL WHERE TBL.TABLETYPE <> 'V' AND TABLEKEY = " + sTableKey;
                if (bReadyForDeploymentOnly)
                {
                    sSQL = sSQL + " AND ( TBL.STATUS = 1 OR TBL.STATUS = 3 ) ";
                }
                if (bReadyForReleaseOnly)
                {
                    sSQL = sSQL + " AND ( TBL.READYFORRELEASE LIKE 'Y' ) ";
                }
				if (bIncludeReferencedTables) {
					sSQL = sSQL + " UNION SELECT TBL.TABLEKEY TBLKEY, REFTBL.TABLEKEY REFTBLKEY FROM METADATA.DBTABLE TBL, METADATA.DBCOLUMN COL, METADATA.DBCOLUMNCONSTRAINTLINK LINK, METADATA.DBCONSTRAINT CON, METADATA.DBTABLE REFTBL, METADATA.DBCOLUMN REFCOL ";
					sSQL = sSQL + "WHERE TBL.TABLEKEY = " + sTableKey + " AND COL.TABLEKEY = TBL.TABLEKEY AND LINK.COLUMNKEY = COL.COLUMNKEY AND CON.CONSTRAINTKEY = LINK.CONSTRAINTKEY AND COL.READYFORDEPLOYMENT = 'Y' AND REFCOL.READYFORDEPLOYMENT = 'Y' AND CON.TYPE LIKE 'F' AND TBL.TABLETYPE <> 'V' AND REFTBL.TABLETYPE <> 'V' AND REFCOL.COLUMNKEY = LINK.REFCOLUMNKEY AND REFTBL.TABLEKEY = REFCOL.TABLEKEY AND TBL.TABLEKEY <> REFTBL.TABLEKEY ";
					
					if (bExcludeCoreProductFamilies) {
						sSQL = sSQL + "AND REFTBL.PRODFAMILYKEY NOT IN (" + m_sCoreProductFamilies_SQLInArgument + ") ";
					}
					if (bReadyForDeploymentOnly)
					{
						sSQL = sSQL + "AND ( TBL.STATUS = 1 OR TBL.STATUS = 3 )  AND ( REFTBL.STATUS = 1 OR REFTBL.STATUS = 3 )";
					}
                    if (bReadyForReleaseOnly)
                    {
                        sSQL = sSQL + "AND ( TBL.READYFORRELEASE LIKE 'Y' ) AND ( REFTBL.READYFORRELEASE LIKE 'Y' )";
                    }
				}
			}
			else {
				// With no filter, every non-view table is selected together with all foreign-key
				// edges between such tables.
				sSQL = "SELECT TBL.TABLEKEY TBLKEY, NULL REFTBLKEY FROM METADATA.DBTABLE TBL WHERE TBL.TABLETYPE <> 'V' ";
				if (bReadyForDeploymentOnly)
				{
					sSQL = sSQL + "AND ( TBL.STATUS = 1 OR TBL.STATUS = 3 ) ";
				}
        if (bReadyForReleaseOnly)
        {
          sSQL = sSQL + "AND ( TBL.READYFORRELEASE LIKE 'Y' ) ";
        }
				sSQL = sSQL + "UNION SELECT TBL.TABLEKEY TBLKEY, REFTBL.TABLEKEY REFTBLKEY FROM METADATA.DBTABLE TBL, METADATA.DBCOLUMN COL, METADATA.DBCOLUMNCONSTRAINTLINK LINK, METADATA.DBCONSTRAINT CON, METADATA.DBTABLE REFTBL, METADATA.DBCOLUMN REFCOL ";
				sSQL = sSQL + "WHERE COL.TABLEKEY = TBL.TABLEKEY AND LINK.COLUMNKEY = COL.COLUMNKEY AND CON.CONSTRAINTKEY = LINK.CONSTRAINTKEY AND COL.READYFORDEPLOYMENT = 'Y' AND REFCOL.READYFORDEPLOYMENT = 'Y' AND CON.TYPE LIKE 'F' AND TBL.TABLETYPE <> 'V' AND REFTBL.TABLETYPE <> 'V' AND REFCOL.COLUMNKEY = LINK.REFCOLUMNKEY AND REFTBL.TABLEKEY = REFCOL.TABLEKEY AND TBL.TABLEKEY <> REFTBL.TABLEKEY ";

				if (bExcludeCoreProductFamilies) {
					sSQL = sSQL + "AND REFTBL.PRODFAMILYKEY NOT IN (" + m_sCoreProductFamilies_SQLInArgument + ") ";
				}

				if (bReadyForDeploymentOnly)
				{
					sSQL = sSQL + "AND ( TBL.STATUS = 1 OR TBL.STATUS = 3 )  AND ( REFTBL.STATUS = 1 OR REFTBL.STATUS = 3 )";
				}
                if (bReadyForReleaseOnly)
                {
                    sSQL = sSQL + "AND ( TBL.READYFORRELEASE LIKE 'Y' )  AND ( REFTBL.READYFORRELEASE LIKE 'Y' )";
                }
			}
			eReturn = DataServices.ExecSQL(oProvider, sSQL, null, out oDataSet);
			if (eReturn.IsSuccess)
				eReturn = AddReferencedTables(htTables, addTables, oDataSet, out sAdditionalTablesToCheck);
			if (eReturn.IsSuccess && sAdditionalTablesToCheck.Length > 0) {
				eReturn = AddReferencedTables(htTables, addTables, sAdditionalTablesToCheck, bExcludeCoreProductFamilies, bReadyForDeploymentOnly, bReadyForReleaseOnly, oProvider);
			}
			
			bool bStillMoreTablesToOrder = false;
			
			// Each pass moves one table with an empty reference list and then restarts, because
			// removing an entry ends the Hashtable enumeration. The flag is set true before a pass
			// and cleared when a table moves, so the loop ends after a pass that moves nothing.
			// Lists are not pruned when tables move, so only tables with no references at all
			// leave here.
			while (eReturn.IsSuccess && !bStillMoreTablesToOrder) {
				enumerator = htTables.GetEnumerator();
				bStillMoreTablesToOrder = true;

				while (eReturn.IsSuccess && enumerator.MoveNext()) {
					ArrayList refTables = (ArrayList)enumerator.Value;
					if (refTables.Count == 0) {
						aTableKeysInOrder.Add(enumerator.Key);
						htTables.Remove(enumerator.Key);
						bStillMoreTablesToOrder = false;
						break;
					}
				}
			}
			// Tables still in htTables all have references; MoveTableToOrderedList either places
			// them or marks them circular.
			if (eReturn.IsSuccess)
				eReturn = MoveTableToOrderedList(htTables, aTableKeysInOrder, out aCircularRefTableKeys);
			return eReturn;
		}
		//=========================================================
		// MoveTableToOrderedList
		//---------------------------------------------------------
        private Result MoveTableToOrderedList(Hashtable htTables, ArrayList aTableKeysInOrder, out ArrayList aCircularRefTableKeys)
        {
			// Moves the remaining tables into aTableKeysInOrder. A reference blocks a move only
			// while the referenced table is still in htTables. Each round starts at the first
			// entry and follows blocking references from table to table, and the first table found
			// with none left is moved. A walk longer than htTables.Count steps means a cycle.
			// Example: with A and B referencing each other, the walk goes A, B, A, B and marks B
			// circular; in the next round A drops its reference to B and moves.
			Result eReturn = Result.Success;
            aCircularRefTableKeys = null;
			
			while (eReturn.IsSuccess && htTables.Count > 0) {
				bool bFoundTableToMove = false;
				bool bFoundCircularRefTblKey = false;
				IDictionaryEnumerator enumerator = htTables.GetEnumerator();
				enumerator.MoveNext();
				object tblKey = enumerator.Key;
				ArrayList refTableKeys = (ArrayList)enumerator.Value;
				int iLoop = 0;
				// iLoop counts only steps along a reference; rechecking a table after dropping a
				// circular reference does not count.
				while (iLoop <= htTables.Count) {
					bFoundTableToMove = false;
					bFoundCircularRefTblKey = false;

					bool bNoReferencedKeys = true;
					if (refTableKeys.Count == 0) {
						bFoundTableToMove = true;
					}
					else {
						object refTableKey = null;
						// A reference to a table already moved is neither blocking nor circular
						// and is simply passed over.
						for (int i = 0; i < refTableKeys.Count; i++) {
							refTableKey = refTableKeys[i];
							// A reference to a table still in htTables blocks the move. A
							// reference to a table already marked circular is dropped, and the
							// same table is checked again without it.
							if (htTables.Contains(refTableKey)) {
								bNoReferencedKeys = false;
								break;
							}
							else if (aCircularRefTableKeys != null && aCircularRefTableKeys.Contains(refTableKey)) {
								// Remove reference from tree, it is a circular reference
								refTableKeys.Remove(refTableKey);
								bFoundCircularRefTblKey = true;
								break;
							}
						}
						if (!bFoundCircularRefTblKey) {
							if (bNoReferencedKeys) {
							bFoundTableToMove = true;
							}
							else {
								iLoop++;
								// Follows the first blocking reference; refTableKey still holds it
								// because the loop broke on it.
								tblKey = refTableKey;
								refTableKeys = (ArrayList)htTables[refTableKey];
							}
						}
					}
					if (bFoundTableToMove) {
						aTableKeysInOrder.Add(tblKey);
						htTables.Remove(tblKey);
						break;
					}
					if (bFoundCircularRefTblKey) {
						continue;
					}
				}
				// If nothing could be moved, the walk ended inside a cycle, and the table it ended
				// on is taken out as a circular reference. It never enters the ordered list, and
				// references to it stop blocking other tables.
				if (!bFoundTableToMove) {
					if (aCircularRefTableKeys == null)
						aCircularRefTableKeys = new ArrayList();
					aCircularRefTableKeys.Add(tblKey);
					htTables.Remove(tblKey);
				}
			}
			return eReturn;
		}
		//=========================================================
		// AddReferencedTables
		//---------------------------------------------------------
		private Result AddReferencedTables(Hashtable htTables, Hashtable addTables, DataSet oDataSet, out string sAdditionalTablesToCheck) {
			// Adds query rows to the graph htTables, which maps each table key to the keys it
			// references, without duplicates. A referenced table new to the graph is added with an
			// empty list and queued once, in addTables and in the comma list
			// sAdditionalTablesToCheck, so its own references can be fetched. Keys are boxed Int32
			// values; Hashtable and ArrayList compare them with Equals, so two boxes of the same
			// number match.
			Result eReturn = Result.Success;
			sAdditionalTablesToCheck = "";
			foreach (DataRow oDataRow in oDataSet.Tables[0].Rows) {
				object oRefTblKey = null;
				object oTblKey = Int32.Parse(oDataRow["TBLKEY"].ToString());
				if (oDataRow["REFTBLKEY"] != System.DBNull.Value) {
					oRefTblKey = Int32.Parse(oDataRow["REFTBLKEY"].ToString());
					// Rows referencing a key below 1000000 are skipped entirely, so that edge is
					// not added, and neither is the referencing table if this is its only row.
					if ((int)oRefTblKey < 1000000)
						continue;
				}
				if (htTables.Contains(oTblKey)) {
					ArrayList aRefTableKeys = (ArrayList)htTables[oTblKey];
					if (oRefTblKey != null) {
						int iTest = aRefTableKeys.IndexOf(oRefTblKey);
						if (iTest == -1) {
							aRefTableKeys.Add(oRefTblKey);
						}
					}
				}
				else {
					ArrayList aRefTableKeys = new ArrayList(0);
					if (oRefTblKey != null) {
						aRefTableKeys.Add(oRefTblKey);
					}
					htTables.Add(oTblKey, aRefTableKeys);
				}
				// A table already in the graph is never queued again, which keeps the transitive
				// search from looping on cycles.
				if (oRefTblKey != null && !htTables.Contains(oRefTblKey)) {
					ArrayList aRefTableKeys = new ArrayList(0);
					htTables.Add(oRefTblKey, aRefTableKeys);
					if (!addTables.Contains(oRefTblKey)) {
						addTables.Add(oRefTblKey, oRefTblKey);
						if (sAdditionalTablesToCheck.Length == 0) {
							sAdditionalTablesToCheck = oRefTblKey.ToString();
						}
						else {
							sAdditionalTablesToCheck = sAdditionalTablesToCheck + "," + oRefTblKey.ToString();
						}
					}
				}
			}
			return eReturn;
		}
		//=========================================================
		// AddReferencedTables
		//---------------------------------------------------------
		private Result AddReferencedTables(Hashtable htTables, Hashtable addTables, string sAdditionalTablesToCheck, bool bExcludeCoreProductFamilies, bool bReadyForDeploymentOnly, bool bReadyForRelease, CDBProvider oProvider) {
			// Fetches foreign-key edges of queued tables in batches. Each batch comes from
			// addTables through LoadTablesToCheck; the DataSet overload then adds the edges,
			// queues newly seen referenced tables and returns them in sTablesToCheck. The loop
			// ends once addTables is empty and the last batch found nothing new; the incoming
			// sAdditionalTablesToCheck text only serves to start the loop.
			Result eReturn = Result.Success;
			DataSet oDataSet = null;
			string sSQL = null;
			string sTablesToCheck = sAdditionalTablesToCheck;

			while (eReturn.IsSuccess && (addTables.Count > 0 || sTablesToCheck.Length > 0)) {
				LoadTablesToCheck(addTables, out sTablesToCheck);

				// Here referenced tables are filtered only by core family, status and release
				// flag, as the arguments request.
				sSQL = "SELECT COL.TABLEKEY TBLKEY, REFCOL.TABLEKEY REFTBLKEY FROM METADATA.DBCOLUMN COL, METADATA.DBCOLUMNCONSTRAINTLINK LINK, METADATA.DBCONSTRAINT CON, METADATA.DBCOLUMN REFCOL, METADATA.DBTABLE REFTBL " +
					"Where COL.TABLEKEY IN (" + sTablesToCheck + ") AND REFTBL.TABLEKEY = REFCOL.TABLEKEY AND " +
					"COL.COLUMNKEY = LINK.COLUMNKEY AND LINK.CONSTRAINTKEY = CON.CONSTRAINTKEY AND COL.READYFORDEPLOYMENT = 'Y' AND REFCOL.READYFORDEPLOYMENT = 'Y' AND CON.TYPE LIKE 'F' AND LINK.REFCOLUMNKEY = REFCOL.COLUMNKEY AND COL.TABLEKEY <> REFCOL.TABLEKEY ";
				if (bExcludeCoreProductFamilies) {
					sSQL = sSQL + "AND REFTBL.PRODFAMILYKEY NOT IN (" + m_sCoreProductFamilies_SQLInArgument + ") ";
				}
				if (bReadyForDeploymentOnly) {
					sSQL = sSQL + "AND ( REFTBL.STATUS = 1 OR REFTBL.STATUS = 3 ) ";
				}
                if (bReadyForRelease)
                {
                    sSQL = sSQL + "AND ( REFTBL.READYFORRELEASE LIKE 'Y' ) ";
                }

				eReturn = DataServices.ExecSQL(oProvider, sSQL, null, out oDataSet);
				if (eReturn.IsSuccess)
					eReturn = AddReferencedTables(htTables, addTables, oDataSet, out sTablesToCheck);
			}
			return eReturn;
		}
		//=========================================================
		// LoadTablesToCheck
		//---------------------------------------------------------
		private void LoadTablesToCheck(Hashtable addTables, out string sStillMoreTablesToCheck) {
			// Removes up to 999 keys from addTables and joins them with commas. A fresh enumerator
			// is taken for each key because removing an entry ends the current enumeration. The
			// loop stops when addTables is empty or 999 keys have been taken; an empty addTables
			// yields an empty string.
			int iCount = 0;
			bool bTest = false;
			sStillMoreTablesToCheck = "";
			while (!bTest) {
				bTest = true;
				IDictionaryEnumerator enumerator = addTables.GetEnumerator();
				while (enumerator.MoveNext() && iCount < 999) {
					if (iCount == 0) {
						sStillMoreTablesToCheck = enumerator.Key.ToString();
					}
					else {
						sStillMoreTablesToCheck = sStillMoreTablesToCheck + "," + enumerator.Key.ToString();
					}
					addTables.Remove(enumerator.Key);
					bTest = false;
					iCount++;
					break;
				}
			}
		}

		//=========================================================
		// AddColumnToCreateTblStmt
		//[!! RECURSIVE METHOD !!]
		//---------------------------------------------------------
        private Result AddColumnToCreateTblStmt(bool bHasNullRec, DataRow oRowCol, ref int iCount, PlatformVendor ePlatformVendor,
                                        ref string sCheckConstraintTotal, ref string sCheckConstraintTotalEnum, bool bConvertToSearchCol, 
                                        ref string sCreateTable, ref Hashtable htNullRecColumnData)
        {
			// Appends one column definition, wrapped in ^^ markers, to sCreateTable and records
			// the column's null-record data. For an LVARCHARSRCH column, it calls itself once with
			// bConvertToSearchCol set, adding a nullable NAME_SEARCH V column of length 2000 with
			// no default; that call's V type cannot recurse again. iCount is passed by reference,
			// so a separator comes before every column except the first, search columns included.
			Result eReturn = Result.Success;
			bool bCheckDomainConstraint = false;
			string sColumnName = "";
			string sLength = "";
			string sPrecision = "";
			string sScale = "";
			string sColumnType = "";
			string sNullableFlag = "";
			string sDefaultValue = "";
			bool bRecursiveMethod = false;
			bool bMarkAsString = false;
			
			sColumnName = oRowCol["NAME"].ToString();
			MDUtil_Column.GetLength(oRowCol, out sLength);
			sPrecision = oRowCol["DATAPRECISION"].ToString();
			sScale = oRowCol["DATASCALE"].ToString();
			sColumnType = oRowCol["SQLTYPE"].ToString();
			sNullableFlag = oRowCol["NULLABLEFLAG"].ToString();
			sDefaultValue = oRowCol["DEFAULTVALUE"].ToString();
			
			// Since there are date issues we need to reformat it a bit
			if ((sDefaultValue.Length > 0 && (sColumnType.CompareTo("V") == 0 || sColumnType.CompareTo("Y") == 0 || sColumnType.CompareTo("N") == 0 || sColumnType.CompareTo("L") == 0)) || (sColumnType.CompareTo("T") == 0 && sDefaultValue.IndexOf("/") > -1)) 
			{
				// String-type defaults, and timestamp defaults containing a slash, are wrapped in
				// single quotes if not already, so abc becomes 'abc'. The type tests use the
				// one-letter codes because conversion happens later.
				if (!sDefaultValue.StartsWith("'"))
					sDefaultValue = "'" + sDefaultValue;
				
				if (!sDefaultValue.EndsWith("'"))
					sDefaultValue += "'";
			}

            // Handle Oracle date formatting
            if (m_PlatformVendor == PlatformVendor.Oracle)
            {
                // GETDATE() in any letter case becomes SYSDATE. A timestamp default containing a
                // slash, already quoted above, is wrapped in to_date with the YYYY/MM/DD HH:MI
                // format.
                if (sDefaultValue.ToUpper().CompareTo("GETDATE()") == 0)
                    sDefaultValue = "SYSDATE";

                if (sColumnType == "TIMESTAMP" || sColumnType == "T")
                {
                    if (sDefaultValue.IndexOf("/") > -1)
                    {
                        string sTempDatetime = "YYYY/MM/DD HH:MI";
                        sDefaultValue = string.Format("to_date({0}, '{1}')", sDefaultValue, sTempDatetime);
                    }
                }
            }

                if (bConvertToSearchCol)
                    {
                        // The search column gets no domain constraint, and bConvertToSearchCol
                        // also keeps it out of the null record below.
                        sColumnName = sColumnName + "_SEARCH";
                        sLength = "2000";
                        sColumnType = "V";
                        sNullableFlag = "Y";
                        sDefaultValue = "";
                        bCheckDomainConstraint = false;
                    }
                    else
                    {
                        MDUtil_Column.IsDomainKey(oRowCol, ref bCheckDomainConstraint);
		
                        if (bCheckDomainConstraint)
                        {
                            string sDomainKey = null;
                            MDUtil_Column.GetDomainKey(oRowCol, out sDomainKey);

                            // Domain check rows are matched by COLUMNKEY equal to the column's
                            // domain key; keys of 1 or less are excluded.
                            DataRow[] oCCRows = m_oCheckCst_DomainInfo.m_oDataSet.Tables[0].Select("COLUMNKEY > 1 AND COLUMNKEY = " + sDomainKey);
                            GetCheckConstraints(oCCRows, ref sCheckConstraintTotal, ref sCheckConstraintTotalEnum);
                        }
                    }
		
			// The size suffix uses the raw type code: V gives (length), and D gives (precision,
			// scale) with blanks read as 0, so precision 10 and no scale give (10, 0). Other types
			// get no suffix.
			if (sColumnType == "VARCHAR" || sColumnType == "V") {
				sLength = "(" + sLength + ")";
			}
			else if (sColumnType == "DECIMAL" || sColumnType == "D") {
                if ((sScale != null && sScale.Length == 0) || sScale == null)
                    sScale = "0";
				if ((sPrecision != null && sPrecision.Length == 0) || sPrecision == null)
					sPrecision = "0";
				sLength = "(" + sPrecision + ", " + sScale + ")";
			}
			else {	
				sLength = "";
			}

			// Marked as a string from the raw code, so the null record uses ' ' for these columns.
			if (sColumnType == "L" || sColumnType == "V" || sColumnType == "Y" || sColumnType == "N") {
				bMarkAsString = true;
			}

            bool bTempHasSearchColumn;
            sColumnType = CDBStmtGen.ConvertToSqlType(sColumnType, m_PlatformVendor, out bTempHasSearchColumn);
			if (bTempHasSearchColumn) {
				bRecursiveMethod = true;
			}

			if (sNullableFlag == "N") {
				sNullableFlag = " NOT NULL";
			}
			else {
				sNullableFlag = "";
			}

			// A default of a single space counts as no default.
			if (sDefaultValue != "" && sDefaultValue != " ") {
				sDefaultValue = " DEFAULT(" + sDefaultValue + ")";
			}

			if (iCount > 0) {
				sCreateTable = sCreateTable + "," + m_sCR;
			}
			
			string sCreateTableWithColumn = sCreateTable;
			// The column text is name, type, size, default, then NOT NULL, for example ^^CODE
			// NVARCHAR(10) DEFAULT('x') NOT NULL^^. The identity rewrite relies on the name ending
			// at the first space and on NOT NULL being plain text it can remove.
			sCreateTableWithColumn += "^^" + sColumnName + " " + sColumnType + sLength + sDefaultValue + sNullableFlag + "^^";

			iCount = iCount + 1;
			// The search column is appended after this column's text, before that text is copied
			// back to sCreateTable.
			if (bRecursiveMethod) {
				eReturn = AddColumnToCreateTblStmt(bHasNullRec, oRowCol, ref iCount, ePlatformVendor, 
											ref sCheckConstraintTotal, ref sCheckConstraintTotalEnum, true, 
											ref sCreateTableWithColumn, ref htNullRecColumnData);
			}
			sCreateTable = sCreateTableWithColumn;
			if (bHasNullRec && !bConvertToSearchCol) {
				ColumnInNullRec oInfo;
				oInfo.sDefaultValue = "";
				oInfo.iValueAsInt = 0;
				oInfo.bRequired = true;
				oInfo.bIsString = bMarkAsString;
				// Date detection uses the converted type: DATE on Oracle and DATETIME on MsSQL.
				oInfo.bIsDttm = (((sColumnType.ToUpper().CompareTo("DATE")==0) || (sColumnType.ToUpper().CompareTo("DATETIME")==0)) ? true : false);
				oInfo.isKey = false;
				// Only NOT NULL columns start as required; the key and unique steps may set the
				// flag later.
				if (sNullableFlag.Length == 0) {
					oInfo.bRequired = false;
				}
				if (sDefaultValue != "" && sDefaultValue != " ") {
					// Strips the DEFAULT( wrapper back off, cutting at the last parenthesis so
					// inner ones stay: DEFAULT(GetDate()) with its leading space gives GetDate()
					// with the space kept.
					oInfo.sDefaultValue = sDefaultValue.Replace("DEFAULT(", "");
					int iLoc1 = oInfo.sDefaultValue.LastIndexOf(")");
					oInfo.sDefaultValue = oInfo.sDefaultValue.Substring(0, iLoc1);
				}
				// Hashtable.Add throws on a duplicate column name.
				htNullRecColumnData.Add(sColumnName, oInfo);
			}
			return eReturn;
		}
	}
}
