/*
 * Wraps an IXPersistable multiview parameter object and forwards GetRotationTransforms,
 * LoadFromXml and SaveToXml to it by reflection on its runtime type. While no object is held,
 * these calls do nothing or return null. The object comes from Helpers.ObjectFromSource, from a
 * caller, or from the MVM processing metadata of an image.
 */
using System;
using CyriTix;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Metadata
{
	public class MultiviewParameter : IXPersistable
	{
		private const string MvpSource = "Zenlelio.Micro.LM.Processing;Zenlelio.Micro.Processing.TransformableItemsCollection";

		private IXPersistable parameter;

		public IXPersistable Parameter
		{
			get { return parameter; }
		}

		public MultiviewParameter()
		{
			parameter = Helpers.ObjectFromSource(MvpSource) as IXPersistable;
			if (parameter == null)
			{
				string source = MvpSource;
				// The message names only the text before the first semicolon of MvpSource.
				throw new Exception("Unavailable assembly: " + source.Split(';')[0]);
			}
		}

		public MultiviewParameter(object transformableItemsCollection)
		{
			// An argument that is not IXPersistable leaves parameter null, which turns every
			// forwarding method into a no-op.
			parameter = transformableItemsCollection as IXPersistable;
		}

		public MultiviewParameter(ImageDocument image, int chnIndex)
		{
			var processing = image.Metadata.Information.Processing;

			if (processing.HasMVM)
			{
				var totalNumChannels = image.Bounds.SizeC;
				// Uses a per-channel key only for multichannel images: with SizeC 3 and chnIndex 1
				// the key is "C1", and with one channel it is null. Without MVM data, parameter
				// stays null.
				var subsetKey = totalNumChannels > 1 ? "C" + chnIndex : null;
				parameter = processing.MVM.GetRotationTransforms(subsetKey);
			}
		}

		public IXPersistable GetRotationTransforms(string subsetKey)
		{
			return parameter == null ? null : parameter.GetType().GetMethod("GetRotationTransforms").Invoke(parameter, new[] { subsetKey }) as IXPersistable;
		}

		public void LoadFromXml(IXStorage st)
		{
			if (parameter != null)
			{
				parameter.GetType().GetMethod("LoadFromXml").Invoke(parameter, new[] { st });
			}
		}

		public void SaveToXml(IXStorage st)
		{
			if (parameter != null)
			{
				parameter.GetType().GetMethod("SaveToXml").Invoke(parameter, new[] { st });
			}
		}
	}
}
