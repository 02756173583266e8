namespace Welririx.Core
{
    /// <summary>
    /// Codes of the framework's standard messages; callers cast them to long as Result codes.
    /// </summary>
    public enum ResultMessages : long
    {
        FileNotFound = 110003001
    }
}
