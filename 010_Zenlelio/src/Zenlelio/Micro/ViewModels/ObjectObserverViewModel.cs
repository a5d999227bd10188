/*
 * Lists the objects currently tracked by ObjectObserver.Instance and exposes its switches for
 * tracking images, functions, graphics and UI elements. Every two seconds a dispatcher timer takes
 * a snapshot of the tracked entries. Each entry whose Reference.Target is still set becomes an
 * ObjectObserverInfo row, and the rows are assigned to Items as a brand-new list. Items is a plain
 * List, so replacing it and raising the change notification is what makes the view reload. The
 * commands force a full collection or clear the observer's records.
 */
namespace Zenlelio.Micro.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows.Threading;
    using Zenlelio.Micro.Diagnostics;
    using CyriTix;
    using Zenlelio.Micro.Reflection;

    [DataContextEntry("ObjectObserverViewModel", 0)]
    public class ObjectObserverViewModel : BindableBase
    {
        /// <summary>
        /// Null until the first timer tick fills it.
        /// </summary>
        private List<ObjectObserverInfo> items;
        private DispatcherTimer timer = new DispatcherTimer();
        /// <summary>
        /// Locked around the processing of each snapshot entry in Timer_Tick.
        /// </summary>
        private object syncObject = new object();

        public ObjectObserverViewModel()
        {
            this.timer.Interval = System.TimeSpan.FromSeconds(2);
            this.timer.Tick += this.Timer_Tick;
            this.timer.Start();

            this.GarbageCollectCommand = new RelayCommand(t => this.GarbageCollect());
            this.ClearCommand = new RelayCommand(t => this.Clear());
        }

        public bool TrackImages
        {
            get
            {
                return ObjectObserver.Instance.TrackImages;
            }

            set
            {
                ObjectObserver.Instance.TrackImages = value;
                this.OnPropertyChanged("TrackImages");
            }
        }

        public bool TrackFunctions
        {
            get
            {
                return ObjectObserver.Instance.TrackFunctions;
            }

            set
            {
                ObjectObserver.Instance.TrackFunctions = value;
                this.OnPropertyChanged("TrackFunctions");
            }
        }

        public bool TrackGraphics
        {
            get
            {
                return ObjectObserver.Instance.TrackGraphics;
            }

            set
            {
                ObjectObserver.Instance.TrackGraphics = value;
                this.OnPropertyChanged("TrackGraphics");
            }
        }

        public bool TrackUIElements
        {
            get
            {
                return ObjectObserver.Instance.TrackUIElements;
            }

            set
            {
                ObjectObserver.Instance.TrackUIElements = value;
                this.OnPropertyChanged("TrackUIElements");
            }
        }

        public RelayCommand GarbageCollectCommand { get; set; }

        public RelayCommand ClearCommand { get; set; }

        public List<ObjectObserverInfo> Items
        {
            get
            {
                return this.items;
            }

            set
            {
                this.items = value;
                this.OnPropertyChanged("Items");
            }
        }

        public void GarbageCollect()
        {
            // Collects all generations; the list shows the effect only on the next timer tick.
            System.GC.Collect();
        }

        public void Clear()
        {
            ObjectObserver.Instance.Clear();
        }

        /// <summary>
        /// One display row; its values are captured as strings or a TimeSpan when the snapshot is
        /// processed, so the row keeps no reference to the tracked object.
        /// </summary>
        public class ObjectObserverInfo
        {
            private string objectType;
            private string info;
            private string hashCode;
            private TimeSpan lifetime;

            public string ObjectType
            {
                get
                {
                    return this.objectType;
                }

                set
                {
                    this.objectType = value;
                }
            }

            public string Info
            {
                get
                {
                    return this.info;
                }

                set
                {
                    this.info = value;
                }
            }

            public string HashCode
            {
                get
                {
                    return this.hashCode;
                }

                set
                {
                    this.hashCode = value;
                }
            }

            public TimeSpan Lifetime
            {
                get
                {
                    return this.lifetime;
                }

                set
                {
                    this.lifetime = value;
                }
            }
        }

        /// <summary>
        /// Builds the full row list again on every tick; entries whose Target is null are left out,
        /// so a row disappears once its target is gone.
        /// </summary>
        private void Timer_Tick(object sender, System.EventArgs e)
        {
            var snapshot = ObjectObserver.Instance.TakeSnapshot();
            var newItems = new List<ObjectObserverViewModel.ObjectObserverInfo>();

            foreach (var item in snapshot)
            {
                var obj = new ObjectObserverViewModel.ObjectObserverInfo();
                bool hasCommand = false;
                try
                {
                    // hasCommand becomes true only when the lock is actually taken, so the finally
                    // block releases it only in that case.
                    System.Threading.Monitor.Enter(this.syncObject, ref hasCommand);
                    // Target is read once into a local, so the null check and the calls below all
                    // use the same object.
                    var target = item.Reference.Target;
                    if (target != null)
                    {
                        obj.Lifetime = item.Lifetime;
                        obj.ObjectType = target.GetType().ToString();
                        obj.HashCode = target.GetHashCode().ToString();
                        var document = target as ImageDocument;
                        var info = target.ToString();
                        if (document != null)
                        {
                            // Image documents show at most the first 10 characters of their name,
                            // followed by their bounds; a 25-character name is cut to 10, while a
                            // 4-character name is kept whole.
                            info = string.Format("{0} : {1}", document.Name.Substring(0, Math.Min(10, document.Name.Length)), document.Bounds.ToString());
                        }

                        // Info stays empty when ToString returns only the type name.
                        if (info != obj.ObjectType)
                        {
                            obj.Info = info;
                        }

                        newItems.Add(obj);
                    }
                }
                finally
                {
                    if (hasCommand)
                    {
                        System.Threading.Monitor.Exit(this.syncObject);
                    }
                }
            }

            this.Items = newItems;
        }
    }
}
