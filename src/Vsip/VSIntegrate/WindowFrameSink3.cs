/*
 * Offers to save a modified diagram when its tool window frame is about to be hidden; every other
 * frame notification just returns S_OK. OnShow checks the shared diagram view's control for
 * unsaved changes, uses a per-user registry option to decide whether to prompt, saves on Yes, and
 * then clears the loaded diagram id.
 */
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.Win32;
using System;
using System.Windows.Forms;

namespace Vsip.VSIntegrate
{
	/// <summary>
	/// IVsWindowFrameNotify Wrapper Class
	/// </summary>
	internal class WindowFrameSink3 : IVsWindowFrameNotify3
	{
		// IVsWindowFrameNotify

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
			__FRAMESHOW2 frameShow;
			bool blnAskSave;
			DialogResult result;
			RegistryKey regKey;

			frameShow = (__FRAMESHOW2)fShow;
			// The null checks on the static view and its control come first, so IsModified is only
			// read when a diagram control exists.
			if (frameShow == __FRAMESHOW2.FRAMESHOW_BeforeWinHidden && (EAEditDiagramView.m_thisObj != null) && (EAEditDiagramView.m_thisObj.m_Control != null)
				&& EAEditDiagramView.m_thisObj.m_Control.axDiagramView1.IsModified)
			{
				blnAskSave = true;
				result = DialogResult.Yes;
				regKey = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Soltavex Systems\EA400\EA\OPTIONS");
				if (regKey != null)
				{
					// A missing value defaults to "0", which means the user is asked; a nonzero
					// value such as 1 skips the prompt, and the result stays Yes, so the diagram
					// is saved.
					blnAskSave = (Convert.ToInt32(regKey.GetValue("DGM_AUTOSAVE", "0")) == 0);
					regKey.Close();
				}
				if (blnAskSave)
				{
					result = MessageBox.Show(LanguageMap.DIAGRAM_MOD_SAVE, LanguageMap.SAVE_MODIFIED, MessageBoxButtons.YesNo);
				}
				if (result == DialogResult.Yes)
				{
					EAEditDiagramView.m_thisObj.m_Control.axDiagramView1.Save();
				}
				// Runs after either answer, including No.
				EAEditDiagramView.m_thisObj.m_Control.axDiagramView1.DiagramID = 0;
			}
			return (VSConstants.S_OK);
		}

		public int OnSize(int x, int y, int w, int h)
		{
			return (VSConstants.S_OK);
		}
	}
}
