/*
 * Imports image files into an ImageDocument and checks them for consistency, raising progress
 * events and accepting a request to stop.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using CyriTix;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.Import
{
  public interface IImageImporter
  {
    event EventHandler<ProgressChangedEventArgs> ProgressChanged;

    /// <summary>
    /// Write-only: callers can request cancellation but cannot read the flag back through this
    /// interface.
    /// </summary>
    bool CancellationPending { set; }

    bool Import(ImageDocument reference);

    bool Import(ImageDocument reference, int progressSteps);

    IList<ConsistencyCheckResult> CheckConsistency(int progressSteps);
  }
}
