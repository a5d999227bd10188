/*
 * Holds a selection over a list of named, numbered set items, plus a selected ID and a Complement
 * flag. SelectedID and Complement call Touch only on a real change and always raise
 * PropertyChanged. SelectedName looks items up by ID, while ToString and the two code generators
 * walk the items in order. The XML methods store each item as a SetItem element next to
 * SelectedID. Unrecognised XML elements are kept in a private storage and written back on save.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.Parameters
{
  /// <summary/>
  [AnalysisParameter ( "Set", typeof ( AnalysisParameterSet ) )]
  public class AnalysisParameterSet : AnalysisParameterBase
  {


    #region Fields

    private bool complement;
    /// <summary>
    /// Starts empty; the Set setter can swap in another collection without Touch or a notification.
    /// </summary>
    private ObservableCollection <AnalysisParameterSetItem> set = new ObservableCollection<AnalysisParameterSetItem>();

    private int selectedID;

    private IXStorage storage = new XStorage ( "tmp" );

    #endregion



    #region Constructor

    /// <summary/>
    public AnalysisParameterSet ( string key )
      : base ( key, "Set" )
    {
      // The field already defaults to false, so this assignment only raises PropertyChanged and
      // calls no Touch.
      this.Complement = false;
    }

    /// <summary/>
    public AnalysisParameterSet()
      : this ( string.Empty )
    {
      this.Complement = false;
    }

    #endregion



    #region Properties

    /// <summary/>
    public ObservableCollection<AnalysisParameterSetItem> Set
    {
      get { return this.set; }
      set { this.set = value; }
    }


    /// <summary/>
    public int SelectedID
    {
      get { return this.selectedID; }
      set
      {
        if ( this.selectedID != value )
        {
          this.selectedID = value;

          Touch();
        }

        OnPropertyChanged ( "SelectedID" );
      }
    }


    /// <summary/>
    public string SelectedName
    {
      get
      {
        // Linear search by ID, and the first matching item's name wins; an empty set or an ID with
        // no match yields Unknown.
        foreach ( var i in this.Set )
        {
          if ( i.ID == this.SelectedID )
          {
            return i.Name;
          }
        }

        return "Unknown";
      }

    }


    /// <summary/>
    public bool Complement
    {
      get
      {
        return this.complement;
      }
      set
      {
        if ( this.complement != value )
        {
          this.complement = value;

          Touch();
        }

        OnPropertyChanged ( "Complement" );
      }
    }
    #endregion



    #region Python code generation
    /// <summary/>
    public override string GenerateCSharpCode()
    {
      // Emits a C# snippet that builds the set under this Key, adds one line per item from the
      // items' own generator, then registers it with rc.Parameters; key k with item a=2 gives
      // AttributeSet p1= new AttributeSet("k"); followed by p1.Set.Add( AttributeSetItem("a",2));.
      string s = string.Format ( "AttributeSet p1= new AttributeSet(\"{0}\");\r\n", this.Key );

      foreach ( var i in this.Set )
      {
        s += i.GenerateCSharpCode();
      }

      if ( this.IsInteractive == true )
      {
        s += string.Format ( "p1.IsInteractive = true;\r\n" );
      }

      s += string.Format ( "rc.Parameters.Add(p1);\r\n" );

      return s;
    }

    /// <summary/>
    public override string GeneratePythonCode()
    {
      // Same sequence as the C# version, in Python syntax: True instead of true and no semicolons.
      string s = string.Format ( "p1=AttributeSet(\"{0}\")\r\n", this.Key );

      foreach ( var i in this.Set )
      {
        s += i.GeneratePythonCode();
      }

      if ( this.IsInteractive == true )
      {
        s += string.Format ( "p1.IsInteractive = True\r\n" );
      }

      s += string.Format ( "rc.Parameters.Add(p1)\r\n" );

      return s;
    }

    #endregion


    #region ToString

    /// <summary/>
    public override string ToString()
    {
      var s = new StringBuilder();

      // The brackets are reversed for a complement: items a=1 and b=2 print as [a=1, b=2] normally
      // and as ]a=1, b=2[ with Complement set; an empty set prints [] or ][.
      if ( this.Complement == true )
        s.Append ( "]" );
      else
        s.Append ( "[" );

      int i = 0;

      foreach ( var item in this.Set )
      {
        if ( i++ > 0 )
          s.Append ( ", " );

        s.Append ( item.ToString() );
      }

      if ( this.Complement == true )
        s.Append ( "[" );
      else
        s.Append ( "]" );

      return s.ToString();
    }

    #endregion



    #region ICloneable members (Copy, Clone )

    /// <summary/>
    public void Copy ( AnalysisParameterSet src )
    {
      base.Copy ( src );

      this.selectedID = src.SelectedID;
      this.complement = src.Complement;



      // Items are appended as new objects with the same Name and ID, without clearing this.Set
      // first; Clone starts from a fresh, empty instance.
      foreach ( var item in src.Set )
      {
        var i = new AnalysisParameterSetItem ( item.Name, item.ID );
        this.Set.Add ( i );
      }

      foreach ( var customNode in src.storage.GetElements() )
      {
        this.storage.SetElement ( customNode );
      }

    }


    /// <summary/>
    public override object Clone()
    {
      var p = new AnalysisParameterSet();
      p.Copy ( this );

      return p;
    }

    #endregion



    #region IXPersistable member ( LoadFromXml, SaveToXml )


    /// <summary/>
    protected override void LoadFromXmlCore ( IXStorage st )
    {
      base.LoadFromXmlCore ( st );

      // set set
      this.Set.Clear();

      // clear selected ID
      this.SelectedID = 0;

      // Walks every child element. The four generic names are skipped, SelectedID is read by name
      // from st, and each SetItem element is loaded into a new item through its IXPersistable
      // implementation. Anything else is kept for save.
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

          // load selected ID value
          case "SelectedID":
            this.SelectedID = st.GetElementValue ( "SelectedID", 0 );
            break;


          // load set items
          case "SetItem":
            {
              // Built with the internal constructor, so Name and ID come only from the element's
              // attributes.
              var setItem = new AnalysisParameterSetItem();
              node.LoadElementData ( setItem );


              this.Set.Add ( setItem );
            }
            break;

          default:
            storage.SetElement ( node );
            break;
        }
      }
    }


    /// <summary/>
    protected override void SaveToXmlCore ( IXStorage st )
    {
      base.SaveToXmlCore ( st );

      // set selected ID
      st.SetElementValue ( "SelectedID", this.SelectedID );

      // set set items
      foreach ( var setItem in this.Set )
      {
        // Each item becomes its own SetItem element, in list order, which is the order the loader
        // restores.
        st.SaveAddElementData ( "SetItem", setItem );
      }


      // set custom storage context 
      foreach ( var customNode in this.storage.GetElements() )
      {
        // Kept unknown elements are written last, after SelectedID and the items.
        st.SetElement ( customNode );
      }

    }


    #endregion

  }
}
