using System;
using System.Data;
using System.Windows.Forms;

namespace Welririx.MetaData
{
    /// <summary>
    /// Struct for keeping track of properties for the Column In nodes in the
    /// MetaData tree.
    /// </summary>
    internal struct ColumnInNullRec
    {
        #region Fields
        /// <summary>
        /// Tells whether the Column In Node is Required if it is required
        /// then it won't allow NULL As the value in the Update Procedures.
        /// </summary>
        public bool bRequired;
        /// <summary>
        /// The DataType is a string.
        /// </summary>
        public bool bIsString;
        /// <summary>
        /// IsDataType datetime.
        /// </summary>
        public bool bIsDttm;
        /// <summary>
        /// Column In tends to contain a value as integer. 
        /// </summary>
        public int iValueAsInt;
        /// <summary>
        /// The Column In is a Primary Key.
        /// </summary>
        public bool isKey;
        /// <summary>
        /// When null record is provided this is the default value.
        /// </summary>
        public string sDefaultValue;
        #endregion
    }

    /// <summary>
    /// Basic Interface for allowing methods to notify selective objects of what 
    /// is happening within itself.  This will help when handling the MetaData 
    /// class.  This way it can talk with the forms that use it without knowing
    /// who these objects are, it has to simply know that they are using IStatusInformer
    /// </summary>
    public interface IStatusInformer
    {
        /// <summary>
        /// Passes back a single line of Debug information to the application that is using
        /// the ModelBuilder object and ask it to be show to the screen.
        /// </summary>
        /// <param name="sText">Text send via debug to be sent back to the application</param>
        void SetStatusInformation(string sText);

        /// <summary>
        /// Passes back a single line of Debug information to the application that is using
        /// the ModelBuilder object and ask it to be show to the screen.  
        /// </summary>
        /// <param name="sText">Text send via debug to be sent back to the application</param>
        /// <param name="Debug">If true then only add the Debug flag to the text if the focus is not on the messages page
        /// however if its false, it will always add it no matter what page is in view</param>
        void SetStatusInformation(string sText, bool Debug);

        /// <summary>
        /// Sends a message to the instance of this object to hold the message until its picked up.
        /// </summary>
        /// <param name="sMessage">The text of the message to send</param>
        void SendMessageOut(string sMessage);

        /// <summary>
        ///  Capable of extracting the text which was sent to the interface out function SendMessageOut.
        /// </summary>
        /// <returns>The Message that was sent</returns>
        string GetMessageOut();

        /// <summary>
        /// Sends a DAL Result back to the instance of this interface.
        /// </summary>
        /// <param name="oResult">Result object which the instance is to extract</param>
        void SendResultOut(Core.Result oResult);

        /// <summary>
        /// Capable of extracting the Result which was sent to the interface out function SendResultOut.
        /// </summary>
        /// <returns>the Result which was sent</returns>
        Core.Result GetResultOut();

        /// <summary>
        /// Sends a message to the instance assuming that the interface is being used in a way where
        /// the work is being done asynchronously and the instance of the object cannot be directly
        /// interacted with.
        /// </summary>
        /// <param name="sMessage">Message to be sent to the interface in</param>
        void SendMessageIn(string sMessage);

        /// <summary>
        /// Capable of extracting the Message which was sent to the interface sent via the SendMessageIn method.
        /// </summary>
        /// <returns>the Message which was sent.</returns>
        string GetMessageIn();
    }

    /// <summary>
    /// Used to throw exceptions, is a list ordinal.
    /// </summary>
    public enum LoadType
    {
        /// <summary>
        /// These members are set to fixed numbers because the enum is used as a list ordinal, so
        /// renumbering or reordering them changes which entry each name picks.
        /// </summary>
        Normal = 0,
        /// <summary>
        /// Kept at 1 directly after Normal, since the ordinals are meant to run without gaps from
        /// zero.
        /// </summary>
        OutProperties = 1,
        /// <summary>
        /// The value 2 must keep matching the third entry in whatever list this ordinal selects
        /// from.
        /// </summary>
        SearchOptions = 2,
        /// <summary>
        /// The value 3 must keep matching the fourth entry in the list this ordinal selects from.
        /// </summary>
        OrderByOptions = 3,
        /// <summary>
        /// Highest ordinal; a new load type should take 5 so that the existing values stay where
        /// they are.
        /// </summary>
        MaxRecords = 4
    }

    /// <summary>
    /// Order in which to apply pending modifications.
    /// </summary>
    public enum PendingModOrder : int
    {
        /// <summary>
        /// Ignore as the pending mods are already included in the SQL creation process.
        /// as of TFS 2577 this rule should not apply to Views or Procedures since the 
        /// pending mods are already created.
        /// This happens for oracle when records are dropped and add into one pending
        /// mod, this would cause an error since in the Pending Mod, in override GenProcScript
        /// SQL is created for the drop and then another is created with the entire proc script. 
        /// </summary>
        NotToProcess = 1,

        /// <summary>
        /// SQL Script for droping NullRec is alone in Pending Mod.
        /// </summary>
        DropNullRec,

        /// <summary>
        /// SQL Script for dropping FK.
        /// </summary>
        DropFK,

        /// <summary>
        /// SQL Script for dropping index.
        /// </summary>
        DropIndex,

        /// <summary>
        /// SQL Script for dropping pk.
        /// </summary>
        DropPKorU,

        /// <summary>
        /// SQL Script dropping CC.
        /// </summary>
        DropCC,

        /// <summary>
        /// SQL Script for dropping Column.
        /// </summary>
        DropColumn,

        /// <summary>
        /// SQL Script for adding Column.
        /// </summary>
        AddColumn,

        /// <summary>
        /// SQL Script for Update NullRec.
        /// </summary>
        UpdateNullRec,

        /// <summary>
        /// SQL Script for Add CC.
        /// </summary>
        AddCC,

        /// <summary>
        /// SQL Script for warning about adding pk.
        /// </summary>
        AddPKWarning,

        /// <summary>
        /// SQL Script for Add PK.
        /// </summary>
        AddPKorU,

        /// <summary>
        /// SQL Script for Grant Privs [SQL Server only].
        /// </summary>
        AddPrivileges_SqlServer,

        /// <summary>
        /// SQL Script for Grant Privs [Oracle Privs].
        /// </summary>
        AddPrivileges_Oracle,

        /// <summary>
        /// SQL Script for adding table.
        /// </summary>
        AddTable,

        /// <summary>
        /// SQL Script for adding zequence.
        /// </summary>
        AddZequence,

        /// <summary>
        /// SQL Script for adding Index.
        /// </summary>
        CreateIndex,

        /// <summary>
        /// SQL Script for adding Constraint
        /// </summary>
        AddFK,

        /// <summary>
        /// SQL Script for inserting a null rec.
        /// </summary>
        InsertNullRec
    }
}
