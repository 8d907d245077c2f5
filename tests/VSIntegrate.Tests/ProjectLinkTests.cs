/*
 * Drives the package's project view through its context-menu items inside a sample Session and
 * checks what each command leaves behind: link files, repository requests, tree nodes and icons.
 * Each menu item that opens a modal form is clicked inside a Dialogs scope, whose handler fills in
 * that form and closes it. Link files are written under the user's configuration folder. The
 * constructor points XDG_CONFIG_HOME at a new temporary folder, and Dispose puts the previous
 * value back and deletes that folder, so no test sees another test's links. The options test keeps
 * its registry values the same way, restoring them in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Vsip.VSIntegrate;
using Xunit;
using Pkg = Vsip.VSIntegrate.VSIntegrate;

namespace VSIntegrate.Tests
{
    [Collection("IDE")]
    public class ProjectLinkTests : IDisposable
    {
        /// <summary>The user's application data, where the links are kept: a folder of each test's own.</summary>
        private readonly string appData = Path.Combine(Path.GetTempPath(), "vsintegrate-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Field initialisers run before the constructor body, so this holds the value from before
        /// the test, or null when the variable was unset; setting null again in Dispose removes the
        /// variable.
        /// </summary>
        private readonly string savedAppData = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        public ProjectLinkTests() => Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", savedAppData);
            // A test that links nothing never creates the folder, and a recursive Delete of a
            // missing folder would throw from Dispose.
            if (Directory.Exists(appData))
                Directory.Delete(appData, true);
        }

        /// <summary>Runs a menu item of the project view's tree menus.</summary>
        private static void Click(string item) =>
            ((ToolStripItem)typeof(EAProjectControl).GetField(item, BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(EAProjectControl.theInstance)).PerformClick();

        /// <summary>Picks the entry of the project link form with that text and accepts it.</summary>
        private static Action<Form> Choose(string text) => form =>
        {
            // Single fails the test when the form has no list, more than one list, or no single
            // entry with that text, rather than quietly picking another entry.
            Samples.Descendants(form).OfType<ListView>().Single().Items.Cast<ListViewItem>().Single(i => i.Text == text).Selected = true;
            // Setting DialogResult on a modal form closes it and makes its ShowDialog call return
            // OK to the menu handler.
            form.DialogResult = DialogResult.OK;
        };

        /// <summary>Picks the first entry of the project link form (checked or selected) and accepts it.</summary>
        private static void ChooseFirst(Form form)
        {
            ListViewItem item = Samples.Descendants(form).OfType<ListView>().Single().Items[0];
            // Setting both flags means the first entry counts as chosen whether the form reads the
            // checked boxes or the selection.
            item.Checked = item.Selected = true;
            form.DialogResult = DialogResult.OK;
        }

        [Fact]
        public void ProjectIsLinkedToAPackageKeptForTheNextSessionUnlinkedAndImportedAsANewPackage()
        {
            // Declared outside the sessions so that the second session can check that unlinking
            // deleted the same file.
            string link;
            using (var session = new Session())
            {
                EATreeNode shop = session.Node("Shop");
                Pkg.theTreeView.SelectedNode = shop;
                // The expected link file: the temporary config folder, two fixed folder names,
                // then the package node's m_Guid with an .xml extension.
                link = Path.Combine(appData, "Soltavex Systems", "VSNetLink", shop.m_Guid + ".xml");
                using (new Dialogs(ChooseFirst))
                    Click("toolStripLinkVSProject");
                // The link file records the GUID of the project that was chosen, which is the
                // solution's first project.
                Assert.Contains("<VSProjectGuid>{6C1B2E4A-3D5F-4A8B-9C7E-1F2A3B4C5D6E}</VSProjectGuid>", File.ReadAllText(link));
                // The last repository request tells the model that the package is now connected
                // (Connect=1) and names it by its GUID.
                Assert.Equal("{Connect=1;PackageGuid=" + shop.m_Guid + "}", session.Repository.Requests.Last().Value);
            }
            // A fresh Session stands for the next start of the IDE; the link must come back from
            // the file written above.
            using (var session = new Session())
            {
                EATreeNode shop = session.Node("Shop");
                // Customer, a node inside Shop, resolves to the solution's only project, so the
                // restored link covers the package's contents as well as the package node.
                Assert.Same(Pkg.theSolution.m_Projects.Values.Single(), Pkg.theTreeView.GetVSProject(session.Node("Customer")));
                Pkg.theTreeView.SelectedNode = shop;
                Click("toolStripUnlinkVSProject");
                // Unlinking deletes the link file, so a third session would find no link.
                Assert.False(File.Exists(link));
                // Index 4 is the same icon index that SolutionTests expects after a linked project
                // is removed.
                Assert.Equal(4, shop.ImageIndex);
                Assert.Equal("{Connect=0;PackageGuid=" + shop.m_Guid + "}", session.Repository.Requests.Last().Value);

                // Imported as a new package under Requirements, never expanded: its code files sent, the package linked.
                EATreeNode requirements = session.Node("Requirements");
                Pkg.theTreeView.SelectedNode = requirements;
                using (new Dialogs(ChooseFirst))
                    Click("importVisualStudioProjectsToolStripMenuItem");
                // Only the CodeCommand requests are kept, in the order they were sent, so the two
                // asserts below check both the commands and their sequence.
                var requests = session.Repository.Requests.Where(r => r.Name == "CodeCommand").ToList();
                EATreeNode added = requirements.Nodes.Cast<EATreeNode>().Single(n => n.Text == "Sample");
                Assert.Equal(new[] { "AddPkg", "ImportFile" }, requests.Select(r => r["cmd"]));
                // AddPkg is addressed to id 29, the Requirements package that was selected;
                // ImportFile is addressed to the id of the package it just added.
                Assert.Equal(new[] { "29", added.EANodeID.ToString() }, requests.Select(r => r["id"]));
                Assert.Equal("CSharp", requests[1]["language"]);
                // The path value is a '*'-separated list of files, and Customer.cs from the
                // project folder must be one of them.
                Assert.Contains(Path.Combine(session.Folder, "Sample", "Customer.cs"), requests[1]["path"].Split('*'));
                Assert.True(added.m_bIsNamespace);
                // The new package gets its own link file, beside the one that was deleted, named
                // after its own GUID.
                Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(link), added.m_Guid + ".xml")));
            }
        }

        [Fact]
        public void ChosenReferenceIsImportedIntoThePackage()
        {
            using (var session = new Session())
            {
                Pkg.theTreeView.SelectedNode = session.Node("Shop");
                // The reference form is answered by choosing System.Xml; d collects the texts of
                // the message boxes shown while the scope is open.
                using (var d = new Dialogs(Choose("System.Xml")))
                {
                    Click("importVisualStudioReferencesToolStripMenuItem");
                    // Exactly one message is shown, and it starts with the reference-import text.
                    Assert.StartsWith(LanguageMap.IMPORT_REFERENCE, d.Texts.Single());
                }
                // The import goes on after the menu handler returns, so the test waits until the
                // processing flag clears before it reads the requests.
                Samples.Pump(() => !EAProjectControl.m_bEaProcessing);
                EA.ToolRequest request = session.Repository.Requests.Single(r => r.Name == "Form");
                Assert.Equal("IMPBIN", request["Dlg"]);
                // The request carries the id of the selected Shop package, which is 5, the same id
                // that ImportDiagrams reads Shop's diagrams from.
                Assert.Equal("5", request["id"]);
                // The path must be a real file ending in System.Xml.dll; the path itself is passed
                // as the failure message.
                Assert.True(File.Exists(request["path"]) && request["path"].EndsWith("System.Xml.dll"), request["path"]);
            }
        }

        [Fact]
        public void ClassAndApplicationDiagramsAreImportedAndTheApplicationDiagramUpdatedByGuid()
        {
            // On a machine whose numbers take a decimal comma: the files' numbers are invariant.
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // German culture writes and reads decimals with a comma, so reading the diagram files
            // with the current culture would give different shape bounds from those asserted
            // below.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                ImportDiagrams();
            }
            finally
            {
                // Restored in finally, so a failed assertion does not leave the test thread in
                // German culture for later tests.
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        /// <summary>
        /// Copies the sample .ad and .cd files from the data folder beside the test binaries into
        /// the session, adds the .ad file at solution level and the .cd file into project Sample,
        /// links Shop to the project, and then imports, changes and imports again.
        /// </summary>
        private void ImportDiagrams()
        {
            using (var session = new Session())
            {
                string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
                string ad = Path.Combine(session.Folder, "Sample.ad"), cd = Path.Combine(session.Folder, "Sample", "Shop.cd");
                File.Copy(Path.Combine(data, "Sample.ad"), ad);
                File.Copy(Path.Combine(data, "Shop.cd"), cd);
                session.Ide.AddExistingItem(ad);
                session.Ide.AddExistingItem(cd, "Sample");
                var shop = (EA.Package)session.Repository.GetPackageByID(5);
                // Shop is linked to the solution's only project before any import; the assertion
                // stops the test here if no link was made.
                Assert.True(Pkg.theSolution.m_Projects.Values.Single().CreateConnection(session.Node("Shop").m_Guid));
                EA.Diagram Import(string diagram)
                {
                    // Shop is selected again on every call, because each import reloads the branch
                    // and moves the selection onto the new diagram.
                    Pkg.theTreeView.SelectedNode = session.Node("Shop");
                    using (new Dialogs(Choose(diagram)))
                        Click("mnuImportDiagram");
                    // The new diagram is selected in the reloaded branch.
                    var node = (EATreeNode)Pkg.theTreeView.SelectedNode;
                    // The class diagram's node is named after its file, Shop.cd; the application
                    // diagram's node takes the fixed APPLICATION_DIAGRAM text.
                    Assert.Equal(diagram == "Shop" ? "Shop.cd" : LanguageMap.APPLICATION_DIAGRAM, node.Text);
                    // The tree node's EANodeID must match exactly one diagram ID in Shop, which
                    // links the node to the model's diagram.
                    return shop.Diagrams.Cast<EA.Diagram>().Single(d => d.DiagramID == node.EANodeID);
                }
                string Name(int id) => session.Repository.GetElementByID(id).Name;

                EA.Diagram classes = Import("Shop");
                Assert.Equal(new[] { "Customer", "Order" }, classes.DiagramObjects.Cast<EA.DiagramObject>().Select(o => Name(o.ElementID)));

                EA.Diagram application = Import("Sample");
                // The diagram takes its GUID from the .ad file, which is how the second import
                // below finds this diagram and updates it instead of adding another.
                Assert.Equal("{6c2f1e3a-2b7d-4a8e-9f11-0d2c3b4a5e60}", application.DiagramGUID);
                var objects = application.DiagramObjects.Cast<EA.DiagramObject>().ToList();
                Assert.Equal(new[] { "WebApp", "Consumer", "Service", "Provider" }, objects.Select(o => Name(o.ElementID)));
                // Consumer's bounds: right minus left is 248 - 232 = 16, and top minus bottom is
                // -120 - (-136) = 16, so a 16 by 16 shape whose top has the larger y.
                Assert.Equal(new[] { 232, -120, 248, -136 }, new[] { objects[1].left, objects[1].top, objects[1].right, objects[1].bottom });
                // Kept so that the reimport can be shown to reuse WebApp's element rather than
                // make a new one.
                int webApp = objects[0].ElementID;

                // The application diagram changed: Service, its port and the link are new shapes.
                File.WriteAllText(ad, System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(ad), "5c0([345])", "5c1$1"));
                application = Import("Sample");
                objects = application.DiagramObjects.Cast<EA.DiagramObject>().ToList();
                Assert.Equal(new[] { "WebApp", "Consumer", "Service", "Provider" }, objects.Select(o => Name(o.ElementID)));
                Assert.Equal(webApp, objects[0].ElementID);
                // After both imports Shop holds each name only once: the two classes, the
                // interface, WebApp and Service.
                Assert.Equal(new[] { "Customer", "Order", "IRepository<T>", "WebApp", "Service" }, shop.Elements.Cast<EA.Element>().Select(e => e.Name));
                var link = session.Repository.GetConnectorByID(application.DiagramLinks.Cast<EA.DiagramLink>().Single().ConnectorID);
                // The single diagram link runs from Consumer as client to Provider as supplier.
                Assert.Equal(new[] { objects[1].ElementID, objects[3].ElementID }, new[] { link.ClientID, link.SupplierID });
                // Removes the link that was made at the start of the test.
                Pkg.theSolution.m_Projects.Values.Single().DeleteConnection();
            }
        }

        [Fact]
        public void OptionsAreKeptForTheNextSessionAndFollowedByRefresh()
        {
            const string path = @"SOFTWARE\Soltavex Systems\MDG Integrate";
            // These three values are read before the test and written back in the finally block.
            string[] names = { "Switch2EA", "SyncModeCode", "AutoSync" };
            object[] saved;
            // CreateSubKey opens the key, or creates it when it is missing; GetValue gives null
            // for a value that is not there, and the finally block uses that null to delete it.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(path))
                saved = names.Select(n => key.GetValue(n)).ToArray();
            try
            {
                using (new Session())
                using (new Dialogs(form =>
                {
                    // Keyed by control Name, so the option controls are reached by their designer
                    // names.
                    var controls = Samples.Descendants(form).ToDictionary(c => c.Name);
                    ((CheckBox)controls["cbAutoSyncEA"]).Checked = false;
                    ((RadioButton)controls["rbSyncAuto"]).Checked = ((RadioButton)controls["rbNoRefresh"]).Checked = true;
                    ((Button)controls["btnOK"]).PerformClick();
                }))
                    Click("mDGOptionsToolStripMenuItem");
                // Mono's registry writes a closed key to disk 3 s later; another key opened before reads the old values.
                Samples.Pump(() => { using (RegistryKey key = Registry.CurrentUser.OpenSubKey(path)) return Equals(key.GetValue("AutoSync"), 0); });

                // The second session must read the options back from the registry when it starts.
                using (var session = new Session())
                {
                    MDGIntegrateOptions options = EAProjectControl.theInstance.dlgOpts;
                    // Compared as one tuple, so a failure shows all three values together.
                    Assert.Equal((MDGIntegrateOptions.eSyncOptions.eAuto, MDGIntegrateOptions.eRefreshOptions.eNothing, false),
                        (options.GetSyncOption(), options.GetRefreshOption(), options.AutoSync));

                    // Changes cancelled are not taken up.
                    using (new Dialogs(form =>
                    {
                        ((CheckBox)Samples.Descendants(form).Single(c => c.Name == "cbAutoSyncEA")).Checked = true;
                        // Cancel throws away the ticked AutoSync box; the check below depends on
                        // auto-sync still being off.
                        form.DialogResult = DialogResult.Cancel;
                    }))
                        Click("mDGOptionsToolStripMenuItem");

                    // Auto-sync off: a change in the model is not followed into the tree.
                    ((EA.Package)session.Repository.GetPackageByID(5)).Elements.AddNew("Invoice", "Class");
                    var clock = System.Diagnostics.Stopwatch.StartNew();
                    // Pumps messages for two seconds to give any automatic refresh time to run
                    // before the tree is checked.
                    Samples.Pump(() => clock.ElapsedMilliseconds > 2000);
                    Assert.DoesNotContain(Pkg.theTreeView.m_Lookup.Values, n => n.Text == "Invoice");
                }
            }
            finally
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(path))
                {
                    // A value that was null was absent before the test and is deleted, with false
                    // so that a value already missing does not throw; any other value is written
                    // back.
                    for (int i = 0; i < names.Length; i++)
                        if (saved[i] == null)
                            key.DeleteValue(names[i], false);
                        else
                            key.SetValue(names[i], saved[i]);
                    // Flush writes the restored values to disk straight away instead of waiting
                    // for the delayed write described above.
                    key.Flush();
                }
            }
        }
    }
}
