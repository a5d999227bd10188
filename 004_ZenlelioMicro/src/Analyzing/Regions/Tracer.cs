/*
 * Keeps the settings of one tracing run and the state of the region being reported, and provides
 * the arc machinery that subclasses use to build region outlines. Each subclass implements the
 * Trace overloads and, while scanning, calls CreateArc, the ExtendArc methods and ConcatArc. An
 * arc is a pair of pearls that point to each other through Compl and share one linked list of
 * crack codes. When both ends of the same arc meet, OutRegion computes the area from the codes. If
 * the area reaches MinArea, OutRegion fills the Cur* fields and calls OutRegionCallback, then
 * clears the fields again. Children are kept as circular lists of labels attached to pearls.
 */
using System;

using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Analyzing.Regions
{
	/// <summary>
	/// ASGs/TMetaphor/base/classes/Contur/src/Contur.h
	/// </summary>
	internal abstract class TracerBase : ITracerBase
	{
		/// <summary>
		/// The defaults are 8-connectivity, background tracing on, and a callback that does
		/// nothing, so a new tracer can run before any of them is set.
		/// </summary>
		protected TracerBase()
		{
			connectivity8 = true;
			traceBackground = true;
			this.OutRegionCallback = new OutRegionCallback(CallbackDefault);
		}

		/// <summary>
		/// Each overload is implemented by a subclass for its own input form and drives the arc and
		/// output methods below.
		/// </summary>
		public abstract int Trace(ImageAccessor maskImage);

		public abstract int Trace(Image2d image);

		public abstract int Trace(Image2d image, Image2d image2, Image2d image3);

		public abstract int Trace(Chord[] chords);

		public abstract int Trace(Regions2d regions);

		public abstract int Trace(ChordHarp chordharp);

		/// <summary>
		/// Called with this tracer once for each region that passes the area and mean checks, and
		/// once for each background report; it reads the region through the Cur* members and the
		/// GetCurrent* methods.
		/// </summary>
		public OutRegionCallback OutRegionCallback { get; set; }

		//
		// (public) for regions
		// 
		public TracerCrack CurCracks { get; set; }

		public int CurCrackCount
		{
			get { return curCrackCount; }
			set { curCrackCount = value; }
		}

		public TracerChild CurChildren { get; set; }

		public int CurChildrenCount
		{
			get { return curChildrenCount; }
			set { curChildrenCount = value; }
		}

		/// <summary>
		/// Returns 0 and reads nothing, so tracing with the default callback only walks the
		/// outlines.
		/// </summary>
		public static int CallbackDefault(TracerBase tracer)
		{
			return 0;
		}

		public void SetOutRegionCallback(OutRegionCallback callback)
		{
			this.OutRegionCallback = callback;
		}

		//
		// params
		//
		private double thresholdLow;
		public double ThresholdLow
		{
			get { return thresholdLow; }
			set { thresholdLow = value; }
		}

		private double thresholdLow2;
		public double ThresholdLow2
		{
			get { return thresholdLow2; }
			set { thresholdLow2 = value; }
		}

		private double thresholdLow3;
		public double ThresholdLow3
		{
			get { return thresholdLow3; }
			set { thresholdLow3 = value; }
		}

		private double thresholdHigh;
		public double ThresholdHigh
		{
			get { return thresholdHigh; }
			set { thresholdHigh = value; }
		}

		private double thresholdHigh2;
		public double ThresholdHigh2
		{
			get { return thresholdHigh2; }
			set { thresholdHigh2 = value; }
		}

		private double thresholdHigh3;
		public double ThresholdHigh3
		{
			get { return thresholdHigh3; }
			set { thresholdHigh3 = value; }
		}
		/// <summary>
		/// OutRegion compares this with the absolute area it computes; a region passes when area
		/// &gt;= MinArea, so 0 lets every region through.
		/// </summary>
		private long minArea;
		public long MinArea
		{
			get { return minArea; }
			set { minArea = value; }
		}

		/// <summary>
		/// region grouping mode (true - 8-connectivity, false - 4-connectivity)
		/// </summary>
		private bool connectivity8;
		public bool Connectivity8
		{
			get { return connectivity8; }
			set { connectivity8 = value; }
		}

		/// <summary>
		/// background trace mode
		/// </summary>
		private bool traceBackground;
		public bool TraceBackground
		{
			get { return traceBackground; }
			set { traceBackground = value; }
		}

		/// <summary>
		/// area of current region to output (or 0 if current callback is for background)
		/// </summary>
		private int currentArea;
		public int CurrentArea
		{
			get { return currentArea; }
			set { currentArea = value; }
		}

		/// <summary>
		/// label of current region to output.
		/// </summary>
		private int currentLabel;
		public int CurrentLabel
		{
			get { return currentLabel; }
			set { currentLabel = value; }
		}

		/// <summary>
		/// id of current region to output.
		/// </summary>
		private int currentID;
		public int CurrentID
		{
			get { return currentID; }
			set { currentID = value; }
		}


		/// <summary>
		/// curcx, curcy: координаты текущего пиксела контура(в пикселах)
		/// curxl: координата "правого" пиксела текущей строки выделяемой группы
		/// </summary>
		private int curx;
		/// <summary>
		/// FrameCheck uses CurrentStartX and CurrentStartY as the pixel where its walk along the
		/// outline begins.
		/// </summary>
		public int CurrentStartX
		{
			get { return curx; }
			set { curx = value; }
		}

		private int cury;
		public int CurrentStartY
		{
			get { return cury; }
			set { cury = value; }
		}


		/// <summary>
		/// area border touching mode (true - touching OR including measured frame border)
		/// </summary>
		private bool touchingFrameBorder;
		public bool TouchingFrameBorder
		{
			get { return touchingFrameBorder; }
			set { touchingFrameBorder = value; }
		}

		/// <summary>
		/// mode: whole area inside measured frame
		/// </summary>
		private bool isInsideFrame;
		public bool IsInsideFrame
		{
			get { return isInsideFrame; }
			set { isInsideFrame = value; }
		}

		/// <summary>
		/// area border touching mode (true - touching tile borders)
		/// </summary>
		private bool touchingTileBorder;
		public bool TouchingTileBorder
		{
			get { return touchingTileBorder; }
			set { touchingTileBorder = value; }
		}

		/// <summary>
		/// region type
		/// </summary>
		private ContourType contourType;
		public ContourType ContourType
		{
			get { return contourType; }
			set { contourType = value; }
		}


		private bool neighborW;
		public bool NeighborW
		{
			get { return neighborW; }
			set { neighborW = value; }
		}

		private bool neighborE;
		public bool NeighborE
		{
			get { return neighborE; }
			set { neighborE = value; }
		}

		private bool neighborN;
		public bool NeighborN
		{
			get { return neighborN; }
			set { neighborN = value; }
		}

		private bool neighborS;
		public bool NeighborS
		{
			get { return neighborS; }
			set { neighborS = value; }
		}

		private bool hasNeighbors;
		public bool HasNeighbors
		{
			get { return hasNeighbors; }
			set { hasNeighbors = value; }
		}

		private MeasureFrame measureFrame;
		public MeasureFrame MeasureFrame
		{
			get { return measureFrame; }
			set
			{
				measureFrame = value;

				// The four flags are taken from the bit flags of the frame's Neighbors; setting
				// null keeps the flags from the previous frame.
				if (measureFrame != null)
				{
					TileNeighborCodes nb = measureFrame.Neighbors;

					neighborW = (nb & TileNeighborCodes.W) != 0;
					neighborE = (nb & TileNeighborCodes.E) != 0;
					neighborN = (nb & TileNeighborCodes.N) != 0;
					neighborS = (nb & TileNeighborCodes.S) != 0;
					hasNeighbors = nb != 0;
				}
			}
		}

		/// <summary>
		/// The base class reports zero for every sum, minimum and maximum; subclasses that gather
		/// pixel statistics override these.
		/// </summary>
		public virtual void GetSum0(out long val)
		{
			val = 0;
		}
		public virtual void GetSum1(out long val)
		{
			val = 0;
		}
		public virtual void GetSum2(out long val)
		{
			val = 0;
		}
		public virtual void GetMin(out ushort val)
		{
			val = 0;
		}
		public virtual void GetMax(out ushort val)
		{
			val = 0;
		}

		public virtual void GetSum1(out long valR, out long valG, out long valB)
		{
			valR = valG = valB = 0;
		}
		public virtual void GetSum2(out long valR, out long valG, out long valB)
		{
			valR = valG = valB = 0;
		}
		public virtual void GetMin(out ushort valR, out ushort valG, out ushort valB)
		{
			valR = valG = valB = 0;
		}
		public virtual void GetMax(out ushort valR, out ushort valG, out ushort valB)
		{
			valR = valG = valB = 0;
		}

		/// <summary>
		/// извлечение текущего контура из рабочей памяти
		/// Двухбитовые коды хранятся в 8-битовом коде, который организован
		/// в обратном порядке, т.е. первый пиксел j8_code[0] = u8_code/64
		/// На выходе функции "cracks" указывает на первый байт 8-битного кода;
		/// "crackcount" содержит полное количество пикселов контура;
		/// полное количество байт равно ("crackcount"+3)/4
		/// 
		/// curcode = 0, 1, 2, 3 соответствует East, North, West, South
		/// </summary>
		/// <param name="cracks"></param>
		/// <param name="crackCount"></param>
		public void GetCurrentCracks(out CrackCode[] cracks, out int crackCount)
		{
			// Copies the codes into an array one element longer than the count and ends it with
			// 255 as a marker, so for 3 cracks the array holds 4 entries; it reads CurCrackCount
			// list nodes, so it only works while the callback is running.
			int count = this.curCrackCount;
			cracks = new CrackCode[count + 1];
			TracerCrack cr = this.CurCracks;
			int index = 0;
			while (count-- != 0)
			{
				cracks[index++] = cr.code;
				cr = cr.next;
			}
			cracks[index] = Region2d.CrackEnd;	// end mark
			crackCount = this.curCrackCount;
		}

		/// <summary>
		/// извлечение текущего контура из рабочей памяти
		/// Двухбитовые коды хранятся в 8-битовом коде, который организован
		/// в обратном порядке, т.е. первый пиксел j8_code[0] = u8_code/64
		/// На выходе функции "cracks" указывает на первый байт 8-битного кода;
		/// "crackcount" содержит полное количество пикселов контура;
		/// полное количество байт равно ("crackcount"+3)/4
		/// 
		/// curcode = 0, 1, 2, 3 соответствует East, North, West, South
		/// </summary>
		/// <param name="cracks"></param>
		/// <param name="crackCount"></param>
		public void GetCurrentCracks(out ushort[] cracks, out int crackCount)
		{
			// Packs 8 two-bit codes into each ushort, with the first code in the lowest two bits;
			// for 10 cracks, len = 1 and rem = 2, so the array has 2 entries and the second one
			// holds codes 9 and 10 in bits 0-3.
			int len = this.curCrackCount / 8;
			int rem = this.curCrackCount % 8;
			cracks = new ushort[rem != 0 ? len + 1 : len];
			TracerCrack cr = this.CurCracks;
			int index = 0;
			int c8;
			while (len-- != 0)
			{
				c8 = (Byte)cr.code;
				cr = cr.next;
				c8 |= (Byte)cr.code << 2;
				cr = cr.next;
				c8 |= (Byte)cr.code << 4;
				cr = cr.next;
				c8 |= (Byte)cr.code << 6;
				cr = cr.next;
				c8 |= (Byte)cr.code << 8;
				cr = cr.next;
				c8 |= (Byte)cr.code << 10;
				cr = cr.next;
				c8 |= (Byte)cr.code << 12;
				cr = cr.next;
				c8 |= (Byte)cr.code << 14;
				cr = cr.next;
				cracks[index++] = (ushort)c8;
			}
			// The last partial word fills from bit 0 upward, and its unused high bits stay zero.
			if (rem != 0)
			{
				c8 = 0;
				int offset = 0;
				while (rem-- != 0)
				{
					c8 |= (Byte)cr.code << offset;
					cr = cr.next;
					offset += 2;
				}
				cracks[index] = (ushort)c8;
			}
			crackCount = this.curCrackCount;
		}

		/// <summary>
		/// извлечение текущего контура из рабочей памяти
		/// Двухбитовые коды хранятся в 16-битовом коде, который организован
		/// в обратном порядке, т.е. первый пиксел j16_code[0] = u16_code/4
		/// На выходе функции "cracks" указывает на первый "слог" 16-битового кода;
		/// "crackCount" содержит полное количество пикселов контура;
		/// полное количество "слогов" равно ("crackCount"+15)/16
		/// после обработки "слога" следует сдвинуть его на два бита вправо
		/// </summary>
		/// <param name="code16"></param>
		/// <param name="crackCount"></param>
		/// <returns></returns>
		internal bool GetCurrentCracks16(out UInt32 code16, out int crackCount)
		{
			// Fits at most 16 two-bit codes into 32 bits, so a longer outline returns false with
			// code16 = 0.
			crackCount = this.curCrackCount;
			if (16 < crackCount)
			{
				code16 = 0;
				return false;
			}
			// Fewer than 4 codes count as success with an empty code.
			if (crackCount < 4)
			{
				code16 = 0;
				return true;
			}
			// The first four codes always go into bits 0-7; the switch adds codes only for counts
			// 6, 8, 10, 12, 14 and 16, so any other count keeps just these four.
			TracerCrack cr = this.CurCracks;
			UInt32 c16 = (byte)cr.code;
			cr = cr.next;
			c16 |= (UInt32)cr.code << 2;
			cr = cr.next;
			c16 |= (UInt32)cr.code << 4;
			cr = cr.next;
			c16 |= (UInt32)cr.code << 6;
			cr = cr.next;
			// For 6 cracks, codes 5 and 6 land in bits 8-11; for 16 cracks, the last code lands in
			// bits 30-31.
			switch (crackCount)
			{
				case 6:
					c16 |= (UInt32)cr.code << 8;
					cr = cr.next;
					c16 |= (UInt32)cr.code << 10;
					cr = cr.next;
					break;
				case 8:
					c16 |= (UInt32)cr.code << 8;
					cr = cr.next;
					c16 |= (UInt32)cr.code << 10;
					cr = cr.next;
					c16 |= (UInt32)cr.code << 12;
					cr = cr.next;
					c16 |= (UInt32)cr.code << 14;
					cr = cr.next;
					break;
				case 10:
					c16 |= (UInt32)cr.code << 8;
					cr = cr.next;
					c16 |= (UInt32)cr.code << 10;
					cr = cr.next;
					c16 |= (UInt32)cr.code << 12;
					cr = cr.next;
					c16 |= (UInt32)cr.code << 14;
					cr = cr.next;
					c16 |= (UInt32)cr.code << 16;
					cr = cr.next;
					c16 |= (UInt32)cr.code << 18;
					cr = cr.next;
					break;
				case 12:
					c16 |= (UInt32)cr.code << 8;
					cr = cr.next;
					c16 |= (UInt32)cr.code << 10;
					cr = cr.next;
					c16 |= (UInt32)cr.code << 12;
					cr = cr.next;
					c16 |= (UInt32)cr.code << 14;
					cr = cr.next;
					c16 |= (UInt32)cr.code << 16;
					cr = cr.next;
					c16 |= (UInt32)cr.code << 18;
					cr = cr.next;
					c16 |= (UInt32)cr.code << 20;
					cr = cr.next;
					c16 |= (UInt32)cr.code << 22;
					cr = cr.next;
					break;
				case 14:
					c16 |= (UInt32)cr.code << 8;
					cr = cr.next;
					c16 |= (UInt32)cr.code << 10;
					cr = cr.next;
					c16 |= (UInt32)cr.code << 12;
					cr = cr.next;
					c16 |= (UInt32)cr.code << 14;
					cr = cr.next;
					c16 |= (UInt32)cr.code << 16;
					cr = cr.next;
					c16 |= (UInt32)cr.code << 18;
					cr = cr.next;
					c16 |= (UInt32)cr.code << 20;
					cr = cr.next;
					c16 |= (UInt32)cr.code << 22;
					cr = cr.next;
					c16 |= (UInt32)cr.code << 24;
					cr = cr.next;
					c16 |= (UInt32)cr.code << 26;
					cr = cr.next;
					break;
				case 16:
					c16 |= (UInt32)cr.code << 8;
					cr = cr.next;
					c16 |= (UInt32)cr.code << 10;
					cr = cr.next;
					c16 |= (UInt32)cr.code << 12;
					cr = cr.next;
					c16 |= (UInt32)cr.code << 14;
					cr = cr.next;
					c16 |= (UInt32)cr.code << 16;
					cr = cr.next;
					c16 |= (UInt32)cr.code << 18;
					cr = cr.next;
					c16 |= (UInt32)cr.code << 20;
					cr = cr.next;
					c16 |= (UInt32)cr.code << 22;
					cr = cr.next;
					c16 |= (UInt32)cr.code << 24;
					cr = cr.next;
					c16 |= (UInt32)cr.code << 26;
					cr = cr.next;
					c16 |= (UInt32)cr.code << 28;
					cr = cr.next;
					c16 |= (UInt32)cr.code << 30;
					cr = cr.next;
					break;
			}
			code16 = c16;
			return true;
		}

		/// <summary>
		/// извлечение текущего множества детей из рабочей памяти
		/// На выходе функции "сhildren" указывают на первый ребенок;
		/// сhildrencount содержит полное количество детей.
		/// </summary>
		/// <param name="children"></param>
		/// <param name="childrenCount"></param>
		public void GetCurrentChildren(out int[] children, out int childrenCount)
		{
			// Copies the labels by following next from CurChildren; because the list is circular,
			// the count, not a null, ends the walk.
			childrenCount = this.curChildrenCount;
			children = new int[childrenCount];
			TracerChild ch = this.CurChildren;
			for (int i = 0; i < childrenCount; i++)
			{
				children[i] = ch.label;
				ch = ch.next;
			}
		}

		//
		// fields
		//
		/// <summary>
		/// children count of current region
		/// </summary>
		private int curChildrenCount;

		/// <summary>
		/// crackcount of current region
		/// </summary>
		private int curCrackCount;
	}

	/// <summary>
	/// Трассировка командами
	/// </summary>
	/// <typeparam name="TPearl"></typeparam>
	/// 
	/// <remarks>
	/// Tracer это трассировщик. Написан в расчете на C++ с шаблонами. В коллекционере теперь нет шаблонов, поэтому
	/// трассеру понадобялись внутрение классы.
	/// Кроме того, есть возможность вызывать библиотечный метод трассировщика, в котором нет данных,
	/// необходимых для колекционера.
	/// На паре Tracer.Trace и MeasureCollecter.Trace явно не работоспособна сугубо из за наличия в коллекционере
	/// методов GetSums и GetMeans. Можно было конечно найти возможность утащить эти карактеристики в трассировщик, но лучше
	/// разобрать еще раз код и трассировщика и коллекционера. Прозреваются возможности для ускорения вычислений. Точнее говоря,
	/// код местами можно допилить до ума и сразу будет ощутимый эффек
	/// </remarks>
	internal abstract class Tracer<TPearl> : TracerBase where TPearl : TracerPearl, new()
	{
		protected TPearl FreePearls { get; set; }

		protected TracerCrack FreeCracks { get; set; }

		protected TracerChild FreeChildren { get; set; }

		/// <summary>
		/// Creates a new object on every call; the Put methods below have empty bodies, so released
		/// pearls, cracks and children are not reused.
		/// </summary>
		protected TPearl GetPearl()
		{
			return new TPearl();
		}

		protected void PutPearl(TracerPearl pearl)
		{
		}

		protected TracerCrack GetCrack()
		{
			return new TracerCrack();
		}

		protected void PutCracks(TracerCrack firstcrack, TracerCrack lastcrack)
		{
		}

		protected TracerChild GetChild()
		{
			return new TracerChild();
		}

		protected void PutChildren(TracerChild lastchild)
		{
		}

		/// <summary>
		/// координата контура в строке с номером "curcy - curcres"
		/// </summary>
		protected int Curxl { get; set; }

		protected TracerPearl CurPearl { get; set; }

		protected TracerPearl CurOutRegionPearl { get; set; }

		/// <summary>
		/// Inserts two new pearls right after CurPearl (CurPearl -&gt; pearl1 -&gt; pearl2 -&gt;
		/// old next) and makes them each other's Compl. Both point at the same single crack, which
		/// is therefore both the head and the tail of the new arc's code list.
		/// </summary>
		protected void CreateArc(CrackCode code)
		{
			TPearl pearl1 = this.GetPearl();
			TPearl pearl2 = this.GetPearl();
			TPearl pearl = pearl2;
			pearl1.Next = pearl2;
			pearl.Next = this.CurPearl.Next;
			this.CurPearl.Next = pearl1;
			pearl1.Compl = pearl;
			pearl.Compl = pearl1;
			TracerCrack cr = this.GetCrack();
			cr.code = code;
			cr.next = null;
			TracerCrack cr2 = cr;
			TracerCrack cr1 = cr2;
			pearl1.Cracks = cr2;
			pearl.Cracks = cr1;
		}

		/// <summary>
		/// добавление кода "ARC_TL" к текущему коду
		/// стоимость операции - два такта
		/// </summary>
		/// <param name="pearl"></param>
		protected void ExtendArcTL(TracerPearl pearl)
		{
			// Adds a W code in front of the list by replacing pearl.Cracks with the new node, so
			// pearl must be the pearl that holds the head of the list.
			TracerCrack cr = this.GetCrack();
			cr.code = CrackCode.W;
			cr.next = pearl.Cracks;
			pearl.Cracks = cr;
		}

		/// <summary>
		/// добавление кода "ARC_HR" в конец текущего кода
		/// стоимость операции - три такта
		/// </summary>
		/// <param name="pearl"></param>
		protected void ExtendArcHR(TracerPearl pearl)
		{
			// Links an E code after pearl.Cracks and moves pearl.Cracks to the new node, so pearl
			// must be the pearl that holds the tail.
			TracerCrack cr = this.GetCrack();
			cr.code = CrackCode.E;
			cr.next = null;
			pearl.Cracks.next = cr;
			pearl.Cracks = cr;
		}

		/// <summary>
		/// добавление кода "ARC_HD" в конец текущего кода
		/// стоимость операции - три такта
		/// </summary>
		/// <param name="pearl"></param>
		protected void ExtendArcHD(TracerPearl pearl)
		{
			// Adds an S code at the tail in the same way as ExtendArcHR.
			TracerCrack cr = this.GetCrack();
			cr.code = CrackCode.S;
			cr.next = null;
			pearl.Cracks.next = cr;
			pearl.Cracks = cr;
		}

		/// <summary>
		/// добавление кода "ARC_TU" к текущему коду
		/// стоимость операции - два такта
		/// </summary>
		/// <param name="pearl"></param>
		protected void ExtendArcTU(TracerPearl pearl)
		{
			// Adds an N code at the head in the same way as ExtendArcTL.
			TracerCrack cr = this.GetCrack();
			cr.code = CrackCode.N;
			cr.next = pearl.Cracks;
			pearl.Cracks = cr;
		}

		/// <summary>
		/// Непонятная функция. Добавляет номер в список детей
		/// </summary>
		/// <param name="label"></param>
		/// <param name="pearl"></param>
		protected void AddChild(int label, TracerPearl pearl)
		{
			// Keeps the children in a circular list whose anchor, pearl.Children, stays on the
			// first node added, while each new node goes right after it. Adding A, B and C gives A
			// -> C -> B -> A.
			TracerChild ch = this.GetChild();
			ch.label = label;
			if (null == pearl.Children)
			{
				pearl.Children = ch.next = ch;
			}
			else
			{
				ch.next = pearl.Children.next;
				pearl.Children.next = ch;
			}
		}

		/// <summary>
		/// Не понятная функция
		/// </summary>
		/// <param name="srcPearl"></param>
		/// <param name="dstPearl"></param>
		protected void PassChildren(TracerPearl srcPearl, TracerPearl dstPearl)
		{
			// Joins two circular lists into one ring by swapping the next links of their anchors;
			// dstPearl ends up with the combined ring, and srcPearl.Children still points at a
			// node inside it.
			if (null == srcPearl.Children)
			{
				return;
			}
			if (null == dstPearl.Children)
			{
				dstPearl.Children = srcPearl.Children;
			}
			else
			{
				TracerChild ch = dstPearl.Children.next;
				dstPearl.Children.next = srcPearl.Children.next;
				srcPearl.Children.next = ch;
			}
		}

		protected virtual void ConcatArc(ContourType type, TracerPearl pearl)
		{
			// Expects pearl to be followed by pearl1 and pearl2, the two arc ends that are
			// meeting.
			TPearl pearl1 = (TPearl)pearl.Next;
			TPearl pearl2 = (TPearl)pearl1.Next;
			// If the two ends belong to the same arc, the outline is closed and the region is
			// reported.
			if (pearl1.Compl == pearl2)
			{
				//
				// contour is closing
				//
				this.PassChildren(pearl2, pearl);
				// OutRegion reads pearl.Next, so pearl1 and pearl2 must still be in the chain
				// here; they are unlinked only afterwards.
				this.OutRegion(type, pearl);
			}
			else
			{
				// Otherwise the two arcs are joined into one. Their far ends become each other's
				// Compl, and the crack lists are linked in an order that depends on whether the
				// contour is a hole (internal contour).
				TPearl tpearl1 = (TPearl)pearl1.Compl;
				TPearl tpearl2 = (TPearl)pearl2.Compl;
				tpearl1.Compl = tpearl2;
				tpearl2.Compl = tpearl1;
				if (type == ContourType.Hole)
				{
					pearl1.Cracks.next = pearl2.Cracks;
				}
				else
				{
					pearl2.Cracks.next = pearl1.Cracks;
				}
				// The children on the ends that are joining move to the far ends that stay, so no
				// labels are lost when the arcs merge.
				this.PassChildren(pearl1, tpearl2);
				this.PassChildren(pearl2, tpearl1);
			}
			// Removes pearl1 and pearl2 from the chain in every case.
			pearl.Next = pearl2.Next;
			//
			// return pearls
			//
			this.PutPearl(pearl1);
			this.PutPearl(pearl2);
		}

		protected virtual void OutRegionCB()
		{
		}

		protected virtual void OutBackground()
		{
			// Reports CurPearl's children with CurrentID = 0 and no cracks. Starting from ch2.next
			// makes the callback see the most recently added child first.
			int count = 0;
			//
			// извлечь детей
			//
			TracerChild ch1 = this.CurPearl.Children;
			if (null != ch1)
			{
				TracerChild ch2 = ch1;
				do
				{
					count++;
					ch2 = ch2.next;
				} while (ch1 != ch2);
				ch1 = ch2.next;
				this.PutChildren(ch2);
			}
			this.CurrentID = 0;
			this.CurCracks = null;
			this.CurCrackCount = 0;
			this.CurChildren = ch1;
			this.CurChildrenCount = count;
			this.OutRegionCallback(this);
			this.CurCracks = null;
			this.CurCrackCount = 0;
			this.CurChildren = null;
			this.CurChildrenCount = 0;
			// After the callback, label 0 is recorded as a child of CurPearl.
			this.AddChild(0, this.CurPearl);
		}

		protected virtual void OutRegion(ContourType curContourType, TracerPearl pearl)
		{
			// For a hole (internal) contour the crack list starts at the pearl after bounds; otherwise
			// it starts at bounds itself.
			TracerPearl bounds = pearl.Next;
			TracerCrack firstcrack;
			if (curContourType == ContourType.Hole)
			{
				firstcrack = bounds.Next.Cracks;
			}
			else
			{
				firstcrack = bounds.Cracks;
			}
			TracerCrack cr = firstcrack;
			int i = 0;
			//
			// count "area" and "length"
			//
			int area = 0;
			int length = 0;
			int crackCount = 0;
			TracerCrack crnext;
			// Traces the outline to get its area. i is the horizontal offset (E +1, W -1), and
			// each N or S step subtracts or adds it. For one pixel traced as E, N, W, S this gives
			// -1, and the absolute value is 1.
			for (crnext = firstcrack; null != crnext; crnext = crnext.next)
			{
				switch (crnext.code)
				{
					case CrackCode.E:
						i++;
						break;
					case CrackCode.N:
						length -= i;
						break;
					case CrackCode.W:
						i--;
						break;
					case CrackCode.S:
						length += i;
						break;
				}
				crackCount++;
				cr = crnext;
			}
			// The sign depends on the direction of the trace, so only the absolute value is used
			// as the area.
			if (0 > length)
			{
				length = -length;
			}
			bool filter = length >= this.MinArea;
			//
			// return cracks
			//
			this.PutCracks(firstcrack, cr);
			//
			// извлечь детей
			//
			TracerChild ch1 = bounds.Children;
			// ContourType is set before the checks, so it also changes for regions that are not
			// reported.
			this.ContourType = curContourType;
			// IsValidMean lets a subclass reject a region for reasons other than its size.
			if (filter && IsValidMean)
			{
				int countChildren = 0;
				//
				// извлечь детей
				//
				if (null != ch1)
				{
					// Counts the ring of children; the loop ends back at ch1, and ch1 then moves
					// to ch1.next so that the list handed out starts after the anchor.
					TracerChild ch2 = ch1;
					do
					{
						countChildren++;
						ch2 = ch2.next;
					} while (ch1 != ch2);
					ch1 = ch2.next;
					this.PutChildren(ch2);
				}
				// Reported regions get IDs 1, 2, 3 and so on in the order they close;
				// OutBackground sets the ID back to 0.
				this.CurrentID += 1;
				this.CurrentArea = length;
				this.CurCracks = firstcrack;
				this.CurCrackCount = crackCount;
				this.CurChildren = ch1;
				this.CurChildrenCount = countChildren;
				this.CurOutRegionPearl = pearl;
				// OutRegionCB runs before the public callback, so a subclass can prepare its
				// statistics for the callback to read.
				this.OutRegionCB();
				this.OutRegionCallback(this);
				// The crack and child references are cleared after the callback, so the callback
				// must copy anything it needs while it is running.
				this.CurCracks = null;
				this.CurCrackCount = 0;
				this.CurChildren = null;
				this.CurChildrenCount = 0;
			}
			else
			{
				//
				// free children
				//
				if (bounds.Children != null)
				{
					this.PutChildren(bounds.Children);
				}
			}
		}

		/// <summary>
		/// Always true in the base class; subclasses override it to add their own check.
		/// </summary>
		protected virtual bool IsValidMean
		{
			get
			{
				return true;
			}
		}

		private bool FrameCheck(TracerCrack cracks)
		{
			// Walks the crack list from CurrentStartX and CurrentStartY and moves the point for
			// each pair of consecutive codes.
			TracerCrack cr = cracks;
			int x = this.CurrentStartX;
			int y = this.CurrentStartY;
			CrackCode curCode = cr.code;
			cr = cr.next;
			CrackCode prevCode = curCode;
			// The walk starts only when the first code is N (step -1, -1) or W (step -1, 0); any
			// other first code returns at once.
			switch (prevCode)
			{
				case CrackCode.N:
					x--;
					y--;
					break;
				case CrackCode.W:
					x--;
					break;
				default:
					return true;
			}
			//
			// Собственно проверка
			//
			while (null != cr)
			{
				curCode = cr.code;
				// Combines the current code and the previous one into a 4-bit pair code (current
				// << 2 | previous). This assumes each code fits in two bits; pairs that are not
				// listed leave x and y unchanged.
				CrackCode2 curPrev = (CrackCode2)((byte)curCode << 2 | (byte)prevCode);
				prevCode = curCode;
				cr = cr.next;
				switch (curPrev)
				{
					case CrackCode2.EE:
						x++;
						break;
					case CrackCode2.NE:
						x++;
						y--;
						break;
					case CrackCode2.NN:
						y--;
						break;
					case CrackCode2.WN:
						x--;
						y--;
						break;
					case CrackCode2.WW:
						x--;
						break;
					case CrackCode2.SW:
						x--;
						y++;
						break;
					case CrackCode2.SS:
						y++;
						break;
					case CrackCode2.ES:
						x++;
						y++;
						break;
				}
			}
			// Every path returns true.
			return true;
		}
	}
}
