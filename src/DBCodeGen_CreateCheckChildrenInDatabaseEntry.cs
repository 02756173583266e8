using System;
using System.CodeDom;

using Welririx.Core;

namespace Welririx.MetaData
{
	public partial class DBCodeGen
	{
		#region CreateCheckChildrenInDatabaseEntry
		/// <summary>
		/// Create a check in the CheckChildrenInDatabase method that has everything needed to confirm the integrity of a FK.
		/// </summary>
		/// <param name="oOurColumn"></param>
		/// <param name="oFKInfo"></param>
		private Result CreateCheckChildrenInDatabaseEntry( ColumnType_Generic oOurColumn, ForeignKeyInfo oFKInfo )
		{
			//Either return success without doing anything, or accurately create the entire if statement.
			Result res = Result.Success;
			//We currently skip the CheckChildrenInDatabase stuff when we don't have a reference table ready (it won't compile if we don't).
			if ( res.IsSuccess && oFKInfo!=null && oFKInfo.m_bRefTblIsReadyForDeployment )
			{
				//Prepare for what we really want to do.
				m_mCheckChildrenInDatabase.Statements.Add( new CodeCommentStatement("",false) );
				// The header names the column so a reader of the generated method can find which
				// foreign key each block checks, and states that a null reference passes.
				m_mCheckChildrenInDatabase.Statements.Add( new CodeCommentStatement("Check that " + oOurColumn.sCommonID + " is in the database (no reference (null) is OK).",false) );
				CodeConditionStatement c = null;

				//As we make more COM objects we have to make sure this evaluates correctly
				if (oOurColumn.sSQLType.CompareTo("L") == 0 || oOurColumn.sSQLType.CompareTo("V") == 0 || oOurColumn.sSQLType.CompareTo("N") == 0)
				{
					// Both branches currently build the same "not null" test, so a column whose
					// type matches none of "L", "V" or "N" gets the same generated check as one
					// that does.
					c = new CodeConditionStatement
						(
						new CodeBinaryOperatorExpression ( 
						new CodeVariableReferenceExpression ( oOurColumn.sCommonID ),
						System.CodeDom.CodeBinaryOperatorType.IdentityInequality,
						new System.CodeDom.CodePrimitiveExpression(null)
						)
						);
				}
				else
				{
					c = new CodeConditionStatement
						(
						new CodeBinaryOperatorExpression ( 
						new CodeVariableReferenceExpression ( oOurColumn.sCommonID ),
						System.CodeDom.CodeBinaryOperatorType.IdentityInequality,
						new System.CodeDom.CodePrimitiveExpression(null)
						)
						);
				}
				// The lookup result goes into resIndividual, not straight into res, so the
				// generated code can test it on its own before merging it.
				c.TrueStatements.Add
					(
						new CodeAssignStatement(//resIndividual = Me.mo_IPINTYPE.CheckInDatabase()
							new CodeVariableReferenceExpression("resIndividual"),
							new CodeMethodInvokeExpression
							(
								new CodeFieldReferenceExpression( // me.mo_IPINTYPE
									null,
									oOurColumn.sCommonID),
								"CheckInDatabase"
							)
						)// This assignment ends here, because we must test resIndividual.Success
					);
					// if resIndividual.Success = false Then
				CodeConditionStatement c2 = new CodeConditionStatement
					(
					new CodeBinaryOperatorExpression (
					new CodePropertyReferenceExpression(
					new CodeVariableReferenceExpression("resIndividual"),
					"IsSuccess"),
					CodeBinaryOperatorType.IdentityEquality,
					new CodePrimitiveExpression(false)
					)
					);
				// On failure two entries are added, a specific INVALID<column> result and then the
				// lookup's own result, so the caller sees both the column and the underlying
				// cause.
				c2.TrueStatements.Add
					(
						new CodeAssignStatement(//   res = res.Add(
							new CodeVariableReferenceExpression("res"),
							new System.CodeDom.CodeMethodInvokeExpression(//   res.Add
							new CodeVariableReferenceExpression("res"),"Add",
							new CodeExpression[]
							{
								new CodeObjectCreateExpression("Result",
									new CodeExpression[]
									{//       new Result(
										new CodeFieldReferenceExpression(//       Errors.INVALIDIPOWNER,
											new CodeArgumentReferenceExpression(//       Errors.
												oOurColumn.oColumnsTable.sCommonID+"Errors"),
											"INVALID"+oOurColumn.sCommonID),
								//       , ResultSeverity.UserError,
									new CodeFieldReferenceExpression(
										new CodeArgumentReferenceExpression(
											"ResultSeverity"),
											"UserError"),
								//       string.Format("{0} is not a valid ...", ipowner)
									new CodeArgumentReferenceExpression(
										String.Format("\"{0} is not a valid record\"",oOurColumn.sCommonID)
									)
								})
							})
						)// End of =
					);
				c2.TrueStatements.Add
					(
						new CodeAssignStatement(//       res = res.Add(
							new CodeVariableReferenceExpression("res"),
							new System.CodeDom.CodeMethodInvokeExpression(
								new CodeFieldReferenceExpression(
									null, "res"),
									"Add",
									new CodeExpression[] { new CodeVariableReferenceExpression("resIndividual") })
						)
					); 

				//End of If
				CodeConditionStatement c2i = CreateIsIneffectiveCheck(oOurColumn);
				// The effectiveness check only runs when the record was found; a missing record
				// never also reports "not currently effective".
				c2.FalseStatements.Add(c2i);
				// The false branch only assigns the column reference to itself, so when the record
				// is found and still effective the generated code leaves everything unchanged.
				c2i.FalseStatements.Add(new CodeAssignStatement((new CodeVariableReferenceExpression(oOurColumn.sCommonID)),
					(new CodeVariableReferenceExpression(oOurColumn.sCommonID))));
					

				// The nesting is null test, then lookup result, then effectiveness; each inner
				// test relies on the outer one having passed.
				c.TrueStatements.Add(c2);

				m_mCheckChildrenInDatabase.Statements.Add(c);

				// The error constant is named "INVALID" plus sCommonID, matching the field the
				// generated code reads from <table>Errors, so the two names must be built the same
				// way.
				AddErrorCode("INVALID"+oOurColumn.sCommonID, "" + oOurColumn.sCommonID + " is not a valid record");
			}

			return res;
		}

		/// <summary>
		/// Builds "if this column is dirty, its referenced record is loaded and not effective" so
		/// that only a changed value is rejected for being expired, not one already stored.
		/// </summary>
		private static CodeConditionStatement CreateIsIneffectiveCheck(ColumnType_Generic oOurColumn)
		{
			// The condition requires IsDirty on sName (the column name) while the properties are
			// read off sCommonID (the referenced object).
			return new CodeConditionStatement()
			{
				//If MyBase.IsDirty(strOwner) AndAlso mo_Owner.IsEffective = False AndAlso mo_Owner.IsLoaded = True
				Condition =
					new CodeBinaryOperatorExpression(
						new CodeMethodInvokeExpression(
							new CodeThisReferenceExpression(), "IsDirty",
							new CodeExpression[] { new CodePrimitiveExpression(oOurColumn.sName) }),
						CodeBinaryOperatorType.BooleanAnd,
						new CodeBinaryOperatorExpression(
							new CodeBinaryOperatorExpression(
								new CodePropertyReferenceExpression(
										new CodeVariableReferenceExpression(oOurColumn.sCommonID),
										"IsEffective"),
									CodeBinaryOperatorType.IdentityEquality,
									new CodePrimitiveExpression(false)
								),
							CodeBinaryOperatorType.BooleanAnd,
							new CodePropertyReferenceExpression(
								new CodeVariableReferenceExpression(oOurColumn.sCommonID),
									"IsLoaded")
						)
					),
				TrueStatements =
				{
					new CodeAssignStatement(//       res = res.Add(
								new CodeVariableReferenceExpression("res"),
								new CodeMethodInvokeExpression(
									new CodeVariableReferenceExpression("res"),
										"Add",
										new CodeExpression[]
										{ new CodeObjectCreateExpression(
											new CodeTypeReference(typeof(Welririx.Core.Result)),
												new CodeExpression[]
											{
												new CodeFieldReferenceExpression(
													new CodeTypeReferenceExpression(typeof(Welririx.Core.ResultCodes.Component)),
													"ValidationFailedExpired"),
												new CodeFieldReferenceExpression(
													new CodeTypeReferenceExpression(typeof(Welririx.Core.ResultSeverity)),
													"UserError"),
												new CodePrimitiveExpression(
													String.Format("{0} value is not currently effective",
													oOurColumn.sCommonID)
												)
											}
											)//                  new Result(ResultCodes.Component.ValidationFailedExpired,ResultSeverity.UserError,msg))
										}//                res.Add(
										)
								)// End assignment
					}//End TrueStatements
			};//End if statement
		}
		#endregion
	}
}
