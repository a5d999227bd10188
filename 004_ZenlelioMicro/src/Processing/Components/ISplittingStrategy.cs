/*
 * Splits one ImageAccessor into a sequence of ImageAccessor parts.
 */
using System.Collections.Generic;
using CyriTix;
using Zenlelio.Micro.Reflection;


namespace Zenlelio.Micro.Processing.Components
{
  public interface ISplittingStrategy
  {
    IEnumerable<ImageAccessor> Split(ImageAccessor image);
  }
}
