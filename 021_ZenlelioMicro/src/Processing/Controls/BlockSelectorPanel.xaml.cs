/*
 * A panel whose DataContext is a BlockSelector view model, with one handler that pushes a range
 * control's value back into that view model.
 */
using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Processing.ViewModels;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.Controls
{
    internal partial class BlockSelectorPanel
    {
        public BlockSelectorPanel()
        {
            InitializeComponent();
        }

        public BlockSelectorPanel([CanBeNull] BlockSelector viewModel)
            : this()
        {
            DataContext = viewModel;
        }

        /// <summary>
        /// Forces the binding on Value to write the current value to its source; if Value has no
        /// binding, nothing happens.
        /// </summary>
        private void UpdateValueBindingSource(object sender, EventArgs e)
        {
            // Required as the bindings on ValueProperty does not always update the ViewModel...
            var scrollBar = (RangeBase) sender;
            var binding = System.Windows.Data.BindingOperations.GetBindingExpressionBase(scrollBar, RangeBase.ValueProperty);
            if (binding != null)
            {
                binding.UpdateSource();
            }
        }
    }
}
