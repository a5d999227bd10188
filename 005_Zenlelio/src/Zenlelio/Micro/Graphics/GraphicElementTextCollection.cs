/*
 * Keeps the named text items of one graphic element in an observable list, and loads, saves,
 * compares and copies them as a unit. Every item created by loading or copying receives the parent
 * element given to the constructor; the parameterless constructor passes null there.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Graphics
{
    public class GraphicElementTextCollection : ObservableCollection<GraphicElementText>, IXPersistable
    {
        private GraphicElement parentGraphicElement;

        public GraphicElementTextCollection() : base() { }

        public GraphicElementTextCollection(GraphicElement element)
        {
            parentGraphicElement = element;
        }

        public void LoadFromXml(IXStorage st)
        {
            // Clearing first means that a null storage, or one without child elements, leaves the
            // collection empty instead of keeping old items.
            Clear();

            if (st != null)
            {
                IXStorage[] storageArray = st.GetElements();

                if (storageArray != null)
                {
                    foreach (IXStorage textElement in storageArray)
                    {
                        GraphicElementText element = new GraphicElementText(textElement.Name, parentGraphicElement);
                        // Each child node becomes one item named after that node, and the item is
                        // added before its content is loaded from the node.
                        Add(element);
                        element.LoadFromXml(textElement);
                    }
                }
            }
        }

        public void SaveToXml(IXStorage st)
        {
            foreach (GraphicElementText tElement in this)
            {
                st.SaveAddElementData("TextElement", tElement);
            }
        }

        /// <summary>
        /// The reference collection must not be null. Counts must match, and then each item is
        /// looked up in the reference by name alone and compared with the first reference item of
        /// that name; with duplicate names, {A, A} against {A, B} passes when both A texts match
        /// the reference A.
        /// </summary>
        public bool ContainsSameText(GraphicElementTextCollection referenceCollection)
        {
            // Number of elements is not identical => reference and clone collection are different.
            if (Items.Count != referenceCollection.Items.Count)
            {
                return false;
            }

            // Same amount of elements => Clone whether all elements are the same.
            foreach (GraphicElementText textElement in this)
            {
                // The index ends as the position of the first name match, or equals Count when no
                // reference item has this name.
                int index = 0;

                // Find text item inside the clone collection.
                foreach (GraphicElementText referenceTextElement in referenceCollection)
                {
                    if (referenceTextElement.Name == textElement.Name)
                    {
                        // Found, leave.
                        break;
                    }

                    index++;
                }

                // Not found => clone and original are different.
                if (referenceCollection.Count == index)
                {
                    return false;
                }

                // Text content of the items is not the same => clone and original are different.
                if (textElement.ContainsSameText(referenceCollection[index]) == false)
                {
                    return false;
                }
            }

            return true;
        }

        public void CopyFrom(GraphicElementTextCollection sourceCollection)
        {
            // Copying from itself or from null leaves the collection untouched; otherwise every
            // item is replaced by a clone re-parented to this collection's element.
            if (this != sourceCollection && sourceCollection != null)
            {
                Clear();

                foreach (GraphicElementText element in sourceCollection)
                {
                    Add(element.Clone(parentGraphicElement));
                }
            }
        }

        public GraphicElementText GetTextElement(string name)
        {
            foreach (GraphicElementText t in this)
            {
                if (t.Name == name)
                {
                    return t;
                }
            }
            return null;
        }
    }
}
