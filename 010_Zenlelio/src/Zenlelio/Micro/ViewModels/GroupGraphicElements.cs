/*
 * Groups elements under one group id and undoes it by restoring each element's own values. Init
 * stores every element's GroupId, Use and IsProtected, and links each element to its first layer
 * without the Duplicate flag. Execute writes the new id to the elements and wraps them in a new
 * group object added to the active layer. It then gives all of them the same Use and IsProtected
 * values. Undo writes the stored values back, takes the added group object out of the active layer
 * and puts back the group objects that Execute removed. Both Execute and Undo flip the view model's
 * IsGrouped flag.
 */
using System.Collections.Generic;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.ViewModels
{
    public class GroupGraphicElements : IUnRedoCommand
    {
        private object target;
        private GraphicElementCollection cachedElements;
        private Dictionary<GraphicElement, int> cachedGroupIds;
        private Dictionary<GraphicElement, bool> cachedGroupUse;
        private Dictionary<GraphicElement, bool> cachedGroupProtection;

        private Dictionary<GraphicElement, GraphicLayer> layersReference;
        private GraphicElementGroup addedGroup;
        private List<GraphicElement> removedGroups;
        /// <summary>
        /// With a negative id, Execute still writes that id to every element. It adds no group
        /// object and leaves the selection unchanged.
        /// </summary>
        private int newGroupId = -1;

        public GroupGraphicElements(object target, GraphicElementCollection elements, int groupId)
        {
            this.target = target;
            this.newGroupId = groupId;
            Init(elements);
        }

        public void Execute()
        {
            LayersViewModel viewModel = target as LayersViewModel;
            if (cachedElements != null)
            {
                bool noneUseFlag = false;
                bool isProtectedFlag = false;

                GraphicElementGroup group = new GraphicElementGroup();
                GraphicElementCollection selGroupElements = new GraphicElementCollection();
                removedGroups = new List<GraphicElement>();

                if (newGroupId >= 0)
                {
                    group.GroupId = newGroupId;
                    viewModel.ActiveLayer.Elements.Add(group);
                    addedGroup = group;
                    selGroupElements.Add(group);
                }

                foreach (var element in cachedElements)
                {
                    // Existing group objects among the elements are taken out of the active layer
                    // instead of being nested. They are not given the new id, but the second loop
                    // below still sets their Use and IsProtected.
                    if (element is GraphicElementGroup)
                    {
                        viewModel.ActiveLayer.Elements.Remove(element);
                        removedGroups.Add(element);
                        continue;
                    }

                    if (viewModel != null && layersReference != null && layersReference.ContainsKey(element))
                    {
                        // Going through the view model with the linked layer applies the change
                        // there. Elements with no linked layer get the property set directly.
                        viewModel.SetElementProperty(element, "GroupId", newGroupId, layersReference[element]);
                    }
                    else
                    {
                        element.GroupId = newGroupId;
                    }

                    // Each flag becomes true once any non-group element has it true. For example,
                    // Use values false, true, false give true.
                    if (!noneUseFlag)
                    {
                        noneUseFlag = element.Use;
                    }

                    if (!isProtectedFlag)
                    {
                        isProtectedFlag = element.IsProtected;
                    }

                    group.AddChild(element);
                    selGroupElements.Add(element);
                }

                // A second pass is needed because the shared flag values are only known after
                // every element has been seen.
                foreach (var element in cachedElements)
                {
                    if (viewModel != null && layersReference != null && layersReference.ContainsKey(element))
                    {
                        viewModel.SetElementProperty(element, "Use", noneUseFlag, layersReference[element]);
                        viewModel.SetElementProperty(element, "IsProtected", isProtectedFlag, layersReference[element]);
                    }
                    else
                    {
                        element.Use = noneUseFlag;
                        element.IsProtected = isProtectedFlag;
                    }
                }

                if (newGroupId >= 0)
                {
                    viewModel.SelectedElements = selGroupElements;
                }
            }

            if (viewModel != null)
            {
                // IsGrouped is flipped, not set, so it depends on Execute and Undo strictly taking
                // turns.
                viewModel.IsGrouped = !viewModel.IsGrouped;
            }
        }

        public void Undo()
        {
            LayersViewModel viewModel = target as LayersViewModel;
            if (cachedElements != null && cachedGroupIds != null)
            {
                foreach (var element in cachedElements)
                {
                    if (viewModel != null && layersReference != null && layersReference.ContainsKey(element))
                    {
                        // Undo puts back each element's own earlier id and flags as stored by
                        // Init, not a shared value.
                        viewModel.SetElementProperty(element, "GroupId", cachedGroupIds[element], layersReference[element]);
                        viewModel.SetElementProperty(element, "Use", cachedGroupUse[element], layersReference[element]);
                        viewModel.SetElementProperty(element, "IsProtected", cachedGroupProtection[element], layersReference[element]);
                    }
                    else
                    {
                        element.GroupId = cachedGroupIds[element];
                        element.Use = cachedGroupUse[element];
                        element.IsProtected = cachedGroupProtection[element];
                    }
                }
            }

            if (viewModel != null && addedGroup != null)
            {
                viewModel.ActiveLayer.Elements.Remove(addedGroup);
                addedGroup = null;
            }

            if (viewModel != null && removedGroups != null)
            {
                foreach (var removed in removedGroups)
                {
                    viewModel.ActiveLayer.Elements.Add(removed);
                }
                removedGroups.Clear();
            }

            if (viewModel != null)
            {
                viewModel.IsGrouped = !viewModel.IsGrouped;
            }
        }

        private void Init(GraphicElementCollection elements)
        {
            if (elements != null)
            {
                cachedElements = new GraphicElementCollection();
                cachedGroupIds = new Dictionary<GraphicElement, int>();
                cachedGroupUse = new Dictionary<GraphicElement, bool>();
                cachedGroupProtection = new Dictionary<GraphicElement, bool>();
                foreach (var element in elements)
                {
                    cachedElements.Add(element);
                    // Keyed by element, so an element passed twice keeps a single stored entry.
                    cachedGroupIds[element] = element.GroupId;
                    cachedGroupUse[element] = element.Use;
                    cachedGroupProtection[element] = element.IsProtected;
                }

                LayersViewModel viewModel = target as LayersViewModel;
                GraphicLayerCollection layers = viewModel != null ? viewModel.Layers : null;
                if (viewModel != null && layers != null)
                {
                    layersReference = new Dictionary<GraphicElement, GraphicLayer>();
                    foreach (var element in elements)
                    {
                        for (int i = 0; i < layers.Count; i++)
                        {
                            // Same layer choice as in Execute: the first layer without the
                            // Duplicate flag that holds the element.
                            if ((layers[i].LayerFlags & GraphicLayerFlags.Duplicate) == GraphicLayerFlags.None
                                && layers[i].Elements.Contains(element)
                                && !layersReference.ContainsKey(element))
                            {
                                layersReference.Add(element, layers[i]);
                            }
                        }
                    }
                }
            }
        }
    }
}
