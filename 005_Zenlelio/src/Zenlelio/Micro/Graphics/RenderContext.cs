/*
 * Holds the settings a renderer reads while drawing a graphic element: zoom scale, visible
 * viewport, container size in document units, picture alignment, minimum stroke thickness and
 * several rendering flags. It is a plain mutable property bag with no validation or change
 * notification, so every reader sees exactly what was last assigned. RenderPanel passes a freshly
 * constructed instance to its owner on each render, so that caller always receives the defaults
 * below.
 */
using System.Windows;
using System.ComponentModel;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Graphics
{
   [EditorBrowsable(EditorBrowsableState.Advanced)]
	public class RenderContext
   {
      /// <summary>
      /// Defaults to 1.0, meaning no zoom; every other numeric field starts at 0.
      /// </summary>
      private double scale = 1.0;

      private double minStrokeThickness;
      /// <summary>
      /// Viewport and ContainerExtent start as Rect.Empty and Size.Empty until a caller assigns
      /// real values.
      /// </summary>
      private Rect viewport = Rect.Empty;
      private Size containerExtent = Size.Empty;
      private PictureAlignment pictureAlignment;
      /// <summary>
      /// All three flags start false.
      /// </summary>
      private bool disableFullSizeRendering;
      private bool forceViewportRendering;
      private bool isSelected;

      public double Scale
      {
         get
         {
            return scale;
         }
         set
         {
            scale = value;
         }
      }

      public Rect Viewport
      {
         get
         {
            return viewport;
         }
         set
         {
            viewport = value;
         }
      }

      /// <summary>Container extent in logical (document) units</summary>
      public Size ContainerExtent
      {
         get
         {
            return containerExtent;
         }
         set
         {
            containerExtent = value;
         }
      }

      public PictureAlignment PictureAlignment
      {
         get
         {
            return pictureAlignment;
         }
         set
         {
            pictureAlignment = value;
         }
      }

      public bool DisableFullSizeRendering
      {
         get
         {
            return disableFullSizeRendering;
         }
         set
         {
            disableFullSizeRendering = value;
         }
      }

      public double MinStrokeThickness
      {
         get
         {
            return minStrokeThickness;
         }
         set
         {
            minStrokeThickness = value;
         }
      }

      public bool ForceViewportRendering
      {
         get
         {
            return forceViewportRendering;
         }
         set
         {
            forceViewportRendering = value;
         }
      }

      public bool IsSelected
      {
         get
         {
            return isSelected;
         }
         set
         {
            isSelected = value;
         }
      }
   }
}
