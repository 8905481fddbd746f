using System;
using System.Collections.Generic;
using Ralviro.Crm.Services.CrmData3;
using Ralviro.Crm.Metadata;

namespace Ralviro.Crm.DynamicEntity
{
    using DynamicEntity = Ralviro.Crm.Services.CrmData3.DynamicEntity;

    /// <summary>
    /// Represents a collection of <see cref="CrmDynamicEntity"/>.
    /// </summary>
    public class CrmDynamicEntityCollection : List<CrmDynamicEntity>
    {
        #region Fields

        /// <summary>
        /// Every wrapped entity is built against this one metadata instance.
        /// </summary>
        CrmMetadata _metadata;

        #endregion

        #region Initialization

        /// <summary>
        /// Initializes a new instance of the <see cref="CrmDynamicEntityCollection" /> class.
        /// </summary>
        /// <param name="metadata">The metadata.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public CrmDynamicEntityCollection(CrmMetadata metadata)
        {
            // Rejected here, since Add(DynamicEntity) would otherwise pass null metadata to each
            // new CrmDynamicEntity.
            if (metadata is null)
                throw new ArgumentNullException("metadata");

            _metadata = metadata;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CrmDynamicEntityCollection" /> class.
        /// </summary>
        /// <param name="metadata">The metadata.</param>
        /// <param name="entities">The entities.</param>
        public CrmDynamicEntityCollection(CrmMetadata metadata, DynamicEntity[] entities)
            : this(metadata)
        {
            AddRange(entities);
        }

        #endregion

        /// <summary>
        /// Adds the specified <paramref name="entity"/> to the <see cref="CrmDynamicEntityCollection"/>.
        /// </summary>
        /// <param name="entity">The <see cref="DynamicEntity"/> to add.</param>
        public void Add(DynamicEntity entity)
        {
            // Each raw entity is wrapped as it is added, so the list only ever holds
            // CrmDynamicEntity items.
            Add(new CrmDynamicEntity(_metadata, entity));
        }

        /// <summary>
        /// Adds a range of entities to the <see cref="CrmDynamicEntityCollection"/>.
        /// </summary>
        /// <param name="entities">The <see cref="DynamicEntity"/> objects to add.</param>
        public void AddRange(DynamicEntity[] entities)
        {
            // A null array is treated as an empty one and adds nothing.
            if (entities != null)
            {
                foreach (var entity in entities)
                    Add(entity);
            }
        }

        /// <summary>
        /// Converts the collection of dynamic entities to an array of <see cref="DynamicEntity"/>.
        /// </summary>
        /// <returns></returns>
        public DynamicEntity[] ToDynamicEntityArray()
        {
            // Sized from Count, so the result has exactly one element per wrapped entity, in list
            // order.
            DynamicEntity[] array = new DynamicEntity[Count];

            int i = 0;

            foreach (var entity in this)
                array[i++] = entity.ToDynamicEntity();

            return array;
        }
    }
}
