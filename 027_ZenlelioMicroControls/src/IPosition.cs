/*
 * Write-only setters for a scan field's position, width, height and angle, plus ReadBackAll.
 */
using System.Windows;

namespace Zenlelio.Micro.Controls
{  
	public interface IPosition
	{
		void SetScanFieldPosition(Point value);
		void SetScanFieldWidth(double value);
		void SetScanFieldHeight(double value);
		void SetScanFieldAngle(double value);
		void ReadBackAll();
	}
}
