using System;
using System.Data;
using System.Globalization;
using System.Reflection;
using Welririx.Core.Data;

namespace Welririx.Core.Business
{
    /// <summary>
    /// A business object's column values: the generated subclass holds one public field per column,
    /// named as the column, and numbers the columns (GetColumnIndex). Each column is null until set
    /// and dirty once changed.
    /// </summary>
    public abstract class ComponentData : IComponentData
    {
        private readonly bool[] m_aNull;
        private readonly bool[] m_aDirty;

        protected ComponentData(int iColumnCount)
        {
            m_aNull = new bool[iColumnCount];
            m_aDirty = new bool[iColumnCount];
            Reset();
        }

        /// <summary>The column's number, -1 for a column the store does not hold.</summary>
        protected abstract int GetColumnIndex(string sName);

        public void SetDirty(string sName)
        {
            int i = GetColumnIndex(sName);
            if (i >= 0) { m_aDirty[i] = true; }
        }

        public void SetNull(string sName)
        {
            int i = GetColumnIndex(sName);
            if (i >= 0) { m_aNull[i] = true; }
        }

        public void SetNotNull(string sName)
        {
            int i = GetColumnIndex(sName);
            if (i >= 0) { m_aNull[i] = false; }
        }

        public bool IsDirty(string sName)
        {
            int i = GetColumnIndex(sName);
            return i >= 0 && m_aDirty[i];
        }

        /// <summary>True for a null column and for one the store does not hold.</summary>
        public bool IsNull(string sName)
        {
            int i = GetColumnIndex(sName);
            return i < 0 || m_aNull[i];
        }

        /// <summary>The column's field value; null for a column the store does not hold.</summary>
        internal object GetValue(string sName)
        {
            FieldInfo oField = GetField(sName);
            return oField == null ? null : oField.GetValue(this);
        }

        /// <summary>
        /// Takes the row's values into the fields of the same names, except dirty columns; a NULL
        /// becomes the field's NullDefault.
        /// </summary>
        internal void Load(DataRow oRow)
        {
            foreach (DataColumn oColumn in oRow.Table.Columns)
            {
                FieldInfo oField = GetField(oColumn.ColumnName);
                if (oField == null || IsDirty(oField.Name)) { continue; }
                object oValue = oRow[oColumn];
                if (oValue is DBNull)
                {
                    oField.SetValue(this, oField.FieldType == typeof(string) ? NullDefault.StringDefault
                        : oField.FieldType.IsValueType ? Activator.CreateInstance(oField.FieldType) : null);
                    SetNull(oField.Name);
                }
                else
                {
                    oField.SetValue(this, oField.FieldType.IsInstanceOfType(oValue) ? oValue
                        : Convert.ChangeType(oValue, oField.FieldType, CultureInfo.InvariantCulture));
                    SetNotNull(oField.Name);
                }
            }
        }

        /// <summary>Every column null and clean, as a new record.</summary>
        internal void Reset()
        {
            for (int i = 0; i < m_aNull.Length; i++)
            {
                m_aNull[i] = true;
                m_aDirty[i] = false;
            }
        }

        /// <summary>Every column clean, once its values are those in the database.</summary>
        internal void ClearDirty()
        {
            Array.Clear(m_aDirty, 0, m_aDirty.Length);
        }

        private FieldInfo GetField(string sName)
        {
            return GetType().GetField(sName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
        }
    }

    /// <summary>
    /// The column values of a code-table business object; CODE is the code column.
    /// </summary>
    public abstract class ComponentCodeData : ComponentData
    {
        public string CODE;

        protected ComponentCodeData(int iColumnCount) : base(iColumnCount)
        {
        }
    }
}
