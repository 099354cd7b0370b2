/*
 * Provides one shared logger that adds a timestamped line to a TextWriter for each call. The
 * writer is opened on first use and can be replaced at any time. Each write holds the same lock as
 * the Writer property, and any failure while writing is swallowed.
 */
using System;
using System.IO;

namespace valvotec.sl.client.Log
{
    /// <summary>
    /// 日志管理：写入它持有的 TextWriter（默认是临时目录下追加写的 vodclient.log），
    /// 不写到宿主的屏幕上。可在多个线程上调用。
    /// </summary>
    public class LogManager
    {
        #region 全局变量
        /// <summary>
        /// Created when the class is first used. The private constructor makes this the only
        /// instance.
        /// </summary>
        private static readonly LogManager _ins = new LogManager();
        private readonly object _lock = new object();
        private TextWriter _writer;
        #endregion

        #region 构造函数
        private LogManager()
        {
        }
        #endregion

        #region Props
        public static LogManager Ins
        {
            get { return _ins; }
        }

        /// <summary>
        /// 日志写到这里；第一次写日志时才打开默认的日志文件，打不开就丢弃日志。
        /// </summary>
        public TextWriter Writer
        {
            get
            {
                lock (_lock)
                {
                    if (_writer == null)
                    {
                        _writer = OpenDefaultWriter();
                    }
                    return _writer;
                }
            }
            set
            {
                lock (_lock)
                {
                    // Null is turned into TextWriter.Null, so Write never meets a null writer and
                    // the log is simply discarded.
                    _writer = value ?? TextWriter.Null;
                }
            }
        }
        #endregion

        #region 写日志
        public void Log(string message)
        {
            Write("INFO ", message);
        }

        public void DebugLog(string message)
        {
            Write("DEBUG", message);
        }

        private void Write(string level, string message)
        {
            // The getter takes the lock on its own. The write then takes it again, so lines from
            // different threads don't interleave.
            TextWriter writer = Writer;
            lock (_lock)
            {
                try
                {
                    // Each line holds the local time to milliseconds, the level padded to five
                    // characters ("INFO " or "DEBUG") and then the message.
                    writer.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level + " " + message);
                    writer.Flush();
                }
                catch (Exception)
                {
                    // 日志写不进去不影响程序本身。
                }
            }
        }

        private static TextWriter OpenDefaultWriter()
        {
            try
            {
                string path = Path.Combine(Path.GetTempPath(), "vodclient.log");
                // FileShare.ReadWrite lets other readers and writers open the same file while this
                // stream holds it open.
                FileStream stream = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                return new StreamWriter(stream) { AutoFlush = true };
            }
            catch (Exception)
            {
                // If the file can't be opened, logging falls back to a writer that discards
                // everything and never throws.
                return TextWriter.Null;
            }
        }
        #endregion
    }
}
