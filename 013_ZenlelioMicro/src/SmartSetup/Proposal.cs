/*
 * Collects what a proposal contributes to a setup: tags, name tokens, contrast type flags, and
 * parameters to apply before and after, grouped by component. Every item has a main store and a
 * context store. Before Seal, the Add and Remove methods write to main; after Seal, they write to
 * context. The Has and Clone queries include the context store only while sealed. ClearContext
 * resets context tags, name tokens, parameters and contrast types while main data stays. Gather
 * and GatherContext are empty hooks for derived classes.
 */
using System.Collections.Generic;
using Zenlelio.Micro.Devices;

namespace Zenlelio.Micro.SmartSetup
{
	public class Proposal
	{
		private int id;
		private bool isRejected;
		/// <summary>
		/// Decides where the Add methods write and whether queries see context. No member here
		/// resets it to false.
		/// </summary>
		private bool isSealed;
		private LightPathType lightPathType;
		private IlluminationType illuminationType;
		private ContrastTypes contrastTypes;
		private ContrastTypes contextContrastTypes;
		/// <summary>
		/// AddTag and MergeTags keep these lists free of duplicates; the same rule holds for the
		/// name token lists.
		/// </summary>
		private List<string> tags = new List<string>();
		private List<string> contextTags = new List<string>();
		private List<string> nameTokens = new List<string>();
		private List<string> contextNameTokens = new List<string>();
		/// <summary>
		/// One ParameterCollection per component id, filled through AddParameter.
		/// </summary>
		private ParameterCollectionGroup beforeParameters = new ParameterCollectionGroup();
		private ParameterCollectionGroup contextBeforeParameters = new ParameterCollectionGroup();
		private ParameterCollectionGroup afterParameters = new ParameterCollectionGroup();
		private ParameterCollectionGroup contextAfterParameters = new ParameterCollectionGroup();

		public Proposal()
		{
		}

		public int Id
		{
			get { return id; }
			protected set { id = value; }
		}

		public bool IsRejected
		{
			get { return isRejected; }
			protected set { isRejected = value; }
		}

		public bool IsSealed
		{
			get { return isSealed; }
			protected set { isSealed = value; }
		}

		public LightPathType LightPathType
		{
			get { return lightPathType; }
			protected set { lightPathType = value; }
		}

		public IlluminationType IlluminationType
		{
			get { return illuminationType; }
			protected set { illuminationType = value; }
		}

		/// <summary>
		/// Returns the live main list, not a copy, and never includes context tags; use CloneTags
		/// for the combined view.
		/// </summary>
		public List<string> Tags
		{
			get { return tags; }
		}

		public List<string> ContextTags
		{
			get { return contextTags; }
		}

		public List<string> NameTokens
		{
			get { return nameTokens; }
		}

		public List<string> ContextNameTokens
		{
			get { return contextNameTokens; }
		}

		public ParameterCollectionGroup BeforeParameters
		{
			get { return beforeParameters; }
		}

		public ParameterCollectionGroup ContextBeforeParameters
		{
			get { return contextBeforeParameters; }
		}

		public ParameterCollectionGroup AfterParameters
		{
			get { return afterParameters; }
		}

		public ParameterCollectionGroup ContextAfterParameters
		{
			get { return contextAfterParameters; }
		}

		public ContrastTypes ContrastTypes
		{
			get { return contrastTypes; }
			protected set { contrastTypes = value; }
		}

		public ContrastTypes ContextContrastTypes
		{
			get { return contextContrastTypes; }
			protected set { contextContrastTypes = value; }
		}

		public virtual void Gather()
		{
		}

		public virtual void GatherContext()
		{
		}

		public void Reject()
		{
			IsRejected = true;
		}

		public void Seal()
		{
			IsSealed = true;
		}

		/// <summary>
		/// Resets the context tags, name tokens, parameters and contrast types.
		/// </summary>
		public void ClearContext()
		{
			ContextTags.Clear();
			ContextNameTokens.Clear();
			ContextBeforeParameters.Clear();
			ContextAfterParameters.Clear();
			ContextContrastTypes = ContrastTypes.Unknown;
		}

		/// <summary>
		/// While unsealed, context tags are ignored, e.g. a tag present only in contextTags gives
		/// false.
		/// </summary>
		public bool HasTag(string tag)
		{
			if (tags.Contains(tag))
			{
				return true;
			}
			if (isSealed && contextTags.Contains(tag))
			{
				return true;
			}
			return false;
		}

		public bool HasNameToken(string token)
		{
			if (nameTokens.Contains(token))
			{
				return true;
			}
			if (isSealed && contextNameTokens.Contains(token))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// True when any of the given flags is set, not all of them; e.g. a proposal with flag A
		/// queried for A|B gives true.
		/// </summary>
		public bool HasContrastTypes(ContrastTypes contrastTypes)
		{
			if ((this.contrastTypes & contrastTypes) != ContrastTypes.Unknown)
			{
				return true;
			}
			if (isSealed && (contextContrastTypes & contrastTypes) != ContrastTypes.Unknown)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Builds a new list with main tags first, then context tags when sealed. No duplicate
		/// check runs across the two, so a tag in both appears twice.
		/// </summary>
		public List<string> CloneTags()
		{
			var clonedTags = new List<string>();
			clonedTags.AddRange(tags);
			if (isSealed)
			{
				clonedTags.AddRange(contextTags);
			}
			return clonedTags;
		}

		public List<string> CloneNameTokens()
		{
			var clonedNameTokens = new List<string>();
			clonedNameTokens.AddRange(nameTokens);
			if (isSealed)
			{
				clonedNameTokens.AddRange(contextNameTokens);
			}
			return clonedNameTokens;
		}

		/// <summary>
		/// Merges into a fresh group so the proposal's own groups stay unchanged; context
		/// parameters are merged after the main ones.
		/// </summary>
		public ParameterCollectionGroup CloneBeforeParameters()
		{
			var clonedBeforeParameters = new ParameterCollectionGroup();
			clonedBeforeParameters.Merge(beforeParameters);
			if (isSealed)
			{
				clonedBeforeParameters.Merge(contextBeforeParameters);
			}
			return clonedBeforeParameters;
		}

		public ParameterCollectionGroup CloneAfterParameters()
		{
			var clonedAfterParameters = new ParameterCollectionGroup();
			clonedAfterParameters.Merge(afterParameters);
			if (isSealed)
			{
				clonedAfterParameters.Merge(contextAfterParameters);
			}
			return clonedAfterParameters;
		}

		/// <summary>
		/// The union of main flags and, when sealed, context flags.
		/// </summary>
		public ContrastTypes CloneContrastTypes()
		{
			var clonedContrastTypes = ContrastTypes.Unknown;
			clonedContrastTypes |= contrastTypes;
			if (isSealed)
			{
				clonedContrastTypes |= contextContrastTypes;
			}
			return clonedContrastTypes;
		}

		/// <summary>
		/// The duplicate check looks only at the target list, so once sealed, a tag already in main
		/// can still be added to context.
		/// </summary>
		public void AddTag(string tag)
		{
			if (!isSealed)
			{
				if (!tags.Contains(tag))
				{
					tags.Add(tag);
				}
				return;
			}

			if (!contextTags.Contains(tag))
			{
				contextTags.Add(tag);
			}
		}

		public void AddNameToken(string nameToken)
		{
			if (!isSealed)
			{
				if (!nameTokens.Contains(nameToken))
				{
					nameTokens.Add(nameToken);
				}
				return;
			}

			if (!contextNameTokens.Contains(nameToken))
			{
				contextNameTokens.Add(nameToken);
			}
		}

		public void AddBeforeParameter(string componentId, Parameter parameter)
		{
			if (!isSealed)
			{
				AddParameter(componentId, parameter, BeforeParameters);
			}
			else
			{
				AddParameter(componentId, parameter, ContextBeforeParameters);
			}
		}

		public void AddAfterParameter(string componentId, Parameter parameter)
		{
			if (!isSealed)
			{
				AddParameter(componentId, parameter, AfterParameters);
			}
			else
			{
				AddParameter(componentId, parameter, ContextAfterParameters);
			}
		}

		public void AddContrastTypes(ContrastTypes contrastTypes)
		{
			if (!isSealed)
			{
				this.contrastTypes |= contrastTypes;
			}
			else
			{
				this.contextContrastTypes |= contrastTypes;
			}
		}

		/// <summary>
		/// Clears flags only in the store currently written to. After Seal, a flag set in main
		/// stays, and HasContrastTypes still reports it.
		/// </summary>
		public void RemoveContrastTypes(ContrastTypes contrastTypes)
		{
			if (!isSealed)
			{
				this.contrastTypes &= ~contrastTypes;
			}
			else
			{
				this.contextContrastTypes &= ~contrastTypes;
			}
		}

		/// <summary>
		/// Always writes to main, whatever the seal state, unlike AddTag.
		/// </summary>
		protected void MergeTags(List<string> tags)
		{
			foreach (var tag in tags)
			{
				if (!this.tags.Contains(tag))
				{
					this.tags.Add(tag);
				}
			}
		}

		/// <summary>
		/// Always writes to context, even before Seal.
		/// </summary>
		protected void MergeContextTags(List<string> tags)
		{
			foreach (var tag in tags)
			{
				if (!contextTags.Contains(tag))
				{
					contextTags.Add(tag);
				}
			}
		}

		protected void MergeNameTokens(List<string> nameTokens)
		{
			foreach (var nameToken in nameTokens)
			{
				if (!this.nameTokens.Contains(nameToken))
				{
					this.nameTokens.Add(nameToken);
				}
			}
		}

		protected void MergeContextNameTokens(List<string> nameTokens)
		{
			foreach (var nameToken in nameTokens)
			{
				if (!contextNameTokens.Contains(nameToken))
				{
					contextNameTokens.Add(nameToken);
				}
			}
		}

		/// <summary>
		/// Creates a collection for an unknown component and stores the passed parameter object
		/// itself. For a known component, a parameter whose name already exists only gets the new
		/// value copied into it; e.g. adding "X" twice updates the first "X" in place.
		/// </summary>
		private static void AddParameter(string componentId, Parameter parameter, ParameterCollectionGroup group)
		{
			var componentIdObject = ComponentId.FromString(componentId);
			var parameterCollection = group.Find(componentIdObject);
			if (parameterCollection == null)
			{
				parameterCollection = new ParameterCollection(componentIdObject);
				parameterCollection.Add(parameter);
				group.Add(parameterCollection);
				return;
			}

			var groupParameter = parameterCollection.Find(parameter.Name);
			if (groupParameter == null)
			{
				parameterCollection.Add(parameter);
			}
			else
			{
				groupParameter.Value = parameter.Value;
			}
		}
	}
}
