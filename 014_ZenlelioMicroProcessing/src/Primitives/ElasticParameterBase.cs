/*
 * Holds the settings for an elastic registration fit: iteration counts, window and size limits, a
 * tolerance, and which of eight fit parameters are active. SetModel turns a model flag combination
 * into a compact Index table, its length RankE, and the AffFlag, BcFlag and IFlag flags. The
 * constructor calls SetModel, so these values are usable from construction. The nested smoothing
 * subclass adds per-parameter Lambda, Deviant and DWeight arrays. Its SmoothSetC reruns SetModel
 * and then builds the diagonal L and the vector D for just the active parameters, in Index order.
 */
#region Using directives

using System;
using CyriTix;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing.Primitives;

#endregion

namespace Zenlelio.Micro.Processing.Primitives
{
    public abstract class ElasticParameterBase
    {
        protected ElasticParameterBase()
        {
            Model = ElasticOptions.FitTranslations | ElasticOptions.MatchGrey;
            NOuter = 7;
            NInner = 50;
            PreviousModel = ElasticOptions.None;
            WindX = WindY = WindZ = 5;
            MinSize = 30;
            PadSize = 0;

            // Fills Index, RankE and the flags for the default model before any later SetModel
            // call. With the default, the active parameters are 4 to 7 and RankE is 4.
            SetModel(Model);

            MDef = new[] { 1.0f, 0, 0, 1, 0, 0, 1, 0 };

            Epsilon = 0.0001;
        }

        public double Epsilon { get; set; }

        public ElasticOptions Model { get; private set; }

        public ElasticOptions PreviousModel { get; set; }

        public float[] MDef { get; private set; }

        public int[] Index { get; private set; }

        public int WindX { get; set; }

        public int WindY { get; set; }

        public int WindZ { get; set; }

        public int MinSize { get; set; }

        public int PadSize { get; set; }

        public int RankE { get; private set; }

        public int NOuter { get; set; }

        public int NInner { get; set; }

        public bool AffFlag { get; private set; }

        public bool BcFlag { get; private set; }

        public bool IFlag { get; private set; }

        #region ElasticSmoothingParameterBase
        /// <summary>
        /// Derives from the enclosing class, so it has every base setting. Its per-parameter arrays
        /// have eight slots and are indexed by full parameter number, not by compact position.
        /// </summary>
        public abstract class ElasticSmoothingParameterBase : ElasticParameterBase
        {
            protected ElasticSmoothingParameterBase()
            {

                // All eight parameters start with the same Lambda. DWeight starts all zero, so
                // until it is changed SmoothSetC puts just Lambda on the diagonal of L and leaves
                // D zero.
                Lambda = new float[] { 1e11f, 1e11f, 1e11f, 1e11f, 1e11f, 1e11f, 1e11f, 1e11f };
                Deviant = new float[8];
                DWeight = new float[8];

                // Only slot 6 of Deviant is non-zero. It reaches D only if parameter 6 is active
                // and DWeight[6] is non-zero.
                Deviant[6] = 1;

                FrameSize = 0;
            }

            public void SmoothSetC(ElasticOptions newModel)
            {
                // SetModel runs first because the loop below reads the new Index and RankE.
                SetModel(newModel);

                // New arrays are made on each call, so entries from an earlier model with a larger
                // rank do not survive. Positions at or beyond RankE stay zero.
                L = new float[8, 8];
                D = new float[8];

                // Example: for FitTranslations, RankE is 2 and Index starts 4, 5. So L[0,0] =
                // Lambda[4] + DWeight[4] and L[1,1] = Lambda[5] + DWeight[5].
                for (int i = 0; i < RankE; i++)
                {
                    int j = Index[i];
                    L[i, i] = Lambda[j] + DWeight[j];
                    D[i] = Deviant[j] * DWeight[j];
                }

                // FrameSize is 0 from construction and becomes 1 only once L and D have been built
                // here.
                FrameSize = 1;
            }

            public int FrameSize { get; private set; }

            public float LSigma { get; set; }

            public float GSigma { get; set; }

            public float[] Lambda { get; private set; }

            public float[] Deviant { get; private set; }

            public float[] DWeight { get; private set; }

            public float[] D { get; private set; }

            public float[,] L { get; private set; }

        }
        #endregion

        /// <summary>
        /// Resets all eight Index slots to -1 and clears both flags before the switch, so slots and
        /// flags from an earlier model never remain.
        /// </summary>
        public void SetModel(ElasticOptions newModel)
        {
            Model = newModel;

            Index = new int[] { -1, -1, -1, -1, -1, -1, -1, -1 };
            AffFlag = BcFlag = false;

            // RefineResults is masked out, so it never changes which parameters are active. Any
            // combination not matched below falls to the default and activates all eight. This
            // includes Unknown and affine with grey matching.
            switch (Model & ~ElasticOptions.RefineResults)
            {
                case ElasticOptions.FitTranslations:
                    Index[0] = 4;
                    Index[1] = 5;
                    RankE = 2;
                    break;

                case ElasticOptions.FitTranslations | ElasticOptions.MatchGrey:
                    Index[0] = 4;
                    Index[1] = 5;
                    Index[2] = 6;
                    Index[3] = 7;
                    RankE = 4;
                    BcFlag = true;
                    break;

                case ElasticOptions.FitAffineTransforms:
                    for (var i = 0; i < 6; i++)
                        Index[i] = i;
                    RankE = 6;
                    AffFlag = true;
                    break;

                default:
                    for (var i = 0; i < 8; i++)
                        Index[i] = i;
                    RankE = 8;
                    AffFlag = BcFlag = true;
                    break;
            }

            // IFlag is false only when both AffFlag and BcFlag are set, which happens only in the
            // default case.
            IFlag = !AffFlag || !BcFlag;
        }
    }
}
