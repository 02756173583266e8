using System;
using System.CodeDom;
using System.CodeDom.Compiler;

using Microsoft.Win32;

using Welririx.Core;

namespace Welririx.MetaData
{
	public partial class DBCodeGen
	{
		#region Methods
		private Welririx.Core.Result CreateGetStatements(ColumnType_Generic oOurColumn,
			bool bBoolEnumType,
			ref CodeMemberProperty oCodeMemProp,
			ForeignKeyInfo oFKInfo)
		{
			Welririx.Core.Result res=Welririx.Core.Result.Success;
			string sGetMethodName=null;
			CodeTypeReference oTypeRef=null;
			string sSQLType=DBCodeGenUtils.ConvertSQLType(oOurColumn.sSQLType);
			Type oSystemType=null;
			res = GetSystemType(sSQLType, out oSystemType);
			// Key columns skip the auto-load check, since loading a record depends on its key
			// already being set.
			if (!oOurColumn.bIsAKey)
				oCodeMemProp.GetStatements.Add(GetPerformAutoLoadCheckStatement("\""+oOurColumn.sName+"\""));

			//if this column has a foreign key
			if (res.IsSuccess && oFKInfo != null)
			{
				// The qualified name of the referenced business object is recorded once per
				// distinct target, so a type referenced by several columns is still listed only
				// once.
				if(!m_aReferencedWelririxBusObjs.Contains(oFKInfo.m_sRefProdFamQualifier+oFKInfo.m_sRefProdFamily+"."+oFKInfo.m_sRefTblCommonID))
					m_aReferencedWelririxBusObjs.Add(oFKInfo.m_sRefProdFamQualifier+oFKInfo.m_sRefProdFamily+"."+oFKInfo.m_sRefTblCommonID);

				if (res.IsSuccess)
				{
					sGetMethodName="GetChild";

					CodeBinaryOperatorExpression expIsUnset=new CodeBinaryOperatorExpression(
						new CodePropertyReferenceExpression(
							new CodeFieldReferenceExpression(
							new CodeThisReferenceExpression(),
							m_PrimitiveDataClassVariableName),
						GetPrimitiveDataClassVariableName(oOurColumn)),
						CodeBinaryOperatorType.ValueEquality,
						new CodeVariableReferenceExpression(GetStaticNullConstant(GetColumnType(oOurColumn))));

					CodeAssignStatement assGetChildForced=
						new CodeAssignStatement(
							new CodeVariableReferenceExpression("res"),
							new CodeMethodInvokeExpression(
							null,
							sGetMethodName,
							new CodeSnippetExpression("\""+oFKInfo.m_sRefProdFamQualifier+oFKInfo.m_sRefProdFamily+"."+oFKInfo.m_sRefTblCommonID+"\""),
							new CodeSnippetExpression("\""+oOurColumn.sCommonID+"\""),
							new CodeDirectionExpression(System.CodeDom.FieldDirection.Out, new CodeVariableReferenceExpression("iChild")),
							new CodePrimitiveExpression(true)));

					CodeAssignStatement assGetChildUnforced=
						new CodeAssignStatement(
						new CodeVariableReferenceExpression("res"),
						new CodeMethodInvokeExpression(
						null,
						sGetMethodName,
						new CodeSnippetExpression("\""+oFKInfo.m_sRefProdFamQualifier+oFKInfo.m_sRefProdFamily+"."+oFKInfo.m_sRefTblCommonID+"\""),
						new CodeSnippetExpression("\""+oOurColumn.sCommonID+"\""),
						new CodeDirectionExpression(System.CodeDom.FieldDirection.Out, new CodeVariableReferenceExpression("iChild")),
						new CodePrimitiveExpression(false)));

					oCodeMemProp.GetStatements.Add(CodeGenUtiliyMethods.GetStmt_DeclareResultAsNull("res"));
					oCodeMemProp.GetStatements.Add(new CodeVariableDeclarationStatement(
						new CodeTypeReference("IComponent"),
						"iChild",
						new CodePrimitiveExpression(null)));

					// A referenced table with a null record never leaves the key unset: an empty
					// key is first pointed at DBNullRec and marked not-null, then the child is
					// always fetched with creation forced (true).
					if(oFKInfo.m_bRefTableHasNullRec)
					{
						//if this column references a table that has a null record:
						oCodeMemProp.GetStatements.Add(new CodeCommentStatement(""));
						oCodeMemProp.GetStatements.Add(new CodeCommentStatement("...if we are validating and this component's underlying storage value has not been set"));
						CodeConditionStatement cond1=new CodeConditionStatement(expIsUnset);
						cond1.TrueStatements.Add(new CodeCommentStatement(""));
						cond1.TrueStatements.Add(new CodeCommentStatement("...set it to DBNullRec (since the referenced table is flagged as having a 'Null' record)."));
						cond1.TrueStatements.Add(CreateSetDataValueMethod(oOurColumn, GetDBNullRecExpression(GetColumnType(oOurColumn))));
						cond1.TrueStatements.Add(new CodeMethodInvokeExpression(
							new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), m_PrimitiveDataClassVariableName),
							"SetNotNull",
							new CodePrimitiveExpression(GetPrimitiveDataClassVariableName(oOurColumn))));
						oCodeMemProp.GetStatements.Add(cond1);
						oCodeMemProp.GetStatements.Add(assGetChildForced);
					}
					else
					{
						//if this column could possibly be a null reference to the parent
						oCodeMemProp.GetStatements.Add(new CodeCommentStatement(""));
						oCodeMemProp.GetStatements.Add(new CodeCommentStatement("...if we are validating and this component's underlying storage value has not been set"));
						// When the referenced table has no null record, an unset key during
						// validation must not create a child; the get passes false so validation
						// can see the reference is empty instead of a freshly made component.
						CodeConditionStatement cond1=new CodeConditionStatement(												// If
							new CodeBinaryOperatorExpression(																//	& on...
							expIsUnset,																						//		Property underlying storage varibale
							CodeBinaryOperatorType.BooleanAnd,																//		 AND
							new CodeFieldReferenceExpression(																//		this component's "validating" state
							new CodeThisReferenceExpression(),
							"IsValidating")));
						cond1.TrueStatements.Add(new CodeCommentStatement(""));
						cond1.TrueStatements.Add(new CodeCommentStatement("...then do NOT force the creation of a new 'child' component"));
						cond1.TrueStatements.Add(assGetChildUnforced);
						cond1.FalseStatements.Add(new CodeCommentStatement(""));
						cond1.FalseStatements.Add(new CodeCommentStatement("...else force creation if not already instantiated"));
						cond1.FalseStatements.Add(assGetChildForced);
						oCodeMemProp.GetStatements.Add(cond1);
					}

					oCodeMemProp.GetStatements.Add(new CodeCommentStatement(""));
					oCodeMemProp.GetStatements.Add(new CodeCommentStatement("If the child was just created."));

					// The generated getter reads only the first entry of the result, and only the
					// NewComponent code tells it that GetChild created the child rather than
					// finding one.
					CodeConditionStatement cond2=new CodeConditionStatement(		// If...
						new CodeBinaryOperatorExpression(					//	Logical comparison of...
						new CodeFieldReferenceExpression(					//		the code of the first element of the result
						new CodeIndexerExpression(							//		Indexer statement
						new CodeVariableReferenceExpression("res"),			//			Getting the first element of our result array
						new CodePrimitiveExpression(0)), "Code"),			//		
						CodeBinaryOperatorType.IdentityEquality,			//		returns an Identity Equality...
						new CodePropertyReferenceExpression(				//			compared to
						new CodeVariableReferenceExpression("ResultCodes"),	//				the "ResultCodes" value
						"NewComponent")));									//				for a new component
					oCodeMemProp.GetStatements.Add(cond2);

					cond2.TrueStatements.Add(new CodeCommentStatement(""));
					cond2.TrueStatements.Add(new CodeCommentStatement("Set the child's underlying value to be that of this component."));
					// A new child takes its key from this component, so the child and the stored
					// foreign key value agree; the same expression is reused below as the notified
					// value.
					CodeExpression setExpChild=CreateGetData_ByType_NoReturn(oOurColumn);
					cond2.TrueStatements.Add(
						new CodeAssignStatement(										//	Assign...
							new CodePropertyReferenceExpression(						//		the key property of
								new CodeCastExpression(									//		the child object
									oFKInfo.GetAppropriateComponentRef(oOurColumn.oColumnsTable.sNamespaceStarter, oOurColumn.oColumnsTable.sProdFamily, oOurColumn.oColumnsTable.sAgencyOwner),
									new CodeVariableReferenceExpression("iChild")),		//		'iChild', cast to the referenced component type
								oFKInfo.GetRefTableKeyName(oOurColumn.oColumnsTable.sNamespaceStarter, oOurColumn.oColumnsTable.sProdFamily)),
							setExpChild));											//			to the current component's underlying value

					CodeMethodInvokeExpression meth1=
						new CodeMethodInvokeExpression(
						null,
						"InternalOnPropertyChanged",
						new CodePrimitiveExpression(GetPrimitiveDataClassVariableName(oOurColumn)),
						setExpChild);

					CodeExpression setExpById=oFKInfo.GetCastedKeyExpression(oOurColumn.oColumnsTable,"iChild");

					CodeAssignStatement setvaluebyid=CreateSetDataValueMethod(oOurColumn, setExpById);
					
					// With a null record the child may still come back null, and then the stored
					// value is left as it is; otherwise the stored value is copied from the
					// child's key and a change is raised.
					if(oFKInfo.m_bRefTableHasNullRec)
					{
						//if this table has a null record:
						cond2.FalseStatements.Add(new CodeCommentStatement(""));
						cond2.FalseStatements.Add(new CodeCommentStatement("Set this component's underlying value to that of the child's"));

						CodeConditionStatement cond3=new CodeConditionStatement(									// if(...
							new CodeBinaryOperatorExpression(														//	inequality between
							new CodeArgumentReferenceExpression("iChild"),											//		my reference the child object
							CodeBinaryOperatorType.IdentityInequality,												//	(identity inequality)
							new CodePrimitiveExpression(null)));																//		and nothing
						
						cond3.TrueStatements.Add(setvaluebyid);
						cond3.TrueStatements.Add(meth1);

						cond2.FalseStatements.Add(cond3);

					}
					else
					{
						cond2.FalseStatements.Add(new CodeCommentStatement(""));
						cond2.FalseStatements.Add(new CodeCommentStatement("else if the child does not exist ( can only be true if we are currently validating"));
						cond2.FalseStatements.Add(new CodeCommentStatement("and this is not a reference to a table flagged to have a DBNullRec)."));

						// Without a null record a null child can only follow the non-forcing get
						// above, which runs only while validating.
						CodeConditionStatement cond3=new CodeConditionStatement(									// If...
							new CodeBinaryOperatorExpression(														//	& on...
							new CodeVariableReferenceExpression("iChild"),											//		the parent child object returned is null
							CodeBinaryOperatorType.IdentityEquality,												//	which means evaluation similarity
							new CodePrimitiveExpression(null)));														//		true if the child returned is null reference
						cond2.FalseStatements.Add(cond3);

						cond3.TrueStatements.Add(new CodeCommentStatement(""));
						cond3.TrueStatements.Add(new CodeCommentStatement("Set this component's underlying value to null"));

						CodeExpression setExpNull=new CodeVariableReferenceExpression(GetStaticNullConstant(GetColumnType(oOurColumn)));	// As component's underlying storage value...

						// The stored value is reset to its null constant only when not validating,
						// so the value being validated is not wiped out.
						CodeConditionStatement cond4=new CodeConditionStatement(									// If...

							new CodeBinaryOperatorExpression(														//	& on...
							new CodeFieldReferenceExpression(														//	a field named
							new CodeThisReferenceExpression(),														//		of the current object's
							"IsValidating"),																		//			boolean property 'isValidating'
							CodeBinaryOperatorType.IdentityInequality,												//	returns not equal
							new CodePrimitiveExpression(true)));																//		to boolean literal true

																																//		 then...
						cond4.TrueStatements.Add(CreateSetDataValueMethod(oOurColumn, setExpNull));				//			Set it to be the appropriate null representation(e.g. "" or 0)

						cond3.TrueStatements.Add(cond4);

						cond3.FalseStatements.Add(new CodeCommentStatement(""));
						cond3.FalseStatements.Add(new CodeCommentStatement("Set this component's underlying value to that of the child's"));

						cond3.FalseStatements.Add(setvaluebyid);
						cond3.FalseStatements.Add(meth1);
					}

					// The return is added after every branch, so each generated getter ends by
					// returning iChild cast to the referenced component type, which may be null.
					oCodeMemProp.GetStatements.Add(new CodeMethodReturnStatement(								// Return the child object
						new CodeCastExpression(																	//	cast it to a property of the appropriate type
						oFKInfo.GetAppropriateComponentRef(oOurColumn.oColumnsTable.sNamespaceStarter, oOurColumn.oColumnsTable.sProdFamily, oOurColumn.oColumnsTable.sAgencyOwner),
						new CodeVariableReferenceExpression("iChild"))));										//	Got from multiple-out parameters
					
					// The property type becomes the referenced component rather than the column's
					// primitive type, and sGetMethodName being set stops the primitive getter
					// below from also being added.
					oTypeRef=oFKInfo.GetAppropriateComponentRef(oOurColumn.oColumnsTable.sNamespaceStarter, oOurColumn.oColumnsTable.sProdFamily, oOurColumn.oColumnsTable.sAgencyOwner);
				}
			}

			// This branch covers columns with no foreign key, and also a foreign key column whose
			// SQL type lookup failed, since sGetMethodName is then still null.
			if (res.IsSuccess && sGetMethodName==null)
			{
				// Boolean enum columns are stored as characters; the getter returns true only for
				// "Y", so any other stored value, including empty, reads as false.
				if (bBoolEnumType)
				{
					oTypeRef=new CodeTypeReference(typeof(System.Boolean));
					oCodeMemProp.GetStatements.Add(new CodeMethodReturnStatement(
						new CodeBinaryOperatorExpression(
						CreateGetData_ByType_NoReturn(oOurColumn),
						CodeBinaryOperatorType.ValueEquality,
						new CodeSnippetExpression("\"Y\""))));
				}
				else
				{
					Type oSysType=null;

					// The system type is looked up again here even though the same lookup already
					// ran at the top with the same SQL type.
					res = GetSystemType(sSQLType, out oSysType);
					if (res.IsSuccess)
						oTypeRef=new CodeTypeReference(oSysType);

					if (res.IsSuccess)
					{
						CodeMethodReturnStatement oReturnStmt=null;
						oReturnStmt=CreateGetData_ByType_WithReturn(oOurColumn);
						oCodeMemProp.GetStatements.Add(oReturnStmt);
					}
				}
			}

			if (res.IsSuccess)
			{
				oCodeMemProp.Type=oTypeRef;
			}

			return res;
		}

		private Welririx.Core.Result CreateSetStatements(ColumnType_Generic oOurColumn, 
			bool bBoolEnumType,
			ref CodeMemberProperty oCodeMemProp,
			ForeignKeyInfo oFKInfo, 
			TableType_Generic oOurTable)
		{
			Welririx.Core.Result res=Welririx.Core.Result.Success;

			string sColType=GetColumnType(oOurColumn);
			
			// As in the getter, key columns are set without the auto-load check.
			if (!oOurColumn.bIsAKey)
				oCodeMemProp.SetStatements.Add(GetPerformAutoLoadCheckStatement("\""+oOurColumn.sName+"\""));

			// if the column is a primary key, let parent know primary key should be changed
			if (oOurColumn.bIsAKey)
			{
				// ...keep track whether or not to notify the parent component that a primary key value changed.  Generic code
				// will simply let the parent know that a key changed...no need to handle child state
				oCodeMemProp.SetStatements.Add(new CodeCommentStatement(""));
				oCodeMemProp.SetStatements.Add(new CodeCommentStatement("Generic code will only notify parent it the column is a primary key"));
				// bNotifyParent and hasChanged are declared for the generated code before the
				// validation/dirty statements, which are expected to set them; both start false,
				// so nothing is raised unless those statements change them.
				oCodeMemProp.SetStatements.Add(new CodeVariableDeclarationStatement(typeof(System.Boolean), "bNotifyParent", new CodeSnippetExpression("false")));
			}
			
			// see if we have to track 'has changed' state
			oCodeMemProp.SetStatements.Add(new CodeVariableDeclarationStatement(typeof(System.Boolean), "hasChanged", new CodeSnippetExpression("false")));
			
			// add statement to determine if we have to check validation statements
			oCodeMemProp.SetStatements.Add(CreateSetValidationDirtyStatements(oOurColumn, bBoolEnumType, oFKInfo, oOurTable));

			// ...setting non-reference type...enumeration type, for example
			if (bBoolEnumType)
			{
				// handles Boolean enum types...which coming out of the database are char type
				// ...generate statements to set underlying storage
				CodeExpression expFinal=new CodeCastExpression(
					sColType,
					new CodeSnippetExpression("value ? \"Y\" : \"N\""));

				// not a FK...refresh storage...regardless of property changed
			oCodeMemProp.SetStatements.Add(CreateIsEmptyValueStatement(
					oOurColumn,
					expFinal,
					new CodePrimitiveExpression("N"),
					true));
			}
			else if (oFKInfo == null) // non-reference type, not an enumeration type
			{
				// non-foreign key table
				CodeExpression expValue=null;
				// Rounding is applied in the generated setter before storage; with a scale of 2
				// the stored expression becomes Math.Round(value, 2), so 1.235 is passed as
				// Math.Round(1.235, 2).
				if (oOurColumn.RequiresRounding)
				{
					string sRoundingType="Math.Round(value, ";
					int iScale=oOurColumn.GetRoundingScale();
					expValue=new CodeArgumentReferenceExpression(sRoundingType+iScale.ToString()+")");
				}
				else
				{
					expValue=new CodeArgumentReferenceExpression("value");
				}

			oCodeMemProp.SetStatements.Add(CreateIsEmptyValueStatement(oOurColumn,
				expValue,
				null,
				true
				));
			}
			else // ok...reference to some other Welririx type object...have information in foreign key info object
			{
				// determine if we are setting to null
				CodeBinaryOperatorExpression expIsNull=new CodeBinaryOperatorExpression(
					new CodeArgumentReferenceExpression("value"),
					CodeBinaryOperatorType.ValueEquality,
					new CodePrimitiveExpression(null));
				CodeBinaryOperatorExpression expIsEmptyKey=null;
				CodeExpression expEmpty=null;
				// The empty value depends on the column type: "" for strings and 0 for everything
				// else.
				if (GetColumnType(oOurColumn)=="System.String")
				{
					expEmpty=new CodePrimitiveExpression("");
				}
				else
					expEmpty=new CodeSnippetExpression("0");

				expIsEmptyKey=new CodeBinaryOperatorExpression(
					new CodeFieldReferenceExpression(
					new CodeCastExpression(
					oFKInfo.GetAppropriateComponentRef(oOurColumn.oColumnsTable.sNamespaceStarter, oOurColumn.oColumnsTable.sProdFamily, oOurColumn.oColumnsTable.sAgencyOwner),
					new CodePropertySetValueReferenceExpression()),
					oFKInfo.GetRefTableKeyName(oOurColumn.oColumnsTable.sNamespaceStarter, oOurColumn.oColumnsTable.sProdFamily)),
					CodeBinaryOperatorType.ValueEquality,
					expEmpty);

				// Assigning a null component, or one whose key equals the empty value, is treated
				// as clearing the reference; in both cases the child is removed first.
				CodeConditionStatement cond1=new CodeConditionStatement(
					new CodeBinaryOperatorExpression(
					expIsNull,
					CodeBinaryOperatorType.BooleanOr,
					expIsEmptyKey));

				// clear child - e.g.  if set Task[id=NULL], remove Task reference from column
				CodeMethodInvokeExpression meth1=CreateRemoveChildMethod(
					oFKInfo.m_sRefProdFamQualifier,
					oFKInfo.m_sRefProdFamily,
					oFKInfo.m_sRefTblCommonID,
					oOurColumn.sCommonID);
				cond1.TrueStatements.Add(meth1);

				// verify if the referenced table has a Null Record
				CodeExpression refexp=null;
				// Clearing points the key at DBNullRec when the referenced table has one;
				// otherwise the key takes the empty value and is flagged null.
				if (oFKInfo.m_bRefTableHasNullRec)
				{
					cond1.TrueStatements.Add(CreateSetDataValueMethod(oOurColumn, GetDBNullRecExpression(GetColumnType(oOurColumn))));
				}
				else
				{
					cond1.TrueStatements.Add(CreateSetDataValueMethod(oOurColumn, expEmpty));
					cond1.TrueStatements.Add(
						new CodeMethodInvokeExpression(
						new CodeFieldReferenceExpression(
						new CodeThisReferenceExpression(),
						m_PrimitiveDataClassVariableName),
						"SetNull",
						new CodePrimitiveExpression(GetPrimitiveDataClassVariableName(oOurColumn))));
				}

				// else, we are setting a child (see underlying comments in 'get')
				CodeMethodInvokeExpression meth2=CreateSetChildMethod(
					oFKInfo.m_sRefProdFamQualifier,
					oFKInfo.m_sRefProdFamily,
					oFKInfo.m_sRefTblCommonID,
					oOurColumn.sCommonID,
					new CodeArgumentReferenceExpression("value"));
				// Otherwise the component becomes the child and the stored value takes its key.
				cond1.FalseStatements.Add(meth2);

				// ...and set the underlying value to the child's key
				refexp=new CodeFieldReferenceExpression(
					new CodePropertySetValueReferenceExpression(),
					oFKInfo.GetRefTableKeyName(oOurColumn.oColumnsTable.sNamespaceStarter, oOurColumn.oColumnsTable.sProdFamily));
				cond1.FalseStatements.Add(CreateSetDataValueMethod(oOurColumn, refexp));
				oCodeMemProp.SetStatements.Add(cond1);

				CodeMethodInvokeExpression setNotNullExp=new CodeMethodInvokeExpression(
					new CodeFieldReferenceExpression(
					new CodeThisReferenceExpression(),
					m_PrimitiveDataClassVariableName),
					"SetNotNull",
					new CodePrimitiveExpression(GetPrimitiveDataClassVariableName(oOurColumn)));
				// Without a null record only a real child marks the column not-null, since
				// clearing already flagged it null; with a null record the column is always
				// non-null, so the flag is set after either branch.
				if (!oFKInfo.m_bRefTableHasNullRec)
					cond1.FalseStatements.Add(setNotNullExp);
				else
					oCodeMemProp.SetStatements.Add(setNotNullExp);
			}

			// The parent is told of a key change only when the validation statements set
			// bNotifyParent, and this runs before the property change is raised.
			if (oOurColumn.bIsAKey)
			{
				// keep track of the fact we need to let the parent object know a primary key changed
				CodeMethodInvokeExpression meth3=new CodeMethodInvokeExpression(
					null,
					"NotifyParent");
				CodeConditionStatement cond3=new CodeConditionStatement(
					new CodeBinaryOperatorExpression(
					new CodeVariableReferenceExpression("bNotifyParent"),
					CodeBinaryOperatorType.IdentityEquality,
					new CodeSnippetExpression("true")));
				cond3.TrueStatements.Add(meth3);

				oCodeMemProp.SetStatements.Add(cond3);
			}

			// ...and notify anything that depends directly on this property...
			// this statement is outside of the foreign key block so that it gets
			// raised for all properties in the table
			// and we *always* want to raise this - doesn't matter if
			// parent was notified before this event happens
			CodeMethodInvokeExpression invokeChangedExp=
				new CodeMethodInvokeExpression(
				null,
				// ...invoke the method on this **same** object...
				"InternalOnPropertyChanged",
				//  ...with the name of the property we are setting...
				new CodePrimitiveExpression(GetPrimitiveDataClassVariableName(oOurColumn)),
				// ...the new value of the data member...
				new CodeSnippetExpression(GetPrimitiveDataClassVariableName(oOurColumn.oColumnsTable)+"."+GetPrimitiveDataClassVariableName(oOurColumn)));
			// The change notification is raised for every column, foreign key or not, but only
			// when hasChanged was set, and it passes the value now in storage rather than the
			// value assigned.
			CodeConditionStatement invokeChangedIf=new CodeConditionStatement(
				new CodeBinaryOperatorExpression(
				new CodeVariableReferenceExpression("hasChanged"),
				CodeBinaryOperatorType.IdentityEquality,
				new CodeSnippetExpression("true")));

			invokeChangedIf.TrueStatements.Add(invokeChangedExp);
			oCodeMemProp.SetStatements.Add(invokeChangedIf);

			return res;
		}

		private CodeConditionStatement CreateEnumSetValidationDirtyStatements(ColumnType_Generic oOurColumn, CodeExpression oFinalExpression,
			TableType_Generic oOurTable)
		{
			CodeConditionStatement cond1=new CodeConditionStatement();

			// ...metods to check if this member has already been set.  This (should) prevent the triggering of
			// additional logic down-the-road that we don't want to happen
			// (E.g. StatusCode did not change from its current value...depending on property can not mean the same as its underlying member changing value)
			CodePropertyReferenceExpression oPropRef=new CodePropertyReferenceExpression(
				new CodeFieldReferenceExpression(
				new CodeThisReferenceExpression(),
				m_PrimitiveDataClassVariableName),
				GetPrimitiveDataClassVariableName(oOurColumn));

			// if we are setting to a different value and not validating setting properties (for duplicate to claim)
			CodeBinaryOperatorExpression binary1=new CodeBinaryOperatorExpression();
			// The condition compares by identity, so the validation statements run only when the
			// new value differs from the stored one; an unchanged assignment adds no validation
			// work.
			binary1.Left=oPropRef;
			binary1.Right=oFinalExpression;
			binary1.Operator=CodeBinaryOperatorType.IdentityInequality;
			cond1.Condition=binary1;

			// get any validation states to add
			cond1.TrueStatements.AddRange(GetSetValidationStatements(oOurColumn, oOurTable));
			return cond1;
		}

		#endregion
	}
}
