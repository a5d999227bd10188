/*
 * Stores TIRF light-source angle limits in the base key-value store. The Has properties tell a
 * stored angle apart from the NaN passed as default, and cloning relies on the base copy alone.
 */
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Metadata
{
	public class LightSourceTIRFMetadata : MetadataStore
	{
		public bool HasMaxAngle
		{
			get { return HasValue("MaxAngle"); }
		}

		public double MaxAngle
		{
			get { return GetValue("MaxAngle", double.NaN); }
			set { SetValue("MaxAngle", value); }
		}

		public bool HasMinAngle
		{
			get { return HasValue("MinAngle"); }
		}

		public double MinAngle
		{
			get { return GetValue("MinAngle", double.NaN); }
			set { SetValue("MinAngle", value); }
		}

		public LightSourceTIRFMetadata Clone()
		{
			var copy = new LightSourceTIRFMetadata();
			AddClonedItems(copy);
			return copy;
		}

		protected override string[] GetSchemaPath()
		{
			return new[] { "LightSourceTIRF" };
		}
	}
}
