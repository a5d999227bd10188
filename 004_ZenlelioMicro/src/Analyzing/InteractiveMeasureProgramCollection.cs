/*
 * Lists InteractiveMeasureProgram files kept in the Interactive Measurement Sequences folder,
 * under the same InteractiveMeasurementSequence type name that the program passes to its base. It
 * creates empty programs and limits loading and saving to the .czimp extension.
 */
using Zenlelio.Micro.Document;

namespace Zenlelio.Micro.Analyzing
{
	public class InteractiveMeasureProgramCollection : DocumentCollection<InteractiveMeasureProgram>
	{
		public static readonly string SubFolder = "Interactive Measurement Sequences";

		public InteractiveMeasureProgramCollection() : base("InteractiveMeasurementSequence", SubFolder) { }

		protected override InteractiveMeasureProgram CreateNewItemCore()
		{
			return new InteractiveMeasureProgram();
		}

		protected override string[] GetLoadFileExtensionsCore()
		{
			return new string[] { InteractiveMeasureProgram.Extension };
		}

		protected override string[] GetSaveFileExtensionsCore()
		{
			return new string[] { InteractiveMeasureProgram.Extension };
		}
	}
}
