// 替身（stand-in）：媒体元素——设置 Source 时经与 WebClient 相同的 HTTP 路径取回媒体时长（秒，文本），随虚拟时钟播放。
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public sealed class MediaElement : FrameworkElement
    {
        internal static readonly List<MediaElement> Active = new List<MediaElement>();

        private Uri _source;
        private MediaElementState _state = MediaElementState.Closed;
        private Duration _naturalDuration = Duration.Automatic;
        private TimeSpan _position;
        private TimeSpan _lastTick;
        private bool _playRequested;
        private bool _opened;
        private int _generation;
        private double _volume = 0.5;
        private double _downloadProgress;

        public event RoutedEventHandler CurrentStateChanged;
        public event RoutedEventHandler MediaOpened;
        public event RoutedEventHandler MediaEnded;
        public event EventHandler<ExceptionRoutedEventArgs> MediaFailed;

        public bool AutoPlay { get; set; } = true;

        public MediaElementState CurrentState
        {
            get { return _state; }
        }

        public Duration NaturalDuration
        {
            get { return _naturalDuration; }
        }

        public double DownloadProgress
        {
            get { return _downloadProgress; }
        }

        public double Volume
        {
            get { return _volume; }
            set { _volume = Math.Max(0, Math.Min(1, value)); }
        }

        /// <summary>播放位置；设置即定位（限制在 0..时长 内）。</summary>
        public TimeSpan Position
        {
            get { return _position; }
            set
            {
                if (!_opened)
                {
                    return;
                }
                TimeSpan end = _naturalDuration.HasTimeSpan ? _naturalDuration.TimeSpan : TimeSpan.Zero;
                _position = value < TimeSpan.Zero ? TimeSpan.Zero : (value > end ? end : value);
                _lastTick = Clock.Now;
            }
        }

        /// <summary>打开媒体：状态 Opening，请求地址（相对地址按应用来源地址解析）。</summary>
        public Uri Source
        {
            get { return _source; }
            set
            {
                _source = value;
                _generation++;
                _opened = false;
                _position = TimeSpan.Zero;
                _naturalDuration = Duration.Automatic;
                _downloadProgress = 0;
                Active.Remove(this);
                if (value == null)
                {
                    SetState(MediaElementState.Closed);
                    return;
                }
                _playRequested = AutoPlay;
                // Once the reply arrives, the stub goes from Opening straight to Playing or
                // Stopped. It never passes through Buffering, which the Silverlight element
                // reports while it fills its buffer.
                SetState(MediaElementState.Opening);
                int generation = _generation;
                Net.HttpTransport.GetString(value, System.Threading.CancellationToken.None, delegate (string text, Exception error, bool cancelled)
                {
                    if (generation == _generation)
                    {
                        OnReply(text, error);
                    }
                });
            }
        }

        private void OnReply(string text, Exception error)
        {
            double seconds = 0;
            if (error == null && !double.TryParse((text ?? "").Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
            {
                error = new Exception("AG_E_INVALID_FILE_FORMAT");
            }
            if (error != null)
            {
                object status = error.Data["status"];
                string message = error.Message.StartsWith("AG_E_", StringComparison.Ordinal) ? error.Message
                    : "AG_E_NETWORK_ERROR" + (status != null ? " " + status : "");
                SetState(MediaElementState.Closed);
                if (MediaFailed != null)
                {
                    MediaFailed(this, new ExceptionRoutedEventArgs(new Exception(message, error)));
                }
                return;
            }
            _opened = true;
            _naturalDuration = new Duration(TimeSpan.FromSeconds(seconds));
            // Progress jumps from 0 to 1 at once, and no DownloadProgressChanged event is raised.
            // Silverlight raises that event as the download advances.
            _downloadProgress = 1;
            if (MediaOpened != null)
            {
                MediaOpened(this, new RoutedEventArgs());
            }
            if (_source == null || !_opened)
            {
                return;
            }
            if (_playRequested)
            {
                StartPlaying();
            }
            else
            {
                SetState(MediaElementState.Stopped);
            }
        }

        private void SetState(MediaElementState state)
        {
            if (_state == state)
            {
                return;
            }
            _state = state;
            if (CurrentStateChanged != null)
            {
                CurrentStateChanged(this, new RoutedEventArgs());
            }
        }

        private void StartPlaying()
        {
            if (_naturalDuration.HasTimeSpan && _position >= _naturalDuration.TimeSpan)
            {
                _position = TimeSpan.Zero;
            }
            _lastTick = Clock.Now;
            if (!Active.Contains(this))
            {
                Active.Add(this);
            }
            SetState(MediaElementState.Playing);
        }

        public void Play()
        {
            if (_state == MediaElementState.Opening)
            {
                _playRequested = true;
            }
            else if (_opened && _state != MediaElementState.Playing)
            {
                StartPlaying();
            }
        }

        public void Pause()
        {
            if (_state == MediaElementState.Opening)
            {
                _playRequested = false;
            }
            else if (_opened)
            {
                Active.Remove(this);
                SetState(MediaElementState.Paused);
            }
        }

        public void Stop()
        {
            if (_state == MediaElementState.Opening)
            {
                _playRequested = false;
            }
            else if (_opened)
            {
                Active.Remove(this);
                _position = TimeSpan.Zero;
                SetState(MediaElementState.Stopped);
            }
        }

        /// <summary>播放中的媒体随虚拟时钟前进；到末尾时暂停并引发 MediaEnded。</summary>
        internal static void Tick()
        {
            foreach (MediaElement m in Active.ToArray())
            {
                MediaElement media = m;
                Application.Guard(media.Advance);
            }
        }

        private void Advance()
        {
            if (_state != MediaElementState.Playing)
            {
                Active.Remove(this);
                return;
            }
            _position += Clock.Now - _lastTick;
            _lastTick = Clock.Now;
            TimeSpan end = _naturalDuration.TimeSpan;
            if (_position < end)
            {
                return;
            }
            _position = end;
            Active.Remove(this);
            SetState(MediaElementState.Paused);
            if (MediaEnded != null)
            {
                MediaEnded(this, new RoutedEventArgs());
            }
        }
    }
}
