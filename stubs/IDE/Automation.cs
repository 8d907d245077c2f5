// Stands in for the Visual Studio IDE (written from this package's calls): the members of the
// automation model that reach code and selections: a C# project's code model and its files' code,
// documents opened from a project item and found by path, the active window, the Class View,
// Object Browser and Output windows, the selections (and the calls tests make to set and read
// them), build cancelling and the class diagram command.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EnvDTE;

namespace IdeHost
{
    public sealed partial class Ide
    {
        private CodeBrowser classView;
        private CodeBrowser objectBrowser;
        private DteWindow outputWindow;
        private TabPage classDiagram;
        private object selection;

        /// <summary>The full name of the item selected in Class View (a project by its name), or null.</summary>
        public string ClassViewSelection => ClassView.Selection;

        /// <summary>The full name of the item selected in the Object Browser, or null.</summary>
        public string ObjectBrowserSelection => ObjectBrowser.Selection;

        /// <summary>What the open class diagram shows (the class and its members, a line each), or null.</summary>
        public string ClassDiagram => classDiagram?.Parent == null ? null : classDiagram.Controls[0].Text;

        /// <summary>The path of the Solution Explorer's selection (a file, project or the solution).</summary>
        public string SelectedPath
        {
            get
            {
                switch (Selection)
                {
                    case ProjectItem item:
                        return item.get_FileNames(1);
                    case Project project:
                        return project.FullName;
                    default:
                        return Solution.FullName;
                }
            }
        }

        /// <summary>Selects a file of the solution in the Solution Explorer and makes that window active.</summary>
        public void SelectItem(string path)
        {
            Select(Solution.FindItem(path) ?? throw new ArgumentException($"{path} is not in the solution."));
            Window.ShowSolutionExplorer();
        }

        /// <summary>Selects the item of that full name (e.g. "A.B.Class") in Class View and makes it the active window.</summary>
        public void SelectInClassView(string fullName)
        {
            if (!ClassView.Select(fullName))
                throw new ArgumentException($"Class View has no item {fullName}.");
        }

        internal CodeBrowser ClassView => classView ?? (classView = new CodeBrowser(this, "Class View", false));

        internal CodeBrowser ObjectBrowser => objectBrowser ?? (objectBrowser = new CodeBrowser(this, "Object Browser", true));

        internal DteWindow OutputWindow => outputWindow
            ?? (outputWindow = new DteWindow(EnvDTE.Constants.vsWindowKindOutput, "Output", Window.OutputControl, null, null, Window.ShowOutputWindow));

        /// <summary>The window whose selection the DTE hands out: the last one in which something was selected.</summary>
        internal DteWindow SelectionOwner { get; set; }

        /// <summary>The window whose tab was shown last; the main window when that is none of the IDE's windows.</summary>
        internal DteWindow ActiveWindow => Windows().FirstOrDefault(w => w.IsOn(Window.ActivePage)) ?? MainDteWindow;

        internal Document FindDocument(string path) =>
            documents.FirstOrDefault(d => string.Equals(d.FullName, Path.GetFullPath(path), StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Those of the Class View when something was selected there last (a code item stands for its
        /// file), else the Solution Explorer's: windows that select nothing leave the selection as it is.
        /// </summary>
        internal SelectedItems SelectedItems()
        {
            var items = new List<SelectedItem>();
            if (SelectionOwner == ClassView.Window)
            {
                CodeItem code = ClassView.SelectedCode;
                if (code != null)
                    items.Add(new SelectedItem(code.ProjectItem));
            }
            else if (Selection != null)
                items.Add(new SelectedItem(Selection as ProjectItem));
            return new SelectedItems(items);
        }

        /// <summary>Build.Cancel: stops the running build, which ends as failed.</summary>
        internal void CancelBuild()
        {
            if (build == null)
                throw new InvalidOperationException("Command \"Build.Cancel\" is not available.");
            build.Kill();
            EndBuild();
        }

        /// <summary>View Class Diagram: a diagram of the class selected in Class View, as a document.</summary>
        internal void ViewClassDiagram()
        {
            if (!(ClassView.SelectedCode is CodeTypeItem type))
                throw new InvalidOperationException("Select a class in Class View first.");
            classDiagram = classDiagram ?? new TabPage("ClassDiagram1.cd");
            classDiagram.Controls.Clear();
            classDiagram.Controls.Add(new TextBox
            {
                Dock = DockStyle.Fill,
                Multiline = true,
                ReadOnly = true,
                Text = string.Join(Environment.NewLine, new[] { type.FullName }.Concat(type.Items.Select(m => "  " + m.Name))),
            });
            Window.ShowPage(classDiagram, true);
        }
    }

    internal sealed partial class Dte
    {
        public DteWindow ActiveWindow => ide.ActiveWindow;
        public SelectedItems SelectedItems => ide.SelectedItems();
        public Commands Commands => new Commands(this);
        public DteDebugger Debugger => new DteDebugger(ide);

        public bool get_IsOpenFile(string viewKind, string fileName) => ide.FindDocument(fileName) != null;

        public DteWindow OpenFile(string viewKind, string fileName) => ide.OpenDocument(fileName).Window;
    }

    internal sealed partial class DteWindow
    {
        public vsWindowType Type =>
            Kind == EnvDTE.Constants.vsWindowKindSolutionExplorer ? vsWindowType.vsWindowTypeSolutionExplorer
            : Kind == EnvDTE.Constants.vsWindowKindOutput ? vsWindowType.vsWindowTypeOutput
            : Kind == EnvDTE.Constants.vsWindowKindMainWindow ? vsWindowType.vsWindowTypeMainWindow
            : Document != null ? vsWindowType.vsWindowTypeDocument : vsWindowType.vsWindowTypeToolWindow;

        /// <summary>Setting it shows the window.</summary>
        public bool Visible
        {
            set
            {
                if (value)
                    activate();
            }
        }

        public void SetFocus()
        {
            activate();
            control.Focus();
        }

        internal bool IsOn(TabPage page) => page != null && page.Contains(control);
    }

    internal sealed partial class Document
    {
        /// <summary>The document's text ("TextDocument") when it is open as text, else null.</summary>
        public TextDocument Object(string modelKind) =>
            modelKind == "TextDocument" && View is TextBox text ? new TextDocument(text) : null;
    }

    internal sealed partial class SolutionExplorerHierarchy
    {
        /// <summary>Opens the selected file, as a double click does.</summary>
        public void DoDefaultAction()
        {
            if (ide.Selection is ProjectItem item && item.Kind == EnvDTE.Constants.vsProjectItemKindPhysicalFile)
                ide.OpenDocument(item.get_FileNames(1));
        }
    }

    internal sealed partial class HierarchyItems
    {
        /// <summary>The solution, project or item whose children these are.</summary>
        internal object Owner { get; set; }

        public bool Expanded
        {
            get => Node()?.IsExpanded ?? false;
            set
            {
                if (value)
                    Node()?.Expand();
                else
                    Node()?.Collapse();
            }
        }

        private TreeNode Node()
        {
            Ide ide = Owner is Solution solution ? solution.Ide : Owner is Project project ? project.Solution.Ide
                : (Owner as ProjectItem)?.ContainingProject.Solution.Ide;
            if (ide == null)
                return null;
            var nodes = new Stack<TreeNode>(ide.Window.SolutionTree.Nodes.Cast<TreeNode>());
            while (nodes.Count > 0)
            {
                TreeNode node = nodes.Pop();
                if (node.Tag == Owner)
                    return node;
                foreach (TreeNode child in node.Nodes)
                    nodes.Push(child);
            }
            return null;
        }
    }

    internal sealed partial class Solution
    {
        public SolutionBuild SolutionBuild => new SolutionBuild(ide);
    }

    internal sealed partial class Project
    {
        /// <summary>The code of a C# project; null for other kinds.</summary>
        public CodeModel CodeModel => Kind == CSharpKind ? new CodeModel(this) : null;

        public string FileName => FullName;

        public ConfigurationManager ConfigurationManager => IsFolder ? null : new ConfigurationManager();
    }

    internal sealed partial class ProjectItem
    {
        /// <summary>The code of a C# file of a C# project; null for other items.</summary>
        public FileCodeModel FileCodeModel =>
            ContainingProject.CodeModel == null ? null : CodeModel.Read(ContainingProject).FirstOrDefault(f => f.Item == this);

        /// <summary>Items here are files and folders, never nested projects.</summary>
        public Project SubProject => null;

        /// <summary>The item's open document, null while it is not open.</summary>
        public Document Document => ContainingProject.Solution.Ide.FindDocument(path);

        public bool get_IsOpen(string viewKind) => Document != null;

        public DteWindow Open(string viewKind) => ContainingProject.Solution.Ide.OpenDocument(path).Window;
    }
}
