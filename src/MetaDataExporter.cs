/*
 * Exports database meta-data and per-agency licensing data as XML deployment files, passing each
 * file through RC4Engine.WriteXML_FromDataSet, which receives the encryption flag.
 * CreateDeploymentFiles first normalises empty defaults, then runs validation and wipes the output
 * folders. It then writes one folder of meta-data files per product family and finally writes SQL
 * Server and Oracle CREATE scripts. WriteOutLicensingFiles recreates only ExportData and dumps the
 * configured export tables into it. It then walks the license rows in agency order and builds
 * license, mapping, access group and access item files for each agency. Folder paths, the
 * statement generator, the RC4 engine and the unlicensed-family list are fields that earlier calls
 * fill in and later calls use.
 */
#region namespaces

using System;
using System.Collections;
using System.Collections.Specialized;

using System.IO;
using System.Xml;

using Welririx.Core;
using Welririx.Core.Data;

using System.Data;
using System.Globalization;

#endregion

namespace Welririx.MetaData

{
	/// <summary>
	/// Exports meta-data and licensing information to XML deployment files.
	/// </summary>
	public class MetaDataExporter
	{
		#region constructor

		/// <summary>
		/// Constructs a MetaDataExporter and sets up the output directories.
		/// </summary>
		/// <param name="sOutputDirectory">Directory Path to ouput files to</param>
		public MetaDataExporter(System.String sOutputDirectory) : base()
		{
			// Building with a path deletes and recreates the output folder and its three
			// subfolders at once, so anything already there is lost.
			SetDirectory(sOutputDirectory);
		}

		/// <summary>
		/// Leaves every path field null; WriteOutLicensingFiles and CreateDeploymentFiles set the
		/// paths they need before writing.
		/// </summary>
		public MetaDataExporter()
		{
			// Empty Constructor.
		}
		#endregion

		#region privateMemmbers

    #region privateFields

    /// <summary>
    /// Folder paths set by SetDirectory (ExportData also by SetLicensingDirectoriesOnly); each ends
    /// in a backslash, so callers append file or folder names directly.
    /// </summary>
    private String m_sPath_ProductFamilies;
    private String m_sPath_ExportData;
    private String m_sPath_GeneralFiles;
    /// <summary>
    /// Written as the version attribute of the DEPLOYMENT element that WriteTableAsXmlFile adds to
    /// unencrypted export files.
    /// </summary>
    private String m_sDeploymentVersion = "0";
    /// <summary>
    /// Created and initialised lazily in CreateDeploymentFiles; GenerateMetaDataCreateFile and
    /// WriteOutProductFamilies use it without a null check, so they depend on that call running
    /// first.
    /// </summary>
    private CDBStmtGen m_statementGenerator;
    /// <summary>
    /// Shared writer for every XML output, created on first use by whichever method needs it.
    /// </summary>
    private RC4Engine m_oRC4Engine;
    /// <summary>
    /// Cache of product families that have no system license; filled by the first
    /// AddNonLicensedProductFamiliesToMapping call and reused for every later agency.
    /// </summary>
    private StringCollection m_oUnlicensedProductFamilies = null;
    /// <summary>
    /// Multi-valued license strings such as "A|B" are split on this character, both when linking
    /// families to licenses and when checking access groups.
    /// </summary>
    private Char[] licenseSeparator = new Char[] { '|' };
    
    #endregion

    #region PrivateMethods

    /// <summary>
    /// Builds the licensing deployment for every agency. The agency license query is ordered by
    /// agency key, so rows for one agency arrive together. Rows accumulate in the license and
    /// mapping datasets until the key changes, and the finished agency is then written out and the
    /// datasets are emptied. Any failing step stops further work and its Result is returned.
    /// </summary>
    public Result WriteOutLicensingFiles(string sOutputDirectory, CDBProvider oProvider, bool bEncrypt, bool b804Export)
    {
      Result result = Result.Success;
        
      DataSet oLicDataSet = null;
      DataSet oLicDetailDataSet = null;
      DataSet oMapDataSet = null;
      Hashtable AgencyLicenseTable = new Hashtable();      
      DataSet oDsAllLicenses = null;
      int iAgencyKey = 0;
      String sAgency = "";
      // Per-agency counter, reset to 1001 at each agency change and incremented before each use,
      // so an agency's license keys start at 1002.
      int iLicenseKey = 1001;      
      string sqlLicenseSelect = "SELECT AGLI.AGENCYKEY, AGLI.CLISEATS, AGLI.SRVSEATS, AGLI.EXPDATE, AGLI.LICENSE, AG.AGENCYID AGENCYNAME FROM HITS.IMSV7.ZAGNLIC8 AGLI, HITS.IMSV7.ZAGENCY AG WHERE AGLI.AGENCYKEY = AG.AGENCYKEY ORDER BY AG.AGENCYKEY, AGLI.LICENSE";
      // Filtering on key 0 is meant to supply the column layout of CORE_LICENSE.LICENSE;
      // AddLicenseToDataSet then fills LICENSEKEY, LICENSENAME, LICENSETYPE and LICENSECONTENT
      // rows into this table.
      string sqlBaseLicenseSelect = "SELECT * FROM CORE_LICENSE.LICENSE WHERE LICENSEKEY = 0";
      // Aliases PRODUCTFAMILY columns as AGENCYKEY, LICENSENAME and PRODUCTFAMILY so the result
      // serves as the mapping table layout that the loop and
      // AddNonLicensedProductFamiliesToMapping fill.
      string sqlMappingSelect = "SELECT PF.PRODFAMILYKEY AGENCYKEY, PF.NAME LICENSENAME, PF.NAME PRODUCTFAMILY FROM METADATA.PRODUCTFAMILY PF WHERE PRODFAMILYKEY = 0";
      

      #region Get product license link
      // Builds the family-to-license link table (one row per family and single license) that the
      // mapping step below scans for each license row.
      result = CreateProductLicenseLink( oProvider, out oDsAllLicenses );
      #endregion

      #region get licensing information

      result = DataServices.ExecSQL(oProvider, sqlLicenseSelect, null, out oLicDataSet);

      // Get our base license template.
      if (result.IsSuccess)
      {
        result = DataServices.ExecSQL(oProvider, sqlBaseLicenseSelect, null, out oLicDetailDataSet);
      }

      // Base Mappings table.
      if (result.IsSuccess)
      {
        result = DataServices.ExecSQL(oProvider, sqlMappingSelect, null, out oMapDataSet);
      }

      if (result.IsSuccess)
      {
        // Deletes and recreates ExportData before anything is written there, so files from an
        // earlier run do not survive.
        result = SetLicensingDirectoriesOnly(sOutputDirectory);
      }
      if (result.IsSuccess)
      {
        // Writes the configured export tables into ExportData before the per-agency subfolders are
        // created.
        result = this.WriteOutExportFiles(oProvider, bEncrypt);
      }
      if (result.IsSuccess)
      {
        // Steps are chained on result; the check at the end of the body breaks out on the first
        // failure, and the final agency write is then skipped too.
        foreach (DataRow dataRow in oLicDataSet.Tables[0].Rows)
        {
          // On the first row iAgencyKey is still 0, so this branch runs, but sAgency is empty and
          // nothing is written; it only records the first agency key.
          if (oProvider.GetInt(dataRow["AGENCYKEY"]) != iAgencyKey)
          {              
            // Before looping to next agency spit out all the license file for that agency.
            iLicenseKey = 1001;

            // sAgency still holds the previous agency's name here because it is only reassigned
            // further down, so the files go to the agency that just finished.
            if (result.IsSuccess && sAgency.Length > 0)
            {
              result = SpitOutAnAgencysLicenseFiles(sAgency, iAgencyKey, oProvider, oLicDetailDataSet, 
                                                    oMapDataSet, bEncrypt, b804Export);
              
              // Emptying rows but keeping the tables preserves their columns for the next agency's
              // rows.
              oLicDetailDataSet.Tables[0].Rows.Clear();
              oMapDataSet.Tables[0].Rows.Clear();              
              AgencyLicenseTable.Clear();    
            }

            if (result.IsSuccess)
            {
              // Only after the previous agency has been written is the key moved on, so license
              // and mapping rows below carry the new agency key.
              iAgencyKey = oProvider.GetInt(dataRow["AGENCYKEY"]); 
            }            
          }
         
          if (result.IsSuccess)
          {            
            // Missing (DBNull) columns leave these defaults: empty strings, and DateTime.MinValue
            // for the expiry.
            string sClientLicNum = "";
            string sServerLicNum = "";
            DateTime oLicExpire = DateTime.MinValue;
            string sLicenseName = "";
                       
            #region Retrieve data Rows and Content

            if (dataRow["CLISEATS"] != System.DBNull.Value)
            {
              sClientLicNum = dataRow["CLISEATS"].ToString();
            }

            if (dataRow["SRVSEATS"] != System.DBNull.Value)
            {
              sServerLicNum = dataRow["SRVSEATS"].ToString();          
            }            
            
            if (dataRow["LICENSE"] != System.DBNull.Value)
            {
              sLicenseName = dataRow["LICENSE"].ToString();
            }

            if (dataRow["AGENCYNAME"] != System.DBNull.Value)
            {
              sAgency = dataRow["AGENCYNAME"].ToString();
            }

            if (dataRow["EXPDATE"] != System.DBNull.Value)
            {
              oLicExpire = (DateTime)dataRow["EXPDATE"];
            }			
			
            #endregion
              
            // Add to license dataset.
            if (!AgencyLicenseTable.Contains(sLicenseName + "Client"))
            {              
              // Each license name gets at most one Client entry per agency; the tracking table key
              // is the name plus "Client". For example, licenses A then B for one agency yield
              // keys 1002 (A Client), 1003 (A Server), 1004 (B Client) and 1005 (B Server).
              ++iLicenseKey;
              result = AddLicenseToDataSet( iAgencyKey.ToString(), sClientLicNum, oLicExpire, sLicenseName, 
                                            "Client", iLicenseKey, oLicDetailDataSet);
              AgencyLicenseTable.Add(sLicenseName + "Client", sLicenseName + "Client");
            }            
				
            // create license key corresponding to service product license type.
            if (result.IsSuccess && !AgencyLicenseTable.Contains(sLicenseName + "Server"))
            {              
              // Server entries share the expiry and name with the Client entry but carry the
              // SRVSEATS count and the next key.
              ++iLicenseKey;              
              result = AddLicenseToDataSet( iAgencyKey.ToString(),sServerLicNum, oLicExpire, sLicenseName, 
                                            "Server", iLicenseKey, oLicDetailDataSet);
              AgencyLicenseTable.Add(sLicenseName + "Server", sLicenseName + "Server");
            }
               
            // Add to the mapping dataset.
            if (result.IsSuccess)
            {
              // Adds one mapping row per product family whose split license list contains this
              // exact license name; the comparison is case-sensitive string equality.
              DataTable productLicenseLinkDT = oDsAllLicenses.Tables[0];
              foreach (DataRow productLicenseLinkRow in productLicenseLinkDT.Rows)
              {
                String license = productLicenseLinkRow[productLicenseLinkDT.Columns.IndexOf( "LICENSE" )] as String;
                if (sLicenseName.Equals(license))
                {
                  String productFamily = productLicenseLinkRow[productLicenseLinkDT.Columns.IndexOf("NAME")] as String;

                  DataRow oMapDataRow = oMapDataSet.Tables[0].NewRow();
                  if (oMapDataRow != null)
                  {
                    oMapDataRow["AGENCYKEY"] = iAgencyKey;
                    oMapDataRow["LICENSENAME"] = sLicenseName;
                    oMapDataRow["PRODUCTFAMILY"] = productFamily;
                    oMapDataSet.Tables[0].Rows.Add(oMapDataRow);            
                  }
                }
              }                 
            }
          }
          if (result.HasFailed)
          {
            break;
          }
         
        }
      }
      // Need to take care of writing out for the last agency.
      if (result.IsSuccess && sAgency.Length > 0)
      {
        // The loop only writes an agency when the next agency starts, so the last agency seen is
        // written here.
        result = SpitOutAnAgencysLicenseFiles(sAgency, iAgencyKey, oProvider, oLicDetailDataSet,
                                          oMapDataSet, bEncrypt, b804Export);        
      }
      #endregion

      return result;
    } 

    /// <summary>
    /// Returns a two-column table (NAME, LICENSE) built from METADATA.PRODUCTFAMILY. Each family's
    /// SYSTEMLICENSENAME is split on '|' so that one row exists per license. For example, family
    /// "X" with "A|B" gives rows (X, A) and (X, B).
    /// </summary>
    private Result CreateProductLicenseLink(CDBProvider oProvider, out DataSet ProductLicenseLink)
    {
      Result isResult = Result.Success;
      DataSet allProductFamilies = null;
      ProductLicenseLink = new DataSet();
      {
        // The table is created before the query runs, so callers get an empty LINK table even when
        // the query fails or returns nothing.
        DataTable linkTable = ProductLicenseLink.Tables.Add("LINK");
        if (linkTable != null)
        {
          linkTable.Columns.Add( "NAME" );
          linkTable.Columns.Add( "LICENSE" );
        }
      }
 
    
      string sql = "SELECT NAME, SYSTEMLICENSENAME FROM MetaData.PRODUCTFAMILY";
      isResult = DataServices.ExecSQL(oProvider, sql, null, out allProductFamilies);      
      
      if (isResult.IsSuccess && 
        allProductFamilies != null && allProductFamilies.Tables.Count > 0)
      {        
        DataTable dataTable = allProductFamilies.Tables[0];
        foreach (DataRow dataRow in dataTable.Rows)
        {
          String productFamily = dataRow[dataTable.Columns.IndexOf( "NAME" )] as String;
          String licenseString = dataRow[dataTable.Columns.IndexOf( "SYSTEMLICENSENAME" )] as String;
                    
          // Families with a null, empty or single-space name, or with no license string, are left
          // out of the link table.
          if (productFamily != null &&
            productFamily.Length > 0 && 
            !productFamily.Equals(" ") && 
            licenseString != null && 
            licenseString.Length > 0)
          {
            String [] allLicenses = licenseString.Split(licenseSeparator);            
            foreach (String singleLicense in allLicenses) 
            {
              DataRow productLicenseLink = ProductLicenseLink.Tables[0].NewRow();           
              productLicenseLink["NAME"] = productFamily; 
              productLicenseLink["LICENSE"] = singleLicense;   
              ProductLicenseLink.Tables[0].Rows.Add(productLicenseLink);                                       
            } 
          }
        }        
      }

      return isResult;
    } 
     
    /// <summary>
    /// Turns one license entry into an encrypted string through a PurchasedLicense component. The
    /// agency, name, type, seat count and expiry go in as a hashtable, and the result is appended
    /// as a new row of the license dataset. iLicenseKey is stored as text in LICENSEKEY.
    /// </summary>
    private Result AddLicenseToDataSet(string myAgen, String sLicNum, DateTime oLicExpire, String sLicenseName, String sLicenseType, int iLicenseKey, DataSet oLicenseDataSet)
    {
      Result result = Result.Success;
      String encrlc = null; 
      Hashtable hashTable = new Hashtable();                                     

      hashTable.Add("Agency", myAgen);
      hashTable.Add("Name", sLicenseName);
      hashTable.Add("Type", sLicenseType);
      hashTable.Add("Licnumber", sLicNum);
      hashTable.Add("Expire", oLicExpire);

      Welririx.Core.Business.IComponent purchasedLicense = null;
      // The component is created by type name at run time and cast to IPurchasedLicense, which
      // produces the encrypted LICENSECONTENT string.
      result = ServerApplication.NewProviderlessComponent("Welririx.Core.License.PurchasedLicense", ref purchasedLicense);
      if (purchasedLicense != null)
      {
        Welririx.Core.License.IPurchasedLicense myLic = (Welririx.Core.License.IPurchasedLicense) purchasedLicense;
        result = myLic.getEncryptStr(hashTable, ref encrlc);
      }
      if (result.IsSuccess)
      {
        DataRow oLicenseDR = oLicenseDataSet.Tables[0].NewRow();
        if (oLicenseDR != null)
        {
          oLicenseDR["LICENSEKEY"] = iLicenseKey.ToString();
          oLicenseDR["LICENSENAME"] = sLicenseName;
          oLicenseDR["LICENSETYPE"] = sLicenseType;
          oLicenseDR["LICENSECONTENT"] = encrlc;
          oLicenseDataSet.Tables[0].Rows.Add(oLicenseDR);                       
        }       
      }
      return result;     
    }

    /// <summary>
    /// Writes one agency's folder under ExportData, named after the agency. The order is: create
    /// the folder, complete the mapping, then fetch and filter access groups and items.
    /// Properties.txt is written next, then four files: License, Mapping, ACCESSGROUPS and
    /// ACCESSITEMS. Each file is written only if every earlier step succeeded.
    /// </summary>
    private Result SpitOutAnAgencysLicenseFiles(string sAgencyName, int iAgencyKey, CDBProvider oProvider, DataSet oLicenseDataSet,
                                                DataSet oMappingDataSet, bool bEncrypt, bool b804Export)
    {
      Result result = Result.Success;
      DataSet oAGDataSet = null;
      DataSet oAIDataSet = null;


      XmlDocument doc = new XmlDocument();      
      // m_sPath_ExportData ends in a backslash, so this becomes ExportData\<agency name>.
      string sAgencyDir =  this.m_sPath_ExportData + sAgencyName;
    
      // Setup the directory.
      if (!Directory.Exists(sAgencyDir))
      {
        Directory.CreateDirectory(sAgencyDir);
      }
      // Get the Access Group and Access Items.  Also add non-licensed Items to the map file.
      result = FinalizeMappingDataWithNonLicensedItems(  iAgencyKey, oProvider, oMappingDataSet, b804Export, 
                                                       out oAGDataSet, out oAIDataSet);

      // Browser Properties File.
      if (result.IsSuccess)
      {
        // Fails with a 29011 error when the agency has no locale, which stops this agency's four
        // data files from being written.
        result = OutputPropertiesFile(sAgencyName, iAgencyKey, oProvider);
      }

      if (result.IsSuccess)
      {
        string lfname = sAgencyDir + "\\Core_License.License";
        string mfname = sAgencyDir + "\\Mapping";
        string agfname = sAgencyDir + "\\Core_AccessControl.ACCESSGROUPS";
        string aifname = sAgencyDir + "\\Core_AccessControl.ACCESSITEMS";

        // The engine is created lazily here as well as in the other writer methods, so whichever
        // runs first creates it.
        if (m_oRC4Engine == null)
        {
          m_oRC4Engine = new RC4Engine();
        }
        result = m_oRC4Engine.WriteXML_FromDataSet(oLicenseDataSet, lfname, bEncrypt);
        if (result.IsSuccess)
        {
          result = m_oRC4Engine.WriteXML_FromDataSet(oMappingDataSet, mfname, bEncrypt);
        }

        if (result.IsSuccess)
        {
          result = m_oRC4Engine.WriteXML_FromDataSet(oAGDataSet, agfname, bEncrypt);
        }       

        if (result.IsSuccess)
        {
          result = m_oRC4Engine.WriteXML_FromDataSet(oAIDataSet, aifname, bEncrypt);
        }       
      }    

      return result;
    }

    /// <summary>
    /// Appends the unlicensed families to the agency's mapping. It then loads every access group
    /// and access item and trims both to what the agency's licenses allow. The out datasets stay
    /// null if a step fails.
    /// </summary>
    private Result FinalizeMappingDataWithNonLicensedItems(int iAgencyKey, CDBProvider oProvider, DataSet oMappingDataSet, 
                                                           bool b804Export, out DataSet oAGDataSet, 
                                                           out DataSet oAIDataSet)
    {
      Result result = Result.Success;
      oAGDataSet = null;      
      oAIDataSet = null;      
      
      // Add to the mapping dataset.
      result = AddNonLicensedProductFamiliesToMapping(oProvider, iAgencyKey, oMappingDataSet);
      if (result.IsSuccess)
      {        
        String accessGroupSql, accessItemSql;
        // The 804 variant selects an explicit column list for groups and keeps only access items
        // whose LOVERSION is null, empty or starts with "8.0.4"; otherwise all columns and all
        // items are exported.
        if (b804Export)
        {
          accessGroupSql = "SELECT ADDBY, ADDDTTM, DISPLAY, GROUPKEY, GROUPNAME, MODBY, MODDTTM, PARENTKEY, " +
                                  "SOURCEGRPKEY, SYSTEMLICENSE FROM HITS.CORE_ACCESSCONTROL.ACCESSGROUPS " +
                           "ORDER BY SYSTEMLICENSE";
          accessItemSql = "SELECT ACCESSGROUPKEY, ACCESSID, ACCESSNAME, ADDBY, ADDDTTM, GROUPPERMISSION, MODBY, MODDTTM, " +
                                  "SOURCEID FROM HITS.CORE_ACCESSCONTROL.ACCESSITEMS " + 
                           "WHERE (LOVERSION IS NULL OR LOVERSION='' OR LOVERSION LIKE '8.0.4%')";
        }
        else
        {
          accessGroupSql = "SELECT * FROM HITS.CORE_ACCESSCONTROL.ACCESSGROUPS " + 
                           "ORDER BY SYSTEMLICENSE";
          accessItemSql = "SELECT * FROM HITS.CORE_ACCESSCONTROL.ACCESSITEMS";        
        }
        Hashtable licenses;
        // The license set includes "" and " ", so groups with a blank license count as licensed.
        result = GetLicenseTable(oProvider, iAgencyKey, out licenses);
        if (result.IsSuccess)
        {
          // Do Access Groups First.
          result = DataServices.ExecSQL(oProvider, accessGroupSql, null, out oAGDataSet);
          if (result.IsSuccess)
          {            
            //this is to setting up the primary key if the access group table.
            DataColumn[] parentGoupPK = new DataColumn[1];
            // The primary key must be set before filtering: Rows.Find in ParentGroupLicensed needs
            // it, and the clone made in GetLicensedAccessGroups copies it, so the later item
            // lookup can use Find as well.
            parentGoupPK[0] = oAGDataSet.Tables[0].Columns["GROUPKEY"];
            oAGDataSet.Tables[0].PrimaryKey = parentGoupPK;
            
            // Items are filtered against the already-filtered groups, so an item whose group was
            // dropped is dropped too.
            oAGDataSet = GetLicensedAccessGroups(oAGDataSet, licenses);
            result = DataServices.ExecSQL(oProvider, accessItemSql, null, out oAIDataSet);
            // License will be taken care of in access groups.
            if (result.IsSuccess)
            {
              oAIDataSet = GetLicensedAccessItems(oAIDataSet, oAGDataSet);
            }            
          }  
        } 
      }
      return result;
    }
    /// <summary>
    /// Keeps only access items whose ACCESSGROUPKEY is a key of a surviving group; Find relies on
    /// the GROUPKEY primary key carried over by Clone.
    /// </summary>
    private DataSet GetLicensedAccessItems(DataSet accessItems, DataSet accessGroups)
    {
      DataSet licensedItems = accessItems.Clone();
      foreach (DataRow dataRow in accessItems.Tables[0].Rows)
      {
        if (accessGroups.Tables[0].Rows.Find(dataRow["ACCESSGROUPKEY"]) != null)
        {
          licensedItems.Tables[0].ImportRow(dataRow);
        }
      }
      return licensedItems;
    }
    /// <summary>
    /// Returns a copy of the group table holding only groups that pass the license check and whose
    /// whole parent chain is licensed. A group with a null SYSTEMLICENSE needs only its parent
    /// chain to pass.
    /// </summary>
    private DataSet GetLicensedAccessGroups(DataSet oAGDataSet, Hashtable licenseTable)
    {
      DataSet licensedGroups = oAGDataSet.Clone();      
      foreach (DataRow dataRow in oAGDataSet.Tables[0].Rows)
      {
        if (dataRow["SYSTEMLICENSE"] == System.DBNull.Value)
        {
          if (ParentGroupLicensed(oAGDataSet, licenseTable, dataRow))
          {
            licensedGroups.Tables[0].ImportRow(dataRow);
          }
          continue;
        }
        // Both conditions are needed: a licensed group under an unlicensed parent is still left
        // out.
        if (IsValidLicense(dataRow["SYSTEMLICENSE"].ToString(), licenseTable) && 
            ParentGroupLicensed(oAGDataSet, licenseTable, dataRow))
        {
          licensedGroups.Tables[0].ImportRow(dataRow);
        }
      }
      return licensedGroups;
    }

    /// <summary>
    /// Walks up PARENTKEY links. A parent key of 1 ends the walk as licensed. Otherwise the parent
    /// row must exist in the same table and hold a valid license, and the check repeats for it. A
    /// parent key that is not found returns false.
    /// </summary>
    private bool ParentGroupLicensed(DataSet dataSet, Hashtable licenseTable, DataRow row)
    {
      // Converter.CastToInt turns the PARENTKEY cell into an int; only a value of 1 ends the
      // recursion here.
      if (1 == Converter.CastToInt(row["PARENTKEY"]))
      {
        return true;
      }

      DataRow parentRow = dataSet.Tables[0].Rows.Find(row["PARENTKEY"]);
      
      // A DBNull parent license becomes "" through ToString, which the license set always
      // contains, so unlicensed parents pass this check.
      if (parentRow != null && IsValidLicense(parentRow["SYSTEMLICENSE"].ToString(), licenseTable) && 
          ParentGroupLicensed(dataSet, licenseTable, parentRow))
      {
        return true;
      }
      else
      {
        return false;
      }
    }

    /// <summary>
    /// Returns true if any '|'-separated part of systemLicense is a key in licenseTable. For
    /// example, "A|B" passes when only B is licensed; "A|" also passes through its empty part.
    /// </summary>
    private bool IsValidLicense(string systemLicense, Hashtable licenseTable)
    {
      String[] singleLicenses = systemLicense.Split(this.licenseSeparator);
      foreach (String singleLicense in singleLicenses)
      {
        if (licenseTable.Contains(singleLicense))
        {
          return true;
        }
      }
      return false;
    }
    
    /// <summary>
    /// Fills a set of the agency's license names, always seeded with "" and " ". The Result of the
    /// query is returned, but the blank entries are present even when the query fails.
    /// </summary>
    private Result GetLicenseTable(CDBProvider provider, 
                                    int agencyKey, 
                                    out Hashtable licenses)
    {
      DataSet dataSet = new DataSet("Licenses");
      // agencyKey is an int, so concatenating it into the SQL yields only digits.
      string sql = "SELECT LICENSE FROM HITS.IMSV7.ZAGNLIC8 WHERE AGENCYKEY = " + agencyKey.ToString();
      Result result = DataServices.ExecSQL(provider, sql, null, out dataSet);

      // Blank licenses are always treated as licensed.
      licenses = new Hashtable();
      licenses.Add("", "1");
      licenses.Add(" ", "1");

      if (result.IsSuccess)
      {
        foreach (DataRow dataRow in dataSet.Tables[0].Rows)
        {
          // The indexer is used instead of Add so a repeated or blank license name overwrites the
          // entry rather than throwing on a duplicate key.
          licenses[dataRow[0].ToString()] = "1";
        }
      }
      return result;
    }
    /// <summary>
    /// Writes the agency's LOCALE value as the single line of Properties.txt in its export folder.
    /// A null locale gives error 29011, and a file error gives a critical 28004 carrying the
    /// exception message.
    /// </summary>
    private Result OutputPropertiesFile(string sAgencyName, int iAgencyKey, CDBProvider oProvider)
    {
      Result result = Result.Success;
      DataSet oDataSet = null;
      string sLocale = null;

      string sAgencyDir = this.m_sPath_ExportData + sAgencyName;
      string sqlLocale = "SELECT LOCALE FROM HITS.IMSV7.ZAGENCY "+
                                "WHERE AGENCYKEY = " + iAgencyKey.ToString();
      result = DataServices.ExecSQL(oProvider, sqlLocale, null, out oDataSet);

      if (result.IsSuccess && !result.IsNoDataFound)
      {
        // The query is for one agency key, so only the first row's first column is read; a DBNull
        // locale leaves sLocale null.
        if ( oDataSet.Tables[0].Rows[0][0] != System.DBNull.Value)
        {
            sLocale = oDataSet.Tables[0].Rows[0][0].ToString();
        }
        if (sLocale == null)
        {
          result = new Result(29011, 
            ResultSeverity.Error, "Agency: " + sAgencyName + " is missing a locality specification "+
            "(IMSV7.ZAGENCY.LOCALE value )");
        }
        else
        {
          try
          {
            // FileMode.Create overwrites any existing Properties.txt.
            TextWriter oTextWriter = new StreamWriter(new FileStream(sAgencyDir+ "/Properties.txt", FileMode.Create));
            oTextWriter.WriteLine(sLocale);
            oTextWriter.Close();
          }
          catch (Exception oException)
          {
            result = new Result(28004, ResultSeverity.Critical, oException.Message);
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Adds a row with a single-space license name for every product family that has no system
    /// license. This makes those families appear in each agency's mapping. The family list is
    /// queried once and cached in the field, so later agencies reuse it.
    /// </summary>
    private Result AddNonLicensedProductFamiliesToMapping(CDBProvider oProvider, int iAgencyKey, DataSet oMappingDataSet)
    {
      Result result = Result.Success;      
      //This will ensure that all non-licensing product family gets mapped 
      //to contain the license mapping
      if (this.m_oUnlicensedProductFamilies == null)
      {
        DataSet allUnlicensedPF = null;
        string sql;
        {
          // Chooses families whose SYSTEMLICENSENAME is null, empty or a single space and which
          // own at least one DBTABLE row with STATUS 3 or 1, sorted by name.
          sql = "SELECT NAME FROM METADATA.PRODUCTFAMILY "+
                  "WHERE (SYSTEMLICENSENAME IS NULL OR SYSTEMLICENSENAME LIKE '' OR SYSTEMLICENSENAME LIKE ' ') AND "+
                  "PRODFAMILYKEY IN (SELECT DISTINCT(PRODFAMILYKEY) FROM METADATA.DBTABLE WHERE STATUS = "+
                  "3 OR STATUS = " +
                  "1) ORDER BY NAME";        
        }

        result = DataServices.ExecSQL(oProvider, sql, null, out allUnlicensedPF);
        if (result.IsSuccess)
        {
          m_oUnlicensedProductFamilies = new StringCollection();
          foreach (DataRow dataRow in allUnlicensedPF.Tables[0].Rows)
          {
            m_oUnlicensedProductFamilies.Add(dataRow["NAME"].ToString());
          }
        }
      }
      if (result.IsSuccess)
      {
        // Runs for every agency, so each agency's mapping gets its own copy of these rows with its
        // own key.
        foreach (string unlicensedProductFamily in m_oUnlicensedProductFamilies)
        {
          DataRow oMapDataRow = oMappingDataSet.Tables[0].NewRow();
          if (oMapDataRow != null)
          {
            oMapDataRow["AGENCYKEY"] = iAgencyKey;
            oMapDataRow["LICENSENAME"] = ' ';
            oMapDataRow["PRODUCTFAMILY"] = unlicensedProductFamily;
            oMappingDataSet.Tables[0].Rows.Add(oMapDataRow);            
          }
        }
      }
      return result;
    }     
    

    
    /// <summary>
    /// Builds the CREATE TABLE and index scripts for the METADATA product family in both SQL Server
    /// and Oracle form. They are written to two text files in GeneralFiles. m_statementGenerator
    /// must already be initialised, which CreateDeploymentFiles does before calling this.
    /// </summary>
    private Result GenerateMetaDataCreateFile(CDBProvider oProvider)
    {
      Result result = Result.Success;
      ArrayList oDependentTables = null;
      ArrayList oCircularRefTables = null;

      String sSqlServerCumCreateTableStmt = "";
      String sOracleCumCreateTableStmt = "";

      // This table key is written first and then skipped in the loop below, so its statements
      // appear once and ahead of the rest.
      int iMetaDataPFKey= 3795;

      StringCollection metaDataProductFamily = new StringCollection();
      metaDataProductFamily.Add("METADATA");
            
      if (result.IsSuccess)
      {        
        // The generator returns the family's table keys in dependency order, so the scripts create
        // referenced tables before the tables that refer to them.
        result = m_statementGenerator.GetTablesInOrderByProdFamilyName(
                 metaDataProductFamily, oProvider, 
                                out oDependentTables, out oCircularRefTables, true, true, false);        
      }
      if (result.IsSuccess)
      {        
        result = AddCreateTableStatementToFile(iMetaDataPFKey, ref sSqlServerCumCreateTableStmt, 
                                                ref sOracleCumCreateTableStmt);
      }
      if (result.IsSuccess)
      {          
        foreach (int iDependentTable in oDependentTables)
        { 
          if (iDependentTable != iMetaDataPFKey)
          {
            result = AddCreateTableStatementToFile(iDependentTable, ref sSqlServerCumCreateTableStmt, 
                                                      ref sOracleCumCreateTableStmt);
            if (result.HasFailed)
            {
              break;
            }
          }
        }
      }
      if (result.IsSuccess)
      {
        // FileMode.Create truncates an existing file, so each run replaces both scripts.
        System.IO.FileStream oSSSQLFileStream = System.IO.File.Open( this.m_sPath_GeneralFiles + "MetaDataCreateStmtsSqlS.txt",
                                                              System.IO.FileMode.Create, System.IO.FileAccess.Write);
        System.IO.StreamWriter oSSSQLStreamWriter = new System.IO.StreamWriter(oSSSQLFileStream);
        oSSSQLStreamWriter.Write(sSqlServerCumCreateTableStmt);
        oSSSQLStreamWriter.Close();         
      }

      if (result.IsSuccess)
      {
        System.IO.FileStream oOracleFileStream = System.IO.File.Open( this.m_sPath_GeneralFiles + "MetaDataCreateStmtsOracle.txt",
          System.IO.FileMode.Create, System.IO.FileAccess.Write);
        System.IO.StreamWriter oOracleStreamWriter = new System.IO.StreamWriter(oOracleFileStream);
        oOracleStreamWriter.Write(sOracleCumCreateTableStmt);
        oOracleStreamWriter.Close();
      }


      return result;
    }

    private Result AddCreateTableStatementToFile(int iTableKey, ref String sSqlServerCumCreateTableStmt, 
                                                  ref String sOracleCumCreateTableStmt)
    {
      Result result = Result.Success;
      string sTableCreateStmt = null;
      string sIndexStmt = null;
      string sEncloseString = null;
      string sCreateTempTableStmt = null;
      result = m_statementGenerator.MakeCreateTableStmt(iTableKey, PlatformVendor.SQL_Server, out sTableCreateStmt, 
                                                          out sEncloseString, out sCreateTempTableStmt);      
      if (result.IsSuccess)
      {
        // The "\r\n\r\n" puts a blank line between the table statement and its index statements.
        sSqlServerCumCreateTableStmt += sTableCreateStmt + "\r\n\r\n";
      }
      if (result.IsSuccess)
      {
        m_statementGenerator.MakeIndexStmts(iTableKey, PlatformVendor.SQL_Server, out sIndexStmt);
      }
      if (result.IsSuccess)
      {
        sSqlServerCumCreateTableStmt += sIndexStmt+ "\r\n" + "/**/" + "\r\n";
      }

      if (result.IsSuccess)
      {
        // The same out variables are reused, so the SQL Server text must already be appended
        // before these calls replace it.
        result = m_statementGenerator.MakeCreateTableStmt(iTableKey, PlatformVendor.Oracle, out sTableCreateStmt, 
                                                            out sEncloseString, out sCreateTempTableStmt);      
      }

      if (result.IsSuccess)
      {
        sOracleCumCreateTableStmt += sTableCreateStmt + "\r\n\r\n";
      }
      if (result.IsSuccess)
      {
        m_statementGenerator.MakeIndexStmts(iTableKey, PlatformVendor.Oracle, out sIndexStmt);
      }
      if (result.IsSuccess)
      {
        sOracleCumCreateTableStmt += sIndexStmt + "\r\n" + "/**/" + "\r\n";        
      }
      return result;
    }
    
    

    /// <summary>
    /// Returns the later of the newest table change and the newest product-family change among the
    /// given table keys. If both are DBNull, the result stays at default(DateTime). For example, a
    /// table max later than the family max returns the table max.
    /// </summary>
    private Result GetMostRecentChange(ArrayList aTableKeys, CDBProvider oProvider, out DateTime oRecentDate)
    {
      Result result = Result.Success;
      
      String sTableKeys = null;
      DataSet oDataSet = null;

      oRecentDate = new DateTime();
      // Builds the IN list; keys 12, 40 and 7 give "12,40,7".
      foreach (int iTableKey in aTableKeys)
      {
        if (sTableKeys == null)
        {
          sTableKeys = iTableKey.ToString();
        }
        else
        {
          sTableKeys += "," + iTableKey.ToString();
        }
      }
      result = StaticHelpers.ExecuteAQuery("SELECT MAX(TBL.LATESTCHANGEDTTM), MAX(PF.MODDTTM) "+
                                            "FROM METADATA.DBTABLE TBL, METADATA.PRODUCTFAMILY PF "+
                                            "WHERE TBL.PRODFAMILYKEY = PF.PRODFAMILYKEY "+
                                            "AND TABLEKEY IN(" + sTableKeys + ")",oProvider, out oDataSet, false);
      if (result.IsSuccess)
      {
        object oTableDate = oDataSet.Tables[0].Rows[0][0];
        object oProdFamDate = oDataSet.Tables[0].Rows[0][1];

        if (oTableDate != System.DBNull.Value)
        {
          DateTime oTableLatestChangeDTM = (DateTime)oTableDate;
          if (oProdFamDate != System.DBNull.Value)
          {
            DateTime oProdFamLatestChangeDTM = (DateTime)oProdFamDate;
            if (oTableLatestChangeDTM  > oProdFamLatestChangeDTM)
            {
              oRecentDate = oTableLatestChangeDTM;
            }
            else
            {
              oRecentDate = oProdFamLatestChangeDTM;
            }
          }
          else
          {
            oRecentDate = oTableLatestChangeDTM;
          }
        }
        else
        {
          if (oProdFamDate != System.DBNull.Value)
          {
            oRecentDate = (DateTime)oProdFamDate;
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Reports the last write time of a family's PRODUCTFAMILY.xml; any exception turns into
    /// NoDataFound.
    /// </summary>
    private Result GetFileDate(string sProductFamily, out DateTime oFileDate)
    {
      Result result = Result.Success;

      oFileDate = new DateTime();
      try
      {
        oFileDate = Directory.GetLastWriteTime(this.m_sPath_ProductFamilies+sProductFamily+"\\PRODUCTFAMILY.xml");
      }
      catch
      {
        result = Result.NoDataFound;
      }

      return result;
    }

    /// <summary>
    /// Deletes and recreates the output root, then ProductFamilies, ExportData and GeneralFiles,
    /// stopping at the first failure. The path fields are set only if all four succeed.
    /// </summary>
    private Result SetDirectory(String sOutputDirectory)
    {
      Result result = Result.Success;

      // The root is recreated first because deleting it also removes its subfolders, which are
      // then created fresh.
      result = this.DeleteAndRecreateDirectory(sOutputDirectory);
      if (result.IsSuccess)
      {
        result = this.DeleteAndRecreateDirectory(sOutputDirectory + "\\ProductFamilies");
      }
      if (result.IsSuccess)
      {
        result = this.DeleteAndRecreateDirectory(sOutputDirectory + "\\ExportData");
      }           
      if (result.IsSuccess)
      {
        result = this.DeleteAndRecreateDirectory(sOutputDirectory + "\\GeneralFiles");
      }         
      if (result.IsSuccess)
      {
        m_sPath_ProductFamilies = sOutputDirectory + "\\ProductFamilies\\";
        m_sPath_ExportData = sOutputDirectory + "\\ExportData\\";
        m_sPath_GeneralFiles = sOutputDirectory + "\\GeneralFiles\\";
      } 
      return result;
    }

    /// <summary>
    /// Used for the licensing run: only ExportData is wiped and recreated, so ProductFamilies and
    /// GeneralFiles under the same root are kept.
    /// </summary>
    private Result SetLicensingDirectoriesOnly(String sOutputDirectory)
    {
      Result result = Result.Success;

      
      result = this.DeleteAndRecreateDirectory(sOutputDirectory + "\\ExportData");
      if (result.IsSuccess)
      {
        m_sPath_ExportData = sOutputDirectory + "\\ExportData\\";
      }
      
      return result;
    }

    /// <summary>
    /// Removes the folder and everything in it (recursive delete), then creates it empty. Any IO
    /// exception becomes a 28004 result with severity Close and an "Invalid Directory" message.
    /// </summary>
    private Result DeleteAndRecreateDirectory(string sDirectoryPath)
    {
      Result result = Result.Success;
      try
      {
        if (Directory.Exists(sDirectoryPath))
        {
          Directory.Delete(sDirectoryPath, true);
        }
        if (!Directory.Exists(sDirectoryPath))
        {
          Directory.CreateDirectory(sDirectoryPath);
        }
      }
      catch (Exception ex)
      {
        result = result.Add(new Result(28004, ResultSeverity.Close, "Invalid Directory: " + ex.Message));
      }
      return result;
    }


		/// <summary>
		/// Get all the product family names from the METADATA.PRODUCTFAMILY table
		/// and return them in a StringCollection.
    /// </summary>
		/// <param name="oProvider">Database provider.</param>
		/// <param name="oProductFamilies">Collection of Product Family Names</param>
		/// <returns>Result of the operation.</returns>
		private Result GetProductFamiliesFromMetaData(CDBProvider oProvider, out StringCollection oProductFamilies)
		{
			Result result = Result.Success;

			DataSet oDataSet = null;
			oProductFamilies = null;

			DataSource ds = new DataSource();
			// DataSource is initialised with the caller's provider before it runs the query.
			result = ds.Init(null, oProvider);
			if (result.IsSuccess)
			{
				result = ds.ExecSQL("SELECT NAME FROM METADATA.PRODUCTFAMILY", ref oDataSet);
			}

			// On NoDataFound the out collection stays null rather than empty.
			if (result.IsSuccess && !result.IsNoDataFound)
			{
				oProductFamilies = new StringCollection();

				foreach (DataRow oDataRow in oDataSet.Tables[0].Rows)
				{
					oProductFamilies.Add(oDataRow[0].ToString());
				}
			}
			return result;
		}

    #endregion

#endregion

		#region PublicMemmbers

      #region public methods
    /// <summary>
    /// Generates XML files that can be used with the AdminManager to import meta-data on 
    /// another SQLServer instance.
    /// </summary>
    /// <param name="sOutputDirectory">Directory to output the xml files to.</param>
    /// <param name="oProvider">Database provider.</param>
    /// <param name="bEncrypt">True to encrypt the xml files.</param>
    /// <param name="sMessageBox">Message describing the outcome for each product family.</param>
    /// <param name="bReadyForReleaseOnly">True to export only tables ready for release.</param>
    /// <param name="sProductFamily">Single product family to export, or null for all.</param>
    /// <returns>Result of the operation.</returns>
    public Result CreateDeploymentFiles(string sOutputDirectory, CDBProvider oProvider, bool bEncrypt, out string sMessageBox, bool bReadyForReleaseOnly, string sProductFamily)
    {
      // Stages run in a fixed order, each only when all before it succeeded. Empty defaults are
      // cleared, validation runs, the statement generator is initialised once, the folders are
      // rebuilt, family files are written and the create scripts come last.
      Result result = Result.Success;
      sMessageBox = "";

		//This is added to set empty string to null so that we don't have to deal with this problem when running any code gen
		result = (StaticHelpers.ExecuteANonQuery("UPDATE METADATA.DBCOLUMN SET DEFAULTVALUE = NULL WHERE DEFAULTVALUE LIKE ''", oProvider));
		if (result.IsSuccess)
		{
			result = (StaticHelpers.ExecuteANonQuery("UPDATE METADATA.DBCONSTRAINT SET ZEQUENCE = NULL WHERE ZEQUENCE LIKE ''", oProvider));
		}
		if (result.IsSuccess)
		{
			// Validation runs after the empty-string cleanup, so it sees NULLs instead of empty
			// values.
			result = StaticHelpers.PreCodeGenAndExportValidation(oProvider, null, 0);
		}
      
      // The generator is created only once per exporter and then reused on later calls.
      if (m_statementGenerator == null && result.IsSuccess)
      {
        m_statementGenerator = new CDBStmtGen();
        result = m_statementGenerator.Init(oProvider);                
      }

      // Setup the directory.
      if (result.IsSuccess)
      {        
        // Every earlier output under sOutputDirectory is deleted here, before any file is written.
        result = SetDirectory(sOutputDirectory);
      }

      if (result.IsSuccess)
      {        
        result = this.WriteOutProductFamilies(oProvider, bEncrypt, out sMessageBox,bReadyForReleaseOnly,sProductFamily);        
      }
      if (result.IsSuccess)
      {
        // Runs after the family files, so the scripts are written into the GeneralFiles folder
        // that SetDirectory just recreated.
        result = this.GenerateMetaDataCreateFile(oProvider);
      }

      return result;
    }

    /// <summary>
    /// For each product family, gets its tables in dependency order and writes up to ten kinds of
    /// meta-data XML into ProductFamilies\&lt;family&gt;\. Each family adds a line to sMessageBox.
    /// If any family reported circular references, sMessageBox is replaced by the circular
    /// reference report at the end.
    /// </summary>
    private Result WriteOutProductFamilies(CDBProvider oProvider, bool bEncrypt, out String sMessageBox,bool bReadyForReleaseOnly, string sProductFamily)
    {
      Result result = Result.Success;      
      StringCollection oProductFamilies = null;
      DataSet oDataSet = null;
      ArrayList oCircularRefTables = new ArrayList();
      sMessageBox = "<br>";
      
      // A null family name exports every family found in METADATA.PRODUCTFAMILY; otherwise only
      // the one given.
      if (sProductFamily == null)
      {
        result = GetProductFamiliesFromMetaData(oProvider, out oProductFamilies);
      }
      else
      {
        oProductFamilies = new StringCollection();
        oProductFamilies.Add(sProductFamily);
      }

      if (result.IsSuccess)
      {          
        foreach (string sProductFamilyName in oProductFamilies)
        {
          ArrayList oDependentTables = null;
          ArrayList oCircularRefTablesThisProdFamily = null;
          string sCommaTableList = null;

          // Families with an empty or single-space name are skipped.
          if (sProductFamilyName == "" || sProductFamilyName == " ")
          {
            continue;
          }
         
          if (result.IsSuccess)
          {            
            StringCollection myPFName = new StringCollection();
            myPFName.Add(sProductFamilyName);
                 
            result = m_statementGenerator.GetTablesInOrderByProdFamilyName(myPFName, oProvider, 
                                      out oDependentTables, out oCircularRefTablesThisProdFamily, true,true,true,bReadyForReleaseOnly);
            // A family with no tables is reported in bold and skipped; no folder is created for
            // it.
            if (result.IsSuccess && oDependentTables.Count == 0)
            {
              sMessageBox += "<b>"+sProductFamilyName+" - No relevant data found.</b><br>";
              continue;
            }
           
            if (result.IsSuccess)
            {          
              // A non-null circular list is kept for the final report and the family gets no
              // folder.
              if (oCircularRefTablesThisProdFamily != null)
              {
                oCircularRefTables.Add( oCircularRefTablesThisProdFamily );
              }
              else
              {
                System.IO.Directory.CreateDirectory(this.m_sPath_ProductFamilies + sProductFamilyName);
              }
              
            }
          }
          // oCircularRefTables accumulates across families, so once any family reports circular
          // references, no further family has files written.
          if (result.IsSuccess && oCircularRefTables.Count == 0)
          {
            // Builds the comma list from the ordered keys; keys 5, 9 and 2 give "5,9,2". The list
            // is reused by every query below.
            sCommaTableList = oDependentTables[0].ToString();
            
            if (result.IsSuccess)
            {
              for (int iCnt = 1; iCnt < oDependentTables.Count; iCnt++)
              {
                sCommaTableList += "," + oDependentTables[iCnt].ToString();
              }
            }
            
            if (result.IsSuccess)
            {
              result = this.GetProdFamilyDataSet(sCommaTableList, oProvider, out oDataSet);
            }
            if (result.IsSuccess)
            {
              result = WriteOutAsXmlFile(this.m_sPath_ProductFamilies + sProductFamilyName + 
                                          "\\PRODUCTFAMILY", oDataSet, sProductFamilyName, bEncrypt);              
            }

            if (result.IsSuccess)
            {
              result = this.GetTableDataSet(sCommaTableList, oProvider, out oDataSet);
            }
            if (result.IsSuccess)
            {
              result = WriteOutAsXmlFile(this.m_sPath_ProductFamilies + sProductFamilyName + 
                                            "\\DBTABLE", oDataSet, sProductFamilyName, bEncrypt);              
            }

            // Checks the DBTABLE result just loaded; DBTABLE_LICENSED is written only when at
            // least one table has a non-null, non-empty SYSTEMLICENSE.
            if (result.IsSuccess && (oDataSet.Tables[0].Columns.Contains("SYSTEMLICENSE")))
            {
               DataSet oLicensedDataSet = null;
               oLicensedDataSet = oDataSet.Clone();
               
               // The DataTable.Select filter keeps the same rows that the SQL condition would;
               // ImportRow copies each into the cloned, empty table.
               DataRow[] selected = oDataSet.Tables[0].Select("SYSTEMLICENSE is not null And SYSTEMLICENSE <> ''");
               foreach (DataRow dr in selected)
                 oLicensedDataSet.Tables[0].ImportRow(dr);
     
               if (oLicensedDataSet.Tables.Count > 0 && oLicensedDataSet.Tables[0].Rows.Count > 0)
               {
                 result = WriteOutAsXmlFile(this.m_sPath_ProductFamilies + sProductFamilyName + "\\DBTABLE_LICENSED", 
                                               oLicensedDataSet, sProductFamilyName, bEncrypt);              

               }

            }



            if (result.IsSuccess)
            {
              StringCollection oLocaleTypes = null;
              // Locale codes are taken from the agencies' LOCALE values, so each distinct locale
              // gets its own DBCOLUMN file.
              result = GetLocaleTypes(oProvider, out oLocaleTypes);
              if (result.IsSuccess)
              {
                // A null locale selects only columns whose LOCALE is a single space; this base
                // file is DBCOLUMN.
                result = this.GetColumnDataSet(null, sCommaTableList, oProvider, out oDataSet);
                if (result.IsSuccess)
                {
                  result = WriteOutAsXmlFile(this.m_sPath_ProductFamilies + sProductFamilyName + 
                                              "\\DBCOLUMN", oDataSet, sProductFamilyName, bEncrypt);              
                }
                if (result.IsSuccess)
                {
                  // Each locale file holds the base single-space columns plus that locale's
                  // columns and is named <locale>DBCOLUMN.
                  foreach (string sLocale in oLocaleTypes)
                  {
                    result = this.GetColumnDataSet(sLocale, sCommaTableList, oProvider, out oDataSet);
                    if (result.IsSuccess )
                    {
                      result = WriteOutAsXmlFile(this.m_sPath_ProductFamilies + sProductFamilyName + 
                                                  "\\" + sLocale + "DBCOLUMN", oDataSet, sProductFamilyName, bEncrypt);              
                    }
                    if (result.HasFailed)
                    {
                      break;
                    }
                  }
                }
              }
            }
            if (result.IsSuccess)
            {
              result = this.GetColumnConstraintLinkDataSet(sCommaTableList, oProvider, out oDataSet);
            }
            if (result.IsSuccess)
            {
              result = WriteOutAsXmlFile(this.m_sPath_ProductFamilies + sProductFamilyName + 
                                          "\\DBCOLUMNCONSTRAINTLINK", oDataSet, sProductFamilyName, bEncrypt);              
            }
            if (result.IsSuccess)
            {
              result = this.GetConstraintDataSet(sCommaTableList, oProvider, out oDataSet);
            }
            if (result.IsSuccess)
            {
              result = WriteOutAsXmlFile(this.m_sPath_ProductFamilies + sProductFamilyName + 
                                            "\\DBCONSTRAINT", oDataSet, sProductFamilyName, bEncrypt);              
            }
            if (result.IsSuccess)
            {
              result = this.GetCheckConstraintDataSet(sCommaTableList, oProvider, out oDataSet);
            }
            if (result.IsSuccess)
            {
              result = WriteOutAsXmlFile(this.m_sPath_ProductFamilies + sProductFamilyName + 
                                          "\\DBCHECKCONSTRAINT", oDataSet, sProductFamilyName, bEncrypt);              
            }
            if (result.IsSuccess)
            {
              result = this.GetColumnIndexLinkDataSet(sCommaTableList, oProvider, out oDataSet);
            }
            if (result.IsSuccess)
            {
              result = WriteOutAsXmlFile(this.m_sPath_ProductFamilies + sProductFamilyName + 
                                          "\\DBCOLUMNINDEXLINK", oDataSet, sProductFamilyName, bEncrypt);              
            }
            if (result.IsSuccess)
            {
              result = this.GetIndexDataSet(sCommaTableList, oProvider, out oDataSet);
            }
            if (result.IsSuccess)
            {
              result = WriteOutAsXmlFile(this.m_sPath_ProductFamilies + sProductFamilyName + 
                                            "\\DBINDEX", oDataSet, sProductFamilyName, bEncrypt);              
            }

            // Stops processing further families on the first failure; the failed family gets no
            // "Files output" line.
            if (result.HasFailed)
            {
              break;
            }
            sMessageBox += sProductFamilyName+" - Files output.<br>";
          }
        }
      }
      if (oCircularRefTables.Count > 0)
      {
        sMessageBox = ReportCircularRefs(oCircularRefTables, oProvider);
      }
      

      return result;
    }
    
    /// <summary>
    /// Same licensing export with the 804 filtering turned off.
    /// </summary>
    public Result WriteOutLicensingFiles(string sOutputDirectory, CDBProvider oProvider, bool bEncrypt)
    {
      return WriteOutLicensingFiles( sOutputDirectory, oProvider, bEncrypt, false );
    }

    /// <summary>
    /// Dumps every table listed in METADATA_EXPORTDATA.TABLEDATA, each filtered by its stored
    /// WHERECLAUSE, into ExportData. It stops at the first table that fails.
    /// </summary>
    private Result WriteOutExportFiles(CDBProvider oProvider, bool bEncrypt)
    {
      Result result = Result.Success;
      DataSet oDataSet = null;

      // Joins each configured table to its DBTABLE and PRODUCTFAMILY rows so both the family name
      // (used as schema owner) and the table name are available.
      string sql = "SELECT PF.NAME PFNAME, TBL.NAME TBLNAME, TD.WHERECLAUSE " +
                   "FROM METADATA_EXPORTDATA.TABLEDATA TD, METADATA.DBTABLE TBL, METADATA.PRODUCTFAMILY PF " +
                   "WHERE TBL.TABLEKEY = TD.TABLEKEY AND PF.PRODFAMILYKEY = TBL.PRODFAMILYKEY";

      result = DataServices.ExecSQL(oProvider, sql, null, out oDataSet);
      if (result.IsSuccess && !result.IsNoDataFound)
      {
        foreach (DataRow oDataRow in oDataSet.Tables[0].Rows)
        {
          string PFName = oDataRow["PFNAME"].ToString();
          string tblName = oDataRow["TBLNAME"].ToString();
          string wClause = oDataRow["WHERECLAUSE"].ToString();
          result = this.WriteTableAsXmlFile(PFName, tblName, wClause, oProvider, bEncrypt);
          if (result.HasFailed)
          {
            break;
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Writes a dataset through the shared RC4 engine to the given path; bEncrypt is passed through
    /// to the engine.
    /// </summary>
    protected Result WriteOutAsXmlFile(string sFilePathAndName, DataSet oDataSet, String sDeploymentVersionTag, bool bEncrypt)
    {
      Result result = Result.Success;

      XmlDocument doc = new XmlDocument();

      if (m_oRC4Engine == null)
      {
        m_oRC4Engine = new RC4Engine();
      }
      result = m_oRC4Engine.WriteXML_FromDataSet(oDataSet, sFilePathAndName , bEncrypt);

      return result;
    }

    private Result GetLocaleTypes(CDBProvider oProvider, out StringCollection oStringCollection)
    {
      Result result = Result.Success;

      DataSet oDataSet = null;
      oStringCollection = new StringCollection();

      // Agencies with an empty LOCALE add no locale.
      string sql = "SELECT DISTINCT(LOCALE) FROM HITS.IMSV7.ZAGENCY WHERE LOCALE <> ''";

      result = DataServices.ExecSQL(oProvider, sql, null, out oDataSet);

      if (result.IsSuccess && !result.IsNoDataFound)
      {
        foreach (DataRow oDataRow in oDataSet.Tables[0].Rows)
        {
          oStringCollection.Add(oDataRow[0].ToString());
        }
      }


      return Result.Success;
    }

    /// <summary>
    /// Runs SELECT * on one table with the given clause appended and writes the rows into
    /// ExportData. Dots in the owner become underscores, so owner "A.B" with table "T" reads A_B.T
    /// and writes A_B.T.xml. No file is written when the query returns NoDataFound.
    /// </summary>
    protected Result WriteTableAsXmlFile(string sTableOwner, string sTableName, String sWhereClause, CDBProvider oProvider, bool bEncrypt)
    {
        Result result = Result.Success;
        DataSet oDataSet = null;
        XmlDocument doc = new System.Xml.XmlDocument();
        XmlNode pRoot = null;

        // sWhereClause is appended as-is after a space, so it must be a complete clause such as
        // "WHERE ..." or empty.
        String sSql = "SELECT * FROM " + sTableOwner.Replace(".", "_") + "." + sTableName + " " + sWhereClause;
        result = DataServices.ExecSQL(oProvider, sSql, null, out oDataSet);

        if (result.IsSuccess && !result.IsNoDataFound)
        {
            String sXmlPath;
            // Unencrypted output is plain DataSet XML with its schema, reloaded so a DEPLOYMENT
            // element can be appended to the root and saved back.
            if (!bEncrypt)
            {
                sXmlPath = this.m_sPath_ExportData + sTableOwner.Replace(".", "_") + "." + sTableName + ".xml";
                oDataSet.WriteXml(sXmlPath, XmlWriteMode.WriteSchema);
                doc.Load(sXmlPath);
                pRoot = doc.DocumentElement;

                pRoot.AppendChild(CreateDeploymentElement(this.m_sDeploymentVersion, null, doc));

                doc.Save(sXmlPath);
            }
            else
            {
                // Encrypted output has no ".xml" extension and no DEPLOYMENT element; the engine
                // writes the dataset as given.
                sXmlPath = this.m_sPath_ExportData + sTableOwner.Replace(".", "_") + "." + sTableName;

                if (m_oRC4Engine == null)
                {
                    m_oRC4Engine = new RC4Engine();
                }
                result = m_oRC4Engine.WriteXML_FromDataSet(oDataSet, sXmlPath, bEncrypt);
            }
        }
        return result;
    }


    /// <summary>
    /// Returns the families that own the listed tables, family key 1 always, and every parent
    /// family whose name followed by "." begins a child family's name. In T-SQL, SUBSTRING with
    /// start 0 returns one character fewer than the length: for child "Core.Lic" and parent "Core",
    /// SUBSTRING(name, 0, 6) is "Core.", which matches "Core" + '.'.
    /// </summary>
    protected Result GetProdFamilyDataSet(String commaTableList, CDBProvider oProvider, out DataSet oDataSet)
    {
      Result result = Result.Success;

      string sql = "SELECT DISTINCT PF.* FROM METADATA.PRODUCTFAMILY PF, METADATA.DBTABLE TBL " +
                   "WHERE (TBL.PRODFAMILYKEY = PF.PRODFAMILYKEY AND TBL.TABLEKEY IN ("+commaTableList+")) " +
                   "OR PF.PRODFAMILYKEY = 1 " +
                   "UNION " +
                   "SELECT DISTINCT PFPARENT.* FROM METADATA.PRODUCTFAMILY PFPARENT, METADATA.PRODUCTFAMILY PFCHILD "+
                   "WHERE PFPARENT.NAME + '.' IN " +
                   "(SELECT DISTINCT SUBSTRING(PFCHILD.NAME, 0, LEN(PFPARENT.NAME)+2) " +
                 "FROM METADATA.PRODUCTFAMILY PFCHILD, METADATA.DBTABLE TBL WHERE (TBL.PRODFAMILYKEY = PFCHILD.PRODFAMILYKEY AND "+
                      "TBL.TABLEKEY IN ("+commaTableList+")));";

      result = DataServices.ExecSQL(oProvider, sql, null, out oDataSet);
      // On failure a second result with the same code and severity is added, carrying the full SQL
      // text for diagnosis.
      if (result.HasFailed)
      {
        result += new Result(result.Code, result.Severity, "See preceding error. Failed on " + sql);
      }
      
      return result;
    }


    /// <summary>
    /// Selects a fixed column list from DBTABLE for the listed keys, including LICENSED and
    /// SYSTEMLICENSE; WriteOutProductFamilies relies on the SYSTEMLICENSE column.
    /// </summary>
    protected Result GetTableDataSet(String commaTableList, CDBProvider oProvider, out DataSet oDataSet)
    {
      Result result = Result.Success;
      
		string sql = "SELECT ADDBY,ADDDTTM,COMMONID,MODBY,MODDTTM,NAME,NULLRECFLAG,OLDKEY,REMARKS,TABLEDESC, TABLEKEY,TABLETYPE,STATUS,LATESTCHANGEDTTM,SYNCHRONIZEDDTTM,PRODFAMILYKEY,LICENSED, SYSTEMLICENSE FROM METADATA.DBTABLE WHERE TABLEKEY IN (" + commaTableList + ");";          
      
      result = DataServices.ExecSQL(oProvider, sql, null, out oDataSet);
                  
      if (result.HasFailed)
      {
        result += new Result(result.Code, result.Severity, "See preceding error. Failed on " + sql);
      }
      return result;
    }


    protected Result GetColumnDataSet(String sLocale, String sCommaTableKeyList, CDBProvider oProvider, out DataSet oDataSet)
    {
      string sql;
      
      sql = "SELECT * FROM METADATA.DBCOLUMN WHERE (";
      // AND binds tighter than OR, so rows with a null TABLEKEY are included whether or not they
      // are ready for deployment.
      sql += "READYFORDEPLOYMENT = 'Y' AND TABLEKEY IN(" + sCommaTableKeyList +") OR TABLEKEY IS NULL) ";

      // Without a locale only columns whose LOCALE is a single space are kept; with one, those
      // plus the locale's own rows.
      if (sLocale == null)
      {
        sql +=  "AND LOCALE LIKE ' ' ";
      }
      else
      {
        // Single quotes in the locale are doubled so the value stays inside the SQL string
        // literal.
        sql +=  "AND (LOCALE LIKE ' ' OR LOCALE LIKE '" + sLocale.Replace("'", "''") +"') ";
      }
      sql += "ORDER BY TABLEKEY;";
      return DataServices.ExecSQL(oProvider, sql, null, out oDataSet);
    }

     


    /// <summary>
    /// Link rows for columns that are ready for deployment and belong to the listed tables.
    /// </summary>
    protected Result GetColumnConstraintLinkDataSet(String sCommaTableKeyList, CDBProvider oProvider, out DataSet oDataSet)
    {
      string sql;

      sql = "SELECT * FROM METADATA.DBCOLUMNCONSTRAINTLINK WHERE ";
      sql += "COLUMNKEY IN (";
      sql +=    "SELECT COLUMNKEY FROM METADATA.DBCOLUMN WHERE READYFORDEPLOYMENT = 'Y' AND ";
      sql +=    "TABLEKEY IN (" + sCommaTableKeyList +"));";
      return DataServices.ExecSQL(oProvider, sql, null, out oDataSet);
    }

    /// <summary>
    /// Constraints reached through the column-constraint links of ready columns in the listed
    /// tables; this matches the rows GetColumnConstraintLinkDataSet exports.
    /// </summary>
    protected Result GetConstraintDataSet(String sCommaTableKeyList, CDBProvider oProvider, out DataSet oDataSet)
    {
      string sql;

      sql = "SELECT * FROM METADATA.DBCONSTRAINT WHERE ";
      sql += "CONSTRAINTKEY IN ( ";
      sql +=    "SELECT CONSTRAINTKEY FROM METADATA.DBCOLUMNCONSTRAINTLINK WHERE ";
      sql +=    "COLUMNKEY IN (";
      sql +=    "SELECT COLUMNKEY FROM METADATA.DBCOLUMN WHERE READYFORDEPLOYMENT = 'Y' AND ";
      sql +=    "TABLEKEY IN (" + sCommaTableKeyList +")));";
      return DataServices.ExecSQL(oProvider, sql, null, out oDataSet);
    }

    /// <summary>
    /// Check constraints attached either to a ready column of the listed tables or directly to one
    /// of the listed tables.
    /// </summary>
    protected Result GetCheckConstraintDataSet(String sCommaTableKeyList, CDBProvider oProvider, out DataSet oDataSet)
    {
      string sql;

      sql = "SELECT * FROM METADATA.DBCHECKCONSTRAINT WHERE ";
      sql += "COLUMNKEY IN (";
      sql +=    "SELECT COLUMNKEY FROM METADATA.DBCOLUMN WHERE READYFORDEPLOYMENT = 'Y' AND ";
      sql +=    "TABLEKEY IN (" + sCommaTableKeyList +"))";	
      sql +=    "OR TABLEKEY IN (" + sCommaTableKeyList +");";	
      return DataServices.ExecSQL(oProvider, sql, null, out oDataSet);
    }

    /// <summary>
    /// Index link rows for ready columns of the listed tables.
    /// </summary>
    protected Result GetColumnIndexLinkDataSet(String sCommaTableKeyList, CDBProvider oProvider, out DataSet oDataSet)
    {
      string sql;
 
      sql = "SELECT * FROM METADATA.DBCOLUMNINDEXLINK WHERE ";
      sql += "COLUMNKEY IN (";
      sql +=    "SELECT COLUMNKEY FROM METADATA.DBCOLUMN WHERE READYFORDEPLOYMENT = 'Y' AND ";
      sql +=    "TABLEKEY IN (" + sCommaTableKeyList +"));";
      return DataServices.ExecSQL(oProvider, sql, null, out oDataSet);
    }

    /// <summary>
    /// Indexes reached through the index links of ready columns, matching the DBCOLUMNINDEXLINK
    /// export.
    /// </summary>
    protected Result GetIndexDataSet(String sCommaTableKeyList, CDBProvider oProvider, out DataSet oDataSet)
    {
      string sql;

      sql = "SELECT * FROM METADATA.DBINDEX WHERE ";
      sql += "INDEXKEY IN ( ";
      sql +=    "SELECT INDEXKEY FROM METADATA.DBCOLUMNINDEXLINK WHERE ";
      sql +=    "COLUMNKEY IN (";
      sql +=    "SELECT COLUMNKEY FROM METADATA.DBCOLUMN WHERE READYFORDEPLOYMENT = 'Y' AND ";
      sql +=    "TABLEKEY IN (" + sCommaTableKeyList +")));";

      return DataServices.ExecSQL(oProvider, sql, null, out oDataSet);
    }

    /// <summary>
    /// Builds a DEPLOYMENT element with date and version attributes, plus productfamily when one is
    /// given. The element is returned unattached, so the caller appends it where needed.
    /// </summary>
    protected XmlNode CreateDeploymentElement(string version, String productFamily, XmlDocument deploymentDoc)
    {
      XmlNode deploymentNode = deploymentDoc.CreateElement( "DEPLOYMENT" );
      XmlAttribute attribute = null;

      // Date
      attribute = deploymentDoc.CreateAttribute("date");
      DateTime today = System.DateTime.Today;
      // The "d" format with the invariant culture gives month/day/year digits no matter what
      // culture the server uses.
      attribute.Value = today.ToString("d", CultureInfo.InvariantCulture);
      deploymentNode.Attributes.Append(attribute);

      // Version
      attribute = deploymentDoc.CreateAttribute("version");
      attribute.Value = version;
      deploymentNode.Attributes.Append(attribute);

      if (productFamily != null)
      {
        attribute = deploymentDoc.CreateAttribute("productfamily");
        attribute.Value = productFamily;
        deploymentNode.Attributes.Append(attribute);
      }
      return deploymentNode;
    }

    /// <summary>
    /// Builds the failure message listing, for each set of circular-reference table keys, every
    /// table in it as "family.table". Each set starts with its own header line.
    /// </summary>
    protected string ReportCircularRefs(ArrayList aCircularRefKeys, CDBProvider oProvider)
    {
      String CircularRefMessage = "Error: Export Files did not run successfuly.  " +
                                      "Circular references were contained within the following table sets " +
                                        "(some of the tables list may not be part " +
                                        "of the circular reference, but would not be able to be created " +
                                        "since they reference one or more of the offending tables.)\n";
      

      foreach (ArrayList aCRefKeys in aCircularRefKeys)
      {               
        DataSet oDataSet = null;
        String sTableKeyList = null;
        CircularRefMessage += "Set Containing one or more loops:\n";
        // Keys are joined into one IN list per set, as with other comma lists in this class.
        foreach (Int32 iTableKey in aCRefKeys)
        {
          if (sTableKeyList == null)
          {
            sTableKeyList = iTableKey.ToString();
          }
          else
          {
            sTableKeyList += "," + iTableKey.ToString();
          }
        }

        String sSql = "SELECT PF.NAME PFNAME, TBL.NAME TBLNAME FROM METADATA.DBTABLE TBL, METADATA.PRODUCTFAMILY PF " +
                      "WHERE PF.PRODFAMILYKEY = TBL.PRODFAMILYKEY AND TABLEKEY IN (" + sTableKeyList + ")";
        Result result = DataServices.ExecSQL(oProvider, sSql, null, out oDataSet);

        if (result.IsSuccess && !result.IsNoDataFound)
        {
          foreach (DataRow oDataRow in oDataSet.Tables[0].Rows)
          {
            // Each entry ends with a comma and two spaces, so the last table of a set also has a
            // trailing separator.
            CircularRefMessage += oDataRow["PFNAME"].ToString();
            CircularRefMessage += ".";
            CircularRefMessage += oDataRow["TBLNAME"].ToString();
            CircularRefMessage += ",  ";
          }
        }        
      } 

      return CircularRefMessage;
    }
    #endregion

#endregion

  }
}
