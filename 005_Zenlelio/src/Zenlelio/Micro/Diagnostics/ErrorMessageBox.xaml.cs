/*
 * Builds a WPF error window whose message, extra detail and detail visibility are dependency
 * properties. Each static ShowDialog overload creates an instance and hands its text to
 * InternalShowDialog. That method fills the properties, picks a title, sets the main window as
 * owner when it is ready, and then passes only the message and title to ExtendedMessageBox.Show.
 * The Exception overloads take the message from ExceptionHelper.GetDeepMessage and the detail from
 * the exception's stack trace.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Controls;

namespace Zenlelio.Micro.Diagnostics
{
	/// <summary>
	/// Interaction logic for ErrorMessageBox.xaml
	/// </summary>
	public partial class ErrorMessageBox : Window
	{
		public static readonly DependencyProperty MessageProperty =
			DependencyProperty.Register(
				"Message", 
				typeof(string), 
				typeof(ErrorMessageBox), 
				new UIPropertyMetadata(string.Empty));

		public static readonly DependencyProperty MoreInfoProperty =
			DependencyProperty.Register(
				"MoreInfo", 
				typeof(string), 
				typeof(ErrorMessageBox), 
				new UIPropertyMetadata(string.Empty));

		/// <summary>
		/// Defaults to Visible, but InternalShowDialog always overwrites it based on whether
		/// MoreInfo is empty.
		/// </summary>
		public static readonly DependencyProperty MoreInfoVisibilityProperty =
			DependencyProperty.Register(
				"MoreInfoVisibility",
				typeof(Visibility),
				typeof(ErrorMessageBox),
				new UIPropertyMetadata(Visibility.Visible));

		/// <summary>
		/// Initializes a new instance of the ErrorMessageBox class.
		/// </summary>
		public ErrorMessageBox()
		{
			InitializeComponent();
		}

		public string Message
		{
			get
			{
				return (string)GetValue(MessageProperty);
			}
			set
			{
				SetValue(MessageProperty, value);
			}
		}

		public string MoreInfo
		{
			get
			{
				return (string)GetValue(MoreInfoProperty);
			}
			set
			{
				SetValue(MoreInfoProperty, value);
			}
		}

		public Visibility MoreInfoVisibility
		{
			get
			{
				return (Visibility)GetValue(MoreInfoVisibilityProperty);
			}
			set
			{
				SetValue(MoreInfoVisibilityProperty, value);
			}
		}

		public static void ShowDialog(Exception exception)
		{
            // A null title makes InternalShowDialog use the main window's title. StackTrace is
            // null for an exception that was never thrown, which collapses the detail area.
            ShowDialog(ExceptionHelper.GetDeepMessage(exception), exception.StackTrace, null);
		}

		public static void ShowDialog(Exception exception, string title)
		{
            ShowDialog(ExceptionHelper.GetDeepMessage(exception), exception.StackTrace, title);
		}

		public static void ShowDialog(string message, string moreInfo)
		{
			ErrorMessageBox errorMessageBox = new ErrorMessageBox();

			errorMessageBox.InternalShowDialog(message, moreInfo, null);
		}

		public static void ShowDialog(string message, string moreInfo, string title)
		{
			ErrorMessageBox errorMessageBox = new ErrorMessageBox();

			errorMessageBox.InternalShowDialog(message, moreInfo, title);
		}

		private void InternalShowDialog(string message, string moreInfo, string title)
		{
			Message = message;
			MoreInfo = moreInfo;
			
            // Only a null title is replaced, so an empty string is kept as given. With no main
            // window the title stays null.
            if(title == null && System.Windows.Application.Current.MainWindow != null)
			{
				title = System.Windows.Application.Current.MainWindow.Title;
			}

	        Title = title;

	        // The comparison keeps the window from becoming its own owner. Owner is set only when
	        // the main window exists and is initialized, loaded and visible; otherwise the dialog
	        // has no owner.
	        if(this != System.Windows.Application.Current.MainWindow)
	        {
	            bool isValid;

	            if (System.Windows.Application.Current.MainWindow != null)
	            {
	                if (System.Windows.Application.Current.MainWindow.IsInitialized == true &&
	                    System.Windows.Application.Current.MainWindow.IsLoaded == true &&
	                    System.Windows.Application.Current.MainWindow.IsVisible == true)
	                {
	                    isValid = true;
	                }
	                else
	                {
	                    isValid = false;
	                }
	            }
	            else
	            {
	                isValid = false;
	            }

	            if(isValid)
	            {
	                Owner = System.Windows.Application.Current.MainWindow;
	            }
	        }

	        // For example, a null or empty MoreInfo gives Collapsed, and any other text gives
	        // Visible.
	        MoreInfoVisibility = string.IsNullOrEmpty(MoreInfo) ? Visibility.Collapsed : Visibility.Visible;

            ExtendedMessageBox.Show(Message, Title);
        }

        /// <summary>
        /// Handles the window's button by closing this window.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
