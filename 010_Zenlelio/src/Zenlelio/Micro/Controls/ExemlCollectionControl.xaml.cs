/*
 * Runs a delayed search over the dye lists. Each key press in the search box restarts a 300 ms
 * timer, so the search runs only when typing pauses. The tick then pushes the search text to its
 * binding source, clears both list selections and scrolls both lists back to the top. The view
 * model is set before InitializeComponent so the XAML bindings resolve against it from the start.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.ViewModels;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// ExemlCollectionControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ExemlCollectionControl : ExtendedUserControl
    {
        private DispatcherTimer searchTrigger = new DispatcherTimer();

        public ExemlCollectionControl()
        {
            this.DataContext = new DyeEditorViewModel();
            InitializeComponent();

            this.searchTrigger.Interval = TimeSpan.FromMilliseconds(300);
            this.searchTrigger.Tick += StartSearch;
        }
        
        internal void DyeEditorWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.recentlyEditedList.SelectedItem = null;
            this.dyeDataBaseList.SelectedItem = null;
            // On load, the previous search text is selected so that typing replaces it.
            this.searchTextBox.SelectAll();
            if (this.searchTextBox.Focusable)
                this.searchTextBox.Focus();
        }
        private void OnSearchTextBoxPreviewKeyDown(object sender, KeyEventArgs e)
        {
            this.searchTrigger.Stop();
            this.searchTrigger.Start();
        }
        private void StartSearch(object sender, EventArgs e)
        {
            // Stopping the timer makes it fire once per pause rather than every 300 ms.
            this.searchTrigger.Stop();
            this.recentlyEditedList.SelectedItem = null;
            this.dyeDataBaseList.SelectedItem = null;

            this.searchTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            var listScroll = ExtendedVisualTreeHelper.FindVisualChild(this.recentlyEditedList, "PART_ScrollViewer") as ScrollViewer;
            if (listScroll != null)
                listScroll.ScrollToHome();

            var banksScroll = ExtendedVisualTreeHelper.FindVisualChild(this.dyeDataBaseList, "PART_ScrollViewer") as ScrollViewer;
            if (banksScroll != null)
                banksScroll.ScrollToHome();
        }
    }
}
