// Stand-in for Math2dOperation of the native camera image primitives (absent assembly): the operations of Math2d (frame accumulation).
namespace Zenlelio.Micro.Cameras.Primitives
{
    public enum Math2dOperation
    {
        /// <summary>Accumulator := input.</summary>
        ReplaceBy,
        /// <summary>Accumulator += input.</summary>
        Add,
        /// <summary>Input := accumulator / OperandUnsigned32.</summary>
        Divide,
        /// <summary>Accumulator := (input - bias) * OperandScale.</summary>
        ReplaceByScaled,
        /// <summary>Accumulator += (input - bias) * OperandScale.</summary>
        AddScaled,
        /// <summary>Input := accumulator / OperandUnsigned32 + bias.</summary>
        DivideWithBias,
    }
}
