/*
 * Fixed strings, each equal to its member name. Being const, their values are copied into every
 * calling assembly at build time, so changing a value requires rebuilding those callers.
 */
namespace Zenlelio.Micro.Document;

public static class IndexedNameConstants
{
	public const string Image = "Image";

	public const string LiveImage = "LiveImage";

	public const string Snap = "Snap";

	public const string Continuous = "Continuous";

	public const string Experiment = "Experiment";

	public const string AcquisitionImage = "AcquisitionImage";

	public const string Movie = "Movie";

	public const string MEDFSnap = "MEDFSnap";

	public const string MEDFZStack = "MEDFZStack";

	public const string Function = "Function";

	public const string MultiImage = "MultiImage";

	public const string BatchResult = "BatchResult";

	public const string Measurement = "Measurement";

	public const string Macro = "Macro";

	public const string Table = "Table";
}
