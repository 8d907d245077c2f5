// Stand-in for the WinForms wrapper of the modelling tool's diagram control (the tool's own diagram
// renderer and editor), which can't be had here. Written from this project's callers.
using System;
using System.Windows.Forms;

namespace AxEAViewer
{
    public class AxDiagramView : Control
    {
        private int diagramId;

        /// <summary>The repository the diagrams are read from and saved to.</summary>
        public EA.Repository Repository { get; set; }

        /// <summary>True once the loaded diagram has been changed and not saved.</summary>
        public bool IsModified { get; private set; }

        /// <summary>The diagram shown; 0 unloads it.</summary>
        public int DiagramID
        {
            get { return diagramId; }
            set
            {
                if (value != 0)
                    throw new NotImplementedException();
                diagramId = 0;
                IsModified = false;
            }
        }

        public void Save()
        {
            throw new NotImplementedException();
        }

        public void StartOleDrag(string XML)
        {
            throw new NotImplementedException();
        }
    }
}
