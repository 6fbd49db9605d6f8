/*
 * A form that lists unlinked documents and lets the user link the selected ones to a chart or
 * visit picked in an embedded search control, or open one by double-clicking it. Load sizes the
 * window and calls LoadUnlinks, which fetches a view from the shared data access object and
 * rebuilds the grid through PopulateTreeGrid. Column widths and order are read from user settings
 * during the build and written back on each change. The gridLoading flag stops those writes while
 * the build runs.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Data;
using System.Globalization;
using Xceed.Grid;
using Xceed.Grid.Collections;
using LORLANIX.MDAS.Data_Access;
using LORLANIX.MDAS.Security;
using DataRow = Xceed.Grid.DataRow;

namespace LORLANIX.MDAS.User_Interface
{
	// Summary description for M20Unlinked.
	public class M20Unlinked : Form
	{
		private MainDataAccess dst1;
        private DataRow      dataRowTemplate1;
        private GroupByRow   groupByRow1;
        private ColumnManagerRow columnManagerRow1;
        private ToolStrip toolStrip1;
        private ToolStripButton tsbLink;
        private ToolStripButton tsbClose;
        private Panel panelUnlink;
        private Panel panelSearch;
        private GridControl grdUnlinked;
        private DataRow dataRow1;
        private GroupByRow groupByRow2;
        private ColumnManagerRow columnManagerRow2;
        private Button buttonUnlinked;
        private Button buttonHeader2;
        private M20Search SearchUnMatch;

		/// <summary>
		/// Replaced by a new view on each LoadUnlinks call.
		/// </summary>
		private DataView treeDataView = new DataView();
		private bool gridLoading= false;
		private DateTimeFormatInfo	FormatDate = new DateTimeFormatInfo();

		/// <summary>
		/// Set to true only in cell_DoubleClick, after dst1.RecordToLoad is assigned and just
		/// before the form closes.
		/// </summary>
		public bool LoadRecord	= false;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Attach the current storage and generate the form
		/// </summary>
		public M20Unlinked(MainDataAccess ControlDataStorage)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			dst1 =  ControlDataStorage;
			// The search control shares this form's data access object and is switched to unlinked
			// mode before the form loads.
			SearchUnMatch.ControlDataStorage = dst1;
			SearchUnMatch.SearchUnlinked = true;
		}

		/// <summary>
		/// Tie the dataview to the grid control, set columns, move to other functions
		/// </summary>
		private void PopulateTreeGrid()
		{
			// Stays true for the whole rebuild, so the width and index changes made below do not
			// trigger saves that would overwrite the stored settings mid-build.
			gridLoading= true;

			grdUnlinked.BeginInit();
			grdUnlinked.Clear();

			// Connect the grid with the data view
			grdUnlinked.DataSource =  treeDataView;

			// for each column, hide
			foreach (Column col in grdUnlinked.Columns)
			{
				// Every bound column starts hidden; only the four configured below are shown. The
				// handlers are attached to the columns created by this binding.
				grdUnlinked.Columns[col.Title].Visible = false;
				col.WidthChanged			+= new EventHandler(column_WidthChanged);
				col.VisibleIndexChanged	+= new EventHandler(column_VisibleIndexChanged);
			}

			// Create the heading row.
			ColumnManagerRow managerRow = new ColumnManagerRow();
			managerRow.RowSelector.Row.AutoHeightMode = AutoHeightMode.Word;
			grdUnlinked.FixedHeaderRows.Add(managerRow);
			
			// for each cell of the row template attach double click
			foreach (DataCell DC in grdUnlinked.DataRowTemplate.Cells)
			{
				// Attached to the template cells, so every data row generated from the template
				// carries the double-click handler.
				DC.DoubleClick +=new EventHandler(cell_DoubleClick);
			}

			grdUnlinked.EndInit();

			//Initial grid won't have groupbyrow.
			if (!(grdUnlinked.FixedHeaderRows[0] is GroupByRow))
				grdUnlinked.FixedHeaderRows.Insert(0, new GroupByRow());
			
			FormatDate.ShortDatePattern = Global.M20GlobalVaribles.M20ShortDate;

			grdUnlinked.Columns["Group1"].Visible = true;
			grdUnlinked.Columns["Group1"].Title =dst1.GetResourceString(Global.M20GlobalVaribles.T_GROUP);
			// Width and position are read under the same keys that SaveColumnWidths and
			// SaveColumnOrder write; the third argument (50 and 1 for Group1) is the default.
			grdUnlinked.Columns["Group1"].Width = dst1.GetUserSettings("Settings","MDAS_MDASFamily_grdUnlinked_Group1_CW",50);
			grdUnlinked.Columns["Group1"].VisibleIndex = dst1.GetUserSettings("Settings","MDAS_MDASFamily_grdUnlinked_Group1_SO",1);

			grdUnlinked.Columns["DocumentNote"].Visible = true;
			grdUnlinked.Columns["DocumentNote"].Title =dst1.GetResourceString(Global.M20GlobalVaribles.T_NOTE);
			grdUnlinked.Columns["DocumentNote"].Width = dst1.GetUserSettings("Settings","MDAS_MDASFamily_grdUnlinked_DocumentNote_CW",50);
			grdUnlinked.Columns["DocumentNote"].VisibleIndex = dst1.GetUserSettings("Settings","MDAS_MDASFamily_grdUnlinked_DocumentNote_SO",2);

			grdUnlinked.Columns["ScanComment"].Visible = true;
			grdUnlinked.Columns["ScanComment"].Title =dst1.GetResourceString(Global.M20GlobalVaribles.T_SCAN_NOTE);
			grdUnlinked.Columns["ScanComment"].Width = dst1.GetUserSettings("Settings","MDAS_MDASFamily_grdUnlinked_ScanComment_CW",150);
			grdUnlinked.Columns["ScanComment"].VisibleIndex = dst1.GetUserSettings("Settings","MDAS_MDASFamily_grdUnlinked_ScanComment_SO",3);

			// The "G" format shows the configured short date with a long time.
			grdUnlinked.Columns["ActionDate"].FormatSpecifier = "G";
			// Supplies the short-date pattern set above to the "G" format.
			grdUnlinked.Columns["ActionDate"].FormatProvider = FormatDate;
			grdUnlinked.Columns["ActionDate"].Title =dst1.GetResourceString(Global.M20GlobalVaribles.T_ACTION_DATE);
			grdUnlinked.Columns["ActionDate"].Width = dst1.GetUserSettings("Settings","MDAS_MDASFamily_grdUnlinked_ActionDate_CW",150);
			grdUnlinked.Columns["ActionDate"].VisibleIndex = dst1.GetUserSettings("Settings","MDAS_MDASFamily_grdUnlinked_ActionDate_SO",4);

			grdUnlinked.Columns["ActionDate"].Visible = true;
			
			foreach (Cell c in managerRow.Cells)
			{
				c.BackColor= Color.DarkGray;
				// Styles the column manager row built above, not the one the designer created.
				c.Font = new Font(managerRow.Font, FontStyle.Bold);
			}

			// Selection
			grdUnlinked.SelectionBackColor = Color.DarkBlue;
			// Matching the inactive colour keeps the selection visible when the grid loses focus.
			grdUnlinked.InactiveSelectionBackColor = Color.DarkBlue;

			foreach (DataRow dr in grdUnlinked.DataRows)
			{
				dr.RowSelector.Row.AutoHeightMode = AutoHeightMode.Word;
			}				

			grdUnlinked.Visible = true;
			// Cleared so later column changes by the user are saved.
			gridLoading= false;
		}

		// events for column width changed - if not initial, sets column widths
		private void column_WidthChanged(object sender, System.EventArgs e)
		{
			if (!gridLoading)
				SaveColumnWidths();
		}

		// further checking stops events for column index changed, also sets column order
		private void column_VisibleIndexChanged(object sender, System.EventArgs e)
		{
			if (!gridLoading)
				SaveColumnOrder();
		}

		// save the crucial columns widths
		private void SaveColumnWidths()
		{

			// Skipped while the grid has no columns. All four widths are written together,
			// whichever column changed.
			if(grdUnlinked.Columns.Count != 0)
			{
				dst1.SaveUserSetting("Settings","MDAS_MDASFamily_grdUnlinked_DocumentNote_CW", grdUnlinked.Columns["DocumentNote"].Width.ToString());
				dst1.SaveUserSetting("Settings","MDAS_MDASFamily_grdUnlinked_Group1_CW", grdUnlinked.Columns["Group1"].Width.ToString());
				dst1.SaveUserSetting("Settings","MDAS_MDASFamily_grdUnlinked_ScanComment_CW", grdUnlinked.Columns["ScanComment"].Width.ToString());
				dst1.SaveUserSetting("Settings","MDAS_MDASFamily_grdUnlinked_ActionDate_CW", grdUnlinked.Columns["ActionDate"].Width.ToString());

			}
		}

		// save the index order of columns
		private void SaveColumnOrder()
		{

			if(grdUnlinked.Columns.Count != 0)
			{
				// Writes all four visible positions together, under the _SO keys read in
				// PopulateTreeGrid.
				dst1.SaveUserSetting("Settings","MDAS_MDASFamily_grdUnlinked_DocumentNote_SO", grdUnlinked.Columns["DocumentNote"].VisibleIndex.ToString());
				dst1.SaveUserSetting("Settings","MDAS_MDASFamily_grdUnlinked_Group1_SO", grdUnlinked.Columns["Group1"].VisibleIndex.ToString());
				dst1.SaveUserSetting("Settings","MDAS_MDASFamily_grdUnlinked_ScanComment_SO", grdUnlinked.Columns["ScanComment"].VisibleIndex.ToString());
				dst1.SaveUserSetting("Settings","MDAS_MDASFamily_grdUnlinked_ActionDate_SO", grdUnlinked.Columns["ActionDate"].VisibleIndex.ToString());

			}
		}

		/// <summary>
		/// identify the row clicked on and select appropriate record
		/// Pass the record name to the global value then fire the handler 
		/// </summary>
		private void cell_DoubleClick(object sender, System.EventArgs e)
		{
			// Only the first selected row is used; its ID cell is the record identifier.
			DataRow dr = (DataRow)grdUnlinked.SelectedRows[0];
			string SelectedRecord = dr.Cells["ID"].Value.ToString();
			
			if(SelectedRecord != "")
			{
				// Double-clicking the record that is already current does nothing, and the form
				// stays open.
				if(SelectedRecord != "" && SelectedRecord != dst1.CurrentRecord)
				{
					// Does the user have the authority to load this record
					bool	UserCanLoad = dst1.CheckUserSensitivityLevel(SelectedRecord);

					if(!UserCanLoad)
					{
					MessageBox.Show(dst1.GetResourceString(Global.M20GlobalVaribles.T_NO_SENSITIVE),dst1.GetResourceString(Global.M20GlobalVaribles.T_INVALID_SENS));
					return;
					}

					// The record is handed over through dst1, then LoadRecord is set and the form
					// closes.
					dst1.RecordToLoad = SelectedRecord;
					LoadRecord=true;
					Close();
				}
			}
		}

		// Call this to populate grid
		private void LoadUnlinks()
		{
			treeDataView = dst1.LoadImageFamilyUnlinked();
			PopulateTreeGrid();
		}		

		// Fit the screen and load data
		private void M20Unlinked_Load(object sender, System.EventArgs e)
		{
			// The window takes 90% of the screen's working area and is placed at its top-left
			// corner; for example, a 1920x1040 area gives 1728x936.
			Rectangle ResolutionRectangle = Screen.GetWorkingArea(this);
			this.Width = Convert.ToInt32(ResolutionRectangle.Width*0.90);
			this.Height = Convert.ToInt32(ResolutionRectangle.Height*0.90);
			this.Location = ResolutionRectangle.Location;
			LoadUnlinks();
		}

		// Below here - linking operations
		private void tsbLink_Click(object sender, System.EventArgs e)
		{
			// The record selection is checked before the search selection, so with neither chosen
			// only the first warning is shown.
			string tmpSelectedID = SearchUnMatch.GetSelectedID(); 
			string tmpSelectedRecords = GetLinkRecords();
			if (tmpSelectedRecords=="")
				MessageBox.Show("Please select at least one unlinked record.","Warning");
			else if (tmpSelectedID=="")
				MessageBox.Show("Please select chart/visit to link.","Warning");
			else
			{
				// Then reloads the list so the grid reflects the state after linking.
				dst1.LinkUnlinked(tmpSelectedRecords,tmpSelectedID);	
				
				// Load Unlinked records again
				LoadUnlinks();
			}
		}

		private string GetLinkRecords()
		{
			// Builds a quoted, comma-separated list with embedded apostrophes doubled. For IDs A
			// and B'C it grows to "'A', 'B''C', '", and dropping the last three characters leaves
			// "'A', 'B''C'".
			string returnString = "'";
				if (grdUnlinked.SelectedRows.Count!=0)
				{
					foreach(DataRow dr in grdUnlinked.SelectedRows) 
					{
						returnString = returnString + dr.Cells["ID"].Value.ToString().Replace("'", "''") + "', '";
					}
				}
			// With no rows selected, only the opening quote is left, and the empty string returned
			// is what tsbLink_Click treats as nothing selected.
			if (returnString=="'") returnString=""; 
			else
			{
				returnString=returnString.Substring(0,returnString.Length-3);
			}
			return returnString;
		}

		// close window
		private void tsbClose_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}
		#region Windows Form Designer generated code	
		
		/// <summary>
		   /// Clean up any resources being used.
		   /// </summary>
		   protected override void Dispose(bool disposing)
		   {
			   // Disposes the designer components only on an explicit dispose, before the base
			   // form cleans up.
			   if (disposing)
			   {
				   if(components != null)
				   {
						components.Dispose();
				   }
			   }
			   base.Dispose(disposing);
		   }
       
		/// <summary>
		/// Lays out the tool strip at the top, the unlinked grid filling the middle and the search
		/// panel docked at the bottom, then wires the Load handler.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(M20Unlinked));
            this.dataRowTemplate1 = new Xceed.Grid.DataRow();
            this.groupByRow1 = new Xceed.Grid.GroupByRow();
            this.columnManagerRow1 = new Xceed.Grid.ColumnManagerRow();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.tsbLink = new System.Windows.Forms.ToolStripButton();
            this.tsbClose = new System.Windows.Forms.ToolStripButton();
            this.panelUnlink = new System.Windows.Forms.Panel();
            this.grdUnlinked = new Xceed.Grid.GridControl();
            this.dataRow1 = new Xceed.Grid.DataRow();
            this.groupByRow2 = new Xceed.Grid.GroupByRow();
            this.columnManagerRow2 = new Xceed.Grid.ColumnManagerRow();
            this.buttonUnlinked = new System.Windows.Forms.Button();
            this.panelSearch = new System.Windows.Forms.Panel();
            this.buttonHeader2 = new System.Windows.Forms.Button();
            this.SearchUnMatch = new LORLANIX.MDAS.User_Interface.M20Search();
            ((System.ComponentModel.ISupportInitialize)(this.dataRowTemplate1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.columnManagerRow1)).BeginInit();
            this.toolStrip1.SuspendLayout();
            this.panelUnlink.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grdUnlinked)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataRow1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.columnManagerRow2)).BeginInit();
            this.panelSearch.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupByRow1
            // 
            this.groupByRow1.Visible = false;
            // 
            // toolStrip1
            // 
            this.toolStrip1.BackColor = System.Drawing.SystemColors.Menu;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbLink,
            this.tsbClose});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(755, 25);
            this.toolStrip1.TabIndex = 4;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // tsbLink
            // 
            this.tsbLink.Image = ((System.Drawing.Image)(resources.GetObject("tsbLink.Image")));
            this.tsbLink.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbLink.Name = "tsbLink";
            this.tsbLink.Size = new System.Drawing.Size(45, 22);
            this.tsbLink.Text = "Link";
            this.tsbLink.Click += new System.EventHandler(this.tsbLink_Click);
            // 
            // tsbClose
            // 
            this.tsbClose.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tsbClose.Image = ((System.Drawing.Image)(resources.GetObject("tsbClose.Image")));
            this.tsbClose.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbClose.Name = "tsbClose";
            this.tsbClose.Size = new System.Drawing.Size(53, 22);
            this.tsbClose.Text = "Close";
            this.tsbClose.Click += new System.EventHandler(this.tsbClose_Click);
            // 
            // panelUnlink
            // 
            this.panelUnlink.Controls.Add(this.grdUnlinked);
            this.panelUnlink.Controls.Add(this.buttonUnlinked);
            this.panelUnlink.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelUnlink.Location = new System.Drawing.Point(0, 25);
            this.panelUnlink.Name = "panelUnlink";
            this.panelUnlink.Size = new System.Drawing.Size(755, 615);
            this.panelUnlink.TabIndex = 5;
            // 
            // grdUnlinked
            // 
            this.grdUnlinked.AllowCellNavigation = false;
            this.grdUnlinked.DataRowTemplate = this.dataRow1;
            this.grdUnlinked.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grdUnlinked.FixedHeaderRows.Add(this.groupByRow2);
            this.grdUnlinked.FixedHeaderRows.Add(this.columnManagerRow2);
            this.grdUnlinked.Location = new System.Drawing.Point(0, 30);
            this.grdUnlinked.Name = "grdUnlinked";
            this.grdUnlinked.Size = new System.Drawing.Size(755, 585);
            this.grdUnlinked.TabIndex = 4;
            // 
            // groupByRow2
            // 
            this.groupByRow2.Visible = false;
            // 
            // buttonUnlinked
            // 
            this.buttonUnlinked.BackColor = System.Drawing.SystemColors.Menu;
            this.buttonUnlinked.Dock = System.Windows.Forms.DockStyle.Top;
            this.buttonUnlinked.Enabled = false;
            this.buttonUnlinked.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonUnlinked.Location = new System.Drawing.Point(0, 0);
            this.buttonUnlinked.Name = "buttonUnlinked";
            this.buttonUnlinked.Size = new System.Drawing.Size(755, 30);
            this.buttonUnlinked.TabIndex = 5;
            this.buttonUnlinked.Text = "Unlinked Documents";
            this.buttonUnlinked.UseVisualStyleBackColor = false;
            // 
            // panelSearch
            // 
            this.panelSearch.Controls.Add(this.SearchUnMatch);
            this.panelSearch.Controls.Add(this.buttonHeader2);
            this.panelSearch.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelSearch.Location = new System.Drawing.Point(0, 357);
            this.panelSearch.Name = "panelSearch";
            this.panelSearch.Size = new System.Drawing.Size(755, 283);
            this.panelSearch.TabIndex = 6;
            // 
            // buttonHeader2
            // 
            this.buttonHeader2.BackColor = System.Drawing.SystemColors.Menu;
            this.buttonHeader2.Dock = System.Windows.Forms.DockStyle.Top;
            this.buttonHeader2.Enabled = false;
            this.buttonHeader2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonHeader2.Location = new System.Drawing.Point(0, 0);
            this.buttonHeader2.Name = "buttonHeader2";
            this.buttonHeader2.Size = new System.Drawing.Size(755, 30);
            this.buttonHeader2.TabIndex = 4;
            this.buttonHeader2.Text = "Search For Record";
            this.buttonHeader2.UseVisualStyleBackColor = false;
            // 
            // SearchUnMatch
            // 
            this.SearchUnMatch.Dock = System.Windows.Forms.DockStyle.Fill;
            this.SearchUnMatch.Location = new System.Drawing.Point(0, 30);
            this.SearchUnMatch.Name = "SearchUnMatch";
            this.SearchUnMatch.Size = new System.Drawing.Size(755, 253);
            this.SearchUnMatch.TabIndex = 3;
            // 
            // M20Unlinked
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(755, 640);
            this.Controls.Add(this.panelSearch);
            this.Controls.Add(this.panelUnlink);
            this.Controls.Add(this.toolStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "M20Unlinked";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Linking Unlinked Documents";
            this.Load += new System.EventHandler(this.M20Unlinked_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dataRowTemplate1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.columnManagerRow1)).EndInit();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.panelUnlink.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.grdUnlinked)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataRow1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.columnManagerRow2)).EndInit();
            this.panelSearch.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

		} // end windows designer generated code
		#endregion
	} // end class
} // end namespace
