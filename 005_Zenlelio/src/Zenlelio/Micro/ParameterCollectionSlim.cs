/*
 * Concrete parameter collection holding ParameterSlim items, with a deep Clone. Its XML form is a
 * Name attribute plus one child element per parameter, named after that parameter.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace Zenlelio.Micro
{
  [DebuggerDisplay("ParameterCollectionSlim: {Name}")]
  public class ParameterCollectionSlim : ParameterCollectionBase<ParameterSlim>
  {
    public ParameterCollectionSlim(string name)
    {
      this.Name = name;
    }
    public ParameterCollectionSlim()
    {
    }
    /// <summary>
    /// Copies the name and a clone of each item. The copy is not frozen and has event routing off.
    /// </summary>
    public ParameterCollectionSlim Clone()
    {
      ParameterCollectionSlim collectionSlim = new ParameterCollectionSlim(this.Name);
      foreach (ParameterSlim parameterSlim in this)
        collectionSlim.Add(parameterSlim.Clone());
      return collectionSlim;
    }
    protected override ParameterSlim CreateItemInstance(string name)
    {
      return new ParameterSlim(name);
    }
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "using statements > false positive")]
    [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.String.Format(System.String,System.Object,System.Object,System.Object)", Justification = "using statements > false positive")]
    protected override void LoadFromXmlCore(IXStorage st)
    {
      this.WritePreamble();
      this.Name = st.GetAttributeValue("Name", this.Name);
      // Each child element is opened by its name. Existing parameters are updated in place,
      // missing ones are created, and parameters absent from the XML are kept. A frozen collection
      // throws before any change.
      foreach (IXStorage xstorage in st.GetElements(null))
      {
        ParameterSlim parameterSlim = this.Open(xstorage.Name);
        xstorage.LoadElementData(parameterSlim);
      }
    }
    protected override void SaveToXmlCore(IXStorage st)
    {
      st.SetAttributeValue("Name", this.Name);
      foreach (IParameter parameter in this)
        st.SaveAddElementData(parameter.Name, parameter);
    }
  }
}
