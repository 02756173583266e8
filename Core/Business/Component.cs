using Welririx.Core.Data;

namespace Welririx.Core.Business
{
    /// <summary>
    /// Base of the business objects.
    /// </summary>
    public class Component : IComponent
    {
        /// <summary>The database the component reads; ServerApplication.NewComponent gives it the application's.</summary>
        public CDBProvider Provider { get; set; }
    }
}
