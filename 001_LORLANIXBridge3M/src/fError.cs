/*
 * A modal dialog that shows the text passed to its constructor. The text is kept in ErrorMessage
 * and copied into rtxtError on Load, and the OK click closes the dialog.
 */
using System;
using System.Windows.Forms;

namespace LORLANIX.Bridge3M
{
    public partial class fError : Form
    {
        public fError(string error)
        { 
            InitializeComponent();
            ErrorMessage = error;

            this.Load += new EventHandler(fError_Load);
            this.btnOK.Click += new EventHandler(btnOK_Click);
        }

        private string ErrorMessage { get; set; }

        private void fError_Load(object sender, EventArgs e)
        {
            this.rtxtError.Text = ErrorMessage;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
