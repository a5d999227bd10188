/*
 * Event arguments that carry no data; the event itself is the request.
 */
using System;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
  public class RequestProcessEventArgs : EventArgs
  {
    #region Constructors

    public RequestProcessEventArgs()
      : base()
    {
    }

    #endregion Constructors
  }
}
