using System.Diagnostics;
namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Contains the recommended settings for the physiology view.
    /// </summary>
    public class PhysiologyViewMode : MetadataStore
    {
        /// <summary>
        /// Gets whether there is a set value for <see cref="Mode "/>.
        /// </summary>
        /// <seealso cref="Mode "/>
        public bool HasMode
        {
            get { return this.HasValue("Mode"); }
        }

        /// <summary>
        /// Gets whether there is a set value for <see cref="FollowAcquisition "/>.
        /// </summary>
        /// <seealso cref="FollowAcquisition "/>
        public bool HasFollowAcquisition
        {
            get { return this.HasValue("FollowAcquisition"); }
        }

        /// <summary>
        /// Gets whether there is a set value for <see cref="ShowTimeLineView   "/>.
        /// </summary>
        /// <seealso cref="ShowTimeLineView   "/>
        public bool HasShowTimeLineView
        {
            get { return this.HasValue("ShowTimeLineView"); }
        }

        /// <summary>
        /// Gets whether there is a set value for <see cref="ShowRatioView "/>.
        /// </summary>
        /// <seealso cref="ShowRatioView "/>
        public bool HasShowRatioView
        {
            get { return this.HasValue("ShowRatioView"); }
        }

        /// <summary>
        /// Gets whether there is a set value for <see cref="ShowMarkerSwitch "/>.
        /// </summary>
        /// <seealso cref="ShowMarkerSwitch "/>
        public bool HasShowMarkerSwitch
        {
            get { return this.HasValue("ShowMarkerSwitch"); }
        }

        /// <summary>
        /// Gets or sets the view mode (probably ratio).
        /// </summary>
        /// <remarks>This method is not yet implemented. Use this property only when cooperating directly with ZENLELIO representatives!</remarks>
        /// <seealso cref="HasMode"/>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public string Mode
        {
            get { return this.GetValue("Mode", string.Empty); }
            set { this.SetValue("Mode", value); }
        }

        /// <summary>
        /// Gets or sets the value indicating whether the display should follow the acquision (true).
        /// </summary>
        /// <remarks>This method is not yet implemented. Use this property only when cooperating directly with ZENLELIO representatives!</remarks>
        /// <seealso cref="HasFollowAcquisition"/>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool FollowAcquisition
        {
            // This reads true when unset, so a missing element means following the acquisition.
            get { return this.GetValue("FollowAcquisition", true); }
            set { this.SetValue("FollowAcquisition", value); }
        }

        /// <summary>
        /// Gets or sets the value indicating whether the timeline view should be shown (true).
        /// </summary>
        /// <remarks>This method is not yet implemented. Use this property only when cooperating directly with ZENLELIO representatives!</remarks>
        /// <seealso cref="HasShowTimeLineView"/>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool ShowTimeLineView
        {
            // This reads true when unset, so the timeline view is shown unless false is stored.
            get { return this.GetValue("ShowTimeLineView", true); }
            set { this.SetValue("ShowTimeLineView", value); }
        }

        /// <summary>
        /// Gets or sets the value indicating whether the ratio view should be shown (true).
        /// </summary>
        /// <remarks>This method is not yet implemented. Use this property only when cooperating directly with ZENLELIO representatives!</remarks>
        /// <seealso cref="HasShowRatioView"/>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool ShowRatioView
        {
            // This reads true when unset, so the ratio view is shown unless false is stored.
            get { return this.GetValue("ShowRatioView", true); }
            set { this.SetValue("ShowRatioView", value); }
        }

        /// <summary>
        /// Gets or sets the value indicating whether the buttons for switching marker displays should be shown (true).
        /// </summary>
        /// <remarks>This method is not yet implemented. Use this property only when cooperating directly with ZENLELIO representatives!</remarks>
        /// <seealso cref="HasShowMarkerSwitch"/>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool ShowMarkerSwitch
        {
            // This reads true when unset, so the marker switch buttons are shown unless false is
            // stored.
            get { return this.GetValue("ShowMarkerSwitch", true); }
            set { this.SetValue("ShowMarkerSwitch", value); }
        }

        /// <summary>
        /// Creates a deep clone of this instance.
        /// </summary>
        /// <returns></returns>
        public PhysiologyViewMode Clone()
        {
            // All settings live in the base value store, so the base clone copies them.
            PhysiologyViewMode clone = new PhysiologyViewMode();
            this.AddClonedItems(clone);
            return clone;
        }
    }
}
