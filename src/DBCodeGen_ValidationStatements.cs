/*
 * Builds CodeDOM fragments and raw source text for generated data component classes. One group
 * makes property setters that mark a column dirty, reset the validity and loaded flags, and
 * optionally clear key fields. GetSystemType maps a type name to a System.Type.
 * GenerateCollectionProperties adds one getter property per one-to-many child to
 * m_oBaseClassDeclaration. CreateRequiredFieldStatements appends null and ID checks to the shared
 * m_mCheckAllRequired method and registers matching error codes, so that method object must exist
 * before it is called.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Text;
using Microsoft.CSharp;
using System.Data.SqlClient;
using System.Security.Cryptography;
using Welririx.Core;

namespace Welririx.MetaData
{
	public partial class DBCodeGen
	{
		/// <summary>
		/// Builds the "value actually changed" guard for a generated setter, with the statements
		/// from GetSetValidationStatements as its body. Bool-enum and non-foreign-key columns
		/// compare the stored field with the incoming value. Foreign-key columns generate (value ==
		/// null &amp;&amp; field != NullConst) || (value != null &amp;&amp; field !=
		/// ((RefComponent)value).KeyName). A referenced component therefore counts as a change only
		/// when its key differs from the stored key.
		/// </summary>
		private CodeConditionStatement CreateSetValidationDirtyStatements(
			ColumnType_Generic oOurColumn,
			bool bBoolEnumType,
			ForeignKeyInfo oFKInfo,
			TableType_Generic oOurTable)
		{
			CodeConditionStatement ccsRtrn = new CodeConditionStatement();
			// The stored value is read as this.<primitive data variable>.<column variable>. This
			// one expression is the left operand of every comparison below.
			CodePropertyReferenceExpression cpreFieldValue = new CodePropertyReferenceExpression(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), m_PrimitiveDataClassVariableName),
				GetPrimitiveDataClassVariableName(oOurColumn)) ;

			if( bBoolEnumType || oFKInfo == null ) {
				CodeBinaryOperatorExpression cboeValue = new CodeBinaryOperatorExpression();
				cboeValue.Left = cpreFieldValue;

				if( bBoolEnumType ) {
					// The setter's bool is turned into the stored "Y"/"N" string before comparing.
					// Example: setting true on a column holding "N" compares "N" != "Y", which is
					// true, so the column becomes dirty.
					cboeValue.Right = new CodeSnippetExpression("( value ? \"Y\" : \"N\" )");
				}
				else {
					cboeValue.Right = new CodePropertySetValueReferenceExpression();
				}

				cboeValue.Operator = CodeBinaryOperatorType.IdentityInequality;
				ccsRtrn.Condition = cboeValue;
			}
			else {
				// The column type's static null constant is the stored value that stands for "no
				// reference". It is compared against when the incoming component is null.
				CodeVariableReferenceExpression cvreNullValueHolder = new CodeVariableReferenceExpression(
					GetStaticNullConstant(GetColumnType(oOurColumn)));

				CodeBinaryOperatorExpression cboFirstValue = new CodeBinaryOperatorExpression(
					new CodePropertySetValueReferenceExpression(),
					CodeBinaryOperatorType.ValueEquality, new CodePrimitiveExpression(null));

				CodeBinaryOperatorExpression cboSecondValue = new CodeBinaryOperatorExpression(
					new CodePropertySetValueReferenceExpression(),
					CodeBinaryOperatorType.IdentityInequality, new CodePrimitiveExpression(null));


				CodeBinaryOperatorExpression cboThirdValue = new CodeBinaryOperatorExpression();
				cboThirdValue.Left = cpreFieldValue;
				cboThirdValue.Operator = CodeBinaryOperatorType.IdentityInequality;
				cboThirdValue.Right = cvreNullValueHolder;

				// The cast and key read sit in the second disjunct after "value != null &&". The
				// generated C# short-circuits, so the cast is evaluated only for a non-null value.
				CodeBinaryOperatorExpression cboFourthValue = new CodeBinaryOperatorExpression(
					cpreFieldValue,
					CodeBinaryOperatorType.IdentityInequality, new CodeFieldReferenceExpression(
					new CodeCastExpression(oFKInfo.GetAppropriateComponentRef(
					oOurColumn.oColumnsTable.sNamespaceStarter, 
					oOurColumn.oColumnsTable.sProdFamily,
					oOurColumn.oColumnsTable.sAgencyOwner), new CodePropertySetValueReferenceExpression()),
					oFKInfo.GetRefTableKeyName(oOurColumn.oColumnsTable.sNamespaceStarter,oOurColumn.oColumnsTable.sProdFamily )
					));

				ccsRtrn.Condition =
					new CodeBinaryOperatorExpression(
					new CodeBinaryOperatorExpression(
					cboFirstValue,	CodeBinaryOperatorType.BooleanAnd, cboThirdValue),
					CodeBinaryOperatorType.BooleanOr,
					new CodeBinaryOperatorExpression(
					cboSecondValue, CodeBinaryOperatorType.BooleanAnd, cboFourthValue));
			}

			// Both condition shapes share the same body, so dirty marking is identical for plain
			// and foreign-key columns.
			ccsRtrn.TrueStatements.AddRange(GetSetValidationStatements(oOurColumn, oOurTable));

			return ccsRtrn;
		}

		/// <summary>
		/// Returns setter body statements in a fixed order: SetDirty, hasChanged = true, IsValid
		/// reset, key clearing, then IsLoaded reset and bNotifyParent = true. hasChanged and
		/// bNotifyParent are emitted as bare variable names, so the surrounding generated setter
		/// must declare them.
		/// </summary>
		private CodeStatementCollection GetSetValidationStatements(
			ColumnType_Generic oOurColumn, 
			TableType_Generic oOurTable )
		{
			CodeStatementCollection cscReturn = new CodeStatementCollection();

			CodeAssignStatement casSetIsValidFalse= new CodeAssignStatement(
					new CodePropertyReferenceExpression(
							new CodeBaseReferenceExpression(),
							"IsValid"),
						new CodeSnippetExpression("false"));

			CodeAssignStatement casSetIsLoadedFalse= new CodeAssignStatement(
					new CodePropertyReferenceExpression(
							new CodeBaseReferenceExpression(),
							"IsLoaded"),
						new CodeSnippetExpression("false"));

			// SetDirty is called on the primitive data object, and the column's variable name is
			// passed as a string literal.
			CodeMethodInvokeExpression cmieSetDirty  = new CodeMethodInvokeExpression(new CodeFieldReferenceExpression( new CodeThisReferenceExpression(), m_PrimitiveDataClassVariableName), "SetDirty", new CodePrimitiveExpression( GetPrimitiveDataClassVariableName( oOurColumn ) ) );

			cscReturn.Add( cmieSetDirty );

			cscReturn.Add(new CodeAssignStatement( new CodeVariableReferenceExpression("hasChanged") ,new CodeSnippetExpression("true")) );


			// Any key or ID column invalidates the component. Only key columns (below) also mark
			// it unloaded and request parent notification.
			if( oOurColumn.bIsAKey || oOurColumn.bIsAnID )
			{
				cscReturn.Add( casSetIsValidFalse );

			}
		
			
			//If this is an Identifier field and is not a key and it is identified as having a unique identifier
			// then check for the empty value and clear out every primary key field that is not a reference
			//that way a null unique identifier will not create false unique records 
			if( oOurColumn.sUniqueIdentifier && oOurColumn.bIsAnID && !oOurColumn.bIsAKey)
			{
				CodeConditionStatement CodeCondition4UniqueKey = new CodeConditionStatement();
				CodeCondition4UniqueKey.Condition = new CodeMethodInvokeExpression(new CodeTypeReferenceExpression("Component"),"IsEmptyValue", new CodeExpression[] { new CodePropertySetValueReferenceExpression() }); 
				// Enumerates the table's column dictionary and resets every column with a positive
				// primary key position whose common ID does not end in "_Reference". Example:
				// columns A (position 1), B_Reference (position 2) and C (position 0) produce a
				// single reset, of A, to its null constant.
				IDictionaryEnumerator enumCols = oOurTable.oColumns.GetEnumerator();
				while(enumCols.MoveNext())
				{
					ColumnType_Generic oColumn = (ColumnType_Generic)enumCols.Value;
					if( oColumn.sPrimaryKeyPostion > 0 && !oColumn.sCommonID.EndsWith("_Reference"))
					{
						// A property reference with a null target renders as the bare property
						// name, so the assignment resolves within the generated class.
						CodeCondition4UniqueKey.TrueStatements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(null,oColumn.sCommonID  ), new CodeVariableReferenceExpression(GetStaticNullConstant(GetColumnType(oColumn))))); 
					}
				}
				// The if block is emitted only when at least one key field qualifies, so no empty
				// conditional is generated.
				if( CodeCondition4UniqueKey.TrueStatements.Count > 0)
					cscReturn.Add( CodeCondition4UniqueKey );
			}


			if( oOurColumn.bIsAKey ) {
				cscReturn.Add( casSetIsLoadedFalse );
				cscReturn.Add(new CodeAssignStatement( new CodeVariableReferenceExpression("bNotifyParent") ,new CodeSnippetExpression("true")) );
			}

			return cscReturn;
		}

		/// <summary>
		/// Produces the text form of the setter body, with each line indented by
		/// AddTabs(iStartTab). There is no newline before the first line or after the last. For a
		/// key column the order is SetDirty, base.IsValid = false, base.IsLoaded = false,
		/// sValueString, NotifyParent(), InternalOnPropertyChanged. A non-key ID column drops the
		/// IsLoaded and NotifyParent lines.
		/// </summary>
		private String GetSetValidationStatementsText(
			ColumnType_Generic oOurColumn, 
			Int32 iStartTab,
			String sValueString,
			Boolean bIsSearchColumn )
		{
			StringBuilder csbReturn = new StringBuilder();

			csbReturn.Append(AddTabs(iStartTab));
			if( bIsSearchColumn )
			{
				// Search columns use a separate dirty key with "_SEARCH" appended. The escaped
				// quotes make the output read this.<var>.SetDirty("<column>_SEARCH");.
				csbReturn.Append(String.Format("this.{0}.SetDirty(\"{1}\");"
				, m_PrimitiveDataClassVariableName, 
				GetPrimitiveDataClassVariableName(oOurColumn) + "_SEARCH"));
			}
			else
			{
				csbReturn.Append(String.Format("this.{0}.SetDirty(\"{1}\");"
				, m_PrimitiveDataClassVariableName, 
				GetPrimitiveDataClassVariableName(oOurColumn)));
			}
			if( oOurColumn.bIsAKey || oOurColumn.bIsAnID ) {
				csbReturn.Append(Environment.NewLine);
				csbReturn.Append(AddTabs(iStartTab) );
				csbReturn.Append(String.Format("base.IsValid = false;" ));
			}

			if( oOurColumn.bIsAKey ) {
				csbReturn.Append(Environment.NewLine);
				csbReturn.Append(AddTabs(iStartTab) );
				csbReturn.Append(String.Format("base.IsLoaded = false;" ));
				csbReturn.Append(Environment.NewLine);
				csbReturn.Append(AddTabs(iStartTab) );
				// sValueString is inserted verbatim, so the caller supplies the complete
				// assignment statement, including its semicolon.
				csbReturn.Append(sValueString);
				csbReturn.Append(Environment.NewLine);
				csbReturn.Append(AddTabs(iStartTab) );
				csbReturn.Append(String.Format("NotifyParent();" ));
			}
			else {
				csbReturn.Append(Environment.NewLine);
				csbReturn.Append(AddTabs(iStartTab) );
				csbReturn.Append(sValueString);
			}

			csbReturn.Append(Environment.NewLine);
			csbReturn.Append(AddTabs(iStartTab));
			// The first argument is the column's sName as a string literal. The second is emitted
			// as code, <table variable>.<column variable>, not as a literal.
			csbReturn.Append(String.Format("InternalOnPropertyChanged(\"{0}\", {1});", 
				oOurColumn.sName, 
				GetPrimitiveDataClassVariableName(oOurColumn.oColumnsTable)+
				"."+
				GetPrimitiveDataClassVariableName(oOurColumn)));

			return csbReturn.ToString();
		}

		//---------------------------------------------------------------------------------------
		private Result GetSystemType(String sSystemType, out System.Type oType)
		{
			// Matching is exact and case-sensitive; "ByteArray" maps to byte[]. Any other name
			// leaves oType null and returns a Critical result with code 28001 naming the
			// unrecognized type.
			Result resReturn = Result.Success;
			oType = null;

			switch(sSystemType)
			{
				case "bool":
					oType = typeof(System.Boolean);
					break;
				case "ByteArray":
					oType = typeof(System.Byte[]);
					break;
				case "DateTime":
					oType = typeof(System.DateTime);
					break;
				case "decimal":
					oType = typeof(System.Decimal);
					break;
				case "double":
					oType = typeof(System.Double);
					break;
				case "int":
					oType = typeof(System.Int32);
					break;
				case "long":
					oType = typeof(System.Int64);
					break;
				case "short":
					oType = typeof(System.Int16);
					break;
				case "string":
					oType = typeof(System.String);
					break;
				default:
					resReturn = new Result( 28001L,	ResultSeverity.Critical, sSystemType+" is an unrecognized system type");
					break;
			}

			return resReturn;

		}

		//---------------------------------------------------------------------------------------
		private Result GenerateCollectionProperties(TableType_Generic oColumnsTable)
		{
			Result resReturn = Result.Success;

			CodeConditionStatement cConIfChildAreNew = null;
			CodeMemberProperty memberProperty = null;
			System.Type oType = null;
			foreach( OneToManyChild_Generic oChildrenInfo in GetCollectionPropertyColumns(oColumnsTable))
			{
				GetSystemType(DBCodeGenUtils.ConvertSQLType(oChildrenInfo.oParentColumn.sSQLType), out oType);
				memberProperty = new CodeMemberProperty();
				memberProperty.Name = oChildrenInfo.sConstraintCommonID;
				memberProperty.Type = GetProdFamilySpecificCompCollectionReference(oColumnsTable.sNamespaceStarter, oChildrenInfo.sChildTblProdFamQualifier, oColumnsTable.sProdFamily, oChildrenInfo.sChildTblProdFmly, oChildrenInfo.sChildTblCommonID);

				memberProperty.Attributes = MemberAttributes.Public;

				// resReturn is reassigned for each child. If writing comments fails, that child's
				// property and table-name entry are skipped, and the loop continues with the next
				// child.
				resReturn = CreateSummaryComments(memberProperty.Comments,oChildrenInfo.sSummaryDescription);
				if( resReturn.IsSuccess ) {
					resReturn = CreateMetaDataGeneratedComments(memberProperty.Comments);
				}

				if(resReturn.IsSuccess) {
					memberProperty.GetStatements.Add(
						new CodeVariableDeclarationStatement(new CodeTypeReference("IComponent"),"iChild"));

					memberProperty.GetStatements.Add(
						new CodeVariableDeclarationStatement("Result","res", 
						new CodeMethodInvokeExpression(null,"GetChild",
						new CodeArgumentReferenceExpression("\""+ oColumnsTable.sNamespaceStarter +oChildrenInfo.sChildTblProdFmly+"."+oChildrenInfo.sCollectionPropertyName+"\""),
						new CodeArgumentReferenceExpression("\""+oChildrenInfo.sConstraintCommonID+"\""),
						new CodeDirectionExpression(FieldDirection.Out,new CodeVariableReferenceExpression("iChild") ))));

					// "res[0].Code" is passed as a variable name, so it is emitted verbatim as an
					// indexed member access.
					cConIfChildAreNew  = new CodeConditionStatement(new CodeBinaryOperatorExpression(
						new CodeVariableReferenceExpression("res[0].Code"),
						CodeBinaryOperatorType.IdentityEquality,
						new CodePropertyReferenceExpression(new CodeVariableReferenceExpression("ResultCodes"),"NewComponent")));

					// The condition is added to the getter before its body exists. CodeDOM keeps
					// the reference, so the statement added further down still appears inside this
					// if.
					memberProperty.GetStatements.Add(cConIfChildAreNew);
			
					memberProperty.GetStatements.Add(
						new CodeMethodReturnStatement(
						new CodeCastExpression(
						GetProdFamilySpecificCompCollectionReference(oColumnsTable.sNamespaceStarter, oChildrenInfo.sChildTblProdFamQualifier, oColumnsTable.sProdFamily, 
																		oChildrenInfo.sChildTblProdFmly, oChildrenInfo.sChildTblCommonID),
						new CodeVariableReferenceExpression("iChild"))));

				}

				if(resReturn.IsSuccess)
				{
					m_oBaseClassDeclaration.Members.Add(memberProperty);
				}
				if(resReturn.IsSuccess)
				{
					CreateGetTableNameOfChildCollectionEntry(oChildrenInfo.sConstraintCommonID, oChildrenInfo.sChildTblProdFmly, oChildrenInfo.sChildTblCommonID);
				}
				if (resReturn.IsSuccess)
				{
					// The child collection's key property is named through GetRefTableKeyName with
					// the "T" suffix argument. It is assigned the parent column's value, read by
					// CreateGetData_ByType_NoReturn.
					cConIfChildAreNew.TrueStatements.Add(
						new CodeAssignStatement(
						new CodePropertyReferenceExpression(
						new CodeCastExpression(GetProdFamilySpecificCompCollectionReference(oColumnsTable.sNamespaceStarter,
						oChildrenInfo.sChildTblProdFamQualifier, oColumnsTable.sProdFamily, oChildrenInfo.sChildTblProdFmly, 
						oChildrenInfo.sChildTblCommonID),
						new CodeVariableReferenceExpression("iChild")),
						GetRefTableKeyName(
						oColumnsTable.sNamespaceStarter,
						oColumnsTable.sProdFamily, 
						oChildrenInfo.sChildTblProdFmly, 
						oChildrenInfo.sChildColumnCommonID,
						"T")),
						CreateGetData_ByType_NoReturn(oChildrenInfo.oParentColumn)));
				}
			}
			return resReturn;
		}

		/// <summary>
		/// Appends per-column checks to m_mCheckAllRequired. The generated code uses the locals res
		/// and resIndividual, which that method must declare. For non-foreign-key columns, only
		/// bool-enum, named-enumeration, INTEGER/I, SHORT/S and VARCHAR/V columns get a check and
		/// an error code. Any other SQL type adds nothing. The returned result is always Success.
		/// </summary>
		private Result CreateRequiredFieldStatements(ColumnType_Generic oOurColumn, Boolean bBoolEnumType, String sRtrnEnumerationName, ForeignKeyInfo oFKInfo)
		{
			Result resReturn = Result.Success;
			CodeConditionStatement cConIfNull = null;

			if( oFKInfo == null ) {
				Boolean bRtrnPrimitiveType = false;

				if( bBoolEnumType ) {
					bRtrnPrimitiveType = true;
				}
				else if( sRtrnEnumerationName != null && sRtrnEnumerationName.Length > 0 ) {
					bRtrnPrimitiveType = true;
				}
				else if ( oOurColumn.sSQLType.CompareTo("INTEGER") == 0 || oOurColumn.sSQLType.CompareTo("I") == 0 || 
					oOurColumn.sSQLType.CompareTo("SHORT") == 0 || oOurColumn.sSQLType.CompareTo("S") == 0) {
					bRtrnPrimitiveType = true;
				}				
				else if ( oOurColumn.sSQLType.CompareTo("VARCHAR") == 0 || oOurColumn.sSQLType.CompareTo("V") == 0 ) {
					bRtrnPrimitiveType = true;
				}

				// The IsNull condition is built up front but attached only in the non-bool
				// branches. It receives the column's variable name as a string literal.
				cConIfNull  = new CodeConditionStatement(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(),"IsNull",new CodePrimitiveExpression(GetPrimitiveDataClassVariableName(oOurColumn)))  );
						
				if ( bRtrnPrimitiveType ) {
					if( bBoolEnumType ) {
						m_mCheckAllRequired.Statements.Add(new CodeCommentStatement("",false));
						m_mCheckAllRequired.Statements.Add(new CodeCommentStatement("Verify "+oOurColumn.sCommonID+" is not 'null'.",false));
						m_mCheckAllRequired.Statements.Add(new CodeCommentStatement("Get the value of "+oOurColumn.sCommonID+" which if not set will return a 'false' value, which we need to set into the underlying DataSet value.",false));

						// A self-assignment such as this.Active = this.Active. The getter returns
						// false when the value is unset, and the setter then writes that false
						// into the underlying DataSet value, so a bool-enum column is never
						// reported as missing.
						CodeAssignStatement cassSetBoolVal = new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(),oOurColumn.sCommonID ), new CodeFieldReferenceExpression(new CodeThisReferenceExpression(),oOurColumn.sCommonID ));

						m_mCheckAllRequired.Statements.Add(cassSetBoolVal);
					}
					else if( !oOurColumn.bIsIdentityKey) {
						
						m_mCheckAllRequired.Statements.Add(new CodeCommentStatement("",false));
						m_mCheckAllRequired.Statements.Add(new CodeCommentStatement("Verify "+oOurColumn.sCommonID+" is not 'null'.",false));
						m_mCheckAllRequired.Statements.Add(cConIfNull);


						// Adds a UserError result whose code is <Table>Errors.NO<Column>. Example:
						// column CustomerID on table Order yields OrderErrors.NOCustomerID with
						// "CustomerID is required for a valid Order".
						cConIfNull.TrueStatements.Add(
							
							new CodeAssignStatement(	new CodeVariableReferenceExpression("res"),new CodeMethodInvokeExpression(
							new CodeVariableReferenceExpression("res"),"Add", new CodeObjectCreateExpression("Result", new CodeFieldReferenceExpression(new CodeArgumentReferenceExpression(oOurColumn.oColumnsTable.sCommonID+"Errors"),"NO"+oOurColumn.sCommonID ), new CodeFieldReferenceExpression(new CodeArgumentReferenceExpression("ResultSeverity"),"UserError"),new CodeArgumentReferenceExpression( String.Format( "\"{0} is required for a valid {1}\"", oOurColumn.sCommonID, oOurColumn.oColumnsTable.sCommonID))))));


					}
					else {
						m_mCheckAllRequired.Statements.Add(new CodeCommentStatement("",false));
						m_mCheckAllRequired.Statements.Add(new CodeCommentStatement("Verify "+oOurColumn.sCommonID+" is not 'null'.",false));
						m_mCheckAllRequired.Statements.Add(cConIfNull);

						// For identity key columns the error is nested under ComponentStatus !=
						// ComponentProcessStatus.Inserting. A null identity key is therefore not
						// reported while the component is being inserted.
						CodeConditionStatement cConIfNotInserting  = new CodeConditionStatement(new CodeBinaryOperatorExpression(new CodeArgumentReferenceExpression("ComponentStatus"), CodeBinaryOperatorType.IdentityInequality, new CodeFieldReferenceExpression(new CodeArgumentReferenceExpression("ComponentProcessStatus"), "Inserting" ))  );

						cConIfNotInserting.TrueStatements.Add(
							
							new CodeAssignStatement(	new CodeVariableReferenceExpression("res"),new CodeMethodInvokeExpression(
							new CodeVariableReferenceExpression("res"),"Add", new CodeObjectCreateExpression("Result", new CodeFieldReferenceExpression(new CodeArgumentReferenceExpression(oOurColumn.oColumnsTable.sCommonID+"Errors"),"NO"+oOurColumn.sCommonID ), new CodeFieldReferenceExpression(new CodeArgumentReferenceExpression("ResultSeverity"),"UserError"),new CodeArgumentReferenceExpression( String.Format( "\"{0} is required for a valid {1}\"", oOurColumn.sCommonID, oOurColumn.oColumnsTable.sCommonID))))));

						cConIfNull.TrueStatements.Add(cConIfNotInserting);
					}
					// Registers the NO<Column> code and message used by the generated Result. This
					// also runs for bool-enum columns, whose check emits no error.
					AddErrorCode("NO"+oOurColumn.sCommonID, String.Format("{0} is required for a valid {1}", oOurColumn.sCommonID, oOurColumn.oColumnsTable.sCommonID ));
				}
			}
			else {				
				if(resReturn.IsSuccess)
				{
					m_mCheckAllRequired.Statements.Add(new CodeCommentStatement("",false));
					m_mCheckAllRequired.Statements.Add(new CodeCommentStatement("Verify "+oOurColumn.sCommonID+" has its required IDs.",false));

					// The referenced component's CheckRequiredIDs is called only when the
					// component property is non-null. Its result is stored in resIndividual for
					// the combined test below.
					CodeConditionStatement cConIfNull4CompRequiredIDs  = new CodeConditionStatement(new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression(oOurColumn.sCommonID), CodeBinaryOperatorType.IdentityInequality, new CodePrimitiveExpression(null))  );
					cConIfNull4CompRequiredIDs.TrueStatements.Add(
						new CodeAssignStatement(
						new CodeVariableReferenceExpression("resIndividual"),new CodeMethodInvokeExpression(
						new CodeVariableReferenceExpression(oOurColumn.sCommonID),"CheckRequiredIDs") ));

					m_mCheckAllRequired.Statements.Add(cConIfNull4CompRequiredIDs);
					// Reports the column when any of three conditions holds: the referenced record
					// is a null record, the column's own stored value is null, or CheckRequiredIDs
					// did not succeed.
					cConIfNull  = new CodeConditionStatement(
																								   new CodeBinaryOperatorExpression(
																								   new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(oOurColumn.sCommonID),"IsNullRec"),
																								   CodeBinaryOperatorType.BooleanOr,
																								   new CodeBinaryOperatorExpression(
																								   new CodeMethodInvokeExpression(new CodeThisReferenceExpression(),"IsNull",new CodePrimitiveExpression(GetPrimitiveDataClassVariableName(oOurColumn))),
																								   CodeBinaryOperatorType.BooleanOr,
																								   new CodeBinaryOperatorExpression(new CodePropertyReferenceExpression(new CodeVariableReferenceExpression("resIndividual"),"IsSuccess"),
																								   CodeBinaryOperatorType.IdentityEquality,
																								   new CodePrimitiveExpression(false)
																								   ))));
									


					// The detailed result from CheckRequiredIDs is merged into res first, then the
					// column's NO<Column> error is added. Both appear when the condition fires.
					cConIfNull.TrueStatements.Add(									
						new CodeAssignStatement(	new CodeVariableReferenceExpression("res"),new CodeMethodInvokeExpression(
						new CodeFieldReferenceExpression(null,"res"),"Add", new CodeVariableReferenceExpression("resIndividual")) ));


					cConIfNull.TrueStatements.Add(
						
						new CodeAssignStatement(	new CodeVariableReferenceExpression("res"),new CodeMethodInvokeExpression(
						new CodeVariableReferenceExpression("res"),"Add", new CodeObjectCreateExpression("Result", new CodeFieldReferenceExpression(new CodeArgumentReferenceExpression(oOurColumn.oColumnsTable.sCommonID+"Errors"),"NO"+oOurColumn.sCommonID ), new CodeFieldReferenceExpression(new CodeArgumentReferenceExpression("ResultSeverity"),"UserError"),new CodeArgumentReferenceExpression(String.Format("\"{0} is required for a valid {1}\"", oOurColumn.sCommonID, oOurColumn.oColumnsTable.sCommonID))))));


					m_mCheckAllRequired.Statements.Add(cConIfNull);
					AddErrorCode("NO"+oOurColumn.sCommonID, String.Format("{0} is required for a valid {1}", oOurColumn.sCommonID, oOurColumn.oColumnsTable.sCommonID ));
				}
			}


			return resReturn;
		}
	}
}
