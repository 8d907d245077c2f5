/*
 * Declares the COM interop surface of a diagram view control. Through its CoClass attribute, the
 * DiagramView interface lets managed code write new DiagramView() and get a DiagramViewClass. The
 * runtime forwards that class's extern methods to the COM object by the DispIds shared with
 * IDiagramView. The event interfaces declare no members, so they expose no events.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace EAViewer
 {
 [ClassInterface(ClassInterfaceType.None)]
 [Guid("7BF453FD-7FBA-476B-B4EC-5F0783408631")]
 [TypeLibType(TypeLibTypeFlags.FCanCreate | TypeLibTypeFlags.FControl)]
 [ComSourceInterfaces("EAViewer._IDiagramViewEvents\0\0")]
 [ComImport]
 public class DiagramViewClass : IDiagramView, DiagramView, _IDiagramViewEvents_Event
 {
 /// <summary>
 /// DispIds 4, 5 and 6 here must match those on IDiagramView, because calls are dispatched by these
 /// numbers; both arguments and the result cross as BSTRs.
 /// </summary>
 [DispId(4)]
 [MethodImpl(MethodImplOptions.InternalCall)]
 [return: MarshalAs(UnmanagedType.BStr)]
public virtual extern string SendCommand([In][MarshalAs(UnmanagedType.BStr)] string Command, [In][MarshalAs(UnmanagedType.BStr)] string Parameters);

 [DispId(5)]
 [MethodImpl(MethodImplOptions.InternalCall)]
public virtual extern void StartOleDrag([In][MarshalAs(UnmanagedType.BStr)] string XML);

 [MethodImpl(MethodImplOptions.InternalCall)]
[DispId(6)]
public virtual extern void Save();
 }

 [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDual)]
 [Guid("C0F092EF-6E06-405C-BC05-E06456D595C0")]
 [ComImport]
 public interface IDiagramView
 {
 [DispId(4)]
 [return: MarshalAs(UnmanagedType.BStr)]
 [MethodImpl(MethodImplOptions.InternalCall)]
string SendCommand([In][MarshalAs(UnmanagedType.BStr)] string Command, [In][MarshalAs(UnmanagedType.BStr)] string Parameters);

 [DispId(5)]
 [MethodImpl(MethodImplOptions.InternalCall)]
void StartOleDrag([In][MarshalAs(UnmanagedType.BStr)] string XML);

 [MethodImpl(MethodImplOptions.InternalCall)]
[DispId(6)]
void Save();
 }

 /// <summary>
 /// Uses the same Guid as IDiagramView, so both names map to one COM interface.
 /// </summary>
 [CoClass(typeof(DiagramViewClass))]
 [Guid("C0F092EF-6E06-405C-BC05-E06456D595C0")]
 [ComImport]
 public interface DiagramView : IDiagramView, _IDiagramViewEvents_Event
 {
 }

 [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
 [Guid("B7B74ACC-8919-495F-A82B-E9CE8D702CD8")]
 [ComImport]
 public interface _IDiagramViewEvents
 {
 }

 [ComEventInterface(typeof(_IDiagramViewEvents), typeof(_IDiagramViewEvents_EventProvider))]
 public interface _IDiagramViewEvents_Event
 {
 }

 [ClassInterface(ClassInterfaceType.None)]
 [TypeLibType(TypeLibTypeFlags.FHidden)]
 public sealed class _IDiagramViewEvents_SinkHelper : _IDiagramViewEvents
 {
 /// <summary>
 /// Connection cookie for this sink; the constructor sets it to zero.
 /// </summary>
 public int m_dwCookie;

 internal _IDiagramViewEvents_SinkHelper()
 {
m_dwCookie = 0;
 }
 }
}
