// Stand-in for the team server's work item WinForms controls
// (Microsoft.TeamFoundation.WorkItemTracking.Controls), written from this project's calls: a grid
// listing a query's work items and a form editing one work item's fields. Properties only the
// designer sets are plain.
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace Microsoft.TeamFoundation.WorkItemTracking.Controls
{
    /// <summary>
    /// Lists a work item collection, one row per work item in the collection's order and one
    /// column per field the query selected. Rows can't be re-sorted, so row i is always item i.
    /// </summary>
    public class WorkItemResultGrid : DataGridView
    {
        private WorkItemCollection workItems;

        public WorkItemCollection WorkItemCollection
        {
            get => workItems;
            set
            {
                Rows.Clear();
                Columns.Clear();
                workItems = value;
                Fill();
            }
        }

        public bool BoldDirtyItems { get; set; }

        public bool DisplayIsDirtyColumn { get; set; }

        public bool DisplayRowHeader { get; set; }

        public int PauseBeforeFill { get; set; }

        public object ResultOptions { get; set; }

        public Color SortBackcolor { get; set; }

        public Color SortForecolor { get; set; }

        public bool StretchLastColumn { get; set; }

        public object ValueProvider { get; set; }

        public bool VirtualThumbTracking { get; set; }

        public void LoadFromWiql(WorkItemStore store, string wiql) => WorkItemCollection = store.Query(wiql);

        /// <summary>
        /// Shows the work items' current values again, e.g. after they were saved. The rows stay
        /// as they are; the package passes true for all three flags and they are not told apart.
        /// </summary>
        public void RefreshGrid(bool columns, bool values, bool selection) => ShowValues();

        protected override void OnCellValueNeeded(DataGridViewCellValueEventArgs e)
        {
            e.Value = CellValue(e.RowIndex, e.ColumnIndex);
            base.OnCellValueNeeded(e);
        }

        private void Fill()
        {
            if (workItems == null)
            {
                return;
            }

            foreach (FieldDefinition field in workItems.DisplayFields)
            {
                Columns.Add(new DataGridViewTextBoxColumn { HeaderText = field.Name, SortMode = DataGridViewColumnSortMode.NotSortable });
            }

            if (workItems.Count == 0 || Columns.Count == 0)
            {
                return;
            }

            Rows.Add(workItems.Count);
            ShowValues();
        }

        // In virtual mode the grid asks for each value (OnCellValueNeeded) as it paints.
        private void ShowValues()
        {
            if (VirtualMode)
            {
                Invalidate();
                return;
            }

            foreach (DataGridViewRow row in Rows)
            {
                foreach (DataGridViewCell cell in row.Cells)
                {
                    cell.Value = CellValue(row.Index, cell.ColumnIndex);
                }
            }
        }

        private object CellValue(int row, int column)
        {
            if (workItems == null || row >= workItems.Count || column >= workItems.DisplayFields.Count)
            {
                return null;
            }

            string name = workItems.DisplayFields[column].ReferenceName;
            FieldCollection fields = workItems[row].Fields;
            return fields.Contains(name) ? fields[name].Value : null;
        }
    }

    /// <summary>
    /// Shows the fields of Item as labelled text boxes; typing in a box sets the field, which
    /// raises the work item's FieldChanged. Fields the server sets are read-only.
    /// </summary>
    public class WorkItemFormControl : UserControl
    {
        private readonly TableLayoutPanel layout = new TableLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true, ColumnCount = 2 };
        private WorkItem item;

        public WorkItemFormControl()
        {
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            Controls.Add(layout);
        }

        public WorkItem Item
        {
            get => item;
            set
            {
                item = value;
                ShowFields();
            }
        }

        public object FormDefinition { get; set; }

        public string LayoutTargetName { get; set; }

        public bool ReadOnly { get; set; }

        public IServiceProvider ServiceProvider { get; set; }

        public object StatusHandler { get; set; }

        public Color UserActionRequiredBackColor { get; set; }

        public Color UserActionRequiredForeColor { get; set; }

        private void ShowFields()
        {
            layout.SuspendLayout();
            foreach (Control control in layout.Controls.Cast<Control>().ToList())
            {
                control.Dispose();
            }

            layout.RowCount = 0;
            if (item != null)
            {
                foreach (Field field in item.Fields)
                {
                    TextBox box = new TextBox
                    {
                        Name = field.Name,
                        Text = Convert.ToString(field.Value, CultureInfo.CurrentCulture),
                        ReadOnly = ReadOnly || field.Definition.IsReadOnly,
                        Dock = DockStyle.Fill
                    };
                    box.TextChanged += (sender, e) => field.Value = box.Text;
                    layout.Controls.Add(new Label { Text = field.Name, AutoSize = true, Anchor = AnchorStyles.Left }, 0, layout.RowCount);
                    layout.Controls.Add(box, 1, layout.RowCount++);
                }
            }

            layout.ResumeLayout();
        }
    }

    public class WorkItemInformationBar : InformationBar
    {
    }
}
