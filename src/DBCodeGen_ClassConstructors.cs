using System;
using System.Data;
using System.CodeDom;
using System.CodeDom.Compiler;
using Microsoft.CSharp;
using Welririx.Core;
using Welririx.Core.Data;
using System.Collections;

namespace Welririx.MetaData
{
	/// <summary>
	/// Codes Generator class for Metadata business objects
	/// </summary>
	public partial class DBCodeGen
	{
		#region boilerplate methods: Start ====================================
		/// <summary>
		/// Adds the Welririx core imports to every generated namespace, plus one import per
		/// foreign-key referenced product family. The derived interface namespace is optional and
		/// skipped when null.
		/// </summary>
		Result CreateLocalImportsBlock(TableType_Generic oOurTable)
		{
			Result oResult = Result.Success;
			// Selects this table's foreign-key rows (TYPE 'F') from the constraint metadata; LIKE
			// without wildcards acts as an equality match on the name.
			string sConstraint = 
				"TYPE LIKE 'F' AND TBLNAME LIKE '" + 
				oOurTable.sTableName + "'";

			m_oBaseCodeNamespace.Imports.Add(new CodeNamespaceImport("Welririx.Core"));
			m_oBaseCodeNamespace.Imports.Add(new CodeNamespaceImport("Welririx.Core.Data"));
			m_oBaseCodeNamespace.Imports.Add(new CodeNamespaceImport("Welririx.Core.Business"));

			m_oCodeNamespace.Imports.Add(new CodeNamespaceImport("Welririx.Core"));
			m_oCodeNamespace.Imports.Add(new CodeNamespaceImport("Welririx.Core.Data"));
			m_oCodeNamespace.Imports.Add(new CodeNamespaceImport("Welririx.Core.Business"));

			m_oBaseInterface_Namespace.Imports.Add(new CodeNamespaceImport("Welririx.Core"));
			m_oBaseInterface_Namespace.Imports.Add(new CodeNamespaceImport("Welririx.Core.Data"));
			m_oBaseInterface_Namespace.Imports.Add(new CodeNamespaceImport("Welririx.Core.Business"));

			if (m_oDerivedInterface_Namespace != null)
			{
				m_oDerivedInterface_Namespace.Imports.Add(new CodeNamespaceImport("Welririx.Core"));
				m_oDerivedInterface_Namespace.Imports.Add(new CodeNamespaceImport("Welririx.Core.Data"));
				m_oDerivedInterface_Namespace.Imports.Add(new CodeNamespaceImport("Welririx.Core.Business"));
			}

			bool bNamespaceAlreadyImported;
			String oOurRefProdFamily, oOurOwner, oTmpOwnerCapture;
			// find foreign key references and add that namespace
			foreach (DataRow oRow in oOurTable.m_oConstraintInfo.m_oDataSet.Tables[0].Select(sConstraint))
			{
				bNamespaceAlreadyImported = false;
				oOurRefProdFamily = null;
				oOurOwner = null;
				if (oResult.IsSuccess)
				{
					// based upon the current table, also figure out the foreign products and tables we need to reference
					// store this using the ProdOwner info as a key
					oResult = MDUtil_Constraint.GetRefProdFamily(oRow, ref oOurRefProdFamily);
					if (oResult.IsSuccess)
					{
						oTmpOwnerCapture = null;
						oResult = MDUtil_Constraint.GetRefAgencyOwner(oRow, out oTmpOwnerCapture);
						// A null owner still yields "." here, so the namespace built below would
						// start with a dot.
						oOurOwner = oTmpOwnerCapture + ".";
					}
				}
				if (oResult.IsSuccess)
				{
					// only add this to our import list if it doesn't already exist
					// 0) determine if import statement already exists
					if (oOurTable.sProdFamily.CompareTo(oOurRefProdFamily) == 0)
					{
						bNamespaceAlreadyImported = true;
					}
					else
					{
						// Only the base code namespace is searched for duplicates, but a new
						// import is added to both the base code and base interface namespaces, so
						// the two stay in step.
						foreach (CodeNamespaceImport oNamespaceImport in m_oBaseCodeNamespace.Imports)
						{
							if (oNamespaceImport.Namespace.CompareTo(oOurOwner + oOurRefProdFamily) == 0)
							{
								bNamespaceAlreadyImported = true;
								break;
							}
						}
					}
					if (!bNamespaceAlreadyImported)
					{
						m_oBaseCodeNamespace.Imports.Add(new CodeNamespaceImport(oOurOwner + oOurRefProdFamily));
						m_oBaseInterface_Namespace.Imports.Add(new CodeNamespaceImport(oOurOwner + oOurRefProdFamily));
					}
				}
				// Stop at the first failed lookup; the failing Result is returned and later
				// foreign keys are not processed.
				if (oResult.HasFailed)
				{
					break;
				}
			}
			return oResult;
		}

		/// <summary>
		/// Builds the public constructor of the "&lt;DerivedClassName&gt;Data" class; its only job
		/// is to pass the column count to the base.
		/// </summary>
		Result AddDataClassConstructor(TableType_Generic oOurTable, CodeTypeDeclaration oCodeTypeDec_Class)
		{
			Result oResult = Result.Success;
			CodeConstructor oCodeConstructor = new CodeConstructor();
			oCodeConstructor.Name = oOurTable.GetDerivedClassName() + "Data";
			oCodeConstructor.Attributes = MemberAttributes.Public | MemberAttributes.Final;

			// derived class must pass the # of columns to the base class
			// both base class implementations of DBData and BusinessObject
			// need a column count parameter
			int nSearchableColumnCnt = 0;
			foreach(DictionaryEntry entry in oOurTable.oColumns)
			{
				if (((ColumnType_Generic)entry.Value).bIsASearchColumn)
				{
					nSearchableColumnCnt++;
				}
			}
			// The base constructor gets every column plus one more for each searchable column. For
			// example, 10 columns with 3 searchable gives "13".
			oCodeConstructor.BaseConstructorArgs.Add(
				new CodeSnippetExpression((oOurTable.oColumns.Count + nSearchableColumnCnt).ToString()));

			oResult = CreateSummaryComments(oCodeConstructor.Comments, "Constructor");

			oCodeTypeDec_Class.Members.Add(oCodeConstructor);
			return oResult;
		}

		Result AddClassConstructor(bool bSerializedVersion, bool bIsBaseClass, TableType_Generic oOurTable, CodeTypeDeclaration oCodeTypeDec_Class, bool bNonCollectionCodeTable)
		{
			Result oResult = Result.Success;
			CodeConstructor oCodeConstructor = new CodeConstructor();
			oCodeConstructor.Name = oOurTable.GetDerivedClassName();
			oCodeConstructor.Attributes = MemberAttributes.Public | MemberAttributes.Final;

			// The serialization constructor takes (SerializationInfo, StreamingContext) and
			// forwards both to the base constructor unchanged.
			if (bSerializedVersion)
			{
				oCodeConstructor.Parameters.Add(
					new CodeParameterDeclarationExpression(
					"System.Runtime.Serialization.SerializationInfo", "info"));
				oCodeConstructor.Parameters.Add(
					new CodeParameterDeclarationExpression(
					"System.Runtime.Serialization.StreamingContext", "context"));
				oCodeConstructor.BaseConstructorArgs.Add(
					new CodeVariableReferenceExpression("info"));
				oCodeConstructor.BaseConstructorArgs.Add(
					new CodeVariableReferenceExpression("context"));
			}

			// add summary comments
			if (oResult.IsSuccess)
			{
				if (bSerializedVersion)
				{
					oResult = CreateSummaryComments(oCodeConstructor.Comments, "Serialization Constructor");
				}
				else
				{
					oResult = CreateSummaryComments(oCodeConstructor.Comments, "Constructor");
				}
			}
			if (oResult.IsSuccess)
			{
				oResult = CreateMetaDataGeneratedComments(oCodeConstructor.Comments);
			}

			// configure our tablename and keys
			if (bIsBaseClass)
			{
				if (oResult.IsSuccess)
				{
					if (bNonCollectionCodeTable)
					{
						oCodeConstructor.Statements.Add(new CodeMethodInvokeExpression(null, "Init",
							new CodeSnippetExpression("\"" + oOurTable.sTableName + "\""),
							new CodeSnippetExpression("\"" + oOurTable.sCommonID + "\""),
							new CodeSnippetExpression("\"CODE\""),
							new CodeSnippetExpression("\"DESCRIPT\""),
							new CodeSnippetExpression("\"EFFDATE\""),
							new CodeSnippetExpression("\"EXPDATE\"")
							));
					}
				}

				// Only collection-capable tables set the table name, keys and parent linkages
				// here; non-collection code tables are configured through the Init call above.
				if (oResult.IsSuccess && !bNonCollectionCodeTable)
				{
					// set everything needed to addtocollection, tablename, keys
					// 1) set base classes tablename prop to define where the 
					//    table lives and let base class do all the work,
					//    one call to set it
					oCodeConstructor.Statements.Add(
						new CodeCommentStatement("", false));
					oCodeConstructor.Statements.Add(
						new CodeCommentStatement(
						"Set our component's table name to the name as it appears in the database.", false));

					// The assignment's target is the TABLENAMEVARIABLE member and its value is the
					// table's name, quoted.
					oCodeConstructor.Statements.Add(
						new CodeAssignStatement(
						new CodePropertyReferenceExpression(null, this.TABLENAMEVARIABLE),
						new CodeArgumentReferenceExpression("\"" + oOurTable.sTableName + "\"")));

					// 2,3) Regenerate keys and the ParentLinkages collection
					if (oResult.IsSuccess)
					{
						oResult = CreateKeyAndIDStatements(oOurTable, ref oCodeConstructor);
					}

					if (oResult.IsSuccess)
					{
						// add parent linkage logic
						oResult = CreateParentLinkage(oOurTable, ref oCodeConstructor);
					}
				}

				// add logic for PrimitiveDataData class...
				if (oOurTable.IsCodeTable)
				{
					if (bIsBaseClass)
					{
						if (bNonCollectionCodeTable)
						{
							// For a non-collection code table, the base class's _componentCodeData
							// field is pointed at this class's primitive data member.
							oCodeConstructor.Statements.Add(
								new CodeAssignStatement(
								new CodeFieldReferenceExpression(
								new CodeBaseReferenceExpression(), "_componentCodeData"),	// base class
								new CodeFieldReferenceExpression(
								new CodeThisReferenceExpression(), GetPrimitiveDataClassVariableName(oOurTable))	// this class
								));
						}
					}
				}

				// SetDefaultValues is emitted last in base-class constructors, after the table
				// name, keys and linkages are set up. It is added whatever the Result, so it runs
				// even when earlier steps failed.
				oCodeConstructor.Statements.Add(
					new CodeMethodInvokeExpression(
					new CodeThisReferenceExpression(),
					"SetDefaultValues"
					)
					);
			}
			// The constructor is attached to the class only when every step succeeded; on failure
			// the class gets no constructor from this call.
			if (oResult.IsSuccess)
			{
				oCodeTypeDec_Class.Members.Add(oCodeConstructor);
			}
			return oResult;
		}
		#endregion boilerplate methods: End   ====================================

		#region CodeDom Helper methods Start =================================
		Result CreateSummaryComments(
			CodeCommentStatementCollection oCodeComColl,
			string sSummary
			)
		{
			return CreateCodeCommentStatement(oCodeComColl, "summary", sSummary);
		}

		Result CreateMetaDataGeneratedComments(
			CodeCommentStatementCollection oCodeComColl
			)
		{
			Result oResult = Result.Success;
			oCodeComColl.Add(new CodeCommentStatement(
				"<remarks>Generated from MetaData</remarks>" , true));
			return oResult;
		}

		Result CreateCodeCommentStatement(
			CodeCommentStatementCollection oCodeComColl,
			string sTag,
			string sText)
		{
			Result oResult = Result.Success;
			string[] arrLines = null;

			// begin tag
			oCodeComColl.Add(new CodeCommentStatement(
				"<" + sTag + ">" , true));

			// put text in there
			if (sText != null)
			{
				// Splitting on '\n' alone leaves a trailing '\r' on CRLF text; TrimEnd below
				// removes it so each doc-comment line is clean.
				arrLines = sText.Split(new char[] {'\n'});
			}
			// Null text still produces an empty pair of opening and closing tags.
			if (arrLines != null)
			{
				foreach (string Line in arrLines)
				{
					oCodeComColl.Add(new CodeCommentStatement(Line.TrimEnd(new char[] {'\n', '\r'}), true));
				}
			}
			
			// end tag
			oCodeComColl.Add(new CodeCommentStatement(
				"</" + sTag + ">" , true));
			return oResult;
		}

		Result CreateKeyAndIDStatements(
			TableType_Generic oOurTable,
			ref CodeConstructor oCodeConstructor)
		{
			Result oResult = Result.Success;

			bool bAddedCommentForKeyAndIDLoadLogic = false;
			ArrayList cKeyColumns = new ArrayList(0);
			ArrayList cIDColumns = new ArrayList(0);
			CodeStatementCollection oStatCol = oCodeConstructor.Statements;

			// cache the string to be used as the TableName
			// since it may not need to be the same as the Table Name property
			String oStatement_TableName_TagValue = null;

			// m_sRepresentedValueOfTABLENAMEVARIABLE contains the actual table name.
			if (oOurTable.sTableName.CompareTo(m_sRepresentedValueOfTABLENAMEVARIABLE) == 0)
			{
				oStatement_TableName_TagValue = TABLENAMEVARIABLE;
			}
			else
			{
				oStatement_TableName_TagValue = "\"" + oOurTable.sTableName + "\"";
			}

			IDictionaryEnumerator colDictionaryEnum = oOurTable.oColumns.GetEnumerator();
			ColumnType_Generic oAColumn;
			while (colDictionaryEnum.MoveNext())
			{
				oAColumn = (ColumnType_Generic)colDictionaryEnum.Value;
				if (oResult.IsSuccess)
				{
					// The explanatory comment block is emitted once, before the first column, and
					// only when the table has at least one column.
					if (bAddedCommentForKeyAndIDLoadLogic == false)
					{
						oCodeConstructor.Statements.Add(
							new CodeCommentStatement("", false));
						oCodeConstructor.Statements.Add(
							new CodeCommentStatement("Add all the database primary and identifier references", false));
						oCodeConstructor.Statements.Add(
							new CodeCommentStatement("  ... used during the default validation sequence", false));
						bAddedCommentForKeyAndIDLoadLogic = true;
					}

					// primary key
					if (oAColumn.sPrimaryKeyPostion > 0)
					{
						// opts in column to appropriate sPrimaryKeyPostion position
						// based upon the base 1 indexes we store
						while (cKeyColumns.Count < oAColumn.sPrimaryKeyPostion)
						{
							cKeyColumns.Add(null);
						}
						// Key positions are 1-based, so position 1 goes to slot 0; the list is
						// first padded with nulls up to that position so columns can arrive in any
						// order. For example, position 3 seen first gives [null, null, col].
						cKeyColumns[oAColumn.sPrimaryKeyPostion - 1] = oAColumn;
					}

					// identifiers
					if (oAColumn.sUniqueConstraintPosition > 0)
					{
						// opts in column to appropriate sUniqueConstraintPosition position
						// based upon the base 1 indexes we store
						while (cIDColumns.Count < oAColumn.sUniqueConstraintPosition)
						{
							cIDColumns.Add(null);
						}
						// Same 1-based slotting as the primary keys, held in a separate list so a
						// column can be both a key and an identifier.
						cIDColumns[oAColumn.sUniqueConstraintPosition - 1] = oAColumn;
					}
				}
			}

			// now generate the code to load the keys
			// 2) primary
			if (oResult.IsSuccess)
			{
				// Walking the list in index order emits the KeyColumns.Add calls in key-position
				// order whatever order the columns were enumerated in; null slots for unfilled
				// positions are skipped.
				foreach (object o in cKeyColumns)
				{
					// if this is an optional part of the composite key than 
					// our arrayList with have 'null' slots for indexes
					if (o != null)
					{
						ColumnType_Generic oCol = (ColumnType_Generic)o;
						oStatCol.Add(
							new CodeMethodInvokeExpression(
							new CodeFieldReferenceExpression(null, "KeyColumns"),
							"Add",
							new CodeObjectCreateExpression("DBRef",
							new CodeArgumentReferenceExpression(oStatement_TableName_TagValue),
							new CodeArgumentReferenceExpression("\"" + oCol.sName + "\"")
							)
							)
							);
					}
				}
			}

			// 3) IDs
			if (oResult.IsSuccess)
			{
				foreach (object o in cIDColumns)
				{
					// if this is an optional part of the composite key than 
					// our arrayList with have 'null' slots for indexes
					if (o != null)
					{
						ColumnType_Generic oCol = (ColumnType_Generic)o;
						oStatCol.Add(
							new CodeMethodInvokeExpression(
							new CodeFieldReferenceExpression(null, "IDColumns"),
							"Add",
							new CodeObjectCreateExpression("DBRef",
							new CodeArgumentReferenceExpression(oStatement_TableName_TagValue),
							new CodeArgumentReferenceExpression("\"" + oCol.sName + "\"")
							)
							)
							);
					}
				}
			}

			return oResult;
		}

		Result CreateParentLinkage(
			TableType_Generic oOurTable,
			ref CodeConstructor oCodeConstructor)
		{
			Result oResult = Result.Success;

			// A null collection means the table has no parents, and nothing at all is emitted, not
			// even the explanatory comments.
			if (oOurTable.oColumnToParentTableCollection != null)
			{
				oCodeConstructor.Statements.Add(
					new CodeCommentStatement("", false));
				oCodeConstructor.Statements.Add(
					new CodeCommentStatement(
					"Add linkage to parent table, for use when this business object is used as one of a collection", false));
				oCodeConstructor.Statements.Add(
					new CodeCommentStatement(
					"for the parent", false));
				oCodeConstructor.Statements.Add(
					new CodeCommentStatement(
					"This is used by the ProcessCollectionsRecursively flag of the parent business object.", false));

				IDictionaryEnumerator colDictionaryEnum = oOurTable.oColumnToParentTableCollection.GetEnumerator();
				while (colDictionaryEnum.MoveNext())
				{
					ColumnType_Generic oColumnToParentTable = (ColumnType_Generic)colDictionaryEnum.Value;
					// Each DBParentLinkage gets the child column, the parent's primary key column
					// and the parent table name, in that order.
					oCodeConstructor.Statements.Add(
						new CodeMethodInvokeExpression(
						new CodeFieldReferenceExpression(null, "ParentLinkages"),
						"Add",
						new CodeObjectCreateExpression("DBParentLinkage",
						new CodeArgumentReferenceExpression("\"" + oColumnToParentTable.sName + "\""),
						new CodeArgumentReferenceExpression("\"" + oColumnToParentTable.sPrimaryKeyOnParentTable + "\""),
						new CodeArgumentReferenceExpression("\"" + oColumnToParentTable.sPKTableName + "\"")
						)
						)
						);
				}
			}

			return oResult;
		}
		#endregion CodeDom Helper methods End =================================
	}
}
