/*
 * Registers YDilate, which runs MBUtestA's tiled, leap-splitting morphology with Operation preset
 * to Dilate.
 */
using Zenlelio.Micro;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;


namespace Zenlelio.Micro.Processing
{
[Function("YDilate", Description 
        = "Test the IP Function Mechanisms for special tile processing in operator 'dilate' (ipdev)")]
public class YDilate : MBUtestA
{
	public YDilate(): base()
	{	this.Operation = "Dilate";
  }
}
}
