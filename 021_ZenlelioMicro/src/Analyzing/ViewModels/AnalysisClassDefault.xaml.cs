/*
 * Handles the region-class step. AddNode and RemoveNode change the region class tree held in the
 * shared ImageAnalysisSetting, mark the setting modified, and pass it through its own property
 * setter again. After a removal, the phase channel check runs without a message box. Its result is
 * reported through OnImageAnalysisSettingChanged together with a HasControl notification. Activate
 * and Deactivate hold no state for this step.
 */
using System;
using System.ComponentModel;
using System.Linq;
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
    [AnalysisClassAttribute("AnalysisClassDefault", typeof(AnalysisClassDefault))]
    public class AnalysisClassDefault : AnalysisClassBase
    {
        public const string Key = "AnalysisClassDefault";

        private bool isShowAll;

        #region Constructors and finalizers ---------------------------------

        public AnalysisClassDefault()
        {

        }

        #endregion

        #region private properties -------------------------------------------

        public AnalysisClassDefault MySelf
        {
            get { return this; }
        }

        private Image2dViewModel Viewer2d
        {
            get
            {
                return Viewer as Image2dViewModel;
            }
        }

        

        public bool IsShowAll
        {
            get { return isShowAll; }
            set { isShowAll = value; OnPropertyChanged(nameof(IsShowAll)); }
        }

        #endregion

        #region public methods -----------------------------------------------

        public override void Activate()
        {

        }
        public override void Deactivate()
        {

        }

        public void SetModified()
        {
            ImageAnalysisSetting.IsDataModified = true;
        }

        public void AddNode()
        {
           
            RegionClass parent;
            // With an active template, a new region class pair is added. Otherwise a node is
            // created from the template of the selected region class.
            if (this.ImageAnalysisSetting.IsActiveTemplate)
            {
                parent = this.ImageAnalysisSetting.AddRegionClassPair();
            }
            else
            {
                parent = this.ImageAnalysisSetting.AddNodeFromTemplate(this.ImageAnalysisSetting.SelectedRegionClass);
            }
            
            if( parent == null ) 
                return;

            // Only the first part of the new node is used. A null result, or one without parts,
            // ends the method before anything is marked modified.
            if (parent.Parts.Count < 1)
                return;

            parent = parent.Parts[0];
            if (parent == null)
                return;

            ImageAnalysis2dView view = this.Viewer as ImageAnalysis2dView;
            if (view != null)
            {
                // When the viewer is an ImageAnalysis2dView, the default image channel is set from
                // the document behind its current image.
                ImageDocument filterDocument = view.CurrentImageAccessor.Container as ImageDocument;
                ImageAnalysisSettingHelper.SetDefaultImageChannel(this.ImageAnalysisSetting, filterDocument);
            }

            // Assigning the setting to itself runs its property setter again after the tree has
            // changed.
            this.ImageAnalysisSetting = this.ImageAnalysisSetting;
            SetModified();
        }
        public void RemoveNode()
        {
            // Without a selected region class nothing is removed, but the setting is still
            // reassigned and the check still runs.
            if (this.SelectedRegionClass != null)
            {
                this.ImageAnalysisSetting.RemoveNodeComplete(this.SelectedRegionClass.Name);
                SetModified();
            }

            this.ImageAnalysisSetting = this.ImageAnalysisSetting;
            PhaseChannelCheck(false);
        }

        private bool PhaseChannelCheck(bool msgBox)
        {
            // msgBox is passed through to the helper; RemoveNode passes false.
            bool result = Zenlelio.Micro.Analyzing.Regions.ImageAnalysisSettingHelper.PhaseChannelCheck(
                     this.ImageAnalysisSetting, this.ImageChannels, this.MaskImageDocument, msgBox);

            OnImageAnalysisSettingChanged(result);

            OnPropertyChanged("HasControl");

            return result;
        }

        #endregion

    }
}
