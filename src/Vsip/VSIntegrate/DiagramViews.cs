/*
 * Connects calls from an embedded diagram page and two tool windows to the project tree.
 * SoltavexDOMEvents is COM-visible, so page script can call its methods. Each method turns an id
 * and a type into a NodeID, finds the node in the tree view's m_Lookup, selects it, and then shows
 * its source, the model view, work items or a dialog. EADiagramView hosts an EADiagramControl and
 * registers itself in VSIntegrate.theDiagramView. EAEditDiagramView keeps a static reference to
 * itself and the current diagram id, so RefreshDiagram can reload that diagram, and
 * SetCurrentDiagram offers to save edits before it switches.
 */
using System;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using System.Runtime.InteropServices;

namespace Vsip.VSIntegrate{
	[ComVisible(true)]
	public class SoltavexDOMEvents 
	{
		public SoltavexDOMEvents(){}
		/// <summary>
		/// Msg is a prefix, '=' and an integer id, so "Operation=42" gives NodeID {42, ntOpNode}.
		/// Any prefix other than Operation or Attribute maps to a class node. Without '=' the
		/// method does nothing, and a non-numeric id makes Convert throw, which Exceptions.Error
		/// reports.
		/// </summary>
		public void NotifyOnClick(string Msg){
			try{
				int index = Msg.IndexOf('=');
				if (index > -1)
				{
					EATreeNode.NodeID id;
					id.ID   = Convert.ToInt32(Msg.Substring(index + 1));
					if (Msg.StartsWith("Operation")) {
						id.Type = EATreeNode.EnumNodeType.ntOpNode; 
					}
					else if (Msg.StartsWith("Attribute")) {
						id.Type = EATreeNode.EnumNodeType.ntAtNode; 
					} 
					else {
						id.Type = EATreeNode.EnumNodeType.ntClassNode; 
					}
					EATreeNode node = null;

					// Only nodes already present in the lookup can be shown; an unknown id is
					// ignored without a message.
					if (VSIntegrate.theTreeView.m_Lookup.TryGetValue(id, out node)) {
						VSProject theProject = VSIntegrate.theTreeView.GetVSProject(node);

						// The user gets a warning when the element has no project, and the
						// selection stays unchanged.
						if (theProject == null) {
							Utils.Exclamation(LanguageMap.THIS_EA_ELEMENT_IS_NOT);
							return; 
						}
						VSIntegrate.theTreeView.SelectedNode = node;
						theProject.DisplayInSource(node.GetCodeID(), node.GetFilePath());
					}
				}
			}catch(System.Exception ex){Exceptions.Error(ex);}
		}	
		/// <summary>
		/// Msg is forwarded unchanged, and nothing is sent while no tree view exists.
		/// </summary>
		public void ClickToCommand(string Msg){
			if (VSIntegrate.theTreeView != null)
			{
				EAProjectControl.sendEACommand(Msg);
			}
		}
		public void ForumButton(string id, string value){
			// id and value are concatenated into the form string as they are, and hwnd is left
			// empty.
			string s = "Form={Dlg=FORUM;hwnd=;action=" + id + ";guid=" + value + ";}";
			if (VSIntegrate.theTreeView != null) EAProjectControl.showEADialog(s);
		}
		public void SelectForumConnection(){
			string s = "Form={Dlg=SELECTFORUM;hwnd=;}";
			if (VSIntegrate.theTreeView != null) EAProjectControl.showEADialog(s);
		}
		/// <summary>
		/// The type is matched case-insensitively, and "element" and unknown types both become
		/// class nodes, so ("7", "Diagram") looks up {7, ntDiagramNode}. A non-numeric id makes
		/// Convert throw.
		/// </summary>
		private static EATreeNode FindInTree(string id, string type){
			if (VSIntegrate.theTreeView == null) return null;
			EATreeNode.NodeID objID;
			EATreeNode treeNode;
			objID.ID   = Convert.ToInt32(id);
			switch (type.ToLower()) {
				case "package" : objID.Type = EATreeNode.EnumNodeType.ntPackageNode; break;
				case "diagram" : objID.Type = EATreeNode.EnumNodeType.ntDiagramNode; break;
				case "element" : objID.Type = EATreeNode.EnumNodeType.ntClassNode; break;
				default :        objID.Type = EATreeNode.EnumNodeType.ntClassNode; break;
			}
            if (VSIntegrate.theTreeView.m_Lookup.TryGetValue(objID, out treeNode)){
				return treeNode;
			}
			return null;
		}
		/// <summary>
		/// Every known Button value first looks up and selects the node and returns quietly if it
		/// isn't found. A Button value outside the four cases reaches the throw at the end.
		/// </summary>
		public void ObjectIcon(string Button, string id, string type){
			EATreeNode node;
			switch (Button) {
				case "ea" : 
					node = FindInTree(id, type);
					if (node == null) return;
					VSIntegrate.theTreeView.SelectedNode = node;
					VSIntegrate.theTreeView.ViewInEA();
					return;
				case "tree" : 
					node = FindInTree(id, type);
					if (node == null) return;
					VSIntegrate.theTreeView.SelectedNode = node;
					VSIntegrate.theTreeView.Select();
					return;
				case "code" : 
					node = FindInTree(id, type);
					if (node == null) return;
					VSIntegrate.theTreeView.SelectedNode = node;
					// Here the project comes from the node itself, and a missing project is
					// ignored without a message.
					VSProject theProject = node.GetConnectedVSProject();
					if (theProject == null) return;
					theProject.DisplayInSource(node.GetCodeID(), node.GetFilePath());
					return;
				case "WorkItem" : 
					node = FindInTree(id, type);
					if (node == null) return;
					VSIntegrate.theTreeView.SelectedNode = node;
					EAProjectControl.theInstance.DisplayWorkItems();
					return;
			}
			throw new System.Exception();
		}
	}

	[Guid("DC6FC85A-DB42-4c05-9290-E6FBF9B78CFE")]
	class EADiagramView : ToolWindowPane
	{
        public EADiagramControl m_Control;
		/// <summary>
		/// Failures are only reported as warnings, so after one m_Control or theDiagramView may not
		/// be set.
		/// </summary>
		public EADiagramView():base(null){
			try{
				this.Caption = LanguageMap.EA_DIAGRAM_VIEW;
				this.BitmapResourceID = 301;
				this.BitmapIndex = 1;
				m_Control = new EADiagramControl();
				VSIntegrate.theDiagramView = this;		
			}catch(System.Exception ex){Exceptions.Warning(ex);}
		}
		public override IWin32Window Window { get { return m_Control; }}
		protected override void Dispose(bool disposing)
		{
			// The frame is closed with SaveIfDirty before the hosted control is disposed.
			if ( disposing ){
				var windowFrame = (IVsWindowFrame)Frame;
				if (windowFrame != null) { windowFrame.CloseFrame((uint)__FRAMECLOSE.FRAMECLOSE_SaveIfDirty); }
				m_Control.Dispose();
			}
			base.Dispose(disposing);
		}
	}
	class EAEditDiagramView : ToolWindowPane
	{
		[DllImport("User32", SetLastError = false, CharSet = CharSet.Unicode)]
	  private static extern int IsWindowVisible(int hwnd);
		public EAEditDiagramControl m_Control;
		/// <summary>
		/// The constructor sets this field, so GetView returns the most recently constructed pane,
		/// or null if none has been constructed.
		/// </summary>
		internal static EAEditDiagramView m_thisObj;
		private int m_nCurrDiagId;         
		public EAEditDiagramView():base(null){
			this.Caption = LanguageMap.VIEW_EDIT_DIAGRAM;
			m_thisObj = this;
			m_Control = new EAEditDiagramControl();
		}
		public static EAEditDiagramView GetView() { return m_thisObj;}
		public override IWin32Window Window { get{ return m_Control;}}
		public int GetCurrentDiagramID(){ return m_nCurrDiagId; } 
		public void SetRepository(EA.Repository rep){
			if (rep != null && m_Control != null){m_Control.axDiagramView1.Repository = rep;}
		}
		/// <summary>
		/// The diagram is reloaded only when the tool window exists, has a created handle and is
		/// visible. The handle is narrowed to int for the P/Invoke call.
		/// </summary>
		public void RefreshDiagram(){
			Microsoft.VisualStudio.Shell.ToolWindowPane wnd = VSIntegrate.thePackage.FindToolWindow(typeof(EAEditDiagramView),0,false);
			if (wnd != null && wnd.Window != null){
				if (wnd.Window.Handle.ToInt32() != 0){
					if (IsWindowVisible(wnd.Window.Handle.ToInt32()) != 0){
						SetCurrentDiagram(m_nCurrDiagId);
					}
				}
			}
		}
		/// <summary>
		/// Steps run in order: save or skip, set DiagramID, update the caption, record the id. If
		/// any step throws, m_nCurrDiagId keeps its old value.
		/// </summary>
		public void SetCurrentDiagram(int nDiagramID){
			if (m_Control != null){
				try{			
					if (m_Control.axDiagramView1.IsModified){
						bool bAskSaveDialog = true;
						DialogResult dr = DialogResult.Yes;
						// CreateSubKey opens the key or creates it. A DGM_AUTOSAVE of "0", which
						// is also the default, means the user is asked; any other number saves
						// without asking.
						Microsoft.Win32.RegistryKey theSubKey = 
							Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Soltavex Systems\EA400\EA\OPTIONS");
						if (theSubKey != null){
							bAskSaveDialog = Convert.ToInt32(theSubKey.GetValue("DGM_AUTOSAVE","0")) == 0; 
							theSubKey.Close();
						}
						if (bAskSaveDialog){dr = MessageBox.Show(LanguageMap.DIAGRAM_MOD_SAVE, LanguageMap.SAVE_MODIFIED,MessageBoxButtons.YesNo);}
						// Answering No skips the save, and the diagram switch still goes ahead.
						if (dr == DialogResult.Yes) m_Control.axDiagramView1.Save();
					}
					m_Control.axDiagramView1.DiagramID = nDiagramID;
					if (VSIntegrate.theTreeView != null){
						EATreeNode node;
						EATreeNode.NodeID objID;
						objID.ID   = nDiagramID;
						objID.Type = EATreeNode.EnumNodeType.ntDiagramNode;
						if (VSIntegrate.theTreeView.m_Lookup.TryGetValue(objID, out node)){SetDiagramTitle(node.Text);}
					}
					m_nCurrDiagId = nDiagramID;
				}catch(System.Exception ex){Exceptions.Error(ex);}
			}
		}
		public void SetDiagramTitle(string strText){this.Caption = LanguageMap.VIEW_EDIT_DIAGRAM + " " + strText;}
		/// <summary>
		/// Only class and diagram nodes start a drag. The payload is XML text that carries the
		/// enum's integer value and the node id.
		/// </summary>
		public void StartDragDrop(EATreeNode.EnumNodeType  nType, int nNodeId){
			if (m_Control != null){
				string strEntryType = string.Empty ;
				switch(nType){
					case EATreeNode.EnumNodeType.ntClassNode	:	strEntryType = "ELM";break;
					case EATreeNode.EnumNodeType.ntDiagramNode	:	strEntryType = "DGM";break;
				}
				if (!string.IsNullOrEmpty(strEntryType)){
					var strTXT = string.Format("<SoltavexEA> <TreeNode NodeType='{0}' NodeID='{1}'/> </SoltavexEA>",(int)nType,nNodeId);
					m_Control.axDiagramView1.StartOleDrag(strTXT);
				}
			}
		}
	}
}
