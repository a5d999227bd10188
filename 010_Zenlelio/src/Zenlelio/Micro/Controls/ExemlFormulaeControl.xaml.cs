/*
 * Formula list control that owns its own formula-to-visual converter. The converter's
 * FormulaCollection follows the control's DataContext.Formulae, so its cache tracks the current
 * formulas.
 */
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using ExemlFormula = Purl.Net.Exeml.Formula;

namespace Zenlelio.Micro.Controls {
    /// <summary>
    /// Interaction logic for ExemlFormulaeControl.xaml
    /// </summary>
    public partial class ExemlFormulaeControl : ExemlControl {
        private readonly ExemlFormulaeToVisualConverter converter = new ExemlFormulaeToVisualConverter();


        public ExemlFormulaeControl() {
            // The converter goes into Resources before InitializeComponent, so the key already
            // exists when the markup is loaded.
            Resources.Add("exemlFormulaeToVisualConverter", converter);
            var binding = new Binding("DataContext.Formulae");
            // The binding's source is the control itself, so the path re-evaluates whenever the
            // DataContext is replaced.
            binding.Source = this;
            BindingOperations.SetBinding(converter, ExemlFormulaeToVisualConverter.FormulaCollectionProperty, binding);
            InitializeComponent();
        }


        protected override FrameworkElement Editor {
            get { return editor; }
        }


        internal override void OnReadOnlyViewClicked(object sender, MouseButtonEventArgs e) {
            // Rendered formulas are DockPanels (see FormulaRendererBase.Render), so a click whose
            // original source is such a panel does not reach the base read-only handling.
            if ( !( e.OriginalSource is System.Windows.Controls.DockPanel ) ) {
                base.OnReadOnlyViewClicked(sender, e);
            }
        }
    }
}
