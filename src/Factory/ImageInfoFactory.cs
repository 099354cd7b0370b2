/*
 * Downloads Images/Data.xml relative to the application and turns each Image element into an
 * ImageInfo, then raises GetImageInfo with the list. Each GetImageInfos call first cancels the
 * previous WebClient, so only the latest request reaches the parser. A download or parse error is
 * caught and logged, and no event is raised. An empty result raises nothing either.
 */
using System;
using System.Collections.Generic;
using System.Net;
using valvotec.sl.client.Entity;
using System.Windows;
using System.Xml;
using System.IO;
using valvotec.sl.client.Log;

namespace valvotec.sl.client.Factory
{
    public class ImageInfoFactory
    {
        #region 全局变量
        public delegate void GetImageInfoEventHandler(object sender,List<ImageInfo> imageInfos);
        public event GetImageInfoEventHandler GetImageInfo;
        /// <summary>
        /// The client of the pending request, or null when there is none.
        /// </summary>
        private WebClient _client;
        #endregion

        #region 构造函数
        public ImageInfoFactory()
        {
            
        }
        #endregion

        #region 取消挂起的请求
        public void Cancel()
        {
            if (null != _client)
            {
                // The handler is detached before CancelAsync, so the cancelled download never
                // reaches client_DownloadStringCompleted.
                _client.DownloadStringCompleted -= new DownloadStringCompletedEventHandler(client_DownloadStringCompleted);
                _client.CancelAsync();
                _client = null;
            }
        }
        #endregion

        #region 读取图片信息
        public void GetImageInfos()
        {
            Cancel();
            _client = new WebClient();
            _client.DownloadStringCompleted += new DownloadStringCompletedEventHandler(client_DownloadStringCompleted);
            _client.DownloadStringAsync(new Uri("Images/Data.xml", UriKind.Relative));
        }

        void client_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            try
            {
                List<ImageInfo> imageInfos = new List<ImageInfo>();
                //获取xml文件
                XmlReader reader = XmlReader.Create(new StringReader(e.Result));
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "Image")
                    {
                        // ReadToFollowing searches forward through the document, not only inside
                        // this Image, so the children must appear in the order ID, Name, Remark,
                        // URL.
                        reader.ReadToFollowing("ID");
                        // A non-numeric ID throws, which drops the whole list, including images
                        // already parsed.
                        int id = Convert.ToInt32(reader.ReadElementContentAsString());

                        reader.ReadToFollowing("Name");
                        string name = reader.ReadElementContentAsString();

                        reader.ReadToFollowing("Remark");
                        string remark = reader.ReadElementContentAsString();

                        reader.ReadToFollowing("URL");
                        string url = reader.ReadElementContentAsString();

                        imageInfos.Add(new ImageInfo(id, name, remark, url));
                    }
                }

                // An empty list is not delivered, so subscribers cannot tell an empty file from a
                // failed one.
                if (imageInfos.Count != 0 && null != GetImageInfo)
                {
                    GetImageInfo(this, imageInfos);
                }
            }
            catch (Exception ex)
            {
                LogManager.Ins.DebugLog("ImageInfoFactory解析出错:" + ex.Message);
            }
            finally
            {
                // 只清理本次请求：处理方法里若已发起新请求，_client 已换成新的，不能取消它。
                if (sender == _client)
                    Cancel();
            }
        }
        #endregion
    }
}
