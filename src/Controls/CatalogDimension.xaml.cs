/*
 * Shows a row of tag buttons for one dimension of a catalog type and reports which tag the user
 * picks. Setting Title or TypeID, or loading the control, calls StartInitTagBar. It maps the title
 * to a dimension key and, once title, key and a nonzero type are all known, asks a new TagFactory
 * for tags asynchronously. A successful reply rebuilds the wrap panel with an all-tags button
 * followed by one button per tag. Clicking any button records the choice, raises TagSelect and
 * moves the highlight style to that button, while a factory timeout is passed on through
 * GetTagsTimeout.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using valvotec.sl.client.Entity;
using valvotec.sl.client.Factory;

namespace valvotec.sl.client.Controls
{
    public partial class CatalogDimension : UserControl
    {
        /// <summary>
        /// Raised on each button click; the tag argument is null when the all-tags button was
        /// clicked.
        /// </summary>
        public delegate void TagSelectEventHandler(object sender, TagInfo tagInfo);
        public event TagSelectEventHandler TagSelect;
        public delegate void GetTagsTimeoutEventHandler(object sender);
        public event GetTagsTimeoutEventHandler GetTagsTimeout;


        /// <summary>
        /// Dimension key sent with the tag request; empty until Title matches one of the three
        /// titles in StartInitTagBar, and a title that matches none keeps whatever key was set
        /// before.
        /// </summary>
        private string _dimension = "";

        public CatalogDimension()
        {
            InitializeComponent();
        }

        private string _title;
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                // Each assignment starts a new request, even when the title is unchanged.
                _title = value;
                xTitleTextBlock.Text = _title;
                StartInitTagBar();
            }
        }

        private int _typeID;
        public int TypeID
        {
            get
            {
                return _typeID;
            }
            set
            {
                // A different type drops the current selection, since its tags belonged to the old
                // type; assigning the same value keeps the selection but still refetches.
                if (value != _typeID)
                {
                    _selectTagInfo = null;
                }
                _typeID = value;
                StartInitTagBar();
            }
        }

        /// <summary>
        /// Null both before any click and after the all-tags button is clicked.
        /// </summary>
        private TagInfo _selectTagInfo;
        public TagInfo SelectTagInfo
        {
            get
            {
                return _selectTagInfo;
            }
        }


        private void GetTagsInfosByTypeAndDimension()
        {

            // A fresh factory and handler set per request, so replies to earlier requests still
            // reach InitTagBar and whichever reply arrives last decides the buttons.
            TagFactory tagFactory = new TagFactory();
            tagFactory.GetTagsFailed += new TagFactory.GetTagsFailedEventHandler(tagFactory_GetTagsFailed);
            tagFactory.GetTagsSucceed += new TagFactory.GetTagsSucceedEventHandler(tagFactory_GetTagsSucceed);
            tagFactory.GetTagsTimeout += new TagFactory.GetTagsTimeoutEventHandler(tagFactory_GetTagsTimeout);
            tagFactory.GetTagsAsync(_typeID, _dimension);

        }

        void tagFactory_GetTagsTimeout(object sender)
        {
            if (GetTagsTimeout != null)
            {
                GetTagsTimeout(this);
            }
        }


        private void StartInitTagBar()
        {
            switch (_title)
            {
                case "类型":
                    _dimension = "catalog";
                    break;
                case "地区":
                    _dimension = "area";
                    break;
                case "年代":
                    _dimension = "year";
                    break;
            }
            // Example: a title matching the area case with TypeID 5 requests tags for (5, "area");
            // with TypeID 0 nothing is requested.
            if (string.IsNullOrEmpty(_dimension)
                || string.IsNullOrEmpty(_title)
                || _typeID == 0)
            {
                return;
            }
            GetTagsInfosByTypeAndDimension();
        }

        void tagFactory_GetTagsSucceed(object sender, List<TagInfo> tagInfos)
        {
            InitTagBar(tagInfos);
        }

        void tagFactory_GetTagsFailed(object sender, Exception exc)
        {
        }


        private void InitTagBar(List<TagInfo> tagInfos)
        {

            // A null list leaves the existing buttons untouched.
            if (tagInfos != null)
            {
                // Rebuilt buttons all start with the plain style, so no highlight shows even if
                // SelectTagInfo still holds a tag.
                xWrapPannel.Children.Clear();
                Button allButton = new Button();
                allButton.Content = "全部";
                allButton.Margin = new Thickness(2, 0, 1.5, 0);
                // A null Tag marks the all-tags choice; button_Click turns it into a null
                // SelectTagInfo.
                allButton.Tag = null;
                allButton.Click += new RoutedEventHandler(button_Click);
                allButton.Style = Application.Current.Resources["BlankTextButtonStyle"] as Style;
                allButton.FontSize = 12;
                xWrapPannel.Children.Add(allButton);
                foreach (TagInfo tagInfo in tagInfos)
                {
                    Button tagButton = new Button();
                    tagButton.Content = tagInfo.TagName;
                    tagButton.Margin = new Thickness(2, 0, 1.5, 0);
                    tagButton.Tag = tagInfo;
                    tagButton.Click += new RoutedEventHandler(button_Click);
                    tagButton.Style = Application.Current.Resources["BlankTextButtonStyle"] as Style;
                    tagButton.FontSize = 12;
                    xWrapPannel.Children.Add(tagButton);
                }
            }
        }


        void button_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;

            // Set before TagSelect is raised so handlers reading SelectTagInfo see the new choice.
            _selectTagInfo = button.Tag as TagInfo;
            if (TagSelect != null)
            {
                TagSelect(this, _selectTagInfo);
            }

            // Every button is reset to the plain style first, so only the clicked one ends up
            // highlighted.
            foreach (UIElement ele in xWrapPannel.Children)
            {
                if (ele is Button)
                {
                    (ele as Button).Style = Application.Current.Resources["BlankTextButtonStyle"] as Style;
                }
            }
            button.Style = Application.Current.Resources["SelectTextButtonStyle"] as Style; ;
        
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Covers Title and TypeID being set before loading; if both were already valid this
            // sends another request.
            StartInitTagBar();
        }

    }
}
