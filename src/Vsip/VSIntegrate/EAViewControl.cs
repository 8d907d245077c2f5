using System.Windows.Forms;

namespace Vsip.VSIntegrate
{
    /// <summary>
    /// The control EAView shows as its window. The model itself is shown in the project and
    /// diagram views, so this control has no content of its own.
    /// </summary>
    internal class EAViewControl : UserControl
    {
        public EAViewControl()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // EAViewControl
            // 
            this.Name = "EAViewControl";
            this.Size = new System.Drawing.Size(400, 300);
            this.ResumeLayout(false);
        }
    }
}
