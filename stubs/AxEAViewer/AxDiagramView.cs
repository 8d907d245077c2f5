// Stand-in for the WinForms wrapper of the modelling tool's diagram control (the tool's own diagram
// renderer and editor), which can't be had here. Written from this project's callers: it shows a
// diagram of the repository as plain named boxes, takes a tree node dragged with StartOleDrag and
// dropped on it as a new object of that element, and writes the new objects through the repository
// on Save.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;

namespace AxEAViewer
{
    public class AxDiagramView : Control, ISupportInitialize
    {
        /// <summary>The payload's NodeType of an element (the model tree's numbering).</summary>
        private const int ElementNode = 4;
        private static readonly Size NewObjectSize = new Size(120, 60);

        private int diagramId;
        /// <summary>The elements dropped and not yet saved, with where each was dropped.</summary>
        private readonly List<KeyValuePair<int, Point>> added = new List<KeyValuePair<int, Point>>();

        public AxDiagramView()
        {
            AllowDrop = true;
            BackColor = Color.White;
        }

        /// <summary>The wrapper's initialisation around its property settings; a plain control defers nothing.</summary>
        public void BeginInit() { }

        public void EndInit() { }

        /// <summary>The repository the diagrams are read from and saved to.</summary>
        public EA.Repository Repository { get; set; }

        /// <summary>True once the loaded diagram has been changed and not saved.</summary>
        public bool IsModified => added.Count > 0;

        /// <summary>The diagram shown; 0 unloads it. Changes not saved are dropped.</summary>
        public int DiagramID
        {
            get { return diagramId; }
            set
            {
                if (value != 0 && (Repository ?? throw new InvalidOperationException("No repository is set.")).GetDiagramByID(value) == null)
                    throw new ArgumentException($"There is no diagram {value}.");
                diagramId = value;
                added.Clear();
                Invalidate();
            }
        }

        /// <summary>Adds the dropped elements to the diagram in the model.</summary>
        public void Save()
        {
            EA.Diagram diagram = Repository?.GetDiagramByID(diagramId)
                ?? throw new InvalidOperationException($"There is no diagram {diagramId} to save.");
            foreach (var item in added.ToList())
            {
                var o = (EA.DiagramObject)diagram.DiagramObjects.AddNew("", "");
                o.ElementID = item.Key;
                o.left = item.Value.X;
                o.right = item.Value.X + NewObjectSize.Width;
                o.top = -item.Value.Y;
                o.bottom = -item.Value.Y - NewObjectSize.Height;
                if (!o.Update())
                    throw new InvalidOperationException("The diagram could not be saved.");
                added.Remove(item);
            }
            Invalidate();
        }

        /// <summary>Drags the payload (a tree node) with the mouse, as the tool does from its own windows.</summary>
        public void StartOleDrag(string XML)
        {
            DoDragDrop(XML, DragDropEffects.Copy);
        }

        protected override void OnDragEnter(DragEventArgs e)
        {
            e.Effect = DroppedElement(e.Data) != null ? DragDropEffects.Copy : DragDropEffects.None;
            base.OnDragEnter(e);
        }

        protected override void OnDragDrop(DragEventArgs e)
        {
            EA.Element element = DroppedElement(e.Data);
            if (element != null)
            {
                added.Add(new KeyValuePair<int, Point>(element.ElementID, PointToClient(new Point(e.X, e.Y))));
                Invalidate();
            }
            base.OnDragDrop(e);
        }

        /// <summary>The element the payload's &lt;TreeNode NodeType NodeID/&gt; names while a diagram is shown, else null.</summary>
        private EA.Element DroppedElement(IDataObject data)
        {
            string text = data.GetData(typeof(string)) as string;
            if (diagramId == 0 || text == null)
                return null;
            try
            {
                XElement node = XElement.Parse(text).Element("TreeNode");
                if (node == null || (int?)node.Attribute("NodeType") != ElementNode)
                    return null;
                return Repository.GetElementByID((int)node.Attribute("NodeID"));
            }
            catch (Exception ex) when (ex is XmlException || ex is FormatException || ex is ArgumentNullException)
            {
                return null;
            }
        }

        /// <summary>Each object a box with its element's name; the model's y axis points up.</summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            EA.Diagram diagram = diagramId == 0 ? null : Repository?.GetDiagramByID(diagramId);
            if (diagram == null)
                return;
            var boxes = diagram.DiagramObjects.Cast<EA.DiagramObject>()
                .Select(o => new KeyValuePair<int, Rectangle>(o.ElementID, Rectangle.FromLTRB(o.left, -o.top, o.right, -o.bottom)))
                .Concat(added.Select(a => new KeyValuePair<int, Rectangle>(a.Key, new Rectangle(a.Value, NewObjectSize))));
            foreach (var box in boxes)
            {
                e.Graphics.DrawRectangle(Pens.Black, box.Value);
                TextRenderer.DrawText(e.Graphics, Repository.GetElementByID(box.Key)?.Name ?? "", Font, box.Value, ForeColor,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
            }
        }
    }
}
