/*
 * Registers YGrayReconstruction, which runs MBUtestA with Operation GrayReconstruction. The marker
 * is repeatedly processed against a fixed mask until the counts run out or every tile converges.
 */
using Zenlelio.Micro;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;


namespace Zenlelio.Micro.Processing
{
[Function("YGrayReconstruction", Description 
        = "Test the IP Function Mechanisms for special tile processing in operator 'gray reconstruction' (ipdev)")]
public class YGrayReconstruction : MBUtestA
{
	public YGrayReconstruction(): base()
	{	this.Operation = "GrayReconstruction";
		// Adds metadata for Input2 so the framework lists it as an optional input.
		this.Metadata.Add(new FunctionPropertyMetadata("Input2"));
	}
	
	[FunctionProperty(FunctionPropertyCategories.InputImage)]
	public IImage Input2 { get{ return InputImages.GetItemSafe(2);}
	    set{InputImages.SetItemSafe(2, value);}}
}
}
