// 替身（stand-in）：VOD 与 DAC 服务器，在 127.0.0.1 上用 TcpListener 回答 HTTP/1.1（每个连接一个请求）
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace VodServer
{
    /// <summary>
    /// 按 主机+路径 分派：vod.example 的 detail/rank/list/search/tags-ex.ashx，vod.video.example 的 types-ex.ashx，
    /// dac.vod.example 的 dac.ashx，media.vod.example 的 /play/&lt;vid&gt;/&lt;n&gt;.wmv。
    /// 请求行可以是绝对形式（经 http_proxy 而来），也可以是路径形式加 Host 头。
    /// </summary>
    public class Server
    {
        #region 全局变量
        private const string _dacKey = "valvotec";
        private static readonly string[] _dimensions = { "catalog", "area", "year", "director", "act" };
        private static readonly CultureInfo _ci = CultureInfo.InvariantCulture;

        private readonly Catalog _catalog;
        private readonly List<Dictionary<string, string>> _reports = new List<Dictionary<string, string>>();
        private TcpListener _listener;
        private long _delayTicks;
        #endregion

        #region 构造函数
        /// <summary>
        /// catalogPath 为 null 时用程序集旁边的 catalog.xml。
        /// </summary>
        public Server(string catalogPath = null)
        {
            _catalog = Catalog.Load(catalogPath ?? Path.Combine(AppContext.BaseDirectory, "catalog.xml"));
        }
        #endregion

        #region Props
        /// <summary>
        /// 每个请求回答前等待的时间（用于超时的测试），默认为 0。
        /// </summary>
        public TimeSpan Delay
        {
            get { return new TimeSpan(Interlocked.Read(ref _delayTicks)); }
            set { Interlocked.Exchange(ref _delayTicks, value.Ticks); }
        }

        /// <summary>
        /// 至今收到的 DAC 报告（按到达顺序，每个一份字段表的副本）。
        /// </summary>
        public List<Dictionary<string, string>> Reports
        {
            get
            {
                lock (_reports)
                {
                    return _reports.Select(r => new Dictionary<string, string>(r)).ToList();
                }
            }
        }
        #endregion

        #region 启动与停止
        /// <summary>
        /// 在 127.0.0.1:port 上开始监听（0 表示任取一个空闲端口），返回实际端口。
        /// </summary>
        public int Start(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            TcpListener listener = _listener;
            Task.Run(() => AcceptLoop(listener));
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        public void Stop()
        {
            if (_listener != null)
            {
                _listener.Stop();
                _listener = null;
            }
        }

        private async Task AcceptLoop(TcpListener listener)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return; // 已停止
                }
                _ = Task.Run(() => Handle(client));
            }
        }
        #endregion

        #region HTTP
        private async Task Handle(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    string head = await ReadHead(stream);
                    if (head == null)
                        return;
                    string[] lines = head.Split("\r\n");
                    string[] requestLine = lines[0].Split(' ');
                    if (requestLine.Length < 3)
                    {
                        await Write(stream, false, 400, "text/plain", "bad request");
                        return;
                    }
                    Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    for (int i = 1; i < lines.Length; i++)
                    {
                        int colon = lines[i].IndexOf(':');
                        if (colon > 0)
                            headers[lines[i].Substring(0, colon).Trim()] = lines[i].Substring(colon + 1).Trim();
                    }
                    string length;
                    if (headers.TryGetValue("Content-Length", out length))
                        await Skip(stream, int.Parse(length, _ci));

                    TimeSpan delay = Delay;
                    if (delay > TimeSpan.Zero)
                        await Task.Delay(delay);

                    int status;
                    string contentType;
                    string body;
                    Uri uri = ToUri(requestLine[1], headers);
                    if (uri == null)
                    {
                        status = 400; contentType = "text/plain"; body = "bad request";
                    }
                    else
                    {
                        Route(uri, out status, out contentType, out body);
                    }
                    await Write(stream, requestLine[0] == "HEAD", status, contentType, body);
                }
                catch (Exception)
                {
                    // 对方断开等：这个连接就此结束。
                }
            }
        }

        /// <summary>
        /// 读到空行为止，返回请求行和各头部（不含空行）；连接提前关闭时返回 null。
        /// </summary>
        private static async Task<string> ReadHead(NetworkStream stream)
        {
            List<byte> data = new List<byte>();
            byte[] one = new byte[1];
            while (data.Count < 65536)
            {
                int n = await stream.ReadAsync(one, 0, 1);
                if (n == 0)
                    return null;
                data.Add(one[0]);
                int c = data.Count;
                if (c >= 4 && data[c - 4] == '\r' && data[c - 3] == '\n' && data[c - 2] == '\r' && data[c - 1] == '\n')
                    return Encoding.UTF8.GetString(data.ToArray(), 0, c - 4);
            }
            return null;
        }

        private static async Task Skip(NetworkStream stream, int count)
        {
            byte[] buffer = new byte[4096];
            while (count > 0)
            {
                int n = await stream.ReadAsync(buffer, 0, Math.Min(count, buffer.Length));
                if (n == 0)
                    return;
                count -= n;
            }
        }

        private static Uri ToUri(string target, Dictionary<string, string> headers)
        {
            Uri uri;
            if (target.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
                return Uri.TryCreate(target, UriKind.Absolute, out uri) ? uri : null;
            string host;
            if (!target.StartsWith("/") || !headers.TryGetValue("Host", out host))
                return null;
            return Uri.TryCreate("http://" + host + target, UriKind.Absolute, out uri) ? uri : null;
        }

        private static async Task Write(NetworkStream stream, bool headOnly, int status, string contentType, string body)
        {
            byte[] content = Encoding.UTF8.GetBytes(body);
            string reason = status == 200 ? "OK" : status == 404 ? "Not Found" : "Bad Request";
            string head = "HTTP/1.1 " + status + " " + reason + "\r\n"
                + "Content-Type: " + contentType + "; charset=utf-8\r\n"
                + "Content-Length: " + content.Length + "\r\n"
                + "Connection: close\r\n\r\n";
            byte[] headBytes = Encoding.ASCII.GetBytes(head);
            await stream.WriteAsync(headBytes, 0, headBytes.Length);
            if (!headOnly)
                await stream.WriteAsync(content, 0, content.Length);
            await stream.FlushAsync();
        }
        #endregion

        #region 分派
        private void Route(Uri uri, out int status, out string contentType, out string body)
        {
            string host = uri.Host.ToLowerInvariant();
            string path = uri.AbsolutePath.ToLowerInvariant();
            string query = uri.Query.TrimStart('?');
            Dictionary<string, string> q = ParseQuery(query);
            XElement xml = null;
            string text = null;
            switch (host + path)
            {
                case "vod.video.example/types-ex.ashx":
                    xml = Types();
                    break;
                case "vod.example/tags-ex.ashx":
                    xml = Tags(Int(q, "type", 0), Get(q, "dimension"));
                    break;
                case "vod.example/detail.ashx":
                    xml = Detail(Int(q, "vid", -1));
                    break;
                case "vod.example/rank.ashx":
                    xml = Rank(Int(q, "type", 0), Int(q, "count", 0));
                    break;
                case "vod.example/list.ashx":
                    xml = List(q);
                    break;
                case "vod.example/search.ashx":
                    xml = Search(Get(q, "key"), Int(q, "page", 1), Int(q, "pagesize", 20));
                    break;
                case "dac.vod.example/dac.ashx":
                    text = Dac(query);
                    break;
                default:
                    if (host == "media.vod.example")
                        text = Media(path);
                    break;
            }
            if (xml != null)
            {
                status = 200; contentType = "text/xml"; body = xml.ToString(SaveOptions.DisableFormatting);
            }
            else if (text != null)
            {
                status = 200; contentType = "text/plain"; body = text;
            }
            else if (host == "dac.vod.example" && path == "/dac.ashx")
            {
                status = 400; contentType = "text/plain"; body = "bad request";
            }
            else
            {
                status = 404; contentType = "text/plain"; body = "not found";
            }
        }

        /// <summary>
        /// 键不分大小写，值去掉 URL 转义和两端空白（TagFactory 的地址里 type 两边有空格）。
        /// </summary>
        private static Dictionary<string, string> ParseQuery(string query)
        {
            Dictionary<string, string> result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string pair in query.Split('&'))
            {
                if (pair.Length == 0)
                    continue;
                int eq = pair.IndexOf('=');
                string key = Unescape(eq < 0 ? pair : pair.Substring(0, eq)).Trim();
                string value = eq < 0 ? "" : Unescape(pair.Substring(eq + 1)).Trim();
                result[key] = value;
            }
            return result;
        }

        private static string Unescape(string s)
        {
            return Uri.UnescapeDataString(s.Replace('+', ' '));
        }

        private static string Get(Dictionary<string, string> q, string key)
        {
            string value;
            return q.TryGetValue(key, out value) ? value : "";
        }

        private static int Int(Dictionary<string, string> q, string key, int defaultValue)
        {
            int value;
            return int.TryParse(Get(q, key), NumberStyles.Integer, _ci, out value) ? value : defaultValue;
        }
        #endregion

        #region VOD
        private XElement Types()
        {
            return new XElement("types", _catalog.Types.Select(t => new XElement("type",
                new XElement("tid", t.Key),
                new XElement("name", t.Value),
                new XElement("count", _catalog.Channels.Count(c => c.Type == t.Key)))));
        }

        /// <summary>
        /// 该类型频道在该维度上的标签及各自的频道数，多的在前，一样多时按首次出现的顺序。
        /// </summary>
        private XElement Tags(int type, string dimension)
        {
            List<string> order = new List<string>();
            Dictionary<string, int> counts = new Dictionary<string, int>();
            foreach (Channel c in _catalog.Channels.Where(c => c.Type == type))
            {
                string[] tags = c.Tags(dimension);
                if (tags == null)
                    break;
                foreach (string tag in tags.Distinct())
                {
                    if (!counts.ContainsKey(tag))
                    {
                        counts[tag] = 0;
                        order.Add(tag);
                    }
                    counts[tag]++;
                }
            }
            return new XElement("tags", order.OrderByDescending(t => counts[t]).Select(t => new XElement("tag",
                new XElement("name", t),
                new XElement("count", counts[t]))));
        }

        private XElement Detail(int vid)
        {
            Channel c = _catalog.Find(vid);
            return c == null ? null : new XElement("root", ChannelElement(c, true));
        }

        /// <summary>
        /// 按播放次数从多到少的前 count 个。
        /// </summary>
        private XElement Rank(int type, int count)
        {
            List<Channel> found = _catalog.Channels.Where(c => c.Type == type)
                .OrderByDescending(c => c.Plays).Take(Math.Max(0, count)).ToList();
            return Page(found, 1, Math.Max(1, found.Count));
        }

        /// <summary>
        /// 该类型里带有每个所给标签的频道（维度参数为 catalog/area/year/director/act）。
        /// </summary>
        private XElement List(Dictionary<string, string> q)
        {
            int type = Int(q, "type", 0);
            IEnumerable<Channel> found = _catalog.Channels.Where(c => c.Type == type);
            foreach (string dimension in _dimensions)
            {
                string tag = Get(q, dimension);
                if (tag.Length > 0)
                    found = found.Where(c => c.Tags(dimension).Contains(tag)).ToList();
            }
            return Page(found.ToList(), Int(q, "page", 1), Int(q, "pagesize", 20));
        }

        /// <summary>
        /// 标题或任一标签含关键字（不分大小写）的频道；关键字为空时没有结果。
        /// </summary>
        private XElement Search(string key, int page, int pageSize)
        {
            List<Channel> found = new List<Channel>();
            if (key.Length > 0)
            {
                found = _catalog.Channels.Where(c => Contains(c.Title, key)
                    || _dimensions.Any(d => Contains(string.Join(",", c.Tags(d)), key))).ToList();
            }
            return Page(found, page, pageSize);
        }

        private static bool Contains(string text, string key)
        {
            return text.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// 第 page 页（从 1 起），count 为全部结果数，page_count = ceil(count/pagesize)，至少为 1。
        /// </summary>
        private XElement Page(List<Channel> found, int page, int pageSize)
        {
            page = Math.Max(1, page);
            pageSize = Math.Max(1, pageSize);
            int pageCount = Math.Max(1, (found.Count + pageSize - 1) / pageSize);
            XElement root = new XElement("root",
                new XElement("count", found.Count),
                new XElement("page_count", pageCount));
            foreach (Channel c in found.Skip((page - 1) * pageSize).Take(pageSize))
            {
                root.Add(ChannelElement(c, false));
            }
            return root;
        }

        /// <summary>
        /// 字段与 ChannelDetailFactory 读的一样。vid 在 video_list 之前（各集要用它），
        /// playlink 在 video_list 之后（否则频道的 playlink 会被最后一集覆盖）。空字段写成 &lt;x&gt;&lt;/x&gt;，
        /// 不写成自闭合的形式，客户端的解析按“元素后面跟文本”读。
        /// </summary>
        private static XElement ChannelElement(Channel c, bool detail)
        {
            XElement v = new XElement("v",
                new XElement("vid", c.VID),
                new XElement("title", c.Title),
                new XElement("type", c.Type),
                new XElement("imgurl", "http://img.vod.example/" + c.VID + ".jpg"),
                new XElement("catalog", c.Catalog),
                new XElement("director", c.Director),
                new XElement("act", c.Act),
                new XElement("year", c.Year),
                new XElement("area", c.Area),
                new XElement("state", c.State),
                new XElement("note", c.Note),
                new XElement("mark", c.Mark.ToString("0.0", _ci)),
                new XElement("bitrate", c.Bitrate),
                new XElement("resolution", c.Resolution),
                new XElement("flag", c.Flag),
                new XElement("duration", c.Duration));
            if (detail && c.HasEpisodes)
            {
                v.Add(new XElement("video_list", c.Videos.Select((video, i) =>
                    new XElement("video", new XAttribute("title", video.Title), c.PlayLink(i + 1)))));
            }
            v.Add(new XElement("playlink", c.PlayLink(1)));
            if (detail)
                v.Add(new XElement("content", c.Content));
            return v;
        }

        /// <summary>
        /// /play/&lt;vid&gt;/&lt;n&gt;.wmv → 媒体长度（秒）；服务器没有的媒体返回 null（404）。
        /// </summary>
        private string Media(string path)
        {
            string[] parts = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
            int vid, n;
            if (parts.Length != 3 || parts[0] != "play" || !parts[2].EndsWith(".wmv")
                || !int.TryParse(parts[1], NumberStyles.Integer, _ci, out vid)
                || !int.TryParse(parts[2].Substring(0, parts[2].Length - 4), NumberStyles.Integer, _ci, out n))
                return null;
            Channel c = _catalog.Find(vid);
            if (c == null || n < 1 || n > c.Videos.Count || c.Videos[n - 1].Seconds == null)
                return null;
            return c.Videos[n - 1].Seconds.Value.ToString(_ci);
        }
        #endregion

        #region DAC
        /// <summary>
        /// 查询串是 util.Encode 的结果：十六进制 → 字节与 "valvotec" 循环异或 → UTF-8 → 查询串。
        /// 记下每个字段并打印一行；解不开时返回 null（400）。
        /// </summary>
        private string Dac(string query)
        {
            byte[] data;
            if (query.Length == 0)
                return null;
            try
            {
                data = Convert.FromHexString(query);
            }
            catch (FormatException)
            {
                return null;
            }
            byte[] key = Encoding.UTF8.GetBytes(_dacKey);
            for (int i = 0; i < data.Length; i++)
            {
                data[i] ^= key[i % key.Length];
            }
            string text = Encoding.UTF8.GetString(data);
            Dictionary<string, string> report = new Dictionary<string, string>();
            StringBuilder line = new StringBuilder("DAC");
            foreach (string pair in text.Split('&'))
            {
                if (pair.Length == 0)
                    continue;
                int eq = pair.IndexOf('=');
                string name = eq < 0 ? pair : pair.Substring(0, eq);
                string value = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1));
                report[name] = value;
                line.Append(" " + name + "=" + value);
            }
            lock (_reports)
            {
                _reports.Add(report);
                Console.Out.WriteLine(line.ToString());
            }
            return "ok";
        }
        #endregion
    }
}
