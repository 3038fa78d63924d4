// 替身 (stand-in): 游戏客户端 GameClient.exe 的替身, 不是真正的游戏.
// 只显示启动它的命令行 (MainWindow.StartGame 传入的 -screen-fullscreen, -screen-width, -screen-height 等参数).
using System;

namespace GameClient
{
    internal static class Program
    {
        private static void Main()
        {
            Console.WriteLine(Environment.CommandLine);
            Console.ReadLine();
        }
    }
}
