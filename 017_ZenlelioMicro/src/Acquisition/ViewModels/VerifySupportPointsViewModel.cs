/*
 * Drives an interactive pass over a list of focus points so that each stored Z can be checked and
 * corrected against the live microscope. A Show method, or the windowless global prepare method,
 * first sets CurrentVerifyKind. That kind picks which collection FillCurrentPointsCollection
 * refills and usedSupportPoints then aliases, and the first point becomes current. Commands move
 * the stage and focus asynchronously through a HardwareFunction and may start autofocus. The
 * Completed and AutofocusFinished handlers read the two pending-action fields to decide what
 * follows, which lets the "all remaining" walk step from point to point. FinishVerifySupportPoints
 * must end every session: it detaches handlers, saves each point's verified Z and clears the
 * session state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Acquisition.Windows;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
	/// <summary>
	/// ViewModel for verifying (correcting) support point z values.
	/// </summary>
    public class VerifySupportPointsViewModel : BindableObject
    {
		#region Constants

		/// <summary>
		/// Tolerance for deciding that the stage sits on the current point: X and Y must each
		/// differ from the point's center by less than 2.0, in the units of ActualStagePositionX.
		/// Example: a stage at 1001.5, 999 against a center of 1000, 1000 counts as reached, while
		/// 1002.5 in X does not.
		/// </summary>
		private const double StagePositionEpsilon = 2.0;

		#endregion // Constants


		#region Private Members

		private TilesViewModel tilesViewModel;
		/// <summary>
		/// Taken from the tiles view model's owner with an as-cast, so it is null when that owner
		/// is another type. Starting, stopping and finishing autofocus all go through it.
		/// </summary>
		private TransactedExperimentViewModel transactedExperimentViewModel;

        /// <summary>
        /// Each kind-specific collection is created once and afterwards only cleared and refilled.
        /// Bindings therefore keep the same instance, and wrappers from an earlier session stay
        /// available for carrying over verified flags.
        /// </summary>
        private ObservableCollection<VerifiableSupportPoint> localSupportPoints;
        private ObservableCollection<VerifiableSupportPoint> globalSupportPoints;
        private ObservableCollection<VerifiableSupportPoint> singleTileRegions;

        /// <summary>
        /// Alias for whichever of the three collections matches CurrentVerifyKind during a session;
        /// it is null outside a session.
        /// </summary>
        private ObservableCollection<VerifiableSupportPoint> usedSupportPoints;

		private VerifiableSupportPoint currentPoint;
		private VerifiableSupportPoint nextPoint;
		/// <summary>
		/// Position of currentPoint in usedSupportPoints. It is -1 when there is no current point
		/// or the point is not in the collection, and GetNextSupportPoint counts from it.
		/// </summary>
		private int currentPointIndex = -1;

		private bool isVerifyWindowOpen = false;
		private VerifySupportPointsKind currentVerifyKind = VerifySupportPointsKind.None;
		private bool isZPositionInMoveIncluded = true;
		private bool areAllPointsVerified = false;

		/// <summary>
		/// The move started by MoveStageAndFocusToCurrentPoint that is still pending. It becomes
		/// null when the move completes or when ResetAllExecuteActions drops it, and
		/// StopCurrentAction halts hardware only while it is non-null.
		/// </summary>
		private HardwareFunction moveToPositionFunction;

		/// <summary>
		/// These two fields carry the chain of steps: the move-completed handler reads the first
		/// and the autofocus-finished handler reads the second. Each handler resets its field to
		/// None before acting, so a step runs at most once.
		/// </summary>
		private ActionAfterMoveCompleted actionAfterMoveCompleted = ActionAfterMoveCompleted.None;
		private ActionAfterAutofocusCompleted actionAfterAutofocusCompleted = ActionAfterAutofocusCompleted.None;

		private bool isStageFocusMoving = false;

		private ICommand showLocalSupportPointsVerificationCommand;
		private ICommand showGlobalSupportPointsVerificationCommand;
		private ICommand showSingleTileRegionsVerificationCommand;

		private ICommand setCurrentZForCurrentPointCommand;

		private ICommand runAutofocusCommand;
		private ICommand runAutofocusAndSetZForCurrentPointCommand;

		private ICommand moveToCurrentPointCommand;
		private ICommand moveToNextPointCommand;
		private ICommand moveToNextPointAndRunAutofocusCommand;
		private ICommand moveToAllRemainingAndRunAutofocusCommand;

		private ICommand toggleVerifiedForCurrentPointCommand;
		private ICommand setVerifiedForAllPointsCommand;
		private ICommand resetVerifiedForAllPointsCommand;

		private ICommand stopCurrentActionCommand;

		private ICommand applyZOffsetCommand;
		/// <summary>
		/// Amount ApplyZOffset adds to the Z of each targeted point, in the same units as Z; a
		/// negative value lowers the points.
		/// </summary>
		private double offsetToApply = 1.0;

		#endregion // Private Members


		#region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="T:VerifySupportPointsViewModel"/> class.
        /// </summary>
        /// <param name="tilesViewModel">The tiles view model.</param>
        public VerifySupportPointsViewModel(TilesViewModel tilesViewModel)
        {
			this.tilesViewModel = tilesViewModel;
			// The owner cast decides whether autofocus can be driven from here at all, because
			// every autofocus path dereferences this field.
			this.transactedExperimentViewModel = this.tilesViewModel.OwnerViewModel as TransactedExperimentViewModel;

			// Reads the saved choice of whether moves also drive the focus, defaulting to true;
			// FinishVerifySupportPoints writes it back at the end of each session.
			this.isZPositionInMoveIncluded = InitializationSettings.Instance.GetValue("TilesAcquisition", "VerifySupportPoints_IsZPositionInMoveIncluded", true);
        }

		#endregion // Construction


		#region Public Properties

        /// <summary>
        /// Gets the local support points that should be corrected/verified.
        /// </summary>
        public ObservableCollection<VerifiableSupportPoint> LocalSupportPoints
        {
            get
            {
                // Created on first read and never replaced, so the view and
                // FillCurrentPointsCollection always work on the same instance.
                if (this.localSupportPoints == null)
                {
                    this.localSupportPoints = new ObservableCollection<VerifiableSupportPoint>();
                }

                return this.localSupportPoints;
            }
        }

        /// <summary>
        /// Gets the global support points that should be corrected/verified.
        /// </summary>
        public ObservableCollection<VerifiableSupportPoint> GlobalSupportPoints
        {
            get
            {
                if (this.globalSupportPoints == null)
                {
                    this.globalSupportPoints = new ObservableCollection<VerifiableSupportPoint>();
                }

                return this.globalSupportPoints;
            }
        }

        /// <summary>
        /// Gets the positions that should be corrected/verified.
        /// </summary>
        public ObservableCollection<VerifiableSupportPoint> SingleTileRegions
        {
            get
            {
                if (this.singleTileRegions == null)
                {
                    this.singleTileRegions = new ObservableCollection<VerifiableSupportPoint>();
                }

                return this.singleTileRegions;
            }
        }

		/// <summary>
		/// Gets all currently used support points that should be corrected/verified.
		/// </summary>
        public ObservableCollection<VerifiableSupportPoint> UsedSupportPoints
        {
            get
            {
                // There is no lazy creation here: the value is null until a Show or prepare method
                // picks a collection, and null again after FinishVerifySupportPoints.
                return this.usedSupportPoints;
            }
        }

        /// <summary>
        /// Gets the currently displayed support point.
        /// </summary>
        public VerifiableSupportPoint CurrentPoint
        {
			get
			{
				return this.currentPoint;
			}
			private set
			{
				// Clears IsCurrentPoint on the old point before flagging the new one, so the flag
				// follows the selection. It then recomputes the index and the next point.
				if (this.currentPoint != value)
				{
					if (this.currentPoint != null)
					{
						this.currentPoint.IsCurrentPoint = false;
					}

					this.currentPoint = value;

					if (this.currentPoint != null)
					{
						this.currentPoint.IsCurrentPoint = true;
						// IndexOf returns -1 for a point outside the collection, and
						// GetNextSupportPoint then treats the first item as next. Example: with
						// three points, selecting index 1 makes index 2 next, and selecting index
						// 2 leaves no next point.
						this.currentPointIndex = this.usedSupportPoints.IndexOf(this.currentPoint);
					}
					else
					{
						this.currentPointIndex = -1;
					}

					// Runs for null too, so clearing the current point makes the first item, if
					// any, the next point.
					SetNextPoint();
					OnPropertyChanged("CurrentPoint");
				}
			}
		}

        /// <summary>
        /// Gets a value indicating whether the verify window is open.
        /// </summary>
        public bool IsVerifyWindowOpen
        {
			get
			{
				return this.isVerifyWindowOpen;
			}
			private set
			{
				if (this.isVerifyWindowOpen != value)
				{
					this.isVerifyWindowOpen = value;
					OnPropertyChanged("IsVerifyWindowOpen");
				}
			}
		}

		/// <summary>
		/// Gets the tiles ViewModel.
		/// </summary>
		public TilesViewModel TilesViewModel
		{
			get
			{
				return this.tilesViewModel;
			}
		}

		/// <summary>
		/// Gets the transacted experiment ViewModel.
		/// </summary>
		public TransactedExperimentViewModel TransactedExperimentViewModel
		{
			get
			{
				return this.transactedExperimentViewModel;
			}
		}

		/// <summary>
		/// Gets the kind of support points the verify view information shows.
		/// </summary>
		public VerifySupportPointsKind CurrentVerifyKind
		{
			get
			{
				return this.currentVerifyKind;
			}
			private set
			{
				if (this.currentVerifyKind != value)
				{
					this.currentVerifyKind = value;
					OnPropertyChanged("CurrentVerifyKind");
				}
			}
		}

        /// <summary>
        /// Gets or sets a value indicating whether the focus position should also be moved with pressing Move To Current Point.
        /// </summary>
        public bool IsZPositionInMoveIncluded
        {
			get
			{
				return this.isZPositionInMoveIncluded;
			}
			set
			{
				if (this.isZPositionInMoveIncluded != value)
				{
					this.isZPositionInMoveIncluded = value;
					OnPropertyChanged("IsZPositionInMoveIncluded");
				}
			}
		}

        /// <summary>
        /// Gets a value indicating whether all points are already corrected (verified).
        /// </summary>
        public bool AreAllPointsVerified
        {
			get
			{
				return this.areAllPointsVerified;
			}
			private set
			{
				if (this.areAllPointsVerified != value)
				{
					this.areAllPointsVerified = value;
					OnPropertyChanged("AreAllPointsVerified");
				}
			}
		}

        /// <summary>
        /// Gets a value indicating whether a next point exists.
        /// </summary>
        public bool HasNextPoint
        {
			get
			{
				return this.nextPoint != null;
			}
		}

        /// <summary>
        /// Gets a value indicating whether the current point position is same as the current stage position.
        /// </summary>
        public bool IsCurrentPointSameAsCurrentStagePosition
        {
			get
			{
				if (CurrentPoint != null)
				{
					// Only X and Y are compared; the focus Z is not checked. View refreshes for
					// this property come from TilesViewModel_PropertyChanged, and only while that
					// handler is registered.
					return ((Math.Abs(this.tilesViewModel.ActualStagePositionX - CurrentPoint.SupportPoint.CenterPosition.X) < StagePositionEpsilon)
						&& (Math.Abs(this.tilesViewModel.ActualStagePositionY - CurrentPoint.SupportPoint.CenterPosition.Y) < StagePositionEpsilon));
				}

				return false;
			}
		}

        /// <summary>
        /// Gets a value indicating whether the stage or focus is moving.
        /// </summary>
        public bool IsStageFocusMoving
        {
			get
			{
				return this.isStageFocusMoving;
			}
			private set
			{
				if (this.isStageFocusMoving != value)
				{
					this.isStageFocusMoving = value;
					OnPropertyChanged("IsStageFocusMoving");
				}
			}
		}

		/// <summary>
		/// Gets or sets the Z value offset.
		/// </summary>
		public double OffsetToApply
		{
			get
			{
				return this.offsetToApply;
			}
			set
			{
				if (this.offsetToApply != value)
				{
					this.offsetToApply = value;
					OnPropertyChanged("OffsetToApply");
				}
			}
		}

		/// <summary>
		/// Gets the show local support points verification command.
		/// </summary>
		public ICommand ShowLocalSupportPointsVerificationCommand
		{
			get
			{
				if (this.showLocalSupportPointsVerificationCommand == null)
				{
					 // Each command is built once, on first read. It ignores its parameter and
					 // forwards to the matching private method; the other command getters follow
					 // the same pattern.
					 this.showLocalSupportPointsVerificationCommand = new RelayCommand(delegate(object commandParameter)
					 {
						 ShowLocalSupportPointsVerification();
					 });
				}

				return this.showLocalSupportPointsVerificationCommand;
			}
		}

		/// <summary>
		/// Gets the show global support points verification command.
		/// </summary>
		public ICommand ShowGlobalSupportPointsVerificationCommand
		{
			get
			{
				if (this.showGlobalSupportPointsVerificationCommand == null)
				{
					 this.showGlobalSupportPointsVerificationCommand = new RelayCommand(delegate(object commandParameter)
					 {
						 ShowGlobalSupportPointsVerification();
					 });
				}

				return this.showGlobalSupportPointsVerificationCommand;
			}
		}

		/// <summary>
		/// Gets the show single tile region verification command.
		/// </summary>
		public ICommand ShowSingleTileRegionsVerificationCommand
		{
			get
			{
				if (this.showSingleTileRegionsVerificationCommand == null)
				{
					 this.showSingleTileRegionsVerificationCommand = new RelayCommand(delegate(object commandParameter)
					 {
						 ShowSingleTileRegionsVerification();
					 });
				}

				return this.showSingleTileRegionsVerificationCommand;
			}
		}

		/// <summary>
		/// Gets the set current z for current point command.
		/// </summary>
		public ICommand SetCurrentZForCurrentPointCommand
		{
			get
			{
				if (this.setCurrentZForCurrentPointCommand == null)
				{
					 this.setCurrentZForCurrentPointCommand = new RelayCommand(delegate(object commandParameter)
					 {
						 SetCurrentZForCurrentPoint();
					 });
				}

				return this.setCurrentZForCurrentPointCommand;
			}
		}

		/// <summary>
		/// Gets the run autofocus command.
		/// </summary>
		public ICommand RunAutofocusCommand
		{
			get
			{
				if (this.runAutofocusCommand == null)
				{
					 this.runAutofocusCommand = new RelayCommand(delegate(object commandParameter)
					 {
						 // With None the autofocus result is not handled here; the point's Z stays
						 // as it is until set by another command.
						 RunAutofocus(ActionAfterAutofocusCompleted.None);
					 });
				}

				return this.runAutofocusCommand;
			}
		}

		/// <summary>
		/// Gets the run autofocus and set z for current point command.
		/// </summary>
		public ICommand RunAutofocusAndSetZForCurrentPointCommand
		{
			get
			{
				if (this.runAutofocusAndSetZForCurrentPointCommand == null)
				{
					 this.runAutofocusAndSetZForCurrentPointCommand = new RelayCommand(delegate(object commandParameter)
					 {
						 // SetCurrentZ makes the finished handler store the focus position as Z
						 // when focus is found, and clear the verified flag otherwise.
						 RunAutofocus(ActionAfterAutofocusCompleted.SetCurrentZ);
					 });
				}

				return this.runAutofocusAndSetZForCurrentPointCommand;
			}
		}

		/// <summary>
		/// Gets the move to current point command.
		/// </summary>
		public ICommand MoveToCurrentPointCommand
		{
			get
			{
				if (this.moveToCurrentPointCommand == null)
				{
					 this.moveToCurrentPointCommand = new RelayCommand(delegate(object commandParameter)
					 {
						 MoveToCurrentPoint();
					 });
				}

				return this.moveToCurrentPointCommand;
			}
		}

		/// <summary>
		/// Gets the move to next point command.
		/// </summary>
		public ICommand MoveToNextPointCommand
		{
			get
			{
				if (this.moveToNextPointCommand == null)
				{
					 this.moveToNextPointCommand = new RelayCommand(delegate(object commandParameter)
					 {
						 MoveToNextPoint();
					 });
				}

				return this.moveToNextPointCommand;
			}
		}

		/// <summary>
		/// Gets the move to next point and run autofocus command.
		/// </summary>
		public ICommand MoveToNextPointAndRunAutofocusCommand
		{
			get
			{
				if (this.moveToNextPointAndRunAutofocusCommand == null)
				{
					 this.moveToNextPointAndRunAutofocusCommand = new RelayCommand(delegate(object commandParameter)
					 {
						 MoveToNextPointAndRunAutofocus();
					 });
				}

				return this.moveToNextPointAndRunAutofocusCommand;
			}
		}

		/// <summary>
		/// Gets the move to all remaining and run autofocus command.
		/// </summary>
		public ICommand MoveToAllRemainingAndRunAutofocusCommand
		{
			get
			{
				if (this.moveToAllRemainingAndRunAutofocusCommand == null)
				{
					 this.moveToAllRemainingAndRunAutofocusCommand = new RelayCommand(delegate(object commandParameter)
					 {
						 // Passing true starts the autofocus walk at the current point instead of
						 // first advancing to the next one.
						 MoveToAllRemainingAndRunAutofocus(true);
					 });
				}

				return this.moveToAllRemainingAndRunAutofocusCommand;
			}
		}

		/// <summary>
		/// Gets the toggle verified for current point command.
		/// </summary>
		public ICommand ToggleVerifiedForCurrentPointCommand
		{
			get
			{
				if (this.toggleVerifiedForCurrentPointCommand == null)
				{
					 this.toggleVerifiedForCurrentPointCommand = new RelayCommand(delegate(object commandParameter)
					 {
						 ToggleVerifiedForCurrentPoint();
					 });
				}

				return this.toggleVerifiedForCurrentPointCommand;
			}
		}

		/// <summary>
		/// Gets the set verified for all points command.
		/// </summary>
		public ICommand SetVerifiedForAllPointsCommand
		{
			get
			{
				if (this.setVerifiedForAllPointsCommand == null)
				{
					 this.setVerifiedForAllPointsCommand = new RelayCommand(delegate(object commandParameter)
					 {
						 SetIsVerifiedOnAllPoints(true);
					 });
				}

				return this.setVerifiedForAllPointsCommand;
			}
		}

		/// <summary>
		/// Gets the reset verified for all points command.
		/// </summary>
		public ICommand ResetVerifiedForAllPointsCommand
		{
			get
			{
				if (this.resetVerifiedForAllPointsCommand == null)
				{
					 this.resetVerifiedForAllPointsCommand = new RelayCommand(delegate(object commandParameter)
					 {
						 SetIsVerifiedOnAllPoints(false);
					 });
				}

				return this.resetVerifiedForAllPointsCommand;
			}
		}

		/// <summary>
		/// Gets the stop current action command.
		/// </summary>
		public ICommand StopCurrentActionCommand
		{
			get
			{
				if (this.stopCurrentActionCommand == null)
				{
					 this.stopCurrentActionCommand = new RelayCommand(delegate(object commandParameter)
					 {
						 StopCurrentAction();
					 });
				}

				return this.stopCurrentActionCommand;
			}
		}

		/// <summary>
		/// Gets the apply z offset command.
		/// </summary>
		public ICommand ApplyZOffsetCommand
		{
			get
			{
				if (this.applyZOffsetCommand == null)
				{
					 this.applyZOffsetCommand = new RelayCommand(delegate(object commandParameter)
					 {
						 ApplyZOffset();
					 });
				}

				return this.applyZOffsetCommand;
			}
		}

		#endregion // Public Properties


		#region Internal Properties

		/// <summary>
		/// Assigned outside this class. ApplyZOffset reads it in ApplyToSelectedPoints mode, and
		/// FinishVerifySupportPoints sets it to null.
		/// </summary>
		internal IList<VerifiableSupportPoint> SelectedSupportPoints { get; set; }

		#endregion // Internal Properties


		#region Internal Methods

		/// <summary>
		/// Sets the current point and move to this point.
		/// </summary>
		/// <param name="supportPoint">The support point.</param>
		internal void SetCurrentPointAndMove(VerifiableSupportPoint supportPoint)
		{
			// Points outside the active collection are ignored. Pending actions are reset before
			// the move, so a running chain or autofocus follow-up does not fire after the user
			// picks a point.
			if ((supportPoint != null) && this.usedSupportPoints.Contains(supportPoint))
			{
				CurrentPoint = supportPoint;

				ResetAllExecuteActions();

				MoveStageAndFocusToCurrentPoint();
			}
		}

		/// <summary>
		/// Prepares support points verification without window.
		/// </summary>
		/// <param name="useClonedSupportPoints">if set to <c>true</c> cloned support points are used otherwise original support points are editing.</param>
		internal void PrepareGlobalSupportPointsVerificationWithoutWindow(bool useClonedSupportPoints)
		{
			// The kind must be set first, because FillCurrentPointsCollection chooses its target
			// collection from it.
			this.CurrentVerifyKind = VerifySupportPointsKind.GlobalSupportPoints;

			IList<IPositionedRegion> sortedSupportPoints = null;

			// Without a template no points are calculated. The global collection is then emptied,
			// and CurrentPoint keeps its previous value.
			if (this.tilesViewModel.SampleHolder.Template != null)
			{
                sortedSupportPoints = this.tilesViewModel.SampleHolder.CalculateSortedSupportPoints(FocusSurfaceMode.GlobalSurface);
			}

			// With cloned points, Z changes land on the objects Clone returns instead of the
			// sample holder's regions. No window is opened and no tiles events are registered on
			// this path.
			FillCurrentPointsCollection(sortedSupportPoints, useClonedSupportPoints);

			ResetAllExecuteActions();
		}

		/// <summary>
		/// Called when the window is being closed by the user.
		/// </summary>
		internal void OnVerifyWindowClosed()
		{
			// Closing the window always finishes the session, so every point's verified Z is saved
			// before the window flag drops.
			FinishVerifySupportPoints();

			IsVerifyWindowOpen = false;
		}

		/// <summary>
		/// Finishes the verify support points.
		/// </summary>
		internal void FinishVerifySupportPoints()
		{
			// Detaching the stage listener and all pending action handlers first means no late
			// move or autofocus result can change points while they are saved.
			UnregisterTilesViewModelEvents();

			ResetAllExecuteActions();

			if (this.usedSupportPoints != null)
			{
				// SaveVerifiedZ is called on every point in the active collection, whether or not
				// it is verified.
				SaveVerifiedZForAllPoints(this.usedSupportPoints);
			}

			// Only the kind and the alias are cleared. The kind-specific collections keep their
			// wrappers, so the next fill of the same kind can match them and carry verified flags
			// over.
			this.CurrentVerifyKind = VerifySupportPointsKind.None;

			this.usedSupportPoints = null;
			this.SelectedSupportPoints = null;

			// Stores the user's current choice so the next constructor call reads it back.
			InitializationSettings.Instance.SetValue("TilesAcquisition", "VerifySupportPoints_IsZPositionInMoveIncluded", this.isZPositionInMoveIncluded);
		}

		/// <summary>
		/// Registers the tiles view model events.
		/// </summary>
		internal void RegisterTilesViewModelEvents()
		{
			// Removing first keeps a single subscription across repeated sessions. Removal with a
			// new delegate instance works because delegates compare equal by target and method.
			this.tilesViewModel.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(this.TilesViewModel_PropertyChanged);

			// Unregister & register to ensure event is registered
			this.tilesViewModel.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.TilesViewModel_PropertyChanged);
		}

		/// <summary>
		/// Unregisters the tiles view model events.
		/// </summary>
		internal void UnregisterTilesViewModelEvents()
		{
			// Called at the start of every finish, so stage position notifications stop once a
			// session ends.
			this.tilesViewModel.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(TilesViewModel_PropertyChanged);
		}

		#endregion // Internal Methods


		#region Private Methods

		/// <summary>
		/// Finds the matching support point in the supplied collection.
		/// </summary>
		/// <param name="supportPointToFind">The support point to find.</param>
		/// <param name="verifiableSupportPoints">The collection to search.</param>
		/// <returns>The matched point or null.</returns>
		private static VerifiableSupportPoint FindMatchingSupportPoint(IPositionedRegion supportPointToFind, ObservableCollection<VerifiableSupportPoint> verifiableSupportPoints)
		{
			// Matches by reference on the wrapped region, so only a wrapper holding that very
			// region object counts. A null collection yields null.
			if (verifiableSupportPoints != null)
			{
				foreach (VerifiableSupportPoint supportPointToVerify in verifiableSupportPoints)
				{
					if (supportPointToVerify.SupportPoint == supportPointToFind)
					{
						return supportPointToVerify;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Save all verified z values.
		/// </summary>
		/// <param name="verifiableSupportPoints">The support points to save.</param>
		private static void SaveVerifiedZForAllPoints(ObservableCollection<VerifiableSupportPoint> verifiableSupportPoints)
		{
			foreach (VerifiableSupportPoint supportPointToVerify in verifiableSupportPoints)
			{
				// Every point is saved in collection order; what each save records is decided by
				// the point itself.
				supportPointToVerify.SaveVerifiedZ();
			}
		}

		/// <summary>
		/// Determines whether all support points are verified.
		/// </summary>
		/// <param name="verifiableSupportPoints">The support point collection.</param>
		/// <returns>
		///   <c>true</c> if all support points are verified; otherwise, <c>false</c>.
		/// </returns>
		private static bool AreAllSupportPointsVerified(ObservableCollection<VerifiableSupportPoint> verifiableSupportPoints)
		{
			// An empty collection counts as all verified, because the loop never finds an
			// unverified point.
			foreach (VerifiableSupportPoint supportPointToVerify in verifiableSupportPoints)
			{
				if (!supportPointToVerify.IsVerified)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Shows the local support points verification. Creates local support points collection and opens a window.
		/// </summary>
		private void ShowLocalSupportPointsVerification()
		{
			// While a window is open a second Show is ignored, so the collection bound to that
			// window is not refilled underneath it.
			if (IsVerifyWindowOpen)
			{
				return;
			}

			this.CurrentVerifyKind = VerifySupportPointsKind.LocalSupportPoints;

			// The points come back already sorted, and that order sets both the first current
			// point and the order the next-point commands step through.
			IList<IPositionedRegion> sortedSupportPoints = this.tilesViewModel.SampleHolder.CalculateSortedSupportPoints(FocusSurfaceMode.LocalSurface, false, false);

			FillCurrentPointsCollection(sortedSupportPoints, false);

			// Registration, reset and window happen only when points exist. Otherwise the session
			// is rolled back to no kind and no alias, leaving nothing for
			// FinishVerifySupportPoints to save.
			if (this.LocalSupportPoints.Count > 0)
			{
				RegisterTilesViewModelEvents();

				// First reset!
				ResetAllExecuteActions();

				ShowVerifySupportPointsWindow(Localizer.Instance.GetString("VerifySupportPointsViewModel_TitleVerifyLocalSupportPointsWindow", "Verify Local Support Points"));
			}
			else
			{
				ExtendedMessageBox.Show(Localizer.Instance.GetString("VerifySupportPointsViewModel_NoLocalSupportPointsMessage", "There are no local support points defined. Please ensure that you have at least one activated tile region with one or more support points."), Localizer.Instance.GetString("VerifySupportPointsViewModel_NoLocalSupportPointsMessageTitle", "No Local Support Points"));

				this.CurrentVerifyKind = VerifySupportPointsKind.None;
				this.usedSupportPoints = null;
			}
		}

		/// <summary>
		/// Shows the global support points verification. Creates global support points collection and opens a window.
		/// </summary>
		private void ShowGlobalSupportPointsVerification()
		{
			if (IsVerifyWindowOpen)
			{
				return;
			}

			this.CurrentVerifyKind = VerifySupportPointsKind.GlobalSupportPoints;

			IList<IPositionedRegion> sortedSupportPoints = null;
			// Without a template the list stays null, the collection ends up empty, and the
			// message below is shown.
			if (this.tilesViewModel.SampleHolder.Template != null)
			{
                sortedSupportPoints = this.tilesViewModel.SampleHolder.CalculateSortedSupportPoints(FocusSurfaceMode.GlobalSurface);
			}

			FillCurrentPointsCollection(sortedSupportPoints, false);

			if (this.GlobalSupportPoints.Count > 0)
			{
				RegisterTilesViewModelEvents();

				// First reset!
				ResetAllExecuteActions();

				ShowVerifySupportPointsWindow(Localizer.Instance.GetString("VerifySupportPointsViewModel_TitleVerifyGlobalSupportPointsWindow", "Verify Global Support Points"));
			}
			else
			{
				ExtendedMessageBox.Show(Localizer.Instance.GetString("VerifySupportPointsViewModel_NoGlobalSupportPointsMessage", "The sample carrier does not contain any support points."), Localizer.Instance.GetString("VerifySupportPointsViewModel_NoGlobalSupportPointsMessageTitle", "No Global Support Points"));

				this.CurrentVerifyKind = VerifySupportPointsKind.None;
				this.usedSupportPoints = null;
			}
		}

		/// <summary>
		/// Shows the single tile region verification. Creates single tile region collection and opens a window.
		/// </summary>
		private void ShowSingleTileRegionsVerification()
		{
			if (IsVerifyWindowOpen)
			{
				return;
			}

			this.CurrentVerifyKind = VerifySupportPointsKind.SingleTileRegion;

			// Positions use the same wrapper and flow as support points, so every command works on
			// them unchanged.
			IList<IPositionedRegion> sortedSingleTileRegions = this.tilesViewModel.SampleHolder.CalculateSortedSingleTileRegions();

			FillCurrentPointsCollection(sortedSingleTileRegions, false);

			if (this.SingleTileRegions.Count > 0)
			{
				RegisterTilesViewModelEvents();

				// First reset!
				ResetAllExecuteActions();

				ShowVerifySupportPointsWindow(Localizer.Instance.GetString("VerifySupportPointsViewModel_TitleVerifyPositionsWindow", "Verify Positions"));
			}
			else
			{
				ExtendedMessageBox.Show(Localizer.Instance.GetString("VerifySupportPointsViewModel_NoPositionsMessage", "There are no positions defined. Please ensure that you have at least one activated position."), Localizer.Instance.GetString("VerifySupportPointsViewModel_NoPositionsMessageTitle", "No Positions"));

				this.CurrentVerifyKind = VerifySupportPointsKind.None;
				this.usedSupportPoints = null;
			}
		}

		/// <summary>
		/// Shows the verify support points window with the supplied title.
		/// </summary>
		/// <param name="title">The title.</param>
		private void ShowVerifySupportPointsWindow(string title)
		{
			// The window is shown non-modally with this object as its DataContext, so its controls
			// bind to these properties and commands while the main window stays usable.
			Window verifySupportPointsWindow = WindowManager.GetWindow("VerifySupportPoints");
			verifySupportPointsWindow.Title = title;

			verifySupportPointsWindow.DataContext = this;

			verifySupportPointsWindow.Show();

			// Set only after Show, and this flag is what the three Show methods check to block a
			// second session.
			IsVerifyWindowOpen = true;
		}

		/// <summary>
		/// Sets the current z for current point.
		/// </summary>
		private void SetCurrentZForCurrentPoint()
		{
			// Takes the focus drive's actual position as the new Z and marks the point verified.
			// Nothing happens without a focus device.
			if (this.tilesViewModel.Focus != null)
			{
				SetZAndIsVerifiedOnCurrentPoint(this.tilesViewModel.Focus.ActualPosition);
			}
		}

		/// <summary>
		/// Runs the autofocus.
		/// </summary>
		/// <param name="actionAfterAutofocusCompleted">The action after autofocus completed.</param>
		private void RunAutofocus(ActionAfterAutofocusCompleted actionAfterAutofocusCompleted)
		{
			// A request made while autofocus is already running is ignored; this includes a step
			// of an autofocus walk, which then stops advancing.
			if (!this.transactedExperimentViewModel.IsAutofocusRunning)
			{
				// Resetting first removes the handler of any earlier request, so at most one
				// AutofocusFinished subscription from this class is attached.
				ResetAllExecuteActions();

				this.actionAfterAutofocusCompleted = actionAfterAutofocusCompleted;

				if (this.actionAfterAutofocusCompleted != ActionAfterAutofocusCompleted.None)
				{
					// Subscribed only when something must follow the result; the handler removes
					// itself on the first call.
					this.transactedExperimentViewModel.AutofocusFinished += new EventHandler<AutofocusFinishedEventArgs>(TransactedExperimentViewModel_AutofocusFinished);

					if (this.actionAfterAutofocusCompleted == ActionAfterAutofocusCompleted.MoveToAllRemainingAndRunAutofocus)
					{
						// During a walk, autofocus failures are shown as warnings. The finished
						// handler and ResetAllExecuteActions clear the flag again.
						this.transactedExperimentViewModel.ShowAutofocusErrorAsWarning = true;
					}
				}

				this.transactedExperimentViewModel.StartAutoFocus();
			}
		}

		/// <summary>
		/// Moves to current point.
		/// </summary>
		private void MoveToCurrentPoint()
		{
			// Moves back to the current point, including Z only when the user option is on and the
			// focus is motorized.
			if (CurrentPoint != null)
			{
				ResetAllExecuteActions();

				MoveStageAndFocusToCurrentPoint();
			}
		}

		/// <summary>
		/// Moves to next point.
		/// </summary>
		private void MoveToNextPoint()
		{
			if (this.nextPoint != null)
			{
				// Assigning CurrentPoint first also recomputes nextPoint, so repeated calls step
				// through the list. On the last point nothing happens.
				CurrentPoint = this.nextPoint;

				ResetAllExecuteActions();

				MoveStageAndFocusToCurrentPoint();
			}
		}

		/// <summary>
		/// Moves to next point and run autofocus.
		/// </summary>
		private void MoveToNextPointAndRunAutofocus()
		{
			if (this.nextPoint != null)
			{
				CurrentPoint = this.nextPoint;

				ResetAllExecuteActions();

				// Set after the reset because the reset clears it. The completed handler then
				// starts autofocus without any follow-up action.
				this.actionAfterMoveCompleted = ActionAfterMoveCompleted.RunAutofocus;

				MoveStageAndFocusToCurrentPoint();
			}
		}

		/// <summary>
		/// Moves to all remaining points and run autofocus.
		/// </summary>
		/// <param name="startWithCurrent">if set to <c>true</c> the current point is also used otherwise only the next point (if exists).</param>
		private void MoveToAllRemainingAndRunAutofocus(bool startWithCurrent)
		{
			bool hasPointToVerify = false;

			// true is the user's entry, which keeps the current point. false is the autofocus or
			// move handler re-entering to advance, and when no next point exists the walk ends
			// here.
			if (startWithCurrent)
			{
				hasPointToVerify = true;
			}
			else if (this.nextPoint != null)
			{
				hasPointToVerify = true;

				CurrentPoint = this.nextPoint;
			}

			if (hasPointToVerify)
			{
				ResetAllExecuteActions();

				// The move-completed handler reads this to start autofocus with the walk action,
				// and that autofocus result calls back here with false.
				this.actionAfterMoveCompleted = ActionAfterMoveCompleted.MoveToAllRemainingAndRunAutofocus;

				MoveStageAndFocusToCurrentPoint();
			}
		}

		/// <summary>
		/// Toggles the verified flag for current point.
		/// </summary>
		private void ToggleVerifiedForCurrentPoint()
		{
			if (CurrentPoint != null)
			{
				if (CurrentPoint.IsVerified)
				{
					SetIsVerifiedOnCurrentPoint(false);
				}
				else
				{
					SetIsVerifiedOnCurrentPoint(true);
				}
			}
		}

		/// <summary>
		/// Stops the current action.
		/// </summary>
		private void StopCurrentAction()
		{
			// Hardware is stopped only while a move is pending, and the focus only when it is
			// motorized. The move's Completed handler may still run later, but then it finds no
			// action.
			if (this.moveToPositionFunction != null)
			{
				if (this.tilesViewModel.Stage != null)
				{
					this.tilesViewModel.Stage.Stop();
				}

				if (HasMotorizedFocus())
				{
					this.tilesViewModel.Focus.Stop();
				}
			}

			if (this.transactedExperimentViewModel.IsAutofocusRunning)
			{
				this.transactedExperimentViewModel.StopAutoFocus();
			}
			
			// Clearing both actions makes any later Completed or AutofocusFinished callback end
			// the chain instead of continuing it.
			this.actionAfterMoveCompleted = ActionAfterMoveCompleted.None;
			this.actionAfterAutofocusCompleted = ActionAfterAutofocusCompleted.None;
		}

		/// <summary>
		/// Updates all points verified.
		/// </summary>
		private void UpdateAllPointsVerified()
		{
			bool allPointsVerified = true;

			// No active collection counts as all verified, just as an empty one does.
			if (this.usedSupportPoints != null)
			{
				allPointsVerified = AreAllSupportPointsVerified(this.usedSupportPoints);
			}

			AreAllPointsVerified = allPointsVerified;
		}

		/// <summary>
		/// Sets the z and verified flag of the current point.
		/// </summary>
		/// <param name="z">The z value.</param>
		private void SetZAndIsVerifiedOnCurrentPoint(double z)
		{
			if (CurrentPoint != null)
			{
				// Writes straight to the wrapped region, which is either the sample holder's own
				// region or a clone, depending on how the collection was filled.
				CurrentPoint.SupportPoint.Z = z;

				SetIsVerifiedOnCurrentPoint(true);
			}
		}

		/// <summary>
		/// The set an new value as verified on the current point.
		/// </summary>
		/// <param name="newIsVerified">if set to <c>true</c> the current point is verified otherwise not.</param>
		private void SetIsVerifiedOnCurrentPoint(bool newIsVerified)
		{
			// Skips unchanged values, so AreAllPointsVerified is recomputed only on a real change.
			if ((this.CurrentPoint != null) && (this.CurrentPoint.IsVerified != newIsVerified))
			{
				this.CurrentPoint.IsVerified = newIsVerified;

				UpdateAllPointsVerified();
			}
		}

		/// <summary>
		/// Sets all points value as verified.
		/// </summary>
		/// <param name="newIsVerified">if set to <c>true</c> the current point is verified otherwise not.</param>
		private void SetIsVerifiedOnAllPoints(bool newIsVerified)
		{
			// Sets every flag first and recomputes the summary once; an empty or missing
			// collection changes nothing.
			if ((this.usedSupportPoints != null) && (this.usedSupportPoints.Count > 0))
			{
				foreach (VerifiableSupportPoint supportPointToVerify in this.usedSupportPoints)
				{
					supportPointToVerify.IsVerified = newIsVerified;
				}

				UpdateAllPointsVerified();
			}
		}

		/// <summary>
		/// Applies the z offset to the z values.
		/// </summary>
		private void ApplyZOffset()
		{
			ApplyZOffsetToSupportPointsWindow applyZOffsetToSupportPointsWindow = WindowManager.GetWindow("ApplyZOffsetToSupportPoints") as ApplyZOffsetToSupportPointsWindow;

			if (applyZOffsetToSupportPointsWindow != null)
			{
				applyZOffsetToSupportPointsWindow.DataContext = this;

				// The main window is disabled while the modal dialog is up, so its controls cannot
				// change points meanwhile. It is enabled again once ShowDialog returns, whatever
				// the result.
				System.Windows.Application.Current.MainWindow.IsEnabled = false;
				bool? dialogResult = applyZOffsetToSupportPointsWindow.ShowDialog();
				System.Windows.Application.Current.MainWindow.IsEnabled = true;

				// Only a true result applies the offset; false or null leave Z untouched. Example:
				// an offset of 1.0 on a Z of 1500 gives 1501. Verified flags are not changed.
				if ((dialogResult.HasValue && dialogResult.Value == true))
				{
					ApplyZOffsetMode offsetMode = applyZOffsetToSupportPointsWindow.ApplyZOffsetMode;

					switch (offsetMode)
					{
						case ApplyZOffsetMode.ApplyToAllPoints:
							{
								// Adds the same offset to every point of the active collection.
								foreach (VerifiableSupportPoint supportPointToVerify in this.usedSupportPoints)
								{
									supportPointToVerify.SupportPoint.Z += this.offsetToApply;
								}

								break;
							}
						case ApplyZOffsetMode.ApplyToSelectedPoints:
							{
								// When the selection is null, nothing changes.
								if (this.SelectedSupportPoints != null)
								{
									foreach (VerifiableSupportPoint supportPointToVerify in SelectedSupportPoints)
									{
										supportPointToVerify.SupportPoint.Z += this.offsetToApply;
									}
								}

								break;
							}
					}
				}
			}
		}

		/// <summary>
		/// Sets the used support points collection.
		/// </summary>
		private void SetUsedSupportPointsCollection()
		{
			// Any other kind, including None, leaves the alias null.
			switch (CurrentVerifyKind)
			{
				case VerifySupportPointsKind.LocalSupportPoints:
					{
						this.usedSupportPoints = LocalSupportPoints;
						break;
					}
				case VerifySupportPointsKind.GlobalSupportPoints:
					{
						this.usedSupportPoints = GlobalSupportPoints;
						break;
					}
				case VerifySupportPointsKind.SingleTileRegion:
					{
						this.usedSupportPoints = SingleTileRegions;
						break;
					}
				default:
					{
						this.usedSupportPoints = null;
						break;
					}
			}
		}

		/// <summary>
		/// Gets the next support point.
		/// </summary>
		/// <returns>The next support point.</returns>
		private VerifiableSupportPoint GetNextSupportPoint()
		{
			// Example with three points: index -1 gives item 0, index 0 gives item 1, and index 2
			// gives null. A null or empty collection also gives null.
			if ((this.usedSupportPoints != null) && (this.usedSupportPoints.Count > 0))
			{
				if (this.currentPointIndex > -1)
				{
					if (this.usedSupportPoints.Count > this.currentPointIndex + 1)
					{
						return this.usedSupportPoints[this.currentPointIndex + 1];
					}
				}
				else
				{
					return this.usedSupportPoints[0];
				}
			}

			return null;
		}

		/// <summary>
		/// Sets the next point.
		/// </summary>
		private void SetNextPoint()
		{
			VerifiableSupportPoint newNextPoint = GetNextSupportPoint();
			// Raises HasNextPoint only when the next point actually changes.
			if (this.nextPoint != newNextPoint)
			{
				this.nextPoint = newNextPoint;
				OnPropertyChanged("HasNextPoint");
			}
		}

		/// <summary>
		/// Moves the stage and focus to the current point.
		/// </summary>
		private void MoveStageAndFocusToCurrentPoint()
		{
			// Expects a current point; every caller either checks CurrentPoint or nextPoint or has
			// just assigned a non-null point.
			IPositionedRegion supportPoint = CurrentPoint.SupportPoint;
			Point newPosition = supportPoint.CenterPosition;

			// The focus joins the move only when the user option is on and the focus is motorized;
			// otherwise the flag tells the helper to leave Z out.
			bool isZPositionIncluded = (IsZPositionInMoveIncluded && HasMotorizedFocus());

			HardwareSetting moveStageAndFocusHardwareSetting = TilesViewModelHelper.GetMoveStageAndFocusHardwareSetting(newPosition.X, newPosition.Y, supportPoint.Z, isZPositionIncluded);

			ServiceRequest serviceRequest = new ServiceRequest("VerifySupportPointsViewModel", "ApplyParameterCollectionsSync", moveStageAndFocusHardwareSetting.ParameterCollections);

			// Raised before the move starts so the view shows motion. The Completed handler or
			// ResetAllExecuteActions lowers it.
			IsStageFocusMoving = true;
			this.moveToPositionFunction = new HardwareFunction(serviceRequest);
			this.moveToPositionFunction.Name = Localizer.Instance.GetString("VerifySupportPointsViewModel_FunctionNameMoveStageFocus", "Move Stage/Focus");
			// Subscribed before ExecuteAsync, so a fast completion cannot be missed.
			this.moveToPositionFunction.Completed += new EventHandler<Zenlelio.Micro.FunctionCompletedEventArgs>(MoveToPositionFunction_Completed);
			this.moveToPositionFunction.ExecuteAsync();
		}

		/// <summary>
		/// Handles the AutofocusFinished event of the transactedExperimentViewModel control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="Zenlelio.Micro.Devices.AutofocusFinishedEventArgs"/> instance containing the event data.</param>
		private void TransactedExperimentViewModel_AutofocusFinished(object sender, AutofocusFinishedEventArgs e)
		{
			// One-shot: the handler removes itself before acting and clears the warning flag that
			// RunAutofocus may have set.
			transactedExperimentViewModel.AutofocusFinished -= new EventHandler<AutofocusFinishedEventArgs>(TransactedExperimentViewModel_AutofocusFinished);
			transactedExperimentViewModel.ShowAutofocusErrorAsWarning = false;

			switch (this.actionAfterAutofocusCompleted)
			{
				case ActionAfterAutofocusCompleted.SetCurrentZ:
					{
						this.actionAfterAutofocusCompleted = ActionAfterAutofocusCompleted.None;

						// When focus is found, the actual focus position becomes Z and the point
						// is marked verified. When it is not found, the point becomes unverified
						// and its Z stays as it was.
						if (e.FocusFound)
						{
							SetCurrentZForCurrentPoint();
						}
						else
						{
							SetIsVerifiedOnCurrentPoint(false);
						}

						break;
					}
                case ActionAfterAutofocusCompleted.MoveToAllRemainingAndRunAutofocus:
					{
						this.actionAfterAutofocusCompleted = ActionAfterAutofocusCompleted.None;

						if (e.FocusFound)
						{
							SetCurrentZForCurrentPoint();
						}
						else
						{
							SetIsVerifiedOnCurrentPoint(false);
						}

						// The walk continues whether or not focus was found; it ends when
						// MoveToAllRemainingAndRunAutofocus finds no next point.
						MoveToAllRemainingAndRunAutofocus(false);
						break;
					}
			}
		}

		/// <summary>
		/// Handles the Completed event of the MoveToPositionFunction control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="Zenlelio.Micro.FunctionCompletedEventArgs"/> instance containing the event data.</param>
		private void MoveToPositionFunction_Completed(object sender, FunctionCompletedEventArgs e)
		{
			// No result is read from e. Whether the move reached its target is judged from the
			// stage position instead.
			IsStageFocusMoving = false;

			if (this.moveToPositionFunction != null)
			{
				this.moveToPositionFunction.Completed -= new EventHandler<Zenlelio.Micro.FunctionCompletedEventArgs>(MoveToPositionFunction_Completed);
				this.moveToPositionFunction = null;
			}

			switch (this.actionAfterMoveCompleted)
			{
				case ActionAfterMoveCompleted.RunAutofocus:
					{
						this.actionAfterMoveCompleted = ActionAfterMoveCompleted.None;

						// When the stage did not reach the point, autofocus is skipped and a
						// warning is logged, because a focus found at another place would give
						// this point a wrong Z.
						if (IsCurrentPointSameAsCurrentStagePosition)
						{
							RunAutofocus(ActionAfterAutofocusCompleted.None);
						}
						else
						{
							ShowUserWarningIfTargetPositionNotReached();
						}

						break;
					}
				case ActionAfterMoveCompleted.MoveToAllRemainingAndRunAutofocus:
					{
						this.actionAfterMoveCompleted = ActionAfterMoveCompleted.None;

						if (IsCurrentPointSameAsCurrentStagePosition)
						{
							RunAutofocus(ActionAfterAutofocusCompleted.MoveToAllRemainingAndRunAutofocus);
						}
						else
						{
							// An unreachable point is skipped, and the walk moves on to the next
							// point.
							ShowUserWarningIfTargetPositionNotReached();

							MoveToAllRemainingAndRunAutofocus(false);
						}

						break;
					}
			}
		}

		/// <summary>
		/// Handles the PropertyChanged event of the TilesViewModel control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
		private void TilesViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Forwards stage X and Y changes as a change of
			// IsCurrentPointSameAsCurrentStagePosition, so the view updates while the stage moves.
			switch (e.PropertyName)
			{
				case "ActualStagePositionX":
				case "ActualStagePositionY":
					{
						OnPropertyChanged("IsCurrentPointSameAsCurrentStagePosition");
						break;
					}
			}
		}

		/// <summary>
		/// Fills the current points collection with cloned or original support points.
		/// </summary>
		/// <param name="sortedSupportPoints">The sorted support points.</param>
		/// <param name="useClonedSupportPoints">if set to <c>true</c> the support point cloning is used otherwise the original point are uses as used support points.</param>
		private void FillCurrentPointsCollection(IList<IPositionedRegion> sortedSupportPoints, bool useClonedSupportPoints)
		{
			// Expects CurrentVerifyKind to be a kind other than None, because the alias picked
			// here is cleared and filled below.
			SetUsedSupportPointsCollection();

			// New wrappers are gathered in a separate list because the old wrappers must stay in
			// the collection for matching until every new one is built.
			List<VerifiableSupportPoint> newVerifiableSupportPoints = new List<VerifiableSupportPoint>();

			if (sortedSupportPoints != null)
			{
				foreach (IPositionedRegion supportPoint in sortedSupportPoints)
				{
					IPositionedRegion newSupportPoint = useClonedSupportPoints ? ( supportPoint.Clone() as IPositionedRegion ) : supportPoint;
					VerifiableSupportPoint newVerifiableSupportPoint = new VerifiableSupportPoint(newSupportPoint);

					VerifiableSupportPoint matchedSupportPointFromSelection = FindMatchingSupportPoint(supportPoint, this.usedSupportPoints);

					// A verified flag carries over only if Z has not changed since verification,
					// within 0.0001. Example: VerifiedZ 1500 and Z 1500.00005 keep the flag, while
					// Z 1502 drops it.
					if ((matchedSupportPointFromSelection != null) && matchedSupportPointFromSelection.IsVerified && ( Math.Abs(matchedSupportPointFromSelection.VerifiedZ - supportPoint.Z) < 0.0001 ))
					{
						newVerifiableSupportPoint.IsVerified = true;
					}

					newVerifiableSupportPoints.Add(newVerifiableSupportPoint);
				}
			}

			this.usedSupportPoints.Clear();

			foreach (VerifiableSupportPoint newVerifiableSupportPoint in newVerifiableSupportPoints)
			{
				this.usedSupportPoints.Add(newVerifiableSupportPoint);
			}

			// For an empty result, AreAllPointsVerified and CurrentPoint are left as they were.
			if (this.usedSupportPoints.Count > 0)
			{
				UpdateAllPointsVerified();

				// A new wrapper always differs from the old current point, so the setter runs:
				// index 0, with index 1 as next.
				CurrentPoint = this.usedSupportPoints[0];
			}
		}

		/// <summary>
		/// Resets all execute actions.
		/// </summary>
		private void ResetAllExecuteActions()
		{
			// Called before every new user action, so nothing left over from an earlier command
			// runs after it.
			this.actionAfterMoveCompleted = ActionAfterMoveCompleted.None;
			this.actionAfterAutofocusCompleted = ActionAfterAutofocusCompleted.None;

			IsStageFocusMoving = false;

			// Removing a handler that is not attached has no effect on a standard event, so this
			// is safe to call repeatedly.
			this.transactedExperimentViewModel.AutofocusFinished -= new EventHandler<AutofocusFinishedEventArgs>(TransactedExperimentViewModel_AutofocusFinished);
			this.transactedExperimentViewModel.ShowAutofocusErrorAsWarning = false;

			if (this.moveToPositionFunction != null)
			{
				// Once detached, a move that is still running completes without triggering a
				// follow-up or lowering IsStageFocusMoving.
				this.moveToPositionFunction.Completed -= new EventHandler<Zenlelio.Micro.FunctionCompletedEventArgs>(MoveToPositionFunction_Completed);
				this.moveToPositionFunction = null;
			}
		}

		/// <summary>
		/// Determines whether the microscope has a motorized focus.
		/// </summary>
		/// <returns>
		///   <c>true</c> if microscope has a motorized focus; otherwise, <c>false</c>.
		/// </returns>
		private bool HasMotorizedFocus()
		{
			// No focus device gives false; only active motorization counts.
			return (this.tilesViewModel.Focus != null) && (this.tilesViewModel.Focus.Configuration.Motorization == DeviceConfiguration.MotorizationMode.Active);
		}

		/// <summary>
		/// Shows the user warning if target position (stage or focus) not reached.
		/// </summary>
		private void ShowUserWarningIfTargetPositionNotReached()
		{
			// Logs a warning with the target X and Y rounded to whole numbers; no dialog is shown,
			// so a walk can continue.
			LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Warning, Localizer.Instance.GetString("VerifySupportPointsViewModel_WarningNoAutofocusPerformedTitle", "No Autofocus Performed"), Localizer.Instance.GetStringFormat("VerifySupportPointsViewModel_WarningNoAutofocusPerformedMessage", "An autofocus is not performed because the desired stage target position {0:F0}, {1:F0} µm could not be reached.", CurrentPoint.SupportPoint.CenterPosition.X, CurrentPoint.SupportPoint.CenterPosition.Y)));
		}

		#endregion // Private Methods


		#region Enumerations

		/// <summary>
		/// What the move-completed handler does once the stage and focus stop.
		/// </summary>
		private enum ActionAfterMoveCompleted
		{
			None,
			RunAutofocus,
			MoveToAllRemainingAndRunAutofocus
		}

		/// <summary>
		/// What the autofocus-finished handler does with the result.
		/// </summary>
		private enum ActionAfterAutofocusCompleted
		{
			None,
			SetCurrentZ,
			MoveToAllRemainingAndRunAutofocus
		}
	 
		/// <summary>
		/// Read from the offset dialog after it returns true, to choose between all points and the
		/// selected points.
		/// </summary>
		public enum ApplyZOffsetMode 
		{ 
			ApplyToAllPoints,
			ApplyToSelectedPoints
		}

		#endregion // Enumerations
    }
}
