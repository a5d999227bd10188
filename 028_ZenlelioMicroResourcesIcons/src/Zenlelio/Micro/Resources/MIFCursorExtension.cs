/*
 * Supplies custom WPF cursors to code and XAML. The static Cursors class exposes one property per
 * cursor. Each getter loads a .cur or .ani stream embedded in this assembly on first use, then
 * caches the Cursor in a shared dictionary, so later reads return the same instance. The MIFCursor
 * markup extension takes a cursor name and uses reflection to find the public static property of
 * that name on Cursors. It returns whatever that getter returns, so an unknown name or an
 * unloadable stream yields null rather than an error, while an empty name throws
 * InvalidOperationException.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using System.Windows.Markup;

namespace Zenlelio.Micro.Resources
{
  /// <summary>
  /// Tells XAML tooling that ProvideValue yields a Cursor, although a failed lookup returns null.
  /// </summary>
  [MarkupExtensionReturnType(typeof(Cursor))]
  public class MIFCursorExtension : MarkupExtension
  {
    /// <summary>
    /// Name of a public static property on this namespace's Cursors class, such as "Crosshair"; it
    /// is set through the name constructor or through Member.
    /// </summary>
    private string _cursorName;

    /// <summary>
    /// Used with named-argument syntax such as Member=Crosshair; the name must be set before
    /// ProvideValue runs.
    /// </summary>
    public MIFCursorExtension()
    {
    }

    /// <summary>
    /// Used with positional syntax: {MIFCursor Crosshair} passes "Crosshair" here.
    /// </summary>
    public MIFCursorExtension(string cursorName)
    {
      _cursorName = cursorName;
    }

    /// <summary>
    /// Resolves the name when the markup loads. Trace for "ZoomIn": GetProperty finds
    /// Cursors.ZoomIn, and invoking its getter returns either the cached cursor or one freshly
    /// loaded from ZoomIn.cur in the embedded resources. The service provider is not used.
    /// </summary>
    public override object ProvideValue(IServiceProvider serviceProvider)
    {
      // A null or empty name cannot select a property, so this fails with an exception rather than
      // returning null.
      if (String.IsNullOrEmpty(_cursorName))
      {
        throw new InvalidOperationException(string.Format("MarkupExtensionStaticMember"));
      }

      // Inside this namespace the unqualified name binds to the Cursors class declared below, not
      // to System.Windows.Input.Cursors, so only the custom cursors are reachable.
      Type cursorsType = typeof(Cursors);
      if (cursorsType == null)
        return null;

      // The lookup is case-sensitive and sees only public properties, so a misspelling such as
      // "crosshair" makes the markup receive null.
      PropertyInfo pInfo = cursorsType.GetProperty(_cursorName);
      if (pInfo == null)
        return null;

      MethodInfo mInfo = pInfo.GetGetMethod();
      if (mInfo == null)
        return null;

      // The getter is static, so the target argument is ignored; the result can itself be null
      // when the resource is missing or cannot be read.
      return mInfo.Invoke(cursorsType, null);
    }

    /// <summary>
    /// Maps Member to the constructor's cursorName parameter so serializers can write the value
    /// positionally.
    /// </summary>
    [ConstructorArgument("cursorName")]
    public string Member
    {
      get
      {
        return  _cursorName;
      }

      set
      {
        _cursorName = value;
      }
    }
  }

  /// <summary>
  /// Every public property routes through GetCursor. Each name it passes must match an embedded
  /// resource named Zenlelio.Micro.Resources.Cursors.&lt;name&gt;.cur, or .ani for animated
  /// cursors.
  /// </summary>
  public static class Cursors
  {
    /// <summary>
    /// Creates the cache before any property getter can run, because GetCursor reads it without a
    /// null check.
    /// </summary>
    static Cursors()
    {
      mifCursors = new System.Collections.Generic.Dictionary<string, Cursor>();
    }

    #region Functions

    static Cursor GetCursor(string cursorString)
    {
      return GetCursor(cursorString, false);
    }

    /// <summary>
    /// Selects the .ani extension; only ActiveWorker and Working use it.
    /// </summary>
    static Cursor GetAnimatedCursor(string cursorString)
    {
      return GetCursor(cursorString, true);
    }

    /// <summary>
    /// Returns the cached cursor when there is one. Otherwise it loads the embedded stream, for
    /// example "Zenlelio.Micro.Resources.Cursors.Crosshair.cur", or ".ani" when animated. The cache
    /// key is the bare name, so a static and an animated cursor with the same name would share one
    /// entry.
    /// </summary>
    static Cursor GetCursor(string cursorString, bool animated)
    {
      // On a cache hit, every caller gets the same Cursor object. Failed loads are never added, so
      // a missing resource is searched for again on each read.
      if (mifCursors.ContainsKey(cursorString))
      {
        return mifCursors[cursorString];
      }

      // Resources are read from the assembly that defines this class, regardless of which assembly
      // the caller is in.
      Assembly executingAssembly = Assembly.GetAssembly(typeof(Cursors));
      if (executingAssembly == null)
        return null;

      string streamName = "Zenlelio.Micro.Resources.Cursors." + cursorString;
      if (animated)
      {
        streamName += ".ani";
      }
      else
      {
        streamName += ".cur";
      }
      
      // The stream is disposed when this block exits, whether or not a Cursor was built.
      using (System.IO.Stream strm = executingAssembly.GetManifestResourceStream(streamName))
      {
        // No resource has that exact name, so this returns null and caches nothing.
        if (strm == null)
          return null;

        try
        {
          // The entry is added only after construction succeeds, so the dictionary holds only
          // fully built cursors.
          Cursor cur = new Cursor(strm);
          mifCursors.Add(cursorString, cur);
          return cur;
        }
        catch (ArgumentException)
        {
          strm.Position = 0;
        }
      }
      // Reached only when the stream's content could not be turned into a cursor.
      return null;
    }

    #endregion
    /// <summary>
    /// Cache keyed by bare cursor name; it holds only successfully loaded cursors, and no code here
    /// removes entries.
    /// </summary>
    private static System.Collections.Generic.Dictionary<string, Cursor> mifCursors;

    #region Properties

    /// <summary>
    /// Animated: GetAnimatedCursor loads ActiveWorker.ani.
    /// </summary>
    public static System.Windows.Input.Cursor ActiveWorker
    {
      get
      {
        return GetAnimatedCursor("ActiveWorker");
      }
    }

    /// <summary>
    /// Non-animated cursors load &lt;name&gt;.cur, here Crosshair.cur, and return null if that
    /// resource is absent.
    /// </summary>
    public static System.Windows.Input.Cursor Crosshair
    {
      get
      {
        return GetCursor("Crosshair");
      }
    }

    public static System.Windows.Input.Cursor DragNESW
    {
      get
      {
        return GetCursor("DragNESW");
      }
    }

    public static System.Windows.Input.Cursor DragNS
    {
      get
      {
        return GetCursor("DragNS");
      }
    }

    public static System.Windows.Input.Cursor DragNWSE
    {
      get
      {
        return GetCursor("DragNWSE");
      }
    }

    public static System.Windows.Input.Cursor DragWE
    {
      get
      {
        return GetCursor("DragWE");
      }
    }

    public static System.Windows.Input.Cursor HandDefault
    {
      get
      {
        return GetCursor("HandDefault");
      }
    }

    public static System.Windows.Input.Cursor HandGrab
    {
      get
      {
        return GetCursor("HandGrab");
      }
    }

    public static System.Windows.Input.Cursor HandLink
    {
      get
      {
        return GetCursor("HandLink");
      }
    }

    public static System.Windows.Input.Cursor HandMove
    {
      get
      {
        return GetCursor("HandMove");
      }
    }

    public static System.Windows.Input.Cursor MoveObject
    {
      get
      {
        return GetCursor("MoveObject");
      }
    }

    public static System.Windows.Input.Cursor SelectAnchorPoint
    {
      get
      {
        return GetCursor("SelectAnchorPoint");
      }
    }

    public static System.Windows.Input.Cursor SelectBezierCurve
    {
      get
      {
        return GetCursor("SelectBezierCurve");
      }
    }

    public static System.Windows.Input.Cursor SelectDefault
    {
      get
      {
        return GetCursor("SelectDefault");
      }
    }

    public static System.Windows.Input.Cursor SelectLineSegment
    {
      get
      {
        return GetCursor("SelectLineSegment");
      }
    }

    public static System.Windows.Input.Cursor SelectSeperate
    {
      get
      {
        return GetCursor("SelectSeperate");
      }
    }

    public static System.Windows.Input.Cursor PenToolAddPoint
    {
      get
      {
        return GetCursor("PenToolAddPoint");
      }
    }

    public static System.Windows.Input.Cursor PenToolCloseShape
    {
      get
      {
        return GetCursor("PenToolCloseShape");
      }
    }

    public static System.Windows.Input.Cursor PenToolDefault
    {
      get
      {
        return GetCursor("PenToolDefault");
      }
    }

    public static System.Windows.Input.Cursor PenToolDeletePoint
    {
      get
      {
        return GetCursor("PenToolDeletePoint");
      }
    }

    public static System.Windows.Input.Cursor Rotation
    {
      get
      {
        return GetCursor("Rotation");
      }
    }

    public static System.Windows.Input.Cursor RotationHover
    {
      get
      {
        return GetCursor("RotationHover");
      }
    }

    public static System.Windows.Input.Cursor Stamp
    {
      get
      {
        return GetCursor("Stamp");
      }
    }

    public static System.Windows.Input.Cursor Text1
    {
      get
      {
        return GetCursor("Text1");
      }
    }

    public static System.Windows.Input.Cursor Text2
    {
      get
      {
        return GetCursor("Text2");
      }
    }

    public static System.Windows.Input.Cursor TurnNES
    {
      get
      {
        return GetCursor("TurnNES");
      }
    }

    public static System.Windows.Input.Cursor TurnNESE
    {
      get
      {
        return GetCursor("TurnNESE");
      }
    }

    public static System.Windows.Input.Cursor TurnNSE
    {
      get
      {
        return GetCursor("TurnNSE");
      }
    }

    public static System.Windows.Input.Cursor TurnNSW
    {
      get
      {
        return GetCursor("TurnNSW");
      }
    }

    public static System.Windows.Input.Cursor TurnNWNE
    {
      get
      {
        return GetCursor("TurnNWNE");
      }
    }

    public static System.Windows.Input.Cursor TurnNWS
    {
      get
      {
        return GetCursor("TurnNWS");
      }
    }

    public static System.Windows.Input.Cursor TurnNWSW
    {
      get
      {
        return GetCursor("TurnNWSW");
      }
    }

    public static System.Windows.Input.Cursor TurnSWSE
    {
      get
      {
        return GetCursor("TurnSWSE");
      }
    }

    /// <summary>
    /// The other animated cursor, loaded from Working.ani.
    /// </summary>
    public static System.Windows.Input.Cursor Working
    {
      get
      {
        return GetAnimatedCursor("Working");
      }
    }

    public static System.Windows.Input.Cursor ZoomIn
    {
      get
      {
        return GetCursor("ZoomIn");
      }
    }

    public static System.Windows.Input.Cursor ZoomOut
    {
      get
      {
        return GetCursor("ZoomOut");
      }
    }

    /// <summary>
    /// The colour picker cursor that pixel-picking controls show, loaded from Pipette.cur.
    /// </summary>
    public static System.Windows.Input.Cursor Pipette
    {
      // Same path as the other non-animated cursors; it returns null if Pipette.cur cannot be
      // loaded.
      get
      {
        return GetCursor("Pipette");
      }
    }

    #endregion
  }
}
