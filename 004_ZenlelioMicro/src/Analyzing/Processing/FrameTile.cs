/*
 * Holds, for each image tile, the measure-frame chords and the frame contour in harp form for
 * quick lookup, with the harps sized to the tile plus the overlap on every side. FrameTile keeps
 * the chords both as a list and in chordHarp; the list decides whether a tile takes part in the
 * frame and can be turned into a single region. FrameTile1 keeps a clip rectangle and three harps
 * and files each added chord into one of two of them.
 */
using System.Collections.Generic;

#region using

using System.Windows;
using Zenlelio.Micro.Analyzing.Regions;
using CyriTix.Primitives;

#endregion

namespace Zenlelio.Micro.Analyzing.Processing
{
    /// <summary>
    ///  FrameTile stores chords and contour chords of a corresponding image tile 
    /// </summary>
    class FrameTile
    {
        ChordListHarp contourHarp; // Harp version for contour collection, contains all chords comprising the contour
        ChordListHarp chordHarp;   // Harp version for chord collection, contains all chords comprising the full frame
        // Therefore the Harp collections is rasterized for faster accesss

        // In the standard measurement evaluation the measure frame cuts a little bit into the tiles. So we actually wouldn't want
        // to measure the entire geometrical frame, but la the inner edge of the frame. That's what makes the following
        // chord collections important.
        // Chords is the list of all chords inside the frame, and no contour positions. Contours themselves are treated as frame touched regions
        List<Chord> chords = new List<Chord>();
        List<Chord> contour = new List<Chord>();
        /// <summary>
        /// Supplies Width and Height, which report the unpadded tile size.
        /// </summary>
        AnalysisImageTile imageTile;

        public FrameTile(AnalysisImageTile tile, int overlap)
        {
            this.imageTile = tile;
            // The harps span the tile plus the overlap on both sides, so a 512-wide tile with
            // overlap 4 gives 520.
            int w = tile.Width + 2 * overlap;
            int h = tile.Height + 2 * overlap;
            contourHarp = new ChordListHarp(w, h);
            chordHarp = new ChordListHarp(w, h);
        }

        /// <summary>
        /// FrameTiles fills this list and adds each chord to ChordHarp at the same time, which
        /// keeps the two in step.
        /// </summary>
        public List<Chord> Chords
        {
            get { return this.chords; }
        }

        /// <summary>
        ///     Frame contour chords as outer frame edge
        /// </summary>
        public List<Chord> Contour
        {
            get { return this.contour; }
        }

        /// <summary>
        ///     Holds the frame contour chords
        /// </summary>
        public ChordListHarp ContourHarp
        {
            get { return this.contourHarp; }
        }

        /// <summary>
        ///     Holds all chords
        /// </summary>
        public ChordListHarp ChordHarp
        {
            get { return this.chordHarp; }
        }

        /// <summary>
        ///     Base class for frame tile, image tile stores the width and height of tile within image
        /// </summary>
        public AnalysisImageTile ImageTile
        {
            get { return this.imageTile; }
        }

        /// <summary>
        ///     Width of image tile
        /// </summary>
        public int Width
        {
            get { return imageTile.Width; }
        }

        /// <summary>
        ///     Height of image tile
        /// </summary>
        public int Height
        {
            get { return imageTile.Height; }
        }

        /// <summary>
        ///     Checks wheteher the frame tile contains frame chords (and the frame contour chord list accordingly)
        /// </summary>
        public bool HasFrame
        {
            // True only when the chord list has entries; the harps are not consulted.
            get { return chords.Count > 0; }
        }


        /// <summary>
        ///     OutFrame uses the chords to generate a Region2d, can be measured or traced into chords afterwards
        /// </summary>
        /// <returns></returns>
        public Regions2d GetRegions()
        {
            // Each call builds a new region holding the chords and puts it into a new unnamed
            // collection as its only member.
            Region2d reg = new Region2d();
            reg.SetChords(this.Chords);
            Regions2d regs = new Regions2d(string.Empty, 0);
            regs.Add(reg);
            return regs;
        }
    }

    /// <summary>
    ///     obsolet
    /// </summary>
    class FrameTile1
    {
        ChordListHarp contourHarp; // represents all contour chords in harp form
        ChordListHarp chordHarp;   // represents all inside frame chords
        ChordListHarp chordHarpInside; // all inside frame chords but measurerectangle smaller than the tile
        AnalysisImageTile imageTile;
        /// <summary>
        /// Stored as given and only exposed through ClipRect.
        /// </summary>
        Int32Rect clipRect;

        public FrameTile1(AnalysisImageTile tile, Int32Rect clipRect, int overlap)
        {
            this.imageTile = tile;
            this.clipRect = clipRect;

            int w = tile.Width + 2 * overlap;
            int h = tile.Height + 2 * overlap;
            contourHarp = new ChordListHarp(w, h);
            chordHarp = new ChordListHarp(w, h);
            // All three harps share the padded size.
            chordHarpInside = new ChordListHarp(w, h);
        }

        /// <summary>
        ///     Clip rect measured from the upper left corner in tile coords defines a rectangle area where
        ///     the chords are measured plus whether measurement includes only those who are inside frame or also the frame touched regions
        /// </summary>
        public Int32Rect ClipRect
        {
            get { return this.clipRect; }
        }

        public ChordListHarp ContourHarp
        {
            get { return this.contourHarp; }
        }

        public ChordListHarp ChordHarp
        {
            get { return this.chordHarp; }
        }

        public ChordListHarp ChordHarpInside
        {
            get { return this.chordHarpInside; }
        }

        public AnalysisImageTile ImageTile
        {
            get { return this.imageTile; }
        }

        public bool IsChordHarpEmpty
        {
            // Only ChordHarp is checked, so chords filed into ChordHarpInside do not make it
            // non-empty.
            get { return this.chordHarp.Count == 0; }
        }

        public void Add(int y, int xs, int length)
        {
            Chord chord = new Chord(y, xs, length);
            // Every chord from this overload goes into ChordHarp.
            this.ChordHarp.Add(y, xs, length);
        }

        public void Add(int y, int xs, int length, bool addInside)
        {
            Chord chord = new Chord(y, xs, length);
            // addInside chooses between the inside harp and the main harp, and a chord goes into
            // exactly one of them.
            if (addInside)
            {
                this.ChordHarpInside.Add(y, xs, length);
            }
            else
            {
                this.ChordHarp.Add(y, xs, length);
            }
        }
    }
}
