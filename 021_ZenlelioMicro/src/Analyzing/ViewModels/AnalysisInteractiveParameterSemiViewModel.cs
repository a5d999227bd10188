/*
 * Runs semi-automatic segmentation at the pixel the user left-clicks in the image viewer. Activate
 * and Deactivate attach and detach the mouse handler. On a click, the handler checks the point
 * against the image size and requires a selected regions set and region class. It then shifts the
 * point from image coordinates into ROI coordinates and passes it to the segmentation call.
 * Finally it refreshes the undo stack, the region count and the region display.
 */
using System.Windows;
using System.Windows.Input;
using Zenlelio.Micro.Analyzing.Apl;
using Zenlelio.Micro.Analyzing.Measurement;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.ViewModels;
using Zenlelio.Micro.ViewModels;

namespace Zenlelio.Micro.Analyzing.ViewModels
{
    public class AnalysisInteractiveParameterSemiViewModel: AnalysisInteractiveParameterViewModel
    {
        /// <summary>
        /// Removing the handler before adding it keeps a repeated Activate from registering it
        /// twice. Registering twice would run the segmentation twice per click.
        /// </summary>
        public override void Activate()
        {
            Viewer.MouseDown -=
                Viewer_MouseDownInteractive;
            Viewer.MouseDown +=
                Viewer_MouseDownInteractive;
        }

        public override void Deactivate()
        {
            Viewer.MouseDown -=
                Viewer_MouseDownInteractive;
        }

        private void Viewer_MouseDownInteractive(
            Point p,
            MouseButtonEventArgs e)
        {
            // Only a left press segments; other buttons and releases pass through untouched.
            if (e.LeftButton != MouseButtonState.Pressed)
                return;

            // Segmentation happens only in Navigate, Selection or None mode, so drawing modes keep
            // their own click handling.
            switch (Viewer.OperationMode)
            {
                // Navigate
                case Imaging.View.ViewOperationModes.Navigate:
                case Imaging.View.ViewOperationModes.Select:
                case Imaging.View.ViewOperationModes.None:

                    {
                        SubsetBounds ib = Viewer.CurrentImageAccessor.Bounds;
                        // The bounds are cloned so that moving the origin to 0,0 does not alter
                        // the accessor's own bounds. The point is tested against a rectangle the
                        // size of the image placed at the origin. For example, with StartX 200 and
                        // SizeX 512, the test covers the image extent and not the absolute
                        // position 200 to 711.
                        SubsetBounds ib0 = ib.Clone();
                        ib0.StartX = 0;
                        ib0.StartY = 0;
                        if (!ib0.IntersectsWith(p))
                            return;

                        // Without a target regions set or a chosen class there is nothing to
                        // assign the new region to, so the click is ignored.
                        Regions2d regions = SelectedRegions;
                        if (regions == null)
                            return;

                        RegionClass rc = AnalyzerData.ImageAnalysisSetting.SelectedRegionClass;
                        if (rc == null)
                            return;

                        // Fractional viewer coordinates are truncated to whole pixels.
                        int pX = (int)p.X;
                        int pY = (int)p.Y;

                        if (Viewer == null)
                            return;

                        ImageAccessor image2d = Viewer.CurrentImageAccessor;

                        regions.SetImageSize(
                            image2d.Bounds.SizeX,
                            image2d.Bounds.SizeY);

                        // The click is moved into ROI coordinates. For example, a click at x 150
                        // with an ROI offset of 100 segments at x 50.
                        int ro_x = (int)AnalyzerData.Roi.ImageOffset.X;
                        int ro_y = (int)AnalyzerData.Roi.ImageOffset.Y;
                        pX -= ro_x;
                        pY -= ro_y;

                        // The analyzer works on the current image with a zero offset and an empty
                        // ROI. The ROI shift has already been applied to pX and pY.
                        Analyzer2dParameter analyzer2d = new Analyzer2dParameter();
                        analyzer2d.ImageOffset = new Point(0, 0);
                        analyzer2d.InputImageAccessor = Viewer.CurrentImageAccessor;
                        analyzer2d.RegionsCollection = RegionsCollection;
                        analyzer2d.Roi = System.Windows.Int32Rect.Empty;

                        AnalyzingFunction.SemiSegment(
    analyzer2d,
    pX,
    pY,
    AnalysisInteractiveParameter);

                    // After segmentation the undo state is pushed, listeners of the region count
                    // are notified, and the regions are redrawn.
                    ClassViewModel.PushUndoInteractive();

                    regions.RaiseCountChanged();
                    ClassViewModel.ShowRegions();

                    }
                    break;

            }
        }
    }
}
