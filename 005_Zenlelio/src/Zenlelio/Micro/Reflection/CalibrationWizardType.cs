/*
 * Names the two kinds of calibration wizard: Calibration and Test.
 */
namespace Zenlelio.Micro.Reflection
{
	public enum CalibrationWizardType
	{
		Calibration,
		Test
	}
}
