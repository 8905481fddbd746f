/*
 * Views one relationship record as a lookup: the referencing attribute is the lookup field and the
 * referenced entity is its target type. The properties read the record on each call, so a null
 * record makes them throw NullReferenceException.
 */
using System;
using Ralviro.Crm.Services.CrmMetadata3;

namespace Ralviro.Crm.Metadata
{
    public class CrmLookupMetadata
    {
        private RelationshipMetadata _relationship;

        internal CrmLookupMetadata(RelationshipMetadata relationship)
        {
            _relationship = relationship;
        }

        #region Properties

        public RelationshipMetadata Relationship
        {
            get
            {
                return _relationship;
            }
        }

        public String LookupAttributeName
        {
            get
            {
                return _relationship.ReferencingAttribute;
            }
        }
        public String LookupEntityType
        {
            get
            {
                return _relationship.ReferencedEntity;
            }
        }

        #endregion
    }
}
