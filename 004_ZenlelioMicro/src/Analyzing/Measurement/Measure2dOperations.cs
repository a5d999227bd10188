/*
 * Sets class codes, selects regions into other collections, evaluates expressions, paints regions
 * or their inner and outer contours into images, and transforms or combines pixels under regions,
 * all driven by user-written expressions or delegates. String overloads compile the text with
 * Expression.GenerateProgram and GetInstance, call Initialize with the measurement, and then call
 * Calculate per region. A nonzero integer result counts as true. Most string overloads turn an
 * empty condition into a null processor, which the private workers read as "every region", except
 * Filter and FilterAppend, which then add nothing. The Connect methods walk the region-class tree
 * of the analysis settings and attach child regions to parent instances through overlap tests with
 * DefaultOverlap. ConnectFilter then rebuilds the flat region collections from the instances
 * created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro.Analyzing.Expression;
using Zenlelio.Micro.Analyzing.Regions;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Analyzing.Measurement
{
    /// <summary>
    /// Static helpers with no mutable state; the only shared value is DefaultOverlap. The recursive
    /// Connect handles a class before its children, so instances of a parent class already exist
    /// when its child classes are matched against them with GetList.
    /// </summary>
    public static class Measure2dOperations
    {
        /// <summary>
        /// Overlap threshold passed to every ItemsAtRegion call in the Connect methods.
        /// ItemsAtRegion uses it to decide which candidate regions belong to a parent region.
        /// Changing it changes which regions are linked in every hierarchy pattern at once.
        /// </summary>
        private const double DefaultOverlap = 0.6;

        /// <summary>
        /// Sets Class to classCode on each region whose condition expression gives a nonzero
        /// integer; all other regions keep their current class. Returns without changing anything
        /// when regions is null, when no processor can be built from the text, or when Initialize
        /// reports failure.
        /// </summary>
        public static void Classify(Measure2d meas, Regions2d regions, int classCode,
            string exprCondition)
        {
            if (regions == null)
            {
                return;
            }

            // Compiles the condition text against the measurement. GetInstance may return null,
            // and that ends the call before any region is touched.
            var sp = Expression.Expression.GenerateProgram(meas, exprCondition);
            IExpressionProcessor procConditionI = Expression.Expression.GetInstance(sp);
            if (procConditionI == null)
            {
                return;
            }

            // Initialize must succeed before Calculate is used. A false result leaves every class
            // as it was.
            if (!procConditionI.Initialize(meas))
            {
                return;
            }

            regions.Regions.ForEach(reg =>
            {
                // The result is truncated to int before the test, so a fractional result such as
                // 0.7 counts as false, while -1 or 2 count as true.
                var conditionResult = (int)procConditionI.Calculate(reg);
                if (conditionResult != 0)
                {
                    reg.Class = classCode;
                }
            });
        }

        /// <summary>
        /// Assigns every region the class computed by exprClassify. It delegates with an empty
        /// condition, so no region is skipped.
        /// </summary>
        public static void Classify(Measure2d meas, Regions2d regions, string exprClassify)
        {
            Classify(meas, regions, exprClassify, string.Empty);
        }

        /// <summary>
        /// Computes a class code per region from exprClassify and stores it in Class. It does this
        /// for all regions, or, when exprCondition is not empty, only for regions where the
        /// condition is nonzero. Initialize results are not checked on either path. The call
        /// returns silently when either processor cannot be created. exprCondition must not be null
        /// because its Length is read.
        /// </summary>
        public static void Classify(Measure2d meas, Regions2d regions, string exprClassify,
            string exprCondition)
        {
            if (regions == null)
            {
                return;
            }

            string sp = Expression.Expression.GenerateProgram(meas, exprClassify);
            IExpressionProcessor procClassCodeI = Expression.Expression.GetInstance(sp);

            if (procClassCodeI == null)
            {
                return;
            }
            procClassCodeI.Initialize(meas);

            // With an empty condition every region is reclassified. Example: an expression
            // yielding 3.8 for a region stores class 3 after truncation to int.
            if (exprCondition.Length == 0)
            {
                regions.Regions.ForEach(reg =>
                {
                    var classCode = (int)procClassCodeI.Calculate(reg);
                    reg.Class = classCode;
                });
            }
            else
            {
                // The local sp is reused for the condition program, and the class processor built
                // above stays in use for the loop below.
                sp = Expression.Expression.GenerateProgram(meas, exprCondition);
                IExpressionProcessor procConditionI = Expression.Expression.GetInstance(sp);
                if (procConditionI == null)
                {
                    return;
                }
                procConditionI.Initialize(meas);

                regions.Regions.ForEach(reg =>
                {
                    var conditionResult = (int)procConditionI.Calculate(reg);
                    if (conditionResult != 0)
                    {
                        // The class expression is evaluated only for regions that pass the
                        // condition. Regions that fail keep their previous class.
                        var classCode = (int)procClassCodeI.Calculate(reg);
                        reg.Class = classCode;
                    }
                });
            }
            // Raised once after the loop on both paths. The early returns above skip it.
            regions.RaiseCountChanged();
        }

        /// <summary>
        /// Builds the instance hierarchy in ric from the region collections in regscoll, starting
        /// at the root class of the settings, then brings the flat collections in line with the
        /// instances made. rcPrev2 and rcPrev1 act as the grandparent and parent of the root on the
        /// first step. When they are null, pattern matching begins one or two levels further down.
        /// </summary>
        internal static void Connect(Region2dInstanceCollection ric, Regions2dCollection regscoll,
            RegionClass rcPrev2, RegionClass rcPrev1, ImageAnalysisSetting ias)
        {
            // The order matters: ConnectFilter compares each collection's count with the instances
            // that this pass has just produced.
            Connect(ric, regscoll, rcPrev2, rcPrev1, ias.Root);

            ConnectFilter(ric, regscoll, ias);
        }

        /// <summary>
        /// Depth-first walk over the class tree that carries a window of three classes: the current
        /// class rc, its parent rcPrev1 and its grandparent rcPrev2. At each node it tests three
        /// shapes of that window and links the collection named after rc into the hierarchy. It
        /// then recurses into rc.Parts with the window shifted down one level. Example: root R of
        /// type Or, child C of type Collection, grandchild L of type Link; the call for L sees (R,
        /// C, L), matches the first test and links regc[L.Name] under a new C instance.
        /// </summary>
        private static void Connect(Region2dInstanceCollection ric, Regions2dCollection regc,
            RegionClass rcPrev2, RegionClass rcPrev1, RegionClass rc)
        {
            // Without a grandparent no pattern can match, so only the recursion below runs. Below
            // the top level the recursion always passes the previous rc as rcPrev1, which is
            // therefore set whenever rcPrev2 is.
            if (rcPrev2 != null)
            {
                // Or, Collection, Link: the Or branch of the five-argument Connect makes one
                // collection instance and places every region of the named collection under it.
                if (rcPrev2.RegionClassType == RegionClassType.Or
                    && rcPrev1.RegionClassType == RegionClassType.Collection
                    && rc.RegionClassType == RegionClassType.Link)
                {
                    string name = rc.Name;
                    // Classes without a collection of the same name in regc are passed over
                    // silently, but their children are still visited.
                    if (regc.Contains(name))
                    {
                        Regions2d parts = regc[name];
                        Connect(ric, rcPrev2, rcPrev1, rc, parts);
                    }
                }

                // Link, Collection, Link: each existing grandparent instance receives a collection
                // child that holds the regions overlapping it.
                if (rcPrev2.RegionClassType == RegionClassType.Link
                    && rcPrev1.RegionClassType == RegionClassType.Collection
                    && rc.RegionClassType == RegionClassType.Link)
                {
                    string name = rc.Name;
                    if (regc.Contains(name))
                    {
                        Regions2d parts = regc[name];
                        Connect(ric, rcPrev2, rcPrev1, rc, parts);
                    }
                }

                // A Link directly under a Link: each region of the child collection is attached to
                // every parent instance it overlaps. This test cannot fire together with the two
                // above, because they require rcPrev1 to be a Collection.
                if (rcPrev1.RegionClassType == RegionClassType.Link
                    && rc.RegionClassType == RegionClassType.Link)
                {
                    string name = rc.Name;
                    if (regc.Contains(name))
                    {
                        Regions2d parts = regc[name];
                        Connect(ric, rcPrev1, rc, parts);
                    }
                }
            }

            // Recursion runs after the links for rc are made, so instances of rc exist when its
            // own children look them up.
            foreach (RegionClass child in rc.Parts)
            {
                Connect(ric, regc, rcPrev1, rc, child);
            }
        }

        /// <summary>
        /// For every instance of the parent class, asks ItemsAtRegion which regions of regsInput1
        /// lie at the parent region with DefaultOverlap. Each match is added as a new
        /// Region2dInstance of regionClass to that parent's Parts. New instances take fresh IDs
        /// from ricoll and 0 as their first constructor argument. The regions' own IDs are not
        /// changed. Any null argument makes the call a no-op.
        /// </summary>
        private static void Connect(Region2dInstanceCollection ricoll, RegionClass regionClassParent,
            RegionClass regionClass, Regions2d regsInput1)
        {
            if (ricoll == null || regionClassParent == null || regionClass == null || regsInput1 == null)
            {
                return;
            }

            List<Region2dInstance> parents = ricoll.GetList(regionClassParent.ID);

            // One scratch collection serves all parents and is cleared at the start of each pass.
            // Capacity 256 is reserved once so typical match counts need no regrowth.
            Regions2d parts = new Regions2d(string.Empty, 0);
            parts.Capacity = 256;
            foreach (Region2dInstance sri in parents)
            {
                parts.Clear();
                Region2d reg = sri.Region;

                // Fills parts with the matches for this parent only. If the returned count is
                // zero, parts stays empty and the inner loop does nothing.
                regsInput1.ItemsAtRegion(reg, DefaultOverlap, parts);
                foreach (Region2d subReg in parts.Regions)
                {
                    int id = ricoll.GetNextInstanceID();
                    Region2dInstance newsri = new Region2dInstance(0, id, regionClass, subReg);

                    // Children hang off the parent instance; they are not added to ricoll as
                    // top-level entries.
                    sri.Parts.Add(newsri);
                }
            }
        }

        /// <summary>
        /// Links the regions of regsInput1 into the hierarchy in one of two ways. When the
        /// grandparent class is Or, they go under a single collection instance. Otherwise each
        /// existing grandparent instance gets its own collection instance. Every linked region is
        /// renumbered: its previous ID moves to Index and its ID becomes the new instance ID, so
        /// region and instance IDs match afterwards. Any null argument makes the call a no-op.
        /// </summary>
        private static void Connect(Region2dInstanceCollection ricoll, RegionClass regionClassParent,
            RegionClass regionsClass, RegionClass regionClass, Regions2d regsInput1)
        {
            if (ricoll == null || regionClassParent == null || regionsClass == null || regionClass == null || regsInput1 == null)
            {
                return;
            }

            // The Or case makes no overlap test, so every region of regsInput1 is linked. The
            // collection instance takes the Or class ID as its first constructor argument and is
            // added to ricoll directly as a top-level entry.
            if (regionClassParent.RegionClassType == RegionClassType.Or)
            {
                int idp = ricoll.GetNextInstanceID();
                Region2dInstance sriparent = new Region2dInstance(regionClassParent.ID, idp, regionsClass);
                ricoll.Add(sriparent);

                foreach (Region2d subReg in regsInput1.Regions)
                {
                    int id = ricoll.GetNextInstanceID();
                    // Index keeps the old ID before ID is overwritten. Example: a region with ID 7
                    // that receives instance ID 42 ends with Index 7 and ID 42.
                    subReg.Index = subReg.ID;
                    subReg.ID = id;

                    Region2dInstance sri1 = new Region2dInstance(idp, id, regionClass, subReg);

                    sriparent.Parts.Add(sri1);
                }
            }
            else
            {
                // Otherwise every existing grandparent instance that has a region gets a
                // collection child, even when no region overlaps it.
                List<Region2dInstance> parents = ricoll.GetList(regionClassParent.ID);
                Regions2d parts = new Regions2d(string.Empty, 0);
                parts.Capacity = 256;

                foreach (Region2dInstance sri1 in parents)
                {
                    parts.Clear();
                    Region2d reg = sri1.Region;
                    if (reg != null)
                    {
                        int id = ricoll.GetNextInstanceID();
                        // Here the first constructor argument is the parent's ID, which ties the
                        // collection instance to sri1.
                        Region2dInstance s = new Region2dInstance(sri1.ID, id, regionsClass);
                        sri1.Parts.Add(s);

                        // Matches are taken against the parent's region. A result of 0 leaves the
                        // collection instance in place but empty.
                        var result = regsInput1.ItemsAtRegion(reg, DefaultOverlap, parts);
                        if (result > 0)
                        {
                            foreach (Region2d subReg in parts.Regions)
                            {
                                int id2 = ricoll.GetNextInstanceID();
                                subReg.Index = subReg.ID;
                                subReg.ID = id2;

                                // Child instances point back to the collection instance through
                                // s.ID and are stored only in its Parts.
                                var newsri = new Region2dInstance(s.ID, id2, regionClass, subReg);

                                s.Parts.Add(newsri);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each instance of regionClassParent whose region has at least one match in
        /// regsInput1, adds one regionClassChild1 instance. That instance's region is a box around
        /// all the matches, and under it sits one regionClassChild2 instance per matched region.
        /// Parents without a region or without matches get nothing. Returns at once when meas or
        /// sri is null. ricoll, regionClassParent and regsInput1 must be non-null because they are
        /// used without checks.
        /// </summary>
        internal static void Connect(Measure2d meas, Region2dInstanceCollection ricoll, Region2dInstance sri,
            RegionClass regionClassParent, RegionClass regionClassChild1, RegionClass regionClassChild2,
            Regions2d regsInput1)
        {
            if (meas == null)
            {
                return;
            }

            if (sri == null)
            {
                return;
            }

            List<Region2dInstance> parents = ricoll.GetList(regionClassParent.ID);

            Regions2d parts = new Regions2d(string.Empty, 0);
            parts.Capacity = 256;
            foreach (Region2dInstance sri1 in parents)
            {
                parts.Clear();
                Region2d reg = sri1.Region;
                if (reg == null)
                {
                    continue;
                }

                var result = regsInput1.ItemsAtRegion(reg, DefaultOverlap, parts);
                // The ItemsAtRegion result is read as the number of matches. Zero or a negative
                // value skips this parent before any instance is created.
                if (result <= 0)
                {
                    continue;
                }

                int id = ricoll.GetNextInstanceID();
                Region2dInstance s1 = new Region2dInstance(0, id, regionClassChild1);
                sri1.Parts.Add(s1);

                int left;
                int top;
                int right;
                int bottom;
                // GetBoundingRectangle runs over the whole parts collection, not one region. Its
                // edges become a new Region2d that serves as the synthetic region of the child1
                // instance.
                parts.GetBoundingRectangle(out left, out top, out right, out bottom);

                Region2d bbox = new Region2d();
                bbox.SetRectangle(left, top, right, bottom);
                // The box is tagged with the child1 class ID as its Class. The matched regions
                // themselves keep their own Class values.
                bbox.Class = regionClassChild1.ID;

                s1.Region = bbox;

                foreach (Region2d subReg in parts.Regions)
                {
                    id = ricoll.GetNextInstanceID();
                    // The matched regions are used as they are; unlike in the five-argument
                    // Connect, they are not renumbered here.
                    var newsri = new Region2dInstance(0, id, regionClassChild2, subReg);

                    s1.Parts.Add(newsri);
                }
            }
        }

        /// <summary>
        /// After linking, rewrites each named region collection whose size differs from the number
        /// of instances of its class. The rewritten collection holds exactly the instance regions,
        /// numbered 1 to n in instance order. Collections whose counts already match are left
        /// untouched. Nothing happens when the settings report no hierarchy or when root, regscoll
        /// or ric is null. ias itself must be non-null because HasHierarchy is read first.
        /// </summary>
        private static void ConnectFilter(Region2dInstanceCollection ric, Regions2dCollection regscoll,
            ImageAnalysisSetting ias)
        {
            if (!ias.HasHierarchy)
            {
                return;
            }

            RegionClass root = ias.Root;
            if (root == null || regscoll == null || ric == null)
            {
                return;
            }
            var classes = root.GetRegionClassList(false, true);
            foreach (var rc in classes)
            {
                var list = ric.GetList(rc.ID);
                if (regscoll.Contains(rc.Name))
                {
                    var regs = regscoll[rc.Name];
                    // Example: a collection holds 12 regions but its class has 5 instances, so it
                    // is cleared and refilled with those 5 regions carrying IDs 1 to 5.
                    if (list.Count != regs.Count)
                    {
                        regs.Clear();
                        for (int i = 0, n = list.Count; i < n; i++)
                        {
                            var reg = list[i].Region;
                            // This renumbering overwrites the instance-based IDs that Connect may
                            // have assigned to the same region objects.
                            reg.ID = i + 1;
                            regs.Append(reg);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a new unnamed collection holding the regions of regionsIn whose condition
        /// evaluates to a nonzero integer, in input order. regionsIn itself is not modified. If
        /// Initialize reports failure, an empty collection is returned.
        /// </summary>
        internal static Regions2d Copy(Measure2d meas, Regions2d regionsIn, string exprCondition)
        {
            var regionsOut = new Regions2d(string.Empty, 0);
            var sp = Expression.Expression.GenerateProgram(meas, exprCondition);
            IExpressionProcessor procConditionI = Expression.Expression.GetInstance(sp);
            if (procConditionI == null || !procConditionI.Initialize(meas))
            {
                return regionsOut;
            }

            regionsIn.Regions.ForEach(reg =>
            {
                var result = (int)procConditionI.Calculate(reg);
                if (result != 0)
                {
                    regionsOut.Add(reg);
                }
            });
            return regionsOut;
        }

        /// <summary>
        /// Adds the regions of regionsIn that pass exprCondition to regionsOut through Add, then
        /// gives regionsOut the ID of regionsIn. An empty condition yields a null processor; the
        /// worker then returns without adding anything and without a notification. exprCondition
        /// must not be null.
        /// </summary>
        public static void Filter(Measure2d meas, Regions2d regionsIn, Regions2d regionsOut, string exprCondition)
        {
            IExpressionProcessor proc;
            if (exprCondition.Length == 0)
            {
                proc = null;
            }
            else
            {
                var sp = Expression.Expression.GenerateProgram(meas, exprCondition);
                proc = Expression.Expression.GetInstance(sp);
            }
            Filter(meas, regionsIn, regionsOut, proc);
        }

        /// <summary>
        /// Makes the same selection as Filter, but places matches with Append and leaves
        /// regionsOut.ID unchanged. An empty condition likewise leaves regionsOut untouched.
        /// </summary>
        public static void FilterAppend(Measure2d meas, Regions2d regionsIn, Regions2d regionsOut, string exprCondition)
        {
            IExpressionProcessor proc;
            if (exprCondition.Length == 0)
            {
                proc = null;
            }
            else
            {
                var sp = Expression.Expression.GenerateProgram(meas, exprCondition);
                proc = Expression.Expression.GetInstance(sp);
            }
            FilterAppend(meas, regionsIn, regionsOut, proc);
        }

        /// <summary>
        /// In-place variant. The result is gathered in a clone of regionsIn, emptied unless the
        /// condition is empty; regionsIn is then cleared and refilled, in order, with every region
        /// that the clone holds afterwards.
        /// </summary>
        public static void Filter(Measure2d meas, Regions2d regionsIn, string exprCondition)
        {
            Regions2d regionsOut = regionsIn.Clone();
            // An empty condition gives no processor and adds nothing, so every region is kept.
            if (exprCondition.Length > 0)
            {
                regionsOut.Clear();
            }

            Filter(meas, regionsIn, regionsOut, exprCondition);

            regionsIn.Clear();
            foreach (Region2d reg in regionsOut.Regions)
            {
                regionsIn.Add(reg);
            }
        }

        /// <summary>
        /// Tests a single region. A null processor accepts everything. Otherwise the processor is
        /// initialised on every call, its Initialize result is ignored, and a nonzero integer
        /// result accepts the region.
        /// </summary>
        internal static bool Filter(Measure2d meas, Region2d region, IExpressionProcessor procConditionI)
        {
            if (procConditionI == null)
            {
                return true;
            }

            procConditionI.Initialize(meas);

            int result = (int)procConditionI.Calculate(region);

            return (result != 0);
        }

        /// <summary>
        /// Shared worker for the string Filter. regionsOut is not cleared first, so its existing
        /// entries stay and matches are added after them. Null collections or a null processor end
        /// the call before anything changes.
        /// </summary>
        private static void Filter(Measure2d meas, Regions2d regionsIn, Regions2d regionsOut,
            IExpressionProcessor procConditionI)
        {
            if (regionsIn == null || regionsOut == null)
            {
                return;
            }

            if (procConditionI == null)
            {
                return;
            }
            procConditionI.Initialize(meas);

            regionsIn.Regions.ForEach(reg =>
            {
                var result = (int)procConditionI.Calculate(reg);
                if (result != 0)
                {
                    regionsOut.Add(reg);
                }
            });
            // The output takes the input's ID, and listeners are notified once after all
            // additions.
            regionsOut.ID = regionsIn.ID;
            regionsOut.RaiseCountChanged();
        }

        /// <summary>
        /// Worker for FilterAppend. It differs from Filter only in calling Append and in not
        /// copying the ID onto regionsOut.
        /// </summary>
        private static void FilterAppend(Measure2d meas, Regions2d regionsIn, Regions2d regionsOut,
            IExpressionProcessor procConditionI)
        {
            if (regionsIn == null || regionsOut == null)
            {
                return;
            }

            if (procConditionI == null)
            {
                return;
            }
            procConditionI.Initialize(meas);

            regionsIn.Regions.ForEach(reg =>
            {
                var result = (int)procConditionI.Calculate(reg);
                if (result != 0)
                {
                    regionsOut.Append(reg);
                }
            });

            regionsOut.RaiseCountChanged();
        }

        /// <summary>
        /// Evaluates exprExpression on each region, or only on regions where exprCondition is
        /// nonzero. An empty condition means all regions. exprCondition must not be null because
        /// its Length is read.
        /// </summary>
        public static void Iterate(Measure2d meas, Regions2d regs, string exprExpression, string exprCondition)
        {
            IExpressionProcessor procConditionI = null;
            string sp;
            if (exprCondition.Length == 0)
            {
                procConditionI = null;
            }
            else
            {
                sp = Expression.Expression.GenerateProgram(meas, exprCondition);
                procConditionI = Expression.Expression.GetInstance(sp);
            }

            sp = Expression.Expression.GenerateProgram(meas, exprExpression);
            IExpressionProcessor procExpressionI = Expression.Expression.GetInstance(sp);
            Iterate(meas, regs, procExpressionI, procConditionI);
        }

        public static void Iterate(Measure2d meas, Regions2d regs, string exprExpression)
        {
            Iterate(meas, regs, exprExpression, string.Empty);
        }

        /// <summary>
        /// Returns when regs or the expression processor is null. For each selected region the
        /// expression's value is truncated to int and not stored or returned, so only the
        /// evaluation itself matters.
        /// </summary>
        private static void Iterate(Measure2d meas, Regions2d regs, IExpressionProcessor procExpressionI,
            IExpressionProcessor procConditionI)
        {
            if (regs == null)
            {
                return;
            }

            if (procExpressionI == null)
            {
                return;
            }
            procExpressionI.Initialize(meas);

            if (procConditionI == null)
            {
                regs.Regions.ForEach(reg =>
                {
                    double val = (int)procExpressionI.Calculate(reg);
                });
            }
            else
            {
                // The condition processor is initialised only when present, after the expression
                // processor. Neither Initialize result is checked.
                procConditionI.Initialize(meas);

                regs.Regions.ForEach(reg =>
                {
                    int result = (int)procConditionI.Calculate(reg);
                    if (result != 0)
                    {
                        double val = (int)procExpressionI.Calculate(reg);
                    }
                }
                );
            }
        }

        /// <summary>
        /// Paints the fixed label into every region of the image whose exprCondition is nonzero.
        /// Unlike the other string overloads, this one does not map an empty condition to "no
        /// condition"; the text is always compiled and passed on.
        /// </summary>
        public static void LabelRegions(Measure2d meas, Image2d image, Regions2d regions, double label,
            string exprCondition)
        {
            string sp = Expression.Expression.GenerateProgram(meas, exprCondition);
            IExpressionProcessor procConditionI = Expression.Expression.GetInstance(sp);
            LabelRegions(meas, image, regions, label, procConditionI);
        }

        /// <summary>
        /// Paints every region with its exprValue result by delegating with an empty condition.
        /// </summary>
        public static void LabelRegions(Measure2d meas, Image2d image, Regions2d regions, string exprValue)
        {
            LabelRegions(meas, image, regions, exprValue, string.Empty);
        }

        /// <summary>
        /// Paints each region with the value that exprValue computes for it, optionally only where
        /// exprCondition is nonzero. An empty condition means all regions.
        /// </summary>
        public static void LabelRegions(Measure2d meas, Image2d image, Regions2d regions, string exprValue,
            string exprCondition)
        {
            string sp = Expression.Expression.GenerateProgram(meas, exprValue);
            IExpressionProcessor procValueI = Expression.Expression.GetInstance(sp);

            IExpressionProcessor procConditionI;
            if (exprCondition.Length == 0)
            {
                procConditionI = null;
            }
            else
            {
                sp = Expression.Expression.GenerateProgram(meas, exprCondition);
                procConditionI = Expression.Expression.GetInstance(sp);
            }
            LabelRegions(meas, image, regions, procValueI, procConditionI);
        }

        /// <summary>
        /// Paints each region with its exprValue result. When norm is true, the results are first
        /// scaled so they span 0 to 255.
        /// </summary>
        public static void LabelRegionsFeature(Measure2d meas, Image2d image, Regions2d regions, string exprValue,
            bool norm)
        {
            string sp = Expression.Expression.GenerateProgram(meas, exprValue);
            IExpressionProcessor proc = Expression.Expression.GetInstance(sp);
            LabelRegionsFeature(meas, image, regions, proc, norm);
        }

        /// <summary>
        /// Paints each region with the colour that LabelRegions2d.GetUniqueColor returns for its
        /// exprValue result truncated to int.
        /// </summary>
        public static void LabelRegionsFeatureUnique(Measure2d meas, Image2d image, Regions2d regions,
            string exprValue)
        {
            string sp = Expression.Expression.GenerateProgram(meas, exprValue);
            IExpressionProcessor proc = Expression.Expression.GetInstance(sp);
            LabelRegionsFeatureUnique(meas, image, regions, proc);
        }

        /// <summary>
        /// Paints the contours of selected regions, and of each region's InnerRegions, with a fixed
        /// label. An empty condition means all regions.
        /// </summary>
        public static void LabelInnerContours(Measure2d meas, Image2d image, Regions2d regions, double label,
            string exprCondition)
        {
            IExpressionProcessor procConditionI;
            
            if (exprCondition.Length == 0)
            {
                procConditionI = null;
            }
            else
            {
                string sp = Expression.Expression.GenerateProgram(meas, exprCondition);
                procConditionI = Expression.Expression.GetInstance(sp);
            }
            
            LabelInnerContours(meas, image, regions, label, procConditionI);
        }

        /// <summary>
        /// Paints contours with per-region values for all regions by delegating with an empty
        /// condition.
        /// </summary>
        public static void LabelInnerContours(Measure2d meas, Image2d image, Regions2d regions, string exprValue)
        {
            LabelInnerContours(meas, image, regions, exprValue, string.Empty);
        }

        /// <summary>
        /// Paints the contours of selected regions and their InnerRegions with the value exprValue
        /// computes per region. An empty condition selects all regions.
        /// </summary>
        public static void LabelInnerContours(Measure2d meas, Image2d image, Regions2d regions, string exprValue,
            string exprCondition)
        {
            string sp = Expression.Expression.GenerateProgram(meas, exprValue);
            IExpressionProcessor procValueI = Expression.Expression.GetInstance(sp);

            IExpressionProcessor procConditionI;
            if (exprCondition.Length == 0)
            {
                procConditionI = null;
            }
            else
            {
                sp = Expression.Expression.GenerateProgram(meas, exprCondition);
                procConditionI = Expression.Expression.GetInstance(sp);
            }
            LabelInnerContours(meas, image, regions, procValueI, procConditionI);
        }

        /// <summary>
        /// Outer-contour counterpart of the fixed-label overload above. An empty condition selects
        /// all regions.
        /// </summary>
        public static void LabelOuterContours(Measure2d meas, Image2d image, Regions2d regions, double label,
            string exprCondition)
        {
            IExpressionProcessor procConditionI;
            if (exprCondition.Length == 0)
            {
                procConditionI = null;
            }
            else
            {
                string sp = Expression.Expression.GenerateProgram(meas, exprCondition);
                procConditionI = Expression.Expression.GetInstance(sp);
            }
            LabelOuterContours(meas, image, regions, label, procConditionI);
        }

        /// <summary>
        /// Paints outer contours with per-region values for all regions by delegating with an empty
        /// condition.
        /// </summary>
        public static void LabelOuterContours(Measure2d meas, Image2d image, Regions2d regions, string exprValue)
        {
            LabelOuterContours(meas, image, regions, exprValue, string.Empty);
        }

        /// <summary>
        /// Paints the outer contours of selected regions and their InnerRegions with values
        /// computed by exprValue. An empty condition selects all regions.
        /// </summary>
        public static void LabelOuterContours(Measure2d meas, Image2d image, Regions2d regions, string exprValue,
            string exprCondition)
        {
            string sp = Expression.Expression.GenerateProgram(meas, exprValue);
            IExpressionProcessor procValueI = Expression.Expression.GetInstance(sp);

            IExpressionProcessor procConditionI;
            if (exprCondition.Length == 0)
            {
                procConditionI = null;
            }
            else
            {
                sp = Expression.Expression.GenerateProgram(meas, exprCondition);
                procConditionI = Expression.Expression.GetInstance(sp);
            }
            LabelOuterContours(meas, image, regions, procValueI, procConditionI);
        }

        /// <summary>
        /// Worker for painting a fixed label under a condition. Nothing is painted when Initialize
        /// fails. Integer pixel types receive the label truncated to int, e.g. 2.9 becomes 2; other
        /// pixel types receive it as float.
        /// </summary>
        private static void LabelRegions(Measure2d meas, Image2d image, Regions2d regions, double label,
            IExpressionProcessor procConditionI)
        {
            if (!procConditionI.Initialize(meas))
            {
                return;
            }

            // When Common.MustParallel decides the job is large enough, SubDivide splits the
            // regions into sub-collections that are painted concurrently. Image access is opened
            // once around the whole parallel pass and closed after ForAll returns.
            if (Common.MustParallel(image, regions))
            {
                image.BeginAccess();
                List<Regions2d> regs = regions.SubDivide();
                // The identity Select only turns the list into a parallel query. ForAll runs the
                // body for each sub-collection on worker threads and returns after all of them
                // finish.
                var regsParallel = regs.AsParallel().Select(x => { return x; });
                regsParallel.ForAll(regs2 =>
                {
                    // The pixel type is read inside each worker. It is the same for every worker,
                    // so all of them take the same branch.
                    if (PixelHelper.GetIsInteger(image.PixelType))
                    {
                        var labelInt = (int)label;
                        foreach (Region2d reg in regs2.Regions)
                        {
                            int result = (int)procConditionI.Calculate(reg);
                            if (result != 0)
                            {
                                LabelRegions2d.LabelRegion(image, reg, labelInt);
                            }
                        }
                    }
                    else
                    {
                        var labelFloat = (float)label;
                        foreach (Region2d reg in regs2.Regions)
                        {
                            int result = (int)procConditionI.Calculate(reg);
                            if (result != 0)
                            {
                                LabelRegions2d.LabelRegion(image, reg, labelFloat);
                            }
                        }
                    }
                });
                image.EndAccess();
                return;
            }
            // Sequential path: the same labelling without BeginAccess and EndAccess.
            if (PixelHelper.GetIsInteger(image.PixelType))
            {
                var labelInt = (int)label;
                foreach (Region2d reg in regions.Regions)
                {
                    int result = (int)procConditionI.Calculate(reg);
                    if (result != 0)
                    {
                        LabelRegions2d.LabelRegion(image, reg, labelInt);
                    }
                }
            }
            else
            {
                var labelFloat = (float)label;
                foreach (Region2d reg in regions.Regions)
                {
                    int result = (int)procConditionI.Calculate(reg);
                    if (result != 0)
                    {
                        LabelRegions2d.LabelRegion(image, reg, labelFloat);
                    }
                }
            }
        }

        /// <summary>
        /// Paints each selected region with the value from procValueI. Without a condition the
        /// value is truncated to int, e.g. 5.6 becomes 5; with a condition it is passed as float,
        /// so a different LabelRegion overload is used. Returns early when either processor fails
        /// to initialise.
        /// </summary>
        private static void LabelRegions(Measure2d meas, Image2d image, Regions2d regions,
            IExpressionProcessor procValueI, IExpressionProcessor procConditionI)
        {
            if (!procValueI.Initialize(meas))
            {
                return;
            }

            if (procConditionI == null)
            {
                regions.Regions.ForEach(reg =>
                {
                    int val = (int)procValueI.Calculate(reg);
                    LabelRegions2d.LabelRegion(image, reg, val);
                });
            }
            else
            {
                if (!procConditionI.Initialize(meas))
                {
                    return;
                }

                regions.Regions.ForEach(reg =>
                {
                    int result = (int)procConditionI.Calculate(reg);
                    if (result != 0)
                    {
                        float val = (float)procValueI.Calculate(reg);
                        LabelRegions2d.LabelRegion(image, reg, val);
                    }
                });
            }
        }

        /// <summary>
        /// Walks the regions by index. The expression's float result is truncated to int and mapped
        /// to a colour by GetUniqueColor. A null processor or a failed Initialize paints nothing.
        /// </summary>
        private static void LabelRegionsFeatureUnique(Measure2d meas, Image2d image, Regions2d regions,
            IExpressionProcessor procExpressionI)
        {
            if (procExpressionI == null || !procExpressionI.Initialize(meas))
            {
                return;
            }

            int rn = regions.Count;
            for (int i = 0; i < rn; i++)
            {
                var val = (float)procExpressionI.Calculate(regions[i]);
                LabelRegions2d.LabelRegion(image, regions[i], LabelRegions2d.GetUniqueColor((int)val));
            }
        }

        /// <summary>
        /// With norm false, each region is painted with its value truncated to int, e.g. 41.6
        /// becomes 41. With norm true, all values are collected first and then mapped linearly so
        /// that the minimum becomes 0 and the maximum 255. A null processor or a failed Initialize
        /// paints nothing.
        /// </summary>
        private static void LabelRegionsFeature(Measure2d meas, Image2d image, Regions2d regions,
            IExpressionProcessor procExpressionI, bool norm)
        {
            if (procExpressionI == null || !procExpressionI.Initialize(meas))
            {
                return;
            }

            int rn = regions.Count;
            if (norm)
            {
                float min = float.MaxValue;
                float max = float.MinValue;
                // Values are cached so the expression runs once per region even though two passes
                // are made.
                float[] val = new float[rn];
                int i;
                for (i = 0; i < rn; i++)
                {
                    float actval = (float)procExpressionI.Calculate(regions[i]);
                    if (min > actval)
                    {
                        min = actval;
                    }
                    if (max < actval)
                    {
                        max = actval;
                    }
                    val[i] = actval;
                }
                // Example: values 10, 20 and 30 give min 10, max 30, f = 255/20 = 12.75, and
                // labels 0, 127 (127.5 truncated) and 255.
                float deltaminmax = (max - min);
                float f = 128f;
                // When all values are equal the span is 0. f then stays 128, but every val[i] −
                // min is 0, so every region is labelled 0 and no division by zero occurs.
                if (deltaminmax != 0)
                {
                    f = 255f / deltaminmax;
                }
                // With no regions both loops are skipped and nothing is painted.
                for (i = 0; i < rn; i++)
                {
                    var va = f * (val[i] - min);
                    LabelRegions2d.LabelRegion(image, regions[i], (int)va);
                }
            }
            else
            {
                for (int i = 0; i < rn; i++)
                {
                    var val = (float)procExpressionI.Calculate(regions[i]);
                    LabelRegions2d.LabelRegion(image, regions[i], (int)val);
                }
            }
        }

        /// <summary>
        /// Worker for fixed-label contours. It chooses an int or float label from the pixel type,
        /// then paints each selected region and every entry of its InnerRegions with that label. A
        /// null condition selects all regions; a condition that fails to initialise stops the call
        /// before any painting.
        /// </summary>
        private static void LabelInnerContours(Measure2d meas, Image2d image, Regions2d regions, double label,
            IExpressionProcessor procConditionI)
        {
            if (PixelHelper.GetIsInteger(image.PixelType))
            {
                int label1 = (int)label;

                if (procConditionI == null)
                {
                    regions.Regions.ForEach(reg =>
                    {
                        LabelRegions2d.LabelInnerContour(image, reg, label1);
                        if (reg.InnerRegions != null)
                        {
                            foreach (Region2d innerReg in reg.InnerRegions)
                            {
                                LabelRegions2d.LabelInnerContour(image, innerReg, label1);
                            }
                        }
                    });
                }
                else
                {
                    // Initialize is checked only on the conditional paths, because only there is a
                    // processor used.
                    if (!procConditionI.Initialize(meas))
                    {
                        return;
                    }

                    regions.Regions.ForEach(reg =>
                    {
                        int result = (int)procConditionI.Calculate(reg);
                        if (result != 0)
                        {
                            LabelRegions2d.LabelInnerContour(image, reg, label1);
                            if (reg.InnerRegions != null)
                            {
                                foreach (Region2d innerReg in reg.InnerRegions)
                                {
                                    LabelRegions2d.LabelInnerContour(image, innerReg, label1);
                                }
                            }
                        }
                    });
                }
            }
            else
            {
                float label1 = (float)label;

                if (procConditionI == null)
                {
                    regions.Regions.ForEach(reg =>
                    {
                        LabelRegions2d.LabelInnerContour(image, reg, label1);
                        if (reg.InnerRegions != null)
                        {
                            foreach (Region2d innerReg in reg.InnerRegions)
                            {
                                LabelRegions2d.LabelInnerContour(image, innerReg, label1);
                            }
                        }
                    });
                }
                else
                {
                    if (!procConditionI.Initialize(meas))
                    {
                        return;
                    }

                    regions.Regions.ForEach(reg =>
                    {
                        int result = (int)procConditionI.Calculate(reg);
                        if (result != 0)
                        {
                            LabelRegions2d.LabelInnerContour(image, reg, label1);
                            if (reg.InnerRegions != null)
                            {
                                foreach (Region2d innerReg in reg.InnerRegions)
                                {
                                    LabelRegions2d.LabelInnerContour(image, innerReg, label1);
                                }
                            }
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Computes one value per outer region and reuses it for that region's InnerRegions.
        /// Without a condition the value is truncated to int; with one it is passed as float. A
        /// failed Initialize of either processor ends the call before painting.
        /// </summary>
        private static void LabelInnerContours(Measure2d meas, Image2d image, Regions2d regions,
            IExpressionProcessor procValueI, IExpressionProcessor procConditionI)
        {
            if (!procValueI.Initialize(meas))
            {
                return;
            }

            if (procConditionI == null)
            {
                regions.Regions.ForEach(reg =>
                {
                    int val = (int)procValueI.Calculate(reg);

                    LabelRegions2d.LabelInnerContour(image, reg, val);
                    if (reg.InnerRegions != null)
                    {
                        foreach (Region2d innerReg in reg.InnerRegions)
                        {
                            LabelRegions2d.LabelInnerContour(image, innerReg, val);
                        }
                    }
                });
            }
            else
            {
                if (!procConditionI.Initialize(meas))
                {
                    return;
                }

                regions.Regions.ForEach(reg =>
                {
                    int result = (int)procConditionI.Calculate(reg);
                    if (result != 0)
                    {
                        float val = (float)procValueI.Calculate(reg);

                        LabelRegions2d.LabelInnerContour(image, reg, val);
                        if (reg.InnerRegions != null)
                        {
                            foreach (Region2d innerReg in reg.InnerRegions)
                            {
                                LabelRegions2d.LabelInnerContour(image, innerReg, val);
                            }
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Outer-contour counterpart of the fixed-label worker. The label type follows the pixel
        /// type, each selected region's InnerRegions get the same label, and a null condition
        /// selects all regions.
        /// </summary>
        private static void LabelOuterContours(Measure2d meas, Image2d image, Regions2d regions, double label,
            IExpressionProcessor procConditionI)
        {
            if (PixelHelper.GetIsInteger(image.PixelType))
            {
                int label1 = (int)label;
                if (procConditionI == null)
                {
                    regions.Regions.ForEach(reg =>
                    {
                        LabelRegions2d.LabelOuterContour(image, reg, label1);
                        if (reg.InnerRegions != null)
                        {
                            foreach (Region2d innerReg in reg.InnerRegions)
                            {
                                LabelRegions2d.LabelOuterContour(image, innerReg, label1);
                            }
                        }
                    });
                }
                else
                {
                    if (!procConditionI.Initialize(meas))
                    {
                        return;
                    }

                    regions.Regions.ForEach(reg =>
                    {
                        int result = (int)procConditionI.Calculate(reg);
                        if (result != 0)
                        {
                            LabelRegions2d.LabelOuterContour(image, reg, label1);
                            if (reg.InnerRegions != null)
                            {
                                foreach (Region2d innerReg in reg.InnerRegions)
                                {
                                    LabelRegions2d.LabelOuterContour(image, innerReg, label1);
                                }
                            }
                        }
                    });
                }
            }
            else
            {
                float label1 = (float)label;
                if (procConditionI == null)
                {
                    regions.Regions.ForEach(reg =>
                    {
                        LabelRegions2d.LabelOuterContour(image, reg, label1);
                        if (reg.InnerRegions != null)
                        {
                            foreach (Region2d innerReg in reg.InnerRegions)
                            {
                                LabelRegions2d.LabelOuterContour(image, innerReg, label1);
                            }
                        }
                    });
                }
                else
                {
                    if (!procConditionI.Initialize(meas))
                    {
                        return;
                    }

                    regions.Regions.ForEach(reg =>
                    {
                        int result = (int)procConditionI.Calculate(reg);
                        if (result != 0)
                        {
                            LabelRegions2d.LabelOuterContour(image, reg, label1);
                            if (reg.InnerRegions != null)
                            {
                                foreach (Region2d innerReg in reg.InnerRegions)
                                {
                                    LabelRegions2d.LabelOuterContour(image, innerReg, label1);
                                }
                            }
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Paints outer contours with values from procValueI, one value per outer region reused for
        /// its InnerRegions. The value is an int without a condition and a float with one.
        /// </summary>
        private static void LabelOuterContours(Measure2d meas, Image2d image, Regions2d regions,
            IExpressionProcessor procValueI, IExpressionProcessor procConditionI)
        {
            if (!procValueI.Initialize(meas))
            {
                return;
            }

            if (procConditionI == null)
            {
                regions.Regions.ForEach(reg =>
                {
                    int val = (int)procValueI.Calculate(reg);
                    LabelRegions2d.LabelOuterContour(image, reg, val);
                    if (reg.InnerRegions != null)
                    {
                        foreach (Region2d innerReg in reg.InnerRegions)
                        {
                            LabelRegions2d.LabelOuterContour(image, innerReg, val);
                        }
                    }
                });
            }
            else
            {
                if (!procConditionI.Initialize(meas))
                {
                    return;
                }

                regions.Regions.ForEach(reg =>
                {
                    int result = (int)procConditionI.Calculate(reg);
                    if (result != 0)
                    {
                        float val = (float)procValueI.Calculate(reg);

                        LabelRegions2d.LabelOuterContour(image, reg, val);
                        if (reg.InnerRegions != null)
                        {
                            foreach (Region2d innerReg in reg.InnerRegions)
                            {
                                LabelRegions2d.LabelOuterContour(image, innerReg, val);
                            }
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Delegate form of Classify. condition is called for every region, so it must be non-null.
        /// Unmatched regions keep their class, and no notification is raised.
        /// </summary>
        public static void Classify(Regions2d regions, int classCode, Func<Region2d, bool> condition)
        {
            if (regions == null)
            {
                return;
            }

            regions.Regions.ForEach(reg =>
            {
                var conditionResult = condition(reg);
                if (conditionResult)
                {
                    reg.Class = classCode;
                }
            });
        }

        /// <summary>
        /// Gives every region the same class code. A null collection is ignored.
        /// </summary>
        public static void Classify(Regions2d regions, int classCode)
        {
            if (regions == null)
            {
                return;
            }

            regions.Regions.ForEach(reg =>
            {
                reg.Class = classCode;
            });
        }

        /// <summary>
        /// Adds the regions that pass condition to regionsOut without clearing it first, then
        /// notifies listeners once. condition must be non-null.
        /// </summary>
        public static void Filter(Regions2d regionsIn, Regions2d regionsOut, Func<Region2d, bool> condition)
        {
            if (regionsIn == null || regionsOut == null)
            {
                return;
            }

            regionsIn.Regions.ForEach(reg =>
            {
                var result = condition(reg);
                if (result)
                {
                    regionsOut.Add(reg);
                }
            });

            regionsOut.RaiseCountChanged();
        }

        /// <summary>
        /// The count is read once before the loop. The action must therefore not remove regions, or
        /// indexing would run past the end, and any regions it appends are not visited.
        /// </summary>
        internal static void Iterate(Regions2d regions, Action<Region2d> action)
        {
            if (regions == null)
            {
                return;
            }

            for (int i = 0, n = regions.Regions.Count; i < n; i++)
            {
                action(regions.Regions[i]);
            }
        }

        /// <summary>
        /// Paints each region that passes condition with the value from action. Integer images
        /// receive the value truncated to int, e.g. 7.9 becomes 7; other images receive it as
        /// float. Both delegates must be non-null.
        /// </summary>
        public static void LabelRegions(Image2d image, Regions2d regions, Func<Region2d, double> action,
            Func<Region2d, bool> condition)
        {
            if (regions == null)
            {
                return;
            }

            if (PixelHelper.GetIsInteger(image.PixelType))
            {
                foreach (Region2d reg in regions.Regions)
                {
                    var result = condition(reg);
                    if (result)
                    {
                        int act = (int)action(reg);
                        LabelRegions2d.LabelRegion(image, reg, act);
                    }
                }
            }
            else
            {
                foreach (Region2d reg in regions.Regions)
                {
                    var result = condition(reg);
                    if (result)
                    {
                        float act = (float)action(reg);
                        LabelRegions2d.LabelRegion(image, reg, act);
                    }
                }
            }
        }

        /// <summary>
        /// Paints the selected regions with a per-region colour. If the image's pixel type is not a
        /// colour type, the call does nothing.
        /// </summary>
        public static void LabelRegions(Image2d image, Regions2d regions,
            Func<Region2d, System.Windows.Media.Color> action, Func<Region2d, bool> condition)
        {
            if (regions == null)
            {
                return;
            }

            if (PixelHelper.GetIsColor(image.PixelType))
            {
                foreach (Region2d reg in regions.Regions)
                {
                    var result = condition(reg);
                    if (result)
                    {
                        System.Windows.Media.Color act = action(reg);
                        LabelRegions2d.LabelRegion(image, reg, act);
                    }
                }
            }
        }

        /// <summary>
        /// The label is converted once before the loop: to int for integer pixel types, e.g. 3.5
        /// becomes 3, and to float otherwise.
        /// </summary>
        public static void LabelRegions(Image2d image, Regions2d regions, Double label,
            Func<Region2d, bool> condition)
        {
            if (regions == null)
            {
                return;
            }

            if (PixelHelper.GetIsInteger(image.PixelType))
            {
                var label1 = (int)label;
                foreach (Region2d reg in regions.Regions)
                {
                    var result = condition(reg);
                    if (result)
                    {
                        LabelRegions2d.LabelRegion(image, reg, label1);
                    }
                }
            }
            else
            {
                var label1 = (float)label;
                foreach (Region2d reg in regions.Regions)
                {
                    var result = condition(reg);
                    if (result)
                    {
                        LabelRegions2d.LabelRegion(image, reg, label1);
                    }
                }
            }
        }

        /// <summary>
        /// Paints the selected regions with one fixed colour. Non-colour images are left unchanged.
        /// </summary>
        public static void LabelRegions(Image2d image, Regions2d regions,
            System.Windows.Media.Color label, Func<Region2d, bool> condition)
        {
            if (regions == null)
            {
                return;
            }

            if (PixelHelper.GetIsColor(image.PixelType))
            {
                foreach (Region2d reg in regions.Regions)
                {
                    var result = condition(reg);
                    if (result)
                    {
                        LabelRegions2d.LabelRegion(image, reg, label);
                    }
                }
            }
        }

        /// <summary>
        /// Paints the inner contours of selected regions with values from action, truncated to int
        /// on integer images. InnerRegions are not visited by this overload.
        /// </summary>
        public static void LabelInnerContours(Image2d image, Regions2d regions, Func<Region2d, double> action,
            Func<Region2d, bool> condition)
        {
            if (regions == null)
            {
                return;
            }

            if (PixelHelper.GetIsInteger(image.PixelType))
            {
                foreach (Region2d reg in regions.Regions)
                {
                    var result = condition(reg);
                    if (result)
                    {
                        int act = (int)action(reg);
                        LabelRegions2d.LabelInnerContour(image, reg, act);
                    }
                }
            }
            else
            {
                foreach (Region2d reg in regions.Regions)
                {
                    var result = condition(reg);
                    if (result)
                    {
                        float act = (float)action(reg);
                        LabelRegions2d.LabelInnerContour(image, reg, act);
                    }
                }
            }
        }

        /// <summary>
        /// Paints inner contours with per-region colours, on colour images only.
        /// </summary>
        public static void LabelInnerContours(Image2d image, Regions2d regions,
            Func<Region2d, System.Windows.Media.Color> action, Func<Region2d, bool> condition)
        {
            if (regions == null)
            {
                return;
            }

            if (PixelHelper.GetIsColor(image.PixelType))
            {
                foreach (Region2d reg in regions.Regions)
                {
                    var result = condition(reg);
                    if (result)
                    {
                        System.Windows.Media.Color act = action(reg);
                        LabelRegions2d.LabelInnerContour(image, reg, act);
                    }
                }
            }
        }

        /// <summary>
        /// Paints the inner contours of selected regions with a fixed label, converted once to int
        /// or float depending on the pixel type.
        /// </summary>
        public static void LabelInnerContours(Image2d image, Regions2d regions, Double label,
            Func<Region2d, bool> condition)
        {
            if (regions == null)
            {
                return;
            }

            if (PixelHelper.GetIsInteger(image.PixelType))
            {
                var label1 = (int)label;
                foreach (Region2d reg in regions.Regions)
                {
                    var result = condition(reg);
                    if (result)
                    {
                        LabelRegions2d.LabelInnerContour(image, reg, label1);
                    }
                }
            }
            else
            {
                var label1 = (float)label;
                foreach (Region2d reg in regions.Regions)
                {
                    var result = condition(reg);
                    if (result)
                    {
                        LabelRegions2d.LabelInnerContour(image, reg, label1);
                    }
                }
            }
        }

        /// <summary>
        /// Paints the outer contours of selected regions with values from action, truncated to int
        /// on integer images and passed as float otherwise.
        /// </summary>
        public static void LabelOuterContours(Image2d image, Regions2d regions, Func<Region2d, double> action,
            Func<Region2d, bool> condition)
        {
            if (regions == null)
            {
                return;
            }

            if (PixelHelper.GetIsInteger(image.PixelType))
            {
                foreach (Region2d reg in regions.Regions)
                {
                    var result = condition(reg);
                    if (result)
                    {
                        int act = (int)action(reg);
                        LabelRegions2d.LabelOuterContour(image, reg, act);
                    }
                }
            }
            else
            {
                foreach (Region2d reg in regions.Regions)
                {
                    var result = condition(reg);
                    if (result)
                    {
                        float act = (float)action(reg);
                        LabelRegions2d.LabelOuterContour(image, reg, act);
                    }
                }
            }
        }

        /// <summary>
        /// Paints outer contours with per-region colours. Images whose pixel type is not a colour
        /// type are skipped entirely.
        /// </summary>
        public static void LabelOuterContours(Image2d image, Regions2d regions,
            Func<Region2d, System.Windows.Media.Color> action, Func<Region2d, bool> condition)
        {
            if (regions == null)
            {
                return;
            }

            if (PixelHelper.GetIsColor(image.PixelType))
            {
                foreach (Region2d reg in regions.Regions)
                {
                    var result = condition(reg);
                    if (result)
                    {
                        System.Windows.Media.Color act = action(reg);
                        LabelRegions2d.LabelOuterContour(image, reg, act);
                    }
                }
            }
        }

        /// <summary>
        /// Paints the outer contours of selected regions with a fixed label. For integer pixel
        /// types the label is truncated once, e.g. 9.99 becomes 9.
        /// </summary>
        public static void LabelOuterContours(Image2d image, Regions2d regions, Double label,
            Func<Region2d, bool> condition)
        {
            if (regions == null)
            {
                return;
            }

            if (PixelHelper.GetIsInteger(image.PixelType))
            {
                var label1 = (int)label;
                foreach (Region2d reg in regions.Regions)
                {
                    var result = condition(reg);
                    if (result)
                    {
                        LabelRegions2d.LabelOuterContour(image, reg, label1);
                    }
                }
            }
            else
            {
                var label1 = (float)label;
                foreach (Region2d reg in regions.Regions)
                {
                    var result = condition(reg);
                    if (result)
                    {
                        LabelRegions2d.LabelOuterContour(image, reg, label1);
                    }
                }
            }
        }

        /// <summary>
        /// Paints outer contours in one fixed colour, on colour images only.
        /// </summary>
        public static void LabelOuterContours(Image2d image, Regions2d regions,
            System.Windows.Media.Color label, Func<Region2d, bool> condition)
        {
            if (regions == null)
            {
                return;
            }

            if (PixelHelper.GetIsColor(image.PixelType))
            {
                foreach (Region2d reg in regions.Regions)
                {
                    var result = condition(reg);
                    if (result)
                    {
                        LabelRegions2d.LabelOuterContour(image, reg, label);
                    }
                }
            }
        }

        /// <summary>
        /// For each selected region, passes imageIn1, imgOut1 and the int expression to
        /// LabelRegions2d.LabelRegionsCombine11. A null condition selects every region. The finally
        /// block ends access to both images even when expression or condition throws.
        /// </summary>
        public static void LabelRegionsPixelTransform(Regions2d regsIn, Image2d imageIn1, Image2d imgOut1,
            Func<int, int> expression, Func<Region2d, bool> condition)
        {
            if (regsIn == null)
            {
                return;
            }

            // Access is opened for both images before any region is processed. A null regsIn
            // returns before this point, so no access is left open.
            imageIn1.BeginAccess();
            imgOut1.BeginAccess();

            try
            {
                if (condition == null)
                {
                    regsIn.Regions.ForEach(reg =>
                    {
                        LabelRegions2d.LabelRegionsCombine11(reg, imageIn1, imgOut1, expression);
                    });
                }
                else
                {
                    regsIn.Regions.ForEach(reg =>
                    {
                        var result = condition(reg);
                        if (result)
                        {
                            LabelRegions2d.LabelRegionsCombine11(reg, imageIn1, imgOut1, expression);
                        }
                    });
                }
            }
            finally
            {
                imageIn1.EndAccess();
                imgOut1.EndAccess();
            }
        }

        /// <summary>
        /// Float overload of the same transform. The delegate type the caller passes decides which
        /// overload and which LabelRegionsCombine11 variant are used.
        /// </summary>
        public static void LabelRegionsPixelTransform(Regions2d regsIn, Image2d imageIn1, Image2d imgOut1,
            Func<float, float> expression, Func<Region2d, bool> condition)
        {
            if (regsIn == null)
            {
                return;
            }

            imageIn1.BeginAccess();
            imgOut1.BeginAccess();

            try
            {
                if (condition == null)
                {
                    regsIn.Regions.ForEach(reg =>
                    {
                        LabelRegions2d.LabelRegionsCombine11(reg, imageIn1, imgOut1, expression);
                    });
                }
                else
                {
                    regsIn.Regions.ForEach(reg =>
                    {
                        var result = condition(reg);
                        if (result)
                        {
                            LabelRegions2d.LabelRegionsCombine11(reg, imageIn1, imgOut1, expression);
                        }
                    });
                }
            }
            finally
            {
                imageIn1.EndAccess();
                imgOut1.EndAccess();
            }
        }

        /// <summary>
        /// Same pattern with two input images passed to LabelRegionsCombine21. All three images are
        /// opened before the loop and closed in the same order in the finally block.
        /// </summary>
        public static void LabelRegionsCombine2(Regions2d regsIn, Image2d imageIn1, Image2d imageIn2, Image2d imgOut1,
            Func<int, int, int> expression, Func<Region2d, bool> condition)
        {
            if (regsIn == null)
            {
                return;
            }

            imageIn1.BeginAccess();
            imageIn2.BeginAccess();
            imgOut1.BeginAccess();

            try
            {
                if (condition == null)
                {
                    regsIn.Regions.ForEach(reg =>
                    {
                        LabelRegions2d.LabelRegionsCombine21(reg, imageIn1, imageIn2, imgOut1, expression);
                    });
                }
                else
                {
                    regsIn.Regions.ForEach(reg =>
                    {
                        var result = condition(reg);
                        if (result)
                        {
                            LabelRegions2d.LabelRegionsCombine21(reg, imageIn1, imageIn2, imgOut1, expression);
                        }
                    });
                }
            }
            finally
            {
                imageIn1.EndAccess();
                imageIn2.EndAccess();
                imgOut1.EndAccess();
            }
        }

        /// <summary>
        /// Float overload of the two-input combine. A null condition again selects every region.
        /// </summary>
        public static void LabelRegionsCombine2(Regions2d regsIn, Image2d imageIn1, Image2d imageIn2, Image2d imgOut1,
            Func<float, float, float> expression, Func<Region2d, bool> condition)
        {
            if (regsIn == null)
            {
                return;
            }

            imageIn1.BeginAccess();
            imageIn2.BeginAccess();
            imgOut1.BeginAccess();

            try
            {
                if (condition == null)
                {
                    regsIn.Regions.ForEach(reg =>
                    {
                        LabelRegions2d.LabelRegionsCombine21(reg, imageIn1, imageIn2, imgOut1, expression);
                    });
                }
                else
                {
                    regsIn.Regions.ForEach(reg =>
                    {
                        var result = condition(reg);
                        if (result)
                        {
                            LabelRegions2d.LabelRegionsCombine21(reg, imageIn1, imageIn2, imgOut1, expression);
                        }
                    });
                }
            }
            finally
            {
                imageIn1.EndAccess();
                imageIn2.EndAccess();
                imgOut1.EndAccess();
            }
        }

        /// <summary>
        /// Three-input combine through LabelRegionsCombine31. Whether to split into parallel
        /// sub-collections is decided from imageIn1 and regsIn alone. condition is called for every
        /// region on both paths, so it must be non-null here.
        /// </summary>
        public static void LabelRegionsCombine3(Regions2d regsIn, Image2d imageIn1, Image2d imageIn2, Image2d imageIn3,
            Image2d imgOut1, Func<int, int, int, int> expression, Func<Region2d, bool> condition)
        {
            if (regsIn == null)
            {
                return;
            }

            imageIn1.BeginAccess();
            imageIn2.BeginAccess();
            imageIn3.BeginAccess();
            imgOut1.BeginAccess();

            try
            {
                if (Common.MustParallel(imageIn1, regsIn))
                {
                    // Sub-collections from SubDivide are processed concurrently. The access opened
                    // above covers all workers, and EndAccess in finally runs only after ForAll
                    // has returned.
                    List<Regions2d> regs = regsIn.SubDivide();
                    var regsParallel = regs.AsParallel().Select(x => { return x; });
                    regsParallel.ForAll(regs2 =>
                    {
                        regs2.Regions.ForEach(reg =>
                        {
                            var result = condition(reg);
                            if (result)
                            {
                                LabelRegions2d.LabelRegionsCombine31(reg, imageIn1, imageIn2, imageIn3, imgOut1,
                                    expression);
                            }
                        });
                    });
                }
                else
                {
                    regsIn.Regions.ForEach(reg =>
                    {
                        var result = condition(reg);
                        if (result)
                        {
                            LabelRegions2d.LabelRegionsCombine31(reg, imageIn1, imageIn2, imageIn3, imgOut1, expression);
                        }
                    });
                }
            }
            finally
            {
                imageIn1.EndAccess();
                imageIn2.EndAccess();
                imageIn3.EndAccess();
                imgOut1.EndAccess();
            }
        }

        /// <summary>
        /// Float overload of the three-input combine, with the same parallel decision and the same
        /// requirement that condition be non-null.
        /// </summary>
        public static void LabelRegionsCombine3(Regions2d regsIn, Image2d imageIn1, Image2d imageIn2, Image2d imageIn3,
            Image2d imgOut1, Func<float, float, float, float> expression, Func<Region2d, bool> condition)
        {
            if (regsIn == null)
            {
                return;
            }

            imageIn1.BeginAccess();
            imageIn2.BeginAccess();
            imageIn3.BeginAccess();
            imgOut1.BeginAccess();

            try
            {
                if (Common.MustParallel(imageIn1, regsIn))
                {
                    List<Regions2d> regs = regsIn.SubDivide();
                    var regsParallel = regs.AsParallel().Select(x => { return x; });
                    regsParallel.ForAll(regs2 =>
                    {
                        regs2.Regions.ForEach(reg =>
                        {
                            var result = condition(reg);
                            if (result)
                            {
                                LabelRegions2d.LabelRegionsCombine31(reg, imageIn1, imageIn2, imageIn3, imgOut1,
                                    expression);
                            }
                        });
                    });
                }
                else
                {
                    regsIn.Regions.ForEach(reg =>
                    {
                        var result = condition(reg);
                        if (result)
                        {
                            LabelRegions2d.LabelRegionsCombine31(reg, imageIn1, imageIn2, imageIn3, imgOut1, expression);
                        }
                    });
                }
            }
            finally
            {
                imageIn1.EndAccess();
                imageIn2.EndAccess();
                imageIn3.EndAccess();
                imgOut1.EndAccess();
            }
        }
    }
}
