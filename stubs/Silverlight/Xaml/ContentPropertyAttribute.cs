// 替身（stand-in）：System.Windows.Markup.ContentPropertyAttribute，XAML 加载器据此把子元素放进内容属性。
using System;

namespace System.Windows.Markup
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
