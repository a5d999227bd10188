/*
 * Turns a user formula into C# source for a region-masked pixel processor, compiles it with the
 * shared ExpressionCompiler and caches the assembly in AnalyzerGlobals.AssembliesIpReg under a key
 * built from the formula, the two image sets, the mode and perRegionValue. GenerateProgram must succeed first; it returns
 * that key, and GetInstance uses the key to create a fresh instance of the generated
 * ExpressionProcessorIpReg class carrying the variable flags found in the formula. GenerateCode
 * builds the source as text from templates. It declares one field per image, an Initialize that
 * copies the image arrays into those fields, and a Calculate that walks the chords of every region
 * and runs the formula there. The formula takes the place of every INNEROPERATION marker, and the
 * image counts, pixel types, mode and perRegionValue decide how the surrounding text is shaped.
 */
namespace Zenlelio.Micro.Analyzing.Expression
{
    /// <summary>
    /// Interface to the expression IP processor.
    /// </summary>
    internal static class ExpressionIpReg
    {
        /// <summary>
        /// Generates the program.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <param name="inputImages2d">The input images2d.</param>
        /// <param name="outputImages2d">The output images2d.</param>
        /// <param name="perRegionValue">if set to <c>true</c> the inner product is evaluated per region</param>
        /// <param name="mode">The code generation mode.</param>
        /// <returns></returns>
        public static string GenerateProgram(string expression, Imaging.Primitives.Image2d[] inputImages2d, Imaging.Primitives.Image2d[] outputImages2d, bool perRegionValue = false, GenerateProgramIpMode mode = GenerateProgramIpMode.ClassicalSwitch)
        {
            // The cache lookup comes before any generation, so a formula already compiled for the
            // same inputs, outputs, mode and perRegionValue costs no compilation; the existing key is returned as is.
            string expressionKey = ExpressionIp.GetExpressionKey(expression, inputImages2d, outputImages2d) + "|" + mode + "|" + perRegionValue;
            if (AnalyzerGlobals.AssembliesIpReg.ContainsKey(expressionKey))
                return expressionKey;

            // Flags are read from the raw formula, before the keyword replacement below, and they
            // travel with the compiled assembly; InitializeVariables later uses them to decide
            // which histograms to reset.
            ProcessorIpVariableFlags variableFlags = ExpressionIp.GetContainsProcessorIpVariables(expression);

            string code = GenerateCode(inputImages2d, outputImages2d, perRegionValue, mode);
            if (code == null)
                return null;

            expression = ExpressionIp.ReplaceSomeKeyWords(expression);

            // Every INNEROPERATION marker gets the same formula text; in ClassicalSwitch mode the
            // marker occurs once per pixel-type case, so the formula is pasted three times and
            // must compile against byte, ushort and float inputs alike.
            code = code.Replace("INNEROPERATION", expression);

            ExpressionCompiler compiler = AnalyzerGlobals.ExpressionCompiler;

            System.CodeDom.Compiler.CompilerResults compilerResults = compiler.Compile(code, string.Empty, false);

            // All diagnostics, including warnings, are printed to the console before the error
            // check.
            foreach (System.CodeDom.Compiler.CompilerError compileError in compilerResults.Errors)
            {
                System.Console.WriteLine("Error: {0}\n", compileError.ToString());
            }

            // On any error an InvalidOperationException is thrown with the first listed diagnostic
            // as its message, and nothing is cached, so the next call with the same formula and
            // images compiles again.
            if (compilerResults.Errors.HasErrors)
            {
                throw new System.InvalidOperationException(string.Format("{0}", compilerResults.Errors[0]));
            }

            System.Reflection.Assembly assembly = compilerResults.CompiledAssembly;
            if (assembly == null)
                return null;

            // Only a successfully compiled assembly is cached, paired with the flags, so every
            // instance created later from this key receives the same flags.
            AssemblyIp compiledExpressionIp = new AssemblyIp(assembly, variableFlags);

            AnalyzerGlobals.AssembliesIpReg.Add(expressionKey, compiledExpressionIp);

            return expressionKey;

        }
        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <param name="expressionKey">The expressionKey.</param>
        /// <returns></returns>
        public static IExpressionProcessorIpReg GetInstance(string expressionKey)
        {
            AssemblyIp compiledExpressionIp;
            // An unknown key yields null, so GenerateProgram must have returned this key earlier
            // in the same process.
            if (!AnalyzerGlobals.AssembliesIpReg.TryGetValue(expressionKey, out compiledExpressionIp))
                return null;

            // Each call creates a new object by the fixed full type name of the generated class,
            // with case ignored. Variables, histograms and regions therefore belong to one
            // instance and are not shared between callers.
            object x = compiledExpressionIp.Assembly.CreateInstance("Zenlelio.Micro.Analyzing.ExpressionProcessorIpReg", true);

            IExpressionProcessorIpReg expressionProcessorInstance = x as IExpressionProcessorIpReg;
            expressionProcessorInstance.VariableFlags = compiledExpressionIp.VariableFlags;

            return expressionProcessorInstance;
        }
        /// <summary>
        /// Generates the code.
        /// </summary>
        /// <param name="inputImages2d">The input images2d.</param>
        /// <param name="outputImages2d">The output images2d.</param>
        /// <param name="mode">Evaluates the neccessary modes.</param>
        /// <returns></returns>
        static string GenerateCode(Imaging.Primitives.Image2d[] inputImages2d, Imaging.Primitives.Image2d[] outputImages2d, bool perRegionValue, GenerateProgramIpMode mode)
        {
            // The per-image component type names are used only outside ClassicalSwitch mode, where
            // every image gets its own pointer type; ClassicalSwitch instead uses the fixed byte,
            // ushort and float list further down.
            int inputImageCount = inputImages2d.Length;
            int outputImageCount = outputImages2d.Length;
            string[] inputTypes = new string[inputImageCount];
            string[] outputTypes = new string[outputImageCount];

            for (int i = 0; i < inputImages2d.Length; i++)
            {
                inputTypes[i] = Imaging.PixelHelper.GetComponentDataTypeName(inputImages2d[i].PixelType);
            }

            for (int i = 0; i < outputImages2d.Length; i++)
            {
                outputTypes[i] = Imaging.PixelHelper.GetComponentDataTypeName(outputImages2d[i].PixelType);
            }

            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();

            // The header declares ExpressionProcessorIpRegBase1 on top of
            // ExpressionProcessorIpRegBase, with a public Random that the pasted formula can call,
            // because the formula ends up in a class derived from it.
            string codeTempo0 = @"
using System;
using System.Windows;
using System.Threading;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Analyzing;
using Zenlelio.Micro.Analyzing.Expression;
using Zenlelio.Micro.Analyzing.Measurement;
using Zenlelio.Micro.Analyzing.Regions;

namespace Zenlelio.Micro.Analyzing
{
    public class ExpressionProcessorIpRegBase1 : ExpressionProcessorIpRegBase
    {
        public Random random = new Random();
";

            stringBuilder.Append(codeTempo0);

            string codeTempo1 = @"
        protected Image2d imInp{0};";

            // Field names are 1-based. With two inputs and one output the fields are imInp1,
            // imInp2 and imOut1, and these are the names the formula uses for the images.
            for (int i = 0; i < inputImageCount; i++)
            {
                stringBuilder.AppendFormat(codeTempo1, i + 1);
            }

            string codeTempo2 = @"
        protected Image2d imOut{0};";

            for (int i = 0; i < outputImageCount; i++)
            {
                stringBuilder.AppendFormat(codeTempo2, i + 1);
            }

            string codeTempo = @"
        protected int imageWidthX;
        protected int imageHeightX;";

            stringBuilder.Append(codeTempo);

            string codeTempo2x = @"
    }

    public class ExpressionProcessorIpReg : ExpressionProcessorIpRegBase1, IExpressionProcessorIpReg
    {
        public bool Initialize(Regions2d regs, Image2d[] imagesInp, Image2d[] imagesOut, int imageWidth, int imageHeight)
        {";

            stringBuilder.Append(codeTempo2x);
            string codeTempoA = @"
            if (imagesInp.Length < {0} || imagesOut.Length < {1})";

            // The generated Initialize returns false when the caller passes fewer images than the
            // program was generated for. For example, code built for 2 inputs fails with 1 input,
            // while extra array entries are ignored.
            stringBuilder.AppendFormat(codeTempoA, inputImageCount, outputImageCount);

            string codeTempoB = @"
            {
                return false;
            }
";
            stringBuilder.Append(codeTempoB);

            string codeTempo1x = @"
            this.imInp{0} = imagesInp[{1}];";

            for (int i = 0; i < inputImageCount; i++)
            {
                // Index i of the array goes to field i + 1, so imagesInp[0] becomes imInp1.
                stringBuilder.AppendFormat(codeTempo1x, i + 1, i);
            }

            string codeTempo2x2 = @"
            this.imOut{0} = imagesOut[{1}];";

            for (int i = 0; i < outputImageCount; i++)
            {
                stringBuilder.AppendFormat(codeTempo2x2, i + 1, i);
            }

            // Initialize hands BaseInit a null measurement and a null condition processor, so it
            // fails only when regs is null. Calculate reads width and height from imInp1, so the
            // source only compiles when there is at least one input image.
            string codeTempo2xx = @"

            this.imageWidthX = imageWidth;
            this.imageHeightX = imageHeight;

            if (!BaseInit(regs, null, null))
                return false;

            return true;
        }

        public double Calculate(Int32Rect tileRect, int ofsx, int ofsy)
        {
            int width = imInp1.Width;
            int height = imInp1.Height;
";

            stringBuilder.Append(codeTempo2xx);

            // The formula sees these values as locals. At the end of Calculate the six scalar
            // locals are written back to the properties; the histogram locals point to the same
            // arrays as the properties, so element writes land there without copying back. Reading
            // the histogram properties here also allocates any that do not exist yet. ImageWidth
            // and ImageHeight are the sizes given to Initialize, which can differ from imInp1's
            // size.
            string codeTempo4 = @"
            long variableLong1 = this.VariableLong1;
            long variableLong2 = this.VariableLong2;
            long variableLong3 = this.VariableLong3;
            double variableDouble1 = this.VariableDouble1;
            double variableDouble2 = this.VariableDouble2;
            double variableDouble3 = this.VariableDouble3;
            long[] histogramLong1 = this.HistogramLong1;
            long[] histogramLong2 = this.HistogramLong2;
            long[] histogramLong3 = this.HistogramLong3;

            int ImageWidth = this.imageWidthX;
            int ImageHeight = this.imageHeightX;
";
            stringBuilder.Append(codeTempo4);

            // In ClassicalSwitch mode every image must match imInp1's width and height, and also
            // the component pixel type derived from imInp1, because every case casts all images to
            // one element type. The other mode compares sizes only. On a mismatch Calculate
            // returns 0 before touching any pixel and before the variable write-back.
            if (mode == GenerateProgramIpMode.ClassicalSwitch)
            {

                stringBuilder.Append(@"
            PixelType pixelType = PixelHelper.GetComponentPixelType(imInp1.PixelType);
");
                string codeTempo3Pt1 = @"

            if (imInp{0} != null && (imInp{0}.Width != width || imInp{0}.Height != height || imInp{0}.PixelType != pixelType))
                return 0;
";
                for (int i = 0; i < inputImageCount; i++)
                {
                    stringBuilder.AppendFormat(codeTempo3Pt1, i + 1);
                }

                string codeTempo3Pt2 = @"
            if (imOut{0} != null && (imOut{0}.Width != width || imOut{0}.Height != height || imOut{0}.PixelType != pixelType))
                return 0;
";

                for (int i = 0; i < outputImageCount; i++)
                {
                    stringBuilder.AppendFormat(codeTempo3Pt2, i + 1);
                }
            }
            else
            {
                string codeTempo3Pt1 = @"
            if (imInp{0} != null && (imInp{0}.Width != width || imInp{0}.Height != height))
                return 0;
";
                for (int i = 0; i < inputImageCount; i++)
                {
                    stringBuilder.AppendFormat(codeTempo3Pt1, i + 1);
                }

                string codeTempo3Pt2 = @"
            if (imOut{0} != null && (imOut{0}.Width != width || imOut{0}.Height != height))
                return 0;
";

                for (int i = 0; i < outputImageCount; i++)
                {
                    stringBuilder.AppendFormat(codeTempo3Pt2, i + 1);
                }
            }
            // The tile values are only offered to the formula as locals; the chord loops clip to
            // the image bounds, not to the tile. right and bottom are exclusive, so a tile at X=10
            // with Width=5 gives left 10 and right 15.
            string codeTempo3PtX = @"
            int tilex = ofsx;
            int tiley = ofsy;
            int left = tileRect.X;
            int top = tileRect.Y;
            int right = left + tileRect.Width;
            int bottom = top + tileRect.Height;

            unsafe
            {";
            stringBuilder.Append(codeTempo3PtX);

            if (mode == GenerateProgramIpMode.ClassicalSwitch)
            {
                string codeTempo2xxx1 = @"
                switch (pixelType)
                {";

                stringBuilder.Append(codeTempo2xxx1);

                // The two lists are paired by index (Gray8 with byte, Gray16 with ushort,
                // Gray32Float with float), so they must keep the same order and length. Any other
                // pixel type matches no case and processes nothing.
                System.Collections.Generic.List<string> pTypesName = new System.Collections.Generic.List<string> { "byte", "ushort", "float" };

                System.Collections.Generic.List<Imaging.PixelType> pTypes = new System.Collections.Generic.List<Imaging.PixelType> { Imaging.PixelType.Gray8, Imaging.PixelType.Gray16, Imaging.PixelType.Gray32Float };

                for (int i = 0; i < pTypes.Count; i++)
                {
                    string codeTempo2xxx2 = @"
                    case PixelType.{0}:";
                    stringBuilder.AppendFormat(codeTempo2xxx2, pTypes[i]);

                    string codeTempo2xxx3 = @"
                        {";

                    stringBuilder.Append(codeTempo2xxx3);

                    // Within a case, every input and output line table is cast to that case's
                    // element type.
                    string codeTempo2xxx4 = @"
                            {0}** inpLines{1} = ({0}**)imInp{1}.GetDataLines();";
                    for (int j = 0; j < inputImageCount; j++)
                    {
                        stringBuilder.AppendFormat(codeTempo2xxx4, pTypesName[i], j + 1);
                    }

                    string codeTempo2xxx5 = @"
                            {0}** outLines{1} = ({0}**)imOut{1}.GetDataLines();";
                    for (int j = 0; j < outputImageCount; j++)
                    {
                        stringBuilder.AppendFormat(codeTempo2xxx5, pTypesName[i], j + 1);
                    }

                    // Rows outside the image are skipped, and column ranges are clamped to 0 and
                    // width in the same way as in the other mode below.
                    string codeTempo2xxx6 = @"

                        foreach (Region2d Region in Regions.Regions)
                        {
                            if ( Processor != null && (int)Processor.Calculate(Region) == 0)
                                continue;
                            Chord[] ch = Region.GetChords();
                            if (ch == null)
                            {
                                continue;
                            }

                            int cnt = ch.Length;
                            int startX = Region.StartX;
                            int startY = Region.StartY;

                            for (int i = 0; i < cnt; i++)
                            {
                                int y = ch[i].Y + startY;
                                if (y < 0 || height <= y)
                                {   
                                    continue;
                                }

                                int x = ch[i].X + startX;
                                int xe = x + ch[i].Length;
                                if (x < 0)
                                {
                                    x = 0;
                                }

                                if (width <= xe)
                                {
                                    xe = width;
                                }
";

                    stringBuilder.Append(codeTempo2xxx6);

                    string codeTempo2xxx7 = @"
                                {0}* inpLine{1} = ({0}*)&inpLines{1}[y][x];";
                    for (int j = 0; j < inputImageCount; j++)
                    {
                        stringBuilder.AppendFormat(codeTempo2xxx7, pTypesName[i], j + 1);
                    }
                    string codeTempo2xxx8 = @"
                                {0}* outLine{1} = ({0}*)&outLines{1}[y][x];";

                    for (int j = 0; j < outputImageCount; j++)
                    {
                        stringBuilder.AppendFormat(codeTempo2xxx8, pTypesName[i], j + 1);
                    }

                    // while (x++ < xe) runs xe - x times and advances every line pointer by one
                    // element per pass; inside the body x is already one past the column being
                    // processed.
                    string codeTempo2xxx9 = @"

                                while (x++ < xe)
                                {";

                    stringBuilder.Append(codeTempo2xxx9);

                    string codeTempo2xxy0 = @"
                                        {0} Input{1} = *inpLine{1}++;";

                    for (int j = 0; j < inputImageCount; j++)
                    {
                        stringBuilder.AppendFormat(codeTempo2xxy0, pTypesName[i], j + 1);
                    }

                    // In this mode every pixel starts with all outputs at 0, so an output the
                    // formula does not assign is written as 0.
                    string codeTempo2xxy1 = @"
                                        double Output{0} = 0;";

                    for (int j = 0; j < outputImageCount; j++)
                    {
                        stringBuilder.AppendFormat(codeTempo2xxy1, j + 1);
                    }

                    string codeTempo2xxy2 = @"

                                        INNEROPERATION
";
                    stringBuilder.Append(codeTempo2xxy2);

                    // The double result is cast to the element type without clamping, so the
                    // formula has to keep each Output within its image's range.
                    string codeTempo2xxy3 = @"
                                    *outLine{1}++ = ({0})Output{1};";

                    for (int j = 0; j < outputImageCount; j++)
                    {
                        stringBuilder.AppendFormat(codeTempo2xxy3, pTypesName[i], j + 1);
                    }

                    string codeTempo2xxy4 = @"
                                }
                            }
                        }

                        break;
                }
";
                    stringBuilder.Append(codeTempo2xxy4);
                }
            }
            else
            {

                // Each image keeps its own component type here, so inputs and outputs may mix
                // element types, such as a byte input with a float output.
                string codeTempo2xxx4 = @"
                {0}** inpLines{1} = ({0}**)imInp{1}.GetDataLines();";
                for (int j = 0; j < inputImageCount; j++)
                {
                    stringBuilder.AppendFormat(codeTempo2xxx4, inputTypes[j], j + 1);
                }

                string codeTempo2xxx5 = @"
                {0}** outLines{1} = ({0}**)imOut{1}.GetDataLines();";
                for (int j = 0; j < outputImageCount; j++)
                {
                    stringBuilder.AppendFormat(codeTempo2xxx5, outputTypes[j], j + 1);
                }

                // A region is skipped when a condition Processor is set and yields 0 for it.
                string codeTempo2xxx6 = @"

                foreach (Region2d Region in Regions.Regions)
                {
                    if ( Processor != null && (int)Processor.Calculate(Region) == 0)
                    {
                        continue;
                    }
";
                stringBuilder.Append(codeTempo2xxx6);

                // Inputs and outputs are declared once per region and start at 0. In per-pixel
                // mode they are not reset between pixels, so an output the formula leaves
                // unassigned keeps the previous pixel's value.
                string codeTempo2xxy0 = @"
                    {0} Input{1} = 0;";

                for (int j = 0; j < inputImageCount; j++)
                {
                    stringBuilder.AppendFormat(codeTempo2xxy0, inputTypes[j], j + 1);
                }

                string codeTempo2xxy1 = @"
                    double Output{0} = 0;";

                for (int j = 0; j < outputImageCount; j++)
                {
                    stringBuilder.AppendFormat(codeTempo2xxy1, j + 1);
                }

                // With perRegionValue the formula runs once per region, before any chord is read
                // and with every Input still 0. The resulting outputs are then written to every
                // pixel of the region's chords.
                if (perRegionValue)
                {
                    string codeTempo2xxy2 = @"

                    INNEROPERATION
";
                    stringBuilder.Append(codeTempo2xxy2);
                }

                // Chord coordinates are used as absolute image coordinates. A chord on a row
                // outside 0 to height-1 is skipped. Otherwise x is clamped to 0 and xe to width:
                // X=-3, Length=10 on a 5-pixel-wide image gives xe=7, which is clamped to 5, and
                // x=0, so pixels 0 to 4 are visited.
                string codeTempo2xxx7 = @"
                    Chord[] ch = Region.GetChords();
                    if (ch == null)
                    {
                        continue;
                    }

                    int cnt = ch.Length;

                    for (int i = 0; i < cnt; i++)
                    {
                        int y = ch[i].Y;
                        if (y < 0 || height <= y)
                        {   
                            continue;
                        }

                        int x = ch[i].X;
                        int xe = x + ch[i].Length;
                        if (x < 0)
                        {
                            x = 0;
                        }

                        if (width <= xe)
                        {
                            xe = width;
                        }
";

                stringBuilder.Append(codeTempo2xxx7);

                // Pointers start at the clamped chord start, so pixel n of the walk addresses
                // column x + n of that row.
                string codeTempo2xxx8 = @"
                        {0}* inpLine{1} = ({0}*)&inpLines{1}[y][x];";
                for (int j = 0; j < inputImageCount; j++)
                {
                    stringBuilder.AppendFormat(codeTempo2xxx8, inputTypes[j], j + 1);
                }

                string codeTempo2xxx9 = @"
                        {0}* outLine{1} = ({0}*)&outLines{1}[y][x];";

                for (int j = 0; j < outputImageCount; j++)
                {
                    stringBuilder.AppendFormat(codeTempo2xxx9, outputTypes[j], j + 1);
                }
                string codeTempo2xxxy = @"

                        while (x++ < xe)
                        {";
                stringBuilder.Append(codeTempo2xxxy);

                // In per-pixel mode each Input is loaded and its pointer advanced before the
                // formula runs; in per-region mode the inputs are neither read nor advanced.
                if (!perRegionValue)
                {
                    string codeTempo2xxy0x = @"
                            Input{0} = *inpLine{0}++;";

                    for (int j = 0; j < inputImageCount; j++)
                    {
                        stringBuilder.AppendFormat(codeTempo2xxy0x, j + 1);
                    }

                    string codeTempo2xxy2 = @"

                            INNEROPERATION
";
                    stringBuilder.Append(codeTempo2xxy2);
                }

                string codeTempo2xxy3 = @"
                            *outLine{1}++ = ({0})Output{1};";

                for (int j = 0; j < outputImageCount; j++)
                {
                    stringBuilder.AppendFormat(codeTempo2xxy3, outputTypes[j], j + 1);
                }

                string codeTempo2xxzxx0 = @"
                        }";
                stringBuilder.Append(codeTempo2xxzxx0);

                string codeTempo2xxzxx1 = @"
                    }";
                stringBuilder.Append(codeTempo2xxzxx1);
            }

            // The closing text ends the unsafe block, writes the scalars back and returns 0.
            // Calculate thus returns 0 on success as well as on a size mismatch, and its results
            // show only in the output images and the variable properties.
            string codeTempo5 = @"
                }

                VariableLong1 = variableLong1;
                VariableLong2 = variableLong2;
                VariableLong3 = variableLong3;
                VariableDouble1 = variableDouble1;
                VariableDouble2 = variableDouble2;
                VariableDouble3 = variableDouble3;

                return 0;
            }
        }   
    }
}
";
            stringBuilder.Append(codeTempo5);
            return stringBuilder.ToString();
        }
    }
}
