/*
 * Drives the processing side of a host opened on the shared test database through barcode reading,
 * field rules, layers, attached files and web pages, printing and JPEG export. Test images are
 * built in memory. Page draws Code 128 barcodes onto a white bitmap, and Blank gives an empty
 * white page. Image turns either one into a library image through a PNG stream. Each test opens a
 * host with db.Open, optionally as a named user, and loads a record with host.Load. It then calls
 * host.Process and checks the results through host.Data or direct queries on db. Some tests update
 * rows of the fixture database before opening the host, so the field rules they check start from
 * that changed data.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using LORLANIX.MDAS.Global;
using PegasusImaging.WinForms.ImagXpress8;
using PegasusImaging.WinForms.NotateXpress8;
using PegasusImaging.WinForms.SSXBarcode4;
using Xunit;
using static LORLANIX.MDAS.Global.M20GlobalVaribles;

namespace LORLANIX.MDAS.Tests
{
    /// <summary>MDASProcess: barcodes, field rules, layers, attached files, printing and export.</summary>
    [Collection("MDAS")]
    public class ProcessTests : IClassFixture<MdasDatabase>
    {
        /// <summary>
        /// Fixture database shared by every test in the class, handed in by xUnit through
        /// IClassFixture.
        /// </summary>
        readonly MdasDatabase db;
        public ProcessTests(MdasDatabase db) { this.db = db; }

        /// <summary>
        /// Converts a GDI+ bitmap into a library image by saving it as PNG into memory and reading
        /// it back.
        /// </summary>
        static ImageX Image(Bitmap bitmap)
        {
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                // Save leaves the stream positioned at its end, so it is rewound before FromStream
                // reads from the current position.
                stream.Position = 0;
                return ImageX.FromStream(stream);
            }
        }

        /// <summary>A white page with the given barcodes (Code 128) one under the other.</summary>
        static ImageX Page(params string[] barcodes)
        {
            // The height grows by 160 pixels per barcode. For two barcodes the page is 600 by 520,
            // and barcode i is drawn at y = 100 + 160 * i, so at 100 and 260. Each barcode is 100
            // pixels tall, which leaves a 60-pixel gap between codes and space below the last one.
            var page = new Bitmap(600, 200 + 160 * barcodes.Length);
            using (var g = Graphics.FromImage(page))
            {
                g.Clear(Color.White);
                // Every code is rendered 400 by 100 with a 10-pixel margin and drawn at x = 100,
                // so it fits inside the 600-pixel width.
                var writer = new ZXing.BarcodeWriter { Format = ZXing.BarcodeFormat.CODE_128, Options = new ZXing.Common.EncodingOptions { Width = 400, Height = 100, Margin = 10 } };
                for (int i = 0; i < barcodes.Length; i++)
                    using (var code = writer.Write(barcodes[i])) g.DrawImage(code, 100, 100 + 160 * i);
            }
            return Image(page);
        }

        /// <summary>
        /// A plain white page, 400 by 300 unless sized otherwise, for calls that need an image
        /// carrying no barcode.
        /// </summary>
        static ImageX Blank(int width = 400, int height = 300)
        {
            var bitmap = new Bitmap(width, height);
            using (var g = Graphics.FromImage(bitmap)) g.Clear(Color.White);
            return Image(bitmap);
        }

        /// <summary>
        /// BarCodeExtract takes the image's DIB handle as an int together with a barcode reader. A
        /// visit code and a group code on one page set CurrentVisit, and the group carries into the
        /// next record added.
        /// </summary>
        [Fact]
        public void BarcodesOfAPageFindTheVisitFlagDeleteAndAskForANoteWhenNone()
        {
            var host = db.Open();
            // The raw visit value 1003 is the same one RecordTests gets from a lookup of C200.
            host.Process.BarCodeExtract(Page("CN-C200", "GRP-LAB").DibHandle.ToInt32(), new SSXBarcode());
            Assert.Equal("1003", host.Data.CurrentVisit);
            Assert.False(host.Process.DeletePage);
            host.Load(Ids.D);
            host.Data.AddNewRecord();
            Assert.Equal("LAB ~ Laboratory", host.Data.FindFieldDataEntered("4807", "1"));

            // A DELETE code marks the page for deletion even though a visit code follows it on the
            // same page.
            host.Process.BarCodeExtract(Page("DELETE", "CN-C200").DibHandle.ToInt32(), new SSXBarcode());
            Assert.True(host.Process.DeletePage);

            // With CurrentVisit set to an empty string and a page holding no barcode, the process
            // asks for a note through InputDlg. Dialogs.Answer types the note and clicks OK when
            // that dialog appears.
            host.Data.CurrentVisit = "";
            using (Dialogs.Answer<InputDlg>(dialog =>
            {
                Dialogs.Find<TextBox>(dialog, "txtInput").Text = "No barcode page";
                Dialogs.Find<Button>(dialog, "btnOK").PerformClick();
            }))
                host.Process.BarCodeExtract(Blank().DibHandle.ToInt32(), new SSXBarcode());
            Assert.False(host.Process.DeletePage);
            Assert.Equal("No barcode page", host.Data.MDASScanNote);
            // The page then starts a scan group, which must parse as a GUID.
            Assert.True(Guid.TryParse(host.Data.MDASScanGroup, out _));
        }

        [Fact]
        public void FieldRulesFollowVisitScanNoteAttachmentsAndLocks()
        {
            // Record A's first link gets document type 20 before the host opens, because the
            // visibility of 4819, 4814, 4801 and 4821 checked next depends on that type.
            db.Query($"UPDATE tMDAS_Document_Record_Link SET DocumentType = 20 WHERE ID = '{Ids.A}' AND Occurrence = 1");
            // Opened as admin because LockRecord below writes this user into the lock fields,
            // while the clerk opened later may not save a locked record.
            var host = db.Open("admin");
            host.Load(Ids.A);
            Assert.True(host.Data.FindFieldVisible("4819", "1") && host.Data.FindFieldVisible("4814", "1"));
            Assert.False(host.Data.FindFieldVisible("4801", "1") || host.Data.FindFieldVisible("4821", "1"));

            // Emptying the visit shows the identifying fields and the scanning note, with a new scan group.
            host.Data.ChangeFieldValue("4800", "1", "0", "");
            // The field id is passed as the assertion message, so a failure names the field that
            // stayed hidden.
            foreach (var field in new[] { "202", "4801", "4802", "4803", "4804", "4805", "4815", "4816", "4818" })
                Assert.True(host.Data.FindFieldVisible(field, "1"), field);
            // Field 4817 receives a newly made scan group that parses as a GUID.
            Assert.True(Guid.TryParse(host.Data.FindFieldDataEntered("4817", "1"), out _));
            // With visit and note both empty, CanSaveOccur returns the T_BOTH_BLANK resource text.
            // Once the scanning note 4818 has text, it returns an empty string.
            Assert.Equal(host.Data.GetResourceString(T_BOTH_BLANK), host.Process.CanSaveOccur());
            host.Data.ChangeFieldValue("4818", "1", "Loose page");
            Assert.Equal("", host.Process.CanSaveOccur());

            // Choosing a visit hides them again and empties the note.
            host.Data.SearchLookups("4800", "1", "C200");
            Assert.False(host.Data.FindFieldVisible("4801", "1") || host.Data.FindFieldVisible("4818", "1"));
            Assert.Equal("", host.Data.FindFieldDataEntered("4818", "1"));

            // Locking toggles the lock fields; a user without the right cannot save a locked record.
            host.Process.LockRecord();
            Assert.Equal("ADM ~ Admin User", host.Data.FindFieldDataEntered("4821", "1"));
            Assert.Equal(DateTime.Now.Date.ToShortDateString(), host.Data.FindFieldDataEntered("4822", "1"));
            Assert.True(host.Data.FindFieldVisible("4821", "1") && host.Data.FindFieldVisible("4823", "1"));
            // The lock is saved first because the clerk's host reads the record from the database,
            // not from this host's memory.
            host.Data.SaveCurrentRecord();
            var clerk = db.Open("clerk");
            clerk.Load(Ids.A);
            Assert.True(clerk.Data.FindFieldVisible("4822", "1"));
            // For the clerk the lock date shows, and CanSaveOccur refuses with the T_NO_LOCK text.
            Assert.Equal(clerk.Data.GetResourceString(T_NO_LOCK), clerk.Process.CanSaveOccur());
            host.Process.LockRecord();
            Assert.Equal("", host.Data.FindFieldDataEntered("4821", "1"));
            Assert.False(host.Data.FindFieldVisible("4821", "1") || host.Data.FindFieldVisible("4822", "1"));

            // Outside documents show the attachment name only.
            db.Query($"UPDATE tMDAS_Document_Record_Link SET DocumentType = 23 WHERE ID = '{Ids.A}' AND Occurrence = 1");
            // The record is loaded again so the changed document type takes effect on the field
            // rules.
            host.Load(Ids.A);
            Assert.True(host.Data.FindFieldVisible("4819", "1"));
            Assert.False(host.Data.FindFieldVisible("4814", "1"));
        }

        [Fact]
        public void GroupFillsAnEmptyPrivacyField()
        {
            var host = db.Open();
            host.Load(Ids.D);
            host.Data.AddNewRecord();
            Assert.Equal("", host.Data.FindFieldDataEntered("4820", "1"));
            // On a new record the privacy field starts empty. Choosing group 7102 fills both its
            // display text and its raw value 200407.
            host.Data.ChangeFieldValue("4807", "1", "7102", "RAD ~ Radiology");
            Assert.Equal("HIGH ~ High", host.Data.FindFieldDataEntered("4820", "1"));
            Assert.Equal("200407", host.Data.FindFieldRAWData("4820", "1"));

            // A privacy level already chosen stays.
            host.Data.ChangeFieldValue("4807", "1", "7104", "CONS ~ Consent");
            Assert.Equal("HIGH ~ High", host.Data.FindFieldDataEntered("4820", "1"));
        }

        [Fact]
        public void LayersAreNumberedRenumberedReadOnlySavedAndReordered()
        {
            var host = db.Open("admin");
            host.Load(Ids.B);
            var image = Blank();
            var process = host.Process;
            // LayerControlIni binds the layer control to the image's DIB handle and comes before
            // any other layer call.
            process.LayerControlIni(image.DibHandle);

            var first = process.CreateNewLayer("Regular");
            var second = process.CreateNewLayer("Regular");
            var third = process.CreateNewLayer("Regular");
            // Regular layers are numbered 1, 2 and 3 in creation order, read back by layer name.
            // Each description starts with the creating user's name.
            Assert.Equal(new[] { "1", "2", "3" }, new[] { first, second, third }.Select(l => host.Data.FindLayerNumber(l.Name)));
            Assert.StartsWith("Created by Admin User - ", third.Description);

            // ChangeCurrentLayerVisibility flips the active layer and returns its new state:
            // hidden (false) on the first call, shown (true) on the second.
            process.ChangeActiveLayerByNumber("2");
            Assert.Equal(second.Name, process.CurrentLayerIdentifier);
            Assert.False(process.ChangeCurrentLayerVisibility());
            Assert.True(process.ChangeCurrentLayerVisibility());
            // Deleting layer 2 renumbers the layer after it, so the third layer goes from 3 to 2
            // and the count drops to 2.
            process.DeleteCurrentLayer();
            Assert.Equal("2", host.Data.FindLayerNumber(third.Name));
            Assert.Equal(2, process.CountOfAllLayers);

            // A privacy layer added after the others takes order 0 and goes first.
            var privacy = process.CreateNewLayer("Privacy");
            Assert.Equal("0", host.Data.FindLayerNumber(privacy.Name));
            Assert.Equal(1, process.CountOfPrivacyLayers);
            // Assert.Same checks that the privacy layer object itself, not just its name, sits at
            // index 0.
            Assert.Same(process.LayerControl.Layers[0], privacy);
            Assert.Equal(new[] { privacy.Name, first.Name, third.Name }, process.LayerControl.Layers.Select(l => l.Name));

            // After the reorder, number 1 is the first regular layer, and the text tool is chosen
            // on it.
            process.ChangeActiveLayerByNumber("1");
            process.SelectLayerTool(g_LayerTools.Text);
            Assert.Equal(AnnotationTool.NX_TOOL_TEXT, process.LayerControl.Layers.Selected().Toolbar.Selected);
            // The watermark becomes the selected layer: its first element carries the two-line
            // text, and the control switches to Content interaction.
            process.CreateWaterMarkLayer(image);
            Assert.Equal("Confidential\n\nCopy", process.LayerControl.Layers.Selected().Elements[0].Text);
            Assert.Equal(AnnotationMode.Content, process.LayerControl.InteractMode);

            // CurrentLayer gives all layers as bytes. The clerk's control loads them with
            // LoadLayer after its own LayerControlIni on the same image.
            byte[] saved = process.CurrentLayer;
            host.Data.SaveCurrentRecord();
            var clerk = db.Open("clerk");
            clerk.Load(Ids.B);
            clerk.Process.LayerControlIni(image.DibHandle);
            clerk.Process.LoadLayer(saved);
            // Layer order and the privacy count survive the round trip through bytes.
            Assert.Equal(new[] { privacy.Name, first.Name, third.Name }, clerk.Process.LayerControl.Layers.Select(l => l.Name));
            Assert.Equal(1, clerk.Process.CountOfPrivacyLayers);
            // For the clerk, both a regular layer and the privacy layer open read-only.
            clerk.Process.ChangeActiveLayer(first.Name);
            Assert.Equal(AnnotationMode.ReadOnly, clerk.Process.LayerControl.InteractMode);
            clerk.Process.ChangeActiveLayer(privacy.Name);
            Assert.Equal(AnnotationMode.ReadOnly, clerk.Process.LayerControl.InteractMode);

            // Reset clears the control to null and sets the privacy count back to 0.
            process.ResetLayerControl();
            Assert.Null(process.LayerControl);
            Assert.Equal(0, process.CountOfPrivacyLayers);
        }

        [Fact]
        public void AttachedFileGivesNameExtensionSizeAndContentAndWebPagesAreChecked()
        {
            var host = db.Open();
            // A unique temp folder keeps parallel or repeated runs from colliding on the file
            // name.
            string folder = Path.Combine(Path.GetTempPath(), "mdas-file-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, "report.pdf");
            File.WriteAllBytes(file, new byte[1536]);

            // Name, extension (without the dot) and size all come from the stored path. The size
            // shows 1536 / 1024 = 1.5 as "1.5 kB", and CurrentFile returns the file's bytes.
            host.Process.CurrentFilePathName = file.Replace('/', '\\');
            Assert.Equal("report.pdf", host.Process.CurrentFileName);
            Assert.Equal("pdf", host.Process.FileExtension);
            Assert.Equal("1.5 kB", host.Process.CurrentFileSize);
            Assert.Equal(1536, host.Process.CurrentFile.Length);
            string local = "http://localhost" + file;
            Assert.True(host.Process.CheckWebPageExists(local));
            Assert.Equal(local, host.Process.CurrentFilePathName);
            Directory.Delete(folder, true);

            // Port 0 asks the system for a free loopback port, which is then read back from
            // LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // The server answers exactly three connections. For each it reads one buffer of the
            // request and writes a fixed 200 reply with body "ok" and Connection: close.
            // IsBackground keeps a blocked Accept from holding the test process open.
            var server = new Thread(() =>
            {
                for (int i = 0; i < 3; i++)
                using (var client = listener.AcceptTcpClient())
                using (var stream = client.GetStream())
                {
                    var buffer = new byte[4096];
                    stream.Read(buffer, 0, buffer.Length);
                    var reply = System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 2\r\nConnection: close\r\n\r\nok");
                    stream.Write(reply, 0, reply.Length);
                }
            }) { IsBackground = true };
            server.Start();
            string page = $"http://127.0.0.1:{port}/chart.html";
            // Checks of several pages on one host each give their connection back.
            for (int i = 0; i < 3; i++)
                Assert.True(host.Process.CheckWebPageExists(page));
            Assert.Equal(page, host.Process.CurrentFilePathName);
            // Waits up to five seconds for the three replies before the listener stops.
            server.Join(5000);
            listener.Stop();

            // After Stop the port refuses connections, so the check returns false. Text that is
            // not an address and an ftp address also return false, and a failed check leaves
            // CurrentFilePathName empty.
            Assert.False(host.Process.CheckWebPageExists($"http://127.0.0.1:{port}/gone.html"));
            Assert.False(host.Process.CheckWebPageExists("not an address"));
            Assert.False(host.Process.CheckWebPageExists("ftp://127.0.0.1/file.txt"));
            Assert.Equal("", host.Process.CurrentFilePathName);
        }

        /// <summary>
        /// Counts differing pixels, sampling every second column and row. An 850 by 1100 page
        /// checks 425 * 550 = 233,750 points. b must be at least as large as a, or GetPixel throws.
        /// </summary>
        static int Changed(Bitmap a, Bitmap b)
        {
            int changed = 0;
            for (int x = 0; x < a.Width; x += 2)
                for (int y = 0; y < a.Height; y += 2)
                    if (a.GetPixel(x, y).ToArgb() != b.GetPixel(x, y).ToArgb()) changed++;
            return changed;
        }

        [Fact]
        public void PrintingAddsWatermarkOrInformationAndRemovesThem()
        {
            var host = db.Open();
            host.Load(Ids.D);
            // An 800 by 1000 blank image shown in a 200 by 250 view.
            using (var view = new ImageXView { Image = Blank(800, 1000), Width = 200, Height = 250 })
            {
                // Renders one printed page into a white 850 by 1100 bitmap, with the margin and
                // page bounds both set to the full page.
                Bitmap Print(bool watermark, bool information)
                {
                    var page = new Bitmap(850, 1100);
                    using (var g = Graphics.FromImage(page))
                    {
                        g.Clear(Color.White);
                        var bounds = new Rectangle(0, 0, 850, 1100);
                        host.Process.PrintImage(view, new PrintPageEventArgs(g, bounds, bounds, new PageSettings()), watermark, information);
                    }
                    return page;
                }

                var plain = Print(false, false);
                var watermarked = Print(true, false);
                // Watermark and information printing leave no layers behind, neither in the
                // control nor in the record's layer set.
                Assert.Equal(0, host.Process.CountOfAllLayers);
                var informed = Print(false, true);
                Assert.Equal(0, host.Process.CountOfAllLayers);
                Assert.Equal(0, host.Data.FindLayerSet().Count);
                // A watermark changes more than 100 sampled pixels against the plain print.
                // Printing the information instead changes more than 20 against the watermarked
                // page.
                Assert.True(Changed(plain, watermarked) > 100);
                Assert.True(Changed(watermarked, informed) > 20);
            }
        }

        [Fact]
        public void ExportWritesTheBrandedJpegAndAHistoryRow()
        {
            var host = db.Open();
            host.Load(Ids.D);
            var image = Blank(600, 600);
            host.Process.LayerControlIni(image.DibHandle);
            host.Process.CreateNewLayer("Regular");
            // A regular layer and a watermark are added, so the export has something drawn on the
            // white page.
            host.Process.CreateWaterMarkLayer(image);
            string file = Path.Combine(Path.GetTempPath(), "mdas-export-" + Guid.NewGuid().ToString("N") + ".jpg");

            host.Process.JPGExport(new Processor { Image = image }, file);

            using (var exported = new Bitmap(file))
            {
                // The file format is checked by comparing the RawFormat GUID with the JPEG one.
                Assert.Equal(ImageFormat.Jpeg.Guid, exported.RawFormat.Guid);
                // Every third pixel in each direction is sampled. More than 50 points with
                // brightness below 0.8 show that drawing reached the exported page.
                int dark = 0;
                for (int x = 0; x < exported.Width; x += 3)
                    for (int y = 0; y < exported.Height; y += 3)
                        if (exported.GetPixel(x, y).GetBrightness() < 0.8) dark++;
                Assert.True(dark > 50);
            }
            // Export records the target path as the note of a type 24 history row.
            Assert.Equal(file, db.Scalar($"select UpdateNote from tMDAS_UpdateHistory where ID = '{Ids.D}' and UpdateType = 24"));
            File.Delete(file);
        }
    }
}
