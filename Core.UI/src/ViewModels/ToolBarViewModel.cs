/*
 * Holds the bindable state of a page toolbar: title, colors, menu image, the side menu command and
 * whether the more-options menu shows. Each property setter raises a change notification under the
 * property's name. InitializeToolBarAndBottomButton fills all of these in one call.
 */
using System.Windows.Input;
using Core.Utility;
using Core.Utility.Custom;
using Xamarin.Forms;

namespace Core.UI.ViewModels
{
	public class ToolBarViewModel : ImpNotifyPropertyChangedBase
	{
		private string _headerText;
		/// <summary>
		/// Visibility is stored as a string, not a bool, and is passed through unchanged from the
		/// caller.
		/// </summary>
		private string _isMoreOptionsMenuVisible;
		private ImageSource _menuImage;
		private ICommand _sideMenuTapCommand;
		private ICommand _moreOptionsMenuCommand;
		private Color _textColor;
		private Color _backgroundColor;
		private Color _titleTextColor;

		public ToolBarViewModel ()
		{
		}

		/// <summary>
		/// isMainPage chooses the left image: "hamburger" for a main page, otherwise "all_backbtn".
		/// Colors always come from GTColor.
		/// </summary>
		public void InitializeToolBarAndBottomButton (string title, bool isMainPage, ICommand sideMenu, string isOptionVisible, ICommand moreOptionsMenuCommand = null)
		{
			HeaderText = title;
			BackgroundColor = GTColor.getLannelorBaseColor();
			TextColor = GTColor.getToolBarTextColor ();
			TitleTextColor = GTColor.getTitleTextColor ();

			if (isMainPage) {
				MenuImage = ImageSource.FromFile ("hamburger");
			} else {
				MenuImage = ImageSource.FromFile ("all_backbtn");
			}

			// Both commands are written to the fields directly, so no change notification is
			// raised for them, unlike for the other values.
			_sideMenuTapCommand = sideMenu;
			// This command is stored but not exposed by any property.
			_moreOptionsMenuCommand = moreOptionsMenuCommand;
			IsMoreOptionsMenuVisible = isOptionVisible;
		}

		public Color BackgroundColor {
			get {
				return _backgroundColor;
			}
			set {
				_backgroundColor = value;
				OnPropertyChanged ("BackgroundColor");
			}
		}

		public Color TextColor {
			get {
				return _textColor;
			}
			set {
				_textColor = value;
				OnPropertyChanged ("TextColor");
			}
		}

		public Color TitleTextColor {
			get {
				return _titleTextColor;
			}
			set {
				_titleTextColor = value;
				OnPropertyChanged ("TitleTextColor");
			}
		}

		public string HeaderText {
			get {
				return _headerText;
			}
			set {
				_headerText = value;
				OnPropertyChanged("HeaderText");
			}
		}

		public ImageSource MenuImage {
			get {
				return _menuImage;
			}
			set {
				_menuImage = value;
				OnPropertyChanged("MenuImage");
			}
		}

		/// <summary>
		/// Unlike the initializer, setting a command here notifies bindings.
		/// </summary>
		public ICommand SideMenuTapCommand {
			get {
				return _sideMenuTapCommand;
			}
			set {
				_sideMenuTapCommand = value;
				OnPropertyChanged("SideMenuTapCommand");
			}
		}

		public string IsMoreOptionsMenuVisible {
			get {
				return _isMoreOptionsMenuVisible;
			}
			set {
				_isMoreOptionsMenuVisible = value;
				OnPropertyChanged("IsMoreOptionsMenuVisible");
			}
		}
	}
}
