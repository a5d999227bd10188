#region Using directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using System.Windows;
using Zenlelio.Micro;

#endregion

namespace CyriTix
{
	/// <summary>
	/// Bildbereichsangaben eines n-dimensionalen Datenfeldes.
	/// Ein Bild kann mehrere Zeitserien, Fokusserien, Wellenlängenkanäle (Kontrastverfahren) enthalten.
	/// Die Dimension für Blöcke 'B' ist ein Shortcut, um das Tiling von Bildern zu unterstützen.
	/// Wenn sich die Bildgröße dadurch auf 1, 2, 3, 4, 8, 16, 32 (per default nicht) 64, 128, 256 Pixel in X, Y, C, Z, T Größe ändert, 
	/// sollten die jeweiligen Gesamtlänge angepaßt werden.
	/// Beispiele: X=1024 Y=1024 Z=5 Start=4 Size=4 hat in Z z.B. die Planes 4,5,6,7 von 0 - 4
	/// mit dieser Angabe kann auch ein Subset eines Images oder der ganzen Serie beschrieben werden, die nicht dem Original entsprechen mu0;
	/// außerdem können Subsets definiert werden ung mit ihnen Operationen ausgeführt werden, die nur im diesen Bereich angewendet werden.
	/// Der Start und die Größe muß anwendungsseitig sichergestellt werden.
	/// Die Dimension M wird benutzt, um es zu ermöglichen, Meta-Dimensionen auf Klassenebene explizit im Datenformat anzugeben, obwohl
	/// sie anwendungsseitig mittels anderer Reihenfolge der regulären Dimensionen kodiert werden könnte.
	/// </summary>
	/// <seealso cref="ImageDataContext.Subset"/>
	/// <seealso cref="ImageDataContext.Subset"/>
	/// <seealso cref="ImageDataContext.ExportSubsetBounds"/>
	/// <seealso cref="ImageDataContext.IsTiled"/>
	/// <seealso cref="ImageDataContext.GetTotalSizeOfAllDimensions()"/>
	[DataContract]
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Reviewed. Suppression is OK here.")]
	public class SubsetBounds : IEnumerable<ImageDimensionRange>, IXPersistable
	{
		/// <summary>
		/// Creates a new SubsetBounds.
		/// </summary>
		[System.Diagnostics.DebuggerStepThrough]
		public SubsetBounds()
		{
        }

		/// <summary>
		/// Creates a new SubsetBounds.
		/// </summary>
		/// <param name="rect">X,Y=(0,0) and Size=(rect.Width, rect.Height)</param>
		[System.Diagnostics.DebuggerStepThrough]
		public SubsetBounds(Int32Rect rect)
			: this()
		{
			// Only X and Y are set and made valid; all other dimensions stay invalid with start 0
			// and size 1.
			startX = rect.X;
			startY = rect.Y;
			sizeX = rect.Width;
			sizeY = rect.Height;
			
			validX = validY = true;
		}

		/// <summary>
		/// Creates a new SubsetBounds.
		/// </summary>
		/// <param name="sizeX">Defines the size of the X dimension</param>
		/// <param name="sizeY">Defines the size of the Y dimension</param>
		[System.Diagnostics.DebuggerStepThrough]
		public SubsetBounds(int sizeX, int sizeY)
			: this()
		{
			this.sizeX = sizeX;
			this.sizeY = sizeY;
			validX = validY = true;
		}

		/// <summary>
		/// Creates a new SubsetBounds.
		/// </summary>
		/// <param name="startX">Defines the start of the X dimension</param>
		/// <param name="startY">Defines the start of the Y dimension</param>
		/// <param name="sizeX">Defines the size of the X dimension</param>
		/// <param name="sizeY">Defines the size of the Y dimension</param>
		[System.Diagnostics.DebuggerStepThrough]
		public SubsetBounds(int startX, int startY, int sizeX, int sizeY)
			: this()
		{
			this.startX = startX;
			this.startY = startY;
			this.sizeX = sizeX;
			this.sizeY = sizeY;
			validX = validY = true;
		}

		/// <summary>
		/// Creates a new SubsetBounds.
		/// </summary>
		/// <params name="dimensionRanges">Define the begin and size of dimensions</params>
		[System.Diagnostics.DebuggerStepThrough]
		public SubsetBounds(params ImageDimensionRange[] ranges)
			: this(ranges as IEnumerable<ImageDimensionRange>)
		{
        }

		/// <summary>
		/// Creates a new SubsetBounds.
		/// </summary>
		/// <param name="dimensionRanges">Define the begin and size of dimensions</param>
		[System.Diagnostics.DebuggerStepThrough]
		public SubsetBounds(IEnumerable<ImageDimensionRange> ranges)
			: this()
		{
			// A null sequence throws; null elements throw from AddRange.
			if (ranges == null)
				throw new ArgumentNullException("ranges");

			foreach (var r in ranges)
				AddRange(r);
		}

		/// <summary>
		/// Die Anfangsposition in X
		/// </summary>
		public int StartX
		{
			get
			{
				return startX;
			}

			set
			{
				// Any write marks the dimension valid. A frozen instance throws
				// InvalidOperationException.
				if (!isReadOnly)
				{
					startX = value;
					validX = true;
				}
				else
				{
					ThrowInvalidAccessException();
				}
			}
		}

		/// <summary>
		/// Die Länge in X
		/// </summary>
		public int SizeX
		{
			get
			{
				return sizeX;
			}

			set
			{
				if (!isReadOnly)
				{
					sizeX = value;
					validX = true;
				}
				else
				{
					ThrowInvalidAccessException();
				}
			}
		}

		/// <summary>
		/// Die Anfangsposition in Y
		/// </summary>
		public int StartY
		{
			get
			{
				return startY;
			}

			set
			{
				if (!isReadOnly)
				{
					startY = value;
					validY = true;
				}
				else
				{
					ThrowInvalidAccessException();
				}
			}
		}

		/// <summary>
		/// Die Länge in Y
		/// </summary>
		public int SizeY
		{
			get
			{
				return sizeY;
			}

			set
			{
				if (!isReadOnly)
				{
					sizeY = value;
					validY = true;
				}
				else
				{
					ThrowInvalidAccessException();
				}
			}
		}

		/// <summary>
		/// Die Anfangsposition in Z
		/// </summary>
		public int StartZ
		{
			get
			{
				return startZ;
			}

			set
			{
				if (!isReadOnly)
				{
					startZ = value;
					validZ = true;
				}
				else
				{
					ThrowInvalidAccessException();
				}
			}
		}

		/// <summary>
		/// Die Länge in Z
		/// </summary>
		public int SizeZ
		{
			get
			{
				return sizeZ;
			}

			set
			{
				if (!isReadOnly)
				{
					sizeZ = value;
					validZ = true;
				}
				else
				{
					ThrowInvalidAccessException();
				}
			}
		}

		/// <summary>
		/// Die Anfangsposition in C
		/// </summary>
		public int StartC
		{
			get
			{
				return startC;
			}

			set
			{
				if (!isReadOnly)
				{
					startC = value;
					validC = true;
				}
				else
				{
					ThrowInvalidAccessException();
				}
			}
		}

		/// <summary>
		/// Die Länge in C
		/// </summary>
		public int SizeC
		{
			get
			{
				return sizeC;
			}

			set
			{
				if (!isReadOnly)
				{
					sizeC = value;
					validC = true;
				}
				else
				{
					ThrowInvalidAccessException();
				}
			}
		}

		/// <summary>
		/// Die Anfangsposition in T
		/// </summary>
		public int StartT
		{
			get
			{
				return startT;
			}

			set
			{
				if (!isReadOnly)
				{
					startT = value;
					validT = true;
				}
				else
				{
					ThrowInvalidAccessException();
				}
			}
		}

		/// <summary>
		/// Die Länge in T
		/// </summary>
		public int SizeT
		{
			get
			{
				return sizeT;
			}

			set
			{
				if (!isReadOnly)
				{
					sizeT = value;
					validT = true;
				}
				else
				{
					ThrowInvalidAccessException();
				}
			}
		}

		/// <summary>
		/// Die Anfangsposition in S
		/// </summary>
		public int StartS
		{
			get
			{
				return startS;
			}

			set
			{
				if (!isReadOnly)
				{
					startS = value;
					validS = true;
				}
				else
				{
					ThrowInvalidAccessException();
				}
			}
		}

		/// <summary>
		/// Die Länge in S
		/// </summary>
		public int SizeS
		{
			get
			{
				return sizeS;
			}

			set
			{
				if (!isReadOnly)
				{
					sizeS = value;
					validS = true;
				}
				else
				{
					ThrowInvalidAccessException();
				}
			}
		}

		/// <summary>
		/// Die Anfangsposition in R
		/// </summary>
		public int StartR
		{
			get
			{
				return startR;
			}

			set
			{
				if (!isReadOnly)
				{
					startR = value;
					validR = true;
				}
				else
				{
					ThrowInvalidAccessException();
				}
			}
		}

		/// <summary>
		/// Die Länge in R
		/// </summary>
		public int SizeR
		{
			get
			{
				return sizeR;
			}

			set
			{
				if (!isReadOnly)
				{
					sizeR = value;
					validR = true;
				}
				else
				{
					ThrowInvalidAccessException();
				}
			}
		}
        
		/// <summary>
		/// Die Anfangsposition in H
		/// </summary>
		public int StartH
		{
			get
			{
				return startH;
			}

			set
			{
				if (!isReadOnly)
				{
					startH = value;
					validH = true;
				}
				else
				{
					ThrowInvalidAccessException();
				}
			}
		}

		/// <summary>
		/// Die Länge in H
		/// </summary>
		public int SizeH
		{
			get
			{
				return sizeH;
			}

			set
			{
				if (!isReadOnly)
				{
					sizeH = value;
					validH = true;
				}
				else
				{
					ThrowInvalidAccessException();
				}
			}
		}

		/// <summary>
		/// Die Anfangsposition in M
		/// </summary>
		public int StartM
		{
			get
			{
				return startM;
			}

			set
			{
				if (!isReadOnly)
				{
					startM = value;
					validM = true;
				}
				else
				{
					ThrowInvalidAccessException();
				}
			}
		}

		/// <summary>
		/// Die Länge in M
		/// </summary>
		public int SizeM
		{
			get
			{
				return sizeM;
			}

			set
			{
				if (!isReadOnly)
				{
					sizeM = value;
					validM = true;
				}
				else
				{
					ThrowInvalidAccessException();
				}
			}
		}

		/// <summary>
		/// Die Anfangsposition in B
		/// </summary>
		public int StartB
		{
			get
			{
				return startB;
			}

			set
			{
				if (!isReadOnly)
				{
					startB = value;
					validB = true;
				}
				else
				{
					ThrowInvalidAccessException();
				}
			}
		}

		/// <summary>
		/// Die Länge in B
		/// </summary>
		public int SizeB
		{
			get
			{
				return sizeB;
			}

			set
			{
				if (!isReadOnly)
				{
					sizeB = value;
					validB = true;
				}
				else
				{
					ThrowInvalidAccessException();
				}
			}
		}

        /// <summary>
        /// Die Anfangsposition in I
        /// </summary>
        public int StartI
        {
            get
            {
                return startI;
            }

            set
            {
                if (!isReadOnly)
                {
                    startI = value;
                    validI = true;
                }
                else
                {
                    ThrowInvalidAccessException();
                }
            }
        }

        /// <summary>
        /// Die Länge in I
        /// </summary>
        public int SizeI
        {
            get
            {
                return sizeI;
            }

            set
            {
                if (!isReadOnly)
                {
                    sizeI = value;
                    validI = true;
                }
                else
                {
                    ThrowInvalidAccessException();
                }
            }
        }

        /// <summary>
        /// Die Anfangsposition in V
        /// </summary>
        public int StartV
        {
            get
            {
                return startV;
            }

            set
            {
                if (!isReadOnly)
                {
                    startV = value;
                    validV = true;
                }
                else
                {
                    ThrowInvalidAccessException();
                }
            }
        }

        /// <summary>
        /// Die Länge in V
        /// </summary>
        public int SizeV
        {
            get
            {
                return sizeV;
            }

            set
            {
                if (!isReadOnly)
                {
                    sizeV = value;
                    validV = true;
                }
                else
                {
                    ThrowInvalidAccessException();
                }
            }
        }

		/// <summary>
		/// Ob X geltige Bereichsangaben enthält
		/// </summary>
		public bool ValidX
		{
			get
			{
				return validX;
			}

			set
			{
				if (!isReadOnly)
				{
					validX = value;
				}
				else
				{
					ThrowInvalidAccessException();
				}
			}
		}

		/// <summary>
		/// Ob Y geltige Bereichsangaben enthält
		/// </summary>
		public bool ValidY
		{
			get
			{
				return validY;
			}

			set
			{
				if (!isReadOnly)
				{
					validY = value;
				}
				else
				{
					ThrowInvalidAccessException();
				}
			}
		}

		/// <summary>
		/// Ob Z geltige Bereichsangaben enthält
		/// </summary>
		public bool ValidZ
		{
			get
			{
				return validZ;
			}

			set
			{
				if (!isReadOnly)
				{
					validZ = value;
				}
				else
				{
					ThrowInvalidAccessException();
				}
			}
		}

		/// <summary>
		/// Ob C geltige Bereichsangaben enthält
		/// </summary>
		public bool ValidC
		{
			get
			{
				return validC;
			}

			set
			{
				if (!isReadOnly)
				{
					validC = value;
				}
				else
				{
					ThrowInvalidAccessException();
				}
			}
		}

		/// <summary>
		/// Ob T geltige Bereichsangaben enthält
		/// </summary>
		public bool ValidT
		{
			get
			{
				return validT;
			}

			set
			{
				if (!isReadOnly)
				{
					validT = value;
				}
				else
				{
					ThrowInvalidAccessException();
				}
			}
		}

		/// <summary>
		/// Ob R geltige Bereichsangaben enthält
		/// </summary>
		public bool ValidR
		{
			get
			{
				return validR;
			}

			set
			{
				if (!isReadOnly)
				{
					validR = value;
				}
				else
				{
					ThrowInvalidAccessException();
				}
			}
		}

		/// <summary>
		/// Ob S geltige Bereichsangaben enthält
		/// </summary>
		public bool ValidS
		{
			get
			{
				return validS;
			}

			set
			{
				if (!isReadOnly)
				{
					validS = value;
				}
				else
				{
					ThrowInvalidAccessException();
				}
			}
		}


        /// <summary>
        /// Ob I geltige Bereichsangaben enthält
        /// </summary>
        public bool ValidI
        {
            get
            {
                return validI;
            }

            set
            {
                if (!isReadOnly)
                {
                    validI = value;
                }
                else
                {
                    ThrowInvalidAccessException();
                }
            }
        }

		/// <summary>
		/// Ob H geltige Bereichsangaben enthält
		/// </summary>
		public bool ValidH
		{
			get
			{
				return validH;
			}

			set
			{
				if (!isReadOnly)
				{
					validH = value;
				}
				else
				{
					ThrowInvalidAccessException();
				}
			}
		}
        
		/// <summary>
		/// Ob B geltige Bereichsangaben enthält
		/// </summary>
		public bool ValidB
		{
			get
			{
				return validB;
			}

			set
			{
				if (!isReadOnly)
				{
					validB = value;
				}
				else
				{
					ThrowInvalidAccessException();
				}
			}
		}


		/// <summary>
		/// Ob M geltige Bereichsangaben enthält
		/// </summary>
		public bool ValidM
		{
			get
			{
				return validM;
			}

			set
			{
				if (!isReadOnly)
				{
					validM = value;
				}
				else
				{
					ThrowInvalidAccessException();
				}
			}
		}

        /// <summary>
        /// Ob V geltige Bereichsangaben enthält
        /// </summary>
        public bool ValidV
        {
            get
            {
                return validV;
            }

            set
            {
                if (!isReadOnly)
                {
                    validV = value;
                }
                else
                {
                    ThrowInvalidAccessException();
                }
            }
        }


		/// <summary>
		/// Indicates if the image subset exposes a Z stack
		/// </summary>
		public bool IsZStack
		{
			get
			{
				return ValidZ && sizeZ > 1;
			}
		}

		/// <summary>
		/// Indicates if the image subset exposes a time lapse
		/// </summary>
		public bool IsTimeLapse
		{
			get
			{
				return ValidT && sizeT > 1;
			}
		}

		/// <summary>
		/// Indicates if the image subset is multi-channel
		/// </summary>
		public bool IsMultiChannel
		{
			get
			{
				return ValidC && sizeC > 1;
			}
		}

		/// <summary>
		/// Indicates if the image is multi-rotation
		/// </summary>
		public bool IsMultiRotation
		{
			get
			{
				return ValidR && sizeR > 1;
			}
		}

		/// <summary>
		/// Indicates if the image is multi-scene
		/// </summary>
		public bool IsMultiScene
		{
			get
			{
				return ValidS && sizeS > 1;
			}
		}

        /// <summary>
        /// Indicates if the image is multi-block
        /// </summary>
        public bool IsMultiBlock
        {
            get
            {
                return ValidB && sizeB > 1;
            }
        }

		/// <summary>
		/// Indicates if the image is multi-view
		/// </summary>
		public bool IsMultiView
		{
			get
			{
				return ValidV && sizeV > 1;
			}
		}

		/// <summary>
		/// Indicates if the image is stitched from tiles
		/// </summary>
		public bool IsTiles
		{
			get
			{
				// Multiple scenes in the scene dimension (e.g. generated by
				// LSM 510 META) can only be possible if more than one tile was acquired,
				// so we make conclusion from size only. 
				return (ValidM && sizeM > 1) || (ValidS && sizeS > 1);
			}
		}

		/// <summary>
		/// Die Anzahl der Dimensionen (Anzahl der Pixel-Dimensionen einschließlich X, Y)
		/// </summary>
		public int Dimensionality
		{
			get
			{
				// X and Y always count as 2 even when they are invalid. M is never counted, and a
				// dimension adds one only when valid with size above 1.
				int dimensionCount = 2;
				if (validZ && sizeZ > 1)
					dimensionCount++;
				if (validC && sizeC > 1)
					dimensionCount++;
				if (validT && sizeT > 1)
					dimensionCount++;
				if (validS && sizeS > 1)
					dimensionCount++;
				if (validR && sizeR > 1)
					dimensionCount++;
				if (validI && sizeI > 1)
					dimensionCount++;
				if (validH && sizeH > 1)
					dimensionCount++;
				if (validB && sizeB > 1)
					dimensionCount++;
				if (validV && sizeV > 1)
					dimensionCount++;

				return dimensionCount;
			}
		}

		/// <summary>
		/// Informationen zu einem Bild
		/// </summary>
		public string InfoText
		{
			get
			{
                var sb = new StringBuilder();
				// Only valid dimensions are listed. The size in brackets is shown only when above
				// 1, as in "Z4[8] C1 ".
				foreach (var info in this)
				{
                    if (info.Size > 1)
                    {
                        sb.AppendFormat("{0}{1}[{2}] ", info.Dimension, info.Start, info.Size);
                    }
                    else
                    {
                        sb.AppendFormat("{0}{1} ", info.Dimension, info.Start);
                    }
				}

				return sb.ToString();
			}
		}

		/// <summary>
		/// Retrieves a value indicating whether this instance is read only.
		/// </summary>
		public bool IsReadOnly
		{
			get
			{
				return isReadOnly;
			}
		}

		/// <summary>
		/// Creates a new instance of SubsetBounds from a string description of the subset ranges.
		/// </summary>
		/// <param name="s">The string to parse.</param>
		/// <returns></returns>
		public static SubsetBounds Parse(string s)
		{
			SubsetBounds bounds = new SubsetBounds();

			//  Filename enthält eventl. _SSS_TTT_CCC_LLL_MMM_ -> nur nach Dimensionen suchen wenn unescaped '_'
			int startInd = 0;
			// Only the part after the last '_' is read as dimension tags, so digits and letters in
			// the root name are ignored. The loop stops at index 1, so a '_' at index 0 never
			// counts as a separator.
			for (int q = s.Length - 1; q > 0; q--)
			{
				if (s[q] == '_')
				{
					startInd = q + 1;
					break;
				}
			}

			// gibt es Dimensionszuweisungen im Dateinamen?
			for (int h = startInd; h < s.Length; h++)
			{
				if (!char.IsLetter(s[h]))
				{
					break;
				}
				else
				{
					// Suche bis Dimension gefunden
					char dim = ' ';
					while (h < s.Length)
					{
						dim = s[h];
						if (char.IsLetter(dim))
							break;
						h += 1;
					}

					StringBuilder startSB = new StringBuilder();
					StringBuilder sizeSB = new StringBuilder();

					// Sonderbehandlung für M-0 (Metabereich negativ von 0)
					// Das ist aber noch zulässig, denn danach gibt es weitere Angaben für M wie M2 (2. Tile)
					// oder M0 als Tile gar nicht auftritt
					if (h < s.Length - 1 && s[h + 1] == '-')
					{
						startSB.Append('-');
						h += 1;
					}

					h += 1;

					// suche Zahl (Startwert) nach Finden der Dimension
					while (h < s.Length)
					{
						char c = s[h];
						if (!char.IsDigit(c))
						{
							// The digit loop steps back one place so that the outer for loop's h++
							// lands on the next tag letter.
							h--;
							break;
						}

						startSB.Append(c);

						h += 1;
					}


					if (h < s.Length)
					{
						// Zahl = Größe gefunden?
						if (s[h + 1] == '-')
						{
							h += 1;
							h += 1;
							while (h < s.Length)
							{
								char c = s[h];
								if (!char.IsDigit(c))
								{
									h--;
									break;
								}

								sizeSB.Append(c);

								h += 1;
							}
						}
					}

					// The dimension comes from the uppercase character code of the tag letter. A
					// letter that matches no handled dimension falls to the default branch in
					// SetStart and SetSize and is dropped.
					ImageDimension dim2 = (ImageDimension)char.ToUpperInvariant(dim);

					int start = 0;
					// When there are no digits or they fail to parse, TryParse leaves 0, so "Z"
					// alone means start 0.
					int.TryParse(startSB.ToString(), out start);

					int size = 0;
					int.TryParse(sizeSB.ToString(), out size);

					// SetStart goes through the Start property, so every parsed tag marks its
					// dimension valid even without a size.
					bounds.SetStart(dim2, start);
					if (size > 1)
					{
						bounds.SetSize(dim2, size);
					}
				}
			}


			// The result only holds the trailing group of tags. A letter with no number sets start
			// 0, and a size is only set when it is greater than 1.
			return bounds;
		}

		/// <summary>
		/// Gets the effective image subset bounds from both the local image and the
		/// requested bounds.
		/// </summary>
		/// <param name="localBounds">The local bounds. They define the image subset itself</param>
		/// <param name="bounds">The bounds defining a subset of the local bounds or the whole image</param>
		/// <param name="origin">Defines the origo for the bounds</param>
		/// <returns>A subset of the local bounds or a copy of the local bounds when the combination of
		/// the local bounds and the bounds yield to a zero-sized rect. </returns>
        public static SubsetBounds GetEffectiveBounds(SubsetBounds localBounds, SubsetBounds bounds, BoundsOrigin origin)
        {
            // When bounds is null, localBounds itself is returned, not a copy, so the caller
            // shares the instance.
            if (localBounds == null)
                throw new ArgumentNullException("localBounds");

            if (bounds == null)
            {
                bounds = localBounds;
            }
            else
            {
                // Relative bounds are moved by the local starts on a clone, so the caller's
                // instance is left unchanged. For example, local X start 200 and relative X start
                // 100 become X start 300.
                if (origin == BoundsOrigin.Relative)
                {
                    bounds = bounds.Clone();
                    bounds.Offset(localBounds);
                }

                // Union first copies in dimensions that are valid only in bounds, so they take
                // part. Intersect then clips every shared dimension to bounds. For example, local
                // X 200/1024 with bounds X 300/50 gives X 1074 wide after the union and 300/50
                // after the intersect.
                var effective = localBounds.Clone();
                effective.Union(bounds);
                effective.Intersect(bounds);
                bounds = effective;
            }
            return bounds;
        }

        /// <summary>
        /// Creates a new instance of <see cref="SubsetBounds"/> that is the typical center of the set of planes
        /// defined by this instance.
        /// </summary>
        /// <returns></returns>
        public SubsetBounds CreateTypicalCenter()
        {
            // The middle plane is counted from zero as size/2, and the current start is not added.
            // For example, sizeZ 5 becomes startZ 2 and sizeZ 1. C, S, H and M keep their full
            // range.
            var center = Clone();
            // Fields are written directly and the valid flags stay as they were.
            if (center.sizeT > 1)
            {
                center.startT = center.sizeT / 2;
                center.sizeT = 1;
            }
            if (center.sizeZ > 1)
            {
                center.startZ = center.sizeZ / 2;
                center.sizeZ = 1;
            }
            if (center.sizeI > 1)
            {
                center.startI = center.sizeI / 2;
                center.sizeI = 1;
            }
            if (center.sizeV > 1)
            {
                center.startV = center.sizeV / 2;
                center.sizeV = 1;
            }
            if (center.sizeR > 1)
            {
                center.startR = center.sizeR / 2;
                center.sizeR = 1;
            }
            if (center.sizeB > 1)
            {
                center.startB = center.sizeB / 2;
                center.sizeB = 1;
            }

            return center;
        }

        /// <summary>
        /// Determines if this instance includes the specified dim.
        /// </summary>
        /// <param name="dim">The dimension.</param>
        /// <returns>A value indicating if the specified dimension is included in the range of this instance.</returns>
        public bool Contains(ImageDimension dimension)
        {
            switch (dimension)
            {
                case ImageDimension.X:
                    return validX;
                case ImageDimension.Y:
                    return validY;
                case ImageDimension.Z:
                    return validZ;
                case ImageDimension.C:
                    return validC;
                case ImageDimension.T:
                    return validT;
                case ImageDimension.R:
                    return validR;
                case ImageDimension.S:
                    return validS;
                case ImageDimension.I:
                    return validI;
                case ImageDimension.H:
                    return validH;
                case ImageDimension.B:
                    return validB;
                case ImageDimension.M:
                    return validM;
                case ImageDimension.V:
                    return validV;

                default:
                    return false;
            }
        }

		/// <summary>
		/// Ob es Überschneidungen mit anderen Bereichsangaben gibt
		/// (es wird nur bei gültigen Bereichen, die gleichzeitig angegeben wurden, auf Schnitt getestet).
		/// </summary>
		/// <param name="other">Zu prüfende Bereichsangaben</param>
		public bool IntersectsWith(SubsetBounds other)
		{
			return IntersectsWith(other, false);
		}

		/// <summary>
		/// Ob es Überschneidungen mit anderen Bereichsangaben gibt
		/// (es wird nur bei gültigen Bereichen, die gleichzeitig angegeben wurden, auf Schnitt getestet).
		/// </summary>
		/// <param name="other">Zu prüfende Bereichsangaben</param>
		/// <param name="withoutM">Die Metadimension unberücksichtigt lassen</param>
		public bool IntersectsWith(SubsetBounds other, bool withoutM)
		{
			if (other == null)
				return false;

			// Ranges are half-open [start, start+size), so ranges that only touch do not
			// intersect. For example, X 0/10 and X 10/5 give false. A dimension that is valid on
			// only one side never rules out an intersection.
			if (validT && other.validT)
			{
				if (other.startT >= startT + sizeT ||
					other.startT + other.sizeT <= startT)
				{
					return false;
				}
			}

			if (validZ && other.validZ)
			{
				if (other.startZ >= startZ + sizeZ ||
					other.startZ + other.sizeZ <= startZ)
				{
					return false;
				}
			}

			if (validC && other.validC)
			{
				if (other.startC >= startC + sizeC ||
					other.startC + other.sizeC <= startC)
				{
					return false;
				}
			}

			if (validX && other.validX)
			{
				if (other.startX >= startX + sizeX ||
					other.startX + other.sizeX <= startX)
				{
					return false;
				}
			}

			if (validY && other.validY)
			{
				if (other.startY >= startY + sizeY ||
					other.startY + other.sizeY <= startY)
				{
					return false;
				}
			}

			if (validR && other.validR)
			{
				if (other.startR >= startR + sizeR ||
					other.startR + other.sizeR <= startR)
				{
					return false;
				}
			}

			if (validS && other.validS)
			{
				if (other.startS >= startS + sizeS ||
					other.startS + other.sizeS <= startS)
				{
					return false;
				}
			}

			if (validI && other.validI)
			{
				if (other.startI >= startI + sizeI ||
					other.startI + other.sizeI <= startI)
				{
					return false;
				}
			}

			if (validH && other.validH)
			{
				if (other.startH >= startH + sizeH ||
					other.startH + other.sizeH <= startH)
				{
					return false;
				}
			}

			if (validB && other.validB)
			{
				if (other.startB >= startB + sizeB ||
					other.startB + other.sizeB <= startB)
				{
					return false;
				}
			}

			if (validV && other.validV)
			{
				if (other.startV >= startV + sizeV ||
					other.startV + other.sizeV <= startV)
				{
					return false;
				}
			}

			// With withoutM set, tiles that differ only in M still count as intersecting.
			if (!withoutM)
			{
				if (validM && other.validM)
				{
					if (other.startM >= startM + sizeM ||
						other.startM + other.sizeM <= startM)
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Determines whether the specified point intersects with this instance taking into account the valid instance
		/// dimensions only. This makes it possible to test 2D points against 3D (including time) bounds.
		/// </summary>
		/// <param name="pt">A point structure to use in a hit test.</param>
		/// <returns>A indicating whether the specified point intersects this instance.</returns>
		public bool IntersectsWith(Point pt)
		{
			// Only X and Y are tested, both half-open. If neither is valid, every point hits.
			if (validX)
			{
				if (pt.X >= startX + sizeX ||
					pt.X < startX)
				{
					return false;
				}
			}

			if (validY)
			{
				if (pt.Y >= startY + sizeY ||
					pt.Y < startY)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Offset (positive) the bounds instance by the specified other bounds.
		/// </summary>
		/// <param name="bounds">Other bounds.</param>
		public void Offset(SubsetBounds other)
		{
			Offset(other, false);
		}

		/// <summary>
		/// Offset (positive) the bounds instance by the specified other bounds.
		/// </summary>
		/// <param name="bounds">Other bounds.</param>
		/// <param name="withoutM">Die Metadimension unberücksichtigt lassen</param>
		public void Offset(SubsetBounds other, bool withoutM)
		{
			// The read-only check comes before the null check, so a frozen instance throws even
			// for a null argument.
			if (isReadOnly)
			{
				ThrowInvalidAccessException();
				return;
			}

			if (other == null)
				return;

			// Only starts move and sizes stay the same. A dimension is shifted only when it is
			// valid on both sides.
			if (validX && other.validX)
			{
				startX += other.startX;
			}

			if (validY && other.validY)
			{
				startY += other.startY;
			}

			if (validZ && other.validZ)
			{
				startZ += other.startZ;
			}

			if (validC && other.validC)
			{
				startC += other.startC;
			}

			if (validT && other.validT)
			{
				startT += other.startT;
			}

			if (validR && other.validR)
			{
				startR += other.startR;
			}

			if (validS && other.validS)
			{
				startS += other.startS;
			}

			if (validI && other.validI)
			{
				startI += other.startI;
			}

			if (validH && other.validH)
			{
				startH += other.startH;
			}

			if (validB && other.validB)
			{
				startB += other.startB;
			}

			if (validV && other.validV)
			{
				startV += other.startV;
			}

			if (!withoutM)
			{
				if (validM && other.validM)
				{
					startM += other.startM;
				}
			}
		}

		/// <summary>
		/// Offset (negative) the bounds instance by the specified other bounds.
		/// </summary>
		/// <param name="bounds">Other bounds.</param>
		public void OffsetNegative(SubsetBounds other)
		{
			OffsetNegative(other, false);
		}

		/// <summary>
		/// Offset (negative) the bounds instance by the specified other bounds.
		/// </summary>
		/// <param name="bounds">Other bounds.</param>
		/// <param name="withoutM">Die Metadimension unberücksichtigt lassen</param>
		public void OffsetNegative(SubsetBounds other, bool withoutM)
		{
			if (isReadOnly)
			{
				ThrowInvalidAccessException();
				return;
			}

			if (other == null)
				return;

			// This is the inverse of Offset: applying Offset and then OffsetNegative with the same
			// other restores the starts.
			if (validX && other.validX)
			{
				startX -= other.startX;
			}

			if (validY && other.validY)
			{
				startY -= other.startY;
			}

			if (validZ && other.validZ)
			{
				startZ -= other.startZ;
			}

			if (validC && other.validC)
			{
				startC -= other.startC;
			}

			if (validT && other.validT)
			{
				startT -= other.startT;
			}

			if (validR && other.validR)
			{
				startR -= other.startR;
			}

			if (validS && other.validS)
			{
				startS -= other.startS;
			}

			if (validI && other.validI)
			{
				startI -= other.startI;
			}

			if (validH && other.validH)
			{
				startH -= other.startH;
			}

			if (validB && other.validB)
			{
				startB -= other.startB;
			}

			if (validV && other.validV)
			{
				startV -= other.startV;
			}

			if (!withoutM)
			{
				if (validM && other.validM)
				{
					startM -= other.startM;
				}
			}
		}
		
		/// <summary>
		/// Intersect this bounds object with another one.
		/// </summary>
		/// <param name="other"></param>
		public void Intersect(SubsetBounds other)
		{
			Intersect(other, false);
		}

		/// <summary>
		/// Intersect this bounds object with another one.
		/// </summary>
		/// <param name="other"></param>
		/// <param name="withoutM">Die Metadimension unberücksichtigt lassen</param>
		public void Intersect(SubsetBounds other, bool withoutM)
		{
			if (isReadOnly)
			{
				ThrowInvalidAccessException();
				return;
			}

			if (other == null)
				return;

			// When the ranges don't overlap, the size is clamped to 0 and the start becomes the
			// larger start. For example, 0/10 with 15/5 gives start 15 size 0. Dimensions valid
			// only in other are left untouched here, unlike in Union.
			if (validX && other.validX)
			{
				int newStartX = Math.Max(startX, other.startX);
				int newEndX = Math.Min(startX + sizeX, other.startX + other.sizeX);
				int newSizeX = Math.Max(0, newEndX - newStartX);
				startX = newStartX;
				sizeX = newSizeX;
			}

			if (validY && other.validY)
			{
				int newStartY = Math.Max(startY, other.startY);
				int newEndY = Math.Min(startY + sizeY, other.startY + other.sizeY);
				int newSizeY = Math.Max(0, newEndY - newStartY);
				startY = newStartY;
				sizeY = newSizeY;
			}

			if (validZ && other.validZ)
			{
				int newStartZ = Math.Max(startZ, other.startZ);
				int newEndZ = Math.Min(startZ + sizeZ, other.startZ + other.sizeZ);
				int newSizeZ = Math.Max(0, newEndZ - newStartZ);
				startZ = newStartZ;
				sizeZ = newSizeZ;
			}

			if (validC && other.validC)
			{
				int newStartC = Math.Max(startC, other.startC);
				int newEndC = Math.Min(startC + sizeC, other.startC + other.sizeC);
				int newSizeC = Math.Max(0, newEndC - newStartC);
				startC = newStartC;
				sizeC = newSizeC;
			}

			if (validT && other.validT)
			{
				int newStartT = Math.Max(startT, other.startT);
				int newEndT = Math.Min(startT + sizeT, other.startT + other.sizeT);
				int newSizeT = Math.Max(0, newEndT - newStartT);
				startT = newStartT;
				sizeT = newSizeT;
			}

			if (validR && other.validR)
			{
				int newStartR = Math.Max(startR, other.startR);
				int newEndR = Math.Min(startR + sizeR, other.startR + other.sizeR);
				int newSizeR = Math.Max(0, newEndR - newStartR);
				startR = newStartR;
				sizeR = newSizeR;
			}

			if (validS && other.validS)
			{
				int newStartS = Math.Max(startS, other.startS);
				int newEndS = Math.Min(startS + sizeS, other.startS + other.sizeS);
				int newSizeS = Math.Max(0, newEndS - newStartS);
				startS = newStartS;
				sizeS = newSizeS;
			}

			if (validI && other.validI)
			{
				int newStartI = Math.Max(startI, other.startI);
				int newEndI = Math.Min(startI + sizeI, other.startI + other.sizeI);
				int newSizeI = Math.Max(0, newEndI - newStartI);
				startI = newStartI;
				sizeI = newSizeI;
			}

			if (validH && other.validH)
			{
				int newStartH = Math.Max(startH, other.startH);
				int newEndH = Math.Min(startH + sizeH, other.startH + other.sizeH);
				int newSizeH = Math.Max(0, newEndH - newStartH);
				startH = newStartH;
				sizeH = newSizeH;
			}

			if (validB && other.validB)
			{
				int newStartB = Math.Max(startB, other.startB);
				int newEndB = Math.Min(startB + sizeB, other.startB + other.sizeB);
				int newSizeB = Math.Max(0, newEndB - newStartB);
				startB = newStartB;
				sizeB = newSizeB;
			}
            
			if (validV && other.validV)
			{
				int newStartV = Math.Max(startV, other.startV);
				int newEndV = Math.Min(startV + sizeV, other.startV + other.sizeV);
				int newSizeV = Math.Max(0, newEndV - newStartV);
				startV = newStartV;
				sizeV = newSizeV;
			}

			if (!withoutM)
			{
				if (validM && other.validM)
				{
					int newStartM = Math.Max(startM, other.startM);
					int newEndM = Math.Min(startM + sizeM, other.startM + other.sizeM);
					int newSizeM = Math.Max(0, newEndM - newStartM);
					startM = newStartM;
					sizeM = newSizeM;
				}
			}
		}

		/// <summary>
		/// Metode zum Schützen vor Änderungen; nicht rückgängig zu machen
		/// </summary>
		public void Freeze()
		{
			// Freezing cannot be undone on this instance. Clone gives a writable copy.
			isReadOnly = true;
		}

		/// <summary>
		/// Gets a string key for this instance suited as a key for dictionaries, etc.
		/// </summary>
		/// <param name="includeXY">A value indicating whether to include the XY dimensions.</param>
		/// <returns>The key.</returns>
		public string GetKey(bool includeXY)
		{
			// Only valid dimensions are written, with start and size, so two instances with equal
			// ranges give equal keys. The lowercase letters and the order differ from ToString.
			var sb = new StringBuilder();
			if (includeXY)
			{
				if (validX)
					sb.AppendFormat("x({0}:{1})", startX, sizeX);
				if (validY)
					sb.AppendFormat("y({0}:{1})", startY, sizeY);
			}
			if (validZ)
				sb.AppendFormat("z({0}:{1})", startZ, sizeZ);
			if (validC)
				sb.AppendFormat("c({0}:{1})", startC, sizeC);
			if (validT)
				sb.AppendFormat("t({0}:{1})", startT, sizeT);
			if (validR)
				sb.AppendFormat("r({0}:{1})", startR, sizeR);
			if (validS)
				sb.AppendFormat("s({0}:{1})", startS, sizeS);
			if (validI)
				sb.AppendFormat("i({0}:{1})", startI, sizeI);
			if (validH)
				sb.AppendFormat("h({0}:{1})", startH, sizeH);
			if (validB)
				sb.AppendFormat("b({0}:{1})", startB, sizeB);
			if (validM)
				sb.AppendFormat("m({0}:{1})", startM, sizeM);
			if (validV)
				sb.AppendFormat("v({0}:{1})", startV, sizeV);

			return sb.ToString();
		}

		/// <summary>
		/// Creates a dimension string representation used for file name suffixes, e.g.
		/// for tile exports that way exporting X1Y2M3 to the same root name and append this
		/// string to distinguish the different exported images.
		/// </summary>
		/// <param name="includeXYM">Whether to include the horizontal (XY) and metascene (M)
		/// dimensions or not.</param>
		/// <returns>The filename suffix string.</returns>
		/// <remarks>The format used here always includes those dimensions that are available in
		/// any case. That is respectively even when no tiles are present the X0Y0M0 appears in
		/// the suffix for XY and M.</remarks>
		public string GetStorageSuffix(bool includeXYM)
		{
            return this.GetStorageSuffix(includeXYM, null);
		}

		/// <summary>
		/// Creates a dimension string representation used for file name suffixes, e.g.
		/// for tile exports that way exporting X1Y2M3 to the same root name and append this
		/// string to distinguish the different exported images.
		/// </summary>
		/// <param name="includeXYM">Whether to include the horizontal (XY) and metascene (M)
		/// dimensions or not.</param>
		/// <returns>The filename suffix string.</returns>
		/// <remarks>The format used here always includes those dimensions that are available in
		/// any case. That is respectively even when no tiles are present the X0Y0M0 appears in
		/// the suffix for XY and M.<br/>
        /// The GetMaxNumberOfDigits function can be used to specify the number of digits for the
        /// specific dimension (0-9). 
        /// </remarks>
		public string GetStorageSuffix(bool includeXYM, Func<ImageDimension, int> getMaxNumberOfDigits)
		{
            var sb = new StringBuilder();
            int maxNoOfDigits = 0;

            // Tags are written in the order h b v i s r t z c, then x y m. Only valid dimensions
            // appear, each padded to the width returned by the callback for that dimension.
            if (this.ValidH)
            {
                maxNoOfDigits = (getMaxNumberOfDigits != null) ? getMaxNumberOfDigits(ImageDimension.H) : -1;
                AppendSuffix(sb, maxNoOfDigits, 'h', this.StartH, this.SizeH);
            }

            if (this.ValidB)
            {
                maxNoOfDigits = (getMaxNumberOfDigits != null) ? getMaxNumberOfDigits(ImageDimension.B) : -1;
                AppendSuffix(sb, maxNoOfDigits, 'b', this.StartB, this.SizeB);
            }

            if (this.ValidV)
            {
                maxNoOfDigits = (getMaxNumberOfDigits != null) ? getMaxNumberOfDigits(ImageDimension.V) : -1;
                AppendSuffix(sb, maxNoOfDigits, 'v', this.StartV, this.SizeV);
            }

            if (this.ValidI)
            {
                maxNoOfDigits = (getMaxNumberOfDigits != null) ? getMaxNumberOfDigits(ImageDimension.I) : -1;
                AppendSuffix(sb, maxNoOfDigits, 'i', this.StartI, this.SizeI);
            }

            if (this.ValidS)
            {
                maxNoOfDigits = (getMaxNumberOfDigits != null) ? getMaxNumberOfDigits(ImageDimension.S) : -1;
                AppendSuffix(sb, maxNoOfDigits, 's', this.StartS, this.SizeS);
            }

            if (this.ValidR)
            {
                maxNoOfDigits = (getMaxNumberOfDigits != null) ? getMaxNumberOfDigits(ImageDimension.R) : -1;
                AppendSuffix(sb, maxNoOfDigits, 'r', this.StartR, this.SizeR);
            }

            if (this.ValidT)
            {
                maxNoOfDigits = (getMaxNumberOfDigits != null) ? getMaxNumberOfDigits(ImageDimension.T) : -1;
                AppendSuffix(sb, maxNoOfDigits, 't', this.StartT, this.SizeT);
            }

            if (this.ValidZ)
            {
                maxNoOfDigits = (getMaxNumberOfDigits != null) ? getMaxNumberOfDigits(ImageDimension.Z) : -1;
                AppendSuffix(sb, maxNoOfDigits, 'z', this.StartZ, this.SizeZ);
            }

            if (this.ValidC)
            {
                maxNoOfDigits = (getMaxNumberOfDigits != null) ? getMaxNumberOfDigits(ImageDimension.C) : -1;
                AppendSuffix(sb, maxNoOfDigits, 'c', this.StartC, this.SizeC);
            }

           

            // X, Y and M are added last so that names of tiles from one export share the same
            // leading part.
            if (includeXYM)
            {
                if (this.validX)
                {
                    maxNoOfDigits = (getMaxNumberOfDigits != null) ? getMaxNumberOfDigits(ImageDimension.X) : -1;
                    AppendSuffix(sb, maxNoOfDigits, 'x', this.startX, this.sizeX);
                }

                if (this.validY)
                {
                    maxNoOfDigits = (getMaxNumberOfDigits != null) ? getMaxNumberOfDigits(ImageDimension.Y) : -1;
                    AppendSuffix(sb, maxNoOfDigits, 'y', this.startY, this.sizeY);
                }

                if (this.ValidM)
                {
                    maxNoOfDigits = (getMaxNumberOfDigits != null) ? getMaxNumberOfDigits(ImageDimension.M) : -1;
                    AppendSuffix(sb, maxNoOfDigits, 'm', this.StartM, this.SizeM);
                }
            }

            return sb.ToString();
		}

		/// <summary>
		/// Unions this bounds.
		/// </summary>
		/// <param name="other">The other bounds instance.</param>
		public void Union(SubsetBounds other)
		{
			Union(other, false);
		}

		/// <summary>
		/// Unions this bounds.
		/// </summary>
		/// <param name="other">The other bounds instance.</param>
		/// <param name="withoutM">Die Metadimension unberücksichtigt lassen</param>
		public void Union(SubsetBounds other, bool withoutM)
		{
			if (isReadOnly)
			{
				ThrowInvalidAccessException();
				return;
			}

			if (other == null)
				return;

			// X
			if (other.validX)
			{
				// When this dimension is invalid, other's range is copied as is. Otherwise the
				// result spans both ranges including any gap, so 0/10 with 15/5 gives 0/20.
				int newStartX = !validX ? other.startX : Math.Min(startX, other.startX);
				int newEndX = !validX ? other.startX + other.sizeX : Math.Max(startX + sizeX, other.startX + other.sizeX);
				int newSizeX = Math.Max(0, newEndX - newStartX);
				startX = newStartX;
				sizeX = newSizeX;
                // Setting valid is needed so that a dimension copied in from other is seen by
                // later steps such as Intersect.
                validX = true;
			}

			// Y
			if (other.validY)
			{
				int newStartY = !validY ? other.startY : Math.Min(startY, other.startY);
				int newEndY = !validY ? other.startY + other.sizeY : Math.Max(startY + sizeY, other.startY + other.sizeY);
				int newSizeY = Math.Max(0, newEndY - newStartY);
				startY = newStartY;
				sizeY = newSizeY;
                validY = true;
			}

			// Z
			if (other.validZ)
			{
				int newStartZ = !validZ ? other.startZ : Math.Min(startZ, other.startZ);
				int newEndZ = !validZ ? other.startZ + other.sizeZ : Math.Max(startZ + sizeZ, other.startZ + other.sizeZ);
				int newSizeZ = Math.Max(0, newEndZ - newStartZ);
				startZ = newStartZ;
				sizeZ = newSizeZ;
                validZ = true;
			}


			// C
			if (other.validC)
			{
				int newStartC = !validC ? other.startC : Math.Min(startC, other.startC);
				int newEndC = !validC ? other.startC + other.sizeC : Math.Max(startC + sizeC, other.startC + other.sizeC);
				int newSizeC = Math.Max(0, newEndC - newStartC);
				startC = newStartC;
				sizeC = newSizeC;
                validC = true;
			}


			// T
			if (other.validT)
			{
				int newStartT = !validT ? other.startT : Math.Min(startT, other.startT);
				int newEndT = !validT ? other.startT + other.sizeT : Math.Max(startT + sizeT, other.startT + other.sizeT);
				int newSizeT = Math.Max(0, newEndT - newStartT);
				startT = newStartT;
				sizeT = newSizeT;
                validT = true;
			}


			// S
			if (other.validS)
			{
				int newStartS = !validS ? other.startS : Math.Min(startS, other.startS);
				int newEndS = !validS ? other.startS + other.sizeS : Math.Max(startS + sizeS, other.startS + other.sizeS);
				int newSizeS = Math.Max(0, newEndS - newStartS);
				startS = newStartS;
				sizeS = newSizeS;
				validS = true;
			}

			// R
			if (other.validR)
			{
				int newStartR = !validR ? other.startR : Math.Min(startR, other.startR);
				int newEndR = !validR ? other.startR + other.sizeR : Math.Max(startR + sizeR, other.startR + other.sizeR);
				int newSizeR = Math.Max(0, newEndR - newStartR);
				startR = newStartR;
				sizeR = newSizeR;
                validR = true;
			}


			// I
			if (other.validI)
			{
				int newStartI = !validI ? other.startI : Math.Min(startI, other.startI);
				int newEndI = !validI ? other.startI + other.sizeI : Math.Max(startI + sizeI, other.startI + other.sizeI);
				int newSizeI = Math.Max(0, newEndI - newStartI);
				startI = newStartI;
				sizeI = newSizeI;
				validI = true;
			}

			// H
			if (other.validH)
			{
				int newStartH = !validH ? other.startH : Math.Min(startH, other.startH);
				int newEndH = !validH ? other.startH + other.sizeH : Math.Max(startH + sizeH, other.startH + other.sizeH);
				int newSizeH = Math.Max(0, newEndH - newStartH);
				startH = newStartH;
				sizeH = newSizeH;
				validH = true;
			}
            
			// B
			if (other.validB)
			{
				int newStartB = !validB ? other.startB : Math.Min(startB, other.startB);
				int newEndB = !validB ? other.startB + other.sizeB : Math.Max(startB + sizeB, other.startB + other.sizeB);
				int newSizeB = Math.Max(0, newEndB - newStartB);
				startB = newStartB;
				sizeB = newSizeB;
				validB = true;
			}

			// V
			if (other.validV)
			{
				int newStartV = !validV ? other.startV : Math.Min(startV, other.startV);
				int newEndV = !validV ? other.startV + other.sizeV : Math.Max(startV + sizeV, other.startV + other.sizeV);
				int newSizeV = Math.Max(0, newEndV - newStartV);
				startV = newStartV;
				sizeV = newSizeV;
				validV = true;
			}

			// M
			if (!withoutM && other.validM)
			{
				int newStartM = !validM ? other.startM : Math.Min(startM, other.startM);
				int newEndM = !validM ? other.startM + other.sizeM : Math.Max(startM + sizeM, other.startM + other.sizeM);
				int newSizeM = Math.Max(0, newEndM - newStartM);
				startM = newStartM;
				sizeM = newSizeM;
				validM = true;  // ensure that newly added dimension become valid (otherwise they'd be ignored)
			}
		}

		/// <summary>
		/// Gets the start position for an arbitrary dimension.
		/// </summary>
		/// <param name="dimension">The dimension.</param>
		/// <returns>The start position.</returns>
		public int GetStart(ImageDimension dimension)
		{
			switch (dimension)
			{
				case ImageDimension.X:
					return startX;
				case ImageDimension.Y:
					return startY;
				case ImageDimension.Z:
					return startZ;
				case ImageDimension.C:
					return startC;
				case ImageDimension.T:
					return startT;
				case ImageDimension.R:
					return startR;
				case ImageDimension.S:
					return startS;
				case ImageDimension.I:
					return startI;
				case ImageDimension.H:
					return startH;
				case ImageDimension.B:
					return startB;
				case ImageDimension.V:
					return startV;
				case ImageDimension.M:
					return startM;
				default:
					return 0;
			}
		}

		/// <summary>
		/// Sets the start position for an arbitrary dimension.
		/// </summary>
		/// <param name="dimension">The dimension.</param>
		/// <param name="val">The start position.</param>
		public void SetStart(ImageDimension dimension, int val)
		{
			// On a frozen instance SetStart returns silently, while SetSize and SetValid throw.
			// Parse and AddRange depend on this order of behaviour.
			if (isReadOnly)
			{
				return;
			}

			// Setting a start through the property also marks the dimension valid.
			switch (dimension)
			{
				case ImageDimension.X:
					StartX = val;
					break;
				case ImageDimension.Y:
					StartY = val;
					break;
				case ImageDimension.Z:
					StartZ = val;
					break;
				case ImageDimension.C:
					StartC = val;
					break;
				case ImageDimension.T:
					StartT = val;
					break;
				case ImageDimension.R:
					StartR = val;
					break;
				case ImageDimension.S:
					StartS = val;
					break;
				case ImageDimension.I:
					StartI = val;
					break;
				case ImageDimension.H:
					StartH = val;
					break;
				case ImageDimension.B:
					StartB = val;
					break;
				case ImageDimension.V:
					StartV = val;
					break;
				case ImageDimension.M:
					StartM = val;
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Gets the length for an arbitrary dimension.
		/// </summary>
		/// <param name="dimension">The dimension.</param>
		/// <returns>The length.</returns>
		public int GetSize(ImageDimension dimension)
		{
			switch (dimension)
			{
				case ImageDimension.X:
					return sizeX;
				case ImageDimension.Y:
					return sizeY;
				case ImageDimension.Z:
					return sizeZ;
				case ImageDimension.C:
					return sizeC;
				case ImageDimension.T:
					return sizeT;
				case ImageDimension.R:
					return sizeR;
				case ImageDimension.S:
					return sizeS;
				case ImageDimension.I:
					return sizeI;
				case ImageDimension.H:
					return sizeH;
				case ImageDimension.B:
					return sizeB;
				case ImageDimension.V:
					return sizeV;
				case ImageDimension.M:
					return sizeM;
				default:
					// Unknown dimensions report size 1, which matches the neutral default used
					// elsewhere, just as GetStart reports 0.
					return 1;
			}
		}

		/// <summary>
		/// Sets the length for an arbitrary dimension.
		/// Note that the directly setting the Size for a dimension also validates that dimension.
		/// </summary>
		/// <param name="dimension">The dimension.</param>
		/// <param name="val">The length.</param>
		public void SetSize(ImageDimension dimension, int val)
		{
			if (isReadOnly)
			{
				ThrowInvalidAccessException();
				return;
			}

			// Setting a size through the property also marks the dimension valid.
			switch (dimension)
			{
				case ImageDimension.X:
					SizeX = val;
					break;
				case ImageDimension.Y:
					SizeY = val;
					break;
				case ImageDimension.Z:
					SizeZ = val;
					break;
				case ImageDimension.C:
					SizeC = val;
					break;
				case ImageDimension.T:
					SizeT = val;
					break;
				case ImageDimension.R:
					SizeR = val;
					break;
				case ImageDimension.S:
					SizeS = val;
					break;
				case ImageDimension.I:
					SizeI = val;
					break;
				case ImageDimension.H:
					SizeH = val;
					break;
				case ImageDimension.B:
					SizeB = val;
					break;
				case ImageDimension.V:
					SizeV = val;
					break;
				case ImageDimension.M:
					SizeM = val;
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Specifies whether a dimension recides inside the range described by this instance
		/// by evaluating the valid flags.
		/// </summary>
		/// <param name="dimension">The dimension.</param>
		/// <param name="valid">A value indicating whether the dimension is valid.</param>
		/// <remarks>Note that the SetSize function also validates the dimension.</remarks>
		public void SetValid(ImageDimension dimension, bool valid)
		{
			if (isReadOnly)
			{
				ThrowInvalidAccessException();
				return;
			}

			switch (dimension)
			{
				case ImageDimension.X:
					validX = valid;
					break;
				case ImageDimension.Y:
					validY = valid;
					break;
				case ImageDimension.Z:
					validZ = valid;
					break;
				case ImageDimension.C:
					validC = valid;
					break;
				case ImageDimension.T:
					validT = valid;
					break;
				case ImageDimension.R:
					validR = valid;
					break;
				case ImageDimension.S:
					validS = valid;
					break;
				case ImageDimension.I:
					validI = valid;
					break;
				case ImageDimension.H:
					validH = valid;
					break;
				case ImageDimension.B:
					validB = valid;
					break;
				case ImageDimension.V:
					validV = valid;
					break;
				case ImageDimension.M:
					validM = valid;
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Retrieves a value indicating whether the specified dimension is valid.
		/// Note that the4 start and size may not describe an extend of the dimension but may
		/// be valid, e.g. if they specify a single position inside that dimension.
		/// </summary>
		/// <param name="dim"></param>
		/// <returns></returns>
		public bool GetValid(ImageDimension dimension)
		{
			switch (dimension)
			{
				case ImageDimension.X:
					return validX;
				case ImageDimension.Y:
					return validY;
				case ImageDimension.Z:
					return validZ;
				case ImageDimension.C:
					return validC;
				case ImageDimension.T:
					return validT;
				case ImageDimension.R:
					return validR;
				case ImageDimension.S:
					return validS;
				case ImageDimension.I:
					return validI;
				case ImageDimension.H:
					return validH;
				case ImageDimension.B:
					return validB;
				case ImageDimension.V:
					return validV;
				case ImageDimension.M:				
					return validM;
				default:
					return false;
			}
		}

		/// <summary>
		/// Setzt den Bereich auf die Defaults (alle Bereiche auf Start 0 und Länge 1, alle Dimensionen ungültig)
		/// </summary>
		public void Clear()
		{
			if (isReadOnly)
			{
				ThrowInvalidAccessException();
				return;
			}

			// Start 0 and size 1 are the same defaults as the field initialisers. UpdateValidities
			// treats this pair as meaning the dimension is absent.
			startX = 0;
			sizeX = 1;

			startY = 0;
			sizeY = 1;

			startZ = 0;
			sizeZ = 1;

			startC = 0;
			sizeC = 1;

			startT = 0;
			sizeT = 1;

			startS = 0;
			sizeS = 1;

			startR = 0;
			sizeR = 1;

			startI = 0;
			sizeI = 1;

			startH = 0;
			sizeH = 1;

			startB = 0;
			sizeB = 1;

			startV = 0;
			sizeV = 1;

			startM = 0;
			sizeM = 1;

			validX = false;
			validY = false;
			validZ = false;
			validC = false;
			validT = false;
			validS = false;
			validR = false;
			validI = false;
			validH = false;
			validB = false;
			validV = false;
			validM = false;
		}
        
		/// <summary>
		/// Erzeugt eine Kopie dieser SubsetBounds-Instanz
		/// </summary>
		/// <returns>Die Kopie</returns>
		public SubsetBounds Clone()
		{
			return Clone(false);
		}

		/// <summary>
		/// Erzeugt eine Kopie dieser SubsetBounds-Instanz
		/// </summary>
		/// <param name="withoutM">Die Metadimension unberücksichtigt lassen</param>
		/// <returns>Die Kopie</returns>
		public SubsetBounds Clone(bool withoutM)
		{
			// MemberwiseClone copies all fields, including the valid flags and the read-only flag.
			SubsetBounds newObj = (SubsetBounds)MemberwiseClone();

			if (withoutM)
			{
				newObj.startM = 0;
				newObj.sizeM = 1;
				newObj.validM = false;
			}

			// A clone is always writable, even when cloned from a frozen instance. This is the
			// only way back from Freeze.
			newObj.isReadOnly = false;

			return newObj;
		}

		/// <summary>
		/// Übernimmt die Daten von der übergebenen Bounds-Instanz in diese Instanz
		/// wobei diese erst auf 0 (das gleiche wie Clear) gesetzt wird (alle defaults setzen).
		/// </summary>
		/// <param name="other">Das Bereichs-Objekt von dem die Daten und Flags fuer Start und Größe kopiert werden</param>
		public void Merge(SubsetBounds other)
		{
			Merge(other, false);
		}

		/// <summary>
		/// Übernimmt die Daten von der übergebenen Bounds-Instanz in diese Instanz
		/// wobei diese erst auf 0 (das gleiche wie Clear) gesetzt wird (alle defaults setzen).
		/// </summary>
		/// <param name="other">Das Bereichs-Objekt von dem die Daten und Flags fuer Start und Größe kopiert werden</param>
		/// <param name="withoutM">Die Metadimension unberücksichtigt lassen</param>
		public void Merge(SubsetBounds other, bool withoutM)
		{
			// Clearing first makes every dimension that is not valid in other end up invalid, so
			// Merge is a replace rather than a combine.
			Clear();

			foreach (var info in other)
			{
				if (info.Dimension != ImageDimension.M)
				{
					// SetSize marks the dimension valid, so each range from other becomes valid
					// here.
					SetStart(info.Dimension, info.Start);
					SetSize(info.Dimension, info.Size);
				}
				else if (!withoutM)
				{
					SetStart(info.Dimension, info.Start);
					SetSize(info.Dimension, info.Size);
				}
			}
		}

		public SubsetBounds AddRange(ImageDimensionRange range)
		{
			if (range == null)
				throw new ArgumentNullException("range");

			SubsetBounds obj = this;
			// A frozen instance gives null instead of throwing. Callers that chain on the return
			// value have to expect this.
			if (isReadOnly)
			{
				return null;
			}
			else
			{
				obj.SetStart(range.Dimension, range.Start);
				obj.SetSize(range.Dimension, range.Size);
				// Start and Size already mark the dimension valid; the explicit flag keeps it
				// valid even if those setters change.
				obj.SetValid(range.Dimension, true);
				return obj;
			}
		}

		/// <summary>
		/// Retrieves a human-readable version of this instance.
		/// </summary>
		/// <returns>A string that represents this instance.</returns>
		public override string ToString()
		{
			var sb = new StringBuilder();
			if (validX)
				sb.AppendFormat("X({0},{1}) ", startX, sizeX);
			if (validY)
				sb.AppendFormat("Y({0},{1}) ", startY, sizeY);
			if (validC)
				sb.AppendFormat("C({0},{1}) ", startC, sizeC);
			if (validZ)
				sb.AppendFormat("Z({0},{1}) ", startZ, sizeZ);
			if (validT)
				sb.AppendFormat("T({0},{1}) ", startT, sizeT);
			if (validS)
				sb.AppendFormat("S({0},{1}) ", startS, sizeS);
			if (validR)
				sb.AppendFormat("R({0},{1}) ", startR, sizeR);
			if (validH)
				sb.AppendFormat("H({0},{1}) ", startH, sizeH);
			if (validB)
				sb.AppendFormat("B({0},{1}) ", startB, sizeB);
			if (validV)
				sb.AppendFormat("V({0},{1}) ", startV, sizeV);
			if (validI)
				sb.AppendFormat("I({0},{1}) ", startI, sizeI);
			if (validM)
				sb.AppendFormat("M({0},{1}) ", startM, sizeM);

			return sb.ToString();
		}

		/// <summary>
		/// Gets the contained dimensions.
		/// </summary>
		/// <param name="includeXY">if set to <c>true</c>, X and Y are included.</param>
		/// <param name="includeM">if set to <c>true</c>, M is included.</param>
		/// <returns>An array of dimensions.</returns>
		public ImageDimension[] GetContainedDimensions(bool includeXY, bool includeM)
		{
			var result = new List<ImageDimension>();

			if (includeXY)
			{
				if (validX)
					result.Add(ImageDimension.X);
				if (validY)
					result.Add(ImageDimension.Y);
			}
			if (validC)
				result.Add(ImageDimension.C);
			if (validZ)
				result.Add(ImageDimension.Z);
			if (validT)
				result.Add(ImageDimension.T);
			if (validR)
				result.Add(ImageDimension.R);
			if (validS)
				result.Add(ImageDimension.S);
			if (validI)
				result.Add(ImageDimension.I);
			if (validH)
				result.Add(ImageDimension.H);
			if (validB)
				result.Add(ImageDimension.B);
			if (validV)
				result.Add(ImageDimension.V);
			if (includeM && validM)
				result.Add(ImageDimension.M);

			return result.ToArray();
		}

		/// <summary>
		/// Gets the contained dimensions.
		/// </summary>
		/// <param name="includeXY">if set to <c>true</c>, C M, X and Y are included.</param>
		/// <returns>An array of dimensions.</returns>
		public ImageDimension[] GetContainedDimensions(bool includeXYM)
		{
			return GetContainedDimensions(includeXYM, includeXYM);
		}

		/// <summary>
		/// Gets the contained dimensions without X and Y, with M.
		/// </summary>
		/// <returns>An array of dimensions.</returns>
		public ImageDimension[] GetContainedDimensions()
		{
			return GetContainedDimensions(false, true);
		}

		/// <summary>
		/// Retrieves the ROI as described by the X/Y range.
		/// </summary>
		/// <returns>An equivalent or empty ROI if X or Y are invalid.</returns>
		public Int32Rect GetRoi()
		{
			// Both X and Y must be valid; otherwise Int32Rect.Empty is returned.
			if (validX && validY)
				return new Int32Rect(startX, startY, sizeX, sizeY);
			else
				return Int32Rect.Empty;
		}

		/// <summary>
		/// Retrieves the dimension/range info for the specified dimension defined by this SubsetBounds instance.
        /// Do not use this function except you really have a good reason (performance...)
        /// To iterate all ImageDimensionRanges, iterate this instance itself.
		/// </summary>
		public ImageDimensionRange GetRange(ImageDimension dimension)
		{
			int start;
			int size;

			switch (dimension)
			{
				// An invalid dimension reports start 0 and size 1 rather than its stored fields.
				case ImageDimension.X:
					if (validX)
					{
						start = startX;
						size = sizeX;
					}
					else
					{
						start = 0;
						size = 1;
					}
					break;

				case ImageDimension.Y:
					if (validY)
					{
						start = startY;
						size = sizeY;
					}
					else
					{
						start = 0;
						size = 1;
					}
					break;

				case ImageDimension.Z:
					if (validZ)
					{
						start = startZ;
						size = sizeZ;
					}
					else
					{
						start = 0;
						size = 1;
					}
					break;

				case ImageDimension.C:
					if (validC)
					{
						start = startC;
						size = sizeC;
					}
					else
					{
						start = 0;
						size = 1;
					}
					break;

				case ImageDimension.T:
					if (validT)
					{
						start = startT;
						size = sizeT;
					}
					else
					{
						start = 0;
						size = 1;
					}
					break;

				case ImageDimension.S:
					if (validS)
					{
						start = startS;
						size = sizeS;
					}
					else
					{
						start = 0;
						size = 1;
					}
					break;

				case ImageDimension.R:
					if (validR)
					{
						start = startR;
						size = sizeR;
					}
					else
					{
						start = 0;
						size = 1;
					}
					break;

				case ImageDimension.I:
					if (validI)
					{
						start = startI;
						size = sizeI;
					}
					else
					{
						start = 0;
						size = 1;
					}
					break;

				case ImageDimension.H:
					if (validH)
					{
						start = startH;
						size = sizeH;
					}
					else
					{
						start = 0;
						size = 1;
					}
					break;

				case ImageDimension.B:
					if (validB)
					{
						start = startB;
						size = sizeB;
					}
					else
					{
						start = 0;
						size = 1;
					}
					break;

				case ImageDimension.V:
					if (validV)
					{
						start = startV;
						size = sizeV;
					}
					else
					{
						start = 0;
						size = 1;
					}
					break;

				case ImageDimension.M:
					if (validM)
					{
						start = startM;
						size = sizeM;
					}
					else
					{
						start = 0;
						size = 1;
					}
					break;
				default:
				{
					start = 0;
					size = 1;
				}
				break;
			}

			return new ImageDimensionRange(dimension, start, size);
		}

		/// <summary>
		/// Prüft, ob die übergegebenen bounds gleich denen der aktuellen Instanz sind
		/// </summary>
		/// <param name="other">Das zu prüfende Objekt</param>
		/// <returns>true wenn die Bounds identisch sind</returns>
		[Obsolete("Use Matches")]
		public bool Equals(SubsetBounds other)
		{
			return Matches(other, SubsetComparisonMode.Default);
		}

		/// <summary>
		/// Prüft, ob die übergegebenen bounds gleich denen der aktuellen Instanz sind
		/// </summary>
		/// <param name="other">Das zu prüfende Objekt</param>
		/// <returns>true wenn die Bounds identisch sind</returns>
		public bool Matches(SubsetBounds other)
		{
			return Matches(other, SubsetComparisonMode.Default);
		}
 
 		/// <summary>
		/// Prüft, ob die übergegebenen bounds gleich denen der aktuellen Instanz sind
		/// </summary>
		/// <param name="other">Das zu prüfende Objekt</param>
		/// <param name="flags">Definiert den Vergleichsmodus.</param>
		/// <returns>true wenn die Bounds identisch sind</returns>
		/// <remarks>If the flag ExcludeInvalidDimensions is set then we clone the instances to
		/// check them to avoid issues from when IsReadonly is applied.</remarks>
		public bool Matches(SubsetBounds other, SubsetComparisonMode mode)
		{
			// UpdateValidities changes its instance, so it runs on clones and neither the caller's
			// object nor a frozen one is touched. A null other with this flag falls through to the
			// false result below.
			if ((mode & SubsetComparisonMode.ExcludeInvalidDimensions) != 0 && other != null)
            {
				var
				c1 = this.Clone();
				var
				c2 = other.Clone();
				c1.UpdateValidities();
				c2.UpdateValidities();
				return c1.Matches(c2, mode & ~SubsetComparisonMode.ExcludeInvalidDimensions);
			}
            
			if (other == null)
				return false;

			// A dimension valid on either side is compared by value. A flag set on one side only
			// still matches when the hidden fields hold the same numbers, for example the 0/1
			// defaults.
			if (validX || other.validX)
			{
				if (startX != other.startX || sizeX != other.sizeX)
				{
					return false;
				}
			}

			if (validY || other.validY)
			{
				if (startY != other.startY || sizeY != other.sizeY)
				{
					return false;
				}
			}

			if (validZ || other.validZ)
			{
				if (startZ != other.startZ || sizeZ != other.sizeZ)
				{
					return false;
				}
			}

			if (validC || other.validC)
			{
				if (startC != other.startC || sizeC != other.sizeC)
				{
					return false;
				}
			}

			if (validT || other.validT)
			{
				if (startT != other.startT || sizeT != other.sizeT)
				{
					return false;
				}
			}

			if (validS || other.validS)
			{
				if (startS != other.startS || sizeS != other.sizeS)
				{
					return false;
				}
			}

			if (validR || other.validR)
			{
				if (startR != other.startR || sizeR != other.sizeR)
				{
					return false;
				}
			}


			if (validI || other.validI)
			{
				if (startI != other.startI || sizeI != other.sizeI)
				{
					return false;
				}
			}

			if (validH || other.validH)
			{
				if (startH != other.startH || sizeH != other.sizeH)
				{
					return false;
				}
			}
        
			if (validB || other.validB)
			{
				if (startB != other.startB || sizeB != other.sizeB)
				{
					return false;
				}
			}

			if (validV || other.validV)
			{
				if (startV != other.startV || sizeV != other.sizeV)
				{
					return false;
				}
			}

			// Beim vergleich muß auch von Metadimensionsvergleich abgesehen werden können.
			// programmgesteuerter Aufruf:
			//   withoutM = false: Mockup-Thumbnail --> Tiles gewollt (Vorkonfiguration)
			//   withoutM = true: Settingdialog (inkrementelle Konfiguration) --> Tiles unerwünscht
			if (!mode.HasFlag(SubsetComparisonMode.IgnoreM))
			{
				if (validM || other.validM)
				{
					if (startM != other.startM || sizeM != other.sizeM)
					{
						return false;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Returns the total size of all the dimensions defined by this instance.
		/// </summary>
		/// <returns></returns>
		public long GetTotalSize()
		{
			// A long is used because the product of several int sizes can exceed int range, for
			// example 4096 × 4096 × 200. M is never included, and any valid size of 0 makes the
			// total 0.
			long result = 1;

			if (validX)
				result *= sizeX;
			if (validY)
				result *= sizeY;
			if (validZ)
				result *= sizeZ;
			if (validC)
				result *= sizeC;
			if (validT)
				result *= sizeT;
			if (validS)
				result *= sizeS;
			if (validR)
				result *= sizeR;
			if (validI)
				result *= sizeI;
			if (validH)
				result *= sizeH;
			if (validB)
				result *= sizeB;
			if (validV)
				result *= sizeV;

			return result;
		}

		/// <summary>
		/// Ob die Bereichsangaben von diesem Objekt innerhalb des Bereichs vom übergebenen Objekt   
		/// </summary>
		/// <param name="other">Das andere Bounds-Objekt</param>
		/// <returns>true, wenn dieses Objekt komplett innerhalb des anderen Objektes liegt.</returns>
		public bool GetIsIncluded(SubsetBounds other)
		{
			if (other == null)
				return false;

			// Only dimensions valid on both sides are checked, so a dimension missing on either
			// side never excludes. Equal ranges count as included.
			if (other.validX && this.validX)
			{
				if (this.StartX < other.StartX || this.StartX + this.SizeX > other.StartX + other.SizeX)
				{
					return false;
				}
			}

			if (other.validY && this.validY)
			{
				if (this.StartY < other.StartY || this.StartY + this.SizeY > other.StartY + other.SizeY)
				{
					return false;
				}
			}

			if (other.validZ && this.validZ)
			{
				if (this.StartZ < other.StartZ || this.StartZ + this.SizeZ > other.StartZ + other.SizeZ)
				{
					return false;
				}
			}

			if (other.validC && this.validC)
			{
				if (this.StartC < other.StartC || this.StartC + this.SizeC > other.StartC + other.SizeC)
				{
					return false;
				}
			}

			if (other.validT && this.validT)
			{
				if (this.StartT < other.StartT || this.StartT + this.SizeT > other.StartT + other.SizeT)
				{
					return false;
				}
			}

			if (other.validS && this.validS)
			{
				if (this.StartS < other.StartS || this.StartS + this.SizeS > other.StartS + other.SizeS)
				{
					return false;
				}
			}

			if (other.validR && this.validR)
			{
				if (this.StartR < other.StartR || this.StartR + this.SizeR > other.StartR + other.SizeR)
				{
					return false;
				}
			}


			if (other.validI && this.validI)
			{
				if (this.StartI < other.StartI || this.StartI + this.SizeI > other.StartI + other.SizeI)
				{
					return false;
				}
			}

			if (other.validH && this.validH)
			{
				if (this.StartH < other.StartH || this.StartH + this.SizeH > other.StartH + other.SizeH)
				{
					return false;
				}
			}

			if (other.validB && this.validB)
			{
				if (this.StartB < other.StartB || this.StartB + this.SizeB > other.StartB + other.SizeB)
				{
					return false;
				}
			}

			if (other.validV && this.validV)
			{
				if (this.StartV < other.StartV || this.StartV + this.SizeV > other.StartV + other.SizeV)
				{
					return false;
				}
			}

 			if (other.validM && this.validM)
			{
				if (this.StartM < other.StartM || this.StartM + this.SizeM > other.StartM + other.SizeM)
				{
					return false;
				}
			}
			
			return true;
		}

		#region IEnumerable<ImageDimensionRange> Members

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		/// <returns>
		/// A <see cref="T:System.Collections.Generic.IEnumerator`1"></see> that can be used to iterate through the collection.
		/// </returns>
		public IEnumerator<ImageDimensionRange> GetEnumerator()
		{
			// The order is X Y Z C T S R I H B V M. The non-generic enumerator repeats this list,
			// so both have to be changed together.
			if (validX)
				yield return new ImageDimensionRange(ImageDimension.X, startX, sizeX);
			if (validY)
				yield return new ImageDimensionRange(ImageDimension.Y, startY, sizeY);
			if (validZ)
				yield return new ImageDimensionRange(ImageDimension.Z, startZ, sizeZ);
			if (validC)
				yield return new ImageDimensionRange(ImageDimension.C, startC, sizeC);
			if (validT)
				yield return new ImageDimensionRange(ImageDimension.T, startT, sizeT);
			if (validS)
				yield return new ImageDimensionRange(ImageDimension.S, startS, sizeS);
			if (validR)
				yield return new ImageDimensionRange(ImageDimension.R, startR, sizeR);
			if (validI)
				yield return new ImageDimensionRange(ImageDimension.I, startI, sizeI);
			if (validH)
				yield return new ImageDimensionRange(ImageDimension.H, startH, sizeH);
			if (validB)
				yield return new ImageDimensionRange(ImageDimension.B, startB, sizeB);
			if (validV)
				yield return new ImageDimensionRange(ImageDimension.V, startV, sizeV);
			if (validM)
				yield return new ImageDimensionRange(ImageDimension.M, startM, sizeM);
		}

		#endregion

		#region IEnumerable Members

		/// <summary>
		/// Returns an enumerator that iterates through a collection.
		/// </summary>
		/// <returns>
		/// An <see cref="T:System.Collections.IEnumerator"></see> object that can be used to iterate through the collection.
		/// </returns>
		IEnumerator IEnumerable.GetEnumerator()
		{
			if (validX)
				yield return new ImageDimensionRange(ImageDimension.X, startX, sizeX);
			if (validY)
				yield return new ImageDimensionRange(ImageDimension.Y, startY, sizeY);
			if (validZ)
				yield return new ImageDimensionRange(ImageDimension.Z, startZ, sizeZ);
			if (validC)
				yield return new ImageDimensionRange(ImageDimension.C, startC, sizeC);
			if (validT)
				yield return new ImageDimensionRange(ImageDimension.T, startT, sizeT);
			if (validS)
				yield return new ImageDimensionRange(ImageDimension.S, startS, sizeS);
			if (validR)
				yield return new ImageDimensionRange(ImageDimension.R, startR, sizeR);
			if (validI)
				yield return new ImageDimensionRange(ImageDimension.I, startI, sizeI);
			if (validH)
				yield return new ImageDimensionRange(ImageDimension.H, startH, sizeH);
			if (validB)
				yield return new ImageDimensionRange(ImageDimension.B, startB, sizeB);
			if (validV)
				yield return new ImageDimensionRange(ImageDimension.V, startV, sizeV);
			if (validM)
				yield return new ImageDimensionRange(ImageDimension.M, startM, sizeM);
		}

		#endregion

		#region IXPersistable Members

		/// <summary>
		/// XML-Persistenz: Speichert die Informationen des Bild-Bereichs im XML.
		/// </summary>
		/// <param name="st">XMLStorage-Objekt, in dem gespeichert werden soll</param>
		public void SaveToXml(IXStorage st)
		{
			// Sizes of 1 or less are not written. LoadFromXml then restores size 1, so a saved
			// size 0 reads back as 1.
			if (validX)
			{
				st.SetAttributeValue("StartX", startX);

				if (sizeX > 1)
				{
					st.SetAttributeValue("SizeX", sizeX);
				}
			}

			if (validY)
			{
				st.SetAttributeValue("StartY", startY);

				if (sizeY > 1)
				{
					st.SetAttributeValue("SizeY", sizeY);
				}
			}

			if (validZ)
			{
				st.SetAttributeValue("StartZ", startZ);

				if (sizeZ > 1)
				{
					st.SetAttributeValue("SizeZ", sizeZ);
				}
			}

			if (validC)
			{
				st.SetAttributeValue("StartC", startC);

				if (sizeC > 1)
				{
					st.SetAttributeValue("SizeC", sizeC);
				}
			}

			if (validT)
			{
				st.SetAttributeValue("StartT", startT);

				if (sizeT > 1)
				{
					st.SetAttributeValue("SizeT", sizeT);
				}
			}

			if (validS)
			{
				st.SetAttributeValue("StartS", startS);

				if (sizeS > 1)
				{
					st.SetAttributeValue("SizeS", sizeS);
				}
			}

			if (validR)
			{
				st.SetAttributeValue("StartR", startR);

				if (sizeR > 1)
				{
					st.SetAttributeValue("SizeR", sizeR);
				}
			}


			if (validI)
			{
				st.SetAttributeValue("StartI", startI);

				if (sizeI > 1)
				{
					st.SetAttributeValue("SizeI", sizeI);
				}
			}

			if (validH)
			{
				st.SetAttributeValue("StartH", startH);

				if (sizeH > 1)
				{
					st.SetAttributeValue("SizeH", sizeH);
				}
			}

			if (validB)
			{
				st.SetAttributeValue("StartB", startB);

				if (sizeB > 1)
				{
					st.SetAttributeValue("SizeB", sizeB);
				}
			}

			if (validV)
			{
				st.SetAttributeValue("StartV", startV);

				if (sizeV > 1)
				{
					st.SetAttributeValue("SizeV", sizeV);
				}
			}

			if (validM)
			{
				st.SetAttributeValue("StartM", startM);

				if (sizeM > 1)
				{
					st.SetAttributeValue("SizeM", sizeM);
				}
			}
		}

		/// <summary>
		/// XML-Persistenz: Lädt die Informationen des Bild-Bereichs aus dem XML.
		/// </summary>
		/// <param name="st">XMLStorage-Objekt, aus dem geladen werden soll</param>
		public void LoadFromXml(IXStorage st)
		{
			// A frozen instance is left unchanged without an exception, unlike the property
			// setters.
			if (isReadOnly)
			{
				return;
			}

			// Clearing first means that a missing attribute leaves its dimension invalid with
			// start 0 and size 1. The fallback arguments below are therefore those defaults.
			Clear();

			if (st.HasAttribute("StartX"))
				StartX = st.GetAttributeValue("StartX", startX);

			if (st.HasAttribute("SizeX"))
				SizeX = st.GetAttributeValue("SizeX", sizeX);

			if (st.HasAttribute("StartY"))
				StartY = st.GetAttributeValue("StartY", startY);

			if (st.HasAttribute("SizeY"))
				SizeY = st.GetAttributeValue("SizeY", sizeY);

			if (st.HasAttribute("StartZ"))
				StartZ = st.GetAttributeValue("StartZ", startZ);

			if (st.HasAttribute("SizeZ"))
				SizeZ = st.GetAttributeValue("SizeZ", sizeZ);

			if (st.HasAttribute("StartC"))
				StartC = st.GetAttributeValue("StartC", startC);

			if (st.HasAttribute("SizeC"))
				SizeC = st.GetAttributeValue("SizeC", sizeC);

			if (st.HasAttribute("StartT"))
				StartT = st.GetAttributeValue("StartT", startT);

			if (st.HasAttribute("SizeT"))
				SizeT = st.GetAttributeValue("SizeT", sizeT);

			if (st.HasAttribute("StartS"))
				StartS = st.GetAttributeValue("StartS", startS);

			if (st.HasAttribute("SizeS"))
				SizeS = st.GetAttributeValue("SizeS", sizeS);

			if (st.HasAttribute("StartR"))
				StartR = st.GetAttributeValue("StartR", startR);

			if (st.HasAttribute("SizeR"))
				SizeR = st.GetAttributeValue("SizeR", sizeR);


			if (st.HasAttribute("StartI"))
				StartI = st.GetAttributeValue("StartI", startI);

			if (st.HasAttribute("SizeI"))
				SizeI = st.GetAttributeValue("SizeI", sizeI);

			if (st.HasAttribute("StartH"))
				StartH = st.GetAttributeValue("StartH", startH);

			if (st.HasAttribute("SizeH"))
				SizeH = st.GetAttributeValue("SizeH", sizeH);

			if (st.HasAttribute("StartB"))
				StartB = st.GetAttributeValue("StartB", startB);

			if (st.HasAttribute("SizeB"))
				SizeB = st.GetAttributeValue("SizeB", sizeB);

			if (st.HasAttribute("StartV"))
				StartV = st.GetAttributeValue("StartV", startV);

			if (st.HasAttribute("SizeV"))
				SizeV = st.GetAttributeValue("SizeV", sizeV);

			if (st.HasAttribute("StartM"))
				StartM = st.GetAttributeValue("StartM", startM);

			if (st.HasAttribute("SizeM"))
				SizeM = st.GetAttributeValue("SizeM", sizeM);
		}

		#endregion

		/// <summary>
		/// Marks dimensions as invalid when they hold only the default start 0 and size 1. X, Y and
		/// M are never changed because GetContainedDimensions(false) leaves them out.
		/// </summary>
		public void UpdateValidities()
		{
			bool
			isRO = this.isReadOnly;
			// Read-only is lifted only for the loop so that SetValid doesn't throw on a frozen
			// instance, and the saved state is restored afterwards.
			this.isReadOnly = false;

			var
			ar = GetContainedDimensions(false);
			foreach (var a in ar)
				if (GetStart(a) == 0 && GetSize(a) == 1)
					SetValid(a, false);

			this.isReadOnly = isRO;
		}

		private static void AppendSuffix(StringBuilder sb, char id, int start, int size)
		{
			if (size > 1)
			{
				// A size is written only when greater than 1, in the "letter start-size" form that
				// Parse reads back, such as "t5-10".
				sb.AppendFormat("{0}{1}-{2}", id, start, size);
			}
			else
			{
				sb.AppendFormat("{0}{1}", id, start);
			}
		}

		private static void AppendSuffix(StringBuilder sb, int maxNoOfDigits, char id, int start, int size)
		{
            // A count of 0 or less, which includes the -1 used when no callback is given, means no
            // zero padding.
            if (maxNoOfDigits <= 0)
            {
                AppendSuffix(sb, id, start, size);
            }
            else
            {
                // "D" plus the count gives zero-padded integers, so digits 3 turns start 3 size 12
                // into "z003-012". This keeps file names sorting in numeric order.
                var
                ts = "D" + maxNoOfDigits.ToString();
                if (size > 1)
                {
                    sb.AppendFormat("{0}{1}-{2}", id, start.ToString(ts), size.ToString(ts));
                }
                else
                {
                    sb.AppendFormat("{0}{1}", id, start.ToString(ts));
                }
            }
		}

		private static void ThrowInvalidAccessException()
		{
			throw new InvalidOperationException("Tried to modify frozen object");
		}

		/// <summary>
		/// Start, size and valid flags are DataMembers and make up the data contract, so renaming
		/// them changes the stored form.
		/// </summary>
		[DataMember] private bool validX  = false;
		[DataMember] private bool validY  = false;
		[DataMember] private bool validZ  = false;
		[DataMember] private bool validC  = false;
		[DataMember] private bool validT  = false;
		[DataMember] private bool validS  = false;
		[DataMember] private bool validR  = false;
        [DataMember] private bool validH  = false;
        [DataMember] private bool validB  = false;
		[DataMember] private bool validM  = false;
        [DataMember] private bool validV  = false;
        [DataMember] private bool validI  = false;

		[DataMember] private int startX = 0;
		[DataMember] private int sizeX  = 1;

		[DataMember] private int startY = 0;
		[DataMember] private int sizeY  = 1;

		[DataMember] private int startC = 0;
		[DataMember] private int sizeC  = 1;

		[DataMember] private int startZ = 0;
		[DataMember] private int sizeZ  = 1;

		[DataMember] private int startT = 0;
		[DataMember] private int sizeT  = 1;

		[DataMember] private int startS = 0;
		[DataMember] private int sizeS  = 1;

		[DataMember] private int startR = 0;
		[DataMember] private int sizeR  = 1;

        [DataMember] private int startI = 0;
        [DataMember] private int sizeI = 1;

		[DataMember] private int startH = 0;
		[DataMember] private int sizeH  = 1;

        [DataMember] private int startB = 0;
        [DataMember] private int sizeB = 1;

		[DataMember] private int startM = 0;
		[DataMember] private int sizeM  = 1;

        [DataMember] private int startV = 0;
        [DataMember] private int sizeV  = 1;
		
		/// <summary>
		/// This flag has no DataMember, so it isn't part of the data contract and a deserialized
		/// instance is writable.
		/// </summary>
		private bool isReadOnly = false;

		
	}
}
