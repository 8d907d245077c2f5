/*
 * Links an EA repository to a Team Foundation work item store and its projects. Init reads the
 * server name from an XML reply to a repository custom command. SetupServerConnection then
 * resolves and authenticates the server, loads the WorkItemStore and picks a project, prompting
 * through frmLinkProperties when a name is missing. The connection state lives in instance fields
 * that the other methods reach through the static theTeamLink, and Init points that static at the
 * instance being set up. The package and element commands first check IsProjectConnected, then
 * hand the work to VSIntegrateTS forms or write tagged values on the elements.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Win32;
using EnvDTE80;
using System.Runtime.InteropServices;
using System.Collections;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using System.Xml;

namespace Vsip.VSIntegrate
{
    [ComVisible(false)]
    public class TeamLink
    {
        /// <summary>
        /// Server name as configured or typed. When the server is resolved from an empty name, it
        /// is replaced by the server's own Name.
        /// </summary>
        internal string m_TeamServerName;
        internal string m_ProjectName;
        /// <summary>
        /// Stays null until SetupServerConnection resolves a server. Disconnect sets it back to
        /// null, and so does a failed lookup in the first stage of SetupServerConnection.
        /// </summary>
        internal Microsoft.TeamFoundation.Client.TeamFoundationServer m_Server;
        /// <summary>
        /// Loaded through the server's GetService after authentication. IsServerConnected needs
        /// both this and m_Server to be set.
        /// </summary>
        internal Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemStore m_WorkItemStore;
        /// <summary>
        /// Set only when m_ProjectName names a project in the store. IsProjectConnected needs it,
        /// and work item creation and type lookups read it directly.
        /// </summary>
        internal Microsoft.TeamFoundation.WorkItemTracking.Client.Project m_Project;
        /// <summary>
        /// Filled with eleven element field names in the constructor.
        /// </summary>
        internal ArrayList m_aryElementFields;
        internal EA.Repository m_Repository;

        /// <summary>
        /// Fallback returned by GetDTEPath when the DTE service is not available. A successful
        /// lookup overwrites it, and later fallbacks return that value.
        /// </summary>
        private string m_strDTERegPath = @"Software\Microsoft\VisualStudio\8.0";
        internal string strServerMsg = "Please enter the name of the team foundation server";
        internal string strProjectMsg = "Please select a project for storing work items";
        /// <summary>
        /// {0} is replaced by the current server name when the message is shown.
        /// </summary>
        internal string strSetupTeamExplorer = "Enterprise Architect was not able to connect to server: {0}\nPlease establish a connection to the Team Foundation Server using the Team Explorer first.";
        /// <summary>
        /// When false, SetupServerConnection never shows the server prompt. The project prompt does
        /// not depend on this flag.
        /// </summary>
        internal bool bShowLinkDlg = true;

        /// <summary>
        /// Shared instance that most commands use in place of this. Init reassigns it, so the
        /// static and the caller's object are the same after a call to Init.
        /// </summary>
        public static TeamLink theTeamLink = new TeamLink();

        /// <summary>
        /// Holds the field mapping document loaded by LoadMappedType. XmlResolver is null, so no
        /// external resources are resolved while loading.
        /// </summary>
        private System.Xml.XmlDocument m_xmlDoc = new System.Xml.XmlDocument() { XmlResolver = null };

        public TeamLink()
        {
            // Replaces the built-in prompt texts with the resource strings.
            strServerMsg = VSIntegrateTS.Properties.Resources.ENTER_TEAM_NAME;
            strProjectMsg = VSIntegrateTS.Properties.Resources.ENTER_PROJECT_NAME;
            strSetupTeamExplorer = VSIntegrateTS.Properties.Resources.MAKE_CONNECTION_FIRST;
            m_aryElementFields = new ArrayList();
            m_aryElementFields.Add("Name");
            m_aryElementFields.Add("Alias");
            m_aryElementFields.Add("Status");
            m_aryElementFields.Add("Difficulty");
            m_aryElementFields.Add("Priority");
            m_aryElementFields.Add("Author");
            m_aryElementFields.Add("KeyWords");
            m_aryElementFields.Add("Phase");
            m_aryElementFields.Add("Version");
            m_aryElementFields.Add("Notes");
            m_aryElementFields.Add("Stereotype");

            System.Diagnostics.Trace.WriteLine("End TeamLink");
        }
        /// <summary>
        /// Asks the Visual Studio DTE global service for its RegistryRoot and caches it. If the
        /// service is missing or the call throws, the last stored path is returned, and the failure
        /// is traced and reported instead of being thrown.
        /// </summary>
        public string GetDTEPath()
        {
            try
            {
                DTE2 objdte = (DTE2)Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(EnvDTE.DTE));
                if (objdte != null)
                {
                    m_strDTERegPath = objdte.RegistryRoot;
                }

            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.WriteLine("GetDTEPath:FAILED");
                Exceptions.Error(exc);
            }

            return m_strDTERegPath;
        }

        public string TeamServerName
        {
            get { return m_TeamServerName; }
            set { m_TeamServerName = value; }
        }

        public string ProjectName
        {
            get { return m_ProjectName; }
            set { m_ProjectName = value; }
        }

        /// <summary>
        /// Returns an empty string when the connection sequence ran, "Repository required" for a
        /// null repository, "Config error" when the reply has no SERVER node or no usable name, or
        /// the message of any exception thrown.
        /// </summary>
        public string Init(EA.Repository Repository)
        {
            if (Repository == null)
            {
                return "Repository required";
            }

            m_Repository = Repository;
            // Later calls in this class go through theTeamLink, so it must refer to the instance
            // that holds this repository.
            theTeamLink = this;
            string strRCXML;
            XmlDocument xmlRCDoc;
            XmlNode xmlRCNode;
            string strTSName;

            try
            {
                // The reply is parsed as XML, and only the name attribute of /TSCONFIG/SERVER is
                // read. A reply that is not well-formed throws, and the catch turns that into the
                // returned message.
                strRCXML = Repository.CustomCommand("CTeamServer", "GetTeamServerConnection", "");
                xmlRCDoc = new XmlDocument();
                xmlRCDoc.XmlResolver = null;
                xmlRCDoc.LoadXml(strRCXML);
                xmlRCNode = xmlRCDoc.SelectSingleNode("/TSCONFIG/SERVER");
                if (xmlRCNode != null)
                {
                    strTSName = string.Empty;
                    if (xmlRCNode.Attributes.GetNamedItem("name") != null)
                    {
                        strTSName = xmlRCNode.Attributes.GetNamedItem("name").Value;
                    }

                    // An empty name makes SetServerProjectName return false at once, which gives
                    // "Config error". Otherwise the stored server name and the registry default
                    // project are set, and a non-dialog connection is tried.
                    if (theTeamLink.SetServerProjectName(strTSName, theTeamLink.GetDefaultProject(), false))
                    {
                        if (strTSName != string.Empty)
                        {
                            // The result of Connect is not checked, so Init returns success once
                            // the server name is accepted.
                            theTeamLink.Connect();
                            return "";
                        }
                        else
                            return "Config error";
                    }
                    else
                        return "Config error";
                }
                else
                    return "Config error";
            }
            catch (Exception exc)
            {
                return exc.Message;            
            }
            finally
            {
                // Force the link controls to be set back to default
                EAWorkItemView theView = EAWorkItemView.GetView();
                // Runs on every return path, including the early "Config error" returns and
                // exceptions.
                if (theView != null)
                {
                    theView.EnableDisableToolbarBtns(false);
                }
            }
        }

        /// <summary>
        /// Goes through the shared instance's store. A null result or any exception means false, so
        /// an id of 0, an unknown id or a missing store all give false.
        /// </summary>
        public bool IsValidWorkItem(int nWorkId)
        {
            try
            {
                WorkItem workItem = theTeamLink.GetWorkItem(nWorkId);
                if (workItem != null)
                    return true;
            }
            catch
            {
                return false;
            }

            return false;
        }

        internal Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemStore GetStore()
        {
            return m_WorkItemStore;
        }

        /// <summary>
        /// Returns an empty array when no store is loaded, otherwise the names of the store's
        /// projects in enumeration order.
        /// </summary>
        internal String[] Projects()
        {
            List<string> aryProjects = new List<string>();

            if (m_WorkItemStore == null)
            {
                return aryProjects.ToArray();
            }

            foreach (Microsoft.TeamFoundation.WorkItemTracking.Client.Project p in m_WorkItemStore.Projects)
            {
                aryProjects.Add(p.Name);
            }

            return aryProjects.ToArray();

        }

        /// <summary>
        /// Clears every connection field. It also writes an empty default project to the registry,
        /// so a later Init starts with no project name.
        /// </summary>
        public void Disconnect()
        {
            m_TeamServerName = string.Empty;
            m_ProjectName = string.Empty;
            m_WorkItemStore = null;
            m_Project = null;
            m_Server = null;

            SetDefaultProject(string.Empty);
        }

        /// <summary>
        /// Works in three stages. First it resolves m_Server when there is none or its Name differs
        /// from m_TeamServerName. Second, it prompts again if there is still no server. Third, it
        /// authenticates and loads the store and the project. It returns false on a cancelled
        /// prompt or a reported error. If no server was found and no prompt was allowed, it still
        /// returns true. The out values are filled only when a server is resolved from an empty
        /// name or after the second-stage prompt.
        /// </summary>
        internal bool SetupServerConnection(out string strSerName, out string strSerUri, bool ProjectAlso, bool bConnectDialog)
        {
            bool bIsConnectDialog = false;
            frmLinkProperties dlg = new frmLinkProperties();
            strSerName = string.Empty;
            strSerUri = string.Empty;

            // A server whose Name already matches is reused, so repeated calls skip the lookup.
            if ((m_Server == null) || (m_Server.Name != m_TeamServerName))
            {
                try
                {
                    if (string.IsNullOrEmpty(m_TeamServerName))
                    {
                        if (bShowLinkDlg)
                        {
                            DialogResult dRes = dlg.Prompt(strServerMsg, false);

                            if (dRes != DialogResult.OK)
                                return false;
                            bIsConnectDialog = true;
                        }
                        // Read even when no prompt was shown, so with bShowLinkDlg false the names
                        // come from whatever state the new dialog holds.
                        m_TeamServerName = dlg.GetServerName();
                        m_ProjectName = dlg.GetProjectSelected();

                        // The first lookup, without credentials, only learns the canonical name
                        // and URI. The server is then fetched again under that name with a UI
                        // credentials provider, so that authentication can prompt the user.
                        m_Server = Microsoft.TeamFoundation.Client.TeamFoundationServerFactory.GetServer(m_TeamServerName);
                        if (m_Server != null)
                        {
                            strSerName = m_Server.Name;
                            strSerUri = m_Server.Uri.ToString();
                            m_TeamServerName = strSerName;
                            m_Server = null;
                            m_Server = Microsoft.TeamFoundation.Client.TeamFoundationServerFactory.GetServer(m_TeamServerName,
                                new Microsoft.TeamFoundation.Client.UICredentialsProvider());
                            m_Server.EnsureAuthenticated();
                        }
                    }
                    else
                    {
                        // A configured name is used as given, with interactive credentials, and no
                        // out values are set.
                        m_Server = Microsoft.TeamFoundation.Client.TeamFoundationServerFactory.GetServer(m_TeamServerName,
                            new Microsoft.TeamFoundation.Client.UICredentialsProvider());
                        m_Server.EnsureAuthenticated();
                    }
                }
                catch (Exception exc)
                {
                    // A server that could not be had for the configured name leaves none, not the
                    // one connected before. TF30076 is only reported as a Team Explorer setup
                    // problem when the dialog was shown in this call. Other failures here are
                    // dropped, and the next block decides whether to prompt again.
                    m_Server = null;
                    if ((bIsConnectDialog) && (exc.Message.Contains("TF30076")))
                    {
                        MessageBox.Show(string.Format(strSetupTeamExplorer, m_TeamServerName), "EA TFS Connection");
                         return false;
                    }
                }
            }

            try
            {
                // Runs only when the first stage left no server and the dialog was not already
                // shown in this call, so the user sees the server prompt at most once per call.
                if ((m_Server == null) && (bShowLinkDlg) && !bIsConnectDialog)
                {
                    DialogResult dRes = dlg.Prompt(strServerMsg, false);

                    if (dRes != DialogResult.OK)
                        return false;
                    m_TeamServerName = dlg.GetServerName();
                    m_ProjectName = dlg.GetProjectSelected();
                    // When the user asks for it, the chosen project is saved as the registry
                    // default before connecting.
                    if (dlg.SetDefault())
                    {
                        theTeamLink.SetDefaultProject(dlg.GetProjectSelected());
                    }

                    m_Server = Microsoft.TeamFoundation.Client.TeamFoundationServerFactory.GetServer(m_TeamServerName,
                        new Microsoft.TeamFoundation.Client.UICredentialsProvider());
                    if (m_Server != null)
                    {
                        strSerName = m_Server.Name;
                        strSerUri = m_Server.Uri.ToString();
                        m_Server.EnsureAuthenticated();
                    }
                }
            }
            catch (Exception exc)
            {
                // Any failure in this stage ends the call with false. The TF30076 text gets the
                // Team Explorer message, and other failures are reported.
                if (exc.Message.Contains("TF30076"))    
                {
                    MessageBox.Show(string.Format(strSetupTeamExplorer, m_TeamServerName), "EA TFS Connection");
                }
                else
                {
                    Exceptions.Error(exc);
                }
                return false;
            }
            

            try
            {
                // Also covers a server reused from an earlier call or resolved by name without
                // authenticating.
                if ((m_Server != null) && (m_Server.HasAuthenticated == false))
                {
                    m_Server.EnsureAuthenticated();
                }

                if ((m_Server != null) && m_Server.HasAuthenticated)
                {
                    // The as cast leaves the store null if the service is not a WorkItemStore.
                    // IsServerConnected then stays false, and the project steps are skipped.
                    m_WorkItemStore = m_Server.GetService(typeof(Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemStore)) as Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemStore;
                    if (ProjectAlso && m_WorkItemStore != null)
                    {
                        // Starts as Cancel, so when a project name is already known no dialog
                        // appears and the selection block below is skipped.
                        DialogResult dResProject = System.Windows.Forms.DialogResult.Cancel;
                        if (string.IsNullOrEmpty(m_ProjectName))
                        {
                            dlg.SetServerProjectName(m_TeamServerName, string.Empty);
                            dResProject = dlg.Prompt(strProjectMsg, true);
                        }
                        if (dResProject == DialogResult.OK)
                        {
                            if (dlg.SetDefault())
                            {
                                theTeamLink.SetDefaultProject(dlg.GetProjectSelected());
                            }
                            m_ProjectName = dlg.GetProjectSelected();
                            // Indexes the store by the selected name; this assignment is repeated
                            // by the membership check that follows.
                            m_Project = m_WorkItemStore.Projects[m_ProjectName];
                        }
                    }

                    
                    // Checks the name against the store's projects. For example, a saved name that
                    // the store no longer has leaves m_Project null, so IsProjectConnected becomes
                    // false while the server stays connected.
                    if ((m_WorkItemStore != null) && (!(string.IsNullOrEmpty(m_ProjectName))))
                    {
                        if (m_WorkItemStore.Projects.Contains(m_ProjectName))
                        {
                             m_Project = m_WorkItemStore.Projects[m_ProjectName];
                        }
                        else
                        {
                            m_Project = null;
                        }

                    }

                }
            }
            catch (System.Net.WebException web)
            {
                // Only a connect failure gets its own handling. In the connect dialog it is just a
                // warning. Otherwise the user may clear the stored configuration: Connect=0 with
                // the server name is sent, and both names are emptied so the next call starts
                // without a name.
                if (web.Status == System.Net.WebExceptionStatus.ConnectFailure)
                {
                    if (bConnectDialog)
                    {
                        string strErrorMessage = string.Format(VSIntegrateTS.Properties.Resources.TFS_CONNECTION_NOT_AVAILABLE, m_TeamServerName);
                        System.Windows.Forms.MessageBox.Show(strErrorMessage, 
                            VSIntegrateTS.Properties.Resources.TFS_CONNECTION_ERROR_TITLE,
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    else
                    {
                        string strErrorMessage = string.Format(VSIntegrateTS.Properties.Resources.TFS_CONNECTION_CLEAR_CONFIG, m_TeamServerName);
                        DialogResult res = System.Windows.Forms.MessageBox.Show(strErrorMessage,
                            VSIntegrateTS.Properties.Resources.TFS_CONNECTION_ERROR_TITLE,
                            MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                        if (res == DialogResult.Yes)
                        {
                            theTeamLink.m_Repository.CustomCommand("CTeamServer", "SetTeamServerConnection", "Connect=0;TsName=" + m_TeamServerName);
                            m_ProjectName = string.Empty;
                            m_TeamServerName = string.Empty;
                        }
                    }
                }
                else
                    Exceptions.Error(web);

                // Every web exception ends the call with false, whether or not a message was
                // shown.
                return false;
            }
            catch (Exception exc)
            {
                Exceptions.Error(exc);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Ignores the result of the setup call and answers with the resulting state, so a
        /// cancelled prompt still returns true if a project was already connected.
        /// </summary>
        internal bool ConfirmConnection(bool ProjectAlso)
        {
            String strName, strUri;
            SetupServerConnection(out strName, out strUri, ProjectAlso, false);

            return IsProjectConnected();
        }

        /// <summary>
        /// A server without a loaded store does not count as connected.
        /// </summary>
        public bool IsServerConnected()
        {
            if ((m_Server != null) && (m_WorkItemStore != null))
                return true;

            return false;
        }

        /// <summary>
        /// Needs a server, a store and a resolved project.
        /// </summary>
        public bool IsProjectConnected()
        {
            if (IsServerConnected())
            {
                if (m_Project != null)
                    return true;
            }

            return false;
        }


        /// <summary>
        /// Requires m_Project. It returns an unsaved item of the named type, and the type index
        /// throws if the type does not exist.
        /// </summary>
        internal Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem CreateWorkItem(string WorkItemType)
        {
            WorkItemType workItemType = m_Project.WorkItemTypes[WorkItemType];

            // create the new work item
            return new WorkItem(workItemType);
        }

        /// <summary>
        /// Lists the type names of the current project in enumeration order; m_Project must be set.
        /// </summary>
        public String[] WorkItemTypes()
        {
            List<string> aryWorkTypes = new List<string>();
            foreach (WorkItemType workItemType in m_Project.WorkItemTypes)
            {
                aryWorkTypes.Add(workItemType.Name);
            }

            return aryWorkTypes.ToArray();
        }

        internal Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemType GetWorkItemTypeFromName(string TypeName)
        {
            return m_Project.WorkItemTypes[TypeName];
        }

        /// <summary>
        /// An id of 0 is treated as no link and returns null without asking the server. Any
        /// failure, including a null store, also returns null.
        /// </summary>
        internal Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem GetWorkItem(int WorkItemID)
        {
            if (WorkItemID == 0)
            {
                return null;
            }
            try
            {
                return m_WorkItemStore.GetWorkItem(WorkItemID);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Runs setup without the project step; the out values are as described for
        /// SetupServerConnection.
        /// </summary>
        public void AttemptToConnect(out string strServerName, out string strServerUri, bool bConnectDialog)
        {
            SetupServerConnection(out strServerName, out strServerUri, false, bConnectDialog);
        }

        /// <summary>
        /// True whenever a server object exists, even if authentication or loading the store failed
        /// afterwards.
        /// </summary>
        public bool Connect()
        {
            String strName, strUri;
            SetupServerConnection(out strName, out strUri, false, false);

            return (m_Server != null);
        }

        /// <summary>
        /// An empty server name returns false and leaves the stored names unchanged. Otherwise both
        /// names are overwritten before the setup call, so a null project name is stored as given.
        /// </summary>
        public bool SetServerProjectName(string strServer, string strProject, bool bConnectionDlg)
        {
            if (string.IsNullOrEmpty(strServer))
                return false;

            m_TeamServerName = strServer;
            m_ProjectName = strProject;

            String strName, strUri;
            return SetupServerConnection(out strName, out strUri, false, bConnectionDlg);
        }

        /// <summary>
        /// CreateSubKey opens the key or creates it, and the value DefaultTS is overwritten with
        /// the given name, which may be empty.
        /// </summary>
        public void SetDefaultProject(string strProjName)
        {
            RegistryKey regKey = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Soltavex Systems\MDG Integrate");
            if (regKey != null)
            {
                regKey.SetValue("DefaultTS", strProjName);
                regKey.Close();
            }

        }

        /// <summary>
        /// Also creates the key if it is missing. A missing DefaultTS value gives an empty string.
        /// </summary>
        public string GetDefaultProject()
        {
            string strDefProj = string.Empty;

            RegistryKey regKey = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Soltavex Systems\MDG Integrate");
            if (regKey != null)
            {
                strDefProj = (string)regKey.GetValue("DefaultTS", string.Empty);
                regKey.Close();
            }

            return strDefProj;

        }

        /// <summary>
        /// Returns false only when the stored mapping text cannot be parsed. An empty reply or one
        /// starting with "Error:" instead builds a default document with one MappingConfig, whose
        /// wi_type is ea_default_wi and ea_type is Requirement, holding the default inner XML.
        /// </summary>
        private bool LoadMappedType()
        {
            string strCmdResult = theTeamLink.m_Repository.CustomCommand("CTeamServer", "GetTFSFieldMappings", "");

            if (!string.IsNullOrEmpty(strCmdResult) && !(strCmdResult.StartsWith("Error:")))
            {
                try
                {
                    // LoadXml replaces whatever document was loaded before, so each call starts
                    // fresh.
                    m_xmlDoc.LoadXml(strCmdResult);
                }
                catch
                {
                    return false;
                }
            }
            else
            {
                string strXMLFormated = @"<XML>";
                strXMLFormated += @"<MappingConfig wi_type=""ea_default_wi"" ea_type=""Requirement"">";
                strXMLFormated += VSIntegrateTS.MapWorkItemsFields.GetDefaultInnterXML();
                strXMLFormated += "</MappingConfig>";
                strXMLFormated += "</XML>";
                m_xmlDoc.LoadXml(strXMLFormated);
            }

            return true;
        }        

        /// <summary>
        /// Creates at most one work item per element. An element that already carries a
        /// TeamSystemWorkOrder tag is left alone, which keeps repeated package runs from making
        /// duplicates.
        /// </summary>
        public void MakeWorkItemFromElement(int nElementId)
        {
            EA.Element ele = m_Repository.GetElementByID(nElementId);
            if (ele != null)
            {
                EA.TaggedValue tgValue = ele.TaggedValues.GetByName("TeamSystemWorkOrder") as EA.TaggedValue;
                if (tgValue != null)
                {
                    return;
                }

                if (!LoadMappedType())
                {
                    System.Windows.Forms.MessageBox.Show("An error has occured when loading Mapped Field data!. Please try to configure Map Fields first");
                    return;
                }


                // The mapping is chosen by the element's MetaType. For example, a MetaType with no
                // MappingConfig, or one whose node has no children, falls back to the node whose
                // wi_type is ea_default_wi.
                string strXMLPath = @"/XML/MappingConfig[@ea_type=""" + ele.MetaType + @"""]";
                System.Xml.XmlNode nodeMapType = m_xmlDoc.SelectSingleNode(strXMLPath);
                if (nodeMapType == null || nodeMapType.ChildNodes.Count == 0)
                {
                    nodeMapType = m_xmlDoc.SelectSingleNode(@"/XML/MappingConfig[@wi_type=""ea_default_wi""]");
                }

                if (nodeMapType == null)
                {
                    System.Windows.Forms.MessageBox.Show(VSIntegrateTS.Properties.Resources.INVALID_XML_DATA,
                            VSIntegrateTS.Properties.Resources.INVALID_XML_DATA,
                            MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }

                // Only the wi_type attribute is taken from the chosen node; a node without it
                // creates nothing.
                System.Xml.XmlNode nodeWIType = nodeMapType.Attributes.GetNamedItem("wi_type");
                if (nodeWIType != null)
                {
                    string strWIType = nodeWIType.Value;
                    if (string.IsNullOrEmpty(strWIType))
                    {
                        strWIType = "Bug";
                    }
                    // The default mapping name is not a real type, so it is mapped to Bug, as an
                    // empty value is.
                    if (strWIType == "ea_default_wi")
                    {
                        strWIType = "Bug";
                    }
                    try
                    {
                        // An unknown type name throws here, and the catch below shows a message
                        // instead of creating an item.
                        WorkItemType pType = m_Project.WorkItemTypes[strWIType];
                        WorkItem newWorkItem = new WorkItem(pType);
                        if (newWorkItem != null)
                        {
                            newWorkItem.Description = ele.Notes;
                            newWorkItem.Title = ele.Name;
                            newWorkItem.Reason = "New";
                            // Saved before the tags are written, because the Id and ChangedDate
                            // are known only after the server stores the item.
                            newWorkItem.Save();
                            // The tags hold the item id and its change time as strings. The
                            // TeamSystemWorkOrder tag is what later calls check to skip this
                            // element.
                            tgValue = ele.TaggedValues.AddNew("TeamSystemWorkOrder", "") as EA.TaggedValue;
                            tgValue.Value = newWorkItem.Id.ToString();
                            tgValue.Update();

                            tgValue = ele.TaggedValues.AddNew("TeamSystemChanged", "") as EA.TaggedValue;
                            tgValue.Value = newWorkItem.ChangedDate.ToString();
                            tgValue.Update();
                        }
                    }
                    catch
                    {
                        System.Windows.Forms.MessageBox.Show("An error occured with getting an WorkItemType.");
                    }
                }
            }
        }

        public void ImportRequirements(int nPackageId)
        {
            // Stops with a message unless a server, a store and a project are all loaded.
            if ((!IsProjectConnected()) || (!IsServerConnected()))
            {
                System.Windows.Forms.MessageBox.Show(VSIntegrateTS.Properties.Resources.TFS_MUST_BE_CONNECTED,
                    VSIntegrateTS.Properties.Resources.TFS_NOT_CONNECTED);
                return;
            }

            EA.Package package = null;
            // A failed package lookup is treated like a missing package, and the method returns
            // without a message.
            try
            {
                package = m_Repository.GetPackageByID(nPackageId);
            }
            catch
            {
            }

            if (package == null)
            {
                return;
            }

            VSIntegrateTS.TFSQuerySelect query = new VSIntegrateTS.TFSQuerySelect();
            query.Text += ": " + package.Name;
            ArrayList aryQueries = new ArrayList();
            EA.Element ele = package.Element;
            // Preloads the dialog with the queries already linked to the package.
            GetTaggedValueList(ele, ref aryQueries);
            query.m_arySelQueries = aryQueries;
            DialogResult res = query.ShowDialog();
            if (res == DialogResult.OK)
            {
                // When linking is ticked, the package's stored query tags are replaced by the
                // dialog's selection, one tag per query.
                if (query.chkLinkToPackage.Checked)
                {
                    ClearTaggedValues(ele);
                    EA.TaggedValue tg = null;
                    foreach (string item in query.m_arySelQueries)
                    {
                        tg = ele.TaggedValues.AddNew("TeamSystemStoredQuery", "") as EA.TaggedValue;
                        tg.Value = item;
                        tg.Update();
                    }
                }

                // The progress dialog runs the selected queries into the package, whether or not
                // they were linked.
                VSIntegrateTS.QueryImportProgress impProg = new VSIntegrateTS.QueryImportProgress();
                impProg.m_arySelQueries = query.m_arySelQueries;
                impProg.m_pkgSelected = package;
                impProg.ShowDialog();

            }


        }

        /// <summary>
        /// Same dialog flow as ImportRequirements, but with validation turned off and no import. It
        /// only rewrites the linked query tags.
        /// </summary>
        public void ManageLinkedQueries(int nPackageId)
        {


            if ((!IsProjectConnected()) || (!IsServerConnected()))
            {
                System.Windows.Forms.MessageBox.Show(VSIntegrateTS.Properties.Resources.TFS_MUST_BE_CONNECTED,
                    VSIntegrateTS.Properties.Resources.TFS_NOT_CONNECTED);
                return;
            }

            EA.Package package = null;
            try
            {
                package = m_Repository.GetPackageByID(nPackageId);
            }
            catch
            {
            }

            if (package == null)
            {
                return;
            }

            VSIntegrateTS.TFSQuerySelect query = new VSIntegrateTS.TFSQuerySelect();
            query.Text += ": " + package.Name;
            query.m_bNoValidation = true;
            ArrayList aryQueries = new ArrayList();
            EA.Element ele = package.Element;
            GetTaggedValueList(ele, ref aryQueries);
            query.m_arySelQueries = aryQueries;
            DialogResult res = query.ShowDialog();
            if (res == DialogResult.OK)
            {
                if (query.chkLinkToPackage.Checked)
                {
                    ClearTaggedValues(ele);
                    EA.TaggedValue tg = null;
                    foreach (string item in query.m_arySelQueries)
                    {
                        tg = ele.TaggedValues.AddNew("TeamSystemStoredQuery", "") as EA.TaggedValue;
                        tg.Value = item;
                        tg.Update();
                    }
                }
            }

        }

        /// <summary>
        /// Empties the list first, then adds the value of each tag named exactly
        /// TeamSystemStoredQuery, in tag order. A null element leaves the list empty.
        /// </summary>
        private void GetTaggedValueList(EA.Element ele, ref ArrayList aryList)
        {
            aryList.Clear();

            if (ele != null)
            {
                foreach (EA.TaggedValue item in ele.TaggedValues)
                {
                    if (item.Name == "TeamSystemStoredQuery")
                    {
                        aryList.Add(item.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Reruns the queries linked to the package through the progress dialog. A package without
        /// linked query tags only gets an explanatory message.
        /// </summary>
        public void PackageSynchronizeWI(int nPackageId)
        {
            if ((!IsProjectConnected()) || (!IsServerConnected()))
            {
                System.Windows.Forms.MessageBox.Show(VSIntegrateTS.Properties.Resources.TFS_MUST_BE_CONNECTED,
                    VSIntegrateTS.Properties.Resources.TFS_NOT_CONNECTED);
                return;
            }

            EA.Package package = null;
            try
            {
                package = m_Repository.GetPackageByID(nPackageId);
            }
            catch
            {
            }


            if (package == null)
            {
                return;
            }

            ArrayList aryQueries = new ArrayList();
            EA.Element ele = package.Element;
            GetTaggedValueList(ele, ref aryQueries);
            if (aryQueries.Count > 0)
            {
                VSIntegrateTS.QueryImportProgress impProg = new VSIntegrateTS.QueryImportProgress();
                impProg.m_arySelQueries = aryQueries;
                impProg.m_pkgSelected = package;
                impProg.ShowDialog();
            }
            else
            {
                MessageBox.Show(VSIntegrateTS.Properties.Resources.TFS_REQUIRE_LINKED_QUERY, VSIntegrateTS.Properties.Resources.TFS_NO_QUERY_TITLE);
            }


        }

        /// <summary>
        /// Refreshes one element from its linked work item through the progress form, without
        /// showing that form.
        /// </summary>
        public void ElementSynchronizeWI(int nElementId)
        {
            if ((!IsProjectConnected()) || (!IsServerConnected()))
            {
                MessageBox.Show(VSIntegrateTS.Properties.Resources.TFS_MUST_BE_CONNECTED,
                    VSIntegrateTS.Properties.Resources.TFS_NOT_CONNECTED);
                return;
            }

            EA.Element ele = m_Repository.GetElementByID(nElementId);
            if (ele != null)
            {
                VSIntegrateTS.QueryImportProgress impProg = new VSIntegrateTS.QueryImportProgress();
                impProg.UpdateSingleElement(ele);
            }
        }

        /// <summary>
        /// Same as MakeWorkItemFromElement, so an element that is already linked is skipped.
        /// </summary>
        public void ElementSynchronizeToWI(int nElementId)
        {
            MakeWorkItemFromElement(nElementId);
        }

        /// <summary>
        /// Calls MakeWorkItemFromElement for each element directly in the package. Each call
        /// reloads the mapping, and already linked elements are skipped.
        /// </summary>
        public void PackageSynchronizeToWI(int nPackageId)
        {
            foreach (EA.Element ele in m_Repository.GetPackageByID(nPackageId).Elements)
                MakeWorkItemFromElement(ele.ElementID);
        }

        /// <summary>
        /// Opens the field mapping form once a project connection exists.
        /// </summary>
        public void MapWorkItemsFields()
        {
            if ((!IsProjectConnected()) || (!IsServerConnected()))
            {
                System.Windows.Forms.MessageBox.Show(VSIntegrateTS.Properties.Resources.TFS_MUST_BE_CONNECTED,
                    VSIntegrateTS.Properties.Resources.TFS_NOT_CONNECTED);
                return;
            }


            VSIntegrateTS.MapWorkItemsFields frm = new VSIntegrateTS.MapWorkItemsFields();
            frm.ShowDialog();
        }

        /// <summary>
        /// Records the positions of matching tags, ignoring case, then deletes from the highest
        /// position down, because each delete by index shifts the items after it. For example,
        /// matches at 1 and 4 are deleted as 4 then 1, so position 1 still points at the right tag.
        /// </summary>
        private void ClearTaggedValues(EA.Element ele)
        {
            SortedList<short, short> arrDelete = new SortedList<short, short>();
            short nCount = 0;
            foreach (EA.TaggedValue tg in ele.TaggedValues)
            {
                if (StringComparer.OrdinalIgnoreCase.Compare(tg.Name, "TeamSystemStoredQuery") == 0)
                {
                    arrDelete.Add(nCount, nCount);
                }
                nCount++;
            }
            for (int i =  arrDelete.Count - 1; i >= 0; i--)
            {
                ele.TaggedValues.Delete(arrDelete.Keys[i]);
            }
        }
    }
}
