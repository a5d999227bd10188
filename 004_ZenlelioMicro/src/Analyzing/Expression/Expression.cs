/*
 * Turns measurement expressions into C# source text, compiles that text at run time through
 * CodeDom, and caches the compiled assemblies in global dictionaries under a string key built from
 * the inputs. The public GenerateProgram overloads feed a private builder that rewrites each
 * expression with ProcessExpression, which sends "Meas." member calls to the geometric, draw,
 * statistics, image or indexed intensity sub-objects of the measurement. The builder returns the
 * cache key, and GetInstance later uses that key to create a processor, so GenerateProgram has to
 * run first. ExpressionCompiler keeps one C# provider and reuses its compiler parameters until the
 * reference list changes or a debug build is asked for. ExpressionGe does the same work for a
 * graphic element collection: each distinct feature string gets its own case, and the result is a
 * shared MeasureProcessorGe.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using Zenlelio.Micro.Analyzing.Measurement;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.Expression
{
    internal static class Expression
    {
        /// <summary>
        /// Puts the single expression into a one-element region-class list and compiles it without
        /// an analysis setting, so no extra assemblies, usings or variables apply. The expression
        /// is emitted as the body of Calculate(Region2d), not as a switch case. Returns the cache
        /// key, or null when meas is null.
        /// </summary>
        public static string GenerateProgram(Measure2d meas, string expression)
        {
            IList<RegionClass> regionClassList = new List<RegionClass>();
            var regionClass = new RegionClass();
            regionClass.ProcessingExpression = expression;
            regionClassList.Add(regionClass);

            return GenerateProgram(meas, null, regionClassList, false);
        }

        /// <summary>
        /// Emits each region class from the setting as its own switch case, selected by the class
        /// ID. It also applies the setting's common assemblies, usings, declarations and
        /// initialization code. A null setting gives null before anything is built.
        /// </summary>
        public static string GenerateProgram(Measure2d meas, ImageAnalysisSetting ias)
        {
            if (ias == null)
            {
                return null;
            }

            IList<RegionClass> regionClassList = ias.GetRegionClassList(true, false);

            return GenerateProgram(meas, ias, regionClassList, true);
        }

        // Process 1 expression
        internal static string ProcessExpression(string expression, Measure2d meas)
        {
            // Without a measurement object, intensity names can't be turned into collection
            // indices, so the text is returned untouched.
            if ( meas==null )
            {
                return expression;
            }

            // "Feature." is treated as another spelling of "Meas.". After the split, every piece
            // except the first starts directly at a member name. For example, "x = Meas.Area() *
            // 2;" splits into "x = " and "Area() * 2;".
            string mexpr = expression.Replace("Feature.", "Meas.");

            AvailableMeasurementFeatureInfoDictionary featuresInfo = FeatureManager.Instance.AvailableFeaturesDictionary;

            string[] exprPieces = mexpr.Split(new[] {"Meas."}, StringSplitOptions.None);
            var sb = new StringBuilder();
            if (exprPieces.Length > 0)
            {
                // Text before the first "Meas." is copied as it is. Split on a non-null string
                // always gives at least one piece.
                sb.Append(exprPieces[0]);
            }

            // These type-name lists decide the routing. Each starts with one built-in class, and
            // each registered extension module is added to one list according to its IsIntensity
            // flag. The lists are rebuilt on every call, so modules registered since the last call
            // are included.
            var standardGeometricClasses = new List<string>();
            var standardIntensityClasses = new List<string>();

            standardGeometricClasses.Add("Zenlelio.Micro.Analyzing.Measurement.Measure2dGeometric");
            standardIntensityClasses.Add("Zenlelio.Micro.Analyzing.Measurement.Measure2dIntensity");

            List<MeasurementModuleExtensionInfo> mme = FeatureManager.Instance.MeasurementModuleExtensions;
            foreach (var mmodule in mme)
            {
                if (mmodule.IsIntensity)
                {
                    standardIntensityClasses.Add(mmodule.Name);
                }
                else
                {
                    standardGeometricClasses.Add(mmodule.Name);
                }
            }

            // For each piece, the leading identifier (a letter, then letters or digits) is taken
            // as the feature name, and the scan stops at the first other character. "Area() * 2;"
            // gives "Area". A piece that starts with a non-letter gives an empty name, which still
            // goes through the lookup below.
            for (int i = 1; i < exprPieces.Length; i++)
            {
                string exprPiece = exprPieces[i];
                var methodName = new StringBuilder();
                for (int k = 0; k < exprPiece.Length; k++)
                {
                    if (k == 0)
                    {
                        if (!Char.IsLetter(exprPiece, k))
                        {
                            break;
                        }
                    }
                    else
                    {
                        if (!Char.IsLetterOrDigit(exprPiece, k))
                        {
                            break;
                        }
                    }

                    methodName.Append(exprPiece[k]);
                }

                string methodNameString = methodName.ToString();
                methodNameString = methodNameString.TrimStart(new[]{' '});
                methodNameString = methodNameString.TrimEnd(new[]{' '});

                AvailableMeasurementFeatureInfo measurementFeatureInfo;
                // A name found in the feature dictionary is rerouted by its declaring type. A name
                // that isn't found goes to the final else branch, which puts "Meas." back
                // unchanged.
                if (featuresInfo.TryGetValue(methodNameString, out measurementFeatureInfo))
                {
                    TypeInformation ti = measurementFeatureInfo.TypeInformation;
                    // If the type of Area is in the geometric list, "Meas.Area() * 2;" becomes
                    // "Meas.Geometric.Area() * 2;". The rest of the piece is kept word for word.
                    if (standardGeometricClasses.Contains(ti.TypeName))
                    {
                        sb.Append("Meas.Geometric.");
                        sb.Append(exprPiece);
                    }
                    else if (ti.TypeName == "Zenlelio.Micro.Analyzing.Measurement.Measure2dDraw")
                    {
                        // Same instance than the one used in the old expression version.
                        sb.Append("Meas.Draw.");
                        sb.Append(exprPiece);                        
                    }
                    else if (ti.TypeName == "Zenlelio.Micro.Analyzing.Measurement.Measure2dRegions")
                    {
                        // Same instance than the one used in the old expression version.
                        sb.Append("Meas.Statistics.");  
                        sb.Append(exprPiece);
                    }
                    else if (ti.TypeName == "Zenlelio.Micro.Analyzing.Measurement.Measure2dImage")
                    {
                        // Same instance than the one used in the old expression version.
                        sb.Append("Meas.Image.");  
                        sb.Append(exprPiece);
                    }
                    else if (standardIntensityClasses.Contains(ti.TypeName))
                    {
                        // Get param list: Quitamos parentesis de apertura
                        string exprPiece2 = exprPiece.Substring(methodName.Length + 1);
                        // The substring skips the name and the one character after it, which is
                        // expected to be the opening parenthesis. Trace for the piece
                        // MeanDensity("Red", 3) + 1; : the substring is "Red", 3) + 1;. Splitting
                        // on ')' gives the pieces "Red", 3 and + 1;.
                        string[] exprPieces2 = exprPiece2.Split(new[] { ')' }, StringSplitOptions.None);
                        if (exprPieces2.Length >= 1)
                        {
                            string exprPiece3 = exprPieces2[0];
                            // The first comma-separated argument is the intensity name. With the
                            // arguments "Red" and 3, trimming spaces and quotes leaves Red as the
                            // name, and 3 stays as the only remaining argument.
                            string[] paramPieces = exprPiece3.Split(new[] { ',' });
                            if (paramPieces.Length >= 1)
                            {
                                string intensityName = paramPieces[0];
                                intensityName = intensityName.TrimStart(new[] { ' ', '\"'});
                                intensityName = intensityName.TrimEnd(new[] { ' ' ,'\"'});
                                // param[0] name must be always a string, so we can find it in the measure2d.
                                Measure2dIntensityCollection coll = meas.IntensityCollection;
                                int collCount = coll.Count;
                                int j = 0;
                                // This is a linear search by exact name, and the first match wins.
                                // If no entry matches, j ends equal to the count and an exception
                                // naming the intensity stops generation before anything is
                                // compiled.
                                for (j = 0; j < collCount; j++)
                                {
                                    if (coll[j].Name == intensityName)
                                    {
                                        break;
                                    }
                                }

                                if (j == collCount)
                                {
                                    throw new Exception("Unknown intensity name: " + intensityName);
                                }

                                // The name argument is replaced by the collection index. If Red is
                                // at index 0, the output so far is
                                // "Meas.IntensityCollection[0].MeanDensity(" followed by " 3".
                                sb.AppendFormat("Meas.IntensityCollection[{0}].{1}(", j, methodName);
                                for (int h = 1; h < paramPieces.Length; h++)
                                {
                                    if (h > 1)
                                    {
                                        sb.Append(',');
                                    }

                                    sb.Append(paramPieces[h]);
                                }

                                // Text was split on every ')', so adding each closing parenthesis
                                // back in front of each later piece rebuilds the rest of the line.
                                // The trace ends as "Meas.IntensityCollection[0].MeanDensity( 3) +
                                // 1;".
                                for (int h = 1; h < exprPieces2.Length; h++)
                                {
                                    sb.Append(')');
                                    sb.Append(exprPieces2[h]);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Names not in the dictionary keep their "Meas." prefix, so plain Measure2d
                    // members pass through. A misspelled name reaches the compiler unchanged and
                    // shows up as a compile error.
                    sb.Append("Meas.");
                    sb.Append(exprPiece);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Builds the whole program text from fixed templates plus the pieces gathered below, then
        /// compiles it or reuses a cached build. Returns the key under which the assembly is stored
        /// in AnalyzerGlobals.AssembliesMeas.
        /// </summary>
        private static string GenerateProgram(Measure2d meas, ImageAnalysisSetting ias, IList<RegionClass> regionClassList, bool hasExprArray)
        {
            if ( meas==null )
            {
                return null;
            }

            // An empty list has nothing to compile, so the result is null and nothing is cached.
            if ( regionClassList==null || regionClassList.Count<1 )
            {
                return null;
            }

            string assemblyNames = string.Empty;
            string usingExpression = string.Empty;
            string varDeclarations = string.Empty;
            string varInit = string.Empty;
            
            // The common expression adds optional extra assembly names, using lines, class-level
            // declarations and initialization code. Without a setting, all four stay empty.
            if (ias != null)
            {
                ImageAnalysisSettingExpression commonFeaturesExpression = ias.CommonFeaturesExpression;
                if (commonFeaturesExpression != null)
                {
                    assemblyNames = commonFeaturesExpression.AssemblyNames;
                    usingExpression = commonFeaturesExpression.GetUsingExpression();
                    varDeclarations = commonFeaturesExpression.VariableDeclarationExpression;
                    varInit = commonFeaturesExpression.VariableInitializationExpression;
                }
            }
            
            // Everything gathered here ends up inside the generated Initialize, after the values
            // array is allocated. The setting's own initialization code comes first.
            var sbExpressionInitialization = new StringBuilder();
            if (string.IsNullOrEmpty(varInit) == false)
            {
                sbExpressionInitialization.AppendLine(varInit);
            }

            var sbFeatureVariables = new StringBuilder();
            // Each feature variable of each region class becomes a protected field on one shared
            // generated base class. Two classes declaring the same variable name would produce
            // duplicate fields, and compilation fails with the error thrown below.
            for (int i = 0; i < regionClassList.Count; i++)
            {
                RegionClass rc = regionClassList[i];
                if (rc != null)
                {
                    FeatureVariableCollection vars = rc.FeatureVariables;
                    if (vars != null)
                    {
                        for (int j = 0; j < vars.Count; j++)
                        {
                            FeatureVariable fv = vars[j];
                            // Value-type variables get a bare field, and their initializing
                            // statement runs once in Initialize. For an int named Count with
                            // initializer "Count = 0", this emits "protected int Count;" and
                            // "Count = 0;".
                            if (fv.Type.IsValueType)
                            {
                                var expression2 =
                                    string.Format("        protected {0} {1};\r\n", fv.TypeName, fv.Name);
                                sbFeatureVariables.Append(expression2);

                                string initExpression = fv.InitializingExpression;
                                expression2 = string.Format("            {0};\r\n", initExpression);
                                sbExpressionInitialization.Append(expression2);
                            }
                            else
                            {
                                // Reference-type variables are constructed inline with "new T()".
                                // Their initializing expression is instead appended to the
                                // region's case below, so it runs on each Calculate call.
                                var expression2 = string.Format("        protected {0} {1} = new {0}();\r\n",
                                    fv.TypeName, fv.Name);
                                sbFeatureVariables.Append(expression2);
                            }
                        }
                    }
                }
            }
            
            var sb = new StringBuilder();
            var sb2 = new StringBuilder();
            // hasExprArray picks the layout. When true, each region class with a non-empty
            // expression becomes a "case ID:" block inside both id-based Calculate methods, and
            // Calculate(Region2d) only returns 0. When false, all expressions are joined into
            // Calculate(Region2d) and the switch keeps only its default.
            if (hasExprArray)
            {
                for (int i = 0; i < regionClassList.Count; i++)
                {
                    RegionClass rc = regionClassList[i];
                    if (rc != null)
                    {
                        string exprPart = rc.ProcessingExpression;
                        if (string.IsNullOrEmpty(exprPart)==false)
                        {
                            FeatureVariableCollection vars = rc.FeatureVariables;
                            if (vars != null)
                            {
                                for (int j = 0; j < vars.Count; j++)
                                {
                                    FeatureVariable fv = vars[j];
                                    if (!fv.Type.IsValueType)
                                    {
                                        // Appending places each reference-type initializer after
                                        // the region's expression text, so it runs at the end of
                                        // that case on every call.
                                        exprPart += string.Format("{0};\r\n", fv.InitializingExpression);
                                    }
                                }
                            }

                            // The case label is the region class ID, so IDs have to be distinct
                            // for the generated switch to compile. A blank line separates cases,
                            // except after the last list entry.
                            sb2.AppendFormat("                case {0}:\r\n", rc.ID);
                            sb2.AppendFormat("                {{\r\n");
                            sb2.Append(ProcessExpression(exprPart, meas));
                            sb2.AppendFormat("                    break;\r\n");
                            sb2.AppendFormat("                }}\r\n");
                            if (i < regionClassList.Count - 1)
                            {
                                sb2.AppendLine();
                            }
                        }
                    }
                }
            }
            else
            {
                // Expressions are joined in list order with no separators between them, so each
                // one must end its own statements.
                foreach ( RegionClass rc in regionClassList)
                {
                    string regionProcessingExpression = rc.ProcessingExpression;
                    // Process the expression to generate actual execution in the program
                    sb.Append(ProcessExpression(regionProcessingExpression, meas));
                }
            }

            var sbExpression = new StringBuilder();
            // These fixed usings come before any user-supplied using lines, so expressions can
            // name the measurement, region and media types directly.
            sbExpression.Append(@"
using System;
using System.Windows.Media;
using Zenlelio.Micro.Analyzing;
using Zenlelio.Micro.Analyzing.Expression;
using Zenlelio.Micro.Analyzing.Measurement;
using Zenlelio.Micro.Analyzing.Regions;
");
            if (string.IsNullOrEmpty(usingExpression) == false)
            {
                sbExpression.Append(usingExpression);
            }

            // The generated base class holds the context that expressions refer to. Meas and
            // Measure both point to the object given to Initialize, and Region and the two
            // instance fields are set on each Calculate. values is the result array exposed
            // through Values.
            sbExpression.Append(@"

namespace Zenlelio.Micro.Analyzing
{
    public class ExpressionProcessorBase1 : ExpressionProcessorBase
    {
        protected Measure2d Meas;
        protected Measure2d Measure;
        protected Region2d Region;
        protected Region2dInstance RegionInstanceParent;
        protected Region2dInstance RegionInstance;
        protected double[] values;

");
            if (sbFeatureVariables.Length > 0)
            {
                sbExpression.Append(sbFeatureVariables);
            }

            sbExpression.Append(@"    }

    public class ExpressionProcessor : ExpressionProcessorBase1, IExpressionProcessor
    {
");

            // User declarations go straight into the ExpressionProcessor class body, so they can
            // hold fields or helper methods that the expressions call.
            if (string.IsNullOrEmpty(varDeclarations) == false)
            {
                sbExpression.Append(varDeclarations);
                sbExpression.AppendLine();
            }

            sbExpression.Append(@"
        public double[] Values
        {
            get
            {
                return this.values;
            }
        }
");
            // Initialize has to run before any Calculate, because Calculate dereferences Meas.
            // Each call allocates a fresh 32-slot values array and then runs the collected
            // initialization statements.
            sbExpression.Append(@"
        public bool Initialize(Measure2d meas)
        {
            if ( meas == null )
            {
                return false;
            }

            this.Meas = meas;
            this.Measure = meas;

            this.values = new double[32];

");
            sbExpression.Append(sbExpressionInitialization);

            sbExpression.Append(@"
            return true;
        }
");

            // Sets the region on both the processor and the measurement object so that rewritten
            // calls such as Meas.Geometric see it. In the non-array layout, it then runs the
            // joined expressions.
            sbExpression.Append(@"
        public double Calculate(Region2d reg)
        {
            this.Region = reg;
            this.Meas.Region = reg;
");
            sbExpression.Append(sb);

            sbExpression.Append(@"
            return 0;
        }
");
            // Chooses this region class's feature writer and shape writer by indexing the
            // base-class writer collections with id, and hands them the region instance. It then
            // runs the matching case and advances the writers, giving one output row per call.
            sbExpression.Append(@"
        public double[] Calculate(int id, Region2dInstance regionInstance, Region2dInstance regionInstanceParent)
        {
            this.RegionInstanceParent = regionInstanceParent;
            this.RegionInstance = regionInstance;
            Region2d reg = regionInstance.Region;
            this.Region = reg;
            this.Meas.RegionInstance = regionInstance;
            this.Meas.RegionInstanceParent = regionInstanceParent;

            if(this.FeatureWriters!=null)
            {
                this.FeatureWriter = this.FeatureWriters[id];
                this.FeatureWriter.RegionInstance = regionInstance;
            }

            if(this.ShapeWriters!=null)
            {
                this.ShapeWriter = this.ShapeWriters[id];
                if(this.ShapeWriter!=null)
                {
                    this.ShapeWriter.RegionInstance = regionInstance;
                }
            }

            switch( id )
            {
                default:
                    break;

");
            sbExpression.Append(sb2);
            sbExpression.Append(@"            }

            this.FeatureWriter.NextRow();
            if (this.ShapeWriter != null)
            {
                this.ShapeWriter.NextRow();
            }

            return Values;
        }
");
            // Works like the overload above, but the locals regionInstance and
            // regionInstanceParent stay null. Expression code that uses them sees null, and the
            // writers are not given a region instance.
            sbExpression.Append(@"
        public double[] Calculate(int id, Region2d reg)
        {
            Region2dInstance regionInstance = null;
            Region2dInstance regionInstanceParent = null;
            this.Region = reg;
            this.Meas.Region = reg;

            if(this.FeatureWriters!=null)
            {
                this.FeatureWriter = this.FeatureWriters[id];
            }

            if(this.ShapeWriters!=null)
            {
                this.ShapeWriter = this.ShapeWriters[id];
            }

            switch( id )
            {
                default:
                    break;

");
            sbExpression.Append(sb2);
            sbExpression.Append(@"            }

            this.FeatureWriter.NextRow();
            if (this.ShapeWriter != null)
            {
                this.ShapeWriter.NextRow();
            }

            return Values;
        }
");
            sbExpression.Append(@"
    }
}
");
            
            string progText = sbExpression.ToString();
            
            // The cache key joins the region IDs, the intensity names, the assembly list, the
            // usings, the declarations, the initialization code and the full program text. Any
            // change to the generated text therefore produces a new key and a new compile.
            var sb4 = new StringBuilder();
            for (int i = 0; i < regionClassList.Count; i++)
            {
                RegionClass rc = regionClassList[i];
                if (rc != null)
                {
                    sb4.Append(rc.ID);
                }
            }

            Measure2dIntensityCollection features = meas.IntensityCollection;
            if (features != null)
            {
                foreach (Measure2dIntensity ffd in features)
                {
                    sb4.Append(ffd.Name);
                }
            }

            sb4.Append(assemblyNames);
            sb4.Append(usingExpression);
            sb4.Append(varDeclarations);
            sb4.Append(varInit);
            sb4.Append(progText);
            string key = sb4.ToString();
            
            // The lock holds the cache check, the compile and the insert together, so concurrent
            // calls to this method with the same key compile the program once. It also keeps the
            // shared ExpressionCompiler state out of concurrent use.
            lock (compilerLock)
            {
                // On a cache hit, the existing key is returned at once without recompiling.
                if ( AnalyzerGlobals.AssembliesMeas.ContainsKey(key) )
                {
                    return key;
                }
                
                if ( AnalyzerGlobals.AssembliesMeas.ContainsKey(key ) )
                {
                    AnalyzerGlobals.AssembliesMeas.Remove(key);
                }
    
                ExpressionCompiler codeProvider = AnalyzerGlobals.ExpressionCompiler;
                // A non-debug compile, so the assembly is built in memory with optimization on.
                CompilerResults results = codeProvider.Compile(progText, assemblyNames, false);
                // The exception text lists each compiler error, then the full generated program
                // numbered line by line, so the error positions can be matched to the source.
                if (results.Errors.HasErrors)
                {
                    string error = String.Empty;
                    foreach (CompilerError err in results.Errors)
                    {
                        error += err + "\n";
                    }

                    error += "\n";

                    var exprLines = progText.Split(new[] {"\r\n"}, StringSplitOptions.None);
                    var sb2Throw = new StringBuilder();
                    int lineNo = 1;
                    foreach (string s in exprLines)
                    {
                        sb2Throw.AppendFormat("{0:G3}: {1}", lineNo++, s);

                        sb2Throw.AppendLine();
                    }

                    var sExpresion = sb2Throw.ToString();

                    throw new Exception("Expression compile error:\n" + error + sExpresion);
                }

                // With no assembly, null is returned and nothing is cached, so a later call tries
                // again.
                Assembly Asm = results.CompiledAssembly;
                if (Asm == null)
                {
                    return null;
                }

                // The compiled assembly is wrapped and stored under the key that callers later
                // pass to GetInstance.
                var Ass = new AssemblyMeas(Asm);
                AnalyzerGlobals.AssembliesMeas.Add(key, Ass);
            }
            
            return key;
        }

        /// <summary>
        ///   Create a processor instance from the assembly compiled for an expression key
        /// </summary>
        /// <param name = "expressionKey"></param>
        /// <returns></returns>
        public static IExpressionProcessor GetInstance(string expressionKey)
        {
            // Returns null for an empty key or a key that has no cached assembly. Otherwise it
            // creates a new processor on each call, so callers don't share generated field state.
            if (string.IsNullOrEmpty(expressionKey))
            {
                return null;
            }

            AssemblyMeas Ass;
            if (!AnalyzerGlobals.AssembliesMeas.TryGetValue(expressionKey, out Ass))
            {
                return null;
            }

            // The second argument makes the type-name lookup case-insensitive. The processor
            // remembers its key.
            object o = Ass.Assembly.CreateInstance("Zenlelio.Micro.Analyzing.ExpressionProcessor", true);
            var processor = o as IExpressionProcessor;
            processor.Key = expressionKey;
            return processor;
        }

        /// <summary>
        /// A single shared lock object for all generated-program compiles in this class.
        /// </summary>
        private static readonly Object compilerLock = new Object();
    }

    public class ExpressionCompiler
    {
        /// <summary>
        /// Created on first use and then kept for the life of this compiler.
        /// </summary>
        private CodeDomProvider codeDomProvider;
        /// <summary>
        /// The last parameters built. They are reused while the reference list and the debug flag
        /// allow it.
        /// </summary>
        private CompilerParameters cp;
        private String tempPath;
        
        /// <summary>
        /// The reference list from the previous call. A different value forces the parameters to be
        /// rebuilt.
        /// </summary>
        private string additionalReferenceAssembliesOld;
        /// <summary>
        /// A static counter so that debug output files get distinct names across all compiler
        /// instances.
        /// </summary>
        private static int count;

        public ExpressionCompiler()
        {
            tempPath = Path.GetTempPath();
        }

        /// <summary>
        /// Gets the provider and suitable parameters, then compiles the single source string. The
        /// returned results hold both the error list and the compiled assembly.
        /// </summary>
        public CompilerResults Compile(string text, string additionalReferenceAssemblies, bool debug)
        {
            CodeDomProvider provider = GetCodeDomProvider();
            CompilerResults results = null;
            CompilerParameters parameters = GetCompilerParameters(additionalReferenceAssemblies, debug);
            if (parameters != null)
            {
                results = provider.CompileAssemblyFromSource(parameters, new[] {text});
            }
            
            return results;
        }
        
        private CodeDomProvider GetCodeDomProvider()
        {
            if ( codeDomProvider==null )
            {
                codeDomProvider = CodeDomProvider.CreateProvider("CSharp");
            }
            return codeDomProvider;
        }

        /// <summary>
        /// Parameters are rebuilt when the reference list differs from the previous call, when
        /// debug is requested, or on first use. Otherwise the earlier instance is returned
        /// unchanged.
        /// </summary>
        private CompilerParameters GetCompilerParameters(string additionalReferenceAssemblies, bool debug)
        {
            var update = false;
            if (additionalReferenceAssembliesOld != additionalReferenceAssemblies)
            {
                additionalReferenceAssembliesOld = additionalReferenceAssemblies;
                update = true;
            }

            if ( update || debug || cp == null )
            {
                cp = new CompilerParameters();
                // A debug build writes a named DLL and keeps its temp files in the temp path. With
                // the counter at 0, the output is "myass0.dll" and the counter moves to 1.
                if (debug)
                {
                    cp.IncludeDebugInformation = true;
                    cp.CompilerOptions = "/debug:pdbonly /unsafe";

                    string name = "myass";
                    string rname = name + (count++).ToString() + ".dll";
                    cp.OutputAssembly = rname;
                    cp.GenerateInMemory = false;
                    var tempFileCollection = new TempFileCollection(tempPath, true);
                    cp.TempFiles = tempFileCollection;
                }
                else
                {
                    // A release build is optimized and kept in memory. Its temp-file collection is
                    // created with keepFiles set to false, so the intermediate files aren't kept.
                    cp.CompilerOptions = "/optimize /unsafe";
                    cp.GenerateExecutable = false;
                    cp.GenerateInMemory = true;
                    var tempFileCollection = new TempFileCollection(tempPath, false);
                    cp.TempFiles = tempFileCollection;
                }

                cp.TreatWarningsAsErrors = false;
                cp.WarningLevel = 3;

                // Default assemblies
                
                // Unavoidable reference: this is the self assembly 
                cp.ReferencedAssemblies.Add(Zenlelio.Micro.Processing.ProcessingGlobals.Instance.AppRootPath + "\\Zenlelio.Micro.Processing.dll");
                // Both application assemblies are loaded from the application root path.
                cp.ReferencedAssemblies.Add(Zenlelio.Micro.Processing.ProcessingGlobals.Instance.AppRootPath + "\\Zenlelio.Micro.dll");
                
                // A module assembly is referenced only if its DLL exists under the root path. A
                // module whose file is missing is skipped without an error.
                List<MeasurementModuleExtensionInfo> mme = FeatureManager.Instance.MeasurementModuleExtensions;
                foreach (var mmodule in mme)
                {
                    string fullAssemblyName = Zenlelio.Micro.Processing.ProcessingGlobals.Instance.AppRootPath + "\\" + mmodule.AssemblyName + ".dll";
                    if (File.Exists(fullAssemblyName))
                    {
                        cp.ReferencedAssemblies.Add(fullAssemblyName);
                    }
                }

                cp.ReferencedAssemblies.Add("system.dll");
                
                // The simple name is the part of FullName before the first comma, so "WindowsBase,
                // Version=..." gives "WindowsBase". Matching loaded assemblies are referenced by
                // location, which supplies the System.Windows.Media types used in generated code.
                // The comparison is case-sensitive.
                Assembly[] asms = AppDomain.CurrentDomain.GetAssemblies();
                foreach (Assembly asm in asms)
                {
                    string aName = asm.FullName.Substring(0, asm.FullName.IndexOf(",", StringComparison.InvariantCulture));
                    if ( aName == "WindowsBase" || aName == "system" || aName == "PresentationCore")
                    {
                        cp.ReferencedAssemblies.Add(asm.Location);
                    }
                }
                
                // additional reference assemblies
                if (!string.IsNullOrEmpty(additionalReferenceAssemblies))
                {
                    // The list is comma-separated and empty entries are dropped. "A,,B" references
                    // AppRootPath\A.dll and AppRootPath\B.dll. Names aren't trimmed, and file
                    // existence isn't checked here.
                    string[] refs = additionalReferenceAssemblies.Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string reference in refs)
                    {
                        string assemblyPath = Zenlelio.Micro.Processing.ProcessingGlobals.Instance.AppRootPath + "\\" + reference + ".dll";

                        cp.ReferencedAssemblies.Add(assemblyPath);
                    }
                }
            }
                
            return cp;
        }
    }
    
    /// <summary>
    /// Generates one processor for a whole graphic element collection. Each distinct feature string
    /// becomes a case, and an element's own feature string selects that case at run time.
    /// </summary>
    internal class ExpressionGe
    {
        /// <summary>
        ///   Generate a program based upon the expression passed in
        /// </summary>
        /// <returns></returns>
        internal static IExpressionProcessorGe GenerateProgram(Measure2d meas, GraphicElementCollection ges)
        {
            // A missing measurement, a missing collection or an empty collection all give null
            // without compiling anything.
            if (meas == null)
            {
                return null;
            }

            if (ges == null)
            {
                return null;
            }

            int Count = ges.Count;
            if (Count < 1)
            {
                return null;
            }

            // The dictionary maps each distinct FeaturesString to a sequential ID in the order
            // first seen. The key is built in the same pass, and a processor already compiled for
            // that key is returned as is.
            var ExprDictionary = new Dictionary<String, Int32>();
            String srcString = GetExpressionKey(meas, ges, ExprDictionary);
            
            MeasureProcessorGe mp;
            if (AnalyzerGlobals.CompiledProcessorsGe.TryGetValue(srcString, out mp))
            {
                return mp.IExpressionProcessorGe;
            }
            
            // The generated Initialize embeds the key as a verbatim string literal, with quotes
            // doubled, and looks up its MeasureProcessorGe in the measure's dictionary. Calculate
            // builds a region from the element, gives it to every sub-measure, and maps the
            // element's feature string to a case index through mp.IDs.
            var sb2 = new StringBuilder(
@"

using System;
using System.Windows;
using System.Windows.Media;
using System.Collections.ObjectModel;
using Zenlelio.Micro.Analyzing;
using Zenlelio.Micro.Analyzing.Expression;
using Zenlelio.Micro.Analyzing.Measurement;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Graphics;
namespace Zenlelio.Micro.Analyzing
{
    public class ExpressionProcessorGeBase1 : ExpressionProcessorGeBase
    {
        protected Measure Meas;
        protected Region2d Region;
        protected MeasureProcessorGe mp;
    }

    public class ExpressionProcessor : ExpressionProcessorGeBase1, IExpressionProcessorGe
    {
        public bool Initialize(Measure meas, GraphicElementCollection ges)
        {
            if ( meas == null )
            {
                return false;
            }

            Meas = meas;

            string expressionKey = @""" + srcString.Replace("\"", "\"\"") + @"""; 
            if (!meas.MeasureProcessorGeDictionary.TryGetValue(expressionKey, out mp))
            {
                return false;
            }

            return true;
        }

        public int Calculate(GraphicElement ge1, object[] Array)
        {
            Region = Region2d.CreateFromGraphic(ge1);            
            Meas.Geometric.Region = Region;
            for(int i=0; i<Meas.Densitometric.Count;i++)
            {
                Meas.Densitometric[i].Region = Region;
            }

            string featstring = ge1.Metadata.ElementInfo.FeaturesString;
            int index = mp.IDs[featstring];

            switch( index )
            {
                default:
                    break;

");
            // Each feature string becomes its own case. "Feature." is replaced with the measure's
            // name before ProcessExpression runs, so only explicit "Meas." references are rerouted
            // there.
            foreach (KeyValuePair<String, Int32> pair in ExprDictionary)
            {
                String processingExpression = pair.Key;
                if (processingExpression != null)
                {
                    if ( processingExpression.Length>0 )
                    {
                        processingExpression = processingExpression.Replace("Feature.", meas.Name + ".");
                    }

                    int regId = pair.Value;
                    sb2.AppendFormat("                case {0}:{{\r\n",regId);
                    sb2.AppendFormat("                \r\n");
                    // Process the expression to generate actual execution in the program
                    sb2.Append(Expression.ProcessExpression(processingExpression, meas));
                    sb2.AppendFormat("                    }}break;\r\n");
                }
            }

            sb2.Append(@"
            }

            return 0;
        }
    }
}
");

            string progText2 = sb2.ToString();
            
            ExpressionCompiler codeProvider = AnalyzerGlobals.ExpressionCompiler;
            // Compiles with no extra references. Errors are written to the console and null is
            // returned, with nothing cached, so the next call compiles again.
            CompilerResults results = codeProvider.Compile(progText2, string.Empty, false);
            foreach (CompilerError err in results.Errors)
            {
                Console.WriteLine("Error: {0}\n", err.ToString());
            }
            
            if (results.Errors.HasErrors)
            {
                return null;
            }

            Assembly Asm = results.CompiledAssembly;
            if (Asm == null)
            {
                return null;
            }

            // Only one instance is created. It is cached with its ID dictionary and set on meas,
            // so later calls with the same key return this same shared instance.
            object o = Asm.CreateInstance("Zenlelio.Micro.Analyzing.ExpressionProcessor", true);
            var processorGe = o as IExpressionProcessorGe;
            var mpg = new MeasureProcessorGe(ExprDictionary, processorGe);
            AnalyzerGlobals.CompiledProcessorsGe.Add(srcString, mpg);
            meas.MeasureProcessorGe = mpg;

            return processorGe;
        }

        /// <summary>
        /// For each new distinct feature string, the key gets the intensity collection key followed
        /// by that string. The strings A, B, A give the IDs A→0 and B→1 and the key K+"A"+K+"B",
        /// where K is the collection key. Order matters, so the same strings in a different order
        /// give a different key and different IDs.
        /// </summary>
        private static string GetExpressionKey(Zenlelio.Micro.Analyzing.Measurement.Measure2d meas, GraphicElementCollection ges, Dictionary<string, int> dic)
        {
            var sb = new StringBuilder();
            String s;
            int Id=0;
            int Count = ges.Count;
            int index;
            for (int i=0; i<Count;i++)
            {
                GraphicElement ge = ges[i];
                s = ge.Metadata.ElementInfo.FeaturesString;
                if ( s!=null )
                {
                    if ( !dic.TryGetValue(s, out index) )
                    {
                        dic.Add(s, Id++);
                        sb.Append(meas.IntensityCollection.CollectionKey);
                        sb.Append(s);
                    }
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Builds the same key but throws away the ID dictionary.
        /// </summary>
        private static string GetExpressionKey(Measure2d meas, GraphicElementCollection ges)
        {
            var ExprDictionary = new Dictionary<String, Int32>();
            return GetExpressionKey(meas, ges, ExprDictionary);
        }
    }
}
