/*
 * Adds Gaussian or Poisson noise whose strength follows a requested signal-to-noise ratio, and
 * reports the ratio achieved. For each accessor array, it measures statistics of the first input
 * and derives sigma from them. The base class then runs Execute2d per stripe tile, or per Z slice
 * through Threader for z-stacks. Each Execute2d adds the primitive's Epsilon to a shared sum and
 * counts the tile under a lock. The per-call average feeds the logged text, and
 * PostExecuteOverride turns the whole sum into the mean Epsilon, so PreExecuteOverride must reset
 * the totals before each run.
 */
using System;
using System.Collections.Generic;
using Zenlelio.Micro.Diagnostics;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Processing.Reflection;
using Zenlelio.Micro.Reflection;
using Threader = Zenlelio.Micro.Processing.Threader;

namespace Zenlelio.Micro.Processing
{
  [ImageProcessing(CanProcessOxyz = true)]
  [Function("NoiseVariate", "Imposes noise of a specified distribution onto an image")]
  public class NoiseVariate : ImageProcessingFunction1In1Out
  {
    #region Fields

    /// <summary>
    /// tileCount and epsilon are running totals across all tiles of one execution. sigma is set per
    /// accessor array before its tiles run.
    /// </summary>
    private Int32 tileCount;
    private Double sigma;
    private Double epsilon;
    private List<String> information;
    private Object lockObj;

    #endregion

    #region Constructor

    public NoiseVariate()
    {
      TileMode = Image2dTileMode.Stripes;
      BlockMode = Image3dTileMode.Slices;
      // Add properties to metadata
      Metadata.Add(new ImageProcessingFunctionPropertyMetadata("SignalToNoiseRatio", new RangeMetadata(0.1, 100, 0.01), 4.0, ShowAllMode.ShowNever));
      Metadata.Add(new ImageProcessingFunctionPropertyMetadata("Distribution", MetadataListItemCollection.ForEnum(typeof(DistributionType), "Distribution"), DistributionType.Poisson, ShowAllMode.ShowNever));

      // Copies the metadata defaults into the per-channel parameter store so the getters have
      // values to cast.
      this.SignalToNoiseRatio = Metadata["SignalToNoiseRatio"].GetDefaultValue<Double>();
      this.Distribution = Metadata["Distribution"].GetDefaultValue<DistributionType>();

      information = new List<String>();
      CreateInfo = true;

      lockObj = new object();
    }

    #endregion

    #region Properties

    [FunctionProperty(FunctionPropertyCategories.AffectChannel)]
    public Double SignalToNoiseRatio
    {
      get { return (Double)GetCurrentChannelParameterValue("SignalToNoiseRatio"); }
      set { SetCurrentChannelParameterValue("SignalToNoiseRatio", value); }
    }

    [FunctionProperty(FunctionPropertyCategories.AffectChannel)]
    public DistributionType Distribution
    {
      get { return (DistributionType)GetCurrentChannelParameterValue("Distribution"); }
      set { SetCurrentChannelParameterValue("Distribution", value); }
    }

    public Double Epsilon
    {
      get { return this.epsilon; }
    }

    public String[] Information
    {
      get { return this.information.ToArray(); }
    }

    public Boolean CreateInfo { get; set; }

    #endregion

    #region Methods

    public override Boolean HasMultiChannelPropertiesOverride()
    {
      return true;
    }

    public override Boolean SupportsInputPixelType(PixelType pixelType)
    {
      return new NoiseVariate2d().SupportsInputPixelType(pixelType);
    }

    protected override void PreExecuteOverride()
    {
      // Resets the totals so values from an earlier run do not leak into Epsilon and Information.
      epsilon = tileCount = 0;
      information.Clear();

      ProcessingDimension = ImageDimension.None;
      UseTiling = true;
      // Z-stacks are processed as whole volumes without tiling, which routes work through
      // Execute3d. Everything else is tiled 2D.
      if (this.Input is ImageDocument && (this.Input as ImageDocument).Bounds.IsZStack)
      {
        ProcessingDimension = ImageDimension.Z | ImageDimension.Zfull;
        UseTiling = false;
      }
      base.PreExecuteOverride();
    }

    protected override void PostExecuteOverride()
    {
      base.PostExecuteOverride();
      // Turns the summed per-tile values into their mean.
      epsilon /= tileCount;
    }

    protected override void ExecuteImageAccessorArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
    {
      inputImageAccessorArray.CorrectBounds(true, true);
      outputImageAccessorArray.CorrectBounds(true, true);

      Statistics statistics = inputImageAccessorArray[0].Statistics();
      // A ratio of zero would divide by zero, so it is replaced by a very large scale.
      Double scale = (this.SignalToNoiseRatio != 0) ? 1.0 / this.SignalToNoiseRatio : 1e30;

      switch (this.Distribution)
      {
        case DistributionType.Gauss:
          // Example: a standard deviation of 20 and a ratio of 4 give sigma 5.
          this.sigma = statistics.StandardDeviation * scale;
          break;
        case DistributionType.Poisson:
          // Guards the division below: zero variance or a negligible scale would make sigma
          // unbounded.
          if (scale * scale * statistics.Variance < 1e-30)
          {
            throw new ImageProcessingException("Noise level parameter and image variance must be greater than zero");
          }
          // This equals mean × ratio² / variance. Example: mean 100, variance 400 and ratio 4 give
          // scale² 0.0625, a divisor of 25 and sigma 4.
          this.sigma = statistics.Mean / (scale * scale * statistics.Variance);
          break;
      }

      // Snapshots the totals so the values added by this call's tiles can be isolated afterwards.
      var oldEpsilon = this.epsilon;
      var oldTile = this.tileCount;
      base.ExecuteImageAccessorArray(inputImageAccessorArray, outputImageAccessorArray);

      if (inputImageAccessorArray[0].PixelType.GetIsColor())
      {
        // Color Epsilon = ((r+g+b)/3)
        this.epsilon = oldEpsilon + (this.epsilon - oldEpsilon) / 3.0;
      }

      if (this.CreateInfo)
      {
        // Mean Epsilon of the tiles run during this call only.
        var epDelta = (epsilon - oldEpsilon) / (tileCount - oldTile);
        var text = GetInformation(inputImageAccessorArray[0].Bounds, statistics, epDelta);
        LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Function, text));
        this.information.Add(text);
      }
    }

    #endregion

    #region Execute

    protected override void Execute2d(Image2d input2d, Image2d output2d, TileContext tileContext)
    {
      output2d.InitializeFrom(input2d);

      Zenlelio.Micro.Processing.Primitives.NoiseVariate2d primitive = new Zenlelio.Micro.Processing.Primitives.NoiseVariate2d();
      primitive.Distribution = this.Distribution;
      primitive.Sigma = this.sigma;
      primitive.ExecuteSite = this.ExecuteSite;
      primitive.Execute(input2d, output2d);
      primitive.ExecuteSite = null;

      // The lock keeps the shared sum and count consistent when several tiles or slices reach this
      // point at once.
      lock (lockObj)
      {
        epsilon += primitive.Epsilon;
        tileCount++;
      }
    }

    protected override void Execute3d(Image3d input3d, Image3d output3d, BlockContext blockContext)
    {
      output3d.InitializeFrom(input3d);
      // Threader calls ExecuteWorker once per slice index from 0 to Depth − 1.
      new Threader(input3d.Depth, ExecuteWorker, input3d, output3d, blockContext).Run();
    }

    private void ExecuteWorker(Int32 id, params Object[] list)
    {
      Image2d input = ((Image3d)list[0])[id];
      Image2d output = ((Image3d)list[1])[id];
      TileContext tileContext = ((BlockContext)list[2]).GetTileContext();
      // A pending cancellation skips the remaining slices without writing their output.
      if (ExecuteSite.CancellationPending) return;

      Execute2d(input, output, tileContext);
    }

    #endregion

    #region Information

    private String GetInformation(SubsetBounds bounds, Statistics statistics, Double epsilon)
    {
      String text;
      text = "Subset: " + bounds + "\n";
      switch (this.Distribution)
      {
        case DistributionType.Gauss:
          text += "Gaussian distribution:";
          break;
        case DistributionType.Poisson:
          var unitP = "Photons/pixel";
          text += String.Format("Poisson distribution:\nPhoton conversion factor: {0:g4}\nPhoton mean density: {1:g4} [{2}]\nPhoton peak density: {3:g4}/{4:g4} [{5}]\n",
            this.sigma, this.sigma * statistics.Mean, unitP, this.sigma * statistics.Maximum, this.sigma * statistics.Minimum, unitP);
          break;
      }

      var scale = (this.SignalToNoiseRatio != 0) ? 1.0 / this.SignalToNoiseRatio : 1e30;
      // The ratio lines appear only when the given epsilon is positive.
      if (epsilon > 0 && scale != 0)
      {
        // Example: a set ratio of 4 is printed as 4 (6 dB), since 10 × log10(4) ≈ 6.02.
        text += String.Format("SNR set via Parameter: {0:g4} ({1:g2} dB)\nSNR achieved on this image: {2:g4} ({3:g2} dB)\nEpsilon = {4:g4}\n",
          1.0 / scale, 10.0 * Math.Log10(1.0 / scale),
          statistics.StandardDeviation / epsilon, 10 * Math.Log10(statistics.StandardDeviation / epsilon),
          epsilon);
      }

      text += "\n\n\n";
      return text;
    }

    #endregion
  }
}
