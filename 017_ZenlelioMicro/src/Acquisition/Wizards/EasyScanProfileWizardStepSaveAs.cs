/*
 * Last wizard step: it proposes a name for saving the adapted profile as a copy and controls
 * whether Finish is enabled. When the step is entered going forward, it fills NewProfileName once,
 * from the base profile's file name. It chooses the first variant with no matching profile file in
 * the user scan profile folder. Leaving forward keeps Finish enabled, and going back disables it.
 */
using System;
using System.Globalization;
using System.IO;
using Zenlelio.Micro.Application.Wizards;

namespace Zenlelio.Micro.Acquisition.Wizards
{
	public class EasyScanProfileWizardStepSaveAs : WizardStepBase
	{
		#region Fields
		
		/// <summary>
		/// Computed once, when the type is first used. ExistsProfileWithName combines it with each
		/// candidate name and the ScanProfile extension.
		/// </summary>
		private static readonly string UserScanProfilesFolder = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.UserDocuments), ScanProfileCollection.SubFolder);
		
		private EasyScanProfileWizard wizard;
		
		private bool isSaveAsEnabled;
		private string newProfileName;
				
		#endregion Fields
		
		#region Ctor
		
		public EasyScanProfileWizardStepSaveAs(WizardBase parentWizard, Type control, string title)
			: base (parentWizard, control, title)
		{
			this.wizard = this.ParentWizard as EasyScanProfileWizard;
		}
		
		#endregion Ctor
		
		#region Properties
		
		public bool IsSaveAsEnabled
		{
			get 
			{ 
				return this.isSaveAsEnabled;
			}
			set 
			{ 
				// PropertyChanged is raised only on an actual change; NewProfileName follows the
				// same rule.
				if (this.isSaveAsEnabled != value)
				{
					this.isSaveAsEnabled = value;
					
					this.OnPropertyChanged("IsSaveAsEnabled");
				}
			}
		}
		
		public string NewProfileName
		{
			get 
			{ 
				return this.newProfileName;
			}
			set 
			{ 
				if (this.newProfileName != value)
				{
					this.newProfileName = value;
					
					this.OnPropertyChanged("NewProfileName");
				}
			}
		}
		
		#endregion Properties
		
		#region Overriden Methods
		
		protected override void BeginStepCore(WizardStepOptions stepOptions)
		{			
			this.wizard.DocumentContainer = null;
			this.wizard.CurrentStatusText = Localizer.Instance.GetString("EasyScanProfileWizardStepSaveAsControl_CurrentStatusText", "Please check the description of profile. Activate the checkbox if you want to save the adapted profile under a new name.");
			
			if (stepOptions.StepDirection == WizardStepDirection.Forward)
			{
				// The name is filled in only when empty, so a name the user typed survives going
				// back and forward again.
				if (string.IsNullOrEmpty(this.NewProfileName))
				{
					ScanProfile baseProfile = this.wizard.BaseProfile;
					if ((baseProfile != null) && (!String.IsNullOrEmpty(baseProfile.Name)))
					{
						// GetFileNameWithoutExtension drops any folder and extension from the
						// stored name, leaving only the bare name for the copy.
						this.NewProfileName = GenerateNewProfileName(Path.GetFileNameWithoutExtension(baseProfile.Name));
					}
				}
				
				this.wizard.IsFinishEnabled = true;
			}
		}
		
		protected override void EndStepCore(WizardStepOptions stepOptions)
		{
			// Finish stays enabled only when the step is left going forward.
			this.wizard.IsFinishEnabled = (stepOptions.StepDirection == WizardStepDirection.Forward);
		}
		
		#endregion Overriden Methods
		
		#region Support Methods

		/// <summary>
		/// Example: base name Slides gives "Slides - Copy". If that file exists, it tries "Slides -
		/// Copy (2)", then "(3)" and so on, because the index starts at 1 and is raised before its
		/// first use. The loop returns only once a name without an existing file is found.
		/// </summary>
		private static string GenerateNewProfileName(string profileName)
		{
			int itemIndex = 1;
			
			string stepOnlyProfileName = string.Format(CultureInfo.InvariantCulture, "{0} - {1}", profileName, Localizer.Instance.GetString("EasyScanProfileWizard_CopyPrefix", "Copy"));
			string resultProfileName = stepOnlyProfileName;
			
			while (true)
			{		
				if (!ExistsProfileWithName(resultProfileName))
				{
					return resultProfileName;
				}
				
				itemIndex ++;
				resultProfileName = string.Format(CultureInfo.InvariantCulture, "{0} ({1})", stepOnlyProfileName, itemIndex);
			}
		}
		
		private static bool ExistsProfileWithName(string profileName)
		{
			var profileFile = Path.Combine(UserScanProfilesFolder, profileName);
			profileFile = profileFile + ScanProfile.Extension;
			return File.Exists(profileFile);
		}
		
		#endregion Support Methods
	}
}
