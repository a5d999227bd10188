// Stand-in for Viewport3DDecorator of HelixToolkit.Wpf (package not served): a grid that shows its Content (a Viewport3D, or an element holding one) over the elements of PreViewportChildren.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace HelixToolkit.Wpf
{
    [ContentProperty("Content")]
    public class Viewport3DDecorator : Grid
    {
        private UIElement content;

        public Viewport3DDecorator()
        {
            this.PreViewportChildren = new ObservableCollection<UIElement>();
            this.PreViewportChildren.CollectionChanged += this.OnChildrenChanged;
        }

        public ObservableCollection<UIElement> PreViewportChildren { get; private set; }

        public UIElement Content
        {
            get
            {
                return this.content;
            }

            set
            {
                this.content = value;
                this.OnChildrenChanged(this, null);
            }
        }

        /// <summary>The Viewport3D in Content (directly, inside a HelixViewport3D, or inside another decorator).</summary>
        public Viewport3D Viewport3D
        {
            get
            {
                object current = this.content;
                while (true)
                {
                    if (current is Viewport3D)
                    {
                        return (Viewport3D)current;
                    }

                    if (current is HelixViewport3D)
                    {
                        return ((HelixViewport3D)current).Viewport;
                    }

                    var decorator = current as Viewport3DDecorator;
                    if (decorator == null)
                    {
                        return null;
                    }

                    current = decorator.Content;
                }
            }
        }

        private void OnChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.Children.Clear();
            foreach (var child in this.PreViewportChildren)
            {
                this.Children.Add(child);
            }

            if (this.content != null)
            {
                this.Children.Add(this.content);
            }
        }
    }
}
