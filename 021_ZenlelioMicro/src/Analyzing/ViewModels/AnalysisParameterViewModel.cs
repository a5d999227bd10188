/*
 * Base view model that ties one analysis parameter and one image viewer to a Segment event, which
 * asks for the analysis to rerun. A PropertyChanged subscription on the current parameter raises
 * Segment on any change. Activate and Deactivate attach and detach an overlay listener. When a
 * shape is drawn, that listener stamps the shape with the selected region class and requests a
 * segmenter update. Disconnect undoes both subscriptions.
 */
using System;
using System.Linq;
using Zenlelio.Micro.Analyzing.Parameters;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.ViewModels;
using Zenlelio.Micro.ViewModels;

namespace Zenlelio.Micro.Analyzing.ViewModels
{
    /// <summary>
    /// Provides a base view model for an analysis parameter.
    /// Parameters can be displayed in a list, like numerical
    /// parameters, points, intensity, areas, etc.
    /// One of the most important functions are the reactions on updating
    /// of the analysis parameter. If this occurs, the analysis function
    /// connected to this parameter has to be restarted. The updating motivates
    /// restart of analysis by raising the event.
    /// </summary>
    public class AnalysisParameterViewModel
    {
        public AnalysisParameterViewModel()
        {
        }

        /// <summary>
        /// This event is called from any function, when  
        /// AnalysisParameter or ImageAnalysis2dView has changed!
        /// or something published by the base class
        /// </summary>
        public event EventHandler<SegmentEventArgs> Segment;

        /// <summary>
        /// Backing fields. The parameter field always holds the object whose PropertyChanged is
        /// wired to Viewer_PropertyChanged.
        /// </summary>
        private AnalysisParameterBase analysisParameter;
        private ImageAnalysis2dView viewer;
        private RegionClass selectedRegionClass;


        public virtual AnalysisParameterBase AnalysisParameter
        {
            get
            {
                return analysisParameter;
            }
            set 
            {
                // The handler is moved from the old parameter to the new one, so only the current
                // parameter can trigger segmentation. Setting null detaches without reattaching.
                if (analysisParameter != null)
                {
                    analysisParameter.PropertyChanged -=
                        new System.ComponentModel.PropertyChangedEventHandler(
                            Viewer_PropertyChanged);
                }
                analysisParameter = value;
                if (analysisParameter != null)
                {
                    analysisParameter.PropertyChanged +=
                        new System.ComponentModel.PropertyChangedEventHandler(
                            Viewer_PropertyChanged);
                }
            }
        }

        /// <summary>
        /// Reads through Viewer, so Viewer must be set before this is used.
        /// </summary>
        public LayersViewModel Overlay
        {
            get
            {
                return Viewer.Overlay;
            }
        }

        public virtual ImageAnalysis2dView Viewer
        {
            get
            {
                return viewer;
            }
            set
            {
                viewer = value;
            }
        }

        public RegionClass SelectedRegionClass
        {
            get
            {
                return this.selectedRegionClass;
            }
            set
            {                
                selectedRegionClass = value;
            }
        }

        /// <summary>
        /// Analysis parameters can be disconnected of and also
        /// be connected to a viewer
        /// </summary>
        public virtual void Activate()
        {
            // Removing before adding keeps repeated activation from doubling the overlay handler.
            Viewer.Overlay.PropertyChanged -=
                Overlay_PropertyChanged;
            Viewer.Overlay.PropertyChanged +=
                Overlay_PropertyChanged;

            // For a teach-classifier parameter, the active layer's flags are replaced with
            // ColorUndefined alone while the parameter is active.
            if (this.AnalysisParameter is AnalysisParameterTeachClassifier)
            {                
                if(Viewer.Overlay.ActiveLayer != null)                
                    Viewer.Overlay.ActiveLayer.LayerFlags = GraphicLayerFlags.ColorUndefined;
            }
        }

        /// <summary>
        /// Analysis parameters can be disconnected of and also
        /// be connected to a viewer. When no connection to a viewer
        /// is established, an event listener is created, that makes
        /// it possible to connect to another viewer.
        /// </summary>
        public virtual void Deactivate()
        {
            if (Viewer != null)
                Viewer.Overlay.PropertyChanged -=
                    Overlay_PropertyChanged;

            // Deactivation replaces the teach-classifier layer's flags with a combination that
            // includes Locked and Transparent.
            if (this.AnalysisParameter is AnalysisParameterTeachClassifier)
            {
                if (Viewer != null && Viewer.Overlay.ActiveLayer != null)
                    Viewer.Overlay.ActiveLayer.LayerFlags =
                        GraphicLayerFlags.Locked |
                        GraphicLayerFlags.Transparent | //Added to make the layer render after graphics of layer -> Graphic layers hide/unhide/redraw the white intensity graphic's.
                        GraphicLayerFlags.ColorUndefined ^ // All flags have been enabled for the layer, so color undefined is disabled
                        GraphicLayerFlags.Visible;
            }
        }

        private void Overlay_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Changes to these two overlay properties never affect segmentation and are dropped
            // early.
            if (e.PropertyName == "IsShapeSelectionKept") return;
            if (e.PropertyName == "NextNewShapeCategory") return;

            // enable only when view has new shape
            // and draw command is enabled
            if (e.PropertyName == "NewGraphicElementDrawn")
            {
                LayersViewModel layers = sender as LayersViewModel;

                if (layers == null) return;
                // The event fires on both transitions of the flag; only the transition to true
                // means a shape was just drawn.
                if (!layers.NewGraphicElementDrawn) return;

                GraphicElementCollection geColl = Viewer.Overlay.ActiveLayer.Elements;

                int count = geColl.Count;

                // The newest element is the last in the active layer. It is tagged only when a
                // region class is selected; otherwise the shape stays untagged and no update is
                // raised.
                if (count > 0 && this.selectedRegionClass != null)
                {
                    GraphicElement ge = geColl[count - 1];
                    // The class id and the class brush mark the shape, and protection is set once
                    // it belongs to a class.
                    ge.ClassId = selectedRegionClass.ID;
                    ge.Stroke = selectedRegionClass.Brush;
                    ge.IsProtected = true;

                    UpdateSegmenter();
                }
            }
        }

        /// <summary>
        /// UpdateSegmenter, ResetSegmenter and any parameter change differ only in the event type
        /// passed to subscribers.
        /// </summary>
        public void UpdateSegmenter()
        {
            RaiseSegment(SegmentEventType.UpdateSegmenter);
        }

        public void ResetSegmenter()
        {
            RaiseSegment(SegmentEventType.ResetSegmenter);
        }

        public void RemoveAll()
        {
        }

        /// <summary>
        /// Disconnect analysis parameter
        /// It is important, that one can disconnect a
        /// parameter!!
        /// </summary>
        public virtual void Disconnect()
        {
            if (Viewer != null)
                Viewer.Overlay.PropertyChanged -=
                    Overlay_PropertyChanged;

            // Going through the property setter also detaches the parameter's PropertyChanged
            // handler.
            AnalysisParameter = null;

            RemoveAll();
        }

        protected void RaiseSegment(SegmentEventType type)
        {
            // Copying to a local lets the null check tell whether anyone subscribes; with no
            // subscriber nothing is raised.
            EventHandler<SegmentEventArgs> handler = Segment;
            if (handler != null)
            {
                Segment(this, new SegmentEventArgs(type));
            }
        }

        /// <summary>
        /// Any property change on the parameter, whatever its name, triggers a full segmentation.
        /// </summary>
        private void Viewer_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            RaiseSegment(SegmentEventType.Segment);
        }
    }
}
