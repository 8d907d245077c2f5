/*
 * Represents one model element as a tree-view node (root, view, diagram, package, class, operation
 * or attribute) and derives code-side names and IDs from where it sits in the tree. Most methods
 * walk up through Parent, casting each ancestor to EATreeNode, and stop at the first node with
 * m_bIsNamespace set, so that flag marks where code names begin. The type and numeric ID are fixed
 * by the constructor. The code-name methods read m_Guid, ElementName and m_strStereotype, which
 * callers assign. The overlay and child-flag methods send TVM_SETITEM straight to the native tree
 * control, so the node must already be in a TreeView whose handle exists.
 */
#define CODE_ANALYSIS

using System;
using System.Windows.Forms;
using EnvDTE;
using System.Runtime.InteropServices;


namespace Vsip.VSIntegrate
{
    [Serializable]
    public class EATreeNode : TreeNode
    {
        public enum EnumNodeType
        {
            ntRootNode,
            ntViewNode,
            ntDiagramNode,
            ntPackageNode,
            ntClassNode,
            ntOpNode,
            ntAtNode
        }

        /// <summary>
        /// Pairs the element kind with its numeric repository ID; GetFilePath passes the ID of a
        /// class node to GetElementByID.
        /// </summary>
        public struct NodeID
        {
            public EnumNodeType Type;
            public int ID;
        }

        #region DLL IMPORTS
        /// <summary>
        /// Must match the native tree-view item layout field for field, because it is passed by
        /// reference to SendMessage; reordering or retyping a field corrupts the message.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct TVITEM
        {
            public uint mask;
            public IntPtr hItem;
            public uint state;
            public uint stateMask;
            public IntPtr pszText;
            public int cchTextMax;
            public int iImage;
            public int iSelectedImage;
            public int cChildren;
            public IntPtr lParam;
        } 
        // Treeview messages 
        private const uint TV_FIRST             = ((uint) (0x1100));
        private const uint TVSIL_NORMAL        =   (0);
        private const uint TVSIL_STATE =     (2);
        private const uint TVM_SETIMAGELIST   =  (TV_FIRST + 9);
        private const uint TVM_GETNEXTITEM    =  (TV_FIRST + 10);
        private const uint TVIF_HANDLE          =   0x0010;
        private const uint TVIF_STATE           =   0x0008;
        private const uint TVIS_OVERLAYMASK     =   0x0F00;
        private const uint TVIS_STATEIMAGEMASK  =   0xF000;
        private const uint TVM_SETITEM         =     (TV_FIRST + 13);
        private const uint TVGN_ROOT            =   0x0000;
        private const uint TVIF_CHILDREN        =   0x0040;
        /// <summary>
        /// Setting cChildren to this value makes the tree control ask its parent window whether the
        /// item has children, instead of storing a count.
        /// </summary>
        private const int I_CHILDRENCALLBACK = (-1);

        [DllImport("User32", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint msg, uint wParam, ref TVITEM lParam);

        #endregion

        /// <summary>
        /// Copied field by field in the constructor and exposed only through read-only properties,
        /// so type and ID cannot change after construction.
        /// </summary>
        NodeID      m_NodeID;
        /// <summary>
        /// Marks the node where code naming starts; GetCodeID, FindClassViewEntry, GetCodeNamespace
        /// and GetProjectNode stop climbing when they reach it.
        /// </summary>
        public bool m_bIsNamespace = false;
        internal string m_Guid;   //  element guid (for items and diagrams)
        private string m_strOrigName = "";
        /// <summary>
        /// A non-empty value makes GetCodeMember strip the displayed prefix up to and including "»
        /// " from Text.
        /// </summary>
        internal string m_strStereotype = "";   //e.g. "«interface» " with the last space
        /// <summary>
        /// Read by SetPackageItemFlags to choose between a real child count and the callback
        /// marker.
        /// </summary>
        public bool m_bIsLoaded = false;


        /// <summary>
        /// The bare element name, used by GetCodeID and GetCodeName, whereas Text is the displayed
        /// label that may carry the stereotype prefix.
        /// </summary>
        public string ElementName
        {
            get { return m_strOrigName; }
            set { m_strOrigName = value; }
        }

        public EATreeNode(EATreeNode.NodeID NodeID)
        {
            m_NodeID.Type = NodeID.Type;
            m_NodeID.ID = NodeID.ID;
            
        }

        /// <summary>
        /// Root, view and package share '@', so GetCodeID cannot tell them apart; diagram nodes
        /// fall to the default and yield '\0'.
        /// </summary>
        public char GetTypeChar()
        {
            switch(m_NodeID.Type)
            {
                case EATreeNode.EnumNodeType.ntRootNode:
                case EATreeNode.EnumNodeType.ntViewNode:
                case EATreeNode.EnumNodeType.ntPackageNode: return '@';
                case EATreeNode.EnumNodeType.ntClassNode:   return '#';
                case EATreeNode.EnumNodeType.ntAtNode:      return '$';
                case EATreeNode.EnumNodeType.ntOpNode:      return '%';
                default: return '\0';
            }
        }

        public string GetCodeID()
        {
            try
            {
                string IDPart = this.GetTypeChar() + ElementName;

                if (this.Parent == null) return "";

                if (m_bIsNamespace)
                    return "";
                else
                    return ((EATreeNode)Parent).GetCodeID() + IDPart;
            }
            catch (Exception ex)
            {
                Exceptions.Warning(ex);
            }
            return "";
        }

        /// <summary>
        /// Builds a Class View path by climbing to the namespace node. Package-like texts are
        /// joined with "." and class texts are prefixed with "\". Example: packages "Core" &gt;
        /// "Util" &gt; class "Foo" give Namespace "Core.Util" and Classes "\Foo", so the path is
        /// project name + "\Core.Util\Foo". Starting from a diagram, operation or attribute node
        /// returns null at once. An exception goes through Exceptions.Error, which also cancels the
        /// loader.
        /// </summary>
        internal UIHierarchyItem FindClassViewEntry(UIHierarchy ClassView)
        {
            try
            {
                string Namespace = "";
                string Classes = "";
                bool FoundNamespace = false;

                EATreeNode ThisNode = this;

                // The namespace node itself is not added to the path; the loop only records that
                // it was reached.
                while ((ThisNode != null) && (FoundNamespace == false))
                {
                    switch (ThisNode.EANodeType)
                    {
                        case EATreeNode.EnumNodeType.ntRootNode:
                        case EATreeNode.EnumNodeType.ntViewNode:
                        case EATreeNode.EnumNodeType.ntPackageNode:

                            if (ThisNode.m_bIsNamespace == true)
                                FoundNamespace = true;
                            else if (string.IsNullOrEmpty(Namespace))
                                Namespace = ThisNode.Text;
                            else
                                Namespace = ThisNode.Text + "." + Namespace;

                            break;

                        case EATreeNode.EnumNodeType.ntClassNode:
                            Classes = "\\" + ThisNode.Text + Classes;
                            break;

                        default: return null;
                    }
                    ThisNode = (EATreeNode)ThisNode.Parent;
                }

                string ItemPath = VSSolution.GetProjectName((int)VSSolution.ELanguage.Default) + "\\" + Namespace + Classes;
                return ClassView.GetItem(ItemPath);

            }
            catch (Exception Ex)
            {
                Exceptions.Error(Ex);
            }
            return null;
        }

        /// <summary>
        /// Returns the member's code signature for attribute and operation nodes and "" for all
        /// other nodes. The text is adapted per language: C++ gets "(void)" for empty parentheses,
        /// C# properties lose their last two characters (e.g. "Count()" becomes "Count"), and
        /// VB.NET operations get " As " plus the return type read from the repository by m_Guid.
        /// </summary>
        public string GetCodeMember(VSProject proj)
        {
            if ((EANodeType == EATreeNode.EnumNodeType.ntAtNode) || (EANodeType == EATreeNode.EnumNodeType.ntOpNode))
            {
                string CodeMember = this.Text;

                if (m_strStereotype.Length > 0)
                {
                    // Text is searched here, not CodeMember, but the two are still equal at this
                    // point.
                    int prefixLen = Text.IndexOf("» ");
                    CodeMember = CodeMember.Substring(prefixLen + 2);
                }

                if (proj.Language == "C++")
                {
                    CodeMember = CodeMember.Replace("()", "(void)");
                }
                else if (proj.Language == "C#")
                {
                    if (m_strStereotype == "«property» ")
                        CodeMember = CodeMember.Substring(0, CodeMember.Length - 2);
                }
                else if (proj.Language == "VBNet")
                {
                    // A failed repository lookup is swallowed, leaving the member text without the
                    // return type.
                    try
                    { 
                        if (EANodeType == EATreeNode.EnumNodeType.ntOpNode)
                        {
                            bool bAddType = true;
                            EA.Method method = VSIntegrate.theEARepository.GetMethodByGuid(m_Guid);

                            if (method != null)
                            {
                                if (string.IsNullOrEmpty(method.ReturnType))
                                    bAddType = false;

                                if (bAddType == true)
                                    CodeMember = CodeMember + " As " + method.ReturnType;
                            }
                        }

                    }
                    catch { }
                }

                return CodeMember;
            }
            return "";
        }

        /// <summary>
        /// Climbs until it reaches a class that is not nested in another class. An attribute or
        /// operation replaces the name with its owner's name, and each nested class prefixes its
        /// parent's name. Example: operation "Run" in class "Inner" in class "Outer" gives "Inner",
        /// then "Outer.Inner", then stops at "Outer" because its parent is a package.
        /// </summary>
        public string GetCodeName()
        {
            EATreeNode Node = this;
            string TypeName = Node.ElementName;

            while ((Node != null) && 
                    ((Node.EANodeType != EATreeNode.EnumNodeType.ntClassNode) || ((Node.Parent != null) && (((EATreeNode)Node.Parent).EANodeType == EATreeNode.EnumNodeType.ntClassNode))))
            {
                if (Node.EANodeType == EATreeNode.EnumNodeType.ntClassNode)
                    TypeName = ((EATreeNode)Node.Parent).ElementName + "." + TypeName;
                else
                    TypeName = ((EATreeNode)Node.Parent).ElementName;

                Node = (EATreeNode)Node.Parent;
            }

            return TypeName;
        }

        /// <summary>
        /// Uses the nearest class node at or above this one, looks its numeric ID up in the
        /// repository and returns that element's Genfile. Returns "" when there is no class
        /// ancestor or no element is found.
        /// </summary>
        public string GetFilePath()
        {
            EATreeNode Node = this;

            // find parent class node
            while ((Node != null) && (Node.EANodeType != EATreeNode.EnumNodeType.ntClassNode))
                Node = (EATreeNode)Node.Parent;

            if (Node != null)
            {
                EA.Element theElement = VSIntegrate.theEARepository.GetElementByID(Node.EANodeID);

                if (theElement != null)
                    return theElement.Genfile;
            }
            return "";
        }

        /// <summary>
        /// Package-like nodes start from their own name; attribute and operation nodes skip their
        /// first parent, the owning class. Ancestor Text values are then prefixed with "." until
        /// the namespace node is reached. Example: package "Util" under package "Core" under the
        /// namespace node gives "Core.Util".
        /// </summary>
        public string GetCodeNamespace()
        {
            string Namespace = "";

            if( (EANodeType == EATreeNode.EnumNodeType.ntRootNode) ||
                (EANodeType == EATreeNode.EnumNodeType.ntViewNode) ||
                (EANodeType == EATreeNode.EnumNodeType.ntPackageNode))
            {
                Namespace = ElementName;
            }

            EATreeNode Node = (EATreeNode)Parent;

            bool bSkip = ((EANodeType == EATreeNode.EnumNodeType.ntAtNode) || (EANodeType == EATreeNode.EnumNodeType.ntOpNode));

            while ((Node != null)  && (Node.m_bIsNamespace == false))
            {
                if (bSkip == false)
                    Namespace = Node.Text + "." + Namespace;
                else
                    bSkip = false;

                Node = (EATreeNode)Node.Parent;
            }

            return Namespace;
        }

        /// <summary>
        /// Returns the UniqueName of the project the tree view associates with this node, or ""
        /// when none is found.
        /// </summary>
        public String GetCodeProject()
        {
            VSProject project = VSIntegrate.theTreeView.GetVSProject(this);
            if (project != null)
                return project.m_Project.UniqueName;

            return "";
        }

        internal EnumNodeType   EANodeType  {   get { return m_NodeID.Type; } }
        internal int            EANodeID    {   get { return m_NodeID.ID; }   }

        /// <summary>
        /// Searches package-like ancestors, nearest first, for one whose guid the solution links to
        /// a project. A package-like node with an empty guid ends the search with null, even if
        /// higher nodes are linked.
        /// </summary>
        internal VSProject GetConnectedVSProject()
        {
            EATreeNode Node = this;

            while (Node != null)
            {
                if ((Node.EANodeType == EnumNodeType.ntPackageNode) || 
                    (Node.EANodeType == EnumNodeType.ntViewNode) || 
                    (Node.EANodeType == EnumNodeType.ntRootNode))
                {
                    string ElementGuid = Node.m_Guid;

                    if (String.IsNullOrEmpty(ElementGuid))
                        return null;
  
                    VSProject FoundProject = VSIntegrate.theSolution.GetLinkedVSProject(ElementGuid);
                    if (FoundProject != null)
                        return FoundProject;
                }
                Node = (EATreeNode)Node.Parent;
            }
            return null;
        }

        /// <summary>
        /// Returns the nearest node at or above this one flagged as namespace, or null if no
        /// ancestor is flagged.
        /// </summary>
        internal EATreeNode GetProjectNode()
        {
            EATreeNode Node = this;

            while ((Node != null) && (Node.m_bIsNamespace == false))
                Node = (EATreeNode)Node.Parent;

            return Node;
        }

        /// <summary>
        /// The overlay index occupies state bits 8–11, so it is shifted left by 8 (e.g. overlay 2
        /// becomes 0x0200). The overlay mask limits the change to those bits, leaving the rest of
        /// the item state untouched.
        /// </summary>
        internal void SetOverlayImage(uint iOverlay )
        {
            TVITEM tvi;
            tvi = new TVITEM();
            tvi.mask = (TVIF_HANDLE | TVIF_STATE);
            tvi.state = iOverlay;
            tvi.state <<= 8;
            tvi.stateMask = TVIS_OVERLAYMASK;
            tvi.hItem = this.Handle;
            tvi.pszText = IntPtr.Zero;
            tvi.cchTextMax = 0;
            tvi.iImage = 0;
            tvi.iSelectedImage =0;
            tvi.cChildren =0;
            tvi.lParam = IntPtr.Zero;
            
            SendMessage(this.TreeView.Handle, TVM_SETITEM, 0, ref tvi);
        }

        /// <summary>
        /// A loaded node reports 1 or 0 from its real child count. An unloaded node uses the
        /// callback marker, so its expand button does not depend on children that have not been
        /// added yet.
        /// </summary>
        internal void SetPackageItemFlags()
        {
            TVITEM tvi;
            tvi = new TVITEM();
            tvi.mask = (TVIF_HANDLE | TVIF_CHILDREN);
            tvi.hItem = this.Handle;

            if (m_bIsLoaded == true)
                tvi.cChildren = (Nodes.Count > 0) ? 1 : 0;
            else
                tvi.cChildren = I_CHILDRENCALLBACK;

            SendMessage(this.TreeView.Handle, TVM_SETITEM, 0, ref tvi);
        }
    } // EA TreeNode Class
} // namespace Vsip.VSIntegrate
