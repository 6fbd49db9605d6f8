/*
 * Exercises the data object of a host on the shared fixture database: loading a record into its
 * field table, editing values, visibility, enabled state and order, lookups, saving with audit,
 * layer notes and history, and listing the audit trail and history. Each test opens a host, loads
 * one of the fixed record ids and checks fields through host.Data, or reads tables directly
 * through db.Scalar and db.Query. Fields are addressed by id and occurrence strings. Shown reads
 * the display text of occurrence "1" unless another occurrence is given.
 */
using System;
using System.Data;
using System.Linq;
using LORLANIX.MDAS.Global;
using Xunit;

namespace LORLANIX.MDAS.Tests
{
    /// <summary>Loading, editing, looking up and saving a record; its audit trail and history.</summary>
    [Collection("MDAS")]
    public class RecordTests : IClassFixture<MdasDatabase>
    {
        readonly MdasDatabase db;
        public RecordTests(MdasDatabase db) { this.db = db; }

        static string Shown(Host host, string field, string occurrence = "1") => host.Data.FindFieldDataEntered(field, occurrence);

        [Fact]
        public void LoadingARecordFillsTheFieldsAndWritesARecView()
        {
            var host = db.Open();
            // Load returns an object whose Table holds rows keyed by FieldID and FieldOcc, with
            // the display text in "Data entered".
            var loaded = host.Load(Ids.A);

            Assert.Equal("Admission form", Shown(host, "4806"));
            Assert.Equal("LAB ~ Laboratory", Shown(host, "4807"));
            // Lookup fields keep two values: the display text in "CODE ~ Name" form, and the raw
            // key read through FindFieldRAWData.
            Assert.Equal("7101", host.Data.FindFieldRAWData("4807", "1"));
            Assert.Equal("C100 ~ 2024/01/05 ~ Smith, John ~ Inpatient", Shown(host, "4800"));
            Assert.Equal("GEN ~ General", Shown(host, "4820"));
            Assert.Equal("2024/01/05", Shown(host, "4803"));
            Assert.Equal("08:30", Shown(host, "4815"));
            Assert.Equal("14:45", Shown(host, "4816"));
            Assert.Equal(Ids.Scan, Shown(host, "4812"));
            // Multi-occurrence fields are read per occurrence, so 4813 gives different values for
            // occurrences 1 and 2.
            Assert.Equal("22", Shown(host, "4813"));
            Assert.Equal("21", Shown(host, "4813", "2"));
            // 4819 is the last multi-occurrence field loaded: its second occurrence reaches the table too.
            Assert.Equal("layer.nxp", loaded.Table.Select("FieldID = 4819 and FieldOcc = 2").Single()["Data entered"]);
            // Loading writes exactly one type 2 history row for the record.
            Assert.Equal(1, Convert.ToInt32(db.Scalar($"select count(*) from tMDAS_UpdateHistory where ID = '{Ids.A}' and UpdateType = 2")));
        }

        [Fact]
        public void EditingFieldsKeepsTheAuditFlagsStateAndOrder()
        {
            // Two link rows are inserted for record D first, so field 4812 has saved occurrences 1
            // and 2 before occurrences 3 and 4 are added below.
            db.Query($"INSERT INTO tMDAS_Document_Record_Link (ID, Occurrence, DocumentID, DocumentType) VALUES ('{Ids.D}', 1, '{Guid.NewGuid()}', 22), ('{Ids.D}', 2, '{Guid.NewGuid()}', 21)");
            var host = db.Open();
            host.Load(Ids.D);

            // The three-argument form sets free text. The row then holds the new text,
            // FieldChanged "1", and the loaded value in Original.
            host.Data.ChangeFieldValue("4806", "1", "Signed consent");
            var note = host.Data.FindRow("4806", "1");
            Assert.Equal("Signed consent", note["Data entered"]);
            Assert.Equal("1", note["FieldChanged"].ToString());
            Assert.Equal("Consent", note["Original"]);

            // The four-argument form sets the raw key and the display text together.
            host.Data.ChangeFieldValue("4807", "1", "7102", "RAD ~ Radiology");
            Assert.Equal("7102", host.Data.FindFieldRAWData("4807", "1"));
            Assert.Equal("RAD ~ Radiology", Shown(host, "4807"));

            host.Data.ChangeFieldState("4801", "1", true);
            Assert.True(host.Data.FindFieldVisible("4801", "1"));
            // Disabling a field stores FieldEnabled as "2".
            host.Data.ChangeFieldEnabled("4806", "1", false);
            Assert.Equal("2", host.Data.FindRow("4806", "1")["FieldEnabled"].ToString());

            // FindNextRow follows display order: 4801 comes after 4800, and 4800 comes after 4820.
            Assert.Equal("4801", host.Data.FindNextRow("4800", "1")["FieldID"].ToString());
            Assert.Equal("4800", host.Data.FindNextRow("4820", "1")["FieldID"].ToString());
            Assert.Contains("Chart", host.Data.FieldList().Cast<DataRowView>().Select(r => r["Header_User"].ToString()));

            // Occurrences added since loading are deleted with the saved ones.
            host.Data.ChangeFieldValue("4812", "3", Guid.NewGuid().ToString());
            host.Data.ChangeFieldValue("4812", "4", Guid.NewGuid().ToString());
            // The count of zero after saving covers the two link rows inserted at the start as
            // well as the two added in memory.
            host.Data.DeleteTableReference("4812");
            host.Data.SaveCurrentRecord();
            Assert.Equal(0, Convert.ToInt32(db.Scalar($"select count(*) from tMDAS_Document_Record_Link where ID = '{Ids.D}'")));
        }

        [Fact]
        public void LookupsSetOneMatchListSeveralAndFindNone()
        {
            var host = db.Open();
            host.Load(Ids.D);

            // SearchLookups returns the number of matches. With exactly one match it sets both the
            // display and the raw value. With several it leaves the rows in LookUpResults, and
            // with none it returns 0.
            Assert.Equal(1, host.Data.SearchLookups("4807", "1", "LAB"));
            Assert.Equal("LAB ~ Laboratory", Shown(host, "4807"));
            Assert.Equal("7101", host.Data.FindFieldRAWData("4807", "1"));
            Assert.Equal(2, host.Data.SearchLookups("4807", "1", "RAD"));
            Assert.Equal(new[] { "RAD", "RADX" }, host.Data.LookUpResults.Cast<DataRowView>().Select(r => r["DisplayCode"].ToString()));
            // A search can also match the name: "Consent" finds the single code CONS.
            Assert.Equal(1, host.Data.SearchLookups("4807", "1", "Consent"));
            Assert.Equal("CONS ~ Consent", Shown(host, "4807"));
            Assert.Equal(0, host.Data.SearchLookups("4807", "1", "ZZZ"));

            // Visit searches go by chart code: C200 gives one match with raw 1003, and C100 gives
            // two.
            Assert.Equal(1, host.Data.SearchLookups("4800", "1", "C200"));
            Assert.Equal("1003", host.Data.FindFieldRAWData("4800", "1"));
            Assert.Equal(2, host.Data.SearchLookups("4800", "1", "C100"));
            Assert.Equal(0, host.Data.SearchLookups("4800", "1", "Nobody"));

            // SetLookups sets a field straight from a raw key, without searching; key 2 shows the
            // clerk user.
            host.Data.SetLookups("4821", "1", "2");
            Assert.Equal("CLK ~ Clerk User", Shown(host, "4821"));
        }

        [Fact]
        public void SavingWritesTheRecordAuditLayersHistoryAndLinksTheScanGroup()
        {
            var host = db.Open();
            host.Load(Ids.C);
            // Record C starts with a scanning note and no visit.
            Assert.Equal("Unknown patient scan", Shown(host, "4818"));

            host.Data.SearchLookups("4800", "1", "C300");
            host.Data.ChangeFieldValue("4806", "1", "Linked scan");
            // Sets the note of layer 1, which is saved to tMDAS_LayerInfo together with the
            // record.
            host.Data.ChangeLayerInformation("", "1", "first layer");
            Assert.Equal("", host.Process.CanSaveOccur());
            host.Data.SaveCurrentRecord();

            // After the save, records C and E both carry UniversalID 1004, and no orphan row is
            // left for the shared scan group.
            Assert.Equal(1004L, Convert.ToInt64(db.Scalar($"select UniversalID from tMDAS_Record where ID = '{Ids.C}'")));
            Assert.Equal("Linked scan", db.Scalar($"select DocumentNote from tMDAS_Record where ID = '{Ids.C}'"));
            Assert.Equal(1004L, Convert.ToInt64(db.Scalar($"select UniversalID from tMDAS_Record where ID = '{Ids.E}'")));
            Assert.Equal(0, Convert.ToInt32(db.Scalar($"select count(*) from tMDAS_Document_OrphenInfo where ScanGroup = '{Ids.ScanGroup}'")));
            // Ordered by FieldID, the rows are visit, note and scanning note. The scanning note
            // row holds the loaded note as OldValue, because choosing a visit emptied that note.
            var audit = db.Query($"select FieldID, OldValue, NewValue, UserID from tMDAS_Audit where RecordID = '{Ids.C}' order by FieldID");
            Assert.Equal(new[] { "4800", "4806", "4818" }, audit.Rows.Cast<DataRow>().Select(r => r["FieldID"].ToString()));
            Assert.Equal("Linked scan", audit.Rows[1]["NewValue"]);
            Assert.Equal("Unknown patient scan", audit.Rows[2]["OldValue"]);
            Assert.Equal("first layer", db.Scalar($"select LayerNote from tMDAS_LayerInfo where RecordID = '{Ids.C}' and LayerNumber = 1"));
            Assert.Equal(1, Convert.ToInt32(db.Scalar($"select count(*) from tMDAS_UpdateHistory where ID = '{Ids.C}' and UpdateType = 4")));

            // A second save writes no audit rows for unchanged fields.
            host.Data.SaveCurrentRecord();
            // The count stays at three, the rows from the first save.
            Assert.Equal(3, Convert.ToInt32(db.Scalar($"select count(*) from tMDAS_Audit where RecordID = '{Ids.C}'")));
        }

        [Fact]
        public void AuditTrailAndUpdateHistoryAreListed()
        {
            var host = db.Open();
            host.Load(Ids.A);
            // The first row of the admin's audit trail is the note field's entry, with the user's
            // name and the new value.
            var audit = host.Data.LoadAuditTrail();
            var first = audit[0];
            Assert.Equal("Note", first["FieldName"]);
            Assert.Equal("Admin User", first["UpdatingUser"]);
            Assert.Equal("Admission form", first["NewValue"]);
            // The clerk works with role 1's layout and sees the same rows and field names.
            var clerk = db.Open("clerk");
            clerk.Load(Ids.A);
            Assert.Equal(audit.Cast<DataRowView>().Select(r => r["FieldName"]), clerk.Data.LoadAuditTrail().Cast<DataRowView>().Select(r => r["FieldName"]));

            // UpdateRecordHistory adds a row of the given type, with an optional note. LoadHistory
            // lists the rows newest first, so the "Document scanned" row from loading comes last.
            host.Data.UpdateRecordHistory(M20GlobalVaribles.g_RecordUpdateType.DocumentPrinted);
            host.Data.UpdateRecordHistory(M20GlobalVaribles.g_RecordUpdateType.LinkDocument, "moved from C200");
            var history = host.Data.LoadHistory().Cast<DataRowView>().ToList();
            Assert.Contains(history, r => r["Action"].ToString() == "Document linked" && r["UpdateNote"].ToString() == "moved from C200" && r["User"].ToString() == "Admin User");
            Assert.Contains(history, r => r["Action"].ToString() == "Document printed");
            Assert.Equal("Document scanned", history.Last()["Action"]);
            Assert.True((DateTime)history.First()["Date"] >= (DateTime)history.Last()["Date"]);
        }
    }
}
