/*
 * Exposes, as the bindable IsContentVisible property, whether the template's content presenter is
 * visible. OnApplyTemplate looks up the PART_ContentPresenter part each time a template is
 * applied. The ContentPresenter setter then moves the IsVisibleChanged subscription from the old
 * part to the new one and copies the new part's current visibility at once.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Processing.ViewModels;

namespace Zenlelio.Micro.Processing.Controls
{
    /// <summary>
    /// Interaction logic for SingleFunctionParameterControl.xaml
    /// </summary>
    public partial class SingleFunctionParameterControl : UserControl
    {
        /// <summary>
        /// Defaults to true until a part is found; every visibility change of the part overwrites
        /// it, including values set from outside.
        /// </summary>
        public static readonly DependencyProperty IsContentVisibleProperty =
            DependencyProperty.Register("IsContentVisible", typeof (bool), typeof (SingleFunctionParameterControl),
                                        new PropertyMetadata(true));

        private ContentPresenter contentPresenter;

        public SingleFunctionParameterControl()
        {
            // Initialize the control
            InitializeComponent();
        }

        public SingleFunctionParameterControl(SingleFunctionParameterViewModel viewModel)
            : this()
        {
            DataContext = viewModel;
        }

        public bool IsContentVisible
        {
            get { return (bool) GetValue(IsContentVisibleProperty); }
            set { SetValue(IsContentVisibleProperty, value); }
        }

        private ContentPresenter ContentPresenter
        {
            get { return contentPresenter; }
            set
            {
                // Unsubscribes the previous part first, so a discarded template no longer updates
                // this control.
                ContentPresenter pres = ContentPresenter;
                if (pres != null)
                {
                    pres.IsVisibleChanged -= OnContentPresenterIsVisibleChanged;
                }

                contentPresenter = value;
                if (value != null)
                {
                    IsContentVisible = value.IsVisible;
                    value.IsVisibleChanged += OnContentPresenterIsVisibleChanged;
                }
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // A missing part, or one that is not a ContentPresenter, sets null; that only drops
            // the old subscription and leaves IsContentVisible at its last value.
            ContentPresenter = Template.FindName("PART_ContentPresenter", this) as ContentPresenter;
        }

        private void OnContentPresenterIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            IsContentVisible = ContentPresenter.IsVisible;
        }
    }
}
