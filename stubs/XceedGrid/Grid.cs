// Stand-in for the Xceed Grid for .NET control (Xceed.Grid), which cannot be had here.
// A working replacement with only the members MDAS calls. It binds a DataView and shows it in a
// hosted WinForms DataGridView: one Column per DataColumn (found by field name), one DataRow per
// row of the view in the view's order, live cell values, row visibility, grouping by a field with
// group header rows, selection (one or several rows), the current row, double-clicks on data
// cells through the DataRowTemplate's cells, and WidthChanged / VisibleIndexChanged /
// SelectedRowsChanged whether a change comes from code or from the user.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xceed.Grid.Collections;

namespace Xceed.UI
{
    public enum UIStyle { System, WindowsClassic }
}

namespace Xceed.Grid
{
    /// <summary>Holds the licence key string; nothing checks it.</summary>
    public static class Licenser
    {
        public static string LicenseKey { get; set; }
    }

    public enum AutoHeightMode { None, ActiveCells, ControlHeight, Word, WordWrap, Wrap }
    public enum HorizontalAlignment { Left, Center, Right }
    public enum ScrollDirection { Top, Bottom }
    public enum VerticalDirection { Up, Down, PageUp, PageDown }

    public class VisualGridElementStyle { }

    public class FixedColumnSplitter
    {
        /// <summary>
        /// Visible is only stored in this stub and no splitter is ever drawn, whereas Xceed Grid
        /// shows or hides its fixed column splitter with this property.
        /// </summary>
        public bool Visible { get; set; } = true;
    }

    public class GridElement
    {
        internal GridControl Grid;

        public virtual void BringIntoView()
        {
            Grid?.ShowRow(this as Row);
        }
    }

    public class RowSelector
    {
        internal RowSelector(Row row) { Row = row; }
        public Row Row { get; }
    }

    public class Row : GridElement
    {
        bool visible = true;
        RowSelector selector;

        public bool Visible
        {
            get { return visible; }
            set { visible = value; Grid?.RowVisibilityChanged(this); }
        }
        public bool ReadOnly { get; set; }
        public bool CanBeSelected { get; set; } = true;
        public bool CanBeCurrent { get; set; } = true;
        public bool AllowCellNavigation { get; set; } = true;
        public AutoHeightMode AutoHeightMode { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        /// <summary>
        /// Font, HorizontalAlignment and AutoHeightMode are only stored on the row in this stub and
        /// never reach the hosted view, whereas Xceed Grid draws and sizes rows with them.
        /// </summary>
        public Font Font { get; set; } = Control.DefaultFont;
        public Color BackColor { get; set; } = Color.Empty;
        public RowSelector RowSelector => selector ?? (selector = new RowSelector(this));
    }

    public class Cell
    {
        Color backColor = Color.Empty;
        object value;

        internal Column ParentColumn;
        internal CellRow ParentRow;

        public virtual object Value
        {
            get { return value; }
            set { this.value = value; }
        }
        public Color BackColor
        {
            get { return backColor; }
            set { backColor = value; ParentRow?.Grid?.RefreshRow(ParentRow); }
        }
        /// <summary>
        /// Font and HorizontalAlignment are only stored on the cell in this stub, whereas Xceed
        /// Grid draws the cell with them; of the cell's display properties, only Value and
        /// BackColor reach the hosted view.
        /// </summary>
        public Font Font { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
    }

    /// <summary>A cell of a data row: its value is read from, and written to, the bound row.</summary>
    public class DataCell : Cell
    {
        internal DataCell Template;
        public event EventHandler DoubleClick;

        public override object Value
        {
            get
            {
                var source = (ParentRow as DataRow)?.Source;
                return source == null || source.RowState == DataRowState.Detached || source.RowState == DataRowState.Deleted
                    ? base.Value : source[ParentColumn.FieldName];
            }
            set
            {
                var source = (ParentRow as DataRow)?.Source;
                if (source == null) base.Value = value; else source[ParentColumn.FieldName] = value;
            }
        }

        internal void RaiseDoubleClick(object sender)
        {
            DoubleClick?.Invoke(sender, EventArgs.Empty);
        }
    }

    public class CellRow : Row
    {
        public CellList Cells { get; } = new CellList();
    }

    public class DataRow : CellRow, ISupportInitialize
    {
        internal System.Data.DataRow Source;
        internal Group Group;

        /// <summary>
        /// WordWrap is only stored in this stub and has no effect on how cell text is shown,
        /// whereas Xceed Grid wraps the row's text when it is set.
        /// </summary>
        public bool WordWrap { get; set; }

        /// <summary>The group the row is in; the grid's own root group when it is not grouped.</summary>
        public Group ParentGroup => Group ?? Grid?.RootGroup;

        public void BeginInit() { }
        public void EndInit() { }
    }

    public class ColumnManagerRow : CellRow, ISupportInitialize
    {
        public void BeginInit() { }
        public void EndInit() { }
    }

    public class GroupByRow : Row { }

    public class GroupManagerRow : Row
    {
        public string TitleFormat { get; set; } = "%GroupTitle%";
    }

    public class Group
    {
        bool collapsed;
        internal GridControl Grid;
        internal object Key;
        internal readonly List<DataRow> Rows = new List<DataRow>();

        public string GroupBy { get; set; }
        public RowList HeaderRows { get; } = new RowList();

        public bool Collapsed
        {
            get { return collapsed; }
            set { collapsed = value; Grid?.Rebuild(); }
        }

        public void Expand()
        {
            Collapsed = false;
        }

        internal string Title
        {
            get
            {
                var header = HeaderRows.OfType<GroupManagerRow>().FirstOrDefault();
                return (header?.TitleFormat ?? "%GroupTitle%").Replace("%GroupTitle%", Convert.ToString(Key));
            }
        }
    }

    public class Column
    {
        string title;
        bool visible = true;
        int width = 100;
        int visibleIndex;
        internal GridControl Grid;
        internal DataGridViewTextBoxColumn View;

        internal Column(string fieldName, int index)
        {
            FieldName = fieldName;
            title = fieldName;
            visibleIndex = index;
        }

        public string FieldName { get; }
        public string FormatSpecifier { get; set; }
        public IFormatProvider FormatProvider { get; set; }
        public Color BackColor { get; set; } = Color.Empty;

        public string Title
        {
            get { return title; }
            set { title = value; Grid?.UpdateColumns(); }
        }
        public bool Visible
        {
            get { return visible; }
            set { visible = value; Grid?.UpdateColumns(); }
        }
        public int Width
        {
            get { return width; }
            set
            {
                if (width == value) return;
                width = value;
                Grid?.UpdateColumns();
                WidthChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        public int VisibleIndex
        {
            get { return visibleIndex; }
            set
            {
                if (visibleIndex == value) return;
                visibleIndex = value;
                Grid?.UpdateColumns();
                VisibleIndexChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler WidthChanged;
        public event EventHandler VisibleIndexChanged;
    }

    public class GridControl : UserControl, ISupportInitialize
    {
        readonly DataGridView view = new DataGridView();
        readonly List<DataRow> dataRows = new List<DataRow>();
        readonly List<Group> groups = new List<Group>();
        DataView source;
        int initializing;
        bool syncing;
        Row currentRow;
        SelectionMode selectionMode = SelectionMode.MultiExtended;

        internal readonly Group RootGroup = new Group();

        public GridControl()
        {
            RootGroup.Grid = this;
            SelectedRows = new SelectedRowList(this);
            view.Dock = DockStyle.Fill;
            view.ReadOnly = true;
            view.AllowUserToAddRows = false;
            view.AllowUserToDeleteRows = false;
            view.AllowUserToOrderColumns = true;
            view.AutoGenerateColumns = false;
            view.RowHeadersVisible = false;
            view.EnableHeadersVisualStyles = false;
            view.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            view.SelectionChanged += View_SelectionChanged;
            view.CellDoubleClick += View_CellDoubleClick;
            view.ColumnWidthChanged += View_ColumnWidthChanged;
            view.ColumnDisplayIndexChanged += View_ColumnDisplayIndexChanged;
            Controls.Add(view);
        }

        /// <summary>
        /// AllowCellNavigation is only stored in this stub; the hosted view always selects whole
        /// rows, whereas Xceed Grid lets the user move between cells when this is true.
        /// </summary>
        public bool AllowCellNavigation { get; set; }
        public DataRow DataRowTemplate { get; set; } = new DataRow();
        public List<VisualGridElementStyle> DataRowTemplateStyles { get; } = new List<VisualGridElementStyle>();
        public FixedColumnSplitter FixedColumnSplitter { get; } = new FixedColumnSplitter();
        public RowList FixedHeaderRows { get; } = new RowList();
        public List<Group> GroupTemplates { get; } = new List<Group>();
        public ColumnList Columns { get; } = new ColumnList();
        public DataRowList DataRows => new DataRowList(dataRows);
        public IEnumerable<Group> Groups => groups;
        public SelectedRowList SelectedRows { get; }
        /// <summary>
        /// UIStyle, InactiveSelectionBackColor and InactiveSelectionForeColor are only stored in
        /// this stub and never change the hosted view's look, whereas Xceed Grid paints with them.
        /// </summary>
        public Xceed.UI.UIStyle UIStyle { get; set; }
        public Color InactiveSelectionBackColor { get; set; }
        public Color InactiveSelectionForeColor { get; set; }

        public Color SelectionBackColor
        {
            get { return view.DefaultCellStyle.SelectionBackColor; }
            set { view.DefaultCellStyle.SelectionBackColor = value; }
        }

        public SelectionMode SelectionMode
        {
            get { return selectionMode; }
            set { selectionMode = value; view.MultiSelect = value == SelectionMode.MultiExtended || value == SelectionMode.MultiSimple; }
        }

        public event EventHandler SelectedRowsChanged;

        public object DataSource
        {
            get { return source; }
            set
            {
                if (source != null) source.ListChanged -= Source_ListChanged;
                source = value as DataView ?? (value as DataTable)?.DefaultView;
                Columns.Items.Clear();
                DataRowTemplate.Cells.Items.Clear();
                if (source != null)
                {
                    foreach (DataColumn dataColumn in source.Table.Columns)
                    {
                        var column = new Column(dataColumn.ColumnName, Columns.Count) { Grid = this };
                        Columns.Items.Add(column);
                        DataRowTemplate.Cells.Items.Add(new DataCell { ParentColumn = column });
                    }
                    source.ListChanged += Source_ListChanged;
                }
                Rebuild();
            }
        }

        public Row CurrentRow
        {
            get { return currentRow; }
            set
            {
                currentRow = value;
                var viewRow = ViewRow(value);
                if (viewRow == null || !viewRow.Visible) return;
                var cell = viewRow.Cells.Cast<DataGridViewCell>().FirstOrDefault(c => c.OwningColumn.Visible);
                if (cell == null) return;
                syncing = true;
                try { view.CurrentCell = cell; }
                finally { syncing = false; }
                SyncSelection();
            }
        }

        public void BeginInit() { initializing++; }

        public void EndInit()
        {
            if (initializing > 0) initializing--;
            if (initializing == 0)
            {
                foreach (var header in FixedHeaderRows.OfType<ColumnManagerRow>())
                {
                    header.Cells.Items.Clear();
                    foreach (var column in Columns) header.Cells.Items.Add(new Cell { ParentColumn = column, ParentRow = header, Value = column.Title });
                }
                Rebuild();
            }
        }

        void ISupportInitialize.BeginInit() { BeginInit(); }
        void ISupportInitialize.EndInit() { EndInit(); }

        /// <summary>Removes the columns, rows, groups, header rows and data source.</summary>
        public void Clear()
        {
            if (source != null) source.ListChanged -= Source_ListChanged;
            source = null;
            Columns.Items.Clear();
            DataRowTemplate.Cells.Items.Clear();
            GroupTemplates.Clear();
            FixedHeaderRows.Clear();
            dataRows.Clear();
            groups.Clear();
            currentRow = null;
            SelectedRows.Items.Clear();
            Rebuild();
        }

        public void UpdateGrouping()
        {
            Rebuild();
        }

        public new void Scroll(ScrollDirection direction)
        {
            var rows = view.Rows.Cast<DataGridViewRow>().Where(r => r.Visible).ToList();
            if (rows.Count == 0) return;
            view.FirstDisplayedScrollingRowIndex = (direction == ScrollDirection.Top ? rows.First() : rows.Last()).Index;
        }

        public void MoveCurrentRow(VerticalDirection direction)
        {
            var rows = view.Rows.Cast<DataGridViewRow>().Where(r => r.Visible && r.Tag is DataRow).Select(r => (DataRow)r.Tag).ToList();
            if (rows.Count == 0) return;
            // PageUp and PageDown move a fixed ten visible data rows in this stub, whereas Xceed
            // Grid moves by a page of rows.
            int step = direction == VerticalDirection.Down ? 1 : direction == VerticalDirection.Up ? -1 : direction == VerticalDirection.PageDown ? 10 : -10;
            int index = rows.IndexOf(currentRow as DataRow);
            CurrentRow = rows[Math.Max(0, Math.Min(rows.Count - 1, index < 0 ? 0 : index + step))];
        }

        internal void ShowRow(Row row)
        {
            var viewRow = ViewRow(row);
            if (viewRow != null && viewRow.Visible) view.FirstDisplayedScrollingRowIndex = viewRow.Index;
        }

        internal void RowVisibilityChanged(Row row)
        {
            var viewRow = ViewRow(row);
            if (viewRow == null) return;
            if (!row.Visible && view.CurrentRow == viewRow)
            {
                syncing = true;
                try { view.CurrentCell = null; }
                finally { syncing = false; }
            }
            viewRow.Visible = row.Visible && !(row is DataRow dataRow && dataRow.ParentGroup.Collapsed);
        }

        internal void RefreshRow(Row row)
        {
            var viewRow = ViewRow(row);
            if (viewRow == null || !(row is DataRow dataRow)) return;
            foreach (var cell in dataRow.Cells.Where(c => c.ParentColumn.View != null))
            {
                var viewCell = viewRow.Cells[cell.ParentColumn.View.Index];
                viewCell.Value = cell.Value;
                viewCell.Style.BackColor = cell.BackColor;
            }
        }

        DataGridViewRow ViewRow(Row row)
        {
            return row == null ? null : view.Rows.Cast<DataGridViewRow>().FirstOrDefault(r => r.Tag == row);
        }

        void Source_ListChanged(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.ItemChanged && e.NewIndex >= 0 && e.NewIndex < dataRows.Count && initializing == 0)
                RefreshRow(dataRows[e.NewIndex]);
            else
                Rebuild();
        }

        /// <summary>Builds the data rows from the view (keeping the row objects of rows still there), the groups and the display.</summary>
        internal void Rebuild()
        {
            if (initializing > 0) return;
            var previous = dataRows.Where(r => r.Source != null).GroupBy(r => r.Source).ToDictionary(g => g.Key, g => g.First());
            dataRows.Clear();
            if (source != null)
            {
                foreach (DataRowView rowView in source)
                {
                    if (!previous.TryGetValue(rowView.Row, out DataRow row))
                    {
                        row = new DataRow
                        {
                            Grid = this,
                            Source = rowView.Row,
                            CanBeSelected = DataRowTemplate.CanBeSelected,
                            ReadOnly = DataRowTemplate.ReadOnly,
                            AutoHeightMode = DataRowTemplate.AutoHeightMode,
                        };
                        foreach (DataCell template in DataRowTemplate.Cells)
                            row.Cells.Items.Add(new DataCell { Template = template, ParentColumn = template.ParentColumn, ParentRow = row });
                    }
                    dataRows.Add(row);
                }
            }
            BuildGroups();
            UpdateColumns();
            BuildDisplay();
        }

        void BuildGroups()
        {
            var template = GroupTemplates.FirstOrDefault();
            var old = groups.ToDictionary(g => Convert.ToString(g.Key));
            groups.Clear();
            foreach (var row in dataRows) row.Group = null;
            if (template == null || source == null || !source.Table.Columns.Contains(template.GroupBy)) return;
            foreach (var byKey in dataRows.GroupBy(r => Convert.ToString(r.Source[template.GroupBy])).OrderBy(g => g.Key, StringComparer.CurrentCulture))
            {
                if (!old.TryGetValue(byKey.Key, out Group group))
                {
                    group = new Group { Grid = this, GroupBy = template.GroupBy, Key = byKey.Key };
                    foreach (var header in template.HeaderRows)
                    {
                        var manager = header as GroupManagerRow;
                        group.HeaderRows.Add(new GroupManagerRow { Grid = this, BackColor = header.BackColor, TitleFormat = manager?.TitleFormat ?? "%GroupTitle%", CanBeSelected = false, CanBeCurrent = false });
                    }
                }
                group.Rows.Clear();
                foreach (var row in byKey) { row.Group = group; group.Rows.Add(row); }
                groups.Add(group);
            }
        }

        internal void UpdateColumns()
        {
            if (initializing > 0) return;
            syncing = true;
            try
            {
                view.Columns.Clear();
                // Added in display order (visible ones by VisibleIndex), so no DisplayIndex is set.
                foreach (var column in Columns.OrderBy(c => c.Visible ? 0 : 1).ThenBy(c => c.VisibleIndex).ToList())
                {
                    column.View = new DataGridViewTextBoxColumn
                    {
                        Name = column.FieldName,
                        HeaderText = column.Title,
                        Visible = column.Visible,
                        Width = Math.Max(column.Width, 2),
                        SortMode = DataGridViewColumnSortMode.NotSortable,
                    };
                    column.View.DefaultCellStyle.Format = column.FormatSpecifier;
                    column.View.DefaultCellStyle.FormatProvider = column.FormatProvider;
                    if (!column.BackColor.IsEmpty) column.View.DefaultCellStyle.BackColor = column.BackColor;
                    view.Columns.Add(column.View);
                }
                var headerCell = FixedHeaderRows.OfType<ColumnManagerRow>().SelectMany(r => r.Cells).FirstOrDefault(c => !c.BackColor.IsEmpty);
                if (headerCell != null) view.ColumnHeadersDefaultCellStyle.BackColor = headerCell.BackColor;
            }
            finally { syncing = false; }
            BuildDisplay();
        }

        void BuildDisplay()
        {
            if (initializing > 0) return;
            syncing = true;
            try
            {
                view.Rows.Clear();
                if (view.Columns.Count == 0) return;
                if (groups.Count == 0)
                    foreach (var row in dataRows) AddViewRow(row);
                else
                    foreach (var group in groups)
                    {
                        var header = group.HeaderRows.FirstOrDefault();
                        int index = view.Rows.Add();
                        var viewRow = view.Rows[index];
                        viewRow.Tag = header;
                        var first = view.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).OrderBy(c => c.DisplayIndex).FirstOrDefault();
                        if (first != null) viewRow.Cells[first.Index].Value = group.Title;
                        viewRow.DefaultCellStyle.BackColor = header == null || header.BackColor.IsEmpty ? SystemColors.ControlLight : header.BackColor;
                        viewRow.DefaultCellStyle.Font = new Font(view.Font, FontStyle.Bold);
                        foreach (var row in group.Rows) AddViewRow(row);
                    }
                // The hosted view makes its first row current; here only CurrentRow is current.
                var current = ViewRow(currentRow);
                view.CurrentCell = current != null && current.Visible ? current.Cells.Cast<DataGridViewCell>().FirstOrDefault(c => c.OwningColumn.Visible) : null;
            }
            finally { syncing = false; }
            SyncSelection();
        }

        void AddViewRow(DataRow row)
        {
            int index = view.Rows.Add();
            var viewRow = view.Rows[index];
            viewRow.Tag = row;
            RefreshRow(row);
            viewRow.Visible = row.Visible && !row.ParentGroup.Collapsed;
        }

        /// <summary>Shows the rows of SelectedRows as selected in the hosted view.</summary>
        void SyncSelection()
        {
            syncing = true;
            try
            {
                for (int i = 0; i < view.Rows.Count; i++)
                {
                    var viewRow = view.Rows[i];
                    bool selected = viewRow.Tag is Row row && SelectedRows.Items.Contains(row) && viewRow.Visible;
                    if (viewRow.Selected != selected) viewRow.Selected = selected;
                }
            }
            finally { syncing = false; }
        }

        internal void SelectionChangedByCode()
        {
            SyncSelection();
            SelectedRowsChanged?.Invoke(this, EventArgs.Empty);
        }

        void View_SelectionChanged(object sender, EventArgs e)
        {
            if (syncing) return;
            if (selectionMode == SelectionMode.None)
            {
                SyncSelection();
                return;
            }
            var chosen = view.SelectedRows.Cast<DataGridViewRow>().OrderBy(r => r.Index).Select(r => r.Tag as Row)
                .Where(r => r is DataRow && r.CanBeSelected).ToList();
            if (chosen.Count == 0 || chosen.SequenceEqual(SelectedRows.Items))
            {
                SyncSelection();
                return;
            }
            if (view.CurrentRow?.Tag is DataRow current && current.CanBeCurrent) currentRow = current;
            SelectedRows.Items.Clear();
            SelectedRows.Items.AddRange(chosen);
            SelectionChangedByCode();
        }

        void View_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0) return;
            var row = view.Rows[e.RowIndex].Tag;
            if (row is DataRow dataRow && e.ColumnIndex >= 0)
            {
                var cell = (DataCell)dataRow.Cells[view.Columns[e.ColumnIndex].Name];
                cell.Template?.RaiseDoubleClick(cell);
            }
            else if (row is GroupManagerRow)
            {
                var group = groups.FirstOrDefault(g => g.HeaderRows.Contains((Row)row));
                if (group != null) group.Collapsed = !group.Collapsed;
            }
        }

        void View_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
        {
            if (syncing) return;
            var column = Columns.FirstOrDefault(c => c.View == e.Column);
            if (column != null) column.Width = e.Column.Width;
        }

        void View_ColumnDisplayIndexChanged(object sender, DataGridViewColumnEventArgs e)
        {
            if (syncing) return;
            BeginInvokeIfCreated(() =>
            {
                int position = 0;
                foreach (var column in Columns.Where(c => c.Visible && c.View != null).OrderBy(c => c.View.DisplayIndex).ToList())
                    column.VisibleIndex = position++;
            });
        }

        /// <summary>The hosted view's rows go first: Mono's DataGridView fails clearing columns over rows.</summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                syncing = true;
                view.Rows.Clear();
            }
            base.Dispose(disposing);
        }

        void BeginInvokeIfCreated(Action action)
        {
            if (IsHandleCreated) BeginInvoke(action); else action();
        }
    }
}

namespace Xceed.Grid.Collections
{
    public class ColumnList : IEnumerable<Column>
    {
        internal readonly List<Column> Items = new List<Column>();

        public int Count => Items.Count;
        public Column this[int index] => Items[index];
        public Column this[string fieldName] => Items.FirstOrDefault(c => c.FieldName == fieldName);
        public IEnumerator<Column> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class DataRowList : IEnumerable<DataRow>
    {
        readonly List<DataRow> items;
        internal DataRowList(List<DataRow> items) { this.items = items; }

        public int Count => items.Count;
        public DataRow this[int index] => items[index];
        public IEnumerator<DataRow> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class RowList : System.Collections.ObjectModel.Collection<Row> { }

    public class CellList : IEnumerable<Cell>
    {
        internal readonly List<Cell> Items = new List<Cell>();

        public int Count => Items.Count;
        public Cell this[int index] => Items[index];
        public Cell this[string fieldName] => Items.FirstOrDefault(c => c.ParentColumn?.FieldName == fieldName);
        public IEnumerator<Cell> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The selected rows; a change made here raises the grid's SelectedRowsChanged.</summary>
    public class SelectedRowList : IEnumerable<Row>
    {
        readonly GridControl grid;
        internal readonly List<Row> Items = new List<Row>();
        internal SelectedRowList(GridControl grid) { this.grid = grid; }

        public int Count => Items.Count;
        public Row this[int index] => Items[index];

        public void Add(Row row)
        {
            if (row == null || !row.CanBeSelected || Items.Contains(row)) return;
            if (grid.SelectionMode == SelectionMode.One) Items.Clear();
            Items.Add(row);
            grid.SelectionChangedByCode();
        }

        public void Clear()
        {
            if (Items.Count == 0) return;
            Items.Clear();
            grid.SelectionChangedByCode();
        }

        public IEnumerator<Row> GetEnumerator() => Items.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
