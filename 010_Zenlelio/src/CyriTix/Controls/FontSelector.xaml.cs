/*
 * Code-behind for a font picker popup that edits an IFontSelectorData object taken from its
 * DataContext. Click handlers toggle italic and bold. The case handlers keep the uppercase and
 * small-caps flags mutually exclusive. Opening the popup turns each font family list entry into
 * sample text drawn in that family. Every handler does nothing when the DataContext is not an
 * IFontSelectorData.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;

using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Controls;

namespace CyriTix.Controls
{
    public partial class FontSelectorPopup : Popup
    {
        public FontSelectorPopup()
        {
            InitializeComponent();
        }

        private void Italic_Click(object sender, RoutedEventArgs e)
        {
            IFontSelectorData data = this.DataContext as IFontSelectorData;
            if (data == null)
            {
                return;
            }

            // Any style other than Normal, such as Oblique, also goes to Normal, so after a click
            // the style is always either Normal or Italic.
            if (data.FontStyle == FontStyles.Normal)
            {
                data.FontStyle = FontStyles.Italic;
            }
            else
            {
                data.FontStyle = FontStyles.Normal;
            }
        }

        private void Bold_Click(object sender, RoutedEventArgs e)
        {
            IFontSelectorData data = this.DataContext as IFontSelectorData;
            if (data == null)
            {
                return;
            }

            // Likewise any weight other than Normal, for example SemiBold, is reset to Normal
            // rather than made Bold.
            if (data.FontWeight == FontWeights.Normal)
            {
                data.FontWeight = FontWeights.Bold;
            }
            else
            {
                data.FontWeight = FontWeights.Normal;
            }
        }

        private void MixedCase_Checked(object sender, RoutedEventArgs e)
        {
            IFontSelectorData data = this.DataContext as IFontSelectorData;
            if (data == null)
            {
                return;
            }

            // Across the three case handlers at most one of the two flags ends up set; mixed case
            // clears both.
            data.IsFontSmallCaps = false;
            data.IsFontUppercase = false;
        }

        private void Uppercase_Checked(object sender, RoutedEventArgs e)
        {
            IFontSelectorData data = this.DataContext as IFontSelectorData;
            if (data == null)
            {
                return;
            }

            data.IsFontSmallCaps = false;
            data.IsFontUppercase = true;
        }

        private void SmallCaps_Checked(object sender, RoutedEventArgs e)
        {
            IFontSelectorData data = this.DataContext as IFontSelectorData;
            if (data == null)
            {
                return;
            }

            data.IsFontSmallCaps = true;
            data.IsFontUppercase = false;
        }

        private void Popup_Opened(object sender, EventArgs e)
        {
            IFontSelectorData data = this.DataContext as IFontSelectorData;
            if (data == null)
            {
                return;
            }
            // Entries that already hold a TextBlock are skipped, so reopening the popup does not
            // wrap them a second time.
            foreach (var item in data.FontFamilyListItems)
            {
                if (!(item.DisplayValue is TextBlock))
                {
                    TextBlock tb = new TextBlock();
                    if (!string.IsNullOrEmpty(item.DisplayValue.ToString()))
                    {
                        // The entry's display value is replaced by a TextBlock showing the word
                        // Sample in the family it held, so the list previews each font rather than
                        // showing the value's text.
                        tb.FontFamily  = item.DisplayValue as FontFamily;
                        tb.Text = "Sample";
                        item.DisplayValue = tb;
                    }
                }
            }
        }
    }
}
