/*
 * A WinForms window that sends the session's WinRecs file to the CodeFinder library and writes the
 * reply to the session's ThreeM file. When the form is shown, it either loads the library and
 * sends the packet, or in debug mode puts the file text in an editable box so it can be written by
 * hand. The reply comes back as a custom window message. WndProc handles it by reading the packet,
 * rebuilding its lines with CRLF, and checking it for an error, after which the form closes.
 * Closing disposes the library outside debug mode. Each status method first hides the shared
 * status controls, then shows its own set.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace LORLANIX.Bridge3M
{
    public partial class fBridge : Form
    {

        #region Attribute

        /// <summary>
        /// The message number WndProc treats as the reply callback instead of passing it to the
        /// base form.
        /// </summary>
        private const int UMSG_CALLBACK = CodeFinder.CustomWindowMessage;

        /// <summary>
        /// Null until Initialize3M runs, and it stays null in debug mode, which is why Finalize3M
        /// disposes it through a null-conditional call.
        /// </summary>
        private CodeFinder CodeFinder;

        private Session Session { get; set; }

        #endregion
        
        #region Constructor

        public fBridge(Session session)
        {
            InitializeComponent();
            Session = session;

            Load += FBridge_Load;
            Shown += FBridge_Shown;
            this.FormClosing += FBridge_FormClosing;

            // The designer leaves pbRelease visible, so it is hidden here explicitly.
            pbRelease.Visible = false;
            btnRelease.Visible = false;
            btnRelease.Click += BtnRelease_Click;
            btnSendWR.Click += BtnSendWR_Click;

            string bitness = Helper.Is64BitProcess() ? "64 bit" : "32 bit";
            this.Text = $"LORLANIX 3-M Bridge ({bitness})";
        }

        #endregion


        #region Events

        /// <summary>
        /// Clears any leftover authentication folder and shows the wait status before the form
        /// first appears.
        /// </summary>
        private void FBridge_Load(object sender, EventArgs e)
        {
            RemoveAuthTagFile();
            ShowWaitStatus();
        }

        private void FBridge_Shown(object sender, EventArgs e)
        {
            if (Session.DEBUG_MODE)
            {
                InitializeDebugMode();
            }
            else
            {
                Initialize3M();
            }
        }

        /// <summary>
        /// Also reached through the Close in FinishedSession, so the library is disposed after
        /// every reply or early finish. Debug mode never creates it.
        /// </summary>
        private void FBridge_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (Session.DEBUG_MODE)
            {
                return;
            }

            Shutdown3M();
        }   

        /// <summary>
        /// In debug mode, the possibly edited box text is written to the ThreeM file in place of a
        /// library reply.
        /// </summary>
        private void BtnSendWR_Click(object sender, EventArgs e)
        {
            if (Session.DEBUG_MODE)
            {
                WriteThreeMFile(rtxtDebug.Text);
            }

            Close();
        }

        private void BtnRelease_Click(object sender, EventArgs e)
        {
            Shutdown3M();
        }

        #endregion



        #region Methods

        private void Initialize3M()
        {
            try
            {
                // The library is loaded before InitInstance receives this form's window handle,
                // the window whose WndProc watches for UMSG_CALLBACK.
                CodeFinder = CodeFinder.Initialize();
                CodeFinder.LoadLibrary();
                CodeFinder.InitInstance(Handle.ToInt32());

                Application.DoEvents();

                SendMessage(ReadWinRecsFile());
            }
            catch (Exception x)
            {
                // Any failure, including the missing-file exception from ReadWinRecsFile, ends up
                // here and leaves the form open on the error status.
                Log.Exception("Unable to locate 3M CodeFind.", x);
                ShowErrorStatus();
            }
        }

        private void SendMessage(string message)
        {
            // A handle below 1 means there is no usable library instance, so the session ends at
            // once and nothing is sent.
            if (CodeFinder.Handle < 1)
            {
                FinishedSession();
                return;
            }

            // An empty message skips the write but still shows the wait status.
            if (message.Length > 0)
            {
                CodeFinder.WritePacket(message);
            }

            ShowWaitStatus();
        }

        public void Shutdown3M()
        {
            Finalize3M();
        }

        private void Finalize3M()
        {
            try
            {
                // Exceptions from Dispose are swallowed so that closing the form cannot fail here.
                CodeFinder?.Dispose();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs on the callback, and always ends the session whatever the reply held.
        /// </summary>
        private void ReceiveMessage()
        {
            int msgEnd = 1;
            int beginMsg = 0;

            string output;
            string reply = CodeFinder.ReadPacket();
            if (reply.Length > 0)
            {
                output = "";
                do
                {
                    // Each pass appends the span from beginMsg up to msgEnd plus CRLF, then
                    // restarts one past msgEnd. A non-positive result ends the loop, so text after
                    // the last match is not appended.
                    msgEnd = reply.InStr(beginMsg, '\n');
                    if (msgEnd > 0)
                    {
                        output += reply.Mid(beginMsg, msgEnd - beginMsg) + "\r\n";
                        beginMsg = msgEnd + 1;
                    }
                }
                while (msgEnd > 0);

                if (!CheckError(output))
                {
                    WriteThreeMFile(output);
                }
            }
            else
            {
                // An empty reply shows a plain message box and still finishes the session.
                MessageBox.Show("Invalid");
            }

            FinishedSession();
        }

        private void FinishedSession()
        {
            ShowDoneStatus();
            this.Close();
        }

        /// <summary>
        /// Process CallBack
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            // Only the callback is consumed here; every other message goes to the base form so
            // normal window handling continues.
            if (m.Msg == UMSG_CALLBACK)
            {
                ReceiveMessage();
            }
            else
            {
                base.WndProc(ref m);
            }
        }

        /// <summary>
        /// Deletes the settings file and then the WRBridge folder. Directory.Delete is not
        /// recursive, so a folder still holding other files stays, and that exception is ignored.
        /// </summary>
        private void RemoveAuthTagFile()
        {
            string dir = GetAuthTagFolderName();
            string file = GetAuthTagFileName();

            if (dir.Length == 0 || file.Length == 0)
            {
                return;
            }

            //---try delete
            try
            {
                if (File.Exists(file))
                {
                    File.Delete(file);
                }

                Directory.Delete(dir);
            }
            catch
            {
            }
        }

        private string GetAuthTagFolderName()
        {
            // Returns an empty string when the folder is absent, which the callers treat as
            // nothing to delete.
            string folderName = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\WRBridge";

            if (!Directory.Exists(folderName))
            {
                return "";
            }

            return folderName;
        }

        private string GetAuthTagFileName()
        {
            string folderName = GetAuthTagFolderName();
            if (folderName.Length == 0)
            {
                return "";
            }

            return Directory.Exists(folderName) ? folderName + "\\AuthenticationSetting.txt" : "";
        }

        private string ReadWinRecsFile()
        {
            // The thrown exception is caught by both Initialize3M and InitializeDebugMode, and
            // each shows the error status.
            if (!File.Exists(Session.WinRecsFileName))
            {
                throw new Exception("No File Found");
            }

            string strAll;
            using (var objFile = new StreamReader(Session.WinRecsFileName, Encoding.UTF8))
            {
                strAll = objFile.ReadToEnd();
            }

            // An AUTH line and a newline are put ahead of the file content, so the packet's first
            // line never comes from the file.
            strAll = "AUTH:YOUR_AUTH_KEY" + '\n' + strAll;

            return strAll;
        }

        private bool CheckError(string content)
        {
            // Only a reply starting with "ERR:0" counts as success. A shorter reply, or one such
            // as "ERR:12", shows fError modally and returns true, so nothing is written.
            if (content.Length >= 5 && content.Substring(0, 5) == "ERR:0")
            {
                return false;
            }

            using (var dlg = new fError(content))
            {
                dlg.ShowDialog(this);
            }

            return true;
        }

        private void WriteThreeMFile(string content)
        {
            // Passing false for append truncates any previous ThreeM file, so only this content
            // remains.
            using (var objFile = new StreamWriter(Session.ThreeMFileName, false))
            {
                objFile.Write(content);
                objFile.Flush();
                objFile.Close();
            }
        }

        #endregion
        
        #region Status

        /// <summary>
        /// Every Show method calls this first, so the controls of the previous status are cleared
        /// before the new set appears.
        /// </summary>
        private void HideAllStatus()
        {
            picWait.Visible = false;
            picDone.Visible = false;
            picError.Visible = false;
            picDebug.Visible = false;
            
            lblCodeFinderWait.Visible = false;
            lblCodeFinderDone.Visible = false;
            lblCodeFinderError.Visible = false;
            lblCodeFinderDebug.Visible = false;

            lblSwitchWait.Visible = false;
            lblSwitchDone.Visible = false;

            lblRelease.Visible = false;

            rtxtDebug.Visible = false;
            btnSendWR.Visible = false;
        }

        private void ShowWaitStatus()
        {
            HideAllStatus();

            picWait.Visible = true;
            lblCodeFinderWait.Visible = true;
            lblSwitchWait.Visible = true;
        }

        private void ShowDoneStatus()
        {
            HideAllStatus();

            picDone.Visible = true;
            lblCodeFinderDone.Visible = true;
            lblSwitchDone.Visible = true;
        }

        private void ShowReleaseStatus()
        {
            HideAllStatus();

            picDone.Visible = true;
            lblRelease.Visible = true;
            lblSwitchDone.Visible = true;
        }

        private void ShowErrorStatus()
        {
            HideAllStatus();

            picError.Visible = true;
            lblCodeFinderError.Visible = true;
        }

        private void ShowDebugStatus()
        {
            HideAllStatus();

            picDebug.Visible = true;
            lblCodeFinderDebug.Visible = true;
            rtxtDebug.Visible = true;
            btnSendWR.Visible = true;
        }

        private void InitializeDebugMode()
        {
            // The taller window reveals the debug box and the send button, which are laid out
            // below the normal client area.
            this.Height = 520;
            ShowDebugStatus();
            try
            {
                rtxtDebug.Text = ReadWinRecsFile();
            }
            catch
            {
                // The error status hides the debug box and the send button.
                ShowErrorStatus();
            }
        }

        #endregion



    }
}
