/*
 * Shows a progress dialog while work items from the selected Team Foundation queries are imported
 * into an EA package on a background thread. The constructor loads a field-mapping XML document,
 * either from the repository's GetTFSFieldMappings custom command or from a default built with
 * MapWorkItemsFields. The caller fills m_arySelQueries and m_pkgSelected before showing the form.
 * Load creates the worker thread and Shown starts it, and the worker runs each query, matches
 * results to elements by their TeamSystemWorkOrder tag, creates missing elements and copies mapped
 * fields through UpdateMappedFields. A timer polls m_bHasEnded and closes the dialog, while
 * UpdateSingleElement reuses the same mapping to refresh one element on demand.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using EA;
using System.Reflection;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using System.Xml;
using System.Threading;

using Vsip.VSIntegrate;


namespace VSIntegrateTS
{
    [ComVisible(false)]
    public class QueryImportProgress : Form
    {
        /// <summary>
        /// Set by Cancel on the UI thread and read by the worker before each query and each work
        /// item, so the import stops at the next check rather than at once.
        /// </summary>
        private bool m_bCancelledPressed = false;
        /// <summary>
        /// Query GUID strings, one per query to run, and their count sets the query progress bar's
        /// Maximum in Load.
        /// </summary>
        internal ArrayList m_arySelQueries;        
        /// <summary>
        /// Must be set before the form loads, because Load reads its PackageID; the worker later
        /// replaces it with a fresh copy fetched by id before each query.
        /// </summary>
        internal Package m_pkgSelected = null;
        /// <summary>
        /// Copied in Load so the worker can reload the package from the repository by id.
        /// </summary>
        internal int m_nPackageId = 0;
        /// <summary>
        /// Created in Load and started in Shown; as a background thread it does not keep the
        /// process alive on its own.
        /// </summary>
        Thread m_threadImport = null;
        /// <summary>
        /// Written by the worker when it finishes and polled by timerImport on the UI thread.
        /// </summary>
        bool m_bHasEnded = false;
        /// <summary>
        /// Holds MappingConfig nodes keyed by wi_type; the node with wi_type "ea_default_wi" is the
        /// fallback when a work item type has no usable node of its own.
        /// </summary>
        XmlDocument m_xmlDoc = null;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label lblQuery;
        private System.Windows.Forms.Label lblCurrentQuery;
        private System.Windows.Forms.Label lblImportCurrent;
        private System.Windows.Forms.Label lblImporting;
        private System.Windows.Forms.ProgressBar progBarQueries;
        private System.Windows.Forms.ProgressBar progBarItems;
        /// <summary>
        /// Ticks every 500 ms (set in InitializeComponent) to check whether the worker has ended.
        /// </summary>
        private System.Windows.Forms.Timer timerImport;

        public QueryImportProgress()
        {
            // Runs first so the controls exist before any other setup touches them.
            InitializeComponent();
            m_arySelQueries = new ArrayList();
            m_xmlDoc = new XmlDocument();
            // first get the fields defined for this Team Project
            string strReturn = TeamLink.theTeamLink.m_Repository.CustomCommand("CTeamServer", "GetTFSFieldMappings", "");
            // An empty reply or one starting with "Error:" takes the default mapping; a reply that
            // fails to parse is ignored in the catch and does not fall back to the default.
            if (!String.IsNullOrEmpty(strReturn) && !strReturn.StartsWith("Error:") )
            {
                try
                {
                    m_xmlDoc.LoadXml(strReturn);
                }
                catch
                {
                }
            }
            else
            {
                // we need to load the default mapping
                string strDefXML = "<XML>";
                // The default node maps every unmatched work item type to an EA Requirement, and
                // its wi_type is the name both the import and update paths fall back to.
                strDefXML += "<MappingConfig wi_type=\"ea_default_wi\" ea_type=\"Requirement\">";

                // get the inner xml from the standard mapping form
                strDefXML += MapWorkItemsFields.GetDefaultInnterXML();
                strDefXML += "</MappingConfig>";
                strDefXML += "</XML>";
                m_xmlDoc.LoadXml(strDefXML);
            }

        }     

        /// <summary>
        /// Cancel only raises the flag; the dialog stays open until the worker notices it, ends,
        /// and the timer closes the form, and disabling the button stops repeat presses.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            m_bCancelledPressed = true;
            this.btnCancel.Enabled = false;
        }

        /// <summary>
        /// Load runs before Shown, so the thread is only created here and started once the form is
        /// visible.
        /// </summary>
        private void QueryImportProgress_Load(object sender, EventArgs e)
        {
            this.progBarQueries.Maximum = this.m_arySelQueries.Count;
            this.progBarQueries.Value = 0;
            m_nPackageId = m_pkgSelected.PackageID;
            m_threadImport = new System.Threading.Thread(new ThreadStart(this.ImportWorkItems));
            m_threadImport.IsBackground = true;
            this.lblCurrentQuery.Text = string.Empty;
            this.lblImportCurrent.Text = string.Empty;
        }

        /// <summary>
        /// Refreshes one element from its linked work item: the id comes from the
        /// TeamSystemWorkOrder tag, the mapping is chosen by work item type name, and each outcome
        /// is reported in a message box. When the work item store is null the method returns
        /// without any message.
        /// </summary>
        public void UpdateSingleElement( EA.Element ele )
        {
            try
            {
                int nWIId = 0;
                // TeamSystemWorkOrder holds the linked work item id. A non-numeric value, or a work
                // item the server cannot give, throws and is reported as a failed update.
                TaggedValue tg = ele.TaggedValues.GetByName("TeamSystemWorkOrder") as TaggedValue;
                if (null != tg)
                {
                    // A tag value of "42" gives work item id 42.
                    nWIId = Convert.ToInt32(tg.Value);
                }
                else
                {
                    MessageBox.Show(Properties.Resources.ELE_NO_WI_FOUND, Properties.Resources.ELE_UPDATED_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }

                WorkItemStore wis = TeamLink.theTeamLink.m_WorkItemStore;
                
                if (null != wis)
                {
                    WorkItem wi = wis.GetWorkItem(nWIId);
                    if( null != wi)
                    {
                        // A work item of type "Bug" selects /XML/MappingConfig[@wi_type="Bug"]; a
                        // missing node or one without children falls back to the default node, and
                        // the exclude attribute is not consulted on this path.
                        System.Xml.XmlNode nodeFields = m_xmlDoc.SelectSingleNode("/XML/MappingConfig[@wi_type=\"" + wi.Type.Name + "\"]");
                        if (null == nodeFields || nodeFields.ChildNodes.Count == 0)
                        {
                            nodeFields = m_xmlDoc.SelectSingleNode("/XML/MappingConfig[@wi_type=\"ea_default_wi\"]");
                        }

                        if (null == nodeFields)
                        {
                            MessageBox.Show(Properties.Resources.INVALID_XML_DATA, Properties.Resources.INVALID_XML_DATA, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            return;
                        }

                        // Fields are copied and the element saved before the success message is
                        // shown.
                        UpdateMappedFields(wi, ele, nodeFields);
                        MessageBox.Show(Properties.Resources.ELE_UPDATED_SUCCESS, Properties.Resources.ELE_UPDATED_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                    else
                    {
                        MessageBox.Show(Properties.Resources.ELE_UPDATED_FAILED, Properties.Resources.ELE_UPDATED_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                }
            }
            catch (Exception)
            {
                MessageBox.Show(Properties.Resources.ELE_UPDATED_FAILED, Properties.Resources.ELE_UPDATED_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }
        /// <summary>
        /// Each Mapping child names an EA property in its "ea" attribute and a work item field in
        /// its "field" attribute. Every mapping runs in its own try, so one that throws is skipped
        /// while the rest still apply, and the element is saved once after the loop.
        /// </summary>
        void UpdateMappedFields(WorkItem wi, Element ele, System.Xml.XmlNode xmlNodeFields)
        {
            if (null == wi || null == ele)
                return;

            // loop through the configured fields that we need to update
            System.Xml.XmlNodeList listFields = xmlNodeFields.SelectNodes("Mapping");
            foreach (System.Xml.XmlNode nodeField in listFields)
            {
                try
                {
                    string strEleField = string.Empty;
                    // GetNamedItem returns null when an attribute is absent, so a Mapping without
                    // "ea" or "field" throws here and only that mapping is skipped.
                    string strEAField = nodeField.Attributes.GetNamedItem("ea").Value;
                    // The "field" attribute serves both as the work item field name and, for the
                    // [Tagged Value] case, as the name of the tag to write.
                    string strEATaggedValue = nodeField.Attributes.GetNamedItem("field").Value;
                    // Only Notes may be set to an empty string; for any other property an empty
                    // work item value leaves the element's current value untouched.
                    bool bAllowBlank = strEAField == "Notes";
                    bool bHasValue = GetFieldValue(nodeField, wi, ref strEleField, bAllowBlank);
                    if (bHasValue)
                    {
                        switch (strEAField)
                        {
                            case "Name":
                                ele.Name = strEleField;
                                break;
                            case "Alias":
                                ele.Alias = strEleField;
                                break;
                            case "Status":
                                ele.Status = strEleField;
                                break;
                            case "Difficulty":
                                ele.Difficulty = strEleField;
                                break;
                            case "Priority":
                                // Work item priorities 1, 2 and 3 become High, Medium and Low; any
                                // other value, such as "4", is stored unchanged.
                                switch (strEleField)
                                {
                                    case "1":
                                        strEleField = "High";
                                        break;
                                    case "2":
                                        strEleField = "Medium";
                                        break;
                                    case "3":
                                        strEleField = "Low";
                                        break;
                                }

                                ele.Priority = strEleField;
                                break;
                            case "Author":
                                ele.Author = strEleField;
                                break;
                            // KeyWords is written to the element's Tag property.
                            case "KeyWords":
                                ele.Tag = strEleField;
                                break;
                            case "Phase":
                                ele.Phase = strEleField;
                                break;
                            case "Version":
                                ele.Version = strEleField;
                                break;
                            case "Notes":
                                ele.Notes = strEleField;
                                break;
                            case "Stereotype":
                                ele.Stereotype = strEleField;
                                break;
                            // The first existing tag with that name is reused, or a new one is
                            // added; the tag is saved here on its own, apart from the element save
                            // after the loop.
                            case "[Tagged Value]":
                                TaggedValue tg = null;
                                foreach (TaggedValue t in ele.TaggedValues)
                                {
                                    if (t.Name == strEATaggedValue)
                                    {
                                        tg = t;
                                        break;
                                    }
                                }
                                if (null == tg)
                                    tg = ele.TaggedValues.AddNew(strEATaggedValue, "") as TaggedValue;
                                tg.Value = strEleField;
                                tg.Update();
                                break;

                        }
                    }

                }
                catch
                {
                }
            }

            // A failed save shows a message but does not throw, so the import carries on.
            if (!ele.Update())
            {
                MessageBox.Show("Failed to Update Element");
            }
        }
        
        // gets the field value from the drill down, we need to dig down into the myriad of possible
        // customised names
        bool GetFieldValue(System.Xml.XmlNode nodeField, WorkItem wi, ref string strEleField, bool bAllowBlank)
        {
            // Cleared first so a false result always leaves the out value empty.
            strEleField = string.Empty;            
            
            // Contains is checked before the loop, so a name not in the collection returns false
            // without scanning; a null field value becomes "" through Convert.ToString and, when
            // blanks are not allowed, also returns false.
            string strField = nodeField.Attributes.GetNamedItem("field").Value;
            if (!String.IsNullOrEmpty(strField))
            {
                if (wi.Fields.Contains(strField))
                {
                    foreach (Microsoft.TeamFoundation.WorkItemTracking.Client.Field fld in wi.Fields)
                    {
                        if (fld.Name == strField)
                        {
                            strEleField = Convert.ToString(fld.Value);
                            if (!bAllowBlank && String.IsNullOrEmpty(strEleField) )
                            {                        
                                return false;
                            }
                            return true;
                        }

                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Starts the worker only once the form is visible, together with the timer that waits for
        /// it to end.
        /// </summary>
        private void QueryImportProgress_Shown(object sender, EventArgs e)
        {
            this.m_threadImport.Start();
            this.timerImport.Start();
        }
        /// <summary>
        /// Matches the PropertyInfo.SetValue(object, object, object[]) signature so that method can
        /// be wrapped and invoked on the control's thread.
        /// </summary>
        delegate void SetValueDelegate(object obj, object val, object[] index);
        delegate void CallMethodDelegate();

        /// <summary>
        /// The worker cannot touch controls directly, so the property is found by name through
        /// reflection and set through Control.Invoke, which blocks the worker until the UI thread
        /// has applied it; for example ("Text", title) sets a label's text.
        /// </summary>
        public void SetControlProperty(Control ctrl, string propName, object val)
        {
            PropertyInfo propertyInfo = ctrl.GetType().GetProperty(propName);
            Delegate d = new SetValueDelegate(propertyInfo.SetValue);
            // The index argument is null because the properties set here are not indexed.
            ctrl.Invoke(d, new object[] { ctrl, val, null });
        }
        /// <summary>
        /// methodName must name a public parameterless void method, because it is bound as a
        /// CallMethodDelegate.
        /// </summary>
        public void SetControlMethod(Control ctrl, string methodName, object val)
        {
            MethodInfo methodInfo = ctrl.GetType().GetMethod(methodName);
            // Binds the named method to ctrl as a parameterless void delegate; Invoke then runs it
            // on the UI thread and waits for it to finish.
            Delegate d = Delegate.CreateDelegate(typeof(CallMethodDelegate), ctrl, methodInfo);                        
            ctrl.Invoke(d);
        }

        // imports query items created by teh user
        private void ImportWorkItems()
        {
            try
            {
                if (null == this.m_pkgSelected)
                {
                    return;
                }

                ArrayList aryWI = new ArrayList();

                // Without a connected project and server no query runs and the worker goes
                // straight to signalling the end.
                if (TeamLink.theTeamLink.IsProjectConnected() && TeamLink.theTeamLink.IsServerConnected())
                {
                    foreach (string strQueryId in m_arySelQueries)
                    {
                        if (this.m_bCancelledPressed)
                        {
                            break;
                        }
                        TeamLink.theTeamLink.m_Repository.EnableCache = true;
                        TeamLink.theTeamLink.m_Repository.EnableUIUpdates = true;
                        TeamLink.theTeamLink.m_Repository.BatchAppend = true;

                        try
                        {
                            // A string that is not a GUID throws here; the catch around this query
                            // swallows it, and the flags are still reset and the query bar still
                            // steps.
                            Guid guid = new Guid(strQueryId);
                            WorkItemStore store = TeamLink.theTeamLink.m_WorkItemStore;
                            QueryDefinition queryDefinition = store.GetQueryDefinition(guid);
                            if (null != queryDefinition)
                            {
                                this.SetControlProperty(this.lblCurrentQuery, "Text", queryDefinition.Name);
                                this.SetControlProperty(this.lblImportCurrent, "Text", string.Empty);
                                string strQuery = queryDefinition.QueryText;
                                // we need to replace out the @project with a single quoted searchable element
                            	strQuery = strQuery.Replace("@Project", "'" + TeamLink.theTeamLink.ProjectName + "'");
                            	strQuery = strQuery.Replace("@project", "'" + TeamLink.theTeamLink.m_ProjectName + "'");

                                Hashtable hashWI = new Hashtable();
                                // we find which elements in this query selection were originally for that
                                try
                                {
                                    // The package is fetched again by id, then its elements are
                                    // indexed by TeamSystemWorkOrder id, so work items already
                                    // linked are updated rather than added a second time.
                                    this.m_pkgSelected = TeamLink.theTeamLink.m_Repository.GetPackageByID(this.m_nPackageId);
                                    foreach (object obj in this.m_pkgSelected.Elements)
                                    {
                                        EA.Element ele = obj as EA.Element;
                                        if (null == ele)
                                            continue;
                                        TaggedValue tg = ele.TaggedValues.GetByName("TeamSystemWorkOrder") as TaggedValue;
                                        if (null != tg)
                                        {
                                            try
                                            {
                                                // The first element found for an id is kept, and a
                                                // tag that is not numeric throws and is skipped.
                                                if (false == hashWI.ContainsKey(Convert.ToInt32(tg.Value)))
                                                    hashWI.Add(Convert.ToInt32(tg.Value), ele);
                                            }
                                            catch { }
                                        }
                                    }
                                }
                                catch
                                { }

                                // execute the query and save to EA ...
                                try
                                {

                                    WorkItemCollection wiColl = store.Query(strQuery);
                                    // The item bar is reset for each query and its Maximum set to
                                    // that query's result count.
                                    this.SetControlProperty(this.progBarItems, "Value", 0);
                                    this.SetControlProperty(this.progBarItems, "Maximum", wiColl.Count);

                                    foreach (WorkItem wi in wiColl)
                                    {
                                        if (this.m_bCancelledPressed)
                                        {
                                            break;
                                        }

                                        // A work item already imported earlier in this run is not
                                        // mapped again, but the item bar still steps for it.
                                        if (false == aryWI.Contains(wi.Id))
                                        {
                                            this.SetControlProperty(this.lblImportCurrent, "Text", wi.Title);
                                            // Type "Task" uses its own node if one exists and
                                            // falls back to the default node if none does. A
                                            // "Task" node without children and with exclude="1"
                                            // skips the item, while a childless node with any
                                            // other exclude value uses the default node instead.
                                            System.Xml.XmlNode nodeFields = m_xmlDoc.SelectSingleNode("/XML/MappingConfig[@wi_type=\"" + wi.Type.Name + "\"]");
                                            if (null == nodeFields)
                                            {
                                                nodeFields = m_xmlDoc.SelectSingleNode("/XML/MappingConfig[@wi_type=\"ea_default_wi\"]");
                                            }
                                            // if the mapping has no fields, map to all defaults
                                            else if (nodeFields.ChildNodes.Count == 0 && null != nodeFields.Attributes.GetNamedItem("exclude"))
                                            {
                                                // if undected mapping type is excluded skip it ...
                                                if (nodeFields.Attributes.GetNamedItem("exclude").Value == "1")
                                                {
                                                    // Continue also bypasses the PerformStep at the end
                                                    // of the loop body.
                                                    continue;
                                                }
                                                nodeFields = m_xmlDoc.SelectSingleNode("/XML/MappingConfig[@wi_type=\"ea_default_wi\"]");
                                            }

                                            // check if we should skip this type of work item
                                            if (null == nodeFields || ( null != nodeFields.Attributes.GetNamedItem("exclude") && nodeFields.Attributes.GetNamedItem("exclude").Value == "1"))
                                            {
                                                continue;
                                            }

                                            // ea_type must be present; if it is missing, the
                                            // exception reaches the catch below and the rest of
                                            // this query's items are skipped.
                                            string strEAType = nodeFields.Attributes.GetNamedItem("ea_type").Value;
                                            string strEAStereo = string.Empty;
                                            if (null != nodeFields.Attributes.GetNamedItem("stereotype"))
                                            {
                                                strEAStereo = nodeFields.Attributes.GetNamedItem("stereotype").Value;
                                            }

                                            EA.Element ele = null;
                                            if (true == hashWI.ContainsKey(wi.Id))
                                            {
                                                ele = hashWI[wi.Id] as EA.Element;
                                            }
                                            if (null == ele)
                                            {
                                                // A new element takes the work item title as its
                                                // name and the mapping's EA type, and is tagged with
                                                // the work item id so later imports find it.
                                                ele = this.m_pkgSelected.Elements.AddNew(wi.Title, strEAType) as EA.Element;
                                                if (!string.IsNullOrEmpty(strEAStereo))
                                                    ele.Stereotype = strEAStereo;
                                             
                                                if (null != ele)
                                                {
                                                    EA.TaggedValue tg = ele.TaggedValues.AddNew("TeamSystemWorkOrder", "") as EA.TaggedValue;
                                                    tg.Value = wi.Id.ToString();
                                                    tg.Update();
                                                }
                                            }
                                            // UpdateMappedFields returns at once when the element
                                            // is null.
                                            UpdateMappedFields(wi, ele, nodeFields);
                                            aryWI.Add(wi.Id);
                                        }
                                        // Both bars use Step 1, so each work item moves the item
                                        // bar by one.
                                        this.SetControlMethod(this.progBarItems, "PerformStep", null);
                                    }

                                }
                                catch(Exception exc)
                                {
                                    // Errors from running or mapping this query are reported, and
                                    // the loop moves on to the next query.
                                    Vsip.VSIntegrate.Exceptions.Error(exc);
                                }
                            }
                        }
                        catch
                        {
                        }
                        // Caching and batch append are turned off after each query, the package's
                        // model view is refreshed, and the query bar steps by one.
                        TeamLink.theTeamLink.m_Repository.EnableCache = false;
                        TeamLink.theTeamLink.m_Repository.BatchAppend = false;
                        TeamLink.theTeamLink.m_Repository.RefreshModelView(this.m_pkgSelected.PackageID);
                        this.SetControlMethod(this.progBarQueries, "PerformStep", null);
                    }
                }
            }
            catch
            {
            }
            // Tells the timer on the UI thread that the import is finished.
            this.m_bHasEnded = true;
        }

        /// <summary>
        /// Runs on the UI thread; setting DialogResult closes the form when it is shown modally,
        /// handing OK back to the caller.
        /// </summary>
        private void timerImport_Tick(object sender, EventArgs e)
        {
            if (this.m_bHasEnded)
            {
                this.timerImport.Stop();
                this.DialogResult = System.Windows.Forms.DialogResult.OK;
            }

        }

        /// <summary>
        /// components owns the timer, so disposing it also releases timerImport.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout from resources and wires Load, Shown, Cancel and the timer tick to the
        /// handlers above.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(QueryImportProgress));
            this.btnCancel = new System.Windows.Forms.Button();
            this.lblQuery = new System.Windows.Forms.Label();
            this.lblCurrentQuery = new System.Windows.Forms.Label();
            this.lblImportCurrent = new System.Windows.Forms.Label();
            this.lblImporting = new System.Windows.Forms.Label();
            this.progBarQueries = new System.Windows.Forms.ProgressBar();
            this.progBarItems = new System.Windows.Forms.ProgressBar();
            this.timerImport = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // lblQuery
            // 
            resources.ApplyResources(this.lblQuery, "lblQuery");
            this.lblQuery.Name = "lblQuery";
            // 
            // lblCurrentQuery
            // 
            resources.ApplyResources(this.lblCurrentQuery, "lblCurrentQuery");
            this.lblCurrentQuery.Name = "lblCurrentQuery";
            // 
            // lblImportCurrent
            // 
            resources.ApplyResources(this.lblImportCurrent, "lblImportCurrent");
            this.lblImportCurrent.Name = "lblImportCurrent";
            // 
            // lblImporting
            // 
            resources.ApplyResources(this.lblImporting, "lblImporting");
            this.lblImporting.Name = "lblImporting";
            // 
            // progBarQueries
            // 
            resources.ApplyResources(this.progBarQueries, "progBarQueries");
            this.progBarQueries.Name = "progBarQueries";
            this.progBarQueries.Step = 1;
            // 
            // progBarItems
            // 
            resources.ApplyResources(this.progBarItems, "progBarItems");
            this.progBarItems.Name = "progBarItems";
            this.progBarItems.Step = 1;
            // 
            // timerImport
            // 
            this.timerImport.Interval = 500;
            this.timerImport.Tick += new System.EventHandler(this.timerImport_Tick);
            // 
            // QueryImportProgress
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.progBarItems);
            this.Controls.Add(this.progBarQueries);
            this.Controls.Add(this.lblImportCurrent);
            this.Controls.Add(this.lblImporting);
            this.Controls.Add(this.lblCurrentQuery);
            this.Controls.Add(this.lblQuery);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "QueryImportProgress";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Shown += new System.EventHandler(this.QueryImportProgress_Shown);
            this.Load += new System.EventHandler(this.QueryImportProgress_Load);
            this.ResumeLayout(false);
        }
    }
}
