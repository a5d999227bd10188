/*
 * Gives scripts read-only access to an image subset's extent in every dimension by wrapping a
 * SubsetBounds. Each dimension letter has a Start property for the first index and a Size property
 * for the count. The Is flags, Dimensionality and InfoText are all computed by the wrapped bounds,
 * not here. The wrapper can start from default bounds, from an existing image's bounds, or
 * internally from a given SubsetBounds. No public property changes the bounds; only code that
 * holds Core or the wrapped object can.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media.Media3D;
using CyriTix;
using Zenlelio.Micro.Scripting.Core;

namespace Zenlelio.Micro.Scripting
{
    /// <summary>
    /// A class which contains the description of an image contained in an image container(dimensions and current position within dimensions)
    /// </summary>
    public class ZenBounds : StandardOleMarshalObject
    {
        /// <summary>
        /// Every dimension property reads this field directly; only Core replaces a null value.
        /// </summary>
        private SubsetBounds bounds;

        /// <summary>
        /// Creates a new instance of this class with a defined size.
        /// </summary>
        public ZenBounds()
        {
            // The starting extent is whatever the SubsetBounds default constructor provides.
            bounds = new SubsetBounds();
        }

        /// <summary>
        /// Creates a new instance of this class with the size of an existing image.
        /// </summary>
        /// <param name="image">An existing image.</param>
        public ZenBounds(ZenImage image)
        {
            // Passing null for image throws NullReferenceException here; otherwise the wrapper
            // keeps whatever Bounds the image's core returns.
            bounds = image.Core.Bounds;
        }

        /// <summary>
        /// Accepts null. The dimension properties then throw NullReferenceException until Core has
        /// been read once, because only Core fills the field.
        /// </summary>
        internal ZenBounds(SubsetBounds bounds)
        {
            this.bounds = bounds;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [ComVisible(false)]
        public SubsetBounds Core
        {
            get
            {
                // Fills a null field with default bounds; afterwards the dimension properties read
                // this same object.
                if (bounds == null)
                {
                    bounds = new SubsetBounds();
                }
                return bounds;
            }
        }

        /// <summary>
        /// The x coordinate of the image subset.
        /// </summary>
        public int StartX
        {
            // No value is cached in this class: every Start and Size property reads the wrapped
            // bounds at the moment it is called.
            get { return bounds.StartX; }
        }

        /// <summary>
        /// The width of the image subset in pixels.
        /// </summary>
        public int SizeX
        {
            get { return bounds.SizeX; }
        }

        /// <summary>
        /// The y coordinate of the image subset.
        /// </summary>
        public int StartY
        {
            get { return bounds.StartY; }
        }

        /// <summary>
        /// The height of the image subset in pixels.
        /// </summary>
        public int SizeY
        {
            get { return bounds.SizeY; }
        }

        /// <summary>
        /// The z slice of the image subset.
        /// </summary>
        public int StartZ
        {
            get { return bounds.StartZ; }
        }

        /// <summary>
        /// The number of slices in the subset.
        /// </summary>
        public int SizeZ
        {
            get { return bounds.SizeZ; }
        }

        /// <summary>
        /// The channel of the image subset.
        /// </summary>
        public int StartC
        {
            get { return bounds.StartC; }
        }

        /// <summary>
        /// The number of channels in the subset.
        /// </summary>
        public int SizeC
        {
            get { return bounds.SizeC; }
        }

        /// <summary>
        /// The time slice of the image subset.
        /// </summary>
        public int StartT
        {
            get { return bounds.StartT; }
        }

        /// <summary>
        /// The number of time points in the subset.
        /// </summary>
        public int SizeT
        {
            get { return bounds.SizeT; }
        }

        /// <summary>
        /// The scene of the image subset.
        /// </summary>
        public int StartS
        {
            get { return bounds.StartS; }
        }

        /// <summary>
        /// The number of scenes in the subset.
        /// </summary>
        public int SizeS
        {
            get { return bounds.SizeS; }
        }

        /// <summary>
        /// The rotation index of the image subset.
        /// </summary>
        public int StartR
        {
            get { return bounds.StartR; }
        }

        /// <summary>
        /// The number of rotations in the subset.
        /// </summary>
        public int SizeR
        {
            get { return bounds.SizeR; }
        }

        /// <summary>
        /// The phase index of the image subset.
        /// </summary>
        public int StartH
        {
            get { return bounds.StartH; }
        }

        /// <summary>
        /// The number of phases in the subset.
        /// </summary>
        public int SizeH
        {
            get { return bounds.SizeH; }
        }

        /// <summary>
        /// The index of the first mosaik coordinate.
        /// </summary>
        public int StartM
        {
            get { return bounds.StartM; }
        }

        /// <summary>
        /// The number of mosaik coordinates in the subset.
        /// </summary>
        public int SizeM
        {
            get { return bounds.SizeM; }
        }

        /// <summary>
        /// The block index of the image subset.
        /// </summary>
        public int StartB
        {
            get { return bounds.StartB; }
        }

        /// <summary>
        /// The number of blocks in the subset.
        /// </summary>
        public int SizeB
        {
            get { return bounds.SizeB; }
        }

        /// <summary>
        /// The illumination index of the image subset.
        /// </summary>
        public int StartI
        {
            get { return bounds.StartI; }
        }

        /// <summary>
        /// The number of illuminations in the subset.
        /// </summary>
        public int SizeI
        {
            get { return bounds.SizeI; }
        }

        /// <summary>
        /// The view index of the image subset.
        /// </summary>
        public int StartV
        {
            get { return bounds.StartV; }
        }

        /// <summary>
        /// The number of views in the subset.
        /// </summary>
        public int SizeV
        {
            get { return bounds.SizeV; }
        }
        /// <summary>
        /// Returns true if this image subset contains a z stack.
        /// </summary>
        public bool IsZStack
        {
            // The Is flags pass through unchanged; this class adds no rule of its own for what
            // counts as a stack, a lapse or a multi-dimension subset.
            get { return bounds.IsZStack; }
        }

        /// <summary>
        /// Returns true if this image subset contains a time lapse.
        /// </summary>
        public bool IsTimeLapse
        {
            get { return bounds.IsTimeLapse; }
        }

        /// <summary>
        /// Returns true if this image subset contains more than one channel.
        /// </summary>
        public bool IsMultiChannel
        {
            get { return bounds.IsMultiChannel; }
        }

        /// <summary>
        /// Returns true if this image subset contains more than one rotation.
        /// </summary>
        public bool IsMultiRotation
        {
            get { return bounds.IsMultiRotation; }
        }

        /// <summary>
        /// Returns true if this image subset contains more than one scene.
        /// </summary>
        public bool IsMultiScene
        {
            get { return bounds.IsMultiScene; }
        }

        /// <summary>
        /// Returns true if this image subset contains more than one block.
        /// </summary>
        public bool IsMultiBlock
        {
            get { return bounds.IsMultiBlock; }
        }

        /// <summary>
        /// Returns true if this image subset contains more than one view.
        /// </summary>
        public bool IsMultiView
        {
            get { return bounds.IsMultiView; }
        }

        /// <summary>
        /// Returns true if this image subset contains more than one mosaic position.
        /// </summary>
        public bool IsTiles
        {
            get { return bounds.IsTiles; }
        }

        /// <summary>
        /// Returns the true number of significant dimensions.
        /// </summary>
        public int Dimensionality
        {
            // SubsetBounds computes this value; it is not derived here from the Size properties.
            get { return bounds.Dimensionality; }
        }

        /// <summary>
        /// Returns textual info about all of the relevant properties summarized.
        /// </summary>
        public String InfoText
        {
            // Returned unchanged, so SubsetBounds decides its format.
            get { return bounds.InfoText; }
        }
    }
}
