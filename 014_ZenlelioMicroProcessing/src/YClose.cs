/*
 * Registers YClose, which runs MBUtestA's tiled morphology as a dilation followed by an erosion
 * with Operation preset to Close.
 */
using Zenlelio.Micro;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;


namespace Zenlelio.Micro.Processing
{
[Function("YClose", Description 
        = "Test the IP Function Mechanisms for special tile processing in operator 'close' (ipdev)")]
public class YClose : MBUtestA
{
	public YClose(): base()
	{	this.Operation = "Close";
  }
}
}
