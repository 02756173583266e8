namespace Welririx.Core.Data
{
    /// <summary>
    /// METADATA.DBTABLE.STATUS codes; NORMAL and CHANGING are the deployable ones.
    /// </summary>
    public enum StatusTypes
    {
        NORMAL = 1,
        TABLE_DELETE_REQUESTED = 2,
        CHANGING = 3,
        TABLE_REBUILD_REQUESTED = 4
    }

    /// <summary>
    /// Result codes of the code-generation and export validation.
    /// </summary>
    public enum DBGenStatus : long
    {
        PF_CORE_CAN_NOT_REFERENCE_OTHER_PFS = 29101,
        TABLE_NEEDS_A_PRIMARY_KEY = 29102,
        TABLE_CAN_NOT_HAVE_MULTIPLE_PRIMARY_KEYS = 29103,
        FK_LINKS_PK_ONLY = 29104
    }

    /// <summary>
    /// Result codes of statement handling.
    /// </summary>
    public enum ResultStatus : long
    {
        COULD_NOT_PARSE_SQL = 29201
    }
}
