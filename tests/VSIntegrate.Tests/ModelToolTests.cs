/*
 * Tests the package's commands that go through the modelling tool: licence refusal, the diagram
 * view's browser navigation and page callbacks, opening items and dialogs from the tree menu and
 * toolbar, handling the tool's replies, and the version-control submenu. Most checks use Sent,
 * which selects a tree node, runs a click or page callback, waits for the tool's repository to log
 * a new request of the expected name and returns it. That request's value is then compared with
 * the exact string the package builds. BrowserLog replaces the WebBrowser's engine with a remoting
 * proxy that records every string handed to it, which is how navigation and script calls are
 * observed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;
using IdeHost;
using Vsip.VSIntegrate;
using Xunit;
using Pkg = Vsip.VSIntegrate.VSIntegrate;
using T = Vsip.VSIntegrate.EATreeNode.EnumNodeType;

namespace VSIntegrate.Tests
{
    /// <summary>The modelling tool from the tree and the diagram view: licence, pages, its windows, its dialogs, version control.</summary>
    [Collection("IDE")]
    public class ModelToolTests
    {
        /// <summary>
        /// Includes public fields as well as non-public ones; a missing field name gives a null
        /// reference when read.
        /// </summary>
        internal static ToolStripItem Item(string name) =>
            (ToolStripItem)typeof(EAProjectControl).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(EAProjectControl.theInstance);

        /// <summary>
        /// Keyed by node type and id, so it throws KeyNotFoundException when the tree doesn't hold
        /// that node, for example while a reload is still filling it.
        /// </summary>
        internal static EATreeNode Node(T type, int id) => Pkg.theTreeView.m_Lookup[new EATreeNode.NodeID { Type = type, ID = id }];

        /// <summary>Selects the node, runs the action and waits for the tool to receive a request of that name.</summary>
        internal static EA.ToolRequest Sent(Session session, string name, T type, int id, Action action)
        {
            // Requests logged before the action are skipped, so an earlier request of the same
            // name can't satisfy the wait.
            int before = session.Repository.Requests.Count;
            Pkg.theTreeView.SelectedNode = Node(type, id);
            action();
            Samples.Pump(() => session.Repository.Requests.Skip(before).Any(r => r.Name == name));
            // Returns the first new match; later requests of the same name are ignored.
            return session.Repository.Requests.Skip(before).First(r => r.Name == name);
        }

        [Fact]
        public void WithoutALicenceTheToolsRepositoryIsNeverAskedForTheModel()
        {
            string folder = Samples.Copy("Sample");
            var app = new EA.AppClass();
            var repository = (EA.RepositoryClass)app.Repository;
            try
            {
                FieldInfo warned = typeof(EALoader).GetField("m_UserHasBeenWarnedAboutLicencing", BindingFlags.NonPublic | BindingFlags.Static);
                // The flag is static on the loader, so it is reset here so the licence prompt
                // shows in this run whatever earlier tests did.
                warned.SetValue(null, false);
                // The first prompt is answered No and the second Yes.
                using (var ide = new Ide(typeof(Pkg).Assembly.Location))
                using (var d = new Dialogs(Dialogs.Answer(DialogResult.No), Dialogs.Answer(DialogResult.Yes)))
                {
                    Assert.True(ide.OpenSolution(Path.Combine(folder, "Sample.sln")));
                    // The model path and the tool objects are set directly on the package statics
                    // before the load command runs, so the loader works with this app instance.
                    Pkg.theSolution.SetEAP(Path.Combine(folder, "Sample.eap"));
                    Pkg.theEAApp = app;
                    Pkg.theEARepository = app.Repository;
                    ide.RunCommand(0x101);

                    // Refused, the load is tried again on each pass, and the prompt is shown once.
                    Samples.Pump(() => repository.Requests.Count(r => r.Name == "__TempDebug" && r["hwnd"] == "10") > 2);
                    Assert.Contains(LanguageMap.TRIAL_HAS_EXPIRED, d.Texts.Single());
                    // An empty connection string shows the repository was never opened on the
                    // model.
                    Assert.Equal("", repository.ConnectionString);
                    Assert.False(Pkg.theLoader.m_bIsLicensed);

                    // Answered Yes, the tool's key dialog is asked for; still refused, the connection is closed.
                    warned.SetValue(null, false);
                    // The loader giving up is seen as its model path cleared to empty.
                    Samples.Pump(() => Pkg.theLoader.m_EAPFilePath == "");
                    // Two prompts in all: the first was answered No and this one Yes.
                    Assert.Equal(2, d.Texts.Count);
                    // The key-dialog request carries the IDE window's handle.
                    Assert.Contains(repository.Requests, r => r.Name == "__TempDebug" && r["hwnd"] == ide.Window.Handle.ToString());
                    Assert.False(ide.FrameOf(typeof(EAProjectView)).Shown);
                    Assert.Equal("", repository.ConnectionString);
                }
            }
            finally
            {
                // Statics are cleared and the tool's app is exited even on failure, so later tests
                // in the collection start without these objects.
                Pkg.theEARepository = null;
                Pkg.theEAApp = null;
                repository.Exit();
            }
        }

        [Fact]
        public void DiagramViewShowsWhatTheTreeToolbarAndPageAsk()
        {
            using (var session = new Session())
            {
                // Attached before any navigation so every address is captured.
                List<string> handed = BrowserLog.Attach(Pkg.theDiagramView.m_Control.webBrowser1);
                string url = Pkg.thePackage.GetBaseURL();
                // A class node navigates to Element=id and a diagram node to Diagram=id, appended
                // to the base URL.
                foreach (var (type, id, request) in new[] { (T.ntClassNode, 7, "Element=7"), (T.ntDiagramNode, 6, "Diagram=6") })
                {
                    Pkg.theTreeView.SelectedNode = Node(type, id);
                    Item("tsbViewUML").PerformClick();
                    Assert.Equal(url + request, handed.Last());
                }
                // frames[0] of the page the view shows holds the elements the toolbar clicks.
                string frame = Regex.Match(new WebClient().DownloadString(url + "File=Index.html"), "<frame [^>]*src=\"([^\"]+)").Groups[1].Value;
                // The toolbar page's address is the first frame src in Index.html, and it is
                // fetched over HTTP from the same base URL.
                string toolbar = new WebClient().DownloadString(url + frame);
                foreach (var (button, element) in new[] { ("toolStripButtonHelp", "help"), ("tsbForum", "forum"), ("tsbSearch", "search") })
                {
                    // Each toolbar button runs script that clicks an element by id in frames[0],
                    // and the fetched page must contain that id.
                    Item(button).PerformClick();
                    Assert.Equal($"javascript:top.frames[0].document.getElementById('{element}').click();", handed.Last());
                    Assert.Contains($"id=\"{element}\"", toolbar);
                }

                // The scripting object is what the page calls into, so calling its methods
                // directly plays the page's clicks.
                var page = (SoltavexDOMEvents)Pkg.theDiagramView.m_Control.webBrowser1.ObjectForScripting;
                // "ea" opens the item in the tool, diagram 6 here even though class 7 is selected.
                Assert.Equal("{Open=DGM;id=6;}", Sent(session, "OpenEA", T.ntClassNode, 7, () => page.ObjectIcon("ea", "6", "diagram")).Value);
                // "tree" selects the element's node in the tree instead of sending a request.
                page.ObjectIcon("tree", "11", "element");
                Assert.Same(Node(T.ntClassNode, 11), Pkg.theTreeView.SelectedNode);
                string hwnd = session.Ide.Window.Handle.ToString();
                // Braces are doubled to get literal ones; the request carries the window handle,
                // the action and the guid.
                Assert.Equal($"{{Dlg=FORUM;hwnd={hwnd};action=reply;guid={{1}};}}", Sent(session, "Form", T.ntClassNode, 7, () => page.ForumButton("reply", "{1}")).Value);
                Assert.Equal($"{{Dlg=SELECTFORUM;hwnd={hwnd};}}", Sent(session, "Form", T.ntClassNode, 7, page.SelectForumConnection).Value);
                // The text "OpenEA={...}" produces a request named OpenEA whose value is the part
                // after the first "=".
                Assert.Equal("{Open=ELM;id=11;}", Sent(session, "OpenEA", T.ntClassNode, 7, () => page.ClickToCommand("OpenEA={Open=ELM;id=11;}")).Value);
            }
        }

        [Fact]
        public void TreeItemsOpenInTheTool()
        {
            using (var session = new Session())
            {
                // Each node type maps to a three-letter kind in the Open request, with the node's
                // own id.
                foreach (var (type, id, kind) in new[] { (T.ntDiagramNode, 6, "DGM"), (T.ntClassNode, 7, "ELM"), (T.ntAtNode, 8, "ATT"), (T.ntOpNode, 10, "OPN"), (T.ntPackageNode, 5, "PKG") })
                    Assert.Equal($"{{Open={kind};id={id};}}", Sent(session, "OpenEA", type, id, Item("openandEditinEAToolStripMenuItem").PerformClick).Value);
            }
        }

        [Fact]
        public void TreeMenuAndToolbarOpenTheToolsDialogsOnTheSelectedItem()
        {
            using (var session = new Session())
            {
                // # stands for the IDE window handle and is replaced below; pid is 7 for attribute
                // 8 and for the class dialogs, and 0 for the diagram and the view.
                foreach (var (type, id, item, request) in new[]
                {
                    (T.ntAtNode, 8, "toolStripMenuUMLProperties", "Dlg=ATT;hwnd=#;id=8;pid=7;"),
                    (T.ntDiagramNode, 6, "tsbProperties", "Dlg=DGM;hwnd=#;id=6;pid=0;"),
                    (T.ntViewNode, 2, "toolStripMenuUMLProperties", "Dlg=PKG;hwnd=#;id=2;pid=0;"),
                    (T.ntClassNode, 7, "toolStripMIOperations", "Dlg=OP;hwnd=#;id=0;pid=7;"),
                    (T.ntClassNode, 7, "toolStripMIAttributes", "Dlg=ATT;hwnd=#;id=0;pid=7;"),
                    (T.ntRootNode, 1, "addNewPackageToolStripMenuItem", "Dlg=NEWPKG;hwnd=#;id=1;"),
                    (T.ntClassNode, 7, "addNewUMLElementToolStripMenuItem", "Dlg=NEWELM;hwnd=#;id=7;IsElement=1"),
                    (T.ntClassNode, 7, "newDiagramToolStripMenuItem", "Dlg=NEWDGM;element=true;hwnd=#;id=7;"),
                    (T.ntPackageNode, 5, "tsbNewPackage", "Dlg=NEWPKG;hwnd=#;id=5;"),
                    (T.ntPackageNode, 5, "tsbNewElement", "Dlg=NEWELM;hwnd=#;id=5;IsElement=0"),
                    (T.ntPackageNode, 5, "tsbNewDiagram", "Dlg=NEWDGM;hwnd=#;id=5;"),
                    (T.ntPackageNode, 5, "addModelFromPatternToolStripMenuItem", "Dlg=ADDPKGWIZ;hwnd=#;id=5;"),
                    (T.ntPackageNode, 5, "generateReportToolStripMenuItem", "Dlg=RTF;hwnd=#;pkg=5;"),
                    (T.ntPackageNode, 5, "generateHTMLReportToolStripMenuItem", "Dlg=HTML;hwnd=#;pkg=5;"),
                    (T.ntPackageNode, 5, "toolStripMenuItem2", "Dlg=IMPXMI;hwnd=#;id=5;"),
                    (T.ntPackageNode, 5, "exportXMIToolStripMenuItem", "Dlg=EXPXMI;hwnd=#;id=5;"),
                    (T.ntPackageNode, 5, "manageBaselinesToolStripMenuItem", "Dlg=DIFF;hwnd=#;id=5;"),
                    (T.ntPackageNode, 5, "importWSDLToolStripMenuItem", "Dlg=IMPWSDL;hwnd=#;id=5;"),
                    (T.ntClassNode, 7, "generateWSDLToolStripMenuItem", "Dlg=GENWSDL;hwnd=#;id=5;"),
                    (T.ntPackageNode, 5, "importXSDToolStripMenuItem", "Dlg=IMPXSD;hwnd=#;id=5;"),
                    (T.ntPackageNode, 5, "generateXSDToolStripMenuItem", "Dlg=GENXSD;hwnd=#;id=5;"),
                    (T.ntClassNode, 7, "applyTransformToolStripMenuItem", "Dlg=MDA;hwnd=#;id=7;"),
                    (T.ntRootNode, 1, null, "Dlg=MODELWIZARD;hwnd=#;patterntype=modelviews;id=1;"),
                })
                {
                    // A null item means the wizard is opened by calling ShowModelWizard directly
                    // rather than through a menu item.
                    Action open = item == null ? EAProjectControl.theInstance.ShowModelWizard : (Action)Item(item).PerformClick;
                    Assert.Equal("{" + request.Replace("#", session.Ide.Window.Handle.ToString()) + "}", Sent(session, "Form", type, id, open).Value);
                }
            }
        }

        [Fact]
        public void ToolsReplyToADialogIsShownOrRefreshesTheTree()
        {
            using (var session = new Session())
            {
                // A dialog that adds to the model has the tree reloaded, the selection kept.
                EATreeNode shop = Node(T.ntPackageNode, 5);
                // A reload replaces the nodes, so a different instance under the same key shows
                // that the reload has happened.
                int before = session.Repository.Requests.Count;
                Sent(session, "Form", T.ntPackageNode, 5, Item("addNewPackageToolStripMenuItem").PerformClick);
                Samples.Pump(() => session.Repository.Requests.Skip(before).Any(r => r.Name == "ModelTree") && Node(T.ntPackageNode, 5) != shop);
                // The reload keeps package 5 selected, now as its new node instance.
                Assert.Same(Node(T.ntPackageNode, 5), Pkg.theTreeView.SelectedNode);

                // An item deleted in the tool while the tree still shows it: the tool's error is shown.
                EAProjectControl.theInstance.dlgOpts.AutoSync = false;
                // AutoSync is off first so the deletion below leaves the tree unchanged; class 11
                // is then removed from package 5's elements while its node stays.
                EA.Collection classes = session.Repository.GetPackageByID(5).Elements;
                // Delete takes the position in the collection, found by matching the element id.
                classes.Delete((short)classes.Cast<EA.Element>().ToList().FindIndex(e => e.ElementID == 11));
                // The tool's error message box is answered OK.
                using (var dialogs = new Dialogs(Dialogs.Answer(DialogResult.OK)))
                {
                    Sent(session, "Form", T.ntClassNode, 11, Item("toolStripMenuUMLProperties").PerformClick);
                    Samples.Pump(() => dialogs.Texts.Any(t => t.Contains("There is no item 11 in the model.")));
                }
            }
        }

        [Fact]
        public void VersionControlMenuFollowsThePackagesStatusAndSendsItsCommands()
        {
            using (var session = new Session())
            {
                // Maps each menu item's field name to the SCC command name expected in its
                // request.
                var scc = new Dictionary<string, string>
                {
                    ["configurePackageToolStripMenuItem"] = "SccConfigurePackage", ["checkInBranchToolStripMenuItem"] = "SccCheckinBranch",
                    ["checkInToolStripMenuItem"] = "SccCheckin", ["checkOutToolStripMenuItem"] = "SccCheckout",
                    ["undoCheckOutToolStripMenuItem"] = "SccUndoCheckout", ["getLatestToolStripMenuItem"] = "SccGetLatest",
                    ["getAllLatestToolStripMenuItem"] = "SccGetAllLatest", ["putLatestToolStripMenuItem"] = "SccPutLatest",
                    ["filePropertiesToolStripMenuItem"] = "SccProperties", ["fileHistoryToolStripMenuItem"] = "SccHistory",
                    ["getPackageToolStripMenuItem"] = "SccGetPackage", ["versionControlOptionsToolStripMenuItem"] = "SccVCConfig",
                    ["workOfflineToolStripMenuItem"] = "SccVCOffline", ["miLoadControlPackageTool"] = "XmiLoadPackage",
                    ["miSaveControlPackageTool"] = "XmiSavePackage",
                };
                // Collects every item that sent its command in any status, for the check after the
                // loop.
                var clicked = new HashSet<string>();
                // Shop in a private model: checked out to this user where only permission 29 is granted, then checked in
                // and XMI controlled where all are; each status read by a forced reload.
                foreach (var (status, granted) in new[] { ("csIGotIt", "29"), ("csCheckedIn", "11 12 28 29"), ("csXMIControlled", "11 12 28 29") })
                {
                    // Rewrites the model file: package 5 gets the status, and every setting except
                    // Addin is replaced by the granted permissions and a private version-control
                    // flag.
                    XDocument file = XDocument.Load(session.ModelPath);
                    file.Descendants("Package").Single(p => (string)p.Attribute("id") == "5").SetAttributeValue("vcStatus", status);
                    file.Root.Element("Settings").Elements().Where(e => e.Name != "Addin").Remove();
                    file.Root.Element("Settings").Add(new XElement("Security", new XAttribute("granted", granted)), new XElement("VersionControl", new XAttribute("private", true)));
                    file.Save(session.ModelPath);
                    // The old node is kept so the wait can tell the reload replaced it; Count > 0
                    // ensures the new tree has been filled.
                    EATreeNode shop = Node(T.ntPackageNode, 5);
                    Item("reloadUMLModel").PerformClick();
                    Samples.Pump(() => !Pkg.theTreeView.m_Lookup.Values.Contains(shop) && Pkg.theTreeView.m_Lookup.Count > 0);

                    Pkg.theTreeView.SelectedNode = Node(T.ntPackageNode, 5);
                    // The context menu is shown so its opening handlers set each item's Available
                    // and Enabled for the selected package, and closed once the submenu has been
                    // shown.
                    EAProjectControl.theInstance.ContextMenu1.Show(Pkg.theTreeView, new System.Drawing.Point(10, 10));
                    var versionControl = (ToolStripMenuItem)Item("versionControlToolStripMenuItem");
                    Assert.True(versionControl.Available);
                    versionControl.ShowDropDown();
                    EAProjectControl.theInstance.ContextMenu1.Close();
                    // With only permission 29 granted in the checked-out status, these four items
                    // are shown but disabled and the two XMI items are hidden.
                    if (status == "csIGotIt")
                    {
                        Assert.Equal(new[] { "checkOutToolStripMenuItem", "getLatestToolStripMenuItem", "versionControlOptionsToolStripMenuItem", "workOfflineToolStripMenuItem" },
                            scc.Keys.Where(i => Item(i).Available && !Item(i).Enabled));
                        Assert.Equal(new[] { "miLoadControlPackageTool", "miSaveControlPackageTool" }, scc.Keys.Where(i => !Item(i).Available));
                    }

                    // Each item the menu offers in this status sends its command.
                    foreach (string item in scc.Keys.Where(i => Item(i).Available && Item(i).Enabled))
                    {
                        // The handle is interpolated directly; an IntPtr formats as its numeric
                        // value, the same text the other tests get from ToString.
                        Assert.Equal($"{{Dlg=SCC_COMMAND;SCC={scc[item]};hwnd={session.Ide.Window.Handle};id=5;}}",
                            Sent(session, "Form", T.ntPackageNode, 5, Item(item).PerformClick).Value);
                        clicked.Add(item);
                    }
                }
                // Sorted and compared: every item must be available and enabled in at least one of
                // the three statuses.
                Assert.Equal(scc.Keys.OrderBy(i => i), clicked.OrderBy(i => i));
            }
        }
    }

    /// <summary>
    /// Mono's WebBrowser has no engine behind it and drops what it is handed; this stands in for
    /// that engine and keeps every string the control hands it (addresses navigated to, page text).
    /// </summary>
    internal sealed class BrowserLog : RealProxy
    {
        /// <summary>
        /// One list is shared by this proxy and every proxy it creates for returned interfaces.
        /// </summary>
        private readonly List<string> handed;

        private BrowserLog(Type type, List<string> handed) : base(type) => this.handed = handed;

        public static List<string> Attach(WebBrowser browser)
        {
            // The engine is WebBrowserBase's non-public webHost field, and the proxy is typed to
            // that field's type so it can be assigned there.
            FieldInfo engine = typeof(WebBrowserBase).GetField("webHost", BindingFlags.NonPublic | BindingFlags.Instance);
            var handed = new List<string>();
            engine.SetValue(browser, new BrowserLog(engine.FieldType, handed).GetTransparentProxy());
            return handed;
        }

        public override IMessage Invoke(IMessage message)
        {
            // Every call on the proxy arrives here as a method-call message.
            var call = (IMethodCallMessage)message;
            Type type = ((MethodInfo)call.MethodBase).ReturnType;
            // Only string arguments are kept, in call order.
            handed.AddRange(call.Args.OfType<string>());
            // Interface results get another logging proxy so chained calls keep working; value
            // types get their default; void and other reference types get null.
            object value = type.IsInterface ? new BrowserLog(type, handed).GetTransparentProxy()
                : type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
            // The reply has no out-arguments and passes the call's context back unchanged.
            return new ReturnMessage(value, null, 0, call.LogicalCallContext, call);
        }
    }
}
