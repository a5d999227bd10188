/*
 * Writes each scene of an image to its own file in a target folder, with a chosen compression and
 * optional scene information. The explicit overloads check the input and the folder, wrap the
 * folder path in a DirectoryInfo, and pass it either to the dialog function or to the core
 * directly. Overloads without settings load the folder, the compression and the scene-info flag
 * from the last used parameters and forward them.
 */
using System;
using System.IO;
using Zenlelio.Micro.Scripting.Enumerations;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Scripting.Core
{
  public partial class Utilities 
  {
    /// <summary>
    /// Executes SplitScenes.
    /// </summary>
    /// <param name="input">Image to process</param>
    /// <param name="targetFolder">Folder for output images</param>
    /// <param name="compression">Compression method</param>
    /// <param name="isSceneInfoIncluded">If <c>true</c>, scene info is added</param>
    public void SplitScenes(ZenImage input, string targetFolder, ZenCompressionMethod compression, bool isSceneInfoIncluded)
    {
      this.SplitScenes(input, targetFolder, compression, isSceneInfoIncluded, false);
    }

    /// <summary>
    /// Executes SplitScenes.
    /// </summary>
    /// <param name="input">Image to process</param>
    /// <param name="targetFolder">Folder for output images</param>
    /// <param name="compression">Compression method</param>
    /// <param name="isSceneInfoIncluded">If <c>true</c>, scene info is added</param>
    /// <param name="interactive">If <c>true</c>, the function will be exceuted in interactive mode.</param>
    public void SplitScenes(ZenImage input, string targetFolder, ZenCompressionMethod compression, bool isSceneInfoIncluded, bool interactive)
    {
      if (input == null)
      {
        throw new ArgumentNullException("input");
      }

      if (!Directory.Exists(targetFolder))
      {
        throw new ArgumentNullException("targetFolder");
      }

      // The folder existed when it was checked just above, so both branches receive a
      // DirectoryInfo for a directory that was present at that moment.
      var targetDirectory = new DirectoryInfo(targetFolder);

      if (interactive)
      {
        Zenlelio.Micro.Processing.SplitScenes function =
          new Zenlelio.Micro.Processing.SplitScenes
          {
            Input = input.Core,
            TargetFolder = targetDirectory,
            Compression = GeneratedScriptingEnumConverter.ToBaseEnum(compression),
            IsSceneInfoIncluded = isSceneInfoIncluded,
          };

        // The return value of InteractiveFunctionExecute is discarded, because this step writes
        // files rather than producing an image for the script.
        ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function);
      }
      else
      {
        ZenProcessing.ProcessingCore.SplitScenes(input.Core, targetDirectory, GeneratedScriptingEnumConverter.ToBaseEnum(compression), isSceneInfoIncluded);
      }
    }

    /// <summary>
    /// Executes SplitScenes.
    /// </summary>
    /// <param name="input">Image to process</param>
    public void SplitScenes(ZenImage input)
    {
      SplitScenes(input, false);
    }

    /// <summary>
    /// Executes SplitScenes.
    /// </summary>
    /// <param name="input">Image to process</param>
    /// <param name="interactive">If <c>true</c>, the function will be exceuted in interactive mode.</param>
    public void SplitScenes(ZenImage input, bool interactive)
    {
      if (input == null)
      {
        throw new ArgumentNullException("input");
      }

      Zenlelio.Micro.Processing.SplitScenes function = new Zenlelio.Micro.Processing.SplitScenes();
      try
      {
        function.Input = input.Core;
        ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);
          // The stored folder is turned back into a path string, so the explicit overload checks
          // it again. A stored folder that no longer exists is rejected there before any scene is
          // written.
          SplitScenes(
           input,
           function.TargetFolder.ToString(),
           GeneratedScriptingEnumConverter.ToScriptingEnum(function.Compression),
           function.IsSceneInfoIncluded,
           interactive);
      }
      finally
      {
        // Disposal happens only after the split has run, because the forwarded call completes
        // inside the try block.
        function.Dispose();
      }

    }
  }
}
