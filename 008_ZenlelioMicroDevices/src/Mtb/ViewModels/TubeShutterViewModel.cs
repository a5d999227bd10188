/*
 * Tube shutter shown as a toggle button. Its horizontal shutter icon follows the device's
 * ActualIsClosed value through a binding that is added each time the button information reports a
 * created icon.
 */
namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    using System.Windows;
    using System.Windows.Data;
    using Devices.ViewModels;
    using Reflection;
    using Resources.Icons;

    [DeviceViewModel("MTBTubeShutter")]
    public class TubeShutterViewModel : LightShutterViewModel
    {
        protected override void InitializeLightPathButtonInformation()
        {
            this.LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.ToggleCommand;
            this.LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Mtb.Controls.LightShutterControl";
            // Unsubscribing before subscribing keeps exactly one handler even if this
            // initialization runs more than once.
            this.LightPathButtonInformation.IconCreated -= this.LightPathButtonInformation_IconCreated;
            this.LightPathButtonInformation.IconCreated += this.LightPathButtonInformation_IconCreated;
            this.LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightShutterHorizontal");
            this.LightPathButtonInformation.PopupHeadline = "Tube Shutter";
        }

        private void LightPathButtonInformation_IconCreated(object sender, System.EventArgs e)
        {
            // Icons of any other type are ignored; only the horizontal shutter icon has the
            // IsClosed property to bind.
            var icon = sender as PathOfLightShutterHorizontal;

            if (icon == null)
            {
                return;
            }

            var binding = new Binding();
            // The source is whatever device object is attached when the icon is created, and the
            // binding path is its ActualIsClosed property.
            binding.Source = this.Device;
            binding.Path = new PropertyPath("ActualIsClosed", new object[0]);
            icon.SetBinding(PathOfLightShutterHorizontal.IsClosedProperty, binding);
        }
    }
}
