/*
 * A developer tool that reflects over the processing assembly and writes C# source for a partial
 * IpFunctions class, with one wrapper method per suitable constructor. Execute selects types that
 * derive from ImageProcessingPrimitive and collects each type's Image2d and Image3d constructor
 * parameters once. It turns every constructor that has a non-image parameter into an
 * IpFunctionDesc. Save wraps the descriptions' ToString output in a fixed header and namespace and
 * overwrites one fixed output file. The nested classes only carry names and types between these
 * steps.
 */
namespace Zenlelio.Micro.Analyzing.Processing
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using CyriTix.Primitives;
    using Zenlelio.Micro.Processing.Primitives;
    using System.IO;

    public static class IpCodeGenerator
    {
        public static void Execute()
        {
            // Loaded by name, so the assembly must be resolvable from the running application's
            // probing paths.
            AssemblyName asmname = new AssemblyName("Zenlelio.Micro.Processing");
            Assembly asm = Assembly.Load(asmname);

            List<IpFunctionDesc> fds = new List<IpFunctionDesc>();
            // all types
            foreach (Type type in asm.GetTypes())
            {
                // check Image/Image3D
                if (type.Name.Contains("3d"))
                    continue;

                // check 2nd order inheritance to ImageProcessingPrimitive
                bool isIpp = false;
                // Walks the whole base chain, so indirect descendants count too. The primitive
                // type itself is not matched, because the walk starts at its base type.
                for (Type bt = type.BaseType; bt != null && bt != typeof(object); bt = bt.BaseType )
                {
                    if (bt == typeof(ImageProcessingPrimitive))
                    {
                        isIpp = true;
                        break;
                    }
                }
                if (!isIpp)
                    continue;

                // all parameters
                List<IpParaName> imageArgs = new List<IpParaName>();
                ConstructorInfo[] cis = type.GetConstructors();
                foreach (ConstructorInfo ci in cis)
                {
                    ParameterInfo[] pis = ci.GetParameters();
                    // cis.Length <= 0 is never true inside this loop, so only constructors with at
                    // least one parameter are scanned.
                    if (cis.Length <= 0 || pis.Length > 0)
                    {
                        // Image parameters from every constructor go into one list for the type. A
                        // name already in the list is not added again.
                        for (int ii=0; ii<pis.Length; ii++ )
                        {
                            ParameterInfo pi = pis[ii];
                            if (pi.ParameterType == typeof(Image2d) || 
                                pi.ParameterType == typeof(Image3d))
                                if (!imageArgs.Exists(a => a.Name == pi.Name))
                                    imageArgs.Add(new IpParaName(pi.Name, pi.ParameterType));
                        }
                    }
                }

                foreach (ConstructorInfo ci in cis)
                {
                    ParameterInfo[] pis = ci.GetParameters();
                    if (cis.Length <= 0 || pis.Length > 0)
                    {
                        // new function declaration
                        IpFunctionDesc fd = new IpFunctionDesc();

                        // iterate over parameters
                        bool storeFlag = false;
                        foreach (ParameterInfo pi in pis)
                        {
                            if (pi.ParameterType != typeof(Image2d) &&
                                pi.ParameterType != typeof(Image3d))
                            {
                                fd.Args.Add(new IpParaName(pi.Name, pi.ParameterType));
                                storeFlag = true;
                            }
                        }
                        fd.Name = type.Name;
                        fd.ImageArgCount = 0;
                        if (storeFlag)
                        {
                            fds.Add(fd);
                            // Each description gets its own copy of the type-wide image list, so
                            // it holds every image parameter of the type, not only those of this
                            // constructor.
                            fd.CopyImageArgs(imageArgs);
                        }
                    }
                }
            }

            Save( fds );
        }

        private static void Save(List<IpFunctionDesc> fds)
        {
            StringBuilder buf = new StringBuilder();

            buf.Append("\r\n" +
"//  IpFunctions.cs\r\n" +
"//\r\n" +
"//  Comments : This is automatically generated code !\r\n" +
"//  Date     : 2009/10/15\r\n" +
"//  Author   : Jane Example (JE)\r\n" +
"//  Copyright (c) 2009 Contoso Optics GmbH. All Rights reserved.\r\n" +
"\r\n" +
"using System;\r\n" +
"using System.Text;\r\n" +
"using System.Data;\r\n" +
"using Zenlelio.Micro.Analyzing.Regions;\r\n" +
"using CyriTix;\r\n" +
"using CyriTix.Primitives;\r\n" +
"using Zenlelio.Micro.Analyzing;\r\n" +
"using Zenlelio.Micro.Analyzing.Measurement;\r\n" +
"using Zenlelio.Micro.Processing.Primitives;\r\n" +
"\r\n" +
"namespace Zenlelio.Micro.Analyzing.Measurement\r\n" +
"{\r\n" +
"    public partial class IpFunctions\r\n" +
"    {\r\n" );
            foreach (IpFunctionDesc fd in fds)
            {
                buf.Append(fd.ToString());
            }
            buf.Append( "\r\n" +
"    }\r\n" +
"}" );

            // A fixed absolute output path. Passing false to StreamWriter overwrites any existing
            // file instead of appending.
            string rFileName = "D:\\ZIS\\Main\\Source\\MIF\\Source\\Zenlelio.Micro.Analyzing\\Measure\\IpFunctions.cs";

            using( StreamWriter sw = new StreamWriter(rFileName, false) )
            {
                // WriteLine adds one more line break after the closing brace.
                sw.WriteLine( buf.ToString() );
                sw.Close();
            }
        }

        private sealed class IpParaName
        {
            public string Name;
            public Type Type;
            public IpParaName(string name, Type type)
            {
                Name = name;
                Type = type;
            }
        }
        private sealed class IpFunctionDesc
        {
            public string Name;
            public List<IpParaName> ImageArgs = new List<IpParaName>();
            public List<IpParaName> Args = new List<IpParaName>();
            public int ImageArgCount;

            public void CopyImageArgs(List<IpParaName> imageArgs)
            {
                foreach (IpParaName para in imageArgs)
                {
                    IpParaName newPara = new IpParaName(para.Name, para.Type);
                    this.ImageArgs.Add(newPara);
                }
            }
            /// <summary>
            /// Emits one wrapper method. For a type Foo with image parameters input and output and
            /// an int parameter radius, the header becomes "public void Foo( string input1, string
            /// output1, System.Int32 radius )". The body creates "new Foo( radius)" and calls
            /// Execute with the image parameters' own names.
            /// </summary>
            public override string ToString()
            {
                int ii = 0;
                StringBuilder buf = new StringBuilder();

                buf.AppendFormat("        public void {0}(", Name);
                for (ii = 0; ii < ImageArgs.Count; ii++)
                {
                    if (ii > 0) buf.Append(",");
                    buf.AppendFormat(" {0} {1}", "string", ImageArgs[ii].Name+"1");
                }
                for (int jj = 0; jj < Args.Count; jj++)
                {
                    // After the first loop ii holds ImageArgs.Count, so a comma comes before the
                    // first ordinary argument only when image arguments precede it.
                    if (ii + jj > 0) buf.Append(",");
                    // Type.ToString gives the full CLR name, such as System.Int32 or
                    // System.Double.
                    buf.AppendFormat(" {0} {1}", Args[jj].Type.ToString(), Args[jj].Name);
                }
                buf.Append(" )\r\n");

                buf.Append("        {\r\n");
                // The image lookups are emitted only for exactly two image parameters, taken as
                // input first and output second. The locals are always named input and output.
                if (ImageArgs.Count == 2)
                {
                    buf.Append("            Image2d input = Measure.Intensity.GetImage(input1);\r\n");
                    buf.Append("            if ( input == null)\r\n" );
                    buf.Append("                return;\r\n");
                    buf.Append("            Image2d output = Measure.Intensity.GetImage(output1);\r\n");
                    buf.Append("            if ( output == null)\r\n" );
                    buf.Append("                return;\r\n");
                }
                buf.AppendFormat("            {0} func = new {1}(", Name, Name);
                for (int jj = 0; jj < Args.Count; jj++)
                {
                    if (jj > 0) buf.Append(",");
                    buf.AppendFormat(" {0}", Args[jj].Name);
                }
                buf.Append(");\r\n");
                if (ImageArgs.Count == 2)
                {
                    buf.AppendFormat("            func.Execute( {0}, {1} );\r\n", ImageArgs[0].Name, ImageArgs[1].Name);
                }
                // Emitted when an image parameter is named output, so the generated method refers
                // to its output1 parameter and to a measureFeedback member of the partial class.
                if (ImageArgs.Exists(a => a.Name == "output"))
                {
                    buf.Append("            Measure.Intensity.TouchImage(output1);\r\n");
                    buf.Append("            measureFeedback.RaiseImageDataUpdated(output1);\r\n");
                }

                buf.Append("        }\r\n\r\n");

                return buf.ToString();
            }
        }
    }
}
