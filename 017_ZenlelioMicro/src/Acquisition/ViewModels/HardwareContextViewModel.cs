/*
 * Keeps the active hardware context in step with the panel selected in the left tool area. One
 * lazily created instance subscribes to the tool area's change event in its constructor and
 * applies the current selection once, so the context matches before any change happens. The event
 * handler and UpdateActiveContext both lead to one mapping that turns a panel name into a context
 * name and activates it through the hardware allocator.
 */
using System;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.UI.Configuration;


namespace Zenlelio.Micro.Acquisition.ViewModels
{
    /// <summary>
    /// This is a Singleton-pattern ViewModel class.
    /// </summary>
    public sealed class HardwareContextViewModel : ViewModelBase
    {
        /// <summary>
        /// Lazy&lt;T&gt; with its default mode builds the instance only once, even under concurrent
        /// access, so the event subscription is never made twice.
        /// </summary>
        private static readonly Lazy<HardwareContextViewModel> LazyInstance =
                        new Lazy<HardwareContextViewModel>(() => { return new HardwareContextViewModel(); });

        private HardwareContextViewModel()
        {
            ConfigurationManager.Instance.UIConfiguration.LeftToolArea.CurrentItemChanged
                += LeftToolArea_CurrentItemChanged;

            // Applies the selection already present at creation; without this the context would
            // stay as it was until the user changes panels.
            UpdateActiveContext();
        }

        #region Properties

        public static HardwareContextViewModel Instance
        {
            get
            {
                return LazyInstance.Value;
            }
        }

        #endregion

        public void UpdateActiveContext()
        {
            if (ConfigurationManager.Instance.UIConfiguration.LeftToolArea.CurrentItem != null)
            {
                ModifyActiveHardwareContext(String.Empty,
                    ConfigurationManager.Instance.UIConfiguration.LeftToolArea.CurrentItem.Name);
            }
        }

        private void LeftToolArea_CurrentItemChanged(object sender, ToolAreaCurrentItemChangedArgs e)
        {
            // A cleared selection leaves the active context unchanged.
            if (e.NewItem != null)
            {
                // With no previous item, the old name stays empty.
                string oldItemName = string.Empty;
                if (e.OldItem != null)
                {
                    oldItemName = e.OldItem.Name;
                }

                ModifyActiveHardwareContext(oldItemName, e.NewItem.Name);
            }
        }

        private void ModifyActiveHardwareContext(string oldItemName, string newItemName)
        {
            // A name outside the mapping keeps this empty string, and it is still passed to
            // Activate.
            string newContextName = string.Empty;

            // String == compares ordinally and is case-sensitive, so "camera" matches nothing;
            // "Scan" maps to "PolluxScan".
            if (newItemName == "Ocular" ||
                newItemName == "Camera" ||
                newItemName == "SEMAcquisition")
            {
                newContextName = "Immediate";
            }
            else if (newItemName == "Acquisition")
            {
                newContextName = "Acquisition";
            }
            else if (newItemName == "Scan")
            {
                newContextName = "PolluxScan";
            }

            HardwareAllocator.Instance.Activate(newContextName);
        }
    }
}
