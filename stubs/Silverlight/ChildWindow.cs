// 替身（stand-in）：子窗口（ChildWindow）——Show 把它放进 RootVisual 之上的浮层，宿主据此列出。
using System;
using System.ComponentModel;

namespace System.Windows.Controls
{
    public class ChildWindow : ContentControl
    {
        private bool? _dialogResult;
        private bool _isOpen;

        public ChildWindow()
        {
            HorizontalAlignment = HorizontalAlignment.Center;
            VerticalAlignment = VerticalAlignment.Center;
        }

        public event EventHandler Closed;

        public object Title { get; set; }

        /// <summary>设置结果即关闭窗口。</summary>
        public bool? DialogResult
        {
            get { return _dialogResult; }
            set
            {
                _dialogResult = value;
                Close();
            }
        }

        public void Show()
        {
            if (_isOpen)
            {
                return;
            }
            _isOpen = true;
            _dialogResult = null;
            Plugin.OverlayList.Add(this);
            SetLive(true);
        }

        /// <summary>
        /// Close raises only Closed here. Silverlight first raises a cancelable Closing event,
        /// which this stub does not have.
        /// </summary>
        public void Close()
        {
            if (!_isOpen)
            {
                return;
            }
            _isOpen = false;
            Plugin.OverlayList.Remove(this);
            SetLive(false);
            if (Closed != null)
            {
                Closed(this, EventArgs.Empty);
            }
        }
    }
}
