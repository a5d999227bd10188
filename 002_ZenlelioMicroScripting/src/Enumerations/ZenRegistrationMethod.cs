namespace Zenlelio.Micro.Scripting.Enumerations
{
    /// <summary>
    /// The method of registration.
    /// </summary>
    public enum ZenRegistrationMethod
    {
        /// <summary>
        /// Calculates the translation in X and Y.
        /// </summary>
        Translation = 0,
 
        /// <summary>
        /// Calculates the translation in X and Y with isotropic scaling.
        /// </summary>
        TranslationIsoScaling = 1,

        /// <summary>
        /// Calculates the translation and skew scaling in X and Y.
        /// </summary>
        TranslationSkewScaling = 2,

        /// <summary>
        /// Calculates the rotation.
        /// </summary>
        Rotation = 3,
 
        /// <summary>
        /// Calculates the translation in X and Y and the rotation.
        /// </summary>
        TranslationRotation = 4,

        /// <summary>
        /// Calculates the rotation with isotropic scaling.
        /// </summary>
        RotationIsoScaling = 5,

        /// <summary>
        /// Calculates the translation, the rotation and isotropic scaling.
        /// </summary>
        TranslationRotationIsoScaling = 6,

        /// <summary>
        /// Calculates the translation in X and Y, rotation and skew scaling.
        /// </summary>
        Affine = 7
    }
}
