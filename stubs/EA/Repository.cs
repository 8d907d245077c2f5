// Stand-in for the modelling tool (its automation library), written from this package's calls:
// the application, its repository of one open model file, the model watcher and the project
// interface. The tool's own windows (dialogs, the licence key, its forum) are not rebuilt; the
// requests that would open them are recorded in RepositoryClass.Requests.

using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace EA
{
    public class AppClass : App
    {
        private readonly RepositoryClass repository = new RepositoryClass();

        public Repository Repository => repository;

        /// <summary>The port the web server listens on, 0 while it is not running.</summary>
        public int WebServerPort => repository.WebServerPort;

        /// <summary>Starts the web server on 127.0.0.1:port serving File= requests from webFileFolder; throws when the port is taken.</summary>
        public void InitWebServer(int port, string webFileFolder, string guid) => repository.StartWebServer(port, webFileFolder);
    }

    public partial class RepositoryClass : Repository
    {
        internal readonly object Sync = new object();
        private readonly List<ModelWatcherClass> watchers = new List<ModelWatcherClass>();
        private readonly List<ToolRequest> requests = new List<ToolRequest>();
        private Model model;
        private WebServer server;
        private bool batchAppend;

        /// <summary>Every web server request received (over HTTP or CWebServerSocket) and every licence call, oldest first.</summary>
        public IReadOnlyList<ToolRequest> Requests
        {
            get
            {
                lock (Sync)
                    return requests.ToArray();
            }
        }

        internal int WebServerPort => server?.Port ?? 0;

        internal void StartWebServer(int port, string webFileFolder)
        {
            lock (Sync)
            {
                server?.Stop();
                server = null;
                server = new WebServer(this, port, webFileFolder);
            }
        }

        /// <summary>The open model file as it was given to VSCCOpenFile, "" when none is open.</summary>
        public string ConnectionString => model?.Path ?? "";

        public int LibraryVersion => 850;

        public bool EnableCache { get; set; }

        public bool EnableUIUpdates { get; set; } = true;

        /// <summary>While set, changes are kept in memory; clearing it writes them to the model file.</summary>
        public bool BatchAppend
        {
            get => batchAppend;
            set
            {
                lock (Sync)
                {
                    batchAppend = value;
                    if (!value)
                        model?.SaveIfChanged();
                }
            }
        }

        public void Exit()
        {
            lock (Sync)
            {
                server?.Stop();
                server = null;
                CloseFile();
            }
        }

        public void CloseFile()
        {
            lock (Sync)
            {
                if (model == null)
                    return;
                model.SaveIfChanged();
                model.Closed = true;
                model = null;
                NotifyModel();
            }
        }

        /// <summary>Opens a model file, closing the one open; returns "" or "Error: ...".</summary>
        internal string Open(string path)
        {
            if (string.IsNullOrEmpty(path))
                return "Error: no model file given.";
            lock (Sync)
            {
                Model loaded;
                try
                {
                    loaded = Model.Load(this, path);
                }
                catch (Exception ex)
                {
                    return $"Error: {path} cannot be opened: {ex.Message}";
                }
                CloseFile();
                model = loaded;
                NotifyModel();
                return "";
            }
        }

        public Package GetPackageByGuid(string guid)
        {
            lock (Sync)
                return model?.Packages.FirstOrDefault(p => string.Equals(p.Guid, guid, StringComparison.OrdinalIgnoreCase));
        }

        public Package GetPackageByID(int packageID)
        {
            lock (Sync)
                return model?.Package(packageID);
        }

        /// <summary>An element, or a package's own element when given a package id.</summary>
        public Element GetElementByID(int elementID)
        {
            lock (Sync)
                return model?.Element(elementID);
        }

        public Method GetMethodByGuid(string guid)
        {
            lock (Sync)
                return model?.Methods.FirstOrDefault(m => string.Equals(m.Guid, guid, StringComparison.OrdinalIgnoreCase));
        }

        public Connector GetConnectorByID(int connectorID)
        {
            lock (Sync)
                return model?.Connectors.FirstOrDefault(c => c.ConnectorID == connectorID);
        }

        public Diagram GetDiagramByID(int diagramID)
        {
            lock (Sync)
                return model?.Diagram(diagramID);
        }

        public Project GetProjectInterface() => new ProjectClass(this);

        /// <summary>Nothing is drawn here and collections read the model live, so this only checks the diagram exists.</summary>
        public void ReloadDiagram(int diagramID)
        {
            lock (Sync)
            {
                if (OpenModel.Diagrams.All(d => d.DiagramID != diagramID))
                    throw new ArgumentException($"There is no diagram {diagramID}.");
            }
        }

        /// <summary>Has the watchers report the package (the whole model for 0) as changed.</summary>
        public void RefreshModelView(int packageID)
        {
            lock (Sync)
            {
                var package = OpenModel.Package(packageID);
                if (package == null)
                    NotifyModel();
                else
                    Notify(model, model.NodeType(package), packageID, packageID);
            }
        }

        /// <summary>The tool's search window is not rebuilt; the searches are only checked to be XML.</summary>
        public void AddDefinedSearches(string searchXml) => XDocument.Parse(searchXml);

        public ModelWatcher CreateModelWatcher()
        {
            lock (Sync)
            {
                var watcher = new ModelWatcherClass();
                watchers.Add(watcher);
                return watcher;
            }
        }

        /// <summary>
        /// The licence call. It always refuses: the value returned is no timestamp of the last
        /// minutes and no rights are given. A call with a window handle other than 10 asks for the
        /// licence key dialog, which is not rebuilt; every call is recorded.
        /// </summary>
        public int __TempDebug(int hwnd, DateTime timePatch, out int rights)
        {
            Record("__TempDebug", "{hwnd=" + hwnd + ";}");
            rights = 0;
            return 0;
        }

        public string CustomCommand(string className, string methodName, string parameters)
        {
            parameters = parameters ?? "";
            if (className == "CWebServerSocket")
                return System.Text.Encoding.UTF8.GetString(Serve(methodName, parameters).Body);
            var args = ToolRequest.Parse(parameters);
            lock (Sync)
            {
                try
                {
                    if (className == "Repository" && methodName == "VSCCOpenFile")
                        return Open(args.TryGetValue("FilePath", out string path) ? path : "");
                    if (model == null)
                        return "Error: no model is open.";
                    switch (className + "." + methodName)
                    {
                        case "Repository.GetAvailableMetatypes":
                            return string.Join(",", Model.ElementTypes);
                        case "Repository.GetMetatypesStereotypes":
                            return string.Join(",", model.Elements.Where(e => e.MetaType == args["type"] && e.Stereotype.Length > 0)
                                .Select(e => e.Stereotype).Distinct());
                        case "AddinManager.IsAddinLoaded":
                            return model.Addins.Contains(parameters.Trim()) ? "True" : "False";
                        case "SecManager.HasPermission":
                            return Flag(model.GrantedPermissions == null || model.GrantedPermissions.Contains(int.Parse(args["PermID"])));
                        case "VCManager.ModelUsesVC":
                            return Flag(model.Packages.Any(p => p.VCStatus != "csUncontrolled"));
                        case "VCManager.GetPackageVCStatus":
                            return model.Package(int.Parse(args["PkgID"]))?.VCStatus ?? $"Error: there is no package {args["PkgID"]}.";
                        case "VCManager.IsPrivateModel":
                            return Flag(model.PrivateModel);
                        case "VCManager.IsVCOffline":
                            return Flag(model.VCOffline);
                        case "CTeamServer.GetTeamServerConnection":
                            return new XElement("TSCONFIG", model.TeamServerName.Length == 0 ? null :
                                new XElement("SERVER", new XAttribute("name", model.TeamServerName), new XAttribute("url", model.TeamServerUrl))).ToString();
                        case "CTeamServer.SetTeamServerConnection":
                            SetTeamServerConnection(args);
                            return "";
                        case "CTeamServer.GetTFSFieldMappings":
                            return model.FieldMappings;
                        case "CTeamServer.SetTFSFieldMappings":
                            XElement.Parse(parameters);
                            model.FieldMappings = parameters;
                            model.Save();
                            return "";
                    }
                    return $"Error: unknown command {className}.{methodName}.";
                }
                catch (Exception ex)
                {
                    return "Error: " + ex.Message;
                }
            }
        }

        private static string Flag(bool value) => value ? "TRUE" : "FALSE";

        internal Model CurrentModel => model;

        private Model OpenModel => model ?? throw new InvalidOperationException("No model is open.");

        private void SetTeamServerConnection(IDictionary<string, string> args)
        {
            bool connect = args["Connect"] == "1";
            model.TeamServerName = connect ? args["TsName"] : "";
            model.TeamServerUrl = connect && args.TryGetValue("TsUrl", out string url) ? url : "";
            model.Save();
        }

        private void Record(string name, string value)
        {
            lock (Sync)
                requests.Add(new ToolRequest(name, value));
        }

        /// <summary>Tells the watchers a tree node changed; packageId is the package holding it (or the package itself).</summary>
        internal void Notify(Model changed, int nodeType, int id, int packageId)
        {
            var chain = new List<int>();
            for (var p = changed.Package(packageId); p != null; p = changed.Package(p.ParentID))
                chain.Insert(0, p.PackageID);
            foreach (var watcher in watchers)
                watcher.Add(nodeType, id, chain.ToArray());
        }

        private void NotifyModel()
        {
            foreach (var watcher in watchers)
                watcher.Add(0, 0, null);
        }
    }

    internal sealed class ModelWatcherClass : ModelWatcher
    {
        private readonly List<(int Type, int ID, int[] Chain)> changes = new List<(int, int, int[])>();

        internal void Add(int nodeType, int id, int[] chain)
        {
            lock (changes)
                changes.Add((nodeType, id, chain));
        }

        /// <summary>
        /// Reports what changed since the last call: one element or package, else the package
        /// holding all the changes, else (a model opened or closed) the whole model. Returns 0 and
        /// "" when nothing changed.
        /// </summary>
        public int GetRefreshXMI(out string xml)
        {
            lock (changes)
            {
                xml = "";
                if (changes.Count == 0)
                    return 0;
                var root = new XElement("ROOT", new XAttribute("RefreshType", "Model"));
                if (changes.All(c => c.Chain != null))
                {
                    var items = changes.Select(c => (c.Type, c.ID)).Distinct().ToList();
                    int depth = Enumerable.Range(0, changes.Min(c => c.Chain.Length))
                        .TakeWhile(i => changes.All(c => c.Chain[i] == changes[0].Chain[i])).Count();
                    if (items.Count == 1)
                        root = Refresh(items[0].Type == 4 || items[0].Type == 2 ? "Element" : "Package", items[0].Type, items[0].ID);
                    else if (depth > 0)
                        root = Refresh("Package", depth == 1 ? 0 : depth == 2 ? 1 : 3, changes[0].Chain[depth - 1]);
                }
                changes.Clear();
                xml = root.ToString(SaveOptions.DisableFormatting);
                return 1;
            }
        }

        private static XElement Refresh(string refreshType, int nodeType, int id) =>
            new XElement("ROOT", new XAttribute("RefreshType", refreshType),
                new XElement("ModelItem", new XAttribute("NodeID", id), new XAttribute("NodeType", nodeType)));
    }

    internal sealed class ProjectClass : Project
    {
        private readonly RepositoryClass repository;

        internal ProjectClass(RepositoryClass repository)
        {
            this.repository = repository;
        }

        /// <summary>The tool's own layout is not rebuilt: the objects stay where they are and the diagram is updated.</summary>
        public bool LayoutDiagramEx(string diagramGuid, int layoutStyle, int iterations, int layerSpacing, int columnSpacing, bool saveToDiagram)
        {
            lock (repository.Sync)
                return repository.CurrentModel?.Diagrams.FirstOrDefault(d => d.DiagramGUID == diagramGuid)?.Update() ?? false;
        }
    }

    /// <summary>A request the tool received, e.g. Name "Form", Value "{Dlg=RTF;hwnd=6699;pkg=5;}", this["pkg"] "5".</summary>
    public sealed class ToolRequest
    {
        private readonly Dictionary<string, string> args;

        internal ToolRequest(string name, string value)
        {
            Name = name;
            Value = value;
            args = Parse(value);
        }

        public string Name { get; }

        public string Value { get; }

        /// <summary>An argument of the value's {key=value;...} list, null when absent.</summary>
        public string this[string key] => args.TryGetValue(key, out string value) ? value : null;

        public override string ToString() => Name + "=" + Value;

        /// <summary>Reads "{key=value;key=value;}" (braces and the last ';' optional); keys ignore case.</summary>
        internal static Dictionary<string, string> Parse(string value)
        {
            var args = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string list = value.Trim();
            if (list.StartsWith("{"))
                list = list.Substring(1);
            if (list.EndsWith("}"))
                list = list.Substring(0, list.Length - 1);
            foreach (string part in list.Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq > 0)
                    args[part.Substring(0, eq).Trim()] = part.Substring(eq + 1);
            }
            return args;
        }
    }
}
