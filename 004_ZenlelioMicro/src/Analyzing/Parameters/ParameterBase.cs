/*
 * Provides shared plumbing for analysis step settings: a Source string persisted as an XML
 * element, an event reporting setting changes with a step-enabled flag, property-change
 * notification, a modification counter, and references to the settings, viewer, image and mask
 * documents. AnalysisClassBase and AnalysisChannelBase each repeat the same pattern. The class
 * variant also derives SelectedRegionClass, HasControl and HasSettingTemplate from the
 * ImageAnalysisSetting, while the channel variant adds a wizard and a split viewer. Derived
 * classes extend persistence through the LoadFromXmlCore and SaveToXmlCore hooks and extend
 * copying through Copy.
 */
using System;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Analyzing.Processing;
using System.ComponentModel;
using CyriTix;
using CyriTix.View;

namespace Zenlelio.Micro.Analyzing.Parameters
{
    public class AnalysisBaseBase
    {
        private string source;
        public string Source
        {
            get { return this.source; }
            set { this.source = value; }
        }

        public event EventHandler<ImageAnalysisSettingChangedEventArgs> ImageAnalysisSettingChanged;
        /// <summary>
        /// Raises the event only when a handler is attached, passing the flag into
        /// ImageAnalysisSettingChangedEventArgs unchanged.
        /// </summary>
        public void OnImageAnalysisSettingChanged(bool isStepEnabled)
        {
            if (this.ImageAnalysisSettingChanged != null)
                this.ImageAnalysisSettingChanged(this, new ImageAnalysisSettingChangedEventArgs(isStepEnabled));
        }
        /// <summary>
        /// Public entry point so that outside code can raise the event; it simply forwards to
        /// OnImageAnalysisSettingChanged.
        /// </summary>
        public void RaiseImageAnalysisSettingChanged(bool isStepEnabled)
        {
            this.OnImageAnalysisSettingChanged(isStepEnabled);
        }
    }

    public class AnalysisClassBase : AnalysisBaseBase, INotifyPropertyChanged, ICloneable, IXPersistable
    {
        /// <summary>
        /// Grows by one per Touch; nothing here resets it.
        /// </summary>
        private int modificationCount = 0;

        private object viewer;
        private ImageAnalysisSetting imageAnalysisSetting;
        private ImageDocument imageDocument;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Assigning a new setting raises no PropertyChanged.
        /// </summary>
        public ImageAnalysisSetting ImageAnalysisSetting
        {
            get { return this.imageAnalysisSetting; }
            set
            {
                this.imageAnalysisSetting = value;
            }
        }

        /// <summary>
        /// Reads through to the attached setting and gives null when there is none; assigning asks
        /// the attached setting, if any, to raise its selected-class-changed notification (the
        /// setting's selected class is the class whose IsSelected is set).
        /// </summary>
        public RegionClass SelectedRegionClass
        {
            get
            {
                if (this.ImageAnalysisSetting == null)
                    return null;
                return this.ImageAnalysisSetting.SelectedRegionClass;
            }
            set
            {
                if (this.ImageAnalysisSetting == null)
                    return;
                this.ImageAnalysisSetting.RaiseSelectedRegionClassChanged();
            }
        }

        public object Viewer
        {
            get { return this.viewer; }
            set { this.viewer = value; }
        }

        private ImageDocument maskImageDocument;
        public ImageDocument ImageDocument
        {
            get { return this.imageDocument; }
            set { this.imageDocument = value; }
        }

        public ImageDocument MaskImageDocument
        {
            get { return this.maskImageDocument; }
            set { this.maskImageDocument = value; }
        }

        private ChannelSettingCollection imageChannels;
        public ChannelSettingCollection ImageChannels
        {
            get { return imageChannels; }
            set 
            { 
                // Of the setters in this class, only this one raises PropertyChanged.
                imageChannels = value;
                OnPropertyChanged("ImageChannels");
            }
        }

        public bool HasSettingTemplate
        {
            get
            {
                // True only when a setting is attached, HasControl holds and the setting reports a
                // template.
                ImageAnalysisSetting ias = this.ImageAnalysisSetting;
                if (ias == null)
                    return false;
                if (!this.HasControl)
                    return false;
                if (ias.HasTemplate)
                    return true;
                return false;
            }
        }

        public bool HasControl
        {
            get
            {
                // False only when no setting is attached or ClassSelectSource is exactly
                // "ClassSelectSourceEmpty"; a null or empty source counts as having control.
                ImageAnalysisSetting ias = this.ImageAnalysisSetting;
                if (ias == null)
                    return false;
                if (String.IsNullOrEmpty(ias.ClassSelectSource) || ias.ClassSelectSource != "ClassSelectSourceEmpty")
                    return true;
                return false;
            }
        }

        public bool IsSelectedRegionClass
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Virtual, so derived classes may report their own count; the base value grows by one per
        /// Touch.
        /// </summary>
        public virtual int ModificationCount
        {
            get { return this.modificationCount; }
        }

        public virtual void Activate()
        {            
        }

        public virtual void Deactivate()
        {
        }

        // ICloneable implementation -------------------------------------------------
        public virtual void Copy(AnalysisClassBase src)
        {
            // Copies only Source and the ImageAnalysisSetting; the viewer, documents, channels and
            // modification count keep this object's values.
            this.Source = src.Source;
            this.imageAnalysisSetting = src.ImageAnalysisSetting;
        }

        public virtual object Clone()
        {
            return null;
        }

        // IXPersistable implementation ----------------------------------------------
        void IXPersistable.LoadFromXml(IXStorage st)
        {
            // These are explicit interface implementations, reachable only through IXPersistable:
            // Source is read first, then the derived hook loads its own data from the same
            // storage.
            this.Source = st.GetElementValue("Source", string.Empty);
            LoadFromXmlCore(st);
        }

        void IXPersistable.SaveToXml(IXStorage st)
        {
            // Saving mirrors loading: Source first, then SaveToXmlCore.
            st.SetElementValue("Source", this.Source);
            SaveToXmlCore(st);
        }

        protected virtual void LoadFromXmlCore(IXStorage st)
        {
        }

        protected virtual void SaveToXmlCore(IXStorage st)
        {
        }
        protected void Touch()
        {
            // Touch raises no event; callers that need notification call OnPropertyChanged
            // separately.
            this.modificationCount++;
        }

        // helper ----------------------------------------------------------
        protected void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>
    /// Same pattern as AnalysisClassBase, without the region-class helpers but with an analyzer
    /// wizard and a split viewer.
    /// </summary>
    public class AnalysisChannelBase : AnalysisBaseBase, INotifyPropertyChanged, ICloneable, IXPersistable
    {
        private int modificationCount = 0;

        private object viewer, splitViewer;
        private ImageAnalysisSetting imageAnalysisSetting;
        private ImageDocument imageDocument;
        private ChannelSettingCollection imageChannels;

        private IAnalyzerWizard analyzerWizard;



        public event PropertyChangedEventHandler PropertyChanged;

        public IAnalyzerWizard AnalyzerWizard
        {
            get { return this.analyzerWizard; }
            set { this.analyzerWizard = value; }
        }

        public ImageAnalysisSetting ImageAnalysisSetting
        {
            get { return this.imageAnalysisSetting; }
            set { this.imageAnalysisSetting = value; }
        }

        public object Viewer
        {
            get { return this.viewer; }
            set { this.viewer = value; }
        }

        public object SplitViewer
        {
            get { return this.splitViewer; }
            set { this.splitViewer = value; }
        }

        public ImageDocument ImageDocument
        {
            get { return this.imageDocument; }
            set { this.imageDocument = value; }
        }

        private ImageDocument maskImageDocument;
        public ImageDocument MaskImageDocument
        {
            get { return this.maskImageDocument; }
            set { this.maskImageDocument = value; }
        }

        public ChannelSettingCollection ImageChannels
        {
            get { return imageChannels; }
            set
            {
                // As in AnalysisClassBase, ImageChannels is the only setter here that raises
                // PropertyChanged.
                imageChannels = value;
                OnPropertyChanged("ImageChannels");
            }
        }

        public virtual int ModificationCount
        {
            get { return this.modificationCount; }
        }


        public virtual void Activate()
        {
        }

        public virtual void Deactivate()
        {
        }

        // ICloneable implementation -------------------------------------------------
        public virtual void Copy(AnalysisChannelBase src)
        {
            // Copies Source and the ImageAnalysisSetting only; the wizard, viewers, documents and
            // channels are left as they are.
            this.Source = src.Source;
            this.imageAnalysisSetting = src.ImageAnalysisSetting;
        }

        public virtual object Clone()
        {
            return null;
        }

        // IXPersistable implementation ----------------------------------------------
        void IXPersistable.LoadFromXml(IXStorage st)
        {
            // Same order as in AnalysisClassBase: Source, then LoadFromXmlCore.
            this.Source = st.GetElementValue("Source", string.Empty);
            LoadFromXmlCore(st);
        }

        void IXPersistable.SaveToXml(IXStorage st)
        {
            st.SetElementValue("Source", this.Source);
            SaveToXmlCore(st);
        }

        protected virtual void LoadFromXmlCore(IXStorage st)
        {
        }

        protected virtual void SaveToXmlCore(IXStorage st)
        {
        }
        protected void Touch()
        {
            // Incremented only here, and no event is raised.
            this.modificationCount++;
        }

        // helper ----------------------------------------------------------
        protected void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

    }


}
