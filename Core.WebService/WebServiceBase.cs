using System;
using System.Web.Security;
using System.Web.Services;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.Resources;

namespace Welririx.Core.WebServiceUtilities
{
    /// <summary>
    /// Base of the generated web services: checks the caller's ticket, knows the user it names and readies
    /// the components clients send.
    /// </summary>
    public class WebServiceBase : WebService
    {
        /// <summary>The XML namespace of the web services.</summary>
        public const string WelririxNamespace = "http://welririx.com/webservices/";

        private const long ERR_InvalidTicket = 120001001;

        private IAccessUser m_oCurrentUser = new TicketUser("");

        /// <summary>The user the ticket names; an anonymous user (empty name) until a ticket is valid.</summary>
        public IAccessUser CurrentUser
        {
            get { return m_oCurrentUser; }
        }

        /// <summary>
        /// Checks an ASP.NET forms-authentication ticket (FormsAuthentication.Encrypt of the host's login):
        /// one that decrypts and has not expired makes its name the CurrentUser; any other fails.
        /// </summary>
        protected Result ValidateTicket(string sTicket)
        {
            FormsAuthenticationTicket oTicket = null;
            try
            {
                oTicket = FormsAuthentication.Decrypt(sTicket);
            }
            catch (Exception)
            {
                // Empty, malformed or foreign text, or no ASP.NET host to decrypt with.
            }
            if (oTicket == null || oTicket.Expired)
            {
                return new Result(ERR_InvalidTicket, ResultSeverity.Error, WebServiceMessages.InvalidTicket);
            }
            m_oCurrentUser = new TicketUser(oTicket.Name);
            return Result.Success;
        }

        /// <summary>
        /// The component a client sent, ready for work: a Component without a database gets the
        /// application's (ServerApplication.ApplicationProvider). Null stays null.
        /// </summary>
        protected IComponent InitComponent(IComponent oComponent)
        {
            Component oBusinessObject = oComponent as Component;
            if (oBusinessObject != null && oBusinessObject.Provider == null)
            {
                oBusinessObject.Provider = ServerApplication.ApplicationProvider;
            }
            return oComponent;
        }

        /// <summary>
        /// Loads into oCollection (made as the collection of sMoniker for the current user when null) at most
        /// iMaxRecords rows (0: all) that meet oSearch, with only the columns aColumnsToReturn.
        /// </summary>
        protected Result LoadSlimComponent(string sMoniker, string[] aColumnsToReturn, ref IComponentCollection oCollection, int iMaxRecords, SearchFieldCollection oSearch)
        {
            return LoadSlimComponent(sMoniker, aColumnsToReturn, ref oCollection, iMaxRecords, oSearch, null);
        }

        /// <summary>As the other LoadSlimComponent, the rows ordered by oOrder.</summary>
        protected Result LoadSlimComponent(string sMoniker, string[] aColumnsToReturn, ref IComponentCollection oCollection, int iMaxRecords, SearchFieldCollection oSearch, SearchFieldCollection oOrder)
        {
            if (oCollection == null)
            {
                oCollection = (IComponentCollection)InitComponent(ServerApplication.NewComponent(sMoniker + "Collection", null, CurrentUser));
            }
            ComponentCollection oComponents = (ComponentCollection)oCollection;
            oComponents.MaxRecords = iMaxRecords;
            return oComponents.Load(aColumnsToReturn, oSearch == null ? null : oSearch.Build(oComponents),
                oOrder == null ? null : oOrder.Build(oComponents), true, true);
        }

        /// <summary>A user known by the name its ticket carries.</summary>
        private class TicketUser : IAccessUser
        {
            public TicketUser(string sUserName)
            {
                UserName = sUserName;
            }

            public string UserName { get; private set; }
        }
    }
}
