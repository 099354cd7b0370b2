/*
 * User control whose code-behind only loads its XAML-defined content in the constructor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace valvotec.sl.client.Controls
{
    public partial class EasterEgg : UserControl
    {
        public EasterEgg()
        {
            InitializeComponent();
        }
    }
}
