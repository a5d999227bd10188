/*
 * Plays a three-phase animation on a DispatcherTimer that moves a newly acquired tile image into
 * place. First the tile fades in while the live navigator fades out. Then the tile shrinks from
 * double size to its real size, and finally the navigator fades back in. RunAnimation saves the
 * tile's bounds, its viewport-rendering flag and the navigator's opacity, enlarges the tile and
 * starts the timer. The Tick handler advances the phases by counting ticks and reads the tile from
 * the timer's Tag. StopAnimation restores the saved state and passes both graphics to the finish
 * callback.
 */
using System;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
    class TileImageAnimation
    {
        const int Phase1Interval = 100;     // milliseconds
        const int Phase1Ticks = 5;          // number of ticks
        const int Phase2Interval = 50;      // milliseconds
        const int Phase2Ticks = 10;         // number of ticks
        const int Phase3Interval = 100;     // milliseconds
        const int Phase3Ticks = 5;          // number of ticks
        const int Phase1and2Ticks = Phase1Ticks + Phase2Ticks;
        /// <summary>
        /// Ticks 1–5 form phase 1, ticks 6–15 phase 2 and ticks 16–20 phase 3; tick 21 ends the
        /// animation.
        /// </summary>
        const int AllPhasesTicks = Phase1Ticks + Phase2Ticks + Phase3Ticks;
        const double MaxScale = 2;

        internal delegate void AnimationFinishedHandler(Micro.ViewModels.ImageGraphics imageGraphics);

        Micro.ViewModels.ImageGraphics liveNavigator;
        System.Windows.Threading.DispatcherTimer animationTimer;
        int ticksCounter;
        Rect originalImageRectangle;
        double originalLiveNavigatorOpacity;
        bool originalViewportRenderingEnabled;
        AnimationFinishedHandler animationFinished;

        public TileImageAnimation(AnimationFinishedHandler animationFinished)
        {
            this.animationFinished = animationFinished;
            this.animationTimer = new System.Windows.Threading.DispatcherTimer();
        }

        internal void RunAnimation(Micro.ViewModels.ImageGraphics imageGraphics, Micro.ViewModels.ImageGraphics liveNavigator)
        {
            // A call made while an animation is running is ignored, so the state saved by the
            // first call is never overwritten.
            if (animationTimer.IsEnabled)
                return;

            ticksCounter = 0;
            this.liveNavigator = liveNavigator;
            originalImageRectangle = imageGraphics.Bounds;
            originalViewportRenderingEnabled = imageGraphics.IsRenderingOnViewportChangeEnabled;
            originalLiveNavigatorOpacity = this.liveNavigator.Opacity;

            // Rendering on viewport change stays off while the tile is transformed, and opacity
            // starts at 0 so that phase 1 can fade it in.
            imageGraphics.IsRenderingOnViewportChangeEnabled = false;
            imageGraphics.Opacity = 0;
            imageGraphics.Transform(new ScaleTransform(MaxScale, MaxScale, imageGraphics.CenterX, imageGraphics.CenterY));

            // Removing the handler before adding it keeps exactly one Tick subscription across
            // repeated runs.
            animationTimer.Tick -= AnimationTimer_Tick;
            animationTimer.Tick += AnimationTimer_Tick;
            animationTimer.Tag = imageGraphics;
            animationTimer.Interval = TimeSpan.FromMilliseconds(Phase1Interval);
            animationTimer.Start();
        }

        void StopAnimation(Micro.ViewModels.ImageGraphics imageGraphics)
        {
            if (!animationTimer.IsEnabled)
                return;

            animationTimer.Stop();
            animationTimer.Tag = null;
            animationTimer.Tick -= AnimationTimer_Tick;
            ticksCounter = 0;

            liveNavigator.Opacity = originalLiveNavigatorOpacity;

            // The bounds are reset from the saved rectangle rather than by a final inverse scale,
            // so rounding left by the repeated scale steps has no effect.
            if (imageGraphics != null)
            {
                imageGraphics.Opacity = 1;
                imageGraphics.SetRectangle(originalImageRectangle.X, originalImageRectangle.Y, originalImageRectangle.Width, originalImageRectangle.Height);
                imageGraphics.IsRenderingOnViewportChangeEnabled = originalViewportRenderingEnabled;
            }

            if (animationFinished != null)
            {
                // The same callback runs twice, once for the tile and once for the navigator.
                animationFinished(imageGraphics);
                animationFinished(liveNavigator);
            }
            liveNavigator = null;
        }

        void AnimationTimer_Tick(object sender, EventArgs e)
        {
            Micro.ViewModels.ImageGraphics imageGraphics = (sender as DispatcherTimer).Tag as Micro.ViewModels.ImageGraphics;
            ticksCounter++;
            if (ticksCounter > AllPhasesTicks)
            {
                StopAnimation(imageGraphics);
            }
            else if (ticksCounter <= Phase1Ticks)
            {
                // Five steps of 0.2 take the tile from 0 to 1 and lower the navigator's opacity by
                // 1 in total.
                imageGraphics.Opacity += 0.2;
                liveNavigator.Opacity -= 0.2;
                if (ticksCounter == Phase1Ticks)
                    animationTimer.Interval = TimeSpan.FromMilliseconds(Phase2Interval);
            }
            else if (ticksCounter <= Phase1and2Ticks)
            {
                // Each step scales by 0.5^(1/10), about 0.933. Ten steps multiply to 0.5, which
                // undoes the factor of 2 applied in RunAnimation.
                var scale = Math.Pow(0.5, 1.0 / Phase2Ticks);
                imageGraphics.Transform(new ScaleTransform(scale, scale, imageGraphics.CenterX, imageGraphics.CenterY));
                if (ticksCounter == Phase1and2Ticks)
                    animationTimer.Interval = TimeSpan.FromMilliseconds(Phase3Interval);
            }
            else if (ticksCounter <= AllPhasesTicks)
            {
                // Over five ticks this restores the 1.0 of opacity that phase 1 took away.
                liveNavigator.Opacity += 0.2;
            }
        }
    }
}
