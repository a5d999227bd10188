/*
 * Drives a WPF two-dimensional image view: it renders the current plane through the display
 * setting, an optional plugin and X/Y mirroring, and exposes the state and commands for the
 * preview rectangle, overlay tools, clipboard copy, slide label and scaling wizard.
 * RecalcVisualCore sizes a RenderPanel in image pixels. RenderCore hands off to
 * RenderWithDisplaySetting, which draws either the whole image at scale 1 or only the viewport and
 * records the choice in fullSizeRendered, so zoom and viewport changes repaint only when needed.
 * Most overlay commands set OperationMode and forward to Overlay.Command. Burn-in runs
 * asynchronously and publishes its output when it completes.
 */
using Zenlelio.Micro;
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;

using Zenlelio.Micro.Application;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Graphics;
using CyriTix.View;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace CyriTix.ViewModels
{
	/// <summary>
	/// This class defines a ViewModel for 2D images derived from ImageViewModel.
	/// </summary>
	[DataContextEntry("Image2dViewModel")]
	public class Image2dViewModel : ImageViewModel
	{
		#region Constants

		/// <summary>
		/// Dimension of viewport that tiles or slides can have before navigation zoom tools are shown.
		/// </summary>
		private const int NavigatorZoomToolsThreshold = 2500;

		#endregion

		#region Fields

		/// <summary>
		/// Created by the first RecalcVisualCore call and reused afterwards; it stays null until
		/// then, which is why OnZoomChanged checks it before setting its layout transform.
		/// </summary>
		private RenderPanel renderPanel;

		/// <summary>
		/// True after the last render drew the whole image at scale 1; OnZoomChanged and
		/// OnViewportChanged then skip InvalidateVisual because the drawn bitmap already covers any
		/// viewport.
		/// </summary>
		private bool fullSizeRendered;

		private bool showTileBoundaries;		
		private bool isPreviewOpaque = true;			
		private bool isPreviewVisible;
		private bool isPreviewSplitMode;
		private bool isPreviewRunning;
		private bool isPreviewActive;
		private Brush previewBrush;
		private Rect previewRect;
		private Effect effect;
		private Effect viewEffect;
		private ImageSource bitmap;
		private bool isNavigationZoomEnabled = true;
		private bool isScalingWizardVisible;
		private ScalingWizard scalingWizard;
		/// <summary>
		/// Backing delegate for PreviewRefreshRequested; the custom accessors replace it by
		/// compare-and-exchange, and CalculatePreview invokes a local copy of it.
		/// </summary>
		private EventHandler<PreviewUpdateEventArgs> previewRefreshRequested;
		private bool isSwitchToSplitViewOnDoubleClickEnabled;
		private BitmapSource slideLabelBitmap;
		/// <summary>
		/// Last bitmap a plugin produced, drawn again when the plugin yields none; OnPluginChanged
		/// clears it so the output of a previous plugin is never shown for a new one.
		/// </summary>
		private BitmapSource pluginBitmapStore;
		/// <summary>
		/// Mirror flags read by MirrorTransformScaleX/Y and by the viewport clipping in
		/// RenderWithDisplaySetting.
		/// </summary>
		private bool isMirrorXApplied;
		private bool isMirrorYApplied;

		#endregion Fields

		#region Events

		/// <summary>
		/// Subscriptions change without a lock: each accessor builds a new combined delegate from
		/// the value it read and publishes it with Interlocked.CompareExchange. If another thread
		/// replaced the field in between, it retries, so no concurrent add or remove is lost.
		/// </summary>
		public event EventHandler<PreviewUpdateEventArgs> PreviewRefreshRequested
		{
			add
			{
				EventHandler<PreviewUpdateEventArgs> prev;
				EventHandler<PreviewUpdateEventArgs> curr = previewRefreshRequested;
				do
				{
					prev = curr;
					EventHandler<PreviewUpdateEventArgs> next = (EventHandler<PreviewUpdateEventArgs>)Delegate.Combine(prev, value);
					curr = System.Threading.Interlocked.CompareExchange(ref previewRefreshRequested, next, prev);
				} while (curr != prev);
			}
			remove
			{
				EventHandler<PreviewUpdateEventArgs> prev;
				EventHandler<PreviewUpdateEventArgs> curr = previewRefreshRequested;
				do
				{
					prev = curr;
					EventHandler<PreviewUpdateEventArgs> next = (EventHandler<PreviewUpdateEventArgs>)Delegate.Remove(prev, value);
					curr = System.Threading.Interlocked.CompareExchange(ref previewRefreshRequested, next, prev);
				} while (curr != prev);
			}
		}

		#endregion Events

		#region Properties

		public bool IsPreviewRunning
		{
			get
			{
				return isPreviewRunning;
			}
			set
			{
				if (isPreviewRunning != value)
				{
					isPreviewRunning = value;
					OnPropertyChanged("IsPreviewRunning");
				}
			}
		}

		public bool IsPreviewActive
		{
			get
			{
				return isPreviewActive;
			}
			set
			{
				// Unlike the neighbouring preview flags, this setter raises PropertyChanged even
				// when the value is unchanged.
				isPreviewActive = value;
				OnPropertyChanged("IsPreviewActive");
			}
		}

		public bool IsPreviewVisible
		{
			get
			{
				return isPreviewVisible;
			}
			set
			{
				if (value != isPreviewVisible)
				{
					isPreviewVisible = value;
					OnPropertyChanged("IsPreviewVisible");
				}
			}
		}

		/// <summary>
		/// This property defines whether the 2D view is viewed with or without split configurator bars.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is in split mode; otherwise, <c>false</c>.
		/// </value>
		public bool IsPreviewSplitMode
		{
			get
			{
				return isPreviewSplitMode;
			}
			set
			{
				if (value != isPreviewSplitMode)
				{
					isPreviewSplitMode = value;
					OnPropertyChanged("IsPreviewSplitMode");
				}
			}
		}

		/// <summary>
		/// This property defines the rectangle that is moved around the preview
		/// image in the preview mode.
		/// </summary>
		public Rect PreviewRect
		{
			get
			{
				return previewRect;
			}
			set
			{
				if (previewRect != value)
				{
					previewRect = value;
					OnPropertyChanged("PreviewRect");
				}
			}
		}

		/// <summary>
		/// This property defines the brush that is used to draw the preview rectangle border.
		/// </summary>
		public Brush PreviewBrush
		{
			get
			{
				return previewBrush;
			}
			set
			{
				if (previewBrush != value)
				{
					previewBrush = value;
					OnPropertyChanged("PreviewBrush");
				}
			}
		}

		public bool IsPreviewOpaque
		{
			get
			{
				return isPreviewOpaque;
			}
			set
			{
				// PreviewCanvasOpacity is derived from this flag, so its change is announced too;
				// both notifications fire even when the value is unchanged.
				isPreviewOpaque = value;
				OnPropertyChanged("IsPreviewOpaque");
				OnPropertyChanged("PreviewCanvasOpacity");
			}
		}

		public double PreviewCanvasOpacity
		{
			get
			{
				// An opaque preview is drawn at full opacity, otherwise at half.
				return isPreviewOpaque ? 1.0 : 0.5;
			}
		}

		/// <summary>
		/// This property defines the extracted image data array and is passed to the image data
		/// bound WPF Control.
		/// </summary>
		/// <value>The bitmap.</value>
		public ImageSource Bitmap
		{
			get
			{
				return bitmap;
			}

			set
			{
				bitmap = value;
				OnPropertyChanged("Bitmap");
			}
		}

		public bool IsActivateBleachROIVisible
		{
			get
			{
				return !Overlay.IsOverlaySelected;
			}
		}

		public bool ShowTileBoundaries
		{
			get
			{
				return showTileBoundaries;
			}

			set
			{
				if (showTileBoundaries != value)
				{
					showTileBoundaries = value;
					// The visual is invalidated so that the next render adds or removes the tile
					// boundaries.
					InvalidateVisual();
					OnPropertyChanged("ShowTileBoundaries");
				}
			}
		}

		/// <summary>
		/// Gets or sets the effect.
		/// For example, is used to display the Camera Near Focus image.
		/// </summary>
		/// <value>The effect.</value>
		public Effect Effect
		{
			get
			{
				return effect;
			}

			set
			{
				if (effect != value)
				{
					effect = value;
					OnPropertyChanged("Effect");
				}
			}
		}

		/// <summary>
		/// Gets or sets the flag to determine whether an 'UnsharpMask' effect is to be applied or not.
		/// </summary>
		/// <value>The flag to determine whether an 'UnsharpMask' effect is to be applied or not.</value>
		/// <remarks>
		/// Currently, applies only to the Image2dView. This effect is not added to the image processing pipeline but "attached" to the displayed image instead.
		/// </remarks>
		public bool SharpenDisplay
		{
			get
			{
				// Sharpening exists only as ViewEffect being non-null, so any other effect
				// assigned to ViewEffect also reads as true here.
				return ViewEffect != null;
			}

			set
			{
				// True assigns a fresh SharpenEffect, replacing whatever ViewEffect held; false
				// clears ViewEffect whatever it held.
				ViewEffect = value ? new SharpenEffect() : null;
				OnPropertyChanged("SharpenDisplay");
			}
		}

		/// <summary>
		/// Gets or sets additional display effect.
		/// </summary>
		/// <value>The display effects.</value>
		public Effect ViewEffect
		{
			get
			{
				return viewEffect;
			}
			set
			{
				viewEffect = value;
				OnPropertyChanged("ViewEffect");
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether scaling menu is visible.
		/// </summary>
		/// <value><c>true</c> if ScalingWizard Menu is visible; otherwise, <c>false</c>.</value>
		public bool IsScalingWizardVisible
		{
			get
			{
				return isScalingWizardVisible;
			}
			set
			{
				// Work is done only on a real transition. Closing restores selection mode and
				// detaches the wizard's handlers; opening switches to line drawing and attaches
				// them. Setting the current value again only re-raises PropertyChanged.
				if (!value && isScalingWizardVisible == true)
				{
					ScalingWizard.ShapeCategory = ScalingWizard.ShapeCategories.SingleLineGraphics;
					this.OperationMode = ViewOperationModes.OverlaySelect;
					this.Overlay.Command.SetModeDrawOverlaySelect();
					this.scalingWizard.Closing(this.Overlay);
					// Detaching both handlers here matters because opening subscribes them again;
					// without it, each reopening would add another Close and PropertyChanged
					// subscription.
					ScalingWizard.Close -= new EventHandler(ScalingWizard_Close);
					this.Overlay.PropertyChanged -= this.ScalingWizard.OnOverlayPropertyChanged;
				}
				else if (value && isScalingWizardVisible == false)
				{
					this.OperationMode = ViewOperationModes.OverlayDraw;
					this.Overlay.Command.SetModeDrawOverlayLine();
					this.Overlay.IsShapeSelectionKept = false;

					// The wizard is created once and reused. Initialize runs on every opening, so
					// the wizard starts from the current Scaling, image accessor and overlay.
					if (this.ScalingWizard == null)
					{
						this.ScalingWizard = new ScalingWizard();
					}

					this.ScalingWizard.Initialize(this.Scaling, this.CurrentImageAccessor, this.Overlay);
					this.ScalingWizard.Close += new EventHandler(ScalingWizard_Close);
					this.Overlay.PropertyChanged += this.ScalingWizard.OnOverlayPropertyChanged;
				}

				this.isScalingWizardVisible = value;
				this.OnPropertyChanged("IsScalingWizardVisible");
			}
		}

		/// <summary>
		/// Gets or sets the scaling wizard.
		/// </summary>
		/// <value>The scaling wizard.</value>
		public ScalingWizard ScalingWizard
		{
			get
			{
				return this.scalingWizard;
			}

			set
			{
				this.scalingWizard = value;
			}
		}

		/// <summary>
		/// Get or sets a value indicating wether the 2d-view should act as navigation zoom and pan target.
		/// </summary>
		public bool IsNavigationZoomEnabled
		{
			get { return isNavigationZoomEnabled; }
			set
			{
				if (isNavigationZoomEnabled != value)
				{
					isNavigationZoomEnabled = value;
					OnPropertyChanged("IsNavigationZoomEnabled");
				}
			}
		}

		public bool IsSwitchToSplitViewOnDoubleClickEnabled
		{
			get
			{
				return isSwitchToSplitViewOnDoubleClickEnabled;
			}
			set
			{
				if (isSwitchToSplitViewOnDoubleClickEnabled != value)
				{
					isSwitchToSplitViewOnDoubleClickEnabled = value;
					OnPropertyChanged("IsSwitchToSplitViewOnDoubleClickEnabled");
				}
			}
		}

		public bool IsSlideLabelAvailable
		{
			get { return slideLabelBitmap != null; }
		}

		public BitmapSource SlideLabelBitmap
		{
			get
			{
				return this.slideLabelBitmap;
			}
			set
			{
				if (this.slideLabelBitmap != value)
				{
					this.slideLabelBitmap = value;
					this.OnPropertyChanged("SlideLabelBitmap");
					this.OnPropertyChanged("IsSlideLabelAvailable");
				}
			}
		}

		public bool IsMirrorXApplied
		{
			get { return isMirrorXApplied; }
			set
			{
				if (isMirrorXApplied != value)
				{
					isMirrorXApplied = value;
					OnPropertyChanged("IsMirrorXApplied");
					OnPropertyChanged("MirrorTransformScaleX");
					InvalidateVisual();
				}
			}
		}

		public bool IsMirrorYApplied
		{
			get { return isMirrorYApplied; }
			set
			{
				if (isMirrorYApplied != value)
				{
					isMirrorYApplied = value;
					OnPropertyChanged("IsMirrorYApplied");
					OnPropertyChanged("MirrorTransformScaleY");
					InvalidateVisual();
				}
			}
		}

		public double MirrorTransformScaleX
		{
			// Yields -1 to flip and 1 to keep, as factors for a scale transform; the matching
			// Is…Applied setters announce these properties.
			get { return isMirrorXApplied ? -1 : 1; }
		}

		public double MirrorTransformScaleY
		{
			get { return isMirrorYApplied ? -1 : 1; }
		}

		/// <summary>
		/// Navigator zoom tools (buttons, slider) are available for tiled or large non-tiled documents only.
		/// </summary>
		public bool AreNavigatorZoomToolsAvailable
		{
			get
			{
				// Example: 3000 x 1000 pixels exceeds 2500 in X and returns true. 2000 x 2000
				// returns false unless the bounds are tiles. Data that is not an ImageDocument
				// returns false.
				var imageDoc = Data as ImageDocument;
				return imageDoc != null && (imageDoc.Bounds.SizeX > NavigatorZoomToolsThreshold || 
					imageDoc.Bounds.SizeY > NavigatorZoomToolsThreshold || imageDoc.Bounds.IsTiles);
			}
		}

		/// <summary>
		/// Gets the IsChecked value for SetModeDrawOverlayScaleBar.
		/// </summary>
		public bool IsCheckedSetModeDrawOverlayScaleBar
		{
			// Toggle states are derived from the overlay command's next shape category; selection
			// mode is the one with no category.
			get { return Overlay.Command.NextNewShapeCategory == "ScaleBarGraphics"; }
		}

		/// <summary>
		/// Gets the IsChecked value for SetModeDrawOverlaySelect.
		/// </summary>
		public bool IsCheckedSetModeDrawOverlaySelect
		{
			get { return Overlay.Command.NextNewShapeCategory == null; }
		}

		public bool IsCheckedSetModeDrawOverlayGrid
		{
			get { return Overlay.GridViewModel.IsGridShown; }
		}

		public bool CanCopy
		{
			get { return true; }
		}

		public bool CanCut
		{
			get { return Overlay.Command.CanCut(); }
		}

		public bool CanMerge
		{
			get { return Overlay.Command.CanMerge(); }
		}

		public bool CanDelete
		{
			get { return Overlay.Command.CanDelete(); }
		}

		public bool CanPaste
		{
			get
			{
				try
				{
					// Non-empty text counts only when it starts with the graphic collection tag,
					// so ordinary text disables paste; with no text, any data object enables it. A
					// COMException from the clipboard makes the answer false instead of letting
					// the getter throw.
					string str = Clipboard.GetText();
					if (!string.IsNullOrEmpty(str))
					{
						if (str.StartsWith("<GraphicElementCollection>"))
						{
							return true;
						}

						return false;
					}

					if (Clipboard.GetDataObject() != null)
					{
						return true;
					}

					return false;
				}
				catch (System.Runtime.InteropServices.COMException)
				{
					return false;
				}
			}
		}

		public bool CanFormatOverlay
		{
			get
			{
				// Formatting needs at least one selected element and an overlay that allows the
				// attributes of the selection to change.
				if (!Overlay.CanElementsAttributeChange(Overlay.SelectedElements))
				{
					return false;
				}

				return CanExecuteCommand(1);
			}
		}

		public bool CanFormatViewportScaleBar
		{
			get { return true; }
		}

		public bool CanSendToBack
		{
			get { return CanExecuteCommand(1); }
		}

		public bool CanBringToFront
		{
			get { return CanExecuteCommand(1); }
		}

		public bool CanSendBackward
		{
			get { return CanExecuteCommand(1); }
		}

		public bool CanBringForeward
		{
			get { return CanExecuteCommand(1); }
		}

		public bool CanGroupOverlay
		{
			get
			{
				// Grouping needs two or more selected elements that are not already one group: any
				// element with a negative GroupId, or two different non-negative ids, returns
				// true. Example: ids 3, 3, 3 return false; ids 3, 5 or 3, -1 return true; one
				// selected element always returns false.
				if (Overlay != null && Overlay.SelectedElements != null && Overlay.SelectedElements.Count > 1)
				{
					int groupId = -1;
					foreach (GraphicElement element in Overlay.SelectedElements)
					{
						if (element.GroupId < 0)
						{
							// No group
							return true;
						}
						else
						{
							if (groupId < 0)
							{
								groupId = element.GroupId;
							}
							else
							{
								if (groupId != element.GroupId)
								{
									return true;
								}
							}
						}
					}
				}

				return false;
			}
		}

		public bool CanUngroupOverlay
		{
			get
			{
				if (Overlay != null && Overlay.SelectedElements != null && Overlay.SelectedElements.Count > 0)
				{
					foreach (GraphicElement element in Overlay.SelectedElements)
					{
						// Any selected element that belongs to a group makes ungrouping possible.
						if (element.GroupId >= 0)
						{
							return true;
						}
					}
				}

				return false;
			}
		}

		public bool CanAlignOverlay
		{
			// Aligning needs at least two selected elements and distributing at least three,
			// through the same count check the ordering commands use with one.
			get { return CanExecuteCommand(2); }
		}

		public bool CanDistributeOverlay
		{
			get { return CanExecuteCommand(3); }
		}

		public bool CanShowCrossHairs
		{
			get
			{
				if (Overlay != null)
				{
					// Show and hide are offered only when a cross-hairs element exists; with
					// Visibility.Hidden neither is enabled.
					GraphicElement crossHairs = Overlay.FindFirstGraphicElement("CrossHairsGraphics");
					if (crossHairs != null && crossHairs.Visibility == Visibility.Collapsed)
					{
						return true;
					}
				}

				return false;
			}
		}

		public bool CanHideCrossHairs
		{
			get
			{
				if (Overlay != null)
				{
					GraphicElement crossHairs = Overlay.FindFirstGraphicElement("CrossHairsGraphics");
					if (crossHairs != null && crossHairs.Visibility == Visibility.Visible)
					{
						return true;
					}
				}

				return false;
			}
		}

		public bool CanShowBoundingBox
		{
			get
			{
				// Both bounding-box checks need an active layer with elements; they then differ
				// only in the current bounding-box state, so exactly one of show and hide is
				// enabled.
				if (Overlay != null && Overlay.ActiveLayer != null && Overlay.ActiveLayer.Elements.Count > 0 &&
					!Overlay.IsBoundingBoxShown)
				{
					return true;
				}

				return false;
			}
		}

		public bool CanHideBoundingBox
		{
			get
			{
				if (Overlay != null && Overlay.ActiveLayer != null && Overlay.ActiveLayer.Elements.Count > 0 &&
					Overlay.IsBoundingBoxShown)
				{
					return true;
				}

				return false;
			}
		}

		public bool CanSaveGraphics
		{
			get
			{
				if (Overlay != null && Overlay.ActiveLayer.Elements != null && Overlay.ActiveLayer.Elements.Count >= 1)
				{
					return true;
				}

				return false;
			}
		}

		public bool CanDefineROI
		{
			get { return CanSetModeDrawOverlay("RectRoiGraphics"); }
		}

		public bool CanCopyCurrentView
		{
			get { return Data != null; }
		}

		public bool CanSetModeDrawOverlayGrid
		{
			get { return CanSetModeDrawOverlay("GridGraphics"); }
		}

		public bool CanSetModeDrawOverlayLine
		{
			get { return CanSetModeDrawOverlay("LineGraphics"); }
		}

		public bool CanSetModeDrawOverlayAlignedRectangle
		{
			get { return CanSetModeDrawOverlay("RectangleGraphics"); }
		}

		public bool CanSetModeDrawOverlayArrow
		{
			get { return CanSetModeDrawOverlay("ArrowGraphics"); }
		}

		public bool CanSetModeDrawOverlayBezier
		{
			get { return CanSetModeDrawOverlay("BezierGraphics"); }
		}

		public bool CanSetModeDrawOverlayScaleBar
		{
			get { return CanSetModeDrawOverlay("ScaleBarGraphics"); }
		}

		public bool CanSetModeDrawOverlayText
		{
			get { return CanSetModeDrawOverlay("TextBoxGraphics"); }
		}

		public bool CanSetModeDrawOverlayOutline
		{
			get { return CanSetModeDrawOverlay("PolygonGraphics"); }
		}

		public bool CanSetModeDrawOverlayCurve
		{
			get { return CanSetModeDrawOverlay("PolylineGraphics"); }
		}

		public bool CanSetModeDrawOverlayEllipse
		{
			get { return CanSetModeDrawOverlay("EllipseGraphics"); }
		}

		public bool CanSetModeDrawOverlayEvents
		{
			get { return CanSetModeDrawOverlay("EventsGraphics"); }
		}

		public bool CanSetModeDrawOverlayMarker
		{
			get { return CanSetModeDrawOverlay("MarkerGraphics"); }
		}

		public bool CanSetModeDrawOverlayProfile
		{
			get { return CanSetModeDrawOverlay("ProfileGraphics"); }
		}

		public bool CanSetModeDrawOverlayRectangleProfile
		{
			get { return CanSetModeDrawOverlay("RectangleProfileGraphics"); }
		}

		public bool CanSetModeDrawOverlayCoordinateSystem
		{
			get { return CanSetModeDrawOverlay("CoordinateSystemGraphics"); }
		}

		public bool CanSetModeDrawOverlayActiveContour
		{
			get { return CanSetModeDrawOverlay("ActiveContourGraphics"); }
		}

		public bool CanSetModeDrawOverlayActiveOutline
		{
			get { return CanSetModeDrawOverlay("ActivePolygonGraphics"); }
		}

		public bool CanSetModeDrawOverlayActiveCurve
		{
			get { return CanSetModeDrawOverlay("ActivePolylineGraphics"); }
		}

		public bool CanSetModeDrawOverlayPointsRelative
		{
			get { return CanSetModeDrawOverlay("PointsRelativeGraphics"); }
		}

		public bool CanSetModeDrawOverlayLength
		{
			get { return CanSetModeDrawOverlay("LengthGraphics"); }
		}

		public bool CanSetModeDrawOverlayDistance
		{
			get { return CanSetModeDrawOverlay("DistanceGraphics"); }
		}

		public bool CanSetModeDrawOverlayMultipleDistance
		{
			get { return CanSetModeDrawOverlay("MultiDistanceGraphics"); }
		}

		public bool CanSetModeDrawOverlayTiltRectangle
		{
			get { return CanSetModeDrawOverlay("TiltRectangleGraphics"); }
		}

		public bool CanSetModeDrawOverlayInOutCircle
		{
			get { return CanSetModeDrawOverlay("InOutCircleGraphics"); }
		}

		public bool CanSetModeDrawOverlayCircle
		{
			get { return CanSetModeDrawOverlay("CircleGraphics"); }
		}

		public bool CanSetModeDrawOverlayOutInCircle
		{
			get { return CanSetModeDrawOverlay("OutInCircleGraphics"); }
		}

		public bool CanSetModeDrawOverlayPointsCircle
		{
			get { return CanSetModeDrawOverlay("PointsCircleGraphics"); }
		}

		public bool CanSetModeDrawOverlayCaliper
		{
			get { return CanSetModeDrawOverlay("CaliperGraphics"); }
		}

		public bool CanSetModeDrawOverlayMultipleCalipers
		{
			get { return CanSetModeDrawOverlay("MultiCaliperGraphics"); }
		}

		public bool CanSetModeDrawOverlayOutlineSpline
		{
			get { return CanSetModeDrawOverlay("BezierGraphics"); }
		}

		public bool CanSetModeDrawOverlayMultiplePolygons
		{
			get { return CanSetModeDrawOverlay("MultiPolygonGraphics"); }
		}

		public bool CanSetModeDrawOverlayCurveSpline
		{
			get { return CanSetModeDrawOverlay("OpenBezierGraphics"); }
		}

		public bool CanSetModeDrawOverlayConnectedAngle
		{
			get { return CanSetModeDrawOverlay("ConnectedAngleGraphics"); }
		}

		public bool CanSetModeDrawOverlayDisconnectedAngle
		{
			get { return CanSetModeDrawOverlay("DisconnectedAngleGraphics"); }
		}

		public bool CanSetModeDrawOverlayRelativeTime
		{
			get { return CanSetModeDrawOverlay("FrequentAnnotationsGraphics"); }
		}

		public bool CanSetModeDrawOverlayRelativeFocus
		{
			get { return CanSetModeDrawOverlay("FrequentAnnotationsGraphics"); }
		}

		public bool CanSetModeDrawOverlayAcquisitionTime
		{
			get { return CanSetModeDrawOverlay("FrequentAnnotationsGraphics"); }
		}

		public bool CanSetModeDrawOverlayFocusPosition
		{
			get { return CanSetModeDrawOverlay("FrequentAnnotationsGraphics"); }
		}

		public bool CanSetModeDrawOverlayChannelName
		{
			get { return CanSetModeDrawOverlay("FrequentAnnotationsGraphics"); }
		}

		public bool CanSetModeDrawOverlaySceneContainerName
		{
			get { return CanSetModeDrawOverlay("FrequentAnnotationsGraphics"); }
		}

		public bool CanSetModeDrawOverlayExposureTime
		{
			get { return CanSetModeDrawOverlay("FrequentAnnotationsGraphics"); }
		}

		public bool CanSetModeDrawOverlayCustomFrequentAnnotation
		{
			get { return CanSetModeDrawOverlay("FrequentAnnotationsGraphics"); }
		}

		public bool CanUseAsBackgroundROI
		{
			get { return Overlay.Command.CanUseAsBackgroundROI(); }
		}

		public GraphicLayer RegionsLayer
		{
			get { return Overlay.Layers.EnsureLayer("Regions"); }
		}

		#endregion Properties

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="Image2dViewModel"/> class.
		/// </summary>
		public Image2dViewModel(): base(true)
		{
			this.AllowFollowAcquisition = true;

			// Navigator is among the initial capabilities; SetCanShowNavigator adds or removes it
			// later.
			this.SetCapabilities(ViewCapabilities.ZoomRectangle |
				ViewCapabilities.Pan | ViewCapabilities.ChangeInterpolation |
				ViewCapabilities.PickPixelValues | ViewCapabilities.RangeIndicator |
				ViewCapabilities.Navigator | ViewCapabilities.MergeAnnotations | ViewCapabilities.SplitAnnotations |
				ViewCapabilities.CutAnnotations);

			this.UsesVisual = false;
		}

		#endregion Constructor

		#region Methods

		public bool CanSetModeDrawOverlay(string category)
		{
			bool value = false;
			// A tool is allowed only if the active layer accepts its category and, when
			// EnabledTools is set, the category appears in it between pipe characters. The
			// delimiters keep LineGraphics from matching inside a list that holds only
			// PolylineGraphics. A null EnabledTools allows every available category.
			if (Overlay.ActiveLayerAvailableElementsContains(category))
			{
				if (this.EnabledTools == null)
				{
					value = true;
				}
				else
				{
					value = this.EnabledTools.Contains("|" + category + "|");
				}
			}

			return value;
		}

		public object ReadPixel(int positionX, int positionY)
		{
			// Returns "-" when no image accessor exists and "--" for positions outside the
			// accessor bounds, so callers get a placeholder string instead of pixel data.
			if (CurrentImageAccessor == null)
			{
				return "-";
			}

			SubsetBounds bounds = CurrentImageAccessor.Bounds;
			if (positionX < bounds.StartX || positionX >= bounds.StartX + bounds.SizeX ||
				positionY < bounds.StartY || positionY >= bounds.StartY + bounds.SizeY)
			{
				// -- hintergrundfarbe
				return "--";
			}

			PixelInfoGroup result = new PixelInfoGroup();

			// Display channels are counted from zero, while accessor channels start at StartC, so
			// c is offset: with StartC 2, the first display channel reads accessor channel 2. Only
			// selected channels contribute, and a plugin, when present, supplies the value instead
			// of the raw pixel.
			int startC = ImageAccessorBounds.StartC;
			int countC = DisplaySetting.Channels.Count;
			for (int c = 0; c < countC; c++)
			{
				ChannelSetting channel = DisplaySetting.Channels[c];
				if (channel.IsSelected)
				{
					object pixelValue;
					ImageAccessor pixelAccessor = CurrentImageAccessor.CreateAccessor(new SubsetBounds { StartC = c + startC, SizeC = 1 });
					if (Plugin != null)
					{
						pixelValue = Plugin.ReadPixel(pixelAccessor, positionX, positionY);
					}
					else
					{
						pixelValue = pixelAccessor.ReadPixel(new SubsetBounds(positionX, positionY, 1, 1));
					}

					result.Add(new PixelInfo(pixelValue, channel));

				}
			}

			return result;
		}

		public void DefineROI()
		{
			Overlay.Command.DefineROI();
		}

		public void SelectROI()
		{
			Overlay.Command.SelectROI();
		}

		public void CopyROI()
		{
			Overlay.Command.CopyROI(Data as ImageDocument);
		}

		public void CopyCurrentView()
		{
			Overlay.Command.CopyCurrentView(this, Data as ImageDocument);
		}

		public void DeleteROI()
		{
			Overlay.Command.DeleteROI();
			// DeleteROI, Delete, Undo and Redo mark the document modified; the other overlay
			// commands here do not.
			SetDocumentModified();
		}

		public void SetModeDrawOverlaySelect()
		{
			// Each mode method sets OperationMode first and then picks the matching tool on the
			// overlay command.
			OperationMode = ViewOperationModes.OverlaySelect;
			Overlay.Command.SetModeDrawOverlaySelect();
		}

		public void SetModeDrawOverlayLine()
		{
			OperationMode = ViewOperationModes.OverlayDraw;
			Overlay.Command.SetModeDrawOverlayLine();
		}

		public void SetModeTestAddRegionsRenderer()
		{
			this.OperationMode = ViewOperationModes.OverlayDraw;
			this.Overlay.Command.SetModeTestAddRegionsRenderer();
		}

		public void SetModeDrawOverlayAlignedRectangle()
		{
			this.OperationMode = ViewOperationModes.OverlayDraw;
			Overlay.Command.SetModeDrawOverlayAlignedRectangle();
		}

		public void SetModeDrawOverlayArrow()
		{
			this.OperationMode = ViewOperationModes.OverlayDraw;
			Overlay.Command.SetModeDrawOverlayArrowGraphics();
		}

		public void SetModeDrawOverlayBezier()
		{
			this.OperationMode = ViewOperationModes.OverlayDraw;
			Overlay.Command.SetModeDrawOverlayBezier();
		}

		public void SetModeDrawOverlayScaleBar()
		{
			// Unlike the other drawing modes, scale bar mode leaves OperationMode unchanged.
			Overlay.Command.SetModeDrawOverlayScaleBar();
		}

		public void SetModeDrawOverlayText()
		{
			OperationMode = ViewOperationModes.OverlayDraw;
			Overlay.Command.SetModeDrawOverlayText();
		}

		public void SetModeDrawOverlayOutline()
		{
			OperationMode = ViewOperationModes.OverlayDraw;
			Overlay.Command.SetModeDrawOverlayOutline();
		}

		public void SetModeDrawOverlayCurve()
		{
			OperationMode = ViewOperationModes.OverlayDraw;
			Overlay.Command.SetModeDrawOverlayCurve();
		}

		public void SetModeDrawOverlayEllipse()
		{
			OperationMode = ViewOperationModes.OverlayDraw;
			Overlay.Command.SetModeDrawOverlayEllipse();
		}

		public void SetModeDrawOverlayGrid()
		{
			// The grid is a toggle rather than a drawing tool: it leaves the view in selection
			// mode and shows or hides the grid according to its current state.
			OperationMode = ViewOperationModes.OverlaySelect;

			if (Overlay.GridViewModel.IsGridShown)
			{
				HideGrid();
			}
			else
			{
				ShowGrid();
			}
		}

		public void ShowGrid()
		{
			Overlay.Command.ShowGrid();
			// The action is recorded only while the recorder runs, as a ScriptOnlyAction without a
			// document, after the command has been executed.
			if (Recorder.Instance.IsRecording == true)
			{
				RecordedAction record = new RecordedAction("OverlayCommandShowGrid", RecordedActionType.ScriptOnlyAction, null);
				Recorder.Instance.TryRecordAction(record);
			}
		}

		public void HideGrid()
		{
			Overlay.Command.HideGrid();
			if (Recorder.Instance.IsRecording == true)
			{
				RecordedAction record = new RecordedAction("OverlayCommandHideGrid", RecordedActionType.ScriptOnlyAction, null);
				Recorder.Instance.TryRecordAction(record);
			}
		}

		public void SetModeDrawOverlayEvents()
		{
			OperationMode = ViewOperationModes.OverlayDraw;
			Overlay.Command.SetModeDrawOverlayEvents();
		}

		public void SetModeDrawOverlayMarker()
		{
			OperationMode = ViewOperationModes.OverlayDraw;
			Overlay.Command.SetModeDrawOverlayMarker();
		}

		public void SetModeDrawOverlayProfile()
		{
			OperationMode = ViewOperationModes.OverlayDraw;
			Overlay.Command.SetModeDrawOverlayProfile();
		}

		public void SetModeDrawOverlayRectangleProfile()
		{
			OperationMode = ViewOperationModes.OverlayDraw;
			Overlay.Command.SetModeDrawOverlayRectangleProfile();
		}

		public void SetModeDrawOverlayCoordinateSystem()
		{
			OperationMode = ViewOperationModes.OverlayDraw;
			Overlay.Command.SetModeDrawOverlayCoordinateSystem();
		}

		public void SetModeDrawOverlayActiveContour()
		{
			OperationMode = ViewOperationModes.OverlayDraw;
			Overlay.Command.SetModeDrawOverlayActiveContour();
		}

		public void SetModeDrawOverlayActiveOutline()
		{
			OperationMode = ViewOperationModes.OverlayDraw;
			Overlay.Command.SetModeDrawOverlayActiveOutline();
		}

		public void SetModeDrawOverlayActiveCurve()
		{
			OperationMode = ViewOperationModes.OverlayDraw;
			Overlay.Command.SetModeDrawOverlayActiveCurve();
		}

		public void SetModeDrawOverlayPointsRelative()
		{
			OperationMode = ViewOperationModes.OverlayDraw;
			Overlay.Command.SetModeDrawOverlayPointsRelative();
		}

		public void SetModeDrawOverlayRelativeTime()
		{
			// These annotation modes do not change OperationMode; they clear the selection, then
			// set the overlay's data source and the FrequentAnnotationsGraphics category for the
			// next shape. Here the source is the relative image time.
			Overlay.SelectedElements.Clear();
			Overlay.DataSource = "ImageRelativeTime";
			Overlay.NextNewShapeCategory = "FrequentAnnotationsGraphics";
		}

		public void SetModeDrawOverlayRelativeFocus()
		{
			Overlay.SelectedElements.Clear();
			Overlay.DataSource = "ImageRelFocusPosition";
			Overlay.NextNewShapeCategory = "FrequentAnnotationsGraphics";
		}

		public void SetModeDrawOverlayAcquisitionTime()
		{
			Overlay.SelectedElements.Clear();
			Overlay.DataSource = "AcquisitionTime";
			Overlay.NextNewShapeCategory = "FrequentAnnotationsGraphics";
		}

		public void SetModeDrawOverlayFocusPosition()
		{
			Overlay.SelectedElements.Clear();
			Overlay.DataSource = "FocusPosition";
			Overlay.NextNewShapeCategory = "FrequentAnnotationsGraphics";
		}

		public void SetModeDrawOverlayChannelName()
		{
			Overlay.SelectedElements.Clear();
			Overlay.DataSource = "MultiChannelName";
			Overlay.NextNewShapeCategory = "FrequentAnnotationsGraphics";
		}

		public void SetModeDrawOverlaySceneContainerName()
		{
			Overlay.SelectedElements.Clear();
			// Unlike the other annotation modes, the data source here is a metadata path rather
			// than a plain name.
			Overlay.DataSource = @"Metadata/Information/Image/Dimensions/S/Scenes[current]/Shape/Name";
			Overlay.NextNewShapeCategory = "FrequentAnnotationsGraphics";
		}

		public void SetModeDrawOverlayExposureTime()
		{
			Overlay.SelectedElements.Clear();
			Overlay.DataSource = "ExposureTime";
			Overlay.NextNewShapeCategory = "FrequentAnnotationsGraphics";
		}

		public void SetModeDrawOverlayCustomFrequentAnnotation()
		{
			// Only this annotation mode checks SelectedElements for null, and it also makes the
			// overlay format chooser visible.
			if (Overlay.SelectedElements != null)
			{
				Overlay.SelectedElements.Clear();
			}
			IsOverlayFormatChooserVisible = true;
			Overlay.DataSource = "CustomFrequentAnnotation";
			Overlay.NextNewShapeCategory = "FrequentAnnotationsGraphics";
			Overlay.DataSource = "...";
		}

		public void GroupOverlay()
		{
			Overlay.Command.GroupOverlay();
		}

		public void UngroupOverlay()
		{
			Overlay.Command.UngroupOverlay();
		}

		public void Delete()
		{
			Overlay.Command.Delete();
			SetDocumentModified();
		}

		public void SendBackward()
		{
			Overlay.Command.SendBackward();
		}

		public void BringToFront()
		{
			Overlay.Command.BringToFront();
		}

		public void BringForeward()
		{
			Overlay.Command.BringForeward();
		}

		public void SendToBack()
		{
			Overlay.Command.SendToBack();
		}

		public void Select()
		{
			SetModeDrawOverlaySelect();
		}

		public void Cut()
		{
			// Cut is Copy followed by Delete, so it also marks the document modified.
			Copy();
			Delete();
		}

		public void Copy()
		{
			// check if shapes are selected. Otherwise use wpf "copy region as seen" operation
			if (Overlay.Command.CanCopy())
			{
				Overlay.Command.Copy();
			}
			else
			{
				// The image is rendered through a temporary view model that shares this document
				// and gets the dimensions through an XML round trip. It shows the same plane while
				// this view's viewport and zoom stay untouched.
				Image2dViewModel viewModel = new Image2dViewModel();
				viewModel.Data = this.Data;
				viewModel.Dimensions.LoadFromXmlString(Dimensions.GetXmlString("tmp"));

				DrawingVisual drawingVisual = new DrawingVisual();
				double scale = 1D;

				SubsetBounds bounds = this.ImageAccessorBounds;
				// if needed, limit the size of the area to copy to 3000x3000 pixels
				// otherwise the clipboard might run out of memory
				const int maxSize = 3000;
				// Example: 6000 x 4000 gives scaleX 0.5 and scaleY 0.75, so scale is 0.5 and the
				// bitmap is 3000 x 2000. A 1000 x 800 image keeps scale 1 because the outer
				// Math.Min caps it. A zero size gives an infinite ratio, scale stays 1, and the
				// zero size returns below without touching the clipboard.
				double scaleX = (double)maxSize / bounds.SizeX;
				double scaleY = (double)maxSize / bounds.SizeY;
				scale = Math.Min(scale, Math.Min(scaleX, scaleY));

				int sizeX = (int)(bounds.SizeX * scale);
				int sizeY = (int)(bounds.SizeY * scale);
				if ((sizeX == 0) || (sizeY == 0))
				{
					return;
				}

				if (scale < 1.0)
				{
					// The user is informed only when the copy was reduced.
					String message = String.Format("Size {0:N0} x {1:N0} reduced to {2:N0} x {3:N0} for clipboard copy operation",
						bounds.SizeX, bounds.SizeY, sizeX, sizeY);
					LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Information, message));
				}

				using (DrawingContext drawingContext = drawingVisual.RenderOpen())
				{
					// One scale transform covers both the image and the overlay layers, keeping
					// annotations aligned with the pixels, and the Pop below matches this push.
					// The temporary model's Data is cleared once it has rendered.
					drawingContext.PushTransform(new System.Windows.Media.ScaleTransform(scale, scale));
					RenderContext renderContext = new RenderContext() { Scale = scale };
					viewModel.Viewport = new Rect(bounds.StartX, bounds.StartY, bounds.SizeX, bounds.SizeY);
					viewModel.Render(drawingContext, renderContext);
					viewModel.Data = null;

					IVisualizeGraphicElement renderLayers = Overlay.Layers;
					if (renderLayers != null)
					{
						renderLayers.Render(drawingContext, renderContext);
					}

					drawingContext.Pop();
				}

				// At 96 dpi one device-independent unit is one pixel, so the bitmap is exactly
				// sizeX by sizeY pixels; freezing makes it read-only before it goes to the
				// clipboard.
				RenderTargetBitmap bitmap = new RenderTargetBitmap(sizeX, sizeY, 96, 96, PixelFormats.Pbgra32);
				bitmap.Render(drawingVisual);
				bitmap.Freeze();

				Clipboard.SetImage(bitmap);
			}
		}

		public void Paste()
		{
			Overlay.Command.Paste();
		}

		public void Undo()
		{
			Overlay.Command.Undo();
			SetDocumentModified();
		}

		public void Redo()
		{
			Overlay.Command.Redo();
			SetDocumentModified();
		}

		public void SetModeDrawOverlayLength()
		{
			OperationMode = ViewOperationModes.OverlayDraw;
			Overlay.Command.SetModeDrawOverlayLength();
		}

		public void SetModeDrawOverlayDistance()
		{
			OperationMode = ViewOperationModes.OverlayDraw;
			Overlay.Command.SetModeDrawOverlayDistance();
		}

		public void SetModeDrawOverlayMultipleDistance()
		{
			OperationMode = ViewOperationModes.OverlayDraw;
			Overlay.Command.SetModeDrawOverlayMultipleDistance();
		}

		public void SetModeDrawOverlayTiltRectangle()
		{
			OperationMode = ViewOperationModes.OverlayDraw;
			Overlay.Command.SetModeDrawOverlayTiltRectangle();
		}

		public void SetModeDrawOverlayInOutCircle()
		{
			OperationMode = ViewOperationModes.OverlayDraw;
			Overlay.Command.SetModeDrawOverlayInOutCircle();
		}

		public void SetModeDrawOverlayCircle()
		{
			OperationMode = ViewOperationModes.OverlayDraw;
			Overlay.Command.SetModeDrawOverlayCircle();
		}

		public void SetModeDrawOverlayOutInCircle()
		{
			OperationMode = ViewOperationModes.OverlayDraw;
			Overlay.Command.SetModeDrawOverlayOutInCircle();
		}

		public void SetModeDrawOverlayPointsCircle()
		{
			OperationMode = ViewOperationModes.OverlayDraw;
			Overlay.Command.SetModeDrawOverlayPointsCircle();
		}

		public void SetModeDrawOverlayTiltEllipse()
		{
			OperationMode = ViewOperationModes.OverlayDraw;
			Overlay.Command.SetModeDrawOverlayTiltEllipse();
		}

		public void SetModeDrawOverlayCaliper()
		{
			OperationMode = ViewOperationModes.OverlayDraw;
			Overlay.Command.SetModeDrawOverlayCaliper();
		}

		public void SetModeDrawOverlayMultipleCalipers()
		{
			OperationMode = ViewOperationModes.OverlayDraw;
			Overlay.Command.SetModeDrawOverlayMultipleCalipers();
		}

		public void SetModeDrawOverlayOutlineSpline()
		{
			OperationMode = ViewOperationModes.OverlayDraw;
			Overlay.Command.SetModeDrawOverlayOutlineSpline();
		}

		public void SetModeDrawOverlayMultiplePolygons()
		{
			OperationMode = ViewOperationModes.OverlayDraw;
			Overlay.Command.SetModeDrawOverlayMultiplePolygons();
		}

		public void SetModeDrawOverlayCurveSpline()
		{
			OperationMode = ViewOperationModes.OverlayDraw;
			Overlay.Command.SetModeDrawOverlayCurveSpline();
		}

		public void SetModeDrawOverlayConnectedAngle()
		{
			OperationMode = ViewOperationModes.OverlayDraw;
			Overlay.Command.SetModeDrawOverlayConnectedAngle();
		}

		public void SetModeDrawOverlayDisconnectedAngle()
		{
			OperationMode = ViewOperationModes.OverlayDraw;
			Overlay.Command.SetModeDrawOverlayDisconnectedAngle();
		}

		public void StartEditPoints()
		{
			Overlay.Command.StartEditPoints();
		}

		public void Merge()
		{
			Overlay.Command.Merge();
		}

		public void EndEditPoints()
		{
			Overlay.Command.EndEditPoints();
		}

		public void AddPoint()
		{
			Overlay.Command.AddPoint();
		}

		public void DeletePoint()
		{
			Overlay.Command.DeletePoint();
		}

		public void AlignOverlay()
		{
			Overlay.Command.AlignOverlay();
		}

		public void AlignOverlayLeft()
		{
			Overlay.Command.AlignOverlayLeft();
		}

		public void AlignOverlayCenter()
		{
			Overlay.Command.AlignOverlayCenter();
		}

		public void AlignOverlayRight()
		{
			Overlay.Command.AlignOverlayRight();
		}

		public void AlignOverlayTop()
		{
			Overlay.Command.AlignOverlayTop();
		}

		public void AlignOverlayMiddle()
		{
			Overlay.Command.AlignOverlayMiddle();
		}

		public void AlignOverlayBottom()
		{
			Overlay.Command.AlignOverlayBottom();
		}

		public void DistributeOverlay()
		{
			Overlay.Command.DistributeOverlay();
		}

		public void DistributeOverlayHorizontally()
		{
			Overlay.Command.DistributeOverlayHorizontally();
		}

		public void DistributeOverlayVertically()
		{
			Overlay.Command.DistributeOverlayVertically();
		}

		public void FormatOverlay()
		{
			Overlay.Command.FormatOverlay();
		}

		public void FormatViewportScaleBar()
		{
			GraphicElementCollection elementsCopy = new GraphicElementCollection();
			// Iterating a copy lets each element be removed from SelectedElements without altering
			// the collection being enumerated.
			Overlay.SelectedElements.CopyTo(elementsCopy);

			// unselect the selected graphic element of the viewport that should be formated
			foreach (GraphicElement element in elementsCopy)
			{
				Overlay.SelectedElements.Remove(element);
			}

			Overlay.Layers.EnsureLayer("Viewport");

			Overlay.View.IsOverlayFormatChooserVisible = true;
		}

		public void ShowBoundingBox()
		{
			Overlay.IsBoundingBoxShown = true;
			// Recorded the same way as ShowGrid, so a script made while recording repeats the
			// bounding-box change.
			if (Recorder.Instance.IsRecording == true)
			{
				RecordedAction record = new RecordedAction("OverlayCommandShowBoundingBox", RecordedActionType.ScriptOnlyAction, null);
				Recorder.Instance.TryRecordAction(record);
			}
		}

		public void HideBoundingBox()
		{
			Overlay.IsBoundingBoxShown = false;
			if (Recorder.Instance.IsRecording == true)
			{
				RecordedAction record = new RecordedAction("OverlayCommandHideBoundingBox", RecordedActionType.ScriptOnlyAction, null);
				Recorder.Instance.TryRecordAction(record);
			}
		}

		public void ShowCrossHairs()
		{
			Overlay.Command.ShowCrossHairs();
		}

		public void HideCrossHairs()
		{
			Overlay.Command.HideCrossHairs();
		}

		public void EnableMeasure()
		{
			Overlay.IsMeasureEnabled = true;
		}

		public void DisableMeasure()
		{
			Overlay.IsMeasureEnabled = false;
		}

		public void SaveScaling()
		{
			// ScalingWizard is created only when the wizard is first opened, unless it is assigned
			// through its setter.
			this.ScalingWizard.SaveScaling();
		}

		public void DrawScaleBarGraphics()
		{
			Overlay.Command.SetModeDrawOverlayScaleBar();
		}

		public void SaveGraphics()
		{
			Overlay.Command.SaveGraphics();
		}

		public void LoadGraphics()
		{
			Overlay.Command.LoadGraphics();
		}

		public void SaveGrid()
		{
			Overlay.Command.SaveGrid();
		}

		public void LoadGrid()
		{
			Overlay.Command.LoadGrid();
		}

		public void CustomizeGraphics()
		{
			Overlay.Command.CustomizeGraphics();
		}

		public void SetAsDefault()
		{
			Overlay.Command.SetAsDefault();
		}

		public void CopyToCustomGraphics()
		{
			Overlay.Command.CopyToCustomGraphics();
		}

		public void ResetDefaultGraphics()
		{
			Overlay.Command.ResetDefaultGraphics();
		}

		public void UseAsBackgroundROI()
		{
			Overlay.Command.UseAsBackgroundROI();
		}

		/// <summary>
		/// Burns the in annotations.
		/// </summary>
		public void BurnInAnnotations()
		{
			// Only ImageDocument data can be burned in; other data is ignored.
			ImageDocument input = Data as ImageDocument;
			if (input == null)
			{
				return;
			}

			// The output document is created here and handed to the function, so the recorded
			// action below can refer to it even though it is filled asynchronously;
			// OnBurnInAnnotationCompleted publishes it.
			ImageDocument output = new ImageDocument();

			BurnInAnnotation bia = new BurnInAnnotation();
			bia.Input = input;
			bia.Output = output;
			// The output keeps the input's pixel type and is produced with this view's current
			// display setting.
			bia.PixelType = input.PixelType;
			bia.DisplaySetting = DisplaySetting;

			bia.Completed += new EventHandler<FunctionCompletedEventArgs>(this.OnBurnInAnnotationCompleted);
			bia.ExecuteAsync();

			if (Recorder.Instance.IsRecording)
			{
				RecordedAction ra = new RecordedAction("BurnInAnnotations", RecordedActionType.ScriptOnlyAction, input);
				ra.Parameters.Add(new Pair<string, object>("OutputImage", output));
				Recorder.Instance.TryRecordAction(ra);
			}
		}

		/// <summary>
		/// Determines whether the 2D view model shows a navigator button.
		/// </summary>
		/// <param name="canShowNavigator">True if this Imag2DViewModel needs to show a navigator.</param>
		public void SetCanShowNavigator(bool canShowNavigator)
		{
			if (canShowNavigator)
			{
				this.AddCapabilities(ViewCapabilities.Navigator);
			}
			else
			{
				this.RemoveCapabilities(ViewCapabilities.Navigator);
			}

			// CanShowNavigator is announced even when the capability was already in that state.
			this.OnPropertyChanged("CanShowNavigator");
		}

		/// <summary>
		/// Calculates the preview.
		/// </summary>
		/// <param name="parameter">The parameter.</param>
		public void CalculatePreview(object parameter)
		{
			// Does nothing without subscribers. The parameter must be a boxed Rect: another type
			// throws InvalidCastException, and null throws NullReferenceException on unboxing.
			// Left, top, width and height are passed on unchanged.
			EventHandler<PreviewUpdateEventArgs> handler = previewRefreshRequested;
			if (handler != null)
			{
				Rect rect = (Rect)parameter;
				PreviewUpdateEventArgs args = new PreviewUpdateEventArgs(rect.Left, rect.Top, rect.Width, rect.Height);
				handler(this, args);
			}
		}

		/// <summary>
		/// Returns the rendered bitmap of the document.
		/// </summary>
		public BitmapSource GetRenderBitmapSource(SubsetBounds bounds, DisplaySetting displaySetting, double scale)
		{
			// The plugin is initialised before it is consulted. When there is no plugin, or it
			// returns null, the document's own accessor renders the bitmap, so null comes back
			// when Data is not an ImageDocument or that accessor also yields nothing.
			InitializePlugin();

			ImageDocument document = Data as ImageDocument;
			if (document == null)
			{
				return null;
			}

			BitmapSource result = null;

			if (Plugin != null)
			{
				ImageAccessor imageAccessor = document.CreateAccessor();
				result = Plugin.GetBitmapSource(imageAccessor, bounds, displaySetting, scale, true);
			}

			if (result == null)
			{
				ImageAccessor imageAccessor = document.CreateAccessor();
				result = imageAccessor.GetBitmapSource(bounds, displaySetting, scale);
			}

			return result;
		}

		public ImageAccessor GetRenderImageAccessor()
		{
			// Same fallback order: the plugin's accessor for the current bounds first, otherwise
			// CurrentImageAccessor.
			InitializePlugin();

			ImageAccessor result = null;

			if (Plugin != null)
			{
				result = Plugin.GetRenderImageAccessor(ImageAccessorBounds);
			}

			if (result == null)
			{
				result = CurrentImageAccessor;
			}

			return result;
		}

		protected override void RecalcVisualCore()
		{
			if (renderPanel == null)
			{
				// The panel reaches this model only through a WeakReference, so it does not keep
				// the model alive; it is sized in image pixels to the accessor bounds and
				// invalidated to repaint.
				renderPanel = new RenderPanel(new WeakReference(this));
			}

			renderPanel.Width = ImageAccessorBounds.SizeX;
			renderPanel.Height = ImageAccessorBounds.SizeY;
			SetVisual(renderPanel);
			renderPanel.Invalidate();
		}

		protected override void OnDataChanged(object oldData, object newData)
		{
			base.OnDataChanged(oldData, newData);

			// The slide label follows every Data change; it is cleared when the new data is not an
			// ImageDocument or has no label attachment.
			this.UpdateSlideLabelBitmap(newData as ImageDocument);
			OnPropertyChanged("AreZoomToolsAvailableInNavigator");
		}

		protected override void OnDocDataChanged()
		{
			ImageDocument document = (Data as ImageDocument);
			if (document == null)
			{
				return;
			}

			// Example: StartZ 0 and SizeZ 11 select plane 5; StartZ 10 and SizeZ 4 select plane
			// 12.
			if (document.Bounds.IsZStack)
			{
				// show the middle plane of the z-stack
				int middleOfZStack = document.Bounds.StartZ + (document.Bounds.SizeZ / 2);
				ViewAspect.SetCurrentIndex(ImageDimension.Z, middleOfZStack);
			}

			OnPropertyChanged("AreZoomToolsAvailableInNavigator");
		}

		protected override void OnPluginChanged()
		{
			base.OnPluginChanged();
			pluginBitmapStore = null;
		}

		protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
		{
			this.RenderWithDisplaySetting(drawingContext, renderContext, DisplaySetting);
		}

		protected virtual void RenderWithDisplaySetting(DrawingContext drawingContext, RenderContext renderContext, DisplaySetting renderDisplaySetting)
		{
			if (renderDisplaySetting == null)
			{
				return;
			}

			// The view's viewport is narrowed to the render context's viewport when one is given,
			// so a caller can request a sub-area.
			Rect viewport = this.Viewport;
			if (!renderContext.Viewport.IsEmpty)
			{
				viewport.Intersect(renderContext.Viewport);
			}

			ImageAccessor imageAccessor = GetRenderImageAccessor();
			if (imageAccessor != null && imageAccessor.Bounds.SizeX > 0 && imageAccessor.Bounds.SizeY > 0)
			{
				double scale = renderContext.Scale;
				// Bounds are cloned because they are intersected with the clip below, which must
				// not alter the accessor's own bounds; startX and startY keep the accessor origin
				// for placing the bitmap.
				SubsetBounds bounds = imageAccessor.Bounds.Clone();

				int startX = ImageAccessorBounds.StartX;
				int startY = ImageAccessorBounds.StartY;

				double scaleX = 1.0;
				double scaleY = 1.0;

				if (Plugin != null)
				{
					imageAccessor = Plugin.GetRenderImageAccessor(CurrentImageAccessor, bounds);
				}

				BitmapSource bitmapSource = null;
				if (imageAccessor != null)
				{
					// Adding 1.5 before truncating widens the clip over partly visible edge
					// pixels: a width of 100.0 becomes 101, and 100.6 becomes 102.
					SubsetBounds clipBounds = new SubsetBounds((int)viewport.Left, (int)viewport.Top, (int)(viewport.Width + 1.5), (int)(viewport.Height + 1.5));

					// Images over one million pixels, or half a million with more than one
					// channel, are rendered only in the visible area; the long product avoids int
					// overflow. Example: 2000 x 1000 with one channel (2,000,000) renders the
					// viewport; 900 x 900 (810,000) renders the whole image at scale 1.
					int maxNoFullSizeRenderingSize = 1000000;
					if (CurrentImageAccessor.Bounds.SizeC > 1)
					{
						maxNoFullSizeRenderingSize = 500000;
					}

					if (scale > 0.0 && (renderContext.ForceViewportRendering || (((long)bounds.SizeX) * bounds.SizeY > maxNoFullSizeRenderingSize)))
					{
						if (this.isMirrorXApplied)
						{
							// With mirroring, the visible area maps to the opposite side of the
							// image, so the clip is reflected. With accessor StartX 0 and document
							// width 1000, a clip at 100 with width 200 becomes StartX 1000 - 300 =
							// 700.
							clipBounds.StartX = 2 * ImageAccessorBounds.StartX + ImageDocumentBounds.SizeX - (clipBounds.StartX + clipBounds.SizeX);
						}

						if (this.isMirrorYApplied)
						{
							clipBounds.StartY = 2 * ImageAccessorBounds.StartY + ImageDocumentBounds.SizeY - (clipBounds.StartY + clipBounds.SizeY);
						}

						bounds.Intersect(clipBounds);
						fullSizeRendered = false;
					}
					else if (!renderContext.DisableFullSizeRendering)
					{
						// A full-size render ignores the viewport and draws at scale 1. When
						// full-size rendering is disabled for a small image, the whole bounds are
						// drawn at the context scale and fullSizeRendered keeps its previous
						// value.
						scale = 1.0;
						fullSizeRendered = true;
					}
					
					if ((bounds.SizeX > 0) && (bounds.SizeY > 0))
					{
						// In Fit alignment the image is stretched to the container: a container
						// width of 800 over a bounds width of 1600 gives scaleX 0.5. Only the
						// horizontal factor multiplies scale, and only when it differs from 1 by
						// more than 0.01; scaleY is used later for the vertical offset.
						if (renderContext.PictureAlignment == PictureAlignment.Fit)
						{
							if (!DoubleUtility.IsZero(bounds.SizeX))
							{
								scaleX = Math.Round(renderContext.ContainerExtent.Width) / bounds.SizeX;
							}

							if (!DoubleUtility.IsZero(bounds.SizeY))
							{
								scaleY = Math.Round(renderContext.ContainerExtent.Height) / bounds.SizeY;
							}

							if (Math.Abs(scaleX - 1.0) > 0.01)
							{
								scale *= scaleX;
							}
						}
					}

					if ((bounds.SizeX > 0) && (bounds.SizeY > 0))
					{
						bitmapSource = renderDisplaySetting.GetBitmapSource(imageAccessor, bounds, scale);
					}
				}

				// Without a plugin, a null bitmap simply draws nothing.
				if (Plugin != null)
				{
					if (bitmapSource == null)
					{
						// reuse previous image in case of processing error or calculation aborted
						bitmapSource = pluginBitmapStore;
					}
					else
					{
						// store processing result for reuse
						pluginBitmapStore = bitmapSource;
					}
				}

				if (bitmapSource != null)
				{
					// Offsets place the clipped bitmap relative to the accessor origin: accessor
					// StartX 0 and clip StartX 300 draw at x 300. In Fit alignment with scaleX 0.5
					// that becomes 150, and the drawn size is the whole container extent.
					int offsetX = bounds.StartX - startX;
					int offsetY = bounds.StartY - startY;
					double sizeX = bounds.SizeX;
					double sizeY = bounds.SizeY;

					if (renderContext.PictureAlignment == PictureAlignment.Fit)
					{
						offsetX = (int)Math.Round(scaleX * offsetX);
						offsetY = (int)Math.Round(scaleY * offsetY);
						sizeX = renderContext.ContainerExtent.Width;
						sizeY = renderContext.ContainerExtent.Height;
					}

					bool pushedClip = false;
					// Centered images are clipped to the container rectangle; the clip is popped
					// only when it was pushed, which keeps the drawing context's push and pop
					// balanced.
					if (renderContext.PictureAlignment == PictureAlignment.Centered)
					{
						drawingContext.PushClip(new RectangleGeometry(new Rect(new Size(renderContext.ContainerExtent.Width, renderContext.ContainerExtent.Height))));
						pushedClip = true;
					}

					bitmapSource = this.ModifyBitmapSource(bitmapSource, bounds, scale);

					drawingContext.DrawImage(bitmapSource,
											new Rect(offsetX, offsetY, sizeX, sizeY));
					if (pushedClip)
					{
						drawingContext.Pop();
					}
				}
			}
		}

		/// <summary>
		/// Hook for derived view models to adjust the bitmap after clipping and scaling, just
		/// before it is drawn; here it returns the bitmap unchanged.
		/// </summary>
		protected virtual BitmapSource ModifyBitmapSource(BitmapSource bitmapSource, SubsetBounds renderBounds, double scale)
		{
			return bitmapSource;
		}

		protected override void OnZoomChanged(double oldZoom)
		{
			if (Viewport.IsEmpty)
			{
				return;
			}

			// The viewport is in image units, so it shrinks as zoom grows while its top-left
			// corner stays fixed: going from zoom 1 to 2 turns an 800 x 600 viewport into 400 x
			// 300.
			double viewportWidth = Viewport.Width * (oldZoom / Zoom);
			double viewportHeight = Viewport.Height * (oldZoom / Zoom);

			this.Viewport = new Rect(Viewport.Left, Viewport.Top, viewportWidth, viewportHeight);

			if (renderPanel != null)
			{
				// The panel's layout transform scales what is already drawn. A full-size render
				// needs no new pass, while a viewport render is invalidated to fill the new area.
				renderPanel.LayoutTransform = new ScaleTransform(Zoom, Zoom);
			}

			if (!fullSizeRendered)
			{
				InvalidateVisual();
			}
		}

		protected override void OnViewportChanged()
		{
			if (!fullSizeRendered)
			{
				InvalidateVisual();
			}
		}

		protected override double GetAutoZoomFactor()
		{
			// Returns the smaller of the two ratios between full viewport size times zoom and the
			// extent, so the tighter direction decides. Example: a full viewport of 2000 x 1000 at
			// zoom 1 in a 1000 x 1000 extent gives 2 and 1 and returns 1. A zero extent or an
			// empty full viewport returns 1.0.
			Size extent = GetExtent();

			if (extent.Width != 0 && extent.Height != 0)
			{
				Rect fullViewport = GetFullViewport();

				if (!fullViewport.IsEmpty)
				{
					double fullVpWidth = fullViewport.Width * Zoom / extent.Width;
					double fullVpHeight = fullViewport.Height * Zoom / extent.Height;

					return Math.Min(fullVpWidth, fullVpHeight);
				}
			}
			return 1.0;
		}

		protected void ScalingWizard_Close(object sender, EventArgs e)
		{
			// Raised by the wizard; going through the property runs the full closing path, which
			// also detaches this handler.
			this.IsScalingWizardVisible = false;
		}

		private static ImageDocument GetAttachedSlideLabelDocument(ImageDocument parentDocument)
		{
			if (parentDocument != null)
			{
				// The label is an attachment of the parent document; a null parent or a missing
				// attachment yields null.
				BinaryData data = parentDocument.Attachments.Find(BinaryDataNames.Label);
				if (data != null)
				{
					return data.GetImageDocument();
				}
			}

			return null;
		}

		private static void RemoveGraphicLayersFrom(ImageDocument imageDocument)
		{
			// Shared layers are kept but emptied, while per-node annotation layers are removed
			// entirely; a null document is ignored.
			if (imageDocument == null)
			{
				return;
			}

			// remove shared graphic layer
			foreach (GraphicLayer layer in imageDocument.Metadata.Layers)
			{
				layer.Elements.Clear();
			}

			// remove all annotations
			ImageMetadataNodeCollection metadataNodes = imageDocument.Metadata.MetadataNodes;
			foreach (ImageMetadataNode node in metadataNodes)
			{
				if (node.HasLayers)
				{
					node.Layers.Clear();
				}
			}
		}

		private bool CanExecuteCommand(int minSelectedElementsCount)
		{
			// True when at least the given number of elements is selected; a null Overlay or
			// selection counts as none.
			if (Overlay != null && Overlay.SelectedElements != null && Overlay.SelectedElements.Count >= minSelectedElementsCount)
			{
				return true;
			}

			return false;
		}

		private void OnBurnInAnnotationCompleted(object sender, FunctionCompletedEventArgs e)
		{
			// If no current application context exists when the function completes, the result is
			// discarded.
			if (ApplicationContext.Current == null)
			{
				return;
			}

			BurnInAnnotation bia = sender as BurnInAnnotation;
			if (bia != null)
			{
				ImageDocument output = bia.Output as ImageDocument;
				if (output != null)
				{
					// Clearing the graphic layers leaves the annotations only in the output's
					// pixels; the output is then marked modified and added to the document
					// container area.
					RemoveGraphicLayersFrom(output);
					output.SetModified();
					DocumentContainerArea.Instance.Add(output);
				}
			}
		}

		private void UpdateSlideLabelBitmap(ImageDocument imageDocument)
		{
			BitmapSource bitmap = null;
			ImageDocument labelDocument = GetAttachedSlideLabelDocument(imageDocument);
			if (labelDocument != null)
			{
				ImageAccessor labelImageAccessor = labelDocument.CreateAccessor();
				SubsetBounds bounds = labelDocument.Bounds;
				// Every dimension except X, Y and C is reduced to size 1, so the label renders as
				// a single plane with all its channels, at scale 1 and with the label's own
				// display setting.
				foreach (ImageDimensionRange range in bounds)
				{
					if (range.Dimension != ImageDimension.C && range.Dimension != ImageDimension.X && range.Dimension != ImageDimension.Y)
					{
						range.Size = 1;
					}
				}

				bitmap = BitmapHelper.CreateBitmapSource(labelImageAccessor, bounds, labelDocument.Metadata.DisplaySetting, 1.0);
			}

			this.SlideLabelBitmap = bitmap;
		}
		#endregion
	}
}
