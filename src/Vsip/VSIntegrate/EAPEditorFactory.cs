using System;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;

namespace Vsip.VSIntegrate
{
    /// <summary>
    /// The editor the IDE uses for .eap model files (registered on VSIntegrate with
    /// ProvideEditorExtension and ProvideEditorLogicalView). The view it creates is an EAView
    /// pane; the pane is also the document data, since the file itself is read by the modelling
    /// tool and not by the IDE.
    /// </summary>
    [Guid("CE614483-6D82-49CF-99B2-C4728668DEE6")]
    internal sealed class EAPEditorFactory : IVsEditorFactory
    {
        /// <summary>
        /// The logical view named in ProvideEditorLogicalView.
        /// </summary>
        private static readonly Guid LogicalViewGuid = new Guid("{F8392F5D-B6F8-41c8-822C-A1E27063CFD7}");

        // Values of the shell's LOGVIEWID_Primary and result codes.
        private static readonly Guid LOGVIEWID_Primary = Guid.Empty;
        private const int E_FAIL = unchecked((int)0x80004005);
        private const int E_NOTIMPL = unchecked((int)0x80004001);
        private const int E_INVALIDARG = unchecked((int)0x80070057);
        private const int VS_E_INCOMPATIBLEDOCDATA = unchecked((int)0x80041FEA);

        /// <summary>
        /// The factory asks the IDE for nothing, so the site is not kept.
        /// </summary>
        public int SetSite(Microsoft.VisualStudio.OLE.Interop.IServiceProvider psp)
        {
            return VSConstants.S_OK;
        }

        public int Close()
        {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// The primary view and the registered logical view both map to the one physical view.
        /// </summary>
        public int MapLogicalView(ref Guid rguidLogicalView, out string pbstrPhysicalView)
        {
            pbstrPhysicalView = null;
            if (rguidLogicalView == LOGVIEWID_Primary || rguidLogicalView == LogicalViewGuid)
                return VSConstants.S_OK;
            return E_NOTIMPL;
        }

        public int CreateEditorInstance(uint grfCreateDoc, string pszMkDocument, string pszPhysicalView, IVsHierarchy pvHier, uint itemid, IntPtr punkDocDataExisting,
            out IntPtr ppunkDocView, out IntPtr ppunkDocData, out string pbstrEditorCaption, out Guid pguidCmdUI, out int pgrfCDW)
        {
            ppunkDocView = IntPtr.Zero;
            ppunkDocData = IntPtr.Zero;
            pbstrEditorCaption = null;
            pguidCmdUI = Guid.Empty;
            pgrfCDW = 0;

            if ((grfCreateDoc & (uint)(__VSCREATEEDITORFLAGS.CEF_OPENFILE | __VSCREATEEDITORFLAGS.CEF_SILENT)) == 0)
                return E_INVALIDARG;

            // Document data opened by another editor cannot be shown in this one.
            if (punkDocDataExisting != IntPtr.Zero)
                return VS_E_INCOMPATIBLEDOCDATA;

            try
            {
                EAView pane = new EAView();
                ppunkDocView = Marshal.GetIUnknownForObject(pane);
                ppunkDocData = Marshal.GetIUnknownForObject(pane);
                pbstrEditorCaption = string.Empty;
                pguidCmdUI = typeof(EAPEditorFactory).GUID;
                VSIntegrate.theLoader.EnsureModelIsDisplayedAsync(pszMkDocument);
                return VSConstants.S_OK;
            }
            catch (Exception ex)
            {
                Exceptions.Error(ex);
                if (ppunkDocView != IntPtr.Zero)
                {
                    Marshal.Release(ppunkDocView);
                    ppunkDocView = IntPtr.Zero;
                }
                return E_FAIL;
            }
        }
    }
}
