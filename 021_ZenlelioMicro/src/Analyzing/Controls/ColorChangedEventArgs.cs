/*
 * Carries the colour that a colour picker changed to, as the brush that shows it.
 */
using System;
using System.Windows.Media;

namespace Zenlelio.Micro.Analyzing.Controls
{
  public class ColorChangedEventArgs : EventArgs
  {
    /// <summary>
    /// The colour chosen.
    /// </summary>
    public readonly SolidColorBrush newColor;

    public ColorChangedEventArgs(SolidColorBrush newColor)
    {
      this.newColor = newColor;
    }
  }
}
