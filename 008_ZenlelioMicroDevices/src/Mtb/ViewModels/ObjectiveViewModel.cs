/*
 * Shows the objective changer as a combined light-path button whose header gives the mounted
 * objective's magnification and whose icon is coloured from the selected objective.
 * InitializeLightPathButtonInformation picks the popup control and icon and subscribes to
 * IconCreated. When the icon is built, the handler binds its inverted, colour and enabled
 * properties to this view model, so later selection changes reach the icon through WPF data
 * binding. IsInverted reads the stand flags of the shared Microscope instance. It is raised again
 * whenever the device reports a Configuration change.
 */
using System.Windows;
using System.Windows.Data;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Mtb.Controls;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Resources.Icons;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
	/// <summary>
	/// Model class for the objective changer on the MTB stand
	/// It is inherited from <see cref="ChangerViewModel"/>
	/// </summary>
	[DeviceViewModel("MTBObjectiveChanger")]
	public class ObjectiveViewModel : ChangerViewModel
	{
		/// <summary>
		/// The image on the head content of the objective changer displays a icon, that represents the
		/// selected item of the changer. It shows the magnification of the selected objective.
		/// </summary>
		/// <value>A string, that represents the selected list item</value>
		public override string Header
		{
			get
			{
				// The as-cast yields null for items that are not ObjectiveConfiguration, so those
				// items fall through to the empty header.
				ObjectiveConfiguration selectedObjective = SelectedChangerItem as ObjectiveConfiguration;

				// Only a mounted objective gets a header; a magnification whose invariant string
				// is "63" becomes "63x". The outer Format with "{0}" returns the inner string
				// unchanged.
				if (selectedObjective != null && selectedObjective.IsMounted == true)
					return string.Format("{0}",
			                     string.Format("{0}{1}", PropertyConverter.GetInvariantStringFromDouble(selectedObjective.Magnification), "x"));

				// Empty for no selection, a non-objective item or an unmounted objective.
				return string.Empty;
			}
		}

		/// <summary>
		/// Gets the inverted state of the stand
		/// </summary>
		public bool IsInverted
		{
		    // True only when the stand flags contain Inverted; with no Microscope instance the
		    // result is false.
		    get 
		    {                
                // Set an inverted property depending on the stand, could be null in designer
                return (Microscope.Instance != null) ? Microscope.Instance.Configuration.Stand.HasFlag(StandCharacteristic.Inverted) : false;         
		    }
		}

		protected override void Device_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
 			 // The base handling runs first; a Configuration change then raises IsInverted so the
 			 // binding on the icon's InvertedProperty reads the stand again.
 			 base.Device_PropertyChanged(sender, e);
             if (e.PropertyName == "Configuration")
                 OnPropertyChanged("IsInverted");
	               
		} 

		/// <summary>
		/// Creates an image using a resource .drawingimage and sets the icon source and the control source.
		/// </summary>
		protected override void InitializeLightPathButtonInformation()
		{	
			// Advanced mode is shown here, while the optovar and observation mode buttons collapse
			// it.
			LightPathButtonInformation.AdvancedModeVisibility = Visibility.Visible;

			// Simple or combined light path button behavior
			LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.CombinedLightPathButton;

			LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Mtb.Controls.ChangerControl";

			// Removing before adding keeps exactly one subscription if initialization runs again,
			// so each icon is bound only once.
			LightPathButtonInformation.IconCreated -= LightPathButtonInformation_IconCreated;
			LightPathButtonInformation.IconCreated += LightPathButtonInformation_IconCreated;

			// The handler is attached before the icon source is added, so an icon created from
			// this source can reach it.
			LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightObjective");

			LightPathButtonInformation.PopupHeadline = "Objective";
		}

	    /// <summary>
	    /// This method is called by the framework when the icon has been loaded
	    /// </summary>
	    /// <param name="sender"></param>
	    /// <param name="e"></param>
	    protected override void LightPathButtonInformation_IconCreated(object sender, System.EventArgs e)
	    {
			// Only PathofLightObjective icons are bound; any other sender is left as it is.
			var icon = sender as PathofLightObjective;
			if (icon == null)
				return;

			// The binding source is this view model, so the PropertyChanged raised for IsInverted
			// updates the icon.
			icon.SetBinding(PathofLightObjective.InvertedProperty, new Binding { Source = this, Path = new PropertyPath("IsInverted") });

			// The three colour paths start at SelectedChangerItem, so a new selection re-evaluates
			// them; each value converter turns the item's value into a brush.
			icon.SetBinding(PathofLightObjective.ContrastMethodColorProperty, new Binding
			{
				Source = this,
				Converter = ValueConverters.ContrastMethodToBrush,
				Path = new PropertyPath("SelectedChangerItem.ContrastMethods")
			});
				
			icon.SetBinding(PathofLightObjective.MagnificationColorProperty, new Binding
			{
				Source = this,
				Converter = ValueConverters.MagnificationToBrush,
				Path = new PropertyPath("SelectedChangerItem.Magnification")
			});
				
			icon.SetBinding(PathofLightObjective.ImmersionTypeColorProperty, new Binding
			{
				Source = this,
				Converter = ValueConverters.ImmersionTypeToBrush,
				Path = new PropertyPath("SelectedChangerItem.Immersions")
			});
				
			// The icon is disabled while the selected objective is not mounted, matching the empty
			// header in that case.
			icon.SetBinding(UIElement.IsEnabledProperty, new Binding
			{
				Source = this,
				Path = new PropertyPath("SelectedChangerItem.IsMounted")
			});
		}

		/// <summary>
		/// This method will be called, when the CanAvailableStateChanged event of the device is called
		/// </summary>
		protected override void SetIconVisibilities()
		{
			// The layout of the objective icon is handled in the imageloadedcallback.
		}
	}

}
