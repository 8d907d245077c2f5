/*
 * A dialog that edits how the fields of each work item type map onto element properties, kept in
 * m_xmlDoc as one MappingConfig section per wi_type under an XML root. Load fills the type and
 * element lists and parses the stored mappings, and UpdateMappedFields copies the selected type's
 * section into the controls. Most edits go the other way through ConstructXmlDocument, which
 * rebuilds that section from the controls and leaves the other sections alone. The exclude check
 * box instead edits its attribute in place, and OK writes the root element back to the repository.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using System.Runtime.InteropServices;


namespace VSIntegrateTS
{
	[ComVisible(false)]
	public class MapWorkItemsFields : System.Windows.Forms.Form
	{
		/// <summary>
		/// Shared by every handler. The root XML holds MappingConfig elements with wi_type,
		/// ea_type, stereotype and exclude attributes, and each has Mapping children whose field
		/// attribute names a work item field and whose ea attribute names the element property.
		/// </summary>
		public XmlDocument m_xmlDoc;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ComboBox cbWorkItemTypes;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox cbEaElement;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.ComboBox cbEleStereotype;
		private System.Windows.Forms.Label lblEleStereotype;
		private System.Windows.Forms.ListView lvMappedFields;
		private System.Windows.Forms.ColumnHeader colHeadEAField;
		private System.Windows.Forms.ColumnHeader colHeadWIField;
		private System.Windows.Forms.Button btnClear;
		private System.Windows.Forms.Button btnMap;
		private System.Windows.Forms.Button btnDefaults;
		private System.Windows.Forms.CheckBox chkExlucdeWI;

		public MapWorkItemsFields()
		{
			InitializeComponent();
			m_xmlDoc = new XmlDocument();
			// With no resolver, LoadXml does not fetch external resources that the stored text
			// refers to.
			m_xmlDoc.XmlResolver = null;
		}
		private void MapWorkItemsFields_Load(object sender, System.EventArgs e)
		{
			// The guard is needed because setting SelectedIndex to 0 on an empty list throws. The
			// list is sorted, so index 0 is the first name alphabetically.
			if (Vsip.VSIntegrate.TeamLink.theTeamLink.m_Project.WorkItemTypes.Count > 0)
			{
				foreach (WorkItemType wi_type in Vsip.VSIntegrate.TeamLink.theTeamLink.m_Project.WorkItemTypes)
				{
					cbWorkItemTypes.Items.Add(wi_type.Name);
				}
				cbWorkItemTypes.SelectedIndex = 0;
				// Setting SelectedIndex in code does not raise SelectionChangeCommitted, so the
				// handler is called directly to list the fields. m_xmlDoc is still empty here, so
				// stored mappings are only applied by the call at the end of Load.
				cbWorkItemTypes_SelectionChangeCommitted(null, null);
			}

			//load EA elements
			string barMetatypes = Vsip.VSIntegrate.TeamLink.theTeamLink.m_Repository.CustomCommand("Repository", "GetAvailableMetatypes", "");
			if (!string.IsNullOrEmpty(barMetatypes))
			{
				string[] availableMetatypeArray = barMetatypes.Split(',');
				foreach (string str_metatype in availableMetatypeArray)
				{
					cbEaElement.Items.Add(str_metatype);
				}
				// Split of a non-empty string always yields at least one entry, so index 0 exists.
				cbEaElement.SelectedIndex = 0;
			}

			//load configuration
			{
				string xmlConfig = Vsip.VSIntegrate.TeamLink.theTeamLink.m_Repository.CustomCommand("CTeamServer", "GetTFSFieldMappings", "");
				if (!string.IsNullOrEmpty(xmlConfig))
				{
					// Parse errors are swallowed, so malformed stored text does not stop the
					// dialog from opening.
					try
					{
						m_xmlDoc.LoadXml(xmlConfig);
					}
					catch
					{
					}
				}
				// This runs after the element list is filled, so the stored ea_type can override
				// the default selection made just above.
				UpdateMappedFields();
			}

		}

		//Change available stereotypes
		private void cbEaElement_SelectionChangeCommitted(object sender, System.EventArgs e)
		{
			cbEleStereotype.Items.Clear();
			cbEleStereotype.ResetText();
			// The stereotype text is cleared before the new list arrives, and the new list depends
			// on the element type, e.g. "type=Requirement".
			string barStereotypes = Vsip.VSIntegrate.TeamLink.theTeamLink.m_Repository.CustomCommand("Repository", "GetMetatypesStereotypes", "type=" + cbEaElement.SelectedItem);
			if (!string.IsNullOrEmpty(barStereotypes))
			{
				string[] availableStereotypeArray = barStereotypes.Split(',');
				foreach (string str_stereotype in availableStereotypeArray)
				{
					cbEleStereotype.Items.Add(str_stereotype);
				}
			}
			// Stores the new ea_type, together with the now-empty stereotype, in the selected
			// type's section.
			ConstructXmlDocument();
		}

		private void cbWorkItemTypes_SelectionChangeCommitted(object sender, System.EventArgs e)
		{
			// Each row holds a work item field name and, in its second column, the mapped element
			// property. An empty second column means the field is unmapped.
			lvMappedFields.Items.Clear();//delete field list
			if (cbWorkItemTypes.SelectedIndex != -1)
			{
				WorkItemType wiType = Vsip.VSIntegrate.TeamLink.theTeamLink.m_Project.WorkItemTypes[cbWorkItemTypes.SelectedItem.ToString()];
				if (wiType != null)
				{
					foreach (FieldDefinition wi_field in wiType.FieldDefinitions)
					{
						ListViewItem lvitem = lvMappedFields.Items.Add(wi_field.Name);
						// Every row gets a second column so that reads of SubItems[1] elsewhere
						// always find one.
						if (lvitem != null)
							lvitem.SubItems.Add("");
					}
					// Applies the stored mappings to the freshly listed, all-empty rows.
					UpdateMappedFields();
				}
			}
		}

		private void lvMappedFields_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (lvMappedFields.SelectedItems.Count == 1)
			{
				MapAttribute();
			}
		}

		private void btnClear_Click(object sender, System.EventArgs e)
		{
			if (lvMappedFields.SelectedItems.Count == 1)
			{
				lvMappedFields.SelectedItems[0].SubItems[1].Text = string.Empty;
			}
			// Refreshes the button states and then stores the removal.
			lvMappedFields_SelectedIndexChanged(null, null);
			ConstructXmlDocument();
		}

		private void lvMappedFields_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			Boolean b_hasMapping = false;
			// MultiSelect is off, so at most one row can be selected.
			Boolean b_hasSelected = (lvMappedFields.SelectedItems.Count == 1);
			if (b_hasSelected)
			{
				b_hasMapping = (!string.IsNullOrEmpty(lvMappedFields.SelectedItems[0].SubItems[1].Text));
			}
			btnClear.Enabled = (b_hasSelected && b_hasMapping);
			btnMap.Enabled = (b_hasSelected);
		}

		//map attribute
		private void MapAttribute()
		{
			ConfigureAttributeMapping attrConfigForm = new ConfigureAttributeMapping();
			attrConfigForm.Attribute = lvMappedFields.SelectedItems[0].Text;
			//load free fields
			foreach (string str_field in Vsip.VSIntegrate.TeamLink.theTeamLink.m_aryElementFields)
			{
				bool b_controlUsed = false;
				//build list of fields mapped
				foreach (ListViewItem lvItem in lvMappedFields.Items)
				{
					if (lvItem.SubItems[1].Text == str_field) //field mapped
					{
						b_controlUsed = true;
						break; //no more searching
					}
				}
				if (!b_controlUsed)
					attrConfigForm.lbEaProperties.Items.Add(str_field);
			}
			//special cases
			attrConfigForm.lbEaProperties.Items.Add("[Tagged Value]");

			if (attrConfigForm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				lvMappedFields.SelectedItems[0].SubItems[1].Text = attrConfigForm.lbEaProperties.SelectedItem.ToString();
				lvMappedFields_SelectedIndexChanged(null, null);
				ConstructXmlDocument();
			}
		}

		private void btnMap_Click(object sender, System.EventArgs e)
		{
			if (lvMappedFields.SelectedItems.Count == 1)
			{
				MapAttribute();
			}
		}
		/// <summary>
		/// Only rows whose name matches a Mapping field get a value, and the other rows keep their
		/// current text. When the type has no section, the exclude, element and stereotype controls
		/// are reset. Exceptions are swallowed.
		/// </summary>
		private void UpdateMappedFields()
		{
			if (string.IsNullOrEmpty(cbWorkItemTypes.Text))
			{
				return;
			}
			try
			{
				// For the type "Bug", this selects /XML/MappingConfig[@wi_type="Bug"].
				XmlNode xmlNode = m_xmlDoc.SelectSingleNode("/XML/MappingConfig[@wi_type=\"" + cbWorkItemTypes.Text + "\"]");
				if (xmlNode != null)
				{
					if (xmlNode.Attributes.GetNamedItem("ea_type") != null)
					{
						cbEaElement.Text = xmlNode.Attributes.GetNamedItem("ea_type").Value;
					}
					cbEleStereotype.ResetText();
					if (xmlNode.Attributes.GetNamedItem("stereotype") != null)
					{
						cbEleStereotype.Text = xmlNode.Attributes.GetNamedItem("stereotype").Value;
					}
					if (xmlNode.Attributes.GetNamedItem("exclude") != null)
					{
						// Only the value "1" counts as excluded.
						chkExlucdeWI.Checked = xmlNode.Attributes.GetNamedItem("exclude").Value == "1";
					}
					else
					{
						chkExlucdeWI.Checked = false;
					}
					XmlNodeList xmlNodeList = xmlNode.SelectNodes("Mapping");
					if (xmlNodeList.Count > 0)
					{
						foreach (XmlNode xnType_field in xmlNodeList)
						{
							string str_field = xnType_field.Attributes.GetNamedItem("field").Value;
							foreach (ListViewItem lvItem in lvMappedFields.Items)
							{
								if (lvItem.Text == str_field)
								{
									lvItem.SubItems[1].Text = xnType_field.Attributes.GetNamedItem("ea").Value;
									break;
								}
							}
						}
					}
				}
				else
				{
					chkExlucdeWI.Checked = false;
					cbEaElement.Text = string.Empty;
					cbEleStereotype.Text = string.Empty;
				}
			}
			catch
			{
			}
		}
		/// <summary>
		/// Returns the fixed default pairs, with the element property in ea and the work item field
		/// in field. For example, Name maps to Title.
		/// </summary>
		internal static string GetDefaultInnterXML()
		{
			string innerXML;
			innerXML = "<Mapping ea=\"Name\" field=\"Title\" />";
			innerXML = innerXML + "<Mapping ea=\"Status\" field=\"State\" />";
			innerXML = innerXML + "<Mapping ea=\"Author\" field=\"Created By\" />";
			innerXML = innerXML + "<Mapping ea=\"Priority\" field=\"Priority\" />";
			innerXML = innerXML + "<Mapping ea=\"Stereotype\" field=\"Requirement Type\" />";
			innerXML = innerXML + "<Mapping ea=\"Difficulty\" field=\"Severity\" />";
			innerXML = innerXML + "<Mapping ea=\"Notes\" field=\"Description\" />";
			return innerXML;
		}
		/// <summary>
		/// Runs only when the document has no root, so that later AppendChild calls have a
		/// DocumentElement. A document that was loaded keeps its contents.
		/// </summary>
		private void InsertDefaultSection()
		{
			if (m_xmlDoc.DocumentElement == null)
			{
				//construct default section
				string defaultSection = "<XML>";
				defaultSection += "<MappingConfig wi_type=\"ea_default_wi\" ea_type=\"Requirement\">";
				defaultSection += GetDefaultInnterXML();
				defaultSection += "</MappingConfig>";
				defaultSection += "</XML>";
				m_xmlDoc.LoadXml(defaultSection);
			}
		}
		/// <summary>
		/// Returns at once when no work item type is selected. Otherwise it makes sure the default
		/// section exists, then empties or creates the selected type's section and refills it from
		/// the controls. Rows with an empty second column produce no Mapping, so the rows
		/// Title→Name and State→"" give just one Mapping, with field="Title" and ea="Name".
		/// </summary>
		private void ConstructXmlDocument()
		{
			if (string.IsNullOrEmpty(cbWorkItemTypes.Text))
			{
				return;
			}
			InsertDefaultSection();
			XmlNode node_default = m_xmlDoc.SelectSingleNode("/XML/MappingConfig[@wi_type=\"ea_default_wi\"]");
			if (node_default == null)
			{
				//doesn't exists new default wi type fields
				XmlElement new_node = m_xmlDoc.CreateElement("MappingConfig");
				new_node.SetAttribute("wi_type", "ea_default_wi");
				new_node.SetAttribute("ea_type", "Requirement");
				new_node.InnerXml = GetDefaultInnterXML();
				m_xmlDoc.DocumentElement.AppendChild(new_node);
			}

			XmlNode nodeMappingConfig = m_xmlDoc.SelectSingleNode("/XML/MappingConfig[@wi_type=\"" + cbWorkItemTypes.Text + "\"]");
			if (nodeMappingConfig != null)
			{
				//clear node inner xml
				nodeMappingConfig.RemoveAll();
			}
			else
			{
				//does not exist create new node
				nodeMappingConfig = m_xmlDoc.CreateElement("MappingConfig");
				m_xmlDoc.DocumentElement.AppendChild(nodeMappingConfig);
			}

			if (nodeMappingConfig != null)
			{
				XmlAttribute attribute;
				//add node attributes
				attribute = m_xmlDoc.CreateAttribute("wi_type");
				attribute.Value = cbWorkItemTypes.Text;
				nodeMappingConfig.Attributes.Append(attribute);
				attribute = m_xmlDoc.CreateAttribute("ea_type");
				attribute.Value = cbEaElement.Text;
				nodeMappingConfig.Attributes.Append(attribute);
				attribute = m_xmlDoc.CreateAttribute("stereotype");
				attribute.Value = cbEleStereotype.Text;
				nodeMappingConfig.Attributes.Append(attribute);
				attribute = m_xmlDoc.CreateAttribute("exclude");
				// Uses the same "1"/"0" form that UpdateMappedFields reads.
				attribute.Value = (chkExlucdeWI.Checked ? "1" : "0");
				nodeMappingConfig.Attributes.Append(attribute);

				//add mapping definition
				foreach (ListViewItem lvItem in lvMappedFields.Items)
				{
					if (!string.IsNullOrEmpty(lvItem.SubItems[1].Text))
					{
						XmlNode nodeMapping = m_xmlDoc.CreateElement("Mapping");
						if (nodeMapping != null)
						{
							attribute = m_xmlDoc.CreateAttribute("field");
							attribute.Value = lvItem.Text;
							nodeMapping.Attributes.Append(attribute);
							attribute = m_xmlDoc.CreateAttribute("ea");
							attribute.Value = lvItem.SubItems[1].Text;
							nodeMapping.Attributes.Append(attribute);
							nodeMappingConfig.AppendChild(nodeMapping);
						}
					}
				}
			}
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			//save work items configuration
			ConstructXmlDocument();
			// Only OK writes to the repository. Cancel discards every change made in m_xmlDoc.
			// With no work item type and no stored configuration there is nothing to write.
			if (m_xmlDoc.DocumentElement != null)
				Vsip.VSIntegrate.TeamLink.theTeamLink.m_Repository.CustomCommand("CTeamServer", "SetTFSFieldMappings", m_xmlDoc.DocumentElement.OuterXml);
		}

		/// <summary>
		/// A stereotype picked from the list and one typed by hand (see TextUpdate) are both stored
		/// at once.
		/// </summary>
		private void cbEleStereotype_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			ConstructXmlDocument();
		}

		/// <summary>
		/// When no default section exists, the document is rebuilt from the current root's children
		/// plus a new default section. With no root, the null InnerXml adds nothing. All rows are
		/// cleared, and default pairs are applied only where the field exists in this type, so a
		/// type without "Created By" skips that pair.
		/// </summary>
		private void btnDefaults_Click(object sender, System.EventArgs e)
		{
			try
			{
				XmlNode nodeDefaults = m_xmlDoc.SelectSingleNode("/XML/MappingConfig[@wi_type=\"ea_default_wi\"]");
				// The default section is added to the sections already stored for other types.
				if (nodeDefaults == null)
				{
					string defaultSection;
					defaultSection = "<XML>" + m_xmlDoc.DocumentElement?.InnerXml;
					defaultSection = defaultSection + "<MappingConfig wi_type=\"ea_default_wi\" ea_type=\"Requirement\">";
					defaultSection = defaultSection + GetDefaultInnterXML();
					defaultSection = defaultSection + "</MappingConfig>";
					defaultSection = defaultSection + "</XML>";
					m_xmlDoc.LoadXml(defaultSection);
					nodeDefaults = m_xmlDoc.SelectSingleNode("/XML/MappingConfig[@wi_type=\"ea_default_wi\"]");
				}

				if (nodeDefaults != null)
				{
					//reset fields
					foreach (ListViewItem lvItem in lvMappedFields.Items)
					{
						lvItem.SubItems[1].Text = string.Empty;
					}
					{
						XmlNodeList listFields = nodeDefaults.SelectNodes("Mapping");
						{
							foreach (XmlNode nodeField in listFields)
							{
								string fieldName = nodeField.Attributes.GetNamedItem("field").Value;
								foreach (ListViewItem lvItem in lvMappedFields.Items)
								{
									if (lvItem.Text == fieldName)
									{
										lvItem.SubItems[1].Text = nodeField.Attributes.GetNamedItem("ea").Value;
										break; //found, move to next element
									}
								}
							}
							// Stores the applied defaults as the selected type's section.
							ConstructXmlDocument();
						}
					}
				}
			}
			catch
			{
			}
		}

		private void cbEleStereotype_TextUpdate(object sender, System.EventArgs e)
		{
			ConstructXmlDocument();
		}

		/// <summary>
		/// CheckedChanged also fires when UpdateMappedFields sets Checked in code, so loading a
		/// section can run this handler. An existing section gets only its exclude attribute
		/// updated. A missing section is created with four attributes and no Mapping children.
		/// </summary>
		private void chkExlucdeWI_CheckedChanged(object sender, System.EventArgs e)
		{
			cbEaElement.Enabled = !chkExlucdeWI.Checked;
			cbEleStereotype.Enabled = !chkExlucdeWI.Checked;
			lvMappedFields.Enabled = !chkExlucdeWI.Checked;
			btnMap.Enabled = !chkExlucdeWI.Checked;
			btnClear.Enabled = !chkExlucdeWI.Checked;
			btnDefaults.Enabled = !chkExlucdeWI.Checked;
			XmlNode configNode = m_xmlDoc.SelectSingleNode("/XML/MappingConfig[@wi_type=\"" + cbWorkItemTypes.Text + "\"]");
			if (configNode != null)
			{
				XmlAttribute attribute = null;
				if (configNode.Attributes.GetNamedItem("exclude") == null)
				{
					attribute = m_xmlDoc.CreateAttribute("exclude");
					configNode.Attributes.Append(attribute);
				}
				else
				{
					attribute = (XmlAttribute)configNode.Attributes.GetNamedItem("exclude");
				}
				if (attribute != null)
				{
					attribute.Value = chkExlucdeWI.Checked ? "1" : "0";
				}
			}
			else
			{
				InsertDefaultSection();
				configNode = m_xmlDoc.CreateElement("MappingConfig");
				if (m_xmlDoc.DocumentElement != null)
				{
					m_xmlDoc.DocumentElement.AppendChild(configNode);

					//add node attributes
					XmlAttribute attribute;
					attribute = m_xmlDoc.CreateAttribute("wi_type");
					attribute.Value = cbWorkItemTypes.Text;
					configNode.Attributes.Append(attribute);
					attribute = m_xmlDoc.CreateAttribute("ea_type");
					attribute.Value = cbEaElement.Text;
					configNode.Attributes.Append(attribute);
					attribute = m_xmlDoc.CreateAttribute("stereotype");
					attribute.Value = cbEleStereotype.Text;
					configNode.Attributes.Append(attribute);
					attribute = m_xmlDoc.CreateAttribute("exclude");
					attribute.Value = (chkExlucdeWI.Checked ? "1" : "0");
					configNode.Attributes.Append(attribute);
				}
			}
		}

		/// <summary>
		/// Releases the components container when disposing. The base class disposes the controls.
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
		/// Text and layout come from the form's resources. btnOK's DialogResult closes the dialog
		/// after its Click handler runs, and btnCancel closes it without any handler.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MapWorkItemsFields));
			this.cbWorkItemTypes = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.cbEaElement = new System.Windows.Forms.ComboBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.cbEleStereotype = new System.Windows.Forms.ComboBox();
			this.lblEleStereotype = new System.Windows.Forms.Label();
			this.lvMappedFields = new System.Windows.Forms.ListView();
			this.colHeadWIField = new System.Windows.Forms.ColumnHeader();
			this.colHeadEAField = new System.Windows.Forms.ColumnHeader();
			this.btnClear = new System.Windows.Forms.Button();
			this.btnMap = new System.Windows.Forms.Button();
			this.btnDefaults = new System.Windows.Forms.Button();
			this.chkExlucdeWI = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// cbWorkItemTypes
			// 
			resources.ApplyResources(this.cbWorkItemTypes, "cbWorkItemTypes");
			this.cbWorkItemTypes.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbWorkItemTypes.FormattingEnabled = true;
			this.cbWorkItemTypes.Name = "cbWorkItemTypes";
			this.cbWorkItemTypes.Sorted = true;
			this.cbWorkItemTypes.SelectionChangeCommitted += new System.EventHandler(this.cbWorkItemTypes_SelectionChangeCommitted);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// cbEaElement
			// 
			resources.ApplyResources(this.cbEaElement, "cbEaElement");
			this.cbEaElement.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbEaElement.FormattingEnabled = true;
			this.cbEaElement.Name = "cbEaElement";
			this.cbEaElement.Sorted = true;
			this.cbEaElement.SelectionChangeCommitted += new System.EventHandler(this.cbEaElement_SelectionChangeCommitted);
			// 
			// btnOK
			// 
			resources.ApplyResources(this.btnOK, "btnOK");
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Name = "btnOK";
			this.btnOK.UseVisualStyleBackColor = true;
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			// 
			// cbEleStereotype
			// 
			resources.ApplyResources(this.cbEleStereotype, "cbEleStereotype");
			this.cbEleStereotype.FormattingEnabled = true;
			this.cbEleStereotype.Name = "cbEleStereotype";
			this.cbEleStereotype.Sorted = true;
			this.cbEleStereotype.SelectedIndexChanged += new System.EventHandler(this.cbEleStereotype_SelectedIndexChanged);
			this.cbEleStereotype.TextUpdate += new System.EventHandler(this.cbEleStereotype_TextUpdate);
			// 
			// lblEleStereotype
			// 
			resources.ApplyResources(this.lblEleStereotype, "lblEleStereotype");
			this.lblEleStereotype.Name = "lblEleStereotype";
			// 
			// lvMappedFields
			// 
			resources.ApplyResources(this.lvMappedFields, "lvMappedFields");
			this.lvMappedFields.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
				this.colHeadWIField,
				this.colHeadEAField});
			this.lvMappedFields.FullRowSelect = true;
			this.lvMappedFields.GridLines = true;
			this.lvMappedFields.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.lvMappedFields.HideSelection = false;
			this.lvMappedFields.MultiSelect = false;
			this.lvMappedFields.Name = "lvMappedFields";
			this.lvMappedFields.UseCompatibleStateImageBehavior = false;
			this.lvMappedFields.View = System.Windows.Forms.View.Details;
			this.lvMappedFields.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.lvMappedFields_MouseDoubleClick);
			this.lvMappedFields.SelectedIndexChanged += new System.EventHandler(this.lvMappedFields_SelectedIndexChanged);
			// 
			// colHeadWIField
			// 
			resources.ApplyResources(this.colHeadWIField, "colHeadWIField");
			// 
			// colHeadEAField
			// 
			resources.ApplyResources(this.colHeadEAField, "colHeadEAField");
			// 
			// btnClear
			// 
			resources.ApplyResources(this.btnClear, "btnClear");
			this.btnClear.Name = "btnClear";
			this.btnClear.UseVisualStyleBackColor = true;
			this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
			// 
			// btnMap
			// 
			resources.ApplyResources(this.btnMap, "btnMap");
			this.btnMap.Name = "btnMap";
			this.btnMap.UseVisualStyleBackColor = true;
			this.btnMap.Click += new System.EventHandler(this.btnMap_Click);
			// 
			// btnDefaults
			// 
			resources.ApplyResources(this.btnDefaults, "btnDefaults");
			this.btnDefaults.Name = "btnDefaults";
			this.btnDefaults.UseVisualStyleBackColor = true;
			this.btnDefaults.Click += new System.EventHandler(this.btnDefaults_Click);
			// 
			// chkExlucdeWI
			// 
			resources.ApplyResources(this.chkExlucdeWI, "chkExlucdeWI");
			this.chkExlucdeWI.Name = "chkExlucdeWI";
			this.chkExlucdeWI.UseVisualStyleBackColor = true;
			this.chkExlucdeWI.CheckedChanged += new System.EventHandler(this.chkExlucdeWI_CheckedChanged);
			// 
			// MapWorkItemsFields
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.chkExlucdeWI);
			this.Controls.Add(this.btnDefaults);
			this.Controls.Add(this.btnMap);
			this.Controls.Add(this.btnClear);
			this.Controls.Add(this.lvMappedFields);
			this.Controls.Add(this.lblEleStereotype);
			this.Controls.Add(this.cbEleStereotype);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.cbEaElement);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.cbWorkItemTypes);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MapWorkItemsFields";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.Load += new System.EventHandler(this.MapWorkItemsFields_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

	}
}
