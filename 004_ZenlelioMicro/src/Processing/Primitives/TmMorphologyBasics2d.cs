/*
 * Runs one two-dimensional morphology step on image data, picked at run time by the Operation
 * string. Both Execute overloads lock the images they use and pass the raw data to ExecuteOnData.
 * ExecuteOnData supplies a tile context and a morphology state when none were set, then hands off
 * to the matching MorphologyImplementation2d routine. Set Operation and the other properties
 * before calling Execute.
 */
using System;

using System.Linq;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;
using CyriTix;


namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// Configured only through its properties. Of the values filled in during a run, only
    /// TileContext is written back to a property and kept for later runs.
    /// </summary>
    public class TmMorphologyBasics2d : ImageProcessingPrimitive
    {
        // ctor-------------------------------------------------
        public TmMorphologyBasics2d()
        {
            // using 'default opeerator ctor is ok
            // to fill ctor - do it in Execute()
        }

        // properties-------------------------------------------
        public Image2d[] Inputs2d { get; set; }
        public Image2d[] Outputs2d { get; set; }
        public string Operation { get; set; }
        public StructureElement StructureElement { get; set; }
        public int Count { get; set; }
        public bool Binary { get; set; }
        public bool Converge { get; set; }     // Converge repeats the operation until a stopping point is reached
        public bool IsLastLeap { get; set; }
        public TileContext TileContext { get; set; }
        public int TestMode { get; set; }

        /// <summary>
        /// When this is null, each run starts from a new state. The state passed by ref inside
        /// ExecuteOnData is a local, so this property is not reassigned.
        /// </summary>
        internal MorphologyImplementation2d.MorphologyState MorphologyState { get; set; }

        // Execute -- used by IFT interface

        public void Execute(Image2d input, Image2d output)
        {
            // The lock covers both images for the whole call. This overload never passes a second
            // input, so Subtract run through it gets an empty second operand.
            using (var iocBi = new ImageDataLock(new Image2d[] { input, output }))
            {
                ExecuteOnData(input.Data, Image2dData.Empty, output.Data);
            }
        }

        // Execute -- used by PPF
        public override void Execute()
        {
            // Stays Empty unless a second input image exists and is not null.
            Image2dData inputData2 = Image2dData.Empty;
            Image2dData inputData1 = Image2dData.Empty;

            // lock all images
            Inputs2d[0].BeginAccess();
            Outputs2d[0].BeginAccess();
            // A second input is locked only when it exists and is not null. The finally block
            // repeats the same test, so every BeginAccess gets a matching EndAccess.
            if (Inputs2d.Length > 1 && Inputs2d[1] != null)
            {
                Inputs2d[1].BeginAccess();
                inputData2 = Inputs2d[1].Data;
            }

            if (Outputs2d.Length > 1 && Outputs2d[1] != null)
            {
                Outputs2d[1].BeginAccess();
                var outputData2 = Outputs2d[1].Data;
            }

            // The finally block releases every lock even when the operation throws.
            try
            {
                ExecuteOnData(Inputs2d[0].Data, inputData2, Outputs2d[0].Data);
            }
            finally
            {
                Inputs2d[0].EndAccess();
                Outputs2d[0].EndAccess();
                if (Inputs2d.Length > 1 && Inputs2d[1] != null)
                    Inputs2d[1].EndAccess();
                if (Outputs2d.Length > 1 && Outputs2d[1] != null)
                    Outputs2d[1].EndAccess();
            }

        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Accepts Bit, 8-bit gray and 16-bit gray; every other pixel type is refused.
            return pixelType == PixelType.Bit || pixelType == PixelType.Gray8 || pixelType == PixelType.Gray16;
        }



        private void ExecuteOnData(Image2dData inpData1, Image2dData inpData2, Image2dData outData1)
        {
            var morphologoyState = MorphologyState ?? new MorphologyImplementation2d.MorphologyState();

            // create a new tile if not already there
            if (this.TileContext == null)
            {
                // Without a given tile, the original extent of the first input (leftOrg, topOrg,
                // widthOrg, heightOrg) becomes the tile. Because the property is written, the same
                // tile is reused on later runs.
                this.TileContext = new TileContext(new Image2dTile(inpData1.leftOrg,
                                                                   inpData1.topOrg,
                                                                   inpData1.widthOrg,
                                                                   inpData1.heightOrg));
            }

            // Operation must not be null: a null string falls through to the default branch, and
            // Split would throw there.
            switch (this.Operation)
            {
                case "Copy":
                    MorphologyImplementation2d.AuxiliaryOperator(
                        "Copy", inpData1, Image2dData.Empty, outData1);
                    break;

                case "Subtract":
                    MorphologyImplementation2d.AuxiliaryOperator(
                        "Subtract", inpData1, inpData2, outData1);
                    break;

                case "UltimateErodeEnterMaxima":
                    MorphologyImplementation2d.UltimateErodeEnterMaxima(
                        inpData1, outData1, this.TileContext, ref morphologoyState, this.Converge);
                    break;

                default:

                    // Only the first space-separated word picks the routine. The whole string,
                    // including any further words, is passed on unchanged.
                    string[] parts = this.Operation.Split(' ');

                    if (parts[0] == "Thin" || parts[0] == "Skiz")
                    {
                        MorphologyImplementation2d.SpecialMorphology2d(
                            this.Operation,
                            inpData1, outData1, this.TileContext, this.Count, this.Converge, ref morphologoyState);
                    }
                    else
                    {
                        // Every other first word, including unknown ones, goes here along with the
                        // second input, the binary flag, the structure element and the repeat
                        // settings.
                        MorphologyImplementation2d.BasicMorphology2d(
                            this.Operation,
                            inpData1, outData1, inpData2, this.TileContext,
                            this.Binary, this.StructureElement, this.Count, this.IsLastLeap, this.Converge,
                            ref morphologoyState, this.TestMode);
                    }

                    break;
            }

        }


    }
}
