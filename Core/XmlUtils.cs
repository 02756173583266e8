using System;
using System.IO;
using System.Xml;

namespace Welririx.Core
{
    /// <summary>
    /// XML file helpers.
    /// </summary>
    public static class XmlUtils
    {
        private const long ERR_LoadXMLFromFile = 110004001;
        private const long ERR_WrongRootElement = 110004002;

        /// <summary>
        /// Loads an XML file whose root element must be named sRootName (no check when it is empty).
        /// A missing file, unreadable XML or another root fails, and oDoc stays null.
        /// </summary>
        public static Result LoadXMLFromFile(string sFileName, string sRootName, out XmlDocument oDoc)
        {
            oDoc = null;
            if (string.IsNullOrEmpty(sFileName) || !File.Exists(sFileName))
            {
                return new Result((long)ResultMessages.FileNotFound, ResultSeverity.Error, "File not found: " + sFileName);
            }
            XmlDocument oLoaded = new XmlDocument();
            try
            {
                oLoaded.Load(sFileName);
            }
            catch (Exception oException)
            {
                return new Result(ERR_LoadXMLFromFile, ResultSeverity.Error, "Could not load XML file " + sFileName, oException);
            }
            if (!string.IsNullOrEmpty(sRootName)
                && (oLoaded.DocumentElement == null || oLoaded.DocumentElement.Name != sRootName))
            {
                return new Result(ERR_WrongRootElement, ResultSeverity.Error,
                    "XML file " + sFileName + " has root element '"
                    + (oLoaded.DocumentElement == null ? string.Empty : oLoaded.DocumentElement.Name)
                    + "', expected '" + sRootName + "'");
            }
            oDoc = oLoaded;
            return Result.Success;
        }
    }
}
