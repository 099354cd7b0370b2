/*
 * Combines three tag-dimension child controls into one bar. A type ID set on the bar is copied to
 * each child. Whenever any child reports a tag selection, the bar collects the current selection
 * of all three and raises its own TagSelect event with that list. Handlers on the children are
 * attached only once the layout root has loaded, so selections made before then are not forwarded.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using valvotec.sl.client.Entity;

namespace valvotec.sl.client.Controls
{
    public partial class CatalogBar : SceneUserControl
    {
        #region BarTagSelect事件

        /// <summary>
        /// Receives the selected tag of each dimension that has one, in catalog, area, year order.
        /// </summary>
        public delegate void TagSelectEventHandler(Object sender, List<TagInfo> tagInfos);

        public event TagSelectEventHandler TagSelect;
        #endregion

        int _selectType;
        public CatalogBar()
        {
            InitializeComponent();
            LayoutRoot.Loaded += new RoutedEventHandler(LayoutRoot_Loaded);
        }

        public int SelectType
        {
            get
            {
                return _selectType;
            }
            set
            {
                _selectType = value;
                // The children are updated on every set, even when the value is unchanged.
                xCatalogtDimension.TypeID = _selectType;
                xAreDimension.TypeID = _selectType;
                xYearDimension.TypeID = _selectType;
            }
        }


        void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
            xCatalogtDimension.TagSelect += new CatalogDimension.TagSelectEventHandler(xCatalogtDimension_TagSelect);
            xAreDimension.TagSelect += new CatalogDimension.TagSelectEventHandler(xCatalogtDimension_TagSelect);
            xYearDimension.TagSelect += new CatalogDimension.TagSelectEventHandler(xCatalogtDimension_TagSelect);

            xCatalogtDimension.GetTagsTimeout += new CatalogDimension.GetTagsTimeoutEventHandler(xCatalogtDimension_GetTagsTimeout);
            xAreDimension.GetTagsTimeout += new CatalogDimension.GetTagsTimeoutEventHandler(xAreDimension_GetTagsTimeout);
            xYearDimension.GetTagsTimeout += new CatalogDimension.GetTagsTimeoutEventHandler(xYearDimension_GetTagsTimeout);
        }

        void xYearDimension_GetTagsTimeout(object sender)
        {
        }

        void xAreDimension_GetTagsTimeout(object sender)
        {
        }

        void xCatalogtDimension_GetTagsTimeout(object sender)
        {
        }

        /// <summary>
        /// All three children share this handler. The incoming tagInfo is ignored and the list is
        /// rebuilt from each child's SelectTagInfo, so with only a year chosen the list holds one
        /// item, and with nothing chosen it is empty.
        /// </summary>
        void xCatalogtDimension_TagSelect(object sender, TagInfo tagInfo)
        {
            List<TagInfo> tagInfos = new List<TagInfo>();

            if (xCatalogtDimension.SelectTagInfo != null)
                tagInfos.Add(xCatalogtDimension.SelectTagInfo);

            if (xAreDimension.SelectTagInfo != null)
                tagInfos.Add(xAreDimension.SelectTagInfo);

            if (xYearDimension.SelectTagInfo != null)
                tagInfos.Add(xYearDimension.SelectTagInfo);

            if (TagSelect != null)
                TagSelect(this, tagInfos);
        }

    }
}
