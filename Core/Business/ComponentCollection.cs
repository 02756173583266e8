using System.Collections.Generic;
using System.Data;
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

        /// <summary>Reads the rows whose columns equal the values set on the collection; NoDataFound when none.</summary>
        public override Result LoadByKey()
        {
            SchemaTable oTable;
            DBParameterCollection oParams = new DBParameterCollection();
            List<string> aConditions = new List<string>();
            DataSet oDataSet = null;
            Result oResult = PrepareRowAccess(out oTable);
            if (oResult.IsSuccess)
            {
                foreach (SchemaColumn oColumn in oTable.Columns.Values)
                {
                    if (!IsNull(oColumn.Name))
                    {
                        aConditions.Add(oColumn.Name + " = @" + oColumn.Name);
                        oParams.Add(GetParameter(oColumn));
                    }
                }
                oResult = DataServices.ExecSQL(Provider, GetSelect(oTable) + (aConditions.Count > 0 ? " WHERE " + string.Join(" AND ", aConditions) : ""), oParams, out oDataSet);
            }
            if (oResult.IsSuccess)
            {
                m_aItems.Clear();
            }
            for (int i = 0; oResult.IsSuccess && !oResult.IsNoDataFound && i < oDataSet.Tables[0].Rows.Count; i++)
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
            return oResult.IsSuccess && m_aItems.Count == 0 ? Result.NoDataFound : oResult;
        }

        /// <summary>A collection is read by LoadByKey only.</summary>
        protected override bool CanAutoLoad(string sColumn)
        {
            return false;
        }
    }
}
