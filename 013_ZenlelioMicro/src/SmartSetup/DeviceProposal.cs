/*
 * Holds one device from the light path together with the alternative parameter sets proposed for
 * it, each set being one variant. Every instance gets a running Id from a counter shared by all
 * instances. The rulebook adds variants through AddParameterVariant, and callers find proposals by
 * component Id or by device type.
 */
namespace Zenlelio.Micro.SmartSetup
{
	#region using

	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Zenlelio.Micro.Cameras.Primitives;
	using Zenlelio.Micro.Devices;

	#endregion

	/// <summary>
	/// Represents multiple proposals of a device.
	/// </summary>
	public class DeviceProposal : Proposal
	{
		/// <summary>
		/// Shared by every DeviceProposal, so Ids start at 1 and keep rising for the life of the
		/// process, even across separate proposal runs.
		/// </summary>
		private static int maxId;

		/// <summary>
		/// Initializes a new instance of the <see cref="DeviceProposal"/> class.
		/// </summary>
		public DeviceProposal(LightPathDevice device)
		{
			this.Id = ++maxId;

			this.Device = device;

			this.ParameterCollections = new List<ParameterCollection>();
		}

		/// <summary>
		/// Gets the device.
		/// </summary>
		public LightPathDevice Device { get; private set; }

		/// <summary>
		/// Gets the parameter collections.
		/// </summary>
		public List<ParameterCollection> ParameterCollections { get; private set; }

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String"/> that represents this instance.
		/// </returns>
		public override string ToString()
		{
			// Shows the component Id and the number of variants, for example a device with two
			// parameter sets shows its component Id followed by [2].
			return string.Format("{0} [{1}]", this.Device.ComponentId, this.ParameterCollections.Count);
		}

		/// <summary>
		/// Determines whether this instance has device.
		/// </summary>
		/// <param name="componentId">The component id.</param>
		/// <returns>
		///   <c>true</c> if this instance has device; otherwise, <c>false</c>.
		/// </returns>
		public bool HasDevice(string componentId)
		{
			// Compares against the Id string of the device's ComponentId, so the match is exact
			// and case-sensitive.
			return this.Device.ComponentId.Id == componentId;
		}

		/// <summary>
		/// Determines whether this instance has device.
		/// </summary>
		/// <param name="deviceType">Type of the device.</param>
		/// <returns></returns>
		public bool HasDevice(Type deviceType)
		{
			if (deviceType == null)
			{
				return false;
			}

			// IsAssignableFrom also matches base classes and interfaces, so asking for a base
			// device type is true for every derived device.
			return deviceType.IsAssignableFrom(this.Device.GetType());
		}

		/// <summary>
		/// Adds the parameter variant.
		/// </summary>
		/// <param name="componentId">The component id.</param>
		/// <param name="name">The name.</param>
		/// <param name="value">The value.</param>
		public void AddParameterVariant(string componentId, string name, string value)
		{
			// Each call makes a new collection holding one parameter, so two calls give two
			// separate variants, not one variant with two parameters.
			var parameters = new ParameterCollection(ComponentId.FromString(componentId));
			parameters.Add(new Parameter(name, value));
			this.ParameterCollections.Add(parameters);
		}
	}
}
