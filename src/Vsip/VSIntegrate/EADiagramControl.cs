using System;
using System.Windows.Forms;

namespace Vsip.VSIntegrate
{
    /// <summary>
    /// The diagram view's control: a browser showing the pages of the modelling tool's web server.
    /// The page (File=Index.html) keeps its toolbar in frames[0] and shows diagrams and elements in
    /// the frame after it; its script calls back into the package through window.external.
    /// </summary>
    internal class EADiagramControl : UserControl
    {
        public System.Windows.Forms.WebBrowser webBrowser1;

        public EADiagramControl()
        {
            InitializeComponent();
            this.webBrowser1.ObjectForScripting = new SoltavexDOMEvents();
        }

        /// <summary>
        /// Shows a web server request in the page's inner frame: "Diagram=id", "Element=id",
        /// "ForumTree" or a whole "EACallback=..." reply. A "javascript:..." request runs in the
        /// page itself. Before the page has frames the request replaces the whole page.
        /// </summary>
        internal void SetInnerFrame(string Request)
        {
            try
            {
                if (Request.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase))
                {
                    webBrowser1.Navigate(Request);
                    return;
                }

                Uri uri = new Uri(VSIntegrate.thePackage.GetBaseURL() + Request);
                HtmlWindow innerFrame = null;
                if (webBrowser1.Document != null && webBrowser1.Document.Window != null)
                {
                    HtmlWindowCollection frames = webBrowser1.Document.Window.Frames;
                    if (frames != null && frames.Count > 1)
                    {
                        innerFrame = frames[1];
                    }
                }

                if (innerFrame != null)
                    innerFrame.Navigate(uri);
                else
                    webBrowser1.Navigate(uri);
            }
            catch (Exception ex)
            {
                Exceptions.Error(ex);
            }
        }

        private void InitializeComponent()
        {
            this.webBrowser1 = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // 
            // webBrowser1
            // 
            this.webBrowser1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser1.Location = new System.Drawing.Point(0, 0);
            this.webBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.Size = new System.Drawing.Size(400, 300);
            this.webBrowser1.TabIndex = 0;
            // 
            // EADiagramControl
            // 
            this.Controls.Add(this.webBrowser1);
            this.Name = "EADiagramControl";
            this.Size = new System.Drawing.Size(400, 300);
            this.ResumeLayout(false);
        }
    }
}
