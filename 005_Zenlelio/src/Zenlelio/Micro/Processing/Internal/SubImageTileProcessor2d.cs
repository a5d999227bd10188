/*
 * Runs a 2D image operation tile by tile over the context's TilingReferenceRect and writes each
 * tile's result into the shared output accessors. Execute prepares the border, then either
 * processes a single tile directly or runs WorkerProc, inline or on the thread pool while the
 * caller blocks on context.WaitHandle. WorkerProc splits the rectangle into tiles and dispatches
 * them one after another or in parallel batches sized by AdaptParallelCountToAvailableMemory.
 * DoTile processes one tile, updates progress under a lock on the context, and copies the results
 * under SyncObject. Errors cancel the executer and are reported through HandleError rather than
 * propagated.
 */
using System;
using System.Threading;
using System.Windows;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing.Internal
{
   internal static class SubImageTileProcessor2d
   {
      /// <summary>
      /// Returns at once for a null context or an empty reference rectangle.
      /// </summary>
      public static void Execute( SharedContext2d context )
      {
         if( context == null || context.TilingReferenceRect == System.Windows.Int32Rect.Empty )
         {
            return;
         }

         IExecute2d executer = (IExecute2d)context.Executer;
         // Progress is reset to 0 of 1 before the real tile count is known.
         executer.SetTileProgress( 0, 1 );

         Image2dBorder maybe = context.Border2d;
         // CosineMean and GrayMean borders need the first input's component-wise histogram, stored
         // in relatedData. The border is read, updated and written back to the context, and each
         // tile copies it later. With no inputs the histogram is skipped.
         if( !maybe.IsEmpty && ( context.Inputs != null ) )
         {
            Image2dBorder maybe1 = context.Border2d;
            if( maybe1.Mode == BorderMode.CosineMean || context.Border2d.Mode == BorderMode.GrayMean )
            {
               // input histogram needed
               if( context.Inputs.Length > 0 )
               {
                  Image2dBorder newBorder = context.Border2d;
                  newBorder.relatedData = context.Inputs[ 0 ].GetHistogram( Zenlelio.Micro.Processing.Primitives.StatisticsEvaluationMode.ComponentWise );
                  context.Border2d = newBorder;
               }
            }
         }

         if( context.TileMode == Image2dTileMode.None )
         {
            // A limit of Int32.MaxValue pixels per tile lets the whole rectangle fit into the
            // collection's first tile.
            Image2dTileCollection tileCollection = new Image2dTileCollection( context.TileMode, context.TilingReferenceRect.X, context.TilingReferenceRect.Y, context.TilingReferenceRect.Width, context.TilingReferenceRect.Height, Int32.MaxValue );
            if( tileCollection.Count > 0 )
            {
               context.TileCount = tileCollection.Count;
               TileData data = new TileData();
               data.TileContext = new TileContext( tileCollection[ 0 ] );
               data.TileContext.InputBoundingRect = context.InputBoundingRect;
               data.TileContext.OutputBoundingRect = context.OutputBoundingRect;
               data.SharedContext = context;
               data.Border2d = context.Border2d;
               // Runs on the calling thread with no wait handle, so nothing needs to be signalled.
               DoTile( data );
            }
         }
         else
         {
            if( context.MaxThreadCount == 1 )
            {
               WorkerProc( context ); // process tiles in current thread
            }
            else
            {
               // The caller blocks until WorkerProc's finally block sets this event, whether it
               // succeeds or fails.
               context.WaitHandle = new ManualResetEvent( false );
               ThreadPool.QueueUserWorkItem( new WaitCallback( WorkerProc ), context );
               context.WaitHandle.WaitOne();
               context.WaitHandle.Dispose();
            }
         }
      }

      /// <summary>
      /// Splits the reference rectangle into tiles and processes them. Any exception, including the
      /// not-enough-memory one thrown here, cancels the executer and goes to HandleError, and the
      /// finally block releases the waiting Execute call.
      /// </summary>
      private static void WorkerProc( object obj )
      {
         SharedContext2d context = (SharedContext2d)obj;
         IExecute2d executeInterface = (IExecute2d)context.Executer;
         try
         {
            // calculate maximum pixels per tile based on reference rect for even distribution
            long numProcesorPixels = (long)context.TilingReferenceRect.Width * context.TilingReferenceRect.Height / Environment.ProcessorCount;
            // Spreads the pixels evenly over the processors, capped by MaxPixelsPerTile. Example:
            // a 4000x3000 rectangle on 8 processors gives 1,500,000; with MaxPixelsPerTile
            // 1,000,000 the tile size becomes 1,000,000. Small images are raised to the 2048
            // floor.
            int numOptimalPixelsPerTile = (int)Math.Min( context.MaxPixelsPerTile, numProcesorPixels );
            // use at least 2048 pixels per tile
            numOptimalPixelsPerTile = Math.Max( 2048, numOptimalPixelsPerTile );

            Image2dTileCollection tileCollection = new Image2dTileCollection( context.TileMode, context.TilingReferenceRect.X, context.TilingReferenceRect.Y, context.TilingReferenceRect.Width, context.TilingReferenceRect.Height, numOptimalPixelsPerTile );
            context.TileCount = tileCollection.Count;
            // The progress total becomes the real tile count.
            executeInterface.SetTileProgress( 0, context.TileCount );
            int index = 0;

            if( context.MaxThreadCount == 1 ) // no parallel execution allowed
            {
               // Cancellation is checked before each tile; tiles not yet started when it is set
               // are never processed.
               for( index = 0; index < tileCollection.Count && !executeInterface.CancellationPending; index++ )
               {
                  TileData data = new TileData();
                  data.SharedContext = context;
                  data.TileContext = new TileContext( tileCollection[ index ] );
                  data.TileContext.InputBoundingRect = context.InputBoundingRect;
                  data.TileContext.OutputBoundingRect = context.OutputBoundingRect;
                  data.Border2d = context.Border2d;
                  DoTile( data );
               }
            }
            else
            {
               // Tiles are dispatched in batches, and each batch must finish before the next
               // starts. The loop ends when all tiles are queued or cancellation is pending.
               while( executeInterface.CancellationPending == false )
               {
                  int maxThreadCount = Math.Min( tileCollection.Count - index, context.MaxThreadCount );
                  if( maxThreadCount <= 0 )
                     break;

                  // The batch shrinks to the number of tiles whose estimated memory, bytes per
                  // pixel times pixels per tile, fits into free memory.
                  maxThreadCount = AdaptParallelCountToAvailableMemory((double)context.EstimatedBytesPerPixelUsage * numOptimalPixelsPerTile, maxThreadCount);
                  if (maxThreadCount <= 0)
                  {
                     throw ProcessingExceptionHelper.NotEnoughMemory(executeInterface.ToString());
                  }

                  // One event per tile in the batch, set by DoTile's finally block once the tile
                  // is done.
                  ManualResetEvent[] waitEvents = new ManualResetEvent[ maxThreadCount ];
                  for( int i = 0; i < maxThreadCount; i++ )
                  {
                     waitEvents[ i ] = new ManualResetEvent( false );
                  }

                  for( int i = 0; i < maxThreadCount; i++ )
                  {
                     if( executeInterface.CancellationPending )
                     {
                        // Events for tiles skipped due to cancellation are set at once so the wait
                        // below does not block on them.
                        waitEvents[ i ].Set();
                        continue;
                     }

                     TileData data = new TileData();
                     data.TileContext = new TileContext( tileCollection[ index ] );
                     data.TileContext.InputBoundingRect = context.InputBoundingRect;
                     data.TileContext.OutputBoundingRect = context.OutputBoundingRect;
                     data.SharedContext = context;
                     data.Border2d = context.Border2d;
                     // DoTile sets this event even when the tile fails, so the batch wait below
                     // always completes.
                     data.WaitHandle = waitEvents[ i ];
                     ThreadPool.QueueUserWorkItem( new WaitCallback( DoTile ), data );
                     index++;
                  }
                  // for safety let the collecting thread do the waiting itself
                  waitEvents.WaitAll();
                  // All of the batch's tiles have finished or been skipped here, so their events
                  // can be released.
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
      /// Caps rawParallelCount by how many blocks of blockBytes fit into free memory above
      /// MemoryManager's low-memory threshold, and also by the thread pool's maximum worker count.
      /// The result is 0 when not even one block fits.
      /// </summary>
      internal static int AdaptParallelCountToAvailableMemory(double blockBytes, int rawParallelCount)
      {
        MemoryInfo memory = null;
        int parallelCount = rawParallelCount;
        // Up to three attempts; after a failed attempt the count is reset, memory is collected,
        // finalizers are run and the thread sleeps 300 ms before measuring again.
        for (int iRetry = 0; iRetry < 3; ++iRetry)
        {
          if (iRetry > 0)
          {
            // try again, maybe less thread use more memory - MCS-21284
            parallelCount = rawParallelCount;
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Thread.Sleep(300);
          }

          memory = new MemoryInfo();
          // Uses the smaller of free virtual and free physical memory.
          Int64 availableMemory = Math.Min(memory.AvailableVirtualMemory, memory.AvailablePhysicalMemory);
          int allocatableBlocks = (int)((availableMemory - MemoryManager.Setting.LowMemorySituationThreshold) / blockBytes);
          // Example: 1,000 MB free, a 200 MB threshold and 100 MB blocks give 8 blocks, so a raw
          // count of 4 stays 4. With 150 MB free no block fits above the threshold, but one is
          // still allowed because 150 MB is at least 100 MB.
          if (allocatableBlocks <= 0)
          {
            // no allocatable blocks due to memory use till low memory limit,
            // one block is still fine if there is additional reserve
            parallelCount = availableMemory >= blockBytes ? 1 : 0;
          }
          else
          {
            parallelCount = Math.Min(parallelCount, allocatableBlocks);
          }

          // More blocks than pool workers could not run at once, so the count is capped by the
          // pool maximum, with a minimum of 1.
          if (parallelCount > 1)
          {
            int workerThreadCount;
            int completionPortThreadCount;
            ThreadPool.GetMaxThreads(out workerThreadCount, out completionPortThreadCount);
            workerThreadCount = Math.Max(1, workerThreadCount);
            parallelCount = Math.Min(parallelCount, workerThreadCount);
          }

          if (parallelCount > 0)
          {
            break;
          }
        }

        // After three failed attempts, a 64-bit process still gets one block if free virtual
        // memory exceeds the block size.
        if (parallelCount == 0 && Environment.Is64BitProcess && memory != null && memory.AvailableVirtualMemory > blockBytes)
        {
          // In x64 memory may increase till the low memory situation is reached. 
          // There is no additional memory reserve. 
          parallelCount = 1;
        }

        return parallelCount;
      }

      /// <summary>
      /// Processes one tile on whatever thread calls it. Progress is updated under a lock on the
      /// shared context, and outputs are written under SyncObject, so concurrent tiles never write
      /// to an output at the same time.
      /// </summary>
      private static void DoTile( object obj )
      {
         TileData tileData = (TileData)obj;
         SharedContext2d sharedContext = (SharedContext2d)tileData.SharedContext;
         ImageAccessor[] inputImageAccessors = sharedContext.Inputs;
         IExecute2d executeInterface = (IExecute2d)sharedContext.Executer;

         try
         {
            // get the result image(s) (of current tile)
            Image2d[] results = Image2dProcessor.Execute( inputImageAccessors, tileData, executeInterface );

            // used reference to sync lock for thread safe update
            lock( sharedContext )
            {
               // Tiles may finish in any order; the index counts finished tiles, not tile
               // positions.
               sharedContext.IncrementTileIndex();
               executeInterface.SetTileProgress( sharedContext.TileIndex, sharedContext.TileCount );
            }

            // write result(s) back to the output image
            ImageAccessor[] outputItems = sharedContext.Outputs;

            // plane accessor is not thread safe!!!
            lock( sharedContext.SyncObject )
            {
               // Each result is copied into the tile's OutputRect of the output with the same
               // index. Copying is skipped for null outputs or once cancellation is pending.
               if( sharedContext.Outputs != null && results != null  )
               {
                  for( int i = 0; i < outputItems.Length; i++ )
                  {
                     try
                     {
                        if( outputItems[ i ] != null && !executeInterface.CancellationPending )
                        {
                           results[ i ].CopyPixelsTo( outputItems[ i ], tileData.TileContext.OutputRect );
                        }
                     }
                     finally
                     {
                        // Results are disposed even when a copy throws or is skipped.
                        if( results[ i ] != null )
                        {
                           results[ i ].Dispose();
                        }
                     }
                  }
               }
            }
         }
         catch( Exception executionException )
         {
            // One failing tile cancels the whole operation, so the batch loop and the pending
            // tiles stop copying.
            executeInterface.Cancel();
            executeInterface.HandleError( executionException );
         }
         finally
         {
            // Always signalled so the batch waiting in WorkerProc cannot hang on a failed tile.
            if( tileData.WaitHandle != null )
               tileData.WaitHandle.Set();
         }
      }
   }
}
