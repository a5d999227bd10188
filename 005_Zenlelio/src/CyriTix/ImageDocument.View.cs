/*
 * What views show of an image document besides its pixels: the image subsets (blocks) that an
 * acquisition wrote one after the other, which a viewer uses to number time points across blocks,
 * and the angle by which the attached slide label is turned for display.
 */
using System.Collections.ObjectModel;
using System;
using CyriTix.View;
using Zenlelio.Micro.Document;

namespace CyriTix
{
    public partial class ImageDocument
    {
        private Collection<ImageSubsetDefinition> imageSubsetDefinitions;

        private double labelRotationAngle;

        /// <summary>
        /// Whether the document was opened on data that another process writes and shares with this one (a live
        /// acquisition); views then show it through the live pane.
        /// </summary>
        public bool IsOpenedInSharedMode { get; set; }

        /// <summary>
        /// The image subsets of the document in the order they were acquired; null when the
        /// document was not written in subsets.
        /// </summary>
        public Collection<ImageSubsetDefinition> ImageSubsetDefinitions
        {
            get { return this.imageSubsetDefinitions; }
            set
            {
                this.imageSubsetDefinitions = value;
                this.OnPropertyChanged("ImageSubsetDefinitions");
            }
        }

        /// <summary>
        /// The angle in degrees by which the label attachment is turned for display.
        /// </summary>
        public double LabelRotationAngle
        {
            get { return this.labelRotationAngle; }
            set
            {
                if (this.labelRotationAngle != value)
                {
                    this.labelRotationAngle = value;
                    this.OnPropertyChanged("LabelRotationAngle");
                }
            }
        }

        /// <summary>
        /// Occurs when the data changed inside given bounds (<see cref="DataChangedEventArgs.Bounds"/>), after DataChanged.
        /// </summary>
        public event EventHandler<DataChangedEventArgs> RegionDataChanged;

        /// <summary>
        /// Occurs when the structure of the image (its bounds or pixel type) changed.
        /// </summary>
        public event EventHandler ImageStructureChanged;

        /// <summary>
        /// Raises ImageStructureChanged.
        /// </summary>
        protected void OnImageStructureChanged()
        {
            this.ImageStructureChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises DataChanged and, for a change inside given bounds, RegionDataChanged.
        /// </summary>
        protected override void OnDataChanged(DataChangedEventArgs e)
        {
            base.OnDataChanged(e);
            if (e.Bounds != null)
            {
                this.RegionDataChanged?.Invoke(this, e);
            }
        }
    }
}
