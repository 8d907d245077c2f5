using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Vsip.VSIntegrate
{
    /// <summary>
    /// Asks whether to attach an existing model file or to create a new one. FilePath stays empty
    /// when the user cancels; ConnectAction is "open" or "create".
    /// </summary>
    internal class EAConnect : Form
    {
        /// <summary>
        /// A new model starts as a copy of the empty base model installed beside the modelling
        /// tool's executable; the solution can only add a file that exists.
        /// </summary>
        private const string BaseModelFileName = "EABase.eap";

        private System.Windows.Forms.Label lblOpen;
        private System.Windows.Forms.Button btnOpen;
        private System.Windows.Forms.Label lblCreate;
        private System.Windows.Forms.Button btnCreate;
        private System.Windows.Forms.Button btnCancel;

        private string m_FilePath = string.Empty;
        private string m_ConnectAction = string.Empty;

        public EAConnect()
        {
            InitializeComponent();
            this.Text = LanguageMap.ATTACH_UML_MODEL.TrimEnd('.');
            this.lblCreate.Text = LanguageMap.SELECT_THE_NAME_AND_LOCATION;
        }

        /// <summary>
        /// The model file to attach; empty when the dialog was cancelled.
        /// </summary>
        public string FilePath
        {
            get { return m_FilePath; }
        }

        /// <summary>
        /// "open" for an existing model, "create" for a model made by this dialog.
        /// </summary>
        public string ConnectAction
        {
            get { return m_ConnectAction; }
        }

        private void btnOpen_Click(object sender, EventArgs e)
        {
            try
            {
                OpenFileDialog dlg = new OpenFileDialog();
                dlg.Filter = LanguageMap.EA_FILES;
                dlg.CheckFileExists = true;
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    m_FilePath = dlg.FileName;
                    m_ConnectAction = "open";
                    this.DialogResult = DialogResult.OK;
                }
            }
            catch (Exception ex)
            {
                Exceptions.Error(ex);
            }
        }

        private void btnCreate_Click(object sender, EventArgs e)
        {
            try
            {
                SaveFileDialog dlg = new SaveFileDialog();
                dlg.Title = LanguageMap.SELECT_PATH_FOR_NEW_MODEL;
                dlg.Filter = LanguageMap.EA_FILES;
                dlg.DefaultExt = "eap";
                dlg.AddExtension = true;
                dlg.OverwritePrompt = true;
                if (dlg.ShowDialog(this) != DialogResult.OK)
                    return;

                // The solution can only add a file that exists, so the new model is written
                // before the dialog closes.
                string BaseModel = GetBaseModelPath();
                if (string.IsNullOrEmpty(BaseModel) || !File.Exists(BaseModel))
                {
                    Utils.Exclamation(LanguageMap.FILE_NOT_FOUND + ": " + BaseModelFileName);
                    return;
                }
                File.Copy(BaseModel, dlg.FileName, true);

                m_FilePath = dlg.FileName;
                m_ConnectAction = "create";
                this.DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                Exceptions.Error(ex);
            }
        }

        /// <summary>
        /// The base model beside the tool's executable, taken from the tool's COM registration
        /// (the key EALoader.StartEA starts the tool from). Empty when the tool is not registered.
        /// </summary>
        private static string GetBaseModelPath()
        {
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(@"CLSID\{3A9E4F92-8D27-495B-8B22-1D702B3F0C83}\LocalServer32"))
            {
                if (key == null)
                    return string.Empty;
                string Server = Convert.ToString(key.GetValue("")).Trim();
                // The registered command may be quoted and carry arguments.
                if (Server.StartsWith("\""))
                {
                    int end = Server.IndexOf('"', 1);
                    Server = (end > 0) ? Server.Substring(1, end - 1) : Server.Trim('"');
                }
                if (string.IsNullOrEmpty(Server))
                    return string.Empty;
                return Path.Combine(Path.GetDirectoryName(Server), BaseModelFileName);
            }
        }

        private void InitializeComponent()
        {
            this.lblOpen = new System.Windows.Forms.Label();
            this.btnOpen = new System.Windows.Forms.Button();
            this.lblCreate = new System.Windows.Forms.Label();
            this.btnCreate = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblOpen
            // 
            this.lblOpen.Location = new System.Drawing.Point(12, 12);
            this.lblOpen.Name = "lblOpen";
            this.lblOpen.Size = new System.Drawing.Size(270, 32);
            this.lblOpen.TabIndex = 0;
            this.lblOpen.Text = "Attach an existing model file to the solution.";
            // 
            // btnOpen
            // 
            this.btnOpen.Location = new System.Drawing.Point(288, 12);
            this.btnOpen.Name = "btnOpen";
            this.btnOpen.Size = new System.Drawing.Size(130, 23);
            this.btnOpen.TabIndex = 1;
            this.btnOpen.Text = "&Open Existing Model...";
            this.btnOpen.UseVisualStyleBackColor = true;
            this.btnOpen.Click += new System.EventHandler(this.btnOpen_Click);
            // 
            // lblCreate
            // 
            this.lblCreate.Location = new System.Drawing.Point(12, 52);
            this.lblCreate.Name = "lblCreate";
            this.lblCreate.Size = new System.Drawing.Size(270, 32);
            this.lblCreate.TabIndex = 2;
            // 
            // btnCreate
            // 
            this.btnCreate.Location = new System.Drawing.Point(288, 52);
            this.btnCreate.Name = "btnCreate";
            this.btnCreate.Size = new System.Drawing.Size(130, 23);
            this.btnCreate.TabIndex = 3;
            this.btnCreate.Text = "&Create New Model...";
            this.btnCreate.UseVisualStyleBackColor = true;
            this.btnCreate.Click += new System.EventHandler(this.btnCreate_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(343, 96);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // EAConnect
            // 
            this.CancelButton = this.btnCancel;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(430, 131);
            this.Controls.Add(this.lblOpen);
            this.Controls.Add(this.btnOpen);
            this.Controls.Add(this.lblCreate);
            this.Controls.Add(this.btnCreate);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EAConnect";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ResumeLayout(false);
        }
    }
}
