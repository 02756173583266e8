/*
 * Builds CodeDom declarations for a table's generated collection classes, the interfaces extracted
 * from its generated classes, and the small expressions and names those builders share.
 * CreateCollectionClass and CreateGenericAddressCollectionClass follow the same pipeline.
 * InitCollectionDOMObjects runs first, then summary comments, four constructors, an optional
 * SystemLicense property, a ChildMoniker property, one property per collection column, and finally
 * CreateCollectionSetMethods. Each of these steps writes into declarations held in shared fields
 * such as m_oBaseClassCollection, m_oDerivedClassCollection and m_oBaseInterfaceCollection. Every
 * step runs only while the Result still reports success, so the first failure ends the chain and
 * is what gets returned.
 */
using Welririx.Core;
using Welririx.Core.Data;
using Welririx;
using Microsoft.CSharp;
using System;
using System.Data;
using System.Reflection;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Welririx.MetaData
{
    public partial class DBCodeGen
    {
        /// <summary>
        /// Because the Obsolete attribute passes true, any call to this method is a compile error.
        /// It marks regions by adding placeholder members whose names are region directive text:
        /// two are inserted at the front of the base class declaration and three are appended at
        /// its end. The opening "#region Setup &amp; Cleanup" text becomes a comment on the first
        /// constructor. The base collection class, and for components the base interface
        /// collection, get a similar set.
        /// </summary>
        [Obsolete("This is no longer the recommended method for creating regions.  You must use the CodeRegionDirective class",true)]
        private Result AddFinalRegions(DBCodeGen.TableType_Generic oOurTable)
        {
            Result oRes = Result.Success;
            int iLocation = 0;
            string sTypeString = null;
            System.CodeDom.CodeMemberProperty oProperty = new System.CodeDom.CodeMemberProperty();

            //insert regions to delineate areas like summary comments and property members and methods
            oProperty.Name = "#endregion Setup & Cleanup";
            // Inserting at 0 and then at 1 puts "#endregion Setup & Cleanup" first and "#region
            // Properties" second, ahead of every existing member. For example, members [ctor,
            // Name] become [#endregion…, #region Properties, ctor, Name], and the Add calls below
            // then append the three closing markers after Name.
            m_oBaseClassDeclaration.Members.Insert(0, oProperty);
            oProperty = new System.CodeDom.CodeMemberProperty();
            oProperty.Name = "#region Properties";
            m_oBaseClassDeclaration.Members.Insert(1, oProperty);
            oProperty = new System.CodeDom.CodeMemberProperty();
            oProperty.Name = "#endregion Collection Properties";
            m_oBaseClassDeclaration.Members.Add(oProperty);
            oProperty = new System.CodeDom.CodeMemberProperty();
            oProperty.Name = "#region Methods";
            m_oBaseClassDeclaration.Members.Add(oProperty);
            // The last marker is a CodeMemberMethod while the earlier ones are properties, so it
            // is the only placeholder of a different member kind.
            CodeMemberMethod oMethod = new CodeMemberMethod();
            oMethod.Name = "#endregion Methods";
            m_oBaseClassDeclaration.Members.Add(oMethod);

            // Finds the first member whose runtime type name is CodeConstructor. If there is none,
            // iLocation stays 0 and the opening region text is attached to the "#endregion Setup &
            // Cleanup" placeholder inserted at index 0. The member list is never empty here,
            // because five placeholders were just added.
            iLocation = 0;
            for (int i = 0; i < m_oBaseClassDeclaration.Members.Count; i++)
            {
                sTypeString = m_oBaseClassDeclaration.Members[i].GetType().Name;
                if (sTypeString.CompareTo("CodeConstructor") == 0)
                {
                    iLocation = i;
                    break;
                }
            }
            // Inserting at comment index 0 puts the region text ahead of any summary comments
            // already attached to that constructor.
            m_oBaseClassDeclaration.Members[iLocation].Comments.Insert(0, new CodeCommentStatement("#region Setup & Cleanup", false));

            // The collection declarations get the same treatment only when the base collection
            // exists. The interface collection is touched only for components and receives just a
            // Properties region pair, with no Setup & Cleanup markers.
            if (m_oBaseClassCollection != null)
            {
                oProperty = new System.CodeDom.CodeMemberProperty();
                oProperty.Name = "#endregion Setup & Cleanup";
                m_oBaseClassCollection.Members.Insert(0, oProperty);
                oProperty = new System.CodeDom.CodeMemberProperty();
                oProperty.Name = "#region Properties";
                m_oBaseClassCollection.Members.Insert(1, oProperty);
                oProperty = new System.CodeDom.CodeMemberProperty();
                oProperty.Name = "#endregion Properties";
                m_oBaseClassCollection.Members.Add(oProperty);
                if (oOurTable.IsAWelririxComponent)
                {
                    oProperty = new System.CodeDom.CodeMemberProperty();
                    oProperty.Name = "#region Properties";
                    m_oBaseInterfaceCollection.Members.Insert(0, oProperty);
                    oProperty = new System.CodeDom.CodeMemberProperty();
                    oProperty.Name = "#endregion Properties";
                    m_oBaseInterfaceCollection.Members.Add(oProperty);
                }
                // Same constructor search as above, with the same fallback to index 0, which here
                // is the "#endregion Setup & Cleanup" placeholder inserted into the collection.
                iLocation = 0;
                for (int i = 0; i < m_oBaseClassCollection.Members.Count; i++)
                {
                    sTypeString = m_oBaseClassCollection.Members[i].GetType().Name;
                    if (sTypeString.CompareTo("CodeConstructor") == 0)
                    {
                        iLocation = i;
                        break;
                    }
                }
                m_oBaseClassCollection.Members[iLocation].Comments.Insert(0, new CodeCommentStatement("#region Setup & Cleanup", false));
            }

            return oRes;
        }

        /// <summary>
        /// Builds the base and derived collection classes for one table and, for components, fills
        /// the base interface collection with the same column properties. Each step is guarded by
        /// oRes.IsSuccess, so the first failing step is what the method returns.
        /// </summary>
        private Result CreateCollectionClass(DBCodeGen.TableType_Generic oOurTable)
        {
            Result oRes = Result.Success;

            if (oRes.IsSuccess)
            {
                // The false argument is the only difference from the generic address variant,
                // which passes true. Every later step writes into the collection declarations held
                // in fields, so this call comes first.
                oRes = InitCollectionDOMObjects(oOurTable, false);
            }

            if (oRes.IsSuccess)
            {
                // Code tables and other tables differ in two ways: which interface declaration
                // receives the "List of" summary (the derived interface collection or the base
                // interface collection), and the SystemLicense property, which only non-code
                // tables get. For a component code table, the base collection receives two summary
                // comments, "List of …" first and then "Collection class for the table …".
                if (oOurTable.IsCodeTable)
                {
                    if (oOurTable.IsAWelririxComponent)
                    {
                        oRes = CreateSummaryComments(m_oDerivedClassInterfaceCollection.Comments, "List of " + oOurTable.sCommonID + " objects");
                        if (oRes.IsSuccess)
                        {
                            oRes = CreateSummaryComments(m_oBaseClassCollection.Comments, "List of " + oOurTable.sCommonID + " objects");
                        }
                    }
                    if (oRes.IsSuccess)
                    {
                        oRes = CreateSummaryComments(m_oDerivedClassCollection.Comments, "Collection class for the table " + oOurTable.sTableName);
                        if (oRes.IsSuccess)
                        {
                            oRes = CreateSummaryComments(m_oBaseClassCollection.Comments, "Collection class for the table " + oOurTable.sTableName);
                        }
                    }
                    if (oRes.IsSuccess)
                    {
                        // The four calls cover every combination of the first two flags. The
                        // second flag is true for the base collection class and false for the
                        // derived one, and the last argument is false in all four calls.
                        oRes = AddClassConstructor(false, true, oOurTable, m_oBaseClassCollection, false);
                    }
                    if (oRes.IsSuccess)
                    {
                        oRes = AddClassConstructor(true, true, oOurTable, m_oBaseClassCollection, false);
                    }
                    if (oRes.IsSuccess)
                    {
                        oRes = AddClassConstructor(false, false, oOurTable, m_oDerivedClassCollection, false);
                    }
                    if (oRes.IsSuccess)
                    {
                        oRes = AddClassConstructor(true, false, oOurTable, m_oDerivedClassCollection, false);
                    }
                }
                else
                {
                    if (oOurTable.IsAWelririxComponent)
                    {
                        oRes = CreateSummaryComments(m_oBaseInterfaceCollection.Comments, "List of " + oOurTable.sCommonID + " objects");
                    }
                    if (oRes.IsSuccess)
                    {
                        oRes = CreateSummaryComments(m_oBaseClassCollection.Comments, "Collection class for the table " + oOurTable.sTableName);
                    }
                    if (oRes.IsSuccess)
                    {
                        oRes = CreateSummaryComments(m_oDerivedClassCollection.Comments, "Collection class for the table " + oOurTable.sTableName);
                    }

                    if (oRes.IsSuccess)
                    {
                        oRes = AddClassConstructor(false, true, oOurTable, m_oBaseClassCollection, false);
                    }
                    if (oRes.IsSuccess)
                    {
                        oRes = AddClassConstructor(true, true, oOurTable, m_oBaseClassCollection, false);
                    }
                    if (oRes.IsSuccess)
                    {
                        oRes = AddClassConstructor(false, false, oOurTable, m_oDerivedClassCollection, false);
                    }
                    if (oRes.IsSuccess)
                    {
                        oRes = AddClassConstructor(true, false, oOurTable, m_oDerivedClassCollection, false);
                    }
                    if (oRes.IsSuccess)
                    {
                        // Adds a public override SystemLicense property to the base collection.
                        // This happens only in the non-code-table branch.
                        oRes = AddLicenseProperty(oOurTable.sSystemLicense, m_oBaseClassCollection);
                    }
                }
            }

            // Created even when an earlier step failed, but it is only filled in and added to the
            // base collection while oRes reports success.
            System.CodeDom.CodeMemberProperty oProperty = new System.CodeDom.CodeMemberProperty();

            if (oRes.IsSuccess)
            {
                oProperty.Name = "ChildMoniker";
                // Family plus Override generates a protected override string property, so the base
                // collection's own base type must declare a matching ChildMoniker.
                oProperty.Attributes = MemberAttributes.Family | MemberAttributes.Override;
                oProperty.Type = new CodeTypeReference(typeof(string));
                oRes = CreateSummaryComments(oProperty.Comments, "Moniker of the collections underlying component.");
                if (oRes.IsSuccess)
                {
                    // Summary text goes first and the generated-by-metadata comments follow, so
                    // the order of these two calls decides the order of the comment lines.
                    oRes = CreateMetaDataGeneratedComments(oProperty.Comments);
                }
                if (oRes.IsSuccess)
                {
                    // The getter returns a string literal made by plain concatenation: with
                    // namespace starter "Welririx.", family "Sales" and common ID "Order" it
                    // returns "Welririx.Sales.Order". This only reads correctly if the namespace
                    // starter ends with a dot.
                    oProperty.GetStatements.Add(new CodeMethodReturnStatement(new CodeSnippetExpression("\"" + oOurTable.sNamespaceStarter + oOurTable.sProdFamily + "." + oOurTable.sCommonID + "\"")));
                    m_oBaseClassCollection.Members.Add(oProperty);
                }

            }

            if (oRes.IsSuccess)
            {
                //shared - because of name collisions keep hashtable of processed columns
                System.Collections.Hashtable ht_ColumnMonikers = new System.Collections.Hashtable();

                System.CodeDom.CodeMemberProperty oTmpProperty = null;

                // Columns are visited in the order of their common IDs, so the generated
                // properties appear in that order, after the constructors and ChildMoniker already
                // added.
                IOrderedEnumerable<ColumnType_Generic> oColumnListInOrder = oOurTable.oColumns.GetOrderedListByCommonID();
                foreach (ColumnType_Generic oOurColumn in oColumnListInOrder)
                {
                    //shared - collections only hold single valued columns, and not object columns.
                    //because of pains I have not investigated, the key is included in the two lists of columns.
                    if (oOurColumn.bAlsoBelongsToCollectionClass)
                    {
                        if (oRes.IsSuccess)
                        {
                            // Each column flagged for the collection becomes a public property
                            // named by its common ID. In this variant the name is not checked
                            // against existing members, so a repeated common ID yields two members
                            // with the same name.
                            oTmpProperty = new System.CodeDom.CodeMemberProperty();

                            oTmpProperty.Name = oOurColumn.sCommonID;
                            oTmpProperty.Attributes = System.CodeDom.MemberAttributes.Public;
                        }

                        if (oRes.IsSuccess)
                        {
                            // oTmpProperty is passed by ref, so the get and set builders may
                            // replace it; the comment and Add steps below use whatever instance
                            // these calls leave behind.
                            oRes = CreateGetStatements(oOurColumn, false, ref oTmpProperty, null);
                        }

                        if (oRes.IsSuccess)
                        {
                            oRes = CreateSetStatements(oOurColumn, false, ref oTmpProperty, null, oOurTable);
                        }

                        if (oRes.IsSuccess)
                        {
                            oRes = CreateSummaryComments(oTmpProperty.Comments, oOurColumn.sDesc);
                        }

                        if (oRes.IsSuccess)
                        {
                            oRes = CreateMetaDataGeneratedComments(oTmpProperty.Comments);
                        }

                        if (oRes.IsSuccess)
                        {
                            // The same CodeMemberProperty instance is added to the base collection
                            // class and, for components, to the base interface collection. Any
                            // later change to it therefore shows up in both generated types.
                            m_oBaseClassCollection.Members.Add(oTmpProperty);
                        }

                        if (oRes.IsSuccess && oOurTable.IsAWelririxComponent)
                        {
                            m_oBaseInterfaceCollection.Members.Add(oTmpProperty);
                        }
                        // A failed step leaves the remaining columns unprocessed, and that failure
                        // becomes the method's result.
                        if (oRes.HasFailed)
                        {
                            break;
                        }
                    }
                }
            }

            if (oRes.IsSuccess)
            {
                // The foreign key assignment logic is emitted only after all column properties
                // exist, and only if every earlier step succeeded.
                oRes = CreateCollectionSetMethods(oOurTable);
            }
            return oRes;
        }

        /// <summary>
        /// Same pipeline as CreateCollectionClass, with three differences. InitCollectionDOMObjects
        /// is called with true. Column properties are Public | Final. A column whose common ID
        /// matches an existing property has its set statements merged into that property instead of
        /// being added again.
        /// </summary>
        private Result CreateGenericAddressCollectionClass(DBCodeGen.TableType_Generic oOurTable)
        {
            Result oRes = Result.Success;

            if (oRes.IsSuccess)
            {
                // Passing true is what distinguishes this setup from the plain collection class.
                oRes = InitCollectionDOMObjects(oOurTable, true);
            }

            if (oRes.IsSuccess)
            {
                if (oOurTable.IsCodeTable)
                {
                    if (oOurTable.IsAWelririxComponent)
                    {
                        oRes = CreateSummaryComments(m_oDerivedClassInterfaceCollection.Comments, "List of " + oOurTable.sCommonID + " objects");
                        if (oRes.IsSuccess)
                        {
                            oRes = CreateSummaryComments(m_oBaseClassCollection.Comments, "List of " + oOurTable.sCommonID + " objects");
                        }
                    }
                    if (oRes.IsSuccess)
                    {
                        oRes = CreateSummaryComments(m_oDerivedClassCollection.Comments, "Collection class for the table " + oOurTable.sTableName);
                        if (oRes.IsSuccess)
                        {
                            oRes = CreateSummaryComments(m_oBaseClassCollection.Comments, "Collection class for the table " + oOurTable.sTableName);
                        }
                    }
                    if (oRes.IsSuccess)
                    {
                        oRes = AddClassConstructor(false, true, oOurTable, m_oBaseClassCollection, false);
                    }
                    if (oRes.IsSuccess)
                    {
                        oRes = AddClassConstructor(true, true, oOurTable, m_oBaseClassCollection, false);
                    }
                    if (oRes.IsSuccess)
                    {
                        oRes = AddClassConstructor(false, false, oOurTable, m_oDerivedClassCollection, false);
                    }
                    if (oRes.IsSuccess)
                    {
                        oRes = AddClassConstructor(true, false, oOurTable, m_oDerivedClassCollection, false);
                    }
                }
                else
                {
                    if (oOurTable.IsAWelririxComponent)
                    {
                        oRes = CreateSummaryComments(m_oBaseInterfaceCollection.Comments, "List of " + oOurTable.sCommonID + " objects");
                    }
                    if (oRes.IsSuccess)
                    {
                        oRes = CreateSummaryComments(m_oBaseClassCollection.Comments, "Collection class for the table " + oOurTable.sTableName);
                    }
                    if (oRes.IsSuccess)
                    {
                        oRes = CreateSummaryComments(m_oDerivedClassCollection.Comments, "Collection class for the table " + oOurTable.sTableName);
                    }

                    if (oRes.IsSuccess)
                    {
                        oRes = AddClassConstructor(false, true, oOurTable, m_oBaseClassCollection, false);
                    }
                    if (oRes.IsSuccess)
                    {
                        oRes = AddClassConstructor(true, true, oOurTable, m_oBaseClassCollection, false);
                    }
                    if (oRes.IsSuccess)
                    {
                        oRes = AddClassConstructor(false, false, oOurTable, m_oDerivedClassCollection, false);
                    }
                    if (oRes.IsSuccess)
                    {
                        oRes = AddClassConstructor(true, false, oOurTable, m_oDerivedClassCollection, false);
                    }
                    if (oRes.IsSuccess)
                    {
                        oRes = AddLicenseProperty(oOurTable.sSystemLicense, m_oBaseClassCollection);
                    }
                }
            }

            System.CodeDom.CodeMemberProperty oProperty = new System.CodeDom.CodeMemberProperty();

            if (oRes.IsSuccess)
            {
                oProperty.Name = "ChildMoniker";
                oProperty.Attributes = MemberAttributes.Family | MemberAttributes.Override;
                oProperty.Type = new CodeTypeReference(typeof(string));
                oRes = CreateSummaryComments(oProperty.Comments, "Moniker of the collections underlying component.");
                if (oRes.IsSuccess)
                {
                    oRes = CreateMetaDataGeneratedComments(oProperty.Comments);
                }
                if (oRes.IsSuccess)
                {
                    // Same literal concatenation as in CreateCollectionClass: namespace starter,
                    // product family, a dot, then the table's common ID, wrapped in quotes.
                    oProperty.GetStatements.Add(new CodeMethodReturnStatement(new CodeSnippetExpression("\"" + oOurTable.sNamespaceStarter + oOurTable.sProdFamily + "." + oOurTable.sCommonID + "\"")));
                    m_oBaseClassCollection.Members.Add(oProperty);
                }

            }

            if (oRes.IsSuccess)
            {
                //shared - because of name collisions keep hashtable of processed columns
                System.Collections.Hashtable ht_ColumnMonikers = new System.Collections.Hashtable();

                System.CodeDom.CodeMemberProperty oTmpProperty = null;

                IOrderedEnumerable<ColumnType_Generic> oColumnListInOrder = oOurTable.oColumns.GetOrderedListByCommonID();
                foreach (ColumnType_Generic oOurColumn in oColumnListInOrder)
                {
                    //shared - collections only hold single valued columns, and not object columns.
                    //because of pains I have not investigated, the key is included in the two lists of columns.
                    if (oOurColumn.bAlsoBelongsToCollectionClass)
                    {
                        if (oRes.IsSuccess)
                        {
                            oTmpProperty = new System.CodeDom.CodeMemberProperty();

                            oTmpProperty.Name = oOurColumn.sCommonID;
                            // Public plus Final makes the generated property non-virtual.
                            // CreateCollectionClass uses plain Public instead.
                            oTmpProperty.Attributes = System.CodeDom.MemberAttributes.Public | System.CodeDom.MemberAttributes.Final;
                        }

                        if (oRes.IsSuccess)
                        {
                            oRes = CreateGetStatements(oOurColumn, false, ref oTmpProperty, null);
                        }

                        if (oRes.IsSuccess)
                        {
                            oRes = CreateSetStatements(oOurColumn, false, ref oTmpProperty, null,oOurTable);
                        }

                        if (oRes.IsSuccess)
                        {
                            oRes = CreateSummaryComments(oTmpProperty.Comments, oOurColumn.sDesc);
                        }

                        if (oRes.IsSuccess)
                        {
                            oRes = CreateMetaDataGeneratedComments(oTmpProperty.Comments);
                        }

                        // Merges properties that share a name. Suppose two columns share the
                        // common ID "Street". The first becomes a new property. The second's set
                        // statements are appended to the existing property's setter, and its
                        // getter and comments are dropped. Because the scan covers every member, a
                        // column named like ChildMoniker or SystemLicense would merge into that
                        // property.
                        bool bFound = false;

                        foreach (CodeTypeMember oMember in m_oBaseClassCollection.Members)
                        {
                            if (oMember is CodeMemberProperty && oMember.Name == oTmpProperty.Name)
                            {
                                ((System.CodeDom.CodeMemberProperty)oMember).SetStatements.AddRange(oTmpProperty.SetStatements);
                                bFound = true;
                                break;
                            }
                        }

                        if (oRes.IsSuccess && !bFound)
                        {
                            // Only properties with a new name are added. The interface collection
                            // is likewise spared duplicates, because it receives the same instance
                            // as the class.
                            m_oBaseClassCollection.Members.Add(oTmpProperty);
                        }

                        if (oRes.IsSuccess && oOurTable.IsAWelririxComponent && !bFound)
                        {
                            m_oBaseInterfaceCollection.Members.Add(oTmpProperty);
                        }
                        if (oRes.HasFailed)
                        {
                            // Stops at the first failure; the merge scan above has already run for
                            // that column.
                            break;
                        }
                    }
                }
            }

            if (oRes.IsSuccess)
            {
                oRes = CreateCollectionSetMethods(oOurTable);
            }
            return oRes;
        }

        /// <summary>
        /// Return the primitive data class name.
        /// </summary>
        /// <param name="oOurTable"></param>
        /// <returns></returns>
        private string GetPrimitiveDataClassName(DBCodeGen.TableType_Generic oOurTable)
        {
            //shared
            //when changing this, also change GetOtherPrimitiveDataClassName() method on DerivedUMSABase so it knows about this
            string sPrimitiveDataClassName = null;
            // Appends "Data" to the table's base class name. For example, if GetBaseClassName
            // returns "CustomerBase", the result is "CustomerBaseData". The existing note above
            // says another method must be kept in step with this rule.
            sPrimitiveDataClassName = oOurTable.GetBaseClassName() + "Data";

            return sPrimitiveDataClassName;
        }

        /// <summary>
        /// Return the name of the primitive data class variable name.
        /// </summary>
        /// <param name="oColumn"></param>
        /// <returns></returns>
        private string GetPrimitiveDataClassVariableName(DBCodeGen.ColumnType_Generic oColumn)
        {
            //shared
            string sPrimitiveDataClassVariableName = null;

            // Uses the column's sName exactly as stored, with no underscore prefix or case change,
            // unlike the table overload below.
            sPrimitiveDataClassVariableName = oColumn.sName;

            return sPrimitiveDataClassVariableName;
        }

        /// <summary>
        /// Return the name of the primitive data class variable name.
        /// </summary>
        /// <param name="oOurTable"></param>
        /// <returns></returns>
        private string GetPrimitiveDataClassVariableName(DBCodeGen.TableType_Generic oOurTable)
        {
            //shared
            string sPrimitiveDataClassVariableName = null;

            // Derives the field name from the data class name. For example, "CustomerBaseData"
            // becomes "_customerBaseData".
            sPrimitiveDataClassVariableName = NormalizeVariableName(GetPrimitiveDataClassName(oOurTable));

            return sPrimitiveDataClassVariableName;
        }

        /// <summary>
        /// Prefixes "_" and lowercases the first character, so "OrderData" becomes "_orderData".
        /// Input that already starts with "_" comes back unchanged, since lowercasing an underscore
        /// has no effect. Substring(0, 1) throws ArgumentOutOfRangeException on an empty string and
        /// NullReferenceException on null.
        /// </summary>
        private string NormalizeVariableName(string variable)
        {
            if (variable.Substring(0, 1) == "_")
            {
                variable = variable.Substring(0, 1).ToLower() + variable.Substring(1);
            }
            else
            {
                //normalize variable name, since it will be protected
                variable = "_" + variable.Substring(0, 1).ToLower() + variable.Substring(1);
            }
            return variable;
        }

        /// <summary>
        /// Obsolete with true, so any call fails to compile. The name would be "Temp", then the ID,
        /// then the generator's file suffix.
        /// </summary>
        [Obsolete("There is no longer a need to use temporary files since regions don't have to be modified.", true)]
        private string GetTempCodeFileName(string sID)
        {
            return "Temp" + sID + this.m_sSuffix;
        }

        /// <summary>
        /// Logic to determine which collection properties to create. Refactored to make overriding easier.
        /// </summary>
        /// <returns></returns>
        private List<OneToManyChild_Generic> GetCollectionPropertyColumns(TableType_Generic oColumnsTable)
        {
            // Collects the one-to-many children that get a collection property. Children are taken
            // in name order, and a child is skipped if the core already handles its property name
            // or if its child table is not ready for deployment.
            string sLastName = "";
            List<OneToManyChild_Generic> oFinalOneToManyChildren = new List<OneToManyChild_Generic>();

            IOrderedEnumerable<OneToManyChild_Generic> oOneToManyListInOrder = oColumnsTable.oOneToManyChildren.GetOrderedListByName();
            foreach (OneToManyChild_Generic oOneToMany in oOneToManyListInOrder)
            {
                string sSQLType = DBCodeGenUtils.ConvertSQLType(oOneToMany.oParentColumn.sSQLType);

                // Both conditions must hold. A skipped child does not update sLastName, so it
                // cannot break up a run of matching constraint IDs.
                if (!oColumnsTable.CollectionPropertyIsHandledByCore(oOneToMany.sCollectionPropertyName) && oOneToMany.bChildTblReadyForDeployment)
                {
                    //for each constraint (maps to a child collection in one particular table - we could have many constraints with data, 
                    // we need to generate
                    //multiple collection properties for each constraint).
                    //only create one collection property for each child collection

                    if (sLastName.CompareTo(oOneToMany.sConstraintCommonID) != 0)
                    {
                        // Only adjacent duplicates are removed, because the comparison is with the
                        // last kept or passed entry, and the list is ordered by name rather than
                        // by constraint ID. For example, names A, B, C with constraint IDs X, X, Y
                        // keep A and C, while X, Y, X would keep all three.
                        oFinalOneToManyChildren.Add(oOneToMany);
                    }
                    sLastName = oOneToMany.sConstraintCommonID;
                }
            }

            return oFinalOneToManyChildren;
        }

        /// <summary>
        /// Turns the dotted product family into nested folders under the generated folders path.
        /// For example, "Sales.Orders" with file "Order" gives path + "Sales\Orders\Order" +
        /// suffix. The path field is concatenated directly, so it must end with its own separator.
        /// </summary>
        private string GetFileName(string sProdFamily, string szFile)
        {
            //generate the complete name of the file to write to...
            return this.m_sGeneratedFoldersPath + sProdFamily.Replace(".", "\\") + @"\" + szFile + this.m_sSuffix;
        }

        #region child methods...
        /// <summary>
        /// Write a set to the data class of a property of the parent object.
        /// </summary>
        /// <param name="oOurColumn"></param>
        /// <returns></returns>
        private CodeAssignStatement CreateSetDataValueMethod(DBCodeGen.ColumnType_Generic oOurColumn, System.CodeDom.CodeExpression oFinalParameter)
        {
            Result oRes = Result.Success;

            CodeAssignStatement oAssign = null;

            // Builds an assignment to this.<data class field>.<column sName>. With no final
            // parameter, the right side is derived from the property's value keyword. Otherwise
            // the caller's expression is assigned as given.
            if (oFinalParameter == null)
            {
                string sType = GetColumnType(oOurColumn);
                // For string columns the value is converted with value.ToString(), producing
                // this._customerBaseData.Name = value.ToString().
                if (sType == "System.String")
                {
                    oAssign = new CodeAssignStatement(
                        new CodePropertyReferenceExpression(
                                new CodeFieldReferenceExpression(
                                    new CodeThisReferenceExpression(), this.m_PrimitiveDataClassVariableName),
                                GetPrimitiveDataClassVariableName(oOurColumn)),
                        new CodeMethodInvokeExpression(new CodePropertySetValueReferenceExpression(), "ToString"));
                }
                else
                {
                    // Other types get a cast to the name returned by GetColumnType. For example, a
                    // column typed "System.Int32" yields this.<field>.<column> =
                    // ((System.Int32)(value)).
                    oAssign = new CodeAssignStatement(
                        new CodePropertyReferenceExpression(
                                new CodeFieldReferenceExpression(
                                    new CodeThisReferenceExpression(), this.m_PrimitiveDataClassVariableName),
                                GetPrimitiveDataClassVariableName(oOurColumn)),
                        new CodeCastExpression(sType, new CodePropertySetValueReferenceExpression()));
                }
            }
            else
            {
                // The caller's expression replaces the value-based right side entirely, with no
                // cast or conversion added.
                oAssign = new CodeAssignStatement(
                        new CodePropertyReferenceExpression(
                                new CodeFieldReferenceExpression(
                                    new CodeThisReferenceExpression(), this.m_PrimitiveDataClassVariableName),
                                GetPrimitiveDataClassVariableName(oOurColumn)),
                        oFinalParameter);
            }



            return oAssign;
        }

        /// <summary>
        /// Returns the code expression necessary to get the XML rec value of a property of the parent object.
        /// </summary>
        /// <param name="oOurColumn"></param>
        /// <returns></returns>
        private CodeExpression CreateGetData_ByType_NoReturn(DBCodeGen.ColumnType_Generic oOurColumn)
        {
            Welririx.Core.Result oRes = Welririx.Core.Result.Success;

            // Reads this.<data class field>.<column sName>, the same target that
            // CreateSetDataValueMethod writes, so getters and setters built from these two methods
            // touch one member.
            return new CodePropertyReferenceExpression(
              new CodeFieldReferenceExpression(
                  new CodeThisReferenceExpression(), this.m_PrimitiveDataClassVariableName), 
                  GetPrimitiveDataClassVariableName(oOurColumn));

        }

        /// <summary>
        /// Same as CreateGetData_ByType_NoReturn, but include the return statement.
        /// </summary>
        /// <param name="oOurColumn"></param>
        /// <returns></returns>
        private CodeMethodReturnStatement CreateGetData_ByType_WithReturn(DBCodeGen.ColumnType_Generic oOurColumn)
        {
            CodeExpression oGetExpression = CreateGetData_ByType_NoReturn(oOurColumn);

            // Wraps the read expression in a return statement so it can be dropped straight into a
            // property getter.
            CodeMethodReturnStatement oRetStatement = new CodeMethodReturnStatement(oGetExpression);

            return oRetStatement;
        }
        /// <summary>
        /// Create a set child method call that can be added to any statement.  First param is the final method
        /// argument - the usual object set.
        /// </summary>
        /// <param name="sProdFamily"></param>
        /// <param name="sColCommonID"></param>
        /// <returns></returns>
        private CodeMethodInvokeExpression CreateSetChildMethod(string sNamespaceStarter, string sProdFamily, string sTblCommonID, string sColCommonID, CodeExpression oFinalArg)
        {
            // Builds an unqualified SetChild call with three arguments. The first is the quoted
            // moniker text namespace starter + family + "." + table common ID, for example
            // "Welririx.Sales.Order". The second is the quoted column common ID, and the third is
            // the caller's expression. The names carry their own quotes so they read as string
            // literals in the generated call.
            CodeMethodInvokeExpression oInvokeExpression = new CodeMethodInvokeExpression();
            oInvokeExpression.Method.MethodName = "SetChild";
            oInvokeExpression.Parameters.Add(new CodeArgumentReferenceExpression("\"" + sNamespaceStarter + sProdFamily + "." + sTblCommonID + "\""));
            oInvokeExpression.Parameters.Add(new CodeArgumentReferenceExpression("\"" + sColCommonID + "\""));
            oInvokeExpression.Parameters.Add(oFinalArg);
            return oInvokeExpression;
        }

        /// <summary>
        /// Create a remove child method call that can be added to any statement.
        /// </summary>
        /// <param name="sProdFamily"></param>
        /// <param name="sColCommonID"></param>
        /// <returns></returns>
        private CodeMethodInvokeExpression CreateRemoveChildMethod(string sNamespaceStarter, string sProdFamily, string sTblCommonID, string sColCommonID)
        {
            // Same first two arguments as CreateSetChildMethod but without the final value,
            // producing RemoveChild("<moniker>", "<column>").
            CodeMethodInvokeExpression oInvokeExpression = new CodeMethodInvokeExpression();
            oInvokeExpression.Method.MethodName = "RemoveChild";
            oInvokeExpression.Parameters.Add(new CodeArgumentReferenceExpression("\"" + sNamespaceStarter + sProdFamily + "." + sTblCommonID + "\""));
            oInvokeExpression.Parameters.Add(new CodeArgumentReferenceExpression("\"" + sColCommonID + "\""));
            return oInvokeExpression;
        }
        #endregion

        /// <summary>
        /// End generation of the method signature for check parent and children in database.
        /// </summary>
        /// <returns></returns>
        private Result FinishMethods()
        {
            Result oRes = Result.Success;

            // Appends the return built from the name "res" to CheckChildrenInDatabase. Because it
            // is appended, this must run after every other statement of that method has been
            // added.
            m_mCheckChildrenInDatabase.Statements.Add(CodeGenUtiliyMethods.GetStmt_ReturnResult("res"));

            return oRes;
        }

        /// <summary>
        /// Detaches the CheckChildrenInDatabase method from the base class declaration so that it
        /// is not generated there. The two string parameters are not read.
        /// CodeTypeMemberCollection.Remove, through CollectionBase, throws ArgumentException if the
        /// member is not present.
        /// </summary>
        private Result RenameAndRemoveClassDeclarations(string sNamespaceStarter, string sCommonID)
        {
            Result oRes = Result.Success;

            //remove unused check methods
            m_oBaseClassDeclaration.Members.Remove(m_mCheckChildrenInDatabase);

            return oRes;

        }

        private Result CreateBaseClassInterface(DBCodeGen.TableType_Generic oOurTable)
        {
            Result oRes = Result.Success;

            // Builds the base interface by copying the base class declaration's attributes,
            // comments and selected members into a new declaration, then turning it into an
            // interface.
            System.CodeDom.CodeTypeDeclaration oBaseInterfaceClass = new System.CodeDom.CodeTypeDeclaration();
            oBaseInterfaceClass.Attributes = this.m_oBaseClassDeclaration.Attributes;
            foreach (System.CodeDom.CodeCommentStatement oComment in this.m_oBaseClassDeclaration.Comments)
            {
                // Comment and member objects are shared with the base class declaration, not
                // cloned, so changes made to them later affect both the class and the interface
                // output.
                oBaseInterfaceClass.Comments.Add(oComment);
            }
            foreach (System.CodeDom.CodeTypeMember oMember in this.m_oBaseClassDeclaration.Members)
            {
                string sMemberType = oMember.GetType().ToString();
                //constructor does not need to be in base interface
                //data class property does not need to be in base interface
                //sButton does not need to be in base interface
                if (oMember.Name.CompareTo(GetPrimitiveDataClassName(oOurTable)) != 0
                     && oMember.Name.CompareTo("CheckAllRequired") != 0
                     && oMember.Name.CompareTo("CheckChildrenInDatabase") != 0
                     && oMember.Name.CompareTo("GetTheSchemaTable") != 0
                     && oMember.Name.CompareTo("GetSchemaTable") != 0
                     && oMember.Name.CompareTo("GetFKRelationships") != 0
                     && oMember.Name.CompareTo("SystemLicense") != 0
                     && oMember.Name.CompareTo("GetTableNameOfChildCollection") != 0
                     && oMember.Name.CompareTo("GetInstanceFromParent") != 0
                     && oMember.Name.CompareTo("IsEffective") != 0
                     && oMember.Name.CompareTo("GetDataValue") != 0
                     && oMember.Name.CompareTo("SetDataValue") != 0
                     && oMember.Name.CompareTo("UnderlyingDataStore") != 0
                     && oMember.Name.CompareTo("SetDefaultValues") != 0
                     && !(oMember is System.CodeDom.CodeConstructor))
                {
                    // Kept members are everything except constructors and the listed
                    // infrastructure names, including the data class property whose name comes
                    // from GetPrimitiveDataClassName. Matching is by exact, case-sensitive name.
                    oBaseInterfaceClass.Members.Add(oMember);
                }
            }
            oBaseInterfaceClass.IsInterface = true;
            oBaseInterfaceClass.IsClass = false;
            oBaseInterfaceClass.BaseTypes.Clear();
            // This assignment replaces any type attributes set by IsInterface and IsClass.
            // ClassSemanticsMask has the same value as TypeAttributes.Interface, so the
            // declaration stays an interface.
            oBaseInterfaceClass.TypeAttributes = System.Reflection.TypeAttributes.Abstract | System.Reflection.TypeAttributes.Public | System.Reflection.TypeAttributes.ClassSemanticsMask;
            oBaseInterfaceClass.Name = oOurTable.GetBaseInterfaceName();
            // BaseTypes was cleared first, so the core-level interface is the only base and the
            // class's original base types are not carried over.
            oBaseInterfaceClass.BaseTypes.Add(oOurTable.GetCoreLevelInterfaceName());

            //add class declaration to code namespace
            m_oBaseInterface_Namespace.Types.Add(oBaseInterfaceClass);

            return oRes;
        }

        private Result CreateClassInterface(DBCodeGen.TableType_Generic oOurTable)
        {
            Result oRes = Result.Success;

            System.CodeDom.CodeTypeDeclaration oInterfaceClass = new System.CodeDom.CodeTypeDeclaration();
            // Builds the derived interface from the derived class declaration, keeping only
            // members whose access level is exactly Public. Constructors are skipped even when
            // public.
            oInterfaceClass.Attributes = this.m_oClassDeclaration.Attributes;
            foreach (System.CodeDom.CodeCommentStatement oComment in this.m_oClassDeclaration.Comments)
            {
                oInterfaceClass.Comments.Add(oComment);
            }
            foreach (System.CodeDom.CodeTypeMember oMember in this.m_oClassDeclaration.Members)
            {
                //constructor does not need to be in derived interface
                //public members in interface
                if (!(oMember is System.CodeDom.CodeConstructor) && (oMember.Attributes & System.CodeDom.MemberAttributes.AccessMask) == System.CodeDom.MemberAttributes.Public)
                {
                    // Masking with AccessMask compares only the access bits, so a member such as
                    // public override still qualifies, while protected or internal members are
                    // left out.
                    oInterfaceClass.Members.Add(oMember);
                }
            }
            // For example, common ID "Order" gives "IOrder", which derives from the base interface
            // named by GetBaseInterfaceName. The base interface is referenced by name only.
            oInterfaceClass.Name = "I" + oOurTable.sCommonID;
            oInterfaceClass.IsInterface = true;
            oInterfaceClass.IsClass = false;
            oInterfaceClass.BaseTypes.Clear();
            oInterfaceClass.BaseTypes.Add(oOurTable.GetBaseInterfaceName());
            oInterfaceClass.TypeAttributes = System.Reflection.TypeAttributes.Abstract | System.Reflection.TypeAttributes.Public | System.Reflection.TypeAttributes.ClassSemanticsMask;

            //add class declaration to code namespace
            if (this.m_oDerivedInterface_Namespace != null)
            {
                // The interface goes into the derived interface namespace when one exists.
                // Otherwise it joins the main code namespace alongside the classes.
                m_oDerivedInterface_Namespace.Types.Add(oInterfaceClass);
            }
            else
            {
                m_oCodeNamespace.Types.Add(oInterfaceClass);
            }

            return oRes;
        }

        /// <summary>
        /// Create the collection class source code interface.
        /// </summary>
        /// <returns></returns>
        private Welririx.Core.Result CreateCollectionClassInterface(string sCommonID)
        {
            Result oRes = Result.Success;

            return oRes;
        }


        /// <summary>
        /// Create the derived collection class methods.
        /// For each foreign key of the table, set the child key values from the parent component.
        /// </summary>
        /// <param name="oOurTable"></param>
        /// <returns></returns>
        private Welririx.Core.Result CreateCollectionSetMethods(DBCodeGen.TableType_Generic oOurTable)
        {
            // For each foreign key of the table, builds a condition on sCollectionName and
            // oParentComponent.MonikerName whose body assigns each key column from the parent and
            // then returns success. Rows come from the first table of the constraint data set.
            Result oRes = Result.Success;

            string sFamilyLocationParent = null;
            ForeignKeyInfo oFKI = null;
            CodeConditionStatement oIf = null;

            // Keeps only foreign key rows (TYPE 'F') for this table that are marked as used by the
            // application. LIKE without wildcards acts as an exact match.
            string szWhere = "CARDINALITYUSEDBYAPP LIKE 'Y' AND TYPE LIKE 'F' AND TBLNAME LIKE '" + oOurTable.sTableName + "'";

            foreach (System.Data.DataRow oRow in oOurTable.m_oConstraintInfo.m_oDataSet.Tables[0].Select(szWhere))
            {
                oFKI = new ForeignKeyInfo();
                // The first foreign key row that fails Init stops the loop, and its result is
                // returned.
                oRes = oFKI.Init(oRow);
                if (oRes.IsSuccess)
                {
                    // The parent moniker is qualifier + family + "." + table common ID. For
                    // example, "Welririx." + "Sales" + "." + "Customer" gives
                    // "Welririx.Sales.Customer".
                    sFamilyLocationParent = oFKI.m_sRefProdFamQualifier + oFKI.m_sRefProdFamily + "." + oFKI.m_sRefTblCommonID;
                }

                if (oRes.IsSuccess)
                {
                    // A column order of "1" starts a new constraint. The previous condition, if
                    // any, is closed with a success return, and a new one is started. The first
                    // row selected must have order "1", since later rows add to the current
                    // condition.
                    if (oFKI.m_sColOrder.CompareTo("1") == 0)
                    {
                        if (oRes.IsSuccess && oIf != null)
                        {
                            oIf.TrueStatements.Add(CodeGenUtiliyMethods.GetStmt_ReturnSuccess());
                        }
                        CodeBinaryOperatorExpression oOpExp = new CodeBinaryOperatorExpression(
                            new CodeMethodInvokeExpression(
                                                                new CodeVariableReferenceExpression("sCollectionName"),
                                                                "CompareTo",
                                                                new CodeSnippetExpression("\"" + oFKI.m_sConstraintCommonID + "\"")),
                                                        CodeBinaryOperatorType.IdentityEquality,
                                                        new CodePrimitiveExpression(0));

                        // The generated test is sCollectionName.CompareTo("<constraint>") == 0 &&
                        // oParentComponent.MonikerName.CompareTo("<parent moniker>") == 0. Both
                        // comparisons are case-sensitive ordinal-style CompareTo on strings.
                        oIf = new CodeConditionStatement(
                                                   new CodeBinaryOperatorExpression(oOpExp,
                                                        CodeBinaryOperatorType.BooleanAnd,
                                                        new CodeBinaryOperatorExpression(
                                                        new CodeMethodInvokeExpression(new CodePropertyReferenceExpression(
                                                                new CodeVariableReferenceExpression("oParentComponent"), "MonikerName"),
                                                                "CompareTo",
                                                                new CodeSnippetExpression("\"" + sFamilyLocationParent + "\"")),
                                                        CodeBinaryOperatorType.IdentityEquality,
                                                        new CodePrimitiveExpression(0))));
                    }

                    // Every row, including the first of its constraint, adds this.<column common
                    // ID> = <key read from oParentComponent>. A two-column key therefore yields
                    // two assignments followed by one success return.
                    oIf.TrueStatements.Add(new CodeAssignStatement(
                                            new CodePropertyReferenceExpression(
                                                    new CodeThisReferenceExpression(), oFKI.m_sColCommonID),
                                                                oFKI.GetCastedKeyExpression(oOurTable, "oParentComponent")));
                }
                if (oRes.HasFailed)
                {
                    break;
                }
            }

            // Closes the last condition, which has no following order-"1" row to close it. When no
            // rows match, oIf stays null and nothing is added.
            if (oRes.IsSuccess && oIf != null)
            {
                oIf.TrueStatements.Add(CodeGenUtiliyMethods.GetStmt_ReturnSuccess());
            }

            return oRes;

        }

        /// <summary>
        /// Adds a public override string SystemLicense getter that returns the license text as a
        /// literal. The property is added only if the metadata comment step succeeds.
        /// </summary>
        private Result AddLicenseProperty(string sSystemLicense, CodeTypeDeclaration oClassDeclaration)
        {
            Result oRes = Result.Success;

            CodeMemberProperty oProperty = new CodeMemberProperty();
            oProperty.Name = "SystemLicense";
            oProperty.Attributes = MemberAttributes.Public | MemberAttributes.Override;
            oProperty.Type = new CodeTypeReference(typeof(string));
            oRes = CreateMetaDataGeneratedComments(oProperty.Comments);

            if (oRes.IsSuccess)
            {
                // A null license becomes an empty literal. Surrounding whitespace is trimmed, so "
                // ABC " is emitted as "ABC".
                if (sSystemLicense == null)
                {
                    sSystemLicense = "";
                }
                oProperty.GetStatements.Add(new CodeMethodReturnStatement(new CodeArgumentReferenceExpression("\"" + sSystemLicense.Trim() + "\"")));
            }

            if (oRes.IsSuccess)
            {
                oClassDeclaration.Members.Add(oProperty);
            }

            return oRes;
        }

        /// <summary>
        /// Create the reference to the collection class object so we can create an
        /// object within a get method - keep code simple and readable.
        /// </summary>
        /// <param name="sNamespaceStarter"></param>
        /// <param name="sRefProdFamQualifier"></param>
        /// <param name="sProdFamily"></param>
        /// <param name="sRefProdFamily"></param>
        /// <param name="sRefCommonID"></param>
        /// <returns></returns>
        private System.CodeDom.CodeTypeReference GetProdFamilySpecificCompCollectionReference(string sNamespaceStarter, string sRefProdFamQualifier, string sProdFamily, string sRefProdFamily, string sRefCommonID)
        {
            //shared
            if (sNamespaceStarter.ToUpper().CompareTo("WELRIRIX.") == 0)
            {
                // The comparison is case-insensitive through ToUpper, so "welririx." also matches.
                // A match references the interface "<qualifier><family>.I<CommonID>Collection";
                // any other starter references the class
                // "<qualifier><family>.<CommonID>Collection". For example, qualifier "Welririx.",
                // family "Sales" and ID "Order" give Welririx.Sales.IOrderCollection.
                return new CodeTypeReference(sRefProdFamQualifier + sRefProdFamily + ".I" + sRefCommonID + "Collection");
            }
            else
            {
                return new CodeTypeReference(sRefProdFamQualifier + sRefProdFamily + "." + sRefCommonID + "Collection");
            }
        }

        /// <summary>
        /// Return the name of the seq that is used by a foreign key to get the next value correctly.
        /// </summary>
        /// <param name="sAgencyName"></param>
        /// <param name="sProdFamily"></param>
        /// <param name="sRefProdFamily"></param>
        /// <param name="sRefColCommonID"></param>
        /// <returns></returns>
        private string GetRefTableKeyName(string sAgencyName, string sProdFamily, string sRefProdFamily, string sRefColCommonID, string sRefTblType)
        {
            // The sequence name is the referenced column's common ID as given, with no agency,
            // family or table type prefix.
            string sSeqName = sRefColCommonID;

            return sSeqName;
        }
    }
}
