/*
 * Code-behind that only loads its markup, for an extended-depth-of-focus panel whose class is
 * tagged SupportsAdvancedMode(false).
 */
using System.Windows.Controls.Primitives;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition.Controls
{
   [SupportsAdvancedMode(false)]
   public partial class ManualExtendedDepthOfFocusControl : ExtendedUserControl
   {
      public ManualExtendedDepthOfFocusControl()
      {
         InitializeComponent();
      }
   }
}
