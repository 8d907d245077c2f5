using Microsoft.VisualStudio.Shell;
using System.Windows.Forms;

namespace Vsip.VSIntegrate
{
    /// <summary>
    /// This class implements the tool window exposed by this package and hosts a user control.
    ///
    /// In Visual Studio tool windows are composed of a frame (implemented by the shell) and a pane, 
    /// usually implemented by the package implementer.
    ///
    /// This class derives from the ToolWindowPane class provided from the MPF in order to use its 
    /// implementation of the IVsWindowPane interface.
    /// </summary>
    internal class EAView : ToolWindowPane
    {
        /// <summary>
        /// Holds the user control that is shown as the pane's window.
        /// </summary>
        public EAViewControl m_Control;

        /// <summary>
        /// Passing null to the base means the pane is created without a service provider.
        /// </summary>
        public EAView() : base(null)
        {
            this.Caption = LanguageMap.EA_EDITOR_VIEW;
            m_Control = new EAViewControl();
        }

        /// <summary>
        /// The shell hosts whatever this returns, so it must stay the control created in the
        /// constructor.
        /// </summary>
        public override IWin32Window Window
        {
            get
            {
                return m_Control;
            }
        }
    }
}
