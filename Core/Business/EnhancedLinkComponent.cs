namespace Welririx.Core.Business
{
    /// <summary>
    /// Base of the enhanced link-table business objects.
    /// </summary>
    public class EnhancedLinkComponent : LinkComponent
    {
    }
}
