/*
 * Carries what changed in a graphic view model's element set: the kind of change, the affected
 * elements, the time point and the changed property name. The constructor sets all four
 * properties, and they stay writable afterwards.
 */
namespace Zenlelio.Micro.Processing.ViewModels
{
  using System;
  using System.Collections.Generic;

  using Zenlelio.Micro.Graphics;

  /// <summary>
  /// Event argument of <see cref="GraphicViewModel.GraphicElementsChanged"/> event
  /// </summary>
  public class GraphicElementsChangedEventArgs : EventArgs
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="GraphicElementsChangedEventArgs"/> class.
    /// </summary>
    /// <param name="action">The action.</param>
    /// <param name="elements">The elements.</param>
    /// <param name="timePoint">The time point.</param>
    /// <param name="propertyName">Name of the property.</param>
    public GraphicElementsChangedEventArgs(GraphicElementsChangedAction action, IList<GraphicElement> elements, int timePoint, string propertyName)
    {
      this.Action = action;
      this.Elements = elements;
      this.TimePoint = timePoint;
      this.PropertyName = propertyName;
    }

    public IList<GraphicElement> Elements { get; set; }

    public GraphicElementsChangedAction Action { get; set; }

    /// <summary>
    /// This is passed through unchanged from the constructor; nothing here checks it or ties it to
    /// the elements.
    /// </summary>
    public int TimePoint { get; set; }

    public string PropertyName { get; set; }
  }
}
