using System;
using System.Configuration;
using System.Collections.Specialized;
using System.CodeDom.Compiler;
using System.Text;
using Welririx.Core;
using Welririx.Core.Business;
using System.IO;
using System.Reflection;
using System.Collections;
using Welririx.Core.AgencyUtils;
using System.Xml;
using Microsoft.CSharp;
using Microsoft.VisualBasic;
using static Welririx.MetaData.DBCodeGen;

namespace Welririx.MetaData
{
	/// <summary>
	/// The fajita compiler
	/// </summary>
	public class WelririxCompiler
	{
		#region Compiling

        private Result CompileProductFamily(
            string sProductFamily,
            string sAgencyOwner,
            CodingType eCodeType,
            ArrayList aReferencedBusObjs,
            out StringCollection oErrors,
            string dstSourceCodePath,
            string dstAssemblyPath,
            bool bWebService)
        {
            Result mBestResult = Result.Success;
            oErrors = null;
            CompilerResults mResults = null;
            string sAssemblyName = sProductFamily;

            // The interface assembly is built only for the WELRIRIX owner, compared
            // case-insensitively, and never for web service builds. Every other owner compiles the
            // interface files into its own class assembly instead.
            if (!bWebService && mBestResult.IsSuccess && (sAgencyOwner.ToUpper().CompareTo("WELRIRIX") == 0))
            {
				mBestResult = CompileInterfaceAssembly(
					sProductFamily, dstSourceCodePath, dstAssemblyPath, ref sAssemblyName, out mResults);
            }
            
            if (mBestResult.IsSuccess)
            {
                // The class assembly is compiled only if the interface step produced no compiler
                // errors. Otherwise those interface errors are the ones reported and no class
                // assembly is built.
                if (mResults == null || mResults.Errors.Count == 0)
                {
                    mBestResult = CompileClassAssembly(
                        sProductFamily, sAgencyOwner, dstSourceCodePath, dstAssemblyPath, ref sAssemblyName, aReferencedBusObjs,out mResults, bWebService);
                }
            }

            // Compiler errors do not turn the Result into a failure. Callers must check oErrors as
            // well, which stays null when nothing went wrong.
            if (mBestResult.IsSuccess && mResults != null && mResults.Errors.Count > 0)
            {
                oErrors = new StringCollection();
                for (int i = 0; i < mResults.Errors.Count; i++)
                {
                    StringBuilder sError = new StringBuilder();
                    sError.Append("File: ");
                    sError.Append(mResults.Errors[i].FileName);
                    sError.Append("Error #- ");
                    sError.Append(mResults.Errors[i].ErrorNumber);
                    sError.Append(" Line-");
                    sError.Append(mResults.Errors[i].Line);
                    sError.Append(" Column-");
                    sError.Append(mResults.Errors[i].Column);
                    sError.Append(" ");
                    sError.Append(mResults.Errors[i].ErrorText);
                    oErrors.Add(sError.ToString());
                }
            }

            return mBestResult;
        }

		/// <summary>
		/// Holy jesus, compile the awesomeness.
		/// </summary>
		/// <param name="sProductFamily">The product family we will compile against.</param>
		/// <param name="sAgencyOwner">The agency owner of the component we are compiling.</param>
		/// <param name="eCodeType">what type of source code are we compiling?</param>
		/// <param name="aReferencedBusObjs">Other components that we reference.</param>
		/// <param name="oErrors">output: did it compile?</param>
		/// <param name="dstSourceCodePath">Where does the compile live?</param>
		/// <param name="dstAssemblyPath">where should we write the results to?</param>
		/// <returns></returns>
        public Result CompileProductFamily(
            string sProductFamily,
            string sAgencyOwner,
            CodingType eCodeType,
			ArrayList aReferencedBusObjs,
            out StringCollection oErrors,
            string dstSourceCodePath,
            string dstAssemblyPath)
        {
            oErrors = null;
            return CompileProductFamily(sProductFamily, sAgencyOwner, eCodeType, aReferencedBusObjs, out oErrors, dstSourceCodePath, dstAssemblyPath, false);
        }

        public Result CompileWebServicesProductFamily(
            string sProductFamily,
            string sAgencyOwner,
            CodingType eCodeType,
            ArrayList aReferencedBusObjs,
            out StringCollection oErrors,
            string dstSourceCodePath,
            string dstAssemblyPath)
        {
            oErrors = null;
            return CompileProductFamily(sProductFamily, sAgencyOwner, eCodeType, aReferencedBusObjs, out oErrors, dstSourceCodePath, dstAssemblyPath, true);
        }

        /// <summary>
        /// Same flow as the path-taking overload, but the source and output folders come from
        /// AgencyConfig.
        /// </summary>
        private Result CompileProductFamily(
            string sProductFamily,
            string sAgencyOwner,
            CodingType eCodeType,
            ArrayList aReferencedBusObjs,
            out StringCollection oErrors,
            bool bWebService)
        {
            Result mBestResult = Result.Success;
            oErrors = null;
            CompilerResults mResults = null;
            string sAssemblyName = sProductFamily;

			// These are temporarily just what is set up in the config files.
			string mSourceCodePath = AgencyConfig.PhysicalGeneratedFilesPath;
			string mOutputPath = AgencyConfig.PhysicalAssemblyPath;

            // The owner check is case-insensitive, so "welririx" also builds the Base assembly.
            if (!bWebService && mBestResult.IsSuccess && (sAgencyOwner.ToUpper().CompareTo("WELRIRIX") == 0))
            {
                mBestResult = CompileInterfaceAssembly(
                    sProductFamily, mSourceCodePath, mOutputPath, ref sAssemblyName, out mResults);
            }
            if (mBestResult.IsSuccess)
            {
                if (mResults == null || mResults.Errors.Count == 0)
                {
                    mBestResult = CompileClassAssembly(
                        sProductFamily, sAgencyOwner, mSourceCodePath, 
                        mOutputPath, ref sAssemblyName, aReferencedBusObjs, out mResults,
                        bWebService);
                }
            }
            if (mBestResult.IsSuccess && mResults != null && mResults.Errors.Count > 0)
            {
                oErrors = new StringCollection();
                for (int i = 0; i < mResults.Errors.Count; i++)
                {
                    StringBuilder sError = new StringBuilder();
                    sError.Append("File: ");
                    sError.Append(mResults.Errors[i].FileName);
                    sError.Append("Error #- ");
                    sError.Append(mResults.Errors[i].ErrorNumber);
                    sError.Append(" Line-");
                    sError.Append(mResults.Errors[i].Line);
                    sError.Append(" Column-");
                    sError.Append(mResults.Errors[i].Column);
                    sError.Append(" ");
                    sError.Append(mResults.Errors[i].ErrorText);
                    oErrors.Add(sError.ToString());
                }
            }
            return mBestResult;
        }

        /// <summary>
        /// Compiles a product family using the settings defined by the configuration system.
        /// </summary>
        /// <param name="sProductFamily">Product Family Name</param>
        /// <param name="sAgencyOwner">Agency Owner (WELRIRIX, AGENCY, CLIENT, etc.)</param>
        /// <param name="eCodeType">Not Used: specifies which language to compile against. </param>
        /// <param name="aReferencedBusObjs">An arraylist of product families that are referenced by the product family we will compile</param>
        /// <param name="oErrors">Any errors produced during the compile.</param>
        /// <returns></returns>
        public Result CompileProductFamily(
            string sProductFamily,
            string sAgencyOwner,
            CodingType eCodeType,
			ArrayList aReferencedBusObjs,
            out StringCollection oErrors
            )
        {
            oErrors = null;
            return CompileProductFamily(sProductFamily, sAgencyOwner, eCodeType, aReferencedBusObjs, out oErrors, false);
        }

        public Result CompileWebServicesProductFamily(
            string sProductFamily,
            string sAgencyOwner,
            CodingType eCodeType,
            ArrayList aReferencedBusObjs,
            out StringCollection oErrors
            )
        {
            oErrors = null;
            return CompileProductFamily(sProductFamily, sAgencyOwner, eCodeType, aReferencedBusObjs, out oErrors, true);
        }

        /// <summary>
        /// Compiles a product family's interface assembly.
        /// </summary>
        /// <param name="sProductFamily">The product family we are compiling against.</param>
        /// <param name="sSourceCodePath">Where are the source files that we are compiling from?</param>
        /// <param name="sOutputPath">Where should we write the results to?</param>
        /// <param name="sAssemblyName">What the fuck is the assembly name?</param>
        /// <param name="oCompilerResults"></param>
        /// <returns>Did it compile?</returns>
        private Result CompileInterfaceAssembly(
            string sProductFamily,
            string sSourceCodePath,  
            string sOutputPath,
            ref string sAssemblyName,
            out CompilerResults oCompilerResults)
        {
            Result mBestResult = Result.Success;
            StringCollection oReferencesToCompileWith = new StringCollection();
            StringCollection oFilesToCompile = new StringCollection();
            oCompilerResults = null;
            string sCompileDllName = null;
            mBestResult = GetInterfaceFiles(sProductFamily, sSourceCodePath, out oFilesToCompile);
            // The path is joined by plain concatenation, so sOutputPath must end with a separator.
            // For example, "C:\out\" + "Welririx.LandManagement" + "Base.dll" gives
            // "C:\out\Welririx.LandManagementBase.dll".
            sCompileDllName = sOutputPath + sAssemblyName + "Base.dll";

            if (mBestResult.IsSuccess)
            {
                // The caller list is left empty here; CompileToAssembly always adds its six fixed
                // references.
                mBestResult = CompileToAssembly(oFilesToCompile, oReferencesToCompileWith, sCompileDllName, out oCompilerResults);
            }
            return mBestResult;
        }

        /// <summary>
        /// Compiles a product family
        /// </summary>
        /// <param name="sProductFamily">Name of the product family we are compiling.</param>
        /// <param name="sAgencyOwner">The owner of the generated files we will be compiling with.</param>
        /// <param name="sSourceCodePath">Where the generated source files live.</param>
        /// <param name="sOutputPath">Where will the component be compiled to?</param>
        /// <param name="sAssemblyName">the name of the assembly</param>
        /// <param name="aReferencedBusObjs">An Arraylist of Strings containing libraries for the references we will compile with.</param>
        /// <param name="oCompilerResults">Any errors encountered during the compile.</param>
        /// <returns></returns>
        private Result CompileClassAssembly(
            string sProductFamily,
            string sAgencyOwner,
            string sSourceCodePath,  
            string sOutputPath,
            ref string sAssemblyName,
            ArrayList aReferencedBusObjs,
            out CompilerResults oCompilerResults,
            bool bWebService)
        {
            Result mBestResult = Result.Success;

            // This is a list of additional references we need to compile against.
            StringCollection oReferencesToCompileWith = new StringCollection();

            // This is the list of files we will compile.
            StringCollection oFilesToCompile = new StringCollection();

            string sFileExtension = ".cs";
            string sBusObjsExtension = "_BusObjs";
            string sBusObjsDerivedExtension = "_BusObjsDerived";

            oCompilerResults = null;
            string[] oFiles = null;
            string sCompileDllName = sAssemblyName + ".dll";
            string dllNameIncludingIndex = null;

            // XML to Object Mapper always reference Welririx.Core.WebService.dll
            if ( bWebService )
            {
                // Web service builds always reference these three assemblies, ahead of any product
                // family references.
                oReferencesToCompileWith.Add(Welririx.Core.ServerApplication.Path + "\\bin\\Welririx.Core.WebService.dll");
                oReferencesToCompileWith.Add("System.Web.dll");
                oReferencesToCompileWith.Add("System.Web.Services.dll");
            }

            // WELRIRIX links against the Base.dll built in the earlier step. Other owners compile
            // the _BusObjs files straight into this assembly.
            if (sAgencyOwner.ToUpper().CompareTo("WELRIRIX") == 0)
            {
                oReferencesToCompileWith.Add(sOutputPath + sAssemblyName + "Base.dll");
            }
            else
            {
                mBestResult = GetInterfaceFiles(sProductFamily, sSourceCodePath, out oFilesToCompile);
            }
            // Product family references are added only after the interface step succeeds. A null
            // list means no extra references.
            if (mBestResult.IsSuccess && aReferencedBusObjs != null)
            {
                mBestResult = AddSpecificReferences(
                    sAgencyOwner, sProductFamily, aReferencedBusObjs,
                    oReferencesToCompileWith);
            }
            if (mBestResult.IsSuccess)
            {
                // Each dot in the family name becomes a folder, so "Welririx.LandManagement" maps
                // to "Welririx\LandManagement". sSourceCodePath must end with a separator.
                string sProductFamilyPath = sProductFamily.Replace(".", "\\");
                oFiles = Directory.GetFiles(sSourceCodePath + sProductFamilyPath, "*" + sFileExtension);
                // VB files are used only when the folder holds no .cs files at all, so one
                // assembly is never built from mixed languages.
                if (oFiles == null || oFiles.Length == 0)
                {
                    sFileExtension = ".vb";
                    oFiles = Directory.GetFiles(sSourceCodePath + sProductFamilyPath, "*" + sFileExtension);
                }
                foreach (string sFile in oFiles)
                {
                    // The _BusObjs and _BusObjsDerived files are left out here. They either live
                    // in Base.dll or were already added by GetInterfaceFiles, and adding them
                    // again would compile them twice.
                    if (!sFile.EndsWith(sBusObjsExtension + sFileExtension) 
                        && !sFile.EndsWith(sBusObjsDerivedExtension + sFileExtension) 
                        && sFile.EndsWith(sFileExtension))
                    {
                        oFilesToCompile.Add(sFile);
                    }
                }
            }
            if (mBestResult.IsSuccess)
            {
                string sDLLName = null;
           
                mBestResult = Welririx.Core.AgencyUtils.AgencyConfig.GetCompFamilyFileName(sAgencyOwner, sProductFamily, 
                    ref sDLLName);
                if (mBestResult.IsSuccess)
                {
                    string sIdentityNumberString = null;
                    // The identity string comes from configuration and makes each build's DLL name
                    // unique.
                    mBestResult = Welririx.Core.AgencyUtils.AgencyConfig.GetIdentityNumberString(sProductFamily, sCompileDllName, ref sIdentityNumberString);
                    if (mBestResult.IsSuccess)
                    {
                        // With sCompileDllName "A.B.dll" and an identity of "3", the result is
                        // "A.B3.dll". Replace acts on every ".dll" in the name.
                        dllNameIncludingIndex = sCompileDllName.Replace(".dll", sIdentityNumberString + ".dll");
                    }

                }
                if (mBestResult.IsSuccess)
                {
                    // There are three cases. With no DLL registered, the new name is added. When
                    // the registered name equals the new one, ignoring case, its lock entry is
                    // removed. When it differs, the FAMILY entry is repointed to the new name,
                    // that name is unlocked, and the old DLL is locked.
                    if (sDLLName == null || sDLLName.Trim().Length == 0)
                    {
                        mBestResult = Welririx.Core.AgencyUtils.AgencyConfig.AddCompFile(sAgencyOwner, sProductFamily, dllNameIncludingIndex);
                    }
                    else if (sDLLName.ToUpper().CompareTo(dllNameIncludingIndex.ToUpper()) == 0)
                    {
                        // remove from the locks list.
                        XmlDocument oDoc = null;
                        // The config document is opened, edited in memory and saved as one unit.
                        // Only the first matching FILE entry is removed.
                        oDoc = AgencyConfig.OpenDocToWrite();
                        XmlNode oLocks = AgencyConfig.GetLocksNode(oDoc, true);
                        foreach( XmlNode oLocksFile in oLocks.ChildNodes )
                        {
                            if (oLocksFile.Name.CompareTo("FILE") == 0
                                && oLocksFile.Attributes["name"].Value.CompareTo(sDLLName) == 0)
                            {
                                oLocks.RemoveChild(oLocksFile);
                                break;
                            }
                        }
                        AgencyConfig.SaveDocument(oDoc);
                    }
                    else
                    {
                        XmlDocument oDoc = null;
                        oDoc = AgencyConfig.OpenDocToWrite();
                        XmlNode oDLLs = AgencyConfig.GetCompFilesNode(oDoc, false);
                        foreach( XmlNode oFamily in oDLLs.ChildNodes )
                        {
                            if (oFamily.Name.CompareTo("FAMILY") == 0
                                && oFamily.Attributes["name"].Value.CompareTo(sProductFamily) == 0)
                            {
                                // Only the first FAMILY entry with this exact, case-sensitive name
                                // is updated.
                                oFamily.Attributes["dll"].Value = dllNameIncludingIndex;
                                break;
                            }
                        }
                        XmlNode oLocks = AgencyConfig.GetLocksNode(oDoc, true);
                        foreach( XmlNode oLocksFile in oLocks.ChildNodes )
                        {
                            if (oLocksFile.Name.CompareTo("FILE") == 0
                                && oLocksFile.Attributes["name"].Value.CompareTo(dllNameIncludingIndex) == 0)
                            {
                                oLocks.RemoveChild(oLocksFile);
                                break;
                            }
                        }
                        // The document is saved before AddLockedAssembly runs, because that call
                        // works on the configuration itself. Doing it the other way round could
                        // overwrite its change.
                        AgencyConfig.SaveDocument(oDoc);
                        Welririx.Core.AgencyUtils.AgencyConfig.AddLockedAssembly(sDLLName);
                    }
                }
            }
            if (mBestResult.IsSuccess)
            {
                // The output name includes the identity index, so the previous DLL, which may be
                // locked, is not overwritten.
                mBestResult = CompileToAssembly(oFilesToCompile, oReferencesToCompileWith, sOutputPath + dllNameIncludingIndex, out oCompilerResults);
			}
			return mBestResult;
		}

		#endregion Compiling


		#region Compiler Helpers

		/// <summary>
		/// Compiles a set of files into an assembly.
		/// </summary>
		/// <param name="oFilesToCompile">List of Files to Compile</param>
		/// <param name="oReferences">List of things to compile against (usually GDL)</param>
		/// <param name="sAssemblyPathAndName">Assembly we are creating.</param>
		/// <param name="oCompilerResults">compiler errors/etc.</param>
		/// <returns>Success Status</returns>
        /// <remarks>This method compiles the product family located in the source codes folder with the resulting file being the attribute specifed on the CompFamily tag.</remarks>
        private Result CompileToAssembly(
            StringCollection oFilesToCompile, 
            StringCollection oReferences, 
            string sAssemblyPathAndName,
            out CompilerResults oCompilerResults)
        {
            Result mBestResult = Result.Success;
            ICodeCompiler icc = null;
            oCompilerResults = null;
            string[] sReferenceAssemblies = null;
            string[] sCodeFiles = null;
            int i;
            string sTempFilePath = Welririx.Core.AgencyUtils.AgencyConfig.PhysicalTempFilePath;

            string mApplicationPath = Welririx.Core.ServerApplication.Path;
            // The language is chosen from the first file only; an empty list fails as a compile
            // failure, since there is no first file to choose it from.
            if (oFilesToCompile.Count == 0)
            {
                return new Result(28009L, ResultSeverity.Fatal, "Compile Failure: no source files to compile into " + sAssemblyPathAndName);
            }
            if (oFilesToCompile[0].EndsWith("cs"))
            {
                CSharpCodeProvider csc = new CSharpCodeProvider();
                icc = csc.CreateCompiler();
			}
            else
            {
                VBCodeProvider vbc = new VBCodeProvider();
                icc = vbc.CreateCompiler();
            }

			// Create the list of references we need to listen to...
            sReferenceAssemblies = new string[oReferences.Count + 6] ;
            sReferenceAssemblies[0] = "System.Data.dll";
            sReferenceAssemblies[1] = "System.Xml.dll";
            sReferenceAssemblies[2] = "System.dll";
            sReferenceAssemblies[3] = mApplicationPath + "\\bin\\Core.dll";
            sReferenceAssemblies[4] = mApplicationPath + "\\bin\\ServerControls.dll";
            sReferenceAssemblies[5] = mApplicationPath + "\\bin\\Configuration.dll";
            int nIndex = 6;
            foreach (string sReference in oReferences)
            {
                sReferenceAssemblies[nIndex] = sReference;
                nIndex++;
            }

            // Create the arraw of the files to compile.
            sCodeFiles = new string[oFilesToCompile.Count];
            for (i = 0; i < oFilesToCompile.Count; i++)
            {
                sCodeFiles[i] = oFilesToCompile[i];
            }
            try
            {
                // No in-memory assembly is produced; the DLL is written to sAssemblyPathAndName.
                CompilerParameters cp = new CompilerParameters(sReferenceAssemblies, sAssemblyPathAndName, false);
                cp.GenerateExecutable = false;
                cp.GenerateInMemory = false;
                cp.MainClass = "";
                cp.TreatWarningsAsErrors = false;

                // Temporary files...
            	if (!Directory.Exists(sTempFilePath))
				{
					Directory.CreateDirectory(sTempFilePath);
				}
				// Passing false for keepFiles lets the compiler delete its temporary files
				// afterwards.
				cp.TempFiles = new TempFileCollection(sTempFilePath, false);

                // Source errors come back in oCompilerResults.Errors. Only exceptions, such as a
                // missing temp folder or provider failure, become the 28009 fatal result.
                oCompilerResults = icc.CompileAssemblyFromFileBatch(cp, sCodeFiles);
            }
            catch (System.Exception oException)
            {
                mBestResult = new Result(28009L, ResultSeverity.Fatal, "Compile Failure: " + oException.Message);
            }
            return mBestResult;
        }

        /// <summary>
        /// Figures out all of the possible compile files we have for these families
        /// </summary>
        /// <param name="productFamily">i.e. Welririx.LandManagement etc</param>
        /// <param name="compileFiles"></param>
        /// <returns></returns>
        private Result GetInterfaceFiles(string productFamily, string generatedRootPath, out StringCollection compileFiles)
        {
            // The result can be an empty collection when neither file exists. Missing files are
            // skipped without an error.
            Result result = Result.Success;
            compileFiles = new StringCollection();
            try
            {
                string pfPath = productFamily.Replace(".", "\\");
                string rootPath = Path.Combine(generatedRootPath, pfPath);

                // Add the concepts for now.
                string bo = Path.Combine(rootPath, productFamily + "_BusObjs.cs");
                string bd = Path.Combine(rootPath, productFamily + "_BusObjsDerived.cs");
                if (File.Exists(bo)) compileFiles.Add(bo);
                if (File.Exists(bd)) compileFiles.Add(bd);
            }
            catch (Exception e)
            {
                result = new Result(-1L, ResultSeverity.Fatal, e);
            }
            return result;

        }

		/// <summary>
		/// This method adds the object references for the specified BusObjs(Product Family).
		/// This is basically how assemblies can use other assemblies... they need to be referenced so that the
		/// compiler can figure things out.  this method takes out the duplicate references to a given product 
		/// families, so that we can do stuff like:
		/// 
		/// Welririx/BusObjs.AGENCY.LandManagement
		/// Welririx/BusObjs.Code.LandManagement
		/// 
		/// Without it barfing over 2 references to Welririx.LandManagement in our list.
		/// </summary>
		/// <param name="sAgencyOwner">Who's agency schema is this dll for? (WELRIRIX, CLIENT, AGENCY, etc)</param>
		/// <param name="sProductFamily">what product family are we creating the dll for? (i.e. Welririx.LandManagement)</param>
		/// <param name="aReferencedBusObjs">What business objects are referenced?</param>
		/// <param name="oReferences">Output, created dll references that can be fed to the compiler.</param>
		/// <returns>Did it work?</returns>
		private Result AddSpecificReferences(string sAgencyOwner,
			string sProductFamily, ArrayList aReferencedBusObjs,
			StringCollection oReferences)
		{
			Result mBestResult = Result.Success;
			// This table holds the assembly paths already added and is used to drop duplicate
			// references.
			Hashtable oProductFamiliesAdded = new Hashtable(0);

			foreach (string sBusObjName in aReferencedBusObjs)
			{
				Moniker oMoniker = null;
				// Every name must contain a dot, or Substring(0, -1) throws. A name like
				// "AGENCY.LandManagement.Parcel" is cut to "AGENCY.LANDMANAGEMENT" and skipped
				// when it equals owner.family, so an assembly never references itself.
				if ((sBusObjName.ToUpper().Substring(0, sBusObjName.LastIndexOf(".")).CompareTo(
								sAgencyOwner.ToUpper() + "." + sProductFamily.ToUpper()) != 0))
				{
					string sProductFamilyRef = null;

					// Hack for Base.dll.  Ideally, we would not reference this for find converters
					// and other things, but because I got the genius bright idea to have BUs reference
					// other BUs to get their metadata, this is really really hard.  I have dedecated a whole
					// day to trying to figure out how to fix this, and I hate the geniuses.
					if (!sBusObjName.ToUpper().StartsWith("WELRIRIX."))
					{
						mBestResult = ServerApplication.GetMoniker(sBusObjName, false, ref oMoniker);
						if (mBestResult.IsSuccess)
						{
							sProductFamilyRef = oMoniker.AssemblyPath;
						}

						// Two business objects from the same family resolve to one AssemblyPath,
						// so it is added only once.
						if (mBestResult.IsSuccess && !oProductFamiliesAdded.Contains(sProductFamilyRef))
						{
							oProductFamiliesAdded.Add(sProductFamilyRef, null);
							oReferences.Add(sProductFamilyRef);
						}
					}
					// The first moniker failure stops the loop and is returned. References added
					// before it stay in oReferences.
					if (mBestResult.HasFailed)
					{
						break;
					}
				}
			}
			return mBestResult;
		}
		#endregion Compiler Helpers
	}
}
