/*
 * Hosts an EAProjectControl inside a Visual Studio tool window: the constructor sets the caption
 * and icon and builds the control, Window hands it to the shell, and Dispose closes the frame
 * before base cleanup.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace Vsip.VSIntegrate
{
    [Guid("bbd8e67b-9a3e-42e6-a6ea-4033ee481b9b")]
    class EAProjectView : ToolWindowPane
    {
        internal EAProjectControl m_Control;

        public EAProjectView()
            : base(null)
        {
            Caption = LanguageMap.PROJECT_VIEW_TITLE;

            base.BitmapResourceID = 301;
            base.BitmapIndex = 1;

           // Created once here; Window returns this same instance on every call.
           m_Control = new EAProjectControl();
            
        }

        public override IWin32Window Window
        {
            get { return m_Control; }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // Only on explicit disposal is the frame closed, saving any unsaved changes as it
                // closes.
                if (disposing)
                {
                    IVsWindowFrame windowFrame = (IVsWindowFrame)Frame;

                    if (windowFrame != null)
                        windowFrame.CloseFrame((uint)__FRAMECLOSE.FRAMECLOSE_SaveIfDirty);
                }
                base.Dispose(disposing);
            }
            catch (Exception ex)
            {
                // If CloseFrame throws, base.Dispose is skipped and the exception is only reported
                // as a warning, not rethrown.
                Exceptions.Warning(ex);
            }
        }
    }
}
