// 替身（stand-in）：布局过程——按宿主大小测量、排列 RootVisual 与浮层，并对尺寸变化的元素引发 SizeChanged。
using System;
using System.Collections.Generic;

namespace System.Windows
{
    internal static class LayoutManager
    {
        private static int _depth;

        internal static bool IsDirty;

        internal static void Invalidate()
        {
            IsDirty = true;
        }

        /// <summary>布局直到稳定（SizeChanged 处理程序可能再次使布局失效），最多若干轮。</summary>
        internal static void UpdateLayout()
        {
            if (_depth > 4)
            {
                return;
            }
            _depth++;
            try
            {
                // When ten passes still leave the layout dirty, or nesting goes past depth four,
                // the stub stops quietly and keeps the last result. Silverlight instead throws a
                // layout-cycle exception.
                for (int pass = 0; pass < 10 && IsDirty; pass++)
                {
                    IsDirty = false;
                    Pass();
                }
            }
            finally
            {
                _depth--;
            }
        }

        internal static List<UIElement> Roots()
        {
            List<UIElement> roots = new List<UIElement>();
            Application app = Application.Current;
            if (app != null && app.RootVisual != null)
            {
                roots.Add(app.RootVisual);
            }
            roots.AddRange(Plugin.OverlayList);
            return roots;
        }

        private static void Pass()
        {
            Application app = Application.Current;
            if (app == null)
            {
                return;
            }
            double w = app.Host.Content.ActualWidth, h = app.Host.Content.ActualHeight;
            List<UIElement> roots = Roots();
            foreach (UIElement root in roots)
            {
                root.Measure(new Size(w, h));
                root.Arrange(new Rect(0, 0, w, h));
            }

            List<FrameworkElement> changed = new List<FrameworkElement>();
            foreach (UIElement root in roots)
            {
                CollectChanged(root, changed);
            }
            foreach (FrameworkElement fe in changed)
            {
                if (fe._actualWidth == fe._reportedWidth && fe._actualHeight == fe._reportedHeight)
                {
                    continue;
                }
                Size previous = new Size(fe._reportedWidth, fe._reportedHeight);
                Size current = new Size(fe._actualWidth, fe._actualHeight);
                fe._reportedWidth = current.Width;
                fe._reportedHeight = current.Height;
                Application.Guard(delegate { fe.RaiseSizeChanged(previous, current); });
            }
        }

        /// <summary>先父后子收集尺寸变化的元素；折叠元素的子树不参与。</summary>
        private static void CollectChanged(UIElement e, List<FrameworkElement> list)
        {
            FrameworkElement fe = e as FrameworkElement;
            if (fe != null && (fe._actualWidth != fe._reportedWidth || fe._actualHeight != fe._reportedHeight))
            {
                list.Add(fe);
            }
            if (e._visibility == Visibility.Collapsed)
            {
                return;
            }
            int n = e.VisualChildrenCount;
            for (int i = 0; i < n; i++)
            {
                UIElement c = e.GetVisualChild(i);
                if (c != null)
                {
                    CollectChanged(c, list);
                }
            }
        }
    }
}
