namespace Zenlelio.Micro
{
    /// <summary>
    /// A <see cref="FreezableObservableCollection{T}"/> of bindable objects: freezing the collection
    /// freezes the events of its items too.
    /// </summary>
    /// <typeparam name="T">The item type.</typeparam>
    public class FreezableBindableObjectCollection<T> : FreezableObservableCollection<T>
        where T : BindableObject
    {
        protected override void FreezeEventsCore(bool freeze)
        {
            base.FreezeEventsCore(freeze);
            foreach (T item in this.Items)
            {
                if (item != null)
                {
                    item.FreezeEvents(freeze);
                }
            }
        }
    }
}
