/*
 * Loads the service's full metadata from one of three sources: the server, an XML file written by
 * Save, or that file when its timestamp still matches the server's. It exposes the entities as a
 * CrmEntityMetadataDictionary. Each constructor first fills the raw metadata record and then
 * builds the entity dictionary from it, so Entities reflects the metadata as loaded. Save
 * serialises the raw record, not the entity dictionary, so changes made through Entities are not
 * written.
 */
using System;
using System.Text;
using Ralviro.Crm.Services.CrmMetadata3;
using System.Xml.Serialization;
using System.Xml;
using System.IO;

namespace Ralviro.Crm.Metadata
{
    public class CrmMetadata
    {
        private Ralviro.Crm.Services.CrmMetadata3.Metadata _metadata;
        private CrmEntityMetadataDictionary _entities;

        #region Static methods

        public static CrmMetadata FromServer(MetadataService metadataService, MetadataFlags flags)
        {
            return new CrmMetadata(metadataService, flags);
        }

        public static CrmMetadata FromFile(String path)
        {
            return new CrmMetadata(path);
        }

        public static CrmMetadata FromFileOrServer(
            string path, MetadataService metadataService, MetadataFlags flags, bool updateCache)
        {
            return new CrmMetadata(path, metadataService, flags, updateCache);
        }

        #endregion

        #region Constructors

        private CrmMetadata(MetadataService metadataService, MetadataFlags flags)
        {
            _metadata = ReadMetadataFromServer(metadataService, flags);
            _entities = new CrmEntityMetadataDictionary(_metadata.Entities);
        }

        private CrmMetadata(string path)
        {
            _metadata = ReadMetadataFromFile(path);
            _entities = new CrmEntityMetadataDictionary(_metadata.Entities);
        }

        /// <summary>
        /// A missing, empty or unreadable cache path, or a failing timestamp call, is swallowed and
        /// falls through to a full server read. A timestamp mismatch does the same. Exceptions from
        /// that server read are not caught.
        /// </summary>
        private CrmMetadata(string path, MetadataService metadataService, MetadataFlags flags, bool updateCache)
        {
            // read metadata from cache first
            if ((!String.IsNullOrEmpty(path)) && (File.Exists(path)))
            {
                try
                {
                    _metadata = ReadMetadataFromFile(path);

                    // check timestamp
                    string serverTimestamp = metadataService.GetTimestamp();
                    // Timestamps are compared as exact strings; a null on both sides also counts
                    // as a match.
                    if (serverTimestamp == _metadata.Timestamp)
                    {
                        // ok, same timestamp
                        _entities = new CrmEntityMetadataDictionary(_metadata.Entities);
                        return;
                    }
                }
                catch
                {
                }
            }

            // read metadata from server
            _metadata = ReadMetadataFromServer(metadataService, flags);

            // update cache
            if (updateCache)
            {
                // Saving is best effort: any failure, including a null or empty path that FileInfo
                // rejects, is swallowed, and the loaded metadata stays in use.
                try
                {
                    // make sure we have directory
                    Directory.CreateDirectory(new FileInfo(path).DirectoryName);
                    Save(path);
                }
                catch
                {
                }
            }

            _entities = new CrmEntityMetadataDictionary(_metadata.Entities);
        }

        #endregion

        #region Methods

        private Ralviro.Crm.Services.CrmMetadata3.Metadata ReadMetadataFromServer(MetadataService metadataService, MetadataFlags flags)
        {
            return metadataService.RetrieveMetadata(flags);
        }

        /// <summary>
        /// DTDs are prohibited and no resolver is set, so the reader fetches no external resources.
        /// The reader is closed even when deserialisation throws, and errors reach the caller.
        /// </summary>
        private Ralviro.Crm.Services.CrmMetadata3.Metadata ReadMetadataFromFile(string path)
        {
            XmlTextReader reader = null;
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Ralviro.Crm.Services.CrmMetadata3.Metadata));
                reader = new XmlTextReader(path);
                reader.DtdProcessing = DtdProcessing.Prohibit;
                reader.XmlResolver = null;
                return (Ralviro.Crm.Services.CrmMetadata3.Metadata)serializer.Deserialize(reader);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }
        #endregion

        #region Properties

        public String Timestamp
        {
            get { return _metadata.Timestamp; }
        }

        public CrmEntityMetadataDictionary Entities
        {
            get { return _entities; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Writes the raw metadata as UTF-8 XML, replacing any existing file at path. The directory
        /// must already exist, and the writer is closed even on failure.
        /// </summary>
        public void Save(String path)
        {
            XmlTextWriter writer = null;
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Ralviro.Crm.Services.CrmMetadata3.Metadata));
                writer = new XmlTextWriter(path, Encoding.UTF8);
                serializer.Serialize(writer, _metadata);
            }
            finally
            {
                if (writer != null)
                {
                    writer.Close();
                }
            }
        }

        #endregion
    }
}
