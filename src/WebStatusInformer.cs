/*
 * Implements IStatusInformer with methods that discard every status text, message and result they
 * receive, so callers only ever get fixed replies.
 */
using Welririx.Core;

namespace Welririx.MetaData
{
    public class WebStatusInformer : IStatusInformer
    {
        #region Methods

        public void SetStatusInformation(string sText)
        {
        }

        public void SendMessageOut(string sMessage)
        {
        }

        public string GetMessageOut()
        {
            return "";
        }

        public void SendResultOut(Result oResult)
        {
        }

        public Result GetResultOut()
        {
            // Always returns success, whatever result was last passed to SendResultOut.
            return Result.Success;
        }

        public void SendMessageIn(string sMessage)
        {
        }

        public string GetMessageIn()
        {
            return "";
        }

        #endregion

        /// <summary>
        /// Ignores the Debug flag as well as the text, so both overloads behave identically.
        /// </summary>
        public void SetStatusInformation(string sText, bool Debug)
        {}
    }
}
