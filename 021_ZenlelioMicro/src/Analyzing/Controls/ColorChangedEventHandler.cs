/*
 * Declares the handler signature that takes a sender and ColorChangedEventArgs.
 */
namespace Zenlelio.Micro.Analyzing.Controls
{
  #region Delegates

  public delegate void ColorChangedEventHandler(object sender, ColorChangedEventArgs e);

  #endregion Delegates
}
