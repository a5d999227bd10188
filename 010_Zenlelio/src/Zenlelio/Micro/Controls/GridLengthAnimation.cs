/*
 * Animates a GridLength (a grid row's or column's size) in pixels from From to To, linearly over the
 * timeline's duration; AnimationToolBoxControl uses it to expand and collapse its sections.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace Zenlelio.Micro.Controls
{
    public class GridLengthAnimation : AnimationTimeline
    {
        public static readonly DependencyProperty FromProperty = DependencyProperty.Register("From", typeof(double), typeof(GridLengthAnimation));

        public static readonly DependencyProperty ToProperty = DependencyProperty.Register("To", typeof(double), typeof(GridLengthAnimation));

        /// <summary>
        /// Start size in pixels.
        /// </summary>
        public double From
        {
            get { return (double)this.GetValue(FromProperty); }
            set { this.SetValue(FromProperty, value); }
        }

        /// <summary>
        /// End size in pixels.
        /// </summary>
        public double To
        {
            get { return (double)this.GetValue(ToProperty); }
            set { this.SetValue(ToProperty, value); }
        }

        public override Type TargetPropertyType
        {
            get { return typeof(GridLength); }
        }

        public override object GetCurrentValue(object defaultOriginValue, object defaultDestinationValue, AnimationClock animationClock)
        {
            double progress = animationClock.CurrentProgress ?? 0.0;
            return new GridLength(this.From + ((this.To - this.From) * progress), GridUnitType.Pixel);
        }

        protected override Freezable CreateInstanceCore()
        {
            return new GridLengthAnimation();
        }
    }
}
