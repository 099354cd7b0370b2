// 替身（stand-in）：图形（Shape、Rectangle、Ellipse、Blend 的 Arc）、浏览器页面（HtmlPage）以及只被引用的命名空间。
using System;
using System.Windows.Media;

namespace System.Windows.Shapes
{
    public abstract class Shape : FrameworkElement
    {
        public Brush Fill { get; set; }
        public Brush Stroke { get; set; }
        public double StrokeThickness { get; set; } = 1;
        public DoubleCollection StrokeDashArray { get; set; }
    }

    public sealed class Rectangle : Shape
    {
    }

    public sealed class Ellipse : Shape
    {
    }
}

namespace Microsoft.Expression.Shapes
{
    /// <summary>Blend 的弧形。</summary>
    public sealed class Arc : System.Windows.Shapes.Shape
    {
    }
}

namespace System.Windows.Browser
{
    /// <summary>没有浏览器：脚本写入日志。</summary>
    public sealed class HtmlWindow
    {
        internal HtmlWindow()
        {
        }

        public object Eval(string code)
        {
            // In this stub the script is only written to the log and null is returned, unlike
            // Silverlight, which runs it in the browser page and returns its result.
            Plugin.WriteLog("Eval: " + code);
            return null;
        }
    }

    public static class HtmlPage
    {
        private static readonly HtmlWindow _window = new HtmlWindow();

        public static HtmlWindow Window
        {
            get { return _window; }
        }
    }
}

namespace System.Windows.Ink
{
    /// <summary>墨迹笔画集合（应用只引用此命名空间）。</summary>
    public sealed class StrokeCollection
    {
    }
}

namespace System.Windows.Documents
{
    /// <summary>文字片段（应用只引用此命名空间）。</summary>
    public sealed class Run
    {
        public string Text { get; set; }
    }
}
