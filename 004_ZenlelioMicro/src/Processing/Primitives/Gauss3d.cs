/*
 * Holds per-axis sigmas and a processing dimension for a 3D filter whose Execute locks input and
 * output and runs ExecuteOnData on their data. When UseCPP is set, pixel-type support is answered
 * by a separate Gauss3d instance loaded through InvokeAssembly, which receives copies of these
 * settings.
 */
using CyriTix;
using CyriTix.Primitives;

using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Numerics;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class Gauss3d : ImageProcessingPrimitive3d1In1Out
    {
        public Gauss3d()
            : base()
        { }

        public Gauss3d(bool useCPP)
            : base()
        {
            UseCPP = useCPP;
        }

        public Gauss3d(Image3d input, Image3d output)
            : base(input, output)
        { }

        public bool UseCPP { get; set; }

        public ProcessingDimensions Dimension { get; set; }

        public double SigmaX { get; set; }
        public double SigmaY { get; set; }
        public double SigmaZ { get; set; }

        public override void Execute()
        {
            using (ImageDataLock readAndWrite = new ImageDataLock(Input, Output))
            {
                ExecuteOnData(Input.Data, Output.Data);
            }
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // A fresh instance is built on every call; without UseCPP only GrayFloat is accepted.
            if(UseCPP)
            {
                return GetCPPPrimitive().SupportsInputPixelType(pixelType);
            }

            return (pixelType == PixelType.Gray32Float);
        }

        private Gauss3d GetCPPPrimitive()
        {
            InvokeAssembly invoke = new InvokeAssembly("CppGauss3d", false);
            // The explicit cast throws InvalidCastException if the loaded object is not a Gauss3d.
            Gauss3d cpp = (Gauss3d)invoke.GetInstance();

            cpp.Dimension = Dimension;
            cpp.SigmaX = SigmaX;
            cpp.SigmaY = SigmaY;
            cpp.SigmaZ = SigmaZ;

            cpp.ExecuteSite = ExecuteSite;

            return cpp;
        }
    }
}
