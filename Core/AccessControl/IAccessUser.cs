namespace Welririx.Core.AccessControl
{
    /// <summary>
    /// The user a component works for.
    /// </summary>
    public interface IAccessUser
    {
        /// <summary>The user's login name.</summary>
        string UserName { get; }
    }
}
