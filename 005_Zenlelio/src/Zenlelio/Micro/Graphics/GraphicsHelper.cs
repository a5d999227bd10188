/*
 * Walks a tree of graphic layers and elements and applies per-element updates to it. TraverseTree
 * is the shared walker: it accepts a layer collection, a single layer, an element collection or a
 * single element, and hands each element to a callback together with a caller-supplied state
 * object. Each Update method and RotateAroundSelf is a thin wrapper that passes its argument
 * through that state object and supplies the per-element action. ChangeWithScaling combines them:
 * it derives a scale from two Scaling values, then scales the geometry between two rotation
 * passes.
 */
using System;
using System.Windows.Media;
using Zenlelio.Micro.Document;
using CyriTix;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Graphics
{
   public static class GraphicsHelper
   {
      /// <summary>
      /// Callback invoked once per element; returning false aborts the remaining traversal, and
      /// TraverseTree then returns false to its caller.
      /// </summary>
      public delegate bool ProcessElement(GraphicElement element, object userState);

      /// <summary>
      /// Dispatches on the runtime type of root: layer collections recurse into each layer, a layer
      /// recurses into its Elements, and element collections or single elements reach the callback.
      /// Any other object, including null, is ignored and counts as success.
      /// </summary>
      public static bool TraverseTree(object root, ProcessElement callback, object userState)
      {
         GraphicLayerCollection rootLayers = root as GraphicLayerCollection;
         if (rootLayers != null)
         {
            foreach (GraphicLayer child in rootLayers)
            {
               // A false from any layer stops the loop at once, so the layers after it are not
               // visited.
               if (!TraverseTree(child, callback, userState))
               {
                  return false;
               }
            }
            return true;
         }

         GraphicLayer rootLayer = root as GraphicLayer;
         if (rootLayer != null)
         {
            // A layer holds no elements directly; its Elements collection is walked through the
            // element-collection branch below.
            return TraverseTree(rootLayer.Elements, callback, userState);
         }

         GraphicElementCollection rootElements = root as GraphicElementCollection;
         if (rootElements != null)
         {
            foreach (GraphicElement child in rootElements)
            {
               // The callback sees elements in collection order; the first false ends the walk
               // with the rest unvisited.
               if (!callback(child, userState))
               {
                  return false;
               }
            }
            return true;
         }

         GraphicElement rootElement = root as GraphicElement;
         if (rootElement != null)
         {
            return callback(rootElement, userState);
         }

         // ok on other objects we don't do anything here
         return true;
      }

      /// <summary>
      /// Recomputes DataSourceText for every element, passing getData through as the traversal
      /// state. An element with an empty DataSource keeps the empty text it is given first.
      /// </summary>
      public static void UpdateDataFrom(object root, IGetData getData)
      {
         TraverseTree(
                       root,
                       delegate (GraphicElement element, object userState)
                       {
                          // ResetDataSourceText
                          element.DataSourceText = String.Empty;

                          // DataSourceText is cleared first, so an element without a data source
                          // shows nothing rather than a stale value.
                          if (!String.IsNullOrEmpty(element.DataSource))
                          {
                             string id = element.DataSource;
                             string format = element.DataSourceFormat;
                             string type = String.Empty;
                             // The value type used for formatting comes from the metadata pool; if
                             // no entry matches, type stays empty and the value is formatted
                             // without one.
                             MetadataListItem item = MetadataPathPool.DataSourceItems.GetAtValue(element.DataSource);
                             if (item != null)
                             {
                                type = item.ValueType;
                             }
                             else if (element.DataSource.StartsWith("ImageRelFocusPosition"))
                             {
                                // An id that has no entry of its own but starts with
                                // ImageRelFocusPosition takes the value type of the
                                // ImageRelFocusPosition entry; the ImageRelativeTime branch below
                                // works the same way.
                                item = MetadataPathPool.DataSourceItems.GetAtValue("ImageRelFocusPosition");
                                if (item != null)
                                {
                                   type = item.ValueType;
                                }
                             }
                             else if (element.DataSource.StartsWith("ImageRelativeTime"))
                             {
                                item = MetadataPathPool.DataSourceItems.GetAtValue("ImageRelativeTime");
                                if (item != null)
                                {
                                   type = item.ValueType;
                                }
                             }

                             // userState is the IGetData passed to UpdateDataFrom, and the raw
                             // DataSource string is used as the lookup id.
                             object obj = DataSourceAccessor.GetData(userState, id);
                             element.DataSourceText = ImageAccessor.GetFormatedString(obj, type, format);
                          }
                          // Always true, so every element in the tree is updated.
                          return true;
                       },
                       getData);
      }
      
      public static void UpdateScaling(object root, Scaling scaling)
      {
         TraverseTree(
             root,
             delegate (GraphicElement element, object userState)
             {
                // Only elements implementing IHasScaling are touched; all others pass through
                // unchanged. A null scaling is assigned as null.
                var scalingAware = element as IHasScaling;
                if (scalingAware != null)
                {
                   scalingAware.Scaling = userState as Scaling;
                }
                return true;
             },
             scaling);
      }

      public static void UpdateImageAccessorBounds(object root, CyriTix.SubsetBounds[] imageAccessorsBounds)
      {
         TraverseTree(
             root,
             delegate (GraphicElement element, object userState)
             {
                var scalingAware = element as FrequentAnnotationsGraphics;
                if (scalingAware != null)
                {
                   // The bounds are taken only when the state really is a SubsetBounds array, and
                   // only for FrequentAnnotationsGraphics elements.
                   if (userState is CyriTix.SubsetBounds[])
                   {
                      if (scalingAware.ActualSubsetBounds == null && (userState as CyriTix.SubsetBounds[]).Length > 1 && (userState as CyriTix.SubsetBounds[])[1] != null)
                      {
                         scalingAware.ActualSubsetBounds = (userState as CyriTix.SubsetBounds[])[1];
                      }
                      scalingAware.ActualSubsetBounds = (userState as CyriTix.SubsetBounds[])[0];
                   }
                }
                return true;
             },
             imageAccessorsBounds);
      }

      public static void UpdateTransform(object root, Transform transform)
      {
         TraverseTree(
             root,
             delegate (GraphicElement element, object userState)
             {
                // Applies the same transform instance to every element in the tree.
                element.Transform(userState as Transform);
                return true;
             },
             transform);
      }

      /// <summary>
      /// Does nothing when GetScaleTransformFromScalingChange returns null, that is, when the
      /// scaling is missing or has not changed.
      /// </summary>
      public static void ChangeWithScaling(object root, Scaling lastScaling, Scaling currentScaling)
      {
         ScaleTransform scaleTransform = GetScaleTransformFromScalingChange(lastScaling, currentScaling);
         if (scaleTransform != null)
         {
            // rotation shall not be scaled
            RotateAroundSelf(root, false);

            // scale geometry
            UpdateTransform(root, scaleTransform);

            // restore rotation
            RotateAroundSelf(root, true);
         }
      }

      /// <summary>
      /// Returns the factor that maps geometry measured at the last scaling onto the current
      /// scaling, or null when either scaling is null, either axis is not a DistanceUnitItem, or
      /// neither axis value differs.
      /// </summary>
      public static ScaleTransform GetScaleTransformFromScalingChange(Scaling lastScaling, Scaling currentScaling)
      {
         if (lastScaling != null && currentScaling != null)
         {
            var lastScalingX = lastScaling[ImageDimension.X] as DistanceUnitItem;
            var lastScalingY = lastScaling[ImageDimension.Y] as DistanceUnitItem;
            var newScalingX = currentScaling[ImageDimension.X] as DistanceUnitItem;
            var newScalingY = currentScaling[ImageDimension.Y] as DistanceUnitItem;

            if (lastScalingX != null && lastScalingY != null && newScalingX != null && newScalingY != null)
            {
               if (lastScalingX.Value != newScalingX.Value || lastScalingY.Value != newScalingY.Value)
               {
                  // A non-positive new value is replaced by 1.0 to avoid dividing by zero.
                  // Example: last X 0.5 and new X 0.25 give ScaleX 2; last Y 0.5 and new Y 0 give
                  // ScaleY 0.5 / 1.0 = 0.5.
                  double newScalingXVal = newScalingX.Value > 0.0 ? newScalingX.Value : 1.0;
                  double newScalingYVal = newScalingY.Value > 0.0 ? newScalingY.Value : 1.0;
                  return new ScaleTransform(lastScalingX.Value / newScalingXVal, lastScalingY.Value / newScalingYVal);
               }
            }
         }
         return null;
      }

      /// <summary>
      /// Elements whose Rotation is 0.0 are skipped. With reverse false each element's rotate
      /// transform is applied as is; with reverse true its inverse is applied, so two calls with
      /// false and then true cancel out.
      /// </summary>
      public static void RotateAroundSelf(object root, bool reverse)
      {
         TraverseTree(
             root,
             delegate (GraphicElement element, object userState)
             {
                if (element.Rotation != 0.0)
                {
                   Transform rotation = element.GetRotateTransform();
                   // userState carries the reverse flag boxed as bool.
                   if ((bool)userState)
                   {
                      rotation = rotation.Inverse as Transform;
                   }
                   element.Transform(rotation);
                }
                return true;
             }, reverse);
      }
   }
}
