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

        /// <summary>
        /// Loads an XML file; sRootName names the document (the caller's label, not checked against the root:
        /// a compiler's XML doc file, root "doc", is read as "XMLCommentFile").
        /// A missing file or unreadable XML fails, and oDoc stays null.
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
            oDoc = oLoaded;
            return Result.Success;
        }
    }
}
