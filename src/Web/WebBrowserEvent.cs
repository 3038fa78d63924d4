namespace GameLauncher.Web
{
    /// <summary>
    /// 浏览器事件的处理结果: 处理者是否取消
    /// </summary>
    public class WebBrowserEvent
    {
        public bool Cancel { get; set; }
    }
}
