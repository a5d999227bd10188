/*
 * Builds a plain text reference of the script-visible classes by reflection and writes it to one
 * file. Execute() resolves a fixed file under the scripting folder and calls Execute(fileName).
 * That overload loads each listed type and walks its public members twice: first property
 * accessors, then other methods and constructors. Each pass collects DocItem entries, sorts them
 * by Signature with DocItemSort and appends numbered lines under a heading. MakeShortTypeName
 * shortens parameter and return type names along the way. All text is built in a StringBuilder and
 * written in one step at the end, replacing any earlier file.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Reflection;
using System.IO;

using Zenlelio.Micro.Analyzing.Apl;

namespace Zenlelio.Micro.Analyzing.Apl
{
    /// <summary>
    /// Class AplDocumentationGenerator generate a documentation template for
    /// the APL script of possible analysis operations.
    /// <para></para>
    /// For each code element a documentation text is generated, concetanted and
    /// writen in a simple text file (UTF-8 encoded). 
    /// <para></para>
    /// The generated documentation includes the methods, fields and properties of 
    /// the explicitely list classes and their baseclasses. Events and the methods
    /// ToString, Equals, GetHashCode and GetType are neglected.
    /// <para></para>
    /// Destination of the file is ...PythonScript/GeneratedDocu.txt.
    /// <para></para>
    /// Edit : 
    /// - the list of class types that should documented.
    /// - the name of the final file
    /// </summary>
    public static class AplDocumentationGenerator
    {
        /// <summary>
        /// generates the documentation text for the APL script generation
        /// </summary>
        public static void Execute()
        {
            // The file always goes to PythonScript/GeneratedDocu.txt below the folder returned for
            // SpecialFolder.PythonScripting.
            string destinationFolder = ApplicationEnvironment.Instance.
                GetFolderPath(SpecialFolder.PythonScripting);

            string path = Path.Combine(destinationFolder, "PythonScript",
                "GeneratedDocu.txt");

            Execute(path);
        }


        /// <summary>
        /// generate a documentation text for the APL script generation 
        /// written as a string into the file defined with path
        /// </summary>
        /// <param name="fileName"></param>
        public static void Execute(string fileName)
        {
            //this text will contain the documentation for the APL environment
            var wholeText = new StringBuilder();
            // items, that are shadowed or overwritten
            Dictionary<string, string> skipItems = new Dictionary<string, string>
            {
                {"ToString", String.Empty},
                {"Equals", String.Empty},
                {"GetHashCode", String.Empty},
                {"GetType", String.Empty},
            };

            // list with types for that documentation should be generated
            var types = new List<DocType>();
            // order corresponds to the order of the class hierachy
            types.Add(new DocType("Zenlelio.Micro.Processing", "Zenlelio.Micro.Analyzing.Apl.Analyzer2dData"));
            types.Add(new DocType("Zenlelio.Micro.Processing", "Zenlelio.Micro.Analyzing.Apl.AnalysisImage2dCollection"));
            types.Add(new DocType("Zenlelio.Micro.Processing", "Zenlelio.Micro.Analyzing.Measurement.Measure2d"));
            types.Add(new DocType("Zenlelio.Micro.Processing", "Zenlelio.Micro.Analyzing.Regions.Region2d"));
            types.Add(new DocType("Zenlelio.Micro.Processing", "Zenlelio.Micro.Analyzing.Regions.Regions2d"));
            types.Add(new DocType("Zenlelio.Micro.Processing", "Zenlelio.Micro.Analyzing.Regions.Regions2dCollection"));
            types.Add(new DocType("Zenlelio.Micro.Processing", "Zenlelio.Micro.Analyzing.Apl.Functions2dImageToImage"));
            types.Add(new DocType("Zenlelio.Micro.Processing", "Zenlelio.Micro.Analyzing.Apl.Functions2dImageToRegions"));
            types.Add(new DocType("Zenlelio.Micro.Processing", "Zenlelio.Micro.Analyzing.Apl.Functions2dRegionsToRegions"));
            types.Add(new DocType("Zenlelio.Micro.Processing", "Zenlelio.Micro.Analyzing.Apl.Functions2dRegionsToImage"));
            types.Add(new DocType("Zenlelio.Micro.Processing", "Zenlelio.Micro.Analyzing.Apl.Functions2dRegionsToData"));
            // Only the last two types get special handling below: in the methods pass, their
            // members without custom attributes are dropped, and Measure2dIntensity declarations
            // gain an image parameter.
            types.Add(new DocType("Zenlelio.Micro.Processing", "Zenlelio.Micro.Analyzing.Measurement.Measure2dGeometric"));
            types.Add(new DocType("Zenlelio.Micro.Processing", "Zenlelio.Micro.Analyzing.Measurement.Measure2dIntensity"));

            // sort the documentation into a dictionary - get a sorted output by comparer
            var methodComparer = new DocItemSort();

            foreach (DocType docType in types)
            {
                string assemblyName = docType.AssemblyName;
                string typeName = docType.TypeName;

                // get the assembly and type of interest
                Assembly assembly = Assembly.Load(assemblyName);
                // Assembly.Load throws when the assembly cannot be found, but a type missing from
                // a loaded assembly makes GetType return null, and that type is skipped silently.
                Type type = assembly.GetType(typeName);
                if (type == null) continue;
                // The remark is appended once per found type, before both passes, so it heads the
                // section even when neither pass yields any entry.
                wholeText.AppendFormat("\r\n(Remark: Automatically generated list; some functionality is temporary only)");

                // Pass 0 collects property accessors (get_ and set_ methods) and pass 1 collects
                // every other method and constructor; each pass gets its own list, heading and
                // numbering starting at 0.
                for (int i = 0; i < 2; i++)
                {
                    var methodList = new List<DocItem>();
                    // GetMembers() without binding flags returns public members, including
                    // inherited ones, so public base class members are listed again under each
                    // derived type.
                    foreach (MemberInfo member in type.GetMembers())
                    {
                        //ignore events for the moment
                        string memberName = member.Name;

                        string shortMemberName = memberName;

                        // skip non public items 
                        var isMethod = member as MethodBase;
                        // Fields and properties pass this check too, but only methods and
                        // constructors are handled below, so properties show up only through their
                        // accessor methods and fields produce no entry.
                        bool show = (isMethod == null) || isMethod.IsPublic;
                        // skip
                        if (!show) continue;

                        //skip shadowed or overwritten
                        if (memberName.StartsWith("add_") || memberName.StartsWith("remove_")) continue;

                        //for constructors: the method declaration 
                        if (member.MemberType == MemberTypes.Method || member.MemberType == MemberTypes.Constructor)
                        {
                            // skip shadowed method names
                            string s;
                            // Only the keys of skipItems are used; a match drops every overload of
                            // that name in both passes.
                            if (skipItems.TryGetValue(memberName, out s))
                            {
                                continue;
                            }

                            if (typeName == "Zenlelio.Micro.Analyzing.Measurement.Measure2dGeometric" ||
                                        typeName == "Zenlelio.Micro.Analyzing.Measurement.Measure2dIntensity")
                            {
                                // skip all methods that are not marked with a custom attribute
                                var custAttr = member.GetCustomAttributes(false);
                                // In pass 0, accessors of these two types are kept regardless of
                                // attributes; in pass 1, a method with no custom attribute
                                // declared directly on it (inherit is false) is skipped.
                                if (i == 1 && custAttr.Length == 0) continue;
                            }

                            //handling for method menber
                            var isGenericMethod = member as MethodInfo;
                            
                            //list of parameters
                            var paramStr = string.Empty;
                            // Methods and constructors both derive from MethodBase, so this test
                            // always holds for members that reach this point.
                            if (isMethod != null)
                            {
                                ParameterInfo[] parInfos = isMethod.GetParameters();
                                int numPars = parInfos.Length;
                                StringBuilder paramList = new StringBuilder();
                                // Each short parameter type is appended to shortMemberName, so
                                // overloads get distinct signatures; for example,
                                // Filter(Regions2d, Regions2d, string) gives
                                // FilterRegions2dRegions2dstring.
                                for (int k = 0; k < numPars; k++)
                                {
                                    if (k > 0) paramList.Append(", ");

                                    ParameterInfo param = parInfos[k];

                                    Type parType = param.ParameterType;
                                    // After the loop, paramStr still holds the last parameter's
                                    // short type; the setter declaration below relies on this,
                                    // because a setter's only parameter is its value.
                                    paramStr = parType.ToString();

                                    //include modified type names and parameter (const, ...)
                                    MakeShortTypeName(ref paramStr);

                                    shortMemberName += paramStr;
                                    paramList.AppendFormat("{0} {1}", paramStr, param.Name);
                                }
                                string paramsMethod = paramList.ToString();

                                string returnValueMethod = string.Empty;
                                
                                // Constructors are ConstructorInfo, not MethodInfo, so their
                                // return type stays empty and their declaration prints as "
                                // .ctor(...)" with a leading space.
                                if (isGenericMethod != null)
                                {
                                    Type returnType = isGenericMethod.ReturnType;
                                    returnValueMethod = returnType.ToString();
                                    MakeShortTypeName(ref returnValueMethod);
                                }

                                bool isGetProp = false;
                                bool isSetProp = false;
                                bool isProperty = false;
                                if (memberName.StartsWith("get_")) isGetProp = true;
                                if (memberName.StartsWith("set_")) isSetProp = true;
                                if (isGetProp || isSetProp) isProperty = true;

                                // The split removes the accessor prefix, so get_Sigma and
                                // set_Sigma both yield the key Sigma and can be merged when
                                // printed.
                                if (i == 0 && isProperty != false)
                                {
                                    string[] parts = memberName.Split(new string[] { "set_", "get_" },
                                        StringSplitOptions.RemoveEmptyEntries);

                                    string methodKey = string.Format("{0}", parts[parts.Length - 1]);

                                    string methodDecl;
                                    if (isGetProp)
                                    {
                                        // A getter is described by its return type, for example
                                        // "double Sigma".
                                        methodDecl = string.Format("{0} {1}", returnValueMethod, methodKey);
                                    }
                                    else
                                    {
                                        // A setter is described by its value parameter's type, so
                                        // set_Sigma(double) also gives "double Sigma".
                                        methodDecl = string.Format("{0} {1}", paramStr, methodKey);
                                    }

                                    // Getter and setter of one property therefore share a
                                    // Signature and sort next to each other, which the printing
                                    // loop needs in order to merge them.
                                    shortMemberName = methodDecl;
                                    methodList.Add(new DocItem(methodKey, methodDecl, shortMemberName,
                                        isGetProp, isSetProp));
                                }
                                else if (i == 1 && isProperty == false)
                                {
                                    string[] parts = memberName.Split(new string[] { "set_", "get_" },
                                        StringSplitOptions.RemoveEmptyEntries);

                                    // Method keys combine name and parameter count, for example
                                    // Classify_3, so only overloads with equal counts share a key.
                                    string methodKey = string.Format("{0}_{1}", parts[parts.Length - 1], numPars);

                                    string methodDecl;
                                    if (typeName == "Zenlelio.Micro.Analyzing.Measurement.Measure2dGeometric")
                                    {
                                        methodDecl = string.Format("{0} {1}({2})",
                                            returnValueMethod, memberName, paramsMethod);
                                    }
                                    else if (typeName == "Zenlelio.Micro.Analyzing.Measurement.Measure2dIntensity")
                                    {
                                        if (numPars > 0)
                                        {
                                            // Measure2dIntensity declarations are printed with a
                                            // leading Image2d parameter ahead of the reflected
                                            // ones; with no reflected parameters, the image is the
                                            // only one listed.
                                            methodDecl = string.Format("{0} {1}( Image2d image, {2})",
                                                returnValueMethod, memberName, paramsMethod);
                                        }
                                        else
                                        {
                                            methodDecl = string.Format("{0} {1}( Image2d image)",
                                                returnValueMethod, memberName);
                                        }
                                    }
                                    else
                                    {
                                        methodDecl = string.Format("{0} {1}({2})",
                                            returnValueMethod, memberName, paramsMethod);
                                    }

                                    methodList.Add(new DocItem(methodKey, methodDecl, shortMemberName,
                                        isGetProp, isSetProp));
                                }
                            }
                        }
                    }
                    // string.CompareTo compares by the current culture, so the listing order
                    // follows culture rules rather than ordinal order.
                    methodList.Sort(methodComparer);

                    if (methodList.Count >= 1)
                    {
                        if (i == 0)
                        {
                            wholeText.AppendFormat("\r\nThe {0} class has the following properties:", type.Name);
                            wholeText.AppendFormat("\r\n\r\n");
                        }
                        else
                        {
                            wholeText.AppendFormat("\r\nThe {0} class has the following methods:", type.Name);
                            wholeText.AppendFormat("\r\n\r\n");
                        }

                        // The last entry is duplicated as a sentinel, so every real entry has a
                        // next item; the loop stops before the sentinel, and the last real entry
                        // is compared with itself.
                        methodList.Add(methodList[methodList.Count - 1]);
                        string prev = string.Empty;
                        int index = 0;

                        for (int k = 0; k < methodList.Count - 1; k++)
                        {
                            DocItem current = methodList[k];
                            DocItem next = methodList[k + 1];
                            var name = current.Signature;

                            var text = name;
                            // Entries whose Signature matches the last one handled are skipped, so
                            // members reflected twice with the same name and parameter types print
                            // once.
                            if (prev == text) continue;
                            prev = text;

                            // For methods, an equal key only means the same name and parameter
                            // count, and each is printed alone; only accessors are merged.
                            if (current.MethodKey == next.MethodKey)
                            {
                                // if the entry is set_/gets_ property, sort out set/get and concat in step 
                                if ((current.IsGetProp || current.IsSetProp))
                                {
                                    string readWrite;

                                    // For a merged pair, the sort may put either accessor first,
                                    // and both orders end in "{ get, set }"; for the last real
                                    // entry paired with its sentinel copy, a getter gives "{ get
                                    // }" and a setter gives "{ set }".
                                    if (current.IsGetProp && !next.IsSetProp) readWrite = "{ get }";
                                    else if (!current.IsGetProp && next.IsSetProp) readWrite = "{ set }";
                                    else readWrite = "{ get, set }";
                                    // The index is right-aligned to three characters, for example
                                    // "  7: double Sigma { get, set }".
                                    wholeText.AppendFormat("{0,3}: {1} {2}\r\n", index++, current.MethodDeclaration, readWrite);
                                    // Skips the partner accessor that was just merged into this
                                    // line.
                                    k++;
                                }
                                else
                                {
                                    wholeText.AppendFormat("{0,3}: {1}\r\n", index++, current.MethodDeclaration);
                                }
                            }
                            else
                            {
                                // if the entry is set_/gets_ property, sort out set/get and concat or execution 
                                if (current.IsGetProp || current.IsSetProp)
                                {
                                    string readWrite = string.Empty;
                                    // A property with only one accessor in the list is printed
                                    // with just that one.
                                    if (current.IsGetProp) readWrite = "{ get }";
                                    else if (current.IsSetProp) readWrite = "{ set }";
                                    wholeText.AppendFormat("{0,3}: {1} {2}\r\n", index++, current.MethodDeclaration, readWrite);
                                }
                                else
                                {
                                    wholeText.AppendFormat("{0,3}: {1}\r\n", index++, current.MethodDeclaration);
                                }
                            }
                        }
                    }
                }
            }
            
            // Passing false overwrites any earlier file instead of appending to it.
            using (var writer = new StreamWriter(fileName, false))
            {
                writer.WriteLine(wholeText.ToString());
                writer.Close();
            }
        }

        #region Nexted class for sort operation

        /// <summary>
        /// Class to structured the methods that should sortet
        /// </summary>
        sealed class DocItem
        {
            /// <summary>
            /// MethodKey groups accessors of one property or overloads with equal parameter counts,
            /// MethodDeclaration is the printed text, and Signature is the sort and duplicate key.
            /// </summary>
            public DocItem(string methodKey, string methodDecl, string signature, bool isGetProp, bool isSetProp)
            {
                MethodKey = methodKey;
                MethodDeclaration = methodDecl;
                Signature = signature;
                IsGetProp = isGetProp;
                IsSetProp = isSetProp;
            }
            internal string MethodKey { get; private set; }
            internal string MethodDeclaration { get; private set; }
            internal string Signature { get; private set; }
            internal bool IsGetProp { get; private set; }
            internal bool IsSetProp { get; private set; }
        }

        /// <summary>
        /// Sorting class with a callback method
        /// </summary>
        sealed class DocItemSort : IComparer<DocItem>
        {

            private delegate int TwoArgDelegate(DocItem arg1, DocItem arg2);

            private TwoArgDelegate myCompare;

            public DocItemSort()
            {
                // Order is defined only by Signature; the other fields do not affect the
                // comparison.
                myCompare = (a, b) => a.Signature.CompareTo(b.Signature);
            }

            public int Compare(DocItem x, DocItem y)
            {
                return myCompare(x, y);
            }
        }
        #endregion

        /// <summary>
        /// Pairs the assembly name given to Assembly.Load with the full type name given to
        /// Assembly.GetType.
        /// </summary>
        private class DocType
        {
            public DocType(String assemblyName, String typeName)
            {
                AssemblyName = assemblyName;
                TypeName = typeName;
            }

            public String TypeName { get; private set; }

            public String AssemblyName { get; private set; }
        }

        /// <summary>
        /// Replacements are applied in order to the whole text, generic arguments included; for
        /// example, System.Func`2[Zenlelio.Micro.Analyzing.Regions.Region2d,System.Boolean] becomes
        /// Func`2[Region2d,bool].
        /// </summary>
        static void MakeShortTypeName(ref string shortTypeName)
        {
            // These two names carry no namespace, so System.UInt16 first becomes System.ushort and
            // is cut to ushort by the final split.
            shortTypeName = shortTypeName.Replace("UInt16", "ushort");
            shortTypeName = shortTypeName.Replace("Byte", "byte");
            shortTypeName = shortTypeName.Replace("System.Double", "double");
            shortTypeName = shortTypeName.Replace("System.Int32", "int");
            shortTypeName = shortTypeName.Replace("System.String", "string");
            shortTypeName = shortTypeName.Replace("System.Boolean", "bool");
            shortTypeName = shortTypeName.Replace("System.Float", "float");
            shortTypeName = shortTypeName.Replace("System.Single", "float");
            shortTypeName = shortTypeName.Replace("System.Void", "void");

            shortTypeName = shortTypeName.Replace("Zenlelio.Micro.Analyzing.Regions.Region2d", "Region2d");

            //delegate types
            shortTypeName = shortTypeName.Replace("System.Action", "Action");
            shortTypeName = shortTypeName.Replace("System.Func", "Func");

            // Delegate types return here, because splitting at dots would keep only a fragment of
            // their generic argument list.
            if (shortTypeName.Contains("Action") || shortTypeName.Contains("Func")) return;

            // Keeps the text after the last dot, so Zenlelio.Micro.Analyzing.Regions.Regions2d
            // becomes Regions2d, while a name that has no dots left, such as double, is unchanged.
            string[] names = shortTypeName.Split(new[] { '.' });
            shortTypeName = names[names.Length - 1];

        }

    }
}
