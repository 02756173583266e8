/*
 * Generates, through CodeDom, the override members a metadata-driven data class uses to set and
 * save values. SetDataValue and SetPropertyValue each dispatch on an upper-cased name through a
 * generated switch, built as indented source text in a StringBuilder and attached as one
 * CodeSnippetExpression. Add, Update and Delete overrides are built from CodeDom statement objects
 * and wrap the base internal call in a save-point transaction. That transaction code refers to a
 * private const which AddOverriddenField must add to the same class for the same method type.
 * Column metadata comes from the table's column collection, and SetDataValue looks up enumerations
 * in the first table of m_oCheckCstInfo's DataSet.
 */
#region Using directives
using System;
using System.Text;
using System.ComponentModel;
using System.Collections;
using System.Data;
using System.CodeDom;
using System.CodeDom.Compiler;
using Microsoft.CSharp;
using System.Linq;
using Welririx.Core;
using Welririx.Core.Data;
using System.Windows.Forms;
using Microsoft.Win32;
using System.IO.Compression;

#endregion

namespace Welririx.MetaData
{
    #region DBCodeGen
    /// <summary>
    /// Class that generates the C# code files from one or more MetaData Information XML Files.
    /// </summary>
    public partial class DBCodeGen
    {
        #region Private methods
        /// <summary>
        /// Create the SetDataValue methods in the underlying class.
        /// </summary>
        /// <param name="oOurTable">The table to generate for.</param>
        /// <param name="oBaseClassDeclaration">The class to add the methods to.</param>
        /// <param name="isGenericAddress">Whether the table holds a generic address.</param>
        /// <returns>The result of the operation.</returns>
        private Result CreateSetDataValueMethod(TableType_Generic oOurTable, ref CodeTypeDeclaration oBaseClassDeclaration, bool isGenericAddress)
        {
            Result res = Result.Success;
            CodeMemberMethod _oSetDataValueMethod = new CodeMemberMethod();
            // Generated as a public override, so the generated class's base must declare an
            // overridable SetDataValue(string, object) returning Result; the default case below
            // also calls base.SetDataValue.
            _oSetDataValueMethod.Attributes = MemberAttributes.Override | MemberAttributes.Public;
            _oSetDataValueMethod.Name = "SetDataValue";
            _oSetDataValueMethod.ReturnType = new CodeTypeReference(typeof(Result));
            _oSetDataValueMethod.Parameters.Add(new CodeParameterDeclarationExpression(typeof(string), "name"));
            _oSetDataValueMethod.Parameters.Add(new CodeParameterDeclarationExpression(typeof(object), "value"));
            // If the summary comment cannot be created, nothing is generated and that failure is
            // returned without adding the method to the class.
            res = CreateSummaryComments(_oSetDataValueMethod.Comments, "Sets the value of the column in the underlying data store.");
            if (res.IsSuccess)
            {
                // The helper's statement provides the res variable that the text snippet below
                // assigns and finally returns.
                _oSetDataValueMethod.Statements.Add(CodeGenUtiliyMethods.GetStmt_DeclareResultAsSuccess("res"));                
                StringBuilder sbSource = new StringBuilder();
                // The generated switch upper-cases the incoming name and every case label is
                // upper-cased too, so matching ignores case: a column named FirstName yields case
                // "FIRSTNAME", which "firstName" reaches. A null name throws in the generated
                // method before any case is tried.
                sbSource.Append(string.Format("switch ( {0} ) ", "name.ToUpper()") + Environment.NewLine);
                sbSource.Append(AddTabs(3) + "{" + Environment.NewLine);
                // Counts the case labels written, including _SEARCH cases; at the end it only
                // decides whether a switch is emitted at all.
                int iColCount = 0;
                if (oOurTable.oColumns != null)
                {
                    // Columns are visited in name order, so the order of the cases in the output
                    // follows the column names. Names must differ after upper-casing, since each
                    // becomes a case label and duplicate labels do not compile.
                    IOrderedEnumerable<ColumnType_Generic> oOrderedColList = oOurTable.oColumns.GetOrderedListByName();
                    
                    foreach (ColumnType_Generic oColumn in oOrderedColList)
                    {
                        // A class whose name ends in CollectionBase only gets cases for columns
                        // flagged as also belonging to the collection class; any other class gets
                        // every column.
                        if (oColumn.bAlsoBelongsToCollectionClass || !oBaseClassDeclaration.Name.EndsWith("CollectionBase"))
                        {
                            // sType is the type name text spliced into the generated is-checks and
                            // casts for this column.
                            string sType = GetColumnType(oColumn);
                            // These stay null when the column has no enumeration row, and a null
                            // sCommonId later suppresses the enumeration branch.
                            string sCommonId = null;
                            DataRow[] rows = null;
                            string sEnumKey = null;
                            //Always check if this is an enumeration property first...
                            string sQuery = "(TABLENAME LIKE '" + oColumn.oColumnsTable.sTableName
                                + "' OR TABLENAME2 LIKE '" + oColumn.oColumnsTable.sTableName + "') AND COLNAME LIKE '" + oColumn.sName + "'"
                                + " AND ENUMCOLLKEY IS NOT NULL AND ENUMCOLLKEY <> 1"; 
                            if (res.IsSuccess)
                            {
                                // DataTable.Select filter on the first table of m_oCheckCstInfo's
                                // DataSet: rows whose TABLENAME or TABLENAME2 matches this
                                // column's table, whose COLNAME matches the column, and whose
                                // ENUMCOLLKEY is set and not 1. LIKE without wildcards compares
                                // whole values, and only the first returned row is used below.
                                rows = m_oCheckCstInfo.m_oDataSet.Tables[0].Select(sQuery);
                            }
                            if (res.IsSuccess && rows.Length != 0)
                            {
                                //
                                // Determine the key to the enumeration definition (by its CommonID).
                                if (res.IsSuccess)
                                {
                                    // The enumeration's CommonID becomes the type name used in the
                                    // generated "value is" check and in the SetProperty routing
                                    // below.
                                    res = MDUtil_ChkConstraint.GetEnumCollectionCommonID(rows[0], out sCommonId);
                                }
                                //
                                // Determine the value for the key.
                                if (res.IsSuccess)
                                {
                                    res = MDUtil_ChkConstraint.GetEnumKey(rows[0], out sEnumKey);
                                }
                                //
                                // Ensure a Common ID was set, otherwise escape.
                                if (sCommonId == null)
                                {
                                    // A matching row with no CommonID is an error even if both
                                    // lookups succeeded; this assignment replaces any earlier
                                    // failure in res.
                                    res = new Result(28006L, ResultSeverity.SystemError
                                        , "Enumeration's CommonID has not been set! Errored on DBENUMCOLL ");
                                }
                            }
                            if (res.HasFailed)
                            {
                                // A failure on any one column abandons the whole method: the text
                                // built so far is dropped and SetDataValue is not added to the
                                // class.
                                return res;
                            }                            
                            string sConversionStatement;
                            // Columns needing rounding wrap the cast in Math.Round, so sType
                            // System.Decimal with a scale of 2 gives
                            // Math.Round((System.Decimal)value,2). Otherwise the plain cast
                            // (System.Decimal)value is used.
                            if (oColumn.RequiresRounding)
                            {
                                sConversionStatement = string.Format("Math.Round({0},{1})", string.Format("({0}){1}"  , sType, "value"), oColumn.GetRoundingScale().ToString());
                            }
                            else
                            {
                                sConversionStatement = string.Format("({0}){1}", sType, "value"); 
                            }
                            // The assignment text, of the form this.<tableVar>.<columnVar> =
                            // (System.Int32)value;, is handed to GetSetValidationStatementsText.
                            // That call produces the statements placed inside the change check.
                            string sSetStmt = string.Format("{0} = {1};", "this." + GetPrimitiveDataClassVariableName(oOurTable)
                                + "." + GetPrimitiveDataClassVariableName(oColumn), sConversionStatement);
                            // Each case is keyed by the column's storage name upper-cased, unlike
                            // SetPropertyValue, which keys on sCommonID.
                            sbSource.Append(AddTabs(4) + "case \"");
                            sbSource.Append(oColumn.sName.ToUpper());
                            sbSource.Append("\": " + Environment.NewLine);
                            // Non-key columns first call base.CanAutoLoad(name) and, when it
                            // allows, base.LoadByKey(), before the value is compared or stored.
                            // Key columns skip this, so setting a key never triggers that load.
                            if (!oColumn.bIsAKey)
                            {
                                sbSource.Append(AddTabs(5) + "if( base.CanAutoLoad( name ) )" + Environment.NewLine);
                                sbSource.Append(AddTabs(5) + "{" + Environment.NewLine);
                                sbSource.Append(AddTabs(6) + "base.LoadByKey();" + Environment.NewLine);
                                sbSource.Append(AddTabs(5) + "}" + Environment.NewLine);
                            }
                            // For an enumeration column other than YesNo, a value of the
                            // enumeration type is routed to SetProperty under the column's
                            // sCommonID and the case breaks, skipping the typed assignment. A
                            // YesNo column, or a value of the column's own type, goes on to the
                            // check below.
                            if ((sCommonId != null) && (sCommonId != "YesNo"))
                            {
                                sbSource.Append(AddTabs(5) + string.Format("if ( value is {0} ) ", sCommonId) + Environment.NewLine);
                                sbSource.Append(AddTabs(5) + "{" + Environment.NewLine);
                                sbSource.Append(AddTabs(6) + string.Format("SetProperty( \"{0}\", value );", oColumn.sCommonID) + Environment.NewLine);
                                sbSource.Append(AddTabs(6) + "break;" + Environment.NewLine);
                                sbSource.Append(AddTabs(5) + "}" + Environment.NewLine);
                            }
                            sbSource.Append(AddTabs(5) + string.Format("if ( value is {0} ) ", sType) + Environment.NewLine);
                            sbSource.Append(AddTabs(5) + "{" + Environment.NewLine);
                            // The store and its validation run only when the cast value differs
                            // from the current field, so assigning the same value again does not
                            // run them.
                            sbSource.Append(AddTabs(6) + string.Format("if ( ({0})value != {1} )", sType
                                , "this." + GetPrimitiveDataClassVariableName(oOurTable) + "." + GetPrimitiveDataClassVariableName(oColumn)) + Environment.NewLine);
                            sbSource.Append(AddTabs(6) + "{" + Environment.NewLine);
                            // Indent depth 7 matches the block being written; the _SEARCH case
                            // below passes true as the last argument instead of false.
                            sbSource.Append(GetSetValidationStatementsText(oColumn, 7, sSetStmt, false));
                            sbSource.Append(Environment.NewLine);
                            // sUniqueIdentifier is tested as a boolean here. For a non-key ID
                            // column that is a unique identifier, changing it to an empty value
                            // also resets the table's primary-key-position columns to their type's
                            // null constant, through calls back into the generated SetDataValue.
                            if (oColumn.sUniqueIdentifier && oColumn.bIsAnID && !oColumn.bIsAKey)
                            {
                                ArrayList oSetStatements = new ArrayList();
                                // This walk uses the column dictionary's own enumeration order,
                                // not the name order of the outer loop.
                                IDictionaryEnumerator oIt = oOurTable.oColumns.GetEnumerator();
                                while (oIt.MoveNext())
                                {
                                    ColumnType_Generic oCol = (ColumnType_Generic)oIt.Value;
                                    //
                                    // These are the FK's - Resolve them!
                                    if ((oCol.sPrimaryKeyPostion > 0) && (!oCol.sCommonID.EndsWith("_Reference")))
                                    {
                                        // Each qualifying column adds two entries, the call text
                                        // and a newline, so Count is twice the number of such
                                        // columns. Columns whose sCommonID ends in _Reference are
                                        // left out.
                                        oSetStatements.Add(string.Format("SetDataValue( \"{0}\", {1} );", oCol.sName, GetStaticNullConstant(GetColumnType(oCol))));
                                        oSetStatements.Add(Environment.NewLine);
                                    }
                                }
                                if (oSetStatements.Count > 0)
                                {
                                    // The reset calls are emitted inside the changed-value block,
                                    // so they run only when the ID actually changes to an empty
                                    // value.
                                    sbSource.Append(AddTabs(7) + "if( Component.IsEmptyValue( value ) )" + Environment.NewLine);
                                    sbSource.Append(AddTabs(7) + "{" + Environment.NewLine);
                                    for (int x = 0; x < oSetStatements.Count; x++)
                                    {
                                        sbSource.Append(AddTabs(8) + oSetStatements[x].ToString());
                                    }
                                    sbSource.Append(AddTabs(7) + "}" + Environment.NewLine);
                                }                                
                            }
                            sbSource.Append(AddTabs(6) + "}" + Environment.NewLine);
                            // With a generic address, every other column sharing this column's
                            // sCommonID is written from the same value, each behind its own change
                            // check and cast with this column's sType. This code follows the close
                            // of the column's own change block, so siblings are compared and set
                            // even when this column was unchanged. For columns A and B sharing one
                            // sCommonID, case "A" also sets B and case "B" also sets A.
                            if (isGenericAddress)
                            {
                                //
                                // We need to make this one need to update all the columns, if it is for a genericaddtress for another piece of data.
                                foreach (ColumnType_Generic oSetCheckCol in oOurTable.oColumns.Values)
                                {
                                    if ((oSetCheckCol.sCommonID == oColumn.sCommonID) && (oSetCheckCol.sName != oColumn.sName))
                                    {
                                        sbSource.Append(AddTabs(6) + string.Format("if ( ({0})value != {1} )", sType
                                            , "this." + GetPrimitiveDataClassVariableName(oOurTable) + "." + GetPrimitiveDataClassVariableName(oSetCheckCol)) + Environment.NewLine);
                                        sbSource.Append(AddTabs(6) + "{" + Environment.NewLine);
                                        string sInternalSetStmt = string.Format("{0} = {1};", "this." + GetPrimitiveDataClassVariableName(oOurTable)
                                            + "." + GetPrimitiveDataClassVariableName(oSetCheckCol), string.Format("({0}){1}", sType, "value"));
                                        sbSource.Append(GetSetValidationStatementsText(oSetCheckCol, 7, sInternalSetStmt, false));
                                        sbSource.Append(Environment.NewLine);
                                        sbSource.Append(AddTabs(6) + "}" + Environment.NewLine);
                                    }
                                }
                            }
                            // Handle the NULL value now properly
                            sbSource.Append(AddTabs(6) + "if( Component.IsEmptyValue( value ) )" + Environment.NewLine);
                            sbSource.Append(AddTabs(6) + "{" + Environment.NewLine);
                            
                            // The null flag is set for every value that passed the type check,
                            // changed or not. An empty value per Component.IsEmptyValue calls
                            // this.<tableVar>.SetNull("<columnVar>"), and anything else calls
                            // SetNotNull with the same field name.
                            sbSource.Append(AddTabs(7) + string.Format("{0}.SetNull(\"{1}\");", "this."
                                + GetPrimitiveDataClassVariableName(oOurTable), GetPrimitiveDataClassVariableName(oColumn)) + Environment.NewLine);
                            // Generic-address siblings get the same null flag as this column,
                            // keeping them in step with the values copied above.
                            if (isGenericAddress)
                            {
                                //
                                // We need to make this one need to update all the columns, if it is for a genericaddtress for another piece of data.
                                foreach (ColumnType_Generic oSetCheckCol in oOurTable.oColumns.Values)
                                {
                                    if ((oSetCheckCol.sCommonID == oColumn.sCommonID) && (oSetCheckCol.sName != oColumn.sName))
                                    {
                                        sbSource.Append(AddTabs(7) + string.Format("{0}.SetNull(\"{1}\");", "this."
                                            + GetPrimitiveDataClassVariableName(oOurTable), GetPrimitiveDataClassVariableName(oSetCheckCol)) + Environment.NewLine);
                                    }
                                }
                            }
                            sbSource.Append(AddTabs(6) + "}" + Environment.NewLine);
                            sbSource.Append(AddTabs(6) + "else" + Environment.NewLine);
                            sbSource.Append(AddTabs(6) + "{" + Environment.NewLine);
                            
                            sbSource.Append(AddTabs(7) + string.Format("{0}.SetNotNull(\"{1}\");", "this." + GetPrimitiveDataClassVariableName(oOurTable)
                                , GetPrimitiveDataClassVariableName(oColumn)) + Environment.NewLine);
                            if (isGenericAddress)
                            {
                                //
                                // We need to make this one need to update all the columns, if it is for a genericaddtress for another piece of data.
                                foreach (ColumnType_Generic oSetCheckCol in oOurTable.oColumns.Values)
                                {
                                    if ((oSetCheckCol.sCommonID == oColumn.sCommonID) && (oSetCheckCol.sName != oColumn.sName))
                                    {
                                        sbSource.Append(AddTabs(7) + string.Format(
                                            "{0}.SetNotNull(\"{1}\");", "this." + GetPrimitiveDataClassVariableName(oOurTable)
                                            , GetPrimitiveDataClassVariableName(oSetCheckCol)) + Environment.NewLine);
                                    }
                                }
                            }
                            sbSource.Append(AddTabs(6) + "}" + Environment.NewLine);
                            sbSource.Append(AddTabs(5) + "}" + Environment.NewLine);
                            sbSource.Append(AddTabs(5) + "else" + Environment.NewLine);
                            sbSource.Append(AddTabs(5) + "{" + Environment.NewLine);
                            // A value of the wrong type replaces res with an InvalidPropertyValue
                            // error whose text is completed at run time. For sType System.Int32
                            // and value abc on property Age, it reads: The property 'Age' accepts
                            // only types of System.Int32. The provided value was 'abc'.
                            sbSource.Append(AddTabs(6) + string.Format("res = new Result( {0}, {1}, {2} );", "ResultCodes.DBCodeGen.InvalidPropertyValue"
                                , "ResultSeverity.Error", "\"The property '\" + name + \"' accepts only types of " + sType + ". The provided value was '\" + value + \"'\"") + Environment.NewLine);
                            sbSource.Append(AddTabs(5) + "}" + Environment.NewLine);
                            sbSource.Append(AddTabs(5) + "break;" + Environment.NewLine);
                            // Search columns get a second case, NAME_SEARCH, that writes the
                            // separate <columnVar>_SEARCH field with a plain cast. It has no
                            // auto-load, enumeration routing, rounding or generic-address copying,
                            // and its validation text is requested with true as the last argument.
                            if (oColumn.bIsASearchColumn)
                            {
                                sSetStmt = string.Format("{0} = {1};", "this." + GetPrimitiveDataClassVariableName(oOurTable) + "." + GetPrimitiveDataClassVariableName(oColumn) + "_SEARCH", string.Format("({0}){1}", sType, "value"));
                                sbSource.Append(AddTabs(4) + "case \"");
                                sbSource.Append(oColumn.sName.ToUpper() + "_SEARCH");
                                sbSource.Append("\": " + Environment.NewLine);
                                sbSource.Append(AddTabs(5) + string.Format("if ( value is {0} )", sType) + Environment.NewLine);
                                sbSource.Append(AddTabs(5) + "{" + Environment.NewLine);
                                sbSource.Append(AddTabs(6) + string.Format("if ( ({0})value != {1} )", sType, "this." + GetPrimitiveDataClassVariableName(oOurTable)
                                    + "." + GetPrimitiveDataClassVariableName(oColumn) + "_SEARCH") + Environment.NewLine);
                                sbSource.Append(AddTabs(6) + "{" + Environment.NewLine);
                                sbSource.Append(GetSetValidationStatementsText(oColumn, 7, sSetStmt, true));
                                sbSource.Append(Environment.NewLine);
                                sbSource.Append(AddTabs(6) + "}" + Environment.NewLine);
                                sbSource.Append(AddTabs(6) + "if( Component.IsEmptyValue( value ) )" + Environment.NewLine);
                                sbSource.Append(AddTabs(6) + "{" + Environment.NewLine);

                                sbSource.Append(AddTabs(7) + string.Format("{0}.SetNull(\"{1}\");", "this." + GetPrimitiveDataClassVariableName(oOurTable)
                                    , GetPrimitiveDataClassVariableName(oColumn) + "_SEARCH") + Environment.NewLine);
                                sbSource.Append(AddTabs(6) + "}" + Environment.NewLine);
                                sbSource.Append(AddTabs(6) + "else" + Environment.NewLine);
                                sbSource.Append(AddTabs(6) + "{" + Environment.NewLine);
                                sbSource.Append(AddTabs(7) + string.Format("{0}.SetNotNull(\"{1}\");", "this." + GetPrimitiveDataClassVariableName(oOurTable)
                                    , GetPrimitiveDataClassVariableName(oColumn) + "_SEARCH") + Environment.NewLine);
                                sbSource.Append(AddTabs(6) + "}" + Environment.NewLine);
                                sbSource.Append(AddTabs(5) + "}" + Environment.NewLine);
                                sbSource.Append(AddTabs(5) + "else" + Environment.NewLine);
                                sbSource.Append(AddTabs(5) + "{" + Environment.NewLine);
                                sbSource.Append(AddTabs(6) + string.Format("res = new Result( {0}, {1}, {2} );", "ResultCodes.DBCodeGen.InvalidPropertyValue"
                                    , "ResultSeverity.Error", "\"The property '\" + name + \"' accepts only types of " + sType + ". The provided value was '\" + value + \"'\"") + Environment.NewLine);
                                sbSource.Append(AddTabs(5) + "}" + Environment.NewLine);
                                sbSource.Append(AddTabs(5) + "break;" + Environment.NewLine);
                                // The extra search case is counted too, though only whether the
                                // count is above zero matters.
                                iColCount++;
                            }
                            iColCount++;
                        }
                    }
                }
                // If no case was written, the switch header already in sbSource would be left
                // unclosed, so the builder is replaced and the method simply delegates to
                // base.SetDataValue. Otherwise unknown names fall to a default case that delegates
                // in the same way.
                if (iColCount > 0)
                {
                    sbSource.Append(AddTabs(4) + "default:" + Environment.NewLine);
                    sbSource.Append(AddTabs(5) + "res = base.SetDataValue( name, value );" + Environment.NewLine);
                    sbSource.Append(AddTabs(5) + "break;" + Environment.NewLine);
                    sbSource.Append(AddTabs(3) + "}" + Environment.NewLine);
                }
                else
                {
                    sbSource = new StringBuilder();
                    sbSource.Append("res = base.SetDataValue( name, value );" + Environment.NewLine);
                }
                // No semicolon is written here because the snippet is added as an expression
                // statement, and the C# CodeDom generator writes a semicolon after it, which ends
                // the return.
                sbSource.Append(AddTabs(3) + "return res");
                // The whole switch text goes in as one snippet that the generator writes verbatim,
                // so every line after the first gets its indentation only from the AddTabs calls.
                _oSetDataValueMethod.Statements.Add(new CodeSnippetExpression(sbSource.ToString()));
                // Reached only on success; the early return inside the loop leaves the class
                // without SetDataValue.
                oBaseClassDeclaration.Members.Add(_oSetDataValueMethod);
            }
            return res;
        }
        /// <summary>
        /// Add an overridden field (like a save point).
        /// </summary>
        /// <param name="_oClassDeclaration">The class to add the field to.</param>
        /// <param name="methodType">The type of method being created (Add, Update, Delete).</param>
        /// <param name="iTableKey">The key of the table.</param>
        /// <param name="iProdFamilyKey">The key of the product family.</param>
        private void AddOverriddenField(CodeTypeDeclaration _oClassDeclaration, string methodType, int iTableKey, int iProdFamilyKey)
        {
            // Adds a private const string named after the method type, such as AddSavePoint. The
            // code from CreateOverriddenMethod passes it to BeginTransaction, CommitTransaction
            // and RollBackTransaction.
            CodeMemberField _oSavePointField = new CodeMemberField();
            _oSavePointField.Attributes = MemberAttributes.Const | MemberAttributes.Private;
            _oSavePointField.Name = methodType + "SavePoint";
            _oSavePointField.Type = new CodeTypeReference(typeof(string));
            // The value joins the first letter of methodType, the product family key and the table
            // key, so Add with family 3 and table 17 gives "A_3_17". methodType must be non-empty,
            // since Substring(0, 1) throws otherwise. Add, Update and Delete start with different
            // letters, so their names differ within one table.
            _oSavePointField.InitExpression = new CodeSnippetExpression("\"" + methodType.Substring(0, 1) + "_" + iProdFamilyKey + "_" + iTableKey + "\"");
            _oClassDeclaration.Members.Add(_oSavePointField);
        }

        /// <summary>
        /// Create the overridden Add, Update or Delete method.
        /// </summary>
        /// <param name="_oClassDeclaration">The class to add the method.</param>
        /// <param name="methodType">The type of method being created (Add, Update, Delete).</param>
        /// <returns>The result of the operation</returns>
        private Result CreateOverriddenMethod(CodeTypeDeclaration _oClassDeclaration, string methodType)
        {
            // res reports only the comment steps; the method is built and added to the class
            // whatever it holds.
            Result res = Result.Success;
            CodeMemberMethod _oMethod = new CodeMemberMethod();
            _oMethod.Attributes = MemberAttributes.Override | MemberAttributes.Public;
            // methodType is used as passed for the method name and for the ...Internal and
            // ...SavePoint identifiers below, while the comparisons that pick the result code and
            // summary ignore case.
            _oMethod.Name = methodType;
            _oMethod.ReturnType = new CodeTypeReference(typeof(Result));
            string sResultCode = null;
            string sSummaryText = null;
            // Any methodType other than these three leaves sResultCode and sSummaryText null.
            if (methodType.ToLower() == "add")
            {
                sResultCode = "Welririx.Core.ResultCodes.Component.AddRecordException";
                sSummaryText = "Adds a new record using the given parameters";

            }
            else if (methodType.ToLower() == "update")
            {
                sResultCode = "Welririx.Core.ResultCodes.Component.UpdateRecordException";
                sSummaryText = "Updates the current record using the given parameters";
            }
            else if (methodType.ToLower() == "delete")
            {
                sResultCode = "Welririx.Core.ResultCodes.Component.DeleteRecordException";
                sSummaryText = "Deletes the current record in the database";
            }
            res = CreateSummaryComments(_oMethod.Comments, sSummaryText);
            // The returns comment is added whether or not the summary was created.
            _oMethod.Comments.Add(new CodeCommentStatement("<returns><see cref= \"Welririx.Core.Result\"/></returns>", true));
            if (res.IsSuccess)
            {
                // Metadata comments are attempted only if the summary succeeded.
                res = CreateMetaDataGeneratedComments(_oMethod.Comments);
            }
            
            //
            // Add the error handling, and save points (as applicable).
            _oMethod.Statements.Add(CodeGenUtiliyMethods.GetStmt_DeclareResultAsSuccess("res"));
            // For methodType Add, the generated code starts with res =
            // this.BeginTransaction(AddSavePoint). CodeArgumentReferenceExpression serves only to
            // emit a bare identifier, so the const from AddOverriddenField for the same methodType
            // must exist in the class or the output does not compile.
            _oMethod.Statements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression("res")
                , new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "BeginTransaction"
                , new CodeArgumentReferenceExpression(methodType + "SavePoint"))));
            // Everything else runs only if the transaction began; a failed BeginTransaction is
            // returned as is, and the internal method is never called.
            CodeConditionStatement _oConditionStatement = new CodeConditionStatement();
            _oConditionStatement.Condition = new CodePropertyReferenceExpression(new CodeVariableReferenceExpression("res")
                , "IsSuccess");
            CodeTryCatchFinallyStatement _oTryCatch = new CodeTryCatchFinallyStatement();
            // The actual work is base.<methodType>Internal(), for example base.AddInternal().
            _oTryCatch.TryStatements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression("res")
                , new CodeMethodInvokeExpression(new CodeBaseReferenceExpression(), methodType + "Internal")));
            //Check the result success.
            CodeConditionStatement _oResultConditionStatement = new CodeConditionStatement();
            _oResultConditionStatement.Condition = new CodePropertyReferenceExpression(new CodeVariableReferenceExpression("res")
                , "IsSuccess");
            // On success res is replaced by the commit result, so a failed commit is what the
            // caller sees.
            _oResultConditionStatement.TrueStatements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression("res")
                , new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "CommitTransaction"
                , new CodeArgumentReferenceExpression(methodType + "SavePoint"))));
            // On failure the rollback result is merged into the existing failure with res.Add,
            // which keeps the original error.
            _oResultConditionStatement.FalseStatements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression("res")
                , new CodeMethodInvokeExpression(new CodeVariableReferenceExpression("res"), "Add"
                , new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "RollBackTransaction"
                , new CodeArgumentReferenceExpression(methodType + "SavePoint")))));
            _oTryCatch.TryStatements.Add(_oResultConditionStatement);
           
            
            // An exception from the internal call or the commit is caught: the transaction is
            // rolled back and the rollback result is merged into res.
            CodeCatchClause _oCatch = new CodeCatchClause("ex", new CodeTypeReference(typeof(System.Exception)));
            _oCatch.Statements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression("res")
                , new CodeMethodInvokeExpression(new CodeVariableReferenceExpression("res")
                , "Add", new CodeMethodInvokeExpression(new CodeThisReferenceExpression()
                , "RollBackTransaction", new CodeArgumentReferenceExpression(methodType + "SavePoint")))));
            // sResultCode and ResultSeverity are emitted as identifiers, so for Add this merges
            // new Result(Welririx.Core.ResultCodes.Component.AddRecordException,
            // ResultSeverity.Error, ex) into res.
            _oCatch.Statements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression("res")
                , new CodeMethodInvokeExpression(new CodeVariableReferenceExpression("res")
                , "Add", new CodeObjectCreateExpression(typeof(Result), new CodeArgumentReferenceExpression(sResultCode)
                , new CodePropertyReferenceExpression(new CodeArgumentReferenceExpression("ResultSeverity"), "Error")
                , new CodeVariableReferenceExpression("ex")))));
            _oTryCatch.CatchClauses.Add(_oCatch);
            // The try block sits inside the begin check, giving: begin; if ok { try { internal;
            // commit or rollback } catch { rollback; add error } } return res.
            _oConditionStatement.TrueStatements.Add(_oTryCatch);
            _oMethod.Statements.Add(_oConditionStatement);
            _oMethod.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression("res")));
            _oClassDeclaration.Members.Add(_oMethod);
            return res;
        }		
		/// <summary>
		/// Create the SetPropertyValue method in the underlying class.
		/// </summary>
		/// <param name="oOurTable">The table to generate for.</param>
		/// <param name="oBaseClassDeclaration">The class to add the methods to.</param>
		/// <returns>The result of the operation.</returns>
        private Result CreateSetPropertyMethod(TableType_Generic oOurTable, ref CodeTypeDeclaration oBaseClassDeclaration)
		{
			Result res = Result.Success;
            CodeMemberMethod _oSetPropertyValueMethod = new CodeMemberMethod();
            _oSetPropertyValueMethod.Attributes = MemberAttributes.Override | MemberAttributes.Public;
            // Unlike SetDataValue, which keys on column storage names and passes unknown names to
            // the base, this method keys on each column's sCommonID and reports unknown names as
            // errors.
            _oSetPropertyValueMethod.Name = "SetPropertyValue";
            _oSetPropertyValueMethod.ReturnType = new CodeTypeReference(typeof(Result));
            _oSetPropertyValueMethod.Parameters.Add(new CodeParameterDeclarationExpression(typeof(string), "name"));
            _oSetPropertyValueMethod.Parameters.Add(new CodeParameterDeclarationExpression(typeof(object), "value"));    
            // A failed summary skips generation. Otherwise the method is added to the class even
            // when a column fails below, with the cases written so far, and that failure is
            // returned.
            res = CreateSummaryComments(_oSetPropertyValueMethod.Comments, "Sets the value of the specified property.");
			if (res.IsSuccess)
            {
                _oSetPropertyValueMethod.Statements.Add(CodeGenUtiliyMethods.GetStmt_DeclareResultAsSuccess("res"));
                
                StringBuilder sbSource = new StringBuilder();
                sbSource.Append(string.Format("switch ( {0} ) ", "name.ToUpper()") + Environment.NewLine);
                sbSource.Append(AddTabs(3) + "{" + Environment.NewLine);
                if (oOurTable.oColumns != null)
                {
					// Columns are visited in the dictionary's enumeration order, and the loop
					// stops at the first failure.
					IDictionaryEnumerator oIt = oOurTable.oColumns.GetEnumerator();
					while (res.IsSuccess && oIt.MoveNext())
					{
						ColumnType_Generic oColumn = (ColumnType_Generic)oIt.Value;
                        if (oColumn.bAlsoBelongsToCollectionClass || !oBaseClassDeclaration.Name.EndsWith("CollectionBase"))
                        {
                            string sType, sCommonId;
                            bool isBool;
                            // This resolves whether the column is an enumeration (sCommonId) or a
                            // boolean (isBool). A failure here skips the column's cases and ends
                            // the loop, and is the result returned.
                            res = CreateEnumerationProperty(oColumn, out sCommonId, out isBool);
                            if (res.IsSuccess)
                            {
                                if (oColumn.sCommonID == null)
                                {
                                    // A column without sCommonID takes its name as sCommonID. This
                                    // changes the shared column object, so later generators see
                                    // the filled value, and it keeps the ToUpper calls below from
                                    // meeting null.
                                    oColumn.sCommonID = oColumn.sName;
                                }
                                //
                                // Check for a FK.
                                ForeignKeyInfo foreignKeyConstraintInfo = new ForeignKeyInfo();
                                // Looks up a foreign key for the column's key in its table's
                                // constraint info. NoDataFound means no foreign key and is turned
                                // back into success with a null info. Any other failure stays in
                                // res, the plain case is still written for this column, and the
                                // loop then ends.
                                res = foreignKeyConstraintInfo.Init(oColumn.oColumnsTable.m_oConstraintInfo, oColumn.iKey);

                                if (res == Result.NoDataFound)
                                {
                                    foreignKeyConstraintInfo = null;
                                    res = Result.Success;
                                }

                                // The property type is chosen in this order: System.Boolean for a
                                // boolean column, then the enumeration type, then the foreign-key
                                // component reference type, and otherwise the column's own type.
                                // The enumeration and reference types are used only outside
                                // CollectionBase classes.
                                if (isBool)
                                {
                                    sType = "System.Boolean";
                                }
                                else if (!isBool && sCommonId != null && !oBaseClassDeclaration.Name.EndsWith("CollectionBase"))
                                {
                                    sType = sCommonId;
                                }
                                else if (!oBaseClassDeclaration.Name.EndsWith("CollectionBase") && foreignKeyConstraintInfo != null)
                                {
                                    // The reference type text is built from the table's namespace
                                    // starter, product family and agency owner.
                                    sType = foreignKeyConstraintInfo.GetAppropriateComponentRefString(oColumn.oColumnsTable.sNamespaceStarter, oColumn.oColumnsTable.sProdFamily, oColumn.oColumnsTable.sAgencyOwner);
                                }
                                else
                                {
                                    sType = GetColumnType(oColumn);
                                }


                                // A _REFERENCE case is added only for a non-CollectionBase class
                                // and a non-link table, and only when the column has a primary-key
                                // position, has a foreign key and is not handled by core. With
                                // sCommonID OwnerId this writes case "OWNERID_REFERENCE", which
                                // assigns this.OwnerId_Reference using the reference type.
                                if (!oBaseClassDeclaration.Name.EndsWith("CollectionBase") && (res.IsSuccess) && (!oColumn.oColumnsTable.IsLinkTable) && (oColumn.sPrimaryKeyPostion > 0) && (foreignKeyConstraintInfo != null) && !oColumn.oColumnsTable.ColumnIsHandledByCore(oColumn.sName))
                                {
                                    sbSource.Append(AddTabs(4) + "case \"");
                                    sbSource.Append(oColumn.sCommonID.ToUpper() + "_REFERENCE");
                                    sbSource.Append("\": " + Environment.NewLine);
                                    sbSource.Append(AddTabs(5) + string.Format("if ( value is {0} )", sType) + Environment.NewLine);
                                    sbSource.Append(AddTabs(5) + "{" + Environment.NewLine);
                                    sbSource.Append(AddTabs(6) + string.Format("{0} = {1};", "this." + oColumn.sCommonID + "_Reference"
                                        , string.Format("({0}){1}", sType, "value")) + Environment.NewLine);
                                    sbSource.Append(AddTabs(5) + "}" + Environment.NewLine);
                                    sbSource.Append(AddTabs(5) + "else" + Environment.NewLine);
                                    sbSource.Append(AddTabs(5) + "{" + Environment.NewLine);
                                    sbSource.Append(AddTabs(6) + string.Format("res.Add( new Result( {0}, {1}, {2} ) );", "ResultCodes.DBCodeGen.InvalidPropertyValue"
                                        , "ResultSeverity.Error",
                                        "\"The property '\" + name + \"' accepts only types of " + sType + ". The provided value was '\" + value + \"'\"") + Environment.NewLine);
                                    sbSource.Append(AddTabs(5) + "}" + Environment.NewLine);
                                    sbSource.Append(AddTabs(5) + "break;" + Environment.NewLine);
                                    // sType is reset so the plain case below casts to the column's
                                    // own type rather than the reference type.
                                    sType = GetColumnType(oColumn);
                                }


                                // The plain case assigns the property named by sCommonID directly,
                                // with no change check, auto-load or null flags; for example, case
                                // "OWNERID" sets this.OwnerId.
                                sbSource.Append(AddTabs(4) + "case \"");
                                sbSource.Append(oColumn.sCommonID.ToUpper());
                                sbSource.Append("\": " + Environment.NewLine);
                                sbSource.Append(AddTabs(5) + string.Format("if ( value is {0} )", sType) + Environment.NewLine);
                                sbSource.Append(AddTabs(5) + "{" + Environment.NewLine);
                                sbSource.Append(AddTabs(6) + string.Format("{0} = {1};", "this." + oColumn.sCommonID
                                    , string.Format("({0}){1}", sType, "value")) + Environment.NewLine);
                                sbSource.Append(AddTabs(5) + "}" + Environment.NewLine);
                                sbSource.Append(AddTabs(5) + "else" + Environment.NewLine);
                                sbSource.Append(AddTabs(5) + "{" + Environment.NewLine);
                                // A wrong type is added to res rather than replacing it, and the
                                // case then breaks.
                                sbSource.Append(AddTabs(6) + string.Format("res.Add( new Result( {0}, {1}, {2} ) );", "ResultCodes.DBCodeGen.InvalidPropertyValue"
                                    , "ResultSeverity.Error",
                                    "\"The property '\" + name + \"' accepts only types of " + sType + ". The provided value was '\" + value + \"'\"") + Environment.NewLine);
                                sbSource.Append(AddTabs(5) + "}" + Environment.NewLine);
                                sbSource.Append(AddTabs(5) + "break;" + Environment.NewLine);
                            }
                        }
                    }
                    
                    
                }
				// The default case is always written, so with no columns the switch holds only
				// this case; an unknown name adds an InvalidPropertySpecified error instead of
				// calling the base.
				sbSource.Append(AddTabs(4) + "default:" + Environment.NewLine);
				sbSource.Append(AddTabs(5) + string.Format("res.Add( new Result( {0}, {1}, {2} ) );", "ResultCodes.DBCodeGen.InvalidPropertySpecified"
                    , "ResultSeverity.Error", "\"The property '\" + name + \"' does not exist.\"") + Environment.NewLine);
				sbSource.Append(AddTabs(5) + "break;" + Environment.NewLine);
				sbSource.Append(AddTabs(3) + "}" + Environment.NewLine);
                // As in SetDataValue, the CodeDom generator supplies the semicolon that ends this
                // return.
                sbSource.Append(AddTabs(3) + "return res");
                _oSetPropertyValueMethod.Statements.Add(new CodeSnippetExpression(sbSource.ToString()));
                oBaseClassDeclaration.Members.Add(_oSetPropertyValueMethod);        
            }
            return res;
		}

        /// <summary>
        /// Get the conditional statement for the load validation.
        /// </summary>
        /// <returns>The load statement.</returns>
        private CodeConditionStatement GetPerformAutoLoadCheckStatement(string name)
        {
            // Builds as CodeDom objects the same guard that SetDataValue writes as text: if
            // (base.CanAutoLoad(name)) base.LoadByKey();.
            CodeConditionStatement oReturn = new CodeConditionStatement();
            oReturn.Condition = new CodeMethodInvokeExpression(new CodeBaseReferenceExpression()
                , "CanAutoLoad", new CodeSnippetExpression(name));
            // Adding the call expression to TrueStatements wraps it in an expression statement,
            // which ends with a semicolon in the output.
            oReturn.TrueStatements.Add(new CodeMethodInvokeExpression(new CodeBaseReferenceExpression(), "LoadByKey"));
            return oReturn;
        }
        #endregion
        
	}
    #endregion
}
