/*
 * Code-behind that only loads the markup of an ocular camera container panel tagged
 * SupportsAdvancedMode(true).
 */
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition.Controls
{
   [SupportsAdvancedMode(true)]
   public partial class OcularCameraContainerControl : ExtendedUserControl
   {
      public OcularCameraContainerControl()
      {
         InitializeComponent();
      }
   }
}
