/*
 * xUnit tests that drive the package's model tree against a hosted IDE session and check what the
 * IDE and the repository end up recording. Each test builds a Linked, which opens a Session, links
 * the solution's only project to one model package and unlinks it on dispose, so tests sharing the
 * "IDE" collection start from the same link. Actions go through the tree's real context menu: a
 * node is selected, the menu's opening logic runs, and a named item is clicked. Results are read
 * back as tool requests the repository recorded, as IDE selections and documents, or as tree
 * nodes.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell.Interop;
using Vsip.VSIntegrate;
using Xunit;
using Pkg = Vsip.VSIntegrate.VSIntegrate;
using T = Vsip.VSIntegrate.EATreeNode.EnumNodeType;

namespace VSIntegrate.Tests
{
    /// <summary>The sample's C# project linked to the model's namespace package "Sample".</summary>
    [Collection("IDE")]
    public class CodeTests
    {
        private sealed class Linked : IDisposable
        {
            public readonly Session Session = new Session();
            /// <summary>
            /// Single throws unless the session's solution holds exactly one project.
            /// </summary>
            private readonly VSProject project = Pkg.theSolution.m_Projects.Values.Single();

            /// <summary>A link left by an earlier run is dropped first.</summary>
            public Linked()
            {
                // A non-empty package GUID marks a link left behind, which is removed so each test
                // starts with exactly the one connection made below.
                if (project.m_EAPackageGuid.Length > 0)
                    project.DeleteConnection();
                // A false result from CreateConnection fails the test at once.
                Assert.True(project.CreateConnection("{AD09AF22-D2E1-4656-BDD3-7EBC42D831C0}"));
            }

            public IdeHost.Ide Ide => Session.Ide;

            public string File(string name) => Path.Combine(Session.Folder, "Sample", name);

            /// <summary>The tree's node of a model item (3 the package, 7 Customer, 11 Order, 14 Order's constructor, 26 Order.Total).</summary>
            public EATreeNode Node(int id, T type) => Pkg.theTreeView.m_Lookup[new EATreeNode.NodeID { ID = id, Type = type }];

            /// <summary>Right-clicks the node (the menu works out what to show) and returns the named items.</summary>
            public ToolStripMenuItem[] Menu(EATreeNode node, params string[] items)
            {
                Pkg.theTreeView.SelectedNode = node;
                ContextMenuStrip menu = EAProjectControl.theInstance.ContextMenu1;
                // OnOpening is protected, so it is called by reflection; this runs the Opening
                // handlers that set which items are available for the selected node, without
                // showing the menu.
                typeof(ToolStripDropDown).GetMethod("OnOpening", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(menu, new object[] { new CancelEventArgs() });
                // Items are searched through every submenu; a name that is not found makes First
                // throw, failing the test.
                return items.Select(name => Items(menu.Items).First(i => i.Name == name)).ToArray();
            }

            public void Click(EATreeNode node, string item) => Menu(node, item)[0].PerformClick();

            /// <summary>
            /// Code commands are matched on their cmd argument and dialogs on their Dlg argument,
            /// so one name finds either kind; &amp;&amp; binds tighter than ||, giving the two
            /// pairs.
            /// </summary>
            public EA.ToolRequest[] Requests(string command) =>
                Session.Repository.Requests.Where(r => r.Name == "CodeCommand" && r["cmd"] == command || r.Name == "Form" && r["Dlg"] == command).ToArray();

            /// <summary>
            /// Depth-first: each item comes before the items of its drop-down, at any depth.
            /// </summary>
            private static System.Collections.Generic.IEnumerable<ToolStripMenuItem> Items(ToolStripItemCollection items) =>
                items.OfType<ToolStripMenuItem>().SelectMany(i => new[] { i }.Concat(Items(i.DropDownItems)));

            public void Dispose()
            {
                project.DeleteConnection();
                Session.Dispose();
            }
        }

        [Fact]
        public void CodeEngineeringRequestsCarryTheProjectsPathsAndLanguageAndRefreshTheBranch()
        {
            using (var link = new Linked())
            {
                // The class is added to package 5 straight in the repository, so only a refresh
                // after synchronising can bring it into the tree.
                EA.Element basket = (EA.Element)link.Session.Repository.GetPackageByID(5).Elements.AddNew("Basket", "Class");
                basket.Update();
                link.Click(link.Node(3, T.ntPackageNode), "synchronizeCodeToolStripMenuItem");
                EA.ToolRequest import = link.Requests("ImportFile").Single();
                // The request lists the project's three source files joined by '*', with each
                // backslash written as '$'; a file under C:\s\Sample arrives as
                // C:$s$Sample$Customer.cs.
                Assert.Equal(new[] { "Customer.cs", "IRepository.cs", "Order.cs" }.Select(f => link.File(f).Replace('\\', '$')), import["path"].Split('*'));
                // The id is that of package 3, the node the synchronise was started from.
                Assert.Equal(new[] { "CSharp", "3" }, new[] { import["language"], import["id"] });
                Assert.Contains(link.Node(5, T.ntPackageNode).Nodes.Cast<TreeNode>(), n => n.Text == "Basket");

                link.Click(link.Node(3, T.ntPackageNode), "SyncWithProjDirectoryStripMenuItem");
                Assert.Equal(new[] { Path.Combine(link.Session.Folder, "Sample").Replace('\\', '$'), "CSharp" },
                    new[] { link.Requests("ImportDir").Single()["path"], link.Requests("ImportDir").Single()["language"] });

                link.Click(link.Node(7, T.ntClassNode), "synchronizeCodeToolStripMenuItem");
                // The condition passed to Samples.Pump is that the tree has received the
                // asynchronous reply, before the next menu is opened.
                Samples.Pump(() => Pkg.theTreeView.AsyncDataReceived);
                link.Click(link.Node(7, T.ntClassNode), "generateCodeToolStripMenuItem");
                foreach (string item in new[] { "generateCodeToolStripMenuItem", "importSourceDirectoryToolStripMenuItem",
                    "importBinaryModuleToolStripMenuItem", "importDDLfromToolStripMenuItem", "generatePackageSourceToolStripMenuItem", "generateDDLToolStripMenuItem" })
                    link.Click(link.Node(3, T.ntPackageNode), item);
                // Eight commands, from the two class items and the six package items, must each
                // have been requested exactly once.
                Samples.Pump(() => new[] { "SynchClass", "GenClass", "GEN", "IMPSRC", "IMPBIN", "IMPDDL", "GENSRC", "GENDDL" }.All(c => link.Requests(c).Length == 1));
                // Class commands carry the class id (7), package commands the package id (3), and
                // class generation carries the project folder as its path.
                Assert.Equal("7", link.Requests("SynchClass")[0]["id"]);
                Assert.Equal(Path.Combine(link.Session.Folder, "Sample").Replace('\\', '$'), link.Requests("GenClass")[0]["path"]);
                Assert.Equal("3", link.Requests("GENDDL")[0]["id"]);
            }
        }

        [Fact]
        public void ModelItemsAreShownInSourceClassViewObjectBrowserSolutionExplorerAndDiagrams()
        {
            using (var link = new Linked())
            {
                // Going to the constructor's source opens Order.cs with the caret placed on it.
                link.Click(link.Node(14, T.ntOpNode), "gotoSourceCodeToolStripMenuItem");
                var editor = (TextBox)link.Ide.DocumentFrame(link.File("Order.cs")).Content;
                Assert.Equal(7, editor.Text.Take(editor.SelectionStart).Count(c => c == '\n') + 1);

                link.Click(link.Node(7, T.ntClassNode), "locateinClassViewToolStripMenuItem1");
                Assert.Equal("Sample.Shop.Customer", link.Ide.ClassViewSelection);
                link.Click(link.Node(26, T.ntAtNode), "locateinObjectBrowserToolStripMenuItem");
                Assert.Equal("Sample.Shop.Order.Total", link.Ide.ObjectBrowserSelection);
                link.Click(link.Node(11, T.ntClassNode), "locateinSolutionExplorerToolStripMenuItem");
                Assert.Equal(link.File("Order.cs"), link.Ide.SelectedPath);
                link.Click(link.Node(7, T.ntClassNode), "openinClassDiagramToolStripMenuItem");
                // The class diagram value is only required to begin with the class's full name.
                Assert.StartsWith("Sample.Shop.Customer", link.Ide.ClassDiagram);

                // An application definition file is added to the solution so the AD diagram
                // command has a document to open.
                string diagram = Path.Combine(link.Session.Folder, "Shop.ad");
                File.WriteAllText(diagram, "<ApplicationDefinition />");
                link.Ide.AddExistingItem(diagram);
                link.Click(link.Node(7, T.ntClassNode), "openinADDiagramToolStripMenuItem");
                Assert.True(link.Ide.DocumentFrame(diagram).Shown);
            }
        }

        [Fact]
        public void ClassChosenInClassViewOrSolutionExplorerIsSelectedInTheModel()
        {
            // By id: a branch reloaded meanwhile (the link's own change) replaces the node itself.
            bool Selected(int id) => Pkg.theTreeView.SelectedNode is EATreeNode node && node.EANodeID == id && node.EANodeType == T.ntClassNode;

            using (var link = new Linked())
            {
                link.Ide.SelectInClassView("Sample.Shop.Customer");
                link.Ide.RunCommand(0x105);
                Samples.Pump(() => Selected(7));
                link.Ide.SelectInClassView("Sample.Shop.Order");
                link.Ide.RunCommand(0x106);
                Samples.Pump(() => Selected(11));
                // Selecting Customer.cs in the solution explorer must select the same class, 7, as
                // choosing Customer in Class View did.
                link.Ide.SelectItem(link.File("Customer.cs"));
                link.Ide.RunCommand(0x107);
                Samples.Pump(() => Selected(7));
            }
        }

        [Fact]
        public void SavedOrAddedFilesAreImportedIntoTheLinkedPackageOnlyWithAutoSync()
        {
            using (var link = new Linked())
            {
                MDGIntegrateOptions options = EAProjectControl.theInstance.dlgOpts;
                // With manual sync, saving Customer.cs must send nothing: the later checks find
                // only two ImportFile requests, neither for Customer.cs.
                options.SetSyncOption((int)MDGIntegrateOptions.eSyncOptions.eManual);
                link.Ide.OpenFile(link.File("Customer.cs"));
                link.Ide.SaveDocument(link.File("Customer.cs"));

                options.SetSyncOption((int)MDGIntegrateOptions.eSyncOptions.eAuto);
                // Basket.cs is written outside the Sample folder, yet its import path is expected
                // inside Sample once it is added there.
                string basket = Path.Combine(link.Session.Folder, "Basket.cs");
                File.WriteAllText(basket, "namespace Sample.Shop { public class Basket { } }");
                link.Ide.AddExistingItem(basket, "Sample");
                link.Ide.OpenFile(link.File("Order.cs"));
                link.Ide.SaveDocument(link.File("Order.cs"));
                // Waits for both imports, then for the tree to take in the reply, before
                // comparing.
                Samples.Pump(() => link.Requests("ImportFile").Length == 2);
                Samples.Pump(() => Pkg.theTreeView.AsyncDataReceived);
                // Paths are sorted, so Basket.cs comes before Order.cs whatever order the two
                // requests were made in.
                Assert.Equal(new[] { link.File("Basket.cs"), link.File("Order.cs") }.Select(f => f.Replace('\\', '$')),
                    link.Requests("ImportFile").Select(r => r["path"]).OrderBy(p => p));
                // Joining id and language checks both at once: package 3 and CSharp give 3CSharp.
                Assert.All(link.Requests("ImportFile"), r => Assert.Equal("3CSharp", r["id"] + r["language"]));
            }
        }

        [Fact]
        public void BuildRunAndDebugFromTheTreeAreOfferedAsTheBuildAndDebuggerAllow()
        {
            using (var link = new Linked())
            {
                EATreeNode order = link.Node(11, T.ntClassNode);
                string[] items = { "toolStripVSProjectBuild", "miCancelBuild", "toolStripVSSolutionDebug", "miBreakAll", "miStopDebugging" };
                // One digit per item, in the order of items, with 1 where the item is available:
                // 10100 means only build and debug are offered.
                string Shown() => string.Concat(link.Menu(order, items).Select(i => i.Available ? "1" : "0"));

                Assert.Equal("10100", Shown());
                link.Click(order, "toolStripVSProjectBuild");
                Assert.True(link.Ide.IsBuilding);
                // While building, build gives way to cancel, and debug stays offered.
                Assert.Equal("01100", Shown());
                link.Click(order, "miCancelBuild");
                Assert.False(link.Ide.IsBuilding);

                link.Click(order, "toolStripVSSolutionDebug");
                Assert.Equal(DBGMODE.DBGMODE_Run, link.Ide.DebugMode);
                // While running, only break all and stop are offered.
                Assert.Equal("00011", Shown());
                link.Click(order, "miBreakAll");
                Assert.Equal(DBGMODE.DBGMODE_Break, link.Ide.DebugMode);
                // toolStripVSSolutionRun is not in items, but Click looks it up by name on its
                // own; from break mode it puts the debugger back into run mode.
                link.Click(order, "toolStripVSSolutionRun");
                Assert.Equal(DBGMODE.DBGMODE_Run, link.Ide.DebugMode);
                link.Click(order, "miStopDebugging");
                Assert.Equal(DBGMODE.DBGMODE_Design, link.Ide.DebugMode);
            }
        }
    }
}
