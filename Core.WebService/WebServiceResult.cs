using System;

namespace Welririx.Core.WebServiceUtilities
{
    /// <summary>
    /// What a web method gives the client: the Result's code, severity and text, or the exception's.
    /// </summary>
    [Serializable]
    public class WebServiceResult
    {
        private const long ERR_Exception = 120001002;

        /// <summary>For the XML serializer.</summary>
        public WebServiceResult()
        {
        }

        public WebServiceResult(Result oResult)
        {
            Code = oResult.Code;
            Severity = oResult.Severity;
            Description = Converter.ResultToString(oResult);
        }

        public WebServiceResult(Exception oException)
        {
            Code = ERR_Exception;
            Severity = ResultSeverity.FatalError;
            Description = oException.Message;
        }

        public long Code { get; set; }

        public ResultSeverity Severity { get; set; }

        public string Description { get; set; }
    }
}
