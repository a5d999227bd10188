/*
 * Runs an image-processing function on the region of interest of a 2D view and shows the result in
 * that view as a preview brush. Create builds the wrapped function with automatic outputs, lets a
 * preview provider found through an attribute on the function type substitute a reduced-scale
 * variant, and wraps the result in a Preview. On starting, the region is handed to the function
 * and the view is flagged as busy. On completion, a display setting is derived that carries the
 * input image's contrast over to the output, the output region is rendered to a bitmap, and the
 * view is updated through the application dispatcher. The cancellation token is checked at each
 * stage, including inside the dispatcher callbacks, so a preview that is cancelled after starting
 * does not overwrite the view.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Zenlelio.Micro.Diagnostics;
using CyriTix;
using CyriTix.View;
using CyriTix.ViewModels;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing.Reflection;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.ViewModels
{
  internal sealed class Preview : GeneralizedFunction
  {
    private static readonly ILog2 logger = Log4NetWrapper.GetLogger(typeof (Preview));
    /// <summary>
    /// Single-entry cache shared by all previews. The whole tuple is replaced at once, so the type
    /// and provider always match, and a null provider is cached too, so a type with no provider is
    /// not looked up again until another type is requested.
    /// </summary>
    [CanBeNull] private static Tuple<Type, IPreviewProvider> lastProvider;

    /// <summary>
    /// The clone made in Create; it is cloned again before each use, so the function and the
    /// completion handler never share one instance.
    /// </summary>
    private readonly SubsetBounds roiBounds;
    private readonly Image2dViewModel image2dView;
    private readonly bool haveLiveImage;
    private readonly CancellationToken token;

    private Preview(GeneralizedFunction generalizedFunction, SubsetBounds roiBounds, Image2dViewModel image2dView, bool haveLiveImage, CancellationToken token)
      : base(generalizedFunction)
    {
      this.roiBounds = roiBounds;
      this.image2dView = image2dView;
      this.haveLiveImage = haveLiveImage;
      this.token = token;
    }

    /// <summary>
    /// Dirty handling is switched off and the busy flag is left false when a live image is present.
    /// The view flag is set through the dispatcher and rechecks the token there.
    /// </summary>
    protected override void OnStarting()
    {
      logger.DebugFormat("{0} starting...", this);

      var func = CoreFunction;
      var imageProcessingFunction = func as ImageProcessingFunction;

      if(!token.IsCancellationRequested && imageProcessingFunction != null)
      {
        imageProcessingFunction.RoiBounds = roiBounds.Clone();
        imageProcessingFunction.UseDirtyHandling = !haveLiveImage;
      }

      if(!token.IsCancellationRequested)
      {
        System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(SetImage2dViewIsPreviewRunning));
      }
    }

    private void SetImage2dViewIsPreviewRunning()
    {
      if(!token.IsCancellationRequested)
      {
        image2dView.IsPreviewRunning = !haveLiveImage;
      }
    }

    /// <summary>
    /// The finally block always clears IsPreviewRunning and calls the base handler, whether the
    /// function failed, was cancelled, or the preview rendering threw. The first output-image and
    /// input-image property values are used, and only when they are ImageDocuments.
    /// </summary>
    protected override void OnWrappedFunctionCompleted(FunctionCompletedEventArgs e)
    {
      try
      {
        logger.DebugFormat("{0} completed. Cancelled = (Function {1}, Token {3}), Error = {2}", this, e.Cancelled, e.Error, token.IsCancellationRequested);

        if(e.Error == null && !token.IsCancellationRequested)
        {
          DisplaySetting previewImageDisplaySetting = null;
          var params1 = FunctionProperties;
          var sourceImage = params1.Where(FunctionPropertyExtensions.IsOutputImage).Select(p => p.Value).FirstOrDefault() as ImageDocument;
          var inputImage = params1.Where(FunctionPropertyExtensions.IsInputImage).Select(p => p.Value).FirstOrDefault() as ImageDocument;
          var roi = roiBounds.Clone();

          if(inputImage != null && sourceImage != null)
          {
            // Each start index is clamped to the output's last plane, so a ROI at Z 5 on an output
            // with SizeZ 1 starts at Z 0. When there is no input image the ROI stays unclamped and
            // the display setting stays null.
            roi.StartC = Math.Min(roi.StartC, sourceImage.Bounds.SizeC - 1);
            roi.StartT = Math.Min(roi.StartT, sourceImage.Bounds.SizeT - 1);
            roi.StartZ = Math.Min(roi.StartZ, sourceImage.Bounds.SizeZ - 1);
            var roiClipped = roi.Clone();
            var previewResult = sourceImage.CreateAccessor(roiClipped);
            previewImageDisplaySetting = ConstructDisplaySetting(inputImage.Metadata.DisplaySetting,
              sourceImage.Metadata.DisplaySetting, previewResult, token);
          }

          // Called even when there is no output image; UpdateImage2dView then returns without
          // doing anything.
          UpdateImage2dView(sourceImage, roi, previewImageDisplaySetting);
        }
      }
      finally
      {
        System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => image2dView.IsPreviewRunning = false));
        base.OnWrappedFunctionCompleted(e);
      }
    }

    /// <summary>
    /// The bitmap is built on the calling thread at scale 1.0; only the brush assignment is posted
    /// to the dispatcher.
    /// </summary>
    private void UpdateImage2dView(IImage result, SubsetBounds roiBoundsClipped, DisplaySetting displaySetting)
    {
      if(result != null && image2dView != null)
      {
        if(token.IsCancellationRequested)
          return;

        ImageAccessor previewResult = result.CreateAccessor(roiBoundsClipped);
        BitmapSource resultBitmap = previewResult.GetBitmapSource(null, displaySetting, 1.0);

        System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => UpdateImage2dViewCore(resultBitmap)));
      }
    }

    private void UpdateImage2dViewCore(ImageSource resultBitmap)
    {
      if(token.IsCancellationRequested)
        return;

      logger.DebugFormat("{0}: Updating preview in {1}.", this, image2dView);

      var imageBrush = new ImageBrush(resultBitmap) { Stretch = Stretch.UniformToFill };
      image2dView.PreviewBrush = imageBrush;
      image2dView.SetModified();
    }

    /// <summary>
    /// Clones the output's setting and, for each channel, turns off automatic application and
    /// attaches the preview accessor, then copies settings from the input channel with the same Id.
    /// Channels with no match keep their output values, and once the token is cancelled TakeWhile
    /// stops the loop, leaving the remaining channels untouched.
    /// </summary>
    private static DisplaySetting ConstructDisplaySetting(DisplaySetting inputSetting, DisplaySetting outputSetting,
      ImageAccessor histogramImageAccessor,
      CancellationToken token)
    {
      DisplaySetting result = outputSetting.Clone();

      foreach(ChannelSetting channel in result.Channels.TakeWhile(channel => !token.IsCancellationRequested))
      {
        channel.IsAutoApplyEnabled = false;
        channel.SetCurrentImageAccessor(histogramImageAccessor);

        ChannelSetting inputChannel =
          inputSetting.Channels.FirstOrDefault(c => c.Id == channel.Id);

        if(inputChannel != null)
        {
          CopyRelativeHighAndLow(inputChannel, channel);
          channel.IsSplineMode = inputChannel.IsSplineMode;
          var splinePoints = inputChannel.SplinePoints;

          // The points are cloned and frozen rather than shared with the input channel's setting.
          if(channel.IsSplineMode && splinePoints != null)
          {
            splinePoints = splinePoints.Clone();
            splinePoints.Freeze();
            channel.SplinePoints = splinePoints;
          }

          channel.Gamma = inputChannel.Gamma;
          channel.Color = inputChannel.Color;
          channel.ColorMode = inputChannel.ColorMode;
          channel.IlluminationType = inputChannel.IlluminationType;
          channel.IsSelected = inputChannel.IsSelected;
          channel.PaletteName = inputChannel.PaletteName;
          channel.Weight = inputChannel.Weight;
        }
      }

      return result;
    }

    /// <summary>
    /// Maps low and high as fractions of the input's non-empty histogram range onto the output's
    /// range. With input range 0 to 1000 and low 100, high 600, the fractions are 0.1 and 0.6; with
    /// output range 200 to 400, that gives low 220 and high 320. Float outputs widen the component
    /// range to hold the new values. Integer outputs clamp the values into it, and if clamping
    /// inverts them both settle on a bound: low 300 and high 400 against 0 to 255 become 255 and
    /// 255.
    /// </summary>
    private static void CopyRelativeHighAndLow(ChannelSetting inputChannel, ChannelSetting outputChannel)
    {
      var inputHistogram = inputChannel.FullRangeHistogram;
      var inputMinComponentValue = inputHistogram.MinComponentValueWithNonZeroFrequency;
      var inputMaxComponentValue = inputHistogram.MaxComponentValueWithNonZeroFrequency;
      var inputDelta = (double) inputMaxComponentValue - inputMinComponentValue;

      var outputHistogram = outputChannel.FullRangeHistogram;
      var outputMinComponentValue = outputHistogram.MinComponentValueWithNonZeroFrequency;
      var outputMaxComponentValue = outputHistogram.MaxComponentValueWithNonZeroFrequency;
      var outputDelta = (double) outputMaxComponentValue - outputMinComponentValue;

      //floats have delta smaller than 1 and avoid division by zero error
      if(inputDelta > 0 && outputDelta > 0)
      {
        var lowRelative = (inputChannel.LowValue - inputMinComponentValue)/inputDelta;
        var highRelative = (inputChannel.HighValue - inputMinComponentValue)/inputDelta;

        var newHigh = ((outputDelta*highRelative) + outputMinComponentValue);
        var newLow = ((outputDelta*lowRelative) + outputMinComponentValue);

        if(outputHistogram.IsFloat)
        {
          outputChannel.ComponentHighValue = Math.Max(newHigh, outputChannel.ComponentHighValue);
          outputChannel.ComponentLowValue = Math.Min(newLow, outputChannel.ComponentLowValue);
        }
        else
        {
          newHigh = Math.Min(newHigh, outputChannel.ComponentHighValue);
          newLow = Math.Max(newLow, outputChannel.ComponentLowValue);

          if(newHigh < newLow)
          {
            newLow = Math.Min(newLow, outputChannel.ComponentHighValue);
            newHigh = Math.Max(newHigh, outputChannel.ComponentLowValue);
          }
        }

        outputChannel.HighValue = newHigh;
        outputChannel.LowValue = newLow;
      }
    }

    /// <summary>
    /// The ROI is cloned once here and that clone is shared by the provider and the Preview. The
    /// scale is the view zoom capped at 1, so a zoom of 0.25 computes at 0.25 and a zoom of 4 at
    /// full resolution.
    /// </summary>
    public static GeneralizedFunction Create(FunctionBase imageProcessingFunction, SubsetBounds roiBounds,
      bool haveLiveImage, Image2dViewModel image2dView, CancellationToken token)
    {
      var roiBoundsClipped = roiBounds.Clone();

      var function = new GeneralizedFunctionBuilder(imageProcessingFunction)
        .WithAutoOutputs()
        .WithShowInJobManager()
        .GetFunction();

      if (logger.IsDebugEnabled)
      {
        foreach (var param in function.FunctionProperties.Where(p => p.IsOutputImage() && p.Value != null))
        {
          logger.DebugFormat("Recycling preview image {0}:{1} for function {2}",
            param.Name, param.Value, function.CoreFunction);
        }
      }

      double previewScale = Math.Min(image2dView.Zoom, 1.0);
      function = GetPreviewFunction(function, previewScale, roiBoundsClipped, token);
      return new Preview(function, roiBoundsClipped, image2dView, haveLiveImage, token);
    }

    [NotNull]
    private static GeneralizedFunction GetPreviewFunction([NotNull] GeneralizedFunction func, double scale,
      [NotNull] SubsetBounds roi, CancellationToken token)
    {
      // With no provider, the function is returned unchanged and the scale is ignored.
      var provider = GetPreviewProvider(func.CoreFunction.GetType());

      if(provider != null)
        return provider.GetPreviewFunction(func, scale, roi, token);

      return func;
    }

    [CanBeNull]
    private static IPreviewProvider GetPreviewProvider([NotNull] Type functionType)
    {
      // Read into a local once, so a concurrent replacement cannot split the type from its
      // provider.
      var tmp = lastProvider;

      if(tmp != null && tmp.Item1 == functionType)
      {
        return tmp.Item2;
      }

      var attr = PreviewProviderAttribute.Get(functionType);
      IPreviewProvider provider;

      try
      {
        // Creation needs a public parameterless constructor; any failure is logged and cached as a
        // null provider.
        provider = (attr != null)
          ? (IPreviewProvider) Activator.CreateInstance(attr.PreviewProviderType)
          : null;
      }
      catch(Exception ex)
      {
        logger.Error(ex);
        provider = null;
      }

      lastProvider = Tuple.Create(functionType, provider);
      return provider;
    }
  }
}
