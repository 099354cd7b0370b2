/*
 * Shows one of several child views for a channel, chosen by Mode, and passes their close and play
 * requests on to the panel's owner. Setting Mode calls InitElement, which copies the stored
 * ChannelDetailInfo, ChannelInfo and ProgramIndex into the chosen view at that moment. Those
 * properties must therefore be set before Mode, and later changes reach no view until Mode is set
 * again. Fav mode instead hides the panel and opens a dialog for adding the channel to favourites,
 * marked as already added when its VID is found among the stored favourites. Child events are
 * wired when the layout root loads.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using valvotec.sl.client.Controls;
using valvotec.sl.client.Content;
using valvotec.sl.client.Factory;
using valvotec.sl.client.Entity;
using valvotec.sl.client.Log;

namespace valvotec.sl.client
{
	public partial class ChannelDetailPanel : SceneUserControl
	{
		private ChannelDetailInfo _channelDetailInfo;

		private int _programIndex;

		/// <summary>
		/// Selects which view InitElement shows; changed only through the Mode setter.
		/// </summary>
		private valvotec.sl.client.ChannelDetailPanel.ContentMode _mode;

		private valvotec.sl.client.Entity.ChannelInfo _channelInfo;

		public event ChannelDetailPanel.CloseEventHandler Close;

		public event ChannelDetailPanel.ChannelPlayClickEventHandler ChannelDetailPlayClick;

		public ChannelDetailPanel()
		{
			this.InitializeComponent();
		}

		public int ProgramIndex
		{
			get
			{
				return this._programIndex;
			}
			set
			{
				this._programIndex = value;
			}
		}

		public ChannelDetailPanel.ContentMode Mode
		{
			get
			{
				return this._mode;
			}
			set
			{
				this._mode = value;
				// Refreshes the views on every assignment, even when the value is unchanged.
				this.InitElement();
			}
		}

		public valvotec.sl.client.Entity.ChannelInfo ChannelInfo
		{
			get
			{
				return this._channelInfo;
			}
			set
			{
				this._channelInfo = value;
			}
		}

		public ChannelDetailInfo ChannelDetailInfo
		{
			get
			{
				return this._channelDetailInfo;
			}
			set
			{
				// Only stored here; views receive it on the next Mode assignment.
				this._channelDetailInfo = value;
                if (_channelDetailInfo != null)
                {
                    LogManager.Ins.Log(_channelDetailInfo.VID + "");
                }
			}
		}

		/// <summary>
		/// Collapses every child view first so that at most one view is visible afterwards, and the
		/// close button is always shown.
		/// </summary>
		private void InitElement()
		{
			this.xControlChannelDetailContent.Visibility = Visibility.Collapsed;
			this.xProgramListContent.Visibility = Visibility.Collapsed;
			this.xMarkContent.Visibility = Visibility.Collapsed;
			this.xCloseButton.Visibility = Visibility.Visible;
			this.xControlChannelDetailContent.Visibility = Visibility.Collapsed;
			switch (this._mode)
			{
				case ContentMode.Content:
				{
					this.xControlChannelDetailContent.Visibility = Visibility.Visible;
					this.xControlChannelDetailContent.ChannelDetailInfo = this._channelDetailInfo;
					break;
				}
				case ContentMode.Mark:
				{
					this.xMarkContent.Visibility = Visibility.Visible;
					this.xMarkContent.ChannelInfo = this._channelInfo;
					break;
				}
				case ContentMode.Program:
				{
					this.xProgramListContent.Visibility = Visibility.Visible;
					this.xProgramListContent.PorgramIndex = this._programIndex;
					this.xProgramListContent.ChannelDetailInfo = this._channelDetailInfo;
					break;
				}
				case ContentMode.Fav:
				{
					// Fav mode has no view of its own: the panel hides itself and the dialog from
					// SetAddFav takes its place, and with no ChannelInfo nothing is shown at all.
					this.Visibility = Visibility.Collapsed;
					if (this._channelInfo != null)
					{
						this.SetAddFav();
					}
					break;
				}
				default:
				{
					break;
				}
			}
		}

		private void SetAddFav()
		{
			// Linear scan of the favourites by VID, where the first match stops the loop. For
			// example, favourites with VIDs 3 and 7 and a channel with VID 7 give IsAdded true,
			// while an empty list gives false.
			List<valvotec.sl.client.Entity.ChannelInfo> favours = (new FavourFactory()).GetFavours();
			bool isAdded = false;
			foreach (valvotec.sl.client.Entity.ChannelInfo channelInfo in favours)
			{
				if (channelInfo.VID != this._channelInfo.VID)
				{
				    continue;
				}
				isAdded = true;
				break;
			}
			(new AddFavDialog()
			{
				IsAdded = isAdded,
				ChannelInfo = this._channelInfo
			}).Show();
		}

		private void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
		{
			// Play clicks from the program list and close requests from the mark view are relayed
			// to this panel's own events.
			this.xProgramListContent.ChannelDetailPlayClick += new ProgramListContent.ChannelPlayClickEventHandler(this.xProgramListContent_ChannelDetailPlayClick);
			this.xMarkContent.Close += new MarkContentOutSider.CloseEventHandler(this.xMarkContent_Close);
		}

		private void xMarkContent_Close(object sender)
		{
			// The mark view's close and the close button raise the same Close event, with this
			// panel as sender rather than the child.
			if (this.Close != null)
			{
				this.Close(this);
			}
		}

		private void xProgramListContent_ChannelDetailPlayClick(object sender, ChannelDetailInfo channelDetailInfo, int index)
		{
			if (this.ChannelDetailPlayClick != null)
			{
				// Passes the program list's data and index through unchanged, replacing only the
				// sender.
				this.ChannelDetailPlayClick(this, channelDetailInfo, index);
			}
		}

		private void xCloseButton_Click(object sender, RoutedEventArgs e)
		{
			if (this.Close != null)
			{
				this.Close(this);
			}
		}

		private void AddFav()
		{
			(new FavourFactory()).AddFavours(this._channelInfo);
		}

        #region ContentMode枚举
        public enum ContentMode
        {
            Content,
            Mark,
            Program,
            Fav
        }
        #endregion

        #region 事件代理ChannelPlayClickEventHandler
        public delegate void ChannelPlayClickEventHandler(object sender, ChannelDetailInfo channelDetailInfo, int index);
        #endregion

        #region 事件代理CloseEventHandler
        public delegate void CloseEventHandler(object sender);
        #endregion
    }
}
