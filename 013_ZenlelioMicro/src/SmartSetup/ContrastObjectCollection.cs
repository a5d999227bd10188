/*
 * Sorts chosen channel contrast objects into transmitted, fluorescence and reflected buckets by
 * testing their contrast-method flags against three bit masks, while keeping every added object in
 * one overall list. Add and Remove route an object with the same test in the same order as
 * GetIlluminationType, so an object always lands in at most one bucket. That order matters: an
 * object whose flags match more than one mask goes to the first match. The bucket lists are what
 * the experiment-proposal code later uses to pick tracks and as lookup keys for ratings, so they
 * should only be changed through Add and Remove.
 */
namespace Zenlelio.Micro.SmartSetup
{
	#region using

	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Zenlelio.Micro.Diagnostics;
	using Zenlelio.Micro.LM;

	#endregion

	/// <summary>
	/// Represents a collection of contrast objects.
	/// </summary>
	public class ContrastObjectCollection
	{
		/// <summary>
		/// Bit masks tested with a bitwise AND against the contrast-method flags; any shared bit
		/// counts as a match.
		/// </summary>
		private const int TransmittedLightMethods = 510;
		private const int FluorescenceMethods = 8192;
		private const int ReflectedLightMethods = 31232;

		private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(ContrastObjectCollection));

		/// <summary>
		/// Initializes a new instance of the <see cref="ContrastObjectCollection"/> class.
		/// </summary>
		public ContrastObjectCollection()
		{
			// Starting with four empty lists means IsEmpty and the Used flags read false and the
			// name helpers return an empty string.
			this.Items = new List<ChannelContrastObject>();
			this.TransmittedLightItems = new List<ChannelContrastObject>();
			this.ReflectedLightItems = new List<ChannelContrastObject>();
			this.FluorescenceItems = new List<ChannelContrastObject>();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ContrastObjectCollection"/> class.
		/// </summary>
		/// <param name="contrastObjects">The contrast objects.</param>
		public ContrastObjectCollection(IEnumerable<ChannelContrastObject> contrastObjects)
		{
			this.Items = new List<ChannelContrastObject>();
			this.TransmittedLightItems = new List<ChannelContrastObject>();
			this.ReflectedLightItems = new List<ChannelContrastObject>();
			this.FluorescenceItems = new List<ChannelContrastObject>();
			// Each object goes through Add, so the buckets are filled and unknown methods are
			// logged just as for objects added later.
			foreach (var item in contrastObjects)
			{
				this.Add(item);
			}
		}

		/// <summary>
		/// Gets the items.
		/// </summary>
		public List<ChannelContrastObject> Items { get; private set; }

		/// <summary>
		/// Gets the transmitted light items.
		/// </summary>
		public List<ChannelContrastObject> TransmittedLightItems { get; private set; }

		/// <summary>
		/// Gets the reflected light items.
		/// </summary>
		public List<ChannelContrastObject> ReflectedLightItems { get; private set; }

		/// <summary>
		/// Gets the fluorescence items.
		/// </summary>
		public List<ChannelContrastObject> FluorescenceItems { get; private set; }

		/// <summary>
		/// Gets a value indicating whether this instance is empty.
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				return this.Items.Count == 0;
			}
		}

		/// <summary>
		/// Gets a value indicating whether [transmitted light used].
		/// </summary>
		public bool TransmittedLightUsed
		{
			get
			{
				return this.TransmittedLightItems.Count > 0;
			}
		}

		/// <summary>
		/// Gets a value indicating whether [reflected light used].
		/// </summary>
		public bool ReflectedLightUsed
		{
			get
			{
				return this.ReflectedLightItems.Count > 0;
			}
		}

		/// <summary>
		/// Gets a value indicating whether [fluorescence used].
		/// </summary>
		public bool FluorescenceUsed
		{
			get
			{
				return this.FluorescenceItems.Count > 0;
			}
		}

		/// <summary>
		/// Gets the combined names.
		/// </summary>
		public string CombinedNames
		{
			get
			{
				// Uses Items in insertion order, so the names come out in the order the objects
				// were added, not grouped by bucket.
				return ContrastObjectCollection.CombineNames(this.Items);
			}
		}

		/// <summary>
		/// Combines the names.
		/// </summary>
		/// <param name="contrastObjects">The contrast objects.</param>
		/// <returns></returns>
		public static string CombineNames(ContrastObjectCollection contrastObjects)
		{
			// Joins names with a comma and a space; for example the names A and B give "A, B", and
			// an empty collection gives an empty string.
			List<string> temp = new List<string>();
			foreach (var item in contrastObjects.Items)
			{
				temp.Add(item.Name);
			}
			return string.Join(", ", temp.ToArray());
		}

		/// <summary>
		/// Combines the names.
		/// </summary>
		/// <param name="contrastObjects">The contrast objects.</param>
		/// <returns></returns>
		public static string CombineNames(List<ChannelContrastObject> contrastObjects)
		{
			List<string> temp = new List<string>();
			foreach (var item in contrastObjects)
			{
				temp.Add(item.Name);
			}
			return string.Join(", ", temp.ToArray());
		}

		/// <summary>
		/// Combines the short names.
		/// </summary>
		/// <param name="contrastObjects">The contrast objects.</param>
		/// <returns></returns>
		public static string CombineShortNames(List<ChannelContrastObject> contrastObjects)
		{
			List<string> temp = new List<string>();
			foreach (var item in contrastObjects)
			{
				temp.Add(item.ShortName);
			}
			return string.Join(", ", temp.ToArray());
		}

		/// <summary>
		/// Gets the type of the illumination.
		/// </summary>
		/// <param name="contrastObject">The contrast object.</param>
		/// <returns></returns>
		public static IlluminationType GetIlluminationType(ChannelContrastObject contrastObject)
		{
			// Transmitted is tested first, then fluorescence, then reflected, the same order Add
			// uses, so this result always names the bucket Add chose; None means Add only logged
			// an error.
			if (((int)contrastObject.ContrastMethods & TransmittedLightMethods) != 0)
			{
				return IlluminationType.Transmitted;
			}

			if (((int)contrastObject.ContrastMethods & FluorescenceMethods) != 0)
			{
				return IlluminationType.Fluorescence;
			}

			if (((int)contrastObject.ContrastMethods & ReflectedLightMethods) != 0)
			{
				return IlluminationType.Reflected;
			}

			return IlluminationType.None;
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String"/> that represents this instance.
		/// </returns>
		public override string ToString()
		{
			return ContrastObjectCollection.CombineNames(this);
		}

		/// <summary>
		/// Adds the specified item.
		/// </summary>
		/// <param name="item">The item.</param>
		public void Add(ChannelContrastObject item)
		{
			// Items always receives the object, even when no mask matches, so Items can hold
			// objects that are in no bucket and that ToList leaves out.
			this.Items.Add(item);
			if (((int)item.ContrastMethods & TransmittedLightMethods) != 0)
			{
				this.TransmittedLightItems.Add(item);
			}
			else if (((int)item.ContrastMethods & FluorescenceMethods) != 0)
			{
				this.FluorescenceItems.Add(item);
			}
			else if (((int)item.ContrastMethods & ReflectedLightMethods) != 0)
			{
				this.ReflectedLightItems.Add(item);
			}
			else
			{
				log.ErrorFormat("Invalid contrast method [{0}] for contrast object [{1}]", item.ContrastMethods, item.Name);
			}
		}

		/// <summary>
		/// Removes the specified item.
		/// </summary>
		/// <param name="item">The item.</param>
		public void Remove(ChannelContrastObject item)
		{
			// Finds the bucket again from the current flags, so the object's contrast methods must
			// not have changed since it was added, or it stays in its old bucket.
			this.Items.Remove(item);
			if (((int)item.ContrastMethods & TransmittedLightMethods) != 0)
			{
				this.TransmittedLightItems.Remove(item);
			}
			else if (((int)item.ContrastMethods & FluorescenceMethods) != 0)
			{
				this.FluorescenceItems.Remove(item);
			}
			else if (((int)item.ContrastMethods & ReflectedLightMethods) != 0)
			{
				this.ReflectedLightItems.Remove(item);
			}
			else
			{
				log.ErrorFormat("Invalid contrast method [{0}] for contrast object [{1}]", item.ContrastMethods, item.Name);
			}
		}

		/// <summary>
		/// Converts to list.
		/// </summary>
		/// <returns></returns>
		public List<ChannelContrastObject> ToList()
		{
			// The result is grouped transmitted, then fluorescence, then reflected, whatever the
			// order of adding; for example, added [F1, T1, R1] comes back as [T1, F1, R1].
			var result = new List<ChannelContrastObject>();

			foreach (var item in this.TransmittedLightItems)
			{
				result.Add(item);
			}

			foreach (var item in this.FluorescenceItems)
			{
				result.Add(item);
			}

			foreach (var item in this.ReflectedLightItems)
			{
				result.Add(item);
			}

			return result;
		}
	}
}
