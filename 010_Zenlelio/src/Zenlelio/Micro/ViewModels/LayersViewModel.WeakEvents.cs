/*
 * The partial LayersViewModel swaps in a new set of selected graphic elements. It moves change
 * handlers from the old selection to the new one, picks the active element, and flags a lone grid
 * element. It then compares the old and new selections and raises Selected or Unselected on
 * elements of the active layer. It also builds a small "n/a" drawing brush that stands for a
 * property whose values differ across the selection. A nested WeakEventHandler subscribes to the
 * image view, its display setting and the user graphics document while holding only a weak
 * reference to the view model. Each of its handlers forwards to the view model while it lives and
 * unsubscribes itself once the reference target is gone.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Graphics;
using CyriTix.ViewModels;
using CyriTix;
using Zenlelio.Micro.Resources;
using System.Diagnostics.CodeAnalysis;
using Zenlelio.Micro.Application;
using View = CyriTix.View;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Reflection;
using RPS = Zenlelio.Micro.Resources;



namespace Zenlelio.Micro.ViewModels
{
    /// <summary>
    /// ViewModel for the Layer tools.
    /// </summary>
	public partial class LayersViewModel : ExtendedViewModelBase, IFontSelectorData
	{
        /// <summary>
        /// Adjusts the selected elements. This one wires event handlers for the elements to update
        /// the toolbars properly.
        /// </summary>
        /// <param name="elements">The selected elements.</param>
        private void AdjustSelectedElements(GraphicElementCollection elements)
        {
            // Unregister event handlers for this set of elements
            if (selectedElements != null)
            {
                // Handlers come off the previous selection before the field is replaced; otherwise
                // the old collection and its elements would keep calling into this view model
                // after they are no longer selected.
                selectedElements.CollectionChanged -= OnSelectedElementsCollectionChanged;
                foreach (GraphicElement vm in selectedElements)
                {
                    // Every element of the old selection is detached one by one, since each was
                    // subscribed one by one when it was selected.
                    vm.PropertyChanged -= SelectedElementsPropertyChanged;
                }
            }

            //remember old list of elements
            var oldElements = SelectedElements;

            // Find out grouped elements
            selectedElements = FindGroupedElements(elements);

            // ActiveElement becomes the first element only when something is selected; on a null
            // or empty selection it keeps whatever value it had before.
            if((selectedElements != null) && (selectedElements.Count > 0))
            {
                ActiveElement = selectedElements[0];
            }

            // Register event handlers for this set of elements
            if (selectedElements != null)
            {
                // Watching the collection lets later adds or removes inside the selection reach
                // OnSelectedElementsCollectionChanged without another call to this method.
                selectedElements.CollectionChanged += OnSelectedElementsCollectionChanged;

                foreach (GraphicElement vm in selectedElements)
                {
                    // Each element's own property changes are watched so
                    // SelectedElementsPropertyChanged can refresh the toolbars while the selection
                    // stays the same.
                    vm.PropertyChanged += SelectedElementsPropertyChanged;
                }

                // Grid editing is offered only when exactly one element is selected and it is a
                // GridGraphics; a grid inside a multi-element selection clears IsGridSelected.
                // GridViewModel.GridElement is set only in the single-grid case, so otherwise it
                // keeps the last grid it was given.
                if (selectedElements.Count == 1 && selectedElements[0] is GridGraphics)
                {
                    IsGridSelected = true;
                    this.GridViewModel.GridElement = selectedElements[0] as GridGraphics;

                }
                else
                {
                    IsGridSelected = false;
                }

            }

            // Raise Selected/Unselected events for elements
            foreach (var element in ActiveLayer.Elements)
            {
                // Only elements of ActiveLayer are visited, so selected elements on other layers
                // get no events here. Example: old selection {A, B}, new selection {B, C}; C gets
                // Selected, A gets Unselected, and B gets nothing because it was already selected.
                if(SelectedElements != null && SelectedElements.Contains(element))
                {
                    if (oldElements == null || !oldElements.Contains(element))
                    {
                        element.RaiseEvent("Selected");
                    }
                }
                else if(SelectedElements == null || !SelectedElements.Contains(element))
                {
                    // Unselected is raised only for elements that were in the old selection, so
                    // elements that were never selected receive no event.
                    if (oldElements != null && oldElements.Contains(element))
                    {
                        element.RaiseEvent("Unselected");
                    }
                }
            }

			// Close the format chooser popup if nothing is selected
			if (View != null) 
			{
				// The format chooser overlay is hidden when the new selection is null or empty; a
				// non-empty selection leaves its visibility unchanged.
				if (selectedElements == null || selectedElements.Count < 1)
					View.IsOverlayFormatChooserVisible = false;
			}

            // Properties are resynced only after the new selection and its handlers are in place,
            // so they are read from the new set.
            ResyncPropertiesFromSelection();

            // This runs after the Selected and Unselected events, which were therefore raised
            // against the layer that was active before this call.
            SetActiveLayerFromSelection();

            // Notify changed properties
            OnPropertyChanged("IsOverlaySelected");
            OnPropertyChanged("IsPolygonSelected");
            OnPropertyChanged("IsClosedPolygonSelected");
            // Notify changed selected elements
            OnPropertyChanged("SelectedElements");
        }

        /// <summary>
        /// Creates the inderminate display brush which is used to indicate that current
        /// property value applies to multiple property values.
        /// </summary>
        private void CreateInderminateDisplayBrush()
        {
            // The brush draws the text "n/a" in 8-point white Calibri at the origin, shaped with
            // the current UI culture.
            var drawingGroup = new DrawingGroup();

            using (var dc = drawingGroup.Open())
            {
                dc.DrawText(new FormattedText("n/a",
                        CultureInfo.CurrentUICulture,
                        System.Windows.FlowDirection.LeftToRight,
                        new Typeface("Calibri"),
                        8,
                        System.Windows.Media.Brushes.White), new System.Windows.Point(0, 0));
            }

            // Stretch None and TileMode None keep the text at its drawn size and draw it once,
            // instead of scaling it or repeating it to fill the target area.
            DrawingBrush drawingBrush = new DrawingBrush(drawingGroup);
            drawingBrush.Stretch = System.Windows.Media.Stretch.None;
            drawingBrush.TileMode = TileMode.None;

            this.indeterminateDisplayBrush = drawingBrush;

        }

        #region WeakEventHandler Nested Class
        /// <summary>
        /// The event sources hold delegates to this small wrapper, not to the LayersViewModel; the
        /// view model is reached only through Target, which becomes null once it has been
        /// collected.
        /// </summary>
        private class WeakEventHandler : WeakReference
        {
            private GraphicElementCollection subscribedUserGraphics;

            internal WeakEventHandler(LayersViewModel target) : base(target)
            {
            }

            internal void RegisterToViewPropertyChangedEvents(ImageViewModel view)
            {
                if (view != null)
                {
                    //remove in both case to be sure that we do not reg twice!
                    view.PropertyChanged -= OnViewPropertyChanged;
                    // Removing before adding makes registration idempotent: calling it twice still
                    // leaves exactly one subscription, because delegates to the same method on the
                    // same instance compare equal.
                    view.PropertyChanged += new PropertyChangedEventHandler(OnViewPropertyChanged);
                }
            }

            internal void UnregisterFromViewPropertyChangedEvents(ImageViewModel view)
            {
                if (view != null)
                {
                    // Unregistering from the view also detaches from its current DisplaySetting,
                    // because that subscription is made separately through
                    // RegisterToDisplaySettingPropertyChangedEvents.
                    view.PropertyChanged -= OnViewPropertyChanged;
                    if (view.DisplaySetting != null)
                    {
                        view.DisplaySetting.PropertyChanged -= OnDisplaySettingPropertyChanged;
                    }
                }
            }

            internal void RegisterToDisplaySettingPropertyChangedEvents(
                        View.DisplaySetting displaySetting)
            {
                if (displaySetting != null)
                {
                    // Same remove-then-add pattern, so repeated registration for the same display
                    // setting never doubles the handler.
                    displaySetting.PropertyChanged -= OnDisplaySettingPropertyChanged;
                    displaySetting.PropertyChanged += OnDisplaySettingPropertyChanged;
                }
            }

            internal void UnregisterFromDisplaySettingPropertyChangedEvents(
                        View.DisplaySetting displaySetting)
            {
                if (displaySetting != null)
                {
                    displaySetting.PropertyChanged -= OnDisplaySettingPropertyChanged;
                }
            }

            internal void RegisterToConfigurationManagerEvents()
            {
                // Nothing is registered when ApplicationContext.Current is null, or when
                // UserGraphics or its Graphics collection is null.
                if (ApplicationContext.Current != null)
                {
                    GraphicsDocument graphics = ConfigurationManager.Instance.UserGraphics; 
                    if (graphics != null)
                    {
                        if (graphics.Graphics != null)
                        {
                            // remove in both case to be sure that we do not reg twice!
                            graphics.Graphics.CollectionChanged -= OnConfigurationUserGraphicsCollectionChanged;
                            graphics.Graphics.CollectionChanged += OnConfigurationUserGraphicsCollectionChanged;
                            subscribedUserGraphics = graphics.Graphics;

                            // The document's own property changes are watched so that a replaced
                            // Graphics collection can be picked up in
                            // OnConfigurationUserGraphicsPropertyChanged.
                            graphics.PropertyChanged -= OnConfigurationUserGraphicsPropertyChanged;
                            graphics.PropertyChanged += OnConfigurationUserGraphicsPropertyChanged;
                        }
                    }
                }
            }

            internal void UnregisterFromConfigurationManagerEvents()
            {
                if (ApplicationContext.Current != null)
                {
                    GraphicsDocument graphics = ConfigurationManager.Instance.UserGraphics; 
                    if (graphics != null)
                    {
                        if (graphics.Graphics != null)
                        {
                            graphics.Graphics.CollectionChanged -= OnConfigurationUserGraphicsCollectionChanged;
                            graphics.PropertyChanged -= OnConfigurationUserGraphicsPropertyChanged;
                        }
                    }

                }

            }

           

            private void OnViewPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                // While the view model is alive the event is forwarded to it; once it has been
                // collected the wrapper removes itself from the sender so it stops receiving
                // events.
                LayersViewModel target = (LayersViewModel)this.Target;
                if (target != null)
                {
                    target.OnViewPropertyChanged(sender, e);
                }
                else
                {
                    ImageViewModel view = sender as ImageViewModel;
                    if (view != null)
                    {
                        view.PropertyChanged -= OnViewPropertyChanged;
                    }
                }
            }

            private void OnDisplaySettingPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                // Same forward-or-detach rule as OnViewPropertyChanged, applied to display setting
                // changes.
                LayersViewModel target = (LayersViewModel)this.Target;
                if (target != null)
                {
                    target.OnDisplaySettingPropertyChanged(sender, e);
                }
                else
                {
                    View.DisplaySetting displaySetting = sender as View.DisplaySetting;
                    if (displaySetting != null)
                    {
                        displaySetting.PropertyChanged -= OnDisplaySettingPropertyChanged;
                    }
                }
            }

            private void OnConfigurationUserGraphicsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
                LayersViewModel target = (LayersViewModel)this.Target;
                if (target != null)
                {
                    target.UpdateCustomGraphicsToolbar();
                }
                else
                {
                    // The detach only happens when the sender is a GraphicElementCollection; any
                    // other sender keeps its subscription.
                    GraphicElementCollection collection = sender as GraphicElementCollection;
                    if (collection != null)
                    {
                        collection.CollectionChanged -= OnConfigurationUserGraphicsCollectionChanged;
                    }

                }
            }

            private void OnConfigurationUserGraphicsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                // Only a "Graphics" property change matters here; changes to any other property of
                // the document are ignored.
                if (e.PropertyName == "Graphics")
                {
                    // On a "Graphics" change the handler attaches to the collection that
                    // UserGraphics now holds, then either refreshes the custom graphics toolbar or
                    // detaches from the document.
                    if (subscribedUserGraphics != null)
                    {
                        subscribedUserGraphics.CollectionChanged -= OnConfigurationUserGraphicsCollectionChanged;
                    }
                    subscribedUserGraphics = ConfigurationManager.Instance.UserGraphics.Graphics;
                    subscribedUserGraphics.CollectionChanged -= OnConfigurationUserGraphicsCollectionChanged;
                    subscribedUserGraphics.CollectionChanged += OnConfigurationUserGraphicsCollectionChanged;

                    LayersViewModel target = (LayersViewModel)this.Target;
                    if (target != null)
                    {
                        target.UpdateCustomGraphicsToolbar();
                    }
                    else
                    {
                        GraphicsDocument graphics = sender as GraphicsDocument;
                        if (graphics != null)
                        {
                            graphics.PropertyChanged -= OnConfigurationUserGraphicsPropertyChanged;
                        }

                    }


                }
            }

           
        }
        #endregion
    }
}
