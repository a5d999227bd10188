/*
 * Turns a user formula into C# source for a tile processor, compiles it, and stores the compiled
 * assembly in the shared AnalyzerGlobals.AssembliesIp table under a text key. GenerateProgram
 * builds the key with GetExpressionKey and records which shared variables the formula names. It
 * then asks GenerateCode for a template with an INNEROPERATION placeholder, renames the formula's
 * keywords to the template's locals, and pastes the formula into every placeholder. GetInstance is
 * called afterwards with the returned key; it creates an ExpressionProcessorIp from the stored
 * assembly and hands it the recorded flags. The generated processor needs its images through
 * Initialize before Calculate runs the formula over a tile.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Analyzing.Expression
{
    /// <summary>
    /// Compilation of the expression class
    /// </summary>
    internal static class ExpressionIp                                                                                                                                                                                                                                                                                                              
    {
        /// <summary>
        /// Generates a program based on the input expression
        /// </summary>
        /// <param name="expression">Expression to be compiled</param>
        /// <param name="inputImages2d">Input images</param>
        /// <param name="outputImages2d">Output images</param>
        /// <returns>ExpressionKey. This key can be used to get the compiled expression from the AnalyzerGlobals.AssembliesIp list</returns>
        public static string GenerateProgram(string expression, Image2d[] inputImages2d, Image2d[] outputImages2d, GenerateProgramIpMode mode = GenerateProgramIpMode.ClassicalSwitch)
        {
            // The key covers the image counts, the formula text, its variable flags and every
            // image's component data type, so the same formula on differently typed images gets
            // its own assembly; the generation mode is not part of the key.
            string expressionKey = GetExpressionKey(expression, inputImages2d, outputImages2d);

            // With this constant true, any entry already stored under the key is removed first, so
            // the lookup below finds nothing and every call generates and compiles again.
            const bool canRemoveExpression = true;

            if (canRemoveExpression)
            {
                bool removeExpression = AnalyzerGlobals.AssembliesIp.ContainsKey(expressionKey);

                if (removeExpression)
                {
                    AnalyzerGlobals.AssembliesIp.Remove(expressionKey);
                }
            }

            // A stored entry is reused here only when the removal above is switched off; then no
            // code is generated or compiled.
            bool containsAssembly = AnalyzerGlobals.AssembliesIp.ContainsKey(expressionKey);

            if (containsAssembly)
            {
                return expressionKey;
            }

            // Flags are taken from the formula before ReplaceSomeKeyWords lowercases the first
            // letter of the variable names, because the search looks for the capitalized public
            // names.
            ProcessorIpVariableFlags variableFlags = GetContainsProcessorIpVariables(expression);

            // The template holds the literal INNEROPERATION once per pixel type in switch mode
            // (three copies) or eleven times in the other mode (ten unrolled plus one remainder),
            // and String.Replace below fills every copy.
            string codeIp = GenerateCode(inputImages2d, outputImages2d, mode);
            if (codeIp == null)
            {
                return null;
            }

            // Renames CurrentX, CurrentY and the Variable and Histogram names to the locals that
            // the generated Calculate declares, so the pasted formula compiles against them.
            expression = ReplaceSomeKeyWords(expression);

            // For example, with one input and one output the formula Output1 = Input1 * 2; becomes
            // the per-pixel body, run between reading Input1 and storing Output1.
            codeIp = codeIp.Replace("INNEROPERATION", expression);

            ExpressionCompiler expressionCompiler = AnalyzerGlobals.ExpressionCompiler;
            // Every compiler diagnostic is written to the console before the error check, so
            // warnings are printed even when compilation succeeds.
            CompilerResults resultsIp = expressionCompiler.Compile(codeIp, string.Empty, false);
            foreach (CompilerError s in resultsIp.Errors)
            {
                Console.WriteLine("Error: {0}\n", s.ToString());
            }

            if (resultsIp.Errors.HasErrors)
            {
                // The exception message carries only the first compiler error, and nothing is
                // added to the table when compilation fails.
                throw new InvalidOperationException(string.Format("{0}", resultsIp.Errors[0]));
            }
            {
                Assembly assemblyIp = resultsIp.CompiledAssembly;
                // A missing assembly gives null and leaves the table unchanged.
                if (assemblyIp == null)
                {
                    return null;
                }
                {
                    // The flags are stored beside the assembly because GetInstance copies them
                    // onto every processor it creates from it.
                    AssemblyIp newExpressionAssemblyIp = new AssemblyIp(assemblyIp, variableFlags);
                    AnalyzerGlobals.AssembliesIp.Add(expressionKey, newExpressionAssemblyIp);

                    return expressionKey;
                }
            }
        }

        /// <summary>
        /// Get a new instance of the compiled expression
        /// </summary>
        /// <param name="expressionKey">Key for the expression in AnalyzerGlobals.AssembliesIp list</param>
        /// <returns>Interface to IExpressionProcessorIp. null if key was not found.</returns>
        public static IExpressionProcessorIp GetInstance(string expressionKey)
        {
            AssemblyIp assemblyIp;
            // Only keys previously stored by GenerateProgram are found; any other key yields null.
            bool assemblyExists = AnalyzerGlobals.AssembliesIp.TryGetValue(expressionKey, out assemblyIp);

            if (!assemblyExists)
            {
                return null;
            }

            // Must match the namespace and class name written by GenerateCode; CreateInstance is
            // called with ignoreCase true and builds a new object per call, so each caller gets
            // its own image fields.
            const string className = "Zenlelio.Micro.Analyzing.ExpressionProcessorIp";
            object expressionObject = assemblyIp.Assembly.CreateInstance(className, true);

            IExpressionProcessorIp expressionper = expressionObject as IExpressionProcessorIp;

            // The flags come from compile time and are not recomputed here.
            expressionper.VariableFlags = assemblyIp.VariableFlags;

            return expressionper;
        }

        /// <summary>
        /// Generates the source code for the processor based on the input image.
        /// </summary>
        /// <param name="inputImages2d">Array of input images</param>
        /// <param name="outputImages2d">Array of output images</param>
        /// <returns>Generated program as a string</returns>
        static string GenerateCode(Image2d[] inputImages2d, Image2d[] outputImages2d, GenerateProgramIpMode mode)
        {
            // Images are numbered from 1 in the generated names (imInp1, imOut1, Input1, Output1),
            // while the arrays are indexed from 0.
            int inputImageCount = inputImages2d.Length;
            int outputImageCount = outputImages2d.Length;

            string[] inputDataTypes = new string[inputImageCount];
            string[] outputDataTypes = new string[outputImageCount];

            // These per-image C# type names are used only by the unrolled mode; switch mode uses
            // the fixed byte, ushort and float table instead.
            for (int index = 0; index < inputImages2d.Length; index++)
            {
                inputDataTypes[index] = PixelHelper.GetComponentDataTypeName(inputImages2d[index].PixelType);
            }

            for (int index = 0; index < outputImages2d.Length; index++)
            {
                outputDataTypes[index] = PixelHelper.GetComponentDataTypeName(outputImages2d[index].PixelType);
            }

            StringBuilder code = new StringBuilder();

            // The generated source has two classes: ExpressionProcessorIpBase1 holds the image
            // fields, the stored width and height, and a static Random the formula may use;
            // ExpressionProcessorIp adds Initialize and Calculate on top of it.
            const string startPartIp = @"
using System;
using System.Windows;
using System.Threading;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Analyzing;
using Zenlelio.Micro.Analyzing.Expression;

namespace Zenlelio.Micro.Analyzing
{
    public class ExpressionProcessorIpBase1 : ExpressionProcessorIpBase
    {
        public static Random random = new Random();
";
            code.Append(startPartIp);

            const string imageDefValue = @"
        protected Image2d imInp{0};";
            // One protected field per image, for example imInp1 and imInp2 for two inputs.
            for (int index = 0; index < inputImageCount; index++)
            {
                code.AppendFormat(imageDefValue, index + 1);
            }

            const string imageDefOut = @"
        protected Image2d imOut{0};";
            for (int index = 0; index < outputImageCount; index++)
            {
                code.AppendFormat(imageDefOut, index + 1);
            }

            // imageWidthX and imageHeightX keep the sizes passed to Initialize, which the formula
            // sees as ImageWidth and ImageHeight; they are separate from the imInp1 width and
            // height used for the checks.
            const string endPartVal = @"
        protected int imageWidthX;
        protected int imageHeightX;";

            code.Append(endPartVal);

            const string startPartIp2 = @"
    }

    public class ExpressionProcessorIp : ExpressionProcessorIpBase1, IExpressionProcessorIp
    {
        public bool Initialize(Image2d[] imagesInp, Image2d[] imagesOut, int imageWidth, int imageHeight)
        {";

            code.Append(startPartIp2);

            const string imagePrefix1 = @"
            if (imagesInp.Length < {0} || imagesOut.Length < {1})";
            // Initialize rejects arrays shorter than the counts compiled in, while longer arrays
            // are accepted and their extra images ignored. For example, code compiled for 2 inputs
            // returns false when given 1.
            code.AppendFormat(imagePrefix1, inputImageCount, outputImageCount);

            const string imagePrefix2 = @"
            {
                return false;
            }
";
            code.Append(imagePrefix2);

            const string imageAssignStart = @"
            this.imInp{0} = imagesInp[{1}];";

            for (int index = 0; index < inputImageCount; index++)
            {
                // Image N of the generated names takes array element N-1.
                code.AppendFormat(imageAssignStart, index + 1, index);
            }

            const string imageAssignStartOut = @"
            this.imOut{0} = imagesOut[{1}];";

            for (int index = 0; index < outputImageCount; index++)
            {
                code.AppendFormat(imageAssignStartOut, index + 1, index);
            }

            // Calculate takes width and height from imInp1, so the generated code needs at least
            // one input image and Initialize must have run first.
            const string imageAssignEnd = @"
 
            this.imageWidthX = imageWidth;
            this.imageHeightX = imageHeight;

            return true;
        }

        public double Calculate(Int32Rect tileRect, int ofsx, int ofsy)
        {
            int width = imInp1.Width;
            int height = imInp1.Height;
";

            code.Append(imageAssignEnd);

            // The shared variables are copied into locals so the formula works on plain locals
            // inside the pixel loops. The long and double values are written back after the loops,
            // while the histogram arrays are references and are filled in place.
            const string variableAssignments = @"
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

            code.Append(variableAssignments);

            // Switch mode takes the component pixel type of imInp1 and requires every image to
            // have that type and the same size; the other mode checks only the size, so inputs and
            // outputs may differ in type.
            if (mode == GenerateProgramIpMode.ClassicalSwitch)
            {
                const string pixelTypeDef = @"
            PixelType pixelType = PixelHelper.GetComponentPixelType(imInp1.PixelType);
";
                code.Append(pixelTypeDef);

                // Any mismatch makes Calculate return 0 before any pixel is touched.
                const string checkPixelType1 = @"
            if (imInp{0} != null && (imInp{0}.Width != width || imInp{0}.Height != height || imInp{0}.PixelType != pixelType))
                return 0;
";

                for (int index = 0; index < inputImageCount; index++)
                {
                    code.AppendFormat(checkPixelType1, index + 1);
                }

                const string checkPixelType2 = @"
            if (imOut{0} != null && (imOut{0}.Width != width || imOut{0}.Height != height || imOut{0}.PixelType != pixelType))
                return 0;
";

                for (int index = 0; index < outputImageCount; index++)
                {
                    code.AppendFormat(checkPixelType2, index + 1);
                }
            }
            else
            {
                 const string checkPixelType1 = @"
            if (imInp{0} != null && (imInp{0}.Width != width || imInp{0}.Height != height))
                return 0;
";

                for (int index = 0; index < inputImageCount; index++)
                {
                    code.AppendFormat(checkPixelType1, index + 1);
                }

                const string checkPixelType2 = @"
            if (imOut{0} != null && (imOut{0}.Width != width || imOut{0}.Height != height))
                return 0;
";

                for (int index = 0; index < outputImageCount; index++)
                {
                    code.AppendFormat(checkPixelType2, index + 1);
                }
            }
            // ofsx and ofsy become tilex and tiley, which are added to x and y for CurrentX and
            // CurrentY; tileRect gives the half-open ranges [top, bottom) and [left, right). For
            // example, X=0 and Width=256 with ofsx=512 gives x from 0 to 255 and CurrentX from 512
            // to 767. The pointer code sits in an unsafe block, so the generated source only
            // compiles with unsafe code enabled.
            const string tileParamSTart = @"
            int tilex = ofsx;
            int tiley = ofsy;
            int left = tileRect.X;
            int top = tileRect.Y;
            int right = left + tileRect.Width;
            int bottom = top + tileRect.Height;

            unsafe
            {";
            code.Append(tileParamSTart);

            if (mode == GenerateProgramIpMode.ClassicalSwitch)
            {
                const string startCode = @"
                switch (pixelType)
                {";
                code.Append(startCode);

                // The two lists are parallel: index 0 pairs PixelType.Byte with byte, 1 Ushort
                // with ushort, and 2 Float with float. A case is emitted for each pair, and any
                // other pixel type matches no case, so nothing is processed.
                List<string> typesIp = new List<string>() { "byte", "ushort", "float" };
                List<PixelType> pixelTypes = new List<PixelType>() { PixelType.Gray8, PixelType.Gray16, PixelType.Gray32Float };

                for (int pixelIndex = 0; pixelIndex < pixelTypes.Count; pixelIndex++)
                {
                    const string caseCode = @"
                    case PixelType.{0}:";
                    code.AppendFormat(caseCode, pixelTypes[pixelIndex]);

                    const string pixelTypeCodeStart = @"
                        {";
                    code.Append(pixelTypeCodeStart);

                    // Each case reinterprets the row-pointer table from GetDataLines as pointers
                    // to that case's element type, for inputs and outputs alike.
                    const string pixelTypeCode1 = @"
                            {0}** inpLines{1} = ({0}**)imInp{1}.GetDataLines();";

                    for (int index = 0; index < inputImageCount; index++)
                    {
                        code.AppendFormat(pixelTypeCode1, typesIp[pixelIndex], index + 1);
                    }

                    const string pixelTypeCode1Out = @"
                            {0}** outLines{1} = ({0}**)imOut{1}.GetDataLines();";

                    for (int index = 0; index < outputImageCount; index++)
                    {
                        code.AppendFormat(pixelTypeCode1Out, typesIp[pixelIndex], index + 1);
                    }

                    const string readyToMultiThread = @"

                            for (int y = top; y < bottom; y++)
                            {";

                    code.Append(readyToMultiThread);

                    // Row pointers are fetched once per row and then advanced one element per
                    // column with ++, so reads and writes stay in step with x.
                    const string pixelTypeCode2 = @"
                                {0}* inpLine{1} = ({0}*)inpLines{1}[y];";

                    for (int index = 0; index < inputImageCount; index++)
                    {
                        code.AppendFormat(pixelTypeCode2, typesIp[pixelIndex], index + 1);
                    }

                    const string pixelTypeCode2Out = @"
                                {0}* outLine{1} = ({0}*)outLines{1}[y];";

                    for (int index = 0; index < outputImageCount; index++)
                    {
                        code.AppendFormat(pixelTypeCode2Out, typesIp[pixelIndex], index + 1);
                    }

                    const string pixelTypeCodeStart2 = @"

                                for (int x = left; x < right; x++)
                                {";
                    code.Append(pixelTypeCodeStart2);

                    const string getValue = @"
                                    {0} Input{1} = *inpLine{1}++;";

                    for (int index = 0; index < inputImageCount; index++)
                    {
                        code.AppendFormat(getValue, typesIp[pixelIndex], index + 1);
                    }

                    // In switch mode each OutputN is declared inside the column loop and starts at
                    // 0 for every pixel. The formula sets it, and it is cast to the element type
                    // when stored; for example, 12.9 written to a byte image becomes 12.
                    const string pixelTypeDefOutput = @"
                                    double Output{0} = 0;";

                    for (int index = 0; index < outputImageCount; index++)
                    {
                        code.AppendFormat(pixelTypeDefOutput, index + 1);
                    }

                    const string pixelTypeStart = @"

                                    INNEROPERATION
";
                    code.Append(pixelTypeStart);

                    const string assignOutput = @"
                                    *outLine{1}++ = ({0})Output{1};";
                    for (int index = 0; index < outputImageCount; index++)
                    {
                        code.AppendFormat(assignOutput, typesIp[pixelIndex], index + 1);
                    }

                    const string pixelTypeCodeEnd = @"
                                }
                            }
                        }

                        break;
";
                    code.Append(pixelTypeCodeEnd);
                }

                const string switchEnd = @"
                }
";
                code.Append(switchEnd);
            }
            else
            {
                // The unrolled mode emits no switch: each image's pointers use its own element
                // type, taken from its pixel type, and the row tables are fetched once outside the
                // row loop.
                const string pixelTypeCode1 = @"
                {0}** inpLines{1} = ({0}**)imInp{1}.GetDataLines();";

                for (int index = 0; index < inputImageCount; index++)
                {
                    code.AppendFormat(pixelTypeCode1, inputDataTypes[index], index + 1);
                }

                const string pixelTypeCode1Out = @"
                {0}** outLines{1} = ({0}**)imOut{1}.GetDataLines();";

                for (int index = 0; index < outputImageCount; index++)
                {
                    code.AppendFormat(pixelTypeCode1Out, outputDataTypes[index], index + 1);
                }

                const string readyToMultiThread = @"

                for (int y = top; y < bottom; y++)
                {";

                code.Append(readyToMultiThread);

                const string pixelTypeCode2 = @"
                    {0}* inpLine{1} = ({0}*)inpLines{1}[y];";

                for (int index = 0; index < inputImageCount; index++)
                {
                    code.AppendFormat(pixelTypeCode2, inputDataTypes[index], index + 1);
                }

                const string pixelTypeCode2Out = @"
                    {0}* outLine{1} = ({0}*)outLines{1}[y];";

                for (int index = 0; index < outputImageCount; index++)
                {
                    code.AppendFormat(pixelTypeCode2Out, outputDataTypes[index], index + 1);
                }

                // InputN and OutputN are declared once per row and shared by all columns of that
                // row, so OutputN starts at 0 only at the row start.
                const string getValue = @"
                    {0} Input{1};";

                for (int index = 0; index < inputImageCount; index++)
                {
                    code.AppendFormat(getValue, inputDataTypes[index], index + 1);
                }

                const string pixelTypeDefOutput = @"
                    double Output{0} = 0;";

                for (int index = 0; index < outputImageCount; index++)
                {
                    code.AppendFormat(pixelTypeDefOutput, index + 1);
                }

                // The main loop handles ten pixels per pass while at least ten remain, and the
                // loop after it finishes the rest. For example, left 0 and right 25 run the main
                // loop at x 0 and 10 (pixels 0 to 19) and the remainder loop for 20 to 24.
                const string pixelTypeCodeStart2 = @"

                    int x;
                    for (x = left; x + 10 <= right; x+=10)
                    {";
                code.Append(pixelTypeCodeStart2);
                
                // unrolled part
                const string unrolledcode1 = @"
                        Input{0} = *inpLine{0}++;";

                for (int u = 0; u < 10; u++)
                {
                    for (int index = 0; index < inputImageCount; index++)
                    {
                        code.AppendFormat(unrolledcode1, index + 1);
                    }

                    // Each of the ten copies is wrapped in braces so that variables the formula
                    // declares are scoped per copy and do not collide with the other nine.
                    const string pixelTypeStart = @"
                        {
                            INNEROPERATION
                        }";
                    code.Append(pixelTypeStart);

                    // Outputs are cast to each output image's own element type, which may differ
                    // between outputs.
                    const string assignOutput = @"
                        *outLine{1}++ = ({0})Output{1};";
                    for (int index = 0; index < outputImageCount; index++)
                    {
                        code.AppendFormat(assignOutput, outputDataTypes[index], index + 1);
                    }
                    code.AppendLine();
                }

                const string pixelTypeCodeEnd2 = @"
                    }";
                code.Append(pixelTypeCodeEnd2);

                // x is declared before the unrolled loop so that this loop continues where the
                // unrolled one stopped.
                const string pixelTypeCodeEnd2New = @"

                    for (; x < right; x++)
                    {";
                code.Append(pixelTypeCodeEnd2New);
                
                // loop
                const string rest1 = @"
                        Input{0} = *inpLine{0}++;";

                for (int index = 0; index < inputImageCount; index++)
                {
                    code.AppendFormat(rest1, index + 1);
                }
                    const string pixelTypeStart1 = @"

                        INNEROPERATION
";
                    code.Append(pixelTypeStart1);

                    const string assignOutput1 = @"
                        *outLine{1}++ = ({0})Output{1};";
                    for (int index = 0; index < outputImageCount; index++)
                    {
                        code.AppendFormat(assignOutput1, outputDataTypes[index], index + 1);
                    }

                    const string pixelTypeCodeEnd3 = @"
                    }";
                    code.Append(pixelTypeCodeEnd3);

                const string pixelTypeCodeEnd = @"
                }";
                code.Append(pixelTypeCodeEnd);
            }

            // Closes the unsafe block, writes the long and double locals back to the properties so
            // their changes outlive this tile, and returns 0.
            const string endPart = @"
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
";
            code.Append(endPart);

            return code.ToString();
        }

        /// <summary>
        /// Calculates expressionKey as a concatination of several parameter values
        /// </summary>
        /// <param name="expression">The expression</param>
        /// <param name="inputImages2d">Array of input images</param>
        /// <param name="outputImages2d">Array of output images</param>
        /// <returns>The expression key</returns>
        internal static string GetExpressionKey(string expression, Image2d[] inputImages2d, Image2d[] outputImages2d)
        {
            ProcessorIpVariableFlags variableFlags = GetContainsProcessorIpVariables(expression);

            int inputImageCount = inputImages2d.Length;
            int outputImageCount = outputImages2d.Length;

            StringBuilder expressionKey = new StringBuilder();

            // Counts, formula, flags and type names are joined with no separator. For example, two
            // inputs and one output start the key with Ip21, followed by the formula text, the
            // flags' text, and then the component type name of each input and each output in
            // order.
            expressionKey.AppendFormat("Ip{0}{1}{2}{3}", inputImageCount, outputImageCount, expression, variableFlags);

            for (int i = 0; i < inputImageCount; i++)
            {
                expressionKey.Append(PixelHelper.GetComponentDataType(inputImages2d[i].PixelType));
            }

            for (int i = 0; i < outputImageCount; i++)
            {
                expressionKey.Append(PixelHelper.GetComponentDataType(outputImages2d[i].PixelType));
            }

            return expressionKey.ToString();
        }

        /// <summary>
        /// Gives back if the expression contains the VariableLong1,2,3, VariableDouble1,2,3 or HistogramLong1,2,3 variables
        /// </summary>
        /// <param name="expression">Expression string to be compiled</param>
        /// <returns>The ProcessorIpVariableFlags of the variables in the expression.</returns>
        internal static ProcessorIpVariableFlags GetContainsProcessorIpVariables(string expression)
        {
            // A plain, case-sensitive substring search, so a name also counts when it appears
            // inside a longer word or a comment in the formula. For example, VariableLong1 +=
            // Input1; sets only the VariableLong1 flag.
            ProcessorIpVariableFlags variableFlags = 0;

            variableFlags |= expression.Contains("VariableLong1") ? ProcessorIpVariableFlags.VariableLong1 : 0;
            variableFlags |= expression.Contains("VariableLong2") ? ProcessorIpVariableFlags.VariableLong2 : 0;
            variableFlags |= expression.Contains("VariableLong3") ? ProcessorIpVariableFlags.VariableLong3 : 0;
            variableFlags |= expression.Contains("VariableDouble1") ? ProcessorIpVariableFlags.VariableDouble1 : 0;
            variableFlags |= expression.Contains("VariableDouble2") ? ProcessorIpVariableFlags.VariableDouble2 : 0;
            variableFlags |= expression.Contains("VariableDouble3") ? ProcessorIpVariableFlags.VariableDouble3 : 0;

            variableFlags |= expression.Contains("HistogramLong1") ? ProcessorIpVariableFlags.HistogramLong1 : 0;
            variableFlags |= expression.Contains("HistogramLong2") ? ProcessorIpVariableFlags.HistogramLong2 : 0;
            variableFlags |= expression.Contains("HistogramLong3") ? ProcessorIpVariableFlags.HistogramLong3 : 0;

            return variableFlags;
        }

        /// <summary>
        /// Replaces key words in the expression
        /// </summary>
        /// <param name="expression">User expression</param>
        /// <returns>[compiler friendly] modified user expression</returns>
        internal static string ReplaceSomeKeyWords(string expression)
        {
            // CurrentX and CurrentY are wrapped in parentheses so that surrounding operators keep
            // their meaning: CurrentX*2 becomes (tilex+x)*2, not tilex+x*2.
            expression = expression.Replace("CurrentX", "(tilex+x)");
            expression = expression.Replace("CurrentY", "(tiley+y)");

            // Each capitalized name maps to the same name with a lowercase first letter, which is
            // the local that the generated Calculate declares and later writes back. Replacement
            // is case-sensitive, so names the formula already writes in lowercase are left as they
            // are.
            expression = expression.Replace("VariableLong1", "variableLong1");
            expression = expression.Replace("VariableLong2", "variableLong2");
            expression = expression.Replace("VariableLong3", "variableLong3");

            expression = expression.Replace("VariableDouble1", "variableDouble1");
            expression = expression.Replace("VariableDouble2", "variableDouble2");
            expression = expression.Replace("VariableDouble3", "variableDouble3");

            expression = expression.Replace("HistogramLong1", "histogramLong1");
            expression = expression.Replace("HistogramLong2", "histogramLong2");
            expression = expression.Replace("HistogramLong3", "histogramLong3");

            return expression;
        }
    }
}
