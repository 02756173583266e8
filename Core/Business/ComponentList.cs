namespace Welririx.Core.Business
{
    /// <summary>
    /// A plain list of business objects.
    /// </summary>
    public class ComponentList : IComponentCollection
    {
    }
}
