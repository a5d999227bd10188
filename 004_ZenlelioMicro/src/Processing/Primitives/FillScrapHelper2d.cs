/*
 * Turns a binary image into rows of run transitions, links transitions of adjacent rows into
 * closed contour loops and nests those loops as a tree of Child objects, then decides for each
 * loop whether its transitions stay. Every public helper first calls DetectContours, which
 * rebuilds the contours field; it then sets Marker to 1 on the transitions to keep and finally
 * writes the output. The transitions to keep are chosen in one of three ways: top-level loops only
 * (fill), by net area (scrap), or by contact with a marker image (mark objects). While rows are
 * scanned, a ring of Connector objects held by Connections tracks the open loop ends that cross
 * the current row, and RemovePair closes a loop into a Child and hands collected children outward.
 * Each output row is repainted from its marked transitions only, so an unmarked transition no
 * longer separates two runs.
 */
using System;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    //
    // Helper for the Primitives FillHoles2d and ScrapParticles2d.
    // Since, they use the same contour detection algorithm.
    //
    // This algorithm extracts from the input image all the sequences of black and white transitions and computes for
    // each sequence the area of its contour respecting the polarity of successive sequences.
    // This area is sufficient to fill all holes and remove the particles.
    //
    // The intention is that you do
    //   helperobject = new FillScrapHelper2d();
    //   helperobject.HelperForFill ( inputimage, outputimage );
    // or
    //   helperobject = new FillScrapHelper2d();
    //   helperobject.HelperForScrap ( inputimage, outputimage, 160 /* minarea */, 2000 /* maxarea */, true /* selectInRange */ );
    //
    public partial class FillScrapHelper2d
    {
        //
        // Helper classes.
        // Most of them are straightforward so they are left undocumented.
        //

        //
        // A loop in a row is built from a number of transitions and an x-coordinate that specifies
        // the start and end of a runlength.
        // It carries a bit of neighbour and dependent associativity that is required for
        // extracting loops and isolating inner loops.
        //
        internal class RunTransition
        {
            /// <summary>
            /// Int32.MaxValue as x marks the end of a row list; it is larger than any real column,
            /// so the merge scans in TransitionList advance through both rows in x order and meet
            /// only when both reach their sentinels.
            /// </summary>
            private const int sentinel = Int32.MaxValue;

            private int x;
            private int y;
            /// <summary>
            /// next links the transitions of one row from left to right; path8 and path4 link the
            /// same objects into closed contour rings, one per connectivity, which the area and
            /// marker walks below follow.
            /// </summary>
            private RunTransition next;
            private RunTransition path8;
            private RunTransition path4;
            /// <summary>
            /// A marker of 0 means unmarked; WriteRunsToOutput only honours transitions whose
            /// marker is exactly 1.
            /// </summary>
            private int marker;

            private int ident;
            private static int idcount = 0;

            internal RunTransition(int x, int y)
            {
                this.x = x;
                this.y = y;
                this.ident = ++idcount;
            }

            internal static int Sentinel
            {
                get { return sentinel; }
            }

            internal bool IsSentinel()
            {
                // Only the sentinel has this x, so every list walk uses this test to detect the
                // end of a row.
                return this.x == sentinel;
            }

            internal int X
            {
                get { return this.x; }
                set { this.x = value; }
            }

            internal int Y
            {
                get { return this.y; }
                set { this.y = value; }
            }

            internal RunTransition Next
            {
                get { return this.next; }
                set { this.next = value; }
            }

            internal int Marker
            {
                get { return this.marker; }
                set { this.marker = value; }
            }

            //
            // Transitions can be either '8' connected in which case we join them here.
            //
            //        \    b               \
            //         [===1===]   and     [===1===]
            //      c            \               a  \
            //
            // transition1 will unambiguously join transition3 in the 8 connected contour loop.
            //
            internal void SetTransitionPath8conn(RunTransition secondTransition)
            {
                // Links unconditionally in this direction, so the caller has already decided which
                // transition leads on the ring.
                this.path8 = secondTransition;
            }

            //
            // ...or '4' connected in which case we decide according to the polarity.
            //
            //      |    b                        |    d
            //         [===1===]   and (d)    b | c [===2===]     (xor)
            //      c             |              |    [===2===]
            //                    |              |           a
            //       d  (!d)      |        a     |
            //
            // ... meaning transition1 joins transition3 if condition is true otherwise transition4 is isolated.
            // But we don't retain the fact transition4 stands alone in a 4-connected row sequence because it
            // might yet join up with some other run transition following in the row 'below'. We wait for the
            // pairing to be decided for sure when we pass on to the next row.
            //
            internal void SetTransitionPath8conn(bool condition, RunTransition secondTransition)
            {
                // The link direction follows the caller's polarity: when condition is true this
                // transition points to secondTransition, otherwise secondTransition points back to
                // this one.
                if (condition)
                {
                    this.path8 = secondTransition;
                }
                else
                {
                    secondTransition.path8 = this;
                }
            }

            internal void SetTransitionPath4conn(RunTransition secondTransition)
            {
                this.path4 = secondTransition;
            }

            internal void SetTransitionPath4conn(bool condition, RunTransition secondTransition)
            {
                // Same rule as the 8-connected overload but writing path4, so the two rings can
                // differ where runs only touch diagonally.
                if (condition)
                {
                    this.path4 = secondTransition;
                }
                else
                {
                    secondTransition.path4 = this;
                }
            }

            //
            // Compute area of the contour that runs over square sides that join pair of run transitions.
            //
            internal long AreaOfContour(bool polarity)
            {
                // Walks the path8 ring exactly once, starting after this transition and stopping
                // when it returns here; every link must therefore be set, because a null path8
                // ends in a NullReferenceException.
                RunTransition ptr = this;
                long area = 0;
                // polarity only seeds the sign used when the first step stays within one row; any
                // step between rows resets it.
                bool positive = polarity;
                Int32 px = this.x;
                Int32 py = this.y;

                do
                {
                    ptr = ptr.path8;

                    Int32 tx = ptr.x;
                    Int32 ty = ptr.y;

                    //
                    // A plain 'ptr = ptr.path8' would do, except that due to our computation scheme
                    // for tracing a contour, inner transitions that hang into the contour's loop
                    // don't associate their entry/exit point correctly with the outer box coordinates.
                    // So we have to resort to this relatively simple mechanism in order to correct
                    // associativity.
                    //
                    if (ty < py)
                    {
                        // Each step is charged with the x of the transition it leaves; moving up a
                        // row adds that x.
                        area += px;
                        positive = true;
                    }
                    else if (ty > py)
                    {
                        // Moving down subtracts it; for example, leaving x=7 upward and later x=3
                        // downward contributes 7 - 3 = 4.
                        area -= px;
                        positive = false;
                    }
                    else
                    {
                        // Within one row the sign is taken from the previous step and then
                        // flipped, so two same-row steps in a row get opposite signs.
                        if (positive)
                        {
                            area += px;
                        }
                        else
                        {
                            area -= px;
                        }
                        positive = !positive;
                    }

                    // The transition just reached becomes the one whose x the next step charges.
                    px = tx;
                    py = ty;

                } while (ptr != this);

                // The result is signed; PrepareMarkersOfHoleParent passes true for an object loop,
                // ComputeAreasOfHoleChildren passes false for its holes, and the two results are
                // added.
                return area;
            }

            internal void EnterMarkersInLoop8conn(int marker)
            {
                // Sets the marker on every transition of the path8 ring, this one included, so
                // WriteRunsToOutput writes or skips the whole contour together.
                RunTransition ptr = this;

                do
                {
                    ptr.marker = marker;
                    ptr = ptr.path8;
                } while (ptr != this);
            }

            internal void EnterMarkersInLoop4conn(int marker)
            {
                // Same walk over the path4 ring, which can take in a different set of transitions
                // than path8.
                RunTransition ptr = this;

                do
                {
                    ptr.marker = marker;
                    ptr = ptr.path4;
                } while (ptr != this);
            }

            //
            // Fetch markers from a loop. Return true, if a marker was found.
            //
            internal bool FetchMarkersFrom8Loop()
            {
                // Stops at the first nonzero marker, so a single marked transition counts for the
                // whole ring; a ring whose markers are all 0 returns false after one full turn.
                RunTransition ptr = this;

                do
                {
                    if (ptr.marker != 0)
                    {
                        return true;
                    }
                    ptr = ptr.path8;
                } while (ptr != this);

                return false;
            }

            //
            // Fetch markers from a loop. Return true, if a marker was found.
            //
            internal bool FetchMarkersFrom4Loop()
            {
                // Same test, walking path4.
                RunTransition ptr = this;

                do
                {
                    if (ptr.marker != 0)
                    {
                        return true;
                    }
                    ptr = ptr.path4;
                } while (ptr != this);

                return false;
            }
        }


        //
        // A simple singly linked list of transitions.
        // This list probably ought to be quite short by design.
        //
        internal class TransitionList
        {
            /// <summary>
            /// The tail pointer lets Add append in constant time; the merge scans expect each row's
            /// list in increasing x and ending with the sentinel.
            /// </summary>
            private RunTransition headTransition;
            private RunTransition tailTransition;

            internal RunTransition HeadTransition
            {
                get { return this.headTransition; }
                set { this.headTransition = value; }
            }

            internal void Add(int x, int y)
            {
                RunTransition newtransition = new RunTransition(x, y);

                if (headTransition == null)
                {
                    // First transition: head and tail are the same object.
                    headTransition = tailTransition = newtransition;
                }
                else
                {
                    tailTransition.Next = newtransition;
                    tailTransition = newtransition;
                }
            }

            internal void AddSentinel()
            {
                //
                // An illegal coordinate on each axis.
                //
                int xy = RunTransition.Sentinel;
                // Both coordinates get Int32.MaxValue, so in the row merges the sentinel compares
                // above any real transition.
                this.Add(xy, xy);
            }

            internal static TransitionList EmptyTransitionList
            {
                get
                {
                    // A row without transitions still needs its sentinel, or the walks that stop
                    // at IsSentinel would run past the end.
                    TransitionList tl = new TransitionList();
                    tl.AddSentinel();
                    return tl;
                }
            }

            //
            // Set all markers to the given value.
            //
            internal void SetMarkers(int marker)
            {
                RunTransition ptr;

                // The loop stops only at the sentinel and dereferences every Next before reaching
                // it, so a list without a sentinel fails here.
                for (ptr = this.HeadTransition; !ptr.IsSentinel(); ptr = ptr.Next)
                {
                    ptr.Marker = marker;
                }
            }

            //
            // Scan transitions in a pair of rows with forward links only.
            // and collect connectivity information.
            //
            // Connectivity information is passed in a separate 'connections' object
            // that wraps everything we want to keep track off.
            //
            internal void ScanTransitionPair4connected(TransitionList upper, Connections connections)
            {
                // Walks the upper row and this lower row together in x order, like a merge, taking
                // one or two transitions per step. Each path4 link it sets joins a transition to
                // its neighbour in the same row or in the other row, and each step also moves or
                // rewires the Connections ring so that it keeps pace with the contour ends.
                RunTransition upptr = upper.HeadTransition;
                RunTransition lowptr = this.HeadTransition;
                RunTransition nextup;
                // polarity is flipped after most connector moves inside the loop and chooses the
                // direction of every conditional link.
                bool polarity = false;

                // cut is never cleared, so the loop ends only through the break, when both rows
                // reach their sentinels at equal x.
                bool cut = true;

                while (cut)
                {
                    // Equal x in both rows: the two transitions are stacked vertically, so they
                    // are linked directly and the current connector is passed.
                    if (upptr.X == lowptr.X)
                    {
                        if (upptr.IsSentinel())
                        {
                            // Both sentinels reached, so every real transition of both rows has
                            // been consumed.
                            break;
                        }

                        lowptr.SetTransitionPath4conn(polarity, upptr);
                        connections.Down();
                        polarity = !polarity;

                        upptr = upptr.Next;
                        lowptr = lowptr.Next;
                    }
                    else if (upptr.X < lowptr.X)
                    {
                        // The upper row is behind: take two upper transitions, nextup and its
                        // successor, and decide by where the successor falls relative to lowptr.
                        nextup = upptr;
                        upptr = upptr.Next;

                        if (upptr.X == lowptr.X)
                        {
                            //
                            // Skip line above, both have a common line below
                            //     ----1---     ----1---
                            //          \            \
                            //             --2 --       --2 --
                            //
                            if (polarity)
                            {
                                // Polarity set: the lower transition links to the first upper one
                                // and the connector is passed; the second upper transition waits
                                // for the next step.
                                lowptr.SetTransitionPath4conn(nextup);
                                connections.Down();
                                polarity = !polarity;
                                lowptr = lowptr.Next;
                            }
                            else
                            {
                                // Polarity clear: the two upper transitions are linked to each
                                // other, so RemovePair drops their two connectors and records
                                // upptr as the entry if the loop closes.
                                nextup.SetTransitionPath4conn(upptr);
                                connections.RemovePair(upptr);
                                polarity = !polarity;
                                upptr = upptr.Next;
                            }
                        }
                        else if (upptr.X < lowptr.X)
                        {
                            //
                            // Point below. Both lines have 2 points each, skip above point.
                            //     ---1---
                            //           \
                            //     --2 --    --2 --
                            //
                            upptr.SetTransitionPath4conn(polarity, nextup);
                            // Both upper transitions lie left of lowptr: the run above ends
                            // without touching this row, so its connector pair leaves the ring and
                            // polarity stays unchanged.
                            connections.RemovePair(upptr);
                            upptr = upptr.Next;
                        }
                        else
                        {
                            //
                            // Line is enclosed by the already existing line, insert break.
                            //     --1--      --1--
                            //        \         \
                            //      -2--       -2-----
                            //
                            lowptr.SetTransitionPath4conn(polarity, nextup);
                            // lowptr falls inside the upper run: it links to the run's left
                            // transition and the connector is passed, while the run's right
                            // transition stays in upptr for the next comparison.
                            connections.Down();
                            polarity = !polarity;
                            lowptr = lowptr.Next;
                        }
                    }
                    else
                    {
                        // The lower row is behind: take two lower transitions, nextup and its
                        // successor, and compare the successor with upptr.
                        nextup = lowptr;
                        lowptr = lowptr.Next;

                        if (upptr.X == lowptr.X)
                        {
                            if (polarity)
                            {
                                // Polarity set: the first lower transition joins the upper one and
                                // the connector is passed.
                                nextup.SetTransitionPath4conn(upptr);
                                connections.Down();
                                polarity = !polarity;
                                upptr = upptr.Next;
                            }
                            else
                            {
                                // Polarity clear: the two lower transitions are joined to each
                                // other, and the open loop that starts in this row gets its own
                                // new connector pair.
                                lowptr.SetTransitionPath4conn(nextup);
                                connections.InsertPair();
                                lowptr = lowptr.Next;
                            }
                        }
                        else if (upptr.X < lowptr.X)
                        {
                            // Point below, no. 2.
                            nextup.SetTransitionPath4conn(polarity, upptr);
                            // The upper transition falls between the two lower ones, so it links
                            // with the first of them and the connector is passed.
                            connections.Down();
                            polarity = !polarity;
                            upptr = upptr.Next;
                        }
                        else
                        {
                            // Enclosed, further merge only.
                            nextup.SetTransitionPath4conn(polarity, lowptr);
                            // Both lower transitions lie left of upptr: they form a run that does
                            // not touch the row above, so they are linked by polarity and given a
                            // new connector pair.
                            connections.InsertPair();
                            lowptr = lowptr.Next;
                        }
                    }
                }

                // One further Down after the merge; GetRootChild asserts that the current
                // connector is the start connector, so each row's scan must end there.
                connections.Down();
            }

            internal void ScanTransitionPair8connected(TransitionList upper, Connections connections)
            {
                // Same merge as the 4-connected scan but writing path8. In the two branches where
                // a skipped transition meets the next one at equal x, the polarity cases are
                // swapped, and this is where the two connectivities differ.
                RunTransition upptr = upper.HeadTransition;
                RunTransition lowptr = this.HeadTransition;
                RunTransition nextup;
                bool polarity = false;

                bool cut = true;

                while (cut)
                {
                    if (upptr.X == lowptr.X)
                    {
                        if (upptr.IsSentinel())
                        {
                            break;
                        }

                        lowptr.SetTransitionPath8conn(polarity, upptr);
                        connections.Down();
                        polarity = !polarity;

                        upptr = upptr.Next;
                        lowptr = lowptr.Next;
                    }
                    else if (upptr.X < lowptr.X)
                    {
                        nextup = upptr;
                        upptr = upptr.Next;

                        if (upptr.X == lowptr.X)
                        {
                            if (polarity)
                            {
                                // Polarity set: the second upper transition links back to the
                                // first and their connector pair is removed, with upptr as the
                                // entry if a loop closes.
                                upptr.SetTransitionPath8conn(nextup);
                                connections.RemovePair(upptr);
                                upptr = upptr.Next;
                            }
                            else
                            {
                                // Polarity clear: the first upper transition links down to lowptr
                                // and the connector is passed.
                                nextup.SetTransitionPath8conn(lowptr);
                                connections.Down();
                                polarity = !polarity;
                                lowptr = lowptr.Next;
                            }
                        }
                        else if (upptr.X < lowptr.X)
                        {
                            // The upper pair ends left of lowptr: it is linked by polarity and its
                            // connectors leave the ring.
                            upptr.SetTransitionPath8conn(polarity, nextup);
                            connections.RemovePair(upptr);
                            upptr = upptr.Next;
                        }
                        else
                        {
                            // lowptr lies inside the upper run, so it is linked by polarity to the
                            // run's left transition.
                            lowptr.SetTransitionPath8conn(polarity, nextup);
                            connections.Down();
                            polarity = !polarity;
                            lowptr = lowptr.Next;
                        }
                    }
                    else
                    {
                        nextup = lowptr;
                        lowptr = lowptr.Next;

                        if (upptr.X == lowptr.X)
                        {
                            if (polarity)
                            {
                                // Polarity set: the two lower transitions join each other and open
                                // a new connector pair.
                                nextup.SetTransitionPath8conn(lowptr);
                                connections.InsertPair();
                                lowptr = lowptr.Next;
                            }
                            else
                            {
                                // Polarity clear: the upper transition links to the first lower
                                // one and the connector is passed.
                                upptr.SetTransitionPath8conn(nextup);
                                connections.Down();
                                polarity = !polarity;
                                upptr = upptr.Next;
                            }
                        }
                        else if (upptr.X < lowptr.X)
                        {
                            // Point below, no. 2.
                            nextup.SetTransitionPath8conn(polarity, upptr);
                            // The upper transition lies between the two lower ones and joins the
                            // first of them.
                            connections.Down();
                            polarity = !polarity;
                            upptr = upptr.Next;
                        }
                        else
                        {
                            // Further merge only.
                            nextup.SetTransitionPath8conn(polarity, lowptr);
                            // The two lower transitions lie left of upptr, so they start a new
                            // open loop with a fresh connector pair.
                            connections.InsertPair();
                            lowptr = lowptr.Next;
                        }
                    }
                }

                connections.Down();
            }
        }


        //
        // Holds the detected transitions and the root of the loop hierarchy.
        //
        internal partial class Contours
        {
            /// <summary>
            /// One transition list per row, handed out through GetTransitions so that
            /// HelperForMarkObj can mark them.
            /// </summary>
            private TransitionList[] savedTransitions;

            /// <summary>
            /// Root of the loop tree; its children are the loops that closed onto the start
            /// connector.
            /// </summary>
            private Child savedRootChild;

            internal Child GetRootChild()
            {
                return savedRootChild;
            }

            internal TransitionList[] GetTransitions()
            {
                return savedTransitions;
            }
        }


        //
        // Objects to do the extraction of transitions.
        //
        private partial class LineScanner
        {
            //
            // Scan a line for transitions, and produce a transition list.
            //
            internal unsafe TransitionList ScanLine(PixelType pixelType, int width, int line, void* pixels)
            {
                // Dispatches to the typed scan for the pixel type, and any type not listed is read
                // as bytes. The sentinel is always appended, so a row with no transitions still
                // yields a one-element list that the merge scans can handle.
                TransitionList tl = new TransitionList();

                switch (pixelType)
                {
                    case PixelType.Gray8:

                        this.ScanLinePixelTypeDependent(width, line, (byte*)pixels, tl);
                        break;

                    case PixelType.Gray16:

                        this.ScanLinePixelTypeDependent(width, line, (ushort*)pixels, tl);
                        break;

                    case PixelType.Gray32Float:

                        this.ScanLinePixelTypeDependent(width, line, (float*)pixels, tl);
                        break;

                    default:

                        this.ScanLinePixelTypeDependent(width, line, (byte*)pixels, tl);
                        break;
                }

                tl.AddSentinel();

                return tl;
            }
        }


        //
        // A structure to keep track off and re-wire run transition loops on the fly.
        // Connectors form a singly linked ring managed by the Connections class through
        // InsertPair() and RemovePair(); the two ends of an open loop are paired through
        // their mate connectors.
        //
        private class Connector
        {
            /// <summary>
            /// nextConnector forms the ring walked by Connections; mateConnector points to the
            /// connector at the other end of the same open loop, and two mates always point at each
            /// other.
            /// </summary>
            private Connector nextConnector;
            private Connector mateConnector;
            /// <summary>
            /// Loops that closed inside this open loop so far; the list is created lazily on the
            /// first TakeChild or TakeChildren.
            /// </summary>
            private ChildrenList children;
            private static int idcount = 10000000;
            private int ident;

            internal Connector()
            {
                this.ident = ++idcount;
            }

            internal Connector NextConnector
            {
                get { return this.nextConnector; }
                set { this.nextConnector = value; }
            }

            internal Connector MateConnector
            {
                get { return this.mateConnector; }
                set { this.mateConnector = value; }
            }

            internal ChildrenList Children
            {
                get { return this.children; }
                set { this.children = value; }
            }

            //
            // We can move a children list form one connector to another which means the
            // children found in the run-transition loop wrapped by the new connector
            // take on the relative position of the originating connector.
            //
            internal void TakeChildren(Connector fromConnector)
            {
                // Appends by linking the other list's nodes, so both lists then share the same
                // Child objects; nothing is copied, and fromConnector keeps its own reference.
                if (fromConnector.children != null)
                {
                    if (this.children == null)
                    {
                        this.children = new ChildrenList();
                    }
                    this.children.Append(fromConnector.children);
                }
            }

            /// <summary>
            /// ChildrenList.Add puts the child at the front, so children end up in the reverse of
            /// the order in which they closed.
            /// </summary>
            internal void TakeChild(Child child)
            {
                if (this.children == null)
                {
                    this.children = new ChildrenList();
                }

                this.children.Add(child);
            }
        }


        //
        // Connections class provides the interface for contour managment over a sequence of updated,
        // adjacent scan lines.
        //
        internal class Connections
        {
            /// <summary>
            /// startConnector stays in the ring for the whole scan and collects the outermost
            /// loops; currentConnector is the connector just passed, after which InsertPair and
            /// RemovePair act.
            /// </summary>
            private Connector startConnector;
            private Connector currentConnector;

            //
            // The data structure keeps all connectivity information over all steps of the horizontal scan.
            //
            // We start the ring with the startConnector object. For each follow-up line each connector
            // is either passed, inserted or removed according to the connectivity that we find in the
            // transition lists we read and interpret.
            //
            internal Connections()
            {
                this.startConnector = new Connector();

                this.Reset();
            }

            //
            // Set up start connectors for the scan of a canvas image.
            //
            internal void Reset()
            {
                // A ring of one: the start connector points to itself and has no mate.
                this.startConnector.NextConnector = this.startConnector;
                this.startConnector.MateConnector = null;

                this.currentConnector = this.startConnector;
            }

            //
            // Build the root child from the children collected at the start connector.
            //
            internal Child GetRootChild()
            {
                // These checks pass only when the last scan ended on the start connector and every
                // pair was removed, that is when every loop has closed.
                MBuTestAssert(currentConnector == startConnector);
                MBuTestAssert(startConnector.NextConnector == startConnector);
                MBuTestAssert(startConnector.MateConnector == null);

                // The root has no entry transition, only the children handed to the start
                // connector.
                return new Child(null, startConnector.Children);
            }

            //
            // Down() moves on to the next connector in the ring.
            //
            internal void Down()
            {
                this.currentConnector = this.currentConnector.NextConnector;
            }

            //
            // Introduce a gap between two connectors double-linked with the mate-connector field. This
            // happens with connections like this one, where there's no connection at all.
            //
            //     ---1--                ---1--
            //             ---2--   --->          ---.---
            //                                         
            //                                         ---2--
            //
            internal void InsertPair()
            {
                // Splices the new pair right after the current connector, left then right, each
                // the other's mate; current moves to the right one so that scanning continues
                // after the pair.
                Connector connectLeft = new Connector();
                Connector connectRight = new Connector();

                connectLeft.MateConnector = connectRight;
                connectRight.MateConnector = connectLeft;

                connectLeft.NextConnector = connectRight;
                connectRight.NextConnector = this.currentConnector.NextConnector;
                this.currentConnector.NextConnector = connectLeft;

                this.currentConnector = connectRight;
            }

            //
            // Remove a pair of connectors, which happens with junctions of this nature:
            //
            //         ---1--               ---1--     <-- Above and between the connectors is left
            //             \ /      --->             \   <-- the entry transition passed in as a parameter.
            //         ---2--
            //
            internal void RemovePair(RunTransition entry)
            {
                // The two connectors after the current one are removed, and the case depends on
                // whether they are mates.
                Connector conLeft = this.currentConnector.NextConnector;
                Connector conRight = this.currentConnector.NextConnector.NextConnector;

                if (conLeft.MateConnector == conRight)
                {
                    MBuTestAssert(conRight.MateConnector == conLeft);

                    // Same loop: its two ends meet, so the children gathered at its left end move
                    // to the connector after the pair.
                    conRight.NextConnector.TakeChildren(conLeft);

                    //
                    // The loop closes here: it becomes a child of the following connector,
                    // carrying the children collected at its right end.
                    //
                    conRight.NextConnector.TakeChild(new Child(entry, conRight.Children));
                }
                else
                {
                    MBuTestAssert(conRight.MateConnector.MateConnector == conRight);
                    MBuTestAssert(conLeft.MateConnector.MateConnector == conLeft);

                    // Different loops: the two outer mates are paired with each other, so the far
                    // ends of the two chains now bound one longer open loop. For example, pairs
                    // (A,L) and (R,B) with L and R removed leave A and B as mates.
                    conLeft.MateConnector.MateConnector = conRight.MateConnector;
                    conRight.MateConnector.MateConnector = conLeft.MateConnector;

                    //
                    // The mate in the left chain [conLeft, conLeft.MateConnector]
                    // joins the children belong to the right chain [conRight, conRight.MateConnector]
                    // as the right chain's mate is also removed and does not extend the right chain any longer.
                    //
                    conLeft.MateConnector.TakeChildren(conRight);
                    // Each surviving end takes the children of the removed connector on the
                    // opposite side, so no collected loop is lost.
                    conRight.MateConnector.TakeChildren(conLeft);
                }

                // Unlinks both connectors from the ring; currentConnector itself does not move.
                this.currentConnector.NextConnector = conRight.NextConnector;
            }
        }


        //
        // A loop in the detected contours is represented by a Child class object.
        // It holds the entry transition of the loop and the loops nested inside it.
        //
        internal class Child
        {
            /// <summary>
            /// entry is one transition on this loop's path8 ring and serves as the start of the
            /// area and marker walks; the root Child has none.
            /// </summary>
            private RunTransition entry;
            private ChildrenList children;

            private Child nextchild;

            /// <summary>
            /// Area is the signed contour area; NetArea adds the holes' areas for a loop judged as
            /// an object and equals Area for a hole.
            /// </summary>
            internal Int64 Area;
            internal Int64 NetArea;

            private static int idcount = 20000000;
            private int ident;

            internal Child(RunTransition entry, ChildrenList children)
            {
                this.entry = entry;
                this.children = children;

                this.ident = ++idcount;
            }

            internal ChildrenList Children
            {
                get { return this.children; }
                set { this.children = value; }
            }

            internal Child Nextchild
            {
                get { return this.nextchild; }
                set { this.nextchild = value; }
            }

            //
            // Compute net areas of the child loops (outer area plus the signed areas of their holes)
            // and mark the loops whose net area decides them as selected.
            //
            internal void PrepareMarkersOfHoleParent(Int64 minarea, Int64 maxarea, bool select)
            {
                // Called on a node whose children are objects. Each child is judged by its area
                // plus its holes' areas, then the walk continues two levels down, at the objects
                // lying inside those holes.
                if (children != null)
                {
                    for (Child ptr = children.FirstChild; ptr != null; ptr = ptr.nextchild)
                    {
                        ptr.Area = ptr.entry.AreaOfContour(true);

                        Int64 nettarea = ptr.Area;

                        nettarea += ptr.ComputeAreasOfHoleChildren();
                        ptr.NetArea = nettarea;

                        // A loop is marked when its net area lies in the inclusive range and
                        // select is true, or outside it when select is false. For example, with a
                        // range of 160 to 2000, an area of 2100 plus holes adding -300 gives 1800,
                        // which is marked when select is true and left unmarked when it is false.
                        if (((nettarea >= minarea) && (nettarea <= maxarea) && select) ||
                            ((nettarea < minarea || nettarea > maxarea) && (!select)))
                        {
                            // The object's ring and its holes' rings get marker 1 together, so a
                            // kept particle keeps its holes, while an unmarked particle is skipped
                            // together with its holes.
                            ptr.entry.EnterMarkersInLoop8conn(1);

                            ptr.PrepareMarkersOfChildren(1);
                        }

                        // Runs for every child, marked or not, so objects nested inside holes are
                        // judged on their own net area.
                        ptr.PrepareMarkersOfFullParent(minarea, maxarea, select);
                    }
                }
            }

            private void PrepareMarkersOfFullParent(Int64 minarea, Int64 maxarea, bool select)
            {
                if (children != null)
                {
                    for (Child ptr = children.FirstChild; ptr != null; ptr = ptr.nextchild)
                    {
                        ptr.PrepareMarkersOfHoleParent(minarea, maxarea, select);
                    }
                }
            }

            /// <summary>
            /// Enters 1 on each direct child's ring, whatever marker is passed; loops nested below
            /// those children stay unmarked.
            /// </summary>
            internal void PrepareMarkersOfChildren(int marker)
            {
                if (children != null)
                {
                    for (Child ptr = children.FirstChild; ptr != null; ptr = ptr.nextchild)
                    {
                        ptr.entry.EnterMarkersInLoop8conn(1);
                    }
                }
            }

            //
            // Forth-pass stuff:
            //
            internal void MarkLoop4connected(int marker)
            {
                // A direct child whose 4-connected ring holds any nonzero marker has the marker
                // spread over that whole path4 ring.
                if (children != null)
                {
                    for (Child ptr = children.FirstChild; ptr != null; ptr = ptr.Nextchild)
                    {
                        if (ptr.entry.FetchMarkersFrom4Loop())
                        {
                            ptr.entry.EnterMarkersInLoop4conn(marker);
                        }
                    }
                }
            }

            //
            // Forth-pass. Collect and spread markers of a loop.
            //
            // Start at the root node and fetch markers of the first loop's child nodes. First we're
            // looking for outer markers, if not found then we look at the inner loops. The loop and its
            // inner loops then all take the resulting marker.
            //
            internal void CollectAndSpreadMarkersOfRegions(bool selectMarked)
            {
                if (children != null)
                {
                    for (Child ptr = children.FirstChild; ptr != null; ptr = ptr.Nextchild)
                    {
                        // A touched loop gets 1 when marked objects are kept and 0 when they are
                        // dropped, and the value is inverted when neither the loop nor any of its
                        // holes carries a marker. For example, with selectMarked true a touched
                        // particle gets 1 and is written, while an untouched one gets 0 and is
                        // skipped.
                        int outermarker = selectMarked ? 1 : 0;
                        if (!ptr.CollectOuterMarkers() && !ptr.CollectInnerMarkers())
                        {
                            outermarker = selectMarked ? 0 : 1;
                        }

                        // The loop and its direct holes share the value, and the recursion then
                        // decides the objects inside those holes on their own.
                        ptr.SpreadOuterAndInnerMarkers(outermarker);
                        ptr.RecurCollectAndSpread(selectMarked);
                    }
                }
            }

            internal void RecurCollectAndSpread(bool selectMarked)
            {
                // Iterates the holes and, through them, their children, which form the next level
                // of objects.
                if (children != null)
                {
                    for (Child ptr = children.FirstChild; ptr != null; ptr = ptr.Nextchild)
                    {
                        ptr.CollectAndSpreadMarkersOfRegions(selectMarked);
                    }
                }
            }

            internal bool CollectOuterMarkers()
            {
                // True when any transition of this loop's own ring carries a marker.
                return entry.FetchMarkersFrom8Loop();
            }

            internal bool CollectInnerMarkers()
            {
                // Looks at direct children only, not at deeper levels.
                if (children != null)
                {
                    for (Child ptr = children.FirstChild; ptr != null; ptr = ptr.Nextchild)
                    {
                        if (ptr.entry.FetchMarkersFrom8Loop())
                        {
                            return true;
                        }
                    }
                }

                return false;
            }

            internal void SpreadOuterAndInnerMarkers(int marker)
            {
                entry.EnterMarkersInLoop8conn(marker);
                if (children != null)
                {
                    for (Child ptr = children.FirstChild; ptr != null; ptr = ptr.Nextchild)
                    {
                        ptr.entry.EnterMarkersInLoop8conn(marker);
                    }
                }
            }

            private Int64 ComputeAreasOfHoleChildren()
            {
                Int64 nettarea = 0;

                if (children != null)
                {
                    for (Child ptr = children.FirstChild; ptr != null; ptr = ptr.nextchild)
                    {
                        // Each hole's area is computed with polarity false and stored with NetArea
                        // equal to Area; the returned sum feeds the parent's net area.
                        ptr.Area = ptr.entry.AreaOfContour(false);
                        ptr.NetArea = ptr.Area;
                        nettarea += ptr.Area;
                    }
                }

                return nettarea;
            }
        }


        //
        // There can be any number of children per node, they are linked together in no
        // special order in a single linked list.
        //
        internal class ChildrenList
        {
            private Child headChild;
            private Child tailChild;

            internal Child FirstChild
            {
                get { return this.headChild; }
            }

            internal void Add(Child child)
            {
                // Pushes at the head; the tail is set only for the first child and then stays on
                // that last node.
                child.Nextchild = this.headChild;
                this.headChild = child;
                if (this.tailChild == null)
                {
                    this.tailChild = this.headChild;
                }
            }

            internal void Append(ChildrenList childrenList)
            {
                if (childrenList != null)
                {
                    // An empty list takes over the other list's head and tail; otherwise that list
                    // is linked after the tail. In both cases the nodes are shared, not copied.
                    if (tailChild == null)
                    {
                        this.headChild = childrenList.headChild;
                        this.tailChild = childrenList.tailChild;
                    }
                    else
                    {
                        tailChild.Nextchild = childrenList.headChild;
                        tailChild = childrenList.tailChild;
                    }
                }
            }
        }


        //
        // Two-pass algorithm invokes this publicly visible helper for Filling Holes.
        //
        // First-pass gets the loops and second-pass computes loop areas to decide on marker assignments.
        //
        public void HelperForFill(Image2dData imageInp, Image2dData imageOut)
        {
            // The order matters: markers must be set before WriteToOutput, and DetectContours
            // replaces the contours field, so each call starts from a fresh Contours.
            this.DetectContours(imageInp);

            // Only the outermost loops get marker 1; their holes and anything inside stay unmarked
            // and are skipped when written, so those areas take the object value.
            this.SelectTopLevelRegions();

            this.WriteToOutput(imageOut);
        }

        //
        // Two-pass algorithm invokes this publicly visible helper for Scrapping Particles.
        //
        // First-pass gets loops and second-pass computes loop areas to decide on marker assignments.
        //
        public void HelperForScrap(Image2dData imageInp, Image2dData imageOut, long minarea, long maxarea,
            bool selectInRange)
        {
            this.DetectContours(imageInp);

            // minarea and maxarea are inclusive bounds on the net area, compared with the signed
            // sums from AreaOfContour.
            this.SelectRegionsFromAreas(minarea, maxarea, selectInRange);

            this.WriteToOutput(imageOut);
        }

        //
        // Two-pass algorithm invokes this publicly visible helper for marking objects.
        //
        // First-pass gets loops and second-pass spreads the markers found to decide on marker assignments.
        //
        public void HelperForMarkObj(Image2dData imageInp, Image2dData imageMark, Image2dData imageOut,
            bool selectMarked)
        {
            this.DetectContours(imageInp);

            // The transitions of the contours just detected go to MarkCoincidences together with
            // the marker image; the later spreading only looks for nonzero markers on them.
            TransitionList[] transitions = this.contours.GetTransitions();
            Child rootChild = this.contours.GetRootChild();

            this.MarkCoincidences(transitions, imageMark);

            rootChild.CollectAndSpreadMarkersOfRegions(selectMarked);

            this.WriteToOutput(imageOut);
        }

        //
        // Check assertion, throw exception if not true.
        //
        internal static void MBuTestAssert(bool assertion)
        {
            // A failed check throws a plain Exception, which aborts the whole helper call.
            if (!assertion)
            {
                throw new Exception("MBuTestAssert failed");
            }
        }

        //
        // First pass through the primitive. Called from all public helpers.
        //
        internal void DetectContours(Image2dData imageInp)
        {
            // Replaces any contours left from an earlier call on this object.
            this.contours = new Contours();
            this.contours.DetectContours(imageInp);
        }

        //
        // Second pass through the primitive. Called from HelperForFill.
        //
        internal void SelectTopLevelRegions()
        {
            //
            // We have already extracted all top-level loops in the contours.
            // Now start at the root node and compute markers downward.
            //
            Child topNode = contours.GetRootChild();
            topNode.PrepareMarkersOfChildren(1);
        }

        //
        // Second pass through the primitive. Called from HelperForScrap.
        //
        internal void SelectRegionsFromAreas(long minarea, long maxarea, bool selectInRange)
        {
            Child topNode = contours.GetRootChild();
            topNode.PrepareMarkersOfHoleParent(minarea, maxarea, selectInRange);
        }

        internal void MarkCoincidences(TransitionList[] transitions, Image2dData markers)
        {
            // A separate Contours instance runs DetectMarkers, on the transitions of this.contours
            // and the marker image.
            Contours c = new FillScrapHelper2d.Contours();

            c.DetectMarkers(transitions, markers);
        }

        //
        // Write the runs of a row to output as alternating black and white pixels.
        //
        internal unsafe void WriteRunsToOutput(byte* pixels, int width, TransitionList transitions)
        {
            // Pixels from 0 up to the first marked x get the minimum value, each further marked
            // transition switches between minimum and maximum, and the tail after the last marked
            // x takes the value then current. For example, with width 10 and marks at x=3 and x=8,
            // pixels 0-2 = 0, 3-7 = 255 and 8-9 = 0.
            RunTransition ptr = transitions.HeadTransition;
            int pos = 0;
            int end = 0;
            byte white;
            bool polarity = false;

            while (!ptr.IsSentinel())
            {
                // Unmarked transitions are skipped, so the run on their left simply continues past
                // them.
                if (ptr.Marker == 1)
                {
                    pos = end;
                    end = ptr.X;
                    white = polarity ? Byte.MaxValue : Byte.MinValue;
                    polarity = !polarity;

                    for (int integer = pos; integer < end; ++integer)
                    {
                        pixels[integer] = white;
                    }
                }

                ptr = ptr.Next;
            }

            white = polarity ? Byte.MaxValue : Byte.MinValue;

            // This also covers a row with no marked transition: end is 0 and polarity false, so
            // the whole row gets the minimum value.
            for (int integer = end; integer < width; ++integer)
            {
                pixels[integer] = white;
            }
        }

        //
        // Write the runs of a row to output as alternating black and white pixels.
        //
        internal unsafe void WriteRunsToOutput(ushort* pixels, int width, TransitionList transitions)
        {
            // Same scheme as the byte version, with 0 and 65535 as the two levels.
            RunTransition ptr = transitions.HeadTransition;
            int pos = 0;
            int end = 0;
            ushort white;
            bool polarity = false;

            while (!ptr.IsSentinel())
            {
                if (ptr.Marker == 1)
                {
                    pos = end;
                    end = ptr.X;
                    white = polarity ? UInt16.MaxValue : UInt16.MinValue;
                    polarity = !polarity;

                    for (int integer = pos; integer < end; ++integer)
                    {
                        pixels[integer] = white;
                    }
                }

                ptr = ptr.Next;
            }

            white = polarity ? UInt16.MaxValue : UInt16.MinValue;

            for (int integer = end; integer < width; ++integer)
            {
                pixels[integer] = white;
            }
        }

        //
        // Write the runs of a row to output as alternating black and white pixels.
        //
        internal unsafe void WriteRunsToOutput(float* pixels, int width, TransitionList transitions)
        {
            // Same scheme, with 0 and 1 as the two levels.
            RunTransition ptr = transitions.HeadTransition;
            int pos = 0;
            int end = 0;
            float white;
            bool polarity = false;

            while (!ptr.IsSentinel())
            {
                if (ptr.Marker == 1)
                {
                    pos = end;
                    end = ptr.X;
                    white = polarity ? 1 : 0;
                    polarity = !polarity;

                    for (int integer = pos; integer < end; ++integer)
                    {
                        pixels[integer] = white;
                    }
                }

                ptr = ptr.Next;
            }

            white = polarity ? 1 : 0;

            for (int integer = end; integer < width; ++integer)
            {
                pixels[integer] = white;
            }
        }


        /// <summary>
        /// Set by DetectContours and read by the later passes of the same helper call.
        /// </summary>
        private Contours contours;
    }
}
