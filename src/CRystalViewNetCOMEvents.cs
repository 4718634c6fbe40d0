using System;
using System.Runtime.InteropServices;

namespace CRystalViewNetCOM
{

    // COM events are defined using dispinterface keyword in MIDL. However, in c#, it can only be defined using an interface tagged with a special 
    // attributes.

    // event interface
    [Guid("EF7500ED-6E13-4968-A4C7-5F62BB9A1438")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface CRystalViewNetCOMEvents
    {
        /// <summary>
        /// Only OnStatus has an explicit DispId; OnNewImage gets an automatic one.
        /// </summary>
        [DispId(1)]
        void OnStatus(ComStatus eState, string strMsg);
        
        void OnNewImage(int attbSize, Int32 pixelSize);
    }
}
