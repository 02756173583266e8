namespace Welririx.Core.Business
{
    /// <summary>
    /// Base of the link-table business-object collections.
    /// </summary>
    public class LinkComponentCollection : ComponentCollection
    {
    }
}
