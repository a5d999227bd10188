/*
 * Exposes the rigid registration template without a fixed register dimension.
 */
using CyriTix;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// This function aligns the views in a multi view image.
    /// </summary>
    [Function("RigidRegistration", "This function aligns the views in a multi view image.")]
    public sealed class RigidRegistration : RigidRegistrationTemplate
    {
        /// <summary>
        /// Redeclaring the property only adds the FunctionProperty attribute, so the register
        /// dimension becomes a selectable parameter.
        /// </summary>
        [FunctionProperty]
        public override ImageDimension RegisterDimension { get => base.RegisterDimension; set => base.RegisterDimension = value; }
    }
}
