namespace Welririx.Property
{
    /// <summary>
    /// A collection of address business objects.
    /// </summary>
    public interface IAddressCollection
    {
    }
}
