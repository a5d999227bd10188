/*
 * Window that holds a ServicePackDescription in a dependency property so its XAML can bind to it.
 * The value is null until a caller sets it.
 */
using System.Windows;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Windows
{
    [WindowAttribute("ServicePackDescription", true)]
    public partial class ServicePackDescriptionWindow : Window
    {
        public static readonly DependencyProperty ServicePackDescriptionProperty = DependencyProperty.Register("ServicePackDescription", typeof(ServicePackDescription), typeof(ServicePackDescriptionWindow), new UIPropertyMetadata(null));

        public ServicePackDescriptionWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Plain CLR wrapper; WPF bindings read the dependency property directly, so no logic
        /// belongs in these accessors.
        /// </summary>
        public ServicePackDescription ServicePackDescription
        {
            get
            {
                return (ServicePackDescription)GetValue(ServicePackDescriptionProperty);
            }

            set
            {
                SetValue(ServicePackDescriptionProperty, value);
            }
        }
    }
}
