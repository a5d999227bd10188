/*
 * Switches a fixed list of graphic elements between two serialized XML snapshots: the new one on
 * Execute and the old one on Undo. Init copies the elements. It also sorts the elements that sit
 * in layers flagged neither NonMovable nor Resizable into cachedLayers by layer usage, then
 * reports those layers to the view model. ChangeState parses the XML and loads each child storage
 * into the element at the same position. It then raises change notifications on the elements, the
 * view model's selection and the following subsets.
 */
using System;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.ViewModels
{
    public class ChangeGraphicElementsState : IUnRedoCommand
    {
        private const string OverlayXmlRootName = "GraphicElementCollection";

        private object target;
        private string oldXmlText;
        private string newXmlText;

        private GraphicElementCollection cachedElements = null;
        /// <summary>
        /// Left at its default value when the shorter constructor is used. Its name is sent as the
        /// property name of every change notification.
        /// </summary>
        private GraphicEditFlags editMode;

        private GraphicLayerCollection cachedLayers = new GraphicLayerCollection();

        public ChangeGraphicElementsState(object target, GraphicElementCollection elements, string oldState, string newState)
        {
            this.target = target;
            this.oldXmlText = oldState;
            this.newXmlText = newState;

            Init(elements);
        }

        public ChangeGraphicElementsState(object target, GraphicElementCollection elements, string oldState, string newState, GraphicEditFlags editMode)
        {
            this.target = target;
            this.oldXmlText = oldState;
            this.newXmlText = newState;
            this.editMode = editMode;

            Init(elements);
        }

        /// <summary>
        /// Setting OldState or NewState after construction changes what the next Undo or Execute
        /// loads.
        /// </summary>
        public string OldState
        {
            get { return oldXmlText; }
            set { oldXmlText = value; }
        }

        public string NewState
        {
            get { return newXmlText;  }
            set { newXmlText = value; }
        }

        public void Execute()
        {
            ChangeState(newXmlText);
        }

        public void Undo()
        {
            ChangeState(oldXmlText);
        }

        private void Init(GraphicElementCollection elements)
        {
            if (elements != null)
            {
                cachedElements = new GraphicElementCollection();
                foreach (var element in elements)
                {
                    cachedElements.Add(element);
                }

                LayersViewModel viewModel = target as LayersViewModel;
                if (viewModel != null)
                {
                    foreach (var layer in viewModel.Layers)
                    {
                        // A layer carrying either flag is left out. For example, a layer flagged
                        // only Resizable adds nothing to cachedLayers.
                        if ((layer.LayerFlags & (GraphicLayerFlags.ElementsNoMove | GraphicLayerFlags.Resizable)) == GraphicLayerFlags.None)
                        {
                            foreach (var element in elements)
                            {
                                if (layer.Elements.Contains(element))
                                {
                                    // Elements are collected under their source layer's Usage, so
                                    // source layers sharing a usage end up in one cached layer.
                                    GraphicLayer cachedLayer = cachedLayers.EnsureLayer(layer.Usage);
                                    cachedLayer.Elements.Add(element);
                                }
                            }
                        }
                    }
                    // The view model is told about the affected layers as soon as the command is
                    // built, before any Execute.
                    viewModel.HandleStateChange(cachedLayers);
                }
            }
        }

        private void ChangeState(string xmlText)
        {
            // With no elements given, or a null or empty snapshot, the call does nothing.
            if (cachedElements != null && !string.IsNullOrEmpty(xmlText))
            {
                IXStorage st = XStorage.Parse(xmlText);
                try
                {
                    IXStorage[] elementStorages = st.GetElements(null);
                    // The snapshot must hold exactly one entry per cached element, in the same
                    // order the elements were passed. If the counts differ, nothing is loaded and
                    // no error is raised.
                    if (cachedElements.Count == elementStorages.Length)
                    {
                        int i = 0;
                        foreach (IXStorage elementStorage in elementStorages)
                        {
                            elementStorage.LoadElementData(cachedElements[i]);
                            cachedElements[i].NotifyPropertyChanged(editMode.ToString());
                            i++;
                        }

                        LayersViewModel viewModel = target as LayersViewModel;
                        if (viewModel != null && cachedLayers.Count > 0)
                        {
                            viewModel.HandleStateChange(cachedLayers);
                            GraphicElementCollection selElements = viewModel.SelectedElements;
                            // Clearing and then restoring the same selection makes the selection
                            // setter run again on the new element data.
                            viewModel.SelectedElements = null;
                            viewModel.SelectedElements = selElements;

                            // チェンジドイベントを他レイヤーのエレメントにも転送する
                            foreach (var layer in cachedLayers)
                            {
                                foreach (var element in layer.Elements)
                                {
                                    // Every collected element's change is passed on to all
                                    // following subsets, tagged with the usage of the layer it
                                    // came from.
                                    viewModel.SubsetOverlayViewModel.NotifyPropertyChangedInAllNextSubsets(element, editMode.ToString(), layer.Usage.ToString());
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors raised while loading or notifying are logged and not rethrown.
                    // Elements loaded before the error keep their new data.
                    LocalEventLog.Instance.Add(LocalEventType.Error, ex);
                }
            }
        }
    }
}
