using System;
using System.Linq;
using System.Windows.Forms;

namespace LORLANIX.MDAS.Tests
{
    /// <summary>Answers the windows a job opens (dialogs, message boxes) while the test waits on them.</summary>
    public sealed class Dialogs : IDisposable
    {
        readonly Timer timer = new Timer { Interval = 100 };

        /// <summary>The answer is called for each open window of type T until it closes it.</summary>
        public static Dialogs Answer<T>(Action<T> answer) where T : Form
        {
            var dialogs = new Dialogs();
            dialogs.timer.Tick += (s, e) =>
            {
                foreach (var form in Application.OpenForms.OfType<T>().ToList()) answer(form);
            };
            dialogs.timer.Start();
            return dialogs;
        }

        /// <summary>The control of the given name inside a window.</summary>
        public static T Find<T>(Control parent, string name) where T : Control => (T)parent.Controls.Find(name, true).Single();

        public void Dispose()
        {
            timer.Stop();
            timer.Dispose();
        }
    }
}
