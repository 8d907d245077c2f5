// Stands in for the Visual Studio IDE (written from this package's calls): building and running
// from the automation model (Solution.SolutionBuild, a project's ConfigurationManager), the
// debugger's Go, Break and Stop (DTE.Debugger), and commands raised by their GUID and id
// (DTE.Commands.Raise). They do what the IDE's menus do: build with dotnet, change the debugger's
// mode, open the class diagram of the Class View's selection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.VisualStudio.Shell.Interop;

namespace IdeHost
{
    [ComInterfaces(typeof(EnvDTE.SolutionBuild))]
    internal sealed class SolutionBuild
    {
        private readonly Ide ide;

        public SolutionBuild(Ide ide)
        {
            this.ide = ide;
        }

        /// <summary>Builds one project (by its unique name) in the configuration; waits only when asked.</summary>
        public void BuildProject(string solutionConfiguration, string projectUniqueName, bool waitForBuildToFinish)
        {
            Project project = ide.Solution.AllProjects.FirstOrDefault(p => !p.IsFolder && p.UniqueName == projectUniqueName)
                ?? throw new ArgumentException($"No project {projectUniqueName} in the solution.");
            ide.BeginBuild(project.FullName, solutionConfiguration);
            if (waitForBuildToFinish)
                ide.EndBuild();
        }

        /// <summary>
        /// Starts the startup project (the solution's first) without debugging: an application is run
        /// with dotnet; a class library cannot be started, which the IDE tells the user.
        /// </summary>
        public void Run()
        {
            Project project = ide.Solution.AllProjects.FirstOrDefault(p => !p.IsFolder)
                ?? throw new InvalidOperationException("The solution has no project to start.");
            string type = XDocument.Load(project.FullName).Descendants().FirstOrDefault(e => e.Name.LocalName == "OutputType")?.Value.Trim();
            if (!string.Equals(type, "Exe", StringComparison.OrdinalIgnoreCase) && !string.Equals(type, "WinExe", StringComparison.OrdinalIgnoreCase))
            {
                MessageBox.Show(ide.Window, "A project with an Output Type of Class Library cannot be started directly.",
                    "IDE", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("dotnet", $"run --project \"{project.FullName}\"")
            {
                UseShellExecute = false,
                CreateNoWindow = true,
            })?.Dispose();
        }
    }

    [ComInterfaces(typeof(EnvDTE.ConfigurationManager))]
    internal sealed class ConfigurationManager
    {
        /// <summary>The active configuration: Debug, as a new solution has it.</summary>
        public Configuration ActiveConfiguration { get; } = new Configuration("Debug");
    }

    [ComInterfaces(typeof(EnvDTE.Configuration))]
    internal sealed class Configuration
    {
        public Configuration(string name)
        {
            ConfigurationName = name;
        }

        public string ConfigurationName { get; }
    }

    /// <summary>The debugger as the Debug menu drives it: its mode changes and the advised sinks are told.</summary>
    [ComInterfaces(typeof(EnvDTE.Debugger))]
    internal sealed class DteDebugger
    {
        private readonly Ide ide;

        public DteDebugger(Ide ide)
        {
            this.ide = ide;
        }

        /// <summary>Starts debugging, or continues from break mode.</summary>
        public void Go(bool waitForBreakOrEnd) => ide.SetDebugMode(DBGMODE.DBGMODE_Run);

        public void Break(bool waitForBreakMode)
        {
            if (ide.DebugMode != DBGMODE.DBGMODE_Run)
                throw new InvalidOperationException("The debugger is not running.");
            ide.SetDebugMode(DBGMODE.DBGMODE_Break);
        }

        public void Stop(bool waitForDesignMode)
        {
            if (ide.DebugMode == DBGMODE.DBGMODE_Design)
                throw new InvalidOperationException("The debugger is not running.");
            ide.SetDebugMode(DBGMODE.DBGMODE_Design);
        }
    }

    [ComInterfaces(typeof(EnvDTE.Commands))]
    internal sealed class Commands
    {
        /// <summary>The IDE's own commands that can be raised, by command set and id.</summary>
        private static readonly Dictionary<(Guid, int), string> Known = new Dictionary<(Guid, int), string>
        {
            [(new Guid("{FB41A027-57C5-4F83-9508-C326DCE6D943}"), 10545)] = "View.ViewClassDiagram",
        };

        private readonly Dte dte;

        public Commands(Dte dte)
        {
            this.dte = dte;
        }

        public void Raise(string guid, int id, ref object customIn, ref object customOut)
        {
            if (!Known.TryGetValue((new Guid(guid), id), out string name))
                throw new NotImplementedException($"Commands.Raise({guid}, {id})");
            dte.ExecuteCommand(name, string.Empty);
        }
    }
}
