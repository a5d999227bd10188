/*
 * Stores a space-variant PSF's PCA coefficients and subset bounds as two elements of Storage,
 * under the schema path "SvPsf". Each element holds a whole SpaceVariantPSF, written from the new
 * value together with the current value of the other property. Each getter reads that object from
 * its own element and returns only the matching part. A missing element reads as null, and
 * assigning null removes the element.
 */
using CyriTix;
using Zenlelio.Micro.Processing.Numerics;

namespace Zenlelio.Micro.Metadata {
    public class ProcessingSvPSFMetadata : MetadataStore {
        private static readonly string[] schemaPath = {"SvPsf"};

        public bool HasPcaCoefficients => Storage.HasElement("PcaCoefficients");

        
        public IXPersistable PcaCoefficients{
            get {
                if (!HasPcaCoefficients)
                    return null;
                // The element is read back as a SpaceVariantPSF, and only its coefficients are
                // returned.
                var svPSF = GetObject<SpaceVariantPSF>("PcaCoefficients");
                return svPSF.PcaCoefficients;
            }

            set {
                if (value == null)
                    Storage.RemoveElement("PcaCoefficients");
                else {
                    // An existing element is overwritten rather than duplicated.
                    var elt = Storage.GetElement("PcaCoefficients");
                    if (elt == null)
                        elt = Storage.AddElement("PcaCoefficients");
                    // The bounds are read from their own element at this moment and are null if
                    // that element is absent.
                    new SpaceVariantPSF(value, PcaBounds).SaveToXml(elt);
                }
            }
        }

        public bool HasPcaBounds => Storage.HasElement("PcaBounds");
    
        
        public SubsetBounds PcaBounds {
            get {
                if (!HasPcaBounds)
                    return null;
                var svPSF = GetObject<SpaceVariantPSF>("PcaBounds");
                return svPSF.PcaBounds;
            }
            set {
                if (value == null) {
                    Storage.RemoveElement("PcaBounds");
                }
                else {
                    var elt = Storage.GetElement("PcaBounds");
                    if (elt == null)
                        elt = Storage.AddElement("PcaBounds");
                    // The coefficients come from the "PcaCoefficients" element as it stands now.
                    new SpaceVariantPSF(PcaCoefficients, value).SaveToXml(elt);
                }
            }
        }

        public ProcessingSvPSFMetadata Clone() {
            ProcessingSvPSFMetadata clone = new ProcessingSvPSFMetadata();
            AddClonedItems(clone);
            return clone;
        }

        protected override void SaveToXmlCore(IXStorage st) {
            base.SaveToXmlCore(st);
            // The elements kept in Storage are merged into the output after the base content is
            // saved.
            XStorageExtensions.MergeXmlContent(st, Storage);
        }

        protected override string[] GetSchemaPath() {
      return schemaPath;
    }
    }
}
