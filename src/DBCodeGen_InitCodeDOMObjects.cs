/*
 * Builds the CodeDOM model for one database table, which is later written out as C# source.
 * InitCodeDOMObjects makes the output folder and two same-named namespaces. It then builds an
 * abstract base class, a serializable derived class and, for non-generic tables, an error-code
 * struct. It also builds a nested primitive-data class and skeleton methods for schema, foreign
 * keys, required-column and child checks, parking most of them in fields. Every step runs only
 * while the running Result is still a success, so the first failure skips everything after it.
 * CreateIsEffectiveMethod and CreateGetThisFromParentMethod build an optional IsEffective property
 * and an optional static owner-lookup method.
 */
namespace Welririx.MetaData
{
    using Welririx.Core;
    using System;
    using System.CodeDom;
    using System.CodeDom.Compiler;
    using System.IO;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    public partial class DBCodeGen
    {
        // Methods
        private Result InitCodeDOMObjects(TableType_Generic oOurTable, bool isGenericAddress)
        {
            // Starts as Success; each later block checks IsSuccess, so this one value chains every
            // step and carries the first failure out to the caller.
            Result result = Result.Success;

            // Only the folder work below is inside this try; exceptions thrown by later steps,
            // such as parsing the table key, are not caught here.
            try
            {
                // The family name is appended with no separator, so m_sGeneratedFoldersPath must
                // already end in a directory separator. For example, "C:\gen\" plus "Billing"
                // gives "C:\gen\Billing", while "C:\gen" would give "C:\genBilling".
                if (!Directory.Exists(this.m_sGeneratedFoldersPath + oOurTable.sProdFamily))
                {
                    Directory.CreateDirectory(this.m_sGeneratedFoldersPath + oOurTable.sProdFamily);
                }
            }
            catch (Exception exception)
            {
                // Any IO or permission failure becomes an Abort result carrying the exception
                // text, and every later block is then skipped.
                result = new Result(28004L, ResultSeverity.Abort, exception.Message);
            }
            if (result.IsSuccess)
            {
                // The base namespace and the derived namespace get the same name but are separate
                // objects. The abstract base class and its nested members go into this one, and
                // the concrete class goes into the other.
                this.m_oBaseCodeNamespace = new CodeNamespace(oOurTable.sNamespaceStarter + oOurTable.sProdFamily);
                if (this.m_oBaseCodeNamespace == null)
                {
                    result = new Result(28005L, ResultSeverity.Abort, "Unable to create namespace.");
                }
            }
            if (result.IsSuccess)
            {
                this.m_oCodeNamespace = new CodeNamespace(oOurTable.sNamespaceStarter + oOurTable.sProdFamily);
                if (this.m_oCodeNamespace == null)
                {
                    result = new Result(28005L, ResultSeverity.Abort, "Unable to create namespace.");
                }
            }
            if (result.IsSuccess)
            {
                this.m_oBaseClassDeclaration = new CodeTypeDeclaration();
                if (isGenericAddress)
                {
                    // Generic-address tables get a "Generic" prefix on the base class name. The
                    // derived class below must inherit this same prefixed name.
                    this.m_oBaseClassDeclaration.Name = "Generic" + oOurTable.GetBaseClassName();
                }
                else
                {
                    this.m_oBaseClassDeclaration.Name = oOurTable.GetBaseClassName();
                }
                this.m_oBaseClassDeclaration.IsClass = true;
                // The base class always derives from the table's core-level class, whatever the
                // generic or component flags are.
                this.m_oBaseClassDeclaration.BaseTypes.Add(oOurTable.GetCoreLevelClassName());
                // The component interfaces are attached only for Welririx components that are not
                // generic addresses, on both the base and the derived class.
                if (oOurTable.IsAWelririxComponent && !isGenericAddress)
                {
                    this.m_oBaseClassDeclaration.BaseTypes.Add(oOurTable.GetBaseInterfaceName());
                }
                // The base class is emitted as public and abstract, so the concrete class built
                // next is the one that gets instantiated.
                this.m_oBaseClassDeclaration.TypeAttributes = TypeAttributes.SequentialLayout | TypeAttributes.Abstract | TypeAttributes.Public;
                this.m_oBaseCodeNamespace.Types.Add(this.m_oBaseClassDeclaration);
            }
            if (result.IsSuccess)
            {
                // The derived class is named by sCommonID itself, optionally with the "Generic"
                // prefix, and inherits the base class built above.
                this.m_oClassDeclaration = new CodeTypeDeclaration();
                this.m_oClassDeclaration.IsClass = true;
                if (isGenericAddress)
                {
                    this.m_oClassDeclaration.Name = "Generic" + oOurTable.sCommonID;
                    this.m_oClassDeclaration.BaseTypes.Add("Generic" + oOurTable.GetBaseClassName());
                }
                else
                {
                    this.m_oClassDeclaration.Name = oOurTable.sCommonID;
                    this.m_oClassDeclaration.BaseTypes.Add(oOurTable.GetBaseClassName());
                }
                if (oOurTable.IsAWelririxComponent && !isGenericAddress)
                {
                    this.m_oClassDeclaration.BaseTypes.Add(oOurTable.GetDerivedInterfaceName());
                }
                this.m_oClassDeclaration.TypeAttributes = TypeAttributes.Public | TypeAttributes.SequentialLayout;
                // Only the derived class is marked Serializable; the abstract base gets no custom
                // attribute here.
                this.m_oClassDeclaration.CustomAttributes.Add(new CodeAttributeDeclaration("Serializable"));
                this.m_oCodeNamespace.Types.Add(this.m_oClassDeclaration);
            }
            // Error struct generation is skipped entirely for generic-address tables, so
            // m_nErrorCodeNumber and m_oErrorDeclaration keep whatever values they had before this
            // call.
            if (result.IsSuccess && !isGenericAddress)
            {
                string sErrorCodeClassName = oOurTable.sCommonID + "Errors";
                // The table key must be a base-10 integer string, or the conversion throws out of
                // this method. The error number base is the key times 1000; for example, key "7"
                // gives 7000.
                this.m_nErrorCodeNumber = Convert.ToInt32(oOurTable.sDBTableKeyValue, 10) * 1000;
                // Keys 2 through 11 inclusive get an extra 950 on top, so key "7" ends at 7950,
                // while key "12" stays at 12000 and key "1" stays at 1000.
                if ((int.Parse(oOurTable.sDBTableKeyValue) >= 2) && (int.Parse(oOurTable.sDBTableKeyValue) <= 11))
                {
                    this.m_nErrorCodeNumber += 950L;
                }
                this.m_oErrorDeclaration = new CodeTypeDeclaration();
                this.m_oErrorDeclaration.Name = sErrorCodeClassName;
                this.m_oErrorDeclaration.IsInterface = false;
                this.m_oErrorDeclaration.IsClass = false;
                // With IsStruct set and the class and interface flags cleared, the error type is
                // emitted as a public struct.
                this.m_oErrorDeclaration.IsStruct = true;
                this.m_oErrorDeclaration.TypeAttributes = TypeAttributes.Public;
                result = this.CreateSummaryComments(this.m_oErrorDeclaration.Comments, "Errors associated with the component " + oOurTable.sCommonID);
                if (result.IsSuccess)
                {
                    // The XML type attributes receive the namespace starter, family and struct
                    // name, so the struct carries the same naming as the component classes.
                    result = this.AddXmlTypeAttributes(this.m_oErrorDeclaration, oOurTable.sNamespaceStarter, oOurTable.sProdFamily, sErrorCodeClassName);
                }
                if (result.IsSuccess)
                {
                    // The struct is appended to m_oErrorDefinitions_Namespace, which this method
                    // does not create. That field must be set before the call, and structs from
                    // earlier calls stay in it.
                    this.m_oErrorDefinitions_Namespace.Types.Add(this.m_oErrorDeclaration);
                }
            }
            if (result.IsSuccess)
            {
                this.m_oBaseDataClassDeclaration = new CodeTypeDeclaration();
                if (result.IsSuccess)
                {
                    // The data class takes the primitive data class name, with the same "Generic"
                    // prefix rule as the base class.
                    this.m_oBaseDataClassDeclaration.Name = isGenericAddress ? "Generic" + GetPrimitiveDataClassName(oOurTable) : GetPrimitiveDataClassName(oOurTable);
                    this.m_oBaseDataClassDeclaration.IsClass = true;
                    this.m_oBaseDataClassDeclaration.Attributes = MemberAttributes.Public;
                    // Code tables derive their data class from ComponentCodeData and all other
                    // tables from ComponentData. The same flag is passed inverted to
                    // AddClassDataFields below.
                    if (oOurTable.IsCodeTable)
                    {
                        this.m_oBaseDataClassDeclaration.BaseTypes.Add(new CodeTypeReference("ComponentCodeData"));
                    }
                    else
                    {
                        this.m_oBaseDataClassDeclaration.BaseTypes.Add(new CodeTypeReference("ComponentData"));
                    }
                    bool isNotCodeTable = !oOurTable.IsCodeTable;
                    if (result.IsSuccess)
                    {
                        result = this.CreateSummaryComments(this.m_oBaseDataClassDeclaration.Comments, "Contains base primitive types for the parent class.");
                    }
                    if (result.IsSuccess)
                    {
                        result = this.CreateMetaDataGeneratedComments(this.m_oBaseDataClassDeclaration.Comments);
                    }
                    if (result.IsSuccess)
                    {
                        result = this.AddDataClassConstructor(oOurTable, this.m_oBaseDataClassDeclaration);
                    }
                    if (result.IsSuccess)
                    {
                        // The field is passed by ref, so AddClassDataFields could replace the
                        // declaration object itself and not just add members to it.
                        result = this.AddClassDataFields(oOurTable, ref this.m_oBaseDataClassDeclaration, isNotCodeTable);
                    }
                    if (result.IsSuccess)
                    {
                        // The data class is added as a nested member of the abstract base class,
                        // not as a top-level type of the namespace.
                        this.m_oBaseClassDeclaration.Members.Add(this.m_oBaseDataClassDeclaration);
                    }
                }
            }
            if (result.IsSuccess)
            {
                // CreateSetDefaultValues, CreateSetDataValueMethod and CreateGetDataValueMethod
                // add to the base class. CreateGetColumnIndexMethod instead receives the nested
                // data class, so the data class must be built before it.
                result = this.CreateSetDefaultValues(oOurTable, ref this.m_oBaseClassDeclaration);
            }
            if (result.IsSuccess)
            {
                result = this.CreateSetDataValueMethod(oOurTable, ref this.m_oBaseClassDeclaration, isGenericAddress);
            }
            if (result.IsSuccess)
            {
                result = this.CreateGetDataValueMethod(oOurTable, ref this.m_oBaseClassDeclaration);
            }
            if (result.IsSuccess)
            {
                result = this.CreateGetColumnIndexMethod(oOurTable, ref this.m_oBaseDataClassDeclaration);
            }
            if (result.IsSuccess)
            {
                // The generated override starts with res and resIndividual both set to success and
                // res set to base.CheckAllRequired(). It is kept in a field as well as added to
                // the class, so the same object can still take statements after this method
                // returns.
                this.m_mCheckAllRequired = new CodeMemberMethod();
                this.m_mCheckAllRequired.Name = "CheckAllRequired";
                this.m_mCheckAllRequired.ReturnType = new CodeTypeReference("Result");
                this.m_mCheckAllRequired.Attributes = MemberAttributes.Family | MemberAttributes.Override;
                if (result.IsSuccess)
                {
                    result = this.CreateSummaryComments(this.m_mCheckAllRequired.Comments, "Verify all required columns have 'non-null' values.");
                }
                if (result.IsSuccess)
                {
                    result = this.CreateMetaDataGeneratedComments(this.m_mCheckAllRequired.Comments);
                }
                if (result.IsSuccess)
                {
                    this.m_mCheckAllRequired.Statements.Add(CodeGenUtiliyMethods.GetStmt_DeclareResultAsSuccess("res"));
                    this.m_mCheckAllRequired.Statements.Add(CodeGenUtiliyMethods.GetStmt_DeclareResultAsSuccess("resIndividual"));
                    // An empty CodeExpression array makes the generated call to the base class
                    // pass no arguments.
                    this.m_mCheckAllRequired.Statements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression("res"), new CodeMethodInvokeExpression(new CodeBaseReferenceExpression(), "CheckAllRequired", new CodeExpression[0])));
                    this.m_oBaseClassDeclaration.Members.Add(this.m_mCheckAllRequired);
                }
            }
            if (result.IsSuccess)
            {
                // This is built the same way as CheckAllRequired, but it calls
                // base.CheckChildrenInDatabase and puts a blank comment and an explanatory comment
                // line in front of the call.
                this.m_mCheckChildrenInDatabase = new CodeMemberMethod();
                this.m_mCheckChildrenInDatabase.Name = "CheckChildrenInDatabase";
                this.m_mCheckChildrenInDatabase.ReturnType = new CodeTypeReference("Result");
                this.m_mCheckChildrenInDatabase.Attributes = MemberAttributes.Family | MemberAttributes.Override;
                if (result.IsSuccess)
                {
                    result = this.CreateSummaryComments(this.m_mCheckChildrenInDatabase.Comments, "Check that any referenced 'Component'-Property is valid (exists in the database).");
                }
                if (result.IsSuccess)
                {
                    result = this.CreateMetaDataGeneratedComments(this.m_mCheckChildrenInDatabase.Comments);
                }
                if (result.IsSuccess)
                {
                    this.m_mCheckChildrenInDatabase.Statements.Add(CodeGenUtiliyMethods.GetStmt_DeclareResultAsSuccess("res"));
                    this.m_mCheckChildrenInDatabase.Statements.Add(CodeGenUtiliyMethods.GetStmt_DeclareResultAsSuccess("resIndividual"));
                    this.m_mCheckChildrenInDatabase.Statements.Add(new CodeCommentStatement("", false));
                    this.m_mCheckChildrenInDatabase.Statements.Add(new CodeCommentStatement("Call the base class method", false));
                    CodeAssignStatement oAssign = new CodeAssignStatement(new CodeVariableReferenceExpression("res"), new CodeMethodInvokeExpression(new CodeBaseReferenceExpression(), "CheckChildrenInDatabase", new CodeExpression[0]));
                    this.m_mCheckChildrenInDatabase.Statements.Add(oAssign);
                    this.m_oBaseClassDeclaration.Members.Add(this.m_mCheckChildrenInDatabase);
                }
            }
            if (result.IsSuccess)
            {
                this.m_mGetTheSchema = new CodeMemberMethod();
                this.m_mGetTheSchema.Name = "GetTheSchemaTable";
                this.m_mGetTheSchema.ReturnType = new CodeTypeReference("Result");
                this.m_mGetTheSchema.Attributes = MemberAttributes.Family | MemberAttributes.Override;
                // The instance override GetTheSchemaTable exposes the static GetSchemaTable
                // through an out SchemaTable parameter named oTable.
                CodeParameterDeclarationExpression oTableParam = new CodeParameterDeclarationExpression("SchemaTable", "oTable");
                oTableParam.Direction = FieldDirection.Out;
                this.m_mGetTheSchema.Parameters.Add(oTableParam);
                if (result.IsSuccess)
                {
                    result = this.CreateSummaryComments(this.m_mGetTheSchema.Comments, "Call the static GetSchemaTable of this class.");
                }
                if (result.IsSuccess)
                {
                    result = this.CreateMetaDataGeneratedComments(this.m_mGetTheSchema.Comments);
                }
                if (result.IsSuccess)
                {
                    this.m_mGetTheSchema.Statements.Add(CodeGenUtiliyMethods.GetStmt_DeclareResultAsSuccess("res"));
                    // oTable is set to null first, so the out parameter has a value in the
                    // generated code before the call.
                    this.m_mGetTheSchema.Statements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression("oTable"), new CodePrimitiveExpression(null)));
                    // A method reference with a null target emits an unqualified call, so
                    // GetSchemaTable resolves to the static method added to the same base class
                    // below.
                    this.m_mGetTheSchema.Statements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression("res"), new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(null, "GetSchemaTable"), new CodeExpression[] { new CodeDirectionExpression(FieldDirection.Out, new CodeVariableReferenceExpression("oTable")) })));
                    CodeStatement oAppendIfNecClause = new CodeAssignStatement(new CodeVariableReferenceExpression("res"), new CodeMethodInvokeExpression(null, "AppendParentClassColumnsToSchema", new CodeExpression[] { new CodeSnippetExpression("ref oTable") }));
                    // The parent columns are appended only when GetSchemaTable succeeded. The
                    // snippet passes oTable by ref so the append can update the table that was
                    // fetched.
                    this.m_mGetTheSchema.Statements.Add(new CodeConditionStatement(new CodePropertyReferenceExpression(new CodeVariableReferenceExpression("res"), "IsSuccess"), new CodeStatement[] { oAppendIfNecClause }));
                    this.m_mGetTheSchema.Statements.Add(CodeGenUtiliyMethods.GetStmt_ReturnResult("res"));
                    this.m_oBaseClassDeclaration.Members.Add(this.m_mGetTheSchema);
                }
            }
            if (result.IsSuccess)
            {
                CodeMemberField oSchemaTableField = new CodeMemberField("SchemaTable", "m_SchemaTable");
                // The access and scope bits of the default attributes are cleared before Family
                // and Static are set, so m_SchemaTable is a protected static field shared by every
                // instance of the generated class.
                oSchemaTableField.Attributes = oSchemaTableField.Attributes & ~MemberAttributes.AccessMask & ~MemberAttributes.ScopeMask | MemberAttributes.Family | MemberAttributes.Static;
                this.m_oBaseClassDeclaration.Members.Add(oSchemaTableField);
                this.m_mGetSchema = new CodeMemberMethod();
                this.m_mGetSchema.Name = "GetSchemaTable";
                this.m_mGetSchema.ReturnType = new CodeTypeReference("Result");
                CodeParameterDeclarationExpression oTableParam = new CodeParameterDeclarationExpression("SchemaTable", "oTable");
                oTableParam.Direction = FieldDirection.Out;
                this.m_mGetSchema.Parameters.Add(oTableParam);
                this.m_mGetSchema.Attributes = MemberAttributes.Static | MemberAttributes.Public;
                if (result.IsSuccess)
                {
                    result = this.CreateSummaryComments(this.m_mGetSchema.Comments, "Create the SchemaTable schema object associated with this Business Object's underlying table.");
                }
                if (result.IsSuccess)
                {
                    result = this.CreateMetaDataGeneratedComments(this.m_mGetSchema.Comments);
                }
            }

            // This block is a separate step, so it runs only if both comment helpers above
            // succeeded.
            if (result.IsSuccess)
            {
                this.m_mGetSchema.Statements.Add(CodeGenUtiliyMethods.GetStmt_DeclareResultAsSuccess("res"));
                this.m_oBaseClassDeclaration.Members.Add(this.m_mGetSchema);
            }
            if (result.IsSuccess)
            {
                this.m_mGetFKRelationships = new CodeMemberMethod();
                this.m_mGetFKRelationships.Name = "GetFKRelationships";
                this.m_mGetFKRelationships.ReturnType = new CodeTypeReference("Result");
                // oFKRelationships is declared as a ref RelationPool, so generated callers must
                // pass an existing variable.
                CodeParameterDeclarationExpression oFKRelationshipsParam = new CodeParameterDeclarationExpression("RelationPool", "oFKRelationships");
                oFKRelationshipsParam.Direction = FieldDirection.Ref;
                this.m_mGetFKRelationships.Parameters.Add(oFKRelationshipsParam);
                this.m_mGetFKRelationships.Attributes = MemberAttributes.Static | MemberAttributes.Public;
                if (result.IsSuccess)
                {
                    result = this.CreateSummaryComments(this.m_mGetFKRelationships.Comments, "Create the FK Relationships of this table to Primary Key tables.");
                }
                if (result.IsSuccess)
                {
                    result = this.CreateMetaDataGeneratedComments(this.m_mGetFKRelationships.Comments);
                }
            }
            if (result.IsSuccess)
            {
                // As with GetSchemaTable, only the res declaration goes into the body here; the
                // method stays reachable through m_mGetFKRelationships.
                this.m_mGetFKRelationships.Statements.Add(CodeGenUtiliyMethods.GetStmt_DeclareResultAsSuccess("res"));
                this.m_oBaseClassDeclaration.Members.Add(this.m_mGetFKRelationships);
            }
            if (result.IsSuccess)
            {
                // The static GetTableNameOfChildCollection takes and returns plain strings. Its
                // body gets no statements in this method.
                this.m_mGetTableNameOfChildCollection = new CodeMemberMethod();
                this.m_mGetTableNameOfChildCollection.Name = "GetTableNameOfChildCollection";
                this.m_mGetTableNameOfChildCollection.ReturnType = new CodeTypeReference(typeof(string));
                CodeParameterDeclarationExpression oFKCommonIDParam = new CodeParameterDeclarationExpression(new CodeTypeReference(typeof(string)), "sFKCommonID");
                this.m_mGetTableNameOfChildCollection.Parameters.Add(oFKCommonIDParam);
                this.m_mGetTableNameOfChildCollection.Attributes = MemberAttributes.Static | MemberAttributes.Public;
                if (result.IsSuccess)
                {
                    result = this.CreateSummaryComments(this.m_mGetTableNameOfChildCollection.Comments, "Get the ProductFamily and Business Object Name (not the Collection's Name) for the given 'Collection' Property.");
                }
                if (result.IsSuccess)
                {
                    // The Result of this call is not assigned, so a failure here does not stop the
                    // steps after it.
                    this.CreateMetaDataGeneratedComments(this.m_mGetTableNameOfChildCollection.Comments);
                }
            }
            if (result.IsSuccess)
            {
                this.m_oBaseClassDeclaration.Members.Add(this.m_mGetTableNameOfChildCollection);
            }

            if (result.IsSuccess)    // Add a Helper method for getting the 'Agency-side' (ie non-base Welririx class - current object's class) Business Object that 'belongs' to
                                    // the outer generic component or code table Welririx component that has just recently been loaded from the database.

            {
                // This method is set only when the owner is not Welririx. In the NoDataFound case
                // it stays null, and the check below keeps null out of the member list.
                CodeMemberMethod mGetThisFromParent = null;
                // When the table's agency owner is Welririx, no helper is built and this call
                // returns NoDataFound. That value then becomes the result of this whole method, so
                // callers must treat NoDataFound as a non-failure.
                result = this.CreateGetThisFromParentMethod(oOurTable, false, out mGetThisFromParent);
                if (result.IsSuccess && !result.IsNoDataFound)
                {
                    this.m_oBaseClassDeclaration.Members.Add(mGetThisFromParent);
                }
            }


            // The returned value is whatever the last step produced, so a run that fully succeeds
            // can still come back as NoDataFound.
            return result;
        }

        private Result CreateIsEffectiveMethod(TableType_Generic oOurTable)
        {
            // Each date column yields two expressions: the property itself, for comparison with
            // the null sentinel, and its Date part, for comparison with today.
            CodeExpression oArgEffectiveDate1 = null;
            CodeExpression oArgExpiryDate1 = null;
            CodeExpression oArgEffectiveDate2 = null;
            CodeExpression oArgExpiryDate2 = null;

            // Only columns with a positive DomainKey are considered, and they are matched by the
            // exact, case-sensitive names EffectiveDate and ExpireDate.
            foreach(ColumnType_Generic oColumn in oOurTable.oColumns.Values)
            {
                if (oColumn.DomainKey > 0)
                {
                    if (oColumn.sCommonID == "EffectiveDate")
                    {
                        oArgEffectiveDate1 = new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), oColumn.sCommonID);
                        oArgEffectiveDate2 = new CodePropertyReferenceExpression(oArgEffectiveDate1, "Date");
                    }

                    if (oColumn.sCommonID == "ExpireDate")
                    {
                        oArgExpiryDate1 = new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), oColumn.sCommonID);
                        oArgExpiryDate2 = new CodePropertyReferenceExpression(oArgExpiryDate1, "Date");
                    }
                }

            }
            // The property is built when at least one of the two columns exists. A missing side is
            // replaced by the literal true, so it never blocks.
            if ((oArgExpiryDate1 != null) || (oArgEffectiveDate1 != null))
            {
                // DateTime.Now.Date drops the time of day, and the column sides use .Date too, so
                // comparisons are whole days in local time.
                CodeExpression oCurrentDateTime = new CodePropertyReferenceExpression(new CodePropertyReferenceExpression(new CodeTypeReferenceExpression(typeof(DateTime)), "Now"), "Date");

                // A column equal to NullDefault.DateTimeDefault counts as unset, and an unset date
                // places no limit on effectiveness.
                CodeExpression oNullDateTime1 = new CodePropertyReferenceExpression(new CodeTypeReferenceExpression("NullDefault"), "DateTimeDefault");

                CodeExpression oEffectiveDateCheck;
                CodeExpression oExpiryDateCheck;

                if (oArgEffectiveDate1 != null)
                {


                    // The start check passes when the date is unset or falls on or before today.
                    // For example, an EffectiveDate of today at 15:00 has Date equal to today, so
                    // the row is already effective.
                    oEffectiveDateCheck = new CodeBinaryOperatorExpression(
                            new CodeBinaryOperatorExpression(oArgEffectiveDate1,
                                CodeBinaryOperatorType.IdentityEquality, oNullDateTime1),
                            CodeBinaryOperatorType.BooleanOr,
                            new CodeBinaryOperatorExpression(oArgEffectiveDate2,
                                CodeBinaryOperatorType.LessThanOrEqual, oCurrentDateTime)
                        );
                }
                else
                {
                    oEffectiveDateCheck = new CodePrimitiveExpression(true);
                }
                if (oArgExpiryDate1 != null)
                {
                    // The end check passes when the date is unset or falls on or after today, so
                    // an ExpireDate of today still counts as effective and one of yesterday does
                    // not.
                    oExpiryDateCheck = new CodeBinaryOperatorExpression(
                            new CodeBinaryOperatorExpression(oArgExpiryDate1,
                                CodeBinaryOperatorType.IdentityEquality, oNullDateTime1),
                            CodeBinaryOperatorType.BooleanOr,
                            new CodeBinaryOperatorExpression(oArgExpiryDate2,
                                CodeBinaryOperatorType.GreaterThanOrEqual, oCurrentDateTime)
                        );
                }
                else
                {
                    oExpiryDateCheck = new CodePrimitiveExpression(true);
                }
                m_mIsEffective = new CodeMemberProperty();
                m_mIsEffective.Name = "IsEffective";
                m_mIsEffective.Attributes = MemberAttributes.Override | MemberAttributes.Public;
                m_mIsEffective.Type = new CodeTypeReference(typeof(bool));
                // The generated getter returns the end check AND the start check, and IsEffective
                // overrides a public property of the base type.
                m_mIsEffective.GetStatements.Add(
                            new CodeMethodReturnStatement(
                                new CodeBinaryOperatorExpression(oExpiryDateCheck,
                                    CodeBinaryOperatorType.BooleanAnd, oEffectiveDateCheck)
                            )
                        );


            }
            else
            {
                // When neither date column exists, the field is set to null so that no IsEffective
                // property from an earlier table is left in it.
                m_mIsEffective = null;
            }
            // This method cannot report failure; its only outcome is whether m_mIsEffective is
            // null.
            return Result.Success;
        }
        /// <summary>
        /// Create the method to get the actual business object that 'owns' the current business
        /// object. That is, if the current business object (actually more of the component it is
        /// part of) has control over or ownership of the current component, get it.
        /// </summary>
        /// <param name="oOurTable">Current table we're dealing with</param>
        /// <param name="bIsACollection">True it referring to a Collection component?</param>
        /// <param name="mGetThisFromParent">The actual method CodeDOM statement</param>
        /// <returns>Result of method creation success or failure.</returns>
        private Result CreateGetThisFromParentMethod(TableType_Generic oOurTable, bool bIsACollection, out CodeMemberMethod mGetThisFromParent)
        {
            Result result = Result.Success;
            // The out parameter is set up front, so the Welririx-owned branch returns a null
            // method.
            mGetThisFromParent = null;

            string sCollAdditiveType = "";
            // Collection mode appends "Collection" to both the generated type names and the load
            // key below.
            if (bIsACollection) { sCollAdditiveType = "Collection"; }
            // The owner name is compared case-insensitively against "WELRIRIX". sAgencyOwner must
            // not be null, or ToUpper throws.
            if (oOurTable.sAgencyOwner.ToUpper().CompareTo("WELRIRIX") != 0)
            {

                mGetThisFromParent = new CodeMemberMethod();
                mGetThisFromParent.Name = "GetInstanceFromParent";

                // The return type uses the short class name, while the cast further down uses the
                // fully qualified name. Both resolve to the same type only if the generated
                // namespace matches owner.family.
                mGetThisFromParent.ReturnType = new CodeTypeReference(oOurTable.sCommonID + sCollAdditiveType);
                CodeParameterDeclarationExpression oParam = new CodeParameterDeclarationExpression("IComponent", "oParentObject");
                mGetThisFromParent.Parameters.Add(oParam);

                CodeParameterDeclarationExpression oParamResult = new CodeParameterDeclarationExpression("Result", "oResult");
                oParamResult.Direction = FieldDirection.Ref;
                mGetThisFromParent.Parameters.Add(oParamResult);
                mGetThisFromParent.Attributes = MemberAttributes.Static | MemberAttributes.Public;
                

                if (result.IsSuccess)
                {
                    result = this.CreateSummaryComments(mGetThisFromParent.Comments, "Get the Agency 'child' Business Object associated with the passed in Welririx 'parent' Business Object.");
                }
                if (result.IsSuccess)
                {
                    result = this.CreateMetaDataGeneratedComments(mGetThisFromParent.Comments);
                }

                if (result.IsSuccess)
                {
                   

                    // This builds the key passed to LoadPersonalizedComponent and the type name
                    // used in the cast. For example, owner "Own", family "Fam", id "Item" and
                    // collection mode give "Own.Fam.ItemCollection".
                    string sAgencyProductFamilyName = oOurTable.sAgencyOwner + "." + oOurTable.sProdFamily + "." + oOurTable.sCommonID + sCollAdditiveType;
                    // Declare the res variable.
                    mGetThisFromParent.Statements.Add(CodeGenUtiliyMethods.GetStmt_DeclareResultAsSuccess("res"));

                    // Add a local variable for the loaded instance 
                    mGetThisFromParent.Statements.Add(new CodeVariableDeclarationStatement(new CodeTypeReference("IEnhancedComponent"), "oEComponent", new CodePrimitiveExpression(null)));

                    // Add a local variable for the specific typed instance 
                    mGetThisFromParent.Statements.Add(new CodeVariableDeclarationStatement(new CodeTypeReference(oOurTable.sCommonID + sCollAdditiveType), "oSpecificComponent", new CodePrimitiveExpression(null)));

                    // Add the call that asks the server application to load it up.
                    mGetThisFromParent.Statements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression("res"), new CodeMethodInvokeExpression(new CodeVariableReferenceExpression("ServerApplication"), "LoadPersonalizedComponent",
                        new CodeExpression[] { new CodeArgumentReferenceExpression("\"" + sAgencyProductFamilyName + "\""), new CodeArgumentReferenceExpression("oParentObject"), new CodeSnippetExpression("out oEComponent")})));

                    // The cast runs only when the load returned an object, so a failed or empty
                    // load leaves oSpecificComponent null and no cast is tried.
                    CodeConditionStatement oIfLoaded = new CodeConditionStatement(new CodeBinaryOperatorExpression(new CodeArgumentReferenceExpression("oEComponent"), CodeBinaryOperatorType.IdentityInequality,
                        new CodePrimitiveExpression(null)));
                    
                    // Set our specific type
                    System.CodeDom.CodeAssignStatement setSpecificType = new CodeAssignStatement(new CodeArgumentReferenceExpression("oSpecificComponent"), 
                        new CodeCastExpression(new CodeTypeReference(sAgencyProductFamilyName), new CodeArgumentReferenceExpression("oEComponent")));
                    oIfLoaded.TrueStatements.Add(setSpecificType);
                    mGetThisFromParent.Statements.Add(oIfLoaded);

                    // Set the result action if failure
                    CodeConditionStatement oIfResultFailed = new CodeConditionStatement(new CodePropertyReferenceExpression(new CodeVariableReferenceExpression("res"), "HasFailed"));
                    // The caller's oResult is overwritten only when res.HasFailed, so on success
                    // it keeps whatever value the caller passed in.
                    oIfResultFailed.TrueStatements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression("oResult"), new CodeVariableReferenceExpression("res")));
                    mGetThisFromParent.Statements.Add(oIfResultFailed);
                    // The generated method always returns oSpecificComponent, which is null
                    // whenever nothing was loaded. Callers check oResult and the return value for
                    // null.
                    mGetThisFromParent.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression("oSpecificComponent")));

                }
            }
            else
            {
                // NoDataFound signals that no helper was built because the owner is Welririx, and
                // InitCodeDOMObjects passes this value on as its own result.
                result = Result.NoDataFound;
            }
            return result;

        }

    }
}
