/*
 * Three resize hooks; Resize gets a Point difference and a GripButtonPosition.
 */
using System.Windows;

namespace Zenlelio.Micro.Controls
{  
	public interface IResizable
	{
		void StartResize();
		void Resize(Point Diff, GripButtonPosition pos);
		void EndResize();
	}
}
