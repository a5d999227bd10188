/*
 * Watches three document-options values in the application's binding namespace and turns a change
 * in any of them into one routed event. The constructor binds each private dependency property to
 * its own path under ZisBindingBase.ObjectNamespace. When a binding pushes a different value, the
 * shared callback raises DocumentOptionsChanged with that value as the event source. Handlers
 * cannot tell which of the three changed except by inspecting that value.
 */
namespace Zenlelio.Micro.Controls
{
    using System.Windows;
    using System.Windows.Data;

    public class DocumentOptionsBindingHolder : UIElement
    {
        /// <summary>
        /// Direct routing means only handlers attached to this holder are called, and the event
        /// does not bubble.
        /// </summary>
        public static readonly RoutedEvent DocumentOptionsChangedEvent =
            EventManager.RegisterRoutedEvent("DocumentOptionsChanged", RoutingStrategy.Direct,
            typeof(RoutedEventHandler), typeof(DocumentOptionsBindingHolder));

        public event RoutedEventHandler DocumentOptionsChanged { add { AddHandler(DocumentOptionsChangedEvent, value); } remove { RemoveHandler(DocumentOptionsChangedEvent, value); } }

        /// <summary>
        /// Private binding targets, defaulting to null; they exist only so WPF calls
        /// DocumentOptions_Changed when the bound value changes.
        /// </summary>
        private static readonly DependencyProperty DocumentOptions1Property =
            DependencyProperty.Register("DocumentOptions1", typeof(object),
            typeof(DocumentOptionsBindingHolder), new UIPropertyMetadata(null, DocumentOptions_Changed));

        private static readonly DependencyProperty DocumentOptions2Property =
            DependencyProperty.Register("DocumentOptions2", typeof(object),
            typeof(DocumentOptionsBindingHolder), new UIPropertyMetadata(null, DocumentOptions_Changed));

        private static readonly DependencyProperty DocumentOptions3Property =
            DependencyProperty.Register("DocumentOptions3", typeof(object),
            typeof(DocumentOptionsBindingHolder), new UIPropertyMetadata(null, DocumentOptions_Changed));

        private object DocumentOptions1
        {
            get { return GetValue(DocumentOptions1Property); }
            set { SetValue(DocumentOptions1Property, value); }
        }
        private object DocumentOptions2
        {
            get { return GetValue(DocumentOptions2Property); }
            set { SetValue(DocumentOptions2Property, value); }
        }
        private object DocumentOptions3
        {
            get { return GetValue(DocumentOptions3Property); }
            set { SetValue(DocumentOptions3Property, value); }
        }

        /// <summary>
        /// WPF calls this only when the effective value actually changes. Reassigning an equal
        /// value or mutating the same options object in place raises nothing.
        /// </summary>
        private static void DocumentOptions_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DocumentOptionsBindingHolder holder = d as DocumentOptionsBindingHolder;
            // This guards against a DependencyObject of another type, so the cast cannot fail.
            if (holder == null)
                return;
            holder.RaiseEvent(new RoutedEventArgs(DocumentOptionsChangedEvent, e.NewValue));
        }


        public DocumentOptionsBindingHolder()
        {
            Binding oBinding1 = new Binding();

            // The path begins with an indexer step on the source and then walks the property
            // chain. The empty array is the path's parameter list, since the string has no {0}
            // placeholders.
            oBinding1.Path = new PropertyPath("[Application].Data.DocumentManager.DocumentDisplay.DocumentContainerCollection1.DocumentOptions", new object[0]);

            // The explicit Source makes the binding resolve against that object, not a
            // DataContext. The holder therefore works without being placed in a visual tree.
            oBinding1.Source = ZisBindingBase.ObjectNamespace;
            // If the bound value is already non-null, the first resolution changes it from null
            // and raises the event at once.
            BindingOperations.SetBinding(this, DocumentOptions1Property, oBinding1);

            Binding oBinding2 = new Binding();
            oBinding2.Path = new PropertyPath("[Application].Data.DocumentManager.DocumentDisplay.DocumentContainerCollection2.DocumentOptions", new object[0]);
            oBinding2.Source = ZisBindingBase.ObjectNamespace;
            BindingOperations.SetBinding(this, DocumentOptions2Property, oBinding2);

            Binding oBinding3 = new Binding();
            oBinding3.Path = new PropertyPath("[Application].Data.DocumentManager.DocumentDisplay.DocumentContainerCollection3.DocumentOptions", new object[0]);
            oBinding3.Source = ZisBindingBase.ObjectNamespace;
            BindingOperations.SetBinding(this, DocumentOptions3Property, oBinding3);
        }
    }

}
