// Stands in for the Visual Studio IDE (written from this package's calls): the code model of a C#
// project and of each of its files (CodeModel, FileCodeModel): namespaces, classes, structs and
// interfaces with their parts and members, functions with their parameters, properties and fields,
// each with its start line. It is read from the project's .cs files on disk by the C# compiler's
// syntax trees and semantic model, anew on each request.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EnvDTE;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace IdeHost
{
    [ComInterfaces(typeof(EnvDTE.CodeModel))]
    internal sealed class CodeModel
    {
        private static readonly MetadataReference[] References = new[] { typeof(object), typeof(Uri), typeof(Enumerable) }
            .Select(t => (MetadataReference)MetadataReference.CreateFromFile(t.Assembly.Location)).ToArray();

        private readonly Project project;

        public CodeModel(Project project)
        {
            this.project = project;
        }

        public string Language => CodeModelLanguageConstants.vsCMLanguageCSharp;

        /// <summary>A type declared in the project's code by its full name (e.g. "A.B.List&lt;T&gt;"), else null.</summary>
        public CodeItem CodeTypeFromFullName(string name) =>
            Read(project).SelectMany(f => f.All()).OfType<CodeTypeItem>().FirstOrDefault(t => t.FullName == name);

        /// <summary>The code of each C# file of the project, compiled together so types resolve across files.</summary>
        internal static List<FileCodeModel> Read(Project project)
        {
            List<ProjectItem> items = project.ProjectItems.All()
                .Where(i => i.Name.EndsWith(".cs", StringComparison.OrdinalIgnoreCase) && File.Exists(i.get_FileNames(1))).ToList();
            List<SyntaxTree> trees = items.Select(i => CSharpSyntaxTree.ParseText(File.ReadAllText(i.get_FileNames(1)), path: i.get_FileNames(1))).ToList();
            // The referenced assemblies are used only to resolve names and never become code
            // elements, so CodeTypeFromFullName gives null here for a type such as System.String,
            // whereas the IDE's code model can also return types from referenced assemblies.
            var compilation = CSharpCompilation.Create(project.Name, trees, References);
            var parts = new Dictionary<ISymbol, List<CodeItem>>(SymbolEqualityComparer.Default);
            var files = new List<FileCodeModel>();
            for (int i = 0; i < items.Count; i++)
            {
                var reader = new Reader(items[i], compilation.GetSemanticModel(trees[i]), parts);
                files.Add(new FileCodeModel(items[i], reader.Members(trees[i].GetCompilationUnitRoot().Members, null)));
            }
            return files;
        }

        /// <summary>Turns one file's declarations into code elements; the parts of a partial type are shared.</summary>
        private sealed class Reader
        {
            private readonly ProjectItem item;
            private readonly SemanticModel model;
            private readonly Dictionary<ISymbol, List<CodeItem>> parts;

            public Reader(ProjectItem item, SemanticModel model, Dictionary<ISymbol, List<CodeItem>> parts)
            {
                this.item = item;
                this.model = model;
                this.parts = parts;
            }

            public List<CodeItem> Members(IEnumerable<MemberDeclarationSyntax> members, CodeTypeItem type)
            {
                var result = new List<CodeItem>();
                foreach (MemberDeclarationSyntax member in members)
                {
                    // Only namespaces, classes, structs, interfaces, constructors, methods,
                    // properties and fields become code elements in this stub; enums, delegates
                    // and events are skipped, whereas the IDE's code model also reports them as
                    // their own code elements.
                    switch (member)
                    {
                        case BaseNamespaceDeclarationSyntax ns:
                            var space = new CodeNamespaceItem(item, ns, ns.Name.ToString(), model.GetDeclaredSymbol(ns).ToDisplayString());
                            space.Items.AddRange(Members(ns.Members, null));
                            result.Add(space);
                            break;
                        case TypeDeclarationSyntax declaration when !(declaration is RecordDeclarationSyntax):
                            ISymbol symbol = model.GetDeclaredSymbol(declaration);
                            CodeTypeItem nested = declaration is StructDeclarationSyntax ? new CodeStructItem(item, declaration, symbol.ToDisplayString())
                                : declaration is InterfaceDeclarationSyntax ? (CodeTypeItem)new CodeInterfaceItem(item, declaration, symbol.ToDisplayString())
                                : new CodeClassItem(item, declaration, symbol.ToDisplayString());
                            if (!parts.TryGetValue(symbol, out List<CodeItem> shared))
                                parts[symbol] = shared = new List<CodeItem>();
                            shared.Add(nested);
                            nested.PartList = shared;
                            nested.Items.AddRange(Members(declaration.Members, nested));
                            result.Add(nested);
                            break;
                        case ConstructorDeclarationSyntax constructor:
                            result.Add(Function(constructor, constructor.Identifier.Text, type, constructor.ParameterList));
                            break;
                        case MethodDeclarationSyntax method:
                            result.Add(Function(method, method.Identifier.Text, type, method.ParameterList));
                            break;
                        case PropertyDeclarationSyntax property:
                            string name = property.Identifier.Text;
                            bool get = property.ExpressionBody != null || property.AccessorList.Accessors.Any(a => a.IsKind(SyntaxKind.GetAccessorDeclaration));
                            bool set = property.AccessorList?.Accessors.Any(a => a.IsKind(SyntaxKind.SetAccessorDeclaration) || a.IsKind(SyntaxKind.InitAccessorDeclaration)) ?? false;
                            result.Add(new CodePropertyItem(item, property, name, type.FullName + "." + name,
                                get ? Function(property, name, type, null) : null, set ? Function(property, name, type, null) : null));
                            break;
                        case FieldDeclarationSyntax field:
                            result.AddRange(field.Declaration.Variables.Select(v =>
                                new CodeVariableItem(item, field, v.Identifier.Text, type.FullName + "." + v.Identifier.Text)));
                            break;
                    }
                }
                return result;
            }

            private CodeFunctionItem Function(SyntaxNode node, string name, CodeTypeItem type, ParameterListSyntax parameters)
            {
                var function = new CodeFunctionItem(item, node, name, type.FullName + "." + name);
                if (parameters != null)
                    function.Items.AddRange(parameters.Parameters.Select(p =>
                        new CodeParameterItem(item, p, p.Identifier.Text, model.GetDeclaredSymbol(p).Type.ToDisplayString())));
                return function;
            }
        }
    }

    [ComInterfaces(typeof(EnvDTE.FileCodeModel))]
    internal sealed class FileCodeModel
    {
        private readonly List<CodeItem> elements;

        public FileCodeModel(ProjectItem item, List<CodeItem> elements)
        {
            Item = item;
            this.elements = elements;
        }

        public CodeElements CodeElements => new CodeElements(elements);

        internal ProjectItem Item { get; }

        internal List<CodeItem> Elements => elements;

        internal IEnumerable<CodeItem> All() => elements.SelectMany(e => e.All());
    }

    [ComInterfaces(typeof(EnvDTE.CodeElements))]
    internal sealed class CodeElements
    {
        private readonly List<CodeItem> items;

        public CodeElements(List<CodeItem> items)
        {
            this.items = items;
        }

        public int Count => items.Count;

        /// <summary>By one-based position, or by name.</summary>
        public CodeItem Item(object index)
        {
            if (index is string name)
                return items.FirstOrDefault(i => i.Name == name) ?? throw new ArgumentException($"No code element {name}.");
            return items[Convert.ToInt32(index) - 1];
        }

        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    /// <summary>A declaration in a file of the project.</summary>
    internal abstract class CodeItem
    {
        private readonly SyntaxNode node;

        protected CodeItem(ProjectItem item, SyntaxNode node, vsCMElement kind, string name, string fullName)
        {
            ProjectItem = item;
            this.node = node;
            Kind = kind;
            Name = name;
            FullName = fullName;
        }

        public vsCMElement Kind { get; }
        public string Name { get; }
        public string FullName { get; }
        public ProjectItem ProjectItem { get; }
        public vsCMInfoLocation InfoLocation => vsCMInfoLocation.vsCMInfoLocationProject;
        public CodeElements Children => new CodeElements(Items);

        /// <summary>Where the declaration starts (its attributes included), one-based.</summary>
        public TextPoint StartPoint
        {
            get
            {
                var start = node.GetLocation().GetLineSpan().StartLinePosition;
                return new TextPoint(start.Line + 1, start.Character + 1);
            }
        }

        internal List<CodeItem> Items { get; } = new List<CodeItem>();

        internal IEnumerable<CodeItem> All() => new[] { this }.Concat(Items.SelectMany(i => i.All()));
    }

    [ComInterfaces(typeof(CodeElement), typeof(EnvDTE.CodeNamespace))]
    internal sealed class CodeNamespaceItem : CodeItem
    {
        public CodeNamespaceItem(ProjectItem item, SyntaxNode node, string name, string fullName)
            : base(item, node, vsCMElement.vsCMElementNamespace, name, fullName)
        {
        }

        public CodeElements Members => Children;
    }

    /// <summary>A class, struct or interface; Parts holds each partial declaration of it.</summary>
    internal abstract class CodeTypeItem : CodeItem
    {
        protected CodeTypeItem(ProjectItem item, TypeDeclarationSyntax node, vsCMElement kind, string fullName)
            : base(item, node, kind, node.Identifier.Text, fullName)
        {
        }

        public CodeElements Members => Children;
        public CodeElements Parts => new CodeElements(PartList);

        internal List<CodeItem> PartList { get; set; }
    }

    [ComInterfaces(typeof(CodeElement), typeof(CodeType), typeof(EnvDTE80.CodeClass2))]
    internal sealed class CodeClassItem : CodeTypeItem
    {
        public CodeClassItem(ProjectItem item, TypeDeclarationSyntax node, string fullName)
            : base(item, node, vsCMElement.vsCMElementClass, fullName)
        {
        }
    }

    [ComInterfaces(typeof(CodeElement), typeof(CodeType), typeof(EnvDTE80.CodeStruct2))]
    internal sealed class CodeStructItem : CodeTypeItem
    {
        public CodeStructItem(ProjectItem item, TypeDeclarationSyntax node, string fullName)
            : base(item, node, vsCMElement.vsCMElementStruct, fullName)
        {
        }
    }

    [ComInterfaces(typeof(CodeElement), typeof(CodeType), typeof(EnvDTE80.CodeInterface2))]
    internal sealed class CodeInterfaceItem : CodeTypeItem
    {
        public CodeInterfaceItem(ProjectItem item, TypeDeclarationSyntax node, string fullName)
            : base(item, node, vsCMElement.vsCMElementInterface, fullName)
        {
        }
    }

    /// <summary>A method or constructor (named after its type), or a property's accessor (named after the property).</summary>
    [ComInterfaces(typeof(CodeElement), typeof(CodeFunction))]
    internal sealed class CodeFunctionItem : CodeItem
    {
        public CodeFunctionItem(ProjectItem item, SyntaxNode node, string name, string fullName)
            : base(item, node, vsCMElement.vsCMElementFunction, name, fullName)
        {
        }

        public CodeElements Parameters => Children;
    }

    [ComInterfaces(typeof(CodeElement), typeof(CodeProperty))]
    internal sealed class CodePropertyItem : CodeItem
    {
        public CodePropertyItem(ProjectItem item, SyntaxNode node, string name, string fullName, CodeFunctionItem getter, CodeFunctionItem setter)
            : base(item, node, vsCMElement.vsCMElementProperty, name, fullName)
        {
            Getter = getter;
            Setter = setter;
        }

        /// <summary>Null when the property has no such accessor.</summary>
        public CodeFunctionItem Getter { get; }
        public CodeFunctionItem Setter { get; }
    }

    [ComInterfaces(typeof(CodeElement), typeof(CodeVariable))]
    internal sealed class CodeVariableItem : CodeItem
    {
        public CodeVariableItem(ProjectItem item, SyntaxNode node, string name, string fullName)
            : base(item, node, vsCMElement.vsCMElementVariable, name, fullName)
        {
        }
    }

    [ComInterfaces(typeof(CodeElement), typeof(CodeParameter))]
    internal sealed class CodeParameterItem : CodeItem
    {
        public CodeParameterItem(ProjectItem item, SyntaxNode node, string name, string type)
            : base(item, node, vsCMElement.vsCMElementParameter, name, name)
        {
            Type = new CodeTypeRef(type);
        }

        public CodeTypeRef Type { get; }
    }

    [ComInterfaces(typeof(EnvDTE.CodeTypeRef))]
    internal sealed class CodeTypeRef
    {
        public CodeTypeRef(string asString)
        {
            AsString = asString;
        }

        /// <summary>As the compiler shows it: keywords for built-in types, else the full name.</summary>
        public string AsString { get; }
    }

    [ComInterfaces(typeof(EnvDTE.TextPoint))]
    internal sealed class TextPoint
    {
        public TextPoint(int line, int lineCharOffset)
        {
            Line = line;
            LineCharOffset = lineCharOffset;
        }

        public int Line { get; }
        public int LineCharOffset { get; }
    }
}
