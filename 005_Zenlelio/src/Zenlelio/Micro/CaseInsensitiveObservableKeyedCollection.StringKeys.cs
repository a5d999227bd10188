/*
 * Base for observable keyed collections that compare their keys without regard to case.
 */
using Zenlelio.Micro.Core;

namespace Zenlelio.Micro
{
	public abstract class CaseInsensitiveObservableKeyedCollection<TKey, TItem> : ObservableKeyedCollection<TKey, TItem>
	{
		protected CaseInsensitiveObservableKeyedCollection()
			: base(new CaseInsensitiveEqualityComparer<TKey>(), 10)
		{
		}
	}
}
