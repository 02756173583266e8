using System;
using System.CodeDom;
using System.Data;
using System.Reflection;

using Welririx.Core;
using Welririx.Core.Data;

namespace Welririx.MetaData {
	public partial class DBCodeGen {

		/// <summary>
		/// Builds one column's property on the base class, then adds its required-field check, FK
		/// child check, schema entry and FK relationship entry. Steps run only while the result
		/// stays successful. The column object is temporarily altered and restored around the
		/// nested calls.
		/// </summary>
		private Result AddClassProperty(
										ColumnType_Generic		oOurColumn
									,	ForeignKeyInfo			oFKInfo
									,	TableType_Generic		oOurTable
									,	Boolean 				isGenericAddress)
		{
			Result theRes		= Result.Success;

			String sEnumerationName	= null;
			Boolean bBoolEnumType	= false;

			CodeMemberProperty oCodeMemProp = null;

			// See if this column is an FK column, we'll want to prat attention to this information
			if (theRes.IsSuccess && oFKInfo == null)
			{
				oFKInfo = new ForeignKeyInfo();

				theRes = oFKInfo.Init(oOurColumn.oColumnsTable.m_oConstraintInfo, oOurColumn.iKey);
				
				// A column with no FK constraint is not an error; dropping the info makes the rest
				// of the method treat it as a plain column.
				if (theRes == Result.NoDataFound)
				{
					oFKInfo = null;
				}

				// I've found there are data duplication columns in the database, where its not...
				// ...a link table doesn't have a sPrimaryKeyPostion > 0
				//
				if (theRes.IsSuccess && 
					!oOurColumn.oColumnsTable.IsLinkTable &&
					oOurColumn.sPrimaryKeyPostion > 0 &&
					oFKInfo != null &&
					!oOurColumn.oColumnsTable.ColumnIsHandledByCore(oOurColumn.sName))
				{
					String sOldCommonID = oOurColumn.sCommonID;
					Int32  iOldKey		= oOurColumn.iKey;

					// The column is renamed and its key zeroed so the recursive call emits a
					// separate "_Reference" property; a zero key also skips the schema and FK
					// relationship entries in that call.
					oOurColumn.sCommonID += "_Reference";
					oOurColumn.iKey      = 0;

					theRes = this.AddClassProperty(
													oOurColumn
												,	oFKInfo
												,	oOurTable
												,	isGenericAddress);

					// Restore the original name and key so the column's own property and schema
					// entry are generated normally after the reference property.
					oOurColumn.sCommonID = sOldCommonID;
					oOurColumn.iKey      = iOldKey;

					// The FK info was consumed by the reference property, so the column's own
					// property is generated as a plain, non-FK property.
					oFKInfo = null;
				}
			}

			// If we're an FK column and we refence a table that is NOT marked DEPLOY, then throw this
			// column away! We don't know what we'd do with this column properly because we don't
			// know what we're referencing!
			//
			if (theRes.IsSuccess && oFKInfo != null && oFKInfo.m_bRefTblIsReadyForDeployment == false)
			{
				// The description is overwritten so the generated summary comment explains why the
				// property has no FK handling.
				oOurColumn.sDesc = "THIS COLUMN REFERENCES A TABLE THAT WAS NOT READY FOR DEPLOYMENT AT THE TIME THIS INTERFACE/CLASS WAS GENERATED!";

				oFKInfo = null;
			}

			if (theRes.IsSuccess) 
			{
				// Create the member variable that we're going to generate code for
				oCodeMemProp = new CodeMemberProperty();
			
				oCodeMemProp.Name	= oOurColumn.sCommonID;
				oCodeMemProp.Attributes = MemberAttributes.Public;
			}

			// See if we have a special enum type column or a bool type column
			if (theRes.IsSuccess)
			{
				theRes = CreateEnumerationProperty(
												oOurColumn
											,	out sEnumerationName
											,	out bBoolEnumType);
			}

			if (theRes.IsSuccess) 
			{
				// If we actually just have an Enum Collection, start the generation. Otherwise make
				// sure we have the generic property accessor
				// Note: Boolean's are always considered generic, and have to be handled special
				if (sEnumerationName != null && bBoolEnumType == false)
				{
					theRes = CreateEnumGetStatements(oOurColumn, sEnumerationName, ref oCodeMemProp);

					if (theRes.IsSuccess)
					{
						theRes = CreateEnumSetStatements(
														oOurColumn
													,	sEnumerationName
													,	ref oCodeMemProp
													,	oOurTable);
					}

				}
				else
				{
					if (theRes.IsSuccess) 
					{
						theRes = this.CreateGetStatements(
														oOurColumn
													,	bBoolEnumType
													,	ref oCodeMemProp
													,	oFKInfo);
					}

					if (theRes.IsSuccess) 
					{
						theRes = CreateSetStatements(
													oOurColumn
												,	bBoolEnumType
												,	ref oCodeMemProp
												,	oFKInfo
												,	oOurTable);
					}
				}
			}

			if (theRes.IsSuccess) 
			{
				theRes = CreateSummaryComments(oCodeMemProp.Comments, oOurColumn.sDesc);
			}

			if (theRes.IsSuccess) 
			{
				theRes = CreateMetaDataGeneratedComments(oCodeMemProp.Comments);
			}

			// Always add the property...
			// Remeber, we already said don't do anything if we're handled by core!
			if (!oOurColumn.oColumnsTable.ColumnIsHandledByCore(oOurColumn.sName) &&
				theRes.IsSuccess) 
			{
				// Generic reference code onto the Base class now so in the generic property, we can
				// have access to the base's data
				Boolean bGenericHandled = false;
				// For a generic address the property may already exist on the base class; its set
				// statements are appended to that property instead of adding a second member with
				// the same name.
				if (isGenericAddress)
				{
					foreach (CodeTypeMember member in m_oBaseClassDeclaration.Members)
					{
						if (member is CodeMemberProperty)
						{
							if (member.Name == oCodeMemProp.Name)
							{
								((CodeMemberProperty) member).SetStatements.AddRange(oCodeMemProp.SetStatements);
								bGenericHandled = true;
								break;
							}
						}
					}
				}

				if (bGenericHandled == false)
				{
					m_oBaseClassDeclaration.Members.Add(oCodeMemProp);
				}
			}

			if (!oOurColumn.oColumnsTable.ColumnIsHandledByCore(oOurColumn.sName) &&
				theRes.IsSuccess && 
				!oOurColumn.bIsNullable  &&
				!isGenericAddress) 
			{
				theRes = CreateRequiredFieldStatements(
														oOurColumn
													,	bBoolEnumType
													,	sEnumerationName
													,	oFKInfo);
			}

			// We're an FK... Add in the FK check code now
			if (!oOurColumn.oColumnsTable.ColumnIsHandledByCore(oOurColumn.sName) &&
				theRes.IsSuccess &&
				!isGenericAddress) 
			{
				// An empty enumeration name with FK info still gets the child check; a non-empty
				// enumeration name skips it.
				if (sEnumerationName == null || (sEnumerationName.Length == 0 && oFKInfo != null))
				{
					theRes = CreateCheckChildrenInDatabaseEntry(oOurColumn, oFKInfo);
				}
			}

			// We're a column, so lets add a column schema entry
			if (theRes.IsSuccess && oOurColumn.iKey != 0)
			{
				theRes = CreateGetSchemaColumnEntry(
													oOurColumn
												,	oFKInfo
												,	isGenericAddress);

				// HACK! Yes, its a hack, but when we ask for search, we'll often also need
				// the (as yet not existant) _Search column that contains all the data
				// for searching (from the concatation of other columns)
				if (oOurColumn.bIsASearchColumn)
				{
					// Save every field that is altered below so the column is left exactly as it
					// came in once the extra "_SEARCH" entry is written.
					String sName		= oOurColumn.sName;
					String sCommonID	= oOurColumn.sCommonID;
					Int32  iKey			= oOurColumn.iKey;
					String sSQLType		= oOurColumn.sSQLType;
					String sLength		= oOurColumn.sLength;

					// For a column named CITY this writes a schema entry for CITY_SEARCH, as a "V"
					// type of length 2000 with no common ID and key 0.
					oOurColumn.sName		= sName + "_SEARCH"; 
					oOurColumn.sCommonID	= "";
					oOurColumn.iKey			= 0;
					oOurColumn.sSQLType		= "V";
					oOurColumn.sLength		= "2000";

					theRes = CreateGetSchemaColumnEntry(
														oOurColumn
													,	oFKInfo
													,	isGenericAddress);

					oOurColumn.sName		= sName; 
					oOurColumn.sCommonID	= sCommonID;

					oOurColumn.iKey			= iKey;
					oOurColumn.sSQLType		= sSQLType;
					oOurColumn.sLength		= sLength;
				}
			}

			// We're an FK to something, so list the relationships out for navigation
			if (theRes.IsSuccess && oFKInfo != null && oOurColumn.iKey != 0)
			{
				theRes = CreateGetFKRelationshipsEntry(
														  oOurColumn
														, oFKInfo);
			}

			return theRes;
		}


		/// <summary>
		/// Looks up the check-constraint rows for this column and, unless it is the YesNo type or
		/// already generated, emits a public enum type into the namespace. Returns the enumeration
		/// name through the out parameter, or null when the column has no enumeration rows.
		/// </summary>
		private Result CreateEnumerationProperty(
										ColumnType_Generic	oOurColumn,
										out String			sRtrnEnumerationName,
										out Boolean			bBoolEnumType)
		{

			Result					theRes			= Result.Success;
			DataRow[]				oChkConstRows	= null;
			CodeTypeDeclaration		oEnumCodeDec	= null;
			String					sEnumColName	= null;

			sRtrnEnumerationName	= null;
			bBoolEnumType			= false;

			// This function will worry about checking to make sure this column is not already in
			// the NamespaceEnumeration list

			Boolean bHasDefaultValue = false;
			// LIKE without wildcards matches the table on either side of the constraint and the
			// exact column name; ENUMCOLLKEY 1 is excluded from enumeration handling.
			String sQuery =
				"(TABLENAME LIKE '" + oOurColumn.oColumnsTable.sTableName +
				"' OR TABLENAME2 LIKE '" + oOurColumn.oColumnsTable.sTableName + 
				"') AND COLNAME LIKE '" +
				oOurColumn.sName +
				"' AND ENUMCOLLKEY IS NOT NULL AND ENUMCOLLKEY <> 1"; 

			// Get all the enumerate information this column references
			// Its only returned if the column is marked as an enumeration...
			if (theRes.IsSuccess)
			{
				oChkConstRows = m_oCheckCstInfo.m_oDataSet.Tables[0].Select(sQuery);
			}

			if (theRes.IsSuccess && oChkConstRows.Length > 0)
			{
				String sEnumerationKey			= null;
				String sEnumCollectionName		= null;
				String sEnumColName_Description	= null;

				if (theRes.IsSuccess) 
				{
					// Collection-level data is read from the first row only, so all rows are
					// expected to belong to the same collection.
					theRes = MDUtil_ChkConstraint.GetEnumKey(
														oChkConstRows[0], 
														out sEnumerationKey);
				}


				// Find out what the collectionKey means
				if (theRes.IsSuccess) 
				{
					theRes = MDUtil_ChkConstraint.GetEnumCollectionCommonID(
																		oChkConstRows[0], 
																		out sEnumColName);
				}

				// Pull the Emumeration Collection Name and Decription
				if (theRes.IsSuccess) 
				{
					theRes = MDUtil_ChkConstraint.GetEnumCollectionName(
																	oChkConstRows[0], 
																	out sEnumCollectionName);
				}

				if (theRes.IsSuccess) 
				{
					theRes = MDUtil_ChkConstraint.GetEnumCollectionDesc(
																	oChkConstRows[0], 
																	out sEnumColName_Description);
				}


				// Before we continue lets make sure the Enumeration Collections actually is 
				// actually has a common id
				if (sEnumColName == null) 
				{
					theRes = new Result(28006L, 
					ResultSeverity.Error, "Enumeration's CommonID has not been set! Errored on DBENUMCOLL ");
				}

				// Check to see if the enumeration is a boolean type...
				if (sEnumColName != null && sEnumColName.CompareTo("YesNo") == 0) 
				{
					bBoolEnumType = true;
				}

				// At this point we know we have validated and collection returned ...
				// make sure the commonID shows up in our enumeration properties
				if (theRes.IsSuccess)
				{
					sRtrnEnumerationName = sEnumColName;
				}

				// See if this is a namespace enumeration type or a base class type...
				if (sEnumColName != null) 
				{
					// Each enumeration type is emitted once per namespace; later columns sharing
					// the collection just reuse its name.
					if (m_hNameSpaceEnumerations.Contains(sEnumColName)) 
					{
						return Result.Success; /* Yes, its already been added */
					}
				}

				// Only add one in if the column isn't a bool
				if (theRes.IsSuccess && bBoolEnumType == false)
				{
					// OK, its not in the list, so build up the collection from scratch
					oEnumCodeDec = new CodeTypeDeclaration(sEnumColName);

					oEnumCodeDec.IsEnum = true;
					oEnumCodeDec.TypeAttributes = TypeAttributes.Public 
						| TypeAttributes.SequentialLayout 
						| TypeAttributes.ExplicitLayout;
					

					if (theRes.IsSuccess) 
					{
						theRes = AddXmlTypeAttributes(
													oEnumCodeDec
												,	oOurColumn.oColumnsTable.sNamespaceStarter
												,	oOurColumn.oColumnsTable.sProdFamily
												,	sEnumColName);
					}

					// Describe the Enumeration Type
					if (theRes.IsSuccess) 
					{
						theRes = CreateSummaryComments(oEnumCodeDec.Comments, sEnumColName_Description);
					}

					// Walk through the enumerations setting up the members of the enumeration
					if (theRes.IsSuccess) 
					{
						foreach (DataRow oRow in oChkConstRows) 
						{
							String sMemberCommonID		= null;
							String sMemberValue			= null;
							String sMemberDescription	= null;

							if (theRes.IsSuccess) 
							{
								theRes = 
									MDUtil_ChkConstraint.GetEnumCommonID(oRow, out sMemberCommonID);
							}

							if (theRes.IsSuccess) 
							{
								theRes = 
									MDUtil_ChkConstraint.GetEnumVal(oRow, out sMemberValue);
							}

							if (theRes.IsSuccess) 
							{
								theRes = 
									MDUtil_ChkConstraint.GetEnumDesc(oRow, out sMemberDescription);
							}

							// See if this enumeration collection has a default value. 
							if (sMemberCommonID != null && 
								sMemberCommonID.ToUpper().CompareTo("NONE") == 0) 
							{
								bHasDefaultValue = true;
							}
        
							// Now add the actual member to the enumeration...
							if (theRes.IsSuccess) 
							{	
								CodeMemberField oCodeMember = 
									new CodeMemberField(typeof(Int32), sMemberCommonID);

								// The stored value is inserted as raw source text, so it must
								// already be a valid literal for the enum, such as 3 or 'A'.
								oCodeMember.InitExpression = 
									new CodeSnippetExpression(sMemberValue);

								// Describe the member
								theRes = CreateSummaryComments(oCodeMember.Comments, sMemberDescription);

								// Tell them where this class came from...
								if (theRes.IsSuccess) 
								{
									theRes = CreateMetaDataGeneratedComments(oCodeMember.Comments);
								}

								if (theRes.IsSuccess) 
								{
									oEnumCodeDec.Members.Add(oCodeMember);
								}
							}
						}
					}
        
					// If we haven't detected a default, we need to make sure that
					// we create him so we have a "0" starting enumeration value
					if (theRes.IsSuccess && bHasDefaultValue == false)
					{
						// Create the None entry, as we didn't actually get one in the list
						// of enumeration values. Default the string to blank.
						CodeMemberField oCodeMember = new CodeMemberField(typeof(Int32), "None");
						// For character columns None is a space character literal, so a blank
						// stored value maps to None; numeric columns use 0.
						if (oOurColumn.sSQLType.ToUpper().StartsWith("V"))
						{
							oCodeMember.InitExpression = new CodeSnippetExpression("' '");
						}
						else
						{
							oCodeMember.InitExpression = new CodePrimitiveExpression(0);
						}

						// Describe the member
						if (theRes.IsSuccess) 
						{
							theRes = CreateSummaryComments(oCodeMember.Comments, "None (blank/null in the database)");
						}

						// Tell them where this class came from...
						if (theRes.IsSuccess) 
						{
							theRes = CreateMetaDataGeneratedComments(oCodeMember.Comments);
						}

						if (theRes.IsSuccess) 
						{
							oEnumCodeDec.Members.Add(oCodeMember);
						}

					}

					// Finally, actually add the enumeration to the Namespace
					if (theRes.IsSuccess) 
					{
						m_oBaseInterface_Namespace.Types.Add(oEnumCodeDec);
					}

					// And don't forget to contribute the collection ID to our internal list...
					if (theRes.IsSuccess) 
					{
						// Registered only after the type is added, so a failed build can be
						// retried by a later column.
						m_hNameSpaceEnumerations.Add(sRtrnEnumerationName, null);
					}
				} // end of if bool type
			} // if there was a check constraint (enum) with the column..

			return theRes;
		}

		// Add in the XML Doc type Attribute...
		private Result AddXmlTypeAttributes(
										CodeTypeDeclaration	oCodeTypeDec, 
										String				sNamespaceStarter, 
										String				sProductFamily,  
										String				sCommonID)
		{
			Result theRes = Result.Success;

			// With starter "Co.", family "Sales" and ID "Status" this yields "Co.Sales.Status".
			String sFullName = sNamespaceStarter + sProductFamily + "." + sCommonID;

			oCodeTypeDec.CustomAttributes.Add(new CodeAttributeDeclaration("XmlType",
								new CodeAttributeArgument(new CodePrimitiveExpression(sFullName))));

			return theRes;
		}

		// Getting an enumerated property - logic
		//	if col in table and not null then
		//		return col
		//	else if null/empty, return NONE
		//		else
		//			return (enum) db_value as enum			== Integer or Short
		//		or
		//			return (enum) first character of db_value   == Character
		private Result CreateEnumGetStatements(
										ColumnType_Generic	oOurColumn, 
										String				sEnumerationName, 
										ref CodeMemberProperty	oCodeMemProp)
		{
			Result	theRes		= Result.Success;

			oCodeMemProp.Type = new CodeTypeReference(sEnumerationName);	

			Type oSystemType;
			theRes = GetSystemType(DBCodeGenUtils.ConvertSQLType(oOurColumn.sSQLType), out oSystemType);

			// Perform the autoload check
			if (!oOurColumn.bIsAKey) 
			{
				oCodeMemProp.GetStatements.Add(
					GetPerformAutoLoadCheckStatement("\"" + oOurColumn.sName + "\""));
			}
			
			// Integer and short columns cast the stored number straight to the enum; every other
			// type is read as a string whose first character gives the enum value.
			if (oOurColumn.sSQLType.CompareTo("INTEGER") == 0 ||
				oOurColumn.sSQLType.CompareTo("I") == 0 ||
				oOurColumn.sSQLType.CompareTo("SHORT") == 0 ||
				oOurColumn.sSQLType.CompareTo("S") == 0)
			{

				// Add the return code for retrieving the value, and CTYPECASTing it
				oCodeMemProp.GetStatements.Add(
					new CodeMethodReturnStatement(
						new CodeCastExpression(
							new CodeTypeReference(sEnumerationName),
							CreateGetData_ByType_NoReturn(oOurColumn))));
			}
			else // character variables
			{ 
				// Return None rather than raising an exception if null or empty
				// Added a declaration for the Code DOM...
				oCodeMemProp.GetStatements.Add(
					new CodeVariableDeclarationStatement(
						typeof(String), "sValue", 
						CreateGetData_ByType_NoReturn(oOurColumn)));

				// An empty stored string returns None instead of indexing past the end of the
				// string.
				CodeConditionStatement ifCondition_EmptyString =
					new CodeConditionStatement(
							new CodeBinaryOperatorExpression(
								new CodePropertyReferenceExpression(
										new CodeVariableReferenceExpression("sValue"), "Length"),
								CodeBinaryOperatorType.IdentityEquality, 
								new CodeArgumentReferenceExpression("0")));

				ifCondition_EmptyString.TrueStatements.Add(
					new CodeMethodReturnStatement(
						new CodePropertyReferenceExpression(
											new CodeVariableReferenceExpression(sEnumerationName),
											"None")));

				// The first character is cast to Int32, so the enum member values must be
				// character codes, for example 'A' becomes 65.
				ifCondition_EmptyString.FalseStatements.Add(
					new CodeMethodReturnStatement(
						new CodeCastExpression(
							new CodeTypeReference(sEnumerationName),
								new CodeCastExpression(
									typeof(Int32), 
									new CodeIndexerExpression(
										new CodeVariableReferenceExpression("sValue"),
										new CodeArgumentReferenceExpression("0"))))));

				oCodeMemProp.GetStatements.Add(ifCondition_EmptyString);
			}

			return theRes;
		}

		// Setting an enumerated property - logic
		//
		//	if (value == none) then empty
		//	else if Enum.IsDefined(enum, value) (check valid value)
		//			if integer or short then
		//				SetValue(String.tostring(enum.value))
		//			else
		//				SetValue(enum.tostring() as enum)
		//	else Error
		private Result CreateEnumSetStatements(
						ColumnType_Generic	oOurColumn, 
						String				sEnumerationName, 
						ref CodeMemberProperty oCodeMemProp,
						TableType_Generic	oOurTable)
		{
			Result theRes = Result.Success;

			CodeExpression oCastSnippet = new CodePrimitiveExpression(null);


			// tell the compiler how to cast our object...
			if (oOurColumn.sSQLType.CompareTo("INTEGER") == 0 ||
				oOurColumn.sSQLType.CompareTo("I") == 0)
			{
				oCastSnippet = 
					new CodeCastExpression(
								typeof(Int32),
								new CodeVariableReferenceExpression("value"));

			}
			else if (oOurColumn.sSQLType.CompareTo("SHORT") == 0 ||
				oOurColumn.sSQLType.CompareTo("S") == 0)
			{
				oCastSnippet = 
					new CodeCastExpression(
					typeof(Int16),
					new CodeVariableReferenceExpression("value"));
			}
			else // this covers columns, compress columns, and var.
			{
				// We need to cast it to a char, because conveting to a String...
				// yields a String, where is *really* a character of data!
				oCastSnippet = 
					new CodeMethodInvokeExpression(
						new CodeCastExpression(
							typeof(Char),
							new CodePropertySetValueReferenceExpression()), /*cast "stringvalue" as char*/
						"ToString",
						new CodeExpression[] {});
			}

			// hasChanged is expected to be set by the validation and dirty statements; the
			// property-changed notification at the end fires only when it is true.
			oCodeMemProp.SetStatements.Add(
				new CodeVariableDeclarationStatement(
					typeof(bool), "hasChanged", new CodeSnippetExpression("false")));

			//  if not a key then autoload
			// if its key we don't want to trigger events to the parent yet...
			if (!oOurColumn.bIsAKey) 
			{
				oCodeMemProp.SetStatements.Add(
					GetPerformAutoLoadCheckStatement("\"" + oOurColumn.sName + "\""));
			}

			// Added this logic for lazy persistance. This is unique for only 
			//  primary keys.
			if (oOurColumn.bIsAKey) 
			{
				oCodeMemProp.SetStatements.Add(new CodeCommentStatement(string.Empty, false));
				oCodeMemProp.SetStatements.Add(new CodeCommentStatement("Generic code will only notify parent it the column is a primary key", false));
				oCodeMemProp.SetStatements.Add(new CodeVariableDeclarationStatement(typeof(bool), "bNotifyParent",
					new CodeSnippetExpression("false")));
			}

			oCodeMemProp.SetStatements.Add(
				CreateEnumSetValidationDirtyStatements(
													oOurColumn,
													oCastSnippet,
													oOurTable));

			// Are we an empty value, which is ok for enumerations?

			CodeConditionStatement ifCondition_EmptyValue =
				CreateIsEmptyValueStatement(
										oOurColumn,
										oCastSnippet,
										null, // no return data yet...
										true); // Yes, this is an enumeration!
			
			
			// If == none then we're ok. Just alter the string to be an empty value
			//
			ifCondition_EmptyValue.Condition = 
				new CodeBinaryOperatorExpression(	
												new CodeVariableReferenceExpression("value"),
												CodeBinaryOperatorType.IdentityEquality, 
												new CodePropertyReferenceExpression(
																				new CodeVariableReferenceExpression(sEnumerationName),
																				"None"));

			oCodeMemProp.SetStatements.Add(ifCondition_EmptyValue);


			// Added this logic for lazy persistance. This is unique for only 
			//  primary keys.
			CodeMethodInvokeExpression oNotifyParentStatement = null;
			// For keys, the parent is notified only if the earlier statements set bNotifyParent to
			// true.
			if (oOurColumn.bIsAKey) 
			{
				oNotifyParentStatement =
					new CodeMethodInvokeExpression(null, "NotifyParent",
					new CodeExpression[] {});

				CodeConditionStatement ifCondition_LazyPersist = 
					new CodeConditionStatement(	
							new CodeBinaryOperatorExpression(
									new CodeVariableReferenceExpression("bNotifyParent"),
									CodeBinaryOperatorType.IdentityEquality, 
									new CodeSnippetExpression("true")));

				ifCondition_LazyPersist.TrueStatements.Add(oNotifyParentStatement);
				oCodeMemProp.SetStatements.Add(ifCondition_LazyPersist);
			}


			// OK, Time to make the real call to set the data...
			CodeMethodInvokeExpression oSetDataCall =
				new CodeMethodInvokeExpression(
					null, "InternalOnPropertyChanged",
					new CodeExpression[] { 
											new CodePrimitiveExpression(
												GetPrimitiveDataClassVariableName(oOurColumn)),
											new CodeSnippetExpression(	
												GetPrimitiveDataClassVariableName(oOurColumn.oColumnsTable) + 
												"." + 
												GetPrimitiveDataClassVariableName(oOurColumn))});

			CodeConditionStatement oIfHasChanged_ST =
				new CodeConditionStatement(	
				new CodeBinaryOperatorExpression(
				new CodeVariableReferenceExpression("hasChanged"),
				CodeBinaryOperatorType.IdentityEquality, 
				new CodeSnippetExpression("true")));


			oIfHasChanged_ST.TrueStatements.Add(oSetDataCall);
			oCodeMemProp.SetStatements.Add(oIfHasChanged_ST);

			return theRes;
		}
	}
}
