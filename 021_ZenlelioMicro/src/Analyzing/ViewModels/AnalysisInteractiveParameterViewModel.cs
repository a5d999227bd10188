/*
 * Base view model for interactive analysis parameters. It holds the viewer, the class view model,
 * the analyzing function, the region collection and the selected region class, all set from
 * outside. From these it derives the overlay, the analyzer data and the regions of the selected
 * class. Setters raise no notifications; callers or subclasses call OnPropertyChanged themselves.
 * Activate, Deactivate and Reset are empty virtual hooks for subclasses.
 */
using System;
using System.ComponentModel;
using Zenlelio.Micro.Analyzing.Apl;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Analyzing.ViewModels;
using CyriTix.ViewModels;
using Zenlelio.Micro.ViewModels;

using Zenlelio.Micro.Analyzing.Parameters;
using Zenlelio.Micro.Analyzing.Processing;

namespace Zenlelio.Micro.Analyzing.ViewModels
{
    public class AnalysisInteractiveParameterViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Protected, so subclasses can reach the field behind the virtual Viewer property
        /// directly.
        /// </summary>
        protected ImageAnalysis2dView viewer = null;

        public event PropertyChangedEventHandler PropertyChanged;

        AnalysisInteractiveParameterBase analysisInteractiveParameter;

        public AnalysisInteractiveParameterViewModel()
        {
        }

        /// <summary>
        /// Gets and sets the AnalysisInteractiveParameter
        /// </summary>
        public AnalysisInteractiveParameterBase AnalysisInteractiveParameter
        {
            get { return analysisInteractiveParameter; }
            set { analysisInteractiveParameter = value; }
        }

        /// <summary>
        /// Gets and sets the classViewModel
        /// </summary>
        public ClassViewModel ClassViewModel { get; set; }

        /// <summary>
        /// Overlay of the ImageAccessor
        /// </summary>
        public LayersViewModel Overlay
        {
            // Reads through Viewer on every call, so a viewer must be set before the overlay is
            // used.
            get { return Viewer.Overlay; }
        }

        /// <summary>
        /// Gets and sets the Viewer
        /// </summary>
        public virtual ImageAnalysis2dView Viewer
        {
            get { return viewer; }
            set { viewer = value; }
        }

        RegionClass selectedRegionClass = null;
        public RegionClass SelectedRegionClass
        {
            get { return selectedRegionClass; }
            set { selectedRegionClass = value; }
        }

        /// <summary>
        /// raises the PropertyChanged event
        /// </summary>
        /// <param name="name">the name of the property which has been changed</param>
        public void OnPropertyChanged(string name)
        {
            // Does nothing when no listener is attached.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Gets the AnalyzerData
        /// </summary>
        public Analyzer2dData AnalyzerData
        {
            // Reads through AnalyzingFunction, so that must be set first; there is no null check
            // here.
            get { return this.AnalyzingFunction.AnalyzerData; }
        }

        /// <summary>
        /// Gets and sets the RegionsCollection
        /// </summary>
        public Regions2dCollection RegionsCollection { get; set; }

        private AnalyzingFunction analyzingFunction;
        /// <summary>
        /// Gets and sets the AnalyzingFunction
        /// </summary>
        public AnalyzingFunction AnalyzingFunction
        {
            get { return analyzingFunction; }
            set { analyzingFunction = value; }
        }

        /// <summary>
        /// Gets the SelectedRegions
        /// </summary>
        public Regions2d SelectedRegions
        {
            // Returns null when no class is selected, no collection is set, or the collection has
            // no entry under the class name. Otherwise returns the Regions2d stored under the
            // selected class's name.
            get
            {
                RegionClass selectedRegionClass = this.SelectedRegionClass;
                if (selectedRegionClass == null)
                {
                    return null;
                }
                if (this.RegionsCollection == null)
                {
                    return null;
                }
                if (this.RegionsCollection.Contains(selectedRegionClass.Name) == false)
                {
                    return null;
                }
                Regions2d regions2d = this.RegionsCollection[selectedRegionClass.Name];
                return regions2d;
            }
        }

        /// <summary>
        /// Empty here; subclasses override these to run their own setup and teardown.
        /// </summary>
        public virtual void Activate()
        {
        }

        public virtual void Deactivate()
        {
        }

        public virtual void Reset()
        {
        }
    }
}
