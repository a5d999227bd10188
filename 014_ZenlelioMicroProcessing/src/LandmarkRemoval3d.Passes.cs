/*
 * The two pass routines of LandmarkRemoval3d (absent; written from LandmarkRemoval, which drives
 * them, and the context collection's Filter). A landmark's neighbourhood is a spheroid: a voxel at
 * offset (dx, dy, dz) from the landmark lies at the distance sqrt(dx^2 + dy^2 + (dz / scale)^2);
 * up to radius it is inner, up to radius + shellThickness it is shell. Pass 1 copies the block to
 * the output and adds the block's inner and shell voxel counts and sums to each context (the
 * function sums the blocks and filters the contexts). Pass 2 copies the block as well and, for
 * every landmark that remains, replaces its inner voxels by the mean of its shell (the local
 * background), taking the statistics from the block it sees. Landmark locations are in the view's
 * coordinates; the block's first voxel lies at InputBox - InputBoundingBox. Both close the data
 * access Execute opened.
 */
using System;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing
{
  public partial class LandmarkRemoval3d
  {
    private static void ExecuteOnData1(Image3d input, Image3d output, BlockContext blockContext, LandmarkContextCollection contexts, double shellThickness, double radius, double scale)
    {
      try
      {
        CopyCore(input, output);
        foreach (LandmarkContext context in contexts)
        {
          Gather(input, blockContext, context, shellThickness, radius, scale);
        }
      }
      finally
      {
        input.EndAccess();
        output.EndAccess();
      }
    }

    private static void ExecuteOnData2(Image3d input, Image3d output, BlockContext blockContext, LandmarkContextCollection contexts, double shellThickness, double radius, double scale)
    {
      try
      {
        CopyCore(input, output);
        foreach (LandmarkContext context in contexts)
        {
          Gather(input, blockContext, context, shellThickness, radius, scale);
          if (context.ShellDiv > 0)
          {
            double background = context.ShellSum / context.ShellDiv;
            Visit(input, blockContext, context, shellThickness, radius, scale, (x, y, z, inner) =>
            {
              if (inner)
              {
                WriteVoxel(output, x, y, z, background);
              }
            });
          }
        }
      }
      finally
      {
        input.EndAccess();
        output.EndAccess();
      }
    }

    private static void Gather(Image3d input, BlockContext blockContext, LandmarkContext context, double shellThickness, double radius, double scale)
    {
      Visit(input, blockContext, context, shellThickness, radius, scale, (x, y, z, inner) =>
      {
        double value = ReadVoxel(input, x, y, z);
        if (inner)
        {
          context.InnerDiv++;
          context.InnerSum += value;
        }
        else
        {
          context.ShellDiv++;
          context.ShellSum += value;
        }
      });
    }

    /// <summary>
    /// Calls visit for every voxel of the block's core inside the landmark's shell (inner true
    /// up to radius).
    /// </summary>
    private static void Visit(Image3d input, BlockContext blockContext, LandmarkContext context, double shellThickness, double radius, double scale, Action<int, int, int, bool> visit)
    {
      var location = context.Location;
      if (location == null || location.Length < 3)
      {
        return;
      }

      if (scale <= 0)
      {
        scale = 1;
      }

      int offsetX = blockContext != null ? blockContext.InputBox.X - blockContext.InputBoundingBox.X : 0;
      int offsetY = blockContext != null ? blockContext.InputBox.Y - blockContext.InputBoundingBox.Y : 0;
      int offsetZ = blockContext != null ? blockContext.InputBox.Z - blockContext.InputBoundingBox.Z : 0;
      double outer = radius + shellThickness;
      double cx = location[0] - offsetX;
      double cy = location[1] - offsetY;
      double cz = location[2] - offsetZ;
      int x0 = Math.Max(0, (int)Math.Floor(cx - outer));
      int x1 = Math.Min(input.Width - 1, (int)Math.Ceiling(cx + outer));
      int y0 = Math.Max(0, (int)Math.Floor(cy - outer));
      int y1 = Math.Min(input.Height - 1, (int)Math.Ceiling(cy + outer));
      int z0 = Math.Max(0, (int)Math.Floor(cz - (outer * scale)));
      int z1 = Math.Min(input.Depth - 1, (int)Math.Ceiling(cz + (outer * scale)));
      for (int z = z0; z <= z1; z++)
      {
        double dz = (z - cz) / scale;
        for (int y = y0; y <= y1; y++)
        {
          double dy = y - cy;
          for (int x = x0; x <= x1; x++)
          {
            double dx = x - cx;
            double distance = Math.Sqrt((dx * dx) + (dy * dy) + (dz * dz));
            if (distance <= outer)
            {
              visit(x, y, z, distance <= radius);
            }
          }
        }
      }
    }

    private static void CopyCore(Image3d input, Image3d output)
    {
      for (int z = 0; z < input.Depth; z++)
      {
        for (int y = 0; y < input.Height; y++)
        {
          for (int x = 0; x < input.Width; x++)
          {
            WriteVoxel(output, x, y, z, ReadVoxel(input, x, y, z));
          }
        }
      }
    }

    private static unsafe double ReadVoxel(Image3d image, int x, int y, int z)
    {
      byte* row = ((byte***)image.Data.dataSlices)[z][y];
      return image.PixelType == PixelType.Gray16 ? ((ushort*)row)[x] : row[x];
    }

    private static unsafe void WriteVoxel(Image3d image, int x, int y, int z, double value)
    {
      byte* row = ((byte***)image.Data.dataSlices)[z][y];
      if (image.PixelType == PixelType.Gray16)
      {
        ((ushort*)row)[x] = (ushort)Math.Max(0, Math.Min(ushort.MaxValue, Math.Round(value)));
      }
      else
      {
        row[x] = (byte)Math.Max(0, Math.Min(byte.MaxValue, Math.Round(value)));
      }
    }
  }
}
