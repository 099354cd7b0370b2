/*
 * Downloads channel lists from three server endpoints (rank, a paged list by type and tags, and
 * keyword search) and turns the XML reply into ChannelInfo objects. Each Get...Async method builds
 * a query string and hands it to Start. Start cancels any request in flight, records the request
 * kind in _kind, begins one WebClient download and arms a DispatcherTimer. The request ends either
 * in the download callback or in the timer's Tick; both stop the timer and, through Cancel, unhook
 * the callback, and the saved kind picks which of the three event sets to raise. Parsing is a
 * single forward XmlReader pass: AnalysisXML hands each v element to AnalysisChannel, and both
 * read element text through ReadText.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Threading;
using System.Xml;
using valvotec.sl.client.Entity;

namespace valvotec.sl.client.Factory
{
    /// <summary>
    /// 获取频道列表：排行（rank）、按类型与标签分页（list）、按关键字搜索（search）。
    /// 同一时间只有一个请求，新的请求先取消旧的；每个请求只会引发成功、失败、超时中的一个事件。
    /// </summary>
    public class ChannelFactory
    {
        #region 全局变量
        /// <summary>
        /// Rank results carry only the list. List and search results also carry the total channel
        /// count and the page count, read from the reply's count and page_count elements.
        /// </summary>
        public delegate void GetChannelsByRankSucceedEventHandler(object sender, List<ChannelInfo> channelInfos);
        public delegate void GetChannelsByRankFailedEventHandler(object sender, Exception exc);
        public delegate void GetChannelsByRankTimeoutEventHandler(object sender);

        public delegate void GetChannelsByListSucceedEventHandler(object sender, List<ChannelInfo> channelInfos, int channel_count, int page_count);
        public delegate void GetChannelsByListFailedEventHandler(object sender, Exception exc);
        public delegate void GetChannelsByListTimeoutEventHandler(object sender);

        public delegate void GetChannelsBySearchSucceedEventHandler(object sender, List<ChannelInfo> channelInfos, int channel_count, int page_count);
        public delegate void GetChannelsBySearchFailedEventHandler(object sender, Exception exc);
        public delegate void GetChannelsBySearchTimeoutEventHandler(object sender);

        public event GetChannelsByRankSucceedEventHandler GetChannelsByRankSucceed;
        public event GetChannelsByRankFailedEventHandler GetChannelsByRankFailed;
        public event GetChannelsByRankTimeoutEventHandler GetChannelsByRankTimeout;

        public event GetChannelsByListSucceedEventHandler GetChannelsByListSucceed;
        public event GetChannelsByListFailedEventHandler GetChannelsByListFailed;
        public event GetChannelsByListTimeoutEventHandler GetChannelsByListTimeout;

        public event GetChannelsBySearchSucceedEventHandler GetChannelsBySearchSucceed;
        public event GetChannelsBySearchFailedEventHandler GetChannelsBySearchFailed;
        public event GetChannelsBySearchTimeoutEventHandler GetChannelsBySearchTimeout;

        /// <summary>
        /// 当前请求的种类，决定完成或超时时引发哪一组事件。
        /// </summary>
        private enum RequestKind { Rank, List, Search }

        /// <summary>
        /// 超时秒数，默认 10 秒；每次发请求时读取。
        /// </summary>
        private int _timeout = 10;
        /// <summary>
        /// One timer is reused for every request. Start re-arms it and each way a request can end
        /// stops it, so a Tick means the current request ran out of time.
        /// </summary>
        private DispatcherTimer _timer;
        /// <summary>
        /// Holds the pending request's WebClient, or null when nothing is pending. Cancel nulls it,
        /// and the completion handler compares its sender against it.
        /// </summary>
        private WebClient _client;
        /// <summary>
        /// Keeps its value after a request ends, so it always names the kind of the request that
        /// was started last.
        /// </summary>
        private RequestKind _kind;
        #endregion

        #region 构造函数
        public ChannelFactory()
        {
            _timer = new DispatcherTimer();
            // The Tick handler is attached once, here; Start only changes the interval and starts
            // the timer.
            _timer.Tick += new EventHandler(timer_Tick);
        }
        #endregion

        #region Props
        /// <summary>
        /// Value is in seconds. Start reads it when arming the timer, so a change affects only
        /// requests started afterwards.
        /// </summary>
        public int Timeout
        {
            get { return _timeout; }
            set { _timeout = value; }
        }
        #endregion

        #region 超时处理
        /// <summary>
        /// 先取消请求再引发超时事件，迟到的回复找不到处理方法，什么也不引发。
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            // Cancel stops the timer, so Tick fires once per request, and it drops _client before
            // the timeout event is raised.
            Cancel();
            // _kind still holds the value Start set, so the switch raises the timeout event that
            // belongs to the request that timed out.
            switch (_kind)
            {
                case RequestKind.Rank:
                    if (GetChannelsByRankTimeout != null)
                        GetChannelsByRankTimeout(this);
                    break;
                case RequestKind.List:
                    if (GetChannelsByListTimeout != null)
                        GetChannelsByListTimeout(this);
                    break;
                case RequestKind.Search:
                    if (GetChannelsBySearchTimeout != null)
                        GetChannelsBySearchTimeout(this);
                    break;
            }
        }
        #endregion

        #region 取消未完成请求
        /// <summary>
        /// 可以重复调用。先摘掉完成处理方法再 CancelAsync，被取消的请求不会再报告。
        /// </summary>
        public void Cancel()
        {
            if (null != _timer)
                _timer.Stop();
            if (null != _client)
            {
                // Removing with a new delegate instance still works, because delegate equality
                // compares the target and the method, not the instance.
                _client.DownloadStringCompleted -= new DownloadStringCompletedEventHandler(client_DownloadStringCompleted);
                _client.CancelAsync();
                // A null _client means no request is pending; the completion handler's sender
                // check relies on this.
                _client = null;
            }
        }
        #endregion

        #region 发起请求
        /// <summary>
        /// 某类型按播放次数排行的前 count 个频道。
        /// </summary>
        public void GetChannelsByRankAsync(int type, int count)
        {
            // type and count are integers, so they are appended without escaping.
            string uri = "http://vod.example/rank.ashx?platform=silverlight&auth=xxx&type=" + type
                + "&count=" + count
                + "&forbidvip=1";
            Start(RequestKind.Rank, uri);
        }

        /// <summary>
        /// 某类型的频道，按所选标签过滤（tags 可为 null），页码从 1 开始。
        /// 每个标签按它的 Dimension（catalog/area/year）成为一个参数。
        /// </summary>
        public void GetChannelsByListAsync(int type, List<TagInfo> tags, int page, int pageSize)
        {
            // A StringBuilder is used because the number of tag parameters varies.
            StringBuilder uri = new StringBuilder("http://vod.example/list.ashx?platform=silverlight&auth=xxx&type=" + type);
            if (tags != null)
            {
                foreach (TagInfo tag in tags)
                {
                    // Null tags, tags without a dimension and tags with a null name are skipped
                    // rather than sent. An empty tag name is still sent as an empty value.
                    if (tag == null || string.IsNullOrEmpty(tag.Dimension) || tag.TagName == null)
                        continue;
                    // Both name and value are escaped, so a tag name containing & or = stays one
                    // parameter; for example, "a b" is sent as "a%20b".
                    uri.Append("&" + Uri.EscapeDataString(tag.Dimension) + "=" + Uri.EscapeDataString(tag.TagName));
                }
            }
            // Paging and the forbidvip flag always come after any tag parameters.
            uri.Append("&page=" + page + "&pagesize=" + pageSize + "&forbidvip=1");
            Start(RequestKind.List, uri.ToString());
        }

        /// <summary>
        /// 标题或标签含关键字的频道，页码从 1 开始。
        /// </summary>
        public void GetChannelsBySearchAsync(string key, int page, int pageSize)
        {
            // A null key is sent as an empty parameter, because Uri.EscapeDataString throws on
            // null.
            string uri = "http://vod.example/search.ashx?platform=silverlight&auth=xxx&key=" + Uri.EscapeDataString(key ?? "")
                + "&page=" + page
                + "&pagesize=" + pageSize
                + "&forbidvip=1";
            Start(RequestKind.Search, uri);
        }

        private void Start(RequestKind kind, string uri)
        {
            // Cancelling first abandons the previous request, so only the newest request can still
            // raise events.
            Cancel();
            _kind = kind;
            // Each request gets a new WebClient, since Cancel has unhooked and dropped the
            // previous one.
            _client = new WebClient();
            _client.DownloadStringCompleted += new DownloadStringCompletedEventHandler(client_DownloadStringCompleted);
            // If building the Uri throws, the exception reaches the caller and the timer is never
            // started, so no event is raised.
            _client.DownloadStringAsync(new Uri(uri, UriKind.Absolute));

            // Example: a Timeout of 10 gives a 10-second interval. TimeSpan(0, 0, s) accepts more
            // than 59 seconds, so 90 gives a minute and a half.
            _timer.Interval = new TimeSpan(0, 0, _timeout);
            _timer.Start();
        }
        #endregion

        #region 处理回复
        /// <summary>
        /// e.Result 在下载失败时抛出，与解析错误一样走失败事件；成功事件处理方法里抛出的异常也报告为失败。
        /// </summary>
        void client_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // The timer is stopped before any event is raised, so a reply that has arrived can't
            // be followed by a timeout.
            if (null != _timer)
                _timer.Stop();
            // The kind is copied because a handler raised below may start a new request, which
            // overwrites _kind. The catch must still report against this request's kind.
            RequestKind kind = _kind;
            try
            {
                int channelCount;
                int pageCount;
                // Both counts stay 0 when the reply has no count or page_count element. The rank
                // event does not pass them on.
                List<ChannelInfo> channelInfos = AnalysisXML(e.Result, out channelCount, out pageCount);
                switch (kind)
                {
                    case RequestKind.Rank:
                        if (GetChannelsByRankSucceed != null)
                            GetChannelsByRankSucceed(this, channelInfos);
                        break;
                    case RequestKind.List:
                        if (GetChannelsByListSucceed != null)
                            GetChannelsByListSucceed(this, channelInfos, channelCount, pageCount);
                        break;
                    case RequestKind.Search:
                        if (GetChannelsBySearchSucceed != null)
                            GetChannelsBySearchSucceed(this, channelInfos, channelCount, pageCount);
                        break;
                }
            }
            catch (Exception exc)
            {
                switch (kind)
                {
                    case RequestKind.Rank:
                        if (GetChannelsByRankFailed != null)
                            GetChannelsByRankFailed(this, exc);
                        break;
                    case RequestKind.List:
                        if (GetChannelsByListFailed != null)
                            GetChannelsByListFailed(this, exc);
                        break;
                    case RequestKind.Search:
                        if (GetChannelsBySearchFailed != null)
                            GetChannelsBySearchFailed(this, exc);
                        break;
                }
            }
            finally
            {
                // 只清理本次请求：处理方法里若已发起新请求，_client 已换成新的，不能取消它。
                if (sender == _client)
                    Cancel();
            }
        }

        /// <summary>
        /// 回复形如 &lt;root&gt;&lt;count&gt;C&lt;/count&gt;&lt;page_count&gt;PC&lt;/page_count&gt;&lt;v&gt;…&lt;/v&gt;…&lt;/root&gt;，
        /// 每个 &lt;v&gt; 的字段与 detail.ashx 相同；&lt;v&gt; 到结束标签才加入列表。
        /// </summary>
        private List<ChannelInfo> AnalysisXML(string result, out int channelCount, out int pageCount)
        {
            List<ChannelInfo> channelInfos = new List<ChannelInfo>();
            channelCount = 0;
            pageCount = 0;
            XmlReader reader = XmlReader.Create(new StringReader(result));
            // Element names are matched anywhere in the document. Elements inside a v are consumed
            // by AnalysisChannel, so a count nested in a channel is never seen here.
            while (reader.Read())
            {
                if (reader.NodeType != XmlNodeType.Element)
                    continue;
                switch (reader.Name)
                {
                    case "count":
                        // int.Parse throws on empty or non-numeric text, and that surfaces as the
                        // failed event. If count repeats, the last one wins.
                        channelCount = int.Parse(ReadText(reader), CultureInfo.InvariantCulture);
                        break;
                    case "page_count":
                        pageCount = int.Parse(ReadText(reader), CultureInfo.InvariantCulture);
                        break;
                    case "v":
                        // An empty v has no end tag and no fields, so it is skipped instead of
                        // producing a blank channel.
                        if (!reader.IsEmptyElement)
                            channelInfos.Add(AnalysisChannel(reader));
                        break;
                }
            }
            return channelInfos;
        }

        /// <summary>
        /// 从 &lt;v&gt; 读到 &lt;/v&gt;；缺少的字段为 0、空串或 false。
        /// </summary>
        private ChannelInfo AnalysisChannel(XmlReader reader)
        {
            // Invariant culture makes "7.5" parse the same way whatever the user's regional
            // settings are.
            CultureInfo ci = CultureInfo.InvariantCulture;
            int vid = 0;
            // Defaults are empty strings rather than null, so a channel with no title or tags
            // still gets non-null strings.
            string title = "";
            string playlink = "";
            int type = 0;
            string imgurl = "";
            string catalog = "";
            string director = "";
            string act = "";
            string year = "";
            string area = "";
            int state = 0;
            string note = "";
            double mark = 0.0;
            int bitrate = 0;
            int width = 0;
            int height = 0;
            bool isHD = false;
            bool isRecommand = false;
            bool isNew = false;
            bool is3D = false;
            double duration = 0;
            while (reader.Read())
            {
                // The end check comes first, so the loop stops on </v> and leaves the reader there
                // for AnalysisXML's next Read.
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "v")
                    break;
                if (reader.NodeType != XmlNodeType.Element)
                    continue;
                // An element with an unhandled name is ignored. Its text and end-tag nodes fail
                // the element check on later passes and are skipped.
                string nodeName = reader.Name;
                switch (nodeName)
                {
                    // If an element repeats inside one v, the later value overwrites the earlier
                    // one.
                    case "vid":
                        vid = int.Parse(ReadText(reader), ci);
                        break;
                    case "title":
                        title = ReadText(reader);
                        break;
                    case "playlink":
                        playlink = ReadText(reader);
                        break;
                    case "type":
                        type = int.Parse(ReadText(reader), ci);
                        break;
                    case "imgurl":
                        imgurl = ReadText(reader);
                        break;
                    case "catalog":
                        catalog = ReadText(reader);
                        break;
                    case "director":
                        director = ReadText(reader);
                        break;
                    case "act":
                        act = ReadText(reader);
                        break;
                    case "year":
                        year = ReadText(reader);
                        break;
                    case "area":
                        area = ReadText(reader);
                        break;
                    case "state":
                        state = int.Parse(ReadText(reader), ci);
                        break;
                    case "note":
                        note = ReadText(reader);
                        break;
                    case "mark":
                        mark = double.Parse(ReadText(reader), ci);
                        break;
                    case "bitrate":
                        bitrate = int.Parse(ReadText(reader), ci);
                        break;
                    case "resolution":
                        // "宽|高"，如 "1280|720"；没有 '|' 时宽高都为 0。
                        string[] wh = ReadText(reader).Split('|');
                        // Parts after the second are ignored, so "1|2|3" gives 1 and 2. A
                        // non-numeric part throws and fails the whole reply.
                        if (wh.Length > 1)
                        {
                            width = int.Parse(wh[0], ci);
                            height = int.Parse(wh[1], ci);
                        }
                        break;
                    case "flag":
                        // '|' 分隔的字母：h 高清、r 推荐、n 最新、d 3D。
                        foreach (string item in ReadText(reader).Split('|'))
                        {
                            switch (item)
                            {
                                case "h": isHD = true; break;
                                case "r": isRecommand = true; break;
                                case "n": isNew = true; break;
                                case "d": is3D = true; break;
                            }
                        }
                        break;
                    case "duration":
                        duration = double.Parse(ReadText(reader), ci);
                        break;
                }
            }
            // Arguments must follow the long constructor's order exactly. Swapping two strings or
            // two ints would compile and silently store values in the wrong fields.
            return new ChannelInfo(vid, title, playlink, type, imgurl, catalog, director, act, year, area,
                state, note, mark, bitrate, width, height, isHD, isRecommand, isNew, is3D, duration);
        }

        /// <summary>
        /// 读出当前元素的文本并停在它的结束标签上（空元素停在原处），外层的 Read 接着读下一个节点。
        /// </summary>
        private static string ReadText(XmlReader reader)
        {
            // An empty element has no end tag, so reading on would consume the next sibling's
            // nodes.
            if (reader.IsEmptyElement)
                return "";
            string text = "";
            // Reading stops at the first end tag, which for a text-only element is its own. Text
            // and CDATA pieces are joined, so "a" followed by CDATA "b" gives "ab", while comments
            // and whitespace nodes are skipped.
            while (reader.Read() && reader.NodeType != XmlNodeType.EndElement)
            {
                if (reader.NodeType == XmlNodeType.Text || reader.NodeType == XmlNodeType.CDATA)
                    text += reader.Value;
            }
            return text;
        }
        #endregion
    }
}
