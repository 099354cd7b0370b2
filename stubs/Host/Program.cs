// 替身（stand-in）：浏览器插件宿主的命令行入口。
// 用法：Host [--oob] [--width W] [--height H] [--source 路径]，之后每行一条命令（screen、click N、type N 文字、
// key [N] KEY、wheel N DELTA、enter N、leave N、drag N DX DY、swipe left|right|up|down、zoom in|out、wait 秒、quit）。
using System;
using System.Globalization;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            bool outOfBrowser = false;
            double width = 1024;
            double height = 768;
            Uri source = null;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--oob":
                        outOfBrowser = true;
                        break;
                    case "--width":
                        width = double.Parse(args[++i], CultureInfo.InvariantCulture);
                        break;
                    case "--height":
                        height = double.Parse(args[++i], CultureInfo.InvariantCulture);
                        break;
                    case "--source":
                        source = new Uri(System.IO.Path.GetFullPath(args[++i]));
                        break;
                }
            }
            // 消息框与脚本没有浏览器可显示，写到屏幕输出里
            System.Windows.Plugin.LogWriter = Console.Out;
            PluginHost host = new PluginHost(source ?? PluginHost.DefaultSource(), width, height, outOfBrowser);
            Console.Write(host.Screen());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                Console.WriteLine("> " + line);
                string output = host.Execute(line);
                Console.Write(output.EndsWith("\n") ? output : output + Environment.NewLine);
                if (line.Trim() == "quit")
                {
                    return 0;
                }
                // 窗口已关闭（浏览器外的 关闭），应用已退出
                if (System.Windows.Plugin.IsClosed)
                {
                    Console.WriteLine("bye");
                    return 0;
                }
            }
            host.Quit();
            return 0;
        }
    }
}
