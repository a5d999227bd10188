/*
 * Creates a new image from part of an input image, as described by a subset string. The main
 * overload either calls the processing core directly or opens a dialog that shows the input in a
 * 2D view with a dimension control next to the function's parameters. Overloads without a string
 * load the last used subset string into a temporary function and forward it. This lets a script
 * repeat the step with no arguments.
 */
using System;
using System.Collections.Generic;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Document;
using CyriTix;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Scripting.Enumerations;
using DocumentContainer = Zenlelio.Micro.Application.DocumentContainer;
using DocumentContainerArea = Zenlelio.Micro.Application.DocumentContainerArea;

namespace Zenlelio.Micro.Scripting.Core
{
  public partial class Utilities 
  {
    /// <summary>
    /// Executes CreateSubset.
    /// </summary>
    /// <param name="input">The input image.</param>
    /// <param name="subsetString">The subset string.</param>
    /// <param name="interactive">If <c>true</c>, the function will be exceuted in interactive mode.</param>
    /// <returns>The resulting image.</returns>
    public ZenImage CreateSubset(ZenImage input, string subsetString, bool interactive)
    {
      if (input == null)
      {
        throw new ArgumentNullException("input");
      }

      if (interactive)
      {
        Zenlelio.Micro.Processing.CreateSubset function = new Zenlelio.Micro.Processing.CreateSubset { Input = input.Core, SubsetString = subsetString };
        List<InteractiveScriptingControl> parameter = new List<InteractiveScriptingControl>();

        // The 2D view control needs the image's document container. When the image is not yet in
        // any container, a new one is created and registered with the container area, so the view
        // always receives one.
        DocumentContainer imageContainer = DocumentContainerArea.Instance.ContainerFromDocument(input.Core);
        if (imageContainer == null)
        {
          imageContainer = new DocumentContainer(input.Core);
          DocumentContainerArea.Instance.Add(imageContainer);
        }

        // The view control receives the raw image and its container together in one object array.
        // The dimension control on the next line receives the raw image alone.
        parameter.Add(new InteractiveScriptingControl("Input", InteractiveScriptingControl.ControlType.Image2dView, null, null, new object[] { input.Core, imageContainer }, "0", "1-3"));
        parameter.Add(new InteractiveScriptingControl(string.Empty, InteractiveScriptingControl.ControlType.Dimension, null, null, input.Core, "1", "2"));

        // The control list is passed as the fourth argument, with null for the parameter object
        // and the enumeration map, so the dialog shows these controls around the function.
        return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function, null, null, parameter);
      }
      else
      {
        // The subset string goes to the core exactly as given. A null or empty string is not
        // checked here.
        return new ZenImage(ZenProcessing.ProcessingCore.CreateSubset(input.Core, subsetString));
      }
    }

    /// <summary>
    /// Executes CreateSubset.
    /// </summary>
    /// <param name="input">The input image.</param>
    /// <param name="subsetString">The subset string.</param>
    /// <returns>The resulting image.</returns>
    public ZenImage CreateSubset(ZenImage input, string subsetString)
    {
      return CreateSubset(input, subsetString, false);
    }


    /// <summary>
    /// Executes CreateSubset.
    /// </summary>
    /// <param name="input">The input image.</param>
    /// <returns>The resulting image.</returns>
    public ZenImage CreateSubset(ZenImage input)
    {
      return CreateSubset(input, false);
    }


    /// <summary>
    /// Executes CreateSubset.
    /// </summary>
    /// <param name="input">The input image.</param>
    /// <param name="interactive">If <c>true</c>, the function will be exceuted in interactive mode.</param>
    /// <returns>The resulting image.</returns>
    public ZenImage CreateSubset(ZenImage input, bool interactive)
    {
      if (input == null)
      {
        throw new ArgumentNullException("input");
      }

      Zenlelio.Micro.Processing.CreateSubset function = new Zenlelio.Micro.Processing.CreateSubset();
      try
      {
        function.Input = input.Core;
        ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);

        // SubsetString is read before the finally block disposes the function. A null or empty
        // stored string is forwarded unchanged.
        return CreateSubset(input, function.SubsetString, interactive);
      }
      finally
      {
        function.Dispose();
      }
    }
  }
}
