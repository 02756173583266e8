namespace Welririx.Core.Business
{
    /// <summary>
    /// Base of the link-table business objects.
    /// </summary>
    public class LinkComponent : Component
    {
    }
}
