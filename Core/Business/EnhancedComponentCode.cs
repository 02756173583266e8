namespace Welririx.Core.Business
{
    /// <summary>
    /// Base of the enhanced code-table business objects.
    /// </summary>
    public class EnhancedComponentCode : ComponentCode
    {
    }
}
