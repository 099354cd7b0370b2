/*
 * Fetches one channel's detail XML by video id, turns it into a ChannelDetailInfo and reports the
 * outcome through the success, failure or timeout event. GetChannelDetailAsync cancels any earlier
 * request, starts a WebClient download and starts a DispatcherTimer, and whichever finishes first
 * decides the outcome. The timer tick cancels the download and raises the timeout event. A
 * completed download stops the timer, parses the text with AnalysisXML and raises the success or
 * failure event. Cancel detaches the completion handler, so a cancelled request raises nothing
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows.Threading;
using System.Xml;
using System.IO;
using System.Globalization;
using valvotec.sl.client.Entity;

namespace valvotec.sl.client.Factory
{
    /// <summary>
    /// 获取频道详细信息的工厂类
    /// </summary>
    public class ChannelDetailFactory
    {
        public delegate void GetChannelDetailByVIDSucceedEventHandler(object sender, ChannelDetailInfo channelDetailInfo);

        public delegate void GetChannelDetailByVIDFailedEventHandler(object sender, Exception exc);

        public delegate void GetChannelDetailTimeoutEventHandler(object sender);

        public event GetChannelDetailByVIDSucceedEventHandler GetChannelDetailByVIDSucceed;
        public event GetChannelDetailByVIDFailedEventHandler GetChannelDetailByVIDFailed;
        public event GetChannelDetailTimeoutEventHandler GetChannelDetailTimeout;//获取频道详细信息超时

        /// <summary>
        /// _timer and _client belong to the current request only; Cancel stops the first and
        /// discards the second.
        /// </summary>
        private DispatcherTimer _timer;
        /// <summary>
        /// Seconds. It is read when a request starts, so setting Timeout affects the next request,
        /// not one already running.
        /// </summary>
        private int _timeout = 10;//定时器超时时间
        private WebClient _client;

        public ChannelDetailFactory()
        {
            _timer = new DispatcherTimer();
            // 初始间隔；每次请求开始时再按当时的 Timeout 重设。
            _timer.Interval = new TimeSpan(0, 0, _timeout);

            _timer.Tick += new EventHandler(timer_Tick);
        }

        public int Timeout
        {
            set { _timeout = value; }
            get { return _timeout; }
        }

        /// <summary>
        /// A DispatcherTimer repeats, but Cancel stops it here, so each request gets at most one
        /// timeout.
        /// </summary>
        void timer_Tick(object sender, EventArgs e)
        {
            Cancel();

            if (this.GetChannelDetailTimeout != null)
                this.GetChannelDetailTimeout(this);
        }

        public void Cancel()
        {
            if (_timer != null)
                _timer.Stop();

            if (_client != null)
            {
                // The handler is detached before CancelAsync because a cancelled download still
                // completes. Without this, reading its Result would throw and raise the failure
                // event for a request the caller already dropped.
                _client.DownloadStringCompleted -= new DownloadStringCompletedEventHandler(client_DownloadStringCompleted);
                _client.CancelAsync();
                _client = null;
            }
        }

        public void GetChannelDetailAsync(int channel_vid)
        {
            String url = "http://vod.example/detail.ashx?platform=silverlight&auth=xxx&vid=" + channel_vid;

            // Drops any request in flight so its late result cannot reach the events meant for
            // this one.
            Cancel();

            _client = new WebClient();

            _client.DownloadStringCompleted += new DownloadStringCompletedEventHandler(client_DownloadStringCompleted);
            _client.DownloadStringAsync(new Uri(url, UriKind.Absolute));

            // The interval is reset from _timeout before each start; for example, Timeout = 5
            // gives the download five seconds before timer_Tick fires.
            _timer.Interval = new TimeSpan(0, 0, _timeout);
            _timer.Start();
        }

        void client_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            try
            {
                // Reading e.Result throws when the download failed or was cancelled, so network
                // errors also end in the failure event, as do XML and number-format errors from
                // AnalysisXML. AnalysisXML returns null when the text has no closed "v" element,
                // and that null is passed to the success event.
                ChannelDetailInfo channelDetailInfo = AnalysisXML(e.Result);
                if (this.GetChannelDetailByVIDSucceed != null)
                    this.GetChannelDetailByVIDSucceed(this, channelDetailInfo);
            }
            catch (Exception exc)
            {
                if (this.GetChannelDetailByVIDFailed != null)
                    this.GetChannelDetailByVIDFailed(this, exc);
            }
            finally
            {
                // 只清理本次请求：处理方法里若已发起新请求，_client 已换成新的，不能取消它。
                if (sender == _client)
                    Cancel();
            }
        }


        /// <summary>
        /// The last complete "v" element sets the return value. A later "v" overwrites an earlier
        /// one, since the outer loop keeps reading.
        /// </summary>
        private ChannelDetailInfo AnalysisXML(String result)
        {
            XmlReader reader = XmlReader.Create(new StringReader(result));
            ChannelDetailInfo channelDetailInfo = null;
            // The outer loop scans for a "v" start element; once one is found, the inner loop
            // below consumes nodes until its closing tag.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == "v")
                    {
                        // Fields absent from the XML keep these defaults in the result.
                        int vid = 0;
                        string title = "";
                        string programTitle = "";
                        string programPlayLink = "";//各集的播放地址
                        string playlink = "";
                        int type = 0;
                        string imgurl = "";
                        string catalog = "";
                        string director = "";//影片的导演列表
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
                        String content = "";
                        List<ProgramInfo> programInfoList = new List<ProgramInfo>();
                        while (reader.Read())
                        {
                            // Episodes come from "video" elements inside "video_list": the title
                            // comes from the attribute and the link from the text node read next.
                            // Each ProgramInfo takes the vid parsed so far, so if "vid" appears
                            // after "video_list" every episode gets 0.
                            if (reader.Name == "video_list")
                            {
                                while (reader.Read())
                                {
                                    if (reader.IsStartElement() && reader.Name == "video")
                                    {
                                        programTitle = reader.GetAttribute("title");
                                        reader.Read();
                                        // 各集的地址另存，不覆盖影片自己的 playlink。
                                        programPlayLink = reader.Value;
                                        programInfoList.Add(new ProgramInfo(vid, programTitle, programPlayLink));
                                    }

                                    // The episode loop stops on the closing tag and leaves the
                                    // reader there, so the checks below match nothing and the
                                    // inner loop reads on.
                                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "video_list")
                                        break;
                                }
                            }
                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                String nodeName = reader.Name;

                                // Steps onto the element's text node; the switch reads that node's
                                // Value, so each field is expected to hold plain text.
                                reader.Read();

                                switch (nodeName)
                                {
                                    case "vid":
                                        // int.Parse throws on empty or non-numeric text, which
                                        // ends parsing and reaches the failure event through the
                                        // caller's catch.
                                        vid = int.Parse(reader.Value);
                                        break;
                                    case "type":
                                        type = int.Parse(reader.Value);
                                        break;
                                    case "playlink":
                                        playlink = reader.Value;
                                        break;
                                    case "title":
                                        title = reader.Value;
                                        break;
                                    case "catalog":
                                        catalog = reader.Value;
                                        break;
                                    case "director":
                                        director = reader.Value;
                                        break;
                                    case "act":
                                        act = reader.Value;
                                        break;
                                    case "year":
                                        year = reader.Value;
                                        break;
                                    case "area":
                                        area = reader.Value;
                                        break;
                                    case "imgurl":
                                        imgurl = reader.Value;
                                        break;
                                    case "state":
                                        state = int.Parse(reader.Value);
                                        break;
                                    case "note":
                                        note = reader.Value;
                                        break;
                                    case "mark":
                                        // 服务器用小数点，按固定区域解析，不随当前区域而变。
                                        mark = double.Parse(reader.Value, CultureInfo.InvariantCulture);
                                        break;
                                    case "bitrate":
                                        bitrate = int.Parse(reader.Value);
                                        break;
                                    case "resolution":
                                        // Expects "width|height": "1280|720" gives width 1280 and
                                        // height 720, while text without a '|' leaves both at 0.
                                        string[] wh = reader.Value.Split('|');
                                        if (wh.Length > 1)
                                        {
                                            width = int.Parse(wh[0]);
                                            height = int.Parse(wh[1]);
                                        }
                                        break;
                                    case "flag":
                                        // Flags are '|'-separated letters, e.g. "h|d" sets isHD and
                                        // is3D. Unknown letters are ignored.
                                        string[] arrFlag = reader.Value.Split('|');
                                        foreach (var item in arrFlag)
                                        {
                                            switch (item)
                                            {
                                                case "h":
                                                    isHD = true;
                                                    break;
                                                case "r":
                                                    isRecommand = true;
                                                    break;
                                                case "n":
                                                    isNew = true;
                                                    break;
                                                case "d":
                                                    is3D = true;
                                                    break;
                                            }
                                        }
                                        break;
                                    case "duration":
                                        // Parsed with the invariant culture like mark, so "5400.5"
                                        // is always read with a dot as the decimal separator.
                                        duration = double.Parse(reader.Value, CultureInfo.InvariantCulture);
                                        break;
                                    case "content":
                                        content = reader.Value;
                                        break;
                                }
                            }

                            // The result is built only on the "v" closing tag, so a "v" element
                            // cut off before it leaves the earlier result, or null.
                            if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "v")
                            {
                                channelDetailInfo = new ChannelDetailInfo(vid, title, playlink, type, imgurl, catalog, director, act, year, area, state, note, mark, bitrate, width, height, isHD, isRecommand, isNew, is3D, duration,content, programInfoList);
                                break;
                            }
                        }
                    }
                }
            }

            return channelDetailInfo;
        }
    }
}
