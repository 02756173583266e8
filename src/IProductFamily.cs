using Welririx.Core;

namespace Welririx.MetaData
{
    /// <summary>
    /// The generated business object of a METADATA.PRODUCTFAMILY row, loaded by its key.
    /// </summary>
    public interface IProductFamily : IProductFamilyBase
    {
        int ProductFamilyKey { get; set; }

        Result LoadByKey();
    }

    public interface IProductFamilyBase
    {
        string Name { get; }
    }
}
