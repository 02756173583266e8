namespace Welririx.Core.Business
{
    /// <summary>
    /// Base of the business-object collections.
    /// </summary>
    public class ComponentCollection : IComponentCollection
    {
    }
}
