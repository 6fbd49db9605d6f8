/*
 * Builds a fixed-size dialog with a prompt label, one text box, and OK and Cancel buttons whose
 * DialogResult closes it, and the caller then reads InputText. The title and OK caption come from
 * resource strings, and an empty OK resource leaves the caption "OK".
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LORLANIX.MDAS.Data_Access;

namespace LORLANIX.MDAS.Global
{
	/// <summary>
	/// Asks the user for one line of text under a prompt, with OK and Cancel.
	/// </summary>
	public class InputDlg : Form
	{
		private Label lblPrompt;
		private TextBox txtInput;
		private Button btnOK;
		private Button btnCancel;

		public InputDlg(string Prompt, MainDataAccess ControlDataStorage)
		{
			InitializeComponent();
			lblPrompt.Text = Prompt;
			this.Text = ControlDataStorage.GetResourceString(M20GlobalVaribles.T_SCAN_NOTE);
			string okText = ControlDataStorage.GetResourceString(M20GlobalVaribles.T_OK);
			if (okText != "") btnOK.Text = okText;
		}

		/// <summary>
		/// The text entered, "" when nothing was entered.
		/// </summary>
		public string InputText
		{
			get { return txtInput.Text; }
		}

		private void InitializeComponent()
		{
			this.lblPrompt = new Label();
			this.txtInput = new TextBox();
			this.btnOK = new Button();
			this.btnCancel = new Button();
			this.SuspendLayout();
			this.lblPrompt.Location = new Point(12, 9);
			this.lblPrompt.Name = "lblPrompt";
			this.lblPrompt.Size = new Size(360, 40);
			this.txtInput.Location = new Point(12, 52);
			this.txtInput.Name = "txtInput";
			this.txtInput.Size = new Size(360, 20);
			this.txtInput.TabIndex = 0;
			this.btnOK.DialogResult = DialogResult.OK;
			this.btnOK.Location = new Point(216, 84);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new Size(75, 23);
			this.btnOK.TabIndex = 1;
			this.btnOK.Text = "OK";
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Location = new Point(297, 84);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new Size(75, 23);
			this.btnCancel.TabIndex = 2;
			this.btnCancel.Text = "Cancel";
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new Size(384, 119);
			this.Controls.AddRange(new Control[] { this.lblPrompt, this.txtInput, this.btnOK, this.btnCancel });
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "InputDlg";
			this.StartPosition = FormStartPosition.CenterParent;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
