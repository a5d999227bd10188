/*
 * Compiles and runs the Java source at FilePath through ImageJ's "Compile and Run..." command,
 * given as a macro statement with the path in brackets and backslashes doubled.
 */
using System;

using Zenlelio.Micro;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.ImageJPlugin;

namespace Zenlelio.Micro.Extensions.ImageJ
{
    /// <summary>
    /// Runs a java class that was created along with a popup dialog
    /// </summary>
    public class ImageJJavaClass : ImageJRoutineBase
    {
        /// <inheritdoc/>
        protected override void ProcessImageInImageJ()
        {
            var javaCommand = "run(\"Compile and Run...\", \"compile=[" + FilePath + "]\");";
            var nJavaCommand = javaCommand.Replace("\\", "\\\\");
            ImageJCaller.Eval(nJavaCommand);
        }
    }
}
