/*
 * A modal dialog lets the user tick work item queries from the connected project's query
 * hierarchy, and returns their ids as strings in m_arySelQueries. Callers can preload that list
 * with ids to pre-tick and can set m_bNoValidation before showing the form. On Load the hierarchy
 * is flattened into a checkbox list. Select All and Select None set every row, and OK rebuilds the
 * list from the ticked rows. Cancel closes the dialog without touching the list, so the caller's
 * preselection is kept.
 */
namespace VSIntegrateTS
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using Microsoft.TeamFoundation.WorkItemTracking.Client;

    [ComVisible(false)]
    public class TFSQuerySelect : Form
    {
        /// <summary>
        /// Serves as both input and output: LoopQueryFolders reads it to pre-tick rows, and
        /// btnOK_Click replaces its contents with the ticked ids.
        /// </summary>
        internal ArrayList m_arySelQueries;
        /// <summary>
        /// When true, OK accepts zero ticks, and Load ticks and locks chkLinkToPackage, but only if
        /// a project is connected.
        /// </summary>
        internal bool m_bNoValidation;
        private IContainer components;
        private ListView lvQueries;
        private Button btnSelectAll;
        private Button btnSelectNone;
        private Button btnCancel;
        private Button btnOK;
        internal CheckBox chkLinkToPackage;

        public TFSQuerySelect()
        {
            InitializeComponent();
            // The list is created here, before Load runs, so a caller can add ids between
            // construction and showing the dialog.
            this.m_arySelQueries = new ArrayList();
        }

        /// <summary>
        /// Flattens the query tree: only non-folder items get a row, so folder names never appear
        /// and an empty folder adds nothing.
        /// </summary>
        private void LoopQueryFolders(QueryItem queryItem)
        {
            QueryFolder folder = queryItem as QueryFolder;
            if (folder != null)
            {
                foreach (QueryItem item in folder)
                {
                    // Recursion goes as deep as the folders nest.
                    LoopQueryFolders(item);
                }
            }
            else
            {
                ListViewItem lvItem = this.lvQueries.Items.Add(queryItem.Name);
                if (lvItem != null)
                {
                    // Sub-item 1 holds the query id; btnOK_Click reads it back from there.
                    lvItem.SubItems.Add(queryItem.Id.ToString());
                    // Pre-ticks queries whose id is already in m_arySelQueries, so callers must
                    // fill that list before the form loads. Ids are compared as strings, the same
                    // form that OK saves.
                    if (this.m_arySelQueries.Contains(queryItem.Id.ToString()))
                    {
                        lvItem.Checked = true;
                    }
                }
            }
        }

        private void TFSQuerySelect_Load(object sender, EventArgs e)
        {
            // Without a connected project the list stays empty and the checkbox is left unchanged.
            if ((Vsip.VSIntegrate.TeamLink.theTeamLink != null) &&
                (Vsip.VSIntegrate.TeamLink.theTeamLink.m_Project != null))
            {
                // Each top-level entry goes through LoopQueryFolders separately, so top-level
                // folders are recursed and top-level queries get rows directly.
                foreach (QueryItem item in Vsip.VSIntegrate.TeamLink.theTeamLink.m_Project.QueryHierarchy)
                {
                    LoopQueryFolders(item);
                }
                if (this.m_bNoValidation)
                {
                    this.chkLinkToPackage.Checked = true;
                    // Disabling the checkbox keeps the user from unticking it.
                    this.chkLinkToPackage.Enabled = false;
                }
            }
        }

        private void btnSelectAll_Click(object sender, EventArgs e)
        {
            // Exceptions are passed to Exceptions.Error instead of escaping the click handler.
            try
            {
                foreach (ListViewItem item in this.lvQueries.Items)
                {
                    item.Checked = true;
                }
            }
            catch (Exception exception)
            {
                Vsip.VSIntegrate.Exceptions.Error(exception);
            }
        }

        private void btnSelectNone_Click(object sender, EventArgs e)
        {
            try
            {
                foreach (ListViewItem item in this.lvQueries.Items)
                {
                    item.Checked = false;
                }
            }
            catch (Exception exception)
            {
                Vsip.VSIntegrate.Exceptions.Error(exception);
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // With validation off, OK is accepted even with nothing ticked, leaving the list
            // empty.
            if (!this.m_bNoValidation && (this.lvQueries.CheckedItems.Count == 0))
            {
                // After this warning the dialog stays open and m_arySelQueries is unchanged.
                MessageBox.Show(VSIntegrateTS.Properties.Resources.TFS_ONE_QUERY_SELECTED, VSIntegrateTS.Properties.Resources.TFS_NO_QUERY_SELECTED, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            else
            {
                // Clearing first makes the list hold exactly the ticked ids, replacing any
                // preselection passed in.
                this.m_arySelQueries.Clear();
                foreach (ListViewItem item in this.lvQueries.CheckedItems)
                {
                    // Index 1 is the id sub-item added in LoopQueryFolders; index 0 is the query
                    // name.
                    this.m_arySelQueries.Add(item.SubItems[1].Text);
                }
                // Setting DialogResult closes the modal dialog; the warning path leaves it open.
                base.DialogResult = DialogResult.OK;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Text, size and position come from the resource file, keyed by each control's name. The
        /// Load and Click handlers that drive the dialog are wired up here.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(TFSQuerySelect));
            this.lvQueries = new ListView();
            this.btnSelectAll = new Button();
            this.btnSelectNone = new Button();
            this.btnCancel = new Button();
            this.btnOK = new Button();
            this.chkLinkToPackage = new CheckBox();
            this.SuspendLayout();
            // 
            // lvQueries
            // 
            resources.ApplyResources(this.lvQueries, "lvQueries");
            this.lvQueries.CheckBoxes = true;
            this.lvQueries.Name = "lvQueries";
            this.lvQueries.UseCompatibleStateImageBehavior = false;
            this.lvQueries.View = View.List;
            // 
            // btnSelectAll
            // 
            resources.ApplyResources(this.btnSelectAll, "btnSelectAll");
            this.btnSelectAll.Name = "btnSelectAll";
            this.btnSelectAll.UseVisualStyleBackColor = true;
            this.btnSelectAll.Click += new EventHandler(this.btnSelectAll_Click);
            // 
            // btnSelectNone
            // 
            resources.ApplyResources(this.btnSelectNone, "btnSelectNone");
            this.btnSelectNone.Name = "btnSelectNone";
            this.btnSelectNone.UseVisualStyleBackColor = true;
            this.btnSelectNone.Click += new EventHandler(this.btnSelectNone_Click);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            // 
            // chkLinkToPackage
            // 
            resources.ApplyResources(this.chkLinkToPackage, "chkLinkToPackage");
            this.chkLinkToPackage.Name = "chkLinkToPackage";
            this.chkLinkToPackage.UseVisualStyleBackColor = true;
            // 
            // TFSQuerySelect
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.chkLinkToPackage);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnSelectNone);
            this.Controls.Add(this.btnSelectAll);
            this.Controls.Add(this.lvQueries);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TFSQuerySelect";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Load += new EventHandler(this.TFSQuerySelect_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
