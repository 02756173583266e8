/*
 * Builds SELECT statements over the METADATA tables, runs them, and reads cells from the rows they
 * return. Each subclass gives the base constructor a fixed SELECT with its joins, an optional
 * condition used on every load, a @TableKey condition and an ORDER BY list. LoadAll and LoadData
 * join these into one statement, run it through DataServices.ExecSQL, and keep the DataSet in
 * m_oDataSet when the call succeeds. The static getters take a DataRow and all read through
 * GetText, so a missing column gives error 6002 and DBNull gives null, false or 0. The ORDER BY
 * lists keep the rows of one constraint, index or table's columns next to each other.
 */
using System;
using System.Collections;
using System.Data;

namespace Welririx.Core.Data
{
    /// <summary>
    /// One set of METADATA rows in m_oDataSet.Tables[0]: LoadAll reads every row,
    /// LoadData(key) the rows of one table. Both return NoDataFound when no row is selected.
    /// </summary>
    public class MetaDataUtil
    {
        /// <summary>
        /// Replaced only by a successful load, so after a failed LoadAll or LoadData it keeps the
        /// previous set, or null if no load has succeeded yet.
        /// </summary>
        public DataSet m_oDataSet;

        protected readonly CDBProvider m_oProvider;
        /// <summary>
        /// These SQL pieces are fixed at construction and joined as plain text by Load; only the
        /// table key is passed as a parameter.
        /// </summary>
        private readonly string m_sSelect;
        private readonly string m_sWhere;
        private readonly string m_sTableFilter;
        private readonly string m_sOrderBy;

        /// <summary>
        /// sSelect is the SELECT with its FROM and joins, sWhere a condition every load adds (or null),
        /// sTableFilter the condition on @TableKey that LoadData adds, sOrderBy the ORDER BY list.
        /// </summary>
        protected MetaDataUtil(CDBProvider oProvider, string sSelect, string sWhere, string sTableFilter, string sOrderBy)
        {
            m_oProvider = oProvider;
            m_sSelect = sSelect;
            m_sWhere = sWhere;
            m_sTableFilter = sTableFilter;
            m_sOrderBy = sOrderBy;
        }

        /// <summary>
        /// Uses only the always-applied condition; when m_sWhere is null, as in every subclass
        /// except MDUtil_ChkConstraint_Domain, the statement has no WHERE and returns every joined
        /// row.
        /// </summary>
        public Result LoadAll()
        {
            return Load(m_sWhere, null);
        }

        public Result LoadData(int iTableKey)
        {
            // Every sTableFilter given in this file refers to @TableKey, some of them twice; the
            // one parameter serves each use.
            DBParameterCollection oParams = new DBParameterCollection();
            oParams.Add(new DBParameter("@TableKey", iTableKey, DbType.Int32));
            // Each part is wrapped in parentheses because the filters may contain OR, e.g. for
            // MDUtil_ChkConstraint_Domain "(CC.COLUMNKEY IS NOT NULL AND (...)) AND (CC.COLUMNKEY
            // IN (...))"; with no m_sWhere the filter is used bare, e.g. "CON.TABLEKEY = @TableKey
            // OR REFCOL.TABLEKEY = @TableKey".
            string sWhere = m_sWhere == null ? m_sTableFilter : "(" + m_sWhere + ") AND (" + m_sTableFilter + ")";
            return Load(sWhere, oParams);
        }

        private Result Load(string sWhere, DBParameterCollection oParams)
        {
            // The result is m_sSelect + " WHERE " + condition + " ORDER BY " + m_sOrderBy. ORDER
            // BY is always added, so each subclass must pass a non-empty list; a null sWhere just
            // drops the WHERE.
            string sSql = m_sSelect + (sWhere == null ? "" : " WHERE " + sWhere) + " ORDER BY " + m_sOrderBy;
            DataSet oDataSet;
            // oParams is null for LoadAll; the Result from ExecSQL is returned unchanged whether
            // or not m_oDataSet is replaced.
            Result oResult = DataServices.ExecSQL(m_oProvider, sSql, oParams, out oDataSet);
            // IsSuccess holds for severities up to Warning, which includes the NoDataFound result,
            // so an empty load also replaces m_oDataSet with whatever ExecSQL put in oDataSet.
            if (oResult.IsSuccess)
            {
                m_oDataSet = oDataSet;
            }
            return oResult;
        }

        /// <summary>
        /// The cell as text, null for DBNull.
        /// </summary>
        protected static Result GetText(DataRow oRow, string sColumn, out string sValue)
        {
            // Set first so the out value is defined on the error path too; callers get null, or
            // false or 0 from the wrappers, together with the failing Result.
            sValue = null;
            // Checking Columns.Contains first turns a column the SELECT did not return into error
            // 6002 instead of an exception from the DataRow indexer; a null row takes the same
            // path.
            if (oRow == null || !oRow.Table.Columns.Contains(sColumn))
            {
                return new Result(6002, ResultSeverity.Error, "The metadata row has no column " + sColumn);
            }
            object oValue = oRow[sColumn];
            // DBNull comes back as null rather than as an empty string, e.g. PFNAME for a table
            // that the LEFT JOIN matched to no product family.
            if (oValue != DBNull.Value)
            {
                sValue = oValue.ToString();
            }
            return Result.Success;
        }

        /// <summary>
        /// True when the cell holds the flag Y.
        /// </summary>
        protected static Result GetFlag(DataRow oRow, string sColumn, out bool bValue)
        {
            string sValue;
            Result oResult = GetText(oRow, sColumn, out sValue);
            // The value is trimmed and upper-cased, so "y", "Y " and " Y" all count. Null, "N" or
            // any other text gives false, and a missing column gives false with the 6002 error.
            bValue = sValue != null && sValue.Trim().ToUpperInvariant() == "Y";
            return oResult;
        }

        /// <summary>
        /// True when the cell holds a deployable DBTABLE.STATUS (NORMAL or CHANGING).
        /// </summary>
        protected static Result GetDeployable(DataRow oRow, string sColumn, out bool bValue)
        {
            string sValue;
            Result oResult = GetText(oRow, sColumn, out sValue);
            // Compares the cell's text with the enum numbers as text, "1" for NORMAL and "3" for
            // CHANGING. STATUS 3 gives true, 2 or 4 give false, and the comparison is exact,
            // without the trimming GetFlag does.
            bValue = sValue == ((int)StatusTypes.NORMAL).ToString() || sValue == ((int)StatusTypes.CHANGING).ToString();
            return oResult;
        }

        /// <summary>
        /// The cell as a short, 0 for DBNull.
        /// </summary>
        protected static Result GetShort(DataRow oRow, string sColumn, out short nValue)
        {
            string sValue;
            Result oResult = GetText(oRow, sColumn, out sValue);
            // The null test covers DBNull, a missing column and a null row, and stops before oRow
            // is read again. Otherwise the raw cell goes to Convert.ToInt16, which throws for
            // values outside -32768..32767 instead of returning a Result. A stored 0 and DBNull
            // both give 0.
            nValue = sValue == null ? (short)0 : Convert.ToInt16(oRow[sColumn]);
            return oResult;
        }
    }

    /// <summary>
    /// METADATA.DBTABLE with its product family's name (PFNAME) and owner.
    /// </summary>
    public class MDUtil_Table : MetaDataUtil
    {
        /// <summary>
        /// The LEFT JOIN keeps tables without a product family; for them PFNAME and OWNER are
        /// DBNull, and the getters give null.
        /// </summary>
        private const string SELECT =
            "SELECT TBL.TABLEKEY, TBL.NAME, PF.NAME AS PFNAME, PF.OWNER, TBL.TABLEDESC, TBL.COMMONID, TBL.SYSTEMLICENSE, " +
            "TBL.TABLETYPE, TBL.NULLRECFLAG, TBL.STATUS " +
            "FROM METADATA.DBTABLE TBL " +
            "LEFT JOIN METADATA.PRODUCTFAMILY PF ON PF.PRODFAMILYKEY = TBL.PRODFAMILYKEY";

        /// <summary>
        /// There is no always-applied condition, so LoadAll reads every DBTABLE row, and LoadData
        /// selects the one table with that TABLEKEY.
        /// </summary>
        public MDUtil_Table(CDBProvider oProvider)
            : base(oProvider, SELECT, null, "TBL.TABLEKEY = @TableKey", "TBL.TABLEKEY")
        {
        }

        /// <summary>
        /// These getters take ref but pass it on as out, so whatever the caller passed in is always
        /// overwritten, with null when the cell is DBNull or the column is missing.
        /// </summary>
        public static Result GetTableKey(DataRow oRow, ref string sValue) { return GetText(oRow, "TABLEKEY", out sValue); }

        public static Result GetTableName(DataRow oRow, ref string sValue) { return GetText(oRow, "NAME", out sValue); }

        public static Result GetTableDesc(DataRow oRow, ref string sValue) { return GetText(oRow, "TABLEDESC", out sValue); }

        public static Result GetProdFamily(DataRow oRow, ref string sValue) { return GetText(oRow, "PFNAME", out sValue); }

        public static Result GetCommonID(DataRow oRow, ref string sValue) { return GetText(oRow, "COMMONID", out sValue); }

        public static Result GetSystemLicense(DataRow oRow, ref string sValue) { return GetText(oRow, "SYSTEMLICENSE", out sValue); }

        public static Result GetTableType(DataRow oRow, ref string sValue) { return GetText(oRow, "TABLETYPE", out sValue); }

        public static Result GetAgencyOwner(DataRow oRow, ref string sValue) { return GetText(oRow, "OWNER", out sValue); }

        public static Result HasNullRec(DataRow oRow, ref bool bValue) { return GetFlag(oRow, "NULLRECFLAG", out bValue); }

        /// <summary>
        /// True for the deployable statuses NORMAL and CHANGING.
        /// </summary>
        public static Result IsDeployable(DataRow oRow, ref bool bValue) { return GetDeployable(oRow, "STATUS", out bValue); }

        /// <summary>
        /// Adds to aColumnNames, once each, the names of the table's columns that carry a check constraint
        /// (the constraint's table or its column's table being the table).
        /// </summary>
        public static Result GetCheckConstraintColumnNames(CDBProvider oProvider, string sTableKey, ref ArrayList aColumnNames)
        {
            int iTableKey;
            // The key arrives as text; anything int.TryParse rejects, such as "" or "12a", returns
            // 6003 before aColumnNames is touched or the database is queried.
            if (!int.TryParse(sTableKey, out iTableKey))
            {
                return new Result(6003, ResultSeverity.Error, "Invalid table key " + sTableKey);
            }
            // A null list is replaced by a new one that the caller sees through ref; an existing
            // list keeps its entries and is appended to.
            if (aColumnNames == null)
            {
                aColumnNames = new ArrayList();
            }
            DBParameterCollection oParams = new DBParameterCollection();
            oParams.Add(new DBParameter("@TableKey", iTableKey, DbType.Int32));
            DataSet oDataSet;
            // The INNER JOIN drops check constraints whose COLUMNKEY matches no DBCOLUMN row. The
            // OR finds both constraints recorded on the table and those on one of its columns, and
            // DISTINCT removes repeats.
            Result oResult = DataServices.ExecSQL(oProvider,
                "SELECT DISTINCT COL.NAME AS COLNAME " +
                "FROM METADATA.DBCHECKCONSTRAINT CC " +
                "INNER JOIN METADATA.DBCOLUMN COL ON COL.COLUMNKEY = CC.COLUMNKEY " +
                "WHERE CC.TABLEKEY = @TableKey OR COL.TABLEKEY = @TableKey", oParams, out oDataSet);
            if (!oResult.IsSuccess)
            {
                return oResult;
            }
            // Needed as a separate test because NoDataFound has severity None and so passes
            // IsSuccess; returning here skips reading oDataSet.Tables[0] and reports the empty
            // case as Success.
            if (oResult.IsNoDataFound)
            {
                return Result.Success;
            }
            foreach (DataRow oRow in oDataSet.Tables[0].Rows)
            {
                // Reads by position, because COLNAME is the only column selected; DBNull becomes
                // null, which the next test drops.
                string sName = oRow[0] == DBNull.Value ? null : oRow[0].ToString();
                // ArrayList.Contains compares strings with case-sensitive equality, so names
                // already present, from the caller or earlier rows, are skipped, but "Code" and
                // "CODE" would both be kept.
                if (!string.IsNullOrEmpty(sName) && !aColumnNames.Contains(sName))
                {
                    aColumnNames.Add(sName);
                }
            }
            return Result.Success;
        }
    }

    /// <summary>
    /// METADATA.DBCOLUMN, the table's columns in COLUMNKEY order.
    /// </summary>
    public class MDUtil_Column : MetaDataUtil
    {
        /// <summary>
        /// There are no joins, so DOMAINKEY stays a raw key, the value MDUtil_ChkConstraint_Domain
        /// matches against CC.COLUMNKEY.
        /// </summary>
        private const string SELECT =
            "SELECT COL.COLUMNKEY, COL.TABLEKEY, COL.NAME, COL.COMMONID, COL.DESCRIPTION, COL.SQLTYPE, COL.LENGTH, " +
            "COL.DATAPRECISION, COL.DATASCALE, COL.NULLABLEFLAG, COL.DEFAULTVALUE, COL.DOMAINKEY, " +
            "COL.USESEARCHORDER, COL.SHOWSEARCHORDER " +
            "FROM METADATA.DBCOLUMN COL";

        /// <summary>
        /// Ordering by TABLEKEY first makes LoadAll group each table's columns together, in
        /// COLUMNKEY order within a table.
        /// </summary>
        public MDUtil_Column(CDBProvider oProvider)
            : base(oProvider, SELECT, null, "COL.TABLEKEY = @TableKey", "COL.TABLEKEY, COL.COLUMNKEY")
        {
        }

        /// <summary>
        /// Unlike MDUtil_Table's getters, these take out parameters, so callers need not initialise
        /// the variable.
        /// </summary>
        public static Result GetColumnKey(DataRow oRow, out string sValue) { return GetText(oRow, "COLUMNKEY", out sValue); }

        public static Result GetName(DataRow oRow, out string sValue) { return GetText(oRow, "NAME", out sValue); }

        public static Result GetCommonID(DataRow oRow, out string sValue) { return GetText(oRow, "COMMONID", out sValue); }

        public static Result GetBestDesc(DataRow oRow, out string sValue) { return GetText(oRow, "DESCRIPTION", out sValue); }

        /// <summary>
        /// False only for NULLABLEFLAG N, as the CREATE TABLE text writes NOT NULL only then.
        /// </summary>
        public static Result IsNullable(DataRow oRow, out bool bValue)
        {
            string sValue;
            Result oResult = GetText(oRow, "NULLABLEFLAG", out sValue);
            // A failing GetText forces false. Otherwise the test is negative: DBNull, "Y" or any
            // text except N gives true, while "N", "n" or " N " give false.
            bValue = oResult.IsSuccess && (sValue == null || sValue.Trim().ToUpperInvariant() != "N");
            return oResult;
        }

        public static Result GetDefaultValue(DataRow oRow, out string sValue) { return GetText(oRow, "DEFAULTVALUE", out sValue); }

        public static Result GetSqlType(DataRow oRow, out string sValue) { return GetText(oRow, "SQLTYPE", out sValue); }

        public static Result GetLength(DataRow oRow, out string sValue) { return GetText(oRow, "LENGTH", out sValue); }

        /// <summary>
        /// Gives 0 when USESEARCHORDER is DBNull, so an unset order and a stored 0 read the same.
        /// </summary>
        public static Result UseSearchOrder(DataRow oRow, out short nValue) { return GetShort(oRow, "USESEARCHORDER", out nValue); }

        public static Result ShowSearchOrder(DataRow oRow, out short nValue) { return GetShort(oRow, "SHOWSEARCHORDER", out nValue); }

        public static Result GetDomainKey(DataRow oRow, out string sValue) { return GetText(oRow, "DOMAINKEY", out sValue); }

        /// <summary>
        /// True when the column takes a domain: DOMAINKEY set and above 1.
        /// </summary>
        public static Result IsDomainKey(DataRow oRow, ref bool bValue)
        {
            string sValue;
            Result oResult = GetText(oRow, "DOMAINKEY", out sValue);
            int iKey;
            // TryParse rejects non-numeric text, and the key must exceed 1: DOMAINKEY "7" gives
            // true, while "1", "0", DBNull or "x" give false. The Result only reports whether the
            // cell could be read.
            bValue = sValue != null && int.TryParse(sValue, out iKey) && iKey > 1;
            return oResult;
        }
    }

    /// <summary>
    /// METADATA.DBCONSTRAINT, one row per constraint column with its own and its referenced column, table
    /// and family; rows of a constraint adjacent in COLORDER.
    /// </summary>
    public class MDUtil_Constraint : MetaDataUtil
    {
        /// <summary>
        /// The INNER JOINs to the link, column and owning table drop constraints with no linked
        /// column. The LEFT JOINs keep constraints that reference nothing, with every REF* cell
        /// DBNull, and columns without a domain, with DOMNAME DBNull.
        /// </summary>
        private const string SELECT =
            "SELECT CON.TABLEKEY, REFCOL.TABLEKEY AS REFTABLEKEY, CON.CONSTRAINTKEY, CON.TYPE, LINK.COLORDER, LINK.COLUMNKEY, " +
            "COL.NAME AS COLNAME, COL.COMMONID AS COLCOMMONID, COL.SQLTYPE AS COLSQLTYPE, DOM.NAME AS DOMNAME, " +
            "CON.NAME, CON.COMMONID, CON.DESCRIPTION, CON.ZEQUENCE, CON.DELETERULE, " +
            "CON.IDENTITYSEED AS IDSEED, CON.IDENTITYSTEP AS IDSTEP, " +
            "CON.CARDINALITYCHILD, CON.CARDINALITYPARENT, CON.CARDINALITYUSEDBYAPP, " +
            "TBL.NAME AS TBLNAME, TBL.COMMONID AS TBLCOMMONID, TBL.STATUS AS TBLSTATUS, PF.NAME AS PRODFAMILY, PF.OWNER, " +
            "REFCOL.NAME AS REFCOLNAME, REFCOL.COMMONID AS REFCOLCOMMONID, REFCOL.SQLTYPE AS REFCOLSQLTYPE, " +
            "REFTBL.NAME AS REFTBLNAME, REFTBL.COMMONID AS REFTBLCOMMONID, REFTBL.TABLETYPE AS REFTBLTYPE, " +
            "REFTBL.NULLRECFLAG AS REFTBLNULLRECFLAG, REFTBL.STATUS AS REFTBLSTATUS, " +
            "REFPF.NAME AS REFPRODFAMILY, REFPF.OWNER AS REFOWNER " +
            "FROM METADATA.DBCONSTRAINT CON " +
            "INNER JOIN METADATA.DBCOLUMNCONSTRAINTLINK LINK ON LINK.CONSTRAINTKEY = CON.CONSTRAINTKEY " +
            "INNER JOIN METADATA.DBCOLUMN COL ON COL.COLUMNKEY = LINK.COLUMNKEY " +
            "INNER JOIN METADATA.DBTABLE TBL ON TBL.TABLEKEY = CON.TABLEKEY " +
            "LEFT JOIN METADATA.PRODUCTFAMILY PF ON PF.PRODFAMILYKEY = TBL.PRODFAMILYKEY " +
            "LEFT JOIN METADATA.DBCOLUMN DOM ON DOM.COLUMNKEY = COL.DOMAINKEY " +
            "LEFT JOIN METADATA.DBCOLUMN REFCOL ON REFCOL.COLUMNKEY = LINK.REFCOLUMNKEY " +
            "LEFT JOIN METADATA.DBTABLE REFTBL ON REFTBL.TABLEKEY = REFCOL.TABLEKEY " +
            "LEFT JOIN METADATA.PRODUCTFAMILY REFPF ON REFPF.PRODFAMILYKEY = REFTBL.PRODFAMILYKEY";

        /// <summary>
        /// The filter also matches other tables' constraints whose referenced column is in this
        /// table, so LoadData returns the table's own constraints and the foreign keys pointing at
        /// it. Ordering by CON.TABLEKEY groups them by owning table, then by constraint and
        /// COLORDER.
        /// </summary>
        public MDUtil_Constraint(CDBProvider oProvider)
            : base(oProvider, SELECT, null, "CON.TABLEKEY = @TableKey OR REFCOL.TABLEKEY = @TableKey",
                  "CON.TABLEKEY, CON.CONSTRAINTKEY, LINK.COLORDER")
        {
        }

        public static Result GetAgencyOwner(DataRow oRow, out string sValue) { return GetText(oRow, "OWNER", out sValue); }

        public static Result GetColOrder(DataRow oRow, ref string sValue) { return GetText(oRow, "COLORDER", out sValue); }

        public static Result GetColumnCommonID(DataRow oRow, out string sValue) { return GetText(oRow, "COLCOMMONID", out sValue); }

        public static Result GetColumnName(DataRow oRow, ref string sValue) { return GetText(oRow, "COLNAME", out sValue); }

        public static Result GetCommonID(DataRow oRow, out string sValue) { return GetText(oRow, "COMMONID", out sValue); }

        public static Result GetConstraintDesc(DataRow oRow, out string sValue) { return GetText(oRow, "DESCRIPTION", out sValue); }

        public static Result GetName(DataRow oRow, out string sValue) { return GetText(oRow, "NAME", out sValue); }

        public static Result GetRefAgencyOwner(DataRow oRow, out string sValue) { return GetText(oRow, "REFOWNER", out sValue); }

        public static Result GetRefColumnCommonID(DataRow oRow, ref string sValue) { return GetText(oRow, "REFCOLCOMMONID", out sValue); }

        public static Result GetRefColumnName(DataRow oRow, ref string sValue) { return GetText(oRow, "REFCOLNAME", out sValue); }

        public static Result GetRefColumnType(DataRow oRow, ref string sValue) { return GetText(oRow, "REFCOLSQLTYPE", out sValue); }

        public static Result GetRefProdFamily(DataRow oRow, ref string sValue) { return GetText(oRow, "REFPRODFAMILY", out sValue); }

        public static Result GetRefTableCommonID(DataRow oRow, ref string sValue) { return GetText(oRow, "REFTBLCOMMONID", out sValue); }

        /// <summary>
        /// False when the constraint references no table, because the LEFT JOIN leaves
        /// REFTBLNULLRECFLAG DBNull.
        /// </summary>
        public static Result GetRefTableHasNullRec(DataRow oRow, ref bool bValue) { return GetFlag(oRow, "REFTBLNULLRECFLAG", out bValue); }

        /// <summary>
        /// True when the referenced table's status is deployable (NORMAL or CHANGING).
        /// </summary>
        public static Result GetRefTableIsReadyForDeploy(DataRow oRow, out bool bValue) { return GetDeployable(oRow, "REFTBLSTATUS", out bValue); }

        public static Result GetRefTableName(DataRow oRow, out string sValue) { return GetText(oRow, "REFTBLNAME", out sValue); }

        public static Result GetRefTableType(DataRow oRow, ref string sValue) { return GetText(oRow, "REFTBLTYPE", out sValue); }

        public static Result GetTableCommonID(DataRow oRow, out string sValue) { return GetText(oRow, "TBLCOMMONID", out sValue); }

        /// <summary>
        /// True when the constraint's table status is deployable (NORMAL or CHANGING).
        /// </summary>
        public static Result GetTableIsReadyForDeploy(DataRow oRow, out bool bValue) { return GetDeployable(oRow, "TBLSTATUS", out bValue); }

        public static Result GetTableName(DataRow oRow, out string sValue) { return GetText(oRow, "TBLNAME", out sValue); }

        public static Result GetTableProductFamily(DataRow oRow, out string sValue) { return GetText(oRow, "PRODFAMILY", out sValue); }

        public static Result GetZequence(DataRow oRow, out string sValue) { return GetText(oRow, "ZEQUENCE", out sValue); }
    }

    /// <summary>
    /// METADATA.DBCHECKCONSTRAINT, one row per member of its enumeration collection (one row when it has
    /// none); TABLEKEY is the constraint's table, TABLEKEY2 its column's table.
    /// </summary>
    public class MDUtil_ChkConstraint : MetaDataUtil
    {
        /// <summary>
        /// Internal and without a trailing space, so MDUtil_ChkConstraint_Domain can insert ",
        /// CC.COLUMNKEY" between it and FROM.
        /// </summary>
        internal const string COLUMNS =
            "SELECT CC.CHECKCONSTRAINTKEY, CC.NAME AS CCNAME, CC.TABLEKEY, TBL.NAME AS TABLENAME, " +
            "COL.TABLEKEY AS TABLEKEY2, TBL2.NAME AS TABLENAME2, COL.NAME AS COLNAME, COL.SQLTYPE, " +
            "CC.CHECKSTATEMENT, CC.CHECKSTMT_ORACLE, CC.ENUMCOLLKEY, EC.NAME AS ENUMCOLLNAME, " +
            "EC.COMMONID AS ENUMCOLLCOMMONID, EC.DESCRIPTION AS ENUMCOLLDESC, E.ENUMKEY, E.COMMONID AS ENUMCOMMONID, " +
            "E.VALUE AS ENUMVAL, E.DESCRIPTION AS ENUMDESC";

        /// <summary>
        /// The leading space keeps FROM apart from the last selected column. The enum join skips
        /// ENUMCOLLKEY 1, so such a constraint gives one row with its EC columns filled and every E
        /// column DBNull.
        /// </summary>
        internal const string FROM =
            " FROM METADATA.DBCHECKCONSTRAINT CC " +
            "LEFT JOIN METADATA.DBTABLE TBL ON TBL.TABLEKEY = CC.TABLEKEY " +
            "LEFT JOIN METADATA.DBCOLUMN COL ON COL.COLUMNKEY = CC.COLUMNKEY " +
            "LEFT JOIN METADATA.DBTABLE TBL2 ON TBL2.TABLEKEY = COL.TABLEKEY " +
            "LEFT JOIN METADATA.DBENUMCOLL EC ON EC.ENUMCOLLKEY = CC.ENUMCOLLKEY " +
            "LEFT JOIN METADATA.DBENUM E ON E.ENUMCOLLKEY = CC.ENUMCOLLKEY AND CC.ENUMCOLLKEY <> 1";

        /// <summary>
        /// Keeps the rows of one check constraint adjacent, with its enumeration members in ENUMKEY
        /// order.
        /// </summary>
        internal const string ORDERBY = "CC.CHECKCONSTRAINTKEY, E.ENUMKEY";

        /// <summary>
        /// Because TBL and COL are LEFT JOINs, the filter's two OR branches match constraints
        /// recorded on the table itself and those on one of its columns.
        /// </summary>
        public MDUtil_ChkConstraint(CDBProvider oProvider)
            : base(oProvider, COLUMNS + FROM, null, "CC.TABLEKEY = @TableKey OR COL.TABLEKEY = @TableKey", ORDERBY)
        {
        }

        /// <summary>
        /// Null on the single row of a constraint without enumeration members, because the E
        /// columns are then DBNull.
        /// </summary>
        public static Result GetEnumKey(DataRow oRow, out string sValue) { return GetText(oRow, "ENUMKEY", out sValue); }

        public static Result GetEnumCollectionCommonID(DataRow oRow, out string sValue) { return GetText(oRow, "ENUMCOLLCOMMONID", out sValue); }

        public static Result GetEnumCollectionName(DataRow oRow, out string sValue) { return GetText(oRow, "ENUMCOLLNAME", out sValue); }

        public static Result GetEnumCollectionDesc(DataRow oRow, out string sValue) { return GetText(oRow, "ENUMCOLLDESC", out sValue); }

        public static Result GetEnumCommonID(DataRow oRow, out string sValue) { return GetText(oRow, "ENUMCOMMONID", out sValue); }

        public static Result GetEnumVal(DataRow oRow, out string sValue) { return GetText(oRow, "ENUMVAL", out sValue); }

        public static Result GetEnumDesc(DataRow oRow, out string sValue) { return GetText(oRow, "ENUMDESC", out sValue); }
    }

    /// <summary>
    /// The check constraints of domain columns (columns without a table, TABLEKEY null or at most 1), as
    /// MDUtil_ChkConstraint plus the domain column's COLUMNKEY. LoadData(key) gives the domains the
    /// table's columns take.
    /// </summary>
    public class MDUtil_ChkConstraint_Domain : MetaDataUtil
    {
        /// <summary>
        /// This m_sWhere applies to LoadAll as well. LoadData adds the IN filter, whose subquery
        /// collects the DOMAINKEY values of the table's columns, so only check constraints on those
        /// domain columns remain; a table with no domain columns gives no rows. The extra
        /// CC.COLUMNKEY lets each row be matched to a DBCOLUMN.DOMAINKEY.
        /// </summary>
        public MDUtil_ChkConstraint_Domain(CDBProvider oProvider)
            : base(oProvider, MDUtil_ChkConstraint.COLUMNS + ", CC.COLUMNKEY" + MDUtil_ChkConstraint.FROM,
                  "CC.COLUMNKEY IS NOT NULL AND (COL.TABLEKEY IS NULL OR COL.TABLEKEY <= 1)",
                  "CC.COLUMNKEY IN (SELECT DC.DOMAINKEY FROM METADATA.DBCOLUMN DC WHERE DC.TABLEKEY = @TableKey)",
                  MDUtil_ChkConstraint.ORDERBY)
        {
        }
    }

    /// <summary>
    /// METADATA.DBINDEX with its columns; rows of an index adjacent in COLORDER.
    /// </summary>
    public class MDUtil_Index : MetaDataUtil
    {
        /// <summary>
        /// Every join except the one to PF is INNER, so an index without linked columns gives no
        /// row; TYPE holds the column's SQLTYPE.
        /// </summary>
        private const string SELECT =
            "SELECT IDX.TABLEKEY, TBL.NAME AS TABLENAME, PF.NAME AS PRODFAMILY, IDX.NAME, IDX.UNIQUEFLAG, " +
            "LINK.COLORDER, COL.NAME AS COLNAME, COL.SQLTYPE AS TYPE " +
            "FROM METADATA.DBINDEX IDX " +
            "INNER JOIN METADATA.DBCOLUMNINDEXLINK LINK ON LINK.INDEXKEY = IDX.INDEXKEY " +
            "INNER JOIN METADATA.DBCOLUMN COL ON COL.COLUMNKEY = LINK.COLUMNKEY " +
            "INNER JOIN METADATA.DBTABLE TBL ON TBL.TABLEKEY = IDX.TABLEKEY " +
            "LEFT JOIN METADATA.PRODUCTFAMILY PF ON PF.PRODFAMILYKEY = TBL.PRODFAMILYKEY";

        /// <summary>
        /// Puts an index's columns next to each other in COLORDER, with indexes grouped by table.
        /// </summary>
        public MDUtil_Index(CDBProvider oProvider)
            : base(oProvider, SELECT, null, "IDX.TABLEKEY = @TableKey", "IDX.TABLEKEY, IDX.INDEXKEY, LINK.COLORDER")
        {
        }

        public static Result GetColumnName(DataRow oRow, ref string sValue) { return GetText(oRow, "COLNAME", out sValue); }
    }
}
