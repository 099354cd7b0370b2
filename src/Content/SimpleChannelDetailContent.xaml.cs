/*
 * Loads its layout from XAML, and the code-behind adds nothing beyond InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace valvotec.sl.client.Content
{
    public partial class SimpleChannelDetailContent : UserControl
    {
        public SimpleChannelDetailContent()
        {
            InitializeComponent();
        }
    }
}
