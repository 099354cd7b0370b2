using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using valvotec.sl.client.Entity;
using valvotec.sl.client.Log;

namespace valvotec.sl.client.Factory
{
    /// <summary>
    /// 收藏夹：存在应用的用户独立存储里，一行一个频道，21 个字段按 ChannelInfo 构造函数的顺序
    /// 用 "|||||" 连接（与历史记录相同的分隔符）；数字按固定区域格式写读。
    /// </summary>
    public class FavourFactory
    {
        #region 全局变量
        private string _filePath = "FavourFile.txt";
        private const string _separator = "|||||";
        private const int _fieldCount = 21;
        #endregion

        #region 获取收藏
        /// <summary>
        /// 按加入的先后返回；没有收藏文件时返回空表，格式不对的行跳过。
        /// </summary>
        public List<ChannelInfo> GetFavours()
        {
            List<ChannelInfo> channelInfos = new List<ChannelInfo>();
            try
            {
                using (IsolatedStorageFile isolatedStorageFile = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (!isolatedStorageFile.FileExists(_filePath))
                    {
                        return channelInfos;
                    }
                    using (StreamReader sr = new StreamReader(isolatedStorageFile.OpenFile(_filePath, FileMode.Open, FileAccess.Read)))
                    {
                        string line;
                        while ((line = sr.ReadLine()) != null)
                        {
                            if (line.Length == 0)
                            {
                                continue;
                            }
                            ChannelInfo channelInfo = ParseLine(line);
                            if (channelInfo == null)
                            {
                                LogManager.Ins.DebugLog("FavourFactory 跳过格式不对的行: " + line);
                                continue;
                            }
                            channelInfos.Add(channelInfo);
                        }
                    }
                }
            }
            catch (IsolatedStorageException ex)
            {
                LogManager.Ins.DebugLog("IsolatedStorageException: " + ex);
                throw;
            }
            return channelInfos;
        }
        #endregion

        #region 添加收藏
        /// <summary>
        /// 同一 VID 已在收藏里时不再添加。
        /// </summary>
        public void AddFavours(ChannelInfo channelInfo)
        {
            if (channelInfo == null)
            {
                return;
            }
            foreach (ChannelInfo item in GetFavours())
            {
                if (item.VID == channelInfo.VID)
                {
                    return;
                }
            }
            try
            {
                using (IsolatedStorageFile isolatedStorageFile = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream(_filePath, FileMode.Append, isolatedStorageFile))
                    {
                        using (StreamWriter sw = new StreamWriter(stream))
                        {
                            sw.WriteLine(ToLine(channelInfo));
                        }
                    }
                }
            }
            catch (IsolatedStorageException ex)
            {
                LogManager.Ins.DebugLog("IsolatedStorageException: " + ex);
                throw;
            }
        }
        #endregion

        #region 行的写与读
        private static string ToLine(ChannelInfo c)
        {
            CultureInfo ci = CultureInfo.InvariantCulture;
            string[] fields = new string[]
            {
                c.VID.ToString(ci), Text(c.Title), Text(c.PlayLink), c.TypeID.ToString(ci),
                Text(c.ImgUrl), Text(c.CatalogTags), Text(c.DirectorTags), Text(c.ActTags), Text(c.YearTags), Text(c.AreaTags),
                c.State.ToString(ci), Text(c.Note), c.Mark.ToString(ci), c.Bitrate.ToString(ci),
                c.ResolutionWidth.ToString(ci), c.ResolutionHeight.ToString(ci),
                c.IsHD.ToString(), c.IsRecommand.ToString(), c.IsNew.ToString(), c.Is3D.ToString(),
                c.Duration.ToString(ci)
            };
            return string.Join(_separator, fields);
        }

        /// <summary>
        /// 文本字段里的换行会把一条收藏拆成两行，写入前换成空格。
        /// </summary>
        private static string Text(string value)
        {
            return (value ?? "").Replace("\r", " ").Replace("\n", " ");
        }

        /// <summary>
        /// 字段数不对或数字、标志读不懂时返回 null。
        /// </summary>
        private static ChannelInfo ParseLine(string line)
        {
            string[] f = util.Splite(line, _separator);
            if (f.Length != _fieldCount)
            {
                return null;
            }
            CultureInfo ci = CultureInfo.InvariantCulture;
            NumberStyles ns = NumberStyles.Float;
            int vid, typeID, state, bitrate, width, height;
            double mark, duration;
            bool isHD, isRecommand, isNew, is3D;
            if (!int.TryParse(f[0], NumberStyles.Integer, ci, out vid)
                || !int.TryParse(f[3], NumberStyles.Integer, ci, out typeID)
                || !int.TryParse(f[10], NumberStyles.Integer, ci, out state)
                || !double.TryParse(f[12], ns, ci, out mark)
                || !int.TryParse(f[13], NumberStyles.Integer, ci, out bitrate)
                || !int.TryParse(f[14], NumberStyles.Integer, ci, out width)
                || !int.TryParse(f[15], NumberStyles.Integer, ci, out height)
                || !bool.TryParse(f[16], out isHD)
                || !bool.TryParse(f[17], out isRecommand)
                || !bool.TryParse(f[18], out isNew)
                || !bool.TryParse(f[19], out is3D)
                || !double.TryParse(f[20], ns, ci, out duration))
            {
                return null;
            }
            return new ChannelInfo(vid, f[1], f[2], typeID, f[4], f[5], f[6], f[7], f[8], f[9],
                state, f[11], mark, bitrate, width, height, isHD, isRecommand, isNew, is3D, duration);
        }
        #endregion
    }
}
