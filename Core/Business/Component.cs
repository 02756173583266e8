namespace Welririx.Core.Business
{
    /// <summary>
    /// Base of the business objects.
    /// </summary>
    public class Component : IComponent
    {
    }
}
