/*
 * Holds one image's ID, name, remark and URL. The four-argument constructor sets them and the
 * properties only read them, so they stay fixed; the empty constructor leaves 0 and null.
 */
namespace valvotec.sl.client.Entity
{
    /// <summary>
    /// 图片对象
    /// </summary>
    public class ImageInfo
    {
        private int _id;

        public int ID
        {
            get { return _id; }
        }

        private string _name;

        public string Name
        {
            get { return _name; }
        }

        private string _remark;

        public string Remark
        {
            get { return _remark; }
        }

        private string _url;

        public string Url
        {
            get { return _url; }
        }

        public ImageInfo()
        {

        }

        public ImageInfo(int id, string name, string remark, string url)
        {
            _id = id;
            _name = name;
            _remark = remark;
            _url = url;
        }
    }
}
