/*
 * Starts the library in order: connect to the database, initialize MainDataAccess on that
 * connection, load the configured user, check access through MainSecurity, then set the
 * application ID and build MDASProcess. A connection error or a missing access right shows a
 * message and ends Main. ExampleForm puts MainControl beside a four-row stack of family tree,
 * audit trail, update history and report list, and LoadRecord refreshes all of them for one record
 * ID. Save, the family tree and the unlinked-documents dialog all end by reloading through
 * LoadRecord, and closing the form calls CloseThisApplication.
 */
using System;
using System.Configuration;
using System.Drawing;
using System.Windows.Forms;
using LORLANIX.MDAS.Business_Logic;
using LORLANIX.MDAS.Data_Access;
using LORLANIX.MDAS.Global;
using LORLANIX.MDAS.Security;
using LORLANIX.MDAS.User_Interface;

namespace LORLANIX.MDAS.Example
{
    /// <summary>
    /// A short host for the MDAS library: connects, signs the configured user in, and shows a
    /// record in MainControl with the family, audit trail, update history and report list beside it.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Windows Forms needs a single-threaded apartment on its UI thread.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            var settings = ConfigurationManager.AppSettings;

            var connection = new DataConnection();
            string error = connection.DCInitialize(settings["Database"], settings["Server"]);
            // An empty string from DCInitialize means connected, and any other text is shown as
            // the error.
            if (error != "")
            {
                MessageBox.Show(error, "MDAS");
                return;
            }
            var data = new MainDataAccess();
            data.DAInitilize(connection);
            data.LoadUser(settings["User"], settings["Password"]);
            var security = new MainSecurity { ControlDataStorage = data };
            if (!security.MDAS_CanAccessMDAS)
            {
                MessageBox.Show(data.GetResourceString(M20GlobalVaribles.T_NO_RIGHT), "MDAS");
                return;
            }
            data.ApplicationID = settings["ApplicationID"];
            var process = new MDASProcess { ControlDataStorage = data, ControlSecurity = security };

            Application.Run(new ExampleForm(data, process, settings["RecordID"]));
        }
    }

    public class ExampleForm : Form
    {
        readonly MainDataAccess data;
        readonly MDASProcess process;
        readonly MainControl record = new MainControl { Dock = DockStyle.Fill };
        readonly MDASFamily family;
        readonly M20AuditTrail audit;
        readonly M20UpdateHistory history;
        readonly M20ReportList reports = new M20ReportList { Dock = DockStyle.Fill };

        public ExampleForm(MainDataAccess data, MDASProcess process, string recordID)
        {
            this.data = data;
            this.process = process;
            family = new MDASFamily(data) { Dock = DockStyle.Fill };
            audit = new M20AuditTrail(data) { Dock = DockStyle.Fill };
            history = new M20UpdateHistory(data) { Dock = DockStyle.Fill };
            record.ControlDataStorage = data;
            reports.ControlDataStorage = data;
            // The handler on data.NewRecordLoad does nothing, so record switches come from the
            // family tree's NewRecordLoad, which loads data.RecordToLoad.
            data.NewRecordLoad += (s, e) => { };
            family.NewRecordLoad += (s, e) => LoadRecord(data.RecordToLoad);

            Text = data.GetResourceString(M20GlobalVaribles.T_MDAS);
            ClientSize = new Size(1200, 800);
            var tools = new ToolStrip();
            tools.Items.Add("Save", null, (s, e) => Save());
            tools.Items.Add("Unlinked documents", null, (s, e) => ShowUnlinked());
            tools.Items.Add("Close", null, (s, e) => Close());

            var side = new TableLayoutPanel { Dock = DockStyle.Fill, RowCount = 4, ColumnCount = 1 };
            foreach (Control part in new Control[] { family, audit, history, reports })
            {
                // Each side control gets a 25 percent row in the order added, so from the top they
                // stack as family, audit trail, history and reports.
                side.RowStyles.Add(new RowStyle(SizeType.Percent, 25));
                side.Controls.Add(part);
            }
            var split = new SplitContainer { Dock = DockStyle.Fill };
            split.Panel1.Controls.Add(record);
            split.Panel2.Controls.Add(side);
            Controls.Add(split);
            // Added after the split container, the tool strip is docked first and takes the top
            // edge, so the Fill split gets only the space below it.
            Controls.Add(tools);

            // The splitter distance and first record are set at Load, once the form and its
            // controls have their size.
            Load += (s, e) => { split.SplitterDistance = 560; LoadRecord(recordID); };
            FormClosing += (s, e) => data.CloseThisApplication();
        }

        /// <summary>Shows a record and everything beside it.</summary>
        public void LoadRecord(string recordID)
        {
            // Every reload takes these same steps, whether it comes from startup, Save, the family
            // tree or the unlinked dialog.
            data.CurrentRecord = recordID;
            data.LockMDASRecord();
            record.LoadControlRecord();
            data.RecordLoadingIsComplete();
            family.LoadTree();
            audit.LoadAuditTrail();
            history.LoadUpdateHistory();
            reports.LoadReportSelection();
        }

        public void Save()
        {
            // CanSaveOccur returns "" when saving may go ahead, and any other text is shown as the
            // reason and nothing is saved.
            string reason = process.CanSaveOccur();
            if (reason != "")
            {
                MessageBox.Show(reason, Text);
                return;
            }
            data.SaveCurrentRecord();
            // Reloading the saved record refreshes MainControl and every side view, audit trail
            // and update history included.
            LoadRecord(data.CurrentRecord);
        }

        public void ShowUnlinked()
        {
            // The dialog is modal and disposed by using, and after it closes LoadRecord tells
            // whether a record was chosen and data.RecordToLoad tells which one.
            using (var unlinked = new M20Unlinked(data))
            {
                unlinked.ShowDialog(this);
                if (unlinked.LoadRecord) LoadRecord(data.RecordToLoad);
            }
        }
    }
}
