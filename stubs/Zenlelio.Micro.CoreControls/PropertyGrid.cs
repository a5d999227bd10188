// Stand-in for PropertyGrid of the absent control library Zenlelio.Micro.CoreControls: lists the properties of the selected object.
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.CoreControls
{
    /// <summary>
    /// An ItemsControl that shows one line "Name: value" for each browsable property of
    /// SelectedObject.
    /// </summary>
    public class PropertyGrid : ItemsControl
    {
        public static readonly DependencyProperty SelectedObjectProperty =
            DependencyProperty.Register("SelectedObject", typeof(object), typeof(PropertyGrid),
                new PropertyMetadata(null, OnSelectedObjectChanged));

        public object SelectedObject
        {
            get { return GetValue(SelectedObjectProperty); }
            set { SetValue(SelectedObjectProperty, value); }
        }

        private static void OnSelectedObjectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            object selected = e.NewValue;
            ((PropertyGrid)d).ItemsSource = selected == null
                ? null
                : TypeDescriptor.GetProperties(selected).Cast<PropertyDescriptor>()
                    .Where(p => p.IsBrowsable)
                    .Select(p => p.DisplayName + ": " + p.GetValue(selected))
                    .ToList();
        }
    }
}
