namespace Welririx.Core.Business
{
    /// <summary>
    /// A business object.
    /// </summary>
    public interface IComponent
    {
    }
}
