// Stands in for the Visual Studio IDE (written from this package's calls): the frame of a tool
// window or document, shown as a tab of the main window, telling the package's view helper
// (IVsWindowFrameNotify3) when it is shown, hidden and closed.
using System;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell.Interop;

namespace IdeHost
{
    [ComInterfaces(typeof(IVsWindowFrame))]
    public sealed class WindowFrame
    {
        private readonly MainWindow window;
        private readonly bool isDocument;
        private object viewHelper;

        internal WindowFrame(MainWindow window, object view, Control content, string caption, bool isDocument)
        {
            this.window = window;
            this.isDocument = isDocument;
            View = view;
            Content = content;
            Page = new TabPage(caption ?? string.Empty);
            content.Dock = DockStyle.Fill;
            Page.Controls.Add(content);
        }

        /// <summary>The tool window pane or document view the frame holds.</summary>
        public object View { get; }

        /// <summary>The view's window, shown in the frame.</summary>
        public Control Content { get; }

        public string Caption => Page.Text;

        /// <summary>True while the frame is on screen in the main window.</summary>
        public bool Shown => Page.Parent != null;

        public bool Closed { get; private set; }

        internal TabPage Page { get; }

        internal event EventHandler FrameClosed;

        public int Show()
        {
            bool wasShown = Shown;
            Closed = false;
            window.ShowPage(Page, isDocument);
            if (!wasShown)
                Notify(__FRAMESHOW.FRAMESHOW_WinShown);
            return 0;
        }

        public int Hide()
        {
            if (Shown)
            {
                Notify((__FRAMESHOW)__FRAMESHOW2.FRAMESHOW_BeforeWinHidden);
                window.HidePage(Page);
                Notify(__FRAMESHOW.FRAMESHOW_WinHidden);
            }
            return 0;
        }

        /// <summary>The view helper is told first and may refuse (a failure code); a tool window is only hidden.</summary>
        public int CloseFrame(uint saveOptions)
        {
            if (Closed)
                return 0;
            if (viewHelper is IVsWindowFrameNotify3 notify)
            {
                int hr = notify.OnClose(ref saveOptions);
                if (hr < 0)
                    return hr;
            }
            if (Shown)
            {
                Notify((__FRAMESHOW)__FRAMESHOW2.FRAMESHOW_BeforeWinHidden);
                window.HidePage(Page);
            }
            Closed = true;
            Notify(__FRAMESHOW.FRAMESHOW_WinClosed);
            FrameClosed?.Invoke(this, EventArgs.Empty);
            return 0;
        }

        public int SetProperty(int property, object value)
        {
            if (property == (int)__VSFPROPID.VSFPROPID_Caption)
                Page.Text = (string)value;
            else if (property == (int)__VSFPROPID.VSFPROPID_ViewHelper)
                viewHelper = value;
            else
                throw new NotImplementedException($"IVsWindowFrame.SetProperty({property})");
            return 0;
        }

        private void Notify(__FRAMESHOW show) => (viewHelper as IVsWindowFrameNotify3)?.OnShow((int)show);
    }
}
