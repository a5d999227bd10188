/*
 * Generates C# source that lists the available measurement features as enums inside a DynFeatures
 * namespace, then compiles it with CodeDom. Generate calls GetCode, which writes the namespace and
 * calls five wrappers in a fixed order. Each wrapper hands an enum name, one feature-group
 * collection from FeatureManager.Instance and a filter word to AppendFeaturesEnum. That method
 * walks every feature of every group, keeps those whose FeatureGroup and FeatureHierarchy match
 * the filter, and writes one documented enum member per kept feature. AppendFeatures and the three
 * Append...Code methods build the same data as nested static classes of string fields instead.
 */
using System;
using System.CodeDom.Compiler;
using System.Reflection;
using System.Text;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Analyzing
{
    public static class ConfiguredFeatures
    {
        // The assembly file name.
        private const string ConfiguredFeaturesDll = "Zenlelio.Micro.Processing.Analyzing.ConfiguredFeatures.dll";

        /// <summary>
        /// Compiles the text from GetCode into an assembly that references
        /// Zenlelio.Micro.Processing.dll and returns that text. Compiler problems are only printed
        /// to the console, and the same source is returned whether or not an assembly was produced.
        /// </summary>
        public static string Generate()
        {
            // Creare il codice sorgente.
            var code = GetCode();

            var assemblyFile = ProcessingGlobals.Instance.AppRootPath + @"\" + ConfiguredFeaturesDll;

            // Compila.
            CodeDomProvider compiler = CodeDomProvider.CreateProvider("CSharp");
            CompilerParameters parameters = new CompilerParameters();
            parameters.GenerateExecutable = false;
            parameters.GenerateInMemory = true;
            parameters.TreatWarningsAsErrors = false;
            parameters.WarningLevel = 3;
            parameters.IncludeDebugInformation = false;
            parameters.CompilerOptions = "/optimize";
            parameters.ReferencedAssemblies.Add(@"Zenlelio.Micro.Processing.dll");
            // Temporary compiler files are placed in the current working directory and, since
            // keepFiles is false, are not kept, so the process needs write access to that
            // directory.
            parameters.TempFiles = new TempFileCollection(".", false);
            CompilerResults results = compiler.CompileAssemblyFromSource(parameters, code);

            // Mostra eventuali errori
            foreach (CompilerError err in results.Errors)
            {
                // The Errors collection also holds warnings, marked by their IsWarning flag, so at
                // warning level 3 warnings are printed under the same Error prefix.
                Console.WriteLine("Error: {0}\n", err.ToString());
            }

            // Restituisce l'assembly.
            Assembly assembly = results.Errors.HasErrors ? null : results.CompiledAssembly;
            if (assembly == null)
            {
                return code;
            }

            // Restituisce il codice.
            return code;
        }

        /// <summary>
        /// Returns the whole generated source with CRLF line breaks: one namespace block holding
        /// five enums in the order called below. For example, if the only Draw feature were named
        /// Angle, the ZenDrawFeatures part would hold a summary with its localized name followed by
        /// the member Angle.
        /// </summary>
        private static string GetCode()
        {
            string code;

            // Istanzia il builder.
            var sb = new StringBuilder();

            // Namespace.
            var nsOpen = "\r\n\r\nnamespace DynFeatures\r\n{\r\n";
            var nsClose = "\r\n}\r\n";
            sb.Append(nsOpen);

            // Aggiunge classi per le features.
            AppendRegionFeaturesGeometricCodeEnum(sb);
            AppendRegionFeaturesIntensityCodeEnum(sb);
            AppendRegionsFeaturesGeometricCodeEnum(sb);
            AppendRegionsFeaturesIntensityCodeEnum(sb);
            AppendDrawFeaturesCodeEnum(sb);

            // Chiude namespace.
            sb.Append(nsClose);

            // Il codice.
            code = sb.ToString();

            return code;
        }
        
        /// <summary>
        /// Wraps the nested group classes from AppendFeatures in a public static class
        /// RegionFeaturesNames; the open and close strings carry matching braces, so editing one
        /// means editing the other. RegionsFeaturesNames and DrawFeaturesNames below follow the
        /// same pattern.
        /// </summary>
        private static void AppendRegionFeaturesCode(StringBuilder sb)
        {
            // Tag di apertura della class.
            var open = "\r\n\r\n    public static class RegionFeaturesNames\r\n    {\r\n";
            // Tag di chiusura della class.
            var close = "\r\n    }\r\n";

            // Aggiunge open tag.
            sb.Append(open);
            // Aggiunge le features
            AppendFeatures(sb, FeatureManager.Instance.AvailableRegionFeatures, 
                FeatureManager.Instance.AvailableRegionFeaturesGroups);
            // Aggiunge close tag.
            sb.Append(close);
        }

        private static void AppendRegionsFeaturesCode(StringBuilder sb)
        {
            // Tag di apertura della class.
            var open = "\r\n\r\n    public static class RegionsFeaturesNames\r\n    {\r\n";
            // Tag di chiusura della class.
            var close = "\r\n    }\r\n";

            // Aggiunge open tag.
            sb.Append(open);
            // Aggiunge le features
            AppendFeatures(sb, FeatureManager.Instance.AvailableRegionsFeatures, 
                FeatureManager.Instance.AvailableRegionsFeaturesGroups);
            // Aggiunge close tag.
            sb.Append(close);
        }

        private static void AppendDrawFeaturesCode(StringBuilder sb)
        {
            // Tag di apertura della class.
            var open = "\r\n\r\n    public static class DrawFeaturesNames\r\n    {\r\n";
            // Tag di chiusura della class.
            var close = "\r\n    }\r\n";

            // Aggiunge open tag.
            sb.Append(open);
            // Aggiunge le features
            AppendFeatures(sb, FeatureManager.Instance.AvailableDrawFeatures, 
                FeatureManager.Instance.AvailableDrawFeaturesGroups);
            // Aggiunge close tag.
            sb.Append(close);
        }

        /// <summary>
        /// Writes one nested static class per group, named by group.Hierarchy.ToString(), with the
        /// group Name as its summary and trailing comment. Inside it goes one public static
        /// readonly string field per feature whose value equals its name, so a feature named Area
        /// becomes a field Area holding "Area". Groups come out in collection order and features in
        /// group order.
        /// </summary>
        private static void AppendFeatures(StringBuilder sb, AvailableMeasurementFeatureInfoCollection fic, FeatureGroupItemCollection fgroups)
        {
            foreach (var groupFeature in fgroups)
            {
                // Hierarchy Name.
                var hierarchyName = groupFeature.Hierarchy.ToString();
                // Hierarchy Localized Name.
                var hierarchyNameLocalized = groupFeature.Name;
                
                // Summary.
                var summaryTag = "\r\n            /// <summary>\r\n            /// {0}.\r\n            /// </summary>\r\n";
                sb.AppendFormat(summaryTag, hierarchyNameLocalized);

                // Class vars for hierarchy feature group.
                sb.AppendFormat("        public static class {0} // {1}", hierarchyName, hierarchyNameLocalized);
                sb.AppendLine();
                sb.AppendLine("        {");

                // Add features vars.
                foreach (var featureInfo in groupFeature.Features)
                {
                    // Feature Name.
                    var name = featureInfo.Name;
                    // Feature Localized Name.
                    var nameLocalized = featureInfo.NameLocalized;
                    
                    // Summary.
                    summaryTag = "\r\n            /// <summary>\r\n            /// {0}.\r\n            /// </summary>\r\n";
                    sb.AppendFormat(summaryTag, nameLocalized);

                    // Feature Var.
                    sb.Append("            public static readonly string ");
                    sb.AppendFormat("{0} = ", name);
                    sb.AppendFormat("\"{0}\";", name);
                    sb.AppendLine();
                }
                sb.AppendLine("        }");
                sb.AppendLine();
            }
        }

        /// <summary>
        /// The region and regions wrappers each pass the same collection pair twice with different
        /// filter words, so the Geometric and Intensity filters split one collection into two enums
        /// that never share a member.
        /// </summary>
        private static void AppendRegionFeaturesGeometricCodeEnum(StringBuilder sb)
        {
            AppendFeaturesEnum(sb, 
                "ZenRegionFeaturesGeometric", 
                FeatureManager.Instance.AvailableRegionFeatures, 
                FeatureManager.Instance.AvailableRegionFeaturesGroups, 
                "Geometric");
        }

        private static void AppendRegionFeaturesIntensityCodeEnum(StringBuilder sb)
        {
            AppendFeaturesEnum(sb,
                "ZenRegionFeaturesIntensity",
                FeatureManager.Instance.AvailableRegionFeatures,
                FeatureManager.Instance.AvailableRegionFeaturesGroups,
                "Intensity");
        }

        private static void AppendRegionsFeaturesGeometricCodeEnum(StringBuilder sb)
        {
            AppendFeaturesEnum(sb, 
                "ZenRegionsFeaturesGeometric", 
                FeatureManager.Instance.AvailableRegionsFeatures, 
                FeatureManager.Instance.AvailableRegionsFeaturesGroups, 
                "RegionsGeometric");
        }

        private static void AppendRegionsFeaturesIntensityCodeEnum(StringBuilder sb)
        {
            AppendFeaturesEnum(sb,
                "ZenRegionsFeaturesIntensity",
                FeatureManager.Instance.AvailableRegionsFeatures,
                FeatureManager.Instance.AvailableRegionsFeaturesGroups,
                "RegionsIntensity");
        }

        private static void AppendDrawFeaturesCodeEnum(StringBuilder sb)
        {
            AppendFeaturesEnum(sb,
                "ZenDrawFeatures",
                FeatureManager.Instance.AvailableDrawFeatures,
                FeatureManager.Instance.AvailableDrawFeaturesGroups,
                "Draw");
        }

        /// <summary>
        /// Writes one member per feature kept by the filter, in group order and then feature order.
        /// Members get implicit values 0, 1, 2 and so on by position, so adding, removing or
        /// reordering a feature shifts the numeric value of every later member. For example, if
        /// Area and Diameter are the first two features kept, they get 0 and 1.
        /// </summary>
        private static void AppendFeaturesEnum(StringBuilder sb, string enumBaseName, AvailableMeasurementFeatureInfoCollection fic, FeatureGroupItemCollection fgroups, string filter)
        {
            // Enum Name.
            sb.AppendFormat("    public enum {0}", enumBaseName);
            sb.AppendLine();
            sb.AppendLine("    {");

            // Add features vars.
            foreach (var groupFeature in fgroups)
            {
                foreach (var featureInfo in groupFeature.Features)
                {
                    // Feature Name influences var name and value.
                    var name = featureInfo.Name;
                    // Feature Localized Name influences summary.
                    var nameLocalized = featureInfo.NameLocalized;
                    // The feature hierarchy name.
                    var hierarchyName = featureInfo.HierarchyName;
                    // The feature group.
                    var group = featureInfo.FeatureGroup;
                    // The feature hierarchy.
                    var hierarchy = featureInfo.Hierarchy;

                    // Some regions categories.
                    if (filter == "Geometric")
                    {
                        // Both tests must pass: the group must be Geometric or PointGeometric, and
                        // the hierarchy must be one of five. Intensity is not among them, which
                        // keeps this enum disjoint from the Intensity one. A Geometric-group
                        // feature with hierarchy Texture passes neither filter and appears in no
                        // region enum.
                        if (group != FeatureGroup.Geometric && group != FeatureGroup.PointGeometric)
                            continue;
                        if (hierarchy != FeatureHierarchy.Position && hierarchy != FeatureHierarchy.Geometric && hierarchy != FeatureHierarchy.Image
                            && hierarchy != FeatureHierarchy.Position1 && hierarchy != FeatureHierarchy.Geometric1)
                            continue;
                    }
                    else if (filter == "Intensity")
                    {
                        // Needs group exactly Geometric together with hierarchy Intensity, so an
                        // Intensity feature whose group is PointGeometric is dropped here,
                        // although the Geometric filter accepts PointGeometric groups.
                        if (group != FeatureGroup.Geometric || hierarchy != FeatureHierarchy.Intensity)
                            continue;
                    }
                    // Some regions categories.
                    else if (filter == "RegionsGeometric")
                    {
                        // Same rule as the Geometric filter, with RegionsGeometric in place of
                        // Geometric as the group accepted alongside PointGeometric.
                        if (group != FeatureGroup.RegionsGeometric && group != FeatureGroup.PointGeometric)
                            continue;
                        if (hierarchy != FeatureHierarchy.Position && hierarchy != FeatureHierarchy.Geometric && hierarchy != FeatureHierarchy.Image
                            && hierarchy != FeatureHierarchy.Position1 && hierarchy != FeatureHierarchy.Geometric1)
                            continue;
                    }
                    else if (filter == "RegionsIntensity")
                    {
                        // As for Intensity, but the group must be exactly RegionsGeometric.
                        if (group != FeatureGroup.RegionsGeometric || hierarchy != FeatureHierarchy.Intensity)
                            continue;
                    }
                    // Some draw categories.
                    else if (filter != "Draw" || group != FeatureGroup.Draw)
                        continue;

                    // Summary.
                    var summaryTag = "\r\n        /// <summary>\r\n        /// {0}.\r\n        /// </summary>\r\n";
                    // Reached only by features that passed their filter branch. The Draw filter
                    // keeps every feature of group Draw whatever its hierarchy, and any other
                    // filter word keeps nothing, which yields an empty but valid enum.
                    sb.AppendFormat(summaryTag, nameLocalized);

                    // Feature Name.
                    sb.Append("        ");
                    // Name becomes the enum member verbatim, so it must be a valid C# identifier
                    // and unique among the features kept for this enum, or the compile step
                    // reports errors. The trailing comma after the last member is legal C#, so the
                    // last entry needs no special case.
                    sb.AppendFormat("{0},", name);
                    sb.AppendLine();
                }
            }
            sb.AppendLine("    }");
            sb.AppendLine();
        }
    }
}
