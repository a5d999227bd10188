/*
 * Chooses the scanning objective for the profile being adapted and writes that choice, with a
 * matching condenser position, back into the profile's hardware settings. The constructor reads
 * the objective from the scan experiment's before-experiment setting. If the scan has none, it
 * uses the fine focus map's setting instead, and it keeps the parameter collections it found.
 * BeginStepCore drives the objective changer to that position, and the user may then change it.
 * Unless the wizard is cancelling, EndStepCore reads the objective the device actually holds and
 * stores its position, its name and a condenser position derived from its magnification in those
 * collections. The fine focus map is updated only when it started on the same objective as the
 * scan.
 */
using System;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Compounds;
using Zenlelio.Micro.Devices.Compounds.ViewModels;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Devices.Mtb.ViewModels;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Acquisition.Wizards
{
	public class EasyScanProfileWizardStepObjective: WizardStepBase
	{
		#region Fields
		
		private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(EasyScanProfileWizard));
		
		private EasyScanProfileWizard wizard;
		
		private ObjectiveChanger objectiveChanger;
		private ObjectiveViewModel objectiveViewModel;
		private CondenserViewModel condenserViewModel;
        
		/// <summary>
		/// Objective parameters of the scan experiment's before-experiment setting. This stays null
		/// when the pool, the setting or the collection is missing, and then EndStepCore writes
		/// nothing at all.
		/// </summary>
		private ParameterCollection objectiveParameterCollection;
		/// <summary>
		/// The same for the fine focus map experiment. Null means EndStepCore leaves the fine focus
		/// map untouched.
		/// </summary>
		private ParameterCollection objectiveParameterCollectionfineFM;
		
		private HardwareSetting beforeExpSettingScan;
		private HardwareSetting beforeExpSettingFineFocusMap;
		
		/// <summary>
		/// True when the fine focus map's objective equals the selected scan objective after
		/// construction. With scan 3 and fine map 3 it is true; with scan 3 and fine map 5 the fine
		/// map keeps its own objective and condenser settings.
		/// </summary>
		private bool updateFineFocusMapNecessary;
		
		// codechart item helper
		CondensorApertureHelper condensorApertureHelper;
		
		#endregion Fields
		
		#region ctor
		
		public EasyScanProfileWizardStepObjective(WizardBase parentWizard, Type control, string title)
			: base (parentWizard, control, title)
		{
            wizard = this.ParentWizard as EasyScanProfileWizard;

            condensorApertureHelper = new CondensorApertureHelper();

			// Standard
			bool scanObjFound = false;
			// Pool, setting and collection may each be absent. Any missing link leaves
			// scanObjFound false, so the fine focus map's position is used as the selection below.
			if (Wizard.WorkScanProfile.ScanExperiment.HardwareSettingsPool != null)
			{
				beforeExpSettingScan = Wizard.WorkScanProfile.ScanExperiment.HardwareSettingsPool.TryFindItemByName(Wizard.WorkScanProfile.ScanExperiment.BeforeHardwareSettingName);
				if (beforeExpSettingScan != null)
				{
					objectiveParameterCollection = beforeExpSettingScan.ParameterCollections.Find(ComponentIds.ObjectiveChanger);
					if (objectiveParameterCollection != null)
					{
						Parameter positionNameParameters = objectiveParameterCollection.Find("PositionName");
						Parameter positionParameters = objectiveParameterCollection.Find("Position");
						if (positionParameters != null)
						{
							Wizard.SelectedObjectivePosition = positionParameters.ToInt32Value(1);
							Wizard.SelectedObjectivePositionName = string.Empty;
							
							// A stored PositionName parameter is preferred. Otherwise the name is
							// asked from the objective changer, which is connected on first
							// access.
							if (positionNameParameters == null)
							{
								// retrieve position name from device if hardwaresetting positionname not available
								Wizard.SelectedObjectivePositionName = ObjectiveChanger.GetPositionName(Wizard.SelectedObjectivePosition);
							}
							else
							{
								Wizard.SelectedObjectivePositionName = positionNameParameters.ToStringValue();
							}
							scanObjFound = true;
						}
					}
				}
			}
			
			// Adapt hardwaresetting for fine focus map
			if (Wizard.WorkScanProfile.FocusMapFineExperiment.HardwareSettingsPool != null)
			{
				beforeExpSettingFineFocusMap = Wizard.WorkScanProfile.FocusMapFineExperiment.HardwareSettingsPool.TryFindItemByName(Wizard.WorkScanProfile.FocusMapFineExperiment.BeforeHardwareSettingName);
				if (beforeExpSettingFineFocusMap != null)
				{
					objectiveParameterCollectionfineFM = beforeExpSettingFineFocusMap.ParameterCollections.Find(ComponentIds.ObjectiveChanger);
					if (objectiveParameterCollectionfineFM != null)
					{
						Parameter positionParameters = objectiveParameterCollectionfineFM.Find("Position");
						if (positionParameters != null)
						{
							int bestObjective = positionParameters.ToInt32Value(1);
							// The fine map's position becomes the selection only when the scan
							// setting gave none. In that case the comparison below is always true.
							if (!scanObjFound)
							{
								Wizard.SelectedObjectivePosition = bestObjective;
								Wizard.SelectedObjectivePositionName = ObjectiveChanger.GetPositionName(bestObjective);

								scanObjFound = true;
							}
							// Evaluated after the fallback above, so it compares the fine map
							// against the final selection.
							updateFineFocusMapNecessary = (bestObjective == Wizard.SelectedObjectivePosition);
						}
						else
						{
							log.Error("EasyScanProfileWizardStepObjective: no objective position of FineFocusMap experiment found!");	
						}
					}
					else
					{
						log.Error("EasyScanProfileWizardStepObjective: no objective definition of FineFocusMap experiment found!");
					}
				}
				else
				{
					log.Error("EasyScanProfileWizardStepObjective: no hardware settings of FineFocusMap experiment found!");	
				}
			}
			else
			{
				log.Error("EasyScanProfileWizardStepObjective: no hardware settings pool of FineFocusMap experiment found!");
			}
		}
		
		#endregion Ctor
		
		#region Properties
		
		public EasyScanProfileWizard Wizard
		{
			get { return this.wizard; }
		}

        /// <summary>
        /// The ObjectiveChanger.
        /// </summary>
		public ObjectiveChanger ObjectiveChanger
		{
			get 
			{ 
				// Created and connected on first access and reused afterwards. The constructor's
				// name lookups and ObjectiveViewModel therefore share one connected changer.
				if (this.objectiveChanger == null)
				{
					this.objectiveChanger = new ObjectiveChanger();
					this.objectiveChanger.ConnectComplete();
				}
				
				return this.objectiveChanger;
			}
		}
        
		/// <summary>
		/// If MTB changers are not configured, returns null.
		/// </summary>
		public ObjectiveViewModel ObjectiveViewModel
		{
			get 
            { 
                // Built once, and only when the microscope reports an MTBObjectiveChanger device.
                // It wraps the shared ObjectiveChanger.
                if ((this.objectiveViewModel == null) && Microscope.Instance.HasDevice("MTBObjectiveChanger"))
                {
                    this.objectiveViewModel = new ObjectiveViewModel { Device = this.ObjectiveChanger };
                }
				return this.objectiveViewModel;
			}
		}

        /// <summary>
        /// The CondenserContrast device.
        /// Returns null if condenser not configured
        /// </summary>
		public CondenserViewModel CondenserViewModel
		{
			get 
			{
                // Built once, and only when a Condenser device exists. Its Condenser is connected
                // before being assigned; EndStepCore uses it to turn a condenser position number
                // into a contrast position name.
                if ((this.condenserViewModel == null) && Microscope.Instance.HasDevice("Condenser"))
                {
                    this.condenserViewModel = new CondenserViewModel();
                    Condenser condenser = new Condenser();
                    condenser.ConnectComplete();
                    this.condenserViewModel.Device = condenser;
                }
                
				return this.condenserViewModel;
			}
		}
		
		#endregion Properties
		
		#region Protected Methods
		
		protected override void BeginStepCore(WizardStepOptions stepOptions)
		{
			base.BeginStepCore(stepOptions);							                
			
			this.Wizard.DocumentContainer = null;           
			this.Wizard.CurrentStatusText = Localizer.Instance.GetString("EasyScanProfileWizardStepObjective_CurrentStatusText", "Please select the scanning objective.");
			
			// Moves the objective only when the device is elsewhere, so returning to this step
			// without a change sends no command. Name and position are both set before Apply.
			if (this.ObjectiveViewModel != null && this.Wizard.SelectedObjectivePosition != this.ObjectiveViewModel.Device.Position)
			{
				this.ObjectiveViewModel.Device.PositionName = this.Wizard.SelectedObjectivePositionName;
				this.ObjectiveViewModel.Device.Position = this.Wizard.SelectedObjectivePosition;
				this.ObjectiveViewModel.Device.Apply();
			}
			
			// Any objective is acceptable, so the user can always continue from this step.
			this.CanMoveToNextStep = true;
		}
		
		protected override void EndStepCore(WizardStepOptions stepOptions)
		{
			// On cancel nothing is written back, and the wizard selection and parameter
			// collections stay as they were.
			if (!stepOptions.IsCancelPending && this.ObjectiveViewModel != null)
			{
				// Reads ActualPosition, the position the device reports, so the stored value is
				// whatever the user left the changer on.
				this.Wizard.SelectedObjectivePosition = this.ObjectiveViewModel.Device.ActualPosition;
			
				this.Wizard.SelectedObjectivePositionName = this.ObjectiveViewModel.Device.ActualPositionName;
				
				// interpret ChangerItemData as codechart item
                ObjectiveConfiguration objConf = this.ObjectiveViewModel.Device.CurrentChangerItem as ObjectiveConfiguration;

				// Set new parameters for scanning
				if (this.objectiveParameterCollection != null)
				{
					// Everything below, including the fine focus map update, runs only when the
					// scan setting had an objective collection. Each parameter is looked up, added
					// when missing, and then given its value as a string.
					Parameter positionNameParameter = this.objectiveParameterCollection.Find("PositionName");
					Parameter positionParameter = this.objectiveParameterCollection.Find("Position");
					if (positionParameter == null)
					{
						positionParameter = new Parameter("Position");
						this.objectiveParameterCollection.Add(positionParameter);
					}
					positionParameter.Value = this.ObjectiveViewModel.Device.ActualPosition.ToString();
					if (positionNameParameter == null)
					{
						positionNameParameter = new Parameter("PositionName");
						this.objectiveParameterCollection.Add(positionNameParameter);
					}
					positionNameParameter.Value = this.ObjectiveViewModel.Device.ActualPositionName;
					
					// objective LUT and condensor aperture
					int condPos;
					string condContrast;
					// Condenser parameters are written only when the current changer item is an
					// ObjectiveConfiguration, because its Magnification selects the condenser
					// position. Otherwise they keep their earlier values.
					if(objConf != null && this.CondenserViewModel != null)
					{
						// use lut class, this gives the default position
						condPos = this.condensorApertureHelper.GetNeededCondensorPosition4Aperture(objConf.Magnification, false);
						// The scan passes false to the helper. The condenser device then supplies
						// the contrast name that is stored next to the position number.
						condContrast = this.CondenserViewModel.Device.GetContrastPositionName(condPos);                                                    
						
						if (this.beforeExpSettingScan != null)
						{
							ParameterCollection CondensorContrastParameterCollection = this.beforeExpSettingScan.ParameterCollections.Find(ComponentIds.CondenserContrastChanger);
							if (CondensorContrastParameterCollection != null)
							{
								positionParameter = CondensorContrastParameterCollection.Find("Position");
								positionNameParameter = CondensorContrastParameterCollection.Find("PositionName");
								if (positionParameter == null)
								{
									positionParameter = new Parameter("Position");
									CondensorContrastParameterCollection.Add(positionParameter);
								}
								positionParameter.Value = condPos.ToString();
								if (positionNameParameter == null)
								{
									positionNameParameter = new Parameter("PositionName");
									CondensorContrastParameterCollection.Add(positionNameParameter);
								}							
								positionNameParameter.Value = condContrast;                                    
							}
							else
							{
								// For the scan, a missing condenser collection is logged only for
								// profiles that are not fluorescence.
								if (!Wizard.WorkScanProfile.IsFluorescense)
									log.Error("EasyScanProfileWizardStepObjective: no condensor definition of scan experiment found!");
							}
						}
					}
					
					// Set new parameters for fine focus map experiment
					if (this.updateFineFocusMapNecessary && this.objectiveParameterCollectionfineFM != null)
					{
						positionNameParameter = this.objectiveParameterCollectionfineFM.Find("PositionName");
						positionParameter = this.objectiveParameterCollectionfineFM.Find("Position");
						if (positionParameter == null)
						{
							positionParameter = new Parameter("Position");
							this.objectiveParameterCollectionfineFM.Add(positionParameter);
						}
						// The fine map receives the same actual objective position and name as the
						// scan.
						positionParameter.Value = this.ObjectiveViewModel.Device.ActualPosition.ToString();
						if (positionNameParameter == null)
						{
							positionNameParameter = new Parameter("PositionName");
							this.objectiveParameterCollectionfineFM.Add(positionNameParameter);
						}
						positionNameParameter.Value = this.ObjectiveViewModel.Device.ActualPositionName;
						
						// objective LUT and condensor aperture
						if(objConf != null && this.CondenserViewModel != null)
						{
	                        // use lut class, this gives the default position
	                        int condPosFine = this.condensorApertureHelper.GetNeededCondensorPosition4Aperture(objConf.Magnification, this.wizard.WorkScanProfile.UseRACFine);
	                        string condContrastFine = this.CondenserViewModel.Device.GetContrastPositionName(condPosFine);                                                                            
							if (this.beforeExpSettingFineFocusMap != null)
							{
								ParameterCollection CondensorContrastParameterCollection = this.beforeExpSettingFineFocusMap.ParameterCollections.Find(ComponentIds.CondenserContrastChanger);
								if (CondensorContrastParameterCollection != null)
								{
									positionParameter = CondensorContrastParameterCollection.Find("Position");
									positionNameParameter = CondensorContrastParameterCollection.Find("PositionName");
									if (positionParameter == null)
									{
										positionParameter = new Parameter("Position");
										CondensorContrastParameterCollection.Add(positionParameter);
									}
									positionParameter.Value = condPosFine.ToString();
									if (positionNameParameter == null)
									{
										positionNameParameter = new Parameter("PositionName");
										CondensorContrastParameterCollection.Add(positionNameParameter);
									}							
									positionNameParameter.Value = condContrastFine;                                    
								}
								else
								{
									// The condition reduces to "not fluorescence, or UseRACFine
									// set". A fluorescence profile without UseRACFine logs
									// nothing.
									if (!Wizard.WorkScanProfile.IsFluorescense || (Wizard.WorkScanProfile.IsFluorescense && this.wizard.WorkScanProfile.UseRACFine))
										log.Error("EasyScanProfileWizardStepObjective: no condensor definition of FineFocusMap experiment found!");
								}
							}
						}
					}
				}
			}
		}     	

		#endregion
	}
}
