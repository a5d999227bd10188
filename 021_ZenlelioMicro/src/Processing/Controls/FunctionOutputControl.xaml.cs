/*
 * Shows the output naming options of a processing function and keeps typed output names usable as
 * file names. Each custom name text box in the gallery sends its text input through a preview
 * handler that puts an underscore in place of any character the platform forbids in file names.
 * The constructors set the DataContext the same way as the input control, so the public one ends
 * with the function view model.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Processing.ViewModels;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.Controls
{
    /// <summary>
    /// Interaction logic for FunctionOutputControl.xaml
    /// </summary>
    [SupportsAdvancedMode(true)]
    public partial class FunctionOutputControl
    {
        public FunctionOutputControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the FunctionOutputControl class.
        /// </summary>
        /// <param name="functionViewModel">Processing function viewmodel.</param>
        public FunctionOutputControl([NotNull] FunctionViewModel functionViewModel)
            : this(functionViewModel.OutputViewModel as FunctionOutputViewModel)
        {
            DataContext = functionViewModel;
        }

        internal FunctionOutputControl(FunctionOutputViewModel viewModel)
            : this()
        {
            DataContext = viewModel;
        }

        /// <summary>
        /// Scans the array from Path.GetInvalidFileNameChars, fetched on every call; on Windows ':'
        /// or '?' gives false, while letters, digits and spaces give true.
        /// </summary>
        static bool IsAllowedCharForOutputDocumentName(char c)
        {
            var invalidFilenameChars = Path.GetInvalidFileNameChars();
            for (int i = 0; i < invalidFilenameChars.Count(); i++)
            {
                if (invalidFilenameChars[i] == c)
                {
                    return false;
                }
            }
            return true;
        }

        private void OnCustomOutputNameTextBoxTextInputPreview(object sender, TextCompositionEventArgs e)
        {
            var input = sender as IInputElement;
            // Only the first composed character is checked. When it is forbidden, the whole input
            // is swallowed and a new composition holding one underscore is sent to the same
            // element; the underscore passes this check on its way back in.
            if (input != null && e.Text.Length > 0 && !IsAllowedCharForOutputDocumentName(e.Text[0]))
            {
                TextCompositionManager.StartComposition(new TextComposition(InputManager.Current, input, "_"));
                e.Handled = true;
            }
        }
    }
}
