/*
 * A COM-visible Windows Forms control that shows and edits the Team Foundation work items linked
 * to the selected EA element or package, where each link is a tagged value holding one work item
 * ID. The host calls Init with the repository. A selection call such as ShowElementTasks,
 * ShowPackageTasks or ContrlDisplayWorkItems then gathers the ID tags, and SetItem turns them into
 * a WIQL query. That query fills the grid, and its first result opens in the form below.
 * Selection, edit mode and the last chosen type live in this control's fields, while connection,
 * store and server work goes through the TeamLink.theTeamLink object. A static AssemblyResolve
 * handler, hooked in the constructor, loads the Team Foundation client assemblies from an install
 * directory chosen through registry keys.
 */
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Resources;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using EnvDTE80;
using EA;
using System.IO;
using Microsoft.Win32;
using System.Reflection;


// The Visual Integration, part of the Vsip.VSIntegrate namespace, handles
// communication between Enterprise Architect and VSTS.
namespace Vsip.VSIntegrate
{
    /// <summary>
    /// COM clients reach the class only through IWorkItemControl because ClassInterfaceType.None
    /// generates no class interface, and the fixed GUID keeps its COM identity the same between
    /// builds.
    /// </summary>
    [Guid("42C80EEB-F058-3349-989C-95EE827EB509"), ClassInterface(ClassInterfaceType.None), ComVisible(true)]
	public class WorkItemControl : System.Windows.Forms.UserControl, IWorkItemControl
	{
        /// <summary>
        /// Name of the tagged value whose Value holds one linked work item ID. An element can carry
        /// several of them, and most lookups match this name ignoring case.
        /// </summary>
        internal const string TagName = "TeamSystemWorkOrder";
        internal const string TagQuery = "TeamSystemStoredQuery";
        /// <summary>
        /// Tagged value that receives a work item's ChangedDate as text after a save.
        /// </summary>
        internal const string TagChanged = "TeamSystemChanged";
        /// <summary>
        /// Element that a new work item is attached to. UpdateSelectElement refreshes it from
        /// m_nCurrentId and bIsPackage, and SaveWorkItems reads it.
        /// </summary>
        internal EA.Element m_eleSel = null;
        /// <summary>
        /// Set by CreateNewItem and cleared once the new item is saved or abandoned. While it is
        /// set, IsDirty reports true and SaveWorkItems takes the new-item path.
        /// </summary>
        internal bool m_bEditMode = false;
        internal WorkItem m_WorkItem = null;
        /// <summary>
        /// Together with m_nCurrentId this names the current selection. True means the ID is a
        /// package ID, which is resolved through GetPackageByID and then the package's own Element.
        /// </summary>
        internal bool bIsPackage = false;
        /// <summary>
        /// Zero means nothing is selected, and the New button refuses to create an item in that
        /// state.
        /// </summary>
        internal int m_nCurrentId = 0;
        /// <summary>
        /// Created in AssignInternal, so it stays null until Init has run. Every message box and
        /// information bar text is looked up through it.
        /// </summary>
        internal ResourceManager m_rm = null;
        /// <summary>
        /// Handed to the grid as ResultOpener, so opening a grid row calls back into Open on this
        /// control.
        /// </summary>
        internal WorkItemInternals wiInternals;


		/// <summary>
		/// Static, so every instance shares it. Set only by Init and read by WorkItemIDStore,
		/// which therefore needs Init to have run.
		/// </summary>
		private static EA.Repository EARepository;
		private System.ComponentModel.IContainer components;
		private EAWorkItemGrid eaWorkItemGrid1;
		private Microsoft.TeamFoundation.WorkItemTracking.Controls.WorkItemFormControl workItemFormControl1;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.Panel panel1;
		private Microsoft.TeamFoundation.WorkItemTracking.Controls.WorkItemInformationBar workItemInformationBar1;
		private System.Windows.Forms.ToolStrip toolStrip1;
		private System.Windows.Forms.ToolStripButton toolStripBtnSave;
		private System.Windows.Forms.ToolStripSplitButton toolStripBtnNew;
		private System.Windows.Forms.ToolStripButton toolStripBtnProperties;
		private System.Windows.Forms.ToolStripButton toolStripBtnConnect;
		private System.Windows.Forms.ToolStripButton toolStripBtnLink;
		private System.Windows.Forms.ToolStripButton toolStripBtnUnlink;
		private System.Windows.Forms.ToolStripButton toolStripBtnDisconnect;
        /// <summary>
        /// Work item type used by the New button. It is filled with the first available type when
        /// empty, and each opening of the drop-down resets it to that first type.
        /// </summary>
        internal string m_strLastType = string.Empty;


		public WorkItemControl()
		{
            // Add an event to resolve the Connection dll files depending on the UseInterface information in the registry
            AppDomain domain = AppDomain.CurrentDomain;
            // Subscribed before InitializeComponent, which constructs controls from the Team
            // Foundation assemblies this handler can resolve. Each new instance adds another
            // subscription of the same static method.
            domain.AssemblyResolve += new ResolveEventHandler(domain_AssemblyResolve);

            Trace.WriteLine("WorkItemControl");

            try
			{
                // Clears the repository reference shared by all instances. WorkItemIDStore cannot
                // be used again until Init sets it.
                EARepository = null;

				// Required for Windows Form Designer support
				InitializeComponent();
			}
			catch (Exception ex)
			{
                Trace.WriteLine(ex.Message);
				throw(ex);
			}
            Trace.WriteLine("WorkItemControl End");
            // Sets the initial toolbar state from TeamLink's connection flags with creation
            // disabled. Any exception thrown there is swallowed inside the method.
            EnableDisableToolbarBtns(false);
		}
        private static Assembly domain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            String strAssemblyName = args.Name;

            // Remove the version info if there is any
            String[] splitName = strAssemblyName.Split(',');
            String name = splitName[0];
            // A name without a version (a simple name) gives null here rather than throwing.
            Version version = new AssemblyName(strAssemblyName).Version;
            Assembly result = null;

            switch (name)
            {
                case "Microsoft.VisualStudio.TeamFoundation":
                case "Microsoft.TeamFoundation.Client":
                case "Microsoft.TeamFoundation.WorkItemTracking.Client":
                case "Microsoft.TeamFoundation.WorkItemTracking.Controls":
                    result = LoadVSPrivateAssembly(name, version);
                    break;
            }
            return result;
        }
        /// <summary>
        /// Chooses a Visual Studio registry key, starting from TeamLink's DTE path, and reads its
        /// InstallDir. It then loads assemblyName.dll from PrivateAssemblies, or from
        /// ReferenceAssemblies\v2.0 when the first file is missing. Any failure along the way,
        /// including a null assemblyVer, ends in a null return.
        /// </summary>
        private static Assembly LoadVSPrivateAssembly(string assemblyName, Version assemblyVer)
        {
            Assembly result = null;

            Trace.WriteLine("WIC - Trace");
            try
            {
                // Default key. It is kept when the running DTE version equals the requested major
                // version, or when no installed-version flag applies below.
                string szRegPath = TeamLink.theTeamLink.GetDTEPath();
                bool bUse2005 = false;
                bool bUse2008 = false;
                bool bUse2010 = false;
                bool bUse2012 = false;
                bool bUse2013 = false;
                // Each probe sets its flag only when the named value exists and is a DWORD, which
                // reads back as int. A missing key or a string value leaves the flag false. The
                // 8.0 and 9.0 probes read UseInterface; the later ones read UseVsProductID.
                using (RegistryKey subkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\VisualStudio\8.0\InstalledProducts\Team Explorer"))
                {
                    if (subkey != null)
                    {
                        object o = subkey.GetValue("UseInterface");
                        if (o != null && o is int)
                        {
                            bUse2005 = true;
                        }
                    }
                }
                using (RegistryKey subkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\VisualStudio\9.0\InstalledProducts\Team Explorer"))
                {
                    if (subkey != null)
                    {
                        object o = subkey.GetValue("UseInterface");
                        if (o != null && o is int)
                        {
                            bUse2008 = true;
                        }
                    }
                }
                using (RegistryKey subkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\VisualStudio\10.0\InstalledProducts\Team Explorer"))
                {
                    if (subkey != null)
                    {
                        object o = subkey.GetValue("UseVsProductID");
                        if (o != null && o is int)
                        {
                            bUse2010 = true;
                        }
                    }
                }
                // Tries the 32-bit registry view under Wow6432Node first, as found on a 64-bit
                // system, and falls back to the plain path when that key is absent.
                using (RegistryKey wowKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Microsoft\VisualStudio\11.0\InstalledProducts\Team System Tools for Developers"))
                {
                    RegistryKey subkey = wowKey;
                    if (subkey == null)
                    {
                        subkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\VisualStudio\11.0\InstalledProducts\Team System Tools for Developers");
                    }
                    if (subkey != null)
                    {
                        object o = subkey.GetValue("UseVsProductID");
                        subkey.Close(); // the native key, opened above, is not the one the using disposes
                        if (o != null && o is int)
                        {
                            bUse2012 = true;
                        }
                    }
                }
                using (RegistryKey wowKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Microsoft\VisualStudio\12.0\InstalledProducts\Team System Tools for Developers"))
                {
                    RegistryKey subkey = wowKey;
                    if (subkey == null)
                    {
                        subkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\VisualStudio\12.0\InstalledProducts\Team System Tools for Developers");
                    }
                    if (subkey != null)
                    {
                        object o = subkey.GetValue("UseVsProductID");
                        subkey.Close(); // the native key, opened above, is not the one the using disposes
                        if (o != null && o is int)
                        {
                            bUse2013 = true;
                        }
                    }
                }
                Trace.WriteLine("Installed 2005=" + bUse2005.ToString());
                Trace.WriteLine("Installed 2008=" + bUse2008.ToString());
                Trace.WriteLine("Installed 2010=" + bUse2010.ToString());
                Trace.WriteLine("Installed 2012=" + bUse2012.ToString());
                Trace.WriteLine("Installed 2013=" + bUse2013.ToString());

                bool bUseDefault = false;
                // Asks the Visual Studio shell for the running DTE automation object. A null
                // result selects the default order below.
                DTE2 v_DTE = (DTE2)Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(EnvDTE.DTE));
                if (null != v_DTE)
                {
                    try
                    {
                        // A request without a version leaves assemblyVer null. Reading Major then
                        // throws here and lands in the catch, which switches to the default order.
                        Trace.WriteLine(v_DTE.Version + "-" + assemblyVer.Major);
                        if (assemblyVer.Major != Convert.ToSingle(v_DTE.Version))
                        {
                            if (assemblyVer.Major == 8 && bUse2005 != false)
                            {
                                Trace.WriteLine("Use version 8 Assemblies");
                                szRegPath = @"Software\Microsoft\VisualStudio\8.0";
                            }
                            else if (assemblyVer.Major == 9 && bUse2008 != false)
                            {
                                Trace.WriteLine("Use version 9 Assemblies");
                                szRegPath = @"Software\Microsoft\VisualStudio\9.0";
                            }
                            else if (bUse2010)
                            {
                                Trace.WriteLine("Use version 10 Assemblies");
                                szRegPath = @"Software\Microsoft\VisualStudio\10.0";
                            }
                            else if (bUse2012)
                            {
                                Trace.WriteLine("Use version 11 Assemblies");
                                szRegPath = @"Software\Microsoft\VisualStudio\11.0";
                            }
                            else if (bUse2013)
                            {
                                Trace.WriteLine("Use version 12 Assemblies");
                                szRegPath = @"Software\Microsoft\VisualStudio\12.0";
                            }
                        }
                    }
                    catch
                    {
                        Trace.WriteLine("Defaulting to old method ({0})", v_DTE.Version);
                        bUseDefault = true;
                    }
                }
                else
                {
                    bUseDefault = true;
                }
                // The default order prefers the oldest installed version: 8.0, then 9.0, 10.0,
                // 11.0 and 12.0.
                if (bUseDefault)
                {
                    if (bUse2005)
                    {
                        Trace.WriteLine("Use version 8 Assemblies");
                        szRegPath = @"Software\Microsoft\VisualStudio\8.0";
                    }
                    else if (bUse2008)
                    {
                        Trace.WriteLine("Use version 9 Assemblies");
                        szRegPath = @"Software\Microsoft\VisualStudio\9.0";
                    }
                    else if (bUse2010)
                    {
                        Trace.WriteLine("Use version 10 Assemblies");
                        szRegPath = @"Software\Microsoft\VisualStudio\10.0";
                    }
                    else if (bUse2012)
                    {
                        Trace.WriteLine("Use version 11 Assemblies");
                        szRegPath = @"Software\Microsoft\VisualStudio\11.0";
                    }
                    else if (bUse2013)
                    {
                        Trace.WriteLine("Use version 12 Assemblies");
                        szRegPath = @"Software\Microsoft\VisualStudio\12.0";
                    }
                }

                // Opened under HKLM. A missing key, or a missing or non-string InstallDir, only
                // writes a trace and leaves result null.
                using (RegistryKey subkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(szRegPath))
                {

                    if (subkey != null)
                    {
                        object o = subkey.GetValue("InstallDir");
                        if (o != null && o is string)
                        {
                            string installDir = o as string;

                            string assemblyDir = Path.Combine(installDir, @"PrivateAssemblies");
                            string fullPath = Path.Combine(assemblyDir, assemblyName + ".dll");

                            try
                            {
                                // The fallback path is loaded without checking that it exists. If
                                // it does not, LoadFile throws and the catch returns null.
                                if (!File.Exists(fullPath))
                                {
                                    assemblyDir = Path.Combine(installDir, @"ReferenceAssemblies\v2.0");
                                    fullPath = Path.Combine(assemblyDir, assemblyName + ".dll");
                                }
                                // LoadFile loads the exact file at this path, so the assembly
                                // comes from the chosen install directory rather than from the
                                // normal probing path.
                                result = System.Reflection.Assembly.LoadFile(fullPath);
                                Trace.WriteLine("Loaded Assesmbly:" + fullPath);
                            }
                            catch (Exception)
                            {
                                return null;
                            }
                        }
                        else
                        {
                            Trace.WriteLine("VS InstallDir value is missing or invalid");
                        }
                    }
                    else
                    {
                        Trace.WriteLine("Could not open VS registry key");
                    }
                }
            }
            catch
            {
                // Any exception from the registry, DTE or path work ends here, so this method
                // returns null rather than throwing.
                result = null;
            }
            return result;
        }

		/// <summary>
		/// Must run before WorkItemIDStore or anything that reads m_rm is used. It returns
		/// "Repository required" for a null repository, and otherwise whatever TeamLink's Init
		/// returns.
		/// </summary>
		public string Init(EA.Repository Repository)
		{
			if (Repository == null)
			{
				return "Repository required";
			}

			EARepository = Repository;		// for ContrlDisplayWorkItems()

            this.AssignInternal();

			// The form stays hidden until Open shows an item.
			workItemFormControl1.Visible = false;

			// Create a data store
            return TeamLink.theTeamLink.Init(Repository);
		}

        internal void AssignInternal()
        {
            this.wiInternals = new WorkItemInternals(this);
            m_rm = new ResourceManager(this.GetType());
        }

        /// <summary>
        /// Resolves m_nCurrentId to an element, using the package's own element when bIsPackage is
        /// set. m_eleSel becomes null when the ID no longer exists.
        /// </summary>
        internal void UpdateSelectElement()
        {
            EA.Element ele = null;
            if (bIsPackage)
            {
                EA.Package pac = TeamLink.theTeamLink.m_Repository.GetPackageByID(m_nCurrentId);
                if (pac != null)
                {
                    ele = pac.Element;
                }
            }
            else
            {
                ele = TeamLink.theTeamLink.m_Repository.GetElementByID(m_nCurrentId);
            }
            m_eleSel = ele;
        }

        /// <summary>
        /// Builds an unsaved work item of the named type and shows it in the form. The element is
        /// captured first, so SaveWorkItems knows where to add the ID tag.
        /// </summary>
        internal void CreateNewItem(string strType)
        {
            UpdateSelectElement();
            m_bEditMode = true;
            WorkItemType wit = TeamLink.theTeamLink.GetWorkItemTypeFromName(strType);	// Throws an exception if not found

            // A new item has Id 0 until it is saved, and Open and SaveWorkItems rely on that to
            // tell it from loaded items.
            m_WorkItem = new WorkItem(wit);

            Open(m_WorkItem, wit);
        }

        public bool EditMode
        {
            get
            {
                return m_bEditMode;
            }
            set
            {
                m_bEditMode = value;
            }
        }

        /// <summary>
        /// Records the selection only. The grid is reloaded by ShowElementTasks, ShowPackageTasks
        /// or RefreshWorkItemView.
        /// </summary>
        public void SetElementId(int nId) 
        {
            m_nCurrentId = nId;
            bIsPackage = false;
        }

        public void SetPackageId(int nId)
        {
            m_nCurrentId = nId;
            bIsPackage = true;
        }

        /// <summary>
        /// Loads the grid with every work item whose ID is tagged on the element, records the
        /// element as current and enables creation. Nothing happens when TeamLink has no
        /// repository, and an unknown ID gives an empty list, which clears the grid.
        /// </summary>
        public void ShowElementTasks(int ElementID)
        {
            if (TeamLink.theTeamLink.m_Repository == null)
			{
				return;
			}

			List<EA.TaggedValue> listItems = new List<TaggedValue>();
			EA.Element ele = TeamLink.theTeamLink.m_Repository.GetElementByID(ElementID);	// Element or package (same ID)
			if (ele != null)
			{
				foreach (EA.TaggedValue tag in ele.TaggedValues)
				{
					if (StringComparer.OrdinalIgnoreCase.Compare(tag.Name, TagName) == 0)
					{
						listItems.Add(tag);	// Valid workitem, so add it
					}
				}
			}
			SetItem(listItems);
            SetElementId(ElementID);

            EnableDisableToolbarBtns(true);
		}

        /// <summary>
        /// Same lookup as UpdateSelectElement, but it returns the element instead of storing it.
        /// </summary>
        internal EA.Element GetElement()
        {
            EA.Element ele = null;
            if (bIsPackage)
            {
                EA.Package pac = TeamLink.theTeamLink.m_Repository.GetPackageByID(m_nCurrentId);
                if (pac != null)
                {
                    ele = pac.Element;
                }
            }
            else
            {
                ele = TeamLink.theTeamLink.m_Repository.GetElementByID(m_nCurrentId);
            }
            return ele;
        }

        /// <summary>
        /// Returns the work item ID tags of the current selection, matched by name ignoring case.
        /// The list is empty when the element no longer exists.
        /// </summary>
        internal List<TaggedValue> GetCurrentElementTagVals()
        {
            List<TaggedValue> listItems = new List<TaggedValue>();
            EA.Element ele = null;
            if (bIsPackage)
            {
                EA.Package pac = TeamLink.theTeamLink.m_Repository.GetPackageByID(m_nCurrentId);
                if (pac != null)
                {
                    ele = pac.Element;
                }
            }
            else
            {
                ele = TeamLink.theTeamLink.m_Repository.GetElementByID(m_nCurrentId);
            }
            if (ele != null)
            {
                foreach (EA.TaggedValue tag in ele.TaggedValues)
                {
                    if (StringComparer.OrdinalIgnoreCase.Compare(tag.Name, TagName) == 0)
                    {
                        listItems.Add(tag);	// Valid workitem, so add it
                    }
                }
            }
            return listItems;
        }

		/// <summary>
		/// Package counterpart of ShowElementTasks: the tags come from the package's own element,
		/// and the selection is recorded as a package.
		/// </summary>
		public void ShowPackageTasks(int PackageID)
        {
			if (TeamLink.theTeamLink.m_Repository == null)
			{
				return;
			}

			List<EA.TaggedValue> listItems = new List<TaggedValue>();
			
			// Add all work orders associated with this package
			EA.Package pac = TeamLink.theTeamLink.m_Repository.GetPackageByID(PackageID);
			if ( pac != null )
			{
				EA.Element ele = pac.Element;
				if (ele != null)
				{
					foreach (EA.TaggedValue tag in ele.TaggedValues)
					{
						if (StringComparer.OrdinalIgnoreCase.Compare(tag.Name, TagName) == 0)
						{
							listItems.Add(tag);	// Valid workitem, so add it
						}
					}
				}
			}
			SetItem(listItems);
            SetPackageId(PackageID);
            EnableDisableToolbarBtns(true);
        }
        /// <summary>
        /// Turns tagged values into a WIQL query over their IDs and loads the grid. While TeamLink
        /// has no store it returns at once and leaves everything, including edit mode, unchanged.
        /// </summary>
        internal void SetItem(List<EA.TaggedValue> listValues)
		{
			// Do not setup grids if Data Stora gad not created
			if (TeamLink.theTeamLink.GetStore() == null)
			{
				return;
			}

			// Load from a query

			String strLink = String.Empty;
			if (listValues.Count == 0)	// If there are no IDs, create a unique query that returns no work items
			{
				try
				{
					strLink = "select [system.id], [system.workitemtype], [system.assignedto], [system.createdby], [microsoft.vsts.common.priority], [system.title], [system.description] from workitems where [system.id] in (0)";
					// Loading a query that matches nothing empties the grid. Any error is
					// reported, and edit mode is still cleared below.
					eaWorkItemGrid1.LoadFromWiql(TeamLink.theTeamLink.GetStore(), strLink);
					eaWorkItemGrid1.ResultOpener = this.wiInternals;
					//	Pass null to clear any old data. Calling Open() calls Item.Save() which clears the grid
					workItemFormControl1.Item = null;
					workItemFormControl1.Visible = false;
				}
				catch (Exception e)
				{
					Exceptions.Error(e);
				}
				m_bEditMode = false;
				return;
			}

			int nIds = 0;
			String strIds = "";
			strLink = "select [system.id], [system.workitemtype], [system.assignedto], [system.createdby], [microsoft.vsts.common.priority], [system.title], [system.description] from workitems where [system.id] in (";
			int nId;
			// Example: tag values "12", "0" and "7" give "... in (12,7)". Zero IDs are skipped, a
			// null value converts to 0, and a non-numeric value throws FormatException out of
			// SetItem.
			foreach (EA.TaggedValue tag in listValues)
			{
				nId = Convert.ToInt32(tag.Value);
				if (nId != 0)
				{
					if (nIds != 0)
					{
						strIds += ",";
					}
					strIds += nId.ToString();
					nIds++;
				}
			}
			// When every value was zero, strIds stays empty and the grid keeps its previous
			// contents, though edit mode is still cleared and the grid made visible.
			if ( !String.IsNullOrEmpty(strIds) )
			{
				strLink += strIds;
				strLink += ")";
				eaWorkItemGrid1.LoadFromWiql(TeamLink.theTeamLink.GetStore(), strLink);
				eaWorkItemGrid1.ResultOpener = this.wiInternals;

				// The handlers are hooked after the load because they attach to the items of the
				// newly loaded collection.
				this.HookToChangeEvents();

				// The first result is shown in the form. Open skips it if it is already displayed.
				// Ids gone from the server give no result.
				if (eaWorkItemGrid1.WorkItemCollection.Count > 0)
					Open(eaWorkItemGrid1.WorkItemCollection[0], null);
				this.Show();
			}

			m_bEditMode = false;
			eaWorkItemGrid1.Visible = true;
		}

		/// <summary>
		/// Removing each handler before adding it keeps exactly one handler per item, even when the
		/// same item objects are hooked again on a later load.
		/// </summary>
		private void HookToChangeEvents()
		{
			if (eaWorkItemGrid1.WorkItemCollection != null)
			{
				foreach (WorkItem wi in eaWorkItemGrid1.WorkItemCollection)
				{
					wi.FieldChanged -= new WorkItemFieldChangeEventHandler(wi_OnFieldChanged);
					wi.FieldChanged += new WorkItemFieldChangeEventHandler(wi_OnFieldChanged);
				}
			}
		}

		/// <summary>
		/// Returns true while a new item is being edited, or when any loaded item has unsaved
		/// changes. A null grid or collection counts as clean.
		/// </summary>
		public bool IsDirty()
		{
			//If we are editing a new field...
			if (this.EditMode)
			{
				return true;
			}

			if (eaWorkItemGrid1 != null && eaWorkItemGrid1.WorkItemCollection != null)
			{
				foreach (WorkItem wi in eaWorkItemGrid1.WorkItemCollection)
				{
					if (wi.IsDirty)
					{
						return true;
					}
				}
			}

			return false;
		}
        /// <summary>
        /// Runs on every field change of a hooked item and keeps the information bar in step with
        /// it. The bar shows the first invalid field of that work item, formatted into the
        /// INVALID_FIELD resource string, or is hidden when all fields are valid.
        /// </summary>
        private void wi_OnFieldChanged(object sender, WorkItemEventArgs e)
		{
			if (e.Field != null)
			{
				// Validate the changed field.
				if (!e.Field.IsValid)
				{
					workItemInformationBar1.Icon = Microsoft.TeamFoundation.Client.InformationBar.IconType.Error;
					workItemInformationBar1.Text = String.Format(m_rm.GetString("INVALID_FIELD"), e.Field.Name);
					workItemInformationBar1.Show();
				}
				else
				{
					// Ensure that the entire workItem is valid...
					bool bOk = true;
					// The full-field check runs only when the grid holds a collection. Otherwise
					// the bar is cleared as though every field were valid.
					if (eaWorkItemGrid1.WorkItemCollection != null)
					{
						foreach (Field field in e.Field.WorkItem.Fields)
						{
							if ( !field.IsValid )
							{
								workItemInformationBar1.Icon = Microsoft.TeamFoundation.Client.InformationBar.IconType.Error;
								workItemInformationBar1.Text = String.Format(m_rm.GetString("INVALID_FIELD"), field.Name);
								workItemInformationBar1.Show();
								bOk = false;
								break;
							}
						}
					}

					if (bOk)
					{
						// Hide anything in the form control and status broadcaster.
						workItemInformationBar1.Icon = Microsoft.TeamFoundation.Client.InformationBar.IconType.None;
						workItemInformationBar1.Text = String.Empty;
						workItemInformationBar1.Hide();
					}
				}
			}
        }
        /// <summary>
        /// Null or empty text hides the bar. Text made only of spaces, such as "  ", is first made
        /// visible and then hidden by the trimmed check.
        /// </summary>
        private void SetInfoText(String strText)
        {
            workItemInformationBar1.Visible = !String.IsNullOrEmpty(strText);

            workItemInformationBar1.Text = strText;
            // DoEvents processes pending messages so the bar repaints before a long save
            // continues.
            Application.DoEvents();
            if ((strText == null) || (strText.Trim().Length == 0))
            {
                workItemInformationBar1.Hide();
            }
            else
            {
                workItemInformationBar1.Show();
            }
        }
		/// <summary>
		/// Saves either the new item shown in the form or every dirty loaded item. It returns false
		/// when a field is invalid or an exception occurs, and an exception is also reported and
		/// shown in the information bar.
		/// </summary>
		public bool SaveWorkItems()
        {
            try
            {
                bool bSuccess = true;
                // In edit mode with no item in the form, nothing is saved and the result is still
                // true.
                if (this.EditMode) // New item
                {
                    if (this.workItemFormControl1.Item != null)
                    {
                        foreach (Field field in this.workItemFormControl1.Item.Fields)
                        {
                            if (!field.IsValid)
                            {
                                this.SetInfoText( string.Format(m_rm.GetString("INVALID_FIELD"), field.Name) );
                                bSuccess = false;
                                break;
                            }
                        }

                        if (bSuccess)
                        {
                            // Saving first gives the item its server ID, which the tag below
                            // stores.
                            this.workItemFormControl1.Item.Save();

                            TaggedValue tag = null;
                            // Add to tagged value
                            tag = (EA.TaggedValue)m_eleSel.TaggedValues.AddNew(TagName, "");
                            tag.Value = this.workItemFormControl1.Item.Id.ToString();
                            tag.Update();

                            // Records the new item's changed date next to its ID on the same
                            // element.
                            tag = (EA.TaggedValue)m_eleSel.TaggedValues.AddNew(TagChanged, "");
                            tag.Value = this.workItemFormControl1.Item.ChangedDate.ToString();
                            tag.Update();

                            this.EditMode = false;
                            this.SetInfoText(string.Empty);

                            // Reloading the selection re-runs the query, so the new item appears
                            // in the grid alongside the other linked items.
                            if (bIsPackage)
                            {
                                this.ShowPackageTasks(m_nCurrentId);
                            }
                            else
                            {
                                this.ShowElementTasks(m_nCurrentId);
                            }
                        }
                    }
                }
                else
                {
                    bool bDataChanged = false;
                    if (eaWorkItemGrid1.WorkItemCollection != null)
                    {
                        using (new Global.WaitCursor())
                        {
                            WorkItemCollection wics = eaWorkItemGrid1.WorkItemCollection;
                            // Once one item fails validation, bSuccess stays false. Later dirty
                            // items are still checked but not saved, and the method returns false.
                            foreach (WorkItem wi in wics)
                            {
                                if (!wi.IsOpen)
                                {
                                    wi.Open();
                                }

                                if (wi.IsDirty)
                                {
                                    foreach (Field field in wi.Fields)
                                    {
                                        if (!field.IsValid)
                                        {
                                            this.SetInfoText(string.Format(m_rm.GetString("INVALID_FIELD"), field.Name));
                                            bSuccess = false;
                                            break;
                                        }
                                    }

                                    if (bSuccess)
                                    {
                                        this.SetInfoText(string.Empty);
                                        wi.Save();
                                        bDataChanged = true;
                                    }

                                    // The element is re-resolved for each dirty item, and one
                                    // TagChanged value per element holds the date of the last item
                                    // saved. Example: saving items 12 and then 7 leaves item 7's
                                    // ChangedDate.
                                    UpdateSelectElement();
                                    TaggedValue tagCh = null;
                                    // The changed date is recorded only for a saved item.
                                    if (bSuccess && m_eleSel != null)
                                    {
                                        bool bSafeRefresh = false;
                                        // Order is important as "m_eleSel.TaggedValues.Refresh();" also causes the TaggedValues.GetByName() to return null
                                        tagCh = m_eleSel.TaggedValues.GetByName(TagChanged) as TaggedValue;
                                        if (tagCh == null)
                                        {
                                            tagCh = (EA.TaggedValue)m_eleSel.TaggedValues.AddNew(TagChanged, "");
                                            bSafeRefresh = true;
                                        }
                                        if (tagCh != null)
                                        {
                                            tagCh.Value = wi.ChangedDate.ToString();
                                            tagCh.Update();
                                            if (bSafeRefresh)
                                            {
                                                // Safe to put here because tagged values will be retured identically by future calls to get Items
                                                m_eleSel.TaggedValues.Refresh();
                                            }

                                        }
                                    }
                                }
                            }
                        }
                        // The grid is refreshed only when at least one item was actually saved.
                        if (bDataChanged)
                        {
                            eaWorkItemGrid1.RefreshGrid(true, true, true);
                        }
                    }
                }
                return bSuccess;
            }
            catch (Exception e) 
            {
                Exceptions.Error(e);
                this.SetInfoText(e.Message);
            }
            return false;
        }

		/// <summary>
		/// Shows the given work item in the form. Null, or a saved item that is already shown, does
		/// nothing. If the form holds an unsaved new item, the user is first offered a save, and a
		/// failed save cancels the switch.
		/// </summary>
		public void Open(WorkItem item, WorkItemType wit)
		{
            if (item == null)
            {
                return;
            }
            // Example: opening the row for item 12 while item 12 is already shown returns here. A
            // new item has Id 0, so it always passes this check.
            if ((item.Id != 0) && (workItemFormControl1.Item != null) && (workItemFormControl1.Item.Id == item.Id))
            {
                return;
            }

            // Switching away from a new item ends edit mode and clears the form even when the user
            // declines to save, which discards that item.
            if ((workItemFormControl1.Item != null) && (workItemFormControl1.Item.Id == 0))
            {
                if (!PromptForSave())
                {
                    return;
                }
                EditMode = false;
                workItemFormControl1.Item = null;
            }

			using (new Global.WaitCursor())
			{
                // Layout is suspended while the form loads the new item and resumed once it is
                // assigned.
                this.panel1.SuspendLayout();
                if (!item.IsOpen)
                {
                    item.Open();
                }
                try
                {
                    workItemFormControl1.Item = item;
                }
                catch (Exception e)
                {
                    this.SetInfoText(e.Message);
                }
                finally
                {
                    // The form is shown even when assigning the item failed, with the error text
                    // in the information bar.
                    this.workItemFormControl1.Visible = true;
                }
			    this.panel1.ResumeLayout();

                EnableDisableToolbarBtns(true);
            }
		}

        /// <summary>
        /// Returns false only when the user chose to save and the save failed. A clean state, a No
        /// answer, or a successful save all return true.
        /// </summary>
        public bool PromptForSave()
        {
            bool bOk = true;

            if (this.IsDirty())
            {
                DialogResult result = MessageBox.Show(m_rm.GetString("SAVE_WORK_ITEMS"), m_rm.GetString("SAVE_ITEMS_HEADING"), MessageBoxButtons.YesNo);
                if (result == DialogResult.Yes)
                {
                    bool bSave = this.SaveWorkItems();
                    if (!bSave)
                    {
                        MessageBox.Show(m_rm.GetString("INVALID_WORK_ITEMS"), m_rm.GetString("INVALID_WORK_ITEMS_HEADING"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        bOk = false;
                    }
                }
            }

            return bOk;
        }

        /// <summary>
        /// Creates a new item of type m_strLastType for the current selection after offering to
        /// save pending changes. With no work item types the type stays empty,
        /// GetWorkItemTypeFromName throws, and the catch shows the message and leaves edit mode.
        /// DropDownItemClicked also calls this with null arguments.
        /// </summary>
        private void toolStripBtnNew_Click(object sender, EventArgs ea)
		{
			try
			{
				if (TeamLink.theTeamLink.m_Repository == null)
				{
					return;
				}

				if (m_nCurrentId == 0)
				{
					MessageBox.Show(m_rm.GetString("EA_ITEM_MUST_BE_SELECTED"));
					return;
				}
				// Create new work item for the last selected work item, or at least for the first
				if (PromptForSave())
				{
					if (String.IsNullOrEmpty(m_strLastType) && TeamLink.theTeamLink.WorkItemTypes().Length > 0)
					{
						m_strLastType = TeamLink.theTeamLink.WorkItemTypes()[0];
					}

					this.CreateNewItem(m_strLastType);
				}
			}
			catch (Exception e)
			{
				if (e != null)
				{
                    MessageBox.Show(e.Message);
				}
				this.EditMode = false;
			}
		}

        /// <summary>
        /// Rebuilds the list on every opening. Without a connected project it starts a connection
        /// and shows only a disabled hint, so no type can be picked. Exceptions are ignored.
        /// </summary>
        private void toolStripBtnNew_DropDownOpening(object sender, EventArgs e)
        {
			try
			{
				toolStripBtnNew.DropDownItems.Clear();

				if ( ! TeamLink.theTeamLink.IsProjectConnected() )
				{
					TeamLink.theTeamLink.Connect();
					toolStripBtnNew.DropDownItems.Add(m_rm.GetString("USE_PROP_SELECT_PRJ"));
					toolStripBtnNew.DropDownItems[0].Enabled = false;
					toolStripBtnNew.ToolTipText = m_rm.GetString("USE_PROP_SELECT_PRJ");
					return;
				}
                
                foreach (String szType in TeamLink.theTeamLink.WorkItemTypes())
				{
					toolStripBtnNew.DropDownItems.Add(szType);
				}
				// Start off with a valid value
                if (TeamLink.theTeamLink.WorkItemTypes().Length > 0)
                {
                    // Every opening resets the remembered type to the first one, so the button's
                    // default follows the list rather than the last pick.
                    m_strLastType = TeamLink.theTeamLink.WorkItemTypes()[0];

                    toolStripBtnNew.ToolTipText = m_rm.GetString("TOOLTIP_NEW") + " " + m_strLastType;
                }
			}
			catch (Exception)
			{
			}
        }

        /// <summary>
        /// Remembers the picked type, updates the tooltip and then runs the same path as a plain
        /// button click.
        /// </summary>
        private void toolStripBtnNew_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            try
            {
                // Create new work item
                m_strLastType = e.ClickedItem.Text;
                toolStripBtnNew.ToolTipText = m_rm.GetString("TOOLTIP_NEW") + " " + m_strLastType;
                this.toolStripBtnNew_Click(null, null);
            }
            catch (Exception)
            {
            }
        }

        private void toolStripBtnSave_Click(object sender, EventArgs e)
		{
			if (!this.SaveWorkItems())	// Only occurs when data cannot be saved to server. We cannot restore state
			{
				MessageBox.Show(m_rm.GetString("INVALID_WORK_ITEMS"), m_rm.GetString("INVALID_WORK_ITEMS_HEADING"), MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

        /// <summary>
        /// Lets the user pick a server URL and a project. TeamLink receives both only when the
        /// dialog returns OK, and the project also becomes the default when the dialog's SetDefault
        /// reports true. Exceptions go to Exceptions.Error.
        /// </summary>
        private void toolStripBtnProperties_Click(object sender, EventArgs e)
        {
            try
            {
                frmLinkProperties frm = new frmLinkProperties();
                frm.SetServerProjectName(TeamLink.theTeamLink.TeamServerName, TeamLink.theTeamLink.ProjectName);
                DialogResult result = frm.Prompt(VSIntegrateTS.Properties.Resources.ENTER_PROJECT_NAME, true);
                if (result == DialogResult.OK)
                {
                    // Set the properties if modified
                    TeamLink.theTeamLink.SetServerProjectName(frm.GetTFSServerURL(), frm.GetProjectSelected(), true);
                    if (frm.SetDefault())
                    {
                        TeamLink.theTeamLink.SetDefaultProject(frm.GetProjectSelected());
                    }
                }

            }
            catch (Exception ex)
            {
                Exceptions.Error(ex);
            }
        }

        /// <summary>
        /// Calls AttemptToConnect with false for bConnectDialog and, when server, URI and
        /// repository are all present, stores the server name and URI in the repository. Once
        /// connected, it reloads the work items of the current selection.
        /// </summary>
        private void toolStripBtnConnect_Click(object sender, EventArgs e)
        {
            try
            {
                string strServer, strUri;
                TeamLink.theTeamLink.AttemptToConnect(out strServer, out strUri, false);
                if (!String.IsNullOrEmpty(strServer) && !String.IsNullOrEmpty(strUri) && TeamLink.theTeamLink.m_Repository != null)
                {
                    // Save server name and URI here
                    TeamLink.theTeamLink.m_Repository.CustomCommand(
                        "CTeamServer",                      // Cannot be changed 
                        "SetTeamServerConnection",          // Cannot be changed 
                        "Connect=1;TsName=" + strServer + ";TsUrl=" + strUri);
                }

                if (TeamLink.theTeamLink.IsServerConnected())
                {
                    toolStripBtnConnect.Enabled = false;
                    toolStripBtnDisconnect.Enabled = true;
                    this.EnableDisableToolbarBtns(true);
                    //	Load list from seek after the initial login for simple users. This allows them to select
                    // an item in EA first, then switch to VSIP
                    if (m_nCurrentId != 0 && TeamLink.theTeamLink.m_Repository != null)
                    {
                        if (bIsPackage)
                        {
                            this.ShowPackageTasks(m_nCurrentId);
                        }
                        else
                        {
                            this.ShowElementTasks(m_nCurrentId);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Exceptions.Error(ex);
            }
        }

		/// <summary>
		/// Adds an ID tag to the current element or package for each work item ID picked in the
		/// dialog. An ID is added only when it is not already tagged there and TeamLink reports it
		/// as valid, and the view is reloaded afterwards.
		/// </summary>
		private void toolStripBtnLink_Click(object sender, EventArgs ea)
		{
			try
			{
				LinkWorkItem2Ea frm = new LinkWorkItem2Ea();
				DialogResult result = frm.ShowDialog();
				if (result == DialogResult.OK)
				{
					//Open the last selected element.
					EA.Element parent = GetElement();	// Will work for a package as well
					if (parent != null)
					{
						foreach (string strWId in frm.m_aryListId)
						{
							// Each ID has its own try block, so a failure for one ID, such as a
							// non-numeric value reaching Convert.ToInt32, skips only that ID.
							try
							{
								// Names are compared with ==, so case must match exactly here.
								// Values are compared as raw strings, so "7" and "07" count as
								// different IDs.
								bool bFound = false;
								foreach (EA.TaggedValue tag in parent.TaggedValues)
								{
									if (tag.Name == TagName)
									{
										if (tag.Value == strWId)
										{
											bFound = true;
										}
									}

								}

								if (!bFound)
								{
                                    if (TeamLink.theTeamLink.IsValidWorkItem( Convert.ToInt32(strWId) ))
									{
									    EA.TaggedValue tag = null;
									    // Add workitem information to the EA Element Table
									    tag = (EA.TaggedValue)parent.TaggedValues.AddNew(TagName, "");
									    tag.Value = strWId;
									    tag.Update();
									}
								}
							}
							catch
							{
							}
						}
					}
					// need to refresh the Tabview

					RefreshWorkItemView();
				}
			}
			catch (Exception e)
			{
				Exceptions.Error(e);
			}
		}

		/// <summary>
		/// Removes ID tags from the current element. With more than one linked item the user picks
		/// which to remove, and Cancel aborts; a single item is removed directly, and with none
		/// nothing changes.
		/// </summary>
		private void toolStripBtnUnlink_Click(object sender, EventArgs ea)
		{
			try
			{
				List<EA.TaggedValue> listAvail = GetCurrentElementTagVals();
				SortedList<short, short> listToDelete = new SortedList<short, short>();
				// if there is more than 1 item, show selection form
				if (listAvail.Count > 1)
				{
					WorkItemSelect frm = new WorkItemSelect();
					frm.SetItemList(listAvail);
					DialogResult result = frm.ShowDialog();
					if (result == DialogResult.Cancel)
					{
						return;
					}
					listAvail = frm.GetItemList();
				}

				//Open the last selected element.
				EA.Element parent = GetElement();
				if (parent == null)
				{
					return;
				}
				// Counts every tagged value, not only ID tags, because Delete takes a position in
				// the full collection. Example: tags [A, TeamSystemWorkOrder=5, B,
				// TeamSystemWorkOrder=9] with 9 selected records index 3.
				short nTagIndex = 0;
				foreach (EA.TaggedValue tag in parent.TaggedValues)
				{
					if (StringComparer.OrdinalIgnoreCase.Compare(tag.Name, TagName) == 0)
					{
						short i = 0;
						// Remove the tagged values that exist in the selected list
						for (i = 0; i < listAvail.Count; i++)
						{
							if (listAvail[i].Value == tag.Value)
							{
								// Each index is added at most once, so the SortedList never sees a
								// duplicate key, and it keeps the indexes in ascending order.
								listToDelete.Add(nTagIndex, nTagIndex);
								break;
							}
						}
					}
					nTagIndex++;
				}

				// Remove the tagval objects from the list
				for (short i = (short)(listToDelete.Count - 1); i >= 0; i--)
				{
					parent.TaggedValues.Delete(listToDelete.Keys[i]);
				}
				parent.Update();
				// need to refresh the Tabview
				
				RefreshWorkItemView();
			}
			catch (Exception ex)
			{
				Exceptions.Error(ex);
			}
		}
        /// <summary>
        /// Reloads the grid for the current selection and records its kind again. It runs after
        /// linking or unlinking has changed the tags.
        /// </summary>
        internal void RefreshWorkItemView()
        {
            if (this.bIsPackage)
            {
                this.SetPackageId(m_nCurrentId);
                this.ShowPackageTasks(m_nCurrentId);
            }
            else
            {
                this.SetElementId(m_nCurrentId);
                this.ShowElementTasks(m_nCurrentId);
            }
        }

        /// <summary>
        /// Acts only when a server name is known: it records the disconnection in the repository,
        /// disconnects TeamLink and disables the project buttons.
        /// </summary>
        private void toolStripBtnDisconnect_Click(object sender, EventArgs e)
        {

            try
            {
                if (!String.IsNullOrEmpty(TeamLink.theTeamLink.TeamServerName))
                {
                    // Save server name and URI here
                    TeamLink.theTeamLink.m_Repository.CustomCommand(
                        "CTeamServer",                      // Cannot be changed 
                        "SetTeamServerConnection",          // Cannot be changed 
                        "Connect=0;TsName=" + TeamLink.theTeamLink.TeamServerName);

                    TeamLink.theTeamLink.Disconnect();
                    toolStripBtnConnect.Enabled = true;
                    toolStripBtnDisconnect.Enabled = false;
                    this.EnableDisableToolbarBtns(false);
                }
            }
            catch (Exception ex)
            {
                Exceptions.Error(ex);
            }
        }

        /// <summary>
        /// Example: with the server connected but no project, a call with true enables New,
        /// Properties and Disconnect, and disables Save, Link, Unlink and Connect. Exceptions are
        /// ignored.
        /// </summary>
        public void EnableDisableToolbarBtns(bool bEnableCreate)
        {
            try
            {
                bool bConnected = TeamLink.theTeamLink.IsServerConnected();
                bool bProject = TeamLink.theTeamLink.IsProjectConnected();

                this.toolStripBtnNew.Enabled = bEnableCreate;
                this.toolStripBtnSave.Enabled = ( bProject ? bEnableCreate : false );
                this.toolStripBtnLink.Enabled = ( bProject ? bEnableCreate : false );
                this.toolStripBtnUnlink.Enabled = ( bProject ? bEnableCreate : false );
                // These two controlled by Connected ans Disconnected Mode
                this.toolStripBtnProperties.Enabled = bConnected;
                this.toolStripBtnConnect.Enabled = !bConnected;
                this.toolStripBtnDisconnect.Enabled = bConnected;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The public members from here through TLDisconnect pass their calls straight to
        /// TeamLink.theTeamLink and add no state or checks of their own.
        /// </summary>
        public void ImportRequirements( int nPackageId )
        {
            TeamLink.theTeamLink.ImportRequirements( nPackageId );
        }

        public void SynchronizePackageWI(int nPackageId)
        {
            TeamLink.theTeamLink.PackageSynchronizeWI( nPackageId );
        }

        public void SynchronizeElementWI(int nElementId)
        {
            TeamLink.theTeamLink.ElementSynchronizeWI(nElementId);
        }

        public void SynchronizePackageToWI(int nPackageId)
        {
            TeamLink.theTeamLink.PackageSynchronizeToWI(nPackageId);
        }

        public void SynchronizeElementToWI(int nElementId)
        {
            TeamLink.theTeamLink.ElementSynchronizeToWI(nElementId);
        }

        public void MapWorkItemsFields()
        {
            TeamLink.theTeamLink.MapWorkItemsFields();
        }

        public void ManageLinkedQueries(int nPackageId)
        {
            TeamLink.theTeamLink.ManageLinkedQueries(nPackageId);
        }

        public bool TLIsIsServerConnected()
        {
            return TeamLink.theTeamLink.IsServerConnected();
        }

        public void TLAttemptToConnect(out string strServerName, out string strServerUri, bool bConnectDialog)
        {
            TeamLink.theTeamLink.AttemptToConnect(out strServerName, out strServerUri, bConnectDialog);
        }
        public string TLTeamServerName()
        {
            return TeamLink.theTeamLink.TeamServerName;
        }
        public void TLDisconnect()
        {
            TeamLink.theTeamLink.Disconnect();
        }

        /// <summary>
        /// The host passes these as plain integers. Values outside this list are treated as
        /// elements by WVSetId and WorkItemIDStore.
        /// </summary>
        internal enum EnumNodeType : int
        {
            ntRootNode = 0,
            ntViewNode = 1,
            ntDiagramNode = 2,
            ntPackageNode = 3,
            ntClassNode = 4,
            ntOpNode = 5,
            ntAtNode = 6
        };

        /// <summary>
        /// Root, view and package nodes are recorded as package IDs, and every other value is
        /// recorded as an element ID. Example: (42, 3) selects package 42, while (42, 4) or an
        /// unknown type such as (42, 99) selects element 42.
        /// </summary>
        public void WVSetId(int ElementID, int nEleType)
        {
            EnumNodeType eType = (EnumNodeType)nEleType;

            switch (eType)
            {
                case EnumNodeType.ntPackageNode:
                case EnumNodeType.ntRootNode:
                case EnumNodeType.ntViewNode:

                    this.SetPackageId(ElementID);
                    break;

                default:
                    this.SetElementId(ElementID);
                    break;
            }
        }

        /// <summary>
        /// Reloads the grid for a node reported by the host, but only while the server is
        /// connected. For ntDiagramNode, ntOpNode and ntAtNode the list is empty, which clears the
        /// grid, and the creation buttons are disabled.
        /// </summary>
        public void ContrlDisplayWorkItems(int EANodeID, int EANodeType)
        {
            if (TeamLink.theTeamLink.IsServerConnected())
            {
                List<EA.TaggedValue> listIDs = WorkItemIDStore.Get(EANodeID, (EnumNodeType)EANodeType);
                if (listIDs != null)
                {
                    this.WVSetId(EANodeID, EANodeType);
                    this.SetItem(listIDs);
                    this.EnableDisableToolbarBtns(WorkItemIDStore.CanHaveWorkItems((EnumNodeType)EANodeType));
                }
            }

        }
        /// <summary>
        /// Clears the grid, since an empty list makes SetItem load the query that matches no IDs.
        /// </summary>
        public void WVDisplayDefaultWorkItems()
        {
            List<EA.TaggedValue> listItems = new List<TaggedValue>();
            WVDisplayWorkItems(listItems);
        }

        private void WVDisplayWorkItems(List<EA.TaggedValue> listItems)
        {
            this.SetItem(listItems);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WorkItemControl));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            this.workItemFormControl1 = new Microsoft.TeamFoundation.WorkItemTracking.Controls.WorkItemFormControl();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.panel1 = new System.Windows.Forms.Panel();
            this.workItemInformationBar1 = new Microsoft.TeamFoundation.WorkItemTracking.Controls.WorkItemInformationBar();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripBtnNew = new System.Windows.Forms.ToolStripSplitButton();
            this.toolStripBtnSave = new System.Windows.Forms.ToolStripButton();
            this.toolStripBtnLink = new System.Windows.Forms.ToolStripButton();
            this.toolStripBtnUnlink = new System.Windows.Forms.ToolStripButton();
            this.toolStripBtnProperties = new System.Windows.Forms.ToolStripButton();
            this.toolStripBtnConnect = new System.Windows.Forms.ToolStripButton();
            this.toolStripBtnDisconnect = new System.Windows.Forms.ToolStripButton();
            this.eaWorkItemGrid1 = new EAWorkItemGrid();
            this.panel1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.eaWorkItemGrid1)).BeginInit();
            this.SuspendLayout();
            // 
            // workItemFormControl1
            // 
            this.workItemFormControl1.AccessibleName = "";
            this.workItemFormControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.workItemFormControl1.FormDefinition = null;
            this.workItemFormControl1.Item = null;
            this.workItemFormControl1.LayoutTargetName = "";
            this.workItemFormControl1.Location = new System.Drawing.Point(0, 0);
            this.workItemFormControl1.Name = "workItemFormControl1";
            this.workItemFormControl1.ReadOnly = false;
            this.workItemFormControl1.ServiceProvider = null;
            this.workItemFormControl1.Size = new System.Drawing.Size(489, 133);
            this.workItemFormControl1.StatusHandler = null;
            this.workItemFormControl1.TabIndex = 3;
            this.workItemFormControl1.UserActionRequiredBackColor = System.Drawing.SystemColors.Info;
            this.workItemFormControl1.UserActionRequiredForeColor = System.Drawing.SystemColors.InfoText;
            // 
            // splitter1
            // 
            this.splitter1.Dock = System.Windows.Forms.DockStyle.Top;
            this.splitter1.Location = new System.Drawing.Point(0, 246);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(489, 3);
            this.splitter1.TabIndex = 0;
            this.splitter1.TabStop = false;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.workItemFormControl1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 249);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(489, 133);
            this.panel1.TabIndex = 5;
            // 
            // workItemInformationBar1
            // 
            this.workItemInformationBar1.AutoGrowMaxHeight = 0;
            this.workItemInformationBar1.BorderColor = System.Drawing.SystemColors.ControlDark;
            this.workItemInformationBar1.BorderPadding = new System.Windows.Forms.Padding(0);
            this.workItemInformationBar1.BorderSides = Microsoft.TeamFoundation.Client.BorderPanel.Sides.Left | Microsoft.TeamFoundation.Client.BorderPanel.Sides.Top | Microsoft.TeamFoundation.Client.BorderPanel.Sides.Right | Microsoft.TeamFoundation.Client.BorderPanel.Sides.Bottom;
            this.workItemInformationBar1.BorderStyle = System.Windows.Forms.ButtonBorderStyle.Solid;
            this.workItemInformationBar1.Dock = System.Windows.Forms.DockStyle.Top;
            this.workItemInformationBar1.ForeColor = System.Drawing.SystemColors.InfoText;
            this.workItemInformationBar1.Icon = Microsoft.TeamFoundation.Client.InformationBar.IconType.None;
            this.workItemInformationBar1.InfoBackColor = System.Drawing.SystemColors.Info;
            this.workItemInformationBar1.InfoForeColor = System.Drawing.SystemColors.InfoText;
            this.workItemInformationBar1.InnerColor = System.Drawing.SystemColors.Info;
            this.workItemInformationBar1.LinkForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(255)))));
            this.workItemInformationBar1.Location = new System.Drawing.Point(0, 25);
            this.workItemInformationBar1.MinimumSize = new System.Drawing.Size(100, 23);
            this.workItemInformationBar1.Name = "workItemInformationBar1";
            this.workItemInformationBar1.Padding = new System.Windows.Forms.Padding(1);
            this.workItemInformationBar1.ProgressBarValue = 0;
            this.workItemInformationBar1.ProgressText = "";
            this.workItemInformationBar1.Size = new System.Drawing.Size(489, 23);
            this.workItemInformationBar1.TabIndex = 0;
            this.workItemInformationBar1.UseInnerColor = true;
            this.workItemInformationBar1.Visible = false;
            this.workItemInformationBar1.WarningBackColor = System.Drawing.SystemColors.Info;
            this.workItemInformationBar1.WarningForeColor = System.Drawing.SystemColors.InfoText;
            this.workItemInformationBar1.WrapText = true;
            // 
            // toolStrip1
            // 
            this.toolStrip1.BackColor = System.Drawing.SystemColors.MenuBar;
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripBtnNew,
            this.toolStripBtnSave,
            this.toolStripBtnLink,
            this.toolStripBtnUnlink,
            this.toolStripBtnProperties,
            this.toolStripBtnConnect,
            this.toolStripBtnDisconnect});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(489, 25);
            this.toolStrip1.TabIndex = 6;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripBtnNew
            // 
            this.toolStripBtnNew.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripBtnNew.Image = ((System.Drawing.Image)(resources.GetObject("toolStripBtnNew.Image")));
            this.toolStripBtnNew.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripBtnNew.Name = "toolStripBtnNew";
            this.toolStripBtnNew.Size = new System.Drawing.Size(32, 22);
            this.toolStripBtnNew.Text = "Bug";
            this.toolStripBtnNew.ButtonClick += new System.EventHandler(this.toolStripBtnNew_Click);
            this.toolStripBtnNew.DropDownOpening += new System.EventHandler(this.toolStripBtnNew_DropDownOpening);
            this.toolStripBtnNew.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.toolStripBtnNew_DropDownItemClicked);
            // 
            // toolStripBtnSave
            // 
            this.toolStripBtnSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripBtnSave.Image = ((System.Drawing.Image)(resources.GetObject("toolStripBtnSave.Image")));
            this.toolStripBtnSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripBtnSave.Name = "toolStripBtnSave";
            this.toolStripBtnSave.Size = new System.Drawing.Size(23, 22);
            this.toolStripBtnSave.Text = "Save";
            this.toolStripBtnSave.Click += new System.EventHandler(this.toolStripBtnSave_Click);
            // 
            // toolStripBtnLink
            // 
            this.toolStripBtnLink.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripBtnLink.Image = ((System.Drawing.Image)(resources.GetObject("toolStripBtnLink.Image")));
            this.toolStripBtnLink.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripBtnLink.Name = "toolStripBtnLink";
            this.toolStripBtnLink.Size = new System.Drawing.Size(23, 22);
            this.toolStripBtnLink.Text = "Link Work Items";
            this.toolStripBtnLink.Click += new System.EventHandler(this.toolStripBtnLink_Click);
            // 
            // toolStripBtnUnlink
            // 
            this.toolStripBtnUnlink.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripBtnUnlink.Image = ((System.Drawing.Image)(resources.GetObject("toolStripBtnUnlink.Image")));
            this.toolStripBtnUnlink.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripBtnUnlink.Name = "toolStripBtnUnlink";
            this.toolStripBtnUnlink.Size = new System.Drawing.Size(23, 22);
            this.toolStripBtnUnlink.Text = "Unlink Work Items";
            this.toolStripBtnUnlink.Click += new System.EventHandler(this.toolStripBtnUnlink_Click);
            // 
            // toolStripBtnProperties
            // 
            this.toolStripBtnProperties.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripBtnProperties.Image = ((System.Drawing.Image)(resources.GetObject("toolStripBtnProperties.Image")));
            this.toolStripBtnProperties.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripBtnProperties.Name = "toolStripBtnProperties";
            this.toolStripBtnProperties.Size = new System.Drawing.Size(23, 22);
            this.toolStripBtnProperties.Text = "Properties";
            this.toolStripBtnProperties.Click += new System.EventHandler(this.toolStripBtnProperties_Click);
            // 
            // toolStripBtnConnect
            // 
            this.toolStripBtnConnect.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripBtnConnect.Image = ((System.Drawing.Image)(resources.GetObject("toolStripBtnConnect.Image")));
            this.toolStripBtnConnect.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripBtnConnect.Name = "toolStripBtnConnect";
            this.toolStripBtnConnect.Size = new System.Drawing.Size(23, 22);
            this.toolStripBtnConnect.Text = "Connect";
            this.toolStripBtnConnect.ToolTipText = "Connect";
            this.toolStripBtnConnect.Click += new System.EventHandler(this.toolStripBtnConnect_Click);
            // 
            // toolStripBtnDisconnect
            // 
            this.toolStripBtnDisconnect.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripBtnDisconnect.Enabled = false;
            this.toolStripBtnDisconnect.Image = ((System.Drawing.Image)(resources.GetObject("toolStripBtnDisconnect.Image")));
            this.toolStripBtnDisconnect.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripBtnDisconnect.Name = "toolStripBtnDisconnect";
            this.toolStripBtnDisconnect.Size = new System.Drawing.Size(23, 22);
            this.toolStripBtnDisconnect.Text = "Disconnect";
            this.toolStripBtnDisconnect.Click += new System.EventHandler(this.toolStripBtnDisconnect_Click);
            // 
            // eaWorkItemGrid1
            // 
            this.eaWorkItemGrid1.AllowUserToAddRows = false;
            this.eaWorkItemGrid1.AllowUserToDeleteRows = false;
            this.eaWorkItemGrid1.AllowUserToOrderColumns = true;
            this.eaWorkItemGrid1.AllowUserToResizeRows = false;
            this.eaWorkItemGrid1.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.DisplayedCells;
            this.eaWorkItemGrid1.BackgroundColor = System.Drawing.SystemColors.Window;
            this.eaWorkItemGrid1.BoldDirtyItems = false;
            this.eaWorkItemGrid1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.eaWorkItemGrid1.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.SingleHorizontal;
            this.eaWorkItemGrid1.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.eaWorkItemGrid1.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.eaWorkItemGrid1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.eaWorkItemGrid1.DisplayIsDirtyColumn = true;
            this.eaWorkItemGrid1.DisplayRowHeader = false;
            this.eaWorkItemGrid1.Dock = System.Windows.Forms.DockStyle.Top;
            this.eaWorkItemGrid1.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.eaWorkItemGrid1.EnableHeadersVisualStyles = false;
            this.eaWorkItemGrid1.GridColor = System.Drawing.SystemColors.ButtonFace;
            this.eaWorkItemGrid1.Location = new System.Drawing.Point(0, 48);
            this.eaWorkItemGrid1.Name = "eaWorkItemGrid1";
            this.eaWorkItemGrid1.PauseBeforeFill = 500;
            this.eaWorkItemGrid1.ReadOnly = true;
            this.eaWorkItemGrid1.ResultOptions = null;
            this.eaWorkItemGrid1.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.ControlDark;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.ControlLightLight;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.eaWorkItemGrid1.RowHeadersDefaultCellStyle = dataGridViewCellStyle2;
            this.eaWorkItemGrid1.RowHeadersVisible = false;
            this.eaWorkItemGrid1.RowHeadersWidth = 35;
            this.eaWorkItemGrid1.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.eaWorkItemGrid1.RowTemplate.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.eaWorkItemGrid1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.eaWorkItemGrid1.Size = new System.Drawing.Size(489, 198);
            this.eaWorkItemGrid1.SortBackcolor = System.Drawing.Color.FromArgb(((int)(((byte)(247)))), ((int)(((byte)(247)))), ((int)(((byte)(247)))));
            this.eaWorkItemGrid1.SortForecolor = System.Drawing.SystemColors.ControlText;
            this.eaWorkItemGrid1.StretchLastColumn = true;
            this.eaWorkItemGrid1.TabIndex = 3;
            this.eaWorkItemGrid1.ValueProvider = null;
            this.eaWorkItemGrid1.VirtualMode = true;
            this.eaWorkItemGrid1.VirtualThumbTracking = false;
            this.eaWorkItemGrid1.WorkItemCollection = null;
            // 
            // WorkItemControl
            // 
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.splitter1);
            this.Controls.Add(this.eaWorkItemGrid1);
            this.Controls.Add(this.workItemInformationBar1);
            this.Controls.Add(this.toolStrip1);
            this.Name = "WorkItemControl";
            this.Size = new System.Drawing.Size(489, 382);
            this.panel1.ResumeLayout(false);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.eaWorkItemGrid1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

        /// <summary>
        /// Adapter that the grid calls through IResultOpener when a result is opened. It forwards
        /// the call to the owning control's Open, and ComVisible(false) keeps it out of the COM
        /// surface.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(false)]
        internal class WorkItemInternals : EAWorkItemGrid.IResultOpener
        {
            internal WorkItemControl m_WIControl;

            public WorkItemInternals(WorkItemControl wiCtrl)
            {
                this.m_WIControl = wiCtrl;
            }

            public void Open(WorkItem item, WorkItemType wit)
            {
                if (this.m_WIControl != null)
                {
                    this.m_WIControl.Open(item, wit);
                }
            }
        }

        /// <summary>
        /// Static lookups over the shared EARepository, so Init must have run first. Each takes the
        /// node type reported by the host, and package nodes are read through the package's own
        /// element.
        /// </summary>
        internal static class WorkItemIDStore
        {
            internal static EA.Element GetElement(int ElementID, WorkItemControl.EnumNodeType nType)
            {
                EA.Element ele = null;
                switch (nType)
                {
                    case WorkItemControl.EnumNodeType.ntPackageNode:
                    case WorkItemControl.EnumNodeType.ntRootNode:
                    case WorkItemControl.EnumNodeType.ntViewNode:
                        EA.Package pac = WorkItemControl.EARepository.GetPackageByID(ElementID);
                        if (pac != null)
                        {
                            ele = pac.Element;
                        }
                        break;
                    default:
                        ele = WorkItemControl.EARepository.GetElementByID(ElementID);
                        break;
                }
                return ele;
            }
            internal static List<EA.TaggedValue> Get(int ElementID, WorkItemControl.EnumNodeType nType)
            {
                List<EA.TaggedValue> listItems = new List<TaggedValue>();
                // ID 0 returns an empty list without touching the repository.
                if (ElementID == 0)
                {
                    return listItems;
                }

                // Diagram, ntOpNode and ntAtNode nodes return an empty list here. CanHaveWorkItems
                // gives the matching answer for the toolbar state.
                switch (nType)
                {
                    case WorkItemControl.EnumNodeType.ntDiagramNode:
                    case WorkItemControl.EnumNodeType.ntOpNode:
                    case WorkItemControl.EnumNodeType.ntAtNode:
                        return listItems;
                    default:
                        EA.Element ele = GetElement(ElementID, nType);
                        if (ele == null)
                        {
                            return listItems;
                        }

                        foreach (EA.TaggedValue tag in ele.TaggedValues)
                        {
                            if (StringComparer.OrdinalIgnoreCase.Compare(tag.Name, WorkItemControl.TagName) == 0)
                            {
                                listItems.Add(tag);	// Valid workitem, so add it
                            }
                        }
                        return listItems;
                }
            }
            /// <summary>
            /// Returns false for the three node types that Get treats as carrying no IDs, and true
            /// for every other value, including unknown ones.
            /// </summary>
            internal static bool CanHaveWorkItems(WorkItemControl.EnumNodeType nType)
            {
                switch (nType)
                {
                    case WorkItemControl.EnumNodeType.ntDiagramNode:
                    case WorkItemControl.EnumNodeType.ntOpNode:
                    case WorkItemControl.EnumNodeType.ntAtNode:
                        return false;
                    default:
                        return true;
                }
            }
        }
    }
}
