/*
 * Runs a 3D image operation over a reference box by splitting it into blocks, which run one after
 * another or through Parallel.For. Execute needs a context whose BlockIndex is still 0, and it
 * sets up the border histogram, the block size and the progress. Each DoBlock then either hands
 * its block context straight to the executer or runs Image3dProcessor and copies the outputs into
 * the accessors.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Primitives;


namespace Zenlelio.Micro.Processing.Internal
{
  internal static class SubImageTileProcessor3dTpl
  {
    private static readonly int ProcessorCount = Environment.ProcessorCount;

    public static void Execute(SharedContext3d context)
    {
      if (context == null)
        return;
      if (context.TilingReferenceBox == Int32Box.Empty)
        return;

      // The block counter lives on the context and is reported as progress, so a context that has
      // already counted blocks is rejected rather than reset.
      if (context.BlockIndex != 0)
        throw new ArgumentException("blockIndex must be 0", "context");

      var executer = (IExecute3d)context.Executer;

      //Init progress
      executer.SetTileProgress(0, 1);

      //determine border.relatedData if necessary
      if (!context.Border3d.IsEmpty && context.Inputs != null)
      {
        // For the two mean-based border modes, a component-wise histogram of the first input is
        // computed once and shared by every block.
        if (context.Border3d.Mode == BorderMode.CosineMean || context.Border3d.Mode == BorderMode.GrayMean)
        {
          if (context.Inputs.Length > 0)
          {
            var border = context.Border3d;
            border.relatedData = context.Inputs[0].GetHistogram(StatisticsEvaluationMode.ComponentWise);
            context.Border3d = border;
          }
        }
      }

      // The product of the box dimensions is computed in long arithmetic and the result is clamped
      // to int. There is also no MaxPixelsPerTile cap. Example: 256x256x64 on 8
      // processors gives 4194304 / 8 / 4 = 131072.
      long maxPixelsPerBlockLong = ((long)context.TilingReferenceBox.Width * context.TilingReferenceBox.Height * context.TilingReferenceBox.Depth) / ProcessorCount / /*Experience*/ 4;
      int maxPixelsPerBlock = (int)Math.Min(int.MaxValue, maxPixelsPerBlockLong);
      // Small boxes still get blocks of at least 4096 pixels, twice the 2D minimum.
      maxPixelsPerBlock = Math.Max(4096, maxPixelsPerBlock);
      var blocks = new Image3dTileCollection(context.BlockMode,
                                                context.TilingReferenceBox.X,
                                                context.TilingReferenceBox.Y,
                                                context.TilingReferenceBox.Z,
                                                context.TilingReferenceBox.Width,
                                                context.TilingReferenceBox.Height,
                                                context.TilingReferenceBox.Depth,
                                                maxPixelsPerBlock);

      //Update progress with correct block count
      context.BlockCount = blocks.Count;
      executer.SetTileProgress(0, context.BlockCount);

      //Serial implementation
      int maxDegreeOfParallelism = Math.Min(context.BlockCount, context.MaxThreadCount);
      maxDegreeOfParallelism = Math.Min(ProcessorCount, maxDegreeOfParallelism);
      if (context.MaxThreadCount == 1)
      {
        for (int blockIndex = 0; blockIndex < blocks.Count; ++blockIndex)
        {
          // The serial path stops before the next block once a cancel is pending. The parallel
          // path has no such check here.
          if (executer.CancellationPending)
            return;
          DoBlock(context, blocks[blockIndex]);
        }
      }
      else
      {
        Parallel.For(0, blocks.Count, new ParallelOptions { MaxDegreeOfParallelism = maxDegreeOfParallelism }, delegate(int blockIndex)
        {
          DoBlock(context, blocks[blockIndex]);
        });
      }
    }

    private static void DoBlock(SharedContext3d context, Image3dTile block)
    {
      var taskData = new BlockData();
      taskData.SharedContext = context;
      // Each block gets its own BlockData and BlockContext, so parallel blocks share only the
      // context, its border and its bounding boxes.
      taskData.BlockContext = new BlockContext(block)
                       {
                         InputBoundingBox = context.InputBoundingBox,
                         OutputBoundingBox = context.OutputBoundingBox,
                       };
      taskData.Border3d = context.Border3d;

      Image3d[] outputs = null;
      try
      {
        var inputs = context.Inputs;
        var executer = (IExecute3d)context.Executer;
        // With WantImageAccessors the executer works on the block context itself. Outputs stay
        // null, so nothing is copied or disposed afterwards.
        if (context.WantImageAccessors)
        {
          executer.Execute3d(null, null, taskData.BlockContext);
        }
        else
        {
          outputs = Image3dProcessor.Execute(inputs, taskData, executer);
        }

        context.IncrementBlockIndex();
        lock (context)
        {
          // Progress is reported under a lock on the context, so the calls from parallel blocks
          // reach the executer one at a time.
          executer.SetTileProgress(context.BlockIndex, context.BlockCount);
        }

        if (context.Outputs != null && outputs != null)
        {
          var accessors = context.Outputs;
          // Unlike the 2D path, outputs are copied even when a cancel is pending.
          for (int i = 0; i < accessors.Length; i++)
          {
            if (accessors[i] != null)
              outputs[i].CopyPixelsTo(accessors[i], taskData.BlockContext.OutputBox);
          }
        }
      }
      catch (Exception e)
      {
        // A failure cancels the executer and is reported through it, so it does not propagate out
        // of Execute.
        var executer = context.Executer;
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
