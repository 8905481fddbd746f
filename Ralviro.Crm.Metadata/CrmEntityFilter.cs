/*
 * Describes which entities CrmEntityMetadata.Match accepts, using the same Yes, No and Ignore
 * scheme as the attribute filter; properties left unset stay Ignore.
 * CrmEntityMetadataDictionary.Filter applies it to each entity.
 */
namespace Ralviro.Crm.Metadata
{
    public class CrmEntityFilter
    {
        private CrmFilterOption _isCustomEntity;
        private CrmFilterOption _hasPrimaryField;
        private CrmFilterOption _hasDisplayName;
        private CrmFilterOption _hasFilteredView;
        private CrmFilterOption _hasAttribute;

        #region Properties

        public CrmFilterOption IsCustomEntity
        {
            get { return _isCustomEntity; }
            set { _isCustomEntity = value; }
        }

        public CrmFilterOption HasPrimaryField
        {
            get { return _hasPrimaryField; }
            set { _hasPrimaryField = value; }
        }

        public CrmFilterOption HasDisplayName
        {
            get { return _hasDisplayName; }
            set { _hasDisplayName = value; }
        }

        public CrmFilterOption HasFilteredView
        {
            get { return _hasFilteredView; }
            set { _hasFilteredView = value; }
        }

        /// <summary>
        /// Tested against the attributes kept after the attribute filter given to the entity, not
        /// against the full server list.
        /// </summary>
        public CrmFilterOption HasAttribute
        {
            get { return _hasAttribute; }
            set { _hasAttribute = value; }
        }

        /// <summary>
        /// Returns a fresh instance on each read. It requires attributes, a display name, a report
        /// view name and a primary field, and accepts custom and non-custom entities alike.
        /// </summary>
        public static CrmEntityFilter Displayable
        {
            get
            {
                CrmEntityFilter filter = new CrmEntityFilter();
                filter.HasAttribute = CrmFilterOption.Yes;
                filter.HasDisplayName = CrmFilterOption.Yes;
                filter.HasFilteredView = CrmFilterOption.Yes;
                filter.HasPrimaryField = CrmFilterOption.Yes;
                filter.IsCustomEntity = CrmFilterOption.Ignore;
                return filter;
            }
        }

        #endregion
    }
}
