/*
 * Records a hardware parameter change as two ParameterCollectionGroup values: the state before the
 * change and the parameters that changed. It persists them as the child elements "InitialState"
 * and "ChangedParameters".
 */
namespace Zenlelio.Micro
{
  public class HardwareStateChange : IXPersistable
  {
    public HardwareStateChange()
    {
    }
    public HardwareStateChange(ParameterCollectionGroup initialState, ParameterCollectionGroup changedParameters)
      : this()
    {
      this.InitialState = initialState;
      this.ChangedParameters = changedParameters;
    }
    public ParameterCollectionGroup InitialState { get; private set; }
    public ParameterCollectionGroup ChangedParameters { get; private set; }
    void IXPersistable.LoadFromXml(IXStorage st)
    {
      // A missing element leaves the matching property as it was, which is null on an object built
      // with the parameterless constructor.
      IXStorage element1 = st.GetElement("InitialState");
      if (element1 != null)
      {
        ParameterCollectionGroup collectionGroup = new ParameterCollectionGroup();
        collectionGroup.LoadFromXml(element1);
        this.InitialState = collectionGroup;
      }
      IXStorage element2 = st.GetElement("ChangedParameters");
      if (element2 == null)
        return;
      ParameterCollectionGroup collectionGroup1 = new ParameterCollectionGroup();
      collectionGroup1.LoadFromXml(element2);
      this.ChangedParameters = collectionGroup1;
    }
    void IXPersistable.SaveToXml(IXStorage st)
    {
      st.SaveAddElementData("InitialState", this.InitialState);
      st.SaveAddElementData("ChangedParameters", this.ChangedParameters);
    }
  }
}
