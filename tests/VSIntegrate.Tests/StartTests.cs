/*
 * Checks the package's start-up: it loads only when a solution opens, registers commands 0x101 and
 * 0x104 through 0x107, and opens its project view once a model file is added to the solution. The
 * view must hold a tree and a toolbar with items, and the 0x104 command's text switches from
 * attach to remove.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using IdeHost;
using Vsip.VSIntegrate;
using Xunit;

namespace VSIntegrate.Tests
{
    /// <summary>The package keeps its state in statics, so tests that drive the IDE run one at a time.</summary>
    [Collection("IDE")]
    public class StartTests
    {
        [Fact]
        public void PackageLoadsWithTheSolutionRegistersItsCommandsAndOpensTheProjectView()
        {
            string folder = Samples.Copy("Sample");
            using (var ide = new Ide(typeof(Vsip.VSIntegrate.VSIntegrate).Assembly.Location))
            {
                // Creating the host alone does not load the package.
                Assert.Null(ide.Package);
                Assert.True(ide.OpenSolution(Path.Combine(folder, "Sample.sln")));
                Assert.IsType<Vsip.VSIntegrate.VSIntegrate>(ide.Package);

                Assert.Equal(new[] { 0x101, 0x104, 0x105, 0x106, 0x107 }, ide.MenuCommands);
                Assert.Equal("UML Model Views", ide.CommandText(0x101));
                Assert.Equal(LanguageMap.ATTACH_UML_MODEL, ide.CommandText(0x104));

                // A model file added to the solution is displayed: the package opens its views.
                string model = Path.Combine(folder, "Model.eap");
                // An empty file with the .eap extension is enough to set off the views.
                File.WriteAllBytes(model, new byte[0]);
                ide.AddExistingItem(model);

                WindowFrame projectView = ide.FrameOf(typeof(EAProjectView));
                Assert.NotNull(projectView);
                Assert.True(projectView.Shown);
                Assert.Equal(LanguageMap.PROJECT_VIEW_TITLE, projectView.Caption);
                Assert.Single(Samples.Descendants(projectView.Content).OfType<EATreeView>());
                Assert.Contains(Samples.Descendants(projectView.Content).OfType<ToolStrip>(), t => t.Items.Count > 0);
                Assert.Equal(LanguageMap.REMOVE_UML_MODEL, ide.CommandText(0x104));

                ide.RunCommand(0x101);
                // Running 0x101 while the view is already open leaves it shown.
                Assert.True(projectView.Shown);
            }
        }
    }
}
