// Stand-in for SQL Server running on PostgreSQL: the parameter list of a command.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;

namespace SqlServerStandIn
{
    /// <summary>
    /// The parameters of one command, found by name with or without the leading @.
    /// </summary>
    public class SqlServerStandInParameterCollection : DbParameterCollection
    {
        private readonly List<DbParameter> m_aParameters = new List<DbParameter>();

        public override int Count { get { return m_aParameters.Count; } }

        public override object SyncRoot { get { return ((ICollection)m_aParameters).SyncRoot; } }

        /// <summary>
        /// SqlParameterCollection throws on null or on a parameter that another collection already
        /// holds; this adds either one as given.
        /// </summary>
        public override int Add(object oValue)
        {
            m_aParameters.Add((DbParameter)oValue);
            return m_aParameters.Count - 1;
        }

        public override void AddRange(Array aValues)
        {
            foreach (object oValue in aValues)
            {
                Add(oValue);
            }
        }

        public override void Clear()
        {
            m_aParameters.Clear();
        }

        public override bool Contains(object oValue)
        {
            return m_aParameters.Contains((DbParameter)oValue);
        }

        public override bool Contains(string sName)
        {
            return IndexOf(sName) >= 0;
        }

        public override void CopyTo(Array aArray, int iIndex)
        {
            ((ICollection)m_aParameters).CopyTo(aArray, iIndex);
        }

        public override IEnumerator GetEnumerator()
        {
            return m_aParameters.GetEnumerator();
        }

        public override int IndexOf(object oValue)
        {
            return m_aParameters.IndexOf((DbParameter)oValue);
        }

        public override int IndexOf(string sName)
        {
            for (int i = 0; i < m_aParameters.Count; i++)
            {
                if (string.Equals(Trim(m_aParameters[i].ParameterName), Trim(sName), StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }

        public override void Insert(int iIndex, object oValue)
        {
            m_aParameters.Insert(iIndex, (DbParameter)oValue);
        }

        public override void Remove(object oValue)
        {
            m_aParameters.Remove((DbParameter)oValue);
        }

        public override void RemoveAt(int iIndex)
        {
            m_aParameters.RemoveAt(iIndex);
        }

        public override void RemoveAt(string sName)
        {
            RemoveAt(IndexOf(sName));
        }

        protected override DbParameter GetParameter(int iIndex)
        {
            return m_aParameters[iIndex];
        }

        /// <summary>
        /// For a name that is not found, IndexOf gives -1, so the List indexer throws
        /// ArgumentOutOfRangeException, where SqlParameterCollection throws
        /// IndexOutOfRangeException.
        /// </summary>
        protected override DbParameter GetParameter(string sName)
        {
            return m_aParameters[IndexOf(sName)];
        }

        protected override void SetParameter(int iIndex, DbParameter oValue)
        {
            m_aParameters[iIndex] = oValue;
        }

        protected override void SetParameter(string sName, DbParameter oValue)
        {
            m_aParameters[IndexOf(sName)] = oValue;
        }

        private static string Trim(string sName)
        {
            return (sName ?? "").TrimStart('@');
        }
    }
}
