using System;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace Vsip.VSIntegrate
{
  /// <summary>
  /// Grid that forwards the first selected row's work item to an opener, so a separate details
  /// control can show it.
  /// </summary>
  internal class EAWorkItemGrid : Microsoft.TeamFoundation.WorkItemTracking.Controls.WorkItemResultGrid
  {

    public IResultOpener ResultOpener;
    private IContainer components;

    public EAWorkItemGrid() : base()
    {
      // This call required by the Form Designer.
      InitializeComponent();
    }


    protected override void OnSelectionChanged(EventArgs e)
    {
      base.OnSelectionChanged(e);
      try
      {
        // Both counts are checked because selection can change while the result collection is
        // empty or being reloaded.
        if (SelectedRows.Count > 0)
        {
          if (WorkItemCollection.Count > 0)
          {
            // The row index is used directly as the index into WorkItemCollection, so grid rows
            // must stay in the same order as the collection.
            OpenItem(WorkItemCollection[SelectedRows[0].Index]);
          }
        }
      }
      catch (Exception ex)
      {
        // Errors are logged and not rethrown, so a failed open does not break grid selection.
        Exceptions.Error(ex);
      }
    }


    ///<summary>
    /// OpenItem Called to open and display a WorkItem (or Query Definition)
    /// in the associated details control.
    ///</summary>
    ///<param name="item"></param>
    ///<param name="wit"></param>
    private void OpenItem(WorkItem item, WorkItemType wit = null)
    {
      // With no opener assigned, selecting a row does nothing.
      if (ResultOpener != null)
      {
        ResultOpener.Open(item, wit);
      }

    }



    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if ((components != null))
        {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
    }

    //NOTE: The following procedure is required by the Component Designer
    //It can be modified using the Component Designer.  Do not modify it using the code editor.
    private void InitializeComponent()
    {
      components = new System.ComponentModel.Container();
    }

    /// <summary>
    /// Implemented by whatever hosts the grid, to display the chosen work item.
    /// </summary>
    internal interface IResultOpener
    {

      void Open(WorkItem item, WorkItemType wit);

    }
  }
}
