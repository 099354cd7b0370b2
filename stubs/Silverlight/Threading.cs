// 替身（stand-in）：UI 线程的 Dispatcher、SynchronizationContext 与虚拟时钟上的 DispatcherTimer。
using System;
using System.Collections.Generic;
using System.Threading;

namespace System.Windows.Threading
{
    public sealed class DispatcherOperation
    {
        internal DispatcherOperation()
        {
        }
    }

    /// <summary>
    /// 单一 UI 线程的工作队列。后台 HTTP 请求完成时把回调连同“请求结束”一起原子地排入队列，
    /// 使 RunUntilIdle 能判断是否真正空闲。
    /// </summary>
    public sealed class Dispatcher
    {
        private static Dispatcher _current;
        private readonly object _lock = new object();
        private readonly Queue<Action> _queue = new Queue<Action>();
        private int _inFlight;
        internal Thread Thread;

        internal Dispatcher(Thread thread)
        {
            Thread = thread;
        }

        internal static Dispatcher Current
        {
            get
            {
                if (_current == null)
                {
                    _current = new Dispatcher(Thread.CurrentThread);
                }
                return _current;
            }
            set { _current = value; }
        }

        public bool CheckAccess()
        {
            return Thread == Thread.CurrentThread;
        }

        public DispatcherOperation BeginInvoke(Action a)
        {
            Post(a);
            return new DispatcherOperation();
        }

        internal void Post(Action a)
        {
            lock (_lock)
            {
                _queue.Enqueue(a);
                Monitor.PulseAll(_lock);
            }
        }

        /// <summary>一个后台请求开始（UI 线程调用）。</summary>
        internal void BeginRequest()
        {
            lock (_lock)
            {
                _inFlight++;
            }
        }

        /// <summary>后台请求结束：排入完成回调并减少在途计数。</summary>
        internal void EndRequest(Action completion)
        {
            lock (_lock)
            {
                _queue.Enqueue(completion);
                _inFlight--;
                Monitor.PulseAll(_lock);
            }
        }

        /// <summary>
        /// 处理队列、布局与在途请求（每次最多实等 Plugin.RequestWait），直到无事可做。计时器不在这里触发。
        /// </summary>
        internal void RunUntilIdle()
        {
            while (true)
            {
                Action a = null;
                lock (_lock)
                {
                    if (_queue.Count > 0)
                    {
                        a = _queue.Dequeue();
                    }
                }
                if (a != null)
                {
                    Application.Guard(a);
                    continue;
                }
                if (LayoutManager.IsDirty)
                {
                    LayoutManager.UpdateLayout();
                    continue;
                }
                lock (_lock)
                {
                    if (_queue.Count > 0)
                    {
                        continue;
                    }
                    if (_inFlight == 0)
                    {
                        return;
                    }
                    if (!Monitor.Wait(_lock, Plugin.RequestWait) && _queue.Count == 0)
                    {
                        return;
                    }
                }
            }
        }
    }

    /// <summary>把 Post 排入 UI 线程的 Dispatcher。</summary>
    internal sealed class DispatcherSynchronizationContext : SynchronizationContext
    {
        private readonly Dispatcher _dispatcher;

        public DispatcherSynchronizationContext(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            _dispatcher.Post(delegate { d(state); });
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }
    }

    /// <summary>虚拟时钟上的计时器：只在宿主推进时钟（Plugin.Advance）时触发。</summary>
    public class DispatcherTimer
    {
        internal static readonly List<DispatcherTimer> Active = new List<DispatcherTimer>();
        private TimeSpan _interval;
        internal TimeSpan Due;

        public event EventHandler Tick;

        public TimeSpan Interval
        {
            get { return _interval; }
            set
            {
                _interval = value;
                if (IsEnabled)
                {
                    Due = Clock.Now + value;
                }
            }
        }

        public bool IsEnabled
        {
            get { return Active.Contains(this); }
            set
            {
                if (value) Start(); else Stop();
            }
        }

        public void Start()
        {
            Due = Clock.Now + _interval;
            if (!Active.Contains(this))
            {
                Active.Add(this);
            }
        }

        public void Stop()
        {
            Active.Remove(this);
        }

        /// <summary>触发所有到期的计时器（按到期先后）。</summary>
        internal static void FireDue()
        {
            for (int guard = 0; guard < 100000; guard++)
            {
                DispatcherTimer next = null;
                foreach (DispatcherTimer t in Active)
                {
                    if (t.Due <= Clock.Now && (next == null || t.Due < next.Due))
                    {
                        next = t;
                    }
                }
                if (next == null)
                {
                    return;
                }
                TimeSpan step = next._interval > TimeSpan.Zero ? next._interval : TimeSpan.FromMilliseconds(1);
                next.Due += step;
                DispatcherTimer timer = next;
                Application.Guard(delegate
                {
                    if (timer.Tick != null)
                    {
                        timer.Tick(timer, EventArgs.Empty);
                    }
                });
            }
        }
    }
}

namespace System.Windows
{
    /// <summary>虚拟时钟（只由 Plugin.Advance 推进）。</summary>
    internal static class Clock
    {
        internal static TimeSpan Now;
    }
}
