using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ElneRel.SmartDispo.BusinessObjects
{
    /// <summary>
    /// Lookups behind the lazily loaded properties; the library's caller hands an implementation in
    /// through Common.DatabaseHelper.
    /// </summary>
    public interface IDatabaseHelper
    {
        User GetUser(Int64 userID);
        List<Attribute> GetAttributes(Int64 entityID, Int32 entityType);
        ObservableCollection<Document> GetDocuments(Int64 entityID, Int32 entityType);
        AttributeType GetAttributeType(Int64 attributeTypeID);
        Category GetCategory(Int64 categoryID);
        void StoreCategoryIsExpanded(Int64 categoryID, bool isExpanded);
        Location GetLocation(Int64 locationID);
        Delivery GetDelivery(Int64 deliveryID);
        Asset GetAsset(Int64 assetID);
        OrderItem GetOrderItem(Int64 orderItemID);
    }
}
