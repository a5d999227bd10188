/*
 * Registers YTopHatWhite, which runs MBUtestA's opening and then subtracts the opening from the
 * input, with Operation preset to TopHatWhite.
 */
using Zenlelio.Micro;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;


namespace Zenlelio.Micro.Processing
{
[Function("YTopHatWhite", Description 
        = "Test the IP Function Mechanisms for special tile processing in operator 'top hat white' (ipdev)")]
public class YTopHatWhite : MBUtestA
{
	public YTopHatWhite(): base()
	{	this.Operation = "TopHatWhite";
  }
}
}
