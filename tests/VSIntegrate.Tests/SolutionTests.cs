/*
 * Tests the solution-level behaviour of the package: attaching and removing the model file through
 * command 0x104, reading a solution when it opens, and what removing a project, removing the model
 * file or closing the solution undoes. Each test runs an IdeHost Ide, directly or inside a
 * Session, and answers the dialogs that a command opens through the handlers given to Dialogs, in
 * the order the dialogs appear. Most of the checks read the package's static state, such as the
 * attached model path, the project map and the tree, plus the text the command shows next.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using IdeHost;
using Vsip.VSIntegrate;
using Xunit;
using Pkg = Vsip.VSIntegrate.VSIntegrate;

namespace VSIntegrate.Tests
{
    [Collection("IDE")]
    public class SolutionTests
    {
        /// <summary>Clicks a button of the dialog once its modal loop runs again (a click may open another dialog).</summary>
        static Action<Form> Click(string button) => form =>
            form.BeginInvoke(new Action(() => Samples.Descendants(form).OfType<Button>().Single(b => b.Name == button).PerformClick()));

        /// <summary>Types the file name into an open or save file dialog and accepts it.</summary>
        static Action<Form> FileName(string path) => form =>
        {
            // Matches the exact ComboBox type with DropDown style, so derived combo boxes and
            // drop-down lists on the file dialog are skipped and only the file name box is filled
            // in.
            Samples.Descendants(form).OfType<ComboBox>().Single(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
            // The accept button is clicked through BeginInvoke, after the dialog's modal loop has
            // started, which is the same reason given for Click.
            form.BeginInvoke(new Action(() => form.AcceptButton.PerformClick()));
        };

        [Fact]
        public void ModelIsRemovedThroughTheMenuCommandAndANewOneAttachedAsksForTheModelWizard()
        {
            // The new model starts from the base model beside the tool, which the IDE registers.
            using (var session = new Session())
            using (var d = new Dialogs(Dialogs.Answer(DialogResult.Yes), Click("btnCreate"), FileName(Path.Combine(session.Folder, "New.eap"))))
            {
                session.Ide.RunCommand(0x104);
                // The question names the model file being removed.
                Assert.Contains(string.Format(LanguageMap.ARE_YOU_SURE_YOU_WANT_TO_REMOVE, session.ModelPath), d.Texts.Single());
                Assert.Null(Pkg.theSolution.AttachedEAP());
                // Removing only detaches the model; the file stays on disk.
                Assert.True(File.Exists(session.ModelPath));
                // The command's text changes to match its next action.
                Assert.Equal(LanguageMap.ATTACH_UML_MODEL, session.Ide.CommandText(0x104));

                // The same command now attaches a model, and the create path leads to the file
                // dialog answered with New.eap.
                session.Ide.RunCommand(0x104);
                Assert.Equal(Path.Combine(session.Folder, "New.eap"), Pkg.theSolution.AttachedEAP());
                Assert.Equal(LanguageMap.REMOVE_UML_MODEL, session.Ide.CommandText(0x104));
                // Behind the licence check, as the Session loads its model.
                typeof(EALoader).GetMethod("LoadEAFile", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Pkg.theLoader, null);
                // Waits until the package asks the model for its MODELWIZARD form.
                Samples.Pump(() => session.Repository.Requests.Any(r => r.Name == "Form" && r["Dlg"] == "MODELWIZARD"));
            }
        }

        [Fact]
        public void AnExistingModelFileIsAttached()
        {
            string folder = Samples.Copy("Sample");
            // The host is given the package assembly's location; the package itself is loaded only
            // when a solution opens.
            using (var ide = new Ide(typeof(Pkg).Assembly.Location))
            using (new Dialogs(Click("btnOpen"), FileName(Path.Combine(folder, "Sample.eap"))))
            {
                Assert.True(ide.OpenSolution(Path.Combine(folder, "Sample.sln")));
                // With no model attached, the command opens the choice form; btnOpen and then the
                // file name pick the existing Sample.eap.
                ide.RunCommand(0x104);
                Assert.Equal(Path.Combine(folder, "Sample.eap"), Pkg.theSolution.AttachedEAP());
                Assert.Equal(LanguageMap.REMOVE_UML_MODEL, ide.CommandText(0x104));
            }
        }

        [Fact]
        public void AttachingIsRefusedWhileTheSolutionHoldsSeveralModelFiles()
        {
            string sln = IdeTests.SolutionWith("One.eap", "Two.eap");
            using (var ide = new Ide(typeof(Pkg).Assembly.Location))
            using (var d = new Dialogs(Dialogs.Answer(DialogResult.Yes), Dialogs.Answer(DialogResult.Cancel)))
            {
                Assert.True(ide.OpenSolution(sln));
                Assert.Equal(LanguageMap.ATTACH_UML_MODEL, ide.CommandText(0x104));
                ide.RunCommand(0x104);
                // No message at all: with two model files the command shows nothing.
                Assert.Empty(d.Texts);

                // One left is the model; once it is removed too, attaching is offered again.
                ide.RemoveItem(Path.Combine(Path.GetDirectoryName(sln), "One.eap"));
                // The first run removes the remaining model, which is answered Yes; the second run
                // offers to attach one, which is answered Cancel, so two texts are collected.
                ide.RunCommand(0x104);
                ide.RunCommand(0x104);
                Assert.Equal(2, d.Texts.Count);
            }
        }

        [Fact]
        public void OpenedSolutionIsReadAndARemovedProjectLeavesItWhileNoModelIsConnected()
        {
            string sln = IdeTests.SolutionWith("Sample.eap");
            using (var ide = new Ide(typeof(Pkg).Assembly.Location))
            {
                Assert.True(ide.OpenSolution(sln));
                Assert.Equal("Sample", Pkg.theSolution.m_Projects.Values.Single().m_Project.Name);
                // The model path is the .eap file beside the solution file.
                Assert.Equal(Path.Combine(Path.GetDirectoryName(sln), "Sample.eap"), Pkg.theLoader.m_EAPFilePath);

                Assert.True(ide.RemoveProject("Sample"));
                // Removing the only project empties the project map, because no model is
                // connected.
                Assert.Empty(Pkg.theSolution.m_Projects);
            }
        }

        [Fact]
        public void RemovedProjectLosesItsLinkRemovedModelFileClearsTheViewsAndClosingDropsTheConnection()
        {
            using (var session = new Session())
            {
                EATreeNode shop = session.Node("Shop");
                Assert.True(Pkg.theSolution.m_Projects.Values.Single().CreateConnection(shop.m_Guid));
                // The link file's name is appended straight to the app data folder string.
                string link = VSSolution.GetAppDataFolder() + shop.m_Guid + ".xml";
                Assert.True(File.Exists(link));

                Assert.True(session.Ide.RemoveProject("Sample"));
                Assert.False(File.Exists(link));
                // Removing the linked project tells the model the package is disconnected
                // (Connect=0), naming it by GUID.
                Assert.Contains(session.Repository.Requests, r => r.Name == "SetMDGConnection" && r["Connect"] == "0" && r["PackageGuid"] == shop.m_Guid);
                Assert.Equal(4, shop.ImageIndex);
                Assert.Empty(Pkg.theSolution.m_Projects);

                // Removing the model file from the solution empties the tree and hides the project
                // view.
                session.Ide.RemoveItem(session.ModelPath);
                Assert.Empty(Pkg.theTreeView.Nodes);
                Assert.False(session.Ide.FrameOf(typeof(EAProjectView)).Shown);

                Assert.True(session.Ide.CloseSolution());
                // Closing the solution clears the static solution, empties the repository's
                // connection string and sets the web server port to 0.
                Assert.Null(Pkg.theSolution);
                Assert.Equal("", session.Repository.ConnectionString);
                Assert.Equal(0, session.App.WebServerPort);
            }
        }
    }
}
