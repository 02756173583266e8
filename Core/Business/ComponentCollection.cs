using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.Serialization;
using Welririx.Core.Data;

namespace Welririx.Core.Business
{
    /// <summary>
    /// Base of the business-object collections: the column values set on it select the rows of its
    /// table, LoadByKey reads them into components of the ChildMoniker class.
    /// </summary>
    public class ComponentCollection : Component, IComponentCollection
    {
        private readonly List<IComponent> m_aItems = new List<IComponent>();

        public ComponentCollection()
        {
        }

        protected ComponentCollection(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>The full class name of the components it holds.</summary>
        protected virtual string ChildMoniker { get { return null; } }

        public int Count { get { return m_aItems.Count; } }

        public IComponent this[int iIndex] { get { return m_aItems[iIndex]; } }

        /// <summary>At most this many rows are read by the loads that honour it; 0 reads all.</summary>
        public int MaxRecords { get; set; }

        /// <summary>Reads the rows whose columns equal the values set on the collection; NoDataFound when none.</summary>
        public override Result LoadByKey()
        {
            SchemaTable oTable;
            DBParameterCollection oSearch = new DBParameterCollection();
            Result oResult = PrepareRowAccess(out oTable);
            if (oResult.IsSuccess)
            {
                foreach (SchemaColumn oColumn in oTable.Columns.Values)
                {
                    if (!IsNull(oColumn.Name))
                    {
                        oSearch.Add(GetParameter(oColumn));
                    }
                }
                oResult = Load(null, oSearch, null, true, false);
            }
            return oResult;
        }

        /// <summary>Reads the rows whose columns equal the values set on the collection (LoadByKey).</summary>
        public Result Load()
        {
            return LoadByKey();
        }

        /// <summary>Reads at most MaxRecords rows whose columns equal oSearch's values.</summary>
        public Result Load(DBParameterCollection oSearch)
        {
            return Load(null, oSearch, null, true, true);
        }

        /// <summary>
        /// Reads the rows whose columns equal oSearch's values (parameters @COLUMN; text is converted to the
        /// column's type), ordered by oOrder's columns (descending where the value is "DESC"), with only the
        /// columns aColumns (null: all). bClear drops the components read before; bMaxRecords reads at most
        /// MaxRecords rows. A name that is no column of the table fails; NoDataFound when no row is read.
        /// </summary>
        public Result Load(string[] aColumns, DBParameterCollection oSearch, DBParameterCollection oOrder, bool bClear, bool bMaxRecords)
        {
            SchemaTable oTable;
            DBParameterCollection oParams = new DBParameterCollection();
            List<string> aSelect = new List<string>(), aConditions = new List<string>(), aOrder = new List<string>();
            DataSet oDataSet = null;
            SchemaColumn oColumn;
            Result oResult = PrepareRowAccess(out oTable);
            foreach (string sName in oResult.IsSuccess ? aColumns ?? oTable.Columns.Keys.ToArray() : new string[0])
            {
                oResult += FindColumn(oTable, sName, out oColumn);
                aSelect.Add(oColumn == null ? sName : oColumn.Name);
            }
            foreach (DBParameter oSearchValue in oResult.IsSuccess && oSearch != null ? oSearch : new DBParameterCollection())
            {
                oResult += FindColumn(oTable, oSearchValue.Name.TrimStart('@'), out oColumn);
                if (oColumn != null)
                {
                    aConditions.Add(oColumn.Name + " = @" + oColumn.Name);
                    oParams.Add(GetParameter(oColumn, oSearchValue.Value));
                }
            }
            foreach (DBParameter oOrderBy in oResult.IsSuccess && oOrder != null ? oOrder : new DBParameterCollection())
            {
                oResult += FindColumn(oTable, oOrderBy.Name.TrimStart('@'), out oColumn);
                aOrder.Add(oColumn == null ? "" : oColumn.Name + (string.Equals(oOrderBy.Value as string, "DESC", StringComparison.OrdinalIgnoreCase) ? " DESC" : ""));
            }
            if (oResult.IsSuccess)
            {
                oResult = DataServices.ExecSQL(Provider, "SELECT " + string.Join(", ", aSelect) + " FROM " + GetTableName(oTable)
                    + (aConditions.Count > 0 ? " WHERE " + string.Join(" AND ", aConditions) : "")
                    + (aOrder.Count > 0 ? " ORDER BY " + string.Join(", ", aOrder) : ""), oParams, out oDataSet);
            }
            if (oResult.IsSuccess && bClear)
            {
                m_aItems.Clear();
            }
            int iRows = oResult.IsSuccess && !oResult.IsNoDataFound ? oDataSet.Tables[0].Rows.Count : 0;
            if (bMaxRecords && MaxRecords > 0 && MaxRecords < iRows)
            {
                iRows = MaxRecords;
            }
            for (int i = 0; oResult.IsSuccess && i < iRows; i++)
            {
                Component oItem;
                oResult = CreateComponent(ChildMoniker, GetType().Assembly, Provider, out oItem);
                if (oResult.IsSuccess)
                {
                    oItem.UnderlyingDataStore.Load(oDataSet.Tables[0].Rows[i]);
                    oItem.IsLoaded = true;
                    m_aItems.Add(oItem);
                }
            }
            if (oResult.IsSuccess)
            {
                IsLoaded = true;
            }
            return oResult.IsSuccess && iRows == 0 ? Result.NoDataFound : oResult;
        }

        /// <summary>The table's column of that name, any case; fails when there is none.</summary>
        private static Result FindColumn(SchemaTable oTable, string sName, out SchemaColumn oColumn)
        {
            oColumn = oTable.Columns.Values.FirstOrDefault(o => string.Equals(o.Name, sName, StringComparison.OrdinalIgnoreCase));
            return oColumn != null ? Result.Success
                : new Result(ResultCodes.DBCodeGen.InvalidPropertySpecified, ResultSeverity.Error, oTable.Name + " has no column " + sName);
        }

        /// <summary>A collection is read by its loads only.</summary>
        protected override bool CanAutoLoad(string sColumn)
        {
            return false;
        }
    }
}
