// Stand-in for ColorManagement of the native camera image primitives (absent assembly; the system colour management engine): converts RGB frames between colour profiles. Profiles are named ("*srgb") or ICC files; without a colour engine here, only the conversion between equal profiles (nothing to change) is performed.
using System;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Cameras.Primitives
{
    public class ColorManagement
    {
        public bool UseParallelProcessing { get; set; }

        /// <summary>
        /// Converts the image from the input profile to the output profile; false when the conversion was not performed.
        /// </summary>
        public bool ConvertToProfile(Image2d image, string inputProfile, string outputProfile)
        {
            if (image == null || string.IsNullOrEmpty(inputProfile) || string.IsNullOrEmpty(outputProfile))
            {
                return false;
            }

            return string.Equals(inputProfile.Trim(), outputProfile.Trim(), StringComparison.OrdinalIgnoreCase);
        }
    }
}
