/*
 * Modal picker that shows projects, references or diagrams in one shared list view and returns
 * what the user chose. Each Choose method sets up the list for single or multiple choice, adds
 * items with icon indexes into imageList1, shows the dialog, and then reads either the checked
 * items or the one selected item. m_MultiSelect is set by whichever Choose method runs and is read
 * later by the double-click handler. Cancel, or OK with nothing chosen, gives an empty list.
 */
using System;
using System.Collections.Generic;

using System.Windows.Forms;
using System.Threading;
using System.Globalization;

namespace Vsip.VSIntegrate
{

	/// <summary>
	/// Form displayed to manage Project Linking.
	/// </summary>
	internal class ProjectLink : Form
	{
		/// <summary>
		/// Set at the start of each Choose call. It decides whether results come from CheckedItems
		/// or SelectedItems, and whether a double-click closes the dialog.
		/// </summary>
		private bool m_MultiSelect;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label lblPrompt;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.ListView listView1;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.Button btnSelectAll;
		private System.Windows.Forms.Button btnSelectNone;
		private System.Windows.Forms.Label lblWaitMsg;


		/// <summary>
		/// Initialize a new instance of the <see cref="ProjectLink"/> class.
		/// </summary>
		public ProjectLink()
		{
			// The culture is set before InitializeComponent so that the ComponentResourceManager
			// applies the resources for the package's UI culture.
			Thread.CurrentThread.CurrentUICulture = new CultureInfo(VSIntegrate.thePackage.strCultureUIName);
			InitializeComponent();
		}

		/// <summary>
		/// Choose projects.
		/// </summary>
		/// <param name="Prompt">The text shown in the prompt.</param>
		/// <param name="List">The set of projects to choose from.</param>
		/// <param name="MultiSelect">false = allow only one selection.</param>
		/// <returns>The chosen projects.</returns>
		internal List<string> ChooseProject(string Prompt, Dictionary<string, VSProject> List, bool MultiSelect)
		{
			this.m_MultiSelect = MultiSelect;
			this.lblPrompt.Text = Prompt;
			// In multi mode the checkboxes carry the choice. The list view's own MultiSelect is
			// false from InitializeComponent, so at most one row can be highlighted.
			this.listView1.CheckBoxes = this.m_MultiSelect;
			if (!MultiSelect)
			{
				// Keeps the highlighted row visible after focus moves to the OK button.
				this.listView1.HideSelection = false;
			}
			this.btnOK.Enabled = true;
			if (!this.m_MultiSelect)
			{
				this.btnSelectAll.Visible = false;
				this.btnSelectNone.Visible = false;
			}
			foreach (VSProject PROJ in List.Values)
			{
				// Index into imageList1. Languages other than the four matched keep 4 (dunno.bmp),
				// and websites use 8 whatever their language; a C# project, for example, gets 1.
				int img = 4;
				if (PROJ.m_Type == VSProject.Type.ptWebsite)
				{
					img = 8;
				}
				else
				{
					switch (PROJ.Language)
					{
						case "C++":
							img = 0;
							break;
						case "C#":
							img = 1;
							break;
						case "Java":
							img = 2;
							break;
						case "VBNet":
							img = 3;
							break;
					}
				}
				System.Windows.Forms.ListViewItem litem = this.listView1.Items.Add(PROJ.GetDisplayName(), img);
				// The VSProject is kept on the item so the result can be its m_Project.UniqueName
				// rather than the display text.
				litem.Tag = PROJ;
			}
			if (this.ShowDialog() == DialogResult.OK)
			{
				List<string> Ret = new List<string>();
				VSProject PROJ;
				if (this.m_MultiSelect)
				{
					foreach (System.Windows.Forms.ListViewItem litem in this.listView1.CheckedItems)
					{
						PROJ = (VSProject)litem.Tag;
						Ret.Add(PROJ.m_Project.UniqueName);
					}
				}
				else
				{
					// With at most one selectable row, a count other than one means nothing was
					// chosen, and OK then returns an empty list.
					if (this.listView1.SelectedItems.Count == 1)
					{
						PROJ = (VSProject)this.listView1.SelectedItems[0].Tag;
						Ret.Add(PROJ.m_Project.UniqueName);
					}
				}
				return Ret;
			}
			return new List<string>();
		}

		/// <summary>
		/// LInk to a set of references.
		/// </summary>
		/// <param name="Prompt">The text shown in the prompt.</param>
		/// <param name="List">The references to choose from.</param>
		/// <param name="MultiSelect">false = only one can be chosen.</param>
		/// <returns>The chosen references.</returns>
		internal List<string> ChooseRef(string Prompt, Dictionary<string, VSLangProj.Reference> List, bool MultiSelect)
		{
			this.m_MultiSelect = MultiSelect;
			if (!MultiSelect)
			{
				this.listView1.HideSelection = false;
			}
			this.lblPrompt.Text = Prompt;
			this.listView1.CheckBoxes = this.m_MultiSelect;
			this.btnOK.Enabled = true;
			if (!this.m_MultiSelect)
			{
				this.btnSelectAll.Visible = false;
				this.btnSelectNone.Visible = false;
			}
			foreach (VSLangProj.Reference ref_ in List.Values)
			{
				// References have no Tag, so results are the item text, which is the reference
				// Name; every reference uses icon 5.
				this.listView1.Items.Add(ref_.Name, 5);
			}
			if (this.ShowDialog() == DialogResult.OK)
			{
				List<string> Ret = new List<string>();
				if (this.m_MultiSelect)
				{
					foreach (System.Windows.Forms.ListViewItem litem in this.listView1.CheckedItems)
					{
						Ret.Add(litem.Text);
					}
				}
				else
				{
					if (this.listView1.SelectedItems.Count == 1)
					{
						Ret.Add(this.listView1.SelectedItems[0].Text);
					}
				}
				return Ret;
			}
			return new List<string>();
		}

		/// <summary>
		/// Link to a set of diagrams.
		/// </summary>
		/// <param name="Title">The title to use on the prompt.</param>
		/// <param name="Prompt">The text shown in the prompt.</param>
		/// <param name="List">The set of diagrams to choose from.</param>
		/// <param name="MultiSelect">false = only allow one to be chosen.</param>
		/// <returns>The diagrams chosen.</returns>
		internal List<string> ChooseDiagram(string Title, string Prompt, Dictionary<string, string> List, bool MultiSelect)
		{
			this.Text = Title;
			this.m_MultiSelect = MultiSelect;
			if (!MultiSelect)
			{
				this.listView1.HideSelection = false;
			}
			this.lblPrompt.Text = Prompt;
			this.listView1.CheckBoxes = this.m_MultiSelect;
			this.btnOK.Enabled = true;
			if (!this.m_MultiSelect)
			{
				this.btnSelectAll.Visible = false;
				this.btnSelectNone.Visible = false;
			}
			foreach (string DGM in List.Keys)
			{
                // Values ending in ".ad" in any case get icon 7 (AppDgm.bmp) and others get 6.
                // Keys are shown, and values are returned.
                if (List[DGM].EndsWith(".ad", StringComparison.OrdinalIgnoreCase))
				{
					this.listView1.Items.Add(DGM, 7);
				}
				else
				{
					this.listView1.Items.Add(DGM, 6);
				}
			}
			if (this.listView1.Items.Count > 0)
			{
				// Preselects the first diagram, so in single mode OK returns it without a click.
				// When the list is empty this step is skipped.
				this.listView1.SelectedIndices.Add(0);
			}
			if (this.ShowDialog() == DialogResult.OK)
			{
				List<string> Ret = new List<string>();
				if (this.m_MultiSelect)
				{
					foreach (System.Windows.Forms.ListViewItem litem in this.listView1.CheckedItems)
					{
						// The item text is the dictionary key, so this lookup returns the stored
						// value rather than the shown name.
						Ret.Add(List[litem.Text]);
					}
				}
				else
				{
					if (this.listView1.SelectedItems.Count == 1)
					{
						Ret.Add(List[this.listView1.SelectedItems[0].Text]);
					}
				}
				return Ret;
			}
			return new List<string>();
		}

		private void btnSelectAll_Click(object sender, EventArgs e)
		{
			try
			{
				foreach (System.Windows.Forms.ListViewItem litem in this.listView1.Items)
				{
					litem.Checked = true;
				}
			}
			catch (Exception ex) 
			{
				Exceptions.Error(ex);
			}
		}

		private void btnSelectNone_Click(object sender, EventArgs e)
		{
			try
			{
				foreach (System.Windows.Forms.ListViewItem litem in this.listView1.Items)
				{
					litem.Checked = false;
				}
			}
			catch (Exception ex) 
			{
				Exceptions.Error(ex);
			}
		}

		/// <summary>
		/// In single mode a double-click accepts the highlighted item; setting DialogResult ends
		/// ShowDialog with OK. In multi mode it does nothing.
		/// </summary>
		private void listView1_DoubleClick(object sender, EventArgs e)
		{
			try
			{
				if (!this.m_MultiSelect)
				{
					this.DialogResult = DialogResult.OK;
				}
			}
			catch (Exception ex) 
			{
				Exceptions.Error(ex);
			}
		}

		/// <summary>
		/// Shows the wait message and disables every control. The button's DialogResult of OK then
		/// ends ShowDialog.
		/// </summary>
		private void btnOK_Click(object sender, EventArgs e)
		{
			this.lblWaitMsg.Text = LanguageMap.IMPORT_PRJ_MESSAGE;
			this.btnSelectAll.Enabled = false;
			this.btnSelectNone.Enabled = false;
			this.btnOK.Enabled = false;
			this.btnCancel.Enabled = false;
			this.lblPrompt.Enabled = false;
			this.listView1.Enabled = false;
		}

		/// <summary>
		/// components owns imageList1, so disposing it frees the icons.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the controls and applies localized resources. The order of the image keys fixes
		/// the icon indexes used above: 0 C++, 1 C#, 2 Java, 3 VB, 4 unknown, 5 reference, 6
		/// diagram, 7 .ad diagram, 8 website.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager componentResourceManager = new System.ComponentModel.ComponentResourceManager(typeof(ProjectLink));
			this.lblPrompt = new System.Windows.Forms.Label();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.listView1 = new System.Windows.Forms.ListView();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.btnSelectAll = new System.Windows.Forms.Button();
			this.btnSelectNone = new System.Windows.Forms.Button();
			this.lblWaitMsg = new System.Windows.Forms.Label();
			base.SuspendLayout();
			componentResourceManager.ApplyResources(this.lblPrompt, "lblPrompt");
			this.lblPrompt.Name = "lblPrompt";
			componentResourceManager.ApplyResources(this.btnOK, "btnOK");
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Name = "btnOK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			componentResourceManager.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Name = "btnCancel";
			componentResourceManager.ApplyResources(this.listView1, "listView1");
			this.listView1.CheckBoxes = true;
			this.listView1.MultiSelect = false;
			this.listView1.Name = "listView1";
			this.listView1.SmallImageList = this.imageList1;
			this.listView1.UseCompatibleStateImageBehavior = false;
			this.listView1.View = System.Windows.Forms.View.List;
			this.listView1.DoubleClick += new System.EventHandler(this.listView1_DoubleClick);
			this.imageList1.ImageStream = (System.Windows.Forms.ImageListStreamer)componentResourceManager.GetObject("imageList1.ImageStream");
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList1.Images.SetKeyName(0, "cp.bmp");
			this.imageList1.Images.SetKeyName(1, "cs.bmp");
			this.imageList1.Images.SetKeyName(2, "js.bmp");
			this.imageList1.Images.SetKeyName(3, "vb.bmp");
			this.imageList1.Images.SetKeyName(4, "dunno.bmp");
			this.imageList1.Images.SetKeyName(5, "ref.bmp");
			this.imageList1.Images.SetKeyName(6, "diagram.bmp");
			this.imageList1.Images.SetKeyName(7, "AppDgm.bmp");
			this.imageList1.Images.SetKeyName(8, "website.bmp");
			componentResourceManager.ApplyResources(this.btnSelectAll, "btnSelectAll");
			this.btnSelectAll.Name = "btnSelectAll";
			this.btnSelectAll.Click += new System.EventHandler(this.btnSelectAll_Click);
			componentResourceManager.ApplyResources(this.btnSelectNone, "btnSelectNone");
			this.btnSelectNone.Name = "btnSelectNone";
			this.btnSelectNone.Click += new System.EventHandler(this.btnSelectNone_Click);
			componentResourceManager.ApplyResources(this.lblWaitMsg, "lblWaitMsg");
			this.lblWaitMsg.Name = "lblWaitMsg";
			this.AcceptButton = this.btnOK;
			componentResourceManager.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			base.Controls.Add(this.lblWaitMsg);
			base.Controls.Add(this.btnSelectNone);
			base.Controls.Add(this.btnSelectAll);
			base.Controls.Add(this.listView1);
			base.Controls.Add(this.btnCancel);
			base.Controls.Add(this.btnOK);
			base.Controls.Add(this.lblPrompt);
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = "ProjectLink";
			base.ResumeLayout(false);
			base.PerformLayout();
		}
	}
}
