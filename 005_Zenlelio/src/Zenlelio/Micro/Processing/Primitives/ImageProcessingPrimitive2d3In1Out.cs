/*
 * Extends the two-input, one-output 2d primitive with a third input image held in Input3. The
 * four-argument Execute assigns all three inputs and the output before running the parameterless
 * Execute.
 */
using CyriTix.Primitives;
using CyriTix;

namespace Zenlelio.Micro.Processing.Primitives
{
    public abstract class ImageProcessingPrimitive2d3In1Out : ImageProcessingPrimitive2d2In1Out
    {
        protected ImageProcessingPrimitive2d3In1Out()
        {
        }

        protected ImageProcessingPrimitive2d3In1Out(Image2d input, Image2d input2, Image2d input3, Image2d output)
            :base(input,input2,output)
        {
            // Input3 is assigned after the base constructor has set the other two inputs and the
            // output.
            this.Input3 = input3;
        }

        public Image2d Input3
        {
            get;
            set;
        }

        /// <summary>
        /// Sets the three inputs and the output and executes the processing.
        /// </summary>
        public void Execute(Image2d input, Image2d input2, Image2d input3, Image2d output)
        {
            this.Input = input;
            this.Input2 = input2;
            this.Input3 = input3;
            this.Output = output;

            // This runs only after all four properties are set, so it sees this call's images.
            Execute();
        }
    }
}
