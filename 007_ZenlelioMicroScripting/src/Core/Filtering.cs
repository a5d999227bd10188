/*
 * Groups the filtering sub-objects for scripts: settings, edge, smoothing and sharpening
 * operations each hang off one property. Every property creates its object on first read and
 * returns that same instance afterwards. One Filtering object therefore hands out exactly one of
 * each for its whole life.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Windows;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Application;
using CyriTix;
using Zenlelio.Micro.Scripting.Enumerations;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Scripting.ProcessingSettings;


namespace Zenlelio.Micro.Scripting.Core
{
    public class Filtering : StandardOleMarshalObject
    {
        public Zenlelio.Micro.Scripting.ProcessingSettings.FilteringSettings Settings
        {
            get
            {
                // The null check makes creation lazy. This class never resets the fields, so any
                // state kept inside a sub-object persists between reads.
                if (this.settings == null)
                {
                    this.settings = new Zenlelio.Micro.Scripting.ProcessingSettings.FilteringSettings();
                }
                return this.settings;
            }
        }

        public FilteringEdges Edges
        {
            get
            {
                if (this.edges == null)
                {
                    this.edges = new FilteringEdges();
                }
                return this.edges;
            }
        }

        public FilteringSmooth Smooth
        {
            get
            {
                if (this.smooth == null)
                {
                    this.smooth = new FilteringSmooth();
                }
                return this.smooth;
            }
        }

        public FilteringSharpen Sharpen
        {
            get
            {
                if (this.sharpen == null)
                {
                    this.sharpen = new FilteringSharpen();
                }
                return this.sharpen;
            }
        }
        /// <summary>
        /// Backing fields, each null until its matching property is first read.
        /// </summary>
        private Zenlelio.Micro.Scripting.ProcessingSettings.FilteringSettings settings;
        private FilteringEdges edges;
        private FilteringSmooth smooth;
        private FilteringSharpen sharpen;
    }
}
