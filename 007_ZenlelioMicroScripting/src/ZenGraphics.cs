/*
 * Holds an ordered, observable list of ZenGraphic wrappers for scripts. New graphics come from
 * ZenGraphic.CreateInstance and, while an application context exists, take render properties, name
 * and element info from the configured default graphic of the same category. Members can be looked
 * up by reference, name or display id, and can be merged, cloned or removed. List changes are
 * re-raised through CollectionChanged with this collection as sender. Showing or hiding bounding
 * boxes and grids is sent as a request to the scripting provider rather than applied to the
 * members.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Scripting.Enumerations;
using Zenlelio.Micro.Scripting.Core;
using Zenlelio.Micro.Application;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Collections;

namespace Zenlelio.Micro.Scripting
{
    public class ZenGraphics : StandardOleMarshalObject, IEnumerable<ZenGraphic>
    {
        #region Members

        /// <summary>
        /// The backing list. The internal Collection property exposes it directly, and changes made
        /// through it also raise CollectionChanged when the forwarding handler is attached.
        /// </summary>
        private ObservableCollection<ZenGraphic> collection = new ObservableCollection<ZenGraphic>();

        #endregion

        #region Constructors

        public ZenGraphics()
            : base()
        {
            this.collection.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(this.OnCollectionChanged);
        }

        internal ZenGraphics(List<ZenGraphic> list)
        {
            // The forwarding handler is attached after the initial members are added, so
            // CollectionChanged is raised for later changes.
            foreach (ZenGraphic graphic in list)
            {
                this.collection.Add(graphic);
            }
            this.collection.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(this.OnCollectionChanged);
        }

        #endregion

        #region Public events

        public event System.Collections.Specialized.NotifyCollectionChangedEventHandler CollectionChanged;

        #endregion

        /// <summary>
        /// Get the count.
        /// </summary>
        public int Count
        {
            get { return this.collection.Count; }
        }

        internal ObservableCollection<ZenGraphic> Collection
        {
            get { return this.collection; }
        }

        /// <summary>
        /// Get the graphic at the specified index.
        /// </summary>
        public ZenGraphic this[int index]
        {
            get
            {
                // An index at or beyond Count gives null; a negative index throws from the
                // underlying collection.
                return (this.collection.Count > index) ? this.collection[index] : null;
            }
        }

        /// <summary>
        /// Adds an element to this collection.
        /// </summary>
        /// <param name="element"></param>
        public void Add(ZenGraphic graphic)
        {
            this.collection.Add(graphic);
        }

        /// <summary>
        /// Adds an element to this collection.
        /// </summary>
        /// <param name="element"></param>
        public ZenGraphic Add(ZenGraphicCategory category)
        {
            // Defaults are matched by category string. If several defaults share the category,
            // each is applied in order, and the last one's name and element info remain.
            ZenGraphic graphic = ZenGraphic.CreateInstance(category);
            if (null != graphic)
            {
                if (null != ApplicationContext.Current)
                {
                    foreach (GraphicElement element in Zenlelio.Micro.Application.ConfigurationManager.Instance.DefaultGraphics.Graphics)
                    {
                        if (element.Category == graphic.Core.Category)
                        {
                            graphic.Core.CopyRenderPropertiesFrom(element);
                            graphic.Core.Name = element.Name;
                            // ElementInfo is cloned so the new graphic never shares metadata with
                            // the configured default.
                            if (null != element.Metadata.ElementInfo)
                            {
                                graphic.Core.Metadata.ElementInfo = element.Metadata.ElementInfo.Clone();
                            }
                        }
                    }
                }
                this.collection.Add(graphic);
            }
            return graphic;
        }

        /// <summary>
        /// Merge into an element collection.
        /// </summary>
        /// <param name="graphics"></param>
        public void Merge(ZenGraphics graphics)
        {
            foreach (ZenGraphic graphic in graphics)
            {
                // The same wrapper instances are added, not copies, so both collections then hold
                // and edit the same elements.
                this.collection.Add(graphic);
            }
        }

        /// <summary>
        /// Clone an element collection.
        /// </summary>
        /// <returns></returns>
        public ZenGraphics Clone()
        {
            ZenGraphics result = new ZenGraphics();
            foreach (ZenGraphic graphic in this.collection)
            {
                // Each member is cloned through ZenGraphic.Clone, so the copies are base
                // ZenGraphic wrappers with their usage derived afresh.
                result.Add(graphic.Clone());
            }

            return result;
        }

        /// <summary>
        /// Determines whether the ZenGraphics contains a specific value.
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public bool Contains(ZenGraphic graphic)
        {
            for (int i = 0; i < this.collection.Count; i++)
            {
                // Matches by reference, so a separate wrapper around the same element is not
                // found.
                if (this.collection[i] == graphic)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Get the first element by name from this collection.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public ZenGraphic GetFirstByName(string name)
        {
            foreach (ZenGraphic graphic in this.collection)
            {
                // The comparison is ordinal and case-sensitive; with duplicate names, the earliest
                // in the list wins.
                if (graphic.Core.Name == name)
                {
                    return graphic;
                }
            }

            return null;
        }

        /// <summary>
        /// GetById
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public ZenGraphic GetById(string id)
        {
            if (!string.IsNullOrEmpty(id))
            {
                foreach (ZenGraphic graphic in this.collection)
                {
                    // id is parsed on each pass with Convert.ToInt32 and compared to DisplayId,
                    // the value Id returns as a string. A non-numeric id throws FormatException
                    // once the list has a member.
                    if (graphic.Core.DisplayId == Convert.ToInt32(id))
                    {
                        return graphic;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Remove an element from this collection.
        /// </summary>
        /// <param name="element"></param>
        public void Remove(ZenGraphic graphic)
        {
            // Removes the first occurrence only; a graphic not in the list is ignored.
            this.collection.Remove(graphic);
        }

        /// <summary>
        /// Clear this collection.
        /// </summary>
        public void Clear()
        {
            this.collection.Clear();
        }

        #region IEnumerable<ZenGraphic> Members

        [ComVisible(false)]
        public IEnumerator<ZenGraphic> GetEnumerator()
        {
            return this.collection.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.collection.GetEnumerator();
        }

        #endregion

        #region Public methods

        public void ShowBoundingBox()
        {
            HideOrShowBoundingBoxOrGrid(true, true);
        }

        public void HideBoundingBox()
        {
            HideOrShowBoundingBoxOrGrid(true, false);
        }


        public void ShowGrid()
        {
            HideOrShowBoundingBoxOrGrid(false, true);
        }

        public void HideGrid()
        {
            HideOrShowBoundingBoxOrGrid(false, false);
        }


        #endregion

        #region Private methods


        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (null != this.CollectionChanged)
            {
                this.CollectionChanged(this, e);
            }
        }

        private void HideOrShowBoundingBoxOrGrid(bool isBoundingBox, bool show)
        {
            // The first flag picks bounding box (true) or grid (false), and the second picks show
            // or hide; the request is handled by the provider, not by this collection.
            InteractiveScriptingRequest request = new InteractiveScriptingRequest(String.Empty, "HideOrShowBoundingBoxOrGrid", new object[] { isBoundingBox, show });
            InteractiveScriptingProvider.Instance.ProcessRequest(request);
        }

        #endregion

    }
}
