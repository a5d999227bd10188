/*
 * Selects which pre-registration filter RegistrationFilters2d applies.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
	public enum RegistrationFilter
	{
        SmoothDifference,

        EnhancedGradient,
	}
}
