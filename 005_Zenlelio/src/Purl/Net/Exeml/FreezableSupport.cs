namespace Purl.Net.Exeml {
    using System;

    /// <summary>
    /// The freeze state shared by the exeml freezables: a frozen owner refuses writes in
    /// WritePreamble; WritePostscript reports a finished write through the owner's OnChanged
    /// callback and its Changed event.
    /// </summary>
    public sealed class FreezableSupport {

        public FreezableSupport(IFreezable owner, Action freezeCore, Action onChanged) {
            if (owner == null) throw new ArgumentNullException("owner");
            this.owner = owner;
            this.freezeCore = freezeCore;
            this.onChanged = onChanged;
        }

        public event EventHandler Changed;

        public bool IsFrozen {
            get { return this.isFrozen; }
        }

        /// <summary>
        /// Freezes the owner's children through the freeze callback first; the owner counts as
        /// frozen only once that has succeeded. Freezing twice does nothing.
        /// </summary>
        public void Freeze() {
            if (this.isFrozen) return;
            if (this.freezeCore != null) this.freezeCore();
            this.isFrozen = true;
            // A frozen object never changes again, so its listeners are let go.
            this.Changed = null;
        }

        public void WritePreamble() {
            if (this.isFrozen) throw new InvalidOperationException("Cannot modify a frozen " + this.owner.GetType().Name + ".");
        }

        public void WritePostscript() {
            if (this.onChanged != null) this.onChanged();
            var handlers = this.Changed;
            if (handlers != null) handlers(this.owner, EventArgs.Empty);
        }

        private readonly IFreezable owner;
        private readonly Action freezeCore;
        private readonly Action onChanged;
        private bool isFrozen;
    }
}
