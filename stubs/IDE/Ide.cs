// Stands in for the Visual Studio IDE (written from this package's calls): loads the package from
// its assembly as an IDE loads a registered package, sites it once a solution is open, answers its
// services and raises its events. The menus of MainWindow call this class; so can tests.
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.Win32;

namespace IdeHost
{
    public sealed partial class Ide : System.IServiceProvider, IDisposable
    {
        /// <summary>The UI context that is active while a solution is open.</summary>
        private static readonly Guid SolutionExists = new Guid("{F1536EF8-92EC-443C-9ED7-FDADF150DA82}");

        private readonly string packageFolder;
        private readonly Type packageType;
        private readonly CommandTable commandTable;
        private readonly Dictionary<Type, object> services;
        private readonly VsSolution vsSolution;
        private readonly Debugger debugger = new Debugger();
        private readonly EditorRegistry editors = new EditorRegistry();
        private readonly Dte dte;
        private readonly Dictionary<Type, WindowFrame> toolFrames = new Dictionary<Type, WindowFrame>();
        private readonly List<Document> documents = new List<Document>();
        private readonly DteWindow solutionExplorer;
        private readonly StringBuilder buildOutput = new StringBuilder();
        private System.Diagnostics.Process build;
        private bool disposed;
        private readonly List<Action> uninstall = new List<Action>();

        /// <summary>Reads the package's registration from its assembly; the package loads with a solution.</summary>
        public Ide(string packageAssemblyPath)
        {
            Assembly assembly = Assembly.LoadFrom(Path.GetFullPath(packageAssemblyPath));
            packageFolder = Path.GetDirectoryName(new Uri(assembly.CodeBase).LocalPath);
            AppDomain.CurrentDomain.AssemblyResolve += ResolveFromPackageFolder;
            packageType = LoadableTypes(assembly).Single(t => typeof(Package).IsAssignableFrom(t) && t.IsDefined(typeof(PackageRegistrationAttribute), false));
            string vsct = Path.Combine(packageFolder, Path.GetFileNameWithoutExtension(assembly.Location) + ".vsct");
            if (packageType.IsDefined(typeof(ProvideMenuResourceAttribute), false))
                commandTable = File.Exists(vsct) ? CommandTable.Read(vsct)
                    : throw new FileNotFoundException($"The package has menus but no command table {vsct}.", vsct);

            Solution = new Solution(this);
            vsSolution = new VsSolution(Solution);
            dte = new Dte(this);
            services = new Dictionary<Type, object>
            {
                [typeof(EnvDTE.DTE)] = dte,
                [typeof(SVsSolution)] = vsSolution,
                [typeof(IVsSolution)] = vsSolution,
                [typeof(SVsUIShell)] = new UIShell(this),
                [typeof(SVsShellDebugger)] = debugger,
                [typeof(SVsRegisterEditors)] = editors,
                [typeof(IVsClassView)] = ClassView,
                [typeof(IVsObjBrowser)] = ObjectBrowser,
            };

            Window = new MainWindow(this, commandTable?.Buttons ?? new CommandTable.Button[0]);
            solutionExplorer = new DteWindow(EnvDTE.Constants.vsWindowKindSolutionExplorer, "Solution Explorer", Window.SolutionTree,
                new SolutionExplorerHierarchy(this), null, Window.ShowSolutionExplorer);
            MainDteWindow = new DteWindow(EnvDTE.Constants.vsWindowKindMainWindow, Window.Text, Window, null, null, Window.Activate);
            _ = Window.Handle; // made now, on this thread: the UI thread of the IDE's objects
            ComObject.Apartment = Window;
            Install(Registry.LocalMachine, $@"SOFTWARE\Microsoft\VisualStudio\{dte.Version}\InstalledProducts\Team Explorer", null);
            Install(Registry.ClassesRoot, @"CLSID\{3A9E4F92-8D27-495B-8B22-1D702B3F0C83}\LocalServer32", Path.Combine(packageFolder, "EA.dll"));
        }

        public MainWindow Window { get; }

        /// <summary>The package once loaded, else null.</summary>
        public Package Package { get; private set; }

        /// <summary>The ids of the package's commands on the Tools menu, as its command table lists them.</summary>
        public IReadOnlyList<int> MenuCommands => commandTable?.Buttons.Select(b => b.Id).ToList() ?? new List<int>();

        public bool IsBuilding => build != null;

        public DBGMODE DebugMode => debugger.Mode;

        internal Solution Solution { get; }

        internal DteWindow MainDteWindow { get; }

        internal DteEvents Events => dte.Events;

        /// <summary>The Solution Explorer's selection: the Solution, a Project or a ProjectItem.</summary>
        internal object Selection { get => selection; private set { selection = value; SelectionOwner = solutionExplorer; } }

        object System.IServiceProvider.GetService(Type serviceType) =>
            services.TryGetValue(serviceType, out object service) ? ComObject.Wrap(service) : null;

        /// <summary>Closes any open solution (false when that is refused), opens this one and then loads the package.</summary>
        public bool OpenSolution(string path)
        {
            if (!CloseSolution())
                return false;
            Solution.Open(path);
            Selection = Solution;
            Window.ShowSolution();
            foreach (Project project in Solution.AllProjects)
                foreach (IVsSolutionEvents sink in vsSolution.Sinks.All)
                    sink.OnAfterOpenProject(ComObject.Wrap<IVsHierarchy>(project.Hierarchy), 0);
            foreach (IVsSolutionEvents sink in vsSolution.Sinks.All)
                sink.OnAfterOpenSolution(null, 0);
            if (packageType.GetCustomAttributes<ProvideAutoLoadAttribute>().Any(a => a.LoadGuid == SolutionExists))
                LoadPackage();
            return true;
        }

        /// <summary>Asks the package first; false when it cancels. Open documents close with the solution.</summary>
        public bool CloseSolution()
        {
            if (!Solution.IsOpen)
                return true;
            foreach (IVsSolutionEvents sink in vsSolution.Sinks.All)
            {
                int cancel = 0;
                sink.OnQueryCloseSolution(null, ref cancel);
                if (cancel != 0)
                    return false;
            }
            foreach (Document document in documents.ToList())
                document.Frame.CloseFrame((uint)__FRAMECLOSE.FRAMECLOSE_PromptSave);
            foreach (IVsSolutionEvents sink in vsSolution.Sinks.All)
                sink.OnBeforeCloseSolution(null);
            foreach (Project project in Solution.AllProjects)
                foreach (IVsSolutionEvents sink in vsSolution.Sinks.All)
                    sink.OnBeforeCloseProject(ComObject.Wrap<IVsHierarchy>(project.Hierarchy), 0);
            Solution.Close();
            Selection = null;
            Window.ShowSolution();
            foreach (IVsSolutionEvents sink in vsSolution.Sinks.All)
                sink.OnAfterCloseSolution(null);
            return true;
        }

        /// <summary>Removes a project (or solution folder) from the solution; false when the package cancels.</summary>
        public bool RemoveProject(string name)
        {
            Project project = Solution.Find(name);
            var hierarchy = ComObject.Wrap<IVsHierarchy>(project.Hierarchy);
            foreach (IVsSolutionEvents sink in vsSolution.Sinks.All)
            {
                int cancel = 0;
                sink.OnQueryCloseProject(hierarchy, 1, ref cancel);
                if (cancel != 0)
                    return false;
            }
            foreach (IVsSolutionEvents sink in vsSolution.Sinks.All)
                sink.OnBeforeCloseProject(hierarchy, 1);
            Solution.RemoveProject(project);
            if (Selection == project)
                Selection = Solution;
            Window.ShowSolution();
            Events.SolutionEvents.RaiseProjectRemoved(project);
            return true;
        }

        /// <summary>Add Existing Item with the solution (or the named project) selected.</summary>
        public void AddExistingItem(string path, string projectName = null)
        {
            Select(projectName == null ? (object)Solution : Solution.Find(projectName));
            AddToSelection(path);
        }

        /// <summary>Removes the item of that file from its project or the solution; the file stays.</summary>
        public void RemoveItem(string path) =>
            RemoveItem(Solution.FindItem(path) ?? throw new ArgumentException($"{path} is not in the solution."));

        /// <summary>The command's state as the menu shows it, after the package's query handler ran.</summary>
        public CommandStatus QueryCommand(int id)
        {
            CommandTable.Button button = FindButton(id);
            MenuCommand command = FindCommand(button);
            if (Package == null)
                return new CommandStatus(button.Text, button.Visible, button.Enabled);
            if (command == null)
                return new CommandStatus(button.Text, false, false);
            _ = command.OleStatus;
            string text = (command as OleMenuCommand)?.Text;
            return new CommandStatus(string.IsNullOrEmpty(text) ? button.Text : text, command.Visible, command.Enabled);
        }

        public string CommandText(int id) => QueryCommand(id).Text;

        /// <summary>Runs the package's command, loading the package first if it is not loaded yet.</summary>
        public void RunCommand(int id)
        {
            CommandTable.Button button = FindButton(id);
            LoadPackage();
            MenuCommand command = FindCommand(button) ?? throw new InvalidOperationException($"The package has no command 0x{id:X}.");
            command.Invoke();
        }

        /// <summary>Builds the solution (dotnet build), raising OnBuildBegin and OnBuildDone; true when it succeeded.</summary>
        public bool Build()
        {
            BeginBuild();
            return EndBuild();
        }

        /// <summary>Raises OnBuildBegin and starts the build.</summary>
        public void BeginBuild() => BeginBuild(Solution.FullName, null);

        /// <summary>Raises OnBuildBegin and starts building the solution or a project, in a configuration or the default one.</summary>
        internal void BeginBuild(string target, string configuration)
        {
            if (!Solution.IsOpen)
                throw new InvalidOperationException("No solution is open.");
            if (build != null)
                throw new InvalidOperationException("A build is running.");
            Events.BuildEvents.RaiseBuildBegin();
            lock (buildOutput)
                buildOutput.Clear();
            build = new System.Diagnostics.Process
            {
                StartInfo = new ProcessStartInfo("dotnet", $"build \"{target}\"" + (configuration == null ? "" : $" -c {configuration}"))
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true,
                },
                EnableRaisingEvents = true,
            };
            build.OutputDataReceived += (s, e) => AppendBuildOutput(e.Data);
            build.ErrorDataReceived += (s, e) => AppendBuildOutput(e.Data);
            System.Diagnostics.Process started = build;
            build.Exited += (s, e) =>
            {
                if (Window.IsHandleCreated)
                    Window.BeginInvoke(new Action(() => { if (build == started) EndBuild(); }));
            };
            build.Start();
            build.BeginOutputReadLine();
            build.BeginErrorReadLine();
        }

        /// <summary>Waits for the build, shows its output and raises OnBuildDone; true when it succeeded.</summary>
        public bool EndBuild()
        {
            if (build == null)
                throw new InvalidOperationException("No build is running.");
            build.WaitForExit();
            bool succeeded = build.ExitCode == 0;
            build.Dispose();
            build = null;
            lock (buildOutput)
                Window.ShowOutput(buildOutput.ToString());
            Events.BuildEvents.RaiseBuildDone();
            return succeeded;
        }

        /// <summary>What the Debug menu does: the debugger enters the mode and tells its advised sinks.</summary>
        public void SetDebugMode(DBGMODE mode) => debugger.ChangeMode(mode);

        /// <summary>Opens a file as File > Open does: in the editor registered for its extension, else as text.</summary>
        public WindowFrame OpenFile(string path) => OpenDocument(path).Frame;

        /// <summary>Saves an open text document and raises DocumentSaved.</summary>
        public void SaveDocument(string path)
        {
            string full = Path.GetFullPath(path);
            Save(documents.FirstOrDefault(d => string.Equals(d.FullName, full, StringComparison.OrdinalIgnoreCase))
                ?? throw new ArgumentException($"{path} is not open."));
        }

        /// <summary>The frame of a tool window the package created, or null.</summary>
        public WindowFrame FrameOf(Type paneType) => toolFrames.TryGetValue(paneType, out WindowFrame frame) ? frame : null;

        /// <summary>The frame of an open document, or null.</summary>
        public WindowFrame DocumentFrame(string path) =>
            documents.FirstOrDefault(d => string.Equals(d.FullName, Path.GetFullPath(path), StringComparison.OrdinalIgnoreCase))?.Frame;

        /// <summary>What Help > About shows of the package: its official name, details and product id.</summary>
        public string AboutText()
        {
            LoadPackage();
            if (!(Package is IVsInstalledProduct product))
                return string.Empty;
            ErrorHandler.ThrowOnFailure(product.OfficialName(out string name));
            ErrorHandler.ThrowOnFailure(product.ProductDetails(out string details));
            ErrorHandler.ThrowOnFailure(product.ProductID(out string id));
            return name + Environment.NewLine + details + Environment.NewLine + id;
        }

        /// <summary>Closes the solution, the package and the main window, as the IDE does on exit.</summary>
        public void Dispose()
        {
            Shutdown();
            if (!Window.IsDisposed)
                Window.Dispose();
            // The tool windows go with the IDE, hidden ones too (their timers stop).
            foreach (WindowFrame frame in toolFrames.Values)
                frame.Page.Dispose();
        }

        /// <summary>Closes the solution and then the package (SetSite(null)).</summary>
        internal void Shutdown()
        {
            if (disposed)
                return;
            disposed = true;
            if (build != null)
                EndBuild();
            CloseSolution();
            Package?.SetSite(null);
            Package = null;
            AppDomain.CurrentDomain.AssemblyResolve -= ResolveFromPackageFolder;
            uninstall.ForEach(remove => remove());
            if (ComObject.Apartment == Window)
                ComObject.Apartment = null;
        }

        /// <summary>
        /// The IDE comes with its team client, registered as installed where the IDE's installed
        /// products are: HKLM\SOFTWARE\Microsoft\VisualStudio\&lt;version&gt;\InstalledProducts\Team Explorer
        /// (under Mono a file store, /etc/mono/registry, writable by root); and with the modelling
        /// tool's stand-in beside the package, registered as the tool's COM server (HKCR
        /// CLSID\{...}\LocalServer32, the executable the tool's base model lies beside). What this
        /// IDE added is removed again when it shuts down; a key that was there before is left alone.
        /// </summary>
        private void Install(RegistryKey root, string key, string value)
        {
            string installedKey = null;
            string[] parts = key.Split('\\');
            for (int i = 1; i <= parts.Length && installedKey == null; i++)
            {
                using (RegistryKey existing = root.OpenSubKey(string.Join("\\", parts, 0, i)))
                    if (existing == null)
                        installedKey = string.Join("\\", parts, 0, i);
            }
            if (installedKey == null)
                return;
            using (RegistryKey installed = root.CreateSubKey(key))
                if (value != null)
                    installed.SetValue("", value);
            uninstall.Add(() => root.DeleteSubKeyTree(installedKey, false));
        }

        internal void LoadPackage()
        {
            if (Package != null)
                return;
            Package = (Package)Activator.CreateInstance(packageType, true);
            Package.SetSite(this);
        }

        /// <summary>IVsUIShell.CreateToolWindow: the frame goes where the package registered the tool window.</summary>
        internal WindowFrame CreateToolFrame(ToolWindowPane pane, string caption)
        {
            var registration = packageType.GetCustomAttributes<ProvideToolWindowAttribute>().FirstOrDefault(a => a.ToolType == pane.GetType());
            var content = pane.Window as Control ?? throw new InvalidOperationException($"{pane.GetType().Name} has no window to show.");
            var frame = new WindowFrame(Window, pane, content, caption, registration?.Style == VsDockStyle.MDI);
            toolFrames[pane.GetType()] = frame;
            return frame;
        }

        internal List<DteWindow> Windows() =>
            new[] { solutionExplorer, ClassView.Window, OutputWindow }.Concat(documents.Select(d => d.Window)).ToList();

        internal void Select(object node)
        {
            Selection = node;
            Window.SelectNode(node);
        }

        internal void SelectionChanged(object node) => Selection = node;

        /// <summary>ItemOperations.AddExistingItem: to the selected project, else to the selected solution folder or Solution Items.</summary>
        internal ProjectItem AddToSelection(string path)
        {
            if (!Solution.IsOpen)
                throw new InvalidOperationException("No solution is open.");
            Project project = Selection as Project ?? (Selection as ProjectItem)?.ContainingProject;
            ProjectItem item;
            if (project == null || project.IsFolder)
            {
                item = Solution.AddSolutionItem(project, path);
                Window.ShowSolution();
                Events.SolutionItemsEvents.RaiseItemAdded(item);
            }
            else
            {
                item = project.AddFile(path);
                Window.ShowSolution();
                Events.ProjectItemsEvents.RaiseItemAdded(item);
            }
            return item;
        }

        internal void RemoveItem(ProjectItem item)
        {
            if (item.ContainingProject.IsFolder)
            {
                Solution.RemoveSolutionItem(item);
                Window.ShowSolution();
                Events.SolutionItemsEvents.RaiseItemRemoved(item);
            }
            else
            {
                item.ContainingProject.RemoveFile(item);
                Window.ShowSolution();
                Events.ProjectItemsEvents.RaiseItemRemoved(item);
            }
        }

        /// <summary>Opens a document: the package's editor for an extension it registered, else a text window.</summary>
        internal Document OpenDocument(string path)
        {
            string full = Path.GetFullPath(path);
            Document document = documents.FirstOrDefault(d => string.Equals(d.FullName, full, StringComparison.OrdinalIgnoreCase));
            if (document == null)
            {
                if (!File.Exists(full))
                    throw new FileNotFoundException($"{full} does not exist.", full);
                var registration = packageType.GetCustomAttributes<ProvideEditorExtensionAttribute>()
                    .FirstOrDefault(a => string.Equals(a.Extension, Path.GetExtension(full), StringComparison.OrdinalIgnoreCase));
                document = registration == null ? OpenText(full) : OpenInEditor(full, registration.FactoryType.GUID);
                documents.Add(document);
                document.Frame.FrameClosed += (s, e) => Close(document);
            }
            document.Frame.Show();
            return document;
        }

        internal void SaveActiveDocument()
        {
            Document document = documents.FirstOrDefault(d => Window.IsActiveDocument(d.Frame.Page));
            if (document != null)
                Save(document);
        }

        internal void CloseActiveDocument() =>
            documents.FirstOrDefault(d => Window.IsActiveDocument(d.Frame.Page))?.Frame.CloseFrame((uint)__FRAMECLOSE.FRAMECLOSE_PromptSave);

        private Document OpenText(string full)
        {
            var text = new TextBox
            {
                Multiline = true,
                ScrollBars = ScrollBars.Both,
                WordWrap = false,
                AcceptsTab = true,
                Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 9),
                Text = File.ReadAllText(full),
            };
            return new Document(this, full, text, text, Path.GetFileName(full));
        }

        /// <summary>The IDE loads the package that registered the editor, then asks the factory for a view.</summary>
        private Document OpenInEditor(string full, Guid editor)
        {
            LoadPackage();
            IVsEditorFactory factory = editors.Find(editor) ?? throw new InvalidOperationException($"No editor factory {editor:B} is registered.");
            Guid primaryView = Guid.Empty;
            ErrorHandler.ThrowOnFailure(factory.MapLogicalView(ref primaryView, out string physicalView));
            ErrorHandler.ThrowOnFailure(factory.CreateEditorInstance((uint)__VSCREATEEDITORFLAGS.CEF_OPENFILE, full, physicalView, null,
                (uint)VSConstants.VSITEMID.Nil, IntPtr.Zero, out IntPtr viewPointer, out IntPtr dataPointer, out string caption,
                out Guid commandUI, out int flags));
            object view = Marshal.GetObjectForIUnknown(viewPointer);
            Marshal.Release(viewPointer);
            if (dataPointer != IntPtr.Zero)
                Marshal.Release(dataPointer);
            var content = (view as ToolWindowPane)?.Window as Control
                ?? throw new InvalidOperationException($"The editor's view {view.GetType().Name} has no window.");
            return new Document(this, full, view, content, Path.GetFileName(full) + caption);
        }

        private void Save(Document document)
        {
            if (!(document.View is TextBox text))
                return;
            File.WriteAllText(document.FullName, text.Text);
            Events.DocumentEvents.RaiseDocumentSaved(document);
        }

        private void Close(Document document)
        {
            documents.Remove(document);
            (document.View as IDisposable)?.Dispose();
        }

        private CommandTable.Button FindButton(int id) =>
            commandTable?.Buttons.FirstOrDefault(b => b.Id == id) ?? throw new ArgumentException($"The package's command table has no command 0x{id:X}.");

        private MenuCommand FindCommand(CommandTable.Button button)
        {
            var commands = (IMenuCommandService)((System.IServiceProvider)Package)?.GetService(typeof(IMenuCommandService));
            return commands?.FindCommand(new CommandID(button.Guid, button.Id));
        }

        private void AppendBuildOutput(string line)
        {
            if (line == null)
                return;
            lock (buildOutput)
                buildOutput.AppendLine(line);
        }

        /// <summary>
        /// The package's own dependencies load from the folder it was installed in (where it was
        /// loaded from: a test runner may run a shadow copy of it), as the IDE's binding path for
        /// an installed package has them.
        /// </summary>
        private Assembly ResolveFromPackageFolder(object sender, ResolveEventArgs args)
        {
            string file = Path.Combine(packageFolder, new AssemblyName(args.Name).Name + ".dll");
            return File.Exists(file) ? Assembly.LoadFrom(file) : null;
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }
    }

    /// <summary>A command's menu item as the IDE shows it.</summary>
    public sealed class CommandStatus
    {
        public CommandStatus(string text, bool visible, bool enabled)
        {
            Text = text;
            Visible = visible;
            Enabled = enabled;
        }

        public string Text { get; }
        public bool Visible { get; }
        public bool Enabled { get; }
    }
}
