/*
 * Marks components that must have their output documents initialized by an explicit call once
 * configuration is finished.
 */
using Zenlelio.Micro.Reflection;
using CyriTix;


namespace Zenlelio.Micro.Processing.Components
{
  public interface IRequiresExplicitOutputInitialization
  {
    // currently used only by export to modify output initialization options
    // of the output file cache after configuration was finished
    void InitializeOutputDocuments();
  }
}
