// 替身（stand-in）：VOD 服务器替身读入的节目目录（catalog.xml）
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;

namespace VodServer
{
    /// <summary>
    /// 一个频道；Videos 是它的各集（没有分集时只有一个不带标题的媒体），Seconds 为 null 表示服务器没有这段媒体。
    /// </summary>
    public class Channel
    {
        public int VID;
        public int Type;
        public string Title = "";
        public string Catalog = "";
        public string Area = "";
        public string Year = "";
        public string Director = "";
        public string Act = "";
        public int Plays;
        public double Mark;
        public int Bitrate;
        public string Resolution = "";
        public string Flag = "";
        public int State;
        public string Note = "";
        public string Content = "";
        /// <summary>
        /// 片长（分钟），客户端的详细信息以“分钟”显示。
        /// </summary>
        public int Duration;
        public bool HasEpisodes;
        public List<Video> Videos = new List<Video>();

        /// <summary>
        /// 某一维度（catalog/area/year/director/act）的标签，逗号分隔。
        /// </summary>
        public string[] Tags(string dimension)
        {
            string text;
            switch (dimension)
            {
                case "catalog": text = Catalog; break;
                case "area": text = Area; break;
                case "year": text = Year; break;
                case "director": text = Director; break;
                case "act": text = Act; break;
                default: return null;
            }
            return text.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        }

        public string PlayLink(int n)
        {
            return "http://media.vod.example/play/" + VID + "/" + n + ".wmv";
        }
    }

    public class Video
    {
        public string Title = "";
        public double? Seconds;
    }

    public class Catalog
    {
        #region 全局变量
        private readonly List<KeyValuePair<int, string>> _types = new List<KeyValuePair<int, string>>();
        private readonly List<Channel> _channels = new List<Channel>();
        #endregion

        /// <summary>
        /// 类型号与名称，按目录里的顺序。
        /// </summary>
        public List<KeyValuePair<int, string>> Types { get { return _types; } }
        public List<Channel> Channels { get { return _channels; } }

        public static Catalog Load(string path)
        {
            CultureInfo ci = CultureInfo.InvariantCulture;
            Catalog catalog = new Catalog();
            XElement root = XElement.Load(path);
            foreach (XElement t in root.Elements("type"))
            {
                catalog._types.Add(new KeyValuePair<int, string>((int)t.Attribute("tid"), (string)t.Attribute("name")));
            }
            foreach (XElement e in root.Elements("channel"))
            {
                Channel c = new Channel();
                c.VID = (int)e.Attribute("vid");
                c.Type = (int)e.Attribute("type");
                c.Title = (string)e.Attribute("title") ?? "";
                c.Catalog = (string)e.Attribute("catalog") ?? "";
                c.Area = (string)e.Attribute("area") ?? "";
                c.Year = (string)e.Attribute("year") ?? "";
                c.Director = (string)e.Attribute("director") ?? "";
                c.Act = (string)e.Attribute("act") ?? "";
                c.Plays = (int?)e.Attribute("plays") ?? 0;
                c.Mark = double.Parse((string)e.Attribute("mark") ?? "0", ci);
                c.Bitrate = (int?)e.Attribute("bitrate") ?? 0;
                c.Resolution = (string)e.Attribute("resolution") ?? "";
                c.Flag = (string)e.Attribute("flag") ?? "";
                c.State = (int?)e.Attribute("state") ?? 0;
                c.Note = (string)e.Attribute("note") ?? "";
                c.Content = ((string)e.Element("content") ?? "").Trim();
                foreach (XElement v in e.Elements("video"))
                {
                    c.Videos.Add(new Video() { Title = (string)v.Attribute("title") ?? "", Seconds = Seconds(v) });
                }
                c.HasEpisodes = c.Videos.Count > 0;
                if (!c.HasEpisodes)
                {
                    c.Videos.Add(new Video() { Seconds = Seconds(e) });
                }
                // 没写片长时按第一段媒体的长度取整到分钟。
                double first = c.Videos[0].Seconds ?? 0;
                c.Duration = (int?)e.Attribute("duration") ?? (int)Math.Ceiling(first / 60);
                catalog._channels.Add(c);
            }
            return catalog;
        }

        private static double? Seconds(XElement e)
        {
            string s = (string)e.Attribute("seconds");
            return s == null ? (double?)null : double.Parse(s, CultureInfo.InvariantCulture);
        }

        public Channel Find(int vid)
        {
            return _channels.Find(c => c.VID == vid);
        }
    }
}
