/*
 * Scans one image row and records where pixels enter and leave a threshold range, writing the run
 * boundaries as alternating start and end x positions into a ChordBin buffer that ends with an
 * int.MaxValue marker. Initialize must run first: it sets up the row position and measuring frame
 * through the base class and keeps the image and the two thresholds, which every Line2Chords
 * overload reads. There is one Line2Chords overload per pixel element type (byte, ushort, float).
 * Each scans either the whole row or, when the base class supplies FrameChordHarp, only the
 * frame's segments on that row. When the lower threshold is above the upper one, the test is
 * inverted so that pixels outside the gap between them are taken.
 */
using System.Collections.Generic;

using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Analyzing.Regions
{
	/// <summary>
	/// Holds the image and thresholds from Initialize until the row scans; Width, Height, Cury and
	/// FrameChordHarp are inherited from the base class.
	/// </summary>
	class BinChorderFromImageLine : BinChorderFromImageLineBase, IBinChorderBase
	{
		CyriTix.Primitives.Image2d image;
		/// <summary>
		/// Thresholds are stored as given; the integer scans truncate them toward zero, so 10.9
		/// acts as 10.
		/// </summary>
		double fthresholdLow;
		double fthresholdHigh;

		/// <summary>
		/// Two entries more than Width: a scan writes at most one boundary per column, a closing
		/// end for a run reaching the row's end, then an int.MaxValue marker, and callers read up
		/// to that marker.
		/// </summary>
		public int ChordBufferLength {
			get { return Width + 2; }
		}

		/// <summary>
		/// Becomes true only once Cury is past Height, so a row index equal to Height is still
		/// handed out; Line2Chords then yields an empty row because it only scans rows below
		/// height.
		/// </summary>
		public bool IsEnd {
			get { return Cury > Height; }
		}

		/// <summary>
		/// Returns false for any pixel type other than Gray8, Gray12 or Gray16; the base Initialize
		/// has already run by then, but image and thresholds are left unchanged.
		/// </summary>
		public bool Initialize(CyriTix.Primitives.Image2d image, double thresholdLow, double thresholdHigh, MeasureFrame frame)
		{
			Initialize(image, frame);

			switch (image.PixelType) {
				case PixelType.Gray8:
				case PixelType.Gray16:
					this.image = image;
					this.fthresholdLow = thresholdLow;
					this.fthresholdHigh = thresholdHigh;
					return true;

				default:
					return false;
			}
		}

		/// <summary>
		/// Scans row Cury of the image into chords with the Line2Chords overload of its pixel type,
		/// hands the row index out through cury and moves on to the next row. A row at or past Height
		/// gives only the int.MaxValue marker.
		/// </summary>
		public unsafe int NextChords(ChordBin[] chords, out int cury)
		{
			cury = Cury;
			int count = 0;
			if (cury < Height) {
				image.BeginAccess();
				try {
					byte* line = (byte*)image.GetDataBufferAtOffset() + (long)cury * image.Stride;
					switch (image.PixelType) {
						case PixelType.Gray8:
							count = Line2Chords(line, cury, Width, Height, chords);
							break;
						case PixelType.Gray16:
							count = Line2Chords((ushort*)line, cury, Width, Height, chords);
							break;
						case PixelType.Gray32Float:
							count = Line2Chords((float*)line, cury, Width, Height, chords);
							break;
						default:
							chords[0].X = int.MaxValue;
							break;
					}
				} finally {
					image.EndAccess();
				}
			} else {
				chords[0].X = int.MaxValue;
			}

			Cury = cury + 1;
			return count;
		}

		/// <summary>
		/// Byte rows. Returns the number of boundaries written, which is always even because every
		/// opened run is closed, and chords[count] holds int.MaxValue. With thresholds 10 and 40
		/// and the row 5, 20, 30, 8, the test gives false, true, true, false, so boundaries 1 and 3
		/// are written (the run covers x 1 to 2, end exclusive) and 2 is returned.
		/// </summary>
		private unsafe int Line2Chords(byte * line, int cury1, int width, int height, ChordBin[] chords)
		{
			int integerThresholdLower = (int)fthresholdLow;
			int integerThresholdUpper = (int)fthresholdHigh;
			int ichord = 0;
			int x;
			int x2 = width;
			// Without a measuring frame, the whole row from 0 to width is scanned.
			if (FrameChordHarp == null) { // Default measure frame
				if (integerThresholdLower <= integerThresholdUpper) {
					if (cury1 < height) {
						bool inside = false;
						bool _ith = false;
						for (x = 0; x < x2; x += 1) {
							_ith = integerThresholdLower <= line[x] && line[x] <= integerThresholdUpper;
							if (_ith != inside) {
								chords[ichord++].X = x;
								inside = _ith;
							}
						}
						// The loop has left x equal to x2, so a run still open at the last pixel
						// is closed at the row end.
						if (_ith) {
							chords[ichord++].X = x;
						}
					}
				} else {
					if (cury1 < height) {
						bool inside = false;
						bool _ith = false;
						for (x = 0; x < x2; x += 1) {
							// Inverted range: with lower 200 and upper 50, a pixel of 30 or 220
							// counts and 100 does not; values equal to either threshold are
							// excluded.
							_ith = line[x] < integerThresholdUpper || integerThresholdLower < line[x];
							if (_ith != inside) {
								chords[ichord++].X = x;
								inside = _ith;
							}
						}
						if (_ith) {
							chords[ichord++].X = x;
						}
					}
				}
				// The marker is written even when no pixel was scanned, so a caller always finds
				// the end.
				chords[ichord].X = int.MaxValue;
				return ichord;
			} else {
				// Free measure frame
				List<Chord1d> fChordHarpRow = FrameChordHarp [cury1];
				// FrameChordHarp holds the frame's segments for each row; a null row gives no
				// boundaries, only the marker.
				if (fChordHarpRow == null) { // Nothing to measure in this chord, go to next
					chords [ichord].X = int.MaxValue;
					return ichord;
				}
				int fChordCount = fChordHarpRow.Count;
				// Each frame segment is scanned from Start to End exclusive with its own inside
				// state, so a run that reaches a segment's End is closed there and runs in
				// neighbouring segments stay separate; the boundaries of all segments follow one
				// another in the same buffer.
				for (int fChordHarpIndex = 0; fChordHarpIndex < fChordCount; fChordHarpIndex++) {
					Chord1d chord = fChordHarpRow [fChordHarpIndex];
					x = chord.Start;
					x2 = fChordHarpRow [fChordHarpIndex].End;
					if (integerThresholdLower <= integerThresholdUpper) {
						if (cury1 < height) {
							bool inside = false;
							bool _ith = false;
							for (; x < x2; x++) {
								_ith = integerThresholdLower <= line [x] && line [x] <= integerThresholdUpper;
								if (_ith != inside) {
									chords [ichord++].X = x;
									inside = _ith;
								}
							}
							if (_ith) {
								chords [ichord++].X = x;
							}
						}
					} else {
						if (cury1 < height) {
							bool inside = false;
							bool _ith = false;
							for (; x < x2; x += 1) {
								_ith = line [x] < integerThresholdUpper || integerThresholdLower < line [x];
								if (_ith != inside) {
									chords [ichord++].X = x;
									inside = _ith;
								}
							}
							if (_ith) {
								chords [ichord++].X = x;
							}
						}
					}
				}
				chords[ichord].X = int.MaxValue;
				return ichord;
			}
		}

		/// <summary>
		/// Same scan for ushort rows; the thresholds are truncated to int before comparing.
		/// </summary>
		private unsafe int Line2Chords(ushort * line, int cury1, int width, int height, ChordBin[] chords)
		{
			int integerThresholdLower = (int)fthresholdLow;
			int integerThresholdUpper = (int)fthresholdHigh;
			int ichord = 0;
			int x;
			int x2 = width;
			if (FrameChordHarp == null) { // Default measure frame
				if (integerThresholdLower <= integerThresholdUpper) {
					if (cury1 < height) {
						bool inside = false;
						bool _ith = false;
						for (x = 0; x < x2; x += 1) {
							_ith = integerThresholdLower <= line[x] && line[x] <= integerThresholdUpper;
							if (_ith != inside) {
								chords[ichord++].X = x;
								inside = _ith;
							}
						}
						if (_ith) {
							chords[ichord++].X = x;
						}
					}
				} else {
					if (cury1 < height) {
						bool inside = false;
						bool _ith = false;
						for (x = 0; x < x2; x += 1) {
							_ith = line[x] < integerThresholdUpper || integerThresholdLower < line[x];
							if (_ith != inside) {
								chords[ichord++].X = x;
								inside = _ith;
							}
						}
						if (_ith) {
							chords[ichord++].X = x;
						}
					}
				}
				chords[ichord].X = int.MaxValue;
				return ichord;
			} else {
				// Free measure frame
				List<Chord1d> fChordHarpRow = FrameChordHarp [cury1];
				if (fChordHarpRow == null) { // Nothing to measure in this chord, go to next
					chords [ichord].X = int.MaxValue;
					return ichord;
				}
				int fChordCount = fChordHarpRow.Count;
				for (int fChordHarpIndex = 0; fChordHarpIndex < fChordCount; fChordHarpIndex++) {
					Chord1d chord = fChordHarpRow [fChordHarpIndex];
					x = chord.Start;
					x2 = fChordHarpRow [fChordHarpIndex].End;
					if (integerThresholdLower <= integerThresholdUpper) {
						if (cury1 < height) {
							bool inside = false;
							bool _ith = false;
							for (; x < x2; x++) {
								_ith = integerThresholdLower <= line [x] && line [x] <= integerThresholdUpper;
								if (_ith != inside) {
									chords [ichord++].X = x;
									inside = _ith;
								}
							}
							if (_ith) {
								chords [ichord++].X = x;
							}
						}
					} else {
						if (cury1 < height) {
							bool inside = false;
							bool _ith = false;
							for (; x < x2; x += 1) {
								_ith = line [x] < integerThresholdUpper || integerThresholdLower < line [x];
								if (_ith != inside) {
									chords [ichord++].X = x;
									inside = _ith;
								}
							}
							if (_ith) {
								chords [ichord++].X = x;
							}
						}
					}
				}
				chords[ichord].X = int.MaxValue;
				return ichord;
			}
		}

		/// <summary>
		/// Float rows compare against the thresholds converted to float, without truncation, so a
		/// lower threshold of 10.5 takes 10.5 but not 10.4.
		/// </summary>
		private unsafe int Line2Chords(float * line, int cury1, int width, int height, ChordBin[] chords)
		{
			int ichord = 0;
			int x;
			float valueLower = (float)fthresholdLow;
			float valueUpper = (float)fthresholdHigh;
			int x2 = width;
			if (FrameChordHarp == null) { // Default measure frame
				if (valueLower <= valueUpper) {
					if (cury1 < height) {
						bool inside = false;
						bool _ith = false;
						for (x = 0; x < x2; x += 1) {
							_ith = valueLower <= line [x] && line [x] <= valueUpper;
							if (_ith != inside) {
								chords [ichord++].X = x;
								inside = _ith;
							}
						}
						if (_ith) {
							chords [ichord++].X = x;
						}
					}
				} else {
					if (cury1 < height) {
						bool inside = false;
						bool _ith = false;
						for (x = 0; x < x2; x += 1) {
							// A NaN pixel fails both comparisons here and in the normal test, so
							// it never belongs to a run.
							_ith = line [x] < valueUpper || valueLower < line [x];
							if (_ith != inside) {
								chords [ichord++].X = x;
								inside = _ith;
							}
						}
						if (_ith) {
							chords [ichord++].X = x;
						}
					}
				}
				chords[ichord].X = int.MaxValue;
				return ichord;
			} else {
				// Free measure frame
				List<Chord1d> fChordHarpRow = FrameChordHarp [cury1];
				if (fChordHarpRow == null) { // Nothing to measure in this chord, go to next
					chords [ichord].X = int.MaxValue;
					return ichord;
				}
				int fChordCount = fChordHarpRow.Count;
				for (int fChordHarpIndex = 0; fChordHarpIndex < fChordCount; fChordHarpIndex++) {
					Chord1d chord = fChordHarpRow [fChordHarpIndex];
					x = chord.Start;
					x2 = fChordHarpRow [fChordHarpIndex].End;
					if (valueLower <= valueUpper) {
						if (cury1 < height) {
							bool inside = false;
							bool _ith = false;
							for (; x < x2; x++) {
								_ith = valueLower <= line [x] && line [x] <= valueUpper;
								if (_ith != inside) {
									chords [ichord++].X = x;
									inside = _ith;
								}
							}
							if (_ith) {
								chords [ichord++].X = x;
							}
						}
					} else {
						if (cury1 < height) {
							bool inside = false;
							bool _ith = false;
							for (; x < x2; x += 1) {
								_ith = line [x] < valueUpper || valueLower < line [x];
								if (_ith != inside) {
									chords [ichord++].X = x;
									inside = _ith;
								}
							}
							if (_ith) {
								chords [ichord++].X = x;
							}
						}
					}
				}
				chords[ichord].X = int.MaxValue;
				return ichord;
			}
		}
	}
}
