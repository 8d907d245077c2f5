/*
 * Manages the link between this Visual Studio package and an out-of-process EA automation server
 * as a small state machine. Most entry points only record a requested Destination, the EAP file
 * path and a refresh flag. Proceed reads that state and performs one step: opening the tool
 * windows, finding or launching EA on a worker thread, loading the file on another worker thread,
 * refreshing the tree and HTML views, or showing a failure or licence state. Worker threads report
 * back by setting m_Destination and clearing m_IsBusyInBackground, so a later Proceed call
 * continues from there. A monitor thread clears the shared repository references when the EA
 * process exits and asks for a reload.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using System.Reflection;
using Microsoft.Win32;
using Microsoft.VisualStudio.OLE.Interop;
using System.Diagnostics;
using System.Threading;
using System.Collections.Generic;

namespace Vsip.VSIntegrate
{
    /// <summary>
    /// Other code reaches this loader through VSIntegrate.theLoader. CheckLicence and LoadEAFile
    /// set flags through that reference, so those flags live on the shared instance.
    /// </summary>
    internal class EALoader
    {
        /// <summary>
        /// The pending request that Proceed dispatches on. dstNone means nothing is pending. The
        /// three load and sync values share one staged branch, while the rest are single-step
        /// actions.
        /// </summary>
        internal enum Destination
        {
            dstNone,
            dstEALoadedWithBothViewsOpen,
            dstRefreshAnyOpenViews,
            dstSynchTreeWithSolutionItem,
            dstSynchTreeWithClassView,
            dstEAClosed,
            dstEAConnectFailure,
            dstEANoValidLicense
        }

    #region Constructor/Destructor
        /// <summary>
        /// Each loader gets its own GUID. The GUID names the mutex and is passed to EA in the
        /// /singleuse argument when StartEA launches a process.
        /// </summary>
        internal EALoader()
        {
            m_EAInstanceGuid = Guid.NewGuid().ToString();
            // initialOwner is true, so the constructing thread owns this named mutex from the
            // start.
            m_Mutex = new Mutex(true, m_EAInstanceGuid);
            m_bShowRunOnce = false;
        }
    #endregion

    #region Public Sub Functions

        /// <summary>
        /// Async load EAP file
        /// </summary>
        /// <param name="FilePath"></param>
        internal void EnsureModelIsDisplayedAsync(string FilePath)
        {
            // If a tree sync for the same path is already pending, return without save prompts and
            // without reopening windows.
            if((m_Destination == Destination.dstSynchTreeWithClassView) ||
                (m_Destination == Destination.dstSynchTreeWithSolutionItem))
            {
                if(m_EAPFilePath == FilePath)
                {
                    return;
                }
            }
            // Check to see if a diagram has been loaded and modified in the panel
            if( (EAEditDiagramView.m_thisObj!=null) &&
                (EAEditDiagramView.m_thisObj.m_Control != null))
            {
                // A modified diagram must be resolved before another model is loaded. The
                // DGM_AUTOSAVE value decides whether to ask. If the key or value is missing, or
                // the value is 0, the user is asked. Any other number keeps dlgResult at Yes, so
                // the diagram is saved silently.
                if(EAEditDiagramView.m_thisObj.m_Control.axDiagramView1.IsModified)
                {
                    bool bAskSaveDialog = true;
                    System.Windows.Forms.DialogResult dlgResult = System.Windows.Forms.DialogResult.Yes;
                    RegistryKey regKey = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Soltavex Systems\EA400\EA\OPTIONS");
                    if(regKey != null)
                    {
                        bAskSaveDialog = (Convert.ToInt32(regKey.GetValue("DGM_AUTOSAVE", "0")) == 0);
                        regKey.Close();
                    }
                    if(bAskSaveDialog)
                    {
                        dlgResult = System.Windows.Forms.MessageBox.Show(LanguageMap.DIAGRAM_MOD_SAVE, LanguageMap.SAVE_MODIFIED, MessageBoxButtons.YesNoCancel);
                    }
                    // Cancel abandons the whole request, and the previous path and destination
                    // stay as they were.
                    if (dlgResult == DialogResult.Cancel)
                    {
                        return;
                    }
                    if (dlgResult == DialogResult.Yes)
                    {
                        EAEditDiagramView.m_thisObj.m_Control.axDiagramView1.Save();
                    }
                    else
                    {
                        // Answering No sets DiagramID to 0, which detaches the view from the
                        // unsaved diagram instead of saving it.
                        EAEditDiagramView.m_thisObj.m_Control.axDiagramView1.DiagramID = 0;
                    }
                }
            }
            // Check to see if a work item window has been loaded and modified in the panel
            if( (EAWorkItemView.GetView() != null) &&
                EAWorkItemView.GetView().IsDirty())
            {
                // Unsaved work items go through the same Yes/No/Cancel choice, but this prompt has
                // no registry option and always asks.
                DialogResult dlgResult = System.Windows.Forms.MessageBox.Show("Save Changes to Work Item(s)?", "Save Item(s)", MessageBoxButtons.YesNoCancel);
                if(dlgResult == DialogResult.Cancel)
                {
                    return;
                }
                if(dlgResult == DialogResult.Yes)
                {
                    EAWorkItemView.GetView().SaveWorkItems();
                }
                else
                {
                    // Displaying an empty list drops the unsaved work item edits.
                    EAWorkItemView.GetView().DisplayItems(new List<EA.TaggedValue>());
                }
                // Edit mode ends after either Yes or No; only Cancel returns before this point.
                EAWorkItemView.GetView().IsEditMode = false;
            }

            // Only state is recorded here. The load itself happens when a later Proceed call sees
            // dstEALoadedWithBothViewsOpen.
            m_UIRequiresRefresh = true;
            m_EAPFilePath       = FilePath;
            m_Destination       = Destination.dstEALoadedWithBothViewsOpen;
            VSIntegrate.thePackage.OpenEAWindows();
        }

        /// <summary>
        /// Records the same load request as EnsureModelIsDisplayedAsync, but with no save prompts
        /// and without opening windows. Proceed opens the windows itself when AreEAWindowsOpen
        /// returns false.
        /// </summary>
        internal void DisplayModelIfProjectViewIsOpenAsync(string FilePath)
        {
            m_EAPFilePath       = FilePath;
            m_UIRequiresRefresh = true;
            m_Destination       = Destination.dstEALoadedWithBothViewsOpen;
        }

        internal void SynchTreeWithSolutionItemAsync()
        {
            // PromptForProject is raised for the attach check, so the solution can prompt for a
            // project. It is lowered once a file is attached.
            VSIntegrate.theSolution.PromptForProject = true;
            if( ! VSIntegrate.thePackage.CheckEAPFileAttached())
            {
                return;                     // User cancelled the FileOpen dialog
            }
            VSIntegrate.theSolution.PromptForProject = false;

            m_UIRequiresRefresh = true;
            // A path that is already set is kept. The solution's attached EAP is used only when no
            // path is set.
            if(string.IsNullOrEmpty(m_EAPFilePath))
            {
                m_EAPFilePath = VSIntegrate.theSolution.AttachedEAP();
            }
            m_Destination       = Destination.dstSynchTreeWithSolutionItem;
            // Unlike the other request methods, this one calls Proceed at once instead of waiting
            // for a later call.
            Proceed();
        }

        internal void SynchTreeWithClassViewAsync()
        {
            if( ! VSIntegrate.thePackage.CheckEAPFileAttached())
            {
                return;
            }
            m_UIRequiresRefresh = true;

            // Unlike the solution-item sync, this always takes the path from the solution's
            // attached EAP.
            m_EAPFilePath       = VSIntegrate.theSolution.AttachedEAP();

            m_Destination       = Destination.dstSynchTreeWithClassView;
            Proceed();
        }

        /// <summary>
        /// Synchronously clears the UI state for the connection. The destination is cleared first
        /// so Proceed does not resume a load. The repository and the EA process are left untouched.
        /// </summary>
        internal void CloseEAConnection(bool CloseWindows)
        {
            m_Destination       = Destination.dstNone;
            try
            {
                VSIntegrate.thePackage.m_XmlTreeView = null;
                // With an empty path, the next load request will differ from the repository's
                // connection string, so Proceed reloads the file.
                m_EAPFilePath       = "";

                // Clear the diagram view
                if(VSIntegrate.theDiagramView != null)
                {
                    VSIntegrate.theDiagramView.m_Control.webBrowser1.DocumentText = "";
                }

                // Clear the tree view
                if(VSIntegrate.theTreeView != null)
                {
                    VSIntegrate.theTreeView.Clear();
                }

                if(CloseWindows)
                {
                    VSIntegrate.thePackage.CloseEAWindows();
                }
            }
            catch (Exception ex)
            {
                // An exception ends the remaining clearing steps and is reported through
                // Exceptions.Error.
                Exceptions.Error(ex);
            }

        }

        /// <summary>
        /// Only schedules the close. Proceed later runs CloseEAConnection(true), so the windows are
        /// closed.
        /// </summary>
        internal void CloseEAConnectionAsync(bool CloseWindows)
        {
            m_Destination       = Destination.dstEAClosed;
        }

        /// <summary>
        /// Schedules a full tree rebuild and HTML refresh for the next Proceed call.
        /// </summary>
        internal void RefreshAnyOpenViews()
        {
            m_Destination       = Destination.dstRefreshAnyOpenViews;
        }

        /// <summary>
        /// Performs at most one stage of the pending request each time it is called. Before that,
        /// it checks whether the user has hidden EA's own window since it was shown, and if so
        /// refreshes the views.
        /// </summary>
        internal void Proceed()
        {
            // While a worker thread or a synchronous step holds the busy flag, the call is
            // ignored. The pending destination remains for a later call.
            if(m_IsBusyInBackground)
            {
                return;
            }

            // if we can tell that EA has been closed externally, do state cleanup
            // MonitorEAProcess may clear m_EAProcess on its thread, so one reference is read and
            // refreshed rather than looked up again by id.
            Process process = m_EAProcess;
            // The process is watched only after EA has been shown and while a process object with
            // a nonzero id exists.
            if(bHasShownEA && (process != null) && (process.Id != 0))
            {
                // Refresh is needed because Process caches MainWindowHandle from its last query.
                process.Refresh();
                if(IntPtr.Zero != process.MainWindowHandle)
                {
                    // IsWindowVisible returns nonzero for a visible window, so 0 maps to false.
                    bVisible = !(IsWindowVisible((int)process.MainWindowHandle) == 0);
                    // bVisibleShow records that a main window was seen. The refresh below happens
                    // only after that window later disappears or is hidden.
                    bVisibleShow = true;
                }
                else
                {
                    bVisible = false;
                }
                // The window went from seen to not visible, which means the user has finished
                // working in EA. The tree is refreshed once, and the flags are reset so the next
                // showing starts fresh.
                if(!bVisible && bVisibleShow)
                {
                    // bRefreshOnce is false while the refresh runs, so a nested Proceed call
                    // during GetXMLForModelTree skips this block.
                    if(bRefreshOnce)
                    {
                        bRefreshOnce = false;
                        if((EAProjectControl.theInstance != null) && EAProjectControl.theInstance.dlgOpts != null)
                        {
                            // With AutoSync on, no tree refresh is done here. Otherwise the
                            // refresh option picks either a whole-model XML rebuild or a reload of
                            // the current package branch. Any other option does neither.
                            if(!EAProjectControl.theInstance.dlgOpts.AutoSync)
                            {
                                if(EAProjectControl.theInstance.dlgOpts.GetRefreshOption() == MDGIntegrateOptions.eRefreshOptions.eEntireModel)
                                {
                                    VSIntegrate.thePackage.GetXMLForModelTree(false);
                                }
                                else if(EAProjectControl.theInstance.dlgOpts.GetRefreshOption() == MDGIntegrateOptions.eRefreshOptions.eCurrPackage)
                                {
                                    VSIntegrate.theTreeView.LoadModelPackageBranch();
                                }
                            }
                        }
                        else
                        {
                            // Without an options dialog, the whole model tree is rebuilt.
                            VSIntegrate.thePackage.GetXMLForModelTree(false);
                        }
                        bRefreshOnce = true;
                    }
                    bVisibleShow = false;
                    bHasShownEA = false;
                    // The HTML view and the edit diagram are refreshed whatever the tree option
                    // was.
                    RefreshHTMLWindow();
                    if(EAEditDiagramView.GetView() != null)
                    {
                        EAEditDiagramView.GetView().RefreshDiagram();
                    }
                }
            }
            if(m_Destination == Destination.dstNone)
            {
                return;
            }
            switch (m_Destination)
            {
                // Each call advances these requests by one stage. First the windows are opened.
                // Next a worker starts EA if there is no repository. Then a worker loads the file
                // if the connection string differs. Then the tree is loaded while
                // m_UIRequiresRefresh is set. Finally the sync runs and the destination is
                // cleared. A fresh load from a closed state takes five calls.
                case Destination.dstEALoadedWithBothViewsOpen:
                case Destination.dstSynchTreeWithSolutionItem:
                case Destination.dstSynchTreeWithClassView:
                    if ( ! VSIntegrate.thePackage.AreEAWindowsOpen())
                    {
                        VSIntegrate.thePackage.OpenEAWindows();                        
                    }
                    else if(VSIntegrate.theEARepository == null)
                    {
                        // No second launch happens while m_EAProcess is set. MonitorEAProcess
                        // clears it when the process exits.
                        if(m_EAProcess == null)
                        {
                            // The busy flag is set before the thread starts, so later Proceed
                            // calls return until StartEA clears it.
                            m_IsBusyInBackground = true;
                            VSIntegrate.ShowProgressMessage(LanguageMap.CONNECTING);
                            m_EAWorkerThread = new Thread(StartEA);
                            m_EAWorkerThread.Start();
                        }
                    }
                    else
                    {
                        // Only reload if we've got a new EAPFilepath
                        if (StringComparer.OrdinalIgnoreCase.Compare(VSIntegrate.theEARepository.ConnectionString, m_EAPFilePath)!=0)
                        {
                            // A result of 0 means no valid licence, and the load stops with the
                            // destination still pending. The repository is non-null here, so -2
                            // cannot occur.
                            if (CheckLicence() == 0)
                            {
                                return;
                            }
                            m_IsBusyInBackground = true;
                            VSIntegrate.ShowProgressMessage(LanguageMap.LOADING_UML_MODEL);
                            m_EAWorkerThread = new Thread(LoadEAFile);
                            m_EAWorkerThread.Start();
                        }
                        else if (m_UIRequiresRefresh)
                        {
                            // Rebuilds the tree XML and loads it. The diagram view is refreshed
                            // only for a full load, not for the two sync requests. Clearing the
                            // flag sends the next call to the final branch.
                            VSIntegrate.thePackage.GetXMLForModelTreeNoHandler(false);

                            if (VSIntegrate.theTreeView != null)
                            {
                                UpdateWindowContents(m_Destination == Destination.dstEALoadedWithBothViewsOpen);
                            }
                            m_UIRequiresRefresh = false;

                        }
                        else
                        {
                            // The final step runs synchronously on this thread. The busy flag
                            // makes any Proceed call triggered during the sync return early.
                            m_IsBusyInBackground = true;
                            if (m_Destination == Destination.dstSynchTreeWithSolutionItem)
                            {
                                VSIntegrate.theTreeView.SynchTreeWithSolutionItem();
                            }
                            else if (m_Destination == Destination.dstSynchTreeWithClassView)
                            {
                                VSIntegrate.theTreeView.SynchTreeWithClassView();
                            }
                            // The run-once wizard is shown a single time. m_UIRequiresRefresh is
                            // then set, so the next load request reloads the tree before syncing.
                            if (m_bShowRunOnce)
                            {
                                m_bShowRunOnce = false;
                                EAProjectControl.theInstance.ShowModelWizard();
                                m_UIRequiresRefresh = true;
                            }
                            m_IsBusyInBackground = false;
                            // The destination is cleared before the registry probe, so a probe
                            // failure cannot leave the request pending.
                            m_Destination        = Destination.dstNone;
                            try
                            {
                                // The DTE version selects the registry keys. A servicing key is
                                // tried first, then an installed-products key. If either exists,
                                // TeamLink is initialised with the repository. Exceptions are only
                                // traced.
                                RegistryKey   regKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\DevDiv\vstf\Servicing\" + VSIntegrate.theDTE.Version + @"\TFC");
                                if (regKey == null)
                                {
                                    Trace.WriteLine(@"Searching: SOFTWARE\Microsoft\VisualStudio\" + VSIntegrate.theDTE.Version + @"\InstalledProducts\Team Explorer");
                                    regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\VisualStudio\" + VSIntegrate.theDTE.Version + @"\InstalledProducts\Team Explorer");
                                }
                                if (regKey != null)
                                {
                                    regKey.Close();
                                    TeamLink.theTeamLink.Init(VSIntegrate.theEARepository);
                                }
                            }
                            catch (Exception ex)
                            {
                                Trace.WriteLine(ex.Message);
                            }                          
                            EAProjectControl.theInstance.EnableDisableTreeViewToolbar();
                        }
                    }
                    break;
                case Destination.dstRefreshAnyOpenViews:
                    // Unlike the staged branch, this uses GetXMLForModelTree and always refreshes
                    // the diagram view as well.
                    VSIntegrate.thePackage.GetXMLForModelTree(false);
                    if(VSIntegrate.theTreeView != null)
                    {
                        UpdateWindowContents(true);
                    }
                    m_Destination = Destination.dstNone;
                    break;
                case Destination.dstEAClosed:
                    // The busy flag is held during the close so nested Proceed calls return.
                    m_IsBusyInBackground = true;
                    CloseEAConnection(true);
                    m_Destination = Destination.dstNone;
                    m_IsBusyInBackground = false;
                    break;
                case Destination.dstEAConnectFailure:
                    m_IsBusyInBackground = true;
                    // A connect failure is shown only as a progress message, and the request is
                    // dropped.
                    VSIntegrate.ShowProgressMessage(LanguageMap.UNKNOWN_ERROR_OCCURRED);
                    m_Destination = Destination.dstNone;
                    m_IsBusyInBackground = false;
                    break;
                case Destination.dstEANoValidLicense:
                    m_IsBusyInBackground = true;
                    // The HTML view shows the expired-licence page and the tree is replaced by one
                    // root node with the no-licence text. Both happen only when the diagram view
                    // exists.
                    if(VSIntegrate.theDiagramView != null)
                    {
                        AboutBox dlg = new AboutBox();
                        string AppTitle = dlg.AssemblyProduct;
                        VSIntegrate.theDiagramView.m_Control.webBrowser1.DocumentText = "<html>" + AppTitle + LanguageMap.TRIAL_HAS_EXPIRED_HTML + "</html>";
                        EATreeNode node = new EATreeNode(new EATreeNode.NodeID() { ID = 0, Type = EATreeNode.EnumNodeType.ntRootNode });
                        node.Text = LanguageMap.NO_VALID_LICENSE;
                        VSIntegrate.theTreeView.Nodes.Clear();
                        VSIntegrate.theTreeView.Nodes.Add(node);
                    }
                    m_Destination = Destination.dstNone;
                    m_IsBusyInBackground = false;
                    break;
            }
        }

    #endregion

    #region Private Subroutines

        /// <summary>
        /// Runs on a worker thread started by Proceed. It looks for EA servers in the Running
        /// Object Table, otherwise launches one and waits for it to register. It then starts its
        /// web server on a free port and checks version and licence. Outcomes other than success
        /// are reported through m_Destination. On success the destination is left as it was, so the
        /// next Proceed moves on to loading the file.
        /// </summary>
        private void StartEA()
        {
            bool bFoundNonInitialisedEaInstance = false;
            try
            {

                if (VSIntegrate.theEARepository == null)
                {
                    #region Get the active objects
                    // Every running instance with a nonzero WebServerPort adds that port to
                    // PortList, so a new instance avoids those ports.
                    List<object>    oEaObjects = GetActiveObjects("Soltavex.EA.App");
                    Dictionary<int, int> PortList = new Dictionary<int, int>();
                    foreach(object oEa in oEaObjects)
                    {
                        EA.App app = (EA.App) oEa;
                        if( app.WebServerPort != 0)
                        {
                            if(!PortList.ContainsKey(app.WebServerPort))
                            {
                                PortList.Add( app.WebServerPort, app.WebServerPort);
                            }
                            if(bFoundNonInitialisedEaInstance)
                            {
                                VSIntegrate.theEAApp        = app;
                                VSIntegrate.theEARepository = app.Repository;
                                m_EASocketPort  = app.WebServerPort;
                                break;
                            }
                        }
                    }
                    #endregion

                    if(VSIntegrate.theEARepository == null)
                    {
                        #region Start a new instance of EA
                        // The executable path is the default value of the user's AltEA key. If
                        // that key is missing, the default value of the COM LocalServer32 key is
                        // used. If neither key exists, the user is warned and the attempt ends.
                        RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Soltavex Systems\MDG Integrate\AltEA");
                        // Open registry, else get app from default COM registration
                        if(key == null)
                        { 
                            key = Registry.ClassesRoot.OpenSubKey(@"CLSID\{3A9E4F92-8D27-495B-8B22-1D702B3F0C83}\LocalServer32");
                            if(key == null)
                            {
                                Utils.Exclamation(LanguageMap.EA_NOT_REGISTERED);
                                m_IsBusyInBackground = false;
                                return;
                            }
                        }
                        string WorkingDirectory = string.Empty;
                        RegistryKey workingKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Soltavex Systems\EA400\EA");
                        if (workingKey != null)
                        {
                            // The working directory comes from the Install Path value, and stays
                            // empty when that key is missing.
                            WorkingDirectory = (string)workingKey.GetValue("Install Path");
                        }

                        ProcessStartInfo startInfo = new ProcessStartInfo();
                        startInfo.FileName = key.GetValue("").ToString();
                        // /automation is passed together with /singleuse and this loader's GUID.
                        startInfo.Arguments = @"/automation /singleuse:" + m_EAInstanceGuid;
                        startInfo.WorkingDirectory = WorkingDirectory;
                        Trace.WriteLine(@"Starting " + startInfo.FileName);
                        Trace.WriteLine(@" ... with parms: " + startInfo.Arguments);

                        // m_EAProcess must be assigned before the monitor thread starts, because
                        // MonitorEAProcess waits on that field.
                        m_EAProcess = Process.Start(startInfo);

                        // Monitor the Enterprise Architect process, set theEARepository to null if is exits
                        Thread processMonitor = new Thread(MonitorEAProcess);
                        processMonitor.Start();

                        // WaitForInputIdle blocks until the new process's message loop is idle.
                        m_EAProcess.WaitForInputIdle();

                        // The display name to match is the app's registration prefix, a colon and
                        // the new process id, so only this process's registration is picked.
                        string asRotID = @"Soltavex.EA.App:"+ m_EAProcess.Id ;

                        // Wait up to 20 seconds for EA to register in the Running Object Table
                        List<object> apps = GetActiveObjects(asRotID);
                        int count = 0;
                        // Polls every 500 ms up to 40 times, which is about 20 seconds, before
                        // treating the launch as failed.
                        while (apps.Count == 0 && count < 40)
                        {
                            Thread.Sleep(500);
                            ++count;
                            apps = GetActiveObjects(asRotID);
                        }

                        if(apps.Count == 0)
                        {
                            Utils.Exclamation(LanguageMap.FAILED_TO_START_EA);
                            m_Destination = Destination.dstNone;
                            m_IsBusyInBackground = false;
                            return;
                        }

                        EA.App eaApp = (EA.App)apps[0];
                        #endregion

                        #region Web Server portion
                        // Use the first port in the range that no running EA instance is already serving
                        for(int port = WebServerPortRangeStart; port < WebServerPortRangeEnd; port++)
                        {
                            // Tries ports 1200 to 1299 that no running instance uses. An exception
                            // from InitWebServer is swallowed and the next port is tried. If every
                            // attempt fails, m_EASocketPort stays 0 and the check further down
                            // reports a failure.
                            if(!PortList.ContainsKey(port))
                            {
                                try
                                {
                                    eaApp.InitWebServer(port, VSIntegrate.WebFileFolder, "{F181C35B-4081-436b-B742-6CCCD5931EC5}" );
                                    m_EASocketPort = port;
                                }
                                catch(Exception )
                                {
                                }
                                if(m_EASocketPort > 0)
                                {
                                    break;
                                }
                            }
                        }
                        #endregion

                        #region EA Version/License checks
                        // A LibraryVersion below this threshold counts as too old. For example,
                        // 840 goes to the too-old branch, while 841 and above continue.
                        int nVersion = 841;
                        m_nEAVersionNum = eaApp.Repository.LibraryVersion;
                        if (m_nEAVersionNum >= nVersion)
                        {
                            #region EA Version is OK
                            // The shared app and repository references are published only after
                            // the version check passes.
                            VSIntegrate.theEAApp        = eaApp;
                            VSIntegrate.theEARepository = eaApp.Repository;
                            // CheckLicence returns a positive rights value for an evaluation
                            // licence, -1 for a normal licence, and 0 for none. -2 cannot occur
                            // because the repository was just set.
                            int ValidLicence = CheckLicence();

                            if (ValidLicence > 0)           // 'eval' license
                            {
                                #region Evaluation copy of Integrate
                                AboutBox frm = new AboutBox();
                                // If the user answers Yes, the Visual Studio main window handle is
                                // passed to the repository's __TempDebug call.
                                if(frm.ShowDialog() == DialogResult.Yes)
                                {
                                    if (VSIntegrate.theEARepository != null)
                                    {
                                        int     l;
                                        int     hWnd;
                                        DateTime TimePatch = new DateTime();

                                        hWnd    = VSIntegrate.theDTE.Application.MainWindow.HWnd.ToInt32();
                                        ((EA.IDualRepository)VSIntegrate.theEARepository).__TempDebug(hWnd, TimePatch, out l);
                                    }
                                }
                                // The licence key menu is shown for evaluation copies.
                                if(EAProjectControl.theInstance.mnuEnterLicenceKey != null)
                                {
                                    EAProjectControl.theInstance.mnuEnterLicenceKey.Visible = true;
                                }

                                m_bIsLicensed = true;
                                #endregion
                            }
                            else if (ValidLicence == -1)    // normal license
                            {
                                m_bIsLicensed=true;
                            }
                            else if (ValidLicence == 0)     // no/expired licence
                            {
                                // m_bIsLicensed stays false. The next Proceed call shows the
                                // no-licence state in both views.
                                m_Destination = Destination.dstEANoValidLicense;
                            }
                            #endregion
                        }
                        else
                        {
                            #region EA Version is too old
                            // The message includes the threshold and the product name, and the
                            // request becomes a connect failure.
                            AboutBox dlg = new AboutBox();
                            Utils.Exclamation(String.Format(LanguageMap.EA_BUILD, nVersion.ToString(), dlg.ProductName));
                            m_Destination = Destination.dstEAConnectFailure;
                            m_IsBusyInBackground = false;
                            return;
                            #endregion
                        }
                        #endregion
                    }

                    // Without a working web server port the connection counts as failed, even
                    // though the repository references are already set.
                    if(m_EASocketPort == 0)
                    {
                        m_Destination = Destination.dstEAConnectFailure;
                        m_IsBusyInBackground = false;
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception turns the request into a connect failure.
                Exceptions.Error(ex);
                m_Destination = Destination.dstEAConnectFailure;
                m_IsBusyInBackground = false;
                return;
            }
            m_IsBusyInBackground = false;
        }

        /// <summary>
        /// Executed on another thread
        /// </summary>
        private void LoadEAFile()
        {
            // Runs on a worker thread. Any file the repository already has open is closed first. A
            // failure there is reported but does not stop the load.
            try
            {
                if( ! string.IsNullOrEmpty(VSIntegrate.theEARepository.ConnectionString))
                {
                    VSIntegrate.theEARepository.CloseFile();
                }
            }
            catch(Exception ex)
            {
                Exceptions.Error(ex);
            }

            // Both version control flags are reset, so they reflect only the file loaded now.
            VSIntegrate.theLoader.m_bCanUseVC = false;
            VSIntegrate.theLoader.m_bEnableVersions = false;

            try
            {
                // The file-not-found message is re-armed only when the path changes, so a missing
                // file is reported once per path rather than on every request.
                if(m_EAPFilePath != m_LastEAPFilePath)
                {
                    m_bShowFileNotFoundMessage = true;
                    m_LastEAPFilePath = m_EAPFilePath;
                }
                // A file that exists is opened through a custom command. A missing path goes to
                // the not-found branch below.
                if(Microsoft.VisualBasic.FileIO.FileSystem.FileExists(m_EAPFilePath))
                {
                    int     hWnd = VSIntegrate.theDTE.Application.MainWindow.HWnd.ToInt32();
					// Builds the brace-delimited argument, e.g. {hwnd=1312;FilePath=C:\m\a.eap;}.
					// The same string is reused for the ModelUsesVC query.
					string	sInput = string.Concat("{hwnd=", hWnd.ToString(), ";FilePath=", m_EAPFilePath, ";}");

                    string  sReturn = VSIntegrate.theEARepository.CustomCommand("Repository", "VSCCOpenFile", sInput);
                    // A reply starting with Error: is shown to the user. The request is then
                    // dropped and the windows are closed.
                    if(sReturn.StartsWith("Error:"))
                    {
                        MessageBox.Show(sReturn, "EA Project", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        m_Destination = Destination.dstNone;
                        VSIntegrate.thePackage.CloseEAWindows();
                        return;
                    }

                    // check if user had enabled visual studio link addin as based on our instructions for Reporter in UG
                    if (!m_UserWarnedOfMissingLink)
                    {
                        // The add-in check runs only while m_UserWarnedOfMissingLink is false, and
                        // is then disabled for this loader. Only the exact reply False triggers
                        // the warning.
                        if (VSIntegrate.theEARepository.CustomCommand("AddinManager", "IsAddinLoaded", "Visual Studio") == "False")
                        {
                            Utils.Exclamation(LanguageMap.VSLINK_NOT_LOADED);
                        }
                        m_UserWarnedOfMissingLink = true; //check once
                    }


                    // Replace user's search Xml file with ours...
                    XmlDocument  oXml   = new XmlDocument();
                    // The searches come from an embedded resource. If the resource is missing,
                    // this step is skipped.
                    System.IO.Stream  strm  = Assembly.GetExecutingAssembly().GetManifestResourceStream("Vsip.VSIntegrate.EA_Search.xml");
                    if (strm != null)
                    {
                    oXml.Load(strm);
                    VSIntegrate.theEARepository.AddDefinedSearches(oXml.OuterXml);
                    }

                    Microsoft.Win32.RegistryKey    regKey = null;
                    try
                    {
                        // Determine if current user has permission to init use of Version Control window

                        VSIntegrate.theLoader.m_bCanUseVC = "TRUE" == VSIntegrate.theEARepository.CustomCommand("SecManager", "HasPermission", "{PermID=29;}");

                        VSIntegrate.theLoader.m_bEnableVersions = "TRUE" == VSIntegrate.theEARepository.CustomCommand("VCManager", "ModelUsesVC", sInput);
                    }
                    catch (Exception ex)
                    {
                        Exceptions.Warning(ex);
                    }

                    try
                    {
                        // Hand the repository to the diagram editor
                        if(EAEditDiagramView.GetView() != null)
                        {
                            // Errors while handing over the repository are swallowed.
                            EAEditDiagramView.GetView().SetRepository(VSIntegrate.theEARepository);
                        }
                    }
                    catch{}

                    // The loaded path is saved as LastLoadPrj under the user key, and write errors
                    // are ignored.
                    regKey = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Soltavex Systems\MDG Integrate");
                    if (regKey != null)
                    {
                        try
                        {
                            regKey.SetValue("LastLoadPrj", m_EAPFilePath);
                            regKey.Close();
                        }
                        catch{}
                    }

                    // Create model watcher
                    try
                    {
                        if(VSIntegrate.theEARepository != null)
                        {
                            // The model watcher is created once and kept across later loads.
                            if(VSIntegrate.theEAModelWatcher == null)
                            {
                                VSIntegrate.theEAModelWatcher = VSIntegrate.theEARepository.CreateModelWatcher();
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                else
                {
                    // A missing file ends the load each time; only the message is shown once per path.
                    m_Destination = Destination.dstNone;
                    // The message and the window close happen only on the first miss for a path.
                    if(m_bShowFileNotFoundMessage)
                    {
                        m_bShowFileNotFoundMessage = false;
                        MessageBox.Show(String.Format(LanguageMap.FILE_NOT_FOUND, m_EAPFilePath));
                        VSIntegrate.thePackage.CloseEAWindows();
                    }
                }
            }
            catch(MissingMemberException)
            {
                // Raised when a late-bound member is missing on the EA side. The repository
                // references are kept in this case.
                MessageBox.Show("The installed EA version is out of Date.  Please upgrade your version of EA", "Out of Date", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch(Exception ex)
            {
                // Any other failure drops the shared repository and app references, so Proceed no
                // longer takes the loaded-repository branches.
                Exceptions.Warning(ex);
                VSIntegrate.theEARepository = null;
                VSIntegrate.theEAApp = null;
            }
            m_IsBusyInBackground = false;
        }

        /// <summary>
        /// Static licence query against the shared repository. It returns -2 when there is no
        /// repository, 0 when the check fails, a positive rights value, or -1 for a valid licence.
        /// The check asks the repository for a value holding a time in minutes and compares it with
        /// the current tick count.
        /// </summary>
        internal static int CheckLicence()
        {
            EA.Repository rep = VSIntegrate.theEARepository;
            if( (rep) == null)  // possible EA 7.5 SP1 SP3 related com ref crash on logoff/restart double instance
            {
                return -2;
            }

            // A fixed date argument is passed to the query.
            System.DateTime TimePatch   = new System.DateTime(2005, 11, 1);
            int     Rights;           
            int     RetVal              = ((EA.IDualRepository) (rep)).__TempDebug(10, TimePatch, out Rights);

            // The returned value encodes a timestamp in minutes; it must lie within
            // the last 5 minutes of the current tick count.
            int     nMinutesSince1970   = RetVal ^ (-624055075);
            // The uint cast keeps the value non-negative after TickCount wraps to negative. The
            // value is then scaled from milliseconds to minutes.
            int     NowInMinutes        = (int)((uint)Environment.TickCount / 60 / 1000);

            // check so that time has not been altered by more than 5 minutes       
            // if this test fails, assume license has expired
            if ( (nMinutesSince1970 - NowInMinutes < -5) || (nMinutesSince1970 - NowInMinutes > 0))
            {
                // The static flag limits the warning dialog to one per process. Later failures
                // return 0 silently.
                if( ! m_UserHasBeenWarnedAboutLicencing)
                {
                    AboutBox dlg = new AboutBox();
                    string AppTitle = dlg.AssemblyProduct;
                    DialogResult answer = MessageBox.Show(AppTitle + LanguageMap.TRIAL_HAS_EXPIRED, AppTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
                    m_UserHasBeenWarnedAboutLicencing = true;
                    if(answer == DialogResult.Yes)
                    {
                        int     l;
                        int     hWnd;
                        DateTime TimePatch2 = new DateTime();

                        hWnd    = VSIntegrate.theDTE.Application.MainWindow.HWnd.ToInt32();
                        ((EA.IDualRepository)VSIntegrate.theEARepository).__TempDebug(hWnd, TimePatch2, out l);
                        // The recursive call does not prompt again because the warned flag is
                        // already set. If it still returns 0, a close is scheduled.
                        RetVal = CheckLicence();
                        if(RetVal == 0)
                        {
                            VSIntegrate.theLoader.CloseEAConnectionAsync(true);
                        }
                        return RetVal;
                    }

                }
                return 0;
            }

            // Positive rights are returned unchanged, and callers treat them as an evaluation
            // licence.
            if (Rights > 0)
            {
                return Rights;
            }

            // license still valid
            return -1;
        }

        /// <summary>
        /// Enumerates the Running Object Table and returns the objects whose display name begins
        /// with "!" followed by StartPattern, ignoring case. A single Next call fetches at most 500
        /// monikers, so entries beyond that are not seen. On an exception the error is reported and
        /// null is returned.
        /// </summary>
        private List<object> GetActiveObjects(string StartPattern)
        {
            try
            {
                IRunningObjectTable     rot;
                int                     success;

                //Get the Display Name of the object being Queried
                success = GetRunningObjectTable(0, out rot);

                //Get an enumerator for items in the Running Object Table
                rot.EnumRunning(out IEnumMoniker monikerEnumerator);

                IMoniker[] monikers = new IMoniker[500];
                success = CreateBindCtx(0, out IBindCtx pCtx);
                List<object>        apps = new List<object>();
                monikerEnumerator.Next(500, monikers, out uint pceltFetched);
                for(int i = 0; i< pceltFetched; i++)
                {
                    monikers[i].GetDisplayName(pCtx, null, out string name);

                    // Item monikers display with a leading "!" delimiter, so the pattern is
                    // prefixed with it.
                    string  CheckString = "!" + StartPattern;
                    if(name.StartsWith(CheckString, StringComparison.OrdinalIgnoreCase))
                    {
                        rot.GetObject(monikers[i], out object rotComObject);
                        if(success == 0)
                        {
                            apps.Add(rotComObject);
                        }
                    }
                }
                return(apps);
            }
            catch(Exception ex)
            {
                Exceptions.Error(ex);
            }
            return null;
        }
        
        /// <summary>
        /// Runs on its own thread for the life of the launched process. After the process exits, it
        /// clears the port, the process and the shared references. If a path is known, it schedules
        /// a full load, so the next Proceed starts EA again.
        /// </summary>
        private void MonitorEAProcess()
        {
            // blocks until process exits
            m_EAProcess.WaitForExit();
            m_EASocketPort      = 0;
            m_EAProcess         = null;
            VSIntegrate.theEARepository     = null;
            VSIntegrate.theEAApp            = null;
            if(!string.IsNullOrEmpty(m_EAPFilePath))
            {
                m_Destination = Destination.dstEALoadedWithBothViewsOpen;
            }
        }

        /// <summary>
        /// Finds the first .eap entry in the solution's Solution Items folder and stores its path.
        /// Failures are logged as warnings and leave the path unchanged.
        /// </summary>
        private void SetEAPFilePathFromVSSolution()
        {
            try
            {
                EnvDTE.UIHierarchy oUIHierarchy = (EnvDTE.UIHierarchy)VSIntegrate.theDTE.Windows.Item(EnvDTE.Constants.vsWindowKindSolutionExplorer).Object;
                // UIHierarchyItems is 1-based, so Item(1) is the top entry, the solution node.
                EnvDTE.UIHierarchyItem oUIHierarchyItem = (EnvDTE.UIHierarchyItem)oUIHierarchy.UIHierarchyItems.Item(1);
                EnvDTE.UIHierarchyItem oSolutionItems = (EnvDTE.UIHierarchyItem)oUIHierarchyItem.UIHierarchyItems.Item("Solution Items");
                foreach(EnvDTE.UIHierarchyItem oIt in oSolutionItems.UIHierarchyItems)
                {
                    if(oIt.Name.EndsWith(".eap", StringComparison.OrdinalIgnoreCase))
                    {
                        EnvDTE.ProjectItem oProjectItem = (EnvDTE.ProjectItem)oIt.Object;
                        // FileNames is also 1-based, so index 1 is the item's first file.
                        m_EAPFilePath = oProjectItem.FileNames[1];
                        break;
                    }
                }
            }
            catch(Exception ex)
            {
                Exceptions.Warning(ex);
            }
        }

        /// <summary>
        /// Loads the tree from the package's cached m_XmlTreeView. The XML must be rebuilt first,
        /// as Proceed does before calling this.
        /// </summary>
        internal void UpdateWindowContents(bool AlsoRefreshDiagramView)
        {
            VSIntegrate.theTreeView.LoadModelTree(VSIntegrate.thePackage.m_XmlTreeView);
            if(AlsoRefreshDiagramView)
            {
                RefreshHTMLWindow();
            }
        }
        
        internal void RefreshHTMLWindow()
        {
            if(VSIntegrate.theDiagramView != null)
            {
                // The page address is the package's base URL with File=Index.html appended.
                string BaseHTMLFileName = VSIntegrate.thePackage.GetBaseURL() + "File=Index.html";
                VSIntegrate.theDiagramView.m_Control.webBrowser1.Navigate(BaseHTMLFileName);
            }
        }

        /// <summary>
        /// Drops the pending request. A worker thread that is already running is not stopped and
        /// may set a new destination when it finishes.
        /// </summary>
        internal void Cancel()
        {
            m_Destination = Destination.dstNone;
        }

        /// <summary>
        /// Makes the final sync stage show the model wizard once.
        /// </summary>
        internal void SetShowRunOnce()
        {
            m_bShowRunOnce = true;
        }
        internal void SetDestination(Destination dest)
        {
            m_Destination = dest;
        }
    #endregion

    #region Member variables
        /// <summary>
        /// Re-armed by LoadEAFile when the path changes, and cleared once the not-found message has
        /// been shown.
        /// </summary>
        internal bool m_bShowFileNotFoundMessage = false;
        internal bool m_bIsLicensed = false;
        /// <summary>
        /// LoadEAFile runs the add-in check only while this is false, and then sets it true.
        /// </summary>
        private bool m_UserWarnedOfMissingLink = true;
        private string m_EAInstanceGuid;
        private Mutex m_Mutex;
        /// <summary>
        /// 0 means no web server port is in use. StartEA sets it, and MonitorEAProcess resets it.
        /// </summary>
        internal int m_EASocketPort;
        internal string m_EAPFilePath = "";
        internal string m_LastEAPFilePath = "";
        internal int m_nEAVersionNum;
        internal bool m_bShowRunOnce = false;
        /// <summary>
        /// Set before work that must not overlap, and cleared by the worker or the synchronous
        /// step. Proceed returns at once while it is set.
        /// </summary>
        private bool m_IsBusyInBackground = false;
        /// <summary>
        /// While set, the staged load path reloads the tree before running the final sync.
        /// </summary>
        private bool m_UIRequiresRefresh = false;
        private Thread m_EAWorkerThread;
        /// <summary>
        /// Starts as dstNone. Worker and monitor threads write it as well as the UI thread.
        /// </summary>
        private Destination m_Destination;
        /// <summary>
        /// Set only when StartEA launches a process, and cleared by MonitorEAProcess on exit.
        /// </summary>
        private Process m_EAProcess;

        internal bool   m_bCanUseVC   = false;
        internal bool    m_bEnableVersions = false;
        [DllImport("User32", CharSet=CharSet.Auto)]
        static extern int IsWindowVisible(int hwnd);

        /// <summary>
        /// The end is exclusive, so ports 1200 to 1299 are tried.
        /// </summary>
        private const int   WebServerPortRangeStart = 1200;
        private const int   WebServerPortRangeEnd   = 1300;
        /// <summary>
        /// These flags track EA's main window between Proceed calls to detect when it becomes
        /// hidden again after being seen.
        /// </summary>
        private bool bVisible = false;
        private bool bVisibleShow = false;
        internal bool bHasShownEA= false;
        internal bool bRefreshOnce = true;

        /// <summary>
        /// Used by GetActiveObjects to enumerate registered COM objects.
        /// </summary>
        [DllImport("ole32.dll")]
        public static extern int GetRunningObjectTable(int reserved, out IRunningObjectTable prot);

        [DllImport("ole32.dll", CharSet = CharSet.Unicode)]
        private static extern int CreateBindCtx(uint reserved, out IBindCtx ppbc);

        /// <summary>
        /// Static, so the licence warning is shared by all callers of the static CheckLicence.
        /// </summary>
        static bool     m_UserHasBeenWarnedAboutLicencing = false;

        #endregion
    }
}
