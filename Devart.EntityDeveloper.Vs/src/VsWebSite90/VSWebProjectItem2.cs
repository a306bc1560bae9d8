/*
 * Declares a COM dispatch interface that extends the web project item interface with one more
 * member.
 */
using System;
using VsWebSite90;

namespace VsWebSite90
{
    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    [System.Runtime.InteropServices.Guid("AC170AC6-D938-4796-BADA-BB4DECE4C2C5")]
    public interface VSWebProjectItem2 : VsWebSite.VSWebProjectItem
    {
        /// <summary>
        /// Late-bound calls reach this method through IDispatch by dispatch ID 2000.
        /// </summary>
        [System.Runtime.InteropServices.DispId(2000)]
        void RunCustomTool();
    }
}
