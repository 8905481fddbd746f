using System;

namespace Ralviro.Crm.Metadata
{
  /// <summary>
  /// Thrown when the metadata for an entity or attribute cannot be found; the factories below build
  /// the message from the names.
  /// </summary>
  public class CrmMetadataNotFoundException : Exception
  {
    #region Constructors

    public CrmMetadataNotFoundException() : base("The requested metadata was not found.") { ; }
    public CrmMetadataNotFoundException(string message) : base(message) { ; }
    public CrmMetadataNotFoundException(string message, Exception innerException)
      : base(message, innerException) { ; }
    /// <summary>
    /// This serialization constructor lets the exception be carried across remoting or
    /// serialization boundaries.
    /// </summary>
    protected CrmMetadataNotFoundException(
      System.Runtime.Serialization.SerializationInfo info,
      System.Runtime.Serialization.StreamingContext context)
      : base(info, context) { ; }

    #endregion

    #region Static Methods

    /// <summary>
    /// Entities the not found.
    /// </summary>
    /// <param name="entityName">Name of the entity.</param>
    /// <returns></returns>
    public static CrmMetadataNotFoundException EntityNotFound(string entityName)
    {
      // A null entityName concatenates as empty, which gives "entity ''" in the message.
      return new CrmMetadataNotFoundException("The metadata for entity '" + 
                                                          entityName + "' was not found.");
    }

    /// <summary>
    /// Entities the not found.
    /// </summary>
    /// <param name="entityName">Name of the entity.</param>
    /// <param name="innerException">The inner exception.</param>
    /// <returns></returns>
    public static CrmMetadataNotFoundException EntityNotFound(string entityName, Exception innerException)
    {
      return new CrmMetadataNotFoundException("The metadata for entity '" + 
                                                          entityName + "' was not found.", innerException);
    }

    /// <summary>
    /// Attributes the not found.
    /// </summary>
    /// <param name="entityName">Name of the entity.</param>
    /// <param name="attributeName">Name of the attribute.</param>
    /// <returns></returns>
    public static CrmMetadataNotFoundException AttributeNotFound(string entityName, string attributeName)
    {
      // The attribute name comes first in the message, then the entity.
      return new CrmMetadataNotFoundException("The metadata for attribute '" +
                                                          attributeName + "' of entity '" +
                                                          entityName + "' was not found.");
    }

    /// <summary>
    /// Attributes the not found.
    /// </summary>
    /// <param name="entityName">Name of the entity.</param>
    /// <param name="attributeName">Name of the attribute.</param>
    /// <param name="innerException">The inner exception.</param>
    /// <returns></returns>
    public static CrmMetadataNotFoundException AttributeNotFound(string entityName, string attributeName, Exception innerException)
    {
      return new CrmMetadataNotFoundException("The metadata for attribute '" +
                                                          attributeName + "' of entity '" +
                                                          entityName + "' was not found.", innerException);
    }

    #endregion
  } // CrmMetadataNotFoundException
} // Ralviro.Crm.Metadata
