/*
 * Ties an error flag and a message to one UI element. Setting Error or ErrorMessage calls
 * OnValidationChanged, which switches the element's visual state and, when a command source was
 * given, copies the message and the inverted flag into it. The constructors only store values and
 * never call OnValidationChanged, so neither the element nor the command source shows the initial
 * state until a property is set.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.ViewModels;

namespace Zenlelio.Micro.Validation
{
    /// <summary>
    /// The error sets the visual element to invalid and updates the message box aswell as the notification label.
    /// </summary>
    public class ErrorInformation
    {
        #region Member Variables
        private UIElement control;
        /// <summary>
        /// Null unless the four-argument constructor is used; in that case only the visual state is
        /// updated.
        /// </summary>
        private BindableCommandSource commandSource;
        private bool hasError;
        private string errorMessage;
        #endregion

        #region Accessors
        /// <summary>
        /// Get/Set the member variable 'error'
        /// </summary>
        public bool Error
        {
            get { return this.hasError; }
            set 
            { 
                // OnValidationChanged runs on every set, even when the value is unchanged.
                this.hasError = value;
                OnValidationChanged();
            }
        }

        /// <summary>
        /// Get/set the member variable 'errorMessage'
        /// </summary>
        public string ErrorMessage
        {
            get { return this.errorMessage; }
            set 
            { 
                this.errorMessage = value;
                OnValidationChanged();
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="hasError">Indicates if a error is valid or invalid. (true =  invalid)</param>
        /// <param name="errorMessage">The error message itself. Can be empty or null.</param>
        /// <param name="commandSource">The command source which is needed to update the validation(should be the view) (optional)</param>
        public ErrorInformation(UIElement element, bool hasError, string errorMessage, BindableCommandSource commandSource)
        {
            this.control = element;
            this.hasError = hasError;
            this.errorMessage = errorMessage;
            this.commandSource = commandSource;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="hasError">Indicates if a error is valid or invalid. (true =  invalid)</param>
        /// <param name="errorMessage">The error message itself. Can be empty or null.</param>
        public ErrorInformation(UIElement element, bool hasError, string errorMessage)
        {
            // No command source is stored here, so later changes affect only the element's visual
            // state.
            this.control = element;
            this.hasError = hasError;
            this.errorMessage = errorMessage;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="hasError">Indicates if a error is valid or invalid. (true = invalid)</param>
        public ErrorInformation(UIElement element, bool hasError)
        {
            this.control = element;
            this.hasError = hasError;
            // Starts with an empty message rather than null, and without a command source.
            this.errorMessage = string.Empty;
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Validation changed, so set a new error color and update the validation in the view.
        /// </summary>
        protected void OnValidationChanged()
        {
                // GoToState gets true when there is no error and false when there is one; the
                // third argument is always null.
                if (!Error)
                {
                    VisualStates.GoToState(control, true, null);
                }
                else
                {
                    VisualStates.GoToState(control, false, null);
                }

                if (commandSource != null)
                {
                    // The message is written first, then IsInputValid as the inverse of Error:
                    // Error true gives IsInputValid false.
                    commandSource.ValidationMessage = ErrorMessage;
                    commandSource.IsInputValid = !Error;
                }
        }
        #endregion
    }
}
