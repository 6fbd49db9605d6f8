/*
 * Loads a report file when the form loads and logs it on with the connection details from
 * MainDataAccess. A selection formula on tMDAS_Record.ID narrows the report to one record. It then
 * either shows the report in the viewer that fills the form, or prints it and closes the form, and
 * records in the update history which of the two happened. The ReportDocument is kept until the
 * form is disposed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using CrystalDecisions.Windows.Forms;
using LORLANIX.MDAS.Data_Access;
using LORLANIX.MDAS.Global;

namespace LORLANIX.MDAS.User_Interface
{
	/// <summary>
	/// Runs a report file for one record over the MDAS database, and shows it or prints it.
	/// </summary>
	public class M20Print : Form
	{
		private MainDataAccess dst1;
		private string reportPath;
		private string recordID;
		private bool showReport;
		private CrystalReportViewer crvReport;
		private ReportDocument report;

		public M20Print(MainDataAccess ControlDataStorage, string ReportPath, string RecordID, bool ShowReport)
		{
			InitializeComponent();
			dst1 = ControlDataStorage;
			reportPath = ReportPath;
			recordID = RecordID;
			showReport = ShowReport;
			this.Text = dst1.GetResourceString(M20GlobalVaribles.T_MDAS_REPORT);
		}

		private void M20Print_Load(object sender, EventArgs e)
		{
			report = new ReportDocument();
			report.Load(reportPath);
			ConnectionInfo connection = dst1.GetCrystalConnection();
			report.SetDatabaseLogon(connection.UserID, connection.Password, connection.ServerName, connection.DatabaseName);
			// Doubling each single quote keeps the ID one quoted literal, so ID ab'c gives
			// {tMDAS_Record.ID} = 'ab''c'.
			report.RecordSelectionFormula = "{tMDAS_Record.ID} = '" + recordID.Replace("'", "''") + "'";

			if (showReport)
			{
				crvReport.ReportSource = report;
				dst1.UpdateRecordHistory(M20GlobalVaribles.g_RecordUpdateType.ReportViewed);
			}
			else
			{
				// One uncollated copy, and start and end page 0 asks Crystal Reports for every
				// page.
				report.PrintToPrinter(1, false, 0, 0);
				dst1.UpdateRecordHistory(M20GlobalVaribles.g_RecordUpdateType.ReportPrinted);
				this.Close();
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && report != null)
				report.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.crvReport = new CrystalReportViewer();
			this.SuspendLayout();
			this.crvReport.Dock = DockStyle.Fill;
			this.crvReport.Name = "crvReport";
			this.ClientSize = new Size(600, 700);
			this.Controls.Add(this.crvReport);
			this.Name = "M20Print";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Load += new EventHandler(this.M20Print_Load);
			this.ResumeLayout(false);
		}
	}
}
