/*
 * Shows a dialog of checkable work item titles built from tagged values and hands back the tagged
 * values the user checked. The caller fills the rows with SetItemList, shows the form, and then
 * reads the result with GetItemList. m_listTagValues keeps the tagged values in the same order as
 * the list box rows, which is how a checked row is matched to its value. OK will not close the
 * dialog while no row is checked, and Select All and Select None set every row at once.
 */
namespace Vsip.VSIntegrate {
    using EA;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Resources;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using WorkItem = Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem;
    [ComVisible(false)]
    public class WorkItemSelect : Form {
        /// <summary>
        /// Stays null until SetItemList runs.
        /// </summary>
        private List<TaggedValue> m_listTagValues;
        internal ResourceManager m_rm;
        private IContainer components;
        private Button btOk;
        private Button btnCancel;
        private Label label1;
        private CheckedListBox lbWorkItems;
        private Button btnSelectNone;
        private Button btnSelectAll;

        public WorkItemSelect() {
            this.InitializeComponent();
            // Looked up by the runtime type, and it supplies the message and caption strings used
            // in btOk_Click.
            this.m_rm = new ResourceManager(base.GetType());
        }

        private void btnSelectNone_Click(object sender, EventArgs e) {
            try {
                for (int i = 0; i < this.lbWorkItems.Items.Count; i++) {
                    this.lbWorkItems.SetItemCheckState(i, CheckState.Unchecked);
                }
            } catch (Exception exception) {
                // Errors are passed to Exceptions.Error and not rethrown, so the dialog stays
                // open.
                Exceptions.Error(exception);
            }
        }

        private void btnSelectAll_Click(object sender, EventArgs e) {
            try {
                for (int i = 0; i < this.lbWorkItems.Items.Count; i++) {
                    this.lbWorkItems.SetItemCheckState(i, CheckState.Checked);
                }
            } catch (Exception exception) {
                Exceptions.Error(exception);
            }
        }

        /// <summary>
        /// Each tagged value's Value is read as a work item id, and a non-numeric value throws
        /// here. Titles are added in list order, and a value whose work item is not found gets no
        /// row and is left out of the list, so row i stays entry i.
        /// </summary>
        public void SetItemList(List<TaggedValue> listItems) {
            this.m_listTagValues = new List<TaggedValue>();
            foreach (TaggedValue tag in listItems) {
                WorkItem item = TeamLink.theTeamLink.GetWorkItem(Convert.ToInt32(tag.Value));
                if (item != null) {
                    this.lbWorkItems.Items.Add(item.Title);
                    this.m_listTagValues.Add(tag);
                }
            }
        }

        /// <summary>
        /// Returns the tagged values whose rows are checked. Row i is taken as entry i of the list
        /// kept by SetItemList, so this must be called after SetItemList.
        /// </summary>
        public List<TaggedValue> GetItemList() {
            List<TaggedValue> list = new List<TaggedValue>();
            for (int i = 0; i < this.lbWorkItems.Items.Count; i++) {
                if (this.lbWorkItems.GetItemCheckState(i) == CheckState.Checked) {
                    list.Add(this.m_listTagValues[i]);
                }
            }
            return list;
        }

        private void btOk_Click(object sender, EventArgs e) {
            try {
                // Only rows with a check count toward this total, and a selected but unchecked row
                // does not.
                if (this.lbWorkItems.CheckedItems.Count == 0) {
                    MessageBox.Show(this.m_rm.GetString("ONE_MUST_BE_SELECTED"), this.m_rm.GetString("MDG_INTERGRATE"));
                    // The button already set the form's result to OK; resetting it to None here
                    // keeps the dialog open.
                    base.DialogResult = System.Windows.Forms.DialogResult.None;
                } else {
                    base.DialogResult = System.Windows.Forms.DialogResult.OK;
                }
            } catch (Exception exception) {
                Exceptions.Error(exception);
            }
        }

        protected override void Dispose(bool disposing) {
            // components is never assigned in this class, so the null check is what stops a
            // failure here.
            if (disposing && (this.components != null)) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Text, sizes and positions come from the form's resources by control name. CheckOnClick
        /// toggles a row with a single click, and ControlBox is off so the dialog closes only
        /// through OK or Cancel.
        /// </summary>
        private void InitializeComponent() {
            ComponentResourceManager manager = new ComponentResourceManager(typeof(WorkItemSelect));
            this.btOk = new Button();
            this.btnCancel = new Button();
            this.label1 = new Label();
            this.lbWorkItems = new CheckedListBox();
            this.btnSelectNone = new Button();
            this.btnSelectAll = new Button();
            base.SuspendLayout();
            manager.ApplyResources(this.btOk, "btOk");
            this.btOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btOk.Name = "btOk";
            this.btOk.UseVisualStyleBackColor = true;
            this.btOk.Click += new EventHandler(this.btOk_Click);
            manager.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            manager.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            manager.ApplyResources(this.lbWorkItems, "lbWorkItems");
            this.lbWorkItems.CheckOnClick = true;
            this.lbWorkItems.FormattingEnabled = true;
            this.lbWorkItems.Name = "lbWorkItems";
            manager.ApplyResources(this.btnSelectNone, "btnSelectNone");
            this.btnSelectNone.Name = "btnSelectNone";
            this.btnSelectNone.Click += new EventHandler(this.btnSelectNone_Click);
            manager.ApplyResources(this.btnSelectAll, "btnSelectAll");
            this.btnSelectAll.Name = "btnSelectAll";
            this.btnSelectAll.Click += new EventHandler(this.btnSelectAll_Click);
            manager.ApplyResources(this, "$this");
            base.AutoScaleMode = AutoScaleMode.Font;
            this.ControlBox = false;
            base.Controls.Add(this.btnSelectNone);
            base.Controls.Add(this.btnSelectAll);
            base.Controls.Add(this.lbWorkItems);
            base.Controls.Add(this.label1);
            base.Controls.Add(this.btnCancel);
            base.Controls.Add(this.btOk);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            base.Name = "WorkItemSelect";
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
