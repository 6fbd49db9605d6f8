/*
 * Shows a list of reports in an Xceed grid inside a user control and opens the selected report for
 * viewing or printing. The host assigns ControlDataStorage and then calls LoadReportSelection.
 * That call fetches the list through the data-access object and rebuilds the grid with only the
 * description and path columns visible. Their titles come from resource strings, and their widths
 * and positions come from user settings. While the grid loads, gridLoading mutes the column change
 * handlers; after that, each width or order change writes both columns back to the settings. Both
 * toolbar buttons go through CompileReport.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using LORLANIX.MDAS.Global;
using LORLANIX.MDAS.Data_Access;

namespace LORLANIX.MDAS.User_Interface
{
    public class M20ReportList : System.Windows.Forms.UserControl
    {
        private System.ComponentModel.IContainer components = null;
        private Xceed.Grid.GroupByRow groupByRow1;
        private Xceed.Grid.ColumnManagerRow columnManagerRow1;
        private Label ReportSelectionLabel;
        private Xceed.Grid.GridControl grdReportSelection;
        private Xceed.Grid.DataRow dataRowTemplate1;
        private ToolStrip tlsDisplayReport;
        private ToolStripButton tsbPrintReport;
        private ToolStripButton tsbShowReport;
        /// <summary>
        /// Supplied through ControlDataStorage. It serves the grid load, the resource and settings
        /// lookups, settings saves and report launches.
        /// </summary>
        private Data_Access.MainDataAccess dst1;
        private DateTimeFormatInfo FormatDate = new DateTimeFormatInfo();
        /// <summary>
        /// True while PopulateReportList rebuilds the grid. Width and position events raised by
        /// that setup are therefore not saved as if the user made them.
        /// </summary>
        private bool gridLoading = false;

        #region Constructor and Destructor
        public M20ReportList()
        {
            Xceed.Grid.Licenser.LicenseKey = "YOUR-XCEED-GRID-LICENSE-KEY";
            InitializeComponent();
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
		#endregion
#region Properties
		/// <summary>
		/// Property to store the correct instace of MainDataAccess being used
		/// </summary>
		public Data_Access.MainDataAccess ControlDataStorage
		{
			// Write-only; the control reads dst1 directly. Assign it before LoadReportSelection,
			// otherwise the first dst1 call throws NullReferenceException.
			set { dst1 = value; }
        }
#endregion
#region Grid
        private void PopulateReportList(DataView SearchView)
        {
            // Set before any column exists, so handlers attached below stay silent through the
            // programmatic resizing and reordering.
            gridLoading = true;
            Xceed.Grid.ColumnManagerRow ReportListColumnManager = new Xceed.Grid.ColumnManagerRow();

            // Because of some weirdness in the Xceed Grid, overhead is required
            // to prevent the Column Manager from "losing" its set properties. First
            // we start a grid initialization box
            this.grdReportSelection.BeginInit();

            // Clear the grid
            this.grdReportSelection.Clear();

            // Clear the visibility of all columns because the Xceed grid will automatically
            // define columns based on the source fields
            this.grdReportSelection.DataSource = SearchView;
            // Binding the view makes the grid create one column per source field. Each column is
            // hidden and gets both change handlers, so only the two columns shown later appear,
            // and later user changes reach the save methods.
            foreach (Xceed.Grid.Column col in this.grdReportSelection.Columns)
            {
                this.grdReportSelection.Columns[col.Title].Visible = false;
                col.WidthChanged += new EventHandler(column_WidthChanged);
                col.VisibleIndexChanged += new EventHandler(column_VisibleIndexChanged);
            }

            // Add a new column manager row with the column settings
            // Column Manager
            ReportListColumnManager.RowSelector.Row.AutoHeightMode = Xceed.Grid.AutoHeightMode.WordWrap;
            // This replaces the designer's header rows, which Clear removed.
            this.grdReportSelection.FixedHeaderRows.Add(ReportListColumnManager);

            // End grid initialization. This is necessary to actually display the grid
            this.grdReportSelection.EndInit();

            // Set the Dates and Time to MDAS Format
            if (!(this.grdReportSelection.FixedHeaderRows[0] is Xceed.Grid.GroupByRow))
                this.grdReportSelection.FixedHeaderRows.Insert(0, new Xceed.Grid.GroupByRow());

            // 24-hour hours plus minutes. FormatDate is a separate DateTimeFormatInfo owned by
            // this control, so this does not alter any culture's formatting.
            FormatDate.ShortDatePattern = "yyyy/MM/dd HH:mm";

            //must be set after the data object is attached to the grid.                
            this.grdReportSelection.Columns["UserDescription"].Visible = true;
            // This setup must run after DataSource is assigned, because the named columns only
            // exist once the view is bound.
            this.grdReportSelection.Columns["UserDescription"].Title = dst1.GetResourceString(M20GlobalVaribles.T_REP_DESC);
            // These setting keys must match the ones SaveColumnWidths and SaveColumnOrder write,
            // or saved layouts are never read back. Here 100 is passed as the third argument for
            // width.
            this.grdReportSelection.Columns["UserDescription"].Width = dst1.GetUserSettings("Settings", "MDAS_M20AuditTrail_grdReport_UserDescription_CW", 100);
            // Changing VisibleIndex here raises VisibleIndexChanged, which gridLoading keeps from
            // overwriting the saved order.
            this.grdReportSelection.Columns["UserDescription"].VisibleIndex = dst1.GetUserSettings("Settings", "MDAS_M20AuditTrail_grdReport_UserDescription_SO", 1);
  
            this.grdReportSelection.Columns["ReportPath"].Visible = true;
            this.grdReportSelection.Columns["ReportPath"].Title = dst1.GetResourceString(M20GlobalVaribles.T_REP_PATH);
            this.grdReportSelection.Columns["ReportPath"].Width = dst1.GetUserSettings("Settings", "MDAS_M20AuditTrail_grdReport_ReportPath_CW", 100);
            this.grdReportSelection.Columns["ReportPath"].VisibleIndex = dst1.GetUserSettings("Settings", "MDAS_M20AuditTrail_grdReport_ReportPath_SO", 2);

            // Define the Columns header colours and text
            foreach (Xceed.Grid.Cell cel in ReportListColumnManager.Cells)
            {
                cel.BackColor = Color.DarkGray;
                cel.Font = new Font(ReportListColumnManager.Font, FontStyle.Bold);
            }

            // Define the Columns select colour
            this.grdReportSelection.SelectionBackColor = Color.DarkBlue;
            this.grdReportSelection.InactiveSelectionBackColor = Color.DarkBlue;

            // Define the rows autosize
            foreach (Xceed.Grid.DataRow row in this.grdReportSelection.DataRows)
            {
                row.RowSelector.Row.AutoHeightMode = Xceed.Grid.AutoHeightMode.WordWrap;
            }

            this.grdReportSelection.Visible = true;
            // Reset only after every programmatic width and index change, so from here on changes
            // are persisted.
            gridLoading = false;
        }
        #endregion
        #region Events
        public void LoadReportSelection()
        {
            // PopulateReportList clears the grid first, so calling this again refreshes the list
            // rather than appending to it.
            this.PopulateReportList(dst1.ReportSelectionList("0"));
        }
        private void column_WidthChanged(object sender, EventArgs e)
        {
            if (!gridLoading)
                this.SaveColumnWidths();
        }
        private void column_VisibleIndexChanged(object sender, EventArgs e)
        {
            if (!gridLoading)
                this.SaveColumnOrder();
        }
        /// <summary>
        /// Saves both columns together, whichever one changed. The Count check avoids indexing by
        /// column name before any data is bound.
        /// </summary>
        private void SaveColumnWidths()
        {
            if (this.grdReportSelection.Columns.Count != 0)
            {
                dst1.SaveUserSetting("Settings", "MDAS_M20AuditTrail_grdReport_ReportPath_CW", this.grdReportSelection.Columns["ReportPath"].Width.ToString());
                dst1.SaveUserSetting("Settings", "MDAS_M20AuditTrail_grdReport_UserDescription_CW", this.grdReportSelection.Columns["UserDescription"].Width.ToString());
            }
        }
        /// <summary>
        /// Mirrors SaveColumnWidths for VisibleIndex, again writing both columns on any change.
        /// </summary>
        private void SaveColumnOrder()
        {
            if (this.grdReportSelection.Columns.Count != 0)
            {
                dst1.SaveUserSetting("Settings", "MDAS_M20AuditTrail_grdReport_ReportPath_SO", this.grdReportSelection.Columns["ReportPath"].VisibleIndex.ToString());
                dst1.SaveUserSetting("Settings", "MDAS_M20AuditTrail_grdReport_UserDescription_SO", this.grdReportSelection.Columns["UserDescription"].VisibleIndex.ToString());
            }
        }
        private void tsbShowReport_Click(object sender, EventArgs e)
        {
            CompileReport(true);
        }
        private void tsbPrintReport_Click(object sender, EventArgs e)
        {
            CompileReport(false);
        }
        /// <summary>
        /// Acts only when exactly one row is selected and its path names an existing file.
        /// Otherwise the click does nothing and shows no message.
        /// </summary>
        private void CompileReport(bool ShowReport)
        {            
            if (grdReportSelection.SelectedRows.Count == 1)
            {
                Xceed.Grid.DataRow selectedRow = (Xceed.Grid.DataRow)grdReportSelection.SelectedRows[0];
                // File.Exists returns false for a missing file or an invalid path rather than
                // throwing.
                string ReportPath = selectedRow.Cells["ReportPath"].Value.ToString();
                if (System.IO.File.Exists(ReportPath))
                {
                    // ShowReport is true from View Report and false from Print Report. M20Print
                    // also receives the data-access object and dst1.CurrentRecord.
                    M20Print printDialog = new M20Print(dst1, ReportPath, dst1.CurrentRecord, ShowReport);
                    printDialog.Show();
                }
            }
        }
        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// The grid is added first because WinForms docks in reverse z-order. The last-added label
        /// therefore takes the top edge, the toolstrip sits below it, and the grid fills what
        /// remains.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(M20ReportList));
            this.groupByRow1 = new Xceed.Grid.GroupByRow();
            this.columnManagerRow1 = new Xceed.Grid.ColumnManagerRow();
            this.ReportSelectionLabel = new System.Windows.Forms.Label();
            this.grdReportSelection = new Xceed.Grid.GridControl();
            this.dataRowTemplate1 = new Xceed.Grid.DataRow();
            this.tlsDisplayReport = new System.Windows.Forms.ToolStrip();
            this.tsbPrintReport = new System.Windows.Forms.ToolStripButton();
            this.tsbShowReport = new System.Windows.Forms.ToolStripButton();
            ((System.ComponentModel.ISupportInitialize)(this.columnManagerRow1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.grdReportSelection)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataRowTemplate1)).BeginInit();
            this.tlsDisplayReport.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupByRow1
            // 
            this.groupByRow1.Visible = false;
            // 
            // ReportSelectionLabel
            // 
            this.ReportSelectionLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.ReportSelectionLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.ReportSelectionLabel.Location = new System.Drawing.Point(0, 0);
            this.ReportSelectionLabel.Name = "ReportSelectionLabel";
            this.ReportSelectionLabel.Size = new System.Drawing.Size(485, 23);
            this.ReportSelectionLabel.TabIndex = 4;
            this.ReportSelectionLabel.Text = "Report Selection List";
            this.ReportSelectionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // grdReportSelection
            // 
            this.grdReportSelection.AllowCellNavigation = false;
            this.grdReportSelection.DataRowTemplate = this.dataRowTemplate1;
            this.grdReportSelection.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grdReportSelection.FixedColumnSplitter.Visible = false;
            this.grdReportSelection.FixedHeaderRows.Add(this.groupByRow1);
            this.grdReportSelection.FixedHeaderRows.Add(this.columnManagerRow1);
            this.grdReportSelection.Location = new System.Drawing.Point(0, 48);
            this.grdReportSelection.Name = "grdReportSelection";
            this.grdReportSelection.SelectionMode = System.Windows.Forms.SelectionMode.One;
            this.grdReportSelection.Size = new System.Drawing.Size(485, 379);
            this.grdReportSelection.TabIndex = 5;
            // 
            // dataRowTemplate1
            // 
            this.dataRowTemplate1.AllowCellNavigation = false;
            // 
            // tlsDisplayReport
            // 
            this.tlsDisplayReport.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbPrintReport,
            this.tsbShowReport});
            this.tlsDisplayReport.Location = new System.Drawing.Point(0, 23);
            this.tlsDisplayReport.Name = "tlsDisplayReport";
            this.tlsDisplayReport.Size = new System.Drawing.Size(485, 25);
            this.tlsDisplayReport.TabIndex = 6;
            // 
            // tsbPrintReport
            // 
            this.tsbPrintReport.Image = ((System.Drawing.Image)(resources.GetObject("tsbPrintReport.Image")));
            this.tsbPrintReport.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbPrintReport.Name = "tsbPrintReport";
            this.tsbPrintReport.Size = new System.Drawing.Size(85, 22);
            this.tsbPrintReport.Text = "Print Report";
            this.tsbPrintReport.Click += new System.EventHandler(this.tsbPrintReport_Click);
            // 
            // tsbShowReport
            // 
            this.tsbShowReport.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tsbShowReport.Image = ((System.Drawing.Image)(resources.GetObject("tsbShowReport.Image")));
            this.tsbShowReport.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbShowReport.Name = "tsbShowReport";
            this.tsbShowReport.Size = new System.Drawing.Size(85, 22);
            this.tsbShowReport.Text = "View Report";
            this.tsbShowReport.Click += new System.EventHandler(this.tsbShowReport_Click);
            // 
            // M20ReportList
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.grdReportSelection);
            this.Controls.Add(this.tlsDisplayReport);
            this.Controls.Add(this.ReportSelectionLabel);
            this.Name = "M20ReportList";
            this.Size = new System.Drawing.Size(485, 427);
            ((System.ComponentModel.ISupportInitialize)(this.columnManagerRow1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.grdReportSelection)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataRowTemplate1)).EndInit();
            this.tlsDisplayReport.ResumeLayout(false);
            this.tlsDisplayReport.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
