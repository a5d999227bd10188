/*
 * Turns each output tile into a new image sub-block and appends it to a collection supplied by the
 * caller. Add creates the block, registers it, initialises it with the target pixel type and the
 * tile's bounds, and then fills it. The fill runs a CopyPixelsOutputAssembler over the block's
 * accessor with this assembler's component combiner. Registration is the only step that can be
 * overridden: the base locks the collection, while the dispatcher variant performs it on the
 * dispatcher's thread. The disposeOutputs flag, fixed at construction, decides whether outputs are
 * disposed after copying.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;

using Zenlelio.Micro;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

using Image2d = CyriTix.Primitives.Image2d;

namespace Zenlelio.Micro.Processing.Components {
   public class SubblockCreatingOutputAssembler : OutputAssemblerBase {
      [NotNull]
      private readonly object blocksLock = new object();

      [NotNull]
      private readonly ImageSubBlockCollection tmpSubBlocks;

      private readonly PixelType targetType;
      /// <summary>
      /// Passed on to each CopyPixelsOutputAssembler to select its disposing variant.
      /// </summary>
      private readonly bool disposeOutputs;

      [NotNull]
      private IPixelComponentCombiner componentCombiner = new DefaultPixelComponentCombiner();

      /// <summary>
      /// Private: instances come only from the GetOutputAssembler factories or from the nested
      /// dispatcher subclass.
      /// </summary>
      private SubblockCreatingOutputAssembler(PixelType targetType, [NotNull] ImageSubBlockCollection targetCollection, bool disposeOutputs) {
         if (targetCollection == null)
            throw new ArgumentNullException("targetCollection");
         this.tmpSubBlocks = targetCollection;
         this.targetType = targetType;
         this.disposeOutputs = disposeOutputs;
      }

      [NotNull]
      public ImageSubBlockCollection Blocks {
         get {
            return tmpSubBlocks;
         }
      }

      [NotNull]
      public IPixelComponentCombiner ComponentCombiner {
         get {
            return componentCombiner;
         }
         set {
            if (value == null)
               throw new ArgumentNullException("value");
            componentCombiner = value;
         }
      }

      /// <summary>
      /// The overloads without disposeOutputs leave outputs undisposed.
      /// </summary>
      public static IOutputAssembler GetOutputAssembler(PixelType targetType, ImageSubBlockCollection targetCollection) {
         return GetOutputAssembler(targetType, targetCollection, false);
      }

      public static IOutputAssembler GetOutputAssembler(PixelType targetType, ImageSubBlockCollection targetCollection, ThirdProcessingDimension thirdProcessingDimension) {
         var outputAssembler = GetOutputAssembler(targetType, targetCollection, false);
         outputAssembler.ThirdProcessingDimension = thirdProcessingDimension;
         return outputAssembler;
      }

      public static IOutputAssembler GetOutputAssembler(PixelType targetType, ImageSubBlockCollection targetCollection, bool disposeOutputs) {
         return new SubblockCreatingOutputAssembler(targetType, targetCollection, disposeOutputs);
      }

      public static IOutputAssembler GetOutputAssembler(PixelType targetType, [NotNull] ImageSubBlockCollection targetCollection, [NotNull] Dispatcher dispatcher) {
         return GetOutputAssembler(targetType, targetCollection, dispatcher, false);
      }

      public static IOutputAssembler GetOutputAssembler(PixelType targetType, [NotNull] ImageSubBlockCollection targetCollection, [NotNull] Dispatcher dispatcher, bool disposeOutputs) {
         return new SubblockCreatingDispatcherOutputAssembler(targetType, targetCollection, dispatcher, disposeOutputs);
      }

      public sealed override void Add([NotNull] IEnumerable<Image2d> outputs, [NotNull] SubsetBounds outputBounds) {
         if (outputs == null)
            throw new ArgumentNullException("outputs");
         if (outputBounds == null)
            throw new ArgumentNullException("outputBounds");

         var block = new ImageSubBlock();
         // The block enters the collection before it is initialised and filled, so readers of
         // Blocks can see it while it is still empty.
         Add(block);
         block.Initialize(targetType, outputBounds);
         CopyPixels(outputs, block);
      }

      /// <summary>
      /// Outputs are disposed after the base handling only when disposeOutputs was set.
      /// </summary>
      public sealed override void Add(IEnumerable<IImageXd> outputs, SubsetBounds outputBounds) {
         base.Add(outputs, outputBounds);
         if (disposeOutputs)
            outputs.DisposeAll();
      }

      public sealed override void Close() {
      }

      protected virtual void Add([NotNull] ImageSubBlock subBlock) {
         if (subBlock == null)
            throw new ArgumentNullException("subBlock");
         lock (blocksLock) {
            Blocks.Add(subBlock);
         }
      }

      private void CopyPixels([NotNull] IEnumerable<Image2d> outputs, [NotNull] ImageSubBlock block) {
         // A fresh assembler is created for each block and writes into that block's accessor.
         // disposeOutputs picks the variant that disposes the outputs after copying.
         var aoa = CopyPixelsOutputAssembler.GetOutputAssembler(block.CreateAccessor(), disposeOutputs);
         // Sharing the combiner keeps any replacement set on this assembler in effect for the
         // copy.
         aoa.ComponentCombiner = this.ComponentCombiner;
         aoa.Add(outputs, block.Bounds);
      }

      private class SubblockCreatingDispatcherOutputAssembler : SubblockCreatingOutputAssembler {
         private readonly Dispatcher dispatcher;

         public SubblockCreatingDispatcherOutputAssembler(PixelType targetType, ImageSubBlockCollection targetCollection, Dispatcher dispatcher, bool disposeOutputs)
            : base(targetType, targetCollection, disposeOutputs) {
            if (dispatcher == null)
               throw new ArgumentNullException("dispatcher");
            this.dispatcher = dispatcher;
         }

         [PublicAPI]
         [NotNull]
         public Dispatcher Dispatcher {
            get {
               return dispatcher;
            }
         }

         protected override void Add([NotNull] ImageSubBlock subBlock) {
            if (subBlock == null)
               throw new ArgumentNullException("subBlock");
            // When already on the dispatcher's thread, the block is added at once.
            if (System.Threading.Thread.CurrentThread == Dispatcher.Thread)
               Blocks.Add(subBlock);
            else {
               // Otherwise the calling thread waits until the dispatcher has run the locked base
               // registration. The block is therefore in Blocks before Initialize and the pixel
               // copy run.
               Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => base.Add(subBlock)));
            }
         }
      }
   }
}
