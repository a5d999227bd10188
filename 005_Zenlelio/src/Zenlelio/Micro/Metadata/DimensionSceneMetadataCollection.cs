/*
 * Keeps an ordered list of scenes that can be deep-copied, looked up or created by scene index,
 * and written to or read from XML as a sequence of "Scene" elements. LoadFromXml first clears the
 * list and SaveToXml first removes the target's child nodes, so both replace content rather than
 * merge it.
 */
namespace Zenlelio.Micro.Metadata
{
    using System.Collections.ObjectModel;

    public class DimensionSceneMetadataCollection : Collection<DimensionSceneMetadata>, IXPersistable
    {
        public DimensionSceneMetadataCollection Clone()
        {
            DimensionSceneMetadataCollection clone = new DimensionSceneMetadataCollection();
            foreach (DimensionSceneMetadata scene in this)
            {
                clone.Add(scene.Clone());
            }

            return clone;
        }

        /// <summary>
        /// Returns the first scene with this index, or appends a new one built with it; two calls
        /// with the same index return the same object.
        /// </summary>
        public DimensionSceneMetadata Open(int index)
        {
            DimensionSceneMetadata scene = Find(index);
            if (scene != null)
            {
                return scene;
            }

            scene = new DimensionSceneMetadata(index);
            this.Add(scene);

            return scene;
        }

        public DimensionSceneMetadata Find(int index)
        {
            // A linear scan in list order; returns null when no scene has the index.
            foreach(DimensionSceneMetadata item in this)
            {
                if(item.Index == index)
                {
                    return item;
                }
            }

            return null;
        }

        public void LoadFromXml(IXStorage st)
        {
            this.Clear();
            foreach (IXStorage scene1 in st.GetElements("Scene"))
            {
                // Each scene takes its Index from its own attribute, not from its position in the
                // list.
                DimensionSceneMetadata scene = new DimensionSceneMetadata();
                scene.LoadFromXml(scene1);
                this.Add(scene);
            }
        }

        public void SaveToXml(IXStorage st)
        {
            st.RemoveNodes();
            foreach (DimensionSceneMetadata scene in this)
            {
                st.SaveAddElementData("Scene", scene);
            }
        }
    }
}
