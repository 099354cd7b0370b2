/*
 * Bar of four category buttons that tracks one selected category, highlights its button and
 * reports the choice through WelcomeTypeSelect. Each click stores the category and calls SetMode,
 * which first clears every highlight and hides the type grid through SetReset, then highlights the
 * chosen button. Only Hot shows the type grid. Buttons inside the type grid report a numeric type
 * from their Tag through HotTypeSelect and swap styles so the clicked one is marked selected.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace valvotec.sl.client.Controls
{
	public partial class WelcomeBar : SceneUserControl
	{
		private WelcomeBar.WelcomeTypeEnum _welcomeType;

		private bool _isPlaying;

		public event WelcomeBar.WelcomeTypeSelectHandler WelcomeTypeSelect;

		public event WelcomeBar.HotTypeSelectHandler HotTypeSelect;

		public bool IsPlaying
		{
			get
			{
				return this._isPlaying;
			}
			set
			{
				this._isPlaying = value;
			}
		}

		public WelcomeBar()
		{
			this.InitializeComponent();
		}

		public WelcomeBar.WelcomeTypeEnum WelcomeType
		{
			get
			{
				return this._welcomeType;
			}
			set
			{
				// Only stores the value; SetMode must be called to update the highlight and raise
				// WelcomeTypeSelect.
				this._welcomeType = value;
			}
		}

		public new Visibility Visibility
		{
			get
			{
				return base.Visibility;
			}
			set
			{
				// Hides the inherited property and forwards to it, so both read and write the same
				// value.
				base.Visibility = value;
			}
		}

		public void SetReset()
		{
			this.xTypeGrid.Visibility = Visibility.Collapsed;
			// Restores the Hot indicator image along with clearing the backgrounds, so a previous
			// Hot selection leaves no trace.
			this.xHotExtShowImage.Source = util.GetImage("../images/Hot_down.png");
			Brush transparentBrush = new SolidColorBrush(Colors.Transparent);
			this.xFavButton.Background = transparentBrush;
			this.xRecomandButton.Background = this.xHotButton.Background = this.xHistoryButton.Background = transparentBrush;
		}

		public void SetMode()
		{
			this.SetReset();
			switch (this._welcomeType)
			{
				case WelcomeBar.WelcomeTypeEnum.None:
				{
					break;
				}
				case WelcomeBar.WelcomeTypeEnum.Recommand:
				{
					this.xRecomandButton.Background = new SolidColorBrush(util.ToColor("#66EDB607"));
					break;
				}
				case WelcomeBar.WelcomeTypeEnum.Hot:
				{
					this.xHotButton.Background = new SolidColorBrush(util.ToColor("#66EDB607"));
					this.xTypeGrid.Visibility = Visibility.Visible;
					break;
				}
				case WelcomeBar.WelcomeTypeEnum.History:
				{
					this.xHistoryButton.Background = new SolidColorBrush(util.ToColor("#66EDB607"));
					break;
				}
				case WelcomeBar.WelcomeTypeEnum.Fav:
				{
					this.xFavButton.Background = new SolidColorBrush(util.ToColor("#66EDB607"));
					break;
				}
				default:
				{
					break;
				}
			}
			// Raised for every mode, None included, after the highlight is applied.
			if (this.WelcomeTypeSelect != null)
			{
				this.WelcomeTypeSelect(this, this._welcomeType);
			}
		}

		private void xLayoutRoot_Loaded(object sender, RoutedEventArgs e)
		{
		}

		private void xRecomandButton_Click(object sender, RoutedEventArgs e)
		{
			this._welcomeType = WelcomeBar.WelcomeTypeEnum.Recommand;
			this.SetMode();
		}

		private void xHotButton_Click(object sender, RoutedEventArgs e)
		{
			this._welcomeType = WelcomeBar.WelcomeTypeEnum.Hot;
			this.SetMode();
		}

		private void xHistory_Click(object sender, RoutedEventArgs e)
		{
			this._welcomeType = WelcomeBar.WelcomeTypeEnum.History;
			this.SetMode();
		}

		private void xFavButton_Click(object sender, RoutedEventArgs e)
		{
			this._welcomeType = WelcomeBar.WelcomeTypeEnum.Fav;
			this.SetMode();
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			Button button = sender as Button;
			if (this.HotTypeSelect != null)
			{
				// Tag must hold an integer string; int.Parse throws FormatException otherwise,
				// before any style changes.
				this.HotTypeSelect(this, int.Parse(button.Tag.ToString()));
			}
			// Every button in the wrap panel is reset to the blank style before the clicked one
			// gets the selected style, so only the clicked one stays marked.
			foreach (UIElement child in this.xTypeWrapPanel.Children)
			{
				if (!(child is Button))
				{
					continue;
				}
				(child as Button).Style = Application.Current.Resources["BlankTextButtonStyle"] as Style;
			}
			button.Style = Application.Current.Resources["SelectTextButtonStyle"] as Style;
		}

		public delegate void HotTypeSelectHandler(object sender, int typdID);

		public enum WelcomeTypeEnum
		{
			None,
			Recommand,
			Hot,
			History,
			Fav
		}

		public delegate void WelcomeTypeSelectHandler(object sender, WelcomeBar.WelcomeTypeEnum welcomeType);
	}
}
