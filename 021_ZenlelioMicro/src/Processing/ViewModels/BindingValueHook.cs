/*
 * Runs a callback each time the value produced by a binding changes, without needing a visual
 * element to host it. The constructor applies the binding to the Hook dependency property. The
 * property-changed callback then passes every new value to the stored action.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Zenlelio.Micro.Processing.ViewModels
{
    /// <summary>
    /// This class binds a binding to a dependency property.
    /// </summary>
    public class BindingValueHook : DependencyObject
    {
        #region Dependency Properties

        /// <summary>
        /// The callback fires only when the value differs from the current one, which starts at
        /// null; a binding that first resolves to null therefore does not invoke the action.
        /// </summary>
        public static readonly DependencyProperty HookProperty = DependencyProperty.Register(
            "Hook",
            typeof (object),
            typeof (BindingValueHook),
            new UIPropertyMetadata(null, OnHookChanged)
            );

        #endregion

        public BindingValueHook(Binding binding, Action<object> action)
        {
            if (binding == null)
            {
                throw new ArgumentNullException("binding");
            }

            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            this.action = action;

            // Set last, after the action is stored, because a binding that resolves at once can
            // already trigger OnHookChanged.
            BindingOperations.SetBinding(this, HookProperty, binding);
        }

        #region Properties

        public object Hook
        {
            get { return GetValue(HookProperty); }
            // Writing Hook directly runs the action as well.
            set { SetValue(HookProperty, value); }
        }

        #endregion

        #region Instance Fields

        private readonly Action<object> action;

        #endregion

        #region Methods

        private static void OnHookChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var hook = d as BindingValueHook;
            if (hook == null)
            {
                return;
            }

            if (hook.action != null)
            {
                hook.action(e.NewValue);
            }
        }

        #endregion
    }
}
