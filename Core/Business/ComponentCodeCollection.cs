namespace Welririx.Core.Business
{
    /// <summary>
    /// Base of the code-table business-object collections.
    /// </summary>
    public class ComponentCodeCollection : ComponentCollection
    {
    }
}
