using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Reflection;
using System.Runtime.Serialization;
using Welririx.Core.Data;

namespace Welririx.Core.Business
{
    /// <summary>
    /// Base of the business objects: one row of a table, read and written through the schema the
    /// generated class describes (GetTheSchemaTable) and the values its data store holds
    /// (UnderlyingDataStore). The components it references are its children, made on first use.
    /// </summary>
    public class Component : IComponent
    {
        protected string m_sTableName;
        private readonly List<DBRef> m_aKeyColumns = new List<DBRef>();
        private readonly List<DBRef> m_aIDColumns = new List<DBRef>();
        private readonly List<DBParentLinkage> m_aParentLinkages = new List<DBParentLinkage>();
        private readonly Dictionary<string, IComponent> m_hChildren = new Dictionary<string, IComponent>();
        private Component m_oParent;
        private bool m_bIsLoaded;
        private bool m_bLoadTried;

        public Component()
        {
        }

        /// <summary>The serialization constructor the generated classes chain to; the state is in the fields.</summary>
        protected Component(SerializationInfo info, StreamingContext context) : this()
        {
        }

        /// <summary>Raised when a column's value changes.</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The database the component reads; ServerApplication.NewComponent gives it the application's.</summary>
        public CDBProvider Provider { get; set; }

        /// <summary>The data store of the column values; the generated class gives its own.</summary>
        public virtual ComponentData UnderlyingDataStore { get { return null; } }

        /// <summary>The licence the table needs (METADATA.DBTABLE.SYSTEMLICENSE); empty for none.</summary>
        public virtual string SystemLicense { get { return ""; } }

        public bool IsValid { get; protected set; }

        /// <summary>True once the row was read or written; set false, the next read may load it again.</summary>
        public bool IsLoaded
        {
            get { return m_bIsLoaded; }
            protected internal set { m_bIsLoaded = m_bLoadTried = value; }
        }

        /// <summary>True while Add or Update validates the component.</summary>
        public bool IsValidating { get; private set; }

        /// <summary>Whether the record is in effect now; a plain record always is.</summary>
        public virtual bool IsEffective { get { return true; } }

        /// <summary>True when the table has a null record and the key is that record's.</summary>
        public bool IsNullRec
        {
            get
            {
                SchemaTable oTable;
                if (GetTheSchemaTable(out oTable).HasFailed || !oTable.HasNullRec || oTable.PrimaryKeyColl.Count == 0) { return false; }
                foreach (string sKey in oTable.PrimaryKeyColl)
                {
                    object oValue = UnderlyingDataStore.GetValue(sKey);
                    string sNullRec = oValue is string ? DBNullRec.StrValue : DBNullRec.Value.ToString(CultureInfo.InvariantCulture);
                    if (Convert.ToString(oValue, CultureInfo.InvariantCulture) != sNullRec) { return false; }
                }
                return true;
            }
        }

        /// <summary>The columns whose values make up the key.</summary>
        protected List<DBRef> KeyColumns { get { return m_aKeyColumns; } }

        /// <summary>The columns that identify a record to a user (a unique constraint).</summary>
        protected List<DBRef> IDColumns { get { return m_aIDColumns; } }

        /// <summary>The foreign keys to the parent tables.</summary>
        protected List<DBParentLinkage> ParentLinkages { get { return m_aParentLinkages; } }

        /// <summary>True for null, DBNull and a value equal to its type's NullDefault; a bool is never empty.</summary>
        public static bool IsEmptyValue(object oValue)
        {
            if (oValue == null || oValue is DBNull) { return true; }
            if (oValue is string) { return ((string)oValue).Length == 0; }
            if (oValue is DateTime) { return (DateTime)oValue == NullDefault.DateTimeDefault; }
            if (oValue is bool || !(oValue is IConvertible)) { return false; }
            return Convert.ToDecimal(oValue, CultureInfo.InvariantCulture) == 0m;
        }

        public bool IsNull(string sColumn)
        {
            return UnderlyingDataStore == null || UnderlyingDataStore.IsNull(sColumn);
        }

        public bool IsDirty(string sColumn)
        {
            return UnderlyingDataStore != null && UnderlyingDataStore.IsDirty(sColumn);
        }

        /// <summary>The column's value; null for a column the class does not hold.</summary>
        public virtual object GetDataValue(string sName)
        {
            return null;
        }

        /// <summary>Sets the column's value; fails for a column the class does not hold.</summary>
        public virtual Result SetDataValue(string sName, object oValue)
        {
            return new Result(ResultCodes.DBCodeGen.InvalidPropertySpecified, ResultSeverity.Error, GetType().FullName + " has no column " + sName);
        }

        /// <summary>Sets the named property.</summary>
        public Result SetProperty(string sName, object oValue)
        {
            PropertyInfo oProperty = GetType().GetProperty(sName, BindingFlags.Public | BindingFlags.Instance);
            if (oProperty == null || !oProperty.CanWrite)
            {
                return new Result(ResultCodes.DBCodeGen.InvalidPropertySpecified, ResultSeverity.Error, GetType().FullName + " has no property " + sName);
            }
            try
            {
                oProperty.SetValue(this, oValue, null);
            }
            catch (Exception oException)
            {
                return new Result(ResultCodes.DBCodeGen.InvalidPropertyValue, ResultSeverity.Error, "The property " + sName + " does not take '" + oValue + "'", oException.InnerException ?? oException);
            }
            return Result.Success;
        }

        /// <summary>Every column null and clean; the generated class first puts its fields to their defaults.</summary>
        public virtual void SetDefaultValues()
        {
            if (UnderlyingDataStore != null)
            {
                UnderlyingDataStore.Reset();
            }
        }

        /// <summary>
        /// Reads the row of the key into the columns not changed since; NoDataFound when there is none.
        /// </summary>
        public virtual Result LoadByKey()
        {
            return LoadBy(null);
        }

        /// <summary>
        /// Reads the row of the identifier columns (IDColumns) as LoadByKey does the key's; the key's when
        /// there are none.
        /// </summary>
        public virtual Result LoadByID()
        {
            return LoadBy(m_aIDColumns.Count == 0 ? null : m_aIDColumns.ConvertAll(oColumn => oColumn.ColumnName));
        }

        /// <summary>Reads the row whose aColumns (null: the key) equal the values set.</summary>
        private Result LoadBy(List<string> aColumns)
        {
            SchemaTable oTable;
            DBParameterCollection oParams = new DBParameterCollection();
            string sWhere = null;
            Result oResult = PrepareRowAccess(out oTable);
            if (oResult.IsSuccess)
            {
                oResult = GetKeyClause(oTable, aColumns ?? oTable.PrimaryKeyColl, oParams, out sWhere);
            }
            DataSet oDataSet = null;
            if (oResult.IsSuccess)
            {
                m_bLoadTried = true;
                oResult = DataServices.ExecSQL(Provider, GetSelect(oTable) + " WHERE " + sWhere, oParams, out oDataSet);
            }
            if (oResult.IsSuccess && !oResult.IsNoDataFound)
            {
                UnderlyingDataStore.Load(oDataSet.Tables[0].Rows[0]);
                m_bIsLoaded = true;
            }
            return oResult;
        }

        /// <summary>Success when the row of the key is in the database.</summary>
        public Result CheckInDatabase()
        {
            Result oResult = m_bIsLoaded ? Result.Success : LoadByKey();
            if (oResult.IsNoDataFound)
            {
                oResult = new Result(ResultCodes.Component.RecordNotFound, ResultSeverity.UserError, "No " + m_sTableName + " record has this key.");
            }
            return oResult;
        }

        /// <summary>Success when every key column is set, or else every identifier column.</summary>
        public Result CheckRequiredIDs()
        {
            if (AllSet(m_aKeyColumns) || (m_aIDColumns.Count > 0 && AllSet(m_aIDColumns)))
            {
                return Result.Success;
            }
            return new Result(ResultCodes.Component.RequiredIDsMissing, ResultSeverity.UserError, "The " + m_sTableName + " record is not identified: its key is not set.");
        }

        /// <summary>Adds the record.</summary>
        public virtual Result Add()
        {
            return AddInternal();
        }

        /// <summary>Writes the changed columns of the record.</summary>
        public virtual Result Update()
        {
            return UpdateInternal();
        }

        /// <summary>Deletes the record.</summary>
        public virtual Result Delete()
        {
            return DeleteInternal();
        }

        /// <summary>Validates the component and inserts its row with the columns that are set.</summary>
        protected Result AddInternal()
        {
            SchemaTable oTable;
            Result oResult = PrepareRowAccess(out oTable);
            if (oResult.IsSuccess)
            {
                oResult = Validate();
            }
            if (oResult.IsSuccess)
            {
                DBParameterCollection oParams = new DBParameterCollection();
                List<string> aColumns = new List<string>();
                foreach (SchemaColumn oColumn in oTable.Columns.Values)
                {
                    if (!IsNull(oColumn.Name))
                    {
                        aColumns.Add(oColumn.Name);
                        oParams.Add(GetParameter(oColumn));
                    }
                }
                oResult += DataServices.ExecSQLNonSelect(Provider, "INSERT INTO " + GetTableName(oTable) + " (" + string.Join(", ", aColumns)
                    + ") VALUES (@" + string.Join(", @", aColumns) + ")", oParams);
            }
            if (oResult.IsSuccess)
            {
                UnderlyingDataStore.ClearDirty();
                IsLoaded = true;
            }
            return oResult;
        }

        /// <summary>Validates the component and writes its changed columns to the row of its key.</summary>
        protected Result UpdateInternal()
        {
            SchemaTable oTable;
            DBParameterCollection oParams = new DBParameterCollection();
            string sWhere = null;
            Result oResult = PrepareRowAccess(out oTable);
            if (oResult.IsSuccess)
            {
                oResult = GetKeyClause(oTable, oParams, out sWhere);
            }
            if (oResult.IsSuccess)
            {
                oResult = Validate();
            }
            List<string> aSets = new List<string>();
            if (oResult.IsSuccess)
            {
                foreach (SchemaColumn oColumn in oTable.Columns.Values)
                {
                    if (IsDirty(oColumn.Name) && !oTable.PrimaryKeyColl.Contains(oColumn.Name))
                    {
                        aSets.Add(oColumn.Name + " = @" + oColumn.Name);
                        oParams.Add(GetParameter(oColumn));
                    }
                }
            }
            if (oResult.IsSuccess && aSets.Count > 0)
            {
                oResult += DataServices.ExecSQLNonSelect(Provider, "UPDATE " + GetTableName(oTable) + " SET " + string.Join(", ", aSets) + " WHERE " + sWhere, oParams);
            }
            if (oResult.IsSuccess)
            {
                UnderlyingDataStore.ClearDirty();
                IsLoaded = true;
            }
            return oResult;
        }

        /// <summary>Deletes the row of the key.</summary>
        protected Result DeleteInternal()
        {
            SchemaTable oTable;
            DBParameterCollection oParams = new DBParameterCollection();
            string sWhere = null;
            Result oResult = PrepareRowAccess(out oTable);
            if (oResult.IsSuccess)
            {
                oResult = GetKeyClause(oTable, oParams, out sWhere);
            }
            if (oResult.IsSuccess)
            {
                oResult = DataServices.ExecSQLNonSelect(Provider, "DELETE FROM " + GetTableName(oTable) + " WHERE " + sWhere, oParams);
            }
            if (oResult.IsSuccess)
            {
                IsLoaded = false;
            }
            return oResult;
        }

        public Result BeginTransaction(string sSavePoint)
        {
            return Provider == null ? NoProvider() : Provider.BeginTransaction(sSavePoint);
        }

        public Result CommitTransaction(string sSavePoint)
        {
            return Provider == null ? NoProvider() : Provider.Commit(sSavePoint);
        }

        public Result RollBackTransaction(string sSavePoint)
        {
            return Provider == null ? NoProvider() : Provider.Rollback(sSavePoint);
        }

        /// <summary>Checks the required columns; the generated class checks its own.</summary>
        protected virtual Result CheckAllRequired()
        {
            return Result.Success;
        }

        /// <summary>Checks that the referenced records exist; the generated class checks its own.</summary>
        protected virtual Result CheckChildrenInDatabase()
        {
            return Result.Success;
        }

        /// <summary>The component's table; the generated class describes it.</summary>
        protected virtual Result GetTheSchemaTable(out SchemaTable oTable)
        {
            oTable = null;
            return new Result(ResultCodes.Component.NoTable, ResultSeverity.Error, GetType().FullName + " describes no table.");
        }

        /// <summary>Adds the columns of a parent business-object class; the framework's classes add none.</summary>
        protected Result AppendParentClassColumnsToSchema(ref SchemaTable oTable)
        {
            return Result.Success;
        }

        /// <summary>
        /// True when reading the column should first load the row: the key is set, the row is not
        /// loaded nor tried for this key, and the column is not changed since.
        /// </summary>
        protected virtual bool CanAutoLoad(string sColumn)
        {
            SchemaTable oTable;
            if (m_bIsLoaded || m_bLoadTried || Provider == null || UnderlyingDataStore == null || IsDirty(sColumn)
                || GetTheSchemaTable(out oTable).HasFailed || oTable.PrimaryKeyColl.Count == 0)
            {
                return false;
            }
            return oTable.PrimaryKeyColl.TrueForAll(sKey => !IsNull(sKey));
        }

        /// <summary>
        /// The child component held under sName; with bCreate a missing one is made from its moniker
        /// (the class's full name), with this component's Provider, and the Result's first code is
        /// ResultCodes.NewComponent. Without bCreate a missing child is null.
        /// </summary>
        protected Result GetChild(string sMoniker, string sName, out IComponent oChild, bool bCreate)
        {
            if (m_hChildren.TryGetValue(sName, out oChild) || !bCreate)
            {
                return Result.Success;
            }
            Component oComponent;
            Result oResult = CreateComponent(sMoniker, GetType().Assembly, Provider, out oComponent);
            if (oResult.HasFailed)
            {
                return oResult;
            }
            oComponent.m_oParent = this;
            m_hChildren[sName] = oChild = oComponent;
            return new Result(ResultCodes.NewComponent, ResultSeverity.None, sMoniker + " made for " + sName);
        }

        protected Result GetChild(string sMoniker, string sName, out IComponent oChild)
        {
            return GetChild(sMoniker, sName, out oChild, true);
        }

        protected Result SetChild(string sMoniker, string sName, IComponent oChild)
        {
            m_hChildren[sName] = oChild;
            return Result.Success;
        }

        protected Result RemoveChild(string sMoniker, string sName)
        {
            m_hChildren.Remove(sName);
            return Result.Success;
        }

        /// <summary>Tells the component holding this one as a child that its key changed: it is to be validated again.</summary>
        protected void NotifyParent()
        {
            if (m_oParent != null)
            {
                m_oParent.IsValid = false;
            }
        }

        protected void InternalOnPropertyChanged(string sName, object oValue)
        {
            PropertyChangedEventHandler oHandler = PropertyChanged;
            if (oHandler != null)
            {
                oHandler(this, new PropertyChangedEventArgs(sName));
            }
        }

        /// <summary>
        /// Makes the component whose class has the full name sMoniker: from oAssembly if it holds it,
        /// else through ServerApplication.GetType; it reads oProvider.
        /// </summary>
        internal static Result CreateComponent(string sMoniker, Assembly oAssembly, CDBProvider oProvider, out Component oComponent)
        {
            oComponent = null;
            Type oType = oAssembly == null ? null : oAssembly.GetType(sMoniker, false, true);
            Result oResult = oType != null ? Result.Success : ServerApplication.GetType(sMoniker, out oType);
            if (oResult.IsSuccess)
            {
                try
                {
                    oComponent = Activator.CreateInstance(oType) as Component;
                }
                catch (Exception oException)
                {
                    return new Result(ResultCodes.Component.NotCreated, ResultSeverity.Error, sMoniker + " could not be made.", oException.InnerException ?? oException);
                }
                if (oComponent == null)
                {
                    return new Result(ResultCodes.Component.NotCreated, ResultSeverity.Error, sMoniker + " is not a component.");
                }
                oComponent.Provider = oProvider;
            }
            return oResult;
        }

        /// <summary>Takes the parent's values of this component's key columns and loads the row of that key.</summary>
        internal Result LoadByKeyOf(Component oParent)
        {
            SchemaTable oTable;
            Result oResult = GetTheSchemaTable(out oTable);
            for (int i = 0; oResult.IsSuccess && i < oTable.PrimaryKeyColl.Count; i++)
            {
                oResult = SetDataValue(oTable.PrimaryKeyColl[i], oParent.GetDataValue(oTable.PrimaryKeyColl[i]));
            }
            return oResult.IsSuccess ? LoadByKey() : oResult;
        }

        /// <summary>
        /// The schema, once the licence check passes and there is a provider. A table that needs a
        /// licence is refused: no licence component is installed to verify one.
        /// </summary>
        internal Result PrepareRowAccess(out SchemaTable oTable)
        {
            oTable = null;
            string sLicense = SystemLicense == null ? "" : SystemLicense.Trim();
            if (sLicense.Length > 0)
            {
                return new Result(ResultCodes.Component.LicenseNotHeld, ResultSeverity.Error, GetType().FullName + " needs the licence " + sLicense + ", which is not held.");
            }
            if (Provider == null)
            {
                return NoProvider();
            }
            return GetTheSchemaTable(out oTable);
        }

        /// <summary>SELECT of the table's columns.</summary>
        internal static string GetSelect(SchemaTable oTable)
        {
            return "SELECT " + string.Join(", ", oTable.Columns.Keys) + " FROM " + GetTableName(oTable);
        }

        /// <summary>The column's value as a parameter @column, DBNull when the column is null.</summary>
        internal DBParameter GetParameter(SchemaColumn oColumn)
        {
            return GetParameter(oColumn, IsNull(oColumn.Name) ? DBNull.Value : UnderlyingDataStore.GetValue(oColumn.Name));
        }

        /// <summary>oValue as the parameter @column of the column's type; a text value is converted to that type.</summary>
        internal static DBParameter GetParameter(SchemaColumn oColumn, object oValue)
        {
            DbType eType;
            Type oType;
            switch (oColumn.DataType)
            {
                case "I": eType = DbType.Int32; oType = typeof(int); break;
                case "G": eType = DbType.Int64; oType = typeof(long); break;
                case "S": eType = DbType.Int16; oType = typeof(short); break;
                case "C":
                case "D": eType = DbType.Decimal; oType = typeof(decimal); break;
                case "F": eType = DbType.Double; oType = typeof(double); break;
                case "T": eType = DbType.DateTime; oType = typeof(DateTime); break;
                case "Y": eType = DbType.Binary; oType = typeof(byte[]); break;
                default: eType = DbType.String; oType = typeof(string); break;
            }
            if (oValue is string && oType != typeof(string) && oType != typeof(byte[]))
            {
                oValue = Convert.ChangeType(oValue, oType, CultureInfo.InvariantCulture);
            }
            return new DBParameter("@" + oColumn.Name, oValue, eType);
        }

        internal static string GetTableName(SchemaTable oTable)
        {
            return oTable.Owner.Replace('.', '_') + "." + oTable.Name;
        }

        private Result GetKeyClause(SchemaTable oTable, DBParameterCollection oParams, out string sWhere)
        {
            return GetKeyClause(oTable, oTable.PrimaryKeyColl, oParams, out sWhere);
        }

        private Result GetKeyClause(SchemaTable oTable, List<string> aKeyColumns, DBParameterCollection oParams, out string sWhere)
        {
            List<string> aConditions = new List<string>();
            foreach (string sKey in aKeyColumns)
            {
                aConditions.Add(sKey + " = @" + sKey);
                oParams.Add(GetParameter(oTable.Columns[sKey]));
            }
            sWhere = string.Join(" AND ", aConditions);
            return aConditions.Count > 0 ? Result.Success
                : new Result(ResultCodes.Component.NoTable, ResultSeverity.Error, oTable.Name + " has no primary key.");
        }

        private bool AllSet(List<DBRef> aColumns)
        {
            return aColumns.TrueForAll(oColumn => !IsNull(oColumn.ColumnName));
        }

        private Result Validate()
        {
            Result oResult;
            IsValidating = true;
            try
            {
                oResult = CheckAllRequired() + CheckChildrenInDatabase();
            }
            finally
            {
                IsValidating = false;
            }
            IsValid = oResult.IsSuccess;
            return oResult;
        }

        private static Result NoProvider()
        {
            return new Result(ResultCodes.Component.NoTable, ResultSeverity.Error, "The component has no database provider.");
        }
    }
}
