namespace Welririx.Core.Business
{
    /// <summary>
    /// The data store behind a business object.
    /// </summary>
    public interface IComponentData
    {
    }
}
