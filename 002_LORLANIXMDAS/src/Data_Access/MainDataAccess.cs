/*
 * Holds the in-memory state of one data-entry session against SQL Server: the user's field layout,
 * the raw table rows of the current record, lookups, scanned images and layers, record locks,
 * audit and history rows, and per-user settings. Layout rows read from wrSysUFields are copied
 * into dvMain, one row per field occurrence, and PopulateRawData fills their Data entered and
 * RAWData columns from the record's tables held in dsRawData. ChangeFieldValue writes to both
 * sides and raises the change events, and SaveCurrentRecord pushes dsRawData back through one
 * adapter per table, then writes audit and layer rows. Calls must follow an order: DAInitilize
 * first, then LoadUser, then ApplicationID, then CurrentRecord (or a search that sets it) before
 * LoadRecordData, or AddNewRecord. The shared recordLoading flag is raised during loading and
 * saving so that those writes neither mark fields as changed nor raise state events.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using LORLANIX.MDAS.Global;

namespace LORLANIX.MDAS.Data_Access {
	/// <summary>
	/// One instance serves one signed-in user and one current record at a time; recordID, dvMain
	/// and dsRawData are all replaced whenever another record is loaded or a new one is created, so
	/// views handed out earlier can refer to the previous record.
	/// </summary>
	public class MainDataAccess : LORLANIX.MDAS.Global.M20GlobalVaribles {
		                          
		
		/// <summary>
		/// Every command in this class gets its connection from dcMain, which is only set by
		/// DAInitilize, so DAInitilize has to run before any other data method.
		/// </summary>
		private DataConnection dcMain;
		private string applicationID;

		
        /// <summary>
        /// True while a record is being loaded, created or saved; while it is set, changeFoundRows
        /// does not mark fields as changed and ChangeFieldState and ChangeFieldEnabled do not raise
        /// FieldStateChange.
        /// </summary>
        private bool recordLoading = false;
		private bool recordScan = false;
		/// <summary>
		/// Key of the current record, used in the WHERE clause of the raw-table, audit, history,
		/// layer and lock queries; set through CurrentRecord, by the record searches, or to a new
		/// GUID by AddNewRecord.
		/// </summary>
		private string recordID = "";

		/// <summary>
		/// The audit and login adapters keep their command builders attached so that a later Update
		/// can write the rows added in memory.
		/// </summary>
		private SqlDataAdapter daAuditTrail = new   SqlDataAdapter (); 
		private SqlCommandBuilder cbAuditTrail = new  SqlCommandBuilder();
		private DataSet dsAuditTrail = new  DataSet (); 
		private SqlDataAdapter daLoginTrail = new   SqlDataAdapter (); 
		private SqlCommandBuilder cbLoginTrail = new  SqlCommandBuilder();
		private DataSet dsLoginTrail = new  DataSet ();

		private DataSet dsLookups = new System.Data.DataSet();
		private SqlDataAdapter daLookups = new System.Data.SqlClient.SqlDataAdapter();
		private DataView dvLookupGeneral = new System.Data.DataView();
		/// <summary>
		/// Result of the last lookup: 1 means the field value was set directly from the single
		/// match; any other count means the matches, if any, are left in dvLookupSearch.
		/// </summary>
		private int lookupCount;
		/// <summary>
		/// Holds the matching rows of the last lookup that did not resolve to a single value;
		/// exposed through LookUpResults.
		/// </summary>
		private DataView dvLookupSearch;

		private SqlDataAdapter daRecordLocking = new   SqlDataAdapter (); 
		private SqlCommandBuilder cbRecordLocking = new  SqlCommandBuilder();
		private DataSet dsRecordLocking;

		/// <summary>
		/// Scan-group state set by barcode handling (FindMDASGrouping, FindImageVisit) and read by
		/// AddNewRecord to prefill the new record's fields.
		/// </summary>
		private string mdasGroupID = "";
		private string mdasScanNote = "";
		private string mdasScanGroup = "";

		private SqlCommandBuilder cbDASImage = new  SqlCommandBuilder();
		private SqlDataAdapter daMDAS = new SqlDataAdapter();
		private SqlDataAdapter daMDAS2 = new SqlDataAdapter();
		private SqlDataAdapter daMDASLayerInfo = new SqlDataAdapter();
		private SqlCommandBuilder cbDASImageInfo = new  SqlCommandBuilder();
		private DataSet dsMDASImage = new DataSet();
		private DataSet dsMDASFamily = new DataSet();
		private DataSet dsMDASLayerInfo = new DataSet();
		private string mdasLayerID = "";
		private string mdasDocumentID = "";

		/// <summary>
		/// Values taken from prefixed barcodes by ParseBarcode; PopulateBarcodeFields copies them
		/// into fields when a barcode scan is in progress.
		/// </summary>
		private string bcChartnumber = "";
		private string bcEncounternumber  = "";
		private string bcRegisternumber  = "";
		private string bcAdmitDate  = "";
		private string bcDischargeDate  = "";
		private string bcAdmitTime  = "";
		private string bcDischargeTime  = "";
		private bool barCodeScanning = false;

		/// <summary>
		/// Fixed record ID used in WHERE clauses when a table has to be filled before a real record
		/// is chosen, so that the table is created with its database columns; SearchDAS2 also falls
		/// back to it when no record is found.
		/// </summary>
		private string psuedoID = "A6402626-9709-4768-B2E8-FA4268B66BC4";
		private DataSet dsRawData = new System.Data.DataSet();
		/// <summary>
		/// Central view over the per-record copy of the layout table; each row is one field
		/// occurrence and carries Data entered, Original, RAWData and ValidationData alongside the
		/// layout columns.
		/// </summary>
		private DataView dvMain = new DataView();
		private DataView dvStaticMain = new DataView();
		
	    /// <summary>
	    /// Adapters and builders for the record's raw tables, indexed by SystemTableID, so each
	    /// SystemTableID must lie between 0 and 49.
	    /// </summary>
	    private SqlDataAdapter[] daArray = new SqlDataAdapter[50];
		private SqlCommandBuilder[] cb = new SqlCommandBuilder[50];

        /// <summary>
        /// Defaults until LoadUser replaces them; WRRoleID "0" means the layout and reports are
        /// keyed on the user's own ID instead of a role.
        /// </summary>
        private string WRUserID = "0";
		private string WRRoleID = "0";
		private string WRSenLevel = "200409";
		private System.DateTime KeyDate;
		/// <summary>
		/// Copy of dsMainLayout rebuilt for each record so that added occurrence rows and entered
		/// values never reach the loaded layout.
		/// </summary>
		private DataSet dsMainLayoutCopy = new DataSet();
        /// <summary>
        /// These events are raised without a null check, so a handler has to be attached before the
        /// methods that raise them are called.
        /// </summary>
        public event System.EventHandler FieldStateChange;
		public event System.EventHandler FieldValueChange;
		public event System.EventHandler FieldRawValueChange;
		public event System.EventHandler NewRecordLoad;
		public event System.EventHandler RecordLoadingComplete;
		public event System.EventHandler M20ApplicationClosing;
		private string UserHospCode;
		private string currentChangedField;
		private string currentChangedFieldValue;
		private string currentChangedFieldOcc;
		private string recordToLoad;
		private string VisitID = "";

		/// <summary>
		/// Win32 call; passing -1 for both sizes asks Windows to trim the working set of the
		/// process.
		/// </summary>
		[DllImport("KERNEL32.DLL", EntryPoint="SetProcessWorkingSetSize", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
		internal static extern bool SetProcessWorkingSetSize(IntPtr pProcess, int dwMinimumWorkingSetSize, int dwMaximumWorkingSetSize);

        private static string LookupRoutine = "LU_Codefile";

		private DataSet dsDocking = new DataSet();
		private SqlCommandBuilder cbDASDocking = new  SqlCommandBuilder();

        private DataSet dsUserSecurity = new DataSet();
        private SqlDataAdapter daUserSecurity = new SqlDataAdapter();
        /// <summary>
        /// Static, so one copy of the resource strings is shared by every instance and loaded only
        /// on the first GetResourceString call.
        /// </summary>
        private static DataSet dsResString = new DataSet();
        
        private DataSet dsMainLayout = new DataSet();
        private SqlDataAdapter daMainLayout = new SqlDataAdapter();

        private DataSet dsUserSettings = new DataSet();
        private SqlDataAdapter daUserSettings = new SqlDataAdapter();
        private SqlCommandBuilder cbUserSettings = new SqlCommandBuilder();
        
		public MainDataAccess() {

		}

		/// <summary>
		/// Besides storing the connection, releases any record locks held under WRUserID, which is
		/// still the default "0" unless UserID was set beforehand.
		/// </summary>
		public void DAInitilize(DataConnection MainDataConnection) {
			//  SECURITY settings needed to manage locked records
			
			dcMain = MainDataConnection;
			DeleteLockedMDASRecord();
		}

		public string ApplicationID {
			get {return this.applicationID;}
			// The order matters: LoadFields builds the layout for this application, user settings
			// are then read, an image fill creates the Images table that LoadImages and
			// saveDocuments use, and finally the login row is prepared in memory.
			set {
				// AppID is used to load and DAS layers
				this.applicationID = value;
				LoadFields();
				LoadUsersSettings();
				RePopulateDataset("SELECT * FROM dbo.tMDAS_Document WHERE (dbo.tMDAS_Document.ID = '" + psuedoID + "')", daMDAS, dsMDASImage, "Images", cbDASImage);
				LoginAuditInitialize();
			}
		}

		/// <summary>
		/// Turns every changed field into an audit row and writes them in one adapter Update; the
		/// empty audit table is first filled so that rows can be added with its columns.
		/// </summary>
		private void UpdateAuditTrail(){
			string SQL = "SELECT * FROM dbo.tMDAS_Audit WHERE ID = '" + psuedoID + "'";
			RePopulateDataset(SQL, daAuditTrail, dsAuditTrail, "AuditTrail", cbAuditTrail);

			// Only rows flagged by changeFoundRows are taken; rows whose MandatoryStatus is 1000
			// are never audited and their flag stays set.
			DataView myDV = new DataView(dvMain.Table, "FieldChanged = '1' and MandatoryStatus <> 1000", "", DataViewRowState.CurrentRows); 
				
			// Each processed row leaves the view once FieldChanged is reset
			while (myDV.Count > 0){
				// Always takes the first row, because setting FieldChanged to "0" below drops it
				// from the filtered view; the loop ends only when every flagged row has been
				// handled.
				DataRowView myDRV = myDV[0];
				DataRow myDR = dsAuditTrail.Tables["AuditTrail"].NewRow();
				// A fresh GUID per audit row, so two changes to the same field in one save give
				// two rows.
				myDR["ID"] = Guid.NewGuid(); //New ID generated to be used as record ID if needed
				myDR["RecordID"] = recordID;
				myDR["FieldID"] = myDRV["FieldID"];
				myDR["Occurrence"] = myDRV["FieldOcc"];
				myDR["UserID"] = WRUserID;
				myDR["Updated"] = DateTime.Now;
				myDR["OldValue"] = myDRV["Original"];
				myDR["NewValue"] = myDRV["Data entered"];
				dsAuditTrail.Tables["AuditTrail"].Rows.Add(myDR);

				// Clearing Original lets the next change after this save capture its own old
				// value.
				myDRV["Original"] = "";
				myDRV["FieldChanged"] = "0";
				// After the loop these hold the last audited field, so CurrentChangedField
				// reflects the audit and not the last edit.
				this.currentChangedField = myDR["FieldID"].ToString();
				this.currentChangedFieldOcc = myDR["Occurrence"].ToString();

			}
			//Save all changes using SQL command
			this.daAuditTrail.Update(dsAuditTrail, "AuditTrail");
		}


		/// <summary>
		/// Returns the audit history of the current record with user and field names joined in;
		/// only fields in the current user's field list appear, sorted by field name and then
		/// newest change first.
		/// </summary>
		public DataView LoadAuditTrail() {
			DataSet dsAudit = new DataSet();
			StringBuilder SQL = new StringBuilder("SELECT dbo.U_Users.UserDescription AS UpdatingUser, dbo.U_UsersFields.Header_User AS FieldName, dbo.tMDAS_Audit.Updated, ");
			SQL.Append("dbo.tMDAS_Audit.OldValue, dbo.tMDAS_Audit.NewValue, dbo.tMDAS_Audit.Occurrence FROM dbo.tMDAS_Audit LEFT OUTER JOIN ");
			SQL.Append("dbo.U_UsersFields ON dbo.tMDAS_Audit.Fieldid = dbo.U_UsersFields.FieldID LEFT OUTER JOIN dbo.U_Users ON dbo.tMDAS_Audit.UserID = dbo.U_Users.Code ");
			SQL.Append("WHERE (dbo.U_UsersFields.UserID = " + WRUserID + ") and (dbo.tMDAS_Audit.RecordID = '" + recordID + "')");
			// Uses the shared lookup adapter only to read, so the fill does not need a command
			// builder.
			RePopulateDataset(SQL.ToString(), this.daLookups, dsAudit, "AuditTrail");
			DataView myDV = dsAudit.Tables["AuditTrail"].DefaultView;
			myDV.Sort = "FieldName, Updated desc";
			return myDV;
		}

		
		/// <summary>
		/// Creates the login row in memory only; it reaches the database when LoginAuditSave adds
		/// the logout time and calls Update.
		/// </summary>
		private void LoginAuditInitialize(){
			
			String mySQLID = Guid.NewGuid().ToString();
			string SQL = "SELECT * FROM dbo.tMDAS_SYS_Login WHERE ID = '" + mySQLID + "'";
			RePopulateDataset(SQL, daLoginTrail, dsLoginTrail, "LoginTrail", cbLoginTrail);

			//Add audit records to dataset
			DataRow myDR = dsLoginTrail.Tables["LoginTrail"].NewRow();
			// The same GUID is used in the empty select above and as the new row's key.
			myDR["ID"] = mySQLID;
			myDR["UserID"] = WRUserID;
			myDR["LoginTime"] = DateTime.Now;
			dsLoginTrail.Tables["LoginTrail"].Rows.Add(myDR);

		}
		
		private void LoginAuditSave() {
			// Assumes LoginAuditInitialize ran first, since it writes to row 0 of the login table.
			dsLoginTrail.Tables["LoginTrail"].Rows[0]["LogoutTime"] = DateTime.Now;
			//Save all changes using SQL command
			this.daLoginTrail.Update(dsLoginTrail, "LoginTrail");
		}

		/// <summary>
		/// Refills the general lookup table for lookup IDs 71, 72 and 73 and binds dvLookupGeneral
		/// to it; earlier rows are cleared first because Fill would otherwise append.
		/// </summary>
		private void InitLoadLookups() {
			
			if (dsLookups.Tables.Count >= 1) {
				dsLookups.Clear();
			}

			//General lookup tables: Gender, Raceb, Residence Type

			this.RePopulateDataset(LookupGblSelect() + " where lookupid in ('71', '72', '73')", this.daLookups, this.dsLookups, "LookupGeneral");
			this.dvLookupGeneral.Table = dsLookups.Tables["LookupGeneral"];
			this.dvLookupGeneral.RowStateFilter = DataViewRowState.CurrentRows;
		
		}



		#region "Search Lookups"
		/// <summary>
		/// Runs the lookup of the given field with SearchValue as a partial code or description; a
		/// result of 1 means the field has been set, otherwise read the matches from LookUpResults.
		/// </summary>
		public int SearchLookups (string FieldID, string Occurrence, string SearchValue) {


			// FindRow throws when the field and occurrence are not in dvMain, so the field must be
			// part of the loaded layout.
			GetLookups(this.FindRow(FieldID, Occurrence), SearchValue);
			return lookupCount; 

		}

		/// <summary>
		/// Stores the code in RAWData and then resolves it through the lookup, which writes the
		/// display text into Data entered.
		/// </summary>
		public void SetLookups (string FieldID, string Occurrence, string LookupCode) {
			// Called when data needs to be displayed based on the code in raw
			DataRowView myDRV = FindRow (FieldID, Occurrence);
			myDRV["RAWData"] = LookupCode;
			GetLookups(myDRV, "");

		}

		/// <summary>
		/// Lookups run only for the listed DataType values; for any other type nothing is queried
		/// and lookupCount keeps its previous value.
		/// </summary>
		private void GetLookups(DataRowView myDRV, string SearchCode) {
		// This is just a case statement to call the rest of the fucntion
		// using a stub file.
			switch (myDRV["DataType"].ToString()) {
				case "26":
				case "50":
				case "60":
				case "61":
                    LUCodefile(myDRV, SearchCode);
					break;
				case "80":
					LUAbstractMain(myDRV, SearchCode);
					break;
			}
		}

		/// <summary>
		/// Runs the exact or first search and, only when it finds nothing, the second one. Example:
		/// a search on "ab" that finds no DisplayCode but three descriptions leaves lookupCount at
		/// 3 and those rows in LookUpResults; one match in either query sets the field directly.
		/// </summary>
		private void ExecuteLookupCIHI (DataRowView myDRV, string SearchString, string SearchString2) {

			// Looks for exact match, then loose match
			DataSet dsLU = new DataSet();
			// A fresh DataSet per call, so rows from earlier lookups never mix into the count.
			this.RePopulateDataset(SearchString, this.daLookups, dsLU, "LookupGeneral");
			int iCount = dsLU.Tables["LookupGeneral"].Rows.Count;
			// A single match is written through the four-argument ChangeFieldValue, which stores
			// Code as the raw value and DisplayText as the shown value.
			if (iCount == 1) {
				this.ChangeFieldValue(myDRV["FieldID"].ToString(), myDRV["FieldOcc"].ToString(), dsLU.Tables[0].Rows[0]["Code"].ToString(), dsLU.Tables[0].Rows[0]["DisplayText"].ToString());

				lookupCount = 1;
			}
			else if (SearchString2 != "" & iCount == 0) {
				// The table already exists with no rows, so this fill adds the second query's rows
				// to it.
				this.RePopulateDataset(SearchString2, this.daLookups, dsLU, "LookupGeneral");
				iCount = dsLU.Tables["LookupGeneral"].Rows.Count;
				if (iCount == 1) {
					this.ChangeFieldValue(myDRV["FieldID"].ToString(), myDRV["FieldOcc"].ToString(), dsLU.Tables[0].Rows[0]["Code"].ToString(), dsLU.Tables[0].Rows[0]["DisplayText"].ToString());
				
					lookupCount = 1;
				}
				else if (iCount >= 1) {
				
					// If DataView is empty (Look up isn't found) Code or Text searches need to happens
					lookupCount = iCount;
					// Several description matches are handed to the caller to choose from.
					dvLookupSearch = dsLU.Tables[0].DefaultView;
				}
				else {lookupCount = 0;}
			}
			else if (iCount >= 0) { 
				
				// If DataView is empty (Look up isn't found) Code or Text searches need to happens
				lookupCount = iCount;
				// Reached when the first query gave more than one row or gave none and there is no
				// second query; the count and the rows are kept for the caller.
				dvLookupSearch = dsLU.Tables[0].DefaultView;
			}
		}

		/// <summary>
		/// Returns an empty string that every lookup query appends, so a shared extra condition can
		/// be added in one place.
		/// </summary>
		private string LookupGblWhere() {
			string myWhere = "";
			return myWhere;
		}

		private string LookupGblSelect() {
			// DisplayText combines code and description as "code ~ description"; the shared code
			// table is named by LookupRoutine.
			string mySelect = "Select *, DisplayCode + ' ~ ' + userdescription as DisplayText from " + LookupRoutine;
			return mySelect;

		}

		/// <summary>
		/// Same columns as LookupGblSelect, but the caller appends the table name taken from the
		/// field's LookupTable.
		/// </summary>
		private string LookupDynamicSelect() {
			string mySelect = "Select *, DisplayCode + ' ~ ' + userdescription as DisplayText from ";
			return mySelect;

		}		
		
		public DataView LookUpResults {
			get {return this.dvLookupSearch;}
		}

		/// <summary>
		/// A numeric LookupTable selects rows of the shared code table with that LookupID; any
		/// other value is used as a table name. With no SearchCode, the stored RAWData code is
		/// looked up for an exact match; otherwise code and description are searched with LIKE.
		/// </summary>
		private void LUCodefile(DataRowView myDRV, string SearchCode) {
			string SearchString = "";
			string SearchString2 = "";
			// Doubles single quotes so the search text stays inside the SQL string literal.
			if (SearchCode != null) SearchCode = SearchCode.Replace("'", "''");
			
			// IsNumeric accepts only text that parses as an int, so a value such as "12a" is
			// treated as a table name.
			if (IsNumeric(myDRV["LookupTable"].ToString())) {
				if (SearchCode == "") {
					SearchString = LookupGblSelect() + " where LookupID = '" + myDRV["LookupTable"].ToString() + "' and Code = '" + myDRV["RAWData"].ToString() + "'" + LookupGblWhere();
				}
				else {
					SearchString = LookupGblSelect() + " where LookupID = '" + myDRV["LookupTable"].ToString() + "' and DisplayCode like '%" + SearchCode + "%'" + LookupGblWhere() + " Order by DisplayCode";
					SearchString2 = LookupGblSelect() + " where LookupID = '" + myDRV["LookupTable"].ToString() + "' and UserDescription like '%" + SearchCode + "%'" + LookupGblWhere() + " Order by UserDescription";
					ExecuteLookupCIHI (myDRV, SearchString, SearchString2);
				}

				
				// The exact-code search runs here, after the search branch, so each path runs
				// ExecuteLookupCIHI once.
				if (SearchCode == "") {
					ExecuteLookupCIHI (myDRV, SearchString, SearchString2);
				}
			}
			else {
				if (SearchCode == "") {
					// For a non-numeric lookup the table named in LookupTable must have Code,
					// DisplayCode and UserDescription columns for these queries.
					SearchString = LookupDynamicSelect() + myDRV["LookupTable"].ToString() + " where Code = '" + myDRV["RAWData"].ToString() + "'" + LookupGblWhere();
				}
				else {
					SearchString = LookupDynamicSelect() + myDRV["LookupTable"].ToString() + " where DisplayCode like '%" + SearchCode + "%'" + LookupGblWhere() + " Order by DisplayCode";
					SearchString2 = LookupDynamicSelect() + myDRV["LookupTable"].ToString() + " where UserDescription like '%" + SearchCode + "%'" + LookupGblWhere() + " Order by UserDescription";
					ExecuteLookupCIHI (myDRV, SearchString, SearchString2);
				}

				if (SearchCode == "") {
					ExecuteLookupCIHI (myDRV, SearchString, SearchString2);
				}				
			}
		}

		/// <summary>
		/// Looks up visits in AB_Main, with DisplayText built as "chart ~ admit date ~ last, first
		/// ~ module"; convert style 111 gives the date as yyyy/mm/dd and missing parts become empty
		/// strings.
		/// </summary>
		private void LUAbstractMain(DataRowView myDRV, string SearchCode) {
			string SearchString2 = "";
			if (SearchCode != null) SearchCode = SearchCode.Replace("'", "''");

			// Lookup for abstract main (parent/child relationship)
			StringBuilder SearchString = new StringBuilder("SELECT UniversalID, UniversalID as Code, ChartNumber + ' ~ ' + isnull(convert(varchar(10), AdmitDate, 111), '') + ' ~ ' +  ");
			SearchString.Append("isnull(LastName, '') + ', '  + isnull(FirstName, '') + ' ~ '  + isnull(ModuleName, '') as DisplayText ");
			// With no search text the stored RAWData is matched against UniversalID exactly.
			if (SearchCode == "") {
			
				SearchString.Append("FROM dbo.AB_Main LEFT OUTER JOIN dbo.U_AppIDs ON dbo.AB_Main.AppID = dbo.U_AppIDs.Code where UniversalID = '" + myDRV["RAWData"].ToString() + "'");
				SearchString.Append(LookupGblWhere() );
				}
			else {
				
				// The search branch adds patient columns so the result list can show them.
				SearchString.Append(", ChartNumber, FirstName, LastName, AdmitDate, DischargeDate, ModuleName FROM  dbo.AB_Main LEFT OUTER JOIN dbo.U_AppIDs ON dbo.AB_Main.AppID = dbo.U_AppIDs.Code where ");
				// Chart number and last name are joined before matching, so "123Sm" can match
				// chart "123" with last name "Smith".
				SearchString.Append ("chartnumber + isnull(lastname, '') like '%" + SearchCode + "%'");
				SearchString.Append (LookupGblWhere() + " Order by ChartNumber");
			}
			// There is no second query here, so a search with zero or several matches leaves its
			// rows in LookUpResults.
			ExecuteLookupCIHI (myDRV, SearchString.ToString(), SearchString2);

		}

		/// <summary>
		/// Writes NewValue as the display value and as the raw value. For rows with a non-zero
		/// MultipleIndex the raw row whose Occurrence matches is updated, if any; for all other
		/// fields row 0 of the field's system table is written.
		/// </summary>
		public virtual void ChangeFieldValue(string FKey, string Occurrence, string NewValue) {

			// Quickie Change for backwards compat
			// Change Field Quickie
			// Assumption being only code text fields use RawValue

			DataRowView myDRV;
			// changeFieldValue creates the occurrence row in dvMain and the raw row if they are
			// missing, so the lookups below can find them.
			DataRowView[] foundRows = changeFieldValue(FKey, Occurrence, NewValue);
			for (int countRows = 0; countRows < foundRows.Length; countRows++) {
				myDRV = foundRows[countRows];
				if (myDRV["MultipleIndex"].ToString() != "0") {
					// FindRows needs the view sorted on the column it searches.
					dsRawData.Tables[myDRV["SystemTable"].ToString()].DefaultView.Sort = "Occurrence";
					DataRowView[] foundDVRows = dsRawData.Tables[myDRV["SystemTable"].ToString()].DefaultView.FindRows(Occurrence);

					if (foundDVRows.Length != 0) {
						// When no raw row has that Occurrence, the value stays only in dvMain and
						// is not saved.
						foundDVRows[0][myDRV["SystemName"].ToString()] = NewValue;
					}
				}
				else {
					changeRawValue(myDRV, NewValue);	
				}
			}
		}

		/// <summary>
		/// Like the three-argument form, but keeps the two values apart: DisplayValue goes into
		/// Data entered and RawValue into the raw table and RAWData, then FieldRawValueChange is
		/// raised once per matching row.
		/// </summary>
		public void ChangeFieldValue(string FKey, string Occurrence, string RawValue, string DisplayValue) {
			// Change Field Quickie
			// Assumption being only code text fields use RawValue

			DataRowView myDRV;

			// Change tracking and FieldValueChange see the display value, so the audit records
			// text rather than codes.
			DataRowView[] foundRows = changeFieldValue(FKey, Occurrence, DisplayValue);
			for (int countRows = 0; countRows < foundRows.Length; countRows++) {
				myDRV = foundRows[countRows];
				if (myDRV["MultipleIndex"].ToString() != "0") {
					dsRawData.Tables[myDRV["SystemTable"].ToString()].DefaultView.Sort = "Occurrence";
					System.Data.DataRowView[] foundDVRows = dsRawData.Tables[myDRV["SystemTable"].ToString()].DefaultView.FindRows(Occurrence);
					if (foundDVRows.Length != 0) {
						foundDVRows[0][myDRV["SystemName"].ToString()] = RawValue;
					}
					myDRV["RawData"] = RawValue; // resolves secondary diagnosis code problem on save
				}
				else {
					// Single-occurrence fields write RAWData here and row 0 of the raw table
					// through changeRawValue.
					myDRV["RawData"] = RawValue;
					changeRawValue(myDRV, RawValue);
				}
				// The event carries the raw value in a RawDataEventArgs, so handlers get the code
				// without reading the row.
				RawDataEventArgs rdea = new RawDataEventArgs(myDRV["RawData"].ToString());
				FieldRawValueChange(this, rdea);

			}

		}
		/// <summary>
		/// Always writes row 0 of the system table, so it only fits fields without multiple
		/// occurrences; for DataType 11 an empty value is stored as DBNull instead of an empty
		/// string.
		/// </summary>
		private void changeRawValue(DataRowView myDRV, string RawValue) {
			if (myDRV["DataType"].ToString() == "11" && RawValue == "")
				dsRawData.Tables[myDRV["SystemTable"].ToString()].Rows[0][myDRV["SystemName"].ToString()] = System.DBNull.Value;
			else
				dsRawData.Tables[myDRV["SystemTable"].ToString()].Rows[0][myDRV["SystemName"].ToString()] = RawValue;	
		}
		
		/// <summary>
		/// Returns the dvMain rows for the field and occurrence after updating them. When the
		/// occurrence does not exist, the occurrence 1 row is cloned with the new FieldOcc and
		/// empty values; occurrence 1 must exist, or indexing foundRow1 throws.
		/// </summary>
		private DataRowView[] changeFieldValue(string FKey, string Occurrence, string NewValue) {
			
		
			// Several methods change this sort, so it is set again before each FindRows.
			dvMain.Sort = "FieldID, FieldOcc"; 

			DataRowView[] foundRows = dvMain.FindRows( new Object[] { FKey, Occurrence});
			if (foundRows.Length == 0 && Occurrence != "1") {
			
				DataRowView[] foundRow1 = dvMain.FindRows( new Object[] { FKey, "1"});
				DataRow origRow = foundRow1[0].Row;
				
				//Copy original non-multiple row
				DataRow myDR = dvMain.Table.NewRow();
				// Copies every column so the clone keeps the layout settings of occurrence 1, such
				// as SystemTable, SystemName and DataType.
				foreach (DataColumn myDC in dvMain.Table.Columns) {
					myDR[myDC.ColumnName.ToString()] = origRow[myDC.ColumnName.ToString()];
				}
				
				//Update copied values
				myDR["FieldOcc"] = Occurrence;
				// The clone starts empty, so the change below compares against "" and marks the
				// field as changed when a value is entered outside loading.
				myDR["Data entered"] = "";
				myDR["RawData"] = "";
			    
				//Add changed row to dataview
				dvMain.Table.Rows.Add(myDR);
			
				// Searched again so the returned array contains the newly added row.
				foundRows = dvMain.FindRows(  new Object[] { FKey, Occurrence});
				changeFoundRows(FKey, Occurrence, NewValue, foundRows);

			}
			else {
				changeFoundRows(FKey, Occurrence, NewValue, foundRows);
			}
			
			return foundRows;

		}
		/// <summary>
		/// Makes sure a raw row exists for the occurrence, records the first change since loading,
		/// stores the value and raises FieldValueChange for each matching row.
		/// </summary>
		private void changeFoundRows(string FKey, string Occurrence, string NewValue, DataRowView[] foundRows) {
			

			for (int countRows = 0; countRows < foundRows.Length; countRows++) {
				DataRowView myDRV = foundRows[countRows];	
				// The raw table for this field must already be in dsRawData, which LoadRawTables
				// arranges from the layout's table list.
				string systemTable = myDRV["SystemTable"].ToString();

				// CIHI - Looks for Record, if not exists, creates a record. Depends on your sequence
				if (this.dsRawData.Tables[systemTable].Rows.Count < Convert.ToInt16(Occurrence)){
					// The new raw row takes the current record's ID, so it is saved under that
					// record.
					DataRow myDR = dsRawData.Tables[myDRV["SystemTable"].ToString()].NewRow();
				    myDR["ID"] = recordID;
					// Only tables of multiple-occurrence fields have an Occurrence column filled
					// here.
					if (myDRV["MultipleIndex"].ToString() != "0") {
						myDR["Occurrence"] = Occurrence;
					}
					dsRawData.Tables[myDRV["SystemTable"].ToString()].Rows.Add(myDR); 
				}
				
				// The first change since loading keeps the value it replaced in Original, a cleared value included
				// Changes made while a record is loading are not flagged
				if (myDRV["FieldChanged"].ToString() == "0" & recordLoading == false && myDRV["Data entered"].ToString() != NewValue) {
					// The flag makes UpdateAuditTrail write an audit row for this field at the
					// next save.
					myDRV["FieldChanged"] = "1";
					myDRV["Original"] = myDRV["Data entered"];
				}
	
				myDRV["Data entered"] = NewValue;
			


				// Stored before the event so handlers can read which field changed through the
				// CurrentChangedField properties.
				this.currentChangedField = FKey;
				this.currentChangedFieldOcc = Occurrence;
				this.currentChangedFieldValue = NewValue;
				
				// Raised even while recordLoading is set, unlike the state events.
				this.FieldValueChange(this, EventArgs.Empty);
			}

		}

		/// <summary>
		/// Sets FieldVisible to 1 for shown or 2 for hidden; FindFieldVisible, FindNextRow and
		/// FieldList rely on these two values.
		/// </summary>
		public void ChangeFieldState(string FKey, string Occurrence, bool VisibleStatus) {
			dvMain.Sort = "FieldID, FieldOcc"; 
			DataRowView[] foundRows = dvMain.FindRows(  new Object[] { FKey, Occurrence});
			foreach (DataRowView myDRV in foundRows) {
				if (VisibleStatus) {
					myDRV["FieldVisible"] = 1;
				}
				else {
					myDRV["FieldVisible"] = 2;
				}
				this.currentChangedField = FKey;
				this.currentChangedFieldOcc = Occurrence;
				// The column is always updated, but while a record is loading no event is raised
				// for it.
				if (!recordLoading) { this.FieldStateChange(this, EventArgs.Empty);	}
			}
		}

		/// <summary>
		/// Same pattern as ChangeFieldState, using FieldEnabled 1 for enabled and 2 for disabled.
		/// </summary>
		public void ChangeFieldEnabled(string FKey, string Occurrence, bool EnabledStatus) {
			dvMain.Sort = "FieldID, FieldOcc"; 
			DataRowView[] foundRows = dvMain.FindRows(  new Object[] { FKey, Occurrence});
			foreach (DataRowView myDRV in foundRows) {
				if (EnabledStatus) {
					myDRV["FieldEnabled"] = 1;
				}
				else {
					myDRV["FieldEnabled"] = 2;
				}
				this.currentChangedField = FKey;
				this.currentChangedFieldOcc = Occurrence;
				if (!recordLoading) { this.FieldStateChange(this, EventArgs.Empty);	}
			}
		}

		/// <summary>
		/// Marks every raw row of the table behind FKey as deleted, whatever its occurrence; the
		/// rows leave the database only when SaveRecord runs the table's adapter.
		/// </summary>
		public void DeleteTableReference (string FKey) {

			// Deletes records. This is for multiple diagnosis and procedures. called by bitbtndelete call

			// Get Table Reference
			dvMain.Sort = "FieldID, FieldOcc"; 
			// The table is found through occurrence 1 of the field, which must exist.
			DataRowView[] myDRVArray = dvMain.FindRows (new Object[] {FKey, "1"}); 
			string tableName = myDRVArray[0]["SystemTable"].ToString();
			
			
			// Runs backwards because deleting a row that was added since the last save removes it
			// from the collection, which would make a forward loop skip rows.
			for (int i = dsRawData.Tables[tableName].Rows.Count - 1; i >= 0; i--) {
				DataRow myDR = dsRawData.Tables[tableName].Rows[i];
				    myDR.Delete();
			}
		}
        
		/// <summary>
		/// Must run before the record is loaded, so that added occurrence rows and entered values
		/// from the previous record are dropped.
		/// </summary>
		private void FillUserFields() {
			//This method copies the persisted data "U_UsersField" into a memory space
			//This method must be called just before loading the records.
			dsMainLayoutCopy.Clear();
			dsMainLayoutCopy.Dispose();
			// Copy keeps both schema and rows, including the extra columns that LoadFields added.
			dsMainLayoutCopy = dsMainLayout.Copy();

		}


		/// <summary>
		/// Returns the first row for the field and occurrence; when there is no match, indexing the
		/// empty array throws, so callers must pass an existing pair.
		/// </summary>
		public DataRowView FindRow(string fID, string Occurrence) {
			// This functions returns the first matching row

			dvMain.Sort = "FieldID, FieldOcc";
			dvMain.RowStateFilter = DataViewRowState.CurrentRows;
			DataRowView[] myRow = dvMain.FindRows(new Object[] {fID, Occurrence});
			DataRowView myDRV = myRow[0];
			return myDRV;
		}

		/// <summary>
		/// Returns the next visible field by SortOrder within this application, wrapping to the
		/// first visible field with a SortOrder above 0. Example: from SortOrder 5 with visible
		/// fields at 3 and 7 it returns 7; from 7 it wraps to 3.
		/// </summary>
		public DataRowView FindNextRow (string fID, string Occurrence) {
			dvMain.Sort = "FieldID, FieldOcc";
			dvMain.RowStateFilter = DataViewRowState.CurrentRows;
			DataRowView[] myRow = dvMain.FindRows(new Object[] {fID, Occurrence});
			DataRowView myDRV = myRow[0];
			// SortOrder must fit in 16 bits.
			int nextRow = Convert.ToInt16(myDRV.Row["SortOrder"].ToString());

			// Try and Find Next Row
			DataView myDV = new DataView (dvMain.Table , "AppID = " + ApplicationID + " and SortOrder > " + nextRow + " and FieldVisible <> 2", "SortOrder", DataViewRowState.CurrentRows);
			if (myDV.Count == 0) {
				// Step back to beginning row
				DataView myDVSecond = new DataView (dvMain.Table, "AppID = " + ApplicationID + " and SortOrder > 0 and FieldVisible <> 2", "SortOrder", DataViewRowState.CurrentRows);
				// When no field is visible at all this view is empty and indexing it throws.
				myDRV = myDVSecond[0];

			}
			else {
				// Lets try next row
				myDRV = myDV[0];
			}
	
			return myDRV;



		}

		/// <summary>
		/// Returns the index of the row in the sorted view, or -1 when the pair is not present.
		/// </summary>
		public int FindRowNumber (string fID, string Occurrence) {
			dvMain.Sort = "FieldID, FieldOcc";
			dvMain.RowStateFilter = DataViewRowState.CurrentRows;
			int myRow = dvMain.Find( new Object[] {fID, Occurrence}); 
			return myRow;
		}

		/// <summary>
		/// The view is built on the whole table with its own filter and sort, so it does not
		/// disturb dvMain.
		/// </summary>
		public DataView FieldList() {
			/////////////////////////////////////////////////////////////////////////
			//This function returns a data view of all the fields available to a user.
			//Data view is returned ordered by Header_User (the field names)
			/////////////////////////////////////////////////////////////////////////
			System.Data.DataView myDV = new System.Data.DataView(dvMain.Table , "AppID = " + ApplicationID + " and FieldVisible <> 2", "Header_User", System.Data.DataViewRowState.CurrentRows);
			return myDV;
		}


		/// <summary>
		/// Returns the text only when exactly one resource string has that RecordID; none or
		/// duplicates give an empty string.
		/// </summary>
		public string GetSystemString(int SystemID) {
			string myResult = "";
			//Dataview returned is already sorted based on the RecordID

			DataView myDV = new DataView(dsMainLayout.Tables["ResourceStrings"], "RecordID = " + SystemID, "", DataViewRowState.CurrentRows);
			// Reads ResourceStrings from dsMainLayout, so LoadFields must have run.
			if (myDV.Count == 1) myResult = myDV[0]["StringE"].ToString();
			return myResult;
		}
		

		/// <summary>
		/// The returned view may hold none or several rows; the caller reads the message columns
		/// from it.
		/// </summary>
		public DataView GetSystemMessage(string SystemID) {
			// Returns A Rich Message from the file - can only handle one at a time
			DataView myDV = new DataView(dsMainLayout.Tables["MessageStrings"], "MessageKey = " + SystemID, "", DataViewRowState.CurrentRows);
			return myDV;
		}

		/// <summary>
		/// Points dvMain at a fresh copy of the layout, limited to the current application and
		/// sorted for FindRows.
		/// </summary>
		private void LoadDisplayView() {
			//Load main layout into respective objects
			FillUserFields();
			dvMain.Table = dsMainLayoutCopy.Tables["U_Main"];
			dvMain.RowFilter = "AppID = " + ApplicationID;
			dvMain.Sort = "FieldID, FieldOcc"; 
			dvMain.RowStateFilter = DataViewRowState.CurrentRows;
		
		}

		/// <summary>
		/// Loads the field layout and the list of tables behind it, keyed on the role when there is
		/// one and otherwise on the user, then adds the working columns and the string tables.
		/// </summary>
		private void LoadFields() {

			// Reset drops every table in dsMainLayout, including the resource and message tables,
			// which is why they are loaded again at the end.
			dsMainLayout.Reset();
			StringBuilder SQL = new StringBuilder("SELECT * from wrSysUFields where UserID = ");
			// WRRoleID "0" means no role, so the user's own ID is used.
			if(WRRoleID == "0") SQL.Append(" " + WRUserID + " and AppID = " + ApplicationID);
			else SQL.Append (" " + WRRoleID + " and AppID = " + ApplicationID);

			// The first table filled after Reset is U_Main, which is why the columns below are
			// added to Tables[0].
			RePopulateDataset(SQL.ToString(), daMainLayout, dsMainLayout, "U_Main");

			//Load All Systems Tables Stuff


			StringBuilder SQL2 = new StringBuilder("select distinct AppID, SystemTable, SystemTableID " +
								  "from wrSysUFields where userid = ");
			if(WRRoleID == "0") SQL2.Append(" " + WRUserID + "  and SystemTable is not null order by appid, SystemTable");
			else SQL2.Append(" " + WRRoleID + "  and SystemTable is not null order by appid, SystemTable");

			// One row for each distinct application and system table; LoadRawTables and SaveRecord
			// walk it to find each table's adapter slot.
			RePopulateDataset(SQL2.ToString(), daMainLayout, dsMainLayout, "U_TableLoad");

			//Adds a new column to the dataset with the name of DATA ENTERED of type string.
			
			dsMainLayout.Tables[0].Columns.Add("Data entered", System.Type.GetType("System.String"));
			// These columns exist only in memory: Original keeps the value replaced since loading,
			// RAWData the stored code of lookup fields, and ValidationData is read by
			// FindFieldValidationData.
			dsMainLayout.Tables[0].Columns.Add("Original", System.Type.GetType("System.String"));
			dsMainLayout.Tables[0].Columns.Add("RAWData", System.Type.GetType("System.String"));
			dsMainLayout.Tables[0].Columns.Add("ValidationData", System.Type.GetType("System.String"));

			// Both string tables are reloaded here because Reset dropped them.
			LoadResourceStrings();
			LoadResourceMessages();

		}

		/// <summary>
		/// Stores the credentials on the connection object and reads the user's code, role and
		/// sensitivity; if no user matches, Rows[0] throws.
		/// </summary>
		public void LoadUser (string LoginUserName, string LoginPassword) {
		
			dcMain.UserName = LoginUserName;
			dcMain.UserPassword = LoginPassword;

			// Quotes are doubled so the name stays inside the SQL literal; a null name is searched
			// as an empty string.
			string safeUserName = LoginUserName == null ? "" : LoginUserName.Replace("'", "''");
			string SQL = "SELECT * from U_Users where username = '" + safeUserName + "'";

			RePopulateDataset(SQL, daUserSecurity, dsUserSecurity, "U_Users");
			WRUserID = dsUserSecurity.Tables["U_Users"].Rows[0]["Code"].ToString();
			WRRoleID = dsUserSecurity.Tables["U_Users"].Rows[0]["RoleID"].ToString();
			string myUserSensitivity = dsUserSecurity.Tables["U_Users"].Rows[0]["MDASSensitvity"].ToString();
			// An empty sensitivity leaves WRSenLevel at its current value.
			if(myUserSensitivity.Length > 0) WRSenLevel = myUserSensitivity;
		}			
		
		/// <summary>
		/// Returns the rows read by LoadUser; the table exists only after LoadUser ran.
		/// </summary>
		public DataView GetUserSecurity() {
			return dsUserSecurity.Tables["U_Users"].DefaultView;
		}
		

		/// <summary>
		/// Builds one adapter per system table of the current application, fills each table with
		/// the current record's rows, and attaches a command builder so SaveRecord can write them
		/// back.
		/// </summary>
		private void LoadRawTables() {
			//Code to get the raw data from the database tables into:
			//1. DataView objects
			//2. DataAdapters for writing to database at save time
			short tableIDint = 0;   
			string strRecordSelect = "";
			// U_TableLoad holds one row per table, so filtering on AppID gives the tables this
			// record needs.
			dvStaticMain.Table = dsMainLayout.Tables["U_TableLoad"]; 
			dvStaticMain.RowFilter  = "AppID = " + ApplicationID;
			dvStaticMain.Sort = "AppID"; 
			dvStaticMain.RowStateFilter = DataViewRowState.CurrentRows;
			// The sort on AppID is what lets FindRows search by ApplicationID.
			DataRowView[] myRSArray = dvStaticMain.FindRows (new Object[] {ApplicationID}); 
			// Clear empties the rows but keeps the tables, so each Fill below refills the table of
			// the same name.
			dsRawData.Clear();
			foreach (DataRowView myDRV in myRSArray) {
				strRecordSelect = "Select * from " + myDRV["SystemTable"].ToString()  + " where ID = '" + recordID + "'";
				// The slot index is SystemTableID, which must be below 50 to fit the arrays.
				tableIDint = Convert.ToInt16(myDRV["SystemTableID"].ToString());
				SqlCommand selectCommand = new SqlCommand(strRecordSelect, dcMain.MainConnection());
				daArray[tableIDint] = new SqlDataAdapter ();
				daArray[tableIDint].SelectCommand = selectCommand;
				daArray[tableIDint].Fill(dsRawData, myDRV["SystemTable"].ToString());

				// The builder generates the update commands from the select, so each table is
				// saved with a query keyed on ID.
				cb[tableIDint] = new SqlCommandBuilder(daArray[tableIDint]);
			}
		}

		/// <summary>
		/// Loads the record named by recordID and returns the filled dvMain; recordLoading stays
		/// true throughout, so filling values flags no changes, and a view entry is written to the
		/// update history on every load.
		/// </summary>
		public DataView LoadRecordData() {
			DataView myDV;      // Current view and bind that to the display manager.
			recordLoading = true;
		
			myDV = PopulateRawData();
			LoadLayerInformation();
			// Also writes to the database, so opening a record is recorded even when nothing is
			// saved.
			UpdateRecordHistory (g_RecordUpdateType.RecView);
			
			recordLoading = false;
			return myDV;

		}

		private void LoadResourceMessages() {
			//Resource Message
			string SQL = "select MessageKey, MessageType, MessageText, ResponseType from MG_Messages";
			RePopulateDataset(SQL, daMainLayout, dsMainLayout, "MessageStrings");
		}

		private void LoadResourceStrings() {
			//Resource Message
			string SQL = "select * from U_ResourceStrings";
			RePopulateDataset(SQL, daMainLayout, dsMainLayout, "ResourceStrings");
		}
		
		/// <summary>
		/// Refreshes dvMain from the layout, loads the raw tables, then fills every field
		/// occurrence from them; multiple-occurrence fields get one extra dvMain row per raw row.
		/// Example: a table with three rows gives occurrences 2 and 3 in addition to the original
		/// occurrence 1.
		/// </summary>
		private DataView PopulateRawData() {
			// "static" view of the record's raw data is passed to the public view
			Console.WriteLine("{0}, {1}",System.DateTime.Now.Second.ToString(), System.DateTime.Now.Millisecond.ToString());
            LoadDisplayView();
			LoadRawTables();
			
			//  Populate the record occurrences >1.
			DataView myPopView = new DataView (dvMain.Table, "FieldOcc = 1", "SystemTable", DataViewRowState.CurrentRows);
			foreach (DataRowView myDRV in myPopView) {
				if (myDRV["SystemTable"].ToString() != "") {
					
					// A non-zero MultipleIndex marks a field whose table holds several rows per
					// record.
					if (myDRV["MultipleIndex"].ToString() != "0") {
						int iMaxRows = this.dsRawData.Tables[myDRV["SystemTable"].ToString()].Rows.Count;
						
						// Starts at 2 because occurrence 1 is the row being walked.
						for (int iLoopThruRecs = 2; iLoopThruRecs <= iMaxRows; iLoopThruRecs++) {																
							// AddNew creates the row in dvMain's table; EndEdit below commits it
							// after the copied values and data are set.
							DataRowView newDxDRV = dvMain.AddNew();								
								
							foreach (DataColumn myDC in this.dvMain.Table.Columns) {
								newDxDRV[myDC.ColumnName.ToString()] = myDRV[myDC.ColumnName.ToString()];
							}
							newDxDRV["FieldOcc"] = iLoopThruRecs.ToString();				
							// Each new occurrence is filled from the raw row with the same
							// Occurrence value.
							PopRawDataSub(newDxDRV);																
							newDxDRV.EndEdit();
						}
					}

					/////////////////////////////////////////////////////////////////////////
					// This code was pulled out of this function operate on all occurances
					////////////////////////////////////////////////////////////////////////

					PopRawDataSub(myDRV);

				}
			}

			Console.WriteLine("{0}, {1}",System.DateTime.Now.Second.ToString(), System.DateTime.Now.Millisecond.ToString());
			return this.dvMain;
		
		}

		/// <summary>
		/// Reads the field's value from its raw table and writes it to Data entered, formatting
		/// times and dates and resolving lookup codes. Any error while reading is ignored and
		/// leaves the field empty.
		/// </summary>
		private void PopRawDataSub (DataRowView myDRV) {

			string myData = "";

			////////////////////////////////////////////////////////////////////////////////////////
			// Routine used by PopulateRawData to populate Data Entered for each type of data
			/////////////////////////////////////////////////////////////////////////////////////////

			try {

				// Single-occurrence fields always read row 0 of their table.
				if(myDRV["MultipleIndex"].ToString() == "0" && this.dsRawData.Tables[myDRV["SystemTable"].ToString()].Rows.Count >= 1) {

					myData = this.dsRawData.Tables[myDRV["SystemTable"].ToString()].Rows[0][myDRV["SystemName"].ToString()].ToString();

				}

					//For multiple index tables - read all the records in that particular table
				else if (this.dsRawData.Tables[myDRV["SystemTable"].ToString()].Rows.Count >= 1) {

					// Inefficient since this means that it goes through every single field

					DataView occurrenceView = new DataView(this.dsRawData.Tables[myDRV["SystemTable"].ToString()], "", "Occurrence", DataViewRowState.CurrentRows);
					// Find returns -1 when no raw row has this occurrence, and the field stays
					// empty.
					int iFoundInList = occurrenceView.Find(myDRV["FieldOcc"].ToString());
					if (iFoundInList != -1)
						myData = occurrenceView[iFoundInList][myDRV["SystemName"].ToString()].ToString();
				}

			}	
			catch (Exception) {
			}
			// An empty value leaves Data entered and RAWData as they were.
			if (myData != "")	{								
				if (myDRV["LookupTable"].ToString() == "") {
					// DataType 15 values are parsed as date-times and shown as 24-hour HH:mm;
					// DataType 11 values as yyyy/MM/dd.
					if (myDRV["DataType"].ToString() == "15")
						myDRV["Data entered"] = Convert.ToDateTime(myData).ToString("HH:mm");
					else if (myDRV["DataType"].ToString() == "11")
						myDRV["Data entered"] = Convert.ToDateTime(myData).ToString("yyyy/MM/dd");
					else
						myDRV["Data entered"] = myData;
						
				}
				else {	
					// Lookup tables RAW Data (foreign Key)
					myDRV["RAWData"] = myData;
					// For lookup fields the stored code "0" is shown as empty instead of being
					// looked up.
					if (myData == "0") {
						// If its 0 it means that no data is entered for this lookup table
						myDRV["Data entered"] = "";
					}
					else {
						// Converts Raw Data passed above (inherited for Foreign Key) to a new string
						// and stores it in data entered
						GetLookups(myDRV, "");
					}
				}
			}
		}

		public DateTime RecordKeyDate {
			set {KeyDate = (value);}
		}

		public string HospitalID {
			set{UserHospCode = value;}
		}

		public bool RecordLoading{
			get {return recordLoading;}
		}
	            
		public bool RecordScan{
			get {return this.recordScan;}
			set {this.recordScan = value;}
		}

		public string UserID{
			get {return this.WRUserID;}
			set {this.WRUserID = value;}
		}


		public string UserSensitivityLevel{
			get {return this.WRSenLevel;}
		}

		public int LookupCount{
			get {return lookupCount;}
		}

		public string CurrentChangedField {
			get {return currentChangedField;}
		}

		public string CurrentChangedFieldOcc {
			get {return this.currentChangedFieldOcc;}
		}
		public string CurrentChangedFieldValue {
			get {return this.currentChangedFieldValue;}
		}
		public string CurrentRecord {
			get {return this.recordID;}
			set {this.recordID = value;}
		}

		public string CurrentVisit {
			get {return this.VisitID;}
			set {this.VisitID = value;}
		}

		/// <summary>
		/// Clearing the scan group with "" also clears the group ID, so AddNewRecord no longer
		/// prefills the group field.
		/// </summary>
		public string MDASScanGroup {
			get {return this.mdasScanGroup;}
			set {
				this.mdasScanGroup = value;
				if (value == "") this.mdasGroupID = "";
			}
		}

		public string MDASScanNote {
			get {return this.mdasScanNote;}
			set { this.mdasScanNote = value;}
		}

		public string RecordToLoad {
			get{return this.recordToLoad;}
			set{this.recordToLoad = value;}
		}

		/// <summary>
		/// Returns the update history of the current record, newest first, with user and action
		/// names joined in.
		/// </summary>
		public DataView LoadHistory () {

		
			// Loads History
			DataSet myHistoryDS = new DataSet();
			StringBuilder SQL = new StringBuilder ("SELECT UserDescription AS [User], dbo.tMDAS_LU_System.DisplayDescription AS [Action], ActionDate AS [Date], UpdateNote ");
			SQL.Append("FROM dbo.tMDAS_UpdateHistory LEFT OUTER JOIN dbo.tMDAS_LU_System ON dbo.tMDAS_UpdateHistory.UpdateType = dbo.tMDAS_LU_System.Code LEFT OUTER JOIN ");
			SQL.Append("dbo.U_Users ON dbo.tMDAS_UpdateHistory.UserID = dbo.U_Users.Code ");
			SQL.Append("WHERE dbo.tMDAS_UpdateHistory.ID = '" + recordID + "' Order by ActionDate Desc");
			RePopulateDataset(SQL.ToString(), daLookups, myHistoryDS, "RecordHistory");
			DataView myHistoryDV = myHistoryDS.Tables["RecordHistory"].DefaultView;
			return myHistoryDV;

		}

		/// <summary>
		/// Inserts one history row with the server's GetDate time; WRUserID is written unquoted, so
		/// it must hold a number.
		/// </summary>
		public virtual void UpdateRecordHistory (g_RecordUpdateType RecUpdateType) {
			// Inserts into Database update History	

			StringBuilder SQL = new StringBuilder("INSERT INTO tMDAS_UpdateHistory (ID, UserID, ActionDate, UpdateType) VALUES ('");
			SQL.Append(recordID + "', ");
			SQL.Append(WRUserID + ", GetDate(), ");
			// The enum is written as its integer value.
			SQL.Append((int)RecUpdateType);
			SQL.Append(")" );
	
			// Update Database - Commit Update

			SqlCommand myCommand = new SqlCommand (SQL.ToString(), dcMain.MainConnection() );
			myCommand.ExecuteNonQuery();
		}

		/// <summary>
		/// Same as the other overload, but the note is passed as a parameter; a null note is stored
		/// as an empty string.
		/// </summary>
		public void UpdateRecordHistory (g_RecordUpdateType RecUpdateType, string UpdateNote) {
			// Inserts into Database update History	

			StringBuilder SQL = new StringBuilder("INSERT INTO tMDAS_UpdateHistory (ID, UserID, ActionDate, UpdateType, UpdateNote) VALUES ('");
			SQL.Append(recordID + "', ");
			SQL.Append(WRUserID + ", GetDate(), ");
			SQL.Append((int)RecUpdateType);
			SQL.Append (", @UpdateNote)" );
	
			// Update Database - Commit Update

			SqlCommand myCommand = new SqlCommand (SQL.ToString(), dcMain.MainConnection() );
			myCommand.Parameters.AddWithValue("@UpdateNote", UpdateNote ?? "");
			myCommand.ExecuteNonQuery();
		}

		/// <summary>
		/// Updates the layer with LayerID, or adds one with a new GUID when none matches, and
		/// returns the ID in use. Changes stay in dsMDASLayerInfo until SaveCurrentRecord runs
		/// Update.
		/// </summary>
		public string ChangeLayerInformation (string LayerID, string LayerNumber, string LayerNote) {

			// Requires that LoadLayerInformation has created the LayerInfo table.
			DataView myLayerDV = new DataView(dsMDASLayerInfo.Tables["LayerInfo"], "ID = '" + LayerID + "'", "", DataViewRowState.CurrentRows);
			
			// This is for the first layer insertion, a LayerID must be allocated

			if (myLayerDV.Count == 0) {
				// The new row gets a new GUID, so it is not in myLayerDV and the loop below does
				// nothing for it.
				LayerID = Guid.NewGuid().ToString();
				DataRow myDR = dsMDASLayerInfo.Tables["LayerInfo"].NewRow();
				myDR["ID"] = LayerID;
				myDR["RecordID"] = recordID;
				myDR["LayerNumber"] = LayerNumber;
				myDR["LayerNote"] = LayerNote;
				dsMDASLayerInfo.Tables["LayerInfo"].Rows.Add(myDR);	}

			// Updates the Layer Information

			foreach (DataRowView myDRV in myLayerDV) {
				// For an existing layer the ID is written back unchanged and the other values are
				// replaced.
				myDRV["ID"] = LayerID;
				myDRV["RecordID"] = recordID;
				myDRV["LayerNumber"] = LayerNumber;
				myDRV["LayerNote"] = LayerNote;
			}

			return LayerID;
		}

		/// <summary>
		/// Marks the matching layer rows as deleted; they leave the database when the layer adapter
		/// is updated at save time.
		/// </summary>
		public void DeleteLayer (string LayerID) {

			DataView myLayerDV = new DataView(dsMDASLayerInfo.Tables["LayerInfo"], "ID = '" + LayerID + "'", "", DataViewRowState.CurrentRows);
			foreach (DataRowView myDRV in myLayerDV) {
				myDRV.Delete();
			}

		}

		/// <summary>
		/// Builds a visit search from up to ten barcode strings; exactly one matching visit sets
		/// VisitID, while none or several asks the user for a scan note and starts a new scan
		/// group.
		/// </summary>
		public void FindImageVisit(string B1, string B2, string B3, string B4, string B5, string B6, string B7, string B8, string B9, string B10) {

			DataSet mydsDAS = new DataSet();
			// When every barcode is empty nothing is changed, not even VisitID.
			if (B1 + B2 + B3 + B4 + B5 + B6 + B7 + B8 + B9 + B10 != "") {

				StringBuilder SQL = new StringBuilder("SELECT UniversalID from AB_Main where ");
				// ParseBarcode is called twice per barcode, so its side effects, such as
				// FindMDASGrouping, can run twice.
				if (ParseBarcode(B1) != "") SQL.Append(ParseBarcode(B1));
				if (ParseBarcode(B2) != "") SQL.Append(ParseBarcode(B2));
				if (ParseBarcode(B3) != "") SQL.Append(ParseBarcode(B3));
				if (ParseBarcode(B4) != "") SQL.Append(ParseBarcode(B4));
				if (ParseBarcode(B5) != "") SQL.Append(ParseBarcode(B5));
				if (ParseBarcode(B6) != "") SQL.Append(ParseBarcode(B6));
				if (ParseBarcode(B7) != "") SQL.Append(ParseBarcode(B7));
				if (ParseBarcode(B8) != "") SQL.Append(ParseBarcode(B8));
				if (ParseBarcode(B9) != "") SQL.Append(ParseBarcode(B9));
				if (ParseBarcode(B10) != "") SQL.Append(ParseBarcode(B10));
				// Remove "and" from the string
				if (SQL.ToString().Substring(SQL.Length - 4, 4) == "and ") {
					// The query only runs when some barcode produced a "... and " clause, which is
					// cut from the end; barcodes that only set a group produce no query.
					RePopulateDataset(SQL.ToString().Remove(SQL.Length - 4, 4), daMDAS2, mydsDAS, "ImageVisit");
					DataView myDV = mydsDAS.Tables["ImageVisit"].DefaultView;
					// No single visit matched: ask for a scan note and start a new scan group
					if (myDV.Count > 1 || myDV.Count == 0) {

						// VisitID is cleared so AddNewRecord does not link the new record to a
						// visit.
						VisitID = "";
						
						// The prompt text is the resource string for T_NO_MATCH.
						InputDlg myIn = new InputDlg(GetSystemString(T_NO_MATCH), this);
						string myInput = "";

						// The dialog is shown again until its InputText has at least two
						// characters; myInput only takes the text when OK was pressed.
						do {
							if(DialogResult.OK == myIn.ShowDialog()) myInput = myIn.InputText;
						} while(myIn.InputText.Length < 2);
						mdasScanNote = myInput;
						// A new GUID names the scan group, which AddNewRecord writes into the
						// record.
						mdasScanGroup = Guid.NewGuid().ToString();


					}
					else if (myDV.Count == 1) {
						// A matched visit clears any scan group and note left from an earlier
						// scan.
						mdasScanGroup = ""; mdasScanNote = "";
						VisitID = myDV.Table.Rows[0]["UniversalID"].ToString();
					}
				}
			}
		}

		/// <summary>
		/// Returns the number of the layer with that ID, or "" when none; if several match, the
		/// last one wins.
		/// </summary>
		public string FindLayerNumber (string LayerID) {
			string myReturn = "";
			DataView myLayerDV = new DataView(dsMDASLayerInfo.Tables["LayerInfo"], "ID = '" + LayerID + "'", "", DataViewRowState.CurrentRows);
			foreach (DataRowView myDRV in myLayerDV) {
				myReturn = myDRV["LayerNumber"].ToString();
			}
		
			return myReturn;
		}

		/// <summary>
		/// Reverse of FindLayerNumber: the last layer with that number gives the ID, or "" when
		/// none.
		/// </summary>
		public string FindLayerID (string LayerNumber) {
			string myReturn = "";
			DataView myLayerDV = new DataView(dsMDASLayerInfo.Tables["LayerInfo"], "LayerNumber = '" + LayerNumber + "'", "", DataViewRowState.CurrentRows);
			foreach (DataRowView myDRV in myLayerDV) {
				myReturn = myDRV["ID"].ToString();
			}
		
			return myReturn;
		}

		public DataView FindLayerSet() {
			DataView myLayerDV = dsMDASLayerInfo.Tables["LayerInfo"].DefaultView;
			// Sorting the default view changes it for every user of that table's default view.
			myLayerDV.Sort = "LayerNumber";
			return myLayerDV;
		}

		/// <summary>
		/// Sets mdasGroupID from the code whose interfacein matches the barcode in lookup 71; none
		/// or several matches clear it.
		/// </summary>
		public void FindMDASGrouping (string groupBarCode) {
			
			string safeBarCode = groupBarCode == null ? "" : groupBarCode.Replace("'", "''");
			string mySQL = "select * from lu_codefile where lookupid = 71 and interfacein = '" + safeBarCode + "'" ;
			DataSet mydsGroup = new DataSet();
			RePopulateDataset(mySQL, this.daMDAS2, mydsGroup, "ImageGroup");
			DataView myDV = mydsGroup.Tables["ImageGroup"].DefaultView;
			if (myDV.Count == 1) {
				mdasGroupID = myDV.Table.Rows[0]["Code"].ToString();
			}
			else mdasGroupID = "";
		}

		/// <summary>
		/// Finds the document ID of the requested type in the current record, loads that document
		/// from its database, and returns its image bytes. When the record has no document of that
		/// type the empty image table is loaded and an empty array comes back.
		/// </summary>
		public byte[] LoadImages (string mdasDocType) {

			// Loads the images connected to the patient 
						
			string databaseName;
			string serverName;
			// The requested type is compared by enum name, while field 4813 holds the enum as a
			// number; an unknown name leaves the filter empty, so the view takes every row.
			string documentTypeFilter = "";

			// MDAS_DocType is a logical clause that finds the type of document: scanned/layer/unknown
			
			if (mdasDocType == g_MDASDocumentType.Scanned.ToString()) documentTypeFilter = "AppID = " + ApplicationID + " and [Data entered] = '" + (int)g_MDASDocumentType.Scanned + "' and FieldID = '4813'";
			else if (mdasDocType == g_MDASDocumentType.Layer.ToString()) documentTypeFilter = "AppID = " + ApplicationID + " and [Data entered] = '" + (int)g_MDASDocumentType.Layer + "' and FieldID = '4813'";
			else if (mdasDocType == g_MDASDocumentType.Unknown.ToString()) documentTypeFilter = "AppID = " + ApplicationID + " and [Data entered] = '" + (int)g_MDASDocumentType.Unknown + "' and FieldID = '4813'";

			// Field 4813 holds the document type and field 4812 at the same occurrence the
			// document ID, as saveDocuments writes them.
			DataView documentTypeRows = new DataView(dvMain.Table, documentTypeFilter, "Header_User", DataViewRowState.CurrentRows);

			string strSql;
			if (documentTypeRows.Count != 0) {
				// FindRow throws when there is no 4812 row at that occurrence.
				DataRowView myRow = FindRow ("4812", documentTypeRows[0]["FieldOcc"].ToString()); // Finds DocType in repository  (document id for sceand images)

				// Sets up the variable with the appropriate GUID

				if (mdasDocType == g_MDASDocumentType.Scanned.ToString()) this.mdasDocumentID = myRow["Data entered"].ToString();
				else if (mdasDocType == g_MDASDocumentType.Layer.ToString()) this.mdasLayerID = myRow["Data entered"].ToString();
				else if (mdasDocType == g_MDASDocumentType.Unknown.ToString()) this.mdasDocumentID = myRow["Data entered"].ToString();
				
				
				// Selects the single document row by its ID.
				strSql = "SELECT * FROM dbo.tMDAS_Document WHERE (dbo.tMDAS_Document.ID = '" + myRow["Data entered"].ToString() + "')";
			}
			else {
				// Sets up the variable with the appropriate GUID

				if (mdasDocType == g_MDASDocumentType.Scanned.ToString()) this.mdasDocumentID = "";
				else if (mdasDocType == g_MDASDocumentType.Layer.ToString()) this.mdasLayerID = "";

				// With no document, filling on the fixed ID keeps the Images table in place with
				// no matching row.
				strSql = "SELECT * FROM dbo.tMDAS_Document WHERE (dbo.tMDAS_Document.ID = '" + psuedoID + "')";
			}

			// Fields 4810 and 4811 may name another database and server for the documents; when
			// empty, the main connection's values are used.
			DataRowView myrow1 = FindRow("4810", "1");
			DataRowView myrow2 = FindRow("4811", "1");
			databaseName = myrow1["Data entered"].ToString();
			serverName = myrow2["Data entered"].ToString();


			if (databaseName == "") {
				databaseName = dcMain.DatabaseName;}

			if (serverName == "") {
				serverName = dcMain.ServerName;}
			
			SqlCommand mySQLC = new SqlCommand (strSql);

			// A different database or server gets its own connection from QuickConnection.
			if ((databaseName != dcMain.DatabaseName) || (serverName != dcMain.ServerName)) {
				mySQLC.Connection = dcMain.QuickConnection (databaseName, serverName);
			}
			else {
				mySQLC.Connection = dcMain.MainConnection();}
			mySQLC.CommandTimeout = 30;
			daMDAS.SelectCommand = mySQLC;
			// Rebuilding the builder keeps the image adapter able to save to the database it just
			// read from.
			this.cbDASImage = new SqlCommandBuilder(daMDAS);
			// Fill appends to Images, so documents loaded earlier stay in the table until it is
			// cleared, as AddNewRecord does.
			daMDAS.Fill(this.dsMDASImage, "Images");

			
			string documentID = ""; // used to load the correct document
			if (mdasDocType == g_MDASDocumentType.Scanned.ToString()) documentID = this.mdasDocumentID;
			else if (mdasDocType == g_MDASDocumentType.Layer.ToString()) documentID = this.mdasLayerID;
			else if (mdasDocType == g_MDASDocumentType.Unknown.ToString()) documentID = this.mdasDocumentID;

            // ReLoadImage looks the ID up among all rows held in Images.
            return this.ReLoadImage(documentID);
		}

		/// <summary>
		/// Returns the bytes of the image with this ID, or an empty array when there is none; the
		/// word "Scanned" is replaced by the document ID in field 4812 occurrence 1.
		/// </summary>
		public byte[] ReLoadImage (string DocumentID) {

			//used to load the correct document

		    byte[] img = new byte[0];
			if (DocumentID == g_MDASDocumentType.Scanned.ToString()) {
				DataRowView myRow = FindRow ("4812", "1");
				DocumentID = myRow["Data entered"].ToString();
			}

			// Sorted on ID so FindRows can search by document ID.
			this.dsMDASImage.Tables["Images"].DefaultView.Sort = "ID";
			DataRowView[] foundRow = this.dsMDASImage.Tables["Images"].DefaultView.FindRows(DocumentID);
			foreach (DataRowView myDRV in foundRow) {
                // With duplicate IDs the last row's image is returned.
                img = (byte[])myDRV["ImgData"];
			}
			return img;
		}

		/// <summary>
		/// Lists every document record sharing the visit of the current record, with group names,
		/// patient details and scan comment; only history rows of update types 1, 7 and 23 are
		/// joined, so a record with several such rows appears once per row.
		/// </summary>
		public DataView LoadImageFamily () {

			StringBuilder SQL = new StringBuilder("SELECT tMDAS_Record.ID, AB_Main.UniversalID, dbo.LU_CodeFile.UserDescription AS Group2, LU_CodeFile_1.UserDescription AS Group1, tMDAS_Record.DocumentNote, ");
			SQL.Append("LU_CodeFile_2.UserDescription AS Group3, ChartNumber, LastName + ', ' + FirstName AS FullName, convert(varchar(10), AdmitDate, 111) as AdmitDate, convert(varchar(10), DischargeDate, 111) as DischargeDate, dbo.tMDAS_Document_OrphenInfo.ScanComment ");
			SQL.Append(", tMDAS_Record.SensitivityLevel, dbo.tMDAS_UpdateHistory.ActionDate ");
			SQL.Append(" FROM dbo.tMDAS_Document_OrphenInfo RIGHT OUTER JOIN dbo.tMDAS_Record LEFT OUTER JOIN  dbo.tMDAS_UpdateHistory ON dbo.tMDAS_Record.ID = dbo.tMDAS_UpdateHistory.ID ON  ");
			SQL.Append(" dbo.tMDAS_Document_OrphenInfo.ID = dbo.tMDAS_Record.ID LEFT OUTER JOIN dbo.LU_CodeFile AS LU_CodeFile_2 ON dbo.tMDAS_Record.Group3 = LU_CodeFile_2.Code LEFT OUTER JOIN ");
			SQL.Append(" dbo.LU_CodeFile ON dbo.tMDAS_Record.Group2 = dbo.LU_CodeFile.Code LEFT OUTER JOIN dbo.LU_CodeFile AS LU_CodeFile_1 ON dbo.tMDAS_Record.Group1 = LU_CodeFile_1.Code LEFT OUTER JOIN ");
			SQL.Append(" dbo.AB_Main ON dbo.tMDAS_Record.UniversalID = dbo.AB_Main.UniversalID ");
			SQL.Append(" WHERE (dbo.tMDAS_Record.UniversalID in (select UniversalID from tMDAS_Record where ID = '" + recordID + "'))");
			SQL.Append(" AND (dbo.tMDAS_UpdateHistory.UpdateType IN (1, 7, 23)) ");
			SQL.Append(" order by ChartNumber, LU_CodeFile_1.UserDescription, ScanComment, dbo.tMDAS_UpdateHistory.ActionDate");

			// Cleared first because Fill would otherwise append to rows from an earlier call.
			this.dsMDASFamily.Clear();
			RePopulateDataset(SQL.ToString(), daMDAS2, dsMDASFamily, "DASFamily");
			DataView myDV = dsMDASFamily.Tables["DASFamily"].DefaultView;
			return myDV;

		}

		public DataView LoadImageFamilyUnlinked () {

			StringBuilder SQL = new StringBuilder("SELECT tMDAS_Record.ID, AB_Main.UniversalID, dbo.LU_CodeFile.UserDescription AS Group2, LU_CodeFile_1.UserDescription AS Group1, tMDAS_Record.DocumentNote, ");
			SQL.Append("LU_CodeFile_2.UserDescription AS Group3, ChartNumber, LastName + ', ' + FirstName AS FullName, convert(varchar(10), AdmitDate, 111) as AdmitDate, convert(varchar(10), DischargeDate, 111) as DischargeDate, dbo.tMDAS_Document_OrphenInfo.ScanComment, dbo.tMDAS_UpdateHistory.ActionDate ");
			SQL.Append("FROM dbo.LU_CodeFile RIGHT OUTER JOIN dbo.LU_CodeFile AS LU_CodeFile_2 RIGHT OUTER JOIN dbo.tMDAS_Record LEFT OUTER JOIN ");
			SQL.Append(" dbo.tMDAS_UpdateHistory ON dbo.tMDAS_Record.ID = dbo.tMDAS_UpdateHistory.ID LEFT OUTER JOIN dbo.tMDAS_Document_OrphenInfo ON dbo.tMDAS_Record.ID = dbo.tMDAS_Document_OrphenInfo.ID ON ");
			SQL.Append(" LU_CodeFile_2.Code = dbo.tMDAS_Record.Group3 ON dbo.LU_CodeFile.Code = dbo.tMDAS_Record.Group2 LEFT OUTER JOIN ");
			SQL.Append(" dbo.LU_CodeFile AS LU_CodeFile_1 ON dbo.tMDAS_Record.Group1 = LU_CodeFile_1.Code LEFT OUTER JOIN dbo.AB_Main ON dbo.tMDAS_Record.UniversalID = dbo.AB_Main.UniversalID ");
			// Lists document records not linked to a visit, meaning UniversalID 0, with the same
			// columns as LoadImageFamily.
			SQL.Append(" WHERE (dbo.tMDAS_Record.UniversalID = 0) AND (dbo.tMDAS_UpdateHistory.UpdateType IN (1, 7, 23))");
			SQL.Append(" ORDER BY dbo.AB_Main.ChartNumber, LU_CodeFile_1.UserDescription, dbo.tMDAS_Document_OrphenInfo.ScanComment, dbo.tMDAS_UpdateHistory.ActionDate");
			
			// Shares dsMDASFamily with LoadImageFamily, so one call clears the other's rows.
			this.dsMDASFamily.Clear();
			RePopulateDataset(SQL.ToString(), daMDAS2, dsMDASFamily, "DASFamilyUnlink");
			DataView myDV = dsMDASFamily.Tables["DASFamilyUnlink"].DefaultView;
			return myDV;

		}

		/// <summary>
		/// Reloads the layer rows of the current record and attaches a builder so SaveCurrentRecord
		/// can write layer changes.
		/// </summary>
		private void LoadLayerInformation() {

			// Loads Layer Information
			
			string strSQL = "SELECT * from tMDAS_LayerInfo where RecordID = '" + recordID + "'";
			this.dsMDASLayerInfo.Clear();
			RePopulateDataset(strSQL, daMDASLayerInfo, dsMDASLayerInfo, "LayerInfo", cbDASImageInfo);
			
		}


		/// <summary>
		/// Returns true when another user holds the record; otherwise writes a lock for the current
		/// user and returns false.
		/// </summary>
		public bool LockMDASRecord() {

			// Add data for records that are being looked at by other people 

			DeleteLockedMDASRecord();

			// This user's own locks were just deleted, so any lock row still found belongs to
			// another user.
			bool recordLocked = false;
			string strSQL = "SELECT * from tMDAS_Record_Lock where RecordID = '" + recordID + "'";

			this.dsRecordLocking = new DataSet();
			RePopulateDataset(strSQL, daRecordLocking, dsRecordLocking, "LockedRecord", cbRecordLocking);
			if (this.dsRecordLocking.Tables["LockedRecord"].Rows.Count == 0) {
				DataRow myDR = this.dsRecordLocking.Tables["LockedRecord"].NewRow();
				myDR["RecordID"] = recordID;
				myDR["UserID"] = WRUserID;
				myDR["DateLocked"] = DateTime.Now;
				this.dsRecordLocking.Tables["LockedRecord"].Rows.Add(myDR);
				// The lock is written at once, not at the next save.
				this.daRecordLocking.Update(this.dsRecordLocking, "LockedRecord");
			}
			else recordLocked = true;

			return recordLocked;
		}

		public bool MDASRecordLocked() {

			bool recordLocked = false;
			// Only checks; locks held by the current user are ignored and nothing is written.
			string strSQL = "SELECT * from tMDAS_Record_Lock where RecordID = '" + recordID + "' and UserID <> " + WRUserID;
			this.dsRecordLocking = new DataSet();
			RePopulateDataset(strSQL, daRecordLocking, dsRecordLocking, "LockedRecord", cbRecordLocking);
			if (this.dsRecordLocking.Tables["LockedRecord"].Rows.Count != 0) recordLocked = true;

			return recordLocked;
		}

		/// <summary>
		/// Copies the document links of OldID to the current record, except links of DocumentType
		/// 21; the documents themselves are not copied.
		/// </summary>
		public void CopyDocuments (string OldID) {

			// Function used to copy a document to a new ID

			StringBuilder SQL = new StringBuilder("insert into tMDAS_Document_Record_Link select '" + recordID + "', Occurrence, DocumentID, ");
			SQL.Append (" DocumentType, DocumentSize, DocumentName, DocumentNote from tMDAS_Document_Record_Link where id = @OldID");
			SQL.Append(" and DocumentType <> 21");
			SqlCommand myCommand = new SqlCommand (SQL.ToString(), dcMain.MainConnection() );
			// A null OldID is passed as an empty string, which copies no links.
			myCommand.Parameters.AddWithValue("@OldID", OldID ?? "");
			myCommand.ExecuteNonQuery();


		}

		/// <summary>
		/// Removes every lock of the current user; called on initialise, on lock, when adding a
		/// record and when closing.
		/// </summary>
		private void DeleteLockedMDASRecord() {
			string strSQL = "delete tMDAS_Record_Lock where UserID = " + WRUserID;
			SqlCommand myCommand = new SqlCommand (strSQL, dcMain.MainConnection() );
			myCommand.ExecuteNonQuery();
		}

		/// <summary>
		/// Turns a prefixed barcode into one SQL condition ending in "and ", for example "CN-123"
		/// into "ChartNumber = '123' and ", and keeps the value in the matching bc field; any other
		/// non-empty text except "DELETE" is treated as a group barcode.
		/// </summary>
		private string ParseBarcode (string BarCodeString) {

			/////////////////////////////////////////////////////////////////////////
			// Function parses the barcode string to populate fields
			// Output is cumulative string - required for the searching to be done later
			////////////////////////////////////////////////////////////////////////
			string strParsed = "";

			// A null barcode gives an empty string.
			if(BarCodeString == null) {		// Did nothing
			}
			else if(BarCodeString.IndexOf("CN-") == 0) {
				// Replace changes every "CN-" in the text, not only the prefix; the same holds for
				// the other prefixes.
				strParsed = BarCodeString.Replace("'", "''").Replace("CN-", "ChartNumber = '") + "' and ";
				bcChartnumber = BarCodeString.Replace("CN-", "");
			}
			else if(BarCodeString.IndexOf("EN-") == 0) {
				strParsed = BarCodeString.Replace("'", "''").Replace("EN-", "EncounterNumber = '") + "' and ";
				bcEncounternumber = BarCodeString.Replace("EN-", "");
			}
			else if(BarCodeString.IndexOf("AD-") == 0) {
				strParsed = BarCodeString.Replace("'", "''").Replace("AD-", "AdmitDate = '") + "' and ";
				bcAdmitDate = BarCodeString.Replace("AD-", "");
			}
			else if(BarCodeString.IndexOf("DD-") == 0) {
				strParsed = BarCodeString.Replace("'", "''").Replace("DD-", "DischargeDate = '") + "' and ";
				bcDischargeDate = BarCodeString.Replace("DD-", "");
			}
			else if(BarCodeString.IndexOf("RN-") == 0) {
				strParsed = BarCodeString.Replace("'", "''").Replace("RN-", "RegisterNumber = '") + "' and ";
				bcRegisternumber = BarCodeString.Replace("RN-", "");
			}			
			else if(BarCodeString != "DELETE" & BarCodeString != "")	{
				// A group barcode sets mdasGroupID and adds nothing to the visit query.
				FindMDASGrouping(BarCodeString);
			}

			return strParsed;
		}

		/// <summary>
		/// Writes the barcode values into fields 4801 to 4805, 4815 and 4816 occurrence 1, with an
		/// empty display value; nothing happens unless DoingBarcodeScan was set to true.
		/// </summary>
		private void PopulateBarcodeFields() {
			if (this.barCodeScanning) {
				ChangeFieldValue ("4801" , "1", bcChartnumber, "");
				ChangeFieldValue ("4802" , "1", bcEncounternumber, "");
				ChangeFieldValue ("4803" , "1", bcAdmitDate, "");
				ChangeFieldValue ("4804" , "1", bcDischargeDate, "");
				ChangeFieldValue ("4805" , "1", bcRegisternumber, "");
				ChangeFieldValue ("4815" , "1", bcAdmitTime, "");
				ChangeFieldValue ("4816" , "1", bcDischargeTime, "");
			}

		}

		public bool DoingBarcodeScan {
			set {this.barCodeScanning = value;}
		}
		
		public void LinkUnlinked (string UnlinkedIDs, string LinkToID) {

			// Used for the swapping out of Chartnumbers
			SqlCommand myCommand = new SqlCommand ();
			StringBuilder idList = new StringBuilder();
			// A null list is treated as empty text, which gives one empty ID.
			string[] unlinkedIDList = (UnlinkedIDs ?? "").Split(',');
			for (int i = 0; i < unlinkedIDList.Length; i++) {
				string paramName = "@UnlinkedID" + i.ToString();
				if (idList.Length > 0) idList.Append(", ");
				idList.Append(paramName);
				// Spaces and single quotes around each ID are removed before it is passed as a
				// parameter.
				myCommand.Parameters.AddWithValue(paramName, unlinkedIDList[i].Trim().Trim('\'').Trim());
			}
			StringBuilder SQL = new StringBuilder("update tMDAS_Record set Universalid = @LinkToID where ID in (" + idList.ToString() + ")");
			myCommand.Parameters.AddWithValue("@LinkToID", LinkToID ?? "");
			myCommand.CommandText = SQL.ToString();
			myCommand.Connection = dcMain.MainConnection();
			myCommand.ExecuteNonQuery();


		}

		#endregion

		/// <summary>
		/// Fills DataTableName from the query through da; when the table already exists, Fill adds
		/// the rows to it, so callers clear it first when they need only fresh rows.
		/// </summary>
		protected virtual void RePopulateDataset(string SQLSelect, System.Data.SqlClient.SqlDataAdapter da, DataSet ds, string DataTableName) {
		
			SqlCommand mySQLC = new SqlCommand (SQLSelect, dcMain.MainConnection());
			mySQLC.CommandTimeout = 30;
			da.SelectCommand = mySQLC;
			da.Fill(ds, DataTableName);

		}

		/// <summary>
		/// Same as RePopulateDataset but runs a prepared command with parameters on the main
		/// connection.
		/// </summary>
		private void FillDataset (SqlCommand command, System.Data.SqlClient.SqlDataAdapter da, DataSet ds, string DataTableName) {
			command.Connection = dcMain.MainConnection();
			command.CommandTimeout = 30;
			da.SelectCommand = command;
			da.Fill(ds, DataTableName);
		}

		/// <summary>
		/// This overload also attaches a command builder, so a later da.Update can write the
		/// table's changes.
		/// </summary>
		private void RePopulateDataset (string SQLSelect, System.Data.SqlClient.SqlDataAdapter da, DataSet ds, string DataTableName, SqlCommandBuilder cb) {
		
			// Allows for multiple tables and dynamic updating

			SqlCommand mySQLC = new SqlCommand (SQLSelect, dcMain.MainConnection());
			mySQLC.CommandTimeout = 30;
			da.SelectCommand = mySQLC;
			// The builder registers with the adapter and produces the insert, update and delete
			// commands from the select.
			cb = new SqlCommandBuilder(da);
			da.Fill(ds, DataTableName);

		}

		/// <summary>
		/// Searches visits that already have a document record (inner join with tMDAS_Record), on
		/// the field chosen by SearchField.
		/// </summary>
		public DataView SearchDAS (string SearchCode, g_SearchField SearchField) {
					
			// Searches Lookups using the "key-in" method - stating the appropriate search fields
			DataView myDV = new System.Data.DataView();
			StringBuilder SQL = new StringBuilder("SELECT distinct dbo.tMDAS_Record.UniversalID, ChartNumber, FirstName, LastName, EncounterNumber, BirthDate, HealthCareNumber, AdmitDate, DischargeDate, ModuleName, dbo.LU_Gender_I.UserDescription AS Gender ");
			SQL.Append("FROM dbo.LU_Gender_I RIGHT OUTER JOIN dbo.AB_Main INNER JOIN dbo.tMDAS_Record ON dbo.AB_Main.UniversalID = dbo.tMDAS_Record.UniversalID ON ");
			SQL.Append(" dbo.LU_Gender_I.Code = dbo.AB_Main.Gender LEFT OUTER JOIN dbo.U_AppIDs ON dbo.AB_Main.AppID = dbo.U_AppIDs.Code where ");
			// SearchWhere also adds the ORDER BY.
			SQL.Append(SearchWhere (SearchField, SearchCode));

			DataSet myGeneralDS= new DataSet();

			this.RePopulateDataset(SQL.ToString(), this.daLookups, myGeneralDS, "SearchDAS");
			
			myDV = myGeneralDS.Tables[0].DefaultView;

			return myDV;
		}

		/// <summary>
		/// Sets recordID to the first document record of the visit, or to the fixed psuedoID when
		/// none is found.
		/// </summary>
		public void SearchDAS2 (string UniversalID) {

			//Searches for an extra ID

			string SQL = "select top 1 id from tmdas_record where universalid = @UniversalID";

			DataSet myGeneralDs = new DataSet();
			SqlCommand mySQLC = new SqlCommand (SQL);
			mySQLC.Parameters.AddWithValue("@UniversalID", UniversalID ?? "");
			this.FillDataset(mySQLC, this.daLookups, myGeneralDs, "SearchDAS2");
			try {
				this.recordID = myGeneralDs.Tables[0].Rows[0][0].ToString();
			}
			catch (Exception) {
				// Any failure, including no row, falls back to psuedoID.
				this.recordID = psuedoID; }
			
		}

		/// <summary>
		/// Same search as SearchDAS but over every visit in AB_Main, with or without documents.
		/// </summary>
		public DataView SearchDASUnscanned (string SearchCode, g_SearchField SearchField) {
					
			// Searches Lookups using the "key-in" method - stating the appropriate search fields
			DataView myDV = new System.Data.DataView();

			// Only active modules can be assigned

			StringBuilder SQL = new StringBuilder("SELECT distinct AB_Main.UniversalID, ChartNumber, FirstName, LastName, EncounterNumber, BirthDate, HealthCareNumber, AdmitDate, DischargeDate, ModuleName, dbo.LU_Gender_I.UserDescription AS Gender ");
			SQL.Append(" FROM dbo.AB_Main LEFT OUTER JOIN dbo.LU_Gender_I ON dbo.AB_Main.Gender = dbo.LU_Gender_I.Code LEFT OUTER JOIN dbo.U_AppIDs ON dbo.AB_Main.AppID = dbo.U_AppIDs.Code where ");
			SQL.Append(SearchWhere (SearchField, SearchCode));
			DataSet myGeneralDS= new DataSet();
			this.RePopulateDataset(SQL.ToString(), this.daLookups, myGeneralDS, "SearchDAS");
			myDV = myGeneralDS.Tables[0].DefaultView;
			return myDV;
		}

		/// <summary>
		/// Sets recordID and returns true only when a document record exists for the visit;
		/// otherwise recordID keeps its old value.
		/// </summary>
		public bool SearchWRRecord (string WRUniversalID) {

			//takes the visit from the bar code of a WR date
			bool Result = false;

			string SQL = "SELECT TOP 1 ID FROM dbo.tMDAS_Record WHERE (UniversalID = @UniversalID)";

			DataSet myGeneralDS= new DataSet();
			SqlCommand mySQLC = new SqlCommand (SQL);
			mySQLC.Parameters.AddWithValue("@UniversalID", WRUniversalID ?? "");
			this.FillDataset(mySQLC, this.daLookups, myGeneralDS, "SearcWRRecord");
			if (myGeneralDS.Tables["SearcWRRecord"].Rows.Count == 1) {
				recordID = myGeneralDS.Tables["SearcWRRecord"].Rows[0]["ID"].ToString();
				Result = true;
			}

			return Result;
		}


		/// <summary>
		/// Builds the WHERE and ORDER BY for a visit search: text fields use a prefix LIKE, date
		/// fields an equality match. SearchCode must not be null.
		/// </summary>
		private string SearchWhere (g_SearchField SearchField, string SearchCode) {

			// Assumption .. if its not the visit its the chart number .. or would you like to specify a searchfield
			
			string mySearchLogic = "";
			// Quick replace for valid text sqls
			SearchCode = SearchCode.Replace("'", "''");
	
			// Example: Chart with "12" gives "chartnumber like '12%' Order by ChartNumber".
			if (SearchField == g_SearchField.Chart) mySearchLogic = "chartnumber like '" + SearchCode + "%' Order by ChartNumber";
			else if (SearchField == g_SearchField.LastName) mySearchLogic = "LastName like '" + SearchCode + "%' Order by LastName";
			else if (SearchField == g_SearchField.FirstName) mySearchLogic = "FirstName like '" + SearchCode + "%' Order by FirstName";
			else if (SearchField == g_SearchField.HCN) mySearchLogic = "HealthCareNumber like '" + SearchCode + "%' Order by HealthCareNumber";
			else if (SearchField == g_SearchField.Brithdate) mySearchLogic = "Birthdate = '" + SearchCode + "' Order by Birthdate";
			else if (SearchField == g_SearchField.AdmitDate) mySearchLogic = "Admitdate = '" + SearchCode + "' Order by Admitdate";
			else if (SearchField == g_SearchField.DischargeDate) mySearchLogic = "DischargeDate = '" + SearchCode + "' Order by DischargeDate";

			return mySearchLogic;


		}

		/// <summary>
		/// Lists reports that are currently valid for this application, for the given institution
		/// or for any, and for the user's role or none.
		/// </summary>
		public DataView ReportSelectionList (string InstNumber) {

			// listst all reports that falls into theperiod between valid from and to
			// else it will only show the reports that are flagged as always valid
			DataView myDV = new System.Data.DataView();

			StringBuilder SQL = new StringBuilder("SELECT * from LU_Reports where getdate() between ValidFrom and ValidTo");
			// A report with no InstitutionNumber, or 0, is shown for every institution.
			SQL.Append(" and AppID = " + applicationID + " and (isnull(InstitutionNumber, 0) = 0 or InstitutionNumber = @InstNumber)");

			// Without a role the user ID stands in for the role, as in LoadFields.
			if (WRRoleID == "0") SQL.Append("and (isnull(RoleID, 0) = 0 or RoleID = " + WRUserID + ")");
			else SQL.Append("and (isnull(RoleID, 0) = 0 or RoleID = " + WRRoleID + ")");
		
			DataSet myGeneralDS= new DataSet();
			SqlCommand mySQLC = new SqlCommand (SQL.ToString());
			mySQLC.Parameters.AddWithValue("@InstNumber", InstNumber ?? "");
			this.FillDataset(mySQLC, this.daLookups, myGeneralDS, "SearchReportSelection");
			myDV = myGeneralDS.Tables[0].DefaultView;
			return myDV;

		}

		/// <summary>
		/// Starts a new record with a fresh GUID and an empty layout, then prefills group, scan
		/// note and visit fields from the last barcode scan; NewRecordLoad is raised only when no
		/// visit is set.
		/// </summary>
		public void AddNewRecord() {
			///////////////////////////////////////////////////////////////////////////////////////////////////
			//there is logic required to ADD a new row, OCC row (for diagnosis group or procedures)
			///////////////////////////////////////////////////////////////////////////////////////////////////

			// Memory cleanup Routine
			MemoryCleanup();

			// A new GUID means LoadRawTables finds no rows, so the tables come back empty and raw
			// rows are created on the first change.
			this.recordID = Guid.NewGuid().ToString();
			this.mdasLayerID = "";
			this.mdasDocumentID = "";

			// PopulateRawData also calls LoadDisplayView, so the layout is copied twice.
			LoadDisplayView();
            
			// Release records locked by this user
			this.DeleteLockedMDASRecord();

			// datadview created for each recordworkunit

			PopulateRawData();

			/////////////////////////////////////////////////////////////////////
			///NO Events should fire while New Record Load is Running
			///Event must fire for barcode scan new & old
			/////////////////////////////////////////////////////////////////////

			this.recordLoading = true;

			// The prefill below runs with recordLoading set, so those values are not marked as
			// changed.
			dsMDASImage.Tables["Images"].Clear();	// so that a livelink of a document doesn't come up

			if (mdasGroupID != "")	{
				ChangeFieldValue("4807", "1",mdasGroupID, "");
				// Resolves the group code into its display text.
				SearchLookups("4807", "1", "");
			}

			// A scan note means no visit matched; the note and the scan-group ID go into fields
			// 4818 and 4817.
			if (this.mdasScanNote != "") {
				this.VisitID = "0"; // this prevents datachange events from parsing checks
				ChangeFieldValue("4818", "1", this.mdasScanNote);
				ChangeFieldValue("4817", "1", mdasScanGroup);
			}
			
		    // After a scan note, VisitID is "0" here, so field 4800 is set to "0" and the barcode
		    // fields are skipped; VisitID is cleared again below.
		    if (VisitID != "") {
				ChangeFieldValue("4800", "1", this.VisitID, "");
				SearchLookups("4800", "1", "");
				// Barcode values are copied only for a record linked to a matched visit.
				if (this.mdasScanNote == "") PopulateBarcodeFields();
			}
			else this.NewRecordLoad(this, new EventArgs());	// Findimagevisit is the only place it finds nothing
			// Visit is loaded

			if (mdasScanNote != "") this.VisitID = "";

			// Cleared last so that later user edits are tracked as changes.
			this.recordLoading =false;

		}

		public void RecordLoadingIsComplete() {
			this.RecordLoadingComplete(this, new EventArgs());
		}

		/// <summary>
		/// Saves user settings, releases the user's locks and writes the logout time before raising
		/// M20ApplicationClosing.
		/// </summary>
		public void CloseThisApplication() {
			//Used by the caller to force this to happen
			SaveAllUserSettings();
			M20ApplicationClosing(this, new EventArgs());
		}

		/// <summary>
		/// Order of the save: raw tables first, then orphan links, then audit, which clears
		/// Original, then layers.
		/// </summary>
		public void SaveCurrentRecord() {
			// Set so that writes during the save raise no state events and mark no fields as
			// changed.
			this.recordLoading = true;   // allows data to be populated without change events
			SaveRecord();
			SaveMDASOrphen();

			UpdateAuditTrail();

			// The layer table exists only after a record was loaded, so the update is skipped
			// before that.
			if (dsMDASLayerInfo.Tables.Count != 0) {
			// Stops metadynamic filled views from being updated
			this.daMDASLayerInfo.Update(dsMDASLayerInfo, "LayerInfo");}

			this.recordLoading =false;

		}

		/// <summary>
		/// Links scanned records of the scan group to the chosen visit and removes their orphan
		/// rows. It runs before UpdateAuditTrail because it needs field 4818's Original, which the
		/// audit clears.
		/// </summary>
		private void SaveMDASOrphen() {

			// routine for when a new record is scanned into system and the record is linked to a visit
			// Deletes record from the tMDAS_Document_OrphenInfo

			if (this.FindFieldDataEntered("4800", "1") != "" & this.FindFieldOriginal("4818", "1") != "") {

				// The visit ID is taken from RAWData of field 4800 and written unquoted, so it
				// must be numeric.
				string SQL = "Update tMDAS_Record set UniversalID = " + this.FindFieldRAWData("4800", "1") + " where ID in (select ID from tMDAS_Document_OrphenInfo where ScanGroup = '" + this.FindFieldDataEntered("4817", "1") + "')";
				SqlCommand myCommand = new SqlCommand (SQL, dcMain.MainConnection() );
				myCommand.ExecuteNonQuery();

				//Deletes orphen record from MAS
				SQL = "delete tMDAS_Document_OrphenInfo where ScanGroup = '" + this.FindFieldDataEntered("4817", "1") + "' or ScanComment = ''" ;
				// This delete also removes every orphan row whose ScanComment is empty, not only
				// those of this scan group.
				myCommand = new SqlCommand (SQL, dcMain.MainConnection() );
				myCommand.ExecuteNonQuery();
			}


		}

		/// <summary>
		/// Saves each raw table of the current application through its adapter and writes a history
		/// row for every save.
		/// </summary>
		private void SaveRecord() {

			short tableIDint = 0;   
			dvStaticMain.Table = dsMainLayout.Tables["U_TableLoad"]; 
			dvStaticMain.RowFilter  = "AppID = " + ApplicationID;
			dvStaticMain.Sort = "AppID"; 
			dvStaticMain.RowStateFilter = DataViewRowState.CurrentRows;
			// The slots in daArray must have been filled by LoadRawTables for this same
			// application.
			DataRowView[] myRSArray = dvStaticMain.FindRows (new Object[] {ApplicationID});
			foreach (DataRowView myDRV in myRSArray) {
				Console.WriteLine (myDRV["SystemTable"].ToString());
				tableIDint = Convert.ToInt16(myDRV["SystemTableID"].ToString());

				daArray[tableIDint].Update(dsRawData, myDRV["SystemTable"].ToString());			
			}

			// Written on every save, whether or not any table changed.
			UpdateRecordHistory(g_RecordUpdateType.DocInfoUpdated);

		}

		/// <summary>
		/// Saves pending image rows; a history row of updateType is written only when the Images
		/// table holds changes, and errors are printed and thrown again.
		/// </summary>
		private void saveDocuments(g_RecordUpdateType updateType) {
			
			try {

				// Update history is written only when there are image changes
				DataTable myChanges = this.dsMDASImage.Tables["Images"].GetChanges();

				if (myChanges != null && myChanges.Rows.Count > 0) {
					UpdateRecordHistory(updateType);
					// GetChanges returns a copy, so disposing it leaves the original rows to
					// Update.
					myChanges.Dispose();
				}
				this.daMDAS.Update(this.dsMDASImage, "Images");
			}
			catch (Exception Ex) {
				System.Console.WriteLine(Ex.ToString());
				throw;
			}

		}

		/// <summary>
		/// Adds the image as a new document row with a new GUID, saves it, and stores the ID and
		/// type in the record: occurrence 1 of fields 4812 and 4813 for scanned or unknown
		/// documents, occurrence 2, hidden, for layers.
		/// </summary>
		private string saveDocuments(byte[] currentImage, g_RecordUpdateType updateType, g_MDASDocumentType documentType) {
			Guid newDocGUID = Guid.NewGuid();
			System.Console.WriteLine(newDocGUID.ToString());
			// Keeps the new ID so a later SaveDocuments for the same type overwrites this
			// document.
			if (documentType == g_MDASDocumentType.Scanned || documentType == g_MDASDocumentType.Unknown) this.mdasDocumentID = newDocGUID.ToString();
			else if (documentType == g_MDASDocumentType.Layer) this.mdasLayerID = newDocGUID.ToString();

 			DataRow myNewrow = this.dsMDASImage.Tables["Images"].NewRow();
			myNewrow["ImgData"] = currentImage;
			myNewrow["ID"] = newDocGUID;
 			this.dsMDASImage.Tables["Images"].Rows.Add(myNewrow);


			// Saving here writes the image before the field values are set.
			saveDocuments(updateType);

			if (documentType == g_MDASDocumentType.Scanned || documentType == g_MDASDocumentType.Unknown) {
				this.ChangeFieldValue("4812", "1", mdasDocumentID);
				this.ChangeFieldValue("4813", "1", ((int)documentType).ToString());
			}

			// Hiding the occurrence 2 fields keeps the layer's ID and type out of the visible
			// fields.
			if (documentType == g_MDASDocumentType.Layer)	{
				this.ChangeFieldValue("4812", "2", mdasLayerID);
				this.ChangeFieldState("4812", "2", false);
				this.ChangeFieldValue("4813", "2", ((int)documentType).ToString());
				this.ChangeFieldState("4813", "2", false);
			}

			return newDocGUID.ToString();
		}

		/// <summary>
		/// Overwrites the current document of this type when it is in Images, otherwise adds a new
		/// one; returns the ID used.
		/// </summary>
		public virtual string SaveDocuments(byte[] currentImage, g_RecordUpdateType updateType, g_MDASDocumentType documentType) {

			string documentID = "";
			// The ID comes from the last LoadImages or save; an empty ID matches no row and leads
			// to a new document.
			if (documentType == g_MDASDocumentType.Scanned || documentType == g_MDASDocumentType.Unknown) documentID = this.mdasDocumentID;
			else if (documentType == g_MDASDocumentType.Layer) documentID = this.mdasLayerID;

			this.dsMDASImage.Tables["Images"].DefaultView.Sort = "ID";
			// Sorted on ID so FindRows can search by document ID.
			DataRowView[] foundRows = this.dsMDASImage.Tables["Images"].DefaultView.FindRows(documentID);

            foreach (DataRowView foundRow in foundRows) {
				foundRow["ImgData"] = currentImage;
				this.saveDocuments(updateType);

			}
			// Only reached with no match; the new GUID is returned.
			if (foundRows.Length == 0)	documentID = this.saveDocuments(currentImage, updateType, documentType);
			return documentID;
		}

		/// <summary>
		/// Loads the user's settings and attaches a builder so SaveAllUserSettings can write them
		/// back.
		/// </summary>
		private void LoadUsersSettings () {

			string strSQL = "SELECT * from [W_CustomUserSettingsMDAS] where UserID = " + WRUserID;
			this.dsUserSettings.Clear();
			RePopulateDataset(strSQL, daUserSettings, dsUserSettings, "UserSettings", cbDASDocking);
		}

        
		
		/// <summary>
		/// Returns the first matching value as an int, or Default when none; a value that is not a
		/// number makes Convert.ToInt32 throw.
		/// </summary>
		public virtual int GetUserSettings (string Folder, string Property, int Default) {
			
			int returnValue;
			DataTable myDT = this.dsUserSettings.Tables["UserSettings"];
			DataView myDV = new System.Data.DataView(myDT , "Folder = '" + Folder + "' and Property = '" + Property + "'", "", DataViewRowState.CurrentRows);
			if (myDV.Count == 0) {
				returnValue = Default;
			}
			else {
				// With duplicates the first row wins.
				returnValue = Convert.ToInt32(myDV[0]["Val"]);
			}

			return returnValue;

		}

		/// <summary>
		/// Returns "" unless exactly one row matches.
		/// </summary>
		public string GetUserSettings (string Folder, string Property) {
			
			string returnValue = "";
			DataTable myDT = this.dsUserSettings.Tables["UserSettings"];
			DataView myDV = new System.Data.DataView(myDT , "Folder = '" + Folder + "' and Property = '" + Property + "'", "", DataViewRowState.CurrentRows);
			if (myDV.Count == 1) {
				returnValue = myDV[0]["Val"].ToString();
			}

			return returnValue;

		}

		/// <summary>
		/// Changes only the in-memory table; settings reach the database when SaveAllUserSettings
		/// runs at close.
		/// </summary>
		public void SaveUserSetting (string Folder, string Property, string SettingValue) {
			DataTable myDT = this.dsUserSettings.Tables["UserSettings"];
			DataView myDV = new System.Data.DataView(myDT , "Folder = '" + Folder + "' and Property = '" + Property + "'", "", DataViewRowState.CurrentRows);
			if (myDV.Count == 0) {
				DataRow myDR = myDV.Table.NewRow();
				myDR["Val"] = SettingValue;
				myDR["UserID"] = this.WRUserID;
				myDR["Folder"] = Folder;
				myDR["Property"] = Property;
				myDV.Table.Rows.Add(myDR);
			}
			else { 
				// An equal value is not written again, so the row does not count as changed.
				if (myDV[0]["Val"].ToString() != SettingValue)	myDV[0]["Val"] = SettingValue;
			}
		}

		/// <summary>
		/// Saves settings, releases locks and closes the login row, in that order.
		/// </summary>
		private void SaveAllUserSettings(){

			this.daUserSettings.Update(dsUserSettings, "UserSettings");
			// docking
			this.DeleteLockedMDASRecord();

			this.LoginAuditSave();

		}
		/// <summary>
		/// Loads every docking row, keeps the adapter's builder for SaveUserWindows, and returns
		/// the current user's data, or an empty array when there is none.
		/// </summary>
		public byte[] LoadUserWindows() {

			SqlCommand mySQLC = new SqlCommand ("SELECT * FROM tMDAS_SYS_Docking", this.dcMain.MainConnection());
			mySQLC.CommandTimeout = 30;
			this.daMainLayout.SelectCommand = mySQLC;
			// Reuses daMainLayout, replacing its select, so SaveUserWindows must follow this call,
			// as the DockingData table exists only after it.
			this.cbDASDocking = new SqlCommandBuilder(daMainLayout);
			this.dsDocking.Clear();
			this.daMainLayout.Fill(this.dsDocking, "DockingData");

			DataView myDV = new DataView(dsDocking.Tables["DockingData"], "UserID = " + WRUserID, "UserID", DataViewRowState.CurrentRows);
			byte[] returnValue = new byte[0];
			// With several rows for the user the last one wins.
			foreach (DataRowView myDRV in myDV) {
				returnValue = (byte[]) myDRV["DockingData"];
			}

			return returnValue;
		}

		/// <summary>
		/// Adds or replaces the user's docking row and writes it at once through daMainLayout.
		/// </summary>
		public void SaveUserWindows(byte[] userWindows) {
			DataRow newRow;
			DataView myDV = new DataView(dsDocking.Tables["DockingData"], "UserID = " + WRUserID, "UserID", DataViewRowState.CurrentRows);
			if (myDV.Count == 0) {
				newRow = dsDocking.Tables["DockingData"].NewRow();
				newRow["DockingData"] = userWindows;
				newRow["UserID"] = WRUserID;
				dsDocking.Tables["DockingData"].Rows.Add(newRow);
			}
			else {
				myDV[0]["DockingData"] = userWindows;
			}

			daMainLayout.Update(dsDocking, "DockingData");
		}

        #region "Utility"
        ///////////////////////////////////////////////////////////
        /// Utility Functions
        ///////////////////////////////////////////////////////////
		public string EncryptionPwd  {
			get {return "ENCRYPTION_PASSWORD_PLACEHOLDER";}
		}

		private void MemoryCleanup() {
			// Garbage collection based routines for memory hogggers
			// Used when adding a new record
			GC.Collect();
			// Waits for finalizers after the collection so the memory they free is released before
			// the working set is trimmed.
			GC.WaitForPendingFinalizers();
			Process myProcess = Process.GetCurrentProcess();
			SetProcessWorkingSetSize(myProcess.Handle, -1, -1);

		}

		/// <summary>
		/// Returns the entered value of the first matching row, or "" when there is none; unlike
		/// the other FindField methods, errors are swallowed.
		/// </summary>
		public string FindFieldDataEntered (string FKey, string Occurrence) {

			// Function to Replace Findfields in the program
			string tempString = "";
			dvMain.Sort = "FieldID, FieldOcc"; 
			try {
			
				DataRowView[] myRDVArray = dvMain.FindRows (new Object[] {FKey, Occurrence}); 
				if (myRDVArray.Length != 0) tempString = myRDVArray[0]["Data entered"].ToString();
			}
				// Eats error, may not have any value
			catch (Exception) {}
			return tempString;
		}

		/// <summary>
		/// Returns "" when the pair is missing.
		/// </summary>
		public string FindFieldOriginal (string FKey, string Occurrence) {

			// Function to Replace Findfields in the program
			string tempString = "";
			dvMain.Sort = "FieldID, FieldOcc"; 
			DataRowView[] myRDVArray	= dvMain.FindRows (new Object[] {FKey, Occurrence}); 
			if (myRDVArray.Length != 0) tempString = myRDVArray[0]["Original"].ToString();

			return tempString;
		}

		public string FindFieldRAWData (string FKey, string Occurrence) {

			// Function to Replace Findfields in the program
			string tempString = "";
			dvMain.Sort = "FieldID, FieldOcc"; 
			DataRowView[] myRDVArray = dvMain.FindRows (new Object[] {FKey, Occurrence}); 
			if (myRDVArray.Length != 0) tempString = myRDVArray[0]["RAWData"].ToString();

			return tempString;
		}

		public string FindFieldValidationData (string FKey, string Occurrence) {

			// Function to Replace Findfields in the program
			string tempString = "";
			dvMain.Sort = "FieldID, FieldOcc"; 
			DataRowView[] myRDVArray = dvMain.FindRows (new Object[] {FKey, Occurrence}); 
			if (myRDVArray.Length != 0) tempString = myRDVArray[0]["ValidationData"].ToString();

			return tempString;
		}

		/// <summary>
		/// True only when FieldVisible is exactly "1"; a missing row counts as not visible.
		/// </summary>
		public bool FindFieldVisible (string FKey, string Occurrence) {
			// Function to Replace Findfields in the program
			bool tempBool = false;
			dvMain.Sort = "FieldID, FieldOcc"; 
			DataRowView[] myRDVArray = dvMain.FindRows (new Object[] {FKey, Occurrence}); 
			if (myRDVArray.Length != 0) {
				if (myRDVArray[0]["FieldVisible"].ToString() == "1") tempBool = true;
			}

			return tempBool;
		}

		////////////////////////
		/// Debug Functions
		public DataView DebugMainDV() {
			// Returns the live dvMain itself, so changes made through it reach the record.
			return this.dvMain;}

		/// <summary>
		/// Returns the image of the first link of DocumentType 22 for the record, or an empty array
		/// when there is no such link or image.
		/// </summary>
		public byte[] LoadThumbNailImage (string RecordID) {
				// Routine to load "thumbnail" images
				
				// Selects first Chart bound image Else

				byte[] imageData = new byte[0];
				string firstImageID = "";
					string strSql = "select [DocumentID] from dbo.tMDAS_Document_Record_Link where [ID] = @RecordID and DocumentType = 22";

				SqlCommand mySQLC = new SqlCommand (strSql);
				mySQLC.Parameters.AddWithValue("@RecordID", RecordID ?? "");
				SqlDataAdapter myDA = new SqlDataAdapter();
				DataSet myDS = new DataSet();
				mySQLC.Connection = this.dcMain.MainConnection();
				mySQLC.CommandTimeout = 30;
				myDA.SelectCommand = mySQLC;
				myDA.Fill(myDS, "ImageID");

				// Only the first link found is used.
				if (myDS.Tables[0].Rows.Count != 0) firstImageID = myDS.Tables[0].Rows[0][0].ToString();

				if (firstImageID.Length != 0) {

					//Gets an image for the thumbnail
					strSql = "select [ID], [ImgData] from dbo.tMDAS_Document where [ID] = '" + firstImageID + "'";
					SqlCommand mySQLJ = new SqlCommand (strSql);
					SqlDataAdapter myDA1 = new SqlDataAdapter();
					DataSet myDS1 = new DataSet();
					mySQLJ.Connection = this.dcMain.MainConnection();
					mySQLJ.CommandTimeout = 30;
					myDA1.SelectCommand = mySQLJ;
					myDA1.Fill(myDS1, "Image");
					if (myDS1.Tables[0].Rows.Count != 0) {
						myDS1.Tables[0].DefaultView.Sort = "[ID]";
						// Sorted on ID so FindRows can search for the linked document.
						DataRowView[] foundRows = myDS1.Tables[0].DefaultView.FindRows(firstImageID);

                        foreach (DataRowView foundRow in foundRows) {
							imageData = (byte[])foundRow["ImgData"];
						}
					}
				}

				return imageData;

		}
		

		/// <summary>
		/// Maps a group code to its sensitivity level and that level to a display code of lookup
		/// 74; returns "" when either step finds nothing. An empty GroupID is searched as "0"; a
		/// null one throws.
		/// </summary>
		public string GetGroupSensitivityLevelDisplayCode (string GroupID) {
			// For MDAS Forms, a sensitivity level is related to a display code
			
			string SensitivityLevelCode = "";
			string SensitivityDisplayCode = "";
			if (GroupID.Length == 0) GroupID = "0";

			// Finds LookUp ID
			string strSql = "select [SensitivityLevel] from dbo.[LLU_MDAS_Group_Sensitivity] where [LUCode] = @LUCode";

			SqlCommand mySQLC = new SqlCommand (strSql);
			mySQLC.Parameters.AddWithValue("@LUCode", GroupID);
			SqlDataAdapter myDA = new SqlDataAdapter();
			DataSet myDS = new DataSet();

			mySQLC.Connection = this.dcMain.MainConnection();
			mySQLC.CommandTimeout = 30;
			myDA.SelectCommand = mySQLC;
			myDA.Fill(myDS, "GroupSensitivity");

			if (myDS.Tables[0].Rows.Count != 0) SensitivityLevelCode = myDS.Tables[0].Rows[0][0].ToString();


			// The level is written unquoted into the second query, so it must be numeric.
			if (SensitivityLevelCode.Length > 0) {

				// Find Lookup ID's Description
				strSql = "select [DisplayCode] from dbo.[LU_CodeFile] where [LookUpID] = 74 and [Code] = " + SensitivityLevelCode;
				SqlCommand mySQLJ = new SqlCommand (strSql);
				SqlDataAdapter myDA1 = new SqlDataAdapter();
				DataSet myDS1 = new DataSet();
				mySQLJ.Connection = this.dcMain.MainConnection();
				mySQLJ.CommandTimeout = 30;
				myDA1.SelectCommand = mySQLJ;
				myDA1.Fill(myDS1, "SensitivityDisplay");
				if (myDS1.Tables[0].Rows.Count != 0) SensitivityDisplayCode = myDS1.Tables[0].Rows[0][0].ToString();
			}
			return SensitivityDisplayCode;
		}	
		
		
		/// <summary>
		/// Allows the view when the user's level is at least the record's level; an empty RecordID
		/// means the current record. Example: a user at 200409 may view a record at 200404.
		/// </summary>
		public bool CheckUserSensitivityLevel(string RecordID) {
						
			bool allowRecordView = false;
			string recordSensitivityLevel = "200404"; // Set record sensitivity level to General patient record (Default)
			int iRecordSensitivityLevel;
			int iUserSensitivityLevel;
			// RecordID must not be null, since Length is read first.
			if (RecordID.Length == 0) RecordID = this.recordID;
			// Get the sensitivity level from the patient's record
			string strSql = "select [SensitivityLevel] from dbo.[tMDAS_Record] where [ID] = @RecordID";
			SqlCommand mySQLC = new SqlCommand (strSql);
			mySQLC.Parameters.AddWithValue("@RecordID", RecordID ?? "");
			SqlDataAdapter myDA = new SqlDataAdapter();
			DataSet myDS = new DataSet();
			mySQLC.Connection = this.dcMain.MainConnection();
			mySQLC.CommandTimeout = 30;
			myDA.SelectCommand = mySQLC;
			myDA.Fill(myDS, "CheckSensitivity");
			// A record with no row keeps the default level.
			if (myDS.Tables[0].Rows.Count != 0) recordSensitivityLevel = myDS.Tables[0].Rows[0][0].ToString();
			
			// Parse sensitivity level strings into integers
			if (!int.TryParse(this.WRSenLevel, out iUserSensitivityLevel)) iUserSensitivityLevel = 200409;
			// Values that do not parse fall back to the same defaults as the fields.
			if (!int.TryParse(recordSensitivityLevel, out iRecordSensitivityLevel)) iRecordSensitivityLevel = 200404; 			
			
			// Compare user and record sensitivity level
			if (iUserSensitivityLevel >= iRecordSensitivityLevel) {
				allowRecordView = true;
			}
			
			return allowRecordView;
		}


		/// <summary>
		/// Returns the first dependency whose name ends in .chm; with no such row, indexing the
		/// view throws.
		/// </summary>
		public string MDASHelpFileName() {
					
			//Strips the help file name from the valid dependencies.
			string SQL = "select depname from M_VersionMDASDep where depname like '%.chm'";
			DataSet mydsHelp = new DataSet();
			SqlDataAdapter SQLData = new SqlDataAdapter();
			RePopulateDataset(SQL, SQLData, mydsHelp, "MDASHelp");
			DataView myDVHelp = mydsHelp.Tables["MDASHelp"].DefaultView;
			string MDASHelpFile = myDVHelp[0][0].ToString();
			return MDASHelpFile;
		}

		/// <summary>
		/// Builds command-line arguments from the connection's server, database, user and password
		/// and the raw visit ID of field 4800.
		/// </summary>
		public string LaunchWinrecs () {

			// Builds the command-line arguments for launching the records application

			String WinrecsSDCommand;
			WinrecsSDCommand = "/S " + this.dcMain.ServerName + " /D " + this.dcMain.DatabaseName + " /U " + this.dcMain.UserName  + " /P " + this.dcMain.UserPassword + " /L 3 /R " + this.FindFieldRAWData("4800", "1");

			return WinrecsSDCommand;

		}

		/// <summary>
		/// Passes on the Crystal Reports connection info built by dcMain.
		/// </summary>
		public CrystalDecisions.Shared.ConnectionInfo GetCrystalConnection() {
			
			return dcMain.GetCrystalConnection();
		}


		#endregion

		#region "General Utility"
		/// <summary>
		/// True only when the text parses as a 32-bit int, so "12.5", "", null and overflowing
		/// values give false.
		/// </summary>
		private bool IsNumeric(string s) {
			try {
				int.Parse(s);
			}
			catch {
				return false;
			}
			return true;
		}
		#endregion

		#region "Resources"

		/// <summary>
		/// Returns the second column of the first resource string with the given RecordID, or ""
		/// when none; the static table is read on first use and then shared by all instances.
		/// </summary>
		public string GetResourceString(int StringID) {
            
			//Provides a generic resource provider to be used by any object

            string myResult = "";
			// Loaded once; later changes in the database are not seen until the process restarts.
			if (dsResString.Tables.Count == 0) {
				//Resource Message
				SqlDataAdapter daLu = new SqlDataAdapter();
				string SQL = "select * from [U_ResourceStrings]";
				RePopulateDataset(SQL, daLu, dsResString, "ResString");
			}
			dsResString.Tables[0].DefaultView.Sort = "RecordID";
			// The int key is matched against the RecordID column as sorted above.
			DataRowView[] FoundStrings = dsResString.Tables[0].DefaultView.FindRows (StringID);
			if(FoundStrings.Length != 0) {
				myResult = FoundStrings[0][1].ToString();
			}
			return myResult;


		}
		#endregion
	}
	
}
