/*
 * Reads the primary screen's size in pixels and takes the taskbar height as bounds height minus
 * working-area height, e.g. 1080 − 1040 = 40. A taskbar at the side gives 0.
 */
using System.Drawing;
using System.Windows.Forms;

namespace GameLauncher.Utility
{
    /// <summary>
    /// 主屏幕的像素尺寸与任务栏高度
    /// </summary>
    public static class DpiArea
    {
        public static Size Desktop
        {
            get { return Screen.PrimaryScreen.Bounds.Size; }
        }

        public static int TaskBarHeight
        {
            get { return Screen.PrimaryScreen.Bounds.Height - Screen.PrimaryScreen.WorkingArea.Height; }
        }
    }
}
