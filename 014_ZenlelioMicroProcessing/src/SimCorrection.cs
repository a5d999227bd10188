/*
 * Estimates per-pattern intensity weights and phase angles for a three-beam reconstruction from
 * the projection profiles in GratingInfo. The constructor runs the whole correction: weights start
 * as ratios of profile totals and, once a grating period is known, the weights, the phases or both
 * are refined by coordinate descent as the correction mode selects. In each search step the merit
 * function writes a trial value into the reconstruction's weight or phase array, reconstructs,
 * measures power at the grating harmonics and restores the value. Only the descent loops keep
 * values.
 */
using System;
using System.Linq;
using CyriTix;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Processing.Numerics;


namespace Zenlelio.Micro.Processing
{
	/// <summary>
	/// This class corrects the intensity weights and phase angles of a 3-beam SIM reconstruction.
	/// </summary>
	public class SimCorrection
    {
		private SimReconstruction reconstruction;
		private GratingInfo gratingInfo;

		/// <summary>
		/// Constructs the SIM correction from the grating information and performs the correction. 
		/// </summary>
		public SimCorrection(GratingInfo gratingInfo, SimCorrectionMode correctionMode, int orderCount,
			double tolerance =  float.Epsilon)
		{
			// Keeps the threshold at least float.Epsilon, so a zero or negative argument still
			// gives a positive relative tolerance.
			this.Tolerance = Math.Max(float.Epsilon, tolerance);
			this.gratingInfo = gratingInfo;
			reconstruction = new SimReconstruction(gratingInfo.ReportedPhases, orderCount, correctionMode);
			PerformCorrection();
		}

		/// <summary>
		/// Clone ctor.
		/// </summary>
		private SimCorrection(SimCorrection other)
		{
			// Copies the current results; the correction is not run again.
			this.reconstruction = other.reconstruction.Clone();
			this.gratingInfo = other.gratingInfo.Clone();
			this.Tolerance = other.Tolerance;
		}

		/// <summary>
		/// Weights describing the intensity correction of each pattern orientation.
		/// </summary>
		public double[] CorrectionWeights { get { return reconstruction.CorrectionWeights; } }

		/// <summary>
		/// Phases of SIM 3-beam reconstruction correction.
		/// </summary>
		public double[] PhaseAngles { get { return reconstruction.PhaseAngles; } }

		/// <summary>
		/// Returns the correction mode of the 3-beam SIM reconstruction.
		/// </summary>
		public SimCorrectionMode CorrectionMode { get { return reconstruction.CorrectionMode; } }


		/// <summary>
		/// GratingInfo.
		/// </summary>
		public GratingInfo GratingInfo { get { return gratingInfo; } }

		/// <summary>
		/// Returns the image reconstructor of these corrections.
		/// </summary>
		public SimReconstruction SimReconstruction { get { return reconstruction; } }

		/// <summary>
		/// The relative tolerance of correction - the minimum relative change in MeritFunction of consequtive steps.
		/// </summary>
		public Double Tolerance { get; set; }

		/// <summary>
		/// Returns A COPY of this SIM correction.
		/// </summary>
		public SimCorrection Clone()
		{
			return new SimCorrection(this);
		}

		/// <summary>
		/// Performs weight and/or phase correction as configured.
		/// </summary>
		private void PerformCorrection()
		{
			var dataj = this.gratingInfo.ProjectionArray;
			if (dataj == null) return;
			float sum0 = 0f;
			var data = this.gratingInfo.ProjectionArray;
			for(int i = 0; i < data.Length; i++)
			{
				// A missing profile stops the correction, and weights already set for earlier
				// patterns are kept.
				if (data[i] == null) return;
				float sum = 0f;
				// Every profile is summed over the first profile's length, so none may be shorter.
				for (int j = 0; j < data[0].Length; j++)   {
					sum += data[i][j];
				}
				if (i == 0)
				{
					sum0 = sum;
				}
				// Pattern 0 is the reference: totals of 1000 and 800 give the second pattern a
				// weight of 1.25. A zero or negative total on either side leaves the weight at 1.
				CorrectionWeights[i] = (sum0 > 0f && sum > 0f) ? sum0 / sum : 1f;
			}

			// Without a grating period the harmonic bins can't be placed, so only the ratio
			// weights remain.
			if (double.IsNaN(this.gratingInfo.GratingPeriod))
			{
				return;
			}
			// When both are selected, the weights are refined first so that the phase search
			// reconstructs with them. Other modes keep only the ratio weights.
			switch (CorrectionMode)
			{
				case SimCorrectionMode.GlobalIntensity:
					this.CorrectWeights(data);
					break;
				case SimCorrectionMode.GlobalPhase:
				case SimCorrectionMode.GlobalPhaseAndLocalIntensity:
					this.CorrectPhases(data);
					break;
				case SimCorrectionMode.GlobalPhaseAndIntensity:
					this.CorrectWeights(data);
					this.CorrectPhases(data);
					break;
			}
		}

		/// <summary>
		/// Minimizes the merit function over each correction weight in turn.
		/// </summary>
		double CorrectWeights(float[][] data)
		{
			SimMeritFunctions smf = new SimMeritFunctions(); 
			// The first merit call fixes the scale fa0 inside smf, so it must come before the
			// optimizer uses smf. A new instance per run gives each run its own scale.
			double a1 = smf.MeritFunction(CorrectionWeights[1], 1, data, this);
			Optimizer optim = new Optimizer(smf.MeritFunction);
			
			optim.Tolerance = this.Tolerance;

			for (int iter = 0; iter < 20; iter++)
			{
				var a0 = a1;
				for (int i = 1; i < CorrectionWeights.Length; i++)
				{
					double x = CorrectionWeights[i];
					// Searches within 0.2 of the current weight; index 0 is never searched and
					// stays the reference. ret holds the best position and its merit.
					double[] ret = optim.FindLocalMinimum(x - 0.2, x + 0.2, i, data, this);
					x = ret[0];
					a1 = ret[1];
					if (double.IsNaN(ret[0]) || double.IsNaN(ret[1]))
						break;

					// A step is kept unless its merit exceeds the previous one by more than the
					// relative tolerance: with a0 = 10 and a tolerance of 0.01, values up to 10.1
					// are kept. A rejected step ends the sweep.
					if (a0 + a0 * optim.Tolerance < a1)
					{
						break;
					}
					a0 = a1;
					CorrectionWeights[i] = x;
				}
				// Accepted steps leave a0 equal to a1, so sweeping goes on. A rejected step whose
				// merit exceeds a0 ends the search, returning a0.
				if (a0 < a1) return a0;
			}
			return a1;
		}

		/// <summary>
		/// Minimizes the merit function over each phase angle in turn.
		/// </summary>
		double CorrectPhases(float[][] data)
		{
			SimMeritFunctions smf = new SimMeritFunctions(SimMeritFunctions.SimMeritFunction.PhasesSectFreq);
             
			double a1 = smf.MeritFunction(PhaseAngles[1], 1, data, this);
			Optimizer optim = new Optimizer(smf.MeritFunction);
			optim.Tolerance = this.Tolerance;

			for (int iter = 0; iter < 50; iter++)
			{
				var a0 = a1;
				for (int i = 1; i < PhaseAngles.Length; i++)
				{
					double x = PhaseAngles[i];
					// Phases use a window of 0.5 and up to 50 sweeps under the same acceptance
					// rule.
					double[] ret = optim.FindLocalMinimum(x - 0.5, x + 0.5, i, data, this);
					x = ret[0];
					a1 = ret[1];
					if (double.IsNaN(ret[0]) || double.IsNaN(ret[1]))
						break;

					if (a0 + a0 * optim.Tolerance < a1) // rel change
					{
						break;
					}
					a0 = a1;
					PhaseAngles[i] = x;
					reconstruction.InitializeAngles(PhaseAngles, reconstruction.OrderCount);
				}
				if (a0 < a1) return a0;
			}
			return a1;
		}
    }

	/// <summary>
	/// fa0 starts at 1 and is multiplied once, on the first merit call, by the ratio of harmonic
	/// power to the DC term, so both terms weigh equally at that starting point.
	/// </summary>
	public class SimMeritFunctions
	{
		public enum SimMeritFunction { WeightsSectFreq = 0, PhasesSectFreq = 1, WeightsWfldSectFreqDifferentials = 2, PhasesWfldSectFreqDifferentials = 3 };
		SimMeritFunction meritFunctionSelection;

		private double fa0 = 1;
		double fb1 = 1;

		private bool isInitd;

		public SimMeritFunctions() {
			this.meritFunctionSelection = SimMeritFunction.WeightsSectFreq;
		}
		 
		public SimMeritFunctions(SimMeritFunction merit) { 
			this.meritFunctionSelection = merit;
		} 

		public SimMeritFunction MeritFunctionSelection { get { return meritFunctionSelection; }
			set { meritFunctionSelection = value; } }

		// Object list contains: int i, the index of the value being corrected, the corresponding data, and the correction being performed.
		public double MeritFunction(double x, params object[] list) {
			switch (this.MeritFunctionSelection)
			{
				case SimMeritFunction.WeightsSectFreq:
					return WeightMeritFunctionSectionedFrequencies(x, list);
				case SimMeritFunction.PhasesSectFreq:
					return PhaseMeritFunctionSectionedFrequencies(x, list);
				default:
					throw new NotSupportedException();
			}
		}

		#region Weights (NNLS)
		/// <summary>
		/// Merit function for the correction weights, based on the spectral power of the reconstruction at the grating harmonics.
		/// </summary>
		/// <param name="list">The weight index, the projection data and the SimCorrection.</param>
		double WeightMeritFunctionSectionedFrequencies(double x, params object[] list) {
			int i = (int)list[0];
			float[][] data = list[1] as float[][];
			SimCorrection ret = list[2] as SimCorrection;
			SimReconstruction sr = ret.SimReconstruction;
			double saveIz = sr.CorrectionWeights[i];
			// The trial value goes into the shared weights array and is restored before returning,
			// so probes leave the stored weights unchanged.
			sr.CorrectionWeights[i] = x;

			float[] data2 = sr.ReconstructArray(data, sr.OrderCount - 1, linear: false, isSideBySide: false);
			var dftA = GratingHelper.DftArray(data2, DftWindowMode.Hann);
			int imglength = data2.Length;

			int sln = dftA.Length;

			// Harmonic spacing: with OrderCount 3, cosi is 3, so a grating period of 12 gives Del
			// 4, and a 512-sample profile puts the four harmonics at bins 128, 256, 384 and 512.
			double cosi = (sr.OrderCount - 1) * 2 - 1;

			double Del = ret.GratingInfo.GratingPeriod / cosi;

			int iDel = (int)(imglength / Del + 0.5);
			int idel = (int)(2 * imglength / Del + 0.5);
			int Idel = (int)(3 * imglength / Del + 0.5);
			int IDel = (int)(4 * imglength / Del + 0.5);

			float p = dftA[0].Real;
			// Each harmonic's power is the mean Norm() of its bin and both neighbours; if the
			// upper neighbour lies past the spectrum, that harmonic counts as 0.
			float p1 = (iDel + 1) < sln ? (dftA[iDel - 1].Norm() + dftA[iDel].Norm() + dftA[iDel + 1].Norm()) / 3 : 0;
			float p2 = (idel + 1) < sln ? (dftA[idel - 1].Norm() + dftA[idel].Norm() + dftA[idel + 1].Norm()) / 3 : 0;
			float p3 = (Idel + 1) < sln ? (dftA[Idel - 1].Norm() + dftA[Idel].Norm() + dftA[Idel + 1].Norm()) / 3 : 0;
			float p4 = (IDel + 1) < sln ? (dftA[IDel - 1].Norm() + dftA[IDel].Norm() + dftA[IDel + 1].Norm()) / 3 : 0;

			sr.CorrectionWeights[i] = saveIz;
			if (!isInitd)
			{
				// Example: p = 1000 and harmonics totalling 50 give fa0 = 0.05, so the first merit
				// is 50 + 50 = 100.
				fa0 *= (p1 + p2 + p3 + p4) / p;
				isInitd = true;
			}
			return (fa0 * p + fb1 * (p1 + p2 + p3 + p4));
		}
		#endregion

		#region Phases (NLS)
		/// <summary>
		/// Phase correction. The same scheme as for the weights, applied to the phase angles.
		/// </summary>
		double PhaseMeritFunctionSectionedFrequencies(double x, params object[] list)
		{
			int i = (int)list[0];
			float[][] data = list[1] as float[][];
			SimCorrection ret = list[2] as SimCorrection;
			SimReconstruction sr = ret.SimReconstruction;
			double saveIz = ret.PhaseAngles[i];
			ret.PhaseAngles[i] = x;
			// InitializeAngles is rerun after the trial write and again after restoring, so the
			// reconstruction's derived state matches PhaseAngles again when the probe returns.
			sr.InitializeAngles(ret.PhaseAngles, sr.OrderCount);

			float[] data2 = sr.ReconstructArray(data, sr.OrderCount - 1, linear: false, isSideBySide: false);
			var dftA = GratingHelper.DftArray(data2, DftWindowMode.Hann);
			int imglength = data2.Length;

			int sln = dftA.Length;

			double cosi = (sr.OrderCount - 1) * 2 - 1;

			double Del = ret.GratingInfo.GratingPeriod / cosi;

			int iDel = (int)(imglength / Del + 0.5);
			int idel = (int)(2 * imglength / Del + 0.5);
			int Idel = (int)(3 * imglength / Del + 0.5);
			int IDel = (int)(4 * imglength / Del + 0.5);

			float p = dftA[0].Real;
			float p1 = (iDel + 1) < sln ? (dftA[iDel - 1].Norm() + dftA[iDel].Norm() + dftA[iDel + 1].Norm()) / 3 : 0;
			float p2 = (idel + 1) < sln ? (dftA[idel - 1].Norm() + dftA[idel].Norm() + dftA[idel + 1].Norm()) / 3 : 0;
			float p3 = (Idel + 1) < sln ? (dftA[Idel - 1].Norm() + dftA[Idel].Norm() + dftA[Idel + 1].Norm()) / 3 : 0;
			float p4 = (IDel + 1) < sln ? (dftA[IDel - 1].Norm() + dftA[IDel].Norm() + dftA[IDel + 1].Norm()) / 3 : 0;
						 
			ret.PhaseAngles[i] = saveIz;
			sr.InitializeAngles(ret.PhaseAngles, sr.OrderCount);
			if (!isInitd)
			{
				fa0 *= (p1 + p2 + p3 + p4) / p;
				isInitd = true;
			}

			return (fa0 * p + fb1 * (p1 + p2 + p3 + p4));
		}
		#endregion
    }
}
