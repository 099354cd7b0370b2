/*
 * Holds one viewing-history entry: the channel data from ChannelInfo plus whether a program was
 * involved, its title, the playback position and the program index.
 */
namespace valvotec.sl.client.Entity
{
    public class HistoryRecordInfo : ChannelInfo
    {
        /// <summary>
        /// Leaves the history fields at their defaults: false, null, 0 and 0.
        /// </summary>
        public HistoryRecordInfo() : base()
        { }

        private bool _hasProgram;
        private string _programTitle;
        private double _currentPosition;
        private int _programIndex;

        /// <summary>
        /// Passes the first twenty-one arguments unchanged to ChannelInfo and stores the last four
        /// here.
        /// </summary>
        public HistoryRecordInfo(int vid, string title, string playLink, int typeID, string imgUrl, string catalogTags, string directorTags,
            string actTags, string yearTags, string areaTags, int state, string note, double mark, int bitrate, int resolutionWidth, int resolutionHeight,
            bool isHD, bool isRecommand, bool isNew, bool is3D, double duration,
            bool hasProgram, string programTitle, double currentPosition, int programIndex)
            : base(vid, title, playLink, typeID, imgUrl, catalogTags, directorTags, actTags, yearTags, areaTags, state, note, mark, bitrate, resolutionWidth, resolutionHeight,
            isHD, isRecommand, isNew, is3D, duration)
        {
            _hasProgram = hasProgram;
            _programTitle = programTitle;
            _currentPosition = currentPosition;
            _programIndex = programIndex;
        }

        public bool HasProgram
        {
            get
            {
                return _hasProgram;
            }
        }

        public string ProgramTitle
        {
            get
            { 
                return _programTitle;
            }
        }


        /// <summary>
        /// Stored as given; no check against the duration is made here.
        /// </summary>
        public double CurrentPosition
        {
            get
            {
                return _currentPosition;
            }
        }

        /// <summary>
        /// The only history field that can change after construction; the other three are
        /// read-only.
        /// </summary>
        public int ProgramIndex
        {
            get
            {
                return _programIndex;
            }
            set
            {
                _programIndex = value;
            }
        }
    }
}
