/*
 * Registers YUltimateErode, which runs MBUtestA with Operation UltimateErode. A one-bit survival
 * image is added to both the inputs and the outputs, and the leaps may stop early when all tiles
 * converge.
 */
using Zenlelio.Micro;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;


namespace Zenlelio.Micro.Processing
{
[Function("YUltimateErode", Description 
        = "Test the IP Function Mechanisms for special tile processing in operator 'ultimate erode' (ipdev)")]
public class YUltimateErode : MBUtestA
{
	public YUltimateErode(): base()
	{	this.Operation = "UltimateErode";
  }
	
	[FunctionProperty()]
	/// test early completion for an operator
	public bool Converge { get; set; }
}
}
