/*
 * Registers YOpen, which runs MBUtestA's tiled morphology as an erosion followed by a dilation
 * with Operation preset to Open.
 */
using Zenlelio.Micro;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;


namespace Zenlelio.Micro.Processing
{
[Function("YOpen", Description 
        = "Test the IP Function Mechanisms for special tile processing in operator 'open' (ipdev)")]
public class YOpen : MBUtestA
{
	public YOpen(): base()
	{	this.Operation = "Open";
  }
}
}
