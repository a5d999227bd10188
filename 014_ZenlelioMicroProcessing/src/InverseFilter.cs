/*
 * Configures the base convolution as a fixed inverse filter. The constructor forces the operand to
 * the PSF inverse and the padding to the apodizing mean, and collapses both settings so users
 * cannot change them.
 */
namespace Zenlelio.Micro.Processing
{
    using Zenlelio.Micro.Processing.Primitives;

    /// <summary>
    /// Inverse Filter on the basis of FFT. Works only on float and double data.
    /// </summary>
    [Micro.Reflection.FunctionAttribute("InverseFilter")]
    public class InverseFilter : Convolution
    {
        public InverseFilter()
            :base()
        {
            // Each default is stored before it is read back, so Operand and Padding start at these
            // values and not at the defaults inherited from Convolution.
            this.Metadata["Operand"].DefaultValue = ConvolutionOperand.PsfInverse;
            this.Metadata["Operand"].Visibility = System.Windows.Visibility.Collapsed;
            this.Operand = this.Metadata["Operand"].GetDefaultValue<ConvolutionOperand>();

            this.Metadata["Padding"].DefaultValue = ConvolutionBorder.ApodizingMean;
            this.Metadata["Padding"].Visibility = System.Windows.Visibility.Collapsed;
            this.Padding = this.Metadata["Padding"].GetDefaultValue<ConvolutionBorder>();
        }

    }
}
