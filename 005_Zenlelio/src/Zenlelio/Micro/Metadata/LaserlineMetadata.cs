/*
 * Stores one laser line's Intensity and Wavelength, both NaN until set, and a collection that
 * persists the lines as repeated "Laserline" elements. Clone copies each line separately, so the
 * copied collection shares no line objects.
 */
namespace Zenlelio.Micro.Metadata
{
    public class LaserlineMetadata : MetadataStore
    {
        public double Intensity
        {
            get { return this.GetValue<double>("Intensity", double.NaN); }
            set { this.SetValue("Intensity", value); }
        }

        public double Wavelength
        {
            get { return this.GetValue<double>("Wavelength", double.NaN); }
            set { this.SetValue("Wavelength", value); }
        }



        public LaserlineMetadata Clone()
        {
            LaserlineMetadata imcm = new LaserlineMetadata();
            this.AddClonedItems(imcm);
            return imcm;
        }


    }


    public class LaserlineMetadataCollection : System.Collections.ObjectModel.Collection<LaserlineMetadata>, IXPersistable
    {
        public LaserlineMetadataCollection Clone()
        {
            LaserlineMetadataCollection col = new LaserlineMetadataCollection();
            foreach (LaserlineMetadata c in this)
            {
                col.Add(c.Clone());
            }
            return col;
        }

        #region IXPersistable Members

        public void LoadFromXml(IXStorage st)
        {
            // Clearing first makes loading replace the current lines rather than add to them.
            this.Clear();
            foreach (IXStorage stc in st.GetElements("Laserline"))
            {
                LaserlineMetadata c = new LaserlineMetadata();
                c.LoadFromXml(stc);
                this.Add(c);
            }
        }

        public void SaveToXml(IXStorage st)
        {
            // Child nodes are removed before writing, so the output holds exactly the lines in the
            // list, in list order.
            st.RemoveNodes();
            foreach (LaserlineMetadata c in this)
            {
                st.SaveAddElementData("Laserline", c);
            }

        }


        #endregion

    }


}
