/*
 * Event arguments that carry a single untyped, settable object, null when the parameterless
 * constructor is used.
 */
using System;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
  public class ObjectDataEventArgs : EventArgs
  {
    #region Properties

    object data = null;

    #endregion Properties

    public ObjectDataEventArgs()
      : base()
    {
    }

    public ObjectDataEventArgs(object data)          
    {
      this.data = data;
    }

    public object Data
    {
      get
      {
        return this.data;
      }
      set
      {
        this.data = value;
      }
    }
  }
}
