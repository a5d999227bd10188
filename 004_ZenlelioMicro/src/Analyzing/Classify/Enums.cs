/*
 * Internal option enums for setting up classifiers and transforming class datasets.
 * ClassifierTypes.Default is defined as MinDistance, so both names share 258 and ToString on that
 * value may print either. The other classifiers count up from 256.
 */
using System;

namespace Zenlelio.Micro.Analyzing.Classify
{
	#region Enums for the Setup Class Method

	/// <summary>
	/// The classifier types enumeration.
	/// </summary>
	internal enum ClassifierTypes
	{
		/// <summary>
		/// The default.
		/// </summary>
		Default = MinDistance,

		/// <summary>
		/// Bayes classifier.
		/// </summary>
		Bayes = 256,

		/// <summary>
		/// Mahalanobis classifier.
		/// </summary>
		Mahalanobis = 257,

		/// <summary>
		/// The minimum distance classifier.
		/// </summary>
		MinDistance = 258,

		/// <summary>
		/// A box classifier.
		/// </summary>
		Box = 259,

		/// <summary>
		/// The near neighbor / K-Nearest Neighbor/ classifier.
		/// </summary>
		NearNeighbor = 260,

		/// <summary>
		/// The near neighbor 2 classifier.
		/// </summary>
		NearNeighbor2 = 261,

		/// <summary>
		/// The neural network back propagation classifier.
		/// </summary>
		NNBackprop = 262
	}
	#endregion

	#region Enums for the Apply Class Datasets Method

	/// <summary>
	/// The transformation types enumeration.
	/// </summary>
	[Flags]
	internal enum TransformationTypes
	{
		/// <summary>
		/// Default is 0, meaning no flag is set. The named transformations are powers of two from
		/// 256 to 4096, so they combine with |; for example, Normalize | Sigmoid is 2048 + 4096 =
		/// 6144.
		/// </summary>
		Default = 0,
		/// <summary>
		/// Apply no transformation
		/// </summary>
		NoTransformation = 256,

		/// <summary>
		/// Linear transformation
		/// </summary>
		Transformation = 512,

		/// <summary>
		/// Karhunen-Loeve transformation -> DEPRECATED!
		/// </summary>
		KLTransformation = 1024,

		/// <summary>
		/// Normalize MinMax
		/// </summary>
		Normalize = 2048,

		/// <summary>
		/// Sigmoid transformation
		/// </summary>
		Sigmoid = 4096
	}
	#endregion
}
