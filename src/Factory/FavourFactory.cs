/*
 * Keeps favourite channels in a text file in the application's user isolated storage, one
 * ChannelInfo per line. GetFavours reads the whole file and rebuilds each line through ParseLine.
 * AddFavours first calls GetFavours to reject a channel whose VID is already present, then appends
 * one line built by ToLine. Storage errors are logged and rethrown to the caller, while lines that
 * can't be read are logged and skipped.
 */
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
        /// <summary>
        /// A file name inside the application's store, not a path on the disk.
        /// </summary>
        private string _filePath = "FavourFile.txt";
        private const string _separator = "|||||";
        /// <summary>
        /// Must equal the number of entries ToLine writes, which is also the number of parameters
        /// of the long ChannelInfo constructor.
        /// </summary>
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
                    // Before anything has been added there is no file, and an empty list is
                    // returned.
                    if (!isolatedStorageFile.FileExists(_filePath))
                    {
                        return channelInfos;
                    }
                    using (StreamReader sr = new StreamReader(isolatedStorageFile.OpenFile(_filePath, FileMode.Open, FileAccess.Read)))
                    {
                        string line;
                        while ((line = sr.ReadLine()) != null)
                        {
                            // Blank lines, such as one after a trailing newline, are skipped
                            // without a log entry.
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
                // A bare throw keeps the original stack trace. AddFavours calls GetFavours outside
                // its own try, so the exception passes through it to its caller as well.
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
            // A null channel is ignored and raises no error.
            if (channelInfo == null)
            {
                return;
            }
            // Each add reads and parses the whole file, and VID is the only value compared; a
            // channel with the same VID but other fields is still treated as present.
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
                    // FileMode.Append creates the file when it is missing and writes at its end,
                    // so earlier lines are kept.
                    using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream(_filePath, FileMode.Append, isolatedStorageFile))
                    {
                        using (StreamWriter sw = new StreamWriter(stream))
                        {
                            // Disposing the writer flushes the line into the stream before the
                            // stream is closed.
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
        private static string ToLine(ChannelInfo channelInfo)
        {
            CultureInfo ci = CultureInfo.InvariantCulture;
            // A position in this array is the index ParseLine reads: 0 VID, 3 TypeID, 10 State, 12
            // Mark, 13 to 15 bitrate and resolution, 16 to 19 the flags and 20 Duration. The rest
            // are text fields.
            string[] fields = new string[]
            {
                channelInfo.VID.ToString(ci), Text(channelInfo.Title), Text(channelInfo.PlayLink), channelInfo.TypeID.ToString(ci),
                Text(channelInfo.ImgUrl), Text(channelInfo.CatalogTags), Text(channelInfo.DirectorTags), Text(channelInfo.ActTags), Text(channelInfo.YearTags), Text(channelInfo.AreaTags),
                channelInfo.State.ToString(ci), Text(channelInfo.Note), channelInfo.Mark.ToString(ci), channelInfo.Bitrate.ToString(ci),
                channelInfo.ResolutionWidth.ToString(ci), channelInfo.ResolutionHeight.ToString(ci),
                channelInfo.IsHD.ToString(), channelInfo.IsRecommand.ToString(), channelInfo.IsNew.ToString(), channelInfo.Is3D.ToString(),
                channelInfo.Duration.ToString(ci)
            };
            // Example: a channel with VID 7 and title "A" gives a line that starts "7|||||A|||||".
            // The flags are written as "True" or "False", which bool.TryParse reads back.
            return string.Join(_separator, fields);
        }

        /// <summary>
        /// 文本字段里的换行会把一条收藏拆成两行，写入前换成空格。
        /// </summary>
        private static string Text(string value)
        {
            // Null becomes an empty string, so a default-constructed ChannelInfo still writes all
            // 21 fields. A lone carriage return is replaced as well.
            return (value ?? "").Replace("\r", " ").Replace("\n", " ");
        }

        /// <summary>
        /// 字段数不对或数字、标志读不懂时返回 null。
        /// </summary>
        private static ChannelInfo ParseLine(string line)
        {
            string[] fields = util.Splite(line, _separator);
            // Any field count other than 21 rejects the whole line.
            if (fields.Length != _fieldCount)
            {
                return null;
            }
            CultureInfo ci = CultureInfo.InvariantCulture;
            // Float style with the invariant culture reads back the '.' decimal point that
            // ToString(ci) wrote, whatever the user's culture is.
            NumberStyles ns = NumberStyles.Float;
            int vid, typeID, state, bitrate, width, height;
            double mark, duration;
            bool isHD, isRecommand, isNew, is3D;
            // The || chain short-circuits, so the first field that fails to parse rejects the
            // line. The text fields are taken exactly as stored.
            if (!int.TryParse(fields[0], NumberStyles.Integer, ci, out vid)
                || !int.TryParse(fields[3], NumberStyles.Integer, ci, out typeID)
                || !int.TryParse(fields[10], NumberStyles.Integer, ci, out state)
                || !double.TryParse(fields[12], ns, ci, out mark)
                || !int.TryParse(fields[13], NumberStyles.Integer, ci, out bitrate)
                || !int.TryParse(fields[14], NumberStyles.Integer, ci, out width)
                || !int.TryParse(fields[15], NumberStyles.Integer, ci, out height)
                || !bool.TryParse(fields[16], out isHD)
                || !bool.TryParse(fields[17], out isRecommand)
                || !bool.TryParse(fields[18], out isNew)
                || !bool.TryParse(fields[19], out is3D)
                || !double.TryParse(fields[20], ns, ci, out duration))
            {
                return null;
            }
            return new ChannelInfo(vid, fields[1], fields[2], typeID, fields[4], fields[5], fields[6], fields[7], fields[8], fields[9],
                state, fields[11], mark, bitrate, width, height, isHD, isRecommand, isNew, is3D, duration);
        }
        #endregion
    }
}
