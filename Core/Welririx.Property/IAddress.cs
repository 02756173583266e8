namespace Welririx.Property
{
    /// <summary>
    /// An address business object.
    /// </summary>
    public interface IAddress
    {
    }
}
