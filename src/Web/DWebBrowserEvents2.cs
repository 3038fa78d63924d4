/*
 * Declares the browser control's COM event sink interface. It is dispatch-only, so events arrive
 * by dispatch id and the DispId on NewWindow3 selects it; the by-ref cancel lets the sink stop the
 * new window.
 */
using System.Runtime.InteropServices;

namespace GameLauncher.Web
{
    /// <summary>
    /// WebBrowser ActiveX 控件的事件接口, 只声明用到的 NewWindow3 (带新窗口地址)
    /// </summary>
    [ComImport, Guid("34A715A0-6587-11D0-924A-00A0C91110ED"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), TypeLibType(TypeLibTypeFlags.FHidden)]
    public interface DWebBrowserEvents2
    {
        [DispId(273)]
        void NewWindow3([In, Out, MarshalAs(UnmanagedType.IDispatch)] ref object ppDisp, [In, Out] ref bool cancel, [In] uint dwFlags,
            [In, MarshalAs(UnmanagedType.BStr)] string bstrUrlContext, [In, MarshalAs(UnmanagedType.BStr)] string bstrUrl);
    }
}
