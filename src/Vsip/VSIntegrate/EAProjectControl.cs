/*
 * Hosts the model tree tool window inside Visual Studio. It is an EATreeView with a context menu
 * and a toolbar, and their items are shown, hidden or enabled from the selected node's type, the
 * linked Visual Studio project, and the build, debug, licence and team server state. Most actions
 * turn the selected node into a command string and send it to EA over the package's base URL,
 * either through treeView1.ExecuteCommand or asynchronously through showEADialog and
 * sendEACommand, whose replies OnDataDownloadComplete dispatches by prefix. A 500 ms timer polls
 * EA's model watcher and reloads the changed branch or the whole model, and it pauses while a
 * dialog request is outstanding through the static m_bEaProcessing flag. The static theInstance
 * and the shared theTreeView point at the most recently constructed control, and the static
 * handlers reach its options and tree through them. The nested WorkItemIDStore keeps team server
 * work item ids as tagged values on EA elements.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using EA;
using EnvDTE;
using VSToolWindow = Microsoft.VisualStudio.Shell.Interop;
using static Vsip.VSIntegrate.VSIntegrate;

namespace Vsip.VSIntegrate
{
    // ReSharper disable once ClassNeverInstantiated.Global - Managed By Visual Designer
    internal class EAProjectControl : UserControl
    {
        /// <summary>
        /// The tagged value name under which WorkItemIDStore records work item ids on EA elements.
        /// </summary>
        internal const string TagName = "TeamSystemWorkOrder";
        /// <summary>
        /// Set to the most recently constructed control. The static completion handler and timer
        /// code reach the options and tree through it.
        /// </summary>
        internal static EAProjectControl theInstance;

        /// <summary>
        /// Positions in ilAttOps. Index 0 becomes the Operations menu icon and index 1 the
        /// Attributes icon, so the order of images inside the strip resource decides which icon
        /// each item shows.
        /// </summary>
        private const int IMG_OPERATION = 0;
        private const int IMG_ATTRIBUTE = 1;

        /// <summary>
        /// Win32 RedrawWindow flags. Combined, they are 0x0181.
        /// </summary>
        private const int RDW_INVALIDATE = 0x0001;
        private const int RDW_ALLCHILDREN = 0x0080;
        private const int RDW_UPDATENOW = 0x0100;
        /// <summary>
        /// Options dialog owned by this control. timerUpdateTree_Tick and OnDataDownloadComplete
        /// read its AutoSync value through theInstance, and mDGOptionsToolStripMenuItem_Click
        /// replaces the object when the user cancels.
        /// </summary>
        internal MDGIntegrateOptions dlgOpts;
        /// <summary>
        /// Re-entry guard for timerUpdateTree_Tick. It is set and cleared only there.
        /// </summary>
        private bool m_bProcessingRequest;
        /// <summary>
        /// True from showEADialog until the reply arrives. Update polling is suspended while it is
        /// set.
        /// </summary>
        internal static Boolean m_bEaProcessing = false;

        /// <summary>
        /// The UI culture must be set before InitializeComponent, because ApplyResources loads the
        /// localised menu texts for the current UI culture.
        /// </summary>
        public EAProjectControl()
        {
            // CultureInfo throws when strCultureUIName is not a culture the runtime knows, and the
            // constructor then fails before any child control exists. The culture is set on the
            // current thread, so it stays in force for later work on the UI thread as well.
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(thePackage.strCultureUIName);
            // Creates every menu, timer, toolbar button and the tree, and wires their handlers.
            // timerLoadUI and timerUpdateTree are enabled in there, so their ticks begin as soon
            // as the message loop runs.
            InitializeComponent();
            // theTreeView and theInstance are static and shared with other tool windows. The last
            // control constructed replaces them.
            theTreeView = treeView1;
            theInstance = this;
            // The options object has to exist before the first timer tick, because the tick and
            // the completion handler read dlgOpts.AutoSync through theInstance, which was set just
            // above.
            dlgOpts = new MDGIntegrateOptions();

            // Watch for when the project control loses focus - so it can close the context menu.
            treeView1.LostFocus += EAProjectControl_LostFocus;
            // Disabled By default
            EnableDisableTreeViewToolbar();
        }

        // IMPORTANT!!!!!! Don't forget this otherwise it won't work in VS

        protected override bool ProcessDialogChar(char charCode)
        {
            // The space character is never tried as a mnemonic and goes straight to the base
            // handling. A throw from ProcessMnemonic is logged and the character still reaches the
            // base handler.
            try
            {
                // ProcessMnemonic looks for a child control whose mnemonic matches charCode. A
                // true result means a child took the key, and the method returns at once so the
                // base handler does not see it.
                if (charCode != ' ' && ProcessMnemonic(charCode))
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                e.Error();
            }

            // Reached when the character is a space, when no child claimed it, or after a logged
            // exception.
            return base.ProcessDialogChar(charCode);
        }

        /// <summary>
        /// Builds the tree's image list from resource strips. The order of the AddStrip calls fixes
        /// the image indexes that tree nodes use, so a new strip added before the overlays shifts
        /// every overlay index.
        /// </summary>
        private void EAProjectControl_Load(object sender, EventArgs e)
        {
            // populate images for browser
            try
            {
                // AddStrip cuts each bitmap into images of imageList1.ImageSize, which
                // ApplyResources set in InitializeComponent. A bitmap whose height differs from
                // that size, or whose width is not a multiple of its width, makes AddStrip throw,
                // and the catch below then ends the loading.
                var img = Resources.baseicons;
                // The transparent colour is set just before each strip is added. This one is
                // opaque RGB 0,153,153, and the overlay strip uses white instead.
                imageList1.TransparentColor = Color.FromArgb(255, 0, 153, 153);
                // The base icons take indexes from 0 upward, ahead of every strip added after
                // them.
                imageList1.Images.AddStrip(img);

                // Package Status Control.
                img = Resources.bmp00039;
                // The count is taken after the base and status strips, so Baseimages is the index
                // of the first overlay image.
                imageList1.Images.AddStrip(img);

                // Default....
                var Baseimages = imageList1.Images.Count;

                // Package Status Overlays.
                img = Resources.treeOverlays;
                imageList1.TransparentColor = Color.FromArgb(255, 255, 255);
                // Everything added from here on counts as an overlay in the loop below.
                imageList1.Images.AddStrip(img);
                // Win32 overlay indexes are one-based, so overlay idx maps to image Baseimages +
                // idx - 1. For example, with 40 base images and 12 overlay images, overlay 1 is
                // image 40 and overlay 12 is image 51. SetOverlayImage on the nodes refers to
                // these overlay numbers.
                for (var idx = 1; idx <= imageList1.Images.Count - Baseimages; idx++)
                {
                    // Reading imageList1.Handle creates the native image list if it does not exist
                    // yet. The P/Invoke needs that handle.
                    ImageList_SetOverlayImage(imageList1.Handle, Baseimages + idx - 1, idx);
                }

                // Attribute -- Operations
                img = Resources.bmp00035;
                // ilAttOps feeds the Operations and Attributes menu icons at IMG_OPERATION and
                // IMG_ATTRIBUTE. ContextMenu1_Opening checks the image count, so a failed load
                // only leaves those items without icons.
                ilAttOps.TransparentColor = Color.FromArgb(0, 255, 0);
                // A failure earlier in the block skips this strip as well, because all loading
                // shares one try.
                ilAttOps.Images.AddStrip(img);
            }
            catch (Exception t)
            {
                // The failure is logged only. The control still loads with whatever images were
                // added before it.
                t.Error();
            }
        }

        /// <summary>
        /// comctl32 ImageList_SetOverlayImage registers an image as an overlay under a one-based
        /// overlay number.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("comctl32", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private static extern int ImageList_SetOverlayImage(IntPtr hImageList, int iImage, int iOverlay);

        // ReSharper disable once IdentifierTypo
        [System.Runtime.InteropServices.DllImport("User32")]
        private static extern int IsWindowVisible(int hwnd);

        /// <summary>
        /// user32 RedrawWindow invalidates and repaints a window. Both import paths call it on the
        /// main window once their ImportFile request has been sent.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool RedrawWindow(IntPtr hWnd, [System.Runtime.InteropServices.In] ref RECT lprcUpdate, IntPtr hrgnUpdate, uint flags);

        /// <summary>
        /// Hooked to treeView1.LostFocus in the constructor rather than in InitializeComponent.
        /// </summary>
        private void EAProjectControl_LostFocus(object sender, EventArgs e)
        {
            // Close the context menu if it's open.
            if (ContextMenu1.Visible)
            {
                ContextMenu1.Close();
            }
        }

        /// <summary>
        /// Recomputes every menu item's visibility from the selected node each time the menu opens.
        /// Without a licence, everything is computed as for an empty tree with no selection.
        /// </summary>
        private void ContextMenu1_Opening(object sender, CancelEventArgs e)
        {
            try
            {
                // The cast assumes every tree node is an EATreeNode. A null SelectedNode passes
                // through the cast unchanged and is handled below.
                var node = (EATreeNode)treeView1.SelectedNode;

				// All node flags start false, so with no selection only the items driven by bTree
				// and by the build and debug state can appear.
				var bClass = false;
				var bNode = false;
				var bModel = false;
				var bDiagram = false;
				var bRootNode = false;
				var bProject = false;
				var bOp = false;
				var bAt = false;
                // bTree is true when the tree has at least one top-level node.
                var bTree = treeView1.Nodes.Count != 0;
                // Debug and build state are read once, when the menu opens, so the build and debug
                // items show that moment until the next opening.
                var bDebugging = thePackage.IsDebugging();
                var bBuilding = thePackage.IsBuilding();

                // disallow tree items else if not licenced
                if (!theLoader.m_bIsLicensed)
                {
                    bTree = false;
                    node = null;
                }

                if (node != null)
                {
                    // bNode is read only by the Open and Edit in EA item, which shows for any
                    // selected node except a diagram.
                    bNode = true;
                    // node is linked to a VS project
                    bProject = treeView1.GetVSProject(node) != null;

                    // node is a class.
                    bClass = node.EANodeType == EATreeNode.EnumNodeType.ntClassNode;
                    // node is an operation
                    bOp = node.EANodeType == EATreeNode.EnumNodeType.ntOpNode;
                    // node is an attribute
                    bAt = node.EANodeType == EATreeNode.EnumNodeType.ntAtNode;
                    // package or view root node
                    bModel = (node.EANodeType == EATreeNode.EnumNodeType.ntPackageNode) || (node.EANodeType == EATreeNode.EnumNodeType.ntViewNode);
                    // diagram (for properties)
                    bDiagram = node.EANodeType == EATreeNode.EnumNodeType.ntDiagramNode;
                    // node is the root of the tree
                    bRootNode = node.EANodeType == EATreeNode.EnumNodeType.ntRootNode;
                }

                // properties
                toolStripMenuUMLProperties.Visible = bTree && !bRootNode;

                // branch operations need a linked project
                var bBranch = bProject && (bClass || bOp || bAt || bModel);

                // model package functions
                modelPackageToolStripMenuItem.Visible = bModel;

                // Version Control operations
                versionControlToolStripMenuItem.Visible = bModel && theLoader.m_bCanUseVC;

                // reload options
                reloadBranchToolStripMenuItem.Visible = bClass || bModel;
                // Both reload entries appear only on the root node. One passes false to
                // GetXMLForModelTree and the other passes true.
                reloadUMLModelToolStripMenuItem.Visible = bRootNode;
                reloadUMLModel.Visible = bRootNode;
                // This separator sits in the model package submenu just above the project import
                // items, and follows the same root-or-package rule as those imports.
                mnuSepProjectImports.Visible = bRootNode || bModel;

                // Link and Unlink exclude each other on a package or view. Exactly one of them
                // shows, chosen by whether GetVSProject found a linked project for the node.
                toolStripLinkVSProject.Visible = bModel && !bProject;
                toolStripUnlinkVSProject.Visible = bModel && bProject;
				// Import projects shows on an unlinked package or view and on the root, and never
				// on a package that already has a link.
				importVisualStudioProjectsToolStripMenuItem.Visible = (bModel && !bProject) || bRootNode;

                // View properties shows for classes and diagrams. With a non-empty tree and no
                // selection it also shows, because every node flag is then false.
                viewPropertiesToolStripMenuItem.Visible = bTree && !bModel && !bOp && !bAt && !bRootNode;

                // The Add submenu shows for packages, views, classes and the root. Of its entries,
                // new package and add from pattern leave out classes, while new element and new
                // diagram leave out the root.
                addToolStripMenuItem.Visible = bModel || bClass || bRootNode;
                addNewPackageToolStripMenuItem.Visible = bModel || bRootNode;
				addNewUMLElementToolStripMenuItem.Visible = bModel || bClass;
				newDiagramToolStripMenuItem.Visible = bModel || bClass;
                addModelFromPatternToolStripMenuItem.Visible = bModel || bRootNode;

                // toolStripSeparator16 sits in the Add submenu just before add from pattern and
                // follows the same rule.
                toolStripSeparator16.Visible = bModel || bRootNode;
                // These separators sit inside submenus that are themselves shown only for packages
                // and views.
                toolStripSeparator8.Visible = bModel;
                toolStripSeparator9.Visible = bModel;
				toolStripSeparator11.Visible = bModel;
				// This separator sits before the source imports in the EA submenu and shows only
				// where the synchronise entry also shows.
				toolStripSeparator4.Visible = bProject && (bModel || bClass);
                // In the EA submenu this separator divides the imports from the generate entries.
                toolStripSeparator10.Visible = bModel;

                // separator
                toolStripSeparator7.Visible = bTree && !bOp && !bAt;
                // This separator above the Locate entries shows for classes, packages, views,
                // operations and attributes, whether or not they are linked.
                toolStripSeparator6_VS.Visible = bClass || bModel || bOp || bAt;
                // The separator before the class diagram entries shows for linked classes,
                // packages and views.
                toolStripSeparator14VS.Visible = bProject && (bClass || bModel);
                // toolStripSeparator13 comes before the reload entries and shows only for linked
                // classes.
                toolStripSeparator13.Visible = bProject && bClass;
                editUMLDiagramToolStripMenuItem.Visible = bDiagram;
                // The EA submenu shows for every package and view, but for a class only when the
                // class's project is linked.
                enterpriseArchitectToolStripMenuItem.Visible = bModel || (bProject && bClass);

                mnuViewClassDiagram.Visible = bProject && bClass;
                // The class diagram and application diagram entries both need a class in a linked
                // project.
                openinClassDiagramToolStripMenuItem.Visible = bProject && bClass;
                openinADDiagramToolStripMenuItem.Visible = bProject && bClass;

                // Go to source needs a linked project and a class, operation or attribute.
                // Packages and views never show it.
                gotoSourceCodeToolStripMenuItem.Visible = bProject && (bClass || bOp || bAt);
                // The Class View and Object Browser entries follow bBranch, while the Solution
                // Explorer entry needs a linked class.
                locateinClassViewToolStripMenuItem1.Visible = bBranch;
                locateinObjectBrowserToolStripMenuItem.Visible = bBranch;
                locateinSolutionExplorerToolStripMenuItem.Visible = bProject && bClass;
                openandEditinEAToolStripMenuItem.Visible = bNode && !bDiagram;

                // Source, binary and DDL imports need only a package or view, linked or not.
                importBinaryModuleToolStripMenuItem.Visible = bModel;
                generatePackageSourceToolStripMenuItem.Visible = bProject && bModel;
                importSourceDirectoryToolStripMenuItem.Visible = bModel;
				// Synchronize and generate code show for a linked package, view or class.
				synchronizeCodeToolStripMenuItem.Visible = bProject && (bModel || bClass);
				generateCodeToolStripMenuItem.Visible = bProject && (bModel || bClass);
				importDDLfromToolStripMenuItem.Visible = bModel;
                generateDDLToolStripMenuItem.Visible = bModel;
                // Sync with project directory, like generate package source, needs a linked
                // package or view.
                SyncWithProjDirectoryStripMenuItem.Visible = bProject && bModel;

                generateReportToolStripMenuItem.Visible = bModel;
                applyTransformToolStripMenuItem.Visible = bModel;
                // The web services submenu shows for packages and views only.
                webServicesToolStripMenuItem.Visible = bModel;

                // This later assignment overrides the one a few lines above. Apply Transform is
                // shown for classes as well as packages and views.
                applyTransformToolStripMenuItem.Visible = bModel || bClass;
                exportXMIToolStripMenuItem.Visible = bModel;
                // toolStripMenuItem2 is the XMI import entry. InitializeComponent wires its Click
                // to importXMIToolStripMenuItem_Click.
                toolStripMenuItem2.Visible = bModel;

                // Build/Run and Debug...
                toolStripVSProjectBuild.Visible = bProject && !bDebugging && !bBuilding;
                // Visible depends on the linked project, while Enabled depends only on the build
                // and debug state. Build is hidden and disabled while either is running.
                toolStripVSProjectBuild.Enabled = !bDebugging && !bBuilding;

                // Debug hides while a session runs, but stays visible during a build, where it is
                // disabled instead.
                toolStripVSSolutionDebug.Visible = bProject && !bDebugging;
                toolStripVSSolutionDebug.Enabled = !bDebugging && !bBuilding;

                // Run stays visible during a debug session, and OnVSSolutionRun then continues the
                // debugger instead of starting a new run. Only a build disables it.
                toolStripVSSolutionRun.Visible = bProject;
                toolStripVSSolutionRun.Enabled = !bBuilding;

                toolStripSeparatorBuild.Visible = bProject;

                // Cancel build depends only on the build state, so it can show with no linked
                // project, unlike stop and break.
                miCancelBuild.Visible = bBuilding;
                miCancelBuild.Enabled = bBuilding;
                // Stop and break show only for a linked node during a session, and are enabled
                // whenever a session runs.
                miStopDebugging.Visible = bProject && bDebugging;
                miStopDebugging.Enabled = bDebugging;
                miBreakAll.Visible = bProject && bDebugging;
                miBreakAll.Enabled = bDebugging;

                // The separator and the two class-member entries show only for classes.
                toolStripSeparator3.Visible = bClass;
                toolStripMIOperations.Visible = bClass;
                // ilAttOps may be short of images if loading failed, so each icon is assigned only
                // when its index exists.
                if (ilAttOps.Images.Count > IMG_OPERATION)
                {
                    // ImageAlign centres the icon in the space the item gives it.
                    toolStripMIOperations.Image = ilAttOps.Images[IMG_OPERATION];
                    toolStripMIOperations.ImageAlign = ContentAlignment.MiddleCenter;
                }
                toolStripMIAttributes.Visible = bClass;
                if (ilAttOps.Images.Count > IMG_ATTRIBUTE)
                {
                    toolStripMIAttributes.Image = ilAttOps.Images[IMG_ATTRIBUTE];
                    toolStripMIAttributes.ImageAlign = ContentAlignment.MiddleCenter;
                }

                // branch updates
                toolStripSeparator5.Visible = bProject || bDiagram;
                // Edit diagram shows only for diagram nodes in a non-empty tree, and its click
                // goes to miEditDiagram_Click.
                miEditDiagram.Visible = bTree && bDiagram;

                // Team Services Stuff...
                var bTeamServer = true;
                try
                {
                    // Team server support counts as installed when either registry key exists
                    // under the running Visual Studio version. A registry error disables the team
                    // server menus instead of failing the whole menu.
                    var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey($"Software\\Microsoft\\DevDiv\\vstf\\Servicing\\{theDTE.Version}\\TFC") ??
                              Microsoft.Win32.Registry.LocalMachine.OpenSubKey($"SOFTWARE\\Microsoft\\VisualStudio\\{theDTE.Version}\\InstalledProducts\\Team Explorer");
                    if (key != null)
                    {
                        // Only the key's existence matters, so it is closed straight away to
                        // release the registry handle.
                        key.Close();
                        // ReSharper disable once UnusedVariable 'no-op
                        var bConnected = !String.IsNullOrEmpty(TeamLink.theTeamLink.TeamServerName);
                    }
                    else
                    {
                        bTeamServer = false;
                    }
                }
                catch (Exception ex)
                {
                    ex.Warning();
                    bTeamServer = false;
                }

                // This HTML report entry sits in the report submenu inside the model package
                // submenu. It therefore appears only when that submenu does, even though its own
                // flag needs just a non-empty tree.
                generateHTMLReportToolStripMenuItem.Visible = bTree;

                // The team server submenu shows for any node but the root. It is disabled rather
                // than hidden when team server support was not found.
                miTFSPlaceHolder.Visible = bTree && !bRootNode;
                // mnuTeamServer.Enabled is recomputed here on every opening, which overrides
                // DisableTeamServer until the next call.
                mnuTeamServer.Visible = bTree;

                mnuTeamServer.Enabled = bTeamServer;
                miTFSPlaceHolder.Enabled = bTeamServer;

                // Work item import, query, sync and field mapping are offered only on packages and
                // views, and only when team server support was found.
                miTFSImportWorkItems.Visible = bModel && bTeamServer;

                manageTFSQueriesToolStripMenuItem.Visible = bModel && bTeamServer;
                miSynchronizeWorkItemsToolStripMenuItem.Visible = bModel && bTeamServer;
                manageMappedFieldsToolStripMenuItem.Visible = bModel && bTeamServer;

                // option toggle...
                mDGOptionsToolStripMenuItem.Visible = bTree;
                toolStripSeparator15.Visible = bTree;
            }
            catch (Exception c)
            {
                // An exception part-way through leaves the items not yet reached as they were
                // after the previous opening.
                c.Error();
            }
        }

        /// <summary>
        /// m_XmlTreeView is cleared first so that a null value afterwards means nothing was
        /// fetched. The current tree is then left as it is.
        /// </summary>
        private void mnuReloadModel_Click(object sender, EventArgs e)
        {
            try
            {
                // GetXMLForModelTree leaves its result in thePackage.m_XmlTreeView, which is read
                // back below rather than returned.
                thePackage.m_XmlTreeView = null;
                thePackage.GetXMLForModelTree(false);
                if (thePackage.m_XmlTreeView != null)
                {
                    treeView1.LoadModelTree(thePackage.m_XmlTreeView);
                }
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        /// <summary>
        /// Handler for the root-only reload entry reloadUMLModel. reloadUMLModelToolStripMenuItem
        /// is wired to mnuReloadModel_Click instead.
        /// </summary>
        private void mnuReloadUMLModelClick(object sender, EventArgs e)
        {
            try
            {
                thePackage.m_XmlTreeView = null;
                // Same as mnuReloadModel_Click except that true is passed to GetXMLForModelTree.
                thePackage.GetXMLForModelTree(true);
                if (thePackage.m_XmlTreeView != null)
                {
                    treeView1.LoadModelTree(thePackage.m_XmlTreeView);
                }
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        /// <summary>
        /// Handler for Reload Branch. Null is passed for the node. mnuImportDiagram_Click makes the
        /// same call and then searches the selected node's children for what it added.
        /// </summary>
        private void reloadBranchToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // reload this entry....
                treeView1.LoadModelBranch(null);
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        private void mnuFindInSource_Click(object sender, EventArgs e)
        {
            try
            {
                if (treeView1 != null)
                {
                    // Find in Source and Go to Source Code are both wired here.
                    // FindSelectedNodeInSource works from the tree's own selection, so no node is
                    // passed.
                    treeView1.FindSelectedNodeInSource();
                }
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        private void mnuViewInEA_Click(object sender, EventArgs e)
        {
            try
            {
                // Wired to mnuViewInEA and to Open and Edit in EA. Edit UML Diagram and the
                // toolbar's View in EA make the same ViewInEA call.
                treeView1.ViewInEA();
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        /// <summary>
        /// Handler for mnuViewAD and for the Open in AD Diagram entry in the context menu.
        /// </summary>
        private void mnuViewAD_Click(object sender, EventArgs e)
        {
            try
            {
                // DoDefaultAction runs only after SelectInSolutionView succeeds, so it acts on the
                // item that call selected.
                if (treeView1.SelectInSolutionView(".ad", "Solution Items", true))
                {
                    // Solution Items is the node that comes up
                    UIHierarchy sel = (UIHierarchy)theDTE.ActiveWindow.Object;
                    {
                        // This code will edit the .ad file
                        sel.DoDefaultAction();
                    }
                }
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        /// <summary>
        /// Only openinClassDiagramToolStripMenuItem is wired to this handler.
        /// </summary>
        private void mnuViewClassDiagram_Click(object sender, EventArgs e)
        {
            try
            {
                // Raise takes its two in/out arguments by ref, so these placeholder objects are
                // needed even though nothing is read back.
                var o1 = new object();
                var o2 = new object();
                // Select in Class View
                if (treeView1.LocateInClassView((EATreeNode)treeView1.SelectedNode))
                {
                    // Activate the Class Designer
                    theDTE.Commands.Raise("{FB41A027-57C5-4F83-9508-C326DCE6D943}", 10545, ref o1, ref o2);
                }
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        /// <summary>
        /// Passes the selection explicitly, unlike mnuLocateInSolution, whose tree method reads the
        /// selection itself.
        /// </summary>
        private void mnuLocateInClassView(object sender, EventArgs e)
        {
            try
            {
                if (treeView1 != null)
                {
                    treeView1.LocateInClassView((EATreeNode)treeView1.SelectedNode);
                }
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        private void mnuLocateInSolution(object sender, EventArgs e)
        {
            try
            {
                if (treeView1 != null)
                {
                    treeView1.FindSelectedItemInSolutionExplorer();
                }
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        /// <summary>
        /// Returns the full paths of all code files in the project, joined by '*'. For example,
        /// "C:\a\x.h" and "C:\a\y.hpp" give "C:\a\x.h*C:\a\y.hpp". A project with no code files
        /// gives an empty string, which callers use to skip the import.
        /// </summary>
        private string GetAllProjectFileNames(VSProject vsProj)
        {
            var strFNames = string.Empty;
            // ArrayList because NavigateProject returns one. Every entry is a path string, which
            // the foreach casts below rely on.
            var arrNames = new ArrayList();

            // The walk covers nested items and subprojects, so files inside folders are included.
            arrNames.AddRange(NavigateProject(vsProj.m_Project));

            // For C++ only header files are kept. EndsWith here is case-sensitive, so "Foo.H" is
            // dropped.
            if (vsProj.Language == "C++")
            {
                // Purge List to only .h/.hpp extensions
                var arrExts = new ArrayList();
                var arrNew = new ArrayList();

                arrExts.Add(".hpp");
                arrExts.Add(".h");

                // Each name is added at most once, because the inner loop breaks at the first
                // matching extension. .hpp is tried before .h.
                foreach (string strName in arrNames)
                {
                    foreach (string strExt in arrExts)
                    {
                        if (strName.EndsWith(strExt))
                        {
                            arrNew.Add(strName);
                            break;
                        }
                    }
                }

                // The filtered list replaces the original, so the join below sees only the
                // headers.
                arrNames = arrNew;
            }

            foreach (string strName in arrNames)
            {
                if (!string.IsNullOrEmpty(strFNames))
                {
                    // The separator goes only between names, with none at the start or end.
                    strFNames += "*";
                }

                strFNames += strName;
            }

            return strFNames;
        }

        /// <summary>
        /// For a package or view, this imports all of the linked project's code files into it. For
        /// anything else, it climbs to the nearest node directly under a package or view and asks
        /// EA to synchronise that element.
        /// </summary>
        private void mnuSynchEAwithCode(object sender, EventArgs e)
        {
            try
            {
                // With no selection node is null and the type test below throws. The catch then
                // logs it and nothing is sent.
                var node = (EATreeNode)treeView1.SelectedNode;

                // Packages and views take the import path. Classes, operations, attributes,
                // diagrams and the root take the synchronise path further down.
                if (node.EANodeType == EATreeNode.EnumNodeType.ntPackageNode || node.EANodeType == EATreeNode.EnumNodeType.ntViewNode)
                {
                    var nodePkg = treeView1.GetSelectedPackage();
                    if (nodePkg == null)
                    {
                        return;
                    }

                    var vsProj = treeView1.GetVSProject(nodePkg);

                    // Runs only on the package the project is linked to. A child package of a
                    // linked package gets the information message instead.
                    if (vsProj.m_EAPackageGuid == nodePkg.m_Guid)
                    {
                        // Previously fetched XML from PackageStats...
                        var strFileNames = GetAllProjectFileNames(vsProj);

                        if (!string.IsNullOrEmpty(strFileNames))
                        {
                            var strLang = vsProj.Language;
                            // "C#" becomes "CSharp". A '#' left in the URL would start the
                            // fragment and cut off the rest of the command.
                            strLang = strLang.Replace("#", "Sharp");
                            // Backslashes are replaced with '$' in the embedded path list, so
                            // "C:\src\a.cs" becomes "C:$src$a.cs".
                            var strPkgPath = strFileNames.Replace("\\", "$");
                            // CodeCommand requests, like the Form requests elsewhere in this
                            // control, are a brace-wrapped list of key=value pairs, each ended by
                            // ';'.
                            var strCMD = "CodeCommand={cmd=ImportFile;path=" + strPkgPath + ";language=" + strLang + ";id=";
                            // For a C# project linked to package 5 with one file, the command so
                            // far reads
                            // CodeCommand={cmd=ImportFile;path=C:$src$a.cs;language=CSharp;id=5,
                            // and the hwnd and progress pairs follow.
                            strCMD += nodePkg.EANodeID;
                            // The main window handle is both embedded in the command and used
                            // below as the window to redraw.
                            var hwnd = ((_DTE)theDTE.Application).MainWindow.HWnd;
                            strCMD += ";hwnd=" + hwnd + ";progress=1;}";

                            // The package becomes the selection before the command runs, so the
                            // tree selection matches the node handed to ExecuteCommand.
                            treeView1.SelectedNode = nodePkg;
                            // The import passes false as the last ExecuteCommand argument, while
                            // the class synchronise further down passes true.
                            treeView1.ExecuteCommand(thePackage.GetBaseURL() + strCMD, nodePkg, false);

                            var rect = new RECT();
                            // The three flags combine to 0x0181 (0x0001 | 0x0080 | 0x0100), asking
                            // for the main window and its children to be invalidated and repainted
                            // at once.
                            RedrawWindow(hwnd, ref rect, IntPtr.Zero, RDW_INVALIDATE | RDW_ALLCHILDREN | RDW_UPDATENOW);
                        }

                    }
                    else
                    {
                        Utils.Information(LanguageMap.SYNCHRONIZTION_ONLY_AVAILABLE);
                    }

                }
                else
                {
                    // For example, an attribute under a class under a package climbs to the class.
                    // A node whose parent is already a package or view is used as it is.
                    var nClassNode = node;
                    while (nClassNode.Parent != null && (((EATreeNode)nClassNode.Parent).EANodeType != EATreeNode.EnumNodeType.ntPackageNode && ((EATreeNode)nClassNode.Parent).EANodeType != EATreeNode.EnumNodeType.ntViewNode))
                    {
                        nClassNode = (EATreeNode)nClassNode.Parent;
                    }

                    if (nClassNode != null)
                    {
                        // A class with id 12 gives CodeCommand={cmd=SynchClass;id=12;}.
                        var strCMD = "CodeCommand={cmd=SynchClass;id=";
                        strCMD += nClassNode.EANodeID;
                        strCMD += ";}";

                        // The climbed node, not the original selection, is handed to
                        // ExecuteCommand.
                        treeView1.ExecuteCommand(thePackage.GetBaseURL() + strCMD, nClassNode, true);
                    }
                }
            }
            catch (Exception t)
            {
                t.Error();
            }

        }

        /// <summary>
        /// Handler for View Properties. tsbViewUML_Click and timerRefreshView_Tick make the same
        /// ShowUMLView call.
        /// </summary>
        private void mnuOnViewProperties(object sender, EventArgs e)
        {
            try
            {
                treeView1.ShowUMLView();
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        private void locateinObjectBrowserToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                treeView1.LocateInObjectBrowser((EATreeNode)treeView1.SelectedNode);
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        /// <summary>
        /// InitializeComponent enables this timer at 500 ms and this control never disables it, so
        /// theLoader.Proceed runs on every tick while the timer stays enabled.
        /// </summary>
        private void timerLoadUI_Tick(object sender, EventArgs e)
        {
            try
            {
                theLoader.Proceed();
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        /// <summary>
        /// Only projects with no linked package and that pass IsConnectable are offered. The
        /// package gets overlay 9 only when CreateConnection succeeds.
        /// </summary>
        private void LinkToVSProject(object sender, EventArgs e)
        {
            try
            {
                var nodePkg = treeView1.GetSelectedPackage();
                if (nodePkg != null)
                {
                    // Keyed by project UniqueName. A second project with the same name makes Add
                    // throw, which the catch logs as a warning before any dialog opens.
                    var dictVSProjects = new Dictionary<string, VSProject>();
                    foreach (VSProject vsProj in theSolution.m_Projects.Values)
                    {
                        // A project counts as free when it has no package guid recorded.
                        if (String.IsNullOrEmpty(vsProj.m_EAPackageGuid) && VSProject.IsConnectable(vsProj.m_Project))
                        {
                            dictVSProjects.Add(vsProj.m_Project.UniqueName, vsProj);
                        }
                    }
                    using (var dlg = new ProjectLink())
                    {
                        // Only the first chosen name is used below.
                        // importVisualStudioProjects_Click passes true here and processes every
                        // chosen name.
                        var listProj = dlg.ChooseProject(String.Format(LanguageMap.SELECT_AN_UNASSIGNED_VS_PROJECT_TO_LINK_TO, nodePkg.Text), dictVSProjects, false);
                        if (listProj.Count > 0)
                        {
                            if (dictVSProjects[listProj[0]].CreateConnection(nodePkg.m_Guid))
                            {
                                nodePkg.SetOverlayImage(9);
                            }
                        }
                    }
                }
            }
            catch (Exception t)
            {
                t.Warning();
            }
        }

        private void UnlinkVSProject(object sender, EventArgs e)
        {
            try
            {
                var nodePkg = treeView1.GetSelectedPackage();
                if (nodePkg != null)
                {
                    VSProject vsPkgLink = null;
                    // If several projects carry this package guid, the last one in the loop is the
                    // one unlinked.
                    foreach (VSProject vsproj in theSolution.m_Projects.Values)
                    {
                        if (vsproj.m_EAPackageGuid == nodePkg.m_Guid)
                        {
                            vsPkgLink = vsproj;
                        }
                    }
                    // DeleteConnection runs only when a linked project was found, and the node's
                    // images change only when it returns true.
                    if (vsPkgLink != null && vsPkgLink.DeleteConnection())
                    {
                        // The normal and the selected image indexes are set together, so the node
                        // looks the same whether it is selected or not.
                        nodePkg.ImageIndex = 4;
                        nodePkg.SelectedImageIndex = 4;
                        nodePkg.SetOverlayImage(10);
                    }
                }
            }
            catch (Exception t)
            {
                t.Warning();
            }
        }

        /// <summary>
        /// For each chosen project, this adds a package named after it under the selection, imports
        /// the project's code files into that package and links them. A project with no code files
        /// gets the package but is neither imported nor linked.
        /// </summary>
        private void importVisualStudioProjects_Click(object sender, EventArgs e)
        {
            try
            {
                var nodePkg = treeView1.GetSelectedPackage();
                if (nodePkg == null)
                {
                    return;
                }

                // Captured once, so every AddPkg command in the loop targets the same selected
                // package.
                var NodeID = nodePkg.EANodeID;

                // make sure we have updated all our projects
                if (theSolution.m_Projects.Count == 0)
                {
                    // The project list is refreshed only when it is empty. A non-empty but stale
                    // list is used as it is.
                    theSolution.RefreshProjects();
                }

                // Unlike LinkToVSProject, a duplicate unique name is skipped here instead of
                // making Add throw.
                var dictVSProjects = new Dictionary<string, VSProject>();
                foreach (VSProject vsProj in theSolution.m_Projects.Values)
                {
                    // ContainsKey keeps the first project seen for each UniqueName.
                    if (string.IsNullOrEmpty(vsProj.m_EAPackageGuid) && VSProject.IsConnectable(vsProj.m_Project) && !dictVSProjects.ContainsKey(vsProj.m_Project.UniqueName))
                    {
                        dictVSProjects.Add(vsProj.m_Project.UniqueName, vsProj);
                    }
                }

                using (var dlg = new ProjectLink())
                {
                    // List of VS Projects..!!!
                    var listProj = dlg.ChooseProject(String.Format(LanguageMap.SELECT_UNASSIGNED_VS_PROJECT_TO_IMPORT, nodePkg.Text), dictVSProjects, true);
                    if (listProj.Count > 0)
                    {
                        // Each chosen project is handled in full, with its package added, its
                        // files imported and its link made, before the next one starts.
                        foreach (var strTitle in listProj)
                        {
                            // these are VS Projects...
                            var vsProj = dictVSProjects[strTitle];
                            // The language is rewritten as in mnuSynchEAwithCode, so C# is sent as
                            // CSharp.
                            var strLang = vsProj.Language;
                            strLang = strLang.Replace("#", "Sharp");
                            var strPkgName = vsProj.m_Project.FileName;
                            var fileInfo = new FileInfo(strPkgName);
                            var strPkgPath = fileInfo.DirectoryName;

                            // Add the Package
                            var strCMD = "CodeCommand={cmd=AddPkg;id=" + NodeID + ";";
                            // For a project named Core under package 5, the command is
                            // CodeCommand={cmd=AddPkg;id=5;name=Core;}.
                            strCMD += "name=" + vsProj.m_Project.Name + ";}";

                            // The child search below runs right after this call, so the new
                            // package has to be among nodePkg.Nodes when ExecuteCommand returns
                            // for it to be found.
                            treeView1.ExecuteCommand(thePackage.GetBaseURL() + strCMD, nodePkg, false);

                            // Fetch the new package
                            foreach (EATreeNode nodeChild in nodePkg.Nodes)
                            {
                                // search for the newly created node...
                                if (nodeChild.ElementName.CompareTo(vsProj.m_Project.Name) == 0)
                                {
                                    // The new package is found by exact name among the selected
                                    // package's children, and the loop stops at the first match
                                    // that was imported.
                                    var bRes = false;
                                    var hwnd = IntPtr.Zero;
                                    // Files are gathered per project, so each project's files go
                                    // only into its own package.
                                    var strFileNames = GetAllProjectFileNames(vsProj);

                                    if (!string.IsNullOrEmpty(strFileNames))
                                    {
                                        // The project folder path computed earlier is replaced
                                        // here by the '$'-separated file list.
                                        strPkgPath = strFileNames.Replace("\\", "$");
                                        strCMD = "CodeCommand={cmd=ImportFile;path=" + strPkgPath + ";language=" + strLang + ";id=";
                                        strCMD += nodeChild.EANodeID;

                                        hwnd = ((_DTE)theDTE.Application).MainWindow.HWnd;

                                        strCMD += ";hwnd=" + hwnd + ";progress=1;}";
                                        // The ImportFile request targets the new child package,
                                        // not the selected parent.
                                        treeView1.ExecuteCommand(thePackage.GetBaseURL() + strCMD, nodeChild, false);
                                        bRes = true;
                                    }

                                    if (bRes)
                                    {
                                        // m_bIsNamespace is set on the new package once its files
                                        // have been sent for import.
                                        nodeChild.m_bIsNamespace = true;
                                        if (dictVSProjects.ContainsKey(vsProj.m_Project.UniqueName))
                                        {
                                            if (dictVSProjects[vsProj.m_Project.UniqueName].CreateConnection(nodeChild.m_Guid))
                                            {
                                                nodeChild.SetOverlayImage(9);
                                            }
                                        }

                                        var rect = new RECT();
                                        RedrawWindow(hwnd, ref rect, IntPtr.Zero, RDW_INVALIDATE | RDW_ALLCHILDREN | RDW_UPDATENOW);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            } catch (Exception t) {
                t.Error();
            }
        }

        /// <summary>
        /// Collects the full paths of items that have a FileCodeModel, meaning code files,
        /// descending into nested items and subprojects.
        /// </summary>
        private ArrayList NavigateProjectItems(ProjectItems colProjectItems)
        {
            var arrRes = new ArrayList();
            if (colProjectItems != null)
            {
                foreach (ProjectItem objProjectItem in colProjectItems)
                {
                    // One item whose properties throw is skipped without stopping the rest of the
                    // walk.
                    try
                    {
                        // FileCodeModel is null for items with no code model, such as folders and
                        // non-code files. Those are not collected, but their children are still
                        // walked below.
                        if (objProjectItem.FileCodeModel != null && objProjectItem.Properties.Item("FullPath") != null)
                        {
                            // Properties.Item throws when an item has no FullPath property. The
                            // empty catch then skips the whole item, its children included.
                            arrRes.Add((string)objProjectItem.Properties.Item("FullPath").Value);
                        }
                        // An item that wraps a subproject is walked as a project. Any other item
                        // is searched through its own ProjectItems, which reaches files inside
                        // folders.
                        if (objProjectItem.SubProject != null)
                        {
                            arrRes.AddRange(NavigateProject(objProjectItem.SubProject));
                        }
                        else
                        {
                            arrRes.AddRange(NavigateProjectItems(objProjectItem.ProjectItems));
                        }
                    }
                    catch
                    {
                    }
                }
            }
            return arrRes;
        }

        /// <summary>
        /// Entry point for a whole project, used by GetAllProjectFileNames and for each nested
        /// subproject.
        /// </summary>
        private ArrayList NavigateProject(EnvDTE.Project objProject)
        {
            var arrProj = new ArrayList();
            arrProj.AddRange(NavigateProjectItems(objProject.ProjectItems));
            return arrProj;
        }

        /// <summary>
        /// Lists references from all connectable projects, de-duplicated by name so the first
        /// project's reference wins. Projects whose Object is not a VSLangProj project contribute
        /// nothing.
        /// </summary>
        private void importVisualStudioReferences_Click(object sender, EventArgs e)
        {
            try
            {
                var nodePkg = treeView1.GetSelectedPackage();
                if (nodePkg == null)
                {
                    return;
                }

                // The id is captured before the dialog opens and is sent as the import target.
                var NodeID = nodePkg.EANodeID;

                // Keyed by reference name, so two projects that reference the same assembly
                // contribute one entry.
                var dictVSRefs = new Dictionary<string, VSLangProj.Reference>();
                foreach (VSProject objProj in theSolution.m_Projects.Values)
                {
                    if (VSProject.IsConnectable(objProj.m_Project))
                    {
                        VSLangProj.VSProject vsObj = null;

                        try
                        {
                            // The cast throws InvalidCastException when Object is not a VSLangProj
                            // project, and the empty catch leaves vsObj null.
                            vsObj = (VSLangProj.VSProject)objProj.m_Project.Object;
                        }
                        catch (Exception)
                        {
                        }

                        if (vsObj != null)
                        {
                            foreach (VSLangProj.Reference reference in vsObj.References)
                            {
                                if (!dictVSRefs.ContainsKey(reference.Name))
                                {
                                    dictVSRefs.Add(reference.Name, reference);
                                }
                            }
                        }
                    }
                }

                // The dialog is disposed at the end of the block, after showEADialog has returned,
                // because the request itself runs asynchronously.
                using (var dlg = new ProjectLink())
                {
                    dlg.Text = LanguageMap.IMPORT_REFERENCE;
                    var listRefs = dlg.ChooseRef(String.Format(LanguageMap.SELECT_REFERENCE_TO_IMPORT_UNDER, nodePkg.Text), dictVSRefs, false);
                    if (listRefs.Count > 0)
                    {
                        // Only the first chosen reference is imported, using its path and the
                        // selected package id.
                        var strCmd = $"Form={{Dlg=IMPBIN;hwnd=;path={dictVSRefs[listRefs[0]].Path};id={NodeID};}}";

                        // Call EA to show dialog and make callback
                        showEADialog(strCmd);
                    }
                }

            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        /// <summary>
        /// Both report handlers name the package with pkg= rather than id=.
        /// </summary>
        private void generateReportToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                var node = (EATreeNode)treeView1.SelectedNode;
                if (node != null)
                {
                    var strCmd = $"Form={{Dlg=RTF;hwnd=;pkg={node.EANodeID};}}";

                    // Call EA to show dialog and make callback
                    showEADialog(strCmd);
                }
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        /// <summary>
        /// Opens EA's properties dialog for the selected node. Attributes and operations pass their
        /// class id as pid. A node type not listed here leaves the dialog part empty and id at 0.
        /// </summary>
        private void toolStripMenuUMLProperties_Click(object sender, EventArgs e)
        {
            // dialog options are:
            //	DGM
            //	PKG
            //	ELM
            //	ATT
            //	OP
            // 
            try
            {
                var node = (EATreeNode)treeView1.SelectedNode;
                if (node != null)
                {
                    long id = 0;
                    string strDialog = "";
                    long idparent = 0;
                    switch (node.EANodeType)
                    {
                        case EATreeNode.EnumNodeType.ntAtNode:
                            strDialog = "Dlg=ATT;";
                            id = node.EANodeID;
                            // The attribute's parent is sent as pid. A parentless attribute makes
                            // this line throw, and the catch logs it.
                            idparent = ((EATreeNode)node.Parent).EANodeID;
                            break;
                        case EATreeNode.EnumNodeType.ntOpNode:
                            strDialog = "Dlg=OP;";
                            id = node.EANodeID;
                            idparent = ((EATreeNode)node.Parent).EANodeID;
                            break;
                        // A class has no parent id, so pid stays 0.
                        case EATreeNode.EnumNodeType.ntClassNode:
                            strDialog = "Dlg=ELM;";
                            id = node.EANodeID;
                            break;
                        // For a diagram, id is the diagram's own id and pid stays 0.
                        case EATreeNode.EnumNodeType.ntDiagramNode:
                            strDialog = "Dlg=DGM;";
                            id = node.EANodeID;
                            // find root node
                            while (node != null && (node.EANodeType != EATreeNode.EnumNodeType.ntPackageNode && node.EANodeType != EATreeNode.EnumNodeType.ntRootNode && node.EANodeType != EATreeNode.EnumNodeType.ntViewNode))
                            {
                                node = (EATreeNode)node.Parent;
                            }
                            // select this node too
                            if (node != null)
                            {
                                // The diagram's enclosing package, view or root becomes the
                                // selection, but id still holds the diagram's id.
                                treeView1.SelectedNode = node;
                            }
                            break;
                        case EATreeNode.EnumNodeType.ntRootNode:
                        case EATreeNode.EnumNodeType.ntViewNode:
                        case EATreeNode.EnumNodeType.ntPackageNode:
                            // Root, view and package share the PKG dialog, each sending its own
                            // id.
                            strDialog = "Dlg=PKG;";
                            id = node.EANodeID;
                            break;
                    }
                    // Call EA to show dialog and make callback
                    var strCmd = "Form={" + $"{strDialog}" + $"hwnd=;id={id};pid={idparent};}}";

                    // For an attribute with id 42 under class 7, the command is
                    // "Form={Dlg=ATT;hwnd=;id=42;pid=7;}".
                    showEADialog(strCmd);
                }
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        /// <summary>
        /// Shown for packages, views and classes. The MDA request carries only the node id.
        /// </summary>
        private void applyTransformToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                var node = (EATreeNode)treeView1.SelectedNode;
                if (node != null)
                {
                    // Call EA to show dialog and make callback
                    var strCmd = $"Form={{Dlg=MDA;hwnd=;id={node.EANodeID};}}";

                    showEADialog(strCmd);
                }
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        /// <summary>
        /// Handler for Generate Code.
        /// </summary>
        private void mnuSynchCodeWithEA(object sender, EventArgs e)
        {
            try
            {
                var node = (EATreeNode)treeView1.SelectedNode;
                // Classes generate code through the tree view directly. Every other node type
                // opens EA's GEN dialog.
                if (node != null && node.EANodeType == EATreeNode.EnumNodeType.ntClassNode)
                {
                    treeView1.GenEACode((EATreeNode)treeView1.SelectedNode);
                }
                else if (node != null)
                {
                    // Call EA to show dialog and make callback
                    var strCmd = $"Form={{Dlg=GEN;hwnd=;id={node.EANodeID};}}";

                    // The other nodes reaching here are packages and views, the only other types
                    // for which Generate Code is shown.
                    showEADialog(strCmd);
                }
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        /// <summary>
        /// Sends a dialog request to EA over the package's base URL without blocking the UI thread.
        /// Every command string leaves an empty "hwnd=;" slot, and this method fills it with the
        /// main window handle so EA can parent its dialog. For example, a handle of 0x1A2B turns
        /// "Form={Dlg=RTF;hwnd=;pkg=5;}" into "Form={Dlg=RTF;hwnd=6699;pkg=5;}", because IntPtr
        /// prints in decimal.
        /// </summary>
        public static void showEADialog(string command)
        {
            try
            {
                // While this flag is set, timerUpdateTree_Tick skips its polling. It is cleared at
                // the end of OnDataDownloadComplete, so a model refresh does not run while EA is
                // still working on this request.
                m_bEaProcessing = true;
                //--- Get the MainWindow Hwnd 
                var hwnd = ((_DTE)theDTE.Application).MainWindow.HWnd;
                // Replace changes every occurrence of "hwnd=;". A command without that exact empty
                // slot keeps whatever hwnd value it already had.
                command = command.Replace("hwnd=;", "hwnd=" + hwnd + ";");
                //--- make the call to the browser asynchronously
                var client = new WebClient();
                // The base URL and the command have to form an absolute URI. Otherwise Uri throws
                // UriFormatException and the catch logs a warning.
                var uri = new Uri(thePackage.GetBaseURL() + command);
                // DownloadDataAsync returns at once. The reply is handled in
                // OnDataDownloadComplete on the completion callback.
                client.DownloadDataAsync(uri);
                client.DownloadDataCompleted += OnDataDownloadComplete;
            }
            catch (Exception t)
            {
                // Failures while building or starting the request are logged as warnings, and no
                // request is sent.
                t.Warning();
            }
        }

        /// <summary>
        /// Same transport as showEADialog, but no hwnd is substituted and m_bEaProcessing is not
        /// set first. The shared completion handler still clears that flag when this request
        /// finishes.
        /// </summary>
        public static void sendEACommand(string command)
        {
            try
            {
                // A new WebClient serves each request, so overlapping requests each report to the
                // shared handler on their own.
                var client = new WebClient();
                var uri = new Uri(thePackage.GetBaseURL() + command);
                client.DownloadDataAsync(uri);
                client.Encoding = Encoding.UTF8;
                client.DownloadDataCompleted += OnDataDownloadComplete;
            }
            catch (Exception t)
            {
                t.Warning();
            }
        }

        /// <summary>
        /// Dispatches on the prefix of EA's reply. The prefixes are "EACallback=", "RefreshForum",
        /// "__ERROR=" and "REFRESHPARENT"/"REFRESHPARENTANDRELOAD". Any other text is read as model
        /// XML, but only when AutoSync is off.
        /// </summary>
        static void OnDataDownloadComplete(object sender, DownloadDataCompletedEventArgs e)
        {
            try
            {
                // e.Result throws when the request failed or was cancelled. The catch below logs
                // that as a warning.
                var strResults = Encoding.UTF8.GetString(e.Result);
                // An empty reply runs no branch and only clears the busy flag after the try.
                if (!String.IsNullOrEmpty(strResults))
                {
                    // The prefixes are tested in order, and every test is case-sensitive.
                    if (strResults.StartsWith("EACallback="))
                    {
                        // The whole reply, prefix included, goes to the diagram view's control.
                        theDiagramView.m_Control.SetInnerFrame(strResults);
                    }
                    else if (strResults.StartsWith("RefreshForum"))
                    {
                        // The forum tree is refreshed through the same DealWithClick entry that
                        // the toolbar buttons use.
                        thePackage.DealWithClick("ForumTree");
                    }
                    else if (strResults.StartsWith("__ERROR="))
                    {
                        // Shows only the text after the "__ERROR=" prefix. For "__ERROR=Not
                        // found", the box shows "Not found".
                        MessageBox.Show(strResults.Substring("__ERROR=".Length), @"Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    else if (strResults.StartsWith("REFRESHPARENT"))
                    {
                        var bReload = false;

                        // "REFRESHPARENT" is also a prefix of "REFRESHPARENTANDRELOAD", so the
                        // longer form is recognised inside this branch. If it were tested as a
                        // separate else-if after the shorter one, it would never be reached.
                        if (strResults.StartsWith("REFRESHPARENTANDRELOAD"))
                        {
                            bReload = true;
                        }

                        // refresh parent of current node...
                        var node = theTreeView.SelectedNode;
                        if (node != null && node.Parent != null)
                        {
                            // The parent is the selected node while the tree XML is fetched. The
                            // original node is selected again before LoadModelTree runs. With no
                            // selection, or at the root, nothing is refreshed.
                            theTreeView.SelectedNode = node.Parent;
                            // Cleared so the null test below can tell a failed fetch from stale
                            // XML.
                            thePackage.m_XmlTreeView = null;
                            // The argument is true only for "REFRESHPARENTANDRELOAD", matching the
                            // reload flag that mnuReloadUMLModelClick passes.
                            thePackage.GetXMLForModelTree(bReload);
                            // reselect....
                            theTreeView.SelectedNode = node;
                            if (thePackage.m_XmlTreeView != null)
                            {
                                theTreeView.LoadModelTree(thePackage.m_XmlTreeView);
                            }

                        }

                    }
                    else
                    {
                        // if we have a command running with "autosync"=false we must force update
                        if (!theInstance.dlgOpts.AutoSync)
                        {
                            // Only a reply holding ROOT/ModelItem refreshes the selected node and
                            // the HTML window. Other XML is ignored.
                            var xmldoc = new XmlDocument();
                            // LoadXml throws XmlException on text that is not XML. The catch logs
                            // a warning and the flag is still cleared.
                            xmldoc.LoadXml(strResults);
                            // The path is relative to the document node, so the root element has
                            // to be named ROOT and have a ModelItem child.
                            var xmlItem = (XmlElement)xmldoc.SelectSingleNode("ROOT/ModelItem");
                            if (xmlItem != null)
                            {
                                // The refreshed node is the current selection, not a node named in
                                // the reply.
                                theTreeView.RefreshNodeFromXML(xmldoc, (EATreeNode)theTreeView.SelectedNode);
                                if (theTreeView != null)
                                {
                                    theLoader.RefreshHTMLWindow();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception t)
            {
                t.Warning();
            }
            // This sits after the try/catch so the busy flag is cleared even when the reply could
            // not be read or processed. If it stayed set, the update timer would stop polling.
            m_bEaProcessing = false;
        }

        // import WS
        private void importWSDLToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Every web service and XMI handler follows one pattern. It builds a Form request
                // naming its dialog and the selected node's id, then sends it through
                // showEADialog.
                var node = (EATreeNode)treeView1.SelectedNode;
                if (node != null)
                {
                    // Call EA to show dialog and make callback
                    var strCmd = $"Form={{Dlg=IMPWSDL;hwnd=;id={node.EANodeID};}}";

                    showEADialog(strCmd);
                }
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        private void importXSDToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                var node = (EATreeNode)treeView1.SelectedNode;
                if (node != null)
                {
                    // Call EA to show dialog and make callback
                    var strCmd = $"Form={{Dlg=IMPXSD;hwnd=;id={node.EANodeID};}}";

                    showEADialog(strCmd);
                }
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        private void generateXSDToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                var node = (EATreeNode)treeView1.SelectedNode;
                if (node != null)
                {
                    // Call EA to show dialog and make callback
                    var strCmd = $"Form={{Dlg=GENXSD;hwnd=;id={node.EANodeID};}}";

                    showEADialog(strCmd);
                }
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        private void generateWSDLToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                var node = (EATreeNode)treeView1.SelectedNode;
                if (node != null)
                {
                    // Kept as text because the parent's id may replace it below.
                    var strID = node.EANodeID.ToString();
                    // A class is replaced by its parent package, both in the command id and in the
                    // tree selection.
                    if (node.EANodeType == EATreeNode.EnumNodeType.ntClassNode)
                    {
                        // A class with no parent keeps its own id, and the selection is left
                        // unchanged.
                        var p = (EATreeNode)node.Parent;
                        if (p != null)
                        {
                            strID = p.EANodeID.ToString();
                            treeView1.SelectedNode = p;
                        }
                    }

                    // Call EA to show dialog and make callback
                    var strCmd = $"Form={{Dlg=GENWSDL;hwnd=;id={strID};}}";

                    showEADialog(strCmd);
                }
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        // import XMI
        private void importXMIToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                var node = (EATreeNode)treeView1.SelectedNode;
                if (node != null)
                {
                    // Call EA to show dialog and make callback
                    var strCmd = $"Form={{Dlg=IMPXMI;hwnd=;id={node.EANodeID};}}";

                    showEADialog(strCmd);
                }
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        private void exportXMIToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                var node = (EATreeNode)treeView1.SelectedNode;
                if (node != null)
                {
                    var strCmd = $"Form={{Dlg=EXPXMI;hwnd=;id={node.EANodeID};}}";

                    showEADialog(strCmd);
                }
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        private void importBinaryModuleToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                var node = (EATreeNode)treeView1.SelectedNode;
                if (node != null)
                {
                    // This IMPBIN request carries only an id, while
                    // importVisualStudioReferences_Click sends the same dialog with a path as
                    // well.
                    var strCmd = $"Form={{Dlg=IMPBIN;hwnd=;id={node.EANodeID};}}";

                    showEADialog(strCmd);
                }
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        private void generatePackageSourceToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                var node = (EATreeNode)treeView1.SelectedNode;
                if (node != null)
                {
                    // Shown only for linked packages and views.
                    var strCmd = $"Form={{Dlg=GENSRC;hwnd=;id={node.EANodeID};}}";

                    showEADialog(strCmd);
                }
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        private void importSourceDirectoryToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                var node = (EATreeNode)treeView1.SelectedNode;
                if (node != null)
                {
                    // Import source directory needs a package or view but no project link.
                    var strCmd = $"Form={{Dlg=IMPSRC;hwnd=;id={node.EANodeID};}}";

                    showEADialog(strCmd);
                }
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        private void importDDLfromToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                var node = (EATreeNode)treeView1.SelectedNode;
                if (node != null)
                {
                    var strCmd = $"Form={{Dlg=IMPDDL;hwnd=;id={node.EANodeID};}}";

                    showEADialog(strCmd);
                }
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        private void generateDDLToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                var node = (EATreeNode)treeView1.SelectedNode;
                if (node != null)
                {
                    var strCmd = $"Form={{Dlg=GENDDL;hwnd=;id={node.EANodeID};}}";

                    showEADialog(strCmd);
                }
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        private void addNewUMLElementToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                var node = (EATreeNode)treeView1.SelectedNode;
                if (node != null)
                {
                    // IsElement is 1 for a class and 0 for a package, view or root.
                    var strCmd = $"Form={{Dlg=NEWELM;hwnd=;id={node.EANodeID};IsElement={(node.EANodeType == EATreeNode.EnumNodeType.ntClassNode ? "1" : "0")}}}";

                    showEADialog(strCmd);
                }
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        private void addNewPackageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                var node = (EATreeNode)treeView1.SelectedNode;
                if (node != null)
                {
                    // Shown for packages, views and the root. tsbNewPackage_Click sends the same
                    // request after climbing to one of those.
                    var strCmd = $"Form={{Dlg=NEWPKG;hwnd=;id={node.EANodeID};}}";

                    showEADialog(strCmd);
                }
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        private void newDiagramToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                var node = (EATreeNode)treeView1.SelectedNode;
                if (node != null)
                {
                    // For class 8 the command becomes Form={Dlg=NEWDGM;element=true;hwnd=;id=8;}.
                    // For a package the element pair is absent.
                    var strCmd = "Form={Dlg=NEWDGM;";
                    // element=true is added only for a class, so the diagram request then refers
                    // to an element rather than a package.
                    if (node.EANodeType == EATreeNode.EnumNodeType.ntClassNode)
                    {
                        strCmd += "element=true;";
                    }
                    // The empty hwnd slot still follows the optional element pair, so showEADialog
                    // finds it either way.
                    strCmd += $"hwnd=;id={node.EANodeID};}}";

                    showEADialog(strCmd);
                }
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        private void manageBaselinesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                var node = (EATreeNode)treeView1.SelectedNode;
                if (node != null)
                {
                    // Diff is a diagram view data so make sure it's open!
                    VSToolWindow.IVsWindowFrame diagramFrame = null;
                    // FindToolWindow with create false returns null when the diagram view has
                    // never been created. The DIFF request is then sent without showing that view.
                    var wp =
                        thePackage.FindToolWindow(typeof(EADiagramView),
                            0, false);
                    if (wp != null && wp.Frame != null)
                    {
                        diagramFrame = (VSToolWindow.IVsWindowFrame)wp.Frame;
                    }
                    if (diagramFrame != null)
                    {
                        diagramFrame.Show();
                    }

                    var strCmd = $"Form={{Dlg=DIFF;hwnd=;id={node.EANodeID};}}";

                    showEADialog(strCmd);
                }
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        /// <summary>
        /// Edit UML Diagram, shown for diagram nodes, opens the selection in EA through the same
        /// ViewInEA call as Open and Edit in EA.
        /// </summary>
        private void editUMLDiagramToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                treeView1.ViewInEA();
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        private void OnVSProjectBuild(object sender, EventArgs e)
        {
            try
            {
                var node = (EATreeNode)treeView1.SelectedNode;
                if (node == null)
                {
                    return;
                }

                ((_DTE)theDTE).Windows.Item(Constants.vsWindowKindOutput).Activate();
                // Builds only the project linked to the selected node, in its active
                // configuration. A node with no linked project does nothing.
                var proj = node.GetConnectedVSProject();
                if (proj != null)
                {
                    // ActiveConfiguration.ConfigurationName is the name of the project's active
                    // configuration, such as Debug. BuildProject builds that configuration of the
                    // project named by UniqueName.
                    var prj = proj.m_Project;
                    // The last argument is false, so BuildProject returns without waiting for the
                    // build to finish.
                    if (prj != null)
                        theDTE.Solution.SolutionBuild.BuildProject(prj.ConfigurationManager.ActiveConfiguration.ConfigurationName, prj.UniqueName, false);
                }
            }
            catch (Exception t)
            {
                t.Warning();
            }
        }

        private void OnVSSolutionDebug(object sender, EventArgs e)
        {
            try
            {
                if (!thePackage.IsDebugging())
                {
                    // Go(false) starts the debugger and returns without waiting for a break or the
                    // end of the session.
                    theDTE.Debugger.Go(false);
                }
                else
                {
                    MessageBox.Show(@"Debugger already running.");
                }
            }
            catch (Exception t)
            {
                t.Warning();
            }
        }

        private void OnVSSolutionRun(object sender, EventArgs e)
        {
            try
            {
                // While a debug session runs, Run continues it with Go rather than starting
                // another run.
                if (thePackage.IsDebugging())
                {
                    theDTE.Debugger.Go(false);
                }
                else
                {
                    // SolutionBuild.Run starts the solution's startup projects.
                    theDTE.Solution.SolutionBuild.Run();
                }
            }
            catch (Exception t)
            {
                t.Warning();
            }
        }

        private void mnuAbout_Click(object sender, EventArgs e)
        {
            try
            {
                var about = new AboutBox();
                // Only a Yes result from the about box leads to the repository call. Any other way
                // of closing it ends the handler.
                if (about.ShowDialog() == DialogResult.Yes)
                {
                    int l;
                    // The main window handle is handed to the repository call as a 32-bit int.
                    int hWnd = VSIntegrate.theDTE.Application.MainWindow.HWnd.ToInt32();
                    ((EA.IDualRepository)VSIntegrate.theEARepository).__TempDebug(hWnd, new DateTime(), out l);
                }
            }
            catch (Exception Ex)
            {
                Ex.Error();
            }
        }

        /// <summary>
        /// Imports a Visual Studio diagram into the selected package. The choices are the first .ad
        /// file under Solution Items and every .cd file directly in the linked project. An .ad file
        /// goes through ApplicationDiagramImport, while a .cd file is rebuilt from its Class and
        /// Struct shapes.
        /// </summary>
        private void mnuImportDiagram_Click(object sender, EventArgs e)
        {
            try
            {
                // Keys are display names without extension and values are full file paths, taken
                // from FileNames[1].
                var dictDiagrams = new Dictionary<string, string>();
                // The link is looked up from theTreeView's selection, while later steps read
                // treeView1. The constructor makes them the same tree for the last control built.
                var vsProj = treeView1.GetVSProject((EATreeNode)theTreeView.SelectedNode);
                if (vsProj == null)
                {
                    MessageBox.Show(LanguageMap.NO_VS_LINKED_PACKAGE);
                    return;
                }
                // A null result skips the .ad search, so only the project's .cd files are offered.
                var colDiagrams = theSolution.GetSolutionItems();
                if (colDiagrams != null)
                {
                    foreach (ProjectItem item in colDiagrams.ProjectItems)
                    {
                        if (item.Name.EndsWith(".ad", StringComparison.OrdinalIgnoreCase))
                        {
                            // The dictionary key is the item name without its three-character
                            // extension, such as "Model.ad" becoming "Model". EnvDTE's FileNames
                            // collection is indexed from 1. Two diagrams whose names differ only
                            // in extension make Add throw, and the import stops with an error.
                            dictDiagrams.Add(item.Name.Substring(0, item.Name.Length - 3), item.FileNames[1]);
                            // Only the first .ad file found is offered.
                            break;
                        }
                    }
                }
                if (vsProj.m_Project != null)
                {
                    foreach (ProjectItem item in vsProj.m_Project.ProjectItems)
                    {
                        // Only the project's top-level items are scanned, so a .cd file inside a
                        // folder is not offered.
                        if (item.Name.EndsWith(".cd", StringComparison.InvariantCultureIgnoreCase))
                        {
                            dictDiagrams.Add(item.Name.Substring(0, item.Name.Length - 3), item.FileNames[1]);
                        }
                    }
                }
                var chooser = new ProjectLink();
                // The last argument is false, as in LinkToVSProject, and only the first returned
                // path is used.
                var fileNames = chooser.ChooseDiagram(LanguageMap.CHOOSE_DIAGRAM, LanguageMap.SELECT_A_VS_DIAGRAM_TO_IMPORT, dictDiagrams, false);
                // An empty choice ends the import before anything is created in EA.
                if (fileNames.Count == 0)
                {
                    return;
                }
                var fileName = fileNames[0];
                // Stops when the selected node has no project node above it.
                var pkg = ((EATreeNode)theTreeView.SelectedNode).GetProjectNode();
                if (pkg == null)
                {
                    return;
                }
                var node = (EATreeNode)treeView1.SelectedNode;
                if (node == null)
                {
                    return;
                }
                // The selected node's id is treated as a package id. A null result from
                // GetPackageByID ends the import.
                var pkgToImport = theEARepository.GetPackageByID(node.EANodeID);
                if (pkgToImport == null)
                {
                    return;
                }
                Diagram diagram;
                if (fileName.EndsWith(".ad", StringComparison.OrdinalIgnoreCase))
                {
                    // An .ad file is loaded into VSModel, and CopyToEA creates the EA diagram
                    // inside the package and returns it.
                    var model = new ApplicationDiagramImport.VSModel();
                    model.Load(fileName);
                    diagram = model.CopyToEA(theEARepository, pkgToImport);
                }
                else
                {
                    // The title keeps the extension, so Shapes.cd gives a diagram named Shapes.cd.
                    var title = Path.GetFileName(fileName);
                    // The diagram is created with type Logical in the package's Diagrams
                    // collection.
                    diagram = (Diagram)pkgToImport.Diagrams.AddNew(title, "Logical");
                    // Update commits the new diagram before any objects are added, so DiagramID
                    // and DiagramGUID are set for the layout call and the tree search below.
                    diagram.ShowDetails = 0;
                    diagram.Update();
                    var document = new XmlDocument();
                    document.Load(fileName);
                    // A file whose root is not ClassDiagram leaves doc null, and the loop below
                    // then throws. The catch logs it, and no tree reload follows.
                    var doc = document.SelectSingleNode("/ClassDiagram");
                    foreach (XmlElement se in doc.ChildNodes)
                    {
                        // Only Class and Struct shapes become diagram objects. Other shape types
                        // are skipped.
                        switch (se.Name)
                        {
                            case "Class":
                            case "Struct":
                                var elementName = se.GetAttribute("Name");
                                // Elements are matched to the model by name through the tree.
                                // Shapes with no node of that name are left off the diagram.
                                var nodeElement = theTreeView.FindNodeByName(elementName);
                                if (nodeElement != null)
                                {
                                    // calculate a position
                                    var position = (XmlElement)se.SelectSingleNode("Position");
                                    // Class diagram positions are invariant numbers, scaled by 50
                                    // into diagram units. For example, X=2.5, Y=1.0 and Width=1.5
                                    // give left 125, right 200, top -50 and bottom -90.
                                    var x = Convert.ToDouble(position.GetAttribute("X"), CultureInfo.InvariantCulture);
                                    var y = Convert.ToDouble(position.GetAttribute("Y"), CultureInfo.InvariantCulture);
                                    var width = Convert.ToDouble(position.GetAttribute("Width"), CultureInfo.InvariantCulture);
                                    // The object's bounds and element id are all set before Update
                                    // saves it.
                                    var newobj = (DiagramObject)diagram.DiagramObjects.AddNew("", "");
                                    newobj.left = (int)(x * 50);
                                    newobj.right = newobj.left + (int)(width * 50);
                                    // The y value is negated and bottom is top minus 40, so the
                                    // diagram's y axis runs negative downward. Every imported
                                    // shape is 40 units high, whatever its height in the source.
                                    newobj.top = -(int)(y * 50);
                                    newobj.bottom = newobj.top - 40;
                                    newobj.ElementID = nodeElement.EANodeID;
                                    newobj.Update();
                                }
                                break;
                        }
                    }
                    // The automatic layout runs only for .cd imports, after every shape has been
                    // added. An .ad import keeps what CopyToEA produced.
                    theEARepository.GetProjectInterface().LayoutDiagramEx(
              diagram.DiagramGUID,
              /* TreeLayoutType.tlOrganizationalChart */  4,
              0,
              20,
              20,
              false);
                }
                // After the branch is reloaded, the new diagram is searched for among the direct
                // children of the selected node by node type and DiagramID.
                treeView1.LoadModelBranch(null);
                {
                    // FirstNode is null when the selection has no children after the reload, which
                    // ends the search at once.
                    var diagramNode = (EATreeNode)treeView1.SelectedNode.FirstNode;
                    while (diagramNode != null && (diagramNode.EANodeType != EATreeNode.EnumNodeType.ntDiagramNode || diagramNode.EANodeID != diagram.DiagramID))
                    {
                        diagramNode = (EATreeNode)diagramNode.NextNode;
                    }
                    if (diagramNode != null)
                    {
                        treeView1.SelectedNode = diagramNode;
                        // The 300 ms set here replaces the 500 ms interval set in the designer.
                        // The tick shows the UML view once the tree has settled and then switches
                        // itself off.
                        timerRefreshView.Interval = 300;
                        timerRefreshView.Enabled = true;
                    }
                }
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        private void timerRefreshView_Tick(object sender, EventArgs e)
        {
            try
            {
                treeView1.ShowUMLView();
                // Disabling comes after ShowUMLView, so a throw there leaves the timer running and
                // the view is retried on the next tick.
                timerRefreshView.Enabled = false;
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        private void mnuEnterLicenceKey_Click(object sender, EventArgs e)
        {
            try
            {
                // The licence request carries no id, only the hwnd slot.
                var strCmd = "Form={Dlg=LICENCE;hwnd=;}";
                // The licence dialog is requested only once the tree view exists.
                if (theTreeView != null)
                {
                    showEADialog(strCmd);
                }
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        /// <summary>
        /// With no selection, TopNode, the first visible node, is used and selected before the
        /// wizard is requested.
        /// </summary>
        public void ShowModelWizard()
        {

            var node = (EATreeNode)treeView1.SelectedNode;
            if (node == null)
            {
                // TopNode is null on an empty tree, and then nothing is sent.
                node = (EATreeNode)treeView1.TopNode;
                treeView1.SelectedNode = node;
            }

            if (node != null)
            {
                // Call EA to show dialog and make callback
                var strCmd = $"Form={{Dlg=MODELWIZARD;hwnd=;patterntype=modelviews;id={node.EANodeID};}}";
                // For root node 1 the command is
                // Form={Dlg=MODELWIZARD;hwnd=;patterntype=modelviews;id=1;}.
                showEADialog(strCmd);

            }
        }

        /// <summary>
        /// The submenu is prepared in DropDownOpening. Clicking the parent item itself does nothing
        /// here.
        /// </summary>
        private void versionControlToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Enables the version control items from EA's package status and the user's permissions,
        /// all read through CustomCommand each time the submenu opens. Results count as true only
        /// when the reply is exactly "TRUE".
        /// </summary>
        private void versionControlToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            try
            {
                // With no selection the first visible node is selected, as in ShowModelWizard.
                var node = (EATreeNode)treeView1.SelectedNode;
                if (node == null)
                {
                    node = (EATreeNode)treeView1.TopNode;
                    treeView1.SelectedNode = node;
                }

                if (node != null)
                {
                    // For package id 5, the argument string is "{PkgID=5;}".
                    var strArgs = "{PkgID=" + node.EANodeID + ";}";
                    // The status is compared below with fixed strings: csIGotIt, csOfflineIGotIt,
                    // csCheckedIn, csOfflineIAintGotIt, csHesGotIt, csUncontrolled and
                    // csXMIControlled. Any other value enables only the items that do not need a
                    // particular status.
                    var strStatus = theEARepository.CustomCommand("VCManager", "GetPackageVCStatus", strArgs);
                    var bPrivate = theEARepository.CustomCommand("VCManager", "IsPrivateModel", strArgs) == "TRUE";
                    var bUsesVC = theEARepository.CustomCommand("VCManager", "ModelUsesVC", strArgs) == "TRUE";
                    var bOffline = theEARepository.CustomCommand("VCManager", "IsVCOffline", strArgs) == "TRUE";
                    // The four permission checks each make their own CustomCommand call, so each
                    // opening of the submenu makes eight calls in all.
                    var bCfgPerm = theEARepository.CustomCommand("SecManager", "HasPermission", "{PermID=29;}") == "TRUE";
                    var bCiPerm = theEARepository.CustomCommand("SecManager", "HasPermission", "{PermID=28;}") == "TRUE";
                    var bLoadPerm = theEARepository.CustomCommand("SecManager", "HasPermission", "{PermID=12;}") == "TRUE";
                    var bSavePerm = theEARepository.CustomCommand("SecManager", "HasPermission", "{PermID=11;}") == "TRUE";

                    configurePackageToolStripMenuItem.Enabled = bCfgPerm;
                    checkInBranchToolStripMenuItem.Enabled = bCfgPerm && bUsesVC && !bOffline;
                    // For status csIGotIt with configure permission while online, Check In, Undo
                    // Check Out and Put Latest are enabled and Check Out is not.
                    checkInToolStripMenuItem.Enabled = bCfgPerm && !bOffline && (strStatus == "csIGotIt" || strStatus == "csOfflineIGotIt");
                    checkOutToolStripMenuItem.Enabled = bCfgPerm && (strStatus == "csCheckedIn" || strStatus == "csOfflineIAintGotIt");
                    undoCheckOutToolStripMenuItem.Enabled = bCfgPerm && !bOffline && strStatus == "csIGotIt";
                    // Get Latest and Get All Latest need a private model instead of configure
                    // permission.
                    getLatestToolStripMenuItem.Enabled = bPrivate && !bOffline && (strStatus == "csCheckedIn" || strStatus == "csHesGotIt");
                    getAllLatestToolStripMenuItem.Enabled = bPrivate && !bOffline && bUsesVC;
                    putLatestToolStripMenuItem.Enabled = bCfgPerm && !bOffline && strStatus == "csIGotIt";
                    filePropertiesToolStripMenuItem.Enabled = bCfgPerm && !bOffline && strStatus != "csUncontrolled" && strStatus != "csXMIControlled";
                    fileHistoryToolStripMenuItem.Enabled = bCfgPerm && !bOffline && strStatus != "csUncontrolled" && strStatus != "csXMIControlled";
                    // Get Package is disabled for csCheckedIn, csHesGotIt and csOfflineIAintGotIt,
                    // and enabled for every other status when the user has permission and is
                    // online.
                    getPackageToolStripMenuItem.Enabled = bCfgPerm && !bOffline && strStatus != "csCheckedIn" && strStatus != "csHesGotIt" && strStatus != "csOfflineIAintGotIt";
                    versionControlOptionsToolStripMenuItem.Enabled = bCiPerm;
                    workOfflineToolStripMenuItem.Enabled = bCiPerm;
                    // The Work Offline check mark follows IsVCOffline each time the submenu opens.
                    workOfflineToolStripMenuItem.Checked = bOffline;

                    // An XMI-controlled package hides the usual check-in and check-out items and
                    // shows only the load and save package items.
                    checkInToolStripMenuItem.Visible = strStatus != "csXMIControlled";
                    checkOutToolStripMenuItem.Visible = strStatus != "csXMIControlled";
                    undoCheckOutToolStripMenuItem.Visible = strStatus != "csXMIControlled";
                    getLatestToolStripMenuItem.Visible = strStatus != "csXMIControlled";
                    getAllLatestToolStripMenuItem.Visible = strStatus != "csXMIControlled";
                    putLatestToolStripMenuItem.Visible = strStatus != "csXMIControlled";
                    filePropertiesToolStripMenuItem.Visible = strStatus != "csXMIControlled";
                    fileHistoryToolStripMenuItem.Visible = strStatus != "csXMIControlled";

                    toolStripSeparator14.Visible = strStatus != "csXMIControlled";
                    miLoadControlPackageTool.Visible = strStatus == "csXMIControlled";
                    miSaveControlPackageTool.Visible = strStatus == "csXMIControlled";
                    miLoadControlPackageTool.Enabled = strStatus == "csXMIControlled" && bLoadPerm;
                    miSaveControlPackageTool.Enabled = strStatus == "csXMIControlled" && bSavePerm;
                }
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        private void configurePackageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                var node = (EATreeNode)treeView1.SelectedNode;
                if (node != null)
                {
                    // For package 5 this sends
                    // Form={Dlg=SCC_COMMAND;SCC=SccConfigurePackage;hwnd=;id=5;}. Every version
                    // control request differs only in its SCC value.
                    var strCmd = $"Form={{Dlg=SCC_COMMAND;SCC=SccConfigurePackage;hwnd=;id={node.EANodeID};}}";

                    showEADialog(strCmd);
                }
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        private void checkInToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                var node = (EATreeNode)treeView1.SelectedNode;
                if (node != null)
                {
                    var strCmd = $"Form={{Dlg=SCC_COMMAND;SCC=SccCheckin;hwnd=;id={node.EANodeID};}}";

                    showEADialog(strCmd);
                }
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        private void checkOutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Answering No to the modified-diagram prompt aborts the whole command. Otherwise
                // the editor's DiagramID is set to 0 before the request is sent.
                if (EAEditDiagramView.m_thisObj != null && EAEditDiagramView.m_thisObj.m_Control != null)
                {
                    if (EAEditDiagramView.m_thisObj.m_Control.axDiagramView1.IsModified)
                    {
                        var dlgRes = MessageBox.Show(LanguageMap.DIAGRAM_MODIFIED, LanguageMap.SAVE_MODIFIED, MessageBoxButtons.YesNo);
                        if (dlgRes == DialogResult.No)
                        {
                            return;
                        }
                    }
                    EAEditDiagramView.m_thisObj.m_Control.axDiagramView1.DiagramID = 0;
                }

                var node = (EATreeNode)treeView1.SelectedNode;
                if (node != null)
                {
                    var strCmd = $"Form={{Dlg=SCC_COMMAND;SCC=SccCheckout;hwnd=;id={node.EANodeID};}}";

                    showEADialog(strCmd);
                }
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        private void undoCheckOutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Same modified-diagram prompt and DiagramID reset as in
                // checkOutToolStripMenuItem_Click.
                if (EAEditDiagramView.m_thisObj != null && EAEditDiagramView.m_thisObj.m_Control != null)
                {
                    if (EAEditDiagramView.m_thisObj.m_Control.axDiagramView1.IsModified)
                    {
                        var dlgRes = MessageBox.Show(LanguageMap.DIAGRAM_MODIFIED, LanguageMap.SAVE_MODIFIED, MessageBoxButtons.YesNo);
                        if (dlgRes == DialogResult.No)
                        {
                            return;
                        }
                    }
                    EAEditDiagramView.m_thisObj.m_Control.axDiagramView1.DiagramID = 0;
                }

                var node = (EATreeNode)treeView1.SelectedNode;
                if (node != null)
                {
                    var strCmd = $"Form={{Dlg=SCC_COMMAND;SCC=SccUndoCheckout;hwnd=;id={node.EANodeID};}}";

                    showEADialog(strCmd);
                }
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        private void getLatestToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                var node = (EATreeNode)treeView1.SelectedNode;
                if (node != null)
                {
                    var strCmd = $"Form={{Dlg=SCC_COMMAND;SCC=SccGetLatest;hwnd=;id={node.EANodeID};}}";

                    showEADialog(strCmd);
                }
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        private void getAllLatestToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                var node = (EATreeNode)treeView1.SelectedNode;
                if (node != null)
                {
                    // The item is enabled only for a private, online model under version control,
                    // as set in the DropDownOpening handler.
                    var strCmd = $"Form={{Dlg=SCC_COMMAND;SCC=SccGetAllLatest;hwnd=;id={node.EANodeID};}}";

                    showEADialog(strCmd);
                }
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        private void putLatestToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                var node = (EATreeNode)treeView1.SelectedNode;
                if (node != null)
                {
                    var strCmd = $"Form={{Dlg=SCC_COMMAND;SCC=SccPutLatest;hwnd=;id={node.EANodeID};}}";

                    showEADialog(strCmd);
                }
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        private void filePropertiesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                var node = (EATreeNode)treeView1.SelectedNode;
                if (node != null)
                {
                    var strCmd = $"Form={{Dlg=SCC_COMMAND;SCC=SccProperties;hwnd=;id={node.EANodeID};}}";

                    showEADialog(strCmd);
                }
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        private void fileHistoryToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                var node = (EATreeNode)treeView1.SelectedNode;
                if (node != null)
                {
                    var strCmd = $"Form={{Dlg=SCC_COMMAND;SCC=SccHistory;hwnd=;id={node.EANodeID};}}";

                    showEADialog(strCmd);
                }
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        private void getPackageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                var node = (EATreeNode)treeView1.SelectedNode;
                if (node != null)
                {
                    var strCmd = $"Form={{Dlg=SCC_COMMAND;SCC=SccGetPackage;hwnd=;id={node.EANodeID};}}";

                    showEADialog(strCmd);
                }
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        private void versionControlOptionsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                var node = (EATreeNode)treeView1.SelectedNode;
                if (node != null)
                {
                    var strCmd = $"Form={{Dlg=SCC_COMMAND;SCC=SccVCConfig;hwnd=;id={node.EANodeID};}}";

                    showEADialog(strCmd);
                }
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        private void workOfflineToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                var node = (EATreeNode)treeView1.SelectedNode;
                if (node != null)
                {
                    // Sends SccVCOffline whichever way the check mark stands. The mark is
                    // refreshed from EA on the next opening.
                    var strCmd = $"Form={{Dlg=SCC_COMMAND;SCC=SccVCOffline;hwnd=;id={node.EANodeID};}}";

                    showEADialog(strCmd);
                }
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        private void mnuEditWorkItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Exceptions from DisplayWorkItems, including the one thrown when nothing is
                // selected, are logged here.
                DisplayWorkItems();
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        /// <summary>
        /// Shows work items only when connected and the store returns a list for the node.
        /// Diagrams, operations and attributes get an empty list and a disabled toolbar.
        /// </summary>
        internal void DisplayWorkItems()
        {
            if (TeamLink.theTeamLink.IsServerConnected())
            {
                var node = (EATreeNode)treeView1.SelectedNode;
                var items = WorkItemIDStore.Get(node.EANodeID, node.EANodeType);
                if (items != null)
                {
                    // SetId receives the node type as an int, as in RefreshWorkItemView.
                    EAWorkItemView.GetView().SetId(node.EANodeID, (int)node.EANodeType);
                    EAWorkItemView.GetView().DisplayItems(items);
                    // The window is shown after the items are set and before its toolbar state is
                    // set.
                    thePackage.ShowWorkItemWindow();
                    EAWorkItemView.GetView().EnableDisableToolbarBtns(WorkItemIDStore.CanHaveWorkItems(node.EANodeType));
                }
            }
        }

        private void NewWorkItemType_Click(object sender, EventArgs e)
        {
            try
            {
                var node = (EATreeNode)treeView1.SelectedNode;
                // ToolStripItem.ToString returns the item's Text, so the menu caption is the work
                // item type name that is created.
                var itemType = sender.ToString();
                // No node is passed to CreateNewItem. Only the type name from the menu caption
                // goes in.
                EAWorkItemView.GetView().CreateNewItem(itemType);
                thePackage.ShowWorkItemWindow();
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        /// <summary>
        /// Keeps the team server work item ids as tagged values named TagName on EA elements.
        /// Packages, views and the root use their package's element.
        /// </summary>
        internal static class WorkItemIDStore
        {
            #region Methods

            /// <summary>
            /// Repository is passed in here, while GetElement and Get use the shared
            /// theEARepository.
            /// </summary>
            internal static void Set(Repository Repository, int ElementID, EATreeNode.EnumNodeType nType, int WorkOrderID)
            {
                Element element = null;

                // Packages, views and the root go through their package, as in GetElement.
                if (nType == EATreeNode.EnumNodeType.ntPackageNode || nType == EATreeNode.EnumNodeType.ntViewNode ||
                    nType == EATreeNode.EnumNodeType.ntRootNode)
                {
                    var package = Repository.GetPackageByID(ElementID);
                    if (package != null)
                    {
                        element = package.Element;
                    }
                }
                else
                {
                    // Every other node type, including diagrams, operations and attributes, is
                    // looked up as an element.
                    element = Repository.GetElementByID(ElementID);
                }

                if (element == null)
                {
                    // An unknown id, or a package with no element, stores nothing.
                    return;
                }

                // Now set the TFS Item ID
                TaggedValue tv = null;
                // AddNew always creates a new tagged value, so setting a second work item on the
                // same element adds another tag rather than replacing the first.
                tv = (TaggedValue)element.TaggedValues.AddNew(TagName, "");
                // The id is stored as decimal text, for example 1234.
                tv.Value = WorkOrderID.ToString();
                // Update saves the new tagged value to the repository.
                tv.Update();
            }

            /// <summary>
            /// Maps a node id and type to the element that carries its tagged values, or null when
            /// none is found.
            /// </summary>
            internal static Element GetElement(int ElementID, EATreeNode.EnumNodeType nType)
            {
                Element element = null;

                switch (nType)
                {
                    case EATreeNode.EnumNodeType.ntRootNode:
                    case EATreeNode.EnumNodeType.ntViewNode:
                    case EATreeNode.EnumNodeType.ntPackageNode:
                        var package = theEARepository.GetPackageByID(ElementID);
                        if (package != null)
                        {
                            element = package.Element;
                        }
                        break;

                    default: // This also covers EATreeNode.EnumNodeType.ntDiagramNode:
                        element = theEARepository.GetElementByID(ElementID);
                        break;
                }

                return element;
            }

            /// <summary>
            /// Returns every tagged value named TagName, compared without regard to case. The
            /// result is never null: id 0, diagrams, operations, attributes and unknown elements
            /// all give an empty list.
            /// </summary>
            internal static List<TaggedValue> Get(int ElementID, EATreeNode.EnumNodeType nType)
            {
                var colWorkOrder = new List<TaggedValue>();

                if (ElementID == 0)
                {
                    // empty ID indicates no need to integrate
                    return colWorkOrder;
                }
                // These excluded types must match CanHaveWorkItems, which decides whether the work
                // item toolbar is enabled for the same node.
                switch (nType)
                {
                    case EATreeNode.EnumNodeType.ntDiagramNode:
                    case EATreeNode.EnumNodeType.ntOpNode:
                    case EATreeNode.EnumNodeType.ntAtNode:
                        return colWorkOrder;

                    default:
                        var element = GetElement(ElementID, nType);
                        if (element == null)
                        {
                            return colWorkOrder;
                        }

                        // Now find the item...!!!
                        foreach (TaggedValue tv in element.TaggedValues)
                        {
                            // For example, a tag named teamsystemworkorder counts just as
                            // TeamSystemWorkOrder does.
                            if (StringComparer.OrdinalIgnoreCase.Compare(tv.Name, TagName) == 0)
                            {
                                colWorkOrder.Add(tv);
                            }
                        }
                        return colWorkOrder;
                }
            }

            /// <summary>
            /// Diagrams, operations and attributes return false. Every other value, unknown ones
            /// included, returns true.
            /// </summary>
            internal static Boolean CanHaveWorkItems(EATreeNode.EnumNodeType nType)
            {
                switch (nType)
                {
                    case EATreeNode.EnumNodeType.ntDiagramNode:
                    case EATreeNode.EnumNodeType.ntOpNode:
                    case EATreeNode.EnumNodeType.ntAtNode:
                        return false;

                    default:
                        return true;
                }
            }

            #endregion Methods
        }

        private void tsconnectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                string strName, strUrl;

                // The last argument is true, and the out values are read only after the call
                // returns.
                TeamLink.theTeamLink.AttemptToConnect(out strName, out strUrl, true);
                // A connection is recorded in EA only when both the server name and the URL came
                // back non-empty.
                if (!String.IsNullOrEmpty(strName) && !String.IsNullOrEmpty(strUrl))
                {
                    const string strBase = "SetTeamServerConnection={Connect=1;TsName=";
                    // A server named Alpha at address U gives
                    // SetTeamServerConnection={Connect=1;TsName=Alpha;TsUrl=U;}.
                    string strCMD = strBase + strName + ";TsUrl=" + strUrl + ";}";

                    // No node is passed, and the last argument is false, while the disconnect
                    // command passes true.
                    treeView1.ExecuteCommand(thePackage.GetBaseURL() + strCMD, null, false);
                }
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        private void tsdisconnectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Nothing is sent when no server name is recorded.
                if (!String.IsNullOrEmpty(TeamLink.theTeamLink.TeamServerName))
                {
                    // The server name is put into the command before Disconnect runs.
                    var strCMD = "SetTeamServerConnection={Connect=0;TsName=" + TeamLink.theTeamLink.TeamServerName + ";}";
                    treeView1.ExecuteCommand(thePackage.GetBaseURL() + strCMD, null, true);
                    TeamLink.theTeamLink.Disconnect();
                }
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        private void treeView1_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            try
            {
                // If the work item view has unsaved edits and PromptForSave returns false, the
                // selection stays on the current node.
                if (EAWorkItemView.GetView() != null && EAWorkItemView.GetView().IsDirty())
                {
                    if (!EAWorkItemView.GetView().PromptForSave())
                    {
                        e.Cancel = true;
                    }
                }
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        /// <summary>
        /// ContextMenu1_Opening recomputes mnuTeamServer.Enabled on each opening, so this lasts
        /// only until the menu next opens.
        /// </summary>
        internal void DisableTeamServer()
        {
            mnuTeamServer.Enabled = false;
        }

        private void mnuTeamServer_Click(object sender, EventArgs e)
        {
            try
            {
                // The window is shown first because RefreshWorkItemView acts only on a visible
                // window.
                thePackage.ShowWorkItemWindow();
                RefreshWorkItemView();
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        /// <summary>
        /// Refreshes the work item view only when its window exists and is visible. The id is
        /// always updated, but items are displayed only while connected.
        /// </summary>
        internal void RefreshWorkItemView()
        {
            // Passing false means no window is created, so a work item view that was never opened
            // ends the refresh.
            var wp = thePackage.FindToolWindow(typeof(EAWorkItemView), 0, false);
            if (wp != null)
            {
                if (wp.Window != null)
                {
                    // IsWindowVisible is declared with an int handle, so the handle is narrowed to
                    // int for the call.
                    if (wp.Window.Handle.ToInt32() != 0 && IsWindowVisible((int)wp.Window.Handle) != 0)
                    {
                        var node = (EATreeNode)treeView1.SelectedNode;
                        if (node != null)
                        {
                            var items = WorkItemIDStore.Get(node.EANodeID, node.EANodeType);
                            EAWorkItemView.GetView().SetId(node.EANodeID, (int)node.EANodeType);
                            if (TeamLink.theTeamLink.IsServerConnected())
                            {
                                EAWorkItemView.GetView().DisplayItems(items);
                                EAWorkItemView.GetView().EnableDisableToolbarBtns(WorkItemIDStore.CanHaveWorkItems(node.EANodeType));
                            }
                        }
                    }
                }
            }
        }

        private void checkInBranchToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                var node = (EATreeNode)treeView1.SelectedNode;
                if (node != null)
                {
                    var strCmd = $"Form={{Dlg=SCC_COMMAND;SCC=SccCheckinBranch;hwnd=;id={node.EANodeID};}}";

                    showEADialog(strCmd);
                }
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        private void toolStripMIOperations_Click(object sender, EventArgs e)
        {
            try
            {
                var node = (EATreeNode)treeView1.SelectedNode;
                if (node != null)
                {
                    long id = 0;
                    string strDialog = "";
                    long idparent = 0;
                    // id is 0 and the selected class goes in pid, where the properties command
                    // puts an operation's parent.
                    strDialog = "Dlg=OP;";
                    id = 0;
                    idparent = node.EANodeID;

                    // Call EA to show dialog and make callback
                    var strCmd = "Form={" + $"{strDialog}" + $"hwnd=;id={id};pid={idparent};}}";

                    // For class 7 this sends Form={Dlg=OP;hwnd=;id=0;pid=7;}.
                    showEADialog(strCmd);
                }
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        private void toolStripMIAttributes_Click(object sender, EventArgs e)
        {
            try
            {
                var node = (EATreeNode)treeView1.SelectedNode;
                if (node != null)
                {
                    long id = 0;
                    string strDialog = "";
                    long idparent = 0;
                    strDialog = "Dlg=ATT;";
                    id = 0;
                    idparent = node.EANodeID;

                    // Call EA to show dialog and make callback
                    var strCmd = "Form={" + $"{strDialog}" + $"hwnd=;id={id};pid={idparent};}}";

                    // For class 7 this sends Form={Dlg=ATT;hwnd=;id=0;pid=7;}.
                    showEADialog(strCmd);
                }
            }
            catch (Exception t)
            {
                t.Error();
            }
        }
        private void mDGOptionsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Cancelled changes are dropped: a new dialog reads the saved settings.
            if (dlgOpts.ShowDialog() != DialogResult.OK)
                dlgOpts = new MDGIntegrateOptions();
        }

        private void SyncWithProjDirectory_Click(object sender, EventArgs e)
        {
            try
            {
                // Hands the selection to treeView1.SynchEAwithCode, unlike mnuSynchEAwithCode,
                // which builds its own CodeCommand requests.
                treeView1.SynchEAwithCode((EATreeNode)treeView1.SelectedNode);
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        private void generateHTMLReportToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                var node = (EATreeNode)treeView1.SelectedNode;
                if (node != null)
                {
                    // Call EA to show dialog and make callback
                    var strCmd = $"Form={{Dlg=HTML;hwnd=;pkg={node.EANodeID};}}";

                    showEADialog(strCmd);
                }
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        /// <summary>
        /// Shown for packages, views and the root.
        /// </summary>
        private void addModelFromPatternToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                var node = (EATreeNode)treeView1.SelectedNode;
                if (node != null)
                {
                    var strCmd = $"Form={{Dlg=ADDPKGWIZ;hwnd=;id={node.EANodeID};}}";

                    showEADialog(strCmd);
                }
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        private void miEditDiagram_Click(object sender, EventArgs e)
        {
            try
            {
                var node = (EATreeNode)treeView1.SelectedNode;
                // Only diagram nodes open the editor. Any other selection does nothing.
                if (node != null && node.EANodeType == EATreeNode.EnumNodeType.ntDiagramNode)
                {
                    VSToolWindow.IVsWindowFrame diagramFrame = null;
                    var wp =
                        thePackage.FindToolWindow(typeof(EAEditDiagramView),
                            0, false);
                    if (wp != null && wp.Frame != null)
                    {
                        diagramFrame = (VSToolWindow.IVsWindowFrame)wp.Frame;
                    }
                    // The editor is given the repository and the diagram id before its frame is
                    // shown.
                    if (diagramFrame != null)
                    {
                        EAEditDiagramView.GetView().SetRepository(theEARepository);
                        EAEditDiagramView.GetView().SetCurrentDiagram(node.EANodeID);
                        diagramFrame.Show();
                    }
                }
            }
            catch
            {
                // Any exception, whether from the window lookup or from the diagram view, shows
                // this stop message instead of being logged.
                MessageBox.Show(LanguageMap.ERROR_CREATE_EAVIEWER, LanguageMap.ERROR_CREATE_EAVIEWER_HEAD, MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        private void treeView1_ItemDrag(object sender, ItemDragEventArgs e)
        {
            var node = (EATreeNode)treeView1.SelectedNode;
            if (node != null)
            {
                var eaView = EAEditDiagramView.GetView();
            }
        }

        // enable D&D for items in the tree
        private void treeView1_MouseMove(object sender, MouseEventArgs e)
        {
            // Moves with no button pressed, or with another button, do nothing.
            if (e.Button == MouseButtons.Left)
            {
                // select the item under the mouse cursor
                var node = (EATreeNode)treeView1.GetNodeAt(e.Location);
                if (node != null)
                {
                    // Every mouse move with the left button down selects the node under the cursor
                    // and starts a drag to the diagram editor.
                    treeView1.SelectedNode = node;
                    if (EAEditDiagramView.GetView() != null)
                    {
                        EAEditDiagramView.GetView().StartDragDrop(node.EANodeType, node.EANodeID);
                    }
                }
            }
        }

        private void treeView1_MouseClick(object sender, MouseEventArgs e)
        {
            // Left clicks are left to the tree's default selection handling.
            if (e.Button == MouseButtons.Right)
            {
                // select the item under the mouse cursor
                var node = (EATreeNode)treeView1.GetNodeAt(e.Location);
                if (node != null)
                {
                    // The right-clicked node becomes the selection, because ContextMenu1_Opening
                    // and all menu handlers act on SelectedNode.
                    treeView1.SelectedNode = node;
                }
            }
        }

        private void treeView1_KeyUp(object sender, KeyEventArgs e)
        {
            // Keys.Return is the Enter key. Acting on KeyUp means that holding it fires once, when
            // the key is released.
            if (e.KeyCode == Keys.Return)
            {
                var node = (EATreeNode)treeView1.SelectedNode;
                if (node != null)
                {
                    // Return acts like a double click on the selected node.
                    treeView1.ProcessDoubleClick();
                }
            }
        }

        /// <summary>
        /// Polls EA's model watcher every 500 ms (timerUpdateTree) and reloads the part of the tree
        /// it reports as changed. The refresh XML looks like &lt;ROOT
        /// RefreshType="Element|Package|Model"&gt; with an optional ModelItem child carrying NodeID
        /// and NodeType.
        /// </summary>
        private void timerUpdateTree_Tick(object sender, EventArgs e)
        {
            // WinForms timers tick on the UI thread, so a tick can only re-enter if work inside it
            // pumps messages, for instance through a message box. m_bProcessingRequest blocks that
            // re-entry, and m_bEaProcessing blocks polling while a dialog request is still
            // outstanding.
            if (!m_bProcessingRequest && !m_bEaProcessing)
            {
                try
                {
                    // Set inside the try so the finally below always clears it. This includes the
                    // early return when AutoSync is off.
                    m_bProcessingRequest = true;

                    // nothing to do while automatic synchronization is switched off
                    if (theInstance != null && theInstance.dlgOpts != null && !theInstance.dlgOpts.AutoSync)
                    {
                        // With AutoSync off, the watcher is not read at all. Its queued changes
                        // are left to the reply handling in OnDataDownloadComplete.
                        return;
                    }

                    // check our control if it is visible
                    try
                    {
                        // A null watcher makes the tick do nothing further.
                        if (theEAModelWatcher != null)
                        {
                            // The id and type stay 0 unless an Element or Package refresh supplies
                            // a ModelItem.
                            var nNodeID = 0;
                            var nNodeType = 0;
                            string strXMLList = null;
                            // Don't know when it's changed but keep asking for anything new...
                            if (Convert.ToBoolean(theEAModelWatcher.GetRefreshXMI(out strXMLList)) && !string.IsNullOrEmpty(strXMLList))
                            {
                                // <ROOT Name="Model" Tag="RefreshTree" RefreshType="Model"/>
                                var xmldoc = new XmlDocument();
                                // LoadXml throws on malformed text, and the middle catch logs that
                                // as an error.
                                xmldoc.LoadXml(strXMLList);
                                XmlElement xmlItem;
                                var oRefresh = ReloadType.rtNone;
                                // A missing RefreshType gives an empty string, which falls to the
                                // default case and leaves oRefresh at rtNone, so nothing is
                                // reloaded.
                                var strRefreshType = xmldoc.DocumentElement.GetAttribute("RefreshType");
                                // The match is case-sensitive, so a lower-case element or model
                                // falls to the default case.
                                switch (strRefreshType)
                                {
                                    case "Element":
                                        xmlItem = (xmldoc.DocumentElement.SelectSingleNode("ModelItem") as XmlElement);
                                        if (null != xmlItem)
                                        {
                                            // A missing NodeID or NodeType attribute gives an
                                            // empty string, and Convert.ToInt32 throws
                                            // FormatException on it. The outer catch logs that and
                                            // the tick ends without a reload.
                                            nNodeID = Convert.ToInt32(xmlItem.GetAttribute("NodeID"));
                                            nNodeType = Convert.ToInt32(xmlItem.GetAttribute("NodeType"));

                                            oRefresh = ReloadType.rtElement;
                                        }
                                        break;

                                    case "Package":
                                        xmlItem = (xmldoc.DocumentElement.SelectSingleNode("ModelItem") as XmlElement);
                                        if (null != xmlItem)
                                        {
                                            nNodeID = Convert.ToInt32(xmlItem.GetAttribute("NodeID"));
                                            nNodeType = Convert.ToInt32(xmlItem.GetAttribute("NodeType"));
                                            oRefresh = ReloadType.rtPackage;
                                        }
                                        break;

                                    case "Model":
                                        oRefresh = ReloadType.rtEntireModel;
                                        break;

                                    default:
                                    break;
                                }
                                // A ModelItem element is required for Element and Package
                                // refreshes. Without it they stay rtNone, while "Model" needs no
                                // item.
                                if (oRefresh != ReloadType.rtNone)
                                {
                                    try
                                    {
                                        if (oRefresh != ReloadType.rtEntireModel)
                                        {
                                            // The lookup key pairs the id with the node type, so
                                            // an element and a package with the same numeric id
                                            // map to different tree nodes.
                                            var key = new EATreeNode.NodeID();
                                            // NodeType is cast straight to EnumNodeType, so the
                                            // numbers in the XML have to match that enum's values.
                                            key.ID = nNodeID;
                                            key.Type = (EATreeNode.EnumNodeType)nNodeType;
                                            EATreeNode nodeToLoad;
                                            // A node found in the lookup is reloaded as a branch.
                                            // If the open diagram editor shows the diagram that
                                            // changed, its title is updated from the reloaded node
                                            // text.
                                            if (theTreeView.m_Lookup.TryGetValue(key, out nodeToLoad))
                                            {
                                                treeView1.LoadModelBranch(nodeToLoad);
                                                if (key.Type == EATreeNode.EnumNodeType.ntDiagramNode && EAEditDiagramView.m_thisObj != null && theTreeView.m_Lookup.TryGetValue(key, out nodeToLoad) && nNodeID == EAEditDiagramView.m_thisObj.GetCurrentDiagramID())
                                                {
                                                    EAEditDiagramView.m_thisObj.SetDiagramTitle(nodeToLoad.Text);
                                                }
                                            }
                                            else
                                            {
                                                // A node that is not in the lookup, for example one
                                                // not loaded yet, falls back to a full model reload.
                                                mnuReloadModel_Click(null, null);
                                            }
                                        }
                                        else
                                        {
                                            mnuReloadModel_Click(null, null); // Need to both reference the Repository and Refresh the Model.
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // A failed reload is logged as a warning, while a parse
                                        // failure above is logged as an error.
                                        ex.Warning();
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ex.Error();
                    }
                }
                catch (Exception ex)
                {
                    ex.Error();
                }
                finally
                {
                    m_bProcessingRequest = false;
                }
            }
        }

        /// <summary>
        /// Unlike the save handler, loading first offers to keep a modified diagram and then clears
        /// the editor's DiagramID, as check out does.
        /// </summary>
        private void miLoadControlPackageTool_Click(object sender, EventArgs e)
        {
            try
            {
                var node = (EATreeNode)treeView1.SelectedNode;
                if (node != null)
                {
                    if (EAEditDiagramView.m_thisObj != null && EAEditDiagramView.m_thisObj.m_Control != null)
                    {
                        if (EAEditDiagramView.m_thisObj.m_Control.axDiagramView1.IsModified)
                        {
                            var dlgRes = MessageBox.Show(LanguageMap.DIAGRAM_MODIFIED, LanguageMap.SAVE_MODIFIED, MessageBoxButtons.YesNo);
                            if (dlgRes == DialogResult.No)
                            {
                                return;
                            }
                        }
                        EAEditDiagramView.m_thisObj.m_Control.axDiagramView1.DiagramID = 0;
                    }

                    var strCmd = $"Form={{Dlg=SCC_COMMAND;SCC=XmiLoadPackage;hwnd=;id={node.EANodeID};}}";

                    showEADialog(strCmd);
                }
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        private void miSaveControlPackageTool_Click(object sender, EventArgs e)
        {
            try
            {
                var node = (EATreeNode)treeView1.SelectedNode;
                if (node != null)
                {
                    var strCmd = $"Form={{Dlg=SCC_COMMAND;SCC=XmiSavePackage;hwnd=;id={node.EANodeID};}}";

                    showEADialog(strCmd);
                }
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        private void miStopDebugging_Click(object sender, EventArgs e)
        {
            try
            {
                if (thePackage.IsDebugging())
                {
                    // Stop(false) returns without waiting for the session to end. With no session
                    // running, nothing is called.
                    theDTE.Debugger.Stop(false);
                }
            }
            catch (Exception t)
            {
                t.Warning();
            }
        }

        private void miBreakAll_Click(object sender, EventArgs e)
        {
            try
            {
                if (thePackage.IsDebugging())
                {
                    // Break(false) returns without waiting for break mode.
                    theDTE.Debugger.Break(false);
                }
            }
            catch (Exception t)
            {
                t.Warning();
            }
        }

        private void miCancelBuild_Click(object sender, EventArgs e)
        {
            try
            {
                // Runs the IDE's Build.Cancel command with no arguments.
                theDTE.ExecuteCommand("Build.Cancel", string.Empty);
            }
            catch (Exception t)
            {
                t.Warning();
            }
        }

        private void miTFSImportWorkItems_Click(object sender, EventArgs e)
        {
            // Runs only when a TeamLink instance exists and a node is selected. Packages and views
            // are the only accepted targets.
            if (TeamLink.theTeamLink != null)
            {
                var node = (EATreeNode)treeView1.SelectedNode;

                if (node != null)
                {
                    if (node.EANodeType == EATreeNode.EnumNodeType.ntPackageNode
                        || node.EANodeType == EATreeNode.EnumNodeType.ntViewNode)
                    {
                        TeamLink.theTeamLink.ImportRequirements(node.EANodeID);
                    }
                    else
                    {
                        MessageBox.Show("A Pacakge must be selected.");
                    }
                }
            }
        }

        /// <summary>
        /// Packages and views go to package synchronisation and classes to element synchronisation.
        /// Other node types get a message.
        /// </summary>
        private void exportElementToTFSToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (TeamLink.theTeamLink != null)
            {
                var node = (EATreeNode)treeView1.SelectedNode;

                if (node != null)
                {
                    if (node.EANodeType == EATreeNode.EnumNodeType.ntPackageNode
                        || node.EANodeType == EATreeNode.EnumNodeType.ntViewNode)
                    {
                        TeamLink.theTeamLink.PackageSynchronizeToWI(node.EANodeID);
                    }
                    else if (node.EANodeType == EATreeNode.EnumNodeType.ntClassNode)
                    {
                        TeamLink.theTeamLink.ElementSynchronizeToWI(node.EANodeID);
                    }
                    else
                    {
                        MessageBox.Show("A Element or Package must be selected.");
                    }
                }
            }
        }

        private void manageTFSQueriesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (TeamLink.theTeamLink != null)
            {
                var node = (EATreeNode)treeView1.SelectedNode;

                if (node != null)
                {
                    if (node.EANodeType == EATreeNode.EnumNodeType.ntPackageNode
                        || node.EANodeType == EATreeNode.EnumNodeType.ntViewNode)
                    {
                        TeamLink.theTeamLink.ManageLinkedQueries(node.EANodeID);
                    }
                    else
                    {
                        MessageBox.Show("A Pacakge must be selected.");
                    }
                }
            }
        }

        private void miSynchronizeWorkItemsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (TeamLink.theTeamLink != null)
            {
                var node = (EATreeNode)treeView1.SelectedNode;

                if (node != null)
                {
                    if (node.EANodeType == EATreeNode.EnumNodeType.ntPackageNode
                        || node.EANodeType == EATreeNode.EnumNodeType.ntViewNode)
                    {
                        TeamLink.theTeamLink.PackageSynchronizeWI(node.EANodeID);
                    }
                    else
                    {
                        // Any node other than a package or view, including diagrams, is sent to
                        // element synchronisation.
                        TeamLink.theTeamLink.ElementSynchronizeWI(node.EANodeID);
                    }
                }
            }
        }

        private void manageMappedFieldsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (TeamLink.theTeamLink != null)
            {
                var node = (EATreeNode)treeView1.SelectedNode;

                if (node != null)
                {
                    if (node.EANodeType == EATreeNode.EnumNodeType.ntPackageNode
                        || node.EANodeType == EATreeNode.EnumNodeType.ntViewNode)
                    {
                        // MapWorkItemsFields takes no id, so the package or view test only gates
                        // the call.
                        TeamLink.theTeamLink.MapWorkItemsFields();
                    }
                    else
                    {
                        MessageBox.Show("A Pacakge must be selected.");
                    }
                }
            }
        }

        /// <summary>
        /// Gate for toolbar actions. It shows a message and returns false when the tree is empty or
        /// nothing is selected.
        /// </summary>
        private bool CheckIfValidTreeNode()
        {
            if (treeView1.Nodes.Count == 0)
            {
                MessageBox.Show(@"A project must be loaded first.");
                return false;
            }

            if (treeView1.SelectedNode == null)
            {
                MessageBox.Show(@"An Element must be selected.");
                return false;
            }

            return true;
        }

        private void tsbNewPackage_Click(object sender, EventArgs e)
        {
            if (!CheckIfValidTreeNode())
            {
                return;
            }

            try
            {
                var node = (EATreeNode)treeView1.SelectedNode;
                // Climbs to the nearest package, view or root and selects it, because the new
                // package is created under that node.
                while (node != null && (node.EANodeType != EATreeNode.EnumNodeType.ntPackageNode && node.EANodeType != EATreeNode.EnumNodeType.ntRootNode && node.EANodeType != EATreeNode.EnumNodeType.ntViewNode))
                {
                    node = (EATreeNode)node.Parent;
                }
                if (node != null)
                {
                    treeView1.SelectedNode = node;
                    // For package 3 the command is Form={Dlg=NEWPKG;hwnd=;id=3;}.
                    var strCmd = "Form={Dlg=NEWPKG;hwnd=;id=" + node.EANodeID + ";}";

                    showEADialog(strCmd);
                }
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        private void tsbNewElement_Click(object sender, EventArgs e)
        {
            // No CheckIfValidTreeNode gate is used here. With no selection the loop is skipped and
            // nothing is sent.
            var node = (EATreeNode)treeView1.SelectedNode;
            // Like tsbNewPackage_Click, but a class is also a valid target, so elements can be
            // nested under classes.
            while (node != null && (node.EANodeType != EATreeNode.EnumNodeType.ntPackageNode && node.EANodeType != EATreeNode.EnumNodeType.ntRootNode && node.EANodeType != EATreeNode.EnumNodeType.ntViewNode && node.EANodeType != EATreeNode.EnumNodeType.ntClassNode))
            {
                node = (EATreeNode)node.Parent;
            }
            if (node != null)
            {
                treeView1.SelectedNode = node;
                // IsElement follows the node the climb reached, so an attribute whose parent is a
                // class sends that class with IsElement=1.
                var strCmd = $"Form={{Dlg=NEWELM;hwnd=;id={node.EANodeID};IsElement={(node.EANodeType == EATreeNode.EnumNodeType.ntClassNode ? "1" : "0")}}}";

                showEADialog(strCmd);
            }
        }

        private void tsbNewDiagram_Click(object sender, EventArgs e)
        {
            var node = (EATreeNode)treeView1.SelectedNode;
            // Same climb as tsbNewElement_Click, stopping at a package, view, root or class.
            while (node != null && (node.EANodeType != EATreeNode.EnumNodeType.ntPackageNode && node.EANodeType != EATreeNode.EnumNodeType.ntRootNode && node.EANodeType != EATreeNode.EnumNodeType.ntViewNode && node.EANodeType != EATreeNode.EnumNodeType.ntClassNode))
            {
                node = (EATreeNode)node.Parent;
            }
            if (node != null)
            {
                // The selection must be set before the call, because
                // newDiagramToolStripMenuItem_Click reads SelectedNode.
                treeView1.SelectedNode = node;
                newDiagramToolStripMenuItem_Click(sender, e);
            }
        }

        private void tsbViewUML_Click(object sender, EventArgs e)
        {
            if (!CheckIfValidTreeNode())
            {
                return;
            }

            try
            {
                treeView1.ShowUMLView();
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        /// <summary>
        /// With no selection, every node-dependent button is disabled. Attach Project is shown only
        /// while the tree is empty, and enabled only when a solution exists.
        /// </summary>
        internal void EnableDisableTreeViewToolbar()
        {
            if (treeView1 != null)
            {
                var bModel = false;
                var bDiagram = false;
                var bClass = false;
                var bRoot = false;
                var bOp = false;
                var bAt = false;

                var node = (EATreeNode)treeView1.SelectedNode;
                if (node != null)
                {
                    // package or view root node
                    bModel = (EATreeNode.EnumNodeType.ntPackageNode == node.EANodeType) || (EATreeNode.EnumNodeType.ntViewNode == node.EANodeType);
                    // diagram (for properties)
                    bDiagram = (EATreeNode.EnumNodeType.ntDiagramNode == node.EANodeType);
                    // node is a class.
                    bClass = (EATreeNode.EnumNodeType.ntClassNode == node.EANodeType);
                    // node is the root of the tree
                    bRoot = (EATreeNode.EnumNodeType.ntRootNode == node.EANodeType);
                    // node is an operation
                    bOp = (EATreeNode.EnumNodeType.ntOpNode == node.EANodeType);
                    // node is an attribute
                    bAt = (EATreeNode.EnumNodeType.ntAtNode == node.EANodeType);
                }

                tsbViewInEA.Enabled = bClass || bDiagram || bModel || bRoot;
                // View UML needs a class or a diagram. Packages and views get only View in EA.
                tsbViewUML.Enabled = bClass || bDiagram;
                tsbNewPackage.Enabled = bModel || bRoot;
                tsbNewDiagram.Enabled = bClass || bModel;
                tsbNewElement.Enabled = bClass || bModel;
                // Properties is enabled for every node type except the root.
                tsbProperties.Enabled = bClass || bModel || bDiagram || bOp || bAt;
                // The Help, Forum and Search buttons need only a non-empty tree, not a selection.
                toolStripButtonHelp.Enabled = treeView1.Nodes.Count != 0;
                tsbForum.Enabled = treeView1.Nodes.Count != 0;
                tsbSearch.Enabled = treeView1.Nodes.Count != 0;
                tsbAttachProject.Visible = treeView1.Nodes.Count == 0;
                toolStripSeparator20.Visible = treeView1.Nodes.Count == 0;
                // Attach Project is enabled whenever a solution object exists, whether or not the
                // button is visible.
                tsbAttachProject.Enabled = theSolution != null;
            }
        }

        /// <summary>
        /// Every button that needs a live model is disabled.
        /// </summary>
        internal void DisableTreeViewToolbar()
        {
            // Attach Project and its separator are left as they are.
            tsbViewInEA.Enabled = tsbViewUML.Enabled = tsbNewPackage.Enabled = tsbNewDiagram.Enabled = false;
            tsbNewElement.Enabled = tsbProperties.Enabled = false;
            toolStripButtonHelp.Enabled = tsbForum.Enabled = tsbSearch.Enabled = false;
        }

        /// <summary>
        /// How much of the tree a model change reloads.
        /// </summary>
        internal enum ReloadType { rtNone, rtElement, rtPackage, rtEntireModel }

        private void treeView1_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Runs after every selection change, including changes the handlers above make in
            // code, so the toolbar follows SelectedNode.
            EnableDisableTreeViewToolbar();
        }

        private void tsbViewInEA_Click(object sender, EventArgs e)
        {
            try
            {
                treeView1.ViewInEA();
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        private void tsbProperties_Click(object sender, EventArgs e)
        {
            // Don't forget this is mainly for VS user convenience. Hence duplicated stuff.
            toolStripMenuUMLProperties_Click(sender, e);
        }
        private void tsbAttachProject_Click(object sender, EventArgs e)
        {
            thePackage.CheckEAPFileAttached();
        }

        private void toolStripButtonHelp_Click(object sender, EventArgs e)
        {
            try
            {
                // Help, Forum and Search all click an element by id in the first frame of the HTML
                // window through DealWithClick.
                thePackage.DealWithClick("javascript:top.frames[0].document.getElementById('help').click();");
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        private void tsbForum_Click(object sender, EventArgs e)
        {
            try
            {
                thePackage.DealWithClick("javascript:top.frames[0].document.getElementById('forum').click();");
            }
            catch (Exception t)
            {
                t.Error();
            }
        }

        private void tsbSearch_Click(object sender, EventArgs e)
        {
            try
            {
                thePackage.DealWithClick("javascript:top.frames[0].document.getElementById('search').click();");
            }
            catch (Exception t)
            {
                t.Error();
            }
        }
        private void treeView1_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            // cast to our type
            var node = (EATreeNode)e.Node;

            // For expandable nodes, load child if they have not been loaded...
            if (node.EANodeType == EATreeNode.EnumNodeType.ntPackageNode || node.EANodeType == EATreeNode.EnumNodeType.ntRootNode || node.EANodeType == EATreeNode.EnumNodeType.ntViewNode)
            {
                // Children of packages, views and the root are loaded on their first expansion.
                // The flag is set only after LoadModelBranch returns, so a load that throws is
                // tried again on the next expansion.
                if (node.m_bIsLoaded == false)
                {
                    // Load what you need...
                    treeView1.LoadModelBranch(node);
                    node.m_bIsLoaded = true;

                    // SetPackageItemFlags runs only on the first expansion, once the children
                    // exist.
                    node.SetPackageItemFlags();
                }
            }

            // Cancel is cleared at the end, so an expansion that reaches this line always goes
            // ahead.
            e.Cancel = false;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components owns the image lists, timers and context menus created with it in
            // InitializeComponent, so disposing it also stops the timers.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components;
        /// <summary>
        /// Filled by EAProjectControl_Load and assigned as treeView1.ImageList in
        /// InitializeComponent.
        /// </summary>
        public ImageList imageList1;
        public ToolStripMenuItem mnuViewInEA;
        public ToolStripSeparator toolStripSeparator1;
        public ToolStripMenuItem mnuViewClassDiagram;
        public ToolStripMenuItem visualStudioToolStripMenuItem;
        public ToolStripMenuItem locateinClassViewToolStripMenuItem;
        public ToolStripMenuItem locateinSolutionToolStripMenuItem;
        public ToolStripMenuItem mnuFindInSource;
        public ToolStripMenuItem mnuViewAD;
        public ToolStripSeparator toolStripSeparator2;
        public ToolStripMenuItem mnuReloadModel;
        /// <summary>
        /// The tree's ContextMenuStrip. ContextMenu1_Opening recomputes its items each time it
        /// opens.
        /// </summary>
        public ContextMenuStrip ContextMenu1;
        public ToolStripSeparator toolStripSeparator7;
        /// <summary>
        /// Enabled at 500 ms in InitializeComponent. Each tick calls theLoader.Proceed.
        /// </summary>
        public Timer timerLoadUI;
        private ToolStripMenuItem enterpriseArchitectToolStripMenuItem;
        private ToolStripMenuItem importSourceDirectoryToolStripMenuItem;
        private ToolStripMenuItem synchronizeCodeToolStripMenuItem;
        private ToolStripMenuItem generateCodeToolStripMenuItem;
        private ToolStripMenuItem reloadBranchToolStripMenuItem;
        private ToolStripMenuItem gotoSourceCodeToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator6_VS;
        private ToolStripMenuItem importBinaryModuleToolStripMenuItem;
        private ToolStripMenuItem generatePackageSourceToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator10;
        private ToolStripMenuItem importDDLfromToolStripMenuItem;
        private ToolStripMenuItem generateDDLToolStripMenuItem;
        private ToolStripMenuItem webServicesToolStripMenuItem;
        private ToolStripMenuItem importWSDLToolStripMenuItem;
        private ToolStripMenuItem generateWSDLToolStripMenuItem;
        private ToolStripMenuItem importXSDToolStripMenuItem;
        private ToolStripMenuItem generateXSDToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator8;
        private ToolStripMenuItem modelPackageToolStripMenuItem;
        private ToolStripMenuItem manageBaselinesToolStripMenuItem;
        private ToolStripMenuItem toolStripLinkVSProject;
        private ToolStripMenuItem addToolStripMenuItem;
        private ToolStripMenuItem addNewUMLElementToolStripMenuItem;
        private ToolStripMenuItem addNewPackageToolStripMenuItem;
        private ToolStripMenuItem applyTransformToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator9;
        private ToolStripMenuItem toolStripMenuItem2;
        private ToolStripMenuItem exportXMIToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator11;
        private ToolStripMenuItem locateinClassViewToolStripMenuItem1;
        private ToolStripMenuItem openinClassDiagramToolStripMenuItem;
        private ToolStripMenuItem locateinObjectBrowserToolStripMenuItem;
        private ToolStripMenuItem locateinSolutionExplorerToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator14VS;
        private ToolStripMenuItem openinADDiagramToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator13;
        private ToolStripSeparator mnuSepProjectImports;
        private ToolStripMenuItem reloadUMLModelToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripMenuItem importVisualStudioProjectsToolStripMenuItem;
        private ToolStripMenuItem newDiagramToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripMenuItem toolStripUnlinkVSProject;
        private ToolStripSeparator toolStripSeparatorBuild;
        private ToolStripMenuItem toolStripVSProjectBuild;
        private ToolStripMenuItem toolStripVSSolutionDebug;

        /// <summary>
        /// The tree that every handler acts on. The constructor also publishes it as the shared
        /// theTreeView.
        /// </summary>
        private EATreeView treeView1;
        private ToolStripMenuItem viewPropertiesToolStripMenuItem;
        private ToolStripMenuItem editUMLDiagramToolStripMenuItem;
        private ToolStripMenuItem openandEditinEAToolStripMenuItem;
        private ToolStripMenuItem toolStripVSSolutionRun;
        private ToolStripMenuItem toolStripMenuUMLProperties;

        private ToolStripMenuItem importVisualStudioReferencesToolStripMenuItem;
        private ToolStripMenuItem aboutToolStripMenuItem;
        private ContextMenuStrip contextMenuUnlicenced;
        private ToolStripMenuItem aboutEnterpriseArchitectToolStripMenuItem;

        private ToolStripMenuItem mnuImportDiagram;
        /// <summary>
        /// Disabled until mnuImportDiagram_Click enables it. Its tick switches it off again.
        /// </summary>
        private Timer timerRefreshView;

        internal ToolStripMenuItem mnuEnterLicenceKey;
        private ToolStripMenuItem reloadUMLModel;
        private ToolStripMenuItem versionControlToolStripMenuItem;
        private ToolStripMenuItem configurePackageToolStripMenuItem;
        private ToolStripMenuItem checkInToolStripMenuItem;

        private ToolStripMenuItem checkOutToolStripMenuItem;
        private ToolStripMenuItem undoCheckOutToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator6;
        private ToolStripMenuItem getLatestToolStripMenuItem;
        private ToolStripMenuItem getAllLatestToolStripMenuItem;
        private ToolStripMenuItem putLatestToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator12;
        private ToolStripMenuItem filePropertiesToolStripMenuItem;
        private ToolStripMenuItem fileHistoryToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator14;
        private ToolStripMenuItem getPackageToolStripMenuItem;

        private ToolStripMenuItem versionControlOptionsToolStripMenuItem;
        private ToolStripMenuItem workOfflineToolStripMenuItem;
        private ToolStripMenuItem checkInBranchToolStripMenuItem;
        private ToolStripMenuItem toolStripMIOperations;
        private ToolStripMenuItem toolStripMIAttributes;
        /// <summary>
        /// Holds the Operations and Attributes menu icons, loaded in EAProjectControl_Load.
        /// </summary>
        private ImageList ilAttOps;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItem mDGOptionsToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator15;
        private ToolStripMenuItem SyncWithProjDirectoryStripMenuItem;
        private ToolStripMenuItem toolStripMenuItem3;
        private ToolStripMenuItem generateHTMLReportToolStripMenuItem;
        private ToolStripMenuItem generateReportToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator16;
        private ToolStripMenuItem addModelFromPatternToolStripMenuItem;
        private ToolStripMenuItem miEditDiagram;
        /// <summary>
        /// Enabled at 500 ms from construction. Its ticks poll the model watcher.
        /// </summary>
        private Timer timerUpdateTree;
        private ToolStripMenuItem miLoadControlPackageTool;
        private ToolStripMenuItem miSaveControlPackageTool;
        private ToolStripMenuItem miBreakAll;
        private ToolStripMenuItem miStopDebugging;
        private ToolStripMenuItem miCancelBuild;
        private ToolStripMenuItem miTFSPlaceHolder;
        private ToolStripMenuItem mnuTeamServer;
        private ToolStripMenuItem miTFSImportWorkItems;
        private ToolStripMenuItem miSynchronizeWorkItemsToolStripMenuItem;
        private ToolStripMenuItem manageMappedFieldsToolStripMenuItem;
        private ToolStripMenuItem manageTFSQueriesToolStripMenuItem;
        /// <summary>
        /// Toolbar above the tree. EnableDisableTreeViewToolbar sets its buttons from the
        /// selection.
        /// </summary>
        private ToolStrip toolStrip1;
        private ToolStripButton tsbNewPackage;
        private ToolStripButton tsbNewDiagram;
        private ToolStripButton tsbNewElement;
        private ToolStripButton tsbViewUML;
        private ToolStripSeparator toolStripSeparator17;
        private ToolStripButton tsbViewInEA;
        private ToolStripSeparator toolStripSeparator18;
        private ToolStripButton tsbProperties;
        private ToolStripButton tsbAttachProject;
        private ToolStripSeparator toolStripSeparator20;
        private ToolStripButton toolStripButtonHelp;
        private ToolStripSeparator toolStripSeparator19;
        private ToolStripButton tsbForum;
        private ToolStripButton tsbSearch;
        private ToolStripMenuItem HelpMenuItem;
        private ToolStripMenuItem exportElementToTFSToolStripMenuItem;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(EAProjectControl));
            imageList1 = new ImageList(components);
            mnuViewInEA = new ToolStripMenuItem();
            toolStripSeparator1 = new ToolStripSeparator();
            mnuViewClassDiagram = new ToolStripMenuItem();
            visualStudioToolStripMenuItem = new ToolStripMenuItem();
            locateinClassViewToolStripMenuItem = new ToolStripMenuItem();
            locateinSolutionToolStripMenuItem = new ToolStripMenuItem();
            mnuFindInSource = new ToolStripMenuItem();
            mnuViewAD = new ToolStripMenuItem();
            toolStripSeparator2 = new ToolStripSeparator();
            mnuReloadModel = new ToolStripMenuItem();
            ContextMenu1 = new ContextMenuStrip(components);
            mnuEnterLicenceKey = new ToolStripMenuItem();
            miEditDiagram = new ToolStripMenuItem();
            viewPropertiesToolStripMenuItem = new ToolStripMenuItem();
            gotoSourceCodeToolStripMenuItem = new ToolStripMenuItem();
            editUMLDiagramToolStripMenuItem = new ToolStripMenuItem();
            openandEditinEAToolStripMenuItem = new ToolStripMenuItem();
            toolStripSeparator7 = new ToolStripSeparator();
            addToolStripMenuItem = new ToolStripMenuItem();
            addNewPackageToolStripMenuItem = new ToolStripMenuItem();
            addNewUMLElementToolStripMenuItem = new ToolStripMenuItem();
            newDiagramToolStripMenuItem = new ToolStripMenuItem();
            toolStripSeparator16 = new ToolStripSeparator();
            addModelFromPatternToolStripMenuItem = new ToolStripMenuItem();
            modelPackageToolStripMenuItem = new ToolStripMenuItem();
            toolStripMenuItem3 = new ToolStripMenuItem();
            generateReportToolStripMenuItem = new ToolStripMenuItem();
            generateHTMLReportToolStripMenuItem = new ToolStripMenuItem();
            applyTransformToolStripMenuItem = new ToolStripMenuItem();
            toolStripSeparator11 = new ToolStripSeparator();
            manageBaselinesToolStripMenuItem = new ToolStripMenuItem();
            toolStripSeparator9 = new ToolStripSeparator();
            toolStripMenuItem2 = new ToolStripMenuItem();
            exportXMIToolStripMenuItem = new ToolStripMenuItem();
            mnuImportDiagram = new ToolStripMenuItem();
            mnuSepProjectImports = new ToolStripSeparator();
            importVisualStudioProjectsToolStripMenuItem = new ToolStripMenuItem();
            toolStripLinkVSProject = new ToolStripMenuItem();
            toolStripUnlinkVSProject = new ToolStripMenuItem();
            importVisualStudioReferencesToolStripMenuItem = new ToolStripMenuItem();
            versionControlToolStripMenuItem = new ToolStripMenuItem();
            configurePackageToolStripMenuItem = new ToolStripMenuItem();
            checkInBranchToolStripMenuItem = new ToolStripMenuItem();
            checkInToolStripMenuItem = new ToolStripMenuItem();
            checkOutToolStripMenuItem = new ToolStripMenuItem();
            undoCheckOutToolStripMenuItem = new ToolStripMenuItem();
            toolStripSeparator6 = new ToolStripSeparator();
            getLatestToolStripMenuItem = new ToolStripMenuItem();
            getAllLatestToolStripMenuItem = new ToolStripMenuItem();
            putLatestToolStripMenuItem = new ToolStripMenuItem();
            miSaveControlPackageTool = new ToolStripMenuItem();
            miLoadControlPackageTool = new ToolStripMenuItem();
            toolStripSeparator12 = new ToolStripSeparator();
            filePropertiesToolStripMenuItem = new ToolStripMenuItem();
            fileHistoryToolStripMenuItem = new ToolStripMenuItem();
            toolStripSeparator14 = new ToolStripSeparator();
            getPackageToolStripMenuItem = new ToolStripMenuItem();
            versionControlOptionsToolStripMenuItem = new ToolStripMenuItem();
            workOfflineToolStripMenuItem = new ToolStripMenuItem();
            webServicesToolStripMenuItem = new ToolStripMenuItem();
            importWSDLToolStripMenuItem = new ToolStripMenuItem();
            generateWSDLToolStripMenuItem = new ToolStripMenuItem();
            toolStripSeparator8 = new ToolStripSeparator();
            importXSDToolStripMenuItem = new ToolStripMenuItem();
            generateXSDToolStripMenuItem = new ToolStripMenuItem();
            enterpriseArchitectToolStripMenuItem = new ToolStripMenuItem();
            synchronizeCodeToolStripMenuItem = new ToolStripMenuItem();
            SyncWithProjDirectoryStripMenuItem = new ToolStripMenuItem();
            toolStripSeparator4 = new ToolStripSeparator();
            importSourceDirectoryToolStripMenuItem = new ToolStripMenuItem();
            importBinaryModuleToolStripMenuItem = new ToolStripMenuItem();
            importDDLfromToolStripMenuItem = new ToolStripMenuItem();
            toolStripSeparator10 = new ToolStripSeparator();
            generatePackageSourceToolStripMenuItem = new ToolStripMenuItem();
            generateCodeToolStripMenuItem = new ToolStripMenuItem();
            generateDDLToolStripMenuItem = new ToolStripMenuItem();
            miTFSPlaceHolder = new ToolStripMenuItem();
            miTFSImportWorkItems = new ToolStripMenuItem();
            miSynchronizeWorkItemsToolStripMenuItem = new ToolStripMenuItem();
            exportElementToTFSToolStripMenuItem = new ToolStripMenuItem();
            mnuTeamServer = new ToolStripMenuItem();
            manageMappedFieldsToolStripMenuItem = new ToolStripMenuItem();
            manageTFSQueriesToolStripMenuItem = new ToolStripMenuItem();
            toolStripSeparator3 = new ToolStripSeparator();
            toolStripMIAttributes = new ToolStripMenuItem();
            toolStripMIOperations = new ToolStripMenuItem();
            toolStripSeparator6_VS = new ToolStripSeparator();
            locateinClassViewToolStripMenuItem1 = new ToolStripMenuItem();
            locateinSolutionExplorerToolStripMenuItem = new ToolStripMenuItem();
            locateinObjectBrowserToolStripMenuItem = new ToolStripMenuItem();
            toolStripSeparator14VS = new ToolStripSeparator();
            openinClassDiagramToolStripMenuItem = new ToolStripMenuItem();
            openinADDiagramToolStripMenuItem = new ToolStripMenuItem();
            toolStripSeparator13 = new ToolStripSeparator();
            reloadBranchToolStripMenuItem = new ToolStripMenuItem();
            reloadUMLModelToolStripMenuItem = new ToolStripMenuItem();
            reloadUMLModel = new ToolStripMenuItem();
            toolStripSeparatorBuild = new ToolStripSeparator();
            toolStripVSProjectBuild = new ToolStripMenuItem();
            miCancelBuild = new ToolStripMenuItem();
            toolStripVSSolutionDebug = new ToolStripMenuItem();
            toolStripVSSolutionRun = new ToolStripMenuItem();
            miBreakAll = new ToolStripMenuItem();
            miStopDebugging = new ToolStripMenuItem();
            toolStripSeparator5 = new ToolStripSeparator();
            toolStripMenuUMLProperties = new ToolStripMenuItem();
            toolStripSeparator15 = new ToolStripSeparator();
            mDGOptionsToolStripMenuItem = new ToolStripMenuItem();
            HelpMenuItem = new ToolStripMenuItem();
            aboutToolStripMenuItem = new ToolStripMenuItem();
            timerLoadUI = new Timer(components);
            contextMenuUnlicenced = new ContextMenuStrip(components);
            aboutEnterpriseArchitectToolStripMenuItem = new ToolStripMenuItem();
            timerRefreshView = new Timer(components);
            ilAttOps = new ImageList(components);
            timerUpdateTree = new Timer(components);
            toolStrip1 = new ToolStrip();
            tsbAttachProject = new ToolStripButton();
            toolStripSeparator20 = new ToolStripSeparator();
            tsbViewInEA = new ToolStripButton();
            tsbViewUML = new ToolStripButton();
            toolStripSeparator17 = new ToolStripSeparator();
            tsbNewPackage = new ToolStripButton();
            tsbNewDiagram = new ToolStripButton();
            tsbNewElement = new ToolStripButton();
            toolStripSeparator18 = new ToolStripSeparator();
            tsbProperties = new ToolStripButton();
            toolStripSeparator19 = new ToolStripSeparator();
            tsbSearch = new ToolStripButton();
            tsbForum = new ToolStripButton();
            toolStripButtonHelp = new ToolStripButton();
            treeView1 = new EATreeView();
            ContextMenu1.SuspendLayout();
            contextMenuUnlicenced.SuspendLayout();
            toolStrip1.SuspendLayout();
            SuspendLayout();
            //
            // ImageList1
            //
            imageList1.ColorDepth = ColorDepth.Depth8Bit;
            resources.ApplyResources(imageList1, "imageList1");
            imageList1.TransparentColor = Color.Transparent;

            //
            // MnuViewinEA
            //
            mnuViewInEA.Name = "mnuViewInEA";
            resources.ApplyResources(mnuViewInEA, "mnuViewInEA");
            mnuViewInEA.Click += mnuViewInEA_Click;

            //
            // ToolStripSeparator1
            //
            toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(toolStripSeparator1, "toolStripSeparator1");

            //
            // MnuViewClassDiagram
            //
            mnuViewClassDiagram.Name = "mnuViewClassDiagram";
            resources.ApplyResources(mnuViewClassDiagram, "mnuViewClassDiagram");

            //
            // VisualStudioToolStripMenuItem
            //
            visualStudioToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            locateinClassViewToolStripMenuItem,
            locateinSolutionToolStripMenuItem});
            visualStudioToolStripMenuItem.Name = "visualStudioToolStripMenuItem";
            resources.ApplyResources(visualStudioToolStripMenuItem, "visualStudioToolStripMenuItem");

            //
            // LocateinClassViewToolStripMenuItem
            //
            locateinClassViewToolStripMenuItem.Name = "locateinClassViewToolStripMenuItem";
            resources.ApplyResources(locateinClassViewToolStripMenuItem, "locateinClassViewToolStripMenuItem");

            //
            // LocateinSolutionToolStripMenuItem
            //
            locateinSolutionToolStripMenuItem.Name = "locateinSolutionToolStripMenuItem";
            resources.ApplyResources(locateinSolutionToolStripMenuItem, "locateinSolutionToolStripMenuItem");

            //
            // MnuFindinSource
            //
            mnuFindInSource.Name = "mnuFindInSource";
            resources.ApplyResources(mnuFindInSource, "mnuFindInSource");
            mnuFindInSource.Click += mnuFindInSource_Click;

            //
            // MnuViewAD
            //
            mnuViewAD.Name = "mnuViewAD";
            resources.ApplyResources(mnuViewAD, "mnuViewAD");
            mnuViewAD.Click += mnuViewAD_Click;

            //
            // ToolStripSeparator2
            //
            toolStripSeparator2.Name = "toolStripSeparator2";
            resources.ApplyResources(toolStripSeparator2, "toolStripSeparator2");

            //
            // MnuReloadModel
            //
            mnuReloadModel.Name = "mnuReloadModel";
            resources.ApplyResources(mnuReloadModel, "mnuReloadModel");
            mnuReloadModel.Click += mnuReloadModel_Click;

            //
            // ContextMenu1
            //
            ContextMenu1.Items.AddRange(new ToolStripItem[] {
                mnuEnterLicenceKey,
                miEditDiagram,
                viewPropertiesToolStripMenuItem,
                gotoSourceCodeToolStripMenuItem,
                editUMLDiagramToolStripMenuItem,
                openandEditinEAToolStripMenuItem,
                toolStripSeparator7,
                addToolStripMenuItem,
                modelPackageToolStripMenuItem,
                versionControlToolStripMenuItem,
                webServicesToolStripMenuItem,
                enterpriseArchitectToolStripMenuItem,
                miTFSPlaceHolder,
                toolStripSeparator3,
                toolStripMIAttributes,
                toolStripMIOperations,
                toolStripSeparator6_VS,
                locateinClassViewToolStripMenuItem1,
                locateinSolutionExplorerToolStripMenuItem,
                locateinObjectBrowserToolStripMenuItem,
                toolStripSeparator14VS,
                openinClassDiagramToolStripMenuItem,
                openinADDiagramToolStripMenuItem,
                toolStripSeparator13,
                reloadBranchToolStripMenuItem,
                reloadUMLModelToolStripMenuItem,
                reloadUMLModel,
                toolStripSeparatorBuild,
                toolStripVSProjectBuild,
                miCancelBuild,
                toolStripVSSolutionDebug,
                toolStripVSSolutionRun,
                miBreakAll,
                miStopDebugging,
                toolStripSeparator5,
                toolStripMenuUMLProperties,
                toolStripSeparator15,
                mDGOptionsToolStripMenuItem,
                HelpMenuItem,
                aboutToolStripMenuItem});
            ContextMenu1.Name = "contextMenuStrip1";
            resources.ApplyResources(ContextMenu1, "ContextMenu1");
            ContextMenu1.Opening += ContextMenu1_Opening;

            //
            // MnuEnterLicenceKey
            //
            mnuEnterLicenceKey.Name = "mnuEnterLicenceKey";
            resources.ApplyResources(mnuEnterLicenceKey, "mnuEnterLicenceKey");
            mnuEnterLicenceKey.Click += mnuEnterLicenceKey_Click;

            //
            // miEditDiagram
            //
            miEditDiagram.Name = "miEditDiagram";
            resources.ApplyResources(miEditDiagram, "miEditDiagram");
            miEditDiagram.Click += miEditDiagram_Click;

            //
            // ViewPropertiesToolStripMenuItem
            //
            viewPropertiesToolStripMenuItem.Image = Resources.HTMLPage;
            resources.ApplyResources(viewPropertiesToolStripMenuItem, "viewPropertiesToolStripMenuItem");
            viewPropertiesToolStripMenuItem.Name = "viewPropertiesToolStripMenuItem";
            viewPropertiesToolStripMenuItem.Click += mnuOnViewProperties;

            //
            // GotoSourceCodeToolStripMenuItem
            //
            gotoSourceCodeToolStripMenuItem.Name = "gotoSourceCodeToolStripMenuItem";
            resources.ApplyResources(gotoSourceCodeToolStripMenuItem, "gotoSourceCodeToolStripMenuItem");
            gotoSourceCodeToolStripMenuItem.Click += mnuFindInSource_Click;

            //
            // EditUMLDiagramToolStripMenuItem
            //
            editUMLDiagramToolStripMenuItem.Image = Resources.ea;
            resources.ApplyResources(editUMLDiagramToolStripMenuItem, "editUMLDiagramToolStripMenuItem");
            editUMLDiagramToolStripMenuItem.Name = "editUMLDiagramToolStripMenuItem";
            editUMLDiagramToolStripMenuItem.Click += editUMLDiagramToolStripMenuItem_Click;

            //
            // OpenandEditinEAToolStripMenuItem
            //
            openandEditinEAToolStripMenuItem.Image = Resources.ea;
            resources.ApplyResources(openandEditinEAToolStripMenuItem, "openandEditinEAToolStripMenuItem");
            openandEditinEAToolStripMenuItem.Name = "openandEditinEAToolStripMenuItem";
            openandEditinEAToolStripMenuItem.Click += mnuViewInEA_Click;

            //
            // ToolStripSeparator7
            //
            toolStripSeparator7.Name = "toolStripSeparator7";
            resources.ApplyResources(toolStripSeparator7, "toolStripSeparator7");

            //
            // AddToolStripMenuItem
            //
            addToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            addNewPackageToolStripMenuItem,
            addNewUMLElementToolStripMenuItem,
            newDiagramToolStripMenuItem,
            toolStripSeparator16,
            addModelFromPatternToolStripMenuItem});
            addToolStripMenuItem.Name = "addToolStripMenuItem";
            resources.ApplyResources(addToolStripMenuItem, "addToolStripMenuItem");

            //
            // AddNewPackageToolStripMenuItem
            //
            addNewPackageToolStripMenuItem.Name = "addNewPackageToolStripMenuItem";
            resources.ApplyResources(addNewPackageToolStripMenuItem, "addNewPackageToolStripMenuItem");
            addNewPackageToolStripMenuItem.Click += addNewPackageToolStripMenuItem_Click;

            //
            // AddNewUMLElementToolStripMenuItem
            //
            addNewUMLElementToolStripMenuItem.Name = "addNewUMLElementToolStripMenuItem";
            resources.ApplyResources(addNewUMLElementToolStripMenuItem, "addNewUMLElementToolStripMenuItem");
            addNewUMLElementToolStripMenuItem.Click += addNewUMLElementToolStripMenuItem_Click;

            //
            // NewDiagramToolStripMenuItem
            //
            newDiagramToolStripMenuItem.Name = "newDiagramToolStripMenuItem";
            resources.ApplyResources(newDiagramToolStripMenuItem, "newDiagramToolStripMenuItem");
            newDiagramToolStripMenuItem.Click += newDiagramToolStripMenuItem_Click;

            //
            // ToolStripSeparator16
            //
            toolStripSeparator16.Name = "toolStripSeparator16";
            resources.ApplyResources(toolStripSeparator16, "toolStripSeparator16");

            //
            // AddModelFromPatternToolStripMenuItem
            //
            addModelFromPatternToolStripMenuItem.Name = "addModelFromPatternToolStripMenuItem";
            resources.ApplyResources(addModelFromPatternToolStripMenuItem, "addModelFromPatternToolStripMenuItem");
            addModelFromPatternToolStripMenuItem.Click += addModelFromPatternToolStripMenuItem_Click;

            //
            // ModelPackageToolStripMenuItem
            //
            modelPackageToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            toolStripMenuItem3,
            applyTransformToolStripMenuItem,
            toolStripSeparator11,
            manageBaselinesToolStripMenuItem,
            toolStripSeparator9,
            toolStripMenuItem2,
            exportXMIToolStripMenuItem,
            mnuImportDiagram,
            mnuSepProjectImports,
            importVisualStudioProjectsToolStripMenuItem,
            toolStripLinkVSProject,
            toolStripUnlinkVSProject,
            importVisualStudioReferencesToolStripMenuItem});
            modelPackageToolStripMenuItem.Name = "modelPackageToolStripMenuItem";
            resources.ApplyResources(modelPackageToolStripMenuItem, "modelPackageToolStripMenuItem");

            //
            // ToolStripMenuItem3
            //
            toolStripMenuItem3.DropDownItems.AddRange(new ToolStripItem[] {
            generateReportToolStripMenuItem,
            generateHTMLReportToolStripMenuItem});
            toolStripMenuItem3.Name = "toolStripMenuItem3";
            resources.ApplyResources(toolStripMenuItem3, "toolStripMenuItem3");

            //
            // GenerateReportToolStripMenuItem
            //
            generateReportToolStripMenuItem.Name = "generateReportToolStripMenuItem";
            resources.ApplyResources(generateReportToolStripMenuItem, "generateReportToolStripMenuItem");
            generateReportToolStripMenuItem.Click += generateReportToolStripMenuItem_Click;

            //
            // GenerateHTMLReportToolStripMenuItem
            //
            generateHTMLReportToolStripMenuItem.Name = "generateHTMLReportToolStripMenuItem";
            resources.ApplyResources(generateHTMLReportToolStripMenuItem, "generateHTMLReportToolStripMenuItem");
            generateHTMLReportToolStripMenuItem.Click += generateHTMLReportToolStripMenuItem_Click;

            //
            // ApplyTransformToolStripMenuItem
            //
            applyTransformToolStripMenuItem.Name = "applyTransformToolStripMenuItem";
            resources.ApplyResources(applyTransformToolStripMenuItem, "applyTransformToolStripMenuItem");
            applyTransformToolStripMenuItem.Click += applyTransformToolStripMenuItem_Click;

            //
            // ToolStripSeparator11
            //
            toolStripSeparator11.Name = "toolStripSeparator11";
            resources.ApplyResources(toolStripSeparator11, "toolStripSeparator11");

            //
            // ManageBaselinesToolStripMenuItem
            //
            manageBaselinesToolStripMenuItem.Name = "manageBaselinesToolStripMenuItem";
            resources.ApplyResources(manageBaselinesToolStripMenuItem, "manageBaselinesToolStripMenuItem");
            manageBaselinesToolStripMenuItem.Click += manageBaselinesToolStripMenuItem_Click;

            //
            // ToolStripSeparator9
            //
            toolStripSeparator9.Name = "toolStripSeparator9";
            resources.ApplyResources(toolStripSeparator9, "toolStripSeparator9");

            //
            // ToolStripMenuItem2
            //
            toolStripMenuItem2.Name = "toolStripMenuItem2";
            resources.ApplyResources(toolStripMenuItem2, "toolStripMenuItem2");
            toolStripMenuItem2.Click += importXMIToolStripMenuItem_Click;

            //
            // ExportXMIToolStripMenuItem
            //
            exportXMIToolStripMenuItem.Name = "exportXMIToolStripMenuItem";
            resources.ApplyResources(exportXMIToolStripMenuItem, "exportXMIToolStripMenuItem");
            exportXMIToolStripMenuItem.Click += exportXMIToolStripMenuItem_Click;

            //
            // MnuImportDiagram
            //
            mnuImportDiagram.Name = "mnuImportDiagram";
            resources.ApplyResources(mnuImportDiagram, "mnuImportDiagram");
            mnuImportDiagram.Click += mnuImportDiagram_Click;

            //
            // MnuSepProjectImports
            //
            mnuSepProjectImports.Name = "mnuSepProjectImports";
            resources.ApplyResources(mnuSepProjectImports, "mnuSepProjectImports");

            //
            // ImportVisualStudioProjectsToolStripMenuItem
            //
            importVisualStudioProjectsToolStripMenuItem.Name = "importVisualStudioProjectsToolStripMenuItem";
            resources.ApplyResources(importVisualStudioProjectsToolStripMenuItem, "importVisualStudioProjectsToolStripMenuItem");
            importVisualStudioProjectsToolStripMenuItem.Click += importVisualStudioProjects_Click;

            //
            // ToolStripLinkVSProject
            //
            toolStripLinkVSProject.Name = "toolStripLinkVSProject";
            resources.ApplyResources(toolStripLinkVSProject, "toolStripLinkVSProject");
            toolStripLinkVSProject.Click += LinkToVSProject;

            //
            // ToolStripUnlinkVSProject
            //
            toolStripUnlinkVSProject.Name = "toolStripUnlinkVSProject";
            resources.ApplyResources(toolStripUnlinkVSProject, "toolStripUnlinkVSProject");
            toolStripUnlinkVSProject.Click += UnlinkVSProject;

            //
            // importVisualStudioReferencesToolStripMenuItem
            //
            importVisualStudioReferencesToolStripMenuItem.Name = "importVisualStudioReferencesToolStripMenuItem";
            resources.ApplyResources(importVisualStudioReferencesToolStripMenuItem, "importVisualStudioReferencesToolStripMenuItem");
            importVisualStudioReferencesToolStripMenuItem.Click += importVisualStudioReferences_Click;

            //
            // VersionControlToolStripMenuItem
            //
            versionControlToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            configurePackageToolStripMenuItem,
            checkInBranchToolStripMenuItem,
            checkInToolStripMenuItem,
            checkOutToolStripMenuItem,
            undoCheckOutToolStripMenuItem,
            toolStripSeparator6,
            getLatestToolStripMenuItem,
            getAllLatestToolStripMenuItem,
            putLatestToolStripMenuItem,
            miSaveControlPackageTool,
            miLoadControlPackageTool,
            toolStripSeparator12,
            filePropertiesToolStripMenuItem,
            fileHistoryToolStripMenuItem,
            toolStripSeparator14,
            getPackageToolStripMenuItem,
            versionControlOptionsToolStripMenuItem,
            workOfflineToolStripMenuItem});
            versionControlToolStripMenuItem.Name = "versionControlToolStripMenuItem";
            resources.ApplyResources(versionControlToolStripMenuItem, "versionControlToolStripMenuItem");
            versionControlToolStripMenuItem.DropDownOpening += versionControlToolStripMenuItem_DropDownOpening;
            versionControlToolStripMenuItem.Click += versionControlToolStripMenuItem_Click;

            //
            // ConfigurePackageToolStripMenuItem
            //
            configurePackageToolStripMenuItem.Name = "configurePackageToolStripMenuItem";
            resources.ApplyResources(configurePackageToolStripMenuItem, "configurePackageToolStripMenuItem");
            configurePackageToolStripMenuItem.Click += configurePackageToolStripMenuItem_Click;

            //
            // CheckInBranchToolStripMenuItem
            //
            checkInBranchToolStripMenuItem.Name = "checkInBranchToolStripMenuItem";
            resources.ApplyResources(checkInBranchToolStripMenuItem, "checkInBranchToolStripMenuItem");
            checkInBranchToolStripMenuItem.Click += checkInBranchToolStripMenuItem_Click;

            //
            // CheckInToolStripMenuItem
            //
            checkInToolStripMenuItem.Name = "checkInToolStripMenuItem";
            resources.ApplyResources(checkInToolStripMenuItem, "checkInToolStripMenuItem");
            checkInToolStripMenuItem.Click += checkInToolStripMenuItem_Click;

            //
            // CheckOutToolStripMenuItem
            //
            checkOutToolStripMenuItem.Name = "checkOutToolStripMenuItem";
            resources.ApplyResources(checkOutToolStripMenuItem, "checkOutToolStripMenuItem");
            checkOutToolStripMenuItem.Click += checkOutToolStripMenuItem_Click;

            //
            // UndoCheckOutToolStripMenuItem
            //
            undoCheckOutToolStripMenuItem.Name = "undoCheckOutToolStripMenuItem";
            resources.ApplyResources(undoCheckOutToolStripMenuItem, "undoCheckOutToolStripMenuItem");
            undoCheckOutToolStripMenuItem.Click += undoCheckOutToolStripMenuItem_Click;

            //
            // ToolStripSeparator6
            //
            toolStripSeparator6.Name = "toolStripSeparator6";
            resources.ApplyResources(toolStripSeparator6, "toolStripSeparator6");

            //
            // GetLatestToolStripMenuItem
            //
            getLatestToolStripMenuItem.Name = "getLatestToolStripMenuItem";
            resources.ApplyResources(getLatestToolStripMenuItem, "getLatestToolStripMenuItem");
            getLatestToolStripMenuItem.Click += getLatestToolStripMenuItem_Click;

            //
            // GetAllLatestToolStripMenuItem
            //
            getAllLatestToolStripMenuItem.Name = "getAllLatestToolStripMenuItem";
            resources.ApplyResources(getAllLatestToolStripMenuItem, "getAllLatestToolStripMenuItem");
            getAllLatestToolStripMenuItem.Click += getAllLatestToolStripMenuItem_Click;

            //
            // PutLatestToolStripMenuItem
            //
            putLatestToolStripMenuItem.Name = "putLatestToolStripMenuItem";
            resources.ApplyResources(putLatestToolStripMenuItem, "putLatestToolStripMenuItem");
            putLatestToolStripMenuItem.Click += putLatestToolStripMenuItem_Click;

            //
            // miSaveControlPackageTool
            //
            miSaveControlPackageTool.Name = "miSaveControlPackageTool";
            resources.ApplyResources(miSaveControlPackageTool, "miSaveControlPackageTool");
            miSaveControlPackageTool.Click += miSaveControlPackageTool_Click;

            //
            // miLoadControlPackageTool
            //
            miLoadControlPackageTool.Name = "miLoadControlPackageTool";
            resources.ApplyResources(miLoadControlPackageTool, "miLoadControlPackageTool");
            miLoadControlPackageTool.Click += miLoadControlPackageTool_Click;

            //
            // ToolStripSeparator12
            //
            toolStripSeparator12.Name = "toolStripSeparator12";
            resources.ApplyResources(toolStripSeparator12, "toolStripSeparator12");

            //
            // FilePropertiesToolStripMenuItem
            //
            filePropertiesToolStripMenuItem.Name = "filePropertiesToolStripMenuItem";
            resources.ApplyResources(filePropertiesToolStripMenuItem, "filePropertiesToolStripMenuItem");
            filePropertiesToolStripMenuItem.Click += filePropertiesToolStripMenuItem_Click;

            //
            // FileHistoryToolStripMenuItem
            //
            fileHistoryToolStripMenuItem.Name = "fileHistoryToolStripMenuItem";
            resources.ApplyResources(fileHistoryToolStripMenuItem, "fileHistoryToolStripMenuItem");
            fileHistoryToolStripMenuItem.Click += fileHistoryToolStripMenuItem_Click;

            //
            // ToolStripSeparator14
            //
            toolStripSeparator14.Name = "toolStripSeparator14";
            resources.ApplyResources(toolStripSeparator14, "toolStripSeparator14");

            //
            // GetPackageToolStripMenuItem
            //
            getPackageToolStripMenuItem.Name = "getPackageToolStripMenuItem";
            resources.ApplyResources(getPackageToolStripMenuItem, "getPackageToolStripMenuItem");
            getPackageToolStripMenuItem.Click += getPackageToolStripMenuItem_Click;

            //
            // VersionControlOptionsToolStripMenuItem
            //
            versionControlOptionsToolStripMenuItem.Name = "versionControlOptionsToolStripMenuItem";
            resources.ApplyResources(versionControlOptionsToolStripMenuItem, "versionControlOptionsToolStripMenuItem");
            versionControlOptionsToolStripMenuItem.Click += versionControlOptionsToolStripMenuItem_Click;

            //
            // WorkOfflineToolStripMenuItem
            //
            workOfflineToolStripMenuItem.Name = "workOfflineToolStripMenuItem";
            resources.ApplyResources(workOfflineToolStripMenuItem, "workOfflineToolStripMenuItem");
            workOfflineToolStripMenuItem.Click += workOfflineToolStripMenuItem_Click;

            //
            // WebServicesToolStripMenuItem
            //
            webServicesToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            importWSDLToolStripMenuItem,
            generateWSDLToolStripMenuItem,
            toolStripSeparator8,
            importXSDToolStripMenuItem,
            generateXSDToolStripMenuItem});
            webServicesToolStripMenuItem.Name = "webServicesToolStripMenuItem";
            resources.ApplyResources(webServicesToolStripMenuItem, "webServicesToolStripMenuItem");

            //
            // ImportWSDLToolStripMenuItem
            //
            importWSDLToolStripMenuItem.Name = "importWSDLToolStripMenuItem";
            resources.ApplyResources(importWSDLToolStripMenuItem, "importWSDLToolStripMenuItem");
            importWSDLToolStripMenuItem.Click += importWSDLToolStripMenuItem_Click;

            //
            // GenerateWSDLToolStripMenuItem
            //
            generateWSDLToolStripMenuItem.Name = "generateWSDLToolStripMenuItem";
            resources.ApplyResources(generateWSDLToolStripMenuItem, "generateWSDLToolStripMenuItem");
            generateWSDLToolStripMenuItem.Click += generateWSDLToolStripMenuItem_Click;

            //
            // ToolStripSeparator8
            //
            toolStripSeparator8.Name = "toolStripSeparator8";
            resources.ApplyResources(toolStripSeparator8, "toolStripSeparator8");

            //
            // ImportXSDToolStripMenuItem
            //
            importXSDToolStripMenuItem.Name = "importXSDToolStripMenuItem";
            resources.ApplyResources(importXSDToolStripMenuItem, "importXSDToolStripMenuItem");
            importXSDToolStripMenuItem.Click += importXSDToolStripMenuItem_Click;

            //
            // GenerateXSDToolStripMenuItem
            //
            generateXSDToolStripMenuItem.Name = "generateXSDToolStripMenuItem";
            resources.ApplyResources(generateXSDToolStripMenuItem, "generateXSDToolStripMenuItem");
            generateXSDToolStripMenuItem.Click += generateXSDToolStripMenuItem_Click;

            //
            // EnterpriseArchitectToolStripMenuItem
            //
            enterpriseArchitectToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            synchronizeCodeToolStripMenuItem,
            SyncWithProjDirectoryStripMenuItem,
            toolStripSeparator4,
            importSourceDirectoryToolStripMenuItem,
            importBinaryModuleToolStripMenuItem,
            importDDLfromToolStripMenuItem,
            toolStripSeparator10,
            generatePackageSourceToolStripMenuItem,
            generateCodeToolStripMenuItem,
            generateDDLToolStripMenuItem});
            enterpriseArchitectToolStripMenuItem.Name = "enterpriseArchitectToolStripMenuItem";
            resources.ApplyResources(enterpriseArchitectToolStripMenuItem, "enterpriseArchitectToolStripMenuItem");

            //
            // SynchronizeCodeToolStripMenuItem
            //
            synchronizeCodeToolStripMenuItem.Name = "synchronizeCodeToolStripMenuItem";
            resources.ApplyResources(synchronizeCodeToolStripMenuItem, "synchronizeCodeToolStripMenuItem");
            synchronizeCodeToolStripMenuItem.Click += mnuSynchEAwithCode;

            //
            // SyncWithProjDirectoryStripMenuItem
            //
            SyncWithProjDirectoryStripMenuItem.Name = "SyncWithProjDirectoryStripMenuItem";
            resources.ApplyResources(SyncWithProjDirectoryStripMenuItem, "SyncWithProjDirectoryStripMenuItem");
            SyncWithProjDirectoryStripMenuItem.Click += SyncWithProjDirectory_Click;

            //
            // ToolStripSeparator4
            //
            toolStripSeparator4.Name = "toolStripSeparator4";
            resources.ApplyResources(toolStripSeparator4, "toolStripSeparator4");

            //
            // ImportSourceDirectoryToolStripMenuItem
            //
            importSourceDirectoryToolStripMenuItem.Name = "importSourceDirectoryToolStripMenuItem";
            resources.ApplyResources(importSourceDirectoryToolStripMenuItem, "importSourceDirectoryToolStripMenuItem");
            importSourceDirectoryToolStripMenuItem.Click += importSourceDirectoryToolStripMenuItem_Click;

            //
            // ImportBinaryModuleToolStripMenuItem
            //
            importBinaryModuleToolStripMenuItem.Name = "importBinaryModuleToolStripMenuItem";
            resources.ApplyResources(importBinaryModuleToolStripMenuItem, "importBinaryModuleToolStripMenuItem");
            importBinaryModuleToolStripMenuItem.Click += importBinaryModuleToolStripMenuItem_Click;

            //
            // ImportDDLfromToolStripMenuItem
            //
            importDDLfromToolStripMenuItem.Name = "importDDLfromToolStripMenuItem";
            resources.ApplyResources(importDDLfromToolStripMenuItem, "importDDLfromToolStripMenuItem");
            importDDLfromToolStripMenuItem.Click += importDDLfromToolStripMenuItem_Click;

            //
            // ToolStripSeparator10
            //
            toolStripSeparator10.Name = "toolStripSeparator10";
            resources.ApplyResources(toolStripSeparator10, "toolStripSeparator10");

            //
            // GeneratePackageSourceToolStripMenuItem
            //
            generatePackageSourceToolStripMenuItem.Name = "generatePackageSourceToolStripMenuItem";
            resources.ApplyResources(generatePackageSourceToolStripMenuItem, "generatePackageSourceToolStripMenuItem");
            generatePackageSourceToolStripMenuItem.Click += generatePackageSourceToolStripMenuItem_Click;

            //
            // GenerateCodeToolStripMenuItem
            //
            generateCodeToolStripMenuItem.Name = "generateCodeToolStripMenuItem";
            resources.ApplyResources(generateCodeToolStripMenuItem, "generateCodeToolStripMenuItem");
            generateCodeToolStripMenuItem.Click += mnuSynchCodeWithEA;

            //
            // GenerateDDLToolStripMenuItem
            //
            generateDDLToolStripMenuItem.Name = "generateDDLToolStripMenuItem";
            resources.ApplyResources(generateDDLToolStripMenuItem, "generateDDLToolStripMenuItem");
            generateDDLToolStripMenuItem.Click += generateDDLToolStripMenuItem_Click;

            //
            // miTFSPlaceHolder
            //
            miTFSPlaceHolder.DropDownItems.AddRange(new ToolStripItem[] {
            miTFSImportWorkItems,
            miSynchronizeWorkItemsToolStripMenuItem,
            exportElementToTFSToolStripMenuItem,
            mnuTeamServer,
            manageMappedFieldsToolStripMenuItem,
            manageTFSQueriesToolStripMenuItem});
            miTFSPlaceHolder.Name = "miTFSPlaceHolder";
            resources.ApplyResources(miTFSPlaceHolder, "miTFSPlaceHolder");

            //
            // miTFSImportWorkItems
            //
            miTFSImportWorkItems.Name = "miTFSImportWorkItems";
            resources.ApplyResources(miTFSImportWorkItems, "miTFSImportWorkItems");
            miTFSImportWorkItems.Click += miTFSImportWorkItems_Click;

            //
            // miSynchronizeWorkItemsToolStripMenuItem
            //
            miSynchronizeWorkItemsToolStripMenuItem.Name = "miSynchronizeWorkItemsToolStripMenuItem";
            resources.ApplyResources(miSynchronizeWorkItemsToolStripMenuItem, "miSynchronizeWorkItemsToolStripMenuItem");
            miSynchronizeWorkItemsToolStripMenuItem.Click += miSynchronizeWorkItemsToolStripMenuItem_Click;

            // exportElementToTFSToolStripMenuItem
            exportElementToTFSToolStripMenuItem.Name = "exportElementToTFSToolStripMenuItem";
            resources.ApplyResources(exportElementToTFSToolStripMenuItem, "exportElementToTFSToolStripMenuItem");
            exportElementToTFSToolStripMenuItem.Click += exportElementToTFSToolStripMenuItem_Click;

            //
            // mnuTeamServer
            //
            mnuTeamServer.Name = "mnuTeamServer";
            resources.ApplyResources(mnuTeamServer, "mnuTeamServer");
            mnuTeamServer.Click += mnuTeamServer_Click;

            //
            // manageMappedFieldsToolStripMenuItem
            //
            manageMappedFieldsToolStripMenuItem.Name = "manageMappedFieldsToolStripMenuItem";
            resources.ApplyResources(manageMappedFieldsToolStripMenuItem, "manageMappedFieldsToolStripMenuItem");
            manageMappedFieldsToolStripMenuItem.Click += manageMappedFieldsToolStripMenuItem_Click;

            //
            // manageTFSQueriesToolStripMenuItem
            //
            manageTFSQueriesToolStripMenuItem.Name = "manageTFSQueriesToolStripMenuItem";
            resources.ApplyResources(manageTFSQueriesToolStripMenuItem, "manageTFSQueriesToolStripMenuItem");
            manageTFSQueriesToolStripMenuItem.Click += manageTFSQueriesToolStripMenuItem_Click;

            //
            // ToolStripSeparator3
            //
            toolStripSeparator3.Name = "toolStripSeparator3";
            resources.ApplyResources(toolStripSeparator3, "toolStripSeparator3");

            //
            // ToolStripMIAttributes
            //
            toolStripMIAttributes.Name = "toolStripMIAttributes";
            resources.ApplyResources(toolStripMIAttributes, "toolStripMIAttributes");
            toolStripMIAttributes.Click += toolStripMIAttributes_Click;

            //
            // ToolStripMIOperations
            //
            toolStripMIOperations.Name = "toolStripMIOperations";
            resources.ApplyResources(toolStripMIOperations, "toolStripMIOperations");
            toolStripMIOperations.Click += toolStripMIOperations_Click;

            //
            // ToolStripSeparator6_VS
            //
            toolStripSeparator6_VS.Name = "toolStripSeparator6_VS";
            resources.ApplyResources(toolStripSeparator6_VS, "toolStripSeparator6_VS");

            //
            // LocateinClassViewToolStripMenuItem1
            //
            locateinClassViewToolStripMenuItem1.Name = "locateinClassViewToolStripMenuItem1";
            resources.ApplyResources(locateinClassViewToolStripMenuItem1, "locateinClassViewToolStripMenuItem1");
            locateinClassViewToolStripMenuItem1.Click += mnuLocateInClassView;

            //
            // LocateinSolutionExplorerToolStripMenuItem
            //
            locateinSolutionExplorerToolStripMenuItem.Name = "locateinSolutionExplorerToolStripMenuItem";
            resources.ApplyResources(locateinSolutionExplorerToolStripMenuItem, "locateinSolutionExplorerToolStripMenuItem");
            locateinSolutionExplorerToolStripMenuItem.Click += mnuLocateInSolution;

            //
            // LocateinObjectBrowserToolStripMenuItem
            //
            locateinObjectBrowserToolStripMenuItem.Name = "locateinObjectBrowserToolStripMenuItem";
            resources.ApplyResources(locateinObjectBrowserToolStripMenuItem, "locateinObjectBrowserToolStripMenuItem");
            locateinObjectBrowserToolStripMenuItem.Click += locateinObjectBrowserToolStripMenuItem_Click;

            //
            // ToolStripSeparator14VS
            //
            toolStripSeparator14VS.Name = "toolStripSeparator14VS";
            resources.ApplyResources(toolStripSeparator14VS, "toolStripSeparator14VS");

            //
            // OpenInClassDiagramToolStripMenuItem
            //
            openinClassDiagramToolStripMenuItem.Name = "openinClassDiagramToolStripMenuItem";
            resources.ApplyResources(openinClassDiagramToolStripMenuItem, "openinClassDiagramToolStripMenuItem");
            openinClassDiagramToolStripMenuItem.Click += mnuViewClassDiagram_Click;

            //
            // OpenInADDiagramToolStripMenuItem
            //
            openinADDiagramToolStripMenuItem.Name = "openinADDiagramToolStripMenuItem";
            resources.ApplyResources(openinADDiagramToolStripMenuItem, "openinADDiagramToolStripMenuItem");
            openinADDiagramToolStripMenuItem.Click += mnuViewAD_Click;

            //
            // ToolStripSeparator13
            //
            toolStripSeparator13.Name = "toolStripSeparator13";
            resources.ApplyResources(toolStripSeparator13, "toolStripSeparator13");

            //
            // ReloadBranchToolStripMenuItem
            //
            reloadBranchToolStripMenuItem.Name = "reloadBranchToolStripMenuItem";
            resources.ApplyResources(reloadBranchToolStripMenuItem, "reloadBranchToolStripMenuItem");
            reloadBranchToolStripMenuItem.Click += reloadBranchToolStripMenuItem_Click;

            //
            // ReloadUMLModelToolStripMenuItem
            //
            reloadUMLModelToolStripMenuItem.Name = "reloadUMLModelToolStripMenuItem";
            resources.ApplyResources(reloadUMLModelToolStripMenuItem, "reloadUMLModelToolStripMenuItem");
            reloadUMLModelToolStripMenuItem.Click += mnuReloadModel_Click;

            //
            // ReloadUMLModel
            //
            reloadUMLModel.Name = "reloadUMLModel";
            resources.ApplyResources(reloadUMLModel, "reloadUMLModel");
            reloadUMLModel.Click += mnuReloadUMLModelClick;

            //
            // ToolStripSeparatorBuild
            //
            toolStripSeparatorBuild.Name = "toolStripSeparatorBuild";
            resources.ApplyResources(toolStripSeparatorBuild, "toolStripSeparatorBuild");

            //
            // ToolStripVSProjectBuild
            //
            toolStripVSProjectBuild.Name = "toolStripVSProjectBuild";
            resources.ApplyResources(toolStripVSProjectBuild, "toolStripVSProjectBuild");
            toolStripVSProjectBuild.Click += OnVSProjectBuild;

            //
            // miCancelBuild
            //
            miCancelBuild.Name = "miCancelBuild";
            resources.ApplyResources(miCancelBuild, "miCancelBuild");
            miCancelBuild.Click += miCancelBuild_Click;

            //
            // ToolStripVSSolutionDebug
            //
            toolStripVSSolutionDebug.Name = "toolStripVSSolutionDebug";
            resources.ApplyResources(toolStripVSSolutionDebug, "toolStripVSSolutionDebug");
            toolStripVSSolutionDebug.Click += OnVSSolutionDebug;

            //
            // ToolStripVSSolutionRun
            //
            toolStripVSSolutionRun.Image = Resources.Play;
            resources.ApplyResources(toolStripVSSolutionRun, "toolStripVSSolutionRun");
            toolStripVSSolutionRun.Name = "toolStripVSSolutionRun";
            toolStripVSSolutionRun.Click += OnVSSolutionRun;

            //
            // miBreakAll
            //
            miBreakAll.Name = "miBreakAll";
            resources.ApplyResources(miBreakAll, "miBreakAll");
            miBreakAll.Click += miBreakAll_Click;

            //
            // miStopDebugging
            //
            miStopDebugging.Name = "miStopDebugging";
            resources.ApplyResources(miStopDebugging, "miStopDebugging");
            miStopDebugging.Click += miStopDebugging_Click;

            //
            // ToolStripSeparator5
            //
            toolStripSeparator5.Name = "toolStripSeparator5";
            resources.ApplyResources(toolStripSeparator5, "toolStripSeparator5");

            //
            // toolStripMenuUMLProperties
            //
            toolStripMenuUMLProperties.Image = Resources.Properties;
            resources.ApplyResources(toolStripMenuUMLProperties, "toolStripMenuUMLProperties");
            toolStripMenuUMLProperties.Name = "toolStripMenuUMLProperties";
            toolStripMenuUMLProperties.Click += toolStripMenuUMLProperties_Click;

            //
            // ToolStripSeparator15
            //
            toolStripSeparator15.Name = "toolStripSeparator15";
            resources.ApplyResources(toolStripSeparator15, "toolStripSeparator15");

            //
            // mDGOptionsToolStripMenuItem
            //
            mDGOptionsToolStripMenuItem.Name = "mDGOptionsToolStripMenuItem";
            resources.ApplyResources(mDGOptionsToolStripMenuItem, "mDGOptionsToolStripMenuItem");
            mDGOptionsToolStripMenuItem.Click += mDGOptionsToolStripMenuItem_Click;

            //
            // HelpMenuItem
            //
            HelpMenuItem.Name = "HelpMenuItem";
            resources.ApplyResources(HelpMenuItem, "HelpMenuItem");
            HelpMenuItem.Click += toolStripButtonHelp_Click;

            //
            // aboutToolStripMenuItem
            //
            aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            resources.ApplyResources(aboutToolStripMenuItem, "aboutToolStripMenuItem");
            aboutToolStripMenuItem.Click += mnuAbout_Click;

            //
            // TimerLoadUI
            //
            timerLoadUI.Enabled = true;
            timerLoadUI.Interval = 500;
            timerLoadUI.Tick += timerLoadUI_Tick;

            //
            // ContextMenuUnlicenced
            //
            contextMenuUnlicenced.Items.AddRange(new ToolStripItem[] {
            aboutEnterpriseArchitectToolStripMenuItem});
            contextMenuUnlicenced.Name = "contextMenuUnlicenced";
            resources.ApplyResources(contextMenuUnlicenced, "contextMenuUnlicenced");

            //
            // aboutEnterpriseArchitectToolStripMenuItem
            //
            aboutEnterpriseArchitectToolStripMenuItem.Image = Resources.ea;
            aboutEnterpriseArchitectToolStripMenuItem.Name = "aboutEnterpriseArchitectToolStripMenuItem";
            resources.ApplyResources(aboutEnterpriseArchitectToolStripMenuItem, "aboutEnterpriseArchitectToolStripMenuItem");
            aboutEnterpriseArchitectToolStripMenuItem.Click += mnuAbout_Click;

            //
            // TimerRefreshView
            //
            timerRefreshView.Interval = 500;
            timerRefreshView.Tick += timerRefreshView_Tick;

            //
            // ilAttOps
            //
            ilAttOps.ColorDepth = ColorDepth.Depth8Bit;
            resources.ApplyResources(ilAttOps, "ilAttOps");
            ilAttOps.TransparentColor = Color.Transparent;

            //
            // timerUpdateTree
            //
            timerUpdateTree.Enabled = true;
            timerUpdateTree.Interval = 500;
            timerUpdateTree.Tick += timerUpdateTree_Tick;

            //
            // toolStrip1
            //
            toolStrip1.GripStyle = ToolStripGripStyle.Hidden;
            toolStrip1.Items.AddRange(new ToolStripItem[] {
            tsbAttachProject,
            toolStripSeparator20,
            tsbViewInEA,
            tsbViewUML,
            toolStripSeparator17,
            tsbNewPackage,
            tsbNewDiagram,
            tsbNewElement,
            toolStripSeparator18,
            tsbProperties,
            toolStripSeparator19,
            tsbSearch,
            tsbForum,
            toolStripButtonHelp});
            resources.ApplyResources(toolStrip1, "toolStrip1");
            toolStrip1.Name = "toolStrip1";

            //
            // tsbAttachProject
            //
            tsbAttachProject.DisplayStyle = ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(tsbAttachProject, "tsbAttachProject");
            tsbAttachProject.Name = "tsbAttachProject";
            tsbAttachProject.Click += tsbAttachProject_Click;


            //
            // toolStripSeparator20
            //
            toolStripSeparator20.Name = "toolStripSeparator20";
            resources.ApplyResources(toolStripSeparator20, "toolStripSeparator20");

            //
            // tsbViewInEA
            //
            tsbViewInEA.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tsbViewInEA.Image = Resources.ea;
            resources.ApplyResources(tsbViewInEA, "tsbViewInEA");
            tsbViewInEA.Name = "tsbViewInEA";
            tsbViewInEA.Click += tsbViewInEA_Click;

            //
            // tsbViewUML
            //
            tsbViewUML.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tsbViewUML.Image = Resources.HTMLPage;
            resources.ApplyResources(tsbViewUML, "tsbViewUML");
            tsbViewUML.Name = "tsbViewUML";
            tsbViewUML.Click += tsbViewUML_Click;

            //
            // toolStripSeparator17
            //
            toolStripSeparator17.Name = "toolStripSeparator17";
            resources.ApplyResources(toolStripSeparator17, "toolStripSeparator17");

            //
            // tsbNewPackage
            //
            tsbNewPackage.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tsbNewPackage.Image = Resources.NewPackage;
            resources.ApplyResources(tsbNewPackage, "tsbNewPackage");
            tsbNewPackage.Name = "tsbNewPackage";
            tsbNewPackage.Click += tsbNewPackage_Click;

            //
            // tsbNewDiagram
            //
            tsbNewDiagram.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tsbNewDiagram.Image = Resources.NewDiagram;
            resources.ApplyResources(tsbNewDiagram, "tsbNewDiagram");
            tsbNewDiagram.Name = "tsbNewDiagram";
            tsbNewDiagram.Click += tsbNewDiagram_Click;

            //
            // tsbNewElement
            //
            tsbNewElement.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tsbNewElement.Image = Resources.NewElement;
            resources.ApplyResources(tsbNewElement, "tsbNewElement");
            tsbNewElement.Name = "tsbNewElement";
            tsbNewElement.Click += tsbNewElement_Click;

            //
            // toolStripSeparator18
            //
            toolStripSeparator18.Name = "toolStripSeparator18";
            resources.ApplyResources(toolStripSeparator18, "toolStripSeparator18");

            //
            // tsbProperties
            //
            tsbProperties.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tsbProperties.Image = Resources.Properties;
            resources.ApplyResources(tsbProperties, "tsbProperties");
            tsbProperties.Name = "tsbProperties";
            tsbProperties.Click += tsbProperties_Click;

            //
            // toolStripSeparator19
            //
            toolStripSeparator19.Name = "toolStripSeparator19";
            resources.ApplyResources(toolStripSeparator19, "toolStripSeparator19");

            //
            // tsbSearch
            //
            tsbSearch.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tsbSearch.Image = Resources.Search;
            resources.ApplyResources(tsbSearch, "tsbSearch");
            tsbSearch.Name = "tsbSearch";
            tsbSearch.Click += tsbSearch_Click;

            //
            // tsbForum
            //
            tsbForum.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tsbForum.Image = Resources.Forum;
            resources.ApplyResources(tsbForum, "tsbForum");
            tsbForum.Name = "tsbForum";
            tsbForum.Click += tsbForum_Click;

            //
            // toolStripButtonHelp
            //
            toolStripButtonHelp.DisplayStyle = ToolStripItemDisplayStyle.Image;
            toolStripButtonHelp.Image = Resources.Help;
            resources.ApplyResources(toolStripButtonHelp, "toolStripButtonHelp");
            toolStripButtonHelp.Name = "toolStripButtonHelp";
            toolStripButtonHelp.Click += toolStripButtonHelp_Click;

            //
            // TreeView1
            //
            treeView1.AsyncDataReceived = false;
            treeView1.ContextMenuStrip = ContextMenu1;
            resources.ApplyResources(treeView1, "treeView1");
            treeView1.HideSelection = false;
            treeView1.ImageList = imageList1;
            treeView1.Name = "treeView1";
            treeView1.BeforeExpand += treeView1_BeforeExpand;
            treeView1.ItemDrag += treeView1_ItemDrag;
            treeView1.BeforeSelect += treeView1_BeforeSelect;
            treeView1.AfterSelect += treeView1_AfterSelect;
            treeView1.KeyUp += treeView1_KeyUp;
            treeView1.MouseClick += treeView1_MouseClick;
            treeView1.MouseMove += treeView1_MouseMove;

            //
            // EAProjectControl
            //
            BackColor = SystemColors.ActiveCaptionText;
            Controls.Add(treeView1);
            Controls.Add(toolStrip1);
            Name = "EAProjectControl";
            resources.ApplyResources(this, "$this");
            Load += EAProjectControl_Load;
            ContextMenu1.ResumeLayout(false);
            contextMenuUnlicenced.ResumeLayout(false);
            toolStrip1.ResumeLayout(false);
            toolStrip1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion Component Designer generated code

        /// <summary>
        /// Four 32-bit fields in declaration order give the 16-byte rectangle layout RedrawWindow
        /// takes by reference. The fields are never set, so every RECT here is all zeros.
        /// </summary>
        private struct RECT
        {
            // ReSharper disable once NotAccessedField.Local - Win32 API Struct
            private int left;
            // ReSharper disable once NotAccessedField.Local - Win32 API Struct
            private int top;
            // ReSharper disable once NotAccessedField.Local - Win32 API Struct
            private int right;
            // ReSharper disable once NotAccessedField.Local - Win32 API Struct
            private int bottom;
        }
    }
}
