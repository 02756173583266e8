using System;
using System.Collections;
using System.ComponentModel;
using System.Data;

using System.CodeDom;
using System.CodeDom.Compiler;
using Microsoft.CSharp;    

using System.Diagnostics.SymbolStore;
using System.Windows.Forms;

using Welririx.Core;
using Welririx.Core.Data;

namespace Welririx.MetaData
{
	public partial class DBCodeGen
	{
		
		/// <summary>
		/// The values are character codes, so a stored one-letter flag can be cast straight to this
		/// enum: 'C' is 67 and 'V' is 86.
		/// </summary>
		public enum CodingType
		{
			CSharp = (int)'C',
			VB     = (int)'V',
		}	

		// Define the event handler delegate here.
		public delegate void OnFileGeneratedEventHandler(Object sender, EventArgs e);
		


		// Define a class to hold custom event info 
		public class CodeGenEventArgs : EventArgs
		{
			/// <summary>
			/// This is internal so code in the same assembly can update the count on an existing
			/// args object without building a new one.
			/// </summary>
			internal int m_iFilesRemaining;	
			public int FilesRemaining
			{
				get
				{
					return m_iFilesRemaining;
				}
			}

			internal int m_iFilesProcessed;	
			public int FilesProcessed
			{
				get
				{
					return m_iFilesProcessed;
				}
			}

			/// <summary>
			/// The parameters are given as remaining first and then processed, the reverse of the
			/// field order. Callers must pass them in that order.
			/// </summary>
			public CodeGenEventArgs(int FilesRemaining, int FilesProcessed)
			{
				m_iFilesProcessed = FilesProcessed;
				m_iFilesRemaining = FilesRemaining;
			}	
		}
		

		/// <summary>
		///  Asset AM is just an alias of AugAssetMg, which is what we call the Assets module in the system.
		/// </summary>


		protected class TableType_AssetManagementBase : TableType_Generic
		{
            #region PublicOverrideVoidFunctions

            /// <summary>
            /// This constructor runs before the constructors of every asset subclass below. Those
            /// subclasses add their own column names to this same table, so a name listed here must
            /// not be listed again in a subclass. Hashtable.Add throws an ArgumentException on a
            /// duplicate key.
            /// </summary>
            public TableType_AssetManagementBase()
            {
                // Column names that are handed by DBCoreGen in all AssetManagement classes (all tables that start with "A").
                // If we are deploying a core table then this is what we will subclass from. If this is not
                // a core table we will pick the appropriate starting class based on the ColumnNames table.
                // The descendant will still define functions for this columns, but they should be marked by the 
                // 'new' keyword. We also do the same for the DefaultView of these tables.
                if (htColumnHandledByCore == null)
                    htColumnHandledByCore = new Hashtable(45);
                // The values are always null. Only the presence of a key matters, and lookups are
                // case-sensitive, so names must be written exactly as the generator compares them.
                htColumnHandledByCore.Add("ACTION", null);
                htColumnHandledByCore.Add("ADDRKEY", null);
                htColumnHandledByCore.Add("ADDRQUAL", null);
                htColumnHandledByCore.Add("COMPKEY", null);
                htColumnHandledByCore.Add("COMPLEXKEY", null);
                htColumnHandledByCore.Add("COMPTYPE", null);
                htColumnHandledByCore.Add("EXPBY", null);
                htColumnHandledByCore.Add("EXPDATE", null);
                htColumnHandledByCore.Add("INTKEY", null);
                htColumnHandledByCore.Add("GISSTATIC", null);
                htColumnHandledByCore.Add("MAINCOMP1", null);
                htColumnHandledByCore.Add("MAINCOMP2", null);
                htColumnHandledByCore.Add("MAINKEY", null);
                htColumnHandledByCore.Add("MAINKEY1", null);
                htColumnHandledByCore.Add("MAINKEY2", null);
                htColumnHandledByCore.Add("MAPNO", null);
                htColumnHandledByCore.Add("PARLINENO", null);
                htColumnHandledByCore.Add("PRCLKEY", null);
                htColumnHandledByCore.Add("RSEGKEY", null);
                htColumnHandledByCore.Add("SEGKEY", null);
                htColumnHandledByCore.Add("SITEKEY", null);
                htColumnHandledByCore.Add("SLKEY", null);
                htColumnHandledByCore.Add("UNITDESC", null);
                htColumnHandledByCore.Add("UNITID", null);
                htColumnHandledByCore.Add("UNITID2", null);
                htColumnHandledByCore.Add("USGAREAKEY", null);
                htColumnHandledByCore.Add("XCOORD", null);
                htColumnHandledByCore.Add("XINGKEY", null);
                htColumnHandledByCore.Add("YCOORD", null);
                htColumnHandledByCore.Add("ZCOORD", null);
                /////////////////////////////////////////////////////////
                if (htCollectionPropertiesHandledByCore == null)
                    htCollectionPropertiesHandledByCore = new Hashtable(90);
                // These are collection property names rather than column names, written in Pascal
                // case. They follow the same rule: a duplicate key throws at construction.
                htCollectionPropertiesHandledByCore.Add("AffectedMains", null);
                htCollectionPropertiesHandledByCore.Add("AffectingMains", null);
                htCollectionPropertiesHandledByCore.Add("AssetContact", null);
                htCollectionPropertiesHandledByCore.Add("AssetDocuments", null);
                htCollectionPropertiesHandledByCore.Add("AssetWarranties", null);
                htCollectionPropertiesHandledByCore.Add("AssociatedParts", null);
                htCollectionPropertiesHandledByCore.Add("BuildingFloors", null);
                htCollectionPropertiesHandledByCore.Add("BuildingRooms", null);
                htCollectionPropertiesHandledByCore.Add("Buildings", null);
                htCollectionPropertiesHandledByCore.Add("CASCertifications", null);
                htCollectionPropertiesHandledByCore.Add("CrewEquipmentLists", null);
                htCollectionPropertiesHandledByCore.Add("CrewVehicleLists", null);
                htCollectionPropertiesHandledByCore.Add("Crossing", null);
                htCollectionPropertiesHandledByCore.Add("DrainageConnections", null);
                htCollectionPropertiesHandledByCore.Add("Facilities", null);
                htCollectionPropertiesHandledByCore.Add("FuelUsages", null);
                htCollectionPropertiesHandledByCore.Add("GeneratedWorkOrders", null);
                htCollectionPropertiesHandledByCore.Add("GenericCLasses", null);
                htCollectionPropertiesHandledByCore.Add("IntersectionCrossStreets", null);
                htCollectionPropertiesHandledByCore.Add("IntersectionCrosswalks", null);
                htCollectionPropertiesHandledByCore.Add("IntersectionLegends", null);
                htCollectionPropertiesHandledByCore.Add("IntersectionMarkings", null);
                htCollectionPropertiesHandledByCore.Add("IntersectionReflectiveMaterials", null);
                htCollectionPropertiesHandledByCore.Add("LandscapeChemicalApplications", null);
                htCollectionPropertiesHandledByCore.Add("LandscapeIrrigationComponents", null);
                htCollectionPropertiesHandledByCore.Add("LandscapeVegitations", null);
                htCollectionPropertiesHandledByCore.Add("LightBrackets", null);
                htCollectionPropertiesHandledByCore.Add("LightLuminairs", null);
                htCollectionPropertiesHandledByCore.Add("LocationHistories", null);
                htCollectionPropertiesHandledByCore.Add("ManholePipeConditions", null);
                htCollectionPropertiesHandledByCore.Add("PipeConditions", null);
                htCollectionPropertiesHandledByCore.Add("PoleAnchors", null);
                htCollectionPropertiesHandledByCore.Add("PoleCrossarms", null);
                htCollectionPropertiesHandledByCore.Add("PoleCutouts", null);
                htCollectionPropertiesHandledByCore.Add("PoleJointUses", null);
                htCollectionPropertiesHandledByCore.Add("ProjectedWorkOrders", null);
                htCollectionPropertiesHandledByCore.Add("RailSecondarySigns", null);
                htCollectionPropertiesHandledByCore.Add("RailSegmentCrossings", null);
                htCollectionPropertiesHandledByCore.Add("RailSegmentElements", null);
                htCollectionPropertiesHandledByCore.Add("RailSignalHeads", null);
                htCollectionPropertiesHandledByCore.Add("RailSignalPoles", null);
                htCollectionPropertiesHandledByCore.Add("RailSignalSensors", null);
                htCollectionPropertiesHandledByCore.Add("RelatedAssets", null);
                htCollectionPropertiesHandledByCore.Add("SafetyMessages", null);
                htCollectionPropertiesHandledByCore.Add("SegmentChemicals", null);
                htCollectionPropertiesHandledByCore.Add("SegmentCrosswalks", null);
                htCollectionPropertiesHandledByCore.Add("SegmentCurbMarkings", null);
                htCollectionPropertiesHandledByCore.Add("SegmentIntersections", null);
                htCollectionPropertiesHandledByCore.Add("SegmentLaneMarkings", null);
                htCollectionPropertiesHandledByCore.Add("SegmentLanes", null);
                htCollectionPropertiesHandledByCore.Add("SegmentLegends", null);
                htCollectionPropertiesHandledByCore.Add("SegmentReflectiveMaterials", null);
                htCollectionPropertiesHandledByCore.Add("SegmentVegetations", null);
                htCollectionPropertiesHandledByCore.Add("SewerManholePipeConditions", null);
                htCollectionPropertiesHandledByCore.Add("SidewalkElements", null);
                htCollectionPropertiesHandledByCore.Add("SignalSensorComponent", null);
                htCollectionPropertiesHandledByCore.Add("StockAreas", null);
                htCollectionPropertiesHandledByCore.Add("StorageUnit", null);
                htCollectionPropertiesHandledByCore.Add("StreetSecondarySigns", null);
                htCollectionPropertiesHandledByCore.Add("StreetSegmentElements", null);
                htCollectionPropertiesHandledByCore.Add("StreetSignalHeads", null);
                htCollectionPropertiesHandledByCore.Add("StreetSignalPoles", null);
                htCollectionPropertiesHandledByCore.Add("Tiles", null);
                htCollectionPropertiesHandledByCore.Add("Tires", null);
                htCollectionPropertiesHandledByCore.Add("UnitMaintenanceSchedule", null);
                htCollectionPropertiesHandledByCore.Add("UnitScheduledMaintenances", null);
                htCollectionPropertiesHandledByCore.Add("UsageAreaParcels", null);
                htCollectionPropertiesHandledByCore.Add("UsageReadings", null);
                htCollectionPropertiesHandledByCore.Add("ValuationHistories", null);
                htCollectionPropertiesHandledByCore.Add("Valuations", null);
                htCollectionPropertiesHandledByCore.Add("VehicleContact", null);
                htCollectionPropertiesHandledByCore.Add("Warranties", null);
                htCollectionPropertiesHandledByCore.Add("WaterMain", null);
                htCollectionPropertiesHandledByCore.Add("WorkOrders", null);

            }

            #endregion

       }
		
		protected class TableType_SimpleAsset : TableType_AssetManagementBase
		{
            #region PublicOverrideVoidFunctions

            /// <summary>
            /// The base constructor has already created htColumnHandledByCore, so the null check
            /// below never creates a new table here. The capacity given is never used, and the
            /// names are added to the table the base built.
            /// </summary>
            public TableType_SimpleAsset()
            {
                // Column names that are handed by DBCoreGen in for the Simple Asset class.
                // If we are deploying a core table then this is what we will subclass from. If this is not
                // a core table we will pick the appropriate starting class based on the ColumnNames table.
                // The descendant will still define functions for this columns, but they should be marked by the 
                // 'new' keyword. We also do the same for the DefaultView of these tables.
                if (htColumnHandledByCore == null)
                    htColumnHandledByCore = new Hashtable(2);
                // ASBLT and INSTDATE are not in the base list. Adding a name that is already
                // there, such as EXPDATE, would throw when this type is constructed.
                htColumnHandledByCore.Add("ASBLT", null);
                htColumnHandledByCore.Add("INSTDATE", null);
            }

            /// <summary>
            /// The name returned here is the core class that generated classes of this table type
            /// derive from.
            /// </summary>
            public override string  GetCoreLevelClassName()
            {
                return "SimpleAsset";
            }

            #endregion
        }
		
		protected class TableType_EquipmentAsset : TableType_AssetManagementBase
		{
            #region PublicOverrideVoidFunctions

            /// <summary>
            /// The table already holds the base asset columns. The capacity below is not used,
            /// because the base constructor has already created the table.
            /// </summary>
            public TableType_EquipmentAsset()
            {
                // Column names that are handed by DBCoreGen in for the EquipmentAsset class.
                // If we are deploying a core table then this is what we will subclass from. If this is not
                // a core table we will pick the appropriate starting class based on the ColumnNames table.
                // The descendant will still define functions for this columns, but they should be marked by the 
                // 'new' keyword. We also do the same for the DefaultView of these tables.
                if (htColumnHandledByCore == null)
                    htColumnHandledByCore = new Hashtable(15);
                // Every name here must differ from the base list. BLDG, POSITION and the others
                // are added once only.
                htColumnHandledByCore.Add("PURCDATE", null);
                htColumnHandledByCore.Add("EXPECTLIFE", null);
                htColumnHandledByCore.Add("EXPECTUOM", null);
                htColumnHandledByCore.Add("USGTOT", null);
                htColumnHandledByCore.Add("USGUOM", null);
                htColumnHandledByCore.Add("AVGMONUSG", null);
                htColumnHandledByCore.Add("MTBF", null);
                htColumnHandledByCore.Add("MFGKEY", null);
                htColumnHandledByCore.Add("BLDG", null);
                htColumnHandledByCore.Add("MODELNO", null);
                htColumnHandledByCore.Add("SERNO", null);
                htColumnHandledByCore.Add("PURCCOST", null);
                htColumnHandledByCore.Add("NAMEPLATEINFO", null);
                htColumnHandledByCore.Add("PERFIND", null);
                htColumnHandledByCore.Add("POSITION", null);
            }

            public override string  GetCoreLevelClassName()
            {
                return "EquipmentAsset";
            }

            #endregion
        }
		
		protected class TableType_MainlineAsset : TableType_AssetManagementBase
		{
            #region PublicOverrideVoidFunctions

            /// <summary>
            /// This constructor is the same as the SimpleAsset one. Only the core class name
            /// returned below differs.
            /// </summary>
            public TableType_MainlineAsset()
            {
                // Column names that are handed by DBCoreGen in for the Mainline Asset class.
                // If we are deploying a core table then this is what we will subclass from. If this is not
                // a core table we will pick the appropriate starting class based on the ColumnNames table.
                // The descendant will still define functions for this columns, but they should be marked by the 
                // 'new' keyword. We also do the same for the DefaultView of these tables.
                if (htColumnHandledByCore == null)
                    htColumnHandledByCore = new Hashtable(2);
                htColumnHandledByCore.Add("ASBLT", null);
                htColumnHandledByCore.Add("INSTDATE", null);
            }

            public override string  GetCoreLevelClassName()
            {
                return "MainlineAsset";
            }

            #endregion
        }
		
		protected class TableType_SegmentAsset : TableType_AssetManagementBase
		{
            #region PublicOverrideVoidFunctions

            /// <summary>
            /// The base table already exists, so the capacity of 10 is never applied. Eight names
            /// are added on top of the base list.
            /// </summary>
            public TableType_SegmentAsset()
            {
                // Column names that are handed by DBCoreGen in for the Segment Asset class.
                // If we are deploying a core table then this is what we will subclass from. If this is not
                // a core table we will pick the appropriate starting class based on the ColumnNames table.
                // The descendant will still define functions for this columns, but they should be marked by the 
                // 'new' keyword. We also do the same for the DefaultView of these tables.
                if (htColumnHandledByCore == null)
                    htColumnHandledByCore = new Hashtable(10);
                htColumnHandledByCore.Add("ASBLT", null);
                htColumnHandledByCore.Add("INSTDATE", null);
                htColumnHandledByCore.Add("BASEDPTH", null);
                htColumnHandledByCore.Add("SUBGRDSTRN", null);
                htColumnHandledByCore.Add("ELEVHIGH", null);
                htColumnHandledByCore.Add("ELEVLOW", null);
                htColumnHandledByCore.Add("GRADE", null);
                htColumnHandledByCore.Add("SEGLEN", null);
            }

            public override string  GetCoreLevelClassName()
            {
                return "SegmentAsset";
            }

            #endregion
        }
		
		protected class TableType_CompoundAsset : TableType_AssetManagementBase
		{
            #region PublicOverrideVoidFunctions

            /// <summary>
            /// This adds the same two columns as SimpleAsset and MainlineAsset. Each type builds
            /// its own instance, so there is no conflict between them.
            /// </summary>
            public TableType_CompoundAsset()
            {
                // Column names that are handed by DBCoreGen in for the Compound Asset class.
                // If we are deploying a core table then this is what we will subclass from. If this is not
                // a core table we will pick the appropriate starting class based on the ColumnNames table.
                // The descendant will still define functions for this columns, but they should be marked by the 
                // 'new' keyword. We also do the same for the DefaultView of these tables.
                if (htColumnHandledByCore == null)
                    htColumnHandledByCore = new Hashtable(2);
                htColumnHandledByCore.Add("ASBLT", null);
                htColumnHandledByCore.Add("INSTDATE", null);
            }

            public override string  GetCoreLevelClassName()
            {
                return "CompoundAsset";
            }

            #endregion
        }
		
		protected class TableType_LinearAsset : TableType_AssetManagementBase
		{
            #region PublicOverrideVoidFunctions

            /// <summary>
            /// PIPELEN is the only column this type adds on top of the AssetManagement base list.
            /// </summary>
            public TableType_LinearAsset()
            {
                // Column names that are handed by DBCoreGen in for the Linear Asset class.
                // If we are deploying a core table then this is what we will subclass from. If this is not
                // a core table we will pick the appropriate starting class based on the ColumnNames table.
                // The descendant will still define functions for this columns, but they should be marked by the 
                // 'new' keyword. We also do the same for the DefaultView of these tables.
                if (htColumnHandledByCore == null)
                    htColumnHandledByCore = new Hashtable(1);
                htColumnHandledByCore.Add("PIPELEN", null);
            }

            public override string  GetCoreLevelClassName()
            {
                return "LinearAsset";
            }

            #endregion
        }
		
		
		protected class TableType_Code : TableType_Generic
		{
            #region PublicOverrideVoidFunctions

            public TableType_Code()
            {
                // The flag is set before the column table is filled, so it holds even if one of
                // the Add calls below throws.
                IsCodeTable = true;
                // Column names that are handed by DBCoreGen in Code tables.
                // If we are deploying a core table then this is what we will subclass from. If this is not
                // a core table we will pick the appropriate starting class based on the ColumnNames table.
                // The descendant will still define functions for this columns, but they should be marked by the 
                // 'new' keyword. We also do the same for the DefaultView of these tables.
                if (htColumnHandledByCore == null)
                    htColumnHandledByCore = new Hashtable(10);
                // EXPDATE also appears in the AssetManagement list. That is allowed because a code
                // table derives straight from TableType_Generic and never shares that table.
                htColumnHandledByCore.Add("CODE", null);
                htColumnHandledByCore.Add("DESCRIPT", null);
                htColumnHandledByCore.Add("EFFDATE", null);
                htColumnHandledByCore.Add("EXPDATE", null);
                htColumnHandledByCore.Add("SYSFLAG", null);
            }

            public override string GetCoreLevelClassName()
            {
                // This comparison ignores case. It throws if sAgencyOwner is null. Any owner other
                // than WELRIRIX gets the "Enhanced" core class.
                if (sAgencyOwner.ToUpper().CompareTo("WELRIRIX") == 0)
                    return "ComponentCode";
                else
                    return "EnhancedComponentCode";
            }

            public override string GetCoreLevelCollectionName()
            {
                // The non-Welririx name is "EnhancedComponentCollection" and not
                // "EnhancedComponentCodeCollection". Generated code must use exactly the string
                // returned here.
                if (sAgencyOwner.ToUpper().CompareTo("WELRIRIX") == 0)
                    return "ComponentCodeCollection";
                else
                    return "EnhancedComponentCollection";
            }

            #endregion
        }
		
		/// <summary>
		/// A plain table adds no core-handled columns and keeps all the behaviour of
		/// TableType_Generic.
		/// </summary>
		protected class TableType_Table : TableType_Generic
		{
            #region PublicOverrideVoidFunctions

            public TableType_Table()
            {
            }

            #endregion
        }
		
		protected class TableType_Link : TableType_Generic
		{
            #region PublicOverrideVoidFunctions

            public TableType_Link()
            {
                // Link tables list no core-handled columns. Only this flag and the core class name
                // set them apart.
                IsLinkTable = true;
            }

            public override string GetCoreLevelClassName()
            {
                // This uses the same owner test as the code tables: WELRIRIX, in any case, selects
                // the plain core class.
                if (sAgencyOwner.ToUpper().CompareTo("WELRIRIX") == 0)
                    return "LinkComponent";
                else
                    return "EnhancedLinkComponent";
            }

            #endregion
        }
		
		protected class TableType_AttachmentLink : TableType_Generic
		{
            #region PublicOverrideVoidFunctions

            /// <summary>
            /// Unlike TableType_Link, this type does not depend on the agency owner. Its core class
            /// and collection names are fixed.
            /// </summary>
            public TableType_AttachmentLink()
            {
                // Column names that are handed by DBCoreGen in AttachmentLink classes.
                // If we are deploying a core table then this is what we will subclass from. If this is not
                // a core table we will pick the appropriate starting class based on the ColumnNames table.
                // The descendant will still define functions for this columns, but they should be marked by the 
                // 'new' keyword. We also do the same for the DefaultView of these tables.
                if (htColumnHandledByCore == null)
                    htColumnHandledByCore = new Hashtable(1);
                // The collection table is only created here if it is still null. It is left empty,
                // so no collection property is treated as handled by the core.
                htColumnHandledByCore.Add("ATTACHMENT", null);
                // Link tables can have Collection properties that point to each other. The core will create handling
                // for these. Even if we are making a descendant in a custom product we still wants the core functions
                // for this link types. Same handling is supported by B2B tables, but we are not sure of it yet.
                // Even if we are not deploying to the core tables we will create handling in these tables for 
                // what will be created for thoses tables in the core at their next reference.
                if (htCollectionPropertiesHandledByCore == null)
                    htCollectionPropertiesHandledByCore = new Hashtable(0);
                /////////////////////////////////////////////////////////
                IsLinkTable = true;
            }

            public override string GetCoreLevelClassName()
            {
               // This returns the same name for every owner, with no "Enhanced" prefix.
               return "AttachmentLink";
            }

            // Associated classes can be subclassed in the resource from Custom (User), when not Welririx Associated classes (like ComponentCode).
            // In this cases the functions that create and return an instance of a collection should return the one of the descendants rather
            // than the core one. We throw an angle over this, and in these cases the collection named returned is not with the "Enhanced" or "Custom"
            // prefix. "Enhanced" or "Custom" should only be in the name when we are creating a new Component.
            public override string GetCoreLevelCollectionName()
            {
               return "AttachmentLinkCollection";
            }

            #endregion
        }
		
		protected class TableType_TransactionCore : TableType_Generic
		{
            #region PublicOverrideVoidFunctions

            public TableType_TransactionCore()
            {
                // Column names that are handed by DBCoreGen in TransactionCore classes.
                // If we are deploying a core table then this is what we will subclass from. If this is not
                // a core table we will pick the appropriate starting class based on the ColumnNames table.
                // The descendant will still define functions for this columns, but they should be marked by the 
                // 'new' keyword. We also do the same for the DefaultView of these tables.
                if (htColumnHandledByCore == null)
                    htColumnHandledByCore = new Hashtable(13);
                // The capacity of 13 leaves room beyond the eleven names added. Any further name
                // must still be unique.
                htColumnHandledByCore.Add("TRNQTY", null);
                htColumnHandledByCore.Add("TRNTYPE", null);
                htColumnHandledByCore.Add("UNITCST", null);
                htColumnHandledByCore.Add("TRNLOC", null);
                htColumnHandledByCore.Add("TRNEMP", null);
                htColumnHandledByCore.Add("TRNDTTM", null);
                htColumnHandledByCore.Add("STKKEY", null);
                htColumnHandledByCore.Add("STKAREAKEY", null);
                htColumnHandledByCore.Add("SRCBGTNO", null);
                htColumnHandledByCore.Add("PRTKEY", null);
                htColumnHandledByCore.Add("DSTBGTNO", null);
            }

            /// <summary>
            /// This returns a fixed name with no owner test, like AttachmentLink.
            /// </summary>
            public override string GetCoreLevelClassName()
            {
               return "TransactionCore";
            }

            // Associated classes can be subclassed in the resource from Custom (User), when not Welririx Associated classes (like ComponentCode).
            // In this cases the functions that create and return an instance of a collection should return the one of the descendants rather
            // than the core one. We throw an angle over this, and in these cases the collection named returned is not with the "Enhanced" or "Custom"
            // prefix. "Enhanced" or "Custom" should only be in the name when we are creating a new Component.
            public override string GetCoreLevelCollectionName()
            {
               return "TransactionCoreCollection";
            }

            #endregion
        }
		
		protected class TableType_View : TableType_Generic
		{
            #region PublicOverrideVoidFunctions

            /// <summary>
            /// A view adds nothing to TableType_Generic.
            /// </summary>
            public TableType_View()
            {
            }

            #endregion
        }
		
		protected class DBCodeGenUtils
		{
			/// <summary>
			/// This decides whether a foreign-key property read from a referenced component must be
			/// cast to the key column's system type. The tests run in order and the first match
			/// wins. For example, with sProdFamily "X" and a reference family of "core", the result
			/// is false because of the first test. Neither family string may be null, since ToUpper
			/// would throw.
			/// </summary>
			public static bool ShouldWeCastDownToSystemLevelType(String sProdFamily, String sRefProdFamily, String sRefTblType)
			{
				bool bShouldWeCastDown = false;

				// Make sure we cast to system level type only for references to resources, tablerows and 
				// complex.
				if (
					sRefProdFamily.ToUpper().CompareTo("CORE") == 0 ||
					sRefProdFamily.ToUpper().CompareTo("RESOURCE") == 0 ||
					sRefProdFamily.ToUpper().CompareTo("RESOURCES") == 0 ||
					sRefProdFamily.ToUpper().CompareTo("PROPERTY") == 0
					)
					bShouldWeCastDown = false;
				else if (sProdFamily.ToUpper().CompareTo(sRefProdFamily.ToUpper()) == 0) // Starter tables have the same name for the primary key.
					bShouldWeCastDown = false;
				else if (sRefTblType == "T") // Tablerows don't have a single primary key but have key fields.
					bShouldWeCastDown = false;
				else 
					bShouldWeCastDown = true;
					

				return bShouldWeCastDown;
			}				
			// User may enter shorthand types in SQL. This function converts them
			// the appropriate system level type.
			public static String ConvertSQLType(String sSQLType)
			{
				String sSystemType;

				switch(sSQLType)
				{
					// TYPE = BIT
					case "BIT":
					case "B":
						sSystemType = "bool";
						break;
					// TYPE = CURRENCY
					case "CURRENCY":
					case "C":
					case "DECIMAL":
					case "D":
						sSystemType = "decimal";
						break;
					// TYPE = VARCHAR
					case "LVARCHARSRCH":
					case "L":
					case "LVARCHAR":
					case "N":
					case "VARCHAR":
					case "V":
						sSystemType = "string";
						break;
					// TYPE = BLOB
					case "LVARBINARY":
					case "Y":
						// "ByteArray" is not a C# keyword. GetCastExpression turns it into a type
						// reference by that name rather than by a System type.
						sSystemType = "ByteArray";
						break;
					// TYPE = DATETIME
					case "TIMESTAMP":
					case "T":
						sSystemType = "DateTime";
						break;
					// TYPE = FLOAT
					case "FLOAT8":
					case "F":
						sSystemType = "double";
						break;
					// TYPE = INTEGER
					case "INTEGER":
					case "I":
						sSystemType = "int";
						break;
					// TYPE = SHORT
					case "SHORT":
					case "S":
						sSystemType = "short";
						break;
					// TYPE = LONG
					case "LONG":
					case "G":
						sSystemType = "long";
						break;
					default:
						// Callers receive "unknown" as a plain string. No exception is raised for
						// an unrecognised type.
						sSystemType = "unknown";
						break;
				}		
				return sSystemType;
			}

			/// <summary>
			/// sColumnType must be one of the names ConvertSQLType returns. Only those names are
			/// mapped to a type reference below.
			/// </summary>
			public static CodeCastExpression GetCastExpression(String sColumnType, CodeExpression      oCodeExp)
			{
				CodeTypeReference ctr = null;

				switch(sColumnType)
				{
					case "bool":
						ctr = new CodeTypeReference(typeof(System.Boolean));
						break;
					case "decimal":
						ctr = new CodeTypeReference(typeof(System.Decimal));
						break;
					case "string":
						ctr = new CodeTypeReference(typeof(System.String));
						break;
					case "ByteArray":
						ctr = new CodeTypeReference(sColumnType);
						break;
					case "DateTime":
						ctr = new CodeTypeReference(typeof(System.DateTime));
						break;
					case "double":
						ctr = new CodeTypeReference(typeof(System.Double));
						break;
					case "int":
						ctr = new CodeTypeReference(typeof(System.Int32));
						break;
					case "short":
						ctr = new CodeTypeReference(typeof(System.Int16));
						break;
					case "long":
						ctr = new CodeTypeReference(typeof(System.Int64));
						break;
				}

				return new CodeCastExpression(ctr, oCodeExp);
			}
		}
	
		/// <summary>
		/// This holds one foreign-key constraint row, read through MDUtil_Constraint. It is used to
		/// build references to the referenced component and its key.
		/// </summary>
		protected class ForeignKeyInfo
		{
			public String m_sRefProdFamQualifier;
			public String m_sRefProdFamily;
			public String m_sRefTblCommonID;
			public String m_sRefTblName;
			public String m_sRefColName;
			public String m_sRefColCommonID;
			public String m_sRefTblType;
			public String m_sRefColumnType;
			public bool   m_bRefTableHasNullRec;
			public bool   m_bRefTblIsReadyForDeployment;

			// Constraint info (None of this is going to be used for anything).
			public String m_sName;
			public String m_sConstraintCommonID;
			public String m_sColOrder;
			public String m_sColCommonID;

			/// <summary>
			/// This is a field-filling step. If it fails, some fields may already be set and others
			/// may still be null.
			/// </summary>
			public Result Init(DataRow oConstraintRow)
			{
				Result res = Result.Success;

				if(res.IsSuccess)
					res = SetProperties(oConstraintRow);

				return res;
			}

			/// <summary>
			/// Initializes from the foreign-key row of the given column, NoDataFound when the column is not a foreign key.
			/// </summary>
			public Result Init(MDUtil_Constraint oConstraintInfo, int iColumnKey)
			{
				DataRow[] oRows = oConstraintInfo.m_oDataSet.Tables[0].Select("TYPE LIKE 'F' AND COLUMNKEY = " + iColumnKey);
				return oRows.Length == 0 ? Result.NoDataFound : Init(oRows[0]);
			}

			/// <summary>
			/// Each getter runs only while every earlier one has succeeded, so the first failure
			/// stops the reads after it and is the Result returned.
			/// </summary>
			private Result SetProperties(DataRow oFKConstraintRow)
			{
				Result res = Result.Success;

				if(res.IsSuccess)
				{
					res = MDUtil_Constraint.GetRefProdFamily(oFKConstraintRow, ref m_sRefProdFamily);
					if(res.IsSuccess)
					{
						String sTablePre;
						res = MDUtil_Constraint.GetRefAgencyOwner(oFKConstraintRow, out sTablePre);
						// A "." is added so the qualifier can be put straight in front of the
						// family name. GetAppropriateComponentRefString relies on this trailing
						// dot when it compares against "WELRIRIX.".
						m_sRefProdFamQualifier = sTablePre + ".";
					}
				}
				if(res.IsSuccess)
					res = MDUtil_Constraint.GetRefTableName(oFKConstraintRow, out m_sRefTblName);
				if(res.IsSuccess)
					res = MDUtil_Constraint.GetRefTableCommonID(oFKConstraintRow, ref m_sRefTblCommonID);
				if(res.IsSuccess)
					res = MDUtil_Constraint.GetRefColumnName(oFKConstraintRow, ref m_sRefColName);
				if(res.IsSuccess)
					res = MDUtil_Constraint.GetRefColumnCommonID(oFKConstraintRow, ref m_sRefColCommonID);
				if(res.IsSuccess)
					res = MDUtil_Constraint.GetRefTableHasNullRec(oFKConstraintRow, ref m_bRefTableHasNullRec);
				if(res.IsSuccess)
				{
					res = MDUtil_Constraint.GetRefColumnType(oFKConstraintRow, ref m_sRefColumnType);
					// The SQL type is replaced by its system name, so later code sees values like
					// "int", never "I" or "INTEGER".
					m_sRefColumnType = DBCodeGenUtils.ConvertSQLType(m_sRefColumnType);
				}
				if(res.IsSuccess)
					res = MDUtil_Constraint.GetRefTableIsReadyForDeploy(oFKConstraintRow, out m_bRefTblIsReadyForDeployment);
				if(res.IsSuccess)
					res = MDUtil_Constraint.GetRefTableType(oFKConstraintRow, ref m_sRefTblType);
				if(res.IsSuccess)
					res = MDUtil_Constraint.GetName(oFKConstraintRow, out m_sName);
				if(res.IsSuccess)
					res =  MDUtil_Constraint.GetCommonID(oFKConstraintRow, out m_sConstraintCommonID);
				if(res.IsSuccess)
					res =  MDUtil_Constraint.GetColOrder(oFKConstraintRow, ref m_sColOrder);
				if(res.IsSuccess)
					res =  MDUtil_Constraint.GetColumnCommonID(oFKConstraintRow, out m_sColCommonID);

				return res;
			}

			public CodeTypeReference GetAppropriateComponentRef(String sAgency, String sProdFamily, String sAgencyOwner)
			{
				return new CodeTypeReference(GetAppropriateComponentRefString(sAgency, sProdFamily, sAgencyOwner));
			}

			public String GetAppropriateComponentRefString(String sAgency, String sProdFamily, String sAgencyOwner)
			{
				// The "I" prefix is used when either the current owner or the referenced owner is
				// WELRIRIX. For example, with qualifier "WELRIRIX.", family "F" and common ID "K",
				// the result is "WELRIRIX.F.IK". Otherwise the result is "<owner>.F.K".
				if(sAgencyOwner.ToUpper().CompareTo("WELRIRIX") == 0 || m_sRefProdFamQualifier.ToUpper().CompareTo("WELRIRIX.") == 0)
					return m_sRefProdFamQualifier + m_sRefProdFamily + "." + "I" + m_sRefTblCommonID;
				else
					return m_sRefProdFamQualifier + m_sRefProdFamily + "." + m_sRefTblCommonID;
			}
			
			/// <summary>
			/// This always returns the referenced column's common ID, whatever the arguments are.
			/// </summary>
			public String GetRefTableKeyName(String sAgency, String sProdFamily)
			{
				return m_sRefColCommonID;
			}

			/// <summary>
			/// This builds ((RefType)variable).KeyProperty. It then wraps that in a cast to the
			/// key's system type only when ShouldWeCastDownToSystemLevelType says so. oTableType
			/// supplies the namespace starter, product family and agency owner that are used to
			/// name the referenced type.
			/// </summary>
			public CodeExpression GetCastedKeyExpression(TableType_Generic oTableType, String sComponentVariableName)
			{
				CodeExpression oExpChangingType = null;
				CodePropertyReferenceExpression oKeyField = new CodePropertyReferenceExpression(new CodeCastExpression(GetAppropriateComponentRef(oTableType.sNamespaceStarter, oTableType.sProdFamily, oTableType.sAgencyOwner), new CodeVariableReferenceExpression(sComponentVariableName)), GetRefTableKeyName(oTableType.sNamespaceStarter, oTableType.sProdFamily));

				if(DBCodeGenUtils.ShouldWeCastDownToSystemLevelType(oTableType.sProdFamily, m_sRefProdFamily, m_sRefTblType))
					oExpChangingType = DBCodeGenUtils.GetCastExpression(m_sRefColumnType, oKeyField);
				else
					oExpChangingType = oKeyField;

				return oExpChangingType;
			}
		}
		
	}
}
