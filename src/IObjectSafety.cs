/*
 * Declares the COM IObjectSafety interface under its fixed IID. PreserveSig makes each method
 * return its HRESULT as an int instead of throwing, so an implementation signals success by
 * returning 0.
 */
using System;
using System.Runtime.InteropServices;

namespace MgLive_COM
{
    // 告诉浏览器控件可安全地被脚本调用和初始化
    [ComImport]
    [Guid("CB5BDC81-93C1-11CF-8F20-00805F2CD064")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IObjectSafety
    {
        [PreserveSig]
        int GetInterfaceSafetyOptions(ref Guid riid, ref int pdwSupportedOptions, ref int pdwEnabledOptions);

        [PreserveSig]
        int SetInterfaceSafetyOptions(ref Guid riid, int dwOptionSetMask, int dwEnabledOptions);
    }
}
