/*
 * A property change that is passed on from object to object: it keeps the object where the change
 * started, an optional state of the raiser, and whether the change marks the receiver modified.
 */
using System.ComponentModel;

namespace Zenlelio.Micro
{
    public class RoutedPropertyChangedEventArgs : PropertyChangedEventArgs
    {
        public RoutedPropertyChangedEventArgs(string propertyName, object originalSource)
            : this(propertyName, originalSource, null, true)
        {
        }

        public RoutedPropertyChangedEventArgs(string propertyName, object originalSource, object userState)
            : this(propertyName, originalSource, userState, true)
        {
        }

        public RoutedPropertyChangedEventArgs(string propertyName, object originalSource, object userState, bool setModified)
            : base(propertyName)
        {
            OriginalSource = originalSource;
            UserState = userState;
            SetModified = setModified;
        }

        /// <summary>
        /// The object whose property changed first.
        /// </summary>
        public object OriginalSource { get; private set; }

        public object UserState { get; private set; }

        public bool SetModified { get; private set; }
    }
}
