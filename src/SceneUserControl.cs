/*
 * Base user control whose Visibility property switches visual states instead of only toggling the
 * framework visibility. When the element named xLayoutRoot defines all four Basic/Florid
 * Normal/Hide states in its CommonStates group, showing and hiding go through VisualStateManager.
 * The Florid or Basic set is chosen from util._isOpenEffects. Otherwise the value is passed
 * straight to the base Visibility. The tracked value starts from the base Visibility at
 * construction.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Collections;

namespace valvotec.sl.client
{
    public class SceneUserControl : UserControl
    {
        #region 状态组切换属性
        private Visibility _isSenceVisibility;
        public SceneUserControl()
        {
            _isSenceVisibility = base.Visibility;
        }

        /// <summary>
        /// 正常OR隐藏状态切换
        /// </summary>
        public Visibility Visibility
        {
            get
            {
                return _isSenceVisibility;
            }
            set
            {
                // The state lookup runs on every set, so a control lacking any one of the four
                // states falls back to plain visibility.
                if (!IsSupportEffect)
                {
                    _isSenceVisibility = value;
                    base.Visibility = _isSenceVisibility;
                    return;
                }
                //原来是隐藏,置为显示
                if (_isSenceVisibility == Visibility.Collapsed && value == Visibility.Visible)
                {
                    // Only a Collapsed to Visible change, or the reverse, triggers a transition;
                    // setting the current value again does nothing.
                    _isSenceVisibility = value;
                    base.Visibility = Visibility.Visible;
                    if (util._isOpenEffects)//开启特效，使用florid状态组
                    {
                        VisualStateManager.GoToState(this, "Florid_Normal", true);
                    }
                    else//不开启，使用basic状态组
                    {
                        VisualStateManager.GoToState(this, "Basic_Normal", true);
                    }

                }
                //原来正常，置为隐藏
                else if (_isSenceVisibility == Visibility.Visible && value == Visibility.Collapsed)
                {
                    // Hiding only starts the Hide state; base.Visibility stays Visible here.
                    _isSenceVisibility = value;
                    if (util._isOpenEffects)
                    {
                        VisualStateManager.GoToState(this, "Florid_Hide", true);
                    }
                    else
                    {
                        VisualStateManager.GoToState(this, "Basic_Hide", true);
                    }

                }

            }
        }

        bool CheckVisualState(string groupName, string stateName)
        {
            try
            {
                // Looks only at the element named xLayoutRoot; any exception during the lookup is
                // caught and reported as false.
                FrameworkElement root = FindName("xLayoutRoot") as FrameworkElement;
                IList groups = VisualStateManager.GetVisualStateGroups(root);

                VisualStateGroup groupData = null;
                foreach (VisualStateGroup v in groups)
                {
                    if (v.Name == groupName)
                    {
                        groupData = v;
                        break;
                    }
                }
                // Names are compared exactly, so a matching state in another group does not count.
                if (groupData == null) return false;
                VisualState state = null;
                foreach (VisualState s in groupData.States)
                {
                    if (s.Name == stateName)
                    {
                        state = s;
                        break;
                    }
                }
                if (state == null) return false;
                return true;
            }
            catch (Exception)
            {

                return false;
            }

        }




        /// <summary>
        /// 该空间是否支持渐变
        /// </summary>
        bool IsSupportEffect
        {
            get
            {
                // All four states must be present; the first missing one ends the check with
                // false.
                if (!(CheckVisualState("CommonStates", "Basic_Hide")))
                {
                    return false;
                }
                if (!(CheckVisualState("CommonStates", "Basic_Normal")))
                {
                    return false;
                }
                if (!(CheckVisualState("CommonStates", "Florid_Hide")))
                {
                    return false;
                }
                if (!(CheckVisualState("CommonStates", "Florid_Normal")))
                {
                    return false;
                }
                return true;
            }
        }

        #endregion

    }

}
