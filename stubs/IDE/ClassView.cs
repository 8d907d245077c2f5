// Stands in for the Visual Studio IDE (written from this package's calls): the Class View (a tool
// window) and the Object Browser (a document), each a tree of the solution's code read from the
// code model: projects, namespaces, types, members. Asked through IVsClassView or IVsObjBrowser to
// show an item, they select it. Also the selections the DTE hands out (DTE.SelectedItems): those of
// the Class View or the Solution Explorer, whichever had something selected last.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using EnvDTE;
using Microsoft.VisualStudio.Shell.Interop;

namespace IdeHost
{
    [ComInterfaces(typeof(IVsClassView), typeof(IVsObjBrowser))]
    internal sealed class CodeBrowser
    {
        private const int Failed = unchecked((int)0x80004005);

        private readonly Ide ide;
        private readonly bool isDocument;

        public CodeBrowser(Ide ide, string caption, bool isDocument)
        {
            this.ide = ide;
            this.isDocument = isDocument;
            Page = new TabPage(caption);
            Page.Controls.Add(Tree);
            Tree.AfterSelect += (s, e) => ide.SelectionOwner = Window;
            Window = new DteWindow(isDocument ? "{269A02DC-6AF8-11D3-BDC4-00C04F688E50}" : EnvDTE.Constants.vsWindowKindClassView,
                caption, Tree, new Hierarchy(this), null, Show);
        }

        internal TreeView Tree { get; } = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
        internal TabPage Page { get; }
        internal DteWindow Window { get; }

        /// <summary>The full name of the selected item (a project by its name), null when none is.</summary>
        internal string Selection => FullName(Tree.SelectedNode);

        /// <summary>The code element of the selected item, null for a project or namespace.</summary>
        internal CodeItem SelectedCode => Tree.SelectedNode?.Tag as CodeItem;

        internal void Show()
        {
            Fill();
            ide.Window.ShowPage(Page, isDocument);
        }

        /// <summary>Shows the item of that full name; false when there is none.</summary>
        internal bool Select(string fullName)
        {
            Show();
            TreeNode node = Nodes(Tree.Nodes).FirstOrDefault(n => FullName(n) == fullName);
            if (node != null)
                Choose(node);
            return node != null;
        }

        /// <summary>Shows the item described (library, namespace, class, member).</summary>
        public int NavigateTo(VSOBJECTINFO[] info, uint reserved)
        {
            Show();
            VSOBJECTINFO at = info[0];
            IEnumerable<TreeNode> found = Tree.Nodes.Cast<TreeNode>().Where(p => string.IsNullOrEmpty(at.pszLibName)
                || at.pszLibName == p.Text || at.pszLibName == ((Project)p.Tag).UniqueName);
            if (!string.IsNullOrEmpty(at.pszNspcName))
                found = found.SelectMany(p => p.Nodes.Cast<TreeNode>()).Where(n => n.Tag is string && n.Text == at.pszNspcName);
            foreach (string name in (at.pszClassName ?? string.Empty).Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries))
                found = found.SelectMany(p => p.Nodes.Cast<TreeNode>()).Where(n => n.Tag is CodeTypeItem && n.Text == name);
            if (!string.IsNullOrEmpty(at.pszMemberName))
                found = found.SelectMany(p => p.Nodes.Cast<TreeNode>()).Where(n => Bare(n.Text) == Bare(at.pszMemberName));
            TreeNode node = found.FirstOrDefault();
            if (node == null)
                return Failed;
            Choose(node);
            return 0;
        }

        /// <summary>Selects the node, which makes this window's selection the one the DTE hands out.</summary>
        private void Choose(TreeNode node)
        {
            Tree.SelectedNode = node;
            ide.SelectionOwner = Window;
        }

        /// <summary>Reads the tree anew from the code, keeping the selection.</summary>
        private void Fill()
        {
            string selected = Selection;
            Tree.BeginUpdate();
            Tree.Nodes.Clear();
            foreach (Project project in ide.Solution.AllProjects.Where(p => !p.IsFolder && p.CodeModel != null))
            {
                var node = new TreeNode(project.Name) { Tag = project };
                foreach (FileCodeModel file in CodeModel.Read(project))
                    Add(node, node.Nodes, file.Elements);
                Tree.Nodes.Add(node);
            }
            Tree.EndUpdate();
            Tree.SelectedNode = Nodes(Tree.Nodes).FirstOrDefault(n => FullName(n) == selected);
        }

        /// <summary>Namespaces go under the project by full name; the parts of a type make one item.</summary>
        private static void Add(TreeNode project, TreeNodeCollection nodes, IEnumerable<CodeItem> items)
        {
            foreach (CodeItem item in items)
            {
                if (item is CodeNamespaceItem space)
                {
                    Add(project, Child(project.Nodes, space.FullName, () => space.FullName).Nodes, space.Items);
                    continue;
                }
                if (item is CodeTypeItem)
                    Add(project, Child(nodes, item.Name, () => item).Nodes, item.Items);
                else
                    nodes.Add(new TreeNode(Text(item)) { Tag = item });
            }
        }

        private static TreeNode Child(TreeNodeCollection nodes, string text, Func<object> tag)
        {
            TreeNode node = nodes.Cast<TreeNode>().FirstOrDefault(n => n.Text == text);
            if (node == null)
                nodes.Add(node = new TreeNode(text) { Tag = tag() });
            return node;
        }

        private static string Text(CodeItem item) => item is CodeFunctionItem function
            ? function.Name + "(" + string.Join(", ", function.Items.Cast<CodeParameterItem>().Select(p => p.Type.AsString)) + ")"
            : item.Name;

        private static string Bare(string name) => name.Split('(')[0].Trim();

        private static string FullName(TreeNode node) =>
            node == null ? null : node.Tag is CodeItem code ? code.FullName : node.Tag is string space ? space : node.Text;

        private static IEnumerable<TreeNode> Nodes(TreeNodeCollection nodes) =>
            nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(Nodes(n.Nodes)));

        /// <summary>The window's tree as the automation model sees it: its selected items.</summary>
        [ComInterfaces(typeof(UIHierarchy))]
        private sealed class Hierarchy
        {
            private readonly CodeBrowser browser;

            public Hierarchy(CodeBrowser browser)
            {
                this.browser = browser;
            }

            public object SelectedItems => browser.Tree.SelectedNode == null ? new object[0]
                : new object[] { ComObject.Wrap(new Item(browser.Tree.SelectedNode.Text)) };
        }

        [ComInterfaces(typeof(UIHierarchyItem))]
        private sealed class Item
        {
            public Item(string name)
            {
                Name = name;
            }

            public string Name { get; }
        }
    }

    [ComInterfaces(typeof(EnvDTE.SelectedItems))]
    internal sealed class SelectedItems
    {
        private readonly List<SelectedItem> items;

        public SelectedItems(List<SelectedItem> items)
        {
            this.items = items;
        }

        public int Count => items.Count;

        public SelectedItem Item(object index) => items[Convert.ToInt32(index) - 1];

        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    /// <summary>A file, project or solution selected; a code item selected in Class View stands for its file.</summary>
    [ComInterfaces(typeof(EnvDTE.SelectedItem))]
    internal sealed class SelectedItem
    {
        public SelectedItem(ProjectItem item)
        {
            ProjectItem = item;
        }

        /// <summary>Null when a project or the solution is selected.</summary>
        public ProjectItem ProjectItem { get; }
    }
}
