/*
 * Registers YTopHatBlack, which runs MBUtestA's closing and then subtracts the input from the
 * closing, with Operation preset to TopHatBlack.
 */
using Zenlelio.Micro;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;


namespace Zenlelio.Micro.Processing
{
[Function("YTopHatBlack", Description 
        = "Test the IP Function Mechanisms for special tile processing in operator 'top hat black' (ipdev)")]
public class YTopHatBlack : MBUtestA
{
	public YTopHatBlack(): base()
	{	this.Operation = "TopHatBlack";
  }
}
}
