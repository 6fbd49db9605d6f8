namespace LORLANIX.Bridge3M
{
    partial class fError
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(fError));
            this.picError = new System.Windows.Forms.PictureBox();
            this.lblCodeFinderError = new System.Windows.Forms.Label();
            this.btnOK = new System.Windows.Forms.Button();
            this.rtxtError = new System.Windows.Forms.RichTextBox();
            ((System.ComponentModel.ISupportInitialize)(this.picError)).BeginInit();
            this.SuspendLayout();
            // 
            // picError
            // 
            this.picError.Image = ((System.Drawing.Image)(resources.GetObject("picError.Image")));
            this.picError.Location = new System.Drawing.Point(128, 12);
            this.picError.Name = "picError";
            this.picError.Size = new System.Drawing.Size(50, 50);
            this.picError.TabIndex = 6;
            this.picError.TabStop = false;
            // 
            // lblCodeFinderError
            // 
            this.lblCodeFinderError.AutoSize = true;
            this.lblCodeFinderError.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblCodeFinderError.ForeColor = System.Drawing.Color.DarkRed;
            this.lblCodeFinderError.Location = new System.Drawing.Point(80, 65);
            this.lblCodeFinderError.Name = "lblCodeFinderError";
            this.lblCodeFinderError.Size = new System.Drawing.Size(147, 20);
            this.lblCodeFinderError.TabIndex = 7;
            this.lblCodeFinderError.Text = "CodeFinder Error";
            // 
            // btnOK
            // 
            this.btnOK.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnOK.Location = new System.Drawing.Point(221, 307);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(83, 23);
            this.btnOK.TabIndex = 9;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Visible = false;
            // 
            // rtxtError
            // 
            this.rtxtError.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.rtxtError.Location = new System.Drawing.Point(7, 88);
            this.rtxtError.Name = "rtxtError";
            this.rtxtError.Size = new System.Drawing.Size(297, 213);
            this.rtxtError.TabIndex = 12;
            this.rtxtError.Text = "";
            // 
            // fError
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(311, 335);
            this.Controls.Add(this.rtxtError);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.picError);
            this.Controls.Add(this.lblCodeFinderError);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "fError";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "LORLANIX 3-M Bridge";
            ((System.ComponentModel.ISupportInitialize)(this.picError)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.PictureBox picError;
        private System.Windows.Forms.Label lblCodeFinderError;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.RichTextBox rtxtError;
    }
}
