/*
 * Measures strings and builds WPF glyph runs for them by looking up per-glyph advance metrics in
 * one glyph typeface, which the constructor resolves once and every method shares. Each
 * character's code minus 29 is used directly as the glyph index, and no character-to-glyph map is
 * consulted. Characters whose index is missing from the metric tables are skipped. Metrics are
 * em-relative and are multiplied by the stored size to give device-independent units.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;

namespace Zenlelio.Micro.Utilities
{
    public class FastDrawText
    {
        private GlyphTypeface glyphTypeface;
        private double size;

        /// <summary>
        /// Fails fast with InvalidOperationException when no glyph typeface can be obtained, so
        /// every constructed instance holds a usable one.
        /// </summary>
        public FastDrawText(Typeface typeface, double size)
        {
            typeface = new Typeface("Segoe UI");
            if (!typeface.TryGetGlyphTypeface(out glyphTypeface))
            {
                throw new InvalidOperationException("There was no corresponding glyph typeface found.");
            }

            this.size = size;
        }

        public double GetWidth(string text)
        {
            var width = 0.0;
            var widths = glyphTypeface.AdvanceWidths;
            // Sums the advance widths of the glyphs that are found, e.g. two glyphs of 0.5 em each
            // at size 12 give (0.5 + 0.5) * 12 = 12.
            for (var i = 0; i < text.Length; i++)
            {
                if (widths.TryGetValue((ushort)(text[i] - 29), out var width1))
                {
                    width += width1;
                }
            }

            return width * this.size;
        }

        public double GetHeight(string text)
        {
            var height = 0.0;
            var heights = glyphTypeface.AdvanceHeights;
            // Keeps the tallest glyph's advance height instead of a sum; empty text, or text with
            // no matching index, yields 0.
            for (var i = 0; i < text.Length; i++)
            {
                if (heights.TryGetValue((ushort)(text[i] - 29), out var height1))
                {
                    height = Math.Max(height, height1);
                }
            }

            return height * this.size;
        }

        public Size GetSize(string text)
        {
            var widths = glyphTypeface.AdvanceWidths;
            var heights = glyphTypeface.AdvanceHeights;
            var width = 0.0;
            var height = 0.0;
            for (var i = 0; i < text.Length; i++)
            {
                var index = (ushort)(text[i] - 29);
                // A character counts only when both tables hold its index, so the width here can
                // be smaller than GetWidth's for the same text.
                if (widths.TryGetValue(index, out var width1)
                    && heights.TryGetValue(index, out var height1))
                {
                    width += width1;
                    height = Math.Max(height, height1);
                }
            }

            return new Size(width * this.size, height * this.size);
        }

        public GlyphRun CreateGlyphRun(string text, Point origin, bool centerX, bool centerY)
        {
            // Empty text yields null, as does text with no known glyphs in the fallback below, so
            // callers must handle a null run.
            if (text.Length == 0)
            {
                return null;
            }

            var glyphIndices = new ushort[text.Length];
            var advanceWidths = new double[text.Length];
            var advanceWidthsDict = glyphTypeface.AdvanceWidths;
            var advanceHeightsDict = glyphTypeface.AdvanceHeights;

            var totalWidth = 0.0;
            var maxHeight = 0.0;
            try
            {
                // This fast path assumes every index exists; a missing one aborts the loop and
                // drops into the filtering rebuild below.
                for (var i = 0; i < text.Length; i++)
                {
                    var index = (ushort)(text[i] - 29);
                    glyphIndices[i] = index;
                    advanceWidths[i] = advanceWidthsDict[index] * size;
                    maxHeight = Math.Max(maxHeight, advanceHeightsDict[index]);
                    totalWidth += advanceWidths[i];
                }
            }
            // This just means that there is no glyph for one of the characters
            // which means we should remove all chars for which there is no glyph,
            // because otherwise there will be a visibile empty space where the char should be.
            catch (ArgumentOutOfRangeException)
            {
                // The totals are reset because the fast path may already have added part of the
                // text before it threw.
                totalWidth = 0;
                maxHeight = 0;
                var newGlyphIndices = new List<ushort>(text.Length);
                var newAdvanceWidths = new List<double>(text.Length);
                for (var i = 0; i < text.Length; i++)
                {
                    var index = (ushort)(text[i] - 29);
                    if (advanceWidthsDict.TryGetValue(index, out var width) &&
                        advanceHeightsDict.TryGetValue(index, out var height))
                    {
                        newGlyphIndices.Add(index);
                        newAdvanceWidths.Add(width * size);

                        maxHeight = Math.Max(maxHeight, height);
                        totalWidth += width * size;
                    }
                }

                if (totalWidth == 0)
                {
                    return null;
                }

                glyphIndices = newGlyphIndices.ToArray();
                advanceWidths = newAdvanceWidths.ToArray();
            }

            // The baseline is placed one scaled maximum glyph height below the origin, so the
            // origin acts as the top edge. CenterY replaces this with half that height. CenterX
            // shifts left by half the already-scaled total width, e.g. a width of 60 gives
            // origin.X - 30.
            var newOrigin = new Point(origin.X, origin.Y + maxHeight * size);
            if (centerX)
            {
                newOrigin.X = origin.X - totalWidth * .5;
            }

            if (centerY)
            {
                newOrigin.Y = origin.Y + maxHeight * size * .5;
            }

            // Bidi level 0 and not sideways; pixels per DIP comes from DpiHelper, and glyph
            // offsets, characters, cluster map, caret stops and language are left null.
            return new GlyphRun(
                this.glyphTypeface,
                0,
                false,
                size,
                (float)DpiHelper.PixelsPerDip,
                glyphIndices,
                newOrigin,
                advanceWidths,
                null,
                null,
                null,
                null,
                null,
                null);
        }
    }
}
