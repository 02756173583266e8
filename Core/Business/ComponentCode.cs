namespace Welririx.Core.Business
{
    /// <summary>
    /// Base of the code-table business objects.
    /// </summary>
    public class ComponentCode : Component
    {
    }
}
