/*
 * The state that the morphology operators report back to the function that runs them: States[0]
 * is set when a single image was processed completely, States[1] when the whole operation fitted
 * into one pass; each tile or block that converged is collected, so that the caller can stop
 * iterating once all tiles of the pass have converged.
 */
using System.Collections.Generic;

namespace Zenlelio.Micro.Processing.Primitives
{
    public class MorphologyReturnState
    {
        private readonly HashSet<long> convergedTiles = new HashSet<long>();

        private long tileCount;

        public MorphologyReturnState()
        {
            States = new int[2];
        }

        /// <summary>
        /// States[0]: a single image was processed completely; States[1]: the whole operation was
        /// done in one pass.
        /// </summary>
        public int[] States { get; private set; }

        public bool WasSuccesfulSingleImage
        {
            get { return States[0] == 1; }
        }

        public bool WasSuccesfulCompleted
        {
            get { return States[1] == 1; }
        }

        /// <summary>
        /// True when every tile of the pass has reported convergence.
        /// </summary>
        public bool AreAllTilesConverged
        {
            get
            {
                lock (convergedTiles)
                {
                    return tileCount > 0 && convergedTiles.Count >= tileCount;
                }
            }
        }

        public void SetState(int index, int value)
        {
            States[index] = value;
        }

        /// <summary>
        /// Resets the states and the collected convergence.
        /// </summary>
        public void Clear()
        {
            for (int i = 0; i < States.Length; i++)
            {
                States[i] = 0;
            }

            ClearConvergence();
        }

        public void ClearConvergence()
        {
            lock (convergedTiles)
            {
                convergedTiles.Clear();
                tileCount = 0;
            }
        }

        /// <summary>
        /// Records that the 2D tile converged (value 1) or not (value 0).
        /// </summary>
        public void CollectConvergence(TileContext tileContext, int value)
        {
            Collect(tileContext.IndexX, tileContext.IndexY, 0, tileContext.CountX, tileContext.CountY, 1, value);
        }

        /// <summary>
        /// Records that the 3D block converged (value 1) or not (value 0).
        /// </summary>
        public void CollectConvergence(BlockContext blockContext, int value)
        {
            Collect(blockContext.IndexX, blockContext.IndexY, blockContext.IndexZ, blockContext.CountX, blockContext.CountY, blockContext.CountZ, value);
        }

        private void Collect(int x, int y, int z, int countX, int countY, int countZ, int value)
        {
            long countXValue = System.Math.Max(1, countX);
            long countYValue = System.Math.Max(1, countY);
            long index = x + countXValue * (y + countYValue * z);
            lock (convergedTiles)
            {
                tileCount = countXValue * countYValue * System.Math.Max(1, countZ);
                if (value != 0)
                {
                    convergedTiles.Add(index);
                }
                else
                {
                    convergedTiles.Remove(index);
                }
            }
        }
    }
}
