// Stands in for the Visual Studio IDE (written from this package's calls): the text of a document
// open as text (Document.Object("TextDocument")), its edit points and its selection, which move
// the editor's caret to a line and character and scroll it into view.
using System;
using System.Windows.Forms;
using EnvDTE;

namespace IdeHost
{
    [ComInterfaces(typeof(EnvDTE.TextDocument))]
    internal sealed class TextDocument
    {
        private readonly TextBox editor;

        public TextDocument(TextBox editor)
        {
            this.editor = editor;
            Selection = new TextSelection(editor);
        }

        public TextSelection Selection { get; }

        /// <summary>At the given point, or at the start of the document.</summary>
        public EditPoint CreateEditPoint(object point)
        {
            var edit = new EditPoint(editor);
            if (ComObject.Unwrap(point) is TextPoint at)
                edit.MoveToLineAndOffset(at.Line, at.LineCharOffset);
            return edit;
        }

        /// <summary>The character index of a one-based line and offset, kept within the text.</summary>
        internal static int Index(TextBox editor, int line, int offset)
        {
            int start = editor.GetFirstCharIndexFromLine(Math.Max(0, Math.Min(line, editor.Lines.Length) - 1));
            return Math.Min(editor.TextLength, Math.Max(0, start) + Math.Max(0, offset - 1));
        }
    }

    [ComInterfaces(typeof(EnvDTE.EditPoint))]
    internal sealed class EditPoint
    {
        private readonly TextBox editor;

        public EditPoint(TextBox editor)
        {
            this.editor = editor;
        }

        private int line = 1;
        private int offset = 1;

        public void MoveToLineAndOffset(int line, int offset)
        {
            this.line = line;
            this.offset = offset;
        }

        /// <summary>Scrolls the editor to this point; the caret stays where it is.</summary>
        public bool TryToShow(vsPaneShowHow how, object pointOrCount)
        {
            int caret = editor.SelectionStart;
            int length = editor.SelectionLength;
            editor.Select(TextDocument.Index(editor, line, offset), 0);
            editor.ScrollToCaret();
            editor.Select(caret, length);
            return true;
        }
    }

    [ComInterfaces(typeof(EnvDTE.TextSelection))]
    internal sealed class TextSelection
    {
        private readonly TextBox editor;

        public TextSelection(TextBox editor)
        {
            this.editor = editor;
        }

        /// <summary>Moves the caret there, extending the selection from where it was when asked.</summary>
        public void MoveToLineAndOffset(int line, int offset, bool extend)
        {
            int index = TextDocument.Index(editor, line, offset);
            int anchor = editor.SelectionStart;
            if (extend)
                editor.Select(Math.Min(anchor, index), Math.Abs(index - anchor));
            else
                editor.Select(index, 0);
            editor.ScrollToCaret();
        }
    }
}
