/*
 * Describes a spectrum either as a single peak value or as a list of ranges, with NaN and a null
 * list meaning "not set". The combined property, ToString and XML persistence all prefer the
 * ranges when a list exists. XML stores the peak as a number and the ranges as one comma-separated
 * string of SpectrumRange texts.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;


namespace Zenlelio.Micro.Metadata
{
    public class SpectrumCharacteristic : IXPersistable
    {
        double singlePeak = Double.NaN;
        public double SinglePeak
        {
            get { return singlePeak; }
            set { singlePeak = value; }
        }

        /// <summary>
        /// Null until AddSpectrumRange runs or a load finds a "Ranges" element; HasRanges checks
        /// only for null, so an empty list still counts.
        /// </summary>
        Collection<SpectrumRange> ranges;

        public Collection<SpectrumRange> Ranges
        {
            get { return ranges; }
        }
        public bool HasRanges
        {
            get { return ranges != null; }
        }

        public double SinglePeakOrMeanRangeValue
        {
            get
            {
                // Uses only the first range: for a range from 500 to 550 the result is 500 + 50 /
                // 2 = 525. Without ranges the single peak is returned, which may be NaN.
                double singlePeak = Double.NaN;
                if (HasRanges)
                {
                    SpectrumRange r = Ranges[0];
                    singlePeak = r.Start + (r.End - r.Start) / 2;
                }
                else
                {
                    singlePeak = SinglePeak;
                }
                return singlePeak;
            }
            set
            {
                if (HasRanges)
                {
                    SpectrumRange r = Ranges[0];
                    // Collapses the first range to a point, so setting 520 on 500 to 550 leaves
                    // 520 to 520; any other ranges are kept unchanged.
                    r.Start = r.End = value;
                }
                else
                    SinglePeak = value;
            }
        }


        public void AddSpectrumRange(double start, double end)
        {
            if (ranges == null)
                ranges = new Collection<SpectrumRange>();
            SpectrumRange range = new SpectrumRange(start, end);
            ranges.Add(range);
        }

        public SpectrumCharacteristic Clone()
        {
            SpectrumCharacteristic sc = new SpectrumCharacteristic();
            sc.singlePeak = this.singlePeak;
            if (this.ranges != null)
            {
                foreach (SpectrumRange r in this.Ranges )
                {
                    // The ranges are rebuilt as new SpectrumRange objects; a non-null but empty
                    // list is not recreated, so the copy then reports HasRanges false.
                    sc.AddSpectrumRange(r.Start, r.End);
                }
            }
            return sc;

        }

        public override string ToString()
        {
            return this.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        public string ToString(IFormatProvider provider)
        {
            if (this.HasRanges)
            {
                StringBuilder sb = new StringBuilder(); ;
                foreach (SpectrumRange r in ranges)
                {
                    if (sb.Length > 0)
                        sb.Append(",");
                    // The display text uses the rounded form of each range, while SaveToXml writes
                    // the plain ToString form.
                    sb.Append(r.RoundedValuesToString(provider));
                }
                return sb.ToString();
            }
            else if (!Double.IsNaN(this.singlePeak))
            {
                // Adds 0.5 and truncates, so 488.4 gives "488" and 488.5 gives "489".
                return ((int)(singlePeak + 0.5)).ToString(provider);
            }
            else
                return string.Empty;
        }

        #region IXPersistable Members

        public void LoadFromXml(IXStorage st)
        {
            this.singlePeak = st.GetElementValue("SinglePeak", double.NaN);
            // Reset first so that ranges from an earlier load do not survive when the element is
            // missing.
            this.ranges = null;
            if (st.HasElement("Ranges"))
            {
                this.ranges = new Collection<SpectrumRange>();
                string r = st.GetElementValue("Ranges", string.Empty);
                string[] ranges = r.Split(',');
                foreach (string s in ranges)
                {
                    SpectrumRange range = SpectrumRange.Parse(s);
                    this.ranges.Add(range);
                }
            }
        }

        public void SaveToXml(IXStorage st)
        {
            // The peak and the ranges are saved independently, so both elements can be present at
            // once.
            if (!Double.IsNaN(this.singlePeak))
            {
                st.SetElementValue("SinglePeak", singlePeak);
            }
            else
            {
                st.RemoveElement("SinglePeak");
            }
            if (this.ranges != null)
            {
                StringBuilder sb = new StringBuilder(); ;
                foreach (SpectrumRange r in this.Ranges)
                {
                    if (sb.Length > 0)
                        sb.Append(",");
                    sb.Append(r.ToString());
                }
                st.SetElementValue("Ranges", sb.ToString());
            }
            else
            {
                st.RemoveElement("Ranges");
            }
        }

        #endregion
    }
}
