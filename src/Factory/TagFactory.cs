/*
 * Requests a tag list for a type ID and dimension from a remote handler and reports the outcome
 * through one of three events: success with the parsed list, failure with the exception, or
 * timeout. Each GetTagsAsync cancels any pending request and timer, stores the type and dimension,
 * starts the download and starts a DispatcherTimer. Whichever comes first ends the request. If the
 * completion comes first, it stops the timer. If the tick comes first, it cancels the request and
 * detaches the completion handler, so a late response is ignored.
 */
using System;
using System.Net;
using System.Windows;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Windows.Browser;
using System.Windows.Threading;
using valvotec.sl.client.Entity;
using valvotec.sl.client.Log;

namespace valvotec.sl.client.Factory
{
    public class TagFactory
    {
        #region 全局变量
        public delegate void GetTagsSucceedEventHandler(object sender,List<TagInfo> tagInfos);
        public event GetTagsSucceedEventHandler GetTagsSucceed;

        public delegate void GetTagsFailedEventHandler(object sender,Exception exc);
        public event GetTagsFailedEventHandler GetTagsFailed;

        public delegate void GetTagsTimeoutEventHandler(object sender);
        public event GetTagsTimeoutEventHandler GetTagsTimeout;

        /// <summary>
        /// In seconds. The default of 10 gives a 10-second limit per request.
        /// </summary>
        private int _timeout = 10;
        private DispatcherTimer _timer;
        private WebClient _client;
        private int _typeID;
        /// <summary>
        /// Kept from the last GetTagsAsync call so that every parsed TagInfo carries the request's
        /// type and dimension.
        /// </summary>
        private string _dimension = "";
        #endregion

        #region 构造函数
        public TagFactory()
        {
            _timer = new DispatcherTimer();
            _timer.Tick += new EventHandler(timer_Tick);
        }
        #endregion

        #region Props
        public int Timeout
        {
            get { return _timeout; }
            // Read only when the next GetTagsAsync sets the timer interval, so a change does not
            // affect a request already running.
            set { _timeout = value; }
        }
        #endregion

        #region 推荐频道定时器处理

        private void timer_Tick(object sender, EventArgs e)
        {
            if (null != _timer)
                _timer.Stop();
            // Cancel also detaches the completion handler, so after a timeout the caller gets only
            // GetTagsTimeout, never a later success or failure.
            Cancel();
            if (this.GetTagsTimeout != null)
            {
                this.GetTagsTimeout(this);
            }
        }

        #endregion

        #region 取消未完成请求
        /// <summary>
        /// Shared by a new request, the timeout tick and the end of a completion. It can be called
        /// repeatedly: once _client is null, only the timer stop runs again.
        /// </summary>
        public void Cancel()
        {
            if (null != _timer)
                _timer.Stop();
            if (null != _client)
            {
                _client.DownloadStringCompleted -= new DownloadStringCompletedEventHandler(client_DownloadStringCompleted);
                _client.CancelAsync();
                _client = null;
            }
        }
        #endregion

        #region 获取标签列表
        public void GetTagsAsync(int type_id, string dimension)
        {

            Cancel();
            _client = new WebClient();
            _typeID = type_id;
            _dimension = dimension;
            string uri = " http://vod.example/tags-ex.ashx?platform=silverlight&auth=xxx&type= "
                + type_id
                + "&w-max=1024&dimension="
                + dimension+"&forbidvip=1";
            _client.DownloadStringAsync(new Uri(uri, UriKind.Absolute));
            _client.DownloadStringCompleted += new DownloadStringCompletedEventHandler(client_DownloadStringCompleted);

            // The interval is rebuilt on each call. Timeout = 10 gives new TimeSpan(0, 0, 10),
            // which is 10 seconds.
            _timer.Interval = new TimeSpan(0, 0, _timeout);
            _timer.Start();
        }

        void client_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // The timer is stopped before the handlers run, so a tick cannot fire while
            // subscribers handle the result.
            if (null != _timer)
                _timer.Stop();
            try
            {
                // e.Result throws on a network error or cancellation, and parse errors throw too.
                // Both reach subscribers through GetTagsFailed.
                List<TagInfo> tagInfos = AnalysisXML(e.Result);
                if (null != GetTagsSucceed)
                {
                    GetTagsSucceed(this,tagInfos);
                }
            }
            catch (Exception ex)
            {
                if (null != GetTagsFailed)
                {
                    GetTagsFailed(this, ex);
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
        /// Scans for tag elements. For each one, it reads until the matching end tag and collects
        /// the name and count children. Other child elements are ignored.
        /// </summary>
        private List<TagInfo> AnalysisXML(string result)
        {
            List<TagInfo> tagInfos = new List<TagInfo>();
            TextReader reader = new StringReader(result);
            XmlReader xmlReader = XmlReader.Create(reader);
            while (xmlReader.Read())
            {
                if (XmlNodeType.Element == xmlReader.NodeType && "tag" == xmlReader.Name)
                {
                    // These defaults apply when a tag has no name or count child, so such a tag
                    // still produces an entry.
                    string name="";
                    int count=0;
                    while (xmlReader.Read())
                    {
                        if (XmlNodeType.Element == xmlReader.NodeType)
                        {
                            string elementName = xmlReader.Name;
                            // This moves to the node after the child's start tag, normally its
                            // text, whose Value is taken as the content.
                            xmlReader.Read();
                            switch (elementName)
                            {
                                case "name":
                                    name = xmlReader.Value;
                                    break;
                                case "count":
                                    // int.Parse throws on non-numeric or empty content, which
                                    // aborts the whole parse and raises GetTagsFailed.
                                    count = int.Parse(xmlReader.Value);
                                    break;
                            }
                        }
                        if (XmlNodeType.EndElement == xmlReader.NodeType && "tag" == xmlReader.Name)
                        {
                            // Example: a tag with name News and count 12, fetched for type 3,
                            // gives TagInfo(3, dimension, "News", 12).
                            tagInfos.Add(new TagInfo(_typeID, _dimension, name, count));
                            break;
                        }
                    }
                }
            }
            return tagInfos;
        }
        #endregion
    }
}
