// Stand-in for the managed package framework (MPF) of the Visual Studio SDK: the few classes this
// package uses (Package, ToolWindowPane, OleMenuCommand, OleMenuCommandService, ErrorHandler,
// VSConstants and the registration attributes). The served Microsoft.VisualStudio.Shell.15.0 needs
// WPF when a host sites a package, which Mono has not. Written from this project's callers.
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell.Interop;

namespace Microsoft.VisualStudio
{
    public static class VSConstants
    {
        public const int S_OK = 0;
        public enum VSITEMID : uint { Nil = 0xFFFFFFFF, Root = 0xFFFFFFFE, Selection = 0xFFFFFFFD }
    }

    public static class ErrorHandler
    {
        public static int ThrowOnFailure(int hr)
        {
            if (hr < 0)
                Marshal.ThrowExceptionForHR(hr);
            return hr;
        }
    }
}

namespace Microsoft.VisualStudio.Shell
{
    /// <summary>A package sited by the host; the host is asked for services through the site.</summary>
    public abstract class Package : System.IServiceProvider, IDisposable
    {
        private static System.IServiceProvider globalProvider;
        private System.IServiceProvider site;
        private readonly Dictionary<Type, ToolWindowPane> panes = new Dictionary<Type, ToolWindowPane>();
        private OleMenuCommandService commandService;

        /// <summary>The host hands in its services; the package then initializes.</summary>
        public int SetSite(System.IServiceProvider serviceProvider)
        {
            if (serviceProvider == null)
                Dispose();
            site = serviceProvider;
            globalProvider = serviceProvider;
            if (serviceProvider != null)
                Initialize();
            return VSConstants.S_OK;
        }

        protected virtual void Initialize() { }

        protected virtual object GetService(Type serviceType)
        {
            if (serviceType == typeof(IMenuCommandService) || serviceType == typeof(OleMenuCommandService))
                return commandService ?? (commandService = new OleMenuCommandService(this));
            return site?.GetService(serviceType);
        }

        object System.IServiceProvider.GetService(Type serviceType) => GetService(serviceType);

        public static object GetGlobalService(Type serviceType) => globalProvider?.GetService(serviceType);

        /// <summary>Each pane type is created once; the host's shell makes its frame.</summary>
        public ToolWindowPane FindToolWindow(Type toolWindowType, int id, bool create)
        {
            ToolWindowPane pane;
            // Panes are looked up by type alone, so the id is used only when the pane is first
            // created, and asking again with another id returns that same pane. The SDK's Package
            // instead keeps a separate pane for each type and id.
            if (panes.TryGetValue(toolWindowType, out pane) || !create)
                return pane;
            pane = (ToolWindowPane)Activator.CreateInstance(toolWindowType, true);
            panes[toolWindowType] = pane;
            var shell = GetService(typeof(SVsUIShell)) as IVsUIShell;
            if (shell != null)
            {
                Guid clsid = Guid.Empty, persist = toolWindowType.GUID, activate = Guid.Empty;
                IVsWindowFrame frame;
                ErrorHandler.ThrowOnFailure(shell.CreateToolWindow(0, (uint)id, pane, ref clsid, ref persist, ref activate,
                    null, pane.Caption, null, out frame));
                pane.Frame = frame;
            }
            return pane;
        }

        /// <summary>The factory is handed to the host's editor registry.</summary>
        protected void RegisterEditorFactory(IVsEditorFactory factory)
        {
            var registry = GetService(typeof(SVsRegisterEditors)) as IVsRegisterEditors;
            if (registry == null)
                return;
            Guid editor = factory.GetType().GUID;
            uint cookie;
            ErrorHandler.ThrowOnFailure(registry.RegisterEditor(ref editor, factory, out cookie));
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (ToolWindowPane pane in panes.Values)
                    pane.Dispose();
                panes.Clear();
            }
        }
    }

    /// <summary>The pane of a tool window; the host shows its Window in a frame.</summary>
    public class ToolWindowPane : IDisposable
    {
        private string caption;

        /// <summary>
        /// This stub ignores the provider. The SDK's ToolWindowPane keeps it and answers the pane's
        /// service requests through it.
        /// </summary>
        public ToolWindowPane(System.IServiceProvider provider) { }

        /// <summary>Handed on to the frame, once there is one, which shows it.</summary>
        public string Caption
        {
            get => caption;
            set
            {
                caption = value;
                (Frame as IVsWindowFrame)?.SetProperty((int)__VSFPROPID.VSFPROPID_Caption, value);
            }
        }

        public int BitmapResourceID { get; set; }
        public int BitmapIndex { get; set; }
        public object Frame { get; set; }
        public virtual IWin32Window Window => null;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) { }
    }

    /// <summary>A command whose BeforeQueryStatus runs each time the host asks for its state.</summary>
    public class OleMenuCommand : MenuCommand
    {
        public OleMenuCommand(EventHandler invokeHandler, EventHandler changeHandler, EventHandler beforeQueryStatus, CommandID id)
            : base(invokeHandler, id)
        {
            if (changeHandler != null)
                CommandChanged += changeHandler;
            if (beforeQueryStatus != null)
                BeforeQueryStatus += beforeQueryStatus;
        }

        public OleMenuCommand(EventHandler invokeHandler, CommandID id) : this(invokeHandler, null, null, id) { }

        public event EventHandler BeforeQueryStatus;

        public virtual string Text { get; set; }

        public override int OleStatus
        {
            get
            {
                BeforeQueryStatus?.Invoke(this, EventArgs.Empty);
                return base.OleStatus;
            }
        }
    }

    public class OleMenuCommandService : MenuCommandService
    {
        public OleMenuCommandService(System.IServiceProvider serviceProvider) : base(serviceProvider) { }
    }

    public enum VsDockStyle { none, MDI, Float, Linked, Tabbed, AlwaysFloat }

    /// <summary>
    /// Registration attributes: the host reads them when the package is installed. They keep only
    /// what the IDE stand-in reads.
    /// </summary>
    public abstract class RegistrationAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ProvideAutoLoadAttribute : RegistrationAttribute
    {
        public ProvideAutoLoadAttribute(string cmdUiContextGuid) { LoadGuid = new Guid(cmdUiContextGuid); }
        public Guid LoadGuid { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ProvideEditorExtensionAttribute : RegistrationAttribute
    {
        /// <summary>
        /// This stub drops the priority. The SDK attribute keeps it as its Priority property for
        /// registration.
        /// </summary>
        public ProvideEditorExtensionAttribute(Type factoryType, string extension, int priority)
        {
            FactoryType = factoryType;
            Extension = extension;
        }
        public Type FactoryType { get; }
        public string Extension { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ProvideEditorLogicalViewAttribute : RegistrationAttribute
    {
        /// <summary>
        /// This stub ignores both arguments. The SDK attribute keeps the factory type and the
        /// logical view for registration.
        /// </summary>
        public ProvideEditorLogicalViewAttribute(Type factoryType, string logicalView) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PackageRegistrationAttribute : RegistrationAttribute
    {
        public bool UseManagedResourcesOnly { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ProvideLoadKeyAttribute : RegistrationAttribute
    {
        public ProvideLoadKeyAttribute(string minimumEdition, string productVersion, string productName, string companyName, int resourceId) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultRegistryRootAttribute : RegistrationAttribute
    {
        public DefaultRegistryRootAttribute(string root) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class InstalledProductRegistrationAttribute : RegistrationAttribute
    {
        public InstalledProductRegistrationAttribute(string productName, string productDetails, string productId) { }
        public int IconResourceID { get; set; }
        public string LanguageIndependentName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ProvideMenuResourceAttribute : RegistrationAttribute
    {
        public ProvideMenuResourceAttribute(int resourceID, int version) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ProvideToolWindowAttribute : RegistrationAttribute
    {
        public ProvideToolWindowAttribute(Type toolType) { ToolType = toolType; }
        public Type ToolType { get; }
        public VsDockStyle Style { get; set; }
    }
}
