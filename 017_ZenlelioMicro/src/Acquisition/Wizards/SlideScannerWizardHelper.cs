/*
 * Runs the blocking steps of a wizard on the UI thread without freezing it. Every wait goes
 * through the private WaitOnFinished, which puts a new ManualResetEvent into one of four static
 * fields and polls it every 10 ms while pumping the dispatcher. Device event handlers or the
 * Notify methods set that event, and the predicate passed in can also end the wait.
 * CancelAllOperations sets the shared Cancel flag and every event, and the flag stays set until
 * Initialize clears it. The Draw methods look up a named element on the annotation layer, create
 * it if none is found, and then update it, so calling them again moves or restyles the same
 * graphic.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.LM;
using CyriTix;
using System.IO;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Graphics;
using System.Drawing;
using System.Windows.Media;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Diagnostics;
using System.Windows.Controls;
using System.Windows;
using System.Threading;
using Zenlelio.Micro.Scripting;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Reflection;


namespace Zenlelio.Micro.Acquisition.Wizards
{
    /// <summary>
    /// All state is static, so only one wizard flow can use these helpers at a time; the stage and
    /// the slide loader even share a single wait event.
    /// </summary>
    internal static class SlideScannerWizardHelper
    {
        #region Private Fields        

        /// <summary>
        /// Set by the camera's snap-completed handler and taken, then cleared, by AquireImage.
        /// </summary>
        private static ImageDocument aquiredImage;

        /// <summary>
        /// Each event field is non-null only while WaitOnFinished is waiting on it; its finally
        /// block puts null back, so a later signal finds nothing to set.
        /// </summary>
        private static ManualResetEvent cameraEvent;
        private static ManualResetEvent finishedEvent;
        private static ManualResetEvent functionEvent;

        /// <summary>
        /// Read by Scanner_SlideLoaderSettled to tell whether the settled position counts from
        /// Slide1 (preview) or from LeftRow1 (scan), as 013's InteractiveFsm moves them.
        /// </summary>
        private static bool SlideLoaderMoveToPreview = false;
        /// <summary>
        /// Target as (Item1, Item2), stored before the move starts so the settled handler can check
        /// the arrival against it.
        /// </summary>
        private static Tuple<int, int> SlideLoaderTargetPos = new Tuple<int, int>(0, 0);

        private static ManualResetEvent stageEvent;

        /// <summary>
        /// Set only for the length of WaitOnFunctionFinished, so CancelAllOperations can cancel the
        /// function that is running.
        /// </summary>
        private static FunctionBase currentFunction;

        private static readonly ILog2 log = Zenlelio.Micro.Diagnostics.Log4NetWrapper.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Name of the most recent wait, shown in the error logged when a second wait starts while
        /// another is still open.
        /// </summary>
        private static string lastName = null;

        #endregion Private Fields



            #region Public Fields
        /// <summary>
        /// Volatile because the polling loops in Wait and WaitOnFinished read it while
        /// CancelAllOperations sets it. Once set it stays true until Initialize runs, and every new
        /// WaitOnFinished returns false at once until then.
        /// </summary>
        public volatile static bool Cancel = false;

        #endregion


        #region Internal Methods

        /// <summary>
        /// Returns the snapped image, or null when the wait timed out, was cancelled or no image
        /// arrived. The image is marked modified so views redraw it.
        /// </summary>
        internal static ImageDocument AquireImage([NotNull] Camera camera)
        {
            CameraFunction snap = camera.CreateAcquisitionFunction();
            
            // Removing the handler before adding it keeps it from being attached twice when an
            // earlier call left it registered.
            camera.AcquireSnapImageCompleted -= Camera_AcquireSnapImageCompleted;
            camera.AcquireSnapImageCompleted += Camera_AcquireSnapImageCompleted;
            snap.ExecuteAsync();

            // The timeout in seconds is ExposureTime / 1000 * 2.5, with at least 15. For example,
            // 20000 gives 50 s and 4000 gives 10, which is raised to 15.
            WaitOnFinished("acquire image", ref cameraEvent, (int)Math.Max(camera.ExposureTime / 1000.0 * 2.5, 15), null);


            // The handler is detached right away, so a late snap cannot overwrite aquiredImage
            // after this call has returned.
            camera.AcquireSnapImageCompleted -= Camera_AcquireSnapImageCompleted;

            // The field is cleared after it is read, so a later call that times out returns null
            // rather than this image.
            var aquired = aquiredImage;
            aquiredImage = null;
            if (aquired != null)
            {
                aquired.SetModified();
            }

            DispatcherHelper.DoEvents();
            return aquired;
        }

        /// <summary>
        /// If an operation is running, cancels the running operation. This can take some seconds
        /// </summary>
        internal static void CancelAllOperations()
        {
            // The flag is set before the events, so polling loops woken by the events see the
            // cancel and leave instead of waiting again.
            Cancel = true;
            DispatcherHelper.DoEvents();

            // Exceptions from cancelling the function or from setting an event are swallowed, so
            // every event still gets its chance to be released and the log line is still written.
            try
            {
                if (currentFunction != null)
                {
                    currentFunction.Cancel();


                }

                // Setting an event releases whichever WaitOnFinished is polling it; events that
                // are null have no wait open.
                if (finishedEvent != null)
                    finishedEvent.Set();
                if (cameraEvent != null)
                    cameraEvent.Set();
                if (stageEvent != null)
                    stageEvent.Set();
                if (functionEvent != null)
                    functionEvent.Set();

            }
            catch
            {
            }
            DispatcherHelper.DoEvents();
            log.Info("All operations are canceled");
        }

        /// <summary>
        /// Looking in given paths. If a path is only a foldername and does not be rooted (e.g. "folder")
        /// all Drives are searched if folder of the requirend name exist
        /// </summary>
        /// <param name="folders"></param>
        /// <returns>folder path is rooted (<see cref="Path.IsPathRooted(string)"/>). If no folder was found, string empty is returned</returns>
        internal static string FindFolderFromMedia(params string[] folders)
        {
            string tryPath;
            // Folders are tried in argument order, and for each one the drives in DriveInfo order;
            // the first directory that exists is returned.
            foreach (string folder in folders)
            {
                // A rooted path is returned as it is when it exists. If it does not exist, the
                // loop still goes on to the drive search for it.
                if (Path.IsPathRooted(folder))
                    if (Directory.Exists(folder))
                    {
                        return folder;
                    }
                // Only CD-ROM and removable drives are searched, so a bare folder name on a fixed
                // disk is never found.
                foreach (DriveInfo drive in DriveInfo.GetDrives())
                    if (drive.DriveType == DriveType.CDRom || drive.DriveType == DriveType.Removable)
                    {
                        tryPath = Path.Combine(drive.Name, folder);
                        if (Directory.Exists(tryPath))
                        {
                            return tryPath;
                        }
                    }
            }
            // The caller must check for an empty string; no exception is thrown when nothing is
            // found.
            return string.Empty;
        }

        internal static void Initialize()
        {
            // Must be called before a new run after CancelAllOperations, or every wait returns at
            // once.
            Cancel = false;
        }

        internal static void LazyDoEvents()
        {
            DispatcherHelper.DoEvents();
        }

        /// <summary>
        /// Writes a status prefix and a message as two named text elements. Repeated calls
        /// overwrite both in place rather than stacking new text.
        /// </summary>
        internal static void MessageToImage(ImageDocument image, string message, MessageType type = MessageType.Info)
        {
            if (image != null)
            {
                string mes;
                var size = image.SubBlocks.Bounds.SizeX;
                // The font scales with image width: 1600 px gives 30, and 3200 px gives 60.
                int fontSize = size * 30 / 1600;
                var forGCol = System.Windows.Media.Brushes.Lime;
                var backGCol = System.Windows.Media.Brushes.Transparent;
                // The type picks the prefix text and its colours. Info writes spaces over the
                // prefix box, which clears an earlier status word.
                switch (type)
                {
                    case MessageType.Info:
                        mes = "           ";
                        DrawText(image, "StatusToImage", 0, 0, fontSize, forGCol, System.Windows.Media.Brushes.Transparent, mes);
                        break;
                    case MessageType.TestOK:
                        mes = "Step  OK : ";
                        DrawText(image, "StatusToImage", 0, 0, fontSize, System.Windows.Media.Brushes.Blue, System.Windows.Media.Brushes.LimeGreen, mes);
                        break;
                    case MessageType.TestNotOk:
                        mes = "Step Not OK : ";
                        DrawText(image, "StatusToImage", 0, 0, fontSize, System.Windows.Media.Brushes.Blue, System.Windows.Media.Brushes.Red, mes);
                        break;
                    case MessageType.Start:
                        mes = "Start : ";
                        DrawText(image, "StatusToImage", 0, 0, fontSize, forGCol, System.Windows.Media.Brushes.WhiteSmoke, mes);
                        break;
                    default:
                        break;
                }


                // The message is placed at a fixed x of 260 px, whatever the font size.
                DrawText(image, "MessageToImage", 260, 0, fontSize, forGCol, backGCol, message);
                // Wait(0) runs one dispatcher pass so the annotation shows before the caller
                // goes on.
                Wait(0);
            }
        }

        /// <summary>
        /// Moves the stage only when the target is farther from the current position than the
        /// allowed deviation; otherwise it just pumps the dispatcher. The target is clamped to the
        /// configured limits first. For example, x = 120000 with MaxPositionX = 110000 moves to
        /// 110000.
        /// </summary>
        internal static void MoveAbs([NotNull] Stage stage, double xPosition, double yPosition, bool async = false)
        {
            if ((Math.Abs(xPosition - stage.PositionX) > stage.Configuration.MaxDeviationX) ||
             Math.Abs(yPosition - stage.PositionY) > stage.Configuration.MaxDeviationY)
            {
                // Correction
                if (xPosition > stage.Configuration.MaxPositionX)
                    xPosition = stage.Configuration.MaxPositionX;

                if (xPosition < stage.Configuration.MinPositionX)
                    xPosition = stage.Configuration.MinPositionX;

                if (yPosition > stage.Configuration.MaxPositionY)
                    yPosition = stage.Configuration.MaxPositionY;


                if (yPosition < stage.Configuration.MinPositionY)
                    yPosition = stage.Configuration.MinPositionY;


                // Both axes are set before Apply, so the stage receives them as one move.
                stage.PositionX = xPosition;
                stage.PositionY = yPosition;
                // The settled handler sets stageEvent, which is the event WaitOnStage is polling.
                stage.ActualPositionSettled -= Stage_ActualPositionSettled;
                stage.ActualPositionSettled += Stage_ActualPositionSettled;
                stage.Apply();

                // With async the handler is detached right after Apply, so the settled event is
                // not awaited; only the 300 ms pause below follows.
                if (!async)
                    WaitOnStage(stage, xPosition, yPosition, 30);

                if (stage != null)
                    stage.ActualPositionSettled -= Stage_ActualPositionSettled;

                // Reads the real position back from the device so later deviation checks compare
                // against the true place.
                stage.ResynchronizeActualParameters();

                Wait(300);
            }

            DispatcherHelper.DoEvents();
        }   
              

        /// <summary>
        /// Moves the slide loader to a (slot, tray) pair in preview or scan position and, unless
        /// async, waits up to 40 s for it to arrive. The target is stored first so the settled
        /// handler can check against it.
        /// </summary>
        internal static void MoveSlideLoader([NotNull] SlideScanner scanner, Tuple<int, int> pos, bool previewPosition, bool async = false)
        {
            // If position was already with no error it will not change the nummerical error value - so move to new position before
            SlideLoaderTargetPos = pos;
            SlideLoaderMoveToPreview = previewPosition;

            int slot = pos.Item1;
            int tray = pos.Item2;


            // A zero or negative value in either part means no move; the method returns after one
            // dispatcher pass.
            if (slot <= 0 || tray <= 0)
            {
                Wait(0);
                return;
            }


            // The current position is rebuilt the same way the settled handler and the wait
            // predicate do it: 1 plus the offset from Slide1 (preview) or LeftRow1 (scan). For example,
            // a position two steps past LeftRow1 gives 3.
            int actualTray = ScanManager.Instance.SlideScanner.ActualSlotNumberOfLoadedTray;
            int actSlot = 1 + (int)ScanManager.Instance.SlideScanner.ActualSlideScannerPosition
                            - (previewPosition ? (int)SlideScannerPositions.Slide1 : (int)SlideScannerPositions.LeftRow1);


            // Already at the target: no move is issued, which also means no settled event would
            // arrive to end a wait.
            if (slot == actualTray && tray == actSlot)
            {
                Wait(0);
                return;
            }

            // The handler is attached only when the call will wait; in async mode nothing signals
            // stageEvent.
            if (!async)
            {
                scanner.ActualSlideScannerPositionSettled -= Scanner_SlideLoaderSettled;
                scanner.ActualSlideScannerPositionSettled += Scanner_SlideLoaderSettled;
            }

            if (previewPosition)
                ScanManager.Instance.InteractiveMoveToPreview(slot, tray);
            else
                ScanManager.Instance.InteractiveMoveToScan(slot, tray);

            if (!async)
            {
                // Waits on stageEvent, the same event the stage uses, so a stage wait and a loader
                // wait cannot overlap.
                WaitOnSlideLoader(scanner, pos, previewPosition, 40);

                scanner.ActualSlideScannerPositionSettled -= Scanner_SlideLoaderSettled;
            }
        }

        /// <summary>
        /// The three Notify methods release the matching wait if one is open and do nothing
        /// otherwise.
        /// </summary>
        internal static void NotifyCameraFinished()
        {
            NotifyFinished(cameraEvent);
        }

        internal static void NotifyFinished()
        {
            NotifyFinished(finishedEvent);
        }

        internal static void NotifyFunctionFinished()
        {
            NotifyFinished(functionEvent);
        }       

        /// <summary>
        /// Clears every element on the annotation layer, including the status text and the
        /// cross-hair lines, so the Draw methods will create them again on their next call.
        /// </summary>
        internal static void RemoveAllAnnotations(ImageDocument image)
        {
            if (image != null)
            {
                GraphicLayer layeract = image.Metadata.Layers.EnsureLayer(GraphicLayerUsage.Annotation);
                layeract.Elements.Clear();
            }
        }

        /// <summary>
        /// Unlike RemoveAllAnnotations, this uses FindName, so it never adds an annotation layer
        /// and does nothing when the image has none.
        /// </summary>
        internal static void RemoveAnnotatoins(ImageDocument image, params string[] names)
        {
            if (image != null)
            {
                GraphicLayer layeract = image.Metadata.Layers.FindName(GraphicLayerUsage.Annotation.ToString());
                if (layeract != null)
                {
                    GraphicElement ge;
                    foreach (var ni in names)
                    {
                        ge = layeract.Elements.FindName(ni);
                        layeract.Elements.Remove(ge);
                    }

                }
            }
        }

        /// <summary>
        /// Waits without blocking the UI by pumping the dispatcher in a busy loop. msec = 0 still
        /// runs one pass, and a set Cancel flag ends the wait early.
        /// </summary>
        internal static void Wait(int msec = 0)
        {
            DateTime t0 = DateTime.UtcNow;
            Thread.Sleep(0);

            TimeSpan time;
            // Thread.Sleep(0) gives up the rest of the time slice on every pass, but the loop
            // keeps a core busy for the whole wait.
            do
            {
                DispatcherHelper.DoEvents();
                Thread.Sleep(0);
                time = DateTime.UtcNow - t0;
            } while (time.TotalMilliseconds < msec && !Cancel);

        }

        /// <summary>
        /// Waits on cameraEvent, which NotifyCameraFinished or a snap-completed event sets.
        /// </summary>
        internal static bool WaitOnCameraFinished(string name, int timeoutSeconds)
        {
            return WaitOnFinished(name, ref cameraEvent, timeoutSeconds);
        }

        internal static bool WaitOnFinished(string name, int timeoutSeconds, Func<bool> predicate = null)
        {
            return WaitOnFinished(name, ref finishedEvent, timeoutSeconds, predicate);
        }

        /// <summary>
        /// Registers the function so CancelAllOperations can call its Cancel. The reference is
        /// dropped as soon as the wait ends, whatever the result.
        /// </summary>
        internal static bool WaitOnFunctionFinished(string name, FunctionBase func, int timeoutSeconds)
        {
            currentFunction = func;
            bool res = WaitOnFinished(name, ref functionEvent, timeoutSeconds);
            currentFunction = null;
            return res;
        }

        /// <summary>
        /// Draw horizontal cross hair line in <paramref name="image"/> centered at <paramref name="xCenter"/> pixel
        /// </summary>
        /// <param name="image"></param>
        /// <param name="name"></param>
        /// <param name="xCenter">pixel in image</param>
        /// <param name="yCenter">pixel in image</param>
        /// <param name="len">cross line length in pixels in image</param>
        /// <param name="col">color</param>
        /// <param name="thickness">line thickness</param>
        /// <returns></returns>
        internal static LineGraphics DrawCenterX([NotNull] ImageDocument image, string name, double xCenter, double yCenter, double len, System.Windows.Media.SolidColorBrush col, int thickness)
        {
            GraphicLayer layerElements = image.Metadata.Layers.EnsureLayer(GraphicLayerUsage.Annotation);
            // The line is found under the fixed name "LineX"; if none is found, a new line is
            // built with the given name and added to the layer.
            LineGraphics le = layerElements.Elements.FindName("LineX") as LineGraphics;
            if (le == null)
            {
                le = new LineGraphics()
                {
                    Name = name,
                    Stroke = col,
                    LineDrawStyle = LineDrawStyle.Solid,
                    IsAnnotationVisible = true,
                    FontSize = 18,
                    IsMeasurementVisible = false,
                    EditFlags = 0,
                };
                le.EnableAndReturnCustomText(true);
                layerElements.Elements.Add(le);
            }
            // The horizontal line runs len/2 to each side of the centre. For example, xCenter 500
            // and len 100 give x from 450 to 550 at y = yCenter.
            le.CenterX = xCenter;
            le.CenterY = yCenter;
            le.X1 = xCenter - len / 2;
            le.Y1 = yCenter;
            le.X2 = xCenter + len / 2;
            le.Y2 = yCenter;
            le.StrokeThickness = thickness;

            return le;
        }

        /// <summary>
        /// Draw vertical cross hair line in <paramref name="image"/> centered at <paramref name="yCenter"/> pixel
        /// </summary>
        /// <param name="image"></param>
        /// <param name="name"></param>
        /// <param name="xCenter">pixel in image</param>
        /// <param name="yCenter">pixel in image</param>
        /// <param name="len">cross line length in pixels in image</param>
        /// <param name="col">color</param>
        /// <param name="thickness">line thickness</param>
        /// <returns></returns>
        internal static LineGraphics DrawCenterY([NotNull] ImageDocument image, string name, double xCenter, double yCenter, double len, System.Windows.Media.SolidColorBrush col, int thickness)
        {
            GraphicLayer layerElements = image.Metadata.Layers.EnsureLayer(GraphicLayerUsage.Annotation);
            LineGraphics le = layerElements.Elements.FindName("LineY") as LineGraphics;
            if (le == null)
            {
                le = new LineGraphics()
                {
                    Name = name,
                    Stroke = col,
                    LineDrawStyle = LineDrawStyle.Solid,
                    IsAnnotationVisible = true,
                    FontSize = 18,
                    EditFlags = 0,
                };
                le.EnableAndReturnCustomText(true);
                layerElements.Elements.Add(le);
            }
            le.CenterX = xCenter;
            le.CenterY = yCenter;
            // Vertical counterpart of DrawCenterX: the line runs from yCenter - len/2 to yCenter +
            // len/2 at x = xCenter.
            le.X1 = xCenter;
            le.Y1 = yCenter - len / 2;
            le.X2 = xCenter;
            le.Y2 = yCenter + len / 2;
            le.StrokeThickness = thickness;
            le.IsMeasurementVisible = false;

            return le;
        }

        /// <summary>
        /// Draws a circle whose diameter is the larger of width and height around a centre given in pixels. The name, style,
        /// thickness and fill are fixed when it is first created.
        /// </summary>
        internal static CircleGraphics DrawCircle([NotNull] ImageDocument image, string name,
            double xCenterPix, double yCenterPix,
            double width, double height,
            bool filled, System.Windows.Media.SolidColorBrush col, LineDrawStyle line, int thick)
        {
            GraphicLayer layerElements = image.Metadata.Layers.EnsureLayer(GraphicLayerUsage.Annotation);
            CircleGraphics ell = layerElements.Elements.FindName(name) as CircleGraphics;
            if (ell == null)
            {
                ell = new CircleGraphics()
                    {
                        Name = name,
                        IsAnnotationVisible = true,
                        FontSize = 24,
                        LineDrawStyle = line,
                        IsRadiusVisible = false,
                        IsDisplayIdVisible = false,
                        IsMovingEnabled = false,
                        StrokeThickness = thick,
                        IsDiameterVisible = false,
                        IsMeasurementVisible = false,
                        EditFlags = 0,
                    };
                ell.IsRadiusVisible = false;
                ell.CanMeasureEnable = false;
                ell.EnableAndReturnCustomText(false);

                // The fill is chosen only at creation and is always Lime; later calls with a
                // different filled value or colour leave it as it is.
                if (filled)
                {
                    ell.FillStyle = FillStyle.Solid;
                    ell.Fill = System.Windows.Media.Brushes.Lime;
                }
                layerElements.Elements.Add(ell);
            }
            // Stroke colour, size and centre are updated on every call, so one named circle can be
            // moved and recoloured.
            ell.Stroke = col;
            ell.Radius = Math.Max(width, height) / 2;
            ell.CenterX = xCenterPix;
            ell.CenterY = yCenterPix;

            ell.SetModified();
            layerElements.SetModified();
            image.SetModified();
            return ell;
        }


        /// <summary>
        /// Draw line in <paramref name="image"/>. Positions are in image pixels.
        /// </summary>
        /// <param name="image"></param>
        /// <param name="name"></param>
        /// <param name="xStart"></param>
        /// <param name="yStart"></param>
        /// <param name="xEnd"></param>
        /// <param name="yEnd"></param>
        /// <param name="text"><see cref="GraphicElement.CustomText"/></param>
        /// <param name="col"></param>
        /// <param name="fontSize"></param>
        /// <returns></returns>
        internal static LineGraphics DrawLine([NotNull] ImageDocument image, string name,
            double xStart, double yStart, double xEnd, double yEnd, double thick, string text, System.Windows.Media.SolidColorBrush col, double fontSize)
        {
            // Creates or reuses a named line; ends, thickness, colour and text are updated on
            // every call.
            GraphicLayer layerElements = image.Metadata.Layers.EnsureLayer(GraphicLayerUsage.Annotation);
            LineGraphics le = layerElements.Elements.FindName(name) as LineGraphics;
            if (le == null)
            {
                le = new LineGraphics()
                {
                    Name = name,
                    IsAnnotationVisible = true,
                    FontSize = fontSize,
                    LineDrawStyle = LineDrawStyle.Solid,
                    EditFlags = 0,
                };
                // Whether custom text is shown is decided only when the line is first made. A line
                // created with empty text keeps it off even if later calls pass text.
                le.EnableAndReturnCustomText(!string.IsNullOrWhiteSpace(text));
                le.CanMeasureEnable = false;
                layerElements.Elements.Add(le);
            }
            le.Stroke = col;
            le.X1 = xStart;
            le.Y1 = yStart;
            le.X2 = xEnd;
            le.Y2 = yEnd;
            le.StrokeThickness = thick;
            le.EnableAndReturnCustomText(true)?.TextFormat = text;


            le.SetModified();
            layerElements.SetModified();
            image.SetModified();
            return le;
        }

        internal static PolygonGraphics DrawPolygon([NotNull] ImageDocument image, string name,
            string text,
            System.Windows.Media.SolidColorBrush col, LineDrawStyle line, int thick)
        {
            // The stroke colour, thickness and font size are fixed at creation; later calls change
            // only the line style and the text.
            GraphicLayer layerElements = image.Metadata.Layers.EnsureLayer(GraphicLayerUsage.Annotation);
            PolygonGraphics pol = layerElements.Elements.FindName(name) as PolygonGraphics;
            if (pol == null)
            {
                pol = new PolygonGraphics()
                {
                    Stroke = col,
                    Name = name,
                    IsAnnotationVisible = true,
                    FontSize = 48,
                    StrokeThickness = thick,
                    CanMeasureEnable = false,
                    EditFlags = 0,
                };
                layerElements.Elements.Add(pol);
            }
            // Custom text is shown only when the text has characters other than white space.
            pol.LineDrawStyle = line;
            pol.EnableAndReturnCustomText(true)?.TextFormat = text;
            pol.EnableAndReturnCustomText(!string.IsNullOrWhiteSpace(text));

            pol.SetModified();
            layerElements.SetModified();
            image.SetModified();
            return pol;
        }
        /// <summary>
        /// Draw rectangle in <paramref name="image"/>. Positions and width and height are in image pixels.
        /// </summary>
        /// <param name="image"></param>
        /// <param name="name"></param>
        /// <param name="left">left position in <paramref name="image"/> pixels</param>
        /// <param name="top"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="text">Text in one line in a textbox. length of <paramref name="text"/> define the text box length</param>
        /// <param name="col"></param>
        /// <param name="line"></param>
        /// <param name="thick"></param>
        /// <returns></returns>
        internal static RectangleGraphics DrawRect([NotNull] ImageDocument image, string name,
            double left, double top, double width, double height,
            string text,
            System.Windows.Media.SolidColorBrush col, LineDrawStyle line, int thick)
        {
            // Like DrawPolygon, the colour and thickness come from the first call; position, size,
            // style and text are updated every time.
            GraphicLayer layerElements = image.Metadata.Layers.EnsureLayer(GraphicLayerUsage.Annotation);
            RectangleGraphics rec = layerElements.Elements.FindName(name) as RectangleGraphics;
            if (rec == null)
            {
                rec = new RectangleGraphics()
                {
                    Stroke = col,
                    Name = name,
                    IsAnnotationVisible = true,
                    FontSize = 48,
                    StrokeThickness = thick,
                    CanMeasureEnable = false,
                    EditFlags = 0,
                };
                layerElements.Elements.Add(rec);
            }
            // Left and top are the upper-left corner in image pixels, so the rectangle spans
            // left..left+width and top..top+height.
            rec.LineDrawStyle = line;
            rec.Left = left;
            rec.Top = top;
            rec.Width = width;
            rec.Height = height;
            rec.EnableAndReturnCustomText(true)?.TextFormat = text;
            rec.EnableAndReturnCustomText(!string.IsNullOrWhiteSpace(text));

            rec.SetModified();
            layerElements.SetModified();
            image.SetModified();
            return rec;
        }

        /// <summary>
        /// Show text as a one line text box at in <paramref name="image"/> at position <paramref name="xLeft"/>, <paramref name="yTop"/> with <paramref name="text"/>,
        /// with <paramref name="forGColor"/> and <paramref name="backGColor"/> and <paramref name="fSize"/> for the font size
        /// </summary>
        /// <param name="image"></param>
        /// <param name="name"></param>
        /// <param name="xLeft"></param>
        /// <param name="yTop"></param>
        /// <param name="fSize"></param>
        /// <param name="forGColor"></param>
        /// <param name="backGColor"></param>
        /// <param name="text"></param>
        /// <returns></returns>
        internal static TextGraphics DrawText([NotNull] ImageDocument image, string name,
            double xLeft, double yTop, double fSize,
            System.Windows.Media.SolidColorBrush forGColor,
            System.Windows.Media.SolidColorBrush backGColor, string text)
        {
            // Creates or reuses a named text box; colours, position, text and font size are all
            // updated on every call.
            GraphicLayer layerElements = image.Metadata.Layers.EnsureLayer(GraphicLayerUsage.Annotation);
            TextGraphics txt = layerElements.Elements.FindName(name) as TextGraphics;
            if (txt == null)
            {
                txt = new TextGraphics()
                {
                    Name = name,
                    IsAnnotationVisible = true,
                    FontSize = fSize,
                    LineDrawStyle = default(LineDrawStyle),
                    StrokeThickness = 1,
                    EditFlags = 0,
                };
                layerElements.Elements.Add(txt);
            }
            // A transparent background leaves only the glyphs visible, which MessageToImage uses
            // for the message itself.
            txt.Fill = backGColor;

            txt.Foreground = forGColor;
            txt.Left = xLeft;
            txt.Top = yTop;

            txt.Text = text;

            txt.FontSize = fSize;
            txt.SetModified();
            layerElements.SetModified();
            image.SetModified();
            return txt;

        }

        #endregion Internal Methods

        #region Private Methods

        /// <summary>
        /// Hands the snapped image to AquireImage through the static field, then releases the
        /// camera wait.
        /// </summary>
        private static void Camera_AcquireSnapImageCompleted(object sender, SingleImageEventArgs e)
        {
            aquiredImage = e.ImageDocument;
            NotifyFinished(cameraEvent);
        }

        /// <summary>
        /// Returns the zero-based slide index from LeftRow1 or Slide1, or -1 below both. Idle
        /// stands for reading the scanner's current position.
        /// </summary>
        private static int GetSlideNumber(SlideScannerPositions pos = SlideScannerPositions.Idle)
        {
            if (pos == SlideScannerPositions.Idle)
                pos = ScanManager.Instance.SlideScanner.ActualSlideScannerPosition;

            // The scan positions (LeftRow1 on) are numbered above the preview positions (Slide1 on),
            // so they are checked first. For example, a position three steps past LeftRow1 returns 3.
            if (pos >= SlideScannerPositions.LeftRow1)
                return pos - SlideScannerPositions.LeftRow1;
            if (pos >= SlideScannerPositions.Slide1)
                return pos - SlideScannerPositions.Slide1;
            return -1;
        }

        /// <summary>
        /// A null event means no wait is open, so the signal is dropped instead of being saved for
        /// later.
        /// </summary>
        private static void NotifyFinished(ManualResetEvent finished)
        {
            if (finished != null)
                finished.Set();
        }

        /// <summary>
        /// The scanner can report settling at an in-between position, so stageEvent is set only
        /// when the reported position matches the stored target.
        /// </summary>
        private static void Scanner_SlideLoaderSettled(object sender, EventArgs e)
        {
            log.Debug("SliderLoader reports finished " + e);

            int actualTray = ScanManager.Instance.SlideScanner.ActualSlotNumberOfLoadedTray;
            int actSlot = 1 + (int)ScanManager.Instance.SlideScanner.ActualSlideScannerPosition
                            - (SlideLoaderMoveToPreview ? (int)SlideScannerPositions.Slide1 : (int)SlideScannerPositions.LeftRow1);

            // Item1 is compared with the loaded tray's slot number and Item2 with the computed
            // position, in the same order MoveSlideLoader uses.
            bool ok = SlideLoaderTargetPos.Item1 == actualTray && SlideLoaderTargetPos.Item2 == actSlot;
            if (ok)
                NotifyFinished(stageEvent);
            else
                log.DebugFormat("SlideLoader wrong settled event at ({0}/{1})", actualTray, actSlot);
        }

        private static void Stage_ActualPositionSettled(object sender, EventArgs e)
        {

            NotifyFinished(stageEvent);
        }

        /// <summary>
        /// Polls the event passed by ref until it is set, the timeout runs out, Cancel is set, or
        /// the predicate returns true. The result is false only on a cancel before the start, a
        /// timeout, or a caught exception.
        /// </summary>
        private static bool WaitOnFinished(string name,
            ref ManualResetEvent finished, int timeoutSeconds, Func<bool> predicate = null)
        {
            if (Cancel)
            {
                log.Warn(string.Format("Futile try to move {0} a device while canceling", name));
                return false;
            }
            // A non-null field means another wait on the same event is still open; setting it
            // releases that wait before this one takes the field.
            if (finished != null)
            {
                finished.Set();
                string mes = string.Format("Can't wait for {0}! Already waiting on {1}", name, lastName ?? "device");
                log.Error(mes);
                Wait(0);
            }

            lastName = name;
            // The new event is written through ref into the static field, which lets the handlers
            // and CancelAllOperations reach it.
            finished = new ManualResetEvent(false);
            int timeoutMsec;
            // A timeout of zero or less means 60 s; for example, 30 gives 30000 ms.
            if (timeoutSeconds <= 0)
                timeoutMsec = 60000;
            else
                timeoutMsec = timeoutSeconds * 1000;

            finished.Reset();
            DateTime t0 = DateTime.UtcNow;
            TimeSpan ts = default(TimeSpan);
            try
            {
                // ts is updated only when WaitOne times out, so the check after the loop uses the
                // time of the last failed poll.
                while (finished != null && !finished.WaitOne(10) && (ts = DateTime.UtcNow - t0).TotalMilliseconds < timeoutMsec)
                {
                    DispatcherHelper.DoEvents();
                    if (Cancel)
                    {
                        log.Info(string.Format("{0} movement canceled", name ?? "device"));
                        break;
                    }
                    // The predicate is tried only after the first second, so a device that has not
                    // started moving is not mistaken for one that has arrived.
                    if (predicate != null && ts.TotalSeconds >= 1 && predicate())
                    {
                        log.Debug(string.Format("WaitOnFinished: predicate of {0} fires before event", name ?? "device"));
                        break;
                    }
                }
            }
            catch (Exception)
            {
                // Setting -1 makes any elapsed time, even zero, count as a timeout, so an
                // exception always leads to false.
                timeoutMsec = -1;
            }
            finally
            {
                // Clearing the field ensures that a signal arriving after the wait has ended finds
                // nothing to set.
                finished = null;
            }
            // A wait ended by the event, a cancel or the predicate returns true here.
            if (ts.TotalMilliseconds > timeoutMsec)
            {
                string mes = string.Format("Timeout! {0} didn't execute. Timeout after {1} seconds", name ?? "A device", timeoutSeconds);
                log.Error(mes);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Waits on stageEvent, which the settled handler sets. The predicate gives a second way
        /// out when the position already matches, even if the event is missed.
        /// </summary>
        private static bool WaitOnSlideLoader([NotNull]SlideScanner scanner, Tuple<int, int> pos, bool previewPosition, int timeoutSeconds)
        {
            return WaitOnFinished("slide loader", ref stageEvent, timeoutSeconds, () =>
                {
                    int actualTray = scanner.ActualSlotNumberOfLoadedTray;
                    int actSlot = 1 + (int)scanner.ActualSlideScannerPosition
                                    - (previewPosition ? (int)SlideScannerPositions.Slide1 : (int)SlideScannerPositions.LeftRow1);

                    bool ok = pos.Item1 == actualTray && pos.Item2 == actSlot;

                    // Once the position matches, the predicate waits another second before
                    // reporting success.
                    if (ok)
                        Wait(1000);

                    return ok;
                });
        }

        /// <summary>
        /// Waits on stageEvent, which Stage_ActualPositionSettled sets, with a position check as a
        /// second way out.
        /// </summary>
        private static bool WaitOnStage([NotNull] Stage stage, double xPosition, double yPosition, int timeoutSeconds)
        {
            return WaitOnFinished("stage", ref stageEvent, timeoutSeconds, () =>
            {
                double dx = Math.Abs(stage.ActualPositionX - xPosition);
                double dy = Math.Abs(stage.ActualPositionY - yPosition);
                // The position counts as reached when both axes are within 5 units of the target;
                // a further 400 ms is then waited.
                bool ok = dx < 5 && dy < 5;

                if (ok)
                    Wait(400);

                return ok;
            });
        }

        #endregion Private Methods
        /// <summary>
        /// Chooses the status prefix and colours that MessageToImage draws; values outside these
        /// four draw only the message.
        /// </summary>
        public enum MessageType
        {
            Info,
            TestOK,
            TestNotOk,
            Start
        }

    }

}
