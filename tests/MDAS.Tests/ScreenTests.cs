/*
 * Drives the WinForms screens with a host's data object: the main entry control, the family tree
 * and thumbnails, audit trail, history, report list and unlinked documents. Each screen is placed
 * in a real Form by Show, and its parts are found by control name. Key presses go through Key,
 * which calls the protected Control.OnKeyDown by reflection and then pumps messages. Message boxes
 * are caught by CloseMessages. Grid helpers read the visible data rows of the third-party grid or
 * reach its inner DataGridView. Private event handlers are called by reflection where no public
 * route exists.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Windows.Forms;
using LORLANIX.MDAS.User_Interface;
using PegasusImaging.WinForms.ImagXpress8;
using Xunit;

namespace LORLANIX.MDAS.Tests
{
    /// <summary>The screens: MainControl, the family, audit trail, history, report list and unlinked documents.</summary>
    [Collection("MDAS")]
    public class ScreenTests : IClassFixture<MdasDatabase>
    {
        readonly MdasDatabase db;
        public ScreenTests(MdasDatabase db) { this.db = db; }

        static T Find<T>(Control parent, string name) where T : Control => Dialogs.Find<T>(parent, name);

        /// <summary>Shows a control in a window, as a host does.</summary>
        static Form Show(Control control)
        {
            // Fill docking sizes the control to the 900 by 700 window. DoEvents lets layout and
            // load events run before the test goes on.
            var form = new Form { ClientSize = new Size(900, 700) };
            control.Dock = DockStyle.Fill;
            form.Controls.Add(control);
            form.Show();
            Application.DoEvents();
            return form;
        }

        static void Key(Control control, Keys key)
        {
            // OnKeyDown is protected, so it is reached with non-public instance binding, and the
            // control's KeyDown handlers see the key as if it were typed.
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { new KeyEventArgs(key) });
            Application.DoEvents();
        }

        /// <summary>
        /// Expects exactly one child DataGridView; Single throws if there are none or several.
        /// </summary>
        static DataGridView View(Control grid) => grid.Controls.OfType<DataGridView>().Single();

        /// <summary>
        /// Only visible rows are read. A null cell value would throw on ToString.
        /// </summary>
        static List<string> Rows(Control grid, string column) =>
            ((Xceed.Grid.GridControl)grid).DataRows.Where(r => r.Visible).Select(r => r.Cells[column].Value.ToString()).ToList();

        /// <summary>Texts of the message boxes that opened, each closed at once.</summary>
        static Dialogs CloseMessages(List<string> texts) => Dialogs.Answer<Form>(form =>
        {
            var text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            if (text == null) return;
            texts.Add((string)text.GetValue(form));
            form.Close();
        });

        [Fact]
        public void MainControlShowsGroupedFieldsAndEditsThemFromTheEntryBox()
        {
            var host = db.Open();
            // CurrentRecord is set before LoadControlRecord reads it, and RecordLoadingIsComplete
            // is called after the grid is filled.
            host.Data.CurrentRecord = Ids.D;
            var control = new MainControl { ControlDataStorage = host.Data };
            using (var form = Show(control))
            {
                control.LoadControlRecord();
                host.Data.RecordLoadingIsComplete();
                var grid = (Xceed.Grid.GridControl)Find<Control>(control, "grdMainGrid");
                var entry = Find<TextBox>(control, "txtMainEntry");
                var view = View(grid);

                // Each group's first header row is matched against DataGridViewRow.Tag in the
                // inner view, and the first non-null cell gives the group name.
                Assert.Equal(new[] { "Document", "Lock", "Scan", "Visit" }, grid.Groups.Select(g => g.HeaderRows[0]).Select(h => view.Rows.Cast<DataGridViewRow>().First(r => r.Tag == h).Cells.Cast<DataGridViewCell>().First(c => c.Value != null).Value.ToString()));
                Assert.Equal("C200 ~ 2024/02/02 ~ Jones, Mary ~ Inpatient", entry.Text);
                Assert.Equal("Visit", Find<Button>(control, "btnFieldName").Text);
                Assert.False(grid.DataRows.Single(r => r.Cells["FieldID"].Value.ToString() == "4801").Visible);

                // Return stores the entry text in the current field and moves to the next visible
                // one. The button label goes from the note to Group, and after a single lookup
                // match on to Privacy.
                control.MoveToField("4806", "1", "0");
                entry.Text = "Signed consent form";
                Key(entry, Keys.Return);
                Assert.Equal("Signed consent form", host.Data.FindFieldDataEntered("4806", "1"));
                Assert.Equal("Group", Find<Button>(control, "btnFieldName").Text);

                entry.Text = "LAB";
                Key(entry, Keys.Return);
                Assert.Equal("LAB ~ Laboratory", host.Data.FindFieldDataEntered("4807", "1"));
                Assert.Equal("Privacy", Find<Button>(control, "btnFieldName").Text);

                // "RAD" matches two codes, so pnlLookup opens with both. Two Down presses and
                // Return pick RADX and close the panel.
                control.MoveToField("4807", "1", "0");
                entry.Text = "RAD";
                Key(entry, Keys.Return);
                var panel = Find<Panel>(control, "pnlLookup");
                Assert.True(panel.Visible);
                Assert.Equal(new[] { "RAD", "RADX" }, Rows(Find<Control>(control, "grdSearchValues"), "DisplayCode"));
                Key(entry, Keys.Down);
                Key(entry, Keys.Down);
                Key(entry, Keys.Return);
                Assert.False(panel.Visible);
                Assert.Equal("RADX ~ Radiology Extra", host.Data.FindFieldDataEntered("4807", "1"));

                // The entry is now on the privacy field. Escape throws away the typed text and
                // shows the stored display again.
                entry.Text = "typed over";
                Key(entry, Keys.Escape);
                Assert.Equal("GEN ~ General", entry.Text);

                // F3 opens trvFields listing the field names shown.
                Key(entry, Keys.F3);
                var list = Find<TreeView>(control, "trvFields");
                Assert.True(list.Visible);
                Assert.Equal(new[] { "Group", "Note", "Privacy", "Visit" }, list.Nodes.Cast<TreeNode>().Select(n => n.Text));

                host.Data.ChangeFieldEnabled("4806", "1", false);
                // A disabled field's "Data entered" cell turns LightGray.
                Assert.Equal(Color.LightGray, grid.DataRows.Single(r => r.Cells["FieldID"].Value.ToString() == "4806").Cells["Data entered"].BackColor);
                form.Close();
            }
        }

        [Fact]
        public void SideScreensOpenWithTheirRowsAndSaveColumnChanges()
        {
            var host = db.Open();
            host.Load(Ids.A);
            // The audit and history screens take the data object in their constructor; the report
            // list takes it through a property.
            var audit = new M20AuditTrail(host.Data);
            var history = new M20UpdateHistory(host.Data);
            var reports = new M20ReportList { ControlDataStorage = host.Data };
            using (Show(audit))
            using (Show(history))
            using (Show(reports))
            {
                audit.LoadAuditTrail();
                history.LoadUpdateHistory();
                reports.LoadReportSelection();
                Assert.Contains("Admission form", Rows(Find<Control>(audit, "grdAuditTrail"), "NewValue"));
                Assert.Contains("Document scanned", Rows(Find<Control>(history, "grdUpdateHistory"), "Action"));
                Assert.Equal(new[] { "Record summary" }, Rows(Find<Control>(reports, "grdReportSelection"), "UserDescription"));

                // A user's column changes are kept as settings.
                var view = View(Find<Control>(audit, "grdAuditTrail"));
                // Changing the width stores it under the key ending _CW. The 100 is the default
                // returned when the setting is missing.
                view.Columns["OldValue"].Width = 141;
                Assert.Equal(141, host.Data.GetUserSettings("Settings", "MDAS_M20AuditTrail_grdAudit_OldValue_CW", 100));
                view = View(Find<Control>(audit, "grdAuditTrail"));
                // The screen may place the moved column somewhere other than index 0. The test
                // reads the index back after DoEvents, requires it below 4, and expects it stored
                // under the _SO key, where 5 is the default.
                view.Columns["NewValue"].DisplayIndex = 0;
                Application.DoEvents();
                int shown = View(Find<Control>(audit, "grdAuditTrail")).Columns["NewValue"].DisplayIndex;
                Assert.True(shown < 4);
                Assert.Equal(shown, host.Data.GetUserSettings("Settings", "MDAS_M20AuditTrail_grdAudit_NewValue_SO", 5));
            }
        }

        /// <summary>
        /// Builds an image the family screen must decrypt: a 20 by 30 PNG encrypted with 128-bit
        /// Rijndael in CBC mode with PKCS7 padding. The key is the password's UTF-8 bytes copied
        /// into 16 bytes (cut at 16 if longer, zero-filled if shorter), and the same bytes serve as
        /// the IV.
        /// </summary>
        static byte[] EncryptedPng(string password)
        {
            using (var bitmap = new Bitmap(20, 30))
            using (var stream = new MemoryStream())
            using (var rijndael = new RijndaelManaged { Mode = CipherMode.CBC, Padding = PaddingMode.PKCS7, KeySize = 128, BlockSize = 128 })
            {
                bitmap.Save(stream, ImageFormat.Png);
                var key = new byte[16];
                var text = System.Text.Encoding.UTF8.GetBytes(password);
                Array.Copy(text, key, Math.Min(16, text.Length));
                rijndael.Key = key;
                rijndael.IV = key;
                var png = stream.ToArray();
                return rijndael.CreateEncryptor().TransformFinalBlock(png, 0, png.Length);
            }
        }

        [Fact]
        public void FamilyShowsTreeGridAndThumbnailsAndOpensAnotherRecord()
        {
            var host = db.Open();
            host.Load(Ids.A);
            var encrypted = EncryptedPng(host.Data.EncryptionPwd);
            string scan = Guid.NewGuid().ToString();
            // The cipher bytes go in as a hex blob literal once BitConverter's dashes are removed.
            // The same document is linked to record B and to record A's first occurrence.
            db.Query($"INSERT INTO tMDAS_Document (ID, ImgData) VALUES ('{scan}', X'{BitConverter.ToString(encrypted).Replace("-", "")}')");
            db.Query($"INSERT INTO tMDAS_Document_Record_Link (ID, Occurrence, DocumentID, DocumentType) VALUES ('{Ids.B}', 1, '{scan}', 22)");
            db.Query($"UPDATE tMDAS_Document_Record_Link SET DocumentID = '{scan}' WHERE ID = '{Ids.A}' AND Occurrence = 1");

            var family = new MDASFamily(host.Data);
            int opened = 0;
            family.NewRecordLoad += (s, e) => opened++;
            using (Show(family))
            {
                // The tree is expected as chart, then visit, then groups, then documents. The
                // loaded record's node is preselected.
                family.LoadTree();
                var tree = Find<TreeView>(family, "trvMain");
                var chart = tree.Nodes.Cast<TreeNode>().Single();
                Assert.Equal("C100", chart.Text);
                var visit = chart.Nodes.Cast<TreeNode>().Single();
                Assert.Equal("2024/01/05", visit.Text);
                Assert.Equal(new[] { "Laboratory", "Radiology" }, visit.Nodes.Cast<TreeNode>().Select(n => n.Text));
                var xray = visit.Nodes[1].Nodes[0];
                Assert.Equal(("Chest x-ray", 8), (xray.Text, xray.ImageIndex));
                Assert.Equal(Ids.A, tree.SelectedNode.Tag);
                Assert.Equal(2, Rows(Find<Control>(family, "grdTree"), "ChartNumber").Count);

                // The third tab shows one thumbnail per linked document, each decrypted back to
                // width 20.
                Find<TabControl>(family, "tabControl1").SelectedIndex = 2;
                Application.DoEvents();
                var thumbs = Find<Panel>(family, "pnlThumb").Controls.OfType<ImageXView>().ToList();
                Assert.Equal(2, thumbs.Count);
                Assert.Equal(20, thumbs[0].Image.ImageXData.Width);
                // Loading the tree again disposes the old thumbnails.
                family.LoadTree();
                Assert.True(thumbs.All(t => t.IsDisposed));

                tree.SelectedNode = xray;
                // The double-click handler is private, so it is invoked by reflection. It raises
                // NewRecordLoad once and sets RecordToLoad to the chosen document's record B.
                typeof(MDASFamily).GetMethod("trvMain_DoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(family, new object[] { tree, EventArgs.Empty });
                Assert.Equal(1, opened);
                Assert.Equal(Ids.B, host.Data.RecordToLoad);
            }

            // A user below the record's sensitivity is told so and nothing opens.
            var clerk = db.Open("clerk");
            clerk.Load(Ids.A);
            var clerkFamily = new MDASFamily(clerk.Data);
            clerkFamily.NewRecordLoad += (s, e) => opened++;
            var messages = new List<string>();
            using (Show(clerkFamily))
            using (CloseMessages(messages))
            {
                clerkFamily.LoadTree();
                var grid = (Xceed.Grid.GridControl)Find<Control>(clerkFamily, "grdTree");
                // Record B's grid row is selected and the cell double-click invoked. The handler
                // shows a message instead of raising NewRecordLoad, so opened stays 1.
                var row = grid.DataRows.Single(r => r.Cells["ID"].Value.ToString() == Ids.B);
                grid.SelectedRows.Add(row);
                typeof(MDASFamily).GetMethod("cell_DoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(clerkFamily, new object[] { row.Cells[0], EventArgs.Empty });
            }
            Assert.Equal(1, opened);
            Assert.Equal(new[] { "You are not allowed to view this record." }, messages);
        }

        [Fact]
        public void UnlinkedDocumentsAreLinkedToTheChosenVisitWithWarningsOtherwise()
        {
            var host = db.Open();
            host.Load(Ids.A);
            var messages = new List<string>();
            using (var unlinked = new M20Unlinked(host.Data))
            using (CloseMessages(messages))
            {
                // The unlinked screen is shown as its own form, not inside Show's window.
                unlinked.Show();
                Application.DoEvents();
                var grid = (Xceed.Grid.GridControl)Find<Control>(unlinked, "grdUnlinked");
                Assert.Equal(2, grid.DataRows.Count);
                var link = ((ToolStrip)unlinked.Controls.Find("toolStrip1", true).Single()).Items.Cast<ToolStripItem>().First(i => i.Text == "Link");

                // Clicking Link with no row selected warns first. With a row selected but no visit
                // chosen, it gives the second warning.
                link.PerformClick();
                Application.DoEvents();
                grid.SelectedRows.Add(grid.DataRows[0]);
                link.PerformClick();
                Application.DoEvents();
                Assert.Equal(new[] { "Please select at least one unlinked record.", "Please select chart/visit to link." }, messages);

                // The chart is searched in the embedded search control, and its single match is
                // selected before Link is clicked again.
                var search = Find<M20Search>(unlinked, "SearchUnMatch");
                Find<TextBox>(search, "txtSearch").Text = "C300";
                Find<Button>(search, "btnSearch").PerformClick();
                var found = (Xceed.Grid.GridControl)Find<Control>(search, "grdSearch");
                found.SelectedRows.Add(found.DataRows.Single());
                string linkedID = grid.DataRows[0].Cells["ID"].Value.ToString();
                link.PerformClick();
                Application.DoEvents();
                // Linking gives the row UniversalID 1004 and drops it from the unlinked grid,
                // leaving one row.
                Assert.Equal(1004L, Convert.ToInt64(db.Scalar($"select UniversalID from tMDAS_Record where ID = '{linkedID}'")));
                Assert.Equal(1, grid.DataRows.Count);

                grid.SelectedRows.Add(grid.DataRows[0]);
                string opened = grid.DataRows[0].Cells["ID"].Value.ToString();
                // The grid row and a cell of the inner view are both selected before the private
                // double-click handler runs. The handler sets LoadRecord and RecordToLoad to that
                // row's id.
                View(grid).Rows[0].Cells[0].Selected = true;
                typeof(M20Unlinked).GetMethod("cell_DoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(unlinked, new object[] { grid.DataRows[0].Cells[0], EventArgs.Empty });
                Assert.True(unlinked.LoadRecord);
                Assert.Equal(opened, host.Data.RecordToLoad);
            }
        }

        [Fact]
        public void ReportListViewsAndPrintsTheSelectedReportForTheRecord()
        {
            // A placeholder summary.rpt is written into the working directory for the report
            // list's only report.
            File.WriteAllText("summary.rpt", "report");
            var host = db.Open();
            host.Load(Ids.D);
            var reports = new M20ReportList { ControlDataStorage = host.Data };
            using (Show(reports))
            {
                reports.LoadReportSelection();
                var grid = (Xceed.Grid.GridControl)Find<Control>(reports, "grdReportSelection");
                grid.SelectedRows.Add(grid.DataRows.Single());
                var tools = (ToolStrip)reports.Controls.Find("tlsDisplayReport", true).Single();

                // View Report opens an M20Print form. Its viewer's report is limited to the loaded
                // record by the selection formula and uses database name mdas.
                tools.Items.Cast<ToolStripItem>().First(i => i.Text == "View Report").PerformClick();
                Application.DoEvents();
                var shown = Application.OpenForms.OfType<M20Print>().Single();
                var viewer = shown.Controls.OfType<CrystalDecisions.Windows.Forms.CrystalReportViewer>().Single();
                var report = (CrystalDecisions.CrystalReports.Engine.ReportDocument)viewer.ReportSource;
                Assert.Equal($"{{tMDAS_Record.ID}} = '{Ids.D}'", report.RecordSelectionFormula);
                Assert.Equal("mdas", report.DatabaseName);
                shown.Close();

                // Print Report leaves no visible print form open.
                tools.Items.Cast<ToolStripItem>().First(i => i.Text == "Print Report").PerformClick();
                Application.DoEvents();
                Assert.DoesNotContain(Application.OpenForms.OfType<M20Print>(), f => f.Visible && !f.IsDisposed);
            }
            // Viewing and printing each add a history row, types 11 and 12. They are sorted as
            // strings before comparing.
            var actions = db.Query($"select UpdateType from tMDAS_UpdateHistory where ID = '{Ids.D}' and UpdateType in (11, 12)").Rows.Cast<System.Data.DataRow>().Select(r => r[0].ToString()).OrderBy(t => t);
            Assert.Equal(new[] { "11", "12" }, actions);
        }
    }
}
