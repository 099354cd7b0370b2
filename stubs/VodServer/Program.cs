// 替身（stand-in）：VOD 与 DAC 服务器的命令行入口：dotnet run --project stubs/VodServer -- PORT [catalog.xml]
using System;
using System.Globalization;
using System.Threading;

namespace VodServer
{
    public static class Program
    {
        /// <summary>
        /// 端口默认 8750，0 表示任取空闲端口；打印 "listening on 127.0.0.1:PORT"，直到 Ctrl+C 或进程结束。
        /// </summary>
        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0], CultureInfo.InvariantCulture) : 8750;
            Server server = new Server(args.Length > 1 ? args[1] : null);
            int actual = server.Start(port);
            Console.Out.WriteLine("listening on 127.0.0.1:" + actual);

            ManualResetEvent done = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; done.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => done.Set();
            done.WaitOne();
            server.Stop();
            return 0;
        }
    }
}
