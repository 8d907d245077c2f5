// Stands in for the Visual Studio IDE (written from this package's calls): the main window. Its
// menus call Ide; tool windows show as tabs on the left beside the Solution Explorer, documents and
// document-style tool windows as tabs on the right.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell.Interop;

namespace IdeHost
{
    public sealed class MainWindow : Form
    {
        private const string Title = "IDE";

        private readonly Ide ide;
        private readonly TabControl toolWell = new TabControl { Dock = DockStyle.Fill };
        private readonly TabControl documentWell = new TabControl { Dock = DockStyle.Fill };
        private readonly TabPage explorerPage = new TabPage("Solution Explorer");
        private readonly TabPage outputPage = new TabPage("Output");
        private readonly TextBox output = new TextBox
        {
            Dock = DockStyle.Fill,
            Multiline = true,
            ReadOnly = true,
            ScrollBars = ScrollBars.Both,
            WordWrap = false,
        };

        private bool showingSolution;

        internal MainWindow(Ide ide, IReadOnlyList<CommandTable.Button> commands)
        {
            this.ide = ide;
            Text = Title;
            Size = new System.Drawing.Size(1200, 800);

            SolutionTree = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
            SolutionTree.AfterSelect += (s, e) =>
            {
                if (!showingSolution)
                    ide.SelectionChanged(e.Node.Tag);
            };
            SolutionTree.NodeMouseClick += (s, e) => SolutionTree.SelectedNode = e.Node;
            SolutionTree.ContextMenuStrip = new ContextMenuStrip();
            // The tree's shortcut menu holds only Remove, which acts on a project or an item and
            // does nothing on the solution node; Visual Studio's menu there has many more
            // commands.
            SolutionTree.ContextMenuStrip.Items.Add(Item("&Remove", RemoveSelected));
            explorerPage.Controls.Add(SolutionTree);
            outputPage.Controls.Add(output);
            toolWell.TabPages.Add(explorerPage);

            var split = new SplitContainer { Dock = DockStyle.Fill, FixedPanel = FixedPanel.Panel1 };
            split.Panel1.Controls.Add(toolWell);
            split.Panel2.Controls.Add(documentWell);
            Load += (s, e) => split.SplitterDistance = 360;

            var menu = new MenuStrip();
            menu.Items.Add(DropDown("&File",
                Item("&Open Solution...", () => Ask("Solutions (*.sln)|*.sln", path => ide.OpenSolution(path))),
                Item("Open &File...", () => Ask("All files (*.*)|*.*", path => ide.OpenFile(path))),
                Item("&Save", ide.SaveActiveDocument),
                Item("&Close", ide.CloseActiveDocument),
                Item("Close Solu&tion", () => ide.CloseSolution()),
                new ToolStripSeparator(),
                Item("E&xit", Close)));
            menu.Items.Add(DropDown("&View", Item("Solution &Explorer", ShowSolutionExplorer)));
            menu.Items.Add(DropDown("&Project", Item("Add E&xisting Item...", () => Ask("All files (*.*)|*.*", path => ide.AddToSelection(path)))));
            menu.Items.Add(DropDown("&Build", Item("&Build Solution", ide.BeginBuild)));
            ToolStripMenuItem start = Item("&Start Debugging", () => ide.SetDebugMode(DBGMODE.DBGMODE_Run));
            ToolStripMenuItem breakAll = Item("Brea&k All", () => ide.SetDebugMode(DBGMODE.DBGMODE_Break));
            ToolStripMenuItem stop = Item("Stop D&ebugging", () => ide.SetDebugMode(DBGMODE.DBGMODE_Design));
            ToolStripMenuItem debug = DropDown("&Debug", start, breakAll, stop);
            debug.DropDownOpening += (s, e) =>
            {
                start.Text = ide.DebugMode == DBGMODE.DBGMODE_Break ? "&Continue" : "&Start Debugging";
                start.Enabled = ide.DebugMode != DBGMODE.DBGMODE_Run;
                breakAll.Enabled = ide.DebugMode == DBGMODE.DBGMODE_Run;
                stop.Enabled = ide.DebugMode != DBGMODE.DBGMODE_Design;
            };
            menu.Items.Add(debug);
            menu.Items.Add(ToolsMenu(commands));
            menu.Items.Add(DropDown("&Help", Item("&About...", () => MessageBox.Show(this, ide.AboutText(), "About"))));
            MainMenuStrip = menu;
            Controls.Add(split);
            Controls.Add(menu);

            FormClosing += (s, e) => e.Cancel = !ide.CloseSolution();
            FormClosed += (s, e) => ide.Shutdown();
        }

        internal TreeView SolutionTree { get; }

        /// <summary>The tab shown last.</summary>
        internal TabPage ActivePage { get; private set; }

        internal Control OutputControl => output;

        internal static string NodeText(object node)
        {
            switch (node)
            {
                case Solution solution:
                    return Path.GetFileNameWithoutExtension(solution.FullName);
                case Project project:
                    return project.Name;
                case ProjectItem item:
                    return item.Name;
                default:
                    return string.Empty;
            }
        }

        internal static IEnumerable<object> Children(object node)
        {
            switch (node)
            {
                case Solution solution:
                    // Every project is a direct child of the solution here, because the
                    // NestedProjects section of the .sln is never read; Visual Studio shows a
                    // project that was put in a solution folder under that folder.
                    return solution.AllProjects;
                case Project project:
                    return project.ProjectItems.All().Where(i => i.Parent == project.ProjectItems);
                case ProjectItem item:
                    return item.ProjectItems.All().Where(i => i.Parent == item.ProjectItems);
                default:
                    return Enumerable.Empty<object>();
            }
        }

        internal void ShowSolutionExplorer() => ShowPage(explorerPage, false);

        /// <summary>Redraws the Solution Explorer from the solution, keeping the selection.</summary>
        internal void ShowSolution()
        {
            showingSolution = true;
            SolutionTree.BeginUpdate();
            SolutionTree.Nodes.Clear();
            if (ide.Solution.IsOpen)
                SolutionTree.Nodes.Add(Node(ide.Solution));
            SolutionTree.ExpandAll();
            SolutionTree.EndUpdate();
            Text = ide.Solution.IsOpen ? NodeText(ide.Solution) + " - " + Title : Title;
            showingSolution = false;
            SelectNode(ide.Selection);
        }

        internal void SelectNode(object node)
        {
            showingSolution = true;
            SolutionTree.SelectedNode = Find(SolutionTree.Nodes, node);
            showingSolution = false;
        }

        internal void ShowPage(TabPage page, bool document)
        {
            TabControl well = document ? documentWell : toolWell;
            if (!well.TabPages.Contains(page))
                well.TabPages.Add(page);
            well.SelectedTab = page;
            ActivePage = page;
        }

        internal void HidePage(TabPage page) => (page.Parent as TabControl)?.TabPages.Remove(page);

        internal bool IsActiveDocument(TabPage page) => documentWell.SelectedTab == page;

        internal void ShowOutputWindow() => ShowPage(outputPage, false);

        internal void ShowOutput(string text)
        {
            output.Text = text;
            ShowPage(outputPage, false);
        }

        private static TreeNode Node(object content)
        {
            var node = new TreeNode(NodeText(content)) { Tag = content };
            foreach (object child in Children(content))
                node.Nodes.Add(Node(child));
            return node;
        }

        private static TreeNode Find(TreeNodeCollection nodes, object content)
        {
            foreach (TreeNode node in nodes)
            {
                if (node.Tag == content)
                    return node;
                TreeNode found = Find(node.Nodes, content);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>The package's commands, their state asked of the package each time the menu opens.</summary>
        private ToolStripMenuItem ToolsMenu(IReadOnlyList<CommandTable.Button> commands)
        {
            ToolStripMenuItem tools = DropDown("&Tools");
            var items = new List<KeyValuePair<int, ToolStripMenuItem>>();
            string group = null;
            foreach (CommandTable.Button command in commands)
            {
                if (group != null && command.Group != group)
                    tools.DropDownItems.Add(new ToolStripSeparator());
                group = command.Group;
                int id = command.Id;
                ToolStripMenuItem item = Item(command.Text, () => ide.RunCommand(id));
                items.Add(new KeyValuePair<int, ToolStripMenuItem>(id, item));
                tools.DropDownItems.Add(item);
            }
            tools.DropDownOpening += (s, e) => Run(() =>
            {
                foreach (KeyValuePair<int, ToolStripMenuItem> item in items)
                {
                    CommandStatus status = ide.QueryCommand(item.Key);
                    item.Value.Text = status.Text;
                    item.Value.Visible = status.Visible;
                    item.Value.Enabled = status.Enabled;
                }
            });
            return tools;
        }

        private void RemoveSelected()
        {
            switch (ide.Selection)
            {
                case Project project:
                    ide.RemoveProject(project.Name);
                    break;
                case ProjectItem item:
                    ide.RemoveItem(item);
                    break;
            }
        }

        private void Ask(string filter, Action<string> open)
        {
            using (var dialog = new OpenFileDialog { Filter = filter })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    open(dialog.FileName);
            }
        }

        private static ToolStripMenuItem DropDown(string text, params ToolStripItem[] items)
        {
            var menu = new ToolStripMenuItem(text);
            menu.DropDownItems.AddRange(items);
            return menu;
        }

        private ToolStripMenuItem Item(string text, Action action) =>
            new ToolStripMenuItem(text, null, (s, e) => Run(action));

        /// <summary>An IDE reports a failed menu action to the user and carries on.</summary>
        private void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                MessageBox.Show(this, e.Message, Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
