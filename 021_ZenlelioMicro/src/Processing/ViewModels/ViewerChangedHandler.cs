/*
 * Declares the handler signature that takes a sender and ViewerChangedArgs.
 */
namespace Zenlelio.Micro.Processing.ViewModels
{
  #region Delegates

  public delegate void ViewerChangedHandler(object sender, ViewerChangedArgs e);

  #endregion Delegates
}
