/*
 * Runs a 2D image operation over a reference rectangle by splitting it into tiles, which run one
 * after another or through Parallel.For. Execute prepares the shared state once on the
 * SharedContext2d: the border histogram, the tile size, the tile count and the progress. Each
 * DoTile then runs Image2dProcessor on its own tile, reports progress and copies its results into
 * the output accessors.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Primitives;


namespace Zenlelio.Micro.Processing.Internal
{
  internal static class SubImageTileProcessor2dTpl
  {
    private static readonly int ProcessorCount = Environment.ProcessorCount;

    public static void Execute(SharedContext2d context)
    {
      // A null context or an empty reference rectangle ends the call before any progress is
      // reported or any tile runs.
      if (context == null)
        return;
      if (context.TilingReferenceRect == Int32Rect.Empty)
        return;

      var executer = context.Executer as IExecute2d;

      //Init progress
      executer.SetTileProgress(0, 1);

      //determine border.relatedData if necessary
      if (!context.Border2d.IsEmpty && context.Inputs != null)
      {
        // Only the two mean-based border modes need statistics. A component-wise histogram of the
        // first input is computed once here, so every tile shares it.
        if (context.Border2d.Mode == BorderMode.CosineMean || context.Border2d.Mode == BorderMode.GrayMean)
        {
          if (context.Inputs.Length > 0)
          {
            var border = context.Border2d;
            border.relatedData = context.Inputs[0].GetHistogram(StatisticsEvaluationMode.ComponentWise);
            context.Border2d = border;
          }
        }
      }

      // Aims at about four tiles per processor. Example: 1920x1080 on 8 processors gives 2073600 /
      // 8 / 4 = 64800 pixels, which is then capped by MaxPixelsPerTile. A 100x100 rect gives 312,
      // which is raised to 2048.
      long tileSize = ((long)context.TilingReferenceRect.Width * context.TilingReferenceRect.Height) / ProcessorCount / /*Experience*/ 4;
      int maxPixelsPerTile = (int)Math.Min(context.MaxPixelsPerTile, tileSize);
      maxPixelsPerTile = Math.Max(2048, maxPixelsPerTile);

      //Tiling
      var tiles = new Image2dTileCollection(context.TileMode,
                                                context.TilingReferenceRect.X,
                                                context.TilingReferenceRect.Y,
                                                context.TilingReferenceRect.Width,
                                                context.TilingReferenceRect.Height,
                                                maxPixelsPerTile);

      //Update progress with correct tile count
      context.TileCount = tiles.Count;
      // Progress is reset to the real tile count before any tile runs, because DoTile reports
      // against TileCount.
      executer.SetTileProgress(0, context.TileCount);

      //Serial implementation
      int maxDegreeOfParallelism = Math.Min(context.TileCount, context.MaxThreadCount);
      maxDegreeOfParallelism = Math.Min(ProcessorCount, maxDegreeOfParallelism);


      // The serial path runs every tile even after a cancel. Only the output copy in DoTile checks
      // CancellationPending.
      if (context.MaxThreadCount == 1)
      {
        foreach (var t in tiles)
          DoTile(context, t);
      }
      else
      {
        Parallel.For(0, tiles.Count, new ParallelOptions { MaxDegreeOfParallelism = maxDegreeOfParallelism }, delegate(int tileIndex)
        {
          DoTile(context, tiles[tileIndex]);
        });
      }
    }

    private static void DoTile(SharedContext2d context, Image2dTile tile)
    {
      var taskData = new TileData();
      taskData.SharedContext = context;
      var executer = (IExecute2d)context.Executer;
      taskData.TileContext = new TileContext(tile)
                       {
                         InputBoundingRect = context.InputBoundingRect,
                         OutputBoundingRect = context.OutputBoundingRect,
                       };
      taskData.Border2d = context.Border2d;


      Image2d[] outputs = null;
      try
      {
        var inputs = context.Inputs;
        outputs = Image2dProcessor.Execute(inputs, taskData, executer);

        // Locking the context keeps the increment and the TileIndex read together, so parallel
        // tiles report their progress one at a time.
        lock (context)
        {
          context.IncrementTileIndex();
          executer.SetTileProgress(context.TileIndex, context.TileCount);
        }

        var accessors = context.Outputs;
        if (context.Outputs != null && outputs != null)
        {
          for (int i = 0; i < accessors.Length; i++)
          {
            if (accessors[i] != null && !executer.CancellationPending)
              //Don't forward data to acessors if we have been canceled, because they are probably updating at this moment (SubImageController::Update)
            {
              Debug.Assert(taskData.TileContext.OutputRect == tile.Rect);
              outputs[i].CopyPixelsTo(accessors[i], taskData.TileContext.OutputRect);
            }
          }
        }
      }
      catch (Exception e)
      {
        // Cancel is called before HandleError. Catching the exception here keeps a failing tile
        // from surfacing as an exception from Execute.
        executer.Cancel();
        executer.HandleError(e);
      }
      finally
      {
        if (outputs != null)
        {
          foreach (var image in outputs)
            image.Dispose();
        }
      }
    }
  }
}
