/*
 * Holds one program's channel number, title and play link as read-only values. The parameterless
 * constructor leaves the number at 0 and both strings null, and nothing outside the constructors
 * can change them afterwards.
 */
namespace valvotec.sl.client.Entity
{
    /// <summary>
    /// 存放节目的信息
    /// </summary>
    public class ProgramInfo
    {
        public ProgramInfo() {}

        /// <summary>
        /// Stores the three arguments as given, with no checks, so null strings pass straight
        /// through to Title and PlayLink.
        /// </summary>
        public ProgramInfo(int channelVID, string title, string playLink)
        {
            _channelVID = channelVID;
            _title = title;
            _playLink = playLink;
        }

        private int _channelVID = 0;
        /// <summary>
        /// 节目的序列号
        /// </summary>
        public int ChannelVID
        {
            get { return _channelVID; }
        }

        private string _title;
        /// <summary>
        /// 节目的名称
        /// </summary>
        public string Title
        {
            get { return _title; }
        }

        private string _playLink;
        /// <summary>
        /// 节目的跳转地址
        /// </summary>
        public string PlayLink
        {
            get { return _playLink; }
        }
    }
}
