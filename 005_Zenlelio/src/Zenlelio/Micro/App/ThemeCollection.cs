/*
 * Keeps themes keyed by their ToString value and applies whichever theme becomes current in the
 * collection's default WPF view. The constructor subscribes to that view's CurrentChanged, and the
 * handler reads the new current item. When that item is a ZisTheme, the handler calls
 * SetApplicationResources with null, so the theme installs its own ResourceDictionary.
 */
using System;
using System.Windows;
using System.Windows.Data;

using Zenlelio.Micro.Core;
using System.Windows.Markup;

namespace Zenlelio.Micro.App
{
    public class ThemeCollection : ObservableKeyedCollection<string, ZisTheme>
    {
        protected override String GetKeyForItem(ZisTheme item)
        {
            return item.ToString();
        }

        public ThemeCollection()
        {
            CollectionView cv = CollectionViewSource.GetDefaultView(this) as CollectionView;
            if (cv != null)
            {
                cv.CurrentChanged += new EventHandler(collectionView_CurrentChanged);
            }
        }

        private void collectionView_CurrentChanged(object sender, EventArgs e)
        {
            CollectionView cv = CollectionViewSource.GetDefaultView(this) as CollectionView;
            if (cv == null)
            {
                return;
            }

            ZisTheme theme = cv.CurrentItem as ZisTheme;
            if (theme == null)
            {
                return;
            }

            theme.SetApplicationResources(null);
        }
    }


}
