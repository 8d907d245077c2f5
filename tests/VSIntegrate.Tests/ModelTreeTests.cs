using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Vsip.VSIntegrate;
using Xunit;
using static VSIntegrate.Tests.ModelToolTests;
using Pkg = Vsip.VSIntegrate.VSIntegrate;
using T = Vsip.VSIntegrate.EATreeNode.EnumNodeType;

namespace VSIntegrate.Tests
{
    [Collection("IDE")]
    public class ModelTreeTests
    {
        [Fact]
        public void WholeModelIsLoadedIntoTheTree()
        {
            using (var session = new Session())
            {
                EATreeNode customer = session.Node("Customer");
                Assert.Equal(EATreeNode.EnumNodeType.ntClassNode, customer.EANodeType);
                Assert.Equal("Shop", customer.Parent.Text);
                // Each item's text and image are those the tool's tree XML gives it.
                foreach (XElement item in XDocument.Parse(session.Repository.CustomCommand("CWebServerSocket", "ModelTree", "")).Descendants("ModelItem"))
                {
                    EATreeNode node = Node((T)(int)item.Attribute("NodeType"), (int)item.Attribute("NodeID"));
                    Assert.Equal((int)item.Attribute("ImageID"), node.ImageIndex);
                    Assert.Equal((string)item.Attribute("Name"), node.Text);
                }

                // A model file gone from disk ends each load asked for it (the message once), so none is tried again.
                var flags = BindingFlags.NonPublic | BindingFlags.Instance;
                using (var d = new Dialogs(Dialogs.Answer(DialogResult.OK)))
                    for (int i = 0; i < 2; i++)
                    {
                        Pkg.theLoader.m_EAPFilePath = Path.Combine(session.Folder, "Missing.eap");
                        Pkg.theLoader.SetDestination(EALoader.Destination.dstEALoadedWithBothViewsOpen);
                        typeof(EALoader).GetField("m_IsBusyInBackground", flags).SetValue(Pkg.theLoader, true);
                        typeof(EALoader).GetMethod("LoadEAFile", flags).Invoke(Pkg.theLoader, null);
                        Assert.Equal(EALoader.Destination.dstNone, typeof(EALoader).GetField("m_Destination", flags).GetValue(Pkg.theLoader));
                        Assert.Single(d.Texts);
                    }
            }
        }

        [Fact]
        public void ReloadsOfABranchOrTheWholeModelShowTheToolsModel()
        {
            using (var session = new Session())
            {
                EAProjectControl.theInstance.dlgOpts.AutoSync = false;
                EA.Element customer = session.Repository.GetElementByID(7);
                customer.Name = "Client";
                customer.Stereotype = "entity";
                customer.Update();
                Pkg.theTreeView.SelectedNode = Node(T.ntClassNode, 7);
                Item("reloadBranchToolStripMenuItem").PerformClick();
                Assert.Equal("«entity» Client", Node(T.ntClassNode, 7).Text);

                // The model file changed on disk: a reload shows the model the tool has open, a forced one reads the file again.
                XDocument file = XDocument.Load(session.ModelPath);
                file.Descendants("Element").Single(e => (string)e.Attribute("id") == "11").SetAttributeValue("name", "Purchase");
                file.Save(session.ModelPath);
                foreach (var (item, order) in new[] { ("reloadUMLModelToolStripMenuItem", "Order"), ("reloadUMLModel", "Purchase") })
                {
                    EATreeNode shown = Node(T.ntClassNode, 11);
                    Item(item).PerformClick();
                    Samples.Pump(() => Pkg.theTreeView.m_Lookup.Count > 0 && Node(T.ntClassNode, 11) != shown);
                    Assert.Equal(order, Node(T.ntClassNode, 11).Text);
                }

                // Closed while a reload downloads: the tree arrives (on the UI thread, as in the IDE) with no
                // solution open, and nothing waits for one.
                var context = SynchronizationContext.Current;
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                Item("reloadUMLModelToolStripMenuItem").PerformClick();
                SynchronizationContext.SetSynchronizationContext(context);
                Thread.Sleep(1000);    // downloaded; its handler waits for the message loop
                using (new System.Threading.Timer(_ => Pkg.theSolution = Pkg.theSolution ?? new VSSolution(), null, 10000, -1))
                {
                    Assert.True(session.Ide.CloseSolution());
                    Samples.Pump(() => Pkg.thePackage.m_XmlTreeView != null);
                }
                Assert.Null(Pkg.theSolution);
            }
        }

        [Fact]
        public void WithAutoSyncTheTreeFollowsChangesMadeInTheTool()
        {
            using (var session = new Session())
            {
                EAProjectControl.theInstance.dlgOpts.AutoSync = true;
                EA.Element customer = session.Repository.GetElementByID(7);
                customer.Name = "Client";
                customer.Update();
                Samples.Pump(() => Node(T.ntClassNode, 7).Text == "Client");

                // A package added to the empty view is shown in it; the refreshed branch is loaded, so expanding it asks for nothing more.
                session.Repository.CustomCommand("CWebServerSocket", "CodeCommand", "{cmd=AddPkg;id=29;name=Needs;}");
                EATreeNode requirements = Node(T.ntViewNode, 29);
                Samples.Pump(() => requirements.Nodes.Count == 1 && requirements.Nodes[0].Text == "Needs");
                int Loads() => session.Repository.Requests.Count(r => r.ToString() == "ModelBranch=29");
                int loads = Loads();
                requirements.Expand();
                requirements.Collapse();
                requirements.Expand();
                Assert.Equal(loads, Loads());
            }
        }
    }
}
