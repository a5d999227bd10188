/*
 * Adds a license check to built generalized functions. WithLicenseCheck registers a decorator that
 * wraps each function, and the wrapper's OnStarting asks FunctionLicensing about the wrapped core
 * function's runtime type. If that type is unlicensed, the wrapper throws a ZENLicenseException
 * with a localized message naming the function, before the function starts.
 */
using Zenlelio.Micro.Analyzing.Processing;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing.Reflection
{
    public static class GeneralizedFunctionBuilderExtensions
    {
        public static GeneralizedFunctionBuilder WithLicenseCheck(this GeneralizedFunctionBuilder self)
        {
            self.Decorate(gf => new FunctionWithLicenseCheck(gf));
            return self;
        }

        private sealed class FunctionWithLicenseCheck : GeneralizedFunction
        {
            public FunctionWithLicenseCheck(GeneralizedFunction generalizedFunction)
                : base(generalizedFunction)
            {
            }

            protected override void OnStarting()
            {
                if(FunctionLicensing.IsLicensed(CoreFunction.GetType()))
                    return;

                string message = Localizer.Instance.GetStringFormat("ImageProcessingException_NoLicenseFor0", "No license for {0}!", CoreFunction);
                throw new ZENLicenseException(message);
            }
        }
    }
}
