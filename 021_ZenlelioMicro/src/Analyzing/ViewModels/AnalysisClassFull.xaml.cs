/*
 * Extends the default region-class step with a switch for the setting's IsActiveTemplate flag. In
 * AddNode, this flag decides between adding a region class pair and building a node from the
 * selected class's template.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zenlelio.Micro;
using Zenlelio.Micro.Analyzing.Parameters;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Analyzing.ViewModels;
using CyriTix;
using CyriTix.ViewModels;
using CyriTix.View;
using Zenlelio.Micro.Scripting;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;
using System.Windows.Threading;

namespace Zenlelio.Micro.Analyzing.ViewModels
{
    [AnalysisClassAttribute("AnalysisClassFull", typeof(AnalysisClassFull))]
    public class AnalysisClassFull : AnalysisClassDefault
    {
        public const string Key = "AnalysisClassFull";

        #region Constructors and finalizers ---------------------------------

        public AnalysisClassFull()
        {

        }

        #endregion

        public bool IsActiveTemplate
        {
            get { return ImageAnalysisSetting.IsActiveTemplate; }
            set
            {
                // Reassigning the setting after the flag changes sends it through the property
                // setter, as AddNode and RemoveNode do.
                ImageAnalysisSetting.IsActiveTemplate = value;
                ImageAnalysisSetting = ImageAnalysisSetting;
            }
        }

       
    }
}
