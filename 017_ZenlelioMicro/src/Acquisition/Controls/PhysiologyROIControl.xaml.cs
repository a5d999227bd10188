/*
 * Code-behind that only loads the markup of the physiology region-of-interest panel.
 */
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Acquisition.Controls
{
   /// <summary>
   /// Interaction logic for PhysiologyROIControl.xaml
   /// </summary>
   public partial class PhysiologyROIControl : ExtendedUserControl
   {
      public PhysiologyROIControl()
      {
         InitializeComponent();
      }
   }
}
