/*
 * Traces the crack-code outline of one thresholded grey region from a seed pixel. It also splits
 * images into nested regions by running tracer objects whose callback builds Region2d objects into
 * a list indexed by region ID. Each callback looks up the children the tracer reports in that list
 * and appends them, and the entry at index 0 is then taken as the root of the tree.
 * TraverseRegionHierarchy copies selected levels of that tree into the output Regions2d, and
 * DeleteReferencesOfChildren trims child links and resets levels. A separate quadtree path splits
 * an image into homogeneous power-of-two squares.
 */
namespace Zenlelio.Micro.Analyzing.Regions {
	using System;
	using System.Diagnostics;
	using System.Collections.Generic;

	using Zenlelio.Micro;
	using CyriTix;
	using CyriTix.Primitives;

	public static partial class TraceRegions2d {
		#region Region Tracers
		/// <summary>
		/// Selects how Compare tests a grey value against the threshold; each name gives the
		/// relation with the grey value on the left.
		/// </summary>
		public enum GeomTraceLocalMode {
			GreaterThreshold,
			GreaterEqualThreshold,
			EqualThreshold,
			LowerEqualThreshold,
			LowerThreshold,
		}
		#region Region Tracer Methodes
		/// <summary>
		/// Uses the seed pixel's own grey value as the threshold, replacing the zero passed here.
		/// The seed therefore always passes with EqualThreshold, GreaterEqualThreshold or
		/// LowerEqualThreshold.
		/// </summary>
		public static int Trace(Region2d reg, CyriTix.Primitives.Image2d image, int xSeed, int ySeed, GeomTraceLocalMode compareMode) {
			return Trace(reg, image, xSeed, ySeed, 0, true, compareMode);
		}

		/// <summary>
		/// Traces against a fixed threshold; returns 0 and leaves reg untouched when the seed pixel
		/// fails the test.
		/// </summary>
		public static int Trace(Region2d reg, CyriTix.Primitives.Image2d image, int xSeed, int ySeed, int thrs, GeomTraceLocalMode compareMode) {
			return Trace(reg, image, xSeed, ySeed, thrs, false, compareMode);
		}
		/// <summary>
		/// Returns 1 when grayval passes the test in mode and 0 otherwise; unknown modes fall
		/// through to GreaterThreshold. Example: LowerEqualThreshold with grayval 40 and thrsHigh
		/// 40 gives 1.
		/// </summary>
		private static int Compare(GeomTraceLocalMode mode, int grayval, int thrsHigh) {
			switch(mode) {
				case GeomTraceLocalMode.GreaterThreshold:
				default:
					if(grayval > thrsHigh)	return 1;
					else					return 0;
				case GeomTraceLocalMode.GreaterEqualThreshold:
					if(grayval >= thrsHigh)	return 1;
					else					return 0;
				case GeomTraceLocalMode.EqualThreshold:
					if(grayval == thrsHigh)	return 1;
					else					return 0;
				case GeomTraceLocalMode.LowerEqualThreshold:
					if(grayval <= thrsHigh)	return 1;
					else					return 0;
				case GeomTraceLocalMode.LowerThreshold:
					if(grayval < thrsHigh)	return 1;
					else					return 0;
			}
		}
		/// <summary>
		/// Walks the boundary of the passing region at the seed as a chain of unit cracks between
		/// pixels and stores it in reg with its area. Returns the crack count, 0 when the seed
		/// fails, and 1 for pixel types other than Gray8 and Gray16 without touching reg.
		/// </summary>
		private static int Trace(Region2d reg, CyriTix.Primitives.Image2d image, int xSeed, int ySeed, int thrs, bool pixelAsThrs, GeomTraceLocalMode compareMode) {
			int width  = image.Width;
			int height = image.Height;
			switch(image.PixelType) {
				case CyriTix.PixelType.Gray8:
				case CyriTix.PixelType.Gray16:
					// Vertex (xs, ys) is a pixel corner: sliceStart is the pixel row just below it
					// and sliceEnd the row just above, and both shift together on every N or S
					// step.
					int sliceStart = ySeed;
					int sliceEnd = ySeed - 1;
					int xs;
					int ys;
					// Sums the x of every S crack minus the x of every N crack, which for a closed
					// crack chain is its signed enclosed area.
					int hash = 0;
					int length = 0;
					// Initial crack capacity; it doubles whenever fewer than 16 slots remain, so a
					// single step never writes past the end.
					int size = 4096 * 1024;
					CrackCode[] cracks = new CrackCode[size];
					if(pixelAsThrs) thrs = image.GetPixel(xSeed, ySeed);
					int prevAbove = Compare(compareMode, image.GetPixel(xSeed, sliceStart), thrs);
					if(prevAbove == 0) return 0;
					xSeed++;
					int xo;
					int yo;
					// Repeats scan-and-trace while the accumulated hash is non-negative, each time
					// moving on to the next right edge of a passing run on the seed row; a pass
					// that drives hash negative ends the search.
					do {
						// prevAbove <= next continues through passing pixels and stops at the
						// first failing pixel after a passing one, so xSeed ends just right of the
						// run; that corner is the start vertex.
						while(xSeed < width) {
							int next = Compare(compareMode, image.GetPixel(xSeed, sliceStart), thrs);
							if(prevAbove <= next) {
								prevAbove = next;
								xSeed++;
								continue;
							}
							else break;
						}
						// Cleared so that a repeat of the outer loop first skips failing pixels
						// and then a passing run before stopping at the next right edge.
						prevAbove = 0;
						int nextAbove;
						int currAbove;
						int currBelow;
						// Reads the pixels above-left (currBelow) and above-right (currAbove) of
						// the start vertex; pixels outside the image count as 0.
						if(ySeed != 0) {
							sliceEnd = ySeed - 1;
							if(xSeed != width) currAbove = Compare(compareMode, image.GetPixel(xSeed,     sliceEnd), thrs);
							else			   currAbove = 0;
							currBelow = Compare(compareMode, image.GetPixel(xSeed - 1, sliceEnd), thrs);
						}
						else {
							currBelow = currAbove = 0;
						}
						// Packs the 2x2 neighbourhood of the vertex into bits, with bit 1 forced
						// because the pixel below-left is the last passing pixel of the run.
						// Example: only above-left passes gives 8|0|2 = 10, an N step; neither
						// passes gives 2, a W step.
						int state = (currBelow << 3) | (currAbove << 2) | 2;
						// Pattern 6, where only below-left and the diagonal above-right pass, is
						// given the same state as when all three pass (14), an E step; the
						// rewrites after each step handle diagonal pairs the same way.
						if(state == 6) state = 14;
						xo = xs = xSeed;
						yo = ys = ySeed;
						// Each pass emits one crack, moves the vertex and builds the next state
						// from the two pixels ahead of the new vertex. The four case groups are
						// the four directions, and the loop ends when the vertex is back at (xo,
						// yo).
						do {
							switch(state) {
								// S step: moves down one row, shifts the row pair, and reads the
								// pixels below-left (nextAbove) and below-right (currAbove) of the
								// new vertex; at the bottom border both count as 0.
								case 1:
								case 5:
								case 13:
									cracks[length++] = CrackCode.S;
									ys++;
									sliceEnd = sliceStart;
									if(ys != height) {
										sliceStart = ys;
										if (xs != 0) nextAbove = Compare(compareMode, image.GetPixel(xs - 1, sliceStart), thrs);
										else         nextAbove = 0;
										currAbove = Compare(compareMode, image.GetPixel(xs,     sliceStart), thrs);
									}
									else {
										nextAbove = currAbove = 0;
									}
									// Bit 2 marks the pixel just passed. Example: below-left
									// passes and below-right fails gives 4|2|0 = 6, rewritten to 7
									// for a W step; neither passing gives 4, an E step.
									state = 4 | (nextAbove << 1) | currAbove;
									if(state == 6) state = 7;
									// Each S crack at x adds x to the area hash; N cracks subtract
									// it.
									hash += xs;
									break;

								// W step: reads the pixels above-left and below-left of the new
								// vertex; at the left border, or above the top row, they count as
								// 0.
								case 2:
								case 3:
								case 7:
									cracks[length++] = CrackCode.W;
									xs--;
									if(xs != 0) {
										if(ys != 0) currBelow = Compare(compareMode, image.GetPixel(xs - 1, sliceEnd  ), thrs);
										else		currBelow = 0;
										nextAbove = Compare(compareMode, image.GetPixel(xs - 1, sliceStart), thrs);
									}
									else {
										currBelow = nextAbove = 0;
									}
									// Bit 0 marks the pixel just passed; 9, where only the
									// diagonal above-left also passes, becomes 11 for an N step.
									// Example: neither passing gives 1, an S step.
									state = (currBelow << 3) | (nextAbove << 1) | 1;
									if(state == 9) state = 11;
									break;

								case 4:
								case 12:
								case 14:
									// E step: reads the pixels below-right (currAbove) and
									// above-right (nextAbove) of the new vertex; past the right
									// border both count as 0.
									cracks[length++] = CrackCode.E;
									xs++;
									if(xs != width) {
										if(ys != height)	currAbove = Compare(compareMode, image.GetPixel(xs, sliceStart), thrs);
										else				currAbove = 0;
										nextAbove = Compare(compareMode, image.GetPixel(xs, sliceEnd), thrs);
									}
									else {
										nextAbove = currAbove = 0;
									}
									// Bit 3 marks the pixel just passed; 9, where only the
									// diagonal below-right also passes, becomes 13 for an S step.
									// Example: only above-right passing gives 12, another E step;
									// neither gives 8, an N step.
									state = 8 | (nextAbove << 2) | currAbove;
									if(state == 9) state = 13;
									break;

								case 8:
								case 10:
								case 11:
									// N step: moves up one row, shifts the row pair, and builds
									// the state from above-left and above-right just as at the
									// start vertex.
									cracks[length++] = CrackCode.N;
									ys--;
									sliceStart = sliceEnd;
									if(ys != 0) {
										sliceEnd = ys - 1;
										if(xs != width) currAbove = Compare(compareMode, image.GetPixel(xs,     sliceEnd), thrs);
										else			currAbove = 0;
										currBelow = Compare(compareMode, image.GetPixel(xs - 1, sliceEnd), thrs);
									}
									else {
										currBelow = currAbove = 0;
									}
									state = (currBelow << 3) | (currAbove << 2) | 2;
									if(state == 6) state = 14;
									hash -= xs;
									break;
							}
							if(xs == xo && ys == yo) break;

							// Grows with at least 16 free slots left, doubling so repeated growth
							// stays cheap on long outlines.
							if(size < length + 16) {
								size *= 2;
								Array.Resize(ref cracks, size);
							}
						} while(true);
					} while(hash >= 0);

					// Rotates the chain to begin at its first N crack and moves the start vertex
					// over the skipped E, W and S cracks. Example: a chain E,S,W,N,... moves xo by
					// +1 then -1 and yo by +1, and becomes N,...,E,S,W.
					int endPos = length;
					// Chains that already start with N are stored as traced.
					if(endPos > 0 && cracks[0] != CrackCode.N) {
						int i;
						for(i = 0; i < endPos && cracks[i] != CrackCode.N; i++) {
							switch(cracks[i]) {
								case CrackCode.E:
									xo++;
									break;
								case CrackCode.W:
									xo--;
									break;
								case CrackCode.S:
									yo++;
									break;
							}
						}

						// Copies the skipped head aside, shifts the tail to the front and appends
						// the head, giving the same closed chain from a new start.
						CrackCode[] buffer = new CrackCode[i];
						for(int i2 = 0; i2<i; i2++) {
							buffer[i2] = cracks[i2];
						}
						int j = i;
						for(int i2 = 0; i2 < length - i; i2++) {
							cracks[i2] = cracks[j++];
						}
						j = 0;
						for(int i2 = length - i; i2 < length; i2++) {
							cracks[i2] = buffer[j++];
						}
					}

					reg.SetCracks(cracks, length, xo, yo);
					// The absolute value makes the stored area independent of the direction the
					// chain was walked.
					reg.Area = Math.Abs(hash);
					return length;
				default:
					return 1;
			}
		}
		#endregion
		#region Region Tracer Methodes

		/// <summary>
		/// Perfoms a region tracing with external extrahandling of results via callbacks
		/// The first existing region is the main resulting region,
		/// to other regions are added to it in hierachic manner.
		/// </summary>
		internal static void SplitBinary(ImageDocument imageDoc, Regions2d regs) {
			// Defaults: thresholds 1 and Double.MaxValue, minimum area 0, 8-connectivity and
			// Default mode, which keeps odd hierarchy levels.
			SplitBinary(imageDoc, regs, 1, Double.MaxValue, TraceImageThresholdMode.Default, 0, true, TraceImageModes.Default);
		}

		internal static void SplitBinary(ImageDocument imageDoc, Regions2d regs, double thrsLow) {
			SplitBinary(imageDoc, regs, thrsLow, Double.MaxValue, TraceImageThresholdMode.Default, 0, true, TraceImageModes.Default);
		}

		internal static void SplitBinary(ImageDocument imageDoc, Regions2d regs, double thrsLow, double thrsHigh) {
			SplitBinary(imageDoc, regs, thrsLow, thrsHigh, TraceImageThresholdMode.Default, 0, true, TraceImageModes.Default);
		}

		internal static void SplitBinary(ImageDocument imageDoc, Regions2d regs, double thrsLow, double thrsHigh, TraceImageThresholdMode thrsMode, long minArea, bool connectivity8, TraceImageModes mode) {
			if(imageDoc == null) return;
			// Only the first 2d accessor of the split document is traced; a document without one
			// returns with regs unchanged.
			ImageAccessorCollection accessors = imageDoc.CreateAccessor().Split2d();
			if(accessors.Count < 1) return;
			ImageAccessor accessor = accessors[0];
			SplitBinary(accessor, regs, thrsLow, thrsHigh, thrsMode, minArea, connectivity8, mode);
		}
		/// <summary>
		/// Perfoms a region tracing of a spliced single 2d channel of Image2dAccessor with external extrahandling of results via callbacks
		/// The first existing region is the main resulting region, to other regions are added to it in hierachic manner.
		/// </summary>
		internal static void SplitBinary(ImageAccessor imageAccessor, Regions2d regs) {
			SplitBinary(imageAccessor, regs, 1, Double.MaxValue, TraceImageThresholdMode.Default, 0, true, TraceImageModes.Default);
		}

		internal static void SplitBinary(ImageAccessor imageAccessor, Regions2d regs, double thrsLow) {
			SplitBinary(imageAccessor, regs, thrsLow, Double.MaxValue, TraceImageThresholdMode.Default, 0, true, TraceImageModes.Default);
		}

		internal static void SplitBinary(ImageAccessor imageAccessor, Regions2d regs, double thrsLow, double thrsHigh) {
			SplitBinary(imageAccessor, regs, thrsLow, thrsHigh, TraceImageThresholdMode.Default, 0, true, TraceImageModes.Default);
		}

		internal static void SplitBinary(ImageAccessor imageAccessor, Regions2d regs, double thrsLow, double thrsHigh, TraceImageThresholdMode thrsMode, long minArea, bool connectivity8, TraceImageModes mode) {
			// Wraps the accessor and thresholds in one-element arrays, which SplitBinary1 reads as
			// the single-channel case.
			SplitBinary1(new object[] {imageAccessor}, regs, new double[] {thrsLow}, new double[] {thrsHigh}, thrsMode, minArea, connectivity8, mode, null);
		}
		/// <summary>
		/// Perfoms a region tracing with external extrahandling of results via callbacks
		/// The first existing region is the main resulting region, to other regions are added to it in hierachic manner.
		/// </summary>
		public static void SplitBinary(CyriTix.Primitives.Image2d image, Regions2d regs) {
			SplitBinary(image, regs, 1, Double.MaxValue, TraceImageThresholdMode.Default, 0, true, TraceImageModes.Default);
		}
		public static void SplitBinary(CyriTix.Primitives.Image2d image, Regions2d regs, bool connectivity8) {
			SplitBinary(image, regs, 1, Double.MaxValue, TraceImageThresholdMode.Default, 0, connectivity8, TraceImageModes.Default);
		}

		public static void SplitBinary(CyriTix.Primitives.Image2d image, Regions2d regs, double thrsLow) {
			SplitBinary(image, regs, thrsLow, Double.MaxValue, TraceImageThresholdMode.Default, 0, true, TraceImageModes.Default);
		}

		public static void SplitBinary(CyriTix.Primitives.Image2d image, Regions2d regs, double thrsLow, double thrsHigh) {
			SplitBinary(image, regs, thrsLow, thrsHigh, TraceImageThresholdMode.Default, 0, true, TraceImageModes.Default);
		}

		public static void SplitBinary(CyriTix.Primitives.Image2d image, Regions2d regs, double thrsLow, double thrsHigh, TraceImageThresholdMode thrsMode, long minArea, bool connectivity8, TraceImageModes mode) {
			SplitBinary1(new object[] {image}, regs, new double[] {thrsLow}, new double[] {thrsHigh}, thrsMode, minArea, connectivity8, mode, null);
		}

		public static void SplitBinary1(CyriTix.Primitives.Image2d image, CyriTix.Primitives.Image2d image2, CyriTix.Primitives.Image2d image3, Regions2d regs, double thrsLow, double thrsLow2, double thrsLow3, double thrsHigh, double thrsHigh2, double thrsHigh3, TraceImageThresholdMode thrsMode, long minArea, bool connectivity8, TraceImageModes mode) {
			// Passes three channel images with one low and one high bound per channel;
			// SplitBinary1 treats any array longer than one this way and reads indices 0 to 2.
			SplitBinary1(new object[] {image, image2, image3}, regs, new double[] {thrsLow, thrsLow2, thrsLow3}, new double[] {thrsHigh, thrsHigh2, thrsHigh3}, thrsMode, minArea, connectivity8, mode, null);
		}
		/// <summary>
		/// Perfoms a region tracing internal with a color cube with external extrahandling of results via callbacks
		/// The first existing region is the main resulting region, to other regions are added to it in hierachic manner.
		/// </summary>
		internal static void SplitBinary1(object[] image, Regions2d regs, double[] thrsLow, double[] thrsHigh, TraceImageThresholdMode thrsMode, long minArea, bool connectivity8, TraceImageModes mode, MeasureFrame measureFrame) {
			// The callbacks store each finished region here at index region.ID; a parent later
			// looks up its children by ID, and regions[0] is used as the root afterwards.
			List<Region2d> regions = new List<Region2d>(256);

			bool colorCube = false;
			if(image.Length>1) colorCube = true;

			ImageAccessor accessor;
			CyriTix.Primitives.Image2d img;
			CyriTix.Primitives.Image2d img2;
			CyriTix.Primitives.Image2d img3;
			if(colorCube) {
				#region get image/s
				// In the three-channel case the first entry may be an accessor, but img2 and img3
				// are taken only from Image2d entries.
				accessor = image[0] as CyriTix.ImageAccessor;

				img  = image[0] as CyriTix.Primitives.Image2d;
				img2 = image[1] as CyriTix.Primitives.Image2d;
				img3 = image[2] as CyriTix.Primitives.Image2d;

				if(accessor == null && img == null) return;
				if(img != null) {
					// Image size comes from the Image2d when there is one; the accessor is used
					// only when the first entry is not an Image2d.
					regs.SetImageSize(img.Width, img.Height);
				}
				else if(accessor != null) {
					regs.SetImageSize(accessor.Bounds.SizeX, accessor.Bounds.SizeY);
				}
				#endregion
			}
			else {
				#region get image
				accessor = image[0] as ImageAccessor;
				img = image[0] as Image2d;
				img2 = null;
				img3 = null;

				if(accessor == null && img == null) return;
				if(img != null) {
					regs.SetImageSize(img.Width, img.Height);
				}
				else if(accessor != null) {
					regs.SetImageSize(accessor.Bounds.SizeX, accessor.Bounds.SizeY);
				}
				#endregion
			}
			// Unless DontClear is set, regs is cleared; the flag is then stripped so it cannot
			// affect the mode checks that follow.
			if((mode & TraceImageModes.DontClear) == 0)
				regs.Clear();
			mode = mode & ~TraceImageModes.DontClear;

			#region Analyze Trace Image Mode

			bool fillLastLevel;
			int maxLevel;
			bool tracerGray;
			bool tracerDens;
			// Reduces mode to a single main flag and returns maxLevel and the FillLastLevel
			// setting separately.
			AnalyzeTraceImageMode(ref mode, out fillLastLevel, out maxLevel, out tracerGray, out tracerDens);
			#endregion

			// Builds a region from the tracer's current state, stores it by ID and appends every
			// child the tracer names; each child must already be stored, or the index lookup
			// throws.
			OutRegionCallback regionCallBack_Normal = delegate(TracerBase tracer) {
				Region2d region = new Region2d();
				region.Set(ref tracer);
				Common.SetAtGrow(regions, region.ID, region);
				int childCount;
				int[] childNumbers;
				tracer.GetCurrentChildren(out childNumbers, out childCount);
				for(int i = 0; i < childCount; i++) {
					Region2d r = regions[childNumbers[i]];
					region.Append(r);
				}
				return 0;
			};

			// Builds and links regions exactly like the normal callback, and additionally reads
			// the tracer's two sums.
			OutRegionCallback regionCallBack_Density = delegate(TracerBase tracer) {
				Region2d region = new Region2d();
				region.Set(ref tracer);
				Common.SetAtGrow(regions, region.ID, region);
				long sum0, sum1;
				tracer.GetSum0(out sum0);
				tracer.GetSum1(out sum1);
				if(sum0 != 0) {
					double density = (double)sum1 / (double)sum0;
				}
				int childCount;
				int[] childNumbers;
				tracer.GetCurrentChildren(out childNumbers, out childCount);
				for(int i = 0; i < childCount; i++) {
					Region2d r = regions[childNumbers[i]];
					region.Append(r);
				}
				return 0;
			};

			// Dens mode uses TracerDensInternal with the density callback, otherwise TracerBin is
			// used; both receive the same thresholds, minimum area, connectivity and measure
			// frame.
			if(tracerDens) {
				#region TracerDensInternal

				// Dens is cleared so that the remaining bits select the traversal in
				// TraverseRegionHierarchy.
				mode &= ~TraceImageModes.Dens;
				TracerDensInternal tracer = new TracerDensInternal(DensPrepareCode.Calc1All);

				tracer.SetOutRegionCallback(regionCallBack_Density);

				if(colorCube) {
					tracer.ThresholdLow = thrsLow[0];
					tracer.ThresholdLow2 = thrsLow[1];
					tracer.ThresholdLow3 = thrsLow[2];
					tracer.ThresholdHigh = thrsHigh[0];
					tracer.ThresholdHigh2 = thrsHigh[1];
					tracer.ThresholdHigh3 = thrsHigh[2];
				}
				else {
					tracer.ThresholdLow = thrsLow[0];
					tracer.ThresholdHigh = thrsHigh[0];
				}
				tracer.MinArea = minArea;
				tracer.Connectivity8 = connectivity8;
				tracer.MeasureFrame = measureFrame;

				if(img != null) {
					tracer.Trace(img);
				}
				else if(accessor != null) {
					tracer.Trace(accessor);
				}

				// Copies the selected levels of the tree under regions[0] into regs, then trims
				// child links according to FillLastLevel and maxLevel.
				if(regions.Count > 0) {
					TraverseRegionHierarchy(tracer, regs, regions[0], mode);
					DeleteReferencesOfChildren(regs, fillLastLevel, maxLevel);
				}
				// CurrentID is set one past the ID of the last appended region; for example, a
				// last ID of 41 gives 42.
				if(regs.Count > 0 && regs[regs.Count - 1] != null) {
					regs.CurrentID = regs[regs.Count - 1].ID + 1;
				}

				#endregion
			}
			else {
				#region TracerBin

				TracerBin tracer = new TracerBin();

				tracer.SetOutRegionCallback(regionCallBack_Normal);

				if(colorCube) {
					tracer.ThresholdLow = thrsLow[0];
					tracer.ThresholdLow2 = thrsLow[1];
					tracer.ThresholdLow3 = thrsLow[2];
					tracer.ThresholdHigh = thrsHigh[0];
					tracer.ThresholdHigh2 = thrsHigh[1];
					tracer.ThresholdHigh3 = thrsHigh[2];
				}
				else {
					tracer.ThresholdLow = thrsLow[0];
					tracer.ThresholdHigh = thrsHigh[0];
				}
				tracer.MinArea = minArea;
				tracer.Connectivity8 = connectivity8;
				tracer.MeasureFrame = measureFrame;

				// With Image2d input the three-channel case passes all three images; accessor
				// input is traced as a single channel.
				if(img != null) {
					if(colorCube) {
						tracer.Trace(img, img2, img3);
					}
					else {
						tracer.Trace(img);
					}
				}
				else if(accessor != null) {
					tracer.Trace(accessor);
				}
				// regions stays empty when the tracer reports no region, so both hierarchy steps
				// are skipped.
				if(regions.Count > 0) {
					TraverseRegionHierarchy(tracer, regs, regions[0], mode);
					DeleteReferencesOfChildren(regs, fillLastLevel, maxLevel);
				}
				if(regs.Count > 0 && regs[regs.Count - 1] != null) {
					regs.CurrentID = regs[regs.Count - 1].ID + 1;
				}

				#endregion
			}
			// Raised once after all changes, whichever tracer ran.
			regs.RaiseCountChanged();
		}

		internal static void Chords2Regions(ChordHarp chords, Regions2d regs) {
			// The value 2 is passed on as maxLevel, which DeleteReferencesOfChildren reads only
			// when fillLastLevel is set; the overloads below pass false.
			int fillLevel = 2;
			Chords2Regions(chords, regs, fillLevel);
		}

		internal static void Chords2Regions(ChordHarp chords, Regions2d regs, int maxLevel) {
			// Rebuilds regs from the chord runs with 8-connectivity, no minimum area and Default
			// traversal, keeping odd levels under regions[0]. If the chords yield no region, that
			// index throws.
			regs.Clear();
			List<Region2d> regions = new List<Region2d>(256);
			bool excludeZero = false;
			OutRegionCallback regionCallBack_Normal = delegate(TracerBase tracer1) {
				Region2d region = new Region2d();
				region.Set(ref tracer1);
				Common.SetAtGrow<Region2d>(regions, region.ID, region);
				int childCount;
				int[] childNumbers;
				tracer1.GetCurrentChildren(out childNumbers, out childCount);
				for(int i = 0; i < childCount; i++) {
					Region2d r = regions[childNumbers[i]];
					region.Append(r);
				}
				return 0;
			};
			TracerBin tracer = new TracerBin();
			tracer.SetOutRegionCallback(regionCallBack_Normal);
			tracer.MinArea = 0;
			tracer.Connectivity8 = true;
			tracer.Trace(chords);
			TraverseRegionHierarchy(tracer, regs, regions[0], TraceImageModes.Default);
			DeleteReferencesOfChildren(regs, excludeZero, maxLevel);
		}

		public static void Chords2Regions(Chord[] chords, Regions2d regs) {
			int fillLevel = 2;
			Chords2Regions(chords, regs, fillLevel);
		}

		/// <summary>
		/// Same steps as the ChordHarp overload, tracing a plain chord array instead.
		/// </summary>
		public static void Chords2Regions(Chord[] chords, Regions2d regs, int maxLevel) {
			regs.Clear();
			List<Region2d> regions = new List<Region2d>(256);
			bool excludeZero = false;
			OutRegionCallback regionCallBack_Normal = delegate(TracerBase tracer1) {
				Region2d region = new Region2d();
				region.Set(ref tracer1);
				Common.SetAtGrow<Region2d>(regions, region.ID, region);
				int childCount;
				int[] childNumbers;
				tracer1.GetCurrentChildren(out childNumbers, out childCount);
				for(int i = 0; i < childCount; i++) {
					Region2d r = regions[childNumbers[i]];
					region.Append(r);
				}
				return 0;
			};
			TracerBin tracer = new TracerBin();
			tracer.SetOutRegionCallback(regionCallBack_Normal);
			tracer.MinArea = 0;
			tracer.Connectivity8 = true;
			tracer.Trace(chords);
			TraverseRegionHierarchy(tracer, regs, regions[0], TraceImageModes.Default);
			DeleteReferencesOfChildren(regs, excludeZero, maxLevel);
		}

		public static void Chords2Regions(Regions2d regsSrc, Regions2d regsDst) {
			int fillLevel = 2;
			Chords2Regions(regsSrc, regsDst, fillLevel);
		}

		/// <summary>
		/// Traces the existing regions of regsSrc as input and writes the hierarchy to regsDst,
		/// which is cleared first; regsSrc is only read.
		/// </summary>
		public static void Chords2Regions(Regions2d regsSrc, Regions2d regsDst, int maxLevel) {
			regsDst.Clear();
			List<Region2d> regions = new List<Region2d>(256);
			bool excludeZero = false;
			OutRegionCallback regionCallBack_Normal = delegate(TracerBase tracer1) {
				Region2d region = new Region2d();
				region.Set(ref tracer1);
				Common.SetAtGrow<Region2d>(regions, region.ID, region);
				int childCount;
				int[] childNumbers;
				tracer1.GetCurrentChildren(out childNumbers, out childCount);
				for(int i = 0; i < childCount; i++) {
					Region2d r = regions[childNumbers[i]];
					region.Append(r);
				}
				return 0;
			};
			TracerBin tracer = new TracerBin();
			tracer.SetOutRegionCallback(regionCallBack_Normal);
			tracer.MinArea = 0;
			tracer.Connectivity8 = true;
			tracer.Trace(regsSrc);
			TraverseRegionHierarchy(tracer, regsDst, regions[0], TraceImageModes.Default);
			DeleteReferencesOfChildren(regsDst, excludeZero, maxLevel);
		}

		/// <summary>
		/// Analyzes TraceImageMode and overrides other Bits with the highest rule
		/// </summary>
		private static void AnalyzeTraceImageMode(ref TraceImageModes mode, out bool fillLastLevel, out int maxLevel, out bool tracerGray, out bool tracerDens) {
			#region Analyze Tracer Controlling Modes

			// Gray and Dens are reported but not stripped here; a matched main flag below
			// overwrites mode and drops them.
			tracerGray = false;
			if((mode & TraceImageModes.Gray) != 0)
				tracerGray = true;

			tracerDens = false;
			if((mode & TraceImageModes.Dens) != 0)
				tracerDens = true;

			#endregion

			#region Analyze FillLevel Modes

			fillLastLevel = false;
			maxLevel = 0;
			// FillLastLevel is removed from mode and returned separately.
			if((mode & TraceImageModes.FillLastLevel) != 0) {
				mode = mode & ~TraceImageModes.FillLastLevel;
				fillLastLevel = true;
			}
			#endregion

			#region Analyze Main Modes
			// Main flags are checked from highest priority down, and mode becomes the first one
			// found, so mixed bits collapse to one. Example: AddLevel2Regions | AddAllRegions
			// gives AddLevel2Regions with maxLevel 2. With none set, maxLevel stays 0 and mode
			// keeps its other bits.
			if((mode & TraceImageModes.AddLevel5Regions) != 0) {
				mode = TraceImageModes.AddLevel5Regions;
				maxLevel = 5;
			}
			else if((mode & TraceImageModes.AddLevel4Regions) != 0) {
				mode = TraceImageModes.AddLevel4Regions;
				maxLevel = 4;
			}
			else if((mode & TraceImageModes.AddLevel3Regions) != 0) {
				mode = TraceImageModes.AddLevel3Regions;
				maxLevel = 3;
			}
			else if((mode & TraceImageModes.AddLevel2Regions) != 0) {
				mode = TraceImageModes.AddLevel2Regions;
				maxLevel = 2;
			}
			else if((mode & TraceImageModes.AddLevel1Regions) != 0) {
				mode = TraceImageModes.AddLevel1Regions;
				maxLevel = 1;
			}
			else if((mode & TraceImageModes.AddLevel0Region) != 0) {
				mode = TraceImageModes.AddLevel0Region;
				maxLevel = 0;
			}
			else if((mode & TraceImageModes.AddOnlyBackgroundRegions) != 0) {
				mode = TraceImageModes.AddOnlyBackgroundRegions;
			}
			else if((mode & TraceImageModes.AddAllRegions) != 0) {
				mode = TraceImageModes.AddAllRegions;
			}
			else if((mode & TraceImageModes.AddFullHierarchy) != 0) {
				mode = TraceImageModes.AddFullHierarchy;
			}
			#endregion
		}

		/// <summary>
		/// Appends the region to regions and returns true in both branches.
		/// </summary>
		private static bool AppendRegion(ITracerBase tracer, Regions2d regions, Region2d region) {
			if(tracer.MeasureFrame == null) {
				regions.Append(region);
				return true;
			}
			else {
				regions.Append(region);
				return true;
			}
		}

		/// <summary>
		/// Keeps every region, each parent before its children; children are visited from the last
		/// index down, with levels counted from 0 at the root.
		/// </summary>
		private static void TraverseRegionHierarchy_AddAllRegions(ITracerBase tracer, Regions2d regions, Region2d region, int level) {
			if(region == null) return;
			region.Level = level;

			AppendRegion(tracer, regions, region);
			for(int i = region.Count - 1; i >= 0; i--) {
				Region2d r = region[i];
				TraverseRegionHierarchy_AddAllRegions(tracer, regions, r, level + 1);
			}
		}

		/// <summary>
		/// Keeps only odd levels (1, 3, ...) but still descends through even ones; the root at
		/// level 0 is never kept.
		/// </summary>
		private static void TraverseRegionHierarchy_AddOnlyObjectRegions(ITracerBase tracer, Regions2d regions, Region2d region, int level) {
			region.Level = level;
			if((level % 2) != 0) {
				if(!AppendRegion(tracer, regions, region)) return;
			}

			for(int i = region.Count - 1; i >= 0; i--) {
				Region2d r = region[i];
				TraverseRegionHierarchy_AddOnlyObjectRegions(tracer, regions, r, level + 1);
			}
		}

		/// <summary>
		/// Keeps even levels, including the root at level 0, and descends through every level.
		/// </summary>
		private static void TraverseRegionHierarchy_AddOnlyBackgroundRegions(ITracerBase tracer, Regions2d regions, Region2d region, int level) {
			region.Level = level;
			if((level % 2) == 0) {
				AppendRegion(tracer, regions, region);
			}

			for(int i = region.Count - 1; i >= 0; i--) {
				Region2d r = region[i];
				TraverseRegionHierarchy_AddOnlyBackgroundRegions(tracer, regions, r, level + 1);
			}
		}

		/// <summary>
		/// Keeps every region from level 0 to maxLevel and stops descending at maxLevel. Example:
		/// maxLevel 2 keeps the root, its children and its grandchildren.
		/// </summary>
		private static void TraverseRegionHierarchy_AddLevel(ITracerBase tracer, Regions2d regions, Region2d region, int level, int maxLevel) {
			region.Level = level;
			if(level <= maxLevel) {
				AppendRegion(tracer, regions, region);
			}

			if(level == maxLevel)
				return;

			for(int i = region.Count - 1; i >= 0; i--) {
				Region2d r = region[i];
				TraverseRegionHierarchy_AddLevel(tracer, regions, r, level + 1, maxLevel);
			}
		}

		/// <summary>
		/// Keeps only level-1 regions, calling Clear on each before appending; level 0 is walked
		/// but not kept, and descent stops at maxLevel.
		/// </summary>
		private static void TraverseRegionHierarchy_AddRegionAtLevel(ITracerBase tracer, Regions2d regions, Region2d region, int level, int maxLevel) {
			region.Level = level;
			if(level <= maxLevel) {
				// attention works only if maxLevel == 1 is the only allowed case
				if(level == 1) {
					region.Clear();
					AppendRegion(tracer, regions, region);
				}
			}

			if(level == maxLevel)
				return;

			for(int i = region.Count - 1; i >= 0; i--) {
				Region2d r = region[i];
				TraverseRegionHierarchy_AddRegionAtLevel(tracer, regions, r, level + 1, maxLevel);
			}
		}

		/// <summary>
		/// Dispatches on the reduced mode; AddFullHierarchy, and any mode still carrying extra
		/// bits, matches no case and adds nothing.
		/// </summary>
		private static void TraverseRegionHierarchy(ITracerBase tracer, Regions2d regions, Region2d region, TraceImageModes mode) {
			int level = 0;
			switch(mode) {
				case TraceImageModes.Default:
					TraverseRegionHierarchy_AddOnlyObjectRegions(tracer, regions, region, level);
					break;
				case TraceImageModes.AddOnlyBackgroundRegions:
					TraverseRegionHierarchy_AddOnlyBackgroundRegions(tracer, regions, region, level);
					break;
				case TraceImageModes.AddAllRegions:
					TraverseRegionHierarchy_AddAllRegions(tracer, regions, region, level);
					break;
				case TraceImageModes.AddLevel0Region:
					TraverseRegionHierarchy_AddLevel(tracer, regions, region, level, 0);
					break;
				case TraceImageModes.AddLevel1Regions:
					TraverseRegionHierarchy_AddRegionAtLevel(tracer, regions, region, level, 1);
					break;
				case TraceImageModes.AddLevel2Regions:
					TraverseRegionHierarchy_AddLevel(tracer, regions, region, level, 2);
					break;
				case TraceImageModes.AddLevel3Regions:
					TraverseRegionHierarchy_AddLevel(tracer, regions, region, level, 3);
					break;
				case TraceImageModes.AddLevel4Regions:
					TraverseRegionHierarchy_AddLevel(tracer, regions, region, level, 4);
					break;
				case TraceImageModes.AddLevel5Regions:
					TraverseRegionHierarchy_AddLevel(tracer, regions, region, level, 5);
					break;
			}
		}

		/*		
		 * Main part for gray tracer
		 */
		private static void TraverseRegionHierarchy_AddOnlyObjectRegions_GrayTracer(ITracerBase tracer, Regions2d regions, Region2d region, int level) {
			// Keeps even levels from 2 upward; the root and level 1 are walked but not kept.
			region.Level = level;
			bool ccw = region.IsContourCCW;
			if(level > 1 && (level % 2) == 0) {
				bool sux = AppendRegion(tracer, regions, region);
			}

			for(int i = region.Count - 1; i >= 0; i--) {
				Region2d r = region[i];
				bool ccw2 = r.IsContourCCW;
				TraverseRegionHierarchy_AddOnlyObjectRegions_GrayTracer(tracer, regions, r, level + 1);
			}
		}

		private static void TraverseRegionHierarchyGrayTracer(ITracerBase tracer, Regions2d regions, Region2d region) {
			TraverseRegionHierarchy_AddOnlyObjectRegions_GrayTracer(tracer, regions, region, 0);
		}

		/// <summary>
		/// Scans the flat list from index 1, skipping regions[0] and null entries, and keeps only
		/// regions whose contour is counter-clockwise.
		/// </summary>
		private static void TraverseRegionHierarchyGrayTracer(ITracerBase tracer, Regions2d regionsDst, List<Region2d> regionSrc) {
			for(int i = 1, end = regionSrc.Count; i < end; i++) {
				Region2d region = regionSrc[i];
				if(region != null) {
					bool isCCW = region.IsContourCCW;
					if(isCCW) AppendRegion(tracer, regionsDst, region);
				}
			}
		}

		/// <summary>
		/// Main part for binary tracer
		/// </summary>
		private static void DeleteReferencesOfChildren(Regions2d regs, bool fillLastLevel, int maxLevel) {
			// With fillLastLevel, Clear is called only on regions at maxLevel. Otherwise each kept
			// region keeps its direct children, but each child has Clear called and its level
			// reset. Every kept region ends at level 0.
			for(int i = 0; i < regs.Count; i++) {
				Region2d r = regs[i];
				if(r != null) {
					int level = r.Level;
					if(fillLastLevel) {
						if(level == maxLevel) {
							r.Clear();
						}
					}
					else {
						for(int j = r.Count - 1; j >= 0; j--) {
							Region2d r2 = r[j];
							if(r2 != null) {
								r2.Level = 0;
								r2.Clear();
							}
						}
					}
					r.Level = 0;
				}
			}
		}

		/// <summary>
		/// Same as DeleteReferencesOfChildren with fillLastLevel false, applied to the gray-tracer
		/// results.
		/// </summary>
		private static void DeleteReferencesOfChildrenGrayTracer(Regions2d regs) {
			for(int i = 0; i < regs.Count; i++) {
				Region2d r = regs[i];
				if(r != null) {
					for(int j = r.Count - 1; j >= 0; j--) {
						Region2d r2 = r[j];
						if(r2 != null) {
							r2.Level = 0;
							r2.Clear();
						}
					}
					r.Level = 0;
				}
			}
		}

		internal static void SplitPlateaus(ImageDocument imageDoc, Regions2d regs) {
			// Defaults: levelBitCount 5, thresholds 0 to Int32.MaxValue, minimum area 0 and
			// Default mode.
			SplitPlateaus(imageDoc, regs, 5);
		}

		internal static void SplitPlateaus(ImageDocument imageDoc, Regions2d regs, int levelBitCount) {
			if(imageDoc == null) return;
			ImageAccessorCollection accessors = imageDoc.CreateAccessor().Split2d();
			if(accessors.Count < 1) return;
			ImageAccessor accessor = accessors[0];
			// Only the first 2d accessor of the split document is traced; a document without one
			// returns with regs unchanged.
			SplitPlateaus1(accessor, regs, 0, Int32.MaxValue, TraceImageThresholdMode.Default, 0, levelBitCount, GrayTraceImageModes.Default);
		}

		internal static void SplitPlateaus(ImageAccessor imageAccessor, Regions2d regs) {
			SplitPlateaus1(imageAccessor, regs, 0, Int32.MaxValue, TraceImageThresholdMode.Default, 0, 5, GrayTraceImageModes.Default);
		}

		internal static void SplitPlateaus(ImageAccessor imageAccessor, Regions2d regs, int levelBitCount) {
			SplitPlateaus1(imageAccessor, regs, 0, Int32.MaxValue, TraceImageThresholdMode.Default, 0, levelBitCount, GrayTraceImageModes.Default);
		}

		internal static void SplitPlateaus(CyriTix.Primitives.Image2d image, Regions2d regs) {
			SplitPlateaus1(image, regs, 0, Int32.MaxValue, TraceImageThresholdMode.Default, 0, 5, GrayTraceImageModes.Default);
		}

		internal static void SplitPlateaus(CyriTix.Primitives.Image2d image, Regions2d regs, int levelBitCount) {
			SplitPlateaus1(image, regs, 0, Int32.MaxValue, TraceImageThresholdMode.Default, 0, levelBitCount, GrayTraceImageModes.Default);
		}

		/// <summary>
		/// Perfoms a region tracing with external extrahandling of results via callbacks
		/// The first existing region is the main resulting region,
		/// to other regions are added to it in hierachic manner.
		/// </summary>
		internal static void SplitPlateaus1(object image, Regions2d regs, int thrsLow, int thrsHigh, TraceImageThresholdMode thrsMode, long minArea, int levelBitCount, GrayTraceImageModes mode) {
			// Filled by the callback at index region.ID, as in SplitBinary1.
			List<Region2d> regions = new List<Region2d>(256);
			ImageAccessor accessor = image as CyriTix.ImageAccessor;
			Image2d img = image as Image2d;

			if(accessor == null && img == null) return;
			if(img != null) {
				regs.SetImageSize(img.Width, img.Height);
			}
			else if(accessor != null) {
				regs.SetImageSize(accessor.Bounds.SizeX, accessor.Bounds.SizeY);
			}
			// Unless DontClear is set, regs is cleared; the flag is then stripped before the mode
			// is read.
			if((mode & GrayTraceImageModes.DontClear) == 0)
				regs.Clear();
			mode = mode & ~GrayTraceImageModes.DontClear;
			#region Analyze Trace Image Mode

			bool excludeZero;
			AnalyzeTraceImageMode(ref mode, out excludeZero);
			#endregion

			// Any exception while building or linking a region is caught and ignored, so that
			// region may be missing or lack children while tracing continues.
			OutRegionCallback regionCallBack = delegate(TracerBase tracer1) {
				try {
					Region2d region = new Region2d();
					region.Set(ref tracer1);
					Common.SetAtGrow(regions, region.ID, region);
					int childCount;
					int[] childNumbers;
					tracer1.GetCurrentChildren(out childNumbers, out childCount);
					for(int i = 0; i < childCount; i++) {
						int level = childNumbers[i];
						Region2d r = regions[childNumbers[i]];
						region.Append(r);
					}
				}
				catch {
				}
				return 0;
			};
			TracerGray tracer = new TracerGray();

			tracer.SetOutRegionCallback(regionCallBack);

			tracer.ThresholdLow = thrsLow;
			tracer.ThresholdHigh = thrsHigh;
			tracer.MinArea = minArea;
			// levelBitCount is handed to TracerGray unchanged; the SplitPlateaus overloads default
			// it to 5.
			tracer.LevelBitCount = levelBitCount;
			tracer.ExcludeZero = excludeZero;

			if(image is Image2d) {
				tracer.Trace(image as Image2d);
			}
			else if(image is ImageAccessor) {
				tracer.Trace(image as ImageAccessor);
			}

			// With ExcludeZero, counter-clockwise regions are taken from the flat list; otherwise
			// the tree under regions[0] is walked, keeping even levels from 2.
			if(excludeZero) {
				TraverseRegionHierarchyGrayTracer(tracer, regs, regions);
				DeleteReferencesOfChildrenGrayTracer(regs);
			}
			else {
				if(regions.Count > 0) {
					TraverseRegionHierarchyGrayTracer(tracer, regs, regions[0]);
					DeleteReferencesOfChildren(regs, false, 0);
				}
			}
			regs.RaiseCountChanged();
		}

		/// <summary>
		/// Only the ExcludeZero flag is read; mode is passed by ref but left unchanged.
		/// </summary>
		private static void AnalyzeTraceImageMode(ref GrayTraceImageModes mode, out bool excludeZero) {
			excludeZero = false;
			if((mode & GrayTraceImageModes.ExcludeZero) != 0)
				excludeZero = true;
		}
		#endregion
		#endregion
		#region Splitting

		#region Common

		internal static void SplitSquares(ImageDocument imageDoc, Regions2d regs, int size) {
			// The accessor is finished with false once the split is done.
			Image2dAccessor accessor = new Image2dAccessor(imageDoc);
			TraceRegions2d.SplitSquares(accessor.Image2d, regs, size);
			accessor.Finish(false);
		}

		internal static void SplitSquaresTree(ImageDocument imageDoc, Regions2d regs, int maxDifference, int minSize) {
			Image2dAccessor accessor = new Image2dAccessor(imageDoc);
			SplitSquaresTree(accessor.Image2d, regs, maxDifference, minSize);
			accessor.Finish(false);
		}

		internal static void SplitSquaresTree(Image2d im, Regions2d regs, int maxDifference, int minSize) {
			// regs is always cleared first; an image with no width or height returns with regs
			// empty and without raising CountChanged.
			regs.SetImageSize(im.Width, im.Height);
			regs.Clear();

			int max = Math.Max(im.Width, im.Height);
			if(max <= 0) return;
			// The quadtree starts from one square whose side is the smallest power of two at least
			// as large as the longer image side. Example: 640 x 480 gives 1024.
			int size = GetPowerOf2(max);
			SplitSquaresTreeData data = new SplitSquaresTreeData(im, maxDifference, minSize);
			Split(regs, data, 0, 0, size);
			regs.RaiseCountChanged();
		}

		/// <summary>
		/// Doubles from 1 until the length reaches size; a size of 1 or less gives 1, and 5 gives
		/// 8.
		/// </summary>
		private static int GetPowerOf2(int size) {
			for(int length = 1; ; length *= 2) {
				if(length >= size)
					return length;
			}
		}

		/// <summary>
		/// Holds the per-call split settings together with the image's row-pointer table, read as
		/// bytes.
		/// </summary>
		private class SplitSquaresTreeData {
			internal unsafe SplitSquaresTreeData(Image2d image2d, int maxDifference, int minSize) {
				this.Image2d = image2d;
				this.MaxDifference = maxDifference;
				this.MinSize = minSize;
				this.ImageWidth = image2d.Width;
				this.ImageHeight = image2d.Height;
				this.Lines = (byte**)image2d.GetDataLines().ToPointer();
			}
			public Image2d Image2d {
				get;
				set;
			}
			public int MaxDifference {
				get;
				set;
			}
			public int MinSize {
				get;
				set;
			}
			public int ImageWidth {
				get;
				set;
			}
			public int ImageHeight {
				get;
				set;
			}
			public unsafe byte** Lines {
				get;
				set;
			}
			public int Mean {
				get;
				set;
			}
		}

		/// <summary>
		/// Adds one square region when the block passes IsHomogeneous; otherwise halves the side
		/// and recurses into top-left, top-right, bottom-left and bottom-right. Example: with
		/// MinSize 4, a failing 8 block makes four calls of size 4; a failing 4 block stops because
		/// 2 &lt; 4 and adds nothing for that area.
		/// </summary>
		private static void Split(Regions2d regs, SplitSquaresTreeData data, int left, int top, int size) {
			if(IsHomogeneous(data, left, top, size)) {
				Region2d r = new Region2d();
				r.SetRectangle(left, top, size, size);
				regs.Add(r);
				return;
			}
			size /= 2;
			if(size < data.MinSize)
				return;
			Split(regs, data, left, top, size);
			Split(regs, data, left + size, top, size);
			Split(regs, data, left, top + size, size);
			Split(regs, data, left + size, top + size, size);
		}
		#endregion

		#endregion
	}
}
