/*
 * Measures region instances with a pool of MeasurerTile workers, one per processorCount, each
 * holding its own Measure2d clone. Measure handles the instances one at a time. It wraps the
 * current instance in a one-element collection and shares it out through Initialize. It then runs
 * all workers either sequentially or with Parallel LINQ, depending on executeParallel. Finally it
 * folds every worker's statistics into the instance's MeasureStatisticCollection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro.Analyzing.Apl;
using Zenlelio.Micro.Analyzing.Measurement;
using Zenlelio.Micro.Analyzing.Regions;

namespace Zenlelio.Micro.Analyzing.Processing
{
    /// <summary>
    /// Tiled class of MeasurerTile
    /// </summary>
    internal class MeasurerTileCollection : List<MeasurerTile>
    {
        public bool executeParallel = false;

        public MeasurerTileCollection(Measure2d meas, bool executeParallel1, int processorCount)
        {
            this.executeParallel = executeParallel1;

            // One worker is created per count, so with processorCount 0 the pool is empty and no
            // worker statistics are folded in.
            for (int i = 0; i < processorCount; i++)
            {
                MeasurerTile measurer = new MeasurerTile(meas);
                this.Add(measurer);
            }
        }

        public void Reset()
        {
            for (int i = 0; i < Count; i++)
            {
                this[i].Reset();
            }
        }

        public void Measure(Region2dInstanceCollection ric,
            int chordOfsX,
            int chordOfsY,
            AnalysisImage2dCollection imcoll)
        {
            for (int i = 0; i < ric.Count; i++)
            {
                // Each instance gets its own one-element collection, so workers measure only the
                // current instance in each pass.
                Region2dInstanceCollection ric1 = new Region2dInstanceCollection();
                Region2dInstance rici = ric[i];

                ric1.Add(rici);

                this.Initialize(ric1, chordOfsX, chordOfsY, imcoll);

                if (this.executeParallel)
                {
                    this.MeasurePar();
                }
                else
                {
                    MeasureSeq();
                }

                // When the instance has no statistics yet, the first worker's statistics are
                // cloned and the others are accumulated onto that clone; otherwise every worker's
                // statistics are accumulated onto the existing ones.
                MeasureStatisticCollection msc = rici.MeasureStatisticCollection;
                foreach (MeasurerTile mt in this)
                {
                    Region2dInstanceCollection ric2 = mt.RegionInstanceCollection;
                    MeasureStatisticCollection msc2 = ric2[0].MeasureStatisticCollection;
                    if (msc == null)
                    {
                        msc = msc2.Clone() as MeasureStatisticCollection;
                    }
                    else
                    {
                        msc.Accumulate(msc2);
                    }
                }

                rici.MeasureStatisticCollection = msc;
            }
        }

        private void Initialize(Region2dInstanceCollection ric,
            int ofsX,
            int ofsY,
            AnalysisImage2dCollection imcoll)
        {
            // The collection is split into at most Count parts; a worker whose index has no part
            // is initialized with null.
            List<Region2dInstanceCollection> triis = ric.SubDivide(this.Count);
            for (int i = 0; i < Count; i++)
            {   
                Region2dInstanceCollection tii = null;
                if (i < triis.Count)
                {
                    tii = triis[i];
                }

                SetImages(imcoll);

                // Every worker gets the same chord offset.
                this[i].Initialize(tii, ofsX, ofsY);
            }
        }

        private void MeasureSeq()
        {
            for (int i = 0; i < Count; i++)
            {
                this[i].Measure();
            }
        }

        private void MeasurePar()
        {
            var parr = from x in this.AsParallel() select x;
            // Each worker measures with its own cloned Measure2d; ForAll returns only after all
            // workers have finished, so the statistics are complete before they are merged.
            parr.ForAll(
                  (pmeas) =>
                  {
                      pmeas.Measure();
                      return;
                  });
        }

        private void SetImages(AnalysisImage2dCollection imcoll)
        {
            for (int i = 0; i < Count; i++)
            {
                this[i].SetImages(imcoll);
            }
        }
    }
}
