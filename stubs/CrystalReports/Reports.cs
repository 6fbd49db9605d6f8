// Stand-in for Crystal Reports (CrystalDecisions), a report renderer that cannot be had here.
// A plain stand-in with only what MDAS needs: the connection details (ConnectionInfo), a report
// document that loads a report file, is logged on to a database and selects records by a formula,
// and is shown in a viewer or printed. It renders no report layout: a page names the report, its
// database and its record selection.
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace CrystalDecisions.Shared
{
    public class ConnectionInfo
    {
        public string ServerName { get; set; }
        public string DatabaseName { get; set; }
        public string UserID { get; set; }
        public string Password { get; set; }
    }
}

namespace CrystalDecisions.CrystalReports.Engine
{
    public class ReportDocument : IDisposable
    {
        public string FileName { get; private set; }
        public string ServerName { get; private set; }
        public string DatabaseName { get; private set; }
        public string RecordSelectionFormula { get; set; } = "";
        /// <summary>Pages sent to the printer so far.</summary>
        public int PrintedPages { get; private set; }

        /// <summary>Loads the report file; a missing file throws.</summary>
        public void Load(string fileName)
        {
            File.ReadAllBytes(fileName);
            FileName = fileName;
        }

        public void SetDatabaseLogon(string user, string password, string server, string database)
        {
            ServerName = server;
            DatabaseName = database;
        }

        /// <summary>The text of the report's page.</summary>
        public string[] PageLines => new[]
        {
            Path.GetFileNameWithoutExtension(FileName),
            "Database: " + ServerName + " / " + DatabaseName,
            "Records: " + RecordSelectionFormula,
        };

        internal void DrawPage(Graphics graphics, Rectangle bounds)
        {
            using (var font = new Font(FontFamily.GenericSansSerif, 10))
                graphics.DrawString(string.Join(Environment.NewLine, PageLines), font, Brushes.Black, bounds);
        }

        /// <summary>Renders each copy's page as a printer page would be (no printer is attached here).</summary>
        public void PrintToPrinter(int copies, bool collated, int startPage, int endPage)
        {
            for (int copy = 0; copy < Math.Max(1, copies); copy++)
                using (var page = new Bitmap(850, 1100))
                using (var graphics = Graphics.FromImage(page))
                {
                    graphics.Clear(Color.White);
                    DrawPage(graphics, new Rectangle(100, 100, 650, 900));
                    PrintedPages++;
                }
        }

        public void Dispose() { }
    }
}

namespace CrystalDecisions.Windows.Forms
{
    public class CrystalReportViewer : Control
    {
        CrystalReports.Engine.ReportDocument source;

        public object ReportSource
        {
            get { return source; }
            set { source = value as CrystalReports.Engine.ReportDocument; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.Clear(Color.White);
            source?.DrawPage(e.Graphics, ClientRectangle);
        }
    }
}
