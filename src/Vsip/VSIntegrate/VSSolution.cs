using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using EnvDTE;

using Microsoft.Win32;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;

namespace Vsip.VSIntegrate
{
	/// <summary>
	/// Handle the Visual Studio Solution and Projects Information
	/// </summary>
	class VSSolution
	{
		/// <summary>
		/// Keyed by the project GUID string from RefreshProjects; AddProject never replaces an
		/// existing entry, so a project is kept once.
		/// </summary>
		public Dictionary<string, VSProject> m_Projects = new Dictionary<string, VSProject>();
		private bool m_bPrompt4Project = false;			
				
		private bool m_bHasMultipleEAs = false;

		internal void RefreshProjects()
		{
			uint pceltFetched = 0;
			Guid vGuid = System.Guid.Empty;
			IEnumHierarchies hierarchies = null;
			
			try
			{
				IVsSolution sln = (IVsSolution)VSIntegrate.thePackage.GetAService(typeof(IVsSolution));
				if (sln != null)
				{
					// Only projects loaded in the solution are enumerated; unloaded ones never
					// reach m_Projects.
					sln.GetProjectEnum((uint)__VSENUMPROJFLAGS.EPF_LOADEDINSOLUTION, ref vGuid, out hierarchies);
					IVsHierarchy[] hs = new IVsHierarchy[1];
					if (hierarchies != null)
					{
						// Next returns 0 only while it fetches the requested single item, so the
						// loop ends on the first short fetch.
						while (hierarchies.Next(1, hs, out pceltFetched) == 0)
						{
							Guid pg;
							// The GUID read here becomes the dictionary key.
							hs[0].GetGuidProperty((uint)VSConstants.VSITEMID.Root,(int)__VSHPROPID.VSHPROPID_ProjectIDGuid,out pg);
							object pvar;
							hs[0].GetProperty((uint)VSConstants.VSITEMID.Root,(int)__VSHPROPID.VSHPROPID_ExtObject,out pvar);
							// A hierarchy whose property is not an EnvDTE Project is passed over,
							// and the enumeration goes on.
							Project p = pvar as Project;
							if (p != null)
								AddProject(pg.ToString(), p);
						}
					}
				}
			}
			catch(Exception e)
			{
				Exceptions.Warning(e);
			}
		}

		/// <summary>
		/// A null xml falls back to the package's tree view; if that is null too, the links are
		/// left as they were.
		/// </summary>
		internal void RedoConnections(System.Xml.XmlDocument xml)
		{
			// Note.. We have to requery the saved EA settings to make sure the connections are up to date
			// This might be a mismatch of thinking between an emebdded model, a generic model and packages...

			// Check all packages are connected...
			// Some packages are going to be associated to projects

			if (xml == null)
			{
				xml = VSIntegrate.thePackage.m_XmlTreeView;
			}
			if (xml == null)
				return;

			try
			{
				// Assume cross-project EA packages, and get a list
				XmlNodeList GUIDList = xml.SelectNodes(
					"//ModelItem[@NodeType=\"0\"] | " +
					"//ModelItem[@NodeType=\"1\"] | " +
					"//ModelItem[@NodeType=\"3\"]"
					);

				Dictionary<string, int> ValidModels = new Dictionary<string, int>();
				foreach (XmlElement el in GUIDList)
					ValidModels.Add(el.GetAttributeNode("GUID").Value, 0);

				// Clear all, we are going to repopulate with valid responses...
				bool bWholeTree = xml.SelectSingleNode("ROOT/ModelItem[@NodeType=\"0\"]") != null;
				foreach (VSProject p in m_Projects.Values)
				{
					// Links are cleared before rescanning, so a project whose settings file is
					// gone or unmatched ends with an empty package GUID. A branch only holds some
					// packages: links to packages outside it are kept.
					if (bWholeTree || ValidModels.ContainsKey(p.m_EAPackageGuid))
						p.m_EAPackageGuid = "";
				}

				{
					string AppDataDir = GetAppDataFolder();
					{
						string[] AppDataList = System.IO.Directory.GetFiles(AppDataDir);
						{
							int nCountEntries = 0;
							foreach (string item in AppDataList)
							{
								string strName = System.IO.Path.GetFileName(item);
								if (strName.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
								{
									// Drops the four-character ".xml" suffix, so "abc.xml" gives
									// package key "abc".
									string strPackage = strName.Substring(0, strName.Length - 4);
									if (ValidModels.ContainsKey(strPackage))
									{
										XmlDocument doc = new XmlDocument();
										doc.XmlResolver = null;
										doc.Load(item);
										XmlNode sg = doc.SelectSingleNode("//SoltavexSync/VSProjectGuid");
										if (sg != null)
										{
											string strGuid = sg.InnerText;
											foreach (VSProject p in m_Projects.Values)
											{
												// Case-insensitive compare, so GUIDs saved in either
												// case still match.
												if(string.Compare(p.m_Guid,strGuid,true)==0)
												{
													// Several settings files naming the same project
													// leave it linked to whichever file is read last.
													p.m_EAPackageGuid = strPackage;
													nCountEntries ++;
												}
											}
										}

									}
								}
							}

						}
					}
				}

			}
			catch (System.Exception e)
			{
				Exceptions.Warning(e);
			}


		}



		/// <summary>
		/// Returns the first project linked to the package, or null; an empty EAGuid matches every
		/// unlinked project.
		/// </summary>
		internal VSProject GetLinkedVSProject(string EAGuid)
		{
			try
			{
				foreach (VSProject p in m_Projects.Values)
				{
					if (p.m_EAPackageGuid == EAGuid)
					{
						return p;
					}
				}
			}
			catch (Exception e)
			{
				Exceptions.Warning(e);
			}

			return null;
		}

		internal VSProject GetProjectForEnvDTEProject(EnvDTE.Project FindProject)
		{
			try
			{
				foreach (VSProject p in m_Projects.Values)
				{
					if (p.m_Project.Equals(FindProject))
						return p;
				}
			}
			catch (Exception e)
			{
				Exceptions.Warning(e);
			}
			return null;
		}

		/// <summary>
		/// Returns null when there is no solution, no Solution Items folder, or any failure while
		/// walking the projects.
		/// </summary>
		internal Project GetSolutionItems()
		{
			// Check for Solution, but no Solution Items...
			try
			{
				if (VSIntegrate.theDTE.Solution != null)
				{
					foreach (Project p in VSIntegrate.theDTE.Solution.Projects)
					{
						if (p.Kind == EnvDTE.Constants.vsProjectKindSolutionItems)
							return p;
					}
				}
			}
			catch
			{
				//Just leave this
			}
			return null;
		}

		internal bool PromptForProject
		{
			set
			{
				m_bPrompt4Project = value;
			}
			get
			{
				return m_bPrompt4Project;
			}
		}

		internal bool HasMultipleEAs
		{
			set
			{
				m_bHasMultipleEAs = value;
			}
			get
			{
				return m_bHasMultipleEAs;
			}
		}

		/// <summary>
		/// With exactly one model file it is remembered and returned; with several the remembered
		/// choice wins, else the user may be asked once; otherwise null.
		/// </summary>
		internal string AttachedEAP()
		{
			m_bHasMultipleEAs = false;
			Project p = GetSolutionItems();

			if (p != null)
			{
				List<string> listFiles = new List<string>();
				foreach (ProjectItem pi in p.ProjectItems)
				{
					if (pi.Name.EndsWith(".eap", StringComparison.OrdinalIgnoreCase))
					{
						// FileNames is indexed from 1 here, giving the item's full path.
						listFiles.Add(pi.FileNames[1]);
					}
				}

				if (listFiles.Count == 1)
				{
					SetRegistryLastPrjEntry(listFiles[0]);
					return listFiles[0];
				}
				else if (listFiles.Count > 1)
				{
					m_bHasMultipleEAs = true;
					RegistryKey registryKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\Soltavex Systems\\MDG Integrate");
					if (registryKey != null)
					{
						try
						{
							// A missing value returns the boxed 0 default, so the cast throws and
							// the empty catch falls through to the prompt.
							string LastLoadPrj = (string)registryKey.GetValue("LastLoadPrj", 0);
							if (!String.IsNullOrEmpty(LastLoadPrj))
							{
								if (listFiles.Contains(LastLoadPrj))
									return LastLoadPrj;
							}
						}
						catch { }// no registry settings?
						finally { registryKey.Close(); }
					}

					if (PromptForProject)
					{
						// Cleared before showing the dialog, so cancelling still suppresses later
						// prompts.
						PromptForProject = false;	// Don't prompt again until restart or new EAP

						List<object> objects = new List<object>();
						foreach (string item in listFiles)
						{
							objects.Add(item);
						}
						object final = null;
						ChooseString cs = new ChooseString();
						final = cs.PromptUser("Please Select a EA Project to load:", listFiles, objects);
						if (final != null)
						{
							SetRegistryLastPrjEntry((string)final);
							return (string)final;
						}
					}
				}
			}

			return null;
		}

		private void SetRegistryLastPrjEntry(string strFilename)
		{
			RegistryKey registryKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\Soltavex Systems\\MDG Integrate");
			if (registryKey != null)
			{
				try
				{
					registryKey.SetValue("LastLoadPrj", strFilename);
					registryKey.Close();
				}
				catch { }// no registry settings?
			}
		}

		/// <summary>
		/// Goes through AttachedEAP, so it may show the selection prompt and write the registry.
		/// </summary>
		internal bool IsEAPAttached()
		{
			return !String.IsNullOrEmpty(AttachedEAP());
		}

		public ProjectItem GetEAPItem()
		{
			// Return the first .EAP item in the Solution Items "project"
			Project p = GetSolutionItems();
			if (p != null)
			{
				foreach (ProjectItem pi in p.ProjectItems)
				{
					if (pi.Name.EndsWith(".eap", StringComparison.OrdinalIgnoreCase))
						return pi;
				}
			}
			return null;
		}

		internal void SetEAP(string EAPFilePath)
		{
			// Setting / resetting the EAP file in the solution

			try
			{
				// A null or empty path removes every model file item from Solution Items.
				if (String.IsNullOrEmpty(EAPFilePath))
				{
					// If we are being asked to remove the EA file.. then we have to look for an existing Solution Items Project...
					Project p = GetSolutionItems();
					if (p != null)
					{
						// A copy is enumerated, since each removal changes the live collection.
						foreach (ProjectItem pi in p.ProjectItems.Cast<ProjectItem>().ToList())
						{
							if (pi.Name.EndsWith(".eap", StringComparison.OrdinalIgnoreCase))
								pi.Remove();
						}
					}
				}
				else
				{
					// Will add to Solution Items Project if not found
					VSIntegrate.theDTE.ExecuteCommand("View.SolutionExplorer", "");
					UIHierarchy vHier = (UIHierarchy)VSIntegrate.theDTE.Windows.Item(EnvDTE.Constants.vsWindowKindSolutionExplorer).Object;
					// Selecting the top node (the solution) first makes AddExistingItem place the
					// file under Solution Items.
					UIHierarchyItem vItem = vHier.UIHierarchyItems.Item(1);
					vItem.Select(vsUISelectionType.vsUISelectionTypeSelect);

					VSIntegrate.theDTE.ItemOperations.AddExistingItem(EAPFilePath);
				}
			}
			catch (Exception e)
			{
				Exceptions.Error(e);
			}
		}

		/// <summary>
		/// Throws if DTEProject is null because Kind is read first.
		/// </summary>
		internal void AddProject(string ProjectGuid, Project DTEProject)
		{
			//Skip the Miscellaneous Files and Solution Items "projects"
			switch (DTEProject.Kind)
			{
				case EnvDTE.Constants.vsProjectKindMisc:
				case EnvDTE.Constants.vsProjectKindSolutionItems:
					return;
			}

			if(m_Projects.ContainsKey(ProjectGuid))
				return;

			m_Projects.Add(ProjectGuid, new VSProject(DTEProject, ProjectGuid));
		}

		/// <summary>
		/// The default is the solution's first project.
		/// </summary>
		internal enum ELanguage { Default = 1 }

		/// <summary>
		/// Projects.Item uses a one-based index; on failure an empty name is returned.
		/// </summary>
		internal static string GetProjectName(int index)
		{
			try
			{
				Project p = VSIntegrate.theDTE.Solution.Projects.Item(index);
				return p.Name;
			}
			catch (Exception e)
			{
				Exceptions.Warning(e);
			}
			return "";
		}

		internal static string FullName
		{
			get
			{
				return VSIntegrate.theDTE.Solution.FullName;
			}
		}

		/// <summary>
		/// Creates the folder on first use; returns an empty string if the lookup or creation
		/// fails.
		/// </summary>
		internal static string GetAppDataFolder()
		{
			try
			{
				string Path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
				if (!Path.EndsWith("\\"))
				{
					Path = Path + "\\";
				}
				Path = Path + "Soltavex Systems\\VSNetLink\\";
				if (!System.IO.Directory.Exists(Path))
				{
					System.IO.Directory.CreateDirectory(Path);
				}
				return Path;
			}
			catch (Exception e)
			{
				Exceptions.Warning(e);
			}
			return "";
		}

	}
}
