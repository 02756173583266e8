namespace Welririx.Core.Business
{
    /// <summary>
    /// Base of the enhanced link-table business-object collections.
    /// </summary>
    public class EnhancedLinkComponentCollection : LinkComponentCollection
    {
    }
}
