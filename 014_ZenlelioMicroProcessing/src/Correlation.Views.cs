/*
 * Correlation's per-view run (absent; written from the hook TransformTargetImage that PreCorrelation
 * overrides, GetPeaks and the registration items of the other registrations). Along the register
 * dimension each view is correlated with the view before it: the target view goes through
 * TransformTargetImage first (PreCorrelation turns it by the estimated delta rotation), the
 * strongest peak of the phase correlation gives the translation, which is combined with the hook's
 * transformation when it made one and appended to RegistrationItems under the view's key
 * (ItemsCoreExtensions.AppendRegistrationItem, keyed as PreCorrelation keys its own item); every
 * view's peaks are kept in Peaks.
 */
using System;
using System.Collections.Generic;
using CyriTix;
using Zenlelio.Micro.Processing.Primitives;
using Vector = Zenlelio.Micro.Processing.Numerics.Vector;

namespace Zenlelio.Micro.Processing
{
    public partial class Correlation
    {
        protected override void ExecuteImageAccessorCollection(ImageAccessorCollection inputSubset, ImageAccessorCollection outputSubset)
        {
            if (inputSubset == null)
            {
                return;
            }

            var coveringBounds = new SubsetBounds();
            coveringBounds.SetSize(this.RegisterDimension, this.Input.Bounds.GetSize(this.RegisterDimension));
            for (int i = 1; i < inputSubset.Count; i++)
            {
                CheckCancel();
                ImageAccessor reference = inputSubset[i - 1];
                ImageAccessor target = inputSubset[i];
                this.CurrentImageAccessor = target;
                // A copy: the document owns (and disposes) its sub-blocks, which must not be the input's own.
                ImageDocument targetImage = target.CreateCopy().CreateDocument(this.Input as ImageDocument);
                if (targetImage == null)
                {
                    continue;
                }

                try
                {
                    ImageDocument transformed = TransformTargetImage(targetImage, target.Bounds, out RegistrationHelper.Fit transformation);
                    List<Peaks> viewPeaks = GetPeaks(transformed, reference);
                    this.peaks.AddRange(viewPeaks);

                    var fit = new RegistrationHelper.Fit();
                    fit.SetInitalEstimate(target.Bounds.SizeX, target.Bounds.SizeY, Math.Max(1, target.Bounds.SizeZ));
                    if (viewPeaks.Count > 0 && viewPeaks[0].HasValidData)
                    {
                        Vector shift = viewPeaks[0].Translations[0];
                        for (int k = 0; k < shift.Length && k < 3; k++)
                        {
                            fit.Translation[k] = shift[k];
                        }
                    }

                    if (transformation != null)
                    {
                        fit = RegistrationHelper.Fit.GetCombinedFit(fit, transformation);
                    }

                    this.RegistrationItems.AppendRegistrationItem(coveringBounds, target.Bounds, this.RegisterDimension, this.UsedImageDimension, fit);
                }
                finally
                {
                    targetImage.Dispose();
                }
            }
        }
    }
}
