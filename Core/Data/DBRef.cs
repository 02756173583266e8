namespace Welririx.Core.Data
{
    /// <summary>
    /// A column of a table: a business object's key and identifier columns.
    /// </summary>
    public class DBRef
    {
        public DBRef(string sTableName, string sColumnName)
        {
            TableName = sTableName;
            ColumnName = sColumnName;
        }

        public string TableName { get; private set; }

        public string ColumnName { get; private set; }
    }

    /// <summary>
    /// A business object's foreign key column and the parent table's column it references.
    /// </summary>
    public class DBParentLinkage
    {
        public DBParentLinkage(string sColumnName, string sParentColumnName, string sParentTableName)
        {
            ColumnName = sColumnName;
            ParentColumnName = sParentColumnName;
            ParentTableName = sParentTableName;
        }

        public string ColumnName { get; private set; }

        public string ParentColumnName { get; private set; }

        public string ParentTableName { get; private set; }
    }

    /// <summary>
    /// The values the generated data stores hold for a NULL column; a value equal to one is stored as NULL.
    /// </summary>
    public static class NullDefault
    {
        public const string StringDefault = "";
        public const bool BoolDefault = false;
        public const decimal DecimalDefault = 0m;
        public const short ShortDefault = 0;
        public const int IntDefault = 0;
        public const double DoubleDefault = 0d;
        public static readonly System.DateTime DateTimeDefault = System.DateTime.MinValue;
    }

    /// <summary>
    /// The key of a table's null record (CDBStmtGen inserts it with key 1, or ' ' for a text key).
    /// </summary>
    public static class DBNullRec
    {
        public const int Value = 1;
        public const string StrValue = " ";
    }

    /// <summary>
    /// A foreign key between two tables as the generated GetFKRelationships records it.
    /// </summary>
    public class CRelation
    {
        public string Name { get; set; }
        public string FromProdFamAndTable { get; set; }
        public string FromKey { get; set; }
        public string ToProdFamAndTable { get; set; }
        public string ToKey { get; set; }
        public string CommonID { get; set; }
    }

    /// <summary>
    /// Foreign key relations by name.
    /// </summary>
    public class RelationPool : System.Collections.Generic.Dictionary<string, CRelation>
    {
    }
}
