/*
 * Shows one data set of chart documents three ways: a tree grouped by chart, visit and group, a
 * grid, and a panel of thumbnails. LoadTree or LoadTreeUnlinked fetches a DataView from the data
 * access object into treeDataView, and all three views read that shared field. The thumbnail view
 * is only rebuilt while its tab is selected, or when the user switches to it. Double-clicking a
 * leaf, row or thumbnail runs the same sequence: check the record ID, check the user's sensitivity
 * level, set RecordToLoad, then raise NewRecordLoad. Grid column widths and order are read from
 * user settings on load and written back when the user changes them.
 */
using System;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using System.Security.Cryptography;
using System.IO;
using LORLANIX.MDAS.Data_Access;

namespace LORLANIX.MDAS.User_Interface
{
	/// <summary>
	/// This is the UserControl with which we will display the Chart Family objects
	/// It will have three views - Tree View, Grid View, and Thumbnails. 
	/// </summary>
	public partial class MDASFamily : UserControl
	{
		private MainDataAccess dst1;				//the data storage class we are using here

		/// <summary>
		/// Indexes into imgTreeView, in the order the designer sets its key names (0 selected, 1
		/// chart, 2 visit, 3 group).
		/// </summary>
		private const int IMG_SELECT	= 0;
		private const int IMG_CHART		= 1;
		private const int IMG_VISIT		= 2;
		private const int IMG_GROUP		= 3;

		/// <summary>
		/// Offset subtracted from a row's SensitivityLevel to get the leaf's image index; for
		/// example 200405 - 200400 = 5.
		/// </summary>
		private const int IMG_DIFF		= 200400;

		/// <summary>
		/// Shared source for the tree, grid and thumbnail views; each Load method replaces it
		/// before rebuilding them.
		/// </summary>
		private DataView treeDataView = new DataView();

		/// <summary>
		/// Date format provider for the grid's date columns; its ShortDatePattern is set from the
		/// global short-date setting on every grid load.
		/// </summary>
		private System.Globalization.DateTimeFormatInfo FormatDate = new System.Globalization.DateTimeFormatInfo();

		/// <summary>
		/// True while PopulateTreeGrid sets widths and order, so the change handlers don't write
		/// those values back to the user settings.
		/// </summary>
		private bool gridLoading = false;

		/// <summary>
		/// Raised after RecordToLoad has been set to the double-clicked record; subscribers read
		/// that property to know which record was chosen.
		/// </summary>
		public event EventHandler NewRecordLoad;

		/** @brief This is the constructor.
		*/
        public MDASFamily(MainDataAccess ControlDataStorage)
        {
            // Set before InitializeComponent, which creates the grid control.
            Xceed.Grid.Licenser.LicenseKey = "XCEED-GRID-LICENSE-KEY";

			InitializeComponent();

			dst1 = ControlDataStorage;
			// Tab captions come from resource strings; tabs 0, 1 and 2 are tree, grid and
			// thumbnail, the order the designer adds them in.
			tabControl1.TabPages[0].Text = dst1.GetResourceString(Global.M20GlobalVaribles.T_TREE_VIEW);
			tabControl1.TabPages[1].Text = dst1.GetResourceString(Global.M20GlobalVaribles.T_GRID_VIEW);
			tabControl1.TabPages[2].Text = dst1.GetResourceString(Global.M20GlobalVaribles.T_THUMB_VIEW);

		}// framework Constructor


		/** @brief this method will load all the nodes into this tree control
		  */
		public void LoadTree()
		{
			treeDataView = dst1.LoadImageFamily();

			BuildTreeView();				// build the tree

			PopulateTreeGrid();				// load the grid

			// Thumbnails load one image per row, so they are built only when their tab is showing;
			// otherwise tabControl1_SelectedIndexChanged builds them later.
			if (tabControl1.SelectedIndex == 2)			// thumb view
				PopulateThumb();			// load thumb view
		}

		/** @brief this method will load the unlinked items into the grid and thumb views
		  * self-assigned and orphans
		  */
		public void LoadTreeUnlinked()
		{
			// Unlinked items have no chart/visit/group hierarchy, so only the grid (and thumbnails
			// if shown) are filled, the tree is emptied and the grid tab is selected.
			treeDataView = dst1.LoadImageFamilyUnlinked();

			PopulateTreeGrid();				// load the grid

			if (tabControl1.SelectedIndex == 2)			// thumb view
				PopulateThumb();			// load thumb view

			trvMain.Nodes.Clear();
			// Setting the index fires SelectedIndexChanged, but that handler only acts on index 2,
			// so nothing more is rebuilt here.
			tabControl1.SelectedIndex = 1;

		}

		/** @brief To populate the tree control. 
		  * @return void
		  */
		private void BuildTreeView()
		{
			// Turns consecutive rows into chart > visit > group > leaf nodes, so the rows must
			// arrive sorted by UniversalID and then Group1; a repeat of an earlier ID or group
			// later on makes a duplicate node.
			string selectedID	= dst1.CurrentRecord;
			string chartInit	= "INIT ID";
			string groupInit	= "INIT GROUP";

			TreeNode chartNode	= new TreeNode();
			TreeNode visitNode	= new TreeNode();
			TreeNode groupNode	= new TreeNode();
			TreeNode leafNode	= new TreeNode();

			string groupName	= "";
			string strTemp		= "";
			int statusLevel		= 0;

			trvMain.Nodes.Clear();

			foreach(DataRowView dr in treeDataView)				// load the items into the treeview
			{
				// A new UniversalID starts a chart node with one visit node taken from this first
				// row's AdmitDate; later rows of the same chart all go under that visit.
				if(chartInit != dr["UniversalID"].ToString())
				{
					chartInit = dr["UniversalID"].ToString();
					// Reset so the first group of each chart is always added; groupName is never
					// empty after the "Not Defined" default, so it can't match "".
					groupInit = "";

					chartNode		= trvMain.Nodes.Add(dr["ChartNumber"].ToString());
					chartNode.ImageIndex = IMG_CHART;
					// Only leaf nodes carry a record ID in Tag; the empty Tag makes
					// trvMain_DoubleClick ignore chart, visit and group nodes.
					chartNode.Tag = "";

					visitNode = chartNode.Nodes.Add(dr["AdmitDate"].ToString());
					visitNode.ImageIndex = IMG_VISIT;
					visitNode.Tag = "";

					groupName = dr["Group1"].ToString();
					if(groupName.Length == 0)
						groupName = "Not Defined";

					if(groupInit != groupName)
					{
						groupNode = visitNode.Nodes.Add(groupName);
						groupNode.ImageIndex = IMG_GROUP;
						groupNode.Tag = "";
						groupInit = groupName;
					}
				}
				else
				{
					groupName = dr["Group1"].ToString();
					if(groupName.Length == 0)
						groupName = "Not Defined";

					if(groupInit != groupName)
					{
						groupNode = visitNode.Nodes.Add(groupName);
						groupNode.ImageIndex = IMG_GROUP;
						groupNode.Tag = "";
						groupInit = groupName;
					}
				}

                // An unparsable or non-positive level falls back to IMG_DIFF + 4, which gives
                // image index 4.
                if (!int.TryParse(dr["SensitivityLevel"].ToString(), out statusLevel))
                    statusLevel = IMG_DIFF + 4;

                if (statusLevel <= 0) { statusLevel = IMG_DIFF + 4; }

				statusLevel = statusLevel - IMG_DIFF;

				strTemp = dr["DocumentNote"].ToString();
				// Notes longer than 20 characters are cut to 20 plus "..."; a 25-character note
				// shows its first 20 characters followed by "...".
				if(strTemp.Length > 20) 
					strTemp = strTemp.Substring(0,20) + "...";

				// An empty note is replaced with the ActionDate text so the leaf still has a
				// label.
				if(strTemp.Length == 0)
					strTemp = dr["ActionDate"].ToString();
				
				leafNode = groupNode.Nodes.Add(strTemp);
				leafNode.ImageIndex = statusLevel;
				leafNode.Tag = dr["ID"].ToString();

				// IDs are compared case-insensitively against the current record, so its leaf is
				// selected after the rebuild.
				if(leafNode.Tag.ToString().ToUpper() == selectedID.ToUpper())
				{
					trvMain.SelectedNode = leafNode;
				}
				

			}//foreach

		}//BuildTreeView




		/** @brief This method makes sure that the grid control is populated with the list of items
		  * @return void
		  */
		private void PopulateTreeGrid()
		{
			// Guards the WidthChanged and VisibleIndexChanged handlers until the end of this
			// method, because setting Width and VisibleIndex below fires them.
			this.gridLoading = true;

			grdTree.BeginInit();
			grdTree.Clear();
			grdTree.DataSource = treeDataView;

			// Every bound column starts hidden; only the eight columns set up below are shown
			// again.
			foreach(Xceed.Grid.Column grdCol in grdTree.Columns)				// hide the columns and hook their change events
			{
				grdTree.Columns[grdCol.Title].Visible = false;
				grdCol.WidthChanged += new EventHandler(column_WidthChanged);
				grdCol.VisibleIndexChanged += new EventHandler(column_VisibleIndexChanged);
			}

			Xceed.Grid.ColumnManagerRow columnManagerRow = new Xceed.Grid.ColumnManagerRow();
			columnManagerRow.RowSelector.Row.AutoHeightMode = Xceed.Grid.AutoHeightMode.Wrap;
			grdTree.FixedHeaderRows.Add(columnManagerRow);



			foreach(Xceed.Grid.DataCell grdCell in  grdTree.DataRowTemplate.Cells)
			{
				grdCell.DoubleClick += new EventHandler(cell_DoubleClick);

			}
            
            grdTree.EndInit();

			// Puts a GroupByRow back at the top of the fixed header rows if it isn't already there
			// after Clear.
			if(!(grdTree.FixedHeaderRows[0] is Xceed.Grid.GroupByRow))
				grdTree.FixedHeaderRows.Insert(0, new Xceed.Grid.GroupByRow());

			this.FormatDate.ShortDatePattern = Global.M20GlobalVaribles.M20ShortDate;

			grdTree.Columns["ChartNumber"].Visible	= true;
			grdTree.Columns["ChartNumber"].Title	= dst1.GetResourceString(Global.M20GlobalVaribles.T_MRN);
			// Each column's width (_CW) and position (_SO) is read from user settings, with the
			// literal as default; SaveColumnWidths and SaveColumnOrder write under the same keys.
			grdTree.Columns["ChartNumber"].Width	= dst1.GetUserSettings("Settings", "MDAS_MDASFamily_grdTree_ChartNumber_CW", 150);
			grdTree.Columns["ChartNumber"].VisibleIndex = dst1.GetUserSettings("Settings", "MDAS_MDASFamily_grdTree_ChartNumber_SO", 1);

			grdTree.Columns["Group1"].Visible	= true;
			grdTree.Columns["Group1"].Title		= dst1.GetResourceString(Global.M20GlobalVaribles.T_GROUP);
			grdTree.Columns["Group1"].Width		= dst1.GetUserSettings("Settings", "MDAS_MDASFamily_grdTree_Group1_CW", 50);
			grdTree.Columns["Group1"].VisibleIndex = dst1.GetUserSettings("Settings", "MDAS_MDASFamily_grdTree_Group1_SO", 2);

			grdTree.Columns["DocumentNote"].Visible	= true;
			grdTree.Columns["DocumentNote"].Title	= dst1.GetResourceString(Global.M20GlobalVaribles.T_NOTE);
			grdTree.Columns["DocumentNote"].Width	= dst1.GetUserSettings("Settings", "MDAS_MDASFamily_grdTree_DocumentNote_CW", 50);
			grdTree.Columns["DocumentNote"].VisibleIndex = dst1.GetUserSettings("Settings", "MDAS_MDASFamily_grdTree_DocumentNote_SO", 3);

			// "d" formats with FormatDate's ShortDatePattern; ActionDate below uses "G", short
			// date plus long time.
			grdTree.Columns["AdmitDate"].FormatSpecifier = "d";
			grdTree.Columns["AdmitDate"].FormatProvider = this.FormatDate;
			grdTree.Columns["AdmitDate"].Width		= dst1.GetUserSettings("Settings", "MDAS_MDASFamily_grdTree_AdmitDate_CW", 100);
			grdTree.Columns["AdmitDate"].VisibleIndex = dst1.GetUserSettings("Settings", "MDAS_MDASFamily_grdTree_AdmitDate_SO", 4);
			grdTree.Columns["AdmitDate"].Visible	= true;
			grdTree.Columns["AdmitDate"].Title		= dst1.GetResourceString(Global.M20GlobalVaribles.T_A_DATE);

			grdTree.Columns["DischargeDate"].FormatSpecifier = "d";
			grdTree.Columns["DischargeDate"].FormatProvider = this.FormatDate;
			grdTree.Columns["DischargeDate"].Width		= dst1.GetUserSettings("Settings", "MDAS_MDASFamily_grdTree_DischargeDate_CW", 100);
			grdTree.Columns["DischargeDate"].VisibleIndex		= dst1.GetUserSettings("Settings", "MDAS_MDASFamily_grdTree_DischargeDate_SO", 5);
			grdTree.Columns["DischargeDate"].Visible	= true;
			grdTree.Columns["DischargeDate"].Title		= dst1.GetResourceString(Global.M20GlobalVaribles.T_D_DATE);

			grdTree.Columns["FullName"].Visible		= true;
			grdTree.Columns["FullName"].Title		= dst1.GetResourceString(Global.M20GlobalVaribles.T_NAME);
			grdTree.Columns["FullName"].Width		= dst1.GetUserSettings("Settings", "MDAS_MDASFamily_grdTree_FullName_CW", 50);
			grdTree.Columns["FullName"].VisibleIndex = dst1.GetUserSettings("Settings", "MDAS_MDASFamily_grdTree_FullName_SO", 6);

			grdTree.Columns["ScanComment"].Visible	= true;
			grdTree.Columns["ScanComment"].Title	= dst1.GetResourceString(Global.M20GlobalVaribles.T_SCAN_NOTE);
			grdTree.Columns["ScanComment"].Width	= dst1.GetUserSettings("Settings", "MDAS_MDASFamily_grdTree_ScanComment_CW", 150);
			grdTree.Columns["ScanComment"].VisibleIndex		= dst1.GetUserSettings("Settings", "MDAS_MDASFamily_grdTree_ScanComment_SO", 7);

			grdTree.Columns["ActionDate"].FormatSpecifier	= "G";
			grdTree.Columns["ActionDate"].FormatProvider	= this.FormatDate;
			grdTree.Columns["ActionDate"].Title		= dst1.GetResourceString(Global.M20GlobalVaribles.T_ACTION_DATE);
			grdTree.Columns["ActionDate"].Width		= dst1.GetUserSettings("Settings", "MDAS_MDASFamily_grdTree_ActionDate_CW", 150);
			grdTree.Columns["ActionDate"].VisibleIndex = dst1.GetUserSettings("Settings", "MDAS_MDASFamily_grdTree_ActionDate_SO", 8);
			grdTree.Columns["ActionDate"].Visible	= true;

			// Styles the column manager row created above, not the one the designer added.
			foreach(Xceed.Grid.Cell grdCell in columnManagerRow.Cells)
			{
				grdCell.BackColor = Color.DarkGray;
				grdCell.Font = new Font(columnManagerRow.Font, FontStyle.Bold);
			}

			grdTree.SelectionBackColor = Color.DarkBlue;
			grdTree.InactiveSelectionBackColor = Color.DarkBlue;

			// Lets each row's selector grow to fit wrapped cell text.
			foreach(Xceed.Grid.DataRow grdRow in grdTree.DataRows)
			{
				grdRow.RowSelector.Row.AutoHeightMode = Xceed.Grid.AutoHeightMode.Wrap;
			}

			this.grdTree.Visible = true;

			this.gridLoading = false;

		}

		private void PopulateThumb()
		{
			// Disposes the previous thumbnail viewers one by one; disposing a control removes it
			// from the panel, so index 0 is always the next one.
			while (this.pnlThumb.Controls.Count > 0)
				this.pnlThumb.Controls[0].Dispose();
			this.pnlThumb.Controls.Clear();

			// Starts at -65 so the first += 75 puts it at x = 10; at the designer width of 479, x
			// runs 10, 85, 160, 235, 310, 385, and the seventh would reach 460 + 75 > 479, so it
			// wraps to x = 10, y = 85, giving six per row.
			int thumbX = -65;
			int thumbY = 10;
			string recordID = dst1.CurrentRecord;

			// The panel stays hidden while the viewers are added and shown again at the end.
			this.pnlThumb.Visible = false;

			PegasusImaging.WinForms.ImagXpress8.ImageXView thumbImg;
			MemoryStream stream;
			byte[] data;
			string recID;

			foreach(DataRowView dr in treeDataView)				
			{
				recID = dr["ID"].ToString();
				data  = dst1.LoadThumbNailImage(recID);

				// Rows with no stored thumbnail bytes get no tile and take no position in the
				// layout.
				if(data.Length >= 1)
				{
					data = Decrypt(data);

					thumbImg = new PegasusImaging.WinForms.ImagXpress8.ImageXView();
					thumbImg.AutoResize					= PegasusImaging.WinForms.ImagXpress8.AutoResizeType.ResizeImage;
					thumbImg.Width = 50;
					thumbImg.Height = 50;

					stream								= new MemoryStream(data);
					thumbImg.Image						= PegasusImaging.WinForms.ImagXpress8.ImageX.FromStream(stream);
					if (stream != null) { stream.Dispose(); stream = null; }
					if (data != null) data = null;

					thumbImg.BorderStyle					= System.Windows.Forms.BorderStyle.FixedSingle;
					thumbImg.BorderType					= PegasusImaging.WinForms.ImagXpress8.BorderType.SingleLine;
					// The current record's thumbnail gets a thicker border so it stands out.
					if (recID.ToUpper() == recordID.ToUpper())
					{
						thumbImg.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
						thumbImg.BorderType = PegasusImaging.WinForms.ImagXpress8.BorderType.ThickLine;
					}
					
					this.pnlThumb.Controls.Add(thumbImg);
					thumbX = thumbX + 75;
					if(thumbX + 75 > this.pnlThumb.Width)
					{
						thumbX = 10;
						thumbY = thumbY + 75;
					}
					thumbImg.Left						= thumbX;
					thumbImg.Top						= thumbY;
					// Tag holds the record ID that ThumbNail_DoubleClick reads back.
					thumbImg.Tag						= recID;
					
					thumbImg.DoubleClick				+= new EventHandler(ThumbNail_DoubleClick);
					thumbImg.BringToFront();
					thumbImg.Visible					= true;
                    thumbImg.Refresh();
				}
			}

			this.pnlThumb.Visible = true;

		}

		private void column_WidthChanged(object sender, EventArgs e)
		{
			// Ignored while PopulateTreeGrid is setting widths; a user drag saves all eight widths
			// at once.
			if(!this.gridLoading)
				SaveColumnWidths();
		}

		private void column_VisibleIndexChanged(object sender, EventArgs e)
		{
			if(!this.gridLoading)
				SaveColumnOrder();
		}


		private void SaveColumnWidths()
		{
			// Nothing to save before the grid has been bound.
			if(grdTree.Columns.Count == 0)
				return;

			dst1.SaveUserSetting("Settings", "MDAS_MDASFamily_grdTree_ChartNumber_CW", grdTree.Columns["ChartNumber"].Width.ToString());
			dst1.SaveUserSetting("Settings", "MDAS_MDASFamily_grdTree_DocumentNote_CW", grdTree.Columns["DocumentNote"].Width.ToString());
			dst1.SaveUserSetting("Settings", "MDAS_MDASFamily_grdTree_AdmitDate_CW", grdTree.Columns["AdmitDate"].Width.ToString());
			dst1.SaveUserSetting("Settings", "MDAS_MDASFamily_grdTree_DischargeDate_CW", grdTree.Columns["DischargeDate"].Width.ToString());
			dst1.SaveUserSetting("Settings", "MDAS_MDASFamily_grdTree_FullName_CW", grdTree.Columns["FullName"].Width.ToString());
			dst1.SaveUserSetting("Settings", "MDAS_MDASFamily_grdTree_Group1_CW", grdTree.Columns["Group1"].Width.ToString());
			dst1.SaveUserSetting("Settings", "MDAS_MDASFamily_grdTree_ScanComment_CW", grdTree.Columns["ScanComment"].Width.ToString());
			dst1.SaveUserSetting("Settings", "MDAS_MDASFamily_grdTree_ActionDate_CW", grdTree.Columns["ActionDate"].Width.ToString());
		}

		private void SaveColumnOrder()
		{
			if(grdTree.Columns.Count == 0)
				return;

			// Stores each column's current VisibleIndex under the _SO keys that PopulateTreeGrid
			// reads on the next load.
			dst1.SaveUserSetting("Settings", "MDAS_MDASFamily_grdTree_ChartNumber_SO", grdTree.Columns["ChartNumber"].VisibleIndex.ToString());
			dst1.SaveUserSetting("Settings", "MDAS_MDASFamily_grdTree_DocumentNote_SO", grdTree.Columns["DocumentNote"].VisibleIndex.ToString());
			dst1.SaveUserSetting("Settings", "MDAS_MDASFamily_grdTree_AdmitDate_SO", grdTree.Columns["AdmitDate"].VisibleIndex.ToString());
			dst1.SaveUserSetting("Settings", "MDAS_MDASFamily_grdTree_DischargeDate_SO", grdTree.Columns["DischargeDate"].VisibleIndex.ToString());
			dst1.SaveUserSetting("Settings", "MDAS_MDASFamily_grdTree_FullName_SO", grdTree.Columns["FullName"].VisibleIndex.ToString());
			dst1.SaveUserSetting("Settings", "MDAS_MDASFamily_grdTree_Group1_SO", grdTree.Columns["Group1"].VisibleIndex.ToString());
			dst1.SaveUserSetting("Settings", "MDAS_MDASFamily_grdTree_ScanComment_SO", grdTree.Columns["ScanComment"].VisibleIndex.ToString());
			dst1.SaveUserSetting("Settings", "MDAS_MDASFamily_grdTree_ActionDate_SO", grdTree.Columns["ActionDate"].VisibleIndex.ToString());

		}


		/** @brief Event Handler for double-clicking on a note node in the tree
		 * @ return void
		 */
		private void trvMain_DoubleClick(object sender, System.EventArgs e)
		{
			// Only leaves have a non-empty Tag, so double-clicking a chart, visit or group node
			// does nothing.
			if(trvMain.SelectedNode != null && trvMain.SelectedNode.Tag.ToString() != "")
			{
                string recID = trvMain.SelectedNode.Tag.ToString();

				// Double-clicking the record already loaded does not raise the event again.
				if(recID != "" && recID != dst1.CurrentRecord)
				{
                    // If the user's sensitivity level doesn't permit the record, a message is
                    // shown and RecordToLoad is left as it was.
                    if (!dst1.CheckUserSensitivityLevel(recID)) { MessageBox.Show(dst1.GetResourceString(Global.M20GlobalVaribles.T_NO_SENSITIVE), dst1.GetResourceString(Global.M20GlobalVaribles.T_INVALID_SENS)); return; }

                    dst1.RecordToLoad = recID;
                    this.NewRecordLoad.Invoke(this, new EventArgs());
                }
			}

		}//trvMain_DoubleClick

		private void cell_DoubleClick(object sender, EventArgs e)
		{

			// Takes the record ID from the first selected row's hidden ID column rather than from
			// the clicked cell.
			Xceed.Grid.DataRow dr = (Xceed.Grid.DataRow)grdTree.SelectedRows[0];

			string recID = dr.Cells["ID"].Value.ToString();

            if (recID != "")
			{
				if(recID != "" && recID != dst1.CurrentRecord)
				{
                    if (!dst1.CheckUserSensitivityLevel(recID)) { MessageBox.Show(dst1.GetResourceString(Global.M20GlobalVaribles.T_NO_SENSITIVE), dst1.GetResourceString(Global.M20GlobalVaribles.T_INVALID_SENS)); return; }

					dst1.RecordToLoad = recID;
					this.NewRecordLoad.Invoke(this, new EventArgs());
				}
			}
		}

		/** @brief Decrypts an encrypted thumbnail image
		 */
		public byte[] Decrypt(byte[] imageToDecrypt)
		{
			// AES-128 in CBC mode with PKCS7 padding; the key is the first 16 UTF-8 bytes of
			// EncryptionPwd, and the same 16 bytes are used as the IV.
			string strEncPassphrase		= dst1.EncryptionPwd;

			// Create a new Rijndael object to perform the decryption with
			RijndaelManaged myAlg = new RijndaelManaged();

			// Ciphermode: CBC = "Cipher Block Chaining"
			myAlg.Mode = CipherMode.CBC;
			myAlg.Padding = PaddingMode.PKCS7;
			myAlg.KeySize = 128;
			myAlg.BlockSize = 128;

			// Convert the string to a byte array.
			byte[] passphraseBytes = System.Text.Encoding.UTF8.GetBytes(strEncPassphrase);

			// A passphrase shorter than 16 bytes leaves the rest of the key zero; a 5-byte
			// passphrase fills bytes 0 to 4 and leaves 5 to 15 as 0.
			byte[] key = new byte[16];

			// copy the bytes from the string to a 128/8 byte key
			int howLong = passphraseBytes.Length;
			if(howLong > key.Length)
				howLong = key.Length;

			System.Array.Copy(passphraseBytes, key, howLong);

			myAlg.Key = key;
			myAlg.IV = key;

			// Decrypt the image
			ICryptoTransform decryptor = myAlg.CreateDecryptor();
			// Decrypts the whole buffer in one call; the padding is removed, so the result is
			// shorter than the input.
			imageToDecrypt = decryptor.TransformFinalBlock(imageToDecrypt, 0, imageToDecrypt.Length);
			if (passphraseBytes != null) passphraseBytes = null;
			if (key != null) key = null;


			myAlg.Clear();

			return imageToDecrypt;

		} // Decrypt


		/** @brief Event Handler when user double clicks on a ThumbNail...
		 */
		private void ThumbNail_DoubleClick(object sender, EventArgs e)
		{
            // The sender is the viewer created in PopulateThumb, whose Tag holds the record ID.
            PegasusImaging.WinForms.ImagXpress8.ImageXView thumbNail = (PegasusImaging.WinForms.ImagXpress8.ImageXView)sender;

			string	strTag = thumbNail.Tag.ToString();

			if(strTag.Length > 0)
			{
				string recID = strTag;

				if(recID.Length > 0 && recID != dst1.CurrentRecord)
				{
                    if (!dst1.CheckUserSensitivityLevel(recID)) { MessageBox.Show(dst1.GetResourceString(Global.M20GlobalVaribles.T_NO_SENSITIVE), dst1.GetResourceString(Global.M20GlobalVaribles.T_INVALID_SENS)); return; }

					dst1.RecordToLoad = recID;
					this.NewRecordLoad.Invoke(this, new EventArgs());
				}
			}
		}


		/// <summary>
		/// Thumbnails are rebuilt on every switch to the thumbnail tab, so they always reflect the
		/// current record and treeDataView.
		/// </summary>
		private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
		{
			if(tabControl1.SelectedIndex == 2)
				PopulateThumb();
		}


	}//end class
}
