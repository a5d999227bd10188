/*
 * Simulates a camera for a time series. InitializeCore precomputes the position and blur of 16
 * letters for each of 100 time points and each activated channel. Perform renders each precomputed
 * frame into an image and pushes it into the delayed-write image pool as if a camera had acquired
 * it. InitializeCore must run first, because it fills the animation table, picks the camera and
 * its parameters, and sets the experiment state counters that Perform reads. Both methods walk the
 * activated tracks and channels in the same order, which ties the channel index of the table to
 * the frame being produced.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System;
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Cameras;
using Zenlelio.Micro.Cameras.Primitives;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Hardware;
using CyriTix;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Acquisition;
using CyriTix.Primitives;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    internal class TimeSeriesLoopEntityEx : TimeSeriesLoopEntity
    {
        #region OneChar
        /// <summary>
        /// One letter in one frame: the pixel position of its text origin in the 500-pixel square
        /// image, the blur radius shared by the whole frame, and the letter itself.
        /// </summary>
        private struct OneChar
        {
            public int X;
            public int Y;
            public int BlurRadius;
            public Char Character;
        }
        #endregion

        #region Logger
        /// <summary>
        /// log takes developer diagnostics; userLog takes messages meant for the user, such as the
        /// warning written at the start of Perform.
        /// </summary>
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(TimeSeriesLoopEntityEx));
        private static readonly ILog2 userLog = ServiceLog4NetWrapper.GetLogger(typeof(TimeSeriesLoopEntityEx));
        #endregion

        /// <summary>
        /// Camera and parameter set of the first activated channel whose imaging device is
        /// registered with the hardware manager; the camera is only passed on as the grabber of
        /// each frame.
        /// </summary>
        private ICameraComponent camera;
        private ParameterCollection cameraParameters;

        /// <summary>
        /// Added to the 1-based time index to form TotalTimeSeriesCurrent, so this series can
        /// continue a running total count.
        /// </summary>
        private int timeIndexOffset;

        /// <summary>
        /// Indexed as animation[frame][channel][letter]; InitializeCore fills it once with 100
        /// frames, each holding one list of 16 letters per activated channel.
        /// </summary>
        List<List<List<OneChar>>> animation = new List<List<List<OneChar>>>();

        public TimeSeriesLoopEntityEx()
        {
        }
        
        protected override bool InitializeCore() 
        {
            log.Debug("InitializeCore()");
            
            int totalChannelCount = 0;

            // The offset is only set when time series data exists; a resumed run counts its total
            // from zero, otherwise the total continues from the experiment's current value.
            if (AcquisitionBlock.TimeSeriesData() != null)
            {
                if (Experiment.RunMode.HasFlag(ExperimentRunMode.Resumed))
                {
                    timeIndexOffset = 0;
                }
                else
                {
                    timeIndexOffset = Context.ExperimentState.TotalTimeSeriesCurrent;
                }
            }

            // The frame count is fixed at 100 whatever the block's time series settings; the
            // animation table and Perform's loop both rely on this count.
            Context.ExperimentState.TimeSeriesCurrent = 0;
            Context.ExperimentState.TimeSeriesCount = 100;
            Context.ExperimentState.TotalTimeSeriesCount = 100;

            // Track and channel counters are reset here and rebuilt by the loop below.
            Context.ExperimentState.ChannelsCount = 0;
            Context.ExperimentState.ChannelsCurrent = 0;
            Context.ExperimentState.TracksCount = 0;
            Context.ExperimentState.TracksCurrent = 0;

            // Counts activated tracks and channels; the channel count sets the second dimension of
            // every frame in the animation table, so the visiting order here must match Perform's.
            foreach (TrackData track in AcquisitionBlock.MultiTrackData().Tracks)
            {
                if (track.IsActivated)
                {
                    Context.ExperimentState.TracksCount++;

                    foreach (ChannelData channel in track.Channels)
                    {
                        if (channel.IsActivated)
                        {
                            Context.ExperimentState.ChannelsCount++;
                            totalChannelCount++;

                            // Only the first registered device is kept; channels whose device id
                            // is unknown are still counted, so they still get animation entries.
                            if (camera == null)
                            {
                                if (HardwareManager.Instance.ContainsHardwareComponent(channel.ImagingDeviceName))
                                {
                                    camera = HardwareManager.Instance.HardwareComponentById(channel.ImagingDeviceName) as ICameraComponent;
                                    cameraParameters = channel.ValidatedCameraParameters;
                                }
                            }
                        }
                    }
                }
            }

            // One entry per character of the 16-character constant below; positionX and the string
            // must have at least this many elements.
            int numberOfStrings = 16;



            const string myCompanyName = "Wemakeitvisible.";
            // Relative horizontal letter positions from 0 to 21.5, scaled onto the image below.
            double[] positionX = { 0.0, 2.5, 4.7, 6.8, 8.3, 9.6, 11.8, 12.4, 14.0, 15.4, 16.1, 17.4, 18.0, 19.4, 20.1, 21.5 };

            Random ran = new Random();

            int timeSteps = Context.ExperimentState.TimeSeriesCount;
            int channelsCount = totalChannelCount;

            double[,] frequenz = new double[channelsCount, numberOfStrings];
            double[,] amplitude = new double[channelsCount, numberOfStrings];
            double[] dirrection = new double[numberOfStrings];
            double[] sourcePositionX = new double[numberOfStrings];
            double[] sourcePositionY = new double[numberOfStrings];

            for (int stringIndex = 0; stringIndex < numberOfStrings; ++stringIndex)
            {
                // Maps 0..21.5 onto 45..445 pixels, e.g. 8.3 gives 45 + 8.3/21.5*400 ≈ 199; every
                // letter rests on row 250, the middle of the 500-pixel image.
                sourcePositionX[stringIndex] = 45 + positionX[stringIndex] / 21.5 * 400;
                sourcePositionY[stringIndex] = 250;
                // Random sign for the turning direction.
                dirrection[stringIndex] = ran.NextDouble() < 0.5 ? -1.0 : 1.0;

                for (int channelIndex = 0; channelIndex < channelsCount; ++channelIndex)
                {
                    // Each channel gets its own radius scale of 100 to 300 pixels and starting
                    // phase in 0..2π per letter, so channels show different motions of the same
                    // text.
                    amplitude[channelIndex, stringIndex] = 100.0 + 200.0 * ran.NextDouble();
                    frequenz[channelIndex, stringIndex] = 2.0 * Math.PI * ran.NextDouble();
                }
            }


            // Time indices run backwards, so animation[0] holds tIndex 99 (full displacement and
            // blur) and animation[99] holds tIndex 0 (letters at rest without blur); played
            // forward, the scattered letters gather into a readable line.
            for (int tIndex = timeSteps - 1; tIndex >= 0; --tIndex)
            {
                // Falls from 1.0 at tIndex 99 to 0.0 at tIndex 0; with 100 steps the divisor is
                // 99.
                double currentTimePct = 1.0 * tIndex / (timeSteps - 1.0);

                List<List<OneChar>> timeList = new List<List<OneChar>>();
                animation.Add(timeList);
                for (int channelIndex = 0; channelIndex < channelsCount; ++channelIndex)
                {
                    List<OneChar> channelList = new List<OneChar>();
                    timeList.Add(channelList);

                    for (int stringIndex = 0; stringIndex < numberOfStrings; ++stringIndex)
                    {
                        OneChar oneChar = new OneChar();
                        oneChar.Character = myCompanyName[stringIndex];

                        double currentPct = 0;
                        // Below a quarter of the run (tIndex 0 to 24) letters stay at rest; above
                        // it currentPct rises linearly to 1, e.g. tIndex 50 gives (0.505 - 0.25) /
                        // 0.75 ≈ 0.34.
                        if (currentTimePct < 0.25)
                        {
                            currentPct = 0.0;
                        }
                        else
                        {
                            currentPct = (currentTimePct - 0.25) / (0.75);
                        }

                        // The letter sits on a circle around its rest position with radius
                        // amplitude * currentPct, and its angle advances one full turn as
                        // currentPct goes from 0 to 1; at currentPct 0 both offsets vanish.
                        oneChar.X = (int)(sourcePositionX[stringIndex] + Math.Sin(frequenz[channelIndex, stringIndex] + dirrection[stringIndex] * 2.0 * Math.PI * currentPct) * amplitude[channelIndex, stringIndex] * currentPct);
                        oneChar.Y = (int)(sourcePositionY[stringIndex] + Math.Cos(frequenz[channelIndex, stringIndex] + dirrection[stringIndex] * 2.0 * Math.PI * currentPct) * amplitude[channelIndex, stringIndex] * currentPct);

                        // Blur depends on time only, from 20 at tIndex 99 down to 0 at tIndex 0,
                        // e.g. tIndex 50 gives (int)10.1 = 10; all letters of a frame therefore
                        // share one radius.
                        oneChar.BlurRadius = (int)(20 * currentTimePct);

                        channelList.Add(oneChar);

                        log.DebugFormat("    {0} ->  t:{1}  c:{2}   -> x:{3:F1}  y:{4:F1} r:{5:F1}", oneChar.Character, tIndex, channelIndex, oneChar.X, oneChar.Y, oneChar.BlurRadius);
                    }
                }
            }


            return true;
        }

        /// <summary>
        /// Relies on InitializeCore: cameraParameters is read when set, and animation must hold an
        /// entry for every time point and activated channel.
        /// </summary>
        public override AcquisitionEntityResult Perform()
        {
            log.DebugFormat("Perform()");

            CameraImageStream currentImage;
            CameraImageStream copyImage;
            int queueID = LiMiStorageHelper.DelayedImageWriteQueueId;

            PixelType pixelType = default(PixelType);
            // Must match the 500-pixel square the animation coordinates were computed for.
            int imageSize = 500;

            int sliceCount = Context.ExperimentState.TimeSeriesCount;

            int imageCounter = 0;
            DateTime acquisitionStartTime = new DateTime();

            int finishedTimeStepCount = 0;
            bool startAtRestingState = false;
            bool continueAtRestingState = false;

            userLog.Warn("This acquisition is dedicated to John Doe (* 1816; † 1888) and Richard Roe (* 1840; † 1905).");

            // The pixel type comes from the ImagePixelType camera parameter, else stays at the
            // enum default; it sets both the rendered format and bytesPerPixel for the stride.
            Zenlelio.Micro.Parameter parameterImagePixelType = cameraParameters != null ? cameraParameters.Find("ImagePixelType") : null;
            if (parameterImagePixelType != null)
            {
                pixelType = PropertyConverter.GetEnumFromString(parameterImagePixelType.Value, pixelType);
            }

            int bytesPerPixel = PixelHelper.GetBytesPerPixel(pixelType);

            Zenlelio.Micro.Parameter parameterValidBits = cameraParameters != null ? cameraParameters.Find("ValidBits") : null;
            
            // Bit depth defaults to the pixel type's component size and is replaced by ValidBits
            // when that parameter exists.
            int usedComponentBitCount = PixelHelper.GetComponentBitCount(pixelType);
            
            if (parameterValidBits != null)
            {
                usedComponentBitCount = parameterValidBits.ToInt32Value(usedComponentBitCount);
            }

            for (int i = 0; i < Context.ExperimentState.TimeSeriesCount; ++i)
            {
                // Both counters are 1-based, e.g. i 0 with an offset of 40 gives a total of 41 and
                // a current value of 1.
                Context.ExperimentState.TotalTimeSeriesCurrent = i + timeIndexOffset + 1;
                Context.ExperimentState.TimeSeriesCurrent = i + 1;
                Context.ExperimentState.ChannelsCurrent = 0;
                Context.ExperimentState.TracksCurrent = 0;

                // Restarts every time point; it counts activated channels in InitializeCore's
                // order and so selects this channel's letter list.
                imageCounter = 0;

                foreach (TrackData track in AcquisitionBlock.MultiTrackData().Tracks)
                {
                    if (track.IsActivated)
                    {
                        Context.ExperimentState.TracksCurrent += 1;

                        foreach (ChannelData channel in track.Channels)
                        {
                            if (channel.IsActivated)
                            {
                                Context.ExperimentState.ChannelsCurrent += 1;

                                currentImage = new CameraImageStream();
                                currentImage.Height = imageSize;
                                currentImage.Width = imageSize;
                                currentImage.PixelType = pixelType;
                                currentImage.CameraImageMetadata = new Zenlelio.Micro.Cameras.Primitives.CameraImageMetadata();
                                currentImage.CameraImageMetadata.AcquisitionParameters = new Zenlelio.Micro.Cameras.CameraParameterCollection();

                                Image2d image = GetTextImages(imageSize, animation[i][imageCounter], pixelType, usedComponentBitCount);

                                image.BeginAccess();
                                // The stride is one row in bytes, e.g. 500 * 2 = 1000 for a 2-byte
                                // pixel type; the buffer is read between BeginAccess and
                                // EndAccess.
                                currentImage.CopyFromBufferWithStride(image.GetDataBuffer(), imageSize, imageSize, imageSize * bytesPerPixel, pixelType);
                                currentImage.AcquisitionTime = DateTime.UtcNow;

                                // BeginPush may yield no slot, and then the frame is dropped and
                                // never reaches the processing graph. Otherwise the pool copy is
                                // completed with EndPush before AddFrame announces it with a
                                // cloned state snapshot, so later counter changes don't alter this
                                // frame's metadata.
                                copyImage = CameraImageStreamPool.Instance.BeginPush(queueID) as CameraImageStream;
                                if (copyImage != null)
                                {
                                    copyImage.AssignFrom(currentImage);
                                    CameraImageStreamPool.Instance.EndPush(LiMiStorageHelper.DelayedImageWriteQueueId);
                                    (Context.ProcessingGraphHelper as LiMiProcessingGraphHelper).AddFrame(queueID, Context.ExperimentState.Clone() as ExperimentStateData, Context.ExperimentState, null, null, null, null, camera, null);
                                }

                                image.EndAccess();

                                imageCounter++;

                                // Short pause between frames to pace the synthetic acquisition.
                                System.Threading.Thread.Sleep(10);
                            }
                        }
                    }
                }

                // Checked once per time point after all channels; true ends the series early, and
                // the result is still reported as successful.
                if (MyIsStateChanged(Context.ExperimentState, acquisitionStartTime, out startAtRestingState, out continueAtRestingState, ref finishedTimeStepCount))
                {
                    break;
                }
            }
            
            return new AcquisitionEntityResult(true, null);
        }

        /// <summary>
        /// Draws each letter as 32-point white text at its X,Y position and blurs the whole drawing
        /// with a Gaussian of the frame's radius. The drawing is rasterized to a size×size Pbgra32
        /// bitmap at 96 DPI, so one unit is one pixel, and copied through an ImageSubBlock into a
        /// new Image2d of the requested pixel type. The list must not be empty, because the radius
        /// is read from its first entry.
        /// </summary>
        private Image2d GetTextImages(int size, List<OneChar> characters, PixelType pixelType, int usedComponentBitCount)
        {
            using (ImageSubBlock subBlock = new ImageSubBlock())
            {
                var pixelTypeBitsMax = PixelHelper.GetComponentBitCount(pixelType);

                byte burnInColorToByte = 255;

                var mediaBrush = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromRgb(burnInColorToByte, burnInColorToByte, burnInColorToByte));
                
                var drawingVisual = new System.Windows.Media.DrawingVisual();
                var effect = new System.Windows.Media.Effects.BlurEffect();
                var dc = drawingVisual.RenderOpen();

                foreach (OneChar oneChar in characters)
                {
                    var ft = new System.Windows.Media.FormattedText(
                        new String(oneChar.Character, 1),
                        new System.Globalization.CultureInfo("en-us"),
                        System.Windows.FlowDirection.LeftToRight,
                        new System.Windows.Media.Typeface("Helvetica"),
                        32,
                        mediaBrush);

                    dc.DrawText(ft, new System.Windows.Point(oneChar.X, oneChar.Y));
                }

                // Every letter of a frame carries the same radius, so the first stands for all;
                // radius 0 leaves the text sharp.
                effect.Radius = characters[0].BlurRadius;
                effect.KernelType = System.Windows.Media.Effects.KernelType.Gaussian;
                effect.RenderingBias = System.Windows.Media.Effects.RenderingBias.Quality;

                // The effect is applied when the visual is rendered, so assigning it before Close
                // is enough.
                drawingVisual.Effect = effect;
                dc.Close();

                var bmp = new System.Windows.Media.Imaging.RenderTargetBitmap(size, size, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
                bmp.Render(drawingVisual);


                // The subblock takes the target pixel type and is then filled from the rendered
                // bitmap, which converts the Pbgra32 pixels into that type.
                subBlock.Initialize(pixelType, size, size);
                subBlock.InitializeFromBitmapSource(bmp);

                Image2d subBlockImage = new Image2d(size, size, pixelType, true);
                
                subBlockImage.CopyPixelsFromSubBlock(subBlock, new System.Windows.Int32Rect(0, 0, size, size), new System.Windows.Int32Rect(0, 0, size, size));
                subBlockImage.EndAccess();

                Image2d result = subBlockImage;

                return result;
            }
        }

        /// <summary>
        /// Alternative path through GDI+. An empty subblock bitmap is encoded as BMP and loaded as
        /// a System.Drawing bitmap, and the letters are written onto it with DrawString. The result
        /// is brought back through an HBITMAP and copied into one Image2d, then smoothed by
        /// GaussianSmooth2d into a second image, which is returned.
        /// </summary>
        private Image2d GetTextImages_old(int size, List<OneChar> characters, PixelType pixelType, int usedComponentBitCount)
        {
            using (ImageSubBlock subBlock = new ImageSubBlock())
            {
                subBlock.Initialize(pixelType, size, size);
                System.Windows.Media.Imaging.BitmapSource bmpSource = subBlock.GetBitmapSource();

                System.Drawing.Bitmap bitmap;
                using (var outStream = new System.IO.MemoryStream())
                {
                    System.Windows.Media.Imaging.BitmapEncoder enc = new System.Windows.Media.Imaging.BmpBitmapEncoder();
                    enc.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bmpSource));
                    enc.Save(outStream);
                    bitmap = new System.Drawing.Bitmap(outStream);
                }


                {
                    System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap);

                    foreach (OneChar oneChar in characters)
                    {
                        graphics.DrawString(
                            new String(oneChar.Character, 1),
                            new System.Drawing.Font("Helvetica", 32),
                            System.Drawing.SystemBrushes.HighlightText,
                            oneChar.X,
                            oneChar.Y);
                    }
                }

                IntPtr hBitmap = bitmap.GetHbitmap();

                // Convert HBitmap into BitmapSource instance.
                System.Windows.Media.Imaging.BitmapSizeOptions bitmapSizeOptions = System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions();
                bmpSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                    hBitmap,
                    IntPtr.Zero,
                    System.Windows.Int32Rect.Empty,
                    bitmapSizeOptions);
                // Freezing makes the bitmap source immutable, so it can be read from threads other
                // than the one that created it.
                bmpSource.Freeze();


                Image2d image = new Image2d(size, size, pixelType, true);
                Image2d image2 = new Image2d(size, size, pixelType, true);

                image.BeginAccess();

                // EndAccess runs even if loading or copying throws.
                try
                {
                    subBlock.InitializeFromBitmapSource(bmpSource);

                    image.CopyPixelsFromSubBlock(subBlock, new System.Windows.Int32Rect(0, 0, size, size), new System.Windows.Int32Rect(0, 0, size, size));
                }
                finally
                {
                    image.EndAccess();
                }


                GaussianSmooth2d gs = new GaussianSmooth2d();
                gs.ColorMode = default(GaussianSmoothColorMode);
                // Here the blur is applied to the rasterized pixels, after drawing, rather than as
                // a rendering effect.
                gs.Radius = characters[0].BlurRadius;
                gs.Execute(image, image2);

                Image2d result = image2;

                return result;
            }
        }
    }
}
