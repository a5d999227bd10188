using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Metadata
{
	/// <summary>
	/// Shuttle and Find calibration marker information.
	/// </summary>
	public class CalibrationMarkerMetadata : MetadataStore
	{
		/// <summary>
		/// New markers start with id "1"; Open then sets the requested id.
		/// </summary>
		private string id = "1";
		private double stageXPosition;
		private double stageYPosition;
		private double focusPosition;

		#region Properties

		/// <summary>
		/// Gets or sets the id of the marker.
		/// </summary>
		public string Id
		{
			get { return id; }
			set { id = value; }
		}

		/// <summary>
		/// Gets or sets the stage x position (in world coordinates).
		/// </summary>
		public double StageXPosition
		{
			get { return stageXPosition; }
			set { stageXPosition = value; }
		}

		/// <summary>
		/// Gets or sets the stage y position (in world coordinates).
		/// </summary>
		public double StageYPosition
		{
			get { return stageYPosition; }
			set { stageYPosition = value; }
		}

		/// <summary>
		/// Gets or sets the focus position (in world coordinates).
		/// </summary>
		public double FocusPosition
		{
			get { return focusPosition; }
			set { focusPosition = value; }
		}

		#endregion

        #region ICloneable Members

		/// <summary>
		/// Creates a clone.
		/// </summary>
		/// <returns>Clone.</returns>
		public CalibrationMarkerMetadata Clone()
		{
			var clone = new CalibrationMarkerMetadata();

			AddClonedItems(clone);

			return clone;
		}

		/// <summary>
		/// Returns the positions as text.
		/// </summary>
		/// <returns>Positions text.</returns>
		public override string ToString()
		{
			// Uses the current culture, so decimal separators depend on the machine.
			return string.Format("({0}, {1}, {2})", StageXPosition, StageYPosition, FocusPosition);
		}

		#endregion

        #region Overriden methods

		protected override void AddClonedItems(MetadataStore store)
		{
			base.AddClonedItems(store);

			var clone = store as CalibrationMarkerMetadata;
			if (clone != null)
			{
				clone.id = this.id;
				clone.stageXPosition = this.stageXPosition;
				clone.stageYPosition = this.stageYPosition;
				clone.focusPosition = this.focusPosition;
			}
		}

		protected override void LoadFromXmlCore(IXStorage st)
		{
			base.LoadFromXmlCore(st);

			// Missing attributes give an empty id and NaN positions, not the constructor defaults.
			this.id = st.GetAttributeValue("Id", string.Empty);
			this.stageXPosition = st.GetAttributeValue("StageXPosition", double.NaN);
			this.stageYPosition = st.GetAttributeValue("StageYPosition", double.NaN);
			this.focusPosition = st.GetAttributeValue("FocusPosition", double.NaN);
		}

		protected override void SaveToXmlCore(IXStorage st)
		{
			base.SaveToXmlCore(st);

			st.SetAttributeValue("Id", this.Id);
			// NaN positions are skipped, so they load back as NaN.
			if (!double.IsNaN(this.stageXPosition))
				st.SetAttributeValue("StageXPosition", this.StageXPosition);
			if (!double.IsNaN(this.stageYPosition))
				st.SetAttributeValue("StageYPosition", this.StageYPosition);
			if (!double.IsNaN(this.focusPosition))
				st.SetAttributeValue("FocusPosition", this.FocusPosition);
		}

		protected override string[] GetSchemaPath()
		{
			return new[] { "ShuttleAndFindCalibration", "Markers", "Marker" };
		}
		#endregion
	}
}
