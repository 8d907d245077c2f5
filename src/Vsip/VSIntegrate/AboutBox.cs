using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace Vsip.VSIntegrate
{
    /// <summary>
    /// Shows the product name and version. It neither makes nor accepts a key: the Enter Key button
    /// only closes the box with DialogResult.Yes, and the caller then opens the modelling tool's own
    /// key dialog, whose answer CheckLicence reads as before.
    /// </summary>
    internal class AboutBox : Form
    {
        private System.Windows.Forms.Label lblProductName;
        private System.Windows.Forms.Label lblVersion;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnEnterKey;

        public AboutBox()
        {
            InitializeComponent();
            this.Text = LanguageMap.ABOUT + " " + AssemblyProduct;
            this.lblProductName.Text = AssemblyProduct;
            this.lblVersion.Text = AssemblyProduct + LanguageMap.VERSION + " " + AssemblyVersion;
            this.btnOK.Text = LanguageMap.BUTTON_OK;
            // The key can only be entered in the tool's dialog, so the button is offered only
            // while the tool is connected and the loader has not yet accepted a licence.
            this.btnEnterKey.Visible = (VSIntegrate.theEARepository != null) && !VSIntegrate.theLoader.m_bIsLicensed;
        }

        /// <summary>
        /// The assembly's product name; without an AssemblyProduct attribute this is the name
        /// Control.ProductName falls back to.
        /// </summary>
        public string AssemblyProduct
        {
            get
            {
                object[] attributes = typeof(AboutBox).Assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                if (attributes.Length > 0 && !string.IsNullOrEmpty(((AssemblyProductAttribute)attributes[0]).Product))
                {
                    return ((AssemblyProductAttribute)attributes[0]).Product;
                }
                return ProductName;
            }
        }

        private string AssemblyVersion
        {
            get
            {
                return typeof(AboutBox).Assembly.GetName().Version.ToString();
            }
        }

        private void InitializeComponent()
        {
            this.lblProductName = new System.Windows.Forms.Label();
            this.lblVersion = new System.Windows.Forms.Label();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnEnterKey = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblProductName
            // 
            this.lblProductName.AutoEllipsis = true;
            this.lblProductName.Font = new System.Drawing.Font(SystemFonts.MessageBoxFont, FontStyle.Bold);
            this.lblProductName.Location = new System.Drawing.Point(12, 12);
            this.lblProductName.Name = "lblProductName";
            this.lblProductName.Size = new System.Drawing.Size(330, 20);
            this.lblProductName.TabIndex = 0;
            // 
            // lblVersion
            // 
            this.lblVersion.AutoEllipsis = true;
            this.lblVersion.Location = new System.Drawing.Point(12, 40);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new System.Drawing.Size(330, 20);
            this.lblVersion.TabIndex = 1;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(267, 76);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 2;
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // btnEnterKey
            // 
            this.btnEnterKey.DialogResult = System.Windows.Forms.DialogResult.Yes;
            this.btnEnterKey.Location = new System.Drawing.Point(161, 76);
            this.btnEnterKey.Name = "btnEnterKey";
            this.btnEnterKey.Size = new System.Drawing.Size(100, 23);
            this.btnEnterKey.TabIndex = 3;
            this.btnEnterKey.Text = "&Enter Key...";
            this.btnEnterKey.UseVisualStyleBackColor = true;
            // 
            // AboutBox
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnOK;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(354, 111);
            this.Controls.Add(this.lblProductName);
            this.Controls.Add(this.lblVersion);
            this.Controls.Add(this.btnEnterKey);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutBox";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ResumeLayout(false);
        }
    }
}
