/*
 * Extends ChannelInfo with the channel's list of programs and a content text, both exposed
 * read-only. The parameterless constructor leaves an empty program list and null content. The full
 * constructor passes every ChannelInfo field to the base and keeps the two extras.
 */
using System.Collections.Generic;
namespace valvotec.sl.client.Entity
{
    public class ChannelDetailInfo : ChannelInfo
    {
        private List<ProgramInfo> _programInfos = new List<ProgramInfo>();
        private string _content;

        /// <summary>
        /// Returns the list itself, so callers can add to it or change it in place.
        /// </summary>
        public List<ProgramInfo> ProgramInfos
        {
            get { return _programInfos; }
        }

        public string Content
        {
            get { return _content; }
        }

        public ChannelDetailInfo()
            : base()
        {
        }
        public ChannelDetailInfo(int vid, string title, string playLink, int typeID
            , string imgUrl, string catalogTags, string directorTags, string actTags, string yearTags, string areaTags
            , int state, string note, double mark, int bitrate, int resolutionWidth, int resolutionHeight
            , bool isHD, bool isRecommand, bool isNew, bool is3D, double duration, string content
            , List<ProgramInfo> programInfos)
            : base(vid, title, playLink, typeID
            , imgUrl, catalogTags, directorTags, actTags, yearTags, areaTags
            , state, note, mark, bitrate, resolutionWidth, resolutionHeight
            , isHD, isRecommand, isNew, is3D, duration)
        {
            // Stores the caller's list reference, so later changes to that list show here, and a
            // null argument makes ProgramInfos null.
            this._programInfos = programInfos;
            this._content = content;
        }
    }
}
