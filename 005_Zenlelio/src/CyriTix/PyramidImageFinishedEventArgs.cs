/*
 * Carries the outcome of a pyramid operation to event handlers: the document as an untyped object,
 * whether it was pyramidized and whether a cancel was requested, all fixed at construction and
 * exposed read-only.
 */
using System;

namespace CyriTix
{
  public class PyramidImageFinishedEventArgs : EventArgs
  {
    private readonly object document;
    private readonly bool wasPyramized;
    private readonly bool cancelRequested;

    public PyramidImageFinishedEventArgs(
      object document,
      bool wasPyramidized,
      bool cancelRequested)
    {
      this.document = document;
      this.wasPyramized = wasPyramidized;
      this.cancelRequested = cancelRequested;
    }

    public bool CancelRequested
    {
      get { return this.cancelRequested; }
    }

    public object Document
    {
      get { return this.document; }
    }

    public bool WasPyramized
    {
      get { return this.wasPyramized; }
    }
  }
}
