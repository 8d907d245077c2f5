/*
 * Tests of the embedded diagram editor, driven through a running IDE session. Each editing test
 * opens the diagram "Shop", drags Customer onto it with real X pointer events, then triggers an
 * action that prompts about unsaved changes. It then checks the prompt text, what the answer did
 * to the model file and the editor's state afterwards. EditingShop builds that shared setup,
 * Prompts scripts the dialog answers and Saved reads the persisted diagram objects straight from
 * the model XML. Mouse plays a drag as a queue of steps, one per timer tick, so the application's
 * own drag loop runs between them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.Linq;
using IdeHost;
using Vsip.VSIntegrate;
using Xunit;
using Pkg = Vsip.VSIntegrate.VSIntegrate;

namespace VSIntegrate.Tests
{
    /// <summary>J11: the embedded diagram editor, begun behind the licence check.</summary>
    [Collection("IDE")]
    public class DiagramEditorTests
    {
        /// <summary>
        /// Read through the view's static instance on every call rather than cached, so it is only
        /// valid once the edit-diagram view exists.
        /// </summary>
        private static AxEAViewer.AxDiagramView Editor => EAEditDiagramView.m_thisObj.m_Control.axDiagramView1;

        /// <summary>
        /// Looked up by view type, so every call returns the frame of the one edit-diagram view.
        /// </summary>
        private static WindowFrame Frame(Session session) => session.Ide.FrameOf(typeof(EAEditDiagramView));

        /// <summary>
        /// The type filter matters because the package "Shop" carries the same text; First throws
        /// if no such diagram is loaded.
        /// </summary>
        private static EATreeNode Diagram(string name) =>
            Pkg.theTreeView.m_Lookup.Values.First(n => n.Text == name && n.EANodeType == EATreeNode.EnumNodeType.ntDiagramNode);

        /// <summary>Clicks an item of the project view's tree menu with the node selected.</summary>
        private static void Click(string item, EATreeNode node)
        {
            // Selection is set first because the menu handlers act on the tree's selected node; a
            // field name that doesn't exist makes GetField return null and fails here at run time.
            Pkg.theTreeView.SelectedNode = node;
            ((ToolStripItem)typeof(EAProjectControl).GetField(item, BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(EAProjectControl.theInstance)).PerformClick();
        }

        /// <summary>The objects of the diagram "Shop" in the model file, by element id.</summary>
        private static int[] Saved(Session session) =>
            XDocument.Load(session.ModelPath).Descendants("Diagram").Single(d => (string)d.Attribute("name") == "Shop")
                .Elements("DiagramObject").Select(o => (int)o.Attribute("element")).ToArray();

        /// <summary>
        /// Runs a test on "Shop" opened from the tree menu with the class Customer dragged onto it
        /// from the tree; changes a failed test leaves are dropped so that the session closes unasked.
        /// </summary>
        private static void EditingShop(Action<Session> test)
        {
            // The session is disposed only after the finally below, so a still-modified diagram is
            // cleared before shutdown could raise a save prompt.
            using (var session = new Session())
            {
                Click("miEditDiagram", Diagram("Shop"));
                // The window must be on screen before the drag, because pointer positions are
                // computed in screen coordinates.
                session.Ide.Window.Show();
                EATreeNode customer = session.Node("Customer");
                // Scrolls the node into view so its Bounds lie inside the tree's client area,
                // where the pointer can press it.
                customer.EnsureVisible();
                // Starts five pixels into the node's row at half its height and ends at the
                // editor's centre; the drag waits until the editor reports a modification, which
                // is the proof the drop landed.
                Mouse.Drag(Pkg.theTreeView, new Point(customer.Bounds.X + 5, customer.Bounds.Y + customer.Bounds.Height / 2),
                    Editor, new Point(Editor.Width / 2, Editor.Height / 2), () => Editor.IsModified);
                try
                {
                    test(session);
                }
                finally
                {
                    // Only when still modified: tests whose prompts already saved or dropped the
                    // changes leave nothing to clear.
                    if (Editor.IsModified)
                        Editor.DiagramID = 0;
                }
            }
        }

        /// <summary>Runs the action answering the prompts it shows in order (any more with Cancel); each must hold the text.</summary>
        private static void Prompts(string text, Action action, params DialogResult[] answers)
        {
            // Each dialog takes the next answer in order, and three extra Cancels are padded on so
            // an unexpected prompt is answered instead of hanging; answers {Yes} gives the script
            // Yes, Cancel, Cancel, Cancel and expects exactly one recorded text.
            using (var dialogs = new Dialogs(answers.Concat(Enumerable.Repeat(DialogResult.Cancel, 3)).Select(Dialogs.Answer).ToArray()))
            {
                action();
                // Counting after the action catches both a missing prompt and any extra prompt
                // answered by the padding.
                Assert.Equal(answers.Length, dialogs.Texts.Count);
                Assert.All(dialogs.Texts, t => Assert.Contains(text, t));
            }
        }

        [Fact]
        public void DiagramOpensByDoubleClickAndFromTheTreeMenu()
        {
            using (var session = new Session())
            {
                Pkg.theTreeView.SelectedNode = Diagram("Shop");
                // Goes through the tree's own double-click handler on the selected node, the first
                // of the two opening paths under test.
                Pkg.theTreeView.ProcessDoubleClick();
                Assert.True(Frame(session).Shown);
                // The editor loads by the node's id, so its DiagramID must equal the tree node's
                // EANodeID.
                Assert.Equal(Diagram("Shop").EANodeID, Editor.DiagramID);
                // Both captions are the localized prefix and the diagram name, joined by one
                // space.
                Assert.Equal(LanguageMap.VIEW_EDIT_DIAGRAM + " Shop", EAEditDiagramView.m_thisObj.Caption);
                Assert.Equal(LanguageMap.VIEW_EDIT_DIAGRAM + " Shop", Frame(session).Caption);

                // Hidden first, so the menu path is seen to show the frame again rather than
                // finding it already shown.
                Frame(session).Hide();
                Click("miEditDiagram", Diagram("Shop"));
                Assert.True(Frame(session).Shown);
            }
        }

        [Fact]
        public void DroppedElementIsSavedWhenSwitchingToAnotherDiagram() => EditingShop(session =>
        {
            // Adds the diagram Needs to Requirements straight through the repository; the tree
            // doesn't list it until the model is reloaded.
            session.Repository.GetPackageByID(session.Node("Requirements").EANodeID).Diagrams.AddNew("Needs", "Requirements");
            Click("reloadUMLModel", (EATreeNode)Pkg.theTreeView.Nodes[0]);
            // The reload completes asynchronously, so the test pumps messages until Needs is in
            // the lookup.
            Samples.Pump(() => Pkg.theTreeView.m_Lookup.Values.Any(n => n.Text == "Needs"));
            // The reload itself saves nothing: the file still holds the three original objects, so
            // the drop is still unsaved.
            Assert.Equal(new[] { 7, 11, 15 }, Saved(session));

            // Switching diagram while modified prompts once, and Yes saves Shop before Needs
            // loads.
            Prompts(LanguageMap.DIAGRAM_MOD_SAVE, () => Click("miEditDiagram", Diagram("Needs")), DialogResult.Yes);
            // The dropped element is appended as a fourth object with element id 7, after the
            // original 7, 11 and 15.
            Assert.Equal(new[] { 7, 11, 15, 7 }, Saved(session));
            Assert.Equal(Diagram("Needs").EANodeID, Editor.DiagramID);
            // Needs is freshly loaded, so the flag is clear and EditingShop's cleanup has nothing
            // to do.
            Assert.False(Editor.IsModified);
        });

        [Fact]
        public void HidingThePaneAsksAndNoDropsTheChanges() => EditingShop(session =>
        {
            // No discards the drop: the file keeps its three objects and the editor is left with
            // no diagram (id 0).
            Prompts(LanguageMap.DIAGRAM_MOD_SAVE, () => Frame(session).Hide(), DialogResult.No);
            Assert.Equal(new[] { 7, 11, 15 }, Saved(session));
            Assert.Equal(0, Editor.DiagramID);
        });

        [Fact]
        public void ClosingTheSolutionAsksAndCancelKeepsItOpen() => EditingShop(session =>
        {
            Prompts(LanguageMap.DIAGRAM_MOD_SAVE, () =>
            {
                // The first close is answered Cancel: CloseSolution returns false and the unsaved
                // drop survives; the second is answered No and the close goes ahead.
                Assert.False(session.Ide.CloseSolution());
                Assert.True(Editor.IsModified);
                Assert.True(session.Ide.CloseSolution());
            }, DialogResult.Cancel, DialogResult.No);
            // Neither answer saved, so the file is unchanged.
            Assert.Equal(new[] { 7, 11, 15 }, Saved(session));
        });

        [Fact]
        public void OpeningInTheToolAsksFirstThenSavesAndHidesTheEditor() => EditingShop(session =>
        {
            Prompts(LanguageMap.CLOSE_DIAGRAM_BEFORE_EA, () =>
            {
                // Cancel on the first click leaves the editor modified and sends nothing; Yes on
                // the second click saves and hands the diagram to the tool.
                Click("editUMLDiagramToolStripMenuItem", Diagram("Shop"));
                Assert.True(Editor.IsModified);
                Click("editUMLDiagramToolStripMenuItem", Diagram("Shop"));
            }, DialogResult.Cancel, DialogResult.Yes);
            // The request reaches the tool's repository asynchronously, so the test pumps messages
            // until it appears.
            Samples.Pump(() => session.Repository.Requests.Any(r => r.Name == "OpenEA"));
            // Asks the tool to open diagram 6, which is Shop in this model.
            Assert.Equal("{Open=DGM;id=6;}", session.Repository.Requests.Single(r => r.Name == "OpenEA").Value);
            Assert.Equal(new[] { 7, 11, 15, 7 }, Saved(session));
            Assert.False(Frame(session).Shown);
        });

        [Fact]
        public void ReloadingTheModelAsksAndNoDropsTheChanges() => EditingShop(session =>
        {
            // Runs command 0x101 through the IDE; answering No leaves no diagram loaded and the
            // file unchanged.
            Prompts(LanguageMap.DIAGRAM_MOD_SAVE, () => session.Ide.RunCommand(0x101), DialogResult.No);
            Assert.Equal(0, Editor.DiagramID);
            Assert.Equal(new[] { 7, 11, 15 }, Saved(session));
        });

        [Fact]
        public void VersionControlItemsAskAndNoStopsTheCommand() => EditingShop(session =>
        {
            // The package Shop, not the diagram of the same name, because the version-control
            // items act on packages.
            EATreeNode shop = Pkg.theTreeView.m_Lookup.Values.First(n => n.Text == "Shop" && n.EANodeType == EATreeNode.EnumNodeType.ntPackageNode);
            // The first item, answered No, is stopped with the editor still modified; the second,
            // answered Yes, goes ahead and closes the diagram.
            Prompts(LanguageMap.DIAGRAM_MODIFIED, () =>
            {
                Click("checkOutToolStripMenuItem", shop);
                Assert.True(Editor.IsModified);
                Click("undoCheckOutToolStripMenuItem", shop);
            }, DialogResult.No, DialogResult.Yes);
            Samples.Pump(() => session.Repository.Requests.Any(r => r.Name == "Form"));
            // The request's SCC entry names the undo-checkout command, so only the second click
            // reached the tool.
            Assert.Equal("SccUndoCheckout", session.Repository.Requests.Single(r => r.Name == "Form")["SCC"]);
            Assert.Equal(0, Editor.DiagramID);
        });

        [Fact]
        public void WithAutoSaveOnTheDiagramIsSavedWithoutAsking()
        {
            // Each key is closed at once, as the package closes its own (Mono's registry drops a
            // path's cached values when any key to it is closed).
            const string path = @"SOFTWARE\Soltavex Systems\EA400\EA\OPTIONS";
            // The user's previous value is kept so the finally can restore it, or delete it if
            // there was none.
            object before;
            using (var options = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(path))
            {
                before = options.GetValue("DGM_AUTOSAVE");
                // Set before EditingShop starts the session, so the package sees auto-save on from
                // the beginning.
                options.SetValue("DGM_AUTOSAVE", 1);
            }
            try
            {
                EditingShop(session =>
                {
                    // No answers are scripted, so any prompt fails the count check; hiding must
                    // save silently.
                    Prompts("", () => Frame(session).Hide());
                    Assert.Equal(new[] { 7, 11, 15, 7 }, Saved(session));
                });
            }
            finally
            {
                // Restores the value even when the test fails, so later tests in the collection
                // see the original setting.
                using (var options = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(path))
                    if (before == null)
                        options.DeleteValue("DGM_AUTOSAVE");
                    else
                        options.SetValue("DGM_AUTOSAVE", before);
            }
        }
    }

    /// <summary>The X display's pointer, moved and pressed through the XTEST extension as a person would.</summary>
    internal static class Mouse
    {
        /// <summary>
        /// Passing IntPtr.Zero opens the display named by the DISPLAY environment variable.
        /// </summary>
        [DllImport("libX11.so.6")] private static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport("libX11.so.6")] private static extern int XFlush(IntPtr display);
        [DllImport("libX11.so.6")] private static extern int XCloseDisplay(IntPtr display);
        [DllImport("libXtst.so.6")] private static extern int XTestFakeMotionEvent(IntPtr display, int screen, int x, int y, ulong delay);
        /// <summary>
        /// Button 1 is the left button; press true sends a press and false a release.
        /// </summary>
        [DllImport("libXtst.so.6")] private static extern int XTestFakeButtonEvent(IntPtr display, uint button, bool press, ulong delay);

        /// <summary>
        /// Drags with the left button from one point of a control to a point of another, a step a
        /// tick: the drag runs its own message loop, and the points are read on screen only once
        /// the window is placed there.
        /// </summary>
        public static void Drag(Control source, Point from, Control target, Point to, Func<bool> dropped)
        {
            IntPtr display = XOpenDisplay(IntPtr.Zero);
            // Each queued step runs on one tick, 100 ms apart, so the application processes each
            // event before the next arrives.
            var steps = new Queue<Action>();
            // An empty first step lets one tick pass before the pointer moves.
            steps.Enqueue(() => { });
            // Screen points are computed when a step runs, not when it is queued, so window moves
            // between ticks are followed.
            steps.Enqueue(() => Move(display, source.PointToScreen(from)));
            steps.Enqueue(() => XTestFakeButtonEvent(display, 1, true, 0));
            // A 10-pixel move with the button held is the motion that lets the source start its
            // drag.
            steps.Enqueue(() => Move(display, source.PointToScreen(from + new Size(10, 0))));
            // The target answers the drag over the display's own protocol: the button is let go
            // only after a few moves over it.
            for (int i = 1; i <= 10; i++)
            {
                // Copied so each closure keeps its own step number instead of the loop variable's
                // final value.
                int step = i;
                steps.Enqueue(() =>
                {
                    Point a = source.PointToScreen(from), b = target.PointToScreen(to);
                    // Steps 1 to 4 each cover a further fifth of the way in integer steps, and
                    // steps 5 to 10 hover at the target shifted right by the step: with a=(0,0)
                    // and b=(100,50), step 2 gives (40,20) and step 7 gives (107,50).
                    Move(display, step < 5 ? a + new Size(step * (b.X - a.X) / 5, step * (b.Y - a.Y) / 5) : b + new Size(step, 0));
                });
            }
            steps.Enqueue(() => XTestFakeButtonEvent(display, 1, false, 0));
            // A Windows Forms timer ticks on the UI thread, so its steps run inside the message
            // pumping below.
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    if (steps.Count > 0)
                        steps.Dequeue()();
                    // Flushed on every tick so the X server receives the fake events at once, even
                    // on ticks after the queue is empty.
                    XFlush(display);
                };
                timer.Start();
                // Waits until every step has played and the caller's check sees the drop.
                Samples.Pump(() => steps.Count == 0 && dropped());
            }
            XCloseDisplay(display);
        }

        /// <summary>
        /// Screen -1 targets the current screen and delay 0 sends the event at once.
        /// </summary>
        private static void Move(IntPtr display, Point p) => XTestFakeMotionEvent(display, -1, p.X, p.Y, 0);
    }
}
