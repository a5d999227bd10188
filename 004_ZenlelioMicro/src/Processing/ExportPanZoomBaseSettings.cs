/*
 * Extends the shared export settings with a pan option and a zoom factor kept between 0 and 1. Its
 * SetDefaultCore hides the base one and calls it first, so the base constructor applies base
 * defaults, and then this constructor applies them again plus pan and zoom. DeepCopyFrom and the
 * XML overrides follow the same pattern of handling the base part first and then the two extra
 * fields.
 */
using System.Windows;
using System.Runtime.Serialization;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Base class for all export settings, that also contain pan/zoom information.
    /// Base class for low-level image export settings as well as settings for the export processor.
    /// </summary>
    public abstract class ExportPanZoomBaseSettings : ExportBaseSettings
    {
        #region IXPersistableNames
        /// <summary>
        /// Hides the base class's names class, so Zoom and PanOption here refer to this class's own
        /// element names.
        /// </summary>
        private static class IXPersistableNames
        {
            public const string PanOption = "PanOption";
            public const string Zoom = "Zoom";
        }
        #endregion

        #region fields
        private PanOption panOption;
        private double zoom;
        #endregion

        #region constructor

        /// <summary>
		/// default settings
        /// </summary>
        protected ExportPanZoomBaseSettings()
        {
            // The base constructor has already run, so base defaults are set twice and then pan
            // and zoom are set.
            SetDefaultCore();
        }
        #endregion

        #region properties

        [DataMember]
        public PanOption Pan_Option
        { get { return panOption; } set { panOption = value; } }

        [DataMember]
        public double Zoom
        {
            // The setter clamps the value, for example 2.5 becomes 1 and -0.3 becomes 0.
            // DeepCopyFrom assigns the field directly and bypasses this clamp, while XML loading
            // goes through it.
            get { return zoom; }
            set
            {
                if (value < 0)
                    zoom = 0;
                else if (value > 1)
                    zoom = 1;
                else
                    zoom = value;
            }
        }
        #endregion

        #region methods
        #region public methods
        /// <summary>
        /// load default settings
        /// </summary>
        public override void SetDefault()
        {
            SetDefaultCore();
        }

        /// <summary>
        /// copy all date from "other" instance i to current instance
        /// </summary>
        /// <param name="other"></param>
        public void DeepCopyFrom(ExportPanZoomBaseSettings other)
        {
            // Overloads the base method rather than overriding it, so which version runs depends
            // on the static type of the argument.
            base.DeepCopyFrom( other );
            panOption					= other.panOption;
            zoom						= other.zoom;
        }
        #endregion

        #region privat methods
        /// <summary>
        /// set default values common to all derived classes
        /// </summary>
        protected void SetDefaultCore()
        {
            base.SetDefaultCore();

            panOption = PanOption.All;
            zoom = 1.0;
        }
        #endregion
        #endregion

        #region IXPersistable
		protected override void LoadFromXmlCore(IXStorage st)
		{
			// Elements are read by name, so reading Zoom before PanOption while SaveToXmlCore
			// writes them the other way round does no harm.
			base.LoadFromXmlCore( st );
			Zoom = st.GetElementValue( IXPersistableNames.Zoom, Zoom );
			Pan_Option = st.GetConvertedElementValue( IXPersistableNames.PanOption, Pan_Option );
		}
		protected override void SaveToXmlCore(IXStorage st)
		{
			base.SaveToXmlCore( st );
			st.AddElementValue( IXPersistableNames.PanOption, Pan_Option.GetInvariantStringFromEnum() );
			st.AddElementValue( IXPersistableNames.Zoom, Zoom.GetInvariantStringFromDouble() );
		}
        #endregion
    }
}
