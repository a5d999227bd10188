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
        OutputTable = 0x100,

        // The names the functions of the other parts give these roles: each stands for the role
        // above that the framework looks the property up by (None is no role). The document
        // categories of a picker add 0x1000 (optional), 0x2000 (mandatory), 0x4000 (processed).
        AffectChannel = Parameter | MultiChannel,
        ImageIn = PrimaryInputImage | InputImage,
        ImageOut = PrimaryOutputImage | OutputImage,
        ImageProcessing = PrimaryInputImage | PrimaryOutputImage | InputImage | OutputImage,
        MandatoryInputDataTable = InputTable | 0x2000,
        MandatoryInputImage = InputImage | 0x2000,
        MandatoryProcessedInputDataTable = InputTable | 0x6000,
        MandatoryProcessedInputImage = InputImage | 0x6000,
        MultiChannelParameter = Parameter | MultiChannel,
        MultichannelParameter = Parameter | MultiChannel,
        None = 0,
        OptionalInputDataTable = InputTable | 0x1000,
        OptionalInputImage = InputImage | 0x1000,
        PrimaryIn = PrimaryInputImage | PrimaryInputTable,
        PrimaryOut = PrimaryOutputImage | PrimaryOutputTable,
        TableIn = PrimaryInputTable | InputTable,
        TableOut = PrimaryOutputTable | OutputTable,
    }
}
