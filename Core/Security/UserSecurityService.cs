namespace Welririx.Core.Security
{
    /// <summary>
    /// Runs work in a user's security context.
    /// </summary>
    public class UserSecurityService
    {
    }
}
