// Stand-in for the modelling tool (its web server), written from this package's calls.
// http://127.0.0.1:<port>/<name>=<value> and CustomCommand("CWebServerSocket", name, value) answer
// the same requests from the open model: ModelTree, ModelTreeX, ModelBranch, ModelElement (tree XML,
// containers always with their children), Diagram and Element (pages), File (from the web folder),
// CodeCommand (AddPkg adds a package, the others are recorded and answered with the branch),
// SetMDGConnection and SetTeamServerConnection (kept in the model). Requests for the tool's own
// windows (OpenEA, Form, ForumTree, EACallback, Search) are recorded and answered as the window
// closes: OpenEA and Form with __ERROR= when an item they name is not in the model, the dialogs
// that add to the model (Dlg=NEW...) with REFRESHPARENT, the others with nothing.

using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace EA
{
    internal sealed class WebServer
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly RepositoryClass repository;
        internal readonly int Port;
        internal readonly string Folder;

        /// <summary>Listens on 127.0.0.1:port; throws when the port is taken.</summary>
        internal WebServer(RepositoryClass repository, int port, string folder)
        {
            this.repository = repository;
            Port = port;
            Folder = (folder ?? "").Replace('\\', Path.DirectorySeparatorChar);
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            try
            {
                listener.Start();
            }
            catch
            {
                listener.Close();
                throw;
            }
            new Thread(Listen) { IsBackground = true, Name = "Model web server " + port }.Start();
        }

        internal void Stop() => listener.Close();

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;     // stopped
                }
                var response = context.Response;
                try
                {
                    string request = Uri.UnescapeDataString(context.Request.RawUrl.TrimStart('/'));
                    int eq = request.IndexOf('=');
                    var reply = eq < 0 ? repository.Serve(request, "") : repository.Serve(request.Substring(0, eq), request.Substring(eq + 1));
                    response.StatusCode = reply.Status;
                    response.ContentType = reply.ContentType;
                    response.ContentLength64 = reply.Body.Length;
                    response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
                }
                catch (Exception)
                {
                    // the client went away
                }
                finally
                {
                    response.Close();
                }
            }
        }
    }

    internal sealed class WebReply
    {
        internal byte[] Body;
        internal string ContentType = "text/plain; charset=utf-8";
        internal int Status = 200;

        internal static WebReply Text(string text, string contentType = "text/plain; charset=utf-8") =>
            new WebReply { Body = Encoding.UTF8.GetBytes(text), ContentType = contentType };
    }

    public partial class RepositoryClass
    {
        private static readonly string[] VCStatuses =
            { "csUncontrolled", "csCheckedIn", "csIGotIt", "csHesGotIt", "csOfflineIGotIt", "csOfflineIAintGotIt", "csXMIControlled" };

        /// <summary>Answers a web server request, e.g. name "ModelBranch", value "12".</summary>
        internal WebReply Serve(string name, string value)
        {
            lock (Sync)
            {
                Record(name, value);
                try
                {
                    return Answer(name, value);
                }
                catch (Exception ex)
                {
                    return WebReply.Text("__ERROR=" + ex.Message);
                }
            }
        }

        private WebReply Answer(string name, string value)
        {
            switch (name)
            {
                case "File":
                    return ServeFile(value);
                case "OpenEA":
                case "Form":
                    return WebReply.Text(WindowReply(ToolRequest.Parse(value)));
                case "ForumTree":
                case "EACallback":
                case "Search":
                    return WebReply.Text("");
            }
            if (model == null)
                return name == "ModelTree" || name == "ModelTreeX" ? Xml(null) : WebReply.Text("__ERROR=No model is open.");
            var args = ToolRequest.Parse(value);
            switch (name)
            {
                case "ModelTree":
                    return Xml(model.Root);
                case "ModelTreeX":
                    string error = model.ChangedOnDisk ? Open(model.Path) : "";
                    return error.Length > 0 ? WebReply.Text("__ERROR=" + error) : Xml(model.Root);
                case "ModelBranch":
                    return Xml(model.Package(int.Parse(value)));
                case "ModelElement":
                    return Xml(model.Elements.FirstOrDefault(e => e.ElementID == int.Parse(value)));
                case "Diagram":
                    return DiagramPage(int.Parse(value));
                case "Element":
                    return ElementPage(int.Parse(value));
                case "CodeCommand":
                    int id = int.Parse(args["id"]);
                    if (args["cmd"] != "AddPkg")
                        return Xml((object)model.Package(id) ?? model.Elements.FirstOrDefault(e => e.ElementID == id));
                    var parent = model.Package(id) ?? throw new ArgumentException($"There is no package {id}.");
                    if (!args.TryGetValue("name", out string packageName) || packageName.Length == 0)
                        throw new ArgumentException("No package name given.");
                    model.AddPackage(id, packageName);
                    return Xml(parent);
                case "SetMDGConnection":
                    var package = model.Packages.FirstOrDefault(p => string.Equals(p.Guid, args["PackageGuid"], StringComparison.OrdinalIgnoreCase))
                        ?? throw new ArgumentException($"There is no package {args["PackageGuid"]}.");
                    package.MdgConnected = args["Connect"] == "1";
                    model.CommitPackage(package.PackageID);
                    return WebReply.Text("");
                case "SetTeamServerConnection":
                    SetTeamServerConnection(args);
                    return WebReply.Text("");
            }
            return WebReply.Text("__ERROR=Unknown request " + name);
        }

        private string WindowReply(System.Collections.Generic.IDictionary<string, string> args)
        {
            foreach (string key in new[] { "id", "pid", "pkg" })
                if (args.TryGetValue(key, out string id) && id != "0" && !(model?.Exists(int.Parse(id)) ?? false))
                    return $"__ERROR=There is no item {id} in the model.";
            return args.TryGetValue("Dlg", out string dialog) && dialog.StartsWith("NEW") ? "REFRESHPARENT" : "";
        }

        private WebReply ServeFile(string name)
        {
            name = name.Replace('\\', '/');
            string folder = server?.Folder ?? "";
            string path = Path.Combine(folder, name.Replace('/', Path.DirectorySeparatorChar));
            if (folder.Length == 0 || Path.IsPathRooted(name) || name.Split('/').Contains("..") || !File.Exists(path))
                return new WebReply { Body = Encoding.UTF8.GetBytes("__ERROR=File not found: " + name), Status = 404 };
            string type;
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".html": case ".htm": type = "text/html; charset=utf-8"; break;
                case ".css": type = "text/css"; break;
                case ".js": type = "application/javascript"; break;
                case ".png": type = "image/png"; break;
                case ".gif": type = "image/gif"; break;
                case ".jpg": type = "image/jpeg"; break;
                default: type = "application/octet-stream"; break;
            }
            return new WebReply { Body = File.ReadAllBytes(path), ContentType = type };
        }

        #region Tree XML

        /// <summary>ROOT with the item and all below it; an empty ROOT when there is no such item.</summary>
        private WebReply Xml(object item)
        {
            var root = new XElement("ROOT",
                item is PackageClass p ? Item(p) : item is ElementClass e ? Item(e) : null);
            return WebReply.Text(root.ToString(SaveOptions.DisableFormatting), "text/xml; charset=utf-8");
        }

        private XElement Item(PackageClass p) =>
            ModelItem(model.NodeType(p), p.PackageID, p.Name, p.Self.Stereotype, new[] { 0, 1, 0, 4 }[model.NodeType(p)], p.Guid,
                p.NamespaceRoot || p.MdgConnected, Math.Max(0, Array.IndexOf(VCStatuses, p.VCStatus)),
                model.Packages.Where(c => c.ParentID == p.PackageID).Select(Item),
                model.Diagrams.Where(d => d.PackageID == p.PackageID && d.ParentID == 0).Select(Item),
                model.Elements.Where(e => e.PackageID == p.PackageID && e.ParentID == 0).Select(Item));

        private XElement Item(ElementClass e) =>
            ModelItem(4, e.ElementID, e.Name, e.Stereotype, 5 + Array.IndexOf(Model.ElementTypes, e.MetaType), e.Guid, false, 0,
                model.Diagrams.Where(d => d.ParentID == e.ElementID).Select(Item),
                model.Elements.Where(c => c.ParentID == e.ElementID).Select(Item),
                model.Attributes.Where(a => a.ElementID == e.ElementID).Select(a =>
                    ModelItem(6, a.ID, a.Name, a.Stereotype, 17, a.Guid, false, 0)),
                model.Methods.Where(m => m.ElementID == e.ElementID).Select(m =>
                    ModelItem(5, m.ID, m.Name + "(" + m.Parameters + ")", m.Stereotype, 16, m.Guid, false, 0)));

        private XElement Item(DiagramClass d) => ModelItem(2, d.DiagramID, d.Name, "", 2, d.DiagramGUID, false, 0);

        private static XElement ModelItem(int nodeType, int id, string name, string stereotype, int imageId, string guid,
            bool isNamespace, int status, params object[] children) =>
            new XElement("ModelItem",
                new XAttribute("NodeType", nodeType), new XAttribute("NodeID", id), new XAttribute("Name", name),
                stereotype.Length > 0 ? new XAttribute("Stereotype", stereotype) : null,
                new XAttribute("ImageID", imageId), new XAttribute("GUID", guid),
                isNamespace ? new XAttribute("IsNamespace", "1") : null,
                new XAttribute("Status", status), children);

        #endregion

        #region Pages

        private WebReply DiagramPage(int id)
        {
            var d = model.Diagram(id) ?? throw new ArgumentException($"There is no diagram {id}.");
            string Named(int elementId) => model.Element(elementId)?.Name ?? "?";
            return Page(d.Name, d.Type + " diagram",
                model.DiagramObjects.Where(o => o.DiagramID == id).Select(o => Named(o.ElementID) + " (" + model.Element(o.ElementID)?.MetaType + ")"),
                model.DiagramLinks.Where(l => l.DiagramID == id).Select(l => model.Connectors.FirstOrDefault(c => c.ConnectorID == l.ConnectorID))
                    .Where(c => c != null).Select(c => Named(c.ClientID) + " → " + Named(c.SupplierID) + " (" + c.Type + ")"));
        }

        private WebReply ElementPage(int id)
        {
            var e = model.Element(id) ?? throw new ArgumentException($"There is no element {id}.");
            return Page(e.Name, (e.Stereotype.Length > 0 ? "«" + e.Stereotype + "» " : "") + e.MetaType + (e.Notes.Length > 0 ? ": " + e.Notes : ""),
                model.Attributes.Where(a => a.ElementID == id).Select(a => a.Name + " : " + a.Type),
                model.Methods.Where(m => m.ElementID == id).Select(m => m.Name + "(" + m.Parameters + ") : " + m.ReturnType),
                model.TaggedValues.Where(t => t.ElementID == id).Select(t => t.Name + " = " + t.Value));
        }

        private static WebReply Page(string title, string subtitle, params System.Collections.Generic.IEnumerable<string>[] lists)
        {
            var html = new StringBuilder("<html><head><meta charset=\"utf-8\"><title>" + WebUtility.HtmlEncode(title) + "</title></head><body>");
            html.Append("<h2>" + WebUtility.HtmlEncode(title) + "</h2><p>" + WebUtility.HtmlEncode(subtitle) + "</p>");
            foreach (var list in lists.Select(l => l.ToList()).Where(l => l.Count > 0))
                html.Append("<ul>" + string.Concat(list.Select(i => "<li>" + WebUtility.HtmlEncode(i) + "</li>")) + "</ul>");
            return WebReply.Text(html.Append("</body></html>").ToString(), "text/html; charset=utf-8");
        }

        #endregion
    }
}
