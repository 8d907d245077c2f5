// Stands in for the Visual Studio IDE (written from this package's calls): reads the package's
// command table (its .vsct) for the buttons to put on the menu before and after the package loads.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace IdeHost
{
    internal sealed class CommandTable
    {
        private static readonly XNamespace Ns = "http://schemas.microsoft.com/VisualStudio/2005-10-18/CommandTable";

        private CommandTable(List<Button> buttons)
        {
            Buttons = buttons;
        }

        public IReadOnlyList<Button> Buttons { get; }

        public static CommandTable Read(string path)
        {
            XDocument document = XDocument.Load(path);
            Dictionary<string, Guid> guids = document.Descendants(Ns + "GuidSymbol")
                .ToDictionary(g => (string)g.Attribute("name"), g => new Guid((string)g.Attribute("value")));
            Dictionary<string, int> ids = document.Descendants(Ns + "IDSymbol")
                .ToDictionary(s => (string)s.Parent.Attribute("name") + "." + (string)s.Attribute("name"), s => Number((string)s.Attribute("value")));
            var buttons = new List<Button>();
            // Only Button elements are read, and a button's visibility comes from its
            // DefaultInvisible flag alone; VisibilityConstraints, which in the IDE can show a
            // hidden button before the package loads, are ignored.
            foreach (XElement button in document.Descendants(Ns + "Button"))
            {
                string guid = (string)button.Attribute("guid");
                XElement parent = button.Element(Ns + "Parent");
                string[] flags = button.Elements(Ns + "CommandFlag").Select(f => f.Value.Trim()).ToArray();
                buttons.Add(new Button(
                    guids[guid],
                    ids[guid + "." + (string)button.Attribute("id")],
                    (string)button.Element(Ns + "Strings")?.Element(Ns + "ButtonText") ?? string.Empty,
                    parent == null ? string.Empty : (string)parent.Attribute("guid") + "." + (string)parent.Attribute("id"),
                    !flags.Contains("DefaultInvisible"),
                    !flags.Contains("DefaultDisabled")));
            }
            return new CommandTable(buttons);
        }

        private static int Number(string value) =>
            value.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                ? int.Parse(value.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture)
                : int.Parse(value, CultureInfo.InvariantCulture);

        internal sealed class Button
        {
            public Button(Guid guid, int id, string text, string group, bool visible, bool enabled)
            {
                Guid = guid;
                Id = id;
                Text = text;
                Group = group;
                Visible = visible;
                Enabled = enabled;
            }

            public Guid Guid { get; }
            public int Id { get; }
            public string Text { get; }
            public string Group { get; }
            public bool Visible { get; }
            public bool Enabled { get; }
        }
    }
}
