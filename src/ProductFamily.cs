using System.Data;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.MetaData
{
    /// <summary>
    /// The business object of a METADATA.PRODUCTFAMILY row, loaded by its key from the component's Provider.
    /// </summary>
    public class ProductFamily : Component, IProductFamily
    {
        private int m_iProductFamilyKey;
        private string m_sName;

        public int ProductFamilyKey
        {
            get { return m_iProductFamilyKey; }
            set { m_iProductFamilyKey = value; }
        }

        public string Name
        {
            get { return m_sName; }
        }

        /// <summary>
        /// Reads the row of ProductFamilyKey; NoDataFound when there is none.
        /// </summary>
        public override Result LoadByKey()
        {
            DBParameterCollection oParams = new DBParameterCollection();
            oParams.Add(new DBParameter("@ProdFamilyKey", m_iProductFamilyKey, DbType.Int32));
            DataSet oDataSet;
            Result oResult = DataServices.ExecSQL(Provider, "SELECT NAME FROM METADATA.PRODUCTFAMILY WHERE PRODFAMILYKEY = @ProdFamilyKey", oParams, out oDataSet);
            if (oResult.IsSuccess && !oResult.IsNoDataFound)
            {
                m_sName = oDataSet.Tables[0].Rows[0]["NAME"].ToString();
            }
            return oResult;
        }
    }
}
