/*
 * Exercises HistoryRecordFactory and FavourFactory directly against isolated storage, without a
 * Session. Each test clears the store, adds records built by Record and reads them back through
 * the factory. Two tests rewrite or append file lines by hand to check that lines which fail to
 * parse are skipped while the rest still load.
 */
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using valvotec.sl.client.Entity;
using valvotec.sl.client.Factory;
using Xunit;

namespace VodClient.Tests
{
    /// <summary>
    /// 观看记录与收藏在隔离存储中的读写
    /// </summary>
    public class StoreTests
    {
        private static HistoryRecordInfo Record(int vid, double position, bool hasProgram = false, string programTitle = "", int programIndex = 0)
        {
            // Builds a record with fixed fields. The 800 is the value the bad-line test replaces,
            // and the mark, the 640 width and the flags are read back by the favourites test.
            return new HistoryRecordInfo(vid, "片" + vid, "http://media.vod.example/play/" + vid + "/1.wmv", 1, "img", "剧情", "导演", "演员", "2010", "内地",
                0, "", 7.5, 800, 640, 360, true, false, false, true, 90, hasProgram, programTitle, position, programIndex);
        }

        private static void WriteFile(string name, params string[] lines)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (StreamWriter sw = new StreamWriter(store.OpenFile(name, FileMode.Create)))
            {
                foreach (string line in lines)
                {
                    sw.WriteLine(line);
                }
            }
        }

        [Fact]
        public void History_NewestFirstSameVidReplacedEpisodeKept()
        {
            Vod.ClearStore();
            HistoryRecordFactory factory = new HistoryRecordFactory();
            factory.AddHistoryRecord(Record(1, 10));
            factory.AddHistoryRecord(Record(2, 20, true, "第2集", 1));
            // Adding vid 1 again replaces its earlier record, with position 30 and no episode, and
            // moves it to the front.
            factory.AddHistoryRecord(Record(1, 30));

            var records = factory.GetHistoryRecords(true);
            Assert.Equal(new[] { 1, 2 }, records.Select(r => r.VID));
            Assert.Equal(30, records[0].CurrentPosition);
            Assert.False(records[0].HasProgram);
            Assert.Equal("", records[0].ProgramTitle);
            Assert.True(records[1].HasProgram);
            Assert.Equal("第2集", records[1].ProgramTitle);
            Assert.Equal(1, records[1].ProgramIndex);
            Assert.True(records[1].IsHD && records[1].Is3D && !records[1].IsNew);
            // false returns the opposite order: vid 2 was added before vid 1 was re-added.
            Assert.Equal(new[] { 2, 1 }, factory.GetHistoryRecords(false).Select(r => r.VID));
        }

        [Fact]
        public void History_ALineWithABadFieldIsSkipped()
        {
            Vod.ClearStore();
            HistoryRecordFactory factory = new HistoryRecordFactory();
            factory.AddHistoryRecord(Record(1, 10));
            factory.AddHistoryRecord(Record(2, 20));
            string[] lines;
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (StreamReader sr = new StreamReader(store.OpenFile("HistoryRecordFile.txt", FileMode.Open)))
            {
                // Lines are split on \n and trimmed of \r, so either line ending works, and blank
                // lines are dropped.
                lines = sr.ReadToEnd().Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.Length > 0).ToArray();
            }
            // cut keeps only the first 22 fields of the second line, fewer than a full record.
            string cut = string.Join("|||||", lines[1].Split("|||||").Take(22));
            // The file is rewritten with the first line intact, the second with 八百 in place of the
            // number 800, a three-field line and the truncated line. Only the untouched first line
            // loads, giving vid 1.
            WriteFile("HistoryRecordFile.txt", lines[0], lines[1].Replace("|||||800|||||", "|||||八百|||||"), "False|||||3|||||短", cut);
            Assert.Equal(new[] { 1 }, factory.GetHistoryRecords(true).Select(r => r.VID));
        }

        [Fact]
        public void History_ClearHistoryRecordsEmptiesItAndMayRepeat()
        {
            Vod.ClearStore();
            HistoryRecordFactory factory = new HistoryRecordFactory();
            factory.AddHistoryRecord(Record(1, 10));
            factory.ClearHistoryRecords();
            Assert.Empty(factory.GetHistoryRecords(true));
            // A second clear on an already empty history must not throw.
            factory.ClearHistoryRecords();
        }

        [Fact]
        public void Favours_KeptInOrderOnceEachAndBadLinesSkipped()
        {
            Vod.ClearStore();
            FavourFactory factory = new FavourFactory();
            Assert.Empty(factory.GetFavours());
            factory.AddFavours(Record(5, 0));
            factory.AddFavours(Record(3, 0));
            // Adding vid 5 again neither adds a second entry nor moves the first one.
            factory.AddFavours(Record(5, 99));

            var favours = factory.GetFavours();
            Assert.Equal(new[] { 5, 3 }, favours.Select(c => c.VID));
            Assert.Equal("片5", favours[0].Title);
            Assert.Equal(7.5, favours[0].Mark);
            Assert.Equal(640, favours[0].ResolutionWidth);
            Assert.True(favours[0].IsHD && !favours[0].IsRecommand);

            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (StreamWriter sw = new StreamWriter(store.OpenFile("FavourFile.txt", FileMode.Append)))
            {
                // An appended line that fails to parse is skipped on read, and later adds still
                // append and load after it.
                sw.WriteLine("坏|||||行");
            }
            factory.AddFavours(Record(8, 0));
            Assert.Equal(new[] { 5, 3, 8 }, factory.GetFavours().Select(c => c.VID));
        }
    }
}
