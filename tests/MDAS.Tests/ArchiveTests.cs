/*
 * Runs the data access layer against a database built by the class fixture, covering stored
 * documents, visit and record searches, record locks, sensitivity checks and the fields a barcode
 * scan fills into a new record. Each test opens its own hosts through MdasDatabase.Open, loads
 * records by the fixed ids in Ids, and checks results either through data access methods or by
 * reading tables back with Query and Scalar. One database serves the whole class, so rows written
 * by one test remain for the others.
 */
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LORLANIX.MDAS.Global;
using Xunit;
using static LORLANIX.MDAS.Global.M20GlobalVaribles;

namespace LORLANIX.MDAS.Tests
{
    /// <summary>Documents, searching, locking, sensitivity, and new records from scanned barcodes.</summary>
    [Collection("MDAS")]
    public class ArchiveTests : IClassFixture<MdasDatabase>
    {
        readonly MdasDatabase db;
        public ArchiveTests(MdasDatabase db) { this.db = db; }

        /// <summary>
        /// Encodes an 8x8 bitmap of one colour as PNG, so two colours give two different byte
        /// arrays and a saved image can be told from its replacement.
        /// </summary>
        static byte[] Png(Color color)
        {
            using (var bitmap = new Bitmap(8, 8))
            using (var stream = new MemoryStream())
            {
                using (var g = Graphics.FromImage(bitmap)) g.Clear(color);
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        [Fact]
        public void DocumentsAreSavedReplacedLoadedAndCopied()
        {
            var host = db.Open();
            host.Load(Ids.D);
            byte[] scan = Png(Color.Red), replaced = Png(Color.Blue), layers = new byte[] { 7, 7, 7 };

            // Fields 4812 and 4813 of row 1 take the document id and a value that varies with the
            // document type: 22 for a scan here, 21 for a layer and 20 for an unknown import
            // below.
            string id = host.Data.SaveDocuments(scan, g_RecordUpdateType.DocScan, g_MDASDocumentType.Scanned);
            Assert.Equal(id, host.Data.FindFieldDataEntered("4812", "1"));
            Assert.Equal("22", host.Data.FindFieldDataEntered("4813", "1"));
            // Saving again with DocumentUpdated keeps the same id and replaces the image instead
            // of adding a document.
            Assert.Equal(id, host.Data.SaveDocuments(replaced, g_RecordUpdateType.DocumentUpdated, g_MDASDocumentType.Scanned));
            // A layer is a second document, so it takes row 2 of the same fields.
            string layer = host.Data.SaveDocuments(layers, g_RecordUpdateType.LayerAdded, g_MDASDocumentType.Layer);
            Assert.Equal(layer, host.Data.FindFieldDataEntered("4812", "2"));
            Assert.Equal("21", host.Data.FindFieldDataEntered("4813", "2"));
            // Saves the record before the tables are read back directly.
            host.Data.SaveCurrentRecord();

            Assert.Equal(replaced, (byte[])db.Scalar($"select ImgData from tMDAS_Document where ID = '{id}'"));
            // One history row each of types 1, 3 and 5 is expected after the three saves above.
            Assert.Equal(new[] { "1", "3", "5" }, db.Query($"select UpdateType from tMDAS_UpdateHistory where ID = '{Ids.D}' and UpdateType in (1, 3, 5) and ActionDate > '2025-01-01'")
                .Rows.Cast<DataRow>().Select(r => r[0].ToString()).OrderBy(t => t));
            // Two link rows, the replaced scan and the layer, not three.
            Assert.Equal(2, Convert.ToInt32(db.Scalar($"select count(*) from tMDAS_Document_Record_Link where ID = '{Ids.D}'")));

            // A second host loads the record afresh, so the images below are read through a new
            // load rather than the first host's.
            var reader = db.Open();
            reader.Load(Ids.D);
            Assert.Equal(replaced, reader.Data.LoadImages(g_MDASDocumentType.Scanned.ToString()));
            Assert.Equal(layers, reader.Data.LoadImages(g_MDASDocumentType.Layer.ToString()));
            Assert.Equal(replaced, reader.Data.ReLoadImage(id));
            // The record's thumbnail is the replaced scanned image.
            Assert.Equal(replaced, reader.Data.LoadThumbNailImage(Ids.D));

            string copy = Guid.NewGuid().ToString();
            reader.Data.CurrentRecord = copy;
            // Copying links the existing document to the new record id instead of making a new
            // one, so the single copied link carries the original id and the layer link is not
            // copied.
            reader.Data.CopyDocuments(Ids.D);
            var copied = db.Query($"select DocumentID, DocumentType from tMDAS_Document_Record_Link where ID = '{copy}'");
            Assert.Equal(id, Assert.Single(copied.Rows.Cast<DataRow>())["DocumentID"].ToString());

            var unknown = db.Open();
            unknown.Load(Ids.B);
            unknown.Data.SaveDocuments(layers, g_RecordUpdateType.DocumentImported, g_MDASDocumentType.Unknown);
            Assert.Equal("20", unknown.Data.FindFieldDataEntered("4813", "1"));

            // An image the database does not take reaches the caller, and the record keeps its document.
            var failing = db.Open();
            failing.Load(Ids.A);
            string kept = failing.Data.FindFieldDataEntered("4812", "1");
            // Renaming the table makes the save fail; the finally block renames it back so later
            // tests find the table.
            db.Query("ALTER TABLE tMDAS_Document RENAME TO tMDAS_Document_Away");
            try { Assert.ThrowsAny<Exception>(() => failing.Data.SaveDocuments(scan, g_RecordUpdateType.DocScan, g_MDASDocumentType.Scanned)); }
            finally { db.Query("ALTER TABLE tMDAS_Document_Away RENAME TO tMDAS_Document"); }
            // The failed save leaves field 4812 as it was before.
            Assert.Equal(kept, failing.Data.FindFieldDataEntered("4812", "1"));
        }

        [Fact]
        public void SearchesFindVisitsByFieldAndRecordsByVisit()
        {
            var host = db.Open();
            // SearchDAS returns only visit 1001 for the chart, while the unscanned search returns
            // both 1001 and 1002, sorted here because their order is not fixed.
            Assert.Equal(new[] { "1001" }, host.Data.SearchDAS("C100", g_SearchField.Chart).Cast<DataRowView>().Select(r => r["UniversalID"].ToString()));
            Assert.Equal(new[] { "1001", "1002" }, host.Data.SearchDASUnscanned("C100", g_SearchField.Chart).Cast<DataRowView>().Select(r => r["UniversalID"].ToString()).OrderBy(v => v));
            Assert.Equal("Mary", host.Data.SearchDASUnscanned("Jon", g_SearchField.LastName)[0]["FirstName"]);
            Assert.Equal("Female", host.Data.SearchDASUnscanned("HCN2", g_SearchField.HCN)[0]["Gender"]);
            // The birthdate search takes slashes and the admit date search takes dashes.
            Assert.Equal(2, host.Data.SearchDASUnscanned("1970/02/03", g_SearchField.Brithdate).Count);
            Assert.Equal(1, host.Data.SearchDASUnscanned("2024-04-01", g_SearchField.AdmitDate).Count);

            // SearchWRRecord sets CurrentRecord when it finds the visit's record and returns false
            // for a visit with none.
            Assert.True(host.Data.SearchWRRecord("1003"));
            Assert.Equal(Ids.D, host.Data.CurrentRecord);
            Assert.False(host.Data.SearchWRRecord("1004"));
            host.Data.SearchDAS2("1003");
            Assert.Equal(Ids.D, host.Data.CurrentRecord);
            // A visit that matches nothing moves CurrentRecord to this fixed id rather than
            // leaving it unchanged.
            host.Data.SearchDAS2("9999");
            Assert.Equal("A6402626-9709-4768-B2E8-FA4268B66BC4", host.Data.CurrentRecord);
        }

        [Fact]
        public void RecordsLockForOneUserAndUnlockOnNewRecordAndClose()
        {
            var admin = db.Open("admin");
            var clerk = db.Open("clerk");
            admin.Data.CurrentRecord = Ids.B;
            clerk.Data.CurrentRecord = Ids.B;

            // LockMDASRecord returns false when it takes the lock and true when another user holds
            // it; MDASRecordLocked reports a lock held by someone else, so the holder sees false.
            Assert.False(admin.Data.LockMDASRecord());
            Assert.False(admin.Data.MDASRecordLocked());
            Assert.True(clerk.Data.MDASRecordLocked());
            Assert.True(clerk.Data.LockMDASRecord());

            admin.Load(Ids.D);
            // Loading another record and starting a new one releases the admin's lock on B.
            admin.Data.AddNewRecord();
            Assert.False(clerk.Data.MDASRecordLocked());
        }

        [Fact]
        public void SensitivityOfUserAgainstRecordAndOfGroups()
        {
            var admin = db.Open("admin");
            var clerk = db.Open("clerk");
            // The admin passes the check on record B and the clerk fails it, while the clerk
            // passes on record A.
            Assert.True(admin.Data.CheckUserSensitivityLevel(Ids.B));
            Assert.False(clerk.Data.CheckUserSensitivityLevel(Ids.B));
            Assert.True(clerk.Data.CheckUserSensitivityLevel(Ids.A));
            clerk.Data.CurrentRecord = Ids.B;
            // An empty id checks CurrentRecord, here B, so the clerk fails.
            Assert.False(clerk.Data.CheckUserSensitivityLevel(""));

            Assert.Equal("HIGH", admin.Data.GetGroupSensitivityLevelDisplayCode("7102"));
            // A group with no level and an empty group code both give an empty string.
            Assert.Equal("", admin.Data.GetGroupSensitivityLevelDisplayCode("7103"));
            Assert.Equal("", admin.Data.GetGroupSensitivityLevelDisplayCode(""));
        }

        [Fact]
        public void BarcodesFindTheVisitAndTheNewRecordIsFilled()
        {
            var host = db.Open();
            host.Load(Ids.D);
            // DoingBarcodeScan is set before FindImageVisit; the prefixes on the chart, encounter
            // and group values are stripped, leaving C100, E101 and LAB in the fields below.
            host.Data.DoingBarcodeScan = true;
            host.Data.FindImageVisit("CN-C100", "EN-E101", "GRP-LAB", "DELETE", "", "", "", "", "", "");
            // Chart C100 with encounter E101 matches one visit, so it becomes CurrentVisit and no
            // note is asked for.
            Assert.Equal("1002", host.Data.CurrentVisit);
            Assert.Equal("", host.Data.MDASScanNote);

            host.Data.AddNewRecord();
            // AddNewRecord makes a new record id and fills it from the chosen visit without
            // raising NewRecordLoad.
            Assert.NotEqual(Ids.D, host.Data.CurrentRecord);
            // Field 4800 shows the visit's values joined by " ~ ", while its raw data keeps the
            // visit id.
            Assert.Equal("C100 ~ 2024/03/01 ~ Smith, John ~ Inpatient", host.Data.FindFieldDataEntered("4800", "1"));
            Assert.Equal("1002", host.Data.FindFieldRAWData("4800", "1"));
            Assert.Equal("LAB ~ Laboratory", host.Data.FindFieldDataEntered("4807", "1"));
            Assert.Equal("C100", host.Data.FindFieldRAWData("4801", "1"));
            Assert.Equal("E101", host.Data.FindFieldRAWData("4802", "1"));
            Assert.Equal(0, host.NewRecordLoads);

            // Several visits: a scanning note is asked for and starts a new scan group.
            using (Dialogs.Answer<InputDlg>(dialog =>
            {
                Dialogs.Find<TextBox>(dialog, "txtInput").Text = "Loose pages";
                Dialogs.Find<Button>(dialog, "btnOK").PerformClick();
            }))
                host.Data.FindImageVisit("CN-C100", "", "", "", "", "", "", "", "", "");
            // Chart C100 alone matches two visits, so none is chosen and the dialog's note is kept
            // with a new GUID as the scan group.
            Assert.Equal("", host.Data.CurrentVisit);
            Assert.Equal("Loose pages", host.Data.MDASScanNote);
            string group = host.Data.MDASScanGroup;
            Assert.True(Guid.TryParse(group, out _));
            host.Data.AddNewRecord();
            // The note and the group go into fields 4818 and 4817 of the new record.
            Assert.Equal("Loose pages", host.Data.FindFieldDataEntered("4818", "1"));
            Assert.Equal(group, host.Data.FindFieldDataEntered("4817", "1"));

            // No barcodes at all: the host is told to load a record itself.
            host.Data.MDASScanNote = "";
            host.Data.MDASScanGroup = "";
            host.Data.FindImageVisit("", "", "", "", "", "", "", "", "", "");
            host.Data.AddNewRecord();
            // With no barcodes the new record is not filled from a visit; NewRecordLoad is raised
            // once instead.
            Assert.Equal(1, host.NewRecordLoads);
        }
    }
}
