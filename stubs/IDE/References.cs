// Stands in for the Visual Studio IDE (written from this package's calls): a project's VSLangProj
// object and its references, read from the project file: the assemblies it lists. A reference with
// no HintPath resolves to the framework's assembly of that name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace IdeHost
{
    internal sealed partial class Project
    {
        /// <summary>The project's VSLangProj object; null for a solution folder.</summary>
        public LangProject Object => IsFolder ? null : new LangProject(this);
    }

    [ComInterfaces(typeof(VSLangProj.VSProject))]
    internal sealed class LangProject
    {
        private readonly Project project;

        public LangProject(Project project)
        {
            this.project = project;
        }

        public References References
        {
            get
            {
                XDocument document = XDocument.Load(project.FullName);
                var items = document.Descendants().Where(e => e.Name.LocalName == "Reference").ToList();
                var references = new List<Reference>();
                foreach (XElement item in items)
                {
                    string name = ((string)item.Attribute("Include") ?? "").Split(',')[0].Trim();
                    string hint = item.Elements().FirstOrDefault(e => e.Name.LocalName == "HintPath")?.Value.Trim();
                    if (name.Length > 0 && references.All(r => r.Name != name))
                        references.Add(new Reference(name, hint == null ? Framework(name)
                            : Path.GetFullPath(Path.Combine(project.Folder, hint.Replace('\\', Path.DirectorySeparatorChar)))));
                }
                return new References(references);
            }
        }

        private static string Framework(string name) => Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), name + ".dll");
    }

    [ComInterfaces(typeof(VSLangProj.References))]
    internal sealed class References
    {
        private readonly List<Reference> references;

        public References(List<Reference> references)
        {
            this.references = references;
        }

        public IEnumerator GetEnumerator() => references.GetEnumerator();
    }

    [ComInterfaces(typeof(VSLangProj.Reference))]
    internal sealed class Reference
    {
        public Reference(string name, string path)
        {
            Name = name;
            Path = path;
        }

        public string Name { get; }
        public string Path { get; }
    }
}
