namespace Welririx.Core.Business
{
    /// <summary>
    /// A collection of business objects.
    /// </summary>
    public interface IComponentCollection
    {
    }
}
