/*
 * Holds one channel's fields as an immutable record. Values go in only through a constructor and
 * come out through getter-only properties, so an instance can be handed between views without any
 * of them altering it.
 */
namespace valvotec.sl.client.Entity
{
    /// <summary>
    /// 频道（节目）的基本信息，列表、详细信息、历史记录与收藏都以它为基础。
    /// 构造后只读。
    /// </summary>
    public class ChannelInfo
    {
        #region 全局变量
        /// <summary>
        /// Identifies the channel; the favourites store compares this value alone to reject
        /// duplicates.
        /// </summary>
        private int _vid;
        private string _title;
        private string _playLink;
        private int _typeID;
        private string _imgUrl;
        /// <summary>
        /// The five tag fields keep the raw text parsed from the catalog, director, act, year and
        /// area elements, with no splitting.
        /// </summary>
        private string _catalogTags;
        private string _directorTags;
        private string _actTags;
        private string _yearTags;
        private string _areaTags;
        private int _state;
        private string _note;
        /// <summary>
        /// Stored exactly as received; nothing here clamps it to a range.
        /// </summary>
        private double _mark;
        private int _bitrate;
        /// <summary>
        /// Width and height come from splitting a "width|height" resolution string, and both stay 0
        /// when the string has no separator.
        /// </summary>
        private int _resolutionWidth;
        private int _resolutionHeight;
        /// <summary>
        /// The four flags come from single letters in the server's flag list. A letter that is
        /// absent leaves its flag false.
        /// </summary>
        private bool _isHD;
        private bool _isRecommand;
        private bool _isNew;
        private bool _is3D;
        private double _duration;
        #endregion

        #region 构造函数
        /// <summary>
        /// 数字为 0，字符串为 null，标志为 false。
        /// </summary>
        public ChannelInfo()
        {
        }

        /// <summary>
        /// This parameter order is the order that ChannelFactory.AnalysisChannel passes, that
        /// FavourFactory.ToLine writes and that ParseLine reads back by index. Inserting or
        /// reordering a parameter therefore shifts the meaning of every favourite line already
        /// stored.
        /// </summary>
        public ChannelInfo(int vid, string title, string playLink, int typeID
            , string imgUrl, string catalogTags, string directorTags, string actTags, string yearTags, string areaTags
            , int state, string note, double mark, int bitrate, int resolutionWidth, int resolutionHeight
            , bool isHD, bool isRecommand, bool isNew, bool is3D, double duration)
        {
            _vid = vid;
            _title = title;
            _playLink = playLink;
            _typeID = typeID;
            _imgUrl = imgUrl;
            _catalogTags = catalogTags;
            _directorTags = directorTags;
            _actTags = actTags;
            _yearTags = yearTags;
            _areaTags = areaTags;
            _state = state;
            _note = note;
            _mark = mark;
            _bitrate = bitrate;
            _resolutionWidth = resolutionWidth;
            _resolutionHeight = resolutionHeight;
            _isHD = isHD;
            _isRecommand = isRecommand;
            _isNew = isNew;
            _is3D = is3D;
            _duration = duration;
        }

        /// <summary>
        /// 历史记录条目用的简短形式（HistoryRecordItem）；标签、状态、备注、评分与片长留空或为 0。
        /// </summary>
        public ChannelInfo(int vid, string title, string playLink, string imgUrl, int bitrate
            , bool isHD, bool isRecommand, bool isNew, bool is3D
            , int resolutionWidth, int resolutionHeight, int typeID)
            : this(vid, title, playLink, typeID, imgUrl, "", "", "", "", "", 0, "", 0, bitrate
            , resolutionWidth, resolutionHeight, isHD, isRecommand, isNew, is3D, 0)
        {
        }
        #endregion

        #region Props
        /// <summary>
        /// Each property returns its backing field unchanged; there are no setters, so a value can
        /// only come from a constructor.
        /// </summary>
        public int VID { get { return _vid; } }
        public string Title { get { return _title; } }
        public string PlayLink { get { return _playLink; } }
        public int TypeID { get { return _typeID; } }
        public string ImgUrl { get { return _imgUrl; } }
        public string CatalogTags { get { return _catalogTags; } }
        public string DirectorTags { get { return _directorTags; } }
        public string ActTags { get { return _actTags; } }
        public string YearTags { get { return _yearTags; } }
        public string AreaTags { get { return _areaTags; } }
        public int State { get { return _state; } }
        public string Note { get { return _note; } }
        /// <summary>
        /// 0–10 分，评分控件按 Mark*0.1 显示。
        /// </summary>
        public double Mark { get { return _mark; } }
        public int Bitrate { get { return _bitrate; } }
        public int ResolutionWidth { get { return _resolutionWidth; } }
        public int ResolutionHeight { get { return _resolutionHeight; } }
        public bool IsHD { get { return _isHD; } }
        public bool IsRecommand { get { return _isRecommand; } }
        public bool IsNew { get { return _isNew; } }
        public bool Is3D { get { return _is3D; } }
        /// <summary>
        /// 片长，详细信息里以“分钟”显示。
        /// </summary>
        public double Duration { get { return _duration; } }
        #endregion
    }
}
