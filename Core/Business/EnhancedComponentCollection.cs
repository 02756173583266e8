namespace Welririx.Core.Business
{
    /// <summary>
    /// Base of the enhanced business-object collections.
    /// </summary>
    public class EnhancedComponentCollection : ComponentCollection
    {
    }
}
