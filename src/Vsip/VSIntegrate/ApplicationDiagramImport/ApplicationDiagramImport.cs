/*
 * Reads a Visual Studio application diagram XML file into a small in-memory model and copies that
 * model into an EA package as a component diagram. VSModel.Load walks down to the solution diagram
 * element and passes a subtree reader to SolutionDiagram.Load, which builds components with their
 * ports and the links between ports. Components and ports are registered by GUID in the shared
 * m_Objects dictionary, and a link resolves its two ends there. CopyToEA needs a successful Load
 * first. It finds or creates the EA diagram by GUID, records what that diagram already holds,
 * creates or reuses elements, ports and connectors matched through the VSModelElementID tagged
 * value, and then deletes whatever recorded item no VS item claimed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using EA;
namespace Vsip.VSIntegrate.ApplicationDiagramImport
{
    /// <summary>
    /// Rectangle in the diagram file's own units; Component and Port multiply every field by 80
    /// when they place EA diagram objects.
    /// </summary>
    internal struct DRect
    {
        /// <summary>
        /// Parses "Left,Top,Width,Height". A value without exactly four comma-separated parts
        /// leaves the fields unchanged; a non-numeric part throws. The file writes its numbers
        /// in the invariant culture, whatever the machine's.
        /// </summary>
        internal void Parse(string RectText)
        {
            string[] subtexts;
            // Example: "1.5,2,3,0.75" splits into four parts and sets Left 1.5, Top 2, Width 3,
            // Height 0.75.
            subtexts = RectText.Split(new char[] { ',' });
            // Left, Top, Width, Height
            if (subtexts.Length != 4)
                return;
            Left = Convert.ToDouble(subtexts[0], System.Globalization.CultureInfo.InvariantCulture);
            Top = Convert.ToDouble(subtexts[1], System.Globalization.CultureInfo.InvariantCulture);
            Width = Convert.ToDouble(subtexts[2], System.Globalization.CultureInfo.InvariantCulture);
            Height = Convert.ToDouble(subtexts[3], System.Globalization.CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// The fields default to 0, so a shape whose file gives no usable AbsoluteBounds is placed
        /// at the origin with zero size.
        /// </summary>
        internal double Left;
        internal double Top;
        internal double Width;
        internal double Height;
    }

    //A mirror of the subset of VS DSL Object Model that apply to application diagrams
    internal class VSModel
    {
        /// <summary>
        /// Returns false unless the first ModelElement under Solution is a SolutionModelRoot and
        /// the first ModelElement under that is a SolutionDiagram; only then is m_Diagram created.
        /// </summary>
        internal bool Load(string FilePath)
        {
            System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings();
            // We do not check whether the file complies with its schema
            settings.IgnoreComments = true;
            settings.IgnoreProcessingInstructions = true;
            settings.IgnoreWhitespace = true;
            settings.ValidationType = System.Xml.ValidationType.None; // no validation against a schema or DTD
            using System.Xml.XmlReader reader = System.Xml.XmlReader.Create(FilePath, settings);

            // Only solution diagrams are read
            if (!reader.ReadToDescendant("Solution")) 
                return false;
            if (!reader.ReadToDescendant("ModelElement")) 
                return false;
            if (reader.GetAttribute("Type").CompareTo("Microsoft.VisualStudio.EnterpriseTools.Sdm.Modeling.SolutionModelRoot") != 0) 
                return false;
            if (!reader.ReadToDescendant("ModelElement")) 
                return false;
            if (reader.GetAttribute("Type").CompareTo("Microsoft.VisualStudio.EnterpriseTools.Application.Modeling.Diagrams.SolutionDiagram") != 0) 
                return false;

            m_Diagram = new SolutionDiagram();
            // SolutionDiagram.Load consumes the whole subtree reader before this method returns
            // and the using declaration disposes the outer reader.
            return m_Diagram.Load(reader.ReadSubtree(), this);
        }

        // Copy the content of the Diagram into an EA Package as a component diagram.
        // If a Diagram with the same GUID is found then it is updated, otherwise a new diagram is created.
        internal EA.Diagram CopyToEA(EA.Repository r, EA.Package EAPackage)
        {
            // m_Diagram is null unless Load got past its structure checks, so calling this first
            // throws a NullReferenceException.
            return m_Diagram.CopyToEA(r, EAPackage);
        }
        /// <summary>
        /// In-memory form of one solution diagram: its GUID, its component shapes and the links
        /// between their ports.
        /// </summary>
        class SolutionDiagram
        {
            /// <summary>
            /// The first Read moves onto the subtree's root ModelElement, whose Id becomes the
            /// diagram GUID. Each recognised shape is handed a subtree reader, and that reader
            /// consumes the shape's nested nodes, so the shape's properties never reach the
            /// Property case here.
            /// </summary>
            internal bool Load(System.Xml.XmlReader Reader, VSModel Model)
            {
                // Read just enough to permit an ElementID
                Reader.Read();
                m_Id = new Guid(Reader.GetAttribute("Id"));

                while (Reader.Read())
                {
                    if (Reader.NodeType != System.Xml.XmlNodeType.Element) continue;
                    switch (Reader.Name)
                    {
                        case "Property":
                            // Inside the switch, continue moves on to the next node of the while
                            // loop; a property with any other name is ignored.
                            if (Reader.GetAttribute("Name").CompareTo("AbsoluteBounds") != 0) continue;
                            m_Bounds.Parse(Reader.GetAttribute("Value"));
                            break;
                        case "ModelElement":
                            switch (Reader.GetAttribute("Type"))
                            {   
                                case "Microsoft.VisualStudio.EnterpriseTools.Application.Modeling.Diagrams.SoftwareComponentShape":
                                case "Microsoft.VisualStudio.EnterpriseTools.Application.Modeling.PlugIns.Diagrams.DeployedDBComponentShape":
                                    Component component = new Component();
                                    component.Load(Reader.ReadSubtree(), Model);
                                    m_DiagramObjects.Add(component);
                                    // Dictionary.Add throws an ArgumentException if two objects in
                                    // the file share a GUID.
                                    Model.m_Objects.Add(component.m_Id, component);
                                    break;
                                case "Microsoft.VisualStudio.EnterpriseTools.Application.Modeling.Diagrams.ClientServerConnectionLine":
                                    // The link's ports must already be in m_Objects, so the link
                                    // has to come after the components that own them in the file.
                                    LoadDiagramLink(Reader.ReadSubtree(), Model);
                                    break;
                                default:
                                    Trace.TraceWarning("Unknown diagram object: " + Reader.GetAttribute("Type"));
                                    break;
                            }
                            break;
                    }
                }
                return true;
            }

            /// <summary>
            /// Scans one connection line for LinkConnectsToNode relationships. The first one found
            /// becomes the supplier and any later one becomes the client. The link is kept only
            /// when both ends are set.
            /// </summary>
            private void LoadDiagramLink(System.Xml.XmlReader Reader, VSModel Model)
            {
                // Read just enough to permit an ElementID
                Reader.Read();
                ComponentLink link = new ComponentLink();
                link.m_Id = new Guid(Reader.GetAttribute("Id"));
                while (Reader.Read())
                {
                    if ((Reader.Name == "Relationship") && (Reader.GetAttribute("Type") == "Microsoft.VisualStudio.Modeling.Diagrams.LinkConnectsToNode"))
                    {
                        string role = Reader.GetAttribute("Role1");
                        // The first character of Role1 is dropped and the rest is parsed as a
                        // GUID. An unknown GUID throws KeyNotFoundException, and a GUID that
                        // belongs to a component rather than a port throws InvalidCastException.
                        Component.Port p = (Component.Port)Model.m_Objects[new Guid(role.Substring(1))];
                        if (link.m_Supplier == null)
                        {
                            link.m_Supplier = p;
                        }
                        else
                        {
                            link.m_Client = p;
                        }
                    }
                }
                if ((link.m_Client != null) && (link.m_Supplier != null))
                {
                    m_DiagramLinks.Add(link);
                }
            }

            // Copy the content of the Diagram into an EA Package_Component Diagram.
            // If a Diagram with the same GUID is found then it is updated, otherwise a new diagram is created.
            internal EA.Diagram CopyToEA(EA.Repository Repository, EA.Package EAPackage)
            {
                // The diagram is matched on its GUID in the braces format that ToString("B")
                // produces, the same format that is written to DiagramGUID when the diagram is
                // created.
                EA.Diagram EADiagram = null;

                foreach (EA.Diagram d in EAPackage.Diagrams)
                    if (d.DiagramGUID == m_Id.ToString("B"))
                    {
                        EADiagram = d;
                        break;
                    }

                //we have to create it
                if (EADiagram == null)
                {
                    EADiagram = (EA.Diagram)EAPackage.Diagrams.AddNew(LanguageMap.APPLICATION_DIAGRAM, "Component");
                    EADiagram.ShowDetails = 0; // don't show detail 
                    EADiagram.DiagramGUID = m_Id.ToString("B");
                    EADiagram.Update();
                }

                // Records every element and connector already on the diagram, with the VS GUID
                // read back from its VSModelElementID tag, so the copy steps below can reuse items
                // instead of duplicating them.
                ExistingEAObjects existingEAObjects = new ExistingEAObjects();
                foreach (EA.DiagramObject diagramObject in EADiagram.DiagramObjects)
                {
                    ExistingEAObject existing = new ExistingEAObject(ExistingEAObject.Type.Element);
                    // Each entry here comes from an object already on the diagram;
                    // Component.CopyToEA adds a new diagram object for a matched element only when
                    // this ID is 0.
                    existing.m_DiagramObjectID = diagramObject.InstanceID;

                    var existingEAElement = Repository.GetElementByID(diagramObject.ElementID);
                    existing.m_ElementOrConnectorID = existingEAElement.ElementID;
                    existingEAObjects.Add(existing);

                    // The tag holds a GUID written with ToString("B"), and new Guid parses that
                    // format. A malformed value throws FormatException. Without the tag, m_VSGuid
                    // keeps its default.
                    foreach (TaggedValue t in existingEAElement.TaggedValues)
                    {
                        if (t.Name == "VSModelElementID")
                        {
                            existing.m_VSGuid = new Guid(t.Value);
                            break;
                        }
                    }
                }

                foreach (DiagramLink diagramLink in EADiagram.DiagramLinks)
                {
                    ExistingEAObject existing = new ExistingEAObject(ExistingEAObject.Type.Connector);
                    existing.m_DiagramObjectID = diagramLink.InstanceID;
                    var existingEAConnector = Repository.GetConnectorByID(diagramLink.ConnectorID);


                    existing.m_ElementOrConnectorID = existingEAConnector.ConnectorID;
                    existingEAObjects.Add(existing);
                    foreach (EA.ConnectorTag t in existingEAConnector.TaggedValues)
                    {
                        if (t.Name == "VSModelElementID")
                        {
                            existing.m_VSGuid = new Guid(t.Value);
                            break;
                        }
                    }
                }

                // Components must be copied before links, because copying a component sets each
                // port's m_EAElementID, and ComponentLink.CopyToEA reads those IDs as the
                // connector ends.
                foreach (Component c in m_DiagramObjects)
                {
                    c.CopyToEA(Repository, EAPackage, EADiagram, existingEAObjects);
                }

                foreach (ComponentLink l in m_DiagramLinks)
                {
                    l.CopyToEA(EAPackage, EADiagram, existingEAObjects);
                }

                // The diagram is reloaded after all additions and before the deletions below.
                Repository.ReloadDiagram(EADiagram.DiagramID);

                // Each index is found just before its item is deleted, so an earlier deletion
                // (with what goes with it, such as an element's connectors) cannot shift it.
                foreach (var e in existingEAObjects)
                {
                    // -1 means keep the item. An entry stays at -1 when a VS item claimed it or
                    // when no matching item is found in the collection.
                    e.m_iDelete = -1;
                    if (!e.m_HasCorrespondingVSItem)
                    {
                        switch (e.m_Type)
                        {
                            case ExistingEAObject.Type.Connector:
                                // EA collection GetAt and Delete take a short index, which is why
                                // i and m_iDelete are short.
                                for (short i = 0; i < EADiagram.DiagramLinks.Count; i++)
                                {
                                    var l = (EA.DiagramLink)EADiagram.DiagramLinks.GetAt(i);
                                    if (l.ConnectorID == e.m_ElementOrConnectorID)
                                    {
                                        e.m_iDelete = i;
                                        break;
                                    }
                                }
                                break;
                            case ExistingEAObject.Type.Element:
                                // Unmatched elements are looked up and deleted in the package's
                                // Elements collection, not on the diagram.
                                for (short i = 0; i < EAPackage.Elements.Count; i++)
                                {
                                    var o = (EA.Element)EAPackage.Elements.GetAt(i);
                                    if (o.ElementID == e.m_ElementOrConnectorID)
                                    {
                                        e.m_iDelete = i;
                                        break;
                                    }
                                }
                                break;
                        }
                    }
                    if (e.m_iDelete != -1)
                    {
                        switch (e.m_Type)
                        {
                            case ExistingEAObject.Type.Connector:
                                EADiagram.DiagramLinks.Delete(e.m_iDelete);
                                break;
                            case ExistingEAObject.Type.Element:
                                EAPackage.Elements.Delete(e.m_iDelete);
                                break;
                        }
                    }
                }


                return EADiagram;
            }

            List<Component> m_DiagramObjects = new List<Component>();
            List<ComponentLink> m_DiagramLinks = new List<ComponentLink>();

            /// <summary>
            /// One component shape: the name and type text read from the file, its bounds, and its
            /// ports.
            /// </summary>
            class Component
            {
                /// <summary>
                /// NameCache becomes the EA element name and TypeNameCache becomes its stereotype.
                /// Each recognised port shape is loaded from its own subtree and registered in
                /// m_Objects so links can find it.
                /// </summary>
                internal void Load(System.Xml.XmlReader Reader, VSModel Model)
                {
                    Reader.Read();
                    m_Id = new Guid(Reader.GetAttribute("Id"));

                    while (Reader.Read())
                    {
                        if (Reader.NodeType != System.Xml.XmlNodeType.Element) continue;
                        switch (Reader.Name)
                        {
                            case "Property":
                                switch (Reader.GetAttribute("Name"))
                                {
                                    case "AbsoluteBounds":
                                        m_Bounds.Parse(Reader.GetAttribute("Value"));
                                        break;
                                    case "NameCache":
                                        m_Name = Reader.GetAttribute("Value");
                                        break;
                                    case "TypeNameCache":
                                        m_Type = Reader.GetAttribute("Value");
                                        break;
                                }
                                break;
                            case "ModelElement":
                                switch (Reader.GetAttribute("Type"))
                                {
                                    case "Microsoft.VisualStudio.EnterpriseTools.Application.Modeling.Diagrams.SoftwarePortShape":
                                    case "Microsoft.VisualStudio.EnterpriseTools.Application.Modeling.PlugIns.Diagrams.WebServicePortShape":
                                    case "Microsoft.VisualStudio.EnterpriseTools.Application.Modeling.PlugIns.Diagrams.DeployedDBProviderPortShape":
                                    case "Microsoft.VisualStudio.EnterpriseTools.Application.Modeling.PlugIns.Diagrams.DeployedDBConsumerPortShape":
                                        Port p = new Port();
                                        p.Load(Reader.ReadSubtree(), Model);
                                        m_Ports.Add(p);
                                        Model.m_Objects.Add(p.m_Id, p);
                                        break;
                                    default:
                                        Trace.TraceWarning("Unknown sub-element:" + Reader.GetAttribute("Type"));
                                        // Skipped whole, so its properties are not taken as the component's.
                                        Reader.ReadSubtree().Close();
                                        break;
                                }
                                break;
                        }
                    }
                }

                // Copy the elements of the Package into an EA Package.
                internal void CopyToEA(EA.Repository Repository, EA.Package Package, EA.Diagram NewDiagram, ExistingEAObjects EAObjects)
                {
                    // A match by VS GUID reuses the EA element and marks it claimed so the
                    // deletion pass keeps it; otherwise a new Component element is created and
                    // tagged.
                    var existingEAObject = EAObjects.FindByGuid(m_Id);
                    EA.Element EAComponent = null, EASubComponent = null;
                    if (existingEAObject == null)
                    {

                        EAComponent = (EA.Element)Package.Elements.AddNew(m_Name, "Component");
                        EAComponent.Stereotype = m_Type;
                        EAComponent.Update();
                        // The GUID is stored in braces format, and SolutionDiagram.CopyToEA parses
                        // it back on the next import to match this element.
                        var tv = (EA.TaggedValue)EAComponent.TaggedValues.AddNew("VSModelElementID", m_Id.ToString("B"));
                        tv.Update();
                        Exceptions.Assert(EAComponent.PackageID == Package.PackageID);
                    }
                    else
                    {
                        EAComponent = Repository.GetElementByID(existingEAObject.m_ElementOrConnectorID);
                        existingEAObject.m_HasCorrespondingVSItem = true;
                    }

                    if (existingEAObject == null || existingEAObject.m_DiagramObjectID == 0)
                    {

                        var dgo = (EA.DiagramObject)NewDiagram.DiagramObjects.AddNew("", "");
                        // Example: Left 1.5, Top 2, Width 3, Height 0.75 gives left 120, right
                        // 360, top -160, bottom -220. Y values are negated, and the int cast
                        // truncates toward zero.
                        dgo.left = (int)(m_Bounds.Left * 80);
                        dgo.right = (int)((m_Bounds.Left + m_Bounds.Width) * 80);
                        dgo.top = (int)-((m_Bounds.Top) * 80);
                        dgo.bottom = (int)-((m_Bounds.Top + m_Bounds.Height) * 80);
                        dgo.ElementID = EAComponent.ElementID;
                        dgo.Update();
                    }

                    foreach (Port p in m_Ports)
                    {
                        // The same variable is reused for each port's own lookup, so the
                        // component's match no longer applies after this line.
                        existingEAObject = EAObjects.FindByGuid(p.m_Id);
                        EASubComponent = null;
                        if (existingEAObject == null)
                        {
                            // New ports are created among the component's embedded elements, with
                            // PackageID and ParentID set to the component's.
                            EASubComponent = (EA.Element)EAComponent.EmbeddedElements.AddNew(p.m_Text, "Port");
                            EASubComponent.PackageID = EAComponent.PackageID;
                            EASubComponent.ParentID = EAComponent.ElementID;
                            EASubComponent.Update();
                            var tv = (EA.TaggedValue)EASubComponent.TaggedValues.AddNew("VSModelElementID", p.m_Id.ToString("B"));
                            tv.Update();
                        }
                        else
                        {
                            EASubComponent = Repository.GetElementByID(existingEAObject.m_ElementOrConnectorID);
                            existingEAObject.m_HasCorrespondingVSItem = true;
                        }
                        // Set for both new and reused ports; ComponentLink.CopyToEA reads it as a
                        // connector end.
                        p.m_EAElementID = EASubComponent.ElementID;

                        if (existingEAObject == null || existingEAObject.m_DiagramObjectID == 0)
                        {
                            var dgo = (EA.DiagramObject)NewDiagram.DiagramObjects.AddNew("", "");
                            dgo.ElementID = EASubComponent.ElementID;
                            dgo.DiagramID = NewDiagram.DiagramID;
                            // Ports are placed with their own parsed bounds, scaled as the
                            // component's.
                            dgo.left = (int)(p.m_Bounds.Left * 80);
                            dgo.top = (int)-((p.m_Bounds.Top) * 80);
                            dgo.right = (int)((p.m_Bounds.Left + p.m_Bounds.Width) * 80);
                            dgo.bottom = (int)-((p.m_Bounds.Top + p.m_Bounds.Height) * 80);
                            dgo.Update();
                        }
                    }
                }

                /// <summary>
                /// One port shape on a component. Its GUID is the key that links use to find it in
                /// m_Objects.
                /// </summary>
                internal class Port
                {
                    /// <summary>
                    /// Stays 0 until the owning component's CopyToEA runs.
                    /// </summary>
                    internal int m_EAElementID;
                    internal void Load(System.Xml.XmlReader Reader, VSModel Model)
                    {
                        Reader.Read();
                        m_Id = new Guid(Reader.GetAttribute("Id"));
                        while (Reader.Read())
                        {
                            if (Reader.NodeType != System.Xml.XmlNodeType.Element) continue;
                            if ((Reader.Name == "Property") && (Reader.GetAttribute("Name") == "AbsoluteBounds"))
                            {
                                m_Bounds.Parse(Reader.GetAttribute("Value"));
                            }
                            else if ((Reader.Name == "Property") && (Reader.GetAttribute("Name") == "NameCache"))
                            {
                                m_Text = Reader.GetAttribute("Value");
                            }
                            else if (Reader.Name == "ModelElement")
                            {
                                // Nested model elements are skipped whole, so their properties are
                                // not read as the port's.
                                Reader.Skip();
                            }
                        }
                    }
                    internal DRect m_Bounds;
                    internal String m_Text;
                    internal Guid m_Id;
                }
                string m_Name;
                string m_Type;
                internal Guid m_Id;
                List<Port> m_Ports = new List<Port>();
                DRect m_Bounds;
            }

            /// <summary>
            /// A client-server line between two ports, copied as an EA Dependency connector.
            /// </summary>
            class ComponentLink
            {
                // Copy the elements of the Connector into an EA Connector.
                internal void CopyToEA(EA.Package EAPackage, EA.Diagram Diagram, ExistingEAObjects EAObjects)
                {
                    // A matched connector is only marked claimed. Its ends and diagram link are
                    // left as they are, because every recorded connector came from a link already
                    // on the diagram.
                    var existingEAObject = EAObjects.FindByGuid(m_Id);
                    if (existingEAObject == null)
                    {
                        var connector = (EA.Connector)EAPackage.Connectors.AddNew("", "Dependency");
                        // Both ports are non-null because LoadDiagramLink keeps only links with
                        // two ends, and their element IDs were set when the components were
                        // copied.
                        connector.ClientID = m_Client.m_EAElementID;
                        connector.SupplierID = m_Supplier.m_EAElementID;
                        connector.Update();
                        var tv = (EA.ConnectorTag)connector.TaggedValues.AddNew("VSModelElementID", m_Id.ToString("B"));
                        tv.Update();

                        var link = (EA.DiagramLink)Diagram.DiagramLinks.AddNew("", "");
                        link.ConnectorID = connector.ConnectorID;
                        link.Update();
                    }
                    else
                    {
                        existingEAObject.m_HasCorrespondingVSItem = true;
                    }
                }
                internal Guid m_Id;
                internal Component.Port m_Supplier;
                internal Component.Port m_Client;
            }

            DRect m_Bounds;
            /// <summary>
            /// Matched against DiagramGUID in braces format when looking for an existing EA
            /// diagram.
            /// </summary>
            Guid m_Id;
        }

        SolutionDiagram m_Diagram;

        /// <summary>
        /// Components and ports keyed by their file GUID. It is filled during loading and read by
        /// LoadDiagramLink.
        /// </summary>
        Dictionary<Guid, Object> m_Objects = new Dictionary<Guid, Object>();
    }

    // Store the element of an EA Package to compute VS model diff.
    class ExistingEAObject
    {
        /// <summary>
        /// One item already on the EA diagram, recorded so the import can tell which items to reuse
        /// and which to delete.
        /// </summary>
        internal ExistingEAObject(Type t)
        {
            m_Type = t;
        }

        internal enum Type
        {
            Connector,
            Element
        }
        internal Type m_Type;
        internal Guid m_VSGuid;
        /// <summary>
        /// Holds an ElementID or a ConnectorID, depending on m_Type.
        /// </summary>
        internal int m_ElementOrConnectorID;
        internal int m_DiagramObjectID;
        /// <summary>
        /// Set by the copy steps when a VS item matches this entry; entries left false are deleted
        /// at the end of SolutionDiagram.CopyToEA.
        /// </summary>
        internal bool m_HasCorrespondingVSItem;
        /// <summary>
        /// Index into the package's Elements or the diagram's DiagramLinks, found just before
        /// deletion; -1 means keep.
        /// </summary>
        internal short m_iDelete;
    }

    /// <summary>
    /// Flat list of recorded EA items, searched linearly by VS GUID or by EA ID.
    /// </summary>
    class ExistingEAObjects
    {
        internal void Add(ExistingEAObject NewObject)
        {
            m_Obs.Add(NewObject);
        }

        /// <summary>
        /// Returning the List enumerator lets foreach run over this collection directly.
        /// </summary>
        public List<ExistingEAObject>.Enumerator GetEnumerator()
        {
            return m_Obs.GetEnumerator();
        }
        /// <summary>
        /// Returns the first entry whose recorded VS GUID equals g, or null when none does.
        /// </summary>
        internal ExistingEAObject FindByGuid(Guid g)
        {
            foreach (var o in m_Obs)
            {
                if (o.m_VSGuid == g) return o;
            }
            return null;
        }
        /// <summary>
        /// Matches only Element entries, so a connector that shares the numeric ID is never
        /// returned.
        /// </summary>
        internal ExistingEAObject FindByElementID(int ElementID)
        {
            foreach (var o in m_Obs)
            {
                if ((o.m_Type == ExistingEAObject.Type.Element) && (o.m_ElementOrConnectorID == ElementID)) return o;
            }
            return null;
        }
        /// <summary>
        /// Matches only Connector entries; returns null when no connector has that ID.
        /// </summary>
        internal ExistingEAObject FindByConnectorID(int ConnectorID)
        {
            foreach (var o in m_Obs)
            {
                if ((o.m_Type == ExistingEAObject.Type.Connector) && (o.m_ElementOrConnectorID == ConnectorID)) return o;
            }
            return null;
        }
        List<ExistingEAObject> m_Obs = new List<ExistingEAObject>();
    }
}
