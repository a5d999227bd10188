using System;
using System.Collections.ObjectModel;



namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Holds the position's definition for one scene in ImageMetadataStore.
    /// </summary>
    public class ScenePositionDefinition
        : MetadataStore
    {
        double x = double.NaN;
        double y = double.NaN;
        double z = double.NaN;
        int? theM;//default is no M


        /// <summary>
        /// Gets/Sets X.
        /// </summary>
        public double X { get { return x; } set { x = value; } }
        /// <summary>
        /// Gets HasX.
        /// </summary>
        public bool HasX { get { return !double.IsNaN(x); } }
        /// <summary>
        /// Gets/Sets Y.
        /// </summary>
        public double Y { get { return y; } set { y = value; } }
        /// <summary>
        /// Gets HasY.
        /// </summary>
        public bool HasY { get { return !double.IsNaN(y); } }
        /// <summary>
        /// Gets/Sets Z.
        /// </summary>
        public double Z { get { return z; } set { z = value; } }
        /// <summary>
        /// Gets HasZ.
        /// </summary>
        public bool HasZ { get { return !double.IsNaN(z); } }

        ///<summary>
        /// Gets TheM.
        /// </summary>
        public int? TheM { get { return theM; } set { theM = value; } }
        
        /// <summary>
        /// Returns if this definition collection describes the center position of the scene.
        /// </summary>
        public bool IsCenterPositionOfScene { get { return !theM.HasValue; }}

        ///<summary>
        /// Clone and return a copy of this metadata store.
        /// </summary>
        public ScenePositionDefinition Clone()
        {
            ScenePositionDefinition clone = new ScenePositionDefinition();
            {
                AddClonedItems(clone);
            }
            return clone;
        }

        /// <remarks>Increment the clone type version if adding new elements to this method.  Failure to do so could cause
        /// any clones of clone type source for copy operations retaining this version to load correctly throwing an
        /// exception about an 'unexpected element' when loading from Xml.</remarks>
        /// <summary>
        /// <para>Add clones of this instance's items to clone.</para>
        /// </summary>
        /// <param name="store">Store of type ScenePositionDefinition.  Cannot be NULL.</param>
        /// <exception cref="System.ArgumentNullException"><para><paramref name="store"/> is a NULL reference.</para></exception>
        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);
            ScenePositionDefinition clone = store as ScenePositionDefinition;
            if (clone != null)
            {
                clone.x = this.x;
                clone.y = this.y;
                clone.z = this.z;
                clone.theM = this.theM;
                
            }
       
        }


        /// <summary>
        /// Gets the schema path.
        /// </summary>
        /// <remarks>Schema is PositionDefinitionS.</remarks>
        protected override string[] GetSchemaPath(){ return new string[] { @"PositionDefinitionS"}; }
        /// <summary>
        /// Load from an xml storage core.
        /// </summary>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            x = st.GetAttributeValue(@"X", double.NaN);
            y = st.GetAttributeValue(@"Y", double.NaN);
            z = st.GetAttributeValue(@"Z", double.NaN);
            // TheM stays null when the attribute is absent, because null marks the scene centre
            // position; loading 0 would turn it into the first position.
            if(st.HasAttribute(@"TheM")) theM = st.GetAttributeValue(@"TheM", 0);//Don't set 0 if not contains key
            else theM = null;
        }

        /// <summary>
        /// Save to an xml storage core.
        /// </summary>
        /// <param name="st">Storage to save to.</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            if (!double.IsNaN(x))
            {
                st.SetAttributeValue(@"X", x);
            }
            if (!double.IsNaN(y))
            {
                st.SetAttributeValue(@"Y", y);
            }
            if (!double.IsNaN(z))
            {
                st.SetAttributeValue(@"Z", z);
            }
            if (theM.HasValue)
            {
                st.SetAttributeValue(@"TheM", theM.Value);
            }
        }
    }//Class end
    
    /// <summary>
    /// <para>Holds a collection of position definition.(For each scene one)</para>
    /// </summary>
    public class ScenePositionDefinitionCollection : Collection<ScenePositionDefinition>, IXPersistable
    {
        /// <summary>
        /// Returns the position definition for theM; <c>null</c> if no entry is found.
        /// </summary>
        /// <param name="theM">currentIndex</param>
        public ScenePositionDefinition Find(int theM)
        {
            // Returns the first match, so with duplicate TheM values the later entries cannot be
            // found.
            foreach (ScenePositionDefinition posDef in this)
            {
                if(posDef.TheM==theM)
                {
                    return posDef;
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the position definition that definces the center position of the scene; <c>null</c> if no entry is found.
        /// </summary>
        public ScenePositionDefinition FindCenterPositionOfScene()
        {
                foreach (ScenePositionDefinition posDef in this)
                {
                    if (posDef.IsCenterPositionOfScene)
                    {
                        return posDef;
                    }
                }
                return null;
        }
        /// <summary>
        /// Clone
        /// </summary>
        /// <returns>Returns cloned collection.</returns>
        public ScenePositionDefinitionCollection Clone()
        {
            ScenePositionDefinitionCollection clone = new ScenePositionDefinitionCollection();
           
            foreach (ScenePositionDefinition posDef in this)
            {
                clone.Add(posDef.Clone());
            }

            return clone;
        }

        /// <summary>
        /// Load from settings data.
        /// </summary>
        /// <param name="st">Storage to load settings from.</param>
        public void LoadFromXml(IXStorage st)
        {
            // Replaces the whole contents, so entries from before the load do not survive.
            this.Clear();
            
            foreach (IXStorage pos in st.GetElements(@"Position"))
            {
                ScenePositionDefinition sloc = new ScenePositionDefinition();
                sloc.LoadFromXml(pos);

                this.Add(sloc);
            }
        }

        /// <summary>
        /// Save settings.
        /// </summary>
        /// <param name="st">Storage to save settings to.</param>
        public void SaveToXml(IXStorage st)
        {
            // Clears existing child nodes first so that positions removed from the collection are
            // not left behind in the storage.
            st.RemoveNodes();
            foreach (ScenePositionDefinition posDef in this)
            {
                st.SaveAddElementData(@"Position", posDef);
            }
        }
    }//Class end
}
