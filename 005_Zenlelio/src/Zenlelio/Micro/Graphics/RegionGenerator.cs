/*
 * Builds crack-code contours, which are 2-bit direction codes packed eight per ushort with the
 * lowest bits first, as in ContourInfo.PackedCracks, where CracksCount says how many codes are
 * valid. UShortCrackHelper accumulates codes into one ushort. The generators add codes, flush the
 * ushort each time it fills and flush a final partial one at the end. CracksFromString parses
 * direction letters, GenerateRandomCracks fills random bits, GenerateDiamondRegion traces a fixed
 * closed outline, and CrackCount2CrackCountPacked gives how many ushorts a count needs.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using ContourInfo = Zenlelio.Micro.Analyzing.Graphics.CrackRegionShape.ContourInfo;

namespace Zenlelio.Micro.Graphics
{

	internal class RegionGenerator
	{
		internal class BoundCell1
		{
			public int Left { get; set; }
			public int Top { get; set; }
			public int Width { get; set; }
			public int Height { get; set; }
			public int Class { get; set; }
			public int Offset { get; set; }
			public int Size { get; set; }
		}

		/// <summary>
		/// position is the next bit offset and advances by 2 per code, e.g. codes 1, 2, 3 pack to 1
		/// | 2&lt;&lt;2 | 3&lt;&lt;4 = 57.
		/// </summary>
		private sealed class UShortCrackHelper
		{
			public void Add(CrackCode crackCode)
			{
				Add((byte)crackCode);
			}

			public void Add(byte crack)
			{
				// A ninth code without a Clear throws, so callers flush whenever IsDone is true.
				if (this.position >= 16)
					throw new InvalidOperationException();

				this.us |= (ushort)(crack << position);
				this.position += 2;
			}

			public bool IsDone()
			{
				if (this.position < 16)
					return false;

				return true;
			}

			public bool IsEmpty()
			{
				if (this.position != 0)
					return false;

				return true;
			}

			public int GetValidCrackCount()
			{
				return this.position / 2;
			}

			public ushort GetPackedUShort()
			{
				return this.us;
			}

			public ushort GetPackedUShortAndClear()
			{
				ushort us = this.us;
				this.Clear();
				return us;
			}

			public void Clear()
			{
				this.us = 0;
				this.position = 0;
			}

			private byte position;
			private ushort us;
		}


		public static void CracksFromString(string str, out ushort[] cracks, out int crackscount)
		{
			// Allocate one array element too much so we will
			// avoid possible out-of-range errors lateron.

			int len = str.Length;
			// len / 4 + 1 is never less than len / 8 rounded up, which is what the codes need, so
			// even an empty string gets a one-element array and a count of 0.
			cracks = new ushort[len / 4 + 1];

			UShortCrackHelper helper = new UShortCrackHelper();
			crackscount = 0;

			CrackCode code;
			int idx = 0;

			foreach (char chr in str)
			{
				// Letters are case-insensitive; any other character, including whitespace, throws.
				switch (chr)
				{
					case 'N':
					case 'n':
						code = CrackCode.N;
						break;
					case 'S':
					case 's':
						code = CrackCode.S;
						break;
					case 'E':
					case 'e':
						code = CrackCode.E;
						break;
					case 'W':
					case 'w':
						code = CrackCode.W;
						break;

					default:
						throw new InvalidOperationException("Unknown character");
				}

				helper.Add(code);

				if (helper.IsDone())
				{
					cracks[idx++] = helper.GetPackedUShortAndClear();
				}
			}

			// Each full ushort counts eight codes and a leftover partial one adds its own count,
			// e.g. "NNEESSWWN" gives one full ushort plus one code, so 9.
			crackscount = idx * 8;

			if (!helper.IsEmpty())
			{
				crackscount += helper.GetValidCrackCount();
				cracks[idx++] = helper.GetPackedUShort();
			}
		}


		public static ContourInfo GenerateRandomCracks(uint length, float startX, float startY)
		{
			ContourInfo cutOuter = new ContourInfo(startX, startY);
			// length / 8 + 1 ushorts always cover length codes, e.g. length 10 gets 2 ushorts (16
			// slots), of which CracksCount marks 10 as valid.
			cutOuter.PackedCracks = new ushort[length / 8 + 1];

			Random r = new Random((int)(System.DateTime.Now.Ticks));

			byte[] arr = new byte[2];

			for (int i = 0; i < length / 8 + 1; i++)
			{
				r.NextBytes(arr);
				cutOuter.PackedCracks[i] = (ushort)(arr[0] | (arr[1] << 8));
			}

			cutOuter.CracksCount = (int)length;

			return cutOuter;
		}


		/// <summary>
		/// Emits width pairs, three runs of width - 1 pairs and two single codes, so CracksCount is
		/// 8*width - 4, e.g. width 1 gives N, E, S, W (4) and width 2 gives 12; width must be at
		/// least 1 because width - 1 is unsigned.
		/// </summary>
		public static ContourInfo GenerateDiamondRegion(uint width, float startX, float startY, out Rect boundingBox)
		{
			ContourInfo cutOuter = new ContourInfo(startX, startY);

			int cracks = 0;
			var shorts = new List<ushort>();
			UShortCrackHelper helper = new UShortCrackHelper();

			for (uint i = 0; i < width; i++)
			{
				helper.Add((CrackCode)(byte)0);		// Move to N (upwards)
				cracks++;

				if (helper.IsDone())
				{
					shorts.Add(helper.GetPackedUShortAndClear());
				}

				helper.Add((CrackCode)(byte)3);		// Move to E (rightwards)
				cracks++;

				if (helper.IsDone())
				{
					shorts.Add(helper.GetPackedUShortAndClear());
				}
			}

			for (uint i = 0; i < width - 1; i++)
			{
				helper.Add((CrackCode)(byte)2);		// Move to S (downwards)
				cracks++;

				if (helper.IsDone())
				{
					shorts.Add(helper.GetPackedUShortAndClear());
				}

				helper.Add((CrackCode)(byte)3);		// Move to E (rightwards)
				cracks++;

				if (helper.IsDone())
				{
					shorts.Add(helper.GetPackedUShortAndClear());
				}
			}

			helper.Add((CrackCode)(byte)2);		// Move to S (downwards)
			cracks++;

			if (helper.IsDone())
			{
				shorts.Add(helper.GetPackedUShortAndClear());
			}

			for (uint i = 0; i < width - 1; i++)
			{
				helper.Add((CrackCode)(byte)1);		// Move to W (leftwards)
				cracks++;

				if (helper.IsDone())
				{
					shorts.Add(helper.GetPackedUShortAndClear());
				}

				helper.Add((CrackCode)(byte)2);		// Move to S (downwards)
				cracks++;

				if (helper.IsDone())
				{
					shorts.Add(helper.GetPackedUShortAndClear());
				}
			}

			for (uint i = 0; i < width - 1; i++)
			{
				helper.Add((CrackCode)(byte)1);		// Move to W (leftwards)
				cracks++;

				if (helper.IsDone())
				{
					shorts.Add(helper.GetPackedUShortAndClear());
				}

				helper.Add((CrackCode)(byte)0);		// Move to N (upwards)
				cracks++;

				if (helper.IsDone())
				{
					shorts.Add(helper.GetPackedUShortAndClear());
				}
			}

			helper.Add((CrackCode)(byte)1);		// Move to W (leftwards)
			cracks++;

			if (helper.IsDone())
			{
				shorts.Add(helper.GetPackedUShortAndClear());
			}

			// Flushes the last partial ushort, so shorts ends with
			// CrackCount2CrackCountPacked(cracks) entries.
			if (!helper.IsEmpty())
			{
				shorts.Add(helper.GetPackedUShort());
			}

			cutOuter.PackedCracks = shorts.ToArray();
			cutOuter.CracksCount = cracks;

			// The left edge is width units left of startX, the top is startY and both sides are
			// 2*width, e.g. width 3 at (10, 5) gives (7, 5, 6, 6).
			boundingBox = new Rect(startX - width, startY, 2 * width, 2 * width);

			return cutOuter;
		}

		/// <summary>
		/// Rounds crackCount / 8 up, e.g. 16 gives 2, 17 gives 3 and 0 gives 0.
		/// </summary>
		internal static int CrackCount2CrackCountPacked(int crackCount)
		{
			int longVal = crackCount / 8;	// How many complete ushorts
			int mod = crackCount % 8;
			int shortVal = mod != 0 ? longVal + 1 : longVal;
			return shortVal;
		}


	}
}
