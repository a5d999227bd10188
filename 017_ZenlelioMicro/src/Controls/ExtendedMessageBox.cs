/*
 * Wraps the WPF MessageBox.Show overloads one for one: each method hands its arguments unchanged
 * to the matching MessageBox.Show and returns the MessageBoxResult of the button the user chose.
 * The overloads come in two parallel sets of six, an ownerless set and an owner-taking set, with
 * the same argument order. The owner set adds only a null test that picks between the two
 * MessageBox forms, and neither set changes or checks any argument.
 */
using System.Windows;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// The application's message box: shows a message, optionally over an owner window, and returns
    /// the button that the user chose. It takes the arguments of the WPF message box.
    /// </summary>
    public static class ExtendedMessageBox
    {
        /// <summary>
        /// The shortest form shows only the text, with MessageBox's default OK button, and blocks
        /// until the user closes the box.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText)
        {
            return MessageBox.Show(messageBoxText);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption)
        {
            return MessageBox.Show(messageBoxText, caption);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            return MessageBox.Show(messageBoxText, caption, button);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return MessageBox.Show(messageBoxText, caption, button, icon);
        }

        /// <summary>
        /// defaultResult is handed on as given, with no check that it names one of the buttons
        /// chosen by button.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
        {
            return MessageBox.Show(messageBoxText, caption, button, icon, defaultResult);
        }

        /// <summary>
        /// options carries MessageBoxOptions flags, such as right-to-left reading, passed through
        /// unchanged.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult, MessageBoxOptions options)
        {
            return MessageBox.Show(messageBoxText, caption, button, icon, defaultResult, options);
        }

        /// <summary>
        /// The owner overloads show the box over the owner window; a null owner shows it on its own.
        /// </summary>
        public static MessageBoxResult Show(Window owner, string messageBoxText)
        {
            // For a null owner the ternary calls the ownerless MessageBox overload, so the owner
            // form never receives null. Any other window becomes the box's owner.
            return owner == null ? MessageBox.Show(messageBoxText) : MessageBox.Show(owner, messageBoxText);
        }

        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption)
        {
            return owner == null ? MessageBox.Show(messageBoxText, caption) : MessageBox.Show(owner, messageBoxText, caption);
        }

        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton button)
        {
            return owner == null ? MessageBox.Show(messageBoxText, caption, button) : MessageBox.Show(owner, messageBoxText, caption, button);
        }

        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return owner == null ? MessageBox.Show(messageBoxText, caption, button, icon) : MessageBox.Show(owner, messageBoxText, caption, button, icon);
        }

        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
        {
            return owner == null ? MessageBox.Show(messageBoxText, caption, button, icon, defaultResult) : MessageBox.Show(owner, messageBoxText, caption, button, icon, defaultResult);
        }

        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult, MessageBoxOptions options)
        {
            // The fullest owner form repeats the same null test on owner as the five overloads
            // above it.
            return owner == null ? MessageBox.Show(messageBoxText, caption, button, icon, defaultResult, options) : MessageBox.Show(owner, messageBoxText, caption, button, icon, defaultResult, options);
        }
    }
}
