using System;

namespace ElneRel.SmartDispo.BusinessObjects
{
    /// <summary>
    /// Entity type codes passed to the attribute and document lookups; 0 is what a deserialized
    /// entity carries before its constructor would have set the type.
    /// </summary>
    public enum EntityTypes
    {
        etInvalid = 0,
        etAttributeType,
        etAttributeGroup,
        etCategory,
        etConfiguration,
        etDelivery,
        etDeliveryItem,
        etFileReference
    }

    public enum AttributeDataTypes
    {
        adtText,
        adtDouble,
        adtDateTime,
        adtInteger
    }

    public enum AttributeValueFormats
    {
    }

    public enum DeliveryType
    {
        dtDelivery
    }

    public enum HistoryMessageTypes
    {
    }

    /// <summary>
    /// Numeric values index Common.ResourceTypeStrings.
    /// </summary>
    public enum ResourceTypes
    {
    }

    public enum LicenseFeatures
    {
    }
}
