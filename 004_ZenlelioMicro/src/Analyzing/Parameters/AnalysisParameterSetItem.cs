/*
 * One named entry of a set, identified by an integer ID. Name and ID raise PropertyChanged on
 * every assignment, even when the value is unchanged. The entry persists itself as Name and Id
 * attributes on its element and keeps any unrecognised child elements to write them back. It
 * renders itself as Name=ID text or as one Add line of generated C# or Python.
 */
using System.ComponentModel;


namespace Zenlelio.Micro.Analyzing.Parameters
{

  /// <summary/>
  public class AnalysisParameterSetItem : INotifyPropertyChanged, IXPersistable
  {


    #region Fields

    private string name;

    private int id;

    /// <summary>
    /// Holds child elements the loader does not recognise, so save can write them back.
    /// </summary>
    private IXStorage storage = new XStorage ( "tmp" );

    #endregion



    #region Constructor

    /// <summary/>
    public AnalysisParameterSetItem ( string name, int id )
    {
      this.name = name;
      this.id = id;
    }

    /// <summary/>
    internal AnalysisParameterSetItem()
    {
    }


    #endregion



    #region INofifyPropertyChanged Member


    /// <summary/>
    public event PropertyChangedEventHandler PropertyChanged;


    #endregion



    #region Properties

    /// <summary/>
    public string Name
    {
      get
      {
        return this.name;
      }
      set
      {
        this.name = value;

        OnPropertyChanged ( "Name" );
      }
    }


    /// <summary/>
    public int ID
    {
      get
      {
        return this.id;
      }
      set
      {
        this.id = value;

        OnPropertyChanged ( "ID" );
      }
    }

    #endregion



    #region Python code generation
    /// <summary/>
    public string GenerateCSharpCode()
    {
      // Name and ID are inserted as they are, e.g. name a with ID 2 gives p1.Set.Add(
      // AttributeSetItem("a",2));.
      var s = string.Format ( "p1.Set.Add( AttributeSetItem(\"{0}\",{1}));\r\n", this.Name, this.ID );
      return s;
    }

    /// <summary/>
    public string GeneratePythonCode()
    {
      return string.Format ( "p1.Set.Add( AttributeSetItem(\"{0}\",{1}))\r\n", this.Name, this.ID );
    }
    #endregion


    #region ToString

    /// <summary/>
    public override string ToString()
    {
      string result = string.Format ( "{0}={1}", this.Name, this.ID );

      return result;
    }

    #endregion



    #region IXPersistable member ( LoadFromXml, SaveToXml )


    void IXPersistable.LoadFromXml ( IXStorage st )
    {
      // The attribute is spelled Id, not ID. A missing Name gives an empty string and a missing Id
      // gives 0, and both values go through the setters, so PropertyChanged fires.
      this.Name = st.GetAttributeValue ( "Name", string.Empty );
      this.ID = st.GetAttributeValue ( "Id", 0 );


      IXStorage[] n = st.GetElements();

      foreach ( var node in n )
      {
        switch ( node.Name )
        {
          case "Name":
          case "Source":
          case "MustExecute":
          case "IsInteractive":
            break;

          default:
            storage.SetElement ( node );
            break;
        }
      }
    }


    void IXPersistable.SaveToXml ( IXStorage st )
    {
      // Must use the same attribute names as LoadFromXml for a round trip.
      st.SetAttributeValue ( "Name", this.Name );
      st.SetAttributeValue ( "Id", this.ID );

      // set custom storage context 
      foreach ( var customNode in this.storage.GetElements() )
      {
        st.SetElement ( customNode );
      }
    }


    #endregion


    #region Helper methods


    /// <summary/>
    protected void OnPropertyChanged ( string name )
    {
      // Without subscribers the event is null and nothing is raised.
      if ( PropertyChanged != null )
      {
        PropertyChanged ( this, new PropertyChangedEventArgs ( name ) );
      }
    }

    #endregion
  }
}
