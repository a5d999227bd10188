/*
 * Keeps MVM processing data in the raw Storage of the metadata store. The multiview parameter is
 * written there as a MultiviewParameter child through the MultiviewParameter wrapper, read back
 * through GetObject, and merged into the output XML on save.
 */
using CyriTix;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Metadata
{
	public class ProcessingMVMMetadata : MetadataStore
	{
		public bool HasMultiviewParameter
		{
			get { return Storage.HasElement("MultiviewParameter"); }
		}

		public IXPersistable MultiviewParameter
		{
			get
			{
				return HasMultiviewParameter ? this.GetObject<MultiviewParameter>("MultiviewParameter").Parameter : null;
			}
			private set
			{
				const string mvpPath = "MultiviewParameter";
				// Null removes the child element; otherwise the existing element is reused, or a
				// new one is added, before the wrapper saves into it.
				if (value == null)
				{
					Storage.RemoveElement(mvpPath);
				}
				else
				{
					var st = Storage.GetElement(mvpPath) ?? Storage.AddElement(mvpPath);
					new MultiviewParameter(value).SaveToXml(st);
				}
			}
		}
		
		public void SetMultiviewParameter(IXPersistable multiviewParameter)
		{
			MultiviewParameter = multiviewParameter;
		}

		public IXPersistable GetRotationTransforms(string subsetKey)
		{
			// Wraps the stored parameter again so the call goes through the wrapper's reflection;
			// returns null when no element exists.
			return HasMultiviewParameter ? new MultiviewParameter(MultiviewParameter).GetRotationTransforms(subsetKey) : null;
		}

		public ProcessingMVMMetadata Clone()
		{
			var copy = new ProcessingMVMMetadata();
			AddClonedItems(copy);
			return copy;
		}

		protected override void SaveToXmlCore(IXStorage st)
		{
			base.SaveToXmlCore(st);
			st.MergeXmlContent(Storage);
		}

		protected override string[] GetSchemaPath()
		{
			return schemaPath;
		}

		#region Static fields with inline assignments

		/// <summary>
		/// This single static array is the one returned by every GetSchemaPath call.
		/// </summary>
		private static string[] schemaPath = new[] { "MVMProcessing" };

		#endregion Static fields with inline assignments
	}
}
