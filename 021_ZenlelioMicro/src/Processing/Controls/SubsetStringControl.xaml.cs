/*
 * Hosts the subset-string panel and exposes AreViewRelatedItemsVisible, which the constructor
 * binds to HaveImage2dView on whatever DataContext is assigned.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Processing.ViewModels;

namespace Zenlelio.Micro.Processing.Controls
{
	public partial class SubsetStringControl
    {
        /// <summary>
        /// Defaults to false, and stays false while the binding cannot resolve HaveImage2dView.
        /// </summary>
        public static readonly DependencyProperty AreViewRelatedItemsVisibleProperty = DependencyProperty.Register(
            "AreViewRelatedItemsVisible", typeof(bool), typeof(SubsetStringControl), new PropertyMetadata(false));

		public SubsetStringControl()
		{
			InitializeComponent();

            SetBinding(AreViewRelatedItemsVisibleProperty, "HaveImage2dView");
		}

		public SubsetStringControl(SubsetStringViewModel viewModel)
			: this()
		{
			DataContext = viewModel;
		}

        public bool AreViewRelatedItemsVisible
        {
            get { return (bool)GetValue(AreViewRelatedItemsVisibleProperty); }
            set { SetValue(AreViewRelatedItemsVisibleProperty, value); }
        }
	}
}
