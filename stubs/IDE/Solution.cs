// Stands in for the Visual Studio IDE (written from this package's calls): the open solution as the
// DTE shows it (Solution, Project, ProjectItem and their collections), read from the .sln and its
// MSBuild project files and written back when items or projects are added or removed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace IdeHost
{
    [ComInterfaces(typeof(EnvDTE.Solution), typeof(EnvDTE._Solution))]
    internal sealed partial class Solution
    {
        /// <summary>The type of a solution folder in a .sln file.</summary>
        internal const string FolderType = "{2150E333-8FDC-42A3-9474-1A3956D46DE8}";
        internal const string SolutionItemsName = "Solution Items";

        private static readonly Regex ProjectLine = new Regex(
            "^Project\\(\"(?<type>\\{[^}]+\\})\"\\)\\s*=\\s*\"(?<name>[^\"]*)\"\\s*,\\s*\"(?<path>[^\"]*)\"\\s*,\\s*\"(?<id>\\{[^}]+\\})\"");

        private readonly Ide ide;
        private readonly List<Project> projects = new List<Project>();

        public Solution(Ide ide)
        {
            this.ide = ide;
            Projects = new Projects(projects);
        }

        public string FullName { get; private set; } = string.Empty;
        public bool IsOpen => FullName.Length != 0;
        public Projects Projects { get; }
        public Project Item(object index) => Projects.Item(index);
        /// <summary>
        /// saveFirst is ignored and the call always goes to Ide.CloseSolution; the real
        /// Solution.Close saves changes first when saveFirst is true and discards them otherwise.
        /// </summary>
        public void Close(bool saveFirst) => ide.CloseSolution();

        internal Ide Ide => ide;
        internal string Folder => Path.GetDirectoryName(FullName);
        internal IReadOnlyList<Project> AllProjects => projects;

        internal void Open(string path)
        {
            FullName = Path.GetFullPath(path);
            projects.Clear();
            string[] lines = File.ReadAllLines(FullName);
            for (int i = 0; i < lines.Length; i++)
            {
                Match match = ProjectLine.Match(lines[i]);
                if (!match.Success)
                    continue;
                var project = new Project(this, match.Groups["name"].Value, match.Groups["path"].Value,
                    new Guid(match.Groups["id"].Value), match.Groups["type"].Value);
                projects.Add(project);
                bool inItems = false;
                for (i++; i < lines.Length && lines[i].Trim() != "EndProject"; i++)
                {
                    string line = lines[i].Trim();
                    if (line.StartsWith("ProjectSection(SolutionItems)"))
                        inItems = true;
                    else if (line == "EndProjectSection")
                        inItems = false;
                    else if (inItems && line.Contains("="))
                        project.ProjectItems.Add(new ProjectItem(project, FullPath(line.Substring(0, line.IndexOf('=')).Trim()), false));
                }
                if (!project.IsFolder && File.Exists(project.FullName))
                    project.Read();
            }
        }

        internal void Close()
        {
            FullName = string.Empty;
            projects.Clear();
        }

        internal Project Find(string name) =>
            projects.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))
            ?? throw new ArgumentException($"No project named {name} in the solution.");

        internal ProjectItem FindItem(string path)
        {
            string full = Path.GetFullPath(path);
            return projects.SelectMany(p => p.ProjectItems.All())
                .FirstOrDefault(i => string.Equals(i.get_FileNames(1), full, StringComparison.OrdinalIgnoreCase));
        }

        internal string FullPath(string relative) =>
            Path.GetFullPath(Path.Combine(Folder, relative.Replace('\\', Path.DirectorySeparatorChar)));

        internal string RelativePath(string full) => RelativePath(Folder, full);

        internal static string RelativePath(string folder, string full)
        {
            Uri root = new Uri(folder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar);
            return Uri.UnescapeDataString(root.MakeRelativeUri(new Uri(full)).ToString()).Replace('/', '\\');
        }

        /// <summary>Adds a file to a solution folder; without one, to Solution Items, made when there is none.</summary>
        internal ProjectItem AddSolutionItem(Project folder, string path)
        {
            string full = Path.GetFullPath(path);
            string relative = RelativePath(full);
            List<string> lines = File.ReadAllLines(FullName).ToList();
            folder = folder ?? projects.FirstOrDefault(p => p.IsFolder && p.Name == SolutionItemsName);
            if (folder == null)
            {
                folder = new Project(this, SolutionItemsName, SolutionItemsName, Guid.NewGuid(), FolderType);
                projects.Add(folder);
                int global = lines.FindIndex(l => l.Trim() == "Global");
                lines.InsertRange(global < 0 ? lines.Count : global, new[]
                {
                    $"Project(\"{FolderType}\") = \"{SolutionItemsName}\", \"{SolutionItemsName}\", \"{Format(folder.Id)}\"",
                    "EndProject",
                });
            }
            int start = ProjectStart(lines, folder);
            int end = lines.FindIndex(start, l => l.Trim() == "EndProject");
            int section = lines.FindIndex(start, end - start, l => l.Trim().StartsWith("ProjectSection(SolutionItems)"));
            if (section < 0)
            {
                lines.InsertRange(end, new[] { "\tProjectSection(SolutionItems) = preProject", "\tEndProjectSection" });
                section = end;
            }
            int sectionEnd = lines.FindIndex(section, l => l.Trim() == "EndProjectSection");
            lines.Insert(sectionEnd, $"\t\t{relative} = {relative}");
            Write(lines);
            var item = new ProjectItem(folder, full, false);
            folder.ProjectItems.Add(item);
            return item;
        }

        internal void RemoveSolutionItem(ProjectItem item)
        {
            List<string> lines = File.ReadAllLines(FullName).ToList();
            int start = ProjectStart(lines, item.ContainingProject);
            int end = lines.FindIndex(start, l => l.Trim() == "EndProject");
            string relative = RelativePath(item.get_FileNames(1));
            int line = lines.FindIndex(start, end - start, l => l.Contains("=")
                && string.Equals(l.Substring(0, l.IndexOf('=')).Trim(), relative, StringComparison.OrdinalIgnoreCase));
            if (line >= 0)
                lines.RemoveAt(line);
            Write(lines);
            item.ContainingProject.ProjectItems.Remove(item);
        }

        /// <summary>Takes the project's block and its configuration lines out of the .sln.</summary>
        internal void RemoveProject(Project project)
        {
            List<string> lines = File.ReadAllLines(FullName).ToList();
            int start = ProjectStart(lines, project);
            int end = lines.FindIndex(start, l => l.Trim() == "EndProject");
            lines.RemoveRange(start, end - start + 1);
            lines.RemoveAll(l => l.IndexOf(Format(project.Id), StringComparison.OrdinalIgnoreCase) >= 0);
            Write(lines);
            projects.Remove(project);
        }

        private static string Format(Guid id) => id.ToString("B").ToUpperInvariant();

        private static int ProjectStart(List<string> lines, Project project) =>
            lines.FindIndex(l => ProjectLine.IsMatch(l) && l.IndexOf(Format(project.Id), StringComparison.OrdinalIgnoreCase) >= 0);

        private void Write(List<string> lines) => File.WriteAllText(FullName, string.Join("\r\n", lines) + "\r\n");
    }

    [ComInterfaces(typeof(EnvDTE.Projects))]
    internal sealed class Projects
    {
        private readonly List<Project> projects;

        public Projects(List<Project> projects)
        {
            this.projects = projects;
        }

        public int Count => projects.Count;

        /// <summary>By one-based position, or by name or unique name.</summary>
        public Project Item(object index)
        {
            if (index is string name)
                return projects.FirstOrDefault(p => p.Name == name || p.UniqueName == name)
                    ?? throw new ArgumentException($"No project {name} in the solution.");
            return projects[Convert.ToInt32(index) - 1];
        }

        public IEnumerator GetEnumerator() => projects.ToList().GetEnumerator();
    }

    [ComInterfaces(typeof(EnvDTE.Project))]
    internal sealed partial class Project
    {
        private const string CSharpKind = "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}";
        private static readonly string[] ItemTypes = { "Compile", "None", "Content", "EmbeddedResource" };

        private readonly Solution solution;
        private readonly string relativePath;
        private readonly string type;

        internal Project(Solution solution, string name, string relativePath, Guid id, string type)
        {
            this.solution = solution;
            this.relativePath = relativePath;
            this.type = type.ToUpperInvariant();
            Name = name;
            Id = id;
            ProjectItems = new ProjectItems(this);
            Hierarchy = new ProjectHierarchy(this);
        }

        public string Name { get; }

        public string Kind => IsFolder ? EnvDTE.Constants.vsProjectKindSolutionItems
            : relativePath.EndsWith(".csproj", StringComparison.OrdinalIgnoreCase) ? CSharpKind : type;

        public string FullName => IsFolder ? string.Empty : solution.FullPath(relativePath);
        public string UniqueName => IsFolder ? Name : relativePath;
        public ProjectItems ProjectItems { get; }

        internal Guid Id { get; }
        internal bool IsFolder => type == Solution.FolderType;
        internal Solution Solution => solution;
        internal ProjectHierarchy Hierarchy { get; }
        internal string Folder => Path.GetDirectoryName(FullName);

        /// <summary>Reads the items of the MSBuild file: the listed ones and, SDK style, the default *.cs.</summary>
        internal void Read()
        {
            XDocument document = XDocument.Load(FullName);
            var files = new List<string>();
            if (IsSdkStyle(document))
                files.AddRange(Expand("**\\*.cs"));
            foreach (XElement item in document.Root.Elements().Where(e => e.Name.LocalName == "ItemGroup").Elements())
            {
                if (!ItemTypes.Contains(item.Name.LocalName))
                    continue;
                foreach (string include in ((string)item.Attribute("Include") ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                    files.AddRange(Expand(include.Trim()));
                // A Remove attribute takes the matching files out of the whole list here, whatever
                // item type they were added under; in MSBuild it removes only items of its own
                // type.
                foreach (string remove in ((string)item.Attribute("Remove") ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                    files.RemoveAll(Expand(remove.Trim()).Contains);
            }
            foreach (string file in files.Distinct(StringComparer.OrdinalIgnoreCase))
                Place(file);
        }

        /// <summary>
        /// Adds a file as Add Existing Item does: copied into the project's folder when it is outside
        /// it, and listed in the project file unless an SDK-style project takes it in by default.
        /// </summary>
        internal ProjectItem AddFile(string path)
        {
            string full = Path.GetFullPath(path);
            if (!full.StartsWith(Folder + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                // An outside file is always copied to the project's top folder and overwrites a
                // file of the same name there; Visual Studio copies it into the folder selected in
                // Solution Explorer and asks before it replaces a file.
                string copy = Path.Combine(Folder, Path.GetFileName(full));
                File.Copy(full, copy, true);
                full = copy;
            }
            XDocument document = XDocument.Load(FullName);
            bool isCode = full.EndsWith(".cs", StringComparison.OrdinalIgnoreCase);
            if (!(IsSdkStyle(document) && isCode))
            {
                XNamespace ns = document.Root.Name.Namespace;
                // Any file that is not .cs is listed as None; Visual Studio chooses the item type
                // by extension, so a .resx file, for example, would become EmbeddedResource.
                document.Root.Add(new XElement(ns + "ItemGroup",
                    new XElement(ns + (isCode ? "Compile" : "None"), new XAttribute("Include", Solution.RelativePath(Folder, full)))));
                document.Save(FullName);
            }
            return Place(full);
        }

        internal void RemoveFile(ProjectItem item)
        {
            XDocument document = XDocument.Load(FullName);
            string relative = Solution.RelativePath(Folder, item.get_FileNames(1));
            XElement listed = document.Root.Elements().Where(e => e.Name.LocalName == "ItemGroup").Elements()
                .FirstOrDefault(e => string.Equals(((string)e.Attribute("Include"))?.Replace('/', '\\'), relative, StringComparison.OrdinalIgnoreCase));
            if (listed != null)
            {
                XElement group = listed.Parent;
                listed.Remove();
                if (!group.HasElements)
                    group.Remove();
            }
            else
            {
                XNamespace ns = document.Root.Name.Namespace;
                // A file that is not listed is excluded with a Compile Remove whatever its type;
                // Visual Studio writes the Remove under the item's own type, such as None.
                document.Root.Add(new XElement(ns + "ItemGroup", new XElement(ns + "Compile", new XAttribute("Remove", relative))));
            }
            document.Save(FullName);
            item.Parent.Remove(item);
        }

        private static bool IsSdkStyle(XDocument document) =>
            document.Root.Attribute("Sdk") != null
            && !document.Descendants().Any(e => (e.Name.LocalName == "EnableDefaultItems" || e.Name.LocalName == "EnableDefaultCompileItems")
                && string.Equals(e.Value.Trim(), "false", StringComparison.OrdinalIgnoreCase));

        /// <summary>The files an Include names: one path, or a pattern with * and **.</summary>
        private IEnumerable<string> Expand(string include)
        {
            string pattern = include.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
            if (!pattern.Contains("*"))
                return new[] { Path.GetFullPath(Path.Combine(Folder, pattern)) };
            // Only the last part of the path is used as a file pattern, and ? is not a wildcard.
            // For example, src\**\Gen\*.cs searches all of src for *.cs, so it also takes files
            // outside Gen, which MSBuild would leave out. Files under bin and obj are always
            // skipped, even when the pattern names those folders.
            string[] parts = pattern.Split(Path.DirectorySeparatorChar);
            int wild = Array.FindIndex(parts, p => p.Contains("*"));
            string root = Path.Combine(Folder, string.Join(Path.DirectorySeparatorChar.ToString(), parts.Take(wild)));
            if (!Directory.Exists(root))
                return Enumerable.Empty<string>();
            bool deep = pattern.Contains("**");
            string bin = Path.Combine(Folder, "bin") + Path.DirectorySeparatorChar;
            string obj = Path.Combine(Folder, "obj") + Path.DirectorySeparatorChar;
            return Directory.GetFiles(root, parts.Last(), deep ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
                .Where(f => !f.StartsWith(bin) && !f.StartsWith(obj))
                .OrderBy(f => f, StringComparer.Ordinal);
        }

        /// <summary>Puts a file into the item tree, under folder items for its folders.</summary>
        private ProjectItem Place(string full)
        {
            ProjectItems items = ProjectItems;
            string folder = Folder;
            string relative = Solution.RelativePath(Folder, full);
            string[] parts = relative.StartsWith("..") ? new[] { Path.GetFileName(full) } : relative.Split('\\');
            foreach (string part in parts.Take(parts.Length - 1))
            {
                folder = Path.Combine(folder, part);
                ProjectItem child = items.Find(part) ?? items.Add(new ProjectItem(this, folder, true));
                items = child.ProjectItems;
            }
            return items.Add(new ProjectItem(this, full, false));
        }
    }

    [ComInterfaces(typeof(EnvDTE.ProjectItems))]
    internal sealed class ProjectItems
    {
        private readonly List<ProjectItem> items = new List<ProjectItem>();

        internal ProjectItems(Project project)
        {
            ContainingProject = project;
        }

        public Project ContainingProject { get; }

        public int Count => items.Count;

        /// <summary>By one-based position, or by name.</summary>
        public ProjectItem Item(object index)
        {
            if (index is string name)
                return Find(name) ?? throw new ArgumentException($"No item {name}.");
            return items[Convert.ToInt32(index) - 1];
        }

        public IEnumerator GetEnumerator() => items.ToList().GetEnumerator();

        internal ProjectItem Find(string name) =>
            items.FirstOrDefault(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase));

        internal ProjectItem Add(ProjectItem item)
        {
            item.Parent = this;
            items.Add(item);
            return item;
        }

        internal void Remove(ProjectItem item) => items.Remove(item);

        /// <summary>Every item, those in folders too.</summary>
        internal IEnumerable<ProjectItem> All() => items.SelectMany(i => new[] { i }.Concat(i.ProjectItems.All()));
    }

    [ComInterfaces(typeof(EnvDTE.ProjectItem))]
    internal sealed partial class ProjectItem
    {
        private readonly string path;
        private readonly bool isFolder;

        internal ProjectItem(Project project, string path, bool isFolder)
        {
            this.path = path;
            this.isFolder = isFolder;
            ContainingProject = project;
            ProjectItems = new ProjectItems(project);
        }

        public string Name => Path.GetFileName(path);

        public string Kind => isFolder ? EnvDTE.Constants.vsProjectItemKindPhysicalFolder : EnvDTE.Constants.vsProjectItemKindPhysicalFile;

        public short FileCount => 1;

        /// <summary>The item's full path (index 1, as the package asks; 0 gives the same).</summary>
        public string get_FileNames(short index)
        {
            if (index != 0 && index != 1)
                throw new ArgumentOutOfRangeException(nameof(index));
            return path;
        }

        public ProjectItems ProjectItems { get; }

        public Project ContainingProject { get; }

        /// <summary>
        /// Only LocalPath and FullPath are given, and any other name throws; the real item has many
        /// more properties, such as FileName and BuildAction.
        /// </summary>
        public Properties Properties => new Properties(new Dictionary<string, object> { ["LocalPath"] = path, ["FullPath"] = path });

        /// <summary>Takes the item out of its project or the solution, leaving the file.</summary>
        public void Remove() => ContainingProject.Solution.Ide.RemoveItem(this);

        /// <summary>Takes the item out and deletes its file, as the DTE's Delete does.</summary>
        public void Delete()
        {
            Remove();
            if (isFolder)
                Directory.Delete(path, true);
            else
                File.Delete(path);
        }

        internal ProjectItems Parent { get; set; }
    }

    [ComInterfaces(typeof(EnvDTE.Properties))]
    internal sealed class Properties
    {
        private readonly Dictionary<string, object> values;

        public Properties(Dictionary<string, object> values)
        {
            this.values = values;
        }

        public Property Item(object index) =>
            values.ContainsKey((string)index) ? new Property((string)index, values[(string)index])
                : throw new ArgumentException($"No property {index}.");
    }

    [ComInterfaces(typeof(EnvDTE.Property))]
    internal sealed class Property
    {
        public Property(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public object Value { get; }
    }
}
