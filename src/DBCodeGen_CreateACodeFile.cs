/*
 * Turns one table's metadata into generated C# source through CodeDOM. It reads the table, builds
 * the entity base and derived class declarations, the collection classes and, for Welririx
 * components, their interfaces. It fills them with constructors, fields, properties and methods,
 * sorts members by name, wraps them in region directives and writes two files. Every step shares
 * one Result and is guarded by IsSuccess, so the first failure skips everything after it. Instance
 * fields hold the namespaces, declarations and partly built methods: earlier steps create them and
 * later steps append to them and close them. The generic-address path runs the same pipeline with
 * "Generic" names, without overridden Add/Update/Delete members, and with its own collection
 * builder.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Xml;
using System.Xml.Serialization;

using System.IO;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Reflection;
using System.Windows.Forms;

using Welririx.Core;
using Welririx.Core.Sorting;
using Welririx.Core.Data;

namespace Welririx.MetaData {
    public partial class DBCodeGen {

        /// <summary>
        /// Builds the collection side of a table: a base collection class in the base namespace and
        /// a serializable derived collection class in the main namespace. When the table is a
        /// Welririx component and not a generic address, matching interfaces are added. It also
        /// adds schema accessors and an optional parent-lookup method. The m_oBaseClassCollection
        /// and related fields are replaced on each call, so they always describe the latest table.
        /// </summary>
        private Result
        InitCollectionDOMObjects(
        DBCodeGen.TableType_Generic oOurTable
        , bool isGenericAddress
        ) {
            Result res = Result.Success;

            //-------------------
            //Create Base Collection ClassDeclaration
            m_oBaseClassCollection = new CodeTypeDeclaration();
            if (isGenericAddress) {
                // Both branches take their name from GetBaseCollectionName, so the prefix is what
                // sets the generic-address collection's name apart from the regular build of the
                // same table.
                m_oBaseClassCollection.Name = "Generic" + oOurTable.GetBaseCollectionName();
            }
            else {
                m_oBaseClassCollection.Name = oOurTable.GetBaseCollectionName();
            }
            m_oBaseClassCollection.IsClass = true;
            // The core-level collection is always the first base type; the collection interface is
            // added as a second base type only in the component, non-generic case.
            m_oBaseClassCollection.BaseTypes.Add(oOurTable.GetCoreLevelCollectionName());
            if (oOurTable.IsAWelririxComponent && !isGenericAddress) {
                m_oBaseClassCollection.BaseTypes.Add(oOurTable.GetBaseCollectionInterfaceName());
            }
            m_oBaseClassCollection.TypeAttributes = TypeAttributes.Public | System.Reflection.TypeAttributes.SequentialLayout;
            // Types in m_oBaseCodeNamespace are written to the base file by CommitCodeFiles.
            m_oBaseCodeNamespace.Types.Add(m_oBaseClassCollection);

            //Add Base Collection Interface Class
            if (oOurTable.IsAWelririxComponent && !isGenericAddress) {
                // The interface is created under the same condition that added it as a base type
                // above, so the class never names an interface that was not generated.
                m_oBaseInterfaceCollection = new CodeTypeDeclaration();
                m_oBaseInterfaceCollection.Name = oOurTable.GetBaseCollectionInterfaceName();
                m_oBaseInterfaceCollection.IsInterface = true;
                m_oBaseInterfaceCollection.IsClass = false;
                m_oBaseInterfaceCollection.BaseTypes.Add(oOurTable.GetCoreLevelCollectionInterfaceName());
                m_oBaseInterfaceCollection.TypeAttributes = System.Reflection.TypeAttributes.Public | System.Reflection.TypeAttributes.ClassSemanticsMask | System.Reflection.TypeAttributes.Abstract;
                m_oBaseInterface_Namespace.Types.Add(m_oBaseInterfaceCollection);
            }

            // These three helpers each receive the base collection by ref and add members to it;
            // only the SetDataValue builder is told whether this is the generic-address variant.
            if (res.IsSuccess) { res = CreateSetDefaultValues(oOurTable, ref m_oBaseClassCollection); }

            if (res.IsSuccess) { res = CreateSetDataValueMethod(oOurTable, ref m_oBaseClassCollection, isGenericAddress); }

            if (res.IsSuccess) { res = CreateGetDataValueMethod(oOurTable, ref m_oBaseClassCollection); }

            //------------- Business Object Properties ................
            if (res.IsSuccess) { m_oBaseClassCollection.Members.Add(this.CreateUnderlyingDataStoreProperty(oOurTable)); }

            //-- Create Collection Class ClassDeclaration
            if (res.IsSuccess) {
                // When generic, both the derived name and its base type carry the prefix, so the
                // derived collection inherits from the generic base collection built above and not
                // from the regular one.
                m_oDerivedClassCollection = new CodeTypeDeclaration();
                if (isGenericAddress) {
                    m_oDerivedClassCollection.Name = "Generic" + oOurTable.GetDerivedCollectionName();
                    m_oDerivedClassCollection.BaseTypes.Add("Generic" + oOurTable.GetBaseCollectionName());
                }
                else {
                    m_oDerivedClassCollection.Name = oOurTable.GetDerivedCollectionName();
                    m_oDerivedClassCollection.BaseTypes.Add(oOurTable.GetBaseCollectionName());
                }
                m_oDerivedClassCollection.IsClass = true;
                if (oOurTable.IsAWelririxComponent && !isGenericAddress) {
                    m_oDerivedClassCollection.BaseTypes.Add(oOurTable.GetDerivedCollectionInterfaceName());
                }
                m_oDerivedClassCollection.TypeAttributes = TypeAttributes.Public | System.Reflection.TypeAttributes.SequentialLayout;
                // Only the derived collection gets the Serializable attribute; the base collection
                // declared above has none.
                m_oDerivedClassCollection.CustomAttributes.Add(new CodeAttributeDeclaration("Serializable"));
                // The main namespace is written to the derived file, which CommitCodeFiles
                // produces only when m_bGenerateDerivedClasses is set.
                m_oCodeNamespace.Types.Add(m_oDerivedClassCollection);

                //Add Derived Collection Interface Class
                if (oOurTable.IsAWelririxComponent && !isGenericAddress) {
                    m_oDerivedClassInterfaceCollection = new CodeTypeDeclaration();
                    m_oDerivedClassInterfaceCollection.Name = oOurTable.GetDerivedCollectionInterfaceName();
                    m_oDerivedClassInterfaceCollection.IsInterface = true;
                    m_oDerivedClassInterfaceCollection.IsClass = false;
                    m_oDerivedClassInterfaceCollection.BaseTypes.Add(oOurTable.GetBaseCollectionInterfaceName());
                    m_oDerivedClassInterfaceCollection.TypeAttributes = TypeAttributes.Public | TypeAttributes.SequentialLayout | TypeAttributes.ClassSemanticsMask;
                    // Without a separate derived-interface namespace, the interface is emitted
                    // next to the derived collection in the main namespace.
                    if (m_oDerivedInterface_Namespace != null) {
                        m_oDerivedInterface_Namespace.Types.Add(m_oDerivedClassInterfaceCollection);
                    }
                    else {
                        m_oCodeNamespace.Types.Add(m_oDerivedClassInterfaceCollection);
                    }
                }
            }

            //GetTheSchema
            if (res.IsSuccess) {
                // Protected override on the base collection. Its generated body sets oTable to
                // null and then returns whatever the static GetSchemaTable of the entity base
                // class returns.
                m_mGetTheSchema_Collection = new CodeMemberMethod();
                m_mGetTheSchema_Collection.Name = "GetTheSchemaTable";
                m_mGetTheSchema_Collection.ReturnType = new CodeTypeReference("Result");
                m_mGetTheSchema_Collection.Attributes = (MemberAttributes.Override | MemberAttributes.Family);
                CodeParameterDeclarationExpression dirValue = new CodeParameterDeclarationExpression("SchemaTable", "oTable");
                dirValue.Direction = FieldDirection.Out;
                m_mGetTheSchema_Collection.Parameters.Add(dirValue);
                if (res.IsSuccess) { res = CreateSummaryComments(m_mGetTheSchema_Collection.Comments, "Call the static GetSchemaTable of this class."); }
                if (res.IsSuccess) { res = CreateMetaDataGeneratedComments(m_mGetTheSchema_Collection.Comments); }

                if (res.IsSuccess) {
                    m_mGetTheSchema_Collection.Statements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression("oTable"), new CodePrimitiveExpression(null)));
                    if (isGenericAddress) {
                        // For sCommonID "Order" this emits "return
                        // GenericOrderBase.GetSchemaTable(out oTable);". The non-generic branch
                        // emits "return OrderBase.GetSchemaTable(out oTable);". A
                        // CodeFieldReferenceExpression with a null target prints only the name.
                        m_mGetTheSchema_Collection.Statements.Add(new CodeMethodReturnStatement(new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(new CodeFieldReferenceExpression(null, "Generic" + oOurTable.sCommonID + "Base"), "GetSchemaTable"), new CodeExpression[] { new CodeDirectionExpression(FieldDirection.Out, new CodeVariableReferenceExpression("oTable")) })));
                    }
                    else {
                        m_mGetTheSchema_Collection.Statements.Add(new CodeMethodReturnStatement(new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(new CodeFieldReferenceExpression(null, oOurTable.sCommonID + "Base"), "GetSchemaTable"), new CodeExpression[] { new CodeDirectionExpression(FieldDirection.Out, new CodeVariableReferenceExpression("oTable")) })));
                    }
                    m_oBaseClassCollection.Members.Add(m_mGetTheSchema_Collection);
                }
            }

            //GetSchema
            if (res.IsSuccess) {
                // A public static twin of the override above, so callers can get the schema
                // without a collection instance. It forwards to the same entity base method.
                m_mGetSchema_Collection = new CodeMemberMethod();
                m_mGetSchema_Collection.Name = "GetSchemaTable";
                m_mGetSchema_Collection.ReturnType = new CodeTypeReference("Result");
                CodeParameterDeclarationExpression dirValue = new CodeParameterDeclarationExpression("SchemaTable", "oTable");
                dirValue.Direction = FieldDirection.Out;
                m_mGetSchema_Collection.Parameters.Add(dirValue);
                m_mGetSchema_Collection.Attributes = (MemberAttributes.Static | MemberAttributes.Public);
                if (res.IsSuccess) { res = CreateSummaryComments(m_mGetSchema_Collection.Comments, "Create the Schematable schema object associated with this Business Object's underlying table."); }
                if (res.IsSuccess) { res = CreateMetaDataGeneratedComments(m_mGetSchema_Collection.Comments); }
            }
            // This block shares res with the block that creates the method, so it runs only after
            // that method was just built and commented without error.
            if (res.IsSuccess) {
                if (isGenericAddress) {
                    m_mGetSchema_Collection.Statements.Add(new CodeMethodReturnStatement(new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(new CodeFieldReferenceExpression(null, "Generic" + oOurTable.sCommonID + "Base"), "GetSchemaTable"), new CodeExpression[] { new CodeDirectionExpression(FieldDirection.Out, new CodeVariableReferenceExpression("oTable")) })));
                }
                else {
                    m_mGetSchema_Collection.Statements.Add(new CodeMethodReturnStatement(new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(new CodeFieldReferenceExpression(null, oOurTable.sCommonID + "Base"), "GetSchemaTable"), new CodeExpression[] { new CodeDirectionExpression(FieldDirection.Out, new CodeVariableReferenceExpression("oTable")) })));
                }
                m_oBaseClassCollection.Members.Add(m_mGetSchema_Collection);
            }

            if (res.IsSuccess) {
                // A result that is a success but also flags no data found leaves the method out.
                // That result is still what this method returns.
                CodeMemberMethod GetThisFromParentMethod = null;
                res = CreateGetThisFromParentMethod(oOurTable, true, out GetThisFromParentMethod);
                if (res.IsSuccess && !res.IsNoDataFound) {
                    m_oBaseClassCollection.Members.Add(GetThisFromParentMethod);
                }
            }

            return res;
        }

        /// <summary>
        /// Generates the base and derived files for the table with key iTableKey. With
        /// bDeployableOnly set, a table not marked deployable is skipped and Success is returned
        /// without writing anything. iProdFamilyKey is used only by the overridden
        /// Add/Update/Delete fields.
        /// </summary>
        private Result
        CreateACodeFile(
        bool bDeployableOnly
        , int iTableKey
        , int iProdFamilyKey
        ) {
            Result res = Result.Success;

            DBCodeGen.TableType_Generic oOurTable = null;
            // If the table type cannot be created, every guarded step below is skipped and this
            // failure is returned.
            res = DBCodeGen.TableType_Generic.CreateTableType(m_oProvider, iTableKey, out oOurTable, MetadataCacheService.Current);

            //Verify that this is something that we need to work with 
            if (res.IsSuccess) {
                // This early return happens before any shared field is touched, so nothing from a
                // skipped table is left behind.
                if (bDeployableOnly && !oOurTable.bDeployable) {
                    return res;
                }
            }

            if (res.IsSuccess) {
                // Set before the builders run so they can read the table's name and data-class
                // variable; the table-name field is cleared again near the end.
                m_PrimitiveDataClassVariableName = GetPrimitiveDataClassVariableName(oOurTable);
                m_sRepresentedValueOfTABLENAMEVARIABLE = oOurTable.sTableName;
            }

            //------------ Read in the table info 
            if (res.IsSuccess) { res = LoadTableData(int.Parse(oOurTable.sDBTableKeyValue)); }

            //--------------------------------
            //Build Initial DOM Objects
            //--------------------------------
            //------------- Init the DOM objects ................
            if (res.IsSuccess) { res = InitCodeDOMObjects(oOurTable, false); }


            //------------- Namespaces for .net  ................
            if (res.IsSuccess) { res = AddSystemUsingStatements(ref m_oBaseCodeNamespace); }
            // Each namespace is written to its own file, so both need the system imports.
            if (res.IsSuccess) { res = AddSystemUsingStatements(ref m_oCodeNamespace); }


            //------------- Local code explicit Namespace Imports ---
            if (res.IsSuccess) {
                // The return value is not kept, so this call never changes res.
                CreateLocalImportsBlock(oOurTable);
            }

            //------------- Summary Comments for Classes ................
            if (res.IsSuccess) { res = this.CreateSummaryComments(this.m_oBaseClassDeclaration.Comments, oOurTable.sTableDesc); }
            if (res.IsSuccess) { res = this.CreateSummaryComments(this.m_oClassDeclaration.Comments, oOurTable.sTableDesc); }

            //------------- Class Constructors ................
            if (res.IsSuccess) { res = AddClassConstructor(false, true, oOurTable, m_oBaseClassDeclaration, oOurTable.IsCodeTable); }
            if (res.IsSuccess) { res = AddClassConstructor(true, true, oOurTable, m_oBaseClassDeclaration, oOurTable.IsCodeTable); }
            if (res.IsSuccess) { res = AddClassConstructor(false, false, oOurTable, m_oClassDeclaration, oOurTable.IsCodeTable); }
            if (res.IsSuccess) { res = AddClassConstructor(true, false, oOurTable, m_oClassDeclaration, oOurTable.IsCodeTable); }

            //---------------Overriden Fields and Methods-----------
            if (res.IsSuccess) {

                // The overridden Add, Update and Delete fields and methods go only on the derived
                // class, and only in this non-generic build.
                this.AddOverriddenField(m_oClassDeclaration, "Add", iTableKey, iProdFamilyKey);
                this.AddOverriddenField(m_oClassDeclaration, "Update", iTableKey, iProdFamilyKey);
                this.AddOverriddenField(m_oClassDeclaration, "Delete", iTableKey, iProdFamilyKey);
            }
            if (res.IsSuccess) { res = CreateOverriddenMethod(m_oClassDeclaration, "Add"); }
            if (res.IsSuccess) { res = CreateOverriddenMethod(m_oClassDeclaration, "Update"); }
            if (res.IsSuccess) { res = CreateOverriddenMethod(m_oClassDeclaration, "Delete"); }


            //------------- Class Fields ................
            if (res.IsSuccess) { res = AddClassFields(oOurTable, m_oBaseClassDeclaration); }

            //------------GetSchemaTable Meta Entry
            if (res.IsSuccess) { res = CreateGetSchemaTableEntry(int.Parse(oOurTable.sDBTableKeyValue), oOurTable.sTableName, oOurTable.sProdFamily, oOurTable.sCommonID, oOurTable.sTableType, oOurTable.bHasNullRec); }

            //------------ License property
            if (res.IsSuccess && !oOurTable.IsCodeTable) {
                res = this.AddLicenseProperty(oOurTable.sSystemLicense, m_oBaseClassDeclaration);
            }

            //------------ Common to all Address and Clist classes that need IsEffective_ to determine if an address is valid or not
            if (res.IsSuccess) {
                // The IsEffective method is added to the base class only if the builder left
                // m_mIsEffective non-null.
                res = CreateIsEffectiveMethod(oOurTable);
                if (m_mIsEffective != null) {
                    m_oBaseClassDeclaration.Members.Add(m_mIsEffective);
                }
            }

            //------------- Business Object Properties ................
            if (res.IsSuccess) { m_oBaseClassDeclaration.Members.Add(this.CreateUnderlyingDataStoreProperty(oOurTable)); }
            // Besides one property per column, this closes the CheckAllRequired, GetSchema and
            // GetFKRelationships builders, so it must come after every step that adds statements
            // to them.
            if (res.IsSuccess) { res = AddClassProperties(oOurTable, false); }

            //------------- Properties for collections of member business objects ..............
            if (res.IsSuccess && !oOurTable.IsCodeTable) {
                res = GenerateCollectionProperties(oOurTable);
            }

            //---return nothing because by default this object's member tables doesn't contain subcollections/parent collections
            if (res.IsSuccess) {
                // Gives the generated GetTableNameOfChildCollection a final "return null" for this
                // table.
                m_mGetTableNameOfChildCollection.Statements.Add(new CodeMethodReturnStatement(new CodePrimitiveExpression(null)));
            }

            //------------- Create the Collection Class --------------
            if (res.IsSuccess) { res = CreateCollectionClass(oOurTable); }

            //------------- Class Fields ................
            if (res.IsSuccess) { res = AddCollectionClassFields(oOurTable, m_oBaseClassCollection, false); }

            //---Cleanup---
            if (res.IsSuccess) { FinishMethods(); }

            // Create Base Class Interface
            if (res.IsSuccess && oOurTable.IsAWelririxComponent) {
                // Each of the three interface steps is guarded separately, so a failure in one
                // stops the ones after it.
                res = CreateBaseClassInterface(oOurTable);
            }

            //Create Derived Class Interface
            if (res.IsSuccess && oOurTable.IsAWelririxComponent) {
                res = CreateClassInterface(oOurTable);
            }

            //Create Collection Class Interface
            if (res.IsSuccess && oOurTable.IsAWelririxComponent) {
                res = CreateCollectionClassInterface(oOurTable.sCommonID);
            }

            // This line has no IsSuccess guard, so the table-name field is cleared after a failure
            // as well.
            m_sRepresentedValueOfTABLENAMEVARIABLE = "";

            //-------------------Sort------------------------
            if (res.IsSuccess) {
                // The derived collection is not sorted; only these four declarations are reordered
                // by member name.
                SortTypeDeclarationMembers(m_oBaseClassDeclaration);
                SortTypeDeclarationMembers(m_oBaseClassCollection);
                SortTypeDeclarationMembers(m_oBaseDataClassDeclaration);
                SortTypeDeclarationMembers(m_oClassDeclaration);
            }

            //-------------------Add Region Directives------------------------
            if (res.IsSuccess) {
                // The base-file types and the derived class get their regions in separate calls.
                // The derived collection receives none.
                AddRegionDirectives(
                new CodeTypeDeclarationCollection(new CodeTypeDeclaration[]
                { m_oBaseClassDeclaration, m_oBaseClassCollection, m_oBaseDataClassDeclaration }));

                AddRegionDirectives(
                new CodeTypeDeclarationCollection(new CodeTypeDeclaration[]
                { m_oClassDeclaration }));
            }

            //------------- Output to the file ................
            if (res.IsSuccess) {
                // Uses the default file names built from the product family, the base class name
                // and the common ID.
                res = CommitCodeFiles(oOurTable);
            }

            return res;
        }


        /// <summary>
        /// Builds the "Generic" variant of an address table: same steps as CreateACodeFile, without
        /// the deployable filter and without the overridden Add/Update/Delete members. It uses
        /// generic-aware flags and writes to "Generic"-prefixed file names.
        /// </summary>
        private Result
        CreateGenericAddressCodeFile(
        int iAddressTableKey
        ) {
            Result res = Result.Success;
            TableType_Generic oOurTable = null;
            res = DBCodeGen.TableType_Generic.CreateTableType(m_oProvider, iAddressTableKey, out oOurTable, MetadataCacheService.Current);

            // Unlike CreateACodeFile, there is no deployable check here.
            if (res.IsSuccess) {
                m_PrimitiveDataClassVariableName = GetPrimitiveDataClassVariableName(oOurTable);
                m_sRepresentedValueOfTABLENAMEVARIABLE = oOurTable.sTableName;
            }

            //------------ Read in the table info 
            if (res.IsSuccess) { res = LoadTableData(int.Parse(oOurTable.sDBTableKeyValue)); }

            //--------------------------------
            //Build Initial DOM Objects
            //--------------------------------
            //------------- Init the DOM objects ................
            if (res.IsSuccess) { res = InitCodeDOMObjects(oOurTable, true); }


            //------------- Namespaces for .net  ................
            if (res.IsSuccess) { res = AddSystemUsingStatements(ref m_oBaseCodeNamespace); }
            if (res.IsSuccess) { res = AddSystemUsingStatements(ref m_oCodeNamespace); }

            //------------- Local code explicit Namespace Imports ---
            if (res.IsSuccess) {
                CreateLocalImportsBlock(oOurTable);
            }

            //------------- Summary Comments for Classes ................
            if (res.IsSuccess) { res = this.CreateSummaryComments(this.m_oBaseClassDeclaration.Comments, oOurTable.sTableDesc); }
            if (res.IsSuccess) { res = this.CreateSummaryComments(this.m_oClassDeclaration.Comments, oOurTable.sTableDesc); }

            //------------- Class Constructors ................
            if (res.IsSuccess) { res = AddClassConstructor(false, true, oOurTable, m_oBaseClassDeclaration, oOurTable.IsCodeTable); }
            if (res.IsSuccess) { res = AddClassConstructor(true, true, oOurTable, m_oBaseClassDeclaration, oOurTable.IsCodeTable); }
            if (res.IsSuccess) { res = AddClassConstructor(false, false, oOurTable, m_oClassDeclaration, oOurTable.IsCodeTable); }
            if (res.IsSuccess) { res = AddClassConstructor(true, false, oOurTable, m_oClassDeclaration, oOurTable.IsCodeTable); }

            //------------- Class Fields ................
            if (res.IsSuccess) { res = AddClassFields(oOurTable, m_oBaseClassDeclaration, true); }

            //------------GetSchemaTable Meta Entry
            if (res.IsSuccess) { res = CreateGetSchemaTableEntry(int.Parse(oOurTable.sDBTableKeyValue), oOurTable.sTableName, oOurTable.sProdFamily, oOurTable.sCommonID, oOurTable.sTableType, oOurTable.bHasNullRec); }

            //------------ License property
            if (res.IsSuccess && !oOurTable.IsCodeTable) {
                res = this.AddLicenseProperty(oOurTable.sSystemLicense, m_oBaseClassDeclaration);
            }

            //------------ Common to all Address and Clist classes that need IsEffective_ to determine if an address is valid or not
            if (res.IsSuccess) {
                res = CreateIsEffectiveMethod(oOurTable);
                if (m_mIsEffective != null) {
                    m_oBaseClassDeclaration.Members.Add(m_mIsEffective);
                }
            }

            //------------- Business Object Properties ................
            if (res.IsSuccess) { m_oBaseClassDeclaration.Members.Add(this.CreateUnderlyingDataStoreProperty(oOurTable)); }
            // The true flag is passed on to every per-column property.
            if (res.IsSuccess) { res = AddClassProperties(oOurTable, true); }

            //------------- Properties for collections of member business objects ..............
            if (res.IsSuccess && !oOurTable.IsCodeTable) {
                res = GenerateCollectionProperties(oOurTable);
            }
            //---return nothing because by default this object's member tables doesn't contain subcollections/parent collections
            if (res.IsSuccess) {
                m_mGetTableNameOfChildCollection.Statements.Add(new CodeMethodReturnStatement(new CodePrimitiveExpression(null)));
            }


            //------------- Create the Collection Class --------------
            if (res.IsSuccess) { res = CreateGenericAddressCollectionClass(oOurTable); }

            //------------- Class Fields ................
            if (res.IsSuccess) { res = AddCollectionClassFields(oOurTable, m_oBaseClassCollection, true); }

            //---Cleanup---
            if (res.IsSuccess) { this.FinishMethods(); }

            // Create Base Class Interface
            if (res.IsSuccess && oOurTable.IsAWelririxComponent) {
                res = CreateBaseClassInterface(oOurTable);
            }

            //Create Derived Class Interface
            if (res.IsSuccess && oOurTable.IsAWelririxComponent) {
                res = CreateClassInterface(oOurTable);
            }

            //Create Collection Class Interface
            if (res.IsSuccess && oOurTable.IsAWelririxComponent) {
                res = CreateCollectionClassInterface(oOurTable.sCommonID);
            }

            m_sRepresentedValueOfTABLENAMEVARIABLE = "";

            //-------------------Sort------------------------
            CodeTypeDeclarationCollection oTypes = null;
            if (res.IsSuccess) {
                // oTypes stays null when res has failed, but AddRegionDirectives is guarded by the
                // same check, so it never receives null.
                oTypes = new CodeTypeDeclarationCollection(new CodeTypeDeclaration[]
                { m_oBaseClassDeclaration, m_oBaseClassCollection, m_oBaseDataClassDeclaration });

                SortTypeDeclarationMembers(m_oBaseClassDeclaration);
                SortTypeDeclarationMembers(m_oBaseClassCollection);
                SortTypeDeclarationMembers(m_oBaseDataClassDeclaration);
                // m_oClassDeclaration is sorted here but is not in oTypes, so it gets no region
                // directives in this path.
                SortTypeDeclarationMembers(m_oClassDeclaration);
            }

            //-------------------Add Region Directives------------------------
            if (res.IsSuccess) {
                AddRegionDirectives(oTypes);
            }

            //------------- Output
            if (res.IsSuccess) { res = CommitCodeFiles(oOurTable, GetFileName(oOurTable.sProdFamily, "Generic" + oOurTable.GetBaseClassName()), GetFileName(oOurTable.sProdFamily, "Generic" + oOurTable.sCommonID)); }

            return res;
        }

        /// <summary>
        /// Reorders a declaration's members by Name: it copies them into a list, sorts the list
        /// with SortStable, then clears the collection and refills it. For members "Update", "Add"
        /// and "Delete" the result is Add, Delete, Update.
        /// </summary>
        private void SortTypeDeclarationMembers(CodeTypeDeclaration type) {

            Comparison<CodeTypeMember> compareMemberNamesForOrder = delegate(CodeTypeMember a, CodeTypeMember b) {
                // string.CompareTo compares with the current culture. A member whose Name is null
                // throws when it is the left operand.
                return a.Name.CompareTo(b.Name);
            };

            //Sort
            List<CodeTypeMember> members = new List<CodeTypeMember>(type.Members.OfType<CodeTypeMember>());
            SortStable<CodeTypeMember> sorter = new SortStable<CodeTypeMember>(members);
            sorter.Sort(compareMemberNamesForOrder, true);

            //Resave
            type.Members.Clear();
            // The same member objects are put back, so any directives or comments already attached
            // move with them.
            type.Members.AddRange(members.ToArray());
        }

        /// <summary>
        /// Wraps each kind of member in a named region. It puts a start directive on the first
        /// member of that kind and an end directive on the last, in the current member order. For
        /// that reason it runs after sorting.
        /// </summary>
        private void AddRegionDirectives(CodeTypeDeclarationCollection oTypes) {
            // One end-directive instance is shared by every region of every type in oTypes.
            CodeRegionDirective endOfRegion = new CodeRegionDirective(CodeRegionMode.End, string.Empty);
            foreach (CodeTypeDeclaration type in oTypes) {
                // Cache first and last members of each type
                CodeTypeMember firstMember_Property = null;
                CodeTypeMember lastMember_Property = null;
                CodeTypeMember firstMember_Constructor = null;
                CodeTypeMember lastMember_Constructor = null;
                CodeTypeMember firstMember_Method = null;
                CodeTypeMember lastMember_Method = null;
                CodeTypeMember firstMember_Field = null;
                CodeTypeMember lastMember_Field = null;
                CodeTypeMember firstMember_TypeDeclaration = null;
                CodeTypeMember lastMember_TypeDeclaration = null;

                // CodeConstructor derives from CodeMemberMethod, so the constructor test must come
                // before the method test; otherwise constructors would land in the methods region.
                // Members of any other kind, such as events or snippets, get no region.
                foreach (CodeTypeMember member in type.Members) {
                    if (member is CodeMemberProperty) {
                        // The first member of a kind is recorded once, and the last is overwritten
                        // on each match. With a single member of a kind, that member gets both the
                        // start and the end directive.
                        if (firstMember_Property == null) {
                            firstMember_Property = member;
                        }
                        lastMember_Property = member;
                    }
                    else if (member is CodeConstructor) {
                        if (firstMember_Constructor == null) {
                            firstMember_Constructor = member;
                        }
                        lastMember_Constructor = member;
                    }
                    else if (member is CodeMemberMethod) {
                        if (firstMember_Method == null) {
                            firstMember_Method = member;
                        }
                        lastMember_Method = member;
                    }
                    else if (member is CodeMemberField) {
                        if (firstMember_Field == null) {
                            firstMember_Field = member;
                        }
                        lastMember_Field = member;
                    }
                    else if (member is CodeTypeDeclaration) {
                        if (firstMember_TypeDeclaration == null) {
                            firstMember_TypeDeclaration = member;
                        }
                        lastMember_TypeDeclaration = member;
                    }
                }

                // Add the directives
                if (firstMember_Property != null) {
                    firstMember_Property.StartDirectives.Add(new CodeRegionDirective(CodeRegionMode.Start, RegionProperties));
                }
                if (lastMember_Property != null) {
                    lastMember_Property.EndDirectives.Add(endOfRegion);
                }
                if (firstMember_Constructor != null) {
                    firstMember_Constructor.StartDirectives.Add(new CodeRegionDirective(CodeRegionMode.Start, RegionSetupAndCleanup));
                }
                if (lastMember_Constructor != null) {
                    lastMember_Constructor.EndDirectives.Add(endOfRegion);
                }
                if (firstMember_Method != null) {
                    firstMember_Method.StartDirectives.Add(new CodeRegionDirective(CodeRegionMode.Start, RegionMethods));
                }
                if (lastMember_Method != null) {
                    lastMember_Method.EndDirectives.Add(endOfRegion);
                }
                if (firstMember_Field != null) {
                    firstMember_Field.StartDirectives.Add(new CodeRegionDirective(CodeRegionMode.Start, RegionFields));
                }
                if (lastMember_Field != null) {
                    lastMember_Field.EndDirectives.Add(endOfRegion);
                }
                if (firstMember_TypeDeclaration != null) {
                    firstMember_TypeDeclaration.StartDirectives.Add(new CodeRegionDirective(CodeRegionMode.Start, RegionSubClasses));
                }
                if (lastMember_TypeDeclaration != null) {
                    lastMember_TypeDeclaration.EndDirectives.Add(endOfRegion);
                }
            }
        }

        /// <summary>
        /// Default naming used by CreateACodeFile: base file from the base class name, derived file
        /// from the common ID, both within the product family.
        /// </summary>
        private Result
        CommitCodeFiles(
        TableType_Generic oOurTable
        ) {
            return CommitCodeFiles(oOurTable, GetFileName(oOurTable.sProdFamily, oOurTable.GetBaseClassName())
            , GetFileName(oOurTable.sProdFamily, oOurTable.sCommonID));
        }

        /// <summary>
        /// Writes m_oBaseCodeNamespace to sBaseFileName. It then writes m_oCodeNamespace to
        /// sDerivedFileName, but only if m_bGenerateDerivedClasses is set.
        /// </summary>
        private Result
        CommitCodeFiles(
        TableType_Generic oOurTable
        , string sBaseFileName
        , string sDerivedFileName
        ) {
            Result res = Result.Success;
            FileStream oFileStream = null;
            StreamWriter oStreamWriter = null;

            //------------- Generate our Base Class File (Physical Output)................
            if (res.IsSuccess) {
                try {
                    // FileMode.Create replaces an existing file, so earlier generated output at
                    // this path is overwritten.
                    using (oFileStream = new FileStream(sBaseFileName, FileMode.Create)) {
                        using (oStreamWriter = new System.IO.StreamWriter(oFileStream)) {
                            m_oCodeGenerator.GenerateCodeFromNamespace(m_oBaseCodeNamespace, oStreamWriter, m_oCodeGenOptions);
                        }
                    }
                }
                catch (Exception e) {
                    // Any exception, such as a bad path or denied access, becomes a severe
                    // FileNotFound result carrying the exception. The derived file is then not
                    // attempted.
                    res = new Result((long)ResultMessages.FileNotFound, ResultSeverity.SevereError, e);
                }
            }

            //------------- Generate FullClass Definition ................
            if (res.IsSuccess && m_bGenerateDerivedClasses) {
                try {
                    using (oFileStream = new FileStream(sDerivedFileName, FileMode.Create)) {
                        using (oStreamWriter = new System.IO.StreamWriter(oFileStream)) {
                            m_oCodeGenerator.GenerateCodeFromNamespace(m_oCodeNamespace, oStreamWriter, m_oCodeGenOptions);
                        }
                    }
                }
                catch (Exception e) {
                    res = new Result((long)ResultMessages.FileNotFound, ResultSeverity.SevereError, e);
                }
            }

            return res;
        }

        //------------- Adding all entries for the Collection Class. ................
        private Result
        AddClassProperties(
        TableType_Generic oOurTable
        , bool isGenericAddress
        ) {
            Result res = Result.Success;

            // For each column, we are creating a property and setting / getting from the same
            // Local object
            var groupedCommonIDs = oOurTable.oColumns.GetOrderedListByCommonID();

            // Columns are processed in the order GetOrderedListByCommonID gives. The first failing
            // column stops the loop, and the closing statements below are then not added.
            foreach (DBCodeGen.ColumnType_Generic oColumn in groupedCommonIDs) {

                res = AddClassProperty(oColumn, null, oOurTable, isGenericAddress);
                if (res.HasFailed) { break; }
            }

            // With zero columns the loop does nothing and res stays Success, so the generated
            // methods are still closed.
            if (res.IsSuccess) {
                this.m_mCheckAllRequired.Statements.Add(CodeGenUtiliyMethods.GetStmt_ReturnResult("res"));
            }

            if (res.IsSuccess) {
                // The generated GetSchema caches oTable into m_SchemaTable inside the null-check
                // branch. Afterwards it always copies the cached table back to oTable and returns
                // res.
                m_mGetSchemaNull.TrueStatements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression("m_SchemaTable"), new CodeVariableReferenceExpression("oTable")));
                m_mGetSchema.Statements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression("oTable"), new CodeVariableReferenceExpression("m_SchemaTable")));
                m_mGetSchema.Statements.Add(CodeGenUtiliyMethods.GetStmt_ReturnResult("res"));
            }

            if (res.IsSuccess) {
                m_mGetFKRelationships.Statements.Add(CodeGenUtiliyMethods.GetStmt_ReturnResult("res"));
            }

            return res;
        }

        /// <summary>
        /// Adds five system namespace imports and always returns Success.
        /// </summary>
        private Result
        AddSystemUsingStatements(
        ref CodeNamespace oNamespace
        ) {
            Result res = Result.Success;

            oNamespace.Imports.Add(new CodeNamespaceImport("System"));
            oNamespace.Imports.Add(new CodeNamespaceImport("System.Data"));
            oNamespace.Imports.Add(new CodeNamespaceImport("System.Collections"));
            oNamespace.Imports.Add(new CodeNamespaceImport("System.Xml"));
            oNamespace.Imports.Add(new CodeNamespaceImport("System.Xml.Serialization"));

            return res;
        }
    }
}
