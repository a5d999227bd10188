/*
 * Registers YGradient, which makes MBUtestA compute dilation minus erosion of the input over
 * tiles, with Operation preset to Gradient.
 */
using Zenlelio.Micro;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;


namespace Zenlelio.Micro.Processing
{
[Function("YGradient", Description 
        = "Test the IP Function Mechanisms for special tile processing in operator 'gradient' (ipdev)")]
public class YGradient : MBUtestA
{
	public YGradient(): base()
	{	this.Operation = "Gradient";
  }
}
}
