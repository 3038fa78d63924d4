/*
 * Wraps the address that a navigation or new-window event concerns and is handed to event
 * handlers.
 */
namespace GameLauncher.Web
{
    /// <summary>
    /// 浏览器将要打开的地址
    /// </summary>
    public class WebBrowserUrl2
    {
        public string Url { get; set; }
    }
}
