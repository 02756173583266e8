using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Xml;

namespace Welririx.Core.AgencyUtils
{
    /// <summary>
    /// The agency's folders and its configuration document. The folders come from appSettings
    /// (relative values are taken under ServerApplication.Path). The document (appSetting
    /// "AgencyConfig.File") records which DLL each business-object family was compiled into and which
    /// DLLs are locked:
    /// <code>
    /// &lt;AgencyConfig&gt;
    ///   &lt;Locks&gt;&lt;FILE name="x.dll"/&gt;&lt;/Locks&gt;
    ///   &lt;CompFiles&gt;&lt;FAMILY name="family" owner="owner" dll="file.dll"/&gt;&lt;/CompFiles&gt;
    /// &lt;/AgencyConfig&gt;
    /// </code>
    /// Families are keyed by their name alone, as the compiler edits them.
    /// </summary>
    public static class AgencyConfig
    {
        private const string KEY_GeneratedFilesPath = "AgencyConfig.GeneratedFilesPath";
        private const string KEY_AssemblyPath = "AgencyConfig.AssemblyPath";
        private const string KEY_TempFilePath = "AgencyConfig.TempFilePath";
        private const string KEY_File = "AgencyConfig.File";

        private const string ROOT_NODE = "AgencyConfig";
        private const string LOCKS_NODE = "Locks";
        private const string COMPFILES_NODE = "CompFiles";
        private const string FILE_NODE = "FILE";
        private const string FAMILY_NODE = "FAMILY";

        private const long ERR_ReadConfig = 110005001;
        private const long ERR_WriteConfig = 110005002;
        private const long ERR_NoDllName = 110005003;

        private static readonly object m_oFileLock = new object();

        /// <summary>Root of the generated source, ending with a directory separator.</summary>
        public static string PhysicalGeneratedFilesPath { get { return GetFolder(KEY_GeneratedFilesPath); } }

        /// <summary>Folder of the compiled family DLLs, ending with a directory separator.</summary>
        public static string PhysicalAssemblyPath { get { return GetFolder(KEY_AssemblyPath); } }

        /// <summary>Folder for temporary files, ending with a directory separator; created if missing.</summary>
        public static string PhysicalTempFilePath
        {
            get
            {
                string sPath = GetFolder(KEY_TempFilePath);
                if (!Directory.Exists(sPath))
                {
                    Directory.CreateDirectory(sPath);
                }
                return sPath;
            }
        }

        /// <summary>
        /// The DLL registered for the family, or null (and NoDataFound) when none is.
        /// </summary>
        public static Result GetCompFamilyFileName(string sAgencyOwner, string sProductFamily, ref string sDllName)
        {
            sDllName = null;
            XmlDocument oDoc;
            Result oResult = ReadDocument(out oDoc);
            if (oResult.HasFailed) { return oResult; }
            XmlElement oFamily = FindFamily(oDoc, sProductFamily, false);
            if (oFamily == null || oFamily.GetAttribute("dll").Trim().Length == 0) { return Result.NoDataFound; }
            sDllName = oFamily.GetAttribute("dll");
            return Result.Success;
        }

        /// <summary>
        /// The build index for a new DLL of the family: sDllName "A.B.dll" becomes "A.B&lt;index&gt;.dll",
        /// and the index is one above the highest found in the family's registered DLL and the locked
        /// DLLs of that stem, so the new name differs from all of them.
        /// </summary>
        public static Result GetIdentityNumberString(string sProductFamily, string sDllName, ref string sIdentityNumber)
        {
            if (string.IsNullOrEmpty(sDllName))
            {
                return new Result(ERR_NoDllName, ResultSeverity.Error, "No DLL name given for family " + sProductFamily);
            }
            XmlDocument oDoc;
            Result oResult = ReadDocument(out oDoc);
            if (oResult.HasFailed) { return oResult; }

            string sStem = sDllName.EndsWith(".dll", StringComparison.OrdinalIgnoreCase)
                ? sDllName.Substring(0, sDllName.Length - 4)
                : sDllName;
            int iHighest = 0;
            XmlElement oFamily = FindFamily(oDoc, sProductFamily, false);
            if (oFamily != null)
            {
                iHighest = Math.Max(iHighest, GetIndex(sStem, oFamily.GetAttribute("dll")));
            }
            XmlNode oLocks = GetLocksNode(oDoc, false);
            if (oLocks != null)
            {
                foreach (XmlNode oFile in oLocks.ChildNodes)
                {
                    XmlElement oFileElement = oFile as XmlElement;
                    if (oFileElement != null && oFileElement.Name == FILE_NODE)
                    {
                        iHighest = Math.Max(iHighest, GetIndex(sStem, oFileElement.GetAttribute("name")));
                    }
                }
            }
            sIdentityNumber = (iHighest + 1).ToString(CultureInfo.InvariantCulture);
            return Result.Success;
        }

        /// <summary>
        /// Registers the family's DLL (the entry of that name is updated if there is one) and saves.
        /// </summary>
        public static Result AddCompFile(string sAgencyOwner, string sProductFamily, string sDllName)
        {
            try
            {
                lock (m_oFileLock)
                {
                    XmlDocument oDoc = OpenDocToWrite();
                    XmlElement oFamily = FindFamily(oDoc, sProductFamily, false);
                    if (oFamily == null)
                    {
                        oFamily = oDoc.CreateElement(FAMILY_NODE);
                        oFamily.SetAttribute("name", sProductFamily);
                        GetCompFilesNode(oDoc, true).AppendChild(oFamily);
                    }
                    oFamily.SetAttribute("owner", sAgencyOwner);
                    oFamily.SetAttribute("dll", sDllName);
                    SaveDocument(oDoc);
                }
            }
            catch (Exception oException)
            {
                return new Result(ERR_WriteConfig, ResultSeverity.Error, "Could not register " + sDllName + " for family " + sProductFamily, oException);
            }
            return Result.Success;
        }

        /// <summary>
        /// Adds the DLL to the locks node (once) and saves.
        /// </summary>
        public static void AddLockedAssembly(string sDllName)
        {
            lock (m_oFileLock)
            {
                XmlDocument oDoc = OpenDocToWrite();
                XmlNode oLocks = GetLocksNode(oDoc, true);
                foreach (XmlNode oFile in oLocks.ChildNodes)
                {
                    XmlElement oFileElement = oFile as XmlElement;
                    if (oFileElement != null && oFileElement.Name == FILE_NODE && oFileElement.GetAttribute("name") == sDllName)
                    {
                        return;
                    }
                }
                XmlElement oNew = oDoc.CreateElement(FILE_NODE);
                oNew.SetAttribute("name", sDllName);
                oLocks.AppendChild(oNew);
                SaveDocument(oDoc);
            }
        }

        /// <summary>
        /// The configuration document to edit; a new, empty one when the file does not exist yet.
        /// Save it with SaveDocument.
        /// </summary>
        public static XmlDocument OpenDocToWrite()
        {
            string sFile = GetConfigFile();
            XmlDocument oDoc = new XmlDocument();
            lock (m_oFileLock)
            {
                if (File.Exists(sFile))
                {
                    oDoc.Load(sFile);
                }
                else
                {
                    oDoc.AppendChild(oDoc.CreateXmlDeclaration("1.0", "utf-8", null));
                    oDoc.AppendChild(oDoc.CreateElement(ROOT_NODE));
                }
            }
            return oDoc;
        }

        /// <summary>The locks node (FILE children); created when missing and bCreate, else null.</summary>
        public static XmlNode GetLocksNode(XmlDocument oDoc, bool bCreate)
        {
            return GetSection(oDoc, LOCKS_NODE, bCreate);
        }

        /// <summary>The comp-files node (FAMILY children); created when missing and bCreate, else null.</summary>
        public static XmlNode GetCompFilesNode(XmlDocument oDoc, bool bCreate)
        {
            return GetSection(oDoc, COMPFILES_NODE, bCreate);
        }

        /// <summary>Writes the document to the configuration file, creating its folder if needed.</summary>
        public static void SaveDocument(XmlDocument oDoc)
        {
            if (oDoc == null) { throw new ArgumentNullException("oDoc"); }
            string sFile = GetConfigFile();
            lock (m_oFileLock)
            {
                string sFolder = Path.GetDirectoryName(sFile);
                if (!string.IsNullOrEmpty(sFolder) && !Directory.Exists(sFolder))
                {
                    Directory.CreateDirectory(sFolder);
                }
                oDoc.Save(sFile);
            }
        }

        /// <summary>
        /// The FAMILY element named sProductFamily, or null; with bIgnoreCase a case-insensitive match
        /// is taken when there is no exact one.
        /// </summary>
        internal static XmlElement FindFamily(XmlDocument oDoc, string sProductFamily, bool bIgnoreCase)
        {
            XmlNode oCompFiles = GetCompFilesNode(oDoc, false);
            if (oCompFiles == null || sProductFamily == null) { return null; }
            XmlElement oCaseless = null;
            foreach (XmlNode oNode in oCompFiles.ChildNodes)
            {
                XmlElement oFamily = oNode as XmlElement;
                if (oFamily == null || oFamily.Name != FAMILY_NODE) { continue; }
                string sName = oFamily.GetAttribute("name");
                if (sName == sProductFamily) { return oFamily; }
                if (bIgnoreCase && oCaseless == null && string.Equals(sName, sProductFamily, StringComparison.OrdinalIgnoreCase))
                {
                    oCaseless = oFamily;
                }
            }
            return oCaseless;
        }

        /// <summary>
        /// Reads the configuration document; an empty document when the file does not exist.
        /// </summary>
        internal static Result ReadDocument(out XmlDocument oDoc)
        {
            oDoc = null;
            try
            {
                oDoc = OpenDocToWrite();
            }
            catch (Exception oException)
            {
                return new Result(ERR_ReadConfig, ResultSeverity.Error, "Could not read the agency configuration", oException);
            }
            return Result.Success;
        }

        /// <summary>
        /// The index in sDllName when it is sStem + digits + ".dll" (case ignored), 0 otherwise.
        /// </summary>
        private static int GetIndex(string sStem, string sDllName)
        {
            if (string.IsNullOrEmpty(sDllName)
                || sDllName.Length < sStem.Length + 4
                || !sDllName.StartsWith(sStem, StringComparison.OrdinalIgnoreCase)
                || !sDllName.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
            {
                return 0;
            }
            string sDigits = sDllName.Substring(sStem.Length, sDllName.Length - sStem.Length - 4);
            int iIndex;
            if (sDigits.Length == 0
                || !int.TryParse(sDigits, NumberStyles.None, CultureInfo.InvariantCulture, out iIndex))
            {
                return 0;
            }
            return iIndex;
        }

        private static XmlNode GetSection(XmlDocument oDoc, string sName, bool bCreate)
        {
            if (oDoc == null) { return null; }
            XmlElement oRoot = oDoc.DocumentElement;
            if (oRoot == null)
            {
                if (!bCreate) { return null; }
                oRoot = oDoc.CreateElement(ROOT_NODE);
                oDoc.AppendChild(oRoot);
            }
            foreach (XmlNode oNode in oRoot.ChildNodes)
            {
                if (oNode.NodeType == XmlNodeType.Element && oNode.Name == sName) { return oNode; }
            }
            if (!bCreate) { return null; }
            return oRoot.AppendChild(oDoc.CreateElement(sName));
        }

        private static string GetConfigFile()
        {
            return ResolvePath(GetSetting(KEY_File));
        }

        /// <summary>The folder of the setting, full path, ending with a directory separator.</summary>
        private static string GetFolder(string sKey)
        {
            string sPath = ResolvePath(GetSetting(sKey));
            if (!sPath.EndsWith(Path.DirectorySeparatorChar.ToString()) && !sPath.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            {
                sPath += Path.DirectorySeparatorChar;
            }
            return sPath;
        }

        /// <summary>A relative path is taken under ServerApplication.Path.</summary>
        private static string ResolvePath(string sPath)
        {
            return Path.GetFullPath(Path.Combine(ServerApplication.Path, sPath));
        }

        private static string GetSetting(string sKey)
        {
            string sValue = ConfigurationManager.AppSettings[sKey];
            if (string.IsNullOrEmpty(sValue) || sValue.Trim().Length == 0)
            {
                throw new ConfigurationErrorsException("The appSetting " + sKey + " is not set.");
            }
            return sValue.Trim();
        }
    }
}
