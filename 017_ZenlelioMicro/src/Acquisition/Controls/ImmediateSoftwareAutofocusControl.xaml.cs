/*
 * Code-behind that only loads the markup of a software autofocus panel tagged
 * SupportsAdvancedMode(true).
 */
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition.Controls
{
   [SupportsAdvancedMode(true)]
   public partial class ImmediateSoftwareAutofocusControl : ExtendedUserControl
   {
      public ImmediateSoftwareAutofocusControl()
      {
         InitializeComponent();
      }
   }
}
