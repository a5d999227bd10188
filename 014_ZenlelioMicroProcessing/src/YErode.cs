/*
 * Registers YErode, which runs MBUtestA's tiled, leap-splitting morphology with Operation preset
 * to Erode.
 */
using Zenlelio.Micro;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;


namespace Zenlelio.Micro.Processing
{
[Function("YErode", Description 
        = "Test the IP Function Mechanisms for special tile processing in operator 'erode' (ipdev)")]
public class YErode : MBUtestA
{
	public YErode(): base()
	{	this.Operation = "Erode";
	}
}
}
