/*
 * Builds CodeDOM statements for the generated class and appends them to method bodies and
 * declarations that DBCodeGen shares across calls: m_mGetSchema, m_mGetSchemaNull,
 * m_mGetFKRelationships, m_mGetTableNameOfChildCollection and m_oErrorDeclaration.
 * CreateGetSchemaTableEntry has to run before any column entry, because it creates the
 * m_mGetSchemaNull block that CreateGetSchemaColumnEntry and AddPrimaryAndUniqueDataToGetSchema
 * keep appending to. That block has already been placed in the schema method by reference, so
 * statements added to it later still appear inside the generated lock. AddErrorCode numbers the
 * generated constants from a running counter, and the two members marked Obsolete with error set
 * to true cannot be called from compiled code.
 */
using System;
using System.CodeDom;

using Welririx.Core;

namespace Welririx.MetaData
{
	public partial class DBCodeGen
	{
		#region CreateGetSchemaTableEntry
		/// <summary>
		/// Create what has to occur to build our Table SchemaTable in our GetSchema method.
		/// </summary>
		/// <param name="iTableKey"></param>
		/// <param name="sName"></param>
		/// <param name="sProdFamily"></param>
		/// <param name="sCommonID"></param>
		/// <param name="sTableType"></param>
		/// <param name="bHasNullRec"></param>
		/// <returns></returns>
		private Result CreateGetSchemaTableEntry(int iTableKey, string sName, string sProdFamily, string sCommonID, string sTableType, bool bHasNullRec)
		{
			// res is never reassigned below, so this method returns Success.
			Result res = Result.Success;

			// The generated code tests m_SchemaTable for null, takes a lock, and then tests it
			// again (m_mGetSchemaNull), so the schema table is built once even when several
			// threads reach it together.
			CodeConditionStatement c = new CodeConditionStatement
				(
					new CodeBinaryOperatorExpression(
						new CodeVariableReferenceExpression("m_SchemaTable"),
						CodeBinaryOperatorType.IdentityEquality,
						new CodePrimitiveExpression(null)
					)
				);
			//Start of the Lock
			//lock( m_SchemaTableSync )
			c.TrueStatements.Add
				(
					new CodeSnippetStatement(AddTabs(4) + "lock( m_SchemaTableSync )")
				);
			//Start of the Lock
			//{
			c.TrueStatements.Add
				(
					new CodeSnippetStatement(AddTabs(4) + "{")
				);

			//If m_SchemaTable Is Nothing Then
			m_mGetSchemaNull = new CodeConditionStatement
				(
					new CodeBinaryOperatorExpression(
						new CodeVariableReferenceExpression("m_SchemaTable"),
						CodeBinaryOperatorType.IdentityEquality,
						new CodePrimitiveExpression(null)
					)
				);
			//This is the Table portion, so we don't need to add a column

			//' Table Medium
			//    Dim m_MediumTable As New SchemaTable("")
			if (res.IsSuccess)
			{
				// The empty comment puts a blank comment line in the generated code to separate
				// the table section from what comes before it.
				m_mGetSchemaNull.TrueStatements.Add(new CodeCommentStatement("",false) );
				m_mGetSchemaNull.TrueStatements.Add(new CodeCommentStatement("Table " + sCommonID + "(" + sName + ")",false) );
			}
			// The generated method must already declare oTable, because this is an assignment and
			// not a declaration.
			m_mGetSchemaNull.TrueStatements.Add
				(
					new CodeAssignStatement //Probably defined in the m_mGetSchema method.
						(
							new CodeVariableReferenceExpression("oTable"),
							new CodeObjectCreateExpression("SchemaTable", new CodeArgumentReferenceExpression(""))
						)
				);

	
			//	MediumTable.Name = "MEDIUM"
			m_mGetSchemaNull.TrueStatements.Add
				(// <variablename>.Name
					CodeGenUtiliyMethods.GetStmt_AssignStringToProperty("oTable","Name", sName )
				);
			//	MediumTable.Owner = "CODE_TABLE"
			m_mGetSchemaNull.TrueStatements.Add
				(
					// <variablename>.Owner
					CodeGenUtiliyMethods.GetStmt_AssignStringToProperty("oTable", "Owner", sProdFamily.Replace(".", "_"))
				);
			//	MediumTable.CommonID = "CODE.MEDIUM"
			m_mGetSchemaNull.TrueStatements.Add
				(// <variablename>.CommonID
					CodeGenUtiliyMethods.GetStmt_AssignStringToProperty("oTable", "CommonID", sCommonID)
				);
			//	MediumTable.ProductFamily = "CODE"
			m_mGetSchemaNull.TrueStatements.Add
				(
					// <variablename>.ProductFamily
					CodeGenUtiliyMethods.GetStmt_AssignStringToProperty("oTable", "ProductFamily", sProdFamily)
				);
			//  MediumTable.HasNullRec = True 
			m_mGetSchemaNull.TrueStatements.Add
				(
					CodeGenUtiliyMethods.GetStmt_AssignBoolToProperty("oTable", "HasNullRec", bHasNullRec)
				);
			//  MediumTable.Moniker = mo_BaseInterface_Namespace_String + "CMediumEntity"
			m_mGetSchemaNull.TrueStatements.Add
				(// <variablename>.Moniker
					CodeGenUtiliyMethods.GetStmt_AssignStringToProperty("oTable", "Moniker", m_oBaseInterface_Namespace.Name + "." + m_oClassDeclaration.Name)
				);
			//  MediumTable.TableType = CType(CType(2, GetType(Integer)), Com.Welririx.Core.Data.TableType)
			m_mGetSchemaNull.TrueStatements.Add
				(// <variablename>.TableType
					new CodeAssignStatement
						(
							new CodePropertyReferenceExpression(new CodeVariableReferenceExpression("oTable"), "TableType"),
							new CodeCastExpression(new CodeTypeReference("Welririx.Core.Data.TableType"),
								new CodeCastExpression(new CodeTypeReference(typeof(int)), new CodeSnippetExpression("'" + sTableType + "'"))
							)
						)
				);


			//	m_SchemaTable = MediumTable
			c.TrueStatements.Add//Moved inside the If statement
				(
					m_mGetSchemaNull
                 );

			//End of the Lock
			//}
			c.TrueStatements.Add
				(
					new CodeSnippetStatement(AddTabs(4) + "}")
				);

			// The lock and braces are raw snippet text, so the emitted lock statement is C# syntax
			// however the tree is rendered.
			m_mGetSchema.Statements.Add(c);

			// Returns Success every time; callers can't detect a failure from this method.
			return res;
		}
		#endregion

		#region CreateGetSchemaColumnEntry
		/// <summary>
		/// Create what has to occur to build our SchemaColumn in our GetSchema method.
		/// </summary>
		/// <param name="oOurColumn"></param>
		/// <param name="isGenericAddress"></param>
		private Result CreateGetSchemaColumnEntry(ColumnType_Generic oOurColumn, ForeignKeyInfo oFKInfo, bool isGenericAddress)
		{
			// Never reassigned, so the method returns Success.
			Result res = Result.Success;

            // The generated local is "o" plus the column name, for example column TYPE gives
            // oTYPE, so two columns with the same sName would declare the same local twice inside
            // the block.
            string sColumnVariableName = "o" + oOurColumn.sName; 

			// res is Success at this point, so this guard always passes.
			if (res.IsSuccess)
			{
				// The blank comment line separates each column's section inside the generated
				// null-guarded block.
				m_mGetSchemaNull.TrueStatements.Add(new CodeCommentStatement("",false) );
				// For a generic address column the header shows sName twice, and the CommonID
				// assignment below is left out.
				if (isGenericAddress)
				{
					// The generic address label uses sName in place of the common ID.
					m_mGetSchemaNull.TrueStatements.Add(new CodeCommentStatement("Column " + oOurColumn.sName + "(" + oOurColumn.sName + ")", false));
				}
				else
				{
					// The label shows the common ID followed by the physical name in parentheses.
					m_mGetSchemaNull.TrueStatements.Add(new CodeCommentStatement("Column " + oOurColumn.sCommonID + "(" + oOurColumn.sName + ")", false));
				}
			}
			//This will be Dim TypeColumn As New SchemaTable.Column
			m_mGetSchemaNull.TrueStatements.Add
				(
					new CodeVariableDeclarationStatement//Dim TypeColumn As New SchemaTable.Column
						(
							new CodeTypeReference("SchemaColumn"),
							sColumnVariableName,
							new CodeObjectCreateExpression("SchemaColumn", new CodeArgumentReferenceExpression(""))
						)
				);
			// The Name property receives the physical column name, and that same name is the key
			// used when the column is added to oTable.Columns.
			m_mGetSchemaNull.TrueStatements.Add
				(//TypeColumn.Name = "TYPE"
					CodeGenUtiliyMethods.GetStmt_AssignStringToProperty(sColumnVariableName, "Name", oOurColumn.sName)
				);
			// Only columns that are not generic addresses get a CommonID property.
			if (!isGenericAddress)
			{
				// CommonID is taken straight from the column metadata.
				m_mGetSchemaNull.TrueStatements.Add
					(//TypeColumn.CommonID = "EFFECTIVE_DATE"
						CodeGenUtiliyMethods.GetStmt_AssignStringToProperty(sColumnVariableName, "CommonID", oOurColumn.sCommonID)
					);
			}
			// DataType is the column's SQL type code, emitted as a string.
			m_mGetSchemaNull.TrueStatements.Add
				(//TypeColumn.DataType = "L"
					CodeGenUtiliyMethods.GetStmt_AssignStringToProperty(sColumnVariableName, "DataType", oOurColumn.sSQLType)
				);
			// ParentObject points the column back to the oTable built by
			// CreateGetSchemaTableEntry.
			m_mGetSchemaNull.TrueStatements.Add
				(
					//TypeColumn.ParentObject = MediumTable
					CodeGenUtiliyMethods.GetStmt_AssignObjectToProperty(sColumnVariableName, "ParentObject", "oTable")
				);
			//TypeColumn.Length = 13
			m_mGetSchemaNull.TrueStatements.Add
				(
					CodeGenUtiliyMethods.GetStmt_AssignIntToProperty(sColumnVariableName, "Length",(oOurColumn.sLength!=null)?short.Parse(oOurColumn.sLength):0)
				);
			//TypeColumn.UseSearchOrder = 0 
			//TypeColumn.ShowSearchOrder = 0 
			//Special case for the columns that end in _SEARCH (The Search Columns)
			if (oOurColumn.sName.EndsWith("_SEARCH"))
			{
				// Any column whose name ends in _SEARCH gets 0 here, whatever order the metadata
				// holds.
				m_mGetSchemaNull.TrueStatements.Add
					(CodeGenUtiliyMethods.GetStmt_AssignIntToProperty(sColumnVariableName, "UseSearchOrder", 0)
					);
				// ShowSearchOrder is forced to 0 in the same way for _SEARCH columns.
				m_mGetSchemaNull.TrueStatements.Add(CodeGenUtiliyMethods.GetStmt_AssignIntToProperty(sColumnVariableName, "ShowSearchOrder", 0)
					);
			}
			else
			{
				// Other columns copy the search order from their metadata.
				m_mGetSchemaNull.TrueStatements.Add
					(CodeGenUtiliyMethods.GetStmt_AssignIntToProperty(sColumnVariableName, "UseSearchOrder", oOurColumn.UseSearchOrder)
					);
				// Other columns likewise copy ShowSearchOrder from their metadata.
				m_mGetSchemaNull.TrueStatements.Add(CodeGenUtiliyMethods.GetStmt_AssignIntToProperty(sColumnVariableName, "ShowSearchOrder", oOurColumn.ShowSearchOrder)
					);
			}
			//	TypeColumn.DefaultValue = ""
			m_mGetSchemaNull.TrueStatements.Add
				(CodeGenUtiliyMethods.GetStmt_AssignStringToProperty(sColumnVariableName, "DefaultValue", oOurColumn.DefaultValue)
				);
	
			//	TypeColumn.HasCheckConstraint = True
			m_mGetSchemaNull.TrueStatements.Add
				(CodeGenUtiliyMethods.GetStmt_AssignBoolToProperty(sColumnVariableName, "HasCheckConstraint", oOurColumn.HasCheckConstraint)
				);

			// FK properties are emitted only when a foreign key was passed. FKey pairs the
			// referenced product family with the table name, FKeyAsCommonID pairs it with the
			// table's common ID, and FKeyColName is the referenced column.
			if (oFKInfo != null)
			{
				//TypeColumn.FKey = "CODE.EFFECTIVE" 
				m_mGetSchemaNull.TrueStatements.Add
					(
						CodeGenUtiliyMethods.GetStmt_AssignStringToProperty(sColumnVariableName, "FKey", oFKInfo.m_sRefProdFamily + "." + oFKInfo.m_sRefTblName)
					);
				//TypeColumn.FKeyAsCommonID = "CODE.EFFECTIVE_DATE" 
				m_mGetSchemaNull.TrueStatements.Add
					(
						CodeGenUtiliyMethods.GetStmt_AssignStringToProperty(sColumnVariableName, "FKeyAsCommonID",
							oFKInfo.m_sRefProdFamily + "." + oFKInfo.m_sRefTblCommonID)
					);
				//TypeColumn.FKeyColName = "EFFECTIVE_DATE"
				m_mGetSchemaNull.TrueStatements.Add
					(CodeGenUtiliyMethods.GetStmt_AssignStringToProperty(sColumnVariableName, "FKeyColName", oFKInfo.m_sRefColName)
					);
			}
			//Finish off our columns by adding our primary key, and foreign keys.
			AddPrimaryAndUniqueDataToGetSchema(oOurColumn, sColumnVariableName);
			//Table.Columns("EFFECTIVE_DATE") = oTypeColumn
			m_mGetSchemaNull.TrueStatements.Add
				(
					new CodeMethodInvokeExpression
						(
							new CodePropertyReferenceExpression(new CodeVariableReferenceExpression("oTable"), "Columns"),
							"Add",
							new CodeArgumentReferenceExpression("\"" + oOurColumn.sName + "\""),
							new CodeVariableReferenceExpression(sColumnVariableName)
						)
				);
		
			// Returns Success every time; the result of AddPrimaryAndUniqueDataToGetSchema is
			// ignored.
			return res;
		}

		/// <summary>
		/// Writes key data into the null-guarded block for the column local named sVarName. A
		/// primary key position above zero takes precedence, and the column is registered in
		/// PrimaryKeyColl by sName. Otherwise a unique constraint position above zero registers it
		/// in UniqueConstraintColl by sCommonID. A column with neither gets no key statements.
		/// </summary>
		private Result AddPrimaryAndUniqueDataToGetSchema(ColumnType_Generic oOurColumn, string sVarName)
		{
			// Never reassigned, so Success is returned.
			Result res = Result.Success;
			//	TypeColumn.Key = "PRIMARY" 
			//TypeColumn.RefTable = "CODE.SQ_FEE_PRIMARY_KEY"
			//Table.PrimaryKeyColl("TYPE") = oTypeColumn
			if ( oOurColumn.sPrimaryKeyPostion > 0)
			{
				//	TypeColumn.Key = "PRIMARY" 
				//hard coded "PRIMARY"
				m_mGetSchemaNull.TrueStatements.Add
					(
						CodeGenUtiliyMethods.GetStmt_AssignStringToProperty(sVarName,"Key","PRIMARY")
					);
				// For primary keys only the presence of a sequence name matters. RefTable is built
				// from the table name: "ZEQ_" plus at most 26 characters, so a 30-character table
				// name gives its first 26 characters and a 30-character result.
				if (oOurColumn.sSequenceName!=null && oOurColumn.sSequenceName.Length>0)
				{
					//ZEQ_ + [20:58] the name of the table, and 
					if (oOurColumn.oColumnsTable.sTableName.Length>26)
					{
						//	TypeColumn.RefTable = "ZEQ_TYPE" 
						m_mGetSchemaNull.TrueStatements.Add
							(
								CodeGenUtiliyMethods.GetStmt_AssignStringToProperty(sVarName, "RefTable", "ZEQ_"+oOurColumn.oColumnsTable.sTableName.Substring(0,26))
							);
					}
					else
					{
						//	TypeColumn.RefTable = "ZEQ_TYPE" 
						m_mGetSchemaNull.TrueStatements.Add
							(
								CodeGenUtiliyMethods.GetStmt_AssignStringToProperty(sVarName, "RefTable", "ZEQ_"+oOurColumn.oColumnsTable.sTableName)
							);

					}
				}


				//		Table.PrimaryKeyColl("TRANSITEM") = TypeColumn 
				m_mGetSchemaNull.TrueStatements.Add
					(
						new CodeMethodInvokeExpression
							( 
								new CodePropertyReferenceExpression
									(
										new CodeVariableReferenceExpression("oTable"),
										"PrimaryKeyColl"
									),
								"Add",
								new CodeArgumentReferenceExpression("\"" + oOurColumn.sName + "\"")
							)
					);
			}
			//	TypeColumn.Key = "UNIQUE" 
			//		TypeColumn.RefTable = "CODE.SQ_IPINTYPE_UNIQUE_KEY"
			//		Table.UniqueConstraintColl("IPINTYPE") = oIpintypeColumn
			else if ( oOurColumn.sUniqueConstraintPosition > 0)
			{
				//	TypeColumn.Key = "UNIQUE" 
				m_mGetSchemaNull.TrueStatements.Add
					(
						CodeGenUtiliyMethods.GetStmt_AssignStringToProperty(sVarName,"Key","UNIQUE")
					);

				
				//		TypeColumn.RefTable = "CODE.SQ_IPINTYPE_UNIQUE_KEY"
				if (oOurColumn.sSequenceName!=null && oOurColumn.sSequenceName.Length>0)
				{
					// This RefTable assignment goes into the null-guarded block with the other column
					// properties, where the column's local is declared.
					m_mGetSchemaNull.TrueStatements.Add
						(
							CodeGenUtiliyMethods.GetStmt_AssignStringToProperty(sVarName, "RefTable", oOurColumn.sSequenceName)
						);
				}

				//		Table.UniqueConstraintColl("TYPE") = TypeColumn 
				m_mGetSchemaNull.TrueStatements.Add
					(
						new CodeMethodInvokeExpression
							( 
								new CodePropertyReferenceExpression
									(
										new CodeVariableReferenceExpression("oTable"),
										"UniqueConstraintColl"
									),
								"Add",
								new CodeArgumentReferenceExpression("\"" + oOurColumn.sCommonID + "\"")
							)
					);

			}
			// Success is returned, and the caller ignores it.
			return res;
		}
		#endregion

		#region CreateGetFKRelationshipsEntry
		/// <summary>
		/// Appends to the generated relationships method a block that builds a CRelation and adds
		/// it to the oFKRelationships dictionary. oFKInfo is dereferenced without a check, so it
		/// must not be null.
		/// </summary>
		private Result CreateGetFKRelationshipsEntry(ColumnType_Generic oOurColumn, ForeignKeyInfo oFKInfo)
		{
			// Never reassigned, so Success is returned.
			Result res = Result.Success;

			// The blank comment separates each relationship in the generated method.
			m_mGetFKRelationships.Statements.Add(new CodeCommentStatement("",false) );
			// The header names the constraint by its common ID.
			m_mGetFKRelationships.Statements.Add(new CodeCommentStatement("Relationship " + oFKInfo.m_sConstraintCommonID,false) );

			// The constraint name plus column order serves as both the dictionary key and the
			// local name, so it must form a valid identifier; for example a name X_FK with order 1
			// gives X_FK1.
			string sRelationshipVariableName = oFKInfo.m_sName + oFKInfo.m_sColOrder;
			// The generated code adds the relation only when the key is absent, so a duplicate key
			// at run time does not cause a second Add.
			CodeConditionStatement c = new CodeConditionStatement
				(
					new CodeBinaryOperatorExpression(
						new CodeMethodInvokeExpression(//If treqtype_FK_Relationship Is Nothing Or oFKRelationships.ContainsKey("TREQTYPE_FK1") = False Then
							new CodeVariableReferenceExpression("oFKRelationships"),
							"ContainsKey",
							new CodeArgumentReferenceExpression("\"" + sRelationshipVariableName + "\"")
						),
						CodeBinaryOperatorType.IdentityEquality,
						new CodePrimitiveExpression(false)
					)
				);
			// The local is declared inside the if block, so each relationship's variable lives in
			// its own scope.
			c.TrueStatements.Add
				(//			Dim treqType_FK1 As New CRelation
					new CodeVariableDeclarationStatement//Dim TypeColumn As New SchemaTable.Column
						(
							new CodeTypeReference("CRelation"),
							sRelationshipVariableName,
							new CodeObjectCreateExpression("CRelation")
						)
				);
			// Name gets m_sName alone, without the column order that is part of the dictionary
			// key.
			c.TrueStatements.Add
				(//			treqType_FK1.Name = "TREQTYPE_FK1"
					CodeGenUtiliyMethods.GetStmt_AssignStringToProperty(sRelationshipVariableName, "Name", oFKInfo.m_sName)
				);
			// The From side is this column's own table, written as product family dot table name.
			c.TrueStatements.Add
				(//			treqType_FK1.FromProdFamAndTable = "COURTS.TREQTYPE"
					CodeGenUtiliyMethods.GetStmt_AssignStringToProperty(sRelationshipVariableName, "FromProdFamAndTable", oOurColumn.oColumnsTable.sProdFamily+ "." +oOurColumn.oColumnsTable.sTableName)
				);
			// FromKey is the physical name of the referencing column.
			c.TrueStatements.Add
				(//			treqType_FK1.FromKey = "TREQTYPE"
					CodeGenUtiliyMethods.GetStmt_AssignStringToProperty(sRelationshipVariableName, "FromKey", oOurColumn.sName)
				);
			// The To side is the referenced table, also written as family dot table.
			c.TrueStatements.Add
				(//			treqType_FK1.ToProdFamAndTable = "CODE.TREQTYPE"
					CodeGenUtiliyMethods.GetStmt_AssignStringToProperty(sRelationshipVariableName, "ToProdFamAndTable", oFKInfo.m_sRefProdFamily+"."+ oFKInfo.m_sRefTblName)
				);
			// ToKey is the referenced column name.
			c.TrueStatements.Add
				(//			treqType_FK1.ToKey = "TREQTYPE_SEARCH"
					CodeGenUtiliyMethods.GetStmt_AssignStringToProperty(sRelationshipVariableName, "ToKey", oFKInfo.m_sRefColName)
				);
			// CommonID is the constraint's common ID, matching the comment header.
			c.TrueStatements.Add
				(//			treqType_FK1.CommonID = "COURTS.TREQTYPE_FK1"
					CodeGenUtiliyMethods.GetStmt_AssignStringToProperty(sRelationshipVariableName, "CommonID", oFKInfo.m_sConstraintCommonID)
				);
			// The relation is stored under the same quoted key that the ContainsKey test checks.
			c.TrueStatements.Add
				(//			oFKRelationships.Add("TREQTYPE_FK1", treqType_FK1)
					new System.CodeDom.CodeMethodInvokeExpression
						(
							new CodeVariableReferenceExpression("oFKRelationships"),
							"Add",
							new CodeArgumentReferenceExpression("\"" + sRelationshipVariableName + "\""),
							new CodeVariableReferenceExpression(sRelationshipVariableName)
						)
				);

			// The whole guarded block is appended, one per call, in call order.
			m_mGetFKRelationships.Statements.Add(c);

			// Success is returned every time.
			return res;
		}
		#endregion

		#region CreateGetTableNameOfChildCollectionEntry
		/// <summary>
		/// Appends to the generated lookup one if statement that returns "family.table" when
		/// sFKCommonID equals sConstraintName. Because each match returns, the first entry appended
		/// wins when two share a constraint name.
		/// </summary>
		private Result CreateGetTableNameOfChildCollectionEntry(string sConstraintName, string sProdFamily, string sTableName)
		{
			// Never reassigned, so Success is returned.
			Result res = Result.Success;

			// The blank comment separates the entries in the generated method.
			m_mGetTableNameOfChildCollection.Statements.Add(new CodeCommentStatement("",false) );
			// The same descriptive comment is repeated before every entry.
			m_mGetTableNameOfChildCollection.Statements.Add
				(new CodeCommentStatement("Return the Moniker of the table linking to this BusinessObject by the given name.",false) );

			// CompareTo returning 0 means the strings are equal; the constraint name is emitted
			// inside double quotes as a literal.
			CodeConditionStatement c = new CodeConditionStatement
				(
					new CodeBinaryOperatorExpression(
						new CodeMethodInvokeExpression(
						new CodeVariableReferenceExpression("sFKCommonID"),
						"CompareTo",//if sFKCommonID.CompareTo("COURTS.TVIOLAT_FK1") = 0 then
							new CodeArgumentReferenceExpression("\"" + sConstraintName + "\"")
						),
						CodeBinaryOperatorType.IdentityEquality,
						new CodePrimitiveExpression(0)
					)
				);
			// The returned string is the child table's family and name joined by a dot.
			c.TrueStatements.Add
				(//			return "COURTS.TVIOLAT"
					new System.CodeDom.CodeMethodReturnStatement
						(
							new CodeArgumentReferenceExpression("\"" + sProdFamily+"."+ sTableName  + "\"")
						)
				);

			// Entries are checked in the order they are appended here.
			m_mGetTableNameOfChildCollection.Statements.Add(c);

			// Success is returned every time.
			return res;
		}
		#endregion

		#region Error Code things
		/// <summary>
		/// Declares a public const long named sErrorCodeName on the generated errors declaration,
		/// with the current counter as its value. The counter moves on only when the field is
		/// actually added, so numbers stay consecutive with no gaps from failed attempts.
		/// </summary>
		private Result AddErrorCode(string sErrorCodeName, string sSummary)
		{
			Result res = Result.Success;
			// The field type is long, so the counter value emitted below must fit in a long.
			CodeMemberField cField = new CodeMemberField(typeof(long), sErrorCodeName);
			// Const together with Public makes the code usable as a compile-time constant from
			// other generated code.
			cField.Attributes = ( MemberAttributes.Const | MemberAttributes.Public );
			// The value is written as snippet text from the counter, for example a counter of 7
			// emits 7.
			cField.InitExpression = new CodeSnippetExpression(m_nErrorCodeNumber.ToString());
			// A failure while building the summary stops the metadata comments and the add below.
			res = CreateSummaryComments(cField.Comments,sSummary	);
			if (res.IsSuccess)
			{
				// Metadata comments are added only after the summary succeeded.
				res = CreateMetaDataGeneratedComments(cField.Comments);
			}
			// The field is added to the declaration, and the number consumed, only when both
			// comment steps succeeded.
			if (res.IsSuccess)
			{
				m_oErrorDeclaration.Members.Add(cField);
				// Increments after the add, so the next error code gets the next number.
				m_nErrorCodeNumber++;
			}
			// Returns the first failing comment result, or Success.
			return res;
		}
		#endregion

			#region CommitFile
		/// <summary>
		/// Copies the entire file and saves it as code directory file (Which we will also build later on.
		/// </summary>
		/// <param name="szFile"></param>
		/// <returns></returns>
		[ Obsolete("This is no longer needed as we no longer use temporary files and have the need to update regions.", true) ]
		private bool CommitFile(string sProdFamily, string szFile)
		{
			// Makes sure the product family folder exists before the output file is created inside
			// it.
			if (!System.IO.Directory.Exists(m_sGeneratedFoldersPath + sProdFamily))
			{
				System.IO.Directory.CreateDirectory(m_sGeneratedFoldersPath + sProdFamily);
			}
			// Reads from the temporary file name for szFile in the same folder.
			System.IO.TextReader szReader = new System.IO.StreamReader(m_sGeneratedFoldersPath + sProdFamily + "/" + GetTempCodeFileName(szFile));
			// FileMode.Create overwrites any existing output, which is named szFile plus
			// m_sSuffix.
			System.IO.TextWriter szWriter = new System.IO.StreamWriter(new System.IO.FileStream(m_sGeneratedFoldersPath + sProdFamily + "/" + szFile + m_sSuffix, System.IO.FileMode.Create));
			// The loop reads and writes one line at a time.
			string szLine = szReader.ReadLine();
			// Set after a region or endregion line is written, so the next line can be checked for
			// an opening brace.
			bool bOdd_RegionLine = false;
			while (szLine != null)
			{
				//** remove the "new short[]" section from DbTypeCoded int[] directive so the code will compile
				szLine = szLine.Replace("new short[] ", "");

				// When the previous line was a region line and this line contains "{", that line
				// and the one after it are dropped. The line that follows them goes on to the
				// region check without the "new short[] " removal.
				if (bOdd_RegionLine)
				{
					//Okay, find the "{" in the next line, and skip that line.
					System.Text.RegularExpressions.Regex oFirstBraceForNewArrayRegEx = new System.Text.RegularExpressions.Regex("{", System.Text.RegularExpressions.RegexOptions.Compiled);
					// Matches the first "{" anywhere in the line.
					System.Text.RegularExpressions.Match m = oFirstBraceForNewArrayRegEx.Match(szLine);
					// If no brace is found, the line is processed normally.
					if (m.Success)
					{
						//* if yes, ignore the current line, and read two new lines
						szLine = szReader.ReadLine();
						// The second read drops the line that comes after the brace line.
						szLine = szReader.ReadLine();
					}
					// The flag is cleared in both cases, so only the line right after a region
					// line is checked for a brace.
					bOdd_RegionLine = false;
				}
				// Every line that reaches this point is checked for a region directive and then
				// written.
				if (!bOdd_RegionLine)
				{
					// Group 1 captures the text before "#region" or "#endregion", and it must be
					// at least one character long.
					System.Text.RegularExpressions.Regex oRegionOrEndRegion = new System.Text.RegularExpressions.Regex(@"(.+)#(region|endregion)", System.Text.RegularExpressions.RegexOptions.Compiled);
					// A directive that starts at the very beginning of the line does not match,
					// because group 1 needs at least one character.
					System.Text.RegularExpressions.Match m = oRegionOrEndRegion.Match(szLine);
					// Every occurrence of the captured prefix in the line is replaced with two
					// tabs.
					if (m.Success)
					{
						//*remove the tabs from the region lines
						szLine = szLine.Replace(m.Groups[1].ToString(), "\t\t");
						// Arms the brace check for the next line.
						bOdd_RegionLine = true;
					}
					// Writes the line, whether or not it was changed.
					szWriter.WriteLine(szLine);
				}
				// The loop ends when ReadLine returns null at the end of the file.
				szLine = szReader.ReadLine();
			}
			// The reader is closed before the temporary file is deleted below.
			szReader.Close();
			// Flushes buffered output before closing the writer.
			szWriter.Flush();
			// Closing the writer releases the output file.
			szWriter.Close();
			//this part deletes the original file.
			System.IO.FileInfo szInfo = new System.IO.FileInfo(m_sGeneratedFoldersPath + sProdFamily + "/" + GetTempCodeFileName(szFile));
			// Deletes the temporary file only if it still exists.
			if (szInfo.Exists)
			{
				// The temporary file is removed once its content has been copied.
				szInfo.Delete();
			}
			// Returns true every time; problems show up as exceptions.
			return true;
		}
		#endregion

		/// <summary>
		/// Because error is set to true, any call to this method fails to compile.
		/// </summary>
		[ Obsolete("This is no longer the recommended method for creating regions.  You must use the CodeRegionDirective class", true)]
		private Result AddACoupleRegions()
		{
			// Never reassigned, so Success is returned.
			Result res = Result.Success;

			// An empty property is used only to carry directive text in its name.
			CodeMemberProperty cRegion1 = new CodeMemberProperty();
			// The first entry closes a Properties region.
			cRegion1.Name = "#endregion Properties";
			// Members are added to the base class declaration in order, so the close comes before
			// the open.
			m_oBaseClassDeclaration.Members.Add(cRegion1);

			// A new instance is needed for the second entry.
			cRegion1 = new CodeMemberProperty();
			// The second entry opens a Collection Properties region.
			cRegion1.Name = "#region Collection Properties";
			// Added right after the endregion entry.
			m_oBaseClassDeclaration.Members.Add(cRegion1);

			// Success is returned every time.
			return res;
		}
	}
}
