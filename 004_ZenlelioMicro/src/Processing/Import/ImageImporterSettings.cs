/*
 * Holds every option for one image import and round-trips it through an IXStorage tree.
 * LoadFromXml reads the top-level values first. It then rebuilds each nested settings object from
 * the child element with its name, handing that element to LoadElementData. SaveToXml mirrors this
 * by letting each nested object add its own named element under the given store. Element names on
 * both sides must match for settings to survive a save and reload, and each nested type reads and
 * writes only its own fields.
 */
using System;
using System.Collections.Generic;
using CyriTix.View;

namespace Zenlelio.Micro.Processing.Import
{
  public class ImageImporterSettings : IImageImporterSettings, IXPersistable
  {
    public ImageImportMode ImportMode { get; set; }

    public IList<ImportChannelSettings> Channels { get; set; }

    public IList<ImageFileInfo> Files { get; set; }

    public IList<AutomaticImageDimension> Dimensions { get; set; }

    public ZStackSettings ZStackSettings { get; set; }

    public TimeSeriesSettings TimeSeriesSettings { get; set; }
    public ScalingSettings Scaling { get; set; }

    /// <summary>
    /// Gets or sets the newly created tile settings (may be null).
    /// </summary>
    /// <value>The tiles settings.</value>
    public TilesSettings TilesSettings { get; set; }

    public PositionSettings PositionSettings { get; set; }
    
    public string Prefix { get; set; }

    public string Suffix { get; set; }

    public bool IsMosaicImage { get; set; }

    public bool IsMultiPageImage { get; set; }
    
    public ImageFileInfo MultiPageFile { get; set; }

    /// <summary>
    /// Defines how to import data having a multichannel definition. False means, we use a monochrome dataset per definition. 
    /// True means, we use a multichannel Dataset per definition.
    /// </summary>
    public bool UseMultiChannelDefinition { get; set; }

    public void LoadFromXml(IXStorage st)
    {
      // Name matching ignores case and a missing element falls back to Automatic, but a name that
      // matches no ImageImportMode member makes Enum.Parse throw ArgumentException before any
      // other field is read.
      this.ImportMode = (ImageImportMode)Enum.Parse(typeof(ImageImportMode), st.GetElementValue(@"ImportMode", @"Automatic"), true);

      IXStorage chs = st.GetElement(@"Channels");
      if (chs != null)
      {
        var chlist = chs.GetElements(@"Channel");
        // Channels is replaced only when at least one Channel element exists; with no Channels
        // element, or an empty one, the previous list stays, which is null on a new instance.
        if ((chlist != null) && (chlist.Length > 0))
        {
          this.Channels = new List<ImportChannelSettings>();
          foreach (var chStor in chlist)
          {
            // Each channel gets a fresh ChannelSetting up front, since ImportChannelSettings only
            // loads into an existing setting and never creates one.
            var chImpSetItem = new ImportChannelSettings(new ChannelSetting());
            chStor.LoadElementData(chImpSetItem);
            this.Channels.Add(chImpSetItem);
          }
        }
      }

      IXStorage files = st.GetElement(@"Files");
      // Unlike Channels, Files and Dimensions are always reset to empty lists, so they are never
      // null after a load, even when their element is missing.
      this.Files = new List<ImageFileInfo>();
      if (files != null)
      {
        IXStorage[] sfl = files.GetElements(@"File");
        if ((sfl != null) && (sfl.Length > 0))
        {
          foreach (IXStorage fstor in sfl)
          {
            var file = new ImageFileInfo(null);
            fstor.LoadElementData(file);
            this.Files.Add(file);
          }
        }
      }

      var dimsStor = st.GetElement(@"Dimensions");
      this.Dimensions = new List<AutomaticImageDimension>();
      if (dimsStor != null)
      {
        var dims = dimsStor.GetElements(@"AutomaticImageDimension");
        if (dims != null && dims.Length > 0)
        {
          foreach (var dimStor in dims)
          {
            var dim = new AutomaticImageDimension();
            dimStor.LoadElementData(dim);
            this.Dimensions.Add(dim);
          }
        }
      }

      // Each nested settings object below is created only when its element exists; otherwise the
      // property keeps its current value, which is null on a new instance.
      var zStor = st.GetElement(@"ZStackSettings");
      if (zStor != null)
      {
        this.ZStackSettings = new ZStackSettings();
        zStor.LoadElementData(this.ZStackSettings);
      }

      var tStor = st.GetElement(@"TimeSeriesSettings");
      if (tStor != null)
      {
        this.TimeSeriesSettings = new TimeSeriesSettings();
        tStor.LoadElementData(this.TimeSeriesSettings);
      }

      var tilStor = st.GetElement(@"TilesSettings");
      if (tilStor != null)
      {
        this.TilesSettings = new TilesSettings();
        tilStor.LoadElementData(this.TilesSettings);
      }

      // Nested types create their own element on save, under names these lookups must match:
      // ScalingSettings for the Scaling property and Positions for PositionSettings.
      var scalingStor = st.GetElement(@"ScalingSettings");

      if (scalingStor != null)
      {
        this.Scaling = new ScalingSettings();
        scalingStor.LoadElementData(this.Scaling);
      }

      var posStor = st.GetElement(@"Positions");
      if (posStor != null)
      {
        this.PositionSettings = new PositionSettings();
        posStor.LoadElementData(this.PositionSettings);
      }

      this.Prefix = st.GetElementValue(@"Prefix", String.Empty);
      this.Suffix = st.GetElementValue(@"Suffix", String.Empty);
      this.IsMosaicImage = st.GetElementValue(@"IsMosaicImage", false);
      this.IsMultiPageImage = st.GetElementValue(@"IsMultiPageImage", false);
      this.UseMultiChannelDefinition = st.GetElementValue(@"UseMultiChannelDefinition", false);

      var multiPageFileStor = st.GetElement(@"MultiPageFile");
      if (multiPageFileStor != null)
      {
        // Only a File child of MultiPageFile is read, so whatever ImageFileInfo.SaveToXml writes
        // into the MultiPageFile element must appear as a File element for the file to come back.
        IXStorage fileStor = multiPageFileStor.GetElement(@"File");
        if (fileStor != null)
        {
          this.MultiPageFile = new ImageFileInfo(null);
          fileStor.LoadElementData(this.MultiPageFile);
        }
      }
    }

    public void SaveToXml(IXStorage st)
    {
      st.AddElementValue(@"ImportMode", this.ImportMode);

      if (this.Channels != null && this.Channels.Count > 0)
      {
        var chsStor = st.AddElement(@"Channels");
        foreach (var itm in this.Channels)
        {
          var chStor = chsStor.AddElement(@"Channel");
          itm.SaveToXml(chStor);
        }
      }

      if (this.Files != null && this.Files.Count > 0)
      {
        var filesStor = st.AddElement(@"Files");
        foreach (var itm in this.Files)
        {
          // Each ImageFileInfo is handed the Files store itself, so it has to add its own File
          // child for the loader to find it.
          itm.SaveToXml(filesStor);
        }
      }

      if (this.Dimensions != null && this.Dimensions.Count > 0)
      {
        var dimsStor = st.AddElement(@"Dimensions");
        foreach (var itm in this.Dimensions)
        {
          itm.SaveToXml(dimsStor);
        }
      }

      if (this.ZStackSettings != null)
      {
        this.ZStackSettings.SaveToXml(st);
      }

      if (this.TimeSeriesSettings != null)
      {
        this.TimeSeriesSettings.SaveToXml(st);
      }

      if (this.TilesSettings != null)
      {
        this.TilesSettings.SaveToXml(st);
      }

      if (this.Scaling != null)
      {
        this.Scaling.SaveToXml(st);
      }

      if (this.PositionSettings != null)
      {
        this.PositionSettings.SaveToXml(st);
      }

      st.AddElementValue(@"Prefix", this.Prefix);
      st.AddElementValue(@"Suffix", this.Suffix);

      st.AddElementValue(@"IsMosaicImage", this.IsMosaicImage);
      st.AddElementValue(@"IsMultiPageImage", this.IsMultiPageImage);
      st.AddElementValue(@"UseMultiChannelDefinition", this.UseMultiChannelDefinition);
      
      if (this.MultiPageFile != null)
      {
        var multipageStor = st.AddElement(@"MultiPageFile");
        this.MultiPageFile.SaveToXml(multipageStor);
      }
    }

  }

}
