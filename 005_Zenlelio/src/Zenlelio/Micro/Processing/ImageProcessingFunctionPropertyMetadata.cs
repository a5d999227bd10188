/*
 * Adds a per-channel value dictionary to function property metadata for image processing; the
 * constructors only pass their arguments to the base class.
 */
using System.Windows;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
  public class ImageProcessingFunctionPropertyMetadata : FunctionPropertyMetadata
  {
    #region private members
    MultiChannelValueDictionary multiChannelValues = null;
    #endregion

    #region construction

    public ImageProcessingFunctionPropertyMetadata(string name)
      : base(name)
    {
    }

    public ImageProcessingFunctionPropertyMetadata(string name, IValueMetaData valueMetadata) : base(name, valueMetadata)
    {
    }

    public ImageProcessingFunctionPropertyMetadata(string name, IValueMetaData valueMetadata, object defaultValue, ShowAllMode showAll = ShowAllMode.ShowAlways)
      : base(name, valueMetadata, defaultValue, showAll)
    {
    }

    public ImageProcessingFunctionPropertyMetadata(string name, string locId, IValueMetaData valueMetadata, object defaultValue, ShowAllMode showAll = ShowAllMode.ShowAlways)
      : base(name, locId, valueMetadata, defaultValue, showAll)
    {
    }
    #endregion

    #region public properties

    /// <summary>
    /// Created on first read, so the getter never returns null and later reads share one instance;
    /// there is no setter and no PropertyChanged for it.
    /// </summary>
    public MultiChannelValueDictionary MultiChannelValues
    {
      get
      {
        if (this.multiChannelValues == null)
        {
          this.multiChannelValues = new MultiChannelValueDictionary();
        }

        return multiChannelValues;
      }
    }
    #endregion
  }
}
