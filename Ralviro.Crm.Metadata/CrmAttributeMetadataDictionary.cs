/*
 * Maps attribute logical names to their wrappers, as filled by CrmEntityMetadata. Both members
 * build new lists, so callers can change them without touching the dictionary. AttributeNames
 * keeps the dictionary's enumeration order, while Sort orders the values with
 * CrmAttributeMetadataComparer.
 */
using System;
using System.Collections.Generic;
using Ralviro.Crm.Services.CrmMetadata3;

namespace Ralviro.Crm.Metadata
{
    public class CrmAttributeMetadataDictionary : Dictionary<string, CrmAttributeMetadata>
    {
        public List<string> AttributeNames
        {
            get
            {
                List<string> attributeNames = new List<string>();
                attributeNames.AddRange(this.Keys);
                return attributeNames;
            }
        }

        public List<CrmAttributeMetadata> Sort(AttributeMetadataField field)
        {
            List<CrmAttributeMetadata> attributes = new List<CrmAttributeMetadata>();
            attributes.AddRange(this.Values);
            attributes.Sort(new CrmAttributeMetadataComparer(field));
            return attributes;
        }
    }
}
