// 替身（stand-in）：System.Windows.Media.Animation（时间线、故事板、关键帧动画）——在虚拟时钟上运行。
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows.Markup;

namespace System.Windows.Media.Animation
{
    #region 基本类型
    public struct KeyTime
    {
        private TimeSpan _timeSpan;

        public static KeyTime FromTimeSpan(TimeSpan timeSpan)
        {
            KeyTime k = new KeyTime();
            k._timeSpan = timeSpan;
            return k;
        }

        public TimeSpan TimeSpan
        {
            get { return _timeSpan; }
        }

        public static implicit operator KeyTime(TimeSpan timeSpan)
        {
            return FromTimeSpan(timeSpan);
        }
    }

    /// <summary>重复：Forever 或次数（默认 1 次）。</summary>
    public struct RepeatBehavior
    {
        private double _count;
        private bool _forever;

        /// <summary>
        /// A count of zero or below plays once here, while Silverlight's constructor rejects a
        /// negative count with an exception.
        /// </summary>
        public RepeatBehavior(double count)
        {
            _count = count;
            _forever = false;
        }

        public static RepeatBehavior Forever
        {
            get { RepeatBehavior r = new RepeatBehavior(); r._forever = true; return r; }
        }

        internal bool HasCount
        {
            get { return !_forever; }
        }

        internal double Count
        {
            get { return _forever ? double.PositiveInfinity : (_count <= 0 ? 1 : _count); }
        }
    }

    public enum EasingMode
    {
        EaseOut,
        EaseIn,
        EaseInOut
    }

    /// <summary>缓动函数（替身按线性插值，只记下设置）。</summary>
    public abstract class EasingFunctionBase : DependencyObject
    {
        public EasingMode EasingMode { get; set; }
    }

    public class ExponentialEase : EasingFunctionBase
    {
        public double Exponent { get; set; } = 2;
    }
    #endregion

    #region 时间线
    /// <summary>时间线：BeginTime 之后按 Duration（或关键帧末尾）运行，可重复与往返。</summary>
    public abstract class Timeline : DependencyObject
    {
        public TimeSpan? BeginTime { get; set; } = TimeSpan.Zero;
        public Duration Duration { get; set; }
        public RepeatBehavior RepeatBehavior { get; set; }
        public bool AutoReverse { get; set; }

        public event EventHandler Completed;

        internal void RaiseCompleted()
        {
            if (Completed != null)
            {
                Completed(this, EventArgs.Empty);
            }
        }

        /// <summary>单次时长（没有设置 Duration 时由子类给出）。</summary>
        internal virtual TimeSpan NaturalDuration
        {
            get { return Duration.HasTimeSpan ? Duration.TimeSpan : TimeSpan.FromSeconds(1); }
        }

        /// <summary>含重复与往返的总时长，Forever 时为 null。</summary>
        internal TimeSpan? ActiveDuration
        {
            get
            {
                if (!RepeatBehavior.HasCount)
                {
                    return null;
                }
                double once = NaturalDuration.TotalMilliseconds * (AutoReverse ? 2 : 1);
                return (BeginTime ?? TimeSpan.Zero) + TimeSpan.FromMilliseconds(once * RepeatBehavior.Count);
            }
        }

        /// <summary>父时间线时刻 t 换算为本时间线一次运行内的时刻；尚未开始返回 null。</summary>
        internal TimeSpan? LocalTime(TimeSpan t)
        {
            TimeSpan local = t - (BeginTime ?? TimeSpan.Zero);
            if (local < TimeSpan.Zero || BeginTime == null)
            {
                return null;
            }
            double d = NaturalDuration.TotalMilliseconds;
            if (d <= 0)
            {
                return TimeSpan.Zero;
            }
            double period = d * (AutoReverse ? 2 : 1);
            double total = period * RepeatBehavior.Count;
            double ms = Math.Min(local.TotalMilliseconds, total);
            double inPeriod = ms >= total ? period : ms % period;
            if (AutoReverse && inPeriod > d)
            {
                inPeriod = period - inPeriod;
            }
            return TimeSpan.FromMilliseconds(Math.Min(inPeriod, d));
        }
    }

    /// <summary>一个动画在目标属性上的应用：开始时记下基值，此后按本地时刻写值。</summary>
    public abstract class AnimationTimeline : Timeline
    {
        internal abstract object ValueAt(TimeSpan local, object baseValue);
    }

    public sealed class TimelineCollection : Collection<Timeline>
    {
    }

    public class DoubleAnimation : AnimationTimeline
    {
        public double? From { get; set; }
        public double? To { get; set; }
        public double? By { get; set; }

        internal override object ValueAt(TimeSpan local, object baseValue)
        {
            double b = baseValue is double ? (double)baseValue : 0;
            double from = From ?? b;
            double to = To ?? (By.HasValue ? from + By.Value : b);
            double d = NaturalDuration.TotalMilliseconds;
            double p = d <= 0 ? 1 : Math.Min(1, local.TotalMilliseconds / d);
            return from + (to - from) * p;
        }
    }

    public abstract class DoubleKeyFrame : DependencyObject
    {
        public KeyTime KeyTime { get; set; }
        public double Value { get; set; }
    }

    public sealed class EasingDoubleKeyFrame : DoubleKeyFrame
    {
        public EasingFunctionBase EasingFunction { get; set; }
    }

    public sealed class DoubleKeyFrameCollection : Collection<DoubleKeyFrame>
    {
    }

    [ContentProperty("KeyFrames")]
    public sealed class DoubleAnimationUsingKeyFrames : AnimationTimeline
    {
        private readonly DoubleKeyFrameCollection _keyFrames = new DoubleKeyFrameCollection();

        public DoubleKeyFrameCollection KeyFrames
        {
            get { return _keyFrames; }
        }

        internal override TimeSpan NaturalDuration
        {
            get
            {
                if (Duration.HasTimeSpan) return Duration.TimeSpan;
                TimeSpan max = TimeSpan.Zero;
                foreach (DoubleKeyFrame k in _keyFrames) if (k.KeyTime.TimeSpan > max) max = k.KeyTime.TimeSpan;
                return max;
            }
        }

        /// <summary>在前后两个关键帧之间线性插值。</summary>
        internal override object ValueAt(TimeSpan local, object baseValue)
        {
            double prevValue = baseValue is double ? (double)baseValue : 0;
            TimeSpan prevTime = TimeSpan.Zero;
            List<DoubleKeyFrame> frames = new List<DoubleKeyFrame>(_keyFrames);
            frames.Sort((a, b) => a.KeyTime.TimeSpan.CompareTo(b.KeyTime.TimeSpan));
            foreach (DoubleKeyFrame k in frames)
            {
                TimeSpan t = k.KeyTime.TimeSpan;
                if (t <= local)
                {
                    prevValue = k.Value;
                    prevTime = t;
                    continue;
                }
                if (t == prevTime)
                {
                    return prevValue;
                }
                double p = (local - prevTime).TotalMilliseconds / (t - prevTime).TotalMilliseconds;
                return prevValue + (k.Value - prevValue) * p;
            }
            return prevValue;
        }
    }

    public abstract class ObjectKeyFrame : DependencyObject
    {
        public KeyTime KeyTime { get; set; }
        public object Value { get; set; }
    }

    public sealed class DiscreteObjectKeyFrame : ObjectKeyFrame
    {
    }

    public sealed class ObjectKeyFrameCollection : Collection<ObjectKeyFrame>
    {
    }

    [ContentProperty("KeyFrames")]
    public sealed class ObjectAnimationUsingKeyFrames : AnimationTimeline
    {
        private readonly ObjectKeyFrameCollection _keyFrames = new ObjectKeyFrameCollection();

        public ObjectKeyFrameCollection KeyFrames
        {
            get { return _keyFrames; }
        }

        internal override TimeSpan NaturalDuration
        {
            get
            {
                if (Duration.HasTimeSpan) return Duration.TimeSpan;
                TimeSpan max = TimeSpan.Zero;
                foreach (ObjectKeyFrame k in _keyFrames) if (k.KeyTime.TimeSpan > max) max = k.KeyTime.TimeSpan;
                return max;
            }
        }

        internal override object ValueAt(TimeSpan local, object baseValue)
        {
            object value = baseValue;
            TimeSpan best = TimeSpan.MinValue;
            foreach (ObjectKeyFrame k in _keyFrames)
            {
                if (k.KeyTime.TimeSpan <= local && k.KeyTime.TimeSpan >= best)
                {
                    best = k.KeyTime.TimeSpan;
                    value = k.Value;
                }
            }
            return value;
        }
    }
    #endregion

    #region Storyboard
    /// <summary>
    /// 故事板：Begin 时按 TargetName（在所属元素的名称范围中）或 SetTarget 解析目标与属性路径，
    /// 随虚拟时钟写值；总时长为 0 时同步写入最终值并引发 Completed。
    /// </summary>
    [ContentProperty("Children")]
    public sealed class Storyboard : Timeline
    {
        /// <summary>
        /// Every running storyboard sits in this static list, and nothing moves unless Tick is
        /// called, unlike Silverlight, which advances storyboards with real time on each frame.
        /// </summary>
        internal static readonly List<Storyboard> Active = new List<Storyboard>();
        private static readonly DependencyProperty TargetNameProperty = new DependencyProperty("TargetName", typeof(string), typeof(Storyboard), null);
        private static readonly DependencyProperty TargetPropertyProperty = new DependencyProperty("TargetProperty", typeof(PropertyPath), typeof(Storyboard), null);
        private static readonly DependencyProperty TargetProperty = new DependencyProperty("Target", typeof(DependencyObject), typeof(Storyboard), null);

        private readonly TimelineCollection _children = new TimelineCollection();
        private List<Binding> _bindings;
        private TimeSpan _start;

        /// <summary>解析 TargetName 的名称范围所属元素（状态的控件根、或 Resources 的拥有者）。</summary>
        internal FrameworkElement Owner;

        public TimelineCollection Children
        {
            get { return _children; }
        }

        #region 附加属性
        public static void SetTarget(Timeline timeline, DependencyObject target) { timeline.SetValue(TargetProperty, target); }
        public static void SetTargetName(Timeline element, string name) { element.SetValue(TargetNameProperty, name); }
        public static string GetTargetName(Timeline element) { return (string)element.GetValue(TargetNameProperty); }
        public static void SetTargetProperty(Timeline element, PropertyPath path) { element.SetValue(TargetPropertyProperty, path); }
        public static PropertyPath GetTargetProperty(Timeline element) { return (PropertyPath)element.GetValue(TargetPropertyProperty); }
        #endregion

        private sealed class Binding
        {
            public AnimationTimeline Animation;
            public PropertyAccess Access;
            public object BaseValue;
        }

        internal override TimeSpan NaturalDuration
        {
            get
            {
                if (Duration.HasTimeSpan) return Duration.TimeSpan;
                TimeSpan max = TimeSpan.Zero;
                foreach (Timeline t in _children)
                {
                    TimeSpan? a = t.ActiveDuration;
                    if (a.HasValue && a.Value > max) max = a.Value;
                }
                return max;
            }
        }

        private bool Endless
        {
            get
            {
                if (!RepeatBehavior.HasCount) return true;
                if (Duration.HasTimeSpan) return false;
                foreach (Timeline t in _children) if (!t.ActiveDuration.HasValue) return true;
                return false;
            }
        }

        public void Begin()
        {
            Active.Remove(this);
            List<Binding> bindings = new List<Binding>();
            foreach (Timeline child in _children)
            {
                AnimationTimeline animation = child as AnimationTimeline;
                if (animation == null)
                {
                    continue;
                }
                Binding b = new Binding();
                b.Animation = animation;
                b.Access = PropertyAccess.Resolve(ResolveTarget(animation), PathOf(animation));
                b.BaseValue = b.Access.Get();
                bindings.Add(b);
            }
            _bindings = bindings;
            _start = Clock.Now;
            if (!Endless && NaturalDuration <= TimeSpan.Zero)
            {
                Apply(TimeSpan.Zero);
                RaiseCompleted();
                return;
            }
            Apply(TimeSpan.Zero);
            Active.Add(this);
        }

        /// <summary>
        /// Stop here only stops further updates and leaves the last written values on the targets,
        /// whereas Silverlight's Stop returns the animated properties to their non-animated values.
        /// </summary>
        public void Stop()
        {
            Active.Remove(this);
        }

        private DependencyObject ResolveTarget(Timeline animation)
        {
            DependencyObject target = (DependencyObject)animation.GetValue(TargetProperty) ?? (DependencyObject)GetValue(TargetProperty);
            if (target != null)
            {
                return target;
            }
            string name = GetTargetName(animation) ?? GetTargetName(this);
            if (name == null)
            {
                throw new InvalidOperationException("Storyboard 的动画没有目标");
            }
            object found = Owner != null ? Owner.FindName(name) : null;
            if (found == null)
            {
                throw new InvalidOperationException("Cannot resolve TargetName " + name + ".");
            }
            return (DependencyObject)found;
        }

        private string PathOf(Timeline animation)
        {
            PropertyPath path = GetTargetProperty(animation) ?? GetTargetProperty(this);
            if (path == null || string.IsNullOrEmpty(path.Path))
            {
                throw new InvalidOperationException("Storyboard 的动画没有 TargetProperty");
            }
            return path.Path;
        }

        /// <summary>在故事板时刻 t 写入各动画的值。</summary>
        private void Apply(TimeSpan t)
        {
            TimeSpan? own = LocalTime(t);
            if (!own.HasValue)
            {
                return;
            }
            foreach (Binding b in _bindings)
            {
                TimeSpan? local = b.Animation.LocalTime(own.Value);
                if (local.HasValue)
                {
                    // The value is written straight onto the property and replaces its own value.
                    // In Silverlight, animated values sit above the base value and disappear once
                    // the animation is stopped.
                    b.Access.Set(b.Animation.ValueAt(local.Value, b.BaseValue));
                }
            }
        }

        private void Advance()
        {
            TimeSpan elapsed = Clock.Now - _start;
            if (!Endless && elapsed >= NaturalDuration)
            {
                Active.Remove(this);
                Apply(ActiveDuration ?? NaturalDuration);
                RaiseCompleted();
                return;
            }
            Apply(elapsed);
        }

        /// <summary>虚拟时钟前进一步后推进所有运行中的故事板。</summary>
        internal static void Tick()
        {
            foreach (Storyboard sb in Active.ToArray())
            {
                if (Active.Contains(sb))
                {
                    Storyboard s = sb;
                    Application.Guard(s.Advance);
                }
            }
        }
    }

    /// <summary>属性路径：Prop、(Type.Prop)、(Panel.Children)[0].(UIElement.RenderTransform).(RotateTransform.Angle)。</summary>
    internal sealed class PropertyAccess
    {
        private object _target;
        private PropertyInfo _property;
        private MethodInfo _staticGet;
        private MethodInfo _staticSet;
        private Type _type;

        public static PropertyAccess Resolve(object root, string path)
        {
            object current = root;
            int i = 0;
            PropertyAccess access = null;
            while (i < path.Length)
            {
                string owner = null, name;
                if (path[i] == '(')
                {
                    int close = path.IndexOf(')', i);
                    string inner = path.Substring(i + 1, close - i - 1);
                    int dot = inner.LastIndexOf('.');
                    owner = dot > 0 ? inner.Substring(0, dot) : null;
                    name = inner.Substring(dot + 1);
                    i = close + 1;
                }
                else
                {
                    int end = i;
                    while (end < path.Length && path[end] != '.' && path[end] != '[') end++;
                    name = path.Substring(i, end - i);
                    i = end;
                }
                if (access != null)
                {
                    current = access.Get();
                }
                if (current == null)
                {
                    throw new InvalidOperationException("Cannot resolve TargetProperty " + path + ".");
                }
                access = Find(current, owner, name, path);
                if (i < path.Length && path[i] == '[')
                {
                    int close = path.IndexOf(']', i);
                    int index = int.Parse(path.Substring(i + 1, close - i - 1));
                    IList list = access.Get() as IList;
                    if (list == null || index >= list.Count)
                    {
                        throw new InvalidOperationException("Cannot resolve TargetProperty " + path + ".");
                    }
                    current = list[index];
                    access = null;
                    i = close + 1;
                }
                if (i < path.Length && path[i] == '.')
                {
                    i++;
                }
            }
            if (access == null)
            {
                throw new InvalidOperationException("Cannot resolve TargetProperty " + path + ".");
            }
            return access;
        }

        private static PropertyAccess Find(object target, string owner, string name, string path)
        {
            PropertyAccess a = new PropertyAccess();
            a._target = target;
            Type ownerType = owner == null ? null : FindType(owner);
            if (ownerType != null && ownerType.IsInstanceOfType(target))
            {
                a._property = ownerType.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                    ?? MostDerived(ownerType, name);
            }
            if (a._property == null && (ownerType == null || ownerType.IsInstanceOfType(target)))
            {
                a._property = MostDerived(target.GetType(), name);
            }
            if (a._property != null)
            {
                a._type = a._property.PropertyType;
                return a;
            }
            if (ownerType != null)
            {
                a._staticGet = ownerType.GetMethod("Get" + name, BindingFlags.Public | BindingFlags.Static);
                a._staticSet = ownerType.GetMethod("Set" + name, BindingFlags.Public | BindingFlags.Static);
                if (a._staticGet != null && a._staticSet != null)
                {
                    a._type = a._staticSet.GetParameters()[1].ParameterType;
                    return a;
                }
            }
            throw new InvalidOperationException("Cannot resolve TargetProperty " + path + ".");
        }

        internal static PropertyInfo MostDerived(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                PropertyInfo p = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (p != null)
                {
                    return p;
                }
            }
            return null;
        }

        private static Type FindType(string name)
        {
            foreach (Type t in typeof(PropertyAccess).Assembly.GetExportedTypes())
            {
                if (t.Name == name)
                {
                    return t;
                }
            }
            return null;
        }

        public object Get()
        {
            return _property != null ? _property.GetValue(_target) : _staticGet.Invoke(null, new object[] { _target });
        }

        public void Set(object value)
        {
            value = ValueConverter.ConvertTo(value, _type);
            if (_property != null)
            {
                _property.SetValue(_target, value);
            }
            else
            {
                _staticSet.Invoke(null, new object[] { _target, value });
            }
        }
    }
    #endregion
}
