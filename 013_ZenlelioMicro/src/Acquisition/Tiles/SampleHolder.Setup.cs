/*
 * What the tiles setup reads and sets on a sample holder besides its regions: change
 * notification and the events its overlay follows (support points of a region removed, an array
 * filled or emptied), calibration and tile settings, the fill grade of template shapes, the
 * number of tiles in all, the support points a surface degree needs, and export/import as an XML
 * file (positions also from a CSV file).
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;

namespace Zenlelio.Micro.Acquisition
{
    public partial class SampleHolder : INotifyPropertyChanged
    {
        /// <summary>The extension of exported sample holder files (XML).</summary>
        public const string Extension = ".xml";

        /// <summary>The extension of position lists (one position a line: X, Y and optionally Z, comma separated).</summary>
        public const string CSVExtension = ".csv";

        private const double LowestTemplateShapesFillGrade = 0.1;
        private const double HighestTemplateShapesFillGrade = 1.0;

        private bool isCalibrated;
        private bool isConstantTiles;
        private bool useBacklashCorrection;
        private Point stageReferencePoint;
        private double templateShapesFillGrade = HighestTemplateShapesFillGrade;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Raised when support points of a tile region were removed.</summary>
        public event EventHandler<TileRegionModifiedEventArgs> TileRegionSupportPointsRemoved;

        /// <summary>Raised when the positions of an array were laid out anew.</summary>
        public event EventHandler<SingleTileRegionArrayModifiedEventArgs> SingleTileRegionArrayFilled;

        /// <summary>Raised when positions of an array were removed.</summary>
        public event EventHandler<SingleTileRegionArrayModifiedEventArgs> SingleTileRegionArrayItemsRemoved;

        public double MinOverlap
        {
            get { return 0.0; }
        }

        public double MaxOverlap
        {
            get { return 0.5; }
        }

        /// <summary>The smallest share of a template shape that its tile region covers.</summary>
        public double MinTemplateShapesFillGrade
        {
            get { return LowestTemplateShapesFillGrade; }
        }

        public double MaxTemplateShapesFillGrade
        {
            get { return HighestTemplateShapesFillGrade; }
        }

        /// <summary>Whether the template has been aligned to the stage (see <see cref="StageReferencePoint"/>).</summary>
        public bool IsCalibrated
        {
            get { return isCalibrated; }
            set { SetField(ref isCalibrated, value, "IsCalibrated"); }
        }

        /// <summary>Whether the tile regions keep their number of tiles when the tile size changes.</summary>
        public bool IsConstantTiles
        {
            get { return isConstantTiles; }
            set { SetField(ref isConstantTiles, value, "IsConstantTiles"); }
        }

        /// <summary>Whether the stage approaches every position from the same side.</summary>
        public bool UseBacklashCorrection
        {
            get { return useBacklashCorrection; }
            set { SetField(ref useBacklashCorrection, value, "UseBacklashCorrection"); }
        }

        /// <summary>The stage position of the template's reference point, found by calibration.</summary>
        public Point StageReferencePoint
        {
            get { return stageReferencePoint; }
            set { SetField(ref stageReferencePoint, value, "StageReferencePoint"); }
        }

        /// <summary>
        /// The share (<see cref="MinTemplateShapesFillGrade"/> .. <see cref="MaxTemplateShapesFillGrade"/>) of
        /// each template shape that the tile region made for it covers.
        /// </summary>
        public double TemplateShapesFillGrade
        {
            get { return templateShapesFillGrade; }
            set { SetField(ref templateShapesFillGrade, Math.Max(LowestTemplateShapesFillGrade, Math.Min(HighestTemplateShapesFillGrade, value)), "TemplateShapesFillGrade"); }
        }

        /// <summary>
        /// The number of tiles acquired: the tiles of the tile regions used for acquisition and the
        /// used single tile regions, those of the arrays included.
        /// </summary>
        public int TilesCount
        {
            get
            {
                return TileRegions.Where(r => r.IsUsedForAcquisition).Sum(r => r.TilesCount)
                    + SingleTileRegions.Count(r => r.IsUsedForAcquisition)
                    + SingleTileRegionArrays.Where(a => a.IsUsedForAcquisition).Sum(a => a.SingleTileRegions.Count(r => r.IsUsedForAcquisition));
            }
        }

        /// <summary>
        /// The least number of support points a focus surface of the given polynomial degree is
        /// fitted through: its number of coefficients, (degree + 1)(degree + 2) / 2.
        /// </summary>
        public static int CalculateSupportPointsThreshold(int degree)
        {
            if (degree < 0)
            {
                throw new ArgumentOutOfRangeException("degree");
            }

            return (degree + 1) * (degree + 2) / 2;
        }

        /// <summary>
        /// The single tile regions used for acquisition, those of the used arrays included, in scan
        /// order (rows from the top, each from the left).
        /// </summary>
        public IList<IPositionedRegion> CalculateSortedSingleTileRegions()
        {
            IEnumerable<SingleTileRegion> regions = SingleTileRegions
                .Concat(SingleTileRegionArrays.Where(a => a.IsUsedForAcquisition).SelectMany(a => a.SingleTileRegions))
                .Where(r => r.IsUsedForAcquisition);
            return regions.OrderBy(r => r.Y).ThenBy(r => r.X).Cast<IPositionedRegion>().ToList();
        }

        /// <summary>Stops the tile regions announcing their tiles while many of them change.</summary>
        public void DisableTileRegionsTilesCalculation()
        {
            foreach (TileRegion region in TileRegions)
            {
                region.IsTilesCalculationEnabled = false;
            }
        }

        /// <summary>Lets the tile regions announce their tiles again; with recalculate, at once.</summary>
        public void EnableTileRegionsTilesCalculation(bool recalculate)
        {
            foreach (TileRegion region in TileRegions)
            {
                if (recalculate)
                {
                    region.IsTilesCalculationEnabled = true;
                }
                else
                {
                    region.SetTilesCalculationEnabledQuietly();
                }
            }
        }

        /// <summary>Writes the sample holder to an XML file.</summary>
        public void SaveCopy(string fileName)
        {
            this.SaveToXmlFile("SampleHolder", fileName);
        }

        /// <summary>
        /// Reads the sample holder from a file written by <see cref="SaveCopy"/>, or takes the
        /// positions of a CSV file (X, Y and optionally Z a line; lines that are no numbers, such as
        /// a header, are passed over) as its single tile regions.
        /// </summary>
        public void Open(string fileName)
        {
            if (string.Equals(Path.GetExtension(fileName), CSVExtension, StringComparison.OrdinalIgnoreCase))
            {
                var positions = new List<SingleTileRegion>();
                foreach (string line in File.ReadAllLines(fileName))
                {
                    string[] fields = line.Split(',', ';', '\t');
                    double x, y, z = 0;
                    if (fields.Length >= 2
                        && double.TryParse(fields[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
                        && double.TryParse(fields[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y)
                        && (fields.Length < 3 || double.TryParse(fields[2], NumberStyles.Float, CultureInfo.InvariantCulture, out z)))
                    {
                        positions.Add(new SingleTileRegion { Name = (positions.Count + 1).ToString(CultureInfo.InvariantCulture), X = x, Y = y, Z = z });
                    }
                }

                TileRegions.Clear();
                SingleTileRegionArrays.Clear();
                SingleTileRegions.Clear();
                foreach (SingleTileRegion position in positions)
                {
                    SingleTileRegions.Add(position);
                }
            }
            else
            {
                this.LoadFromXmlFile(fileName);
            }

            OnPropertyChanged(string.Empty);
        }

        private void OnTileRegionsMembershipChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (TileRegion region in e.OldItems)
                {
                    region.SupportPoints.CollectionChanged -= OnSupportPointsChanged;
                }
            }

            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // The removed regions are not known after a reset: follow the current ones anew.
                foreach (TileRegion region in TileRegions)
                {
                    region.SupportPoints.CollectionChanged -= OnSupportPointsChanged;
                }
            }

            foreach (TileRegion region in e.Action == NotifyCollectionChangedAction.Reset ? TileRegions : e.NewItems ?? new TileRegion[0])
            {
                region.SupportPoints.CollectionChanged += OnSupportPointsChanged;
            }
        }

        private void OnSupportPointsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action != NotifyCollectionChangedAction.Remove && e.Action != NotifyCollectionChangedAction.Reset && e.Action != NotifyCollectionChangedAction.Replace)
            {
                return;
            }

            TileRegion region = TileRegions.FirstOrDefault(r => r.SupportPoints == sender);
            EventHandler<TileRegionModifiedEventArgs> handler = TileRegionSupportPointsRemoved;
            if (region != null && handler != null)
            {
                handler(this, new TileRegionModifiedEventArgs(region));
            }
        }

        private void OnSingleTileRegionArraysChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (SingleTileRegionArray array in e.OldItems)
                {
                    Unfollow(array);
                }
            }

            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                foreach (SingleTileRegionArray array in SingleTileRegionArrays)
                {
                    Unfollow(array);
                }
            }

            foreach (SingleTileRegionArray array in e.Action == NotifyCollectionChangedAction.Reset ? SingleTileRegionArrays : e.NewItems ?? new SingleTileRegionArray[0])
            {
                array.Filled += OnArrayFilled;
                array.SingleTileRegions.CollectionChanged += OnArrayItemsChanged;
            }
        }

        private void Unfollow(SingleTileRegionArray array)
        {
            array.Filled -= OnArrayFilled;
            array.SingleTileRegions.CollectionChanged -= OnArrayItemsChanged;
        }

        private void OnArrayFilled(object sender, EventArgs e)
        {
            EventHandler<SingleTileRegionArrayModifiedEventArgs> handler = SingleTileRegionArrayFilled;
            if (handler != null)
            {
                handler(this, new SingleTileRegionArrayModifiedEventArgs((SingleTileRegionArray)sender));
            }
        }

        private void OnArrayItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action != NotifyCollectionChangedAction.Remove && e.Action != NotifyCollectionChangedAction.Reset && e.Action != NotifyCollectionChangedAction.Replace)
            {
                return;
            }

            SingleTileRegionArray array = SingleTileRegionArrays.FirstOrDefault(a => a.SingleTileRegions == sender);
            EventHandler<SingleTileRegionArrayModifiedEventArgs> handler = SingleTileRegionArrayItemsRemoved;
            if (array != null && handler != null)
            {
                handler(this, new SingleTileRegionArrayModifiedEventArgs(array));
            }
        }

        private void SetField<T>(ref T field, T value, string propertyName)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                OnPropertyChanged(propertyName);
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
