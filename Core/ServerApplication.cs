using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Xml;
using Welririx.Core.AccessControl;
using Welririx.Core.AgencyUtils;
using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.Core
{
    /// <summary>
    /// The application server: its install root, the component factory and the lookup of
    /// business-object families and types.
    /// </summary>
    public static class ServerApplication
    {
        private const string KEY_Path = "ServerApplication.Path";
        private const string KEY_Database = "Database";

        private const long ERR_ComponentNotFound = 110006001;
        private const long ERR_ComponentNotCreated = 110006002;
        private const long ERR_NotAComponent = 110006003;
        private const long ERR_BadBusinessObjectName = 110006004;
        private const long ERR_NoFamilyDll = 110006005;
        private const long ERR_TypeNotFound = 110006006;
        private const long ERR_LoadFamilyAssembly = 110006007;

        private static CDBProvider m_oProvider;

        /// <summary>
        /// The install root, without a trailing separator: appSetting "ServerApplication.Path"
        /// (relative to the application's base folder), else the folder above the one holding Core.dll.
        /// </summary>
        public static string Path
        {
            get
            {
                string sPath = ConfigurationManager.AppSettings[KEY_Path];
                if (string.IsNullOrEmpty(sPath) || sPath.Trim().Length == 0)
                {
                    sPath = System.IO.Path.Combine(GetCoreFolder(), "..");
                }
                else
                {
                    sPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, sPath.Trim());
                }
                sPath = System.IO.Path.GetFullPath(sPath);
                string sRoot = System.IO.Path.GetPathRoot(sPath);
                while (sPath.Length > sRoot.Length
                    && (sPath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString())
                        || sPath.EndsWith(System.IO.Path.AltDirectorySeparatorChar.ToString())))
                {
                    sPath = sPath.Substring(0, sPath.Length - 1);
                }
                return sPath;
            }
        }

        /// <summary>The value as an int; null and DBNull give 0.</summary>
        public static int GetInt(object oValue)
        {
            if (oValue == null || oValue is DBNull) { return 0; }
            return Convert.ToInt32(oValue);
        }

        /// <summary>
        /// Writes an entry to the application's trace log (System.Diagnostics.Trace, under sCategory):
        /// "user severity code: message".
        /// </summary>
        public static void LogEntry(string sCategory, string sUser, ResultSeverity eSeverity, long lCode, string sMessage)
        {
            System.Diagnostics.Trace.WriteLine(sUser + " " + eSeverity + " " + lCode + ": " + sMessage, sCategory);
        }

        /// <summary>The server's current local time.</summary>
        public static DateTime GetDateNow()
        {
            return DateTime.Now;
        }

        /// <summary>
        /// Creates the component whose class has the full name sComponentName, a Component with the
        /// application's database as its Provider; null when no loaded assembly holds it, or it cannot be
        /// created.
        /// </summary>
        public static IComponent NewComponent(string sComponentName, object oArg2, IAccessUser oUser)
        {
            IComponent oComponent = null;
            Result oResult = NewProviderlessComponent(sComponentName, ref oComponent);
            if (oComponent is Component)
            {
                ((Component)oComponent).Provider = ApplicationProvider;
            }
            return oResult.IsSuccess ? oComponent : null;
        }

        /// <summary>
        /// The application's database: the connection string that appSetting "Database" names, made once.
        /// </summary>
        public static CDBProvider ApplicationProvider
        {
            get
            {
                if (m_oProvider == null)
                {
                    m_oProvider = new CDBProvider(ConfigurationManager.AppSettings[KEY_Database]);
                }
                return m_oProvider;
            }
        }

        /// <summary>
        /// Creates the component whose class has the full name sComponentName, with no provider, from
        /// the program's loaded assemblies. Fails, and
        /// leaves oComponent null, when the class is not found, cannot be created or is no IComponent.
        /// </summary>
        public static Result NewProviderlessComponent(string sComponentName, ref IComponent oComponent)
        {
            oComponent = null;
            Type oType = string.IsNullOrEmpty(sComponentName) ? null : FindLoadedType(sComponentName, false);
            if (oType == null)
            {
                return new Result(ERR_ComponentNotFound, ResultSeverity.Error, "Component " + sComponentName + " was not found.");
            }
            object oInstance;
            try
            {
                oInstance = Activator.CreateInstance(oType);
            }
            catch (Exception oException)
            {
                return new Result(ERR_ComponentNotCreated, ResultSeverity.Error, "Component " + sComponentName + " could not be created.", oException);
            }
            oComponent = oInstance as IComponent;
            if (oComponent == null)
            {
                return new Result(ERR_NotAComponent, ResultSeverity.Error, sComponentName + " is not a component.");
            }
            return Result.Success;
        }

        /// <summary>
        /// The agency's business object sMoniker that personalizes oParent: made with the parent's
        /// Provider, given the parent's values of its key columns and loaded by that key (NoDataFound
        /// when the agency has no row for it yet).
        /// </summary>
        public static Result LoadPersonalizedComponent(string sMoniker, IComponent oParent, out IEnhancedComponent oComponent)
        {
            oComponent = null;
            Component oParentComponent = oParent as Component;
            Component oNew;
            Result oResult = Component.CreateComponent(sMoniker, null, oParentComponent == null ? null : oParentComponent.Provider, out oNew);
            if (oResult.IsSuccess && !(oNew is IEnhancedComponent))
            {
                return new Result(ERR_NotAComponent, ResultSeverity.Error, sMoniker + " is not an enhanced component.");
            }
            if (oResult.IsSuccess && oParentComponent != null)
            {
                oResult = oNew.LoadByKeyOf(oParentComponent);
            }
            if (oResult.IsSuccess)
            {
                oComponent = (IEnhancedComponent)oNew;
            }
            return oResult;
        }

        /// <summary>
        /// The moniker of the family a business-object name ("Owner.Family.CommonID" or "Owner.Family")
        /// names. The assembly is set only when it is already loaded.
        /// </summary>
        public static Result GetMoniker(string sName, out Moniker oMoniker)
        {
            oMoniker = null;
            return GetMoniker(sName, false, ref oMoniker);
        }

        /// <summary>
        /// The moniker of the family a business-object name ("Owner.Family.CommonID" or "Owner.Family")
        /// names: the DLL registered for the family in the agency configuration, under
        /// AgencyConfig.PhysicalAssemblyPath. The assembly is set when already loaded, or loaded from
        /// that path when bLoadAssembly is true. Fails when no family DLL is registered.
        /// </summary>
        public static Result GetMoniker(string sName, bool bLoadAssembly, ref Moniker oMoniker)
        {
            oMoniker = null;
            int iOwnerEnd = sName == null ? -1 : sName.IndexOf('.');
            if (iOwnerEnd <= 0 || iOwnerEnd == sName.Length - 1)
            {
                return new Result(ERR_BadBusinessObjectName, ResultSeverity.Error, "'" + sName + "' does not name a business-object family.");
            }
            XmlDocument oDoc;
            Result oResult = AgencyConfig.ReadDocument(out oDoc);
            if (oResult.HasFailed) { return oResult; }

            // The owner is the first part; the family is the rest, or the rest less its last part
            // (the CommonID). Family names may hold dots, so the longest registered one wins.
            string sFamilyAndMore = sName.Substring(iOwnerEnd + 1);
            XmlElement oFamily = null;
            while (oFamily == null && sFamilyAndMore.Length > 0)
            {
                oFamily = AgencyConfig.FindFamily(oDoc, sFamilyAndMore, true);
                int iLastDot = sFamilyAndMore.LastIndexOf('.');
                sFamilyAndMore = iLastDot < 0 ? string.Empty : sFamilyAndMore.Substring(0, iLastDot);
            }
            string sDll = oFamily == null ? string.Empty : oFamily.GetAttribute("dll").Trim();
            if (sDll.Length == 0)
            {
                return new Result(ERR_NoFamilyDll, ResultSeverity.Error, "No family DLL is registered for '" + sName + "'.");
            }

            string sAssemblyPath;
            try
            {
                sAssemblyPath = System.IO.Path.GetFullPath(AgencyConfig.PhysicalAssemblyPath + sDll);
            }
            catch (Exception oException)
            {
                return new Result(ERR_NoFamilyDll, ResultSeverity.Error, "The DLL of '" + sName + "' cannot be placed.", oException);
            }
            string sAssemblyName = System.IO.Path.GetFileNameWithoutExtension(sDll);
            Assembly oAssembly = FindLoadedAssembly(sAssemblyPath, sAssemblyName);
            if (oAssembly == null && bLoadAssembly)
            {
                try
                {
                    oAssembly = Assembly.LoadFrom(sAssemblyPath);
                }
                catch (Exception oException)
                {
                    return new Result(ERR_LoadFamilyAssembly, ResultSeverity.Error, "Could not load " + sAssemblyPath, oException);
                }
            }
            oMoniker = new Moniker(sAssemblyPath, sAssemblyName, oAssembly);
            return Result.Success;
        }

        /// <summary>
        /// Resolves a type by full name through Type.GetType, the loaded assemblies, then the
        /// assembly of the family the name belongs to (loaded from its path if need be). Case is
        /// ignored when there is no exact match. Fails, with oType null, when none holds it.
        /// </summary>
        public static Result GetType(string sTypeName, out Type oType)
        {
            oType = null;
            if (string.IsNullOrEmpty(sTypeName))
            {
                return new Result(ERR_TypeNotFound, ResultSeverity.Error, "No type name given.");
            }
            oType = Type.GetType(sTypeName, false, true);
            if (oType == null)
            {
                oType = FindLoadedType(sTypeName, true);
            }
            if (oType == null)
            {
                Moniker oMoniker = null;
                Result oResult = GetMoniker(sTypeName, true, ref oMoniker);
                if (oResult.IsSuccess && oMoniker.Assembly != null)
                {
                    oType = oMoniker.Assembly.GetType(sTypeName, false, true);
                }
            }
            if (oType == null)
            {
                return new Result(ERR_TypeNotFound, ResultSeverity.Error, "Type " + sTypeName + " was not found.");
            }
            return Result.Success;
        }

        private static Type FindLoadedType(string sTypeName, bool bIgnoreCase)
        {
            Assembly[] aAssemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly oAssembly in aAssemblies)
            {
                Type oType = oAssembly.GetType(sTypeName, false, false);
                if (oType != null) { return oType; }
            }
            if (bIgnoreCase)
            {
                foreach (Assembly oAssembly in aAssemblies)
                {
                    Type oType = oAssembly.GetType(sTypeName, false, true);
                    if (oType != null) { return oType; }
                }
            }
            return null;
        }

        /// <summary>
        /// The loaded assembly read from sAssemblyPath, else the one named sAssemblyName; null if none.
        /// </summary>
        private static Assembly FindLoadedAssembly(string sAssemblyPath, string sAssemblyName)
        {
            Assembly oByName = null;
            foreach (Assembly oAssembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (oAssembly.IsDynamic) { continue; }
                if (string.Equals(GetLocation(oAssembly), sAssemblyPath, StringComparison.Ordinal)) { return oAssembly; }
                if (oByName == null && string.Equals(oAssembly.GetName().Name, sAssemblyName, StringComparison.OrdinalIgnoreCase))
                {
                    oByName = oAssembly;
                }
            }
            return oByName;
        }

        private static string GetLocation(Assembly oAssembly)
        {
            try
            {
                string sLocation = oAssembly.Location;
                return string.IsNullOrEmpty(sLocation) ? string.Empty : System.IO.Path.GetFullPath(sLocation);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>The folder that holds Core.dll.</summary>
        private static string GetCoreFolder()
        {
            return System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(typeof(ServerApplication).Assembly.Location));
        }
    }
}
