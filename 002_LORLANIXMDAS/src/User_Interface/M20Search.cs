/*
 * The user picks one of the SearchFields entries and types text, then presses Search or Return.
 * That queries MainDataAccess and binds the returned DataView to the grid, using
 * SearchDASUnscanned when SearchUnlinked is set and SearchDAS otherwise. After each bind every
 * column is hidden and date columns get the short-date format. Seven named columns are then shown
 * in a fixed order with resource-string titles. ControlDataStorage must be set before a search,
 * since it fills the field list and every title lookup goes through it.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using LORLANIX.MDAS.Data_Access;
using LORLANIX.MDAS.Global;

namespace LORLANIX.MDAS.User_Interface
{
	/// <summary>
	/// Finds visits by one search field and lists them; the chosen visit's UniversalID is what
	/// GetSelectedID returns. With SearchUnlinked every visit can be found, not only the visits
	/// that already hold documents.
	/// </summary>
	public class M20Search : UserControl
	{
		private MainDataAccess dst1;
		private ComboBox cboSearchField;
		private TextBox txtSearch;
		private Button btnSearch;
		private Panel pnlSearch;
		private Xceed.Grid.GridControl grdSearch;
		/// <summary>
		/// Shared by every date column, and its ShortDatePattern is reset from M20ShortDate on each
		/// search, which is the pattern the "d" specifier then uses.
		/// </summary>
		private System.Globalization.DateTimeFormatInfo FormatDate = new System.Globalization.DateTimeFormatInfo();

		/// <summary>
		/// The search fields offered, with the resource string that names each one.
		/// </summary>
		private static readonly object[,] SearchFields = {
			{ M20GlobalVaribles.g_SearchField.Chart, M20GlobalVaribles.T_CHART },
			{ M20GlobalVaribles.g_SearchField.LastName, M20GlobalVaribles.T_L_NAME },
			{ M20GlobalVaribles.g_SearchField.FirstName, M20GlobalVaribles.T_F_NAME },
			{ M20GlobalVaribles.g_SearchField.HCN, M20GlobalVaribles.T_HCN },
			{ M20GlobalVaribles.g_SearchField.Brithdate, M20GlobalVaribles.T_DOB },
			{ M20GlobalVaribles.g_SearchField.AdmitDate, M20GlobalVaribles.T_A_DATE },
			{ M20GlobalVaribles.g_SearchField.DischargeDate, M20GlobalVaribles.T_D_DATE } };

		public M20Search()
		{
			InitializeComponent();
		}

		public MainDataAccess ControlDataStorage
		{
			set
			{
				dst1 = value;
				cboSearchField.Items.Clear();
				// Row i of SearchFields becomes combo item i, so btnSearch_Click can use
				// SelectedIndex straight as a SearchFields row, and the two must stay in the same
				// order.
				for (int i = 0; i < SearchFields.GetLength(0); i++)
					cboSearchField.Items.Add(dst1.GetResourceString((int)SearchFields[i, 1]));
				// Selecting the first entry (Chart) means that, once the field list is filled, a
				// search always has a row of SearchFields to read.
				cboSearchField.SelectedIndex = 0;
			}
		}

		public bool SearchUnlinked { get; set; }

		/// <summary>
		/// Searches for the text in the chosen field and shows the visits found.
		/// </summary>
		private void Search(M20GlobalVaribles.g_SearchField SearchField, string SearchText)
		{
			DataView found = SearchUnlinked ? dst1.SearchDASUnscanned(SearchText, SearchField) : dst1.SearchDAS(SearchText, SearchField);
			grdSearch.BeginInit();
			grdSearch.Clear();
			grdSearch.DataSource = found;
			grdSearch.EndInit();
			FormatDate.ShortDatePattern = M20GlobalVaribles.M20ShortDate;
			foreach (Xceed.Grid.Column column in grdSearch.Columns)
			{
				// Hiding every column first leaves only the seven ShowColumn fields visible,
				// whatever else the search returns, and UniversalID stays in the grid for
				// GetSelectedID to read.
				column.Visible = false;
				if (found.Table.Columns[column.FieldName].DataType == typeof(DateTime))
				{
					column.FormatSpecifier = "d";
					column.FormatProvider = FormatDate;
				}
			}
			ShowColumn("ChartNumber", M20GlobalVaribles.T_CHART, 0);
			ShowColumn("LastName", M20GlobalVaribles.T_L_NAME, 1);
			ShowColumn("FirstName", M20GlobalVaribles.T_F_NAME, 2);
			ShowColumn("AdmitDate", M20GlobalVaribles.T_A_DATE, 3);
			ShowColumn("DischargeDate", M20GlobalVaribles.T_D_DATE, 4);
			ShowColumn("ModuleName", M20GlobalVaribles.T_MOD_NAME, 5);
			ShowColumn("Gender", M20GlobalVaribles.T_GENDER, 6);
		}

		private void ShowColumn(string FieldName, int TitleID, int Position)
		{
			// FieldName must be a column of the bound view, and Position sets the display order,
			// so the calls in Search put ChartNumber at 0 through Gender at 6.
			grdSearch.Columns[FieldName].Title = dst1.GetResourceString(TitleID);
			grdSearch.Columns[FieldName].VisibleIndex = Position;
			grdSearch.Columns[FieldName].Visible = true;
		}

		/// <summary>
		/// The UniversalID of the chosen visit, "" when none is chosen.
		/// </summary>
		public string GetSelectedID()
		{
			// The grid allows one selected row at most, so the first selected row is the chosen
			// visit.
			if (grdSearch.SelectedRows.Count == 0)
				return "";
			return ((Xceed.Grid.DataRow)grdSearch.SelectedRows[0]).Cells["UniversalID"].Value.ToString();
		}

		private void btnSearch_Click(object sender, EventArgs e)
		{
			// Column 0 of the chosen SearchFields row is the g_SearchField passed on, and the text
			// goes as typed, empty included.
			Search((M20GlobalVaribles.g_SearchField)SearchFields[cboSearchField.SelectedIndex, 0], txtSearch.Text);
		}

		private void txtSearch_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				// Return in the text box runs the same search as the button after the key is
				// marked handled.
				e.Handled = true;
				btnSearch_Click(sender, e);
			}
		}

		private void InitializeComponent()
		{
			this.pnlSearch = new Panel();
			this.cboSearchField = new ComboBox();
			this.txtSearch = new TextBox();
			this.btnSearch = new Button();
			this.grdSearch = new Xceed.Grid.GridControl();
			this.pnlSearch.SuspendLayout();
			this.SuspendLayout();
			this.cboSearchField.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cboSearchField.Location = new Point(3, 4);
			this.cboSearchField.Name = "cboSearchField";
			this.cboSearchField.Size = new Size(150, 21);
			this.cboSearchField.TabIndex = 0;
			this.txtSearch.Location = new Point(159, 4);
			this.txtSearch.Name = "txtSearch";
			this.txtSearch.Size = new Size(200, 20);
			this.txtSearch.TabIndex = 1;
			this.txtSearch.KeyDown += new KeyEventHandler(this.txtSearch_KeyDown);
			this.btnSearch.Location = new Point(365, 3);
			this.btnSearch.Name = "btnSearch";
			this.btnSearch.Size = new Size(75, 23);
			this.btnSearch.TabIndex = 2;
			this.btnSearch.Text = "Search";
			this.btnSearch.Click += new EventHandler(this.btnSearch_Click);
			this.pnlSearch.Controls.AddRange(new Control[] { this.cboSearchField, this.txtSearch, this.btnSearch });
			this.pnlSearch.Dock = DockStyle.Top;
			this.pnlSearch.Name = "pnlSearch";
			this.pnlSearch.Size = new Size(600, 30);
			this.grdSearch.Dock = DockStyle.Fill;
			this.grdSearch.Name = "grdSearch";
			this.grdSearch.SelectionMode = SelectionMode.One;
			this.grdSearch.TabIndex = 3;
			this.Controls.Add(this.grdSearch);
			this.Controls.Add(this.pnlSearch);
			this.Name = "M20Search";
			this.Size = new Size(600, 250);
			this.pnlSearch.ResumeLayout(false);
			this.pnlSearch.PerformLayout();
			this.ResumeLayout(false);
		}
	}
}
