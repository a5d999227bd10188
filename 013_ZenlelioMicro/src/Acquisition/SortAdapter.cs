/* encoding: utf-8 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro.Analyzing.Apl;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Diagnostics;
using CyriTix;
using Ts = System.Tuple<Zenlelio.Micro.Analyzing.Regions.Regions2d,
                        Zenlelio.Micro.Analyzing.Regions.Regions2d>;

namespace Zenlelio.Micro.Acquisition
{
    
    /// <summary>
    /// works on the TissueDetector-Pixel-Regions.
    /// PixelRegions have 3 layers
    ///  
    /// 1. the lowsplit or the root (int) it is the CoreImage::Label with the hightest split (32 splits)
    ///    they can be the stuff on the right outside glas, stuff on the middle outside glas or somewhere else.
    ///    
    /// 2. size becomes bigger
    ///    2a. the regions on the outside glas should get thrown away.
    ///    
    /// 3. could be left intact until we know that we are not going to fuse them with another
    ///    region
    ///    
    /// 4. fuse to simple regions with the others. fuse only regions that were split because of elongation
    ///     or bigger surface.    
    /// </summary>
    internal class SortAdapter
    {
        /// <summary>
        /// Static and shared by every adapter: Setup must run before SelectRegions, because the
        /// border and shape scoring read settings and wholeImage, and each later Setup call
        /// replaces them for all adapters.
        /// </summary>
        private static PreScanSetting settings;
        private static ImageDocument wholeImage;
        private static Analyzer2dData analyzer;
        /// <summary>
        /// The set of pixels this adapter scores; it is also the adapter's key in the region tree
        /// dictionary.
        /// </summary>
        private PixelRegion region;
        private Region2d region2d;
        /// <summary>
        /// Shape, position, size and marker scores in 0..1 set by EvaluateBorderPoints and
        /// EvaluateShape; regionScore combines them, and childrenScore and totalScore are filled by
        /// the tree passes in DistributeScore.
        /// </summary>
        private double verticalScore;
        private double horsontalScore;
        private double toBigScore;
        private double regionScore;
        private double totalScore;
        private double outsideScore;
        private double childrenScore;
        private double isMarkerScore;
        private double toFussyScore;

        /// <summary>
        /// Counts the adapters given a totalScore; DistributeScore resets it before each pass.
        /// </summary>
        private static int totalScoreCalculated;

        /// <summary>
        /// NaN means not computed yet; Area fills it on first use.
        /// </summary>
        private double area = Double.NaN;
        static Predicate<SortAdapter> ge;

        internal SortAdapter(PixelRegion region)
        {
            this.region = region;
            // Stays NaN until CalculateScores runs; adapters created for parent regions never get
            // it, and their scores come only from their children.
            regionScore = double.NaN;
        }

        public static void Setup(PreScanSetting settings, ImageDocument wholeImage)
        {
            SortAdapter.settings = settings;
            SortAdapter.wholeImage = wholeImage;
            SortAdapter.analyzer = new Analyzer2dData();
        }

        public static void CaluclateFeatures()
        {
        }

        /// <summary>
        /// select the best regions and join them 
        /// </summary>
        /// <param name="regions"></param>
        /// <returns></returns>
        public static Tuple<Regions2d, Regions2d> SelectRegions(Regions2d regions)
        {
            // splitted keeps each wrapped input region as a tree root, total the pieces
            // SplitRegion returns; only the pieces are scored directly.
            List<PixelRegion> splitted = new List<PixelRegion>();
            List<SortAdapter> total = new List<SortAdapter>();

            foreach (var item in regions.Regions)
            {
                PixelRegion pg = new PixelRegion(item);
                splitted.Add(pg);
                IList<PixelRegion> micro = pg.SplitRegion(8);
                foreach (PixelRegion p in micro)
                {
                    total.Add(new SortAdapter(p));
                }
            }

            foreach (var sa in total)
            {
                // Every piece needs its regionScore before DistributeScore, which builds the
                // parent scores from these leaves.
                sa.CalculateScores();
            }

            Dictionary<PixelRegion, SortAdapter> tree = DistributeScore(splitted, total);
            // A leaf is selected when its totalScore exceeds 0.5; the tuple holds the joined
            // selected regions first and the rejected leaves second.
            return SelectAndJoin(tree, r => r.totalScore > 0.5);
        }

        /// <summary>
        /// The instance of a region converted into a Region2d just for reutilizing statistic functions from Analyzer2d.cs
        /// </summary>
        public Region2d Region2d
        {
            get
            {
                // Converted once and cached; Area and the shape scoring reuse it.
                return region2d ?? (region2d = region.ToRegion2d());
            }
        }
        /// <summary>
        /// The instance of the number of pixels of the region.
        /// </summary>
        public double Area
        {
            get
            {
                if (Double.IsNaN(area))
                {
                    area = Region2d.Area;
                }
                return area;
            }
        }
        /// <summary>
        /// non recursive region calculation (top, left and right region scores)
        /// </summary>
        internal void CalculateScores()
        {
            // Order matters: CalcRegionScore reads the scores the first two calls set.
            EvaluateBorderPoints();
            EvaluateShape();
            CalcRegionScore();
        }

        private void CalcRegionScore()
        {
            // Usable area: BorderLeft 100 gives left 150, and with a 4000 px wide image and
            // BorderRight 200, right is 3800.
            long left = settings.BorderLeft + Math.Min(100, settings.BorderLeft / 2);
            long right = wholeImage.Bounds.SizeX - settings.BorderRight;
            long top = settings.BorderTop;
            long bottom = wholeImage.Bounds.SizeY - settings.BorderBottom;

            double fullWidth = right - left;
            double halfWidth = fullWidth / 2;
            double fullHeight = bottom - top;
            double halfHeight = fullHeight / 2;

            // Distance of the centre from the middle of the usable area relative to halfWidth (or
            // halfHeight), clamped to 0.4..1: with left 0 and halfWidth 1000, X 1500 gives 0.5 and
            // X 1100 gives 0.1, raised to 0.4.
            double middleVertic = Math.Min(1.0, Math.Max(0.4, (Math.Abs(region.Centerpoint.X - (left + halfWidth)) / halfWidth)));
            double middleHorz = Math.Min(1.0, Math.Max(0.4, (Math.Abs(region.Centerpoint.Y - (top + halfHeight)) / halfHeight)));

            List<Tuple<double, double>> weighedScores = new List<Tuple<double, double>>();
            // A flat shape (score above 0.5) adds the value 1 - score, weighted more the farther
            // the region sits from the middle, so strongly flat regions away from the centre pull
            // the result down.
            if (horsontalScore > 0.5)
            {
                weighedScores.Add(new Tuple<double, double>(1 - horsontalScore, middleHorz));
            }
            if (verticalScore > 0.5)
            {
                weighedScores.Add(new Tuple<double, double>(1 - verticalScore, middleVertic + verticalScore / 2));
            }
            // Value 0 with the penalty as its weight: a larger toBigScore or toFussyScore pulls
            // the average toward 0 without adding anything.
            weighedScores.Add(new Tuple<double, double>(0, toBigScore));
            weighedScores.Add(new Tuple<double, double>(0, toFussyScore));
            // This term has weight 1, so weights is never below 1 and the division below never
            // divides by zero.
            weighedScores.Add(new Tuple<double, double>(outsideScore, 1));
            if (outsideScore <= 0.2)
            {
                // Regions largely past the borders (outsideScore up to 0.2) get a second copy of
                // that low value, giving it more weight.
                weighedScores.Add(new Tuple<double, double>(outsideScore, 1 - outsideScore));
            }
            if (isMarkerScore > 0)
            {
                weighedScores.Add(new Tuple<double, double>(0, isMarkerScore));
            }

            double weights = 0;
            double score = 0;
            foreach (Tuple<double, double> ws in weighedScores)
            {
                score += ws.Item1 * ws.Item2;
                weights += ws.Item2;
            }
            // Example: no shape, size or marker penalty and outsideScore 0.9 gives 0.9 / 1 = 0.9;
            // outsideScore 0.1 gives (0.1 + 0.1 × 0.9) / 1.9 = 0.1.
            regionScore = score / weights;
        }

        private double DedectMarker(Point32 marker, int markerSize)
        {
            // A negative X or a non-positive size means no marker was configured, so every region
            // scores 0.
            if (marker.X < 0 || markerSize <= 0)
            {
                return 0;
            }
            // Regions larger than four marker squares are not markers: size 40 allows at most 6400
            // pixels.
            if (Area > 4 * markerSize * markerSize)
            {
                return 0;
            }
            // The region must lie right of marker.X - size and within size of marker.Y vertically.
            if (region.Left < marker.X - markerSize)
            {
                return 0;
            }
            if (region.Top < marker.Y - markerSize)
            {
                return 0;
            }
            if (region.Bottom > marker.Y + markerSize)
            {
                return 0;
            }

            double dist = PixelRegion.PixelDistance(region.Centerpoint, marker);

            int halfSize = markerSize / 2;
            // The score falls linearly with centre distance: size 40 gives halfSize 20, so
            // distance 20 scores 1, 40 scores 0.5 and 60 or more scores 0.
            double distFactor = (dist - halfSize) / markerSize;
            return ClipToScore(1 - distFactor);
        }

        private void EvaluateBorderPoints()
        {
            // Limits sit inside the borders by up to 120 pixels on the left and 60 elsewhere:
            // BorderLeft 100 gives left 200, BorderTop 30 gives top 60.
            long left = settings.BorderLeft + Math.Min(120, settings.BorderLeft);
            long right = wholeImage.Bounds.SizeX - settings.BorderRight - Math.Min(60, settings.BorderRight);
            long top = settings.BorderTop + Math.Min(60, settings.BorderTop);
            long bottom = wholeImage.Bounds.SizeY - settings.BorderBottom - Math.Min(60, settings.BorderBottom);

            double score = 0;
            // Per-pixel overshoot ranges from -0.5 for pixels well inside to 2 for pixels two
            // border widths outside.
            double maxOvershoot = 2;
            double minOvershoot = -0.5;

            foreach (var p in region.Pixel)
            {
                double outsideX = minOvershoot;
                if (p.X < left * 2)
                {
                    // With BorderLeft 100 (left 200): X 150 gives 0.5, X 0 gives 2, and X 300
                    // gives -1, later raised to -0.5.
                    outsideX = Math.Min(maxOvershoot, (left - p.X) / (double)settings.BorderLeft);
                }
                else if (p.X > right - settings.BorderRight)
                {
                    outsideX = Math.Min(maxOvershoot, (p.X - right) / (double)settings.BorderRight);
                }

                double outsideY = minOvershoot;
                if (p.Y < top * 2)
                {
                    outsideY = Math.Min(maxOvershoot, (top - p.Y) / (double)settings.BorderTop);
                }
                else if (p.Y > bottom - settings.BorderBottom)
                {
                    outsideY = Math.Min(maxOvershoot, (p.Y - bottom) / (double)settings.BorderBottom);
                }

                // The worse of the two directions counts for each pixel.
                double outside = Math.Max(outsideX, outsideY);
                score += Math.Max(minOvershoot, outside);
            }
            score /= region.Pixel.Count;
            // The mean overshoot is clipped to 0..1 and inverted: a region entirely inside
            // averages -0.5 and scores 1, one on average a full border width out scores 0.
            outsideScore = 1 - ClipToScore(score);
        }

        private void EvaluateShape()
        {
            // Only regions up to 80 pixels tall can score as flat: height 10 and width 50 gives 1
            // - 0.2 = 0.8; square or taller shapes score 0.
            if (region.Height > 80)
            {
                horsontalScore = 0;
            }
            else
            {
                horsontalScore = 1 - Math.Min(1.0, (double)region.Height / region.Width);
            }

            // vertical ratio should be the best (yes sometimes it is a vertical slide ok
            // 2 slides is ok but 6 or 8 is not very much ;-)

            if (region.Width > 80)
            {
                verticalScore = 0;
            }
            else
            {
                verticalScore = 1 - Math.Min(1.0, (double)region.Width / region.Height);
            }
            // The same usable area as in CalcRegionScore, used as a box for the centre test and as
            // the reference area for toBigScore.
            double left = settings.BorderLeft + Math.Min(100, settings.BorderLeft / 2);
            double width = wholeImage.Bounds.SizeX - settings.BorderRight - left;
            double height = wholeImage.Bounds.SizeY - settings.BorderTop - settings.BorderBottom;
            double middelEllipseArea = height * width;
            double centerX = left + width / 2;
            double centerY = settings.BorderTop + height / 2;
            // region inside
            double xdist = Math.Abs((region.Centerpoint.X - centerX) / (width / 4)) - 0.75;
            double ydist = Math.Abs((region.Centerpoint.Y - centerY) / (height / 4)) - 0.75;
            // 0 within 0.75 quarter-widths of the centre, rising to 1 at 1.75: with width 4000, an
            // offset of 1000 gives 0.25 and 1750 or more gives 1.
            double iDist = ClipToScore(Math.Max(xdist, ydist));

            // The outline term is clipped to 0..1 and multiplied by iDist, so toFussyScore stays 0
            // for regions whose centre is near the middle.
            double outS = ClipToScore(region.Outline - Area / Math.PI);
            toFussyScore = outS * iDist;

            // not to big 
            double coveredArea = Area / middelEllipseArea;
            // Share of the usable area: 0.4 or less scores 0, 0.65 scores 0.5, 0.9 or more scores
            // 1.
            toBigScore = ClipToScore((coveredArea - 0.4) * 2);
            // Both marker points share MarkerX and MarkerWidth; the better of the two matches is
            // kept.
            isMarkerScore = DedectMarker(new Point32(settings.MarkerX, settings.MarkerY1), settings.MarkerWidth);
            isMarkerScore = Math.Max(isMarkerScore, DedectMarker(new Point32(settings.MarkerX, settings.MarkerY2), settings.MarkerWidth));
        }

        /// <summary>
        /// the simple selection alghrithms to cut out good region.
        /// </summary>
        /// <param name="regions"></param>
        internal static Tuple<Regions2d, Regions2d> Select(List<SortAdapter> regions, double splitpoint = 0.5)
        {
            // Splits the regions by toFussyScore alone against splitpoint; regionScore and
            // totalScore are not consulted.
            Regions2d good = new Regions2d("4yes", 3);
            Regions2d bad = new Regions2d("1yes", 2);
            foreach (SortAdapter sa in regions)
            {
                Region2d my = sa.region.ToRegion2d();
                if (sa.toFussyScore > splitpoint)
                {
                    good.Add(my);
                }
                else
                {
                    bad.Add(my);
                }
            }
            return Tuple.Create(good, bad);
        }
        #region region tree handling recursive functions
        /// <summary>
        /// recursive adding the parent regions, because it could happen that in the four directions splitting process
        /// a region is clipped by the center.  
        /// </summary>
        /// <param name="dict"></param>
        /// <param name="adapded"></param>
        private static void RecursiveAddToDict(Dictionary<PixelRegion, SortAdapter> dict, SortAdapter adapded)
        {
            // Walks up the parent chain adding adapters for missing ancestors; it stops at the
            // first ancestor already present, whose own ancestors were added when it was.
            PixelRegion pparent = adapded.region.Parent;
            if (pparent != null && !dict.ContainsKey(pparent))
            {
                SortAdapter sa = new SortAdapter(pparent);
                dict.Add(pparent, sa);
                RecursiveAddToDict(dict, sa);
            }
        }
        /// <summary>
        /// Recursive function that goes to the bottom of the tree and calculates backwards the scores
        /// </summary>
        /// <param name="dict">regions dictionary</param>
        /// <param name="adapter">SortingAdapter for each region in the tree</param>
        private static void CalcChildenScore(Dictionary<PixelRegion, SortAdapter> dict, SortAdapter adapter)
        {
            // Post-order: children get their childrenScore before the parent averages them.
            foreach (var child in adapter.region.Children)
            {
                SortAdapter recurse = dict[child];
                CalcChildenScore(dict, recurse);
            }

            // A parent's score is the outline-weighted mean of its children's: outlines 100 and
            // 300 with scores 0.2 and 0.6 give (20 + 180) / 400 = 0.5; a leaf passes on its own
            // regionScore. Every child must be in dict or the indexer throws KeyNotFoundException.
            if (adapter.region.Children.Count > 0)
            {
                double weights = 0;
                double scores = 0;
                foreach (var child in adapter.region.Children)
                {
                    SortAdapter sa = dict[child];
                    weights += sa.region.Outline;
                    scores += sa.childrenScore * sa.region.Outline;
                }
                adapter.childrenScore = scores / weights;
            }
            else
            {
                // end of the tree
                adapter.childrenScore = adapter.regionScore;
            }
        }
        /// <summary>
        /// The goal of the score propagation is to decide given the twin scores for each region which should be selected and which shoud be ignored
        /// some of the scores are coinciding but operation is not trivial at all. 
        /// This method propagate the scores from a parent region into a children region taking into account that only a set of the children will be considered
        /// on the final solution and some others will be considered part of the background
        /// </summary>
        /// <param name="dict"></param>
        /// <param name="parent"></param>
        private static void CalcTotalScore(Dictionary<PixelRegion, SortAdapter> dict, SortAdapter parent)
        {
            // The parent's children average weighted by its pixel count, the parent side of the
            // blend below.
            double weightedScores = parent.childrenScore * parent.region.Pixel.Count;
            if (parent.region.Children.Count == 0)
            {
                // A root without children keeps its own regionScore.
                parent.totalScore = parent.regionScore;
                ++totalScoreCalculated;
            }
            else
            {
                // for each children we calculate the normalized score relative to the parent calculated
                // on the previous recursion step.
                foreach (var child in parent.region.Children)
                {
                    SortAdapter sa = dict[child];
                    // Only leaves get a totalScore here; a child with children of its own is
                    // recursed into, and its leaves blend with that child's childrenScore, so
                    // inner adapters keep totalScore 0.
                    if (child.Children.Count == 0)
                    {
                        // it is a leaf in the tree so we can assign its final score
                        double localDimentionPriority = sa.regionScore * ((double)sa.region.Pixel.Count + 300);
                        // Example: parent 1000 px with childrenScore 0.4 gives 400; a leaf of 200
                        // px with regionScore 0.9 gives 0.9 × 500 = 450; normPar = 850 / 1500 ≈
                        // 0.567 and the total is (0.567 × 2 + 0.9) / 3 ≈ 0.678. The extra 300
                        // pixels give small leaves more pull against a large parent.
                        double normPar = (localDimentionPriority + weightedScores) / (parent.region.Pixel.Count + sa.region.Pixel.Count + 300);
                        sa.totalScore = (normPar + normPar + sa.regionScore) / 3;
                        ++totalScoreCalculated;
                    }
                    else
                    {
                        // go deeper
                        CalcTotalScore(dict, sa);
                    }
                }
            }
        }

        public static Dictionary<PixelRegion, SortAdapter> DistributeScore(IList<PixelRegion> input, IList<SortAdapter> splitted)
        {
            // Leaves first; a region listed twice makes Add throw ArgumentException.
            Dictionary<PixelRegion, SortAdapter> dict = new Dictionary<PixelRegion, SortAdapter>();
            foreach (var sa in splitted)
            {
                dict.Add(sa.region, sa);
            }

            foreach (var sa in splitted)
            {
                RecursiveAddToDict(dict, sa);
            }

            // Children scores must be complete for every root before any total is computed,
            // because CalcTotalScore reads each parent's childrenScore.
            foreach (var sa in dict.Values)
            {
                if (sa.region.Parent == null)
                {
                    CalcChildenScore(dict, sa);
                }
            }
            totalScoreCalculated = 0;

            foreach (var sa in dict.Values)
            {
                if (sa.region.Parent == null)
                {
                    CalcTotalScore(dict, sa);
                }
            }
            return dict;
        }

        /// <summary>
        /// select and joint regions using a tree search.
        /// </summary>
        /// <param name="dict"></param>
        /// <param name="pred"></param>
        /// <returns></returns>
        internal static Ts SelectAndJoin(Dictionary<PixelRegion, SortAdapter> dict,
                                         Predicate<SortAdapter> pred)
        {
            // good collects at most one region per root, bad every leaf the predicate rejects.
            Regions2d good = new Regions2d("4yes", 3);
            Regions2d bad = new Regions2d("1yes", 2);
            foreach (SortAdapter sa in dict.Values)
            {
                if (sa.region.Parent == null)
                {
                    var res = SelectAndJoinRecursive(dict, pred, sa);
                    // A root whose leaves all fail yields null and adds nothing.
                    if (res.Item1 != null)
                    {
                        good.Add(res.Item1.ToRegion2d());
                    }
                }
                // Checked for every adapter, so rejected leaves are collected whether or not their
                // root produced a region.
                if (sa.region.Children.Count == 0 && pred(sa) == false)
                {
                    bad.Add(sa.region.ToRegion2d());
                }
            }
            return new Ts(good, bad);
        }

        private static Tuple<PixelRegion, bool> SelectAndJoinRecursive(Dictionary<PixelRegion, SortAdapter> dict,
                                                       Predicate<SortAdapter> pred,
                                                       SortAdapter region)
        {
            PixelRegion joined = null;
            if (region.region.Children.Count == 0)
            {
                // A leaf is either taken as is or dropped, and its flag tells the parent whether
                // it passed.
                if (pred(region))
                {
                    return new Tuple<PixelRegion, bool>(region.region, true);
                }
                else
                {
                    return new Tuple<PixelRegion, bool>(null, false);
                }
            }
            else
            {
                bool allowed = true;
                foreach (PixelRegion child in region.region.Children)
                {
                    var recurse = SelectAndJoinRecursive(dict, pred, dict[child]);
                    // allowed stays true only if every child subtree passed completely.
                    allowed &= recurse.Item2;
                    if (joined == null)
                    {
                        joined = recurse.Item1;
                    }
                    else
                    {
                        joined.Join(recurse.Item1);
                    }
                }
                if (allowed)
                {
                    // When all children pass, the whole parent region is returned rather than the
                    // joined pieces; otherwise the children's results combined with Join are
                    // passed up, flagged as not allowed.
                    return new Tuple<PixelRegion, bool>(region.region, allowed);
                }
                else
                {
                    return new Tuple<PixelRegion, bool>(joined, allowed);
                }
            }
        }
        #endregion
        #region mathematical and score auxiliar functions
        private static double ScoreInverseMin(double value)
        {
            // Values below Double.Epsilon give 0; otherwise the result is at most 1, e.g. 0.5 and
            // 2 both give 0.5.
            if (value < Double.Epsilon)
            {
                return 0;
            }
            else
            {
                return Math.Min(value, 1 / value);
            }
        }

        internal static bool IsValidScore(double s)
        {
            // True only for 0..1 inclusive; NaN fails the comparisons and is also excluded
            // explicitly.
            return s <= 1
                   && s >= 0
                   && !Double.IsNaN(s);
        }

        internal static double ClipToScore(double score)
        {
            // Clamps to 0..1; NaN passes through because Math.Min and Math.Max return NaN when
            // either argument is NaN.
            return Math.Max(0.0, Math.Min(1.0, score));
        }
        #endregion
    }
}
