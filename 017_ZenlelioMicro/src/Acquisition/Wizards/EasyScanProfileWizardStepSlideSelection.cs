/*
 * Lets the user pick a tray and slide, moves that slide to its preview position and starts a
 * preview image. The constructor records where the scanner currently is, and BeginStepCore
 * preselects that tray and slide. LoadSlide either starts the preview at once or starts a move.
 * When the move arrives, the settled handler arms startPreview, and the ScanManager IsIdle handler
 * starts the preview once the system is idle. Setting IsPreviewAvailable to true advances the
 * wizard, and EndStepCore copies the preview's annotation elements into the wizard's work
 * collections.
 */
using System;
using System.ComponentModel;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Acquisition.Wizards
{
	public class EasyScanProfileWizardStepSlideSelection : WizardStepBase
	{
		#region Constants
		
		protected const string AnnotationLayerUsage = "Annotation";
		
		#endregion
		
		#region Fields
		
		private EasyScanProfileWizard wizard;

		private bool previewAvailable;
		
		private SlideItem slide;
		private int currentTrayPos;
		private int currentSlidePos;
		private SlideScannerPositions targetPosition;
		
		bool startPreview = false;
		
		#endregion Fields
		
		#region Ctor
		
		public EasyScanProfileWizardStepSlideSelection(WizardBase parentWizard, Type control, string title)
			: base (parentWizard, control, title)
		{
			this.wizard = this.ParentWizard as EasyScanProfileWizard;
			
			this.currentTrayPos = ScanManager.Instance.SlideScanner.ActualSlotNumberOfLoadedTray;
			switch (ScanManager.Instance.SlideScanner.ActualSlideScannerPosition)
			{
				case SlideScannerPositions.Slide1:
				case SlideScannerPositions.Slide2:
				case SlideScannerPositions.Slide3:
				case SlideScannerPositions.Slide4:
					// Maps the four preview or scan positions to slide numbers 1 to 4; for
					// example, Slide3 gives 3. This relies on each group being consecutive
					// enum values.
					currentSlidePos = (int)ScanManager.Instance.SlideScanner.ActualSlideScannerPosition - (int)SlideScannerPositions.Slide1 + 1;
					break;
				case SlideScannerPositions.LeftRow1:
				case SlideScannerPositions.CenterRow1:
				case SlideScannerPositions.RightRow1:
				case SlideScannerPositions.Palette1:
					currentSlidePos = (int)ScanManager.Instance.SlideScanner.ActualSlideScannerPosition - (int)SlideScannerPositions.LeftRow1 + 1;
					break;
				default:
					// Any other scanner position gives -1, which BeginStepCore treats as no slide
					// to preselect.
					currentSlidePos = -1;
					break;
			}
		}
		
		#endregion Ctor
		
		#region Properties
		
		public EasyScanProfileWizard Wizard
		{
			get { return this.wizard; }
		}
		
		public bool IsSlideSelected
		{
			// Refreshed by Wizard_PropertyChanged whenever the wizard's tray or slide selection
			// changes.
			get { return (this.Wizard.SelectedTrayItem != null) && (this.Wizard.SelectedSlideItem != null); }
		}
		
		public bool IsPreviewAvailable
		{
			get
			{
				return this.previewAvailable;
			}
			set
			{
				// Setting true also moves the wizard to the next step immediately. No
				// PropertyChanged is raised here.
				this.previewAvailable = value;
				
				this.CanMoveToNextStep = this.previewAvailable;
				if (previewAvailable)
				{
					this.Wizard.MoveToNextStep();
				}
			}
		}
		
		public bool SystemIsIdle
		{
			get
			{
				return ScanManager.Instance.IsInitialized && ScanManager.Instance.IsIdle;
			}
		}
		
		#endregion Properties
		
		#region Overriden Methods
		
		protected override void BeginStepCore(WizardStepOptions stepOptions)
		{
			base.BeginStepCore(stepOptions);
			
			// select current tray and slide
			if (this.currentTrayPos > 0)
			{
				// Selects the tray whose Position matches the loaded slot. It then searches
				// SlideItemsCollection, as it stands after that selection, for the slide at the
				// recorded frame position.
				foreach (MetadataListItem trayItem in Wizard.TrayItemsCollection)
				{
					var tray = trayItem.Value as TrayItem;
					if (tray.Position == this.currentTrayPos)
					{
						// select current tray
						Wizard.SelectedTrayItem = trayItem;
						if (this.currentSlidePos > 0)
						{
							foreach (MetadataListItem slideItem in Wizard.SlideItemsCollection)
							{
								var slide = slideItem.Value as SlideItem;
								if (slide.SlideOnFramePos == this.currentSlidePos)
								{
									// select current slide
									Wizard.SelectedSlideItem = slideItem;
									break;
								}
							}
						}
						break;
					}
				}
			}
			
			this.Wizard.PropertyChanged += Wizard_PropertyChanged;
			// The ScanManager handler is removed before being added, so entering the step again
			// doesn't attach it twice. EndStepCore removes both handlers.
			ScanManager.Instance.PropertyChanged -= ScanManager_PropertyChanged;
			ScanManager.Instance.PropertyChanged += ScanManager_PropertyChanged;
			
			this.Wizard.DocumentContainer = null;
			this.Wizard.CurrentStatusText = Localizer.Instance.GetString("EasyScanProfileWizardStepSlideSelectionControl_CurrentStatusText", "Please select the slide which the subsequent profile adaption is based on.");
			
			if (stepOptions.StepDirection == WizardStepDirection.Forward)
			{
				// Entering forward always starts without a preview, so the user can't continue
				// until one exists.
				this.IsPreviewAvailable = false;
                this.CanMoveToNextStep = false;
			}
		}
		
		protected override void EndStepCore(WizardStepOptions stepOptions)
		{
			this.Wizard.PropertyChanged -= Wizard_PropertyChanged;
			ScanManager.Instance.PropertyChanged -= ScanManager_PropertyChanged;
			ScanManager.Instance.SlideScanner.ActualSlideScannerPositionSettled -= SlideScannerPositionSettled;
			
			if (this.Wizard.PreviewImage != null)
			{
				// Takes the preview's Annotation layer, creating it if it is absent, and makes it
				// the only work layer.
				GraphicLayer previewLayer = this.Wizard.PreviewImage.Metadata.Layers.EnsureLayer(AnnotationLayerUsage);
				
				// When clear and add to WorkElementCollection a wpf exception can occur
				this.Wizard.WorkElementCollection = new GraphicElementCollection();
				foreach (GraphicElement element in previewLayer.Elements)
				{
					this.Wizard.WorkElementCollection.Add(element);
				}
				this.Wizard.WorkGraphicLayerCollection.Clear();
				this.Wizard.WorkGraphicLayerCollection.Add(previewLayer);
			}
		}
		
		#endregion Overriden Methods
		
		#region Public Methods
		
		public void LoadSlide()
		{
			this.slide = (SlideItem)this.Wizard.SelectedSlideItem.Value;
			if (slide != null)
			{
				base.CanMoveToNextStep = false;
				IsPreviewAvailable = false;
				
				this.currentTrayPos = slide.FrameOnTrayPos;
				this.currentSlidePos = slide.SlideOnFramePos;
				
				// Compares the loaded tray and scanner position with the preview position of the
				// chosen slide; slide 2 needs Slide1 + 1. If either differs, the slide is
				// moved first; otherwise the preview starts at once.
				if ((ScanManager.Instance.LoadedTray != this.currentTrayPos) || ((int)ScanManager.Instance.SlideScanner.ActualSlideScannerPosition != ((int)SlideScannerPositions.Slide1 + this.currentSlidePos - 1)))
				{
					// Removed before being added, so repeated loads register the handler only
					// once.
					ScanManager.Instance.SlideScanner.ActualSlideScannerPositionSettled -= SlideScannerPositionSettled;
                    ScanManager.Instance.SlideScanner.ActualSlideScannerPositionSettled += SlideScannerPositionSettled;
					
					this.Wizard.ShowProgress(Localizer.Instance.GetString("EasyScanProfileWizardStepSlideSelectionControl_LoadMessage", "Loading slide ..."));
					
					ScanManager.Instance.InteractiveMoveToPreview(this.currentTrayPos, this.currentSlidePos);

					this.targetPosition = SlideScannerPositions.Slide1 + this.currentSlidePos - 1;
				}
				else
				{
					this.Wizard.SlideData = this.slide;
					Wizard.StartTempLabelandPreview("Preview", Localizer.Instance.GetString("EasyScanProfileWizardStepSlideSelectionControl_LoadAndPreviewMessage", "Make preview image ..."));
				}
			}
		}
		
		#endregion Public Methods
		
		#region Event Handling
		
		private void Wizard_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName.Equals("SelectedTrayItem") || e.PropertyName.Equals("SelectedSlideItem"))
			{
				this.OnPropertyChanged("IsSlideSelected");
			}
		}
		
		private void SlideScannerPositionSettled(object sender, EventArgs e)
		{
			// Settled positions other than targetPosition are ignored. Only reaching the target
			// unhooks the handler and arms the preview.
			if (ScanManager.Instance.SlideScanner.ActualSlideScannerPosition == this.targetPosition)
			{
				ScanManager.Instance.SlideScanner.ActualSlideScannerPositionSettled -= SlideScannerPositionSettled;
				
				this.Wizard.HideProgress();
				this.Wizard.SlideData = this.slide;
				// The preview is not started here but in ScanManager_PropertyChanged, once
				// ScanManager reports IsIdle.
				this.startPreview = true;
			}
		}
		
		private void ScanManager_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName.Equals("IsIdle"))
			{
				this.OnPropertyChanged("SystemIsIdle");
				if (this.SystemIsIdle && this.startPreview)
				{
					// Cleared before starting, so one completed move gives only one preview.
					this.startPreview = false;
					Wizard.StartTempLabelandPreview("Preview", Localizer.Instance.GetString("EasyScanProfileWizardStepSlideSelectionControl_LoadAndPreviewMessage", "Make preview image ..."));
					
				}
			}
		}
		
		#endregion Event Handling
	}
}
