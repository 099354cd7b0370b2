/*
 * A plain record of two public fields, with no behavior of its own.
 */
using System.Windows;

namespace valvotec.sl.client
{
    /// <summary>
    /// StaticRecourceManager 记下的一项：用了应用资源里某个样式的元素和该样式的键。
    /// </summary>
    public class StaticResourceItem
    {
        public FrameworkElement element;
        public string resource;
    }
}
