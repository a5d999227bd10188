/*
 * Holds a sample holder's document template and a read-only flag, and gives subclasses hooks for
 * replacing the template and for teardown. IsReadOnly raises a change notification only when its
 * value actually changes, and Uninitialize simply forwards to OnUninitialize.
 */
using Zenlelio.Micro.Document;

namespace Zenlelio.Micro.ViewModels
{
  public class SampleHolderTemplateViewModel : ViewModelBase
  {
    #region Fields

    private DocumentBase template;

    private bool isReadOnly;

    #endregion Fields

    #region Constructors

    public SampleHolderTemplateViewModel()
    {
    }

    #endregion Constructors

    #region Public Properties

    public DocumentBase Template
    {
      get
      {
        return this.template;
      }

      set
      {
        if (this.template != value)
        {
          var oldTemplate = this.template;
          this.template = value;
          // Runs only when a different instance is assigned, and after the field is updated, so an
          // override that reads Template already sees the new value.
          this.OnTemplateChanged(oldTemplate, this.template);
        }
      }
    }

    public bool IsReadOnly
    {
      get
      {
        return this.isReadOnly;
      }

      set
      {
        if (this.isReadOnly != value)
        {
          this.isReadOnly = value;
          this.OnPropertyChanged("IsReadOnly");
        }
      }
    }

    #endregion Public Properties

    #region Methods

    public void Uninitialize()
    {
      this.OnUninitialize();
    }

    protected virtual void OnTemplateChanged(DocumentBase oldTemplate, DocumentBase newTemplate)
    {
    }

    protected virtual void OnUninitialize()
    {
    }

    #endregion Methods
  }
}
