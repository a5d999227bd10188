/*
 * Runs an ImageJ routine by choosing, from the extension of FilePath, how to call ImageJCaller:
 * macro and script files are passed on by path, while .jar and .class files are turned into a
 * command name for Run. Any other extension throws InvalidOperationException.
 */
namespace Zenlelio.Micro.Extensions.ImageJ
{
    using System;
    using System.IO;
    using Zenlelio.Micro.ImageJPlugin;
    using Zenlelio.Micro.Processing;

    /// <summary>
    /// ImageJ Macro
    /// </summary>
    public class ImageJMacro : ImageJRoutineBase
    {
        /// <summary>
        /// Processes the Image
        /// </summary>
        protected override void ProcessImageInImageJ()
        {
            string extension = Path.GetExtension(this.FilePath);

            // The match is case-sensitive and includes the dot, so a file ending in .IJM reaches
            // the default branch and throws.
            switch (extension)
            {
                case ".txt":
                case ".ijm":
                case ".js":
                    ImageJCaller.Macro(this.FilePath);
                    break;
                case ".jar":
                    {
                        // For a jar the command name comes from Command, not from FilePath; an
                        // empty name throws.
                        string command = Path.GetFileNameWithoutExtension(this.Command);
                        if (string.IsNullOrEmpty(command))
                        {
                            throw new InvalidOperationException("ImageJ extension");
                        }

                        ImageJCaller.Run(command);
                    }

                    break;
                case ".class":
                    {
                        string command = Path.GetFileNameWithoutExtension(this.FilePath);
                        if (string.IsNullOrEmpty(command))
                        {
                            throw new InvalidOperationException("ImageJ extension");
                        }

                        // Underscores become spaces, so My_Filter.class runs the command My
                        // Filter.
                        command = command.Replace("_", " ");
                        ImageJCaller.Run(command);
                    }

                    break;
                default:
                    {
                        throw new InvalidOperationException("ImageJ extension");
                    }
            }
        }
    }
}
