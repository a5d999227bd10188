/*
 * Lets an image stay linked to its source instead of holding a copy; CopyPixelsFromSource pulls
 * the pixels in when a copy is needed.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.Components
{
  // These properties are used to cope with stream processing
  // scenarios where we must avoid to copy the data.
  // It is currently used at the input side.
  internal interface ISourceLinkedImage
  {
    bool IsLinked { get; }

    void CopyPixelsFromSource();
  }
}
