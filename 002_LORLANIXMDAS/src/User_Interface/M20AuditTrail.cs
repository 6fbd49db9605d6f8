/*
 * Shows a record's audit trail in a grid docked under a title label, keeping the user's saved
 * column widths and order. LoadAuditTrail fetches a DataView from the shared MainDataAccess and
 * hands it to PopulateAuditTrail. PopulateAuditTrail rebinds the grid, hides every column, then
 * shows and titles six known columns using resource strings and stored settings. Width and order
 * changes made afterwards fire handlers that write all six widths or positions back under the same
 * setting keys that population reads. The gridLoading flag keeps population's own changes from
 * being saved.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using LORLANIX.MDAS.Data_Access;

namespace LORLANIX.MDAS.User_Interface
{
	public class M20AuditTrail : System.Windows.Forms.UserControl
	{
		private MainDataAccess dst1;
		private System.Windows.Forms.Label AuditTrailLabel;
		private Xceed.Grid.GridControl grdAuditTrail;
		/// <summary>
		/// Format provider used by the Updated column; its short date pattern is set again on every
		/// population.
		/// </summary>
		private System.Globalization.DateTimeFormatInfo FormatDate = new System.Globalization.DateTimeFormatInfo();
		private Xceed.Grid.DataRow dataRowTemplate1;
		private Xceed.Grid.GroupByRow groupByRow1;
		private Xceed.Grid.ColumnManagerRow columnManagerRow1;
		/// <summary>
		/// True while PopulateAuditTrail runs, so width and order changes it makes itself are not
		/// stored as user settings.
		/// </summary>
		bool gridLoading = false;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public M20AuditTrail(MainDataAccess ControlDataStorage)
		{

			// Set before InitializeComponent so the license is in place when the grid control is
			// created.
			Xceed.Grid.Licenser.LicenseKey = "XCEED-GRID-LICENSE-KEY";
			
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// dst1 must be assigned before the label text lookup below, which reads resource
			// strings through it.
			dst1 = ControlDataStorage;

			AuditTrailLabel.Text = this.dst1.GetResourceString(LORLANIX.MDAS.Global.M20GlobalVaribles.T_AUDIT);
		}

		private void PopulateAuditTrail(DataView SearchView)
		{
			// Raised first because assigning widths and visible indexes later fires the handlers
			// attached in the loop below.
			gridLoading = true;
			this.grdAuditTrail.BeginInit();
			this.grdAuditTrail.Clear();
			this.grdAuditTrail.DataSource = SearchView;

			// Every bound column starts hidden, so only the six columns configured below appear,
			// and each column also gets the width and order handlers.
			foreach (Xceed.Grid.Column myColumn in grdAuditTrail.Columns)
			{
				grdAuditTrail.Columns[myColumn.Title].Visible = false;
				myColumn.WidthChanged +=new EventHandler(column_WidthChanged);
				myColumn.VisibleIndexChanged +=new EventHandler(column_VisibleIndexChanged);
			}

			Xceed.Grid.ColumnManagerRow myColMgrRow = new Xceed.Grid.ColumnManagerRow();
			myColMgrRow.RowSelector.Row.AutoHeightMode = Xceed.Grid.AutoHeightMode.Wrap;

			this.grdAuditTrail.FixedHeaderRows.Add(myColMgrRow);

			this.grdAuditTrail.EndInit();

			// FixedHeaderRows holds at least the column manager row added above, so index 0
			// exists; if that first row is not a group-by row, a new group-by row is inserted
			// ahead of it.
			if (!(this.grdAuditTrail.FixedHeaderRows[0] is Xceed.Grid.GroupByRow))
				this.grdAuditTrail.FixedHeaderRows.Insert(0, new Xceed.Grid.GroupByRow());

			// With the format specifier "d" set below, this pattern makes Updated cells show the
			// date followed by hours and minutes instead of the culture's date-only form.
			FormatDate.ShortDatePattern = "yyyy/MM/dd HH:mm";

			this.grdAuditTrail.Columns["FieldName"].Visible = true;
			this.grdAuditTrail.Columns["FieldName"].Title = this.dst1.GetResourceString(LORLANIX.MDAS.Global.M20GlobalVaribles.T_FLD_NAME);
			// The stored width comes from the _CW key and is 100 when none is saved; the _SO key
			// gives the position, which defaults to 1 here and counts up to 6 for Occurrence.
			this.grdAuditTrail.Columns["FieldName"].Width = this.dst1.GetUserSettings("Settings", "MDAS_M20AuditTrail_grdAudit_FieldName_CW", 100);
			this.grdAuditTrail.Columns["FieldName"].VisibleIndex = dst1.GetUserSettings("Settings", "MDAS_M20AuditTrail_grdAudit_FieldName_SO", 1);

			this.grdAuditTrail.Columns["UpdatingUser"].Visible = true;
			this.grdAuditTrail.Columns["UpdatingUser"].Title = this.dst1.GetResourceString(LORLANIX.MDAS.Global.M20GlobalVaribles.T_UPDATE_BY);
			this.grdAuditTrail.Columns["UpdatingUser"].Width = this.dst1.GetUserSettings("Settings", "MDAS_M20AuditTrail_grdAudit_UpdatingUser_CW", 100);
			this.grdAuditTrail.Columns["UpdatingUser"].VisibleIndex = dst1.GetUserSettings("Settings", "MDAS_M20AuditTrail_grdAudit_UpdatingUser_SO", 2);

			this.grdAuditTrail.Columns["Updated"].FormatSpecifier ="d";
			this.grdAuditTrail.Columns["Updated"].FormatProvider = this.FormatDate;
			this.grdAuditTrail.Columns["Updated"].Width = this.dst1.GetUserSettings("Settings", "MDAS_M20AuditTrail_grdAudit_Updated_CW", 100);
			this.grdAuditTrail.Columns["Updated"].VisibleIndex = dst1.GetUserSettings("Settings", "MDAS_M20AuditTrail_grdAudit_Updated_SO", 3);
			this.grdAuditTrail.Columns["Updated"].Visible = true;
			this.grdAuditTrail.Columns["Updated"].Title = this.dst1.GetResourceString(LORLANIX.MDAS.Global.M20GlobalVaribles.T_UPDATED);
			
			this.grdAuditTrail.Columns["OldValue"].Visible = true;
			this.grdAuditTrail.Columns["OldValue"].Title = this.dst1.GetResourceString(LORLANIX.MDAS.Global.M20GlobalVaribles.T_OLD_VAL);
			this.grdAuditTrail.Columns["OldValue"].Width = this.dst1.GetUserSettings("Settings", "MDAS_M20AuditTrail_grdAudit_OldValue_CW", 100);
			this.grdAuditTrail.Columns["OldValue"].VisibleIndex = dst1.GetUserSettings("Settings", "MDAS_M20AuditTrail_grdAudit_OldValue_SO", 4);

			this.grdAuditTrail.Columns["NewValue"].Visible = true;
			this.grdAuditTrail.Columns["NewValue"].Title = this.dst1.GetResourceString(LORLANIX.MDAS.Global.M20GlobalVaribles.T_CHG_TO);
			this.grdAuditTrail.Columns["NewValue"].Width = this.dst1.GetUserSettings("Settings", "MDAS_M20AuditTrail_grdAudit_NewValue_CW", 100);
			this.grdAuditTrail.Columns["NewValue"].VisibleIndex = dst1.GetUserSettings("Settings", "MDAS_M20AuditTrail_grdAudit_NewValue_SO", 5);

			this.grdAuditTrail.Columns["Occurrence"].Visible = true;
			this.grdAuditTrail.Columns["Occurrence"].Title = this.dst1.GetResourceString(LORLANIX.MDAS.Global.M20GlobalVaribles.T_OCC);
			this.grdAuditTrail.Columns["Occurrence"].Width = this.dst1.GetUserSettings("Settings", "MDAS_M20AuditTrail_grdAudit_Occurrence_CW", 100);
			this.grdAuditTrail.Columns["Occurrence"].VisibleIndex = dst1.GetUserSettings("Settings", "MDAS_M20AuditTrail_grdAudit_Occurrence_SO", 6);

			// Header cells of the column manager row added above get a dark gray background and a
			// bold version of the row's font.
			foreach (Xceed.Grid.Cell myCell in myColMgrRow.Cells)
			{
				myCell.BackColor = Color.DarkGray;
				myCell.Font = new Font(myColMgrRow.Font, FontStyle.Bold);
			}

			grdAuditTrail.SelectionBackColor = Color.DarkBlue;
			grdAuditTrail.InactiveSelectionBackColor = Color.DarkBlue;

			// Each data row wraps its height to fit its cell text.
			foreach (Xceed.Grid.DataRow myRow in this.grdAuditTrail.DataRows)
			{
				myRow.RowSelector.Row.AutoHeightMode = Xceed.Grid.AutoHeightMode.Wrap;
			}

			grdAuditTrail.Visible = true;
			gridLoading = false;
		}

		/// <summary>
		/// Each call rebinds the grid to the view returned by dst1.LoadAuditTrail.
		/// </summary>
		public void LoadAuditTrail()
		{
			PopulateAuditTrail(dst1.LoadAuditTrail());
		}


		/// <summary>
		/// Outside population, a width change on any one column saves the widths of all six
		/// columns.
		/// </summary>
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
		private void SaveColumnWidths()
		{
			// Nothing is saved while the grid has no columns; otherwise all six named columns are
			// read, so each must exist in the bound view.
			if (this.grdAuditTrail.Columns.Count != 0)
			{
				dst1.SaveUserSetting("Settings", "MDAS_M20AuditTrail_grdAudit_UpdatingUser_CW", this.grdAuditTrail.Columns["UpdatingUser"].Width.ToString());
				dst1.SaveUserSetting("Settings", "MDAS_M20AuditTrail_grdAudit_FieldName_CW", this.grdAuditTrail.Columns["FieldName"].Width.ToString());
				dst1.SaveUserSetting("Settings", "MDAS_M20AuditTrail_grdAudit_Updated_CW", this.grdAuditTrail.Columns["Updated"].Width.ToString());
				dst1.SaveUserSetting("Settings", "MDAS_M20AuditTrail_grdAudit_OldValue_CW", this.grdAuditTrail.Columns["OldValue"].Width.ToString());
				dst1.SaveUserSetting("Settings", "MDAS_M20AuditTrail_grdAudit_NewValue_CW", this.grdAuditTrail.Columns["NewValue"].Width.ToString());
				dst1.SaveUserSetting("Settings", "MDAS_M20AuditTrail_grdAudit_Occurrence_CW", this.grdAuditTrail.Columns["Occurrence"].Width.ToString());
			}

		}

		/// <summary>
		/// Writes every column's visible index to the same _SO keys that PopulateAuditTrail reads,
		/// so a reordering is restored on the next load.
		/// </summary>
		private void SaveColumnOrder()
		{
			if (this.grdAuditTrail.Columns.Count != 0)
			{
				dst1.SaveUserSetting("Settings", "MDAS_M20AuditTrail_grdAudit_UpdatingUser_SO", this.grdAuditTrail.Columns["UpdatingUser"].VisibleIndex.ToString());
				dst1.SaveUserSetting("Settings", "MDAS_M20AuditTrail_grdAudit_FieldName_SO", this.grdAuditTrail.Columns["FieldName"].VisibleIndex.ToString());
				dst1.SaveUserSetting("Settings", "MDAS_M20AuditTrail_grdAudit_Updated_SO", this.grdAuditTrail.Columns["Updated"].VisibleIndex.ToString());
				dst1.SaveUserSetting("Settings", "MDAS_M20AuditTrail_grdAudit_OldValue_SO", this.grdAuditTrail.Columns["OldValue"].VisibleIndex.ToString());
				dst1.SaveUserSetting("Settings", "MDAS_M20AuditTrail_grdAudit_NewValue_SO", this.grdAuditTrail.Columns["NewValue"].VisibleIndex.ToString());
				dst1.SaveUserSetting("Settings", "MDAS_M20AuditTrail_grdAudit_Occurrence_SO", this.grdAuditTrail.Columns["Occurrence"].VisibleIndex.ToString());
			}

		}


		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only the designer components container is disposed here; the base class handles the
			// child controls.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.AuditTrailLabel = new System.Windows.Forms.Label();
			this.grdAuditTrail = new Xceed.Grid.GridControl();
			this.dataRowTemplate1 = new Xceed.Grid.DataRow();
			this.groupByRow1 = new Xceed.Grid.GroupByRow();
			this.columnManagerRow1 = new Xceed.Grid.ColumnManagerRow();
			((System.ComponentModel.ISupportInitialize)(this.grdAuditTrail)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dataRowTemplate1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.columnManagerRow1)).BeginInit();
			this.SuspendLayout();
			// 
			// AuditTrailLabel
			// 
			this.AuditTrailLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.AuditTrailLabel.Dock = System.Windows.Forms.DockStyle.Top;
			this.AuditTrailLabel.Location = new System.Drawing.Point(0, 0);
			this.AuditTrailLabel.Name = "AuditTrailLabel";
			this.AuditTrailLabel.Size = new System.Drawing.Size(366, 23);
			this.AuditTrailLabel.TabIndex = 3;
			this.AuditTrailLabel.Text = "Record Audit Trail";
			this.AuditTrailLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// grdAuditTrail
			// 
			this.grdAuditTrail.AllowCellNavigation = false;
			this.grdAuditTrail.DataRowTemplate = this.dataRowTemplate1;
			this.grdAuditTrail.Dock = System.Windows.Forms.DockStyle.Fill;
			this.grdAuditTrail.FixedColumnSplitter.Visible = false;
			this.grdAuditTrail.FixedHeaderRows.Add(this.groupByRow1);
			this.grdAuditTrail.FixedHeaderRows.Add(this.columnManagerRow1);
			this.grdAuditTrail.Location = new System.Drawing.Point(0, 23);
			this.grdAuditTrail.Name = "grdAuditTrail";
			this.grdAuditTrail.Size = new System.Drawing.Size(366, 278);
			this.grdAuditTrail.TabIndex = 4;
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
			// M20AuditTrail
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.grdAuditTrail,
																		  this.AuditTrailLabel});
			this.Name = "M20AuditTrail";
			this.Size = new System.Drawing.Size(366, 301);
			((System.ComponentModel.ISupportInitialize)(this.grdAuditTrail)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dataRowTemplate1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.columnManagerRow1)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
