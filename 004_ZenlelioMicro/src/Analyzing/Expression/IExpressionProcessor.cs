using CyriTix.Primitives;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Analyzing.Measurement;
using System.Windows;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Analyzing.Expression
{
  /// <summary>
  /// The Expression processor Interface.
  /// </summary>
  public interface IExpressionProcessor
  {
    #region Properties
    /// <summary>
    /// Gets the values.
    /// </summary>
    /// 
    /// <value>
    /// The values.
    /// </value>
    double[] Values { get; }

    /// <summary>
    /// Gets or sets the key.
    /// </summary>
    /// 
    /// <value>
    /// The key.
    /// </value>
    string Key { get; set; }
    #endregion

    #region Methodes
    /// <summary>
    /// Initializes the given meas.
    /// </summary>
    /// 
    /// <param name="meas"> The meas. </param>
    /// 
    /// <returns>
    /// true if it succeeds, false if it fails.
    /// </returns>
    bool Initialize(Measure2d meas);

    /// <summary>
    /// Calculates the given region.
    /// </summary>
    /// 
    /// <param name="region"> The region. </param>
    /// 
    /// <returns>
    /// A double.
    /// </returns>
    double Calculate(Region2d region);

    /// <summary>
    /// Calculates.
    /// </summary>
    /// 
    /// <param name="id">     The identifier. </param>
    /// <param name="region"> The region. </param>
    /// 
    /// <returns>
    /// A double[].
    /// </returns>
    double[] Calculate(int id, Region2d region);

		/// <summary>
		/// Calculates.
		/// </summary>
		/// 
    /// <param name="id">       The identifier. </param>
    /// <param name="ri">       The ri. </param>
		/// <param name="riParent"> The ri parent. </param>
		/// 
		/// <returns>
		/// A double[].
		/// </returns>
		double[] Calculate(int id, Region2dInstance ri, Region2dInstance riParent);
    #endregion
  }

  /// <summary>
  /// The expression processor image processing interface.
  /// </summary>
  public interface IExpressionProcessorIp
  {
    /// <summary>
    /// Gets or sets the variable long 1.
    /// </summary>
    /// 
    /// <value>
    /// The variable long 1.
    /// </value>
    long VariableLong1 { get; set; }

    /// <summary>
    /// Gets or sets the variable long 2.
    /// </summary>
    /// 
    /// <value>
    /// The variable long 2.
    /// </value>
    long VariableLong2 { get; set; }

    /// <summary>
    /// Gets or sets the variable long 3.
    /// </summary>
    /// 
    /// <value>
    /// The variable long 3.
    /// </value>
    long VariableLong3 { get; set; }

    /// <summary>
    /// Gets or sets the variable double 1.
    /// </summary>
    /// 
    /// <value>
    /// The variable double 1.
    /// </value>
    double VariableDouble1 { get; set; }

    /// <summary>
    /// Gets or sets the variable double 2.
    /// </summary>
    /// 
    /// <value>
    /// The variable double 2.
    /// </value>
    double VariableDouble2 { get; set; }

    /// <summary>
    /// Gets or sets the variable double 3.
    /// </summary>
    /// 
    /// <value>
    /// The variable double 3.
    /// </value>
    double VariableDouble3 { get; set; }

    /// <summary>
    /// Gets the histogram long 1.
    /// </summary>
    /// 
    /// <value>
    /// The histogram long 1.
    /// </value>
    long[] HistogramLong1 { get; }

    /// <summary>
    /// Gets the histogram long 2.
    /// </summary>
    /// 
    /// <value>
    /// The histogram long 2.
    /// </value>
    long[] HistogramLong2 { get; }

    /// <summary>
    /// Gets the histogram long 3.
    /// </summary>
    /// 
    /// <value>
    /// The histogram long 3.
    /// </value>
    long[] HistogramLong3 { get; }

    /// <summary>
    /// Gets or sets the variables flags.
    /// </summary>
    /// 
    /// <value>
    /// The variables flags.
    /// </value>
    ProcessorIpVariableFlags VariableFlags { get; set; }

    /// <summary>
    /// Initializes this analyzer.
    /// </summary>
    /// 
    /// <param name="imagesInp">  The images input. </param>
    /// <param name="imagesOut">  The images output. </param>
    /// <param name="imageWidth"> Width of the image. </param>
    /// <param name="imageHeight">Height of the image. </param>
    /// 
    /// <returns>
    /// true if it succeeds, false if it fails.
    /// </returns>
    bool Initialize(Image2d[] imagesInp, Image2d[] imagesOut, int imageWidth, int imageHeight);

    /// <summary>
    /// Calculates.
    /// </summary>
    /// 
    /// <param name="tileRect"> The tile rectangle. </param>
    /// <param name="ofsx">     The ofsx. </param>
    /// <param name="ofsy">     The ofsy. </param>
    /// 
    /// <returns>
    /// A double.
    /// </returns>
    double Calculate(Int32Rect tileRect, int ofsx, int ofsy);
  }

  /// <summary>
  /// The expression processor ip reg.
  /// </summary>
  public interface IExpressionProcessorIpReg
  {
    /// <summary>
    /// Gets or sets the variable long 1.
    /// </summary>
    /// 
    /// <value>
    /// The variable long 1.
    /// </value>
    long VariableLong1 { get; set; }
    
    /// <summary>
    /// Gets or sets the variable long 2.
    /// </summary>
    /// 
    /// <value>
    /// The variable long 2.
    /// </value>
    long VariableLong2 { get; set; }
    
    /// <summary>
    /// Gets or sets the variable long 3.
    /// </summary>
    /// 
    /// <value>
    /// The variable long 3.
    /// </value>
    long VariableLong3 { get; set; }
    
    /// <summary>
    /// Gets or sets the variable double 1.
    /// </summary>
    /// 
    /// <value>
    /// The variable double 1.
    /// </value>
    double VariableDouble1 { get; set; }

    /// <summary>
    /// Gets or sets the variable double 2.
    /// </summary>
    /// 
    /// <value>
    /// The variable double 2.
    /// </value>
    double VariableDouble2 { get; set; }

    /// <summary>
    /// Gets or sets the variable double 3.
    /// </summary>
    /// 
    /// <value>
    /// The variable double 3.
    /// </value>
    double VariableDouble3 { get; set; }

    /// <summary>
    /// Gets the histogram long 1.
    /// </summary>
    /// 
    /// <value>
    /// The histogram long 1.
    /// </value>
    long[] HistogramLong1 { get; }
    
    /// <summary>
    /// Gets the histogram long 2.
    /// </summary>
    /// 
    /// <value>
    /// The histogram long 2.
    /// </value>
    long[] HistogramLong2 { get; }
    
    /// <summary>
    /// Gets the histogram long 3.
    /// </summary>
    /// 
    /// <value>
    /// The histogram long 3.
    /// </value>
    long[] HistogramLong3 { get; }
    
    /// <summary>
    /// Gets or sets the variables flags.
    /// </summary>
    /// 
    /// <value>
    /// The variables flags.
    /// </value>
    ProcessorIpVariableFlags VariableFlags { get; set; }

    /// <summary>
    /// Initializes the given regions.
    /// </summary>
    /// 
    /// <param name="regs">       The regs. </param>
    /// <param name="imagesInp">  The images input. </param>
    /// <param name="imagesOut">  The images output. </param>
    /// <param name="imageWidth"> Width of the image. </param>
    /// <param name="imageHeight">Height of the image. </param>
    /// 
    /// <returns>
    /// true if it succeeds, false if it fails.
    /// </returns>
    bool Initialize(Regions2d regs, Image2d[] imagesInp, Image2d[] imagesOut, int imageWidth, int imageHeight);
    
    /// <summary>
    /// Calculates the given tile rectangle.
    /// </summary>
    /// 
    /// <param name="tileRect"> The tile rectangle. </param>
    /// <param name="ofsx">     The ofsx. </param>
    /// <param name="ofsy">     The ofsy. </param>
    /// 
    /// <returns>
    /// A double.
    /// </returns>
    double Calculate(Int32Rect tileRect, int ofsx, int ofsy);
  }
}
