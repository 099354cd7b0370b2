/*
 * Wraps one slider, xSlider, and re-raises each change of its value as SliderValueChange, passing
 * the new value. Setting ValueMode to "full" moves the slider to its maximum.
 */
using System.Windows;
using System.Windows.Controls;

namespace valvotec.sl.client.Controls
{
    /// <summary>
    /// 音量、亮度共用的滑块，取值 0 到 1
    /// </summary>
    public partial class CustomerSlider : UserControl
    {
        #region delegate and event

        public delegate void SliderValueChangeEventHandler(object sender, double value);

        public event SliderValueChangeEventHandler SliderValueChange;

        #endregion

        #region var

        private string _valueMode = "";

        #endregion

        public CustomerSlider()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 取值模式："full"（亮度）从满值 1 开始，1 为原亮度；其他（音量）从 0.5 开始
        /// </summary>
        public string ValueMode
        {
            get { return _valueMode; }
            set
            {
                _valueMode = value;
                if (_valueMode == "full")
                {
                    // Assigning Value raises xSlider_ValueChanged if the value actually moves, so
                    // any subscriber already attached receives the maximum as a change. Other
                    // modes leave the value as it is.
                    xSlider.Value = xSlider.Maximum;
                }
            }
        }

        #region control event

        private void xSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // With no subscriber, the change is simply dropped.
            if (SliderValueChange != null)
            {
                SliderValueChange(this, e.NewValue);
            }
        }

        #endregion
    }
}
