/*
 * Keeps the chosen nesting order of time series, z-stack and regions in step with which of those
 * setups are activated in the current acquisition block. When the block is swapped, loaded or
 * reordered, or one of those setups (or the ApoTome phase setup) toggles activation,
 * SetDimensionOrder rebuilds the list of possible orders and picks a fitting or default selection.
 * When the user sets SelectedDimensionOrder, or a setup toggles outside an XML load,
 * ReorderDimensionTree pushes the selection into the block's tree through the helper. The
 * isSetDimensionOrderLocked flag stops notifications raised during that reorder from recomputing
 * the selection. The setup properties look setups up in the current block and return null when
 * there is no block.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
	/// <summary>
	/// ViewModel for the AcquisitionBlock.
	/// </summary>
	public class AcquisitionBlockViewModel : ExperimentBlockViewModel
	{
		/// <summary>Gets the Acquisition block.</summary>
		public new AcquisitionBlock ExperimentBlock
		{
			// The cast throws InvalidCastException if the base block is set to anything other than
			// an AcquisitionBlock.
			get { return (AcquisitionBlock)base.ExperimentBlock; }
			set { base.ExperimentBlock = value; }
		}

		/// <summary>
		/// Null until SetDimensionOrder first runs; each run assigns a freshly built list rather
		/// than changing the old one in place.
		/// </summary>
		private List<AcquisitionBlockDimensionTreeHelper.DimensionOrder> possibleDimensionOrders;
		/// <summary>Gets the possible dimension orders.</summary>
		public List<AcquisitionBlockDimensionTreeHelper.DimensionOrder> PossibleDimensionOrders 
		{
			get { return possibleDimensionOrders; }
		}

		private AcquisitionBlockDimensionTreeHelper.DimensionOrder selectedDimensionOrder;
		/// <summary>Gets or sets the selected dimension order.</summary>
		public AcquisitionBlockDimensionTreeHelper.DimensionOrder SelectedDimensionOrder 
		{
			get { return selectedDimensionOrder; }
			set
			{
				// Assigning the order that is already selected neither reorders the tree nor
				// raises a notification.
				if (selectedDimensionOrder != value)
				{
					selectedDimensionOrder = value;
					// The tree is reordered before the notification, and the reorder holds the
					// lock, so block notifications raised by it cannot overwrite the value just
					// stored.
					ReorderDimensionTree();
					OnPropertyChanged("SelectedDimensionOrder");
				}
			}
		}

		/// <summary>
		/// Gets the acquisition mode setup.
		/// </summary>
		public AcquisitionModeSetup AcquisitionModeSetup
		{
			get
			{ 
				if (ExperimentBlock == null) { return null; }
				// The "as" cast yields null when the block returns no setup of the requested type,
				// just as a missing block does.
				return ExperimentBlock.GetHelperSetup(typeof(AcquisitionModeSetup)) as AcquisitionModeSetup;
			}
		}
		
		/// <summary>
		/// Gets the bleaching setup.
		/// </summary>
		public BleachingSetup BleachingSetup
		{
			get
			{
				if (ExperimentBlock == null) { return null; }
				return ExperimentBlock.GetHelperSetup(typeof(BleachingSetup)) as BleachingSetup;
			}
		}

		/// <summary>Gets the focus setup.</summary>
		public FocusSetup FocusSetup
		{
			get 
			{ 
				if (ExperimentBlock == null) { return null; }
				return ExperimentBlock.GetHelperSetup(typeof(FocusSetup)) as FocusSetup;
			}
		}
		
		/// <summary>Gets the multitrack setup.</summary>
		public MultiTrackSetup MultiTrackSetup
		{
			get 
			{ 
				if (ExperimentBlock == null) { return null; }
				return ExperimentBlock.GetDimensionSetup(typeof(MultiTrackSetup)) as MultiTrackSetup;
			}
		}

		/// <summary>Gets the focus map setup.</summary>
		public FocusMapSetup FocusMapSetup
		{
			get 
			{ 
				if (ExperimentBlock == null) { return null; }
				return ExperimentBlock.GetDimensionSetup(typeof(FocusMapSetup)) as FocusMapSetup;
			}
		}

		/// <summary>Gets the line scan setup.</summary>
		public LineScanSetup LineScanSetup
		{
			get 
			{ 
				if (ExperimentBlock == null) { return null; }
				return ExperimentBlock.GetDimensionSetup(typeof(LineScanSetup)) as LineScanSetup;
			}
		}

		/// <summary>Gets the ratio setup.</summary>
		public RatioSetup RatioSetup
		{
			get 
			{ 
				if (ExperimentBlock == null) { return null; }
				return ExperimentBlock.GetHelperSetup(typeof(RatioSetup)) as RatioSetup;
			}
		}
		
		/// <summary>Gets the regions setup.</summary>
		public RegionsSetup RegionsSetup
		{
			get 
			{ 
				if (ExperimentBlock == null) { return null; }
				return ExperimentBlock.GetDimensionSetup(typeof(RegionsSetup)) as RegionsSetup;
			}
		}
		
		/// <summary>Gets the panorama setup.</summary>
		public PanoramaSetup PanoramaSetup
		{
			get 
			{ 
				if (ExperimentBlock == null) { return null; }
				return ExperimentBlock.GetDimensionSetup(typeof(PanoramaSetup)) as PanoramaSetup;
			}
		}
		
		/// <summary>Gets the tiles setup.</summary>
		public TilesSetup TilesSetup
		{
			get 
			{ 
				if (ExperimentBlock == null) { return null; }
				return ExperimentBlock.GetDimensionSetup(typeof(TilesSetup)) as TilesSetup;
			}
		}
		
		/// <summary>Gets the time series setup.</summary>
		public TimeSeriesSetup TimeSeriesSetup
		{
			get 
			{ 
				if (ExperimentBlock == null) { return null; }
				return ExperimentBlock.GetDimensionSetup(typeof(TimeSeriesSetup)) as TimeSeriesSetup;
			}
		}
		
		/// <summary>Gets the temporal series setup.</summary>
		public TempSeriesSetup TempSeriesSetup
		{
			get 
			{ 
				if (ExperimentBlock == null) { return null; }
				return ExperimentBlock.GetHelperSetup(typeof(TempSeriesSetup)) as TempSeriesSetup;
			}
		}

		/// <summary>Gets the Z stack setup.</summary>
		public ZStackSetup ZStackSetup
		{
			get 
			{ 
				if (ExperimentBlock == null) { return null; }
				return ExperimentBlock.GetDimensionSetup(typeof(ZStackSetup)) as ZStackSetup;
			}
		}

		/// <summary>Gets the Physiology ROI setup.</summary>
		public PhysiologyROISetup PhysiologyROISetup
		{
			get 
			{ 
				if (ExperimentBlock == null) { return null; }
				return ExperimentBlock.GetHelperSetup(typeof(PhysiologyROISetup)) as PhysiologyROISetup;
			}
		}

		#region methods

		/// <summary>
		/// Called before the ExperimentBlock instance changes.
		/// </summary>
		public override void OnExperimentBlockChanging()
		{
			// The outgoing block is disposed here, so a block must not be used elsewhere once this
			// view model has been given a new one.
			if (base.ExperimentBlock != null)
			{
				ExperimentBlock.Dispose();
			}
			base.OnExperimentBlockChanging();
		}

		/// <summary>
		/// Called after the ExperimentBlock instance has changed.
		/// </summary>
		public override void OnExperimentBlockChanged()
		{
			if (ExperimentBlock != null)
			{
				// The order already present in the new block's tree is passed as the previous
				// order, so a loaded experiment keeps its own nesting if it is still possible; the
				// tree itself is not reordered here.
				SetDimensionOrder(AcquisitionBlockDimensionTreeHelper.GetDimensionOrderFromTree(ExperimentBlock));
			}
			base.OnExperimentBlockChanged();
		}

		/// <summary>
		/// Executes the action when <see cref="ExperimentBlock"/> notifies about property changes. 
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
		public override void ExperimentBlock_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only activation changes matter, because only they change which dimension orders are
			// possible.
			if (e.PropertyName == "IsActivated")
			{
				RoutedPropertyChangedEventArgs routedEventArgs = e as RoutedPropertyChangedEventArgs;

				if (routedEventArgs != null)
				{
					// For a routed notification the setup that changed is the original source, not
					// the sender.
					if (routedEventArgs.OriginalSource is ZStackSetup
						|| routedEventArgs.OriginalSource is TimeSeriesSetup
						|| routedEventArgs.OriginalSource is RegionsSetup
						|| routedEventArgs.OriginalSource is ApoTomePhaseSetup)
					{
						// When loading from XML, the tree already holds the saved order, so the
						// selection is read from the tree instead of imposing the current one on
						// it.
						if (routedEventArgs.UserState != null && routedEventArgs.UserState.ToString() == "LoadFromXML")
						{
							SetDimensionOrder(AcquisitionBlockDimensionTreeHelper.GetDimensionOrderFromTree(ExperimentBlock));
						}
						else
						{
							// The current selection is checked against the new set of active
							// setups and then the tree is rebuilt to match. Example: z-stack alone
							// with ZYXT selected, then time series is activated; the possible list
							// becomes TXYZ and TZYX, ZYXT maps to its partner TXYZ, and the tree
							// is reordered to TXYZ.
							SetDimensionOrder(selectedDimensionOrder);
							ReorderDimensionTree();
						}
					}
				}
				else
				{
					// Without routing information the sender itself is tested as the changed
					// setup.
					if (sender is ZStackSetup
						|| sender is TimeSeriesSetup
						|| sender is RegionsSetup
						|| sender is ApoTomePhaseSetup)
					{
						SetDimensionOrder(selectedDimensionOrder);
						ReorderDimensionTree();
					}
				}
			}
			else if (e.PropertyName == "DimensionTreeReordered" || e.PropertyName == "AcquisitionBlockLoaded")
			{
				// The tree was changed elsewhere or the block was loaded, so the selection is only
				// read back from the tree, without a reorder.
				SetDimensionOrder(AcquisitionBlockDimensionTreeHelper.GetDimensionOrderFromTree(ExperimentBlock));
			}

			// The base handler runs for every property, after the selection has been brought up to
			// date.
			base.ExperimentBlock_PropertyChanged(sender, e);
		}

		/// <summary>
		/// Reorders the dimension tree according to the currently selected dimension order.
		/// </summary>
		private void ReorderDimensionTree()
		{
			if (ExperimentBlock != null)
			{
				// Set while the helper rewrites the tree, so that a nested call to
				// SetDimensionOrder caused by block notifications returns early instead of reading
				// a half-reordered tree.
				isSetDimensionOrderLocked = true;
				AcquisitionBlockDimensionTreeHelper.ReorderDimensionTree(ExperimentBlock, selectedDimensionOrder);
				isSetDimensionOrderLocked = false;
			}
		}

		/// <summary>
		/// True only for the duration of ReorderDimensionTree.
		/// </summary>
		private bool isSetDimensionOrderLocked = false;
		/// <summary>
		/// Sets the selected dimension order according to the update of the acquisition block.
		/// </summary>
		private void SetDimensionOrder(AcquisitionBlockDimensionTreeHelper.DimensionOrder previousDimensionOrder)
		{
			if (isSetDimensionOrderLocked)
			{
				// no update of the dimension oder needed - skip update
				return;
			}

			// the possible dimension orders for this experiment
			possibleDimensionOrders = GetPossibleDimensionOrders();

			// if currently selected dimension order is applicable choose it, else selected default order
			AcquisitionBlockDimensionTreeHelper.DimensionOrder fittingDimensionOrder = GetFittingDimensionOrder(previousDimensionOrder);
			// The fitting order may belong to a different combination of active setups; in that
			// case the default is used, and the default is always the first entry of the list just
			// built, so the selection always ends up inside the list.
			if (possibleDimensionOrders.Contains(fittingDimensionOrder))
			{
				selectedDimensionOrder = fittingDimensionOrder;
			}
			else
			{
				selectedDimensionOrder = GetDefaultDimensionOrder();
			}

			// The fields are assigned directly, bypassing the setter, so no reorder happens here;
			// both notifications are raised even when nothing changed.
			OnPropertyChanged("PossibleDimensionOrders");
			OnPropertyChanged("SelectedDimensionOrder");
		}

		/// <summary>
		/// Determines the dimension order that fits most to the passed parameter.
		/// </summary>
		/// <param name="originalDimensionOrder">The original dimension order.</param>
		/// <returns>
		/// The dimension order that fits most to the passed parameter.
		/// </returns>
		private AcquisitionBlockDimensionTreeHelper.DimensionOrder GetFittingDimensionOrder(
			AcquisitionBlockDimensionTreeHelper.DimensionOrder originalDimensionOrder)
		{
			// Orders are paired TC/C, CZ/TCZ and ZC/TZC, and each is swapped for its
			// partner when only the partner is possible. Example: with nothing active the order is
			// C; after time series is activated only TC is possible, so TC is returned.
			// Orders with regions pass through unchanged.
			if (originalDimensionOrder == AcquisitionBlockDimensionTreeHelper.DimensionOrder.TC
				|| originalDimensionOrder == AcquisitionBlockDimensionTreeHelper.DimensionOrder.C)
			{
				return GetBetterEquivalent(
					AcquisitionBlockDimensionTreeHelper.DimensionOrder.TC,
					AcquisitionBlockDimensionTreeHelper.DimensionOrder.C,
					originalDimensionOrder);
			}
			else if (originalDimensionOrder == AcquisitionBlockDimensionTreeHelper.DimensionOrder.CZ
				|| originalDimensionOrder == AcquisitionBlockDimensionTreeHelper.DimensionOrder.TCZ)
			{
				return GetBetterEquivalent(
					AcquisitionBlockDimensionTreeHelper.DimensionOrder.CZ,
					AcquisitionBlockDimensionTreeHelper.DimensionOrder.TCZ,
					originalDimensionOrder);
			}
			else if (originalDimensionOrder == AcquisitionBlockDimensionTreeHelper.DimensionOrder.ZC
				|| originalDimensionOrder == AcquisitionBlockDimensionTreeHelper.DimensionOrder.TZC)
			{
				return GetBetterEquivalent(
					AcquisitionBlockDimensionTreeHelper.DimensionOrder.ZC,
					AcquisitionBlockDimensionTreeHelper.DimensionOrder.TZC,
					originalDimensionOrder);
			}
			
			return originalDimensionOrder;
		}

		/// <summary>
		/// Gets the better equivalent of the equivalent1/equivalent2 pair 
		/// by choosing the one that also exists in the list of possible dimension orders.
		/// </summary>
		/// <param name="equivalent1">The equivalent 1.</param>
		/// <param name="equivalent2">The equivalent 2.</param>
		/// <param name="defaultOrder">The default order.</param>
		/// <returns>
		/// The equivalent in possbileDimensionOrders.
		/// </returns>
		private AcquisitionBlockDimensionTreeHelper.DimensionOrder GetBetterEquivalent(
			AcquisitionBlockDimensionTreeHelper.DimensionOrder equivalent1, 
			AcquisitionBlockDimensionTreeHelper.DimensionOrder equivalent2,
			AcquisitionBlockDimensionTreeHelper.DimensionOrder defaultOrder)
		{
			// If exactly one of the pair is possible, that one wins; if both are, the first wins.
			if (possibleDimensionOrders.Contains(equivalent1) && !possibleDimensionOrders.Contains(equivalent2))
			{
				return equivalent1;
			}
			else if (possibleDimensionOrders.Contains(equivalent2) && !possibleDimensionOrders.Contains(equivalent1))
			{
				return equivalent2;
			}
			else if (possibleDimensionOrders.Contains(equivalent1) && possibleDimensionOrders.Contains(equivalent2))
			{
				// choose equivalent 1 since both are possible, but distinction is not important
				return equivalent1;
			}
			
			// Neither is possible, so the input comes back unchanged and SetDimensionOrder then
			// replaces it with the default.
			return defaultOrder;
		}

		/// <summary>
		/// Gets the default dimension order based on the current acquisition block setup state.
		/// </summary>
		/// <returns>
		/// The default dimension order that fits the block setup best.
		/// </returns>
		private AcquisitionBlockDimensionTreeHelper.DimensionOrder GetDefaultDimensionOrder()
		{
			// A null setup counts as not activated. Each of the seven combinations with at least
			// one active setup returns the first entry of the matching list in
			// GetPossibleDimensionOrders, and C is returned when none is active.
			if (TimeSeriesSetup != null && TimeSeriesSetup.IsActivated
				&& (ZStackSetup == null || !ZStackSetup.IsActivated)
				&& (RegionsSetup == null || !RegionsSetup.IsActivated))
			{
				return AcquisitionBlockDimensionTreeHelper.DimensionOrder.TC;
			}
			else if ((TimeSeriesSetup == null || !TimeSeriesSetup.IsActivated)
				&& (ZStackSetup != null && ZStackSetup.IsActivated)
				&& (RegionsSetup == null || !RegionsSetup.IsActivated))
			{
				return AcquisitionBlockDimensionTreeHelper.DimensionOrder.CZ;
			}
			else if ((TimeSeriesSetup == null || !TimeSeriesSetup.IsActivated)
				&& (ZStackSetup == null || !ZStackSetup.IsActivated)
				&& (RegionsSetup != null && RegionsSetup.IsActivated))
			{
				return AcquisitionBlockDimensionTreeHelper.DimensionOrder.RPC;
			}
			else if (TimeSeriesSetup != null && TimeSeriesSetup.IsActivated
				&& ZStackSetup != null && ZStackSetup.IsActivated
				&& (RegionsSetup == null || !RegionsSetup.IsActivated))
			{
				return AcquisitionBlockDimensionTreeHelper.DimensionOrder.TCZ;
			}
			else if (TimeSeriesSetup != null && TimeSeriesSetup.IsActivated
				&& (ZStackSetup == null || !ZStackSetup.IsActivated)
				&& RegionsSetup != null && RegionsSetup.IsActivated)
			{
				return AcquisitionBlockDimensionTreeHelper.DimensionOrder.TRPC;
			}
			else if ((TimeSeriesSetup == null || !TimeSeriesSetup.IsActivated)
				&& ZStackSetup != null && ZStackSetup.IsActivated
				&& RegionsSetup != null && RegionsSetup.IsActivated)
			{
				return AcquisitionBlockDimensionTreeHelper.DimensionOrder.RPCZ;
			}
			else if (TimeSeriesSetup != null && TimeSeriesSetup.IsActivated
				&& ZStackSetup != null && ZStackSetup.IsActivated
				&& RegionsSetup != null && RegionsSetup.IsActivated)
			{
				return AcquisitionBlockDimensionTreeHelper.DimensionOrder.TRPCZ;
			}

			// fallback 
			return AcquisitionBlockDimensionTreeHelper.DimensionOrder.C;
        }

        /// <summary>
        /// Gets the possible dimension orders that exist for this experiment 
        /// based on the acquisition block dimension setups (t, z, rc)
        /// </summary>
        /// <returns>
        /// A list of possible dimension order combinations.
        /// </returns>
        private List<AcquisitionBlockDimensionTreeHelper.DimensionOrder> GetPossibleDimensionOrders()
        {
			// This local shadows the field of the same name; the caller assigns the result to the
			// field.
			List<AcquisitionBlockDimensionTreeHelper.DimensionOrder> possibleDimensionOrders = new List<AcquisitionBlockDimensionTreeHelper.DimensionOrder>();

			// The three activation flags give eight combinations, and exactly one branch matches
			// each of them, the final else covering none active.
			if (TimeSeriesSetup != null && TimeSeriesSetup.IsActivated
				&& (ZStackSetup == null || !ZStackSetup.IsActivated)
				&& (RegionsSetup == null || !RegionsSetup.IsActivated))
			{
				possibleDimensionOrders.Add(AcquisitionBlockDimensionTreeHelper.DimensionOrder.TC);
			}
			else if ((TimeSeriesSetup == null || !TimeSeriesSetup.IsActivated)
				&& (ZStackSetup != null && ZStackSetup.IsActivated)
				&& (RegionsSetup == null || !RegionsSetup.IsActivated))
			{
				possibleDimensionOrders.Add(AcquisitionBlockDimensionTreeHelper.DimensionOrder.CZ);
				possibleDimensionOrders.Add(AcquisitionBlockDimensionTreeHelper.DimensionOrder.ZC);
			}
			else if ((TimeSeriesSetup == null || !TimeSeriesSetup.IsActivated)
				&& (ZStackSetup == null || !ZStackSetup.IsActivated)
				&& (RegionsSetup != null && RegionsSetup.IsActivated))
			{
				possibleDimensionOrders.Add(AcquisitionBlockDimensionTreeHelper.DimensionOrder.RPC);
			}
			else if (TimeSeriesSetup != null && TimeSeriesSetup.IsActivated
				&& ZStackSetup != null && ZStackSetup.IsActivated
				&& (RegionsSetup == null || !RegionsSetup.IsActivated))
			{
				possibleDimensionOrders.Add(AcquisitionBlockDimensionTreeHelper.DimensionOrder.TCZ);
				possibleDimensionOrders.Add(AcquisitionBlockDimensionTreeHelper.DimensionOrder.TZC);
			}
			else if (TimeSeriesSetup != null && TimeSeriesSetup.IsActivated
				&& (ZStackSetup == null || !ZStackSetup.IsActivated)
				&& RegionsSetup != null && RegionsSetup.IsActivated)
			{
				possibleDimensionOrders.Add(AcquisitionBlockDimensionTreeHelper.DimensionOrder.TRPC);
				possibleDimensionOrders.Add(AcquisitionBlockDimensionTreeHelper.DimensionOrder.RTPC);
			}
			else if ((TimeSeriesSetup == null || !TimeSeriesSetup.IsActivated)
				&& ZStackSetup != null && ZStackSetup.IsActivated
				&& RegionsSetup != null && RegionsSetup.IsActivated)
			{
				possibleDimensionOrders.Add(AcquisitionBlockDimensionTreeHelper.DimensionOrder.RPCZ);
				possibleDimensionOrders.Add(AcquisitionBlockDimensionTreeHelper.DimensionOrder.RPZC);
			}
			else if (TimeSeriesSetup != null && TimeSeriesSetup.IsActivated
				&& ZStackSetup != null && ZStackSetup.IsActivated
				&& RegionsSetup != null && RegionsSetup.IsActivated)
			{
				// Only with all three setups active are there four possible nestings.
				possibleDimensionOrders.Add(AcquisitionBlockDimensionTreeHelper.DimensionOrder.TRPCZ);
				possibleDimensionOrders.Add(AcquisitionBlockDimensionTreeHelper.DimensionOrder.TRPZC);
				possibleDimensionOrders.Add(AcquisitionBlockDimensionTreeHelper.DimensionOrder.RTPCZ);
				possibleDimensionOrders.Add(AcquisitionBlockDimensionTreeHelper.DimensionOrder.RTPZC);
			}
			else
			{
				// With no time series, z-stack or regions active, C is the single order
				// offered.
				possibleDimensionOrders.Add(AcquisitionBlockDimensionTreeHelper.DimensionOrder.C);
			}

			return possibleDimensionOrders;
        }

        #endregion methods
    }
}
