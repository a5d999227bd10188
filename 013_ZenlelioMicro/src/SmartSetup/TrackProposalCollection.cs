/*
 * Holds the track proposals that pass rule filtering. It keeps one list of all of them and one
 * list per illumination kind, and Add keeps these lists in step. CreateProposals turns the channel
 * proposals indexed per light path into single-channel tracks for every kind. For fluorescence
 * only, it also builds two-channel tracks for each pair of distinct light paths. Each candidate is
 * run through the rulebook's non-context rules and is sealed before it is added.
 * ApplyContextSensitiveRules later reruns the context-sensitive rules on the stored proposals, and
 * CalculateRatings scores each list against the matching contrast objects, writing a fraction into
 * the caller's progress variable.
 */
using System.Collections.Generic;

using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.SmartSetup
{
   public class TrackProposalCollection
   {
      private static readonly Zenlelio.Micro.Diagnostics.ILog2 log
         = Zenlelio.Micro.Diagnostics.Log4NetWrapper.GetLogger
           (typeof(TrackProposalCollection));

      #region Fields

      /// <summary>
      /// Every accepted proposal, in insertion order. A proposal also sits in exactly one per-kind
      /// list below, unless Add hit its default branch, in which case it is only here.
      /// </summary>
      private List<TrackProposal> items = new List<TrackProposal>();

      private List<TrackProposal> transmittedLightItems
         = new List<TrackProposal>();

      private List<TrackProposal> reflectedLightItems
         = new List<TrackProposal>();

      private List<TrackProposal> fluorescenceItems
         = new List<TrackProposal>();

      #endregion

      #region Properties

      /// <summary>
      /// Returns the live list, so changes made through it are not mirrored in the per-kind lists.
      /// </summary>
      public List<TrackProposal> Items
      {
         get { return items; }
      }

      public List<TrackProposal> TransmittedLightItems
      {
         get { return transmittedLightItems; }
      }

      public List<TrackProposal> ReflectedLightItems
      {
         get { return reflectedLightItems; }
      }

      public List<TrackProposal> FluorescenceItems
      {
         get { return fluorescenceItems; }
      }

      #endregion

      /// <summary>
      /// All four lists are cleared together so Items and the per-kind lists stay consistent.
      /// </summary>
      public void Clear()
      {
         items.Clear();

         transmittedLightItems.Clear();
         reflectedLightItems.Clear();
         fluorescenceItems.Clear();
      }

      /// <summary>
      /// The proposal goes into Items first and is then routed by IlluminationType. An unknown type
      /// is logged as an error and the proposal stays only in Items, so CalculateRatings never
      /// rates it.
      /// </summary>
      public void Add(TrackProposal item)
      {
         Items.Add(item);

         switch (item.IlluminationType)
         {
            case IlluminationType.Transmitted:
               transmittedLightItems.Add(item);
               break;

            case IlluminationType.Reflected:
               reflectedLightItems.Add(item);
               break;

            case IlluminationType.Fluorescence:
               fluorescenceItems.Add(item);
               break;

            default:
               log.ErrorFormat("Invalid illumination type [{0}] for track"
                  + " proposal [{1}].", item.IlluminationType, item);
               break;
         }
      }

      /// <summary>
      /// Call this after CreateProposals has filled the lists. Context is cleared before it is
      /// gathered, so values from an earlier pass do not carry over. Passing true to ApplyRules
      /// means only actions flagged as context sensitive act (see RuleAction.Execute). This method
      /// removes nothing, so proposals rejected here stay in the lists.
      /// </summary>
      public void ApplyContextSensitiveRules(Rulebook rulebook)
      {
         foreach (TrackProposal item in items)
         {
            item.ClearContext();
            item.GatherContext();
            rulebook.ApplyRules(item, true);
         }
      }

      /// <summary>
      /// Builds proposals kind by kind and sets progress to 1/3, 2/3 and 1 after transmitted light,
      /// reflected light and fluorescence. Existing items are not cleared first, so repeated calls
      /// append to the lists.
      /// </summary>
      public void CreateProposals
      (
         Rulebook rulebook,
         ChannelProposalCollection channelProposals,
         ref double progress
      )
      {
         // The keys of each sink index are copied into arrays so the fluorescence pairing below
         // can address light paths by position.
         int transmittedLightCount
            = channelProposals.TransmittedLightSinkIndex.Keys.Count;

         LightPathDevice[] transmittedLightArray
            = new LightPathDevice[transmittedLightCount];

         int index = 0;
         foreach (LightPathDevice lightPath in
                  channelProposals.TransmittedLightSinkIndex.Keys)
         {
            transmittedLightArray[index++] = lightPath;
         }

         int reflectedLightCount
            = channelProposals.ReflectedLightSinkIndex.Keys.Count;

         LightPathDevice[] reflectedLightArray
            = new LightPathDevice[reflectedLightCount];

         index = 0;
         foreach (LightPathDevice lightPath in
                  channelProposals.ReflectedLightSinkIndex.Keys)
         {
            reflectedLightArray[index++] = lightPath;
         }

         int fluorescenceCount
            = channelProposals.FluorescenceSinkIndex.Keys.Count;

         LightPathDevice[] fluorescenceArray
            = new LightPathDevice[fluorescenceCount];

         index = 0;
         foreach (LightPathDevice lightPath in
                  channelProposals.FluorescenceSinkIndex.Keys)
         {
            fluorescenceArray[index++] = lightPath;
         }

         #region Process transmitted light tracks

         // Each transmitted light path's channel proposals become one-channel tracks.
         for (int i = 0; i < transmittedLightCount; i++)
         {
            LightPathDevice lightPath = transmittedLightArray[i];
            List<ChannelProposal> channelProposals1
               = channelProposals.TransmittedLightSinkIndex[lightPath];
            log.DebugFormat("*** Creating track proposals with 1 light"
               + " sink for illumination type [{0}]",
               IlluminationType.Transmitted);
            CreateProposals
               (rulebook, channelProposals1, IlluminationType.Transmitted);
         }

         progress = 1.0 / 3.0;

         #endregion

         #region Process reflected light tracks

         // Each reflected light path's channel proposals become one-channel tracks.
         for (int i = 0; i < reflectedLightCount; i++)
         {
            LightPathDevice lightPath = reflectedLightArray[i];
            List<ChannelProposal> channelProposals1
               = channelProposals.ReflectedLightSinkIndex[lightPath];
            log.DebugFormat("*** Creating track proposals with 1 light"
               + " sink for illumination type [{0}]",
               IlluminationType.Reflected);
            CreateProposals(rulebook, channelProposals1,
               IlluminationType.Reflected);
         }

         progress = 2.0 / 3.0;

         #endregion

         #region Process fluorescence tracks

         // Single-sink fluorescence tracks are created for every light path before the pairs
         // below.
         for (int i = 0; i < fluorescenceCount; i++)
         {
            LightPathDevice lightPath1 = fluorescenceArray[i];
            List<ChannelProposal> channelProposals1
               = channelProposals.FluorescenceSinkIndex[lightPath1];
            log.DebugFormat("*** Creating track proposals with 1 light"
               + " sink for illumination type [{0}]",
               IlluminationType.Fluorescence);
            CreateProposals(rulebook, channelProposals1,
               IlluminationType.Fluorescence);
         }

         // Pairs each fluorescence light path with every later one, so each unordered pair is
         // visited once and a path is never paired with itself. With 3 paths this gives (0,1),
         // (0,2) and (1,2). The loop does not run when there are fewer than two paths.
         for (int i = 0; i < fluorescenceCount - 1; i++)
         {
            LightPathDevice lightPath1 = fluorescenceArray[i];
            List<ChannelProposal> channelProposals1
               = channelProposals.FluorescenceSinkIndex[lightPath1];
            for (int j = i + 1; j < fluorescenceCount; j++)
            {
               LightPathDevice lightPath2 = fluorescenceArray[j];
               List<ChannelProposal> channelProposals2
                  = channelProposals.FluorescenceSinkIndex[lightPath2];
               log.DebugFormat("*** Creating track proposals with 2 light"
                  + " sinks for illumination type [{0}]",
                  IlluminationType.Fluorescence);
               CreateProposals(rulebook, channelProposals1, channelProposals2,
                  IlluminationType.Fluorescence);
            }
         }

         progress = 1;

         #endregion
      }

      /// <summary>
      /// Rates each proposal against the contrast objects of its own kind and skips kinds that the
      /// contrast objects mark as unused. denom sums, over the kinds that are used, the proposal
      /// count. For example, 5 transmitted proposals plus 4 fluorescence proposals give 5 + 4 = 9.
      /// </summary>
      public void CalculateRatings
      (
         ContrastObjectCollection contrastObjects,
         ref double progress
      )
      {
         double num = 0;

         double denom
            = (contrastObjects.TransmittedLightUsed
               ? transmittedLightItems.Count : 0)
            + (contrastObjects.ReflectedLightUsed
               ? reflectedLightItems.Count : 0)
            + (contrastObjects.FluorescenceUsed
               ? fluorescenceItems.Count : 0);

         if (contrastObjects.TransmittedLightUsed)
         {
            foreach (TrackProposal item in transmittedLightItems)
            {
               item.CalculateRating(contrastObjects.TransmittedLightItems);
               // Each rated proposal adds one to num, so progress grows by 1/denom per proposal;
               // in the example above the first step gives 1/9. DispatcherHelper.DoEvents is then
               // called between ratings.
               progress = ++num / denom;
               DispatcherHelper.DoEvents();
            }
         }

         if (contrastObjects.ReflectedLightUsed)
         {
            foreach (TrackProposal item in reflectedLightItems)
            {
               item.CalculateRating(contrastObjects.ReflectedLightItems);
               progress = ++num / denom;
               DispatcherHelper.DoEvents();
            }
         }

         if (contrastObjects.FluorescenceUsed)
         {
            foreach (TrackProposal item in fluorescenceItems)
            {
               item.CalculateRating(contrastObjects.FluorescenceItems);
               progress = ++num / denom;
               DispatcherHelper.DoEvents();
            }
         }
      }

      #region Private methods

      /// <summary>
      /// Makes one single-channel track per channel proposal and applies only the non-context rules
      /// (false). The track is kept only if no rule rejected it, and it is sealed before Add, so
      /// every stored proposal is sealed.
      /// </summary>
      private void CreateProposals
      (
         Rulebook rulebook,
         List<ChannelProposal> channelProposals1,
         IlluminationType illuminationType
      )
      {
         foreach (ChannelProposal cp1 in channelProposals1)
         {
            List<ChannelProposal> list = new List<ChannelProposal>{cp1};

            TrackProposal item = new TrackProposal(list, illuminationType);
            rulebook.ApplyRules(item, false);
            if (!item.IsRejected)
            {
               item.Seal();
               Add(item);
            }
         }
      }

      /// <summary>
      /// Makes a two-channel track for every combination of one entry from each list, so lists of 3
      /// and 4 entries give 12 candidates. A candidate whose illumination or acquisition paths fail
      /// PathProposal.IsCompatible is rejected before the rulebook runs, so the rules are not
      /// evaluated for it.
      /// </summary>
      private void CreateProposals
      (
         Rulebook rulebook,
         List<ChannelProposal> channelProposals1,
         List<ChannelProposal> channelProposals2,
         IlluminationType illuminationType
      )
      {
         foreach (ChannelProposal cp1 in channelProposals1)
         {
            foreach (ChannelProposal cp2 in channelProposals2)
            {
               List<ChannelProposal> list
                  = new List<ChannelProposal>{cp1, cp2};

               TrackProposal item = new TrackProposal(list, illuminationType);

               if (!PathProposal.IsCompatible(cp1.IlluminationPath,
                  cp2.IlluminationPath))
               {
                  item.Reject();
               }
               if (!PathProposal.IsCompatible(cp1.AcquisitionPath,
                  cp2.AcquisitionPath))
               {
                  item.Reject();
               }

               if (!item.IsRejected)
               {
                  rulebook.ApplyRules(item, false);
                  if (!item.IsRejected)
                  {
                     item.Seal();
                     Add(item);
                  }
               }
            }
         }
      }

      #endregion
   }
}
