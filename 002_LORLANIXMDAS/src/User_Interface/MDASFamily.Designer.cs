namespace LORLANIX.MDAS.User_Interface
{
	partial class MDASFamily
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MDASFamily));
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tbpTree = new System.Windows.Forms.TabPage();
			this.trvMain = new System.Windows.Forms.TreeView();
			this.imgTreeView = new System.Windows.Forms.ImageList(this.components);
			this.tbpGrid = new System.Windows.Forms.TabPage();
			this.grdTree = new Xceed.Grid.GridControl();
			this.dataRowTemplate1 = new Xceed.Grid.DataRow();
			this.groupByRow1 = new Xceed.Grid.GroupByRow();
			this.columnManagerRow1 = new Xceed.Grid.ColumnManagerRow();
			this.tbpThumb = new System.Windows.Forms.TabPage();
			this.pnlThumb = new System.Windows.Forms.Panel();
			this.tabControl1.SuspendLayout();
			this.tbpTree.SuspendLayout();
			this.tbpGrid.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.grdTree)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dataRowTemplate1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.columnManagerRow1)).BeginInit();
			this.tbpThumb.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.tbpTree);
			this.tabControl1.Controls.Add(this.tbpGrid);
			this.tabControl1.Controls.Add(this.tbpThumb);
			this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl1.Location = new System.Drawing.Point(0, 0);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(487, 409);
			this.tabControl1.TabIndex = 1;
			this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
			// 
			// tbpTree
			// 
			this.tbpTree.Controls.Add(this.trvMain);
			this.tbpTree.Location = new System.Drawing.Point(4, 22);
			this.tbpTree.Name = "tbpTree";
			this.tbpTree.Padding = new System.Windows.Forms.Padding(3);
			this.tbpTree.Size = new System.Drawing.Size(479, 383);
			this.tbpTree.TabIndex = 0;
			this.tbpTree.Text = "Tree View";
			this.tbpTree.UseVisualStyleBackColor = true;
			// 
			// trvMain
			// 
			this.trvMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.trvMain.ImageIndex = 0;
			this.trvMain.ImageList = this.imgTreeView;
			this.trvMain.Location = new System.Drawing.Point(3, 3);
			this.trvMain.Name = "trvMain";
			this.trvMain.SelectedImageIndex = 0;
			this.trvMain.Size = new System.Drawing.Size(473, 377);
			this.trvMain.TabIndex = 1;
			this.trvMain.DoubleClick += new System.EventHandler(this.trvMain_DoubleClick);
			// 
			// imgTreeView
			// 
			this.imgTreeView.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgTreeView.ImageStream")));
			this.imgTreeView.TransparentColor = System.Drawing.Color.Transparent;
			this.imgTreeView.Images.SetKeyName(0, "Selected.ico");
			this.imgTreeView.Images.SetKeyName(1, "Chart.ico");
			this.imgTreeView.Images.SetKeyName(2, "Visit.ico");
			this.imgTreeView.Images.SetKeyName(3, "Group.ico");
			this.imgTreeView.Images.SetKeyName(4, "S_White.ico");
			this.imgTreeView.Images.SetKeyName(5, "S_Green.ico");
			this.imgTreeView.Images.SetKeyName(6, "S_Blue.ico");
			this.imgTreeView.Images.SetKeyName(7, "S_Yellow.ico");
			this.imgTreeView.Images.SetKeyName(8, "S_Orange.ico");
			this.imgTreeView.Images.SetKeyName(9, "S_Red.ico");
			// 
			// tbpGrid
			// 
			this.tbpGrid.Controls.Add(this.grdTree);
			this.tbpGrid.Location = new System.Drawing.Point(4, 22);
			this.tbpGrid.Name = "tbpGrid";
			this.tbpGrid.Padding = new System.Windows.Forms.Padding(3);
			this.tbpGrid.Size = new System.Drawing.Size(479, 383);
			this.tbpGrid.TabIndex = 1;
			this.tbpGrid.Text = "Grid View";
			this.tbpGrid.UseVisualStyleBackColor = true;
			// 
			// grdTree
			// 
			this.grdTree.AllowCellNavigation = false;
			this.grdTree.DataRowTemplate = this.dataRowTemplate1;
			this.grdTree.Dock = System.Windows.Forms.DockStyle.Fill;
			this.grdTree.FixedHeaderRows.Add(this.groupByRow1);
			this.grdTree.FixedHeaderRows.Add(this.columnManagerRow1);
			this.grdTree.Location = new System.Drawing.Point(3, 3);
			this.grdTree.Name = "grdTree";
			this.grdTree.Size = new System.Drawing.Size(473, 377);
			this.grdTree.TabIndex = 0;
			// 
			// groupByRow1
			// 
			this.groupByRow1.Visible = false;
			// 
			// tbpThumb
			// 
			this.tbpThumb.Controls.Add(this.pnlThumb);
			this.tbpThumb.Location = new System.Drawing.Point(4, 22);
			this.tbpThumb.Name = "tbpThumb";
			this.tbpThumb.Size = new System.Drawing.Size(479, 383);
			this.tbpThumb.TabIndex = 2;
			this.tbpThumb.Text = "Thumbnail";
			this.tbpThumb.UseVisualStyleBackColor = true;
			// 
			// pnlThumb
			// 
			this.pnlThumb.AutoScroll = true;
			this.pnlThumb.BackColor = System.Drawing.SystemColors.Window;
			this.pnlThumb.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pnlThumb.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlThumb.Location = new System.Drawing.Point(0, 0);
			this.pnlThumb.Name = "pnlThumb";
			this.pnlThumb.Size = new System.Drawing.Size(479, 383);
			this.pnlThumb.TabIndex = 1;
			// 
			// MDASFamily
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.tabControl1);
			this.Name = "MDASFamily";
			this.Size = new System.Drawing.Size(487, 409);
			this.tabControl1.ResumeLayout(false);
			this.tbpTree.ResumeLayout(false);
			this.tbpGrid.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.grdTree)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dataRowTemplate1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.columnManagerRow1)).EndInit();
			this.tbpThumb.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tbpTree;
		private System.Windows.Forms.TreeView trvMain;
		private System.Windows.Forms.TabPage tbpGrid;
		private Xceed.Grid.GridControl grdTree;
		private Xceed.Grid.DataRow dataRowTemplate1;
		private Xceed.Grid.GroupByRow groupByRow1;
		private Xceed.Grid.ColumnManagerRow columnManagerRow1;
		private System.Windows.Forms.TabPage tbpThumb;
		private System.Windows.Forms.Panel pnlThumb;
		private System.Windows.Forms.ImageList imgTreeView;
	}
}
