/*
 * Offers to save edited work items when the frame is about to be hidden; all other notifications
 * return S_OK.
 */
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using System.Windows.Forms;

namespace Vsip.VSIntegrate
{
	/// <summary>
	/// IVsWindowFrameNotify Wrapper Class
	/// </summary>
	internal class WindowFrameSinkTFS : IVsWindowFrameNotify3
	{

		public int OnClose(ref uint pgrfSaveOptions)
		{
			return (VSConstants.S_OK);
		}

		public int OnDockableChange(int fDockable, int x, int y, int w, int h)
		{
			return (VSConstants.S_OK);
		}

		public int OnMove(int x, int y, int w, int h)
		{
			return (VSConstants.S_OK);
		}

		public int OnShow(int fShow)
		{
			DialogResult result;
			__FRAMESHOW2 frameShow = (__FRAMESHOW2)fShow;
			if (frameShow == __FRAMESHOW2.FRAMESHOW_BeforeWinHidden)
			{
				if (EAWorkItemView.GetView().IsDirty())
				{
					result = MessageBox.Show("Save Changes to Work Item(s)?", "Save Item(s)", MessageBoxButtons.YesNo);
					if (result == DialogResult.Yes)
					{
						// After a save, the open views are refreshed so that they show the stored
						// items.
						EAWorkItemView.GetView().SaveWorkItems();
						VSIntegrate.theLoader.RefreshAnyOpenViews();
					}
				}
				// Edit mode is cleared on every hide, whether or not the items were dirty or
				// saved.
				EAWorkItemView.GetView().IsEditMode = false;
			}
			return (VSConstants.S_OK);
		}

		public int OnSize(int x, int y, int w, int h)
		{
			return (VSConstants.S_OK);
		}

	}
}
