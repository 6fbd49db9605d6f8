namespace LORLANIX.Bridge3M
{
    partial class fBridge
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

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(fBridge));
            this.picDone = new System.Windows.Forms.PictureBox();
            this.lblCodeFinderDone = new System.Windows.Forms.Label();
            this.lblSwitchDone = new System.Windows.Forms.Label();
            this.picWait = new System.Windows.Forms.PictureBox();
            this.lblSwitchWait = new System.Windows.Forms.Label();
            this.lblCodeFinderWait = new System.Windows.Forms.Label();
            this.picError = new System.Windows.Forms.PictureBox();
            this.lblCodeFinderError = new System.Windows.Forms.Label();
            this.btnSendWR = new System.Windows.Forms.Button();
            this.picDebug = new System.Windows.Forms.PictureBox();
            this.lblCodeFinderDebug = new System.Windows.Forms.Label();
            this.rtxtDebug = new System.Windows.Forms.RichTextBox();
            ((System.ComponentModel.ISupportInitialize)(this.picDone)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picWait)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picError)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picDebug)).BeginInit();
            this.SuspendLayout();
            // 
            // picDone
            // 
            this.picDone.Image = ((System.Drawing.Image)(resources.GetObject("picDone.Image")));
            this.picDone.Location = new System.Drawing.Point(128, 12);
            this.picDone.Name = "picDone";
            this.picDone.Size = new System.Drawing.Size(50, 50);
            this.picDone.TabIndex = 0;
            this.picDone.TabStop = false;
            // 
            // lblCodeFinderDone
            // 
            this.lblCodeFinderDone.AutoSize = true;
            this.lblCodeFinderDone.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblCodeFinderDone.ForeColor = System.Drawing.Color.Green;
            this.lblCodeFinderDone.Location = new System.Drawing.Point(3, 65);
            this.lblCodeFinderDone.Name = "lblCodeFinderDone";
            this.lblCodeFinderDone.Size = new System.Drawing.Size(301, 20);
            this.lblCodeFinderDone.TabIndex = 1;
            this.lblCodeFinderDone.Text = "CodeFinder is ready for next session";
            // 
            // lblSwitchDone
            // 
            this.lblSwitchDone.AutoSize = true;
            this.lblSwitchDone.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSwitchDone.ForeColor = System.Drawing.Color.Green;
            this.lblSwitchDone.Location = new System.Drawing.Point(27, 85);
            this.lblSwitchDone.Name = "lblSwitchDone";
            this.lblSwitchDone.Size = new System.Drawing.Size(252, 20);
            this.lblSwitchDone.TabIndex = 2;
            this.lblSwitchDone.Text = "It is safe to switch to WinRecs";
            // 
            // picWait
            // 
            this.picWait.Image = ((System.Drawing.Image)(resources.GetObject("picWait.Image")));
            this.picWait.Location = new System.Drawing.Point(128, 12);
            this.picWait.Name = "picWait";
            this.picWait.Size = new System.Drawing.Size(50, 50);
            this.picWait.TabIndex = 3;
            this.picWait.TabStop = false;
            this.picWait.Visible = false;
            // 
            // lblSwitchWait
            // 
            this.lblSwitchWait.AutoSize = true;
            this.lblSwitchWait.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSwitchWait.ForeColor = System.Drawing.Color.Olive;
            this.lblSwitchWait.Location = new System.Drawing.Point(31, 85);
            this.lblSwitchWait.Name = "lblSwitchWait";
            this.lblSwitchWait.Size = new System.Drawing.Size(244, 20);
            this.lblSwitchWait.TabIndex = 5;
            this.lblSwitchWait.Text = "Do not switch to WinRecs yet";
            this.lblSwitchWait.Visible = false;
            // 
            // lblCodeFinderWait
            // 
            this.lblCodeFinderWait.AutoSize = true;
            this.lblCodeFinderWait.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblCodeFinderWait.ForeColor = System.Drawing.Color.Olive;
            this.lblCodeFinderWait.Location = new System.Drawing.Point(45, 65);
            this.lblCodeFinderWait.Name = "lblCodeFinderWait";
            this.lblCodeFinderWait.Size = new System.Drawing.Size(217, 20);
            this.lblCodeFinderWait.TabIndex = 4;
            this.lblCodeFinderWait.Text = "CodeFinder is still running";
            this.lblCodeFinderWait.Visible = false;
            // 
            // picError
            // 
            this.picError.Image = ((System.Drawing.Image)(resources.GetObject("picError.Image")));
            this.picError.Location = new System.Drawing.Point(128, 12);
            this.picError.Name = "picError";
            this.picError.Size = new System.Drawing.Size(50, 50);
            this.picError.TabIndex = 6;
            this.picError.TabStop = false;
            this.picError.Visible = false;
            // 
            // lblCodeFinderError
            // 
            this.lblCodeFinderError.AutoSize = true;
            this.lblCodeFinderError.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblCodeFinderError.ForeColor = System.Drawing.Color.DarkRed;
            this.lblCodeFinderError.Location = new System.Drawing.Point(48, 65);
            this.lblCodeFinderError.Name = "lblCodeFinderError";
            this.lblCodeFinderError.Size = new System.Drawing.Size(211, 20);
            this.lblCodeFinderError.TabIndex = 7;
            this.lblCodeFinderError.Text = "CodeFinder failed to load";
            this.lblCodeFinderError.Visible = false;
            // 
            // btnSendWR
            // 
            this.btnSendWR.Location = new System.Drawing.Point(149, 462);
            this.btnSendWR.Name = "btnSendWR";
            this.btnSendWR.Size = new System.Drawing.Size(155, 23);
            this.btnSendWR.TabIndex = 9;
            this.btnSendWR.Text = "Send Message to WinRecs";
            this.btnSendWR.UseVisualStyleBackColor = true;
            this.btnSendWR.Visible = false;
            // 
            // picDebug
            // 
            this.picDebug.Image = ((System.Drawing.Image)(resources.GetObject("picDebug.Image")));
            this.picDebug.Location = new System.Drawing.Point(128, 12);
            this.picDebug.Name = "picDebug";
            this.picDebug.Size = new System.Drawing.Size(50, 50);
            this.picDebug.TabIndex = 10;
            this.picDebug.TabStop = false;
            this.picDebug.Visible = false;
            // 
            // lblCodeFinderDebug
            // 
            this.lblCodeFinderDebug.AutoSize = true;
            this.lblCodeFinderDebug.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblCodeFinderDebug.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblCodeFinderDebug.Location = new System.Drawing.Point(45, 65);
            this.lblCodeFinderDebug.Name = "lblCodeFinderDebug";
            this.lblCodeFinderDebug.Size = new System.Drawing.Size(216, 20);
            this.lblCodeFinderDebug.TabIndex = 11;
            this.lblCodeFinderDebug.Text = "DEBUG: CodeFinder Test";
            this.lblCodeFinderDebug.Visible = false;
            // 
            // rtxtDebug
            // 
            this.rtxtDebug.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.rtxtDebug.Location = new System.Drawing.Point(7, 88);
            this.rtxtDebug.Name = "rtxtDebug";
            this.rtxtDebug.Size = new System.Drawing.Size(297, 368);
            this.rtxtDebug.TabIndex = 12;
            this.rtxtDebug.Text = "";
            this.rtxtDebug.Visible = false;
            // 
            // fBridge
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(309, 120);
            this.Controls.Add(this.rtxtDebug);
            this.Controls.Add(this.btnSendWR);
            this.Controls.Add(this.lblSwitchDone);
            this.Controls.Add(this.lblCodeFinderDone);
            this.Controls.Add(this.picDone);
            this.Controls.Add(this.lblCodeFinderWait);
            this.Controls.Add(this.lblSwitchWait);
            this.Controls.Add(this.picWait);
            this.Controls.Add(this.picError);
            this.Controls.Add(this.lblCodeFinderError);
            this.Controls.Add(this.picDebug);
            this.Controls.Add(this.lblCodeFinderDebug);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "fBridge";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "LORLANIX 3-M Bridge";
            ((System.ComponentModel.ISupportInitialize)(this.picDone)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picWait)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picError)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picDebug)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.PictureBox picDone;
        private System.Windows.Forms.Label lblCodeFinderDone;
        private System.Windows.Forms.Label lblSwitchDone;
        private System.Windows.Forms.PictureBox picWait;
        private System.Windows.Forms.Label lblSwitchWait;
        private System.Windows.Forms.Label lblCodeFinderWait;
        private System.Windows.Forms.PictureBox picError;
        private System.Windows.Forms.Label lblCodeFinderError;
        private System.Windows.Forms.Button btnSendWR;
        private System.Windows.Forms.PictureBox picDebug;
        private System.Windows.Forms.Label lblCodeFinderDebug;
        private System.Windows.Forms.RichTextBox rtxtDebug;
    }
}
