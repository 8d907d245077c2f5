/*
 * Manages event sinks on a COM object's connection point for _IDiagramViewEvents, found by that
 * interface's GUID. Dispose and the finalizer share one Cleanup, which detaches every tracked
 * sink.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Collections;
namespace EAViewer
{
    internal sealed partial class _IDiagramViewEvents_EventProvider : _IDiagramViewEvents_Event, IDisposable
    {
        private IConnectionPointContainer m_ConnectionPointContainer;
        private ArrayList m_aEventSinkHelpers;
        private IConnectionPoint m_ConnectionPoint;

        private void Init()
        {
            IConnectionPoint pCP = null;
            Guid g = typeof(_IDiagramViewEvents).GUID;
            // Init must run before sinks are tracked, because it creates the sink list as well as
            // finding the connection point.
            m_ConnectionPointContainer.FindConnectionPoint(ref g, out pCP);
            m_ConnectionPoint = pCP;
            m_aEventSinkHelpers = new ArrayList();
        }

        public _IDiagramViewEvents_EventProvider(Object obj)
        {
            m_ConnectionPointContainer = (IConnectionPointContainer)obj;
        }

        private void Cleanup()
        {
            // Returns early if Init never ran or Cleanup already ran, so repeated calls do
            // nothing.
            if (m_ConnectionPoint == null)
                return;
            foreach (_IDiagramViewEvents_SinkHelper sink in m_aEventSinkHelpers)
                m_ConnectionPoint.Unadvise(sink.m_dwCookie);
            m_aEventSinkHelpers.Clear();
            m_ConnectionPoint = null;
        }

        ~_IDiagramViewEvents_EventProvider()
        {
            Cleanup();
        }

        public void Dispose()
        {
            Cleanup();
            GC.SuppressFinalize(this);
        }
    }
}
