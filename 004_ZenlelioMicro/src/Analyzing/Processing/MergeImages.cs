/*
 * Merges a region mask into a 2D output plane. Execute wraps the input and output accessors in
 * Image2dAccessor objects and copies its display modes, regions, gray values, class map,
 * expression and measure onto a MergeImages2d. It then runs that merge and finishes the output
 * wrapper. All properties must be set before Execute, because they are copied only at that point.
 */
using System.Windows.Media;

using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Analyzing;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Analyzing.Processing.Primitives;
using Zenlelio.Micro.Analyzing.Processing;

namespace Zenlelio.Micro.Analyzing.Processing
{
  public class MergeImages
  {
    private Zenlelio.Micro.Analyzing.Regions.Regions2d regions;
    private Color color;

    public MergeImages()
    {}

    /// <summary>
    /// Options about displaying
    /// </summary>
    public Zenlelio.Micro.Analyzing.Regions.DisplayRegionsModes DisplayRegionsMode
    { get; set; }

    /// <summary>
    /// Options about displaying
    /// </summary>
    public Zenlelio.Micro.Analyzing.Regions.DisplayContoursMode DisplayContoursMode
    { get; set; }
    /// <summary>
    /// The <see cref="Regions2d"/> container
    /// containing all regions in the specified 
    /// plane indices of the region image.
    /// </summary>
    public Zenlelio.Micro.Analyzing.Regions.Regions2d Regions
    {
      get { return this.regions; }
      set { regions = value; }
    }


    /// <summary>
    /// Input as 2d image accessor which is splitted from the original
    /// input
    /// </summary>
    public ImageAccessor Input
    { get; set; }

    /// <summary>
    /// Output as 2d image accessor which is splitted from the original
    /// output
    /// </summary>
    public ImageAccessor Output
    { get; set; }

    /// <summary>
    /// Options about displaying
    /// </summary>
    public System.Windows.Media.Color[] ClassMap
    { get; set; }

    /// <summary>
    /// Channel/gray value to write the mask
    /// Unused for RGB
    /// </summary>
    public Color Color
    {
      get { return color; }
      set 
      { 
        this.color = value;
        // Setting Color overwrites ValueR, ValueG and ValueB with its components, so red 255,
        // green 0, blue 0 gives ValueR 255; setting a value afterwards changes it without changing
        // Color.
        ValueR = value.R;
        ValueG = value.G;
        ValueB = value.B;
      }
    }

    /// <summary>
    /// Gray value If RBG not used
    /// </summary>
    public int ValueR
    { get; set; }

    /// <summary>
    /// Gray value If RBG not used
    /// </summary>
    public int ValueG
    { get; set; }

    /// <summary>
    /// Gray value If RBG not used
    /// </summary>
    public int ValueB
    { get; set; }

    public string Expression
    {get;set;}

    /// <summary>
    /// Size of the measured region values (the operands) must have components
    /// This component are used to construct arrays
    /// </summary>
    public Zenlelio.Micro.Analyzing.Measurement.Measure2d Measure
    { get; set; }

    public void Execute()
    {
      // Nothing is written unless both accessors are set; the other settings are passed on as they
      // are, including null.
      if (Input == null || Output == null)
        return;

      var inputImage = new Image2dAccessor(Input);
      var outputImage = new Image2dAccessor(Output);

      MergeImages2d processor = new MergeImages2d(inputImage.Image2d, outputImage.Image2d);
      processor.Regions = this.Regions;
      processor.DisplayRegionsMode = DisplayRegionsMode;
      processor.DisplayContoursMode = DisplayContoursMode;
      processor.ValueR = ValueR;
      processor.ValueG = ValueG;
      processor.ValueB = ValueB;
      processor.ClassMap = ClassMap;
      processor.Expression = Expression;
      processor.Measure = Measure;

      processor.Execute();
      // The output wrapper is finished only after the merge returns normally.
      outputImage.Finish(true);
    }
  }
}
