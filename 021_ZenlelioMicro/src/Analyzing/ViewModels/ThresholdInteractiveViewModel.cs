/*
 * The interactive threshold editor of a histogram threshold parameter: the viewer that the
 * parameter hands its pixel type, histogram, picks and automatic threshold to. LevelLow and
 * LevelHigh are the first range's limits (the one the histogram display shows), each change
 * kept for Undo unless IsUndoLocked (a drag in progress). A pick (PixelClicked) widens the
 * ranges by the picked values plus the pick tolerance; the automatic threshold takes the lower
 * limit from the histogram by the parameter's method. Channels are named by their number (1-3)
 * or by the parameter's channel names (Red/Green/Blue, Hue/Lum/Sat).
 */
using System;
using System.Collections.Generic;
using Zenlelio.Micro.Analyzing.Parameters;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Base;
using Zenlelio.Micro.Processing;
using CyriTix;

namespace Zenlelio.Micro.Analyzing.ViewModels
{
    /// <summary>
    /// Edits the thresholds of an <see cref="AnalysisParameterThresholdHistogram"/>.
    /// </summary>
    public class ThresholdInteractiveViewModel : BindableObject, IParameterViewer
    {
        private readonly AnalysisParameterThresholdHistogram parameter;
        private readonly Stack<int[]> undoStack = new Stack<int[]>();
        private readonly Stack<int[]> redoStack = new Stack<int[]>();
        private PixelType pixelType;
        private RegionClass selectedRegionClass;
        private string range;
        private ChannelHistogram histogram;
        private bool isInvertHistoRange;
        private bool isActive;

        public ThresholdInteractiveViewModel(AnalysisParameterThresholdHistogram parameter)
        {
            this.parameter = parameter;
        }

        public AnalysisParameterThresholdHistogram Parameter
        {
            get { return this.parameter; }
        }

        public PixelType PixelType
        {
            get { return this.pixelType; }
            set
            {
                this.pixelType = value;
                this.OnPropertyChanged("PixelType");
            }
        }

        public RegionClass SelectedRegionClass
        {
            get { return this.selectedRegionClass; }
            set
            {
                this.selectedRegionClass = value;
                this.OnPropertyChanged("SelectedRegionClass");
            }
        }

        /// <summary>
        /// The histogram's bit range as text ("12" for 12 valid bits); kept as the parameter's
        /// histogram bit count.
        /// </summary>
        public string Range
        {
            get { return this.range; }
            set
            {
                this.range = value;
                int bits;
                if (int.TryParse(value, out bits))
                {
                    this.parameter.HistogramBitCount = bits;
                }

                this.OnPropertyChanged("Range");
            }
        }

        public ChannelHistogram Histogram
        {
            get { return this.histogram; }
        }

        public bool IsActive
        {
            get { return this.isActive; }
        }

        /// <summary>
        /// While set, level changes are not kept for Undo.
        /// </summary>
        public bool IsUndoLocked { get; set; }

        /// <summary>
        /// Set when the first range is inverted (lower above upper: the pixels outside it are
        /// selected).
        /// </summary>
        public bool IsInvertHistoRange
        {
            get { return this.isInvertHistoRange; }
            set
            {
                if (this.isInvertHistoRange != value)
                {
                    this.isInvertHistoRange = value;
                    this.OnPropertyChanged("IsInvertHistoRange");
                }
            }
        }

        public bool IsHueMode
        {
            get { return this.parameter.IsHLS; }
        }

        public double LevelLow
        {
            get { return this.parameter.ValueLower1; }
            set { this.SetLevel(1, false, value); }
        }

        public double LevelHigh
        {
            get { return this.parameter.ValueUpper1; }
            set { this.SetLevel(1, true, value); }
        }

        public double LevelHighBlueValueConverted
        {
            get { return this.parameter.ValueUpper3; }
            set { this.SetLevel(3, true, value); }
        }

        public void UpdateHistogram(ChannelHistogram histo)
        {
            this.histogram = histo;
            this.OnPropertyChanged("Histogram");
        }

        public void Activate()
        {
            this.isActive = true;
            this.OnPropertyChanged("IsActive");
        }

        public void Deactivate()
        {
            this.isActive = false;
            this.OnPropertyChanged("IsActive");
        }

        /// <summary>
        /// Widens each range the image has by the values picked last (the parameter's selected
        /// values) and the pick tolerance; a range that is not valid yet takes the picked values.
        /// </summary>
        public void PixelClicked()
        {
            this.KeepForUndo();
            int tolerance = this.parameter.PickTolerance;
            int count = PixelHelper.GetIsColor(this.PixelType) ? 3 : 1;
            for (int channel = 1; channel <= count; channel++)
            {
                int lower = this.Selected(channel, false) - tolerance;
                int upper = this.Selected(channel, true) + tolerance;
                if (this.IsValid(channel))
                {
                    lower = Math.Min(lower, this.Value(channel, false));
                    upper = Math.Max(upper, this.Value(channel, true));
                }

                this.SetValue(channel, false, this.Clip(channel, lower));
                this.SetValue(channel, true, this.Clip(channel, upper));
            }

            this.RaiseLevels();
        }

        /// <summary>
        /// Sets the first range from the histogram by the parameter's automatic method: the lower
        /// limit is the method's threshold, the upper one the top of the data.
        /// </summary>
        public void ApplyAutoThreshold()
        {
            if (this.histogram == null || this.histogram.ComponentData == null || this.histogram.ComponentData.Length == 0)
            {
                return;
            }

            float[] data = this.histogram.ComponentData[0];
            var bins = new Zenlelio.Micro.Processing.Primitives.Histogram(data.Length, Zenlelio.Micro.Processing.Primitives.StatisticsEvaluationMode.ComponentWise, false);
            ulong[] counts = bins.GetArray();
            for (int i = 0; i < data.Length; i++)
            {
                // The bins hold frequencies relative to the highest one (0..1); the methods count
                // whole pixels, so they get millionths of the highest bin.
                counts[i] = (ulong)Math.Round(Math.Max(0f, data[i]) * 1e6);
            }

            double lowBin, highBin;
            ThresholdBase.GetThresholds(bins, Apl.Functions2dImageToImage.GetThresholdingMethod(this.parameter.AutomaticThresholdMethod), false, true, out lowBin, out highBin);

            // The bins spread evenly over the range's bounds.
            double step = data.Length > 1 ? (double)(this.parameter.Maximum1 - this.parameter.Minimum1) / (data.Length - 1) : 0.0;
            this.KeepForUndo();
            this.SetValue(1, false, this.Clip(1, (int)Math.Round(this.parameter.Minimum1 + lowBin * step)));
            this.SetValue(1, true, this.Clip(1, (int)Math.Round(this.parameter.Minimum1 + highBin * step)));
            this.RaiseLevels();
        }

        /// <summary>
        /// Sets the upper limit of the first range from outside (clipped to its bounds).
        /// </summary>
        public void SetMaxValueExt(double value)
        {
            this.SetLevel(1, true, value);
        }

        /// <summary>
        /// Sets the ranges the image has back to their whole bounds.
        /// </summary>
        public void ResetThreshold()
        {
            this.KeepForUndo();
            int count = PixelHelper.GetIsColor(this.PixelType) ? 3 : 1;
            for (int channel = 1; channel <= count; channel++)
            {
                this.SetFullRange(channel);
            }

            this.IsInvertHistoRange = false;
            this.RaiseLevels();
        }

        /// <summary>
        /// Sets all three ranges back to their whole bounds, in RGB.
        /// </summary>
        public void ResetAllThreshold()
        {
            this.KeepForUndo();
            for (int channel = 1; channel <= 3; channel++)
            {
                this.SetFullRange(channel);
            }

            this.parameter.IsHLS = false;
            this.IsInvertHistoRange = false;
            this.OnPropertyChanged("IsHueMode");
            this.RaiseLevels();
        }

        /// <summary>
        /// Switches the colour ranges between RGB and HLS; the values of one space mean nothing in
        /// the other, so the ranges start from their whole bounds.
        /// </summary>
        public void Convert2HLS()
        {
            this.KeepForUndo();
            this.parameter.IsHLS = !this.parameter.IsHLS;
            for (int channel = 1; channel <= 3; channel++)
            {
                this.SetFullRange(channel);
            }

            this.OnPropertyChanged("IsHueMode");
            this.RaiseLevels();
        }

        /// <summary>
        /// Swaps the lower and upper limit of the named channel's range.
        /// </summary>
        public void InvertThresholds(string param)
        {
            int channel = this.ChannelOf(param);
            this.KeepForUndo();
            int lower = this.Value(channel, false);
            this.SetValue(channel, false, this.Value(channel, true));
            this.SetValue(channel, true, lower);
            if (channel == 1)
            {
                this.IsInvertHistoRange = this.parameter.ValueLower1 > this.parameter.ValueUpper1;
            }

            this.RaiseLevels();
        }

        /// <summary>
        /// Sets the named channel's range to its whole bounds.
        /// </summary>
        public void FullRange(string param)
        {
            int channel = this.ChannelOf(param);
            this.KeepForUndo();
            this.SetFullRange(channel);
            if (channel == 1)
            {
                this.IsInvertHistoRange = false;
            }

            this.RaiseLevels();
        }

        public void Undo()
        {
            if (this.undoStack.Count == 0)
            {
                return;
            }

            this.redoStack.Push(this.Snapshot());
            this.Restore(this.undoStack.Pop());
        }

        public void Redo()
        {
            if (this.redoStack.Count == 0)
            {
                return;
            }

            this.undoStack.Push(this.Snapshot());
            this.Restore(this.redoStack.Pop());
        }

        private void SetLevel(int channel, bool upper, double value)
        {
            int v = this.Clip(channel, (int)Math.Round(value));
            if (v == this.Value(channel, upper))
            {
                return;
            }

            this.KeepForUndo();
            this.SetValue(channel, upper, v);
            this.parameter.RaiseThresholdRangeChanged();
            this.RaiseLevels();
        }

        private void KeepForUndo()
        {
            if (this.IsUndoLocked)
            {
                return;
            }

            this.undoStack.Push(this.Snapshot());
            this.redoStack.Clear();
        }

        private int[] Snapshot()
        {
            var p = this.parameter;
            return new[]
            {
                p.ValueLower1, p.ValueUpper1, p.ValueLower2, p.ValueUpper2, p.ValueLower3, p.ValueUpper3,
                p.IsHLS ? 1 : 0, this.isInvertHistoRange ? 1 : 0
            };
        }

        private void Restore(int[] s)
        {
            this.parameter.IsHLS = s[6] != 0;
            this.parameter.SetValues(s[0], s[1], s[2], s[3], s[4], s[5]);
            this.IsInvertHistoRange = s[7] != 0;
            this.OnPropertyChanged("IsHueMode");
            this.parameter.RaiseThresholdRangeChanged();
            this.RaiseLevels();
        }

        private void RaiseLevels()
        {
            this.OnPropertyChanged("LevelLow");
            this.OnPropertyChanged("LevelHigh");
            this.OnPropertyChanged("LevelHighBlueValueConverted");
        }

        private int ChannelOf(string param)
        {
            int channel;
            if (int.TryParse(param, out channel) && channel >= 1 && channel <= 3)
            {
                return channel;
            }

            if (string.Equals(param, this.parameter.Name2, StringComparison.OrdinalIgnoreCase))
            {
                return 2;
            }

            if (string.Equals(param, this.parameter.Name3, StringComparison.OrdinalIgnoreCase))
            {
                return 3;
            }

            return 1;
        }

        private void SetFullRange(int channel)
        {
            this.SetValue(channel, false, this.Bound(channel, false));
            this.SetValue(channel, true, this.Bound(channel, true));
        }

        private int Clip(int channel, int value)
        {
            return Math.Max(this.Bound(channel, false), Math.Min(this.Bound(channel, true), value));
        }

        private bool IsValid(int channel)
        {
            var p = this.parameter;
            return channel == 1 ? p.IsValid1 : channel == 2 ? p.IsValid2 : p.IsValid3;
        }

        private int Bound(int channel, bool upper)
        {
            var p = this.parameter;
            switch (channel)
            {
                case 1: return upper ? p.Maximum1 : p.Minimum1;
                case 2: return upper ? p.Maximum2 : p.Minimum2;
                default: return upper ? p.Maximum3 : p.Minimum3;
            }
        }

        private int Value(int channel, bool upper)
        {
            var p = this.parameter;
            switch (channel)
            {
                case 1: return upper ? p.ValueUpper1 : p.ValueLower1;
                case 2: return upper ? p.ValueUpper2 : p.ValueLower2;
                default: return upper ? p.ValueUpper3 : p.ValueLower3;
            }
        }

        private int Selected(int channel, bool upper)
        {
            var p = this.parameter;
            switch (channel)
            {
                case 1: return upper ? p.SelectedValueUpper1 : p.SelectedValueLower1;
                case 2: return upper ? p.SelectedValueUpper2 : p.SelectedValueLower2;
                default: return upper ? p.SelectedValueUpper3 : p.SelectedValueLower3;
            }
        }

        private void SetValue(int channel, bool upper, int value)
        {
            var p = this.parameter;
            switch (channel)
            {
                case 1:
                    if (upper) p.ValueUpper1 = value; else p.ValueLower1 = value;
                    break;
                case 2:
                    if (upper) p.ValueUpper2 = value; else p.ValueLower2 = value;
                    break;
                default:
                    if (upper) p.ValueUpper3 = value; else p.ValueLower3 = value;
                    break;
            }
        }
    }
}
