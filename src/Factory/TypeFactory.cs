/*
 * Fetches the list of program categories over HTTP and reports the outcome through exactly one of
 * three events. GetTypesAsync drops any earlier request, starts a WebClient download and starts a
 * DispatcherTimer; whichever ends first decides the event. On completion the reply is parsed into
 * TypeInfo objects and passed to GetTypesSucceed, and any exception goes to GetTypesFailed; a
 * timer tick raises GetTypesTimeout instead. Cancel is the cleanup step shared by all three paths.
 */
using System;
using System.Net;
using System.Collections.Generic;
using valvotec.sl.client.Entity;
using System.Windows.Threading;
using System.Xml;
using System.IO;

namespace valvotec.sl.client.Factory
{
    /// <summary>
    /// 提供了获取节目类别的服务
    /// </summary>
    public class TypeFactory
    {
        public delegate void GetTypesTimeoutEventHandler(object sender);
        public delegate void GetTypesSucceedEventHandler(object sender, List<TypeInfo> typeInfos);
        public delegate void GetTypesFailedEventHandler(object sender, Exception exc);

        /// <summary>
        /// 获取节目分类成功时响应的事件
        /// </summary>
        public event GetTypesSucceedEventHandler GetTypesSucceed;
        /// <summary>
        /// 获取节目分类失败时响应的事件
        /// </summary>
        public event GetTypesFailedEventHandler GetTypesFailed;
        /// <summary>
        /// 获取节目分类超时时响应的事件
        /// </summary>
        public event GetTypesTimeoutEventHandler GetTypesTimeout;

        /// <summary>
        /// 超时判断计数器
        /// </summary>
        private DispatcherTimer _timer;

        /// <summary>
        /// http通信类
        /// </summary>
        private WebClient _client;

        /// <summary>
        /// http获取数据之前的超时时间
        /// 默认为10秒
        /// </summary>
        private int _timeout = 10;

        /// <summary>
        /// The timer is only created and given its interval here; GetTypesAsync starts it, so no
        /// tick can fire before a request exists.
        /// </summary>
        public TypeFactory()
        {
            _timer = new DispatcherTimer();
            _timer.Tick += new EventHandler(timer_Tick);
            _timer.Interval = new TimeSpan(0, 0, _timeout);
        }

        /// <summary>
        /// The value is in whole seconds. Zero or negative values are stored and returned but leave
        /// the timer interval unchanged, e.g. setting 0 after the default keeps timing out at 10
        /// seconds.
        /// </summary>
        public int Timeout
        {
            get { return _timeout; }
            set
            {
                _timeout = value;
                if (_timer != null && value > 0)
                {
                    _timer.Interval = new TimeSpan(0, 0, value);
                }
            }
        }

        /// <summary>
        /// 如果http超时
        /// 则取消请求，并抛出超时响应的事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void timer_Tick(object sender, EventArgs e)
        {
            // Cancel runs before listeners are told. This detaches the completion handler, so the
            // timed-out download raises nothing further. A listener that calls GetTypesAsync from
            // here starts a fresh request that is left running.
            Cancel();
            if (GetTypesTimeout != null)
            {
                GetTypesTimeout(this);
            }
        }

        /// <summary>
        /// 取消获取的操作
        /// </summary>
        public void Cancel()
        {
            if (_timer != null)
            {
                _timer.Stop();
            }
            // Unhooking before CancelAsync keeps the cancelled download from reaching
            // client_DownloadStringCompleted. Clearing the field makes a repeated Cancel skip this
            // block.
            if (_client != null)
            {
                _client.DownloadStringCompleted -= client_DownloadStringCompleted;
                _client.CancelAsync();
                _client = null;
            }
        }

        /// <summary>
        /// 获取节目分类列表
        /// </summary>
        public void GetTypesAsync()
        {
            Cancel();
            string url = "http://vod.video.example/types-ex.ashx?platform=silverlight&auth=xxx&w-max=1024&forbidvip=1";
            _client = new WebClient();
            _client.DownloadStringCompleted += client_DownloadStringCompleted;
            _client.DownloadStringAsync(new Uri(url, UriKind.Absolute));
            // The timer is started after the download is issued. Either Cancel stops it on
            // completion, or it fires timer_Tick once, which stops it.
            _timer.Start();
        }

        private void client_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            try
            {

                // e.Result throws when the download failed or was cancelled, and bad XML or a
                // non-numeric tid or count throws during the parse. An exception thrown by a
                // GetTypesSucceed listener is also caught and reported through GetTypesFailed.
                List<TypeInfo> typeInfos = AnalysisXML(e.Result);
               
                // 回复中没有完整的 type 元素时为空列表。
                if (GetTypesSucceed != null)
                {
                    GetTypesSucceed(this, typeInfos);
                }
            }
            catch (Exception exc)
            {
                if (GetTypesFailed != null)
                {
                    GetTypesFailed(this, exc);
                }
            }
            finally
            {
                // 只清理本次请求：处理方法里若已发起新请求，_client 已换成新的，不能取消它。
                // 否则停掉超时计时器，使其在完成后不再触发。
                if (sender == _client)
                    Cancel();
            }
        }

        /// <summary>
        /// 解析获取到的类型
        /// </summary>
        /// <param name="result">接收到的结果</param>
        /// <returns></returns>
        private List<TypeInfo> AnalysisXML(string result)
        {
            // Reads the reply forward only. Inside each type element, the last tid, name and count
            // seen are kept; a missing child leaves 0, an empty name, or 0.
            XmlReader reader = XmlReader.Create(new StringReader(result));

            // 每个 type 元素加入一项，按回复中的顺序。
            List<TypeInfo> typeInfos = new List<TypeInfo>();
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "type")
                {
                    int typeid = 0;
                    string typeName = "";
                    int count=0;
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            string name = reader.Name;
                            // Steps onto the child's content so that Value holds its text, e.g.
                            // <tid>3</tid> gives 3. Int32.Parse throws on text that is not a
                            // number, which ends the whole parse.
                            reader.Read();
                            switch (name)
                            {
                                case "tid":
                                    typeid = Int32.Parse(reader.Value);
                                    break;
                                case "name":
                                    typeName = reader.Value;
                                    break;
                                case "count":
                                    count = Int32.Parse(reader.Value);
                                    break;
                            }
                        }
                        // The inner break returns to the outer loop, which looks for the next type
                        // element.
                        if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "type")
                        {
                            typeInfos.Add(new TypeInfo(typeid, typeName, count));
                            break;
                        }
                    }
                }

            }
            return typeInfos;
        }
    }
}
