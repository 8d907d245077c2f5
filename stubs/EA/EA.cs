// Stand-in for the modelling tool's automation library, written from this project's callers.
// It declares only the types and members the project uses, as interfaces in the shape of a COM
// interop library; Repository.cs, Model.cs and WebServer.cs implement them.

using System;
using System.Collections;

namespace EA
{
    /// <summary>
    /// Only these two members exist here, numbered 0 and 1; the library's enum has many more, and
    /// its numbers for these two are not 0 and 1.
    /// </summary>
    public enum ObjectType
    {
        otElement,
        otPackage
    }

    public interface IDualApp
    {
        Repository Repository { get; }
        int WebServerPort { get; }
        void InitWebServer(int port, string webFileFolder, string guid);
    }

    public interface App : IDualApp { }

    public interface IDualRepository
    {
        string ConnectionString { get; }
        int LibraryVersion { get; }
        bool EnableCache { get; set; }
        bool EnableUIUpdates { get; set; }
        bool BatchAppend { get; set; }
        void Exit();
        void CloseFile();
        Package GetPackageByGuid(string guid);
        Package GetPackageByID(int packageID);
        Element GetElementByID(int elementID);
        Method GetMethodByGuid(string guid);
        Connector GetConnectorByID(int connectorID);
        Diagram GetDiagramByID(int diagramID);
        Project GetProjectInterface();
        void ReloadDiagram(int diagramID);
        void RefreshModelView(int packageID);
        void AddDefinedSearches(string searchXml);
        ModelWatcher CreateModelWatcher();
        string CustomCommand(string className, string methodName, string parameters);
        int __TempDebug(int hwnd, DateTime timePatch, out int rights);
    }

    public interface Repository : IDualRepository { }

    public interface IDualProject
    {
        bool LayoutDiagramEx(string diagramGuid, int layoutStyle, int iterations, int layerSpacing, int columnSpacing, bool saveToDiagram);
    }

    public interface Project : IDualProject { }

    public interface IDualModelWatcher
    {
        int GetRefreshXMI(out string xml);
    }

    public interface ModelWatcher : IDualModelWatcher { }

    public interface IDualCollection : IEnumerable
    {
        short Count { get; }
        object AddNew(string name, string type);
        object GetAt(short index);
        object GetByName(string name);
        void Delete(short index);
        void Refresh();
    }

    public interface Collection : IDualCollection { }

    public interface IDualPackage
    {
        /// <summary>
        /// Read-only here, while the library's Package.Name can also be set.
        /// </summary>
        string Name { get; }
        int PackageID { get; }
        Element Element { get; }
        Collection Elements { get; }
        Collection Diagrams { get; }
        Collection Connectors { get; }
        object FindObject(string dottedName);
    }

    public interface Package : IDualPackage { }

    public interface IDualElement
    {
        int ElementID { get; }
        int PackageID { get; set; }
        int ParentID { get; set; }
        string Name { get; set; }
        string Alias { get; set; }
        string Status { get; set; }
        string Difficulty { get; set; }
        string Priority { get; set; }
        string Author { get; set; }
        string Tag { get; set; }
        string Phase { get; set; }
        string Version { get; set; }
        string Notes { get; set; }
        string Stereotype { get; set; }
        string MetaType { get; }
        /// <summary>
        /// Read-only here, while the library's Element.Genfile can also be set.
        /// </summary>
        string Genfile { get; }
        Collection TaggedValues { get; }
        Collection EmbeddedElements { get; }
        bool Update();
    }

    public interface Element : IDualElement { }

    public interface IDualDiagram
    {
        int DiagramID { get; }
        string DiagramGUID { get; set; }
        int ShowDetails { get; set; }
        Collection DiagramObjects { get; }
        Collection DiagramLinks { get; }
        bool Update();
    }

    public interface Diagram : IDualDiagram { }

    public interface IDualDiagramObject
    {
        int InstanceID { get; }
        int DiagramID { get; set; }
        int ElementID { get; set; }
        int left { get; set; }
        int right { get; set; }
        int top { get; set; }
        int bottom { get; set; }
        bool Update();
    }

    public interface DiagramObject : IDualDiagramObject { }

    public interface IDualDiagramLink
    {
        int InstanceID { get; }
        int ConnectorID { get; set; }
        bool Update();
    }

    public interface DiagramLink : IDualDiagramLink { }

    public interface IDualConnector
    {
        int ConnectorID { get; }
        int ClientID { get; set; }
        int SupplierID { get; set; }
        Collection TaggedValues { get; }
        bool Update();
    }

    public interface Connector : IDualConnector { }

    public interface IDualConnectorTag
    {
        string Name { get; }
        /// <summary>
        /// Read-only here, unlike the library's ConnectorTag, whose Value can be set before Update.
        /// </summary>
        string Value { get; }
        bool Update();
    }

    public interface ConnectorTag : IDualConnectorTag { }

    public interface IDualTaggedValue
    {
        /// <summary>
        /// Cannot be set here, unlike the library's TaggedValue.Name.
        /// </summary>
        string Name { get; }
        string Value { get; set; }
        bool Update();
    }

    public interface TaggedValue : IDualTaggedValue { }

    public interface IDualMethod
    {
        string ReturnType { get; }
    }

    public interface Method : IDualMethod { }
}
