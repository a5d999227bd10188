namespace Purl.Net.Exeml {
    using System;
    using System.ComponentModel;

    /// <summary>
    /// Base of the exeml objects that can be frozen: setters call WritePreamble before a change
    /// and WritePostscript after it, which raises Changed; Clone returns an unfrozen deep copy.
    /// </summary>
    [Serializable]
    public abstract class ExemlFreezable : IFreezable, INotifyPropertyChanged {

        protected ExemlFreezable() {
            this.freeze = new FreezableSupport(this, this.FreezeCore, this.OnChanged);
        }

        public event EventHandler Changed {
            add { this.freeze.Changed += value; }
            remove { this.freeze.Changed -= value; }
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsFrozen {
            get { return this.freeze.IsFrozen; }
        }

        public void Freeze() {
            this.freeze.Freeze();
            this.OnPropertyChanged("IsFrozen");
        }

        public abstract ExemlFreezable Clone();

        IFreezable IFreezable.Clone() {
            return this.Clone();
        }

        /// <summary>Freezes the children; called once, before the instance counts as frozen.</summary>
        protected virtual void FreezeCore() {
        }

        protected virtual void OnChanged() {
        }

        protected void WritePreamble() {
            this.freeze.WritePreamble();
        }

        protected void WritePostscript() {
            this.freeze.WritePostscript();
        }

        protected virtual void OnPropertyChanged(string propertyName) {
            var handlers = this.PropertyChanged;
            if (handlers != null) handlers(this, new PropertyChangedEventArgs(propertyName));
        }

        [NonSerialized]
        private readonly FreezableSupport freeze;
    }
}
