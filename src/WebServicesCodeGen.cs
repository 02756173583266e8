using System;
using System.IO;
using System.Text;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography;
using Microsoft.CSharp;
using Microsoft.VisualBasic;
using System.CodeDom;
using System.CodeDom.Compiler;
using Microsoft.Win32;
using System.Xml;
using Welririx.Core;
using Welririx.Core.Attributes;
using Welririx.Core.Security;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Property;

namespace Welririx.MetaData
{
	///
	/// WebService Code Generation
	///
	public class WebServicesCodeGen
	{
		private const Int64 ERR_CouldNotFindXMLCommentFile = 150000000;
		private const Int64 ERR_CouldNotOpenXMLCommentFile = 150000001;
		private const Int64 ERR_CouldNotFindCommentsInXMLCommentFile = 150000002;
		private const Int64 ERR_ObjectTypeNotSpecified = 150000003;
		private const Int64 ERR_CouldNotRetrieveObjectMethods = 150000004;
		private const Int64 ERR_GeneratingBaseCodeFile = 150000005;
		private const Int64 ERR_GeneratingDerivedCodeFile = 150000006;
		private const Int64 ERR_GeneratingASMXCodeFile = 150000007;
		private const Int64 ERR_CreatingLogFile = 150000008;
		private const Int64 ERR_CouldNotFindType = 150000009;
		private const Int64 ERR_CouldNotLoadType = 150000010;
		private const Int64 ERR_CouldNotGenerateCodeMethod = 150000011;
		private const Int64 ERR_NonSerializableParams = 150000012;
		
		private CDBProvider m_oProvider;		// The database provider
		private string m_sDestFilePath = string.Empty;
		private DBCodeGen.CodingType m_eCodetype = DBCodeGen.CodingType.CSharp;
		private StreamWriter m_oStreamWriter;
		private ArrayList m_aMessages;
		private XmlDocument m_commentsDoc;
		
		/// A two dimensional array of messagenames
		///  first demension is the classname
		///  second dimension is the current messagename, new messagename
		private Dictionary<string, Dictionary<string, string>> MessageNames;

		public WebServicesCodeGen(CDBProvider oProvider, DBCodeGen.CodingType eCodetype) : 
		       this(oProvider, eCodetype, null)
		{
			
		}
		
		public WebServicesCodeGen(CDBProvider oProvider, DBCodeGen.CodingType eCodetype, string sDestinationPath)
		{
			m_oProvider = oProvider;
			m_eCodetype = eCodetype;
			m_sDestFilePath = sDestinationPath;
		}
		
		///
		/// GenerateCodeByProductFamily - a public method that will generate code for all property type components
		///
		public Result GenerateCodeByProductFamily(string sName, out int iNumObjectsToGenerate, out int iNumObjectsProcessed, 
        		out int iNumFilesGenerated, out string sAgencyOwner, out ArrayList aReferencedWelririxBusObjs)
        {
        		Result res = Result.Success;
        		Hashtable hBusinessObjects = null;
        		sAgencyOwner = null;
        		aReferencedWelririxBusObjs = new ArrayList(0);
				iNumFilesGenerated = iNumObjectsProcessed = iNumObjectsToGenerate = 0;
				
        		try
        		{
					// validate the file path
					if (res.IsSuccess)
					{
						// The field is passed by ref, so an empty destination is replaced by the
						// configured default. LogFilePath uses the replaced value afterwards.
						res = InitDestinationFilePath(ref m_sDestFilePath);
						LogMessage(res);
					}
					
					// create the stream writer for logging
					if (res.IsSuccess)
					{
						// The log is created once the destination is known: it goes into that folder.
						res = CreateStreamWriter();
						LogMessage(res);
					}
					
					// get a list of objects to generate
					if (res.IsSuccess)
					{
						LogMessage(string.Format("**********Creating Web Services for Product Family '{0}'**********", sName)); 
						res = GetObjectsToGenerate(sName, out hBusinessObjects, ref sAgencyOwner, ref aReferencedWelririxBusObjs);
						LogMessage(res);
					}
					
					// load the message names file
					if (res.IsSuccess)
					{
						// The map must be loaded before any GetCodeMemberMethod call, because
						// TranslateMessageName reads MessageNames directly.
						MessageNames = LoadMessageNamesList();
					}
					
					if (res.IsSuccess)
					{
						// The collection is a Hashtable, so objects are processed in no defined
						// order.
						iNumObjectsToGenerate = hBusinessObjects.Count;
						
						foreach (DictionaryEntry deBusinessObject in hBusinessObjects)
						{
							Type tBusinessObject = null;
							string sBusinessObject = (string)deBusinessObject.Key;
													
							// if we found the file, the load from type is successful..
							res = GetType(sBusinessObject, out tBusinessObject);
							
							if (res.IsSuccess && tBusinessObject != null)
							{
								if (IsAddress(tBusinessObject))
								{
									// this is a workaround for creating a web services for address properties
									res = GetType(GetGenericTypeName(tBusinessObject), out tBusinessObject);
								}
								if (res.IsSuccess && tBusinessObject != null)
								{
									// now determine where we are going to put the files
									string sBusinessObjWebServiceOutputPath = m_sDestFilePath;
									string sProductFamily = (string)deBusinessObject.Value;
									
									// The product family name becomes nested folders: family
									// "Fam.Sub" writes to <dest>\Fam\Sub.
									sBusinessObjWebServiceOutputPath = sBusinessObjWebServiceOutputPath + "\\" +  sProductFamily.Replace(".", "\\");
									LogMessage(string.Format("***** Class '{0}': Processing - Sending files to {1} *****", sBusinessObject, sBusinessObjWebServiceOutputPath));
									
									// generate base code file
									res = GenerateBaseCodeFile(tBusinessObject, sBusinessObjWebServiceOutputPath, sAgencyOwner);
									LogMessage(res);
									if (res.IsSuccess)
									{
										iNumFilesGenerated = iNumFilesGenerated + 1;
									}
									
									// generate derived code file
									res = GenerateDerivedCodeFile(tBusinessObject.FullName, tBusinessObject.Name, tBusinessObject.Name + "Base", 
										tBusinessObject.Namespace + ".WebServices", sBusinessObjWebServiceOutputPath, tBusinessObject);
									LogMessage(res);
									if (res.IsSuccess)
									{
										iNumFilesGenerated = iNumFilesGenerated + 1;
									}
									
									// generate asmx file
									res = GenerateASMXFile(tBusinessObject.FullName, tBusinessObject.Namespace + ".WebServices", 
										tBusinessObject.FullName + GetFileExtension(), tBusinessObject.Namespace + ".WebServices." + tBusinessObject.Name, sBusinessObjWebServiceOutputPath);
				
									LogMessage(res);
									
									// are there any child objects for this object?
									if (res.IsSuccess)
									{
										Type tBusinessObjCollection = null;
										// A "<FullName>Collection" type, when present, gets its
										// own .asmx file alongside the object's file.
										Result resGetType = GetType(tBusinessObject.FullName + "Collection", out tBusinessObjCollection);
										if (resGetType.IsSuccess && tBusinessObjCollection != null)
										{
											res = GenerateASMXFile(tBusinessObject.FullName + "Collection", tBusinessObject.Namespace + ".WebServices", 
												tBusinessObject.FullName + GetFileExtension(), tBusinessObject.Namespace + ".WebServices." + tBusinessObject.Name + "Collection", sBusinessObjWebServiceOutputPath);
											LogMessage(res);										
										}
									}
									
									// The third file is counted only when both .asmx writes, where
									// a collection exists, succeeded.
									if (res.IsSuccess)
									{
										iNumFilesGenerated = iNumFilesGenerated + 1;
									}
									
									// if we've made it this far, the object was processed successfully
									if (res.IsSuccess)
									{
										iNumObjectsProcessed = iNumObjectsProcessed + 1;
									}
								}
							}
							else
							{
								LogMessage("!! Web Service not generated !! " + res.Description); 
								LogMessage(res);
							}
							
						} // end for loop
						
						// This summary replaces res, so the returned value and the save gate below
						// reflect this result rather than the last object's outcome.
						res = new Result(this, ERR_CouldNotRetrieveObjectMethods, ResultSeverity.None,
								string.Format("Successfully generated {0} out of {1} objects", iNumObjectsProcessed, iNumObjectsToGenerate));
					}
					
					if (res.IsSuccess)
					{
						// The message-name map is saved only after all objects are processed, so
						// names assigned during this run are persisted together.
						SaveMessageNamesList();
					}
					
					LogMessage(string.Format("**********Number of objects to generate: {0}**********", iNumObjectsToGenerate.ToString()));
					LogMessage(string.Format("**********Number of objects processed: {0}**********", iNumObjectsProcessed.ToString()));
					LogMessage(string.Format("**********Number of files generated: {0}**********", iNumFilesGenerated.ToString()));
				}
				finally
				{
				    // The log writer is closed even if generation throws, so the log file is not
				    // left open.
				    CloseStreamWriter();
				}
					
				return res;
		}
		
		///
		/// LogFilePath - returns the path of the log file
		///
		public string LogFilePath
		{
			get
			{
				return Path.Combine(m_sDestFilePath, "WebServiceCodeGen_Log.txt");
			}
		}
		
		///
		/// GetObjectsToGenerate - returns a Hashtable of objects that will be generated
		///
		internal Result GetObjectsToGenerate(string sName, out Hashtable hObjectsToGenerate, ref string sAgencyOwner, ref ArrayList aReferencedWelririxBusObjs)
		{
			Result res = Result.Success;
			hObjectsToGenerate = new Hashtable();
			
			DataSet dsResults;
			res = StaticHelpers.ExecuteAQuery(@"SELECT TBL.TABLEKEY, PF.OWNER+'.'+PF.[NAME]+'.'+TBL.COMMONID, PF.[NAME], PF.OWNER " + 
													@"FROM METADATA.PRODUCTFAMILY PF, METADATA.DBTABLE TBL " + 
													@"WHERE PF.PRODFAMILYKEY = TBL.PRODFAMILYKEY AND " +
													@"TBL.STATUS IN(1,3) AND " +
													@"PF.[NAME] LIKE '" + (sName ?? string.Empty).Replace("'", "''") + "'",
													m_oProvider, out dsResults);
													
			if (res.IsSuccess)
			{
				DataTable dt = dsResults.Tables[0];
				if (dt.Rows.Count > 0)
				{
					// The owner is taken from the first row only; all rows are assumed to share
					// it.
					sAgencyOwner = dt.Rows[0]["OWNER"].ToString();
					foreach (DataRow dr in dt.Rows)
					{           			
						// The key is OWNER.NAME.COMMONID and is used as a type name; the value is
						// the family name used for the output folder. A repeated key makes
						// Hashtable.Add throw.
						hObjectsToGenerate.Add(dr[1].ToString(), dr[2].ToString());
					}
				}		
			}
			
			foreach (DictionaryEntry entry in hObjectsToGenerate)
			{
			    aReferencedWelririxBusObjs.Add(entry.Key);
			}
					
			return res;
		}

		///
		/// InitDestinationFilePath - internal method to initialize the destination file
		///
		private Result InitDestinationFilePath(ref string sPath)
		{
			Result res = Result.Success;
			
			// we need to validate/or create a physical path to begin
			sPath = (sPath == null || sPath.Trim() == string.Empty) ? Welririx.Core.AgencyUtils.AgencyConfig.PhysicalGeneratedFilesPath : sPath;
			
			// see if the directory exists
			try
			{
				if (!Directory.Exists(sPath))
				{
					// CreateDirectory also creates any missing parent folders.
					Directory.CreateDirectory(sPath);
				}
			}
			catch (Exception ex)
			{
				res = new Result(28004, ResultSeverity.FatalError, "Unable to access " + sPath, ex);
			}
					
			return res;
		}
		
		///
		/// GetFileExtension - internal method to initialize the file extension field
		///
		private string GetFileExtension()
		{
			string sFileExtension = string.Empty;
			
			// An unknown coding type gives an empty extension. GetProvider returns null for the
			// same case.
			switch (m_eCodetype)
			{
				case DBCodeGen.CodingType.CSharp:
					sFileExtension = ".asmx.cs";
					break;
				case DBCodeGen.CodingType.VB:
					sFileExtension = ".asmx.vb";
					break;
			}
			
			return sFileExtension;
		}
				
		///
		/// GetProvider - internal method to initialize the CodeDomProvider object based in the coding language type
		///
		private CodeDomProvider GetProvider()
		{
			CodeDomProvider oProvider = null;
			
			switch (m_eCodetype)
			{
				case DBCodeGen.CodingType.CSharp:
					oProvider = new CSharpCodeProvider();
					break;
				case DBCodeGen.CodingType.VB:
					oProvider = new VBCodeProvider();
					break;
			}
			
			return oProvider;
		}

		///
		/// GenerateBaseCodeFile - internal method to generate the base web services code file
		///
		private Result GenerateBaseCodeFile(Type tObject, string sDestinationPath, string sAgencyOwner)
		{
			Result res = Result.Success;
			StreamWriter oStreamWriter = null;
			Stream oStream = null;
			
			try
			{
				if (tObject != null)
				{
					res = InitDestinationFilePath(ref sDestinationPath);
					if (res.IsSuccess)
					{	
						string sOutFile = string.Empty;	
						try
						{
							// open the output file for writing
							sOutFile = string.Format(@"{0}\{1}{2}", sDestinationPath, tObject.FullName + "Base", GetFileExtension());
							// FileMode.Create overwrites an existing file from an earlier run.
							oStream = File.Open(sOutFile, FileMode.Create);
							oStreamWriter = new StreamWriter(oStream);
						}
						catch (Exception ex)
						{
							res = 
								new Result(this, ERR_CouldNotGenerateCodeMethod, ResultSeverity.FatalError,
									string.Format("Error creating base code file for object '{0}' at '{1}'", tObject.FullName, sOutFile), ex);
						}
						
						if (res.IsSuccess)
						{
							CodeDomProvider oProvider = GetProvider();
							ICodeGenerator oCodeGenerator = oProvider.CreateGenerator(oStreamWriter);
							CodeGeneratorOptions oCGO = new CodeGeneratorOptions();
							
							// create a namespace to add the members to
							CodeNamespace oNamespace = GetNamespace(tObject.Namespace + ".WebServices");
							
							// create the default using/imports statement for the file
							CodeNamespaceImport[] cnsiImports = GetDefaultImports();
							oNamespace.Imports.AddRange(cnsiImports);
							
							// create the defaule class definition inside the namespace
							res = GenerateClass(tObject.Name + "Base", tObject, ref oNamespace, sAgencyOwner);
							LogMessage(res);
							
							// Check to see if this object has a  child object a.k.a 'Collection' class
							if (res.IsSuccess)
							{
								Type tBusinessObjCollection;
								Result resGetType = GetType(tObject.FullName + "Collection", out tBusinessObjCollection);
								if (resGetType.IsSuccess && tBusinessObjCollection != null)
								{
									// The collection class is written into the same namespace and
									// file as the object's base class.
									res = GenerateClass(tBusinessObjCollection.Name + "Base", tBusinessObjCollection, ref oNamespace, sAgencyOwner);
									LogMessage(res);
								}
							}
							
							// now genenerate the code and send it to external output file
							oCodeGenerator.GenerateCodeFromNamespace(oNamespace, oStreamWriter, oCGO);
						}
					} // *** End InitDestinationFilePath
				} // *** end tObject != null	
			}  // *** end try		
			catch(Exception ex)
			{
				res = 
					new Result(this, ERR_GeneratingBaseCodeFile, ResultSeverity.FatalError, 
						string.Format("Unknown error generating web services base code for object '{0}'", tObject.ToString()), ex);
				
				LogMessage(res);
			}
			finally
			{
				// Flushing before Close makes sure buffered generated text reaches the file.
				if (oStreamWriter!=null)
				{
					oStreamWriter.Flush();
					oStreamWriter.Close();
				}
			}
			return res;
		}
		
		public static bool IsAddress(Type tObject)
		{
		    // Both Address and AddressCollection types count, but only in namespaces starting with
		    // Welririx.Property.
		    return (tObject.Name.EndsWith("Address") || tObject.Name.EndsWith("AddressCollection")) && tObject.Namespace.StartsWith("Welririx.Property");
		}
		
		public static string GetGenericTypeName(Type tObject)
		{
            // This drops the first two characters of the type name and prefixes "Generic" in the
            // same namespace.
            return tObject.Namespace + ".Generic" + tObject.Name.Substring(2);
		}
		
		///
		/// GenerateClass - internal method to generate the class definition for the object (excluding methods) specified
		///
		private Result GenerateClass(string className, Type tObject, ref CodeNamespace oNamespace, string sAgencyOwner)
		{
			// create the class type declaration
			Result res = Result.Success;
			CodeTypeDeclaration oTypeDeclaration = null;
			res = GetCodeTypeDeclaration(className, "WebServiceBase", tObject, out oTypeDeclaration);
			
			if (res.IsSuccess)
			{
				oNamespace.Types.Add(oTypeDeclaration);
			}
			
			// get the list of methods for the object specified, passed in by reference
			MethodInfo[] miObject = null;
			CodeMemberMethod oCMM = null;
			// The flags mean: require a Result return, declared methods only, and drop methods
			// with non-serializable references.
			res = GetObjectMethodsToGenerate(tObject, true, true, false, out miObject);
			LogMessage(res);
			
			if (res.IsSuccess && miObject != null)
			{
				int iResultMethods = 0;
				foreach (MethodInfo miMethod in miObject)
				{
					// '+=' combines each method's result with the running one. A failure stays in
					// res, so the IsSuccess check on every later method sees that combined value.
					res += GetCodeMemberMethod(miMethod, tObject, out oCMM);
					LogMessage(res);
					
					if (res.IsSuccess)
					{
						oTypeDeclaration.Members.Add(oCMM);
						iResultMethods += 1;
					}
				}	
				string sresMeth = iResultMethods > 0 ? "Successfully generated {1} out of {2} methods for object '{0}'" : "No methods generated for object '{0}'";
				// The combined result is replaced with a Warning summary before the built-in
				// Load/Update generation below is gated on res.IsSuccess.
				res = new Result(this, 0, ResultSeverity.Warning, string.Format(sresMeth, tObject.FullName, iResultMethods, miObject.Length));
				LogMessage(res);					
			}
			
			// GenericAddress is excluded from the standard Load/Update members, even though it is
			// a Component.
			if (tObject.IsSubclassOf(typeof(Component)) && tObject.FullName != "Welririx.Property.GenericAddress")
			{
                if (IsACollection(tObject))
				{
				    if (res.IsSuccess)
				    {
                        // A built-in wrapper is added only if the type does not itself declare a
                        // public parameterless instance method with that name. Otherwise two
                        // members with the same signature would be emitted.
                        if (!MethodExists(tObject, "Load"))
                        {
				            res = GetLoadMethod(tObject, out oCMM, "Load", "Loads the first record found with the values currently in the dataset", LoadType.Normal);
				            if (res.IsSuccess)
				            {
					            oTypeDeclaration.Members.Add(oCMM);
				            }
                        }
				        
                        if (!MethodExists(tObject, "Update"))
                        {
				            res = GetRecordModMethod(tObject, out oCMM, "Update", "Updates only fields that have been modified in this record");
				            if (res.IsSuccess)
				            {
					            oTypeDeclaration.Members.Add(oCMM);
				            }
                        }
				        
				        // collection methods
				        res = GetLoadMethod(tObject, out oCMM, "Load", "Searches for records that meet the search criteria", LoadType.SearchOptions);
				        if (res.IsSuccess)
				        {
					        oTypeDeclaration.Members.Add(oCMM);
				        }
				        res = GetLoadMethod(tObject, out oCMM, "Load", "Searches for records that meet the search criteria and by defined order", LoadType.OrderByOptions);
				        if (res.IsSuccess)
				        {
					        oTypeDeclaration.Members.Add(oCMM);
				        }
				        res = GetLoadMethod(tObject, out oCMM, "Load", "Searches for records that meet the search criteria and by defined order with specified maximum records to retrun.", LoadType.MaxRecords);
				        if (res.IsSuccess)
				        {
					        oTypeDeclaration.Members.Add(oCMM);
				        }
				        
				        // load slim methods
				        res = GetLoadSlimMethod(tObject, out oCMM, "LoadSlim", "Loads a list of components that meet the criteria and only returns the columns specified", LoadType.Normal);
				        if (res.IsSuccess)
				        {
					        oTypeDeclaration.Members.Add(oCMM);
				        }
				        res = GetLoadSlimMethod(tObject, out oCMM, "LoadSlim", "Loads a list of components that meet the criteria and only returns the columns specified and the Max Number of Records", LoadType.MaxRecords);
				        if (res.IsSuccess)
				        {
					        oTypeDeclaration.Members.Add(oCMM);
				        }
				        res = GetLoadSlimMethod(tObject, out oCMM, "LoadSlim", "Loads a list of components that meet the criteria then sorts the records with the specified Max Number of Records. Specify 0 max records for all.", LoadType.OrderByOptions);
				        if (res.IsSuccess)
				        {
					        oTypeDeclaration.Members.Add(oCMM);
				        }
				    }
				}
				else
				{
				    // a LoadByID/LoadByKey is only generated when the object doesn't already declare one
				    if (res.IsSuccess)
				    {
                        if (!MethodExists(tObject, "LoadByID"))
                        {
				            res = GetLoadMethod(tObject, out oCMM, "LoadByID", "Loads a complete record by filtering on ID field values", LoadType.Normal);
				            if (res.IsSuccess)
				            {
					            oTypeDeclaration.Members.Add(oCMM);
				            }
				        }
				        
				        // The OutProperties variant is emitted unconditionally. It adds properties
				        // and genericComponents parameters, so its signature differs from the
				        // parameterless LoadByID.
				        res = GetLoadMethod(tObject, out oCMM, "LoadByID", "Loads a complete record by filtering on ID field values and returns the properties specified in properties", LoadType.OutProperties);
				        if (res.IsSuccess)
				        {
					        oTypeDeclaration.Members.Add(oCMM);
				        }
				    }
				    
				    if (res.IsSuccess)
				    {
                        if (!MethodExists(tObject, "LoadByKey"))
                        {
				            res = GetLoadMethod(tObject, out oCMM, "LoadByKey", "Loads a complete record by filtering on key field values", LoadType.Normal);
				            if (res.IsSuccess)
				            {
					            oTypeDeclaration.Members.Add(oCMM);
				            }
				        }
				        
				        res = GetLoadMethod(tObject, out oCMM, "LoadByKey", "Loads a complete record by filtering on ID field values and returns the properties specified in properties", LoadType.OutProperties);
				        if (res.IsSuccess)
				        {
					        oTypeDeclaration.Members.Add(oCMM);
				        }
					}
				}
			}
			
			return res;
		}
		
		private static bool MethodExists(Type type, string methodName)
		{
		    // DeclaredOnly together with an empty Type array limits the match to parameterless
		    // methods declared directly on this type, not inherited ones.
		    return type.GetMethod(methodName, BindingFlags.Instance|BindingFlags.Public|BindingFlags.DeclaredOnly, null, new Type[0], null) != null;
		}

		///
		/// IsACollection - returns true if the object has a base type in the object heirarchy of type 'IComponentCollection'.
		///
		private bool IsACollection(Type tObject)
		{
			bool bRetVal = false;
			if (tObject != null)
			{
				if (typeof(IComponentCollection).IsAssignableFrom(tObject))
				{
					bRetVal = true;
				}
				// check to see if the base type is also a collecton? other objects might derive from a collection class
				if (tObject.BaseType != null && !bRetVal) // no need to drill down if we already found it?
				{
					// The check recurses up BaseType until the interface is found or the chain
					// ends at null.
					if (this.IsACollection(tObject.BaseType))
					{
						bRetVal = true;
					}
				} // end if
			} // end if
			
			return bRetVal;
		}
		
		///
		/// GenerateDerivedCodeFile - internal method to create the derived object code file from the base class and assign it to a web methods attribute object
		///
		private Result GenerateDerivedCodeFile(string sFileName, 
											string sClassName, 
											string sBaseClassName, 
											string sNamespace,											
											string sDestinationPath,
											Type tObject)
		{
			Result res = Result.Success;
			StreamWriter oStreamWriter = null;
			Stream oStream = null;
			
			try
			{
				res = InitDestinationFilePath(ref sDestinationPath);
				if (res.IsSuccess)
				{
					// The derived file is named after the full type name plus the language
					// extension, for example "A.B.Person.asmx.cs".
					oStream = File.Open(string.Format(@"{0}\{1}{2}", sDestinationPath, sFileName, GetFileExtension()), FileMode.Create);
					oStreamWriter = new StreamWriter(oStream);
					
					CodeDomProvider oProvider = GetProvider();
					ICodeGenerator oCodeGenerator = oProvider.CreateGenerator(oStreamWriter);
					CodeGeneratorOptions oCGO = new CodeGeneratorOptions();
					
					// create a namespace to add the members to
					CodeNamespace oNamespace = GetNamespace(sNamespace);
					
					// create the default using/imports statement for the file
					CodeNamespaceImport[] cnsiImports = GetDefaultImports();
					oNamespace.Imports.AddRange(cnsiImports);
					
					CodeTypeDeclaration oTypeDeclaration = null;
					res = GetCodeTypeDeclaration(sClassName, sBaseClassName, tObject, out oTypeDeclaration);
					LogMessage(res);

					if (res.IsSuccess)
					{
						oNamespace.Types.Add(oTypeDeclaration);
						
						// check for a collection
						Type tBusinessObjCollection = null;
						Result resGetType = GetType(tObject.FullName + "Collection", out tBusinessObjCollection);
						if (resGetType.IsSuccess && tBusinessObjCollection != null)
						{
							res = GetCodeTypeDeclaration(sClassName + "Collection", 
								sBaseClassName.Insert(sBaseClassName.Length-4, "Collection") , 
								tBusinessObjCollection, 
								out oTypeDeclaration);
						
							if (res.IsSuccess)
							{
								oNamespace.Types.Add(oTypeDeclaration);
							} // *** end if success
							
							LogMessage(res);

						} // *** result is success
					}
					
					// now genenerate the code and send it to external output file
					if (res.IsSuccess)
					{
						// Output is written only if all declarations succeeded, unlike the base
						// file.
						oCodeGenerator.GenerateCodeFromNamespace(oNamespace, oStreamWriter, oCGO);
					}
					
				}
			}  // *** end try		
			catch(Exception ex)
			{
				res = 
					new Result(this, ERR_GeneratingDerivedCodeFile, ResultSeverity.FatalError, 
						string.Format("Error web services derived code for object '{0}'", sClassName), ex);
			}
			finally
			{
				if (oStreamWriter!=null)
				{
					oStreamWriter.Flush();
					oStreamWriter.Close();
				}
			}
			return res;
		}
		
		
		///
		/// GenerateASMXFile - method to generate code in the asmx 'part' of code behind
		///
		private Result GenerateASMXFile(string sFileName,
									string sAssemblyName,
									string sCodeBehindFileName,
									string sClassName,
									string sDestinationPath)
		{
			Result res = Result.Success;
			StreamWriter oStreamWriter = null;
			Stream oStream = null;
			
			try
			{
				res = InitDestinationFilePath(ref sDestinationPath);
				if (res.IsSuccess)		
				{
					// create a file write stream
					oStream = File.Open(string.Format(@"{0}\{1}{2}", sDestinationPath, sFileName, ".asmx"), FileMode.Create);
					oStreamWriter = new StreamWriter(oStream);
					// stream the data out of the buffer
					oStreamWriter.WriteLine(
						string.Format("<%@ WebService Language='{0}' Codebehind='{1}' Class='{2}' %>", 
							this.m_eCodetype == DBCodeGen.CodingType.VB ? "vb" : "c#",
							sCodeBehindFileName, 
							sClassName)
						);
				}
			}
			catch(Exception ex)
			{
				res = 
					new Result(this, ERR_GeneratingASMXCodeFile, ResultSeverity.FatalError, 
						string.Format("Error web services asmx file for object '{0}'", sClassName), ex );
			}
			finally
			{
				if (oStreamWriter!=null)
				{
					oStreamWriter.Flush();
					oStreamWriter.Close();
				}
			}
			return res;
		}
		
		
		///
		/// GetDefaultImports - internal method to retrieve the default using/namespace imports for the generated .cs/.vb file
		///
		internal static CodeNamespaceImport[] GetDefaultImports()
		{
			CodeNamespaceImport[] cnsiImports = 
			{
				new CodeNamespaceImport("System"),
				new CodeNamespaceImport("System.Data"),
				new CodeNamespaceImport("System.Collections"),
				new CodeNamespaceImport("System.Diagnostics"),
				new CodeNamespaceImport("System.Web"),
				new CodeNamespaceImport("System.Web.Services"),
				new CodeNamespaceImport("Welririx.Core"),
				new CodeNamespaceImport("Welririx.Core.Data"),
				new CodeNamespaceImport("Welririx.Core.WebServiceUtilities"),
				new CodeNamespaceImport("Welririx.Resources")
			};
			
			return cnsiImports;
		}
		
		///
		/// GetNamespace - internal method to create a default namespace
		///
		internal CodeNamespace GetNamespace(string sNamespace)
		{
			CodeNamespace oNamespace = new CodeNamespace(sNamespace);
			return oNamespace;
		}
		
		///
		/// GetCodeTypeDeclaration - internal method to create a default code type declaration
		///
		internal Result GetCodeTypeDeclaration(string sClassName, string sBaseClass, Type tObject, out CodeTypeDeclaration oCTD)
		{
			Result res = Result.Success;
			string sDescription = string.Empty;
			
			// get the declaration for the class, and pass back the comments of the object for use in other methods
			oCTD = new CodeTypeDeclaration();
			oCTD.Name = sClassName;
			oCTD.IsClass = true;
			oCTD.TypeAttributes = TypeAttributes.Public;
			
			CodeCommentStatementCollection oCSC = null;
			// Doc comments are looked up under "T:<FullName>Base", so the object's Base class
			// supplies the description.
			res = GetDocComments(tObject, "T:" + tObject.FullName + "Base", out oCSC, out sDescription);
			if (res.IsSuccess)
			{
				oCTD.Comments.AddRange(oCSC);
				
				// for descendant classes - add a base class
				if (sBaseClass != null && sBaseClass.Trim() != string.Empty)
				{
				    oCTD.BaseTypes.Add(new CodeTypeReference(sBaseClass));
				}
			}
			
			// add a web service attribute, set the namepsace to always use the default
			oCTD.CustomAttributes.Add(
				new CodeAttributeDeclaration("WebService",
					new CodeAttributeArgument[] {
					    new CodeAttributeArgument("Namespace", new CodePropertyReferenceExpression(new CodeTypeReferenceExpression("WebServiceBase"), "WelririxNamespace")),
						new CodeAttributeArgument("Description", new CodePrimitiveExpression(sDescription))}));

			return res;
		}
		
		///
		/// GetCustomAttributes - an internal method to generate custom attributes
		///
		internal CodeAttributeDeclarationCollection GetCustomAttributes(string sAttributeDescription, string sMessageName)
		{
			CodeAttributeDeclarationCollection caDeclarationCollection = new CodeAttributeDeclarationCollection();
			
			// create the default web method attribute
			CodeAttributeDeclaration codeAttributeDeclaration = new CodeAttributeDeclaration("WebMethod");
			
			if (sAttributeDescription != null && sAttributeDescription.Trim() != string.Empty)
			{
				codeAttributeDeclaration.Arguments.Add(new CodeAttributeArgument("Description", new CodePrimitiveExpression(sAttributeDescription)));
			}
			
			// MessageName is always set, because the SOAP layer needs distinct names for
			// overloaded web methods.
			codeAttributeDeclaration.Arguments.Add(new CodeAttributeArgument("MessageName", new CodePrimitiveExpression(sMessageName)));
			
			caDeclarationCollection.Add(codeAttributeDeclaration);
			
			return caDeclarationCollection;
		}
				
		///
		/// GetCodeMemberMethod - internal method to generate the class member method for the object's codebehind file
		///
		internal Result GetCodeMemberMethod(MethodInfo oMI, Type tObject, out CodeMemberMethod oCMM)
		{
			Result res = Result.Success;
			oCMM = new CodeMemberMethod();
			
			try
			{
				// set the method name
				oCMM.Name = oMI.Name;
				
				// create the default input parameters
				CodeParameterDeclarationExpressionCollection cpdeCol = new CodeParameterDeclarationExpressionCollection();
				
				// bits and pieces of implementation - comments, attributes, etc..
				CodeCommentStatementCollection oCSC = null;
				res = GetDocComments(tObject, oMI, out oCSC);
				if (res.IsSuccess)
				{
					oCMM.Comments.AddRange(oCSC);
				}
				// ***********************************
				// insert the object as the 1st parameter
				// create the ticket parameter
				cpdeCol.Add(new CodeParameterDeclarationExpression(typeof(string), "ticket"));
				
				// coerce paramater type into a generic component if we are passing in a type that must be modified in this file
				CodeParameterDeclarationExpression pToInsert = new CodeParameterDeclarationExpression(tObject, "oBusinessObject");
				pToInsert.Direction = FieldDirection.Ref;		
				cpdeCol.Add(pToInsert);
				
				// insert the parameters of the method
				cpdeCol.AddRange(GetCodeParameterDeclarationStatement(oMI));
				oCMM.Parameters.AddRange(cpdeCol);
				// ***********************************
				// set the member attribute
				oCMM.Attributes = MemberAttributes.Public;
				
				// add the default web service attributes
				string sAttributeDescription = "";
				if (oCSC != null && oCSC.Count > 0)
				{
					foreach (CodeCommentStatement oCCS in oCSC)
					{
						// Comment lines are joined with no separator to form the WebMethod
						// Description.
						sAttributeDescription += oCCS.Comment.Text;
					}
				}
				string sTransName = GetUniqueMessageName(oMI);
				// The returned short name is not used here; the call registers a translation in
				// MessageNames. The attribute uses the full hashed name.
				TranslateMessageName(sTransName, oMI.ReflectedType.FullName);
				oCMM.CustomAttributes = GetCustomAttributes(sAttributeDescription, tObject.FullName + "_" + sTransName);
				
				// set the return type to always be a WebServiceResult
				CodeTypeReference cTRef = new CodeTypeReference("WebServiceResult");
				
				// set the return type
				oCMM.ReturnType = cTRef;
								
				// add the method body to call the base class
				oCMM.Statements.AddRange(this.GenerateWebServiceMethodStatement(oMI, tObject));
			}  //  *** end try
			catch(Exception ex)
			{
				res = 
					new Result(this, ERR_CouldNotGenerateCodeMethod, ResultSeverity.Warning, 
						string.Format("Unexpected error generating method for method name '{0}'", oMI.Name), ex);
			} // *** end catch
			return res;
		} // *** end GetCodeMember
		
		internal string GetUniqueMessageName(MethodInfo oMI)
		{
			StringBuilder parameterString = new StringBuilder();
			
			foreach (ParameterInfo parameter in oMI.GetParameters())
			{
				// The key is built from each parameter's name, direction and type, so overloads
				// with different signatures hash to different suffixes. Renaming a parameter
				// changes the suffix too.
				parameterString.Append(parameter.Name);
				parameterString.Append(parameter.IsIn ? "In" : "Out");
				parameterString.Append(parameter.ParameterType.ToString());
			}
			
			UnicodeEncoding encoding = new UnicodeEncoding();
			byte[] bytes = encoding.GetBytes(parameterString.ToString());
			MD5CryptoServiceProvider cryptographyProvider = new MD5CryptoServiceProvider();
			byte[] resultHash = cryptographyProvider.ComputeHash(bytes);
			// A 16-byte MD5 hash gives 24 Base64 characters ending in "==". Replacing '=', '+' and
			// '/' with letters leaves only letters and digits, so the suffix can sit inside a
			// message name.
			string resultHashString = Convert.ToBase64String(resultHash).Replace('=','A').Replace('+','B').Replace('/','C');
			// The result has the form "<MethodName>_<hash>". TranslateMessageName relies on the
			// first '_' to recover the prefix.
			return oMI.Name + "_" + resultHashString;
		}
		
		internal string TranslateMessageName(string MessageName, string ClassName)
		{
			string translatedName = MessageName;
			Dictionary<string, string> NamesForMethodsInClass = new Dictionary<string, string>();
			
			// Names are scoped per reflected class, so the same short name may appear in different
			// classes.
			if (MessageNames.ContainsKey(ClassName))
				NamesForMethodsInClass = MessageNames[ClassName];
			else
				MessageNames.Add(ClassName, new Dictionary<string, string>());
				
			
			// An existing mapping wins, which keeps published message names stable across
			// regenerations.
			if (NamesForMethodsInClass.ContainsKey(MessageName))
			{
				translatedName = NamesForMethodsInClass[MessageName];
			}
			else
			{
				string newNamePrefix = "";
				// The prefix runs up to the first underscore in the key. For "Save_xyz" it is
				// "Save"; for a property accessor such as "get_Name_xyz" it is only "get".
				newNamePrefix = translatedName.Substring(0, MessageName.IndexOf("_"));
				string newName = "";
				int count = 1;
				bool written = false;
				// The first free candidate is the bare prefix, then prefix2, prefix3 and so on.
				// Two overloads of Save therefore become "Save" and "Save2" within one class.
				while(!written)
				{
					if (count == 1)
						newName = newNamePrefix;
					else
						newName = newNamePrefix + count.ToString();
					
					if(!NamesForMethodsInClass.ContainsValue(newName))
					{
						written = true;
						translatedName = newName;
						// A new mapping is added to the shared dictionary, so SaveMessageNamesList
						// persists it and later runs reuse the same short name.
						MessageNames[ClassName].Add(MessageName, translatedName);
					}
					count++;
				}
			}
			
			return translatedName;
		}
		
		internal Dictionary<string, Dictionary<string, string>> LoadMessageNamesList()
		{
			Dictionary<string, Dictionary<string, string>> namesList = new Dictionary<string, Dictionary<string, string>>();
			// The translation file sits two directories above the executing assembly's folder. For
			// example, with the assembly in C:\a\b\bin the file is
			// C:\a\MessageNameTranslation.config. SaveMessageNamesList must use the same path.
			string path = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
			path = System.IO.Directory.GetParent(path).Parent.FullName;
			path = System.IO.Path.Combine(path, "MessageNameTranslation.config");
			
			if (System.IO.File.Exists(path))
			{
				XmlDocument messageFile = new XmlDocument();
				// With no resolver, the load does not fetch external DTDs or entities.
				messageFile.XmlResolver = null;
				messageFile.Load(path);
				
				if (messageFile != null)
				{
					Dictionary<string, string> methods;
					foreach (XmlNode classNode in messageFile.SelectNodes("//Class"))
					{
						methods = new Dictionary<string, string>();
						foreach (XmlNode methodNode in classNode.ChildNodes)
						{
							// Each child of a Class node must carry ID and Name attributes. A
							// repeated ID throws from Dictionary.Add.
							methods.Add(methodNode.Attributes["ID"].Value, methodNode.Attributes["Name"].Value);
						}
						
						namesList.Add(classNode.Attributes["ID"].Value, methods);
					}
				}
			}
			else
			{
				// When the file is missing, the run starts with an empty map and every message
				// name is assigned fresh.
				this.LogMessage("Could not find file: MessageNameTranslation.config");
			}
			
			return namesList;
		}
		
		internal void SaveMessageNamesList()
		{
			string path = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
			path = System.IO.Directory.GetParent(path).Parent.FullName;
			path = System.IO.Path.Combine(path, "MessageNameTranslation.config");
			
			if (!System.IO.File.Exists(path))
			{
				// This creates an empty file so the path exists; the whole file is then rewritten
				// by Save below.
				System.IO.File.Create(path).Close();
			}
			XmlDocument modifiedFile = new XmlDocument();
			XmlDeclaration dec = modifiedFile.CreateXmlDeclaration("1.0", "utf-8", null);
			XmlElement messageNames = modifiedFile.CreateElement("MessageNames");
			modifiedFile.InsertBefore(dec, modifiedFile.DocumentElement);
			modifiedFile.AppendChild(messageNames);
			
			foreach (KeyValuePair<string, Dictionary<string, string>> className in this.MessageNames)
			{
				XmlElement newClass = modifiedFile.CreateElement("Class");
				newClass.SetAttribute("ID", className.Key);
				// PrependChild puts each class before the previous ones, so classes appear in the
				// file in reverse enumeration order. Loading does not depend on that order.
				modifiedFile.DocumentElement.PrependChild(newClass);
				
				foreach (KeyValuePair<string, string> methodName in className.Value)
				{
					XmlElement newMethod = modifiedFile.CreateElement("MessageName");
					newMethod.SetAttribute("ID", methodName.Key);
					newMethod.SetAttribute("Name", methodName.Value);
					newClass.AppendChild(newMethod);
				}
			}
			modifiedFile.Save(path);
		}
		
		///
		/// GetParameterName - internal method to generate a valid parameter name that does not conflict with an internal class variable usage
		///
		internal string GetParameterName(ParameterInfo oPInfo, bool changeForGeneric)
		{
			// A wrapped parameter named "ticket" (in any case) is renamed so it does not clash
			// with the generated ticket parameter.
			string variableName = string.Compare("ticket", oPInfo.Name, true)== 0 ? "ticket_param" : oPInfo.Name;
			if (changeForGeneric)
			{
				if (TypeChangeRequired(oPInfo.ParameterType))
				{
				    // Parameters whose type is replaced by a generic wrapper get a "Generic"
				    // suffix. The original-typed local then keeps the plain name.
				    variableName = variableName + "Generic";
				}
			}
			return variableName;
		} // *** end GetParameterName
		internal string GetParameterName(ParameterInfo oPInfo)
		{
			return GetParameterName(oPInfo, false);
		}
		
		internal CodeExpression GetLoggingStatement(Type tObject, string methodName)
		{
			CodeSnippetExpression userLog = new CodeSnippetExpression(
				string.Format("CurrentUser.UserName + \" Entered WebMethod {0}.{1}\"", tObject.Name, methodName));
			
			CodeMethodInvokeExpression loggingInvokeExpression = new CodeMethodInvokeExpression(
				new CodeMethodReferenceExpression(new CodeTypeReferenceExpression(typeof(ServerApplication)), "LogEntry"),
				new CodeSnippetExpression("\"WebServices.Auditing\""),
				new CodePropertyReferenceExpression(new CodeTypeReferenceExpression("CurrentUser"), "UserName"),
				new CodeFieldReferenceExpression(new CodeTypeReferenceExpression(typeof(ResultSeverity)), "Info"),
				new CodeSnippetExpression("-1"),
				userLog);
			
			return loggingInvokeExpression;
		}
		
		///
		/// GenerateWebServiceMethodStatement - internal method to generate the web service method statement
		///
		internal CodeStatementCollection GenerateWebServiceMethodStatement(MethodInfo miMethod, Type tObject)
		{
			CodeStatementCollection oStatementCol = new CodeStatementCollection();	
			// The generated body starts with "Result res = ValidateTicket(ticket)"; every later
			// statement in the body checks res.
			oStatementCol.Add(this.GetValidateTicketStatement());
			oStatementCol.Add(this.GetLoggingStatement(tObject, miMethod.Name));
			
			// initialize the out parameters
			foreach (ParameterInfo oPInfo in GetParameters(miMethod, ParameterDirection.Direction.Out, true))
			{
				// Out parameters must be assigned before the generated method returns, so each
				// gets a default. Interfaces also get an I-prefixed local of the original type.
				Type tOriginal = (ScrubType(oPInfo.ParameterType, false));
				string sOriginalType = this.MutatedParamTypeName(tOriginal, false);
				
				if (IsInterface(tOriginal))
				{
					oStatementCol.Add(new CodeVariableDeclarationStatement(sOriginalType, "I" + GetParameterName(oPInfo), 
						GetNullDefault(oPInfo.ParameterType.ToString().Replace("&", string.Empty))));                 
					oStatementCol.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(GetParameterName(oPInfo, true)), 
						GetNullDefault(oPInfo.ParameterType.ToString().Replace("&", string.Empty))));
				}
				else if (tOriginal.IsEnum)
				{
					// Enum out parameters default to the enum's None member, so each such enum
					// must define None.
					oStatementCol.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(GetParameterName(oPInfo)), 
						new CodeSnippetExpression(oPInfo.ParameterType.ToString().Replace("&", string.Empty) + ".None")));
				}
				else
				{
					oStatementCol.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(GetParameterName(oPInfo)), 
						GetNullDefault(oPInfo.ParameterType.ToString().Replace("&", string.Empty))));
				}
			}
			
			// first create the invoke method parameters that will be used in the evaluation
			ArrayList directions = new ArrayList();
			string sParamName = string.Empty;
								
			// use a hashtable to keep track of variables that need to be set back to interfaces after the calculation is done
			Hashtable htVariablesToSetBack = new Hashtable();
			Dictionary<string, string> htComponentsToInit = new Dictionary<string, string>();		

			// special cases for addresses, collections
			foreach (ParameterInfo oPInfo in GetParameters(miMethod, ParameterDirection.Direction.InOutRef, true))
			{	
				// Out parameters of interface type are passed to the wrapped call through the
				// I-prefixed local and copied back by casting after the call.
				if(ParameterDirection.Equals(ParameterDirection.Direction.Out, this.GetParameterDirection(oPInfo)) && IsInterface(ScrubType(oPInfo.ParameterType, false)))
				{
					Type tOriginal = (ScrubType(oPInfo.ParameterType, true));
					string sOriginalType = MutatedParamTypeName(tOriginal);
					
					// set the object param to it's original value
					if (!this.TypeChangeRequired(oPInfo.ParameterType))
					{
						// Only variables whose type is not replaced by a generic wrapper are set
						// back by cast. Wrapped types are restored by the convert-back statements.
						htVariablesToSetBack.Add(this.GetParameterName(oPInfo), sOriginalType);
					}
					sParamName = "I" + this.GetParameterName(oPInfo);
				}
				else
				{
					sParamName = GetParameterName(oPInfo);

					// is this type in Welririx.Property.Address? if so the object is a property that has no collection 
					bool doLook = true;
					// IAddressCollection is not resolved to a concrete type before the component
					// check.
					if(oPInfo.ParameterType.Name.Equals("IAddressCollection"))
					{
						doLook = false;
					}
					Type finalType = (ScrubType(oPInfo.ParameterType, doLook));
					if(typeof(IComponent).IsAssignableFrom(finalType))
					{
						// Parameters of component type are passed through InitComponent before the
						// call. A second parameter with the same name would throw here.
						htComponentsToInit.Add(sParamName, this.MutatedParamTypeName(finalType, false));
					}
				}
				directions.Add(new CodeDirectionExpression(this.GetParameterDirection(oPInfo), new CodeArgumentReferenceExpression(sParamName)));
			}
		
			CodeDirectionExpression[] codeDirection = new CodeDirectionExpression[directions.Count];
			directions.CopyTo(codeDirection, 0);
			CodeMethodInvokeExpression miEval = new CodeMethodInvokeExpression(new CodeVariableReferenceExpression("oBusinessObject"), miMethod.Name, codeDirection);
							
			// generate the code to insert into the function call
			CodeConditionStatement ccsIfResultIsSuccessTest = new CodeConditionStatement(
				new CodeMethodReferenceExpression(new CodeArgumentReferenceExpression("res"), "IsSuccess"));
			
			CodeTryCatchFinallyStatement tryCatchFinallyStatement = new CodeTryCatchFinallyStatement();
			
			// test for object null
			CodeConditionStatement ccsTestForNullObject = new CodeConditionStatement(
				new CodeBinaryOperatorExpression(new CodeArgumentReferenceExpression("oBusinessObject"), CodeBinaryOperatorType.IdentityEquality, new CodePrimitiveExpression(null)));
				
			// A null business object yields an error result and skips the try block; the call is
			// never made.
			ccsTestForNullObject.FalseStatements.Add(tryCatchFinallyStatement);			
			ccsIfResultIsSuccessTest.TrueStatements.Add(ccsTestForNullObject);
			
			ccsTestForNullObject.TrueStatements.Add(new CodeAssignStatement(
				new CodeVariableReferenceExpression("res"), 
				new CodeObjectCreateExpression(
					typeof(Result),
					new CodeSnippetExpression("-1"),
					new CodeFieldReferenceExpression(
						new CodeTypeReferenceExpression(typeof(ResultSeverity)), "Error"),
					new CodePrimitiveExpression("Business object cannot be null when calling this method."))));
				
			// add try procedures
			tryCatchFinallyStatement.TryStatements.Add(new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(UserSecurityService)), "EnterUserSecurityContext", new CodePropertyReferenceExpression(new CodeBaseReferenceExpression(), "CurrentUser")));
			if (TypeChangeRequired(miMethod))
			{
				List<ParameterInfo> paramInfoList = ParamsRequiringTypeChanges(miMethod);
				foreach (ParameterInfo paramInfo in paramInfoList)
				{
					// Generic wrapper parameters are converted to their original types before
					// InitComponent and the call, because the call needs the original-typed
					// locals.
					tryCatchFinallyStatement.TryStatements.AddRange(this.GetTypeChangeStatement(paramInfo));
				}
			}
			tryCatchFinallyStatement.TryStatements.Add(GetInitComponentStatement(tObject.FullName));
			foreach (KeyValuePair<string, string> nextComponentToInit in htComponentsToInit)
			{
				string sNextComponentToInit_ParamName = nextComponentToInit.Key;
				string sNextComponentToInit_ParamType = nextComponentToInit.Value;
			    tryCatchFinallyStatement.TryStatements.Add(GetInitComponentStatement(sNextComponentToInit_ParamType, sNextComponentToInit_ParamName));
			}
			
			// The wrapped method's own Result becomes the web method result.
			tryCatchFinallyStatement.TryStatements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression("res"), miEval));
			
			if (TypeChangeRequired(miMethod))
			{
				List<ParameterInfo> paramInfoList = ParamsRequiringTypeChanges(miMethod);
				foreach (ParameterInfo paramInfo in paramInfoList)
				{
					// After the call, values are copied back into the wrapper parameters so that
					// changes reach the client.
					tryCatchFinallyStatement.TryStatements.Add(GetConvertTypeBackStatement(paramInfo));
				}
			}
			oStatementCol.Add(ccsIfResultIsSuccessTest);
			
			// add the set back in variables
			foreach (DictionaryEntry entry in htVariablesToSetBack)
			{
				CodeCastExpression castObj = new CodeCastExpression(entry.Value.ToString(), 
					new CodeVariableReferenceExpression("I" + entry.Key));
				// These set-back casts are appended after the convert-back statements, so they run
				// last in the try block.
				tryCatchFinallyStatement.TryStatements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(entry.Key.ToString()), castObj));
			}
			
			// add the catch clauses and try finally block to the tryCatchFinallyStatement
			tryCatchFinallyStatement.CatchClauses.Add(new CodeCatchClause("ex", new CodeTypeReference(typeof(Exception)), new CodeMethodReturnStatement(new CodeObjectCreateExpression("WebServiceResult", new CodeVariableReferenceExpression("ex")))));
			tryCatchFinallyStatement.FinallyStatements.Add(new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(UserSecurityService)), "ExitUserSecurityContext"));
			
			// return webmethod result
			oStatementCol.Add(new CodeMethodReturnStatement(new CodeObjectCreateExpression("WebServiceResult", new CodeVariableReferenceExpression("res"))));
			
			return oStatementCol;
		} // *** end GenerateWebServiceMethodStatement
		
		///
		/// GetTypeChangeStatement - internal method to coerce a parameter type into a string
		///
		internal CodeStatementCollection GetTypeChangeStatement(ParameterInfo oPInfo)
		{
			CodeStatementCollection oCS = null;
			string sTypeCheck = oPInfo.ParameterType.FullName.Replace("&", "");
				
			switch (sTypeCheck)
			{
				case "Welririx.Property.IAddress":
					oCS = this.GetAddressToGenericAddressStatement(oPInfo);
					break;
				case "Welririx.Property.IAddressCollection":
					oCS = this.GetAddressToGenericAddressCollectionStatement(oPInfo);
					break;
				default:
					oCS = this.GetGenericToComponentStatement(oPInfo);
					break;
			}
			
			return oCS;
		} // *** enc GetTypeChangeStatement
		
		internal CodeStatementCollection GetAddressToGenericAddressStatement(ParameterInfo oPInfo)
		{
			CodeStatementCollection oCS = new CodeStatementCollection();
			string sOriginalType = this.MutatedParamTypeName(oPInfo.ParameterType, false);
			
			// For an out interface parameter the generated code creates a new GenericAddress and
			// initialises it. For any other direction the incoming generic value is wrapped into
			// an original-typed local.
			if (oPInfo.IsOut && IsInterface(oPInfo.ParameterType))
			{
				string genericVarName = GetParameterName(oPInfo, true);
				oCS.Add(
					new CodeAssignStatement(
						new CodeVariableReferenceExpression(genericVarName),
						new CodeObjectCreateExpression("Welririx.Property.GenericAddress")
				));
				oCS.Add(GetInitComponentStatement("Welririx.Property.GenericAddress", genericVarName));
			}
			else
			{
				oCS.Add(new CodeVariableDeclarationStatement(sOriginalType, GetParameterName(oPInfo), new CodePrimitiveExpression(null)));
				oCS.Add(new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(this.GetParameterName(oPInfo, true)), "WrapAddress", 
					new CodeDirectionExpression(FieldDirection.Out, new CodeVariableReferenceExpression(GetParameterName(oPInfo)))));
			}
			return oCS;
		} // *** end GetAddressToGenericAddressStatement
		
		internal CodeStatementCollection GetAddressToGenericAddressCollectionStatement(ParameterInfo oPInfo)
		{
			CodeStatementCollection oCS = new CodeStatementCollection();
			string sOriginalType = this.MutatedParamTypeName(oPInfo.ParameterType, false);
			
			if (oPInfo.IsOut && IsInterface(oPInfo.ParameterType))
			{
				string genericVarName = GetParameterName(oPInfo, true);
				oCS.Add(new CodeAssignStatement(
							new CodeVariableReferenceExpression(genericVarName),
							new CodeObjectCreateExpression("Welririx.Property.GenericAddressCollection")
				));
				oCS.Add(GetInitComponentStatement("Welririx.Property.GenericAddressCollection", genericVarName));
			}
			else
			{
				oCS.Add(new CodeVariableDeclarationStatement(sOriginalType, GetParameterName(oPInfo), new CodePrimitiveExpression(null)));
				oCS.Add(new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(this.GetParameterName(oPInfo, true)), "WrapAddressCollection", 
					new CodeDirectionExpression(FieldDirection.Out, new CodeVariableReferenceExpression(GetParameterName(oPInfo)))));
			}
			return oCS;
		} // *** end GetAddressToGenericAddressCollectionStatement
		
		internal CodeStatementCollection GetGenericToComponentStatement(ParameterInfo oPInfo)
		{
			CodeStatement oCS = null;
			
			string sVariableType = oPInfo.ParameterType.FullName.Replace("&", "");
			
			if (oPInfo.IsOut && IsInterface(oPInfo.ParameterType))
			{
				oCS = new CodeAssignStatement(new CodeVariableReferenceExpression(GetParameterName(oPInfo, true)), new CodeObjectCreateExpression("Welririx.Core.WebServiceUtilities.GenericComponent"));
			}
			else
			{
				// The incoming GenericComponent is turned into the real component type for the
				// current user and cast to the parameter's declared type.
				oCS = new CodeVariableDeclarationStatement(sVariableType, GetParameterName(oPInfo),
					new CodeCastExpression(sVariableType, new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(GetParameterName(oPInfo, true)), "ToComponent", new CodePropertyReferenceExpression(new CodeBaseReferenceExpression(), "CurrentUser"))));
			}
			return new CodeStatementCollection(new CodeStatement[] { oCS });
		} // *** end GetGenericToComponentStatement
		
		internal CodeMethodInvokeExpression GetConvertTypeBackStatement(ParameterInfo oPInfo)
		{
			string convertMethod = string.Empty;
			
			string sTypeCheck = oPInfo.ParameterType.FullName.Replace("&", "");
			
			switch(sTypeCheck)
			{
				case "Welririx.Property.IAddressCollection":
					convertMethod = "UnWrapAddressCollection";
					break;
				case "Welririx.Property.IAddress":
					convertMethod = "UnWrapAddress";
					break;
				default:
					// Address types use UnWrap methods; all other component types are copied back
					// with Fill.
					convertMethod = "Fill";
					break;
			}
			
			return GetConvertTypeBackStatement(oPInfo, convertMethod);
		} // *** end GetConvertTypeBackStatement
		internal CodeMethodInvokeExpression GetConvertTypeBackStatement(ParameterInfo oPInfo, string convertMethod)
		{
			string sOrigVarName = this.GetParameterName(oPInfo, false);
			
			// this way if it's an input param, it doesn't effect the original type
			if (oPInfo.IsOut && IsInterface(oPInfo.ParameterType))
			{
				// For out interface parameters the value is read from the I-prefixed local, so an
				// input parameter's original variable is left untouched.
				sOrigVarName = "I" + sOrigVarName;
			}
			
			CodeMethodInvokeExpression oCS = new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(GetParameterName(oPInfo, true)), 
				convertMethod, new CodeVariableReferenceExpression(sOrigVarName));
			return oCS;
		}
		
		///
		/// GetCodeParameterDeclarationStatement - internal method to translate a MethodInfo object's paramters into a CodeParameterDeclarationExpression that C# can use
		///
		internal CodeParameterDeclarationExpression[] GetCodeParameterDeclarationStatement(MethodInfo miMethod)
		{
			ArrayList oList = new ArrayList();
			
			CodeParameterDeclarationExpression oCPDE = null;
			
			foreach (ParameterInfo oPInfo in GetParameters(miMethod, ParameterDirection.Direction.InOutRef, true))
			{
				Type tOriginalType = (ScrubType(oPInfo.ParameterType, true));
				string sType = this.MutatedParamTypeName(tOriginalType, true);
				
				oCPDE = new CodeParameterDeclarationExpression(sType, GetParameterName(oPInfo, true));
				oCPDE.Direction = GetParameterDirection(oPInfo);
				oList.Add(oCPDE);
			}
			
			CodeParameterDeclarationExpression[] oExpr = new CodeParameterDeclarationExpression[oList.Count];
			oList.CopyTo(oExpr, 0);
			return oExpr;
		}// *** end GetCodeParameterDeclarationStatement
		
		///
		/// MutatedParamTypeName - internal method to convert parameter types to types usable by client webservices
		///
		internal string MutatedParamTypeName(Type original, bool useGenericComponent)
		{
			string mutatedType = original.FullName.Replace("&", string.Empty);
			// Concrete address types are mapped. The IAddress interface itself is excluded here
			// and handled by TypeChangeRequired instead.
			if (typeof(IAddress).IsAssignableFrom(original) && original.Name != "IAddress")
			{
				if (useGenericComponent)
				{
					mutatedType = "Welririx.Property.GenericAddress";
				}
				else
				{
					// The name loses its first two characters and gets an "I" prefix if it does
					// not already start with one, giving an interface name in the same namespace.
					string sTypeName = original.Name.Substring(2).Replace("&", string.Empty);
					if (!sTypeName.StartsWith("I"))
					{
						sTypeName = "I" + sTypeName;
					}
					mutatedType = original.Namespace + "." + sTypeName;
				}
			}
			else if (typeof(IAddressCollection).IsAssignableFrom(original) && original.Name != "IAddressCollection")
			{
				if (useGenericComponent)
				{
					mutatedType = "Welririx.Property.GenericAddressCollection";
				}
				else
				{
					string sTypeName = original.Name.Substring(2).Replace("&", string.Empty);
					if (!sTypeName.StartsWith("I"))
					{
						sTypeName = "I" + sTypeName;
					}
					mutatedType = original.Namespace + "." + sTypeName;
				}
			}
			else if (useGenericComponent && this.IsBaseComponent(mutatedType))
			{
				mutatedType = "Welririx.Core.WebServiceUtilities.GenericComponent";
			}
			return mutatedType;
		} // *** end MutatedParamTypeName
		
		///
		/// IsBaseComponent - returns true if the type is Welririx.Core.Business.Component or IComponent
		///
		internal bool IsBaseComponent(string fullTypeName)
		{
			return fullTypeName == "Welririx.Core.Business.Component" || fullTypeName == "Welririx.Core.Business.IComponent";
		} // *** end IsBaseComponent
		
		internal string MutatedParamTypeName(Type original)
		{
			return this.MutatedParamTypeName(original, true);
		}
		
		///
		/// TypeChangeRequired - determines if the parameter needs to change for this type of method
		///
		internal bool TypeChangeRequired(Type type)
		{
		    bool typeChangeRequired = false;
		    // The check uses the non-generic mapping, so an address subtype counts as its
		    // I-prefixed interface name.
		    string typeName = this.MutatedParamTypeName(type, false);
		    
            List<string> typesRequiringTypeChange = new List<string>(
                new string[] 
		            { "Welririx.Core.WebServiceUtilities.GenericComponent",  
		                "Welririx.Core.Business.Component",
		                "Welririx.Core.Business.IComponent",
		                "Welririx.Property.IAddress",
		                "Welririx.Property.IAddressCollection",
		                "Welririx.Property.Address"
		    });
		    
			if (typesRequiringTypeChange.Contains(typeName))
			{
				typeChangeRequired = true;
			}
			return typeChangeRequired;
		}	// *** end TypeChangeRequired
		
		/// <summary>
		/// TypeChangeRequired - returns true if any of the parameters of the given method require type changes in the web service code
		/// </summary>
		internal bool TypeChangeRequired(MethodInfo miMethod)
		{
			return this.ParamsRequiringTypeChanges(miMethod).Count > 0;
		}
		
		///
		/// ParamsRequiringTypeChanges - returns the list of ParameterInfo's that are going to need typechanges for properties or components
		///
		internal List<ParameterInfo> ParamsRequiringTypeChanges(MethodInfo miMethod)
		{				
			List<ParameterInfo> paramInfoList = new List<ParameterInfo>();
			
			foreach (ParameterInfo oPInfo in GetParameters(miMethod, ParameterDirection.Direction.InOutRef, true))
			{
				if (TypeChangeRequired(oPInfo.ParameterType))
				{
					paramInfoList.Add(oPInfo);
				}
			}
			
			return paramInfoList;
		}
		
		///
		/// GetCodeParameterInvokeStatement - translate the paramters of a method into a CodeDirectionExpression that C# can use to execute a nested method
		///
		internal CodeDirectionExpression[] GetCodeParameterInvokeStatement(MethodInfo miMethod)
		{
			ArrayList oList = new ArrayList();
						
			foreach (ParameterInfo oPInfo in GetParameters(miMethod, ParameterDirection.Direction.InOutRef, true))
			{
				oList.Add(new CodeDirectionExpression(this.GetParameterDirection(oPInfo), new CodeArgumentReferenceExpression(GetParameterName(oPInfo))));
			}
					
			CodeDirectionExpression[] oExpr = new CodeDirectionExpression[oList.Count];
			oList.CopyTo(oExpr, 0);
			return oExpr;
			
		}
		
		///
		/// GetParameterDirection - returns the direction of any given parameter info object
		///
		internal FieldDirection GetParameterDirection(ParameterInfo oPInfo)
		{
			// IsOut is tested first because out parameters are also by-ref; otherwise they would
			// be reported as Ref.
			if (oPInfo.IsOut)
			{
				return FieldDirection.Out;
			}
			if (oPInfo.ParameterType.IsByRef)
			{
				return FieldDirection.Ref;
			}
			return FieldDirection.In;
		}
		
		///
		/// GetNullDefault - internal method to get the default null value of a certain type
		///
		internal CodeExpression GetNullDefault(string variableType)
		{
			CodeExpression codeExprRetVal = null;
			
			// The match ignores case. Any other type, including strings and enums, defaults to
			// null.
			switch (variableType.ToUpper())
			{
				case "SYSTEM.DECIMAL":
				case "SYSTEM.INT16":
				case "SYSTEM.INT32":
				case "SYSTEM.DOUBLE":
				case "SYSTEM.INT64":
				{
					codeExprRetVal = new CodeSnippetExpression("0");
					break;
				}
				case "SYSTEM.BOOLEAN":        
				{
					codeExprRetVal = new CodeSnippetExpression("false");
					break;
				}
				case "SYSTEM.DATETIME":
				{
				    // DateTime has no null, so the generated default is DateTime.MinValue.
				    codeExprRetVal = new CodeFieldReferenceExpression(new CodeVariableReferenceExpression("DateTime"), "MinValue");
					break;
				}
				default:
				{
					codeExprRetVal = new CodePrimitiveExpression();
					break;
				}
			}
			return codeExprRetVal;
		}
		
		///
		/// GetRecordModMethod - internal method to generate a common record type method
		///
		internal Result GetRecordModMethod(Type tObject, out CodeMemberMethod oCMM, string methodToCall, string description)
		{
			Result res = Result.Success;
			oCMM = new CodeMemberMethod();
			oCMM.Name = methodToCall;
			// add the default web service attributes
			oCMM.CustomAttributes.AddRange(this.GetCustomAttributes(description, tObject.FullName + "_" + methodToCall));
			
			// set the member attribute
			oCMM.Attributes = MemberAttributes.Public;
			
			// set return type
			oCMM.ReturnType = new CodeTypeReference("WebServiceResult");
			
			// insert comments
			oCMM.Comments.Add(new CodeCommentStatement(string.Format("<Summary>{0}</Summary>", description)));
			
			// create the ticket parameter
			oCMM.Parameters.Add(new CodeParameterDeclarationExpression(typeof(string), "ticket"));
			
			// create the business object parameter as ref so user can update form fields				
			CodeParameterDeclarationExpression oParameter = new CodeParameterDeclarationExpression(
				new CodeTypeReference(tObject), "oBusinessObject");
			oParameter.Direction = FieldDirection.Ref;
			oCMM.Parameters.Add(oParameter);
			
			// create the default validation code
			oCMM.Statements.Add(GetValidateTicketStatement());
				
			// generate the code to insert into the method
			CodeConditionStatement ccsTestForSuccess = new CodeConditionStatement(
				new CodeMethodReferenceExpression(new CodeArgumentReferenceExpression("res"), "IsSuccess"));
		
			// test for object null
			CodeConditionStatement ccsTestForNullBusinessObject = new CodeConditionStatement(
				new CodeBinaryOperatorExpression(new CodeArgumentReferenceExpression("oBusinessObject"), CodeBinaryOperatorType.IdentityEquality, new CodePrimitiveExpression(null)));
				
			ccsTestForSuccess.TrueStatements.Add(ccsTestForNullBusinessObject);
			
			ccsTestForNullBusinessObject.TrueStatements.Add(new CodeAssignStatement(
				new CodeVariableReferenceExpression("res"), 
				new CodeObjectCreateExpression(
					typeof(Result),
					new CodeSnippetExpression("-1"),
					new CodeFieldReferenceExpression(
						new CodeTypeReferenceExpression(typeof(ResultSeverity)), "Error"),
					new CodePrimitiveExpression("Business object cannot be null when calling this method."))));
			
			CodeTryCatchFinallyStatement tryCatchFinallyStatement = new CodeTryCatchFinallyStatement();
			ccsTestForNullBusinessObject.FalseStatements.Add(tryCatchFinallyStatement);
			
			tryCatchFinallyStatement.CatchClauses.Add(new CodeCatchClause("ex", new CodeTypeReference(typeof(Exception)), new CodeMethodReturnStatement(new CodeObjectCreateExpression("WebServiceResult", new CodeVariableReferenceExpression("ex")))));
			
			tryCatchFinallyStatement.FinallyStatements.Add(new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(UserSecurityService)), "ExitUserSecurityContext", new CodeExpression[] {}));
			
			// add try procedures
			tryCatchFinallyStatement.TryStatements.Add(new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(UserSecurityService)), "EnterUserSecurityContext", new CodePropertyReferenceExpression(new CodeBaseReferenceExpression(), "CurrentUser")));
			tryCatchFinallyStatement.TryStatements.Add(GetInitComponentStatement(tObject.FullName));
			
			// create a transaction
			tryCatchFinallyStatement.TryStatements.Add(
				new CodeVariableDeclarationStatement(typeof(string), "sTransaction", new CodePrimitiveExpression(String.Format("{0}{1}", methodToCall, tObject.Name))));
			
			tryCatchFinallyStatement.TryStatements.Add(new CodeAssignStatement(
				new CodeVariableReferenceExpression("res"), 
				new CodeMethodInvokeExpression(new CodeArgumentReferenceExpression("oBusinessObject"), "BeginTransaction", new CodeVariableReferenceExpression("sTransaction"))));
			
			CodeConditionStatement ccsTestBeginTransaction = new CodeConditionStatement(
				new CodeMethodReferenceExpression(new CodeArgumentReferenceExpression("res"), "IsSuccess"));
			tryCatchFinallyStatement.TryStatements.Add(ccsTestBeginTransaction);
			
			ccsTestBeginTransaction.TrueStatements.Add(new CodeAssignStatement(
				new CodeVariableReferenceExpression("res"), 
				new CodeMethodInvokeExpression(new CodeArgumentReferenceExpression("oBusinessObject"), methodToCall)));

			CodeConditionStatement ccsTestIsSuccess = new CodeConditionStatement(
				new CodeMethodReferenceExpression(new CodeArgumentReferenceExpression("res"), "IsSuccess"));
			ccsTestBeginTransaction.TrueStatements.Add(ccsTestIsSuccess);
			
			ccsTestIsSuccess.TrueStatements.Add(new CodeAssignStatement(
				new CodeVariableReferenceExpression("res"), 
				new CodeMethodInvokeExpression(new CodeArgumentReferenceExpression("oBusinessObject"), "CommitTransaction", new CodeVariableReferenceExpression("sTransaction"))));
			
			// On failure the rollback result is added to the failing result, so the original error
			// is kept.
			ccsTestIsSuccess.FalseStatements.Add(new CodeAssignStatement(
				new CodeVariableReferenceExpression("res"), 
				new CodeBinaryOperatorExpression(
					new CodeVariableReferenceExpression("res"), CodeBinaryOperatorType.Add, 
					new CodeMethodInvokeExpression(new CodeArgumentReferenceExpression("oBusinessObject"), "RollBackTransaction", new CodeVariableReferenceExpression("sTransaction")))));
			
			// add the if statement to the class member method
			oCMM.Statements.Add(ccsTestForSuccess);
			oCMM.Statements.Add(new CodeMethodReturnStatement(new CodeObjectCreateExpression("WebServiceResult", new CodeVariableReferenceExpression("res"))));
			
			return res;
		}
		
		///
		/// GetLoadMethod - internal method to create a load method for the webservice implementation
		///
		internal Result GetLoadMethod(Type tObject, out CodeMemberMethod oCMM, string methodToCall, string description, LoadType loadType)
		{
			Result res = Result.Success;
			oCMM = new CodeMemberMethod();
			oCMM.Name = methodToCall;
			
			// add the default web service attributes
			switch (loadType)
			{
				case LoadType.Normal:
				{
					oCMM.CustomAttributes.AddRange(this.GetCustomAttributes(description, tObject.FullName + "_" + methodToCall + "_All"));
					break;	
				}
				case LoadType.OutProperties:
				{
					oCMM.CustomAttributes.AddRange(this.GetCustomAttributes(description, tObject.FullName + "_" + methodToCall + "_GenericComponents"));
					break;
				}
				case LoadType.SearchOptions:
				{
					oCMM.CustomAttributes.AddRange(this.GetCustomAttributes(description, tObject.FullName + "_" + methodToCall + "_SearchOptions"));
					break;
				}
				case LoadType.OrderByOptions:
				{
					oCMM.CustomAttributes.AddRange(this.GetCustomAttributes(description, tObject.FullName + "_" + methodToCall + "_OrderByOptions"));
					break;
				}
				case LoadType.MaxRecords:
				{
					oCMM.CustomAttributes.AddRange(this.GetCustomAttributes(description, tObject.FullName + "_" + methodToCall + "_MaxRecords"));
					break;
				}
			}
			
			
			// set the member attribute
			oCMM.Attributes = MemberAttributes.Public;
			
			// insert comments
			oCMM.Comments.Add(new CodeCommentStatement(string.Format("<Summary>{0}</Summary>", description), true));

			// set return type
			oCMM.ReturnType = new CodeTypeReference("WebServiceResult");
			
			// create the ticket parameter
			oCMM.Parameters.Add(new CodeParameterDeclarationExpression(typeof(string), "ticket"));    			
				
			// create the business object parameter as ref so user can update form fields				
			CodeParameterDeclarationExpression oParameter = new CodeParameterDeclarationExpression(
				new CodeTypeReference(tObject), "oBusinessObject");
			oParameter.Direction = FieldDirection.Ref;
			oCMM.Parameters.Add(oParameter);

			// if the object load type is OutProperties, include a list of properties and a new object to hold them form the result
			if (loadType == LoadType.OutProperties)
			{
				// create a parameter of type string collection to pass in properties then return a new dataset of results
				oCMM.Parameters.Add(new CodeParameterDeclarationExpression(typeof(string[]), "properties"));
				
				// create the business object parameter as ref so user can update form fields				
				CodeParameterDeclarationExpression genericComponents = new CodeParameterDeclarationExpression(new CodeTypeReference("GenericComponentCollection"), "genericComponents");
				genericComponents.Direction = FieldDirection.Ref;
				oCMM.Parameters.Add(genericComponents);
			}
			else  if (loadType == LoadType.SearchOptions)
			{
				// create a parameter for search values
				oCMM.Parameters.Add(new CodeParameterDeclarationExpression(new CodeTypeReference("SearchFieldCollection"), "search"));
			}
			else if (loadType == LoadType.OrderByOptions)
			{
				// create a parameter for search/orderby values
				oCMM.Parameters.Add(new CodeParameterDeclarationExpression(new CodeTypeReference("SearchFieldCollection"), "search"));
				oCMM.Parameters.Add(new CodeParameterDeclarationExpression(new CodeTypeReference("SearchFieldCollection"), "order"));
			}
			else if (loadType == LoadType.MaxRecords)
			{
				// create a parameter for search/orderby values
				oCMM.Parameters.Add(new CodeParameterDeclarationExpression(new CodeTypeReference("SearchFieldCollection"), "search"));
				oCMM.Parameters.Add(new CodeParameterDeclarationExpression(new CodeTypeReference("SearchFieldCollection"), "order"));
				oCMM.Parameters.Add(new CodeParameterDeclarationExpression(new CodeTypeReference(typeof(int)), "MaxRecords"));
			}

			// add common method statements	
			oCMM.Statements.Add(GetValidateTicketStatement());
			oCMM.Statements.Add(this.GetLoggingStatement(tObject, methodToCall));

			// generate the code to insert into the method
			CodeConditionStatement ccsTestResultIsSuccess = new CodeConditionStatement(
				new CodeMethodReferenceExpression(new CodeArgumentReferenceExpression("res"), "IsSuccess"));
					
			CodeConditionStatement ccsTestForeNull = new CodeConditionStatement();
			ccsTestForeNull.Condition = new CodeBinaryOperatorExpression(
				new CodeArgumentReferenceExpression("oBusinessObject"), CodeBinaryOperatorType.IdentityEquality, new CodePrimitiveExpression(null));
				
			CodeTryCatchFinallyStatement tryCatchFinallyStatement = new CodeTryCatchFinallyStatement();
			
			ccsTestForeNull.TrueStatements.Add(new CodeAssignStatement(
				new CodeVariableReferenceExpression("res"), 
				new CodeObjectCreateExpression(
					typeof(Result),
					new CodeSnippetExpression("-1"),
					new CodeFieldReferenceExpression(
						new CodeTypeReferenceExpression(typeof(ResultSeverity)), "Error"),
					new CodePrimitiveExpression("Business object cannot be null when calling this method."))));
			
			ccsTestForeNull.FalseStatements.Add(tryCatchFinallyStatement);
			
			// add try procedures
			tryCatchFinallyStatement.TryStatements.Add(new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(UserSecurityService)), "EnterUserSecurityContext", new CodePropertyReferenceExpression(new CodeBaseReferenceExpression(), "CurrentUser")));
			tryCatchFinallyStatement.TryStatements.Add(GetInitComponentStatement(tObject.FullName, "oBusinessObject"));
			
			// if this is a max records load, we need to pre-set the max records first
			if (loadType == LoadType.MaxRecords)
			{
				// add the max record assignment
				CodeAssignStatement oAssignMaxRecs = new CodeAssignStatement(
					new CodePropertyReferenceExpression(new CodeArgumentReferenceExpression("oBusinessObject"), "MaxRecords"),
					new CodeArgumentReferenceExpression("MaxRecords"));
					
					
				tryCatchFinallyStatement.TryStatements.Add(oAssignMaxRecs);
				
			}
			
			// create expressions
			if (loadType == LoadType.SearchOptions)
			{
				CodeMethodInvokeExpression oSrchk = new CodeMethodInvokeExpression(
					new CodeArgumentReferenceExpression("search"), "Build", new CodeArgumentReferenceExpression("oBusinessObject"));
				
				tryCatchFinallyStatement.TryStatements.Add(new CodeAssignStatement(
					new CodeVariableReferenceExpression("res"), 
					new CodeMethodInvokeExpression(
						new CodeArgumentReferenceExpression("oBusinessObject"), methodToCall, oSrchk)));
			}
			else if (loadType == LoadType.OrderByOptions || loadType == LoadType.MaxRecords)
			{
				CodeMethodInvokeExpression oSrchk = new CodeMethodInvokeExpression(
					new CodeArgumentReferenceExpression("search"), "Build", new CodeArgumentReferenceExpression("oBusinessObject"));
				
				CodeMethodInvokeExpression oOrdk = new CodeMethodInvokeExpression(
					new CodeArgumentReferenceExpression("order"), "Build", new CodeArgumentReferenceExpression("oBusinessObject"));
			
				tryCatchFinallyStatement.TryStatements.Add(new CodeAssignStatement(
					new CodeVariableReferenceExpression("res"), 
					new CodeMethodInvokeExpression(
						new CodeArgumentReferenceExpression("oBusinessObject"), methodToCall, 
						new CodeSnippetExpression("null"),
						oSrchk, oOrdk,
						new CodeSnippetExpression("true"),
						new CodeSnippetExpression("true"))));
			}
			else  // all other methods
			{
				tryCatchFinallyStatement.TryStatements.Add(new CodeAssignStatement(
					new CodeVariableReferenceExpression("res"), 
					new CodeMethodInvokeExpression(new CodeArgumentReferenceExpression("oBusinessObject"), methodToCall)));
			}
			
			if (loadType == LoadType.OutProperties)
			{
				CodeConditionStatement ccsTestIsSuccess = new CodeConditionStatement();
				ccsTestIsSuccess.Condition = new CodePropertyReferenceExpression(new CodeVariableReferenceExpression("res"), "IsSuccess");
				
				ccsTestIsSuccess.TrueStatements.Add(new CodeMethodInvokeExpression(
					new CodeArgumentReferenceExpression("genericComponents"), "Fill", 
					new CodeArgumentReferenceExpression("properties"), new CodeArgumentReferenceExpression("oBusinessObject")));
				
				tryCatchFinallyStatement.TryStatements.Add(ccsTestIsSuccess);
			}
			
			tryCatchFinallyStatement.CatchClauses.Add(new CodeCatchClause("ex", new CodeTypeReference(typeof(Exception)), new CodeMethodReturnStatement(new CodeObjectCreateExpression("WebServiceResult", new CodeVariableReferenceExpression("ex")))));
			
			tryCatchFinallyStatement.FinallyStatements.Add(new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(UserSecurityService)), "ExitUserSecurityContext", new CodeExpression[] {}));

			ccsTestResultIsSuccess.TrueStatements.Add(ccsTestForeNull);
			
			// add to method class
			oCMM.Statements.Add(ccsTestResultIsSuccess);
			oCMM.Statements.Add(new CodeMethodReturnStatement(new CodeObjectCreateExpression("WebServiceResult", new CodeVariableReferenceExpression("res"))));
			
			return res;
		}
		
		///
		/// GetLoadSlimMethod - internal method to create a load method for the webservice implementation
		///
		internal Result GetLoadSlimMethod(Type tObject, out CodeMemberMethod oCMM, string methodToCall, string description, LoadType loadtype)
		{
			Result res = Result.Success;
			oCMM = new CodeMemberMethod();
			oCMM.Name = methodToCall;
			
			// add the default web service attributes
			switch (loadtype)
			{
				case LoadType.Normal:
				{
					oCMM.CustomAttributes.AddRange(this.GetCustomAttributes(description, tObject.FullName + "_" + methodToCall + "_LoadSlim"));
					break;	
				}
				case LoadType.OrderByOptions:
				{
					oCMM.CustomAttributes.AddRange(this.GetCustomAttributes(description, tObject.FullName + "_" + methodToCall + "_LoadSlimOrderyBy"));
					break;	
				}
				case LoadType.MaxRecords:
				{
					oCMM.CustomAttributes.AddRange(this.GetCustomAttributes(description, tObject.FullName + "_" + methodToCall + "_LoadSlimMaxRecords"));
					break;
				}
				default :
				{
				    // LoadSlim supports only Normal, OrderByOptions and MaxRecords; any other type
				    // returns a FatalError with no method built.
				    return new Result(-1, ResultSeverity.FatalError ,
				                        "GetLoadSlimMethod failed, trying to implement unsupported 'LoadType' :" + Enum.GetName(typeof(LoadType), loadtype));
				}
			}
			
			// set the member attribute
			oCMM.Attributes = MemberAttributes.Public;
			
			// insert comments
			oCMM.Comments.Add(new CodeCommentStatement(string.Format("<Summary>{0}</Summary>", description), true));
						
			// set return type
			oCMM.ReturnType = new CodeTypeReference("WebServiceResult");
			
			// create the ticket parameter
			oCMM.Parameters.Add(new CodeParameterDeclarationExpression(typeof(string), "ticket"));    			
			
			oCMM.Parameters.Add(new CodeParameterDeclarationExpression(new CodeTypeReference(typeof(string[])), "columnsToReturn"));
			
			// create the business object parameter as ref so user can update form fields				
			CodeParameterDeclarationExpression oParameter = new CodeParameterDeclarationExpression(
				new CodeTypeReference(tObject.FullName), "oSlimBusinessObject");
			oParameter.Direction = FieldDirection.Ref;
			oCMM.Parameters.Add(oParameter);
			
			if (loadtype == LoadType.MaxRecords || loadtype == LoadType.OrderByOptions)
			{
				// create a max records variable
				oCMM.Parameters.Add(new CodeParameterDeclarationExpression(new CodeTypeReference(typeof(int)), "MaxRecords"));
			}
			
			// create a parameter for search/orderby values
			oCMM.Parameters.Add(new CodeParameterDeclarationExpression(new CodeTypeReference("SearchFieldCollection"), "search"));
			
			// *** Add a order by paramter is this load type is OrderBy
			if (loadtype == LoadType.OrderByOptions)
			{
			    oCMM.Parameters.Add(new CodeParameterDeclarationExpression(new CodeTypeReference("SearchFieldCollection"), "order"));
			}
			
			// add common method statements
			oCMM.Statements.Add(GetValidateTicketStatement());
			oCMM.Statements.Add(this.GetLoggingStatement(tObject, methodToCall));
				
			// generate the code to insert into the method
			CodeConditionStatement ccsTestResultIsSuccess = new CodeConditionStatement(
				new CodeMethodReferenceExpression(new CodeArgumentReferenceExpression("res"), "IsSuccess"));
					
			CodeTryCatchFinallyStatement tryCatchFinallyStatement = new CodeTryCatchFinallyStatement();
			
			// add try procedures
			tryCatchFinallyStatement.TryStatements.Add(new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(UserSecurityService)), "EnterUserSecurityContext", new CodePropertyReferenceExpression(new CodeBaseReferenceExpression(), "CurrentUser")));
			tryCatchFinallyStatement.TryStatements.Add(GetInitComponentStatement(tObject.FullName, "oSlimBusinessObject"));
			
			tryCatchFinallyStatement.TryStatements.Add(new CodeVariableDeclarationStatement(
				new CodeTypeReference("Welririx.Core.Business.IComponentCollection"), "CompColl", 
				new CodeCastExpression("Welririx.Core.Business.IComponentCollection", 
					new CodeArgumentReferenceExpression("oSlimBusinessObject"))));
			
			// figure out the remove the collection part from the object name, then call the new CompColl
			string sTableName = tObject.FullName.Replace("Collection", "");
			switch (loadtype)
			{
				case LoadType.Normal:
				{
					// create expressions
					tryCatchFinallyStatement.TryStatements.Add(new CodeAssignStatement(
						new CodeVariableReferenceExpression("res"), 
						new CodeMethodInvokeExpression(null, "LoadSlimComponent", 
						new CodeArgumentReferenceExpression("\"" + sTableName + "\""),
						new CodeArgumentReferenceExpression("columnsToReturn"),
						new CodeArgumentReferenceExpression("ref CompColl"),
						new CodePrimitiveExpression(0),
						new CodeArgumentReferenceExpression("search"))));
					break;	
				}
				case LoadType.OrderByOptions:
				{
					// create expressions
					tryCatchFinallyStatement.TryStatements.Add(new CodeAssignStatement(
						new CodeVariableReferenceExpression("res"), 
						new CodeMethodInvokeExpression(null, "LoadSlimComponent", 
						new CodeArgumentReferenceExpression("\"" + sTableName + "\""),
						new CodeArgumentReferenceExpression("columnsToReturn"),
						new CodeArgumentReferenceExpression("ref CompColl"),
						new CodeArgumentReferenceExpression("MaxRecords"),
						new CodeArgumentReferenceExpression("search"),
						new CodeArgumentReferenceExpression("order"))));
					break;	
				}
				case LoadType.MaxRecords:
				{
					// create expressions
					tryCatchFinallyStatement.TryStatements.Add(new CodeAssignStatement(
						new CodeVariableReferenceExpression("res"), 
						new CodeMethodInvokeExpression(null, "LoadSlimComponent", 
						new CodeArgumentReferenceExpression("\"" + sTableName + "\""),
						new CodeArgumentReferenceExpression("columnsToReturn"),
						new CodeArgumentReferenceExpression("ref CompColl"),
						new CodeArgumentReferenceExpression("MaxRecords"),
						new CodeArgumentReferenceExpression("search"))));
					break;	
				}
			}
			
			// generate the code to insert into the method
			CodeConditionStatement ccsTestIsSucces = new CodeConditionStatement(
				new CodeMethodReferenceExpression(new CodeArgumentReferenceExpression("res"), "IsSuccess"));
					
			// create expressions
			ccsTestIsSucces.TrueStatements.Add(new CodeAssignStatement(
				new CodeArgumentReferenceExpression("oSlimBusinessObject"), 
				new CodeCastExpression(tObject.FullName, 
					new CodeArgumentReferenceExpression("CompColl"))));
			
			tryCatchFinallyStatement.TryStatements.Add(ccsTestIsSucces);
			
			// add the try/catch to the code
			tryCatchFinallyStatement.CatchClauses.Add(new CodeCatchClause("ex", new CodeTypeReference(typeof(Exception)), new CodeMethodReturnStatement(new CodeObjectCreateExpression("WebServiceResult", new CodeVariableReferenceExpression("ex")))));
			
			tryCatchFinallyStatement.FinallyStatements.Add(new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(UserSecurityService)), "ExitUserSecurityContext", new CodeExpression[] {}));
			
			// add the try/catch
			ccsTestResultIsSuccess.TrueStatements.Add(tryCatchFinallyStatement);
			
			oCMM.Statements.Add(ccsTestResultIsSuccess);
			oCMM.Statements.Add(new CodeMethodReturnStatement(new CodeObjectCreateExpression("WebServiceResult", new CodeVariableReferenceExpression("res"))));
			
			return res;
		}
				
// *** Begin Shared Methods
		
		///
		/// IsMethodObsolete - determines if the method is marked obsolete
		///
		internal bool IsMethodObsolete(MethodInfo oMethod)
		{
			if (oMethod == null)
				throw new NullReferenceException("Encountered null method when check to see if its obsolete");
			
			bool retVal = false;
			// retrieve the custom attributes for the class / method passed in
			object[] oAttribObj = oMethod.GetCustomAttributes(Type.GetType("System.ObsoleteAttribute"), false);
	
			// if there's an attribute anywhere (either class or method), set this to ignore
			if (oAttribObj.Length > 0)
			{
				retVal = true;
			}

			return retVal;
		} // *** end IsMethodObsolete
				
		///
		/// GetObjectMethodsToGenerate - internal method to retrieve the methods from a specified object
		///
		internal Result GetObjectMethodsToGenerate(Type tObject, 
													bool bMustReturnResultType, 
													bool bDeclaredOnly, 
													bool bIncludeNonSerializableRefs,
													out MethodInfo[] miObject)
		{
			Result res = Result.Success;
			miObject = null;
			int iNumMethods = 0;
			ArrayList oList = new ArrayList();
			
			try
			{
				// loop through all of the methods and call getreferencedobjects on it to get a list of methods not serializable
				// return the list of all of the non-serializable types and the methods that use them.  remember that the call is 
				// recursive then, because if the return type of method A is a non-serializable type of method B, then we have to 
				// base check any method that used a B type return object in A, or a B type parameter in A
				
				BindingFlags bFlags = bDeclaredOnly ? 
							BindingFlags.DeclaredOnly|BindingFlags.Instance|BindingFlags.Public :
							BindingFlags.Instance|BindingFlags.Public;		
							
				// the methods are kept by unique message name since we want to avoid overloading
				// for both javascript + webservices, which would cause a lot of bugs later on
				Dictionary<string, MethodInfo> methodInfoList = new Dictionary<string, MethodInfo>();
				// The walk goes from the object up to, but not including, System.Object. Derived
				// types are visited first, so the most-derived method with a given signature key
				// is the one kept.
				for (Type tNextObjInUse = tObject; tNextObjInUse != typeof(object); tNextObjInUse = tNextObjInUse.BaseType)
				{
					// we are not going to include the base type or these properties in the heirarchy because these are internal methods 
					// that the base webservice class already generates generic methods for, such as Load, LoadByID, etc..
					if (tNextObjInUse.FullName != tObject.FullName + "Base" &&
						tNextObjInUse != typeof(Component) &&
						tNextObjInUse != typeof(ComponentCode) &&
						tNextObjInUse != typeof(ComponentCodeCollection) &&
						tNextObjInUse != typeof(ComponentCollection) &&
						tNextObjInUse != typeof(ComponentList) &&
						tNextObjInUse != typeof(EnhancedComponent) &&
						tNextObjInUse != typeof(IComponentData) &&
						tNextObjInUse != typeof(EnhancedComponentCollection) &&
						tNextObjInUse != typeof(EnhancedComponentCode) && 
						tNextObjInUse != typeof(LinkComponent) &&
						tNextObjInUse != typeof(LinkComponentCollection) &&
						tNextObjInUse != typeof(EnhancedLinkComponent) &&
						tNextObjInUse != typeof(EnhancedLinkComponentCollection))
					{
						MethodInfo[] methodInfos = tNextObjInUse.GetMethods(bFlags);
						foreach (MethodInfo methodInfo in methodInfos)
						{
						    string uniqueName = GetUniqueMessageName(methodInfo);
						    // Methods are deduplicated by signature hash rather than by name, so
						    // overloads stay separate and each gets its own message name.
						    if (!methodInfoList.ContainsKey(uniqueName))
						        methodInfoList.Add(uniqueName, methodInfo);
						}
					}
				}
				
				foreach (MethodInfo oMI in methodInfoList.Values)
				{
					bool bHasNonSerializableParam = false;
					if(!this.IsMethodObsolete(oMI))
					{
					    ClientVisibility cv = MethodSet.GetTypeAttribute<ClientVisibility>(oMI, false);
					    // A ClientVisibility attribute with the Distribution option set keeps a
					    // method out of the generated service.
					    if (cv == null || !cv.IsOptionSet(ClientVisibility.VisibilityLevel.Distribution))
					    {
						    if (!bIncludeNonSerializableRefs)
						    {
							    // see if the parameters types are serializable
							    bHasNonSerializableParam = this.HasNonSerializableParams(oMI);
							    		
							    // find out if any of the referenced methods are non serializable, and then this mthod 
							    // wouldn't be serializable either since someone accesses a non serializable type in code
							    if (!bHasNonSerializableParam)
							    {
								    bHasNonSerializableParam = this.HasNonSerializableRefs(oMI, true, true, ParameterDirection.Direction.InOutRef);
							    }
						    }
									
						    // if we are only requiring methods that return a result type do this..
						    if ((bMustReturnResultType & oMI.ReturnType == typeof(Result) & !bHasNonSerializableParam)
							    || (!bMustReturnResultType & !bHasNonSerializableParam))
						    {
							    oList.Add(oMI);
						    }
						    // iNumMethods counts every candidate that passed the obsolete and
						    // visibility filters, including those rejected for serialization, so
						    // the log reads "kept X out of Y".
						    iNumMethods+= 1;
						}
					}
				}
				miObject = new MethodInfo[oList.Count];
				oList.CopyTo(miObject, 0);
				
				string sResultString = iNumMethods > 0 ? "Retrieved {0} methods out of {1} to generate for object '{2}'" : 
						"No methods to generate for object '{2}'";
				// A summary result carries code 0 and Warning severity. Callers log it, and it
				// replaces any earlier result.
				res = new Result(this, 0 , ResultSeverity.Warning, string.Format(sResultString, oList.Count, iNumMethods, tObject.FullName));
			}  // *** end try
			catch(Exception ex)
			{				
				res = new Result(this, ERR_CouldNotRetrieveObjectMethods, ResultSeverity.FatalError, 
					string.Format("Unknown error retrieving methods for object '{0}'", tObject.ToString()), ex);
			} // *** end catch
			return res;
		} // *** end GetObjectMethodsToGenerate
		
		private Result GetType(string typeName, out Type type)
		{
			Result res = Result.Success;

			// A '&' in a by-ref type name is stripped before lookup.
			typeName = typeName.Replace("&", string.Empty);
			
			// ignoreCase is true, and no exception is thrown when the type is not found.
			type = Type.GetType(typeName, false, true);
			
			// try to look it up via the Type Static constructor
			if (type == null)
			{				
				// collection class may be a nested class, so look at the parent object for a moniker that might point to the moniker of the parent object
				int iBracket = typeName.IndexOf('[');
				if (iBracket > -1)
				{
					try
					{
						Moniker oMoniker = null;
						res = ServerApplication.GetMoniker(typeName.Substring(0, iBracket), out oMoniker);
						if (res.IsSuccess)
						{
							if (oMoniker != null)
							{
							    // Note: moniked loaded in via PackageTransform utilities don't have an assembly loaded
							    if (oMoniker.Assembly == null)
							    {
							        if (oMoniker.AssemblyPath != null)
							        {
							            // A moniker may have no loaded assembly. It is loaded from
							            // its path first, then by name.
							            oMoniker.Assembly = Assembly.LoadFrom(oMoniker.AssemblyPath);
							        }
							        
    							    if (oMoniker.Assembly == null && oMoniker.AssemblyName != null)
							        {
								        oMoniker.Assembly = Assembly.Load(oMoniker.AssemblyName);    
							        }
							    }
								type = oMoniker.Assembly.GetType(typeName);
							}
						}	
					}
					catch {}
				}				
				else
				{
					try
					{
						if (typeName == "Welririx.Property.GenericAddress" || typeName == "Welririx.Property.GenericAddressCollection")
						{
							Moniker oMoniker = null;
							res = ServerApplication.GetMoniker(typeName, out oMoniker);
							if (res.IsSuccess)
							{
								if (oMoniker != null)
								{
							        if (oMoniker.Assembly == null)
							        {
							            oMoniker.Assembly = Assembly.LoadFile(oMoniker.AssemblyPath);
							        }
									type = oMoniker.Assembly.GetType(typeName);
								}
							}	
						}
						else
						{
							res = ServerApplication.GetType(typeName, out type);
						}
					}
					catch {}
				}
			}
			
			// if that doesn't work, use the reflection utility to search for the Type in all referenced assemblies
			if (type == null)
			{
			    AssemblyName[] listOfReferencedAssemblies = Assembly.GetExecutingAssembly().GetReferencedAssemblies();
			    foreach (AssemblyName assemblyName in listOfReferencedAssemblies)
			    {
			        Assembly assemblyToLoad = Assembly.Load(assemblyName);
			        Type[] typesInAssembly = assemblyToLoad.GetExportedTypes();
			        foreach(Type t in typesInAssembly)
			        {
			            // The scan does not stop, so if several referenced assemblies export the
			            // name, the last match wins.
			            if (t.FullName == typeName)
			            {
			                type = t;
			            }
			        }
			    }			
			}			
			
			if (type == null)
			{
				res += new Result(this, ERR_CouldNotFindType, ResultSeverity.FatalError, 
					string.Format("Could not find type '{0}'", typeName));
			}
			else
			{
				// Finding the type clears any failures from the earlier lookup attempts.
				res = Result.Success;
			}			
			return res;
		} // *** end GetType
		
		///
		/// GetValidateTicketStatement - internal method to generate validation code for a webservice reference (ie. var res = ValidateTicket(ticket))
		///
		private CodeStatement GetValidateTicketStatement()
		{
			return new CodeVariableDeclarationStatement(typeof(Result), "res" , 
				new CodeMethodInvokeExpression(null, "ValidateTicket", new CodeVariableReferenceExpression("ticket")));
		} // *** end GetValidateTicketStatement
		
		///
		/// GetInitComponentStatement - internal method to generate return instance code for a webservice reference (ie. return InitComponent(oBusinessObject))
		///
		private CodeStatement GetInitComponentStatement(string type)
		{
			return GetInitComponentStatement(type, "oBusinessObject");
		} // *** end GetInitComponentStatement
		
		///
		/// GetInitComponentStatement - overload to allow the specification of a variable name
		///
		private CodeStatement GetInitComponentStatement(string type, string variableName)
		{
			return new CodeAssignStatement(
				new CodeArgumentReferenceExpression(variableName), 
				new CodeCastExpression(new CodeTypeReference(type), 
					new CodeMethodInvokeExpression(null, 
						"InitComponent", 
						new CodeArgumentReferenceExpression(variableName))));
		}
		
		private CodeStatement GetNewComponentStatement(string type, string variableName)
		{
			return new CodeVariableDeclarationStatement(new CodeTypeReference(type), variableName, 
				new CodeMethodInvokeExpression(null, 
				new CodeCastExpression(new CodeTypeReference(type), 
					new CodeMethodInvokeExpression(null, "ServerApplication.NewComponent", 
						new CodeArgumentReferenceExpression("\"" + type + "\", base.CurrentUser")))));
		}
		
		///
		/// ScrubType - internal method to clean the 'type' string returned from parameterinfo object - specifically removing the reference '&' char
		///
		private Type ScrubType(Type type, bool ignoreInterface)
		{
			if (type == null)
				return null;
			
			Result res = Result.Success;
			
			Type final = type;
			
			if(type.Name.EndsWith("&"))
				final = type.GetElementType();
			
			// needed to handle the address collection objects that were returned as IXXX instead of XXX
			if (ignoreInterface && IsInterface(final))
			{
				string sNextFullName = final.FullName;
				// This removes the interface's leading 'I': Welririx.Property.IAddressCollection
				// becomes Welririx.Property.AddressCollection, which is then mapped to
				// GenericAddressCollection.
				sNextFullName = sNextFullName.Remove(final.FullName.LastIndexOf(final.Name), 1);
				if (sNextFullName.Equals("Welririx.Property.AddressCollection"))
				{
					sNextFullName = "Welririx.Property.GenericAddressCollection";
				}
				res = GetType(sNextFullName, out final);
			}
			
			LogMessage(res);
		
			// If the concrete type cannot be found, the original type is returned.
			return final ?? type;			
		} // *** end ScrubType
		
		///
		/// IsInterface - returns true if the type passed in is an interface or the underlying type is an interface
		///
		private bool IsInterface(Type type)
		{
			Type tCurrent = type;
			// Element types are unwrapped for arrays, by-ref types and pointers, so Foo[] and ref
			// IFoo are judged by Foo and IFoo.
			while (tCurrent.GetElementType() != null)
			{
				tCurrent = tCurrent.GetElementType();
			}
			return tCurrent.IsInterface;
		}
		
		///
		/// IsSerializable - determines the if type passed in is serializable via .NET
		///
		private bool IsSerializable(Type type, bool ignoreInterface)
		{
			bool bIsSerializable = false;
			
			// Multi-dimensional arrays are never treated as serializable.
			if (type.IsArray && type.GetArrayRank() > 1)
			{
				return false;
			}
			
			//if we have no underlying type, we treat the object type as the underlying type
			Type underlyingType = type.GetElementType() ?? type;
			
			underlyingType = ScrubType(underlyingType, ignoreInterface);
		
			if (type.IsGenericParameter || type.IsGenericType ||
				typeof(IDictionary).IsAssignableFrom(underlyingType) || 
				underlyingType == typeof(DataTable) || underlyingType == typeof(DataRow) || 
				underlyingType == typeof(DataView) || underlyingType == typeof(DataViewManager) || 
				underlyingType == typeof(Hashtable) || 
				underlyingType.FullName.StartsWith("System.Collections.Generic.Dictionary"))
			{
				bIsSerializable = false;
			}
			else if (underlyingType != null)
			{
				// Abstract types are rejected except Component and IComponent, which pass if they
				// are marked serializable.
				if (!underlyingType.IsAbstract || underlyingType.FullName == "Welririx.Core.Business.Component" || underlyingType.FullName == "Welririx.Core.Business.IComponent")
				{
					if (underlyingType.IsSerializable)
					{
						bIsSerializable = true;
					}
				}
			}
			
			return bIsSerializable;
		}
		
		///
		/// HasNonSerializableParams - determines if the MethodInfo object has any non serializable types in its parameter list
		///
		private bool HasNonSerializableParams(MethodInfo miMethod)
		{
			bool bHasNonSerializableParam = false;
			foreach (ParameterInfo oPInfo in miMethod.GetParameters())
			{
				// The loop stops at the first non-serializable parameter; a method with no
				// parameters returns false.
				bHasNonSerializableParam = !this.IsSerializable(oPInfo.ParameterType.UnderlyingSystemType, true);
				if (bHasNonSerializableParam)
				{
					break;
				}
			}
			return bHasNonSerializableParam;
		}
		
		///
		/// GetParameters - returns parameters for a given type of method object
		///
		private ParameterInfo[] GetParameters(MethodInfo miMethod, ParameterDirection.Direction direction, bool limitToSerializableTypes)
		{
			ArrayList resParams = new ArrayList();
			foreach (ParameterInfo oPInfo in miMethod.GetParameters())
			{
				if (ParameterDirection.Equals(direction, this.GetParameterDirection(oPInfo)))
				{
					// With the limit on, non-serializable parameters are silently left out of the
					// generated signature and the call.
					if (!limitToSerializableTypes || (limitToSerializableTypes && IsSerializable(oPInfo.ParameterType, true)))
					{
						resParams.Add(oPInfo);
					}
				}
			}
			ParameterInfo[] resList = new ParameterInfo[resParams.Count];
			resParams.CopyTo(resList, 0);
			return resList;
		}
		
		///
		/// HasNonSerializableRefs - determines if the MethodInfo has any non-serializable types in its parameter list or return type
		///
		private bool HasNonSerializableRefs(MethodInfo miObject, bool evalReturnTypes, bool evalParamTypes, ParameterDirection.Direction direction)
		{
			bool bHasNonSerializableTypes = false;
			Type[] tRefObjects;
			GetReferencedObjects(miObject, evalReturnTypes, evalParamTypes, false, false, direction, out tRefObjects);
			
			try
			{
				foreach (Type tRefObj in tRefObjects)
				{
					if (!IsSerializable(tRefObj, true))
					{
						bHasNonSerializableTypes = true;
						break;
					}
				}
			}
			catch (Exception ex)
			{
				Result oResult = new Result(this, ERR_CouldNotRetrieveObjectMethods, ResultSeverity.FatalError,
					string.Format("Error determining whether or not the object '{0}' is serializable", miObject.Name), ex);
				LogMessage(oResult);
				bHasNonSerializableTypes = true;
			}
			return bHasNonSerializableTypes;
		}
		
		///
		/// GetReferencedObjects - retrieves types from a specific method object
		///
		private Result GetReferencedObjects(MethodInfo miObject, bool evalReturnTypes, bool evalParamTypes, 
			bool limitToSerializableTypes, bool limitToComponentTypes, 
			ParameterDirection.Direction direction,
			out Type[] tRefObjects)
		{
			Result res = Result.Success;
			tRefObjects = null;
			Type tNextObjectInUse = null;
			
			ArrayList oList = new ArrayList();			
			
			try
			{
				if (miObject != null)
				{
					// do we need to evaluate the return type of this method?
					if (evalReturnTypes)
					{
						tNextObjectInUse = this.ScrubType(miObject.ReturnType, true);
						if ( (limitToSerializableTypes && IsSerializable(tNextObjectInUse, true)) | !limitToSerializableTypes )
						{
							if ( ((limitToComponentTypes && tNextObjectInUse.IsSubclassOf(typeof(Component))) | !limitToComponentTypes) && 
								!oList.Contains(tNextObjectInUse) )
							{
								oList.Add(tNextObjectInUse);
							}
						}
					}
					// do we need to evaluate the parameters to these methods?
					if (evalParamTypes)
					{
						ParameterInfo[] oPInfo = GetParameters(miObject, direction, false);
						foreach (ParameterInfo oPInfoNext in oPInfo)
						{
							tNextObjectInUse = this.ScrubType(oPInfoNext.ParameterType, true);
							if ( (limitToSerializableTypes && IsSerializable(tNextObjectInUse, true)) | !limitToSerializableTypes )
							{
								if ( ((limitToComponentTypes && tNextObjectInUse.IsSubclassOf(typeof(Component))) | !limitToComponentTypes) && 
									!oList.Contains(tNextObjectInUse) )
								{
									oList.Add(tNextObjectInUse);
								}								
							}
						}
					}
				} // *** end if mi != null
			} // end try			
			catch (Exception ex)
			{
				res = new Result(this, ERR_CouldNotRetrieveObjectMethods, ResultSeverity.FatalError, 
					string.Format("Error retrieving references for method '{0}' in object '{1}'", miObject.Name, miObject.DeclaringType.FullName), ex);
			} // *** end catch
			
			tRefObjects = new Type[oList.Count];
			oList.CopyTo(tRefObjects, 0);
			
			return res;
		} ///// *** end GetReferencedObjects
		
		///
		/// GetReferencedObjects - retrieves types
		private Result GetReferencedObjects(Type tObject, 
											bool bMustReturnResultType,
											bool evalReturnTypes, bool evalParamTypes, 
											bool limitToSerializableTypes, bool limitToComponentTypes, 
											ParameterDirection.Direction direction,
											out Type[] tRefObjects)
		{
			Result res = Result.Success;
			tRefObjects = null;
			MethodInfo miNextObjectInUse = null;
			Type[] tNextRefObjects = null;
			
			ArrayList aList = new ArrayList();
			
			try
			{
				if (tObject != null)
				{
					try
					{
						foreach (object oNextObjectInUse in tObject.GetMethods(BindingFlags.DeclaredOnly|BindingFlags.Instance|BindingFlags.Static|BindingFlags.Public))
						{
							miNextObjectInUse = oNextObjectInUse as MethodInfo;
							if (!bMustReturnResultType || (bMustReturnResultType && miNextObjectInUse.ReturnType == typeof(Result)))
							{
								res += GetReferencedObjects(miNextObjectInUse, evalReturnTypes, evalParamTypes,
										limitToSerializableTypes, limitToComponentTypes, direction, out tNextRefObjects);
									
								foreach (Type tNextRefObj in tNextRefObjects)
								{
									if (!aList.Contains(tNextRefObj))
									{
										aList.Add(tNextRefObj);
									}
								}
							}
						}
					}
					catch (Exception ex)
					{
						res = new Result(this, ERR_CouldNotRetrieveObjectMethods, ResultSeverity.FatalError, 
							string.Format("Error retrieving parameters for method '{0}' in object '{1}'", miNextObjectInUse.Name, miNextObjectInUse.DeclaringType.FullName), ex);
							LogMessage(string.Format("Failed to get referenced methods for '{0}'", tObject.Name));
					}
				}
			} // end try			
			catch (Exception ex)
			{
				res = new Result(this, ERR_CouldNotRetrieveObjectMethods, ResultSeverity.FatalError, 
					string.Format("Error retrieving methods for object '{0}'", tObject.ToString()), ex);
			} // *** end catch
			
			tRefObjects = new Type[aList.Count];
			aList.CopyTo(tRefObjects, 0);
		   
			return res;
		} ///// *** end GetReferencedObjects
		
		///
		/// GetReferencedMethods - retrieves types from a specific method
		///
		private Result GetReferencedMethods(MethodInfo miObject, bool evalReturnTypes, bool evalParamTypes, 
			bool limitToSerializableTypes, bool limitToComponentTypes, 
			ParameterDirection.Direction direction,
			out MethodInfo[] miRef)
		{
			Result res = Result.Success;
			miRef = null;
			Type tNextObjectInUse = null;
			
			ArrayList oList = new ArrayList();			
			
			try
			{
				if (miObject != null)
				{
					// do we need to evaluate the return type of this method?
					if (evalReturnTypes && !miObject.ReturnType.Equals(Type.GetType("System.Void")))
					{
						tNextObjectInUse = this.ScrubType(miObject.ReturnType, true);
						if (tNextObjectInUse != null && 
							((limitToSerializableTypes & IsSerializable(tNextObjectInUse, true)) | !limitToSerializableTypes) && 
							((limitToComponentTypes & tNextObjectInUse.IsSubclassOf(typeof(Component))) | !limitToComponentTypes) && 
							!oList.Contains(miObject))
						{
							oList.Add(miObject);
						}
					}
					// do we need to evaluate the parameters to these methods?
					if (evalParamTypes)
					{
						ParameterInfo[] oPInfo = GetParameters(miObject, direction, false);
						foreach (ParameterInfo oPInfoNext in oPInfo)
						{
							tNextObjectInUse = this.ScrubType(oPInfoNext.ParameterType, true);
							if (tNextObjectInUse != null && 
								((limitToSerializableTypes & IsSerializable(tNextObjectInUse, true)) | !limitToSerializableTypes) && 
								((limitToComponentTypes & tNextObjectInUse.IsSubclassOf(typeof(Component))) | !limitToComponentTypes) && 
								!oList.Contains(miObject))
							{
								oList.Add(miObject);								
							}
						}
					}
				} // *** end if mi != null
			} // end try			
			catch (Exception ex)
			{
				res = new Result(this, ERR_CouldNotRetrieveObjectMethods, ResultSeverity.FatalError, 
					string.Format("Error retrieving referenced methods for method '{0}'", miObject.Name), ex);
			} // *** end catch
			
			miRef = new MethodInfo[oList.Count];
			oList.CopyTo(miRef, 0);
			
			return res;
		} // *** end GetReferencedObjects
		
		///
		/// GetReferencedMethods - retrieves meth
		private Result GetReferencedMethods(Type tObject, 
											bool evalReturnTypes, bool evalParamTypes, 
											bool limitToSerializableTypes, bool limitToComponentTypes, 
											ParameterDirection.Direction direction,
											out MethodInfo[] miRef)
		{
			Result res = Result.Success;
			miRef = null;
			MethodInfo[] miNextRefObjects = null;
			MethodInfo miNextObjectInUse = null;
			
			ArrayList oList = new ArrayList();
			
			try
			{
				if (tObject != null)
				{
					foreach (object oNextObjectInUse in tObject.GetMethods(BindingFlags.Instance|BindingFlags.Static|BindingFlags.Public))
					{
						miNextObjectInUse = oNextObjectInUse as MethodInfo;
						res += GetReferencedMethods(miNextObjectInUse, 
									evalReturnTypes, evalParamTypes, limitToSerializableTypes, limitToComponentTypes, 
									direction, out miNextRefObjects);
						
						foreach (MethodInfo miNextRefObj in miNextRefObjects)
						{
							if (!oList.Contains(miNextRefObj))
							{
								oList.Add(miNextRefObj);
							}
						}
					}
				}
			} // end try			
			catch (Exception ex)
			{
				res = new Result(this, ERR_CouldNotRetrieveObjectMethods, ResultSeverity.FatalError, 
					string.Format("Error retrieving referenced methods for object '{0}'", tObject.ToString()), ex);
			} // *** end catch
			
			miRef = new MethodInfo[oList.Count];
			oList.CopyTo(miRef, 0);
		   
			return res;
		} // *** end GetReferencedMethods
		
		///
		/// GetDocComments - internal method to return a comment string searched from an XML file based on a method
		///
		internal Result GetDocComments(Type tObject, MethodInfo oMI, out CodeCommentStatementCollection oCSC)
		{
			Result res = Result.Success;
			string sWithParamNames = string.Empty;
			string sKey = string.Empty;
			
			// get the name of the property, when the property is retreived via reflection there
			// will be a "get_" and "set_" attribute appended to the beginning
			string sMethodName = oMI.Name;
			// A get_/set_/add_/remove_ prefix is stripped so accessor keys use the property or
			// event name.
			if (sMethodName.StartsWith(GetMethodNamePrefix(oMI)))
				sMethodName = sMethodName.Replace(GetMethodNamePrefix(oMI), string.Empty);

			foreach (ParameterInfo oPInfo in GetParameters(oMI, ParameterDirection.Direction.InOutRef, false))
			{
				sWithParamNames += sWithParamNames == string.Empty ? "(" : ",";
				// Doc-comment IDs write by-ref parameters with '@' instead of '&'.
				sWithParamNames += oPInfo.ParameterType.FullName.Replace("&", "@");
			}
			
			sWithParamNames += sWithParamNames == string.Empty ? "" : ")";
						
			sKey = oMI.DeclaringType.FullName + "." + sMethodName + sWithParamNames;

			// if there was left over text from multilevel inheritance, strip it out
			if (sKey.StartsWith("."))
			{
				sKey = sKey.Substring(1);
			}

			// append the prefix - "M" if it's a method, "P" if it's a property
			sKey = GetCommentsMemberPrefix(oMI) + sKey;
			
			// try to retrieve the comments
			res = GetDocComments(tObject, sKey, out oCSC);
			return res;
		} // *** end GetDocComments	
				
		///
		/// GetDocComments - returns a list of comments for the specified type key
		internal Result GetDocComments(Type tObject, string sMemberName, out CodeCommentStatementCollection oCSC)
		{
			string sTemp = string.Empty;
			return GetDocComments(tObject, sMemberName, out oCSC, out sTemp);
		}
		
		///
		/// GetDocComments - returns a list of comments for the specified type key
		internal Result GetDocComments(Type tObject, string sMemberName, out CodeCommentStatementCollection oCSC, out string comments)
		{
			oCSC = new CodeCommentStatementCollection();
			StringBuilder desc = new StringBuilder();
			
			// The XML doc file is looked for next to the assembly, then one and two folders up.
			// The first document loaded is reused for all later lookups.
			FileInfo xmlCommentFile = new FileInfo(tObject.Assembly.Location.Replace(".dll", ".xml"));
			Result res = Result.Success;
			
			// load the xml doc
			if (m_commentsDoc == null)
			{
			    if (!xmlCommentFile.Exists)
			    {
			        xmlCommentFile = new FileInfo(Path.Combine(xmlCommentFile.Directory.FullName, "..") + Path.DirectorySeparatorChar + xmlCommentFile.Name);
			        if (!xmlCommentFile.Exists)
			        {
			            xmlCommentFile = new FileInfo(Path.Combine(xmlCommentFile.Directory.FullName, "..") + Path.DirectorySeparatorChar + xmlCommentFile.Name);
			        }
			    }
			    
				if (!xmlCommentFile.Exists)
				{
				    res = new Result(this, ERR_CouldNotFindXMLCommentFile, ResultSeverity.Warning,
				        string.Format("Error while retrieving XML Comments from file '{0}'.  File was not found.", xmlCommentFile.FullName));
				}
				else
				{
                    res = XmlUtils.LoadXMLFromFile(xmlCommentFile.FullName, "XMLCommentFile", out m_commentsDoc);
				}
			}
				
			try
			{
				if (res.IsSuccess && m_commentsDoc != null)
				{
					// use an xpath expression to look for the specified method/property member
					XmlElement oRoot = m_commentsDoc.DocumentElement;
					// sMemberName goes straight into the XPath string literal, so a name
					// containing an apostrophe breaks the query.
					XmlNode oNode = oRoot.SelectSingleNode(string.Format("descendant::member[@name='{0}']", sMemberName));
				
					if (oNode != null)
					{
						string[] sLines = oNode.InnerXml.Split('\n');
						foreach (string sLine in sLines)
						{
						    // Lines are trimmed and "//" removed before being used as both
						    // description and doc comments.
						    desc.Append(sLine.Trim().Replace(@"//", string.Empty));
							oCSC.Add(new CodeCommentStatement(sLine.Trim().Replace(@"//", string.Empty), true));
						}
					}
					else
					{
						res = new Result(this, ERR_CouldNotFindCommentsInXMLCommentFile, ResultSeverity.Warning, 
							string.Format("Error while retrieving XML Comments from file '{0}' for member '{1}'.  Comments were not found.", xmlCommentFile.FullName, sMemberName));
					}
				}
			}
			catch (Exception ex)
			{
				res = new Result(this, ERR_CouldNotOpenXMLCommentFile, ResultSeverity.Warning,
					string.Format("Error in retrieving XML Comments from file '{0}'", xmlCommentFile.FullName, ex));
			}
			comments = desc.ToString();
			
			return res;
		} // *** end GetDocComments
		
		///
		/// GetCommentsMemberPrefix - internal method to gather the member prefix - "M" for method "P" for property
		///
		internal string GetCommentsMemberPrefix(MethodInfo mInfo)
		{
			// Names starting with get_ or set_ are keyed with "P:"; every other method is keyed
			// with "M:".
			string sRetVal = mInfo.MemberType == MemberTypes.Method && 
			                 (!mInfo.Name.StartsWith("get_") && !mInfo.Name.StartsWith("set_")) ? "M:" : "P:";
			return sRetVal;
		}

        private string GetMethodNamePrefix(MethodInfo mInfo)
        {
            string retVal = "get_";
            if (mInfo.Name.StartsWith("set_"))
            {
                retVal = "set_";
            }
            else if (mInfo.Name.StartsWith("add_"))
            {
                retVal = "add_";
            }
            else if (mInfo.Name.StartsWith("remove_"))
            {
                retVal = "remove_";
            }
            return retVal;
        }
		
// *** End shared Methods


// *** Begin Logging Support

			///
			/// LogMessage - internal method to log Result messages to the log file
			///
            private void LogMessage(Result res)
			{
				// Results with severity None are not logged.
				if (res.Severity != ResultSeverity.None)
				{
					LogMessage(string.Format("!! {0} !! #{1} : {2}", res.Severity.ToString(), res.Code.ToString(), Converter.ResultToString(res)));
				}
			} // *** end LogMessage
						
			///
			/// LogMessage - internal method to log string messages to the log file
			///
            private void LogMessage(string sMessage)
			{
				if (m_aMessages == null)
                {
            	    m_aMessages = new ArrayList();
				}
				// Each distinct message is written only once per instance; repeats are dropped.
				if (!m_aMessages.Contains(sMessage))
				{
					// log to the file..
					if (m_oStreamWriter != null)
					{
						m_oStreamWriter.WriteLine(string.Format("{0} ::: {1}", DateTime.Now.ToString(), sMessage));
						m_oStreamWriter.Flush();
					}
					
					// add to the internal array list
					m_aMessages.Add(sMessage);
				}
            } // *** end LogMessage
            
            ///
            /// GetErrors - this is a public method to retrieve the errors from the code generation log
            ///
            public string GetErrors()
            {
                StringBuilder sbRetVal = new StringBuilder();
                
                // m_aMessages is null until the first LogMessage call, so GetErrors must run after
                // generation.
                foreach (string message in m_aMessages)
				{
					// Only messages from LogMessage(Result) with Error severity start with this
					// prefix. FatalError and warnings are not returned.
					if (message.StartsWith("!! Error !!"))
					{
					    sbRetVal.AppendLine(message);
					}
				}
				
				return sbRetVal.ToString();
            }
            
			///
			///	CreateStreamWriter - internal method to allow our class to send logging data to a log file
			///
			private Result CreateStreamWriter()
			{
				Result res = Result.Success;
                try
				{
				    FileInfo logFile = new FileInfo(LogFilePath);				    
				    if (!logFile.Directory.Exists)
				    {
				        logFile.Directory.Create();
				    }
					// CreateText overwrites the previous run's log.
					m_oStreamWriter = logFile.CreateText();
				}
				catch (Exception ex)
				{
					res = new Result(this, ERR_CreatingLogFile, ResultSeverity.FatalError, ex.Message, ex);
				}
				return res;
			} // *** end CreateStreamWriter
			
			private void CloseStreamWriter()
			{
				if (m_oStreamWriter != null)
				{
					m_oStreamWriter.Close();
				}
			}

// *** End Logging Support
	} // *** end WebServiceCodeGen Class
} // *** end Welririx.MetaData namespace
