/*
 * Outcome of validating an experiment or one of its setups: valid, or invalid with the messages
 * that say why. Results of sub setups are merged into the result of their parent. Wizards return
 * one from ValidateCore before they move forward or finish.
 */
using System;

namespace Zenlelio.Micro.Utilities
{
    public class ValidationResult
    {
        public ValidationResult()
            : this(true, string.Empty)
        {
        }

        public ValidationResult(bool isValid, string errorMessage)
        {
            this.IsValid = isValid;
            this.ErrorMessage = errorMessage ?? string.Empty;
        }

        /// <summary>
        /// A result that also names the object found invalid (null when none) and says whether the
        /// message is shown to the user.
        /// </summary>
        public ValidationResult(bool isValid, string errorMessage, object invalidObject, bool showMessage)
            : this(isValid, errorMessage)
        {
            this.InvalidObject = invalidObject;
            this.ShowMessage = showMessage;
        }

        public bool IsValid { get; private set; }

        public object InvalidObject { get; private set; }

        public bool ShowMessage { get; private set; }

        public string ErrorMessage { get; private set; }

        /// <summary>
        /// Takes over the outcome of another result: this one becomes invalid if that one is, and
        /// its message is added on a line of its own.
        /// </summary>
        public void Merge(ValidationResult other)
        {
            if (other == null)
            {
                return;
            }

            this.IsValid &= other.IsValid;
            if (!string.IsNullOrEmpty(other.ErrorMessage))
            {
                this.ErrorMessage = string.IsNullOrEmpty(this.ErrorMessage)
                    ? other.ErrorMessage
                    : this.ErrorMessage.TrimEnd() + Environment.NewLine + other.ErrorMessage;
            }
        }

        public override string ToString()
        {
            return this.IsValid ? "Valid" : this.ErrorMessage;
        }
    }
}
