/*
 * Shows an error text passed to the constructor. The text is kept in ErrorMessage and copied into
 * the rich text box when the form loads. The OK button closes the form but is hidden by its
 * designer settings.
 */
using System;
using System.Windows.Forms;

namespace LORLANIX.Bridge3M
{
    public partial class fError : Form
    {
        private string ErrorMessage { get; set; }

        public fError(string error)
        {
            InitializeComponent();
            this.ErrorMessage = error;
            this.Load += new EventHandler(fError_Load);
            btnOK.Click += new EventHandler(btnOK_Click);
        }

        void fError_Load(object sender, EventArgs e)
        {
            rtxtError.Text = this.ErrorMessage;
        }

        void btnOK_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
