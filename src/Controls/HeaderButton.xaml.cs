/*
 * A header user control whose property setters push values straight into its named XAML elements.
 * TypeName sets the text block, ImageSource sets the image, and IsSelected switches the text
 * between yellow and white. TypeID is only stored. The setters reach those elements, so they
 * depend on InitializeComponent having run in the constructor first.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace valvotec.sl.client.Controls
{
    public partial class HeaderButton : UserControl
    {
        public HeaderButton()
        {
            InitializeComponent();
        }
        public int TypeID { get; set; }

        private string _typeName;
        public string TypeName
        {
            get
            {
                return _typeName;
            }
            set
            {
                _typeName = value;
                textBlock.Text = value;
            }
        }

        private string _imageSource;
        public string ImageSource
        {
            get
            {
                return _imageSource;
            }
            set
            {
                _imageSource = value;
                // The getter returns the raw string, while the displayed image is whatever
                // util.GetImage returns for it.
                image.Source = util.GetImage(value);
            }
        }

        private bool _isSelected;
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                // A new brush is created on every set, even when the value is unchanged.
                if (_isSelected)
                    textBlock.Foreground = new SolidColorBrush(Colors.Yellow);
                else
                    textBlock.Foreground = new SolidColorBrush(Colors.White);
            }
        }

    }
}
