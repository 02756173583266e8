namespace Welririx.Core.Business
{
    /// <summary>
    /// Base of the enhanced business objects.
    /// </summary>
    public class EnhancedComponent : Component
    {
    }
}
