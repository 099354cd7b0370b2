// 替身（stand-in）：IsolatedStorageSettings——应用设置字典，用框架的用户隔离存储中的一个文本文件保存。
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace System.IO.IsolatedStorage
{
    /// <summary>
    /// 键到值的字典，首次访问时从隔离存储载入，Save() 或应用退出时写回。
    /// 文件每行一项：键、类型（s/b/i/d/l）、值，以制表符分隔，键和字符串值中的 \、制表符与换行转义。
    /// </summary>
    public sealed class IsolatedStorageSettings
    {
        private const string FileName = "__ApplicationSettings.txt";
        private static IsolatedStorageSettings _application;
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        private IsolatedStorageSettings()
        {
        }

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                if (_application == null)
                {
                    IsolatedStorageSettings settings = new IsolatedStorageSettings();
                    settings.Load();
                    _application = settings;
                }
                return _application;
            }
        }

        /// <summary>下次访问时重新从存储载入（新的插件会话）。</summary>
        internal static void Reset()
        {
            _application = null;
        }

        internal static void SaveIfLoaded()
        {
            if (_application != null)
            {
                _application.Save();
            }
        }

        #region 字典
        public object this[string key]
        {
            get
            {
                object value;
                if (!_values.TryGetValue(key, out value))
                {
                    throw new KeyNotFoundException(key);
                }
                return value;
            }
            set { _values[key] = value; }
        }

        public void Add(string key, object value)
        {
            _values.Add(key, value);
        }

        public bool Contains(string key)
        {
            return _values.ContainsKey(key);
        }

        public bool Remove(string key)
        {
            return _values.Remove(key);
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            object v;
            if (_values.TryGetValue(key, out v) && v is T)
            {
                value = (T)v;
                return true;
            }
            value = default(T);
            return false;
        }
        #endregion

        #region 保存与载入
        public void Save()
        {
            StringBuilder text = new StringBuilder();
            foreach (KeyValuePair<string, object> pair in _values)
            {
                string type, value;
                object v = pair.Value;
                // A null value is saved as an empty string and loads back as "" rather than null.
                // A value of any type other than these five throws. Silverlight's
                // IsolatedStorageSettings instead keeps null and serializes other serializable
                // types.
                if (v is bool) { type = "b"; value = (bool)v ? "true" : "false"; }
                else if (v is int) { type = "i"; value = ((int)v).ToString(CultureInfo.InvariantCulture); }
                else if (v is long) { type = "l"; value = ((long)v).ToString(CultureInfo.InvariantCulture); }
                else if (v is double) { type = "d"; value = ((double)v).ToString("R", CultureInfo.InvariantCulture); }
                else if (v == null || v is string) { type = "s"; value = Escape((string)v ?? ""); }
                else throw new NotSupportedException("替身只能保存 string/bool/int/long/double 设置：" + pair.Key);
                text.Append(Escape(pair.Key)).Append('\t').Append(type).Append('\t').Append(value).Append('\n');
            }
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream(FileName, FileMode.Create, store))
            using (StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false)))
            {
                writer.Write(text.ToString());
            }
        }

        private void Load()
        {
            string text;
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(FileName))
                {
                    return;
                }
                using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream(FileName, FileMode.Open, store))
                using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                {
                    text = reader.ReadToEnd();
                }
            }
            foreach (string line in text.Split('\n'))
            {
                string[] parts = line.Split('\t');
                if (parts.Length != 3)
                {
                    continue;
                }
                object value;
                switch (parts[1])
                {
                    case "b": value = parts[2] == "true"; break;
                    case "i": value = int.Parse(parts[2], CultureInfo.InvariantCulture); break;
                    case "l": value = long.Parse(parts[2], CultureInfo.InvariantCulture); break;
                    case "d": value = double.Parse(parts[2], CultureInfo.InvariantCulture); break;
                    default: value = Unescape(parts[2]); break;
                }
                _values[Unescape(parts[0])] = value;
            }
        }

        private static string Escape(string s)
        {
            return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        private static string Unescape(string s)
        {
            StringBuilder b = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    char c = s[++i];
                    b.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
                }
                else
                {
                    b.Append(s[i]);
                }
            }
            return b.ToString();
        }
        #endregion
    }
}
