// Stands in for the Visual Studio IDE (written from this package's calls): the shell services the
// package asks for (SVsSolution, SVsUIShell, SVsShellDebugger, SVsRegisterEditors) and the project
// hierarchies the solution service hands out.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio.Shell.Interop;

namespace IdeHost
{
    /// <summary>Advised sinks under the cookies handed out for them.</summary>
    internal sealed class Sinks<T>
    {
        private readonly Dictionary<uint, T> sinks = new Dictionary<uint, T>();
        private uint last;

        public uint Advise(T sink)
        {
            sinks[++last] = sink;
            return last;
        }

        public void Unadvise(uint cookie)
        {
            if (!sinks.Remove(cookie))
                throw new ArgumentException($"No sink advised under cookie {cookie}.");
        }

        /// <summary>A copy, so a sink may unadvise while it is being called.</summary>
        public IEnumerable<T> All => sinks.Values.ToList();
    }

    [ComInterfaces(typeof(IVsSolution))]
    internal sealed class VsSolution
    {
        private readonly Solution solution;

        public VsSolution(Solution solution)
        {
            this.solution = solution;
        }

        internal Sinks<IVsSolutionEvents> Sinks { get; } = new Sinks<IVsSolutionEvents>();

        public int AdviseSolutionEvents(IVsSolutionEvents sink, out uint cookie)
        {
            cookie = Sinks.Advise(sink);
            return 0;
        }

        public int UnadviseSolutionEvents(uint cookie)
        {
            Sinks.Unadvise(cookie);
            return 0;
        }

        /// <summary>Every project here is loaded, so both flags that ask for loaded projects give them all.</summary>
        public int GetProjectEnum(uint flags, ref Guid onlyThisType, out HierarchyEnum projects)
        {
            if (flags != (uint)__VSENUMPROJFLAGS.EPF_LOADEDINSOLUTION && flags != (uint)__VSENUMPROJFLAGS.EPF_ALLINSOLUTION)
                throw new NotImplementedException($"IVsSolution.GetProjectEnum with flags {flags}");
            projects = new HierarchyEnum(solution.AllProjects.Select(p => p.Hierarchy).ToList());
            return 0;
        }
    }

    [ComInterfaces(typeof(IEnumHierarchies))]
    internal sealed class HierarchyEnum
    {
        private readonly List<ProjectHierarchy> hierarchies;
        private int next;

        public HierarchyEnum(List<ProjectHierarchy> hierarchies)
        {
            this.hierarchies = hierarchies;
        }

        public int Next(uint count, IVsHierarchy[] items, out uint fetched)
        {
            fetched = 0;
            while (fetched < count && next < hierarchies.Count)
                items[fetched++] = ComObject.Wrap<IVsHierarchy>(hierarchies[next++]);
            return fetched == count ? 0 : 1;
        }
    }

    /// <summary>A project as the shell sees it: its id and its DTE object.</summary>
    [ComInterfaces(typeof(IVsHierarchy))]
    internal sealed class ProjectHierarchy
    {
        private const uint Root = 0xFFFFFFFE;
        private readonly Project project;

        public ProjectHierarchy(Project project)
        {
            this.project = project;
        }

        public int GetGuidProperty(uint item, int property, out Guid value)
        {
            // Any other item or property throws here; a real project hierarchy answers a property
            // it does not support with a failing HRESULT rather than an exception.
            if (item != Root || property != (int)__VSHPROPID.VSHPROPID_ProjectIDGuid)
                throw new NotImplementedException($"IVsHierarchy.GetGuidProperty({item}, {property})");
            value = project.Id;
            return 0;
        }

        public int GetProperty(uint item, int property, out object value)
        {
            if (item != Root || property != (int)__VSHPROPID.VSHPROPID_ExtObject)
                throw new NotImplementedException($"IVsHierarchy.GetProperty({item}, {property})");
            value = project;
            return 0;
        }
    }

    [ComInterfaces(typeof(IVsDebugger))]
    internal sealed class Debugger
    {
        private readonly Sinks<IVsDebuggerEvents> sinks = new Sinks<IVsDebuggerEvents>();

        internal DBGMODE Mode { get; private set; } = DBGMODE.DBGMODE_Design;

        public int AdviseDebuggerEvents(IVsDebuggerEvents sink, out uint cookie)
        {
            cookie = sinks.Advise(sink);
            return 0;
        }

        public int UnadviseDebuggerEvents(uint cookie)
        {
            sinks.Unadvise(cookie);
            return 0;
        }

        internal void ChangeMode(DBGMODE mode)
        {
            Mode = mode;
            foreach (IVsDebuggerEvents sink in sinks.All)
                sink.OnModeChange(mode);
        }
    }

    [ComInterfaces(typeof(IVsRegisterEditors))]
    internal sealed class EditorRegistry
    {
        private readonly Dictionary<uint, KeyValuePair<Guid, IVsEditorFactory>> editors = new Dictionary<uint, KeyValuePair<Guid, IVsEditorFactory>>();
        private uint last;

        public int RegisterEditor(ref Guid editor, IVsEditorFactory factory, out uint cookie)
        {
            cookie = ++last;
            editors[cookie] = new KeyValuePair<Guid, IVsEditorFactory>(editor, factory);
            return 0;
        }

        internal IVsEditorFactory Find(Guid editor) => editors.Values.FirstOrDefault(e => e.Key == editor).Value;
    }

    [ComInterfaces(typeof(IVsUIShell))]
    internal sealed class UIShell
    {
        private readonly Ide ide;

        public UIShell(Ide ide)
        {
            this.ide = ide;
        }

        /// <summary>The pane comes as punkTool; its frame goes where the package registered it.</summary>
        public int CreateToolWindow(uint flags, uint id, object tool, ref Guid toolClass, ref Guid persistenceSlot,
            ref Guid autoActivate, object services, string caption, int[] defaultPosition, out WindowFrame frame)
        {
            // Only the pane and the caption are used; the flags, instance id, GUIDs and default
            // position are ignored, although the real shell uses them to place, reuse and persist
            // the window.
            frame = ide.CreateToolFrame((Microsoft.VisualStudio.Shell.ToolWindowPane)tool, caption);
            return 0;
        }
    }
}
