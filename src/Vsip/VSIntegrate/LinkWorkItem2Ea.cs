/*
 * A dialog that reads a semicolon-separated list of work item IDs and keeps the positive integer
 * ones, as strings, in m_aryListId.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Runtime.InteropServices;
namespace Vsip.VSIntegrate
{
	[ComVisible(false)]
	internal class LinkWorkItem2Ea : System.Windows.Forms.Form
	{
		public ArrayList m_aryListId;
		private System.Resources.ResourceManager m_rm;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TextBox txtIds;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;

		public LinkWorkItem2Ea()
		{
			InitializeComponent();
			m_aryListId = new ArrayList();
			m_rm = new System.Resources.ResourceManager(this.GetType());
		}

		/// <summary>
		/// An entry is kept only if Convert.ToInt32 parses it as a value above 0. Empty,
		/// non-numeric and overflowing entries throw and are skipped, so "12;abc;-3;;7" keeps "12"
		/// and "7". The dialog then closes with OK, even when no entry is kept.
		/// </summary>
		private void button2_Click(object sender, System.EventArgs e)
		{
			try
			{
				if (string.IsNullOrEmpty(txtIds.Text))
				{
					MessageBox.Show(m_rm.GetString("ID_FIELD_NOT_EMPTY"), m_rm.GetString("ID_INVALID_STRING"));
					return;
				}
				string[] aryStrIDs;
				aryStrIDs = txtIds.Text.Split(";".ToCharArray());
				foreach (string id in aryStrIDs)
				{
					try
					{
						if (Convert.ToInt32(id) > 0)
						{
							m_aryListId.Add(id);
						}
					}
					catch
					{
					}
				}
				DialogResult = System.Windows.Forms.DialogResult.OK;
			}
			catch (Exception ex)
			{
				Vsip.VSIntegrate.Exceptions.Error(ex);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LinkWorkItem2Ea));
			this.txtIds = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// txtIds
			// 
			resources.ApplyResources(this.txtIds, "txtIds");
			this.txtIds.Name = "txtIds";
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// button1
			// 
			this.button1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(this.button1, "button1");
			this.button1.Name = "button1";
			this.button1.UseVisualStyleBackColor = true;
			// 
			// button2
			// 
			resources.ApplyResources(this.button2, "button2");
			this.button2.Name = "button2";
			this.button2.UseVisualStyleBackColor = true;
			this.button2.Click += new System.EventHandler(this.button2_Click);
			// 
			// LinkWorkItem2Ea
			// 
			this.AcceptButton = this.button2;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.button2);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.txtIds);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "LinkWorkItem2Ea";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}

}
