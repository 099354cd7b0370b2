/*
 * A settings bar that lets the user switch between a skin panel and a system settings panel,
 * raising custom events so the host can react, and that toggles a global effects flag. A click on
 * either button first resets both buttons to the normal style, then highlights the clicked one,
 * sets the system settings grid's visibility, and fires Open or Close followed by SettingClick
 * with the chosen mode. The effects checkbox sets util._isOpenEffects, stores it as a string in
 * isolated storage and raises EffectSwitch. It then replaces the application's merged style
 * dictionaries with either the Basic or the Florid set, calling StaticRecourceManager.GetItems
 * before the swap and SetItems after it.
 */
using System;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using valvotec.sl.client;
using static valvotec.sl.client.Content.SettingContent;

namespace valvotec.sl.client.Controls
{
    public partial class SettingBar : SceneUserControl
    {
        public SettingBar()
        {
            InitializeComponent();
        }
        #region 自定义事件
        /// <summary>
        /// 设置按钮点击事件-委托
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="ContentMode"></param>
        public delegate void SettingClickEventHandler(object sender, SettingContentMode ContentMode);
        /// <summary>
        /// Backing delegate for SettingClick. It is null while nothing is subscribed, which is why
        /// SetButtonClick checks it before invoking.
        /// </summary>
        private SettingClickEventHandler SettingClickEvent;
        /// <summary>
        /// 显示设置按钮点击事件
        /// </summary>
        public event SettingClickEventHandler SettingClick
        {
            add { SettingClickEvent += value; }
            remove { SettingClickEvent -= value; }
        }


        /// <summary>
        /// 设置条打开项目委托
        /// </summary>
        /// <param name="sender"></param>
        public delegate void OpenEventHandler(object sender);
        /// <summary>
        /// Invoked only from the skin button branch of SetButtonClick.
        /// </summary>
        private OpenEventHandler OpenEvent;
        public event OpenEventHandler Open
        {
            add { OpenEvent += value; }
            remove { OpenEvent -= value; }
        }

        /// <summary>
        /// 设置条关闭项目委托
        /// </summary>
        /// <param name="sender"></param>
        public delegate void CloseEventHandler(object sender);
        /// <summary>
        /// Invoked only from the system settings button branch of SetButtonClick.
        /// </summary>
        private CloseEventHandler CloseEvent;
        public event CloseEventHandler Close
        {
            add { CloseEvent += value; }
            remove { CloseEvent -= value; }
        }

        /// <summary>
        /// 切换动态效果事件-委托
        /// </summary>
        /// <param name="sender"></param>
        public delegate void EffectSwitchEventHandler(object sender);
        /// <summary>
        /// Invoked from the checkbox handler after the flag is stored but before the style
        /// dictionaries are swapped.
        /// </summary>
        private EffectSwitchEventHandler EffectSwitchEvent;
        /// <summary>
        /// 切换动态效果事件
        /// </summary>
        public event EffectSwitchEventHandler EffectSwitch
        {
            add { EffectSwitchEvent += value; }
            remove { EffectSwitchEvent -= value; }
        }

        #endregion

        #region button 点击还原
        //button 点击还原
        void SetReset()
        {
            //按钮还原
            this.xChangeSkinButton.Style = this.xSystemSettingButton.Style = Application.Current.Resources["WelcomeBarButtonStyle"] as Style;
        }
        #endregion
        #region button 点击设置
        //button 点击设置
        void SetButtonClick(Button button)
        {
            //点击按钮变色
            button.Style = Application.Current.Resources["WelcomeBarButtonSelectedStyle"] as Style;
            // The grid is collapsed up front, so any path other than the system settings branch
            // leaves it hidden.
            this.xSystemSettingGrid.Visibility = Visibility.Collapsed;
            // This is the fallback mode. If the button's name matches neither branch, SettingClick
            // still fires with BackgroundSkinSetting, and neither Open nor Close is raised.
            SettingContentMode content = SettingContentMode.BackgroundSkinSetting;
            // The branch is chosen by comparing the control's Name string, so renaming a button in
            // XAML silently sends it down the fallback path.
            if (button.Name == "xChangeSkinButton")
            {
                content = SettingContentMode.BackgroundSkinSetting;
                if (OpenEvent != null)
                {
                    OpenEvent(this);
                }
            }
            else if (button.Name == "xSystemSettingButton")
            {
                content = SettingContentMode.SystemSetting;
                this.xSystemSettingGrid.Visibility = Visibility.Visible;
                if (CloseEvent != null)
                {
                    CloseEvent(this);
                }
            }
            //判断符合条件执行事件
            if (SettingClickEvent != null)
            {
                // SettingClick fires after Open or Close, so handlers of those events run first.
                SettingClickEvent(this, content);
            }
        }
        #endregion

        #region 换肤点击换肤按钮
        private void xChangeSkinButton_Click(object sender, RoutedEventArgs e)
        {
            // SetReset must run before SetButtonClick; in the other order the newly selected style
            // would be overwritten, and the previously selected button would keep its highlight.
            SetReset();
            // If the sender is not a Button, the cast yields null and SetButtonClick fails when it
            // assigns the style.
            SetButtonClick(sender as Button);
        }
        #endregion

        #region 点击系统设置
        private void xSystemSettingButton_Click(object sender, RoutedEventArgs e)
        {
            SetReset();
            SetButtonClick(sender as Button);
            // Each time the system panel opens, the checkbox is synced from the global flag, so it
            // shows the current state even if the flag changed elsewhere.
            if (util._isOpenEffects)
            {
                this.xEffectsSwitchCheckBox.IsChecked = true;
            }
            else
                this.xEffectsSwitchCheckBox.IsChecked = false;
        }
        #endregion

        private void xLayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {

        }


        #region 切换动态效果
        private void xEffectsSwitchCheckBox_Click(object sender, RoutedEventArgs e)
        {

            // The flag is persisted as the text "true" or "false", not as a bool. Any reader of
            // this setting must parse the string.
            string isOpenText = "false";
            util._isOpenEffects = false;
            if (this.xEffectsSwitchCheckBox.IsChecked.Value)
            {
                isOpenText = "true";
                util._isOpenEffects = true;
            }
            // ChangeStyle is called only after util._isOpenEffects holds the new value.
            util.ChangeStyle();
            //更改配置
            IsolatedStorageSettings appSettings = IsolatedStorageSettings.ApplicationSettings;
            // IsolatedStorageSettings.Add throws if the key already exists, so an existing entry
            // is overwritten through the indexer instead.
            if (appSettings.Contains("isOpenEffects"))
            {
                appSettings["isOpenEffects"] = isOpenText;
            }
            else
            {
                appSettings.Add("isOpenEffects", isOpenText);
            }

            if (EffectSwitchEvent != null)
            {
                EffectSwitchEvent(this);
            }


            // GetItems runs before the merged dictionaries are cleared, and SetItems runs only
            // after the new set has been added.
            StaticRecourceManager resourceManager = new StaticRecourceManager();
            resourceManager.GetItems();
            // Clearing removes every merged dictionary, including any added elsewhere. Only the
            // seven files added below are present afterwards.
            Application.Current.Resources.MergedDictionaries.Clear();
            if (!util._isOpenEffects)
            {
                // The checkbox is set again to match the flag that was just stored.
                this.xEffectsSwitchCheckBox.IsChecked = false;
                // The Basic set: seven dictionaries whose file names match the Florid set,
                // differing only in folder.
                Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary()
                { Source = new Uri("/valvotec.sl.client;component/Styles/Basic/Buttons.xaml", UriKind.Relative) });
                Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary()
                { Source = new Uri("/valvotec.sl.client;component/Styles/Basic/ChildWindow.xaml", UriKind.Relative) });
                Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary()
                { Source = new Uri("/valvotec.sl.client;component/Styles/Basic/ListBox.xaml", UriKind.Relative) });
                Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary()
                { Source = new Uri("/valvotec.sl.client;component/Styles/Basic/ScrollBars.xaml", UriKind.Relative) });
                Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary()
                { Source = new Uri("/valvotec.sl.client;component/Styles/Basic/ScrollViews.xaml", UriKind.Relative) });
                Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary()
                { Source = new Uri("/valvotec.sl.client;component/Styles/Basic/Sliders.xaml", UriKind.Relative) });
                Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary()
                { Source = new Uri("/valvotec.sl.client;component/Styles/Basic/Thumbs.xaml", UriKind.Relative) });
            }
            else
            {
                // The Florid set is loaded when effects are on, with the same seven file names as
                // the Basic branch.
                this.xEffectsSwitchCheckBox.IsChecked = true;
                Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary()
                { Source = new Uri("/valvotec.sl.client;component/Styles/Florid/Buttons.xaml", UriKind.Relative) });
                Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary()
                { Source = new Uri("/valvotec.sl.client;component/Styles/Florid/ChildWindow.xaml", UriKind.Relative) });
                Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary()
                { Source = new Uri("/valvotec.sl.client;component/Styles/Florid/ListBox.xaml", UriKind.Relative) });
                Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary()
                { Source = new Uri("/valvotec.sl.client;component/Styles/Florid/ScrollBars.xaml", UriKind.Relative) });
                Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary()
                { Source = new Uri("/valvotec.sl.client;component/Styles/Florid/ScrollViews.xaml", UriKind.Relative) });
                Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary()
                { Source = new Uri("/valvotec.sl.client;component/Styles/Florid/Sliders.xaml", UriKind.Relative) });
                Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary()
                { Source = new Uri("/valvotec.sl.client;component/Styles/Florid/Thumbs.xaml", UriKind.Relative) });
            }
            // Runs after all seven dictionaries of the chosen set have been added.
            resourceManager.SetItems();
        }
        #endregion
    }
}
