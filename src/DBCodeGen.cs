 /*
  * Generates C# or Visual Basic source files from the database metadata for a product family,
  * using CodeDom. Init runs first: it sets the output folder, loads domain check constraints and
  * picks the code generator, its file suffix and its formatting options.
  * GenerateCodeByProductFamily then queries the family's tables and opens three writers plus
  * matching namespaces through InitCumulativeDOMObjects. It calls CreateACodeFile for each table
  * not listed in HandledByCore.config. At the end it writes the accumulated namespaces to those
  * writers and closes them. GetAllPossibleRelatedProductFamilies separately walks, by recursion,
  * the families whose foreign keys reach a given family.
  */
 using System;
using System.Collections;
using System.IO;
using System.Data;
using System.Data.Sql;
using System.Data.SqlClient;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Core.Business;
using Welririx.Core.AccessControl;
using System.CodeDom;
using System.CodeDom.Compiler;
using Microsoft.CSharp;
using Microsoft.VisualBasic;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using System.Linq;



namespace Welririx.MetaData
{
	public partial class DBCodeGen
	{
		internal const string RegionProperties = "Properties";
		internal const string RegionFields = "Fields";
		internal const string RegionSetupAndCleanup = "Setup & Cleanup";
		internal const string RegionMethods = "Methods";
		internal const string RegionSubClasses = "SubClasses";
		internal const string RegionCollection = "Collection Properties";
        long m_nErrorCodeNumber = 1000;

		#region "Private member variables"
		private CDBProvider m_oProvider;
        string TABLENAMEVARIABLE = "m_sTableName";
        string m_sRepresentedValueOfTABLENAMEVARIABLE = "";
		private MDUtil_ChkConstraint m_oCheckCstInfo;
        private MDUtil_ChkConstraint_Domain m_oCheckCst_DomainInfo;
        private MDUtil_Index m_oIndexInfo;
        string m_PrimitiveDataClassVariableName;

		/// <summary>
		/// Both are set by Init, and generation writes through them, so Init must succeed before
		/// any generation call.
		/// </summary>
		private CodeGeneratorOptions m_oCodeGenOptions;
		private ICodeGenerator m_oCodeGenerator;

		private CodeNamespace m_oBaseCodeNamespace;
		private CodeNamespace m_oCodeNamespace;
		private CodeTypeDeclaration m_oBaseClassDeclaration;
		private CodeTypeDeclaration m_oBaseDataClassDeclaration;
		private CodeTypeDeclaration m_oClassDeclaration;
		private CodeTypeDeclaration m_oErrorDeclaration;
		private CodeMemberMethod m_mCheckAllRequired;
		private CodeMemberMethod m_mCheckChildrenInDatabase;
		private CodeMemberProperty m_mIsEffective;
		private CodeMemberMethod m_mGetTheSchema;
		private CodeMemberMethod m_mGetTheSchema_Collection;
		private CodeMemberMethod m_mGetSchema;
		private CodeConditionStatement m_mGetSchemaNull;
        private CodeMemberMethod m_mGetSchema_Collection;
		private CodeMemberMethod m_mGetFKRelationships;
		private CodeMemberMethod m_mGetTableNameOfChildCollection;

		private CodeTypeDeclaration m_oBaseClassCollection;
		private CodeTypeDeclaration m_oDerivedClassCollection;
		private CodeTypeDeclaration m_oDerivedClassInterfaceCollection;

		private CodeTypeDeclaration m_oBaseInterfaceCollection;

        /// <summary>
        /// Created fresh for each family by InitCumulativeDOMObjects, and filled while that
        /// family's tables are processed. Each one is written to its matching writer once, at the
        /// end of GenerateCodeByProductFamily.
        /// </summary>
        private CodeNamespace m_oBaseInterface_Namespace;
        private CodeNamespace m_oDerivedInterface_Namespace;
        private CodeNamespace m_oErrorDefinitions_Namespace;

        /// <summary>
        /// Folder checks append the family name to this path with no separator added, and
        /// HandledByCore.config is read from it.
        /// </summary>
        private string m_sGeneratedFoldersPath;
        /// <summary>
        /// When true, the progress estimate counts two files per table.
        /// </summary>
        private bool m_bGenerateDerivedClasses = true;
        /// <summary>
        /// Replaced by a new empty list at the start of each GenerateCodeByProductFamily and handed
        /// to the caller as the same reference, so items added during generation reach the caller.
        /// </summary>
        private System.Collections.ArrayList m_aReferencedWelririxBusObjs = null;
		private string m_sSuffix = ".cs";
        private string m_sBaseInterfaceFileName;
        private string m_sDerivedInterfaceFileName;
		private string m_sErrorFileName;
		/// <summary>
		/// Opened with FileMode.Create, which truncates existing files, in
		/// InitCumulativeDOMObjects. They are set back to null after each family is written.
		/// </summary>
		private TextWriter m_oBaseInterface_File = null;
		private TextWriter m_oDerivedInterface_File = null;
        private TextWriter m_oError_File = null;

		/// <summary>
		/// Keys of tables that skip normal generation. It stays null until the first
		/// GenerateCodeByProductFamily call loads it, and is reused after that.
		/// </summary>
		private System.Collections.ArrayList m_aTableDefinitionsHandledByCore = null;
        /// <summary>
        /// Cleared whenever a new family's namespaces are set up, so enumeration entries don't
        /// carry over between families.
        /// </summary>
        private Hashtable m_hNameSpaceEnumerations = new Hashtable(10);
		#endregion

		#region "Constructors"
		/// <summary>
		/// Leaves every reference null. The field initializers still apply, so the suffix starts as
		/// ".cs", derived classes are on and the enumeration table is empty.
		/// </summary>
		public DBCodeGen()
		{
			m_oProvider = null;
			m_oCheckCstInfo = null;
			m_oCheckCst_DomainInfo = null;
            m_oIndexInfo = null;
			m_oCodeGenOptions = null;
			m_oCodeGenerator = null;
			m_oBaseCodeNamespace = null;
			m_oCodeNamespace = null;
			m_oBaseClassDeclaration = null;
			m_oClassDeclaration = null;
			m_oErrorDeclaration = null;
			m_mCheckAllRequired = null;
			m_mCheckChildrenInDatabase = null;
			m_mIsEffective = null;
			m_mGetTheSchema = null;
			m_mGetTheSchema_Collection = null;
			m_mGetSchema = null;
			m_mGetSchemaNull = null;
            m_mGetSchema_Collection = null;
			m_mGetFKRelationships = null;
			m_mGetTableNameOfChildCollection = null;
			m_oBaseClassCollection = null;
			m_oDerivedClassCollection = null;
			m_oDerivedClassInterfaceCollection = null;
			m_oBaseInterfaceCollection = null;

            m_oBaseInterface_Namespace = null;
            m_oDerivedInterface_Namespace = null;
            m_oErrorDefinitions_Namespace = null;

            m_sBaseInterfaceFileName = null;
            m_sDerivedInterfaceFileName = null;
			m_sErrorFileName = null;

			m_oBaseInterface_File = null;
			m_oDerivedInterface_File = null;
			m_oError_File = null;

			m_aTableDefinitionsHandledByCore = null;
            m_aReferencedWelririxBusObjs = null;
		}
		#endregion

		#region "Public Methods"
		/// <summary>
		/// Steps run in order: output folder, then domain constraints, then generator. A failure
		/// skips the later steps and is returned, leaving the generator unset. The options object
		/// is built only once and kept across later Init calls; bracing style "C" puts braces on
		/// their own lines.
		/// </summary>
		public Result Init(CDBProvider oProvider, CodingType eCodeType, string dstPath)
		{
			Result rtrnValue = Result.Success;

			m_oProvider = oProvider;
            rtrnValue = SetTheGenFolder(dstPath);
            if (rtrnValue.IsSuccess)
            {
                m_oCheckCst_DomainInfo = new MDUtil_ChkConstraint_Domain(m_oProvider);
                rtrnValue = m_oCheckCst_DomainInfo.LoadAll();
            }
			if (rtrnValue.IsSuccess)
			{
				if (eCodeType == CodingType.CSharp)
				{
					CSharpCodeProvider oCodeProvider = new CSharpCodeProvider();
					m_oCodeGenerator = oCodeProvider.CreateGenerator();
					m_sSuffix = ".cs";
				}
				else
				{
					VBCodeProvider oCodeProvider = new VBCodeProvider();
					m_oCodeGenerator = oCodeProvider.CreateGenerator();
					m_sSuffix = ".vb";
				}

				if (m_oCodeGenOptions == null)
				{
					m_oCodeGenOptions = new CodeGeneratorOptions();
					m_oCodeGenOptions.IndentString = "\t";
					m_oCodeGenOptions.BracingStyle = "C";				
				}
			}

			return rtrnValue;
		}
		/// <summary>
		/// Same sequence as the other overload, but the output folder comes from the parameterless
		/// SetTheGenFolder.
		/// </summary>
		public Result Init(CDBProvider oProvider, CodingType eCodeType)
		{
			Result rtrnValue = Result.Success;

			m_oProvider = oProvider;
            rtrnValue = SetTheGenFolder();
            if (rtrnValue.IsSuccess)
            {
                m_oCheckCst_DomainInfo = new MDUtil_ChkConstraint_Domain(m_oProvider);
                rtrnValue = m_oCheckCst_DomainInfo.LoadAll();
            }
			if (rtrnValue.IsSuccess)
			{
				if (eCodeType == CodingType.CSharp)
				{
					CSharpCodeProvider oCodeProvider = new CSharpCodeProvider();
					m_oCodeGenerator = oCodeProvider.CreateGenerator();
					m_sSuffix = ".cs";
				}
				else
				{
					VBCodeProvider oCodeProvider = new VBCodeProvider();
					m_oCodeGenerator = oCodeProvider.CreateGenerator();
					m_sSuffix = ".vb";
				}

				if (m_oCodeGenOptions == null)
				{
					m_oCodeGenOptions = new CodeGeneratorOptions();
					m_oCodeGenOptions.IndentString = "\t";
					m_oCodeGenOptions.BracingStyle = "C";				
				}
			}

			return rtrnValue;
		}
        /// <summary>
        /// Raised once per table row of a family with processed and remaining counts.
        /// </summary>
        public event OnFileGeneratedEventHandler OnFileGenerated;
        /// <summary>
        /// Starts at the row count, doubled when derived classes are on, and drops by 2 after each
        /// row.
        /// </summary>
        private int m_iNumberOfFilesToGenerate;

        /// <summary>
        /// Generates only the families whose folder does not yet exist and stops at the first
        /// failure. The out values reflect only the last family generated; if no folder is missing,
        /// the count stays 0 and the name stays empty.
        /// </summary>
        public Result GenerateMissingProductFamilies(out int nRtrnProcessedCount, out string sFinalFileName)
        {
            Result rtrnValue = Result.Success;

            DataSet ds = null;
            nRtrnProcessedCount = 0;
            sFinalFileName = "";

            // Names equal to a single space are excluded. If the query fails, its result is
            // returned without looping.
            rtrnValue = StaticHelpers.ExecuteAQuery("SELECT NAME FROM METADATA.PRODUCTFAMILY WHERE NAME NOT LIKE ' ' ORDER BY NAME", m_oProvider, out ds);
            if (rtrnValue.IsSuccess)
            {
                // Loop thru each row in the dataset...
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    // Get the present product family name...
                    string sPFName = dr["Name"].ToString();

                    // Check if this product family directory exists
                    string sFolder = m_sGeneratedFoldersPath + sPFName;
                    string sFinalName = null;
                    if (!Directory.Exists(sFolder))
                    {
                        ArrayList aRefs = null;
                        rtrnValue = GenerateCodeByProductFamily(sPFName, out nRtrnProcessedCount, out sFinalFileName, out sFinalName, out aRefs);
                        if (rtrnValue.HasFailed)
                        {
                            break;
                        }

                        this.m_hNameSpaceEnumerations.Clear();
                    }
                }
            }

            return rtrnValue;
        }
		/// <summary>
		/// Returns Success with a count of 0 when the family has no tables; that return happens
		/// before any writer or file is opened. The name is matched with LIKE, so % and _ in it act
		/// as wildcards.
		/// </summary>
		public Result GenerateCodeByProductFamily(string sName, out int nRtrnProcessedCount, out string sFinalFileName, out string sAgencyOwner, out ArrayList aReferencedWelririxBusObjs)
		{
			Result rtrnValue = Result.Success;

			int iCounter = 0;
			DataSet ds = null;
			sFinalFileName = null;

			sAgencyOwner = null;
            // The out parameter and the field share one list.
            aReferencedWelririxBusObjs = m_aReferencedWelririxBusObjs = new System.Collections.ArrayList(0);

            if (rtrnValue.IsSuccess && m_aTableDefinitionsHandledByCore == null)
			{
				this.LoadTableExclusionList();
			}

			if (rtrnValue.IsSuccess)
			{
				// Get all of the tables for each of the product families...
				rtrnValue = StaticHelpers.ExecuteAQuery("SELECT PF.OWNER, PF.PRODFAMILYKEY, TBL.TABLEKEY, TBL.NAME FROM METADATA.PRODUCTFAMILY PF, METADATA.DBTABLE TBL WHERE PF.PRODFAMILYKEY = TBL.PRODFAMILYKEY AND PF.NAME LIKE '" + (sName ?? "").Replace("'", "''") + "'", m_oProvider, out ds);

				if (rtrnValue.IsNoDataFound)
				{
					nRtrnProcessedCount = 0;

					return Result.Success;
				}

				if (rtrnValue.IsSuccess)
				{
					// Owner comes from the first row and becomes the first part of the namespace
					// "owner.family".
					sAgencyOwner = ds.Tables[0].Rows[0]["OWNER"].ToString();
					//for product family, names are restricted at creation but the id is sequential so we need to retrieve it from the Db.
					int nProdKey = ServerApplication.GetInt(ds.Tables[0].Rows[0]["PRODFAMILYKEY"]);

					if (rtrnValue.IsSuccess)
					{
						// Writers and namespaces must exist before the system usings are added to
						// each of the three namespaces.
						rtrnValue = InitCumulativeDOMObjects(sAgencyOwner, sName);
					}
					if (rtrnValue.IsSuccess)
					{
						rtrnValue = this.AddSystemUsingStatements(ref m_oBaseInterface_Namespace);
					}
					if (rtrnValue.IsSuccess)
					{
						rtrnValue = this.AddSystemUsingStatements(ref m_oDerivedInterface_Namespace);
					}
					if (rtrnValue.IsSuccess)
					{
						rtrnValue = this.AddSystemUsingStatements(ref m_oErrorDefinitions_Namespace);
					}
				}
			}

			if (rtrnValue.IsSuccess)
			{
				// Example: with 5 tables and derived classes on, the estimate is 10. After the
				// first row, 2 are processed and 8 remain; after the fifth, 10 are processed and 0
				// remain.
				m_iNumberOfFilesToGenerate = ds.Tables[0].Rows.Count;

				if (m_bGenerateDerivedClasses)
					m_iNumberOfFilesToGenerate *= 2;

				int nTotalNumOfFiles = m_iNumberOfFilesToGenerate;
				CodeGenEventArgs currentFileCount = new CodeGenEventArgs(m_iNumberOfFilesToGenerate, 0);

				foreach (DataRow dr in ds.Tables[0].Rows)
				{
					// Get the present table and product family numbers...
					int iTableKey = m_oProvider.GetInt(dr["TABLEKEY"]);
					int iProductFamily = m_oProvider.GetInt(dr["PRODFAMILYKEY"]);

					// Check to see if this table might be handled in the core objects...
					bool bFound = false;
					// A key found here skips CreateACodeFile for that table.
					foreach(int tableDef in m_aTableDefinitionsHandledByCore)
					{
						if (iTableKey == tableDef)
						{
							bFound = true;
							break;
						}
					}

					if (!bFound)
					{
						// We need to generate the table object here...
						rtrnValue = CreateACodeFile(true, iTableKey, iProductFamily);

						if (!rtrnValue.IsSuccess)
						{
							break;
						}
						else
						{
							iCounter++;
						}
					}
					else
					{
						string sTableName = dr["NAME"].ToString();
						// Exact, case-sensitive match on the table's name column.
						if (sTableName == "ADDRESS")
						{
							// Of the tables handled by core, only ADDRESS still produces a file, a
							// generic one. A failure here stops the loop like any other table's.
							rtrnValue = CreateGenericAddressCodeFile(iTableKey);
							if (!rtrnValue.IsSuccess)
							{
								break;
							}
                            iCounter++;
						}
					}

                    // The same event-args object is reused and updated for every row, so handlers
                    // receive one instance whose values change between calls.
                    m_iNumberOfFilesToGenerate -= 2;
                    currentFileCount.m_iFilesProcessed = nTotalNumOfFiles - m_iNumberOfFilesToGenerate;
                    currentFileCount.m_iFilesRemaining = m_iNumberOfFilesToGenerate;
                    if (OnFileGenerated != null)
					    OnFileGenerated(this, currentFileCount);
				}
			}

			if (rtrnValue.IsSuccess)
			{
                // Strips start and end directives, such as region markers, from every member of
                // the base types before writing. The derived and error namespaces keep theirs.
                foreach (CodeTypeDeclaration oClassDef in m_oBaseInterface_Namespace.Types)
                {
                    foreach (CodeTypeMember member in oClassDef.Members)
                    {
                        member.StartDirectives.Clear();
                        member.EndDirectives.Clear();
                    }
                }

				// Reached only when every table succeeded; on failure, nothing is written from the
				// namespaces.
				m_oCodeGenerator.GenerateCodeFromNamespace(m_oBaseInterface_Namespace, m_oBaseInterface_File, m_oCodeGenOptions);
				m_oCodeGenerator.GenerateCodeFromNamespace(m_oErrorDefinitions_Namespace, m_oError_File, m_oCodeGenOptions);
			}

            if (rtrnValue.IsSuccess && m_oDerivedInterface_Namespace != null)
            {
                m_oCodeGenerator.GenerateCodeFromNamespace(m_oDerivedInterface_Namespace, m_oDerivedInterface_File, m_oCodeGenOptions);
            }

			// Flushing and closing run whether or not generation succeeded, and the fields are set
			// to null so the next family opens fresh writers.
			if (m_oBaseInterface_File != null)
			{
				m_oBaseInterface_File.Flush();
			}
			if (m_oDerivedInterface_File != null)
			{
				m_oDerivedInterface_File.Flush();
			}
			if (m_oError_File != null)
			{
				m_oError_File.Flush();
			}

			try
			{
				m_oBaseInterface_File.Close();
				m_oDerivedInterface_File.Close();
				m_oError_File.Close();
			}
			catch(Exception)
			{
			}
			m_oBaseInterface_File = null;
			m_oDerivedInterface_File = null;
			m_oError_File = null;
			
			// Counts tables that produced a file, including ADDRESS; other tables handled by core
			// are not counted.
			nRtrnProcessedCount = iCounter;
				
			return rtrnValue;
		}

        /// <summary>
        /// Finds families not owned by WELRIRIX that have deployed foreign-key columns referencing
        /// tables in sCurrentPF, and loads each one to get its name. It skips keys of 1 or less,
        /// names already collected, and the current family, compared ignoring case. The returned
        /// result is that of the query or of the most recent LoadByKey.
        /// </summary>
        private Result GetAllAgencyRelatedProductFamilies(CDBProvider oProvider, IAccessUser oCurrentUser, string sCurrentPF, out ArrayList aAllRelatedPF)
        {
            Result rtrnValue = Result.Success;

            aAllRelatedPF = new ArrayList();

            DataSet ds = null;

            // Set up the follow-on where clause...
            string sProductFamily = "'" + sCurrentPF.ToUpper().Replace("'", "''") + "'";

            // Create the sql...
            string sql = "SELECT DISTINCT TBL.PRODFAMILYKEY PFKEY ";
            sql += "FROM METADATA.DBTABLE TBL, METADATA.DBCOLUMN COL, METADATA.DBCOLUMNCONSTRAINTLINK LINK, ";
            sql += "METADATA.DBCONSTRAINT CON, METADATA.DBTABLE REFTBL, METADATA.DBCOLUMN REFCOL ";

            sql+= "WHERE TBL.PRODFAMILYKEY IN "; 
            // Only families whose owner is not WELRIRIX are considered, and only where a deployed
            // foreign key column references a table in the given family. That finds families that
            // depend on this one.
            sql+="(Select prodfamilykey from metadata.productfamily where upper(owner) not like 'WELRIRIX') ";

            sql+="AND COL.TABLEKEY = TBL.TABLEKEY AND LINK.COLUMNKEY = COL.COLUMNKEY ";
            sql+="AND CON.CONSTRAINTKEY = LINK.CONSTRAINTKEY ";
            // Both the referencing column and the referenced column must be ready for deployment.
            sql+="AND COL.READYFORDEPLOYMENT = 'Y' AND REFCOL.READYFORDEPLOYMENT = 'Y' ";
            sql+="AND CON.TYPE LIKE 'F' AND REFCOL.COLUMNKEY = LINK.REFCOLUMNKEY ";
            // Foreign keys that point back into the same table are ignored.
            sql+="AND REFTBL.TABLEKEY = REFCOL.TABLEKEY AND TBL.TABLEKEY <> REFTBL.TABLEKEY ";
            sql+="AND REFTBL.PRODFAMILYKEY IN ";
            sql+="(Select prodfamilykey from metadata.productfamily where upper(name) in " ;
            sql+="(" + sProductFamily + ") )";

			rtrnValue = StaticHelpers.ExecuteAQuery(sql, oProvider, out ds);
            if(rtrnValue.IsSuccess)
            {
                // With no rows, the empty list is returned with the query's result.
                if ( rtrnValue.IsNoDataFound == false && ds != null &&  ds.Tables[0].Rows.Count > 0)
                {		
                    int nPrefKey = 0;
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        if ( dr["PFKEY"]  != DBNull.Value )
                        {
                            nPrefKey = oProvider.GetInt(dr["PFKEY"]);
                            if ( nPrefKey > 1 )
                            {
                                // If the component cannot be created, the key is skipped.
                                IProductFamily oPFObj = (IProductFamily)ServerApplication.NewComponent("Welririx.MetaData.ProductFamily", null, oCurrentUser);
                                    if (oPFObj != null)
                                    {
                                        oPFObj.ProductFamilyKey = nPrefKey;
                                
                                        rtrnValue = oPFObj.LoadByKey();
                                        // Contains uses case-sensitive string equality, while the
                                        // check against the current family ignores case.
                                        if ( rtrnValue.IsSuccess && aAllRelatedPF.Contains( ((IProductFamilyBase)oPFObj).Name) == false &&
                                            ((IProductFamilyBase)oPFObj).Name.ToUpper().CompareTo(sCurrentPF.ToUpper()) != 0 ) 
                                        {
                                            aAllRelatedPF.Add( ((IProductFamilyBase)oPFObj).Name );
                                        }

                                    }
                            }
                        }
                    }
                }
            }
            return rtrnValue;
        }

        /// <summary>
        /// Builds the transitive set of dependent families. The list doubles as the visited set: a
        /// name is added before recursing, so cycles end. Example: if B references A and C
        /// references B, starting at A adds B, recursing on B adds C, and C adds nothing. The
        /// caller must pass a non-null list, and results are combined with +=.
        /// </summary>
        public Result GetAllPossibleRelatedProductFamilies(string sOriginalPF, ref ArrayList aAllAgencyPFs, CDBProvider oProvider, IAccessUser oCurrentUser)
        {
            Result rtrnValue = Result.Success;

            //We are going UP the tree only (child to parent).
            ArrayList aRelatedAgencyPFs = null;
            rtrnValue += GetAllAgencyRelatedProductFamilies(oProvider, oCurrentUser, sOriginalPF, out aRelatedAgencyPFs);
            if (rtrnValue.IsSuccess && aRelatedAgencyPFs != null)  
            {    
                foreach(string PFname in aRelatedAgencyPFs)
                {                  
                    if (PFname != null && !aAllAgencyPFs.Contains(PFname))
                    {
                        //Add the new item, then recurse to get all of its relations.
                        aAllAgencyPFs.Add(PFname);
                        rtrnValue += GetAllPossibleRelatedProductFamilies(PFname, ref  aAllAgencyPFs, oProvider, oCurrentUser);
                        if(rtrnValue.HasFailed)
                        {
                            break;
                        }                        
                    }
                }
            }
            return rtrnValue;
        }

        /// <summary>
        /// The list is created before reading, so after a failure it stays non-null and the null
        /// check in GenerateCodeByProductFamily won't reload it. Any exception becomes a result
        /// with code -1 that carries the exception.
        /// </summary>
        private Result LoadTableExclusionList()
        {
            Result rtrnValue = Result.Success;

            try
            {
				m_aTableDefinitionsHandledByCore = new ArrayList();

                XmlReaderSettings oSettings = new XmlReaderSettings();
                // DTD processing is prohibited and no resolver is set, so the file cannot pull in
                // external entities.
                oSettings.DtdProcessing = DtdProcessing.Prohibit;
                oSettings.XmlResolver = null;

                XPathDocument _XPD;
                using (XmlReader oReader = XmlReader.Create(Path.Combine(m_sGeneratedFoldersPath, "HandledByCore.config"), oSettings))
                {
                    _XPD = new XPathDocument(oReader);
                }

                XPathNavigator _XPN = _XPD.CreateNavigator();
                // Matches tableExclusion elements at any depth.
                foreach (XPathNavigator tableExclusion in _XPN.Select("//tableExclusion"))
				{
                    int nTableKey = GetTableExclusionKey(tableExclusion);
                    // Keys of zero or less are not added.
                    if (nTableKey > 0)
                        m_aTableDefinitionsHandledByCore.Add(GetTableExclusionKey(tableExclusion));
				}
            }
            catch(Exception ex)
            {
                rtrnValue = new Result(-1, ResultSeverity.ERROR, ex);
            }
            return rtrnValue;
        }

        /// <summary>
        /// A missing attribute comes back from GetAttribute as an empty string. Both values are
        /// uppercased to match the Upper() comparisons, and their quotes are doubled.
        /// </summary>
        private int GetTableExclusionKey(System.Xml.XPath.XPathNavigator tableExclusion)
        {
            string sProductFamily = tableExclusion.GetAttribute("productFamily", "").ToUpper().Replace("'", "''");
            string sTable = tableExclusion.GetAttribute("table", "").ToUpper().Replace("'", "''");

            string sSql = string.Format(@"Select tbl.Tablekey From Metadata.DBTable tbl Inner Join Metadata.ProductFamily pf on pf.ProdFamilyKey = tbl.ProdFamilyKey Where Upper(tbl.CommonID) = '{0}' and upper(pf.Name) = '{1}'", sTable, sProductFamily);

            return m_oProvider.ExecuteScalarAsInt(sSql);
        }

        /// <summary>
        /// A zero key gives a severe error with code 666. When the metadata cache is available,
        /// rows for this table are filtered out of the cached sets instead of querying the
        /// database.
        /// </summary>
        private Result LoadTableData(int iTableKey)
		{
			Result rtrnValue = Result.Success;

			if (iTableKey == 0)
			{
                rtrnValue = new Result(666, ResultSeverity.ERROR_SEVERE, "TableName must be supplied.");
			}

			if (rtrnValue.IsSuccess)
			{
                m_oCheckCstInfo = new MDUtil_ChkConstraint(m_oProvider);
                
                    if(MetadataCacheService.IsMetadataCacheAvailable)
                    {
                        m_oCheckCstInfo.m_oDataSet = new System.Data.DataSet();
                        if (m_oProvider.PlatformVendor == PlatformVendor.Oracle)
                        {
                            // Oracle key columns are typed Decimal and other platforms use int, so
                            // the Field type must match. A row matches when either TableKey or
                            // TABLEKEY2 equals the key.
                            var q = MetadataCacheService.Current.CheckCstInfo.m_oDataSet.Tables[0].AsEnumerable().Where(checkConstraint => checkConstraint.Field<Decimal?>("TableKey") == iTableKey || checkConstraint.Field<Decimal?>("TABLEKEY2") == iTableKey);
                            // CopyToDataTable throws on an empty sequence, so when nothing
                            // matches, an empty clone of the cached schema is added instead.
                            // Either way the set holds exactly one table.
                            m_oCheckCstInfo.m_oDataSet.Tables.Add(q.Count() > 0 ? q.CopyToDataTable() : MetadataCacheService.Current.CheckCstInfo.m_oDataSet.Tables[0].Clone()); 
                        }
                        else
                        {
                            var q = MetadataCacheService.Current.CheckCstInfo.m_oDataSet.Tables[0].AsEnumerable().Where(checkConstraint => checkConstraint.Field<int?>("TableKey") == iTableKey || checkConstraint.Field<int?>("TABLEKEY2") == iTableKey);
                            m_oCheckCstInfo.m_oDataSet.Tables.Add(q.Count() > 0 ? q.CopyToDataTable() : MetadataCacheService.Current.CheckCstInfo.m_oDataSet.Tables[0].Clone());
                        }
                    }
                    else
                        rtrnValue = m_oCheckCstInfo.LoadData(iTableKey);
			}

			if (rtrnValue.IsSuccess)
			{
                m_oIndexInfo = new MDUtil_Index(m_oProvider);
                
                if (MetadataCacheService.IsMetadataCacheAvailable)
                {
                    m_oIndexInfo.m_oDataSet = new System.Data.DataSet();
                    if (m_oProvider.PlatformVendor == PlatformVendor.Oracle)
                    {
                        // Indexes match on TableKey only, using the same vendor split and the same
                        // empty-clone handling as above.
                        var q = MetadataCacheService.Current.IndexInfo.m_oDataSet.Tables[0].AsEnumerable().Where(index => index.Field<Decimal?>("TableKey") == iTableKey);
                        m_oIndexInfo.m_oDataSet.Tables.Add(q.Count() > 0 ? q.CopyToDataTable() : MetadataCacheService.Current.IndexInfo.m_oDataSet.Tables[0].Clone()); 
                    }
                    else
                    {
                        var q = MetadataCacheService.Current.IndexInfo.m_oDataSet.Tables[0].AsEnumerable().Where(index => index.Field<int?>("TableKey") == iTableKey);
                        m_oIndexInfo.m_oDataSet.Tables.Add(q.Count() > 0 ? q.CopyToDataTable() : MetadataCacheService.Current.IndexInfo.m_oDataSet.Tables[0].Clone());
                    }
                }
                else
                    rtrnValue = m_oIndexInfo.LoadData(iTableKey);
			}

			return rtrnValue;
        }
		
		/// <summary>
		/// Example: owner OWN and family PF1 give namespace "OWN.PF1" and files based on
		/// PF1_BusObjs, PF1_BusObjsDerived and PF1_ErrorDefns. If any writer fails to open, code
		/// 28004 is returned with the message and no namespaces are created.
		/// </summary>
		private Result InitCumulativeDOMObjects(string sAgencyOwner, string sProdFamily)
		{
			Result rtrnValue = Result.Success;

			string sNameSpace = null;

			// Setup the namespace...			
			sNameSpace = sAgencyOwner + "." + sProdFamily;

			// Set the file names...
            m_sBaseInterfaceFileName = sProdFamily + "_BusObjs";
            m_sDerivedInterfaceFileName = sProdFamily + "_BusObjsDerived";
            m_sErrorFileName = sProdFamily + "_ErrorDefns";

			if (rtrnValue.IsSuccess)
			{
				try
				{
                    // The folder is taken from the base file's path and created if missing, before
                    // any writer opens.
                    string folderPath = new FileInfo(this.GetFileName(sProdFamily, m_sBaseInterfaceFileName)).Directory.FullName;
                    if (!Directory.Exists(folderPath))
                        Directory.CreateDirectory(folderPath);

                    m_oBaseInterface_File = new StreamWriter(new FileStream(this.GetFileName(sProdFamily, m_sBaseInterfaceFileName), FileMode.Create));
                    m_oDerivedInterface_File = new StreamWriter(new FileStream(this.GetFileName(sProdFamily, m_sDerivedInterfaceFileName), FileMode.Create));
					m_oError_File = new StreamWriter(new FileStream(this.GetFileName(sProdFamily, m_sErrorFileName), FileMode.Create));
				}
				catch(Exception e)
				{
					rtrnValue = new Result(28004, ResultSeverity.ERROR_SEVERE, e.Message);
				}
			}

			if (rtrnValue.IsSuccess)
			{
                m_oBaseInterface_Namespace = new CodeNamespace(sNameSpace);
                m_oDerivedInterface_Namespace = new CodeNamespace(sNameSpace);
                m_oErrorDefinitions_Namespace = new CodeNamespace(sNameSpace);
                m_hNameSpaceEnumerations.Clear();
			} 

			if (rtrnValue.IsSuccess && m_oBaseInterface_Namespace == null)
			{
				rtrnValue = new Result(28005, ResultSeverity.ERROR_SEVERE, "Unable to create namespace.");
			}

			return rtrnValue;
		}
		#endregion
	}
}
