/*
 * Compares a table definition, given as CREATE TABLE text, with the columns a database reports,
 * and builds the SQL statements that bring the database columns into line for SQL Server or
 * Oracle. The constructor parses the text into one nested MDColumnDef per column and flags primary
 * key and unique members. Init then passes each database column row to the matching definition's
 * Compare, which records what differs and reads the current default; database columns with no
 * definition are queued for dropping. GetAlterStmts and
 * AddCommandIfPrimaryKeyColumnIsCurrentlyNullable must run after Init, because a definition that
 * Compare never saw counts as a new column. They ask each definition for its alter text and expand
 * it through ReWorkSingleAlterStmt into provider-specific statement sequences; messages gathered
 * by AddInfo are written out by LogInfo.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Data;
using Welririx.Core;
using Welririx.Core.Data;

namespace Welririx.MetaData
{
  /// <summary>
  /// Holds per-table state across calls: the parsed definitions, warning messages, and queued drop
  /// statements that Init fills and GetAlterStmts drains into its output.
  /// </summary>
  public class MDColumnDefCollection
  {
    /// <summary>
    /// Owner and table name read from the CREATE statement, used as the "owner.table" prefix of
    /// every generated statement.
    /// </summary>
    private string m_sOwner;
    private string m_sTableName;

    /// <summary>
    /// Refreshed from the provider by each public statement-building call and by
    /// ReWorkSingleAlterStmt, then read by the AddToAlterStmts helpers, so those helpers depend on
    /// one of these calls having set it first.
    /// </summary>
    private ProviderType m_eProviderType;
    /// <summary>
    /// MDColumnDef entries in reverse order of their lines in the CREATE statement, because the
    /// constructor walks the lines from last to first.
    /// </summary>
    private ArrayList m_aColDefs = new ArrayList(0);
    /// <summary>
    /// Strings added through AddInfo and written, each with a "Warning : " prefix, by LogInfo.
    /// </summary>
    private ArrayList m_aInfo = new ArrayList(0);


    public int Count
    {
      get {return m_aColDefs.Count;}
    }

    /// <summary>
    /// Typed access by position to m_aColDefs, with no bounds check beyond the ArrayList's own.
    /// </summary>
    private MDColumnDef this[int index]
    {
      get {return (MDColumnDef)m_aColDefs[index];}
    }

    /// <summary>
    /// Filled by Init with one DROP COLUMN statement per database column that has no definition;
    /// GetAlterStmts appends them after all other statements.
    /// </summary>
    private StringCollection m_oDropColumns = new StringCollection(); 

    //--------------------------

    public MDColumnDefCollection(string sCreateTableAndIndexStmt)
    {
      // These stay null until a PRIMARY KEY or UNIQUE line is seen, and then no column gets that
      // flag.
      string[] aColsInPKey=null;
      string[] aColsInIndex=null;

      // Fills m_sOwner and m_sTableName through out parameters before any column is built, because
      // each MDColumnDef copies them.
      StaticHelpers.GetNameAndOwnerFromGeneralizedSqlStmt(sCreateTableAndIndexStmt, out m_sOwner, out m_sTableName);

      string sCreateJustTableStmt = StaticHelpers.ExtractJustCreateTableTopSection(sCreateTableAndIndexStmt);

      // One entry per line; a trailing "\r" from CRLF text stays on the line and is removed
      // further down for column lines.
      string[] aLines = sCreateJustTableStmt.Split('\n');

      // Lines are read from last to first so that PRIMARY KEY and UNIQUE lines, which follow the
      // column lines, fill the key lists before the columns they name are built; a key line placed
      // above its columns would flag nothing.
      for (int i=aLines.Length-1; i>=0; --i)
      {
        string sLine = aLines[i];
        if (sLine.Trim().Length == 0)
          continue;

        // The prefix tests run on the untrimmed line, so only lines with no leading whitespace are
        // skipped here or matched as key lines below.
        if ((sLine.ToUpper().StartsWith("FOREIGN KEY"))
          || (sLine.ToUpper().StartsWith("CONSTRAINT "))
          || (sLine.ToUpper().StartsWith("CREATE ")))
        {
          //skip line
          continue;
        }
        if (sLine.ToUpper().StartsWith("PRIMARY KEY"))
        {
          int iBegin = sLine.IndexOf("(");
          int iLen   = sLine.IndexOf(")");
          // Takes the text between the first "(" and the first ")". For example, "PRIMARY KEY (Id,
          // Code)" becomes {"ID", "CODE"} after the trim and upper-casing loop below.
          aColsInPKey = sLine.Substring(iBegin+1, iLen-iBegin-1).Split(',');

          for (int j=0; j<aColsInPKey.Length; j++)
          {
            // Trimming needed because of mixed formats in list
            string sTrimmed = aColsInPKey[j].Trim().ToUpper();
            aColsInPKey[j] = sTrimmed;
          }

        }
        else if(  (sLine.ToUpper().StartsWith("UNIQUE("))
               || (sLine.ToUpper().StartsWith("UNIQUE (")))
        {
          int iBegin = sLine.IndexOf("(");
          int iLen   = sLine.IndexOf(")");
          // Same parse as the primary key list. For example, "UNIQUE(Code)" gives {"CODE"}, and
          // any column named there gets m_bID.
          aColsInIndex = sLine.Substring(iBegin+1, iLen-iBegin-1).Split(',');

          for (int j=0; j<aColsInIndex.Length; j++)
          {
            // Trimming needed because of mixed formats in list
            string sTrimmed = aColsInIndex[j].Trim().ToUpper();
            aColsInIndex[j] = sTrimmed;
          }
        }
        else
        {
          string sDefinition = sLine.Replace("\r", "");
          // For example, "  Qty INT NOT NULL,\r" becomes "Qty INT NOT NULL".
          sDefinition = sDefinition.Trim().TrimEnd(',');

          MDColumnDef oColDef;
          // The first column line can carry the opening parenthesis of the column list. For
          // example, "(Id INTEGER NOT NULL," becomes "Id INTEGER NOT NULL" after the first
          // character is dropped.
          if (sLine.StartsWith("("))
          {
            oColDef = new MDColumnDef(m_sOwner, m_sTableName, sDefinition.Substring(1));
          }
          else
          {  // sometimes no parens
            // A line with no space after cleaning yields an empty name, and such a definition is
            // not added to the collection.
            oColDef = new MDColumnDef(m_sOwner, m_sTableName, sDefinition.Substring(0));
          }

          // is this column part of the PKEY..?
          if (aColsInPKey != null)
          {
            // Both sides are upper case here, because the list was upper-cased above and
            // MDColumnDef upper-cases its name; empty entries from a trailing comma are skipped.
            foreach (string s in aColsInPKey)
            {
              if (s.Length > 0)
              {
                if (s.CompareTo(oColDef.m_sName) == 0)
                  oColDef.m_bPKey = true;
              }
            }
          }
          // is this column part of the ID..?
          if (aColsInIndex != null)
          {
            foreach (string s in aColsInIndex)
            {
              if (s.Length > 0)
              {
                if (s.CompareTo(oColDef.m_sName) == 0)
                  oColDef.m_bID = true;
              }
            }
          }

          // FINALLY Add the column..!  (but only if it has a name)
          if (oColDef.m_sName != "")
            m_aColDefs.Add(oColDef);
        }
      }


    } // end of ctor...


    /// <summary>
    /// Expects each row to carry COLUMN_NAME, and Compare reads TYPE_NAME, LENGTH, PRECISION, SCALE
    /// and NULLABLE as well. Returns the first failing Compare result, or success.
    /// </summary>
    public Result Init(CDBProvider oProvider, DataRowCollection oRowCollection)
    {
      Result oResult = Result.Success;

      int iRowCount = oRowCollection.Count;
      // The loop stops at the first failed comparison, so later rows are neither compared nor
      // queued for dropping.
      for (int iRow=0; oResult.IsSuccess && iRow<iRowCount; ++iRow)
      {
        DataRow oRow = oRowCollection[iRow];
        string sName = oRow["COLUMN_NAME"].ToString();
        // The lookup ignores case, so a database column "qty" matches the definition "QTY".
        MDColumnDef oColDef = GetColumnByName(sName);
        if (oColDef != null)
        {
          // Compare marks the definition as found; definitions never matched here keep NameFound
          // false and are later emitted as ADD statements.
          oResult = oColDef.Compare(oProvider, oRow);
        }
        else
        {
          AddInfo("Database contains column: " + sName + " which is not defined in the metadata.");
          // For example, an extra database column OLDCOL on SALES.ORDERS queues "ALTER TABLE
          // SALES.ORDERS DROP COLUMN OLDCOL".
          m_oDropColumns.Add("ALTER TABLE " + this.m_sOwner + "." + this.m_sTableName + " DROP COLUMN " + sName);
        }
      }

      return oResult;
    }  // end of Init


    /// <summary>
    /// Builds the statement list for every definition in collection order. The out flags tell the
    /// caller that a primary key or unique constraint must be dropped around these changes.
    /// oColumnsChanging collects the names of changed columns. dropTempColumnStmts receives Oracle
    /// temporary-column drops to be run after the list.
    /// </summary>
    public Result GetAlterStmts(CDBProvider oProvider, out ArrayList oAlterStmts, out bool bForcePrimaryKeyDrop, out bool bForceUniqueConstraintDrop, out StringCollection oColumnsChanging, ref IList<string> dropTempColumnStmts)
    {
      Result oResult = Result.Success;
      bForcePrimaryKeyDrop = false;
      bForceUniqueConstraintDrop = false;
      oColumnsChanging = new StringCollection();

      m_eProviderType = oProvider.DBProviderType;

      oAlterStmts = new ArrayList();
      foreach (MDColumnDef oCol in m_aColDefs)
      {
        string sAlterPart = null;
        bool bPkeyDropNeeded = false;
        bool bUniqueConstDropNeeded = false;
        // An empty sAlterPart means the column is unchanged; ReWorkSingleAlterStmt then adds
        // nothing.
        oResult = oCol.GetAlterStmt(out sAlterPart, out bPkeyDropNeeded, out bUniqueConstDropNeeded);
        // The force flags are raised before the failure check, so they can already be true when
        // the method returns a failure.
        if (bPkeyDropNeeded)
          bForcePrimaryKeyDrop = true;

        if (bUniqueConstDropNeeded)
          bForceUniqueConstraintDrop = true;

        // Only a failure from GetAlterStmt ends the loop early.
        if (!oResult.IsSuccess)
          break;

        oResult = this.ReWorkSingleAlterStmt(oCol, sAlterPart, oProvider, oAlterStmts, ref oColumnsChanging, ref dropTempColumnStmts);

      }

      // Drops are appended only on success and always after every ADD and ALTER, so column changes
      // come first in the list.
      if (oResult.IsSuccess)
      {
        // Add any drop column to the END..
        foreach (string sDropStmt in m_oDropColumns)
        {
          oAlterStmts.Add(sDropStmt);
        }
      }

      return oResult;
    }

  #region Alterstmt help
    /// <summary>
    /// Oracle and OracleODPManaged take the Oracle path; every other provider type takes the SQL
    /// Server path.
    /// </summary>
    private void AddToAlterStmts_NotNull(MDColumnDef oCol, CDBProvider oProvider, ArrayList oAlterStmts, string sAlterPart, string sDefaultPart, bool bAdd)
    {
      if ((m_eProviderType == ProviderType.Oracle)
        || (m_eProviderType == ProviderType.OracleODPManaged))
      {
        AddToAlterStmts_NotNull_Oracle(oCol, oProvider, oAlterStmts, sAlterPart, bAdd);
      }
      else
      {
        AddToAlterStmts_NotNull_SqlServer(oCol, oProvider, oAlterStmts, sAlterPart, sDefaultPart, bAdd);
      }
    }

    /// <summary>
    /// Adding emits one ADD with the full alter text. Modifying ignores sAlterPart and emits up to
    /// two MODIFY statements, type first and then nullability, from the strings Compare stored.
    /// </summary>
    private void AddToAlterStmts_NotNull_Oracle(MDColumnDef oCol, CDBProvider oProvider, ArrayList oAlterStmts, string sAlterPart, bool bAdd)
    {
      if (bAdd)
      {
        oAlterStmts.Add("ALTER TABLE " + oCol.m_sOwner + "." + oCol.m_sTableName + " ADD " + sAlterPart);
      }
      else
      {
        if (oCol.m_sAlterType != null)
        {
          oAlterStmts.Add("ALTER TABLE " + oCol.m_sOwner + "." + oCol.m_sTableName + " MODIFY " + oCol.m_sAlterType);
        }
        if (oCol.m_sAlterNullability != null)
        {
          oAlterStmts.Add("ALTER TABLE " + oCol.m_sOwner + "." + oCol.m_sTableName + " MODIFY " + oCol.m_sAlterNullability);
        }
      }
    }

    /// <summary>
    /// Produces the statements for a SQL Server column, either added (bAdd) or altered in place. A
    /// NOT NULL column is first made, or kept, nullable, has its nulls filled, and only then gets
    /// NOT NULL, so existing rows never block the constraint.
    /// </summary>
    private void AddToAlterStmts_NotNull_SqlServer(MDColumnDef oCol, CDBProvider oProvider, ArrayList oAlterStmts, string sAlterPart, string sDefaultPart, bool bAdd)
    {
      string sAdd   = null;
      string sAlter = null;

      if (bAdd)
        sAdd = " ADD ";
      else
        sAdd = " ALTER COLUMN ";

      // The last statement always uses ALTER COLUMN, even for an added column, because by then the
      // column exists.
      sAlter = " ALTER COLUMN ";

      // build default value for table
      string sDefaultValue = null;
      string sTypedefaultValue;
      if (sDefaultPart != null && sDefaultPart.Length > 0)
      {
        // Cuts the leading " DEFAULT" (8 characters) and then one layer of parentheses. For
        // example, " DEFAULT('N')" becomes "('N')" and then "'N'".
        sTypedefaultValue = sDefaultPart.Remove(0, " DEFAULT".Length);

        if (sTypedefaultValue.StartsWith("("))
          sDefaultValue = MDColumnDef.StripEnclosingParen(sTypedefaultValue);
      }

      // Without NOT NULL, one ADD or ALTER COLUMN statement carrying the full text is enough.
      if (sAlterPart.IndexOf("NOT NULL") == -1)
      {
        // one step, because this column is nullable
        oAlterStmts.Add("ALTER TABLE " + oCol.m_sOwner + "." + oCol.m_sTableName + sAdd + sAlterPart);
      }
      else
      {
        // Fill value used when the metadata gives no default: "' '" for NVARCHAR, VARCHAR and
        // TEXT, GETDATE() for DATETIME, and 1 for any other type.
        string sDefaultValueForTableColumn = "' '";
        // The second space-separated word is the type, because the first word is the column name.
        // For example, "NAME NVARCHAR(50) NOT NULL" gives "NVARCHAR(50)", and the step below cuts
        // it to "NVARCHAR".
        string sDataType1 = sAlterPart.Split(' ')[1];
        if (sDataType1.IndexOf("(") > -1)
        {
          sDataType1 = sDataType1.Substring(0, sDataType1.IndexOf("(")).Trim();
        }

        string[] sDataTypesToTreatSpecialy = { "NVARCHAR", "VARCHAR", "TEXT" };
        ArrayList sDetsTemp = new ArrayList(sDataTypesToTreatSpecialy);
        if (sDetsTemp.IndexOf(sDataType1.ToUpper()) == -1)
        {
          sDefaultValueForTableColumn = "1";
        }

        ArrayList sDetsTemp2 = new ArrayList(new string[] { "DATETIME" });
        if (sDetsTemp2.IndexOf(sDataType1.ToUpper()) > -1)
        {
          sDefaultValueForTableColumn = "GETDATE()";
        }

        if (sDefaultValue == null)
        {
          sDefaultValue = sDefaultValueForTableColumn;
        }
        else
        {
          // For text types, the metadata default is re-quoted. Outer single quotes are trimmed and
          // one pair is put back, so both N and 'N' become 'N'.
          if (sDetsTemp.IndexOf(sDataType1.ToUpper()) > -1)
          {
            sDefaultValue = "'" + sDefaultValue.Trim("'".ToCharArray()) + "'";
          }
        }

        bool bColumnIsIdentity = false;
        // Asks SQL Server for the column's IsIdentity property. A DBNull result is turned into 0
        // by IsDBNull, and a null reference also converts to 0, so in both cases the column counts
        // as not identity.
        bColumnIsIdentity = Convert.ToInt32(IsDBNull(StaticHelpers.ExecuteScalar(oProvider, "Select ColumnProperty(object_id('" + (oCol.m_sOwner + "." + oCol.m_sTableName).Replace("'", "''") + "'), '" + oCol.m_sName.Replace("'", "''") + "', 'IsIdentity')"), 0)) == 1;

        if (bAdd)
        {
          // For example, adding "QTY INT NOT NULL" with no default gives "ADD QTY INT", then
          // "UPDATE ... SET QTY = 1 WHERE QTY IS NULL", then "ALTER COLUMN QTY INT NOT NULL".
          oAlterStmts.Add("ALTER TABLE " + oCol.m_sOwner + "." + oCol.m_sTableName + sAdd + sAlterPart.Replace("NOT NULL", ""));
          // a null value for a column we're adding , and decriding its datatype & default value will always be null
          if (!bColumnIsIdentity)
          {
            // this update is only needed if the column is not an Identity column as you can't update the identity column
            oAlterStmts.Add("UPDATE " + oCol.m_sOwner + "." + oCol.m_sTableName + " SET " + oCol.m_sName + " = " + sDefaultValue + " WHERE " + oCol.m_sName + " IS NULL");
          }
        }
        else
        {
          // For an existing column, nulls are filled first. The column is then altered without NOT
          // NULL to apply any type change, and the final statement below adds NOT NULL.
          if (!bColumnIsIdentity)
          {
            oAlterStmts.Add("UPDATE " + oCol.m_sOwner + "." + oCol.m_sTableName + " SET " + oCol.m_sName + " = " + sDefaultValue + " WHERE " + oCol.m_sName + " IS NULL");
            // this update is only needed if the column is not an Identity column as you can't update the identity column
          }
          oAlterStmts.Add("ALTER TABLE " + oCol.m_sOwner + "." + oCol.m_sTableName + sAdd + sAlterPart.Replace("NOT NULL", ""));
        }
        oAlterStmts.Add("ALTER TABLE " + oCol.m_sOwner + "." + oCol.m_sTableName + sAlter + sAlterPart);
      }
    }

    /// <summary>
    /// Returns Default when Value is DBNull and otherwise returns Value unchanged, including a null
    /// reference.
    /// </summary>
    private object IsDBNull(object Value, object Default)
    {
      object objValue = Value;

      if (Convert.IsDBNull(objValue))
        objValue = Default;

      return objValue;
    }

    /// <summary>
    /// Acts only when Compare found a default constraint on the database column. Clearing the
    /// stored name and text afterwards is what lets AddToAlterStmts_AddDefault_SQLSRVR create the
    /// replacement.
    /// </summary>
    private void AddToAlterStmts_DropDefault_SQLSRVR(ArrayList oAlterStmts, string sDefaultPart, MDColumnDef oCol)
    {
      if (oCol.m_sDBDefaultConstraintName_SqlServer != null)
      {
        string[] parts = oCol.m_sFullDef.Split(' ');
        string sPart1 = parts[1];

        // The constraint is dropped when the metadata has no default, or its default part does not
        // contain the database default text, or the second word of the definition differs from the
        // upper-cased database type name.
        if ((sDefaultPart == null)
          || (sDefaultPart.Length == 0)
          || (sDefaultPart.IndexOf(oCol.m_sDBDefaultConstraintText_SqlServer) == -1)
          || (sPart1 != oCol.m_dataTypeForOldColumnOnDB_SqlServer))
        {
          // Drop it..!
          oAlterStmts.Add("ALTER TABLE " + oCol.m_sOwner + "." + oCol.m_sTableName + " DROP CONSTRAINT " + oCol.m_sDBDefaultConstraintName_SqlServer);
          oCol.m_sDBDefaultConstraintName_SqlServer = null;
          oCol.m_sDBDefaultConstraintText_SqlServer = null;
        }
      }
    }

    /// <summary>
    /// Adds a default only when the metadata specifies one and no constraint remains on the column,
    /// either because none existed or because the drop step just cleared it.
    /// </summary>
    private void AddToAlterStmts_AddDefault_SQLSRVR(ArrayList oAlterStmts, string sDefaultPart, MDColumnDef oCol)
    {
      // Add NEW Default if needed,
      if ((sDefaultPart != null) && (sDefaultPart.Length > 0) && (oCol.m_sDBDefaultConstraintName_SqlServer == null))
      {
        sDefaultPart = sDefaultPart.Replace(" NOT NULL", " ");

        // The constraint name is built from table and column. For example, table ORDERS and column
        // STATUS give "ADD CONSTRAINT DF_ORDERS_STATUS DEFAULT('N') FOR STATUS".
        oAlterStmts.Add("ALTER TABLE " + oCol.m_sOwner + "." + oCol.m_sTableName + " ADD CONSTRAINT DF_" + oCol.m_sTableName + "_" + oCol.m_sName + " " + sDefaultPart + " FOR " + oCol.m_sName);
      }
    }


    #endregion
    /// <summary>
    /// Linear, case-insensitive search that returns the first definition whose name matches, or
    /// null when none does.
    /// </summary>
    private MDColumnDef GetColumnByName(string sName)
    {
      MDColumnDef oColDef=null;
      int iCount = this.Count;
      for (int i=0; i<iCount; ++i)
      {
        if (((MDColumnDef)m_aColDefs[i]).m_sName.ToUpper().CompareTo(sName.ToUpper()) == 0)
        {
          oColDef = (MDColumnDef)m_aColDefs[i];
          break;
        }
      }
      return oColDef;
    }


    /// <summary>
    /// Appends the message and always reports success.
    /// </summary>
    public Result AddInfo(string sInformation)
    {
      Result oResult = Result.Success;

      m_aInfo.Add(sInformation);

      return oResult;
    }


    /// <summary>
    /// Writes each stored message with the given owner and table, and stops at the first failed
    /// write.
    /// </summary>
    public Result LogInfo(string sOwner, string sTable, CDBProvider oProvider)
    {
      Result oResult = Result.Success;
      foreach (string s in m_aInfo)
      {
        oResult = StaticHelpers.LogIt("Warning : " + sOwner + "." + sTable + "  " + s, "", oProvider);
        if (oResult.HasFailed)
          break;
      }
      return oResult;
    }


    /// <summary>
    /// Builds NOT NULL statements for primary key columns that GetAlterStmt left untouched, which
    /// lets the caller tighten key columns separately from the main statement list. Like
    /// GetAlterStmts, it relies on Init having run first.
    /// </summary>
    public Result AddCommandIfPrimaryKeyColumnIsCurrentlyNullable(CDBProvider oProvider,  out ArrayList oPKAlterationStmts, ref StringCollection oColumnsChanging)
    {
      Result oResult = Result.Success;

      m_eProviderType = oProvider.DBProviderType;

      oPKAlterationStmts = new ArrayList(0);

      // ReWorkSingleAlterStmt needs a list for temporary-column drops; this one stays local to the
      // method.
      IList<string> dropTempColumnStmts = new List<string>();
      foreach (MDColumnDef oCol in m_aColDefs)
      {
        if (oCol.m_bPKey)
        {
          string sAlterPart = null;
          // Yields an empty string for columns GetAlterStmt already covers, so no column is
          // changed twice.
          oResult = oCol.GetNotNullCommandIfNullable(out sAlterPart);
          if (!oResult.IsSuccess)
            break;

          oResult = this.ReWorkSingleAlterStmt(oCol, sAlterPart, oProvider, oPKAlterationStmts, ref oColumnsChanging, ref dropTempColumnStmts);
        }
      }
      return oResult;
    }

    /// <summary>
    /// Expands one column's alter text into concrete statements appended to oAlterStmts. An empty
    /// alter text adds nothing. On SQL Server, defaults are split out and handled as separate
    /// constraints. On other providers, Oracle MODIFY forms are used, and decimal narrowing is
    /// routed through a temporary column.
    /// </summary>
    private Result ReWorkSingleAlterStmt(MDColumnDef oCol,string sAlterPart,CDBProvider oProvider, ArrayList oAlterStmts,ref StringCollection oColumnsChanging, ref IList<string> dropTempColumnStmts)
    {
      Result oResult = Result.Success;

      m_eProviderType = oProvider.DBProviderType;

      // Take the beastly alter stmt and poke at it a little...
      if (oResult.IsSuccess && sAlterPart.Length > 0)
      {
        // Each non-empty alter text records its column, so a column passed here twice is listed
        // twice.
        oColumnsChanging.Add(oCol.m_sName.Trim());

        if (m_eProviderType == ProviderType.SqlServer)  // fix the rediculous style that SqlServer chooses for defaults.
        {
          bool bAddedColumn = false;
          // A definition that Compare never matched is a new column, so it is added rather than
          // altered.
          if (oCol.NameFound == false)
          {
            bAddedColumn = true;
          }

          //
          // ALTER TABLE
          //
          string sDefaultPart = null;
          string sSimpleAlterPart = null;
          // Only the form with the parenthesis directly after DEFAULT is split out; the remaining
          // text then holds no default clause.
          int iIndex = sAlterPart.IndexOf(" DEFAULT(");
          if (iIndex > -1)
            sSimpleAlterPart = StaticHelpers.StripOutParenthesisSection(sAlterPart, " DEFAULT", out sDefaultPart);
          else
            sSimpleAlterPart = sAlterPart;

          // Drop it..!
          AddToAlterStmts_DropDefault_SQLSRVR(oAlterStmts, sDefaultPart, oCol);
          // The order matters: the old default is dropped before the column statements, and the
          // new default is added after them, so the constraint is re-created against the final
          // column.
          AddToAlterStmts_NotNull(oCol, oProvider, oAlterStmts, sSimpleAlterPart, sDefaultPart, bAddedColumn);

          // Make it new again...!
          AddToAlterStmts_AddDefault_SQLSRVR(oAlterStmts, sDefaultPart, oCol);
        }
        else  // Assume Oracle..
        {
          // Oracle spells these types NUMBER. For example, "AMT DECIMAL(10, 2)" becomes "AMT
          // NUMBER(10, 2)".
          sAlterPart = sAlterPart.Replace("DECIMAL(", "NUMBER(").Replace("DECIMAL (", "NUMBER (");

          if (!oCol.NameFound)
          {
            // New columns go through the NOT NULL helper with bAdd true, giving one ADD statement
            // on Oracle providers.
            AddToAlterStmts_NotNull(oCol, oProvider, oAlterStmts, sAlterPart, null, true);
          }
          else
          {
            int iIndex = sAlterPart.IndexOf(" DEFAULT(");
            string sAlter = null;
            // Oracle providers use "MODIFY"; any other non-SQL Server provider gets "MODIFY
            // COLUMN".
            if ((m_eProviderType == ProviderType.Oracle)
              || (m_eProviderType == ProviderType.OracleODPManaged))
              sAlter = " MODIFY ";
            else // Assume Oracle..!
              sAlter = " MODIFY COLUMN ";

              if (oCol.m_sAlterType != null)
              {
                if ((m_eProviderType == ProviderType.Oracle) || (m_eProviderType == ProviderType.OracleODPManaged))
                {
                  // Oracle lets a NUMBER column's precision or scale shrink only while the column
                  // holds no values. The data is therefore parked in a temporary column, the
                  // column is emptied, modified, and refilled.
                  if (oCol.m_ReducingDecimalPrecisionScale)
                  {
                    // For example, AMT shrinking from NUMBER(10, 2) produces the temporary column
                    // XAMT NUMBER(10, 2). The values are copied there, AMT is set to NULL and
                    // modified, and the values are copied back.
                    string tempColName = "X" + oCol.m_sName;
                    oAlterStmts.Add(string.Format("ALTER TABLE {0}.{1} ADD {2} NUMBER({3}, {4})", oCol.m_sOwner, oCol.m_sTableName, tempColName, oCol.m_OldDecimalPrecision, oCol.m_OldDecimalScale));
                    oAlterStmts.Add("UPDATE " + oCol.m_sOwner + "." + oCol.m_sTableName + " SET " + tempColName + " = " + oCol.m_sName);
                    oAlterStmts.Add("UPDATE " + oCol.m_sOwner + "." + oCol.m_sTableName + " SET " + oCol.m_sName + " = NULL");
                    oAlterStmts.Add("ALTER TABLE " + oCol.m_sOwner + "." + oCol.m_sTableName + sAlter + oCol.m_sAlterType);
                    oAlterStmts.Add("UPDATE " + oCol.m_sOwner + "." + oCol.m_sTableName + " SET " + oCol.m_sName + " = " + tempColName);

                    // The temporary column's drop goes to the caller's list, not to oAlterStmts,
                    // so it can run after the statements here.
                    dropTempColumnStmts.Add("ALTER TABLE " + oCol.m_sOwner + "." + oCol.m_sTableName + " DROP COLUMN " + tempColName);
                  }
                  else
                  {
                    oAlterStmts.Add("ALTER TABLE " + oCol.m_sOwner + "." + oCol.m_sTableName + sAlter + oCol.m_sAlterType);
                  }
                }
                else
                {
                  oAlterStmts.Add("ALTER TABLE " + oCol.m_sOwner + "." + oCol.m_sTableName + sAlter + oCol.m_sAlterType);
                }
              }

              // The nullability change comes after the type change, as its own statement.
              if (oCol.m_sAlterNullability != null)
              {
                oAlterStmts.Add("ALTER TABLE " + oCol.m_sOwner + "." + oCol.m_sTableName + sAlter + oCol.m_sAlterNullability);
              }

              if (iIndex > -1)
              {
                string sDefVal;
                StaticHelpers.StripOutParenthesisSection(sAlterPart, " DEFAULT", out sDefVal);
                if (sDefVal != null && sDefVal.Length > 0)
                {
                  // The default section cut out of the alter text is appended directly after the
                  // column name in its own MODIFY statement.
                  oAlterStmts.Add("ALTER TABLE " + oCol.m_sOwner + "." + oCol.m_sTableName + sAlter + oCol.m_sName + sDefVal);
                }
              }
          }
        }
      }
      return oResult;
    }


    //------------------------------------------------------
    private class MDColumnDef
    {
      /// <summary>
      /// Owner and table name of the parent collection, copied in so that statements can be built
      /// from the column alone.
      /// </summary>
      public string  m_sOwner;
      public string  m_sTableName;
      /// <summary>
      /// Upper-cased first word of the definition line; empty when the line has no space.
      /// </summary>
      public string  m_sName;
      /// <summary>
      /// Name and text of the SQL Server default constraint, as read by
      /// SetCurrentDefaultInfo_SQLServer. The drop step clears both after dropping the constraint.
      /// </summary>
      public string  m_sDBDefaultConstraintName_SqlServer;
      public string  m_sDBDefaultConstraintText_SqlServer;
      /// <summary>
      /// Oracle DATA_DEFAULT text with one enclosing parenthesis layer removed, as read by
      /// SetCurrentDefaultInfo_Oracle.
      /// </summary>
      public string  m_sDBDefaultConstraintText_Oracle;
      /// <summary>
      /// Upper-cased SQL Server type name of the existing column, used to decide whether its
      /// default constraint must be dropped.
      /// </summary>
      public string  m_dataTypeForOldColumnOnDB_SqlServer;

      /// <summary>
      /// Set by the collection's constructor when the column is listed in the PRIMARY KEY line.
      /// </summary>
      public bool    m_bPKey;
      /// <summary>
      /// Set by the collection's constructor when the column is listed in the UNIQUE line.
      /// </summary>
      public bool    m_bID;
      /// <summary>
      /// Becomes true once Compare runs for this column; while false, the column is treated as new.
      /// </summary>
      public bool    NameFound;

      /// <summary>
      /// Set by Compare when the definition and the database differ, and read by GetAlterStmt and
      /// GetNotNullCommandIfNullable.
      /// </summary>
      private bool m_bNeedToAlter;
      private ProviderType m_eProviderType;

      /// <summary>
      /// The definition line as passed in; Compare removes its IDENTITY section when both sides are
      /// identity.
      /// </summary>
      public string  m_sFullDef;
      /// <summary>
      /// Oracle-only MODIFY fragments set by Compare, such as "QTY NOT NULL" for nullability and
      /// the definition without NOT NULL, IDENTITY and DEFAULT for type.
      /// </summary>
      public string  m_sAlterNullability;
      public string  m_sAlterType;
      public string  m_sAlterDefault;

      /// <summary>
      /// Database precision and scale recorded when an Oracle NUMBER change narrows the column;
      /// they size the temporary copy column.
      /// </summary>
      public int     m_OldDecimalPrecision;
      public int     m_OldDecimalScale;
      public bool    m_ReducingDecimalPrecisionScale;

      public MDColumnDef(string sOwner, string sTableName, string sCreateTableLine)
      {
        int iIndex = sCreateTableLine.IndexOf(" ");
        if (iIndex > -1)
        {
          // For example, "Qty INT NOT NULL" gives the name "QTY".
          m_sName = sCreateTableLine.Substring(0, iIndex).ToUpper().Trim();
        }
        else
        {
          m_sName = "";
        }

        m_sFullDef = StaticHelpers.StripUnmatchedEndingParen(sCreateTableLine);

        NameFound = false;

        m_bPKey = false;
        m_sTableName = sTableName;
        m_sOwner = sOwner;
        m_sDBDefaultConstraintName_SqlServer = null;
        m_sDBDefaultConstraintText_SqlServer = null;
        m_sAlterNullability = null;
        m_sAlterType = null;
        m_sAlterDefault = null;
      }


      /// <summary>
      /// Returns an empty alter text for unchanged columns. For changed or new columns, it returns
      /// the definition without its IDENTITY section and raises the constraint-drop flags for key
      /// or unique members.
      /// </summary>
      public Result GetAlterStmt(out string sAlterPart, out bool bForcePrimaryKeyDrop, out bool bForceUniqueConstraintDrop)
      {
        Result oResult = Result.Success;

        bForcePrimaryKeyDrop = false;
        bForceUniqueConstraintDrop = false;
        sAlterPart = "";

        if (oResult.IsSuccess)
        {
          if (m_bNeedToAlter || (!NameFound))   // changing any column (like nullability...). requires us to remove any PKEY & drop it									   
          {
            if (m_bPKey)
              bForcePrimaryKeyDrop = true;

            if (m_bID)
              bForceUniqueConstraintDrop = true;

            string sIdentity = null;
            // sIdentity receives the IDENTITY section cut from the definition, and sAlterPart
            // keeps the rest.
            sAlterPart = StaticHelpers.StripOutParenthesisSection(m_sFullDef, " IDENTITY", out sIdentity);

            // NOT NULL is forced onto key columns only when the definition had no IDENTITY
            // section. For example, key column "ID INTEGER" becomes "ID INTEGER NOT NULL".
            if ((sIdentity == null)
              || (sIdentity.Length == 0))
            {
              // Having any Identity columns is like changing nullability - removes PK temporarily & drops Any Uniques...
              if ((m_bPKey) && (sAlterPart.IndexOf(" NOT NULL") == -1))
              {
                sAlterPart = sAlterPart + " NOT NULL";
              }
            }
          }
        }
        return oResult;
      }

      /// <summary>
      /// For a key column that is neither new nor changed, the result is its definition without
      /// IDENTITY, with NOT NULL appended when missing. A definition that already has NOT NULL is
      /// returned as is, and for a non-key column it is returned without IDENTITY.
      /// </summary>
      public Result GetNotNullCommandIfNullable(out string sAlterPart)
      {
        Result oResult = Result.Success;

        sAlterPart = "";

        string sIdentity = null;
        sAlterPart = StaticHelpers.StripOutParenthesisSection(m_sFullDef, " IDENTITY", out sIdentity);

        // A column already handled by GetAlterStmt gets an empty string, so no second statement
        // is issued. Any other primary key column lacking NOT NULL gets it.
        if (m_bNeedToAlter || (!NameFound))
        {
          sAlterPart = "";
        }
        else if ((m_bPKey) && (sAlterPart.IndexOf(" NOT NULL") == -1))
        {
          sAlterPart = sAlterPart + " NOT NULL";
        }

        return oResult;
      }


      /// <summary>
      /// Checks type, length, precision and scale, nullability, identity and default in that order,
      /// setting m_bNeedToAlter when any differs. On Oracle, the type and nullability findings are
      /// stored as separate MODIFY fragments, and the flag is reset in between so the later checks
      /// still run. It is restored at the end.
      /// </summary>
      public Result Compare(CDBProvider oProvider, DataRow oDataRowCol)
      {
        Result oResult = Result.Success;
        m_eProviderType = oProvider.DBProviderType;
        // Marking the column as found is what makes later steps alter it instead of adding it.
        NameFound = true;

        m_bNeedToAlter = false;

        // These record that Oracle type or nullability fragments were produced, so the
        // need-to-alter flag can be restored at the end after being reset in between.
        bool bStarted_WithJavaMDStandAlterStmts = false;
        bool bStarted_WithJavaMDStandAlterStmts_PostPortion = false;

        // upper-case the metadata definition for comparison
        string md_sColDef = m_sFullDef.ToUpper();

        // Does the new typee match the old type..?
        string db_sColType = oDataRowCol["TYPE_NAME"].ToString();
        string db_sColType_CompareFirstPart = db_sColType;
        // Keeps only the first word of the database type. For example, "int identity" gives "int".
        int iOne = db_sColType_CompareFirstPart.IndexOf(" ");
        if (iOne > -1)
          db_sColType_CompareFirstPart = db_sColType_CompareFirstPart.Substring(0, iOne);

        // Everything after the column name, plus a trailing space. For example, "QTY INT NOT NULL"
        // gives "INT NOT NULL ".
        string md_sColNameAndType1stTypePlusSpace = md_sColDef.Substring(md_sColDef.IndexOf(" ") + 1).ToUpper() + " ";
        // MD def for INTEGER vs. DB returned INT - will evaluate as different, so special case it as hard-coded pass through.
        //  Same for BIGINT, & DECIMAL vs. NUMBER in Oracle
        if (!md_sColNameAndType1stTypePlusSpace.StartsWith(db_sColType_CompareFirstPart.ToUpper() + " ")
          && !md_sColNameAndType1stTypePlusSpace.StartsWith(db_sColType_CompareFirstPart.ToUpper() + "(")
          && !( (md_sColNameAndType1stTypePlusSpace.StartsWith("INTEGER ")) && db_sColType_CompareFirstPart.ToUpper().StartsWith("INT"))
          && !md_sColNameAndType1stTypePlusSpace.StartsWith("BIGINT ")
          && !((md_sColNameAndType1stTypePlusSpace.StartsWith("DECIMAL")) && (db_sColType_CompareFirstPart.ToUpper().StartsWith("NUMBER"))))
          m_bNeedToAlter = true;

        // Lengths are compared only for VARCHAR types, and only when the type already matched.
        if (!m_bNeedToAlter)
        {
          int iMDVarcharLoc = db_sColType_CompareFirstPart.ToUpper().IndexOf("VARCHAR");
          if (iMDVarcharLoc >= 0)
          {
            string sTemp = oDataRowCol["LENGTH"].ToString();

            // In MD, we're going to ignore 'bytes' or 'chars' and just tell char len, so lets divide the len by 2 for unicode fields.
            int iLength = int.Parse(sTemp);
            // Example: NVARCHAR(50) reports 100 in LENGTH, giving "(50)"; NVARCHAR(MAX) reports 0,
            // giving "(MAX)". Only the N types (VARCHAR after the N) are halved, so VARCHAR(50)
            // reports 50 and gives "(50)". int.Parse throws if LENGTH is not numeric.
            if (iMDVarcharLoc > 0)
              iLength /= 2;
            sTemp = iLength == 0 ? "MAX" : iLength.ToString();

            // The metadata must contain the exact "(n)" text. For example, "(50)" matches
            // "NVARCHAR(50)" but not "NVARCHAR( 50 )".
            if (md_sColDef.IndexOf("(" + sTemp + ")") == -1)
              m_bNeedToAlter = true;
          }
        }

        if (m_bNeedToAlter == false)
        {
          // This might now be faster to perform the IndexOf() without the Type comparisons
          if ((((string.Compare(db_sColType_CompareFirstPart, "DECIMAL", StringComparison.OrdinalIgnoreCase) == 0))
            ||  (string.Compare(db_sColType_CompareFirstPart, "NUMBER", StringComparison.OrdinalIgnoreCase) == 0)))
          {
            string sTemp = oDataRowCol["PRECISION"].ToString();
            string sTemp2 = oDataRowCol["SCALE"].ToString();
            int iPrecision = Converter.CastToInt(sTemp);
            int iScale = Converter.CastToInt(sTemp2);

            // With both values above zero, the metadata must contain them with comma and space.
            // For example, a database column reporting precision 10 and scale 2 needs "(10, 2)".
            if ((Converter.CastToInt(sTemp) > 0) && (Converter.CastToInt(sTemp2) > 0))
            {
              if (md_sColDef.IndexOf("(" + sTemp + ", " + sTemp2 + ")") == -1)
                m_bNeedToAlter = true;
            }
            else
            {
              // With no decimal places the metadata may write "(10)" or, as generated, "(10, 0)".
              if ((md_sColDef.IndexOf("(" + sTemp + ")") == -1)
                && (md_sColDef.IndexOf("(" + sTemp + ", " + sTemp2 + ")") == -1))
              {
                // Only Oracle has these errors - SqlServer is a defualt of 18/0  but no presision is the same as 18/0 in SqlServer..
                if (string.Compare(db_sColType_CompareFirstPart, "DECIMAL", StringComparison.OrdinalIgnoreCase) == 0)
                  m_bNeedToAlter = true;
              }
            }
            //
            // Check for precision and scale changes.
            //
            if ((m_eProviderType == ProviderType.Oracle)
              || (m_eProviderType == ProviderType.OracleODPManaged))
            {

              if (string.Compare(db_sColType_CompareFirstPart, "NUMBER", StringComparison.OrdinalIgnoreCase) == 0)
              {
                int iMDPrecision = 0;
                int iMDScale = 0;
                char[] ccarsFindingMDOption = { '(', ',', ' ', ')' };
                // Splits on "(", ",", " " and ")". For example, "AMT NUMBER(10, 2)" gives {"AMT",
                // "NUMBER", "10", "", "2", ""}, so entry 2 is the precision and entry 4 is the
                // scale.
                string[] ssMDParts = md_sColDef.Split(ccarsFindingMDOption);
                if (ssMDParts.Length >= 3)
                {
                  iMDPrecision = Converter.CastToInt(ssMDParts[2]);
                }
                if (ssMDParts.Length >= 5)
                {
                  iMDScale = Converter.CastToInt(ssMDParts[4]);
                }

                if (iMDPrecision != iPrecision
                  || iMDScale != iScale)
                {
                  m_bNeedToAlter = true;
                  // Narrowing means lower precision, lower scale, or fewer integer digits. For
                  // example, a database NUMBER(10, 2) has 8 integer digits; metadata NUMBER(10, 4)
                  // leaves 6 and narrows, while NUMBER(12, 4) leaves 8 and does not.
                  if (iMDPrecision < iPrecision || iMDScale < iScale || (iMDPrecision - iMDScale) < (iPrecision - iScale))
                  {
                    m_ReducingDecimalPrecisionScale = true;
                    m_OldDecimalPrecision = iPrecision;
                    m_OldDecimalScale = iScale;
                  }
                }
              }
            }
          }
        }

        if (m_bNeedToAlter)
        {
          if ((m_eProviderType == ProviderType.Oracle)
            || (m_eProviderType == ProviderType.OracleODPManaged))
          {
            // The Oracle type fragment excludes NOT NULL, IDENTITY and DEFAULT, because
            // nullability and default get their own statements.
            m_sAlterType = md_sColDef.Replace("NOT NULL", " ");
            string throwaway = "";
            m_sAlterType = StaticHelpers.StripOutParenthesisSection(m_sAlterType, " IDENTITY", out throwaway);
            m_sAlterType = StaticHelpers.StripOutParenthesisSection(m_sAlterType, " DEFAULT", out throwaway);

            bStarted_WithJavaMDStandAlterStmts = true;
            // Reset so that the nullability and default checks below still run; the flag is
            // restored at the end of the method.
            m_bNeedToAlter = false;
          }
        }


        // Does the new nullability match the old nullability..?
        bool bCol_IsNullable_DB = false;
        if (!m_bNeedToAlter)
        {
          // The flag becomes true when NULLABLE is neither "1" nor "Y", so true means the database
          // column rejects nulls. The metadata flag below uses the same meaning.
          if ((oDataRowCol["NULLABLE"].ToString().CompareTo("1") != 0) && (oDataRowCol["NULLABLE"].ToString().CompareTo("Y") != 0))
          {
            bCol_IsNullable_DB = true;
          }
        }

        bool bCol_IsNullable_MD = true;
        bool bJustThisColHKeyHasSpecifiedNullabilityAttribute = false;
        if (!m_bNeedToAlter)
        {
          // Key columns always count as rejecting nulls, but without an explicit keyword, so a
          // mismatch appends NOT NULL below.
          if (m_bPKey)  // All PKeys are non-nullable..!
          {
            bCol_IsNullable_MD = true;
            bJustThisColHKeyHasSpecifiedNullabilityAttribute = false;
          }
          else
          {
            // Find the column and see what columns we got & read it here...
            if (md_sColDef.IndexOf("NOT NULL") > -1)
            {
              // This test must come before the plain NULL test, because "NOT NULL" also contains
              // "NULL".
              bCol_IsNullable_MD = true;
              bJustThisColHKeyHasSpecifiedNullabilityAttribute = true;
            }
            else if (md_sColDef.IndexOf("NULL") > -1)
            {
              bCol_IsNullable_MD = false;
              bJustThisColHKeyHasSpecifiedNullabilityAttribute = true;
            }
            else
            {
              bCol_IsNullable_MD = false;   // use false if we don't see the keywords in MD - DB follows no rules except Not-Null, so we're safe..!
            }
          }

          if (bCol_IsNullable_MD != bCol_IsNullable_DB)
          {
            m_bNeedToAlter = true;

            // Appending goes to the local copy only, so later checks in this method see the
            // intended nullability while m_sFullDef keeps the original text.
            if (!bJustThisColHKeyHasSpecifiedNullabilityAttribute)  // if we changed it, lets change it too..!
            {
              if (bCol_IsNullable_MD)
              {
                md_sColDef = md_sColDef + " NOT NULL";
              }
              else
              {
                md_sColDef = md_sColDef + " NULL";
              }
            }
          }
        }

        if (m_bNeedToAlter)
        {
          if ((m_eProviderType == ProviderType.Oracle)
            || (m_eProviderType == ProviderType.OracleODPManaged))
          {
            // For example, a column QTY that must reject nulls gets the fragment "QTY NOT NULL".
            if (bCol_IsNullable_MD)
              m_sAlterNullability = m_sName + " NOT NULL";
            else
              m_sAlterNullability = m_sName + " NULL";

            bStarted_WithJavaMDStandAlterStmts_PostPortion = true;
            m_bNeedToAlter = false;
          }
        }



        // Is this Column Identity..?  Only Sql Server uses Identity.
        if (m_eProviderType == ProviderType.SqlServer)
        {
          bool bDBisIdentity = false;
          // SQL Server reports identity inside TYPE_NAME, as in "int identity", which is why the
          // full type text is searched here.
          if (db_sColType.ToUpper().IndexOf(" IDENTITY") > -1)
            bDBisIdentity = true;

          bool bMDisIdentity = false;
          if (md_sColDef.IndexOf("IDENTITY(") > -1)
            bMDisIdentity = true;

          // A difference in identity is recorded in IdentityMissing by direction and always forces
          // an alter.
          if (bDBisIdentity != bMDisIdentity)
          {
            if (bDBisIdentity && !bMDisIdentity)
              IdentityMissing.DBDifferent = true;
            else if (bDBisIdentity == false)
            {
              if (bMDisIdentity)
                IdentityMissing.MDDifferent = true;
            }
            m_bNeedToAlter = true;
          }
          else if (bMDisIdentity)  // Remove it..?  it must just be informational..!
          {
            string sIdentity = null;
            // When both sides are identity, the IDENTITY section is cut from m_sFullDef, so later
            // alter text does not try to re-declare it.
            m_sFullDef = StaticHelpers.StripOutParenthesisSection(m_sFullDef, " IDENTITY", out sIdentity);
          }
        }



        // Is the Default Different..?
        if (!m_bNeedToAlter)
        {
          if (m_eProviderType == ProviderType.SqlServer)
          {
            // Loads the current default constraint, if any, into the SQL Server fields.
            oResult = SetCurrentDefaultInfo_SQLServer(oProvider);
            if (!string.IsNullOrEmpty(m_sDBDefaultConstraintText_SqlServer))
            {
              // The database text must appear right after " DEFAULT", bare or in parentheses. For
              // example, a database default 'N' matches " DEFAULT'N'" or " DEFAULT('N')".
              if ((md_sColDef.ToUpper().IndexOf(" DEFAULT" + m_sDBDefaultConstraintText_SqlServer.ToUpper()) == -1)
                && (md_sColDef.ToUpper().IndexOf(" DEFAULT(" + m_sDBDefaultConstraintText_SqlServer.ToUpper() + ")") == -1))
              {
                m_bNeedToAlter = true;
              }
            }
            else
            {
              // With no database default, only the parenthesised " DEFAULT(" form in the metadata
              // counts as a requested default.
              if (md_sColDef.IndexOf(" DEFAULT(") > -1)    // default isn't specified in DB column, so no DEFAULT value, but one is requested in the MD
              {
                m_bNeedToAlter = true;
              }
            }
          }
          else
          {
            // Every non-SQL Server provider reads its default from the Oracle catalog view.
            oResult = SetCurrentDefaultInfo_Oracle(oProvider);
            if (!string.IsNullOrEmpty(m_sDBDefaultConstraintText_Oracle))
            {
              if ((md_sColDef.ToUpper().IndexOf(" DEFAULT" + m_sDBDefaultConstraintText_Oracle.ToUpper()) == -1)
                && (md_sColDef.ToUpper().IndexOf(" DEFAULT(" + m_sDBDefaultConstraintText_Oracle.ToUpper() + ")") == -1))
              {
                m_bNeedToAlter = true;
              }
            }
            else
            {
              if (md_sColDef.IndexOf(" DEFAULT(") > -1)   // default isn't specified in DB column, so no DEFAULT value, but one is requested in the MD
              {
                m_bNeedToAlter = true;
              }
            }

          }
        }
        else if (m_eProviderType == ProviderType.SqlServer)
        {
          // Even when an alter is already needed, the current default is loaded so that the drop
          // step knows the constraint name.
          oResult = SetCurrentDefaultInfo_SQLServer(oProvider);
        }
        else
        {
          oResult = SetCurrentDefaultInfo_Oracle(oProvider);
        }
        if ((m_eProviderType == ProviderType.Oracle)
          || (m_eProviderType == ProviderType.OracleODPManaged))
        {
          // Restores the alter flag that was reset after the type and nullability fragments were
          // built.
          if (bStarted_WithJavaMDStandAlterStmts || bStarted_WithJavaMDStandAlterStmts_PostPortion)
          {
            m_bNeedToAlter = true;
          }
        }

        return oResult;
      } // end of method Compare



      /// <summary>
      /// Reads the column's default constraint from the SQL Server catalog; only the first returned
      /// row is used, and nothing is set when no row comes back.
      /// </summary>
      public Result SetCurrentDefaultInfo_SQLServer(CDBProvider oProvider)
      {
        Result oResult = Result.Success;

        DataSet oDataSet = null;
        // Quotes are doubled in each value; the owner also has "." replaced by "_" before it is
        // matched against the schema name.
        string sStmt = string.Format(@"
          Select def.definition as DEFTEXT, def.name As DEFNAME, UPPER(typ.name) As DATATYPE
           from sys.columns col
           Inner Join sys.default_constraints def On def.parent_object_id = col.object_id And def.parent_column_id = col.column_id
           Inner Join sys.tables tbl on tbl.object_id = col.object_id
           Inner Join sys.schemas sch on sch.schema_id = tbl.schema_id
                       Inner Join sys.types typ on typ.system_type_id = col.system_type_id
          Where sch.name = '{0}' And tbl.name = '{1}' AND col.name = '{2}'
          "
        , m_sOwner.Replace(".", "_").Replace("'", "''")
        , m_sTableName.Replace("'", "''")
        , m_sName.Replace("'", "''"));

        oResult = StaticHelpers.ExecuteAQuery(sStmt, oProvider, out oDataSet, false);
        if (oResult.IsSuccess && !oResult.IsNoDataFound)
        {
          m_sDBDefaultConstraintText_SqlServer = oDataSet.Tables[0].Rows[0]["DEFTEXT"].ToString();
          // SQL Server stores defaults wrapped in parentheses. One layer is removed, so "((0))"
          // becomes "(0)".
          m_sDBDefaultConstraintText_SqlServer = StripEnclosingParen(m_sDBDefaultConstraintText_SqlServer);

          m_sDBDefaultConstraintName_SqlServer = oDataSet.Tables[0].Rows[0]["DEFNAME"].ToString();
          m_dataTypeForOldColumnOnDB_SqlServer = oDataSet.Tables[0].Rows[0]["DATATYPE"].ToString();
        }
        return oResult;
      }

      public Result SetCurrentDefaultInfo_Oracle(CDBProvider oProvider)
      {
        Result oResult = Result.Success;

        DataSet oDataSet = null;
        // Owner and table are upper-cased to match the catalog's stored names; the column name is
        // already upper case from the constructor.
        string sStmt = string.Format(@"Select DATA_DEFAULT From all_tab_columns where owner = '{0}' and table_name = '{1}' and column_name = '{2}'", m_sOwner.ToUpper().Replace("'", "''"), m_sTableName.ToUpper().Replace("'", "''"), m_sName.Replace("'", "''"));

        oResult = StaticHelpers.ExecuteAQuery(sStmt, oProvider, out oDataSet, false);
        if (oResult.IsSuccess && !oResult.IsNoDataFound)
        {
          m_sDBDefaultConstraintText_Oracle = oDataSet.Tables[0].Rows[0]["DATA_DEFAULT"].ToString();
          // One enclosing layer of parentheses is removed, as for SQL Server, so both providers
          // compare defaults the same way.
          m_sDBDefaultConstraintText_Oracle = StripEnclosingParen(m_sDBDefaultConstraintText_Oracle);
        }

        return oResult;
      }

      /// <summary>
      /// Removes one pair of parentheses only when the first character's parenthesis closes at the
      /// last character. For example, "((0))" becomes "(0)", while "(a)(b)" is returned unchanged
      /// because its first group closes at index 2. Null becomes an empty string, and the result is
      /// always trimmed.
      /// </summary>
      public static string StripEnclosingParen(string text)
      {
        if (text == null)
          text = "";

        text = text.Trim();

        // Qualify text that can be striped
        if (text.StartsWith("(") && text.EndsWith(")"))
        {
          // Break the parentheses into groups
          ParenGroup group = new ParenGroup();
          ParenGroup current = group;
          // The group for the opening parenthesis at index 0; only its start and end decide
          // whether stripping happens.
          group.startIndex = 0;

          // Scanning starts at index 1 because index 0 is already assigned to the outer group.
          for (int i = 1; i < text.Length; i++)
          {
            if (text[i] == '(')
            {
              // Finish the preceeding group and start a nested group
              if (current.endIndex == -1)
              {
                // A "(" inside an open group starts a nested group, which becomes the current
                // group until its ")" is seen.
                ParenGroup subgroup = new ParenGroup();
                subgroup.startIndex = i;
                subgroup.parent = current;
                current = subgroup;

                if (subgroup.parent != null)
                {
                  subgroup.parent.children.Add(subgroup);
                }
              }
              // Add child group to the preceeding group
              else
              {
                ParenGroup subgroup = new ParenGroup();
                subgroup.startIndex = i;
                subgroup.parent = current.parent;

                if (subgroup.parent != null)
                {
                  subgroup.parent.children.Add(subgroup);
                }
              }
            }

            // A ")" closes the current group and moves up to its parent. A fresh parent is created
            // when there is none, so a later "(" at top level opens a new group and the outer
            // group's end index stays as recorded.
            if (text[i] == ')')
            {
              // Finish the most recently started group
              current.endIndex = i;

              // Create a parent group to be safe
              if (current.parent == null)
                current.parent = new ParenGroup();

              // Pop the parent group on the stack
              current = current.parent;
            }
          } // end of for each character...

          // Remove enclosing parens if possible
          if (group.startIndex == 0 && group.endIndex == (text.Length - 1))
          {
            // The last character is removed first so that index 0 still points at the opening
            // parenthesis.
            text = text.Remove(text.Length - 1, 1);
            text = text.Remove(0, 1);
          }
        }
        return text;
      }


      //  Parenthesis tracker
      private class ParenGroup
      {
        /// <summary>
        /// Link to the enclosing group, used to move back up when a ")" is read.
        /// </summary>
        public ParenGroup parent = null;
        /// <summary>
        /// Positions of this group's "(" and ")" in the text; -1 while not yet seen.
        /// </summary>
        public int startIndex = -1;
        public int endIndex = -1;
        /// <summary>
        /// Nested groups, added as each one opens.
        /// </summary>
        public ArrayList children = new ArrayList();
        public ParenGroup() { }
      };


   } // end of private nested class MDColumnDef

  }

}
