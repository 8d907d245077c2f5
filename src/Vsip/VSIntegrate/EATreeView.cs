/*
 * Shows a model tree delivered as XML in a WinForms TreeView and links its items to Visual Studio
 * projects, code and tool windows. LoadModelTree rebuilds the whole tree and RefreshNodeFromXML
 * rebuilds one branch. Both go through AddItToTree, which records each EATreeNode in m_Lookup
 * under its type and ID, and that key is later used to restore expansion and selection and to find
 * nodes named in replies. ExecuteCommand sends commands either synchronously to the repository's
 * CustomCommand, whose reply refreshes a given node, or over HTTP, where
 * client_DownloadDataCompleted applies the reply and sets AsyncDataReceived. Unloaded branches get
 * an expand button through the display-info notification handled in WndProc.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Net;
using System.IO;
using System.Runtime.InteropServices;

using EnvDTE;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;

using Microsoft.VisualStudio.Shell;

namespace Vsip.VSIntegrate
{
    /// <summary>
    /// The members cast Nodes, SelectedNode, Parent, FirstNode and NextNode straight to EATreeNode,
    /// so any plain TreeNode placed in this control makes those casts throw.
    /// </summary>
    public class EATreeView : TreeView
    {
        /// <summary>
        /// The values are distinct single bits (2, 4, 8, 0x10), so they can be tested or combined
        /// as flags.
        /// </summary>
        private enum ClassViewDropType
        {
            
            etNamespace = 2,
            etClass = 4,
            etMember = 8,
            etProject = 0x10
        }

        // Clipboard format to get the class view item
        const string ClassViewDropFormat = "Object Navigation Info Format";
        const string SolutionItem = "CF_VSSTGPROJECTITEMS";
        const string SolutionProject = "CF_VSREFPROJECTS";

        const int WM_CONTEXTMENU = 0x007B;      // right mouse click

        const int WM_LBUTTONDOWN = 0x0201;      // left mouse button
        const int WM_RBUTTONDOWN = 0x0204;      // right mouse button

        const int WM_LBUTTONUP = 0x0202;        // left mouse button
        const int WM_RBUTTONUP = 0x0205;        // right mouse button

        const int WM_KEYDOWN = 0x0100;          // key down
        const int WM_KEYUP = 0x0101;            // key up
        const int WM_CHAR = 0x0102;             // Char - any key

        /// <summary>
        /// The unsigned subtraction wraps on purpose: 0 - 400 gives 0xFFFFFE70, the negative
        /// notification base read as a uint so it can be compared with NMHDR.code.
        /// </summary>
        const uint TVN_FIRST = unchecked((uint)(0U - 400U));
        const uint TVN_GETDISPINFOA = TVN_FIRST - 3;
        /// <summary>
        /// Worked values: TVN_FIRST - 3 is 0xFFFFFE6D and TVN_FIRST - 52 is 0xFFFFFE3C. WndProc
        /// accepts both, so the ANSI and the Unicode form of the request reach the same handler.
        /// </summary>
        const uint TVN_GETDISPINFOW = TVN_FIRST - 52;

        /// <summary>
        /// Mask bit in the display-info request saying that only the child count is wanted;
        /// OnDispInfoNotification acts only when the mask equals exactly this bit.
        /// </summary>
        const uint TVIF_CHILDREN = 0x00000040;

        private const int WM_USER = 0x400;
        private const int WM_COMMAND = 0x0111;
        /// <summary>
        /// WinForms sends a control's own notifications back to it with this offset added: 0x400 +
        /// 0x1C00 = 0x2000, so a reflected WM_NOTIFY arrives as 0x204E.
        /// </summary>
        private const int WM_REFLECT = WM_USER + 0x1C00;
        private const int WM_NOTIFY = 0x4E;

        /// <summary>
        /// Only code is read from this header, to pick out the display-info requests before the
        /// larger NMTVDISPINFO is marshalled.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct NMHDR
        {
            public UInt32 hwndFrom;
            public UInt32 idFrom;
            public UInt32 code;			// NM_ code
        }

        /// <summary>
        /// Lays the notification header and the item fields out flat in one sequential struct, so a
        /// single PtrToStructure call reads the header, the item handle and the requested fields
        /// together, and StructureToPtr writes them back the same way.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct NMTVDISPINFO
        {
            public UInt32 hwndFrom;
            public UInt32 idFrom;
            public UInt32 code;			// NM_ code
            public UInt32 mask;			// DUMMYUNIONNAME
            public IntPtr hItem;		// DUMMYUNIONNAME
            public UInt32 state;		// DUMMYUNIONNAME
            public UInt32 stateMask;
            public IntPtr pszText;
            public int cchTextMax;
            public int iImage;
            public int iSelectedImage;
            /// <summary>
            /// The only field this control writes back; a nonzero value tells the tree the item has
            /// children.
            /// </summary>
            public int cChildren;
            public IntPtr lParam;
        }

        // To highlight the node currently being dragged over
        private EATreeNode m_CurrentNode;
        /// <summary>
        /// The node last highlighted as a drop target; ResetDropNode restores its colours and
        /// forgets it.
        /// </summary>
        private EATreeNode m_DropNode;

        /// <summary>
        /// Cleared by ExecuteCommand before an asynchronous request and set again at the end of
        /// client_DownloadDataCompleted, whether the reply was handled or failed.
        /// </summary>
        private bool m_bAsyncDataReceived = false;

        /// <summary>
        /// Maps a node's type and ID to its tree node. AddItToTree fills it, LoadModelTree and
        /// Clear empty it, and ClearLookupsForNode prunes it. Both fields are part of the key, so a
        /// package and an element with the same numeric ID stay separate.
        /// </summary>
        internal Dictionary<EATreeNode.NodeID, EATreeNode> m_Lookup =
                    new Dictionary<EATreeNode.NodeID, EATreeNode>();

        /// <summary>
        /// Holds GUID strings, not NodeIDs. ClearLookupsForNode records expanded nodes here before
        /// a branch is rebuilt, AddItToTree re-expands package-like nodes whose GUID is listed, and
        /// RefreshNodeFromXML empties it once the rebuild is done.
        /// </summary>
        private ArrayList m_listExpanded = new ArrayList();

     
        public EATreeView()
        {
        }

        /// <summary>
        /// Lets other code read or reset the completion flag of the last asynchronous command.
        /// </summary>
        public bool AsyncDataReceived
        {
            get
            {
                return m_bAsyncDataReceived;
            }
            set
            {
                m_bAsyncDataReceived = value;
            }
        }

        /// <summary>
        /// Either runs a licence check or refreshes the work item view, depending on the selected
        /// node. base.OnAfterSelect runs only after that work, so AfterSelect subscribers see the
        /// updated state, and it is skipped when the work throws, because the catch logs and
        /// returns.
        /// </summary>
        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            try
            {
                m_CurrentNode = (EATreeNode)e.Node;

                // A node whose text equals the no-licence placeholder acts as a trigger. The main
                // window handle is passed to the repository call, and then the licence is checked
                // again.
                if (m_CurrentNode.Text == LanguageMap.NO_VALID_LICENSE)
                {
                    int rc;
                    int parentHwnd = ((EnvDTE.DTE)((EnvDTE.DTE)VSIntegrate.theDTE).Application).MainWindow.HWnd.ToInt32();
                    ((EA.IDualRepository)VSIntegrate.theEARepository).__TempDebug(parentHwnd, default(DateTime), out rc);

                    // A result of 0 keeps the loader in its no-licence state and -1 marks it
                    // licensed with both views open; any other value changes nothing.
                    int licenseCheck = EALoader.CheckLicence();

                    if (licenseCheck == 0)
                    {
                        VSIntegrate.theLoader.SetDestination(EALoader.Destination.dstEANoValidLicense);
                    }
                    else // Shouldn't be possible any other way
                        if (licenseCheck == -1)
                        {
                            VSIntegrate.theLoader.SetDestination(EALoader.Destination.dstEALoadedWithBothViewsOpen);

                            VSIntegrate.theLoader.m_bIsLicensed = true;
                        }
                }
                else
                {
                    // For ordinary nodes, the project list is rescanned only when it is empty, so
                    // event handlers are registered once and not on every selection.
                    EAProjectControl.theInstance.RefreshWorkItemView();

                    // If the current solution is empty, scan all the projects in the solution and 
                    // register event handlers
                    if (VSIntegrate.theSolution.m_Projects.Count == 0)
                    {
                        VSIntegrate.theSolution.RefreshProjects();
                    }
                }

                base.OnAfterSelect(e);
            }
            catch (Exception E)
            {
                Exceptions.Error(E);
            }
        }

        /// <summary>
        /// Builds one EATreeNode from an XML element, adds it under ParentNodes and recurses into
        /// the element's child elements, so the whole subtree is built depth first. Failures are
        /// logged and end work on this element and its subtree only; the caller's loop over
        /// siblings goes on.
        /// </summary>
        private void AddItToTree(XmlElement SourceNode, TreeNodeCollection ParentNodes)
        {
            try
            {
                EATreeNode.NodeID ID;

                // GetAttribute returns an empty string for a missing attribute, and
                // Convert.ToInt32 throws on that. A missing NodeType or NodeID therefore ends this
                // call before the node is added.
                ID.Type = (EATreeNode.EnumNodeType)Convert.ToInt32(SourceNode.GetAttribute("NodeType"));
                ID.ID = Convert.ToInt32(SourceNode.GetAttribute("NodeID"));

                EATreeNode newNode = new EATreeNode(ID);

                // Builds the display text from Level, Stereotype and Name. For example Level "2",
                // Stereotype "entity" and Name "Order" give "2: «entity» Order". An empty Level
                // adds no prefix.
                string level = SourceNode.GetAttribute("Level");

                if (!string.IsNullOrEmpty(level))
                {
                    level += ": ";
                }

                if (SourceNode.GetAttribute("Stereotype").Length > 0)
                    newNode.m_strStereotype = "«" + SourceNode.GetAttribute("Stereotype") + "» ";
                newNode.ElementName = SourceNode.GetAttribute("Name");
                newNode.Text = level + newNode.m_strStereotype + newNode.ElementName;
                newNode.ImageIndex = Convert.ToInt32(SourceNode.GetAttribute("ImageID"));

                newNode.m_Guid = SourceNode.GetAttribute("GUID");

                newNode.SelectedImageIndex = newNode.ImageIndex;
                newNode.m_bIsNamespace = SourceNode.GetAttribute("IsNamespace") == "1";

                // Duplicate IDs are allowed: the later node replaces the earlier one in m_Lookup,
                // while both stay in the tree.
                if (!m_Lookup.ContainsKey(ID))
                {
                    m_Lookup.Add(ID, newNode);
                }
                else
                {
                    m_Lookup[ID] = newNode;
                }

                // The node must be in the tree before the overlay and expand calls below run, and
                // before its children are added, because the leaf branch reads newNode.Parent.
                ParentNodes.Add(newNode);

                // A missing Status attribute throws here, after the node is already in the tree,
                // so that node then appears without its children.
                UInt32 status = Convert.ToUInt32(SourceNode.GetAttribute("Status"));

                if (status > 0)
                {
                    newNode.SetOverlayImage(status);
                }

                // For namespace nodes, overlay 9 is used when the connected project's package GUID
                // equals this node's GUID, and overlay 10 otherwise, including when no project is
                // connected.
                if (newNode.m_bIsNamespace) // No package
                {
                    VSProject proj = newNode.GetConnectedVSProject();

                    if (proj != null && proj.m_EAPackageGuid == newNode.m_Guid)
                    {
                        newNode.SetOverlayImage(9);
                    }
                    else
                    {
                        newNode.SetOverlayImage(10);
                    }
                }

                // Each child element becomes a child node. The cast assumes every child node of
                // the element is an XmlElement.
                foreach (XmlElement child in SourceNode.ChildNodes)
                {
                    AddItToTree(child, newNode.Nodes);
                }
                //If we are a view or package we always need a plus
                if (newNode.EANodeType == EATreeNode.EnumNodeType.ntViewNode || newNode.EANodeType == EATreeNode.EnumNodeType.ntRootNode || newNode.EANodeType == EATreeNode.EnumNodeType.ntPackageNode)
                {
                    // Package-like nodes count as loaded only when the XML carried their children.
                    // Otherwise m_bIsLoaded stays unset, and OnDispInfoNotification reports a
                    // child so the node can still be expanded.
                    if (SourceNode.ChildNodes.Count > 0)
                    {
                        newNode.m_bIsLoaded = true;
                    }
                    newNode.SetPackageItemFlags();

                    // Expansion is restored here by GUID for branches rebuilt through
                    // RefreshNodeFromXML; LoadModelTree restores by NodeID instead.
                    if (m_listExpanded.Contains(newNode.m_Guid))
                    {
                        newNode.Expand();
                    }
                }
                else
                {
                    // A leaf updates its container's flags, because the container's m_bIsLoaded
                    // and item flags depend on it now having children.
                    EATreeNode parent = (EATreeNode)newNode.Parent;

                    if (parent != null)
                    {
                        if (parent.EANodeType == EATreeNode.EnumNodeType.ntViewNode || parent.EANodeType == EATreeNode.EnumNodeType.ntRootNode || parent.EANodeType == EATreeNode.EnumNodeType.ntPackageNode)
                        {
                            if (parent.Nodes.Count > 0)
                            {
                                parent.m_bIsLoaded = true;
                            }
                            parent.SetPackageItemFlags();
                        }
                    }
                }
            }
            catch (Exception E)
            {
                Exceptions.Error(E);
            }
        }

        /// <summary>
        /// Records the NodeID of each expanded node in treeChild and recurses only into expanded
        /// nodes, so expanded nodes inside a collapsed branch are not recorded.
        /// </summary>
        private void LoopTreeChild(ref System.Collections.ArrayList aryExp, TreeNodeCollection treeChild)
        {
            foreach (TreeNode nod in treeChild)
            {
                EATreeNode enod = (EATreeNode)nod;

                if (enod.IsExpanded)
                {
                    EATreeNode.NodeID ID;
                    ID.ID = enod.EANodeID;
                    ID.Type = enod.EANodeType;

                    aryExp.Add(ID);
                    if (enod.FirstNode != null)
                        LoopTreeChild(ref aryExp, enod.Nodes);
                }
            }
        }

        /// <summary>
        /// Rebuilds the whole tree from a document whose ROOT element holds the top-level items.
        /// Selection and expansion are saved as NodeIDs before the nodes are discarded and then
        /// looked up again in the refilled m_Lookup. Any failure is logged, and painting is resumed
        /// in finally.
        /// </summary>
        public void LoadModelTree(XmlDocument doc)
        {
            // Call static Class to clean and load tree
            try
            {
                VSIntegrate.theTreeView.BeginUpdate();

                // A default NodeID has ID 0. The restore step further down treats ID 0 as meaning
                // no selection.
                EATreeNode.NodeID SelectedNodeID = new EATreeNode.NodeID();

                //store the selected node, so that we can reselect after the tree is rebuilt
                if (SelectedNode != null)
                {
                    SelectedNodeID.ID = ((EATreeNode)SelectedNode).EANodeID;
                    SelectedNodeID.Type = ((EATreeNode)SelectedNode).EANodeType;
                }

                // IDs are stored rather than node references, because every node is recreated and
                // old references would point at discarded nodes.
                ArrayList aryExpanded = new ArrayList();

                //store the nodes that are currently expanded, so that we can reexpand the tree after 
                // the tree is rebuilt.
                foreach (TreeNode nod in Nodes)
                {
                    EATreeNode enod = (EATreeNode)nod;

                    if (enod.IsExpanded)
                    {
                        EATreeNode.NodeID ID;
                        ID.ID = enod.EANodeID;
                        ID.Type = enod.EANodeType;

                        aryExpanded.Add(ID);
                        if (enod.FirstNode != null)
                            LoopTreeChild(ref aryExpanded, enod.Nodes);
                    }
                }

                // m_Lookup is cleared together with the nodes so that it holds only the nodes
                // AddItToTree is about to create.
                Nodes.Clear();
                m_Lookup.Clear();


                // If the document has no ROOT element, SelectSingleNode returns null, and the
                // resulting exception is logged by the outer catch with the tree already emptied.
                for (XmlElement Source = (XmlElement)doc.SelectSingleNode("ROOT").FirstChild; Source != null; Source = (XmlElement)Source.NextSibling)
                {
                    AddItToTree(Source, Nodes);
                }

                // The first top-level node is always expanded, whether or not it was expanded
                // before.
                if (TopNode != null)
                {
                    TopNode.Expand();
                }

                //reset the expansion of the tree nodes
                foreach (EATreeNode.NodeID ID in aryExpanded)
                {
                    try
                    {
                        // The Dictionary indexer throws for an ID that is no longer in the model,
                        // and the empty catch skips that entry so the other expansions are still
                        // restored.
                        EATreeNode Node = m_Lookup[ID];
                        if (Node != null)
                        {
                            Node.Expand();
                        }

                    }
                    catch //will throw and excpetion when node has moved, ignore it.
                    {
                    }
                }

                // next select previously selected node
                if (SelectedNodeID.ID != 0)
                {
                    try
                    {
                        // Selects the node with the saved ID if it still exists and scrolls it
                        // into view; a missing ID throws and is ignored.
                        EATreeNode Node = m_Lookup[SelectedNodeID];
                        if (Node != null)
                        {
                            SelectedNode = Node;
                            SelectedNode.EnsureVisible();
                        }
                    }
                    catch //will throw and excpetion when node has moved, ignore it.
                    {
                    }
                }
            }
            catch (Exception E)
            {
                Exceptions.Error(E);
            }
            finally
            {
                // Runs on every path, so the earlier BeginUpdate is always balanced.
                VSIntegrate.theTreeView.EndUpdate();
            }
        }

        /// <summary>
        /// Asks the repository for a fresh copy of a branch and rebuilds the node from the reply. A
        /// null argument means the selected node, and a diagram node is replaced by its nearest
        /// non-diagram ancestor.
        /// </summary>
        public void LoadModelBranch(EATreeNode nEA)
        {
            if (nEA == null)
            {
                nEA = (EATreeNode)SelectedNode;
            }

            // Walks up past nested diagrams. If only diagrams lie above, nEA ends as null and
            // nothing is sent.
            if (nEA.EANodeType == EATreeNode.EnumNodeType.ntDiagramNode)
            {
                while (nEA != null && nEA.EANodeType == EATreeNode.EnumNodeType.ntDiagramNode)
                {
                    nEA = (EATreeNode)nEA.Parent;
                }
            }

            EATreeNode n = nEA;

            if (n != null)
            {
                string command = "";

                // Containers request "ModelBranch=<id>" and class nodes "ModelElement=<id>". Other
                // types leave the command empty, so no call is made.
                if (n.EANodeType == EATreeNode.EnumNodeType.ntPackageNode || n.EANodeType == EATreeNode.EnumNodeType.ntViewNode || n.EANodeType == EATreeNode.EnumNodeType.ntRootNode)
                {
                    command = "ModelBranch=" + n.EANodeID.ToString();
                }
                else
                    if (n.EANodeType == EATreeNode.EnumNodeType.ntClassNode)
                    {
                        command = "ModelElement=" + n.EANodeID.ToString();
                    }

                if (!string.IsNullOrEmpty(command))
                {
                    // Sent synchronously with n as the refresh target, so the reply replaces n's
                    // children before this method returns.
                    ExecuteCommand(VSIntegrate.thePackage.GetBaseURL() + command, n, false);
                }
            }
        }

        /// <summary>
        /// Climbs from the selection to the nearest package or view node (root nodes are not
        /// matched) and reloads that branch synchronously.
        /// </summary>
        internal void LoadModelPackageBranch()
        {
            EATreeNode n = (EATreeNode)SelectedNode;

            if (n != null)
            {
                while (n != null && n.EANodeType != EATreeNode.EnumNodeType.ntPackageNode && n.EANodeType != EATreeNode.EnumNodeType.ntViewNode)
                {
                    n = (EATreeNode)n.Parent;
                }

                if (n != null)
                {
                    string command = "ModelBranch=" + n.EANodeID.ToString();
                    ExecuteCommand(VSIntegrate.thePackage.GetBaseURL() + command, n, false);
                }
            }
        }

        /// <summary>
        /// Lets other code run the double-click action. Passing null is harmless because the
        /// override below never reads e.
        /// </summary>
        internal void ProcessDoubleClick()
        {
            OnDoubleClick(null);
        }

        /// <summary>
        /// Attribute and operation nodes first try to open their source; diagram nodes open in the
        /// diagram tool window; everything else falls through to ShowUMLView. base.OnDoubleClick is
        /// not called, so DoubleClick subscribers are not raised by this control.
        /// </summary>
        protected override void OnDoubleClick(EventArgs e)
        {
            try
            {
                EATreeNode nod = (EATreeNode)SelectedNode;

                if (nod == null)
                {
                    return;
                }

                // The source lookup is tried only when an enclosing container is linked to a
                // project. If the lookup fails, control falls through to ShowUMLView.
                if (nod.EANodeType == EATreeNode.EnumNodeType.ntAtNode || nod.EANodeType == EATreeNode.EnumNodeType.ntOpNode)
                {
                    if (GetVSProject(nod) != null)
                    {
                        if (FindSelectedNodeInSource())
                        {
                            return;
                        }
                    }
                }
                else if (nod.EANodeType == EATreeNode.EnumNodeType.ntDiagramNode)
                {
                    try
                    {
                        IVsWindowFrame wf = null;
                        // The last argument false means an existing window is found but none is
                        // created. When the window does not exist yet, nothing is shown and the
                        // method still returns.
                        ToolWindowPane win = VSIntegrate.thePackage.FindToolWindow(typeof(EAEditDiagramView), 0, false);
                        if (win != null && win.Frame != null)
                        {
                            wf = (IVsWindowFrame)win.Frame;
                        }

                        if (wf != null)
                        {
                            EAEditDiagramView.GetView().SetRepository(VSIntegrate.theEARepository);

                            // Switch view to new diagram
                            EAEditDiagramView.GetView().SetCurrentDiagram(nod.EANodeID);

                            wf.Show();
                        }

                    }
                    catch (Exception)
                    {
                        MessageBox.Show(LanguageMap.ERROR_CREATE_EAVIEWER, LanguageMap.ERROR_CREATE_EAVIEWER_HEAD, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }

                    return;
                }

                // ShowUMLView acts only on diagram and class nodes, so for attribute and operation
                // nodes this call has no effect.
                ShowUMLView();
            }
            catch (Exception E)
            {
                Exceptions.Error(E);
            }
        }

        /// <summary>
        /// Sends "Diagram=&lt;id&gt;" or "Element=&lt;id&gt;" for the selected node to the
        /// package's click handler; for example class 17 gives "Element=17". Other node types are
        /// ignored.
        /// </summary>
        public void ShowUMLView()
        {
            m_CurrentNode = (EATreeNode)SelectedNode;

            if (m_CurrentNode == null)
            {
                return;
            }
            try
            {
                switch (m_CurrentNode.EANodeType)
                {
                    case EATreeNode.EnumNodeType.ntDiagramNode:
                        {
                            string strCommand = string.Format("Diagram={0}", m_CurrentNode.EANodeID);
                            VSIntegrate.thePackage.DealWithClick(strCommand);

                            break;
                        }
                    case EATreeNode.EnumNodeType.ntClassNode:
                        {
                            string strCommand = string.Format("Element={0}", m_CurrentNode.EANodeID);
                            VSIntegrate.thePackage.DealWithClick(strCommand);

                            break;
                        }
                }
            }
            catch (Exception E)
            {
                Exceptions.Error(E);
            }
        }

        /// <summary>
        /// Restores the default colours on the highlighted drop target, if there is one, and then
        /// forgets it, so a second call does nothing.
        /// </summary>
        private void ResetDropNode()
        {
            // Set original  back color back on the last node dragged over
            if (m_DropNode != null)
            {
                m_DropNode.BackColor = SystemColors.HighlightText;
                m_DropNode.ForeColor = SystemColors.ControlText;
            }
            m_DropNode = null;
        }

        [System.Runtime.InteropServices.DllImport("User32", EntryPoint = "IsWindowVisible")]
        static unsafe extern int IsWindowVisible(int hwnd);

        /// <summary>
        /// Two 32-bit integers in order, matching the native POINT that WindowFromPoint takes by
        /// value.
        /// </summary>
        public struct POINT
        {
            public int X;
            public int Y;
        }

        [DllImport("user32.dll")]
        static unsafe extern IntPtr WindowFromPoint(POINT Point);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetWindowText(IntPtr hWnd, StringBuilder buf, int cch);

        [DllImport("user32")]
        private static extern int GetParent(int hWnd);

        [DllImport("user32.dll")]
        static extern int SendMessage(int hWnd, // handle to destination window 
          uint Msg, // message 
          int wParam, // first message parameter 
          int lParam // second message parameter 
        );

        //SetForegroundWindow
        [DllImport("user32")]
        private static extern int SetForegroundWindow(int hWnd);

        IntPtr m_hWnd = IntPtr.Zero;

        /// <summary>
        /// Finds the Visual Studio window under a point given in this control's client coordinates.
        /// A document window is matched by caption, and a tool window is matched by a known pair of
        /// caption and inner window text. Returns true with the window, a display name and the raw
        /// handle, or false when nothing matches or an error is logged.
        /// </summary>
        private bool GetVSWindowFromPoint(System.Drawing.Point ptClient, out EnvDTE.Window wTarget, out string windowName, out IntPtr hWnd)
        {
            wTarget = null;
            windowName = "";
            hWnd = IntPtr.Zero;

            try
            {
                // WindowFromPoint needs screen coordinates, so the client point is converted
                // first.
                System.Drawing.Point ptScreen = new System.Drawing.Point(ptClient.X, ptClient.Y);
                ptScreen = PointToScreen(ptScreen);

                IntPtr hwnd = WindowFromPoint(new POINT { X = ptScreen.X, Y = ptScreen.Y });

                // For packages and Views, hwnd will be MainWindow
                // Diagrams etc are not, but are X windows, which is childened
                // to MainWindow

                hWnd = hwnd;
                StringBuilder winName = new StringBuilder(255);

                // sometimes the window that comes up is just a internal window
                // so we need to iterate up until the window caption appears
                while (hwnd != IntPtr.Zero && winName.Length == 0)
                {
                    // Windows without a caption are skipped by moving to the parent until some
                    // window has text or the chain ends at a zero handle. Titles are read into a
                    // 255-character buffer.
                    GetWindowText(hwnd, winName, 255);

                    if (winName.Length == 0)
                    {
                        hwnd = (IntPtr)GetParent((int)hwnd);
                    }
                }

                // Trailing asterisks are stripped, so "Form1.cs*" matches a document captioned
                // "Form1.cs".
                string name = winName.ToString().TrimEnd('*');
                foreach (EnvDTE.Window w in VSIntegrate.theDTE.Windows)
                {
                    int nX = ptScreen.X;
                    int nY = ptScreen.Y;
                    // VsConfigPackageDesignerDocData, Microsoft.VSIPDesigner - WindowFromPoint returns the page, but can not find the parent.
                    if (w.Type == vsWindowType.vsWindowTypeDocument && name.CompareTo(w.Caption) == 0)
                    {
                        // A document match stops the search. Its name is replaced with a fixed
                        // label when its ObjectKind equals one of the four listed GUID strings.
                        wTarget = w;
                        windowName = w.Caption;
                        if (w.ObjectKind.ToString().CompareTo("{59B0B277-7DDF-4E36-A3ED-02DAC5B9E2FA}") == 0)
                        {
                            windowName = "Class Diagram";
                        }
                        if (w.ObjectKind.ToString().CompareTo("{5A1FF380-5684-4D47-8E04-BDED2D53DCA4}") == 0)
                        {
                            windowName = "Application Diagram";
                        }
                        if (w.ObjectKind.ToString().CompareTo("{E8EC43B6-E0E3-4D67-A19C-15B4FB138E04}") == 0)
                        {
                            windowName = "System diagram";
                        }
                        if (w.ObjectKind.ToString().CompareTo("{222AC579-87F1-44CE-AE8C-B7D95931ED9F}") == 0)
                        {
                            windowName = "Logical Datacenter diagram";
                        }

                        break;
                    }
                    else if (nX > w.Left && nX < w.Left + w.Width && nY > w.Top && nY < w.Top + w.Height)
                    {
                        // Tool windows qualify only when the point lies strictly inside their
                        // bounds and the caption and the inner window text form one of the listed
                        // pairs, because the inner window text usually differs from the tool
                        // window caption.
                        if ((w.Caption.CompareTo("Class View") == 0 && (name.CompareTo("VsClassViewTypesPane") == 0 || name.CompareTo("VsClassViewMembersPane") == 0)) ||
                            (name.CompareTo("Team Explorer") == 0 && w.Caption.CompareTo("Team Explorer") == 0) ||
                            (name.CompareTo("PropertyGridView") == 0 && w.Caption.CompareTo("Properties") == 0) ||
                            (name.CompareTo("Server Explorer") == 0 && w.Caption.CompareTo("Server Explorer") == 0))
                        {
                            wTarget = w;
                            windowName = w.Caption;

                            break;
                        }
                    }
                }
            }
            catch (Exception e1)
            {
                Exceptions.Warning(e1);
            }
            // True exactly when a target was assigned; exceptions are logged as warnings and leave
            // the target null.
            return (wTarget != null);
        }

        /// <summary>
        /// Asks the Class View to navigate to the node's code element. A VSOBJECTINFO is filled
        /// from the node's class, member, namespace and project names and the library GUID for the
        /// project language. Returns true only when NavigateTo reports S_OK, and false when no
        /// project is connected or an error is logged.
        /// </summary>
        public bool LocateInClassView(EATreeNode node)
        {
            try
            {
                VSProject proj = node.GetConnectedVSProject();
                if (proj == null)
                {
                    return false;
                }

                Guid gProjGuid = Guid.Empty;
                // LangToGuid returns a GUID string for the project's language name, and the string
                // is parsed into a Guid here.
                gProjGuid = new Guid(LangToGuid(proj.Language));
                string nspace = GetNamespaceForLookup(proj, node);

                unsafe
                {
                    VSOBJECTINFO[] pObjInfo = new VSOBJECTINFO[1];
                    pObjInfo[0].pszClassName = node.GetCodeName();
                    pObjInfo[0].pszMemberName = node.GetCodeMember(proj);

                    // pguidLib points at the local Guid on the stack. The pointer is valid only
                    // inside this method, which is enough because NavigateTo is called before it
                    // returns.
                    pObjInfo[0].pguidLib = new IntPtr((void*)&gProjGuid);
                    pObjInfo[0].pszNspcName = nspace;
                    pObjInfo[0].pszLibName = node.GetCodeProject();

                    IVsClassView ivsCV = (IVsClassView)VSIntegrate.thePackage.GetAService(typeof(IVsClassView));

                    int hrCV = ivsCV.NavigateTo(pObjInfo, 0);

                    return (hrCV == VSConstants.S_OK);
                }
            }
            catch (Exception EG)
            {
                Exceptions.Warning(EG);
            }

            return false;
        }

        /// <summary>
        /// Maps "VBNet" and "C++" to their own fixed GUID strings. Every other language name,
        /// including null, gets the third.
        /// </summary>
        private string LangToGuid(string language)
        {
            if (language == "VBNet")
            {
                return "{414AC972-9829-4B6A-A8D7-A08152FEB8AA}";
            }
            else
                if (language == "C++")
                {
                    return "{6C1AC90E-09FC-4F23-90FF-87F8CFC2A445}";
                }
            return "{58F1BAD0-2288-45b9-AC3A-D56398F7781D}";
        }

        /// <summary>
        /// Returns the node's code namespace without trailing dots. For VB.NET projects the
        /// project's RootNamespace is put in front: with root "App" and namespace "Model." the
        /// result is "App.Model", and an empty namespace gives just "App". A null node gives "".
        /// </summary>
        private string GetNamespaceForLookup(VSProject proj, EATreeNode node)
        {
            if (node == null)
            {
                return "";
            }

            string nspace = node.GetCodeNamespace();
            // Trimming first keeps a namespace such as "Model." from producing "App.Model." when
            // the root is joined on.
            nspace = nspace.TrimEnd('.');

            try
            {
                string sRoot = "";

                if (proj.Language == "VBNet")
                {
                    // VB.Net has a different root namespace location and the VS classview
                    // does not remove it, so we need to add it in. The projects can have
                    // a different namespace imports than root (altough bad)...
                    Property p = proj.m_Project.Properties.Item("RootNamespace");

                    if (p != null)
                    {
                        sRoot = p.Value.ToString();
                    }

                    if (!string.IsNullOrEmpty(sRoot))
                    {
                        if (!string.IsNullOrEmpty(nspace))
                        {
                            nspace = sRoot + "." + nspace;
                        }
                        else
                        {
                            nspace = sRoot;
                        }
                    }
                }
            }
            catch (Exception E)
            {
                Exceptions.Warning(E);
            }

            return nspace;
        }
        /// <summary>
        /// Same lookup as LocateInClassView, sent to the Object Browser instead. The result of
        /// NavigateTo is not checked, so true means only that the call returned without an
        /// exception.
        /// </summary>
        public bool LocateInObjectBrowser(EATreeNode node)
        {
            try
            {
                VSProject proj = node.GetConnectedVSProject();

                if (proj == null)
                {
                    return false;
                }

                Guid gProjGuid = Guid.Empty;
                gProjGuid = new Guid(LangToGuid(proj.Language));
                string nspace = GetNamespaceForLookup(proj, node);


                unsafe
                {
                    VSOBJECTINFO[] pObjInfo = new VSOBJECTINFO[1];
                    pObjInfo[0].pszClassName = node.GetCodeName();
                    pObjInfo[0].pszMemberName = node.GetCodeMember(proj);

                    pObjInfo[0].pguidLib = new IntPtr((void*)&gProjGuid);
                    pObjInfo[0].pszNspcName = nspace;
                    pObjInfo[0].pszLibName = node.GetCodeProject();

                    IVsObjBrowser ivsOB = (IVsObjBrowser)VSIntegrate.thePackage.GetAService(typeof(IVsObjBrowser));

                    ivsOB.NavigateTo(pObjInfo, 0);

                    return true;
                }
            }
            catch (Exception EG)
            {
                Exceptions.Warning(EG);
            }

            return false;
        }
        /// <summary>
        /// Activates the Class View and searches its hierarchy for the selected tree node. Returns
        /// null when the window object is not a hierarchy or when an error is logged.
        /// </summary>
        public EnvDTE.UIHierarchyItem GetClassViewItem(EATreeNode node)
        {
            try
            {
                VSIntegrate.theDTE.Windows.Item(EnvDTE.Constants.vsWindowKindClassView).Activate();
                UIHierarchy classViewTree = (UIHierarchy)VSIntegrate.theDTE.ActiveWindow.Object;

                if (classViewTree != null)
                {
                    return ((EATreeNode)SelectedNode).FindClassViewEntry(classViewTree);
                }
            }
            catch (Exception E)
            {
                Exceptions.Warning(E);
            }

            return null;
        }

        /// <summary>
        /// Collects the classes, interfaces and structs in the files currently selected in Visual
        /// Studio, filters them by the name selected in the Class View, and shows the chosen class
        /// in the model tree. With no Class View selection the filter is empty and every candidate
        /// matches.
        /// </summary>
        public UIHierarchyItem SynchTreeWithClassView()
        {
            string contains = "";

            try
            {
                // First retrieve what the user has chosen
                UIHierarchy classViewTree = (UIHierarchy)VSIntegrate.theDTE.Windows.Item("Class View").Object;

                if (classViewTree != null && classViewTree.SelectedItems != null && ((System.Array)classViewTree.SelectedItems).Length > 0)
                {
                    UIHierarchyItem selectedItem = (UIHierarchyItem)((System.Array)classViewTree.SelectedItems).GetValue(0);
                    if (selectedItem != null)
                    {
                        // Only the first selected Class View item is used, as a substring filter
                        // on full names.
                        contains = selectedItem.Name;
                    }
                }
                object result = null;
                List<string> choices = new List<string>();
                List<object> results = new List<object>();

                // Add classes from any files that are selected
                foreach (SelectedItem item in VSIntegrate.theDTE.SelectedItems)
                {
                    if (item.ProjectItem != null && item.ProjectItem.FileCodeModel != null)
                    {
                        AddClasses(choices, results, item.ProjectItem.FileCodeModel, contains);
                    }
                }

                // One candidate is used directly, and several are offered in a chooser. With none,
                // result stays null and nothing is shown.
                if (choices.Count == 1)
                {
                    result = results[0];
                }
                else
                    if (choices.Count > 1)
                    {
                        ChooseString chooseString = new ChooseString();
                        result = chooseString.PromptUser("Choose from one of the following &classes:", choices, results);
                    }
                // The as cast turns interface and struct results into null, and ShowVSClassInUML
                // returns at once for null, so only classes are shown.
                if (result != null)
                {
                    // If there was 1 result, we show it in EA
                    ShowVSClassInUML(result as EnvDTE.CodeClass);
                }
            }
            catch (Exception E)
            {
                Exceptions.Warning(E);
            }
            return null;
        }

        /// <summary>
        /// Recursively adds the classes, interfaces and structs found under a namespace, file code
        /// model or class whose full names contain Contains. Any other Parent type ends the walk.
        /// Each entry adds a label to Choices and the element to Results at the same index, so a
        /// chosen label maps back to its element.
        /// </summary>
        internal void AddClasses(List<string> Choices, List<object> Results, object Parent, string Contains)
        {
            CodeElements internalElements;

            if (Parent is EnvDTE.CodeNamespace)
            {
                internalElements = (Parent as EnvDTE.CodeNamespace).Members;
            }
            else
                if (Parent is EnvDTE.FileCodeModel)
                {
                    internalElements = (Parent as EnvDTE.FileCodeModel).CodeElements;
                }
                else
                    if (Parent is EnvDTE.CodeClass)
                    {
                        internalElements = (Parent as EnvDTE.CodeClass).Children;
                    }
                    else
                    {
                        return;
                    }

            foreach (CodeElement currentElement in internalElements)
            {
                switch (currentElement.Kind)
                {
                    case vsCMElement.vsCMElementClass:
                        // An empty Contains matches every name, because every string contains "".
                        // A class that matches is not searched further; one that does not is
                        // searched for nested matches.
                        if (currentElement.FullName.Contains(Contains))
                        {
                            // The label is the full name, a dash and a tab, then the file name,
                            // for example "Shop.Order - \tOrder.cs".
                            Choices.Add(currentElement.FullName + " - \t" + currentElement.ProjectItem.Name);
                            Results.Add(currentElement);

                        }
                        else
                        {
                            // Classes can contains classes
                            AddClasses(Choices, Results, currentElement, Contains);
                        }
                        break;
                    case vsCMElement.vsCMElementInterface:
                    case vsCMElement.vsCMElementStruct:
                        if (currentElement.FullName.Contains(Contains))
                        {
                            Choices.Add(currentElement.FullName + " - \t" + currentElement.ProjectItem.Name);
                            Results.Add(currentElement);
                        }
                        break;

                    case vsCMElement.vsCMElementNamespace:
                        AddClasses(Choices, Results, currentElement, Contains);
                        break;
                }
            }
        }

        /// <summary>
        /// Same walk as AddClasses without a filter. Classes are listed together with every nested
        /// class, interfaces and structs are listed, and functions, properties, variables and other
        /// kinds are skipped.
        /// </summary>
        internal void AddAllClasses(List<string> Choices, List<object> Results, object Parent)
        {
            CodeElements internalElements;

            if (Parent is EnvDTE.CodeNamespace)
            {
                internalElements = (Parent as EnvDTE.CodeNamespace).Members;
            }
            else
                if (Parent is EnvDTE.FileCodeModel)
                {
                    internalElements = (Parent as EnvDTE.FileCodeModel).CodeElements;
                }
                else
                    if (Parent is EnvDTE.CodeClass)
                    {
                        internalElements = (Parent as EnvDTE.CodeClass).Children;
                    }
                    else
                    {
                        return;
                    }

            foreach (CodeElement currentElement in internalElements)
            {
                switch (currentElement.Kind)
                {
                    case vsCMElement.vsCMElementClass:
                        Choices.Add(currentElement.FullName);
                        Results.Add(currentElement);
                        AddAllClasses(Choices, Results, currentElement);

                        break;
                    case vsCMElement.vsCMElementInterface:
                    case vsCMElement.vsCMElementStruct:
                        Choices.Add(currentElement.FullName);
                        Results.Add(currentElement);
                        break;

                    case vsCMElement.vsCMElementNamespace:
                        AddAllClasses(Choices, Results, currentElement);
                        break;
                    case vsCMElement.vsCMElementFunction:
                    case vsCMElement.vsCMElementProperty:
                    case vsCMElement.vsCMElementVariable:
                        // Ignore these
                        break;
                }
            }
        }
        /// <summary>
        /// Lists the classes, interfaces and structs of the first item selected in Visual Studio,
        /// lets the user pick one if there are several, and shows it in the model tree. Items
        /// without a code model are not searched, so nothing is shown for them.
        /// </summary>
        public void SynchTreeWithSolutionItem()
        {
            // DTE collections are 1-based, so Item(1) is the first selected item.
            SelectedItem currentSelection = VSIntegrate.theDTE.SelectedItems.Item(1);

            List<string> choices = new List<string>();
            List<object> results = new List<object>();

            object result = null;

            if (currentSelection.ProjectItem.FileCodeModel != null)
            {
                AddAllClasses(choices, results, currentSelection.ProjectItem.FileCodeModel);
                if (choices.Count == 1)
                {
                    result = results[0];
                }
                else
                    if (choices.Count > 1)
                    {
                        ChooseString chooseString = new ChooseString();
                        result = chooseString.PromptUser("Choose from one of this file's &classes:", choices, results);
                    }
            }

            if (result != null)
            {
                ShowVSClassInUML(result as EnvDTE.CodeClass);
            }
        }

        public void SynchTreeWithOpenDocument()
        {
        }

        /// <summary>
        /// Finds the model element for a Visual Studio class inside the package linked to its
        /// project and selects its tree node. The user is told when the project is not linked or
        /// the element is not found.
        /// </summary>
        internal void ShowVSClassInUML(EnvDTE.CodeClass c)
        {
            if (c == null)
            {
                return;
            }

            VSProject proj = VSIntegrate.theSolution.GetProjectForEnvDTEProject(c.ProjectItem.ContainingProject);

            if (proj == null || string.IsNullOrEmpty(proj.m_EAPackageGuid))
            {
                Utils.Information(LanguageMap.THIS_ELEMENT_IS_NOT_PROJECT_LINKED_TO_EA);

                return;
            }

            EA.Package EACurrentPackage = ((EA.IDualRepository)VSIntegrate.theEARepository).GetPackageByGuid(proj.m_EAPackageGuid);

            EA.Element currentElement = null;

            string className;

            try
            {
                // Converts C++ scope separators so that "Ns::Order" is searched as "Ns.Order". The
                // file path is passed to Utils.FindObject together with the class name.
                className = c.FullName.Replace("::", ".");
                currentElement = Utils.FindObject(EACurrentPackage, className, c.ProjectItem.get_FileNames(1)) as EA.Element;
            }
            catch (Exception)
            {
                currentElement = null;
            }

            if (currentElement == null)
            {
                Utils.Exclamation(string.Format(LanguageMap.CANNOT_BE_FOUND_IN_EA_MODEL, c.FullName));

                return;
            }

            // Switch UML view to new view
            EATreeNode.NodeID ID;
            ID.ID = currentElement.ElementID;
            ID.Type = EATreeNode.EnumNodeType.ntClassNode;

            EATreeNode n;
            // Only a class node already present in m_Lookup is selected; an element that is in the
            // model but not loaded into the tree causes no change.
            if (m_Lookup.TryGetValue(ID, out n))
            {
                SelectedNode = n;

                // Jump to it
                ShowUMLView();
            }
        }

        /// <summary>
        /// Activates Solution Explorer and selects the first direct child, under the top item or
        /// under the named folder below it, whose name matches strFileName ignoring case. With
        /// bBySuffixOnly a name ending in strFileName is enough. Returns false when nothing matches
        /// or an error is logged.
        /// </summary>
        public bool SelectInSolutionView(string strFileName, string folder, bool bBySuffixOnly)
        {
            try
            {
                VSIntegrate.theDTE.Windows.Item(EnvDTE.Constants.vsWindowKindSolutionExplorer).Activate();
                UIHierarchy solutionTree = (UIHierarchy)VSIntegrate.theDTE.ActiveWindow.Object;

                // Item(1) is the first top-level hierarchy item; the collection is 1-based.
                UIHierarchyItem folderItem = solutionTree.UIHierarchyItems.Item(1);

                if (!string.IsNullOrEmpty(folder))
                {
                    folderItem = folderItem.UIHierarchyItems.Item(folder);
                }

                // Only one level is searched, so files nested deeper are not found.
                foreach (UIHierarchyItem hierItem in folderItem.UIHierarchyItems)
                {
                    // If the suffix is all that matters
                    if (bBySuffixOnly && hierItem.Name.EndsWith(strFileName, StringComparison.OrdinalIgnoreCase))
                    {
                        hierItem.Select(vsUISelectionType.vsUISelectionTypeSelect);
                        return true;
                    }

                    // We need a case-insensitive compare here, as user input variables can differ in case to actual
                    // file name. MethodFileName != methodFileName
                    if (hierItem.Name.Equals(strFileName, StringComparison.OrdinalIgnoreCase))
                    {
                        hierItem.Select(vsUISelectionType.vsUISelectionTypeSelect);
                        return true;
                    }
                }
            }
            catch (Exception E)
            {
                Exceptions.Warning(E);
            }

            return false;
        }

        /// <summary>
        /// Opens the selected node in the full model view through an asynchronous "OpenEA" request.
        /// Before that, the embedded diagram is saved or discarded, the diagram tool window is
        /// hidden and the EAView tool window is closed without saving.
        /// </summary>
        internal void ViewInEA()
        {
            try
            {
                // Workaround for Designer view not preserving changes.
                if (EAEditDiagramView.m_thisObj != null &&
                     EAEditDiagramView.m_thisObj.m_Control != null &&
                        EAEditDiagramView.m_thisObj.m_Control.axDiagramView1.IsModified)
                {
                    // Yes saves the diagram and No discards the changes; in both cases DiagramID
                    // is then set to 0 so the embedded view lets go of the diagram. Cancel stops
                    // the whole action before any window changes.
                    DialogResult result = MessageBox.Show(LanguageMap.CLOSE_DIAGRAM_BEFORE_EA, LanguageMap.SAVE_MODIFIED, MessageBoxButtons.YesNoCancel);

                    if (result == DialogResult.Cancel)
                    {
                        return;
                    }
                    else
                        if (result == DialogResult.Yes)
                        {
                            // Save the files
                            EAEditDiagramView.m_thisObj.m_Control.axDiagramView1.Save();
                        }

                    // Close the diagram
                    EAEditDiagramView.m_thisObj.m_Control.axDiagramView1.DiagramID = 0;
                }

                IVsWindowFrame wf = null;
                ToolWindowPane win = VSIntegrate.thePackage.FindToolWindow(typeof(EAEditDiagramView), 0, false);
                if (win != null && win.Frame != null)
                {
                    wf = (IVsWindowFrame)win.Frame;
                }

                if (wf != null)
                {
                    wf.Hide();
                }

                // Set before the selection check, so it is recorded even when no node is selected
                // and no request is sent.
                VSIntegrate.theLoader.bHasShownEA = true;

                EATreeNode n = (EATreeNode)SelectedNode;

                if (n == null)
                {
                    return;
                }

                string command = "";

                // Command structure:
                // OpenEA={Open=DGM;id=54;}

                switch (n.EANodeType)
                {
                    case EATreeNode.EnumNodeType.ntDiagramNode:
                        // Each node type gets a kind code, and the # placeholder is filled below;
                        // diagram 54 gives "OpenEA={Open=DGM;id=54;}".
                        command = "OpenEA={Open=DGM;id=#;}";
                        break;
                    case EATreeNode.EnumNodeType.ntClassNode:
                        command = "OpenEA={Open=ELM;id=#;}";
                        break;
                    case EATreeNode.EnumNodeType.ntAtNode:
                        command = "OpenEA={Open=ATT;id=#;}";
                        break;
                    case EATreeNode.EnumNodeType.ntOpNode:
                        command = "OpenEA={Open=OPN;id=#;}";
                        break;
                    case EATreeNode.EnumNodeType.ntRootNode:
                    case EATreeNode.EnumNodeType.ntViewNode:
                    case EATreeNode.EnumNodeType.ntPackageNode:
                        command = "OpenEA={Open=PKG;id=#;}";
                        break;
                }

                // The EAView tool window is closed only if it already exists, with
                // FRAMECLOSE_NoSave so no save prompt appears.
                ToolWindowPane w = VSIntegrate.thePackage.FindToolWindow(typeof(EAView), 0, false);
                if (w != null)
                {
                    IVsWindowFrame windowFrame = (IVsWindowFrame)w.Frame;
                    windowFrame.CloseFrame((uint)__FRAMECLOSE.FRAMECLOSE_NoSave);
                }

                command = command.Replace("#", n.EANodeID.ToString());
                command = VSIntegrate.thePackage.GetBaseURL() + command;
                if (!string.IsNullOrEmpty(command))
                {
                    //send command to the web service
                    WebClient client = new WebClient();
                    Uri uri = new Uri(command);

                    client.DownloadDataCompleted +=
                        new DownloadDataCompletedEventHandler(client_DownloadDataCompleted);

                    // The reply is handled by client_DownloadDataCompleted on completion. Unlike
                    // ExecuteCommand, this path does not clear m_bAsyncDataReceived first.
                    client.DownloadDataAsync(uri);
                }
            }
            catch (Exception E)
            {
                Exceptions.Error(E);
            }
        }

        /// <summary>
        /// Asks the repository to import one source file into package strPkgId, sending the request
        /// asynchronously with the selected node given as context.
        /// </summary>
        internal void RefreshSingleFile(string strFileName, string strPkgId, string strLang, int nShowProgress)
        {
            try
            {
                string cross_cmd;

                cross_cmd = "CodeCommand={cmd=ImportFile;id=#id#;language=#language#;path=#FILE#;progress=#PROGRESS#}";

                // Backslashes become $ and '#' in the language becomes "Sharp". For example
                // "C:\src\a.cs", "C#", package 12 and progress 1 give
                // "CodeCommand={cmd=ImportFile;id=12;language=CSharp;path=C:$src$a.cs;progress=1}".
                strFileName = strFileName.Replace("\\", "$");
                cross_cmd = cross_cmd.Replace("#FILE#", strFileName);
                cross_cmd = cross_cmd.Replace("#id#", strPkgId);
                strLang = strLang.Replace("#", "Sharp");
                cross_cmd = cross_cmd.Replace("#language#", strLang);
                cross_cmd = cross_cmd.Replace("#PROGRESS#", nShowProgress.ToString());

                ExecuteCommand(VSIntegrate.thePackage.GetBaseURL() + cross_cmd, (EATreeNode)SelectedNode, true);
            }
            catch (Exception ex)
            {
                Exceptions.Error(ex);
            }
        }

        /// <summary>
        /// Applies the reply of an asynchronous command. A reply starting with "__ERROR=" is shown
        /// as a message. Otherwise the ModelItem named in the reply is rebuilt, the earlier
        /// selection is put back, and a window named in ShowWindow is brought to the front. The
        /// flag is set after the try, so waiting code is released even when handling fails.
        /// </summary>
        public void client_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            try
            {
                // e.Result throws when the request failed or was cancelled; the catch below logs
                // that as a warning.
                string xml = Encoding.UTF8.GetString(e.Result);

                if (!string.IsNullOrEmpty(xml))
                {
                    // The text after the prefix is shown, so "__ERROR=Not found" displays "Not
                    // found".
                    if (xml.StartsWith("__ERROR="))
                    {
                        MessageBox.Show(xml.Substring("__ERROR=".Length), "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                    else
                    {
                        // Without a selected node the reply is not parsed at all, so neither the
                        // refresh nor the window switch happens.
                        if (SelectedNode != null)
                        {
                            //store the original node
                            EATreeNode.NodeID origID;
                            origID.ID = ((EATreeNode)SelectedNode).EANodeID;
                            origID.Type = ((EATreeNode)SelectedNode).EANodeType;

                            XmlDocument doc = new XmlDocument();
                            doc.LoadXml(xml);

                            // The reply names the item to rebuild. That item is selected first,
                            // because RefreshNodeFromXML rebuilds the node it is given.
                            XmlElement x = (XmlElement)doc.SelectSingleNode("ROOT/ModelItem");

                            if (x != null)
                            {
                                EATreeNode.NodeID ID;
                                ID.Type = (EATreeNode.EnumNodeType)Convert.ToInt32(x.GetAttribute("NodeType"));
                                ID.ID = Convert.ToInt32(x.GetAttribute("NodeID"));

                                try
                                {
                                    // Get the correct item from the tree
                                    EATreeNode treeNode = m_Lookup[ID];
                                    if (treeNode != null)
                                    {
                                        SelectedNode = treeNode;
                                    }
                                }
                                catch //will throw and excpetion when node has moved, ignore it.
                                {
                                }
                                // If the named node was not in m_Lookup, the current selection is
                                // rebuilt instead.
                                RefreshNodeFromXML(doc, (EATreeNode)SelectedNode);

                                // The original selection is found again by NodeID, because the
                                // rebuild may have replaced the node object; if it is gone, the
                                // selection stays where the rebuild left it.
                                try
                                {
                                    // Get the correct item from the tree
                                    EATreeNode treeNode = m_Lookup[origID];
                                    SelectedNode = treeNode;
                                }
                                catch //will throw an exception when node has moved, ignore it.
                                {
                                }
                            }

                            // The hwnd attribute is parsed as a 32-bit integer and that window is
                            // brought to the foreground.
                            x = (XmlElement)doc.SelectSingleNode("ROOT/ShowWindow");
                            if (x != null)
                            {
                                string hwndStr = x.GetAttribute("hwnd");
                                if (!string.IsNullOrEmpty(hwndStr))
                                {
                                    IntPtr hwnd = (IntPtr)Convert.ToInt32(hwndStr);
                                    SetForegroundWindow((int)hwnd);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception E)
            {
                Exceptions.Warning(E);
            }
            m_bAsyncDataReceived = true;
        }

        /// <summary>
        /// Opens the source location of the selected element through the project linked to its
        /// nearest container. Returns true only when DisplayInSource succeeds; containers and
        /// diagrams get a warning and false.
        /// </summary>
        internal bool FindSelectedNodeInSource()
        {
            try
            {
                if (VSIntegrate.theSolution == null)
                {
                    Utils.Exclamation(LanguageMap.VS_SOLUTION_NOT_LOADED);
                }
                else
                {
                    EATreeNode nSelected = (EATreeNode)SelectedNode;

                    // For containers and diagrams the user is warned, and nothing is looked up.
                    switch (nSelected.EANodeType)
                    {
                        case EATreeNode.EnumNodeType.ntRootNode:
                        case EATreeNode.EnumNodeType.ntViewNode:
                        case EATreeNode.EnumNodeType.ntDiagramNode:
                        case EATreeNode.EnumNodeType.ntPackageNode:
                            Utils.Exclamation(LanguageMap.DIAGRAM_PACKAGES_NAMESPACES_CANNOT_BE_SHOWN);
                            return false;
                    }

                    // The project comes from the nearest linked container above the node, and the
                    // code ID identifies the element in that project. An empty code ID returns
                    // false without a message.
                    VSProject vsproj = GetVSProject(nSelected);
                    string strCodeID = nSelected.GetCodeID();

                    // Find it...
                    if (vsproj == null)
                    {
                        Utils.Information(LanguageMap.THIS_EA_ELEMENT_IS_NOT_PART_OF);
                    }
                    else
                        if (!string.IsNullOrEmpty(strCodeID))
                        {
                            return vsproj.DisplayInSource(strCodeID, nSelected.GetFilePath());
                        }
                }
            }
            catch (Exception E)
            {
                Exceptions.Error(E);
            }

            return false;
        }

        /// <summary>
        /// Walks from n itself up through its ancestors and returns the first root, view or package
        /// node that has a connected project. Other node types are passed over, and null is
        /// returned when no linked container exists or an error is logged.
        /// </summary>
        internal VSProject GetVSProject(EATreeNode n)
        {
            VSProject proj = null;

            try
            {
                while (n != null)
                {
                    switch (n.EANodeType)
                    {
                        case EATreeNode.EnumNodeType.ntRootNode:
                        case EATreeNode.EnumNodeType.ntViewNode:
                        case EATreeNode.EnumNodeType.ntPackageNode:
                            proj = n.GetConnectedVSProject();
                            if (proj != null)
                            {
                                return proj;
                            }
                            break;
                    }
                    n = (EATreeNode)n.Parent;
                }
            }
            catch (Exception E)
            {
                Exceptions.Warning(E);
            }

            return null;
        }

        /// <summary>
        /// Shows the selected element in Solution Explorer through the project of its nearest
        /// linked container, telling the user when no container is linked.
        /// </summary>
        internal void FindSelectedItemInSolutionExplorer()
        {
            try
            {
                string strCodeID = ((EATreeNode)SelectedNode).GetCodeID();

                VSProject vsproj = GetVSProject((EATreeNode)SelectedNode);

                // Find it...
                if (vsproj == null)
                {
                    Utils.Information(LanguageMap.THIS_EA_ELEMENT_IS_NOT_PART_OF);
                }
                else
                    if (!string.IsNullOrEmpty(strCodeID))
                    {
                        vsproj.DisplayInSolutionExplorer(strCodeID);
                    }
            }
            catch (Exception E)
            {
                Exceptions.Warning(E);
            }
        }

        /// <summary>
        /// Empties the tree and m_Lookup together, so no stale NodeIDs remain, and then refreshes
        /// the toolbar, which depends on the tree's contents.
        /// </summary>
        internal void Clear()
        {
            Nodes.Clear();
            m_Lookup.Clear();

            EAProjectControl.theInstance.EnableDisableTreeViewToolbar();
        }
        // Multi-purpose function that can:
        // - Import namespaces for any VS projects that are in the model and can be mapped directly to EA packages
        // - Import the entire class into EA - although could ask for this
        public void SynchEAwithCode(EATreeNode n)
        {
            // Package and view nodes linked to a project run a synchronous directory import of the
            // project folder. Every other node type first has the user save open documents and
            // then runs an asynchronous class synchronisation. A null node fails the assertion and
            // returns.
            Exceptions.Assert(n != null);

            if (n == null)
            {
                return;
            }

            string cross_cmd;
            VSProject proj;
            string language;
            string projFileName;
            FileInfo projFile;
            string projFilePath;
			
            try
            {
                // If the node is a package, and it corresponds to a sln project, then refresh
                if (n.EANodeType == EATreeNode.EnumNodeType.ntPackageNode || n.EANodeType == EATreeNode.EnumNodeType.ntViewNode)
                {
                    proj = n.GetConnectedVSProject();

                    // Only the package the project is linked to may import; a package that merely
                    // lies inside a linked branch gets the information message. If no project is
                    // connected, proj is null, and the exception is logged and the method returns.
                    if (proj.m_EAPackageGuid == n.m_Guid)
                    {
                        language = proj.Language;
                        // The language and the folder path are written in command form: "C#"
                        // becomes "CSharp" and "C:\p\App" becomes "C:$p$App".
                        language = language.Replace("#", "Sharp");
                        projFileName = proj.m_Project.FileName;
                        projFile = new FileInfo(projFileName);
                        projFilePath = projFile.DirectoryName;
                        projFilePath = projFilePath.Replace("\\", "$");

                        // Produces, for example,
                        // "CodeCommand={cmd=ImportDir;path=C:$p$App;language=CSharp;id=5;hwnd=<main
                        // window>;}".
                        cross_cmd = "CodeCommand={cmd=ImportDir;path=" + projFilePath + ";language=" + language + ";id=";
                        cross_cmd = cross_cmd + n.EANodeID.ToString();
                        IntPtr parentHwnd = VSIntegrate.theDTE.Application.MainWindow.HWnd;
                        cross_cmd = cross_cmd + ";hwnd=" + parentHwnd.ToString() + ";}";

                        ExecuteCommand(VSIntegrate.thePackage.GetBaseURL() + cross_cmd, n, false);
                    }
                    else
                    {
                        Utils.Information(LanguageMap.SYNCHRONIZTION_ONLY_AVAILABLE);
                    }
                    return;
                }
            }
            catch (Exception ex)
            {
                Exceptions.Warning(ex);
                return;
            }
			
            // otherwise refresh the class with code
            // Before we potentially modify code, ask if we can save all open docs

            try
            {
                // Unsaved documents are collected from all open windows, because the
                // synchronisation may change source files on disk.
                List<Document> docs = new List<Document>();
                foreach (Window w in VSIntegrate.theDTE.Windows)
                {
                    if (w.Document != null && !w.Document.Saved)
                    {
                        docs.Add(w.Document);
                    }
                }

                if (docs.Count > 0)
                {
                    // Yes saves each document under its current name. No leaves them unsaved, and
                    // the synchronisation runs anyway.
                    if (MessageBox.Show(LanguageMap.THERE_ARE_UNSAVED_FILES, LanguageMap.EA, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                    {
                        //save all open files (this one included)
                        foreach (Document d in docs)
                        {
                            d.Save(d.FullName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Exceptions.Warning(ex);
            }					
										
            // Class 7 gives "CodeCommand={cmd=SynchClass;id=7;}", sent asynchronously so the reply
            // refreshes the node it names.
            cross_cmd = "CodeCommand={cmd=SynchClass;id=";
            cross_cmd = cross_cmd + n.EANodeID.ToString() + ";}";

            ExecuteCommand(VSIntegrate.thePackage.GetBaseURL() + cross_cmd, n, true);
        }

        /// <summary>
        /// Asks the repository to generate code for node n into its project's folder through an
        /// asynchronous "GenClass" command, with the main window handle as parent.
        /// </summary>
        public void GenEACode(EATreeNode n)
        {
            Exceptions.Assert(n != null);

            if (n == null)
            {
                return;
            }

            IntPtr parentHwnd = VSIntegrate.theDTE.Application.MainWindow.HWnd;

            string cross_cmd;

            // Assumes n has a connected project. If it has none, this throws, and nothing here
            // catches it.
            string projFileName = n.GetConnectedVSProject().m_Project.FileName;
            FileInfo projFile = new FileInfo(projFileName);
            string projFilePath = projFile.DirectoryName;
            projFilePath = projFilePath.Replace("\\", "$");

            // With folder "C:\p\App" and node 9 this gives "CodeCommand={cmd=GenClass;hwnd=<main
            // window>;path=C:$p$App;id=9;}".
            cross_cmd = "CodeCommand={cmd=GenClass;hwnd=" + parentHwnd.ToString() + ";path=" + projFilePath + ";id=";
            cross_cmd = cross_cmd + n.EANodeID.ToString() + ";}";

            ExecuteCommand(VSIntegrate.thePackage.GetBaseURL() + cross_cmd, n, true);
        }

        /// <summary>
        /// Runs a command given as base URL plus "Name=value". The asynchronous form sends an HTTP
        /// GET whose reply goes to client_DownloadDataCompleted, and RefreshNode is not used. The
        /// synchronous form calls the repository directly and rebuilds RefreshNode from the reply,
        /// or prints the reply when RefreshNode is null. Errors are logged as warnings.
        /// </summary>
        public void ExecuteCommand(string command, EATreeNode RefreshNode, bool bAsync)
        {
            try
            {
                if (bAsync)
                {
                    // Cleared before sending so that code waiting on AsyncDataReceived sees false
                    // until the reply has been handled.
                    m_bAsyncDataReceived = false;

                    //send command to the server
                    WebClient client = new WebClient();
                    Uri uri = new Uri(command);

                    client.DownloadDataCompleted +=
                        new DownloadDataCompletedEventHandler(client_DownloadDataCompleted);

                    client.DownloadDataAsync(uri);
                }
                else
                {
                    // Splits after removing the base URL at the first '=': "ModelBranch=42" gives
                    // name "ModelBranch" and value "42", and "CodeCommand={cmd=ImportDir;...}"
                    // gives name "CodeCommand" with the braces as value. A command without '='
                    // throws at the second Substring and is logged.
                    string cmd = command.Substring(VSIntegrate.thePackage.GetBaseURL().Length);
                    string keyValue = cmd.Substring(cmd.IndexOf('=') + 1);
                    cmd = cmd.Substring(0, cmd.IndexOf('='));

                    string xml = ((EA.IDualRepository)VSIntegrate.theEARepository).CustomCommand("CWebServerSocket", cmd, keyValue);

                    // When a refresh target is given, a reply starting with "__ERROR=" is shown as
                    // a message and any other reply must be valid XML, which is loaded into the
                    // node.
                    if (RefreshNode != null)
                    {
                        if (xml.StartsWith("__ERROR="))
                        {
                            MessageBox.Show(xml.Substring("__ERROR=".Length), "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        }
                        else
                        {
                            XmlDocument doc = new XmlDocument();
                            doc.LoadXml(xml);

                            RefreshNodeFromXML(doc, RefreshNode);
                        }
                    }
                    else
                    {
                        // Write result
                        Console.WriteLine(xml);
                    }
                }
            }
            catch (Exception ex)
            {
                Exceptions.Warning(ex);
            }
        }

        /// <summary>
        /// Rebuilds node n from a reply whose ROOT/ModelItem describes it. Its lookup entries and
        /// children are dropped, the new children are added and n's own text, image, GUID and
        /// overlay are updated. Attribute and operation nodes are rebuilt through their parent and
        /// selected again afterwards. Painting stays suspended until finally.
        /// </summary>
        public void RefreshNodeFromXML(XmlDocument d, EATreeNode n)
        {
            BeginUpdate();

            try
            {
                if (n != null && d != null)
                {
                    // Project connections are refreshed from the reply first, so the namespace
                    // overlay check below compares against current links.
                    VSIntegrate.theSolution.RedoConnections(d);

                    string OriginalName = n.Text;
                    bool bLookingInOpNode = false;

                    // Members are rebuilt as part of their owner, and their text is kept to find
                    // them again after the rebuild.
                    if (n.EANodeType == EATreeNode.EnumNodeType.ntOpNode || n.EANodeType == EATreeNode.EnumNodeType.ntAtNode)
                    {
                        n = (EATreeNode)n.Parent;
                        bLookingInOpNode = true;
                    }

                    // false keeps n's own lookup entry, since n itself stays in the tree, and
                    // removes its descendants, recording the expanded ones by GUID so AddItToTree
                    // can expand them again.
                    ClearLookupsForNode(n, false);

                    // Blow away the node
                    n.Nodes.Clear();

                    // No ModelItem means the item is gone from the model. The user may reload the
                    // whole tree; either answer returns with n's children already removed.
                    XmlElement x = (XmlElement)d.SelectSingleNode("ROOT/ModelItem");

                    if (x == null)
                    {
                        DialogResult r = MessageBox.Show(string.Format(LanguageMap.THE_ITEM_HAS_BEEN_DELETED_FROM_EA_MODEL, n.Text), LanguageMap.REFRESH_MODEL, MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                        if (r == DialogResult.Yes)
                        {
                            // Re-sync the entire tree
                            VSIntegrate.thePackage.m_XmlTreeView = null;

                            // The cached tree XML is cleared and fetched again, and the tree is
                            // rebuilt only if new XML arrived.
                            VSIntegrate.thePackage.GetXMLForModelTree(false);

                            if (VSIntegrate.thePackage.m_XmlTreeView != null)
                            {
                                VSIntegrate.theTreeView.LoadModelTree(VSIntegrate.thePackage.m_XmlTreeView);
                            }

                            return;
                        }
                        else
                        {
                            // Nothing to do
                            return;
                        }
                    }

                    // Create new node
                    x = (XmlElement)x.FirstChild;

                    // The ModelItem's child elements become n's new children, and n is then marked
                    // loaded, even when there are none.
                    for (; x != null; x = (XmlElement)x.NextSibling)
                    {
                        AddItToTree(x, n.Nodes);
                    }
                    n.m_bIsLoaded = true;

                    x = (XmlElement)d.SelectSingleNode("ROOT/ModelItem");

                    if (x == null)
                    {
                        return;
                    }

                    string level = x.GetAttribute("Level");

                    if (!string.IsNullOrEmpty(level))
                    {
                        level += ": ";
                    }

                    // Unlike AddItToTree, a missing stereotype is reset to "", so a stereotype
                    // removed in the model also disappears from the text.
                    if (x.GetAttribute("Stereotype").Length > 0)
                        n.m_strStereotype = "«" + x.GetAttribute("Stereotype") + "» ";
                    else
                        n.m_strStereotype = "";
                    n.ElementName = x.GetAttribute("Name");
                    n.Text = level + n.m_strStereotype + n.ElementName;
                    n.ImageIndex = Convert.ToInt32(x.GetAttribute("ImageID"));
                    n.SelectedImageIndex = n.ImageIndex;
                    n.m_Guid = x.GetAttribute("GUID");

                    n.m_bIsNamespace = x.GetAttribute("IsNamespace") == "1";

                    if (n.m_bIsNamespace)
                    {
                        VSProject proj = n.GetConnectedVSProject();

                        if (proj != null && proj.m_EAPackageGuid == n.m_Guid)
                        {
                            n.SetOverlayImage(9);
                        }
                        else
                        {
                            n.SetOverlayImage(10);
                        }
                    }

                    n.Name = n.Text; // for the model search - because the attribute doesn't get updated on refresh

                    // The first child whose text equals the original member text is selected
                    // again; when none matches, the selection is left unchanged.
                    if (bLookingInOpNode && !string.IsNullOrEmpty(OriginalName))
                    {
                        EATreeNode child = (EATreeNode)n.FirstNode;

                        for (; child != null; child = (EATreeNode)child.NextNode)
                        {
                            if (child.Text == OriginalName)
                            {
                                break;
                            }
                        }

                        if (child != null)
                        {
                            SelectedNode = child;
                        }
                    }
                    // Cleared once the rebuild has used it, so GUIDs recorded for this branch do
                    // not expand nodes in later loads.
                    m_listExpanded.Clear();
                    n.EnsureVisible();
                }
            }
            catch (Exception E)
            {
                Exceptions.Error(E);
            }
            finally
            {
                // Also runs after the early returns inside the try, so BeginUpdate above is always
                // balanced.
                EndUpdate();
            }
        }

        /// <summary>
        /// Removes the NodeIDs below n from m_Lookup, and n's own entry too when bCurrent is true,
        /// while recording expanded nodes by GUID in m_listExpanded. Removing a key that is not
        /// present does nothing, so repeated visits are harmless. Errors are logged as warnings.
        /// </summary>
        public void ClearLookupsForNode(EATreeNode n, bool bCurrent)
        {
            try
            {
                // Remove all the lookup items from the list
                if (bCurrent)
                {
                    EATreeNode.NodeID ID;
                    ID.ID = n.EANodeID;
                    ID.Type = n.EANodeType;

                    m_Lookup.Remove(ID);

                    // Expanded nodes are remembered before the rebuild discards them, so the
                    // rebuilt branch can open the same nodes.
                    if (n.IsExpanded)
                    {
                        m_listExpanded.Add(n.m_Guid);
                    }
                }

                // Each child is cleared with bCurrent true, which recurses through its whole
                // subtree.
                for (EATreeNode node = (EATreeNode)n.FirstNode; node != null; node = (EATreeNode)node.NextNode)
                {
                    // First child
                    ClearLookupsForNode(node, true);

                    // First child's child
                    EATreeNode c = (EATreeNode)node.FirstNode;
                    if (c != null)
                    {
                        ClearLookupsForNode(c, true);
                    }
                }
            }
            catch (Exception E)
            {
                Exceptions.Warning(E);
            }
        }

        /// <summary>
        /// Returns the selected node itself when it is a root, view or package, otherwise its
        /// nearest such ancestor, or null when there is no selection or no container above it.
        /// </summary>
        internal EATreeNode GetSelectedPackage()
        {
            try
            {
                EATreeNode n = (EATreeNode)SelectedNode;

                while (n != null)
                {
                    switch (n.EANodeType)
                    {
                        case EATreeNode.EnumNodeType.ntRootNode:
                        case EATreeNode.EnumNodeType.ntViewNode:
                        case EATreeNode.EnumNodeType.ntPackageNode:
                            return n;
                    }

                    n = (EATreeNode)n.Parent;
                }
            }
            catch (Exception e)
            {
                Exceptions.Warning(e);
            }

            return null;
        }

        /// <summary>
        /// Resolves a dotted name such as "Shop.Orders.Order" by descending from the selected
        /// node's project node, one segment per level, picking the first child whose text equals
        /// the segment ignoring case. Returns null as soon as a segment has no match. The match is
        /// on displayed text, so a node whose text has a level or stereotype prefix does not match
        /// its bare name.
        /// </summary>
        internal EATreeNode FindNodeByName(string DottedClassName)
        {
            EATreeNode n = ((EATreeNode)SelectedNode).GetProjectNode();
            EATreeNode ret = n;

            // Walk the tree...
            foreach (string segment in DottedClassName.Split('.'))
            {
                // Each segment searches only the children of the node matched by the previous
                // segment.
                EATreeNode node = (EATreeNode)ret.FirstNode;

                for (; node != null; node = (EATreeNode)node.NextNode)
                {
                    // Compare Case insensitive
                    if (string.Compare(node.Text, segment, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        break;
                    }
                }

                if (node == null)
                {
                    return null;
                }
                else
                {
                    ret = node;
                }
            }

            return ret;
        }

        /// <summary>
        /// Intercepts only the display-info requests that the tree control reflects back to itself,
        /// answering them in OnDispInfoNotification and not passing them to base. All other
        /// messages, including other reflected notifications, go to base.WndProc.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            NMHDR h;
            bool bHandled = false;
            try
            {
                switch (m.Msg)
                {
                    // The header is read first, and only its code decides whether the message is
                    // one of the two display-info requests.
                    case WM_NOTIFY + WM_REFLECT:
                        h = ((NMHDR)m.GetLParam(typeof(NMHDR)));

                        switch (h.code)
                        {
                            case TVN_GETDISPINFOW:
                            case TVN_GETDISPINFOA:
                                OnDispInfoNotification(ref m);
                                bHandled = true;
                                break;
                        }
                        break;
                }
                // Handled messages must not reach base, or the base TreeView would answer the same
                // request itself.
                if (!bHandled)
                {
                    base.WndProc(ref m);
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reports one child for nodes whose children have not been loaded yet, which gives package
        /// nodes an expand button before their content is fetched.
        /// </summary>
        private void OnDispInfoNotification(ref Message m)
        {
            // The lParam is read with the NMTVDISPINFO layout, which puts the item handle straight
            // after the header. The mask is compared for equality, so a request that asks for more
            // fields than the child flag alone is left untouched.
            NMTVDISPINFO info = (NMTVDISPINFO)System.Runtime.InteropServices.Marshal.PtrToStructure(m.LParam, typeof(NMTVDISPINFO));
            if (info.mask == TVIF_CHILDREN)
            {
                // Update the Specific Item. 
                TreeNode node = TreeNode.FromHandle(this, info.hItem);
                // FromHandle returns null for a handle this tree does not know, and such requests
                // are left unanswered.
                if (node != null)
                {
                    EATreeNode eaNode = (EATreeNode)node;
                    // Loaded nodes are left alone, so the child count the control already has
                    // stands. The struct is written back into the sender's buffer, and false is
                    // passed because it holds no owned memory to free.
                    if (eaNode != null && !eaNode.m_bIsLoaded)
                    {
                        info.cChildren = 1;
                        System.Runtime.InteropServices.Marshal.StructureToPtr(info, m.LParam, false);
                    }
                }
            }
        }
    }
}
