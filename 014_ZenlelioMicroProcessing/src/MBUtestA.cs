/*
 * Runs a morphological operation over tiled 2D images by driving the framework's tile executor one
 * or more times. ExecuteImageAccessor2dArray first asks for the whole operation in a single call.
 * GetBorder2d, which the framework calls during each run, reads prepareBorderRequest to choose the
 * tile border and effectiveCount. When the needed border exceeds MaximalBorderSize, the remaining
 * counts run as repeated leaps that swap roles between the output and temporary images, and
 * remainingCounts tracks what is still owed. Execute2d hands each tile to a new MBUtestA2d that
 * shares one ReturnState. Because all of this state lives in fields, effectiveOperation,
 * prepareBorderRequest and remainingCounts must be set before every base call.
 */
using System;
using System.Linq;
using Zenlelio.Micro;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Processing.Primitives;


namespace Zenlelio.Micro.Processing
{
public class MBUtestA : ImageProcessingFunction
{
	/// <summary>
	/// Defaults to one ball erosion. tileSel is still 0 here, so the tile is 10000 pixels with one
	/// thread. The metadata shows the structure element as a list and limits Count to a range from
	/// 1 to 1000.
	/// </summary>
	public MBUtestA() : base()
	{
		this.Operation = "Erode";
		this.Count = 1;
		this.StructureElement = StructureElement.Ball;
		
		SetTileSizeAndThreadCount(tileSel);
		
		this.TileMode	= Image2dTileMode.TilesTouchingAtEdgeCenters;
		this.BlockMode	= Image3dTileMode.CubesTouchingAtFaceCenters;
		
		MetadataListItemCollection structElements; 
		structElements = MetadataListItemCollection.ForEnum(typeof(StructureElement), "MorphologyElements"); 
		this.Metadata.Add(new FunctionPropertyMetadata("StructureElement", structElements, 
				this.StructureElement, ShowAllMode.ShowNever));
		
		this.Metadata.Add(new FunctionPropertyMetadata("Count", new RangeMetadata(1, 1000, 1)));
	}


	/// <summary>
	/// Tells PrepareMorphologyExecution2d how to size the border on the next framework call.
	/// NoBorder is used by Copy and Subtract. TakeAsIs keeps a requestedBorder2d that the caller
	/// set. FirstTrial tries the whole operation in one pass and otherwise starts the first leap.
	/// LeapTrial sizes another leap from remainingCounts.
	/// </summary>
	enum PrepareBorderRequest
	{
		NoBorder,
		TakeAsIs,
		FirstTrial,
		LeapTrial,
	}
	
	/// <summary>
	/// The same object is handed to every tile primitive in Execute2d, so results reported by the
	/// tiles collect here; it is cleared at the start of each run.
	/// </summary>
	internal MorphologyReturnState ReturnState
	{
		get{return returnState;}
		set{returnState = value;}
	}	
	MorphologyReturnState returnState = new MorphologyReturnState();
	
	/// <summary>
	/// A nonzero OperationSelect runs the selected test operation in a single framework call with
	/// no border. Otherwise the method makes one trial call and then, if counts remain, runs the
	/// leaps.
	/// </summary>
	protected override void ExecuteImageAccessor2dArray(ImageAccessor[] argInputImageAccessorArray, ImageAccessor[] argOutputImageAccessorArray)
	{	if (this.operationSelect != 0)
		{	this.effectiveOperation = this.Operation;
			this.effectiveBinary	= this.Binary;
			this.effectiveCount		= this.Count;
			base.ExecuteImageAccessor2dArray(argInputImageAccessorArray, argOutputImageAccessorArray);
			return;
		}
		
		ImageAccessor[] inputImageAccessorArray;
		ImageAccessor[] outputImageAccessorArray;
		PrepareImageAccessorArrays(argInputImageAccessorArray, argOutputImageAccessorArray, 
				out inputImageAccessorArray, out outputImageAccessorArray);
		
		// Resets per-run state. During the trial call, PrepareOperationFirst replaces
		// effectiveOperation when the whole operation cannot be done in one pass.
		this.effectiveOperation = this.Operation;
		this.effectiveBinary	= this.Binary;
		this.remainingCounts = this.Count;
		this.returnState.Clear();
		
		prepareBorderRequest = PrepareBorderRequest.FirstTrial;
		base.ExecuteImageAccessor2dArray(inputImageAccessorArray, outputImageAccessorArray);
        
		// In a single-image tile context, Execute2d already ran the full Operation, Binary and
		// Count, so nothing remains.
		if (ReturnState.WasSuccesfulSingleImage)
		{	if (this.Operation == "UltimateErode")
			{	inputImageAccessorArray[1].Dispose();
			}
			return;
		}
		
		// The whole operation fit in one pass; only the gradient and the top hats still need a
		// subtraction.
		if (ReturnState.WasSuccesfulCompleted)
		{	PostProcessCompletedImageAccessors(inputImageAccessorArray, outputImageAccessorArray);
			if (this.Operation == "UltimateErode")
			{	inputImageAccessorArray[1].Dispose();
			}
			return;
		}
		
		// effectiveCount holds the counts the first leap did, as set by PrepareLeapOperation
		// during that call. For example, Count 20 with 7 per leap leaves 13.
		this.remainingCounts -= this.effectiveCount;
		
		prepareBorderRequest = PrepareBorderRequest.LeapTrial;
		IterateLeaps(inputImageAccessorArray, outputImageAccessorArray);
		
		PostProcessIteratedLeaps(inputImageAccessorArray, outputImageAccessorArray);
		if (this.Operation == "UltimateErode")
		{	inputImageAccessorArray[1].Dispose();
		}
	}
	
	/// <summary>
	/// Convert the input of 1, 2 or 3 images and the output of 1 or 2 images to arrays with 2 or 3 images
	/// </summary>
	void PrepareImageAccessorArrays(ImageAccessor[] argInputImageAccessorArray, ImageAccessor[] argOutputImageAccessorArray,
			out ImageAccessor[] inputImageAccessorArray, out ImageAccessor[] outputImageAccessorArray)
	{	if (this.Operation == "GrayReconstruction")
		{	// input is marker and mask, there is only one output as well
			// Index 0 is the marker and index 1 is the mask; only the marker is replaced by the
			// output during the leaps.
			inputImageAccessorArray = new ImageAccessor[]{argInputImageAccessorArray[0], argInputImageAccessorArray[1]};
			outputImageAccessorArray = new ImageAccessor[]{argOutputImageAccessorArray[0]};
		}
		else if (this.Operation == "UltimateErode")
		{	// create surivaval area and add it to in and out images
			// A one-bit image with the input's bounds sits at index 1 of both arrays, so the same
			// image is read and written on every pass.
			ImageAccessor imageAccessor = ImageAccessor.CreateStandaloneInstance(argInputImageAccessorArray[0].Bounds, PixelType.Gray8);
			inputImageAccessorArray = new ImageAccessor[]{argInputImageAccessorArray[0], imageAccessor};
			outputImageAccessorArray = new ImageAccessor[]{argOutputImageAccessorArray[0], imageAccessor};
		}
		else
		{	// only one input and one output
			inputImageAccessorArray = new ImageAccessor[]{argInputImageAccessorArray[0]};
			outputImageAccessorArray = new ImageAccessor[]{argOutputImageAccessorArray[0]};
		}
	}
	
	/// <summary>
	/// Perform Subtract operation between 2 image accessors
	/// </summary>
	void SubtractImageAccessors(ImageAccessor inp1, ImageAccessor inp2, ImageAccessor out1)
	{	ImageAccessor[] inputImageAccessorArray = new ImageAccessor[]{inp1, inp2};
		// Overwrites effectiveOperation and prepareBorderRequest and does not restore them, so it
		// may only run after the morphology passes are done. Callers pass the image to subtract
		// from first, for example the input minus the opening for the white top hat.
		ImageAccessor[] outputImageAccessorArray = new ImageAccessor[]{out1};
		this.effectiveOperation = "Subtract";
		prepareBorderRequest = PrepareBorderRequest.NoBorder;
		base.ExecuteImageAccessor2dArray(inputImageAccessorArray, outputImageAccessorArray);
	}
	
	/// <summary>
	/// Copy one imageAccessor to another imageAccessor
	/// </summary>
	void CopyImageAccessor(ImageAccessor inpImageAccessor, ImageAccessor outImageAccessor)
	{	ImageAccessor[] inputImageAccessorArray = new ImageAccessor[]{inpImageAccessor};
		ImageAccessor[] outputImageAccessorArray = new ImageAccessor[]{outImageAccessor};

		// Like SubtractImageAccessors, this leaves effectiveOperation and prepareBorderRequest
		// changed.
		this.effectiveOperation = "Copy";

		prepareBorderRequest = PrepareBorderRequest.NoBorder;
		base.ExecuteImageAccessor2dArray(inputImageAccessorArray, outputImageAccessorArray);
	}
	
	/// <summary>
	/// Exceute final operations in the case that the requested operation has 
	/// been completed after one call of the default image access handler
	/// </summary>
	void PostProcessCompletedImageAccessors(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
	{
        // The output already holds the one-pass result. The input is eroded into a temporary image
        // with a border fixed by TakeAsIs (Count, or twice Count for the hexagon, so Count 3 gives
        // 6). The eroded image is then subtracted from the output in place.
        if (this.Operation == "Gradient")
		{	// have dilate in temorary Image and subtract from it the eroded image
			ImageAccessor imageAccessor = ImageAccessor.CreateStandaloneInstance(inputImageAccessorArray[0].Bounds
				,inputImageAccessorArray[0].PixelType);
			ImageAccessor[] hInputAccessorArray = new ImageAccessor[]{inputImageAccessorArray[0]};
			ImageAccessor[] hOutputAccessorArray = new ImageAccessor[]{imageAccessor};
			this.effectiveOperation = "Erode";
			this.effectiveBinary	= false;  // gradient works on gray scale values
			this.effectiveCount		= this.Count;
			// the structure element hexagon requires twice the border needed for ball
			this.requestedBorder2d	= (this.StructureElement == StructureElement.Hexagon ? this.Count * 2 : this.Count);
			this.prepareBorderRequest = PrepareBorderRequest.TakeAsIs;
			base.ExecuteImageAccessor2dArray(hInputAccessorArray,hOutputAccessorArray);
			SubtractImageAccessors(outputImageAccessorArray[0], imageAccessor, outputImageAccessorArray[0]);
			imageAccessor.Dispose();
		}
		else if (this.Operation == "TopHatWhite")
		{	// have open in temorary Image and subtract original input from it
			// The output holds the opening; the opening is subtracted from the input and the
			// result is written back to the output.
			SubtractImageAccessors(inputImageAccessorArray[0], outputImageAccessorArray[0], outputImageAccessorArray[0]);
		}
		else if (this.Operation == "TopHatBlack")
		{	// have close in temorary Image and subtract it from the input image
			// The output holds the closing; the input is subtracted from it.
			SubtractImageAccessors(outputImageAccessorArray[0], inputImageAccessorArray[0], outputImageAccessorArray[0]);
		}
	}
	
	/// <summary>
	/// Exceute final operations after having iterated using leap processing.
	/// </summary>
	void PostProcessIteratedLeaps(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
	{	// nothing really needs postprocessing.
		// everything can be covered in the iteration process;
	}
	
	/// <summary>
	/// Processing for border regions which are to big to be processed in
	/// one operator call. The iteration may require multiple calls of the 
	/// operators requiring only an acceptable border size smaller than 
	/// the zen image processing framework occasionally tries to allow for
	/// image data processing.
	/// </summary>
	void IterateLeaps(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
	{	ImageAccessor imageAccessor = ImageAccessor.CreateStandaloneInstance(inputImageAccessorArray[0].Bounds
				,inputImageAccessorArray[0].PixelType);
		
		// Every branch continues from the first leap's result, which the trial call left in the
		// output image; imageAccessor is the partner image for the swaps.
		if (this.Operation == "Erode" || this.Operation == "Dilate")
		{	// afer having first eroded one could just iterate
			// When the last pass wrote into the temporary image, the result is copied back into
			// the output.
			bool resultInTempImage = IterateLeapsOnePassSimple(this.Operation, outputImageAccessorArray[0], imageAccessor);
			if (resultInTempImage)
			{	CopyImageAccessor(imageAccessor, outputImageAccessorArray[0]);
			}
		}
		else if (this.Operation == "Open" || this.Operation == "Close" 
				|| this.Operation == "TopHatWhite" || this.Operation == "TopHatBlack")
		{	// after having eroded/dilated once one just have to iterate open/close once
			// operations open/white look while black top hat has close
			string operationOne = (this.Operation == "Open" || this.Operation == "TopHatWhite" ? "Erode" : "Dilate");
			// The second operation is the dual of the first: erosion then dilation gives an
			// opening, dilation then erosion gives a closing.
			string operationTwo = (operationOne == "Erode" ? "Dilate" : "Erode");
			// The first operation continues from the output. Afterwards remainingCounts is reset
			// to Count, so the second operation's leaps start from the full count and each is
			// sized by PrepareLeapOperation.
			bool resultInTempOne = IterateLeapsOnePassSimple(operationOne, outputImageAccessorArray[0], imageAccessor);
			this.remainingCounts = this.Count;
			// The second operation reads from whichever image holds the first result and writes
			// into the other one.
			bool resultInTempTwo = (resultInTempOne 
					? IterateLeapsOnePassSimple(operationTwo, imageAccessor, outputImageAccessorArray[0])
					: IterateLeapsOnePassSimple(operationTwo, outputImageAccessorArray[0], imageAccessor));

			if (this.Operation == "TopHatWhite")
			{	// have open in output now full open result (if in temp) or raw open result subtract input
				// The final opening is in the temporary image exactly when the two flags differ.
				// For example, if the first run ends in the temporary image and the second runs an
				// odd number of passes from there, the opening ends in the output.
				if (resultInTempOne != resultInTempTwo)
				{	SubtractImageAccessors(inputImageAccessorArray[0], imageAccessor, outputImageAccessorArray[0]);
				}
				else
				{	SubtractImageAccessors(inputImageAccessorArray[0], outputImageAccessorArray[0], outputImageAccessorArray[0]);
				}
			}
			else if (this.Operation == "TopHatBlack")
			{	// have close in output now full close result (if in temp) or raw close result, subtract from input
				if (resultInTempOne != resultInTempTwo)
				{	SubtractImageAccessors(imageAccessor, inputImageAccessorArray[0], outputImageAccessorArray[0]);
				}
				else
				{	SubtractImageAccessors(outputImageAccessorArray[0], inputImageAccessorArray[0], outputImageAccessorArray[0]);
				}
			}
			else if (resultInTempOne != resultInTempTwo)
			{	CopyImageAccessor(imageAccessor, outputImageAccessorArray[0]);
			}
		}
		else if (this.Operation == "Gradient")
		{	// first one pass of dilate is needed
			// The trial call already did the first dilation leap into the output
			// (PrepareOperationFirst picks Dilate for Gradient), so dilation continues from there.
			bool resultInTempDilate = IterateLeapsOnePassSimple("Dilate", outputImageAccessorArray[0], imageAccessor);
			ImageAccessor imageAccessor2 = ImageAccessor.CreateStandaloneInstance(inputImageAccessorArray[0].Bounds
				,inputImageAccessorArray[0].PixelType);
			this.remainingCounts = this.Count;
			// The output now holds the dilation, so erosion starts again from the original input
			// into imageAccessor2. StartLeapSimple does one leap and debits remainingCounts.
			StartLeapSimple("Erode", inputImageAccessorArray[0], imageAccessor2);
			// Later erosion leaps swap between imageAccessor2 and whichever of the output or
			// temporary image does not hold the dilation.
			bool resultInTempErode = (resultInTempDilate 
					? IterateLeapsOnePassSimple("Erode", imageAccessor2, outputImageAccessorArray[0])
					: IterateLeapsOnePassSimple("Erode", imageAccessor2, imageAccessor));

			// The four cases locate the dilation (in the temporary image if resultInTempDilate,
			// else in the output) and the erosion (in its swap partner if resultInTempErode, else
			// in imageAccessor2). Each case writes dilation minus erosion into the output.
			if (!resultInTempDilate && !resultInTempErode)
			{	SubtractImageAccessors(outputImageAccessorArray[0], imageAccessor2, outputImageAccessorArray[0]);
			}
			else if (!resultInTempDilate && resultInTempErode)
			{	SubtractImageAccessors(outputImageAccessorArray[0], imageAccessor, outputImageAccessorArray[0]);
			}
			else if (resultInTempDilate && !resultInTempErode)
			{	SubtractImageAccessors(imageAccessor, imageAccessor2, outputImageAccessorArray[0]);
			}
			else if (resultInTempDilate && resultInTempErode)
			{	SubtractImageAccessors(imageAccessor, outputImageAccessorArray[0], outputImageAccessorArray[0]);
			}
			imageAccessor2.Dispose();
		}
		else if (this.Operation == "GrayReconstruction")
		{	bool resultInTemp = this.IterateLeapsGrayReconstruction (
					outputImageAccessorArray[0], imageAccessor, inputImageAccessorArray[1]); // marker - mask
			// Same placement rule as the simple passes: true means the last pass wrote the
			// temporary image.
			if (resultInTemp)
			{	CopyImageAccessor(imageAccessor, outputImageAccessorArray[0]);
			}
		}
		else if (this.Operation == "UltimateErode")
		{	bool resultInTemp = this.IterateLeapsUltimateErode (
					outputImageAccessorArray[0], imageAccessor, inputImageAccessorArray[1]); // in1 in2 survival
			if (resultInTemp)
			{	CopyImageAccessor(imageAccessor, outputImageAccessorArray[0]);
			}
		}
		else
		{	MBUtestAError(567);
		}		
		imageAccessor.Dispose();
	}
	
	/// <summary>
	/// iterate the leaps as specified by remainingCounts, the operation is a chosen, the
	/// result will be in inout2
	/// </summary>
	void StartLeapSimple (string operation, ImageAccessor input, ImageAccessor output)
	{	ImageAccessor[] inputImageAccessorArray = new ImageAccessor[]{input};
		ImageAccessor[] outputImageAccessorArray = new ImageAccessor[]{output};
		this.effectiveOperation = operation;
		base.ExecuteImageAccessor2dArray(inputImageAccessorArray, outputImageAccessorArray);
		this.remainingCounts -= this.effectiveCount;
	}
	
	/// <summary>
	/// iterate the leaps as specified by remainingCounts, the operation is a chosen, the
	/// result will be in inout2
	/// </summary>
	bool IterateLeapsOnePassSimple (string operation, ImageAccessor inout1, ImageAccessor inout2)
	{	ImageAccessor[] inputImageAccessorArray = new ImageAccessor[1];
		ImageAccessor[] outputImageAccessorArray = new ImageAccessor[1];
		
		// both the overal operation and the effective operation are the same here
		this.effectiveOperation = operation;

		int countIterations = 0;
		while(this.remainingCounts > 0)
		{	countIterations++;
			
			// next default operation to be performed, default handler would start one border
			// valid only, for this we have tp plan ahead iterations and set this.Count to only
			// allow a later the default handler to start before the last possible iteration only
			if (IsOddNumber(countIterations))
			{	inputImageAccessorArray[0] = inout1;
				outputImageAccessorArray[0] = inout2;
			}
			else
			{	inputImageAccessorArray[0] = inout2;
				outputImageAccessorArray[0] = inout1;
			}
			
			base.ExecuteImageAccessor2dArray(inputImageAccessorArray, outputImageAccessorArray);
			// PrepareLeapOperation set effectiveCount during this call, so exactly what the pass
			// did is debited.
			this.remainingCounts -= this.effectiveCount;
		}
		
		return IsOddNumber(countIterations);
	}
	
	/// <summary>
	/// iterate in the leaps as specified by remainingCounts
	/// </summary>
	bool IterateLeapsGrayReconstruction (ImageAccessor inout1, ImageAccessor inout2, ImageAccessor inpMask)
	{	// we need three ImageAccessors in second ImageAccessorArray in order to be able s
		// to switch easily between untouched mask and covenient marker
		ImageAccessor[] inputImageAccessorArray = new ImageAccessor[2];
		ImageAccessor[] outputImageAccessorArray = new ImageAccessor[1];
		inputImageAccessorArray[1] = inpMask;
		
		int countIterations = 0;
		// The convergence flags are reset before looping, so the loop only sees flags set by these
		// passes.
		this.ReturnState.ClearConvergence();
		// Stops early once every tile reports convergence through the shared ReturnState; the
		// return value has the same meaning as in IterateLeapsOnePassSimple.
		while(this.remainingCounts > 0 && !this.ReturnState.AreAllTilesConverged)
		{	countIterations++;
			
			// flip flop the in out
			if (IsOddNumber(countIterations))
			{	inputImageAccessorArray[0] = inout1;
				outputImageAccessorArray[0] = inout2;
			}
			else
			{	inputImageAccessorArray[0] = inout2;
				outputImageAccessorArray[0] = inout1;
			}
			
			// next default operation to be performed, default handler would start one border
			// valid only, for this we have tp plan ahead iterations and set this.Count to only
			// allow a later the default handler to start before the last possible iteration only
			base.ExecuteImageAccessor2dArray(inputImageAccessorArray, outputImageAccessorArray);
			this.remainingCounts -= this.effectiveCount;
		}
		
		return IsOddNumber(countIterations);
	}
	
	/// <summary>
	/// iterate in the leaps as specified by remainingCounts
	/// </summary>
	bool IterateLeapsUltimateErode(ImageAccessor inout1, ImageAccessor inout2, ImageAccessor inoutSurvival)
	{	// we need three ImageAccessors in second ImageAccessorArray in order to be able s
		// to switch easily between survival area and input image markup
		ImageAccessor[] inputImageAccessorArray = new ImageAccessor[2];
		ImageAccessor[] outputImageAccessorArray = new ImageAccessor[2];
		inputImageAccessorArray[1] = inoutSurvival; // same class handles both in input as output
		outputImageAccessorArray[1] = inoutSurvival;
		
		int countIterations = 0;
		while(this.remainingCounts > 0)
		{	countIterations++;
			
			// flip flop the in out
			if (IsOddNumber(countIterations))
			{	inputImageAccessorArray[0] = inout1;
				outputImageAccessorArray[0] = inout2;
			}
			else
			{	inputImageAccessorArray[0] = inout2;
				outputImageAccessorArray[0] = inout1;
			}
			
			// next default operation to be performed, default handler would start one border
			// valid only, for this we have tp plan ahead iterations and set this.Count to only
			// allow a later the default handler to start before the last possible iteration only
			base.ExecuteImageAccessor2dArray(inputImageAccessorArray, outputImageAccessorArray);
			
			// check whether process can be completed (early)
			if (this.ReturnState.AreAllTilesConverged)
			{	break;
			}
			
			// Only a pass that did not converge is debited; a converged pass breaks first, so the
			// pass count and its parity still name the image that pass wrote.
			remainingCounts -= this.effectiveCount;
		}
		
		return IsOddNumber(countIterations);
	}
	
	/// <summary>
	/// Null clears the whole input list, not only the first image; any other value replaces or
	/// appends slot 0.
	/// </summary>
	[FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
	public IImage Input
	{	get{ return (this.InputImages.Count > 0 ? this.InputImages[0] : null);}
	    set
	    {   if (null == value)
			{   this.InputImages.Clear();
			}
			else if (this.InputImages.Count == 0)
			{   this.InputImages.Add(value);
			}
			else
			{   this.InputImages[0] = value;
			}
		}
	}

	/// <summary>
	/// Null clears every output; any other value replaces or appends slot 0.
	/// </summary>
	[FunctionProperty(FunctionPropertyCategories.PrimaryOutputImage)]
	public IImage Output
	{   get { return (this.OutputImages.Count > 0 ? this.OutputImages[0] : null); }
	    set
	    {   if (null == value)
			{   this.OutputImages.Clear();
			}
			else if (this.OutputImages.Count == 0)
			{   this.OutputImages.Add(value);
			}
			else
			{   this.OutputImages[0] = value;
			}
		}
	}
	
	/// <summary>
	/// Indexes the table in SetOperation, so 3 selects Open and 0 keeps Operation. Any nonzero
	/// value also makes the run skip the trial and leap logic and use a zero border.
	/// </summary>
	[FunctionProperty()]
	public int OperationSelect { get{ return operationSelect;}
		set
		{	this.operationSelect = value;
			SetOperation(operationSelect);
		}
	}
	
	/// <summary>
	/// the operation to be performed (type string), possile: 'Erode', 'Dilate', 'Open',
	/// 'Close', 'TopHatWhite', 'TopHatBlack', 'Gradient', 'GrayReconstruction'. One can
	/// select one special operation for testing the selective blanking: 'Horizontal',
	/// 'Cross', 'Octagon' or 'DilateOctagon'
	/// </summary>
	[FunctionProperty()]
	public string Operation { get; set; }
	
	[FunctionProperty()]
	public int Count { get; set; }
	
	[FunctionProperty()]
	public StructureElement StructureElement { get; set; }
	
	/// <summary>
	/// The ones digit picks the tile size and the tens digit adds threads, so 21 gives 64000 pixels
	/// and 3 threads.
	/// </summary>
	[FunctionProperty()]
	public int TileSel { get{ return tileSel;}
		set
		{	this.tileSel = value;
			SetTileSizeAndThreadCount(tileSel);
		}
	}
	
	[FunctionProperty()]
	public bool Binary { get; set; }
	
	/// <summary>
	/// The share by which the area of a tile plus its border may exceed the tile's own area;
	/// MaximalBorderSize turns it into pixels.
	/// </summary>
	const double fractionOfTileSizeForBorder = 0.3;
	
	/// <summary>
	/// the image operator the IP framwork is asking for
	/// </summary>
	string effectiveOperation;
	
	/// <summary>
	/// the iterations to be performed in each operator pass
	/// </summary>
	int effectiveCount;
	
	/// <summary>
	/// indicates the use of a binary structure element
	/// </summary>
	bool effectiveBinary;
	
	/// <summary>
	/// keeps track of the rectangular tile size in pixels
	/// </summary>
	int tileSize;
	
	/// <summary>
	/// Read by PrepareMorphologyExecution2d at every framework call, so it must be set before each
	/// base call.
	/// </summary>
	PrepareBorderRequest prepareBorderRequest;
	
	/// <summary>
	/// Border in pixels that GetBorder2d hands to the framework; for a leap it is effectiveCount
	/// times the iterations per count.
	/// </summary>
	int requestedBorder2d;
	
	/// <summary>
	/// counts the leap iterations which are left to perform
	/// </summary>
	int remainingCounts;

    int operationSelect;
    int tileSel;
	
	/// <summary>
	/// Accepts exactly the pixel types that a fresh MBUtestA2d accepts.
	/// </summary>
	public override bool SupportsInputPixelType(PixelType pixelType)
	{	return new MBUtestA2d().SupportsInputPixelType(pixelType);
	}
	
	/// <summary>
	/// Runs at every framework call through GetBorder2d. It stores TileSize in tileSize first,
	/// because UsingCompletedOperation and PrepareLeapOperation read it. Dimensions other than 2D
	/// throw.
	/// </summary>
	void PrepareBorder()
	{	switch (this.ProcessingDimension)
		{	case ImageDimension.None:
			{	this.tileSize = this.TileSize;
				PrepareMorphologyExecution2d();
				break;
			}
			default:
			{	MBUtestAError(102);
				break;
			}
		}
	}
	
	/// <summary>
	/// Prepares the cache extension (border size) to be allocated at the Framework level
	/// and notes whether the Framework level is to be asked for the iterations of the given 
	/// operator at once or if the number of processing iterations are limited for a single distinctive
	/// call of the Framework level processing
	/// </summary>
	void PrepareMorphologyExecution2d ()
	{	if (this.operationSelect != 0)
		{
			// Test operations chosen through OperationSelect run with no border.
			this.requestedBorder2d = 0;
			return;
		}
		
		if (this.prepareBorderRequest == PrepareBorderRequest.NoBorder) 
		{	// no border needed, inputs need not to be same size
			this.requestedBorder2d = 0;
		}
		else if (this.prepareBorderRequest == PrepareBorderRequest.TakeAsIs)
		{	// the border parameters had been set up uniquely and are to be returned here
			return;
		}
		else if (this.prepareBorderRequest == PrepareBorderRequest.FirstTrial)
		{	if (UsingCompletedOperation())
			{	// success we are still asking for a single pass with parameters
				// already set up in the method UsingSinglePassOperation. Thus
				// we do not have to ask the Framwork level again for stuff
				// (maximal border and maximal iterations)
				this.ReturnState.States[1] = 1;
			}
			else
			{	// First trial, select operator for effictive iterations and set state
				// The operation does not fit in one pass, so the first operator is chosen and the
				// first leap is sized.
				PrepareOperationFirst();
				PrepareLeapOperation ();
			}
		}
		else if (this.prepareBorderRequest == PrepareBorderRequest.LeapTrial)
		{	// Asking to start for a limited number of iterations
			// Sizes the next leap from whatever remainingCounts is at this call.
			PrepareLeapOperation ();
		}			
		else
		{	MBUtestAError(234);
		}
	}
	
	/// <summary>
	/// Calculates the number of operator iterations per this.Count = 1
	/// </summary>
	int GetIterationsPerCount(string operation, StructureElement structureElement)
    {   int iterationsPerCount
			= (structureElement == StructureElement.Hexagon ? 2 : 1);
		// The hexagon needs two border pixels per count; Open, Close and the top hats run two
		// operators per count, so they double this again.
		if (operation == "Erode" || operation == "Dilate" || operation == "Gradient")
		{	return iterationsPerCount;
		}
		else if (operation == "Open" || operation == "Close" 
				|| operation == "TopHatWhite" || operation == "TopHatBlack")
		{	return 2 * iterationsPerCount;
		}
		else if (operation == "GrayReconstruction"
				|| operation == "UltimateErode")
		{	return iterationsPerCount;
		}
		else
		{	MBUtestAError(345);
			return 0; //never reached
		}
	}
	
	/// <summary>
	/// given the tile size, prepare the operator, the border size and the number of iterations
	/// for the first pass handling over the processing framework layer
	/// </summary>
	void PrepareOperationFirst()
    {   switch(this.Operation)
        {	case "Erode":
			case "Open":
			case "TopHatWhite":
				this.effectiveOperation = "Erode";
				break;
			case "Dilate":
			case "Close":
			case "TopHatBlack":
			case "Gradient":
				this.effectiveOperation = "Dilate";
				break;
			case "UltimateErode":
				this.effectiveOperation = "UltimateErode";
				break;
			case "GrayReconstruction":
				this.effectiveOperation = "GrayReconstruction";
				break;
			default:
				MBUtestAError(777);
				break;
		}
	}
	
	/// <summary>
	/// given the tile size, prepare the border size and the number of iterations
	/// for the later 'leap' pass handling over the processing framework layer
	/// </summary>
	void PrepareLeapOperation()
    {	int maxBorderSize = MaximalBorderSize(this.tileSize);
		int iterations = GetIterationsPerCount(
					this.effectiveOperation, this.StructureElement);
		// With a 10000-pixel tile the maximum border is 7. A ball erosion then allows 7 counts per
		// leap; a hexagon allows 7 / 2 = 3 counts, which need a border of 6.
		int countsPerLeap = maxBorderSize / iterations;
		int count = Math.Min(countsPerLeap, 
					this.remainingCounts);
		// Guarantees at least one count per leap so the loops always progress. For example, a
		// maximum border of 1 with the hexagon gives 0 counts per leap, which becomes 1 count with
		// a border of 2.
		this.effectiveCount = Math.Max(count, 1);  // to smothen code
		this.requestedBorder2d = this.effectiveCount * iterations;
	}
	
	/// <summary>
	/// determin one pass operations, those ones being factored in performed in one
	/// pass and the Count is less or equal then the maximum border size. Then do not
	/// let default Framework level choosing... We can divide the Framework level tasks
	/// to perform the pixel data leaf iterations.
	/// </summary>
	bool UsingCompletedOperation()
    {   int passes, iterationsPerPass;
		
		// With a 10000-pixel tile (maximum border 7), Open with a ball and Count 3 needs 2 * 1 * 3
		// = 6 and fits in one pass; Count 4 needs 8 and falls back to leaps.
		if (CompletedIterationsPossible(this.Operation, this.StructureElement, 
				out passes, out iterationsPerPass))
		{	int borders = passes * iterationsPerPass * this.Count;
			int maximalBorderSize = MaximalBorderSize(this.tileSize);
			if (borders <= maximalBorderSize)
			{	// one pass with all iterations is possible
				this.effectiveCount = this.Count;
				this.requestedBorder2d = borders;

				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Because this runs PrepareBorder on each framework call, the border and counts always reflect
	/// the current fields.
	/// </summary>
	protected override Image2dBorder GetBorder2d()
    {   PrepareBorder();
		return new Image2dBorder(this.requestedBorder2d, BorderMode.Zero);
	}
	
	protected override void Execute2d (
		Image2d[] inputs2d, Image2d[] outputs2d, TileContext tileContext)
	{   outputs2d[0].InitializeFrom(inputs2d[0], Image2dInitializeModes.Zero);
		// A fresh primitive is built per tile. It gets this ReturnState, so every tile reports
		// into one shared object.
		MBUtestA2d morphologyOperator2d = Get2dPrimitive();
		// inputs
		morphologyOperator2d.Inputs2d = inputs2d;
		morphologyOperator2d.Outputs2d = outputs2d;
		morphologyOperator2d.StructureElement = this.StructureElement;
		// A single-image context gets the user's full operation and count instead of the current
		// leap's settings.
		if (ImplMorphOperator.IsSingleImage(tileContext))		
		{	// select settings for the single image case
			morphologyOperator2d.Operation = this.Operation;
			morphologyOperator2d.Binary	= this.Binary;
			morphologyOperator2d.Count	= this.Count;
		}
		else
		{	morphologyOperator2d.Operation = this.effectiveOperation;
			morphologyOperator2d.Binary	= this.effectiveBinary;
			morphologyOperator2d.Count	= this.effectiveCount;
		}
		// inputs/outputs
		morphologyOperator2d.TileContext = tileContext;
		morphologyOperator2d.ReturnState = this.ReturnState;
		morphologyOperator2d.ExecuteSite = this.ExecuteSite;
		// execute
		morphologyOperator2d.Execute();
		// ~
		morphologyOperator2d.ExecuteSite = null;
	}
	
	MBUtestA2d Get2dPrimitive()
    {   MBUtestA2d morphologyOperator2d = new MBUtestA2d();
		return morphologyOperator2d;
	}
	
	/// <summary>
	/// Index 0 and negative values leave Operation unchanged; values past the last entry throw
	/// IndexOutOfRangeException.
	/// </summary>
	void SetOperation (int select)
	{	string[] operators = new string[] { "None", "Erode", "Dilate", "Open", "Close",
			"TopHatWhite", "TopHatBlack", "Gradient", "TestHorizontal", "TestCross",
			"TestOctagon", "TestDilateOctagon" };
		if (select > 0)
		{	this.Operation = operators[select];
		}
	}

	#region Support functions: maximal border size, completed symbol border size,
	///				iterations per count (Count), odd number
	/// <summary>
	/// Checks if those pass structures only occuring for the structure elements;
	/// Hexagon does not allow to perform, and it is no more a choice anyway, and will not
	/// to be supported in the future
	/// </summary>
	bool CompletedIterationsPossible(string operation, StructureElement structureElement,
			out int passes, out int iterations)
	{   iterations = (structureElement == StructureElement.Hexagon ? 2 : 1);
		// GrayReconstruction and UltimateErode return false with zeros, so they always go through
		// PrepareOperationFirst and leaps.
		if (operation == "Erode" || operation == "Dilate" || operation == "Gradient")
		{   passes = 1;
			return true;
		}
		else if (operation == "Open" || operation == "Close" 
				|| operation == "TopHatWhite" || operation == "TopHatBlack")
		{   passes = 2;
			return true;
		}

		passes = 0;
		iterations = 0;
		return false;
	}

	/// <summary>
	/// calculate the maximal border size to be allocated by the Framework level
	/// </summary>
	int MaximalBorderSize(int tileSize1)
    {	double side = Math.Sqrt(tileSize1);
		double sideDraft = Math.Sqrt((1+fractionOfTileSizeForBorder));
		return Math.Max((int)((side * (sideDraft - 1))/2), 1);
	}

	/// <summary>
	/// The bit test also works for negative numbers.
	/// </summary>
	bool IsOddNumber(int number) { return (number & 1) != 0;}
	#endregion

    /// <summary>
    /// Every unexpected branch ends here with an InvalidOperationException that carries the code.
    /// </summary>
    static void MBUtestAError(int code)
    {   throw new System.InvalidOperationException(string.Format("MBUtestAError {0}", code));
    }

	/// <summary>
	/// A remainder of 0 gives 10000 pixels, 1 gives 64000 and any other gives 1000000; sel / 10
	/// adds threads to a base of one.
	/// </summary>
	void SetTileSizeAndThreadCount(int sel)
	{	switch (sel % 10)
		{	case 0: base.TileSize = 100*100; break;
			case 1: base.TileSize = 64000; break;
			default: base.TileSize = 1000*1000; break;
		}
		base.MaxThreadCount = 1 + sel/10;
	}
}
}
