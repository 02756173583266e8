using System.Collections.Generic;
using System.Security.Principal;
using System.Threading;
using Welririx.Core.AccessControl;

namespace Welririx.Core.Security
{
    /// <summary>
    /// Runs work in a user's security context.
    /// </summary>
    public class UserSecurityService
    {
        [System.ThreadStatic]
        private static Stack<IPrincipal> m_aPrevious;

        /// <summary>
        /// Runs the calling thread as oUser (Thread.CurrentPrincipal, a role-less principal of the user's
        /// name) until the matching ExitUserSecurityContext.
        /// </summary>
        public static void EnterUserSecurityContext(IAccessUser oUser)
        {
            if (m_aPrevious == null)
            {
                m_aPrevious = new Stack<IPrincipal>();
            }
            m_aPrevious.Push(Thread.CurrentPrincipal);
            Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity(oUser.UserName), new string[0]);
        }

        /// <summary>Gives the thread back the principal it had before the last EnterUserSecurityContext.</summary>
        public static void ExitUserSecurityContext()
        {
            if (m_aPrevious != null && m_aPrevious.Count > 0)
            {
                Thread.CurrentPrincipal = m_aPrevious.Pop();
            }
        }
    }
}
