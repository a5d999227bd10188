/*
 * A Freezable that holds one bindable object. Placed in XAML resources, it can bind to data from
 * the surrounding element, which other resources cannot do because they take no part in the
 * element tree. Its cloning keeps the runtime type.
 */
using System;
using System.Windows;
using System.Windows.Markup;


namespace Zenlelio.Micro.Analyzing.Controls
{
    /// <summary>
    /// Provides a freezable data resource, such that no context operations are needed
    /// to bind to data sources within a view model class.
    /// </summary>
    public class DataResource : Freezable
    {
        /// <summary>
        /// Registered as an object with a null default, so any value can be bound or set.
        /// </summary>
        public static readonly DependencyProperty BindingTargetProperty =
            DependencyProperty.Register(
                "BindingTarget",
                typeof(object),
                typeof(DataResource),
                new UIPropertyMetadata(null));
        public DataResource()
        {
        }

        // dp
        public object BindingTarget
        {
            get 
            { 
                return this.GetValue(
                    DataResource.BindingTargetProperty); 
            }
            set
            {
                this.SetValue(
                    DataResource.BindingTargetProperty, value);
            }
        }

        protected override Freezable CreateInstanceCore()
        {
            // Creating the copy from the runtime type lets subclasses clone to their own type.
            // This requires a public parameterless constructor.
            return (Freezable)Activator.CreateInstance(GetType());
        }

        /// <summary>
        /// Sealing this keeps subclasses from changing how a copy is filled. Cloning stays the
        /// standard Freezable copy of the dependency properties.
        /// </summary>
        protected sealed override void CloneCore(Freezable sourceFreezable)
        {
            base.CloneCore(sourceFreezable);
        }
    }
}
