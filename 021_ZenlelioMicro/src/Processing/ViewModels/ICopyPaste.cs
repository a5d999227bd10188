/*
 * Exposes copy and paste actions together with CanCopy and CanPaste, which report whether each
 * action is currently available.
 */
namespace Zenlelio.Micro.Processing.ViewModels
{
  #region Interfaces

  public interface ICopyPaste
  {
    #region Properties

    bool CanCopy { get; }
    bool CanPaste { get; }

    #endregion Properties

    #region Methods

    void Copy();
    void Paste();

    #endregion Methods
  }

  #endregion Interfaces
}
