/*
 * Declares a COM-visible contract that late-bound clients call through IDispatch. Each member has
 * a fixed dispatch number, so calls are resolved by number rather than by position.
 */
namespace Vsip.VSIntegrate
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// COM clients bind to the interface by this fixed GUID, so changing it breaks existing
    /// registrations and callers.
    /// </summary>
    [Guid("E4A68EC2-44BD-4058-8D77-36BDCF7E9CA0")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IWorkItemControl
    {
        [DispId(1)]
        string Init(EA.Repository Repository);
        [DispId(2)]
        void EnableDisableToolbarBtns(bool bEnableCreate);
        [DispId(3)]
        void ImportRequirements(int nPackageId);
        [DispId(4)]
        bool IsDirty();
        [DispId(5)]
        void ManageLinkedQueries(int nPackageId);
        [DispId(6)]
        void MapWorkItemsFields();
        [DispId(7)]
        void Open(Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem item, Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemType wit);
        [DispId(8)]
        bool PromptForSave();
        [DispId(9)]
        bool SaveWorkItems();
        [DispId(10)]
        void SetElementId(int nId);
        [DispId(11)]
        void SetPackageId(int nId);
        [DispId(12)]
        void ShowElementTasks(int ElementID);
        [DispId(13)]
        void ShowPackageTasks(int PackageID);
        [DispId(14)]
        void SynchronizeElementWI(int nElementId);
        [DispId(15)]
        void SynchronizePackageWI(int nPackageId);
        [DispId(16)]
        bool TLIsIsServerConnected();
        [DispId(17)]
        void WVSetId(int ElementID, int nEleType);
        [DispId(18)]
        void ContrlDisplayWorkItems(int EANodeID, int EANodeType);
        [DispId(19)]
        void WVDisplayDefaultWorkItems();
        [DispId(20)]
        void SynchronizeElementToWI(int nElementId);
        [DispId(21)]
        void SynchronizePackageToWI(int nPackageId);
    }
}
