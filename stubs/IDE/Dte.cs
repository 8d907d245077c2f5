// Stands in for the Visual Studio IDE (written from this package's calls): the automation model
// (EnvDTE/EnvDTE80) as far as the package uses it: the DTE, its events, item operations, windows,
// documents and the Solution Explorer's hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using EnvDTE;

namespace IdeHost
{
    [ComInterfaces(typeof(DTE), typeof(EnvDTE80.DTE2))]
    internal sealed partial class Dte
    {
        private readonly Ide ide;

        public Dte(Ide ide)
        {
            this.ide = ide;
            Events = new DteEvents();
            ItemOperations = new ItemOperations(ide);
        }

        /// <summary>
        /// A fixed version string; the real DTE reports the version of the IDE that is running.
        /// </summary>
        public string Version => "17.0";

        /// <summary>The language of this IDE's own menus and windows: English (United States).</summary>
        public int LocaleID => 1033;

        public Dte Application => this;
        public Solution Solution => ide.Solution;
        public DteEvents Events { get; }
        public ItemOperations ItemOperations { get; }
        public DteWindows Windows => new DteWindows(ide.Windows());
        public DteWindow MainWindow => ide.MainDteWindow;

        /// <summary>
        /// Only these three command names do anything, and commandArgs is never read; the real DTE
        /// runs any command the IDE defines and passes the arguments on to it.
        /// </summary>
        public void ExecuteCommand(string commandName, string commandArgs)
        {
            switch (commandName)
            {
                case "View.SolutionExplorer":
                    ide.Window.ShowSolutionExplorer();
                    break;
                case "View.ViewClassDiagram":
                    ide.ViewClassDiagram();
                    break;
                case "Build.Cancel":
                    ide.CancelBuild();
                    break;
                default:
                    throw new NotImplementedException($"DTE.ExecuteCommand(\"{commandName}\")");
            }
        }
    }

    [ComInterfaces(typeof(Events), typeof(EnvDTE80.Events2))]
    internal sealed class DteEvents
    {
        private readonly DocumentEventSource documentEvents = new DocumentEventSource();

        public SolutionEventSource SolutionEvents { get; } = new SolutionEventSource();
        public ProjectItemsEventSource SolutionItemsEvents { get; } = new ProjectItemsEventSource();
        public ProjectItemsEventSource ProjectItemsEvents { get; } = new ProjectItemsEventSource();
        public BuildEventSource BuildEvents { get; } = new BuildEventSource();

        /// <summary>The events of every document; those of one document only are not written.</summary>
        public DocumentEventSource get_DocumentEvents(object document)
        {
            if (document != null)
                throw new NotImplementedException("Events.DocumentEvents of one document");
            return documentEvents;
        }

        internal DocumentEventSource DocumentEvents => documentEvents;
    }

    [ComInterfaces(typeof(SolutionEvents))]
    internal sealed class SolutionEventSource
    {
        public event _dispSolutionEvents_ProjectRemovedEventHandler ProjectRemoved;

        internal void RaiseProjectRemoved(Project project) => ProjectRemoved?.Invoke(ComObject.Wrap<EnvDTE.Project>(project));
    }

    [ComInterfaces(typeof(ProjectItemsEvents))]
    internal sealed class ProjectItemsEventSource
    {
        public event _dispProjectItemsEvents_ItemAddedEventHandler ItemAdded;
        public event _dispProjectItemsEvents_ItemRemovedEventHandler ItemRemoved;

        internal void RaiseItemAdded(ProjectItem item) => ItemAdded?.Invoke(ComObject.Wrap<EnvDTE.ProjectItem>(item));

        internal void RaiseItemRemoved(ProjectItem item) => ItemRemoved?.Invoke(ComObject.Wrap<EnvDTE.ProjectItem>(item));
    }

    [ComInterfaces(typeof(DocumentEvents))]
    internal sealed class DocumentEventSource
    {
        public event _dispDocumentEvents_DocumentSavedEventHandler DocumentSaved;

        internal void RaiseDocumentSaved(Document document) => DocumentSaved?.Invoke(ComObject.Wrap<EnvDTE.Document>(document));
    }

    [ComInterfaces(typeof(BuildEvents))]
    internal sealed class BuildEventSource
    {
        public event _dispBuildEvents_OnBuildBeginEventHandler OnBuildBegin;
        public event _dispBuildEvents_OnBuildDoneEventHandler OnBuildDone;

        /// <summary>
        /// Both events always report a build of the whole solution; the real IDE passes the scope
        /// and action of the build that actually ran, such as a project build, a rebuild or a
        /// clean.
        /// </summary>
        internal void RaiseBuildBegin() => OnBuildBegin?.Invoke(vsBuildScope.vsBuildScopeSolution, vsBuildAction.vsBuildActionBuild);

        internal void RaiseBuildDone() => OnBuildDone?.Invoke(vsBuildScope.vsBuildScopeSolution, vsBuildAction.vsBuildActionBuild);
    }

    [ComInterfaces(typeof(EnvDTE.ItemOperations))]
    internal sealed class ItemOperations
    {
        private readonly Ide ide;

        public ItemOperations(Ide ide)
        {
            this.ide = ide;
        }

        /// <summary>Opens the file in the editor registered for its extension, else as text.</summary>
        public DteWindow OpenFile(string fileName, string viewKind) => ide.OpenDocument(fileName).Window;

        /// <summary>Adds the file where the Solution Explorer's selection is.</summary>
        public ProjectItem AddExistingItem(string fileName) => ide.AddToSelection(fileName);
    }

    [ComInterfaces(typeof(EnvDTE.Windows))]
    internal sealed class DteWindows
    {
        private readonly List<DteWindow> windows;

        public DteWindows(List<DteWindow> windows)
        {
            this.windows = windows;
        }

        public int Count => windows.Count;

        /// <summary>By one-based position, or by kind (a vsWindowKind GUID) or caption.</summary>
        public DteWindow Item(object index)
        {
            if (index is string key)
                return windows.FirstOrDefault(w => string.Equals(w.Kind, key, StringComparison.OrdinalIgnoreCase) || w.Caption == key)
                    ?? throw new ArgumentException($"No window {key} is open.");
            return windows[Convert.ToInt32(index) - 1];
        }

        public IEnumerator GetEnumerator() => windows.GetEnumerator();
    }

    [ComInterfaces(typeof(EnvDTE.Window))]
    internal sealed partial class DteWindow
    {
        private readonly Control control;
        private readonly Action activate;

        public DteWindow(string kind, string caption, Control control, object content, Document document, Action activate)
        {
            Kind = kind;
            Caption = caption;
            Object = content;
            Document = document;
            this.control = control;
            this.activate = activate;
        }

        public string Kind { get; }
        public string Caption { get; }
        public object Object { get; }
        public Document Document { get; }
        public IntPtr HWnd => control.Handle;

        public void Activate() => activate();
    }

    [ComInterfaces(typeof(EnvDTE.Document))]
    internal sealed partial class Document
    {
        private readonly Ide ide;

        public Document(Ide ide, string fullName, object view, Control content, string caption)
        {
            this.ide = ide;
            FullName = fullName;
            View = view;
            Frame = new WindowFrame(ide.Window, view, content, caption, true);
            Window = new DteWindow("Document", caption, content, null, this, () => Frame.Show());
        }

        public string FullName { get; }
        public string Name => System.IO.Path.GetFileName(FullName);
        public string Path => System.IO.Path.GetDirectoryName(FullName) + System.IO.Path.DirectorySeparatorChar;

        /// <summary>The item of the solution that is this file; null for a file outside the solution.</summary>
        public ProjectItem ProjectItem => ide.Solution.IsOpen ? ide.Solution.FindItem(FullName) : null;

        public DteWindow ActiveWindow => Window;

        internal DteWindow Window { get; }
        internal WindowFrame Frame { get; }
        internal object View { get; }
    }

    /// <summary>The Solution Explorer's tree: the solution, its projects and their items.</summary>
    [ComInterfaces(typeof(UIHierarchy))]
    internal sealed partial class SolutionExplorerHierarchy
    {
        private readonly Ide ide;

        public SolutionExplorerHierarchy(Ide ide)
        {
            this.ide = ide;
        }

        public HierarchyItems UIHierarchyItems =>
            new HierarchyItems(ide, ide.Solution.IsOpen ? new object[] { ide.Solution } : new object[0]);
    }

    [ComInterfaces(typeof(UIHierarchyItems))]
    internal sealed partial class HierarchyItems
    {
        private readonly List<HierarchyItem> items;

        public HierarchyItems(Ide ide, IEnumerable<object> nodes)
        {
            items = nodes.Select(n => new HierarchyItem(ide, n)).ToList();
        }

        public int Count => items.Count;

        /// <summary>By one-based position, or by name.</summary>
        public HierarchyItem Item(object index)
        {
            if (index is string name)
                return items.FirstOrDefault(i => i.Name == name) ?? throw new ArgumentException($"No item {name}.");
            return items[Convert.ToInt32(index) - 1];
        }

        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    [ComInterfaces(typeof(UIHierarchyItem))]
    internal sealed class HierarchyItem
    {
        private readonly Ide ide;

        public HierarchyItem(Ide ide, object node)
        {
            this.ide = ide;
            Object = node;
        }

        public object Object { get; }

        public string Name => MainWindow.NodeText(Object);

        public HierarchyItems UIHierarchyItems => new HierarchyItems(ide, MainWindow.Children(Object)) { Owner = Object };

        public void Select(vsUISelectionType how)
        {
            // Only a plain select is carried out; the other selection types, which the real
            // UIHierarchyItem supports (toggle or extend, for example), throw here.
            if (how != vsUISelectionType.vsUISelectionTypeSelect)
                throw new NotImplementedException($"UIHierarchyItem.Select({how})");
            ide.Select(Object);
        }
    }
}
