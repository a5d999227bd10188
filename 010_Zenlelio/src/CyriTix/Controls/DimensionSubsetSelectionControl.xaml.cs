/*
 * Picks a subset of a dimension's frames either by step (Increment) or by number of frames
 * (Count), over the whole dimension or the inclusive 1-based range RangeStart..RangeEnd. Changing
 * Increment recomputes Count and ActualCount, and changing Count recomputes Increment. Changing
 * DimensionSize sets MaxIncrement, fills in an unset range and recomputes Count. The
 * isSynchronizationLocked flag stops each recomputation from feeding back into the one that
 * triggered it.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace CyriTix.Controls
{
    /// <summary>
    /// Interaction logic for DimensionSubsetSelectionControl.xaml.
    /// </summary>
    public partial class DimensionSubsetSelectionControl : UserControl
    {
        public DimensionSubsetSelectionControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Defaults to 1, and its callback only runs on a change, so a bound size of 1 leaves the
        /// range at 0..0 until a different size arrives.
        /// </summary>
        public static readonly DependencyProperty DimensionSizeProperty = DependencyProperty.Register(
            "DimensionSize", 
            typeof(Int32), 
            typeof(DimensionSubsetSelectionControl),
            new UIPropertyMetadata(1, OnDimensionSizeChanged));

        public static readonly DependencyProperty IsIncrementEnabledProperty = DependencyProperty.Register(
            "IsIncrementEnabled",
            typeof(Boolean),
            typeof(DimensionSubsetSelectionControl),
            new UIPropertyMetadata(true));

        /// <summary>
        /// Binds two-way by default, so a step derived from Count flows back to the bound source.
        /// </summary>
        public static readonly DependencyProperty IncrementProperty = DependencyProperty.Register(
            "Increment",
            typeof(Int32),
            typeof(DimensionSubsetSelectionControl),
            new FrameworkPropertyMetadata(1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIncrementChanged));

        public static readonly DependencyProperty MaxIncrementProperty = DependencyProperty.Register(
            "MaxIncrement",
            typeof(Int32),
            typeof(DimensionSubsetSelectionControl),
            new UIPropertyMetadata(1));

        public static readonly DependencyProperty CountProperty = DependencyProperty.Register(
            "Count",
            typeof(Int32),
            typeof(DimensionSubsetSelectionControl),
            new UIPropertyMetadata(2, OnCountChanged));

        public static readonly DependencyProperty IsActualCountVisibleProperty = DependencyProperty.Register(
            "IsActualCountVisible",
            typeof(Boolean),
            typeof(DimensionSubsetSelectionControl),
            new UIPropertyMetadata(true));

        /// <summary>
        /// Count computed from Increment. It is updated even while Count itself is held by the
        /// lock, so it can differ from Count after a Count edit.
        /// </summary>
        public static readonly DependencyProperty ActualCountProperty = DependencyProperty.Register(
            "ActualCount",
            typeof(Int32),
            typeof(DimensionSubsetSelectionControl),
            new UIPropertyMetadata(2));

        public static readonly DependencyProperty IsRangeEnabledProperty = DependencyProperty.Register(
            "IsRangeEnabled",
            typeof(Boolean),
            typeof(DimensionSubsetSelectionControl),
            new UIPropertyMetadata(true));

        /// <summary>
        /// Inclusive, 1-based bounds. A 0 in either one means unset, and it is replaced when
        /// DimensionSize changes.
        /// </summary>
        public static readonly DependencyProperty RangeStartProperty = DependencyProperty.Register(
            "RangeStart",
            typeof(Int32),
            typeof(DimensionSubsetSelectionControl),
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty RangeEndProperty = DependencyProperty.Register(
            "RangeEnd",
            typeof(Int32),
            typeof(DimensionSubsetSelectionControl),
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Reentrancy guard, set while one side writes the other, so the property callback of the
        /// written side returns early instead of recomputing the first side.
        /// </summary>
        private Boolean isSynchronizationLocked;

        public Int32 DimensionSize
        {
            get { return (Int32)GetValue(DimensionSizeProperty); }
            set { SetValue(DimensionSizeProperty, value); }
        }

        public Boolean IsIncrementEnabled
        {
            get { return (Boolean)GetValue(IsIncrementEnabledProperty); }
            set { SetValue(IsIncrementEnabledProperty, value); }
        }

        public Int32 Increment
        {
            get { return (Int32)GetValue(IncrementProperty); }
            set { SetValue(IncrementProperty, value); }
        }

        public Int32 MaxIncrement
        {
            get { return (Int32)GetValue(MaxIncrementProperty); }
            set { SetValue(MaxIncrementProperty, value); }
        }

        public Int32 Count
        {
            get { return (Int32)GetValue(CountProperty); }
            set { SetValue(CountProperty, value); }
        }

        public Boolean IsActualCountVisible
        {
            get { return (Boolean)GetValue(IsActualCountVisibleProperty); }
            set { SetValue(IsActualCountVisibleProperty, value); }
        }

        public Int32 ActualCount
        {
            get { return (Int32)GetValue(ActualCountProperty); }
            set { SetValue(ActualCountProperty, value); }
        }

        public Boolean IsRangeEnabled
        {
            get { return (Boolean)GetValue(IsRangeEnabledProperty); }
            set { SetValue(IsRangeEnabledProperty, value); }
        }

        public Int32 RangeStart
        {
            get { return (Int32)GetValue(RangeStartProperty); }
            set { SetValue(RangeStartProperty, value); }
        }

        public Int32 RangeEnd
        {
            get { return (Int32)GetValue(RangeEndProperty); }
            set { SetValue(RangeEndProperty, value); }
        }

        private static void OnDimensionSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DimensionSubsetSelectionControl control = d as DimensionSubsetSelectionControl;
            if (control != null)
            {
                control.UpdatePropertiesFromDimensionSize(control.DimensionSize);
            }
        }

        private static void OnIncrementChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DimensionSubsetSelectionControl control = d as DimensionSubsetSelectionControl;
            if (control != null)
            {
                control.SynchronizeCountFromIncrement();
            }
        }

        private static void OnCountChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DimensionSubsetSelectionControl control = d as DimensionSubsetSelectionControl;
            if (control != null)
            {
                control.SynchronizeIncrementFromCount();
            }
        }

        private void UpdatePropertiesFromDimensionSize(Int32 size)
        {
            // Largest step that still picks two frames, the first and the last: for size 10 it is
            // 9, giving frames 1 and 10.
            this.MaxIncrement = size - 1;
            // A range is filled in only when one bound is still 0, so a range already chosen
            // survives a size change, even one beyond the new size.
            if (this.RangeStart == 0 || this.RangeEnd == 0)
            {
                this.RangeStart = 1;
                this.RangeEnd = size;
            }

            this.SynchronizeCountFromIncrement();
        }

        private void SynchronizeCountFromIncrement()
        {
            Int32 newCount = this.CalculateCountFromIncrement();
            // ActualCount is written before the lock check, so it also tracks an Increment that
            // was itself derived from Count.
            if (this.IsIncrementEnabled && this.IsActualCountVisible)
            {
                this.ActualCount = newCount;
            }

            if (this.isSynchronizationLocked)
            {
                return;
            }

            // Writing Count triggers OnCountChanged, and the lock makes
            // SynchronizeIncrementFromCount return at once; finally clears the lock even if the
            // write throws.
            try
            {
                this.isSynchronizationLocked = true;
                this.Count = newCount;
            }
            finally
            {
                this.isSynchronizationLocked = false;
            }
        }

        private void SynchronizeIncrementFromCount()
        {
            if (this.isSynchronizationLocked)
            {
                return;
            }

            try
            {
                this.isSynchronizationLocked = true;

                // Number of frames in the inclusive range, e.g. 3..12 gives 10, or the whole
                // dimension when the range is disabled.
                Int32 delta = this.IsRangeEnabled ? this.RangeEnd - this.RangeStart + 1 : this.DimensionSize;
                Int32 count = this.Count;

                // A count of 1 leaves Increment unchanged, which also avoids dividing by zero.
                if (count != 1)
                {
                    // Spreads count frames over delta: delta 10 and count 4 give floor(9/3) = 3,
                    // picking frames 1, 4, 7 and 10. The + 0.5 before the cast does not change a
                    // value that is already floored.
                    Int32 increment = (Int32)(Math.Floor((Double)(delta - 1) / (count - 1)) + 0.5);
                    // Bumps the step when count steps of this size still fit: delta 10 and count 9
                    // give floor(9/8) = 1, and 1*9+1 = 10 <= 10, so Increment becomes 2.
                    // OnIncrementChanged then sets ActualCount to 5 (when shown), while the lock
                    // keeps Count at 9.
                    if (increment * count + 1 <= delta)
                    {
                        ++increment;
                    }
                    this.Increment = increment;
                }
            }
            finally
            {
                this.isSynchronizationLocked = false;
            }
        }

        /// <summary>
        /// Inverse of the step calculation: count = floor((delta - 1) / increment) + 1. Delta 10
        /// with increment 3 gives 4 (frames 1, 4, 7, 10), and with increment 4 gives 3 (frames 1,
        /// 5, 9). An increment of 0 or less selects every frame, delta.
        /// </summary>
        private Int32 CalculateCountFromIncrement()
        {
            Int32 delta = this.IsRangeEnabled ? this.RangeEnd - this.RangeStart + 1 : this.DimensionSize;
            Int32 increment = this.Increment;
            
            // rounding up is the right choice here to select the correct amount of frames.
            return increment > 0 ? 
                (Int32)(Math.Floor((Double)(delta - 1) / increment + 1) + 0.5) : delta;
        }
    }
}
