/*
 * Holds the latest interaction mode, key, mouse position and wheel delta, and raises a change
 * notification only for the values that actually changed.
 */
using System.Windows;
using System.Windows.Input;
using Zenlelio.Micro;

namespace CyriTix.View
{
	/// <summary>
	/// This class wraps data describing the current user interaction.
	/// It is used to pass those information to other classes like ViewerScale.
	/// </summary>
	public class UserInteractionInfo : BindableObject
	{
		private UserInteractionMode interactionMode;
		private Point mousePosition;
		private double wheelDelta;
		private Key key;

		public UserInteractionMode Mode { get { return interactionMode; } }
		public Point MousePosition { get { return mousePosition; } }
		public Key Key { get { return key; } }
		public double WheelDelta { get { return wheelDelta; } }

		public void Set(UserInteractionMode interactionMode, Key key, Point mousePosition, double wheelDelta)
		{
			bool m = (interactionMode != this.interactionMode);
			// Key.None never replaces the stored key, so Key keeps the last key other than None.
			bool k = (key != Key.None && key != this.key);
			bool p = (mousePosition != this.mousePosition);
			bool w = (wheelDelta != this.wheelDelta);
			// All fields are assigned before any notification is raised, so a handler for one
			// property already sees the new values of the others.
			if (m) this.interactionMode = interactionMode;
			if (k) this.key = key;
			if (p) this.mousePosition = mousePosition;
			if (w) this.wheelDelta = wheelDelta;
			if (m) OnPropertyChanged("Mode");
			if (k) OnPropertyChanged("Key");
			if (p) OnPropertyChanged("MousePosition");
			if (w) OnPropertyChanged("WheelDelta");
		}
	}
}
