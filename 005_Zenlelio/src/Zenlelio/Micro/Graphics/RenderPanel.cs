/*
 * A WPF control that draws by forwarding OnRender to an owner object held through a weak
 * reference. The owner is given in the constructor or through SetOwner and must implement
 * IVisualizeGraphicElement; otherwise only the base control renders. Redrawing is requested either
 * by setting the public ModificationId or by calling Invalidate, which bumps a private counter.
 * Both properties are registered with AffectsRender, so any change of value makes WPF schedule a
 * new OnRender pass.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Graphics
{
  /// <summary>Graphics adorner base panel</summary>
  [EditorBrowsable(EditorBrowsableState.Advanced)]
	public class RenderPanel : Control
	{
      /// <summary>Denpendency property modification id</summary>
      public static readonly DependencyProperty ModificationIdProperty = DependencyProperty.Register("ModificationId", typeof(int), typeof(RenderPanel),
                                                    new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsRender));

      /// <summary>Internal dependency property</summary>
      private static readonly DependencyProperty InternalModificationIdProperty = DependencyProperty.Register("InternalModificationId", typeof(int),
                                                                                        typeof(RenderPanel), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsRender));
      public RenderPanel()
      {

      }

      /// <summary>
      /// Keeps only a weak reference, so the panel does not keep its owner alive.
      /// </summary>
      public RenderPanel(System.WeakReference owner)
      {
         this.owner = owner;
      }

       /// <summary>Render parameter</summary>
      public int ModificationId
      {
         get
         {
            return (int)GetValue(ModificationIdProperty);
         }
         set
         {
            SetValue(ModificationIdProperty, value);
         }
      }

      /// <summary>Invalidates drawing</summary>
      public void Invalidate()
      {
         // Adding one always changes the value, so AffectsRender forces a repaint even when
         // nothing else changed.
         int id = (int)GetValue(InternalModificationIdProperty);
         SetValue(InternalModificationIdProperty, id + 1);
         // The panel is also made visible, so a hidden panel reappears with the next render.
         Visibility = System.Windows.Visibility.Visible;
      }

      /// <summary>Owner control</summary>
      public void SetOwner(System.WeakReference owner)
      {
         this.owner = owner;
      }

      /// <summary>Calls the panel's rendering</summary>
      /// <param name="drawingContext">Drawing context</param>
      protected override void OnRender(DrawingContext drawingContext)
      {
         base.OnRender(drawingContext);
         if (owner != null)
         {
            // If the owner has been collected, Target is null and nothing beyond the base control
            // is drawn.
            IVisualizeGraphicElement target = owner.Target as IVisualizeGraphicElement;
            if (target != null)
            {
               // Each pass gets a new RenderContext with default settings such as Scale 1.0.
               target.Render(drawingContext, new RenderContext());
            }
         }
      }

      /// <summary>Weak reference to the owner of the panel</summary>
      private WeakReference owner;
   }
}
