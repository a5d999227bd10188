/*
 * Holds the Information metadata section as a set of optional subsections that are created empty
 * the first time their property is read. Loading sends each child element by name to the matching
 * subsection, and saving writes only the subsections that exist. Cloning copies those same
 * subsections. Merging from another store replaces its hardware settings XML and merges four
 * subsections, with processing merged a second time at the XML level. The Has properties let
 * callers test for a subsection without the side effect of creating it.
 */
using System;

using CyriTix;
using CyriTix.Primitives;

using ZMD = Zenlelio.Micro.Metadata;

namespace Zenlelio.Micro.Metadata
{
    public class InformationMetadata : MetadataStore
    {
        /// <summary>
        /// Returned by GetSchemaPath. The array is shared by all instances, so changing its
        /// contents would change the path for every store.
        /// </summary>
        static string[] schemaPath = { "Information" };

        /// <summary>
        /// Each field stays null until its getter, loading, cloning or merging fills it. A null
        /// field means the subsection is absent.
        /// </summary>
        InformationUserMetadata user;
        InformationInstitutionMetadata institution;
        InformationDocumentMetadata document;
        InformationImageMetadata image;
        InformationEnvironmentMetadata environment;
        InformationApplicationMetadata application;
        InstrumentMetadata instrument;
        ProcessingMetadata processing;
        TimelineTracksMetadataCollection timelineTracks;

        /// <summary>
        /// These checks read the fields directly, unlike the properties below, so they never create
        /// a subsection.
        /// </summary>
        public bool HasImage { get { return image != null; } }
        public bool HasInstrument { get { return instrument != null; } }
        public bool HasApplication { get { return application != null; } }
        public bool HasProcessing { get { return processing != null; } }
        public bool HasTimelineTracks { get { return timelineTracks != null; } }

        /// <summary>
        /// Creates the subsection on first read, so merely reading User, or any property like it
        /// below, makes the subsection present and non-null when SaveToXmlCore runs.
        /// </summary>
        public InformationUserMetadata User
        {
            get
            {
                if (user == null)
                {
                    user = new InformationUserMetadata();
                }

                return user;
            }
        }

        public InformationInstitutionMetadata Institution
        {
            get
            {
                if (institution == null)
                {
                    institution = new InformationInstitutionMetadata();
                }

                return institution;
            }
        }

        public InformationEnvironmentMetadata Environment
        {
            get
            {
                if (environment == null)
                {
                    environment = new InformationEnvironmentMetadata();
                }

                return environment;
            }
        }

        public InformationApplicationMetadata Application
        {
            get
            {
                if (application == null)
                {
                    application = new InformationApplicationMetadata();
                }

                return application;
            }
        }

        public InformationDocumentMetadata Document
        {
            get
            {
                if (document == null)
                {
                    document = new InformationDocumentMetadata();
                }

                return document;
            }
        }

        public InformationImageMetadata Image
        {
            get
            {
                if (image == null)
                {
                    image = new InformationImageMetadata();
                }

                return image;
            }
        }

        public InstrumentMetadata Instrument
        {
            get
            {
                if (instrument == null)
                {
                    instrument = new InstrumentMetadata();
                }

                return instrument;
            }
        }

        public ProcessingMetadata Processing
        {
            get
            {
                if (processing == null)
                {
                    processing = new ProcessingMetadata();
                }

                return processing;
            }
        }

        public TimelineTracksMetadataCollection TimelineTracks
        {
            get
            {
                if (timelineTracks == null)
                {
                    timelineTracks = new TimelineTracksMetadataCollection();
                }

                return timelineTracks;
            }
        }
        
        /// <summary>
        /// Afterwards HasProcessing is false, and the next save passes null for Processing; reading
        /// Processing again starts from an empty one.
        /// </summary>
        public void ClearProcessing()
        {
            processing = null;
        }

        /// <summary>
        /// Builds an empty store and lets AddClonedItems copy the base items and each present
        /// subsection into it.
        /// </summary>
        public InformationMetadata Clone()
        {
            InformationMetadata newStore = new InformationMetadata();

            this.AddClonedItems(newStore);

            return newStore;
        }

        public void SynchronizeFrom(CyriTix.IImageContainer imageContainer, CyriTix.SubsetBounds bounds)
        {
            // Goes through the Image property, so an image subsection is created if absent before
            // it is handed the container and bounds.
            ZMD.InformationImageMetadata im = Image;

            im.SynchronizeFrom(imageContainer, bounds);
        }

        protected override bool LoadSingleElement(IXStorage st1)
        {
            // Base elements take priority; only names the base does not handle reach the switch.
            if (base.LoadSingleElement(st1))
            {
                return true;
            }

            // Each recognized name loads into its subsection through the getter, creating it
            // first; any other name returns false.
            bool handled = true;

            switch (st1.Name)
            {
                case "User":
                    st1.LoadElementData(User);
                    break;

                case "Institution":
                    st1.LoadElementData(Institution);
                    break;

                case "Environment":
                    st1.LoadElementData(Environment);
                    break;

                case "Application":
                    st1.LoadElementData(Application);
                    break;

                case "Document":
                    st1.LoadElementData(Document);
                    break;

                case "Image":
                    st1.LoadElementData(Image);
                    break;

                case "Processing":
                    st1.LoadElementData(Processing);
                    break;

                case "Instrument":
                    st1.LoadElementData(Instrument);
                    break;

                case "TimelineTracks":
                    st1.LoadElementData(TimelineTracks);
                    break;

                default:
                    handled = false;
                    break;
            }

            return handled;
        }

		protected override void SaveToXmlCore(IXStorage st)
		{
            base.SaveToXmlCore(st);

			// Fields are passed directly rather than through the getters, so absent subsections go
			// in as null and saving creates no empty ones.
			st.SaveElementDataOrRemoveElement("User", user);
			st.SaveElementDataOrRemoveElement("Institution", institution);
			st.SaveElementDataOrRemoveElement("Environment", environment);
			st.SaveElementDataOrRemoveElement("Application", application);
			st.SaveElementDataOrRemoveElement("Document", document);
			st.SaveElementDataOrRemoveElement("Image", image);
			st.SaveElementDataOrRemoveElement("Instrument", instrument);
			st.SaveElementDataOrRemoveElement("Processing", processing);

			// TimelineTracks is only written when present; when it is null no call is made for it
			// at all.
			if (timelineTracks != null)
			{
				st.SaveElementData("TimelineTracks", timelineTracks);
			}
		}

        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);

            // If the target is not an InformationMetadata, only the base items are copied.
            InformationMetadata infoStore = store as InformationMetadata;

            if (infoStore != null)
            {
                // Only present subsections are cloned, so absent ones stay null in the copy and
                // the Has properties match the source.
                if (user != null)
                {
                    infoStore.user = user.Clone();
                }

                if (institution != null)
                {
                    infoStore.institution = institution.Clone();
                }

                if (environment != null)
                {
                    infoStore.environment = environment.Clone();
                }

                if (application != null)
                {
                    infoStore.application = application.Clone();
                }

                if (document != null)
                {
                    infoStore.document = document.Clone();
                }

                if (image != null)
                {
                    infoStore.image = image.Clone();
                }

                if (instrument != null)
                {
                    infoStore.instrument = instrument.Clone();
                }

                if (processing != null)
                {
                    infoStore.processing = processing.Clone();
                }

                if (timelineTracks != null)
                {
                    infoStore.timelineTracks = timelineTracks.Clone();
                }
            }
        }

        protected override void MergeCore(MetadataStore other)
        {
            base.MergeCore(other);

            InformationMetadata otherInfoMetadata = other as InformationMetadata;

            if (otherInfoMetadata != null)
            {
                IXStorage st;
                // Hardware settings are replaced, not combined: this store's element is emptied
                // and given the other's content. When the other has none, this store's element is
                // left as it is.
                if (otherInfoMetadata.Storage.HasElement("HardwareSetting"))
                {
                    st = this.Storage.OpenElement("HardwareSetting");

                    st.RemoveNodes();

                    st.MergeAddXmlContent(otherInfoMetadata.Storage.OpenElement("HardwareSetting"));
                }

                // Only these four subsections are merged; institution, environment, application,
                // instrument and timeline tracks keep this store's values. Reading the other's
                // properties creates empty subsections on it when absent.
                this.User.Merge(otherInfoMetadata.User);
                this.Document.Merge(otherInfoMetadata.Document);
                this.Image.Merge(otherInfoMetadata.Image);
                this.Processing.Merge(otherInfoMetadata.Processing);

                // Both processing sections are written to scratch storages, the other's XML is
                // merged into this one's, and the result is reloaded, so processing is combined at
                // the XML level after the Merge call above.
                XStorage otherProcessingStorage = new XStorage("tmp");
                XStorage myProcessingStorage = new XStorage("tmp");

                otherInfoMetadata.Processing.SaveToXml(otherProcessingStorage);
                this.Processing.SaveToXml(myProcessingStorage);
                myProcessingStorage.MergeXmlContent(otherProcessingStorage);

                this.Processing.LoadFromXml(myProcessingStorage);
            }
        }

        protected override string[] GetSchemaPath()
        {
            return schemaPath;
        }
   }
}
