/*
 * The UI automation peer that the suite's controls hand to automation clients (UI tests, screen
 * readers): a framework element peer whose localized control type is the name the control gives
 * itself ("processing method", "doc. area"), or the element's own when none is set.
 */
using System.Windows;
using System.Windows.Automation.Peers;

namespace Zenlelio.Micro.Utilities.UIAutomation
{
    public class CustomAutomationPeer : FrameworkElementAutomationPeer
    {
        public CustomAutomationPeer(FrameworkElement owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Gets or sets the control type name that automation clients read.
        /// </summary>
        public string LocalizedClassName { get; set; }

        protected override string GetLocalizedControlTypeCore()
        {
            return string.IsNullOrEmpty(this.LocalizedClassName) ? base.GetLocalizedControlTypeCore() : this.LocalizedClassName;
        }
    }
}
