/*
 * Backs the layers panel: it shows the position, size and rotation of the selected graphic
 * elements as single editable numbers. When IsScaled is set, it converts between pixels and
 * calibrated units through the view's X and Y scaling. Each edit is wrapped in start and end state
 * recording on GraphicManipulator. Reads fold the selection into one value and return
 * double.Epsilon when the selection is empty or its members differ. A second group builds the
 * layer collection for an image accessor from subset metadata nodes, document metadata and fixed
 * layers, choosing and activating an ActiveLayer on the way. OnViewDeactivated stores the active
 * layer, and the next OnViewActivated puts it back after rebuilding the layers.
 */
using System;
using Rectangle2D = CyriTix.SubsetBounds;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.ViewModels;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Resources;

namespace Zenlelio.Micro.ViewModels
{
	public partial class LayersViewModel : ExtendedViewModelBase, IFontSelectorData
	{
#pragma warning disable RIE002
		/// <summary>
		/// Selecting an item runs Command.DistributeOverlay immediately. A null item, or one whose
		/// Value is null, is ignored entirely, so the field is never cleared this way.
		/// </summary>
		public MetadataListItem DistributeListItem
		{
			get
			{
				return distributeListItem;
			}

			set
			{
				if ( value != null && value.Value != null )
				{
					distributeListItem = value;

					// Distribution runs before the change notification. Assigning the same
					// non-null item again runs the distribution again, because there is no
					// equality check.
					Command.DistributeOverlay();
					OnPropertyChanged("DistributeListItem");
				}
			}
		}

#pragma warning restore RIE002
		/// <summary>
		/// The font selector's style toggles are always offered here; these six getters are
		/// constant true.
		/// </summary>
		public bool IsBoldVisible
		{
			get
			{
				return true;
			}
		}

		public bool IsItalicVisible
		{
			get
			{
				return true;
			}
		}

		public bool IsUnderlineVisible
		{
			get
			{
				return true;
			}
		}

		public bool IsStrikethroughVisible
		{
			get
			{
				return true;
			}
		}

		public bool IsUppercaseVisible
		{
			get
			{
				return true;
			}
		}

		public bool IsSmallCapsVisible
		{
			get
			{
				return true;
			}
		}

		public bool IsShapeSelectionKept
		{
			get
			{
				return isShapeSelectionKept;
			}

			set
			{
				if ( isShapeSelectionKept != value )
				{
					isShapeSelectionKept = value;
					OnPropertyChanged("IsShapeSelectionKept");
				}
			}
		}

		/// <summary>
		/// Plain flag with no change notification, so bindings see a new value only when they read
		/// it again.
		/// </summary>
		public bool IsUnRedoEnabled
		{
			get
			{
				return isUnRedoEnabled;
			}

			set
			{
				isUnRedoEnabled = value;
			}
		}

		public bool IsBoundingBoxShown
		{
			get
			{
				return isBoundingBoxShown;
			}

			set
			{
				if ( isBoundingBoxShown != value )
				{
					isBoundingBoxShown = value;
					OnPropertyChanged("IsBoundingBoxShown");
				}
			}
		}

		/// <summary>
		/// The value is pushed to every selected element on each set, even when the flag itself is
		/// unchanged. The notification is raised only when the flag really changes.
		/// </summary>
		public bool IsMeasureEnabled
		{
			get
			{
				return isMeasureEnabled;
			}

			set
			{
				if ( SelectedElements != null )
				{
					foreach ( GraphicElement element in SelectedElements )
					{
						element.IsMeasurementVisible = value;
					}
				}
				// The element loop runs first, so a repeated set still resynchronises elements
				// added to the selection since the last change.
				if ( isMeasureEnabled != value )
				{
					isMeasureEnabled = value;
					OnPropertyChanged("IsMeasureEnabled");
				}
			}
		}

		public bool IsBackgroundRoiDefinitionEnabled { get; set; }

		public bool IsScaled
		{
			get
			{
				return isScaled;
			}

			// Hands the change to SendScalingPropertiesChanged rather than raising one
			// notification, since every scaled value below depends on this flag.
			set
			{
				if ( isScaled != value )
				{
					isScaled = value;
					SendScalingPropertiesChanged();
				}
			}
		}

		public bool IsMeasureStopped { get; set; }

		public bool IsShapeDefaultSizeUsed
		{
			get
			{
				return isShapeDefaultSizeUsed;
			}

			set
			{
				isShapeDefaultSizeUsed = value;
			}
		}

		/// <summary>
		/// Gives an empty string when nothing is selected and "pixel" when unscaled. When scaled,
		/// it gives the unit text of the X scaling. If scaling or its formatted value is missing,
		/// the result stays empty.
		/// </summary>
		public string ScaleUnit
		{
			get
			{
				string unit = string.Empty;
				if ( SelectedElements != null && SelectedElements.Count > 0 )
				{
					if ( IsScaled && View.Scaling != null )
					{
						if ( View.Scaling[ImageDimension.X] is DistanceUnitItem scale && scale.FormattedValue != null )
						{
							unit = scale.FormattedValue.UnitText;
						}
					}
					else
					{
						unit = "pixel";
					}
				}
				return unit;
			}
		}

		#region BoundaryFields

		/// <summary>
		/// A single active element reports its own centre. A multi-selection reports the shared
		/// centre only if every member agrees to four decimals. Null, empty or mixed selections
		/// give double.Epsilon.
		/// </summary>
		public double ActiveCenterX
		{

			get
			{
				if ( SelectedElements is null )
				{
					return double.Epsilon;
				}
				if ( SelectedElements.Count == 0 )
				{
					return double.Epsilon;
				}
				// With one selected element but no ActiveElement, control falls to the loop below,
				// which never runs and so returns that element's value.
				if ( SelectedElements.Count == 1 && ActiveElement != null )
				{
					double value = ActiveElement.CenterX;
					// Pixels are multiplied by the X scale, e.g. centre 200 px at 0.5 units per
					// pixel shows as 100.
					if ( IsScaled )
					{
						value *= View.Scaling[ImageDimension.X].FormattedValue.Value;
					}
					return value;
				}
				else
				{
					bool isDiffEncountered = false;
					double firstValue = SelectedElements[0].CenterX;
					double currentValue = double.NaN;

					for ( int i = 1; i < SelectedElements.Count; i++ )
					{
						currentValue = SelectedElements[i].CenterX;
						// Rounding to four decimals lets near-equal values count as the same, e.g.
						// 10.00001 and 10.00004 both round to 10.0000, while 10.0001 and 10.0002
						// differ.
						if ( Math.Round(currentValue, 4) != Math.Round(firstValue, 4) )
						{
							isDiffEncountered = true;
							break;
						}
					}
					if ( !isDiffEncountered )
					{
						if ( IsScaled )
						{
							firstValue *= View.Scaling[ImageDimension.X].FormattedValue.Value;
						}
						return firstValue;

					}
					else
					{
						return double.Epsilon;
					}
				}

			}
			// Applies one centre X to every unprotected selected element, keeping each element's
			// own centre Y.
			set
			{
				bool success = false;
				if ( selectedElements != null )
				{
					// Typed values arrive in displayed units; dividing undoes the getter's
					// scaling, e.g. 100 at 0.5 units per pixel becomes 200 px.
					double newVal = value;
					if ( IsScaled )
					{
						// scaled value inputted from the panel, so we need to un-scale the values
						newVal = value / View.Scaling[ImageDimension.X].FormattedValue.Value;
					}
					if ( GraphicManipulator is not null )
					{
						// Start state is captured before any element moves, and end state after
						// the loop. Both are recorded even when no element changes.
						if ( GraphicManipulator.IsStateChangeRecordEnabled )
						{
							GraphicManipulator.StateChange.EditMode = GraphicEditFlags.Undo;
							GraphicManipulator.RecordStartState(SelectedElements);
						}
					}

					foreach ( GraphicElement element in SelectedElements )
					{
						// Protected elements and those already at the target are skipped, and
						// success stays false when every element is skipped.
						if ( !element.IsProtected && element.CenterX != newVal )
						{
							element.MoveElementToNewCenter(newVal, element.CenterY);
							success = true;
						}
					}

					if ( GraphicManipulator is not null )
					{
						if ( GraphicManipulator.IsStateChangeRecordEnabled )
						{
							GraphicManipulator.StateChange.EditMode = GraphicEditFlags.Undo;
							GraphicManipulator.RecordEndState();
						}
					}
				}
				// Notification is raised only after at least one element actually moved.
				if ( success )
				{
					OnPropertyChanged("ActiveCenterX");
				}
			}
		}

		/// <summary>
		/// True when at least one selected element is unprotected; a null or empty selection gives
		/// false.
		/// </summary>
		public bool ActiveFieldsEnable
		{
			get
			{
				bool isEnabled = false;

				if ( selectedElements != null )
				{
					foreach ( GraphicElement element in SelectedElements )
					{
						if ( !element.IsProtected )
						{
							isEnabled = true;
						}
					}
				}
				return isEnabled;
			}
		}

		/// <summary>
		/// Like ActiveFieldsEnable, but the element must also allow rotation.
		/// </summary>
		public bool ActiveRotationFieldEnable
		{
			get
			{
				bool isEnabled = false;

				if ( selectedElements != null )
				{
					foreach ( GraphicElement element in SelectedElements )
					{
						if ( !element.IsProtected && element.IsRotationEnable )
						{
							isEnabled = true;
						}
					}
				}
				return isEnabled;
			}
		}

		/// <summary>
		/// Same folding as ActiveCenterX, using CenterY and the Y scaling.
		/// </summary>
		public double ActiveCenterY
		{
			get
			{
				if ( SelectedElements is null )
				{
					return double.Epsilon;
				}
				if ( SelectedElements.Count == 0 )
				{
					return double.Epsilon;
				}
				if ( SelectedElements.Count == 1 && ActiveElement != null )
				{
					double value = ActiveElement.CenterY;
					if ( IsScaled )
					{
						value *= View.Scaling[ImageDimension.Y].FormattedValue.Value;
					}
					return value;
				}
				else
				{
					bool isDiffEncountered = false;
					double firstValue = SelectedElements[0].CenterY;
					double currentValue = double.NaN;

					for ( int i = 1; i < SelectedElements.Count; i++ )
					{
						currentValue = SelectedElements[i].CenterY;
						if ( Math.Round(currentValue, 4) != Math.Round(firstValue, 4) )
						{
							isDiffEncountered = true;
							break;
						}
					}
					if ( !isDiffEncountered )
					{
						if ( IsScaled )
						{
							firstValue *= View.Scaling[ImageDimension.Y].FormattedValue.Value;
						}
						return firstValue;

					}
					else
					{
						return double.Epsilon;
					}

				}

			}
			// Mirror of the ActiveCenterX setter for the Y axis; each element keeps its own centre
			// X.
			set
			{
				bool success = false;
				if ( selectedElements != null )
				{
					double newVal = value;
					if ( IsScaled )
					{
						// scaled value inputted from the panel, so we need to un-scale the values
						newVal = value / View.Scaling[ImageDimension.Y].FormattedValue.Value;
					}
					if ( GraphicManipulator is not null )
					{
						if ( GraphicManipulator.IsStateChangeRecordEnabled )
						{
							GraphicManipulator.StateChange.EditMode = GraphicEditFlags.Undo;
							GraphicManipulator.RecordStartState(SelectedElements);
						}
					}

					foreach ( GraphicElement element in SelectedElements )
					{
						if ( !element.IsProtected && element.CenterY != newVal )
						{
							element.MoveElementToNewCenter(element.CenterX, newVal);
							success = true;
						}
					}

					if ( GraphicManipulator is not null )
					{
						if ( GraphicManipulator.IsStateChangeRecordEnabled )
						{
							GraphicManipulator.StateChange.EditMode = GraphicEditFlags.Undo;
							GraphicManipulator.RecordEndState();
						}
					}
				}
				if ( success )
				{
					OnPropertyChanged("ActiveCenterY");
				}
			}
		}

		/// <summary>
		/// Reads DimensionHeight with the same single, shared or double.Epsilon rule as the centre
		/// properties, scaled by Y.
		/// </summary>
		public double ActiveHeight
		{
			get
			{
				if ( SelectedElements is null )
				{
					return double.Epsilon;
				}
				if ( SelectedElements.Count == 0 )
				{
					return double.Epsilon;
				}
				if ( SelectedElements.Count == 1 && ActiveElement != null )
				{
					double value = ActiveElement.DimensionHeight;
					if ( IsScaled )
					{
						value *= View.Scaling[ImageDimension.Y].FormattedValue.Value;
					}
					return value;
				}
				else
				{
					bool isDiffEncountered = false;
					double firstValue = SelectedElements[0].DimensionHeight;
					double currentValue = double.NaN;

					for ( int i = 1; i < SelectedElements.Count; i++ )
					{
						currentValue = SelectedElements[i].DimensionHeight;
						if ( Math.Round(currentValue, 4) != Math.Round(firstValue, 4) )
						{
							isDiffEncountered = true;
							break;
						}
					}
					if ( !isDiffEncountered )
					{
						if ( IsScaled )
						{
							firstValue *= View.Scaling[ImageDimension.Y].FormattedValue.Value;
						}
						return firstValue;

					}
					else
					{
						return double.Epsilon;
					}
				}
			}
			// Resizes each unprotected element to the new height around its current centre,
			// keeping its width. The recording uses the Resize edit mode.
			set
			{
				bool success = false;
				if ( selectedElements != null )
				{
					double newVal = value;
					if ( IsScaled )
					{
						// scaled value inputted from the panel, so we need to un-scale the values
						newVal = value / View.Scaling[ImageDimension.Y].FormattedValue.Value;
					}
					if ( GraphicManipulator is not null )
					{
						if ( GraphicManipulator.IsStateChangeRecordEnabled )
						{
							GraphicManipulator.StateChange.EditMode = GraphicEditFlags.Resize;
							GraphicManipulator.RecordStartState(SelectedElements);
						}
					}

					foreach ( GraphicElement element in SelectedElements )
					{
						if ( !element.IsProtected && element.Height != newVal )
						{
							element.AdjustElementSizeAndCenter(element.CenterX, element.CenterY, element.Width, newVal);
							success = true;
						}
					}

					if ( GraphicManipulator is not null )
					{
						if ( GraphicManipulator.IsStateChangeRecordEnabled )
						{
							GraphicManipulator.StateChange.EditMode = GraphicEditFlags.Resize;
							GraphicManipulator.RecordEndState();
						}
					}
				}
				if ( success )
				{
					OnPropertyChanged("ActiveHeight");
				}
			}
		}

		/// <summary>
		/// Reads DimensionWidth with the same folding rule, scaled by X.
		/// </summary>
		public double ActiveWidth
		{
			get
			{
				if ( SelectedElements is null )
				{
					return double.Epsilon;
				}
				if ( SelectedElements.Count == 0 )
				{
					return double.Epsilon;
				}
				if ( SelectedElements.Count == 1 && ActiveElement != null )
				{
					double value = ActiveElement.DimensionWidth;
					if ( IsScaled )
					{
						value *= View.Scaling[ImageDimension.X].FormattedValue.Value;

					}
					return value;
				}
				else
				{
					bool isDiffEncountered = false;
					double firstValue = SelectedElements[0].DimensionWidth;
					double currentValue = double.NaN;

					for ( int i = 1; i < SelectedElements.Count; i++ )
					{
						currentValue = SelectedElements[i].DimensionWidth;
						if ( Math.Round(currentValue, 4) != Math.Round(firstValue, 4) )
						{
							isDiffEncountered = true;
							break;
						}
					}
					if ( !isDiffEncountered )
					{
						if ( IsScaled )
						{
							firstValue *= View.Scaling[ImageDimension.X].FormattedValue.Value;
						}
						return firstValue;

					}
					else
					{
						return double.Epsilon;
					}
				}
			}
			// Resizes each unprotected element to the new width around its current centre, keeping
			// its height.
			set
			{
				bool success = false;
				if ( selectedElements != null )
				{
					double newVal = value;
					if ( IsScaled )
					{
						// scaled value inputted from the panel, so we need to un-scale the values
						newVal = value / View.Scaling[ImageDimension.X].FormattedValue.Value;
					}
					if ( GraphicManipulator is not null )
					{
						if ( GraphicManipulator.IsStateChangeRecordEnabled )
						{
							GraphicManipulator.StateChange.EditMode = GraphicEditFlags.Resize;
							GraphicManipulator.RecordStartState(SelectedElements);
						}
					}

					foreach ( GraphicElement element in SelectedElements )
					{
						if ( !element.IsProtected && element.Width != newVal )
						{
							element.AdjustElementSizeAndCenter(element.CenterX, element.CenterY, newVal, element.Height);
							success = true;
						}
					}

					if ( GraphicManipulator is not null )
					{
						if ( GraphicManipulator.IsStateChangeRecordEnabled )
						{
							GraphicManipulator.StateChange.EditMode = GraphicEditFlags.Resize;
							GraphicManipulator.RecordEndState();
						}
					}
				}
				if ( success )
				{
					OnPropertyChanged("ActiveWidth");
				}
			}
		}

		/// <summary>
		/// Rotation is never scaled, so the single, shared or double.Epsilon value is passed
		/// through as stored.
		/// </summary>
		public double ActiveRotation
		{
			get
			{
				if ( SelectedElements is null )
				{
					return double.Epsilon;
				}
				if ( SelectedElements.Count == 0 )
				{
					return double.Epsilon;
				}
				if ( SelectedElements.Count == 1 && ActiveElement != null )
				{
					return ActiveElement.DimensionRotation;
				}
				else
				{
					bool isDiffEncountered = false;
					double firstValue = SelectedElements[0].DimensionRotation;
					double currentValue = double.NaN;

					for ( int i = 1; i < SelectedElements.Count; i++ )
					{
						currentValue = SelectedElements[i].DimensionRotation;
						if ( Math.Round(currentValue, 4) != Math.Round(firstValue, 4) )
						{
							isDiffEncountered = true;
							break;
						}
					}
					if ( !isDiffEncountered )
					{
						return firstValue;
					}
					else
					{
						return double.Epsilon;
					}
				}
			}
			// Sets Rotation directly on each unprotected element that allows rotation; others are
			// left alone and do not count toward success.
			set
			{
				bool success = false;
				if ( selectedElements != null )
				{
					if ( GraphicManipulator is not null )
					{
						if ( GraphicManipulator.IsStateChangeRecordEnabled )
						{
							GraphicManipulator.StateChange.EditMode = GraphicEditFlags.Resize;
							GraphicManipulator.RecordStartState(SelectedElements);
						}
					}

					foreach ( GraphicElement element in SelectedElements )
					{
						if ( !element.IsProtected && element.IsRotationEnable && element.Rotation != value )
						{
							element.Rotation = value;
							success = true;
						}
					}

					if ( GraphicManipulator is not null )
					{
						if ( GraphicManipulator.IsStateChangeRecordEnabled )
						{
							GraphicManipulator.StateChange.EditMode = GraphicEditFlags.Resize;
							GraphicManipulator.RecordEndState();
						}
					}
				}
				if ( success )
				{
					OnPropertyChanged("ActiveRotation");
				}
			}
		}

		/// <summary>
		/// Upper and lower limits for the panel's input fields, taken from ImageDocumentBounds and
		/// converted when IsScaled is set.
		/// </summary>
		public double MaxWidth
		{
			get
			{
				Rectangle2D myRct = View.ImageDocumentBounds;
				double size = myRct.GetSize(ImageDimension.X);
				if ( IsScaled )
				{
					size *= View.Scaling[ImageDimension.Y].FormattedValue.Value;
				}
				return size;
			}
		}

		public double MaxHeight
		{
			get
			{
				Rectangle2D myRct = View.ImageDocumentBounds;
				double size = myRct.GetSize(ImageDimension.Y);
				if ( IsScaled )
				{
					size *= View.Scaling[ImageDimension.Y].FormattedValue.Value;
				}
				return size;
			}
		}

		/// <summary>
		/// Right edge is start plus size, e.g. StartX 0 with width 1024 gives 1024.
		/// </summary>
		public double MaxX
		{
			get
			{
				Rectangle2D myRct = View.ImageDocumentBounds;
				double x = myRct.StartX;
				double v = myRct.GetSize(ImageDimension.X);
				double size = x + v;
				if ( IsScaled )
				{
					size *= View.Scaling[ImageDimension.Y].FormattedValue.Value;
				}
				return size;
			}
		}

		public double MaxY
		{
			get
			{
				Rectangle2D myRct = View.ImageDocumentBounds;
				double y = myRct.StartY;
				double v = myRct.GetSize(ImageDimension.Y);
				double size = y + v;
				if ( IsScaled )
				{
					size *= View.Scaling[ImageDimension.Y].FormattedValue.Value;
				}
				return size;
			}
		}

		public double MinX
		{
			get
			{
				Rectangle2D myRct = View.ImageDocumentBounds;
				double x = myRct.StartX;
				if ( IsScaled )
				{
					x *= View.Scaling[ImageDimension.Y].FormattedValue.Value;
				}
				return x;
			}
		}

		public double MinY
		{
			get
			{
				Rectangle2D myRct = View.ImageDocumentBounds;
				double y = myRct.StartY;
				if ( IsScaled )
				{
					y *= View.Scaling[ImageDimension.Y].FormattedValue.Value;
				}
				return y;
			}
		}

		#endregion BoundaryFields

		#region GridFields
		/// <summary>
		/// Created on first read and then reused; it receives this view model as its owner.
		/// </summary>
		public GridViewModel GridViewModel
		{
			get
			{
				if ( gridViewModel == null )
				{
					gridViewModel = new GridViewModel(this);
				}
				return gridViewModel;
			}
		}

		/// <summary>
		/// Plain stored value with no change notification.
		/// </summary>
		public ScalingChangeMode ScalingChangeMode
		{
			get
			{
				return scalingChangeMode;
			}

			set
			{
				scalingChangeMode = value;
			}
		}

		public bool IsGridSelected
		{
			get
			{
				return isGridSelected;
			}

			set
			{
				if ( isGridSelected != value )
				{
					isGridSelected = value;
					OnPropertyChanged("IsGridSelected");
				}
			}
		}

		public bool IsActiveLayerAutomaticSet
		{
			get
			{
				return isActiveLayerAutomaticSet;
			}

			set
			{
				if ( isActiveLayerAutomaticSet != value )
				{
					isActiveLayerAutomaticSet = value;
					OnPropertyChanged("IsActiveLayerAutomaticSet");
				}
			}
		}
		#endregion

		public bool IsGraphicElementLocked
		{
			get
			{
				return isGraphicElementLocked;
			}
			// LockGraphicElements runs only when the value changes. No property notification is
			// raised here.
			set
			{
				if ( isGraphicElementLocked != value )
				{
					isGraphicElementLocked = value;
					LockGraphicElements(isGraphicElementLocked);
				}
			}
		}

		/// <summary>
		/// Does nothing for a null document. Otherwise it makes sure a BleachRegions layer exists,
		/// keeps it out of persistence, and ORs in NonResolvable so its existing flags are kept.
		/// </summary>
		public static void AddBleachRoisLayerInImageMetadata(ImageDocument imageDocument)
		{
			if ( imageDocument is object )
			{
				var bleachRoisLayer = imageDocument.Metadata.Layers.EnsureLayer(GraphicLayerUsage.BleachRois);
				bleachRoisLayer.IsPersistable = false;
				bleachRoisLayer.LayerFlags |= GraphicLayerFlags.NonResolvable;
			}
		}

		/// <summary>
		/// Detaches first, so a second call starts from the same state as the first rather than
		/// adding handlers on top.
		/// </summary>
		public void RegisterEventsHandler()
		{
			UnregisterEventsHandler();
			weakEventHandler?.RegisterToConfigurationManagerEvents();
			RegisterLayersPropertyChangedEvents(Layers);
			RegisterViewPropertyChangedEvents(View);
		}

		public void UnregisterEventsHandler()
		{
			weakEventHandler?.UnregisterFromConfigurationManagerEvents();
			UnregisterLayersPropertyChangedEvents(Layers);
			UnregisterViewPropertyChangedEvents(View);
		}

		/// <summary>
		/// To set the graphics that are switched on / off w.r.t. activation state, when an active layer is switched by user.
		/// </summary>
		public void OnActiveLayerManualChange()
		{
			OnPropertyChanged("BezierGraphicsEnable");
			OnPropertyChanged("TextBoxGraphicsEnable");
			OnPropertyChanged("CircleGraphicsEnable");
			OnPropertyChanged("RectangleGraphicsEnable");
			OnPropertyChanged("RectRoiGraphicsEnable");
			OnPropertyChanged("ArrowGraphicsEnable");
			OnPropertyChanged("ScaleBarGraphicsEnable");
			OnPropertyChanged("CustomGraphics1Enable");
			OnPropertyChanged("CustomGraphics2Enable");
			OnPropertyChanged("CustomGraphics3Enable");
			OnPropertyChanged("CustomGraphics4Enable");
			OnPropertyChanged("CustomGraphics5Enable");
			OnPropertyChanged("CustomGraphics6Enable");
			OnPropertyChanged("CustomGraphics7Enable");
		}

		/// <summary>
		/// Layers are rebuilt first, which may set ActiveLayer. Then any layer saved by
		/// OnViewDeactivated replaces it, and the stored selection is applied again.
		/// </summary>
		public void OnViewActivated(ImageViewModel activeView)
		{
			if ( activeView is not null )
			{
				ResetLayers(activeView.CurrentImageAccessor);
			}
			if ( lastActiveLayer is not null )
			{
				ActiveLayer = lastActiveLayer;
				AdjustSelectedElements(selectedElements);
			}

			// Handlers are attached only when the activated view is the one this model serves.
			if ( activeView == View )
			{
				RegisterEventsHandler();
			}
		}

		/// <summary>
		/// Saving the active layer before detaching lets OnViewActivated restore it later.
		/// </summary>
		public void OnViewDeactivated()
		{
			lastActiveLayer = ActiveLayer;
			UnregisterEventsHandler();
		}

		public void OnFontSelectorPropertyChanged(string propertyName) => OnPropertyChanged(propertyName);

		/// <summary>
		/// Matches the name exactly against CustomGraphics1 to CustomGraphics7. An unknown name or
		/// an unset slot returns null.
		/// </summary>
		public GraphicElement GetCustomGraphicElement(string customGraphics)
		{
			GraphicElement graphicsElement = null;

			if ( customGraphics == "CustomGraphics1" && CustomGraphics1 is not null )
			{
				graphicsElement = CustomGraphics1;
			}
			else if ( customGraphics == "CustomGraphics2" && CustomGraphics2 is not null )
			{
				graphicsElement = CustomGraphics2;
			}
			else if ( customGraphics == "CustomGraphics3" && CustomGraphics3 is not null )
			{
				graphicsElement = CustomGraphics3;
			}
			else if ( customGraphics == "CustomGraphics4" && CustomGraphics4 is not null )
			{
				graphicsElement = CustomGraphics4;
			}
			else if ( customGraphics == "CustomGraphics5" && CustomGraphics5 is not null )
			{
				graphicsElement = CustomGraphics5;
			}
			else if ( customGraphics == "CustomGraphics6" && CustomGraphics6 is not null )
			{
				graphicsElement = CustomGraphics6;
			}
			else if ( customGraphics == "CustomGraphics7" && CustomGraphics7 is not null )
			{
				graphicsElement = CustomGraphics7;
			}
			return graphicsElement;
		}

		/// <summary>
		/// Returns null when there is no element for the name, otherwise that element's Category.
		/// </summary>
		public string GetCustomGraphicsCategory(string customGraphics)
		{
			GraphicElement graphicsElement = GetCustomGraphicElement(customGraphics);
			if ( graphicsElement is null )
			{
				return null;
			}
			return graphicsElement.Category;
		}

		/// <summary>
		/// A null accessor leaves the current layers untouched. The active layer is updated only
		/// when automatic setting is on, and new subset layers are created only when subset
		/// overlays are enabled.
		/// </summary>
		public void ResetLayers(ImageAccessor imageAccessor)
		{
			if ( imageAccessor is not null )
			{
				SetLayers(GetLayersFromImageAccessor(imageAccessor, LayersSource, GraphicLayerUsage.DefaultDrawingLayer.ToString(), isActiveLayerAutomaticSet, SubsetOverlayViewModel.IsSubsetOverlayEnabled));
			}
		}

		/// <summary>
		/// Gets the layers for the imageAccessor from the current layers source and sets the ActiveLayer.
		/// Missing subset layers are created.
		/// </summary>
		/// <param name="imageAccessor"> imageAccessor to be searched for layers.</param>
		/// <returns> The layers for the subsets, containing the imageAccessor</returns>
		public GraphicLayerCollection GetLayersFromImageAccessor(ImageAccessor imageAccessor)
		{
			// This overload always updates the active layer and creates missing subset layers,
			// using the default drawing layer usage.
			return GetLayersFromImageAccessor(imageAccessor, LayersSource, GraphicLayerUsage.DefaultDrawingLayer.ToString(), true, true);
		}
		/// <summary>
		/// Gets the layers for the imageAccessor from subset metadata, document metadata and fixed layers,
		/// depending on the given layers source, and optionally sets the ActiveLayer.
		/// </summary>
		/// <param name="imageAccessor"> imageAccessor to be searched for layers.</param>
		/// <param name="layersSource"> The source for the layers.</param>
		/// <param name="newActiveLayerUsage"> The layer usage to look for; also the name of a layer that has to be created.</param>
		/// <param name="updateActiveLayer"> true to update active layer; false otherwise.</param>
		/// <param name="createNewSubsetLayers"> true to create subset layers, if none exist.</param>
		/// <returns> The layers for the subsets, containing the imageAccessor</returns>
		public GraphicLayerCollection GetLayersFromImageAccessor(ImageAccessor imageAccessor, GraphicLayersSource layersSource,
			string newActiveLayerUsage, bool updateActiveLayer, bool createNewSubsetLayers = false)
		{
			// Sources are read in a fixed order: subset, document, fixed. The first non-null
			// collection becomes the result, and later ones are merged into that same instance.
			GraphicLayerCollection layerCollection = null;
			if ( layersSource.HasFlag(GraphicLayersSource.ImageSubsetMetadata) )
			{
				layerCollection = GetSubsetLayers(imageAccessor, newActiveLayerUsage, updateActiveLayer, createNewSubsetLayers);
			}
			if ( layersSource.HasFlag(GraphicLayersSource.DocumentMetadata) )
			{
				// With updateActiveLayer set, this call runs after the subset lookup, so the
				// document layer replaces any active layer chosen from a subset.
				var documentLayers = GetDocumentLayers(imageAccessor, updateActiveLayer, newActiveLayerUsage);
				if ( layerCollection is null )
				{
					layerCollection = documentLayers;
				}
				else
				{
					if ( documentLayers is not null )
					{
						layerCollection.Merge(documentLayers);
					}
				}
			}
			if ( layersSource.HasFlag(GraphicLayersSource.FixedLayer) )
			{
				// FixedLayers is read once into a local so that the null check and the merge use
				// the same value.
				var fixedLayers = FixedLayers;
				if ( layerCollection is null )
				{
					layerCollection = fixedLayers;
				}
				else
				{
					if ( fixedLayers is not null )
					{
						layerCollection.Merge(fixedLayers);
					}
				}
			}
			return layerCollection;
		}

		public GraphicLayerCollection GetDocumentLayers(ImageAccessor imageAccessor, bool updateActiveLayer, string newActiveLayerUsage)
		{
			// Returns null for a missing accessor or a container that is not an ImageDocument.
			if ( imageAccessor is null || !( imageAccessor.Container is ImageDocument ) )
			{
				return null;
			}
			var imageDocument = imageAccessor.Container as ImageDocument;
			// EnsureLayer yields a layer for the usage. An empty name is filled with the usage
			// string, e.g. "DefaultDrawingLayer".
			var oldActiveLayer = imageDocument.Metadata.Layers.EnsureLayer(newActiveLayerUsage);
			if ( string.IsNullOrEmpty(oldActiveLayer.Name) )
			{
				oldActiveLayer.Name = newActiveLayerUsage;
			}
			if ( updateActiveLayer )
			{
				ActiveLayer = oldActiveLayer;
			}
			// Returns the document's own layer collection, not a copy made here.
			var layerCollection = imageDocument.Metadata.Layers;
			if ( updateActiveLayer )
			{
				ActiveLayer.Active = true;
			}

			return layerCollection;
		}

		public GraphicLayerCollection GetSubsetLayers(ImageAccessor imageAccessor, string newActiveLayerUsage, bool updateActiveLayer, bool createNewSubsetLayers = false)
		{
			// Returns null for a missing accessor or a container that is not an ImageDocument.
			if ( imageAccessor is null || !( imageAccessor.Container is ImageDocument ) )
			{
				return null;
			}
			var imageDocument = imageAccessor.Container as ImageDocument;
			GraphicLayerCollection subsetLayerCollection = null;
			// Nodes come from the accessor's bounds. Every node that has layers contributes them
			// to a new collection built here.
			var metadataNodeCollection = imageDocument.Metadata.MetadataNodes.GetSubset(imageAccessor.Bounds);
			GraphicLayer subsetLayer = null;
			foreach ( ImageMetadataNode currentMetadataNode in metadataNodeCollection )
			{
				if ( currentMetadataNode.HasLayers )
				{
					if ( subsetLayerCollection is null )
					{
						subsetLayerCollection = new GraphicLayerCollection();
					}
					subsetLayerCollection.Merge(currentMetadataNode.Layers);
					// Reassigned for each node with a matching layer, so the match from the last
					// such node wins, and a node without a match keeps an earlier match.
					subsetLayer = currentMetadataNode.Layers.FindFirstLayer(newActiveLayerUsage) ?? subsetLayer;
				}
			}
			if ( subsetLayer is not null )
			{
				if ( updateActiveLayer )
				{
					ActiveLayer = subsetLayer;
				}
			}
			else if ( createNewSubsetLayers ) //create new subset layers (in case of overlays being dropped)
			{
				// With no matching layer, a new metadata node is added for the accessor's bounds
				// and given a layer of the requested usage. This creation runs only when
				// createNewSubsetLayers is true.
				var newNode = new ImageMetadataNode(imageAccessor.Bounds);
				imageDocument.Metadata.MetadataNodes.Add(newNode);
				subsetLayer = newNode.Layers.EnsureLayer(newActiveLayerUsage);
				if ( subsetLayerCollection is null )
				{
					subsetLayerCollection = new GraphicLayerCollection();
				}
				subsetLayerCollection.Merge(subsetLayer);
				if ( updateActiveLayer )
				{
					ActiveLayer = subsetLayer;
				}
			}
			// If no layer was found or created, ActiveLayer keeps its earlier value, and that
			// layer is the one flagged active.
			if ( updateActiveLayer )
			{
				ActiveLayer.Active = true;
			}
			return subsetLayerCollection;

		}

		/// <summary>
		/// Scans Layers in order and returns the first whose elements contain the given element. It
		/// returns null if there are no layers or no match.
		/// </summary>
		public GraphicLayer GetHostLayer(GraphicElement element)
		{
			if ( Layers != null )
			{
				foreach ( GraphicLayer currLayer in Layers )
				{
					if ( currLayer.Elements.Contains(element) )
					{
						return currLayer;
					}
				}
			}
			return null;
		}
	}
}
