/*
 * Holds a named class with a low bound, a high bound and a value, as plain settable data with
 * defaults of empty and zero.
 */
namespace Zenlelio.Micro.Processing
{
  public class ClassDefinition
  {
    /// <summary>
    /// No check ties the fields together, so nothing keeps LowBound at or below HighBound.
    /// </summary>
    private string className = string.Empty;
    private double lowBound = 0.0;
    private double highBound = 0.0;
    private double classValue = 0.0;

    public ClassDefinition()
    {
    }

    public string ClassName
    {
      get { return className; }
      set { className = value; }
    }

    public double LowBound
    {
      get { return lowBound; }
      set { lowBound = value; }
    }

    public double HighBound
    {
      get { return highBound; }
      set { highBound = value; }
    }

    public double ClassValue
    {
      get { return classValue; }
      set { classValue = value; }
    }
  }
}
