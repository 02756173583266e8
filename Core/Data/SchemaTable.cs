using System.Collections.Generic;

namespace Welririx.Core.Data
{
    /// <summary>
    /// METADATA.DBTABLE.TABLETYPE letters, as the generated schema casts them.
    /// </summary>
    public enum TableType
    {
        SimpleAsset = 'S',
        EquipmentAsset = 'E',
        MainlineAsset = 'M',
        SegmentAsset = 'N',
        CompoundAsset = 'P',
        LinearAsset = 'R',
        Code = 'C',
        Table = 'T',
        Link = 'L',
        View = 'V',
        AttachmentLink = 'A',
        TransactionCore = 'I'
    }

    /// <summary>
    /// A business object's table as the generated GetSchemaTable describes it; Owner is the product
    /// family, whose schema is the family name with '.' turned to '_'.
    /// </summary>
    public class SchemaTable
    {
        public string Name { get; set; }
        public string Owner { get; set; }
        public string CommonID { get; set; }
        public string ProductFamily { get; set; }
        public bool HasNullRec { get; set; }
        public string Moniker { get; set; }
        public TableType TableType { get; set; }

        /// <summary>The columns by name.</summary>
        public Dictionary<string, SchemaColumn> Columns { get; } = new Dictionary<string, SchemaColumn>();

        /// <summary>The primary key's column names, in key order.</summary>
        public List<string> PrimaryKeyColl { get; } = new List<string>();

        /// <summary>The CommonIDs of the unique constraints' columns.</summary>
        public List<string> UniqueConstraintColl { get; } = new List<string>();
    }

    /// <summary>
    /// One column of a SchemaTable; DataType is the METADATA.DBCOLUMN.SQLTYPE letter.
    /// </summary>
    public class SchemaColumn
    {
        public string Name { get; set; }
        public string CommonID { get; set; }
        public string DataType { get; set; }
        public SchemaTable ParentObject { get; set; }
        public int Length { get; set; }
        public int UseSearchOrder { get; set; }
        public int ShowSearchOrder { get; set; }
        public string DefaultValue { get; set; }
        public bool HasCheckConstraint { get; set; }

        /// <summary>"PRIMARY" or "UNIQUE" when the column is in such a constraint.</summary>
        public string Key { get; set; }

        /// <summary>The referenced "Family.TABLE", its "Family.CommonID" and column, for a foreign key column.</summary>
        public string FKey { get; set; }
        public string FKeyAsCommonID { get; set; }
        public string FKeyColName { get; set; }
    }
}
