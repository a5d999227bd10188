/*
 * Pairs a document with the content control that shows it. Close and Dispose release both the same
 * way, after which Document and DocumentControl return null.
 */
#region Using directives

using System;
using System.Runtime.Remoting;
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.App;

#endregion Using directives

namespace Zenlelio.Micro.Document {
  public sealed class DocumentContainer : IDisposable {

    public ObbevikDocument document;
    public ContentControl documentControl;

    #region Constructor


    public DocumentContainer(ObbevikDocument document) {
      this.document = document;
    }
    #endregion

    public ObbevikDocument Document {
      get {
        return document;
      }
    }

    public ContentControl DocumentControl {
      get {
        return documentControl;
      }
      set {
        documentControl = value;
      }
    }

    /// <summary>
    /// Close document 
    /// </summary>
    public void Close() {
      this.Dispose();
    }

    #region IDisposable Members

    /// <summary>
    /// A second call is harmless, because the control is already null and so is not disposed again.
    /// </summary>
    public void Dispose() {

      this.document = null;

      // Release control on self
      if (this.documentControl as IDisposable != null) {
        ((IDisposable)this.documentControl).Dispose();
      }
      this.documentControl = null;
    }

    #endregion

  }

}
