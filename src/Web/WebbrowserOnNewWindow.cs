/*
 * Hosts a WinForms WebBrowser inside a WPF Grid through WindowsFormsHost and raises NewNavigate
 * and BeforeNewWindow for its navigations and pop-ups. The constructor subscribes to Navigating,
 * InitialShow attaches the control to the grid, and ShowWB makes it visible. The COM event sink is
 * attached on the first navigation; after that, NewWindow3 calls reach this object.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Grid = System.Windows.Controls.Grid;

namespace GameLauncher.Web
{
    /// <summary>
    /// 把 WinForms 浏览器放进 WPF 的 Grid, 并转发导航与新窗口事件
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class WebbrowserOnNewWindow : DWebBrowserEvents2
    {
        private readonly Grid container;
        private readonly WindowsFormsHost host = new WindowsFormsHost();
        /// <summary>
        /// Stays null until the first navigation; the null check in OnNavigating keeps the sink
        /// from being connected twice.
        /// </summary>
        private AxHost.ConnectionPointCookie cookie;

        public WebBrowser WB { get; private set; }

        public event Action<WebBrowserUrl2, WebBrowserEvent> NewNavigate;

        public event Action<WebBrowserUrl2, WebBrowserEvent> BeforeNewWindow;

        public WebbrowserOnNewWindow(WebBrowser webBrowser, Grid container)
        {
            WB = webBrowser;
            this.container = container;
            WB.Navigating += OnNavigating;
        }

        public void InitialShow()
        {
            host.Child = WB;
            container.Children.Add(host);
        }

        public void ShowWB()
        {
            host.Visibility = Visibility.Visible;
            WB.Visible = true;
        }

        private void OnNavigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            // 控件导航时 ActiveX 已创建, 此时接上它的事件以取得新窗口的地址
            if (cookie == null)
            {
                cookie = new AxHost.ConnectionPointCookie(WB.ActiveXInstance, this, typeof(DWebBrowserEvents2));
            }

            WebBrowserEvent webBrowserEvent = new WebBrowserEvent();
            NewNavigate?.Invoke(new WebBrowserUrl2 { Url = e.Url.ToString() }, webBrowserEvent);
            // A handler that sets Cancel stops the navigation; with no handlers it stays false and
            // the navigation proceeds.
            e.Cancel = webBrowserEvent.Cancel;
        }

        void DWebBrowserEvents2.NewWindow3(ref object ppDisp, ref bool cancel, uint dwFlags, string bstrUrlContext, string bstrUrl)
        {
            // 不弹出新窗口, 由处理者决定是否在面板内打开
            cancel = true;
            // The pop-up is already suppressed above, whatever the handlers do; they receive only
            // the target address.
            BeforeNewWindow?.Invoke(new WebBrowserUrl2 { Url = bstrUrl }, new WebBrowserEvent { Cancel = true });
        }
    }
}
