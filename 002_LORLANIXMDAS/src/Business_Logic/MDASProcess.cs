using System;
using System.IO;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.Drawing.Printing;
using System.Text;
using System.Net;
using LORLANIX.MDAS.Data_Access;
using PegasusImaging.WinForms.ImagXpress8;
using PegasusImaging.WinForms.NotateXpress8;
using PegasusImaging.WinForms.SSXBarcode4;
using LORLANIX.MDAS.Global;
using LORLANIX.MDAS.Security;

namespace LORLANIX.MDAS.Business_Logic
{
	/// <summary>
	/// Ties scanned pages to records through barcodes, and keeps the NotateXpress layer set (one
	/// privacy layer at order 0, regular layers from 1) in step with the layer rows held by the
	/// data access object.
	/// </summary>
	public class MDASProcess : LORLANIX.MDAS.Global.M20GlobalVaribles
	{
		//private members
		private const Int32 PHYSICALOFFSETX = 112;
		private const Int32 PHYSICALOFFSETY = 113;
		private Result[] results;
		private PegasusImaging.WinForms.NotateXpress8.NotateXpress layerControl;
		private string barCode1;
		private string barCode2;
		private string barCode3;
		private string barCode4;
		private string barCode5;
		private string barCode6;
		private string barCode7;
		private string barCode8;
		private string barCode9;
		private string barCode10;
		private bool deletePage;
		private string imageID;
		private byte[] currentImage;
		private MainDataAccess dst1;
		private PegasusImaging.WinForms.NotateXpress8.LoadOptions m_loadOptions;
		private PegasusImaging.WinForms.NotateXpress8.SaveOptions m_saveOptions;
		private bool mainLayerCreated;
		private bool mainImageUpdated;
		private int countOfPrivacyLayers;
		private MainSecurity securityMain;
		private byte[] originalLayer;
		private byte[] currentFile;
		private string filePath;
		private string fileName;
		private string fileExtension;
		private string fileSize;
		private bool externalFileLink;
		private IntPtr myDibHandle;
		private bool canSaveLayer;

		[DllImport("gdi32.dll")]
		private static extern int GetDeviceCaps(IntPtr hdc, int capindex);

		///<summary>
		///Extract the barcode values from an image for indexing pages
		///</summary>
		///<param name="hDIB">Handle to the image that is currently being analysed for barcodes</param>
		///<param name="ssBarCode">SSBarcode4.SSBarcode object</param>
		public void BarCodeExtract(int hDIB, PegasusImaging.WinForms.SSXBarcode4.SSXBarcode ssBarCode)
		{
			// Clearing first means slots this page does not fill are sent as "" rather than as
			// values left over from the previous page.
			this.ClearBarcodes();
			// Ten matches the ten barCode fields below; any further results would have no slot to
			// go into.
			ssBarCode.reader.MaximumBarcodes = 10;
			System.Drawing.Rectangle r = new System.Drawing.Rectangle(0, 0, 0, 0);
			ssBarCode.reader.Area = r;
			ssBarCode.reader.ReturnPossibleBarcodes = true;
			results = ssBarCode.reader.Analyze(hDIB);

			if (results.Length > 0)
			{
				deletePage = false;
				//loop through the returned barcode values
				for (int i = 0; i < results.Length; i++)
				{
					Result sbarCode = results[i];
					// Results fill the slots in the order the reader returns them, so barCode1
					// always holds the first result.
					switch (i)
					{
						case 0:
							barCode1 = sbarCode.BarcodeValue;
							break;
						case 1:
							barCode2 = sbarCode.BarcodeValue;
							break;
						case 2:
							barCode3 = sbarCode.BarcodeValue;
							break;
						case 3:
							barCode4 = sbarCode.BarcodeValue;
							break;
						case 4:
							barCode5 = sbarCode.BarcodeValue;
							break;
						case 5:
							barCode6 = sbarCode.BarcodeValue;
							break;
						case 6:
							barCode7 = sbarCode.BarcodeValue;
							break;
						case 7:
							barCode8 = sbarCode.BarcodeValue;
							break;
						case 8:
							barCode9 = sbarCode.BarcodeValue;
							break;
						case 9:
							barCode10 = sbarCode.BarcodeValue;
							break;
					}
					// If any barcode on the page reads exactly "DELETE", the page is flagged; the
					// other values are still passed to FindImageVisit.
					if (!deletePage)
						if (sbarCode.BarcodeValue == "DELETE") deletePage = true;
				}
				// This runs only when at least one barcode was read; a page with none goes to the
				// scanning note branch instead.
				dst1.FindImageVisit(barCode1, barCode2, barCode3, barCode4, barCode5, barCode6, barCode7, barCode8, barCode9, barCode10);
			}
			else
			{
				deletePage = false;
				//now check the data record, if there is a current visit then continue else ask for the scanning note.
				if (dst1.CurrentVisit == "" && dst1.MDASScanNote == "")
				{
					InputDlg inputDlg = new InputDlg(dst1.GetResourceString(LORLANIX.MDAS.Global.M20GlobalVaribles.T_NO_MATCH),dst1);
					string inputString = "";
					// The dialog keeps reopening until a note of at least two characters is kept
					// with OK. Cancel does not leave the loop, and inputString changes only on OK.
					do
					{
						if (DialogResult.OK == inputDlg.ShowDialog())
						{
							inputString = inputDlg.InputText;
						}
					}
					while (inputString.Length < 2);
					inputDlg.Dispose();
					dst1.MDASScanNote = inputString;
					// A new GUID groups every page that shares this scanning note.
					dst1.MDASScanGroup = Guid.NewGuid().ToString();
				}
			}
			// The barcode object is disposed here, so callers must pass a fresh one for each call.
			ssBarCode.Dispose();
		}

		private void ClearBarcodes()
		{
			barCode1 = "";
			barCode2 = "";
			barCode3 = "";
			barCode4 = "";
			barCode5 = "";
			barCode6 = "";
			barCode7 = "";
			barCode8 = "";
			barCode9 = "";
			barCode10 = "";
		}

		/// <summary>
		/// This read-only property returns the contents of the external file
		/// </summary>
		public byte[] CurrentFile
		{
			get
			{
				return currentFile;
			}
		}
		
		/// <summary>
		/// The extension of the file associated with the photo
		/// </summary>
		public string FileExtension
		{
			get
			{
				return fileExtension;
			}
		}
		/// <summary>
		/// The file name of the file associated with the photo
		/// </summary>
		public string CurrentFileName
		{
			get
			{
				return fileName;
			}
			set
			{
				fileName = value;
			}
		}
		/// <summary>
		/// The file name and path of the file associated with the photo
		/// </summary>
		public string CurrentFilePathName
		{
			get
			{
				return filePath;
			}
			set
			{
				filePath = value;
				// Any non-empty path is opened and read at once; a missing or locked file throws
				// from this setter.
				if(filePath != "")
					GetDocumentInformation();
			}
		}
		/// <summary>
		/// Attached to an existing drive that exists only as a shared file
		/// </summary>
		public bool ExternalFileLink
		{
			get
			{
				return externalFileLink;
			}
			set
			{
				externalFileLink = value;
			}
		}
		/// <summary>
		/// The size of the file associated with the photo
		/// </summary>
		public string CurrentFileSize
		{
			get
			{
				return fileSize;
			}
		}

		/// <summary>
		/// Read the current file to get the size, name and type of document
		/// </summary>
		private void GetDocumentInformation()
		{
			using (FileStream fStream = new FileStream(filePath,FileMode.Open,FileAccess.Read))
			{
				//get the name
				int lastIndex = filePath.LastIndexOf(@"\")+1;
				fileName = filePath.Remove(0,lastIndex);
			
				//get the extension
				lastIndex = fileName.LastIndexOf(".")+1;
				fileExtension = fileName.Remove(0,lastIndex);

				//get the size
				fileSize = this.DisplayFileSize(fStream.Length);
			

				//read the contents and store it into the image
				byte[] contents = new Byte[fStream.Length];
				// The whole file is read into memory in one buffer; Convert.ToInt32 throws for files
				// of 2 GB or more, and the stream is closed either way.
				fStream.Read(contents,0,Convert.ToInt32(fStream.Length));
				fStream.Close();

				currentFile = contents;
			}
		
		}
		/// <summary>
		/// Each band starts at a multiple of 1024 but is divided by a power of 1000. For example,
		/// 1536 bytes shows "1.5 kB" and 1023999 bytes shows "1024.0 kB". Sizes of 1024000000000
		/// bytes or more return "".
		/// </summary>
		private string DisplayFileSize(Int64 MyFileSize)
		{
			string strResult = "";

			if (MyFileSize < 1024)
			{
				strResult = MyFileSize.ToString() + " Bytes";
			}
			else
				if (MyFileSize >= 1024 && MyFileSize < 1024000)
			{
				strResult = Decimal.Round(Decimal.Divide(MyFileSize, 1000), 1) + " kB";
			}
			else
				if (MyFileSize >= 1024000 && MyFileSize < 1024000000)
			{
				strResult = Decimal.Round(Decimal.Divide(MyFileSize, 1000000), 1) + " MB";
			}
			else
				if (MyFileSize >= 1024000000 && MyFileSize < 1024000000000)
			{
				strResult = Decimal.Round(Decimal.Divide(MyFileSize, 1000000000), 1) + " GB";
			}

			return strResult;
		}
		/// <summary>
		/// Variable to hold value of DeletePage property
		/// </summary>
		public bool DeletePage
		{
			get
			{
				return deletePage;
			}
		}
		/// <summary>
		/// Variable to hold value of ImageID property
		/// </summary>
		public string ImageID
		{
			get
			{
				return imageID;
			}
			set
			{
				imageID = value;
			}
		}
		/// <summary>
		/// Variable to hold count of created privacy layers
		/// </summary>
		public Int32 CountOfPrivacyLayers
		{
			get
			{
				return countOfPrivacyLayers;
			}
		}
		/// <summary>
		/// The image in byte array format
		/// </summary>
		public byte[] CurrentImage
		{
			get
			{
				return this.currentImage;
			}
			set
			{
				// The old array is dropped and the reference is replaced; the bytes are not
				// copied.
				if(this.currentImage != null)
					this.currentImage = null;
				this.currentImage = value;
			}
		}
		/// <summary>
		/// The active layer in byte array format
		/// </summary>
		public byte[] CurrentLayer 
		{
			get
			{
				// m_saveOptions.AllLayers is set in LayerControlIni, so this returns every layer,
				// not only the selected one.
				return layerControl.Layers.SaveToByteArray(m_saveOptions);
			}
			
		}
		/// <summary>
		/// The unique identifier for the current layer
		/// </summary>
		public string CurrentLayerIdentifier
		{
			get
			{
				// Selected() can be null when there are no layers, so this getter then throws.
				return layerControl.Layers.Selected().Name;
			}
		}
		/// <summary>
		/// The description of the current layer
		/// </summary>
		public string CurrentLayerCreated
		{
			get
			{
				return layerControl.Layers.Selected().Description;
			}
		}
		/// <summary>
		/// The current layer order in the layer set
		/// </summary>
		public string CurrentLayerNumber
		{
			get
			{
				// The order is looked up in the data store by layer name; "0" marks the privacy
				// layer.
				return dst1.FindLayerNumber(this.CurrentLayerIdentifier);
			}
		}
		/// <summary>
		/// If the current open layer is either the privacy layer under the limits or the operator attempted to scan code to privacy layer
		/// </summary>
		public bool CanSaveLayer
		{
			get
			{
				return this.canSaveLayer;
			}
			set
			{
				canSaveLayer = value;
			}
		}
		/// <summary>
		/// If the image has changes that need saving
		/// </summary>
		public bool MainImageUpdated
		{
			get
			{
				return mainImageUpdated;
			}
			set
			{
				mainImageUpdated = value;
			}
		}
		/// <summary>
		/// If the main layer exists
		/// </summary>
		public bool MainLayerCreated
		{
			get
			{
				return mainLayerCreated;
			}
			set
			{
				mainLayerCreated = value;
			}
		}
		/// <summary>
		/// The main data access object 
		/// </summary>
		public MainDataAccess ControlDataStorage
		{
			// This must be set before any member that uses dst1. Each assignment attaches the four
			// handlers to the new object.
			set
			{
				dst1 = value;
				dst1.FieldValueChange += new EventHandler(dst1_FieldValueChange);
				dst1.FieldRawValueChange += new EventHandler(dst1_FieldRawValueChange);
				dst1.RecordLoadingComplete += new EventHandler(dst1_RecordLoadingComplete);
				dst1.M20ApplicationClosing += new EventHandler(dst1_M20ApplicationClosing);
			}
		}
		/// <summary>
		/// Implement the security drivers
		/// </summary>
		public MainSecurity ControlSecurity
		{
			set
			{
				securityMain = value;
			}
		}
		/// <summary>
		/// Layers cannot be saved, return the reason as a string
		/// </summary>
		/// <returns></returns>
		public string CanSaveOccur()
		{
			// An empty return means the layer can be saved; otherwise it holds the first reason
			// found.
			string occurenceMessage = "";
			// Saving needs either field 4800 or the scanning note 4818 to be filled.
			if (dst1.FindFieldDataEntered("4800", "1") == "" && dst1.FindFieldDataEntered("4818", "1") == "")
				occurenceMessage = dst1.GetResourceString(LORLANIX.MDAS.Global.M20GlobalVaribles.T_BOTH_BLANK);
			else if (dst1.FindFieldDataEntered("4821", "1") != "" && !securityMain.MDAS_CanLockRecord)
				occurenceMessage = dst1.GetResourceString(LORLANIX.MDAS.Global.M20GlobalVaribles.T_NO_LOCK);
			return occurenceMessage;
		}
		/// <summary>
		/// Event has fired to say Data Access value has changed
		/// </summary>
		private void dst1_FieldValueChange(object sender, EventArgs e)
		{
			if(dst1.CurrentChangedField == "4800")
			{
				// An empty 4800 shows the other identifying fields; a filled 4800 hides them.
				if(dst1.CurrentChangedFieldValue =="")
					BarCodeDisplayFields(true);
				else
					BarCodeDisplayFields(false);
			}
		}
		/// <summary>
		/// Event has fired to say Data Access value has changed
		/// </summary>
		private void dst1_FieldRawValueChange(object sender, EventArgs e)
		{
			//sets the privacy settings when in edit mode.
			if(dst1.CurrentChangedField == "4807" && (!dst1.RecordLoading || dst1.RecordScan))
			{
				// The privacy level 4820 is filled from the group's sensitivity only when it is
				// still empty, so a value the user chose is not overwritten.
				if(dst1.CurrentChangedFieldValue !="" && dst1.FindFieldDataEntered("4820","1") =="")
				{
					RawDataEventArgs rde = (RawDataEventArgs)e;
					string privCode = rde.RawValue;
					string privVisible = dst1.GetGroupSensitivityLevelDisplayCode(privCode);
					if (privVisible.Length > 0)
						dst1.SearchLookups("4820","1",privVisible);
				}
			}
		}
		/// <summary>
		/// Event has fired to say Data Access record has loaded
		/// </summary>
		private void dst1_RecordLoadingComplete(object sender, EventArgs e)
		{
			if(dst1.FindFieldDataEntered("4800","1") =="")
			{
				this.BarCodeDisplayFields(true);
			}
			this.FD_4819_Attachments();
			this.FD_4821_RecordLock();
		}
		/// <summary>
		/// change the alternative fields dependent on the barcode code value
		/// </summary>
		/// <param name="ShowFields"></param>
		private void BarCodeDisplayFields(bool ShowFields)
		{
			dst1.ChangeFieldState("202","1",ShowFields);
			dst1.ChangeFieldState("4801","1",ShowFields);
			dst1.ChangeFieldState("4802","1",ShowFields);
			dst1.ChangeFieldState("4803","1",ShowFields);
			dst1.ChangeFieldState("4804","1",ShowFields);
			dst1.ChangeFieldState("4805","1",ShowFields);
			dst1.ChangeFieldState("4815","1",ShowFields);
			dst1.ChangeFieldState("4816","1",ShowFields);
			dst1.ChangeFieldState("4818","1",ShowFields);
			// During a record load the note field keeps its stored value.
			if(!dst1.RecordLoading)
				this.FE_4818_ScanningNote();
		}
		/// <summary>
		/// Show the scanning note field dependent on data
		/// </summary>
		private void FE_4818_ScanningNote()
		{
			// A hidden note field must not keep a value, so it is cleared.
			if(!dst1.FindFieldVisible("4818","1") && dst1.FindFieldDataEntered("4818","1") != "")
			{
				dst1.ChangeFieldValue("4818","1","");
			}
			else if(dst1.FindFieldVisible("4818","1"))
			{
				// When a visible note is blank, the stored group id is restored, or a new GUID is
				// made if there is none, and then any stored note is restored.
				if (dst1.FindFieldDataEntered("4818","1") == "")
				{
					if (dst1.FindFieldOriginal("4817","1") == "")
						dst1.ChangeFieldValue("4817","1",Guid.NewGuid().ToString());
					else					
						dst1.ChangeFieldValue("4817","1",dst1.FindFieldOriginal("4817","1"));
					if (dst1.FindFieldOriginal("4818","1") != "")
						dst1.ChangeFieldValue("4818","1",dst1.FindFieldOriginal("4818","1"));
				}
			}
		}
		/// <summary>
		/// Show the attachment field dependent on data
		/// </summary>
		private void FD_4819_Attachments()
		{
			//check if to show fields
			if(!dst1.FindFieldVisible("4819","1") && dst1.FindFieldDataEntered("4813","1") == ((int)g_MDASDocumentType.Unknown).ToString())
			{
				dst1.ChangeFieldState("4819","1",true);
				dst1.ChangeFieldState("4814","1",true);
			}
			else if(dst1.FindFieldVisible("4819","1") && dst1.FindFieldDataEntered("4813","1") != ((int)g_MDASDocumentType.Unknown).ToString() &&  dst1.FindFieldDataEntered("4813","1") != ((int)g_MDASDocumentType.Outside).ToString())
			{
				dst1.ChangeFieldState("4819","1",false);
				dst1.ChangeFieldState("4814","1",false);
			}
			else if(!dst1.FindFieldVisible("4819","1") && dst1.FindFieldDataEntered("4813","1") == ((int)g_MDASDocumentType.Outside).ToString())
			{
				dst1.ChangeFieldState("4819","1",true);
				dst1.ChangeFieldState("4814","1",false);
			}
		}
		/// <summary>
		/// Show the record lock fields dependent on data
		/// </summary>
		private void FD_4821_RecordLock()
		{
			//check if to show fields
			if(!dst1.FindFieldVisible("4821","1") && dst1.FindFieldDataEntered("4821","1") != "")
			{
				dst1.ChangeFieldState("4821","1",true);
				dst1.ChangeFieldState("4822","1",true);
				dst1.ChangeFieldState("4823","1",true);
			}
			else if(dst1.FindFieldVisible("4821","1") && dst1.FindFieldDataEntered("4821","1") == "")
			{
				dst1.ChangeFieldState("4821","1",false);
				dst1.ChangeFieldState("4822","1",false);
				dst1.ChangeFieldState("4823","1",false);
			}
		}
		/// <summary>
		/// Delete the active layer
		/// </summary>
		public void DeleteCurrentLayer()
		{
			Layer currentLayer = layerControl.Layers.Selected();
			if (currentLayer != null)
			{
					
				// Removing a regular layer closes the gap in the order numbers. For example,
				// deleting layer 2 out of 1, 2, 3, 4 turns 3 into 2 and 4 into 3.
				if (this.CurrentLayerNumber != "0") // this is a privacy layer
				{
					// CurrentLayerNumber is read again on each pass, but it stays fixed because
					// the selection does not change inside the loop.
					if (this.CountOfAllLayers > Convert.ToInt16(this.CurrentLayerNumber))
					{
						string nextLayerName;
						string nextLayerOrder;
						foreach(Layer lyr in layerControl.Layers)
						{
							nextLayerName = lyr.Name;
							nextLayerOrder = dst1.FindLayerNumber(nextLayerName);
							if (Convert.ToInt16(nextLayerOrder) > Convert.ToInt16(this.CurrentLayerNumber))
								dst1.ChangeLayerInformation(nextLayerName,Convert.ToString(Convert.ToInt16(nextLayerOrder)-1),"");
						}
					}
				}
				else
					countOfPrivacyLayers = 0;

				// The data row is deleted before the control layer, while currentLayer.Name is
				// still at hand.
				dst1.DeleteLayer(currentLayer.Name);
				layerControl.Layers.Remove(currentLayer);
			}
			// After a delete the first layer is selected, so PrintImage relies on the cleanup
			// order it uses.
			if (this.CountOfAllLayers>0)
				LayerControl.Layers[0].Select();
		}
		/// <summary>
		/// Implement a change of layer using the identifier
		/// </summary>
		/// <param name="LayerID"></param>
		public void ChangeActiveLayer(string LayerID)
		{
			changeActiveLayer(LayerID);
		}
		/// <summary>
		/// private version for internal use
		/// </summary>
		/// <param name="LayerID"></param>
		private void changeActiveLayer(string LayerID)
		{
			// Content mode is set first; the rules at the end may then narrow it to read-only.
			layerControl.InteractMode = PegasusImaging.WinForms.NotateXpress8.AnnotationMode.Content;
			foreach(Layer lyr in layerControl.Layers)
			{
				if (lyr.Name == LayerID)
				{
					lyr.Select();
					if (lyr.Elements.Count != 0)
						lyr.Elements.SelectAll(true);
					lyr.Toolbar.Selected = PegasusImaging.WinForms.NotateXpress8.AnnotationTool.NX_TOOL_SELECT;
				}
				else
				{
					if (lyr.Elements.Count != 0)
						lyr.Elements.SelectAll(false);
				}
			}
			// Regular layers (order 1 and up) are read-only without MDAS_CanSaveLayer. The privacy
			// layer (order 0) is read-only without MDAS_CanSavePrivacyLayer.
			if(Convert.ToInt16(this.CurrentLayerNumber)>=1 && !securityMain.MDAS_CanSaveLayer)
				this.layerControl.InteractMode = AnnotationMode.ReadOnly;
			if (Convert.ToInt16(this.CurrentLayerNumber) == 0 && !securityMain.MDAS_CanSavePrivacyLayer)
				this.layerControl.InteractMode = AnnotationMode.ReadOnly;
		}
		/// <summary>
		/// Change the active layer to the layer with the order specified
		/// </summary>
		/// <param name="LayerNumber"></param>
		public void ChangeActiveLayerByNumber(string LayerNumber)
		{
			string layerID = dst1.FindLayerID(LayerNumber);
			changeActiveLayer(layerID);
		}
		/// <summary>
		/// Change the visiblilty of the current layer
		/// </summary>
		/// <returns></returns>
		public bool ChangeCurrentLayerVisibility()
		{
			Layer currentLayer = layerControl.Layers.Selected();
			bool retVisible = false;
			if (currentLayer != null)
			{
				if(currentLayer.Visible)
					currentLayer.Visible = false;
				else
				{
					currentLayer.Visible = true;
					retVisible = true;
				}

			}
			return retVisible;		
		}
		/// <summary>
		/// Change visiblity of the current layer to the selected visibility
		/// </summary>
		/// <param name="LayerVisible"></param>
		public void ChangeLayerVisibility(bool LayerVisible)
		{
			layerControl.Layers.Selected().Visible = LayerVisible;
		}
		/// <summary>
		/// Create a new layer add the details to the tblRecordLayerDetail table and return the NotateXpress layer
		/// </summary>
		/// <param name="strLayerName"></param>
		/// <returns></returns>
		public Layer CreateNewLayer(string strLayerName)
		{
			Layer newLayer = new Layer();
			layerControl.InteractMode = AnnotationMode.Content;
			canSaveLayer = true;
			// The layer is added before CountOfRegLayers is read, so the count already includes
			// the new layer.
			layerControl.Layers.Add(newLayer);
			newLayer.Select();
			if (strLayerName == "Privacy")
			{
				// The privacy layer always takes order 0, and only one is counted.
				newLayer.Name = dst1.ChangeLayerInformation("","0","");
				countOfPrivacyLayers = 1;
			}
			else
			{
				// A regular layer's order is the regular count including itself. For example, with
				// privacy plus two regular layers, a new layer gets "3".
				newLayer.Name = dst1.ChangeLayerInformation("",Convert.ToString(CountOfRegLayers),"");
			}
			newLayer.Description = dst1.GetResourceString(LORLANIX.MDAS.Global.M20GlobalVaribles.T_CREATED) + securityMain.M20_UserDescription + " - " + System.DateTime.Now.ToString();
			newLayer.Active = true;
			newLayer.Visible = true;
			// Later saves through m_saveOptions point at the newest layer.
			m_saveOptions.SaveLayer = newLayer;
			if(this.myDibHandle!=System.IntPtr.Zero)
				newLayer.Toolbar.ImageToolbarDefaults.DibHandle = this.myDibHandle;
			// A privacy layer added after other layers must be moved to the front, so the set is
			// rebuilt in data store order. The rebuilt controller holds copies, so the new layer
			// and the save option are taken from it: the privacy layer is its selected first layer.
			if (strLayerName == "Privacy" && CountOfAllLayers != 1)
			{
				LayerRebuild();
				newLayer = layerControl.Layers.Selected();
				m_saveOptions.SaveLayer = newLayer;
			}
			return newLayer;
		}
		/// <summary>
		/// Create a new layer for a watermark and attach to the current layer
		/// </summary>
		public void CreateWaterMarkLayer(PegasusImaging.WinForms.ImagXpress8.ImageX ImgControl)
		{
			Layer currentLayer = layerControl.Layers.Selected();
			if (currentLayer != null)
			{
				TextTool textAnnotationTool = new TextTool();
				// The rectangle starts at 30,30 but keeps the full image size, so it runs 30
				// pixels past the right and bottom edges.
				Rectangle boundingRect = new Rectangle(30,30,ImgControl.ImageXData.Width,ImgControl.ImageXData.Height);  
				textAnnotationTool.BoundingRectangle = boundingRect;
				textAnnotationTool.TextJustification = TextJustification.Center; 
				textAnnotationTool.TextColor = Color.FromArgb(90, Color.Black);
				textAnnotationTool.BackStyle = BackStyle.Transparent;  
				string watermarkText = "Confidential" + "\n\n" + "Copy";  
				textAnnotationTool.Text = watermarkText;
				Font font = new Font("Arial Black", 100); 
				textAnnotationTool.TextFont = font;  
				currentLayer.Elements.Add(textAnnotationTool);
			}		
		}
		/// <summary>
		/// Load a layer from a file
		/// </summary>
		/// <param name="bytePicData"></param>
		public void LoadLayer(byte[] bytePicData)
		{
			layerControl.Layers.FromByteArray(bytePicData, m_loadOptions);
			// A snapshot of the layers as loaded is kept in originalLayer.
			originalLayer = layerControl.Layers.SaveToByteArray(this.m_saveOptions);
			// The privacy count comes from the data store having an order "0" row, not from the
			// loaded bytes.
			if(dst1.FindLayerID("0") != "")
				countOfPrivacyLayers = 1;
			else
				countOfPrivacyLayers = 0;
			mainLayerCreated=false; 
		}
		/// <summary>
		/// Initialise the notateXpress controler /// </summary>
		/// <param name="DibHandle"></param>
		public void LayerControlIni(IntPtr DibHandle)
		{
			this.myDibHandle = DibHandle;
			// Any earlier controller is disposed, so references to its layers stop working.
			if(layerControl != null)
				layerControl.Dispose();
			layerControl = new NotateXpress();
			layerControl.ClientWindow = myDibHandle;
			layerControl.ImagXpressSave = true;
			m_saveOptions.AllLayers = true;
			// Every reinitialisation, including the one inside LayerRebuild, sets this flag back
			// to true.
			mainLayerCreated=true;
		}
		/// <summary>
		/// Put the layers back in order if the privacy layer was added
		/// </summary>
		private void LayerRebuild()
		{
			Layer[] orderedLayers = new Layer[this.CountOfAllLayers];
			NotateXpress  tempControler = new NotateXpress();
			tempControler.ClientWindow = this.myDibHandle;
			DataView layerSet = dst1.FindLayerSet();
			int upperLimit = CountOfAllLayers;
			// The layers are copied into a temporary controller in the row order of FindLayerSet,
			// which gives the new layer order.
			foreach(DataRowView layerView in layerSet)
			{
				for (int i=0;i<upperLimit;i++)
				{
					if (layerControl.Layers[i].Name == layerView["ID"].ToString())
					{
						layerControl.Layers[i].Copy();
						// DoEvents lets the clipboard copy finish. The loop then waits with no
						// timeout until paste is possible, so a copy that never lands hangs the
						// UI.
						System.Windows.Forms.Application.DoEvents();
						do 
						{
						} 				
						while(!layerControl.Layers.IsPasteAvailable);
						tempControler.Layers.Paste();
						// Setting i to upperLimit stops the search once the matching layer is
						// found.
						i = upperLimit;
					}
				}	
			}
			byte[] imageLayers = tempControler.Layers.SaveToByteArray(this.m_saveOptions);
			tempControler.Dispose();
			// The controller is rebuilt from scratch and the reordered bytes are loaded into it.
			LayerControlIni(myDibHandle);
			layerControl.Layers.FromByteArray(imageLayers, this.m_loadOptions);
			layerControl.Layers[0].Select();
		}
		/// <summary>
		/// delete the notateXpress Controler 
		/// </summary>
		public void ResetLayerControl()
		{
			if (this.layerControl != null)
			{
				this.layerControl.Dispose();
				layerControl = null;
			}
			this.countOfPrivacyLayers = 0;
		}
		/// <summary>
		/// Get the count of all layers excluding the privacy
		/// </summary>
		public Int32 CountOfRegLayers
		{
			get
			{
				// This assumes at most one privacy layer, as countOfPrivacyLayers is only ever 0
				// or 1.
				return layerControl.Layers.Count - countOfPrivacyLayers;
			}
		}
		/// <summary>
		/// The count of layers 
		/// </summary>
		public Int32 CountOfAllLayers
		{
			get
			{
				return layerControl.Layers.Count;
			}
		}
		/// <summary>
		/// Return the layer control
		/// </summary>
		public PegasusImaging.WinForms.NotateXpress8.NotateXpress LayerControl
		{
			get
			{
				return this.layerControl;
			}
		}

		/// <summary>
		/// Select the layer tool from the main form to act upon the current layer
		/// </summary>
		/// <param name="LayerTool"></param>
		public void SelectLayerTool(M20GlobalVaribles.g_LayerTools LayerTool)
		{
			// Tools are chosen only when a layer exists, because Selected() is used with no null
			// check.
			if (this.CountOfAllLayers >= 1)
			{
				switch (LayerTool)
				{
					case M20GlobalVaribles.g_LayerTools.Select:
						layerControl.Layers.Selected().Toolbar.Selected = PegasusImaging.WinForms.NotateXpress8.AnnotationTool.NX_TOOL_SELECT;
						break;
					case M20GlobalVaribles.g_LayerTools.Square:
						layerControl.Layers.Selected().Toolbar.Selected = PegasusImaging.WinForms.NotateXpress8.AnnotationTool.NX_TOOL_RECTANGLE;
						break;
					case M20GlobalVaribles.g_LayerTools.Elipse:
						layerControl.Layers.Selected().Toolbar.Selected = PegasusImaging.WinForms.NotateXpress8.AnnotationTool.NX_TOOL_ELLIPSE;
						break;
					case M20GlobalVaribles.g_LayerTools.Text:
						layerControl.Layers.Selected().Toolbar.Selected = PegasusImaging.WinForms.NotateXpress8.AnnotationTool.NX_TOOL_TEXT;
						break;
					case M20GlobalVaribles.g_LayerTools.Line:
						layerControl.Layers.Selected().Toolbar.Selected = PegasusImaging.WinForms.NotateXpress8.AnnotationTool.NX_TOOL_LINE;
						break;
					case M20GlobalVaribles.g_LayerTools.FreeHand:
						layerControl.Layers.Selected().Toolbar.Selected = PegasusImaging.WinForms.NotateXpress8.AnnotationTool.NX_TOOL_FREEHAND;
						break;
				}
			}
		}
		/// <summary>
		/// Event has fired to say Data Access is closing or closed
		/// </summary>
		private void dst1_M20ApplicationClosing(object sender, EventArgs e)
		{
			if (this.layerControl != null)
			{
				// The control may already be torn down during shutdown, so errors from Dispose are
				// ignored.
				try
				{
					this.layerControl.Dispose();
					this.layerControl = null;
				}
				catch(Exception)
				{
                    // ignored
                }
            }
		}
		/// <summary>
		/// Export out the image as a jpg
		/// </summary>
		/// <param name="imageXView1"></param>
		/// <param name="FileToSaveAs"></param>
		public void JPGExport(PegasusImaging.WinForms.ImagXpress8.Processor imageXView1, string FileToSaveAs)
		{
			PegasusImaging.WinForms.ImagXpress8.SaveOptions ImageXSaveOptions;// create a save options object to be passed to the Save() method
			ImageXSaveOptions = new PegasusImaging.WinForms.ImagXpress8.SaveOptions();// initialize a new save options object
			// Any existing file is removed first; File.Delete does nothing when the file does not
			// exist.
			File.Delete(FileToSaveAs);//remove first if already exists
			ImageXSaveOptions.Format = PegasusImaging.WinForms.ImagXpress8.ImageXFormat.Jpeg;
			ImageXSaveOptions.Annotations.Save = true;
			if (this.layerControl != null)
				layerControl.Layers.Brand(24);
			imageXView1.Image.Save(FileToSaveAs,ImageXSaveOptions);
			// Each export is written to the record history together with the target path.
			dst1.UpdateRecordHistory(M20GlobalVaribles.g_RecordUpdateType.ExportImage, FileToSaveAs);
	
		}
		/// <summary>
		/// Print the image with a watermark or details
		/// </summary>
		/// <param name="imageXView1"></param>
		/// <param name="ev"></param>
		/// <param name="Watermark"></param>
		/// <param name="PrintInformation"></param>
		public void PrintImage(ImageXView imageXView1, PrintPageEventArgs ev,bool Watermark, bool PrintInformation)
		{
			// The bounds are in hundredths of an inch; trimming 50 takes half an inch off the
			// width and the height.
			Rectangle bounds = new Rectangle(ev.PageBounds.Left, //printer x location in hundredths of an inch from upper left
				ev.PageBounds.Top, //printer y location in hundredths of an inch from upper left 
				ev.PageBounds.Width - 50, //printer range for output in hundredths of an inch
				ev.PageBounds.Height - 50);//printer range for output in hundredths of an inch
			
			//watermark the image
			if (PrintInformation)
			{
				printWithWatermark(imageXView1,ev);
				printWithInformation(imageXView1, ev);
			}
			else
			{
				if (Watermark)
				{
					printWithWatermark(imageXView1,ev);
				}
			}
			imageXView1.Print(ev.Graphics,bounds);
			// One page per print event.
			ev.HasMorePages=false;

			//take off the watermark
			if (PrintInformation)
			{
				this.DeleteCurrentLayer();
				LayerControl.Layers[this.CountOfAllLayers-1].Select();
				this.DeleteCurrentLayer();
			}
			else
			{
				if (Watermark)
				{
					this.DeleteCurrentLayer();
				}
			}

		}

		/// <summary>
		/// Add and remove a watermark
		/// </summary>
		private void printWithWatermark(ImageXView imageXView1, PrintPageEventArgs ev)
		{
			//create the watermark
			Rectangle boundingRect = new Rectangle(100, (imageXView1.Image.ImageXData.Height - 100)/2, imageXView1.Image.ImageXData.Width - 200,  imageXView1.Image.ImageXData.Height/2);  
			TextTool textAnnotationTool = new TextTool();
			
			textAnnotationTool.TextJustification = TextJustification.Center; 
			Font font = new Font(FontFamily.GenericSerif, 80);
			textAnnotationTool.TextFont = font;  
			textAnnotationTool.TextColor = Color.Gray;
			string watermarkText = dst1.GetResourceString(LORLANIX.MDAS.Global.M20GlobalVaribles.T_CONF_COPY);
			textAnnotationTool.Text = watermarkText;
			textAnnotationTool.BoundingRectangle = boundingRect;
			textAnnotationTool.BackStyle = BackStyle.Transparent;   

			// Printing with no layer set loaded creates a controller on the view's handle.
			if (layerControl == null)
				LayerControlIni(imageXView1.Handle);
			CreateNewLayer("ForPrinting");
			//now add the annotations
			layerControl.Layers[this.CountOfAllLayers-1].Elements.Add(textAnnotationTool);
		}
		
		/// <summary>
		/// Add and remove a watermark containing the image and print information
		/// </summary>
		private void printWithInformation(ImageXView imageXView1, PrintPageEventArgs ev)
		{
			//create the watermark
			Rectangle boundingRect = new Rectangle(100, imageXView1.Image.ImageXData.Height-150 , imageXView1.Image.ImageXData.Width - 200,  imageXView1.Image.ImageXData.Height);  
			TextTool textAnnotationTool = new TextTool();
			
			textAnnotationTool.TextJustification = TextJustification.Center; 
			Font font = new Font(FontFamily.GenericSerif, 14);
			textAnnotationTool.TextFont = font;  
			textAnnotationTool.TextColor = Color.Gray;
			// The text is built before its own layer exists. At that point the count includes the
			// watermark layer, and the minus one leaves it out.
			string watermarkText = this.PrintInformationText();
			textAnnotationTool.Text = watermarkText;
			textAnnotationTool.BoundingRectangle = boundingRect;
			textAnnotationTool.BackStyle = BackStyle.Transparent;   

			if (layerControl == null)
				LayerControlIni(imageXView1.Handle);
			CreateNewLayer("ForPrinting");
			//now add the annotations
			layerControl.Layers[this.CountOfAllLayers-1].Elements.Add(textAnnotationTool);
		}
		/// <summary>
		/// Construct the information line for the print edition
		/// </summary>
		/// <returns></returns>
		private string PrintInformationText()
		{
			StringBuilder watermarkText = new StringBuilder("Printed by: " + securityMain.M20_UserDescription + "  Date printed: ");
			// CountOfAllLayers - 1 skips the temporary watermark layer; see printWithInformation.
			watermarkText.Append(System.DateTime.Now.ToLocalTime() + "  Number of layers: " + (this.CountOfAllLayers - 1));
			return watermarkText.ToString();
		}
		/// <summary>
		/// Calculate the printer bounds
		/// </summary>
		/// <param name="e"></param>
		private void PrinterBounds(PrintPageEventArgs e)
		{
			IntPtr hDC = e.Graphics.GetHdc();
			Int32 mOffsetX  = GetDeviceCaps(hDC, PHYSICALOFFSETX); // X-Offset into printer's physical printable area.
			Int32 mOffsetY  = GetDeviceCaps(hDC, PHYSICALOFFSETY); // Y-Ofsfet into printer's physical printable area.
			e.Graphics.ReleaseHdc(hDC);
			//get offsets and adjust them according to Graphics.PageUnit
			mOffsetX  = (Int32)(mOffsetX * 100d / e.Graphics.DpiX);
			mOffsetY =  (Int32)(mOffsetY * 100d / e.Graphics.DpiY);
			//update the margin region.
			e.MarginBounds.Offset(-mOffsetX, -mOffsetY);
		}
		/// <summary>
		/// Lock the current record
		/// </summary>
		public void LockRecord()
		{
			// This toggles: a locked record is unlocked and its date and 4823 are cleared; an
			// unlocked record is locked to the current user with today's date.
			if (dst1.FindFieldDataEntered("4821","1") != "")
			{
				dst1.ChangeFieldValue("4821","1","0","");
				dst1.ChangeFieldValue("4822","1","");
				dst1.ChangeFieldValue("4823","1","");
			}
			else
			{
				dst1.SetLookups("4821","1", dst1.UserID);
				dst1.ChangeFieldValue("4822","1",System.DateTime.Now.Date.ToShortDateString());
				dst1.ChangeFieldValue("4823","1","");
			}
			
			// Field visibility is refreshed to match the new lock state.
			FD_4821_RecordLock();
		}

		/// <summary>
		/// Check the web page exist and return if found
		/// </summary>
		/// <param name="url"></param>
		/// <returns></returns>
		public bool CheckWebPageExists(string url)
		{
			bool ret = false;
			bool checkValidUrl = false;
			try
			{
				Uri testUri = new Uri(url);
				checkValidUrl = true;
			}
			catch(Exception)
			{
					
			}
			// Only absolute http or https addresses are checked; anything else is reported as not
			// found.
			if(checkValidUrl && !url.StartsWith("http://") && !url.StartsWith("https://"))
				checkValidUrl = false;
			if( checkValidUrl)
			{
				try
				{
					// A file scheme form of the address is tried first. Only when that fails is a
					// real HTTP request made.
					FileWebRequest webRequest = (FileWebRequest)WebRequest.Create(url.Replace("http","file"));
					FileWebResponse webResponse =(FileWebResponse) webRequest.GetResponse();
					webResponse.Close();
					ret = true;
				}
				catch(Exception)
				{
					//eat the error if it's not a file
				}
				if(!ret)
					ret = checkWebPageExists(url);
			}
			// The field is set directly, not through CurrentFilePathName, so no file is read here.
			// A failed check clears the path.
			if (ret)
				filePath = url;
			else
				filePath="";
			return ret;
		}
		/// <summary>
		/// Check the web page exists private function
		/// </summary>
		/// <param name="url"></param>
		/// <returns></returns>
		private bool checkWebPageExists(string url)
		{
			bool ret = false;
			try
			{
				HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
				HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();
				webResponse.Close();
				ret = true;
			}
			catch(WebException webEx)
			{
				//if there is a windows authentication drop through and assume the url is correct
				if (webEx.Message.LastIndexOf("(401)") >= 0)
					ret = true;		
				else
					System.Console.WriteLine("\nThe following Exception was raised : {0}",webEx.Message);						
			}

			return ret;
		}
		/// <summary>
		/// Constructor
		/// </summary>
		public MDASProcess()
		{
			m_loadOptions = new PegasusImaging.WinForms.NotateXpress8.LoadOptions();
			m_saveOptions = new PegasusImaging.WinForms.NotateXpress8.SaveOptions();
			mainLayerCreated=false; 
			mainImageUpdated=false;
			countOfPrivacyLayers = 0;
			filePath="";
			// IntPtr zero means no image handle yet, so new layers skip setting the DibHandle.
			this.myDibHandle = IntPtr.Zero;
			this.canSaveLayer = false;
		}	

	}
}
