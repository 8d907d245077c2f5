/*
 * Holds the dialog's state in three fields: whether a project is wanted, the project the caller
 * suggested, and the URL reported by the last project listing. The caller seeds values with
 * SetServerProjectName, calls Prompt, and after OK reads the getters. Projects are read through
 * the Team Foundation client when Prompt opens with a server already entered or when List is
 * clicked, and editing the server text discards them. Every change ends in UpdateOK, so OK needs a
 * non-empty server and, when a project is wanted, a selected project.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace Vsip.VSIntegrate
{
    /// <summary>
    /// Asks for the team server and, when a project is wanted as well, for one of the server's
    /// projects and whether it becomes the default project. The dialog only collects the choice;
    /// TeamLink makes the connection.
    /// </summary>
    [ComVisible(false)]
    public class frmLinkProperties : Form
    {
        private System.Windows.Forms.Label lblMessage;
        private System.Windows.Forms.Label lblServer;
        private System.Windows.Forms.TextBox txtServer;
        private System.Windows.Forms.Button btnProjects;
        private System.Windows.Forms.Label lblProject;
        private System.Windows.Forms.ComboBox cbProjects;
        private System.Windows.Forms.CheckBox chkDefault;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;

        /// <summary>
        /// Set by each Prompt call; while false, GetProjectSelected ignores the combo box and
        /// SetDefault returns false.
        /// </summary>
        private bool m_bProjectAlso = false;
        /// <summary>
        /// Preselected after a listing when the server has a project of exactly this name, and
        /// returned when nothing is selected.
        /// </summary>
        private string m_ProjectName = string.Empty;
        /// <summary>
        /// The URL of the server whose projects are listed; empty until they are loaded.
        /// </summary>
        private string m_ServerURL = string.Empty;

        public frmLinkProperties()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows Message and waits for the user. With ProjectAlso the projects of the entered
        /// server are listed and OK needs one of them.
        /// </summary>
        public DialogResult Prompt(string Message, bool ProjectAlso)
        {
            m_bProjectAlso = ProjectAlso;
            lblMessage.Text = Message;
            lblProject.Enabled = ProjectAlso;
            cbProjects.Enabled = ProjectAlso;
            btnProjects.Enabled = ProjectAlso;
            chkDefault.Enabled = ProjectAlso;
            // Projects load only while the list is empty, so a second Prompt on the same instance
            // keeps the earlier list and selection. With no server typed yet, the user must enter
            // one and click List.
            if (ProjectAlso && !string.IsNullOrEmpty(GetServerName()) && cbProjects.Items.Count == 0)
            {
                LoadProjects();
            }
            // btnOK starts enabled in the designer, so this call sets its real state before the
            // dialog shows.
            UpdateOK();
            return ShowDialog();
        }

        /// <summary>
        /// The server name or URL as entered.
        /// </summary>
        public string GetServerName()
        {
            return txtServer.Text.Trim();
        }

        /// <summary>
        /// The URL the server reported when its projects were listed; otherwise what was entered.
        /// </summary>
        public string GetTFSServerURL()
        {
            // Without a listing, the text is returned as typed. After a listing, the server's own
            // URI is returned, which may be a longer form of what was typed.
            if (!string.IsNullOrEmpty(m_ServerURL))
                return m_ServerURL;
            return GetServerName();
        }

        /// <summary>
        /// The chosen project, or the project given to SetServerProjectName when none was chosen.
        /// </summary>
        public string GetProjectSelected()
        {
            // When no project was wanted, the suggested name comes back unchanged even if the list
            // holds projects.
            if (m_bProjectAlso && cbProjects.SelectedItem != null)
                return cbProjects.SelectedItem.ToString();
            return m_ProjectName;
        }

        /// <summary>
        /// True when the chosen project is to become the default project.
        /// </summary>
        public bool SetDefault()
        {
            return m_bProjectAlso && chkDefault.Checked;
        }

        public void SetServerProjectName(string strServer, string strProject)
        {
            // Null arguments become empty strings. Changing txtServer.Text raises TextChanged,
            // which drops listed projects and updates OK.
            txtServer.Text = (strServer == null) ? string.Empty : strServer;
            m_ProjectName = (strProject == null) ? string.Empty : strProject;
        }

        /// <summary>
        /// Lists the projects of the entered server and selects the given project if listed.
        /// </summary>
        private void LoadProjects()
        {
            string strServer = GetServerName();
            // Clearing first means a failed or empty listing leaves no projects from an earlier
            // server, and GetTFSServerURL falls back to the typed text.
            cbProjects.Items.Clear();
            m_ServerURL = string.Empty;
            if (string.IsNullOrEmpty(strServer))
                return;

            Cursor oldCursor = this.Cursor;
            // The network calls block the UI thread behind the wait cursor; finally restores the
            // cursor on every exit, the early returns included.
            this.Cursor = Cursors.WaitCursor;
            try
            {
                TeamFoundationServer server = TeamFoundationServerFactory.GetServer(strServer, new UICredentialsProvider());
                if (server == null)
                    return;
                // With the UI credentials provider the client may ask the user to sign in; a
                // refused sign-in throws into the catch below.
                server.EnsureAuthenticated();
                WorkItemStore store = server.GetService(typeof(WorkItemStore)) as WorkItemStore;
                if (store == null)
                    return;
                foreach (Project project in store.Projects)
                {
                    // cbProjects is sorted, so projects show alphabetically whatever order the
                    // store returns them in.
                    cbProjects.Items.Add(project.Name);
                }
                // Stored only after every project was added, so a failure part-way leaves the URL
                // empty.
                m_ServerURL = server.Uri.ToString();
                // Contains compares exact strings, so a suggestion that differs only in case is
                // not selected and OK stays disabled until the user picks one.
                if (!string.IsNullOrEmpty(m_ProjectName) && cbProjects.Items.Contains(m_ProjectName))
                {
                    cbProjects.SelectedItem = m_ProjectName;
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as an unknown server or a refused sign-in, goes to
                // Exceptions.Warning and is then shown with the server text; the dialog stays
                // open.
                Exceptions.Warning(ex);
                MessageBox.Show(string.Format(VSIntegrateTS.Properties.Resources.TFS_CONNECTION_NOT_AVAILABLE, strServer),
                    VSIntegrateTS.Properties.Resources.TFS_CONNECTION_ERROR_TITLE,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                this.Cursor = oldCursor;
                // Runs after every outcome, so an empty or failed listing leaves OK disabled when
                // a project is wanted.
                UpdateOK();
            }
        }

        private void UpdateOK()
        {
            // For example, server 'x' enables OK when no project is wanted; when one is wanted, a
            // project must be selected as well.
            btnOK.Enabled = !string.IsNullOrEmpty(GetServerName()) && (!m_bProjectAlso || cbProjects.SelectedItem != null);
        }

        private void txtServer_TextChanged(object sender, EventArgs e)
        {
            // A listed project belongs to the server it was read from.
            if (cbProjects.Items.Count > 0)
            {
                // Clearing the items drops the selection, so when a project is wanted the user has
                // to click List again before OK is enabled.
                cbProjects.Items.Clear();
                m_ServerURL = string.Empty;
            }
            UpdateOK();
        }

        private void btnProjects_Click(object sender, EventArgs e)
        {
            LoadProjects();
        }

        private void cbProjects_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateOK();
        }

        private void InitializeComponent()
        {
            this.lblMessage = new System.Windows.Forms.Label();
            this.lblServer = new System.Windows.Forms.Label();
            this.txtServer = new System.Windows.Forms.TextBox();
            this.btnProjects = new System.Windows.Forms.Button();
            this.lblProject = new System.Windows.Forms.Label();
            this.cbProjects = new System.Windows.Forms.ComboBox();
            this.chkDefault = new System.Windows.Forms.CheckBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblMessage
            // 
            this.lblMessage.Location = new System.Drawing.Point(12, 9);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(370, 32);
            this.lblMessage.TabIndex = 0;
            // 
            // lblServer
            // 
            this.lblServer.AutoSize = true;
            this.lblServer.Location = new System.Drawing.Point(12, 51);
            this.lblServer.Name = "lblServer";
            this.lblServer.TabIndex = 1;
            this.lblServer.Text = "&Server:";
            // 
            // txtServer
            // 
            this.txtServer.Location = new System.Drawing.Point(75, 48);
            this.txtServer.Name = "txtServer";
            this.txtServer.Size = new System.Drawing.Size(226, 20);
            this.txtServer.TabIndex = 2;
            this.txtServer.TextChanged += new System.EventHandler(this.txtServer_TextChanged);
            // 
            // btnProjects
            // 
            this.btnProjects.Location = new System.Drawing.Point(307, 46);
            this.btnProjects.Name = "btnProjects";
            this.btnProjects.Size = new System.Drawing.Size(75, 23);
            this.btnProjects.TabIndex = 3;
            this.btnProjects.Text = "&List";
            this.btnProjects.UseVisualStyleBackColor = true;
            this.btnProjects.Click += new System.EventHandler(this.btnProjects_Click);
            // 
            // lblProject
            // 
            this.lblProject.AutoSize = true;
            this.lblProject.Location = new System.Drawing.Point(12, 80);
            this.lblProject.Name = "lblProject";
            this.lblProject.TabIndex = 4;
            this.lblProject.Text = "&Project:";
            // 
            // cbProjects
            // 
            this.cbProjects.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbProjects.FormattingEnabled = true;
            this.cbProjects.Location = new System.Drawing.Point(75, 77);
            this.cbProjects.Name = "cbProjects";
            this.cbProjects.Size = new System.Drawing.Size(307, 21);
            this.cbProjects.Sorted = true;
            this.cbProjects.TabIndex = 5;
            this.cbProjects.SelectedIndexChanged += new System.EventHandler(this.cbProjects_SelectedIndexChanged);
            // 
            // chkDefault
            // 
            this.chkDefault.AutoSize = true;
            this.chkDefault.Location = new System.Drawing.Point(75, 106);
            this.chkDefault.Name = "chkDefault";
            this.chkDefault.TabIndex = 6;
            this.chkDefault.Text = "Use as &default project";
            this.chkDefault.UseVisualStyleBackColor = true;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(226, 138);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 7;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(307, 138);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 8;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // frmLinkProperties
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(394, 173);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.lblServer);
            this.Controls.Add(this.txtServer);
            this.Controls.Add(this.btnProjects);
            this.Controls.Add(this.lblProject);
            this.Controls.Add(this.cbProjects);
            this.Controls.Add(this.chkDefault);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmLinkProperties";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Team Server";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
