/*
 * Data term of an iterative deconvolution: it evaluates a Poisson or Gaussian likelihood between
 * an image g and a blurred estimate. It caches kssImage (s times s convolved with the PSF) and
 * lazily sized gradient buffers. All convolutions go through the shared Convolution object, with
 * images wrapped in documents under ContainerDocument. Gradient writes the per-pixel likelihood
 * gradient into the cached buffer and convolves it in place with the adjoint PSF, so the caller
 * receives that buffer itself. ClearCache drops these caches, and Convolve2 runs two convolutions
 * in parallel on cloned Convolution objects.
 */
using System;

using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Primitives;

namespace Zenlelio.Micro.Processing
{
  public partial class LikelihoodTerm : IDisposable
  {
    #region Fields
    #endregion Fields

    #region Properties
    public Likelihood Likelihood
    { get; set; }

    public Convolution ConvolutionObject
    { get; set; }

    public ImageDocument ContainerDocument
    { get; set; }

    public ImageAccessor KssImage
    {
      get { return kssImage; }
      set { kssImage = value; }
    }

    protected ImageAccessor GradientImage
    {
      get
      {
        // The buffer is created on first use from kssImage's layout. If its bounds stop matching
        // kssImage, the old buffer is disposed and a new one is created, so kssImage has to be set
        // before this is read.
        if (gradient == null && kssImage != null || !gradient.Bounds.Matches(kssImage.Bounds, SubsetComparisonMode.IgnoreBounds))
        {
          if (gradient != null)
          {
            gradient.Dispose();
          }
          gradient = ImageAccessor.CreateStandaloneInstance(kssImage); 
        }

        return gradient;
      }
    }

    protected ImageAccessor ConjugateGradientImage
    {
      get
      {
        // Sized and replaced by the same rule as GradientImage, tracking kssImage's bounds.
        if (conjGradient == null && kssImage != null || !conjGradient.Bounds.Matches(kssImage.Bounds, SubsetComparisonMode.IgnoreBounds))
        {
          if (conjGradient != null)
          {
            conjGradient.Dispose();
          }
          conjGradient = ImageAccessor.CreateStandaloneInstance(kssImage);
        }

        return conjGradient;
      }
    } 
    #endregion Properties

    #region Methods
    /// <summary>
    /// The fields are set to null after disposal, so the lazy properties build fresh buffers on
    /// their next access.
    /// </summary>
    public virtual void Dispose()
    {
      if (gradient != null)
      {
        gradient.Dispose();
        gradient = null;
      }

      if (conjGradient != null)
      {
        conjGradient.Dispose();
        conjGradient = null;
      }
    }

    public virtual void ClearCache()
    {
      // Disposes only the gradient buffers. kssImage is merely dropped, so the next Gradient call
      // computes it again.
      this.Dispose();

      this.kssImage = null;
      // Detaches the documents from the last convolution so the shared object no longer refers to
      // them.
      if (ConvolutionObject != null)
      {
        ConvolutionObject.Input = null;
        ConvolutionObject.Output = null;
      }
    }

    public virtual double[] DGradientHessian(ImageAccessor g, ImageAccessor ksdk, ImageAccessor kdd, double kappa)
    {
      Likelihood likelihood = Likelihood;
      switch (likelihood)
      {
        case Likelihood.Poisson:
          // Uses the cached kssImage rather than a parameter, so kss must be computed before this
          // call. The result comes back as an array of doubles.
          return (double[])ScalarArithmetic.Execute(Operation.PoissonProductionLikelihoodDGradientHessian, kappa, g, kssImage, kdd, ksdk);

        case Likelihood.Gauss:
          return (double[])ScalarArithmetic.Execute(Operation.GaussProductionLikelihoodDGradientHessian, kappa, g, kssImage, kdd, ksdk);

        default:
          // Any likelihood other than Poisson or Gauss throws.
          throw new NotImplementedException();
      }
    }

    
    public virtual double MeritFunction(ImageAccessor g, ImageAccessor kss, ImageAccessor s)
    {
      Likelihood likelihood = Likelihood;
      switch (likelihood)
      {
        case Likelihood.Poisson:
          // The value is evaluated from g and the kss passed in, not from the cached kssImage.
          return (double)ScalarArithmetic.Execute(Operation.PoissonProductionLikelihood, 1, g, kss);

        case Likelihood.Gauss:
          return (double)ScalarArithmetic.Execute(Operation.GaussProductionLikelihood, 1, g, kss);

        default:
          throw new NotImplementedException();
      }
    }
    

    public virtual ImageAccessor Gradient(ImageAccessor g, ImageAccessor s)
    {
      //Precompute KSS if there was no PreCompute called. This may be a bit of overhead here 
      if (kssImage == null)
      {
        // kss is built once into a new standalone accessor. Later calls reuse it even if s
        // changes, until ClearCache drops it.
        using (ImageAccessor squared = s * s)
        {
          kssImage = this.Convolve(squared, ConvolutionOperand.Psf, false);
        }
      }

      IImage gradientImage = this.GradientImage;
      Likelihood likelihood = Likelihood;
      switch (likelihood)
      {
        case Likelihood.Poisson:
          // The per-pixel gradient from g and kss is written into the cached gradient buffer
          // through the ref argument. It is then convolved in place with the adjoint PSF, and the
          // next call overwrites the returned buffer.
          ScalarArithmetic.Execute(Operation.PoissonProductionLikelihoodGradient, null, ref gradientImage, g, kssImage);
          return Convolve(GradientImage, ConvolutionOperand.PsfAdjoint, true); 

        case Likelihood.Gauss:
          ScalarArithmetic.Execute(Operation.GaussProductionLikelihoodGradient, null, ref gradientImage, g, kssImage);
          return Convolve(GradientImage, ConvolutionOperand.PsfAdjoint, true); 
        default:
            throw new NotImplementedException();
      }
    }

    protected ImageAccessor Convolve(ImageAccessor image, ConvolutionOperand operand, bool inplace)
    {
      // The accessor is wrapped in a document under ContainerDocument so the Convolution can run
      // on it. The dimension is detected from that document.
      ConvolutionObject.Input = ImageDocumentHelpers.CreateDocument(image, ContainerDocument);
      ConvolutionObject.Dimension = PSFAdaptationHelper.DetectDimension(ConvolutionObject.Input);

      ImageAccessor result;
      if (inplace)
      {
        // In place, the output document is the input document, and the same accessor is returned.
        ConvolutionObject.Output = ConvolutionObject.Input;
        result = image;
      }
      else
      {
        // Otherwise a new standalone accessor shaped like the input receives the result.
        result = ImageAccessor.CreateStandaloneInstance(image);
        ConvolutionObject.Output = ImageDocumentHelpers.CreateDocument(result, ContainerDocument);
      }

      ConvolutionObject.Operand = operand;

      ConvolutionObject.Execute();
      // A failed convolution is reported through LastError and raised by ThrowIfFaulted.
      if (ConvolutionObject.LastError != null)
      {
        ProcessingExceptionHelper.ThrowIfFaulted(this, ConvolutionObject);
      }

      return result;
    }

    protected void Convolve(ImageAccessor input, ImageAccessor output, ConvolutionOperand operand)
    {
      ConvolutionObject.Input = ImageDocumentHelpers.CreateDocument(input, ContainerDocument);
      ConvolutionObject.Dimension = PSFAdaptationHelper.DetectDimension(ConvolutionObject.Input);

      // If input and output are the same accessor, a single document serves as both ends.
      if (input.Equals(output))
      {
        ConvolutionObject.Output = ConvolutionObject.Input;
      }
      else
      {
        ConvolutionObject.Output = ImageDocumentHelpers.CreateDocument(output, ContainerDocument);
      }

      ConvolutionObject.Operand = operand;

      ConvolutionObject.Execute();
      if (ConvolutionObject.LastError != null)
      {
        ProcessingExceptionHelper.ThrowIfFaulted(this, ConvolutionObject);
      }
    }

    protected void Convolve2(ImageAccessor input1, ImageAccessor input2, ImageAccessor output1, ImageAccessor output2, ConvolutionOperand operand)
    {
      this.Deallocate(50);
      // Threader runs two workers. Worker 0 convolves input1 into output1, and worker 1 convolves
      // input2 into output2, both with the same operand.
      Threader threader = new Threader(2, new Threader.Worker(ConvolutionWorker), input1, input2, output1, output2, operand);
      threader.Run();
    }

    private void ConvolutionWorker(int id, params object[] list)
    {
      ImageAccessor outputAccessor = (id == 0 ? list[2] : list[3]) as ImageAccessor;
      ImageAccessor inputAccessor = (id == 0 ? list[0] : list[1]) as ImageAccessor;
      ConvolutionOperand operand = (ConvolutionOperand)list[4];

      // Each worker uses its own Convolution, so the two runs never share Input or Output. It is
      // disposed when the worker ends.
      using (Convolution myConvolution = new Convolution() { IsJobmanagerVisible = false })
      {
        myConvolution.SetMemoryLoad(0.5);

        myConvolution.ConnectExecuteSiteTo(this.ConvolutionObject);
        XStorage storage = new XStorage("Convolution");
        // Settings are copied by saving the shared object to XML and loading that into the new
        // one. The PSF and its adapter are then assigned directly.
        this.ConvolutionObject.SaveToXml(storage);

        myConvolution.LoadFromXml(storage);

        myConvolution.Input = ImageDocumentHelpers.CreateDocument(inputAccessor, ContainerDocument);
        myConvolution.Dimension = PSFAdaptationHelper.DetectDimension(myConvolution.Input);

        if (inputAccessor.Equals(outputAccessor))
        {
          myConvolution.Output = myConvolution.Input;
        }
        else
        {
          myConvolution.Output = ImageDocumentHelpers.CreateDocument(outputAccessor, ContainerDocument);
        }

        myConvolution.PSF = this.ConvolutionObject.PSF;
        myConvolution.PsfAdapter = this.ConvolutionObject.PsfAdapter;

        myConvolution.Operand = operand;
        myConvolution.Execute();

        if (myConvolution.LastError != null)
        {
          ProcessingExceptionHelper.ThrowIfFaulted(this, myConvolution);
        }
      }
    }
    #endregion Methods

    #region Variables
    private ImageAccessor gradient;
    private ImageAccessor conjGradient;

    private ImageAccessor kssImage;
    #endregion Variables
  }
}
