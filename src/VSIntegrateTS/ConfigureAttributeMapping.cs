/*
 * Builds a fixed-size modal dialog whose prompt text comes from the Attribute setter. Picking an
 * entry enables OK through SelectedIndexChanged, and OK, a double-click on a selected entry,
 * Cancel or Escape end ShowDialog with the matching DialogResult.
 */
using System.Windows.Forms;
using System.Runtime.InteropServices;


namespace VSIntegrateTS
{
	/// <summary>
	/// Picks the model property a work item field maps to. The caller fills lbEaProperties and
	/// reads its SelectedItem after OK, so OK is only enabled while an entry is selected.
	/// </summary>
	[ComVisible(false)]
	public class ConfigureAttributeMapping : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblAttribute;
		public System.Windows.Forms.ListBox lbEaProperties;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		public ConfigureAttributeMapping()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The work item field being mapped.
		/// </summary>
		public string Attribute
		{
			// Write-only: the name is kept only in the label text, so 'Title' shows as Map work
			// item field 'Title' to: and cannot be read back.
			set { lblAttribute.Text = "Map work item field '" + value + "' to:"; }
		}

		private void lbEaProperties_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			btnOK.Enabled = (lbEaProperties.SelectedItem != null);
		}

		private void lbEaProperties_DoubleClick(object sender, System.EventArgs e)
		{
			if (lbEaProperties.SelectedItem != null)
			{
				this.DialogResult = System.Windows.Forms.DialogResult.OK;
			}
		}

		private void InitializeComponent()
		{
			this.lblAttribute = new System.Windows.Forms.Label();
			this.lbEaProperties = new System.Windows.Forms.ListBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblAttribute
			// 
			this.lblAttribute.AutoEllipsis = true;
			this.lblAttribute.Location = new System.Drawing.Point(12, 9);
			this.lblAttribute.Name = "lblAttribute";
			this.lblAttribute.Size = new System.Drawing.Size(260, 20);
			this.lblAttribute.TabIndex = 0;
			// 
			// lbEaProperties
			// 
			this.lbEaProperties.IntegralHeight = false;
			this.lbEaProperties.Location = new System.Drawing.Point(12, 32);
			this.lbEaProperties.Name = "lbEaProperties";
			this.lbEaProperties.Size = new System.Drawing.Size(260, 180);
			this.lbEaProperties.TabIndex = 1;
			this.lbEaProperties.SelectedIndexChanged += new System.EventHandler(this.lbEaProperties_SelectedIndexChanged);
			this.lbEaProperties.DoubleClick += new System.EventHandler(this.lbEaProperties_DoubleClick);
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Enabled = false;
			this.btnOK.Location = new System.Drawing.Point(116, 222);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 2;
			this.btnOK.Text = "OK";
			this.btnOK.UseVisualStyleBackColor = true;
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(197, 222);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 3;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			// 
			// ConfigureAttributeMapping
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(284, 257);
			this.Controls.Add(this.lblAttribute);
			this.Controls.Add(this.lbEaProperties);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ConfigureAttributeMapping";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Map Field";
			this.ResumeLayout(false);
		}
	}
}
