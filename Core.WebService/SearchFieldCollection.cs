using System;
using System.Collections.Generic;
using System.Data;
using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.Core.WebServiceUtilities
{
    /// <summary>A column and a value: a search value, or for an ordering "ASC"/"DESC".</summary>
    [Serializable]
    public class SearchField
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }

    /// <summary>
    /// The search values or the ordering a client gives a collection's Load.
    /// </summary>
    [Serializable]
    public class SearchFieldCollection : List<SearchField>
    {
        /// <summary>
        /// The fields as parameters @COLUMN with their text values, for oComponent's table: ComponentCollection.Load
        /// reads them as search values or ordering and refuses names that are no column of it.
        /// </summary>
        public DBParameterCollection Build(IComponent oComponent)
        {
            DBParameterCollection oParams = new DBParameterCollection();
            foreach (SearchField oField in this)
            {
                oParams.Add(new DBParameter("@" + oField.Name, oField.Value, DbType.String));
            }
            return oParams;
        }
    }
}
