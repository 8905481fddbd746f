// Stand-in for the CRM server's metadata web service proxy: it serves the metadata that the host
// program hands to its constructor, as the server would serve its own.
namespace Ralviro.Crm.Services.CrmMetadata3
{
    public class MetadataService
    {
        private readonly Metadata _metadata;

        public MetadataService(Metadata metadata)
        {
            _metadata = metadata;
        }

        public Metadata RetrieveMetadata(MetadataFlags flags)
        {
            return _metadata;
        }

        public string GetTimestamp()
        {
            return _metadata.Timestamp;
        }
    }
}
