/*
 * Image primitive that overwrites its whole Output image with a constant: all three color values
 * for color pixel types, and only Red for the others.
 */
using System;

using CyriTix;
using CyriTix.Primitives;


namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class Fill2d : ImageProcessingPrimitive2d1In1Out
    {
        #region properties

        public int Red { get; set; }
        public int Green { get; set; }
        public int Blue { get; set; }

        #endregion

        #region interface methods

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Every pixel type is accepted, which is also what Fill reports.
            return true;
        }

        #endregion

        #region code

        public override void Execute()
        {
            Output.BeginAccess();

            try
            {
                if (PixelHelper.GetIsColor(Output.PixelType))
                {
                    this.ExecuteOnData(Output.Data, this.Red, this.Green, this.Blue);
                }
                else
                {
                    this.ExecuteOnData(Output.Data, this.Red);
                }
            }
            finally
            {
                // The finally block keeps BeginAccess and EndAccess paired even if filling throws.
                Output.EndAccess();
            }
        }

        #endregion
    }
}
