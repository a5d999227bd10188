/*
 * Code-behind that only loads the markup of the ocular general panel.
 */
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Acquisition.Controls
{
   public partial class OcularGeneralControl : ExtendedUserControl
   {
      public OcularGeneralControl()
      {
         InitializeComponent();
      }
   }
}
