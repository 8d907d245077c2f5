using System;
using System.IO;
using Vsip.VSIntegrate.ApplicationDiagramImport;
using Xunit;

namespace VSIntegrate.Tests
{
    public class ApplicationDiagramImportTests
    {
        internal static string Data(string name) =>
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name);

        [Fact]
        public void ApplicationDiagramIsReadWhileOtherDiagramsAreRefused()
        {
            Assert.True(new VSModel().Load(Data("Sample.ad")));
            Assert.False(new VSModel().Load(Data("NotASolution.cd")));
        }
    }
}
