/*
 * A WinForms options dialog that loads three integration settings from a per-user registry key
 * when it is constructed, and writes them back only when OK is clicked. The constructor passes
 * each stored int to SetRefreshOption or SetSyncOption, which check the matching radio button.
 * GetRefreshOption and GetSyncOption map the checked button back to an enum value. The auto-sync
 * flag lives in m_bAutoSyncChanges, kept in step with the check box, and it also decides whether
 * the refresh group is enabled. InitializeComponent must run before any of this touches the
 * controls.
 */
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Vsip.VSIntegrate
{
	public class MDGIntegrateOptions : Form
	{
		/// <summary>
		/// Values start at 1, so eAuto is 2, and a stored 0 matches neither member.
		/// </summary>
		public enum eSyncOptions
		{
			eManual = 1,
			eAuto
		}

		/// <summary>
		/// The ints 1 to 3 are the form stored under Switch2EA, so reordering these members changes
		/// how existing registry values are read.
		/// </summary>
		public enum eRefreshOptions
		{
			eEntireModel = 1,
			eCurrPackage,
			eNothing
		}

		private IContainer components;

		private Button btnCancel;

		private Button btnOK;

		private GroupBox gbRefreshEA;

		private GroupBox gbSyncModelWithCode;

		private RadioButton rbNoRefresh;

		private RadioButton rbRefreshCurrentPackage;

		private RadioButton rbRefreshEntireModel;

		private RadioButton rbSyncAuto;

		private RadioButton rbSyncManual;

		private CheckBox cbAutoSyncEA;

		/// <summary>
		/// Backing field for AutoSync, also written directly by cbAutoSyncEA_CheckedChanged without
		/// going through the setter.
		/// </summary>
		private bool m_bAutoSyncChanges;

		public bool AutoSync
		{
			get
			{
				return this.m_bAutoSyncChanges;
			}
			set
			{
				// The refresh choice only applies while auto-sync is off, so its group is greyed
				// out otherwise.
				this.gbRefreshEA.Enabled = !value;
				this.m_bAutoSyncChanges = value;
			}
		}

		public MDGIntegrateOptions()
		{
            // Set through the field, not AutoSync, because the setter touches gbRefreshEA, which
            // is still null until InitializeComponent runs.
            this.m_bAutoSyncChanges = true;

			this.InitializeComponent();

			RegistryKey registryKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\Soltavex Systems\\MDG Integrate");
			if (registryKey != null)
			{
				try
				{
					// A missing value reads as 0, which matches no radio button, so the designer
					// default stays. A value of another registry type makes the cast throw, and
					// the catch then skips the remaining reads.
					int nValue = (int)registryKey.GetValue("Switch2EA", 0);
					this.SetRefreshOption(nValue);
					nValue = (int)registryKey.GetValue("SyncModeCode", 0);
					this.SetSyncOption(nValue);
					// Defaults to 1, so auto-sync starts on. Any nonzero value reads as true.
					nValue = (int)registryKey.GetValue("AutoSync", 1);
					this.AutoSync = Convert.ToBoolean(nValue);
					// If this differs from the check box's current state, CheckedChanged fires and
					// writes the same value back to the field and the refresh group.
					this.cbAutoSyncEA.Checked = this.AutoSync;
					registryKey.Close();
				}
				catch
				{
				}
			}
		}

		public void SetRefreshOption(int nValue)
		{
			if (nValue == (int)eRefreshOptions.eEntireModel)
			{
				this.rbRefreshEntireModel.Checked = true;
				return;
			}
			if (nValue == (int)eRefreshOptions.eCurrPackage)
			{
				this.rbRefreshCurrentPackage.Checked = true;
				return;
			}
			// Any value outside 1 to 3, such as the default 0, leaves the current selection
			// untouched.
			if (nValue != (int)eRefreshOptions.eNothing)
			{
				return;
			}
			this.rbNoRefresh.Checked = true;
		}

		public MDGIntegrateOptions.eRefreshOptions GetRefreshOption()
		{
			MDGIntegrateOptions.eRefreshOptions result;
			if (this.rbRefreshEntireModel.Checked)
			{
				result = MDGIntegrateOptions.eRefreshOptions.eEntireModel;
			}
			else
			{
				if (this.rbRefreshCurrentPackage.Checked)
				{
					result = MDGIntegrateOptions.eRefreshOptions.eCurrPackage;
				}
				else
				{
					if (this.rbNoRefresh.Checked)
					{
						result = MDGIntegrateOptions.eRefreshOptions.eNothing;
					}
					else
					{
						// Falls back to eCurrPackage, the designer default, if no button is
						// checked.
						result = MDGIntegrateOptions.eRefreshOptions.eCurrPackage;
					}
				}
			}
			return result;
		}

		public void SetSyncOption(int nValue)
		{
			if (nValue == (int)eSyncOptions.eManual)
			{
				this.rbSyncManual.Checked = true;
				return;
			}
			// Only 1 or 2 change the selection, and other values return early.
			if (nValue != (int)eSyncOptions.eAuto)
			{
				return;
			}
			this.rbSyncAuto.Checked = true;
		}

		public MDGIntegrateOptions.eSyncOptions GetSyncOption()
		{
			MDGIntegrateOptions.eSyncOptions result;
			if (this.rbSyncManual.Checked)
			{
				result = MDGIntegrateOptions.eSyncOptions.eManual;
			}
			else
			{
				if (this.rbSyncAuto.Checked)
				{
					result = MDGIntegrateOptions.eSyncOptions.eAuto;
				}
				else
				{
					// Falls back to eManual, the designer default, if neither button is checked.
					result = MDGIntegrateOptions.eSyncOptions.eManual;
				}
			}
			return result;
		}

		/// <summary>
		/// Only OK saves the settings, and Cancel leaves the registry untouched. Enums are stored
		/// as their ints (eAuto is 2), the same form the constructor reads back.
		/// </summary>
		private void btnOK_Click(object sender, EventArgs e)
		{
			RegistryKey registryKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\Soltavex Systems\\MDG Integrate");
			if (registryKey != null)
			{
				registryKey.SetValue("Switch2EA", Convert.ToInt32(this.GetRefreshOption()));
				registryKey.SetValue("SyncModeCode", Convert.ToInt32(this.GetSyncOption()));
				registryKey.SetValue("AutoSync", Convert.ToInt32(this.AutoSync));
				registryKey.Close();
			}
		}

		private void MDGIntegrateOptions_Load(object sender, EventArgs e)
		{
			// Load re-derives the refresh group's enabled state from the check box, after the
			// constructor has applied the stored settings.
			this.gbSyncModelWithCode.Enabled = true;
			this.gbRefreshEA.Enabled = !this.cbAutoSyncEA.Checked;
		}

		private void cbAutoSyncEA_CheckedChanged(object sender, EventArgs e)
		{
			// Unlike the AutoSync setter, this reads the state from the box, so the user's toggle
			// updates both the group and the flag.
			this.gbRefreshEA.Enabled = !this.cbAutoSyncEA.Checked;
			this.m_bAutoSyncChanges = this.cbAutoSyncEA.Checked;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the controls and applies their localized resources. It sets Current Package and
		/// Manual as the checked defaults, and wires the OK click, the check box change and the
		/// form's Load event. Cancel closes through its DialogResult alone, with no handler.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager componentResourceManager = new System.ComponentModel.ComponentResourceManager(typeof(MDGIntegrateOptions));
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.gbRefreshEA = new System.Windows.Forms.GroupBox();
			this.rbNoRefresh = new System.Windows.Forms.RadioButton();
			this.rbRefreshCurrentPackage = new System.Windows.Forms.RadioButton();
			this.rbRefreshEntireModel = new System.Windows.Forms.RadioButton();
			this.gbSyncModelWithCode = new System.Windows.Forms.GroupBox();
			this.rbSyncAuto = new System.Windows.Forms.RadioButton();
			this.rbSyncManual = new System.Windows.Forms.RadioButton();
			this.cbAutoSyncEA = new System.Windows.Forms.CheckBox();
			this.gbRefreshEA.SuspendLayout();
			this.gbSyncModelWithCode.SuspendLayout();
			base.SuspendLayout();
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			componentResourceManager.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			componentResourceManager.ApplyResources(this.btnOK, "btnOK");
			this.btnOK.Name = "btnOK";
			this.btnOK.UseVisualStyleBackColor = true;
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			this.gbRefreshEA.Controls.Add(this.rbNoRefresh);
			this.gbRefreshEA.Controls.Add(this.rbRefreshCurrentPackage);
			this.gbRefreshEA.Controls.Add(this.rbRefreshEntireModel);
			componentResourceManager.ApplyResources(this.gbRefreshEA, "gbRefreshEA");
			this.gbRefreshEA.Name = "gbRefreshEA";
			this.gbRefreshEA.TabStop = false;
			componentResourceManager.ApplyResources(this.rbNoRefresh, "rbNoRefresh");
			this.rbNoRefresh.Name = "rbNoRefresh";
			this.rbNoRefresh.UseVisualStyleBackColor = true;
			componentResourceManager.ApplyResources(this.rbRefreshCurrentPackage, "rbRefreshCurrentPackage");
			this.rbRefreshCurrentPackage.Checked = true;
			this.rbRefreshCurrentPackage.Name = "rbRefreshCurrentPackage";
			this.rbRefreshCurrentPackage.TabStop = true;
			this.rbRefreshCurrentPackage.UseVisualStyleBackColor = true;
			componentResourceManager.ApplyResources(this.rbRefreshEntireModel, "rbRefreshEntireModel");
			this.rbRefreshEntireModel.Name = "rbRefreshEntireModel";
			this.rbRefreshEntireModel.UseVisualStyleBackColor = true;
			this.gbSyncModelWithCode.Controls.Add(this.rbSyncAuto);
			this.gbSyncModelWithCode.Controls.Add(this.rbSyncManual);
			componentResourceManager.ApplyResources(this.gbSyncModelWithCode, "gbSyncModelWithCode");
			this.gbSyncModelWithCode.Name = "gbSyncModelWithCode";
			this.gbSyncModelWithCode.TabStop = false;
			componentResourceManager.ApplyResources(this.rbSyncAuto, "rbSyncAuto");
			this.rbSyncAuto.Name = "rbSyncAuto";
			this.rbSyncAuto.UseVisualStyleBackColor = true;
			componentResourceManager.ApplyResources(this.rbSyncManual, "rbSyncManual");
			this.rbSyncManual.Checked = true;
			this.rbSyncManual.Name = "rbSyncManual";
			this.rbSyncManual.TabStop = true;
			this.rbSyncManual.UseVisualStyleBackColor = true;
			componentResourceManager.ApplyResources(this.cbAutoSyncEA, "cbAutoSyncEA");
			this.cbAutoSyncEA.Name = "cbAutoSyncEA";
			this.cbAutoSyncEA.UseVisualStyleBackColor = true;
			this.cbAutoSyncEA.CheckedChanged += new System.EventHandler(this.cbAutoSyncEA_CheckedChanged);
			componentResourceManager.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			base.Controls.Add(this.cbAutoSyncEA);
			base.Controls.Add(this.gbSyncModelWithCode);
			base.Controls.Add(this.gbRefreshEA);
			base.Controls.Add(this.btnOK);
			base.Controls.Add(this.btnCancel);
			base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = "MDGIntegrateOptions";
			base.Load += new System.EventHandler(this.MDGIntegrateOptions_Load);
			this.gbRefreshEA.ResumeLayout(false);
			this.gbRefreshEA.PerformLayout();
			this.gbSyncModelWithCode.ResumeLayout(false);
			this.gbSyncModelWithCode.PerformLayout();
			base.ResumeLayout(false);
			base.PerformLayout();
		}
	}
}
