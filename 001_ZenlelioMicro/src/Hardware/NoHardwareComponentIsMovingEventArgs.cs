/*
 * Carries the set of component and parameter pairs that moved before movement stopped.
 */
using System;
using System.Collections.Generic;

namespace Zenlelio.Micro.Hardware
{
  public class NoHardwareComponentIsMovingEventArgs : EventArgs
  {
    public NoHardwareComponentIsMovingEventArgs(HashSet<Tuple<IHardwareComponent, string>> movedComponentsAndParameters)
    {
      if (movedComponentsAndParameters == null) throw new NullReferenceException();

      // The pairs are copied into a new set, so handlers are not affected by later changes to the
      // caller's set.
      MovedComponentsAndParameters = new HashSet<Tuple<IHardwareComponent, string>>();
      foreach (var component in movedComponentsAndParameters)
      {
        MovedComponentsAndParameters.Add(component);
      }
    }

    public HashSet<Tuple<IHardwareComponent, string>> MovedComponentsAndParameters { get; private set; }
  }
}
