/*
 * Persists a list of stage positions as Position elements inside a Positions element that
 * SaveToXml creates under the parent store.
 */
using System.Collections.Generic;
using System.Collections;

namespace Zenlelio.Micro.Processing.Import
{
  public class PositionSettings : IXPersistable
  {
    #region Properties (1) 

    public IList<Position> Positions { get; set; }

    #endregion Properties 

    #region Methods (2) 

    public void LoadFromXml(IXStorage st)
    {
      IXStorage[] positions = st.GetElements(@"Position");
      // A null result leaves Positions untouched, while an empty array yields an empty list sized
      // to zero.
      if (positions != null)
      {
        this.Positions = new List<Position>(positions.Length);
        foreach (var position in positions)
        {
          var p = new Position();
          position.LoadElementData(p);
          this.Positions.Add(p);
        }
      }
    }

    public void SaveToXml(IXStorage st)
    {
      var posStor = st.AddElement(@"Positions");
      foreach (var p in this.Positions)
      {
        p.SaveToXml(posStor);
      }
    }

    #endregion Methods 
  }
}
