/*
 * Records lifecycle diagnostics for document objects tracked by ObjectObserver.Instance. Register
 * adds a DocumentObjectObserverEntry and then fills its creation trace. Each UpdateTraceOf method
 * builds a fresh entry, copies the stored entry's state into it, sets one stack trace and a dump
 * of the document's simple property values, and swaps it into the observer. Objects that were
 * never registered, or whose stored entry is not a DocumentObjectObserverEntry, are left
 * untouched.
 */
using System;
using System.Linq;
using System.Reflection;
using Zenlelio.Micro.Document;

namespace Zenlelio.Micro.Diagnostics
{
  /// <summary>
  /// This helper class provides methods to register document objects and change relevant properties of <see cref="DocumentObjectObserverEntry"/>.
  /// </summary>
  public class DocumentObjectObserverHelper
  {
    /// <summary>
    /// One static lock covers the whole read, copy and replace sequence of all four update methods.
    /// The observer locks each of its calls separately, so without this lock two updates for the
    /// same object could both copy the old entry and one trace would be lost.
    /// </summary>
    private static object syncObject = new object();

    /// <summary>
    /// Registers the specified object to <see cref="ObjectObserver.Instance"/> and stores the current stack trace in <see cref="DocumentObjectObserverEntry.TraceOfCreating"/>.
    /// </summary>
    /// <param name="item">The item.</param>
    public static void Register(object item)
    {
      ObjectObserver.Instance.Register(new DocumentObjectObserverEntry(item));
      // If the object already had an entry, Register keeps that entry, and this call updates the
      // trace only when that entry is a document entry.
      DocumentObjectObserverHelper.UpdateTraceOfCreating(item);
    }

    /// <summary>
    /// Updates the <see cref="DocumentObjectObserverEntry.TraceOfCreating"/> property for the specified object.
    /// </summary>
    /// <param name="item">The item.</param>
    public static void UpdateTraceOfCreating(object item)
    {
      lock (syncObject)
      {
        if (ObjectObserver.Instance.GetObjectEntry(item) is not DocumentObjectObserverEntry docInfo)
        {
          return;
        }

        var newItem = new DocumentObjectObserverEntry(item);
        // CopyProperties carries over Reference, Id, creation time and all earlier traces, so only
        // the field set next changes. The stored entry object is replaced, not modified, so lists
        // returned earlier by TakeSnapshot keep their old values.
        docInfo.CopyProperties(newItem);
        // Split with a count of 7 yields at most seven pieces, and the last piece holds the rest
        // of the text. Skip(6) therefore keeps everything after the first six pieces and drops the
        // topmost frames; a shorter trace yields null.
        newItem.TraceOfCreating = Environment.StackTrace.Split(Environment.NewLine.ToCharArray(), 7).Skip(6).FirstOrDefault();
        DocumentObjectObserverHelper.InternalUpdateOfPropertyValues(newItem, "At the moment of the document creation.");

        ObjectObserver.Instance.UpdateItem(newItem);
      }
    }

    /// <summary>
    /// Updates the <see cref="DocumentObjectObserverEntry.TraceOfOpening"/> property for the specified object.
    /// </summary>
    /// <param name="item">The item.</param>
    public static void UpdateTraceOfOpening(object item)
    {
      lock (syncObject)
      {
        if (ObjectObserver.Instance.GetObjectEntry(item) is not DocumentObjectObserverEntry docInfo)
        {
          return;
        }

        var newItem = new DocumentObjectObserverEntry(item);
        docInfo.CopyProperties(newItem);
        newItem.TraceOfOpening = Environment.StackTrace.Split(Environment.NewLine.ToCharArray(), 7).Skip(6).FirstOrDefault();
        DocumentObjectObserverHelper.InternalUpdateOfPropertyValues(newItem, "At the moment of opening of the file.");

        ObjectObserver.Instance.UpdateItem(newItem);
      }
    }

    /// <summary>
    /// Updates the <see cref="DocumentObjectObserverEntry.TraceOfClosing"/> property for the specified object.
    /// </summary>
    /// <param name="item">The item.</param>
    public static void UpdateTraceOfClosing(object item)
    {
      lock (syncObject)
      {
        if (ObjectObserver.Instance.GetObjectEntry(item) is not DocumentObjectObserverEntry docInfo)
        {
          return;
        }

        var newItem = new DocumentObjectObserverEntry(item);
        docInfo.CopyProperties(newItem);
        newItem.TraceOfClosing = Environment.StackTrace.Split(Environment.NewLine.ToCharArray(), 7).Skip(6).FirstOrDefault();
        DocumentObjectObserverHelper.InternalUpdateOfPropertyValues(newItem, "At the moment of closing of the file.");

        ObjectObserver.Instance.UpdateItem(newItem);
      }
    }

    /// <summary>
    /// Updates the <see cref="DocumentObjectObserverEntry.TraceOfDisposing"/> property for the specified object.
    /// </summary>
    /// <param name="item">The item.</param>
    public static void UpdateTraceOfDisposing(object item)
    {
      lock (syncObject)
      {
        if (ObjectObserver.Instance.GetObjectEntry(item) is not DocumentObjectObserverEntry docInfo)
        {
          return;
        }

        var newItem = new DocumentObjectObserverEntry(item);
        docInfo.CopyProperties(newItem);
        newItem.TraceOfDisposing = Environment.StackTrace.Split(Environment.NewLine.ToCharArray(), 7).Skip(6).FirstOrDefault();
        DocumentObjectObserverHelper.InternalUpdateOfPropertyValues(newItem, "At the moment of document disposal.");

        ObjectObserver.Instance.UpdateItem(newItem);
      }
    }

    /// <summary>
    /// Builds the note, a blank line, then one "Name = value" line for each instance property,
    /// public or not.
    /// </summary>
    private static void InternalUpdateOfPropertyValues(DocumentObjectObserverEntry docInfo, string additionalInfo = "")
    {
      if (docInfo.Reference.Target is not DocumentBase doc)
      {
        return;
      }

      var propertyValues = additionalInfo + Environment.NewLine + Environment.NewLine;

      try
      {
        var properties = doc.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        foreach (var proInfo in properties)
        {
          var property = proInfo.PropertyType;
          propertyValues += proInfo.Name + " = ";
          // Only primitive types and string are read. Enums, DateTime, decimal and reference types
          // are written as <not collected>, and a null value leaves the text after = empty.
          if (property.IsPrimitive || property == typeof(string))
          {
            propertyValues += proInfo.GetValue(doc, null)?.ToString();
          }
          else
          {
            propertyValues += " <not collected>";
          }

          propertyValues += Environment.NewLine;
        }
      }
      catch (Exception)
      {
      }

      // An exception from a getter, or from an indexer read without an index, ends the loop. The
      // text gathered up to that point is still stored.
      docInfo.ValuesOfProperties = propertyValues;
    }
  }
}
