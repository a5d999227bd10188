/*
 * Exports images as OME-TIFF, movies or single files, and produces the XML settings those exports
 * use. For each format, the InitializeSettingFor methods create the export function, load the last
 * used parameters, and optionally overlay caller XML and attach an image. They then show the
 * settings dialog through InitializeSetting, which stores the confirmed settings in the processing
 * core's shared parameter store and returns them as XML. Export methods take XML directly, read it
 * from that store through GetSetting, or, when interactive, get it from the dialog first. A null
 * from the dialog means cancel and becomes OperationCanceledException.
 */
using System;
using System.Collections.Generic;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Processing;
using CyriTix;
using DocumentContainer = Zenlelio.Micro.Application.DocumentContainer;
using DocumentContainerArea = Zenlelio.Micro.Application.DocumentContainerArea;

namespace Zenlelio.Micro.Scripting.Core
{
  public partial class Utilities 
  {
    /// <summary>
    /// Get initialized settings of OmeTiff export.
    /// </summary>
    /// <returns>Settings of export</returns>
    public string InitializeSettingForExportOmeTiff()
    {
      // Ownership of the export function passes to InitializeSetting, which disposes it when the
      // dialog returns no controls.
      OmeTiffExport export = new OmeTiffExport();
      ZenProcessing.ProcessingCore.InitializeWithLastParameters(export);
      // Passing null for the image makes the dialog show only the function's parameters, without
      // an image view or a dimension control.
      return InitializeSetting(export, null);
    }

    /// <summary>
    /// Get initialized settings of OmeTiff export.
    /// </summary>
    /// <returns>Settings of export</returns>
    public string InitializeSettingForExportOmeTiff(string xml)
    {
      OmeTiffExport export = new OmeTiffExport();
      ZenProcessing.ProcessingCore.InitializeWithLastParameters(export);
      // Caller XML is applied after the last used parameters, so any value it contains wins. A
      // null or empty string leaves the loaded values in place.
      if (!string.IsNullOrEmpty(xml))
      {
        // Any exception from parsing or loading the XML surfaces here, before the dialog is shown.
        export.OmeTiffExportSettings.LoadFromXml(XStorage.Parse(xml));
      }
      return InitializeSetting(export, null);
    }

    /// <summary>
    /// Get initialized settings of OmeTiff export.
    /// </summary>
    /// <param name="input">Image to process</param>
    /// <returns>Settings of export</returns>
    public string InitializeSettingForExportOmeTiff(ZenImage input)
    {
      if (input == null)
      {
        throw new ArgumentNullException("input");
      }

      OmeTiffExport export = new OmeTiffExport();
      ZenProcessing.ProcessingCore.InitializeWithLastParameters(export);
      // The image is assigned after loading, so the loaded parameters cannot replace it.
      export.Input = input.Core;
      return InitializeSetting(export, input);
    }

    /// <summary>
    /// Get initialized settings of OmeTiff export.
    /// </summary>
    /// <param name="input">Image to process</param>
    /// <param name="xml">Current settings as xml.</param>
    /// <returns>Settings of export</returns>
    public string InitializeSettingForExportOmeTiff(ZenImage input, string xml)
    {
      if (input == null)
      {
        throw new ArgumentNullException("input");
      }

      OmeTiffExport export = new OmeTiffExport();
      ZenProcessing.ProcessingCore.InitializeWithLastParameters(export);
      export.Input = input.Core;
      if (!string.IsNullOrEmpty(xml))
      {
        export.OmeTiffExportSettings.LoadFromXml(XStorage.Parse(xml));
      }
      // Order here is: stored parameters, then image, then caller XML, then the dialog. Each later
      // step overrides the earlier ones.
      return InitializeSetting(export, input);
    }

    /// <summary>
    /// Executes OmeTiff export.
    /// </summary>
    /// <param name="input">Image to process</param>
    /// <param name="interactive">If <c>true</c>, the function will be exceuted in interactive mode.</param>
    public void ExportOmeTiff(ZenImage input, bool interactive)
    {
      // The interactive path opens the dialog on this image and exports with the XML it returns. A
      // null input is rejected by the initializer before any dialog opens.
      if (interactive)
      {
        string settings = InitializeSettingForExportOmeTiff(input);
        if (settings != null)
        {
          this.ExportOmeTiff(input, settings);
          return;
        }
        else
        {
          // Cancellation is reported by an exception, and no export call has been made at this
          // point.
          throw new OperationCanceledException();
        }
      }

      // A non-interactive run reuses the XML last stored under "OmeTiffExport". When nothing is
      // stored, GetSetting yields an empty string, and that string is passed on as the settings.
      this.ExportOmeTiff(input, GetSetting("OmeTiffExport"));
    }

    /// <summary>
    /// Executes OmeTiff export.
    /// </summary>
    /// <param name="input">Image to process</param>
    public void ExportOmeTiff(ZenImage input)
    {
      this.ExportOmeTiff(input, false);
    }

    /// <summary>
    /// Executes OmeTiff export.
    /// </summary>
    /// <param name="input">Image to process</param>
    /// <param name="xml">Current settings as xml.</param>
    public void ExportOmeTiff(ZenImage input, string xml)
    {
      // Forwards with no file name override and no destination folder, both as null.
      this.ExportOmeTiff(input, xml, null, null);
    }

    /// <summary>
    /// Executes OmeTiff export.
    /// </summary>
    /// <param name="input">Image to process</param>
    /// <param name="xml">Current settings as xml.</param>
    /// <param name="prefix">The override file name</param>
    public void ExportOmeTiff(ZenImage input, string xml, string prefix)
    {
      if (input == null)
      {
        throw new ArgumentNullException("input");
      }

      // This is the same core call as the four-argument overload, with the destination folder
      // fixed to null.
      ZenProcessing.ProcessingCore.OmeTiffExport(input.Core, xml, prefix, null);
    }

    /// <summary>
    /// Executes OmeTiff export.
    /// </summary>
    /// <param name="input">Image to process</param>
    /// <param name="xml">Current settings as xml.</param>
    /// <param name="prefix">The override file name</param>
    /// <param name="destinationFolder">The folder where the images will be saved.</param>    
    public void ExportOmeTiff(ZenImage input, string xml, string prefix, string destinationFolder)
    {
      if (input == null)
      {
        throw new ArgumentNullException("input");
      }

      ZenProcessing.ProcessingCore.OmeTiffExport(input.Core, xml, prefix, destinationFolder);
    }


    /// <summary>
    /// Get initialized settings of movie export.
    /// </summary>
    /// <returns>Settings of export</returns>
    public string InitializeSettingForExportMovie()
    {
      // Movie settings follow the OME-TIFF steps. Only the export function type and its settings
      // object, MovieExportSettings, differ.
      MovieExport export = new MovieExport();
      ZenProcessing.ProcessingCore.InitializeWithLastParameters(export);
      return InitializeSetting(export, null);
    }

    /// <summary>
    /// Get initialized settings of movie export.
    /// </summary>
    /// <returns>Settings of export</returns>
    public string InitializeSettingForExportMovie(string xml)
    {
      MovieExport export = new MovieExport();
      ZenProcessing.ProcessingCore.InitializeWithLastParameters(export);
      if (!string.IsNullOrEmpty(xml))
      {
        // The caller's XML is loaded into MovieExportSettings after the stored parameters, so it
        // takes precedence over them.
        export.MovieExportSettings.LoadFromXml(XStorage.Parse(xml));
      }
      return InitializeSetting(export, null);
    }

    /// <summary>
    /// Get initialized settings of movie export.
    /// </summary>
    /// <param name="input">Image to process</param>
    /// <returns>Settings of export</returns>
    public string InitializeSettingForExportMovie(ZenImage input)
    {
      if (input == null)
      {
        throw new ArgumentNullException("input");
      }

      MovieExport export = new MovieExport();
      ZenProcessing.ProcessingCore.InitializeWithLastParameters(export);
      // The image is set after loading, as in the OME-TIFF variant, so it is attached to the
      // dialog's function and also drives the image view.
      export.Input = input.Core;
      return InitializeSetting(export, input);
    }

    /// <summary>
    /// Get initialized settings of movie export.
    /// </summary>
    /// <param name="input">Image to process</param>
    /// <param name="xml">Current settings as xml.</param>
    /// <returns>Settings of export</returns>
    public string InitializeSettingForExportMovie(ZenImage input, string xml)
    {
      if (input == null)
      {
        throw new ArgumentNullException("input");
      }

      MovieExport export = new MovieExport();
      ZenProcessing.ProcessingCore.InitializeWithLastParameters(export);
      export.Input = input.Core; 
      if (!string.IsNullOrEmpty(xml))
      {
        export.MovieExportSettings.LoadFromXml(XStorage.Parse(xml));
      }
      return InitializeSetting(export, input);
    }

    /// <summary>
    /// Executes movie export.
    /// </summary>
    /// <param name="input">Image to process</param>
    /// <param name="interactive">If <c>true</c>, the function will be exceuted in interactive mode.</param>
    public void ExportMovie(ZenImage input, bool interactive)
    {
      if (interactive)
      {
        // The dialog runs first. Its XML feeds the two-argument export, which forwards with a null
        // prefix.
        string settings = InitializeSettingForExportMovie(input);
        if (settings != null)
        {
          this.ExportMovie(input, settings);
          return;
        }
        else
        {
          throw new OperationCanceledException();
        }
      }

      // Looks up "MovieExport" in the shared store. An empty string is used when the store is null
      // or lacks that element.
      this.ExportMovie(input, GetSetting("MovieExport"));
    }

    /// <summary>
    /// Executes movie export.
    /// </summary>
    /// <param name="input">Image to process</param>
    public void ExportMovie(ZenImage input)
    {
      this.ExportMovie(input, false);
    }

    /// <summary>
    /// Executes movie export.
    /// </summary>
    /// <param name="input">Image to process</param>
    /// <param name="xml">Current settings as xml.</param>
    public void ExportMovie(ZenImage input, string xml)
    {
      // Unlike the OME-TIFF and single-file two-argument overloads, this one forwards to the
      // three-argument form. The effect is the same null prefix and null destination.
      this.ExportMovie(input, xml, null);
    }

    /// <summary>
    /// Executes movie export.
    /// </summary>
    /// <param name="input">Image to process</param>
    /// <param name="xml">Current settings as xml.</param>
    /// <param name="prefix">The override file name</param>
    public void ExportMovie(ZenImage input, string xml, string prefix)
    {
      if (input == null)
      {
        throw new ArgumentNullException("input");
      }

      // Passes null as the destination folder, matching the four-argument overload called with a
      // null folder.
      ZenProcessing.ProcessingCore.MovieExport(input.Core, xml, prefix, null);
    }

    /// <summary>
    /// Executes movie export.
    /// </summary>
    /// <param name="input">Image to process</param>
    /// <param name="xml">Current settings as xml.</param>
    /// <param name="prefix">The override file name</param>
    /// <param name="destinationFolder">The folder where the images will be saved.</param>    
    public void ExportMovie(ZenImage input, string xml, string prefix, string destinationFolder)
    {
      if (input == null)
      {
        throw new ArgumentNullException("input");
      }

      ZenProcessing.ProcessingCore.MovieExport(input.Core, xml, prefix, destinationFolder);
    }

    /// <summary>
    /// Get initialized settings of single file export.
    /// </summary>
    /// <returns>Settings of export</returns>
    public string InitializeSettingForExportSingleFile()
    {
      // Single-file settings take caller XML through FileExportSettings. Otherwise the steps match
      // the other two formats.
      SingleFileExport export = new SingleFileExport();
      ZenProcessing.ProcessingCore.InitializeWithLastParameters(export);
      return InitializeSetting(export, null);
    }

    /// <summary>
    /// Get initialized settings of single file export.
    /// </summary>
    /// <returns>Settings of export</returns>
    public string InitializeSettingForExportSingleFile(string xml)
    {
      SingleFileExport export = new SingleFileExport();
      ZenProcessing.ProcessingCore.InitializeWithLastParameters(export);
      if (!string.IsNullOrEmpty(xml))
      {
        export.FileExportSettings.LoadFromXml(XStorage.Parse(xml));
      }
      return InitializeSetting(export, null);
    }

    /// <summary>
    /// Get initialized settings of single file export.
    /// </summary>
    /// <param name="input">Image to process</param>
    /// <returns>Settings of export</returns>
    public string InitializeSettingForExportSingleFile(ZenImage input)
    {
      if (input == null)
      {
        throw new ArgumentNullException("input");
      }

      SingleFileExport export = new SingleFileExport();
      ZenProcessing.ProcessingCore.InitializeWithLastParameters(export);
      export.Input = input.Core;
      return InitializeSetting(export, input);
    }

    /// <summary>
    /// Get initialized settings of single file export.
    /// </summary>
    /// <param name="input">Image to process</param>
    /// <param name="xml">Current settings as xml.</param>
    /// <returns>Settings of export</returns>
    public string InitializeSettingForExportSingleFile(ZenImage input, string xml)
    {
      if (input == null)
      {
        throw new ArgumentNullException("input");
      }

      SingleFileExport export = new SingleFileExport();
      ZenProcessing.ProcessingCore.InitializeWithLastParameters(export);
      export.Input = input.Core; 
      if (!string.IsNullOrEmpty(xml))
      {
        export.FileExportSettings.LoadFromXml(XStorage.Parse(xml));
      }
      return InitializeSetting(export, input);
    }

    /// <summary>
    /// Executes single file export.
    /// </summary>
    /// <param name="input">Image to process</param>
    /// <param name="interactive">If <c>true</c>, the function will be exceuted in interactive mode.</param>
    public void ExportSingleFile(ZenImage input, bool interactive)
    {
      if (interactive)
      {
        // The dialog is shown with the image attached. A null return skips the export and raises
        // OperationCanceledException below.
        string settings = InitializeSettingForExportSingleFile(input);
        if (settings != null)
        {
          this.ExportSingleFile(input, settings);
          return;
        }
        else
        {
          throw new OperationCanceledException();
        }
      }

      // Reads the element named "SingleFileExport". Settings stored by InitializeSetting are found
      // only if the dialog function's key, with spaces removed, equals that name.
      this.ExportSingleFile(input, GetSetting("SingleFileExport"));
    }

    /// <summary>
    /// Executes single file export.
    /// </summary>
    /// <param name="input">Image to process</param>
    public void ExportSingleFile(ZenImage input)
    {
      this.ExportSingleFile(input, false);
    }

    /// <summary>
    /// Executes single file export.
    /// </summary>
    /// <param name="input">Image to process</param>
    /// <param name="xml">Current settings as xml.</param>
    public void ExportSingleFile(ZenImage input, string xml)
    {
      // Both the prefix and the destination folder are null, so the core uses the file name and
      // folder from the XML or its own choice.
      this.ExportSingleFile(input, xml, null, null);
    }

    /// <summary>
    /// Executes single file export.
    /// </summary>
    /// <param name="input">Image to process</param>
    /// <param name="xml">Current settings as xml.</param>
    /// <param name="prefix">The override file name</param>
    public void ExportSingleFile(ZenImage input, string xml, string prefix)
    {
      if (input == null)
      {
        throw new ArgumentNullException("input");
      }

      ZenProcessing.ProcessingCore.SingleFileExport(input.Core, xml, prefix, null);
    }

    /// <summary>
    /// Executes single file export.
    /// </summary>
    /// <param name="input">Image to process</param>
    /// <param name="xml">Current settings as xml.</param>
    /// <param name="prefix">The override file name</param>
    /// <param name="destinationFolder">The folder where the images will be saved.</param>    
    public void ExportSingleFile(ZenImage input, string xml, string prefix, string destinationFolder)
    {
      if (input == null)
      {
        throw new ArgumentNullException("input");
      }

      ZenProcessing.ProcessingCore.SingleFileExport(input.Core, xml, prefix, destinationFolder);
    }

    /// <summary>
    /// Shows the shared settings dialog for any processing function and returns the confirmed
    /// settings as XML. With an image it lays out three controls: a 2D view, a dimension control
    /// and a parameter panel; without one it shows only the parameter panel. It returns null when
    /// the dialog leaves the control list empty. Otherwise it returns the XML of the first control
    /// whose return value is a processing function, or an empty string when no control has one.
    /// </summary>
    private static string InitializeSetting(ImageProcessingFunction function, ZenImage input)
    {
      var parameter = new List<InteractiveScriptingControl>();

      if (input != null)
      {
        // A 2D view needs the image's document container. One is created and registered when the
        // image has none yet.
        var imageContainer = DocumentContainerArea.Instance.ContainerFromDocument(input.Core);
        if (imageContainer == null)
        {
          imageContainer = new DocumentContainer(input.Core);
          DocumentContainerArea.Instance.Add(imageContainer);
        }

        parameter.Add(new InteractiveScriptingControl("Input", InteractiveScriptingControl.ControlType.Image2dView, null, null, new object[] { input.Core, imageContainer }, "0", "1-3"));
        parameter.Add(new InteractiveScriptingControl(string.Empty, InteractiveScriptingControl.ControlType.Dimension, null, null, input.Core, "1", "2"));
        // The parameter panel receives the function object the caller prepared, including any
        // loaded or XML values.
        parameter.Add(new InteractiveScriptingControl(function.Key, InteractiveScriptingControl.ControlType.FunctionParameter, null, null, function, "0-1", "0"));
      }
      else
      {
        // Without an image, the control is built with the shorter constructor that takes no layout
        // strings.
        var isec = new InteractiveScriptingControl(function.Key, InteractiveScriptingControl.ControlType.FunctionParameter, null, null, function);
        parameter.Add(isec);       
      }

      var dictionary = new Dictionary<string, object>();
      // Window options travel in a string-keyed dictionary next to the control list, and the title
      // includes the function's key.
      dictionary.Add("Title", "Initalize Settings for " + function.Key);
      dictionary.Add("HasOkButton", true);
      dictionary.Add("HasCancelButton", true);

      // The control list and the options are packed into one request for the ShowWindow action,
      // addressed by the function's key.
      InteractiveScriptingRequest request = new InteractiveScriptingRequest(function.Key, "ShowWindow", new object[] { parameter, dictionary });

      // The code after this call reads the outcome only from the list passed in: its count and
      // each control's ReturnValue.
      InteractiveScriptingProvider.Instance.ProcessRequest(request);

      // An empty list is treated as cancellation. The caller's function is disposed and null is
      // returned, which the export methods and FuseSubset turn into OperationCanceledException.
      if (parameter.Count == 0)
      {
        function.Dispose();
        return null;
      }

      foreach (InteractiveScriptingControl isc in parameter)
      {
        // Only a return value that is a processing function counts. The view and dimension
        // controls, and any other value, are skipped.
        Zenlelio.Micro.Processing.ImageProcessingFunction function2 = isc.ReturnValue as Zenlelio.Micro.Processing.ImageProcessingFunction;
        if (function2 != null)
        {
          // The storage element name is the function key with all spaces removed; for example, a
          // key "Ab Cd" gives "AbCd". That is the name GetSetting must later be given.
          string name = function.Key.Replace(" ", string.Empty);
          XStorage xStorage = new XStorage(name);
          // The function taken from the control's ReturnValue is serialized, not the one passed
          // in. The two may be the same object or different ones.
          function2.SaveToXml(xStorage);
          IXStorage parameters = ZenProcessing.ProcessingCore.Parameters;
          // When the core has no parameter store, the XML is still returned, but nothing is kept
          // for later GetSetting calls.
          if (parameters != null)
          {
            // Any existing element of the same name is removed before adding. The store therefore
            // keeps one entry per function name, and GetSetting sees the newest.
            if (parameters.HasElement(name))
            {
              parameters.RemoveElement(name);
            }
            parameters.AddElement(xStorage);
          }
          // The returned function is disposed once serialized, so only its XML leaves this method.
          function2.Dispose();
          return xStorage.Xml;
        }
      }
      // This is reached when controls remain but none returned a processing function. An empty
      // string, unlike null, is not treated as cancellation, so export callers go on and export
      // with empty settings.
      return string.Empty;
    }

    /// <summary>
    /// Gets effective setting as XML
    /// </summary>
    static string GetSetting(string functionName)
    {
      // Reads the element named exactly functionName from the shared store and returns its XML. A
      // missing store or element gives an empty string, never null.
      IXStorage parameters = ZenProcessing.ProcessingCore.Parameters;

      string result = string.Empty;

      if (parameters != null && parameters.HasElement(functionName))
      {
        result = parameters.GetElement(functionName).Xml;
      }

      return result;
    }
  }
}
