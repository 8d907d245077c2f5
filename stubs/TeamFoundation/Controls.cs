// Stand-in for the team server's work item WinForms controls
// (Microsoft.TeamFoundation.WorkItemTracking.Controls), written from this project's callers.
// Designer-set properties are plain; members that need the server throw NotImplementedException.
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace Microsoft.TeamFoundation.WorkItemTracking.Controls
{
    public class WorkItemResultGrid : DataGridView
    {
        public WorkItemCollection WorkItemCollection { get; set; }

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

        public void LoadFromWiql(WorkItemStore store, string wiql) => throw new NotImplementedException();

        public void RefreshGrid(bool flag1, bool flag2, bool flag3) =>
            throw new NotImplementedException();
    }

    public class WorkItemFormControl : UserControl
    {
        public WorkItem Item { get; set; }

        public object FormDefinition { get; set; }

        public string LayoutTargetName { get; set; }

        public bool ReadOnly { get; set; }

        public IServiceProvider ServiceProvider { get; set; }

        public object StatusHandler { get; set; }

        public Color UserActionRequiredBackColor { get; set; }

        public Color UserActionRequiredForeColor { get; set; }
    }

    public class WorkItemInformationBar : InformationBar
    {
    }
}
