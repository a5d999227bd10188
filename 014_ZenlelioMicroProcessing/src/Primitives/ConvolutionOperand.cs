/*
 * The operand that a convolution applies to its input in the Fourier domain.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    public enum ConvolutionOperand
    {
        Psf,
        PsfAdjoint,
        PsfInverse,
        PsfAutoCorrelation,
        PhaseCorrelation,
        Numerator,
    }
}
