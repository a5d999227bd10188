/*
 * Gives a channel's light path a typed metadata store with no values of its own: Clone copies only
 * base items, and the schema path is "ChannelLightPath".
 */
namespace Zenlelio.Micro.Metadata
{
    public class ChannelLightPathMetadata : MetadataStore
    {
        public new ChannelLightPathMetadata Clone()
        {
            ChannelLightPathMetadata clone = new ChannelLightPathMetadata();
            this.AddClonedItems(clone);
            return clone;
        }

        protected override string[] GetSchemaPath()
        {
            return new[] { "ChannelLightPath" };
        }
    }
}
