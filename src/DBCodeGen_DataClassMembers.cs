using System;
using System.Collections;
using System.Data.OleDb;
#if DEBUG
#endif
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Text;
using Microsoft.CSharp;
using Welririx.Core;
using Welririx.Core.Attributes;
using System.Linq;


namespace Welririx.MetaData
{
    /// <summary>
    /// This class is the heart of the Metadata to Application Interface Code Generation.  
    /// 
    /// The base objects are all hand code.  This code uses the System.CodeDom object model
    /// to create the business object classes and collections that define our user interface.
    /// 
    /// The business objects use the ComponentData derivative to provide a flexible data 
    /// model at the business logic level.
    /// 
    /// The primary objects provided in the business object layer are:
    /// 1. Components - Provides methods and properties for accessing the data stores in a 
    ///                 generic count of rows manner.
    /// 2. Objects    - Providing strongly typed methods and properties to access the data stores
    /// 3. Collections - Collection classes that guarentee type safety when creating collections
    ///                  of objects.
    /// </summary>
    public partial class DBCodeGen
    {
        #region Private Methods

        /// <summary>
        /// Creates the getcolumnindex method.
        /// 
        /// This is always hand coded.
        /// </summary>
        /// <param name="oOurTable"></param>
        /// <param name="oBaseClassDeclaration"></param>
        /// <returns></returns>
        private Result CreateGetColumnIndexMethod(TableType_Generic oOurTable, ref CodeTypeDeclaration oBaseClassDeclaration)
        {
            Result oResult = Result.Success;
            CodeMemberMethod oGetColumnIndex = new CodeMemberMethod();
            oGetColumnIndex.Attributes = MemberAttributes.Family | MemberAttributes.Override;
            oGetColumnIndex.Name = "GetColumnIndex";
            oGetColumnIndex.ReturnType = new CodeTypeReference(typeof(int));
            oGetColumnIndex.Parameters.Add(new CodeParameterDeclarationExpression(typeof(string), "name"));
            oGetColumnIndex.Statements.Add(new CodeVariableDeclarationStatement(typeof(int), "ordinal", new CodeSnippetExpression("-1")));

            StringBuilder oSwitch = new StringBuilder();
            oSwitch.Append("switch ( " + "name.ToUpper()" + " ) " + Environment.NewLine);
            oSwitch.Append(AddTabs(4) + "{" + Environment.NewLine);

            int iColumnCounter = 0;
            if (oOurTable.oColumns != null)
            {
                IOrderedEnumerable<ColumnType_Generic> theList = oOurTable.oColumns.GetOrderedListByName();

                foreach (ColumnType_Generic oOurColumn in theList)
                {
                    string sTemp = GetColumnType(oOurColumn);

                    oSwitch.Append(AddTabs(5) + "case \"");
                    oSwitch.Append(oOurColumn.sName.ToUpper());
                    oSwitch.Append("\": ");
                    oSwitch.Append(Environment.NewLine);
                    oSwitch.Append(AddTabs(6) + "ordinal" + " = " + iColumnCounter.ToString() + ";" + Environment.NewLine);
                    oSwitch.Append(AddTabs(6) + "break;" + Environment.NewLine);
                    iColumnCounter++;

                    if (oOurColumn.bIsASearchColumn)
                    {
                        oSwitch.Append(AddTabs(5) + "case \"");
                        oSwitch.Append(oOurColumn.sName.ToUpper()+"_SEARCH");
                        oSwitch.Append("\": ");
                        oSwitch.Append(Environment.NewLine);
                        oSwitch.Append(AddTabs(6) + "ordinal" + " = " + iColumnCounter.ToString() + ";" + Environment.NewLine);
                        oSwitch.Append(AddTabs(6) + "break;" + Environment.NewLine);
                        iColumnCounter++;
                    }

                }
            }

            if (iColumnCounter > 0)
            {
                oSwitch.Append(AddTabs(4) + "}" + Environment.NewLine);
            }
            else
            {
                oSwitch = new StringBuilder();
            }
            oSwitch.Append(AddTabs(4) + "return ordinal");

            oGetColumnIndex.Statements.Add(new CodeSnippetExpression(oSwitch.ToString()));

            oBaseClassDeclaration.Members.Add(oGetColumnIndex);

            return oResult;
        }

        /// <summary>
        /// Created an isdirty methwood for the object.
        /// 
        /// Always hand coded.
        /// </summary>
        /// <param name="oOurTable"></param>
        /// <param name="oBaseClassDeclaration"></param>
        /// <param name="usePropertyParameter"></param>
        /// <returns></returns>
        private Result CreateIsDirtyMethod(TableType_Generic oOurTable, ref CodeTypeDeclaration oBaseClassDeclaration, bool usePropertyParameter)
        {
            Result oResult = Result.Success;
            CodeMemberMethod oIsDirtyMethod = new CodeMemberMethod();

            oIsDirtyMethod.Attributes = MemberAttributes.Public | MemberAttributes.Override;
            oIsDirtyMethod.Name = "IsDirty";
            oIsDirtyMethod.ReturnType = new CodeTypeReference(typeof(bool));
            if (usePropertyParameter)
            {
                oResult = CreateSummaryComments(oIsDirtyMethod.Comments, "Returns true if the specified property has been modified.  False if it has not.");
                if (oResult.IsSuccess)
                {
                    //Add a property parameter
                    oIsDirtyMethod.Parameters.Add(new CodeParameterDeclarationExpression(typeof(string), "name"));
                    oIsDirtyMethod.Statements.Add(
                        new CodeMethodReturnStatement(
                            new CodeMethodInvokeExpression(
                                new CodeFieldReferenceExpression(
                                    new CodeThisReferenceExpression(), m_PrimitiveDataClassVariableName), "IsDirty",
                                    new CodeVariableReferenceExpression("name"))));
                }

            }
            else
            {
                oResult = CreateSummaryComments(oIsDirtyMethod.Comments, "Returns true if the object has been modified.  False if it has not.");
                if (oResult.IsSuccess)
                {
                    oIsDirtyMethod.Statements.Add(
                        new CodeMethodReturnStatement(
                            new CodeMethodInvokeExpression(
                                new CodeFieldReferenceExpression(
                                    new CodeThisReferenceExpression(), m_PrimitiveDataClassVariableName), "IsDirty")));
                }
            }
            oBaseClassDeclaration.Members.Add(oIsDirtyMethod);

            return oResult;
        }

        /// <summary>
        /// Creates the UnderlyingDataStore property.
        /// 
        /// The result allows us to access the value back through the inheritance chain.
        /// </summary>
        /// <param name="oOurTable"></param>
        /// <returns></returns>
        private CodeMemberProperty CreateUnderlyingDataStoreProperty(TableType_Generic oOurTable)
        {
            Result oResult = Result.Success;
            CodeMemberProperty oUnderlyingDataStoreProperty = new CodeMemberProperty();
            oUnderlyingDataStoreProperty.Attributes = MemberAttributes.Public | MemberAttributes.Override;
            oUnderlyingDataStoreProperty.CustomAttributes.Add(new CodeAttributeDeclaration(new CodeTypeReference(typeof(Welririx.Core.Attributes.ClientVisibility)), new CodeAttributeArgument(new CodePropertyReferenceExpression(new CodeTypeReferenceExpression(typeof(Welririx.Core.Attributes.ClientVisibility.VisibilityLevel)), "WebServiceIgnore"))));
            oUnderlyingDataStoreProperty.Name = "UnderlyingDataStore";
            oUnderlyingDataStoreProperty.Type = new CodeTypeReference("ComponentData");
            oResult = CreateSummaryComments(oUnderlyingDataStoreProperty.Comments, "Returns the underlying ComponentData object for this component.");
            oUnderlyingDataStoreProperty.GetStatements.Add(new CodeMethodReturnStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression() , m_PrimitiveDataClassVariableName)));
            return oUnderlyingDataStoreProperty;
        }

        /// <summary>
        /// Creates the isnull method.
        /// 
        /// This is always hand coded
        /// </summary>
        /// <param name="oOurTable"></param>
        /// <param name="oBaseClassDeclaration"></param>
        /// <param name="usePropertyParameter"></param>
        /// <returns></returns>
        private Result CreateIsNullMethod(TableType_Generic oOurTable, ref CodeTypeDeclaration oBaseClassDeclaration, bool usePropertyParameter)
        {
            Result oResult = Result.Success;
            CodeMemberMethod oIsNullMethod = new CodeMemberMethod();

            oIsNullMethod.Attributes = MemberAttributes.Public | MemberAttributes.Override;
            oIsNullMethod.Name = "IsNull";
            oIsNullMethod.ReturnType = new CodeTypeReference(typeof(bool));
            if (usePropertyParameter)
            {
                oResult = CreateSummaryComments(oIsNullMethod.Comments, "Returns true if the specified property has been modified.  False if it has not.");
                if (oResult.IsSuccess)
                {
                    //Add a property parameter
                    oIsNullMethod.Parameters.Add(new CodeParameterDeclarationExpression(typeof(string), "name"));
                    oIsNullMethod.Statements.Add(
                        new CodeMethodReturnStatement(
                            new CodeMethodInvokeExpression(
                                new CodeFieldReferenceExpression(
                                    new CodeThisReferenceExpression(), m_PrimitiveDataClassVariableName), "IsNull",
                                    new CodeVariableReferenceExpression("name"))));
                }

            }
            else
            {
                oResult = CreateSummaryComments(oIsNullMethod.Comments, "Returns true if the object has been modified.  False if it has not.");
                if (oResult.IsSuccess)
                {
                    oIsNullMethod.Statements.Add(
                        new CodeMethodReturnStatement(
                            new CodeMethodInvokeExpression(
                                new CodeFieldReferenceExpression(
                                    new CodeThisReferenceExpression(), m_PrimitiveDataClassVariableName), "IsNull")));
                }
            }
            oBaseClassDeclaration.Members.Add(oIsNullMethod);

            return oResult;
        }

        /// <summary>
        /// Created an if statement block that will determine if the value being set
        /// is [null], and then handle it appropriatley.
        /// 
        /// This is always hand coded
        /// </summary>
        /// <param name="oOurColumn"></param>
        /// <param name="oFinalValue"></param>
        /// <param name="oNullValue"></param>
        /// <param name="bAddNullStatements"></param>
        /// <returns></returns>
        private CodeConditionStatement CreateIsEmptyValueStatement(ColumnType_Generic oOurColumn, 
                                                                    CodeExpression oFinalValue, 
                                                                    CodeExpression oNullValue, 
                                                                    bool bAddNullStatements)
        {
            CodeConditionStatement oIfEmptyValue = new CodeConditionStatement();
            oIfEmptyValue.Condition = new CodeMethodInvokeExpression(new CodeTypeReferenceExpression("Component"), "IsEmptyValue",new CodePropertySetValueReferenceExpression());

            if (bAddNullStatements)
            {
                oIfEmptyValue.TrueStatements.Add(
                            new CodeMethodInvokeExpression(
                                        new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), m_PrimitiveDataClassVariableName),
                                        "SetNull",
                                        new CodePrimitiveExpression(GetPrimitiveDataClassVariableName(oOurColumn)))
                            );
                oIfEmptyValue.FalseStatements.Add(
                            new CodeMethodInvokeExpression(
                                        new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), m_PrimitiveDataClassVariableName),
                                        "SetNotNull",
                                        new CodePrimitiveExpression(GetPrimitiveDataClassVariableName(oOurColumn)))
                            );
            }

            if (ReferenceEquals(oNullValue, null)) oNullValue = new CodeVariableReferenceExpression(GetStaticNullConstant(GetColumnType(oOurColumn)));
            if (!ReferenceEquals(oNullValue, null))
            {
                oIfEmptyValue.TrueStatements.Add(
                            CreateSetDataValueMethod(oOurColumn, oNullValue)
                            );
            }


            if (!ReferenceEquals(oFinalValue, null))
            {
                oIfEmptyValue.FalseStatements.Add(
                            CreateSetDataValueMethod(oOurColumn, oFinalValue)
                            );
            }
            return oIfEmptyValue;
        }

        /// <summary>
        /// A setclean method is always created for both core and new objects.
        /// 
        /// This is always hand coded
        /// </summary>
        /// <param name="oOurTable"></param>
        /// <param name="oBaseClassDeclaration"></param>
        /// <param name="usePropertyParameter"></param>
        /// <returns></returns>
        private Result CreateSetCleanMethod(TableType_Generic oOurTable, ref CodeTypeDeclaration oBaseClassDeclaration, bool usePropertyParameter)
        {
            Result oResult = Result.Success;
            CodeMemberMethod oSetCleanMethod = new CodeMemberMethod();

            oSetCleanMethod.Attributes = MemberAttributes.Public | MemberAttributes.Override;
            oSetCleanMethod.Name = "SetClean";
            if (usePropertyParameter)
            {
                oResult = CreateSummaryComments(oSetCleanMethod.Comments, "Sets the specified property clean."); 
                if (oResult.IsSuccess)
                {
                    //Add a property parameter
                    oSetCleanMethod.Parameters.Add(new CodeParameterDeclarationExpression(typeof(string), "name"));
                    oSetCleanMethod.Statements.Add(new CodeMethodInvokeExpression(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), m_PrimitiveDataClassVariableName), "SetClean", new CodeVariableReferenceExpression("name")));
                }
            }
            else
            {
                oResult = CreateSummaryComments(oSetCleanMethod.Comments, "Sets the object clean.");
                if (oResult.IsSuccess)
                {
                    oSetCleanMethod.Statements.Add(new CodeMethodInvokeExpression(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), m_PrimitiveDataClassVariableName), "SetClean"));
                }
            }
            oBaseClassDeclaration.Members.Add(oSetCleanMethod);

            return oResult;
        }

        /// <summary>
        /// Create the getdatavalue method.
        /// 
        /// This is always hand coded.
        /// </summary>
        /// <param name="oOurTable"></param>
        /// <param name="oBaseClassDeclaration"></param>
        /// <returns></returns>
        private Result CreateGetDataValueMethod(TableType_Generic oOurTable, ref CodeTypeDeclaration oBaseClassDeclaration)
        {
            Result oResult = Result.Success;
            CodeMemberMethod oGetDataValue = new CodeMemberMethod();
            oGetDataValue.Attributes = MemberAttributes.Public | MemberAttributes.Override;
            oGetDataValue.Name = "GetDataValue";
            oGetDataValue.ReturnType = new CodeTypeReference(typeof(object));
            oGetDataValue.Parameters.Add(new CodeParameterDeclarationExpression(typeof(string), "name"));

            oResult = CreateSummaryComments(oGetDataValue.Comments, "Gets the value of the column in the underlying data store.");
            if (oResult.IsSuccess)
            {
                oGetDataValue.Statements.Add(new CodeVariableDeclarationStatement(new CodeTypeReference(typeof(object)), "value", new CodePrimitiveExpression(null)));

                StringBuilder oSwitch = new StringBuilder();
                oSwitch.Append("switch ( " + "name.ToUpper()" + " ) " + Environment.NewLine);
                oSwitch.Append(AddTabs(3) + "{" + Environment.NewLine);

                int iColumnCounter = 0;
                if (oOurTable.oColumns != null)
                {
                    IOrderedEnumerable<ColumnType_Generic> theList = oOurTable.oColumns.GetOrderedListByName();

                    foreach (ColumnType_Generic oOurColumn in theList)
                    {
                        if (oOurColumn.bAlsoBelongsToCollectionClass || !oBaseClassDeclaration.Name.EndsWith("CollectionBase"))
                        {
                            string sTemp = GetColumnType(oOurColumn);
                            oSwitch.Append(AddTabs(4) + "case \"");
                            oSwitch.Append(oOurColumn.sName.ToUpper());
                            oSwitch.Append("\": " + Environment.NewLine);
                            if (!oOurColumn.bIsAKey)
                            {
                                oSwitch.Append(AddTabs(5) + "if( base.CanAutoLoad( name ) )" + Environment.NewLine);
                                oSwitch.Append(AddTabs(5) + "{" + Environment.NewLine);
                                oSwitch.Append(AddTabs(6) + "base.LoadByKey();" + Environment.NewLine);
                                oSwitch.Append(AddTabs(5) + "}" + Environment.NewLine);
                            }
                            oSwitch.Append(AddTabs(5) + "value" + " = " + GetPrimitiveDataClassVariableName(oOurTable) + "." + GetPrimitiveDataClassVariableName(oOurColumn) + ";" + Environment.NewLine);
                            oSwitch.Append(AddTabs(5) + "break;" + Environment.NewLine);

                            if (oOurColumn.bIsASearchColumn)
                            {
                                oSwitch.Append(AddTabs(4) + "case \"");
                                oSwitch.Append(oOurColumn.sName.ToUpper() + "_SEARCH");
                                oSwitch.Append("\": " + Environment.NewLine);
                                oSwitch.Append(AddTabs(5) + "value" + " = " + GetPrimitiveDataClassVariableName(oOurTable) + "." + GetPrimitiveDataClassVariableName(oOurColumn) + "_SEARCH;" + Environment.NewLine);
                                oSwitch.Append(AddTabs(5) + "break;" + Environment.NewLine);
                                iColumnCounter++;
                            }

                            iColumnCounter++;
                        }
                    }
                }

                if (iColumnCounter > 0)
                {
                    oSwitch.Append(AddTabs(4) + "default:" + Environment.NewLine);
                    oSwitch.Append(AddTabs(5) + "value = base.GetDataValue( name );" + Environment.NewLine);
                    oSwitch.Append(AddTabs(5) + "break;" + Environment.NewLine);
                    oSwitch.Append(AddTabs(3) + "}" + Environment.NewLine);
                }
                else
                {
                    oSwitch = new StringBuilder();
                    oSwitch.Append("value = base.GetDataValue( name );" + Environment.NewLine);
                }
                oSwitch.Append(AddTabs(3) + "return value");

                oGetDataValue.Statements.Add(new CodeSnippetExpression(oSwitch.ToString()));

                oBaseClassDeclaration.Members.Add(oGetDataValue);
            }

            return oResult;
        }

        /// <summary>
        /// Gets the value of the specified property.
        /// </summary>
        /// <param name="oOurTable"></param>
        /// <param name="oBaseClassDeclaration"></param>
        /// <returns></returns>
        private Result CreateGetPropertyMethod(TableType_Generic oOurTable, ref CodeTypeDeclaration oBaseClassDeclaration)
        {
            Result oResult = Result.Success;
            CodeMemberMethod oGetPropertyValue = new CodeMemberMethod();
            oGetPropertyValue.Attributes = MemberAttributes.Public | MemberAttributes.Override;
            oGetPropertyValue.Name = "GetPropertyValue";
            oGetPropertyValue.ReturnType = new CodeTypeReference(typeof(object));
            oGetPropertyValue.Parameters.Add(new CodeParameterDeclarationExpression(typeof(string), "name"));

            oResult = CreateSummaryComments(oGetPropertyValue.Comments, "Gets the value of the specified property.");
            if (oResult.IsSuccess)
            {
                oGetPropertyValue.Statements.Add(new CodeVariableDeclarationStatement(new CodeTypeReference(typeof(object)), "value", new CodePrimitiveExpression(null)));

                StringBuilder oSwitch = new StringBuilder();
                oSwitch.Append("switch ( " + "name.ToUpper()" + " ) " + Environment.NewLine);
                oSwitch.Append(AddTabs(3) + "{" + Environment.NewLine);

                if (oOurTable.oColumns != null)
                {
                    IDictionaryEnumerator oEnumerator = oOurTable.oColumns.GetEnumerator();
                    while (oResult.IsSuccess && oEnumerator.MoveNext())
                    {
                        ColumnType_Generic oOurColumn = (ColumnType_Generic)oEnumerator.Value;
                        
                        // Create a new ForeignKeyInfo object so we can tell if this is a foreign key or not

                        ForeignKeyInfo oFKInfo = new ForeignKeyInfo();
                        oResult = oFKInfo.Init(oOurColumn.oColumnsTable.m_oConstraintInfo, oOurColumn.iKey);
                        if (ReferenceEquals(oResult, Result.NoDataFound))
                        {
                            oFKInfo = null;
                            oResult = Result.Success;
                        }

                        if (oOurColumn.bAlsoBelongsToCollectionClass || !oBaseClassDeclaration.Name.EndsWith("CollectionBase"))
                        {
                            string sTemp = GetColumnType(oOurColumn);

                            // Now that we have both the columns and the keys, we can create property accessors for collection objects
                            // but only if this IS NOT a collections object.

                            if (!oBaseClassDeclaration.Name.EndsWith("CollectionBase"))
                            {
                                //Case where a the reference key is done seperatley from the base key
                                if (oResult.IsSuccess && !oOurColumn.oColumnsTable.IsLinkTable && oOurColumn.sPrimaryKeyPostion > 0 &&
                                    !ReferenceEquals(oFKInfo, null) && !oOurColumn.oColumnsTable.ColumnIsHandledByCore(oOurColumn.sName))
                                {
                                    oSwitch.Append(AddTabs(4) + "case \"");
                                    oSwitch.Append(oOurColumn.sCommonID.ToUpper() + "_REFERENCE");
                                    oSwitch.Append("\": " + Environment.NewLine);
                                    oSwitch.Append(AddTabs(6) + "value" + " = " + "this." + oOurColumn.sCommonID + "_Reference;" + Environment.NewLine);
                                    oSwitch.Append(AddTabs(5) + "break;" + Environment.NewLine);
                                }
                            }

                            // Handle the property name for the column itself

                            oSwitch.Append(AddTabs(4) + "case \"");
                            oSwitch.Append(oOurColumn.sCommonID.ToUpper());
                            oSwitch.Append("\": " + Environment.NewLine);
                            oSwitch.Append(AddTabs(6) + "value" + " = " + "this." + oOurColumn.sCommonID + ";" + Environment.NewLine);
                            oSwitch.Append(AddTabs(5) + "break;" + Environment.NewLine);
                        }
                    }
                }
                oSwitch.Append(AddTabs(3) + "}" + Environment.NewLine);
                oSwitch.Append(AddTabs(3) + "return value");

                oGetPropertyValue.Statements.Add(new CodeSnippetExpression(oSwitch.ToString()));

                oBaseClassDeclaration.Members.Add(oGetPropertyValue);
            }

            return oResult;
        }

        /// <summary>
        /// Returns a set of number of tabs.  This is done to make the code
        /// that has been generated more "readable".
        /// </summary>
        /// <param name="iNumberOfTabs"></param>
        /// <returns></returns>
        private string AddTabs(int iNumberOfTabs)
        {
            StringBuilder oBuf = new StringBuilder(iNumberOfTabs);
            for (int iTabCount = 1; iTabCount <= iNumberOfTabs; iTabCount++)
            {
                oBuf.Append("\t");
            }
            return oBuf.ToString();
        }

        /// <summary>
        /// This is an important function that sets default values for the COMPONENT and COLLECTION
        /// classes.  This is required.
        /// </summary>
        /// <param name="oOurTable"></param>
        /// <param name="oBaseClassDeclaration"></param>
        /// <returns></returns>
        private Result CreateSetDefaultValues(TableType_Generic oOurTable, ref CodeTypeDeclaration oBaseClassDeclaration)
        {
            Result oResult = Result.Success;
            CodeMemberMethod oSetDefaultValues;
            oSetDefaultValues = new CodeMemberMethod();
            oSetDefaultValues.Name = "SetDefaultValues";
            oSetDefaultValues.Attributes = MemberAttributes.Public | MemberAttributes.Override;

            if (oOurTable.oColumns != null)
            {
                IOrderedEnumerable<ColumnType_Generic> theList = oOurTable.oColumns.GetOrderedListByName();

                foreach (ColumnType_Generic oOurColumn in theList)
                {
                    string sTemp;
                    CodeAssignStatement oStatement;
                    CodeExpression oRight = null;
                    ForeignKeyInfo oFKInfo = null;
                
                    sTemp = GetColumnType(oOurColumn);
                    oFKInfo = new ForeignKeyInfo();
                    oResult = oFKInfo.Init(oOurColumn.oColumnsTable.m_oConstraintInfo, oOurColumn.iKey);
                    if (ReferenceEquals(oResult, Result.NoDataFound))
                    {
                        oFKInfo = null;
                    }

                    oStatement = new CodeAssignStatement();
                    oStatement.Left = new CodeFieldReferenceExpression(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), GetPrimitiveDataClassVariableName(oOurTable)), GetPrimitiveDataClassVariableName(oOurColumn));
                    oRight = new CodeVariableReferenceExpression(GetStaticNullConstant(sTemp));
                    oStatement.Right = oRight;
                    oSetDefaultValues.Statements.Add(oStatement);
                }
                oSetDefaultValues.Statements.Add(new CodeMethodInvokeExpression(new CodeBaseReferenceExpression(), "SetDefaultValues", new CodeSnippetExpression(null)));
            }
            oResult = CreateSummaryComments(oSetDefaultValues.Comments, "Sets all data values back to their original state.");
            if (oResult.IsSuccess)
            {
                oBaseClassDeclaration.Members.Add(oSetDefaultValues);
            }
            return oResult;
        }

        /// <summary>
        /// Creates the backing field for the object.
        /// </summary>
        /// <param name="oOurTable"></param>
        /// <param name="oCodeTypeDec_Class"></param>
        /// <returns></returns>
        private Result AddClassFields(TableType_Generic oOurTable, CodeTypeDeclaration oCodeTypeDec_Class)
        {
            return AddClassFields(oOurTable, oCodeTypeDec_Class, false);
        }

        /// <summary>
        /// Adds the class fields 
        /// </summary>
        /// <param name="oOurTable"></param>
        /// <param name="oCodeTypeDec_Class"></param>
        /// <param name="isGenericAddress"></param>
        /// <returns></returns>
        private Result AddClassFields(TableType_Generic oOurTable, CodeTypeDeclaration oCodeTypeDec_Class, bool isGenericAddress)
        {
            Result oResult = Result.Success;

            string ClassName = isGenericAddress ? "Generic" + GetPrimitiveDataClassName(oOurTable) : GetPrimitiveDataClassName(oOurTable);
            CodeMemberField oCodeMemberField = new CodeMemberField(ClassName, m_PrimitiveDataClassVariableName);
            oCodeMemberField.InitExpression = new CodeObjectCreateExpression(ClassName);
            oCodeTypeDec_Class.Members.Add(oCodeMemberField);

            oCodeMemberField = new CodeMemberField(typeof(object), "m_SchemaTableSync");
            oCodeMemberField.Attributes = MemberAttributes.Private | MemberAttributes.Static;
            oCodeMemberField.InitExpression = new CodeObjectCreateExpression(new CodeTypeReference(typeof(object)));
            oCodeTypeDec_Class.Members.Add(oCodeMemberField);

            return oResult;
        }

        /// <summary>
        /// Adds the collection class fields 
        /// </summary>
        /// <param name="oOurTable"></param>
        /// <param name="oCodeTypeDec_Class"></param>
        /// <param name="isGenericAddress"></param>
        /// <returns></returns>
        private Result AddCollectionClassFields(TableType_Generic oOurTable, CodeTypeDeclaration oCodeTypeDec_Class, bool isGenericAddress)
        {
            Result oResult = Result.Success;

            string ClassName = isGenericAddress ? "Generic" + oOurTable.GetBaseClassName() + "." + "Generic" + GetPrimitiveDataClassName(oOurTable) : oOurTable.GetBaseClassName() + '.' + GetPrimitiveDataClassName(oOurTable);

            CodeMemberField oCodeMemberField = new CodeMemberField(ClassName, m_PrimitiveDataClassVariableName);
            oCodeMemberField.InitExpression = new CodeObjectCreateExpression(ClassName);
            oCodeTypeDec_Class.Members.Add(oCodeMemberField);

            return oResult;
        }
        
        /// <summary>
        /// Continues building the class on disk - not using any database CALLs - just metadata.
        /// 
        /// This is the heart of the entire MAJOR component creation.
        /// </summary>
        /// <param name="oOurTable"></param>
        /// <param name="oCodeTypeDeclaration"></param>
        /// <param name="bIncludeCoreColumns"></param>
        /// <returns></returns>
        private Result AddClassDataFields(TableType_Generic oOurTable, ref CodeTypeDeclaration oCodeTypeDeclaration, bool bIncludeCoreColumns)
        {
            Result oResult = Result.Success;

            CodeMemberField oMemberField = null;
            string sTemp = null;

            if (oOurTable.oColumns != null)
            {
                IDictionaryEnumerator oEnumerator = oOurTable.oColumns.GetEnumerator();
                while (oEnumerator.MoveNext())
                {
                    ColumnType_Generic oOurColumn = (ColumnType_Generic)oEnumerator.Value;
                    bool isColumnHandledByCore = oOurTable.htColumnHandledByCore.Contains(oOurColumn.sName);

                    if (bIncludeCoreColumns || !isColumnHandledByCore)
                    {
                        sTemp = GetColumnType(oOurColumn);
                        oMemberField = new CodeMemberField(sTemp, GetPrimitiveDataClassVariableName(oOurColumn));
                        oMemberField.Attributes = MemberAttributes.Public | MemberAttributes.Final;
                        oCodeTypeDeclaration.Members.Add(oMemberField);
                    }
                    
                    // Add search columns - they are always added.
                    if (oOurColumn.bIsASearchColumn)
                    {
                        oMemberField = new CodeMemberField(GetColumnType(oOurColumn), GetPrimitiveDataClassVariableName(oOurColumn) + "_SEARCH");
                        oMemberField.Attributes = MemberAttributes.Public | MemberAttributes.Final;
                        oCodeTypeDeclaration.Members.Add(oMemberField);
                    }
                }
            }
            
            return oResult;
        }

        /// <summary>
        /// Setup data to be a common format that we can manipulate.
        /// DOES NOT HAVE ANY CODE GENERATION IN IT.
        /// </summary>
        /// <param name="oOurColumn"></param>
        /// <returns></returns>
        private string GetColumnType(ColumnType_Generic oOurColumn)
        {
            Result oResult = Result.Success;
            System.Type oCSType;
            oResult = GetSystemType(DBCodeGenUtils.ConvertSQLType(oOurColumn.sSQLType), out oCSType);
            return oCSType.ToString();
        }

        #endregion
    }
}
