// Stand-in for the modelling tool (its automation library), written from this package's calls.
// The model the automation objects stand for: tables of packages, elements, diagrams and the rest,
// read from and written back to the model file, a plain XML document:
//
//   <Model name id guid>                              the root package
//     <Settings>                                      all optional
//       <Security granted="11 12 28 29"/>             permission ids granted; absent: security off
//       <VersionControl private="true" offline="false"/>
//       <Addin name="Visual Studio"/>                 add-ins reported as loaded
//       <TeamServer name="..." url="..."/>
//       <FieldMappings><XML>...</XML></FieldMappings>
//     </Settings>
//     <Package name id guid namespaceRoot mdg vcStatus>   a view; packages nest in it
//       <TaggedValue name value/>                     the package's own tagged values
//       <Package .../> <Diagram .../> <Element .../> <Connector .../>
//     </Package>
//   </Model>
//   <Element id guid type name alias status difficulty priority author tag phase version notes
//            stereotype genfile>                      genfile: relative to the model file's folder
//     <TaggedValue name value/> <Attribute id guid name type stereotype/>
//     <Operation id guid name returnType parameters stereotype/> <Element .../> <Diagram .../>
//   <Diagram id guid name type showDetails> <DiagramObject id element left top right bottom/>
//            <DiagramLink id connector/>
//   <Connector id guid type name client supplier> <TaggedValue name value/>
//
// Ids are one series for all objects (a package's own element has the package's id); missing ids
// and guids are given on loading.

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace EA
{
    internal sealed class Model
    {
        /// <summary>The element types the tool knows.</summary>
        internal static readonly string[] ElementTypes =
            { "Class", "Interface", "Enumeration", "Component", "Port", "Requirement", "Issue", "Change", "Feature", "UseCase", "Actor" };

        private static readonly string[] ElementFields =
            { "name", "alias", "status", "difficulty", "priority", "author", "tag", "phase", "version", "notes", "stereotype", "genfile" };

        internal readonly RepositoryClass Repository;
        internal readonly string Path;
        internal PackageClass Root;
        internal readonly List<PackageClass> Packages = new List<PackageClass>();
        internal readonly List<ElementClass> Elements = new List<ElementClass>();
        internal readonly List<AttributeItem> Attributes = new List<AttributeItem>();
        internal readonly List<MethodClass> Methods = new List<MethodClass>();
        internal readonly List<TaggedValueClass> TaggedValues = new List<TaggedValueClass>();
        internal readonly List<DiagramClass> Diagrams = new List<DiagramClass>();
        internal readonly List<DiagramObjectClass> DiagramObjects = new List<DiagramObjectClass>();
        internal readonly List<DiagramLinkClass> DiagramLinks = new List<DiagramLinkClass>();
        internal readonly List<ConnectorClass> Connectors = new List<ConnectorClass>();
        internal readonly List<ConnectorTagClass> ConnectorTags = new List<ConnectorTagClass>();

        internal HashSet<int> GrantedPermissions;   // null: security is off
        internal bool PrivateModel;
        internal bool VCOffline;
        internal readonly HashSet<string> Addins = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        internal string TeamServerName = "";
        internal string TeamServerUrl = "";
        internal string FieldMappings = "";

        internal bool Closed;
        private bool dirty;
        private DateTime fileTime;
        private int nextId;

        private Model(RepositoryClass repository, string path)
        {
            Repository = repository;
            Path = path;
        }

        internal object Sync => Repository.Sync;

        internal bool ChangedOnDisk => File.GetLastWriteTimeUtc(Path) != fileTime;

        #region Reading and writing the file

        internal static Model Load(RepositoryClass repository, string path)
        {
            var doc = XDocument.Load(path);
            if (doc.Root.Name != "Model")
                throw new InvalidDataException("The document element is not <Model>.");
            var ids = doc.Descendants().Attributes("id").Select(a => (int)a).ToList();
            if (ids.Count != ids.Distinct().Count())
                throw new InvalidDataException("An id is used twice.");
            var model = new Model(repository, path) { nextId = ids.DefaultIfEmpty(0).Max() + 1 };
            model.Root = model.ReadPackage(doc.Root, 0);
            model.fileTime = File.GetLastWriteTimeUtc(path);
            return model;
        }

        private PackageClass ReadPackage(XElement x, int parentId)
        {
            var package = new PackageClass(this, Id(x), parentId, Guid(x))
            {
                NamespaceRoot = (bool?)x.Attribute("namespaceRoot") ?? false,
                MdgConnected = (bool?)x.Attribute("mdg") ?? false,
                VCStatus = (string)x.Attribute("vcStatus") ?? "csUncontrolled",
            };
            package.Self.Name = (string)x.Attribute("name") ?? "";
            Packages.Add(package);
            foreach (var child in x.Elements())
            {
                switch (child.Name.LocalName)
                {
                    case "Settings" when parentId == 0: ReadSettings(child); break;
                    case "TaggedValue": ReadTaggedValue(child, package.PackageID); break;
                    case "Package": ReadPackage(child, package.PackageID); break;
                    case "Element": ReadElement(child, package.PackageID, 0); break;
                    case "Diagram": ReadDiagram(child, package.PackageID, 0); break;
                    case "Connector": ReadConnector(child, package.PackageID); break;
                    default: throw Unexpected(child);
                }
            }
            return package;
        }

        private void ReadSettings(XElement x)
        {
            foreach (var child in x.Elements())
            {
                switch (child.Name.LocalName)
                {
                    case "Security":
                        GrantedPermissions = new HashSet<int>(((string)child.Attribute("granted") ?? "")
                            .Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse));
                        break;
                    case "VersionControl":
                        PrivateModel = (bool?)child.Attribute("private") ?? false;
                        VCOffline = (bool?)child.Attribute("offline") ?? false;
                        break;
                    case "Addin": Addins.Add((string)child.Attribute("name")); break;
                    case "TeamServer":
                        TeamServerName = (string)child.Attribute("name") ?? "";
                        TeamServerUrl = (string)child.Attribute("url") ?? "";
                        break;
                    case "FieldMappings": FieldMappings = child.Elements().FirstOrDefault()?.ToString(SaveOptions.DisableFormatting) ?? ""; break;
                    default: throw Unexpected(child);
                }
            }
        }

        private void ReadElement(XElement x, int packageId, int parentId)
        {
            string type = (string)x.Attribute("type") ?? "Class";
            CheckType(type);
            var element = new ElementClass(this, Id(x), type, packageId, parentId, Guid(x));
            foreach (var a in x.Attributes().Where(a => a.Name != "id" && a.Name != "guid" && a.Name != "type"))
            {
                if (!ElementFields.Contains(a.Name.LocalName))
                    throw new InvalidDataException($"Unknown attribute {a.Name} on <Element>.");
                element[a.Name.LocalName] = a.Value;
            }
            Elements.Add(element);
            foreach (var child in x.Elements())
            {
                switch (child.Name.LocalName)
                {
                    case "TaggedValue": ReadTaggedValue(child, element.ElementID); break;
                    case "Attribute":
                        Attributes.Add(new AttributeItem
                        {
                            ID = Id(child), Guid = Guid(child), ElementID = element.ElementID,
                            Name = (string)child.Attribute("name") ?? "", Type = (string)child.Attribute("type") ?? "",
                            Stereotype = (string)child.Attribute("stereotype") ?? "",
                        });
                        break;
                    case "Operation":
                        Methods.Add(new MethodClass
                        {
                            ID = Id(child), Guid = Guid(child), ElementID = element.ElementID,
                            Name = (string)child.Attribute("name") ?? "", ReturnType = (string)child.Attribute("returnType") ?? "",
                            Parameters = (string)child.Attribute("parameters") ?? "", Stereotype = (string)child.Attribute("stereotype") ?? "",
                        });
                        break;
                    case "Element": ReadElement(child, packageId, element.ElementID); break;
                    case "Diagram": ReadDiagram(child, packageId, element.ElementID); break;
                    default: throw Unexpected(child);
                }
            }
        }

        private void ReadTaggedValue(XElement x, int elementId)
        {
            TaggedValues.Add(new TaggedValueClass(this, elementId, (string)x.Attribute("name") ?? "") { Value = (string)x.Attribute("value") ?? "" });
        }

        private void ReadDiagram(XElement x, int packageId, int parentId)
        {
            var diagram = new DiagramClass(this, Id(x), packageId, parentId)
            {
                DiagramGUID = Guid(x),
                Name = (string)x.Attribute("name") ?? "",
                Type = (string)x.Attribute("type") ?? "Logical",
                ShowDetails = (int?)x.Attribute("showDetails") ?? 0,
            };
            Diagrams.Add(diagram);
            foreach (var child in x.Elements())
            {
                switch (child.Name.LocalName)
                {
                    case "DiagramObject":
                        DiagramObjects.Add(new DiagramObjectClass(this, Id(child))
                        {
                            DiagramID = diagram.DiagramID, ElementID = (int?)child.Attribute("element") ?? 0,
                            left = (int?)child.Attribute("left") ?? 0, top = (int?)child.Attribute("top") ?? 0,
                            right = (int?)child.Attribute("right") ?? 0, bottom = (int?)child.Attribute("bottom") ?? 0,
                        });
                        break;
                    case "DiagramLink":
                        DiagramLinks.Add(new DiagramLinkClass(this, Id(child), diagram.DiagramID) { ConnectorID = (int?)child.Attribute("connector") ?? 0 });
                        break;
                    default: throw Unexpected(child);
                }
            }
        }

        private void ReadConnector(XElement x, int packageId)
        {
            var connector = new ConnectorClass(this, Id(x), packageId, Guid(x))
            {
                Name = (string)x.Attribute("name") ?? "",
                Type = (string)x.Attribute("type") ?? "Association",
                ClientID = (int?)x.Attribute("client") ?? 0,
                SupplierID = (int?)x.Attribute("supplier") ?? 0,
            };
            Connectors.Add(connector);
            foreach (var child in x.Elements())
            {
                if (child.Name != "TaggedValue")
                    throw Unexpected(child);
                ConnectorTags.Add(new ConnectorTagClass(this, connector.ConnectorID, (string)child.Attribute("name") ?? "", (string)child.Attribute("value") ?? ""));
            }
        }

        private int Id(XElement x) => (int?)x.Attribute("id") ?? NewId();

        private static string Guid(XElement x) => (string)x.Attribute("guid") ?? NewGuid();

        private static Exception Unexpected(XElement x) => new InvalidDataException($"Unexpected <{x.Name}> in <{x.Parent.Name}>.");

        internal static void CheckType(string type)
        {
            if (!ElementTypes.Contains(type))
                throw new ArgumentException($"Unknown element type '{type}'.");
        }

        /// <summary>Writes the model to its file; while BatchAppend is on, only marks it changed unless now is set.</summary>
        internal void Save(bool now = false)
        {
            lock (Sync)
            {
                dirty = true;
                if (Closed || (Repository.BatchAppend && !now))
                    return;
                new XDocument(WritePackage(Root)).Save(Path);
                fileTime = File.GetLastWriteTimeUtc(Path);
                dirty = false;
            }
        }

        internal void SaveIfChanged()
        {
            if (dirty)
                Save(true);
        }

        private XElement WritePackage(PackageClass p)
        {
            var x = new XElement(p == Root ? "Model" : "Package",
                new XAttribute("name", p.Name), new XAttribute("id", p.PackageID), new XAttribute("guid", p.Guid),
                p.NamespaceRoot ? new XAttribute("namespaceRoot", true) : null,
                p.MdgConnected ? new XAttribute("mdg", true) : null,
                p.VCStatus != "csUncontrolled" ? new XAttribute("vcStatus", p.VCStatus) : null);
            if (p == Root)
                x.Add(WriteSettings());
            x.Add(WriteTaggedValues(p.PackageID),
                Packages.Where(c => c.ParentID == p.PackageID).Select(WritePackage),
                Diagrams.Where(d => d.PackageID == p.PackageID && d.ParentID == 0).Select(WriteDiagram),
                Elements.Where(e => e.PackageID == p.PackageID && e.ParentID == 0).Select(WriteElement),
                Connectors.Where(c => c.PackageID == p.PackageID).Select(c => new XElement("Connector",
                    new XAttribute("id", c.ConnectorID), new XAttribute("guid", c.Guid), new XAttribute("type", c.Type),
                    c.Name.Length > 0 ? new XAttribute("name", c.Name) : null,
                    new XAttribute("client", c.ClientID), new XAttribute("supplier", c.SupplierID),
                    ConnectorTags.Where(t => t.ConnectorID == c.ConnectorID).Select(t =>
                        new XElement("TaggedValue", new XAttribute("name", t.Name), new XAttribute("value", t.Value))))));
            return x;
        }

        private XElement WriteSettings()
        {
            var x = new XElement("Settings",
                GrantedPermissions != null ? new XElement("Security", new XAttribute("granted", string.Join(" ", GrantedPermissions.OrderBy(i => i)))) : null,
                PrivateModel || VCOffline ? new XElement("VersionControl", new XAttribute("private", PrivateModel), new XAttribute("offline", VCOffline)) : null,
                Addins.Select(a => new XElement("Addin", new XAttribute("name", a))),
                TeamServerName.Length > 0 ? new XElement("TeamServer", new XAttribute("name", TeamServerName), new XAttribute("url", TeamServerUrl)) : null,
                FieldMappings.Length > 0 ? new XElement("FieldMappings", XElement.Parse(FieldMappings)) : null);
            return x.HasElements ? x : null;
        }

        private IEnumerable<XElement> WriteTaggedValues(int elementId) =>
            TaggedValues.Where(t => t.ElementID == elementId).Select(t =>
                new XElement("TaggedValue", new XAttribute("name", t.Name), new XAttribute("value", t.Value)));

        private XElement WriteElement(ElementClass e) =>
            new XElement("Element",
                new XAttribute("id", e.ElementID), new XAttribute("guid", e.Guid), new XAttribute("type", e.MetaType),
                ElementFields.Where(f => e[f].Length > 0).Select(f => new XAttribute(f, e[f])),
                WriteTaggedValues(e.ElementID),
                Attributes.Where(a => a.ElementID == e.ElementID).Select(a => new XElement("Attribute",
                    new XAttribute("id", a.ID), new XAttribute("guid", a.Guid), new XAttribute("name", a.Name),
                    a.Type.Length > 0 ? new XAttribute("type", a.Type) : null,
                    a.Stereotype.Length > 0 ? new XAttribute("stereotype", a.Stereotype) : null)),
                Methods.Where(m => m.ElementID == e.ElementID).Select(m => new XElement("Operation",
                    new XAttribute("id", m.ID), new XAttribute("guid", m.Guid), new XAttribute("name", m.Name),
                    m.ReturnType.Length > 0 ? new XAttribute("returnType", m.ReturnType) : null,
                    m.Parameters.Length > 0 ? new XAttribute("parameters", m.Parameters) : null,
                    m.Stereotype.Length > 0 ? new XAttribute("stereotype", m.Stereotype) : null)),
                Elements.Where(c => c.ParentID == e.ElementID).Select(WriteElement),
                Diagrams.Where(d => d.ParentID == e.ElementID).Select(WriteDiagram));

        private XElement WriteDiagram(DiagramClass d) =>
            new XElement("Diagram",
                new XAttribute("id", d.DiagramID), new XAttribute("guid", d.DiagramGUID), new XAttribute("name", d.Name),
                new XAttribute("type", d.Type), new XAttribute("showDetails", d.ShowDetails),
                DiagramObjects.Where(o => o.DiagramID == d.DiagramID).Select(o => new XElement("DiagramObject",
                    new XAttribute("id", o.InstanceID), new XAttribute("element", o.ElementID),
                    new XAttribute("left", o.left), new XAttribute("top", o.top), new XAttribute("right", o.right), new XAttribute("bottom", o.bottom))),
                DiagramLinks.Where(l => l.DiagramID == d.DiagramID).Select(l => new XElement("DiagramLink",
                    new XAttribute("id", l.InstanceID), new XAttribute("connector", l.ConnectorID))));

        #endregion

        #region Changes

        /// <summary>
        /// One counter serves every kind of object here, so an element, a diagram and a connector
        /// never share an id. The library numbers elements, diagrams and connectors in separate
        /// series that can overlap, so code that looks an id up in the wrong table can work here
        /// and fail there.
        /// </summary>
        internal int NewId()
        {
            lock (Sync)
                return nextId++;
        }

        internal static string NewGuid() => System.Guid.NewGuid().ToString("B").ToUpperInvariant();

        internal PackageClass Package(int id) => Packages.FirstOrDefault(p => p.PackageID == id);

        internal DiagramClass Diagram(int id) => Diagrams.FirstOrDefault(d => d.DiagramID == id);

        internal ElementClass Element(int id) => Elements.FirstOrDefault(e => e.ElementID == id) ?? Package(id)?.Self;

        /// <summary>Whether an object of the model has the id (ids are one series for all objects).</summary>
        internal bool Exists(int id) => Element(id) != null || Diagram(id) != null || Attributes.Any(a => a.ID == id)
            || Methods.Any(m => m.ID == id) || Connectors.Any(c => c.ConnectorID == id);

        /// <summary>The node type of a package in the tree: 0 the model, 1 a view, 3 a package.</summary>
        internal int NodeType(PackageClass p) => p.ParentID == 0 ? 0 : Package(p.ParentID).ParentID == 0 ? 1 : 3;

        /// <summary>Saves the model and tells the watchers that a tree node changed.</summary>
        internal bool Commit(int nodeType, int id, int packageId)
        {
            lock (Sync)
            {
                if (Closed)
                    return false;
                Save();
                Repository.Notify(this, nodeType, id, packageId);
                return true;
            }
        }

        internal bool CommitPackage(int packageId)
        {
            var p = Package(packageId);
            return p != null && Commit(NodeType(p), p.PackageID, p.PackageID);
        }

        internal PackageClass AddPackage(int parentId, string name)
        {
            lock (Sync)
            {
                var p = new PackageClass(this, NewId(), parentId, NewGuid());
                p.Self.Name = name;
                Packages.Add(p);
                CommitPackage(parentId);
                return p;
            }
        }

        internal ElementClass AddElement(int packageId, int parentId, string name, string type)
        {
            CheckType(type);
            lock (Sync)
            {
                var e = new ElementClass(this, NewId(), type, packageId, parentId, NewGuid()) { Name = name };
                Elements.Add(e);
                if (parentId != 0)
                    Commit(4, parentId, packageId);
                else
                    CommitPackage(packageId);
                return e;
            }
        }

        internal DiagramClass AddDiagram(int packageId, string name, string type)
        {
            lock (Sync)
            {
                var d = new DiagramClass(this, NewId(), packageId, 0) { Name = name, Type = type, DiagramGUID = NewGuid() };
                Diagrams.Add(d);
                CommitPackage(packageId);
                return d;
            }
        }

        internal T Add<T>(List<T> table, T item)
        {
            lock (Sync)
                table.Add(item);
            return item;
        }

        /// <summary>Deletes an object and what belongs to it or refers to it.</summary>
        internal void Remove(object item)
        {
            lock (Sync)
            {
                switch (item)
                {
                    case ElementClass e:
                        foreach (var child in Elements.Where(c => c.ParentID == e.ElementID).ToList())
                            Remove(child);
                        foreach (var d in Diagrams.Where(d => d.ParentID == e.ElementID).ToList())
                            Remove(d);
                        foreach (var c in Connectors.Where(c => c.ClientID == e.ElementID || c.SupplierID == e.ElementID).ToList())
                            Remove(c);
                        Elements.Remove(e);
                        TaggedValues.RemoveAll(t => t.ElementID == e.ElementID);
                        Attributes.RemoveAll(a => a.ElementID == e.ElementID);
                        Methods.RemoveAll(m => m.ElementID == e.ElementID);
                        DiagramObjects.RemoveAll(o => o.ElementID == e.ElementID);
                        if (e.ParentID != 0 && Element(e.ParentID) != null)
                            Commit(4, e.ParentID, e.PackageID);
                        else
                            CommitPackage(e.PackageID);
                        break;
                    case DiagramClass d:
                        Diagrams.Remove(d);
                        DiagramObjects.RemoveAll(o => o.DiagramID == d.DiagramID);
                        DiagramLinks.RemoveAll(l => l.DiagramID == d.DiagramID);
                        CommitPackage(d.PackageID);
                        break;
                    case ConnectorClass c:
                        Connectors.Remove(c);
                        ConnectorTags.RemoveAll(t => t.ConnectorID == c.ConnectorID);
                        DiagramLinks.RemoveAll(l => l.ConnectorID == c.ConnectorID);
                        CommitPackage(c.PackageID);
                        break;
                    case TaggedValueClass t:
                        TaggedValues.Remove(t);
                        t.Commit();
                        break;
                    case ConnectorTagClass t:
                        ConnectorTags.Remove(t);
                        t.Update();
                        break;
                    case DiagramObjectClass o:
                        DiagramObjects.Remove(o);
                        o.Update();
                        break;
                    case DiagramLinkClass l:
                        DiagramLinks.Remove(l);
                        l.Update();
                        break;
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// A collection of a model object: it reads its owner's items from the model each time it is
    /// used, so what was added or deleted shows at once and Refresh has nothing left to re-read.
    /// </summary>
    internal sealed class CollectionClass<T> : Collection where T : class
    {
        private readonly Model model;
        private readonly Func<IEnumerable<T>> items;
        private readonly Func<T, string> name;
        private readonly Func<string, string, T> add;

        internal CollectionClass(Model model, Func<IEnumerable<T>> items, Func<T, string> name, Func<string, string, T> add)
        {
            this.model = model;
            this.items = items;
            this.name = name;
            this.add = add;
        }

        private List<T> Items()
        {
            lock (model.Sync)
                return items().ToList();
        }

        public short Count => (short)Items().Count;

        /// <summary>
        /// Unlike the library, where AddNew returns an object that is saved only when its Update is
        /// called, each add function given in this file saves the model at once. For example,
        /// Package.Elements.AddNew writes the file through Model.AddElement.
        /// </summary>
        public object AddNew(string name, string type) => add(name, type);

        public object GetAt(short index) => Items()[index];

        public object GetByName(string name) => Items().FirstOrDefault(i => this.name(i) == name);

        public void Delete(short index) => model.Remove(Items()[index]);

        public void Refresh()
        {
        }

        public IEnumerator GetEnumerator() => Items().GetEnumerator();
    }

    internal sealed class PackageClass : Package
    {
        internal readonly Model Model;
        /// <summary>The package's own element: its name and tagged values; it has the package's id.</summary>
        internal readonly ElementClass Self;
        internal bool NamespaceRoot;
        internal bool MdgConnected;
        internal string VCStatus = "csUncontrolled";

        internal PackageClass(Model model, int id, int parentId, string guid)
        {
            Model = model;
            Self = new ElementClass(model, id, "Package", parentId, 0, guid) { OwnPackage = this };
        }

        internal int ParentID => Self.PackageID;
        internal string Guid => Self.Guid;

        public string Name => Self.Name;
        /// <summary>
        /// Here PackageID equals the own element's ElementID, whereas in the library
        /// Package.Element.ElementID is a different number from PackageID.
        /// </summary>
        public int PackageID => Self.ElementID;
        public Element Element => Self;
        public ObjectType ObjectType => ObjectType.otPackage;

        public Collection Elements => new CollectionClass<ElementClass>(Model,
            () => Model.Elements.Where(e => e.PackageID == PackageID && e.ParentID == 0), e => e.Name,
            (name, type) => Model.AddElement(PackageID, 0, name, type));

        public Collection Diagrams => new CollectionClass<DiagramClass>(Model,
            () => Model.Diagrams.Where(d => d.PackageID == PackageID && d.ParentID == 0), d => d.Name,
            (name, type) => Model.AddDiagram(PackageID, name, type));

        public Collection Connectors => new CollectionClass<ConnectorClass>(Model,
            () => Model.Connectors.Where(c => c.PackageID == PackageID), c => c.Name,
            (name, type) =>
            {
                // The connector is written to the file at once with ClientID and SupplierID still
                // 0. In the library nothing is saved until the caller has set them and called
                // Update.
                var connector = Model.Add(Model.Connectors, new ConnectorClass(Model, Model.NewId(), PackageID, Model.NewGuid()) { Name = name, Type = type });
                connector.Update();
                return connector;
            });

        /// <summary>The package or element at a dotted path below this package; throws when there is none.</summary>
        public object FindObject(string dottedName)
        {
            lock (Model.Sync)
            {
                object found = this;
                foreach (string part in dottedName.Split('.'))
                {
                    if (found is PackageClass p)
                        found = (object)Model.Packages.FirstOrDefault(c => c.ParentID == p.PackageID && c.Name == part)
                            ?? Model.Elements.FirstOrDefault(e => e.PackageID == p.PackageID && e.ParentID == 0 && e.Name == part);
                    else
                        found = Model.Elements.FirstOrDefault(e => e.ParentID == ((ElementClass)found).ElementID && e.Name == part);
                    if (found == null)
                        throw new ArgumentException($"'{dottedName}' is not found in package '{Name}'.");
                }
                return found;
            }
        }
    }

    internal sealed class ElementClass : Element
    {
        internal readonly Model Model;
        internal readonly string Guid;
        internal PackageClass OwnPackage;
        private readonly Dictionary<string, string> fields = new Dictionary<string, string>();

        internal ElementClass(Model model, int id, string type, int packageId, int parentId, string guid)
        {
            Model = model;
            ElementID = id;
            MetaType = type;
            PackageID = packageId;
            ParentID = parentId;
            Guid = guid;
        }

        internal string this[string field]
        {
            get => fields.TryGetValue(field, out string value) ? value : "";
            // Setters change the model's shared tables at once, so collections and other readers
            // see a new value before Update is called. In the library a property change stays on
            // that object until Update.
            set => fields[field] = value ?? "";
        }

        public int ElementID { get; }
        public int PackageID { get; set; }
        public int ParentID { get; set; }
        public string Name { get => this["name"]; set => this["name"] = value; }
        public string Alias { get => this["alias"]; set => this["alias"] = value; }
        public string Status { get => this["status"]; set => this["status"] = value; }
        public string Difficulty { get => this["difficulty"]; set => this["difficulty"] = value; }
        public string Priority { get => this["priority"]; set => this["priority"] = value; }
        public string Author { get => this["author"]; set => this["author"] = value; }
        public string Tag { get => this["tag"]; set => this["tag"] = value; }
        public string Phase { get => this["phase"]; set => this["phase"] = value; }
        public string Version { get => this["version"]; set => this["version"] = value; }
        public string Notes { get => this["notes"]; set => this["notes"] = value; }
        public string Stereotype { get => this["stereotype"]; set => this["stereotype"] = value; }
        public string MetaType { get; }
        public ObjectType ObjectType => ObjectType.otElement;

        /// <summary>The source file, kept relative to the model file's folder.</summary>
        public string Genfile
        {
            get
            {
                string file = this["genfile"];
                if (file.Length == 0 || System.IO.Path.IsPathRooted(file))
                    return file;
                return System.IO.Path.GetFullPath(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Model.Path), file));
            }
        }

        /// <summary>
        /// Gives null instead of the new tag when the owner cannot be saved, for example once the
        /// model is closed, although the tag stays in the table. The library's AddNew returns the
        /// new object.
        /// </summary>
        public Collection TaggedValues => new CollectionClass<TaggedValueClass>(Model,
            () => Model.TaggedValues.Where(t => t.ElementID == ElementID), t => t.Name,
            (name, value) => Model.Add(Model.TaggedValues, new TaggedValueClass(Model, ElementID, name) { Value = value }).Commit());

        public Collection EmbeddedElements => new CollectionClass<ElementClass>(Model,
            () => Model.Elements.Where(e => e.ParentID == ElementID), e => e.Name,
            (name, type) => Model.AddElement(PackageID, ElementID, name, type));

        /// <summary>
        /// Update here only writes the file and notifies watchers. Because setters already changed
        /// the tables, it writes every change made to the model so far, not only this element's.
        /// </summary>
        public bool Update() => OwnPackage != null ? Model.CommitPackage(ElementID) : Model.Commit(4, ElementID, PackageID);
    }

    internal sealed class AttributeItem
    {
        internal int ID;
        internal int ElementID;
        internal string Guid;
        internal string Name;
        internal string Type;
        internal string Stereotype;
    }

    internal sealed class MethodClass : Method
    {
        internal int ID;
        internal int ElementID;
        internal string Guid;
        internal string Name;
        internal string Parameters;
        internal string Stereotype;

        public string ReturnType { get; internal set; }
    }

    internal sealed class TaggedValueClass : TaggedValue
    {
        private readonly Model model;
        internal readonly int ElementID;

        internal TaggedValueClass(Model model, int elementId, string name)
        {
            this.model = model;
            ElementID = elementId;
            Name = name;
        }

        public string Name { get; }
        public string Value { get; set; } = "";

        public bool Update() => Commit() != null;

        /// <summary>Saves the change as a change of the owning element; null when the model is closed.</summary>
        internal TaggedValueClass Commit()
        {
            var owner = model.Element(ElementID);
            if (owner == null || !owner.Update())
                return null;
            return this;
        }
    }

    internal sealed class DiagramClass : Diagram
    {
        private readonly Model model;
        internal readonly int PackageID;
        internal readonly int ParentID;
        internal string Name;
        internal string Type;

        internal DiagramClass(Model model, int id, int packageId, int parentId)
        {
            this.model = model;
            DiagramID = id;
            PackageID = packageId;
            ParentID = parentId;
        }

        public int DiagramID { get; }
        public string DiagramGUID { get; set; }
        public int ShowDetails { get; set; }

        /// <summary>
        /// Both arguments are ignored, so the position the library reads from the name string (as
        /// l=..;r=..;t=..;b=..) is not applied. The new object starts at 0 on every side with
        /// ElementID 0.
        /// </summary>
        public Collection DiagramObjects => new CollectionClass<DiagramObjectClass>(model,
            () => model.DiagramObjects.Where(o => o.DiagramID == DiagramID), o => "",
            (name, type) => Added(model.Add(model.DiagramObjects, new DiagramObjectClass(model, model.NewId()) { DiagramID = DiagramID })));

        public Collection DiagramLinks => new CollectionClass<DiagramLinkClass>(model,
            () => model.DiagramLinks.Where(l => l.DiagramID == DiagramID), l => "",
            (name, type) => Added(model.Add(model.DiagramLinks, new DiagramLinkClass(model, model.NewId(), DiagramID))));

        public bool Update() => model.Commit(2, DiagramID, PackageID);

        private T Added<T>(T item) => Update() ? item : default(T);
    }

    internal sealed class DiagramObjectClass : DiagramObject
    {
        private readonly Model model;

        internal DiagramObjectClass(Model model, int id)
        {
            this.model = model;
            InstanceID = id;
        }

        public int InstanceID { get; }
        public int DiagramID { get; set; }
        public int ElementID { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }

        public bool Update() => model.Diagram(DiagramID)?.Update() ?? false;
    }

    internal sealed class DiagramLinkClass : DiagramLink
    {
        private readonly Model model;
        internal readonly int DiagramID;

        internal DiagramLinkClass(Model model, int id, int diagramId)
        {
            this.model = model;
            InstanceID = id;
            DiagramID = diagramId;
        }

        public int InstanceID { get; }
        public int ConnectorID { get; set; }

        public bool Update() => model.Diagram(DiagramID)?.Update() ?? false;
    }

    internal sealed class ConnectorClass : Connector
    {
        private readonly Model model;
        internal readonly int PackageID;
        internal readonly string Guid;
        internal string Name = "";
        internal string Type;

        internal ConnectorClass(Model model, int id, int packageId, string guid)
        {
            this.model = model;
            ConnectorID = id;
            PackageID = packageId;
            Guid = guid;
        }

        public int ConnectorID { get; }
        public int ClientID { get; set; }
        public int SupplierID { get; set; }

        public Collection TaggedValues => new CollectionClass<ConnectorTagClass>(model,
            () => model.ConnectorTags.Where(t => t.ConnectorID == ConnectorID), t => t.Name,
            (name, value) => model.Add(model.ConnectorTags, new ConnectorTagClass(model, ConnectorID, name, value)).Save());

        public bool Update() => model.CommitPackage(PackageID);
    }

    internal sealed class ConnectorTagClass : ConnectorTag
    {
        private readonly Model model;
        internal readonly int ConnectorID;

        internal ConnectorTagClass(Model model, int connectorId, string name, string value)
        {
            this.model = model;
            ConnectorID = connectorId;
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public string Value { get; }

        public bool Update() => model.Connectors.FirstOrDefault(c => c.ConnectorID == ConnectorID)?.Update() ?? false;

        internal ConnectorTagClass Save() => Update() ? this : null;
    }
}
