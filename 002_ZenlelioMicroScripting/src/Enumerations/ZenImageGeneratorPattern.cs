namespace Zenlelio.Micro.Scripting.Enumerations
{
    /// <summary>
    /// The patterns of the images to be generated
    /// </summary>
    public enum ZenImageGeneratorPattern
    {
        /// <summary>
        /// The image with a uniform gray value.
        /// </summary>
        Uniform = 0,

        /// <summary>
        /// The vertical ramp image.
        /// </summary>
        RampVertical = 1,
 
        /// <summary>
        /// The horizontal ramp image.
        /// </summary>
        RampHorizontal = 2,

        /// <summary>
        /// The diagonal ramp image.
        /// </summary>
        Ramp = 3,
   
        /// <summary>
        /// The image contains a 2-D gauss shape.
        /// </summary>
        Gaussian = 4,

        /// <summary>
        /// The chess board image.
        /// </summary>
        Checker = 5,

        /// <summary>
        /// The image contains a 2-D cosine shape.
        /// </summary>
        CosineChecker = 6,

        /// <summary>
        /// The image contains a 2-D chirp cosine shape.
        /// </summary>
        ChirpCosine = 7,

        /// <summary>
        /// The image contains a bunch of 2-D chirp cosine which align in a grid.
        /// </summary>
        ChirpChecker = 8,

        /// <summary>
        /// The image contains a bunch of spheres which have random heights and alignments.
        /// </summary>
        RandomSpheres = 9,

        /// <summary>
        /// The image contains a bunch of spheres which align on a grid.
        /// </summary>
        SphereArray = 10,

        /// <summary>
        /// The image contains one sphere.
        /// </summary>
        SingleSphere = 11
    }
}
