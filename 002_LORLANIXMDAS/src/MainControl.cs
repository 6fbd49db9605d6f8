/*
 * Hosts a data-entry screen: a grouped grid lists the fields of one record, and a text box above
 * it edits whichever field is current in that grid. All record data, lookup searches, resource
 * strings and user settings go through dst1. dst1 must be supplied through ControlDataStorage
 * before LoadControlRecord or LoadMultiRecord binds a DataView to the grid. Selecting a row,
 * picking from the F3 field tree or pressing Return in the entry box all lead to MoveToField and
 * PopulateEntryBox, which refresh the entry box and the status bar. Lookup fields open a second
 * grid panel under the entry box when a search matches more than one row. The LoadingRecord and
 * LoadingLU flags mute selection and column events while code rebuilds a grid, so only the user's
 * own column changes are saved back as user settings.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Globalization;
using System.Runtime.InteropServices;

using LORLANIX.MDAS.Global;
using Xceed.Grid;
using Xceed;
using xceedDataRow=Xceed.Grid.DataRow;

namespace LORLANIX.MDAS
{
	public class MainControl : System.Windows.Forms.UserControl 
	{
		#region DATAMEMBERS

		//Form datamembers
		private System.Windows.Forms.Panel pnlMainEntry;
		private System.Windows.Forms.ImageList imgMainList;
		private System.Windows.Forms.Panel pnlDropDown;
		private System.Windows.Forms.Button btnFieldName;
		private System.Windows.Forms.StatusBar stbMainStatusBar;
		private System.Windows.Forms.TextBox txtMainEntry;
		private System.Windows.Forms.TreeView trvErrorList;
		private System.Windows.Forms.Splitter splGridError;

		//user defined datamembers				
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Supplies every data operation of the control; it is assigned only through
		/// ControlDataStorage and is null until then, so no load method or handler may run before
		/// that setter.
		/// </summary>
		private Data_Access.MainDataAccess dst1;
		private Xceed.Grid.GridControl grdMainGrid;
		private Xceed.Grid.DataRow dataRowTemplate2;
		private Xceed.Grid.GroupByRow groupByRow2;
		private Xceed.Grid.ColumnManagerRow columnManagerRow2;
		/// <summary>
		/// Drop-down list of fields shown under btnFieldName by SelectFieldList; each node's Tag
		/// holds the text "FieldID-MultipleIndex".
		/// </summary>
		private System.Windows.Forms.TreeView trvFields;

		/// <summary>
		/// True while code rebuilds grdMainGrid or moves within it; it stops
		/// grdMainGrid_SelectedRowsChanged from reloading the entry box, and stops the column
		/// handlers from saving widths or positions that code rather than the user has set.
		/// </summary>
		private bool LoadingRecord = false;
		/// <summary>
		/// Date format given to the lookup date columns; its short date pattern is set from
		/// M20GlobalVaribles.M20ShortDate each time a lookup layout is applied.
		/// </summary>
		private System.Globalization.DateTimeFormatInfo FormatDate = new DateTimeFormatInfo();

		/// <summary>
		/// Frees the native icon handle that Bitmap.GetHicon creates in MainStatusBar, because an
		/// Icon made with Icon.FromHandle does not release that handle itself.
		/// </summary>
		[DllImport("user32.dll")]
		private static extern bool DestroyIcon(IntPtr hIcon);

		private System.Windows.Forms.Panel pnlLookup;
		private Xceed.Grid.GridControl grdSearchValues;
		private Xceed.Grid.DataRow dataRowTemplate1;
		private Xceed.Grid.GroupByRow groupByRow1;
		private Xceed.Grid.ColumnManagerRow columnManagerRow1;
		private System.Windows.Forms.TextBox txtLUNote;
		/// <summary>
		/// Set by PopulateEntryBox: true when the current field's row names a LookupTable.
		/// MoveToNextField and the status bar icon both depend on it.
		/// </summary>
		private bool IsLookup=false;
		/// <summary>
		/// DataType of the current lookup field, which DecideLookupDisplay uses to choose the
		/// lookup column layout; empty for plain fields.
		/// </summary>
		private string LookupType;
		private int PreviousTextHeight=0;
		private Xceed.Grid.VisualGridElementStyle dataRowStyle1;
		/// <summary>
		/// Counterpart of LoadingRecord for grdSearchValues, raised while PopulateLookupScreen
		/// rebuilds that grid.
		/// </summary>
		private bool LoadingLU=false;

		/// <summary>
		/// Second grid bound to the same view as grdMainGrid, with its columns left as the data
		/// gives them; it stays hidden until ShowTestData toggles it.
		/// </summary>
		private Xceed.Grid.GridControl gc2;
		private Xceed.Grid.DataRow dataRowTemplate4;
		private Xceed.Grid.GroupByRow groupByRow4;
		private Xceed.Grid.ColumnManagerRow columnManagerRow4;
		/// <summary>
		/// MultipleIndex of the form now shown; MoveToField moves within the grid only when its
		/// MultiIndex argument equals this value.
		/// </summary>
		private string CurrentFormIndex;

		/// <summary>
		/// Names of the two lookup layouts; LUType stores one of them as a string so that the save
		/// methods know which set of setting keys to write.
		/// </summary>
		private enum luType{CIHI, Chart}
		private string	LUType;

		private System.Windows.Forms.ToolTip toolTip1;
		/// <summary>
		/// FieldEnabled value of the current field, read by PopulateEntryBox; the value "1" lets
		/// MoveToNextField store what was typed.
		/// </summary>
		private string FieldState;
		#endregion

		#region INITIALIZATION
		public MainControl()
		{
			// The grid license is set before InitializeComponent creates the three grid controls.
			Xceed.Grid.Licenser.LicenseKey = "YOUR-XCEED-GRID-LICENSE-KEY";
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainControl));
			this.pnlMainEntry = new System.Windows.Forms.Panel();
			this.txtMainEntry = new System.Windows.Forms.TextBox();
			this.stbMainStatusBar = new System.Windows.Forms.StatusBar();
			this.pnlDropDown = new System.Windows.Forms.Panel();
			this.btnFieldName = new System.Windows.Forms.Button();
			this.imgMainList = new System.Windows.Forms.ImageList(this.components);
			this.trvErrorList = new System.Windows.Forms.TreeView();
			this.splGridError = new System.Windows.Forms.Splitter();
			this.grdMainGrid = new Xceed.Grid.GridControl();
			this.dataRowTemplate2 = new Xceed.Grid.DataRow();
			this.groupByRow2 = new Xceed.Grid.GroupByRow();
			this.columnManagerRow2 = new Xceed.Grid.ColumnManagerRow();
			this.trvFields = new System.Windows.Forms.TreeView();
			this.pnlLookup = new System.Windows.Forms.Panel();
			this.grdSearchValues = new Xceed.Grid.GridControl();
			this.dataRowTemplate1 = new Xceed.Grid.DataRow();
			this.dataRowStyle1 = new Xceed.Grid.VisualGridElementStyle();
			this.groupByRow1 = new Xceed.Grid.GroupByRow();
			this.columnManagerRow1 = new Xceed.Grid.ColumnManagerRow();
			this.txtLUNote = new System.Windows.Forms.TextBox();
			this.gc2 = new Xceed.Grid.GridControl();
			this.dataRowTemplate4 = new Xceed.Grid.DataRow();
			this.groupByRow4 = new Xceed.Grid.GroupByRow();
			this.columnManagerRow4 = new Xceed.Grid.ColumnManagerRow();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.pnlMainEntry.SuspendLayout();
			this.pnlDropDown.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.grdMainGrid)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dataRowTemplate2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.columnManagerRow2)).BeginInit();
			this.pnlLookup.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.grdSearchValues)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dataRowTemplate1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.columnManagerRow1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.gc2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dataRowTemplate4)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.columnManagerRow4)).BeginInit();
			this.SuspendLayout();
			// 
			// pnlMainEntry
			// 
			this.pnlMainEntry.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.pnlMainEntry.Controls.Add(this.txtMainEntry);
			this.pnlMainEntry.Controls.Add(this.stbMainStatusBar);
			this.pnlMainEntry.Controls.Add(this.pnlDropDown);
			this.pnlMainEntry.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlMainEntry.Location = new System.Drawing.Point(0, 0);
			this.pnlMainEntry.Name = "pnlMainEntry";
			this.pnlMainEntry.Size = new System.Drawing.Size(624, 91);
			this.pnlMainEntry.TabIndex = 1;
			// 
			// txtMainEntry
			// 
			this.txtMainEntry.Dock = System.Windows.Forms.DockStyle.Fill;
			this.txtMainEntry.Location = new System.Drawing.Point(0, 32);
			this.txtMainEntry.Multiline = true;
			this.txtMainEntry.Name = "txtMainEntry";
			this.txtMainEntry.Size = new System.Drawing.Size(620, 33);
			this.txtMainEntry.TabIndex = 3;
			this.txtMainEntry.TabStop = false;
			this.txtMainEntry.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtMainEntry_KeyPress);
			this.txtMainEntry.TextChanged += new System.EventHandler(this.txtMainEntry_TextChanged);
			this.txtMainEntry.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtMainEntry_KeyDown);
			// 
			// stbMainStatusBar
			// 
			this.stbMainStatusBar.Location = new System.Drawing.Point(0, 65);
			this.stbMainStatusBar.Name = "stbMainStatusBar";
			this.stbMainStatusBar.Size = new System.Drawing.Size(620, 22);
			this.stbMainStatusBar.TabIndex = 2;
			// 
			// pnlDropDown
			// 
			this.pnlDropDown.Controls.Add(this.btnFieldName);
			this.pnlDropDown.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlDropDown.Location = new System.Drawing.Point(0, 0);
			this.pnlDropDown.Name = "pnlDropDown";
			this.pnlDropDown.Size = new System.Drawing.Size(620, 32);
			this.pnlDropDown.TabIndex = 1;
			// 
			// btnFieldName
			// 
			this.btnFieldName.Dock = System.Windows.Forms.DockStyle.Fill;
			this.btnFieldName.Location = new System.Drawing.Point(0, 0);
			this.btnFieldName.Name = "btnFieldName";
			this.btnFieldName.Size = new System.Drawing.Size(620, 32);
			this.btnFieldName.TabIndex = 2;
			this.btnFieldName.TabStop = false;
			this.btnFieldName.Click += new System.EventHandler(this.btnFieldName_Click);
			// 
			// imgMainList
			// 
			this.imgMainList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgMainList.ImageStream")));
			this.imgMainList.TransparentColor = System.Drawing.Color.Transparent;
			this.imgMainList.Images.SetKeyName(0, "");
			this.imgMainList.Images.SetKeyName(1, "");
			this.imgMainList.Images.SetKeyName(2, "");
			this.imgMainList.Images.SetKeyName(3, "");
			this.imgMainList.Images.SetKeyName(4, "");
			this.imgMainList.Images.SetKeyName(5, "");
			this.imgMainList.Images.SetKeyName(6, "");
			// 
			// trvErrorList
			// 
			this.trvErrorList.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.trvErrorList.Location = new System.Drawing.Point(0, 604);
			this.trvErrorList.Name = "trvErrorList";
			this.trvErrorList.Size = new System.Drawing.Size(624, 28);
			this.trvErrorList.TabIndex = 2;
			// 
			// splGridError
			// 
			this.splGridError.Cursor = System.Windows.Forms.Cursors.HSplit;
			this.splGridError.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.splGridError.Location = new System.Drawing.Point(0, 601);
			this.splGridError.Name = "splGridError";
			this.splGridError.Size = new System.Drawing.Size(624, 3);
			this.splGridError.TabIndex = 3;
			this.splGridError.TabStop = false;
			// 
			// grdMainGrid
			// 
			this.grdMainGrid.AllowCellNavigation = false;
			this.grdMainGrid.DataRowTemplate = this.dataRowTemplate2;
			this.grdMainGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.grdMainGrid.FixedColumnSplitter.Visible = false;
			this.grdMainGrid.FixedHeaderRows.Add(this.groupByRow2);
			this.grdMainGrid.FixedHeaderRows.Add(this.columnManagerRow2);
			this.grdMainGrid.InactiveSelectionBackColor = System.Drawing.SystemColors.Highlight;
			this.grdMainGrid.InactiveSelectionForeColor = System.Drawing.SystemColors.InactiveCaptionText;
			this.grdMainGrid.Location = new System.Drawing.Point(0, 91);
			this.grdMainGrid.Name = "grdMainGrid";
			this.grdMainGrid.SelectionMode = System.Windows.Forms.SelectionMode.One;
			this.grdMainGrid.Size = new System.Drawing.Size(624, 510);
			this.grdMainGrid.TabIndex = 11;
			this.grdMainGrid.TabStop = false;
			this.grdMainGrid.UIStyle = Xceed.UI.UIStyle.WindowsClassic;
			this.grdMainGrid.SelectedRowsChanged += new System.EventHandler(this.grdMainGrid_SelectedRowsChanged);
			// 
			// dataRowTemplate2
			// 
			this.dataRowTemplate2.AllowCellNavigation = false;
			this.dataRowTemplate2.AutoHeightMode = Xceed.Grid.AutoHeightMode.ControlHeight;
			this.dataRowTemplate2.WordWrap = true;
			// 
			// groupByRow2
			// 
			this.groupByRow2.AutoHeightMode = Xceed.Grid.AutoHeightMode.ControlHeight;
			this.groupByRow2.Visible = false;
			// 
			// trvFields
			// 
			this.trvFields.BackColor = System.Drawing.SystemColors.Info;
			this.trvFields.ImageIndex = 6;
			this.trvFields.ImageList = this.imgMainList;
			this.trvFields.Location = new System.Drawing.Point(40, 192);
			this.trvFields.Name = "trvFields";
			this.trvFields.SelectedImageIndex = 6;
			this.trvFields.Size = new System.Drawing.Size(121, 136);
			this.trvFields.TabIndex = 14;
			this.trvFields.TabStop = false;
			this.trvFields.Visible = false;
			this.trvFields.DoubleClick += new System.EventHandler(this.trvFields_DoubleClick);
			this.trvFields.KeyUp += new System.Windows.Forms.KeyEventHandler(this.trvFields_KeyUp);
			this.trvFields.Leave += new System.EventHandler(this.trvFields_Leave);
			// 
			// pnlLookup
			// 
			this.pnlLookup.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.pnlLookup.Controls.Add(this.grdSearchValues);
			this.pnlLookup.Controls.Add(this.txtLUNote);
			this.pnlLookup.Location = new System.Drawing.Point(88, 336);
			this.pnlLookup.Name = "pnlLookup";
			this.pnlLookup.Size = new System.Drawing.Size(496, 264);
			this.pnlLookup.TabIndex = 16;
			this.pnlLookup.Visible = false;
			// 
			// grdSearchValues
			// 
			this.grdSearchValues.AllowCellNavigation = false;
			this.grdSearchValues.BackColor = System.Drawing.SystemColors.Info;
			this.grdSearchValues.DataRowTemplate = this.dataRowTemplate1;
			this.grdSearchValues.DataRowTemplateStyles.Add(this.dataRowStyle1);
			this.grdSearchValues.Dock = System.Windows.Forms.DockStyle.Fill;
			this.grdSearchValues.FixedColumnSplitter.Visible = false;
			this.grdSearchValues.FixedHeaderRows.Add(this.groupByRow1);
			this.grdSearchValues.FixedHeaderRows.Add(this.columnManagerRow1);
			this.grdSearchValues.Location = new System.Drawing.Point(0, 0);
			this.grdSearchValues.Name = "grdSearchValues";
			this.grdSearchValues.SelectionMode = System.Windows.Forms.SelectionMode.One;
			this.grdSearchValues.Size = new System.Drawing.Size(492, 212);
			this.grdSearchValues.TabIndex = 1;
			this.grdSearchValues.SelectedRowsChanged += new System.EventHandler(this.grdSearchValues_SelectedRowsChanged);
			// 
			// dataRowTemplate1
			// 
			this.dataRowTemplate1.AllowCellNavigation = false;
			this.dataRowTemplate1.AutoHeightMode = Xceed.Grid.AutoHeightMode.ControlHeight;
			// 
			// groupByRow1
			// 
			this.groupByRow1.Visible = false;
			// 
			// txtLUNote
			// 
			this.txtLUNote.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.txtLUNote.Enabled = false;
			this.txtLUNote.Location = new System.Drawing.Point(0, 212);
			this.txtLUNote.Multiline = true;
			this.txtLUNote.Name = "txtLUNote";
			this.txtLUNote.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtLUNote.Size = new System.Drawing.Size(492, 48);
			this.txtLUNote.TabIndex = 5;
			// 
			// gc2
			// 
			this.gc2.DataRowTemplate = this.dataRowTemplate4;
			this.gc2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gc2.FixedHeaderRows.Add(this.groupByRow4);
			this.gc2.FixedHeaderRows.Add(this.columnManagerRow4);
			this.gc2.Location = new System.Drawing.Point(0, 0);
			this.gc2.Name = "gc2";
			this.gc2.Size = new System.Drawing.Size(624, 632);
			this.gc2.TabIndex = 18;
			this.gc2.Visible = false;
			// 
			// MainControl
			// 
			this.Controls.Add(this.pnlLookup);
			this.Controls.Add(this.trvFields);
			this.Controls.Add(this.grdMainGrid);
			this.Controls.Add(this.splGridError);
			this.Controls.Add(this.trvErrorList);
			this.Controls.Add(this.pnlMainEntry);
			this.Controls.Add(this.gc2);
			this.Name = "MainControl";
			this.Size = new System.Drawing.Size(624, 632);
			this.pnlMainEntry.ResumeLayout(false);
			this.pnlMainEntry.PerformLayout();
			this.pnlDropDown.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.grdMainGrid)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dataRowTemplate2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.columnManagerRow2)).EndInit();
			this.pnlLookup.ResumeLayout(false);
			this.pnlLookup.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.grdSearchValues)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dataRowTemplate1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.columnManagerRow1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.gc2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dataRowTemplate4)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.columnManagerRow4)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		#region TITLEBAR
		private void btnFieldName_Click(object sender, System.EventArgs e)
		{
			SelectFieldList();
		}
		
		/// <summary>
		/// Opens the field chosen in trvFields. The Tag is split at its first hyphen: for "4800-2",
		/// HyphenIndex is 4 and SubBit is 6-4-1=1, so FieldKey is "4800" and MultiIndex is "2".
		/// SelectFieldList always writes a hyphen into the Tag. The tree is hidden before
		/// MoveToField, and MoveToField only moves when MultiIndex matches the form now shown.
		/// </summary>
		private void SelectFieldItem()
		{
			int HyphenIndex=trvFields.SelectedNode.Tag.ToString().IndexOf("-");
			int SubBit=trvFields.SelectedNode.Tag.ToString().Length-HyphenIndex-1;
			string FieldKey=trvFields.SelectedNode.Tag.ToString().Substring(0, HyphenIndex);
			string MultiIndex=trvFields.SelectedNode.Tag.ToString().Substring(HyphenIndex+1, SubBit);
			trvFields.Visible=false;
			MoveToField(FieldKey, "1", MultiIndex);
		}

		/// <summary>
		/// Rebuilds trvFields from dst1.FieldList, one node per row in that order, and opens it as
		/// a drop-down below btnFieldName, as wide as the button and as tall as the grid. Nodes
		/// keep the tree's default image unless MandatoryStatus is "2" (image 3) or "3" (image 4).
		/// Focus moves to the tree so that its own events handle Return, Escape and leaving.
		/// </summary>
		private void SelectFieldList()
		{
			trvFields.Nodes.Clear();
			int NodeNumber=0;
			foreach(DataRowView drv in dst1.FieldList())
			{
				// The count before Add is the index of the node about to be added, so
				// Nodes[NodeNumber] below refers to that new node.
				NodeNumber=trvFields.Nodes.Count;
				trvFields.Nodes.Add(drv["Header_User"].ToString());
				trvFields.Nodes[NodeNumber].Tag=(drv["FieldID"].ToString()+"-"+drv["MultipleIndex"].ToString());
				if (drv["MandatoryStatus"].ToString()=="2")
				{
					trvFields.Nodes[NodeNumber].ImageIndex=3;
					trvFields.Nodes[NodeNumber].SelectedImageIndex=3;
				}
				else if (drv["MandatoryStatus"].ToString()=="3")
				{
					trvFields.Nodes[NodeNumber].ImageIndex=4;
					trvFields.Nodes[NodeNumber].SelectedImageIndex=4;
				}
			}
			trvFields.Width=btnFieldName.Width;
			trvFields.Top=btnFieldName.Bottom;
			trvFields.Left=btnFieldName.Left;
			trvFields.Height=grdMainGrid.Height;
			trvFields.Visible=true;
			trvFields.Select();
		}
		private void trvFields_DoubleClick(object sender, System.EventArgs e)
		{
			SelectFieldItem();
		}

		/// <summary>
		/// Escape closes the list without moving; Return opens the highlighted field, just as a
		/// double-click does.
		/// </summary>
		private void trvFields_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Escape)
				trvFields.Visible=false;
			else if (e.KeyCode == Keys.Return)
			{
				SelectFieldItem();
			}
		}

		/// <summary>
		/// Any loss of focus closes the list, including the focus change that PopulateEntryBox
		/// makes after a field is chosen.
		/// </summary>
		private void trvFields_Leave(object sender, System.EventArgs e)
		{
			trvFields.Visible=false;
		}
		#endregion


		private void bntHelp_Click(object sender, System.EventArgs e)
		{
		}

		#region MAIN LOADING AND OPERATIONS
		/// <summary>
		/// Binds a DataView to grdMainGrid and shapes it. Every column is hidden, rows are grouped
		/// by HeaderText, and only Header_User and Data entered are shown, with widths and
		/// positions from user settings. Each row is hidden or greyed by its FieldVisible and
		/// FieldEnabled codes. LoadingRecord stays true throughout, so neither the column handlers
		/// nor the selection handler react to these changes. The method ends by making MultiIndex
		/// the current form and moving to FieldKey, or to field 4800 when FieldKey is "0".
		/// </summary>
		private void DisplayMainGrid(DataView dvInternal, string MultiIndex, string FieldKey)
		{
			//
			//DEBUG ONLY TO HELP TO VIEW DATA IN THE GRID!!
			//
			gc2.DataSource = dvInternal;


			LoadingRecord = true;
			grdMainGrid.BeginInit();
			grdMainGrid.Clear();
			grdMainGrid.DataSource = dvInternal;
			
			// Every column is hidden first and given the handlers that save its width and order.
			foreach (Xceed.Grid.Column c in grdMainGrid.Columns)
			{
				//Hides columns when initially displayed
				grdMainGrid.Columns[c.Title].Visible = false;
				c.WidthChanged +=new EventHandler(column_WidthChanged);
				c.VisibleIndexChanged +=new EventHandler(column_VisibleIndexChanged);
			}
			// Rows are grouped by their HeaderText value; each group is headed by a light-blue row
			// that shows that value as its title.
			Xceed.Grid.Group group1 = new Group();
			Xceed.Grid.GroupManagerRow groupManagerRow2 = new GroupManagerRow();
			groupManagerRow2.BackColor = Color.LightBlue;
			groupManagerRow2.TitleFormat = "%GroupTitle%";
			group1.GroupBy = "HeaderText";
			group1.HeaderRows.Add(groupManagerRow2);
			
			// A read-only column header row; the selection handler skips any current row that is
			// read-only.
			Xceed.Grid.ColumnManagerRow columnManagerRow=new ColumnManagerRow();
			columnManagerRow.ReadOnly = true;
			grdMainGrid.FixedHeaderRows.Add(columnManagerRow);
			
			grdMainGrid.GroupTemplates.Add(group1);
			grdMainGrid.UpdateGrouping();
			grdMainGrid.DataRowTemplate.AutoHeightMode = Xceed.Grid.AutoHeightMode.ControlHeight;
			grdMainGrid.EndInit();
			//Makes visible the two columns desired, and defines their width and positions
			grdMainGrid.Columns["Header_User"].Width=dst1.GetUserSettings("Settings", "MDAS_M20Grid_grdMainGrid_Field_CW", 150);
			grdMainGrid.Columns["Header_User"].VisibleIndex=dst1.GetUserSettings("Settings", "MDAS_M20Grid_grdMainGrid_Field_SO", 1);
			grdMainGrid.Columns["Header_User"].BackColor=Color.LightGray;
			grdMainGrid.Columns["Header_User"].Visible = true;
			grdMainGrid.Columns["Header_User"].Title=dst1.GetResourceString(M20GlobalVaribles.T_FLD_NAME);

			
			grdMainGrid.Columns["Data entered"].Width=dst1.GetUserSettings("Settings", "MDAS_M20Grid_grdMainGrid_Data_CW", 200);
			grdMainGrid.Columns["Data entered"].VisibleIndex=dst1.GetUserSettings("Settings", "MDAS_M20Grid_grdMainGrid_Data_SO", 2);
			grdMainGrid.Columns["Data entered"].Visible = true;
			grdMainGrid.Columns["Data entered"].Title=dst1.GetResourceString(M20GlobalVaribles.T_DATA_ENTER);

			// Styles the cells of the new header row dark grey, bold and centred.
			foreach (Cell c in columnManagerRow.Cells)
			{
				c.BackColor=Color.DarkGray;
				c.Font=new Font(columnManagerRow.Font, FontStyle.Bold);
				c.HorizontalAlignment = Xceed.Grid.HorizontalAlignment.Center;
			}

			// Group header rows can be neither selected nor made current, so clicks and arrow keys
			// land only on data rows.
			foreach(Group g in grdMainGrid.Groups)
			{
				g.HeaderRows[0].HorizontalAlignment=Xceed.Grid.HorizontalAlignment.Center;
				g.HeaderRows[0].Font=new Font("", 11, FontStyle.Regular);
				g.HeaderRows[0].CanBeSelected=false;
				g.HeaderRows[0].CanBeCurrent=false;
			}

			grdMainGrid.SelectionBackColor=Color.DarkBlue;
			grdMainGrid.InactiveSelectionBackColor=Color.DarkBlue;

			//Hides rows that are not visible and greys out disabled ones
			foreach(Xceed.Grid.DataRow d in grdMainGrid.DataRows)
			{
				// A row whose FieldVisible is "2" is hidden and not checked further; otherwise a
				// FieldEnabled of "2" greys its data cell.
				if (d.Cells["FieldVisible"].Value.ToString()=="2")
					d.Visible=false;
				else if (d.Cells["FieldEnabled"].Value.ToString()=="2")
					d.Cells["Data entered"].BackColor=Color.LightGray;
			}
			grdMainGrid.Visible=true;
			// Set before MoveToField so that the MultiIndex passed below matches and the move
			// takes place; for LoadControlRecord both arguments are "0", so field 4800 of form "0"
			// becomes current.
			CurrentFormIndex=MultiIndex;
			//Finds the correct field and displays the top record in the entry box
			if (FieldKey=="0")
				MoveToField("4800", "1", "0");
			else
				MoveToField(FieldKey, "1", MultiIndex);
			// MoveToField has already reset the flag; from here on, user selections and column
			// changes are acted on again.
			LoadingRecord=false;
		}
		/// <summary>
		/// Reacts to dst1 reporting a changed field state. The row for CurrentChangedField at
		/// CurrentChangedFieldOcc is shown when FieldVisible is "1", hidden when it is "2", and
		/// greyed when FieldEnabled is "2". FindRowNumber's result indexes DataRows directly, so it
		/// must count the same rows in the same order as the grid. A null EventArgs is ignored.
		/// </summary>
		private void dst1_FieldStateChange(object sender, System.EventArgs e)
		{
			if (e != null)
			{
				//know that there are changes to field state found
				int rowNumber=dst1.FindRowNumber(dst1.CurrentChangedField, dst1.CurrentChangedFieldOcc);
				if (grdMainGrid.DataRows[rowNumber].Cells["FieldVisible"].Value.ToString()=="2")
					grdMainGrid.DataRows[rowNumber].Visible=false;
				if (grdMainGrid.DataRows[rowNumber].Cells["FieldVisible"].Value.ToString()=="1")
					grdMainGrid.DataRows[rowNumber].Visible=true;
				if (grdMainGrid.DataRows[rowNumber].Cells["FieldEnabled"].Value.ToString()=="2")
					grdMainGrid.DataRows[rowNumber].Cells["Data entered"].BackColor=Color.LightGray;
			}
		}

		private void dst1_FieldValueChange(object sender, System.EventArgs e)
		{
		
		}

		/// <summary>
		/// Loads the entry box for a row the user selects. Nothing happens while LoadingRecord is
		/// set, before any data is bound, or when the current row is read-only. The grid scrolls to
		/// the top and then brings the current row into view; a failure there is swallowed, so the
		/// entry box still receives the field, always at occurrence "1".
		/// </summary>
		private void grdMainGrid_SelectedRowsChanged(object sender, System.EventArgs e)
		{
			if(!LoadingRecord && grdMainGrid.DataSource !=null && !grdMainGrid.CurrentRow.ReadOnly)
			{
			
				Xceed.Grid.DataRow sentRow = (Xceed.Grid.DataRow)grdMainGrid.SelectedRows[0];
				//make sure that the row is in the view
				grdMainGrid.Scroll(ScrollDirection.Top);
				try
				{
					grdMainGrid.CurrentRow.BringIntoView();
				}				
				catch(Exception)
				{
				}
				//display the row in detail
				PopulateEntryBox(sentRow.Cells["FieldID"].Value.ToString(), "1");
			}
		}
		
		/// <summary>
		/// Makes field fKey at occurrence Occ current in grdMainGrid and loads it into the entry
		/// box, but only when MultiIndex names the form now displayed; otherwise it just records
		/// MultiIndex as the current form. The row's group is expanded first so the row can be
		/// brought into view, and failures while moving or selecting are swallowed so that
		/// PopulateEntryBox still runs. LoadingRecord is held true so the resulting
		/// SelectedRowsChanged does not load the entry box a second time, and it is left false on
		/// return.
		/// </summary>
		public void MoveToField(string fKey, string Occ, string MultiIndex)
		{
			LoadingRecord=true;
			//move to field and update the entry field box
			if (CurrentFormIndex==MultiIndex)
			{
				int rowNumber=dst1.FindRowNumber(fKey, Occ);
				
				if ((grdMainGrid.DataRows[rowNumber]).ParentGroup.Collapsed)
					grdMainGrid.DataRows[rowNumber].ParentGroup.Expand();

				grdMainGrid.Scroll(ScrollDirection.Top);
				//if the cell is visible, move to the cell
				try
				{
					grdMainGrid.CurrentRow=grdMainGrid.DataRows[rowNumber];
					grdMainGrid.CurrentRow.BringIntoView();
				}
				catch
				{
				}
				grdMainGrid.SelectedRows.Clear();
				try
				{
					grdMainGrid.SelectedRows.Add(grdMainGrid.CurrentRow);
				}
				catch
				{
				}
				//Populate the entry box
				PopulateEntryBox(fKey, Occ);
			}
			CurrentFormIndex=MultiIndex;
			LoadingRecord=false;
		}
			
		/// <summary>
		/// Handles Return in the entry box. When the text equals the grid's Data entered value, it
		/// simply advances to the next field. Otherwise an enabled lookup field is cleared when
		/// empty and searched when not. An enabled free-text field (DataType "98") stores the text
		/// and advances. A field whose FieldState is not "1" advances without storing. An enabled
		/// field that is neither a lookup nor type "98" stays where it is.
		/// </summary>
		private void MoveToNextField()
		{

			// SelectedRows[0] is the row that MoveToField last selected; the method needs exactly
			// that selected data row.
			Xceed.Grid.DataRow selectedRow=((Xceed.Grid.DataRow)grdMainGrid.SelectedRows[0]);
			if (selectedRow.Cells["Data entered"].Value.ToString()==txtMainEntry.Text)
			{
				System.Data.DataRowView drvSource = dst1.FindNextRow(selectedRow.Cells["FieldID"].Value.ToString(), "1");
				MoveToField(drvSource.Row["FieldID"].ToString(), "1", drvSource.Row["MultipleIndex"].ToString());
			}
			else
			{
				if (IsLookup && FieldState=="1")
				{
					if (txtMainEntry.Text=="")
					{
						// Empty text is stored as an empty value through the four-argument
						// ChangeFieldValue, and the search for the next row then uses the row's
						// own occurrence.
						dst1.ChangeFieldValue(selectedRow.Cells["FieldID"].Value.ToString(), selectedRow.Cells["FieldOcc"].Value.ToString(), "0", "");
						System.Data.DataRowView drvSource = dst1.FindNextRow(selectedRow.Cells["FieldID"].Value.ToString(), selectedRow.Cells["FieldOcc"].Value.ToString());
						MoveToField(drvSource.Row["FieldID"].ToString(), "1", drvSource.Row["MultipleIndex"].ToString());
					}
					else
					{
						// MatchCount decides the step: more than one match opens the lookup panel
						// on dst1.LookUpResults, exactly one advances, and zero leaves the user on
						// the field with the text unchanged.
						int MatchCount=dst1.SearchLookups(selectedRow.Cells["FieldID"].Value.ToString(), "1", txtMainEntry.Text);
						if (MatchCount>1)
						{
							pnlLookup.Top=txtMainEntry.Bottom;
							pnlLookup.Left = txtMainEntry.Left;
							pnlLookup.Width=txtMainEntry.Width;
							// The panel matches the entry box width and takes 90% of the space
							// below it; with a 510-high grid and a 28-high error list,
							// (510+28)*0.9 = 484.2, which Convert.ToInt16 rounds to 484.
							pnlLookup.Height=Convert.ToInt16((grdMainGrid.Height+trvErrorList.Height)*0.9);
							PopulateLookupScreen(dst1.LookUpResults);
							pnlLookup.Visible=true;
						}
						else if (MatchCount==1)
						{
							System.Data.DataRowView drvSource = dst1.FindNextRow(selectedRow.Cells["FieldID"].Value.ToString(), "1");
							MoveToField(drvSource.Row["FieldID"].ToString(), "1", drvSource.Row["MultipleIndex"].ToString());
						}
					}
				}
				else if (selectedRow.Cells["DataType"].Value.ToString()=="98" && FieldState=="1")
				{
					dst1.ChangeFieldValue(selectedRow.Cells["FieldID"].Value.ToString(), selectedRow.Cells["FieldOcc"].Value.ToString(), txtMainEntry.Text);
					System.Data.DataRowView drvSource = dst1.FindNextRow(selectedRow.Cells["FieldID"].Value.ToString(), "1");
					MoveToField(drvSource.Row["FieldID"].ToString(), "1", drvSource.Row["MultipleIndex"].ToString());
				}
				else if (FieldState !="1")
				{
					System.Data.DataRowView drvSource = dst1.FindNextRow(selectedRow.Cells["FieldID"].Value.ToString(), "1");
					MoveToField(drvSource.Row["FieldID"].ToString(), "1", drvSource.Row["MultipleIndex"].ToString());
				}
			}
		}
		/// <summary>
		/// Attaching dst1 also subscribes to its field state and field value events; it must be set
		/// before any load method or handler uses dst1.
		/// </summary>
		public Data_Access.MainDataAccess ControlDataStorage
		{
			set
			{
				dst1=value;
				dst1.FieldStateChange+=new EventHandler(dst1_FieldStateChange);
				dst1.FieldValueChange+=new EventHandler(dst1_FieldValueChange);
			}
		}

		/// <summary>
		/// Loads the main record from dst1.LoadRecordData as form "0" and opens field 4800 through
		/// DisplayMainGrid.
		/// </summary>
		public void LoadControlRecord()
		{		
			LoadingRecord=true;
			ClearControl();
			DisplayMainGrid(dst1.LoadRecordData(), "0", "0");
		}

		/// <summary>
		/// Shows a multiple-entry form: MultiIndex becomes the current form and FieldKey the field
		/// opened. When FieldKey is "0", the target is field 4800, which is reached only if
		/// MultiIndex is also "0".
		/// </summary>
		public void LoadMultiRecord(DataView MultiData, string MultiIndex, string FieldKey)
		{		
			LoadingRecord=true;
			ClearControl();
			DisplayMainGrid(MultiData, MultiIndex, FieldKey);
		}
		/// <summary>
		/// Empties grdMainGrid when data is bound, with LoadingRecord raised so that clearing fires
		/// neither the selection handler nor the column-saving handlers.
		/// </summary>
		public void ClearControl()
		{
			if (grdMainGrid.DataSource !=null)
			{
				LoadingRecord=true;
				grdMainGrid.BeginInit();
				grdMainGrid.Clear();
				grdMainGrid.EndInit();
				LoadingRecord=false;
			}
		}
		#endregion
		#region MAIN STATUS BAR
		/// <summary>
		/// Rebuilds the status bar as six panels, left to right: reference ID, user field name,
		/// field size, data type label, lookup icon and the FNDefault text; the two name panels
		/// share the spare width. DataType "98" shows the free-text label and any other type shows
		/// the lookup label, whatever IsLookup holds.
		/// </summary>
		private void MainStatusBar(string ReferenceID, string FNUser, string FNDefault, 
			string FieldSize, string FieldDataType)
		{
			stbMainStatusBar.Panels.Clear();
			StatusBarPanel spRef=new StatusBarPanel();
			StatusBarPanel spFldName=new StatusBarPanel();
			StatusBarPanel spSize=new StatusBarPanel();
			StatusBarPanel spDataType=new StatusBarPanel();
			StatusBarPanel spLookup=new StatusBarPanel();
			StatusBarPanel spFldValue=new StatusBarPanel();

			spRef.BorderStyle = StatusBarPanelBorderStyle.Sunken;
			spRef.Text = ReferenceID;
			spRef.AutoSize = StatusBarPanelAutoSize.Contents;
		
			spFldName.BorderStyle = StatusBarPanelBorderStyle.Sunken;
			spFldName.Text = FNUser;
			spFldName.AutoSize = StatusBarPanelAutoSize.Spring;

			spSize.BorderStyle = StatusBarPanelBorderStyle.Sunken;
			spSize.Text = FieldSize;
			spSize.AutoSize = StatusBarPanelAutoSize.Contents;

			spDataType.BorderStyle = StatusBarPanelBorderStyle.Sunken;
			if (FieldDataType=="98")
				spDataType.Text=dst1.GetResourceString(M20GlobalVaribles.T_FREE_TEXT);
			else
				spDataType.Text=dst1.GetResourceString(M20GlobalVaribles.T_LU_FLD);
			spDataType.AutoSize = StatusBarPanelAutoSize.Contents;

			int ImageIndex=0;
			spLookup.BorderStyle = StatusBarPanelBorderStyle.Sunken;
			// Image 2 marks a plain field and image 1 a lookup field, so IsLookup must be set
			// before this runs, as PopulateEntryBox does.
			if (IsLookup== false)
				ImageIndex=2;
			else
				ImageIndex=1;
			using (Bitmap _icon=imgMainList.Images[ImageIndex] as Bitmap)
			{
				// GetHicon creates a native handle; the panel keeps a clone, and the handle is
				// destroyed once the temporary Icon that wraps it has been disposed.
				IntPtr hIcon = _icon.GetHicon();
				using (Icon icon = System.Drawing.Icon.FromHandle(hIcon))
					spLookup.Icon = (Icon)icon.Clone();
				DestroyIcon(hIcon);
			}
			spLookup.AutoSize = StatusBarPanelAutoSize.Contents;

			spFldValue.BorderStyle = StatusBarPanelBorderStyle.Sunken;
			spFldValue.Text = FNDefault;
			spFldValue.AutoSize = StatusBarPanelAutoSize.Spring;

			stbMainStatusBar.ShowPanels = true;
			stbMainStatusBar.Panels.Add(spRef);
			stbMainStatusBar.Panels.Add(spFldName);
			stbMainStatusBar.Panels.Add(spSize);
			stbMainStatusBar.Panels.Add(spDataType);
			stbMainStatusBar.Panels.Add(spLookup);
			stbMainStatusBar.Panels.Add(spFldValue);
		}
		#endregion
		#region MAIN ENTRY BOX
		/// <summary>
		/// Keys are handled in priority order. F3 opens the field list. While the lookup panel is
		/// open, arrow, page and Return keys drive it, and any other key closes it and is
		/// swallowed. Otherwise Return without Alt moves on through MoveToNextField, and Escape
		/// restores the grid's stored value and selects it for retyping.
		/// </summary>
		private void txtMainEntry_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if(e.KeyCode == Keys.F3)
				SelectFieldList();
			else if ((e.KeyCode == Keys.Down || e.KeyCode == Keys.Up || e.KeyCode == Keys.Next || e.KeyCode == Keys.Prior || e.KeyCode == Keys.Return) && pnlLookup.Visible==true)
			{
				HandleKeystrokes(e.KeyCode);
				e.Handled=true;
			}
			else if (pnlLookup.Visible==true)
			{
				pnlLookup.Visible=false;
				e.Handled=true;
			}
			else if (e.KeyCode == Keys.Return && e.Modifiers != Keys.Alt)
			{
				e.Handled=true;
				MoveToNextField();
			}
			else if (e.KeyCode == Keys.Escape)
			{
				Xceed.Grid.DataRow selectedRow=((Xceed.Grid.DataRow)grdMainGrid.SelectedRows[0]);
				txtMainEntry.Text=selectedRow.Cells["Data entered"].Value.ToString();
				txtMainEntry.SelectAll();
			}
		}
		
		/// <summary>
		/// Setting Handled in KeyDown does not stop the character itself, so the carriage return is
		/// dropped here to keep Return from adding a line to the multiline box.
		/// </summary>
		private void txtMainEntry_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if (e.KeyChar == '\r')
				e.Handled=true;
		}
		/// <summary>
		/// Grows the entry box with its text. The wrapped text height is scaled by 1.1, then 24
		/// pixels are added, and the result is kept between 42 and 200. A measured 30 gives 57, so
		/// the box and panel follow it. A measured 10 gives 35, below 43, so the box stays 42 and
		/// the panel is 49+42=91. Above 199, the box is fixed at 200 with a vertical scroll bar.
		/// </summary>
		private void txtMainEntry_TextChanged(object sender, System.EventArgs e)
		{
			//handle the increasing and decreasing of the panel at the top of the screen
			Graphics g=this.CreateGraphics();
			int newHeight=Convert.ToInt16(g.MeasureString(txtMainEntry.Text, txtMainEntry.Font, txtMainEntry.Width).Height*1.1+24);
			g.Dispose();
			if (newHeight<43)
			{
				txtMainEntry.Height=42;
				txtMainEntry.ScrollBars=ScrollBars.None;
				ResizeEntryPanel(42);
			}
			else if (newHeight<200)
			{
				txtMainEntry.Height=newHeight;
				txtMainEntry.ScrollBars=ScrollBars.None;
				ResizeEntryPanel(newHeight);
			}
			else
			{
				txtMainEntry.Height=200;
				txtMainEntry.ScrollBars=ScrollBars.Vertical;
				ResizeEntryPanel(200);
			}
			PreviousTextHeight=newHeight;
		}

		/// <summary>
		/// Loads field fKey at occurrence Occ from dst1.FindRow into the entry box, field button
		/// and status bar. An empty LookupTable marks a plain field; otherwise the field is a
		/// lookup, and its DataType later picks the lookup layout. Lookup text is capped at 500
		/// characters and is what MoveToNextField passes to SearchLookups; other fields are capped
		/// at their FieldSize. Any open field list is closed, and focus returns to the text with
		/// all of it selected.
		/// </summary>
		public void PopulateEntryBox(string fKey, string Occ)
		{
			System.Data.DataRowView drsView=dst1.FindRow(fKey, Occ);
			//set whether we have a lookup or not
			if (drsView.Row["LookupTable"].ToString()=="")
			{
				IsLookup=false;
				LookupType="";
			}
			else
			{
				IsLookup=true;
				LookupType=drsView.Row["DataType"].ToString();
			}

			MainStatusBar(drsView.Row["CIHI_ID"].ToString(), drsView.Row["Header_User"].ToString(), drsView.Row["Header_CIHI_English"].ToString(),
				drsView.Row["FieldSize"].ToString(), drsView.Row["DataType"].ToString());
			btnFieldName.Text=drsView.Row["Header_User"].ToString();
			txtMainEntry.Text=drsView.Row["Data entered"].ToString();
			// FieldEnabled is kept so that MoveToNextField can tell whether typed text may be
			// stored.
			FieldState=drsView.Row["FieldEnabled"].ToString();

			if (IsLookup)
				txtMainEntry.MaxLength=500;
			else
				txtMainEntry.MaxLength=Convert.ToInt16(drsView.Row["FieldSize"].ToString());

			trvFields.Visible=false;
			SetFocusTextEntry();
		}

		private void SetFocusTextEntry()
		{
			txtMainEntry.Focus();
			txtMainEntry.SelectAll();
		}
		#endregion
		#region LOOK UP WINDOW
		/// <summary>
		/// Moves the lookup grid's current row by one row or one page, or on Return takes the
		/// current row through LoadInvLookup. In every case the current row is then brought into
		/// view and made the only selected row.
		/// </summary>
		private void HandleKeystrokes(System.Windows.Forms.Keys KeySent)
		{
			if (KeySent==Keys.Down)
				grdSearchValues.MoveCurrentRow(VerticalDirection.Down);
			else if (KeySent==Keys.Up)
				grdSearchValues.MoveCurrentRow(VerticalDirection.Up);
			else if (KeySent==Keys.Next)
				grdSearchValues.MoveCurrentRow(VerticalDirection.PageDown);
			else if (KeySent==Keys.Prior)
				grdSearchValues.MoveCurrentRow(VerticalDirection.PageUp);
			else if (KeySent==Keys.Return)
				LoadInvLookup();
			grdSearchValues.CurrentRow.BringIntoView();
			grdSearchValues.SelectedRows.Clear();
			grdSearchValues.SelectedRows.Add(grdSearchValues.CurrentRow);
		}

		/// <summary>
		/// Binds the search results to grdSearchValues with LoadingLU raised. It hides every
		/// column, attaches the save handlers and adds a bold grey column header row, then lets
		/// DecideLookupDisplay show the columns for the field's lookup type. Double-clicking a cell
		/// picks that row, just as Return does.
		/// </summary>
		private void PopulateLookupScreen(DataView SearchView)
		{
			LoadingLU=true;
			grdSearchValues.BeginInit();
			grdSearchValues.Clear();
			grdSearchValues.DataSource=SearchView;

			foreach (Xceed.Grid.Column c in grdSearchValues.Columns)
			{
				//Hides columns when initially displayed
				grdSearchValues.Columns[c.Title].Visible = false;

				c.WidthChanged +=new EventHandler(column_WidthChangedLU);
				c.VisibleIndexChanged +=new EventHandler(column_VisibleIndexChangedLU);
			}

			Xceed.Grid.ColumnManagerRow columnManagerRow=new ColumnManagerRow();
			columnManagerRow.RowSelector.Row.AutoHeightMode=Xceed.Grid.AutoHeightMode.ControlHeight;
			grdSearchValues.FixedHeaderRows.Add(columnManagerRow);
			grdSearchValues.UpdateGrouping();
			
			// Handlers are attached to the cells of the row template, from which the grid builds
			// its data rows.
			foreach(Xceed.Grid.DataCell cell in grdSearchValues.DataRowTemplate.Cells)
			{
				cell.DoubleClick +=new EventHandler(cell_DoubleClick);
			}
			
			grdSearchValues.DataRowTemplate.AutoHeightMode = Xceed.Grid.AutoHeightMode.ControlHeight;
			grdSearchValues.EndInit();
			DecideLookupDisplay();
			foreach (Cell c in columnManagerRow.Cells)
			{
				c.BackColor=Color.DarkGray;
				c.Font=new Font(columnManagerRow.Font, FontStyle.Bold);
			}
			grdSearchValues.SelectionBackColor=Color.DarkBlue;
			grdSearchValues.InactiveSelectionBackColor=Color.DarkBlue;
			grdSearchValues.Visible=true;
			LoadingLU=false;
		}
		/// <summary>
		/// Chooses the lookup layout from the field's DataType: "26", "50", "60" and "61" use the
		/// CIHI columns and "80" uses the chart columns. Any other type leaves every column hidden
		/// and LUType unchanged.
		/// </summary>
		private void DecideLookupDisplay()
		{
			switch (LookupType)
			{
				case "26":
					DisplayCIHILookup();
					break;
				case "50":
					DisplayCIHILookup();
					break;
				case "60":
					DisplayCIHILookup();
					break;
				case "61":
					DisplayCIHILookup();
					break;
				case "80":
					DisplayChartLookup();
					break;
			}
		}
		/// <summary>
		/// Shows five columns for a CIHI lookup, placed at positions 1 to 5 unless the user has
		/// saved another order, with titles from resource strings and both validity dates in short
		/// date form. LUType is set first so that later resizing saves under the LUCIHI keys.
		/// </summary>
		private void DisplayCIHILookup()
		{
			LUType=luType.CIHI.ToString();
			FormatDate.ShortDatePattern=M20GlobalVaribles.M20ShortDate;
			grdSearchValues.Columns["DisplayCode"].Visible = true;
			grdSearchValues.Columns["DisplayCode"].Title=dst1.GetResourceString(M20GlobalVaribles.T_CODE);
			grdSearchValues.Columns["DisplayCode"].Width=dst1.GetUserSettings("Settings", "MDAS_M20Grid_LUCIHI_DisplayCode_CW", 150);
			grdSearchValues.Columns["DisplayCode"].VisibleIndex=dst1.GetUserSettings("Settings", "MDAS_M20Grid_LUCIHI_DisplayCode_SO", 1);
			grdSearchValues.Columns["UserDescription"].Width=dst1.GetUserSettings("Settings", "MDAS_M20Grid_LUCIHI_WorkingDescription_CW", 150);
			grdSearchValues.Columns["UserDescription"].VisibleIndex=dst1.GetUserSettings("Settings", "MDAS_M20Grid_LUCIHI_WorkingDescription_SO", 2);
			grdSearchValues.Columns["UserDescription"].Visible = true;
			grdSearchValues.Columns["UserDescription"].Title=dst1.GetResourceString(M20GlobalVaribles.T_DESC);
				
			grdSearchValues.Columns["CIHIValue"].Visible = true;
			grdSearchValues.Columns["CIHIValue"].Title=dst1.GetResourceString(M20GlobalVaribles.T_CIHI);
			grdSearchValues.Columns["CIHIValue"].Width=dst1.GetUserSettings("Settings", "MDAS_M20Grid_LUCIHI_CIHIValue_CW", 150);
			grdSearchValues.Columns["CIHIValue"].VisibleIndex=dst1.GetUserSettings("Settings", "MDAS_M20Grid_LUCIHI_CIHIValue_SO", 3);
			
			grdSearchValues.Columns["ValidFrom"].FormatSpecifier="d";
			grdSearchValues.Columns["ValidFrom"].FormatProvider=FormatDate;
			grdSearchValues.Columns["ValidFrom"].Width=dst1.GetUserSettings("Settings", "MDAS_M20Grid_LUCIHI_ValidFrom_CW", 150);
			grdSearchValues.Columns["ValidFrom"].VisibleIndex=dst1.GetUserSettings("Settings", "MDAS_M20Grid_LUCIHI_ValidFrom_SO", 4);
			grdSearchValues.Columns["ValidFrom"].Visible = true;
			grdSearchValues.Columns["ValidFrom"].Title=dst1.GetResourceString(M20GlobalVaribles.T_VALID_FROM);
			
			grdSearchValues.Columns["ValidTo"].FormatSpecifier="d";
			grdSearchValues.Columns["ValidTo"].FormatProvider=FormatDate;
			grdSearchValues.Columns["ValidTo"].Width=dst1.GetUserSettings("Settings", "MDAS_M20Grid_LUCIHI_ValidTo_CW", 150);
			grdSearchValues.Columns["ValidTo"].VisibleIndex=dst1.GetUserSettings("Settings", "MDAS_M20Grid_LUCIHI_ValidTo_SO", 5);
			grdSearchValues.Columns["ValidTo"].Visible = true;
			grdSearchValues.Columns["ValidTo"].Title=dst1.GetResourceString(M20GlobalVaribles.T_VALID_TO);
		}
		
		/// <summary>
		/// Same scheme for chart lookups: six columns at positions 1 to 6, saved under the LUChart
		/// keys.
		/// </summary>
		private void DisplayChartLookup()
		{
			LUType=luType.Chart.ToString();
			FormatDate.ShortDatePattern=M20GlobalVaribles.M20ShortDate;
			grdSearchValues.Columns["ChartNumber"].Visible = true;
			grdSearchValues.Columns["ChartNumber"].Title=dst1.GetResourceString(M20GlobalVaribles.T_CHART);
			grdSearchValues.Columns["ChartNumber"].Width=dst1.GetUserSettings("Settings", "MDAS_M20Grid_LUChart_ChartNumber_CW", 150);
			grdSearchValues.Columns["ChartNumber"].VisibleIndex=dst1.GetUserSettings("Settings", "MDAS_M20Grid_LUChart_ChartNumber_SO", 1);
			
			grdSearchValues.Columns["FirstName"].Visible = true;
			grdSearchValues.Columns["FirstName"].Title=dst1.GetResourceString(M20GlobalVaribles.T_F_NAME);
			grdSearchValues.Columns["FirstName"].Width=dst1.GetUserSettings("Settings", "MDAS_M20Grid_LUChart_FirstName_CW", 150);
			grdSearchValues.Columns["FirstName"].VisibleIndex=dst1.GetUserSettings("Settings", "MDAS_M20Grid_LUChart_FirstName_SO", 2);
			
			grdSearchValues.Columns["LastName"].Visible = true;
			grdSearchValues.Columns["LastName"].Title=dst1.GetResourceString(M20GlobalVaribles.T_L_NAME);
			grdSearchValues.Columns["LastName"].Width=dst1.GetUserSettings("Settings", "MDAS_M20Grid_LUChart_LastName_CW", 150);
			grdSearchValues.Columns["LastName"].VisibleIndex=dst1.GetUserSettings("Settings", "MDAS_M20Grid_LUChart_LastName_SO", 3);

			grdSearchValues.Columns["AdmitDate"].FormatSpecifier="d";
			grdSearchValues.Columns["AdmitDate"].FormatProvider=FormatDate;
			grdSearchValues.Columns["AdmitDate"].Visible = true;
			grdSearchValues.Columns["AdmitDate"].Title=dst1.GetResourceString(M20GlobalVaribles.T_A_DATE);
			grdSearchValues.Columns["AdmitDate"].Width=dst1.GetUserSettings("Settings", "MDAS_M20Grid_LUChart_AdmitDate_CW", 150);
			grdSearchValues.Columns["AdmitDate"].VisibleIndex=dst1.GetUserSettings("Settings", "MDAS_M20Grid_LUChart_AdmitDate_SO", 4);
			
			grdSearchValues.Columns["DischargeDate"].FormatSpecifier="d";
			grdSearchValues.Columns["DischargeDate"].FormatProvider=FormatDate;
			grdSearchValues.Columns["DischargeDate"].Visible = true;
			grdSearchValues.Columns["DischargeDate"].Title=dst1.GetResourceString(M20GlobalVaribles.T_D_DATE);
			grdSearchValues.Columns["DischargeDate"].Width=dst1.GetUserSettings("Settings", "MDAS_M20Grid_LUChart_DischargeDate_CW", 150);
			grdSearchValues.Columns["DischargeDate"].VisibleIndex=dst1.GetUserSettings("Settings", "MDAS_M20Grid_LUChart_DischargeDate_SO", 5);
			
			grdSearchValues.Columns["ModuleName"].Visible = true;
			grdSearchValues.Columns["ModuleName"].Title=dst1.GetResourceString(M20GlobalVaribles.T_MOD_NAME);
			grdSearchValues.Columns["ModuleName"].Width=dst1.GetUserSettings("Settings", "MDAS_M20Grid_LUChart_ModuleName_CW", 150);
			grdSearchValues.Columns["ModuleName"].VisibleIndex=dst1.GetUserSettings("Settings", "MDAS_M20Grid_LUChart_ModuleName_SO", 6);
		}
		/// <summary>
		/// Each selection change in the lookup grid hands focus back to the entry box, so the user
		/// keeps typing there while keys steer the list.
		/// </summary>
		private void grdSearchValues_SelectedRowsChanged(object sender, System.EventArgs e)
		{
			SetFocusTextEntry();
		}

		private void cell_DoubleClick(object sender, System.EventArgs e)
		{
			LoadInvLookup();
		}

		/// <summary>
		/// Stores the first cell of the chosen lookup row as the value of the current field at
		/// occurrence "1", closes the panel, and reloads the field so the entry box shows what was
		/// stored. MoveToNextField then advances when the entry box text equals the grid's Data
		/// entered value.
		/// </summary>
		private void LoadInvLookup()
		{
			Xceed.Grid.DataRow selectedRow=((Xceed.Grid.DataRow)grdMainGrid.SelectedRows[0]);
			Xceed.Grid.DataRow lookupRow=((Xceed.Grid.DataRow)grdSearchValues.SelectedRows[0]);
			dst1.SetLookups(selectedRow.Cells["FieldID"].Value.ToString(), "1", lookupRow.Cells[0].Value.ToString());
			pnlLookup.Visible=false;
			MoveToField(selectedRow.Cells["FieldID"].Value.ToString(), "1", selectedRow.Cells["MultipleIndex"].Value.ToString());
			MoveToNextField();
		}
		/// <summary>
		/// The panel is 49 pixels taller than the entry box; a 42-high box gives the designer's
		/// height of 91.
		/// </summary>
		private void ResizeEntryPanel(int ControlHeight)
		{
			pnlMainEntry.Height=49+ControlHeight;
		}
		#endregion

		#region HELPER MENU

		/// <summary>
		/// Toggles the grid that DisplayMainGrid binds to the raw view; when shown, it fills the
		/// whole control.
		/// </summary>
		public void ShowTestData()
		{
			if (gc2.Visible==false)
				gc2.Visible=true;
			else
				gc2.Visible=false;
		}
		#endregion


		#region SERIALIZATION OF VIEW
		/// <summary>
		/// These column handlers save the layout only for user changes; the Loading flags mute them
		/// while code sets widths and positions.
		/// </summary>
		private void column_WidthChanged(object sender, EventArgs e)
		{
			if (!LoadingRecord)
				SaveColumnWidths();
		}
		private void column_VisibleIndexChanged(object sender, EventArgs e)
		{
			if (!LoadingRecord)
				SaveColumnOrder();		
		}
		private void column_WidthChangedLU(object sender, EventArgs e)
		{
			if (!LoadingLU)
				SaveColumnWidthsLU();
		}
		private void column_VisibleIndexChangedLU(object sender, EventArgs e)
		{
			if (!LoadingLU)
				SaveColumnOrderLU();		
		}

		/// <summary>
		/// Writes the widths of both visible main grid columns under the keys DisplayMainGrid
		/// reads; the count check skips a grid with no columns.
		/// </summary>
		private void SaveColumnWidths()
		{
			if (grdMainGrid.Columns.Count!=0)
			{
				dst1.SaveUserSetting("Settings", "MDAS_M20Grid_grdMainGrid_Field_CW", grdMainGrid.Columns["Header_User"].Width.ToString());
				dst1.SaveUserSetting("Settings", "MDAS_M20Grid_grdMainGrid_Data_CW", grdMainGrid.Columns["Data entered"].Width.ToString());
			}
		}
		/// <summary>
		/// Writes the lookup widths under the key set named by LUType; before any lookup layout has
		/// been displayed, LUType is null and nothing is written.
		/// </summary>
		private void SaveColumnWidthsLU()
		{
			if (grdSearchValues.Columns.Count!=0)
			{
				if (LUType==luType.CIHI.ToString())
				{
					dst1.SaveUserSetting("Settings", "MDAS_M20Grid_LUCIHI_DisplayCode_CW", grdSearchValues.Columns["DisplayCode"].Width.ToString());
					dst1.SaveUserSetting("Settings", "MDAS_M20Grid_LUCIHI_WorkingDescription_CW", grdSearchValues.Columns["UserDescription"].Width.ToString());
					dst1.SaveUserSetting("Settings", "MDAS_M20Grid_LUCIHI_CIHIValue_CW", grdSearchValues.Columns["CIHIValue"].Width.ToString());
					dst1.SaveUserSetting("Settings", "MDAS_M20Grid_LUCIHI_ValidFrom_CW", grdSearchValues.Columns["ValidFrom"].Width.ToString());
					dst1.SaveUserSetting("Settings", "MDAS_M20Grid_LUCIHI_ValidTo_CW", grdSearchValues.Columns["ValidTo"].Width.ToString());
				}
				else if (LUType==luType.Chart.ToString())
				{
					dst1.SaveUserSetting("Settings", "MDAS_M20Grid_LUChart_ChartNumber_CW", grdSearchValues.Columns["ChartNumber"].Width.ToString());
					dst1.SaveUserSetting("Settings", "MDAS_M20Grid_LUChart_FirstName_CW", grdSearchValues.Columns["FirstName"].Width.ToString());
					dst1.SaveUserSetting("Settings", "MDAS_M20Grid_LUChart_LastName_CW", grdSearchValues.Columns["LastName"].Width.ToString());
					dst1.SaveUserSetting("Settings", "MDAS_M20Grid_LUChart_AdmitDate_CW", grdSearchValues.Columns["AdmitDate"].Width.ToString());
					dst1.SaveUserSetting("Settings", "MDAS_M20Grid_LUChart_DischargeDate_CW", grdSearchValues.Columns["DischargeDate"].Width.ToString());
					dst1.SaveUserSetting("Settings", "MDAS_M20Grid_LUChart_ModuleName_CW", grdSearchValues.Columns["ModuleName"].Width.ToString());
				}
			}
		}
		/// <summary>
		/// Saves the VisibleIndex of the two main columns, which DisplayMainGrid reads back as
		/// their positions.
		/// </summary>
		private void SaveColumnOrder()
		{
			if (grdMainGrid.Columns.Count!=0)
			{
				dst1.SaveUserSetting("Settings", "MDAS_M20Grid_grdMainGrid_Field_SO", grdMainGrid.Columns["Header_User"].VisibleIndex.ToString());
				dst1.SaveUserSetting("Settings", "MDAS_M20Grid_grdMainGrid_Data_SO", grdMainGrid.Columns["Data entered"].VisibleIndex.ToString());
			}
		}
		/// <summary>
		/// Saves the lookup column positions under the same per-layout keys that DisplayCIHILookup
		/// and DisplayChartLookup read.
		/// </summary>
		private void SaveColumnOrderLU()
		{
			if (grdSearchValues.Columns.Count!=0)
			{
				if (LUType==luType.CIHI.ToString())
				{
					dst1.SaveUserSetting("Settings", "MDAS_M20Grid_LUCIHI_DisplayCode_SO", grdSearchValues.Columns["DisplayCode"].VisibleIndex.ToString());
					dst1.SaveUserSetting("Settings", "MDAS_M20Grid_LUCIHI_WorkingDescription_SO", grdSearchValues.Columns["UserDescription"].VisibleIndex.ToString());
					dst1.SaveUserSetting("Settings", "MDAS_M20Grid_LUCIHI_CIHIValue_SO", grdSearchValues.Columns["CIHIValue"].VisibleIndex.ToString());
					dst1.SaveUserSetting("Settings", "MDAS_M20Grid_LUCIHI_ValidFrom_SO", grdSearchValues.Columns["ValidFrom"].VisibleIndex.ToString());
					dst1.SaveUserSetting("Settings", "MDAS_M20Grid_LUCIHI_ValidTo_SO", grdSearchValues.Columns["ValidTo"].VisibleIndex.ToString());
				}
				else if (LUType==luType.Chart.ToString())
				{
					dst1.SaveUserSetting("Settings", "MDAS_M20Grid_LUChart_ChartNumber_SO", grdSearchValues.Columns["ChartNumber"].VisibleIndex.ToString());
					dst1.SaveUserSetting("Settings", "MDAS_M20Grid_LUChart_FirstName_SO", grdSearchValues.Columns["FirstName"].VisibleIndex.ToString());
					dst1.SaveUserSetting("Settings", "MDAS_M20Grid_LUChart_LastName_SO", grdSearchValues.Columns["LastName"].VisibleIndex.ToString());
					dst1.SaveUserSetting("Settings", "MDAS_M20Grid_LUChart_AdmitDate_SO", grdSearchValues.Columns["AdmitDate"].VisibleIndex.ToString());
					dst1.SaveUserSetting("Settings", "MDAS_M20Grid_LUChart_DischargeDate_SO", grdSearchValues.Columns["DischargeDate"].VisibleIndex.ToString());
					dst1.SaveUserSetting("Settings", "MDAS_M20Grid_LUChart_ModuleName_SO", grdSearchValues.Columns["ModuleName"].VisibleIndex.ToString());
				}
			}
		}
		#endregion
	}
}
