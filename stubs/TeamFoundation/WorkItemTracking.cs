// Stand-in for the team server's work item tracking client library
// (Microsoft.TeamFoundation.WorkItemTracking.Client), written from this project's calls. The store
// reads the server's XML file (see Client.cs) on each query or lookup and writes saved work items
// back to it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Microsoft.TeamFoundation.Client;

namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
    public delegate void WorkItemFieldChangeEventHandler(object sender, WorkItemEventArgs e);

    public class WorkItemEventArgs : EventArgs
    {
        internal WorkItemEventArgs(Field field)
        {
            Field = field;
        }

        public Field Field { get; }
    }

    public class WorkItemStore
    {
        private readonly TeamFoundationServer server;
        private readonly Dictionary<string, FieldDefinition> fields;

        internal WorkItemStore(TeamFoundationServer server)
        {
            this.server = server;
            XElement root = server.Load().Root;
            fields = root.Elements("FieldDefinition").Select(e => new FieldDefinition(e))
                .ToDictionary(f => f.ReferenceName, StringComparer.OrdinalIgnoreCase);
            Projects = new ProjectCollection(root.Elements("Project").Select(e => new Project(this, e)));
        }

        public ProjectCollection Projects { get; }

        /// <summary>
        /// The work item with this id as the server has it now, or null when there is none.
        /// </summary>
        public WorkItem GetWorkItem(int id)
        {
            XElement element = FindItem(server.Load(), id);
            // A missing id gives null in this stub, unlike the real client, which throws
            // DeniedOrNotExistException.
            return element == null ? null : ReadItem(element);
        }

        /// <summary>
        /// The stored query with this id in any project, or null when there is none.
        /// </summary>
        public QueryDefinition GetQueryDefinition(Guid id)
        {
            IEnumerable<QueryItem> Flatten(QueryItem item) =>
                item is QueryFolder folder ? folder.SelectMany(Flatten) : new[] { item };

            return Projects.SelectMany(p => Flatten(p.QueryHierarchy)).OfType<QueryDefinition>()
                .FirstOrDefault(q => q.Id == id);
        }

        /// <summary>
        /// Runs a WIQL query; the work items come in id order.
        /// </summary>
        public WorkItemCollection Query(string wiql)
        {
            Wiql query = Wiql.Parse(wiql, this);
            IEnumerable<WorkItem> items = server.Load().Root.Elements("WorkItem").Select(ReadItem)
                .Where(query.Matches).OrderBy(item => item.Id);
            return new WorkItemCollection(items, query.Fields);
        }

        internal FieldDefinition FindField(string nameOrReferenceName) =>
            fields.TryGetValue(nameOrReferenceName, out FieldDefinition field)
                ? field
                : fields.Values.FirstOrDefault(f => string.Equals(f.Name, nameOrReferenceName, StringComparison.OrdinalIgnoreCase));

        internal void Open(WorkItem item)
        {
            XElement element = FindItem(server.Load(), item.Id)
                ?? throw new InvalidOperationException($"Work item {item.Id} does not exist on the server {server.Name}.");
            item.Load(StoredValues(element));
        }

        /// <summary>
        /// Writes the work item to the server file, giving a new one the next free id; the item
        /// takes the values the server sets only once the file is written.
        /// </summary>
        internal void Save(WorkItem item)
        {
            lock (server)
            {
                XDocument document = server.Load();
                var serverValues = new Dictionary<string, object> { [CoreField.ChangedDate] = DateTime.Now };
                XElement old = null;
                if (item.Id == 0)
                {
                    serverValues[CoreField.Id] = document.Root.Elements("WorkItem").Select(e => (int)StoredId(e)).DefaultIfEmpty(0).Max() + 1;
                    if (item.Fields.Contains(CoreField.CreatedBy))
                    {
                        serverValues[CoreField.CreatedBy] = Environment.UserName;
                    }
                }
                else
                {
                    old = FindItem(document, item.Id);
                }

                XElement element = new XElement("WorkItem");
                foreach (Field field in item.Fields)
                {
                    string referenceName = field.Definition.ReferenceName;
                    object value = serverValues.TryGetValue(referenceName, out object set) ? set : field.Value;
                    if (value != null)
                    {
                        element.Add(new XElement("Field", new XAttribute("refname", referenceName), field.Definition.Format(value)));
                    }
                }

                if (old != null)
                {
                    old.ReplaceWith(element);
                }
                else
                {
                    document.Root.Add(element);
                }

                document.Save(server.Path);
                foreach (KeyValuePair<string, object> value in serverValues)
                {
                    item.Fields[value.Key].Load(value.Value);
                }
            }
        }

        private static Dictionary<string, string> StoredValues(XElement item) =>
            item.Elements("Field").ToDictionary(e => (string)e.Attribute("refname"), e => e.Value, StringComparer.OrdinalIgnoreCase);

        private static XElement StoredId(XElement item) =>
            item.Elements("Field").First(e => string.Equals((string)e.Attribute("refname"), CoreField.Id, StringComparison.OrdinalIgnoreCase));

        private static XElement FindItem(XDocument document, int id) =>
            document.Root.Elements("WorkItem").FirstOrDefault(e => (int)StoredId(e) == id);

        private WorkItem ReadItem(XElement element)
        {
            Dictionary<string, string> values = StoredValues(element);
            WorkItemType type = Projects[values[CoreField.TeamProject]].WorkItemTypes[values[CoreField.WorkItemType]];
            return new WorkItem(type, values);
        }
    }

    // Reference names of the fields the work item's own properties stand for.
    internal static class CoreField
    {
        public const string Id = "System.Id";
        public const string Title = "System.Title";
        public const string Description = "System.Description";
        public const string Reason = "System.Reason";
        public const string ChangedDate = "System.ChangedDate";
        public const string CreatedBy = "System.CreatedBy";
        public const string WorkItemType = "System.WorkItemType";
        public const string TeamProject = "System.TeamProject";
    }

    public class Project
    {
        internal Project(WorkItemStore store, XElement element)
        {
            Store = store;
            Name = (string)element.Attribute("name");
            WorkItemTypes = new WorkItemTypeCollection(element.Elements("WorkItemType").Select(e => new WorkItemType(this, e)));
            QueryHierarchy = new QueryHierarchy(Name, element.Elements().Select(QueryItem.Read).Where(q => q != null));
        }

        public string Name { get; }

        public WorkItemTypeCollection WorkItemTypes { get; }

        public QueryHierarchy QueryHierarchy { get; }

        internal WorkItemStore Store { get; }
    }

    public class WorkItemType
    {
        internal WorkItemType(Project project, XElement element)
        {
            Project = project;
            Name = (string)element.Attribute("name");
            FieldDefinitions = new FieldDefinitionCollection(element.Elements("Field").Select(e =>
                project.Store.FindField((string)e.Attribute("refname")).ForType(e)));
        }

        public string Name { get; }

        public FieldDefinitionCollection FieldDefinitions { get; }

        internal Project Project { get; }
    }

    /// <summary>
    /// A field of the server; within a work item type it also says whether the field is required
    /// and what a new work item starts with.
    /// </summary>
    public class FieldDefinition
    {
        internal FieldDefinition(XElement element)
        {
            Name = (string)element.Attribute("name");
            ReferenceName = (string)element.Attribute("refname");
            switch ((string)element.Attribute("type"))
            {
                case "Integer":
                    ValueType = typeof(int);
                    break;
                case "DateTime":
                    ValueType = typeof(DateTime);
                    break;
                default:
                    ValueType = typeof(string);
                    break;
            }

            IsReadOnly = (bool?)element.Attribute("readonly") ?? false;
        }

        private FieldDefinition(FieldDefinition field, XElement typeField)
        {
            Name = field.Name;
            ReferenceName = field.ReferenceName;
            ValueType = field.ValueType;
            IsReadOnly = field.IsReadOnly;
            IsRequired = (bool?)typeField.Attribute("required") ?? false;
            DefaultValue = (string)typeField.Attribute("default");
        }

        public string Name { get; }

        internal string ReferenceName { get; }

        internal Type ValueType { get; }

        internal bool IsReadOnly { get; }

        internal bool IsRequired { get; }

        internal string DefaultValue { get; }

        internal FieldDefinition ForType(XElement typeField) => new FieldDefinition(this, typeField);

        /// <summary>
        /// Text as a value of the field's type; text the type cannot hold stays text, which makes
        /// the field invalid.
        /// </summary>
        internal object Parse(object value, IFormatProvider provider)
        {
            if (!(value is string text) || ValueType == typeof(string))
            {
                return value is string s && s.Length == 0 ? null : value;
            }

            try
            {
                return text.Trim().Length == 0 ? null : Convert.ChangeType(text, ValueType, provider);
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                return text;
            }
        }

        internal string Format(object value) =>
            value is DateTime date ? date.ToString("o", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    public class WorkItem
    {
        /// <summary>
        /// A new work item of the type, with the type's default values; it has no id until saved.
        /// </summary>
        public WorkItem(WorkItemType type)
        {
            Type = type;
            Fields = new FieldCollection(type.FieldDefinitions.Select(d => new Field(this, d)));
            foreach (Field field in Fields)
            {
                field.Load(field.Definition.Parse(field.Definition.DefaultValue, CultureInfo.InvariantCulture));
            }

            Fields[CoreField.WorkItemType].Load(type.Name);
            Fields[CoreField.TeamProject].Load(type.Project.Name);
            IsOpen = true;
            IsDirty = true;
        }

        internal WorkItem(WorkItemType type, IDictionary<string, string> stored)
        {
            Type = type;
            Fields = new FieldCollection(type.FieldDefinitions.Select(d => new Field(this, d)));
            Load(stored);
            IsOpen = false;
        }

        public event WorkItemFieldChangeEventHandler FieldChanged;

        public WorkItemType Type { get; }

        public FieldCollection Fields { get; }

        public int Id => (int?)Fields[CoreField.Id].Value ?? 0;

        public string Title
        {
            get => (string)Fields[CoreField.Title].Value;
            set => Fields[CoreField.Title].Value = value;
        }

        public string Description
        {
            get => (string)Fields[CoreField.Description].Value;
            set => Fields[CoreField.Description].Value = value;
        }

        public string Reason
        {
            get => (string)Fields[CoreField.Reason].Value;
            set => Fields[CoreField.Reason].Value = value;
        }

        public DateTime ChangedDate => (DateTime?)Fields[CoreField.ChangedDate].Value ?? default(DateTime);

        /// <summary>
        /// True while the work item has changes not saved to the server; a new one always has.
        /// </summary>
        public bool IsDirty { get; private set; }

        /// <summary>
        /// True once the work item has been read in full for editing (Open) or is new.
        /// </summary>
        public bool IsOpen { get; private set; }

        /// <summary>
        /// Reads the work item again from the server, dropping unsaved changes, and opens it for
        /// editing.
        /// </summary>
        public void Open()
        {
            if (Id != 0)
            {
                Type.Project.Store.Open(this);
                IsDirty = false;
            }

            IsOpen = true;
        }

        /// <summary>
        /// Writes the work item to the server. A new one gets the next id; each save sets the
        /// changed date. Fails when a field is not valid.
        /// </summary>
        public void Save()
        {
            Field invalid = Fields.FirstOrDefault(f => !f.IsValid);
            if (invalid != null)
            {
                // This stub throws InvalidOperationException for an invalid field, where the real
                // client throws its ValidationException.
                throw new InvalidOperationException($"The work item cannot be saved: the field '{invalid.Name}' is not valid.");
            }

            Type.Project.Store.Save(this);
            IsDirty = false;
        }

        internal void Load(IDictionary<string, string> stored)
        {
            foreach (Field field in Fields)
            {
                stored.TryGetValue(field.Definition.ReferenceName, out string text);
                field.Load(field.Definition.Parse(text, CultureInfo.InvariantCulture));
            }
        }

        internal void OnFieldChanged(Field field)
        {
            IsDirty = true;
            FieldChanged?.Invoke(this, new WorkItemEventArgs(field));
        }
    }

    public class Field
    {
        private object value;

        internal Field(WorkItem workItem, FieldDefinition definition)
        {
            WorkItem = workItem;
            Definition = definition;
        }

        public WorkItem WorkItem { get; }

        public string Name => Definition.Name;

        /// <summary>
        /// Text set on a number or date field is converted; text that does not convert is kept
        /// and makes the field invalid.
        /// </summary>
        public object Value
        {
            get => value;
            set
            {
                if (Definition.IsReadOnly)
                {
                    throw new InvalidOperationException($"The field '{Name}' is set by the server.");
                }

                if (!WorkItem.IsOpen)
                {
                    WorkItem.Open();
                }

                object parsed = Definition.Parse(value, CultureInfo.CurrentCulture);
                if (!Equals(parsed, this.value))
                {
                    this.value = parsed;
                    WorkItem.OnFieldChanged(this);
                }
            }
        }

        /// <summary>
        /// False when a required field is empty or the value is not of the field's type.
        /// </summary>
        public bool IsValid =>
            value == null || (value is string text && text.Trim().Length == 0)
                ? !Definition.IsRequired
                : Definition.ValueType.IsInstanceOfType(value);

        internal FieldDefinition Definition { get; }

        internal void Load(object stored) => value = stored;
    }

    public abstract class QueryItem
    {
        protected QueryItem(string name, Guid id)
        {
            Name = name;
            Id = id;
        }

        public string Name { get; }

        public Guid Id { get; }

        internal static QueryItem Read(XElement element)
        {
            string name = (string)element.Attribute("name");
            Guid id = (Guid?)element.Attribute("id") ?? Guid.Empty;
            switch (element.Name.LocalName)
            {
                case "QueryFolder":
                    return new QueryFolder(name, id, element.Elements().Select(Read).Where(q => q != null));
                case "QueryDefinition":
                    return new QueryDefinition(name, id, element.Value.Trim());
                default:
                    return null;
            }
        }
    }

    public class QueryDefinition : QueryItem
    {
        internal QueryDefinition(string name, Guid id, string queryText) : base(name, id)
        {
            QueryText = queryText;
        }

        public string QueryText { get; }
    }

    public class QueryFolder : QueryItem, IEnumerable<QueryItem>
    {
        private readonly List<QueryItem> items;

        internal QueryFolder(string name, Guid id, IEnumerable<QueryItem> items) : base(name, id)
        {
            this.items = items.ToList();
        }

        public IEnumerator<QueryItem> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class QueryHierarchy : QueryFolder
    {
        internal QueryHierarchy(string projectName, IEnumerable<QueryItem> items) : base(projectName, Guid.Empty, items)
        {
        }
    }

    public class ProjectCollection : IEnumerable<Project>
    {
        private readonly List<Project> items;

        internal ProjectCollection(IEnumerable<Project> items)
        {
            this.items = items.ToList();
        }

        public Project this[string name] =>
            items.FirstOrDefault(p => Named(p.Name, name)) ?? throw new KeyNotFoundException($"There is no project {name}.");

        public bool Contains(string name) => items.Any(p => Named(p.Name, name));

        public IEnumerator<Project> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal static bool Named(string name, string wanted) => string.Equals(name, wanted, StringComparison.OrdinalIgnoreCase);
    }

    public class WorkItemTypeCollection : IEnumerable<WorkItemType>
    {
        private readonly List<WorkItemType> items;

        internal WorkItemTypeCollection(IEnumerable<WorkItemType> items)
        {
            this.items = items.ToList();
        }

        public int Count => items.Count;

        public WorkItemType this[string name] =>
            items.FirstOrDefault(t => ProjectCollection.Named(t.Name, name)) ?? throw new KeyNotFoundException($"There is no work item type {name}.");

        public IEnumerator<WorkItemType> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class FieldDefinitionCollection : IEnumerable<FieldDefinition>
    {
        private readonly List<FieldDefinition> items;

        internal FieldDefinitionCollection(IEnumerable<FieldDefinition> items)
        {
            this.items = items.ToList();
        }

        public IEnumerator<FieldDefinition> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// The fields of a work item, found by name or reference name in any letter case.
    /// </summary>
    public class FieldCollection : IEnumerable<Field>
    {
        private readonly List<Field> items;

        internal FieldCollection(IEnumerable<Field> items)
        {
            this.items = items.ToList();
        }

        public Field this[string name] => Find(name) ?? throw new KeyNotFoundException($"There is no field {name}.");

        public bool Contains(string name) => Find(name) != null;

        public IEnumerator<Field> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private Field Find(string name) =>
            items.FirstOrDefault(f => ProjectCollection.Named(f.Definition.ReferenceName, name) || ProjectCollection.Named(f.Name, name));
    }

    public class WorkItemCollection : IEnumerable<WorkItem>
    {
        private readonly List<WorkItem> items;

        internal WorkItemCollection(IEnumerable<WorkItem> items, IEnumerable<FieldDefinition> displayFields)
        {
            this.items = items.ToList();
            DisplayFields = displayFields.ToList();
        }

        public int Count => items.Count;

        public WorkItem this[int index] => items[index];

        // The fields the query selected, in its order.
        internal IReadOnlyList<FieldDefinition> DisplayFields { get; }

        public IEnumerator<WorkItem> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
