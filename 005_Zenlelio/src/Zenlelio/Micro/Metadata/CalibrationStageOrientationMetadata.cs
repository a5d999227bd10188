namespace Zenlelio.Micro.Metadata
{
	/// <summary>
	/// Calibration stage orientation metadata.
	/// </summary>
	public class CalibrationStageOrientationMetadata : MetadataStore
	{
		/// <summary>
		/// Zero means unset; only +1 or -1 is treated as a usable direction.
		/// </summary>
		private int x = 0;
		private int y = 0;

		#region Properties

		/// <summary>
		/// Gets or sets the x.
		/// </summary>
		public int X
		{
			get { return x; }
			set { x = value; }
		}

		/// <summary>
		/// Gets or sets the y.
		/// </summary>
		public int Y
		{
			get { return y; }
			set { y = value; }
		}

		/// <summary>
		/// Gets whether the X is a valid value that can be used for calculation.
		/// </summary>
		public bool HasValidX { get { return x == 1 || x == -1; } }

		/// <summary>
		/// Gets whether the Y is a valid value that can be used for calculation.
		/// </summary>
		public bool HasValidY { get { return y == 1 || y == -1; } }
		#endregion

		#region ICloneable Members

		/// <summary>
		/// Clones this instance.
		/// </summary>
		public CalibrationStageOrientationMetadata Clone()
		{
			var clone = new CalibrationStageOrientationMetadata();

			AddClonedItems(clone);

			return clone;
		}
		#endregion

        #region Overriden methods

		protected override void AddClonedItems(MetadataStore store)
		{
			base.AddClonedItems(store);

			var clone = store as CalibrationStageOrientationMetadata;
			if (clone != null)
			{
				clone.x = this.x;
				clone.y = this.y;
			}
		}

		protected override void LoadFromXmlCore(IXStorage st)
		{
			base.LoadFromXmlCore(st);

			// Missing attributes load as 0, which reads as not valid.
			this.x = st.GetAttributeValue("X", 0);
			this.y = st.GetAttributeValue("Y", 0);
		}

		protected override void SaveToXmlCore(IXStorage st)
		{
			base.SaveToXmlCore(st);

			// An int is never NaN, so both values are always written, including 0.
			if (!double.IsNaN(this.x))
				st.SetAttributeValue("X", this.X);
			if (!double.IsNaN(this.y))
				st.SetAttributeValue("Y", this.Y);
		}

		protected override string[] GetSchemaPath()
		{
			return new[] { "ShuttleAndFindCalibration", "StageOrientation" };
		}
        #endregion
	}
}
