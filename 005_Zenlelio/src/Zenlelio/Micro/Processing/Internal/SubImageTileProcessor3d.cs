/*
 * Runs a 3D image operation block by block over the context's TilingReferenceBox, the volume
 * counterpart of the 2D tile processor. Execute rejects contexts whose BlockIndex is not 0,
 * prepares the border histogram, then processes a single block directly or runs WorkerProc inline
 * or on the thread pool while the caller waits. WorkerProc sizes blocks, then dispatches them one
 * after another or in memory-limited parallel batches, reusing the 2D memory helper. DoBlock
 * either returns result volumes that are copied into the outputs, or lets the executer write
 * through its own accessors.
 */
using System;
using System.Threading;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing.Internal
{
   internal static class SubImageTileProcessor3d
   {
      /// <summary>
      /// A null context or an empty box returns without work. A context whose BlockIndex is not 0
      /// fails with ArgumentException before anything starts.
      /// </summary>
      public static void Execute( SharedContext3d context )
      {
         if( context == null || context.TilingReferenceBox == Int32Box.Empty )
         {
            return;
         }

         if( context.BlockIndex != 0 )
         {
            throw new ArgumentException( "blockIndex must be 0", "context" ); // sub tiling not allowed on sub parts
         }

         IExecute3d executer = (IExecute3d)context.Executer;
         // Progress starts at 0 of 1 until the block count is known.
         executer.SetTileProgress( 0, 1 );

         Image3dBorder maybe = context.Border3d;
         // For CosineMean and GrayMean borders, the first input's component-wise histogram is
         // stored in relatedData and the updated border is written back to the context.
         if( !maybe.IsEmpty && ( context.Inputs != null ) )
         {
            Image3dBorder maybe1 = context.Border3d;
            if( maybe1.Mode == BorderMode.CosineMean || context.Border3d.Mode == BorderMode.GrayMean )
            {
               // input histogram needed
               if( context.Inputs.Length > 0 )
               {
                  Image3dBorder newBorder = context.Border3d;
                  newBorder.relatedData = context.Inputs[ 0 ].GetHistogram( Zenlelio.Micro.Processing.Primitives.StatisticsEvaluationMode.ComponentWise );
                  context.Border3d = newBorder;
               }
            }
         }

         if( context.BlockMode == Image3dTileMode.None )
         {
            // With Int32.MaxValue voxels per block, the first block of the collection is processed
            // directly on this thread.
            Image3dTileCollection tileCollection = new Image3dTileCollection( context.BlockMode, context.TilingReferenceBox.X, context.TilingReferenceBox.Y, context.TilingReferenceBox.Z, context.TilingReferenceBox.Width, context.TilingReferenceBox.Height, context.TilingReferenceBox.Depth, Int32.MaxValue );
            if( tileCollection.Count > 0 )
            {
               context.BlockCount = tileCollection.Count;
               BlockData data = new BlockData();
               data.SharedContext = context;
               data.BlockContext = new BlockContext( tileCollection[ 0 ].Box );
               data.BlockContext.InputBoundingBox = context.InputBoundingBox;
               data.BlockContext.OutputBoundingBox = context.OutputBoundingBox;
               data.Border3d = context.Border3d;
               DoBlock( data );
            }
         }
         else
         {
            if( context.MaxThreadCount == 1 )
            {
               WorkerProc( context ); // process blocks in current thread
            }
            else
            {
               // The calling thread waits until WorkerProc signals this event from its finally
               // block.
               context.WaitHandle = new ManualResetEvent( false );
               ThreadPool.QueueUserWorkItem( new WaitCallback( WorkerProc ), context );
               context.WaitHandle.WaitOne();
               context.WaitHandle.Dispose();
            }
         }
      }

      /// <summary>
      /// Builds the block collection and processes it. Failures, including insufficient memory,
      /// cancel the executer and are reported, and the finally block releases Execute.
      /// </summary>
      private static void WorkerProc( object obj )
      {
         SharedContext3d context = (SharedContext3d)obj;
         IExecute3d executeInterface = (IExecute3d)context.Executer;
         try
         {
            // calculate maximum voxels per block based on reference box for even distribution
            long numProcesorVoxels = (long)context.TilingReferenceBox.Width * context.TilingReferenceBox.Height * context.TilingReferenceBox.Depth / Environment.ProcessorCount;
            // Example: a 512x512x256 box on 8 processors gives 8,388,608 voxels, further capped by
            // MaxVoxelsPerBlock. Tiny volumes are raised to the 4096 floor.
            int numOptimalVoxelsPerBlock = (int)Math.Min( context.MaxVoxelsPerBlock, numProcesorVoxels );
            // use at least 4096 voxels per block
            numOptimalVoxelsPerBlock = Math.Max( 4096, numOptimalVoxelsPerBlock );

            Image3dTileCollection blockCollection = new Image3dTileCollection( context.BlockMode, context.TilingReferenceBox.X, context.TilingReferenceBox.Y, context.TilingReferenceBox.Z, context.TilingReferenceBox.Width, context.TilingReferenceBox.Height, context.TilingReferenceBox.Depth, numOptimalVoxelsPerBlock );
            context.BlockCount = blockCollection.Count;
            executeInterface.SetTileProgress( 0, context.BlockCount );
            int index = 0;

            if( context.MaxThreadCount == 1 ) // no parallel execution allowed
            {
               // Sequential path; cancellation is checked before each block.
               for( index = 0; index < blockCollection.Count && !executeInterface.CancellationPending; index++ )
               {
                  BlockData data = new BlockData();
                  data.SharedContext = context;
                  data.BlockContext = new BlockContext( blockCollection[ index ].Box );
                  data.BlockContext.InputBoundingBox = context.InputBoundingBox;
                  data.BlockContext.OutputBoundingBox = context.OutputBoundingBox;
                  data.Border3d = context.Border3d;
                  data.WaitHandle = null;
                  DoBlock( data );
               }
            }
            else
            {
               // Batches of at most MaxThreadCount blocks, each finished before the next is
               // queued.
               while( executeInterface.CancellationPending == false )
               {
                  int maxThreadCount = Math.Min( blockCollection.Count - index, context.MaxThreadCount );
                  if( maxThreadCount <= 0 )
                     break;

                  // Memory per block is estimated as EstimatedBytesPerPixelUsage times the voxels
                  // per block, and the shared 2D helper trims the batch to fit.
                  maxThreadCount = SubImageTileProcessor2d.AdaptParallelCountToAvailableMemory((double)context.EstimatedBytesPerPixelUsage * numOptimalVoxelsPerBlock, maxThreadCount);
                  if (maxThreadCount <= 0)
                  {
                    throw ProcessingExceptionHelper.NotEnoughMemory(executeInterface.ToString());
                  }

                  // Each event is set by DoBlock when its block ends, or at once below if the
                  // block is skipped.
                  ManualResetEvent[] waitEvents = new ManualResetEvent[ maxThreadCount ];
                  for( int i = 0; i < maxThreadCount; i++ )
                  {
                     waitEvents[ i ] = new ManualResetEvent( false );
                  }

                  for( int i = 0; i < maxThreadCount; i++ )
                  {
                     if( executeInterface.CancellationPending )
                     {
                        // Skipped blocks signal at once so the wait cannot hang after cancellation.
                        waitEvents[ i ].Set();
                        continue;
                     }

                     BlockData data = new BlockData();
                     data.SharedContext = context;
                     data.BlockContext = new BlockContext( blockCollection[ index ] );
                     data.BlockContext.InputBoundingBox = context.InputBoundingBox;
                     data.BlockContext.OutputBoundingBox = context.OutputBoundingBox;
                     data.Border3d = context.Border3d;
                     data.WaitHandle = waitEvents[ i ];
                     ThreadPool.QueueUserWorkItem( new WaitCallback( DoBlock ), data );
                     index++;
                  }
                  // for safety let the collecting thread do the waiting itself
                  waitEvents.WaitAll();
                  // Every block of the batch has signalled by now, so the events are released
                  // before the next batch.
                  waitEvents.DisposeAll();
               }
            }
         }
         catch( Exception executionException )
         {
            executeInterface.Cancel();
            executeInterface.HandleError( executionException );
         }
         finally
         {
            if( context.WaitHandle != null )
               context.WaitHandle.Set();
         }
      }

      /// <summary>
      /// Processes one block and updates progress under a lock on the shared context. Result
      /// copying happens under SyncObject so that output accessors are written by one block at a
      /// time.
      /// </summary>
      private static void DoBlock( object obj )
      {
         BlockData blockData = (BlockData)obj;
         SharedContext3d sharedContext = (SharedContext3d)blockData.SharedContext;
         ImageAccessor[] inputImageAccessors = sharedContext.Inputs;
         IExecute3d executeInterface = (IExecute3d)sharedContext.Executer;

         try
         {
            // get the result image(s) (of current block)
            Image3d[] results = null;
            // With WantImageAccessors set, the executer handles the block itself through
            // Execute3d. results then stays null, so the copy step below is skipped.
            if( !sharedContext.WantImageAccessors )
            {
               results = Image3dProcessor.Execute( inputImageAccessors, blockData, executeInterface ); // old convention
            }
            else
            {
               executeInterface.Execute3d( null, null, blockData.BlockContext );
            }

            lock( sharedContext )
            {
               // The index counts finished blocks, which may complete in any order.
               sharedContext.IncrementBlockIndex();
               executeInterface.SetTileProgress( sharedContext.BlockIndex, sharedContext.BlockCount );
            }

            // write result(s) back to the output image
            lock( sharedContext.SyncObject )
            {
               if( sharedContext.Outputs != null && results != null )
               {
                  ImageAccessor[] outputItems = sharedContext.Outputs;
                  for( int i = 0; i < outputItems.Length; i++ )
                  {
                     try
                     {
                        if( outputItems[ i ] != null )
                        {
                           // Each result is copied into the block's OutputBox of the output with
                           // the same index, then disposed in the finally block.
                           results[ i ].CopyPixelsTo( outputItems[ i ], blockData.BlockContext.OutputBox );
                        }
                     }
                     finally
                     {
                        results[ i ].Dispose();
                     }
                  }
               }
            }
         }
         catch( Exception executionException )
         {
            // A failure in one block cancels the whole operation and is reported once per failing
            // block.
            executeInterface.Cancel();
            executeInterface.HandleError( executionException );
         }
         finally
         {
            // Always set, so the batch waiting in WorkerProc is released even after an error.
            if( blockData.WaitHandle != null )
               blockData.WaitHandle.Set();
         }
      }
   }
}
