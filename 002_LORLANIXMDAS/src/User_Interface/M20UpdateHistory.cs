/*
 * Shows a record update history in a grid. LoadUpdateHistory takes a DataView from the
 * MainDataAccess object given to the constructor and passes it to PopulateUpdateHistory. That
 * method binds the view, hides every column, then shows and titles the User, Action, Date and
 * UpdateNote columns, reading their widths and order from user settings. Width and order changes
 * on any column write all four columns' values back through the same object, under the same
 * setting keys. The gridLoading flag stops those saves while population itself moves the columns.
 */
using System;
using System.IO.IsolatedStorage;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Drawing;
using System.Globalization;
using LORLANIX.MDAS.Data_Access;
using System.ComponentModel;
using LORLANIX.MDAS.Global;
using Xceed.Grid;

namespace LORLANIX.MDAS.User_Interface
{
    public class M20UpdateHistory : System.Windows.Forms.UserControl
    {
        private Xceed.Grid.GridControl grdUpdateHistory;
        private System.ComponentModel.IContainer components = null;
        private System.Globalization.DateTimeFormatInfo FormatDate = new DateTimeFormatInfo();
        private Xceed.Grid.DataRow dataRowTemplate1;
        private Xceed.Grid.GroupByRow groupByRow1;
        private Xceed.Grid.ColumnManagerRow columnManagerRow1;
        private System.Windows.Forms.Label UpdateHistoryLabel;
        /// <summary>
        /// True only while PopulateUpdateHistory runs, so the widths and indexes it assigns from
        /// stored settings are not saved back as if the user had changed them.
        /// </summary>
        private bool gridLoading = false;
        /// <summary>
        /// Supplies resource strings, user settings and the history data; the constructor sets it,
        /// and every other method depends on it.
        /// </summary>
        MainDataAccess dst1;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.grdUpdateHistory = new Xceed.Grid.GridControl();
            this.dataRowTemplate1 = new Xceed.Grid.DataRow();
            this.groupByRow1 = new Xceed.Grid.GroupByRow();
            this.columnManagerRow1 = new Xceed.Grid.ColumnManagerRow();
            this.UpdateHistoryLabel = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.grdUpdateHistory)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataRowTemplate1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.columnManagerRow1)).BeginInit();
            this.SuspendLayout();
            // 
            // grdUpdateHistory
            // 
            this.grdUpdateHistory.AllowCellNavigation = false;
            this.grdUpdateHistory.DataRowTemplate = this.dataRowTemplate1;
            this.grdUpdateHistory.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grdUpdateHistory.FixedColumnSplitter.Visible = false;
            this.grdUpdateHistory.FixedHeaderRows.Add(this.groupByRow1);
            this.grdUpdateHistory.FixedHeaderRows.Add(this.columnManagerRow1);
            this.grdUpdateHistory.Location = new System.Drawing.Point(0, 23);
            this.grdUpdateHistory.Name = "grdUpdateHistory";
            this.grdUpdateHistory.Size = new System.Drawing.Size(426, 312);
            this.grdUpdateHistory.TabIndex = 3;
            // 
            // dataRowTemplate1
            // 
            this.dataRowTemplate1.AllowCellNavigation = false;
            this.dataRowTemplate1.CanBeSelected = false;
            // 
            // groupByRow1
            // 
            this.groupByRow1.Visible = false;
            // 
            // UpdateHistoryLabel
            // 
            this.UpdateHistoryLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.UpdateHistoryLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.UpdateHistoryLabel.Location = new System.Drawing.Point(0, 0);
            this.UpdateHistoryLabel.Name = "UpdateHistoryLabel";
            this.UpdateHistoryLabel.Size = new System.Drawing.Size(426, 23);
            this.UpdateHistoryLabel.TabIndex = 2;
            this.UpdateHistoryLabel.Text = "Record Update History";
            this.UpdateHistoryLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // M20UpdateHistory
            // 
            this.Controls.Add(this.grdUpdateHistory);
            this.Controls.Add(this.UpdateHistoryLabel);
            this.Name = "M20UpdateHistory";
            this.Size = new System.Drawing.Size(426, 335);
            ((System.ComponentModel.ISupportInitialize)(this.grdUpdateHistory)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataRowTemplate1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.columnManagerRow1)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion

        public M20UpdateHistory(MainDataAccess ControlDataStorage)
        {
            // The license key is assigned before InitializeComponent creates the grid control.
            Xceed.Grid.Licenser.LicenseKey = "<XCEED_GRID_LICENSE_KEY>";

            InitializeComponent();

            dst1 = ControlDataStorage;
            // Replaces the designer's fixed label text with a resource string, so dst1 has to be
            // assigned first.
            UpdateHistoryLabel.Text = dst1.GetResourceString(M20GlobalVaribles.T_REC_HISTORY);
        }

        /// <summary>
        /// Indexes Columns by the names User, Action, Date and UpdateNote without checking, so the
        /// view has to contain columns with those names.
        /// </summary>
        private void PopulateUpdateHistory(DataView SearchView)
        {
            gridLoading = true;
            this.grdUpdateHistory.BeginInit();
            this.grdUpdateHistory.Clear();
            this.grdUpdateHistory.DataSource = SearchView;

            // Every bound column starts hidden, and only the four named below are shown again, so
            // any other column in the view stays out of sight.
            foreach (Column c in this.grdUpdateHistory.Columns)
            {
                this.grdUpdateHistory.Columns[c.Title].Visible = false;
                c.WidthChanged += new EventHandler(column_WidthChanged);
                c.VisibleIndexChanged += new EventHandler(column_VisibleIndexChanged);
            }
            // This header row gets the dark gray, bold cells in the styling loop further down.
            ColumnManagerRow ch = new ColumnManagerRow();
            ch.RowSelector.Row.AutoHeightMode = Xceed.Grid.AutoHeightMode.ActiveCells;
            this.grdUpdateHistory.FixedHeaderRows.Add(ch);
            this.grdUpdateHistory.EndInit();

            // Puts a GroupByRow first among the fixed header rows, but only when the first row is
            // not one already.
            if (!(grdUpdateHistory.FixedHeaderRows[0] is GroupByRow))
                grdUpdateHistory.FixedHeaderRows.Insert(0, new GroupByRow());

            // The Date column uses the "d" specifier with this provider, so its values show year,
            // month, day, hours and minutes, not only the date.
            FormatDate.ShortDatePattern = "yyyy/MM/dd HH:mm";

            //Define the columns
            this.grdUpdateHistory.Columns["User"].Visible = true;
            this.grdUpdateHistory.Columns["User"].Title = dst1.GetResourceString(M20GlobalVaribles.T_USER);
            // The third argument is the default, so with no stored value the User column is 150
            // wide; the order defaults run 1 to 4 across the four columns.
            this.grdUpdateHistory.Columns["User"].Width = dst1.GetUserSettings("Settings", "MDAS_M20UpdateHistory_grdUHist_User_CW", 150);
            this.grdUpdateHistory.Columns["User"].VisibleIndex = dst1.GetUserSettings("Settings", "MDAS_M20UpdateHistory_grdUHist_User_SO", 1);

            this.grdUpdateHistory.Columns["Action"].Visible = true;
            this.grdUpdateHistory.Columns["Action"].Title = dst1.GetResourceString(M20GlobalVaribles.T_ACTION);
            this.grdUpdateHistory.Columns["Action"].Width = dst1.GetUserSettings("Settings", "MDAS_M20UpdateHistory_grdUHist_Action_CW", 50);
            this.grdUpdateHistory.Columns["Action"].VisibleIndex = dst1.GetUserSettings("Settings", "MDAS_M20UpdateHistory_grdUHist_Action_SO", 2);

            this.grdUpdateHistory.Columns["Date"].FormatSpecifier = "d";
            this.grdUpdateHistory.Columns["Date"].FormatProvider = FormatDate;
            this.grdUpdateHistory.Columns["Date"].Width = dst1.GetUserSettings("Settings", "MDAS_M20UpdateHistory_grdUHist_Date_CW", 100);
            this.grdUpdateHistory.Columns["Date"].VisibleIndex = dst1.GetUserSettings("Settings", "MDAS_M20UpdateHistory_grdUHist_Date_SO", 3);
            this.grdUpdateHistory.Columns["Date"].Visible = true;
            this.grdUpdateHistory.Columns["Date"].Title = dst1.GetResourceString(M20GlobalVaribles.T_DATE);

            this.grdUpdateHistory.Columns["UpdateNote"].Visible = true;
            this.grdUpdateHistory.Columns["UpdateNote"].Title = dst1.GetResourceString(M20GlobalVaribles.T_UPDATE_NOTE);
            this.grdUpdateHistory.Columns["UpdateNote"].Width = dst1.GetUserSettings("Settings", "MDAS_M20UpdateHistory_grdUHist_UpdateNote_CW", 150);
            this.grdUpdateHistory.Columns["UpdateNote"].VisibleIndex = dst1.GetUserSettings("Settings", "MDAS_M20UpdateHistory_grdUHist_UpdateNote_SO", 4);

            foreach (Cell c in ch.Cells)
            {
                c.BackColor = Color.DarkGray;
                c.Font = new Font(ch.Font, FontStyle.Bold);
            }

            this.grdUpdateHistory.SelectionBackColor = Color.DarkBlue;
            this.grdUpdateHistory.InactiveSelectionBackColor = Color.DarkBlue;

            foreach (Xceed.Grid.DataRow r in this.grdUpdateHistory.DataRows)
            {
                r.RowSelector.Row.AutoHeightMode = Xceed.Grid.AutoHeightMode.ActiveCells;
            }
            this.grdUpdateHistory.Visible = true;
            // From here on, user resizes and reorders reach the save methods.
            gridLoading = false;
        }

        public void LoadUpdateHistory()
        {
            PopulateUpdateHistory(dst1.LoadHistory());
        }

        private void column_WidthChanged(object sender, EventArgs e)
        {
            if (!gridLoading)
                SaveColumnWidths();
        }

        private void column_VisibleIndexChanged(object sender, EventArgs e)
        {
            if (!gridLoading)
                SaveColumnOrder();
        }

        /// <summary>
        /// Any single width change saves all four widths; the count guard skips saving while the
        /// grid has no columns.
        /// </summary>
        private void SaveColumnWidths()
        {
            if (this.grdUpdateHistory.Columns.Count != 0)
            {
                dst1.SaveUserSetting("Settings", "MDAS_M20UpdateHistory_grdUHist_User_CW", this.grdUpdateHistory.Columns["User"].Width.ToString());
                dst1.SaveUserSetting("Settings", "MDAS_M20UpdateHistory_grdUHist_Action_CW", this.grdUpdateHistory.Columns["Action"].Width.ToString());
                dst1.SaveUserSetting("Settings", "MDAS_M20UpdateHistory_grdUHist_Date_CW", this.grdUpdateHistory.Columns["Date"].Width.ToString());
                dst1.SaveUserSetting("Settings", "MDAS_M20UpdateHistory_grdUHist_UpdateNote_CW", this.grdUpdateHistory.Columns["UpdateNote"].Width.ToString());
            }
        }

        /// <summary>
        /// Saves the visible index of all four columns under the _SO keys that
        /// PopulateUpdateHistory reads, so the next load restores the user's column order.
        /// </summary>
        private void SaveColumnOrder()
        {
            if (this.grdUpdateHistory.Columns.Count != 0)
            {
                dst1.SaveUserSetting("Settings", "MDAS_M20UpdateHistory_grdUHist_User_SO", this.grdUpdateHistory.Columns["User"].VisibleIndex.ToString());
                dst1.SaveUserSetting("Settings", "MDAS_M20UpdateHistory_grdUHist_Action_SO", this.grdUpdateHistory.Columns["Action"].VisibleIndex.ToString());
                dst1.SaveUserSetting("Settings", "MDAS_M20UpdateHistory_grdUHist_Date_SO", this.grdUpdateHistory.Columns["Date"].VisibleIndex.ToString());
                dst1.SaveUserSetting("Settings", "MDAS_M20UpdateHistory_grdUHist_UpdateNote_SO", this.grdUpdateHistory.Columns["UpdateNote"].VisibleIndex.ToString());
            }
        }
    }
}
