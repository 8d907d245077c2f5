// Stand-in for the team server's work item tracking client library
// (Microsoft.TeamFoundation.WorkItemTracking.Client), written from this project's callers.
// Objects hold the data given to them; anything that needs the server throws NotImplementedException.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
    public delegate void WorkItemFieldChangeEventHandler(object sender, WorkItemEventArgs e);

    public class WorkItemEventArgs : EventArgs
    {
        public WorkItemEventArgs(Field field)
        {
            Field = field;
        }

        public Field Field { get; }
    }

    public class WorkItemStore
    {
        public ProjectCollection Projects => throw new NotImplementedException();

        public WorkItem GetWorkItem(int id) => throw new NotImplementedException();

        public QueryDefinition GetQueryDefinition(Guid id) => throw new NotImplementedException();

        public WorkItemCollection Query(string wiql) => throw new NotImplementedException();
    }

    public class Project
    {
        public Project(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public WorkItemTypeCollection WorkItemTypes => throw new NotImplementedException();

        public QueryHierarchy QueryHierarchy => throw new NotImplementedException();
    }

    public class WorkItemType
    {
        public WorkItemType(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public FieldDefinitionCollection FieldDefinitions => throw new NotImplementedException();
    }

    public class FieldDefinition
    {
        public FieldDefinition(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class WorkItem
    {
        public WorkItem(WorkItemType type)
        {
            Type = type;
        }

        public event WorkItemFieldChangeEventHandler FieldChanged;

        public WorkItemType Type { get; }

        // Assigned by the server on the first Save; a new item has none.
        public int Id { get; }

        public string Title { get; set; }

        public string Description { get; set; }

        public string Reason { get; set; }

        public DateTime ChangedDate => throw new NotImplementedException();

        public FieldCollection Fields => throw new NotImplementedException();

        public bool IsDirty => throw new NotImplementedException();

        public bool IsOpen => throw new NotImplementedException();

        public void Open() => throw new NotImplementedException();

        public void Save() => throw new NotImplementedException();
    }

    public class Field
    {
        public Field(WorkItem workItem, string name, object value)
        {
            WorkItem = workItem;
            Name = name;
            Value = value;
        }

        public WorkItem WorkItem { get; }

        public string Name { get; }

        public object Value { get; set; }

        public bool IsValid => throw new NotImplementedException();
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
    }

    public class QueryDefinition : QueryItem
    {
        public QueryDefinition(string name, Guid id, string queryText) : base(name, id)
        {
            QueryText = queryText;
        }

        public string QueryText { get; }
    }

    public class QueryFolder : QueryItem, IEnumerable<QueryItem>
    {
        private readonly List<QueryItem> items;

        public QueryFolder(string name, Guid id, IEnumerable<QueryItem> items) : base(name, id)
        {
            this.items = items.ToList();
        }

        public IEnumerator<QueryItem> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class QueryHierarchy : QueryFolder
    {
        public QueryHierarchy(string name, Guid id, IEnumerable<QueryItem> items) : base(name, id, items)
        {
        }
    }

    public class ProjectCollection : IEnumerable<Project>
    {
        private readonly List<Project> items;

        public ProjectCollection(IEnumerable<Project> items)
        {
            this.items = items.ToList();
        }

        public Project this[string name] =>
            items.FirstOrDefault(p => p.Name == name) ?? throw new KeyNotFoundException(name);

        public bool Contains(string name) => items.Any(p => p.Name == name);

        public IEnumerator<Project> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class WorkItemTypeCollection : IEnumerable<WorkItemType>
    {
        private readonly List<WorkItemType> items;

        public WorkItemTypeCollection(IEnumerable<WorkItemType> items)
        {
            this.items = items.ToList();
        }

        public int Count => items.Count;

        public WorkItemType this[string name] =>
            items.FirstOrDefault(t => t.Name == name) ?? throw new KeyNotFoundException(name);

        public IEnumerator<WorkItemType> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class FieldDefinitionCollection : IEnumerable<FieldDefinition>
    {
        private readonly List<FieldDefinition> items;

        public FieldDefinitionCollection(IEnumerable<FieldDefinition> items)
        {
            this.items = items.ToList();
        }

        public IEnumerator<FieldDefinition> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class FieldCollection : IEnumerable<Field>
    {
        private readonly List<Field> items;

        public FieldCollection(IEnumerable<Field> items)
        {
            this.items = items.ToList();
        }

        public bool Contains(string name) => items.Any(f => f.Name == name);

        public IEnumerator<Field> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class WorkItemCollection : IEnumerable<WorkItem>
    {
        private readonly List<WorkItem> items;

        public WorkItemCollection(IEnumerable<WorkItem> items)
        {
            this.items = items.ToList();
        }

        public int Count => items.Count;

        public WorkItem this[int index] => items[index];

        public IEnumerator<WorkItem> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
