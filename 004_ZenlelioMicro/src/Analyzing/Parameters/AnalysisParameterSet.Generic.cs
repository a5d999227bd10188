/*
 * Generic variant of the set parameter that keeps its members in a HashSet, so values equal under
 * T's equality are stored once. Complement raises PropertyChanged on every assignment but never
 * calls Touch. ToString prints the members comma-separated in brackets that are reversed when
 * Complement is true, e.g. [1, 2] or ]1, 2[.
 */
using System.Collections.Generic;
using System.Text;

namespace Zenlelio.Micro.Analyzing.Parameters
{
  /// <summary/>
  public class AnalysisParameterSet<T> : AnalysisParameterBase where T : new()
  {
    private bool complement;
    /// <summary>
    /// ToString prints the members in the HashSet's enumeration order, which is not tied to
    /// insertion order.
    /// </summary>
    private HashSet<T> set = new HashSet<T> ( );

    /// <summary/>
    public AnalysisParameterSet ( string key )
      : base ( key, "Set" )
    {
    }


    /// <summary/>
    internal AnalysisParameterSet()
      : this(string.Empty)
    {
      this.Complement = false;
    }


    /// <summary/>
    public HashSet<T> Set
    {
      get { return this.set; }
      set { this.set = value; }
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
        this.complement = value;
        OnPropertyChanged ( "Complement" );
      }
    }


    /// <summary/>
    public override string ToString()
    {
      StringBuilder s = new StringBuilder();

      if ( this.Complement == true )
        s.Append ( "]" );
      else
        s.Append ( "[" );

      int i = 0;

      foreach ( T item in this.Set )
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
  }
}
