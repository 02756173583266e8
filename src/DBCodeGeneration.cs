/*
 * Builds an in-memory model of one database table from metadata, for use by code generation.
 * CreateTableType reads the table's row, either from the database or from a preloaded
 * MetaDataCache, picks a TableType_Generic subclass by its one-letter type code and calls Init.
 * Init reads the table settings and gathers column and constraint rows for the table key. It then
 * builds, in order, the column collection, the one-to-many children, the check-constraint flags,
 * the identity flag and the parent links, stopping at the first failed Result. The naming methods
 * derive class, collection and interface names from the owner and sCommonID.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Collections;
using System.Linq;
using Welririx.Core;
using Welririx.Core.Security;
using Welririx.Core.Data;

namespace Welririx.MetaData
{
	public partial class DBCodeGen
	{

#region Inner Types


		protected abstract partial class TableType_Generic
		{
			#region Initialization Methods

		    /// <summary>
		    /// Fills the instance from the table row and from the column, constraint and
		    /// check-constraint metadata for its key. A null metaData sends each lookup to the
		    /// database through oProvider; otherwise rows are filtered from the cache. Each
		    /// settings read returns its failed Result at once, so later fields stay unset.
		    /// InitColumns must set oColumns before InitOneToManyChildren, the check-constraint
		    /// flags and SetParentLinkageValues read it.
		    /// </summary>
		    public virtual Result Init(CDBProvider oProvider, DataRow oTableRow, MetaDataCache metaData)
			{
				Result oReturnValue;
				MDUtil_Column oColumnInfo = null;
				// Cleared first, so a failure before the constraint load leaves the field null
				// rather than holding constraints from an earlier call.
				m_oConstraintInfo = null;

				oReturnValue = Result.Success;
				oReturnValue = MDUtil_Table.GetTableKey(oTableRow, ref sDBTableKeyValue);
				if(false == oReturnValue.IsSuccess)
				{
					return oReturnValue;
				}
				oReturnValue = MDUtil_Table.GetTableName(oTableRow, ref sTableName);
				if(false == oReturnValue.IsSuccess)
				{
					return oReturnValue;
				}
				oReturnValue = MDUtil_Table.GetTableDesc(oTableRow, ref sTableDesc);
				if(false == oReturnValue.IsSuccess)
				{
					return oReturnValue;
				}
				oReturnValue = MDUtil_Table.GetProdFamily(oTableRow, ref sProdFamily);
				if(false == oReturnValue.IsSuccess)
				{
					return oReturnValue;
				}
				oReturnValue = MDUtil_Table.HasNullRec(oTableRow, ref bHasNullRec);
				if(false == oReturnValue.IsSuccess)
				{
					return oReturnValue;
				}
				oReturnValue = MDUtil_Table.GetCommonID(oTableRow, ref sCommonID);
				if(false == oReturnValue.IsSuccess)
				{
					return oReturnValue;
				}
				oReturnValue = MDUtil_Table.GetSystemLicense(oTableRow, ref sSystemLicense);
				if(false == oReturnValue.IsSuccess)
				{
					return oReturnValue;
				}
				oReturnValue = MDUtil_Table.GetTableType(oTableRow, ref sTableType);
				if(false == oReturnValue.IsSuccess)
				{
					return oReturnValue;
				}
				oReturnValue = MDUtil_Table.IsDeployable(oTableRow, ref bDeployable);
				if(false == oReturnValue.IsSuccess)
				{
					return oReturnValue;
				}

				oReturnValue = MDUtil_Table.GetAgencyOwner(oTableRow, ref sAgencyOwner);
				// The prefix is the owner followed by a dot, so an owner "Abc" gives "Abc.".
				sNamespaceStarter = sAgencyOwner + ".";
				if(false == oReturnValue.IsSuccess)
				{
					return oReturnValue;
				}

                oColumnInfo = new MDUtil_Column(oProvider);
                if (metaData != null)
                {
                    // The cache path copies only this table's column rows into a fresh DataSet
                    // held by oColumnInfo; filtering with AsEnumerable and Where leaves the cache
                    // tables unchanged.
                    oColumnInfo.m_oDataSet = new DataSet();

                    // Field<T> unboxes the stored value, so the key must be read as decimal? on
                    // the Oracle branch and as int? on the other; a mismatched type throws
                    // InvalidCastException. A non-numeric sDBTableKeyValue makes int.Parse throw
                    // FormatException.
                    if (oProvider.PlatformVendor.ToString() == "Oracle")
                    {
                        EnumerableRowCollection<DataRow> columnRows = metaData.ColumnInfo.m_oDataSet.Tables[0].AsEnumerable().Where(column => column.Field<decimal?>("TableKey") == int.Parse(sDBTableKeyValue));
                        // CopyToDataTable throws on an empty sequence, so when no rows match, an
                        // empty clone of the cache table is added instead. This keeps the schema
                        // that the later Select filters need.
                        oColumnInfo.m_oDataSet.Tables.Add(columnRows.Count() > 0 ? columnRows.CopyToDataTable() : metaData.ColumnInfo.m_oDataSet.Tables[0].Clone());
                    }
                    else
                    {
                        EnumerableRowCollection<DataRow> columnRows = metaData.ColumnInfo.m_oDataSet.Tables[0].AsEnumerable().Where(column => column.Field<int?>("TableKey") == int.Parse(sDBTableKeyValue));
                        oColumnInfo.m_oDataSet.Tables.Add(columnRows.Count() > 0 ? columnRows.CopyToDataTable() : metaData.ColumnInfo.m_oDataSet.Tables[0].Clone());
                    }
                }
                else
                {
                    // Only this path changes oReturnValue. A database failure here skips building
                    // constraints and columns and is returned by the check further down.
                    oReturnValue = oColumnInfo.LoadData(int.Parse(sDBTableKeyValue));
                }
				// Columns and constraints are built whenever the column lookup succeeded, also
				// when it found no rows (as on the cache path, where the result is still Success
				// from the settings reads), so a table with no columns gets an empty collection.
				if(oReturnValue.IsSuccess)
				{
				    m_oConstraintInfo = new MDUtil_Constraint(oProvider);
                    if (metaData != null)
                    {
                        m_oConstraintInfo.m_oDataSet = new DataSet();

                        if (oProvider.PlatformVendor.ToString() == "Oracle")
                        {
                            // A row is kept when this table is either the constrained table or the
                            // referenced one. InitColumns and SetParentLinkageValues use the rows
                            // naming it as TBLNAME; InitOneToManyChildren uses those naming it as
                            // REFTBLNAME.
                            EnumerableRowCollection<DataRow> columnRows = metaData.ConstraintInfo.m_oDataSet.Tables[0].AsEnumerable().Where(column => column.Field<decimal?>("TABLEKEY") == int.Parse(sDBTableKeyValue) || column.Field<decimal?>("REFTABLEKEY") == int.Parse(sDBTableKeyValue));
                            m_oConstraintInfo.m_oDataSet.Tables.Add(columnRows.Count() > 0 ? columnRows.CopyToDataTable() : metaData.ConstraintInfo.m_oDataSet.Tables[0].Clone());
                        }
                        else
                        {
                            EnumerableRowCollection<DataRow> columnRows = metaData.ConstraintInfo.m_oDataSet.Tables[0].AsEnumerable().Where(column => column.Field<int?>("TABLEKEY") == int.Parse(sDBTableKeyValue) || column.Field<int?>("REFTABLEKEY") == int.Parse(sDBTableKeyValue));
                            m_oConstraintInfo.m_oDataSet.Tables.Add(columnRows.Count() > 0 ? columnRows.CopyToDataTable() : metaData.ConstraintInfo.m_oDataSet.Tables[0].Clone());
                        }
                    }
                    else
                    {
                        oReturnValue = m_oConstraintInfo.LoadData(int.Parse(sDBTableKeyValue));
                    }
					if(oReturnValue.IsSuccess)
					{
	
						// InitColumns assigns the oColumns field, which is then passed to
						// InitOneToManyChildren, so the two calls cannot be swapped.
						oReturnValue = InitColumns(oColumnInfo, m_oConstraintInfo);
						if(false == oReturnValue.IsSuccess)
						{
							return oReturnValue;
						}

						oReturnValue = InitOneToManyChildren(oColumns, m_oConstraintInfo);
						if(false == oReturnValue.IsSuccess)
						{
							return oReturnValue;
						}
					}
				}
				// Returns a failed column or constraint load from the database path.
				if(false == oReturnValue.IsSuccess)
				{
					return oReturnValue;
				}

				ArrayList constraintColumnNames = new ArrayList();
                if (metaData != null)
                {
                    if (oProvider.PlatformVendor.ToString() == "Oracle")
                    {
                        // The negated condition keeps a row when TABLEKEY or TABLEKEY2 equals the
                        // table key and COLNAME is not empty. A null key field never equals the
                        // key.
                        var columnRows = metaData.CheckCstInfo.m_oDataSet.Tables[0].AsEnumerable().Where(checkConstraint => !(checkConstraint.Field<decimal?>("TABLEKEY") != int.Parse(sDBTableKeyValue) && checkConstraint.Field<decimal?>("TABLEKEY2") != int.Parse(sDBTableKeyValue))
                                                                      && !string.IsNullOrEmpty(checkConstraint.Field<string>("COLNAME"))).Select(checkConstraint => new { COLNAME = checkConstraint.Field<string>("COLNAME") }).ToList();
                        columnRows.ForEach(cc =>
                        {
                            // Each name is added once, so a column that appears in several check
                            // constraints is listed a single time.
                            if (constraintColumnNames.Contains(cc.COLNAME).Equals(false))
                            {
                                constraintColumnNames.Add(cc.COLNAME);
                            }
                        });
                    }
                    else
                    {
                        var columnRows = metaData.CheckCstInfo.m_oDataSet.Tables[0].AsEnumerable().Where(checkConstraint => !(checkConstraint.Field<int?>("TABLEKEY") != int.Parse(sDBTableKeyValue) && checkConstraint.Field<int?>("TABLEKEY2") != int.Parse(sDBTableKeyValue))
                                                                      && !string.IsNullOrEmpty(checkConstraint.Field<string>("COLNAME"))).Select(checkConstraint => new { COLNAME = checkConstraint.Field<string>("COLNAME") }).ToList();
                        columnRows.ForEach(cc =>
                        {
                            if (constraintColumnNames.Contains(cc.COLNAME).Equals(false))
                            {
                                constraintColumnNames.Add(cc.COLNAME);
                            }
                        });
                    }
                }
                else
                {
                    oReturnValue = MDUtil_Table.GetCheckConstraintColumnNames(oProvider, sDBTableKeyValue, ref constraintColumnNames);
                }
				if(false == oReturnValue.IsSuccess)
				{
					return oReturnValue;
				}
				// Names with no matching key in oColumns are ignored, as are entries that are not
				// ColumnType_Generic. Every matching column has HasCheckConstraint set.
				foreach (string tmpString in constraintColumnNames)
				{
					if(this.oColumns.ContainsKey(tmpString))
					{
						ColumnType_Generic tmpColumnInfo = this.oColumns[tmpString] as ColumnType_Generic;
						if(null != tmpColumnInfo)
						{
							tmpColumnInfo.HasCheckConstraint = true;
						}
					}
				}

				// look for for incrementing keys
				if(oReturnValue.IsSuccess)
				{
					foreach(ColumnType_Generic tmpCol in oColumns.Values)
					{
						if(tmpCol.bIsIdentityKey)
						{
							// One identity column is enough, so the loop stops at the first one.
							// This code only ever sets the flag to true.
							bHasIncrementingKey = true;
							break;
						}
					}
				}

				// not sure where to define parent join properties, so define here
				if(oReturnValue.IsSuccess)
				{
					// Runs last, and its Result becomes Init's result.
					oReturnValue = SetParentLinkageValues(m_oConstraintInfo);
				}

				return oReturnValue;
			}

			/// <summary>
			/// Selects this table's key-related constraint rows: primary and unique constraints,
			/// those with child cardinality '2' or '3', and self-references ('0' or '1' with
			/// REFTABLEKEY equal to TABLEKEY). The rows are sorted by COLNAME and passed with the
			/// column info to a new collection, which replaces any earlier oColumns.
			/// </summary>
			protected Result InitColumns(MDUtil_Column oColumnInfo, MDUtil_Constraint oConstraintInfo)
			{
				Result oReturnValue = Result.Success;

                // find all primary unique columns
                var whereString =
                    "(TBLNAME LIKE '" + sTableName + "' AND ( CARDINALITYCHILD IN ('2','3') OR TYPE = 'P' OR (CARDINALITYCHILD IN ('0','1') AND REFTABLEKEY=TABLEKEY ) ) )";
                 whereString +=
                    " OR ( (TYPE LIKE 'P' OR TYPE LIKE 'U') AND TBLNAME LIKE '" + sTableName + "')";
 				DataRow[] findTableRows = oConstraintInfo.m_oDataSet.Tables[0].Select(whereString, "COLNAME");

				oColumns = new ColumnType_GenericCollection();
				oReturnValue = oColumns.Init(this, oColumnInfo, findTableRows);

				return oReturnValue;

			}

			/// <summary>
			/// Picks foreign keys in which other tables reference this one (REFTBLNAME), with child
			/// cardinality '2' or '3' and CARDINALITYUSEDBYAPP 'Y'. It builds oOneToManyChildren
			/// from them against the given columns. The parameter hides the field of the same name.
			/// </summary>
			protected Result InitOneToManyChildren(ColumnType_GenericCollection oColumns, MDUtil_Constraint oConstraintInfo)
			{
				Result oReturnValue = Result.Success;

				//find items in the constraint table from children
				String sWhereString = "REFTBLNAME LIKE '" + sTableName + "' AND CARDINALITYCHILD IN ('2', '3') AND CARDINALITYUSEDBYAPP LIKE 'Y' AND TYPE LIKE 'F'";
				DataRow[] findTableRows = oConstraintInfo.m_oDataSet.Tables[0].Select(sWhereString);

				oOneToManyChildren = new OneToManyChild_GenericCollection();
				oReturnValue = oOneToManyChildren.Init(oColumns, findTableRows);

				return oReturnValue;
			}

			/// <summary>
			/// For each foreign key declared on this table and used by the application, the child
			/// column receives the referenced column's name in sPrimaryKeyOnParentTable and is
			/// recorded in oColumnToParentTableCollection. With no matching rows the result is
			/// Success.
			/// </summary>
			protected Result SetParentLinkageValues(MDUtil_Constraint oConstraintInfo)
			{
				Result oReturnValue = Result.Success;
				String sWhereString = "TYPE LIKE 'F' AND (CARDINALITYPARENT = 0 OR CARDINALITYPARENT = 1 OR CARDINALITYCHILD = 2 OR CARDINALITYCHILD = 3 ) AND CARDINALITYUSEDBYAPP LIKE 'Y' AND TBLNAME LIKE '" + sTableName + "'";
				DataRow[] findTableRows = oConstraintInfo.m_oDataSet.Tables[0].Select(sWhereString);

				String sColName;
				ColumnType_Generic oTempChildColumn;

				foreach(DataRow oTableRow in findTableRows)
				{
					sColName = null;
					oReturnValue = MDUtil_Constraint.GetColumnName(oTableRow, ref sColName);

					// we only want the relationship to a column found on this table (we can get a relationship on the same column
					// when there are multiple relationships to different tables)
					if(oReturnValue.IsSuccess && oColumns.Contains(sColName))
					{
						if(null == oColumnToParentTableCollection)
						{
							// Created only on the first matching column, so the collection stays
							// null when no foreign-key column is found.
							oColumnToParentTableCollection = new ColumnType_GenericCollection();
						}
						oTempChildColumn = (ColumnType_Generic)oColumns[sColName];
						// Written before the duplicate test. A second foreign key on the same
						// column has therefore already replaced the value when 28008 is returned.
						// Example: COL_A in two foreign keys to different tables; the first row
						// adds it and the second yields the error.
						oReturnValue = MDUtil_Constraint.GetRefColumnName(oTableRow, ref oTempChildColumn.sPrimaryKeyOnParentTable);
						if(oColumnToParentTableCollection.Contains(sColName))
						{
							oReturnValue = new Result(28008, ResultSeverity.Error, sColName + " is included in more than one foreign key on table " + sTableName);
						}
						else
						{
							oColumnToParentTableCollection.Add(sColName, oTempChildColumn);
						}
					}
					if(oReturnValue.HasFailed)
					{
						// The first failure, whether from reading a name or from a duplicate, ends
						// the loop and is returned.
						break;
					}
				}

				return oReturnValue;
			}

			#endregion

			#region Public Methods
			public virtual string GetCoreLevelClassName()
			{
				// The comparison ignores case: any owner other than WELRIRIX gets the enhanced base
				// class.
				if(sAgencyOwner.ToUpper().CompareTo("WELRIRIX") != 0)
				{
					return "EnhancedComponent";
				}
				return "Component";
			}
		
			/// <summary>
			/// ConvertToInterface prefixes an I, so owner WELRIRIX gives "IComponent" and any other
			/// owner gives "IEnhancedComponent".
			/// </summary>
			public virtual string GetCoreLevelInterfaceName()
			{
				return ConvertToInterface(GetCoreLevelClassName());
			}

			public virtual string GetCoreLevelCollectionName()
			{
				// Example: "ComponentCollection" or "EnhancedComponentCollection", whose interface
				// names follow from ConvertToInterface.
				return GetCoreLevelClassName()+"Collection";
			}

			public virtual string GetCoreLevelCollectionInterfaceName()
			{
				return ConvertToInterface(GetCoreLevelCollectionName());
			}

			/// <summary>
			/// Base names come from sCommonID. A value "Valve" gives "ValveBase" and
			/// "ValveCollectionBase", with interfaces "IValveBase" and "IValveCollectionBase".
			/// </summary>
			public virtual string GetBaseClassName()
			{
				return sCommonID+"Base";
			}

			public virtual string GetBaseCollectionName()
			{
				return sCommonID+"CollectionBase";
			}

			public virtual string GetBaseInterfaceName()
			{
				return ConvertToInterface(GetBaseClassName());
			}

			public virtual string GetBaseCollectionInterfaceName()
			{
				return ConvertToInterface(GetBaseCollectionName());
			}

			/// <summary>
			/// The derived class takes sCommonID unchanged. "Valve" gives "Valve",
			/// "ValveCollection", "IValve" and "IValveCollection".
			/// </summary>
			public virtual string GetDerivedClassName()
			{
				return sCommonID;
			}

			public virtual string GetDerivedInterfaceName()
			{
				return ConvertToInterface(GetDerivedClassName());
			}

			public virtual string GetDerivedCollectionName()
			{
				return GetDerivedClassName()+"Collection";
			}

			public virtual string GetDerivedCollectionInterfaceName()
			{
				return ConvertToInterface(GetDerivedCollectionName());
			}

			#endregion

			#region Helper Methods
			/// <summary>
			/// Returns false while the set is unassigned, so callers need no null check. The same
			/// holds for the collection-property test below.
			/// </summary>
			public bool ColumnIsHandledByCore(string sColumnName)
			{
				if (htColumnHandledByCore != null && htColumnHandledByCore.Contains(sColumnName))
				{
					return true;
				}
				return false;
			}

			public bool CollectionPropertyIsHandledByCore(string sCollectionPropertyName)
			{
				if (htCollectionPropertiesHandledByCore != null && htCollectionPropertiesHandledByCore.Contains(sCollectionPropertyName))
				{
					return true;
				}
				return false;

			}

			#region Private Methodss
			protected string ConvertToInterface(string sClassName)
			{
				int iLastDotIndex = sClassName.LastIndexOf(".");
				if(0 > iLastDotIndex)
				{
					if(sClassName == "ComponentCodeCollection")
					{
						return "IComponentCollection";
					}
					return "I" + sClassName;
				}
				return sClassName.Substring(0, iLastDotIndex) + ".I" + sClassName.Substring(iLastDotIndex + 1);
			}

			#endregion

			#endregion

			/// <summary>
			/// Simple Factory for tables
			/// </summary>
			public static Result CreateTableType(CDBProvider oProvider, int iTableKey, out TableType_Generic oTbl)
			{
	            // Passes no cache, so the table row and everything Init reads come from the
	            // database.
	            return CreateTableType(oProvider, iTableKey, out oTbl, null);
			}

			public static Result CreateTableType(CDBProvider oProvider, 
				int iTableKey, out TableType_Generic oTbl, MetaDataCache metaData)
			{
				Result oReturnValue = Result.Success;
				string sTableTypeValue = null;

				oTbl = null;
				DataRow oTableRow = null;
				MDUtil_Table oTableInfo = new MDUtil_Table(oProvider);

			    if (metaData == null)
			    {
	                // get the table type first so we can create the correct type

	                oReturnValue = oTableInfo.LoadData(iTableKey);
	                // With no row found, oTableRow and the type stay null while the result stays
	                // Success. The empty type is then handled below.
	                if (oReturnValue.IsSuccess && oReturnValue.IsNoDataFound == false)
	                {
	                    oTableRow = oTableInfo.m_oDataSet.Tables[0].Rows[0];
	                    MDUtil_Table.GetTableType(oTableInfo.m_oDataSet.Tables[0].Rows[0], ref sTableTypeValue);
	                }

	             }
	            else
	            {
	                if (oProvider.PlatformVendor.ToString() == "Oracle")
	                {
	                    // First throws InvalidOperationException when the cache has no row for the
	                    // key. Unlike the database path, a missing table therefore never reaches
	                    // the type check.
	                    oTableRow = metaData.TableInfo.m_oDataSet.Tables[0].AsEnumerable().First(x => x.Field<decimal>("TableKey") == iTableKey);
	                }
	                else
	                {
	                    oTableRow = metaData.TableInfo.m_oDataSet.Tables[0].AsEnumerable().First(x => x.Field<int>("TableKey") == iTableKey);
	                }
	                MDUtil_Table.GetTableType(oTableRow, ref sTableTypeValue);
	            }



				// When the database path found no row, or the row holds no type, the type is
				// taken as "", which like a code outside the listed letters matches no class.
				if(oReturnValue.IsSuccess)
				{
					sTableTypeValue = sTableTypeValue ?? "";
					// Codes are compared exactly and case-sensitively, so a lowercase letter
					// matches no class.
					if(sTableTypeValue.CompareTo("S") == 0)
					{
						oTbl = new TableType_SimpleAsset();
					}
					else if(sTableTypeValue.CompareTo("E") == 0)
					{
						oTbl = new TableType_EquipmentAsset();
					}
					else if(sTableTypeValue.CompareTo("M") == 0)
					{
						oTbl = new TableType_MainlineAsset();
					}
					else if(sTableTypeValue.CompareTo("N") == 0)
					{
						oTbl = new TableType_SegmentAsset();
					}
					else if(sTableTypeValue.CompareTo("P") == 0)
					{
						oTbl = new TableType_CompoundAsset();
					}
					else if(sTableTypeValue.CompareTo("R") == 0)
					{
						oTbl = new TableType_LinearAsset();
					}
					else if(sTableTypeValue.CompareTo("C") == 0)
					{
						oTbl = new TableType_Code();
					}
					else if(sTableTypeValue.CompareTo("T") == 0)
					{
						oTbl = new TableType_Table();
					}
					else if(sTableTypeValue.CompareTo("L") == 0)
					{
						oTbl = new TableType_Link();
					}
					else if(sTableTypeValue.CompareTo("V") == 0)
					{
						oTbl = new TableType_View();
					}
					else if(sTableTypeValue.CompareTo("A") == 0)
					{
						oTbl = new TableType_AttachmentLink();
					}
					else if(sTableTypeValue.CompareTo("I") == 0)
					{
						oTbl = new TableType_TransactionCore();
					}

					// A type code outside the listed letters leaves oTbl null, which fails here
					// instead of calling Init.
					if(null == oTbl)
					{
						return new Result(28002, ResultSeverity.Error, "No table class for table type '" + sTableTypeValue + "' of table " + iTableKey);
					}
					// oTbl is assigned before Init runs, so if Init fails the caller still
					// receives the object together with the failed Result.
					oReturnValue = oTbl.Init(oProvider, oTableRow, metaData);
					oTableInfo = null;
				}

				return oReturnValue;
			}
		}

#endregion
	}
}
