/*
 * Rebuilds and reads the nesting of an acquisition block's dimension setups, where each letter of
 * a DimensionOrder name stands for one setup type through AcquisitionBlockHelper.DimensionMap.
 * ReorderDimensionTree flattens the current tree into a list, unlinks every setup, and hands the
 * list to EstablishDimensionTree. That method chains the setups named by the order into one path
 * under the block and hangs every other setup directly under the block. GetDimensionOrderFromTree
 * reads that path back into an enum value, and the legacy loader and saver rely on it. A static
 * delegate, shared by all callers, is invoked after each reorder.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Zenlelio.Micro.Acquisition
{
  /// <summary>
  /// Contains helper methods to extract the current dimension order from an experiment
  /// and to simplify reordering of the dimension tree of an experiment based on the dimension order enumeration value.
  /// </summary>
  public static class AcquisitionBlockDimensionTreeHelper
  {
    /// <summary>
    /// Defines the possible tree hierarchies of the dimensions, the 'C' must always be at the end!
    /// </summary>
    public enum DimensionOrder
    {
      /// <summary>
      /// Dimension tree with only spectral dimension
      /// </summary>
      C,
      /// <summary>
      /// Dimension tree with time series at the root and spectrum at the leaf nodes
      /// </summary>
      TC,
      /// <summary>
      /// Dimension tree with Z stack at the root and spectrum at the leaf nodes
      /// </summary>
      ZC,
      /// <summary>
      /// Dimension tree with spectrum at the root and Z stack at the leaf nodes
      /// </summary>
      CZ,
      /// <summary>
      /// Dimension tree with the regions at the root and spectrum at the leaf nodes
      /// </summary>
      RPC,
      /// <summary>
      /// Dimension tree with spectrum at the root and regions at the leaf nodes
      /// </summary>
      CRP,
      /// <summary>
      /// Dimension tree with time series at the root, Z stack at the intermediate layer and spectrum at the leaf nodes
      /// </summary>
      TZC,
      /// <summary>
      /// Dimension tree with time series at the root, spectrum at the the intermediate layer and Z stack at the leaf nodes
      /// </summary>
      TCZ,
      /// <summary>
      /// Dimension tree with time series at the root, field position at the intermediate layer and spectrum at the leaf nodes
      /// </summary>
      TRPC,
      /// <summary>
      /// Dimension tree with field position at the root, time series at the intermediate layer and spectrum at the leaf nodes
      /// </summary>
      RTPC,
      /// <summary>
      /// Dimension tree with the regions at the root, Z stack at the intermediate layer and spectrum at the leaf nodes
      /// </summary>
      RPZC,
      /// <summary>
      /// Dimension tree with the regions at the root, spectrum at the the intermediate layer and Z stack at the leaf nodes
      /// </summary>
      RPCZ,
      /// <summary>
      /// Dimension tree with time series at the root, with the regions at the next level, the Z stack in the intermediate layer and spectrum at the leaf nodes
      /// </summary>
      TRPZC,
      /// <summary>
      /// Dimension tree with time series at the root, with the regions at the next level, spectrum in the intermediate layer and Z stack at the leaf nodes
      /// </summary>
      TRPCZ,
      /// <summary>
      /// Dimension tree with regions at the root, time series at the next level, the Z stack in the intermediate layer and spectrum at the leaf nodes
      /// </summary>
      RTPZC,
      /// <summary>
      /// Dimension tree with regions at the root, time series at the next level, spectrum in the intermediate layer and Z stack at the leaf nodes
      /// </summary>
      RTPCZ
    }

    /// <summary>
    /// Shared by every caller in the process and invoked once after each rebuild; because it is a
    /// plain field, setting it replaces any earlier handler instead of adding to it.
    /// </summary>
    private static Action<AcquisitionBlock> dimensionTreeReorderedDelegate;

    /// <summary>
    /// Gets or sets the delegate which will be called to trigger progress for reordering the dimension tree.
    /// </summary>
    /// <value>The dimension tree reordered delegate.</value>
    public static Action<AcquisitionBlock> DimensionTreeReorderedDelegate
    {
      get { return dimensionTreeReorderedDelegate; }
      set { dimensionTreeReorderedDelegate = value; }
    }

    /// <summary>
    /// Determines whether the given acquisition block provides a dimension tree 
    /// and in case not a default dimension tree will be created.
    /// </summary>
    /// <param name="acquisitionBlock">The acquisition block.</param>
    public static void EnsureDefaultDimensionTree(AcquisitionBlock acquisitionBlock)
    {
      // Defaults to order C, which chains only the setup mapped to C and leaves the other setups
      // under the block, deactivated where their type is registered.
      EnsureDefaultDimensionTree(acquisitionBlock, DimensionOrder.C);
    }

    /// <summary>
    /// Determines whether the given acquisition block provides a dimension tree 
    /// and in case not a default dimension tree will be created.
    /// </summary>
    /// <param name="acquisitionBlock">The acquisition block.</param>
    /// <param name="dimensionOrder">The dimension order used for the default dimension tree.</param>
    public static void EnsureDefaultDimensionTree(AcquisitionBlock acquisitionBlock, DimensionOrder dimensionOrder)
    {
      if (acquisitionBlock == null)
      {
        throw new NotSupportedException("No valid acquisition block object provided!");
      }

      // Default setups are created first so the tree walk in ReorderDimensionTree can collect
      // them. The reorder then runs unconditionally, so an existing tree is also rebuilt into the
      // given order.
      AcquisitionBlockHelper.EnsureDefaultSetups(acquisitionBlock);
      ReorderDimensionTree(acquisitionBlock, dimensionOrder);
    }

    /// <summary>
    /// Reorders the dimension tree of the given experiment into a new dimension order.
    /// </summary>
    /// <param name="acquisitionBlock">The acquisition block.</param>
    /// <param name="dimensionOrder">The new dimension order.</param>
    public static void ReorderDimensionTree(AcquisitionBlock acquisitionBlock, DimensionOrder dimensionOrder)
    {
      if (acquisitionBlock == null)
      {
        throw new NotSupportedException("No valid acquisition block object provided!");
      }

      // collect all available dimension setups
      List<DimensionSetup> availableDimensions = new List<DimensionSetup>();
      // Flattens the whole tree, roots and nested children alike, into one list;
      // EstablishDimensionTree receives this same list and empties it when done.
      AcquisitionBlockHelper.WalkDimensionTree(acquisitionBlock.SubDimensionSetups, availableDimensions);

      // detach all available dimension setups
      foreach (DimensionSetup availableDimension in availableDimensions)
      {
        // Every collected setup is unlinked before the rebuild; a reused setup that kept its old
        // children would otherwise appear a second time in the new tree.
        availableDimension.SubDimensionSetups.Clear();
      }

      if (acquisitionBlock.SubDimensionSetups != null)
      {
        acquisitionBlock.SubDimensionSetups.Clear();
      }

      EstablishDimensionTree(dimensionOrder, availableDimensions, acquisitionBlock);

      // Runs after the block has already raised its own DimensionTreeReordered change notification
      // inside EstablishDimensionTree.
      if (dimensionTreeReorderedDelegate != null)
      {
        dimensionTreeReorderedDelegate(acquisitionBlock);
      }
    }

    /// <summary>
    /// Evaluates the dimension order from the passed acquisition block
    /// </summary>
    /// <param name="acquisitionBlock">The acquisition block.</param>
    /// <returns>The current dimension order which by default - if none is determined - is <see cref="DimensionOrder.C"/>.</returns>
    public static DimensionOrder GetDimensionOrderFromTree(AcquisitionBlock acquisitionBlock)
    {
      if (acquisitionBlock == null)
      {
        throw new NotSupportedException("No valid acquisition block object provided!");
      }

      var result = DimensionOrder.C;
      DimensionSetup firstDimSetup = null;
      // Only the root level is searched: the first activated root whose type is in the dimension
      // map starts the chain. This works because EstablishDimensionTree adds the active chain
      // before the unused roots.
      foreach (DimensionSetup dimSetup in acquisitionBlock.SubDimensionSetups)
      {
        if (AcquisitionBlockHelper.DimensionMap.ContainsValue(dimSetup.GetType()) && dimSetup.IsActivated)
        {
          firstDimSetup = dimSetup;
          break;
        }
      }

      if (firstDimSetup != null)
      {
        // The text begins with the map key of the root's type and is then extended from that
        // root's subtree by the WalkDimensionTree overload.
        var dimOrder = new StringBuilder();
        foreach (var dimEntry in AcquisitionBlockHelper.DimensionMap)
        {
          if (dimEntry.Value == firstDimSetup.GetType())
          {
            dimOrder.Append(dimEntry.Key);
            break;
          }
        }

        AcquisitionBlockHelper.WalkDimensionTree(firstDimSetup, dimOrder);

        // Only text naming a member is parsed: if the built text is TZC the result is
        // DimensionOrder.TZC, while text such as ZTC names no member and keeps the default C.
        if (Enum.IsDefined(typeof(DimensionOrder), dimOrder.ToString()))
        {
          result = (DimensionOrder)Enum.Parse(typeof(DimensionOrder), dimOrder.ToString());
        }
      }

      return result;
    }

    /// <summary>
    /// Reconnects all available dimension setups according to the passed new dimension order.
    /// </summary>
    /// <param name="dimensionOrder">The new dimension order.</param>
    /// <param name="availableDimensions">All available dimension setups.</param>
    /// <param name="acquisitionBlock">The acquisition block to which the new dimension order should be applied.</param>
    private static void EstablishDimensionTree(DimensionOrder dimensionOrder, List<DimensionSetup> availableDimensions, AcquisitionBlock acquisitionBlock)
    {
      if (acquisitionBlock == null)
      {
        throw new NotSupportedException("No valid acquisition block object provided!");
      }

      // Holds the setups to chain, in the order of the letters, with at most one setup per type.
      BindableObjectCollection<DimensionSetup> activeDims = new BindableObjectCollection<DimensionSetup>();

      // add all the necessary dimensions
      string currentDimOrder = dimensionOrder.ToString();
      // Each letter of the enum name selects one setup type, first letter outermost; for example,
      // TRPC yields the types mapped to T, R, P and C in that order.
      for (int charIndex = 0; charIndex < currentDimOrder.Length; charIndex++)
      {
        // get new setup
        Type setupType = null;
        if (AcquisitionBlockHelper.DimensionMap.ContainsKey(currentDimOrder[charIndex]))
        {
          setupType = AcquisitionBlockHelper.DimensionMap[currentDimOrder[charIndex]];
        }

        DimensionSetup newDimSetup = null;
        if (availableDimensions != null)
        {
          foreach (DimensionSetup availableDimSetup in availableDimensions)
          {
            // An existing setup is preferred so that its settings survive the reorder; the
            // activeDims check keeps the same instance from being chosen twice.
            if (availableDimSetup.GetType() == setupType && !activeDims.Contains(availableDimSetup))
            {
              newDimSetup = availableDimSetup;
              break;
            }
          }
        }

        if (newDimSetup == null)
        {
          // No existing setup of the mapped type is left, so a fresh one is created.
          newDimSetup = AcquisitionBlockHelper.GetSetupFromType(setupType);
        }

        // A second setup of a type already in the chain is not added, so each type appears at most
        // once in the path.
        if (!AcquisitionBlockHelper.ContainsSetup(activeDims, newDimSetup.GetType()))
        {
          newDimSetup.IsActivated = true;
          activeDims.Add(newDimSetup);
        }
      }

      BindableObjectCollection<DimensionSetup> deactivatedDims = new BindableObjectCollection<DimensionSetup>();
      if (availableDimensions != null)
      {
        // deactivate all unnecessary dimensions
        foreach (DimensionSetup availableDimSetup in availableDimensions)
        {
          // Unchained setups are kept once per type. A further setup of an already kept type is
          // neither re-attached nor deactivated, and it drops out of the tree.
          if (!activeDims.Contains(availableDimSetup) && !AcquisitionBlockHelper.ContainsSetup(deactivatedDims, availableDimSetup.GetType()))
          {
            // ApoTome phase should always be active, because we do not have a Z-Slider (yet).
            if (AcquisitionBlockHelper.RegisteredDimensionSetups.Contains(availableDimSetup.GetType()) && !(availableDimSetup is ApoTomePhaseSetup))
            {
              availableDimSetup.IsActivated = false;
            }

            deactivatedDims.Add(availableDimSetup);
          }
        }
      }

      // Integrate all setups that are enforced and still unavailable
      foreach (Type enforcedDimension in AcquisitionBlockHelper.EnforcedDimensions)
      {
        // An enforced type counts as present if any active or kept unused setup has it; otherwise
        // a new setup of that type is created and handled like the other unused ones.
        bool isAvailable = false;
        foreach (DimensionSetup setup in activeDims)
        {
          if (setup.GetType() == enforcedDimension)
          {
            isAvailable = true;
            break;
          }
        }

        if (!isAvailable)
        {
          foreach (DimensionSetup setup in deactivatedDims)
          {
            if (setup.GetType() == enforcedDimension)
            {
              isAvailable = true;
              break;
            }
          }
        }

        // Create and add the enforced setup, since it isn't available
        if (!isAvailable)
        {
          DimensionSetup setup = AcquisitionBlockHelper.GetSetupFromType(enforcedDimension);
          if (!AcquisitionBlockHelper.ContainsSetup(deactivatedDims, setup.GetType()))
          {
            // ApoTome phase should always be active, because we do not have a Z-Slider (yet).
            if (AcquisitionBlockHelper.RegisteredDimensionSetups.Contains(setup.GetType()) && !(setup is ApoTomePhaseSetup))
            {
              setup.IsActivated = false;
            }

            deactivatedDims.Add(setup);
          }
        }
      }

      // connect the dimension setups according to the new dimension order
      for (int i = 0; i < activeDims.Count; i++)
      {
        // Index 0 becomes a root of the block and every later setup becomes the only child of the
        // one before it; for example, T, Z, C gives the single path block, T, Z, C.
        if (i == 0)
        {
          acquisitionBlock.SubDimensionSetups.Add(activeDims[i]);
        }
        else
        {
          activeDims[i - 1].SubDimensionSetups.Add(activeDims[i]);
        }
      }

      // Unused setups hang directly under the block after the chain root; for example, order TZC
      // plus an unused setup X gives the roots T and then X.
      foreach (DimensionSetup deactivatedDim in deactivatedDims)
      {
        acquisitionBlock.SubDimensionSetups.Add(deactivatedDim);
      }

      // cleanup
      if (availableDimensions != null)
      {
        // This also empties the list that ReorderDimensionTree built and passed in.
        availableDimensions.Clear();
      }

      activeDims.Clear();
      deactivatedDims.Clear();

      // Notifies bindings on the block under the name DimensionTreeReordered, before
      // ReorderDimensionTree calls the static delegate.
      acquisitionBlock.RaisePropertyChanged("DimensionTreeReordered");
    }
  }
}
