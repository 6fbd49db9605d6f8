using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace LORLANIX.Tests
{
    /// <summary>
    /// Runs a Bridge window as Program.Main does (Application.Run) and records what it shows.
    /// Mono's WinForms numbers its own mouse-enter message 1025, the number CodeFinder posts, so
    /// the pointer is kept off the window and the display is held open (an X server resets the
    /// pointer when its last client leaves).
    /// </summary>
    public static class BridgeHarness
    {
        [DllImport("libX11")] static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport("libX11")] static extern IntPtr XDefaultRootWindow(IntPtr display);
        [DllImport("libX11")] static extern int XWarpPointer(IntPtr display, IntPtr src, IntPtr dest, int sx, int sy, uint sw, uint sh, int dx, int dy);
        [DllImport("libX11")] static extern int XSync(IntPtr display, bool discard);

        static IntPtr display;

        public static readonly string Work = Path.Combine(Path.GetTempPath(), "bridge-tests-" + Guid.NewGuid().ToString("N"));
        public static string StubFolder => AppDomain.CurrentDomain.BaseDirectory;

        static BridgeHarness()
        {
            Directory.CreateDirectory(Work);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Work, "registry"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Work, "appdata"));
            Directory.CreateDirectory(Path.Combine(Work, "appdata"));
            display = XOpenDisplay(IntPtr.Zero);
            XWarpPointer(display, IntPtr.Zero, XDefaultRootWindow(display), 0, 0, 0, 0, 0, 0);
            XSync(display, false);
        }

        public static void Init() { }

        public static string File(string name, string content = null)
        {
            string path = Path.Combine(Work, name);
            System.IO.File.Delete(path);
            if (content != null) System.IO.File.WriteAllText(path, content);
            return path;
        }

        public class Outcome
        {
            public bool ClosedItself;
            public List<string> ShownAtStart = new List<string>();
            public List<string> ShownAtEnd = new List<string>();
            public List<string> Dialogs = new List<string>();
        }

        /// <summary>
        /// Runs the window until it closes, or for the given time, then closes it. Every other
        /// window that opens (fError, message boxes) is recorded by its texts and closed.
        /// </summary>
        public static Outcome Run(Form form, int seconds = 5)
        {
            var outcome = new Outcome { ClosedItself = true };
            DateTime end = DateTime.Now.AddSeconds(seconds);
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form open in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (open == form) continue;
                    outcome.Dialogs.Add(open.GetType().Name + ": " + string.Join("|", Texts(open)));
                    open.Close();
                }
                if (DateTime.Now > end && outcome.Dialogs.Count == 0)
                {
                    outcome.ClosedItself = false;
                    timer.Stop();
                    form.Close();
                }
            };
            form.Shown += (s, e) => outcome.ShownAtStart = Texts(form).ToList();
            form.FormClosing += (s, e) => outcome.ShownAtEnd = Texts(form).ToList();
            timer.Start();
            Application.Run(form);
            timer.Dispose();
            return outcome;
        }

        /// <summary>The visible texts of a window: its visible controls' texts, and a message box's message.</summary>
        static IEnumerable<string> Texts(Control control)
        {
            var field = control.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            if (field != null) yield return (string)field.GetValue(control);
            foreach (Control child in control.Controls)
            {
                if (!child.Visible) continue;
                if (!string.IsNullOrEmpty(child.Text)) yield return child.Text;
                foreach (string text in Texts(child)) yield return text;
            }
        }
    }
}
