/*
 * Exposes an Align function to XAML screens by building three helpers around it: a wrapper that
 * adapts its point properties, a parameters view model and an input view model. The parameters
 * view model listens to the function's property changes through a proxy. When a point is picked,
 * it finds the image document whose key matches the point and puts that image into the matching
 * input slot: slot 0 for the input and slot 1 for the reference. It then moves the marker of the
 * same name on that image. Replacing the input or reference image clears the markers on the old
 * image and nulls its three points. When the function itself is replaced, the old parameters view
 * model marks itself dead and removes its markers, and fresh helpers are built.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.View;
using Zenlelio.Micro.Processing.Reflection;
using Zenlelio.Micro.Reflection;
using DocumentContainerArea = Zenlelio.Micro.Application.DocumentContainerArea;

namespace Zenlelio.Micro.Processing.ViewModels
{
  /// <summary>
  /// View model class that enables the use of <see cref="Processing.Align">align</see> functions in XAML GUIs. 
  /// </summary>
  [DataContextEntry("AlignViewModel")]
  public sealed class AlignViewModel : FunctionViewModel
  {
    #region Construction and Destruction

    /// <summary>
    /// Initializes a new instance of <see cref="AlignViewModel"/> with an <see cref="Processing.Align">align</see> function.
    /// </summary>
    /// <param name="align">The <see cref="Processing.Align">align</see> function.</param>
    public AlignViewModel(Align align)
      : base(false)
    {
      SetAlign(align);
      // Reset runs before SetAlign so the old state is cleared before new helpers are attached; a
      // replacement that is not an Align gives null, and SetAlign then builds nothing.
      this.FunctionChanged += (sender, e) =>
      {
        var newAlign = Function as Align;
        this.Reset();
        SetAlign(newAlign);
      };
    }

    /// <overloads>
    /// Initializes a new instance of the <see cref="AlignViewModel"/> class.
    /// </overloads>
    /// <summary>
    /// Initializes a new instance of <see cref="AlignViewModel"/>.
    /// </summary>
    /// <remarks>The constructor will use an underlying <see cref="Processing.Align">align</see> function.</remarks>
    public AlignViewModel()
      : this(new Align())
    {
    }

    #endregion

    #region Methods

    private void SetAlign(Align align)
    {
      // A null Align leaves GeneralizedFunction and both sub-view-models as they were.
      if (align != default(Align))
      {
        // The wrapper is set first because the parameters view model reads GeneralizedFunction for
        // marker labels. At that point InputViewModel is still the previous one, so the new
        // AlignInputViewModel switches the current-image option off itself.
        GeneralizedFunction = new AlignWrapper(align);
        ParameterViewModel = new AlignParametersViewModel(this);
        InputViewModel = new AlignInputViewModel(this);
      }
    }

    #endregion

    #region Class AlignParametersViewModel

    private sealed class AlignParametersViewModel : FunctionParametersViewModel
    {
      #region Fields

      /// <summary>
      /// Raises PropertyChanged for the function's properties, which drives
      /// OnFunctionPropertyChanged.
      /// </summary>
      private readonly FunctionProxy functionProxy;
      /// <summary>
      /// Dynamic view of the proxy, so the Point1Input to Point3Reference properties are read and
      /// written by name at run time.
      /// </summary>
      private readonly dynamic align;

      /// <summary>
      /// Weak references to the images this object drew markers on, so they can be cleared later
      /// without keeping the documents alive.
      /// </summary>
      private WeakReference input;
      private WeakReference reference;
      /// <summary>
      /// Set once by OnDestroy; after that, property changes are ignored.
      /// </summary>
      private bool dead;

      #endregion

      #region Construction and Destruction

      public AlignParametersViewModel(FunctionViewModel functionViewModel)
        : base(functionViewModel)
      {
        functionProxy = new FunctionProxy(functionViewModel);
        // The weak wrapper keeps the function view model from holding this object alive; the
        // lambda is how the wrapper unsubscribes.
        functionViewModel.FunctionChanged += WeakEventHandler.Wrap<EventHandler>(OnDestroy, h => functionViewModel.FunctionChanged -= h);
        functionProxy.PropertyChanged += OnFunctionPropertyChanged;
        align = functionProxy;

        var fvm = functionViewModel.InputViewModel as FunctionInputViewModel;
        if (fvm != null)
        {
          fvm.UseCurrentImageAsPrimaryInput = false;
        }
      }

      #endregion

      #region Properties

      [CanBeNull]
      private Align Function
      {
        get { return functionProxy.Function as Align; }
      }

      #endregion

      #region Methods

      public override void ResetProcessingFunction()
      {
        // Only inputs whose document is an ImageDocument can carry marker layers.
        var images =
          from vm in this.FunctionViewModel.Inputs
          select vm.Document
          into doc
          where doc is ImageDocument
          select (ImageDocument)doc;
        foreach (var image in images)
        {
          ClearShapes(image);
        }
        base.ResetProcessingFunction();
      }

      private static void ClearShapes(ImageDocument image)
      {
        if (image == default(ImageDocument))
        {
          return;
        }

        ProcessingMarkers.RemoveMarkerLayer(image);
      }

      /// <summary>
      /// Matches on the document's ToString() equal to the point's DocumentKey and returns the
      /// first open image that matches, or null if none does.
      /// </summary>
      private static ImageDocument GetImageDocument(PixelPositionInfo p)
      {
        // Without an application context there are no open documents to search
        return p == default(PixelPositionInfo) || ApplicationContext.Current == default(ApplicationContext) ? default(ImageDocument) :
          (from c in DocumentContainerArea.Instance.Collections
           from x in c.Items
           select x.Document into doc
           where doc is ImageDocument
           select (ImageDocument)doc).FirstOrDefault(x => x.ToString() == p.DocumentKey);
      }

      /// <summary>
      /// Moves an existing marker only; nothing happens if the image has no marker layer or no
      /// marker with that name.
      /// </summary>
      private static void UpdateShapes(ImageDocument image, string shapeName, PixelPositionInfo posInfo)
      {
        if (image == default(ImageDocument))
        {
          return;
        }

        var gl = ProcessingMarkers.GetMarkerLayer(image);

        if (gl == default(GraphicLayer))
        {
          return;
        }

        var marker = ProcessingMarkers.GetMarker(shapeName, gl);
        
        if (marker != default(MarkerGraphics))
        {
          // Protection is lifted just long enough to set X and Y, then restored.
          marker.IsProtected = false;
          marker.X = posInfo.X;
          marker.Y = posInfo.Y;
          marker.IsProtected = true;
        }
      }

      private void OnFunctionPropertyChanged(object sender, PropertyChangedEventArgs e)
      {
        if (dead)
        {
          return;
        }
        OnFunctionPropertyChanged(e.PropertyName);
      }

      private void OnFunctionPropertyChanged(string propertyName)
      {
        var func = this.Function;
        if (func == default(Align))
        {
          return;
        }

        switch (propertyName)
        {
          case "Input":
            {
              // The markers of the previous input image are cleared before the stored reference is
              // replaced, so the old image keeps no stale markers.
              ClearShapes(input == default(WeakReference) ? default(ImageDocument) : input.Target as ImageDocument);
              input = func.Input == default(ImageDocument) ? default(WeakReference) : new WeakReference(func.Input);
              // If both slots hold the same document, the reference slot is emptied so one image
              // is never both input and reference.
              if (this.FunctionViewModel.Inputs[0].MultiBlockDocument == this.FunctionViewModel.Inputs[1].MultiBlockDocument)
              {
                this.FunctionViewModel.Inputs[1].MultiBlockDocument = null;
              }
              // The old points belong to the previous image, so all three input points are nulled.
              ResetInputPoints();
            }
            break;
          case "Reference":
            {
              ClearShapes(reference == default(WeakReference) ? default(ImageDocument) : reference.Target as ImageDocument);
              reference = func.Reference == default(ImageDocument) ? default(WeakReference) : new WeakReference(func.Reference);
              if (this.FunctionViewModel.Inputs[0].MultiBlockDocument == this.FunctionViewModel.Inputs[1].MultiBlockDocument)
              {
                this.FunctionViewModel.Inputs[0].MultiBlockDocument = null;
              }
              ResetReferencePoints();
            }
            break;
          case "Point1Input":
            {
              // The point is read first. SetInput may change slot 0, and if that raises an Input
              // change, the input points are reset. Writing posInfo back afterwards keeps the
              // picked point.
              PixelPositionInfo posInfo = align.Point1Input;
              SetInput(GetImageDocument(posInfo));
              align.Point1Input = posInfo;
              UpdatePoint(GetLabel(propertyName), posInfo);
            }
            break;
          case "Point2Input":
            {
              PixelPositionInfo posInfo = align.Point2Input;
              SetInput(GetImageDocument(posInfo));
              align.Point2Input = posInfo;
              UpdatePoint(GetLabel(propertyName), posInfo);
            }
            break;
          case "Point3Input":
            {
              PixelPositionInfo posInfo = align.Point3Input;
              SetInput(GetImageDocument(posInfo));
              align.Point3Input = posInfo;
              UpdatePoint(GetLabel(propertyName), posInfo);
            }
            break;
          case "Point1Reference":
            {
              PixelPositionInfo posInfo = align.Point1Reference;
              // The same steps as the input points, but the image goes into slot 1.
              SetReference(GetImageDocument(posInfo));
              align.Point1Reference = posInfo;
              UpdatePoint(GetLabel(propertyName), posInfo);
            }
            break;
          case "Point2Reference":
            {
              PixelPositionInfo posInfo = align.Point2Reference;
              SetReference(GetImageDocument(posInfo));
              align.Point2Reference = posInfo;
              UpdatePoint(GetLabel(propertyName), posInfo);
            }
            break;
          case "Point3Reference":
            {
              PixelPositionInfo posInfo = align.Point3Reference;
              SetReference(GetImageDocument(posInfo));
              align.Point3Reference = posInfo;
              UpdatePoint(GetLabel(propertyName), posInfo);
            }
            break;
        }
      }

      /// <summary>
      /// Marker names are the property's localized name, with the raw property name used when no
      /// function or matching property exists.
      /// </summary>
      private string GetLabel(string propertyName)
      {
        if (this.FunctionViewModel.GeneralizedFunction == default(GeneralizedFunction))
        {
          return propertyName;
        }

        var property = this.FunctionViewModel.GeneralizedFunction.FunctionProperties.FirstOrDefault(fp => fp.Name == propertyName);
        return property == default(IFunctionProperty) ? propertyName : property.LocalizedName;
      }

      private void ResetInputPoints()
      {
        // Chained assignment: each point is set to null.
        align.Point1Input = align.Point2Input = align.Point3Input = null;
      }

      private void ResetReferencePoints()
      {
        align.Point1Reference = align.Point2Reference = align.Point3Reference = null;
      }

      private void SetInput(ImageDocument p)
      {
        SetInput(0, p);
      }

      private void SetReference(ImageDocument p)
      {
        SetInput(1, p);
      }

      /// <summary>
      /// Index 0 is the input and index 1 the reference. For example, picking a reference point on
      /// image A while A sits in slot 0 gives index 1 and otherIndex 0, so slot 0 is emptied and
      /// slot 1 becomes A. A null image changes neither slot.
      /// </summary>
      private void SetInput(int index, ImageDocument image)
      {
        int otherIndex = (index == 0) ? 1 : 0;
        if (image != default(ImageDocument))
        {
          InputPropertyViewModel otherInput = this.FunctionViewModel.Inputs[otherIndex];
          if (otherInput.MultiBlockDocument == image)
          {
            otherInput.MultiBlockDocument = null;
          }

          InputPropertyViewModel currentInput = this.FunctionViewModel.Inputs[index];
          currentInput.MultiBlockDocument = image;
        }
      }

      private void UpdatePoint(string labelString, PixelPositionInfo positionInfo)
      {
        // A null point moves no marker.
        if (positionInfo != default(PixelPositionInfo))
        {
          // Only the first slot whose document key matches is updated, so a marker is moved on one
          // image at most.
          foreach (ImageDocument doc in this.FunctionViewModel.Inputs.Select(t => (ImageDocument)t.MultiBlockDocument))
          {
            if (doc != default(ImageDocument) && doc.ToString() == positionInfo.DocumentKey)
            {
              UpdateShapes(doc, labelString, positionInfo);
              break;
            }
          }
        }
      }

      /// <summary>
      /// Called when the function view model swaps its function. The old markers are removed from
      /// both remembered images if those images are still alive.
      /// </summary>
      private void OnDestroy(object sender, EventArgs e)
      {
        dead = true;
        ClearShapes(input == default(WeakReference) ? default(ImageDocument) : input.Target as ImageDocument);
        ClearShapes(reference == default(WeakReference) ? default(ImageDocument) : reference.Target as ImageDocument);
      }

      #endregion
    }
    #endregion
    #region Class AlignInputViewModel

    private sealed class AlignInputViewModel : FunctionInputViewModel
    {
      #region Construction and Destruction

      public AlignInputViewModel([NotNull] FunctionViewModel functionViewModel)
        : base(functionViewModel, false)
      {
        // Set here because the parameters view model, built before this object, could not reach
        // it.
        this.UseCurrentImageAsPrimaryInput = false;
      }

      #endregion

      #region Properties

      /// <summary>
      /// Always false, so the current image can never be offered as the primary input.
      /// </summary>
      public override bool IsUseCurrentImageAsPrimaryInputAvailable
      {
        get
        {
          return false;
        }
      }

      #endregion
    }
    #endregion
    #region Class AlignWrapper

    private sealed class AlignWrapper : GeneralizedFunction
    {
      #region Fields

      private IList<IFunctionProperty> props;

      #endregion

      #region Construction

      public AlignWrapper(FunctionBase function)
        : base(function)
      {
      }

      #endregion

      #region Properties

      public override IList<IFunctionProperty> FunctionProperties
      {
        get
        {
          if (props == default(IList<IFunctionProperty>))
          {
            // Built once and cached: System.Windows.Point properties are wrapped in
            // PointPropertyAdapter, and every other property is passed through unchanged.
            props = base.FunctionProperties.Select(fp => fp.PropertyType == typeof(System.Windows.Point) ? new PointPropertyAdapter(fp) : fp).ToList();
          }

          return props;
        }
      }

      #endregion
    }
    #endregion
  }
}
