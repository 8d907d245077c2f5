/*
 * Holds a single ActiveX diagram viewer that fills the control and resizes with it; BeginInit and
 * EndInit bracket its setup.
 */
using System.Windows.Forms;

namespace Vsip.VSIntegrate
{
    /// <summary>
    /// The diagram editor's control: hosts the modelling tool's diagram control, which
    /// EAEditDiagramView drives (Repository, DiagramID, IsModified, Save, StartOleDrag).
    /// </summary>
    internal class EAEditDiagramControl : UserControl
    {
        public AxEAViewer.AxDiagramView axDiagramView1;

        public EAEditDiagramControl()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.axDiagramView1 = new AxEAViewer.AxDiagramView();
            ((System.ComponentModel.ISupportInitialize)(this.axDiagramView1)).BeginInit();
            this.SuspendLayout();
            // 
            // axDiagramView1
            // 
            this.axDiagramView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.axDiagramView1.Location = new System.Drawing.Point(0, 0);
            this.axDiagramView1.Name = "axDiagramView1";
            this.axDiagramView1.Size = new System.Drawing.Size(400, 300);
            this.axDiagramView1.TabIndex = 0;
            // 
            // EAEditDiagramControl
            // 
            this.Controls.Add(this.axDiagramView1);
            this.Name = "EAEditDiagramControl";
            this.Size = new System.Drawing.Size(400, 300);
            ((System.ComponentModel.ISupportInitialize)(this.axDiagramView1)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
