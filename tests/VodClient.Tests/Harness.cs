/*
 * Shared harness for all tests. A module initializer starts one VodServer.Server on a port it
 * picks itself, points http_proxy at it and moves the data directory under a per-process temp
 * folder, all before any test runs. Every session talks to that one server, and its Reports list
 * keeps growing across tests. Session wraps one PluginHost launch and keeps the last screen text
 * in Screen. Elements are found by substring on that text, and Click turns the leading number of
 * the nth matching line into a "click" command. Parallel tests are disabled because the server,
 * the store and Application.Current are shared.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VodClient.Tests
{
    /// <summary>
    /// 进程内的 VOD/DAC 服务器替身（空闲回环端口），http_proxy 指向它；隔离存储放在临时目录
    /// </summary>
    internal static class Vod
    {
        /// <summary>
        /// One server for the whole run. Reports accumulate across tests, so callers take
        /// Reports.Count before acting and read only from that point on.
        /// </summary>
        public static readonly VodServer.Server Server = new VodServer.Server();

        /// <summary>
        /// A module initializer runs before any code in this assembly, so the environment is in
        /// place before the first PluginHost is created.
        /// </summary>
        [ModuleInitializer]
        internal static void Init()
        {
            // The folder name carries the process id, so separate test processes get separate data
            // directories.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "vodclient-tests-" + Environment.ProcessId));
            // Port 0 lets the server choose a free port, and the number Start returns becomes the
            // proxy address.
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + Server.Start(0));
        }

        /// <summary>DAC 报告中 logname 为 name 的那些，从 from 起</summary>
        public static List<Dictionary<string, string>> Reports(string name, int from = 0)
        {
            // Skip(from) drops reports sent before the caller's snapshot. TryGetValue makes a
            // report without a logname key drop out instead of throwing.
            return Server.Reports.Skip(from).Where(r => r.TryGetValue("logname", out var n) && n == name).ToList();
        }

        /// <summary>
        /// Deletes each file at the root of the user store, which gives the next launch an empty
        /// store.
        /// </summary>
        public static void ClearStore()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                foreach (string file in store.GetFileNames("*"))
                {
                    store.DeleteFile(file);
                }
            }
        }
    }

    /// <summary>
    /// 一次启动：宿主替身创建 App，命令与屏幕同 README
    /// </summary>
    internal sealed class Session : IDisposable
    {
        public readonly PluginHost Host;
        public string Screen;

        /// <summary>
        /// Unless keepStore is set the store is wiped first, so a later Session with keepStore:
        /// true sees what the previous one saved.
        /// </summary>
        public Session(bool outOfBrowser = false, bool keepStore = false, double width = 1024, double height = 768)
        {
            if (!keepStore)
            {
                Vod.ClearStore();
            }
            Host = new PluginHost(PluginHost.DefaultSource(), width, height, outOfBrowser);
            // Screen holds the latest screen dump, and every lookup below reads this text, not the
            // live UI.
            Screen = Host.Screen();
        }

        public string Do(string command)
        {
            Screen = Host.Execute(command);
            return Screen;
        }

        /// <summary>
        /// Plain substring match per line, so a short text can match more lines than intended.
        /// </summary>
        public string[] Lines(string text)
        {
            return Screen.Split('\n').Where(l => l.Contains(text)).ToArray();
        }

        /// <summary>屏幕上第 nth 个含 text 的行</summary>
        public string Line(string text, int nth = 0)
        {
            string[] lines = Lines(text);
            Assert.True(lines.Length > nth, "not on screen: " + text + "\n" + Screen);
            return lines[nth];
        }

        /// <summary>屏幕上第 nth 个含 text 的行的序号</summary>
        public int Index(string text, int nth = 0)
        {
            // The element number is the first space-separated token of the trimmed line; for
            // example "  12 Button xStopButton" gives 12.
            return int.Parse(Line(text, nth).Trim().Split(' ')[0], CultureInfo.InvariantCulture);
        }

        public string Click(string text, int nth = 0)
        {
            return Do("click " + Index(text, nth));
        }

        public void Dispose()
        {
            Host.Quit();
        }
    }
}
