/*
 * Declares the COM interface of the Windows Script Host shell with only CreateShortcut; through
 * CoClass, new WshShell() creates the COM object.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary
{
    [Guid("41904400-BE18-11D3-A28B-00104BD35090"), TypeIdentifier]
    [CoClass(typeof(WshShellClass)), ComImport]
    public interface WshShell
    {
        /// <summary>
        /// Reserves four vtable slots so that CreateShortcut keeps its position in the interface.
        /// </summary>
        void _VtblGap1_4();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x3ea)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object CreateShortcut([In, MarshalAs(UnmanagedType.BStr)] string PathLink);
    }

    [Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8"), ComImport]
    [ClassInterface(ClassInterfaceType.None)]
    public class WshShellClass
    {
    }
}
