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
        avfInvalid = 0
    }

    public enum DeliveryType
    {
        dtDelivery
    }

    public enum HistoryMessageTypes
    {
        hmtInvalid = 0
    }

    /// <summary>
    /// Numeric values index Common.ResourceTypeStrings.
    /// </summary>
    public enum ResourceTypes
    {
        rtInvalid = 0,
        rtAsset,
        rtAssetType,
        rtAttribute,
        rtCategory,
        rtConfiguration,
        rtLocation,
        rtTracker,
        rtTrackerMessage,
        rtTrackerType,
        rtUser,
        rtLog,
        rtUserGroup,
        rtDocument,
        rtAttributeGroup,
        rtPlanning,
        rtOrder,
        rtDeliveryNote
    }

    public enum LicenseFeatures
    {
    }
}
