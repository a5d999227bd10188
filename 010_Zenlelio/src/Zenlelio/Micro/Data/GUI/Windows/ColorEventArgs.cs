/*
 * Carries a single Color with an event, set either at construction or later through the property.
 */
using System;
using System.Windows.Media;

namespace Zenlelio.Micro.Data.GUI.Windows
{
	public class ColorEventArgs : EventArgs
	{
		private Color color;

		public ColorEventArgs()
		{		
		}

		public ColorEventArgs(Color c)
		{
			color = c;
		}

		public Color Color
		{
			get
			{
				return color;
			}
			set
			{
				color = value;
			}
		}
	}
}
