using System;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Extended observable collection for graphic overlay elements.
    /// </summary>
    public sealed class GraphicElementCollection : FreezableObservableCollection<GraphicElement>, IXPersistable
    {
        // The proprietary storage element.
        private IXStorage storage = new XStorage("tmp");

        /// <summary>
        /// Default constructor.
        /// </summary>
        public GraphicElementCollection()
        {
            // nothing
        }

        /// <summary>
        /// Gets whether the storage element holds any storage nodes.
        /// </summary>
        public bool HasStorageElements
        {
            get
            {
                return this.storage.HasElements;
            }
        }

        #region IStorable
        public void LoadFromXml(IXStorage st)
        {
            int id = 1;
            foreach (IXStorage elem in st.GetElements(null))
            {
                // The element name from the XML decides which type is created.
                GraphicElement element = GraphicElementManager.CreateInstance(elem.Name);
                if (element != null)
                {
                    element.LoadFromXml(elem);

                    // Overwrite DisplayId value stored in xml with idx.
                    element.DisplayId = id++;

                    this.Add(element);
                }
                else
                {
                    // Elements of unknown type are kept in storage so that SaveToXml can write
                    // them back unchanged.
                    IXStorage unknownElem = this.storage.AddElement(elem.Name);
                    unknownElem.MergeAddXmlContent(elem);
                }
            }
        }

        public void SaveToXml(IXStorage st)
        {
            foreach (GraphicElement element in this)
            {
                // The word "Graphics" is removed from the category to form the tag name, for
                // example "EllipseGraphics" becomes "Ellipse"; CreateInstance must accept that
                // name on load.
                st.SaveAddElementData(element.Category.Replace("Graphics", String.Empty), element);
            }

            // Store all other elements which are not part of the graphic overlay collection.
            // E.g. elements which have been disabled during runtime, because they have been taken 
            //      over from previous variants of the product.
            foreach (IXStorage elem in this.storage.GetElements(null))
            {
                IXStorage unknownElem = st.AddElement(elem.Name);
                unknownElem.MergeAddXmlContent(elem);
            }
        }
        #endregion

        #region public methods
        public GraphicElement FindName(string name)
        {
            foreach (GraphicElement element in this)
            {
                if (element.Name == name)
                {
                    return element;
                }
            }

            return null;
        }

        public GraphicElementCollection FindElements(int classId)
        {
            GraphicElementCollection elements = new GraphicElementCollection();
            foreach (GraphicElement element in this)
            {
                if (element.ClassId == classId)
                {
                    // The result holds the same element objects, not copies.
                    elements.Add(element);
                }
            }
            return elements;
        }

        /// <summary>
        /// Copies the elements of a collection to another collection.
        /// </summary>
        public void CopyTo(GraphicElementCollection newCollection)
        {
            if (newCollection != null)
            {
                foreach (GraphicElement element in this)
                {
                    newCollection.Add(element);
                }
            }
        }
        #endregion

        #region protected methods
        /// <summary>
        /// Removes all items from the collection.
        /// </summary>
        protected override void ClearItems()
        {
            base.ClearItems();
            // Clearing the collection also discards the kept unknown elements, so they are no
            // longer written on save.
            storage.RemoveNodes();
        }
        #endregion
    }
}
