using System;

namespace Zenlelio.Micro.Reflection
{
    [Flags]
    public enum FunctionPropertyCategories
    {
        /// <summary>
        /// Parameter is the highest bit, 0x200, even though it is listed first. The image and table
        /// roles can be combined by OR.
        /// </summary>
        Parameter = 0x200,
        PrimaryInputImage = 0x1,
        PrimaryOutputImage = 0x2,
        InputImage = 0x4,
        OutputImage = 0x8,
        MultiChannel = 0x10,
        PrimaryInputTable = 0x20,
        InputTable = 0x40,
        PrimaryOutputTable = 0x80,
        OutputTable = 0x100
    }
}
