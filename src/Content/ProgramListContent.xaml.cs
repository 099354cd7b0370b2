/*
 * Shows a channel's programs as a grid of title buttons and reports which one the user clicked.
 * Assigning ChannelDetailInfo, or a size change of LayoutRoot, calls InitProgramInfos, which does
 * nothing until LayoutRoot has loaded. After that it throws away the old buttons, sizes every new
 * button from the longest title, fits as many columns as the width allows, and fills the grid row
 * by row. Each button keeps its program's index in Tag, and ChannelDetailPlayClick passes that
 * index on. The program at PorgramIndex is drawn in orange, and the background turns blue on focus
 * and black when focus is lost.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using valvotec.sl.client.Entity;
using System.Collections.Generic;
using valvotec.sl.client.Log;


namespace valvotec.sl.client.Content
{
    public partial class ProgramListContent : UserControl
    {
        /// <summary>
        /// The index is the clicked program's position in ChannelDetailInfo.ProgramInfos, parsed
        /// back from the button's Tag.
        /// </summary>
        public delegate void ChannelPlayClickEventHandler(object sender, ChannelDetailInfo channelDetailInfo, int index);

        public event ChannelPlayClickEventHandler ChannelDetailPlayClick;

        private int _titleHeight = 16;
        /// <summary>
        /// Also the per-character width estimate: a title of n characters gets a button n × 11
        /// pixels wide.
        /// </summary>
        private double _buttonFontSize = 11;

        /// <summary>
        /// 垂直方向按钮数量
        /// </summary>
        private int _yCount;

        /// <summary>
        /// 水平方向按钮数量
        /// </summary>
        private int _xCount;

        /// <summary>
        /// The column and row counts seen at the last SizeChanged, compared there to decide whether
        /// SetGrid runs before the rebuild.
        /// </summary>
        private int _xOldCount;
        private int _yOldCount;
        private int _titleMaxWidth;
        /// <summary>
        /// The number of buttons from the last build; SetxCountAndyCount uses it to derive the row
        /// count.
        /// </summary>
        private int _countButtons;

        /// <summary>
        /// Set only in LayoutRoot_Loaded; before that InitProgramInfos returns without building, so
        /// a channel assigned early appears only after a later call such as a size change.
        /// </summary>
        private bool _is_loaded = false;
        private int _programIndex;

        /// <summary>
        /// The index of the program to highlight; it is read only during a rebuild, so setting it
        /// alone does not redraw.
        /// </summary>
        public int PorgramIndex
        {
            get { return _programIndex; }
            set { _programIndex = value; }
        }

        private ChannelDetailInfo _channelDetailInfo;

        public ProgramListContent()
        {
            InitializeComponent();
        }

        public ChannelDetailInfo ChannelDetailInfo
        {
            get { return _channelDetailInfo; }
            // A non-null value rebuilds the buttons at once, and ProgramInfos must not be null
            // there; null keeps the buttons already shown.
            set
            {
                _channelDetailInfo = value;
                if (_channelDetailInfo != null)
                {
                    LogManager.Ins.Log(" _channelDetailInfo.ProgramInfos.Count:" + _channelDetailInfo.ProgramInfos.Count);
                    LogManager.Ins.Log(_channelDetailInfo.ProgramInfos.Count.ToString());
                    InitProgramInfos();
                }
            }
        }


        /// <summary>
        /// Example: longest title 8 characters gives 8 × 11 = 88 pixels; a 400-pixel LayoutRoot
        /// gives 400 / 88 = 4 columns, and 10 buttons give 3 rows. If the width or title width is
        /// 0, the earlier counts are kept.
        /// </summary>
        private void SetxCountAndyCount(ChannelDetailInfo channelDetailInfo)
        {
            _titleMaxWidth = 0;
            int longestTitleLength = 0;
            foreach (ProgramInfo item in channelDetailInfo.ProgramInfos)
            {
                if (item.Title.Length > longestTitleLength)
                {
                    longestTitleLength = item.Title.Length;
                }
            }
            _titleMaxWidth = longestTitleLength * (int)_buttonFontSize;
            LogManager.Ins.Log(_titleMaxWidth.ToString());


            LogManager.Ins.Log("LayoutRoot.ActualWidth:" + LayoutRoot.ActualWidth);

            if ((int)LayoutRoot.ActualWidth == 0 || _titleMaxWidth == 0)
                return;

            // Integer division drops the remainder, and a title wider than the control still gets
            // one column.
            _xCount = (int)LayoutRoot.ActualWidth / _titleMaxWidth;
            if (_xCount == 0)
                _xCount = 1;
 
            // Ceiling division: 10 buttons in 5 columns give 2 rows, 11 give 3.
            _yCount = (_countButtons + _xCount - 1) / _xCount;

            LogManager.Ins.Log("_xCount:" + _xCount + " _yCount" + _yCount);
        }

        /// <summary>
        /// Recomputes the counts, then replaces all row and column definitions with new default
        /// ones, which share the space equally.
        /// </summary>
        private void SetGrid()
        {
            SetxCountAndyCount(_channelDetailInfo);

            xGridContent.RowDefinitions.Clear();
            for (int i = 0; i < _yCount; i++)
            {

                xGridContent.RowDefinitions.Insert(i, new RowDefinition());

            }

            xGridContent.ColumnDefinitions.Clear();
            for (int j = 0; j < _xCount; j++)
            {
                xGridContent.ColumnDefinitions.Insert(j, new ColumnDefinition());
            }
        }

        private void LayoutRoot_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            LogManager.Ins.Log("xGridContent.ActualWidth = " + xGridContent.ActualWidth);
            LogManager.Ins.Log("xGridContent.ActualHeight = " + xGridContent.ActualHeight);

            // The counts compared here are the ones from the last computation, not from the new
            // size; InitProgramInfos below recomputes them for the new width either way.
            if (_xCount != _xOldCount||_yCount != _yOldCount)
            {
                SetGrid();
            }

            _xOldCount = _xCount;
            _yOldCount = _yCount;

            InitProgramInfos();
        }


        /// <summary>
        /// Each call builds new Button objects, so click handlers stay with the buttons that are
        /// discarded.
        /// </summary>
        public void InitProgramInfos()
        {

            if (!_is_loaded)
            {
                LogManager.Ins.DebugLog("页面还没有加载完成，不能开始初始化数据");
                return;
            }
            // 还没有节目详情（如只是大小改变）时没有按钮可建
            if (_channelDetailInfo == null)
            {
                return;
            }
            LogManager.Ins.Log("执行InitProgramInfos()成功");

            xGridContent.Children.Clear();

            // The title width is worked out for these titles before GetButtons gives it to each
            // button.
            SetxCountAndyCount(_channelDetailInfo);
            List<Button> buttons = GetButtons();
            // GetButtons returns null when there are no programs, which gives a count of 0 and
            // therefore 0 rows.
            _countButtons = buttons != null ? buttons.Count : 0;

            // This second computation uses the new button count, so the row count matches the
            // buttons just built.
            SetGrid();

            LogManager.Ins.Log("buttons.Count:" + _countButtons);
            LogManager.Ins.Log("_xCount:" + _xCount + " _xCount:" + _yCount);
            if (buttons != null)
            {
                LogManager.Ins.Log("buttons != null");
                LogManager.Ins.Log("按钮的宽度:" + _titleMaxWidth);
                LogManager.Ins.Log("按钮的长度:" + _titleHeight);
                LogManager.Ins.Log("xgridContent的实际宽度:" + xGridContent.ActualWidth);
                LogManager.Ins.Log("xgridContent的实际长度:" + xGridContent.ActualHeight);

                LogManager.Ins.Log("buttons.Count:" + buttons.Count);
                LogManager.Ins.Log("行:" + _yCount + " 列:" + _xCount);


                int buttonIndex = 0; //buttons的长度计数
                for (int i = 0; i < _yCount; i++)
                {
                    for (int j = 0; j < _xCount; j++)
                    {
                        LogManager.Ins.Log("i:" + i + " j:" + j);
                        // Stops a row once the 1-based slot passes the button count;
                        // buttonIndex then equals xCount*i + j, so later rows also break at once.
                        if (_xCount * i + (j + 1) > buttons.Count)
                        {
                            break;
                        }
                        if (buttonIndex == _programIndex)
                        {
                            // Only the program at PorgramIndex is colored; the other buttons keep
                            // the style's foreground.
                            buttons[buttonIndex].Foreground = new SolidColorBrush(Colors.Orange);
                        }
                        // The click handler turns this string back into the index with int.Parse.
                        buttons[buttonIndex].Tag = buttonIndex.ToString();
                        buttons[buttonIndex].Click += new RoutedEventHandler(ProgramListContent_Click);
                        xGridContent.Children.Add(buttons[buttonIndex]);
                        Grid.SetRow(buttons[buttonIndex], i);
                        Grid.SetColumn(buttons[buttonIndex], j);

                        LogManager.Ins.Log("_xCount * i + (j + 1):" + _xCount * i + (j + 1));
                        LogManager.Ins.Log(buttons[buttonIndex].Content + " 行:" + i + " 列:" + j + " buttons[z].Width:" + buttons[buttonIndex].Width);
                        buttonIndex++;
                    }
                }
            }
            
        }

        /// <summary>
        /// The event is raised only if something subscribed, and it carries the current channel
        /// together with the clicked index.
        /// </summary>
        private void ProgramListContent_Click(object sender, RoutedEventArgs e)
        {
            if (ChannelDetailPlayClick != null)
            {
                ChannelDetailPlayClick(this, _channelDetailInfo,int.Parse((sender as Button).Tag.ToString()));
            }
        }


        /// <summary>
        /// Returns null rather than an empty list for a channel with no programs. Every button gets
        /// the same width, _titleMaxWidth, so it must be computed before this call.
        /// </summary>
        private List<Button> GetButtons()
        {
            if (_channelDetailInfo.ProgramInfos.Count == 0)
            {
                return null;
            }
            List<Button> buttons = new List<Button>();
            foreach (ProgramInfo item in _channelDetailInfo.ProgramInfos)
            {
                Button button = new Button();
                button.Content = item.Title;
                button.FontSize = _buttonFontSize;
                button.Width = _titleMaxWidth;
                button.Height = _titleHeight;
                button.IsTabStop = false;
                // The style is looked up in the application resources; if the key holds no Style,
                // "as" leaves the value null.
                button.Style = Application.Current.Resources["BlankTextButtonStyle"] as Style;
                buttons.Add(button);
            }
            return buttons;
        }

        private void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
            _is_loaded = true;
            LogManager.Ins.Log("ProgramListContent LayoutRoot_Loaded");

        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            // The focus color is set on LayoutRoot, so it fills the control behind the buttons.
            this.LayoutRoot.Background = new SolidColorBrush(Colors.Blue);
            base.OnGotFocus(e);
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            this.LayoutRoot.Background = new SolidColorBrush(Colors.Black);
            base.OnLostFocus(e);
        }
    }
}
