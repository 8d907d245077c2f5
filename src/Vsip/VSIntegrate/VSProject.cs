using EnvDTE;
using EnvDTE80;
using System;
using System.IO;
using System.Xml;

namespace Vsip.VSIntegrate
{

	/// <summary>
	/// Visual Studio project definition. Holds a reference to the Visual Studio
	/// Project and its connection to an Enterprise Architect package.
	/// </summary>
	public class VSProject
	{

		#region Constructor 
		/// <summary>
		/// Creates a new instance of the VSProject object for the given
		/// Visual Studio Project.
		/// </summary>
		/// <param name="DTEProject">The Visual Studio Project object to reference.</param>
		/// <param name="ProjectGuid">The Visual Studio project guid, without braces.</param>
		public VSProject(EnvDTE.Project DTEProject, string ProjectGuid)
		{
			m_Project = DTEProject;
			// The guid is stored with braces; CreateConnection writes it upper-cased.
			m_Guid = "{" + ProjectGuid + "}";
			m_EAPackageGuid = "";
			m_Type = Type.ptApplication;
			try
			{
				// A project without a code model is treated as a website; if reading CodeModel
				// throws, the type stays ptApplication.
				if (DTEProject.CodeModel == null)
				{
					m_Type = Type.ptWebsite;
				}
			}
			catch
			{
				// do not have permissions to see this project, or something
			}
		}
		#endregion

		#region Operations 

		internal enum Type
		{
			ptApplication,
			ptWebsite
		}

		internal string GetDisplayName()
		{
			if (m_Type == Type.ptWebsite)
			{
				// Website names can be paths, for example "C:\Sites\Shop\" splits into a last
				// empty part, so the part before it, "Shop", is used.
				string[] NameParts = m_Project.Name.Split(new char[] { '/', '\\' });
				string theName = NameParts[(NameParts.GetUpperBound(0))];
				if (string.IsNullOrEmpty(theName))
					theName = NameParts[(NameParts.GetUpperBound(0) - 1)];
				return theName;
			}
			else
				return m_Project.Name;
		}

		/// <summary>
		/// Determines whether the project can support an Enterprise Architect connection.
		/// </summary>
		/// <param name="Project"></param>
		/// <returns></returns>
		internal static bool IsConnectable(EnvDTE.Project Project)
		{
			if (Project == null)
				return false;
			try
			{
				// Both branches return true; only an exception while reading CodeModel makes a
				// project not connectable.
				if (Project.CodeModel == null)
				{
					return true;
				}
				return true;
			}
			catch (Exception e)
			{
				// thrown when tree walking a website project.
				Exceptions.Error(e);
				return false;
			}
		}
		private const string MARKER_NAMESPACE = "@";
		private const string MARKER_CLASS = "#";
		private const string MARKER_ATTRIBUTE = "$";
		private const string MARKER_OPERATION = "%";
		private const string MARKER_PROPERTY = ":";

		public EnvDTE.Project m_Project;
		internal string m_Guid;
		internal Type m_Type;
		internal string m_EAPackageGuid;

		internal string Language
		{
			get
			{
				CodeModel cm = m_Project.CodeModel;
				if (cm == null)
					return "";
				return GuidToLanguage(cm.Language);
			}
		}

		/// <summary>
		/// This method takes the GUID from the code elements, and gives us
		/// back a readable language version
		/// </summary>
		/// <param name="Guid"></param>
		/// <returns></returns>
		private static string GuidToLanguage(string Guid)
		{
			switch (Guid)
			{
				case "{B5E9BD33-6D3E-4B5D-925E-8A43B79820B4}":
					return "VBNet";
				case "{B5E9BD32-6D3E-4B5D-925E-8A43B79820B4}":
					return "C++";
				case "{B5E9BD34-6D3E-4B5D-925E-8A43B79820B4}":
					return "C#";
				case "{E6FDF8BF-F3D1-11D4-8576-0002A516ECE8}":
					return ("Java");
			}
			return "";
		}

		/// <summary>
		/// For some reason the EA api returns types as namespace.ClassName. This
		/// method takes the simple class name out of the type, to try to 
		/// work with the default namespace in VS.
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		private string GetSimpleName(string s)
		{
			// Check to see whether the name can be shortened to a simple name
			try
			{
				int forwardPosition = -1;
				// Scans backwards for the last '.', so "System.Collections.List" gives "List"; a
				// name with no dot comes back unchanged.
				for (int i = s.Length - 1; i > -1 && (forwardPosition == -1); i--)
				{
					if (s[i] == '.')
						forwardPosition = i;
				}
				if (forwardPosition > -1)
				{
					return s.Substring(forwardPosition + 1);
				}
				return s;
			}
			catch (Exception e)
			{
                Exceptions.Warning(e);
			}
			return s;
		}


		/// <summary>
		/// The CodeFunction.Name for a function, method, or operation returns the name
		/// but not the parameter types and order. This method re-builds the parameter
		/// string for a function by running through the parameter list for the function
		/// and formats a string "name(type,type,type)"
		/// </summary>
		/// <param name="f">The CodeFunction FunctionKind to return a parameter signature for.</param>
		/// <param name="IgnoreParms">Just return the name - try to find the first matching function.</param>
		/// <returns>A String representing the name and parameter signature for the
		/// function, or function like thing. Returns empty string if the function
		/// is not valid, or an exception occurs.</returns>
		private string GetFunctionSignature(CodeFunction f, bool IgnoreParms)
		{
			try
			{
				if (IgnoreParms)
					return (f.Name);
				string Result = GetSimpleName(f.Name) + "(";

				bool Done = false;
				foreach (CodeParameter p in f.Parameters)
				{
					// Parameter types are normalised so they compare against signatures built from
					// EA-Ids: spaces removed, namespace dropped, leading "const" stripped.
					string PType = p.Type.AsString.Trim();
					PType = PType.Replace(" ", "");
					PType = GetSimpleName(PType);
					// remove constant addition on string types
					if (PType.Length >= "const".Length
								&& PType.Substring(0, "const".Length) == "const")
						PType = PType.Substring("const".Length);
					// Because Interfaces in VBNet have (...,ByRef arg3:Integer), we are
					// having to switch arg types.
					if (PType == "Int32" && Language == "VBNet")
						PType = "Integer";
					// Produces "name(T1,T2)" with no spaces, for example Add(Int32,String) becomes
					// "Add(Int32,String)".
					if (Done)
						Result += "," + PType;
					else
						Result += PType;
					Done = true;
				}
				Result += ")";
				return (Result);
			}
			catch (Exception e)
			{
				Exceptions.Error(e);
			}
			return "";
		}

		/// <summary>
		/// Gets the closest CodeElement signature that matches the marked EA-Id
		/// </summary>
		/// <param name="Prop">The EnvDTE CodeFunction whose name and parameter signature will be used as a basis for comparison.</param>
		/// <param name="Member">The name and parameter signature of the Enterprise Architect code element that was marked with the EA-Id.</param>
		/// <returns>Name and parameter signature of the CodeFunction if it matches, or achievee the closest match. If not found, it will return the name with empty parentheses.</returns>
		private string GetPropertySignature(EnvDTE.CodeProperty Prop, string Member)
		{
			try
			{
				CodeFunction cf = null;
				for (int i = 1; i < 3; i++)
				{
					if (i == 1)
					{
						cf = Prop.Getter;
					}
					else if (i == 2)
					{
						cf = Prop.Setter;
					}
					if (cf != null)
					{
						string name = GetFunctionSignature(cf, false);
						// The accessor name is replaced with the property name while its parameter
						// list is kept, so a setter gives "Prop(value type)".
						name = Prop.Name + name.Substring(cf.Name.Length);
						if (name == Member)
							return Member;
					}
				}
				// When neither accessor matches, "Name()" is returned, so a Member written as
				// "Name()" still matches the property.
				return (Prop.Name + "()");
			}
			catch (Exception e)
			{
				// thrown if the Getter or Setter is null.
				Exceptions.Error(e);
			}
			return "";
		}

		/// <summary>
		/// For some reason the CodeModel.CodeTypeFromFullName just plain doesn't
		/// work when a namespace is the same as a class name. This function
		/// attempts to use the CodeModel.CodeTypeFromFullName first, to cut
		/// down on the number of times we have to switch the source window.
		/// When there are multiple namespaces and classes with the same name,
		/// we have to switch to the source window so that the CodeModel is
		/// loaded for the actual file we are looking for. This method attempts
		/// to order the namespace and classes listed in the CodeModel object
		/// so that we are more likely to choose the correct namespace and class
		/// combination.
		/// </summary>
		/// <param name="Name">The simple class name to search for in the CodeModel.</param>
		/// <param name="FilePath">The file path of the className to try</param>
		/// <returns></returns>
		private CodeType CodeTypeFromFullName(string Name, string FilePath)
		{
			CodeType Result = null;
			CodeElements Parts = null;
			try
			{
				Result = m_Project.CodeModel.CodeTypeFromFullName(Name);
				// The lookup result is returned as is when there is no file to narrow by, or when
				// the kind cannot have partial parts.
				if ((Result == null)
					|| string.IsNullOrEmpty(FilePath)
					|| (Result.Kind == vsCMElement.vsCMElementDelegate
					|| Result.Kind == vsCMElement.vsCMElementEvent
					|| Result.InfoLocation == EnvDTE.vsCMInfoLocation.vsCMInfoLocationExternal)
				)
					return (Result);

				switch (Result.Kind)
				{
					case vsCMElement.vsCMElementClass:
						Parts = ((CodeClass2)Result).Parts;
						break;
					case vsCMElement.vsCMElementStruct:
						Parts = ((CodeStruct2)Result).Parts;
						break;
					case vsCMElement.vsCMElementInterface:
						Parts = ((CodeInterface2)Result).Parts;
						break;
				}

				// if just one partial, then there is no issue with mulitple
				// classes with the same name, but loaded in different 
				// namespaces.
				Window window;
				if (Parts != null)
				{
					// With several partial parts the file is opened first, so the code model holds
					// the part that lives in FilePath.
					if (Parts.Count > 1)
					{
						if (string.IsNullOrEmpty(FilePath))
							return (null);
						window = VSIntegrate.theDTE.ItemOperations.OpenFile(FilePath, Constants.vsViewKindAny);
						if (window == null)
							return (null);
					}
					// Parts is a 1-based COM collection; the part whose first file name equals
					// FilePath, compared case-insensitively, is the one returned.
					for (int i = 1; i <= Parts.Count; i++)
					{
						CodeType t = (CodeType)Parts.Item(i);
						if ((t.ProjectItem != null)
							&& (string.Compare(FilePath, t.ProjectItem.get_FileNames(1), System.StringComparison.OrdinalIgnoreCase) == 0)
							)
						{
							//override this item
							Parts.Item(1);
							return (t);
						}
					}
				}
			}
			catch (Exception)
			{
				// just ignore, there seem to be problems with this. Return
				// the first if we can't figure out which one we are supposed to get
				// not much else we can do
			}
			// On any failure, or when no part matches, the first lookup result is returned.
			return (Result);
		}

		/// <summary>
		/// Gets the CodeElement from the Visual Studio Project using an Enterprise Architect
		/// Code Identifier String (EA-Id).
		/// </summary>
		/// <param name="CodeID">The Enterprise Architect Code Identifier (EA-Id).</param>
		/// <param name="FilePath">The file path of the element to try. Some elements
		/// are spanned across multiple partials. </param>
		/// <returns>EnvDTE.CodeElement</returns>
		private CodeElement CodeIDToElement(string CodeID, string FilePath)
		{
			try
			{
				string Dot;
				string Member = "";
				int Pos;
				bool IsProperty = false;
				bool IsMember = false;

				if (Language == "C++")
					Dot = "::";
				else
					Dot = ".";
				// EA-Id markers are turned into the language separator, for example "@Ns#Cls" in
				// C# becomes ".Ns.Cls"; C++ uses "::".
				CodeID = CodeID.Replace(MARKER_NAMESPACE, Dot);
				CodeID = CodeID.Replace(MARKER_CLASS, Dot);
				//handle the places where it messes up the "<anonymous>"
				CodeID = CodeID.Replace("::<anonymous>", "");
				// Attributes follow '$' and operations follow '%'; Pos > 0 means a marker at index
				// 0 is not treated as a split.
				Pos = CodeID.IndexOf('$');
				if (Pos > 0)
				{
					Member = CodeID.Substring(Pos + 1);
					CodeID = CodeID.Substring(0, Pos);
					IsProperty = true;
				}
				Pos = CodeID.IndexOf('%');
				if (Pos > 0)
				{
					Member = CodeID.Substring(Pos + 1);
					CodeID = CodeID.Substring(0, Pos);
					IsMember = true;
				}

				Property theProp = null;
				// if its a VB.Net Project, need to get the Application RootNamespace and add it
				if (Language == "VBNet")
				{
					theProp = m_Project.Properties.Item("RootNamespace");
					if (theProp != null)
					{
						// VB.NET code models put the project RootNamespace in front, so it is
						// prepended before the leading separator is stripped.
						CodeID = theProp.Value + CodeID;
					}
				}

				// remove the leading dot __IF__ found
				if (CodeID.Substring(0, Dot.Length) == Dot)
					CodeID = CodeID.Substring(Dot.Length);

				if (IsProperty)
				{
					CodeType ParentType = CodeTypeFromFullName(CodeID, FilePath);
					try
					{
						if (ParentType != null)
							return (ParentType.Members.Item(Member));
						else
							return (null);
					}
					catch (System.ArgumentException)
					{
						return (null);
					}
				}
				else if (IsMember)
				{
					// A member without a trailing ')' is given "()" so that it is looked up as a
					// call with no parameters.
					if (Member[Member.Length - 1] != ')') //allows [clearProperty()] to work
						Member += "()";
					int OpenParenPos = Member.IndexOf("(");
					int CloseParenPos = Member.IndexOf(")");
					if ((OpenParenPos > -1) && (CloseParenPos > OpenParenPos))
					{
						// get the clean function signature
						string ParmList = Member.Substring(OpenParenPos + 1, CloseParenPos - OpenParenPos - 1);
						Member = Member.Substring(0, OpenParenPos + 1);
						string[] Parms = ParmList.Split(',');
						bool FirstParm = true;
						foreach (string ParmX in Parms)
						{
							string Parm = ParmX;
							// Each parameter type keeps only the text after its last separator,
							// matching what GetSimpleName does on the code side.
							int CutPos = Parm.IndexOf(Dot);
							while (CutPos > -1)
							{
								Parm = Parm.Substring(CutPos + Dot.Length);
								CutPos = Parm.IndexOf(Dot);
							}
							if (FirstParm)
							{
								Member += Parm;
								FirstParm = false;
							}
							else
								Member += "," + Parm;
						}
						Member += ")";
						// Spaces are removed so "Add(int, string)" compares equal to the built
						// signature "Add(int,string)".
						Member = Member.Replace(" ", "");
					}
					CodeType ParentType = CodeTypeFromFullName(CodeID, FilePath);
					if (ParentType != null)
					{
						foreach (CodeElement c in ParentType.Members)
						{
							switch (c.Kind)
							{
								case vsCMElement.vsCMElementFunction:
								case vsCMElement.vsCMElementInterface:
								case vsCMElement.vsCMElementEventsDeclaration:
									// Matching ignores case, so EA type spellings that differ only
									// in case from the code model still match.
									if (GetFunctionSignature((CodeFunction)c, false).Equals(Member,
																			StringComparison.OrdinalIgnoreCase))
									{
										return (c);
									}
									break;
								case vsCMElement.vsCMElementProperty:
									if (GetPropertySignature((CodeProperty)c, Member).Equals(Member,
																			StringComparison.OrdinalIgnoreCase))
									{
										return (c);
									}
									break;
							}
						}
					}
					return (null);
				}
				else
				{
					return ((CodeElement)CodeTypeFromFullName(CodeID, FilePath));
				}
			}
			catch (Exception e)
			{
				Exceptions.Error(e);
			}
			return null;
		}


		/// <summary>
		/// Gives access to the DTE object to open the source code for a given object and
		/// may optionally be passed the FilePath where the object is stored. It passes the
		/// CodeID, to do a search through the symbols of the project for the correct
		/// type represented by the CodeID, and then allows us to show it in the code window.
		/// If the element is not found, the file itself is opened or focused.
		/// </summary>
		/// <param name="CodeID">The Enterprise Architect notation Project#Namespace@Class$Attribute%Operation@Decimal</param>
		/// <param name="FilePath">The FullName of the ProjectItem*</param>
		/// <returns>Returns True - if can show element in the editor window source code. Returns False - if failure or if cannot show element in the editor window source code.</returns>
		internal bool DisplayInSource(string CodeID, string FilePath)
		{
			try
			{
				CodeElement ce = CodeIDToElement(CodeID, FilePath);
				// Only elements defined in this project can be navigated to; otherwise the file
				// itself is opened or focused, and false is still returned.
				if ((ce != null) && (ce.InfoLocation == EnvDTE.vsCMInfoLocation.vsCMInfoLocationProject))
				{
					TryToShowLine(ce.ProjectItem, ce.StartPoint);
					return true;
				}
				else if (File.Exists(FilePath))
				{
					if (!VSIntegrate.theDTE.get_IsOpenFile(Constants.vsViewKindTextView, FilePath))
					{
						Window window = VSIntegrate.theDTE.OpenFile(Constants.vsViewKindTextView, FilePath);
						if (window != null)
						{
							window.Visible = true;
							window.SetFocus();
						}
					}
					else
					{
						foreach (Window openWindow in VSIntegrate.theDTE.Windows)
						{
							// The path comparison is exact and case-sensitive, so a path that
							// differs in case focuses nothing.
							if (openWindow.Document != null && openWindow.Document.FullName == FilePath)
							{
								openWindow.SetFocus();
								break;
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				Exceptions.Warning(e);
			}
			return (false);
		}

        private EnvDTE.UIHierarchyItem FindSolutionItem(EnvDTE.UIHierarchyItem h, string strFile)
        {
            UIHierarchyItem hChild;
            bool Expanded;
            foreach (EnvDTE.UIHierarchyItem uihChild in h.UIHierarchyItems)
            {
                try
                {
                    if (uihChild.Name == strFile)
                        return uihChild;
                    // Searching children may expand nodes, so each node's expanded state is saved
                    // and put back to leave the tree as it was.
                    Expanded = uihChild.UIHierarchyItems.Expanded;
                    hChild = FindSolutionItem(uihChild, strFile);
                    uihChild.UIHierarchyItems.Expanded = Expanded;
                    if (hChild != null)
                        return (hChild);
                }
                catch { }
            }

            return null;
        }

		/// <summary>
		/// Expands the specific element in the Solution Explorer tree view.
		/// </summary>
		internal void DisplayInSolutionExplorer(string CodeID)
		{
			try
			{
				UIHierarchy uiHierarchy = GetUIHierarchy(vsWindowType.vsWindowTypeSolutionExplorer);

                if (uiHierarchy == null) return;

                // Item(1) is the solution node; the project is looked up beneath it by name.
                UIHierarchyItem proj = uiHierarchy.UIHierarchyItems.Item(1).
                                                        UIHierarchyItems.Item(this.m_Project.Name);


                CodeElement ce = CodeIDToElement(CodeID, "");

                // VB.NET projects and elements that are not found fall back to the file name of
                // the node selected in the tree view.
                if ((ce != null) && (ce.InfoLocation == vsCMInfoLocation.vsCMInfoLocationProject) && (Language != "VBNet"))
                {
                    System.Diagnostics.Trace.WriteLine("SFindSolutionItem (" + ce.ProjectItem.Name + ")" );
                    proj = FindSolutionItem(proj, ce.ProjectItem.Name);
                }
                else if (proj != null)
                {
                    System.Diagnostics.Trace.WriteLine("SFindSolutionItem By FileName)");
                    string strFile = (VSIntegrate.theTreeView.SelectedNode as EATreeNode).GetFilePath();
                    strFile = strFile.Substring(strFile.LastIndexOf('\\')+1);
                    proj = FindSolutionItem(proj, strFile);
                }

                if (proj != null)
                {
                    System.Diagnostics.Trace.WriteLine("Selecting Element (" + proj.Name + ")");
                    proj.Select(vsUISelectionType.vsUISelectionTypeSelect);
                    for (int i = 1; i <= VSIntegrate.theDTE.Windows.Count; i++)
                    {
                        if (VSIntegrate.theDTE.Windows.Item(i).Type == vsWindowType.vsWindowTypeSolutionExplorer)
                        {
                            System.Diagnostics.Trace.WriteLine("Setting Focus to Window");
                            VSIntegrate.theDTE.Windows.Item(i).SetFocus();
                            break;
                        }
                    }
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine("No UIHierarchyItems Found");
                }

			}
			catch (Exception e)
			{
				Exceptions.Warning(e);
			}
		}

		internal UIHierarchy GetUIHierarchy(vsWindowType vsType)
		{
			for (int i = 1; i <= VSIntegrate.theDTE.Windows.Count; i++)
			{
				if (VSIntegrate.theDTE.Windows.Item(i).Type == vsType)
					return ((UIHierarchy)(VSIntegrate.theDTE.Windows.Item(i).Object));
			}
			return null;
		}

		/// <summary>
		/// This method keeps us from displeasing the VS api. Only time we can
		/// guarantee this will work is at startup.
		/// </summary>
		/// <param name="ProjItem"></param>
		/// <param name="tp"></param>
		private void TryToShowLine(ProjectItem ProjItem, TextPoint tp)
		{
			try
			{
				if (ProjItem == null)
				{
					return;
				}
				// The item is opened and activated first, because Document is only available on an
				// open item.
				if (!ProjItem.get_IsOpen(Constants.vsViewKindAny))
				{
					ProjItem.Open(Constants.vsViewKindAny).Activate();
				}
				if (ProjItem.Document.Object("TextDocument") is TextDocument)
				{
					TextDocument td = (TextDocument)(ProjItem.Document.Object("TextDocument"));
					if (td != null)
					{
						EditPoint tmpEditPoint = td.CreateEditPoint(null);
						// The edit point centres the line in the view, and the selection then
						// moves the caret onto the element's start.
						tmpEditPoint.MoveToLineAndOffset(tp.Line, tp.LineCharOffset);
						tmpEditPoint.TryToShow(vsPaneShowHow.vsPaneShowCentered, tmpEditPoint);
						td.Selection.MoveToLineAndOffset(tp.Line, tp.LineCharOffset);
					}
				}
			}
			catch (Exception e)
			{
				Exceptions.Error(e);
			}
		}
		#endregion

		#region Extended Functionality 

		/// <summary>
		/// Connects the project to an Enterprise Architect package by writing a connection
		/// XML file into the solution's app data folder and notifying Enterprise Architect.
		/// </summary>
		/// <returns>Returns True - success. Returns False - failure to establish a connection.</returns>
		internal bool CreateConnection(string EAPackageGuid)
		{
			try
			{
				// A project holds only one connection, so connecting an already linked project
				// returns false and writes nothing.
				if (!string.IsNullOrEmpty(m_EAPackageGuid))
					return false;
				XmlDocument xmldoc = new XmlDocument();
				XmlElement xmlelem = xmldoc.CreateElement("SoltavexSync");
				xmldoc.AppendChild(xmlelem);
				XmlNode node;
				node = xmldoc.CreateElement("CodeModel");
				xmlelem.AppendChild(node);
				XmlElement tmp;
				tmp = xmldoc.CreateElement("SolutionPath");
				tmp.InnerText = (VSSolution.FullName).ToString();
				xmlelem.AppendChild(tmp);
				tmp = xmldoc.CreateElement("ProjectName");
				tmp.InnerText = m_Project.Name;
				xmlelem.AppendChild(tmp);
				tmp = xmldoc.CreateElement("VSProjectGuid");
				tmp.InnerText = m_Guid.ToUpper();
				xmlelem.AppendChild(tmp);
				XmlElement options;
				options = xmldoc.CreateElement("Options");
				xmlelem.AppendChild(options);
				tmp = xmldoc.CreateElement("Language");
				tmp.InnerText = Language;
				options.AppendChild(tmp);
				// The file is named after the package guid in the solution's app data folder;
				// DeleteConnection builds the same path to remove it.
				string ConnectionFile = VSSolution.GetAppDataFolder() + EAPackageGuid + ".xml";
				xmldoc.Save(ConnectionFile);
				// The guid is recorded only after the file is saved, so a failed save leaves the
				// project unconnected.
				m_EAPackageGuid = EAPackageGuid;
				string args = "SetMDGConnection={Connect=1;PackageGuid=" + EAPackageGuid + "}";
				VSIntegrate.theTreeView.ExecuteCommand(VSIntegrate.thePackage.GetBaseURL() + args, null, false);
				return true;
			}
			catch (Exception e)
			{
				Exceptions.Error(e);
				return false;
			}

		}

		/// <summary>
		/// This method is normally called when disconnecting from Enterprise Architect. It
		/// removes the connection file from the solution's app data folder.
		/// </summary>
		/// <returns>True - success. False - failure.</returns>
		internal bool DeleteConnection()
		{
			try
			{
				string ConnectionFile = VSSolution.GetAppDataFolder() + m_EAPackageGuid + ".xml";
				File.Delete(ConnectionFile);
				string args;
				args = "SetMDGConnection={Connect=0;PackageGuid=" + m_EAPackageGuid + "}";
				VSIntegrate.theTreeView.ExecuteCommand(VSIntegrate.thePackage.GetBaseURL() + args, null, false);
				// The guid is cleared last, so if the delete or the notification throws, the
				// connection is still recorded and can be tried again.
				m_EAPackageGuid = "";
				return true;
			}
			catch (Exception e)
			{
                Exceptions.Warning(e);
				return false;
			}
		}
		#endregion

	}
}
