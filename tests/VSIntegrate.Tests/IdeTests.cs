/*
 * Tests the package inside a hosted IDE without a model tool session: a model view loading until
 * its connection failure, opening a model file in its editor, the About box and build and debug
 * mode notifications. SolutionWith gives each test a fresh copy of the sample solution, with the
 * given model files listed under Solution Items.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using IdeHost;
using Microsoft.VisualStudio.Shell.Interop;
using Vsip.VSIntegrate;
using Xunit;
using Pkg = Vsip.VSIntegrate.VSIntegrate;

namespace VSIntegrate.Tests
{
    [Collection("IDE")]
    public class IdeTests
    {
        /// <summary>A copy of the sample solution holding these model files (copies of its model) in Solution Items.</summary>
        internal static string SolutionWith(params string[] models)
        {
            string folder = Samples.Copy("Sample");
            // Only names that don't exist yet are copied from Sample.eap, so the sample model
            // itself is kept as it is.
            foreach (string model in models.Where(m => !File.Exists(Path.Combine(folder, m))))
                File.Copy(Path.Combine(folder, "Sample.eap"), Path.Combine(folder, model));
            // Appends a solution-folder project with a new GUID on every call, listing each model
            // name as both key and path.
            File.AppendAllText(Path.Combine(folder, "Sample.sln"), $"Project(\"{{2150E333-8FDC-42A3-9474-1A3956D46DE8}}\") = \"Solution Items\", \"Solution Items\", \"{{{Guid.NewGuid()}}}\"\r\n"
                + "\tProjectSection(SolutionItems) = preProject\r\n" + string.Concat(models.Select(m => $"\t\t{m} = {m}\r\n")) + "\tEndProjectSection\r\nEndProject\r\n");
            return Path.Combine(folder, "Sample.sln");
        }

        /// <summary>
        /// Polls for a single root node with this text, checking for null first because the tree
        /// may not exist yet when polled.
        /// </summary>
        static bool TreeShows(string text) => Pkg.theTreeView != null && Pkg.theTreeView.Nodes.Count == 1 && Pkg.theTreeView.Nodes[0].Text == text;

        [Fact]
        public void ModelViewsShowTheProgressAndEndAtTheConnectFailureWithoutTheTool()
        {
            using (var ide = new Ide(typeof(Pkg).Assembly.Location))
            {
                Assert.True(ide.OpenSolution(SolutionWith("Sample.eap")));
                ide.Window.Show();      // on screen, as a user has it: the views' Load handlers run
                // Running command 0x101 must bring up the project view, as the next assert checks.
                ide.RunCommand(0x101);
                Assert.True(ide.FrameOf(typeof(EAProjectView)).Shown);
                // The tree must first show the connecting text and then the failure text, in that
                // order.
                Samples.Pump(() => TreeShows(LanguageMap.CONNECTING));
                Samples.Pump(() => TreeShows(LanguageMap.UNKNOWN_ERROR_OCCURRED));
                Assert.Null(Pkg.theEARepository);
                Assert.False(Pkg.theLoader.m_bIsLicensed);
            }
        }

        [Fact]
        public void OpeningAModelFileShowsItsEditorAndHasTheLoaderDisplayThatModel()
        {
            // No models are listed, so the model is opened directly by its path.
            string sln = SolutionWith(), model = Path.Combine(Path.GetDirectoryName(sln), "Sample.eap");
            using (var ide = new Ide(typeof(Pkg).Assembly.Location))
            {
                Assert.True(ide.OpenSolution(sln));
                ide.Window.Show();
                WindowFrame editor = ide.OpenFile(model);
                Assert.IsType<EAView>(editor.View);
                Assert.True(editor.Shown && ide.FrameOf(typeof(EAProjectView)).Shown);
                Assert.Equal(model, Pkg.theLoader.m_EAPFilePath);
            }
        }

        [Fact]
        public void ProductDetailsAndTheAboutBoxNameTheProduct()
        {
            // Every dialog shown is answered by clicking its button named btnEnterKey, found among
            // the form's descendants.
            using (var session = new Session())
            using (var d = new Dialogs(form => Samples.Descendants(form).OfType<Button>().Single(b => b.Name == "btnEnterKey").PerformClick()))
            {
                string[] about = session.Ide.AboutText().Split(new[] { Environment.NewLine }, StringSplitOptions.None);
                Assert.Equal(3, about.Count(line => line.Trim().Length > 0));
                Assert.Equal("Version " + typeof(Pkg).Assembly.GetName().Version.ToString(3), about[2]);

                // Unlicensed, Enter Key opens the tool's key dialog; its stand-in still refuses.
                Pkg.theLoader.m_bIsLicensed = false;
                Pkg.theTreeView.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Name == "aboutToolStripMenuItem").PerformClick();
                // The About dialog text names the product as the first line of the IDE's About
                // text, and the next assert finds the full four-part version in it.
                Assert.Contains(LanguageMap.ABOUT + " " + about[0], d.Texts.Single());
                Assert.Contains(typeof(Pkg).Assembly.GetName().Version.ToString(), d.Texts.Single());
                // Clicking Enter Key sends a __TempDebug request carrying the IDE window's handle.
                Assert.Contains(session.Repository.Requests, r => r.Name == "__TempDebug" && r["hwnd"] == session.Ide.Window.Handle.ToString());
                Assert.False(Pkg.theLoader.m_bIsLicensed);
            }
        }

        [Fact]
        public void BuildAndDebuggerModesReachThePackage()
        {
            using (var ide = new Ide(typeof(Pkg).Assembly.Location))
            {
                Assert.True(ide.OpenSolution(SolutionWith()));
                ide.BeginBuild();
                // Each IDE notification must flip the package's flag both ways.
                Assert.True(Pkg.thePackage.IsBuilding());
                ide.EndBuild();
                Assert.False(Pkg.thePackage.IsBuilding());
                ide.SetDebugMode(DBGMODE.DBGMODE_Break);
                Assert.True(Pkg.thePackage.IsDebugging());
                ide.SetDebugMode(DBGMODE.DBGMODE_Design);
                Assert.False(Pkg.thePackage.IsDebugging());
            }
        }
    }
}
