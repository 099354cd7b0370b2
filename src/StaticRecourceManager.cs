/*
 * Captures which application-resource styles are applied to elements in the visual tree so they
 * can be reapplied by key later. GetItems walks down from the root visual. It matches each
 * element's Style by reference against the application resources and then their merged
 * dictionaries, and stores element-key pairs in a shared list. SetItems later re-reads each key,
 * so it depends on GetItems having run first.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace valvotec.sl.client
{
    public class StaticRecourceManager
    {
        /// <summary>
        /// Never cleared, so each GetItems call appends again and repeated calls leave duplicate
        /// pairs.
        /// </summary>
        List<StaticResourceItem> items = new List<StaticResourceItem>();
        public void GetItems()
        {
            GetItems(App.Current.RootVisual);
        }

        public void SetItems()
        {
            foreach (StaticResourceItem item in items)
            {
                try
                {
                    // Looks the key up afresh, so a style replaced under the same key is picked
                    // up; failures are swallowed per item.
                    item.element.Style = App.Current.Resources[item.resource] as Style;
                }
                catch { }

            }
        }

        private string GetResouceFromElement(FrameworkElement element)
        {
            foreach (System.Collections.DictionaryEntry item in App.Current.Resources)
            {
                if (item.Value is Style)
                {
                    if (element.Style == item.Value as Style)
                        return (string)item.Key;
                }
            }
            foreach (ResourceDictionary resouces in App.Current.Resources.MergedDictionaries)
            {
                foreach (System.Collections.DictionaryEntry item in resouces)
                {
                    if (item.Value is Style)
                    {
                        if (element.Style == item.Value as Style)
                            return (string)item.Key;
                    }
                }
            }
            // No match yields an empty string, which GetItems treats as skip.
            return "";
        }
        private void GetItems(DependencyObject currentObject)
        {
            int ChildrenCount = VisualTreeHelper.GetChildrenCount(currentObject);
            for (int i = 0; i < ChildrenCount; i++)
            {
                DependencyObject childObject = VisualTreeHelper.GetChild(currentObject, i);
                if (childObject is FrameworkElement)
                {
                    FrameworkElement childFrameworkElement = childObject as FrameworkElement;
                    string resouce = GetResouceFromElement(childFrameworkElement);
                    if (resouce != "")
                    { 
                        items.Add(new StaticResourceItem() { element = childFrameworkElement, resource = resouce });
                    }
                }
                if (childObject is UIElement)
                {
                    this.GetItems(childObject);
                }
            }
        }
    }
}
