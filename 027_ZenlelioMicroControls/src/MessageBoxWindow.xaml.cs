namespace Zenlelio.Micro.Controls
{
	using System.Windows;
	using System.Windows.Controls;
	using Zenlelio.Micro.Resources.Icons;

	/// <summary>
	/// Interaction logic for MessageBoxWindow.xaml
	/// </summary>
	public partial class MessageBoxWindow : Window
	{
		/// <summary>
		/// The result
		/// </summary>
		private MessageBoxResult result = MessageBoxResult.Cancel;

		private string messageBoxText;

		private string caption;

		private MessageBoxButton button;

		private MessageBoxImage icon;

		public static MessageBoxResult Show(string messageBoxText,string caption,MessageBoxButton button,MessageBoxImage icon)
		{
			MessageBoxWindow messageBoxWindow = new MessageBoxWindow(messageBoxText, caption, button, icon);
			// This blocks until the window closes; the caller reads Result, not the bool that
			// ShowDialog returns.
			messageBoxWindow.ShowDialog();
			// Closing with the title-bar button runs none of the button handlers, so the result
			// stays at its default of Cancel.
			return messageBoxWindow.Result;
		}

		/// <summary>
		/// Gets the result.
		/// </summary>
		/// <value>
		/// The result.
		/// </value>
		public MessageBoxResult Result
		{
			get
			{
				return result;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MessageBoxWindow"/> class.
		/// </summary>
		private MessageBoxWindow(string messageBoxText, string caption,
			MessageBoxButton button,MessageBoxImage icon)
		{
			InitializeComponent();
			
			this.messageBoxText = messageBoxText;
			this.caption = caption;
			this.button = button;
			this.icon = icon;
			Topmost = true;
			ShowInTaskbar = false;
			ResizeMode = ResizeMode.NoResize;
			// The XAML centres the dialog on its owner, so the owner must be set before
			// ShowDialog; it is the application's main window unless this dialog is that window.
			if (Application.Current.MainWindow != this)
			{
				Owner = Application.Current.MainWindow;
			}
			// Button focus is set once the window has loaded, so the focused button takes keyboard
			// focus when the dialog opens.
			Loaded += MessageBoxWindow_Loaded;
		}
		void MessageBoxWindow_Loaded(object sender, RoutedEventArgs e)
		{
			if (icon == MessageBoxImage.Error)
			{
				// Icons are Hidden rather than Collapsed, so the icon column keeps its width even
				// when no icon shows.
				IconError.Visibility = Visibility.Visible;
				IconWarning.Visibility = Visibility.Hidden;
				IconQuestion.Visibility = Visibility.Hidden;
				IconInformation.Visibility = Visibility.Hidden;
			}
			else if (icon == MessageBoxImage.Warning)
			{
				IconError.Visibility = Visibility.Hidden;
				IconWarning.Visibility = Visibility.Visible;
				IconQuestion.Visibility = Visibility.Hidden;
				IconInformation.Visibility = Visibility.Hidden;
			}
			else if (icon == MessageBoxImage.Question)
			{
				IconError.Visibility = Visibility.Hidden;
				IconWarning.Visibility = Visibility.Hidden;
				IconQuestion.Visibility = Visibility.Visible;
				IconInformation.Visibility = Visibility.Hidden;
			}
			else if (icon == MessageBoxImage.Information)
			{
				IconError.Visibility = Visibility.Hidden;
				IconWarning.Visibility = Visibility.Hidden;
				IconQuestion.Visibility = Visibility.Hidden;
				IconInformation.Visibility = Visibility.Visible;
			}
			else
			{
				// Any other kind, such as None, shows no icon. Hand and Stop share Error's value,
				// Exclamation shares Warning's and Asterisk shares Information's, so those map to
				// the branches above.
				IconError.Visibility = Visibility.Hidden;
				IconWarning.Visibility = Visibility.Hidden;
				IconQuestion.Visibility = Visibility.Hidden;
				IconInformation.Visibility = Visibility.Hidden;
			}
			if (button == MessageBoxButton.OK)
			{
				// Unused buttons are Collapsed so the right-aligned row closes up. Any other
				// button value leaves all four buttons visible as declared in the XAML.
				ButtonOK.Visibility = Visibility.Visible;
				ButtonOK.Focus();
				ButtonCancel.Visibility = Visibility.Collapsed;
				ButtonYes.Visibility = Visibility.Collapsed;
				ButtonNo.Visibility = Visibility.Collapsed;
			}
			else if (button == MessageBoxButton.OKCancel)
			{
				ButtonOK.Visibility = Visibility.Visible;
				ButtonCancel.Visibility = Visibility.Visible;
				// Wherever Cancel or No is shown, it gets the focus, so pressing Enter picks the
				// choice that declines.
				ButtonCancel.Focus();
				ButtonYes.Visibility = Visibility.Collapsed;
				ButtonNo.Visibility = Visibility.Collapsed;
			}
			else if (button == MessageBoxButton.YesNoCancel)
			{
				ButtonOK.Visibility = Visibility.Collapsed;
				ButtonCancel.Visibility = Visibility.Visible;
				ButtonCancel.Focus();
				ButtonYes.Visibility = Visibility.Visible;
				ButtonNo.Visibility = Visibility.Visible;
			}
			else if (button == MessageBoxButton.YesNo)
			{
				ButtonOK.Visibility = Visibility.Collapsed;
				ButtonCancel.Visibility = Visibility.Collapsed;
				ButtonYes.Visibility = Visibility.Visible;
				ButtonNo.Visibility = Visibility.Visible;
				ButtonNo.Focus();
			}
			Title = caption;
			Message.Text = messageBoxText;
		}
		/// <summary>
		/// Called when [ok].
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
		void OnOK(object sender, RoutedEventArgs e)
		{
			result = MessageBoxResult.OK;
			// OK and Yes set DialogResult true and Cancel and No set it false; the exact button is
			// kept in result.
			DialogResult = true;
			Close();
		}

		/// <summary>
		/// Called when [cancel].
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
		void OnCancel(object sender, RoutedEventArgs e)
		{
			result = MessageBoxResult.Cancel;
			DialogResult = false;
			Close();
		}

		/// <summary>
		/// Called when [yes].
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
		void OnYes(object sender, RoutedEventArgs e)
		{
			result = MessageBoxResult.Yes;
			DialogResult = true;
			Close();
		}

		/// <summary>
		/// Called when [no].
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
		void OnNo(object sender, RoutedEventArgs e)
		{
			result = MessageBoxResult.No;
			DialogResult = false;
			Close();
		}
	}
}
