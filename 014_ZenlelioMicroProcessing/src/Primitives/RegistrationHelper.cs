/*
 * Turns one iteration's step vector into an updated alignment fit, picks which of the 13 fit
 * parameters take part, builds multi-resolution pyramids, tests whether a transformed volume still
 * overlaps its source box, and caps the pyramid depth by free memory. GetFitEstimate reads the
 * active-parameter flags from GetOperationParameters and uses them to weigh the step, compose it
 * onto a copy of the current Fit and accept or reject the result. Two layouts are used: in skew
 * mode slots 3-11 are the 3×3 skew matrix row by row; in rotation mode slots 3-7 hold three
 * angles, lambda and gamma. GetPyramid and AssemblePyramid both wrap an accessor's subblocks in a
 * document for the Pyramid operation and regroup its output by size into a coarsest-first list
 * that ends with the full-resolution input. Fit keeps translation, skew, angles, lambda, gamma and
 * origin, and its helpers compose, invert, rescale and re-center them; its own
 * CheckDataIntersection feeds the static overlap test.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    using System;
    using System.Linq;

    using Zenlelio.Micro.Diagnostics;
    using CyriTix;
    using CyriTix.Primitives;
    using Zenlelio.Micro.Processing.Numerics;

    /// <summary>
    /// Various methods and centralizing point for the registration helper functionality.
    /// </summary>
    public static class RegistrationHelper
    {
        /// <summary>
        /// The number of maximal parameters to register in the transformation matrix.
        /// </summary>
        private const int NMaxParams = 13;

        /// <summary>
        /// Gets an estimate of the current fit.
        /// </summary>
        /// <param name="currentFit">The current fit.</param>
        /// <param name="delta">The delta vector to apply (updated).</param>
        /// <param name="gradient">The gradient vector.</param>
        /// <param name="hessian">The hessian matrix.</param>
        /// <param name="options">The options.</param>
        /// <param name="epsilon">The epsilon factor.</param>
        /// <param name="lambda">The lambda.</param>
        /// <returns>
        /// The improved candidate.
        /// </returns>
        public static object GetFitEstimate(object currentFit, Vector delta, Vector gradient, Matrix hessian, RigidOptions options, double epsilon, double lambda)
        {
            // Only a Fit instance is processed; any other object, or null, yields null, the same
            // value returned for a rejected step.
            var fitCurrent = currentFit as Fit;
            if (fitCurrent == null)
            {
                return null;
            }

            // fitEstimate holds the raw step laid out like a Fit: each active slot takes its delta
            // entry and each inactive slot zero. It is composed onto a clone of the current fit
            // further down.
            var fitEstimate = new Fit(); // fit for gradient
            // Running sum of squared relative step sizes over the active slots; it feeds the
            // acceptance test at the end of the method.
            double scale = 0;

            var gradientA = (double[])gradient;
            var hessianA = (double[,])hessian;

            // The gradient length bounds how many flags are counted when the active slots are
            // tallied for the acceptance test.
            int size = gradientA.Length;
            // Slot layout: 0-2 translation X/Y/Z, 3-11 skew matrix row by row (slot = 3 + 3·row +
            // column), 12 gamma. With rotation or iso-scaling flags, slots 3-5 are the angles, 6
            // lambda and 7 gamma instead.
            var doOperation = GetOperationParameters(options);

            // Sanity check 
            for (int p = 0; p < delta.Length; p++)
            {
                // A NaN in any active slot rejects the whole step; NaN in inactive slots is
                // ignored because those slots are zeroed below anyway.
                if (doOperation[p] && double.IsNaN(delta[p]))
                {
                    return null;
                }
            }

            // i walks the slots in the layout above and must end on the gamma slot: 12 in skew or
            // translation-only mode, 7 in rotation mode.
            int i = 0;

            // translation
            for (int j = 0; j < 3; j++, i++)
            {
                if (doOperation[i])
                {
                    // The step is measured against the current value when that value is not
                    // negligible: a translation of 4 with a step of 0.2 adds 0.04 / 16 = 0.0025.
                    // Otherwise it is weighed as step × Hessian diagonal / gradient, squared. When
                    // both are tiny, the slot adds nothing to scale.
                    if (fitCurrent.Translation[j] * fitCurrent.Translation[j] > epsilon)
                    {
                        scale += (delta[j] * delta[j]) / (fitCurrent.Translation[j] * fitCurrent.Translation[j]);
                    }
                    else if ((gradientA[j] * gradientA[j]) > epsilon)
                    {
                        scale += (delta[j] * delta[j]) * (hessianA[j, j] * hessianA[j, j]) / (gradientA[j] * gradientA[j]);
                    }

                    // Translation slots are 0-2, so j and i are equal here and delta[j] is the
                    // same entry as delta[i].
                    fitEstimate.Translation[j] = delta[j];
                }
                else
                {
                    // A zero step leaves the parameter unchanged once composed: zero angle, zero
                    // additive term, or identity after 1 is added to the skew diagonal.
                    fitEstimate.Translation[j] = 0;
                }
            }

            // When the Skew flag is present, this branch wins and the rotation slots are never
            // read, even if rotation flags are also set.
            if ((options & RigidOptions.Skew) != 0)
            {
                for (int k = 0; k < 3; k++)
                {
                    for (int j = 0; j < 3; j++, i++)
                    {
                        if (doOperation[i])
                        {

                            // Same relative-size rule as for translation, applied to each skew
                            // entry; k is the row, j the column, and i runs 3..11.
                            if (fitCurrent.Skew[k, j] * fitCurrent.Skew[k, j] > epsilon)
                            {
                                scale += (delta[i] * delta[i]) / (fitCurrent.Skew[k, j] * fitCurrent.Skew[k, j]);
                            }
                            else if ((gradientA[i] * gradientA[i]) > epsilon)
                            {
                                scale += (delta[i] * delta[i]) * (hessianA[i, i] * hessianA[i, i]) / (gradientA[i] * gradientA[i]);
                            }

                            // The skew step is stored as an increment; 1 is added to its diagonal
                            // before composition so that it becomes I + ΔA.
                            fitEstimate.Skew[k, j] = delta[i];
                        }
                        else
                        {
                            fitEstimate.Skew[k, j] = 0;
                        }
                    }
                }
            }
            else if ((options & (RigidOptions.RotationX | RigidOptions.RotationY | RigidOptions.RotationZ | RigidOptions.IsoScaling)) != 0)
            {
                // rotX
                if (doOperation[i])
                {
                    // Angles are in radians, as DebugPrint converts them to degrees with 360 / 2π.
                    if (fitCurrent.RotX * fitCurrent.RotX > epsilon)
                    {
                        scale += (delta[i] * delta[i]) / (fitCurrent.RotX * fitCurrent.RotX);
                    }
                    else if ((gradientA[i] * gradientA[i]) > epsilon)
                    {
                        scale += (delta[i] * delta[i]) * (hessianA[i, i] * hessianA[i, i]) / (gradientA[i] * gradientA[i]);
                    }

                    fitEstimate.RotX = delta[i];
                }
                else
                {
                    fitEstimate.RotX = 0;
                }

                // Each angle, lambda and gamma take one slot, so the index must advance after each
                // block to stay aligned with GetOperationParameters.
                ++i;

                // rotY
                if (doOperation[i])
                {
                    if (fitCurrent.RotY * fitCurrent.RotY > epsilon)
                    {
                        scale += (delta[i] * delta[i]) / (fitCurrent.RotY * fitCurrent.RotY);
                    }
                    else if ((gradientA[i] * gradientA[i]) > epsilon)
                    {
                        scale += (delta[i] * delta[i]) * (hessianA[i, i] * hessianA[i, i]) / (gradientA[i] * gradientA[i]);
                    }

                    fitEstimate.RotY = delta[i];
                }
                else
                {
                    fitEstimate.RotY = 0;
                }

                ++i;

                // rotZ
                if (doOperation[i])
                {
                    if (fitCurrent.RotZ * fitCurrent.RotZ > epsilon)
                    {
                        scale += (delta[i] * delta[i]) / (fitCurrent.RotZ * fitCurrent.RotZ);
                    }
                    else if ((gradientA[i] * gradientA[i]) > epsilon)
                    {
                        scale += (delta[i] * delta[i]) * (hessianA[i, i] * hessianA[i, i]) / (gradientA[i] * gradientA[i]);
                    }

                    fitEstimate.RotZ = delta[i];
                }
                else
                {
                    fitEstimate.RotZ = 0;
                }

                ++i;

                // lambda
                if (doOperation[i])
                {
                    // Slot 6 is lambda, which GetOperationParameters switches on with IsoScaling.
                    // Lambda later scales the skew through Math.Exp.
                    if (fitCurrent.Lambda * fitCurrent.Lambda > epsilon)
                    {
                        scale += (delta[i] * delta[i]) / (fitCurrent.Lambda * fitCurrent.Lambda);
                    }
                    else if ((gradientA[i] * gradientA[i]) > epsilon)
                    {
                        scale += (delta[i] * delta[i]) * (hessianA[i, i] * hessianA[i, i]) / (gradientA[i] * gradientA[i]);
                    }

                    fitEstimate.Lambda = delta[i];
                }
                else
                {
                    fitEstimate.Lambda = 0;
                }

                ++i;
            }
            else
            {
                // Translation-only mode: slots 3-11 are skipped, and gamma is read from slot 12,
                // which MatchGrey controls.
                i = NMaxParams - 1;
            }

            // gamma
            if (doOperation[i])
            {
                // At this point i is the gamma slot: 7 after the rotation block, or 12 in the
                // other two modes.
                if (fitCurrent.Gamma * fitCurrent.Gamma > epsilon)
                {
                    scale += (delta[i] * delta[i]) / (fitCurrent.Gamma * fitCurrent.Gamma);
                }
                else if ((gradientA[i] * gradientA[i]) > epsilon)
                {
                    scale += (delta[i] * delta[i]) * (hessianA[i, i] * hessianA[i, i]) / (gradientA[i] * gradientA[i]);
                }

                fitEstimate.Gamma = delta[i];
            }
            else
            {
                fitEstimate.Gamma = 0;
            }

            // Every parameter not overwritten below keeps its current value in newFit.
            var newFit = fitCurrent.Clone();

            // apply estimate
            if ((options & RigidOptions.Skew) != 0)
            {
                // Skew+translation
                for (int p = 0; p < 3; p++)
                {
                    // Adding the identity turns the stored increment into I + ΔA, so a zero step
                    // multiplies the current skew by identity and leaves it unchanged.
                    fitEstimate.Skew[p, p] = fitEstimate.Skew[p, p] + 1;
                }

                // newSkew = currentSkew × (I + ΔA). Each entry is zeroed before summing because
                // newFit starts as a copy of the current skew.
                for (int p = 0; p < 3; p++)
                {
                    for (int q = 0; q < 3; q++)
                    {
                        newFit.Skew[p, q] = 0;
                        for (int r = 0; r < 3; r++)
                        {
                            newFit.Skew[p, q] = newFit.Skew[p, q] + fitCurrent.Skew[p, r] * fitEstimate.Skew[r, q];
                        }
                    }
                }

                // The product can change entries whose slot is inactive, through other columns;
                // those entries are restored to their current values so frozen parameters stay
                // exact.
                i = 3;
                for (int k = 0; k < 3; k++)
                {
                    for (int j = 0; j < 3; j++, i++)
                    {
                        if (!doOperation[i])
                        {
                            newFit.Skew[k, j] = fitCurrent.Skew[k, j];
                        }
                    }
                }

                // After the nine skew slots, i is 12, the gamma slot; gamma is additive.
                if (doOperation[i])
                {
                    newFit.Gamma += fitEstimate.Gamma;
                }
            }
            else if ((options & (RigidOptions.RotationX | RigidOptions.RotationY | RigidOptions.RotationZ | RigidOptions.IsoScaling)) != 0)
            {
                // eulerian with contrast and offset, skew is not considered
                i = 4; // rotY
                // RotY is composed first because the RotX and RotZ formulas below divide by
                // Math.Cos(newFit.RotY). Math.Asin returns an angle in [-π/2, π/2], or NaN when
                // its argument leaves [-1, 1].
                if (doOperation[i])
                {
                    newFit.RotY = Math.Asin(
                        ((Math.Cos(fitEstimate.RotX) * Math.Sin(fitCurrent.RotY)) + (Math.Sin(fitEstimate.RotX) * Math.Cos(fitCurrent.RotY) * Math.Sin(fitCurrent.RotZ))) * Math.Cos(fitEstimate.RotY) + (Math.Sin(fitEstimate.RotY) * Math.Cos(fitCurrent.RotY) * Math.Cos(fitCurrent.RotZ)));
                }

                i = 3; // rotX
                if (doOperation[i])
                {
                    // Uses the RotY just computed, or the cloned current RotY when that slot is
                    // inactive. A RotY of ±π/2 makes the divisor zero, which drives Asin to NaN.
                    newFit.RotX = Math.Asin(
                        ((Math.Cos(fitEstimate.RotY) * (Math.Cos(fitEstimate.RotX) * Math.Sin(fitCurrent.RotX) * Math.Cos(fitCurrent.RotY) + (Math.Cos(fitCurrent.RotX) * Math.Cos(fitCurrent.RotZ) - Math.Sin(fitCurrent.RotX) * Math.Sin(fitCurrent.RotY) * Math.Sin(fitCurrent.RotZ)) * Math.Sin(fitEstimate.RotX))) - ((Math.Cos(fitCurrent.RotX) * Math.Sin(fitCurrent.RotZ) + Math.Sin(fitCurrent.RotX) * Math.Sin(fitCurrent.RotY) * Math.Cos(fitCurrent.RotZ)) * Math.Sin(fitEstimate.RotY))) / Math.Cos(newFit.RotY));
                }

                i = 5; // rotZ
                if (doOperation[i])
                {
                    // Same pattern for RotZ: an Asin over a mix of current and step angles,
                    // divided by the cosine of the new RotY.
                    newFit.RotZ = Math.Asin(
                        ((Math.Sin(fitEstimate.RotZ) * (Math.Cos(fitEstimate.RotY) * Math.Cos(fitCurrent.RotY) * Math.Cos(fitCurrent.RotZ) - (Math.Cos(fitEstimate.RotX) * Math.Sin(fitCurrent.RotY) + Math.Sin(fitEstimate.RotX) * Math.Cos(fitCurrent.RotY) * Math.Sin(fitCurrent.RotZ)) * Math.Sin(fitEstimate.RotY))) - ((Math.Sin(fitEstimate.RotX) * Math.Sin(fitCurrent.RotY) - Math.Cos(fitEstimate.RotX) * Math.Cos(fitCurrent.RotY) * Math.Sin(fitCurrent.RotZ)) * Math.Cos(fitEstimate.RotZ))) / Math.Cos(newFit.RotY));
                }

                // Lambda is added in the exponent: with a current value of 0.1 and a step of 0.05,
                // the skew is later scaled by exp(0.15) ≈ 1.162.
                ++i; // lambda
                if (doOperation[i])
                {
                    newFit.Lambda += fitEstimate.Lambda; // lambda
                }

                // Slot 7 is gamma in rotation mode, again additive.
                ++i; // gamma
                if (doOperation[i])
                {
                    newFit.Gamma += fitEstimate.Gamma; // gamma
                }

                // Recalculate estimate skew from eulerian rotation matrix
                fitEstimate.EulerRotation();
                fitCurrent.EulerRotation();
                // The skew of newFit is rebuilt from its updated angles, so in rotation mode the
                // skew is always a pure rotation before the lambda scaling below.
                newFit.EulerRotation();

                for (int k = 0; k < 3; k++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        // Each skew entry is multiplied by exp(lambda); a lambda of 0 leaves the
                        // rotation unscaled.
                        fitCurrent.Skew[k, j] = fitCurrent.Skew[k, j] * Math.Exp(fitCurrent.Lambda);
                        newFit.Skew[k, j] = newFit.Skew[k, j] * Math.Exp(newFit.Lambda);

                        // The entries are clamped into the float range so that a large lambda
                        // cannot push them past Single.MaxValue or below Single.MinValue.
                        if (newFit.Skew[k, j] > System.Single.MaxValue)
                        {
                            newFit.Skew[k, j] = System.Single.MaxValue;
                        }

                        if (newFit.Skew[k, j] < System.Single.MinValue)
                        {
                            newFit.Skew[k, j] = System.Single.MinValue;
                        }
                    }
                }
            }
            else
            {
                // Translation-only mode reads gamma from slot 12, matching the index set before
                // the gamma block.
                if (doOperation[NMaxParams - 1])
                {
                    newFit.Gamma += fitEstimate.Gamma;
                }
            }

            // normalize translation
            for (int p = 0; p < 3; p++)
            {
                // The translation step is mapped through the new skew before it is added: newT = T
                // + newSkew·Δt. With an identity skew, Δt = (1,0,0) adds 1 to X.
                for (int q = 0; q < 3; q++)
                {
                    newFit.Translation[p] += newFit.Skew[p, q] * fitEstimate.Translation[q];
                }

                // if translation is too large, step multiplicator was too large and the result must be ignored
                if (newFit.Translation[p] > System.Single.MaxValue || newFit.Translation[p] < System.Single.MinValue)
                {
                    // Returning null here drops the step entirely, so newFit, with its partial
                    // updates, never reaches the caller.
                    return null;
                }
            }

            // Test for convergence
            double scaleFactor = 0;
            // Counts the active slots among the first size flags; with translation only this is 3,
            // so scale is divided by 9.
            for (int k = 0; k < size; k++)
            {
                if (doOperation[k])
                {
                    scaleFactor++;
                }
            }

            // The step is accepted when its mean squared relative size exceeds epsilon, or always
            // when the lambda argument (not Fit.Lambda) is zero. A smaller step returns null like
            // a failed one. With no active slots, 0 / 0 is NaN and only lambda == 0 returns a fit.
            if (scale / (scaleFactor * scaleFactor) > epsilon || lambda == 0)
            {
                return newFit.Clone();
            }

            return null;
        }

        /// <summary>
        /// Gets the operation parameters.
        /// </summary>
        /// <param name="options">The options.</param>
        /// <returns>The do-operation flag vector.</returns>
        public static bool[] GetOperationParameters(RigidOptions options)
        {
            // All 13 flags start false, so any slot not switched on below stays inactive.
            var doOperation = new bool[RegistrationHelper.NMaxParams];

            // Depending on the options, all registration options are switched on or off
            // translations
            doOperation[0] = (options & RigidOptions.TranslationX) != 0 ? true : false;
            doOperation[1] = (options & RigidOptions.TranslationY) != 0 ? true : false;
            doOperation[2] = (options & RigidOptions.TranslationZ) != 0 ? true : false;

            // offset optimization
            doOperation[12] = (options & RigidOptions.MatchGrey) != 0 ? true : false;

            // Slots 3, 6 and 9 are skew entries [0,0], [1,0] and [2,0], the first column, which
            // multiplies the X coordinate.
            if ((options & RigidOptions.SkewX) != 0)
            {
                doOperation[3] = doOperation[6] = doOperation[9] = true;
            }

            // Slots 4, 7 and 10 are the second skew column; slots 5, 8 and 11 below are the third.
            if ((options & RigidOptions.SkewY) != 0)
            {
                doOperation[4] = doOperation[7] = doOperation[10] = true;
            }

            if ((options & RigidOptions.SkewZ) != 0)
            {
                doOperation[5] = doOperation[8] = doOperation[11] = true;
            }

            // Isometric register model does not use skew parameters.
            if ((options & (RigidOptions.RotationX | RigidOptions.RotationY | RigidOptions.RotationZ | RigidOptions.IsoScaling)) != 0)
            {
                // The rotation layout overwrites slots 3-12, so any SkewX/Y/Z flags are discarded.
                // For example, RotationZ | TranslationX | TranslationY | MatchGrey gives active
                // slots 0, 1, 5 and 7.
                doOperation[3] = (options & RigidOptions.RotationX) != 0 ? true : false;
                doOperation[4] = (options & RigidOptions.RotationY) != 0 ? true : false;
                doOperation[5] = (options & RigidOptions.RotationZ) != 0 ? true : false;
                doOperation[6] = (options & RigidOptions.IsoScaling) != 0 ? true : false;

                // gain optimization
                doOperation[7] = (options & RigidOptions.MatchGrey) != 0 ? true : false;

                // Slots 8-11 have no meaning in the rotation layout, and slot 12 is switched off
                // because gamma moved to slot 7.
                doOperation[8] = false;
                doOperation[9] = false;
                doOperation[10] = false;
                doOperation[11] = false;

                // offset optimization
                doOperation[12] = false;
            }

            return doOperation;
        }

        /// <summary>
        /// Builds a downscaled image pyramid.
        /// </summary>
        /// <param name="image">The <c>Image</c> instance.</param>
        /// <param name="levels">The number of levels.</param>
        /// <param name="dimension3rd">The third dimension to use.</param>
        /// <returns>The result document.</returns>
        /// <exception cref="Zenlelio.Micro.Processing.ImageProcessingException">Unexpected, subblocks dont match bounds</exception>
        public static ImageAccessorCollection GetPyramid(ImageAccessor image, int levels, ThirdProcessingDimension dimension3rd)
        {
            // The level count includes full resolution; after the decrement it is the number of
            // downscaled levels passed to Pyramid. A request for 3 gives 2 coarse levels plus the
            // original.
            --levels;

            var imageBounds = image.Bounds;

            // The product of the sizes over the contained dimensions must equal the number of
            // subblocks returned for the full bounds; otherwise an ImageProcessingException is
            // thrown.
            int totalBoundsCount = 1;
            foreach (ImageDimension dim in imageBounds.GetContainedDimensions(false, true))
            {
                totalBoundsCount *= imageBounds.GetSize(dim);
            }

            var subBlocks = image.GetSubBlocks(imageBounds, 1.0, 1e-5);
            if (totalBoundsCount != subBlocks.Count)
            {
                throw new ImageProcessingException("Unexpected, subblocks dont match bounds");
            }

            // document wraps the input subblocks as the Pyramid input, and resultPyramid collects
            // every downscaled subblock the operation produces.
            var document = new ImageDocument();
            var resultPyramid = new ImageDocument();
            document.SubBlocks.Add(subBlocks);

            var result = new ImageAccessorCollection();

            // A request for one level or fewer returns only the original accessor without running
            // Pyramid; this path skips the SetContainerImageReference loop at the end.
            if (levels < 1)
            {
                result.Add(new ImageAccessor(subBlocks, image.Bounds));
                return result;
            }

            document.RecalculateBounds();
            document.RaiseDataChanged();

            // NOTE: deriving this static method for use with time and z processing would need to check for transparent z and time-slices containing vasty different content
            var pyramid = new Pyramid
                {
                    IsJobmanagerVisible = false,
                    Input = document,
                    Output = resultPyramid,
                    Levels = levels,
                    Dimension3rd = dimension3rd,
                    CenterTiles = false,
                    PadPower2 = false,
                    Sigma = 3.0,
                    DecimationFilter = DecimationFilter.BSplineOrder3
                };

            // A faulted run is rethrown through ProcessingExceptionHelper.ThrowIfFaulted when
            // LastError is set; otherwise the output is regrouped below.
            pyramid.Execute();
            if (pyramid.LastError != null)
            {
                ProcessingExceptionHelper.ThrowIfFaulted("GetPyramid", pyramid);
            }

            // The smallest X and Y sizes among the output subblocks identify the coarsest level.
            var finalSizeX = Int32.MaxValue;
            var finalSizeY = Int32.MaxValue;
            foreach (ImageSubBlock subBlock in resultPyramid.SubBlocks)
            {
                finalSizeX = Math.Min(finalSizeX, subBlock.Bounds.SizeX);
                finalSizeY = Math.Min(finalSizeY, subBlock.Bounds.SizeY);
            }

            resultPyramid.RecalculateBounds();
            resultPyramid.RaiseDataChanged();

            // Levels are collected coarsest first, doubling the expected size each pass: 64×48,
            // then 128×96. Only subblocks whose size matches exactly are taken. A pass with no
            // match adds nothing, so the collection can hold fewer than the requested number of
            // levels.
            for (int i = 0; i < levels; i++)
            {
                var bounds = new SubsetBounds();
                var levelSubBlocks = new ImageSubBlockCollection();
                foreach (ImageSubBlock subBlock in resultPyramid.SubBlocks)
                {
                    if (finalSizeX == subBlock.Bounds.SizeX && finalSizeY == subBlock.Bounds.SizeY)
                    {
                        levelSubBlocks.Add(subBlock);
                        bounds.Union(subBlock.Bounds);
                    }
                }

                if (levelSubBlocks.Count > 0)
                {
                    result.Add(new ImageAccessor(levelSubBlocks, bounds));
                }

                finalSizeX <<= 1;
                finalSizeY <<= 1;
            }

            // The full-resolution input always comes last, after all downscaled levels.
            result.Add(new ImageAccessor(subBlocks, image.Bounds));

            // Ensure we're in-place.
            foreach (var set in result)
            {
                // Every accessor, including the downscaled ones, is pointed at the input image's
                // container.
                set.SetContainerImageReference(image.Container);
            }

            return result;
        }

        /// <summary>
        /// Determines whether two volumes instersect, given a matrix. Border values are excluded from computation.
        /// </summary>
        /// <param name="sizes">The sizes of the volume.</param>
        /// <param name="transformMatrix">The transform matrix.</param>
        /// <returns>True, if volumes intersect.</returns>
        public static bool CheckDataIntersection(Vector sizes, Matrix transformMatrix)
        {
            // A matrix with non-finite entries is treated as not intersecting, so a diverged fit
            // reads as having no overlap.
            if (!transformMatrix.IsFinite)
            {
                return false;
            }

            // Last voxel index per axis, at least 1: a size of 512 gives 511, and sizes 1 and 2
            // both give 1.
            double w = Math.Max(1, sizes[0] - 1);
            double h = Math.Max(1, sizes[1] - 1);
            double d = Math.Max(1, sizes[2] - 1);

            // The image box spans from the origin with the sizes w, h and d, built the same way as
            // loopingBox below (start point, then extent).
            var imageBox = new Int32Box(0, 0, 0, (int)w, (int)h, (int)d);

            // The eight box corners as homogeneous column vectors; the trailing 1 lets the
            // matrix's fourth column apply the translation.
            var vectors = new double[][,]
                              {
                                  new double[,] { { 0 }, { 0 }, { 0 }, { 1 } },
                                  new double[,] { { w }, { 0 }, { 0 }, { 1 } },
                                  new double[,] { { w }, { h }, { 0 }, { 1 } },
                                  new double[,] { { 0 }, { h }, { 0 }, { 1 } },

                                  new double[,] { { 0 }, { 0 }, { d }, { 1 } },
                                  new double[,] { { w }, { 0 }, { d }, { 1 } },
                                  new double[,] { { w }, { h }, { d }, { 1 } },
                                  new double[,] { { 0 }, { h }, { d }, { 1 } }
                              };

            // Each corner is multiplied by the transform, so the matrix must have four columns,
            // like the 3×4 matrix from Fit.GetTransformMatrix.
            var vectors4 = new Matrix[8];
            for (int i = 0; i < 8; ++i)
            {
                vectors4[i] = transformMatrix * (Matrix)vectors[i];
            }

            var maxValues = vectors4[0] | vectors4[1] | vectors4[2] | vectors4[3] | vectors4[4] | vectors4[5] | vectors4[6] | vectors4[7];
            var minValues = vectors4[0] & vectors4[1] & vectors4[2] & vectors4[3] & vectors4[4] & vectors4[5] & vectors4[6] & vectors4[7];

            // check if intersection is empty
            var loopingBox = new Int32Box(IpMath.Nint(minValues[0, 0]), IpMath.Nint(minValues[1, 0]), IpMath.Nint(minValues[2, 0]), Math.Max(0, IpMath.Nint(maxValues[0, 0] - minValues[0, 0])), Math.Max(0, IpMath.Nint(maxValues[1, 0] - minValues[1, 0])), Math.Max(0, IpMath.Nint(maxValues[2, 0] - minValues[2, 0])));

            // The transformed corners are bounded by an axis-aligned box, with nearest-integer
            // rounding and negative extents clamped to 0. Because only that box is compared with
            // the image box, a rotated volume counts as overlapping whenever its bounding box
            // touches the image.
            return !imageBox.Intersect(loopingBox).IsEmpty;
        }

        /// <summary>
        /// Gets the maximal compressed pyramid level (size-scaled in all dimensions) so that subsampling stops while data still fits into RAM.
        /// </summary>
        /// <param name="bounds">The bounds.</param>
        /// <param name="dim3rd">The <c>ThirdProcessingDimension</c> structure.</param>
        /// <returns>
        /// The number of levels remaining to 10 pixel rest, [0] is the number that do fit into ram
        /// </returns>
        public static int[] GetMaxLevelGivenRam(SubsetBounds bounds, ImageDimension dim3rd)
        {
            var memoryInfo = new MemoryInfo();
            // MemoryLoad is taken as a percentage: 16 GB of physical memory at a load of 25 gives
            // 12 GB usable.
            var usableRam = memoryInfo.TotalPhysicalMemory - (memoryInfo.TotalPhysicalMemory * memoryInfo.MemoryLoad / 100.0);
            // Per-voxel multiplier applied to the voxel count when a level's size is compared with
            // usable memory.
            long fraction = dim3rd == ImageDimension.Z ? 28 : 32;
            long size_X = bounds.SizeX;
            long size_Y = bounds.SizeY;
            // When the third dimension is Z, only one XY plane is counted; otherwise the extent
            // along that dimension is included.
            long size_Z = dim3rd == ImageDimension.Z ? 1 : bounds.GetSize(dim3rd);
            // The shortest counted axis decides how many halvings are possible; Z is left out when
            // it is the third dimension, and a 2D registration (None) counts X and Y only.
            long last = Math.Min(size_X, size_Y);
            if (dim3rd != ImageDimension.Z && dim3rd != ImageDimension.None)
            {
                last = Math.Min(last, size_Z);
            }

            int levels = 0;
            // Halve until at most 10 remain: 1000 goes to 500, 250, 125, 62, 31, 15, 7, giving 7
            // levels.
            while (last > 10)
            {
                last /= 2;
                levels++;
            }

            // Starting at full resolution, the first level whose voxels × multiplier fit below
            // usable memory returns {levels − i, levels}. With 7 levels and only the half-size
            // level fitting, the result is {6, 7}. When none fits it returns {0, levels}, and a
            // short axis of 10 or less gives {0, 0}.
            for (int i = 0; i < levels; i++)
            {
                var volume = size_X * size_Y * size_Z * fraction;
                if (volume < usableRam)
                {
                    return new int[] { levels - i, levels };
                }

                // Math.Max keeps each size at 1 or more, so a thin axis never reaches zero.
                size_X = Math.Max(1, size_X / 2);
                size_Y = Math.Max(1, size_Y / 2);
                size_Z = Math.Max(1, size_Z / 2);
            }

            return new[] { 0, levels };
        }

        /// <summary>
        /// A container for fit results.
        /// </summary>
        public class Fit
        {
            #region Member Variables

            /// <summary>
            /// Rotation angle around X
            /// </summary>
            private double rotX;

            /// <summary>
            /// Rotation angle around Y
            /// </summary>
            private double rotY;

            /// <summary>
            /// Rotation angle around Z
            /// </summary>
            private double rotZ;

            /// <summary>
            /// isotropic scaling factor
            /// </summary>
            private double gamma;

            /// <summary>
            /// image contrast scaling factor
            /// </summary>
            private double lambda;

            /// <summary>
            /// mean square error
            /// </summary>
            private double matchMSE;

            /// <summary>
            /// The skewing matrix
            /// </summary>
            private Matrix skew = new Matrix(3, 3, true);

            /// <summary>
            /// vector of translations
            /// </summary>
            private Vector dx = new Vector(3);

            /// <summary>
            /// Registration origin (center of mass in voxel coordinates)
            /// </summary>
            private Vector origin = new Vector(3);
            #endregion

            #region Public Properties

            /// <summary>
            /// Gets or sets the skewing matrix.
            /// </summary>
            public Matrix Skew
            {
                get { return this.skew; }
                set { this.skew = value; }
            }

            /// <summary>
            /// Gets the origin.
            /// </summary>
            public Vector Origin
            {
                get { return this.origin; }
            }

            /// <summary>
            /// Gets the origin X value.
            /// </summary>
            public double OriginX
            {
                get { return this.origin[0]; }
            }

            /// <summary>
            /// Gets the origin Y value.
            /// </summary>
            public double OriginY
            {
                get { return this.origin[1]; }
            }

            /// <summary>
            /// Gets the origin Z value.
            /// </summary>
            public double OriginZ
            {
                get { return this.origin[2]; }
            }

            /// <summary>
            /// Gets the translation vector.
            /// </summary>
            public double[] Translation
            {
                get { return (double[])this.dx; }
            }

            /// <summary>
            /// Gets or sets the match final MSE.
            /// </summary>
            public double MatchMSE
            {
                get { return this.matchMSE; }
                set { this.matchMSE = value; }
            }

            /// <summary>
            /// Gets or sets the gamma value (isotropic scaling).
            /// </summary>
            public double Gamma
            {
                get { return this.gamma; }
                set { this.gamma = value; }
            }

            /// <summary>
            /// Gets or sets the lambda value (image contrast scaling).
            /// </summary>
            public double Lambda
            {
                get { return this.lambda; }
                set { this.lambda = value; }
            }

            /// <summary>
            /// Gets or sets the X rotation value.
            /// </summary>
            public double RotX
            {
                get { return this.rotX; }
                set { this.rotX = value; }
            }

            /// <summary>
            /// Gets or sets the Y rotation value.
            /// </summary>
            public double RotY
            {
                get { return this.rotY; }
                set { this.rotY = value; }
            }

            /// <summary>
            /// Gets or sets the Z rotation value.
            /// </summary>
            public double RotZ
            {
                get { return this.rotZ; }
                set { this.rotZ = value; }
            }
            #endregion

            #region Public Operators

            /// <summary>
            /// Calculates a combined fit result.
            /// </summary>
            /// <param name="fit1">The first fit.</param>
            /// <param name="fit2">The second fit.</param>
            /// <returns>The combined fit.</returns>
            public static Fit GetCombinedFit(Fit fit1, Fit fit2)
            {
                // Each fit becomes a 4×4 homogeneous matrix [skew | dx] over a bottom row of 0 0 0
                // 1; the product below therefore applies fit2 first and then fit1.
                var M1 = new Matrix(4, 4);
                var M2 = new Matrix(4, 4);

                // load combined transformation matrices fit1->(identity)->fit2
                M1.SetIdentity();
                M2.SetIdentity();

                for (int n = 0; n < 3; n++)
                {
                    for (int m = 0; m < 3; m++)
                    {
                        M1[n, m] = fit1.skew[n, m];
                        M2[n, m] = fit2.skew[n, m];
                    }
                }

                for (int n = 0; n < 3; n++)
                {
                    M1[n, 3] = fit1.dx[n];
                    M2[n, 3] = fit2.dx[n];
                }

                // MC maps x to skew1·(skew2·x + dx2) + dx1; its upper 3×4 block becomes the
                // combined skew and translation.
                var MC = M1 * M2;

                var returnFit = new Fit();

                for (int n = 0; n < 3; n++)
                {
                    for (int m = 0; m < 3; m++)
                    {
                        returnFit.skew[n, m] = MC[n, m];
                    }

                    returnFit.dx[n] = MC[n, 3];
                    // The origin is the midpoint of both origins: X origins 10 and 20 give 15.
                    returnFit.origin[n] = (fit1.origin[n] + fit2.origin[n]) * 0.5;
                }

                // Angles, lambda and gamma are summed component-wise; they are not derived from
                // MC.
                returnFit.rotX = fit1.rotX + fit2.rotX;
                returnFit.rotY = fit1.rotY + fit2.rotY;
                returnFit.rotZ = fit1.rotZ + fit2.rotZ;

                returnFit.lambda = fit1.lambda + fit2.lambda;
                returnFit.gamma = fit1.gamma + fit2.gamma;
                return returnFit;
            }

            /// <summary>
            /// Gets the inverse fit.
            /// </summary>
            /// <param name="input">The input fit instance.</param>
            /// <returns>The inverse.</returns>
            public static Fit GetInverseFit(Fit input)
            {
                // The copy keeps origin and MatchMSE; skew, translation, angles, lambda and gamma
                // are replaced below.
                Fit returnFit = input.Clone();
                returnFit.skew.Inverse();
                for (int m = 0; m < 3; ++m)
                {
                    returnFit.dx[m] = 0;
                    for (int n = 0; n < 3; ++n)
                    {
                        // The translation is rebuilt from input.dx through the copy's skew after
                        // the Inverse call: dx' = −S·dx. With S = identity, dx (3,0,0) becomes
                        // (−3,0,0).
                        returnFit.dx[m] = returnFit.dx[m] - (returnFit.skew[m, n] * input.dx[n]);
                    }
                }

                // Lambda and gamma act through exponentials, so negating them inverts the scaling;
                // the angles are reset to zero rather than negated.
                returnFit.gamma = -input.gamma;
                returnFit.lambda = -input.lambda;
                returnFit.rotX = returnFit.rotY = returnFit.rotZ = 0;
                return returnFit;
            }

            /// <summary>
            /// Makes a copy of the instance.
            /// </summary>
            /// <returns>A new instance.</returns>
            public Fit Clone()
            {
                // dx and origin are copied entry by entry and the skew is cloned, so later writes
                // to the copy's translation, origin or skew leave the source untouched.
                var returnFit = new Fit();
                for (int i = 0; i < 3; ++i)
                {
                    returnFit.dx[i] = dx[i];
                    returnFit.origin[i] = origin[i];
                }

                returnFit.rotX = rotX;
                returnFit.rotY = rotY;
                returnFit.rotZ = rotZ;
                returnFit.gamma = gamma;
                returnFit.lambda = lambda;
                returnFit.matchMSE = matchMSE;
                // MatchMSE is copied too, so a clone reports the same error until it is reset.
                returnFit.skew = skew.Clone();
                return returnFit;
            }
            #endregion

            #region Public Methods

            /// <summary>
            /// Initializes the skew.
            /// </summary>
            public void InitializeSkew()
            {
                // Each call multiplies the skew by exp(lambda) again, so calling it twice applies
                // the scaling twice.
                skew = skew * Math.Exp(lambda);
            }

            /// <summary>
            /// Sets the initial estimate.
            /// </summary>
            /// <param name="sizeX">Size X.</param>
            /// <param name="sizeY">Size Y.</param>
            /// <param name="sizeZ">Size Z.</param>
            public void SetInitalEstimate(int sizeX, int sizeY, int sizeZ)
            {
                // set origin to center of current volume
                origin[0] = (sizeX - 1) / 2;
                // (size − 1) / 2 is integer division before the result is stored: 512 gives 255,
                // not 255.5.
                origin[1] = (sizeY - 1) / 2;
                origin[2] = (sizeZ - 1) / 2;
                dx[0] = 0;
                dx[1] = 0;
                dx[2] = 0;

                skew.SetIdentity();
                // Skew becomes identity and every scalar, MatchMSE included, becomes zero, so the
                // fit is the identity transform about the volume center.
                gamma = rotX = rotY = rotZ = lambda = MatchMSE = 0;
            }

            /// <summary>
            /// Downscales the fit (assuming a same size transformation).
            /// </summary>
            /// <param name="factor">The factor.</param>
            public void Downscale(double factor)
            {
                // Only translation and origin are lengths; skew, angles, lambda and gamma are
                // unchanged. Factor 2 turns dx 10 into 5, and a factor of 0 gives infinities.
                for (int p = 0; p < 3; p++)
                {
                    dx[p] = dx[p] / factor;
                    origin[p] = origin[p] / factor;
                }
            }

            /// <summary>
            /// Upscales the fit (assuming a same size transformation).
            /// </summary>
            /// <param name="factor">The factor.</param>
            public void Upscale(double factor)
            {
                // The reverse of Downscale: factor 2 turns dx 5 back into 10; skew and angles are
                // left as they are.
                for (int p = 0; p < 3; p++)
                {
                    dx[p] = dx[p] * factor;
                    origin[p] = origin[p] * factor;
                }
            }

            /// <summary>
            /// Converts the origin of the fit.
            /// </summary>
            /// <param name="orgX">X component.</param>
            /// <param name="orgY">Y component</param>
            /// <param name="orgZ">Z component.</param>
            public void ConvertOrigin(double orgX, double orgY, double orgZ)
            {
                // Re-expresses the translation for a new origin so the transform stays the same:
                // in total dx' = dx + (S − I)(oldOrigin − newOrigin). With S = 2I, dx = 0, old
                // origin (10,0,0) and new origin 0, dx becomes (10,0,0).
                var oldOrigin = new double[3];
                var asOrigin = new double[3];
                var newOrigin = new[] { orgX, orgY, orgZ };
                for (int i = 0; i < 3; i++)
                {
                    asOrigin[i] = origin[i];
                    oldOrigin[i] = asOrigin[i];
                }

                // Calculate operator to be applied after translation
                // M(a)(x+dx)+o = M(a)x+o => s = M(a)dx - o + M(a)o
                // dx = dx - o
                for (int i = 0; i < 3; i++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        // First half: folds the old origin into dx as S·o − o, and needs the old
                        // origin copied before it is overwritten below.
                        dx[i] = dx[i] + (skew[i, j] * oldOrigin[j]);
                    }

                    dx[i] = dx[i] - oldOrigin[i];
                }

                for (int i = 0; i < 3; i++)
                {
                    origin[i] = newOrigin[i];
                    asOrigin[i] = origin[i];
                }

                // Calculate operator to be applied before translation
                // M(a)(x+o)+dx = M(a)x+dx => dx = dx - M(a)o
                for (int i = 0; i < 3; i++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        // Second half: removes the new origin as S·o − o, using the updated
                        // origin.
                        dx[i] = dx[i] - (skew[i, j] * asOrigin[j]);
                    }

                    dx[i] = dx[i] + asOrigin[i];
                }
            }

            /// <summary>
            /// Converts rotation angles (stored in this.rot) into euler transformation (stored in this.skew)
            /// </summary>
            public void EulerRotation()
            {
                // Builds one rotation matrix per axis from the stored radians and replaces the
                // skew with Rx·Ry·Rz, discarding any previous skew or scaling.
                var skewX = new Matrix(3, 3, true);
                var skewY = new Matrix(3, 3, true);
                var skewZ = new Matrix(3, 3, true);

                skewX[1, 1] = skewX[2, 2] = Math.Cos(rotX);
                skewX[1, 2] = -(skewX[2, 1] = Math.Sin(rotX));
                skewY[0, 0] = skewY[2, 2] = Math.Cos(rotY);
                skewY[2, 0] = -(skewY[0, 2] = Math.Sin(rotY));
                skewZ[0, 0] = skewZ[1, 1] = Math.Cos(rotZ);
                skewZ[0, 1] = -(skewZ[1, 0] = Math.Sin(rotZ));
                // The product order fixes the axis order; swapping the factors gives a different
                // rotation for the same angles.
                skew = skewX * skewY * skewZ;
            }

            /// <summary>
            /// Gets the transform matrix.
            /// </summary>
            /// <param name="zeroOrigin">if set to <c>true</c> [zero origin].</param>
            /// <returns>transformation matrix</returns>
            public Matrix GetTransformMatrix(bool zeroOrigin)
            {
                // Defaults to negated translations.
                return GetTransformMatrix(true, zeroOrigin);
            }

            /// <summary>
            /// Gets the transform matrix.
            /// </summary>
            /// <param name="invTranslations">if set to <c>true</c> [inverse translations].</param>
            /// <param name="zeroOrigin">if set to <c>true</c> [zero origin].</param>
            /// <returns>transformation matrix</returns>
            public Matrix GetTransformMatrix(bool invTranslations, bool zeroOrigin)
            {
                // 3×4 matrix [skew | ±dx]; invTranslations chooses −dx or dx for the fourth
                // column.
                var m = new Matrix(3, 4);

                for (int i = 0; i < 3; i++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        m[i, j] = skew[i, j];
                    }

                    m[i, 3] = invTranslations ? -dx[i] : dx[i];
                }

                // With zeroOrigin, the matrix is passed through GetOriginTransform with the fit
                // origin given as both arguments.
                if (zeroOrigin)
                {
                    double[,] originVector = new[,] { { origin[0] }, { origin[1] }, { origin[2] } };
                    m = m.GetOriginTransform((Matrix)originVector, (Matrix)originVector);
                }

                return m;
            }

            /// <summary>
            /// Resets this instance.
            /// </summary>
            public void Reset()
            {
                // Origin (0 − 1) / 2 truncates to 0 in C#, so a reset fit has a zero origin and an
                // identity skew.
                SetInitalEstimate(0, 0, 0);
            }

            /// <summary>
            /// Writes the current fit to the debug pane.
            /// </summary>
            public void DebugPrint()
            {
                // Each shift is printed only when nonzero, and the line break follows only if at
                // least one shift was printed.
                if (dx[0] != 0)
                {
                    DebugTracer.Write(string.Format("ShiftX = {0:g4} ", dx[0]));
                }

                if (dx[1] != 0)
                {
                    DebugTracer.Write(string.Format("ShiftY = {0:g4} ", dx[1]));
                }

                if (dx[2] != 0)
                {
                    DebugTracer.Write(string.Format("ShiftZ = {0:g4} ", dx[2]));
                }

                if (dx[0] != 0 || dx[1] != 0 || dx[2] != 0)
                {
                    DebugTracer.Write("\n");
                }

                // The skew rows are always printed, with two significant digits.
                DebugTracer.WriteLine("A11 = {0:g2}, A12 = {1:g2}, A13 = {2:g2}\n", skew[0, 0], skew[0, 1], skew[0, 2]);
                DebugTracer.WriteLine("A21 = {0:g2}, A22 = {1:g2}, A23 = {2:g2}\n", skew[1, 0], skew[1, 1], skew[1, 2]);
                DebugTracer.WriteLine("A31 = {0:g2}, A32 = {1:g2}, A33 = {2:g2}\n", skew[2, 0], skew[2, 1], skew[2, 2]);

                if (rotX != 0 || rotY != 0 || rotZ != 0)
                {
                    // Radians are converted to degrees for output.
                    DebugTracer.WriteLine("RotX = {0:g2}, RotY = {1:g2}, RotZ = {2:g2}\n", rotX * (360.0 / (2 * System.Math.PI)), rotY * (360.0 / (2 * System.Math.PI)), rotZ * (360.0 / (2 * System.Math.PI)));
                }

                if (lambda != 0 || gamma != 0)
                {
                    // Prints exp(lambda) as IsoScale and exp(gamma) as Contrast, matching how
                    // lambda scales the skew in GetFitEstimate.
                    DebugTracer.WriteLine("IsoScale = {0:g2}, Contrast = {1:g2}\n", Math.Exp(lambda), Math.Exp(gamma));
                }

                if (MatchMSE != 0)
                {
                    // MatchMSE holds a squared error, so its square root is printed as RMSE.
                    DebugTracer.WriteLine("RMSE = {0}\n", System.Math.Sqrt(MatchMSE));
                }

                DebugTracer.WriteLine("\n");
            }

            /// <summary>
            /// Check the intersection of two volumes based on transformation matrix.
            /// </summary>
            /// <returns>True, if volumes intersect.</returns>
            public bool CheckDataIntersection()
            {
                // Twice the origin serves as the volume size: an origin of 255 gives 510, which
                // the static method reduces to 509 per axis.
                return RegistrationHelper.CheckDataIntersection(origin * 2, GetTransformMatrix(true));
            }

            #endregion
        }

        /// <summary>
        /// As assemble pyramid.
        /// </summary>
        internal sealed class AssemblePyramid : Pyramid
        {
            /// <summary>
            /// Dirty handling is switched off for this pyramid.
            /// </summary>
            public AssemblePyramid()
            {
                this.UseDirtyHandling = false;
            }

            /// <summary>
            /// Gets or sets the input image accessor.
            /// </summary>
            /// <value>The input.</value>
            public new ImageAccessor Input { get; set; }

            /// <summary>
            /// Gets or sets the output accessor.
            /// </summary>
            /// <value>The output.</value>
            public new ImageAccessorCollection Output { get; set; }

            /// <summary>
            /// Gets or sets the number of levels.
            /// </summary>
            /// <value>The levels.</value>
            public new int Levels { get; set; }

            /// <summary>
            /// Repeats the subblock-count check from GetPyramid, then swaps the accessor input for
            /// a document, because the new Input, Output and Levels hide the base members of those
            /// names.
            /// </summary>
            protected override void PreExecuteOverride()
            {
                int totalBoundsCount = 1;
                var imageBounds = Input.Bounds;
                foreach (ImageDimension dim in imageBounds.GetContainedDimensions(false, true))
                {
                    totalBoundsCount *= imageBounds.GetSize(dim);
                }

                var subBlocks = Input.GetSubBlocks(imageBounds, 1.0, 1e-5);
                if (totalBoundsCount != subBlocks.Count)
                {
                    throw new ImageProcessingException("Unexpected, subblocks dont match bounds");
                }

                var document = new ImageDocument();
                document.SubBlocks.Add(subBlocks);

                document.RecalculateBounds();
                document.RaiseDataChanged();

                // The base properties must be set before base.PreExecuteOverride runs, since it
                // works on base.Input, base.Output and base.Levels.
                base.Input = document;
                base.Output = new ImageDocument();
                // As in GetPyramid, Levels includes full resolution, so the base gets one fewer
                // downscaled level.
                base.Levels = this.Levels - 1;
                base.PreExecuteOverride();
            }

            /// <summary>
            /// Output is rebuilt on every run, so results from an earlier execution are not carried
            /// over.
            /// </summary>
            protected override void ExecuteCore()
            {
                this.Output = new ImageAccessorCollection();

                // With fewer than one downscaled level, only the original is returned and the base
                // pyramid does not run.
                if (base.Levels < 1)
                {
                    this.Output.Add(new ImageAccessor(Input.GetSubBlocks(), Input.Bounds));
                    return;
                }

                base.ExecuteCore();
            }

            /// <summary>
            /// base.PostExecuteOverride runs first; the regrouping below depends on the finished
            /// base output document.
            /// </summary>
            protected override void PostExecuteOverride()
            {
                base.PostExecuteOverride();

                // The early return avoids adding the original a second time, since ExecuteCore
                // already filled Output for this case.
                if (base.Levels < 1)
                {
                    return;
                }

                // The smallest subblock size marks the coarsest level, as in GetPyramid.
                var document = base.Output as ImageDocument;
                var finalSizeX = Int32.MaxValue;
                var finalSizeY = Int32.MaxValue;
                foreach (ImageSubBlock subBlock in document.SubBlocks)
                {
                    finalSizeX = Math.Min(finalSizeX, subBlock.Bounds.SizeX);
                    finalSizeY = Math.Min(finalSizeY, subBlock.Bounds.SizeY);
                }

                document.RecalculateBounds();
                document.RaiseDataChanged();

                // Collects coarsest first by exact size, doubling each pass; a pass with no exact
                // match adds nothing.
                for (int i = 0; i < base.Levels; i++)
                {
                    var bounds = new SubsetBounds();
                    var levelSubBlocks = new ImageSubBlockCollection();
                    foreach (ImageSubBlock subBlock in document.SubBlocks)
                    {
                        if (finalSizeX == subBlock.Bounds.SizeX && finalSizeY == subBlock.Bounds.SizeY)
                        {
                            levelSubBlocks.Add(subBlock);
                            bounds.Union(subBlock.Bounds);
                        }
                    }

                    if (levelSubBlocks.Count > 0)
                    {
                        this.Output.Add(new ImageAccessor(levelSubBlocks, bounds));
                    }

                    finalSizeX <<= 1;
                    finalSizeY <<= 1;
                }

                // The full-resolution input is always appended last.
                this.Output.Add(new ImageAccessor(Input.GetSubBlocks(), Input.Bounds));

                // Ensure we're in-place to the input
                foreach (var set in Output)
                {
                    // Each accessor is tied to the input's container, as GetPyramid does.
                    set.SetContainerImageReference(Input.Container);
                }
            }
        }
    }
}
