/*
 * Integrates a model repository with Visual Studio as a package: Initialize registers the menu
 * commands, the solution event sink, the DTE solution, document, build and project-item events,
 * the debugger sink and the editor factory. Opening a solution creates the static VSSolution; the
 * handlers ask it and the static EALoader whether a model file is attached, and display, reconnect
 * or close that model. The handlers share their state through static fields, and most of them do
 * nothing, or fail into their catch, until OnAfterOpenSolution has set theSolution and the tree
 * view has been set. Model tree XML is fetched over HTTP from a local port that the loader holds,
 * parsed, passed to VSSolution.RedoConnections and kept in m_XmlTreeView. Tool window frames are
 * cached when the windows are opened, and are hidden or closed when the solution closes or the
 * package is disposed.
 */
using System;
using System.Text;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Shell;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Windows.Forms;
using System.ComponentModel.Design;

namespace Vsip.VSIntegrate
{
    // The provided CLR types and VsPackage attributes are sufficient for the creation of a simple solution VsPackage.
    // Note that each one serves a different role within the VS environment.
    // The ProvideMenuResourceAttribute tells VS where to look to find localizable resources for this package
    // and where to look for the resources corresponding to localizable resources like menus ( which are specified
    // in the .ctmenu file, just like in native VS. The InstalledProductRegistration attribute is used to
    // respond to queries about the VS package when the user does a Help + About. You may localize and rebrand these
    // values effectively making the package appear native to the VS environment. The PackageRegisteration attribute
    // Registers the package with VS and will tell VS that it has resources in the satellite DLL. The DefaultRegistry
    // and DefaultRegistryRoot attribute allow more deñsive placement of VS hives for scenarios where multiple versions
    // of VS may be running on the same machine. Finally the ProvideLoadKey attribute is used to note that VS has resources
    // that need to be checked out when an admin deploies the package.


    [Microsoft.VisualStudio.Shell.ProvideAutoLoad("{F1536EF8-92EC-443C-9ED7-FDADF150DA82}")]
    [ProvideEditorExtension(typeof(EAPEditorFactory), ".eap", 32)]
    [Guid("446DDE99-92B3-40c3-9FEA-2168CFF60ABA")]
    [PackageRegistration(UseManagedResourcesOnly = true)]
    [ProvideLoadKey("Standard", "3.5", "Soltavex Systems UML Integration", "Soltavex Systems Pty Ltd", 101)]
    [DefaultRegistryRoot("Software\\Microsoft\\VisualStudio\\12.0")]
    [InstalledProductRegistration("#110", "#112", "1.0", IconResourceID = 400, LanguageIndependentName = "Soltavex Systems UML Integration")]
    [ProvideMenuResource(1000, 1)]
    [ProvideToolWindow(typeof(EAProjectView))]
    [ProvideToolWindow(typeof(EADiagramView), Style = VsDockStyle.MDI)]
    [ProvideToolWindow(typeof(EAView), Style = VsDockStyle.MDI)]
    [ProvideToolWindow(typeof(EAWorkItemView), Style = VsDockStyle.MDI)]
    [ProvideToolWindow(typeof(EAEditDiagramView), Style = VsDockStyle.MDI)]
    [ProvideEditorLogicalView(typeof(EAPEditorFactory), "{F8392F5D-B6F8-41c8-822C-A1E27063CFD7}")]

    public sealed class VSIntegrate : Package, IVsSolutionEvents, IVsInstalledProduct
    {
        /// <summary>
        /// Set by the constructor, so it always holds the most recently constructed package; other
        /// classes reach the package's members through it.
        /// </summary>
        public static VSIntegrate thePackage;
        public static EnvDTE.DTE theDTE;
        /// <summary>
        /// Null until it is assigned outside this class; the HTTP fetch methods do nothing while it
        /// is null, and OnAfterCloseSolution calls Exit on it but leaves the reference in place.
        /// </summary>
        public static EA.Repository theEARepository;
        public static EA.ModelWatcher theEAModelWatcher = null;
        public static EA.App theEAApp;
        /// <summary>
        /// Created by OnAfterOpenSolution and reset to null by OnAfterCloseSolution, so a null
        /// value means no solution is being handled; the handlers that test it return early in that
        /// case.
        /// </summary>
        internal static VSSolution theSolution;
        /// <summary>
        /// Created once, when the type is initialized, and shared by every handler; it holds the
        /// attached model file path and the socket port that GetBaseURL reads.
        /// </summary>
        internal static EALoader theLoader = new EALoader();
        /// <summary>
        /// Several handlers index its m_Lookup without testing it for null and rely on their catch
        /// blocks; ShowProgressMessage is the only place here that tests it.
        /// </summary>
        public static EATreeView theTreeView;
        /// <summary>
        /// DealWithClick uses this field rather than the pane it finds, so it must already be set
        /// when a diagram request arrives.
        /// </summary>
        internal static EADiagramView theDiagramView;
        /// <summary>
        /// The frames are cached when OpenEAWindows or ShowWorkItemWindow finds the panes;
        /// CloseEAWindows and Dispose close whichever are non-null and do not clear the fields.
        /// </summary>
        private IVsWindowFrame m_ProjectViewFrame;
        private IVsWindowFrame m_DiagramViewFrame;
        private IVsWindowFrame m_WorkItemViewFrame;
        internal IVsWindowFrame m_EditDiagViewFrame;

        /// <summary>
        /// These DTE event objects are kept in fields because an EnvDTE events object that is held
        /// only in a local variable can be garbage-collected, which silently drops the handlers
        /// attached in Initialize.
        /// </summary>
        private EnvDTE.SolutionEvents m_SolutionEvents;
        private EnvDTE.ProjectItemsEvents m_SolutionItemsEvents;
        private EnvDTE.DocumentEvents m_DocumentEvents;
        private EnvDTE.BuildEvents m_BuildEvents;
        private EnvDTE.ProjectItemsEvents m_objProjectItemsEvents;

        /// <summary>
        /// Holds the same GUID string as the ProvideAutoLoad attribute on the class.
        /// </summary>
        private const string SolutionExists_string = "{F1536EF8-92EC-443C-9ED7-FDADF150DA82}";

        /// <summary>
        /// The last model tree that parsed successfully; it stays null until the first fetch
        /// succeeds, and a failed fetch leaves the previous document in place.
        /// </summary>
        public System.Xml.XmlDocument m_XmlTreeView;

        private const int bitmapResourceID = 300;

        private EAPEditorFactory m_EditorFactory;

        /// <summary>
        /// Filled in Initialize from the DTE LocaleID; it stays empty if Initialize fails before
        /// that step.
        /// </summary>
        internal string strCultureUIName = string.Empty;

        /// <summary>
        /// Advised to the debugger in Initialize; IsDebugging reads its m_bIsDebugging flag.
        /// </summary>
        private VsIntegrateDebuggingEvents pSinkDebugging = new VsIntegrateDebuggingEvents();

        /// <summary>
        /// A cookie of zero means the sink was never advised, and Dispose skips the unadvise in
        /// that case.
        /// </summary>
        private uint uintCookieDebugger = 0;
        private uint m_SolutionEventsCookie = 0;
        private IVsDebugger m_pDebugger = null;
        /// <summary>
        /// Set by OnBuildBegin and cleared by OnBuildDone.
        /// </summary>
        public bool m_bIsBuilding = false;

        /// <summary>
        /// A second instance would overwrite thePackage and reset the shared repository and
        /// solution references to null.
        /// </summary>
        public VSIntegrate()
        {
            thePackage = this;
            theEARepository = null;
            theSolution = null;
        }

        /// <summary>
        /// Returns false at once when no solution is open. When no model is attached it runs
        /// AttachOrDetachModel, which takes the attach branch and shows the connect dialog; when a
        /// model is attached it asks the loader to display it. The result is read again afterwards,
        /// so a user who cancels the dialog gets false, and one who picks a file gets true.
        /// </summary>
        public bool CheckEAPFileAttached()
        {
            if (theSolution == null)
                return false;
            if (!theSolution.IsEAPAttached())
                AttachOrDetachModel(null, null);
            else
                theLoader.EnsureModelIsDisplayedAsync(theSolution.AttachedEAP());
            return theSolution.IsEAPAttached();
        }

        /// <summary>
        /// True only when all three windows (project, diagram and edit-diagram) already exist with
        /// a non-zero window handle. The work item window is not checked, and a window that has
        /// never been created makes the result false.
        /// </summary>
        internal bool AreEAWindowsOpen()
        {
            bool bProject = false;
            bool bDiagram = false;
            bool bEditDiagram = false;
            // Passing false to FindToolWindow only looks up an existing pane and never creates
            // one, so this query cannot open windows as a side effect.
            ToolWindowPane pPane = FindToolWindow(typeof(EAProjectView), 0, false);

            if (pPane != null && pPane.Window != null)
            {
                if (pPane.Window.Handle.ToInt32() != 0)
                    bProject = true;
            }
            pPane = FindToolWindow(typeof(EADiagramView), 0, false);
            if (pPane != null && pPane.Window != null)
            {
                if (pPane.Window.Handle.ToInt32() != 0)
                    bDiagram = true;
            }
            pPane = FindToolWindow(typeof(EAEditDiagramView), 0, false);
            if (pPane != null && pPane.Window != null)
            {
                if (pPane.Window.Handle.ToInt32() != 0)
                    bEditDiagram = true;
            }
            if (bProject && bDiagram && bEditDiagram)
                return true;
            return false;
        }

        /// <summary>
        /// Menu handler for the project view command. It returns without doing anything when
        /// CheckEAPFileAttached reports no attached model after its own attach prompt. Any
        /// exception is reported through Exceptions.Error instead of reaching the command
        /// dispatcher.
        /// </summary>
        internal void ShowToolWindows(object sender, System.EventArgs e)
        {
            try
            {
                if (!CheckEAPFileAttached())
                    return;

                theLoader.EnsureModelIsDisplayedAsync(theSolution.AttachedEAP());

            }
            catch (System.Exception ex)
            {
                Exceptions.Error(ex);
            }
        }

        /// <summary>
        /// Creates the tool windows if they are missing. The project view is shown, the diagram
        /// view frame is only cached, and the edit-diagram frame is hidden and given a
        /// WindowFrameSink3 view helper. The work item window is set up the same way with
        /// WindowFrameSinkTFS, but only when team support is detected; in every other case the
        /// project control's team server features are disabled.
        /// </summary>
        internal void OpenEAWindows()
        {
            try
            {
                ToolWindowPane pane = FindToolWindow(typeof(EAProjectView), 0, true);

                if (pane != null)
                    if (pane.Frame != null)
                        m_ProjectViewFrame = (IVsWindowFrame)pane.Frame;

                if (m_ProjectViewFrame != null)
                    m_ProjectViewFrame.Show();

                pane = FindToolWindow(typeof(EADiagramView), 0, true);

                if (pane != null)
                    if (pane.Frame != null)
                        m_DiagramViewFrame = (IVsWindowFrame)pane.Frame;

                // Any failure with the edit-diagram window is swallowed here, so the team server
                // detection below still runs.
                try
                {
                    pane = FindToolWindow(typeof(EAEditDiagramView), 0, true);
                    if (pane != null)
                        if (pane.Frame != null)
                            m_EditDiagViewFrame = (IVsWindowFrame)pane.Frame;

                    if (m_EditDiagViewFrame != null)
                    {
                        m_EditDiagViewFrame.Hide();
                        // Registers the sink object as the frame's view helper while the frame is
                        // hidden, so it is already in place before the window is first shown.
                        m_EditDiagViewFrame.SetProperty((int)__VSFPROPID.VSFPROPID_ViewHelper, new WindowFrameSink3());
                    }
                }
                catch (System.Exception)
                {
                    // nothing
                }

                // Team support counts as present when either registry key, built from the DTE
                // version string, exists under the local machine hive. Any exception raised during
                // the check is logged as a warning and counts as absent.
                bool bHasTFS = true;
                try
                {
                    // The second key is tried only when the first is missing.
                    Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\DevDiv\vstf\Servicing\\" + theDTE.Version + @"\TFC");
                    if (key == null)
                        key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\VisualStudio\" + theDTE.Version + @"\InstalledProducts\Team Explorer");
                    if (key != null)
                    {
                        key.Close();
                        // The server name is read and then discarded, so an exception thrown by
                        // TeamLink at this point reaches the catch and turns team support off.
                        string serverName = TeamLink.theTeamLink.TeamServerName;
                    }
                    else
                        bHasTFS = false;
                }
                catch (System.Exception ex)
                {
                    Exceptions.Warning(ex);
                    bHasTFS = false;
                }

                if (bHasTFS)
                {
                    try
                    {
                        // FindToolWindow is called with create set to true, which is the step that
                        // creates the work item window for ShowWorkItemWindow to find later.
                        pane = FindToolWindow(typeof(EAWorkItemView), 0, true);
                        if (pane != null)
                            if (pane.Frame != null)
                                m_WorkItemViewFrame = (IVsWindowFrame)pane.Frame;

                        if (m_WorkItemViewFrame != null)
                        {
                            m_WorkItemViewFrame.Hide();
                            m_WorkItemViewFrame.SetProperty((int)__VSFPROPID.VSFPROPID_ViewHelper, new WindowFrameSinkTFS());
                        }
                    }
                    catch (System.Exception)
                    {
                        // A failure while setting up the work item window disables the team server
                        // features, just as a missing registry key does.
                        EAProjectControl.theInstance.DisableTeamServer();
                    }
                }
                else
                {
                    EAProjectControl.theInstance.DisableTeamServer();
                }
            }
            catch (System.Exception e)
            {
                Exceptions.Error(e);
            }
        }

        /// <summary>
        /// Uses FRAMECLOSE_PromptSave, so the user may be asked to save before a frame closes. The
        /// cached frame fields keep their references afterwards.
        /// </summary>
        internal void CloseEAWindows()
        {
            if (m_ProjectViewFrame != null)
                m_ProjectViewFrame.CloseFrame((uint)__FRAMECLOSE.FRAMECLOSE_PromptSave);
            if (m_DiagramViewFrame != null)
                m_DiagramViewFrame.CloseFrame((uint)__FRAMECLOSE.FRAMECLOSE_PromptSave);
            if (m_WorkItemViewFrame != null)
                m_WorkItemViewFrame.CloseFrame((uint)__FRAMECLOSE.FRAMECLOSE_PromptSave);
            if (m_EditDiagViewFrame != null)
                m_EditDiagViewFrame.CloseFrame((uint)__FRAMECLOSE.FRAMECLOSE_PromptSave);
        }

        /// <summary>
        /// Looks up the pane without creating it, so the window appears only after OpenEAWindows
        /// has created it; if the lookup finds nothing, any frame cached earlier is shown instead.
        /// Failures are only traced and never reported to the user.
        /// </summary>
        public void ShowWorkItemWindow()
        {
            try
            {
                ToolWindowPane pane = FindToolWindow(typeof(EAWorkItemView), 0, false);
                if (pane != null)
                    if (pane.Frame != null)
                        m_WorkItemViewFrame = (IVsWindowFrame)pane.Frame;

                if (m_WorkItemViewFrame != null)
                    m_WorkItemViewFrame.Show();

            }
            catch
            {
                Trace.WriteLine("Cannot show window");
            }
        }

        /// <summary>
        /// Loads the string through the shell resource manager, keyed by this package's GUID. A
        /// failed HRESULT is turned into an exception by ThrowOnFailure, reported, and the method
        /// then returns an empty string.
        /// </summary>
        public static string GetResourceString(string resourceName)
        {
            try
            {
                String resource;

                IVsResourceManager resourceManager = (IVsResourceManager)GetGlobalService(typeof(SVsResourceManager));
                Guid packageGuid = typeof(VSIntegrate).GUID;
                int hr = resourceManager.LoadResourceString(ref packageGuid, -1, resourceName, out resource);
                ErrorHandler.ThrowOnFailure(hr);
                return resource;
            }
            catch (Exception e)
            {
                Exceptions.Error(e);
            }
            return "";
        }

        public static string GetResourceString(int resourceID)
        {
            // Builds the "#id" form, so 110 becomes "#110", the same form that the
            // InstalledProductRegistration attribute uses.
            return GetResourceString(string.Format("#{0}", resourceID));
        }

        internal bool IsDebugging()
        {
            // Reads the flag that the debugger sink keeps up to date through the events it was
            // advised for in Initialize.
            return pSinkDebugging != null && pSinkDebugging.m_bIsDebugging;
        }

        internal bool IsBuilding()
        {
            return m_bIsBuilding;
        }

        /// <summary>
        /// Only solution folders are examined, because they can hold a model file as a project
        /// item. Each item whose first file name ends in .eap, compared without regard to case, is
        /// handed to SolutionItemRemoved, which closes the connection only when that path equals
        /// the loader's current file.
        /// </summary>
        private void OnProjectRemoved(EnvDTE.Project Project)
        {
            try
            {
                // Is this a solution folder, if so then it may hold an EAP file as a Project item
                if (Project.Kind == EnvDTE80.ProjectKinds.vsProjectKindSolutionFolder)
                {
                    foreach (EnvDTE.ProjectItem item in Project.ProjectItems)
                    {
                        // get_FileNames uses 1-based indexing in DTE, so index 1 is the item's
                        // first file.
                        if (item.get_FileNames(1).EndsWith(".eap", StringComparison.OrdinalIgnoreCase))
                            SolutionItemRemoved(item);
                    }
                }
            }
            catch (Exception e)
            {
                Exceptions.Error(e);
                return;
            }
        }

        #region context_menu_handlers

        /// <summary>
        /// The before-query-status handler changes nothing, so the command keeps its default
        /// visibility and enabled state.
        /// </summary>
        private void QueryClassItemInUML(System.Object sender, System.EventArgs e)
        {
            // There doesn't appear to be a reasonably performant way of working out which class items have been checked.
            OleMenuCommand menuCommand = (OleMenuCommand)sender;
        }

        /// <summary>
        /// Both the class item command and the class member command use the same loader call, which
        /// synchronizes the model tree with the Class View selection.
        /// </summary>
        private void ShowClassItemInUML(System.Object sender, System.EventArgs e)
        {
            try
            {
                theLoader.SynchTreeWithClassViewAsync();
            }
            catch (Exception ex)
            {
                Exceptions.Error(ex);
            }
        }

        private void QueryClassMemberInUML(System.Object sender, System.EventArgs e)
        {
            try
            {
                // There doesn't appear to be a reasonably performant way of working out which class/interface members have been checked.
                OleMenuCommand menuCommand = (OleMenuCommand)sender;
                return;
            }
            catch (Exception ex)
            {
                Exceptions.Error(ex);
            }
        }

        private void ShowClassMemberInUML(System.Object sender, System.EventArgs e)
        {
            try
            {
                theLoader.SynchTreeWithClassViewAsync();
            }
            catch (Exception ex)
            {
                Exceptions.Error(ex);
            }
        }

        /// <summary>
        /// Synchronizes the model tree with the item selected in Solution Explorer.
        /// </summary>
        private void ShowSolutionItemInUML(System.Object sender, System.EventArgs e)
        {
            try
            {
                theLoader.SynchTreeWithSolutionItemAsync();
            }
            catch (Exception ex)
            {
                Exceptions.Error(ex);
            }
        }

        #endregion

        /// <summary>
        /// Runs before the menu shows. It sets the command text to the remove or attach label to
        /// match the current state, and leaves the text unchanged while no solution is open. A
        /// sender that is not an OleMenuCommand raises a cast exception, which is then reported.
        /// </summary>
        public void QueryAttachOrRemoveModel(System.Object sender, System.EventArgs e)
        {
            try
            {
                OleMenuCommand menuCommand = (OleMenuCommand)sender;

                if (menuCommand != null && theSolution != null)
                {
                    if (theSolution.IsEAPAttached())
                        menuCommand.Text = LanguageMap.REMOVE_UML_MODEL;
                    else
                        menuCommand.Text = LanguageMap.ATTACH_UML_MODEL;
                }
            }
            catch (Exception ex)
            {
                Exceptions.Error(ex);
            }
        }

        /// <summary>
        /// Toggles the attachment. When a model is attached, confirming the dialog detaches it
        /// through SetEAP(null). Otherwise, if the solution has several candidate model files, it
        /// returns without asking; if not, it shows the connect dialog and attaches whatever
        /// non-empty path comes back. An empty path, for example from a cancelled dialog, leaves
        /// everything unchanged. Errors are logged as warnings.
        /// </summary>
        private void AttachOrDetachModel(System.Object sender, System.EventArgs e)
        {
            try
            {
                if (theSolution == null)
                    return;
                if (theSolution.IsEAPAttached())
                {
                    // Are you sure?
                    if (MessageBox.Show(string.Format(LanguageMap.ARE_YOU_SURE_YOU_WANT_TO_REMOVE, theSolution.AttachedEAP()), LanguageMap.EA, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.Yes)
                        theSolution.SetEAP(null);
                }
                else
                {
                    if (theSolution.HasMultipleEAs)
                        return;

                    bool bOk = true;
                    if (bOk)
                    {
                        EAConnect dlg = new EAConnect();
                        dlg.ShowDialog();

                        if (!string.IsNullOrEmpty(dlg.FilePath))
                        {
                            // The run-once flag is set only when the dialog reports a "create"
                            // action, and it is set before the path is attached.
                            if (dlg.ConnectAction == "create")
                                theLoader.SetShowRunOnce();
                            theSolution.SetEAP(dlg.FilePath);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Exceptions.Warning(ex);
            }
        }


        /// <summary>
        /// Called once the host has sited the package: the commands, the solution, IDE and
        /// debugger events and the editor factory are joined here.
        /// </summary>
        protected override void Initialize()
        {
            // base.Initialize has to run first, because it makes available the menu command
            // service and the other services requested below.
            base.Initialize();
            try
            {
                theDTE = (EnvDTE.DTE)GetService(typeof(EnvDTE.DTE));
                // The culture name is derived from the IDE's locale ID; for example, LocaleID 1033
                // gives "en-US".
                strCultureUIName = new System.Globalization.CultureInfo(theDTE.LocaleID).Name;

                OleMenuCommandService mcs = GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
                // When the menu command service is unavailable, no commands are added, but the
                // event hookups below still run.
                if (mcs != null)
                {
                    mcs.AddCommand(new OleMenuCommand(ShowToolWindows, new CommandID(GuidList.guidVSIntegrateCmdSet, (int)PkgCmdIDList.cmdidEAProjectView)));
                    // The three commands registered with a query handler update their state before
                    // they are displayed; the other two have no status callback.
                    mcs.AddCommand(new OleMenuCommand(AttachOrDetachModel, null, QueryAttachOrRemoveModel, new CommandID(GuidList.guidVSIntegrateCmdSet, (int)PkgCmdIDList.cmdIDAttachDetachModel)));
                    mcs.AddCommand(new OleMenuCommand(ShowClassItemInUML, null, QueryClassItemInUML, new CommandID(GuidList.guidVSIntegrateCmdSet, (int)PkgCmdIDList.cmdidEACVShowUML)));
                    mcs.AddCommand(new OleMenuCommand(ShowClassMemberInUML, null, QueryClassMemberInUML, new CommandID(GuidList.guidVSIntegrateCmdSet, (int)PkgCmdIDList.cmdidEACVShowMemberUML)));
                    mcs.AddCommand(new OleMenuCommand(ShowSolutionItemInUML, new CommandID(GuidList.guidVSIntegrateCmdSet, (int)PkgCmdIDList.cmdidEASOLShowUML)));
                }

                IVsSolution solution = (IVsSolution)GetService(typeof(SVsSolution));
                // Registers this object as the IVsSolutionEvents sink; the cookie is kept so that
                // Dispose can unadvise it.
                solution.AdviseSolutionEvents(this, out m_SolutionEventsCookie);

                // The cast to Events2 is needed for ProjectItemsEvents, which reports item changes
                // across all projects.
                EnvDTE80.Events2 events = (EnvDTE80.Events2)theDTE.Events;
                m_SolutionEvents = events.SolutionEvents;
                m_SolutionEvents.ProjectRemoved += OnProjectRemoved;
                m_SolutionItemsEvents = events.SolutionItemsEvents;
                m_SolutionItemsEvents.ItemAdded += SolutionItemAdded;
                m_SolutionItemsEvents.ItemRemoved += SolutionItemRemoved;
                // Passing null subscribes to the events of every document, not one window's
                // document.
                m_DocumentEvents = events.get_DocumentEvents(null);
                m_DocumentEvents.DocumentSaved += OnDocumentSaved;
                m_BuildEvents = events.BuildEvents;
                m_BuildEvents.OnBuildBegin += OnBuildBegin;
                m_BuildEvents.OnBuildDone += OnBuildDone;
                m_objProjectItemsEvents = events.ProjectItemsEvents;
                m_objProjectItemsEvents.ItemAdded += ProjectItemAdded;
                m_objProjectItemsEvents.ItemRemoved += ProjectItemRemove;

                m_pDebugger = (IVsDebugger)GetService(typeof(SVsShellDebugger));
                // Advises the debugging sink; IsDebugging later reads its state.
                m_pDebugger.AdviseDebuggerEvents(pSinkDebugging, out uintCookieDebugger);

                m_EditorFactory = new EAPEditorFactory();
                // Registering the factory lets the .eap extension declared by
                // ProvideEditorExtension open through it.
                RegisterEditorFactory(m_EditorFactory);

                // The package loads once a solution exists, so that solution is handled as opened.
                if (theDTE.Solution != null && theDTE.Solution.IsOpen)
                    OnAfterOpenSolution(null, 0);
            }
            catch (Exception ex)
            {
                // Any failure stops the remaining hookups, while the subscriptions made before the
                // failure stay active.
                Exceptions.Error(ex);
            }
        }

        /// <summary>
        /// When disposing, it closes the cached frames, unadvises the debugger and solution sinks,
        /// and then calls base.Dispose. An exception at any step skips the remaining steps,
        /// including base.Dispose, and is logged as a warning.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // If the package is holding onto the EA model file then release it so the project can unload without a dependency hanging around
                if (disposing)
                {
                    if (m_ProjectViewFrame != null)
                        m_ProjectViewFrame.CloseFrame((uint)__FRAMECLOSE.FRAMECLOSE_PromptSave);
                    if (m_DiagramViewFrame != null)
                        m_DiagramViewFrame.CloseFrame((uint)__FRAMECLOSE.FRAMECLOSE_PromptSave);
                    if (m_WorkItemViewFrame != null)
                        m_WorkItemViewFrame.CloseFrame((uint)__FRAMECLOSE.FRAMECLOSE_PromptSave);
                    if (m_EditDiagViewFrame != null)
                        m_EditDiagViewFrame.CloseFrame((uint)__FRAMECLOSE.FRAMECLOSE_PromptSave);

                    // Unadvises only when a debugger was obtained and a non-zero cookie was
                    // recorded.
                    if (m_pDebugger != null)
                        if (uintCookieDebugger > 0)
                            m_pDebugger.UnadviseDebuggerEvents(uintCookieDebugger);
                    IVsSolution solution = (IVsSolution)GetService(typeof(SVsSolution));
                    // A zero cookie means the solution sink was never advised, so the unadvise
                    // call is skipped.
                    if (solution != null && m_SolutionEventsCookie != 0)
                        solution.UnadviseSolutionEvents(m_SolutionEventsCookie);

                    GC.SuppressFinalize(this);
                }
                base.Dispose(disposing);
            }
            catch (Exception ex)
            {
                Exceptions.Warning(ex);
            }
        }

        /// <summary>
        /// Finds the diagram view without creating it, shows its frame and passes the request
        /// string to the static diagram view's control. If the pane does not exist, the user gets
        /// an exclamation message. If the pane has no frame, nothing happens.
        /// </summary>
        internal void DealWithClick(string RequestString)
        {
            try
            {
                // FindToolWindow returns a ToolWindowPane, which is cast to EADiagramView here.
                EADiagramView view = (EADiagramView)FindToolWindow(typeof(EADiagramView), 0, false);

                if (view != null)
                {
                    IVsWindowFrame frame = (IVsWindowFrame)view.Frame;
                    if (frame != null)
                    {
                        frame.Show();
                        theDiagramView.m_Control.SetInnerFrame(RequestString);
                    }
                }
                else
                {
                    Utils.Exclamation(LanguageMap.UML_MODEL_VIEW_NOT_FOUND);
                }
            }
            catch (Exception ex)
            {
                Exceptions.Error(ex);
            }
        }

        #region OnAfterOpenSolution etc.
        /// <summary>
        /// Runs both as the solution event and from Initialize with null and 0. Each call replaces
        /// theSolution with a new VSSolution and refreshes its projects before reading the attached
        /// path. The model is then displayed only if the project view is open. The method always
        /// returns S_OK, so its own failures never affect the shell.
        /// </summary>
        public int OnAfterOpenSolution([In] Object pUnkReserved, [In] int fNewSolution)
        {
            try
            {
                theSolution = new VSSolution();
                // The projects must be refreshed before AttachedEAP is read.
                theSolution.RefreshProjects();
                string path = theSolution.AttachedEAP();
                if (!string.IsNullOrEmpty(path))
                    theLoader.DisplayModelIfProjectViewIsOpenAsync(path);

                if (EAProjectControl.theInstance != null)
                    EAProjectControl.theInstance.EnableDisableTreeViewToolbar();
            }
            catch (Exception ex)
            {
                Exceptions.Warning(ex);
            }
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Closes the loader connection with false, makes the repository exit and clears
        /// theSolution, so the handlers treat the IDE as having no solution open.
        /// </summary>
        public int OnAfterCloseSolution([In] Object pUnkReserved)
        {
            theLoader.CloseEAConnection(false);
            if (theEARepository != null)
                theEARepository.Exit();
            theSolution = null;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Acts only when fRemoved is non-zero, that is, when the project is being removed rather
        /// than merely closed. The project's connection is deleted, its model package node is given
        /// image index 4, and it is dropped from m_Projects. A null theSolution throws at the
        /// lookup, and the exception is reported.
        /// </summary>
        public int OnBeforeCloseProject([In] IVsHierarchy pHierarchy, [In] int fRemoved)
        {
            try
            {
                if (fRemoved != 0)
                {
                    // Get the GUID for this project
                    // http://stackoverflow.com/questions/3351815/how-can-i-get-the-guid-of-a-visual-studio-project-from-when-using-an-ivspackage
                    Guid projectIdGuid;
                    pHierarchy.GetGuidProperty((uint)VSConstants.VSITEMID.Root, (int)__VSHPROPID.VSHPROPID_ProjectIDGuid, out projectIdGuid);
                    // m_Projects is keyed by Guid.ToString(), which gives the lowercase hyphenated
                    // form, for example "446dde99-92b3-40c3-9fea-2168cff60aba".
                    string projId = projectIdGuid.ToString();
                    if (theSolution.m_Projects.ContainsKey(projId))
                    {
                        VSProject proj = theSolution.m_Projects[projId];
                        if (proj != null)
                        {
                            // The package GUID is copied before DeleteConnection runs, and the
                            // lookup below uses that copy.
                            string strPackageGuid = proj.m_EAPackageGuid;
                            proj.DeleteConnection();

                            // The null-conditional operator means that a null repository skips the
                            // tree update without throwing.
                            EA.Package modelpackage = theEARepository?.GetPackageByGuid(strPackageGuid);
                            if (modelpackage != null)
                            {
                                EATreeNode.NodeID id = new EATreeNode.NodeID();
                                id.ID = modelpackage.PackageID;
                                id.Type = EATreeNode.EnumNodeType.ntPackageNode;
                                if (theTreeView.m_Lookup.ContainsKey(id))
                                {
                                    EATreeNode oTreeItem = theTreeView.m_Lookup[id];
                                    // Both the normal and the selected image are set, so the icon
                                    // does not change when the node is selected.
                                    oTreeItem.ImageIndex = 4;
                                    oTreeItem.SelectedImageIndex = 4;
                                }
                            }
                        }
                        // The entry is removed even when its value was null.
                        theSolution.m_Projects.Remove(projId);
                    }
                }
            }
            catch (Exception ex)
            {
                Exceptions.Error(ex);
            }
            return VSConstants.S_OK;
        }

        public int OnAfterOpenProject([In] IVsHierarchy pHierarchy, [In] int fAdded)
        {
            return VSConstants.S_OK;
        }

        public int OnAfterLoadProject([In] IVsHierarchy pStubHierarchy,
                                       [In] IVsHierarchy pRealHierarchy)
        {
            return VSConstants.S_OK;
        }

        public int OnBeforeCloseSolution([In] Object pUnkReserved)
        {
            return VSConstants.S_OK;
        }

        public int OnBeforeUnloadProject([In] IVsHierarchy pRealHierarchy,
                                          [In] IVsHierarchy pStubHierarchy)
        {
            return VSConstants.S_OK;
        }

        public int OnQueryCloseProject([In] IVsHierarchy pHierarchy,
                                        [In] int fRemoving, [In] ref int pfCancel)
        {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Asks separately about unsaved diagram edits and unsaved work items. A Cancel answer to
        /// either sets pfCancel to 1, which tells Visual Studio to abort closing the solution. When
        /// the close is not cancelled, the edit-diagram and work item frames are hidden.
        /// </summary>
        public int OnQueryCloseSolution([In] Object pUnkReserved, [In] ref int pfCancel)
        {
            DialogResult result = DialogResult.Yes;  // unless otherwise modified by using the EA Editor, assume we want to save the changes made.

            // Are the Editor Window Frame open and having content/are to be checked for anything requiring saving?
            if (EAEditDiagramView.m_thisObj != null && EAEditDiagramView.m_thisObj.m_Control != null && EAEditDiagramView.m_thisObj.m_Control.axDiagramView1.IsModified)
            {
                // check if we have auto enabled
                bool bAskSaveDialog = true;
                // CreateSubKey opens the key, or creates it if it is missing, so the key exists
                // afterwards; a missing value falls back to "0", which means the user is asked.
                Microsoft.Win32.RegistryKey EAOptionsKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("SOFTWARE\\Soltavex Systems\\EA400\\EA\\OPTIONS");
                if (EAOptionsKey != null)
                {
                    int nAutoSave = Convert.ToInt32(EAOptionsKey.GetValue("DGM_AUTOSAVE", "0"));
                    EAOptionsKey.Close();
                    // For example, DGM_AUTOSAVE set to "1" gives nAutoSave 1, so no dialog
                    // appears; result stays Yes and the diagram is saved.
                    bAskSaveDialog = (nAutoSave == 0);
                }

                // If we are not automatically saving the diagram changes then prompt if we're leaving without saving changes
                if (bAskSaveDialog)
                    result = MessageBox.Show(LanguageMap.DIAGRAM_MOD_SAVE, LanguageMap.SAVE_MODIFIED, MessageBoxButtons.YesNoCancel);

                // Cancel sets pfCancel so Visual Studio aborts closing the solution; No closes
                // without saving the diagram, detaching it so that hiding the editor asks nothing.
                if (result == DialogResult.Cancel)
                    pfCancel = 1;
                else if (result == DialogResult.Yes)
                    EAEditDiagramView.m_thisObj.m_Control.axDiagramView1.Save();
                else
                    EAEditDiagramView.m_thisObj.m_Control.axDiagramView1.DiagramID = 0;
            }

            // This check runs even after a Cancel on the diagram prompt, so the user can be asked
            // twice. A No answer here closes without saving the work items.
            if (EAWorkItemView.GetView() != null && EAWorkItemView.GetView().IsDirty())
            {
                result = MessageBox.Show("Save Changes to Work Item(s)?", "Save Item(s)", MessageBoxButtons.YesNoCancel);

                if (result == DialogResult.Cancel)
                    pfCancel = 1;
                else if (result == DialogResult.Yes)
                    EAWorkItemView.GetView().SaveWorkItems();
            }

            // The frames are hidden only when neither prompt was cancelled.
            if (pfCancel != 1)
            {
                if (m_EditDiagViewFrame != null)
                    m_EditDiagViewFrame.Hide();
                if (m_WorkItemViewFrame != null)
                    m_WorkItemViewFrame.Hide();
            }
            return VSConstants.S_OK;
        }

        public int OnQueryUnloadProject([In] IVsHierarchy pRealHierarchy,
                                         [In] ref int pfCancel)
        {
            return VSConstants.S_OK;
        }

        #endregion

        /// <summary>
        /// Exposes the package's protected GetService to other classes.
        /// </summary>
        internal object GetAService(System.Type type)
        {
            return base.GetService(type);
        }

        /// <summary>
        /// Acts only when a solution is open, the options dialog exists, the sync option is
        /// automatic and the item is not a model file. It selects the model package node for the
        /// item's project and refreshes that one file in the tree. A null project control or
        /// repository throws, and the exception is reported through the outer catch.
        /// </summary>
        public void ProjectItemAdded(EnvDTE.ProjectItem ProjectItem)
        {

            try
            {
                if (theSolution != null && EAProjectControl.theInstance.dlgOpts != null)
                {
                    if (EAProjectControl.theInstance.dlgOpts.GetSyncOption() == MDGIntegrateOptions.eSyncOptions.eAuto)
                        if (!ProjectItem.Name.EndsWith(".eap", StringComparison.OrdinalIgnoreCase))
                        {
                            // A project with no VSProject mapping, or whose model package is not
                            // found, is skipped without changes.
                            VSProject vsProject = theSolution.GetProjectForEnvDTEProject(ProjectItem.ContainingProject);
                            if (vsProject != null)
                            {
                                EA.Package modelpackage = theEARepository.GetPackageByGuid(vsProject.m_EAPackageGuid);
                                if (modelpackage != null)
                                {
                                    EATreeNode.NodeID id = new EATreeNode.NodeID();
                                    id.ID = modelpackage.PackageID;
                                    id.Type = EATreeNode.EnumNodeType.ntPackageNode;
                                    if (theTreeView.m_Lookup.ContainsKey(id))
                                        theTreeView.SelectedNode = theTreeView.m_Lookup[id];

                                    string theName = ProjectItem.Name;
                                    // When the LocalPath property is missing or throws, the item's
                                    // Name is used as the file name instead.
                                    try
                                    {
                                        if (ProjectItem.Properties.Item("LocalPath") != null)
                                            theName = (string)ProjectItem.Properties.Item("LocalPath").Value;
                                    }
                                    catch
                                    {
                                        // Drop any failure getting the item properties
                                    }

                                    // The package ID is passed as a decimal string, together with
                                    // the project's language and 0.
                                    theTreeView.RefreshSingleFile(theName, modelpackage.PackageID.ToString(), vsProject.Language, 0);
                                }
                            }
                        }
                }
            }
            catch (Exception exc)
            {
                Exceptions.Error(exc);
            }
        }

        public void ProjectItemRemove(EnvDTE.ProjectItem ProjectItem)
        {

            try
            {
                ProjectItem.Name.EndsWith(".eap", StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception exc)
            {
                Exceptions.Error(exc);
            }
        }

        /// <summary>
        /// When a model file is added to the solution and the loader has no file open yet, the
        /// loader displays the solution's attached model, which may be a different file from the
        /// one just added.
        /// </summary>
        public void SolutionItemAdded(EnvDTE.ProjectItem ProjectItem)
        {
            try
            {
                //
                // Is this a new EAP file being added into the VS Solution?
                // If so we need to try and connect to any open EAP file
                //
                if (ProjectItem.Name.EndsWith(".eap", StringComparison.OrdinalIgnoreCase))
                {
                    if (string.IsNullOrEmpty(theLoader.m_EAPFilePath) && theSolution != null)
                        theLoader.EnsureModelIsDisplayedAsync(theSolution.AttachedEAP());
                }
            }
            catch (System.Exception e)
            {
                Exceptions.Error(e);
            }
        }

        /// <summary>
        /// Compares the loader's path with the item's first file name using ordinal, case-sensitive
        /// equality, so "C:\m\a.eap" and "c:\M\a.eap" do not match. On a match it closes the
        /// connection with true and disables the tree toolbar.
        /// </summary>
        private void SolutionItemRemoved(EnvDTE.ProjectItem ProjectItem)
        {
            if (ProjectItem != null)
            {
                if (theLoader.m_EAPFilePath == ProjectItem.get_FileNames(1))
                {
                    theLoader.CloseEAConnection(true);
                    if (EAProjectControl.theInstance != null)
                        EAProjectControl.theInstance.DisableTreeViewToolbar();
                }
            }
        }

        public void GetXMLForModelTreeNoHandler(bool bForceReload)
        {
            if (theEARepository != null)
            {
                try
                {
                    {
                        System.Net.WebClient client = new System.Net.WebClient();
                        byte[] ABytes = client.DownloadData(GetBaseURL() + (bForceReload ? "ModelTreeX" : "ModelTree"));

                        // Parse the XML
                        System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();
                        xDoc.LoadXml(UTF8Encoding.UTF8.GetString(ABytes));
                        // RedoConnections needs a solution to map model packages onto projects;
                        // with none open (this runs on the UI thread) there is nothing to map.
                        if (theSolution != null)
                            theSolution.RedoConnections(xDoc);
                        m_XmlTreeView = xDoc;
                    }
                }
                catch (Exception ex)
                {
                    Exceptions.Warning(ex);
                }
            }
        }

        /// <summary>
        /// Starts the same download asynchronously and returns at once;
        /// client_DownloadDataCompleted parses the result and loads the tree view. Errors raised
        /// while starting the download are logged as warnings.
        /// </summary>
        public void GetXMLForModelTree(bool bForceReload)
        {
            if (theEARepository != null)
            {
                try
                {
                    System.Net.WebClient client = new System.Net.WebClient();
                    Uri uri = new Uri(GetBaseURL() + (bForceReload ? "ModelTreeX" : "ModelTree"));
                    client.DownloadDataAsync(uri);
                    client.Encoding = UTF8Encoding.UTF8;
                    client.DownloadDataCompleted += new System.Net.DownloadDataCompletedEventHandler(client_DownloadDataCompleted);
                }
                catch (Exception ex)
                {
                    Exceptions.Warning(ex);
                }
            }
        }

        /// <summary>
        /// Reading e.Result throws when the download failed or was cancelled, so that case ends in
        /// the catch as a warning. An empty response leaves both the stored tree and the view
        /// unchanged.
        /// </summary>
        void client_DownloadDataCompleted(object sender, System.Net.DownloadDataCompletedEventArgs e)
        {
            try
            {
                string strResult = UTF8Encoding.UTF8.GetString(e.Result);
                if (!string.IsNullOrEmpty(strResult))
                {
                    // Parse the XML
                    System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();
                    xDoc.LoadXml(strResult);
                    // As in the synchronous path, the connections are rebuilt only while a
                    // solution is open: this handler runs on the UI thread, which a wait would block.
                    if (theSolution != null)
                        theSolution.RedoConnections(xDoc);
                    m_XmlTreeView = xDoc;

                    if (m_XmlTreeView != null)
                    {
                        // Only this asynchronous path pushes the new document into the tree view.
                        theTreeView.LoadModelTree(m_XmlTreeView);
                    }
                }
            }
            catch (Exception ex)
            {
                Exceptions.Warning(ex);
            }
        }

        /// <summary>
        /// A general form of the synchronous fetch: the command is appended to the base URL and the
        /// parsed document is returned. It returns null when no repository is set, or after
        /// reporting a download or parse failure as an error.
        /// </summary>
        public System.Xml.XmlDocument GetXMLFromCommand(string command)
        {
            if (theEARepository != null)
            {
                try
                {
                    {
                        System.Net.WebClient client = new System.Net.WebClient();
                        byte[] ABytes = client.DownloadData(GetBaseURL() + command);

                        // Parse the XML
                        System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();
                        xDoc.LoadXml(UTF8Encoding.UTF8.GetString(ABytes));

                        return xDoc;
                    }
                }
                catch (Exception ex)
                {
                    Exceptions.Error(ex);
                }
            }
            return null;
        }

        public string GetBaseURL()
        {
            Exceptions.Assert(theLoader.m_EASocketPort != 0);
            return "http://127.0.0.1:" + theLoader.m_EASocketPort + "/";
        }

        /// <summary>
        /// When automatic sync is on, a saved file that belongs to a mapped project is refreshed in
        /// the tree. C++ projects refresh only files ending in .h or .hpp, matched
        /// case-sensitively, so "a.cpp" and "a.H" are skipped; other languages refresh every saved
        /// file. This handler has no try block.
        /// </summary>
        private void OnDocumentSaved(EnvDTE.Document Document)
        {
            if (Document != null)
            {
                if (EAProjectControl.theInstance != null && EAProjectControl.theInstance.dlgOpts.GetSyncOption() == MDGIntegrateOptions.eSyncOptions.eAuto)
                    if (Document.ProjectItem != null && Document.ProjectItem.FileCount > 0)
                    {
                        VSProject vsProject = theSolution.GetProjectForEnvDTEProject(Document.ProjectItem.ContainingProject);
                        if (vsProject != null)
                        {
                            EA.Package modelpackage = theEARepository.GetPackageByGuid(vsProject.m_EAPackageGuid);
                            if (modelpackage != null)
                            {
                                EATreeNode.NodeID id = new EATreeNode.NodeID();
                                id.ID = modelpackage.PackageID;
                                id.Type = EATreeNode.EnumNodeType.ntPackageNode;
                                if (theTreeView.m_Lookup.ContainsKey(id))
                                    theTreeView.SelectedNode = theTreeView.m_Lookup[id];

                                if (vsProject.Language != "C++" || Document.FullName.EndsWith(".h") || Document.FullName.EndsWith(".hpp"))
                                {
                                    theTreeView.RefreshSingleFile(Document.FullName, modelpackage.PackageID.ToString(), vsProject.Language, 0);
                                }
                            }
                        }
                    }
            }
        }

        /// <summary>
        /// Reads WebPath from the 32-bit registry view of the local machine hive. When the value is
        /// missing or not a string, it falls back to a "web" folder beside the assembly, but only
        /// if the assembly's file name is vsintegrate.dll, compared without regard to case. For
        /// example, C:\X\VSIntegrate.dll gives C:\X\web\. In all other cases it returns an empty
        /// string.
        /// </summary>
        internal static string WebFileFolder
        {
            get
            {
                string strResult = string.Empty;
                // Registry32 is requested explicitly, so the same key is read whether the process
                // runs as 32-bit or 64-bit.
                Microsoft.Win32.RegistryKey baseKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32);
                using (Microsoft.Win32.RegistryKey view32 = baseKey.OpenSubKey(@"SOFTWARE\Soltavex Systems\VSIntegrate", false))
                {
                    if (view32 != null)
                    {
                        object key = view32.GetValue("WebPath");
                        // A value that is not a string is ignored, which leads to the
                        // assembly-path fallback.
                        if (key != null && key is string)
                            strResult = key.ToString();
                    }
                }
                if (string.IsNullOrEmpty(strResult))
                {
                    string strEXEPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
                    if (strEXEPath.EndsWith("vsintegrate.dll", StringComparison.OrdinalIgnoreCase))
                        strResult = strEXEPath.Substring(0, strEXEPath.Length - "vsintegrate.dll".Length) + "web\\";
                }
                return strResult;
            }
        }

        #region IVsInstalledProduct Members

        // Returns the resource ID of the product presplash bitmap if one is available. 
        public int IdBmpSplash(out uint pIdBmp)
        {
            // Zero tells the shell that there is no splash bitmap.
            pIdBmp = 0;
            return VSConstants.S_OK;
        }

        //Returns the resource ID of the icon to use for the product on the Help
        //About screen if it has one; zero, if not.
        // This is in the managed resources.
        public int IdIcoLogoForAboutbox(out uint pIdIco)
        {
            // Matches the IconResourceID of 400 in the InstalledProductRegistration attribute.
            pIdIco = 400;
            return VSConstants.S_OK;
        }

        //Returns the official name of the product (e.g. "Microsoft Visual Basic.NET").  This name may be 
        //used by external parties (e.g. the press) to refer to the product, while "Visual Basic" 
        //is more internally used at Microsoft.  This name is used in the standard Help About dialog.
        public int OfficialName(out string pbstrName)
        {
            // The same text as the LanguageIndependentName in the InstalledProductRegistration
            // attribute.
            pbstrName = "Soltavex Systems UML Integration";
            return VSConstants.S_OK;
        }

        // Returns a brief product description (e.g. suitable for Help | About). 
        public int ProductDetails(out string pbstrProductDetails)
        {
            pbstrProductDetails = "Soltavex Systems UML Integration ";
            return VSConstants.S_OK;
        }

        // Returns the product ID as a string. Typically, this ID is a serial number (e.g. "100-1000000"). 
        // If a serial number is not appropriate for the package, it may be a build number, e.g. 8.0.1234.0. 
        // Or, it could be a formatted string like 8.0 RC1 (8.0.1234).
        // This string may appear on the standard Help | About dialog, sometimes with other strings, such 
        // as the Official Name and Product Details.
        public int ProductID(out string pbstrPID)
        {
            pbstrPID = "Version 5.0.0";
            return VSConstants.S_OK;
        }

        #endregion

        #region Miscellaneous
        /// <summary>
        /// Shows a progress message in the project view and the diagram view
        /// </summary>
        internal static void ShowProgressMessage(string Msg)
        {
            // The Project View
            if (theTreeView != null)
            {
                // The project view's content is replaced by a single root node with ID 0 that
                // carries the message, so the model tree has to be loaded again to come back.
                EATreeNode xNode = new EATreeNode(new EATreeNode.NodeID() { ID = 0, Type = EATreeNode.EnumNodeType.ntRootNode });
                xNode.Text = Msg;
                theTreeView.Nodes.Clear();
                theTreeView.Nodes.Add(xNode);
            }

            // The Diagram View
            if (theDiagramView != null)
                theDiagramView.m_Control.webBrowser1.DocumentText = "<html>" + Msg + "</html>";

        }

        #endregion

        #region EnvDTE Build Events

        /// <summary>
        /// m_bIsBuilding is set when any build starts; IsBuilding reports it until OnBuildDone
        /// clears it.
        /// </summary>
        private void OnBuildBegin(EnvDTE.vsBuildScope Scope, EnvDTE.vsBuildAction Action)
        {
            m_bIsBuilding = true;
        }

        private void OnBuildDone(EnvDTE.vsBuildScope Scope, EnvDTE.vsBuildAction Action)
        {
            m_bIsBuilding = false;
        }

        #endregion

    }
}
