/*
 * Converts task progress objects to and from XML strings, where the root element's name selects
 * one of three progress types and each type saves and loads its own attributes on that element. An
 * unknown root name gives null, and an unknown progress type gives an empty string.
 * TaskProgressIndeterminate is the progress type with no percentage: it reports -1, never asks for
 * an update, and keeps only a status text, stored in the StatusText attribute.
 */
using System;
using System.IO;
using System.Xml;
using Zenlelio.Micro.Cameras.Primitives;
using Zenlelio.Micro.Diagnostics;
using CyriTix;
using Zenlelio.Micro.Interfaces;
namespace Zenlelio.Micro.Cameras
{
  // task progress
  public class TaskProgressHelper
  {
    // create a task progress object from XML
    public static ITaskProgress CreateTaskProgressFromXml(string xml)
    {
      StringReader input = new StringReader(xml);
      XmlTextReader reader = new XmlTextReader(input);
      // With DTD processing prohibited, Load throws on any input that contains a DTD.
      reader.DtdProcessing = DtdProcessing.Prohibit;
      XmlDocument document = new XmlDocument();

      document.Load(reader);
      // DocumentElement is the root element, even when a declaration, comment or processing
      // instruction comes before it.
      XmlElement documentElement = document.DocumentElement;
      ITaskProgress progress = null;
      if (documentElement.Name == "TaskProgressPercent")
      {
        // The constructor arguments are placeholders here, because LoadFromXml then sets the state
        // from the element.
        TaskProgressPercent p = new TaskProgressPercent(0, 0);
        p.LoadFromXml(document,
                      documentElement);
        progress = p;
      }
      else if (documentElement.Name == "TaskProgressIndeterminate")
      {
        TaskProgressIndeterminate p =
          new TaskProgressIndeterminate();
        p.LoadFromXml(document,
                      documentElement);
        progress = p;
      }
      else if (documentElement.Name == "TaskProgressTimer")
      {
        TaskProgressTimer p = new TaskProgressTimer(0);
        p.LoadFromXml(document,
                      documentElement);
        progress = p;
      }

      // A root name other than the three listed returns null rather than throwing.
      return progress;
    }

    // generate XML as a string for a task progress object
    public static string ToXml(ITaskProgress progress)
    {
      // set up output
      StringWriter textOut = new StringWriter();
      XmlDocument document = new XmlDocument();

      // generate different XML based on progress type
      XmlElement rootElement = null;
      IXmlDomPersistable xmlPersistable = null;
      if (progress is TaskProgressPercent)
      {
        xmlPersistable = (TaskProgressPercent)progress;
        rootElement = document.CreateElement("TaskProgressPercent");
      }
      else if (progress is TaskProgressIndeterminate)
      {
        xmlPersistable = (TaskProgressIndeterminate)progress;
        rootElement = document.CreateElement("TaskProgressIndeterminate");
      }
      else if (progress is TaskProgressTimer)
      {
        xmlPersistable = (TaskProgressTimer)progress;
        rootElement = document.CreateElement("TaskProgressTimer");
      }

      // generate XML
      if (xmlPersistable != null)
      {
        // set up document and insert root element
        document.AppendChild(rootElement);

        // generate XML
        xmlPersistable.SaveToXml(document, rootElement);

        // output the XML
        XmlTextWriter writer = new XmlTextWriter(textOut);
        // WriteContentTo writes the document's children only, so the string starts at the root
        // element with no declaration.
        document.WriteContentTo(writer);
      }

      // return XML as a string
      return textOut.ToString();
    }
  }

  // an indeterminate progress status
  public class TaskProgressIndeterminate : ITaskProgress,
    ICloneable, IXmlDomPersistable
  {
    private string statusText;

    public TaskProgressIndeterminate()
    {
      this.statusText = string.Empty;
    }

    public TaskProgressIndeterminate(string status)
    {
      // A null status is stored as an empty string, so Description never returns null from this
      // constructor.
      this.statusText = string.IsNullOrEmpty(status) ?
        string.Empty : status;
    }

    #region ITaskProgress
    public virtual string Description
    {
      get
      {
        return statusText;
      }
    }

    public virtual int Progress
    {
      get
      {
        // Always -1, which marks progress that has no percentage.
        return -1;
      }
    }

    public virtual bool NeedsUpdate
    {
      get
      {
        return false;
      }
    }
    #endregion ITaskProgress

    public string StatusText
    {
      get
      {
        return statusText;
      }
      set
      {
        statusText = value;
      }
    }

    #region ICloneable
    public virtual object Clone()
    {
      // The copy gets the same status text and nothing else, since the text is the only state.
      return new TaskProgressIndeterminate(this.statusText);
    }
    #endregion ICloneable

    #region IXmlDomPersistable
    public virtual void SaveToXml(XmlDocument document, XmlElement element)
    {
      element.SetAttribute("StatusText", statusText);
    }

    public virtual void LoadFromXml(XmlDocument document, XmlElement element)
    {
      // XmlElement.GetAttribute returns an empty string when the attribute is missing, so loading
      // a bare element gives empty status text.
      statusText = element.GetAttribute("StatusText", string.Empty);
    }
    #endregion IXmlDomPersistable

  }
}
