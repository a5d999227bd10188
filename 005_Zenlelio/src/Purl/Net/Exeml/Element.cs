namespace Purl.Net.Exeml {
    using System;

    /// <summary>
    /// Base of the freezable objects that stand for an exeml XML element. A change inside a child
    /// element or collection is reported as a change of its parent through OnChildChanged.
    /// </summary>
    [Serializable]
    public abstract class Element : ExemlFreezable {

        /// <summary>
        /// Creates a child collection. A collection created after this element was frozen is
        /// frozen at once; otherwise its changes are forwarded as changes of this element.
        /// </summary>
        protected FreezableCollection<T> CreateFreezableCollection<T>() {
            var collection = new FreezableCollection<T>();
            if (this.IsFrozen) collection.Freeze();
            else collection.Changed += this.OnChildChanged;
            return collection;
        }

        protected void OnChildChanged(object sender, EventArgs e) {
            this.WritePostscript();
        }
    }
}
