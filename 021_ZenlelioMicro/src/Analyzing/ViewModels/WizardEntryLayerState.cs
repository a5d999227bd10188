/*
 * Hides all display layers and turns off measuring and automatic active-layer selection while a
 * wizard runs, remembering the earlier settings; Pop puts them back, so Push must run first on the
 * same instance.
 */
namespace Zenlelio.Micro.Analyzing.ViewModels
{
    using System.Collections.Generic;
    using System.Windows;

    using Zenlelio.Micro.Graphics;
    using Zenlelio.Micro.ViewModels;

    internal class WizardEntryLayerState
    {
        private List<WizardLayerState> wizardLayerStates = new List<WizardLayerState>();
        private bool oldIsMeasureEnabled;
        private bool oldIsActiveLayerAutomaticSet;
        private LayersViewModel lvm;
        public void Push(LayersViewModel lvm)
        {
            this.lvm = lvm;
            foreach (GraphicLayer layer in this.lvm.Layers)
            {
                // Each WizardLayerState records the layer's visibility and then hides the layer.
                this.wizardLayerStates.Add(new WizardLayerState(layer));
            }

            this.oldIsMeasureEnabled = lvm.IsMeasureEnabled;
            this.oldIsActiveLayerAutomaticSet = this.lvm.IsActiveLayerAutomaticSet;

            this.lvm.IsMeasureEnabled = false;
            this.lvm.IsActiveLayerAutomaticSet = false;
        }

        public void Pop()
        {
            foreach (WizardLayerState wizardLayerState in this.wizardLayerStates)
            {
                // Layers removed from the collection during the wizard are skipped; layers added
                // meanwhile were never recorded and keep their current visibility.
                if (this.lvm.Layers.Contains(wizardLayerState.Layer))
                    wizardLayerState.Layer.Visibility = wizardLayerState.Visibility;
            }
            lvm.IsMeasureEnabled = oldIsMeasureEnabled;
            this.lvm.IsActiveLayerAutomaticSet = oldIsActiveLayerAutomaticSet;
        }
    }

    internal class WizardLayerState
    {
        public WizardLayerState(GraphicLayer layer)
        {
            Layer = layer;
            Visibility = layer.Visibility;
            // Runs after the visibility is captured, so the stored value is the one from before
            // the wizard.
            this.Layer.Visibility = Visibility.Hidden;
        }
        public GraphicLayer Layer { get; set; }
        public Visibility Visibility { get; set; }
    }
}
