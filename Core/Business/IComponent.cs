namespace Welririx.Core.Business
{
    /// <summary>
    /// A business object; a generated foreign-key property of its interface type checks the record it refers to.
    /// </summary>
    public interface IComponent
    {
        bool IsLoaded { get; }

        bool IsEffective { get; }

        bool IsNullRec { get; }

        Result CheckInDatabase();

        Result CheckRequiredIDs();
    }
}
