/*
 * Fills a resizable modal list from caller-supplied labels and preselects the first one. It maps
 * the chosen index back into the parallel values list, and double-clicking a selected entry
 * accepts it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Vsip.VSIntegrate
{
    /// <summary>
    /// Lets the user pick one entry from a list of labels.
    /// </summary>
    internal class ChooseString : Form
    {
        private System.Windows.Forms.Label lblPrompt;
        private System.Windows.Forms.ListBox lbChoices;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;

        public ChooseString()
        {
            InitializeComponent();
            // InitializeComponent gives OK no text, so it is taken from LanguageMap at run time;
            // Cancel keeps its fixed text.
            this.btnOK.Text = LanguageMap.BUTTON_OK;
        }

        /// <summary>
        /// Shows labels and returns the entry of values at the chosen label's index, or null
        /// when the user cancels. The two lists are parallel.
        /// </summary>
        public object PromptUser(string prompt, List<string> labels, List<object> values)
        {
            // The prompt's '&' mnemonic moves focus to the list that follows the label.
            this.lblPrompt.Text = prompt;
            // The title is the prompt without ampersands or a trailing colon, so '&Project:' gives
            // 'Project'.
            this.Text = prompt.Replace("&", "").TrimEnd(':');
            this.lbChoices.Items.Clear();
            foreach (string label in labels)
            {
                this.lbChoices.Items.Add(label);
            }
            if (this.lbChoices.Items.Count > 0)
            {
                // Setting the index raises SelectedIndexChanged, which enables OK; with no labels
                // OK stays disabled.
                this.lbChoices.SelectedIndex = 0;
            }

            // The bound check makes a values list shorter than labels give null instead of
            // throwing.
            if (ShowDialog() == DialogResult.OK && this.lbChoices.SelectedIndex >= 0 && this.lbChoices.SelectedIndex < values.Count)
            {
                return values[this.lbChoices.SelectedIndex];
            }
            return null;
        }

        private void lbChoices_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.btnOK.Enabled = (this.lbChoices.SelectedIndex >= 0);
        }

        private void lbChoices_DoubleClick(object sender, EventArgs e)
        {
            if (this.lbChoices.SelectedIndex >= 0)
            {
                this.DialogResult = DialogResult.OK;
            }
        }

        private void InitializeComponent()
        {
            this.lblPrompt = new System.Windows.Forms.Label();
            this.lbChoices = new System.Windows.Forms.ListBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblPrompt
            // 
            this.lblPrompt.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.lblPrompt.AutoEllipsis = true;
            this.lblPrompt.Location = new System.Drawing.Point(12, 9);
            this.lblPrompt.Name = "lblPrompt";
            this.lblPrompt.Size = new System.Drawing.Size(360, 20);
            this.lblPrompt.TabIndex = 0;
            // 
            // lbChoices
            // 
            this.lbChoices.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.lbChoices.IntegralHeight = false;
            this.lbChoices.Location = new System.Drawing.Point(12, 32);
            this.lbChoices.Name = "lbChoices";
            this.lbChoices.Size = new System.Drawing.Size(360, 190);
            this.lbChoices.TabIndex = 1;
            this.lbChoices.SelectedIndexChanged += new System.EventHandler(this.lbChoices_SelectedIndexChanged);
            this.lbChoices.DoubleClick += new System.EventHandler(this.lbChoices_DoubleClick);
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Enabled = false;
            this.btnOK.Location = new System.Drawing.Point(216, 230);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 2;
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(297, 230);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // ChooseString
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(384, 265);
            this.Controls.Add(this.lblPrompt);
            this.Controls.Add(this.lbChoices);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(300, 200);
            this.Name = "ChooseString";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ResumeLayout(false);
        }
    }
}
