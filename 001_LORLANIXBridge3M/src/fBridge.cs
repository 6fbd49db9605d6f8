/*
 * Runs one request-and-reply exchange with a native library, using a window message as the reply
 * signal. On load it deletes an auth tag file. In debug mode it then shows the input file for hand
 * editing. Otherwise it loads the library from a registry path, registers this window's handle
 * with CustomWindowMessage, and writes the input file as a packet. When the library posts that
 * message back, WndProc reads the reply: anything not starting with "ERR:0" goes to fError, and a
 * reply that does is written to ThreeMFileName. FinishedSession closes the form unless BridgeType
 * is Running, and closing releases the instance and frees the library.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.IO;

namespace LORLANIX.Bridge3M
{
    public partial class fBridge : Form
    {
        /// <summary>
        /// This is WM_USER (1024) plus one, a value in the range Windows leaves for a window's
        /// private messages. It is given to nInitInstance as the message to post back, and WndProc
        /// matches on it.
        /// </summary>
        public const int CustomWindowMessage = 1025;

        public fBridge(cSession session)
        { 
            InitializeComponent();
            Session = session;

            // Load is used rather than the constructor because Initialize3M needs this.Handle, and
            // the window exists by the time Load fires.
            this.Load += new EventHandler(fBridge_Load);
            this.FormClosed += fBridge_FormClosed;
            this.btnSendWR.Click += new EventHandler(btnSendWR_Click);
        }

        [DllImport("KERNEL32.DLL", EntryPoint = "LoadLibrary")]
        public static extern int LoadLibrary(String lpLibFileName);
        /// <summary>
        /// Stays 0 until nInitInstance succeeds. SendMessage treats any value below 1 as "no
        /// instance" and ends the session at once.
        /// </summary>
        public int CodeFinderInstance;
        public int DLLInstance;
        [DllImport("KERNEL32.DLL", EntryPoint = "FreeLibrary")]
        public static extern int FreeLibrary(int hLibModule);
        [DllImport("cfint32.dll", EntryPoint = "nInitInstance")]
        public static extern int nInitInstance(int WindowHandle, int EventMessage);
        [DllImport("cfint32.dll", EntryPoint = "nWritePacket", CharSet=CharSet.Ansi)]
        public static extern int nWritePacket(String InPacket, int Instance);
        [DllImport("cfint32.dll", EntryPoint = "sReadPacket", CharSet = CharSet.Ansi)]
        public static extern IntPtr sReadPacket(int Instance);
        [DllImport("cfint32.dll", EntryPoint = "nReleaseInstance")]
        public static extern int nReleaseInstance(int Instance);

        /// <summary>
        /// The file is deleted before the folder because Directory.Delete without the recursive
        /// flag fails on a non-empty folder. If other files remain there, the exception is
        /// swallowed and the folder stays.
        /// </summary>
        private void RemoveAuthTagFile()
        {
            string folderName = GetAuthTagFolderName();
            string fileName = GetAuthTagFileName();

            if(folderName.Length == 0 || fileName.Length == 0)
            {
                return;
            }

            try
            {
                if(File.Exists(fileName))
                {
                    File.Delete(fileName);
                }

                Directory.Delete(folderName);
            }
            catch
            {
                //No Need to Handle FolderName, FileName wrong..
            }
        }

        /// <summary>
        /// Returns "" when the folder is absent, and both callers treat "" as "nothing to do".
        /// </summary>
        private string GetAuthTagFolderName()
        {
            string folderName = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\WRBridge";

            if(Directory.Exists(folderName) == false)
            {
                return "";
            }

            return folderName;
        }

        private string GetAuthTagFileName()
        {
            string folderName = GetAuthTagFolderName();

            if(folderName.Length == 0 || Directory.Exists(folderName) == false)
            {
                return "";
            }

            return folderName + "\\AuthenticationSetting.txt"; 
        }

        private cSession Session { get; set; }

        /// <summary>
        /// Throws when the file is missing. Initialize3M and InitializeDebugMode catch this and
        /// show the error status. The content is returned with one header line joined to it by a
        /// line feed.
        /// </summary>
        private string ReadWinRecsFile()
        {
            if (File.Exists(Session.WinRecsFileName) == false)
            {
                throw new Exception("No File Found");
            }

            string retVal = "";
            using(StreamReader reader = new StreamReader(Session.WinRecsFileName, Encoding.UTF8))
            {
                retVal = reader.ReadToEnd();
            }

            retVal = "AUTH:YOUR_AUTH_KEY" + '\n' + retVal;
            return retVal;
        }

        /// <summary>
        /// Returns false only when the reply starts with "ERR:0", so "ERR:05" also counts as
        /// success. Any other reply, including one shorter than five characters, is shown modally
        /// in fError and returns true.
        /// </summary>
        private bool CheckError(string content)
        {
            if(content.Length >= 5 && content.Substring(0,5) == "ERR:0")
            {
                return false;
            }

            using (fError errForm = new fError(content))
            {
                errForm.ShowDialog(this);
            }

            return true;
        }

        /// <summary>
        /// The false argument makes the writer overwrite ThreeMFileName rather than append to it.
        /// </summary>
        private void WriteThreeMFile(string content)
        {
            using(StreamWriter sw = new StreamWriter(Session.ThreeMFileName, false))
            {
                sw.Write(content);

                sw.Flush();
                sw.Close();
            }
        }

        /// <summary>
        /// A missing registry key makes GetValue fail on a null key. That failure, or a failed
        /// library load or file read, lands in the catch, and the form then stays open showing the
        /// error status.
        /// </summary>
        private void Initialize3M()
        {
            try
            {
                string dllPath;
                using (RegistryKey interfaceKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\3M\HIS\Interface", false))
                {
                    dllPath = interfaceKey.GetValue("Cfint32DllPath").ToString();
                }

                // The library is loaded from the registry path before the first call, so the later
                // calls that use its bare name find the module already loaded.
                DLLInstance = LoadLibrary(dllPath);
                // The window handle is passed so the library can post CustomWindowMessage to this
                // form when a reply is ready.
                CodeFinderInstance = nInitInstance(this.Handle.ToInt32(), CustomWindowMessage);
                
                SendMessage(ReadWinRecsFile());
            }
            catch
            {
                ShowErrorStatus();
            }
        }

        /// <summary>
        /// Runs from FormClosed. Any failure is ignored so that closing can finish.
        /// </summary>
        private void Finalize3M()
        {
            try
            {
                nReleaseInstance(CodeFinderInstance);
                FreeLibrary(DLLInstance);
            }
            catch
            {
            }
        }

        /// <summary>
        /// An empty message sends nothing but still shows the wait status. The session then ends
        /// only when the reply message arrives.
        /// </summary>
        private void SendMessage(string message)
        {
            if(CodeFinderInstance < 1)
            {
                FinishedSession();
                return;
            }

            if(message.Length > 0)
            {
                nWritePacket(message, CodeFinderInstance);
            }

            ShowWaitStatus();
        }

        /// <summary>
        /// Converts each line feed to CRLF. For a reply of "A\nB\n": the first pass finds index 1
        /// and appends "A\r\n" with pos set to 2, the second finds index 3 and appends "B\r\n", and
        /// the third finds none and stops.
        /// </summary>
        private void ReceiveMessage()
        {
            int pos;
            int lineFeedPos;
            string retVal = "";

            
            IntPtr strPtr = sReadPacket(CodeFinderInstance);
            string reply = Marshal.PtrToStringAnsi(strPtr);
            if (reply.Length > 0)
            {
                pos = 0;
                do
                {
                    //Find a line feed
                    lineFeedPos = cVBMethods.InStr(pos, reply, '\n');
                    
                    if ( lineFeedPos>0 )
                    {
                        
                        retVal = retVal + cVBMethods.Mid(reply,pos,lineFeedPos - pos) + "\r\n";
                        pos = lineFeedPos + 1;
                    }
                    
                } while (lineFeedPos > 0);

                // Show error message
                if(CheckError(retVal) == false)
                {
                    WriteThreeMFile(retVal);
                }
            }
            else
            {
                // An empty reply still reaches FinishedSession, so the form closes unless
                // BridgeType is Running.
                MessageBox.Show("Invalid");
            }

            FinishedSession();
        }

        protected override void WndProc(ref Message m)
        {
            // The custom message is handled here and is not passed on to base.WndProc.
            if (m.Msg == CustomWindowMessage)
            {
                ReceiveMessage();
            }
            else
            {
                base.WndProc(ref m);
            }
        }

        /// <summary>
        /// With Running the form stays open for another exchange. With Close, this.Close raises
        /// FormClosed, which calls Finalize3M.
        /// </summary>
        private void FinishedSession()
        {
            ShowDoneStatus();

            if(Session.BridgeType != eBridgeType.Running)
            {
                this.Close();
            }
        }

        #region Forms Functions

        /// <summary>
        /// Each Show method calls this first, so only one status set is visible at a time.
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

        #endregion

        #region Form Events

        /// <summary>
        /// The auth tag file is removed before either path runs, whether debug or normal.
        /// </summary>
        private void fBridge_Load(object sender, EventArgs e)
        {
            RemoveAuthTagFile();

            if(Session.DEBUG_MODE)
            {
                InitializeDebugMode();
            }
            else
            {
                Initialize3M();
            }
        }

        /// <summary>
        /// In debug mode nothing was loaded, so no release is attempted.
        /// </summary>
        private void fBridge_FormClosed(object sender, FormClosedEventArgs e)
        {
            if(Session.DEBUG_MODE == false)
            {
                Finalize3M();
            }
        }

        /// <summary>
        /// The button is visible only in the debug status. It writes the edited text as the output
        /// file and then closes.
        /// </summary>
        private void btnSendWR_Click(object sender, EventArgs e)
        {
            if(Session.DEBUG_MODE)
            {
                WriteThreeMFile(rtxtDebug.Text);
            }

            this.Close();
        }

        #endregion

        #region Debug Mode

        private void InitializeDebugMode()
        {
            // This enlarges the form from its 120-pixel client height so that rtxtDebug (top 88,
            // height 368) and the button at 462 fit.
            this.Height = 520;

            // The debug status is shown before the read, so a failed read replaces it with the
            // error status.
            ShowDebugStatus();

            try
            {
                rtxtDebug.Text = ReadWinRecsFile();
            }
            catch
            {
                ShowErrorStatus();
            }
        }

        #endregion 
    }
}
