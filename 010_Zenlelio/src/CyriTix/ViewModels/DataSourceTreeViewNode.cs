/*
 * Builds a two-level tree from an image's metadata. The root's children are group nodes taken from
 * the shared DataSourcePool, and each group node holds leaf nodes for the sources that have a
 * value. Parse clears the tree and rebuilds it. MergeParse adds, updates and removes nodes in
 * place, so node objects that already exist, with their IsExpanded state, are kept. Whether a
 * group appears at all depends on IsGroupDataAvailable, which searches the image document's
 * metadata for the kind of data that group needs. ShallowClone copies the tree's node structure
 * for use elsewhere.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media.Media3D;

using Zenlelio.Micro;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Data.ViewModels;
using Zenlelio.Micro.Metadata;

namespace CyriTix.ViewModels
{
    /// <summary>
    /// The instance on which Parse or MergeParse is called acts as the root; its Children are group
    /// nodes, and each group's Children are leaf nodes carrying a Value.
    /// </summary>
    public class DataSourceTreeViewNode
    {
        #region Fields

        /// <summary>
        /// Created once and never replaced, so a view bound to Children keeps watching the same
        /// observable collection through every Parse and MergeParse.
        /// </summary>
        private ObservableCollection<DataSourceTreeViewNode> children = 
            new ObservableCollection<DataSourceTreeViewNode>();

        #endregion // Fields


        #region Creation and Disposal

        public DataSourceTreeViewNode(string id, string name)
        {
            this.Id = id;
            this.Name = name;
        }

        #endregion // Creation and Disposal


        #region Properties

        public string Id
        { get; set; }
        public string Name
        { get; set; }
        public object Value
        { get; set; }
        /// <summary>
        /// An empty string counts as no value, the same rule IsValidValue applies while parsing; a
        /// boxed zero or false still counts as a value.
        /// </summary>
        public bool HasValue
        {
            get
            {
                String value = this.Value as String;

                if (value != null)
                    return String.IsNullOrEmpty(value) == false;

                return this.Value != null;
            }
        }
        public bool IsExpanded
        { get; set; }
        public ObservableCollection<DataSourceTreeViewNode> Children
        {
            get
            {
                return this.children;
            }
        }

        #endregion // Properties


        #region Methods
        
        /// <summary>
        /// Clearing comes first, so a null accessor leaves an empty tree. A group node is added
        /// only after all its items were read and at least one had a valid value.
        /// </summary>
        public void Parse(ImageAccessor imageAccessor)
        {
            children.Clear();

            if (imageAccessor == null)
                return;

            // The cast gives null when the container is not an ImageDocument, and
            // IsGroupDataAvailable then rejects every group, so the tree stays empty.
            ImageDocument imageDocument = imageAccessor.Container as ImageDocument;

            foreach (DataSourceGroup group in DataSourcePool.Default.Groups)
            {
                if (IsGroupDataAvailable(group.Id, imageDocument) == false)
                    continue;

                // The group view model is used here only to get the group's display text.
                DataSourceGroupViewModel dataSourceGroup = 
                    new DataSourceGroupViewModel(group);

                DataSourceTreeViewNode dataSourceGroupNode = 
                    new DataSourceTreeViewNode(group.Id, dataSourceGroup.Text);
                foreach (string dataSourceName in group.Items)
                {
                    DataSourceDefinition dataSource = 
                        DataSourcePool.Default.Definitions[dataSourceName];

                    DataSourceDefinitionViewModel definition = 
                        new DataSourceDefinitionViewModel(dataSource);
                    // UpdateValue must run before Value is read; the definition has no value for
                    // this image until then.
                    definition.UpdateValue(imageAccessor);

                    object value = definition.Value;

                    if (IsValidValue(value))
                    {
                        DataSourceTreeViewNode dataSourceChild = 
                            new DataSourceTreeViewNode(dataSourceName, definition.Text);

                        dataSourceChild.Value = value;

                        dataSourceGroupNode.Children.Add(dataSourceChild);
                    }
                }

                // A group whose items all lack values is dropped rather than shown empty.
                if (dataSourceGroupNode.Children.Count > 0)
                    children.Add(dataSourceGroupNode);
            }
        }

        /// <summary>
        /// Unlike Parse nothing is cleared, so a null accessor leaves the existing tree untouched.
        /// Groups that are no longer available are removed by id. Groups that were not shown before
        /// are appended at the end of Children, not in pool order.
        /// </summary>
        public void MergeParse(ImageAccessor imageAccessor)
        {
            if (imageAccessor == null)
                return;

            ImageDocument imageDocument = imageAccessor.Container as ImageDocument;

            foreach (DataSourceGroup group in DataSourcePool.Default.Groups)
            {
                // This also covers a container that is not an ImageDocument: every group is then
                // removed.
                if (IsGroupDataAvailable(group.Id, imageDocument) == false)
                {
                    RemoveChild(group.Id);
                    continue;
                }

                DataSourceGroupViewModel dataSourceGroup = 
                    new DataSourceGroupViewModel(group);

                // Opened before the items are read, so items without a value are removed from an
                // existing group node. A group node left with no children is removed after the
                // loop, so an available group with no values shows no node.
                DataSourceTreeViewNode dataSourceGroupNode = OpenChild(group.Id, dataSourceGroup.Text);
                foreach (string dataSourceName in group.Items)
                {
                    DataSourceDefinition dataSource = 
                        DataSourcePool.Default.Definitions[dataSourceName];

                    DataSourceDefinitionViewModel definition = 
                        new DataSourceDefinitionViewModel(dataSource);
                    definition.UpdateValue(imageAccessor);

                    object value = definition.Value;

                    if (IsValidValue(value))
                    {
                        // OpenChild reuses an existing leaf with the same display text, so only
                        // its Value is replaced and the node object survives.
                        DataSourceTreeViewNode dataSourceChild = 
                            dataSourceGroupNode.OpenChild(dataSourceName, definition.Text);

                        dataSourceChild.Value = value;
                    }
                    else
                    {
                        // Removal matches by id, while OpenChild above matches by display text.
                        dataSourceGroupNode.RemoveChild(dataSourceName);
                    }
                }

                if (dataSourceGroupNode.Children.Count == 0)
                    this.children.Remove(dataSourceGroupNode);
            }
        }

        /// <summary>
        /// Recurses through all children, so the clone gets new node objects and new Children
        /// collections at every level. Value objects are shared, not copied.
        /// </summary>
        public DataSourceTreeViewNode ShallowClone()
        {
            DataSourceTreeViewNode clone = new DataSourceTreeViewNode(this.Id, this.Name);

            clone.Value = this.Value;
            clone.IsExpanded = this.IsExpanded;
            foreach (DataSourceTreeViewNode child in this.children)
                clone.Children.Add(child.ShallowClone());

            return clone;
        }
        
        /// <summary>
        /// A null document rejects every group, including those not named below.
        /// </summary>
        private static bool IsGroupDataAvailable(string groupId, ImageDocument imageDocument)
        {
            if (imageDocument == null)
                return false;

            switch (groupId)
            {
                case "EventInformation":
                    return ContainsEventInformation(imageDocument);

                case "FocusAction":
                    return ContainsFocusAction(imageDocument);

                case "Incubation":
                    return ContainsIncubation(imageDocument);                    

                case "Laser":
                    return ContainsLaserScanInfo(imageDocument);

                case "ShuttleAndFind":
                    return ContainsShuttleAndFindMetadata(imageDocument);

                case "SEM":
                    return ContainsSEMMetadata(imageDocument);

                case "TIRF":
                    return ContainsTIRFMetadata(imageDocument);                    
            }

            // Group ids without a special check are always available, and they appear whenever one
            // of their items has a valid value.
            return true;
        }        

        private static bool ContainsEventInformation(ImageDocument document)
        {
            // Walks every timeline element of every track and returns true at the first one whose
            // event information has any of the five event kinds.
            if (document.Metadata.Information.HasTimelineTracks)
                foreach (TimelineTrackMetadata track in document.Metadata.Information.TimelineTracks)
                    if (track.HasTimelineElements)
                        foreach (TimelineElementMetadata element in track.TimelineElements)
                            if (element.HasEventInformation)
                                if (element.EventInformation.HasBleaching ||
                                    element.EventInformation.HasUserMarker ||
                                    element.EventInformation.HasUserSetting ||
                                    element.EventInformation.HasExecutionInformation ||
                                    element.EventInformation.HasDigitalInput)
                                    return true;

            return false;
        }

        private static bool ContainsFocusAction(ImageDocument document)
        {
            // Same walk as above, looking only for a focus action.
            if (document.Metadata.Information.HasTimelineTracks)
                foreach (TimelineTrackMetadata track in document.Metadata.Information.TimelineTracks)
                    if (track.HasTimelineElements)
                        foreach (TimelineElementMetadata element in track.TimelineElements)
                            if (element.HasEventInformation)
                                if (element.EventInformation.HasFocusAction)
                                    return true;

            return false;
        }

         private static bool ContainsIncubation(ImageDocument document)
        {
            // Same walk as above, looking only for an incubation recording.
            if (document.Metadata.Information.HasTimelineTracks)
                foreach (TimelineTrackMetadata track in document.Metadata.Information.TimelineTracks)
                    if (track.HasTimelineElements)
                        foreach (TimelineElementMetadata element in track.TimelineElements)
                            if (element.HasEventInformation)
                                if (element.EventInformation.HasIncubationRecording)
                                    return true;

            return false;
        }

        private static bool ContainsLaserScanInfo(ImageDocument document)
        {
            InformationImageMetadata information = document.Metadata.Information.Image;

            // True as soon as any channel carries laser scan information.
            if (information.HasDimensions)
                if (information.Dimensions.HasChannels)
                    foreach (DimensionChannelMetadata channel in information.Dimensions.Channels)
                        if (channel.HasLaserScanInfo)
                            return true;

            return false;
        }

        private static bool ContainsShuttleAndFindMetadata(ImageDocument document)
        {
            if (document.Metadata.HasAppliances)
            {
                // Looks up the appliance by its fixed id; a missing appliance, or one without
                // shuttle-and-find data, hides the group.
                Appliance appliance = document.Metadata.Appliances.Find("ShuttleAndFind:1");
                if (appliance != null)
                    return appliance.HasData && appliance.Data.HasShuttleAndFindData;
            }
            return false;
        }

        private static bool ContainsSEMMetadata(ImageDocument document)
        {
            if (document.Metadata.HasAppliances)
            {
                // Same lookup for the SEM appliance; it needs both data and SEM data.
                Appliance appliance = document.Metadata.Appliances.Find("SEM:1");
                if (appliance != null)
                    return appliance.HasData && appliance.Data.HasSEMData;
            }

            return false;
        }
        
        private static bool ContainsTIRFMetadata(ImageDocument document)
        {
            // Each level is checked before it is read. The acquisition mode must equal "TIRF"
            // exactly, because == on strings is ordinal and case-sensitive.
            if (document.Metadata.Information.HasImage)
                if (document.Metadata.Information.Image.HasDimensions)
                    if (document.Metadata.Information.Image.Dimensions.HasChannels)
                        foreach (DimensionChannelMetadata channel in document.Metadata.Information.Image.Dimensions.Channels)
                            if (channel.AcquisitionMode == "TIRF")
                                return true;

            return false;
        }

        /// <summary>
        /// For example, "" gives false, null gives false, "abc" gives true, and a boxed 0 gives
        /// true because only null and empty strings are rejected.
        /// </summary>
        private static bool IsValidValue(object value)
        {
            String stringValue = value as String;

            if (stringValue != null)
                return String.IsNullOrEmpty(stringValue) == false;

            return value != null;
        }

        /// <summary>
        /// Matches by Name and returns the first hit, so two groups or items with the same display
        /// text share one node. A miss appends a new node at the end.
        /// </summary>
        private DataSourceTreeViewNode OpenChild(string id, string name)
        {            
            foreach (DataSourceTreeViewNode child in this.children)
                if (child.Name == name)
                    return child;

            DataSourceTreeViewNode node = new DataSourceTreeViewNode(id, name);            
            this.children.Add(node);
            return node;
        }

        /// <summary>
        /// The loop keeps the last match, so only one node is removed even if several share the id.
        /// Removing after the loop avoids changing the collection while it is enumerated, which
        /// would throw.
        /// </summary>
        private void RemoveChild(string id)
        {
            DataSourceTreeViewNode foundNode = null;
            foreach (DataSourceTreeViewNode child in this.children)
                if (child.Id == id)
                    foundNode = child;

            if (foundNode != null)
                this.children.Remove(foundNode);
        }

        #endregion // Methods
    }
}
