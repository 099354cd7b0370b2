// 替身（stand-in）：视觉状态（VisualStateManager）与 Blend 的触发器/GoToStateAction。
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace System.Windows
{
    [ContentProperty("Storyboard")]
    public sealed class VisualState : DependencyObject
    {
        public string Name { get; set; }
        public Storyboard Storyboard { get; set; }
    }

    /// <summary>状态过渡（替身不生成过渡动画）。</summary>
    public sealed class VisualTransition : DependencyObject
    {
        public Duration GeneratedDuration { get; set; }
    }

    [ContentProperty("States")]
    public sealed class VisualStateGroup : DependencyObject
    {
        private readonly List<VisualState> _states = new List<VisualState>();
        private readonly List<VisualTransition> _transitions = new List<VisualTransition>();

        public string Name { get; set; }

        public IList States
        {
            get { return _states; }
        }

        /// <summary>
        /// Transitions are stored but never played, and GoToState ignores useTransitions, unlike
        /// Silverlight, which animates changes between states over GeneratedDuration.
        /// </summary>
        public IList Transitions
        {
            get { return _transitions; }
        }

        internal VisualState CurrentState;

        /// <summary>切换到 state：停止上一个状态的故事板，在 root 的名称范围中开始新的。</summary>
        internal void GoTo(VisualState state, FrameworkElement root)
        {
            if (CurrentState == state)
            {
                return;
            }
            if (CurrentState != null && CurrentState.Storyboard != null)
            {
                CurrentState.Storyboard.Stop();
            }
            CurrentState = state;
            if (state.Storyboard != null)
            {
                state.Storyboard.Owner = root;
                state.Storyboard.Begin();
            }
        }
    }

    public class VisualStateManager : DependencyObject
    {
        private static readonly DependencyProperty VisualStateGroupsProperty = new DependencyProperty("VisualStateGroups", typeof(IList), typeof(VisualStateManager), null);

        public static IList GetVisualStateGroups(FrameworkElement obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }
            IList groups = (IList)obj.GetValue(VisualStateGroupsProperty);
            if (groups == null)
            {
                groups = new List<VisualStateGroup>();
                obj.SetValue(VisualStateGroupsProperty, groups);
            }
            return groups;
        }

        /// <summary>在控件模板根（用户控件即其 Content）的状态组中找到 stateName 并应用；找不到返回 false。</summary>
        public static bool GoToState(Control control, string stateName, bool useTransitions)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }
            // Only a UserControl's Content is searched for state groups here, and any other
            // Control gives false, unlike Silverlight, which looks them up on the root of the
            // control's template.
            UserControl uc = control as UserControl;
            FrameworkElement root = uc != null ? uc.Content as FrameworkElement : null;
            if (root == null)
            {
                return false;
            }
            foreach (VisualStateGroup group in GetVisualStateGroups(root))
            {
                foreach (VisualState state in group.States)
                {
                    if (state.Name == stateName)
                    {
                        group.GoTo(state, root);
                        return true;
                    }
                }
            }
            return false;
        }
    }
}

namespace System.Windows.Interactivity
{
    /// <summary>附加到某个对象上的触发器（或动作）的共同基类。</summary>
    public abstract class AttachableObject : DependencyObject
    {
        public DependencyObject AssociatedObject { get; private set; }

        internal virtual void Attach(DependencyObject obj)
        {
            AssociatedObject = obj;
        }
    }

    public abstract class TriggerAction : AttachableObject
    {
        public bool IsEnabled { get; set; } = true;

        protected abstract void Invoke(object parameter);

        internal void CallInvoke(object parameter)
        {
            if (IsEnabled)
            {
                Invoke(parameter);
            }
        }
    }

    /// <summary>触发器的动作集合：加入的动作附加到触发器所附加的对象。</summary>
    public sealed class TriggerActionCollection : Collection<TriggerAction>
    {
        private readonly TriggerBase _owner;

        internal TriggerActionCollection(TriggerBase owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, TriggerAction item)
        {
            base.InsertItem(index, item);
            if (_owner.AssociatedObject != null)
            {
                item.Attach(_owner.AssociatedObject);
            }
        }
    }

    [ContentProperty("Actions")]
    public abstract class TriggerBase : AttachableObject
    {
        private readonly TriggerActionCollection _actions;

        protected TriggerBase()
        {
            _actions = new TriggerActionCollection(this);
        }

        public TriggerActionCollection Actions
        {
            get { return _actions; }
        }

        internal override void Attach(DependencyObject obj)
        {
            base.Attach(obj);
            foreach (TriggerAction a in _actions)
            {
                a.Attach(obj);
            }
        }

        protected void InvokeActions(object parameter)
        {
            foreach (TriggerAction a in _actions)
            {
                a.CallInvoke(parameter);
            }
        }
    }

    /// <summary>所附加对象的 EventName 事件（默认 Loaded）发生时执行动作。</summary>
    [ContentProperty("Actions")]
    public class EventTrigger : TriggerBase
    {
        public EventTrigger()
        {
            EventName = "Loaded";
        }

        public string EventName { get; set; }

        internal override void Attach(DependencyObject obj)
        {
            base.Attach(obj);
            EventInfo e = null;
            for (Type t = obj.GetType(); t != null && e == null; t = t.BaseType)
            {
                e = t.GetEvent(EventName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            }
            if (e == null)
            {
                throw new ArgumentException("找不到事件 " + EventName);
            }
            MethodInfo handler = typeof(EventTrigger).GetMethod("OnEvent", BindingFlags.NonPublic | BindingFlags.Instance);
            e.AddEventHandler(obj, Delegate.CreateDelegate(e.EventHandlerType, this, handler));
        }

        private void OnEvent(object sender, EventArgs e)
        {
            InvokeActions(e);
        }
    }

    public sealed class TriggerCollection : Collection<TriggerBase>
    {
        private readonly DependencyObject _owner;

        internal TriggerCollection(DependencyObject owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, TriggerBase item)
        {
            base.InsertItem(index, item);
            item.Attach(_owner);
        }
    }

    public static class Interaction
    {
        private static readonly DependencyProperty TriggersProperty = new DependencyProperty("Triggers", typeof(TriggerCollection), typeof(Interaction), null);

        public static TriggerCollection GetTriggers(DependencyObject obj)
        {
            TriggerCollection triggers = (TriggerCollection)obj.GetValue(TriggersProperty);
            if (triggers == null)
            {
                triggers = new TriggerCollection(obj);
                obj.SetValue(TriggersProperty, triggers);
            }
            return triggers;
        }
    }
}

namespace Microsoft.Expression.Interactivity.Core
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interactivity;

    /// <summary>转到最近的用户控件（所附加对象本身或其祖先）的 StateName 状态。</summary>
    public class GoToStateAction : TriggerAction
    {
        public string StateName { get; set; }

        protected override void Invoke(object parameter)
        {
            for (UIElement e = AssociatedObject as UIElement; e != null; e = e._parent)
            {
                UserControl uc = e as UserControl;
                if (uc != null)
                {
                    VisualStateManager.GoToState(uc, StateName, true);
                    return;
                }
            }
        }
    }
}
