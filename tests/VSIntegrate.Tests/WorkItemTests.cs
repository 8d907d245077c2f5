/*
 * Tests the work item features against a copy of the sample team server, kept as XML files in a
 * folder that TEAM_SERVER_FOLDER points to. Each test starts through Start, which waits until the
 * static team link holds the session's repository and, unless told not to, connects it to project
 * Sample on SampleServer. The test then works the tree's context menu (Menu) and the work item
 * view's toolbar (Tool), answering the dialogs in order through Dialogs handlers. Results are read
 * back from tagged values on elements (Tags), from the model file, and from the server file itself
 * (Stored), so every check sees what was actually stored.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.TeamFoundation.WorkItemTracking.Controls;
using Microsoft.Win32;
using Vsip.VSIntegrate;
using Xunit;
using Pkg = Vsip.VSIntegrate.VSIntegrate;
using Resources = VSIntegrateTS.Properties.Resources;

namespace VSIntegrate.Tests
{
    /// <summary>
    /// The work item jobs on a copy of the sample team server. The team link (static) and the
    /// default project (registry) are put back after each test.
    /// </summary>
    [Collection("IDE")]
    public sealed class WorkItemTests : IDisposable
    {
        private const string Settings = @"SOFTWARE\Soltavex Systems\MDG Integrate";
        /// <summary>
        /// Field initialisers run for each test instance, so each test works on a fresh copy of the
        /// team server folder.
        /// </summary>
        private readonly string server = Path.Combine(Samples.Copy("TeamServer"), "Sample.xml");
        /// <summary>
        /// Null when the key or the value is missing; Dispose then deletes DefaultTS instead of
        /// writing it back.
        /// </summary>
        private readonly object defaultProject = Registry.CurrentUser.OpenSubKey(Settings)?.GetValue("DefaultTS");

        public WorkItemTests() => Environment.SetEnvironmentVariable("TEAM_SERVER_FOLDER", Path.GetDirectoryName(server));

        public void Dispose()
        {
            // Disconnected first, so that the static link holds no connection for the next test.
            TeamLink.theTeamLink.Disconnect();
            Environment.SetEnvironmentVariable("TEAM_SERVER_FOLDER", null);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Settings))
                if (defaultProject == null) key.DeleteValue("DefaultTS", false); else key.SetValue("DefaultTS", defaultProject);
        }

        [Fact]
        public void ServerAndProjectAreChosenConnectedAndDisconnectedFromTheWorkItemWindow()
        {
            using (Session session = Start(connect: false))
            using (var dialogs = new Dialogs(Answer("SampleServer"), Answer("Sample"), Answer("NoSuchServer"), Dialogs.Answer(DialogResult.OK), Answer("SampleServer")))
            {
                Tool("Connect").PerformClick();
                Assert.True(Tool("Disconnect").Enabled);
                // Connecting writes a TeamServer entry with the server's name and URL into the
                // model file.
                Assert.Contains("<TeamServer name=\"SampleServer\" url=\"http://sampleserver:8080/tfs\"", File.ReadAllText(session.ModelPath));

                Tool("Properties").PerformClick();
                Assert.True(TeamLink.theTeamLink.IsProjectConnected());
                // The project chosen under Properties is stored as the default project in the
                // registry.
                Assert.Equal("Sample", Registry.CurrentUser.OpenSubKey(Settings).GetValue("DefaultTS"));

                Tool("Disconnect").PerformClick();
                Assert.True(Tool("Connect").Enabled);
                // Disconnecting removes the TeamServer entry from the model file.
                Assert.DoesNotContain("<TeamServer", File.ReadAllText(session.ModelPath));

                Tool("Connect").PerformClick();
                // The last message names the server that could not be reached.
                Assert.Contains(string.Format(Resources.MAKE_CONNECTION_FIRST, "NoSuchServer"), dialogs.Texts.Last());
                Assert.False(TeamLink.theTeamLink.IsServerConnected());

                // Asked again after the wrong name, the right one is kept in the model.
                Tool("Connect").PerformClick();
                Assert.Contains("<TeamServer name=\"SampleServer\" url=\"http://sampleserver:8080/tfs\"", File.ReadAllText(session.ModelPath));

                // Switched to a server that can't be had (its second prompt cancelled), the old one is not kept under the new name.
                using (new Dialogs(Dialogs.Answer(DialogResult.Cancel)))
                    Assert.False(TeamLink.theTeamLink.SetServerProjectName("NoSuchServer", "Sample", false));
                Assert.False(TeamLink.theTeamLink.IsServerConnected());
            }
        }

        [Fact]
        public void WorkItemsOfAnElementAreShownCreatedOpenedEditedAndSaved()
        {
            // Answers the prompt when leaving the edited item, and (only when this fails) closing.
            using (var dialogs = new Dialogs(Dialogs.Answer(DialogResult.Yes), Dialogs.Answer(DialogResult.No)))
            using (Session session = Start())
            {
                // Element 7 is tagged with work item 1, so its view lists that item.
                EA.Element customer = Link(session, 7, "1");
                ShowWorkItems(session, "Customer");
                var grid = Samples.Descendants(View).OfType<WorkItemResultGrid>().Single();
                var form = Samples.Descendants(View).OfType<WorkItemFormControl>().Single();
                Assert.Equal("Customer can log in", form.Item.Title);

                // The first toolbar item is the split button that creates new work items by type.
                var create = (ToolStripSplitButton)View.Controls.OfType<ToolStrip>().Single().Items[0];
                create.ShowDropDown();
                create.DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == "Task").PerformClick();
                // A new, unsaved item has id 0.
                Assert.Equal(0, form.Item.Id);
                Samples.Descendants(form).OfType<TextBox>().Single(t => t.Name == "Title").Text = "Check the order total";
                Tool("Save").PerformClick();
                // Saving gives the new item id 5 on the server and adds it after 1 in the
                // element's work item tags.
                Assert.Equal(new[] { "1", "5" }, Tags(customer, "TeamSystemWorkOrder"));
                Assert.Equal("Task", Stored(5, "System.WorkItemType"));

                bool selectionChanged = false;
                grid.SelectionChanged += (s, e) => selectionChanged = true;
                // Row 1 is the new item, and moving the current cell both loads it into the form
                // and raises SelectionChanged.
                grid.CurrentCell = grid.Rows[1].Cells[0];
                Assert.Equal(5, form.Item.Id);
                Assert.True(selectionChanged);
                grid.CurrentCell = grid.Rows[0].Cells[0];
                Samples.Descendants(form).OfType<TextBox>().Single(t => t.Name == "Title").Text = "Customer signs in";
                // Selecting Order with the title edited raises the save prompt, answered Yes, so
                // item 1 is saved before the view moves on.
                EA.Element order = Link(session, 11, "2");
                Pkg.theTreeView.SelectedNode = session.Node("Order");
                Assert.Contains(View.m_rm.GetString("SAVE_WORK_ITEMS"), dialogs.Texts.Single());
                Assert.Equal("Customer signs in", Stored(1, "System.Title"));
                // Both sides go through DateTime.ToString with the current culture, so the tag
                // must match the server's ChangedDate to the second.
                Assert.Equal(DateTime.Parse(Stored(1, "System.ChangedDate")).ToString(), Tags(customer, "TeamSystemChanged")[0]);

                // A save that fails validation (no title) records no changed date.
                Samples.Descendants(form).OfType<TextBox>().Single(t => t.Name == "Title").Text = "";
                // With an empty title the save does not go through, so Order, the element now
                // shown, gets no TeamSystemChanged tag.
                Tool("Save").PerformClick();
                Assert.Empty(Tags(order, "TeamSystemChanged"));

                // A simple assembly name no one can give fails as not found, past the package's resolve handlers.
                Assert.Throws<FileNotFoundException>(() => System.Reflection.Assembly.Load("NoSuchAssembly"));
            }
        }

        [Fact]
        public void ClosingTheSolutionWithDirtyWorkItemsAsksAndCancelKeepsItOpen()
        {
            using (Session session = Start())
            {
                Link(session, 7, "1");
                ShowWorkItems(session, "Customer");
                var form = Samples.Descendants(View).OfType<WorkItemFormControl>().Single();
                Samples.Descendants(form).OfType<TextBox>().Single(t => t.Name == "Title").Text = "Customer signs in";
                // Cancel answers the first close, and Yes the second.
                using (var dialogs = new Dialogs(Dialogs.Answer(DialogResult.Cancel), Dialogs.Answer(DialogResult.Yes)))
                {
                    // Cancel stops the close, and CloseSolution returns false.
                    Assert.False(session.Ide.CloseSolution());
                    Assert.Contains("Save Changes to Work Item(s)?", dialogs.Texts.Single());
                    // The second close saves the edited title and then closes.
                    Assert.True(session.Ide.CloseSolution());
                    Assert.Equal("Customer signs in", Stored(1, "System.Title"));
                }
            }
        }

        [Fact]
        public void WorkItemsAreLinkedByIdAndUnlinked()
        {
            using (Session session = Start())
            {
                Link(session, 7, "99"); // a work item gone from the server: no row to tick
                // Shown first on a diagram, which has no work items to link; on Customer linking is offered again.
                session.Ide.Window.Show();
                // Diagram node 6 is selected first; with a diagram, linking is turned off.
                Pkg.theTreeView.SelectedNode = ModelToolTests.Node(EATreeNode.EnumNodeType.ntDiagramNode, 6);
                Menu("Work Items").PerformClick();
                Assert.False(Tool("Link Work Items").Enabled);
                ShowWorkItems(session, "Customer");
                Assert.True(Tool("Link Work Items").Enabled);
                // Ids are typed separated by semicolons.
                using (new Dialogs(Answer("2;99;4")))
                    Tool("Link Work Items").PerformClick();
                // The existing 99 stays first, and 2 and 4 are added after it in the order they
                // were typed.
                Assert.Equal(new[] { "99", "2", "4" }, Tags(session.Repository.GetElementByID(7), "TeamSystemWorkOrder"));

                using (new Dialogs(form =>
                {
                    var list = Samples.Descendants(form).OfType<CheckedListBox>().Single();
                    // The item with this title is 2, which the import test shows among the work
                    // items.
                    list.SetItemChecked(list.Items.IndexOf("Pages load within two seconds"), true);
                    Samples.Descendants(form).OfType<Button>().Single(b => b.Text == "OK").PerformClick();
                }))
                    Tool("Unlink Work Items").PerformClick();
                // Unlinking removes only tag 2.
                Assert.Equal(new[] { "99", "4" }, Tags(session.Repository.GetElementByID(7), "TeamSystemWorkOrder"));
                // One grid row is left, for item 4; 99 has no item on the server and so never had
                // a row.
                Assert.Single(Samples.Descendants(View).OfType<WorkItemResultGrid>().Single().Rows.Cast<DataGridViewRow>());
            }
        }

        [Fact]
        public void ElementAndPackageAreExportedToNewWorkItems()
        {
            using (Session session = Start())
            {
                Pkg.theTreeView.SelectedNode = session.Node("Order");
                Menu("Export Element to Team Server").PerformClick();
                // Exporting Order creates work item 5, and Order is tagged with it.
                Assert.Equal(new[] { "5" }, Tags(session.Repository.GetElementByID(11), "TeamSystemWorkOrder"));
                // The new item takes the element's name as its title and the element's notes as
                // its description.
                Assert.Equal(new[] { "Order", "An order placed by a customer." }, new[] { Stored(5, "System.Title"), Stored(5, "System.Description") });

                // The package's elements, but Order, already linked.
                Pkg.theTreeView.SelectedNode = session.Node("Shop");
                Menu("Export Element to Team Server").PerformClick();
                // Order keeps item 5, and elements 7 and 15 get new items 6 and 7, one item for
                // each element.
                Assert.Equal(new[] { "6", "5", "7" }, new[] { 7, 11, 15 }.Select(e => Tags(session.Repository.GetElementByID(e), "TeamSystemWorkOrder").Single()));
            }
        }

        [Fact]
        public void QueryIsImportedIntoAPackageManagedAndSynchronizedFromTheServer()
        {
            using (Session session = Start())
            {
                // The package's own element carries the tags of the package.
                EA.Element package = session.Repository.GetPackageByID(29).Element;
                Pkg.theTreeView.SelectedNode = session.Node("Requirements");
                using (new Dialogs(Queries("All Requirements")))
                    Menu("Import Work Items...").PerformClick();
                // Imported elements in ElementID order, each with its type, name, status, priority
                // and the id of its work item.
                Assert.Equal(new[] { "Requirement Customer can log in Active High 1", "Requirement Pages load within two seconds Proposed Medium 2" },
                    Imported(session).Select(e => $"{e.MetaType} {e.Name} {e.Status} {e.Priority} {Tags(e, "TeamSystemWorkOrder").Single()}"));
                // Ticking the box in Queries stores the chosen query's identifier on the package.
                Assert.Equal(new[] { "c6612841-b3cf-4cbe-a57b-a481cfa49c7f" }, Tags(package, "TeamSystemStoredQuery"));

                XDocument items = XDocument.Load(server);
                // Changes the title of the first work item in the server file, so that
                // synchronizing must pick up the new text.
                items.Root.Element("WorkItem").Elements().Single(f => (string)f.Attribute("refname") == "System.Title").Value = "Customer can sign in";
                items.Save(server);
                // Requirements is still selected, so synchronizing renames its imported elements
                // from the server.
                Menu("Synchronize Work Items").PerformClick();
                Assert.Equal(new[] { "Customer can sign in", "Pages load within two seconds" }, Imported(session).Select(e => e.Name));

                using (new Dialogs(Queries("Active Bugs")))
                    Menu("Manage Queries...").PerformClick();
                // Manage Queries replaces the stored query with the one chosen; it does not add a
                // second.
                Assert.Equal(new[] { "5ea5ec46-116a-46eb-a8a2-c36e136a8611" }, Tags(package, "TeamSystemStoredQuery"));

                EA.Element customer = Link(session, 7, "4");
                Pkg.theTreeView.SelectedNode = session.Node("Customer");
                using (var dialogs = new Dialogs(Dialogs.Answer(DialogResult.OK)))
                {
                    // Synchronizing a single element shows a success message, answered OK.
                    Menu("Synchronize Work Items").PerformClick();
                    Assert.Contains(Resources.ELE_UPDATED_SUCCESS, dialogs.Texts.Single());
                }
                // The element takes work item 4's title as its name and the item's priority as its
                // difficulty.
                Assert.Equal(new[] { "Password field shows the typed text", "2 - High" }, new[] { customer.Name, customer.Difficulty });
            }
        }

        [Fact]
        public void MappedFieldsAreKeptInTheModelAndUsedByTheImport()
        {
            using (Session session = Start())
            {
                Pkg.theTreeView.SelectedNode = session.Node("Requirements");
                // A project with no work item types and nothing stored: OK has nothing to write.
                File.WriteAllText(Path.Combine(Path.GetDirectoryName(server), "Empty.xml"), "<TeamServer name=\"EmptyServer\" uri=\"http://emptyserver:8080/tfs\"><Project name=\"Empty\" /></TeamServer>");
                Assert.True(TeamLink.theTeamLink.SetServerProjectName("EmptyServer", "Empty", false));
                Exception error = null;
                // The click is posted to the form's message loop, and any exception is caught into
                // error, because an exception there would not reach this test method otherwise.
                using (new Dialogs(form => form.BeginInvoke(new Action(() =>
                {
                    try { Samples.Descendants(form).OfType<Button>().Single(b => b.Text == "OK").PerformClick(); }
                    catch (Exception e) { error = e; }
                }))))
                    Menu("Manage Mapped Fields...").PerformClick();
                Assert.Null(error);
                // Switches back to the sample project for the mapping steps.
                Assert.True(TeamLink.theTeamLink.SetServerProjectName("SampleServer", "Sample", false));

                // The first work item type listed (Bug): its Assigned To field to the element's alias.
                using (new Dialogs(form => form.BeginInvoke(new Action(() =>
                {
                    // The first handler chooses the Requirement type and the Assigned To field;
                    // Map opens the second dialog, then OK closes the mapping form.
                    Samples.Descendants(form).OfType<ComboBox>().Single(c => c.Name == "cbEaElement").SelectedItem = "Requirement";
                    Samples.Descendants(form).OfType<ListView>().Single().Items.Cast<ListViewItem>().Single(i => i.Text == "Assigned To").Selected = true;
                    Samples.Descendants(form).OfType<Button>().Single(b => b.Text == "&Map...").PerformClick();
                    Samples.Descendants(form).OfType<Button>().Single(b => b.Text == "OK").PerformClick();
                })), form =>
                {
                    // The second handler answers the Map dialog by choosing Alias.
                    Samples.Descendants(form).OfType<ListBox>().Single().SelectedItem = "Alias";
                    form.DialogResult = DialogResult.OK;
                }))
                    Menu("Manage Mapped Fields...").PerformClick();
                Assert.Contains("<Mapping field=\"Assigned To\" ea=\"Alias\" />", File.ReadAllText(session.ModelPath));

                using (new Dialogs(Queries("Active Bugs")))
                    Menu("Import Work Items...").PerformClick();
                EA.Element bug = Imported(session).Single();
                // The imported bug gets Assigned To as its alias, and its status stays empty.
                Assert.Equal(new[] { "Password field shows the typed text", "Dan Green", "" }, new[] { bug.Name, bug.Alias, bug.Status });

                // Defaults add the default section beside those stored for other types (Task, not the Bug shown).
                session.Repository.CustomCommand("CTeamServer", "SetTFSFieldMappings", "<XML><MappingConfig wi_type=\"Task\" ea_type=\"Requirement\"><Mapping field=\"Title\" ea=\"Alias\" /></MappingConfig></XML>");
                using (new Dialogs(form => form.BeginInvoke(new Action(() =>
                {
                    Samples.Descendants(form).OfType<Button>().Single(b => b.Text == "&Defaults").PerformClick();
                    Samples.Descendants(form).OfType<Button>().Single(b => b.Text == "OK").PerformClick();
                }))))
                    Menu("Manage Mapped Fields...").PerformClick();
                // The stored Task mapping survives Defaults.
                Assert.Contains("<Mapping field=\"Title\" ea=\"Alias\" />", File.ReadAllText(session.ModelPath));
                // Defaults adds a default section with its own wi_type next to the stored one.
                Assert.Contains("wi_type=\"ea_default_wi\"", File.ReadAllText(session.ModelPath));
            }
        }

        /// <summary>
        /// The work item view's window, cast to the control that holds the toolbar, the grid and
        /// the form.
        /// </summary>
        private static WorkItemControl View => (WorkItemControl)EAWorkItemView.GetView().Window;

        /// <summary>
        /// Single fails when the toolbar has no item, or several items, with that text.
        /// </summary>
        private static ToolStripItem Tool(string text) =>
            View.Controls.OfType<ToolStrip>().Single().Items.Cast<ToolStripItem>().Single(i => i.Text == text);

        /// <summary>
        /// Searches the top-level context menu items and their drop-down items together, each
        /// parent placed before its children; the text must match exactly one of them.
        /// </summary>
        private static ToolStripItem Menu(string text) =>
            EAProjectControl.theInstance.ContextMenu1.Items.OfType<ToolStripMenuItem>()
                .SelectMany(i => i.DropDownItems.Cast<ToolStripItem>().Prepend(i)).Single(i => i.Text == text);

        /// <summary>
        /// All values of the tags with that name in the element's order; empty when there are none.
        /// </summary>
        private static string[] Tags(EA.Element element, string name) =>
            element.TaggedValues.Cast<EA.TaggedValue>().Where(t => t.Name == name).Select(t => t.Value).ToArray();

        /// <summary>
        /// Adds a work item tag to the element, and Update stores it in the model.
        /// </summary>
        private static EA.Element Link(Session session, int element, string workItem)
        {
            EA.Element linked = session.Repository.GetElementByID(element);
            ((EA.TaggedValue)linked.TaggedValues.AddNew("TeamSystemWorkOrder", workItem)).Update();
            return linked;
        }

        /// <summary>
        /// Elements of package 29, Requirements, in ElementID order, so the import asserts can
        /// compare them in a fixed order.
        /// </summary>
        private static EA.Element[] Imported(Session session) =>
            session.Repository.GetPackageByID(29).Elements.Cast<EA.Element>().OrderBy(e => e.ElementID).ToArray();

        /// <summary>A field of a work item as the server file keeps it.</summary>
        private string Stored(int id, string field) =>
            XDocument.Load(server).Root.Elements("WorkItem").Select(w => w.Elements().ToDictionary(f => (string)f.Attribute("refname"), f => f.Value))
                .Single(w => w["System.Id"] == id.ToString())[field];

        /// <summary>Ticks only the named query, links the queries to the package and presses OK.</summary>
        private static Action<Form> Queries(string name) => form =>
        {
            // Checks only the named query and clears every other one.
            foreach (ListViewItem item in Samples.Descendants(form).OfType<ListView>().Single().Items)
                item.Checked = item.Text == name;
            // The single check box links the chosen queries to the package.
            Samples.Descendants(form).OfType<CheckBox>().Single().Checked = true;
            Samples.Descendants(form).OfType<Button>().Single(b => b.Text == "OK").PerformClick();
        };

        /// <summary>Picks the text in the dialog's list (else types it into its box), ticks its boxes and presses OK.</summary>
        private static Action<Form> Answer(string text) => form =>
        {
            // The first enabled combo box takes the answer; without one, the first text box does.
            ComboBox list = Samples.Descendants(form).OfType<ComboBox>().FirstOrDefault(c => c.Enabled);
            if (list != null)
                list.SelectedItem = text;
            else
                Samples.Descendants(form).OfType<TextBox>().First().Text = text;
            // Every check box is ticked before OK is pressed.
            foreach (CheckBox box in Samples.Descendants(form).OfType<CheckBox>())
                box.Checked = true;
            ((Button)form.AcceptButton).PerformClick();
        };

        /// <summary>The node's work items from the tree's Team Server > Work Items, the IDE on screen as a user has it.</summary>
        private static void ShowWorkItems(Session session, string node)
        {
            // The IDE window is shown first, as for a user who uses the menu.
            session.Ide.Window.Show();
            Pkg.theTreeView.SelectedNode = session.Node(node);
            Menu("Work Items").PerformClick();
        }

        /// <summary>
        /// The sample session once the start has handed the model to the team link (its last
        /// pass), connected to the sample server's project unless told not to.
        /// </summary>
        private static Session Start(bool connect = true)
        {
            // Creating a Session loads the sample model; the team link only receives the
            // repository in a later pass, so the test waits until it does.
            var session = new Session();
            Samples.Pump(() => TeamLink.theTeamLink.m_Repository == Pkg.theEARepository);
            // When connect is false this passes without connecting; when it is true, connecting to
            // Sample on SampleServer must succeed.
            Assert.True(!connect || TeamLink.theTeamLink.SetServerProjectName("SampleServer", "Sample", false));
            return session;
        }
    }
}
