/*
 * Builds an in-memory model of metadata tables, their columns and their one-to-many child
 * collections from DataRows, and supplies helpers that prepare the output folder and choose null
 * constants and CodeDom expressions for generated code. A TableType_Generic holds a
 * ColumnType_GenericCollection, whose Init creates one ColumnType_Generic per column row and
 * matches each against the constraint rows. OneToManyChild_GenericCollection.Init looks up parent
 * columns in an already filled column collection, so the columns must be loaded first. Errors
 * travel as Result values, and each Init stops at the first failed Result. Both SetTheGenFolder
 * overloads write the shared m_sGeneratedFoldersPath field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welririx.Core.Data;
using System.Collections;
using Welririx.Core.AgencyUtils;
using System.Data;
using System.CodeDom.Compiler;
using System.CodeDom;
using Microsoft.CSharp;
using System.Reflection;

using System.IO;
using Welririx.Core;


namespace Welririx.MetaData
{
    /// <summary>
    /// DBCodeGen allows you to generate code files for DBLib based on the table structure defined in the system database.
    /// </summary>
    public partial class DBCodeGen
    {

//Initialization
        //Uses the given path for the auto-generation results and makes sure the folder exists
        //
        private Result SetTheGenFolder(string dstPath)
        {
            // Starts as success and is replaced only when the directory check or creation throws.
            Result oResult = Result.Success;

            // The field is assigned before the try, so it holds the requested path even when
            // creating the folder fails and a fatal Result is returned.
            m_sGeneratedFoldersPath = dstPath;

            try
            {
                // Directory.CreateDirectory also creates any missing parent folders, so one call
                // covers a nested path.
                if (!Directory.Exists(m_sGeneratedFoldersPath))
                {
                    Directory.CreateDirectory(m_sGeneratedFoldersPath);
                }
            }
            catch (Exception e)
            {
                // Any exception, such as a permission or path error, becomes a fatal 28004 Result
                // instead of propagating to the caller.
                oResult = new Result(28004L,
                    ResultSeverity.Fatal_Error,
                    "Unable to access " + m_sGeneratedFoldersPath,
                    e
                    );
            }

            return oResult;
        }



        //Figures out where it is supposed to write the auto-generation results. The path is
        //taken from the agency configuration
        //
        private Result SetTheGenFolder()
        {
            // Does the same work as the overload that takes a path, but reads the path from the
            // agency configuration.
            Result oResult = Result.Success;
            
            // The configured path is stored before it is checked, so a failure still leaves it in
            // the field.
            m_sGeneratedFoldersPath = AgencyConfig.PhysicalGeneratedFilesPath;

            try
            {
                if (!Directory.Exists(m_sGeneratedFoldersPath))
                {
                    Directory.CreateDirectory(m_sGeneratedFoldersPath);
                }
            }
            catch (Exception e)
            {
                // Uses the same 28004 fatal code and message as the other overload, so callers
                // cannot tell the two sources apart from the Result.
                oResult = new Result(28004L,      
                                                            ResultSeverity.Fatal_Error,  
                                                            "Unable to access " + m_sGeneratedFoldersPath,
                                                            e);
            }

            return oResult;
        }



        /// <summary>
        /// Returns a CodeDom reference that generated code renders as DBNullRec.StrValue for
        /// System.String columns and DBNullRec.Value for every other type name.
        /// </summary>
        private CodeFieldReferenceExpression GetDBNullRecExpression(string sType)
        {
            // The comparison is an exact, case-sensitive match on the full CLR type name, so
            // "string" or "String" takes the Value branch.
            if (sType == "System.String")
                return new CodeFieldReferenceExpression(new CodeVariableReferenceExpression("DBNullRec"), "StrValue");
            else
                return new CodeFieldReferenceExpression(new CodeVariableReferenceExpression("DBNullRec"), "Value");
        }



        /// <summary>
        /// Maps a CLR type name to the text of a NullDefault constant, which is emitted into
        /// generated source as it stands rather than evaluated here.
        /// </summary>
        private string GetStaticNullConstant(string colType)
        {
            //create the static null instance for this data type
            string sNullConstant = "NullDefault.StringDefault";       
            // Any type not listed, such as System.Byte or System.Guid, keeps the initial
            // NullDefault.StringDefault.
            switch (colType)
            {
                case "System.Boolean":
                    {
                        sNullConstant = "NullDefault.BoolDefault";
                        break;
                    }
                case "System.Decimal":
                    {
                        sNullConstant = "NullDefault.DecimalDefault";
                        break;
                    }
                case "System.Int16":
                    {
                        sNullConstant = "NullDefault.ShortDefault";
                        break;
                    }
                case "System.Int32":
                    {
                        sNullConstant = "NullDefault.IntDefault";
                        break;
                    }
                case "System.Double":
                    {
                        sNullConstant = "NullDefault.DoubleDefault";
                        break;
                    }
                case "System.Int64":
                    {
                        sNullConstant = "NullDefault.IntDefault";
                        break;
                    }
                case "System.DateTime":
                    {
                        sNullConstant = "NullDefault.DateTimeDefault";
                        break;
                    }
            }
            return sNullConstant;
        }

        /// <summary>
        /// Whether derived classes are generated
        /// </summary>
        public bool GenerateDerivedClasses
        {
            // Reads the flag from the backing field m_bGenerateDerivedClasses.
            get { return m_bGenerateDerivedClasses; }
            set { m_bGenerateDerivedClasses = value; }
        }

        /// <summary>
        /// Temporary class used by DBCodeGen to track columns
        /// </summary>
        protected class ColumnType_Generic
        {
           /// <summary>
           /// Numeric column key, parsed from the row key string during Init.
           /// </summary>
           public int iKey;
           public string sName;     
           public string sCommonID;
           public string sDesc;
           public string sDefaultValue;	
           public bool bIsNullable;
           public string sSQLType;
           public string sLength;
           public DataRow oDataRow;		
           public bool bAlsoBelongsToCollectionClass;
           /// <summary>
           /// Stays -1 until ColumnType_GenericCollection.Init assigns the column's position; a
           /// column built by ColumnType_Generic.Init alone keeps -1.
           /// </summary>
           public short shColumnOffset = -1;
           /// <summary>
           /// Taken from COLORDER on a primary key constraint row and left at zero for columns that
           /// are not in the primary key.
           /// </summary>
           public short sPrimaryKeyPostion;
           public short sUniqueConstraintPosition;
           public bool bIsIdentityKey;
           public string sSequenceName;
           public string sPrimaryKeyOnParentTable;
           /// <summary>
           /// The table that owns this column, set at the start of Init before any metadata lookup.
           /// </summary>
           public TableType_Generic oColumnsTable;
           public string sPKTableName;
           /// <summary>
           /// Set only when the SQL type code is exactly "L".
           /// </summary>
           public bool bIsASearchColumn;
           public bool bIsAKey;
           public bool bIsAnID;

           /// <summary>
           /// Despite its s prefix this is a bool, set to true when a unique constraint row matches
           /// the column.
           /// </summary>
           public bool sUniqueIdentifier;

           public short ShowSearchOrder; 
           public short UseSearchOrder; 

           public bool HasCheckConstraint;

           public string DefaultValue;

           public int DomainKey;


           /// <summary>
           /// True only for the type codes "C" and "CURRENCY"; the comparison is case-sensitive, so
           /// "c" does not round.
           /// </summary>
           public bool RequiresRounding
           {
               get
               {
                   if (sSQLType == "C" || sSQLType == "CURRENCY")
                   {
                       return true;
                   }
                   else
                   {
                       return false;
                   }
               }
           }



           /// <summary>
           /// Callers should check RequiresRounding first, because any other type throws
           /// NotImplementedException instead of returning a default. For "C" or "CURRENCY" the
           /// scale is 4.
           /// </summary>
           public int GetRoundingScale()
           {
               if (RequiresRounding)
               {
                   if (sSQLType == "C" || sSQLType == "CURRENCY")
                   {
                       return 4;
                   }
                   else
                   {
                       throw new NotImplementedException(string.Format("Sql rounding for type {0} has not been implemented", sSQLType));
                   }
               }
               else
               {
                   throw new NotImplementedException(string.Format("Sql type {0} does not support rounding", sSQLType));
               }

           }


           /// <summary>
           /// Fills the column from its metadata row by calling the MDUtil_Column getters in a
           /// fixed order. Each call runs only while every earlier one succeeded, so the first
           /// failed Result is returned and the fields after it keep their defaults.
           /// </summary>
           public Result Init(TableType_Generic oOwnerTable, DataRow oColumnRow, DataRow[] oFilteredConstraintRows)
           {
               Result oResult = Result.Success;
               string sRowKey = null;
               bool bRefTableIsReleasedForPub;

               // The owner is set unconditionally, even if the first lookup then fails.
               oColumnsTable = oOwnerTable;

               oResult = MDUtil_Column.GetColumnKey(oColumnRow, out sRowKey);

               if (oResult.IsSuccess)
                   oResult = MDUtil_Column.GetName(oColumnRow, out sName);

               if (oResult.IsSuccess)
                   oResult = MDUtil_Column.GetCommonID(oColumnRow, out sCommonID);
 
               if (oResult.IsSuccess)
                   oResult = MDUtil_Column.GetBestDesc(oColumnRow, out sDesc);

               if (oResult.IsSuccess)
                   oResult = MDUtil_Column.IsNullable(oColumnRow, out bIsNullable);

               if (oResult.IsSuccess)
                   oResult = MDUtil_Column.GetDefaultValue(oColumnRow, out sDefaultValue);

               if (oResult.IsSuccess)
               {
                   oResult = MDUtil_Column.GetSqlType(oColumnRow, out sSQLType);
                   // Only a non-blank type code equal to "L" marks a search column; the type
                   // string itself is kept whatever its value.
                   if (!String.IsNullOrWhiteSpace(sSQLType) && sSQLType.CompareTo("L")==0) 
                   {
                       bIsASearchColumn = true;
                   }
               }

               if (oResult.IsSuccess)
                   oResult = MDUtil_Column.GetLength(oColumnRow, out sLength);

               if (oResult.IsSuccess)
                   oDataRow = oColumnRow;

               // int.Parse throws FormatException on a non-numeric key instead of returning a
               // failed Result.
               if (oResult.IsSuccess)
                   this.iKey = int.Parse(sRowKey);
               
               if (oResult.IsSuccess)
                   oResult = MDUtil_Column.UseSearchOrder(oColumnRow, out UseSearchOrder);

               if (oResult.IsSuccess)
                   oResult = MDUtil_Column.ShowSearchOrder(oColumnRow, out ShowSearchOrder);

               // Reads the same default value a second time, this time into DefaultValue, so both
               // default fields are filled from the same row.
               if (oResult.IsSuccess)
                   oResult = MDUtil_Column.GetDefaultValue(oColumnRow, out DefaultValue);

               if (oResult.IsSuccess)
               {
                   string sDomainKey ;
                   oResult = MDUtil_Column.GetDomainKey(oColumnRow, out sDomainKey);
                   // A null domain key leaves DomainKey at zero; a non-numeric one makes int.Parse
                   // throw.
                   if (oResult.IsSuccess && sDomainKey != null)
                   {
                       DomainKey = int.Parse(sDomainKey);
                   }
               }

               //find out if this is a lookup table
               if (oResult.IsSuccess)
               {
                   // Every constraint row whose COLNAME or DOMNAME matches this column's name,
                   // ignoring case, is applied in turn, so one column can be marked as a foreign
                   // key, a primary key member and a unique column at once.
                   foreach (DataRow oReviewConstraintRow in oFilteredConstraintRows)
                   {
                       if (    oReviewConstraintRow["COLNAME"].ToString().ToUpper().CompareTo(this.sName.ToUpper()) == 0 ||
                               oReviewConstraintRow["DOMNAME"].ToString().ToUpper().CompareTo(this.sName.ToUpper()) == 0)
                       {
                           bRefTableIsReleasedForPub=true;
                           // The Result of this lookup is not checked; only the out value decides
                           // whether a foreign key counts.
                           MDUtil_Constraint.GetRefTableIsReadyForDeploy(oReviewConstraintRow,out bRefTableIsReleasedForPub);
                           // A foreign key counts only while its referenced table is released for
                           // deployment; for such a key the referenced table's name goes into
                           // sPKTableName.
                           if (oReviewConstraintRow["TYPE"].ToString().ToUpper().CompareTo("F") == 0 && bRefTableIsReleasedForPub !=false) 
                           {
                               bAlsoBelongsToCollectionClass = true;
                               oResult = MDUtil_Constraint.GetRefTableName(oReviewConstraintRow, out sPKTableName);
                           }
                           else if (oReviewConstraintRow["TYPE"].ToString().ToUpper().CompareTo("P") == 0)
                           {
                               bAlsoBelongsToCollectionClass = true;
                               // short.Parse throws if COLORDER is not a number in the short
                               // range.
                               this.sPrimaryKeyPostion = short.Parse(oReviewConstraintRow["COLORDER"].ToString());
                               // A sequence name found for the primary key constraint marks the
                               // column as an identity key; a null name leaves bIsIdentityKey
                               // false.
                               MDUtil_Constraint.GetZequence(oReviewConstraintRow, out sSequenceName);
                               if (sSequenceName != null)
                                   bIsIdentityKey = true;
                               this.bIsAKey = true;
                           }
                           else if (oReviewConstraintRow["TYPE"].ToString().ToUpper().CompareTo("U") == 0)
                           {
                               this.sUniqueIdentifier = true;
                               // The position inside the unique constraint comes from the same
                               // COLORDER field used for primary keys.
                               this.sUniqueConstraintPosition = short.Parse(oReviewConstraintRow["COLORDER"].ToString());
                               this.bIsAnID = true;
                           }

                       }
                   }
               }
               return oResult;
           }
        }



        /// <summary>
        /// Temporary class used by DBCodeGen to track columns thier columns
        /// </summary>
        protected class ColumnType_GenericCollection : Hashtable
        {
            //stores columns keyed by name
            public IOrderedEnumerable<ColumnType_Generic> GetOrderedListByName()
            {
                // Copies the hashtable values into a list first because Hashtable.Values is
                // non-generic and has no defined order.
                IList<ColumnType_Generic> oUnorderedList = new List<ColumnType_Generic>(this.Values.Cast<ColumnType_Generic>());
                // Sorts with the default string comparer, and the query runs again each time the
                // result is enumerated.
                return from ColumnType_Generic x in oUnorderedList orderby x.sName select x;
            }

            /// <summary>
            /// Same as GetOrderedListByName, but sorted by the column's common ID.
            /// </summary>
            public IOrderedEnumerable<ColumnType_Generic> GetOrderedListByCommonID()
            {
                IList<ColumnType_Generic> oUnorderedList = new List<ColumnType_Generic>(this.Values.Cast<ColumnType_Generic>());
                return from ColumnType_Generic x in oUnorderedList orderby x.sCommonID select x;
            }

            /// <summary>
            /// Creates one ColumnType_Generic per row of the first table in the column dataset,
            /// gives it a row offset and stores it under its name. It stops at the first failed
            /// Result, leaving any columns added so far in the hashtable.
            /// </summary>
            public Result Init(TableType_Generic oColumnsTable, MDUtil_Column oColumnInfo, DataRow[] oFilteredConstraintRows)
            {
                Result oResult = Result.Success;
                short nColOffset = 4;   //0 through 3 are used defined for audit fields

                // Rows are visited in dataset order, which fixes the offsets handed to the
                // non-audit columns.
                foreach (DataRow oCurrentDataRow in oColumnInfo.m_oDataSet.Tables[0].Rows)
                {
                    //for each row, create a new column class and set it's properties from the row.
                    ColumnType_Generic oColumn = new ColumnType_Generic();

                    // The same constraint rows are passed to every column, and each column picks
                    // out the rows that match its own name.
                    oResult = oColumn.Init(oColumnsTable, oCurrentDataRow, oFilteredConstraintRows);

                    if (oResult.IsSuccess)
                    {
                        //create nOffset for column's position within the row
                        if (oColumn.sName.ToUpper().CompareTo("ADDBY") == 0)
                        {
                            // The four audit columns always get offsets 0 to 3 wherever they
                            // appear. For rows ID, ADDBY and NAME, ID gets 4, ADDBY gets 0 and
                            // NAME gets 5.
                            oColumn.shColumnOffset = 0;
                        }
                        else if (oColumn.sName.ToUpper().CompareTo("ADDDTTM") == 0)
                        {
                            oColumn.shColumnOffset = 1;
                        }
                        else if (oColumn.sName.ToUpper().CompareTo("MODBY") == 0)
                        {
                            oColumn.shColumnOffset = 2;
                        }
                        else if (oColumn.sName.ToUpper().CompareTo("MODDTTM") == 0)
                        {
                            oColumn.shColumnOffset = 3;
                        }
                        else
                        {
                            // Offsets for ordinary columns start at 4 and rise by one in row
                            // order, so they never collide with the audit slots.
                            oColumn.shColumnOffset = nColOffset;
                            nColOffset++;
                        }

                        //create a new column and add it to the hash

                        if(Contains(oColumn.sName))
                        {
                            // Hashtable keys compare case-sensitively by default, so only an exact
                            // repeat of a name is reported here; "Name" and "NAME" would both be
                            // stored.
                            oResult = new Result(28007L,      
                                                        ResultSeverity.Fatal_Error,  
                                                        oColumnsTable.sProdFamily + "." + oColumnsTable.sTableName + " has more than one column named "
                                                            + oColumn.sName);
                        }
                        else
                        {
                            this.Add(oColumn.sName, oColumn);
                        }
                    }

                    // Stops on the first failure, whether it came from the column's own Init or
                    // from the duplicate check.
                    if(oResult.HasFailed)
                            break;
                }                           

                return oResult;
            }
     }

        /// <summary>
        /// Temporary class used by DBCodeGen to track tables and their columns
        /// </summary>
        protected abstract partial class TableType_Generic
        {
            /// <summary>
            /// Key of the table's row in the system database.
            /// </summary>
            public string sDBTableKeyValue;
            public string sTableName;
            public string sTableDesc;
            public string sTableType;
            public string sNamespaceStarter;
            public string sProdFamily;
            public string sSystemLicense;			
            public string sCommonID;
            public bool bHasIncrementingKey;
            public bool bDeployable;
            public bool bHasNullRec;
            public string sAgencyOwner;
            public bool IsCodeTable;
            public bool IsLinkTable;

            /// <summary>
            /// Computed on first read and cached, so later changes to sAgencyOwner are not seen. A
            /// null owner throws NullReferenceException on that first read.
            /// </summary>
            public bool IsAWelririxComponent
            {
                get
                {
                    if (!m_bIsAWelririxComponentSet)
                    {
                        // The owner is compared case-insensitively, so "Welririx" and "WELRIRIX"
                        // both count.
                        if (sAgencyOwner.ToUpper().CompareTo("WELRIRIX") == 0)
                        {
                            m_bIsAWelririxComponent = true;
                            
                        }
                        else
                        {
                            m_bIsAWelririxComponent = false;
                        }
                        m_bIsAWelririxComponentSet = true;
                    }
                    return m_bIsAWelririxComponent;
                }
            }
            private bool m_bIsAWelririxComponent;
            private bool m_bIsAWelririxComponentSet;

            /// <summary>
            /// Columns of this table keyed by name; the one-to-many child collection resolves its
            /// parent columns from it.
            /// </summary>
            public ColumnType_GenericCollection oColumns;
            /// <summary>
            /// Used as a set of upper-case names: only the keys matter and the values are null.
            /// </summary>
            public Hashtable htColumnHandledByCore;


            /// <summary>
            /// Child collections keyed by constraint common ID.
            /// </summary>
            public OneToManyChild_GenericCollection oOneToManyChildren; 
            public Hashtable htCollectionPropertiesHandledByCore;

            public ColumnType_GenericCollection oColumnToParentTableCollection;

            public MDUtil_Constraint m_oConstraintInfo;

            /// <summary>
            /// The field has no initializer, so the null check always creates the table here before
            /// the audit names are added.
            /// </summary>
            public TableType_Generic()
            {
                if (htColumnHandledByCore == null)
                {
                    htColumnHandledByCore = new Hashtable(10);
                }

                // These are the same four audit names that the column collection places at offsets
                // 0 to 3.
                htColumnHandledByCore.Add("ADDBY", null);
                htColumnHandledByCore.Add("ADDDTTM", null);
                htColumnHandledByCore.Add("MODBY", null);
                htColumnHandledByCore.Add("MODDTTM", null);
            }
        }



        protected class OneToManyChild_Generic
        {
            public string sConstraintCommonID;
            /// <summary>
            /// Points to the entry in the parent table's column collection, not a copy.
            /// </summary>
            public ColumnType_Generic oParentColumn; // this may be used to qualify the collection (since a parent may contain to Many columns to the same child)
            public string sCollectionPropertyName;
            public string sChildTblProdFamQualifier;
            public string sChildTblProdFmly;
            public string sChildTblName;
            public string sChildTblCommonID;
            public string sChildTblDesc;
            public string sChildColumnCommonID;
            public string sSummaryDescription;
            /// <summary>
            /// Starts true and is overwritten by the deployment lookup in
            /// OneToManyChild_GenericCollection.Init.
            /// </summary>
            public bool bChildTblReadyForDeployment = true;
        }


        protected class OneToManyChild_GenericCollection : Hashtable
        {
            /// <summary>
            /// Orders the children by collection property name, which is the child table common ID
            /// plus "Collection".
            /// </summary>
            public IOrderedEnumerable<OneToManyChild_Generic> GetOrderedListByName()
            {
                IList<OneToManyChild_Generic> oUnorderedList = new List<OneToManyChild_Generic>(this.Values.Cast<OneToManyChild_Generic>());
                return from OneToManyChild_Generic x in oUnorderedList orderby x.sCollectionPropertyName select x;
            }

            /// <summary>
            /// Builds one child entry per constraint row whose referenced column is in the
            /// supplied, already filled column collection, keyed by the constraint's common ID.
            /// Rows that reference some other column are skipped without error.
            /// </summary>
            public Result Init(ColumnType_GenericCollection oColumns, DataRow[] oFilteredConstraintRows)
            {
                Result oResult = Result.Success;
                string sConstraintCommonID;
                string sParentColumnName;
                string sConstraintName;
                              
                foreach (DataRow oCurrentDataRow in oFilteredConstraintRows)
                {
                	// Reset for every row so values from the previous constraint do not carry over
                	// when a lookup fails.
                	sConstraintCommonID=null;
			        sParentColumnName=null;
			        sConstraintName=null;
			        
                    oResult = MDUtil_Constraint.GetName(oCurrentDataRow, out sConstraintName);

                    if(oResult.IsSuccess)
                        oResult = MDUtil_Constraint.GetCommonID(oCurrentDataRow, out sConstraintCommonID);

                    // This check also runs after a failed GetName: GetCommonID is then skipped,
                    // the common ID stays null, and the failure is replaced by the fatal 28006
                    // Result.
                    if (sConstraintCommonID == null || sConstraintCommonID.Length == 0)
                    {
                        oResult = new Result(28006L,
                                                    ResultSeverity.Fatal_Error,
                                                    "Missing Constraint CommonID for constraint " + sConstraintName);
                        break;
                    }
                    
					if(oResult.IsSuccess)
	                    oResult = MDUtil_Constraint.GetRefColumnName(oCurrentDataRow, ref sParentColumnName);
	
					// Contains uses the case-sensitive hashtable key, so the name must match the
					// stored column name exactly.
					if(oResult.IsSuccess && sParentColumnName != null && oColumns.Contains(sParentColumnName))
					{
                        OneToManyChild_Generic oChild = new OneToManyChild_Generic();

                        oChild.sConstraintCommonID = sConstraintCommonID;
                        // The cast holds because the column collection stores only
                        // ColumnType_Generic values.
                        oChild.oParentColumn = (ColumnType_Generic)oColumns[sParentColumnName];

                        oResult = MDUtil_Constraint.GetTableCommonID(oCurrentDataRow, out oChild.sChildTblCommonID);

                        if(oResult.IsSuccess)
                            oChild.sCollectionPropertyName = oChild.sChildTblCommonID + "Collection";

                        if(oResult.IsSuccess)
                            oResult = MDUtil_Constraint.GetTableProductFamily(oCurrentDataRow, out oChild.sChildTblProdFmly);

                         if(oResult.IsSuccess)
                            oResult = MDUtil_Constraint.GetColumnCommonID(oCurrentDataRow, out oChild.sChildColumnCommonID);

                         if(oResult.IsSuccess)
                            oResult = MDUtil_Constraint.GetConstraintDesc(oCurrentDataRow, out oChild.sSummaryDescription);

                        if(oResult.IsSuccess)
                            oResult = MDUtil_Constraint.GetTableName(oCurrentDataRow, out oChild.sChildTblName);

						if(oResult.IsSuccess)
		 					oResult = MDUtil_Constraint.GetTableProductFamily(oCurrentDataRow, out oChild.sChildTblProdFmly);

						if(oResult.IsSuccess)
						{
							string sOwner ;
		  					oResult = MDUtil_Constraint.GetAgencyOwner(oCurrentDataRow,out sOwner);
		  					// The qualifier always ends with a dot, so the owner Welririx gives
		  					// "Welririx.".
		  					oChild.sChildTblProdFamQualifier = sOwner + ".";
              			}
                        
                        if (oResult.IsSuccess)
                            oResult = MDUtil_Constraint.GetTableIsReadyForDeploy(oCurrentDataRow, out oChild.bChildTblReadyForDeployment);

                        //we don't want to generate collection  for child tables that currently don't meet deployment requirements

                        if (oResult.IsSuccess && oChild.bChildTblReadyForDeployment)
                        {
                            //check for collection duplication on parent class
                            if (Contains(sConstraintCommonID))
                            {
                                string sChildTableName;
                                string sChildTableProdFamily;
                                OneToManyChild_Generic oExistingChild;

                                sChildTableName = null;
                                sChildTableProdFamily = null;

                                // The Results of these two lookups are ignored; they only supply
                                // names for the error message.
                                MDUtil_Constraint.GetRefTableName(oCurrentDataRow, out sChildTableName);
                                MDUtil_Constraint.GetRefProdFamily(oCurrentDataRow, ref sChildTableProdFamily);
                                oExistingChild = (OneToManyChild_Generic)this[sConstraintCommonID];

                                oResult = new Result(28007L,
                                                ResultSeverity.Fatal_Error,
                                                sChildTableProdFamily + "." + sChildTableName + " contains more than one collection by the name of "
                                                    + sConstraintCommonID + ". Change the commonid on one of the foreign key definitions to this table from "
                                                    + oChild.sChildTblProdFmly + "." + oChild.sChildTblName
                                                    + " and from "
                                                    + oExistingChild.sChildTblProdFmly + "." + oExistingChild.sChildTblName);

                            }
                            else
                            {
                                // Only deployable children with a unique constraint common ID
                                // reach the collection.
                                this.Add(sConstraintCommonID, oChild);
                            }
                        }				
					}
                    
                    // Ends the loop on the first failure, so children added before it stay in the
                    // collection.
                    if(oResult.HasFailed)
                            break;
                }                           

                return oResult;
            }
        }

    }
    
}
