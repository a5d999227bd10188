/*
 * Presenter whose Content is rebuilt from the IconSource string on every change through
 * Helpers.UIElementFromSource.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing.Controls
{
  public class IconContentPresenter : UserControl
  {
    /// <summary>
    /// Defaults to an empty string, so the callback runs only once a different value is assigned.
    /// </summary>
    public static readonly DependencyProperty IconSourceProperty = DependencyProperty.Register("IconSource", typeof (string), typeof (IconContentPresenter), new UIPropertyMetadata(string.Empty, new PropertyChangedCallback(IconContentPresenter.IconSourceChanged)));

    public string IconSource
    {
      get => (string) this.GetValue(IconContentPresenter.IconSourceProperty);
      set => this.SetValue(IconContentPresenter.IconSourceProperty, value);
    }

    private static void IconSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      if (!(d is IconContentPresenter iconContentPresenter))
        return;
      iconContentPresenter.Content = Helpers.UIElementFromSource(iconContentPresenter.IconSource);
      // Only UIElement content can be made non-focusable; other results are left as they are.
      if (!(iconContentPresenter.Content is UIElement content))
        return;
      // Keeps the icon out of keyboard focus.
      content.Focusable = false;
    }
  }
}
